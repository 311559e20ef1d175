using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using GameCodeShared;

namespace GameCodeShared {
    // Player state that is common to all cats.
    //
    // This must be fully forward and backwards compatible with older:
    //  - binaries of the game, and
    //  - saved states of the game
    // THIS MEANS:  NEVER REMOVE, OR RENAME FIELDS!!!
    public class SettingsStore
    {
        /// <summary>
        /// Only key presence matters; values are placeholder objects.
        /// </summary>
        public class AchievementDict : Utils.SerialisableDictionary<AchievementID, object> { }

        public float m_musicVolume = 1.0f;
        public float m_effectVolume = 1.0f;
        public bool m_vibration = true;

        /// <summary>
        /// Null means the player was never asked, which HasAskedLocationServicesPermission relies
        /// on.
        /// </summary>
        public bool? m_allowLocationServices;

        public bool m_braratoLogoMovieSeen;
        public bool m_fastBootEnabled = false;

        public AchievementDict m_earnedAchievements = new AchievementDict();
    }

    // Player state that is specific to each cat.
    //
    // This must be fully forward and backwards compatible with older:
    //  - binaries of the game, and
    //  - saved states of the game
    // THIS MEANS:  NEVER REMOVE, OR RENAME FIELDS!!!
    public class CatStateStore
    {
        public System.Boolean initialised;
        public System.Boolean OutOfGameDesireRatesValid;

        private CatID m_breed = CatID.TigerBengal;
        private UnlockableItemID m_collar = UnlockableItemID.Collar_None;
        private UnlockableItemID m_pendant = UnlockableItemID.Pendant_None;

        /// <summary>
        /// Indexed by CatDesireID. The properties below and GetGreatestDesire assume exactly five
        /// desires.
        /// </summary>
        public float[] Desires = new float[5];
        public float[] OutOfGameDesireRates = new float[5];

        public bool HasDesire(CatDesireID _desire)
        {
            // A desire counts once it reaches 1.0.
            return (Desires[(int)_desire] >= 1.0f);
        }

        public CatDesireID GetGreatestDesire()
        {
            int best = 0;
            // Values are capped at 1.0 before comparing, and only a strictly larger value replaces
            // the best. Example: 1.2 at index 2 and 1.5 at index 3 both cap to 1.0, so index 2 is
            // kept.
            float bestCappedDesire = Mathf.Min(1.0f, Desires[(int)CatDesireID.Thirst]);
            for (int i = 1; i < 5; i++) {
                float cappedDesire = Mathf.Min(1.0f, Desires[i]);
                if (cappedDesire > bestCappedDesire) {
                    best = i;
                    bestCappedDesire = Mathf.Min(1.0f, Desires[i]);
                }
            }
            return (CatDesireID)best;
        }

        public CatID Breed { get { return m_breed; } set { m_breed = value; } }
        public UnlockableItemID Collar { get { return m_collar; } set { m_collar = value; } }
        public UnlockableItemID Pendant { get { return m_pendant; } set { m_pendant = value; } }
        
        // Desires
        public float Hunger { get { return Desires[(int)CatDesireID.Hunger]; } set { Desires[(int)CatDesireID.Hunger] = value; } }
        public float Thirst { get { return Desires[(int)CatDesireID.Thirst]; } set { Desires[(int)CatDesireID.Thirst] = value; } }
        public float Affection { get { return Desires[(int)CatDesireID.Affection]; } set { Desires[(int)CatDesireID.Affection] = value; } }
        public float Playfulness { get { return Desires[(int)CatDesireID.Playfulness]; } set { Desires[(int)CatDesireID.Playfulness] = value; } }
        public float Dirtiness { get { return Desires[(int)CatDesireID.Dirtiness]; } set { Desires[(int)CatDesireID.Dirtiness] = value; } }

        public bool IsHungry { get { return HasDesire(CatDesireID.Hunger); } }
        public bool IsThirsty { get { return HasDesire(CatDesireID.Thirst); } }
        public bool IsAffectionate { get { return HasDesire(CatDesireID.Affection); } }
        public bool IsPlayful { get { return HasDesire(CatDesireID.Playfulness); } }
        public bool IsDirty { get { return HasDesire(CatDesireID.Dirtiness); } }
    }
    
