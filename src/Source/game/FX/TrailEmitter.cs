/*
 * Holds a TrailEffectManager trail only while Active is true and feeds it this object's transform
 * each frame; setting Active creates or destroys the trail, and OnDestroy releases it.
 */
using UnityEngine;

public class TrailEmitter : MonoBehaviour
{
	public string DescName;
	
	TrailEffectManager.Trail m_trail = null;
	
	public TrailEmitter()
	{
		DescName = "BasicTrail";
	}
	
	public bool Active
	{
		get
		{
			return (m_trail != null);
		}
		set
		{
			// Only a change acts, so setting true twice still creates one trail.
			if (value != Active)
			{
				if (m_trail == null)
				{
					// Create
					m_trail = TrailEffectManager.Get.CreateTrail(DescName);
					
				}
				else
				{
					// Destroy
					TrailEffectManager.Get.DestroyTrail(m_trail);
					m_trail = null;
				}
			}
		}
	}

	public void Update()
	{
		if (Active)
		{
			m_trail.AddTransform(transform);
		}
	}
	
	public void OnDestroy()
	{
		Active = false;
	}
}
