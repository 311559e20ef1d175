using UnityEngine;
using System.Collections;
using GestureLib;

/// <summary>
/// Drives the main scene: sets up the cub, runs the idle and desire loop, turns touch into
/// head-look targets and button presses, and plays reward and rank-up sequences.
/// </summary>
public class MainInteractionScript : MonoBehaviour
{
	// The cub object
	private GameObject m_cub;
	private CubUtils m_cubUtils;
	private AnimationQueue m_cubAnims;
	private HeadLookBehaviour m_cubHeadLook;
	private CameraAngleSwitcher m_camera;
	private Camera m_defaultCamera;
	public ItemAttacher attacher;
	private const int buttonSize = 40;
	private GestureSystem.NewGestureHandler m_gestureHandler;
	private GestureState m_currentTouch;
	private bool m_buttonPressed;
	private bool m_outsideButtonPressed;
	private bool m_touchMoved;
	private Vector2 m_touchPos;
	private Vector2 m_touchDelta;
	private HeadLookBehaviour.Target m_touchHeadLookTarget;
	private HeadLookBehaviour.Target m_rightEyeHeadLookTarget;
	private HeadLookBehaviour.Target m_leftEyeHeadLookTarget;
	private float m_headLookAttentiveness;
	private bool m_allowLookAtTouch;
	private System.Random random = new System.Random();

	// default (idle) state
	public GameCodeShared.AnimSequence defaultState;

	// different states
	public GameCodeShared.AnimSequence[] otherStates;

	// we have an idle behaviour plus desire behaviours for the slightly unusual ones: water, food
	// & toilet. I don't completely like that fact, but it's the simplest way to implement this.
	public CatDesireBehaviour idleBehaviour;
	public CatDesireBehaviour thirstBehaviour;
	public CatDesireBehaviour hungerBehaviour;
	public CatDesireBehaviour dirtinessBehaviour;
	public CatDesireBehaviour affectionBehaviour;
	public CatDesireBehaviour playfulnessBehaviour;
	/// <summary>
	/// Indexed by the value of GetGreatestDesire, so slot order must match the desire index used by
	/// catState.Desires.
	/// </summary>
	private CatDesireBehaviour[] m_desireBehaviours = new CatDesireBehaviour[5];

	// sequences to choose from when the player ranks up
	public string[] levelUpSequences;

	// particle effects emitted in turn during the rank up sequence
	public GameObject[] levelUpPFX;

	// sound played when the player ranks up
	public string levelUpSoundName;

	// number of seconds after starting level until the desires mode runs
	public float initialWaitTime = 3.0f;

	// the pattern followed by Idle and desire behaviours:
	// - Perform idle behaviours every idleMin-idleMax seconds
	// - If at least one desire is over its threshold, do nothing but the relevant desire behaviour until they're all below their threshold.
	//   - Perform desire behaviours every desireSmallest-desireLargest seconds, instead of idle behaviours

	// min time to next idle behaviour after doing one
	public float betweenIdleMin = 1.0f;
	// max time to next idle behaviour after doing one
	public float betweenIdleMax = 3.0f;
	// min time till next desire behaviour while still hungry.
	public float betweenDesireSmallestMin = 2.0f;
	// max time till next desire behaviour while still hungry.
	public float betweenDesireLargestMin = 10.0f;
	// min time till next desire behaviour while still hungry.
	public float betweenFetchSmallestMin = 2.0f;
	// max time till next desire behaviour while still hungry.
	public float betweenFetchLargestMin = 10.0f;
	// max amount of time after which we should give up fetching an item
	public float fetchTimeout = 10.0f;

	// set by gestures
	public bool buttonPressed { get { return m_buttonPressed; } }
	public bool outsideButtonPressed { get { return m_outsideButtonPressed; } }

	public float headLookAttentiveness { set { m_headLookAttentiveness = value; } }
	public bool allowLookAtTouch { set { m_allowLookAtTouch = value; } }

