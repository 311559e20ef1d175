using System.Collections.Generic;
using Utils;

namespace GameCodeShared
{
    public class MiniGameSetup
    {
        public static Queue<GameResult> GameResults = new Queue<GameResult>();

        private static IChallengeSetup m_challenge;

        public static UnlockableItemID PlayItem { get; set; }
        public static IChallengeSetup Challenge
        {
            get { return m_challenge; }
            set
            {
                m_challenge =value;
                MusicPlayer.UseActiveEnvironmentMusic = ( value != null && !value.UseTutorialGUI );
            }
        }

        public struct GameResult
        {
            public bool m_wasChallenge;
            public uint m_playedness;
        }
    }
}
