using System;

namespace GameCodeShared {

	// Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class ChallengeHistory
	{
        /// <summary>
        /// FinishGame ranks members by value, so reordering them changes which medal counts as
        /// best.
        /// </summary>
        public enum Medal
		{
			None,
			Bronze,
			Silver,
			Gold,
			Completed
		};

        public uint m_highScore;
        public Medal m_medal = Medal.None;
		public ItemPlayHistory m_history = new ItemPlayHistory();

        public uint HighScore { get { return m_highScore; } }
        public Medal BestMedal { get { return m_medal; } }
		public ItemPlayHistory History { get { return m_history; } }
        
        public void FinishGame(uint _score, Medal _medal)
        {
            // Medal and score each keep their own best. Bronze on 23 then Silver on 9 leaves
            // Silver and 23.
            m_medal = (Medal)Math.Max((uint)m_medal, (uint)_medal);
            m_highScore = Math.Max(m_highScore, _score);
        }
    };

}
