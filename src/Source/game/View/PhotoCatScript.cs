using UnityEngine;
using System.Collections;
using GestureLib;
using static GestureLib.GestureSystem;
using GameCodeShared;
using Brarato;

public class PhotoCatScript : MonoBehaviour
{
	
	GameObject 	m_cub;
	AnimationQueue m_cubAnims;
	HeadLookBehaviour m_cubHeadLook;
	
	GameObject m_camera;

	NewGestureHandler			m_gestureHandler;
	GestureState				m_currentTouch;
	GestureState				m_currentTouch2;
	bool						m_touchMoved = false;
	Vector2						m_touchPos = Vector2.zero;
	Vector2						m_touchDelta = Vector2.zero;
	Vector3 					m_savedCubPosition;
	Vector3 					m_savedCubRotation;
	Vector3 					m_savedCameraPosition;
	int							m_currentAnim;
	int							m_numAnims;
	
	float						m_distanceToCub = 0.0f;
	Vector3 					m_cubBasePosition;
	static float 				s_oldFloorHeight;

	bool m_dualPointsFound = false;
	Vector3 m_baseCameraPosition;
	Vector3 m_baseCubTransformPosition;
	Vector2 m_lastDualPoint0;
	Vector2 m_lastDualPoint1;
	float m_baseDistanceToCub;
	Vector2 m_baseTouchPosition0;
	Vector2 m_baseTouchPosition1;
	bool m_lastDualActionWasPanning = false;
	bool m_wasPanning = false;
	bool m_wasZooming = false;
	HeadLookBehaviour.Target m_demoHeadLookTarget;
	HeadLookBehaviour.Target m_leftEyeHeadLookTarget;
	HeadLookBehaviour.Target m_rightEyeHeadLookTarget;
	
	static SpriteBatch		m_spriteBatch;
	static PhotoGrab photoGrabComponent;
		
	void Awake()
	{
		// Preload the gui related items
		GameController.ResManager.LoadGroup( "GUIPhotoCatItems" );
		
		// Reset the photo image we're using to our default one.
		MediaUtils.SystemInformation.PhotoImage = new MediaUtils.MediaImage( Rendering.ResTexture2D.Get( "GUI_Photo_BackDrop1" ) );

		// We override the floor height in PhotoCat.
		s_oldFloorHeight = ShadowManager.Get.FloorHeight;

		// Setup the cub we've to use
		GameController.EnsureGameState();
	
		CatReplacer catReplacer = CatReplacer.Get();
		if (catReplacer) {
			m_cub = catReplacer.GetCat( GameState.Cat.Breed );
		}
		// Falls back to the scene object named "Cub" when there is no replacer or it returns no
		// cat. If both fail, the GetComponent calls below throw.
		if( m_cub == null ) {
			m_cub = GameObject.Find( "Cub" );
		}
		
		m_cubAnims = m_cub.GetComponent< AnimationQueue >();
		m_cubHeadLook = m_cub.GetComponent< HeadLookBehaviour >();
		
		m_camera = GameObject.Find( "Camera" );

		// Get the starting values up
		m_savedCubPosition = new Vector3(m_cub.transform.position.x,
										 m_cub.transform.position.y,
										 m_cub.transform.position.z);

		m_savedCubRotation = new Vector3(m_cub.transform.eulerAngles.x,
										 m_cub.transform.eulerAngles.y,
										 m_cub.transform.eulerAngles.z);

		m_savedCameraPosition = new Vector3(m_camera.transform.position.x,
											m_camera.transform.position.y,
											m_camera.transform.position.z);
		// The camera position read above is replaced at once. Only these fixed values, with the z
		// shift below, are used.
		m_savedCameraPosition.x = -0.1f;
		m_savedCameraPosition.y = -10.4f;
		m_savedCameraPosition.z = -33.38f;
		m_savedCubRotation.y = -44.0f;
		
		// Move the whole scene well out of the way
		m_savedCubPosition.z -= 4000;
		// The cub and camera saved positions get the same -4000 z shift. For example, the camera z
		// becomes -33.38 - 4000 = -4033.38.
		m_savedCameraPosition.z -= 4000;

		ResetTransform();

		// Initialise the location manager
		if (MiniGameSetup.Challenge != null)
		{
			GameController.Locator.Start();
		}

		FrontEnd.PhotoCat.ForceMenuActive = true;

		FrontEnd.PhotoCat.HasTakenPhoto = false;
	}

