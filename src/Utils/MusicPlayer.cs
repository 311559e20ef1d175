using UnityEngine;
using GameCodeShared;

namespace Utils
{
	// The game's music: the menu track on the menus, an environment's track in the scenes, blended
	// from one to the next. The tracks are the MusicClip resources "Music_Menu" and
	// "Music_<environment>" (e.g. "Music_Environment_Glade").
	public static class MusicPlayer
	{
		private const float c_blendTime = 1.0f;

		private static float s_masterMusicVolume = 1.0f;
		private static AudioSource s_current;
		private static AudioSource s_previous;
		private static string s_currentTrack;
		private static float s_blend = 1.0f;

		public static float MasterMusicVolume
		{
			get { return s_masterMusicVolume; }
			set
			{
				s_masterMusicVolume = value;
				ApplyVolumes();
			}
		}

		// In a challenge, the scene plays the music of the environment the challenge loaded, else the home one.
		public static bool UseActiveEnvironmentMusic { get; set; }

		public static void OnStartMenu()
		{
			Play("Music_Menu");
		}

		public static void OnStartScene()
		{
			UnlockableItemID environment = UseActiveEnvironmentMusic ? GameController.LoadedEnvironment : GameState.HomeEnvironment;
			Play("Music_" + environment);
		}

		public static void OnChangeEnvironment()
		{
			OnStartScene();
		}

		public static void UpdateMusicBlending(float _deltaTime)
		{
			if (s_blend < 1.0f)
			{
				s_blend = Mathf.Min(1.0f, s_blend + _deltaTime / c_blendTime);
				if (s_blend >= 1.0f && s_previous != null)
				{
					s_previous.Stop();
				}
				ApplyVolumes();
			}
		}

		private static void Play(string _track)
		{
			EnsureSources();
			if (s_currentTrack == _track && s_current.isPlaying)
			{
				return;
			}

			AudioClip clip = ResMusicClip.Get(_track);
			if (clip == null)
			{
				return;
			}

			// the playing track fades out while the new one fades in
			AudioSource fading = s_current;
			s_current = s_previous;
			s_previous = fading;
			s_currentTrack = _track;
			s_current.clip = clip;
			s_current.loop = true;
			s_current.Play();
			s_blend = s_previous.isPlaying ? 0.0f : 1.0f;
			ApplyVolumes();
		}

		private static void EnsureSources()
		{
			if (s_current == null || s_previous == null)
			{
				GameObject go = new GameObject("MusicPlayer");
				Object.DontDestroyOnLoad(go);
				s_current = go.AddComponent<AudioSource>();
				s_previous = go.AddComponent<AudioSource>();
			}
		}

		private static void ApplyVolumes()
		{
			if (s_current != null)
			{
				s_current.volume = s_masterMusicVolume * s_blend;
			}
			if (s_previous != null)
			{
				s_previous.volume = s_masterMusicVolume * (1.0f - s_blend);
			}
		}
	}
}
