using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using GameCodeShared;
using GestureLib;
using UnityEngine;
using Utils;

/// <summary>
/// A simple script that allows for the testing of all animations related to item carrying. (Debugging)
/// </summary>
public class ItemCarryingTesterScript : MonoBehaviour
{
	#region Types

	/// <summary>
	/// One item's carry sequence: the scene object name to attach, its ID for the carry pose, and
	/// the in, loop and out animation names. Any animation name may be null.
	/// </summary>
	private class ItemAnimSet
	{
		public ItemAnimSet(string _itemName, UnlockableItemID _itemID, string _inAnim, string _loopAnim, string _outAnim)
		{
			m_itemName = _itemName;
			m_itemID = _itemID;
			m_inAnim = _inAnim;
			m_loopAnim = _loopAnim;
			m_outAnim = _outAnim;
		}
		public string				m_itemName;
		public UnlockableItemID		m_itemID;
		public string				m_inAnim;
		public string				m_loopAnim;
		public string				m_outAnim;
	}

	#endregion

	#region PrivateMemberData

	/// <summary>
	/// Side length, in pixels, of each square corner hit area.
	/// </summary>
	private const int		buttonSize = 40;

	// Utility
	private Vector3				m_cameraLook;

	// Game objects
	private GameObject			m_cub;
	private AnimationQueue		m_cubAnims;
	private GameObject			m_camera;
	private ItemAttacher		m_itemAttacher;

	// Cached data
	private List<ItemAnimSet>	m_animSets;

	private QueuedAnimation		m_currentOutAnim;

	private GestureSystem.NewGestureHandler	m_gestureHandler	= null;
	private GestureState		m_currentTouch		= null;

	private bool				m_trButtonPressed	= false;
	private bool				m_blButtonPressed	= false;
	private bool				m_brButtonPressed	= false;
	private bool				m_touchMoved		= false;
	private Vector2				m_touchPos			= Vector2.zero;
	private Vector2				m_touchDelta		= Vector2.zero;

	private string				m_currentStatusAlert = null;

	// Constants
	private static Vector3 c_garbagePos = new Vector3(0, -100, 0);

	#endregion

	#region PrivateMemberFunctions

	/// <summary>
	/// Built in the constructor, so the list exists before Awake. Item names must match scene
	/// objects for GameObject.Find.
	/// </summary>
	public ItemCarryingTesterScript()
	{
		// Cache each anim set
		List<ItemAnimSet> animSets = new List<ItemAnimSet>();
		animSets.Add(new ItemAnimSet("Skipping_Basic_Bundle",	UnlockableItemID.Skipping_Basic,			"Cat_GetToy_Rope_MouthIn",				"Cat_GetToy_Rope_MouthLoop",			"Cat_GetToy_Rope_MouthOutRefuse"));
		animSets.Add(new ItemAnimSet("Drink_Bowl_Silver",		UnlockableItemID.Bowl_Water,				"Cat_GetToy_FoodWaterBowl_MouthIn",		"Cat_GetToy_FoodWaterBowl_MouthLoop",	"Cat_GetToy_FoodWaterBowl_MouthOutRefuse"));
		animSets.Add(new ItemAnimSet("Food_Bowl_Purple",		UnlockableItemID.Bowl_Food,					"Cat_GetToy_FoodWaterBowl_MouthIn",		"Cat_GetToy_FoodWaterBowl_MouthLoop",	"Cat_GetToy_FoodWaterBowl_MouthOutRefuse"));
		animSets.Add(new ItemAnimSet("SmallBall_Cricket",		UnlockableItemID.SmallBall_CricketRed,		"Cat_GetToy_SmallBall_MouthIn",			"Cat_GetToy_SmallBall_MouthLoop",		"Cat_GetToy_SmallballExit"));
		animSets.Add(new ItemAnimSet("SmallBalls_Cocnut",		UnlockableItemID.SmallBall_Coconut,			"Cat_GetToy_SmallBall_MouthIn",			"Cat_GetToy_SmallBall_MouthLoop",		"Cat_GetToy_SmallballExit"));
		m_animSets = animSets;
	}

	public void Awake()
	{
		GameController.EnsureGameState();
		
		CatReplacer cr = CatReplacer.Get();
		if(cr)
		{
			m_cub = cr.GetCat(GameState.Cat.Breed);
			cr.ChangeBackdrop(GameController.LoadedEnvironment);
		}
		
		if(m_cub == null)
		{
			m_cub = GameObject.Find("Cub");
		}

		// The scene must provide a cub and an object named "Camera". Both are used without null
		// checks.
		m_itemAttacher = m_cub.GetComponent<ItemAttacher>();
		m_cubAnims = m_cub.GetComponent<AnimationQueue>();
		m_camera = GameObject.Find("Camera");

		// Set the camera's rotation to look at the cub
		m_cameraLook = m_cub.transform.position;
		// The look target is the cub's position raised to camera height, so the camera starts
		// looking level.
		m_cameraLook.y = m_camera.transform.position.y;

		UpdateCameraLookAt();
	}

