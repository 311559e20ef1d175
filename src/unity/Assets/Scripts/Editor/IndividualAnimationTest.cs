/*
 * Test component that plays the animation names listed in the inspector on a cub as one chain: the
 * first plays at once and the rest queue behind it with m_fadeLength fades. Update restarts the
 * chain whenever the list changes and re-queues finished entries so the chain loops. When the list
 * holds a single animation, that animation is looped by the queue itself.
 */
using UnityEngine;
using System;
using GameCodeShared;
using System.Collections.Generic;


public class IndividualAnimationTest : MonoBehaviour
{
	private AnimationQueue	m_cubAnimQueue = null;

	public List<string> 	m_anims = new List<string>();
	private List<string> 	m_currentAnims = new List<string>();
	private List<QueuedAnimation> 	m_animStates = new List<QueuedAnimation>();
	public float			m_fadeLength = 0f;

	public void Awake()
	{
		GameController.EnsureGameState();
		
		// Uses the tiger from CatReplacer when there is one, and otherwise a scene object named
		// Cub.
		GameObject cub = null;
		CatReplacer cr = CatReplacer.Get();
		if(cr)
		{
			cub = cr.GetCat(CatID.TigerBengal);
		}
		if(cub == null)
		{
			cub = GameObject.Find("Cub");
		}
		if(cub != null)
		{
			m_cubAnimQueue = cub.GetComponent<AnimationQueue>();
		}
	}
	
	public void Update()
	{
		// loop currently-playing animations
		for(int i = 0; i < m_animStates.Count; ++i)
		{			
			QueuedAnimation anim = m_animStates[i];
			if(anim != null && anim.state == QueuedAnimState.Finished)
			{
				// A finished entry whose weight has faded below 0.001 is queued again, and the new
				// handle replaces it in the same slot.
				if(anim.weight < 0.001f)
				{
					// looped animation
					m_animStates[i] = m_cubAnimQueue.QueueAnim(m_currentAnims[i], m_fadeLength, false);
				}
			}
		}
		
		// check list against what is being played:
		// a: lentghs are identical
		bool playNewAnims = m_anims.Count != m_currentAnims.Count;
		if(!playNewAnims)
		{
			// b: every element is identical
			for(int i = 0; i < m_anims.Count; ++i)
			{
				if(m_anims[i] != m_currentAnims[i])
				{
					playNewAnims = true;
					break;
				}
			}
		}
		
		// delete chain
		if(playNewAnims && m_anims.Count > 0)
		{
			m_currentAnims = new List<string>(m_anims);

			m_animStates.Clear();
			m_cubAnimQueue.ClearPendingAnims();
			
			int animsPlayed = 0;
			string lastAnim = null;
			for(int i = 0; i < m_currentAnims.Count; ++i)
			{
				if(m_currentAnims[i] != null && m_currentAnims[i] != String.Empty)
				{
					QueuedAnimation anim;
					if(animsPlayed == 0)
					{
						anim = m_cubAnimQueue.PlayAnimNow(m_currentAnims[i]);
						lastAnim = m_currentAnims[i];
					} else {
						anim = m_cubAnimQueue.QueueAnim(m_currentAnims[i], m_fadeLength, false);
					}
					
					if(anim != null)
					{
						m_animStates.Add(anim);
						++animsPlayed;
					}
				}
			}
			
			// A single animation is queued again as looping. The state list is then cleared so the
			// re-queue pass at the top of Update leaves it alone.
			if(animsPlayed == 1)
			{
				// only one anim, loop it.
				m_cubAnimQueue.QueueAnim(lastAnim, m_fadeLength, true);
				m_animStates.Clear();
			}
		}
	}
}
