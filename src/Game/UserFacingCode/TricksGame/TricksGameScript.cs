using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;
using GameCodeShared;
using GestureLib;
using UnityEngine;

/// <summary>
/// The tricks game's driver. The gesture system classifies the player's gestures against the tricks'
/// gesture set; a new gesture plays the first trick whose trigger it matches, on the cat "Cub", and one
/// that ends matching none is a bad gesture. A launched tricks challenge scores the tricks played and
/// shows its result when it ends; a tutorial teaches the cat the tricks it asks for.
/// </summary>
public class TricksGameScript : MonoBehaviour, Trick.ITrickResultsReceiver
{
	private const string c_tricksFile = "TricksGame/Tricks.xml";
	private const string c_gestureSetFile = "TricksGame/Gestures.xml";
	private const string c_idleAnim = "Cat_Idle";

	private AnimationQueue m_cubAnims;
	private List<Trick> m_tricks;
	private GestureSet m_otherGestureSet;
	private GestureSystem.NewGestureHandler m_gestureHandler;
	private List<GestureState> m_gestures = new List<GestureState>();
	private Trick m_trick;
	private GestureState m_trickGesture;
	private TricksChallenge m_challenge;
	private bool m_ended;

	public void Awake()
	{
		m_cubAnims = GameObject.Find("Cub").GetComponent<AnimationQueue>();

		using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(c_tricksFile, false))
		{
			m_tricks = (List<Trick>)new XmlSerializer(typeof(List<Trick>)).Deserialize(reader);
		}
		m_otherGestureSet = GlobalGestureSystem.Instance.GestureSet;
		using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(c_gestureSetFile, false))
		{
			GlobalGestureSystem.Instance.GestureSet = GestureSet.CreateFromXml(reader, false, false);
		}
		m_gestureHandler = HandleNewGestures;
		GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);
	}

	public void Start()
	{
		StartIdling(0.0f, false);

		TricksChallengeSetup setup = MiniGameSetup.Challenge as TricksChallengeSetup;
		if (setup != null)
		{
			if (setup.UseTutorialGUI)
			{
				foreach (TrickSequence sequence in setup.m_trickRequirements)
				{
					for (int i = 0; i < sequence.Count; ++i)
					{
						if (!Trick.IsUnlocked(sequence[i].m_id))
						{
							GameState.UnlockTrick(Trick.GetLogicalTrickID(sequence[i].m_id));
						}
					}
				}
			}
			m_challenge = new TricksChallenge(setup);
			m_challenge.Begin();
		}
	}

	public void OnDestroy()
	{
		GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
		GlobalGestureSystem.Instance.GestureSet = m_otherGestureSet;
	}

	private void HandleNewGestures(GestureSystem.GestureStateCollection _newGestures)
	{
		m_gestures.AddRange(_newGestures);
	}

	public void Update()
	{
		// The trick in play follows its gesture: it goes on (a loop may count), hands over to a sub-trick, or ends
		if (m_trick != null)
		{
			bool looped;
			Trick next = m_trick.Advance(this, out looped);
			if (looped && m_challenge != null)
			{
				m_challenge.OnTrickLooped(m_trick.m_trickID);
			}
			if (next != null && next != m_trick)
			{
				Play(next, m_trickGesture);
			}
			else
			{
				m_trick = next;
			}
		}

		// A new gesture plays the first trick it triggers; one that ends triggering none is a bad gesture,
		// with how it missed the trick asked for (which a tutorial explains)
		for (int i = m_gestures.Count - 1; i >= 0; --i)
		{
			GestureState gesture = m_gestures[i];
			Trick trick = m_tricks.Find(t => t.Test(gesture, false) == Trick.TrickFailureReason.None);
			if (trick != null || !gesture.IsActive)
			{
				m_gestures.RemoveAt(i);
			}
			if (trick != null)
			{
				Play(trick, gesture);
			}
			else if (!gesture.IsActive && m_challenge != null)
			{
				TrickSequenceElement wanted = m_challenge.GetCurrentTrick();
				Trick wantedTrick = (wanted == null) ? null : m_tricks.Find(t => t.m_trickID == wanted.m_id);
				if (wantedTrick != null)
				{
					m_challenge.FailureReason = wantedTrick.Test(gesture, false);
				}
				m_challenge.OnBadGesture(gesture);
			}
		}

		if (m_challenge != null && !m_ended)
		{
			if (m_trick == null)
			{
				m_challenge.OnReadyForInput();
			}
			if (!m_challenge.Advance(Time.deltaTime))
			{
				m_ended = true;
				m_challenge.End();
			}
		}
	}

	private void Play(Trick _trick, GestureState _gesture)
	{
		Dbg.Log("Trick: " + _trick.m_trickID);
		m_trick = _trick;
		m_trickGesture = _gesture;
		_trick.Play(this, _gesture);
		if (m_challenge != null)
		{
			m_challenge.OnTrickPlayed(_trick.m_trickID);
		}
	}

	public AnimationQueue GetAnimationQueue()
	{
		return m_cubAnims;
	}

	public void StartIdling(float _crossFade, bool _queue)
	{
		if (_queue)
		{
			m_cubAnims.QueueAnim(c_idleAnim, _crossFade, true);
		}
		else
		{
			m_cubAnims.PlayAnimNow(c_idleAnim, _crossFade, true);
		}
	}
}
