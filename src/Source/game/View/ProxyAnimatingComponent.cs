using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Mirrors cub animations onto two dummy queues and moves Proxy between the poses of the dummy
/// bones, blended by animation weight.
/// </summary>
public abstract class ProxyAnimatingComponent : MonoBehaviour
{
	// This would normally point at a tag
	protected GameObject m_proxyBacking;
	protected Vector3 m_proxyDefaultPos;
	protected Quaternion m_proxyDefaultRot;
	
	// Reference transforms for the proxy
	protected Vector3 m_originOffset;
	protected Quaternion m_originRotation;
	protected string m_animSuffix;
	
	// The actual target properties
	protected GameObject Proxy
	{
		get
		{
			return m_proxyBacking;
		}
		set
		{
			m_proxyBacking = value;
			// Defaults are captured at assignment. Assigning null keeps the previous defaults.
			if (m_proxyBacking != null)
			{
				m_proxyDefaultPos = m_proxyBacking.transform.position;
				m_proxyDefaultRot = m_proxyBacking.transform.rotation;
			}
		}
	}

	// Hacky circular buffer of two dummies, one for each of the current and next
	// animation - these are set up in the cub prefab
	private int m_nextAnimIdx;
	private AnimationQueue[] m_dummyQueues = new AnimationQueue[2];
	private Transform[] m_dummyBones = new Transform[2];
	
	// To detect animation skipping, we keep a list of the ones we've seen and
	// do a sort of sequence alignment
	private class QueuedAnimWithName
	{
		public QueuedAnimation Anim;
		public string Name;
		
		public QueuedAnimWithName(QueuedAnimation _anim, string _name)
		{
			Anim = _anim;
			Name = _name;
		}
	}
	
	// IF THIS WAS REALLY C++, WE COULD DO A LINKED LIST!
	// let's just hope we don't get too many of these alive
	private List<QueuedAnimWithName> m_queuedCubAnims = new List<QueuedAnimWithName>(8);
	
	// The actual animations corresponding to the animations for the items
	private	QueuedAnimWithName[] m_playingCubAnims = new QueuedAnimWithName[2];
	private QueuedAnimation[] m_proxyAnims = new QueuedAnimation[2];
	
	public void SetAnimationDummies(GameObject _dummy0, GameObject _dummy1)
	{
		// Attempt to grab both components
		m_dummyQueues[0] = (_dummy0 != null) ? _dummy0.GetComponent<AnimationQueue>() : null;
		m_dummyQueues[1] = (_dummy1 != null) ? _dummy1.GetComponent<AnimationQueue>() : null;
		
		// The first child transform of each dummy is taken as its bone.
		if (_dummy0 != null)
		foreach (Transform t in _dummy0.transform)
		{
			m_dummyBones[0] = t;
			break;
		}
		
		if (_dummy1 != null)
		foreach (Transform t in _dummy1.transform)
		{
			m_dummyBones[1] = t;
			break;
		}
		
		// Replays the cub animations already playing onto the new dummies. m_nextAnimIdx is
		// pointed at each slot in turn so TryPlayProxyAnim fills that slot, then restored.
		int savedNextIdx = m_nextAnimIdx;
		for(int i = 0; i < 2; ++i)
		{
			m_proxyAnims[i] = null;
			QueuedAnimWithName cubAnim = m_playingCubAnims[i];
			if (cubAnim != null)
			{
				m_nextAnimIdx = i;
				TryPlayProxyAnim(cubAnim);
			}
		}
		m_nextAnimIdx = savedNextIdx;
	}

	public void NewAnimationQueued(string _animName, QueuedAnimation _anim)
	{
		m_queuedCubAnims.Add(new QueuedAnimWithName(_anim, _animName));
	}
	
