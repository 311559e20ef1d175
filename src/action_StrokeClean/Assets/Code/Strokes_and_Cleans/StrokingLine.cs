using UnityEngine;

/// <summary>
/// A touch must move forward along a chain of circles. The tolerance around each segment widens or
/// narrows between the radii of its two end circles.
/// </summary>
public class StrokingLine : StrokingComponent
{
	public override MatchType
	MatchAndScore
	(
		Vector2 _touchPos,
		float _deltaTime,
		ref MatchState io_state // info on each touch so we don't have to add local member variables
	)
	{
		int arrayIndex = io_state.m_arrayIndex;
		
		// starting out new touch - try to find something near this position
		if (arrayIndex <= 0)
		{
			// look through our circle positions
			for (int ix = screenPositions.Count - 1; ix > 0; --ix)
			{
				// work out if they're touching us
				Vector2? matchPoint = NearestPointWithinTolerance(_touchPos, screenPositions[ix-1], screenPositions[ix]);
				
				if (matchPoint != null)
				{
					// starting out new touch - add this point as start pos
					io_state.m_arrayIndex = ix;
					io_state.m_matchPoint = matchPoint.Value;
					io_state.m_matchLength = 0f;
					io_state.m_matchTime = 0f;

					return MatchType.MatchTooShort;
				}
			}
			
			return MatchType.NoMatch;
		}
		
		// first check - are we near another point to the one we're up to?
		// this allows us to go forward by more than one position in one match test
		// (in case the player is really fast or there's little to match during a day)
		if (arrayIndex < screenPositions.Count - 1)
		{
			Vector2? matchPoint = NearestPointWithinTolerance(_touchPos, screenPositions[arrayIndex], screenPositions[arrayIndex+1]);
			
			if (matchPoint != null)
			{
				return UpdateMatchStateAndScore(matchPoint.Value, _deltaTime, arrayIndex + 1, ref io_state);
			}
		}
		
		// check score on current line (checks a volume above the line which we have just passed
		// and a little further up the line to add some variation of where we record the score so
		// players can get seperate pieces of score for crossing the line few times rather than 
		// one big straight line up)
		// make sure we've gone forward along the line that we're on - i.e. we shouldn't be back
		// over any of the line
		Vector2? found = NearestPointWithinTolerance(_touchPos, screenPositions[arrayIndex - 1], screenPositions[arrayIndex]);
		// This only allows movement toward the segment end. The -0.0001 tolerance lets a touch
		// that has not moved still count.
		Vector2 linePointToToucher = (found.HasValue ? found.Value - io_state.m_matchPoint : Vector2.zero);
		Vector2 matchPointToLineEnd = screenPositions[arrayIndex].position - io_state.m_matchPoint;
		if (found != null
			&& Vector2.Dot(linePointToToucher, matchPointToLineEnd) > -0.0001f)
		{
			return UpdateMatchStateAndScore(found.Value, _deltaTime, arrayIndex, ref io_state);
		}
		
		// if we're not currently near enough to the next link, check if we're near to part of the
		// end of the current link - but not past it (check two far back as it's been doubled to
		// draw the arrow head
		Circle scoreArrow = new Circle();
		// Reflects the segment start through its end, e.g. start (0,0) and end (10,0) give (20,0).
		// A touch in that extension is snapped to the end point.
		scoreArrow.position = screenPositions[arrayIndex].position + screenPositions[arrayIndex].position - screenPositions[arrayIndex-1].position;
		scoreArrow.radius = screenPositions[arrayIndex].radius;
		if (NearestPointWithinTolerance(_touchPos, screenPositions[arrayIndex], scoreArrow).HasValue)
		{
			// The return value is ignored here; the length check below decides the result.
			UpdateMatchStateAndScore(screenPositions[arrayIndex].position, _deltaTime, arrayIndex, ref io_state);
		}
		
		// Uses strictly greater, as UpdateMatchStateAndScore does.
		if (io_state.m_matchLength > minimumLength)
		{
			return MatchType.MatchDone;
		}
		
		return MatchType.NoMatch;
	}
	
	public override bool
	IsInside
	(
		Vector2 _touchPos
	)
	{
		// look through our circle positions
		for (int ix = screenPositions.Count - 1; ix > 0; --ix)
		{
			// work out if they're touching us
			Vector2? matchPoint = NearestPointWithinTolerance(_touchPos, screenPositions[ix-1], screenPositions[ix]);
			if (matchPoint != null)
			{ return true; }
		}
		
		return false;
	}

	/// <summary>
	/// Distance is measured along the chain by walking through each skipped vertex. For example,
	/// from (0,0) via vertex (10,0) to (10,5) adds 15, not the straight-line distance.
	/// </summary>
	protected MatchType
	UpdateMatchStateAndScore
	(
		Vector2 _nearestPoint,
		float _time,
		int _newIndex,
		ref MatchState io_state
	)
	{
		// take off the actual distance from the tested positions
		float addedDistance = 0f;
		// Captured before adding, so the first time the minimum is crossed the whole accumulated
		// time and length are scored.
		bool wasTooShort = (io_state.m_matchLength <= minimumLength);
		while (_newIndex > io_state.m_arrayIndex)
		{
			addedDistance += (screenPositions[io_state.m_arrayIndex].position - io_state.m_matchPoint).magnitude;
			io_state.m_matchPoint = screenPositions[io_state.m_arrayIndex].position;
			++io_state.m_arrayIndex;
		}
		addedDistance += (_nearestPoint - io_state.m_matchPoint).magnitude;
		io_state.m_matchPoint = _nearestPoint;
		io_state.m_matchTime += _time;
		io_state.m_matchLength += addedDistance;

		if (io_state.m_matchLength > minimumLength)
		{
			if (wasTooShort)
			{
				Score(io_state.m_matchTime, io_state.m_matchLength);
			}
			else
			{
				Score(_time, addedDistance);
			}
			
			return MatchType.MatchContinuing;
		}
		
		return MatchType.MatchTooShort;
	}
	
	protected Vector2?
	NearestPointWithinTolerance
	(
		Vector2 _touchPos,
		Circle _lineStart,
		Circle _lineEnd
	)
	{
		// code based on http://forum.unity3d.com/archive/p=tutorial&t=284967
		// with some extensions to account for the way we wand to check on the line
		Vector2 vectorToPoint = _touchPos - _lineStart.position;
		Vector2 lineSegment = _lineEnd.position - _lineStart.position;

		float len = lineSegment.sqrMagnitude;
		float proportion;

		Vector2 nearestPoint;
		// A segment shorter than 0.1 units (squared length below 0.01) is treated as a single
		// point at its start.
		if (len < 0.01f)
		{
			proportion = 0f;
			nearestPoint = _lineStart.position;
		}
		else
		{
			proportion = Vector2.Dot(vectorToPoint, lineSegment) / len;
			proportion = Mathf.Clamp(proportion, 0, 1f); // so it doesn't go beyond line end
			nearestPoint = _lineStart.position + lineSegment * proportion;
		}

		// check it's near enough to that position
		float sqMagDistFromLine = (_touchPos - nearestPoint).sqrMagnitude;
		// what is the 'width' of the line we're drawing at this point (prop through it)
		float radiusAtProp = _lineStart.radius * (1f - proportion) + proportion * _lineEnd.radius;
		if (sqMagDistFromLine > radiusAtProp * radiusAtProp)
		{
			return null;
		}

		return nearestPoint;
	}
}
