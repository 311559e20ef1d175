/*
 * Supplies a character's blob shadows to ShadowManager and keeps itself registered for the
 * object's lifetime. Whenever UnityShadowXMLPath is assigned, ShortShadows and LongShadows are
 * rebuilt from that XML file by matching bone names to child transforms. SetShadow keeps a flag so
 * that registering and deregistering each happen once, and it does nothing while no ShadowManager
 * exists.
 */
using System.Xml;
using System.Collections.Generic;
using Utils;

public class AnimatedShadowCaster : UnityEngine.MonoBehaviour, UnityEngine.ShadowManager.IAnimatedCaster
{
	string m_unityShadowXMLPath;
	bool m_shadowRegistered = false;

	/// <summary>
	/// The lists are created here so they exist, empty, before any path is assigned.
	/// </summary>
	public AnimatedShadowCaster()
	{
		ShortShadows = new List<UnityEngine.ShadowManager.ShortShadow>();
		LongShadows = new List<UnityEngine.ShadowManager.LongShadow>();
	}
	
	public string UnityShadowXMLPath
	{
		get { return m_unityShadowXMLPath; }
		set
		{
			m_unityShadowXMLPath = value;
			CreateNewShadowList();
		}
	}

	public void SetShadow(bool _enabled)
	{
		// Repeated calls with the same value do nothing. When no manager exists the flag is left
		// unchanged, so a later call can still register.
		if (_enabled != m_shadowRegistered && UnityEngine.ShadowManager.Get != null)
		{
			if (_enabled)
			{
				UnityEngine.ShadowManager.Get.RegisterAnimatedShadow(this);
			}
			else
			{
				UnityEngine.ShadowManager.Get.DeregisterAnimatedShadow(this);
			}
			
			m_shadowRegistered = _enabled;
		}
	}
	
	public void Awake()
	{
		SetShadow(true);
	}
	
	public void OnDestroy()
	{
		SetShadow(false);

	}

	private void CreateNewShadowList()
	{
		LongShadows.Clear();
		ShortShadows.Clear();

		// Includes this object's own transform. When names repeat, the last transform found wins.
		UnityEngine.Transform[] bones = gameObject.GetComponentsInChildren<UnityEngine.Transform>();
		Dictionary<string, UnityEngine.Transform> nameToBone = new Dictionary<string, UnityEngine.Transform>();
		foreach (UnityEngine.Transform t in bones) 
		{
			nameToBone[t.name] = t;
		}


		using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(UnityShadowXMLPath, false))
		{
			// On failure the lists stay empty from the Clear calls above.
			if(reader == null)
			{
				UnityEngine.Debug.LogError(string.Format("Failed to open shadow declaration \"{0}\"", UnityShadowXMLPath));
				return;
			}
			
			while (reader.Read())
			{
				if (reader.Name == "ShortShadow" || reader.Name == "LongShadow")
				{
					UnityEngine.ShadowManager.Shadow shadow;
					if (reader.Name == "ShortShadow")
					{
						UnityEngine.ShadowManager.ShortShadow s = new UnityEngine.ShadowManager.ShortShadow();
						string longAxis = reader["LongAxis"];
						// Any LongAxis value other than X or Y, including a missing one, gives Z.
						s.LongAxis = longAxis == "X" ? UnityEngine.ShadowManager.Shadow.Axis.X : longAxis == "Y" ? UnityEngine.ShadowManager.Shadow.Axis.Y : UnityEngine.ShadowManager.Shadow.Axis.Z;

						// Bones are looked up by plain name first, then with a leading '!'.
						if (!nameToBone.TryGetValue(reader["Bone"], out s.Bone)
						 && !nameToBone.TryGetValue("!" + reader["Bone"], out s.Bone))
						{
							UnityEngine.Debug.LogError(string.Format("Failed to find bone {0} in {1}", reader["Bone"], gameObject.name));
						}

						if (s.Bone == null)
						{
							UnityEngine.Debug.LogError(reader["Bone"] + " is somehow null");
						}

						ShortShadows.Add(s);

						shadow = s;
					}
					else
					{
						UnityEngine.ShadowManager.LongShadow s = new UnityEngine.ShadowManager.LongShadow();
						LongShadows.Add(s);
						shadow = s;

						// The XML attributes Bone1 and Bone2 fill the fields Bone0 and Bone1.
						if (!nameToBone.TryGetValue(reader["Bone1"], out s.Bone0)
						 && !nameToBone.TryGetValue("!" + reader["Bone1"], out s.Bone0))
						{
							UnityEngine.Debug.LogError(string.Format("Failed to find bone {0} in {1}", reader["Bone1"], gameObject.name));
						}

						if (!nameToBone.TryGetValue(reader["Bone2"], out s.Bone1)
						 && !nameToBone.TryGetValue("!" + reader["Bone2"], out s.Bone1))
						{
							UnityEngine.Debug.LogError(string.Format("Failed to find bone {0} in {1}", reader["Bone2"], gameObject.name));
						}
					}

					// Parsed with the invariant culture, so '0.5' reads the same under any locale.
					float fadeHeightStart = float.Parse(reader["FadeHeightStart"],System.Globalization.NumberFormatInfo.InvariantInfo);
					float fadeHeightEnd = float.Parse(reader["FadeHeightEnd"],System.Globalization.NumberFormatInfo.InvariantInfo);
					float width = float.Parse(reader["Width"],System.Globalization.NumberFormatInfo.InvariantInfo);
					float length = float.Parse(reader["Length"],System.Globalization.NumberFormatInfo.InvariantInfo);
					float xOffset = float.Parse(reader["XOffset"],System.Globalization.NumberFormatInfo.InvariantInfo);
					float zOffset = float.Parse(reader["ZOffset"],System.Globalization.NumberFormatInfo.InvariantInfo);

					// Stores the reciprocal of the fade range: start 0.2 and end 0.7 give 2.0.
					// Scale holds half extents, so width 1 and length 2 give (0.5, 1).
					shadow.FadeRangeRcp = 1.0f / (fadeHeightEnd - fadeHeightStart);
					shadow.FadeStart = fadeHeightStart;
					shadow.Scale = new UnityEngine.Vector2(width * 0.5f, length * 0.5f);
					shadow.Offset = new UnityEngine.Vector2(xOffset, zOffset);
				}
			}
		}
	}

	public List<UnityEngine.ShadowManager.ShortShadow> ShortShadows { get; private set; }
	public List<UnityEngine.ShadowManager.LongShadow> LongShadows { get; private set; }
}