	public virtual void Start()
	{
		CubUtils utils = GetComponent<CubUtils>();
		if (utils != null)
		{
			m_originOffset = utils.cubPos;
		}
		else
		{
			m_originOffset = transform.position;
		}
		
		m_originRotation = Quaternion.AngleAxis(180.0f, Vector3.up);
	}
	
	
	public void LateUpdate()
	{
		// Check if the current animation has finished playing,
		// and we have set currAnimSource and currProxyAnimSource.
		bool proxyAnimNonNull = false;
		float totalWeight = 0.0f;
		for(int i = 0; i < 2; ++i)
		{
			if (m_playingCubAnims[i] != null)
			{
				totalWeight += m_playingCubAnims[i].Anim.weight;
				// A finished cub animation frees its slot. If it had a proxy animation, the flag
				// still forces a transform write this frame.
				if (m_playingCubAnims[i].Anim.state >= QueuedAnimState.Disposable)
				{
					m_playingCubAnims[i] = null;
					if (m_proxyAnims[i] != null)
						proxyAnimNonNull = true;
					m_proxyAnims[i] = null;
				}
			}
		}
		
		if (Proxy != null)
		{
			// Slots without a proxy animation anchor at the proxy's default pose.
			Vector3[] posAnchors = { m_proxyDefaultPos, m_proxyDefaultPos };
			Quaternion[] rotAnchors = { m_proxyDefaultRot, m_proxyDefaultRot };
			float tickDepth = 0.0f;

			for(int i = 0; i < 2; ++i)
			{
				if (m_proxyAnims[i] != null)
				{
					Vector3 dir = m_dummyBones[i].rotation * Vector3.forward;
					Vector3 up = m_dummyBones[i].rotation * Vector3.up;
					
					// Negate some axes to deal with z-up/y-up conversion
					dir.y = -dir.y;
					up.z = -up.z;
					
					// Offset the direction with reference to the origin rotation
					rotAnchors[i] = m_originRotation * Quaternion.LookRotation(dir, up);
					posAnchors[i] = m_originOffset + m_dummyBones[i].position;
					
					// tickDepth ends as the value of the last active slot. Example: slot 1 weight
					// 0.75 with a total of 1 gives 0.75 toward anchor 1. Slot 0 alone at full
					// weight gives 0.
					tickDepth = m_playingCubAnims[i].Anim.weight;

					// A total of 0.001 or less skips the division and leaves the raw weight.
					if (totalWeight > 0.001f)
						tickDepth /= totalWeight;
					if (i == 0)
						tickDepth = 1.0f - tickDepth;
					
					proxyAnimNonNull = true;
				}
			}
			
			if (proxyAnimNonNull)
			{
				// Do the actual lerping here. For our anchor, the end anchor is the prev's start anchor,
				// and the end anchor is the next's start anchor
				Proxy.transform.position = Vector3.Lerp(posAnchors[0], posAnchors[1], tickDepth);
				Proxy.transform.rotation = Quaternion.Slerp(rotAnchors[0], rotAnchors[1], tickDepth);
			}
		}
		
		// Skip over animations which we assume were skipped because the previous animation was interrupted
		// Our assumption is that newly queued animations are at the end of the list.
		
		// Retain ordering of queued cub animations when added to the proxy - I .. am not going to bother with sorting algorithms
		List<QueuedAnimWithName> wasPlayed = null;
		// At most one playing animation is handed over per frame. Finished entries before it are
		// dropped as skipped.
		foreach(QueuedAnimWithName cubAnim in m_queuedCubAnims)
		{
			if (cubAnim.Anim.state == QueuedAnimState.Playing)
			{
				if (wasPlayed == null)
					wasPlayed = new List<QueuedAnimWithName>();
					
				TryPlayProxyAnim(cubAnim);
				m_playingCubAnims[m_nextAnimIdx] = cubAnim;
				wasPlayed.Add(cubAnim);
				// Alternates slots so the next animation blends against this one.
				m_nextAnimIdx ^= 1;
				break;
			}
			else if (cubAnim.Anim.state >= QueuedAnimState.Disposable)
			{
				// Disposable/queued? cub animations have passed
				if (wasPlayed == null)
					wasPlayed = new List<QueuedAnimWithName>();
					
				wasPlayed.Add(cubAnim);
			}
		}
		
		// Removal waits until after the loop because the list cannot change while it is being
		// enumerated.
		if (wasPlayed != null)
		{
			foreach(QueuedAnimWithName played in wasPlayed)
				m_queuedCubAnims.Remove(played);
		}
	}
	
	private void TryPlayProxyAnim(QueuedAnimWithName _cubAnim)
	{
		// Set the *other* dummy, since we're transitioning away from the current one.
		if (m_dummyQueues[m_nextAnimIdx] != null && m_dummyBones[m_nextAnimIdx] != null)
		{
			// The proxy animation name is the cub name plus m_animSuffix. It starts with no fade
			// and at the cub's normalised time so the two stay in step.
			QueuedAnimation proxyAnim = m_proxyAnims[m_nextAnimIdx] =
				m_dummyQueues[m_nextAnimIdx].PlayAnimNow(_cubAnim.Name + m_animSuffix, 0.0f, _cubAnim.Anim.isLooping);
			
			if (proxyAnim != null)
				proxyAnim.normalizedTime = _cubAnim.Anim.normalizedTime;
		}
	}
}
