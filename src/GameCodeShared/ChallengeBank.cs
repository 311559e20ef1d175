using System.Collections.Generic;
using Utils;
using System.Xml.Serialization;

namespace GameCodeShared
{
    public class ChallengeBank
    {
        private static ChallengeBank  s_this;
        private Dictionary<ChallengeID, IChallengeSetup> m_challengeDict = new Dictionary<ChallengeID, IChallengeSetup>();

        public static ChallengeBank Get()
        {
            if( s_this==null )
            {
                s_this = new ChallengeBank();
                ChallengeSetupBallGame.RegisterWithBank( s_this );
                TricksChallengeSetup.RegisterChallengesWithBank();
                ChallengeSetupSkippingGame.RegisterChallengesWithBank();
                ChallengeSetupPhotoCat.RegisterChallengesWithBank();
            }
            return s_this;
        }

        public void RegisterChallenge( ChallengeID _id, IChallengeSetup _setup )
        {
            m_challengeDict[ _id ] = _setup;
        }

        public IChallengeSetup GetChallenge( ChallengeID _id ) { return m_challengeDict[_id]; }
	}
}
