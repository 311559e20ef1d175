/*
 * Derives the player's experience and rank from the counters in GameState, and tracks money
 * awards. Update recomputes a full XP total from play days, challenge medals, nurture rewards,
 * high scores and played toys, and writes it to GameState.XP only when it is higher. Each increase
 * is queued in XPGains, and each rank crossed is queued in RankGains for other code to dequeue.
 * CurrentRank, CurrentTitle and GetXPThresholds read GameState.XP and the threshold table each
 * time they are called. MoneyManager.Award updates GameState money in a similar way and queues a
 * MoneyGain.
 */
using System;
using System.Collections.Generic;

// Change GUI_RANK_TITLES if ranks are changed.
namespace GameCodeShared
{
public class XPManager
{
	public struct XPGain
	{
		public readonly UInt32 OldValue;
		public readonly UInt32 NewValue;
		
		public XPGain( UInt32 _oldValue, UInt32 _newValue ) { OldValue = _oldValue; NewValue = _newValue; }
	}
	
	public const UInt32 WildlifeGuruRank = 20;
	/// <summary>
	/// Equals 19, the last valid index of the two 20-entry rank tables.
	/// </summary>
	public const int MaxRankIndex = (int)WildlifeGuruRank - 1;
	
	/// <summary>
	/// Ranks 21 to 50 are bonus ranks, one for every 6000 XP above the rank-20 threshold of 140000,
	/// so rank 50 is reached at 320000 XP.
	/// </summary>
	private const UInt32 c_maxRank = 50;
	
	/// <summary>
	/// The minimum XP for ranks 1 to 20, indexed by rank minus one; it must stay ascending for the
	/// downward search in CurrentRank.
	/// </summary>
	private static readonly UInt32[] c_xpThresholds = new UInt32[ (int)WildlifeGuruRank ] { 0,
																				5000, 10000, 20000, 30000,
																				40000, 50000, 60000, 70000, 80000,
																				86000, 92000, 98000, 104000, 110000,
																				116000, 122000, 128000, 134000, 140000 };
	
	private static readonly string[] c_xpTitles = new string[] {"GUI_RANK_CUB_TRAINEE",
																"GUI_RANK_JUNIOR_CUB_SITTER",
																"GUI_RANK_CUB_HANDLER",
																"GUI_RANK_FRIEND_OF_FUZZBALL",
																"GUI_RANK_CUB_CUSTODIAN",
																"GUI_RANK_CUB_CURATOR",
																"GUI_RANK_CUB_KEEPER",
																"GUI_RANK_ANIMAL_APPRENTICE",
																"GUI_RANK_ANIMAL_ATTENDANT",
																"GUI_RANK_ANIMAL_GUARDIAN",
																"GUI_RANK_FUZZBALL_RANGER",
																"GUI_RANK_CREATURE_CONSERVATOR",
																"GUI_RANK_CREATURE_CARER",
																"GUI_RANK_CREATURE_CHAMPION",
																"GUI_RANK_JUNGLE_STEWARD",
																"GUI_RANK_JUNGLE_OVERSEER",
																"GUI_RANK_JUNGLE_DEFENDER",
																"GUI_RANK_WILDLIFE_WARDEN",
																"GUI_RANK_WILDLIFE_WATCHDOG",
																"GUI_RANK_WILDLIFE_GURU" };
	
	private const UInt32 c_bonusRankXP = 6000;
	
	
	/// <summary>
	/// Filled by Update and drained by other code; Clear empties it.
	/// </summary>
	public static Queue<XPGain> XPGains = new Queue<XPGain>();
	
	public static Queue<UInt32> RankGains = new Queue<UInt32>();



	/// <summary>
	/// Ranks are 1-based, so this is valid only for ranks 1 to 20.
	/// </summary>
	private static UInt32 ThresholdForRank( UInt32 _rank )
	{
		return c_xpThresholds[ _rank - 1 ];
	}

	private static string TitleForRank( UInt32 _rank )
	{
		return c_xpTitles[ _rank - 1 ];
	}

	public static UInt32 CurrentRank
	{
		get
		{
			// Below 140000 the rank comes from the table. For example, 25000 XP passes rank 4's
			// threshold of 20000 but not rank 5's of 30000, so it gives rank 4.
			if ( GameState.XP < ThresholdForRank( WildlifeGuruRank ) )
			{
				// Sub-wildlife guru - find the highest rank for which XP >= threshold 
				for ( UInt32 rank = WildlifeGuruRank; rank >= 2; --rank )
				{
					if ( GameState.XP >= ThresholdForRank( rank ) )
						return rank;
				}
				return 1;
			}
			else
			{
				// Wildlife guru or greater
				UInt32 xpAboveWildlifeGuru = GameState.XP - ThresholdForRank( WildlifeGuruRank );
				// Worked example: 152000 XP is 12000 above 140000, giving 2 extra ranks and rank
				// 22.
				UInt32 excessRank = xpAboveWildlifeGuru / c_bonusRankXP;
				return Math.Min( WildlifeGuruRank + excessRank, c_maxRank );
			}
		}
	}



