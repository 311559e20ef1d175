/*
 * Plain data types for the throwing game: per-animation catch parameters, a tunable configuration
 * whose catch list serializes as XML, and a record of a catch waiting to be played. None holds
 * logic beyond field defaults and constructor assignment.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;
using Utils;
using GameCodeShared;

namespace BallGame
{
	public class AnimCatchInfo
	{
		public string m_animName = string.Empty;
		public float m_maxCatchHeight;
		public float m_timeToCatch = 1f;
		public float m_forward = 30f;
		public float m_right;

		/// <summary>
		/// XmlSerializer needs this parameterless constructor; elements missing from the XML keep
		/// the field defaults above.
		/// </summary>
		public AnimCatchInfo(){}
		public AnimCatchInfo(string _name, float _height, float _time, float _forward, float _right)
		{
			m_animName = _name;
			m_maxCatchHeight = _height;
			m_timeToCatch = _time;
			m_forward = _forward;
			m_right = _right;
		}
	}

	public class ThrowingGameConfig
	{
		public bool m_echoToConsole = true;
		public float m_maxAimAdjustAngle = 10f;
		public float m_innerAimZone = 10f;				// catching ball through this zone counts 1x
		public float m_excludeAimZone = 30f;			// through this to the next

		public float m_catBoredTime = 8f;				
		public float m_horizThrowFOVModifier = 1f;


		public float m_vertThrowMinAngle = 20f;
		public float m_vertThrowMaxAngle = 80f;
		public float m_vertMinDiscClimb;
		public float m_vertMaxDiscClimb = 30f;
		
		public float m_minThrowSwipeTime = 0.02f;
		public float m_maxThrowSwipeTime = 1f;

		/// <summary>
		/// The default centre sits at z = -636, the same as m_hexagonCentreDistance.
		/// </summary>
		public Vector3 m_hexagonCentre = new Vector3(0f, 0f, -636f);
		public float m_hexagonCentreDistance = 636f;
		public float m_cameraHeight = 38f;
		public float m_cameraAngle;
		/// <summary>
		/// Degrees; the camera's look x/z ratio is clamped to tan of this, so 25 allows about
		/// 0.466.
		/// </summary>
		public float m_cameraMaxTurn = 25f;
		public float m_ballHeight = 19f;

		public bool m_autoThrowActive;
		
		public bool m_showDebugScore;

		/// <summary>
		/// IsNullable lets a null array round-trip as a nil CatchInfo element.
		/// </summary>
		[XmlArrayAttribute(ElementName="CatchInfo", IsNullable = true)]
		public AnimCatchInfo[] m_catchInfo;
	}

	[Serializable]
	class PendingCatch
	{
		/// <summary>
		/// These are set only by the constructor, so a pending catch cannot change once queued.
		/// </summary>
		public readonly bool m_goodCatch;
		public readonly string m_anim;
		public readonly float m_startAnimAtTime;

		public PendingCatch(string _animName, float _startTime, bool _success)
		{
			m_anim = _animName;
			m_startAnimAtTime = _startTime;
			m_goodCatch = _success;
		}
	}

}
