using System;
using System.Xml.Serialization;
using Utils;


namespace GameCodeShared
{
    public class ChallengeReward
    {
        public ChallengeReward() {}
        public ChallengeReward( uint _points ) { PointsNeeded = _points; }
        public ChallengeReward( uint _points, UnlockableItemID? _id, uint _coins )
        {
            PointsNeeded    = _points;
            RewardGold      = _coins;
            RewardItem      = _id;
        }

        [XmlAttribute("pointsNeeded")]
        public uint PointsNeeded { get; set; }
        [XmlElement("item")]
        public UnlockableItemID? RewardItem { get; set;}
        [XmlAttribute("coins")]
        public uint RewardGold { get; set; }
        [XmlAttribute("scoreType")]
        public ChallengeScoreType ScoreType { get; set; }

        public string PointsNeededText { get { return ConvertScore( PointsNeeded, ScoreType ); } }

        public virtual void GiveRewards()
        {
            MoneyManager.Award( RewardGold );
            if( RewardItem!=null )
            {
                if( !GameState.UnlockedItems.ContainsKey( RewardItem.Value ) )
                {
                    GameState.UnlockAndRemoveFromShop( RewardItem.Value );
                    UnlockManager.NewItems.Enqueue( RewardItem.Value );
                }
            }
        }

        public static string ConvertScore( uint _points, ChallengeScoreType _scoreType )
        {
            switch( _scoreType )
            {
            case ChallengeScoreType.Points: return _points+"";
            case ChallengeScoreType.ShortDistanceUnits:
                {
                    bool isMetric = DeviceSettings.UseMetric;
                    float fac = isMetric ? 1f : 3f;
                    int magnitude = (int)Math.Floor( _points * fac );
                    string suffix; LocalisedText.Lookup( isMetric ? "METRES_SUFFIX" : magnitude==1 ? "FOOT_SUFFIX" : "FEET_SUFFIX", out suffix );

                    return magnitude.ToString("#,0")+suffix;
                }
            case ChallengeScoreType.LongDistanceUnits:
                {
                    bool isMetric = DeviceSettings.UseMetric && DeviceSettings.RegionFormat!="GB";
                    float fac = isMetric ? 1000f : 1600f;
                    int magnitude = (int)Math.Floor( _points / fac );
                    string suffix; LocalisedText.Lookup( isMetric ? "KILOMETRES_SUFFIX" : magnitude==1 ? "MILE_SUFFIX" : "MILES_SUFFIX", out suffix );

                    return magnitude.ToString("#,0")+suffix;
                }
            }
            return null;
        }
    }
}
