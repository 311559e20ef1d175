/*
 * Evaluates a data-driven list of unlock rules against the current game state and grants cats,
 * challenges, tricks, shop stock and inventory items. The rules are deserialized once, lazily,
 * from an XML file into a static array. Update runs every rule in array order against a fresh
 * medal-count snapshot. Each rule's Apply checks all of its set conditions and then unlocks
 * whatever is not already owned. Newly granted things are pushed onto static queues, where they
 * stay until Clear. The query helpers read the same array, so the rules must be loaded before they
 * are used.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

namespace GameCodeShared
{
    
    public class UnlockManager
    {
		public const string c_filePath = "GameLogic/UnlockRules.xml" ;   

        /// <summary>
        /// Stays null until EnsureInit loads it; Update, UnlockableCats and GetUnlocksForRank all
        /// iterate it.
        /// </summary>
        private static UnlockRule[] s_rules;

		/// <summary>
		/// Unlock appends to these queues only when something is newly granted, and nothing here
		/// dequeues them; they grow across Update calls until Clear empties them.
		/// </summary>
		public static Queue<UnlockableItemID> NewShopItems = new Queue<UnlockableItemID>();
		public static Queue<UnlockableItemID> NewEnvironments = new Queue<UnlockableItemID>();
		public static Queue<UnlockableItemID> NewItems = new Queue<UnlockableItemID>();
		public static Queue<StackableItemID> NewStackables = new Queue<StackableItemID>();
		public static Queue<CatID> NewCats = new Queue<CatID>();
		public static Queue<ChallengeID> NewChallenges = new Queue<ChallengeID>();

		public static void EnsureInit()
		{
			// Loads only on the first call, so later calls are cheap; changes to the XML file are
			// not picked up once the array is set.
			if (s_rules == null) {
				using (XmlReader reader = XmlFileUtils.OpenFileAsXmlReader (c_filePath, false)) {
					XmlSerializer deserializer = new XmlSerializer(typeof(UnlockRule[]));
					s_rules = (UnlockRule[])deserializer.Deserialize(reader);
				}
			}
		}

		public static void Clear()
		{
			NewShopItems.Clear();
			NewEnvironments.Clear();
			NewItems.Clear();
			NewStackables.Clear();
			NewCats.Clear();
			NewChallenges.Clear();
		}

		// Called once a day:
		public static void Update()
		{
			EnsureInit();
			
			// One snapshot of the medal counts per pass. Medals won later, or on challenges
			// unlocked during this pass, are only counted on the next Update.
			var cache = new GameStateCache();
			
			// Rules run in file order and read GameState directly, so an unlock from an earlier
			// rule can satisfy a later rule in the same pass. The reverse only takes effect on the
			// next call.
			foreach (var rule in s_rules)
			{
				rule.Apply(cache);
			}
		}


        //  API
		public static ICollection<CatID> UnlockableCats
		{
			get {
				// The dictionary serves as a set: a cat unlocked by several rules is listed once.
				// The values are unused.
				var result = new Dictionary<CatID, object>();

				// Reads s_rules without calling EnsureInit, so the rules must already be loaded.
				foreach (var rule in s_rules)
				{
					if (rule.UnlockCat != null) {
						result[rule.UnlockCat.Value] = null;
					}
				}

				return result.Keys;
			}
		}
		
        /// <summary>
        /// Get the rewards due when you reach the corresponding rank
        /// </summary>
        /// <param name="_rank">The rank, which can be 0</param>
        /// <param name="_cat">If the reward is a cat, here's it's value. Otherwise null.</param>
        /// <param name="_item">If the rewaerd is an item, here's it's value. Otherwise null.</param>
		public static void GetUnlocksForRank(uint _rank, out CatID? _cat, out UnlockableItemID? _item)
		{
			// Both outputs stay null when no rule matches, including rank 0 if no rule names it.
			_cat = null;
			_item = null;
			
			// There is no break, so if several rank-reward rules share a rank, the last one in the
			// array decides each output. A rule that sets neither output leaves the earlier values
			// in place.
			foreach (var rule in s_rules)
			{
				if (rule.Rank != null && rule.Rank.Value == _rank && rule.IsRankReward) {
					if (rule.UnlockCat != null) {
						_cat = rule.UnlockCat.Value;
					}
					
					if (rule.UnlockItemToInventory != null) {
						_item = rule.UnlockItemToInventory.Value;
					}
				}
			}
		}
		
		
		// Unit tests
		
		[System.Diagnostics.Conditional("DEBUG")]
		public static void UnitTest()
		{
			Clear();
			GameState.Init();

			// The test rules live only in this list and are never put into s_rules, so the loaded
			// rules are left untouched.
			List<UnlockRule> rules = new List<UnlockRule>();

			{
				var rule = new UnlockRule();
				rule.UnlockCat = CatID.Bali;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}
			
			{
				var rule = new UnlockRule();
				rule.UnlockChallenge = ChallengeID.BallGame_Easy;
				rule.NumCatsUnlocked = 1;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}
			
			{
				var rule = new UnlockRule();
				rule.UnlockCat = CatID.CaveLion;
				rule.UnlockItemToShop = UnlockableItemID.Cleaning_SpongeBasic;
				rule.ChallengeUnlocked = ChallengeID.BallGame_Easy;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}	

			{
				var rule = new UnlockRule();
				rule.UnlockCat = CatID.GeoffroysCat;
				rule.UnlockChallenge = ChallengeID.BallGame_Hard;
				rule.UnlockItemToInventory = UnlockableItemID.Cleaning_SpongeBasic;
				rule.UnlockStackableItemToShop = StackableItemID.Food_FishyKibble;
				rule.NumCatsUnlocked = 2;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}	

			{
				var rule = new UnlockRule();
				rule.UnlockCat = CatID.JaguarWhitePlush;
				rule.NumSilverMedalsWon = 1;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}	

			{
				var rule = new UnlockRule();
				rule.UnlockCat = CatID.Marbled;
				rule.ChallengeReachedSilver = ChallengeID.BallGame_Easy;
				rule.NumBronzeMedalsWon = 2;
				rule.NumDaysPlayed = 1;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}	

			{
				var rule = new UnlockRule();
				rule.UnlockItemToInventory = UnlockableItemID.Collar_PrincessPurple;
				rule.NumGoldMedalsWon = 1;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}

			{
				var rule = new UnlockRule();
				rule.UnlockItemToInventory = UnlockableItemID.Pendant_RainbowTree;
				rule.NumCatsUnlocked = 1;
				rule.ChallengeUnlocked = ChallengeID.Tricks_Tutorial_PlayDead;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}
			
			{
				var rule = new UnlockRule();
				rule.NumCatsUnlocked = 3;
				rule.AllowInTrial = true;
				rules.Add(rule);
			}
			
			// Every rule sets AllowInTrial, so trial mode does not block them. Running rules.Count
			// passes, nine here, lets the chains settle even when a prerequisite comes from a rule
			// listed later. The list is already ordered so that each rule's prerequisite comes
			// from an earlier one.
			for(uint day = 0; day < rules.Count; ++day)
			{
				var cache = new GameStateCache();
				foreach (var rule in rules)
				{
					rule.Apply(cache);
				}
			}

			// The increment leaves NumDaysPlayed at least 1, which the Marbled rule needs.
			GameState.NumDaysPlayed++;
			
			// Win challenges to test these rules
			GameState.UnlockedChallenges[ChallengeID.BallGame_Easy].FinishGame(0, ChallengeHistory.Medal.Silver);
			GameState.UnlockedChallenges[ChallengeID.BallGame_Hard].FinishGame(0, ChallengeHistory.Medal.Bronze);
			
			// If those results become the challenges' best medals, this cache counts bronze 2,
			// silver 1, gold 0. That passes the silver-medal and Marbled rules but not the
			// gold-medal collar rule.
			var finalCache = new GameStateCache();			
			foreach (var rule in rules)
			{
				rule.Apply(finalCache);
			}
			
			// Resets the queues and the game state so the test leaves no unlocks behind.
			Clear();
			GameState.Clear();
		}

		public class GameStateCache
		{
			public uint NumBronzeMedalsWon = 0;
			public uint NumSilverMedalsWon = 0;
			public uint NumGoldMedalsWon = 0;

			public GameStateCache()
			{
				foreach (var challenge in GameState.UnlockedChallenges)
				{
					switch (challenge.Value.BestMedal)
					{
						// The fall-through makes a medal count toward every lower tier as well.
						// For example, one gold and one bronze give gold 1, silver 1, bronze 2.
						// Any other BestMedal value is not counted.
						case ChallengeHistory.Medal.Gold: NumGoldMedalsWon++; goto case ChallengeHistory.Medal.Silver;
						case ChallengeHistory.Medal.Silver: NumSilverMedalsWon++; goto case ChallengeHistory.Medal.Bronze;
						case ChallengeHistory.Medal.Bronze: NumBronzeMedalsWon++; break;
					}
				}
			}
		}

        public class UnlockRule
        {
			// Unlock flags and items
			[XmlElement]
			public UnlockableItemID? UnlockItemToShop;
			[XmlElement]
			public UnlockableItemID? UnlockItemToInventory;
            [XmlElement]
            public StackableItemID? UnlockStackableItemToShop;

            [XmlElement]
			public CatID? UnlockCat;
			[XmlElement]
			public ChallengeID? UnlockChallenge;
            [XmlElement]
            public TrickID? UnlockTrick;
			/// <summary>
			/// Only GetUnlocksForRank reads this flag. Test ignores it, so a rank-reward rule also
			/// unlocks through Update once its Rank is reached.
			/// </summary>
			[XmlAttribute]
			public bool IsRankReward;

			// Rule components
			[XmlElement]
			public UnlockableItemID? HasVisitedEnvironment;
			[XmlElement]
			public uint? Rank;
            [XmlElement]
            public uint? NumCatsUnlocked;
			[XmlElement]
			public uint? NumDaysPlayed;
			[XmlElement]
			public uint? NumChallengesUnlocked;
			[XmlElement]
			public uint? NumBronzeMedalsWon;
			[XmlElement]
			public uint? NumSilverMedalsWon;
			[XmlElement]
			public uint? NumGoldMedalsWon;
			[XmlElement]
			public ChallengeID? ChallengeUnlocked;
			[XmlElement]
			public ChallengeID? ChallengeUnlocked2;
			[XmlElement]
			public ChallengeID? ChallengeUnlocked3;
			[XmlElement]
			public ChallengeID? ChallengeReachedBronze;
			[XmlElement]
			public ChallengeID? ChallengeReachedBronze2;
			[XmlElement]
			public ChallengeID? ChallengeReachedBronze3;
			[XmlElement]
			public ChallengeID? ChallengeReachedSilver;
			[XmlElement]
			public ChallengeID? ChallengeReachedSilver2;
			[XmlElement]
			public ChallengeID? ChallengeReachedSilver3;
			[XmlElement]
			public ChallengeID? ChallengeReachedGold;
			[XmlElement]
			public ChallengeID? ChallengeReachedGold2;
			[XmlElement]
			public ChallengeID? ChallengeReachedGold3;
			[XmlElement]
			public ChallengeID? ChallengeCompleted;
			[XmlElement]
			public ChallengeID? ChallengeCompleted2;
			[XmlElement]
			public ChallengeID? ChallengeCompleted3;

			// Meta-Rules:
			[XmlElement]
			public bool? AllowInTrial;

			private bool TestChallengeMedal(ChallengeID? _condition, ChallengeHistory.Medal _medal)
			{
				// A null condition always passes. Otherwise the challenge must be unlocked and its
				// best medal must be at least _medal in the enum's order; a locked challenge
				// fails.
				return _condition == null || (GameState.UnlockedChallenges.ContainsKey(_condition.Value) &&
					!(GameState.UnlockedChallenges[_condition.Value].BestMedal < _medal));
			}

			public bool Test(GameStateCache _cache)
			{
				// A missing AllowInTrial counts as false, so a rule runs in trial mode only when
				// it sets the flag to true.
				if (AllowInTrial == null || !AllowInTrial.Value) {
					if (GameController.IsTrialMode) {
						return false;
					}
				}

				// The environment counts as visited only if it is unlocked and has been played at
				// least once.
				if (HasVisitedEnvironment != null) {
					if (!GameState.UnlockedItems.ContainsKey(HasVisitedEnvironment.Value) ||
						GameState.UnlockedItems[HasVisitedEnvironment.Value].PlayCount == 0) {
						return false;
					}
				}

				// Each remaining check skips a null field and fails on the first unmet threshold.
				// Comparisons use "less than", so meeting a value exactly passes: NumCatsUnlocked
				// = 2 passes with 2 cats.
				if (Rank != null && XPManager.CurrentRank < Rank.Value) {
					return false;
				}

				if (NumCatsUnlocked != null && GameState.UnlockedCats.Count < NumCatsUnlocked.Value) {
					return false;
				}
				
				if (NumDaysPlayed != null && GameState.NumDaysPlayed < NumDaysPlayed.Value) {
					return false;
				}

				if (NumChallengesUnlocked != null && GameState.UnlockedChallenges.Count < NumChallengesUnlocked.Value) {
					return false;
				}

				// The medal counts come from the snapshot passed in, not from GameState, so they
				// match what Update captured at the start of its pass.
				if (NumBronzeMedalsWon != null && _cache.NumBronzeMedalsWon < NumBronzeMedalsWon.Value) {
					return false;
				}

				if (NumSilverMedalsWon != null && _cache.NumSilverMedalsWon < NumSilverMedalsWon.Value) {
					return false;
				}

				if (NumGoldMedalsWon != null && _cache.NumGoldMedalsWon < NumGoldMedalsWon.Value) {
					return false;
				}

				if (ChallengeUnlocked != null && !GameState.UnlockedChallenges.ContainsKey(ChallengeUnlocked.Value)) {
					return false;
				}

				if (ChallengeUnlocked2 != null && !GameState.UnlockedChallenges.ContainsKey(ChallengeUnlocked2.Value)) {
					return false;
				}

				if (ChallengeUnlocked3 != null && !GameState.UnlockedChallenges.ContainsKey(ChallengeUnlocked3.Value)) {
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedBronze, ChallengeHistory.Medal.Bronze))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedBronze2, ChallengeHistory.Medal.Bronze))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedBronze3, ChallengeHistory.Medal.Bronze))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedSilver, ChallengeHistory.Medal.Silver))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedSilver2, ChallengeHistory.Medal.Silver))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedSilver3, ChallengeHistory.Medal.Silver))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedGold, ChallengeHistory.Medal.Gold))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedGold2, ChallengeHistory.Medal.Gold))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeReachedGold3, ChallengeHistory.Medal.Gold))
				{
					return false;
				}
				
				if (!TestChallengeMedal(ChallengeCompleted, ChallengeHistory.Medal.Completed))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeCompleted2, ChallengeHistory.Medal.Completed))
				{
					return false;
				}

				if (!TestChallengeMedal(ChallengeCompleted3, ChallengeHistory.Medal.Completed))
				{
					return false;
				}

				// Reached only when every set condition holds. A rule with no conditions, if it
				// allows the current trial state, passes on every call.
				return true;
			}
			
			private void Unlock()
			{
				// Each target is handled on its own, and every grant checks ownership first.
				// Applying the same rule again adds nothing and queues nothing twice.
				if (UnlockItemToShop != null) {
					var item = UnlockItemToShop.Value;
					// An item is stocked in the shop only if it is neither owned nor already on
					// sale.
					if (!GameState.UnlockedItems.ContainsKey(item) && !GameState.ShopUnlockableItems.ContainsKey(item)) {
						GameState.AddToShop(item);
						NewShopItems.Enqueue(item);
					}
				}

				if (UnlockItemToInventory != null) {
					var item = UnlockItemToInventory.Value;
					// Granting to the inventory moves the item out of the shop if it is on sale
					// there; otherwise it is unlocked directly.
					if (!GameState.UnlockedItems.ContainsKey(item)) {
						if (GameState.ShopUnlockableItems.ContainsKey(item)) {
							GameState.UnlockAndRemoveFromShop(item);
						} else {
							GameState.UnlockItem(item);
						}
						// Don't bother with the most basic items.  Don't want spam.
						// Assumes shop and inventory IDs are stable
						if ((int)item >= (int)UnlockableItemID.Environment_Beach && (int)item <= (int)UnlockableItemID.Environment_MountainLake) {
							// Items whose numeric ID falls between Environment_Beach and
							// Environment_MountainLake inclusive are queued as environments. The
							// split relies on those enum values being contiguous.
							NewEnvironments.Enqueue(item);
						} else {
							NewItems.Enqueue(item);
						}
					}
				}

                if (UnlockStackableItemToShop != null)
                {
                    var item = UnlockStackableItemToShop.Value;
                    // Only the shop's stackable stock is checked, so a stackable is added and
                    // queued once per game state.
                    if (!GameState.ShopStackableItems.ContainsKey(item))
                    {
                        GameState.AddToShop(item);
						NewStackables.Enqueue(item);
                    }
                }
				
				if (UnlockCat != null) {
					var cat = UnlockCat.Value;
					if (!GameState.UnlockedCats.ContainsKey(cat)) {
						GameState.UnlockCat(cat);
						NewCats.Enqueue(cat);
                    }
				}

				if (UnlockChallenge != null) {
					var challenge = UnlockChallenge.Value;
					if (!GameState.UnlockedChallenges.ContainsKey(challenge)) {
						GameState.UnlockChallenge(challenge);
						NewChallenges.Enqueue(challenge);
                    }
				}

                if (UnlockTrick != null)
                {
                    var trick = UnlockTrick.Value;
                    // Tricks are granted without a queue, so nothing records that they are new.
                    if (!GameState.UnlockedTricks.ContainsKey(trick))
                    {
                        GameState.UnlockTrick(trick);
                    }
                }
			}

			public void Apply(GameStateCache _cache)
			{
				// Test is read-only, and Unlock runs only after every condition has passed, so a
				// rule never grants part of its rewards.
				if (Test(_cache)) {
					Unlock();
				}
			}
		}
    }
}
