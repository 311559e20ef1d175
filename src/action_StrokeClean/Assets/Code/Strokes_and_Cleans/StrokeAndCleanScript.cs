/*
 * Runs the stroking and cleaning minigame as a set of cooperating coroutines on the scene's
 * camera, cub animations and touch input. Start fills a name-to-position lookup, resolves links
 * between positions and picks each tool's first position. StrokingMode creates a fresh touch
 * system, launches StrokingGamePositions and updates the touch system every frame until the game
 * loop clears m_strokingModeActive. The game loop walks from one position to the next while each
 * one succeeds, plays celebrations, reports desires and achievements and restores the camera.
 * SetCat must be called before StrokingMode, because the loop reads the cub's animation queue.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using System;
using GameCodeShared;
using Utils;

public class StrokeAndCleanScript : MonoBehaviour
{
	/// <summary>
	/// Set by SetCat; its sequences stack receives the idle and celebration sequences pushed for
	/// each position.
	/// </summary>
	AnimationQueue m_cubAnims;
	CubUtils m_cubUtils;
	CameraAngleSwitcher m_camera = null;
	MainInteractionScript m_mainScript = null;
	Camera m_defaultCamera = null;
	/// <summary>
	/// Looping source whose clip is replaced with the current tool's sound; it starts at volume 0
	/// and is handed to the touch system through SetSoundEffect.
	/// </summary>
	AudioSource m_strokeSoundSource;
	
	public AnimSequence[] strokingAnimations;
	public StrokingPositionData[] strokingPositions;
	public string firstPositionStroking;
	public StrokingEffectsSpec effectsStroking;
	public string firstPositionNylonBrush;
	public StrokingEffectsSpec effectsNylonBrush;
	public string firstPositionSpongeBasic;
	public StrokingEffectsSpec effectsSpongeBasic;
	public string firstPositionSpongePaw;
	public StrokingEffectsSpec effectsSpongePaw;
	StrokingTouchSystem m_touchSystem;
	
	/// <summary>
	/// Seconds of touch inactivity after which a position counts as failed; it is also passed to
	/// each position's Run.
	/// </summary>
	public float strokingTimeout = 15f;
	public float strokingSmoothTime = 1f;
	
	/// <summary>
	/// Polled by StrokingMode's loop; it is cleared only at the very end of StrokingGamePositions,
	/// which is what ends the mode.
	/// </summary>
	bool m_strokingModeActive = false;
	/// <summary>
	/// Filled in Start; entries with a null or empty name are skipped, and a later duplicate name
	/// overwrites an earlier one.
	/// </summary>
	Dictionary<string, StrokingPositionData> m_positionLookup = new Dictionary<string, StrokingPositionData>();
	/// <summary>
	/// Shared by the touch system, the celebration choice and the success trail.
	/// </summary>
	System.Random m_random = new System.Random();
	
	/// <summary>
	/// Resolved in Start from the matching name field; it stays null when the name is empty or
	/// unknown, and then the game loop runs no positions for that tool.
	/// </summary>
	StrokingPositionData m_firstPositionStroking;
	StrokingPositionData m_firstPositionNylonBrush;
	StrokingPositionData m_firstPositionSpongeBasic;
	StrokingPositionData m_firstPositionSpongePaw;
	
	public void
	SetCat
	(
		GameObject _cub
	)
	{
		m_cubAnims = _cub.GetComponent<AnimationQueue>();
		m_cubUtils = _cub.GetComponent<CubUtils>();
	}
	
	public void
	Start()
	{
		// These scene objects are found by name, so objects called Camera, CameraDefault, Script
		// and TouchSound must exist when Start runs.
		m_camera = GameObject.Find("Camera").GetComponent<CameraAngleSwitcher>();
		m_defaultCamera = GameObject.Find("CameraDefault").camera;
		m_mainScript = GameObject.Find("Script").GetComponent<MainInteractionScript>();
		m_strokeSoundSource = GameObject.Find("TouchSound").audio;

		if (strokingPositions != null && strokingPositions.Length > 0)
		{
			foreach (StrokingPositionData pos in strokingPositions)
			{
				if (pos.name != null && pos.name != string.Empty)
				{
					m_positionLookup[pos.name] = pos;
				}
			}
		}
		
		foreach (StrokingPositionData pos in strokingPositions)
		{
			// Runs only after the whole lookup is built, so anything ResolveLinks finds through
			// this script can see every named position.
			pos.ResolveLinks(this);
		}
		
		if (firstPositionStroking != null && firstPositionStroking != string.Empty)
		{
			m_firstPositionStroking = LookupStrokingPosition(firstPositionStroking);
		}
		
		if (firstPositionNylonBrush != null && firstPositionNylonBrush != string.Empty)
		{
			m_firstPositionNylonBrush = LookupStrokingPosition(firstPositionNylonBrush);
		}
		
		if (firstPositionSpongeBasic != null && firstPositionSpongeBasic != string.Empty)
		{
			m_firstPositionSpongeBasic = LookupStrokingPosition(firstPositionSpongeBasic);
		}
		
		if (firstPositionSpongePaw != null && firstPositionSpongePaw != string.Empty)
		{
			m_firstPositionSpongePaw = LookupStrokingPosition(firstPositionSpongePaw);
		}
	}
	
	public void
	OnDestroy()
	{		
		if (m_touchSystem != null)
		{
			m_touchSystem.OnDestroy();
		}
	}
	
	/// <summary>
	/// Returns null for any name not in the lookup.
	/// </summary>
	public StrokingPositionData
	LookupStrokingPosition
	(
		string _name
	)
	{
		StrokingPositionData pos = null;
		m_positionLookup.TryGetValue(_name, out pos);
		return pos;
	}
	
	/// <summary>
	/// Meant to be yielded by the caller, and it finishes only when the game loop clears the active
	/// flag. The touch system is created fresh for each session and destroyed afterwards; OnDestroy
	/// covers the case where the object is destroyed during a session.
	/// </summary>
	public IEnumerator
	StrokingMode
	(
		UnlockableItemID _item,
		AnimSequenceInstance _baseIdle
	)
	{
		m_strokingModeActive = true;
		// The touch system has to exist before the game coroutine starts, because StartCoroutine
		// runs that coroutine up to its first yield at once, and that can reach SetSoundEffect.
		m_touchSystem = new StrokingTouchSystem(m_random);
		StartCoroutine(StrokingGamePositions(_item, _baseIdle));
		
		while (m_strokingModeActive)
		{
			m_touchSystem.Update();
			yield return null;
		}
		
		m_touchSystem.OnDestroy();
		m_touchSystem = null;
	}
	
	IEnumerator
	StrokingGamePositions
	(
		UnlockableItemID _item,
		AnimSequenceInstance _baseIdle
	)
	{
		StrokingPositionData curStrokePos = null;
		StrokingPositionData nextStrokePos = null;
		StrokingEffectsSpec effects = null;
		// Only the three cleaning tools keep this true. Any other item, including Unlockable_None,
		// takes the default branch and counts as plain stroking.
		bool isCleaning = true;
		switch (_item)
		{
		default:
			nextStrokePos = m_firstPositionStroking;
			effects = effectsStroking;
			isCleaning = false;
			break;
			
		case UnlockableItemID.Cleaning_NylonBrush:
			nextStrokePos = m_firstPositionNylonBrush;
			effects = effectsNylonBrush;
			break;
			
		case UnlockableItemID.Cleaning_SpongeBasic:
			nextStrokePos = m_firstPositionSpongeBasic;
			effects = effectsSpongeBasic;
			break;
			
		case UnlockableItemID.Cleaning_SpongePaw:
			nextStrokePos = m_firstPositionSpongePaw;
			effects = effectsSpongePaw;
			break;
		}

		if (effects != null && effects.soundName != null && effects.soundName != string.Empty)
		{
			AudioClip sound = AudioLibrary.GetClip(effects.soundName);
			if (sound != null)
			{
				m_strokeSoundSource.clip = sound;
				m_strokeSoundSource.loop = true;
				m_strokeSoundSource.volume = 0f;
				AudioSourceWrapper.Play(m_strokeSoundSource);
				m_touchSystem.SetSoundEffect(m_strokeSoundSource);
			}
		}
		
		bool succeeded = false;
		// Read once before any position runs, so the XP flag reflects whether the cat was dirty at
		// the start, even if cleaning changes that state.
		bool forceXPForCleaning = GameState.Cat.IsDirty;
		AnimSequenceInstance idleSeq = null;
		
		int positionsCompleted = 0;
		
		// Each pass sets up and runs one position. The loop ends when a position fails or when a
		// successful position has no next position.
		while (nextStrokePos != null)
		{
			m_mainScript.headLookAttentiveness = 0f;
			m_mainScript.allowLookAtTouch = false;
			
			idleSeq = nextStrokePos.PushIdleSequence(m_cubAnims.sequences, idleSeq);
			
			// A previous position exists only after a success. Its celebration is waited on only
			// when the new position has no scripted camera transition; with a transition, the
			// camera moves while the celebration plays.
			if (curStrokePos != null)
			{
				AnimSequenceInstance celebSeq = curStrokePos.PushCelebration(m_cubAnims.sequences, m_random);
				if (celebSeq != null
					&& (nextStrokePos.cameraTransition == null || nextStrokePos.cameraTransition.Length == 0))
				{
					while (celebSeq.state == AnimSequenceState.Pending || celebSeq.state == AnimSequenceState.Playing)
					{
						yield return null;
					}
				}
			}
			
			if (nextStrokePos.cameraTransition != null && nextStrokePos.cameraTransition.Length > 0)
			{
				StartCoroutine(RunCameraTransition(nextStrokePos.cameraTransition));
			}
			else if (nextStrokePos.cameraAngle != null)
			{
				m_camera.SwitchToNewAngle(nextStrokePos.cameraAngle, 1f);
			}
			else
			{
				m_camera.SwitchToNewAngle(m_defaultCamera, 1f);
			}
			
			// The position is not run until its idle animation has reached its looping state.
			while (idleSeq.state != AnimSequenceState.Looping)
			{
				yield return null;
			}
			
			curStrokePos = nextStrokePos;
			yield return StartCoroutine(curStrokePos.Run(m_touchSystem, m_cubAnims.sequences, m_mainScript, m_random, strokingTimeout, strokingSmoothTime, effects));
			
			nextStrokePos = null;
			succeeded = false;
			
			// A position succeeds only when inactivity stayed under the timeout and it did not
			// flag failure. For example, with a 15 s timeout, a timeInactive of exactly 15 is a
			// failure, nextStrokePos stays null and the loop ends.
			if (m_touchSystem.timeInactive < strokingTimeout
				&& !curStrokePos.hasFailed)
			{
				succeeded = true;
				++positionsCompleted;
				
				if (_item != UnlockableItemID.Unlockable_None)
				{
					// The desire key is the item name plus the running count. For example, the
					// second completed nylon brush position reports Cleaning_NylonBrush2.
					DesiresScript.ApplyActionNow(_item.ToString() + positionsCompleted, forceXPForCleaning);
				}
				else
				{
					StartCoroutine(RunStrokeSuccess());
				}
				
				nextStrokePos = curStrokePos.GetNextPosition();
			}
		}
		
		// Plain stroking reports once at the end with the total; three completed positions report
		// Stroked3.
		if (_item == UnlockableItemID.Unlockable_None && positionsCompleted > 0)
		{
			DesiresScript.ApplyActionNow("Stroked" + positionsCompleted, false);
		}
		
		// Skipped entirely when the tool had no first position, because then no idle or camera
		// change was made.
		if (curStrokePos != null)
		{
			if (!succeeded && _item != UnlockableItemID.Unlockable_None)
			{
				// A failed cleaning session pauses briefly before the idle animation is popped.
				yield return new WaitForSeconds(0.4f);
			}
			
			m_cubAnims.sequences.Pop(idleSeq);
			
			// After a success the loop ended because there was no next position, so the last
			// position's celebration is played here instead.
			if (succeeded)
			{
				AnimSequenceInstance celebSeq = curStrokePos.PushCelebration(m_cubAnims.sequences, m_random);
				if (celebSeq != null)
				{
					while (celebSeq.state == AnimSequenceState.Pending || celebSeq.state == AnimSequenceState.Playing)
					{
						yield return null;
					}
				}
				
				if (isCleaning)
				{
					ItemPlayHistory itemHistory;
					if (GameState.UnlockedItems.TryGetValue(_item, out itemHistory))
					{
						itemHistory.Touch();
					}
					
					AchievementManager.TestAward(AchievementID.AnimalCarer);
				}
				else
				{
					AchievementManager.EnsureAward(AchievementID.FirstContact);
				}
			}
			
			m_mainScript.headLookAttentiveness = 0f;
			m_mainScript.allowLookAtTouch = false;
			m_camera.SwitchToNewAngle(m_defaultCamera, 1.5f);
		}
		
		// Waits for the caller's base idle to loop again before the sound stops and the flag is
		// cleared, which lets StrokingMode finish.
		while (_baseIdle.state != AnimSequenceState.Looping)
		{
			yield return null;
		}
		
		AudioSourceWrapper.Stop(m_strokeSoundSource);
		m_strokingModeActive = false;
	}
	
	/// <summary>
	/// Plays the camera steps in order: each step waits its delay, switches the angle and then
	/// waits its transition time. It is started without being awaited, so it runs alongside the
	/// position.
	/// </summary>
	IEnumerator
	RunCameraTransition
	(
		StrokingCameraData[] transition
	)
	{
		foreach (StrokingCameraData step in transition)
		{
			if (step.delayTime > 0f)
			{
				yield return new WaitForSeconds(step.delayTime);
			}
			m_camera.SwitchToNewAngle(step.camera, step.transitionTime);
			yield return new WaitForSeconds(step.transitionTime);
		}
	}
	
	/// <summary>
	/// Does nothing unless all three emitters are found. Otherwise, for 4 s it draws a sparkle
	/// trail along a curve that ends under the finger, then shows rings and a firework there.
	/// </summary>
	IEnumerator
	RunStrokeSuccess
	()
	{
		ParticleEmitter emitFirework = null;
		ParticleEmitter emitTrail = null;
		ParticleEmitter emitRings = null;
		
		GameObject gobj = GameObject.Find("ParticlesStrokeSuccessFirework");
		if (gobj != null)
		{ emitFirework = gobj.particleEmitter; }
		gobj = GameObject.Find("ParticlesStrokeSuccessRings");
		if (gobj != null)
		{ emitRings = gobj.particleEmitter; }
		gobj = GameObject.Find("ParticlesFingerSparkle");
		if (gobj != null)
		{ emitTrail = gobj.particleEmitter; }
		
		if (emitFirework == null || emitRings == null || emitTrail == null)
		{ yield break; }
		
		// About 0.268, the sideways-to-forward ratio that tilts the end tangent up to 15 degrees
		// away from the camera's forward axis.
		float endVectorXProp = Mathf.Tan(15f * Mathf.Deg2Rad);
		
		while (Camera.main == null)
		{ yield return null; }
		
		Vector2 touchPos = m_mainScript.latestTouchPos;
		Vector3 pathStart = Camera.main.ScreenToWorldPoint(new Vector3(Screen.width * 0.5f, Screen.height * 0.5f, 24f));
		Vector3 pathStartCorner = Camera.main.ScreenToWorldPoint(new Vector3(0f, 0f, 24f));
		// The touch y value is flipped with Screen.height - y before projection. The end point
		// lies at depth 12, nearer than the depth-24 start plane.
		Vector3 pathEnd = Camera.main.ScreenToWorldPoint(new Vector3(touchPos.x, Screen.height - touchPos.y, 12f));
		float randAngle = (float)m_random.NextDouble() * 2f * Mathf.PI;
		Vector3 pathStartVel = Camera.main.transform.rotation * new Vector3(Mathf.Sin(randAngle), Mathf.Cos(randAngle), 0f);
		// Moves the start away from screen centre, opposite a random direction in the screen
		// plane, by 0.7 of the centre-to-corner distance; the start tangent then points back along
		// that direction.
		pathStart -= pathStartVel * (pathStartCorner - pathStart).magnitude * 0.7f;
		float startControlVectorSize = (pathEnd - pathStart).magnitude * 1.5f;
		float endControlVectorSize = (pathEnd - pathStart).magnitude * 0.4f;
		pathStartVel *= startControlVectorSize;
		// Turns the end direction 45 to 135 degrees from the start direction, so the curve bends
		// instead of running straight.
		randAngle += (0.25f + (float)m_random.NextDouble() * 0.5f) * Mathf.PI;
		Vector3 pathEndVel = Camera.main.transform.rotation * new Vector3(endVectorXProp * Mathf.Sin(randAngle), endVectorXProp * Mathf.Cos(randAngle), 1f).normalized;
		pathEndVel *= endControlVectorSize;
		
		float finalEffectTimer = 0f;

		float propThrough = 0f;
		float propThroughDelta = 0f;
		// Progress runs from 0 to 1, so the trail covers the whole path in 0.75 s.
		float propThroughRate = (1.0f / 0.75f);
		
		// Once the touch has ended, it stays ended, and the path end stops following the finger.
		bool touchStillActive = m_mainScript.touchActive;
		
		yield return null;
		while (finalEffectTimer < 4.0f)
		{
			if (m_mainScript.touchActive == false)
			{
				touchStillActive = false;
			}
			if (finalEffectTimer < 0.75f
				&& touchStillActive == true)
			{
				touchPos = m_mainScript.latestTouchPos;
			}
			
			while (Camera.main == null)
			{ yield return null; }
			
			// Reprojected every frame, because the camera may still be moving.
			Vector3 newPathEnd = Camera.main.ScreenToWorldPoint(new Vector3(touchPos.x, Screen.height - touchPos.y, 12f));
			if (Time.deltaTime > 0f)
			{
				// At 60 fps the delta is about 0.0222, which emits 4 particles at 0.005 steps.
				// Within the frame, the end point slides from last frame's target to this frame's
				// target, so the trail does not jump.
				propThroughDelta += Time.deltaTime * propThroughRate;
				
				const float propThroughDeltaLength = 0.005f;
				float propThroughMult = (1f / propThroughDelta);
				while (propThroughDelta > propThroughDeltaLength && propThrough < 1f)
				{
					Vector3 tweenPathEnd = propThroughDelta * propThroughMult * pathEnd + (1f - (propThroughDelta * propThroughMult)) * newPathEnd;
					
					Vector3 pathPoint = StrokeSuccessPathPoint(propThrough, pathStart, pathStartVel, tweenPathEnd, pathEndVel);
					emitTrail.transform.position = pathPoint;
					emitTrail.Emit(1);
					
					propThroughDelta -= propThroughDeltaLength;
					propThrough += propThroughDeltaLength;
				}
				pathEnd = newPathEnd;
			}
			emitRings.transform.position = newPathEnd;
			emitFirework.transform.position = newPathEnd;
			
			// Rings emit from 0.25 s to 1.0 s and the firework from 0.75 s to 0.95 s, both at the
			// current path end.
			emitRings.emit = (finalEffectTimer >= 0.25f  &&  finalEffectTimer < 1.0f);
			emitFirework.emit = (finalEffectTimer >= 0.75f  &&  finalEffectTimer < 0.95f);
			finalEffectTimer += Time.deltaTime;
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Evaluates a cubic Bezier curve whose control points are start+startVel and end-endVel. At
	/// t=0.5 the four weights are 0.125, 0.375, 0.375 and 0.125.
	/// </summary>
	Vector3
	StrokeSuccessPathPoint
	(
		float _propThrough,
		Vector3 _start,
		Vector3 _startVel,
		Vector3 _end,
		Vector3 _endVel
	)
	{
		Vector3 ctrlStart = _start + _startVel;
		Vector3 ctrlEnd = _end - _endVel;
		
		float propExcess = 1f - _propThrough;
		float powProp = _propThrough * _propThrough;
		float powPropExcess = propExcess * propExcess;
		float tripProp = powPropExcess * propExcess;
		
		float multStart = tripProp;
		float multCtrlStart = (3f * powPropExcess * _propThrough);
		float multCtrlEnd = (3f * propExcess * powProp);
		float multEnd = _propThrough * powProp;
		
		return _start * multStart + ctrlStart * multCtrlStart + ctrlEnd * multCtrlEnd + _end * multEnd;
	}
}
