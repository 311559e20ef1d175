/*
 * Loads the batting mini-game's challenge definitions from XML and registers each one with the
 * challenge bank. RegisterChallengesWithBank opens the challenges file with validation and moves
 * the reader to the list's root element. It then deserializes the whole list and registers each
 * setup under its id. If the file can't be opened, the root element is missing or deserialization
 * throws, nothing is registered.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GameCodeShared;

public class BattingChallengeSetup : IChallengeSetup {
    public class BonusSetup
    {
        /// <summary>
        /// Without any BonusBall elements the serializer may leave this null, so callers should
        /// check before use.
        /// </summary>
        [XmlElementAttribute("BonusBall")]  public List<UnlockableItemID> m_bonusBallIDs;
        [XmlElementAttribute("Bonus")]  public List<BonusInstance> m_specificBonuses;
        [XmlAttribute("minDelay")]  public int m_minFrequency = -1;
        [XmlAttribute("maxDelay")]  public int m_maxFrequency = -1;

        public class BonusInstance {
            [XmlAttribute("hitDelay")]  public int m_hitNumber = -1;
            [XmlAttribute("exactTime")] public float m_exactTiming = 0.5f;
			[XmlAttribute("launcher")]  public int m_launcherIndex = -1;

            [XmlAttribute("bonusTime")]  public float m_bonusTime = -1.0f;
            [XmlAttribute("bonusPoints")] public float m_bonusPoints = -1.0f;

            /// <summary>
            /// Both values default to -1, so an instance sets up a bubble only when the XML gives a
            /// positive bonusTime or bonusPoints.
            /// </summary>
            public bool IsBonusBubble() {
                return m_bonusTime > 0.0f || m_bonusPoints > 0.0f;
            }
		}

        /// <summary>
        /// Out-of-range or missing entries yield null instead of throwing; for example, with three
        /// bonuses, index 3 or -1 returns null.
        /// </summary>
        public BonusInstance this[int _index]
        {
            get
            {
                if (m_specificBonuses == null || m_specificBonuses.Count <= _index || _index < 0)
                {
                    return null;
                }
                return m_specificBonuses[_index];
            }
        }
    }
    
    public enum ScoreType {
        Points,
        Combo,
        Hits,
        Misses
    }

	const string c_filePathPrefix = "BattingGame/";
	const string c_challengesFile = c_filePathPrefix + "Challenges.xml";
    
    [XmlAttribute("id")]    public ChallengeID m_id;
    [XmlAttribute("scoreType")]    public ScoreType m_scoreType;
    [XmlAttribute("time")]  public float m_timeLimit = -1.0f; 
    [XmlAttribute("missLimit")] public int m_missLimit = -1;
    [XmlElementAttribute("MainBall")]  public UnlockableItemID m_mainBallID;
    [XmlElementAttribute("BonusSetup")] public BonusSetup m_bonusSetup;
    [XmlAttribute("missPointsPenalty")] public float m_missPointsPenalty;

    [XmlAttribute("maxCubMoveLeft")]  public float m_maxPosCubMovement = -1.0f;
    [XmlAttribute("maxCubMoveRight")]  public float m_maxNegCubMovement = -1.0f;
    
    [XmlAttribute("endBelowGood")]  public bool m_endBelowGood = false;

    public ChallengeID ID
    {
        get { return m_id; }
    }

    public MiniGameID Game 
    { 
        get { return MiniGameID.BattingGame; }
    }

    /// <summary>
    /// Being nullable, this stays null when the environment element is absent.
    /// </summary>
    [XmlElement("environment")]  public UnlockableItemID? Environment { get; set; }

    public UnlockableItemID PlayItem
    {
        get { return m_mainBallID; }
    }
    
    public string Name { get; set; }
    public string Description { get; set; }

    public string ImageName { get; set; }
    
    [XmlAttribute("tutorial")]  public bool UseTutorialGUI {get; set;} 
    [XmlElementAttribute("TutorialHelp")]  public string TutorialHelp {get; set;}
    [XmlElementAttribute("TutorialImage")]  public string TutorialImage {get; set;} 
    
    [XmlElementAttribute("BronzeReward")]  public ChallengeReward BronzeReward { get; set; } 
    [XmlElementAttribute("SilverReward")]  public ChallengeReward SilverReward { get; set; } 
    [XmlElementAttribute("GoldReward")]  public ChallengeReward GoldReward { get; set; }

	public static void RegisterChallengesWithBank()
	{
		ParseChallengesXml(c_challengesFile, true);
	}

	private static void ParseChallengesXml(string _filename, bool _validateXml)
	{
		using (System.Xml.XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(_filename, _validateXml)) {
			if (reader == null) {
				return;
			}
			// The serializer expects to start on the list element, so the reader is advanced there
			// first.
			if (!reader.ReadToDescendant("ArrayOfBattingChallengeSetup")) {
				return;
			}

			var challengesAdded = AddBattingChallengesFromXML(reader, ChallengeBank.Get());
            Dbg.Trace(reader.Name + ": Added " + challengesAdded + " setups from XML");
		}
	}

    private static int AddBattingChallengesFromXML(System.Xml.XmlReader _reader, ChallengeBank _bank)
	{
        XmlSerializer serializer = new XmlSerializer(typeof(List<BattingChallengeSetup>));
        List<BattingChallengeSetup> setups;
        try
        {
            setups = (List<BattingChallengeSetup>)serializer.Deserialize(_reader);
        }
        catch (Exception)
        {
            return 0;
        }
        foreach (var setup in setups)
        {
            // Setups are registered in file order, keyed by their id attribute.
            _bank.RegisterChallenge(setup.m_id, setup);
        }
        // This is the number of setups parsed, and it is what the trace message reports.
        return setups.Count;
	}


}
