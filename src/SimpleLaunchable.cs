/*
 * Holds throw tuning for balls and flying discs, where a negative number, an empty string or
 * DiscFlightCurve.Default means unset. ThrownObjectParams carries the values on a component, and
 * SimpleThrownObjectParams is a plain copy. That copy can be read from an XML config or filled
 * from a component with SetFrom, then completed by OverrideDefaultFields from per-kind default
 * files that are loaded once and cached. Which defaults apply depends on m_flyingDisc, so it must
 * be set before filling.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml.Serialization;

public class ThrownObjectParams : MonoBehaviour
{
	/// <summary>
	/// Every number starts at -1, so values left unset in the inspector are later replaced by
	/// defaults.
	/// </summary>
	public float m_bounceFactor = -1f;
	public float m_bounceAngleChange = -1f;
	public float m_gravity = -1f;
	public float m_minThrowspeed = -1f;
	public float m_maxThrowspeed = -1f;
	public float m_ballTimeOut = -1f;
	public float m_minDiscRiseTime = -1f;
	public float m_maxDiscRiseTime = -1f;
	
	public string m_throwSound;
	public string m_bounceSound;
	public string m_flyingSound;

	internal bool m_flyingDisc = true;
	public DiscFlightCurve m_discFlightCurve;
	internal bool m_echoToConsole = false;
};

public class SimpleThrownObjectParams 
{
	public float m_bounceFactor = -1f;
	public float m_bounceAngleChange = -1f;
	public float m_gravity = -1f;
	public float m_minThrowspeed = -1f;
	public float m_maxThrowspeed = -1f;
	public float m_ballTimeOut = -1f;
	public float m_minDiscRiseTime = -1f;
	public float m_maxDiscRiseTime = -1f;

	public string m_throwSound;
	public string m_bounceSound;
	public string m_flyingSound;
	public bool m_flyingDisc = true;
	
	public DiscFlightCurve m_discFlightCurve;
	internal bool m_echoToConsole = false;

	/// <summary>
	/// Loaded lazily by EnsureDefaults. These defaults are not completed themselves, so a negative
	/// value in a default file stays negative.
	/// </summary>
	internal static SimpleThrownObjectParams s_defaultDiscs;
	internal static SimpleThrownObjectParams s_defaultBalls;
	internal static SimpleThrownObjectParams s_defaultValues;

	/// <summary>
	/// XmlSerializer needs a public parameterless constructor; this one leaves every field at its
	/// unset value.
	/// </summary>
	public SimpleThrownObjectParams()
	{
	}

	/// <summary>
	/// Sets built-in presets chosen by kind, independent of any config file.
	/// </summary>
	public SimpleThrownObjectParams(bool _disc)
	{
		m_bounceFactor = _disc ? 0.8f : 0.8f;
		m_bounceAngleChange = _disc ? 10f : 10f;
		m_gravity = _disc ?  3f : 9.81f;
		m_minThrowspeed = _disc ? 100f : 200f;
		m_maxThrowspeed = _disc ? 400f : 750f;
		m_ballTimeOut = _disc ? 5f : 3.5f;
		m_minDiscRiseTime = _disc ? 0.5f : 0f;
		m_maxDiscRiseTime = _disc ? 2f : 0f;

		m_throwSound = "Ball_Throw_01";
		m_bounceSound = "Ball_01";
		m_flyingSound = _disc ? "Frisbee_flight_loop_01" : null;
		m_flyingDisc = _disc;
		m_discFlightCurve = DiscFlightCurve.StandardCurve;

	}
	public bool HasFlightSound()
	{
		return 
			(m_flyingSound != null) 
			&&
			(m_flyingSound.Length > 0);
	}

	/// <summary>
	/// Each default file is read only while its cache is null, so a successful load is reused by
	/// every later call.
	/// </summary>
	static void EnsureDefaults()
	{
		if (s_defaultBalls == null)
		{
			s_defaultBalls = ReadConfigPrivate("BallConfig.xml");
		}
		if (s_defaultDiscs == null)
		{
			s_defaultDiscs = ReadConfigPrivate("FlyingDiscConfig.xml");
		}

	}

	/// <summary>
	/// Unlike the private reader, this fills unset fields from the defaults for the loaded object's
	/// kind.
	/// </summary>
	internal static SimpleThrownObjectParams ReadConfig(string _fileName)
	{
		SimpleThrownObjectParams res = ReadConfigPrivate(_fileName);
		res.OverrideDefaultFields();
		return res;

	}

	static SimpleThrownObjectParams ReadConfigPrivate(string _fileName)
	{
		// The config path prefix is joined directly to the file name, and the using block disposes
		// the stream after deserializing.
		string path = BallGame.BaseBallGame.configPath + _fileName;
		XmlSerializer ser = new XmlSerializer(typeof(SimpleThrownObjectParams));
		SimpleThrownObjectParams schizBall;
		using (var schizMapping = TitleContainer.OpenStream(path))
		{
			schizBall = (SimpleThrownObjectParams)ser.Deserialize(schizMapping);
		}
		if (schizBall.m_echoToConsole)
		{
			StringWriter writer = new StringWriter();
			ser.Serialize(writer, schizBall);
			string s = writer.ToString();

			string[] lines = s.Split(new string[]{System.Environment.NewLine}, StringSplitOptions.None);
			foreach (string it in lines)
			{
			}
		}
		return schizBall;
	}

	/// <summary>
	/// Copies every field, unset markers included, so OverrideDefaultFields is still needed
	/// afterwards. A null argument leaves this object unchanged.
	/// </summary>
	public void SetFrom(ThrownObjectParams _other)
	{
		if (_other != null)
		{
			m_echoToConsole = _other.m_echoToConsole;
			m_bounceFactor = _other.m_bounceFactor;
			m_bounceAngleChange = _other.m_bounceAngleChange;
			m_gravity = _other.m_gravity;
			m_minThrowspeed = _other.m_minThrowspeed;
			m_maxThrowspeed = _other.m_maxThrowspeed;
			m_ballTimeOut = _other.m_ballTimeOut;
			m_minDiscRiseTime = _other.m_minDiscRiseTime;
			m_maxDiscRiseTime = _other.m_maxDiscRiseTime;
			m_throwSound = _other.m_throwSound;
			m_bounceSound = _other.m_bounceSound;
			m_flyingSound = _other.m_flyingSound;
			m_flyingDisc = _other.m_flyingDisc;
			m_discFlightCurve = _other.m_discFlightCurve;
		}
	}

	/// <summary>
	/// Only negative values count as unset, so an explicit 0 is kept.
	/// </summary>
	internal void OverrideDefaultField(ref float _field, float _defaultValue)
	{
		if (_field < 0f)
		{
			_field = _defaultValue;
		}
	}

	internal void OverrideDefaultField(ref string _field, string _defaultValue)
	{
		if ((_field == null) || (_field.Length == 0))
		{
			_field = _defaultValue;
		}
	}

	internal void OverrideDefaultField(ref DiscFlightCurve _field, DiscFlightCurve _defaultValue)
	{
		if (_field == DiscFlightCurve.Default)
		{
			_field = _defaultValue;
		}
	}


	/// <summary>
	/// For example, a disc with m_gravity of -1 takes its gravity from FlyingDiscConfig.xml.
	/// </summary>
	public void OverrideDefaultFields()
	{
		EnsureDefaults();

		var def = m_flyingDisc ? s_defaultDiscs : s_defaultBalls;

		OverrideDefaultFieldsFrom(def);
	}

	/// <summary>
	/// A null source leaves every field as it is, and m_flyingDisc and m_echoToConsole are never
	/// replaced.
	/// </summary>
	public void OverrideDefaultFieldsFrom(SimpleThrownObjectParams _other)
	{
		if (_other != null)
		{
			OverrideDefaultField(ref m_bounceFactor, _other.m_bounceFactor);
			OverrideDefaultField(ref m_bounceAngleChange, _other.m_bounceAngleChange);
			OverrideDefaultField(ref m_gravity, _other.m_gravity);
			OverrideDefaultField(ref m_minThrowspeed, _other.m_minThrowspeed);
			OverrideDefaultField(ref m_maxThrowspeed, _other.m_maxThrowspeed);
			OverrideDefaultField(ref m_ballTimeOut, _other.m_ballTimeOut);
			OverrideDefaultField(ref m_minDiscRiseTime, _other.m_minDiscRiseTime);
			OverrideDefaultField(ref m_maxDiscRiseTime, _other.m_maxDiscRiseTime);

			OverrideDefaultField(ref m_throwSound, _other.m_throwSound);
			OverrideDefaultField(ref m_bounceSound, _other.m_bounceSound);
			OverrideDefaultField(ref m_flyingSound, _other.m_flyingSound);
			OverrideDefaultField(ref m_discFlightCurve, _other.m_discFlightCurve);
		}

	}

};