	public void OnDestroy()
	{
		if(m_gestureHandler != null)
		{
			GameCodeShared.GlobalGestureSystem.Instance.RemoveNewGestureHandler(m_gestureHandler);
			m_gestureHandler = null;
		}

		// Removes the status alert left by whichever camera mode was running.
		UnsetAlert();
	}

	public void Start()
	{
		m_gestureHandler = new GestureSystem.NewGestureHandler(HandleNewGesture);
		GameCodeShared.GlobalGestureSystem.Instance.AddNewGestureHandler(m_gestureHandler);

		// Start all our routines
		StartCoroutine(HandleButtonPresses());
		StartCoroutine(CycleAnimSets());
		StartCoroutine(CycleModes());
		StartCoroutine(TogglePause());
	}

	/// <summary>
	/// Each set plays its in anim, loops until the bottom-left button is pressed, then plays its
	/// out anim. Sets with neither an in nor a loop anim on the cub are skipped.
	/// </summary>
	private IEnumerator CycleAnimSets()
	{
		// Infinitely cycle through the anim sets
		while(true)
		{
			foreach(ItemAnimSet animSet in m_animSets)
			{
				// Remove & hide the previous item
				GameObject oldItem = m_itemAttacher.DetachItem();
				if(oldItem != null)
				{
					oldItem.transform.position = c_garbagePos;
				}

				// Play the anims
				if(animSet.m_inAnim != null && m_cubAnims.ContainsAnim(animSet.m_inAnim))
				{
					m_cubAnims.PlayAnimNow(animSet.m_inAnim);

					// Queue up the loop, if any
					if(animSet.m_loopAnim != null && m_cubAnims.ContainsAnim(animSet.m_loopAnim))
					{
						QueuedAnimation loopAnim = m_cubAnims.QueueAnim(animSet.m_loopAnim, 0, true);
					}
				}
				// Play the loop, if no in anim
				else if(animSet.m_loopAnim != null && m_cubAnims.ContainsAnim(animSet.m_loopAnim))
				{
					m_cubAnims.PlayAnimNow(animSet.m_loopAnim, 0, true);
				}
				// Skip this anim set if this isnt an anim on cub
				else
				{
					continue;
				}

				// Find this cycle's item
				GameObject item = GameObject.Find(animSet.m_itemName);

				// Attach it to cub
				if(item != null && m_itemAttacher != null)
				{
					m_itemAttacher.AttachItem(item, animSet.m_itemID);
				}

				// Wait for us to proceed
				while(!m_blButtonPressed)
				{				       
					yield return null;
				}

				yield return null;

				if (animSet.m_outAnim != null && m_cubAnims.ContainsAnim (animSet.m_outAnim))
				{
					// Play the outAnim if any while we wait
					m_currentOutAnim = m_cubAnims.QueueAnim(animSet.m_outAnim);
				}
				else
				{
					m_currentOutAnim = null;
				}


				// Wait until done
				while(m_currentOutAnim != null && m_currentOutAnim.state < QueuedAnimState.Finished
				      && m_currentOutAnim.normalizedTime < 0.999f)
				{
					yield return null;
				}
			}
		}
	}

	/// <summary>
	/// Alternates between rotate and pan camera modes. A bottom-right press ends the current mode.
	/// </summary>
	private IEnumerator CycleModes()
	{
		while(true)
		{
			// Camera script
			yield return StartCoroutine(CameraScript());
			yield return null;
			yield return StartCoroutine(CameraPanScript());
			yield return null;
		}
	}

	/// <summary>
	/// A top-right press toggles the AnimationQueue component, which pauses the cub. The camera's
	/// music is muted to match, but only while it is playing.
	/// </summary>
	private IEnumerator TogglePause()
	{
		while(true)
		{
			while(!m_trButtonPressed)
			{
				yield return null;
			} // wait for button press

			// Pause/Unpause cub
			m_cubAnims.enabled = !m_cubAnims.enabled;
			// Pause/unpause music
			if (m_camera.audio != null)
			{
				if (m_camera.audio.isPlaying)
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
			}

			yield return null;				       
		}
	}

	private void HandleNewGesture(GestureSystem.GestureStateCollection _newGestures)
	{
		// Only the first new gesture is tracked, and only when no touch is already held. Later
		// gestures are ignored until that touch ends.
		if(m_currentTouch == null)
		{
			if(_newGestures.Count > 0)
			{
				m_currentTouch = _newGestures[0];
			}
		}
	}

