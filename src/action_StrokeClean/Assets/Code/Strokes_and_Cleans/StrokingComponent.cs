using UnityEngine;
using System.Collections.Generic;

// a class for making custom areas/lines for the player to stroke or clean with their finger
// these lines/areas are more lenient than polygons, as the player is on an iPhone and is touching with
// their finger not a pin point stylus
public abstract class StrokingComponent : MonoBehaviour
{
	// a type to represent what happens in relation to this component when a given touch moves
	// e.g. does is pass behind part of this component? Does it complete a component?
	public enum MatchType
	{
		NoMatch,		// do nothing
		MatchTooShort,	// keep watch - can complete this line if the player moves over the beginning
		MatchContinuing,// move continuing - fully active line
		MatchDone,		// complete this line - pass to next line / on complete thing
	}

	// data for tracking a given touches progress through a given line - so we don't need additional
	// poorly understood local variables
	public struct MatchState
	{
		public Vector2 m_matchPoint; // the last touch position
		public float m_matchLength; // length of stroke within this component
		public float m_matchTime; // time spent stroking this component so far
		public int m_arrayIndex; // how many circles into our array we are
	}

	/// <summary>
	/// Both minimums must be exceeded before any score is reported, and the first report carries
	/// the whole amount accumulated so far.
	/// </summary>
	public float minimumTouchTime = 0f;
	public float minimumLength = 0f;
	public List<Circle> screenPositions;

	/// <summary>
	/// This is called for each touch sample. A state with m_arrayIndex &lt;= 0 means a fresh touch,
	/// so a zeroed struct starts a new match.
	/// </summary>
	public abstract MatchType MatchAndScore(Vector2 _touchPos, float _deltaTime, ref MatchState io_state);

	public delegate void ScoreAddDelegate(float _time, float _distance);
	public ScoreAddDelegate scoreAddDelegate = null;

	public bool extentArea { get; set; }
	public bool badArea { get; set; }
	
	public void
	Awake()
	{
		enabled = false; // prevent it from doing anything in unity - it's just a list holder
	}

	// tell something on whatever is doing the scoring about the score this component has generated
	public virtual void
	Score
	(
		float _time,
		float _distance
	)
	{
		// With no delegate set, scoring does nothing.
		if (scoreAddDelegate != null)
		{ scoreAddDelegate(_time, _distance); }
	}

	// test whether a specific point is within this object
	public abstract bool
	IsInside
	(
		Vector2 _touchPos
	);
}
