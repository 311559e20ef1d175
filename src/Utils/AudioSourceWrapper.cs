/*
 * Scales each sound effect by one global effect volume and a mute flag shared by all callers.
 * SetVolume records a source's own volume, so later Play calls can apply the global volume to it
 * again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Utils
{
	// Plays the game's sound effects on AudioSources at the global effect volume; muting silences them all.
	public static class AudioSourceWrapper
	{
		private static float s_globalEffectVolume = 1.0f;
		private static bool s_muted;
		/// <summary>
		/// A source's own volume, kept by SetVolume; GetVolume reports 1.0 for any source never
		/// set.
		/// </summary>
		private static Dictionary<AudioSource, float> s_volumes = new Dictionary<AudioSource, float>();

		public static float GlobalEffectVolume
		{
			get { return s_globalEffectVolume; }
			// A new value reaches a source only at its next Play or SetVolume call.
			set { s_globalEffectVolume = value; }
		}

		public static void Mute(bool _mute)
		{
			s_muted = _mute;
		}

		public static void PlayOneShot(AudioSource _source, AudioClip _clip)
		{
			PlayOneShot(_source, _clip, 1.0f);
		}

		public static void PlayOneShot(AudioSource _source, AudioClip _clip, float _volume)
		{
			// While muted, a one-shot is skipped entirely, whereas Play and Resume start the
			// source with mute set.
			if (_source != null && _clip != null && !s_muted)
			{
				_source.PlayOneShot(_clip, _volume * s_globalEffectVolume);
			}
		}

		public static void Play(AudioSource _source)
		{
			if (_source != null)
			{
				// Example: an own volume of 0.5 with a global volume of 0.8 gives 0.4.
				_source.volume = GetVolume(_source) * s_globalEffectVolume;
				_source.mute = s_muted;
				_source.Play();
			}
		}

		public static void Stop(AudioSource _source)
		{
			if (_source != null)
			{
				_source.Stop();
			}
		}

		public static void Pause(AudioSource _source)
		{
			if (_source != null)
			{
				_source.Pause();
			}
		}

		public static void Resume(AudioSource _source)
		{
			if (_source != null)
			{
				_source.mute = s_muted;
				_source.Play();
			}
		}

		// The source's own volume, before the global effect volume.
		public static void SetVolume(AudioSource _source, float _volume)
		{
			if (_source != null)
			{
				s_volumes[_source] = _volume;
				_source.volume = _volume * s_globalEffectVolume;
			}
		}

		public static float GetVolume(AudioSource _source)
		{
			float volume;
			return (_source != null && s_volumes.TryGetValue(_source, out volume)) ? volume : 1.0f;
		}
	}
}
