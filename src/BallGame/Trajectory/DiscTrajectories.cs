/*
 * Models a disc flight as a horizontal path, either straight or a circular arc, combined with a
 * separate height-over-time curve. DiscHeightFn climbs linearly and, after a pure-climb period,
 * also falls under its own gravity; a time offset lets a follow-on segment continue the same
 * curve. DiscTrajectory stores the curve and applies it to the start state, while NextHeightFn and
 * each ExtendFrom chain a new segment from an existing one's end. Straight segments last until the
 * curve reaches zero height or a cap, and arcs last until their turn angle is swept.
 */
using System;
using System.Linq;
using BallGame;
using UnityEngine;

namespace BallGame
{
	//----------------------
	//DiscHeightFn
	public class DiscHeightFn
	{
		public DiscHeightFn(float _initialHeight, float _climbRate, float _pureClimbTime, float _gravity)
		{
			m_initialHeight = _initialHeight;
			m_climbRate = _climbRate;
			m_pureClimbTime = _pureClimbTime;
			m_gravity = _gravity;
		}

		/// <summary>
		/// Copies the curve and adds to its offset, so offsets accumulate across chained segments
		/// and the copy's local time 0 matches the source's given time.
		/// </summary>
		public DiscHeightFn(DiscHeightFn _other, float _timeOffset)
		{
			m_initialHeight  = _other.m_initialHeight;
			m_climbRate = _other.m_climbRate;
			m_pureClimbTime = _other.m_pureClimbTime;
			m_gravity = _other.m_gravity;

			m_timeOffset = _other.m_timeOffset + _timeOffset;
		}

		readonly float m_timeOffset = 0f;

		readonly float m_initialHeight = 25f;
		readonly float m_climbRate = 25f;
		readonly float m_pureClimbTime = 2f;
		readonly float m_gravity = 981f;

		/// <summary>
		/// Height is the linear climb plus, past the pure-climb time, a fall term measured from
		/// that point. The climb term keeps acting the whole time.
		/// </summary>
		float GetHeight(float _time)
		{
			_time += m_timeOffset;
			float res = m_initialHeight + _time * m_climbRate;
			if (_time > m_pureClimbTime)
			{
				float adjTime = _time - m_pureClimbTime;
				res -= 0.5f * m_gravity * adjTime * adjTime;
			}
			return res;
		}

		/// <summary>
		/// This is the derivative of GetHeight: the climb rate alone before the pure-climb time,
		/// and after it the climb rate minus gravity times the time since.
		/// </summary>
		public float GetVel(float _time)
		{
			_time += m_timeOffset;
			if (_time < m_pureClimbTime)
			{
				return m_climbRate;
			}
			float adjTime = _time - m_pureClimbTime;
			float res = m_climbRate - m_gravity *  adjTime;
			return res;
		}

		/// <summary>
		/// Solves for the landing time measured from the end of the pure climb, where the height is
		/// c. It then adds the pure-climb time and removes the offset, so the result is in the
		/// caller's local time. With a negative a, (-b - det)/(2a) is the positive root. Example:
		/// height 0, rate 10, pure climb 1, gravity 20 give a = -10, b = 10, c = 10, a root of
		/// about 1.618 and a result of about 2.618. Returns 0 when there is no real root.
		/// </summary>
		public float GetDuration()
		{
			//h + rt - 1/2gt^2 = 0
			//so using the quadratic formula t = (-b +/- sqrt(b^2 - 4ac))/2a
			//where
			//a = -0.5*g
			//b = r
			//c = h

			float a = -0.5f * m_gravity;
			float b = m_climbRate;
			float c = m_initialHeight + m_pureClimbTime * m_climbRate;

			float determinant = (float)(b*b - 4 * a *c);

			if (determinant < 0f)
				return 0f;

			float det = (float)Math.Sqrt(determinant);
			float res = (-b -det)/(2f * a);
			res += m_pureClimbTime;
			return res - m_timeOffset;
		}
		/// <summary>
		/// Keeps the horizontal components and replaces y with the curve's height at the given
		/// local time.
		/// </summary>
		public Vector3 ModPos(Vector3 _v, float _time)
		{
			return new Vector3(_v.x, GetHeight(_time), _v.z);
		}

		public Vector3 ModVel(Vector3 _v, float _time)
		{
			return new Vector3(_v.x, GetVel(_time), _v.z);
		}
	}

	//----------------------
	//DiscTrajectory
	public abstract class DiscTrajectory : Trajectory
	{
		/// <summary>
		/// Offsetting by this segment's duration makes the next segment's time 0 continue the curve
		/// exactly where this one ends.
		/// </summary>
		public DiscHeightFn NextHeightFn()
		{
			return new DiscHeightFn(m_heightFn, Duration());
		}
		/// <summary>
		/// The start height and vertical speed come from the curve at time 0, not from the given
		/// vectors.
		/// </summary>
		protected DiscTrajectory(Vector3 _startPos, Vector3 _vel, DiscHeightFn _heightFn)
			: base(_heightFn.ModPos(_startPos, 0f), _heightFn.ModVel(_vel, 0f))
		{
			m_heightFn = _heightFn;
		}
		protected readonly DiscHeightFn m_heightFn;
	}

