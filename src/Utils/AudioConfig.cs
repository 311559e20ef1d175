/*
 * Accumulates game time through UpdateGameTime and throttles a GUI beep against that clock; the
 * volume properties pass straight through to MusicPlayer and AudioSourceWrapper statics.
 */
namespace Utils
{
	public class AudioConfig
	{
		private static float m_elapsedTime	= 0;
		private static float m_lastBeepTime;

		public static void UpdateGameTime(float _deltaGameTimeInSeconds)
		{
			m_elapsedTime += _deltaGameTimeInSeconds;
		}
		
		public static bool GuiEffectBeepTimer()
		{
			float deltaTime = m_elapsedTime - m_lastBeepTime;
			const float k_beepFrequencyInSeconds = 0.333f;	//beep at roughly 180bpm, about 0.333 secs per beat
			if (deltaTime > k_beepFrequencyInSeconds)
			{
				// Moving the mark to now restarts the interval after each beep; e.g. elapsed 0.5
				// and last 0.1 give 0.4 > 0.333, so it beeps and marks 0.5.
				m_lastBeepTime = m_elapsedTime;
				return true;
			}

			return false;
		}
		
		public static float MusicVolume
		{
			get
			{
				return MusicPlayer.MasterMusicVolume;
			}
			set
			{
				MusicPlayer.MasterMusicVolume = value;
			}
		}

		public static float EffectVolume
		{
			get
			{
				return AudioSourceWrapper.GlobalEffectVolume;
			}
			set
			{
				AudioSourceWrapper.GlobalEffectVolume = value;
			}
		}

		public static void SetMusicAndEffectVolume(float _musicVolume, float _effectVolume)
		{
			MusicVolume = _musicVolume;
			EffectVolume = _effectVolume;
		}
	}
}