	public static string CurrentTitle
	{
		get
		{
			UInt32 currentRank = CurrentRank;
			string title;
			// Bonus ranks reuse the rank-20 title with a suffix. Rank 22 gives " (3)", rank 21
			// gives " (2)", and rank 50 gives " (S)".
			if ( currentRank <= WildlifeGuruRank )
				LocalisedText.Lookup( TitleForRank( currentRank ), out title );
			else
			{
				LocalisedText.Lookup( TitleForRank( WildlifeGuruRank ), out title );
				if ( currentRank == c_maxRank )
					title += " (S)";
				else
					title += " (" + ( currentRank + 1 - WildlifeGuruRank ) + ")";
			}
			return title;
		}
	}
 

	/// <summary>
	/// Returns the XP bounds of the current rank, for use in a progress display. For rank 22,
	/// bonusRank is 2, which gives 152000 and 158000. At rank 50 it returns false with both bounds
	/// set to zero.
	/// </summary>
	public static bool GetXPThresholds( out UInt32 _lastThreshold, out UInt32 _nextThreshold )
	{
		UInt32 currentRank = CurrentRank;
		if ( currentRank < WildlifeGuruRank )
		{
			_lastThreshold = ThresholdForRank( currentRank );
			_nextThreshold = ThresholdForRank( currentRank + 1 );
			return true;
		}
		else if ( currentRank < c_maxRank )
		{
			UInt32 bonusRank = currentRank - WildlifeGuruRank;
			_lastThreshold = ThresholdForRank( WildlifeGuruRank ) + c_bonusRankXP * bonusRank;
			_nextThreshold = ThresholdForRank( WildlifeGuruRank ) + c_bonusRankXP * (bonusRank + 1);
			return true;
		}
		else
		{
			_lastThreshold = 0;
			_nextThreshold = 0;
			return false;	// Max rank
		}
	}

	public static void Clear()
	{
		XPGains.Clear();
		RankGains.Clear();
	}

    /// <summary>
    /// A toy counts only if its ID is a defined enum value, it is unlocked, and it has been played
    /// at least once. The IsDefined check lets the range loops in Update skip gaps in the enum.
    /// </summary>
    private static bool IsToyUsed(UnlockableItemID _id)
    {
        return (Enum.IsDefined(typeof(UnlockableItemID), _id) && (GameState.UnlockedItems.ContainsKey(_id) && (GameState.UnlockedItems[ _id ].PlayCount != 0)));
    }