	void OnDestroy()
	{
		// Reset the floor height
		ShadowManager.Get.FloorHeight = s_oldFloorHeight;

		// reset the image selector
		MediaUtils.ImageSelector.Get.Reset();
		// Deregistered here so a destroyed script is not called back.
		FrontEnd.PhotoCat.DeRegisterImageSelectedCallback( OnImageSelected );

		if( m_gestureHandler != null )
		{
			// Removes the handler added in HandleButtonPresses.
			GlobalGestureSystem.Instance.RemoveNewGestureHandler( m_gestureHandler );
			m_gestureHandler = null;
		}

		// Unload any assets we created
		GameController.ResManager.UnloadGroup( "GUIPhotoCatItems" );
		
		// Also stop the locator
		if (MiniGameSetup.Challenge != null)
		{
			// Stop the location manager
			GameController.Locator.Stop();
		}
	}


	// Use this for initialization
	void Start()
	{
		Utils.MusicPlayer.OnStartScene();
		m_demoHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target( 1.0f, 0.0f, Vector3.zero, 5, false ), false);
		m_rightEyeHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target( 1.5f, 1.5f, Vector3.zero, 1, false ), false);
		m_leftEyeHeadLookTarget = m_cubHeadLook.AddTarget( new HeadLookBehaviour.Target( 1.5f, 1.5f, Vector3.zero, 1, false ), false);

		m_cubHeadLook.NullTarget.MinDuration = 1.5f;
		m_cubHeadLook.NullTarget.RandDuration = 1.5f;
		m_cubHeadLook.NullTarget.SelectionWeight = 1;
		StartCoroutine( HandleButtonPresses() );
		StartCoroutine( HandleMovement() );

		FrontEnd.PhotoCat.RegisterImageSelectedCallback( OnImageSelected );
	}

	/// <summary>
	/// Restores the start pose. The cub gets a fixed position here, while the camera orbits and
	/// looks at m_savedCubPosition.
	/// </summary>
	void ResetTransform()
	{
		// Set some default values again
		m_cub.transform.position = new Vector3(17.65f, -52.27f, -4318.75f);
		m_cub.transform.eulerAngles = new Vector3(m_savedCubRotation.x,
												  m_savedCubRotation.y,
												  m_savedCubRotation.z);


		m_camera.transform.position = new Vector3(m_savedCameraPosition.x,
												  m_savedCameraPosition.y,
												  m_savedCameraPosition.z);

		// Must be measured before UpdateCameraLookAt and before any orbit, because single-touch
		// orbiting keeps this radius.
		m_distanceToCub = (m_cub.transform.position - m_camera.transform.position).magnitude;
		UpdateCameraLookAt();

		// reset the animation
		m_currentAnim = 0;

		m_numAnims = 0;
		// Counted by enumerating the queue. GetAnimName walks in the same order, so index i maps
		// to the i-th name.
		foreach (string animName in m_cubAnims)
		{
			m_numAnims++;
		}

		m_cubAnims.PlayAnimNow(GetAnimName(0), 0.0f, true);
	}

	/// <summary>
	/// Linear walk. Returns null when _index is past the end or negative.
	/// </summary>
	string GetAnimName(int _index)
	{
		int count = 0;
		foreach (string animName in m_cubAnims)
		{
			if (count == _index)
			{
				return animName;
			}

			count ++;
		}

		return null;
	}

	/// <summary>
	/// Fills the first empty touch slot. If touch one is already held and two new gestures arrive,
	/// the first new one goes to touch two. Any gestures beyond those two are ignored.
	/// </summary>
	private void HandleNewGesture( GestureStateCollection _newGestures )
	{
		if( _newGestures.Count > 0 )
		{
			if( _newGestures.Count > 1 )
			{
				int index = 0;
				if( m_currentTouch == null )
				{
					m_currentTouch = _newGestures[index++];
				}
				if( m_currentTouch2 == null )
				{
					m_currentTouch2 = _newGestures[index];
				}
			}
			else if(_newGestures.Count > 0)
			{
				if( m_currentTouch == null )
				{
					m_currentTouch = _newGestures[0];
				}
				else if( m_currentTouch2 == null)
				{
					m_currentTouch2 = _newGestures[0];
				}
			}
		}
	}

	/// <summary>
	/// Registers the handler once, then clears ended touches every frame.
	/// </summary>
	private IEnumerator HandleButtonPresses()
	{
		if( m_gestureHandler == null )
		{
			m_gestureHandler = (NewGestureHandler)HandleNewGesture;
			GlobalGestureSystem.Instance.AddNewGestureHandler( m_gestureHandler );
		}

		while( true )
		{
			if( ( m_currentTouch != null ) &&
				( m_currentTouch.IsActive == false ) )
			{
				// When the first touch ends, the second is dropped as well. A remaining finger
				// never becomes the primary, and dual state is reset.
				m_touchMoved = false;
				m_currentTouch = null;
				m_currentTouch2 = null;
				m_dualPointsFound = false;
			}
			if( ( m_currentTouch2 != null ) &&
				( m_currentTouch2.IsActive == false ) )
			{
				m_currentTouch2 = null;
				m_dualPointsFound = false;
			}

			yield return null;
		}
	}

	/// <summary>
	/// The first sample of a touch gives a zero delta, so a new press does not jump from the stale
	/// m_touchPos.
	/// </summary>
	private void ProcessTouchDeltas()
	{
		// Update touch pos
		if ((m_currentTouch != null) &&
		    (m_currentTouch.IsActive == true))
		{
			if (m_touchMoved)
			{
				m_touchDelta = m_currentTouch.UnfilteredTouchPosition - m_touchPos;
			}
			else
			{
				m_touchDelta = Vector2.zero;
			}
			m_touchPos = m_currentTouch.UnfilteredTouchPosition;
			m_touchMoved = true;
		}
	}

	/// <summary>
	/// x ends up divided by screen height, so both axes are measured in screen heights. On
	/// 1920x1080, a move of (96, 54) gives (0.0889, 0.05).
	/// </summary>
	private Vector2 NormaliseTouchDelta(Vector2 _touchPosition)
	{
		float xRatio = _touchPosition.x / Screen.width;
		xRatio *= (float)Screen.width / (float)Screen.height;
		float yRatio = _touchPosition.y / Screen.height;
		
		return new Vector2(xRatio, yRatio);
	}

	private void EnableHeadLookAtScreen()
	{
		m_demoHeadLookTarget.Active = false;
		m_rightEyeHeadLookTarget.Active = true;
		m_leftEyeHeadLookTarget.Active = true;
		m_cubHeadLook.NullTarget.Active = true;
	}

	private void EnableHeadLookAtNothing()
	{
		m_demoHeadLookTarget.Active = false;
		m_rightEyeHeadLookTarget.Active = true;
		m_leftEyeHeadLookTarget.Active = true;
		m_cubHeadLook.NullTarget.Active = false;
	}

	private void EnableHeadLookAtPoint(Vector3 point)
	{
		m_demoHeadLookTarget.WorldPosition = point;
		m_demoHeadLookTarget.Active = true;
		m_rightEyeHeadLookTarget.Active = false;
		m_leftEyeHeadLookTarget.Active = false;
		m_cubHeadLook.NullTarget.Active = false;
	}
	
	/// <summary>
	/// Wraps in both directions. With 5 animations, up from 4 goes to 0 and down from 0 goes to 4.
	/// </summary>
	void UpdateAnimations()
	{
		if (FrontEnd.PhotoCat.CycleAnimUp)
		{
			FrontEnd.PhotoCat.CycleAnimUp = false;
			
			m_currentAnim++;
			if (m_currentAnim >= m_numAnims)
			{
				m_currentAnim = 0;
			}
			
			m_cubAnims.PlayAnimNow(GetAnimName(m_currentAnim), 0.2f, true);
		}
		if (FrontEnd.PhotoCat.CycleAnimDown)
		{
			FrontEnd.PhotoCat.CycleAnimDown = false;
									
			m_currentAnim--;
			if (m_currentAnim < 0)
			{
				m_currentAnim = m_numAnims - 1;
			}
			
			m_cubAnims.PlayAnimNow(GetAnimName(m_currentAnim), 0.2f, true);
		}
	}

	private void UpdateMultiTouchControls()
	{
		// Scales normalised deltas. On 1920x1080, a 96 pixel horizontal drag becomes 0.0889 * 200
		// = 17.8 degrees of cub rotation.
		const float DEFAULT_ROTATE = 200.0f;

		// Look for possible controls
		if( m_currentTouch != null )
		{
			if( m_currentTouch2 == null )
			{
				EnableHeadLookAtScreen();
				Vector2 touchDelta = NormaliseTouchDelta(m_touchDelta) * DEFAULT_ROTATE;
				// The camera moves along its own up, then is projected back onto the sphere of
				// radius m_distanceToCub. Vertical drags therefore orbit instead of translate.
				m_camera.transform.position += ((m_camera.transform.up * touchDelta.y));
				
				// Project our current camera position back down to a point on the arc surrounding the cub
				Vector3 vector = m_camera.transform.position - m_savedCubPosition;
				vector = vector.normalized;
				m_camera.transform.position = m_savedCubPosition + (vector * m_distanceToCub);
				
				// Rotate the cat
				m_cub.transform.Rotate(Vector3.up, -touchDelta.x);
				
				// Clearing dual state makes the next two-finger gesture capture fresh base values.
				m_dualPointsFound = false;
				m_wasPanning = false;
				m_wasZooming = false;
			}
			else
			{
				// Well, they may not be different if the player has them right on top of each other, but very unlikely
				Vector2 point0 = m_currentTouch.UnfilteredTouchPosition;
				Vector2 point1 = m_currentTouch2.UnfilteredTouchPosition;

				// Only do stuff if our points are different from the last stored ones!
				// This prevents zoom while not moving your fingers!
				if( m_dualPointsFound )
				{
					Vector2 delta0 = point0 - m_lastDualPoint0;
					Vector2 delta1 = point1 - m_lastDualPoint1;
					// The mode is only re-decided when both fingers moved. Otherwise the previous
					// mode carries on.
					if( delta0.sqrMagnitude > 0.0f &&
					    delta1.sqrMagnitude > 0.0f )
					{
						delta0 = delta0.normalized;
						delta1 = delta1.normalized;
						float dot = Vector2.Dot(delta0, delta1);
						// The dot product of the unit directions is positive when the fingers move
						// the same way. A value of zero or below, meaning perpendicular or
						// opposite, counts as zooming.
						if( dot > 0.0f )
						{
							// Both points moving in the same direction (-- or ++) - panning 
							m_lastDualActionWasPanning = true;
						}
						else if( dot <= 0.0f )
						{
							// Both points moving in opposite directions - zooming
							m_lastDualActionWasPanning = false;
						}
					}

					if( m_lastDualActionWasPanning )
					{
						// Object panning should leave the head looking at the cub
						EnableHeadLookAtScreen();

						// Do panning!
						if( m_wasZooming )
						{
							m_baseCubTransformPosition = m_cub.transform.position;
							// Touch y is flipped into Unity's bottom-up screen space. It is
							// unprojected at the cub distance so the cub follows the finger.
							m_cubBasePosition = m_camera.camera.ScreenToWorldPoint(new Vector3(m_currentTouch.UnfilteredTouchPosition.x,
							                                                                   Screen.height - m_currentTouch.UnfilteredTouchPosition.y,
							                                                                   m_distanceToCub));
						}

						Vector3 cubPosition = m_camera.camera.ScreenToWorldPoint(new Vector3(m_currentTouch.UnfilteredTouchPosition.x,
						                                                                     Screen.height - m_currentTouch.UnfilteredTouchPosition.y,
						                                                                     m_distanceToCub));
						Vector3 deltaMovement = cubPosition - m_cubBasePosition;

						m_cub.transform.position = m_baseCubTransformPosition + deltaMovement;

						m_wasPanning = true;
						m_wasZooming = false;
					}
					else
					{
						// Object zooming should leave the head looking at the screen
						EnableHeadLookAtScreen();

						// Do zooming!
						// Note that we use the base values we stored to reduce 'creep' - I've no idea why but it creeps without these
						// fixes in. Bah!

						// Which doesn't help because re-assigning back to m_baseCameraPosition near the end causes zoom jitter
						// ie. We know don't store these every update, we store the as soon as they are deemed 'possibly different'
						if( m_wasPanning )
						{
							m_baseCameraPosition = m_camera.transform.position;
							m_baseDistanceToCub = m_distanceToCub;
							m_baseTouchPosition0 = m_currentTouch.UnfilteredTouchPosition;
							m_baseTouchPosition1 = m_currentTouch2.UnfilteredTouchPosition;

						}

						// Example: a base spread of 40 and a current spread of 60, after scaling,
						// give deltaPos -20. The camera moves 20 forward and the distance shrinks
						// by 20.
						Vector2 baseDeltaTouch = m_baseTouchPosition1 - m_baseTouchPosition0;
						Vector2 currentDeltaTouch = point1 - point0;
						if( (baseDeltaTouch.sqrMagnitude > 0.0f) &&
						    (currentDeltaTouch.sqrMagnitude > 0.0f) )
						{
							baseDeltaTouch = NormaliseTouchDelta(baseDeltaTouch) * DEFAULT_ROTATE;
							currentDeltaTouch = NormaliseTouchDelta(currentDeltaTouch) * DEFAULT_ROTATE;
							
							// We can work our our delta as the relative magnitude from the start
							float baseDistance = baseDeltaTouch.magnitude;
							float currentDistance = currentDeltaTouch.magnitude;
							float deltaPos = (currentDistance-baseDistance) * -1.0f;
							
							m_camera.transform.position = m_baseCameraPosition - (m_camera.transform.forward * deltaPos);
							
							// Change our dist to cub too
							m_distanceToCub = m_baseDistanceToCub + deltaPos;

							m_wasPanning = false;
							m_wasZooming = true;
						}
					}
				}
				else
				{
					m_baseCameraPosition = m_camera.transform.position;
					m_baseDistanceToCub = m_distanceToCub;
					m_baseTouchPosition0 = m_currentTouch.UnfilteredTouchPosition;
					m_baseTouchPosition1 = m_currentTouch2.UnfilteredTouchPosition;

					m_baseCubTransformPosition = m_cub.transform.position;
					m_cubBasePosition = m_camera.camera.ScreenToWorldPoint(new Vector3(m_currentTouch.UnfilteredTouchPosition.x,
					                                                                   Screen.height - m_currentTouch.UnfilteredTouchPosition.y,
					                                                                   m_distanceToCub));

					// A new two-finger gesture starts as a pan until the finger directions say
					// otherwise.
					m_lastDualActionWasPanning = true;
					m_wasPanning = false;
					m_wasZooming = false;
				}

				// Stored every frame, so the direction test compares consecutive frames, while
				// zoom and pan compare against the bases.
				m_lastDualPoint0 = m_currentTouch.UnfilteredTouchPosition;
				m_lastDualPoint1 = m_currentTouch2.UnfilteredTouchPosition;
				m_dualPointsFound = true;
			}
		}
		else
		{
			m_dualPointsFound = false;
			m_wasPanning = false;
			m_wasZooming = false;
		}
	}

	// Image selected callback
	public void OnImageSelected()
	{
		m_cub.GetComponent< FurDirtComponent >().RegenerateTexture();
	}
				
	// Update is called once per frame
	IEnumerator HandleMovement()
	{
		while (true)
		{
			if (FrontEnd.PhotoCat.ResetPosition)
			{
				FrontEnd.PhotoCat.ResetPosition = false;
				ResetTransform();
			}
			
			UpdateAnimations();
			ProcessTouchDeltas();
			
			if ( m_touchMoved && FrontEnd.PhotoCat.ButtonsActive)
			{
				// Save this state in case we wanna reset it
				Vector3 oldCameraPosition = m_camera.transform.position;
				Vector3 oldCubPosition = m_cub.transform.position;
				float oldDistanceToCub = m_distanceToCub;
				// Controls are applied first and undone if out of bounds. Only camera position,
				// cub position and distance are restored, so cub rotation stays applied.
				UpdateMultiTouchControls();

				if( CheckCameraPositionOK() == false )
				{
					// restore the state
					m_camera.transform.position = oldCameraPosition;
					m_cub.transform.position = oldCubPosition;
					m_distanceToCub = oldDistanceToCub;
				}

				UpdateCameraLookAt();
			}

			// Project up the cat looks, from each eye position
			// The arbitrary value 0.1 is to place the look point above the distance to the face, so the
			// lookat never looks beyond the face
			float projectDist = (m_cub.transform.position - m_camera.transform.position).magnitude * 0.1f;
			// The eye targets sit 0.25/aspect either side of the viewport centre. At 16:9 that is
			// about 0.36 and 0.64 across, at 0.6 height.
			m_rightEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint( new Vector3( 0.5f + ( 0.25f / m_camera.camera.aspect ), 0.6f, projectDist ) );
			m_leftEyeHeadLookTarget.WorldPosition = m_camera.camera.ViewportToWorldPoint( new Vector3( 0.5f - ( 0.25f / m_camera.camera.aspect ), 0.6f, projectDist ) );

			yield return null;
		}
	}

	// Enforce some well defined bounds for the camera location
	private bool CheckCameraPositionOK()
	{
		// The distance must stay within 100 to 1000.
		const float maxDist = 1000.0f;
		const float minDist = 100.0f;
		if( ( m_distanceToCub > maxDist ) ||
		    ( m_distanceToCub < minDist ) )
		{
			return false;
		}

		Quaternion qr = Quaternion.LookRotation(m_savedCubPosition - m_camera.transform.position);
		// eulerAngles.x lies in [0, 360), so this allows pitch within 80 degrees above or below
		// level.
		if( ( qr.eulerAngles.x >= 80.0f ) &&
		    ( qr.eulerAngles.x < 280.0f ) )
		{
			return false;
		}

		Vector3 cubFeet = m_cub.transform.position;
		cubFeet.y = cubFeet.y;
		// The viewport test lets the cub sit up to half a screen outside any edge.
		Vector3 screenPoint = m_camera.camera.WorldToViewportPoint( cubFeet );
		const float maxWorldToView = 1.5f;
		const float minWorldToView = -0.5f;
		if( ( screenPoint.x < minWorldToView ) ||
		    ( screenPoint.x > maxWorldToView ) ||
		    ( screenPoint.y < minWorldToView ) ||
		    ( screenPoint.y > maxWorldToView ) )
		{
			return false;
		}
		
		return true;
	}

	void UpdateCameraLookAt()
	{
		// The camera always aims at m_savedCubPosition, not the cub's current position, so panning
		// moves the cub across the view.
		m_camera.transform.rotation = Quaternion.LookRotation(m_savedCubPosition - m_camera.transform.position);
				
		// Sort out the 'floor' shadow
		ShadowManager.Get.FloorHeight = m_cub.transform.position.y - 0.5f;
	}

	/// <summary>
	/// The sprite batch is static and shared by all instances. It is created once, on first draw.
	/// </summary>
	static void InitialiseWaterMark()
	{
		if( m_spriteBatch == null )
		{
			m_spriteBatch = new SpriteBatch(4);
		}
	}

	// Load and draw the kmals water mark every frame
	const float c_alphaLevel = 0.5f;
	public static void DrawWaterMark()
	{
		InitialiseWaterMark();

		Texture2D kmalsLogo = Rendering.ResTexture2D.Get( "KmalsLogo" );

		// Calculate percent sizes and locations
		float screenWidth = ((float)Screen.width);
		float screenHeight = ((float)Screen.height);
		// Example: on a 1920x1080 screen with a 512x256 logo, the rect is 633x316 at (1286, 763).
		float width = screenWidth * 0.33f;
		float height = width * (float)kmalsLogo.height / (float)kmalsLogo.width;

		// Fill up the destination and source rects
		Rectangle sourceRect = new Rectangle();
		Rectangle destRect = new Rectangle();

		sourceRect.X = 0;
		sourceRect.Y = 0;
		sourceRect.Width = kmalsLogo.width;
		sourceRect.Height = kmalsLogo.height;

		destRect.X = (int)( screenWidth - width );
		destRect.Y = (int)( screenHeight - height );
		destRect.Width = (int)width;
		destRect.Height = (int)height;

		// Begin and End run even when the watermark is hidden.
		m_spriteBatch.Begin( SpriteSortMode.Deferred );

		// Draw the Kmals logo
		if( FrontEnd.PhotoCat.ShowWaterMark )
		{
			m_spriteBatch.Draw( kmalsLogo, destRect, sourceRect, new Color( 1.0f, 1.0f, 1.0f, c_alphaLevel ) );
		}

		m_spriteBatch.End();
	}
		
	public void Update()
	{
		DrawWaterMark();
		
		// Do we need to re-create the 'grab' object?
		if (FrontEnd.PhotoCat.CreatePhotoGrabObject)
		{
			// Assumes an object named "Script" exists. photoGrabComponent is static, so it
			// outlives this instance.
			GameObject scriptObject = GameObject.Find( "Script" );
			photoGrabComponent = scriptObject.AddComponent<PhotoGrab>();
			FrontEnd.PhotoCat.CreatePhotoGrabObject = false;
		}
		// ... or destroy the 'grab' object?
		else if (FrontEnd.PhotoCat.DestroyPhotoGrabObject)
		{
			Destroy(photoGrabComponent);
			photoGrabComponent = null;
			FrontEnd.PhotoCat.DestroyPhotoGrabObject = false;
		}

	}
}
