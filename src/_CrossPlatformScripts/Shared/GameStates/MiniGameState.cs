namespace GameCodeShared
{
    // Only serialised fields will get written to/read from storage (i.e. don't use properties with simple backing stores)
    public class MiniGameHistory
    {
        public uint m_highScore;
        public uint m_numHighScoresWon;

        public uint HighScore { get { return m_highScore; } }
        public uint NumHighScoresWon { get { return m_numHighScoresWon; } }

        public void FinishGame(uint _score)
        {
             // Only a strictly higher score counts, so a tie or a score of 0 never adds a win.
             if(_score > m_highScore)
             {
                m_highScore = _score;
                m_numHighScoresWon++;
             }
        }
    };
}
