/*
 * Drives the adoption scene. Awake loads the glade environment, puts the chosen breed's cat in
 * place and caches its components. Start registers head-look targets and launches two coroutines.
 * DoAdopt plays the entry animation, switches the camera and walks the GUI through the adoption
 * and naming prompts. HandleButtonPresses runs every frame: it steers the cat's gaze toward the
 * current touch or the camera, and turns each finished touch into a one-frame centre or off-centre
 * press. The two coroutines share m_headLookAttentiveness and m_allowLookAtTouch, which default to
 * off until DoAdopt turns them on after the entry animation.
 */
using System.Collections;
using System.Collections.Generic;
using GameCodeShared;
using Utils;
using FrontEnd;

public class AdoptionScript : UnityEngine.MonoBehaviour
{
	private const int buttonSize = 40;

	UnityEngine.GameObject m_cub;
	CubUtils m_cubUtils;
	AnimationQueue m_cubAnims;
	HeadLookBehaviour m_cubHeadLook;
	
	CameraAngleSwitcher m_camera;
	UnityEngine.Camera m_defaultCamera = null;
	
	GestureLib.GestureSystem.NewGestureHandler m_gestureHandler = null;
	/// <summary>
	/// The single touch being followed. HandleNewGesture sets it only while it is empty, and
	/// HandleButtonPresses clears it on the frame the touch ends.
	/// </summary>
	GestureLib.GestureState m_currentTouch = null;
	
	/// <summary>
	/// True for one frame after a tracked touch ends within 0.3 of the screen centre, in
	/// NormaliseTouchPosition units. HandleButtonPresses resets it at the top of every pass.
	/// </summary>
	public bool buttonPressed { get { return m_buttonPressed; } } 
	private bool m_buttonPressed = false;
	
	/// <summary>
	/// Set on the release frame when the end point is 0.3 or farther from centre, so it and
	/// buttonPressed are never both true.
	/// </summary>
	public bool outsideButtonPressed { get { return m_outsideButtonPressed; } }
	private bool m_outsideButtonPressed = false;
	
	/// <summary>
	/// Per-touch drag state. m_touchPos is the last sampled position and m_touchDelta the movement
	/// since the previous frame. m_touchMoved marks that a previous sample exists, so the first
	/// frame's delta is zero.
	/// </summary>
	bool m_touchMoved;
	UnityEngine.Vector2 m_touchPos;
	UnityEngine.Vector2 m_touchDelta;
	
	public AnimSequence defaultState;
	public AnimSequence runInSequence;

	HeadLookBehaviour.Target m_touchHeadLookTarget;
	HeadLookBehaviour.Target m_rightEyeHeadLookTarget;
	HeadLookBehaviour.Target m_leftEyeHeadLookTarget;
	
	/// <summary>
	/// Zero, the default, disables both eye targets. Values above 0.3 keep them active even with no
	/// touch.
	/// </summary>
	float m_headLookAttentiveness;
	public float headLookAttentiveness
	{
		set
		{
			m_headLookAttentiveness = value;
		}
	}
	
	bool m_allowLookAtTouch;
	public bool allowLookAtTouch
	{
		set
		{
			m_allowLookAtTouch = value;
		}
	}

	public void Awake()
	{
		GameController.EnsureGameState();
		GameController.LoadEnvironment( UnlockableItemID.Environment_Glade );

		CatReplacer catReplacer = CatReplacer.Get();
		if (catReplacer) 
		{
			// remove existing stand-in
			UnityEngine.GameObject standInCat = UnityEngine.GameObject.Find("Cub");
			// spawn real cat
			m_cub = catReplacer.GetCat(GameState.Cat.Breed);
			// set up backdrop
			catReplacer.ChangeBackdrop(GameController.LoadedEnvironment);
			// remove non-selected Cub stand-in AFTER backdrop (who will instantiate the Cub prefab on Awake)
			if (standInCat != null) {
				UnityEngine.Object.DestroyImmediate(standInCat);
			}
		}		
		
		// Without a replacer, or if it returned nothing, the cat already in the scene is used.
		if (m_cub == null) 
			m_cub = UnityEngine.GameObject.Find("Cub");
		
		m_cubUtils = m_cub.GetComponent<CubUtils>();
		m_cubUtils.StartCubOffscreen();
		m_cubAnims = m_cub.GetComponent<AnimationQueue>();
		m_cubHeadLook = m_cub.GetComponent<HeadLookBehaviour>();
		m_camera = UnityEngine.GameObject.Find("Camera").GetComponent<CameraAngleSwitcher>();
		
		m_defaultCamera = UnityEngine.GameObject.Find("CameraDefault").camera;
	}
	
