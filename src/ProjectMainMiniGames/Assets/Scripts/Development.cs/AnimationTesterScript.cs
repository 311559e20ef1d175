using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using GameCodeShared;
using Utils;

//--------------------------------------------------------------------------------
/// The ANimationTester app is for testing run time animations.
/// It is a dev tool only and cannot be included in a build.
//--------------------------------------------------------------------------------

public class AnimationTesterScript : MonoBehaviour
{
    private const int buttonSize = 40;			//size of the buttons in pixels
	private Vector3 m_cameraLook;				//Camera position plus this vector to find camera look at target
    private GameObject m_cub;					//the cub/cat/bear game object;
    private AnimationQueue m_cubAnims;			//the cub/cat/bear animations queue component.
    private HeadLookBehaviour m_cubHeadLook;	//the cub/cat/bear headlook script component
    private GameObject m_camera;				//the camera
    private GestureLib.GestureSystem.NewGestureHandler m_gestureHandler;     //Controls tap / drag / pinch
    private GestureLib.GestureState m_currentTouch;       //the current primary touch position
    private bool m_trButtonPressed;				//top right button press status
    private bool m_blButtonPressed;				//bottom left button press status
    private bool m_brButtonPressed;				//bottom right button press status
    private bool m_touchMoved;					//flag set if the touch has moved since it was first active.
    private Vector2 m_touchPos;					//current touch position
    private Vector2 m_touchDelta;				//touch delta since the last frame
    private HeadLookBehaviour.Target m_demoHeadLookTarget;		//headlook target position for headlook tests only
    private HeadLookBehaviour.Target m_leftEyeHeadLookTarget;	//Headlook left eye target. Debug number 2 on the tiger
    private HeadLookBehaviour.Target m_rightEyeHeadLookTarget;	//Headlook right eye target. Debug number 1 on the tiger
    private string m_currentStatusAlert;						//currently active debug status alert

	/// the list of cat growl noises used for the left bottom button press in sound test mode.
    private string[] c_sfxNameList = {
			"Growl_01",
			"Growl_02",
			"Growl_03"
		};
	
	/// The projected particle system to be attached to the cub/cat/bear game object
	public GameObject happyPFX;

	//----------------------------------------------------------------------------
	/// Ensure the game state exists and find the cub and the camera.
    public void Awake()
    {
		// The game state must exist before GameState.Cat.Breed is read below.
		GameController.EnsureGameState();
        
		CatReplacer catReplacer = CatReplacer.Get();
		if (catReplacer)
		{
			m_cub = catReplacer.GetCat(GameState.Cat.Breed);
			catReplacer.ChangeBackdrop(GameController.LoadedEnvironment);
		}
		
        // Falls back to a scene object named "Cub" when the replacer is absent or gives no cat.
        if (m_cub == null)
        {
            m_cub = GameObject.Find("Cub");
        }

        m_cubAnims = m_cub.GetComponent<AnimationQueue>();
        m_cubHeadLook = m_cub.GetComponent<HeadLookBehaviour>();
        m_camera = GameObject.Find("Camera");
        // The look target is the cub's position raised to camera height, so the first view is
        // level.
        m_cameraLook = m_cub.transform.position;
        m_cameraLook.y = m_camera.transform.position.y;
        UpdateCameraLookAt();

		//If we have a cub and a particle system then attach it to the ancor particlePoint and the cub
		ItemAttacher attacher = m_cub.GetComponent<ItemAttacher>();
		if (attacher != null && happyPFX != null)
		{
			attacher.AttachParticleSystem(happyPFX);
		}
    }
	
    //--------------------------------------------------------------------------------
    /// We own our GestureHandler and we need to remove it from the gesture system
    /// when the level terminates.
	public void OnDestroy()
    {
        // The handler is null if Start never ran. Clearing it here means it is removed only once.
        if (m_gestureHandler != null)
        {
            GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
            m_gestureHandler = null;
        }
        UnsetAlert();
    }

    //----------------------------------------------------------------------------
    /// Start the anmation test scripts, sound test scripts, camera test scripts
    /// and headlook test scripts.
    public void Start()
    {
		m_gestureHandler = new GestureLib.GestureSystem.NewGestureHandler(HandleNewGesture);
		GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);

        MusicPlayer.OnStartScene();

