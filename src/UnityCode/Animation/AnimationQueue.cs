using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using GameCodeShared;

// Plays the cat's animations one after another on its Animation component: an animation queued
// starts when the one playing has reached its end (a looping one at the end of its cycle); one
// played now cuts in at once. Positions and rotations queued are applied as the next one starts.
// Also runs the animation sequences and, after the animation, the head look; tells the proxies on the
// cat (ProxyAnimatingComponent: items, camera) of each animation it queues. Enumerates the names of
// the animations it can play.
public class AnimationQueue : MonoBehaviour, IEnumerable<string>
{
	public delegate void AnimQueuedDelegate(AnimationQueue _queue);

	private const float c_defaultFadeTime = 0.3f;

	public AnimSequencePlayer sequences;

	private List<QueuedAnimation> m_pending = new List<QueuedAnimation>();
	private QueuedAnimation m_playing;
	private float m_lastCycleTime;
	private Vector3? m_queuedPos;
	private Quaternion? m_queuedRot;
	private HeadLookController m_headLook;

	public void Awake()
	{
		sequences = new AnimSequencePlayer(this);
		m_headLook = GetComponent<HeadLookController>();
	}

	public IEnumerator<string> GetEnumerator()
	{
		foreach (AnimationState state in animation)
		{
			// Unity's own copies of the states that play queued are not animations of their own
			if (!state.name.EndsWith(" - Queued Clone"))
			{
				yield return state.name;
			}
		}
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}

	public bool ContainsAnim(string _name)
	{
		return animation != null && _name != null && animation[_name] != null;
	}

	public QueuedAnimation PlayAnimNow(string _name)
	{
		return PlayAnimNow(_name, c_defaultFadeTime, false);
	}

	public QueuedAnimation PlayAnimNow(string _name, float _fadeTime)
	{
		return PlayAnimNow(_name, _fadeTime, false);
	}

	public QueuedAnimation PlayAnimNow(string _name, float _fadeTime, bool _loop)
	{
		QueuedAnimation anim = MakeAnim(_name, _fadeTime, _loop);
		if (anim == null)
		{
			return null;
		}

		ClearPendingAnims();
		animation.Stop();
		StartAnim(anim);
		return anim;
	}

	public QueuedAnimation QueueAnim(string _name)
	{
		return QueueAnim(_name, c_defaultFadeTime, false);
	}

	public QueuedAnimation QueueAnim(string _name, float _fadeTime)
	{
		return QueueAnim(_name, _fadeTime, false);
	}

	public QueuedAnimation QueueAnim(string _name, float _fadeTime, bool _loop)
	{
		QueuedAnimation anim = MakeAnim(_name, _fadeTime, _loop);
		if (anim != null)
		{
			m_pending.Add(anim);
		}
		return anim;
	}

	public void QueuePosition(Vector3 _pos)
	{
		m_queuedPos = _pos;
		if (m_playing == null && m_pending.Count == 0)
		{
			ApplyQueuedTransform();
		}
	}

	public void QueueRotation(Quaternion _rot)
	{
		m_queuedRot = _rot;
		if (m_playing == null && m_pending.Count == 0)
		{
			ApplyQueuedTransform();
		}
	}

	public void ClearPendingAnims()
	{
		m_pending.Clear();
	}

	// The playing animation hands over to the motion animation half way through, ending at that pose.
	public void AddMotionToAnim(QueuedAnimation _anim, string _motionAnimName, Vector3 _pos, Quaternion _rot)
	{
		if (_anim != null && ContainsAnim(_motionAnimName))
		{
			_anim.SetMotion(animation[_motionAnimName], _pos, _rot);
		}
	}

	public void Update()
	{
		sequences.Update();

		if (m_pending.Count > 0 && PlayingAnimDone())
		{
			QueuedAnimation next = m_pending[0];
			m_pending.RemoveAt(0);
			if (m_playing != null && m_playing.isLooping)
			{
				animation.Stop();
			}
			StartAnim(next);
		}

		if (m_playing != null)
		{
			m_playing.Update();
		}
	}

	public void LateUpdate()
	{
		if (m_headLook != null)
		{
			m_headLook.Advance(Time.deltaTime);
		}
	}

	private bool PlayingAnimDone()
	{
		if (m_playing == null || m_playing.state != QueuedAnimState.Playing)
		{
			return true;
		}

		float cycleTime = m_playing.normalizedTime;
		bool done = m_playing.isLooping ? cycleTime < m_lastCycleTime : cycleTime >= 1.0f;
		m_lastCycleTime = cycleTime;
		return done;
	}

	private QueuedAnimation MakeAnim(string _name, float _fadeTime, bool _loop)
	{
		if (!ContainsAnim(_name))
		{
			return null;
		}

		QueuedAnimation anim = new QueuedAnimation(this, animation[_name], _fadeTime, _loop, m_queuedPos, m_queuedRot, null);
		m_queuedPos = null;
		m_queuedRot = null;

		// the items and cameras that animate along with the cat follow its animations
		foreach (ProxyAnimatingComponent proxy in GetComponents<ProxyAnimatingComponent>())
		{
			proxy.NewAnimationQueued(_name, anim);
		}
		return anim;
	}

	private void StartAnim(QueuedAnimation _anim)
	{
		m_playing = _anim;
		m_lastCycleTime = 0.0f;
		_anim.Start(0.0f);
	}

	private void ApplyQueuedTransform()
	{
		if (m_queuedPos.HasValue)
		{
			transform.position = m_queuedPos.Value;
		}
		if (m_queuedRot.HasValue)
		{
			transform.rotation = m_queuedRot.Value;
		}
		m_queuedPos = null;
		m_queuedRot = null;
	}
}
