/*
 * Wraps one AnimationState queued on an AnimationQueue owner. Until Start runs, the clip, fade,
 * pose, delegate, speed, enabled flag and time are only held in fields. Start then queues the clip
 * behind the others, swaps in the state Unity returns, applies the pose and delegate, and sets the
 * wrap mode, time and speed. Once started, the properties read and write that live state. Update
 * can hand over to a second clip set by SetMotion once playback passes halfway.
 */
using UnityEngine;

public sealed class QueuedAnimation
{
    private AnimationQueue                      m_gameObject;
    private AnimationState                      m_anim;
    private float                               m_fadeTime;
    /// <summary>
    /// Nullable, so Start only applies the pose parts that were actually given.
    /// </summary>
    private Vector3                ?            m_queuedPos;
    private Quaternion             ?            m_queuedRot;
    private AnimationQueue.AnimQueuedDelegate   m_queuedDelegate;
    /// <summary>
    /// Optional follow-on clip; cleared once Update has tried to switch to it.
    /// </summary>
    private AnimationState                      m_animMoveEnd;
    private Vector3                             m_posMoveEnd;
    private Quaternion                          m_rotMoveEnd;
    private bool                                m_loop;
    /// <summary>
    /// Cached time, which the getter reports before Start and refreshes from the live state
    /// afterwards.
    /// </summary>
    private float                               m_normalizedTime;
    private bool                                m_enabled = true;
    private bool                                m_started;
    /// <summary>
    /// The speed the clip plays at is this value while enabled, otherwise 0.
    /// </summary>
    private float                               m_speed = 1.0f;

    /// <summary>
    /// Leaves the owner null, so state reports Invalid and Start does nothing.
    /// </summary>
    public QueuedAnimation()
    {
        ;
    }

    public QueuedAnimation(AnimationQueue _gameObject, AnimationState _anim, float _fadeTime, bool _loop, 
                           Vector3?_queuedPos, Quaternion?_queuedRot, AnimationQueue.AnimQueuedDelegate _queuedDelegate)
    {
        m_gameObject = _gameObject;
        m_anim = _anim;
        m_fadeTime = _fadeTime;
        m_loop = _loop;
        m_queuedPos = _queuedPos;
        m_queuedRot = _queuedRot;
        m_queuedDelegate = _queuedDelegate;
    }

    public float fadeTime
    {
        get { return m_fadeTime; }
    }

    public void SetMotion(AnimationState _animTo, Vector3 _posTo, Quaternion _rotTo)
    {
        m_animMoveEnd = _animTo;
        m_posMoveEnd = _posTo;
        m_rotMoveEnd = _rotTo;
    }

    public bool isLooping
    {
        get { return m_loop; }
    }

    public QueuedAnimState state
    {
        get { 
            // Invalid with no owner, Pending before Start, and Finished once started with no live
            // state, such as when no clip was given or queuing returned null.
            if (m_gameObject != null)
            {
                if (!m_started)
                    return QueuedAnimState.Pending;

                if (m_anim == null)
                    return QueuedAnimState.Finished;

                return  QueuedAnimState.Playing;
            }

            return QueuedAnimState.Invalid;
        }
    }

    public float length
    {
        get { 
            if (m_anim != null)
                return m_anim.length;

            return 0.0f;
        }
    }

    public bool enabled
    {
        get { return m_enabled; }
        set {
            m_enabled = value;

            // Disabling freezes the clip by setting its speed to 0, so re-enabling resumes at the
            // stored speed.
            if (m_started && m_anim != null)
                m_anim.speed = value ? m_speed : 0.0f;
        }
    }

