// Stand-in for Unity's audio (Unity itself is not part of this project): nothing sounds, but a
// source plays for its clip's length, so isPlaying reads as in Unity.
namespace UnityEngine
{
    public enum AudioRolloffMode { Logarithmic, Linear, Custom }

    public class AudioSource : Behaviour
    {
        bool m_playing, m_paused;
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public float pitch { get; set; } = 1f;
        public bool mute { get; set; }
        public bool loop { get; set; }
        public bool playOnAwake { get; set; } = true;
        public AudioRolloffMode rolloffMode { get; set; }
        public float dopplerLevel { get; set; } = 1f;
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public float time { get; set; }
        public bool isPlaying { get { return m_playing && !m_paused; } }
        /// <summary>The last clip started on this source, for the host's log.</summary>
        public AudioClip lastClip { get; private set; }

        public void Play()
        {
            if (clip == null) return;
            if (m_paused && m_playing) { m_paused = false; return; }
            m_playing = true; m_paused = false; time = 0; lastClip = clip;
        }
        public void Stop() { m_playing = false; m_paused = false; time = 0; }
        public void Pause() { m_paused = true; }
        public void PlayOneShot(AudioClip c) { lastClip = c; }
        /// <summary>
        /// volumeScale is ignored here; in Unity it scales the one-shot's volume.
        /// </summary>
        public void PlayOneShot(AudioClip c, float volumeScale) { lastClip = c; }

        internal void Advance(float dt)
        {
            if (!isPlaying || clip == null) return;
            time += dt * pitch;
            if (time >= clip.length)
            {
                if (loop) time %= clip.length > 0 ? clip.length : 1f;
                else Stop();
            }
        }
    }
}
