/*
 * Chains sub-trajectories end to end into one path, queried by a single time measured from the
 * first segment's start. Create sums the segment durations and truncates to the smaller of that
 * sum and a time cap, which also drops any segments past the cap from the stored list. Time
 * queries walk the list subtracting each duration, so each segment is evaluated in its own local
 * time. The three disc timing values are only stored and returned.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using BallGame;

namespace BallGame
{
	public class CompositeTrajectory : Trajectory
	{
		public float RiseTime()
		{
			return m_discRiseTime;
		}
		public float RollStart()
		{
			return m_discRollStart;
		}
		public float RollEnd()
		{
			return m_discRollEnd;
		}

		/// <summary>
		/// The list must be non-empty, because its first segment supplies the start state. The list
		/// object itself is kept, and later truncation trims it in place.
		/// </summary>
		private CompositeTrajectory(LinkedList<Trajectory> _trajectories
			, float _riseTime, float _rollStart, float _rollEnd)
			: base(_trajectories.First.Value.StartPos()
				, _trajectories.First.Value.StartVel())
		{
			m_discRiseTime = _riseTime;
			m_discRollStart = _rollStart;
			m_discRollEnd = _rollEnd;
			m_trajectories = _trajectories;
		}

		public static CompositeTrajectory Create(LinkedList<Trajectory> _trajectories, float _maxTime
			, float _riseTime, float _rollStart, float _rollEnd)
		{
			CompositeTrajectory res = new CompositeTrajectory(_trajectories
				, _riseTime, _rollStart, _rollEnd);
			float tot = 0f;
			foreach(var it in res.m_trajectories)
			{
				tot += it.Duration();
			}
			res.TruncateTo(Math.Min(tot, _maxTime));
			return res;
		}
		public static CompositeTrajectory Create(LinkedList<Trajectory> _trajectories, float _maxTime)
		{
			return Create(_trajectories, _maxTime, 0f, 0f, 0f);
		}

		/// <summary>
		/// Base truncation runs first, so it evaluates the end state over the full list. Then every
		/// segment after the one containing the cut is removed: durations 2, 3 and 4 cut at 4 keep
		/// the first two. A cut at or past the total removes nothing.
		/// </summary>
		internal override void TruncateTo(float _time)
		{
			base.TruncateTo(_time);

			float d = 0f;
			for(var it = m_trajectories.First; it != null; it = it.Next)
			{
				d += it.Value.Duration();
				if (d > _time)
				{
					while(m_trajectories.Last != it)
					{
						m_trajectories.RemoveLast();
					}
					break;
				}
			}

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
			float originalTime = _time;
			// Example: with durations 2 and 3 at time 3.5, the first segment is skipped leaving
			// 1.5, the segment number becomes 1, and the second is evaluated at 1.5. Times past
			// every segment fall through to the last segment's end state.
			foreach(var it in m_trajectories)
			{
				if (_time < it.Duration())
				{
					uint subSeg = 0;
					bool res = it.PureAtTime(_time, out subSeg, out _pos, out _vel);

					return res;
				}
				_time -= it.Duration();
				++_segmentNum;
			}
			_pos = m_trajectories.Last.Value.EndPos();
			_vel = m_trajectories.Last.Value.EndVel();
			return false;
		}
		public override void ClosestPointIgnoringHeight(Vector3 _tgt, out Vector3 _pos, out Vector3 _vel, out float _time)
		{
			_pos = StartPos();
			_vel = StartVel();
			_time = 0f;
			float bestDistSqd = float.MaxValue;
			Vector3 cPos, cVel;
			float cTime;
			float prevDur = 0f;
			// Keeps the segment whose closest ground point lies nearest the target, stopping at
			// the first segment that is no nearer. The returned time adds the durations of all
			// earlier segments.
			foreach (var it in m_trajectories)
			{
				it.ClosestPointIgnoringHeight(_tgt, out cPos, out cVel, out cTime);
				Vector2 dV = 
					new Vector2(_tgt.x - cPos.x, _tgt.z - cPos.z);
				float distSqd = dV.magnitude;
				if (distSqd < bestDistSqd)
				{
					bestDistSqd = distSqd;
					_pos = cPos;
					_vel = cVel;
					_time = cTime + prevDur;
				}
				else
				{
					break;
				}
				prevDur += it.Duration();
			}
		}

		LinkedList<Trajectory> m_trajectories;

		private readonly float m_discRiseTime; //time to hold for
		private readonly float m_discRollStart; //when to roll
		private readonly float m_discRollEnd; //when to stop rising

	}
}
