/*
 * StrokingParticleGroup is a shared switch. Each StrokingParticles attached to a group stops
 * emitting when the group goes inactive and is advanced faster by extraDestroySpeed. When flagged,
 * it destroys itself 2 s after deactivation, and DoShutdown stops emission at once and schedules
 * the same delayed destroy.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StrokingParticleGroup
{
	public bool active = false;
	public float extraDestroySpeed = 0f;
}

public class StrokingParticles : MonoBehaviour
{
	StrokingParticleGroup m_group;
	bool m_destroyOnDeactivate;
	public float minDumpRate = 1f;
	public float maxDumpRate = 2f;
	
	public void
	AddToStrokingGroup
	(
		StrokingParticleGroup _group,
		bool _destroyOnDeactivate
	)
	{
		m_group = _group;
		m_destroyOnDeactivate = _destroyOnDeactivate;
	}
	
	public void
	Update()
	{
		if (m_group != null
			&& m_group.active == false)
		{
			particleEmitter.emit = false;
		}
		if (m_group != null
			&& m_group.extraDestroySpeed > 0f)
		{
			// Advances the emitter by extra time on top of its normal update; a speed of 2 makes
			// particles age three times as fast.
			particleEmitter.Simulate(Time.deltaTime * m_group.extraDestroySpeed);
		}
		
		// destroy oursleves once we're inactive
		if (m_destroyOnDeactivate == true)
		{
			if (m_group == null || m_group.active == false)
			{
				StartCoroutine(DelayedDestroy());
				// Clearing the flag makes sure only one delayed destroy is started; DoShutdown
				// clears it for the same reason.
				m_destroyOnDeactivate = false;
			}
		}
	}
	
	IEnumerator
	DelayedDestroy
	()
	{
		yield return new WaitForSeconds(2f);
		if (gameObject != null)
		{
			Destroy(gameObject);
		}
	}
	
	public void
	DoEmit
	(
		bool _emit
	)
	{
		particleEmitter.emit = _emit;
	}

	public bool
	IsEmitting
	()
	{
		return particleEmitter.emit;
	}

	public void
	DoShutdown
	()
	{
		particleEmitter.emit = false;
		StartCoroutine(DelayedDestroy());
		m_destroyOnDeactivate = false;
	}
}
