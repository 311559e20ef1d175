using GameCodeShared;
using GestureLib;
using UnityEngine;

namespace SkippingGame
{
	// The skipping game's driver. The rope turns at the pace of the setup's skip events and the player's
	// taps make the cat jump: a cat in the air as the rope passes under it counts a skip, one still on the
	// ground (a late jump, or none) trips and snags the rope. A challenge runs against its clock, which
	// its bonus events add to, and gives its skips as the score; free play with a rope goes on until the
	// player leaves. Either way the skips go back to the cat as playedness.
	public class SkippingGameScript : MonoBehaviour
	{
		const float c_deployTime = 1.0f;
		const float c_countDownTime = 3.0f;
		const float c_crouchTime = 0.1f;
		const float c_jumpTime = 0.4f;
		const float c_landTime = 0.1f;
		const float c_snagTime = 1.0f;
		const float c_resultDelay = 2.0f;
		const float c_bonusFlashTime = 1.0f;
		const float c_bonusFlashPeriod = 0.25f;
		const int c_ropePositions = 17;
		const float c_ropeHalfLength = 60.0f;
		const float c_ropeRadius = 30.0f;

		SkippingSetup m_setup;
		RopeRendererBase[] m_ropes;
		AnimationQueue m_cubAnims;
		Vector3 m_catPos;
		GestureSystem.NewGestureHandler m_gestureHandler;

		CatState m_catState = CatState.Starting;
		RopeState m_ropeState = RopeState.Deploying;
		ChallengeState m_challengeState;
		JumpRequest m_jumpRequest = JumpRequest.None;
		BonusVisiblity m_bonusVisibility = BonusVisiblity.None;

		float m_catTime;
		float m_ropeTime;
		float m_ropePhase = 0.5f;			// turns of the rope: 0 overhead, 0.5 under the cat's feet
		int m_nextEvent;
		SkipEvent m_skipEvent;
		int m_eventSkips;
		float m_timeLeft;
		SkipBonusEvent m_bonus;
		float m_bonusTimeLeft;
		int m_skips;
		int m_trips;

		MiniGameScoringGUI m_scoring;
		MiniGameScoringRow m_scoreRow;
		MiniGameScoringRow m_timeRow;
		GUIEngine.GUIBanner m_status;

		public void Awake()
		{
			// A challenge brings its setup; a rope from the inventory plays at the default pace
			m_setup = MiniGameSetup.Challenge as ChallengeSetupSkippingGame;
			if (m_setup == null)
			{
				SkippingRopeSetup rope = new SkippingRopeSetup(MiniGameSetup.PlayItem);
				rope.m_events = new SkipEvent[] { new SkipEvent() };
				m_setup = new SkippingSetup(rope);
			}
			m_challengeState = m_setup.IsChallenge() ? ChallengeState.Waiting : ChallengeState.None;
			m_timeLeft = m_setup.m_challengeTime;
			NextEvent();

			GameObject cat = GameObject.FindGameObjectWithTag("TheCat");
			m_cubAnims = cat.GetComponent<AnimationQueue>();
			m_catPos = cat.GetComponent<CubUtils>().originalCubPos;
			m_ropes = (RopeRendererBase[])FindObjectsOfType(typeof(RopeRendererBase));
			foreach (RopeRenderer rope in FindObjectsOfType(typeof(RopeRenderer)))
			{
				rope.RopeMaterialName = m_setup.m_unlockableID.ToString();
			}

			m_gestureHandler = HandleNewGesture;
			GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);

			m_scoring = new MiniGameScoringGUI();
			m_scoring.Init(true, m_challengeState != ChallengeState.None);
			m_scoreRow = m_scoring.CreateNewRow(FrontEnd.GUI.Local("GUI_Score"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.Right);
			m_scoreRow.SetFormat(MiniGameScoringRow.FormatType.ScoreLarge);
			m_scoreRow.FormatValue(0);
			if (m_challengeState != ChallengeState.None)
			{
				m_timeRow = m_scoring.CreateNewRow(FrontEnd.GUI.Local("GUI_Time"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.RightFixedDP);
				m_timeRow.SetFormat(MiniGameScoringRow.FormatType.Time);
			}
			m_status = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, string.Empty));
			m_status.Colour = GUIEngine.GUIColour.Yellow;
			FrontEnd.GUI.Add(m_status, GUIEngine.GUILocation.Centre, FrontEnd.GUI.MiniGameScreen);
		}

