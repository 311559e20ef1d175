/*
 * Owns all trails. A static constructor creates a persistent GameObject carrying the single
 * manager that Get returns. CreateTrail builds a GameObject holding a TrailEffectInstance set up
 * from XML parameters, which are loaded once per name and cached, and returns a Trail handle whose
 * AddTransform forwards to that instance. Update ages every slot of every trail and destroys the
 * trails marked dead once their newest point has faded out.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using Rendering;
using Resource;
using UnityEngine;

public class TrailEffectManager : MonoBehaviour
{
	public class TrailParameters
	{
		public enum BlendType
		{
			Additive,
			AlphaBlend,
			NonPreMultiplied,
			Opaque
		}

		public TrailParameters()
		{
			CameraAligned = false;
			CameraSpace = false;
			FadeInEnd = 0.0f;
			FadeOutStart = 0.0f;
			FadeOutEnd = 0.0f;
			Thickness = 0.0f;
			TextureName = "BasicTrail";
			Blend = BlendType.NonPreMultiplied;
			DrawOrder = 3800;
		}

		public bool CameraAligned { get; set; }
		public bool CameraSpace { get; set; }
		public float FadeInEnd { get; set; }
		public float FadeOutStart { get; set; }
		public float FadeOutEnd { get; set; }
		public float Thickness { get; set; }
		public string TextureName { get; set; }
		public BlendType Blend { get; set; }
		public int DrawOrder { get; set; }
		public float EndFadeDist { get; set; }
	}

	public class Trail
	{
		internal TrailEffectInstance m_instance = null;

		public void AddTransform(Transform _transform)
		{
			AddTransform(_transform.localToWorldMatrix);
		}

		public void AddTransform(Matrix4x4 _transform)
		{
			m_instance.AddTransform(_transform);
		}
	}

	private struct TrailKey
	{
		public int DrawOrder;
		public string TextureName;
		public TrailParameters.BlendType BlendType;

		public TrailKey(int _drawOrder, string _textureName, TrailParameters.BlendType _blendType)
		{
			DrawOrder = _drawOrder;
			TextureName = _textureName;
			BlendType = _blendType;
		}
	}

	private XmlSerializer m_trailSerializer;

	private List<Trail> m_trails = new List<Trail>();
	private static TrailEffectManager s_currentManager;

	private Dictionary<string, TrailParameters> m_trailParams = new Dictionary<string, TrailParameters>();

	/// <summary>
	/// Runs when the static constructor's AddComponent creates the component; the "Effects" group
	/// loaded here is unloaded in OnDestroy.
	/// </summary>
	public TrailEffectManager()
	{
		m_trailSerializer = new XmlSerializer(typeof(TrailParameters));

		ResourceManager.Get().LoadSeparateGroup("Effects");
	}

	/// <summary>
	/// Runs once, on first use of the type, so the first call to Get also creates the manager
	/// object.
	/// </summary>
	static TrailEffectManager()
	{
		GameObject obj = new GameObject("Trail Effect Manager");
		s_currentManager = obj.AddComponent<TrailEffectManager>();
		DontDestroyOnLoad(obj);
	}

	public static TrailEffectManager Get
	{
		get
		{
			return s_currentManager;
		}
	}

	public Trail CreateTrail(string _descName)
	{
		GameObject trailHolder = new GameObject();
		trailHolder.name = "TrailInstance";
		Trail trail = new Trail();
		trail.m_instance = trailHolder.AddComponent<TrailEffectInstance>();
		trail.m_instance.Init(GetTrailParams(_descName));
		m_trails.Add(trail);
		return trail;
	}

	/// <summary>
	/// Only marks the trail. Update removes it after its newest point passes FadeOutEnd, letting
	/// the tail fade.
	/// </summary>
	public void DestroyTrail(Trail _trail)
	{
		_trail.m_instance.m_alive = false;
	}

	public void DestroyTrailImmediate(Trail _trail)
	{
		m_trails.Remove(_trail);
		Destroy(_trail.m_instance.gameObject);
	}

	public void Update()
	{
		// Iterates over a copy because the loop removes finished trails from m_trails.
		List<Trail> workableTrails = new List<Trail>(m_trails);

		foreach (Trail t in workableTrails)
		{
			for (int i = 0; i < t.m_instance.m_ages.Length; ++i)
				t.m_instance.m_ages[i] += Time.deltaTime;

			if (t.m_instance.m_ages[t.m_instance.m_latestTransform] > t.m_instance.m_params.FadeOutEnd && !t.m_instance.m_alive)
			{
				Destroy(t.m_instance.gameObject);
				m_trails.Remove(t);
			}
		}
	}

	public void OnLevelWasLoaded()
	{
		// The trail objects are not marked to survive a scene load, so the scene change removes
		// them and only the list is cleared here.
		m_trails.Clear();
	}

	public void OnDestroy()
	{
		ResourceManager.Get().UnloadGroup("Effects");
	}

	private TrailParameters GetTrailParams(string _descName)
	{
		TrailParameters newParams;
		if (!m_trailParams.TryGetValue(_descName, out newParams))
		{
			// "Trails/name.xml" is passed on, and TitleContainer strips ".xml" before calling
			// Resources.Load.
			string trailPath = "Trails/" + _descName + ".xml";
			Stream trailStream = TitleContainer.OpenStream(trailPath);
			newParams = (TrailParameters)m_trailSerializer.Deserialize(trailStream);
			trailStream.Close();
			// The cached object is shared by every trail created with that name, so changing it
			// affects all of them.
			m_trailParams[_descName] = newParams;
		}
		return newParams;
	}
}
