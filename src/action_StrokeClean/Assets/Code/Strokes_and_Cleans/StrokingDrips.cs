/*
 * While the emitter is on, lowers its minimum and maximum emission linearly to zero over
 * timeToStop seconds, then asks the sibling StrokingParticles to shut down.
 */
using UnityEngine;

public class StrokingDrips : MonoBehaviour
{
	StrokingParticles m_mainControl;
	public float timeToStop = 3f;
	
	float m_minDecel = 0f;
	float m_maxDecel = 0f;
	
	public void
	Start()
	{
		m_mainControl = GetComponent<StrokingParticles>();
		// Decrease per second; for example, a maxEmission of 30 with timeToStop 3 falls by 10 each
		// second.
		m_minDecel = particleEmitter.minEmission / timeToStop;
		m_maxDecel = particleEmitter.maxEmission / timeToStop;
	}
	
	public void
	Update()
	{
		if (particleEmitter.emit == true)
		{
			particleEmitter.minEmission -= (Time.deltaTime * m_minDecel);
			particleEmitter.maxEmission -= (Time.deltaTime * m_maxDecel);
			
			if (particleEmitter.minEmission <= 0f  &&  particleEmitter.maxEmission <= 0f)
			{
				m_mainControl.DoShutdown();
			}
		}
	}
}
