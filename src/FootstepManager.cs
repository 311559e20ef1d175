/*
 * Tracks four foot bones and fires dust from one shared particle system when a foot lands hard.
 * The constructor reads per-environment settings from an XML file, and Get lazily builds a single
 * FootstepManager_Unity. Each Update has the subclass shift positions through three frames, and
 * then scores each foot's drop if OnFootstepEvent was called since the last Update. Call
 * SetEnvironment before SetParticleSystem, since only SetParticleSystem looks up the environment's
 * settings.
 */
using System.IO;
using UnityEngine;
using System.Xml.Serialization;

public abstract class FootstepManager
{
	/// <summary>
	/// Particles per unit of step weight, before scaling by the environment factor.
	/// </summary>
	protected int s_baseNumParticles = 5;
	protected int s_maxParticles = 40;

	protected FootstepManager()
	{
		m_footpos = new Vector3[4];
		m_prevpos = new Vector3[4];
		m_prevprev = new Vector3[4];
		m_stepweight = new float[4];
		// Load only once, as this is slow
		const string Dir = "Environments/";
		string filename = Dir + "CustomFootstep.xml";
		using (Stream strm = TitleContainer.OpenStream(filename))
		{
			XmlSerializer ser = new XmlSerializer(typeof(CustomFootstepData[]));
			m_custom = (CustomFootstepData[])ser.Deserialize(strm);
		}
	}

	private static FootstepManager s_this;
	public static FootstepManager Get
	{
		get
		{
			if (s_this == null)
			{
				s_this = new FootstepManager_Unity();
			}
			return s_this;
		}
	}

	protected Vector3[] m_prevpos;
	protected Vector3[] m_footpos;
	protected Vector3[] m_prevprev;
	protected bool m_stepped;
	protected GameObject m_particleSystem;
	protected float[] m_stepweight;
	protected float m_numParticlesFactor;
	protected string m_envname;

	protected CustomFootstepData[] m_custom;

	public abstract void RegisterFootstep(GameObject _cat);
	protected abstract void ApplyCustomisation(int _which);
	protected abstract void UpdatePositions(GameObject _cub);

	public void SetParticleSystem(GameObject _ps)
	{
		m_particleSystem = _ps;
		// Default to unrestricted, in case others then don't call environment methods
		m_numParticlesFactor = 1;
		if (_ps != null)
		{
			CustomiseParticleSystem();
		}
	}

	protected void CustomiseParticleSystem()
	{
		// Takes the first entry whose envName equals m_envname. With no match, the factor stays 1
		// and no texture or tint is applied.
		for (int i = 0; i < m_custom.Length; ++i)
		{
			if (m_custom[i].envName == m_envname)
			{
				m_numParticlesFactor = m_custom[i].numParticlesFactor;
				ApplyCustomisation(i);
				break;
			}
		}
	}

	public void Update(GameObject _cub)
	{
		UpdatePositions(_cub);

		if (m_stepped)
		{
			for (uint i = 0; i < 4; ++i)
			{
				// Compares the position from two updates ago with now. A foot below 8 that fell
				// more than 1.7 gets that drop as its weight, e.g. 10.0 to 7.5 gives 2.5.
				float stepdownamount = m_prevprev[i].y - m_footpos[i].y;
				if ((m_footpos[i].y < 8) && (stepdownamount > 1.7f))
				{
					m_stepweight[i] = stepdownamount;
				}
			}
			m_stepped = false;
		}

		if ((m_particleSystem != null) && (m_numParticlesFactor > 0.01f))
		{
			for (uint i = 0; i < 4; ++i)
			{
				if (m_stepweight[i] > 0.01f)
				{
					m_particleSystem.transform.position = m_footpos[i];
					// E.g. weight 2.5 at factor 1 gives (int)12.5 = 12 particles.
					int numToEmit = (int)(m_stepweight[i] * s_baseNumParticles * m_numParticlesFactor);
					if (numToEmit > s_maxParticles)
					{
						// Max out if too many
						numToEmit = s_maxParticles;
					}
					m_particleSystem.particleEmitter.Emit(numToEmit);
					m_stepweight[i] = 0;
					// Only one foot emits per Update, and other weights wait for later calls.
					break;
				}
			}
		}
	}

	public void OnFootstepEvent()
	{
		m_stepped = true;
	}

	public void SetEnvironment(string _envname)
	{
		m_envname = _envname;
	}
}
