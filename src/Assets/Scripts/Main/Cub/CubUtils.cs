/*
 * Keeps the cub's logical position apart from its transform by subtracting m_posOffset, which can
 * push the object far down to hide it. If cubPos is set before Awake, the value is held and
 * applied in Awake, which also records the starting position. StartCubOffscreen applies the offset
 * and a coroutine clears it after 0.1 seconds while keeping the logical position. Bone objects are
 * looked up once, cached, and reported in logical space.
 */
using UnityEngine;
using UnityEngine.Events;
using System.Collections;
using System.Collections.Generic;


public class CubUtils : MonoBehaviour
{
	public enum Bone 
	{
		Head,
		CameraBone,
		WashBubbleBone
	}

	// The starting position of the cub, before any offset is applied
	Vector3? m_startingPos = null;

	// The destination position of the cub, to be applied on Awake
	Vector3? m_destPosOnAwake = null;
	
	public Vector3 originalCubPos
	{
		get
		{
			if (m_startingPos.HasValue)
			{
				return m_startingPos.Value;
			}
			// Before Awake there is no recorded start, so the current logical position is used
			// instead.
			return transform.position - m_posOffset;
		}
	}
	
	public Vector3 cubPos
	{
		get
		{
			// Before Awake, a pending destination is returned so callers read back what they set.
			if(!m_startingPos.HasValue && m_destPosOnAwake.HasValue)
			{
				return m_destPosOnAwake.Value;
			}
			return transform.position - m_posOffset;
		}

		set
		{
			if(m_startingPos.HasValue)
			{
				transform.position = value + m_posOffset;
			}
			else
			{
				// Deferred until Awake, which adds the offset when placing the transform.
				m_destPosOnAwake = value;
			}
		}
	}

	/// <summary>
	/// Copies the offset and both positions, so this cub sits exactly where the old one does, even
	/// while offscreen.
	/// </summary>
	public void MatchOldCubUtils(CubUtils _oldCubUtils)
	{
		m_posOffset = _oldCubUtils.m_posOffset;
		m_startingPos = _oldCubUtils.originalCubPos;
		m_destPosOnAwake = null;
		transform.position = _oldCubUtils.cubPos + m_posOffset;
	}
	
	public void StartCubOffscreen()
	{
		Vector3 currentPos = cubPos;

		// Example: logical (1,2,3) moves the transform to (1,-9998,3), while cubPos still reads
		// (1,2,3).
		m_posOffset = new Vector3(0, -10000, 0);
		
		if (m_startingPos.HasValue)
		{
			transform.position = currentPos + m_posOffset;
		}

		StartCoroutine(DelayedPositionReset());
	}

	private IEnumerator DelayedPositionReset()
	{
		yield return new WaitForSeconds(.1f);
		// Read before the offset is cleared, so the cub comes back to the same logical spot.
		Vector3 currentPos = cubPos;
		
		m_posOffset = Vector3.zero;
		transform.position = currentPos;
	}

	public void Awake()
	{
		// Skipped once a start is set, so values copied by MatchOldCubUtils are not overwritten.
		if (!m_startingPos.HasValue)
		{
			m_startingPos = transform.position;

			if (m_destPosOnAwake.HasValue)
			{
				transform.position = m_destPosOnAwake.Value + m_posOffset;
				m_destPosOnAwake = null;
			}
			else
			{
				transform.position += m_posOffset;
			}
		}
	}


	Dictionary<Bone, GameObject> m_boneObjects = new Dictionary<Bone, GameObject>();
	Vector3 m_posOffset = Vector3.zero;
	
	private GameObject FindBone(Bone _bone)
	{
		GameObject gOut;
		if(!m_boneObjects.TryGetValue(_bone, out gOut))
		{
			string path = null;
			switch (_bone)
			{
			case Bone.Head : path = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3/Bip01 Neck/Bip01 Neck1/Bip01 Head"; break;
			case Bone.CameraBone : path = "CameraBone"; break;
			case Bone.WashBubbleBone : path = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3/Bip01 L Clavicle/Bip01 L UpperArm"; break;
			}

			if (path != null)
			{
				var boneTransform = transform.Find(path);
				if (boneTransform != null)
				{
					gOut = boneTransform.gameObject;
				}
			}

			// Stores null results too, so a missing bone is not searched for again.
			m_boneObjects[_bone] = gOut;
		}
		return gOut;
	}

	public Vector3? GetBonePos(Bone _bone)
	{
		GameObject bone = FindBone(_bone);
		if(bone != null)
		{
			// Offset removed so bone positions match cubPos while hidden.
			return bone.gameObject.transform.position - m_posOffset;
		}
		return null;
	}

	public Quaternion? GetBoneRot(Bone _bone)
	{
		GameObject bone = FindBone(_bone);
		if(bone != null)
		{
			return bone.gameObject.transform.rotation;
		}
		return null;
	}


}
