using System;
using System.Xml;
using System.Xml.Serialization;
using System.Collections.Generic;
using GameCodeShared;

public class SingleTrickSequence : TrickSequence
{
	public SingleTrickSequence() 
	{
		// Parameterless contructor.
	}

	[XmlElement("TrickData")]
	public TrickSequenceElement m_trick;

	public override TrickSequenceElement this [int _index]
	{
		get { return m_trick; }
	}
	
	public override int Count
	{
		get { return 1; }
	}
	
	public override TrickSequence.SeqType Type
	{
		get{return TrickSequence.SeqType.Normal;}
	}
}


public class MultiTrickSequence : TrickSequence
{
	public MultiTrickSequence() 
	{
		// Parameterless contructor.
	}
	
	[XmlElement("TrickData")]
	public List<TrickSequenceElement> m_tricks;
	
	public override TrickSequenceElement this [int _index]
	{
		get { return m_tricks[_index]; }
	}
	
	public override int Count
	{
		get { return m_tricks.Count; }
	}
	
	public override TrickSequence.SeqType Type
	{
		get{return TrickSequence.SeqType.Normal;}
	}
}


// Special sequence element that marks that all elements in the sequence between that element
// and the corresponding end element, are to be shuffled.
public class ShuffleStart : TrickSequence
{
	public ShuffleStart() 
	{
		// Parameterless contructor.
	}
	
	public override TrickSequenceElement this [int _index]
	{
		get { return null; }
	}
	
	public override int Count
	{
		get { return 0; }
	}
	
	public override TrickSequence.SeqType Type
	{
		get{return TrickSequence.SeqType.ShuffleStart;}
	}
}


// Special sequence element that marks that all elements in the sequence between the corresponding 
// start element and this one, are to be shuffled.
public class ShuffleEnd : TrickSequence
{
	public ShuffleEnd() 
	{
		// Parameterless contructor.
	}
	
	public override TrickSequenceElement this [int _index]
	{
		get { return null; }
	}
	
	public override int Count
	{
		get { return 0; }
	}
	
	public override TrickSequence.SeqType Type
	{
		get{return TrickSequence.SeqType.ShuffleEnd;}
	}
}


// A ToyBux or Rank reward, but also captures a reward trick that unlocks when medal is won.
public class TricksChallengeReward : ChallengeReward
{
	public TricksChallengeReward() 
	{
		// Parameterless contructor.
	}

	[XmlElement("trick")]
	public TrickID? RewardTrick {get;set;}
	
	// Add the rewards to the game state.
	public override void GiveRewards()
	{
		base.GiveRewards();
		
		if (RewardTrick != null) {
			if (!GameState.UnlockedTricks.ContainsKey(RewardTrick.Value)) {
				GameState.UnlockTrick(RewardTrick.Value);
			}
		}
	}
}


// Encapsulates the data used to create a particular instance of the card game.
public class TricksChallengeSetup : IChallengeSetup
{
	// Names of XML config files.
	private const string c_filePathPrefix = "";
	private const string c_challengesFile = "TricksGame/Challenges.xml";	
		
	public TricksChallengeSetup() 
	{
		// Empty constructor
	}


	// ID 
	[XmlAttribute("id")]
	public ChallengeID m_id;
	public ChallengeID ID
	{
		get {return m_id;}
	}

	public MiniGameID Game
	{
		get {return MiniGameID.TricksGame;}
	}
	
	public UnlockableItemID PlayItem
	{
		get {return UnlockableItemID.Trick_Whistle;}
	}
	
	[XmlElement("environment")]
	public UnlockableItemID? Environment
	{
		get;
		set;
	}


	// Display
	public string Name
	{
		get;
		set;
	}

	public string Description
	{
		get;
		set;
	}

	public string ImageName
	{
		get;
		set;
	}

	[XmlAttribute("tutorial")]
	public bool UseTutorialGUI
	{
		get;
		set;
	}
	
	[XmlElement("TutorialHelp")]
	public string TutorialHelp
	{
		get;
		set;
	}
	
	[XmlElement("TutorialImage")]
	public string TutorialImage
	{
		get;
		set;
	}

	// Challenge Parameters
	[XmlAttribute("time")]
	public float m_timeLimit;

