using System;
using Utils;
using System.Xml.Serialization;
using System.IO;
using System.Linq;


namespace GameCodeShared
{
    public class SkippingChallengeReward : ChallengeReward
    {
        public SkippingChallengeReward() {}
        public SkippingChallengeReward( uint _skipsNeeded ) { PointsNeeded = _skipsNeeded; }

        [XmlElement("Skipping")]
        public TrickID? RewardTrick { get; set; }
        public uint SkipsNeeded { get { return PointsNeeded; } }

        public override void GiveRewards()
        {
            base.GiveRewards();

            if( RewardTrick!=null )
            {
                if( !GameState.UnlockedTricks.ContainsKey( RewardTrick.Value ) )
                {
                    GameState.UnlockTrick( RewardTrick.Value );
                }
            }
        }

    }

    [Serializable]
    public class BaseSkippingEvent
    {
    }

    [Serializable]
    public class SkipEvent : BaseSkippingEvent
    {
        public SkipEvent() {}
        public SkipEvent( int _num, int _spm ) { m_numSkips=_num; m_atSkipsPerMin=_spm; }

        [XmlAttribute( AttributeName="NumSkips" )]
        public int m_numSkips = 5; // number of skips.
        [XmlAttribute( AttributeName="SkipsPerMin" )]
        public int m_atSkipsPerMin = 30; // Pace in skips/minute
    }

    [Serializable]
    public class SkipBonusEvent : BaseSkippingEvent
    {
        public SkipBonusEvent() {}
        public SkipBonusEvent( int _bonus, int _show ) { m_bonusTime=_bonus; m_showTime=_show; }

        [XmlAttribute( AttributeName="BonusTime" )]
        public int m_bonusTime = 3; // the bonus time in seconds
        [XmlAttribute( AttributeName="ShowTime" )]
        public int m_showTime = 5; // How long to display the Bonus Text.


    }

    [Serializable]
    public class SkippingRopeSetup
    {
        public SkippingRopeSetup() {}
        public SkippingRopeSetup( UnlockableItemID _unlockableID ) { m_unlockableID = _unlockableID; }

        public SkipEvent[] m_events;
        public UnlockableItemID m_unlockableID = UnlockableItemID.Skipping_Basic;
    }

    [Serializable]
    public class SkippingSetup
    {
        public const string c_filePath = "SkippingGame/";

        public SkippingSetup() {}
		public SkippingSetup( ChallengeID _ID ) { m_challengeID = _ID; }
        public SkippingSetup( SkippingRopeSetup _simpleSetup )
        {
            m_challengeTime = 0f;
            m_bronze.PointsNeeded = 0;
            m_silver.PointsNeeded = 0;
            m_gold.PointsNeeded = 0;
            m_unlockableID = _simpleSetup.m_unlockableID;

            m_events = new BaseSkippingEvent[ _simpleSetup.m_events.Length ];
            for( int i=0; i<m_events.Length; ++i )
            {
                m_events[i] = _simpleSetup.m_events[i];
            }
        }

        public ChallengeID m_challengeID;
        public BaseSkippingEvent[] m_events;

        [XmlAttribute( AttributeName="ChallengeTime" )]
        public float m_challengeTime = 30f;
        [XmlAttribute( AttributeName="TripsAllowed" )]
        public bool m_tripsAllowed = true;
        [XmlAttribute( AttributeName="ChallengeRopeID" )]
        public UnlockableItemID m_unlockableID = UnlockableItemID.Skipping_Basic;

        [XmlElement("Name")]
        public String m_name = "Skipping Game Name";
        [XmlElement("Description")]
        public String m_description = "Skipping Game Description";

        [XmlElement("Bronze")]
        public SkippingChallengeReward m_bronze = new SkippingChallengeReward( 15 );
        [XmlElement("SilverReward")]
        public SkippingChallengeReward m_silver = new SkippingChallengeReward( 25 );
        [XmlElement("GoldReward")]
        public SkippingChallengeReward m_gold = new SkippingChallengeReward( 35 );

        public bool IsChallenge() { return m_challengeTime>0f && m_bronze.PointsNeeded!=0; }
        public void PopulateEventsWithExamples()
        {
            m_events = new BaseSkippingEvent[ 6 ];
            m_events[0] = new SkipEvent( 3, 20 );
            m_events[1] = new SkipBonusEvent( 3, 2 );
            m_events[2] = new SkipEvent( 5, 30 );
            m_events[3] = new SkipBonusEvent( 3, 2 );
            m_events[4] = new SkipEvent( 3, 40 );
            m_events[5] = new SkipBonusEvent( 3, 5 );
        }
    }

    public class ChallengeSetupSkippingGame : SkippingSetup, IChallengeSetup
    {
        public ChallengeSetupSkippingGame() : base() {}
		public ChallengeSetupSkippingGame( ChallengeID _id ) : base(_id) {}

        public ChallengeID  ID{ get { return m_challengeID; } }
        public MiniGameID   Game{ get{ return MiniGameID.SkippingGame; } }
        public UnlockableItemID PlayItem{ get{ return UnlockableItemID.Skipping_Basic; } }
        public bool         UseTutorialGUI { get { return false; } }
        [XmlElement("environment")]
        public UnlockableItemID? Environment { get; set; }

        public ChallengeReward BronzeReward { get{ return m_bronze; } }
        public ChallengeReward SilverReward { get{ return m_silver; } }
        public ChallengeReward GoldReward   { get{ return m_gold; } }

        public String Name  { get { return m_name; } }
        public String Description { get { return m_description; } }
        public String ImageName { get { return "GUI_skipping_challenge"; } }
        public String TutorialImage { get { return null; } }
        public String TutorialHelp { get { return null; } }

        public static void RegisterChallengesWithBank()
        {
            // XML serialisation doesn't send DirectoryNotFoundException on iOS devices. (probably release, maybe all)
            // So load all at once from one file instead.
            string path = SkippingSetup.c_filePath+"Challenges.xml";

            Type[] subTypes = {typeof(BaseSkippingEvent), typeof(SkipEvent), typeof(SkipBonusEvent)};
            XmlSerializer xmls = new XmlSerializer( typeof(ChallengeSetupSkippingGame[]), subTypes );
            ChallengeSetupSkippingGame[] setups = null;

            using( Stream stream=TitleContainer.OpenStream( path ) )
            {
                setups = (ChallengeSetupSkippingGame[])xmls.Deserialize( stream );
            }

            // Hardcoded default skipping setup, in case there is no file on the device yet.
            if( setups==null )
            {
                // Set defaults
                setups = new ChallengeSetupSkippingGame[3];
                setups[0] = new ChallengeSetupSkippingGame( ChallengeID.SkippingGame_Easy );
                setups[1] = new ChallengeSetupSkippingGame( ChallengeID.SkippingGame_Medium );
                setups[2] = new ChallengeSetupSkippingGame( ChallengeID.SkippingGame_Hard );

                setups[0].PopulateEventsWithExamples();
                setups[1].PopulateEventsWithExamples();
                setups[2].PopulateEventsWithExamples();
            }

            ChallengeBank bank = ChallengeBank.Get();
            foreach( ChallengeSetupSkippingGame ssd in setups ) 
            {
                bank.RegisterChallenge( ssd.m_challengeID, ssd );
            }



        }
	}
}