    public float normalizedTime
    {
        get { 
            if (m_started && m_anim != null)
                m_normalizedTime = m_anim.normalizedTime;

            // Looping wraps, so 2.3 reads as 0.3; otherwise the value is clamped, so 1.4 reads as
            // 1.0.
            if (m_loop)
                return m_normalizedTime % 1.0f;
            else
                return Mathf.Clamp(m_normalizedTime, 0.0f, 1.0f);
        }
        set { 
            m_normalizedTime = value;
            // Start sets time from its own offset, so a value stored here before Start is only
            // reported by the getter until then.
            if (m_started && m_anim != null)
                m_anim.normalizedTime = value;
        }
    }

    public float weight
    {
        get { 
            if (m_started && m_anim != null)
                return m_anim.weight;
            else
                return 0.0f;
        }
    }

    public float speed
    {
        get { return m_speed; }
        set {
            m_speed = value;

            // While disabled, the speed is only stored; the enabled setter applies it later.
            if (m_started && m_anim != null && m_enabled)
                m_anim.speed = value;
        }
    }

    public void Start(float _offset)
    {
        // The m_started guard makes Start a one-shot.
        if (m_gameObject != null && m_started == false)
        {
            m_started = true;

            if (m_anim != null)
            {                
                // With CompleteOthers the clip plays after the queued animations finish; the
                // returned queued state replaces the template state.
                m_anim = m_gameObject.animation.CrossFadeQueued(m_anim.name, m_fadeTime, QueueMode.CompleteOthers);
            }

            // If queuing returned null, the pose, delegate and playback settings are skipped and
            // state becomes Finished.
            if (m_anim != null)
            {
                if (m_queuedRot != null)
                    m_gameObject.transform.rotation = m_queuedRot.Value;
                if (m_queuedPos != null)
                    m_gameObject.transform.position = m_queuedPos.Value;

                if (m_queuedDelegate != null)
                    m_queuedDelegate(m_gameObject);

                // ClampForever holds the last frame, so a non-looping clip stays in the Playing
                // state.
                m_anim.wrapMode = m_loop ? WrapMode.Loop : WrapMode.ClampForever;
                m_anim.time = _offset;
                m_anim.speed = m_enabled ? m_speed : 0.0f;
            }
        }
    }

    public void Update()
    {   
        if (state == QueuedAnimState.Playing && m_animMoveEnd != null) {
            // only switch over in the last half of the animation
            float normTime  = normalizedTime;
            // Captured so the follow-on clip carries on at the same rate.
            float       oldSpeed    = speed;
            if (normTime >= 0.5f) {
                AnimationState newAnim  = m_gameObject.animation.CrossFadeQueued(m_animMoveEnd.name, 0.0f, QueueMode.CompleteOthers);
                if (newAnim != null) {
                    newAnim.wrapMode        = WrapMode.ClampForever;
                    // Continues from the same normalized point plus one frame: normTime 0.6,
                    // deltaTime 0.02 and length 2 give 0.61.
                    newAnim.normalizedTime  = normTime + Time.deltaTime / newAnim.length;
                    newAnim.speed           = oldSpeed;
                    m_gameObject.transform.rotation = m_rotMoveEnd;
                    m_gameObject.transform.position = m_posMoveEnd;
                    m_anim                  = newAnim;
                }
                // Cleared even when queuing failed, so the switch is only tried once.
                m_animMoveEnd       = null;
            }
        }
    }

    public override string ToString()
    {
        string  theName;

        if (m_anim != null)
            theName = "\"" + m_anim.name + "\"";
        else
            theName = "<noanim>";

        // The text shows more fields for pending and playing clips than for finished ones.
        switch (state)
        {
            case QueuedAnimState.Pending:   return "PendingAnim(" + theName + ",fade=" + fadeTime + ",en=" + enabled + ",pt=" + normalizedTime + ",sp=" + speed + ")";
            case QueuedAnimState.Playing:   return "PlayingAnim(" + theName + ",en=" + enabled + ",pt=" + normalizedTime + ",sp=" + speed + ")";
            case QueuedAnimState.Finished:  return "FinishedAnim(" + theName + ")";
            default:                        return "InvalidAnim";
        }
    }
}