    // Top level data store.
    //
    // This must be fully forward and backwards compatible with older:
    //  - binaries of the game, and
    //  - saved states of the game
    // THIS MEANS:  NEVER REMOVE, OR RENAME FIELDS!!!
    public class GameStateStore
    {
        public GameStateStore()
        {
            // Nothing
        }

        /// <summary>
        /// Valid only when the current cat's breed, collar, pendant and the home environment are
        /// all unlocked. A freshly constructed store has empty dictionaries and fails until these
        /// are added.
        /// </summary>
        public bool IsValid()
        {
            // Check current cat information is consistent
            if ((m_currentCat == null)
                || (m_unlockedCats == null)
                || (false == m_unlockedCats.ContainsKey(m_currentCat.Breed))
                || (m_unlockedItems == null)
                || (false == m_unlockedItems.ContainsKey(m_currentCat.Collar))
                || (false == m_unlockedItems.ContainsKey(m_currentCat.Pendant))
                || (false == m_unlockedItems.ContainsKey(m_homeEnvironment))
                )
            {
                return false;
            }

            // Check we don't have TWO copies of an item (i.e. locked in the shop, as well as unlocked)
            foreach (UnlockableItemID item in m_unlockedItems.Keys)
            {
                // A null shop dictionary also fails, since the check above guarantees at least one
                // unlocked item.
                if ((m_shopUnlockableItems == null) || (m_shopUnlockableItems.ContainsKey(item)))
                {
                    return false;
                }
            }

            return true;
        }

        public void OnSave()
        {
            // Read back by OnRestart to add the time spent out of the game.
            m_lastQuitTime = DateTime.Now;
            m_lastQuitTimeValid = true;
        }

        // We need a xml serialisable dictionary interface for things we need to persist.
        // XmlSerializer still doesn't support IDictionary, so we make custom dictionary classes
        // and use them to wrap XmlSerializer->IDictionary.
        //
        public class CatDict : Utils.SerialisableDictionary<CatID, CatBreedState> { }
        public class TrickDict : Utils.SerialisableDictionary<TrickID, ItemPlayHistory> { }
        public class UnlockDict : Utils.SerialisableDictionary<UnlockableItemID, ItemPlayHistory> { }
        public class ChallengeDict : Utils.SerialisableDictionary<ChallengeID, ChallengeHistory> { }
        public class StackDict : Utils.SerialisableDictionary<StackableItemID, StackableState> { }
        public class ShopUDict : Utils.SerialisableDictionary<UnlockableItemID, ShopItemHistory> { }
        public class ShopSDict : Utils.SerialisableDictionary<StackableItemID, ShopItemHistory> { }
        public class RewardDict : Utils.SerialisableDictionary<XPRewardType, uint> { }
        public class HighScoreDict : Utils.SerialisableDictionary<MiniGameID, MiniGameHistory> { }

        /// <summary>
        /// XmlSerializer builds the store through the constructor, so these initial values stand in
        /// for any field an older save leaves out.
        /// </summary>
        public uint m_xp;
        public uint m_money;
        public uint m_totalMoneyEarned;
        public uint m_numPlaySessions;
        public uint m_numDaysPlayed;
        public SettingsStore m_settings = new SettingsStore();

        public bool m_lastQuitTimeValid;
        /// <summary>
        /// Starts at today, so a new store's first UpdateDaysPlayed call does not count a day.
        /// </summary>
        public DateTime m_lastDayPlayed = DateTime.Now.Date;
        public DateTime m_lastQuitTime = DateTime.Now;

        public Location.Position m_homeCoords = null;
        /// <summary>
        /// Must also be a key in m_unlockedItems for IsValid to pass.
        /// </summary>
        public UnlockableItemID m_homeEnvironment = UnlockableItemID.Environment_Glade;

        /// <summary>
        /// IsValid requires this cat's breed to be a key in m_unlockedCats.
        /// </summary>
        public CatStateStore m_currentCat = new CatStateStore();
        public CatDict m_unlockedCats = new CatDict();
        public TrickDict m_unlockedTricks = new TrickDict();
        public UnlockDict m_unlockedItems = new UnlockDict();
        public ChallengeDict m_unlockedChallenges = new ChallengeDict();
        public StackDict m_stackableItems = new StackDict();
        public ShopUDict m_shopUnlockableItems = new ShopUDict();
        public ShopSDict m_shopStackableItems = new ShopSDict();
        public RewardDict m_xpRewardCounts = new RewardDict();
        public HighScoreDict m_highScores = new HighScoreDict();
    };
}
