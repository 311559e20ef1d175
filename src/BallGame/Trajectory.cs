/*
 * Defines the shared base for timed motion paths: the start state is fixed at construction, while
 * the end state and duration are fixed by TruncateTo. Subclasses supply PureAtTime and
 * ClosestPointIgnoringHeight. Duration starts at float.MaxValue, and the base TruncateTo can only
 * shorten it. A static Gravity is shared by every path.
 */
using UnityEngine;
using BallGame;

namespace BallGame
{
	public abstract class Trajectory
	{
		public static float Gravity
		{
			get; 
			private set;
		} 
		internal static void SetDefaultGravity(float _g)
		{
			Gravity = _g;
		}

		private Vector3 m_startPos;
		private Vector3 m_endPos;
		private Vector3 m_startVel;
		private Vector3 m_endVel;
		private Vector3 m_adjustment;
		private float m_duration;
		public Vector3 StartPos() {return m_startPos;}
		public Vector3 EndPos() {return m_endPos;}
		public Vector3 StartVel() {return m_startVel;}
		public Vector3 EndVel() {return m_endVel;}
		public float Duration() {return m_duration;}

		internal Vector3 Adjustment
		{
			get {return m_adjustment;}
			set {m_adjustment = value;}
		}

		/// <summary>
		/// Adds Adjustment in proportion to the elapsed fraction of the duration, so half the
		/// duration adds half of Adjustment. The Duration check avoids dividing by zero.
		/// </summary>
		public bool AtTimeAdjusted(float _time, out uint _segment, out Vector3 _pos, out Vector3 _vel)
		{
			bool res = PureAtTime(_time, out _segment, out _pos, out _vel);
			if (Duration() > 0f)
			{
				_pos += Adjustment * (_time / Duration());
			}
			return res;
		}

		public abstract void ClosestPointIgnoringHeight(Vector3 _tgt
			, out Vector3 _pos, out Vector3 _vel, out float _time);
		
		public abstract bool PureAtTime(float _time, out uint _segment, out Vector3 _pos, out Vector3 _vel);


		protected Trajectory(Vector3 _pos, Vector3 _vel)
		{
			m_endPos = _pos;
			m_startPos = _pos;
			m_startVel = _vel;
			m_duration = float.MaxValue;
		}

		public virtual void DebugRender()
		{
		}
		public virtual void DebugRender(Color _colour, float _life)
		{
		}

		/// <summary>
		/// PureAtTime runs while m_duration still holds the old, longer value, so subclasses that
		/// clamp to Duration evaluate the true point. Times at or beyond the current duration are
		/// ignored.
		/// </summary>
		internal virtual void TruncateTo(float _time)
		{
			if (_time < m_duration)
			{
				uint s;
				Vector3 pos, vel;
				PureAtTime(_time, out s, out pos, out vel);
				m_endVel = vel;
				m_endPos = pos;
				m_duration = _time;
			}
		}
	};
}
