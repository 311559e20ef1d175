using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCodeShared;

// one position of the stroking and cleaning game: the cat in a pose seen from a camera angle, and the
// lines and areas on screen (StrokingLine, StrokingArea) that the player strokes or cleans there.
// Positions are chained into a series by name; StrokeAndCleanScript runs them one after another.
[System.Serializable]
public class StrokingPositionData
{
	public string name;								// what StrokeAndCleanScript and nextPosition look this up by
	public Camera cameraAngle;						// the shot for this position (none: the default camera)
	public StrokingCameraData[] cameraTransition;	// or a series of shots to move through (used instead of cameraAngle)
	public string idleSequence;						// animation sequence the cat loops in while waiting here
	public string[] reactionSequences;				// one is played while the player keeps stroking (optional)
	public string[] celebrationSequences;			// one is played when this position is completed (optional)
	public StrokingComponent[] strokes;				// the lines and areas to stroke or clean, in screen space for this shot
	public StrokingComponent[] badAreas;			// where the cat doesn't want touching here: stroking them fails the position
	public StrokingComponent[] cubExtent;			// the cat's outline on screen: a tap outside it fails the position
	public float requiredTime = 0.5f;				// seconds of stroking needed to complete the position
	public float requiredDistance = 0.5f;			// length stroked needed to complete it, in screen heights
	public float coverageMultiplier = 1f;			// scales the share of the areas to cover, in coverage mode
	public string nextPosition;						// the position that follows this one (empty: the series ends)
	
	AnimSequence m_idle;
	List<AnimSequence> m_reactions;
	List<AnimSequence> m_celebrations;
	StrokingPositionData m_next;
	List<StrokingComponent> m_components;
	
	bool m_hasFailed = false;
	bool m_completed = false;
	float m_timeScored = 0f;
	float m_distanceScored = 0f;
	
	// whether the last run of this position failed (a tap off the cat, or stroking a bad area)
	public bool hasFailed
	{
		get { return m_hasFailed; }
	}
	
	// find the animation sequences and the next position named by this one
	public void
	ResolveLinks
	(
		StrokeAndCleanScript _owner
	)
	{
		m_idle = ResolveSequence(idleSequence);
		m_reactions = ResolveSequences(reactionSequences);
		m_celebrations = ResolveSequences(celebrationSequences);
		
		m_next = null;
		if (nextPosition != null && nextPosition != string.Empty)
		{
			m_next = _owner.LookupStrokingPosition(nextPosition);
			if (m_next == null)
			{
				Debug.LogWarning("Stroking position " + name + ": no next position " + nextPosition);
			}
		}
		
		// the bad areas are matched along with the strokes, but come after them so the strokes win where they overlap
		m_components = new List<StrokingComponent>();
		AddComponents(strokes);
		AddComponents(badAreas);
		
		if (strokes == null || strokes.Length == 0)
		{
			Debug.LogWarning("Stroking position " + name + " has nothing to stroke");
		}
	}
	
	// put the cat in this position's pose, in place of the pose it's in (if any); returns the pose now wanted
	public AnimSequenceInstance
	PushIdleSequence
	(
		AnimSequencePlayer _sequences,
		AnimSequenceInstance _current
	)
	{
		if (m_idle == null)
		{
			// no pose of its own: the cat stays as it is
			if (_current != null)
			{
				return _current;
			}
			
			AnimSequenceInstance stay = new AnimSequenceInstance(null, null);
			stay.state = AnimSequenceState.Looping;
			return stay;
		}
		
		if (_current == null || _current.sequence == null)
		{
			return _sequences.Push(m_idle);
		}
		
		if (_current.sequence == m_idle)
		{
			return _current;
		}
		
		return _sequences.ReplaceCurrent(_current, m_idle);
	}
	
	// play one of this position's celebrations over the cat's pose; null if it has none
	public AnimSequenceInstance
	PushCelebration
	(
		AnimSequencePlayer _sequences,
		System.Random _random
	)
	{
		if (m_celebrations == null || m_celebrations.Count == 0)
		{
			return null;
		}
		
		return _sequences.Push(m_celebrations[_random.Next(m_celebrations.Count)]);
	}
	