	/// <summary>
	/// Clears all button flags at the start of every frame, so each flag stays set for at most one
	/// frame.
	/// </summary>
	private IEnumerator HandleButtonPresses()
	{
		while(true)
		{
			// Reset button state
			m_trButtonPressed = false;
			m_blButtonPressed = false;
			m_brButtonPressed = false;

			if(m_currentTouch != null)
			{
				if(m_currentTouch.IsActive)
				{
					// Compute delta as desired
					if(m_touchMoved)
					{
						// Calculate the delta if we've stored a previous position
						m_touchDelta = m_currentTouch.TouchPosition - m_touchPos;
					}
					else
					{
						m_touchDelta = Vector2.zero;
					}
					// m_touchMoved marks that m_touchPos holds last frame's position. The first
					// active frame of a touch therefore gives a zero delta.
					m_touchPos = m_currentTouch.TouchPosition;
					m_touchMoved = true;
				}
				else
				{
					// On release the drag state clears. A plain Touch gesture is then tested
					// against the corner buttons, and the touch is dropped either way.
					m_touchMoved = false;
					
					// Process button-presses
					// Only use presses here in case the gesture is more complex
					if(m_currentTouch.Type == GestureState.Types.Touch)
					{
						// Top-left
						if(m_currentTouch.TouchPosition.x <= buttonSize)
						{
							// Each corner area is a buttonSize square, and small y values count as
							// the top edge here.
							if(m_currentTouch.TouchPosition.y <= buttonSize)
							{
								// Top-left has no action
							}
							// Bottom-left
							else if(m_currentTouch.TouchPosition.y >= Screen.height - buttonSize)
							{
								m_blButtonPressed = true;
							}
						}
						// Right buttons
						else if(m_currentTouch.TouchPosition.x >= Screen.width - buttonSize)
						{
							// Top-Right
							if(m_currentTouch.TouchPosition.y <= buttonSize)
							{
								m_trButtonPressed = true;
							}
							// Bottom-right
							else if(m_currentTouch.TouchPosition.y >= Screen.height - buttonSize)
							{
								m_brButtonPressed = true;
							}
						}                                                
					}
					m_currentTouch = null;
				}
			}
			yield return null;
		}
	}                                         

	// Normalise screen-size while keeping a 0..1 range
	// Ex: 1280x800 = 800/(1280*0.625)
	private Vector2 NormaliseTouchDelta(Vector2 _touchPosition)
	{
		// x is scaled by width/height so both axes use screen height as the unit. On 1280x800, a
		// 640-pixel move gives 0.8 on either axis.
		float screenX = _touchPosition.x / Screen.width;
		screenX *= (float)Screen.width / ((float)Screen.height);
		float screenY = _touchPosition.y / Screen.height;

		return new Vector2(screenX, screenY);
	}

	/// <summary>
	/// Only the latest alert is remembered, so each SetAlert needs its UnsetAlert before the next
	/// SetAlert.
	/// </summary>
	private void SetAlert(string _alert)
	{		
		m_currentStatusAlert = _alert;
		DebugUtils.StatusAlert.Add(_alert);
	}

	private void UnsetAlert()
	{
		DebugUtils.StatusAlert.Remove(m_currentStatusAlert);
		m_currentStatusAlert = null;
	}

	private IEnumerator CameraScript()
	{
		SetAlert("Camera Rotate");

		// Loop until exiting
		while(!m_brButtonPressed)
		{
			// Let camera rotate around cub according to gestures
			if(m_touchMoved)
			{
				// Scaled by 200. y changes the distance, which is clamped to at least 0.1. Half of
				// x is the yaw in degrees about world up.
				Vector2 touchMove = NormaliseTouchDelta(m_touchDelta) * 200;
				
				Vector3 lookVec = m_camera.transform.position - m_cameraLook;
				
				// Distance
				lookVec = lookVec.normalized * Math.Max(0.1f, lookVec.magnitude + (touchMove.y));
				// Angle
				lookVec = Quaternion.AngleAxis(touchMove.x * 0.5f, Vector3.up) * lookVec;
				m_camera.transform.position = m_cameraLook + lookVec;
				UpdateCameraLookAt();
			}

			yield return null;
		}

		UnsetAlert();
	}

	private IEnumerator CameraPanScript()
	{
		SetAlert("Camera Pan");

		// Loop until exiting
		while(!m_brButtonPressed)
		{
			// Let camera pan alongs it's horiz & vert axis by differing screen offset
			if(m_touchMoved)
			{
				Vector2 touchMove = NormaliseTouchDelta(m_touchDelta) * 200;
				
				// Find camera's right
				Vector3 right = Vector3.Cross(m_cameraLook - m_camera.transform.position, Vector3.up).normalized;
				Vector3 move = right * (touchMove.x * -0.5f);
				move.y -= touchMove.y;

				m_camera.transform.position += move;
				m_cameraLook += move;
				UpdateCameraLookAt();
			}
			
			yield return null;
		}

		UnsetAlert();
	}

	private void UpdateCameraLookAt()
	{
		m_camera.transform.rotation = Quaternion.LookRotation(m_cameraLook - m_camera.transform.position);
	}

	#endregion
}
