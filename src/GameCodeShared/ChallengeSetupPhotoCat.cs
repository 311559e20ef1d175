using System;
using System.Xml.Serialization;

namespace GameCodeShared
{
    public class ChallengeSetupPhotoCat : IChallengeSetup    {        public ChallengeSetupPhotoCat( )        {        }
        public ChallengeID  ID{ get; private set; }
        public MiniGameID   Game{ get{ return MiniGameID.PhotoCat; } }
        public UnlockableItemID PlayItem{ get{ return UnlockableItemID.Camera; } }
        public bool         UseTutorialGUI { get; private set; }
        public UnlockableItemID? Environment { get{ return null; } }

        public ChallengeReward BronzeReward { get; private set; }
        public ChallengeReward SilverReward { get; private set; }
        public ChallengeReward GoldReward   { get; private set; }

        public String Name  { get; private set; }
        public String Description { get; private set; }
        public String ImageName { get; private set; }
        public String TutorialImage { get; private set; }
        public String TutorialHelp { get; private set; }

        public static ChallengeSetupPhotoCat CreateTutorial( ChallengeID _id )
        {
            return new ChallengeSetupPhotoCat(){ ID = _id, UseTutorialGUI = true, 
                Name = "GUI_"+_id+"_Name", Description = "GUI_"+_id+"_Desc", ImageName ="GUI_photocat_challenge",
                TutorialImage = "GUI_"+_id+"_TutImage", TutorialHelp = "GUI_"+_id+"_TutHelp"};
        }

        public static ChallengeSetupPhotoCat CreateChallenge( ChallengeID _id )
        {
            return new ChallengeSetupPhotoCat(){ ID = _id, UseTutorialGUI = false, 
                Name = "GUI_"+_id+"_Name", Description = "GUI_"+_id+"_Desc", ImageName ="GUI_photocat_challenge"};
        }

        public static void RegisterChallengesWithBank()
        {
            ChallengeSetupPhotoCat tut = ChallengeSetupPhotoCat.CreateTutorial( ChallengeID.PhotoCat_Home );
            tut.GoldReward = new ChallengeReward{ PointsNeeded=1, RewardGold=100 };
            ChallengeBank.Get().RegisterChallenge( tut.ID, tut );

            ChallengeSetupPhotoCat neigh = ChallengeSetupPhotoCat.CreateChallenge( ChallengeID.PhotoCat_Neighbourhood );
            neigh.BronzeReward = new ChallengeReward{ PointsNeeded=100, RewardGold=50, ScoreType = ChallengeScoreType.ShortDistanceUnits };
            neigh.SilverReward = new ChallengeReward{ PointsNeeded=200, RewardGold=100, ScoreType = ChallengeScoreType.ShortDistanceUnits };
            neigh.GoldReward   = new ChallengeReward{ PointsNeeded=300, RewardGold=200, ScoreType = ChallengeScoreType.ShortDistanceUnits };
            ChallengeBank.Get().RegisterChallenge( neigh.ID, neigh );

            ChallengeSetupPhotoCat marathon = ChallengeSetupPhotoCat.CreateChallenge( ChallengeID.PhotoCat_Marathon );
            marathon.BronzeReward = new ChallengeReward{ PointsNeeded=10000, RewardGold=50, ScoreType = ChallengeScoreType.LongDistanceUnits };
            marathon.SilverReward = new ChallengeReward{ PointsNeeded=21000, RewardGold=100, ScoreType = ChallengeScoreType.LongDistanceUnits };
            marathon.GoldReward   = new ChallengeReward{ PointsNeeded=42000, RewardGold=200, ScoreType = ChallengeScoreType.LongDistanceUnits };
            ChallengeBank.Get().RegisterChallenge( marathon.ID, marathon );

            ChallengeSetupPhotoCat journey = ChallengeSetupPhotoCat.CreateChallenge( ChallengeID.PhotoCat_Vacation );
            journey.BronzeReward = new ChallengeReward{ PointsNeeded=64000, RewardGold=100, ScoreType = ChallengeScoreType.LongDistanceUnits };
            journey.SilverReward = new ChallengeReward{ PointsNeeded=160000,  RewardGold=200, ScoreType = ChallengeScoreType.LongDistanceUnits };
            journey.GoldReward = new ChallengeReward{ PointsNeeded=320000, RewardGold=400, ScoreType = ChallengeScoreType.LongDistanceUnits };
            ChallengeBank.Get().RegisterChallenge( journey.ID, journey );
        }
    }
}