		public void Start()
		{
			foreach (RopeRendererBase rope in m_ropes)
			{
				rope.SetNumPositions(c_ropePositions);
			}
			SetCatState(CatState.Starting);
			PlaceRope();

			Utils.MusicPlayer.OnStartScene();
			StartCoroutine(DesiresScript.ContinuousIncrease());
		}

		public void OnDestroy()
		{
			GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
			m_scoring.FadeAndDestroy(0.0f);
			m_status.LifeTime = m_status.FadeOut = 0.0f;

			MiniGameSetup.GameResult result;
			result.m_wasChallenge = m_challengeState != ChallengeState.None;
			result.m_playedness = (uint)m_skips * 3;
			MiniGameSetup.GameResults.Enqueue(result);
		}

		void HandleNewGesture(GestureSystem.GestureStateCollection _newGestures)
		{
			if (_newGestures.Count > 0)
			{
				m_jumpRequest = JumpRequest.Low;
			}
		}

		public void Update()
		{
			float dt = Time.deltaTime;
			UpdateCat(dt);
			UpdateRope(dt);

			if (m_challengeState == ChallengeState.Playing)
			{
				m_timeLeft -= dt;
				if (m_timeLeft <= 0.0f)
				{
					m_timeLeft = 0.0f;
					Finish();
				}
			}
			else if (m_challengeState == ChallengeState.Finishing && m_ropeState == RopeState.Stopped && m_ropeTime >= c_resultDelay)
			{
				m_challengeState = ChallengeState.Finished;
				Dbg.Log("Skipping: " + m_skips + " skips, " + m_trips + " trips");
				FrontEnd.GUI.ShowChallengeResult(m_setup.m_challengeID, (uint)m_skips);
			}

			UpdateGUI(dt);
			PlaceRope();
		}

		void UpdateCat(float _dt)
		{
			m_catTime += _dt;
			switch (m_catState)
			{
			case CatState.Starting:
				if (m_ropeState != RopeState.Deploying)
				{
					SetCatState(CatState.Idle);
				}
				break;
			case CatState.Idle:
				if (m_jumpRequest != JumpRequest.None)
				{
					SetCatState(CatState.Crouching);
				}
				break;
			case CatState.Crouching:
				if (m_catTime >= c_crouchTime)
				{
					SetCatState(CatState.Jumping);
				}
				break;
			case CatState.Jumping:
				if (m_catTime >= c_jumpTime)
				{
					SetCatState(CatState.LandRecover);
				}
				break;
			case CatState.LandRecover:
				if (m_catTime >= c_landTime)
				{
					SetCatState(CatState.Idle);
				}
				break;
			case CatState.LandTrip:
			case CatState.Tripping:
				if (m_ropeState != RopeState.Snagged)
				{
					SetCatState(CatState.Idle);
				}
				break;
			}
			m_jumpRequest = JumpRequest.None;
		}

		void UpdateRope(float _dt)
		{
			m_ropeTime += _dt;
			switch (m_ropeState)
			{
			case RopeState.Deploying:
				if (m_ropeTime >= c_deployTime)
				{
					SetRopeState(m_challengeState == ChallengeState.Waiting ? RopeState.ChallengeCountDown : RopeState.Starting);
				}
				break;
			case RopeState.ChallengeCountDown:
				if (m_ropeTime >= c_countDownTime)
				{
					m_challengeState = ChallengeState.Playing;
					SetRopeState(RopeState.Starting);
				}
				break;
			case RopeState.Snagged:
				if (m_ropeTime >= c_snagTime)
				{
					SetRopeState(m_challengeState == ChallengeState.Finishing ? RopeState.Stopped : RopeState.Starting);
				}
				break;
			case RopeState.Starting:
			case RopeState.Running:
			case RopeState.Stopping:
				// Up from the cat's feet over its head and down again at the pace of the skip event
				float phase = m_ropePhase + _dt * m_skipEvent.m_atSkipsPerMin / 60.0f;
				if (phase >= 1.0f)
				{
					phase -= 1.0f;
					if (m_ropeState == RopeState.Starting)
					{
						SetRopeState(RopeState.Running);
					}
				}
				if (m_ropePhase < 0.5f && phase >= 0.5f)
				{
					if (m_ropeState == RopeState.Stopping)
					{
						phase = 0.5f;
						SetRopeState(RopeState.Stopped);
					}
					else if (m_catState == CatState.Jumping)
					{
						Skip();
					}
					else
					{
						phase = 0.5f;
						Trip(m_catState == CatState.LandRecover ? CatState.LandTrip : CatState.Tripping);
					}
				}
				m_ropePhase = phase;
				break;
			}
		}