	public static void Update()
	{
		UInt32 xpFromPlayTime = 0;
		UInt32 xpFromBronzeMedals = 0;
		UInt32 xpFromSilverMedals = 0;
		UInt32 xpFromGoldMedals = 0;
		UInt32 xpFromPlayedChallenges = 0;
		UInt32 xpFromNurture = 0;
		UInt32 xpFromHighScores = 0;
		UInt32 xpFromPlayedToys = 0;
        UInt32 xpTotalValue = 0;


		// Number of days played...
		UInt32 money = Math.Min( GameState.TotalMoneyEarned, 200000 );
		// Play days are capped at 300, which is worth at most 30000 XP at 100 each.
		xpFromPlayTime = Math.Min( GameState.NumDaysPlayed, 300 );

		
		// Unlocked challenges...
		foreach ( KeyValuePair<ChallengeID,ChallengeHistory> keyVal in GameState.UnlockedChallenges )
		{
			switch ( keyVal.Value.BestMedal )
			{
			// A gold medal also counts as silver and bronze, so it is worth 300 + 300 + 150 = 750
			// XP. Silver is worth 450 and bronze 150.
			case ChallengeHistory.Medal.Gold:
				xpFromGoldMedals++;
				goto case ChallengeHistory.Medal.Silver;	// Medals also count for Silver
				 
			case ChallengeHistory.Medal.Silver:
				xpFromSilverMedals++;
				goto case ChallengeHistory.Medal.Bronze;	// Medals also count for Bronze
				
			case ChallengeHistory.Medal.Bronze:
				xpFromBronzeMedals++;
				break;
			
			case ChallengeHistory.Medal.Completed:
				xpFromPlayedChallenges++;
				break;
			}
		}

		// Various nurture rewards...
		for ( uint i = 0; i < 5; ++i )
		{
			// XPRewardType values 0 to 4 are each capped at 200 counts before weighting by 750.
			if ( GameState.XPRewardCounts.ContainsKey( (XPRewardType)i ) )
				xpFromNurture += Math.Min( GameState.XPRewardCounts[ (XPRewardType)i ], 200 );
		}
		
		// Number of mini-games with high scores...
		foreach ( KeyValuePair<MiniGameID,MiniGameHistory> keyVal in GameState.HighScores )
		{
			xpFromHighScores += keyVal.Value.NumHighScoresWon;
		}

        // Played toys...
        for ( UnlockableItemID id = UnlockableItemID.SmallBall_BaseballRWB; id <= UnlockableItemID.SmallBall_Wooden; ++id )
            xpFromPlayedToys += IsToyUsed(id) ? 1u : 0u;

        for ( UnlockableItemID id = UnlockableItemID.LargeBall_Basket; id <= UnlockableItemID.LargeBall_Snowball; ++id )
            xpFromPlayedToys += IsToyUsed(id) ? 1u : 0u;

        for ( UnlockableItemID id = UnlockableItemID.FlyingDisc_HooplaRing; id <= UnlockableItemID.FlyingDisc_Wheel; ++id )
            xpFromPlayedToys += IsToyUsed(id) ? 1u : 0u;

        for ( UnlockableItemID id = UnlockableItemID.Skipping_Basic; id <= UnlockableItemID.Skipping_Tech; ++id )
            xpFromPlayedToys += IsToyUsed(id) ? 1u : 0u;



		
		uint xpFromPlayTimeValue = 100 * xpFromPlayTime;
		uint xpFromBronzeMedalsValue = 150 * xpFromBronzeMedals;
		uint xpFromSilverMedalsValue = 300 * xpFromSilverMedals;
		uint xpFromGoldMedalsValue = 300 * xpFromGoldMedals;
		uint xpFromPlayedChallengesValue = 500 * xpFromPlayedChallenges;
		uint xpFromMoneyEarnedValue = 0 * (money / 100);
		uint xpFromNurtureValue = 750 * xpFromNurture;
		uint xpFromHighScoresValue = 100 * xpFromHighScores;
		uint xpFromPlayedToysValue = 750 * xpFromPlayedToys;

        // The total is rebuilt from scratch on each call rather than added to, so repeated calls
        // with unchanged state produce the same value.
        xpTotalValue = xpFromPlayTimeValue +
                        xpFromBronzeMedalsValue +
                        xpFromSilverMedalsValue +
                        xpFromGoldMedalsValue +
                        xpFromPlayedChallengesValue +
                        xpFromMoneyEarnedValue +
                        xpFromNurtureValue +
                        xpFromHighScoresValue +
                        xpFromPlayedToysValue;

		// XP never drops. A recomputed total that is equal or lower leaves GameState.XP unchanged
		// and queues nothing.
		if ( xpTotalValue > GameState.XP )
		{
			uint oldRank = CurrentRank;
			XPGains.Enqueue( new XPGain( GameState.XP, xpTotalValue ) );
			GameState.XP = xpTotalValue;
			
			// CurrentRank is evaluated after XP has been updated, so this reflects the new rank.
			// Going from 18000 XP (rank 3) to 31000 XP (rank 5) queues ranks 4 and 5.
			for ( uint rank = oldRank + 1; rank <= CurrentRank; ++rank )
				RankGains.Enqueue( rank );
		}
	}


	
	/// <summary>
	/// Calls to this method are removed from builds unless DEBUG is defined. It resets GameState
	/// and the queues at the end.
	/// </summary>
	[System.Diagnostics.Conditional("DEBUG")]
	public static void UnitTest()
	{
		Clear();
		GameState.Init();
		GameController.SetupNewGame();
		GameState.UpdateDaysPlayed();
		Update();
		
		// Sim * 999 xpers to confirm we reach max rank
		while ( CurrentRank < c_maxRank )
			GameState.XP += 999;
		
		Clear();
		GameState.Clear();
	}
};

//---------------------------------------------------------------------

public class MoneyManager
{
	public struct MoneyGain
	{
		public readonly UInt32 OldValue;
		public readonly UInt32 NewValue;
		
		public MoneyGain( UInt32 _oldValue, UInt32 _newValue ) { OldValue = _oldValue; NewValue = _newValue; }
	};
	
	/// <summary>
	/// Award fills this queue with the money before and after each award.
	/// </summary>
	public static Queue<MoneyGain> MoneyGains = new Queue<MoneyGain>();
	
	
	public static void Clear()
	{
		MoneyGains.Clear();
	}
	
	public static void Award( uint _amount )
	{
		// The queued values are captured before the addition. The award is added to both the
		// spendable Money and the lifetime TotalMoneyEarned.
		MoneyGains.Enqueue( new MoneyGain( GameState.Money, GameState.Money + _amount ) );
		GameState.Money += _amount;
		GameState.TotalMoneyEarned += _amount;
	}
}


}
