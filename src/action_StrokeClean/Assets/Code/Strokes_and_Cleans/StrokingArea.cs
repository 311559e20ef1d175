/*
 * Scores a touch that moves inside any of the component's circles, starting only once the time and
 * distance spent inside reach minimumTouchTime and minimumLength. The progress of each touch is
 * kept in the caller's MatchState and passed in by ref.
 */
using UnityEngine;

public class StrokingArea : StrokingComponent
{
	public override MatchType
	MatchAndScore
	(
		Vector2 _touchPos,
		float _deltaTime,
		ref MatchState io_state // info on each touch so we don't have to add local member variables
	)
	{
		// The first call of a touch only records its start point, and it reports MatchTooShort
		// even when the point lies outside every circle.
		if (io_state.m_arrayIndex <= 0)
		{
			// starting out new touch - add this point as start pos
			io_state.m_arrayIndex = 1;
			io_state.m_matchPoint = _touchPos;
			io_state.m_matchLength = 0f;
			io_state.m_matchTime = 0f;

			return MatchType.MatchTooShort;
		}

		// This result is used only when the touch is outside every circle: MatchDone if the
		// thresholds had already been met, otherwise NoMatch.
		MatchType matchState = ((io_state.m_matchTime < minimumTouchTime || io_state.m_matchLength < minimumLength) ? MatchType.NoMatch : MatchType.MatchDone);

		// make sure touch is within our extent
		foreach (Circle circle in screenPositions)
		{
			Vector2 vectorToCircle = (circle.position - _touchPos);
			float distSqrToCircle = vectorToCircle.sqrMagnitude;
			// The comparison is strict, so a point exactly on a circle's edge counts as outside.
			if (distSqrToCircle < circle.radius * circle.radius)
			{
				Vector2 deltaPos = _touchPos - io_state.m_matchPoint;
				float moveAmount = deltaPos.magnitude;
				io_state.m_matchTime += _deltaTime;
				io_state.m_matchLength += moveAmount;
				io_state.m_matchPoint = _touchPos;

				if (io_state.m_matchTime >= minimumTouchTime && io_state.m_matchLength >= minimumLength)
				{
					// On the call that first crosses both thresholds, everything accumulated so
					// far is scored at once; after that, only this call's step is scored. For
					// example, with minimumLength 10, 8 accumulated plus a move of 3 scores 11,
					// and a following move of 2 scores 2.
					if (matchState == MatchType.NoMatch)
					{
						Score(io_state.m_matchTime, io_state.m_matchLength);
					}
					else
					{
						Score(_deltaTime, moveAmount);
					}
					return MatchType.MatchContinuing;
				}
				return MatchType.MatchTooShort;
			}
		}

		return matchState;
	}
	
	public override bool
	IsInside
	(
		Vector2 _touchPos
	)
	{
		foreach (Circle circle in screenPositions)
		{
			Vector2 vectorToCircle = (circle.position - _touchPos);
			float distSqrToCircle = vectorToCircle.sqrMagnitude;
			if (distSqrToCircle < circle.radius * circle.radius)
			{
				return true;
			}
		}
		
		return false;
	}
}