        m_demoHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.0f, 0, Vector3.zero, 5), false);
		m_rightEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero, 1), false);
		m_leftEyeHeadLookTarget = m_cubHeadLook.AddTarget(new HeadLookBehaviour.Target(1.5f, 1.5f, Vector3.zero, 1), false);
        m_cubHeadLook.NullTarget.MinDuration = 1.5f;
        m_cubHeadLook.NullTarget.RandDuration = 1.5f;
        m_cubHeadLook.NullTarget.SelectionWeight = 1;

        // Every flag is cleared at the top of each pass of this coroutine. A press is seen only by
        // checks made before its next pass.
        StartCoroutine(HandleButtonPresses());

        StartCoroutine(CycleSounds());
        StartCoroutine(CycleAnims());
        StartCoroutine(CycleModes());
        StartCoroutine(TogglePause());
    }

    //--------------------------------------------------------------------------------
    private IEnumerator CycleSounds()
    {
        // The sound list must stay non-empty. Otherwise this loop would spin forever without
        // yielding.
        while (true)
        {
            foreach (string sfxName in c_sfxNameList)
            {
                // CycleAnims also waits on this flag. One bottom-left press therefore plays a
                // growl and also advances the animation.
                while (!m_blButtonPressed)
                {
                    yield return null;
                }

                AudioClip clip = AudioLibrary.GetClip(sfxName);
                if (clip != null)
                {
                    Utils.AudioSourceWrapper.PlayOneShot(m_cub.audio, clip);
                }

                // Yielding lets the flag reset before the next clip is checked, so one press plays
                // only one clip.
                yield return null;
            }
        }
    }

    //--------------------------------------------------------------------------------
    private IEnumerator TestTranformFunctions()
    {
        while (true)
        {
            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(angle, 0, 0);
                yield return null;
                // At 180 degrees per second, each single-axis sweep takes about two seconds.
                angle += Time.deltaTime * 180.0f;
            }
            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(0, angle, 0);
                yield return null;
                angle += Time.deltaTime * 180.0f;
            }
            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(0, 0, angle);
                yield return null;
                angle += Time.deltaTime * 180.0f;
            }

            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(angle, 0, 0);
                m_cub.transform.eulerAngles = m_cub.transform.eulerAngles; //duh!
                yield return null;
                angle += Time.deltaTime * 180.0f;
            }
            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(0, angle, 0);
                m_cub.transform.eulerAngles = m_cub.transform.eulerAngles; //duh!
                yield return null;
                angle += Time.deltaTime * 180.0f;
            }
            for (float angle = 0.0f; angle < 360.0f;)
            {
                m_cub.transform.eulerAngles = new Vector3(0, 0, angle);
                m_cub.transform.eulerAngles = m_cub.transform.eulerAngles; //duh!
                yield return null;
                angle += Time.deltaTime * 180.0f;
            }
        }
    }

    //--------------------------------------------------------------------------------
    private IEnumerator TestTimeFunctions()
    {
        float lastTime = Time.time;
        // timeScale is put back to 1.0 at the end. If this is stopped during the second wait, it
        // stays at 0.5.
        Time.timeScale = 1.0f;
        yield return new WaitForSeconds(2.0f);
        Dbg.Log("WaitForSeconds(2.0) with timeScale=1.0 advanced Time.time by " + (Time.time - lastTime));

        lastTime = Time.time;
        Time.timeScale = 0.5f;
        yield return new WaitForSeconds(2.0f);
        Dbg.Log("WaitForSeconds(2.0) with timeScale=0.5 advanced Time.time by " + (Time.time - lastTime));
        Time.timeScale = 1.0f;
    }

    //--------------------------------------------------------------------------------
    private IEnumerator CycleAnims()
    {
        while (true)
        {
            // This yield also keeps the outer loop from spinning without yielding when the queue
            // has no animations.
            yield return null;
            foreach (string anim in m_cubAnims)
            {
                while (!m_blButtonPressed)
                {
                    yield return null;
                }
                m_cubAnims.PlayAnimNow(anim, 1.0f);
                yield return null;
            }
        }
    }

    //--------------------------------------------------------------------------------
	private IEnumerator TogglePause()
    {
        while (true)
        {
            while (!m_trButtonPressed)
            {
                yield return null;
            }
            m_cubAnims.enabled = !m_cubAnims.enabled;
			
			//mute unmute the audio of any the currently playing "camera component to test for bear breath
			if (m_camera.audio != null && m_camera.audio.isPlaying)
			{
				if (m_cubAnims.enabled)
				{
					m_camera.audio.mute = false;
				}
				else
				{
					m_camera.audio.mute = true;
				}			
			}
            
			yield return null;
        }
    }
	
	//--------------------------------------------------------------------------------
	private IEnumerator CycleModes()
	{
		while (true)
    	{
            // The modes run in order: rotate, pan, headlook. Each mode ends on a bottom-right
            // press. The yield after each one lets the flag reset, so the same press does not also
            // end the next mode at once.
            HappyTiger();
       	 	yield return StartCoroutine(CameraScript());
			yield return null;
			
            HappyTiger();
        	yield return StartCoroutine(CameraPanScript());
			yield return null;
			
			HappyTiger();
        	yield return StartCoroutine(HeadLookScript());
			yield return null;
			
    	}
	}

	//--------------------------------------------------------------------------------
    /// Trigger the projecual particle system
    private void HappyTiger()
    {
        if (happyPFX)
        {
            // Bursts 30 particles at the start of each mode.
            happyPFX.particleEmitter.Emit(30);
        }
    }
	
	//--------------------------------------------------------------------------------
	private void HandleNewGesture(GestureLib.GestureSystem.GestureStateCollection _newGestures)
    {
		//We have to have a Tap gesture flag to trigger something else replace the flag.
		if(m_currentTouch == null && _newGestures.Count > 0) {
			m_currentTouch = _newGestures[0];
		}
	}

	//--------------------------------------------------------------------------------
	/// Track the button presses using a quadrant.
	private IEnumerator HandleButtonPresses()
	{	
		while (true)
		{
			//Reset the button press status	
			m_trButtonPressed = false;
			m_blButtonPressed = false;
			m_brButtonPressed = false;
			
			//An odd place to do the headlook 
			float projectDist = (m_cub.transform.position - m_camera.transform.position).magnitude * 0.1f;
			// Both eye targets sit at 60% of the viewport height, at a tenth of the camera-to-cub
			// distance. Dividing by aspect makes the sideways offset a quarter of the screen
			// height in pixels. For example, at 1920x1080 that is 0.14 of the width, about 270 px
			// either side of centre.
			m_rightEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new Vector3(0.5f + 0.25f / m_camera.camera.aspect, 0.6f, projectDist));
			m_leftEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint(new Vector3(0.5f - 0.25f / m_camera.camera.aspect, 0.6f, projectDist));
					
			//Test for whether the touch moved before and is now released and if we have 
			//not had a touch recently
			if (m_currentTouch != null) {
                
				// On the first active frame the delta is zero. After that it is the movement since
				// the previous frame.
				if  (m_currentTouch.IsActive) {
					
					//Update the move status depending on the position
					if (m_touchMoved) {
						m_touchDelta = m_currentTouch.TouchPosition - m_touchPos;
					}
					else {
						m_touchDelta = Vector2.zero;
					}
					m_touchPos = m_currentTouch.TouchPosition;
					m_touchMoved = true;								
				}
				else {
					// On release, a Touch in a corner square of buttonSize pixels sets one flag. A
					// y of buttonSize or less sets the tr flag, and a y within buttonSize of the
					// height sets bl or br. The corner with small x and small y does nothing.
					m_touchMoved = false;
                    switch (m_currentTouch.Type)
                    {
                        case GestureLib.GestureState.Types.Touch:
                            if (m_currentTouch.TouchPosition.x <= buttonSize) {
                                if (m_currentTouch.TouchPosition.y <= buttonSize) {
                                } else if (m_currentTouch.TouchPosition.y >= Screen.height - buttonSize) {
                                    m_blButtonPressed = true;
                                }
                            } else if (m_currentTouch.TouchPosition.x >= Screen.width - buttonSize) {
                                if (m_currentTouch.TouchPosition.y <= buttonSize) {
                                    m_trButtonPressed = true;
                                } else if (m_currentTouch.TouchPosition.y >= Screen.height - buttonSize) {
                                    m_brButtonPressed = true;
                                }
                            }
                            break;

                        case GestureLib.GestureState.Types.Gesture:
                        case GestureLib.GestureState.Types.RepeatedSwipe:
                        case GestureLib.GestureState.Types.CircularSwipe:
                        default:
                            break;
                    }
                    // Clearing the touch lets HandleNewGesture accept the next gesture.
                    m_currentTouch = null;
				}
            }

			yield return null;
		}
	}
	
	//--------------------------------------------------------------------------------
	/// We want the same mouse movement delta to cause the same camera movement delta
	/// in all defferent screen dimentions. So we Normalise the device independent touch 
	/// position to [0 1] x dimension can extend to something greater than 1 depending
	/// on the aspect ratio - this is ok sinve we take the ratio of two dimentions when
	/// turning the data into larger values later on.
	private Vector2 NormaliseTouchDelta(Vector2 _touchPosition)
	{
		// Both axes end up divided by the screen height. For example, at 1920x1080 a delta of (96,
		// 54) becomes (0.089, 0.05).
		float xpos = _touchPosition.x / Screen.width;
		xpos *= ((float)Screen.width / (float)Screen.height);
		float ypos = _touchPosition.y / Screen.height;
		return new Vector2(xpos, ypos);
	}

    //--------------------------------------------------------------------------------
    private void SetAlert(string _alert)
    {
        m_currentStatusAlert = _alert;
        DebugUtils.StatusAlert.Add(_alert);
    }

    //--------------------------------------------------------------------------------
    private void UnsetAlert()
    {
        DebugUtils.StatusAlert.Remove(m_currentStatusAlert);
        m_currentStatusAlert = null;
    }

    //--------------------------------------------------------------------------------
    private IEnumerator CameraScript()
    {
		SetAlert("Camera Rotate");
        m_demoHeadLookTarget.Active = false;
		m_rightEyeHeadLookTarget.Active = true;
		m_leftEyeHeadLookTarget.Active = true;

        m_cubHeadLook.NullTarget.Active = true; //turn back on the special demo null ltarget for special demo mode
		
		while (!m_brButtonPressed)
		{
			if (m_touchMoved) {
				// After scaling by 200, x turns the camera half that many degrees around the look
				// point. A drag of a tenth of the screen height therefore orbits 10 degrees. The
				// distance is clamped to at least 0.1 so the camera never reaches the look point.
				Vector2 touchMove = NormaliseTouchDelta(m_touchDelta) * 200.0f;
				Vector3 lookVec = m_camera.transform.position - m_cameraLook;
				lookVec = lookVec.normalized * System.Math.Max(0.1f, lookVec.magnitude + touchMove.y);
				lookVec = Quaternion.AngleAxis(touchMove.x * 0.5f, Vector3.up) * lookVec;
                m_camera.transform.position = m_cameraLook + lookVec;
				UpdateCameraLookAt();
			}
			yield return null;
		}
        UnsetAlert();
    }
    
    //--------------------------------------------------------------------------------
    private IEnumerator CameraPanScript()
    {
		SetAlert("Camera Pan");
        m_demoHeadLookTarget.Active = false;
        m_rightEyeHeadLookTarget.Active = true;
        m_leftEyeHeadLookTarget.Active = true;

        m_cubHeadLook.NullTarget.Active = true; //turn back on the special demo null ltarget for special demo mode

		while (!m_brButtonPressed)
		{
            if (m_touchMoved)
            {
                //We want the same mouse movement delta to cause the same camera movement delta
                //in all defferent screen dimentions.
                Vector2 touchMove = NormaliseTouchDelta(m_touchDelta) * 200.0f;
                Vector3 right = Vector3.Cross(m_cameraLook - m_camera.transform.position, Vector3.up).normalized;
                Vector3 move = right * touchMove.x * -0.5f;
                // Camera and look point move by the same vector, so the view direction is
                // unchanged.
                move.y -= touchMove.y;
				m_camera.transform.position += move;
				m_cameraLook += move;
				UpdateCameraLookAt();			
            }
			yield return null;
        }
        UnsetAlert();
    }
    
    //--------------------------------------------------------------------------------
    private IEnumerator HeadLookScript()
    {
		SetAlert("Headlook");

		m_demoHeadLookTarget.Active = false;
		m_rightEyeHeadLookTarget.Active = true;
		m_leftEyeHeadLookTarget.Active = true;

        m_cubHeadLook.NullTarget.Active = false; //turn off the special demo null ltarget for special demo mode
		
		while (!m_brButtonPressed)
        {
            if (m_touchMoved)
            {
                // The y value is flipped before ScreenToWorldPoint, and the depth is half the
                // camera-to-cub distance.
                Vector3 worldSpacePos = m_camera.camera.ScreenToWorldPoint(new Vector3(m_touchPos.x, Screen.height - m_touchPos.y, (m_cub.transform.position - m_camera.transform.position).magnitude * 0.5f));
                m_demoHeadLookTarget.WorldPosition = worldSpacePos;
                m_demoHeadLookTarget.Active = true;
				m_rightEyeHeadLookTarget.Active = false;
				m_leftEyeHeadLookTarget.Active = false;
            }
            else
            {
                m_demoHeadLookTarget.Active = false;
                m_rightEyeHeadLookTarget.Active = true;
                m_leftEyeHeadLookTarget.Active = true;
            }
			yield return null;
        }
        UnsetAlert();
    }

    //--------------------------------------------------------------------------------
    private void UpdateCameraLookAt()
    {
        // LookRotation needs the look point to differ from the camera position.
        m_camera.transform.rotation = Quaternion.LookRotation(m_cameraLook - m_camera.transform.position);
    }
}