	// Set cat based upon our chosen one
	public void Awake()
	{
		// test code so that we can run this scene from the editor
		GameCodeShared.GameController.EnsureGameState();

		// add Cub to scene
		CatReplacer replacer = CatReplacer.Get();
		if (replacer)
		{
			m_cub = replacer.GetCat(GameCodeShared.GameState.Cat.Breed);
			replacer.ChangeBackdrop(GameCodeShared.GameController.LoadedEnvironment);
		}

		// Falls back to a cub placed in the scene when there is no replacer or it returned no cat.
		if (m_cub == null)
		{
			m_cub = GameObject.Find("Cub");
		}

		// get cub utils
		m_cubUtils = m_cub.GetComponent<CubUtils>();
		m_cubAnims = m_cub.GetComponent<AnimationQueue>();
		m_cubHeadLook = m_cub.GetComponent<HeadLookBehaviour>();
		attacher = m_cub.GetComponent<ItemAttacher>();

		// get camera utils
		GameObject camObject = GameObject.Find("Camera");
		m_camera = camObject.GetComponent<CameraAngleSwitcher>();

		// get default camera, so we can disable on camera switch
		m_defaultCamera = GameObject.Find("CameraDefault").camera;
		
		// cache StrokeAndClean script
		m_strokeScript = GameObject.Find("Script_StrokeAndClean").GetComponent<StrokeAndCleanScript>();
		m_strokeScript.SetCat(m_cub);

		// This order must line up with the desire index returned by GetGreatestDesire in
		// DesiresMode.
		m_desireBehaviours[0] = thirstBehaviour;
		m_desireBehaviours[1] = hungerBehaviour;
		m_desireBehaviours[2] = dirtinessBehaviour;
		m_desireBehaviours[3] = affectionBehaviour;
		m_desireBehaviours[4] = playfulnessBehaviour;

		// link behaviours to sequences
		idleBehaviour.ResolveLinks();

		// Every desire behaviour field must be assigned; a null entry throws here.
		foreach (CatDesireBehaviour behaviour in m_desireBehaviours)
		{
			behaviour.ResolveLinks();
		}

		// check for adoption mode, and override default animation sequence, plus do any custom
		// intro sequence that may be needed
		m_actionOnStart = DesiresScript.GetNextAction();

		if (m_actionOnStart != null)
		{
			int altAnimSeqsCount = m_actionOnStart.altAnimSequences != null 
				? m_actionOnStart.altAnimSequences.Length : 0;
			
			// Slot 0 is the main sequence and slots 1..n are the alternates. With 2 alternates,
			// Next(3) picks 0, 1 or 2 with equal chance.
			int animsCount = 1 + altAnimSeqsCount;

			int animSeqId = random.Next(animsCount);
			
			string animSeq = animSeqId > 0 
				? m_actionOnStart.altAnimSequences[animSeqId - 1] : m_actionOnStart.animSequence;
			
			m_playSequenceOnStart = GameCodeShared.AnimSequence.ResolveLink(animSeq);

			if (m_actionOnStart.startOffscreen)
			{
				m_cubUtils.StartCubOffscreen();
			}
		}

		// notify game controller that this scene has started
		GameCodeShared.GameController.OnStartingMainInteraction();
	}
	
	/// <summary>
	/// The handler is registered in HandleButtonPresses; removing it stops the global gesture
	/// system calling into a destroyed object.
	/// </summary>
	public void OnDestroy()
	{
		// Ensure we have been unregistered!
		if(m_gestureHandler != null)
		{
			GameCodeShared.GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
			m_gestureHandler = null;
		}
	}

