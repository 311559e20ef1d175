/*
 * Runs the ball and disc game from one camera and one cat: Create places the camera and cat and
 * registers the gesture handler, and SetThrownObjParams must follow before any throw, since
 * CanThrow needs the item's parameters. Each Update advances gestures and any challenge, turns a
 * lifted upward flick into a Throw, moves the item along its trajectory and tends the cat. Throw
 * builds the flight, cuts it at any obstruction and then PlanCatch picks the cat's position and
 * its catch or miss animation. The flight builders and Obstructed fill m_bounceTimes, which
 * UpdateFlight then uses for bounce sounds and particles. Once the catch or miss animation has
 * played through, ResetBall puts the item back in hand.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using GameCodeShared;
using GestureLib;

namespace BallGame
{
	// The ball and disc game that BallGameScript drives: a flick up the screen throws the item along its
	// trajectory (ballistic arcs and bounces then a roll for a ball, a climbing and curving flight for a
	// disc, cut short by any obstruction); the cat runs to the hexagon position where it can catch it
	// earliest, or chases it and misses. A challenge counts the catches and misses and ends in its result.
	public class ThrowingGame : BaseBallGame
	{
		/// <summary>
		/// The item goes Held, then InAir, then Caught or Landed, and back to Held once the cat's
		/// catch or miss animation has played through.
		/// </summary>
		public enum BallState
		{
			Held,
			InAir,
			Caught,
			Landed
		}

		// from ChasingBall on, the cat watches the thrown item
		public enum CatState
		{
			None,
			Moving,
			AtLocation,
			ChasingBall,
			Catching,
			FailAtPosition
		}

		public enum DebugChangeRequest
		{
			None
		}

		const string c_missAnim = "Cat_Ball_Miss";
		const float c_holdDistance = 30f;			// the item in the player's hand, ahead of the camera
		/// <summary>
		/// BallFlight builds at most this many arcs; after the last one the ball rolls whatever its
		/// speed.
		/// </summary>
		const int c_maxBounces = 8;
		const float c_minBounceSpeed = 50f;			// slower than this off the ground, a ball rolls
		const float c_discStraightTime = 0.3f;		// a curving disc flies straight this long first
		const float c_discCurveRadius = 400f;
		const float c_moveHandOver = 0.1f;			// the frames a movement takes to hand over to the idle
		/// <summary>
		/// The obstruction search samples the flight at this interval, so a 2 s flight is checked
		/// as 60 straight segments plus one to its end.
		/// </summary>
		const float c_step = 1f / 30f;

		public ThrowingGameConfig m_config = new ThrowingGameConfig();
		public uint m_totalCatches;
		public DebugChangeRequest m_debugChangeRequest;
		public BallState ballState { get; private set; }
		public CatState catState { get; private set; }
		public bool IsChallenge { get { return m_challenge != null; } }

		Vector3 m_cameraPos;
		/// <summary>
		/// The horizontal unit direction from the camera to the point on the ground at the hexagon
		/// centre; a throw's aim angle rotates it.
		/// </summary>
		Vector3 m_throwAxis;
		AnimationQueue m_catAnims;
		ItemAttacher m_catItems;
		GameObject m_thrownObjParticles;
		SimpleThrownObjectParams m_params;
		BallGameChallenge m_challenge;
		bool m_resultShown;
		MiniGameScoringGUI m_scoring;
		MiniGameScoringRow m_catchesRow;
		MiniGameScoringRow m_timeRow;
		GUIEngine.GUIBanner m_status;

		/// <summary>
		/// The first touch of a batch, kept until it lifts; HandleThrow reads it only then.
		/// </summary>
		GestureState m_touch;
		Trajectory m_trajectory;
		/// <summary>
		/// Times since the throw, in ascending order, at which the item touches the ground; the
		/// first entry is its first landing.
		/// </summary>
		List<float> m_bounceTimes = new List<float>();
		float m_ballTime;
		/// <summary>
		/// How many entries of m_bounceTimes have passed, which is also the index of the next one.
		/// </summary>
		uint m_bounces;
		PendingCatch m_pendingCatch;
		uint m_catchIdx;
		float m_catchTime;
		/// <summary>
		/// Null until UpdateFlight starts the planned animation; its progress reaching 1 returns
		/// the item to the hand.
		/// </summary>
		QueuedAnimation m_catchAnim;
		float m_idleTime;


		ThrowingGame(AudioSource _audioSource)
			: base(_audioSource)
		{
		}


		public static ThrowingGame Create(GameObject _camera, GameObject _cub, uint _startPos, out Vector3 _cameraTarget)
		{
			ThrowingGame game = new ThrowingGame(_camera.audio);
			// Catch animations default to DefaultCatchInfo when the config gives none.
			if (game.m_config.m_catchInfo == null)
			{
				game.m_config.m_catchInfo = DefaultCatchInfo();
			}

			Vector3 cameraPos = _camera.transform.position;
			cameraPos.y = game.m_config.m_cameraHeight;
			_camera.transform.position = cameraPos;
			game.m_cameraPos = cameraPos;
			game.SetFOV(_camera.camera.fieldOfView, _camera.camera.aspect);

			game.SetupGame(cameraPos, game.m_config.m_hexagonCentre, _startPos);
			game.m_cat.ForceToCurrentPosition();
			game.m_catAnims = _cub.GetComponent<AnimationQueue>();
			game.m_catItems = _cub.GetComponent<ItemAttacher>();
			game.SetupCatAnims(game.m_catAnims);
			game.catState = CatState.AtLocation;

			// The hexagon centre is an offset from the camera, taken down to the ground: a camera
			// at (0, 150, 0) and centre (0, 0, 500) give target (0, 0, 500) and throw axis (0, 0,
			// 1).
			_cameraTarget = cameraPos + game.m_config.m_hexagonCentre;
			_cameraTarget.y = 0f;
			game.m_throwAxis = Flat(_cameraTarget - cameraPos).normalized;

			// OnDestroy clears this handler again.
			game.m_gestureSystem.AddNewGestureHandler(game.HandleNewGestures);
			return game;
		}


		/// <summary>
		/// PlanCatch tries each of these at every position the cat may use.
		/// </summary>
		static AnimCatchInfo[] DefaultCatchInfo()
		{
			return new AnimCatchInfo[]
			{
				new AnimCatchInfo("Cat_Ball_CatchLow", 30f, 0.5f, 30f, 0f),
				new AnimCatchInfo("Cat_Ball_CatchLeft", 45f, 0.6f, 25f, -40f),
				new AnimCatchInfo("Cat_Ball_CatchRight", 45f, 0.6f, 25f, 40f),
				new AnimCatchInfo("Cat_Ball_CatchJump", 90f, 0.8f, 30f, 0f),
			};
		}


		public void SetThrownObjParticleEmitter(GameObject _emitter)
		{
			m_thrownObjParticles = _emitter;
		}


		public void SetThrownObjParams(GameObject _item, ThrownObjectParams _params)
		{
			m_params = new SimpleThrownObjectParams();
			m_params.SetFrom(_params);
			m_params.OverrideDefaultFields();
			Trajectory.SetDefaultGravity(m_params.m_gravity * 100f);		// the game measures in centimetres
			Echo("playing with " + _item.name);
			// Puts the new item in the player's hand at once.
			ResetBall();
		}


		public void SetChallenge(BallGameChallenge _challenge)
		{
			m_challenge = _challenge;
			// With a challenge, its forbidden positions go to the movement info, and a cat
			// standing on one is sent elsewhere at once.
			if (m_challenge != null)
			{
				m_resultShown = false;
				m_challenge.Reset();
				ShowHUD();
				m_movementInfo.SetForbiddenPositions(m_challenge.m_params.m_forbiddenPoints);
				if (!Allowed(GetCurCatIdx()))
				{
					MoveCat(m_movementInfo.ChooseCatPos(GetCurCatIdx(), m_random), true);
				}
			}
		}


		public Vector3 GetApproxCatVisPos()
		{
			return m_cat.GetApproxCatVisPos();
		}


		public override void Update()
		{
			// Advanced first, so a gesture begun this frame reaches HandleNewGestures before
			// HandleThrow looks at it.
			m_gestureSystem.Advance();

			if (m_challenge != null && !m_resultShown)
			{
				// The challenge runs before the pause check below, and is told each frame whether
				// the cat is ready for a throw.
				bool finished = m_challenge.Update(catState == CatState.AtLocation && !Busy());
				if (m_challenge.m_bannerState != m_challenge.State)
				{
					m_challenge.m_bannerState = m_challenge.State;
					Echo("challenge " + m_challenge.State + Score());
				}
				UpdateHUD();
				if (finished)
				{
					// Set once so the challenge stops updating and its result is shown only once.
					m_resultShown = true;
					HideHUD();
					FrontEnd.GUI.ShowChallengeResult(m_challenge.m_params.ID, m_challenge.Catches);
				}
			}

			float dt = Time.deltaTime;
			// A zero frame time is taken as a pause; dropping the touch keeps a tap on the menus
			// from becoming a throw on resume.
			if (dt == 0f)
			{
				m_touch = null;		// paused: touches are the menus'
				return;
			}

			HandleThrow();
			switch (ballState)
			{
				case BallState.InAir:
					UpdateFlight(dt);
					break;

				case BallState.Caught:
				case BallState.Landed:
					// The item stays caught or on the ground until the animation finishes.
					if (m_cat.GetAnimPropThrough(m_catchAnim) >= 1f)
					{
						ResetBall();
						catState = CatState.AtLocation;
					}
					break;
			}
			// The cat is tended every frame, in flight or not.
			UpdateCat(dt);
		}


		public void OnDestroy()
		{
			m_gestureSystem.ClearInputHandlers();
			HideHUD();
		}


		// the challenge's countdown in the middle of the screen, its catches of those needed and its time left
		void ShowHUD()
		{
			m_scoring = new MiniGameScoringGUI();
			m_scoring.Init(true, true);
			m_catchesRow = m_scoring.CreateNewRow(FrontEnd.GUI.Local("GUI_Score"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.Right);
			m_timeRow = m_scoring.CreateNewRow(FrontEnd.GUI.Local("GUI_Time"), MiniGameScoringRow.AlignType.Right, MiniGameScoringRow.AlignType.RightFixedDP);
			m_timeRow.SetFormat(MiniGameScoringRow.FormatType.Time);
			m_status = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, string.Empty));
			m_status.Colour = GUIEngine.GUIColour.Yellow;
			FrontEnd.GUI.Add(m_status, GUIEngine.GUILocation.Centre, FrontEnd.GUI.MiniGameScreen);
			UpdateHUD();
		}


		void UpdateHUD()
		{
			bool countingDown = m_challenge.State == BallGameChallengeState.WaitingForCountDown;
			m_status.Visible = countingDown;
			// A 3 second countdown: StateTimer 0.4 shows ceil(2.6) = 3, and 2.1 shows ceil(0.9) =
			// 1.
			m_status.Text = countingDown ? Mathf.CeilToInt(3f - m_challenge.StateTimer).ToString() : string.Empty;
			m_catchesRow.SetValue(m_challenge.Catches + "/" + m_challenge.RequiredCatches);
			// The time left: the limit less the time the challenge has run.
			m_timeRow.FormatValue(m_challenge.m_params.m_timeLimit - m_challenge.ChallengeTimer);
		}


		void HideHUD()
		{
			// Does nothing when no HUD is up, so OnDestroy may call it after a result has already
			// hidden it.
			if (m_scoring != null)
			{
				m_scoring.FadeAndDestroy(0f);
				// With LifeTime and FadeOut at 0 the banner begins its fade out and dies on its
				// next update.
				m_status.LifeTime = m_status.FadeOut = 0f;
				m_scoring = null;
			}
		}


		void HandleNewGestures(GestureSystem.GestureStateCollection _gestures)
		{
			// Later gestures are ignored while one is kept.
			if (m_touch == null && _gestures.Count > 0)
			{
				m_touch = _gestures[0];
			}
		}


		// a flick up the screen, once lifted: the quicker, the harder the throw; the higher it ends, the
		// higher the throw; it goes towards the point it ends at
		void HandleThrow()
		{
			if (m_touch == null || m_touch.IsActive)
			{
				return;
			}
			GestureState touch = m_touch;
			m_touch = null;

			Vector2 flick = touch.LastMoveVector;
			// A tap throws nothing; the flick must have a negative y, which is up the screen in
			// these touch coordinates (a touch ending at y 0 gives the highest throw below).
			if (touch.Type == GestureState.Types.Touch || flick.y >= 0f)
			{
				return;
			}
			if (!CanThrow())
			{
				Echo("not ready to throw");
				return;
			}

			// The time the flick would take to cross half the screen at its speed: 0.1 s over 400
			// px on an 800 px screen gives 0.1 s; with a 0.05 to 0.3 s range that is a speed
			// proportion of 1 - 0.2 = 0.8.
			float halfScreenTime = Mathf.Max(touch.LastMoveDuration, m_config.m_minThrowSwipeTime) * 0.5f * Screen.height / flick.magnitude;
			float halfWidth = Mathf.Tan(m_cameraFOV * 0.5f * Mathf.Deg2Rad) * m_cameraAspectRatio;
			ThrowParams throwParams;
			throwParams.m_speedProp = 1f - Mathf.Clamp01((halfScreenTime - m_config.m_minThrowSwipeTime) / (m_config.m_maxThrowSwipeTime - m_config.m_minThrowSwipeTime));
			// A flick ending at the top gives 1; one ending halfway down or lower gives 0.
			throwParams.m_angleProp = Mathf.Clamp01(1f - 2f * touch.TouchPosition.y / Screen.height);
			// The end point across the screen, mapped to -1..1, scaled to the view's horizontal
			// extent: at the right edge with a 60° field of view and aspect 1.5, atan(0.866) is
			// about 40.9°, before the modifier.
			throwParams.m_aim = (float)Math.Atan((touch.TouchPosition.x / Screen.width * 2f - 1f) * halfWidth) * Mathf.Rad2Deg * m_config.m_horizThrowFOVModifier;
			Throw(throwParams);
		}


		bool CanThrow()
		{
			return m_params != null && BallTransform != null && Waiting();
		}


		// the item in hand and the cat at its place, idle, while the challenge (if any) runs
		bool Waiting()
		{
			return ballState == BallState.Held && catState == CatState.AtLocation && !Busy()
				&& (m_challenge == null || m_challenge.State == BallGameChallengeState.Running);
		}


		void Throw(ThrowParams _throw)
		{
			Vector3 start = BallTransform.position;
			Vector3 dirn = Quaternion.AngleAxis(_throw.m_aim, Vector3.up) * m_throwAxis;
			Vector3 toCat = Flat(m_movementInfo.GetCatPos(GetCurCatIdx()) - start).normalized;
			// Aims near the cat's current position are pulled onto it.
			if (Vector3.Angle(dirn, toCat) <= m_config.m_maxAimAdjustAngle)
			{
				dirn = toCat;
			}
			float speed = Mathf.Lerp(m_params.m_minThrowspeed, m_params.m_maxThrowspeed, _throw.m_speedProp);

			m_bounceTimes.Clear();
			// A disc takes the whole velocity; a ball takes direction and speed apart so it can
			// add its own elevation.
			m_trajectory = m_params.m_flyingDisc ? DiscFlight(start, dirn * speed, _throw) : BallFlight(start, dirn, speed, _throw);
			Echo(String.Format("throw at {0:0} cm/s, aim {1:0.0}", speed, _throw.m_aim));
			// Obstructed may shorten the flight and rewrite m_bounceTimes, so it comes before the
			// bounce times are read and the catch is planned.
			m_trajectory = Obstructed(m_trajectory);
			m_ballTime = 0f;
			m_bounces = 0;
			ballState = BallState.InAir;
			PlaySound(m_params.m_throwSound);

			uint segment;
			Vector3 landing, vel;
			m_trajectory.PureAtTime(m_bounceTimes[0], out segment, out landing, out vel);
			Echo(String.Format("it first bounces after {0:0.00} s at {1}", m_bounceTimes[0], landing));
			PlanCatch();
		}


		// arcs from bounce to bounce, each turned a little, until it rolls
		Trajectory BallFlight(Vector3 _start, Vector3 _dirn, float _speed, ThrowParams _throw)
		{
			float angle = Mathf.Lerp(m_config.m_vertThrowMinAngle, m_config.m_vertThrowMaxAngle, _throw.m_angleProp) * Mathf.Deg2Rad;
			Vector3 vel = _dirn * (_speed * Mathf.Cos(angle)) + Vector3.up * (_speed * Mathf.Sin(angle));
			Vector3 pos = _start;
			float time = 0f;
			LinkedList<Trajectory> parts = new LinkedList<Trajectory>();
			// Arcs stop at c_maxBounces or once their summed time reaches the ball's time out.
			for (int i = 0; i < c_maxBounces && time < m_params.m_ballTimeOut; ++i)
			{
				BallisticTrajectory arc = BallisticTrajectory.Create(pos, vel);
				parts.AddLast(arc);
				time += arc.Duration();
				m_bounceTimes.Add(time);

				pos = arc.EndPos();
				// Each new arc starts on the ground.
				pos.y = 0f;
				vel = arc.EndVel() * m_params.m_bounceFactor;
				// An arc ending at (300, -400, 0) with a bounce factor of 0.5 leaves the ground at
				// (150, 200, 0).
				vel.y = -vel.y;
				float turn = ((float)m_random.NextDouble() * 2f - 1f) * m_params.m_bounceAngleChange;
				vel = Quaternion.AngleAxis(turn, Vector3.up) * vel;
				// The roll that follows starts from this velocity with its vertical part removed.
				if (vel.y < c_minBounceSpeed)
				{
					break;
				}
			}
			vel.y = 0f;
			parts.AddLast(FlatTrajectory.Create(pos, vel));
			return CompositeTrajectory.Create(parts, m_params.m_ballTimeOut);
		}


		// a disc climbs for its rise time, then sinks; a curving one turns back towards the middle
		Trajectory DiscFlight(Vector3 _start, Vector3 _vel, ThrowParams _throw)
		{
			float climb = Mathf.Lerp(m_config.m_vertMinDiscClimb, m_config.m_vertMaxDiscClimb, _throw.m_angleProp);
			float rise = Mathf.Lerp(m_params.m_minDiscRiseTime, m_params.m_maxDiscRiseTime, _throw.m_angleProp);
			DiscHeightFn height = new DiscHeightFn(_start.y, climb, rise, Trajectory.Gravity);
			// A Default curve flies as a straight one.
			bool straight = m_params.m_discFlightCurve == DiscFlightCurve.Straight || m_params.m_discFlightCurve == DiscFlightCurve.Default;

			LinkedList<Trajectory> parts = new LinkedList<Trajectory>();
			// A straight disc has no limit on its straight part; a curving one flies straight for
			// c_discStraightTime first.
			DiscTrajectory flight = DiscStraightTrajectory.Create(_start, _vel, height, straight ? float.MaxValue : c_discStraightTime);
			parts.AddLast(flight);
			// It curves only if the disc still has flight left after its straight part.
			if (!straight && flight.NextHeightFn().GetDuration() > 0f)
			{
				// The turn is opposite to the aim, and a SlightCurve turns half as much: an aim of
				// 10° with SlightCurve gives -0.5.
				float turn = (m_params.m_discFlightCurve == DiscFlightCurve.SlightCurve ? 0.5f : 1f) * (_throw.m_aim > 0f ? -1f : 1f);
				CurvedTrajectory curve = CurvedTrajectory.ExtendFrom(flight, turn, c_discCurveRadius);
				curve.TruncateTo(flight.NextHeightFn().GetDuration());
				parts.AddLast(curve);
				if (curve.NextHeightFn().GetDuration() > 0f)
				{
					parts.AddLast(DiscStraightTrajectory.ExtendFrom(curve));
				}
			}

			// A disc has one ground contact: the end of all its parts.
			float landed = 0f;
			foreach (Trajectory part in parts)
			{
				landed += part.Duration();
			}
			m_bounceTimes.Add(landed);
			return CompositeTrajectory.Create(parts, m_params.m_ballTimeOut);
		}


		// the flight up to the first obstruction it meets, then knocked back to the ground
		Trajectory Obstructed(Trajectory _flight)
		{
			uint segment;
			Vector3 from, to, vel;
			_flight.PureAtTime(0f, out segment, out from, out vel);
			// The loop runs one step past the duration so the last, shorter segment up to the end
			// is checked too.
			for (float time = c_step; time < _flight.Duration() + c_step; time += c_step)
			{
				_flight.PureAtTime(Mathf.Min(time, _flight.Duration()), out segment, out to, out vel);
				Vector3 hit = to;
				if (ThrowingGameObstruction.FindIntersection(from, to, ref hit))
				{
					float length = (to - from).magnitude;
					// The hit time is interpolated along the segment: a 20 cm step from 0.5 s with
					// the hit 5 cm along gives 0.5 + 0.0333 × 0.25, about 0.508 s.
					float hitTime = time - c_step + (length > 0f ? c_step * (hit - from).magnitude / length : 0f);
					_flight.TruncateTo(hitTime);
					// The item drops from the hit point, sent back horizontally at half the bounce
					// factor.
					Vector3 back = -vel * (m_params.m_bounceFactor * 0.5f);
					back.y = 0f;
					BallisticTrajectory drop = BallisticTrajectory.Create(hit, back);

					LinkedList<Trajectory> parts = new LinkedList<Trajectory>();
					parts.AddLast(_flight);
					parts.AddLast(drop);
					// Later bounces are dropped; the hit and the drop's landing are added in that
					// order, keeping the list ascending.
					m_bounceTimes.RemoveAll(t => t > hitTime);
					m_bounceTimes.Add(hitTime);
					m_bounceTimes.Add(hitTime + drop.Duration());
					Echo("an obstruction stops it at " + hit);
					return CompositeTrajectory.Create(parts, m_params.m_ballTimeOut);
				}
				from = to;
			}
			return _flight;
		}


		// the earliest catch the cat can get to in time, from any position it may use; else it chases the
		// item to the position nearest where it comes to rest
		void PlanCatch()
		{
			uint from = GetCurCatIdx();
			AnimCatchInfo best = null;
			float bestTime = float.MaxValue;
			Vector3 bestMiss = Vector3.zero;
			for (uint idx = 0; idx < m_movementInfo.GetNumCatPositions(); ++idx)
			{
				// Staying put is considered without checking that a move is possible.
				if (!Allowed(idx) || (idx != from && !m_movementInfo.CanCatMove(from, idx)))
				{
					continue;
				}
				float arrival = MoveTime(from, idx);
				Vector3 catPos = m_movementInfo.GetCatPos(idx);
				// Catch points are offset from each position in the cat's frame, facing the
				// camera.
				Vector3 forward = Flat(m_cameraPos - catPos).normalized;
				Vector3 right = Vector3.Cross(Vector3.up, forward);
				foreach (AnimCatchInfo info in m_config.m_catchInfo)
				{
					Vector3 point = catPos + forward * info.m_forward + right * info.m_right;
					Vector3 pos, vel;
					float time;
					m_trajectory.ClosestPointIgnoringHeight(point, out pos, out vel, out time);
					Vector3 miss = Flat(point - pos);
					// A catch must pass horizontally within the aim zone, low enough, with the cat
					// there by the time the animation must start, and earlier than the best so
					// far; ties keep the one found first.
					if (miss.magnitude <= m_config.m_excludeAimZone && pos.y <= info.m_maxCatchHeight
						&& time - info.m_timeToCatch >= arrival && time < bestTime && time <= m_trajectory.Duration())
					{
						best = info;
						bestTime = time;
						bestMiss = miss;
						m_catchIdx = idx;
					}
				}
			}

			if (best != null)
			{
				// the item meets the cat's paws
				m_trajectory.Adjustment = bestMiss * (m_trajectory.Duration() / bestTime);
				// The animation starts its own catch time before the item arrives.
				m_pendingCatch = new PendingCatch(best.m_animName, bestTime - best.m_timeToCatch, true);
				m_catchTime = bestTime;
				Echo(String.Format("the cat goes to {0} to catch it at {1:0.00} s", m_catchIdx, bestTime));
			}
			else
			{
				uint segment;
				Vector3 rest, vel;
				m_trajectory.PureAtTime(m_trajectory.Duration(), out segment, out rest, out vel);
				m_catchIdx = from;
				for (uint idx = 0; idx < m_movementInfo.GetNumCatPositions(); ++idx)
				{
					if (Allowed(idx) && m_movementInfo.CanCatMove(from, idx)
						&& Flat(m_movementInfo.GetCatPos(idx) - rest).magnitude < Flat(m_movementInfo.GetCatPos(m_catchIdx) - rest).magnitude)
					{
						m_catchIdx = idx;
					}
				}
				// The miss animation starts when the item comes to rest.
				m_pendingCatch = new PendingCatch(c_missAnim, m_trajectory.Duration(), false);
				m_catchTime = m_trajectory.Duration();
				Echo("the cat chases it to " + m_catchIdx);
			}
			MoveCat(m_catchIdx, true);
			catState = CatState.ChasingBall;
		}


		void UpdateFlight(float _dt)
		{
			m_ballTime += _dt;
			uint segment;
			Vector3 pos, vel;
			// The time is clamped so the item stays at its resting point.
			m_trajectory.AtTimeAdjusted(Mathf.Min(m_ballTime, m_trajectory.Duration()), out segment, out pos, out vel);
			BallTransform.position = pos;

			// Several bounces passed within one frame are each counted and sounded.
			while (m_bounces < m_bounceTimes.Count && m_bounceTimes[(int)m_bounces] <= m_ballTime)
			{
				++m_bounces;
				PlaySound(m_params.m_bounceSound);
				if (m_thrownObjParticles != null)
				{
					m_thrownObjParticles.transform.position = pos;
					m_thrownObjParticles.particleEmitter.Emit(10);
				}
			}

			// The catch or miss starts once; the cat is snapped onto its planned position first.
			if (m_catchAnim == null && m_ballTime >= m_pendingCatch.m_startAnimAtTime)
			{
				m_cat.ForcePosition(m_movementInfo.GetCatPos(m_catchIdx));
				m_catchAnim = m_cat.PlayAnimation(m_pendingCatch.m_anim, 0.1f, true);
				catState = m_pendingCatch.m_goodCatch ? CatState.Catching : CatState.FailAtPosition;
			}

			// A good catch ends the flight at the catch time, before the trajectory's end;
			// otherwise the item lands at the end.
			if (m_pendingCatch.m_goodCatch && m_ballTime >= m_catchTime)
			{
				ballState = BallState.Caught;
				++m_totalCatches;
				if (m_challenge != null)
				{
					m_challenge.CatchAttempt(true, m_bounces);
				}
				if (m_catItems != null)
				{
					m_catItems.HappyEffect();
				}
				Echo("caught after " + m_bounces + " bounces" + Score());
			}
			else if (m_ballTime >= m_trajectory.Duration())
			{
				ballState = BallState.Landed;
				if (m_challenge != null)
				{
					m_challenge.CatchAttempt(false, m_bounces);
				}
				Echo("missed" + Score());
			}
		}


		// a cat left waiting too long wanders to another position
		void UpdateCat(float _dt)
		{
			if (catState == CatState.Moving && !Busy())
			{
				catState = CatState.AtLocation;
			}

			if (Waiting())
			{
				m_idleTime += _dt;
				// MoveCat resets the idle time, so the cat wanders once per bored interval.
				if (m_idleTime >= m_config.m_catBoredTime)
				{
					MoveCat(m_movementInfo.ChooseCatPos(GetCurCatIdx(), m_random), false);
				}
			}
		}


		void MoveCat(uint _idx, bool _immediately)
		{
			// The idle time is reset even when the cat does not move.
			m_idleTime = 0f;
			if (_idx != GetCurCatIdx() && m_cat.MoveTo(_idx, _immediately))
			{
				catState = CatState.Moving;
			}
		}


		// how long the cat takes to get from one position to another: its longest movement animation, or
		// the second its stand-in movement takes
		float MoveTime(uint _from, uint _to)
		{
			if (_from == _to)
			{
				return 0f;
			}
			float time = 0f;
			foreach (string anim in m_movementInfo.GetCatMovement(_from, _to).m_anims)
			{
				if (m_catAnims.ContainsAnim(anim))
				{
					time = Mathf.Max(time, m_catAnims.animation[anim].length);
				}
			}
			// Animations of 0.8 and 1.2 s give 1.3 s; none found give 1.1 s.
			return (time > 0f ? time : 1f) + c_moveHandOver;
		}


		// the cat's own position 0, by the player, and a challenge's forbidden positions are not used
		bool Allowed(uint _idx)
		{
			return _idx != (uint)HexagonPositionIndex.MIN && (m_challenge == null || m_challenge.m_params.m_forbiddenPoints == null
				|| Array.IndexOf(m_challenge.m_params.m_forbiddenPoints, _idx) < 0);
		}


		void ResetBall()
		{
			ballState = BallState.Held;
			m_trajectory = null;
			m_pendingCatch = null;
			m_catchAnim = null;
			m_idleTime = 0f;
			if (BallTransform != null)
			{
				// The hold point is 30 cm along the throw axis at the configured ball height.
				Vector3 hold = m_cameraPos + m_throwAxis * c_holdDistance;
				hold.y = m_config.m_ballHeight;
				BallTransform.position = hold;
			}
		}


		string Score()
		{
			if (m_challenge != null)
			{
				return ": " + m_challenge.Catches + " catches, " + m_challenge.Misses + " misses";
			}
			return ": " + m_totalCatches + " catches";
		}


		void PlaySound(string _name)
		{
			// Parameters with no sound name play nothing.
			if (!String.IsNullOrEmpty(_name))
			{
				PlayOneShot(AudioLibrary.GetClip(_name));
			}
		}


		void Echo(string _text)
		{
			if (m_config.m_echoToConsole)
			{
				Debug.Log("ThrowingGame: " + _text);
			}
		}


		static Vector3 Flat(Vector3 _v)
		{
			return new Vector3(_v.x, 0f, _v.z);
		}
	}
}
