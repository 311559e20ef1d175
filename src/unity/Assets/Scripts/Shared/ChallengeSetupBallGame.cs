/*
 * Describes one ball-throwing challenge as an XML-serializable record and loads the full set from
 * BallGame/Challenges.xml into a ChallengeBank. Field initialisers act as defaults for anything
 * the file leaves out. If deserialization yields null, three default challenges are built instead
 * and serialized to text, which is split line by line. Every challenge is then registered under
 * its own ID.
 */
using GestureLib;
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using UnityEngine;

namespace GameCodeShared
{
	public class ChallengeSetupBallGame : IChallengeSetup
	{
		public const string		c_filePath	= "BallGame/";
		
		#region publicmemberdata
		[XmlAttribute(AttributeName = "ChallengeID")]
		public ChallengeID m_challengeID;

		[XmlElement("Name")]
		public string m_name = "Ball Game Name";
		
		[XmlElement("Description")]
		public string m_description = "Ball Game Description";

		[XmlElement("Bronze")]
		public ChallengeReward m_bronze = new ChallengeReward(3);
		[XmlElement("Silver")]
		public ChallengeReward m_silver = new ChallengeReward(5);
		[XmlElement("Gold")]
		public ChallengeReward m_gold = new ChallengeReward(10);

		[XmlAttribute(AttributeName = "TimeLimit")]
		public float m_timeLimit = 30;
		/// <summary>
		/// Public fields without an Xml attribute, such as this one, m_type and m_penalty, are
		/// still serialized, as elements named after the field.
		/// </summary>
		public uint m_allowedMisses = 5;

		[XmlElement("environment")]
		public UnlockableItemID? Environment { get; set; }

		[XmlAttribute(AttributeName = "StartPos")]
		public uint m_startPos = 6;
				 
		[XmlAttribute(AttributeName = "Ball")]
		public UnlockableItemID m_ballType = UnlockableItemID.SmallBall_CricketRed;
				 
		public BallGameChallengeType m_type;

		public BallGameFailurePenalty m_penalty;

		/// <summary>
		/// With XmlElement on an array, each value appears as its own repeated ForbidPos element,
		/// with no wrapping element around them.
		/// </summary>
		[XmlElement("ForbidPos")]
		public uint[] m_forbiddenPoints;
		
		#endregion

		#region Properties

		public ChallengeID				ID					{ get { return m_challengeID; } }
		public MiniGameID				Game				{ get { return MiniGameID.ThrowingGame; } }
		public UnlockableItemID			PlayItem			{ get { return m_ballType; } }
		public ChallengeReward			BronzeReward		{ get { return m_bronze; } }
		public ChallengeReward			SilverReward		{ get { return m_silver; } }
		public ChallengeReward			GoldReward			{ get { return m_gold; } }
		public string					Name				{ get { return m_name; } }
		public string					Description			{ get { return m_description; } }
		/// <summary>
		/// XmlSerializer skips get-only properties. ImageName has a setter, so it is read and
		/// written as an element.
		/// </summary>
		public string					ImageName			{ get; set; }
		public bool						UseTutorialGUI		{ get { return false; } }
		public string					TutorialHelp		{ get { return "GUI_throwing_ball_help"; } }
		public string					TutorialImage		{ get { return "GUI_LargeBall_Beach"; } }
		#endregion

		#region Methods
		
		/// <summary>
		/// XmlSerializer needs this parameterless constructor to build each array entry.
		/// </summary>
		public ChallengeSetupBallGame() {}
		public ChallengeSetupBallGame(ChallengeID _id)
		{
			m_challengeID = _id;
		}
		
		public static void RegisterWithBank(ChallengeBank _bank)
		{
			RegisterChallengesWithBank(_bank);
		}

		public static void RegisterChallengesWithBank(ChallengeBank _bank)
		{
			ChallengeSetupBallGame[] challenges = null;

			string filename = ChallengeSetupBallGame.c_filePath + "Challenges.xml";

			XmlSerializer serializer = new XmlSerializer(typeof(ChallengeSetupBallGame[]));

			using (Stream st = TitleContainer.OpenStream(filename))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// A null resolver stops the reader from fetching external resources, such as DTDs
				// that the file references.
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(st, settings))
				{
					challenges = (ChallengeSetupBallGame[])serializer.Deserialize(reader);
				}
			}

			if(challenges == null)
			{										   
					challenges = new ChallengeSetupBallGame[]{ new ChallengeSetupBallGame(ChallengeID.BallGame_Easy),
				new ChallengeSetupBallGame(ChallengeID.BallGame_Medium),
				new ChallengeSetupBallGame(ChallengeID.BallGame_Hard)};

				// The serialized defaults are only split into lines for inspection; nothing is
				// written out.
				StringWriter sw = new StringWriter();
				serializer.Serialize(sw, challenges);
				string result = sw.ToString();
				string[] resultLines = result.Split(new string[] { System.Environment.NewLine }, StringSplitOptions.None);
				foreach(string s in resultLines)
				{
					// Hook here for debugging
				}
			}

			foreach(ChallengeSetupBallGame challenge in challenges)
			{
				// Registration uses the ID read from the file, so each entry's ChallengeID
				// attribute decides its slot in the bank.
				_bank.RegisterChallenge(challenge.m_challengeID, challenge);
			}
		}

		#endregion
	}

}