	public void OnDestroy()
	{
		if(m_gestureHandler != null)
		{
			GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
			m_gestureHandler = null;
		}

		GameController.LoadHomeEnvironment();
	}
	
	public void Start() 
	{		
		// Adds a touch target and two eye targets, which HandleButtonPresses places either side of
		// the screen centre. All start inactive.
		m_touchHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target( 0.5f, 1.0f, UnityEngine.Vector3.zero, 1, false ), false );
		m_rightEyeHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target( 1.5f, 1.5f, UnityEngine.Vector3.zero, 1, false ), false );
		m_leftEyeHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target(1.5f, 1.5f, UnityEngine.Vector3.zero, 1, false ), false );

		// These idle-target values of 1.5 and 1.5 match what HandleButtonPresses sets while the
		// eye targets are active; it switches to 5 and 0 when they are not.
		m_cubHeadLook.NullTarget.MinDuration = 1.5f;
		m_cubHeadLook.NullTarget.RandDuration = 1.5f;
		m_cubHeadLook.NullTarget.SelectionWeight = 1;
		
		Utils.MusicPlayer.OnStartScene();

		// Both coroutines run on this object, and HandleButtonPresses never ends on its own.
		StartCoroutine(HandleButtonPresses());
		StartCoroutine(DoAdopt());
	}
	
	private IEnumerator DoAdopt()
	{
		// enter fake adoption state
		FrontEnd.GUI.StartAdoption();

		m_cubAnims.sequences.SwitchTo( defaultState );

		// e.g. run in if there is one
		if(runInSequence != null)
		{
			// Waits for the run-in to reach Finished. That happens after its last clip is trashed,
			// or if it is popped before starting.
			AnimSequenceInstance actionSeq = m_cubAnims.sequences.Push(runInSequence);
			while (actionSeq.state != AnimSequenceState.Finished)
			{
				yield return null;
			}
		}
		
		// The gaze logic in HandleButtonPresses is enabled only now, so the cat does not look at
		// touches or the camera while running in.
		m_headLookAttentiveness = 0.9f;
		m_allowLookAtTouch = true;
		UnityEngine.GameObject adoptCam=UnityEngine.GameObject.Find("CameraAdopt");
		
		// Blends to the adoption camera over 2 seconds when the scene has one; otherwise the
		// current angle stays.
		if(adoptCam!=null && adoptCam.camera!=null)
			m_camera.SwitchToNewAngle(adoptCam.camera,2.0f);
		
		// Ask if we wish to adopt this cat
		FrontEnd.GUI.ConfirmAdoption();
		while (FrontEnd.GUI.AdoptAnswered == false) yield return null;
		
		// Ask if we to name this cat, if we said yes to adoption, but have not named this cat already
		if (
			FrontEnd.GUI.AdoptNameAnswered == false
		 &&	GameState.UnlockedCats[GameState.Cat.Breed].Name == null 
		 &&	GameState.UnlockedCats[GameState.Cat.Breed].History.PlayCount == 1
		)
		{
			// Naming is offered only on the first play of this breed with no stored name, and only
			// if the GUI has not already recorded a naming answer.
			FrontEnd.GUI.ConfirmAdoptionName();
			while (FrontEnd.GUI.AdoptNameAnswered == false) yield return null;
		}
		
		FrontEnd.GUI.EndAdoption();
	}
	
	private void HandleNewGesture(GestureLib.GestureSystem.GestureStateCollection _newGestures)
	{
		// Only the first gesture of a batch is taken, and only when no touch is being followed.
		// Other gestures are ignored until the current touch ends.
		if(m_currentTouch == null && _newGestures.Count > 0)
		{
			m_currentTouch = _newGestures[0];
		}
	}
	
	/// <summary>
	/// Maps a screen position to centre-origin coordinates, with x scaled by the aspect ratio so
	/// both axes are in screen heights. On 1920x1080, (1440, 540) gives x = (0.75 - 0.5) * 1.78 ≈
	/// 0.44 and y = 0, which is outside the 0.3 press radius.
	/// </summary>
	private UnityEngine.Vector2 NormaliseTouchPosition(UnityEngine.Vector2 _touchPosition)
	{
		float touchX = _touchPosition.x / UnityEngine.Screen.width - 0.5f;
		touchX *= (float)UnityEngine.Screen.width / (float)UnityEngine.Screen.height;
		
		float touchY = _touchPosition.y / UnityEngine.Screen.height - 0.5f;
		
		return new UnityEngine.Vector2(touchX, touchY);
	}
	
	IEnumerator HandleButtonPresses()
	{
		m_gestureHandler = new GestureLib.GestureSystem.NewGestureHandler(HandleNewGesture);
		GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);
		
		while (true)
		{
			// The flags are cleared each frame so a press is visible for exactly one frame.
			m_buttonPressed = false;
			m_outsideButtonPressed = false;
			bool lookAtTouchOnly = false;
			if(m_allowLookAtTouch && m_currentTouch != null)
			{
				// During the first 2.5 s of a hold the cat looks only at the touch. After that,
				// the eye targets may also be chosen.
				if( m_currentTouch.HoldTime < 2.5f )
				{
					lookAtTouchOnly = true;
				}

				// Screen y is mirrored against the screen height before conversion. The point is
				// placed at half the camera-to-cub distance.
				UnityEngine.Vector3 worldSpacePos = m_camera.camera.ScreenToWorldPoint(new UnityEngine.Vector3(m_currentTouch.TouchPosition.x,
			                                                                                                    UnityEngine.Screen.height - m_currentTouch.TouchPosition.y,
			                                                                                                    (m_cubUtils.cubPos - m_camera.transform.position).magnitude * 0.5f));

				m_touchHeadLookTarget.WorldPosition = worldSpacePos;
				m_touchHeadLookTarget.Active = true;
				m_cubHeadLook.NullTarget.Active = false;
			}
			else
			{
				m_touchHeadLookTarget.Active = false;
				m_cubHeadLook.NullTarget.Active = true;
			}

			if(m_headLookAttentiveness > 0.0f && !lookAtTouchOnly)
			{
				// The eye targets sit 0.6 up the viewport, offset by 0.25 / aspect either side of
				// centre, at a tenth of the camera-to-cub distance.
				float projectDist = (m_cubUtils.cubPos - m_camera.transform.position).magnitude * 0.1f;
				m_rightEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new UnityEngine.Vector3(0.5f + 0.25f / m_camera.camera.aspect, 0.6f, projectDist));
				m_leftEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new UnityEngine.Vector3(0.5f - 0.25f / m_camera.camera.aspect, 0.6f, projectDist));

				if( ( m_allowLookAtTouch && m_currentTouch != null ) || m_headLookAttentiveness > 0.3f)
				{
					m_rightEyeHeadLookTarget.Active = true;
					m_leftEyeHeadLookTarget.Active = true;

					m_cubHeadLook.NullTarget.MinDuration = 1.5f;
					m_cubHeadLook.NullTarget.RandDuration = 1.5f;
					m_cubHeadLook.NullTarget.SelectionWeight = 1;
				}
				else
				{
					m_rightEyeHeadLookTarget.Active = false;
					m_leftEyeHeadLookTarget.Active = false;

					// With the eye targets off, the idle target uses a fixed 5 s duration and no
					// random part.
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
				if(m_currentTouch.IsActive)
				{
					// The delta is zero on the first active frame because there is no earlier
					// sample.
					if(m_touchMoved)
					{
						m_touchDelta = m_currentTouch.TouchPosition - m_touchPos;
					}
					else
					{
						m_touchDelta = UnityEngine.Vector2.zero;
					}
					
					m_touchPos = m_currentTouch.TouchPosition;				
					m_touchMoved = true;
				}
				else
				{
					m_touchMoved = false;
					
					// The release position decides which flag is set. Clearing m_currentTouch lets
					// HandleNewGesture accept the next touch.
					UnityEngine.Vector2 endPoint = NormaliseTouchPosition(m_currentTouch.TouchPosition);				
					m_buttonPressed = (endPoint.magnitude < 0.3f);
					
					m_outsideButtonPressed = !m_buttonPressed;
										
					m_currentTouch = null;
				}
			}
			
			yield return null;
		}
	}
}