		void Skip()
		{
			++m_skips;
			Dbg.Log("Skipping: skip " + m_skips);
			if (++m_eventSkips == m_skipEvent.m_numSkips)
			{
				NextEvent();
			}
		}

		void Trip(CatState _state)
		{
			++m_trips;
			Dbg.Log("Skipping: trip " + m_trips + " (" + _state + ")");
			SetCatState(_state);
			SetRopeState(RopeState.Snagged);
			if (m_challengeState == ChallengeState.Playing && !m_setup.m_tripsAllowed)
			{
				Finish();
			}
		}

		void Finish()
		{
			m_challengeState = ChallengeState.Finishing;
			if (m_ropeState == RopeState.Starting || m_ropeState == RopeState.Running)
			{
				SetRopeState(RopeState.Stopping);
			}
		}

		// The skip event that sets the pace next; the bonus events before it add their time to the clock.
		// After the last event the rope keeps the last pace.
		void NextEvent()
		{
			while (m_nextEvent < m_setup.m_events.Length)
			{
				BaseSkippingEvent next = m_setup.m_events[m_nextEvent++];
				if (next is SkipEvent)
				{
					m_skipEvent = (SkipEvent)next;
					m_eventSkips = 0;
					return;
				}
				if (m_challengeState != ChallengeState.None)
				{
					m_bonus = (SkipBonusEvent)next;
					m_bonusTimeLeft = m_bonus.m_showTime;
					m_timeLeft += m_bonus.m_bonusTime;
					Dbg.Log("Skipping: bonus time " + m_bonus.m_bonusTime);
				}
			}
		}

		void SetCatState(CatState _state)
		{
			m_catState = _state;
			m_catTime = 0.0f;
			m_cubAnims.PlayAnimNow("Cat_Skipping_" + _state, 0.1f, _state == CatState.Idle);
		}

		void SetRopeState(RopeState _state)
		{
			m_ropeState = _state;
			m_ropeTime = 0.0f;
		}

		void UpdateGUI(float _dt)
		{
			// The bonus shows for its time, flashing at the end of it
			m_bonusTimeLeft -= _dt;
			if (m_bonusTimeLeft <= 0.0f)
			{
				m_bonusVisibility = BonusVisiblity.None;
			}
			else if (m_bonusTimeLeft > c_bonusFlashTime)
			{
				m_bonusVisibility = BonusVisiblity.Visible;
			}
			else
			{
				m_bonusVisibility = ((int)(m_bonusTimeLeft / c_bonusFlashPeriod) % 2 == 0) ? BonusVisiblity.FlashOff : BonusVisiblity.FlashOn;
			}

			string status = null;
			if (m_ropeState == RopeState.ChallengeCountDown)
			{
				status = Mathf.CeilToInt(c_countDownTime - m_ropeTime).ToString();
			}
			else if (m_challengeState >= ChallengeState.Finishing && m_timeLeft <= 0.0f)
			{
				status = FrontEnd.GUI.Local("GUI_Out_Of_Time");
			}
			else if (m_bonusVisibility == BonusVisiblity.Visible || m_bonusVisibility == BonusVisiblity.FlashOn)
			{
				status = "+" + m_bonus.m_bonusTime;
			}
			m_status.Visible = status != null;
			m_status.Text = status ?? string.Empty;

			m_scoreRow.FormatValue(m_skips);
			if (m_timeRow != null)
			{
				m_timeRow.FormatValue(m_timeLeft);
			}
		}

		// The rope between its two ends either side of the cat, swung round the line between them
		void PlaceRope()
		{
			float angle = m_ropePhase * 2.0f * Mathf.PI;
			Vector3 swing = new Vector3(0.0f, Mathf.Cos(angle), -Mathf.Sin(angle)) * c_ropeRadius;
			Vector3 end = m_catPos + new Vector3(-c_ropeHalfLength, c_ropeRadius, 0.0f);
			for (int i = 0; i < c_ropePositions; ++i)
			{
				float along = i / (float)(c_ropePositions - 1);
				Vector3 pos = end + new Vector3(2.0f * c_ropeHalfLength * along, 0.0f, 0.0f) + swing * Mathf.Sin(along * Mathf.PI);
				foreach (RopeRendererBase rope in m_ropes)
				{
					rope.SetPosition(i, pos);
				}
			}
		}
	}
}