	[XmlAttribute("pointsPerSpareSecond")]
	public float m_pointsPerSpareSecond;
	
	[XmlElement("TrickSequence")]
	public List<TrickSequence> m_trickRequirements;
	
	[XmlElement("BronzeReward")]
	public TricksChallengeReward m_bronzeReward;
	public ChallengeReward BronzeReward
	{
		get
		{
			return m_bronzeReward;
		}
	}

	[XmlElement("SilverReward")]
	public TricksChallengeReward m_silverReward;
	public ChallengeReward SilverReward
	{
		get
		{
			return m_silverReward;
		}
	}

	[XmlElement("GoldReward")]
	public TricksChallengeReward m_goldReward;
	public ChallengeReward GoldReward
	{
		get
		{
			return m_goldReward;
		}
	}


	////////////////////////////////////////

	public int ConvertSequenceIndex(int _index, uint _randomiser)
	{
		if (_index >= m_trickRequirements.Count) { return _index; }
		
		// A corresponding End is found for each Start.
		uint randomLeft = _randomiser;
		int startIndex = -1;
		for (int ii = 0; ii <= _index; ++ii)
		{
			switch (m_trickRequirements[ii].Type)
			{
				case TrickSequence.SeqType.ShuffleStart:
				startIndex = ii;
				break;

				case TrickSequence.SeqType.ShuffleEnd:
				randomLeft /= Fact((uint)(ii - startIndex - 1));
				startIndex = -1;
				break;
			}
		}
		
		// Do no change index.
		if (startIndex == -1 || startIndex == _index) { return _index; }

		// Find end of this section.
		int endIndex = m_trickRequirements.Count;
		for (int ii = _index; ii < m_trickRequirements.Count; ++ii)
		{
			if (m_trickRequirements[ii].Type == TrickSequence.SeqType.ShuffleEnd) { endIndex = ii; break; }
		}

		// Resolve index conversion from permutation.
		// Algorithm: http://stackoverflow.com/questions/1506078/fast-permutation-number-permutation-index-without-repetition
		int length = endIndex - startIndex - 1;
		uint tgt = (uint)(_index - startIndex - 1);
		for (int ii = length; ii > 1; --ii)
		{
			uint number = randomLeft % (uint)ii;
			if (number == tgt) { return startIndex + ii; }
			if (number < tgt) { tgt--; }
			randomLeft /= (uint)ii;
		}
		return startIndex + 1;
	}
	
	
	////////////////////////////////////////

	private uint Fact(uint _num)
	{
		// No recurrsion allowed on PS3.
		uint result = 1;
		while (_num > 1) { result *= _num--; }
		return result;
	}
	
	
	////////////////////////////////////////
	// Parsing
	
	// Add all challenge objects to the ChallengeBank.
	public static void RegisterChallengesWithBank()
	{
		// Parse file
		ParseChallengesXml(c_challengesFile, true);
	}
	
	// Parse an XML file and fill up the ChallengeBank with TricksChallengeSetups.
	private static void ParseChallengesXml(string _filename, bool _validateXml)
	{
		using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader(_filename, _validateXml))
		{
			if (reader == null)
			{
				// No file found.
				return;
			}
		
			if (!reader.ReadToDescendant("ArrayOfTricksChallengeSetup"))
			{
				return;
			}

			// Read the list of challenges.
			int challengesFound = AddTricksChallengesFromXML(reader, ChallengeBank.Get());
		}
	}


	private static int AddTricksChallengesFromXML(XmlReader _reader, ChallengeBank _bank)
	{
		System.Xml.Serialization.XmlSerializer reader =
			new System.Xml.Serialization.XmlSerializer(typeof(List<TricksChallengeSetup>));
			
		// Will automatically find array of TricksChallengeSetup from the previous sequence of calls.
		List<TricksChallengeSetup> challenges;
		try	{ challenges = (List<TricksChallengeSetup>)reader.Deserialize(_reader); }
		catch (Exception)
		{
#if DEBUG
			WidgetDebugLog.AddError("TricksChallengeSetup parser options failed to find 'ArrayOfTricksChallengeSetup'.");
#endif
			return 0;
		}

		foreach (TricksChallengeSetup challenge in challenges) {
			_bank.RegisterChallenge(challenge.m_id, challenge);
		}
		
		return challenges.Count;
	}
	
}
