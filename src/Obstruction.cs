/*
 * Keeps a static registry of spherical obstructions: each is added when its component awakes and
 * removed when it is destroyed. It answers point-inside and segment-hit queries against all of
 * them. FindIntersection passes one shared remaining length through every obstruction, so the
 * reported point is the nearest entry along the segment.
 */
using UnityEngine;
using System.Collections.Generic;

public class ThrowingGameObstruction : MonoBehaviour
{
	static List<ThrowingGameObstruction> s_allObstructions = new List<ThrowingGameObstruction>();
	float m_radiusSqd;
	public float m_diameter = 100f;

	public void Awake()
	{
		// The squared radius is cached once here, so later changes to m_diameter do not affect
		// queries.
		float r = m_diameter * 0.5f;
		m_radiusSqd = (r * r);

		s_allObstructions.Add(this);
	}

	public void OnDestroy()
	{
		s_allObstructions.Remove(this);
	}

	public static bool IsPointInside(Vector3 _pos)
	{
		foreach(var it in s_allObstructions)
		{
			Vector3 dV = (it.transform.position - _pos);
			if (dV.sqrMagnitude < it.m_radiusSqd)
			{
				return true;
			}
		}
		return false;
	}

	public static bool FindIntersection(Vector3 _start, Vector3 _end, ref Vector3 _point)
	{
		Vector3 dV = (_end - _start);
		float length = dV.magnitude;

		// A segment shorter than 0.01 is tested as a single point.
		if (length < 0.01f)
		{
			if (IsPointInside(_start))
			{
				_point = _start;
				return true;
			}
			return false;
		}

		float closest = length;
		bool intersects = false;
		Vector3 dirn = dV.normalized;

		foreach (var it in s_allObstructions)
		{
			intersects |= it.Intersects(_start, dirn, ref length, ref _point);
		}
		return intersects;
	}

	/// <summary>
	/// Uses a ray-sphere test: d is the distance along the ray to the point nearest the centre, and
	/// cc is half the chord, so entry is at d - cc. A centre 10 ahead on the ray with radius 3 is
	/// entered at 7. A start inside sets the length to 0, so no later hit can replace it.
	/// </summary>
	bool Intersects(Vector3 _start, Vector3 _dirn, ref float _length, ref Vector3 _point)
	{
		Vector3 dV = (transform.position - _start);
		if (dV.sqrMagnitude < m_radiusSqd)
		{
			_length = 0f;
			_point = _start;
			return true;
		}

		float d = Vector3.Dot(dV, _dirn);
		Vector3 pc = _start + d * _dirn;

		float distCentreSqd = (pc - transform.position).sqrMagnitude;
		float ccSquared = (m_radiusSqd - distCentreSqd);
		if (ccSquared > 0)
		{
			float cc = Mathf.Sqrt(ccSquared);
			if (d - cc >= 0f && d - cc < _length)
			{
				_length = d - cc;
				_point = _start + _length * _dirn;
				return true;
			}
		}
		return false;
	}
}