	// the stroking itself: hand the lines and areas to the touch system, and score what it matches until
	// the position is completed, failed, or the player has left it alone for _timeout seconds
	public IEnumerator
	Run
	(
		StrokingTouchSystem _touchSystem,
		AnimSequencePlayer _sequences,
		MainInteractionScript _mainScript,
		System.Random _random,
		float _timeout,
		float _smoothTime,
		StrokingEffectsSpec _effects
	)
	{
		m_hasFailed = false;
		m_completed = false;
		m_timeScored = 0f;
		m_distanceScored = 0f;
		
		// components may be shared between positions, so mark and hook them up for this one now
		if (strokes != null)
		{
			foreach (StrokingComponent component in strokes)
			{
				if (component != null)
				{
					component.badArea = false;
					component.extentArea = false;
					component.scoreAddDelegate = AddScore;
				}
			}
		}
		if (badAreas != null)
		{
			foreach (StrokingComponent component in badAreas)
			{
				if (component != null)
				{
					component.badArea = true;
					component.extentArea = false;
					component.scoreAddDelegate = AddBadScore;
				}
			}
		}
		if (cubExtent != null)
		{
			foreach (StrokingComponent component in cubExtent)
			{
				if (component != null)
				{
					component.extentArea = true;
				}
			}
		}
		
		_touchSystem.SetStrokingComponents(m_components, _effects, coverageMultiplier, cubExtent, false);
		
		// how steadily the player is stroking (0 to 1), smoothed so the cat doesn't flick between poses
		float strokingLevel = 0f;
		AnimSequenceInstance reaction = null;
		
		while (!m_completed && !m_hasFailed && _touchSystem.timeInactive < _timeout)
		{
			float change = (_smoothTime > 0f ? Time.deltaTime / _smoothTime : 1f);
			if (_touchSystem.IsActiveStroking())
			{
				strokingLevel = Mathf.Min(1f, strokingLevel + change);
			}
			else
			{
				strokingLevel = Mathf.Max(0f, strokingLevel - change);
			}
			
			if (reaction == null && strokingLevel >= 1f && m_reactions != null && m_reactions.Count > 0)
			{
				reaction = _sequences.Push(m_reactions[_random.Next(m_reactions.Count)]);
			}
			else if (reaction != null && strokingLevel <= 0f)
			{
				_sequences.Pop(reaction);
				reaction = null;
			}
			
			// the cat watches the finger until it's being stroked
			if (_mainScript != null)
			{
				_mainScript.allowLookAtTouch = (strokingLevel <= 0f);
			}
			
			yield return null;
		}
		
		if (reaction != null)
		{
			_sequences.Pop(reaction);
		}
		
		if (_mainScript != null)
		{
			_mainScript.allowLookAtTouch = false;
		}
		
		foreach (StrokingComponent component in m_components)
		{
			component.scoreAddDelegate = null;
		}
		
		// match nothing more while the cat celebrates and the camera moves on; the effects of a
		// position left unfinished are cleared away quickly
		_touchSystem.SetStrokingComponents(null, null, 1f, null, !m_completed);
	}
	
	// the position to go on to once this one is completed; null at the end of the series
	public StrokingPositionData
	GetNextPosition
	()
	{
		return m_next;
	}
	
	// a stroke scored on one of the lines or areas: time and distance add up to completion; a negative
	// score is the touch system's sign of a tap off the cat
	void
	AddScore
	(
		float _time,
		float _distance
	)
	{
		if (_time < 0f || _distance < 0f)
		{
			m_hasFailed = true;
			return;
		}
		
		m_timeScored += _time;
		m_distanceScored += _distance;
		
		if (m_timeScored >= requiredTime && m_distanceScored >= requiredDistance)
		{
			m_completed = true;
		}
	}
	
	// anything scored on a bad area fails the position
	void
	AddBadScore
	(
		float _time,
		float _distance
	)
	{
		m_hasFailed = true;
	}
	
	void
	AddComponents
	(
		StrokingComponent[] _components
	)
	{
		if (_components != null)
		{
			foreach (StrokingComponent component in _components)
			{
				if (component != null && !m_components.Contains(component))
				{
					m_components.Add(component);
				}
			}
		}
	}
	
	AnimSequence
	ResolveSequence
	(
		string _name
	)
	{
		if (_name == null || _name == string.Empty)
		{
			return null;
		}
		
		AnimSequence seq = AnimSequence.ResolveLink(_name);
		if (seq == null)
		{
			Debug.LogWarning("Stroking position " + name + ": no animation sequence " + _name);
		}
		return seq;
	}
	
	List<AnimSequence>
	ResolveSequences
	(
		string[] _names
	)
	{
		List<AnimSequence> seqs = new List<AnimSequence>();
		if (_names != null)
		{
			foreach (string seqName in _names)
			{
				AnimSequence seq = ResolveSequence(seqName);
				if (seq != null)
				{
					seqs.Add(seq);
				}
			}
		}
		return seqs;
	}
}