	//----------------------
	//DiscStraightTrajectory
	public class DiscStraightTrajectory : DiscTrajectory
	{
		private DiscStraightTrajectory(Vector3 _startPos, Vector3 _vel, DiscHeightFn _heightFn)
			: base(_startPos, _vel, _heightFn)
		{
		}

		/// <summary>
		/// Duration is the curve's time to reach zero height, capped by _maxDuration.
		/// </summary>
		public static DiscStraightTrajectory Create(Vector3 _startPos, Vector3 _vel, DiscHeightFn _heightFn, float _maxDuration)
		{
			DiscStraightTrajectory res = new DiscStraightTrajectory(_startPos, _vel, _heightFn);

			float tot = res.m_heightFn.GetDuration();
			res.TruncateTo(Mathf.Min(tot, _maxDuration));
			return res;
		}
		/// <summary>
		/// Continues from the other segment's end state until landing, with no cap.
		/// </summary>
		public static DiscStraightTrajectory ExtendFrom(DiscTrajectory _traj)
		{
			return Create
			(
				 _traj.EndPos()
				,_traj.EndVel()
				,_traj.NextHeightFn()
				,float.MaxValue
			);
		}

		public override bool PureAtTime(float _time, out uint _segmentNum, out Vector3 _pos, out Vector3 _vel)
		{
			_segmentNum = 0;
			if (_time < 0f)
			{
				_vel = StartVel();
				_pos = StartPos();
				return false;
			}
			float usedTime = _time;
			bool finished = true;
			if (_time > Duration())
			{
				finished = false;
			}
			// Horizontal motion is constant-velocity along StartVel, while the height comes from
			// the curve.
			_pos = m_heightFn.ModPos(StartPos() + StartVel() * usedTime, usedTime);
			_vel = m_heightFn.ModVel(StartVel(), usedTime);
			return finished;
		}

		public override void ClosestPointIgnoringHeight(Vector3 _tgt, out Vector3 _pos, out Vector3 _vel, out float _time)
		{
			Vector3 toTgt = _tgt - StartPos();
			Vector3 endDirn = EndPos() - StartPos();

			Vector2 toTgt2D = new Vector2(toTgt.x, toTgt.z);
			Vector2 endDirn2D = new Vector2(endDirn.x, endDirn.z);

			float length = endDirn2D.magnitude;

			_pos = StartPos();
			_vel = StartVel();
			_time = 0f;
			endDirn2D.Normalize();
			// Constant horizontal speed makes the projected fraction equal a fraction of the
			// duration: 0.25 of a 4 s segment gives time 1.
			float proj = Vector2.Dot(endDirn2D, toTgt2D) / length;
			if (proj <= 0f)
			{
				return;
			}
			else if (proj >= 1f)
			{
				_pos = EndPos();
				_time = Duration();
			}
			else
			{
				_time = Duration()* proj;
				uint dummy;
				PureAtTime(_time, out dummy, out _pos, out _vel);
			}

		}
	}

	//----------------------
	//DiscCurvedTrajectory
	public class CurvedTrajectory : DiscTrajectory
	{
		private CurvedTrajectory(Vector3 _startPos, Vector3 _vel, DiscHeightFn _heightFn, float _centreOffset, float _turn)
			: base(_startPos, _vel, _heightFn)
		{
			//CentreOffset indicates direction of turn, -ve is clockwise
			Vector3 velXZ = _vel;
			velXZ.y = 0f;
			// A near-zero horizontal speed is replaced by 0.1 along z, so the centre direction and
			// turn rate stay defined.
			if (velXZ.magnitude < 0.1f)
			{
				velXZ.z = 0.1f;
			}
			m_speed = velXZ.magnitude;

			// A negative offset is made positive and the turn sign is swapped, so m_radius is
			// never negative.
			if (_centreOffset < 0)
			{
				_centreOffset = -_centreOffset;
				_turn = -_turn;
			}
			m_radius = _centreOffset;
			velXZ.Normalize();

			Vector3 centreDirn = Vector3.Cross(Vector3.up, velXZ);
				
			centreDirn.Normalize();
			// A positive turn puts the centre on the Cross(up, velocity) side and gives a positive
			// angular rate of speed over radius. For example, speed 20 and radius 10 give 2
			// radians per second.
			if (_turn > 0)
			{
				centreDirn *= _centreOffset;
				m_turnRate = m_speed / _centreOffset;
			}
			else
			{
				centreDirn *= -_centreOffset;
				m_turnRate = -m_speed / _centreOffset;
			}

			m_centre = _startPos + centreDirn;
			// This is the angle of the start point as seen from the centre, in the same convention
			// PureAtTime uses: x from the sine and z from the cosine.
			m_startAngle = (float)Math.Atan2(-centreDirn.x, -centreDirn.z);
			
		}

