/*
 * Models a thrown object under constant gravity, from a start point until its height reaches zero.
 * Create builds the path, and Init works out the landing time and truncates the base path there.
 * After that, PureAtTime and ClosestPointIgnoringHeight evaluate the closed-form motion.
 */
using UnityEngine;
using BallGame;
using System;

namespace BallGame
{
	public class BallisticTrajectory : Trajectory
	{
		private BallisticTrajectory(Vector3 _startPos, Vector3 _vel)
			: base(_startPos, _vel)
		{
		}
		/// <summary>
		/// Landing time is the rise time to the peak plus the fall time from the peak height. For
		/// example, with Gravity 10, start height 0 and upward speed 10, the peak comes after 1 s
		/// at height 5 and the fall takes 1 s, so the duration is 2. A path whose highest point is
		/// at or below zero gets duration 0.
		/// </summary>
		private void Init()
		{
			float currentHeight = StartPos().y;
			float hatTime = 0f;
			if (StartVel().y > 0f)
			{
				float timeToPeak = StartVel().y / Gravity; //at t2 = 0: v2 = u2 + at2
				currentHeight += StartVel().y * timeToPeak + 0.5f * -Gravity * timeToPeak * timeToPeak; //s = ut + 0.5 at^2
				hatTime = timeToPeak;
			}
			if (currentHeight > 0f)
			{
				// Only a downward start speed feeds the fall formula, because a rising path is
				// measured from its peak, where vertical speed is zero.
				float downVel = Math.Min(StartVel().y, 0f);
				float fallTime = (downVel + (float)Math.Sqrt(downVel * downVel + 2f * Gravity * currentHeight)) / Gravity;
				hatTime += fallTime;
				TruncateTo(hatTime);
			}
			else
			{
				TruncateTo(0f);
			}

			Vector3 delta = StartPos() - EndPos();
			delta.y = 0f;

		}


		public static BallisticTrajectory Create(Vector3 _startPos, Vector3 _vel)
		{
			BallisticTrajectory res = new BallisticTrajectory(_startPos, _vel);
			res.Init();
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
			delta.y -= 0.5f * Gravity * usedTime * usedTime;
			_pos = delta + StartPos();
			_vel = StartVel();
			_vel.y -= Gravity * usedTime;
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
			// Horizontal velocity is constant, so the target's projected fraction of the
			// start-to-end ground distance maps directly to the same fraction of the duration.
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
				_vel.y -= Gravity * Duration();
				_time = Duration();
			}
			else
			{
				_time = Duration() * proj;
				uint dummy;
				PureAtTime(_time, out dummy, out _pos, out _vel);
			}

		}
	}
}
