/*
 * Keeps a carried item and an optional particle object fixed to the cub's head bone. AttachItem
 * maps the item ID to one of four carry types and takes that type's offsets from static tables
 * filled by the first Awake. LateUpdate then places the item at the head position plus the
 * head-rotated offset each frame. Start adds each instance to a static registry so that
 * LateUpdateAll can run placement for all of them, and OnDestroy removes it again.
 */
using UnityEngine;
using GameCodeShared;
using System.Collections.Generic;


/// <summary>
/// Class that manages attaching transformed toys to the cub when it is in item-carrying animations.
/// </summary>
public class ItemAttacher : MonoBehaviour
{
	public GameObject AttachedItem
	{
		get
		{
			return m_attachedItem;
		}
		private set
		{
			m_attachedItem = value;
		}
	}

	/// <summary>
	/// Returns false for items with no carry type and leaves any current attachment and its offsets
	/// untouched.
	/// </summary>
	public bool AttachItem(GameObject _item, UnlockableItemID _itemID)
	{
		ItemType type = GetType(_itemID);

		if(type == ItemType.NOT_CARRIABLE)
		{
			return false;
		}

		AttachedItem = _item;
		m_positionOffset = c_positionOffsets[type];
		m_rotationOffset = c_rotationOffsets[type];
		return true;
	}

	/** @return The item that was being attached */
	public GameObject DetachItem()
	{
		GameObject result = AttachedItem;
		AttachedItem = null;
		return result;
	}

	public void AttachParticleSystem(GameObject _pfx)
	{
		m_attachedPFX = _pfx;
	}

	public void HappyEffect()
	{
		if(m_attachedPFX != null)
		{
		        // Emits 30 particles at once from the attached object's emitter.
		        m_attachedPFX.particleEmitter.Emit(30);
	        }
	}

	public void Start()
	{
		m_utils = GetComponent<CubUtils>();
		s_attachers.Add(this);
	}

	public void OnDestroy()
	{
		s_attachers.Remove(this);
	}

	public void LateUpdate()
	{
		// A zero delta time, as when the time scale is zero, skips placement, so attached objects
		// stay where they were.
		if(Time.deltaTime == 0)
		{
			return;
		}

		Vector3? headPos = null;
		Quaternion? headRot = null;
		if(m_utils != null)
		{
		        headPos = m_utils.GetBonePos(CubUtils.Bone.Head);
		        headRot = m_utils.GetBoneRot(CubUtils.Bone.Head);
		}
                        
		if(headPos != null && headRot != null)
		{
			if(AttachedItem != null)
			{
				// Offsets are in head-bone space. Rotating the offset by the head rotation before
				// adding it makes the item follow the head's turns as well as its movement.
				AttachedItem.transform.position = headPos.Value + headRot.Value * m_positionOffset;
				AttachedItem.transform.rotation = headRot.Value * m_rotationOffset;
			}
			if(m_attachedPFX != null)
			{
			        // The particle object sits 8 units along the head's own up axis and takes the
			        // head rotation with no extra offset.
			        m_attachedPFX.transform.position = headPos.Value + headRot.Value * c_pfxPosOffset;
			        m_attachedPFX.transform.rotation = headRot.Value;
			}
		}
	}

	/// <summary>
	/// Runs the same placement on each registered attacher, outside Unity's own LateUpdate call.
	/// </summary>
	public static void LateUpdateAll()
	{
		foreach(ItemAttacher attacher in s_attachers)
		{
			attacher.LateUpdate();
		}
	}

	private enum ItemType
	{
		FeedingBowl,
		SmallBall,
		FlyingDisc_Standard,
		SkippingRopeBundle,

		NOT_CARRIABLE
	}

	private static Dictionary<ItemType, Quaternion> c_rotationOffsets;
	private static Dictionary<ItemType, Vector3> c_positionOffsets;
	private static List<ItemAttacher> s_attachers = new List<ItemAttacher>(1);
	private GameObject m_attachedItem = null;
	private CubUtils m_utils = null;
	private Vector3 m_positionOffset;
	private Quaternion m_rotationOffset;
	private GameObject m_attachedPFX;
	private Vector3 c_pfxPosOffset;

	public void Awake()
	{
		// cache statics
		if(c_rotationOffsets == null)
		{
			// The tables are static and are built only by the first instance to wake; later
			// instances reuse them. Only the four carriable types get entries.
			c_rotationOffsets = new Dictionary<ItemType, Quaternion>(4);
			c_positionOffsets = new Dictionary<ItemType, Vector3>(4);

			c_rotationOffsets[ItemType.FeedingBowl] = Quaternion.Euler(
			        357.627f,
			        180f,
			        290.5399f);
			c_positionOffsets[ItemType.FeedingBowl] = new Vector3(
			        7.668101f,
			        27.0655f,
			        0.1543271f);

			c_rotationOffsets[ItemType.SmallBall] = Quaternion.Euler(
			        281.0271f,
			        -6.219402e-07f,
			        -9.107146e-06f);
			c_positionOffsets[ItemType.SmallBall] = new Vector3(
			        1.33437f,
			        15.99757f,
			        0.3440496f
			);

			c_rotationOffsets[ItemType.FlyingDisc_Standard] = Quaternion.Euler(
			        0,
			        0f,
			        0);			
			c_positionOffsets[ItemType.FlyingDisc_Standard] = new Vector3(
			        0.0f,			
			        0f,
			        0f
			);

			c_rotationOffsets[ItemType.SkippingRopeBundle] = Quaternion.Euler(
			        2.309531e-06f,
			        3.730367e-07f,
			        90.00001f);			
			c_positionOffsets[ItemType.SkippingRopeBundle] = new Vector3(
			        0.8912641f,			
			        15.50328f,
			        1.56769f
			);
		}

		c_pfxPosOffset = new Vector3(0f, 8f, 0f);
	}

	/// <summary>
	/// Range checks against the IDs bounds come first, then a switch over individual disc and bowl
	/// IDs. Any other ID, including the remaining flying discs, is not carriable.
	/// </summary>
	private ItemType GetType(UnlockableItemID _id)
	{
		// Map an UnlockableItemID to the animation type to use
		if(_id >= IDs.FirstSmallBall && _id <= IDs.LastSmallBall)
		{
			return ItemType.SmallBall;
		}
		if(_id >= IDs.FirstSkippingRope && _id <= IDs.LastSkippingRope)
		{
			return ItemType.SkippingRopeBundle;
		}
		
		switch(_id)
		{
		case UnlockableItemID.FlyingDisc_SportsDiscBlue:
		case UnlockableItemID.FlyingDisc_SportsDiscJade:
		case UnlockableItemID.FlyingDisc_SportsDiscRed:
		case UnlockableItemID.FlyingDisc_SportsRingBlue:
		case UnlockableItemID.FlyingDisc_SportsRingRed:
		case UnlockableItemID.FlyingDisc_SportsRingSilver:
		case UnlockableItemID.FlyingDisc_StandardDiscGreenyellow:
		case UnlockableItemID.FlyingDisc_StandardDiscOriginal:
		case UnlockableItemID.FlyingDisc_StandardDiscStars:
		case UnlockableItemID.FlyingDisc_StandardRing:
			return ItemType.FlyingDisc_Standard;
			
		case UnlockableItemID.Bowl_Food:
		case UnlockableItemID.Bowl_Water:
			return ItemType.FeedingBowl;
		}
		
		return ItemType.NOT_CARRIABLE;
	}
}