	// main desire loop
	public void Start()
	{
		// Do head look setup here, since otherwise we need to include the head look condition in CubUtils.Awake.
		m_touchHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(0.5f, 1.0f, Vector3.zero, 1, false), false);
		m_rightEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero, 1, false), false);
		m_leftEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero, 1, false), false);
		m_cubHeadLook.NullTarget.MinDuration = 1.5f;
		m_cubHeadLook.NullTarget.RandDuration = 1.5f;
		m_cubHeadLook.NullTarget.SelectionWeight = 1;

		Utils.MusicPlayer.OnStartScene();
		StartCoroutine(HandleButtonPresses());

		// The adopt path starts DesiresMode itself once its sequence ends.
		if ((m_actionOnStart != null) && (m_actionOnStart.name == "Adopt"))
		{
			StartCoroutine(DoAdopt());
		}
		else
		{
			StartCoroutine(DesiresMode());
		}

		// this code is attempting to give the IntroSceneStarted tutorials a chance to load before sending the message
		if (GameCodeShared.GameState.FastBootEnabled || Application.loadedLevelName == "StartScreen")
		{
			StartCoroutine(DeferredSendIntroStarted());
		}

		// Set after the check, so a first boot outside StartScreen skips the event and every later
		// Start sends it.
		GameCodeShared.GameState.FastBootEnabled = true;
	}

	/// <summary>
	/// Waits one frame so listeners created this frame exist before the event is sent.
	/// </summary>
	protected IEnumerator DeferredSendIntroStarted()
	{
		yield return null;
		GameCodeShared.Globals.FindEvent(GameCodeShared.GameEventID.IntroSceneStarted).Send();
		yield return null;
	}

	/// <summary>
	/// With _startingUp true, desires and head look are left off here; DesiresMode turns them back
	/// on after its rewards.
	/// </summary>
	public IEnumerator LaunchStroking(GameCodeShared.UnlockableItemID _item, bool _startingUp)
	{
		// disable head look
		m_headLookAttentiveness = 0.0f;
		m_allowLookAtTouch = false;

		// Prevent desire build up while stroking mode
		DesiresScript.increaseDesiresOverTime = false;

		// m_defaultStateInstance must already be set; DesiresMode and DoAdopt set it before
		// stroking can start.
		yield return m_strokeScript.StartCoroutine(m_strokeScript.StrokingMode(_item, m_defaultStateInstance));

		yield return null;

		// If not starting up, reward player
		if (_startingUp == false)
		{
			yield return StartCoroutine(DoPlayerRewards());

			// Resume desire build up again
			DesiresScript.increaseDesiresOverTime = true;

			// re-enable head look
			m_headLookAttentiveness = 0.9f;
			m_allowLookAtTouch = true;
		}
	}

	GameCodeShared.AnimSequence m_playSequenceOnStart;
	CatDesireAction m_actionOnStart;
	GameCodeShared.AnimSequenceInstance m_defaultStateInstance;
	GameObject m_currentPFX;
	StrokeAndCleanScript m_strokeScript;

	IEnumerator DoAdopt()
	{
		// Setting this here makes DesiresMode skip its own SwitchTo.
		m_defaultStateInstance = m_cubAnims.sequences.SwitchTo(defaultState);

		// special case for adopt mode - play the specified sequence
		if (m_playSequenceOnStart != null)
		{
			GameCodeShared.AnimSequenceInstance actionSeq = m_cubAnims.sequences.Push(m_playSequenceOnStart);

			while (actionSeq.state != GameCodeShared.AnimSequenceState.Finished)
			{
				yield return null;
			}
		}

		GameCodeShared.AchievementManager.EnsureAward(GameCodeShared.AchievementID.AFriendForLife);
		// Cleared before DesiresMode so it takes the plain path and does not replay the start
		// sequence.
		m_actionOnStart = null;
		m_playSequenceOnStart = null;
		
		// Not yielded: DoAdopt ends while DesiresMode keeps running as its own coroutine.
		StartCoroutine(DesiresMode());
	}
	
	IEnumerator DoLevelUp()
	{		
		GameCodeShared.GameController.ForceSaveSoon = true;

		GameObject cam = null;
		if (levelUpSequences != null && levelUpSequences.Length > 0)
		{
			string seqName = levelUpSequences[random.Next(levelUpSequences.Length)];

			GameCodeShared.AnimSequence seq = GameCodeShared.AnimSequence.ResolveLink(seqName);
			if (seq != null)
			{
				GUIEngine.GUIBanner banner;
				banner = new GUIEngine.GUIBanner(null, new GUIEngine.GUIText(FrontEnd.GUIFonts.VeryLarge, FrontEnd.GUI.Local("GUI_NEW_RANK_EARNED_SHORT")));
				banner.Colour = GUIEngine.GUIColour.Yellow;
				FrontEnd.GUI.Add(banner, GUIEngine.GUILocation.Bottom, FrontEnd.GUI.HomeScreen);

				cam = GameObject.Find("CameraLevelUp");
				if (cam != null && cam.camera != null)
				{
					m_camera.SwitchToNewAngle(cam.camera, 0.5f);
				}

				// Play uplevel sound
				if (levelUpSoundName != null && levelUpSoundName.Length > 0)
				{
					AudioClip sound = AudioLibrary.GetClip(levelUpSoundName);
					if (sound != null)
					{
						Utils.AudioSourceWrapper.PlayOneShot(m_camera.audio, sound);
					}
				}


				// The timer starts at zero, so the first effect fires on the first frame, then one
				// every 0.3 s, wrapping round the array.
				int nextFireworkIdx = 0;
				float timeToNextFirework = 0.0f;
				GameCodeShared.AnimSequenceInstance actionSeq = m_cubAnims.sequences.Push(seq);
				while (actionSeq.state != GameCodeShared.AnimSequenceState.Finished)
				{
					if (levelUpPFX != null && levelUpPFX.Length > 0)
					{
						timeToNextFirework -= Time.deltaTime;
						if (timeToNextFirework <= 0.0f && levelUpPFX[nextFireworkIdx] != null && levelUpPFX[nextFireworkIdx].particleEmitter != null)
						{
							levelUpPFX[nextFireworkIdx].particleEmitter.Emit();
							timeToNextFirework = 0.3f;
							nextFireworkIdx = (nextFireworkIdx + 1) % levelUpPFX.Length;
						}
					}
					yield return null;
				}
				FrontEnd.GUI.Remove(banner, FrontEnd.GUI.HomeScreen);
			}
		}
		FrontEnd.GUI.ShowCertificate();

		// Switches back only when the level-up camera was used.
		if (cam != null && cam.camera != null)
		{
			m_camera.SwitchToNewAngle(m_defaultCamera, 1.0f);
		}

		// Holds here while the time scale is under 0.1, so callers resume only once time runs
		// again.
		while (Time.timeScale < 0.1f)
		{
			yield return null;
		}
	}
	
	IEnumerator DoPlayerRewards()
	{
		GameCodeShared.GameController.IssuePlayerRewards();

		yield return null;

		// Level-up runs only when a rank was gained since the last clear.
		if (GameCodeShared.XPManager.RankGains.Count > 0)
		{
			while (!FrontEnd.GUI.ReadyForUpLevelBanner)
			{
				yield return null;
			}

			FrontEnd.GUI.NotifyNewUnlocksOnNextShow();

			// Cleared before the sequence so a later reward pass does not play it again.
			GameCodeShared.XPManager.RankGains.Clear();

			yield return StartCoroutine(DoLevelUp());
		}

		FrontEnd.GUI.NotifyNewUnlocks();
	}

	IEnumerator DesiresMode()
	{
		// switch sequence (unless we're in adopt mode)
		if (m_defaultStateInstance == null)
		{
			m_defaultStateInstance = m_cubAnims.sequences.SwitchTo(defaultState);
		}

		// special case for initial stroking
		if  ((m_actionOnStart != null) &&
			(m_actionOnStart.unlockableItem == GameCodeShared.UnlockableItemID.Cleaning_NylonBrush ||
			 m_actionOnStart.unlockableItem == GameCodeShared.UnlockableItemID.Cleaning_SpongeBasic ||
			 m_actionOnStart.unlockableItem == GameCodeShared.UnlockableItemID.Cleaning_SpongePaw))
		{
			// One frame's delay before stroking starts.
			yield return null;
			yield return StartCoroutine(LaunchStroking(m_actionOnStart.unlockableItem, true));
		}
		else
		{
			// special case for adopt mode - play the specified sequence
			if (m_playSequenceOnStart != null)
			{
				MainInteractionProp bowlToAnimateOn = null;
				ItemAnimatingComponent itemAttacher = null;
				// Only bowl items show a prop and attach it; other items just play the sequence.
				switch(m_actionOnStart.unlockableItem) {
				case GameCodeShared.UnlockableItemID.Bowl_Food:
				case GameCodeShared.UnlockableItemID.Bowl_Water:
					GameObject bowlGO = GameObject.Find(m_actionOnStart.unlockableItem.ToString());
					if (bowlGO != null) {
						bowlToAnimateOn = bowlGO.GetComponent<MainInteractionProp>();
						if (bowlToAnimateOn != null) {
							bowlToAnimateOn.propVisible = true;
							itemAttacher = m_cub.GetComponent<ItemAnimatingComponent>();
							if (itemAttacher != null) {
								itemAttacher.SetItem(bowlToAnimateOn.gameObject);
							}
							{
								// Spawn Water Particle Effect at thirst bowl location and parent it to Mouth bone
								m_currentPFX = GameObject.Find(m_actionOnStart.particles);
								if (m_currentPFX != null)
								{
									StartCoroutine(DelayEatDrinkParticleEffect());
								}
							}
						}
					}
					break;
				}

				{
					GameCodeShared.AnimSequenceInstance actionSeq = m_cubAnims.sequences.Push(m_playSequenceOnStart);

					// Pending may end in Playing or go straight to Finished; the bowl handling
					// below runs only for Playing.
					while (actionSeq.state == GameCodeShared.AnimSequenceState.Pending)
					{
						yield return null;
					}

					// Check for meal drop offs only as they are spawned from a bowl.
					if(actionSeq.state == GameCodeShared.AnimSequenceState.Playing && bowlToAnimateOn != null)
					{
						// Set Object Position parented to cat to be in same place as Bowl it spawned from
						{
							Vector3 PFXOffset = Vector3.zero;
							Vector3 PFXStartPos = Vector3.zero;

							if (m_currentPFX != null)
							{
								PFXStartPos = m_currentPFX.transform.position;
								// The offset keeps the effect at the same place relative to the
								// bowl while the bowl moves with the cat.
								PFXOffset = m_currentPFX.transform.position - bowlToAnimateOn.transform.position;
							}

							// Fixed head-down time in seconds: 4.208 for food, 3.540 for water.
							float headDownTimer = m_actionOnStart.unlockableItem == GameCodeShared.UnlockableItemID.Bowl_Food ? 4.208f : 3.540f;
							while (headDownTimer > 0.0f)
							{
								yield return null;
								if (m_currentPFX != null)
								{
									m_currentPFX.transform.position = bowlToAnimateOn.transform.position + PFXOffset;
								}
								headDownTimer -= Time.deltaTime;
							}

							// Reset Pos
							if (m_currentPFX != null)
							{
								// Puts the effect back where it started so the next use begins
								// from the same spot.
								m_currentPFX.transform.position = PFXStartPos;
							}
						}
	
						// Stop Spawn PFX
						if (m_currentPFX != null)
						{
							m_currentPFX.particleEmitter.emit = false;
							m_currentPFX = null;
						}

						// If no attacher, remove the food at the regular time (i.e. this is an idle desire action)
						if(itemAttacher == null) {
							bowlToAnimateOn.StartCoroutine(bowlToAnimateOn.AnimateOff());
						} else {
							// For hunger we sync with the end of the attach/detach sequence instead. We accomplish this by waiting for teh signal in the
							// sequence instead. A little bit of a cheat. Should tie in more closely with AnimationSequence when we get more time.
							while (actionSeq.signal == true)
							{
								yield return null;
							}

							if (m_actionOnStart.unlockableItem == GameCodeShared.UnlockableItemID.Bowl_Food)
							{
								yield return new WaitForSeconds(1.0f);
							}

							// This version removes the food immediately instead.
							bowlToAnimateOn.propVisible = false;
							itemAttacher.SetItem(null);
						}
					}

					while (actionSeq.state != GameCodeShared.AnimSequenceState.Finished)
					{
						yield return null;
					}

					if (m_actionOnStart.stackableItem != GameCodeShared.StackableItemID.Stackable_None)
					{
						GameCodeShared.StackableState stackableState;
						if (GameCodeShared.GameState.StackableItems.TryGetValue(m_actionOnStart.stackableItem, out stackableState))
						{
							stackableState.History.Touch();
						}

						GameCodeShared.AchievementManager.TestAward(GameCodeShared.AchievementID.AnimalCarer);
					}
					
					// Hides and detaches again for the case where the sequence never reached
					// Playing and the step above did not run.
					if(bowlToAnimateOn != null) {
						bowlToAnimateOn.propVisible = false;
						if(itemAttacher != null) {
							itemAttacher.SetItem(null);
						}
					}
				}
			}
		}

		m_actionOnStart = null;
		m_playSequenceOnStart = null;
		yield return StartCoroutine(DoPlayerRewards());
		
		// This time will get overwritten if an idle sequence plays, but that could just mean that the jingles and XP bar
		// get covered up for a frame maybe.. or maybe you wouldn't see any of that anyways. :/
		// Still, I feel like this is a bit of a hack and that it'd be better to refactor the overlay so that it doesn't
		// rely on none of those other animations happening.
		DesiresScript.increaseDesiresOverTime = true;
		m_headLookAttentiveness = 0.9f;
		m_allowLookAtTouch = true;

		// main loop:
		// We do this at a regular rhythm. Initially we're just on the idle sequences.
		// If a desire reaches its threshold, we interrupt the idle sequences and just do desire
		// sequences until the desire is reduced back to zero, which also has a fixed rhythm.

		float timeToNextIdle = betweenIdleMin + (float)random.NextDouble() * (betweenIdleMax - betweenIdleMin);
		// Desire timers start at zero, so a pending desire acts on the first frame after the
		// initial wait.
		float timeToNextDesireIdle = 0.0f;
		float timeToNextDesireFetch = 0.0f;

		// just to buy a little time before disturbing the player
		float initialWaitTimer = initialWaitTime;

		while (true)
		{
			yield return null;
			
			if (initialWaitTimer > 0.0f)
			{
				initialWaitTimer -= Time.deltaTime;
			}
			
			// Checked even during the initial wait, so a press always starts stroking.
			if (m_buttonPressed)
			{
				yield return StartCoroutine(LaunchStroking(GameCodeShared.UnlockableItemID.Unlockable_None, false));
			}

			if (initialWaitTimer <= 0.0f)
			{
				// Clamped at zero so a long frame or stroke does not build up negative time.
				timeToNextIdle = Mathf.Max(0.0f, timeToNextIdle - Time.deltaTime);
				timeToNextDesireIdle = Mathf.Max(0.0f, timeToNextDesireIdle - Time.deltaTime);
				timeToNextDesireFetch = Mathf.Max(0.0f, timeToNextDesireFetch - Time.deltaTime);

				// check for desires with high enough value
				
				GameCodeShared.CatStateStore catState = GameCodeShared.GameState.Cat;
				int greatestNeedIdx = (int)catState.GetGreatestDesire();
				float greatestNeedVal = catState.Desires[greatestNeedIdx];

				// Checked in order fetch, desire idle, plain idle; at most one runs per frame.
				// Plain idle also runs while a desire is active if neither desire timer is due.
				if (catState.HasDesire((GameCodeShared.CatDesireID)greatestNeedIdx) && timeToNextDesireFetch <= 0.0f)
				{
					// Disable head look
					m_headLookAttentiveness = 0.0f;
					m_allowLookAtTouch = false;

					yield return StartCoroutine(m_desireBehaviours[greatestNeedIdx].DoFetch(m_cubAnims, random, this));

					// Re-enable head look
					m_headLookAttentiveness = 0.9f;
					m_allowLookAtTouch = true;
					
					// Uniformly distributed from minimum to maximum time.
					timeToNextDesireFetch = betweenFetchSmallestMin + (float)random.NextDouble() * (betweenFetchLargestMin - betweenFetchSmallestMin);
				}
				else if (catState.HasDesire((GameCodeShared.CatDesireID)greatestNeedIdx) && timeToNextDesireIdle <= 0.0f)
				{
					// Disable head look
					m_headLookAttentiveness = 0.0f;
					m_allowLookAtTouch = false;

					// do one idle cycle of this desire
					yield return StartCoroutine(m_desireBehaviours[greatestNeedIdx].DoIdle(m_cubAnims, random, this, true));

					// Re-enable head look
					m_headLookAttentiveness = 0.9f;
					m_allowLookAtTouch = true;

					// Uniformly distributed from minimum to maximum time.
					timeToNextDesireIdle = betweenDesireSmallestMin + (float)random.NextDouble() * (betweenDesireLargestMin - betweenDesireSmallestMin);
				}
				else if (timeToNextIdle <= 0.0f)
				{
					// Disable head look
					m_headLookAttentiveness = 0.0f;
					m_allowLookAtTouch = false;

					// do one idle cycle
					yield return StartCoroutine(idleBehaviour.DoIdle(m_cubAnims, random, this, true));

					// Re-enable head look
					m_headLookAttentiveness = 0.9f;
					m_allowLookAtTouch = true;

					// Uniformly distributed from minimum to maximum time.
					timeToNextIdle = betweenIdleMin + (float)random.NextDouble() * (betweenIdleMax - betweenIdleMin);
				}
			}
		}
	}

	/// <summary>
	/// Reads m_currentPFX after the wait; it must still be set at that point.
	/// </summary>
	IEnumerator DelayEatDrinkParticleEffect()
	{
		yield return new WaitForSeconds(1.5f);
		m_currentPFX.particleEmitter.emit = true;
	}
	
	/// <summary>
	/// Keeps only the first gesture; new ones are ignored until m_currentTouch is cleared on
	/// release.
	/// </summary>
	private void HandleNewGesture(GestureSystem.GestureStateCollection _newGestures)
	{
        if(m_currentTouch == null && _newGestures.Count > 0) {
            m_currentTouch = _newGestures[0];
        }
	}
	
	/// <summary>
	/// The centre maps to (0,0). X is scaled by aspect so both axes are in screen-height units: on
	/// 1920x1080, x=1920 gives 0.5 × 1.78 ≈ 0.89.
	/// </summary>
	private Vector2 NormaliseTouchPosition(Vector2 _touchPosition)
	{
		// X goes from -0.5 on the left to 0.5 on the right side of the screen.
		float x = _touchPosition.x / Screen.width - 0.5f;
		x *= (float)Screen.width / (float)Screen.height;

		// Y goes from -0.5 at the bottom to 0.5 at the top of the screen.
		float y = _touchPosition.y / Screen.height - 0.5f;
		
		return new Vector2(x,y);
	}
	
	public Vector2 latestTouchPos { get { return m_touchPos; } }
    public bool touchActive { get { return m_currentTouch != null; } }

	/// <summary>
	/// Runs every frame. The press flags are cleared at the top, so a press is seen for one frame
	/// only.
	/// </summary>
	IEnumerator HandleButtonPresses()
	{
		m_gestureHandler = new GestureSystem.NewGestureHandler(HandleNewGesture);
		GameCodeShared.GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);

		while (true)
		{
			m_buttonPressed = false;
			m_outsideButtonPressed = false;

			bool lookAtTouchOnly = false;
			if (m_allowLookAtTouch && m_currentTouch != null)
			{
				// During a hold of under 2.5 s only the touch target is used and the eye targets
				// stay off.
				if (m_currentTouch.HoldTime < 2.5f)
				{
					lookAtTouchOnly = true;
				}
				// Y is flipped with Screen.height, and depth is half the camera-to-cub distance.
				Vector3 worldSpacePos = m_camera.camera.ScreenToWorldPoint(new Vector3(m_currentTouch.TouchPosition.x, (Screen.height-m_currentTouch.TouchPosition.y), (m_cubUtils.cubPos - m_camera.transform.position).magnitude * 0.5f));
				m_touchHeadLookTarget.WorldPosition = worldSpacePos;
				m_touchHeadLookTarget.Active = true;
				m_cubHeadLook.NullTarget.Active = false;
			}
			else
			{
				m_touchHeadLookTarget.Active = false;
				m_cubHeadLook.NullTarget.Active = true;
			}

			if (m_headLookAttentiveness > 0.0f && !lookAtTouchOnly)
			{
				float projectDist = (m_cubUtils.cubPos - m_camera.transform.position).magnitude * 0.1f;

				// A horizontal offset of 0.25/aspect keeps the two points evenly spaced on screen;
				// at aspect 16/9 that is 0.5 ± 0.14.
				m_rightEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new Vector3(0.5f + 0.25f / m_camera.camera.aspect, 0.6f, projectDist));
				m_leftEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new Vector3(0.5f - 0.25f / m_camera.camera.aspect, 0.6f, projectDist));

				// With no touch and attentiveness of 0.3 or less, the eye targets go off and the
				// null target holds a fixed 5 s.
				bool headLook2D = (m_allowLookAtTouch && m_currentTouch != null) || m_headLookAttentiveness > 0.3f;

				if(headLook2D) {
					m_rightEyeHeadLookTarget.Active = true;
					m_leftEyeHeadLookTarget.Active = true;
					m_cubHeadLook.NullTarget.MinDuration = 1.5f;
					m_cubHeadLook.NullTarget.RandDuration = 1.5f;
					m_cubHeadLook.NullTarget.SelectionWeight = 1;
				} else {
					m_rightEyeHeadLookTarget.Active = false;
					m_leftEyeHeadLookTarget.Active = false;
					m_cubHeadLook.NullTarget.MinDuration = 5.0f;
					m_cubHeadLook.NullTarget.RandDuration = 0.0f;
					m_cubHeadLook.NullTarget.SelectionWeight = 1;
				}
			}
			else
			{
				m_rightEyeHeadLookTarget.Active = false;
				m_leftEyeHeadLookTarget.Active = false;
			}

			if (m_currentTouch != null)
			{
                if(m_currentTouch.IsActive) {
                    // The first active frame gives a zero delta, since there is no earlier
                    // position yet.
                    if(m_touchMoved) {
                        m_touchDelta = m_currentTouch.TouchPosition - m_touchPos;
                    } else {
                        m_touchDelta = Vector2.zero;
                    }
                    m_touchPos = m_currentTouch.TouchPosition;
                    m_touchMoved = true;
                } else {
                    m_touchMoved = false;

                    // Convert into normalised screen coordinates
                    Vector2 touchPosition = NormaliseTouchPosition(m_currentTouch.TouchPosition);
                    // Pressed if the release is within 0.3 screen heights of the centre; on a
                    // 1080-pixel-high screen that is 324 px.
                    bool pressed = touchPosition.magnitude < 0.3f;
					m_buttonPressed = pressed;
					m_outsideButtonPressed = !pressed;

                    // remove
                    m_currentTouch = null;
                }
			}
			
			yield return null;
		}
	}
}
