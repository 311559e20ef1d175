/*
 * Models a path that slows to a stop under a constant deceleration of m_linearDrag opposite the
 * start velocity. Create truncates the path at the stopping time and records the start-to-end
 * distance. PureAtTime and ClosestPointIgnoringHeight use the constant-deceleration formulas,
 * clamped to the duration.
 */
using UnityEngine;
using BallGame;
using System;

namespace BallGame
{
	public class FlatTrajectory : Trajectory
	{
		private const float m_linearDrag = 1f;
		private readonly Vector3 m_drag;
		private float m_range ;
		private readonly float m_startSpeed;

		private FlatTrajectory(Vector3 _startPos, Vector3 _vel)
		 : base(_startPos, _vel)
		{
			// The deceleration vector has magnitude m_linearDrag and points opposite the velocity:
			// speed 4 stops after 4 s, having moved 8. At zero speed, m_drag stays the zero
			// vector.
			m_startSpeed = StartVel().magnitude;
			float timeTilZero = 0f;
			if (m_startSpeed > 0f)
			{
				timeTilZero = m_startSpeed / m_linearDrag;
				m_drag = -(StartVel() / timeTilZero);
			}
		}

		public static FlatTrajectory Create(Vector3 _startPos, Vector3 _vel)
		{
			FlatTrajectory res = new FlatTrajectory(_startPos, _vel);
			float timeTilZero = res.m_startSpeed / m_linearDrag;
			res.TruncateTo(timeTilZero);
			res.m_range = (res.EndPos() - res.StartPos()).magnitude;
			return res;
		}

		public override bool PureAtTime(float _time, out uint _segmentNum, out Vector3 _pos, out Vector3 _vel)
		{
			_segmentNum = 0;
			if (_time < 0f)
			{
				_pos = StartPos();
				_vel = StartVel();
				return false;
			}
			float usedTime = _time;
			bool finished = true;
			if (_time > Duration())
			{
				usedTime = Duration();
				finished = false;
			}
			Vector3 delta = StartVel() * usedTime;
			delta += 0.5f * m_drag * usedTime * usedTime;
			_pos = delta + StartPos();
			_vel = StartVel();
			_vel += m_drag * usedTime;
			return finished;
		}
		public override void ClosestPointIgnoringHeight(Vector3 _tgt, out Vector3 _pos, out Vector3 _vel, out float _time)
		{
			Vector3 toTgt = _tgt - StartPos();
			Vector3 endDirn = EndPos() - StartPos();


			Vector2 toTgt2D = new Vector2(toTgt.x, toTgt.z);
			Vector2 endDirn2D = new Vector2(endDirn.x, endDirn.z);

			float length = endDirn2D.magnitude;
			endDirn2D.Normalize();
			float proj = Vector2.Dot(endDirn2D, toTgt2D) / length;
			if (proj <= 0f)
			{
				_pos = StartPos();
				_vel = StartVel();
				_time = 0f;
			}
			else if (proj >= 1f)
			{
				_pos = EndPos();
				_vel = StartVel();
				_vel = _vel + m_drag * Duration();
				_time = Duration();
			}
			else
			{
				// Here distance is not proportional to time, so the point is placed by distance
				// and the time is then solved from it.
				Vector3 length3d = endDirn * proj;
				_pos = StartPos() + length3d;
				float d = length3d.magnitude;
				//x = vt+1/2 at^2
				float a = -0.5f ;
				float b = m_startSpeed;
				float c = -d;
				float determinant = b * b - 4f * a * c;
				float time = (-b + (float)Math.Sqrt(determinant)) / (2f * a);
				_time = time;
				_vel = StartVel() + m_drag * _time;
			}

		}
	}
}
