// Stand-in for Unity's legacy Animation component (Unity itself is not part of this project).
// No bones move; states keep real time, weights fade, queued states wait for the others to
// complete, and a queued clone that has stopped is destroyed, so it compares equal to null.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Each call to Advance drives the states: it first starts the earliest pending queued clone
    /// once every other state on its layer is pending or complete, then moves each running state's
    /// time by dt times speed and its weight toward its target by at most dt divided by its fade. A
    /// state stops when its weight fades to zero or when a Once or Default clip passes its length;
    /// for example, with a 0.5 fade and a dt of 0.1, the weight moves 0.2 per step.
    /// </summary>
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }
    public enum QueueMode { CompleteOthers = 0, PlayNow = 2 }
    public enum PlayMode { StopSameLayer = 0, StopAll = 4 }
    public enum AnimationBlendMode { Blend = 0, Additive = 1 }

    public class AnimationClip : Object
    {
        public float length { get; set; } = 1f;
        public WrapMode wrapMode { get; set; }
        public AnimationClip() { }
        public AnimationClip(string name, float length) { this.name = name; this.length = length; }
    }

    public sealed class AnimationState : Object
    {
        internal Animation m_owner;
        internal bool m_pending, m_clone;
        internal QueueMode m_queueMode;
        internal float m_targetWeight, m_fade;

        public AnimationClip clip { get; internal set; }
        public bool enabled { get; set; }
        public float time { get; set; }
        public float speed { get; set; } = 1f;
        public float weight { get; set; }
        public int layer { get; set; }
        public WrapMode wrapMode { get; set; }
        public AnimationBlendMode blendMode { get; set; }
        public float length { get { return clip != null ? clip.length : 0f; } }
        public float normalizedTime
        {
            get { return length > 0 ? time / length : 0f; }
            set { time = value * length; }
        }

        internal bool Complete
        {
            get { return !enabled || (wrapMode != WrapMode.Loop && wrapMode != WrapMode.PingPong && time >= length); }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        readonly List<AnimationState> m_states = new List<AnimationState>();

        public AnimationClip clip { get; set; }
        public WrapMode wrapMode { get; set; }
        public bool playAutomatically { get; set; } = true;

        public AnimationState this[string name]
        {
            get { return m_states.FirstOrDefault(s => s && s.name == name && !s.m_clone); }
        }
        public IEnumerator GetEnumerator() { return m_states.Where(s => s).ToArray().GetEnumerator(); }
        public int GetClipCount() { return m_states.Count(s => !s.m_clone); }

        public void AddClip(AnimationClip c, string name)
        {
            RemoveClip(name);
            m_states.Add(new AnimationState { name = name, clip = c, m_owner = this, wrapMode = c.wrapMode });
            if (clip == null) clip = c;
        }
        public void RemoveClip(string name) { m_states.RemoveAll(s => s.name == name && !s.m_clone); }
        public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s != null ? s.clip : null; }

        public bool isPlaying { get { return m_states.Any(s => s && s.enabled); } }
        public bool IsPlaying(string name) { return m_states.Any(s => s && s.enabled && (s.name == name || s.name == name + " - Queued Clone")); }

        public bool Play() { return clip != null && Play(clip.name); }
        public bool Play(string name) { return Play(name, PlayMode.StopSameLayer); }
        public bool Play(string name, PlayMode mode)
        {
            AnimationState s = this[name];
            if (s == null) return false;
            foreach (AnimationState o in m_states.ToArray()) if (o != s && o && (mode == PlayMode.StopAll || o.layer == s.layer)) StopState(o);
            Begin(s, 0f);
            return true;
        }

        public void Stop() { foreach (AnimationState s in m_states.ToArray()) StopState(s); }
        public void Stop(string name) { foreach (AnimationState s in m_states.ToArray()) if (s.name == name) StopState(s); }

        public void CrossFade(string name) { CrossFade(name, 0.3f); }
        public void CrossFade(string name, float fade)
        {
            AnimationState s = this[name];
            if (s == null) return;
            FadeOthers(s, fade);
            Begin(s, fade);
        }
        public void Blend(string name) { Blend(name, 1f, 0.3f); }
        public void Blend(string name, float targetWeight) { Blend(name, targetWeight, 0.3f); }
        public void Blend(string name, float targetWeight, float fade)
        {
            AnimationState s = this[name];
            if (s == null) return;
            if (!s.enabled) { s.enabled = true; s.time = 0; }
            s.m_targetWeight = targetWeight;
            s.m_fade = fade;
        }

        public AnimationState CrossFadeQueued(string name) { return CrossFadeQueued(name, 0.3f, QueueMode.CompleteOthers); }
        public AnimationState CrossFadeQueued(string name, float fade) { return CrossFadeQueued(name, fade, QueueMode.CompleteOthers); }
        public AnimationState CrossFadeQueued(string name, float fade, QueueMode mode)
        {
            AnimationState src = this[name];
            if (src == null) return null;
            AnimationState q = new AnimationState
            {
                name = name + " - Queued Clone", clip = src.clip, m_owner = this, m_clone = true, m_pending = true,
                m_queueMode = mode, m_fade = fade, wrapMode = src.wrapMode, speed = src.speed, layer = src.layer,
            };
            m_states.Add(q);
            if (mode == QueueMode.PlayNow) StartQueued(q);
            return q;
        }
        public AnimationState PlayQueued(string name) { return CrossFadeQueued(name, 0f, QueueMode.CompleteOthers); }
        public AnimationState PlayQueued(string name, QueueMode mode) { return CrossFadeQueued(name, 0f, mode); }

        /// <summary>
        /// Sample does nothing in this stub, unlike Unity, which applies the current state of the
        /// enabled animations to the object at once.
        /// </summary>
        public void Sample() { }

        void Begin(AnimationState s, float fade)
        {
            s.enabled = true;
            s.time = 0;
            s.m_targetWeight = 1f;
            s.m_fade = fade;
            if (fade <= 0) s.weight = 1f;
        }

        void FadeOthers(AnimationState keep, float fade)
        {
            foreach (AnimationState o in m_states.ToArray())
                if (o != keep && o && o.enabled && !o.m_pending && o.layer == keep.layer)
                {
                    o.m_targetWeight = 0f;
                    o.m_fade = fade;
                    if (fade <= 0) StopState(o);
                }
        }

        void StartQueued(AnimationState q)
        {
            q.m_pending = false;
            FadeOthers(q, q.m_fade);
            Begin(q, q.m_fade);
        }

        void StopState(AnimationState s)
        {
            s.enabled = false;
            s.weight = 0;
            s.time = 0;
            s.m_pending = false;
            if (s.m_clone)
            {
                s.m_destroyed = true;
                m_states.Remove(s);
            }
        }

        internal void Advance(float dt)
        {
            AnimationState next = m_states.FirstOrDefault(s => s.m_pending);
            if (next != null && m_states.All(s => s == next || s.m_pending || s.layer != next.layer || s.Complete))
                StartQueued(next);

            foreach (AnimationState s in m_states.ToArray())
            {
                if (!s.enabled || s.m_pending) continue;
                s.time += dt * s.speed;
                if (s.m_fade <= 0) s.weight = s.m_targetWeight;
                else s.weight += Mathf.Clamp(s.m_targetWeight - s.weight, -dt / s.m_fade, dt / s.m_fade);
                if (s.m_targetWeight == 0f && s.weight <= 0f) StopState(s);
                else if ((s.wrapMode == WrapMode.Default || s.wrapMode == WrapMode.Once) && s.time >= s.length) StopState(s);
            }
        }
    }
}