		public static CurvedTrajectory Create(Vector3 _startPos, Vector3 _vel, DiscHeightFn _heightFn, float _centreOffset, float _turn)
		{
			CurvedTrajectory res = new CurvedTrajectory(_startPos, _vel, _heightFn, _centreOffset, _turn);
			// Duration is the time needed to sweep _turn radians at the turn rate. At 2 radians
			// per second, a turn of pi lasts about 1.571 s.
			res.TruncateTo(Mathf.Abs(_turn / res.m_turnRate));
			return res;
		}
		/// <summary>
		/// The arguments are passed to Create in its own order: _radius as the centre offset and
		/// _angle as the turn.
		/// </summary>
		public static CurvedTrajectory ExtendFrom(DiscTrajectory _traj, float _angle, float _radius)
		{
			return Create
			(
				 _traj.EndPos()
				,_traj.EndVel()
				,_traj.NextHeightFn()
				,_radius
				,_angle
			);
		}

		public override bool PureAtTime(float _time, out uint _segmentNum, out Vector3 _pos, out Vector3 _vel)
		{
			_segmentNum = 0;
			_vel = StartVel();
			_pos = StartPos();
			if (_time < 0)
			{
				return false;
			}
			float usedTime = _time;
			bool finished = true;
			float angle = m_startAngle;
			if (_time > Duration())
			{
				finished = false;
			}
			angle += m_turnRate * usedTime;

			_pos = m_centre;
			
			_pos.x += m_radius * (float)Math.Sin(angle);
			_pos.z += m_radius * (float)Math.Cos(angle);
			_pos = m_heightFn.ModPos(_pos, usedTime);

			// Velocity is the derivative of the circle position: the speed along the tangent, with
			// its sign following the turn direction.
			float spd = (m_turnRate > 0) ? m_speed : -m_speed;
			_vel.x = spd * (float)Math.Cos(angle);
			_vel.z = -spd * (float)Math.Sin(angle);
			_vel = m_heightFn.ModVel(_vel, usedTime);

			return finished;
		}

		public override void ClosestPointIgnoringHeight(Vector3 _tgt, out Vector3 _pos, out Vector3 _vel, out float _time)
		{

			//http://stackoverflow.com/questions/5992966/intersection-of-a-line-with-a-circle-outside-the-circle

			Vector2 circCentre = new Vector2(m_centre.x, m_centre.z);
			Vector2 tgt = new Vector2(_tgt.x, _tgt.z); 
			Vector2 centrePtTgt = circCentre - tgt;
			
			float distToTgt = centrePtTgt.magnitude;

			// A target on the centre is equally near every point of the circle, so the start is
			// returned.
			if (Math.Abs(distToTgt) < 0.01f)
			{
				_pos = StartPos();
				_vel = StartVel();
				_time = 0f;
			}
			else
			{
	
				centrePtTgt.Normalize();
				Vector2 intersectionPt;
				// Stepping from the target toward the centre by the distance minus the radius
				// lands on the circle point nearest the target.
				Vector2 tPoint =  centrePtTgt * (distToTgt - m_radius);
				intersectionPt = tgt + tPoint ;


				float angleToPt = (float)Math.Atan2(intersectionPt.x - circCentre.x, intersectionPt.y - circCentre.y);

				// The angle from the start is wrapped once in each direction into roughly minus pi
				// to pi before it is compared with the swept turn.
				float atpAngle = (angleToPt - this.m_startAngle);
				if (atpAngle > Math.PI)
				{
					atpAngle -= (float)(2 * Math.PI);
				}
				if (atpAngle < -Math.PI)
				{
					atpAngle += (float)(2 * Math.PI);
				}

				float turn = m_turnRate * Duration() ;

				// Inside the swept arc, time is proportional to angle: 0.5 radian of a 1 radian
				// turn over 2 s gives time 1. Otherwise the nearer end point is returned.
				if ((atpAngle >= 0f && atpAngle <= turn)
				 || (atpAngle <= 0f && atpAngle >= turn))

				{
					float usedFrac = atpAngle/turn ;
					float usedTime = Duration() * usedFrac;
					_time = usedTime;

					uint dummy;
					PureAtTime(_time, out dummy, out _pos, out _vel);
				}
				else
				{
					Vector2 st = new Vector2(StartPos().x, StartPos().z);
					Vector2 et = new Vector2(EndPos().x, EndPos().z);

					if ((st - tgt).magnitude <= (et - tgt).magnitude)
					{
						_time = 0f;
						_pos = StartPos();
						_vel = StartVel();
					}
					else
					{
						_time = Duration();
						_pos = EndPos();
						_vel = EndVel();
					}

				}
			}
		}

		private Vector3 m_centre;
		private float m_turnRate;
		private float m_speed;
		private float m_startAngle;
		private float m_radius;
	}

}
