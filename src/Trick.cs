/*
 * Defines gesture-driven tricks, read from XML, each pairing a trigger tree that judges a
 * GestureState with a results tree that drives animations on a receiver. A caller first uses Test,
 * which refuses locked tricks and otherwise returns the trigger's bit flags of failure reasons,
 * where None means the gesture passed. Play then captures the gesture state, starts the results,
 * fills the timeout and records play history. Advance is then called repeatedly; it asks the
 * trigger to maintain the trick, may hand over to a subtrick, and ends the results when the touch
 * lifts or the timeout runs out. TriggerSet and SubtrickTrigger nest triggers, and ResultsSet
 * nests results.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GameCodeShared;
using GestureLib;
using UnityEngine;

public class Trick
{
	#region XML Names

	/// <summary>
	/// XmlSerializer matches XML attributes and elements by these strings, so changing one changes
	/// which XML data the properties below are read from.
	/// </summary>
	private const string c_xml_attrName_trick_name = "name";
	private const string c_xml_attrName_trick_timeout = "timeout";
	private const string c_xml_attrName_trick_ludons = "ludons";
	private const string c_xml_elementName_trigger = "Trigger";
	private const string c_xml_elementName_results = "Results";

	#endregion
	#region Add others here

	[XmlElement(Trick.c_xml_elementName_trigger)]
	public Trick.Trigger m_trigger { get; set; }
	[XmlElement(Trick.c_xml_elementName_results)]
	public Trick.Results         m_results { get; set; }
	/// <summary>
	/// Set by Play and cleared whenever Advance ends the trick or hands it over; while it is null,
	/// Advance returns null at once, so a non-null value marks a trick in progress.
	/// </summary>
	[XmlIgnore]
	public GestureLib.GestureState CapturedState { get; protected set; }

	[XmlAttribute(Trick.c_xml_attrName_trick_name)]
	public GameCodeShared.TrickID m_trickID { get; set; }
	/// <summary>
	/// Grace period that Advance refills each frame the trigger maintains the trick and drains by
	/// Time.deltaTime otherwise; with 0.5 at about 0.0167 per frame, roughly 30 unmaintained frames
	/// pass before the trick ends.
	/// </summary>
	[XmlAttribute(Trick.c_xml_attrName_trick_timeout)]
	public float m_timeoutMax { get; set; }
	[XmlAttribute(Trick.c_xml_attrName_trick_ludons)]
	public uint m_ludons { get; set; }

	/// <summary>
	/// Running countdown for the current play; being protected rather than public, XmlSerializer
	/// does not read it.
	/// </summary>
	protected float m_timeout;

	#endregion

	#region Helper Test Functions

	/// <summary>
	/// Gives Results implementations the animation queue to play clips on and a way to send the
	/// character back to idling.
	/// </summary>
	public interface ITrickResultsReceiver
	{
		AnimationQueue GetAnimationQueue();
		void StartIdling(float _crossFade, bool _queue);
	}

	/// <summary>
	/// Folds variant IDs onto the ID that unlocks and history are keyed by: SpinJumpLeft and
	/// SpinJumpRight both give SpinJump, and any ID without a case comes back unchanged.
	/// </summary>
	public static GameCodeShared.TrickID GetLogicalTrickID(GameCodeShared.TrickID _trickID)
	{
		switch (_trickID)
		{
			case GameCodeShared.TrickID.SpinJumpLeft:			return GameCodeShared.TrickID.SpinJump;
			case GameCodeShared.TrickID.SpinJumpRight:			return GameCodeShared.TrickID.SpinJump;
			case GameCodeShared.TrickID.BallerinaDummy:			return GameCodeShared.TrickID.Ballerina;
			case GameCodeShared.TrickID.SittingJump:			return GameCodeShared.TrickID.HighJump;			
		}

		return _trickID;
	}		

	/// <summary>
	/// Checks the logical ID, so a variant such as BallerinaDummy counts as unlocked exactly when
	/// Ballerina does.
	/// </summary>
	public static bool IsUnlocked(GameCodeShared.TrickID _trick)
	{
		GameCodeShared.TrickID t = GetLogicalTrickID(_trick);
		return GameCodeShared.GameState.UnlockedTricks.ContainsKey(t);
	}
	public bool IsUnlocked()
	{
		return IsUnlocked(m_trickID);
	}
	/// <summary>
	/// Each reason is its own bit so triggers can OR several together; RepeatCountTooLow with
	/// BadDirection gives 8192 + 32 = 8224, and only None (0) means success.
	/// </summary>
	[Flags]
	public enum TrickFailureReason
	{
		None							= 0,
		Locked							= 1 << 0,
		TouchNotReleased				= 1 << 1,
		WrongGesture					= 1 << 2,
		UnrecognisedGesture				= 1 << 3,
		TooShort						= 1 << 4,
		BadDirection					= 1 << 5,
		HoldAtEndTooShort				= 1 << 6,
		HoldAtEndTooLong				= 1 << 7,
		HoldAtInflectionTooLong			= 1 << 8,
		HoldMidLineTooLong				= 1 << 9,
		PreviousMovementDisallowed		= 1 << 10,
		MissingPreviousMovement			= 1 << 11,
		NotRepeating					= 1 << 12,
		RepeatCountTooLow				= 1 << 13,
		RepeatCountTooHigh				= 1 << 14,
	}

	/// <summary>
	/// Indexes UnlockedTricks directly, so the logical ID is expected to be a key there, which is
	/// what IsUnlocked checks when Play follows a passing Test.
	/// </summary>
	private static void UpdateHistory(GameCodeShared.TrickID _trickID)
	{
		TrickID logicalTrick = GetLogicalTrickID(_trickID);
		GameCodeShared.GameState.UnlockedTricks[logicalTrick].Touch();
		GameCodeShared.AchievementManager.TestAward(AchievementID.TheRingMaster);
	}
	/// <summary>
	/// A locked trick returns Locked alone, without consulting the trigger; _playIfPossible is
	/// passed on so gesture triggers may accept a gesture that is still only possible.
	/// </summary>
	public Trick.TrickFailureReason Test(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		if (!IsUnlocked())
		{
			return Trick.TrickFailureReason.Locked;
		}
		return m_trigger.TestState(_gestureState, _playIfPossible);
	}

	/// <summary>
	/// Stores the captured gesture state before starting the results, then fills the timeout, so
	/// the next Advance sees an active trick with a full grace period.
	/// </summary>
	public void Play(Trick.ITrickResultsReceiver _rcvr, GestureLib.GestureState _gestureState)
	{
		_gestureState.Capture();
		CapturedState = _gestureState;
		m_results.StartTrick(_rcvr);
		m_timeout = m_timeoutMax;
		UpdateHistory(m_trickID);
	}

	/// <summary>
	/// Returns the trick that should be current after this frame: this trick while it continues, a
	/// subtrick when the trigger hands over, or null once it has ended.
	/// </summary>
	public Trick Advance(Trick.ITrickResultsReceiver _rcvr, out bool o_looped)
	{
		o_looped = false;

		if (CapturedState == null)
		{
			// No movement yet!
			return null;
		}	

		Trick multipedTrick = null;

		// MaintainTrick may set multipedTrick, through a SubtrickTrigger, and a handover takes
		// precedence over whether the trick was maintained.
		bool maintained = m_trigger.MaintainTrick(CapturedState, ref multipedTrick);

		// On a handover this trick's results are not ended here; the capture is cleared and the
		// caller receives the subtrick.
		if (multipedTrick != null)
		{
			CapturedState = null;
			return multipedTrick;
		}
		// While the touch is down, a maintained frame refills the timer and an unmaintained one
		// drains it; a lifted touch ends the trick at once whatever the timer holds.
		if (CapturedState.IsActive)
		{
			if (maintained)
			{
				m_timeout = m_timeoutMax;
			}
			else
			{
				m_timeout -= Time.deltaTime;
				if (m_timeout < 0)
				{
					m_results.EndTrick(_rcvr);
					CapturedState = null;
					return null;
				}
			}
		}
		else
		{
			m_results.EndTrick(_rcvr);
			CapturedState = null;
			return null;
		}

		// HasLooped can update stored state (MultipleAnimationResult keeps the last normalized
		// time), and it is reached only on frames where the trick continues.
		o_looped = m_results.HasLooped();
		return this;
	}
	#endregion

	#region Triggers
	/// <summary>
	/// XmlInclude registers each concrete trigger so XmlSerializer can read a derived type wherever
	/// a Trigger-typed member appears in the XML.
	/// </summary>
	[XmlInclude(typeof(SimpleCircularSwipeTrigger))]
	[XmlInclude(typeof(HoldTrigger))]
	[XmlInclude(typeof(FlingTrigger))]
	[XmlInclude(typeof(LineTrigger))]
	[XmlInclude(typeof(SubtrickTrigger))]
	[XmlInclude(typeof(ContinuingGestureTrigger))]
	[XmlInclude(typeof(TriggerSet))]
	[XmlInclude(typeof(SimpleStraightSwipeTrigger))]
	[XmlInclude(typeof(SimpleGestureTrigger))]
	public abstract class Trigger
	{
		/// <summary>
		/// Limits that SimpleGestureTrigger and ContinuingGestureTrigger compare with the
		/// GestureState hold measures; exceeding one sets the matching Hold...TooLong flag.
		/// </summary>
		public const float c_gesture_max_hold_end 		= 0.5f;
		public const float c_gesture_max_hold_midLine 	= 0.1f;
		public const float c_gesture_max_hold_atInflection = 0.4f;
		
		/// <summary>
		/// TestState returns None to pass or an OR of reasons; MaintainTrick returns whether a
		/// running trick should continue, and may set o_subTrick to hand over.
		/// </summary>
		public abstract Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible);
		public abstract bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick);
	}
	#endregion

	#region Results
	[XmlInclude(typeof(SingleAnimationResult))]
	[XmlInclude(typeof(ResultsSet))]
	[XmlInclude(typeof(MultipleAnimationResult))]
	[XmlInclude(typeof(EmptyResult))]
	public abstract class Results
	{
		/// <summary>
		/// StartTrick is called by Play, EndTrick by Advance when the trick ends, and HasLooped
		/// once per continuing Advance.
		/// </summary>
		public abstract void StartTrick(Trick.ITrickResultsReceiver _rcvr);
		public abstract void EndTrick(Trick.ITrickResultsReceiver _rcvr);
		public abstract bool HasLooped();
	}

	#endregion
}

/// <summary>
/// Plays nothing and never reports a loop, for tricks that need no animation.
/// </summary>
public class EmptyResult : Trick.Results
{
	public override void StartTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		// This results type does nothing at all!
	}
	public override void EndTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		// This results type does nothing at all!
	}
	public override bool HasLooped()
	{
		return false;
	}
}

/// <summary>
/// Forwards each call to the children in list order; HasLooped uses |= rather than ||, so every
/// child is asked and each keeps its own loop tracking current, while an empty list gives false.
/// </summary>
public class ResultsSet : Trick.Results
{
	public List<Trick.Results> m_results;

	public override void StartTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		foreach(Trick.Results result in m_results)
		{
			result.StartTrick(_rcvr);	
		}
	}

	public override void EndTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		foreach(Trick.Results result in m_results)
		{
			result.EndTrick(_rcvr);	
		}
	}

	public override bool HasLooped()
	{
		bool r = false;

		foreach(Trick.Results result in m_results)
		{
			r |= result.HasLooped();
		}
		return r;
	}

}

/// <summary>
/// Plays one non-looping clip now with a 0.125 crossfade (0.25 * 0.5); when the queue accepts it,
/// idling is queued after it with a 0.3 fade. EndTrick has nothing to stop and a loop is never
/// reported.
/// </summary>
public class SingleAnimationResult : Trick.Results
{
	private const string c_xml_attrName_anim = "anim";
	[XmlAttribute(SingleAnimationResult.c_xml_attrName_anim)]
	public string m_animName;

	public override void StartTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		QueuedAnimation loopAnimState = _rcvr.GetAnimationQueue().PlayAnimNow( m_animName, 0.25f * 0.5f, false);
		if (loopAnimState != null)
		{
			float fadeout = 0.3f;
			_rcvr.StartIdling(fadeout, true);
		}
	}

	public override void EndTrick(Trick.ITrickResultsReceiver _rcvr)
	{}

	public override bool HasLooped()
	{
		return false;
	}
}

/// <summary>
/// Plays an intro clip, then a looping clip until EndTrick, then an outro followed by idling.
/// </summary>
public class MultipleAnimationResult : Trick.Results
{

	private const string c_xml_elementName_in = "in";
	private const string c_xml_elementName_loop = "loop";
	private const string c_xml_elementName_out = "out";

	[XmlElement(MultipleAnimationResult.c_xml_elementName_in)]
	public string m_inAnimName;
	[XmlElement(MultipleAnimationResult.c_xml_elementName_loop)]
	public string m_loopAnimName;
	[XmlElement(MultipleAnimationResult.c_xml_elementName_out)]
	public string m_outAnimName;

	/// <summary>
	/// m_queuedOut lets QueueOutAnim run once per StartTrick; m_loopAnimState is the loop clip used
	/// for wrap detection and is null when there is no loop or the outro is queued; m_loopAnimPT is
	/// the last normalized time read.
	/// </summary>
	protected bool m_queuedOut;
	protected QueuedAnimation m_loopAnimState = null;
	protected float m_loopAnimPT;

	public override void StartTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		m_queuedOut = false;
		m_loopAnimPT = 0;

		// If the intro starts, the loop is queued behind it with a 0.25 fade and a refused loop
		// goes straight to the outro; if the intro is refused, the loop is played at once instead.
		if (_rcvr.GetAnimationQueue().PlayAnimNow( m_inAnimName, 0.25f * 0.5f, false) != null)
		{
			if ((m_loopAnimState = _rcvr.GetAnimationQueue().QueueAnim( m_loopAnimName, 0.25f, true)) == null)
			{
				QueueOutAnim(_rcvr);
			}	
		}
		else
		{
			m_loopAnimState = _rcvr.GetAnimationQueue().PlayAnimNow( m_loopAnimName, 0.25f * 0.5f, true);
		}
	}

	public override void EndTrick(Trick.ITrickResultsReceiver _rcvr)
	{
		QueueOutAnim(_rcvr);
	}

	/// <summary>
	/// Reports a wrap when the normalized time drops between calls: a stored 0.95 followed by a
	/// reading of 0.05 gives true. Since StartTrick resets the stored value to 0, the first call
	/// after it returns false for any reading of zero or more.
	/// </summary>
	public override bool HasLooped()
	{
		if (m_loopAnimState == null) return false;

		float oldPT = m_loopAnimPT;
		m_loopAnimPT = m_loopAnimState.normalizedTime;
		return m_loopAnimPT < oldPT;
	}

	/// <summary>
	/// Queues the outro and then idling with a 0.3 fade (0.25 * 1.2), and drops the loop handle so
	/// HasLooped returns false from then on.
	/// </summary>
	protected void QueueOutAnim(Trick.ITrickResultsReceiver _rcvr)
	{
		if (!m_queuedOut)
		{
			m_queuedOut = true;
			_rcvr.GetAnimationQueue().QueueAnim( m_outAnimName, 0.25f, false);
			_rcvr.StartIdling(0.25f * 1.2f, true);
			m_loopAnimState = null;
		}
	}
}

/// <summary>
/// Combines child triggers with AND or OR, set separately for triggering and for maintaining.
/// </summary>
public class TriggerSet : Trick.Trigger
{
	private const string c_xml_attrName_triggerRequiresAll = "triggerRequiresAll";
	private const string c_xml_attrName_maintainRequiresAll = "maintainRequiresAll";
	private const string c_xml_elementName_trigger = "Trigger";

	[XmlAttribute(TriggerSet.c_xml_attrName_triggerRequiresAll)]
	public bool m_triggerOnAll = true;

	[XmlAttribute(TriggerSet.c_xml_attrName_maintainRequiresAll)]
	public bool m_maintainOnAll = true;

	[XmlElement(TriggerSet.c_xml_elementName_trigger)]

	public List<Trick.Trigger> m_subTriggers;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		// AND starts at true and ANDs in each child's pass, OR starts at false and ORs it in;
		// every child is always tested and all failure flags are gathered, but they are returned
		// only when the set fails. An empty list returns None in either mode, since r stays None.
		bool triggered = m_triggerOnAll;
		Trick.TrickFailureReason r = Trick.TrickFailureReason.None;

		foreach(Trick.Trigger trigger in m_subTriggers)
		{
			Trick.TrickFailureReason result = trigger.TestState(_gestureState, _playIfPossible);
			if (m_triggerOnAll)
			{
				triggered &= (result == Trick.TrickFailureReason.None);	
			}
			else
			{
				triggered |= (result == Trick.TrickFailureReason.None);	
			}
			r |= result;
		}

		return triggered ? Trick.TrickFailureReason.None : r;
	}

	/// <summary>
	/// Compound &amp;= and |= evaluate the right side every time, so each child's MaintainTrick
	/// runs and a later child can overwrite an o_subTrick set by an earlier one; an empty list
	/// maintains under AND and not under OR.
	/// </summary>
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		bool maintained = m_maintainOnAll;

		foreach(Trick.Trigger trigger in m_subTriggers)
		{
			if (m_maintainOnAll)
			{
				maintained &= trigger.MaintainTrick(_gestureState, ref o_subTrick);	
			}
			else
			{
				maintained |= trigger.MaintainTrick(_gestureState, ref o_subTrick);	
			}
		}

		return maintained;
	}

}

/// <summary>
/// Passes a repeated straight swipe whose count lies in [m_minCount, m_maxCount] and whose angle is
/// within tolerance.
/// </summary>
public class SimpleStraightSwipeTrigger : Trick.Trigger
{
	private const string c_xml_attrName_minCount = "minCount";
	private const string c_xml_attrName_maxCount = "maxCount";
	private const string c_xml_attrName_angle = "angle";
	private const string c_xml_attrName_angleTolerance = "angleTolerance";
	private const string c_xml_attrName_allowPrevious = "allowPrevious";

	[XmlAttribute(SimpleStraightSwipeTrigger.c_xml_attrName_minCount)]
	public int m_minCount;
	[XmlAttribute(SimpleStraightSwipeTrigger.c_xml_attrName_maxCount)]
	public int m_maxCount = Int32.MaxValue;
	[XmlAttribute(SimpleStraightSwipeTrigger.c_xml_attrName_angle)]
	public float m_angle;
	[XmlAttribute(SimpleStraightSwipeTrigger.c_xml_attrName_angleTolerance)]
	public float m_angleTolerance;
	[XmlAttribute(SimpleStraightSwipeTrigger.c_xml_attrName_allowPrevious)]
	public bool m_allowPrevious = true;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		Trick.TrickFailureReason failureReason = Trick.TrickFailureReason.None;
		// A gesture that is not a RepeatedSwipe, or that lacks swipe data, gets NotRepeating alone
		// and no further checks.
		GestureState.RepeatedSwipeState? rswipe = _gestureState.RepeatedSwipe;

		if (_gestureState.Type != GestureState.Types.RepeatedSwipe || !rswipe.HasValue)
		{
			failureReason |= Trick.TrickFailureReason.NotRepeating;
		}
		else 
		{
			if (rswipe.Value.Count < m_minCount)
			{
				failureReason |= Trick.TrickFailureReason.RepeatCountTooLow;
			}
			if (rswipe.Value.Count > m_maxCount)
			{
				failureReason |= Trick.TrickFailureReason.RepeatCountTooHigh;
			}
			// The difference is folded by 180 into about (-90.01, 89.99], so opposite directions
			// count as the same line: with m_angle 10 and a swipe at 185, -175 + 180 = 5, within a
			// tolerance of 10.
			float angDiff = m_angle - rswipe.Value.Angle;
			// Inordinately careful about this equality check due to data types
			while (angDiff > 89.99f)
			{
				angDiff -= 180;
			}
			while (angDiff < -90.01f)
			{
				angDiff += 180;
			}

			if (Mathf.Abs(angDiff) > m_angleTolerance)
			{
				failureReason |= Trick.TrickFailureReason.BadDirection;
			}
		}

		return failureReason;
	}

	/// <summary>
	/// Keeps going only while the touch is down and the current swipe still passes the full test.
	/// </summary>
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return _gestureState.IsActive && TestState(_gestureState, true) == Trick.TrickFailureReason.None;
	}

}

/// <summary>
/// Passes a circular swipe with at least m_minRotations turns, optionally in a required direction.
/// </summary>
public class SimpleCircularSwipeTrigger : Trick.Trigger
{
	private const string c_xml_attrName_clockwise = "clockwise";
	private const string c_xml_attrName_minRotations = "minRotations";
	private const string c_xml_attrName_allowPrevious = "allowPrevious";

	/// <summary>
	/// Null accepts either direction; this setting is read from an element, unlike the others,
	/// which are attributes.
	/// </summary>
	[XmlElement(SimpleCircularSwipeTrigger.c_xml_attrName_clockwise)]
	public bool? m_clockwise;
	[XmlAttribute(SimpleCircularSwipeTrigger.c_xml_attrName_minRotations)]
	public int m_minRotations;
	[XmlAttribute(SimpleCircularSwipeTrigger.c_xml_attrName_allowPrevious)]
	public bool m_allowPrevious = true;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		Trick.TrickFailureReason failureReason = Trick.TrickFailureReason.None;
		GestureState.CircularSwipeState? csw = _gestureState.CircularSwipe;

		// Any gesture other than a CircularSwipe with data gets NotRepeating alone.
		if (_gestureState.Type != GestureState.Types.CircularSwipe || !csw.HasValue)
		{
			failureReason |= Trick.TrickFailureReason.NotRepeating;
		}
		else
		{
			if (csw.Value.RotationCount < m_minRotations)
			{
				failureReason |= Trick.TrickFailureReason.RepeatCountTooLow;
			}
			if (m_clockwise != null && m_clockwise != csw.Value.IsClockwise)
			{
				failureReason |= Trick.TrickFailureReason.BadDirection;
			}
		}

		return failureReason;
	}

	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return _gestureState.IsActive && TestState(_gestureState, true) == Trick.TrickFailureReason.None;
	}

}

/// <summary>
/// Passes a finished, released gesture whose name matches, ignoring case, within the hold limits;
/// it never maintains, so a trick it started ends on release or when the timeout runs out.
/// </summary>
public class SimpleGestureTrigger : Trick.Trigger
{
	private const string c_xml_attrName_gesture = "gesture";

	[XmlAttribute(SimpleGestureTrigger.c_xml_attrName_gesture)]
	public string m_gestureName;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		Trick.TrickFailureReason r = Trick.TrickFailureReason.None;

		if (_gestureState.HoldTime > Trick.Trigger.c_gesture_max_hold_end)
		{
			r |= Trick.TrickFailureReason.HoldAtEndTooLong;
		}

		if (_gestureState.LongestHoldMidLine > Trick.Trigger.c_gesture_max_hold_midLine)
		{
			r |= Trick.TrickFailureReason.HoldMidLineTooLong;
		}

		if (_gestureState.LongestHoldAtInflection > Trick.Trigger.c_gesture_max_hold_atInflection)
		{
			r |= Trick.TrickFailureReason.HoldAtInflectionTooLong;
		}

		if (_gestureState.IsActive)
		{
			r |= Trick.TrickFailureReason.TouchNotReleased;
		}

		Gesture gesture = _gestureState.Gesture;
		// With _playIfPossible, a PossibleGesture stands in for a missing final one, but an active
		// touch still fails through TouchNotReleased.
		if (_playIfPossible && gesture == null)
		{
			gesture = _gestureState.PossibleGesture;
		}
		if (_gestureState.Type != GestureState.Types.Gesture || gesture == null)
		{
			r |= Trick.TrickFailureReason.UnrecognisedGesture;
		}
		else if (!gesture.Name.Equals(m_gestureName, StringComparison.OrdinalIgnoreCase))
		{
			r |= Trick.TrickFailureReason.WrongGesture;
		}

		return r;
	}
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return false;
	}

}

/// <summary>
/// Unlike SimpleGestureTrigger, it checks neither end hold, release nor gesture type when testing,
/// so it can pass while the finger is still moving.
/// </summary>
public class ContinuingGestureTrigger : Trick.Trigger
{
	private const string c_xml_attrName_gesture = "gesture";

	[XmlAttribute(ContinuingGestureTrigger.c_xml_attrName_gesture)]
	public string m_gestureName;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		Trick.TrickFailureReason r = Trick.TrickFailureReason.None;

		if (_gestureState.LongestHoldMidLine > Trick.Trigger.c_gesture_max_hold_midLine)
		{
			r |= Trick.TrickFailureReason.HoldMidLineTooLong;
		}

		if (_gestureState.LongestHoldAtInflection > Trick.Trigger.c_gesture_max_hold_atInflection)
		{
			r |= Trick.TrickFailureReason.HoldAtInflectionTooLong;
		}

		GestureLib.Gesture gesture = _gestureState.Gesture;

		if (_playIfPossible && gesture == null)
		{
			gesture = _gestureState.PossibleGesture;
		}
	

		if (gesture == null)
		{
			r |= Trick.TrickFailureReason.UnrecognisedGesture;
		}
		else if (!gesture.Name.Equals(m_gestureName, StringComparison.OrdinalIgnoreCase))
		{
			r |= Trick.TrickFailureReason.WrongGesture;
		}

		return r;
	}
	/// <summary>
	/// Maintains only for a Gesture-type state with the touch down and a final Gesture; the name is
	/// compared with ==, so case must match here, whereas TestState ignores case.
	/// </summary>
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		if (_gestureState != null &&
			_gestureState.Type == GestureState.Types.Gesture &&
			_gestureState.IsActive)
		{
			Gesture g = _gestureState.Gesture;
			if (g != null)
			{
				if (g.Name == m_gestureName)
				{
					return true;
				}
			}
		}
		return false;
	}

}

/// <summary>
/// Testing is delegated to the inner trigger; while running, subtricks are tried in list order
/// through Trick.Test, lock check included, and the first that passes is handed back through
/// o_subTrick for Advance to return.
/// </summary>
public class SubtrickTrigger : Trick.Trigger
{
	private const string c_xml_elementName_trigger = "Trigger";
	private const string c_xml_elementName_trick = "Trick";

	[XmlElement(SubtrickTrigger.c_xml_elementName_trick)]
	public List<Trick> m_subtricks;

	[XmlElement(SubtrickTrigger.c_xml_elementName_trigger)]
	public Trick.Trigger m_trigger;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		return m_trigger.TestState(_gestureState, _playIfPossible);
	}

	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{

		foreach(Trick t in m_subtricks)
		{
			if (t.Test(_gestureState, true) == Trick.TrickFailureReason.None)
			{
				o_subTrick = t;
				return true;
			}
		}
		return m_trigger.MaintainTrick(_gestureState, ref o_subTrick);
	}

}

public class LineTrigger : Trick.Trigger
{
	private const string c_xml_attrName_angle = "angle";
	private const string c_xml_attrName_angleTolerance = "angleTolerance";
	private const string c_xml_attrName_allowPrevious = "allowPrevious";
	private const string c_xml_attrName_testFirstStroke = "testFirstStroke";
	/// <summary>
	/// Squared minimum stroke length, 50 * 50, so strokes can be compared by sqrMagnitude without a
	/// square root.
	/// </summary>
	private const float c_minLengthSq = 2500f;

	[XmlAttribute(LineTrigger.c_xml_attrName_angle)]
	public float m_angle;
	[XmlAttribute(LineTrigger.c_xml_attrName_angleTolerance)]
	public float m_angleTolerance;
	[XmlAttribute(LineTrigger.c_xml_attrName_allowPrevious)]
	public bool m_allowPrevious;
	[XmlAttribute(LineTrigger.c_xml_attrName_testFirstStroke)]
	public bool m_testFirstStroke;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		// We need to extract the last stroke, because we're going to be testing
		// the trajectory of the most recent stroke
		Vector2 delta;

		// The first stroke runs from simplified point 0 to point 1, so at least two points are
		// needed.
		if (m_testFirstStroke)
		{
			// We need at least two points to retreive our result, if we don't have them
			if (_gestureState.SimplifiedPoints.Count < 2)
			{
				return Trick.TrickFailureReason.MissingPreviousMovement;
			}

			delta = _gestureState.SimplifiedPoints[1] - _gestureState.SimplifiedPoints[0];
		}
		else
		{
			if (_gestureState.SimplifiedPoints.Count == 0)
			{
				return Trick.TrickFailureReason.TooShort;
			}
			// The latest stroke runs from the last simplified point to the touch; while it is
			// shorter than 50, earlier segments are tried. With three points and the touch 20
			// away, p1 - p0 is tried next, and if that is short too the walk stops at 0 and falls
			// back to the touch delta, which then fails as TooShort.
			int startPoint = _gestureState.SimplifiedPoints.Count - 1;

			delta = _gestureState.TouchPosition - _gestureState.SimplifiedPoints[startPoint];

			// We need to walk back through the points until the stroke is long enough!
			while (delta.sqrMagnitude < c_minLengthSq)
			{
				startPoint--;
				if (startPoint <= 0)
				{
					break;
				}

				delta = _gestureState.SimplifiedPoints[startPoint] - _gestureState.SimplifiedPoints[startPoint-1];
			}

			// We've walked the points, but there isn't enough to go on... refer to the touch position;
			// we might get lucky!
			if (startPoint == 0)
			{
				delta = _gestureState.TouchPosition - _gestureState.SimplifiedPoints[_gestureState.SimplifiedPoints.Count - 1];
			}
		}

		// Time to test our "sanity".
		Trick.TrickFailureReason r = Trick.TrickFailureReason.None;

		// With allowPrevious off, any earlier turn in the path, meaning more than one simplified
		// point, fails.
		if (!m_allowPrevious && _gestureState.SimplifiedPoints.Count > 1)
		{
			r |= Trick.TrickFailureReason.PreviousMovementDisallowed;
		}

		if (c_minLengthSq > delta.sqrMagnitude)
		{
			r |= Trick.TrickFailureReason.TooShort;
		}

		// A tolerance of 179.99 or more turns the direction check off. Atan2(-x, -y) gives 0 for a
		// delta of (0, -100) and 90 for (-100, 0); the difference is then folded into 0 to 180, so
		// m_angle 170 against -170 gives 340, then 20.
		if (m_angleTolerance < 179.99f)
		{
			float gestureAngle = (Mathf.Rad2Deg) * (float)System.Math.Atan2(-delta.x, -delta.y);

			// This is used for the purposes of an individual stroke so the result will be between -180 and 180.
			
			float diff = Mathf.Abs(m_angle - gestureAngle);

			while (diff > 360)
			{
				diff -= 360;
			}

			if (diff > 180)
			{
				diff = 360 - diff;
			}

			if (diff > m_angleTolerance)
			{
				r |= Trick.TrickFailureReason.BadDirection;
			}
		}

		return r;
	}
	/// <summary>
	/// Unlike the swipe and hold triggers, it does not require the touch to be down in order to
	/// maintain.
	/// </summary>
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return TestState(_gestureState, true) == Trick.TrickFailureReason.None;
	}

}

/// <summary>
/// Passes only a released touch that GestureState flags as a fling; a non-fling is reported as
/// HoldAtEndTooLong, and it never maintains.
/// </summary>
public class FlingTrigger : Trick.Trigger
{
	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		if (_gestureState.IsActive)
		{
			return Trick.TrickFailureReason.TouchNotReleased;
		}

		// This was tested within the hold to tell us that the gesture is a fling:

		if (!_gestureState.IsFling)
		{
			return Trick.TrickFailureReason.HoldAtEndTooLong;
		}
		return Trick.TrickFailureReason.None;
	}

	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return false;
	}

}

/// <summary>
/// The -1 defaults switch a limit off: a negative minimum passes any non-negative hold time, and
/// the maximum is checked only above -0.001, so 0 is a real limit. With min 0.5, max 2 and a hold
/// of 2.5, HoldAtEndTooLong is set.
/// </summary>
public class HoldTrigger : Trick.Trigger
{
	private const string c_xml_attrName_minHoldTime = "minHoldTime";
	private const string c_xml_attrName_maxHoldTime = "maxHoldTime";

	[XmlAttribute(HoldTrigger.c_xml_attrName_minHoldTime)]
	public float m_minHoldTime = -1;
	[XmlAttribute(HoldTrigger.c_xml_attrName_maxHoldTime)]
	public float m_maxHoldTime = -1;

	public override Trick.TrickFailureReason TestState(GestureLib.GestureState _gestureState, bool _playIfPossible)
	{
		Trick.TrickFailureReason r = Trick.TrickFailureReason.None;

		if (_gestureState.HoldTime < m_minHoldTime)
		{
			r |= Trick.TrickFailureReason.HoldAtEndTooShort;
		}

		if (m_maxHoldTime > -0.001f && _gestureState.HoldTime > m_maxHoldTime)
		{
			r |= Trick.TrickFailureReason.HoldAtEndTooLong;
		}

		return r;		
	}
	public override bool MaintainTrick(GestureLib.GestureState _gestureState, ref Trick o_subTrick)
	{
		return _gestureState.IsActive && TestState(_gestureState, true) == Trick.TrickFailureReason.None;
	}

}
