/*
 * Holds the live save data in a static GameStateStore and exposes it through static accessors and
 * unlock, shop, reward and score helpers. Load reads gamestate.sav as XML, and in release builds
 * falls back to the backup and then the temp file, repairing the other files from whichever copy
 * parses and validates. Save writes the temp file first and then rotates it into place, keeping
 * the previous save as the backup. A quit timestamp written at save time lets OnRestart add up
 * time spent outside the game, which callers can inspect or drain. In trial mode Save writes the
 * snapshot taken by BackupStateAndClear, carrying over only the current settings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Xml;
using GameCodeShared;

namespace GameCodeShared
{	
    public class GameState
    {
        /// <summary>
        /// Current state, null until Load succeeds or Init runs and again after Clear; the property
        /// accessors and unlock helpers dereference it without a check, so they throw
        /// NullReferenceException while it is null.
        /// </summary>
        private static GameStateStore s_store;
        /// <summary>
        /// Snapshot kept by BackupStateAndClear; in trial mode Save writes this instead of s_store.
        /// </summary>
        private static GameStateStore s_backupSaveStore;

        /// <summary>
        /// The three names form the save rotation: the main file, the previous save kept as backup,
        /// and the temp file that each Save writes first.
        /// </summary>
        static readonly string c_fileName = "gamestate.sav";
        static readonly string c_backupFileName = "gamestate.bak";
        static readonly string c_tempFileName = "gamestate.tmp";
        /// <summary>
        /// Seconds added by OnRestart for each gap between a saved quit time and a load; only
        /// DrainOutOfGameTime resets it.
        /// </summary>
        static float s_timeOutOfGame = 0.0f;
        /// <summary>
        /// Per-breed cat state kept while switching cats so a breed chosen again gets its old state
        /// back; it is not part of GameStateStore, so it lasts only until Clear or Init.
        /// </summary>
        static Dictionary<CatID, CatStateStore> s_catCache = new Dictionary<CatID, CatStateStore>();
		
        public static uint XP
        {
            get { return s_store.m_xp; }
            set { s_store.m_xp = value; }
        }
        public static uint Money
        {
            get { return s_store.m_money; }
            // Caps the balance, so setting 1,200,000 stores 999999; TotalMoneyEarned has no cap.
            set { s_store.m_money = Math.Min(value, 999999u); }
        }
        public static uint TotalMoneyEarned
        {
            get { return s_store.m_totalMoneyEarned; }
            set { s_store.m_totalMoneyEarned = value; }
        }
        public static uint NumPlaySessions
        {
            get { return s_store.m_numPlaySessions; }
            set { s_store.m_numPlaySessions = value; }
        }
        public static uint NumDaysPlayed
        {
            get { return s_store.m_numDaysPlayed; }
            set { s_store.m_numDaysPlayed = value; }
        }
        public static Location.Position HomeCoords
        {
            get { return s_store.m_homeCoords; }
            set { s_store.m_homeCoords = value; }
        }

        // Unity settings
        public static float MusicVolume
        {
            get { return s_store.m_settings.m_musicVolume; }
            set { s_store.m_settings.m_musicVolume = value; }
        }
        public static float EffectVolume
        {
            get { return s_store.m_settings.m_effectVolume; }
            set { s_store.m_settings.m_effectVolume = value; }
        }
        public static bool Vibration
        {
            get { return s_store.m_settings.m_vibration; }
            set { s_store.m_settings.m_vibration = value; }
        }
        public static bool AllowLocationServices
        {
            // The stored value is nullable: null means the player was never asked, and both null
            // and false read as not allowed.
            get { return (s_store.m_settings.m_allowLocationServices.HasValue && s_store.m_settings.m_allowLocationServices.Value == true); }
            set { s_store.m_settings.m_allowLocationServices = value; }
        }
        public static bool HasAskedLocationServicesPermission
        {
            // True once any value, allowed or not, has been stored through the setter above.
            get { return (s_store.m_settings.m_allowLocationServices.HasValue); }
        }
        public static bool HasSeenBraratoIntroMovie
        {
            get { return s_store.m_settings.m_braratoLogoMovieSeen; }
            set { s_store.m_settings.m_braratoLogoMovieSeen = value; }
        }
        public static bool FastBootEnabled
        {
            get { return false; }
            set { s_store.m_settings.m_fastBootEnabled = value; }
        }

        // frontend state
        public static UnlockableItemID HomeEnvironment { 
            get { return s_store.m_homeEnvironment; }
            set { s_store.m_homeEnvironment = value; }
        }
        public static CatStateStore Cat { get { return s_store.m_currentCat; } }
        /// <summary>
        /// These dictionaries are returned by reference, so callers change the stored state
        /// directly.
        /// </summary>
        public static Dictionary<CatID, CatBreedState> UnlockedCats { get { return s_store.m_unlockedCats; } }
        public static Dictionary<TrickID, ItemPlayHistory> UnlockedTricks { get { return s_store.m_unlockedTricks; } }
        public static Dictionary<UnlockableItemID, ItemPlayHistory> UnlockedItems {	get	{ return s_store.m_unlockedItems; } }
        public static Dictionary<ChallengeID, ChallengeHistory> UnlockedChallenges { get { return s_store.m_unlockedChallenges; } }
        public static Dictionary<StackableItemID, StackableState> StackableItems { get { return s_store.m_stackableItems; } }
        public static Dictionary<UnlockableItemID, ShopItemHistory> ShopUnlockableItems { get { return s_store.m_shopUnlockableItems; } }
        public static Dictionary<StackableItemID, ShopItemHistory> ShopStackableItems { get { return s_store.m_shopStackableItems; } }
        public static Dictionary<XPRewardType, uint> XPRewardCounts { get { return s_store.m_xpRewardCounts; } }
        public static Dictionary<MiniGameID, MiniGameHistory> HighScores { get { return s_store.m_highScores; } }

        public static void UpdateDaysPlayed()
        {
            // Compares calendar dates only, so many sessions on one day count once and days
            // without play add nothing; the result counts distinct days played, not days elapsed.
            if (s_store.m_lastDayPlayed != DateTime.Now.Date)
            {
                s_store.m_lastDayPlayed = DateTime.Now.Date;
                s_store.m_numDaysPlayed++;
            }
        }
        public static void UnlockCat(CatID _catBreed)
        {
            // Assigning a fresh record means unlocking an already unlocked breed resets its name
            // and play history.
            UnlockedCats[_catBreed] = new CatBreedState();
        }
        public static void UnlockChallenge(ChallengeID _challenge)
        {
            UnlockedChallenges[_challenge] = new ChallengeHistory();
        }
        /// <summary>
        /// Same overwrite rule as the other unlock helpers: re-unlocking an item resets its play
        /// count to zero.
        /// </summary>
        public static void UnlockItem(UnlockableItemID _item)
        {
            UnlockedItems[_item] = new ItemPlayHistory();
        }
        public static void AddItem(StackableItemID _item)
        {
            // The first add creates the entry with a count of zero, so the AddOne below leaves a
            // new item at 1.
            if (!StackableItems.ContainsKey(_item))
            {
                StackableItems[_item] = new StackableState();
            }
            StackableItems[_item].AddOne();
        }
        public static void UnlockTrick(TrickID _trick)
        {
            UnlockedTricks[_trick] = new ItemPlayHistory();
        }
        public static void AddToShop(UnlockableItemID _item)
        {
            // Replaces any existing entry, so adding an item again marks it New again.
            s_store.m_shopUnlockableItems[_item] = new ShopItemHistory();
            s_store.m_shopUnlockableItems[_item].New = true;
        }
        public static void AddToShop(StackableItemID _item)
        {
            s_store.m_shopStackableItems[_item] = new ShopItemHistory();
            s_store.m_shopStackableItems[_item].New = true;
        }
        public static void UnlockAndRemoveFromShop(UnlockableItemID _item)
        {
            // Removing from the shop before unlocking keeps the GameStateStore.IsValid rule that
            // no item is both unlocked and in the shop.
            s_store.m_shopUnlockableItems.Remove(_item);
            UnlockItem(_item);
        }
        public static void ChooseNewCat(CatID _catBreed)
        {
            // Stores the outgoing cat under its breed before switching, so choosing that breed
            // later restores the same object.
            s_catCache[s_store.m_currentCat.Breed] = s_store.m_currentCat;
            // Reuse any saved state, so you don't lose who you have been partnered with.
            if (s_catCache.ContainsKey(_catBreed))
            {
                s_store.m_currentCat = s_catCache[_catBreed];
            }
            else
            {
                s_store.m_currentCat = new CatStateStore();
                s_store.m_currentCat.Breed = _catBreed;
            }
            // UnlockedCats is indexed directly, so the breed must already be unlocked or the
            // Dictionary indexer throws KeyNotFoundException; each call adds one to that breed's
            // play count.
            UnlockedCats[_catBreed].History.Touch();
        }
        public static void UnchooseCat()
        {
            // Reverses one Touch for the current breed; the play count does not go below zero.
            UnlockedCats[s_store.m_currentCat.Breed].History.Untouch();
        }

        // Misc utils
        private static IsolatedStorageFile GetFileStore()
        {
            // Every file helper below opens the per-user isolated store through this call.
            return IsolatedStorageFile.GetUserStoreForApplication();
        }

        // Rewards
        public static void GiveXPReward(XPRewardType _type)
        {
            // The first reward of a type records 1; later ones increment it.
            if (XPRewardCounts.ContainsKey(_type))
            {
                XPRewardCounts[_type]++;
            }
            else
            {
                XPRewardCounts[_type] = 1;
            }
        }

		// High scores
		public static void FinishFreePlayGame(MiniGameID _game, uint _score)
        {
            // Creates the record on the first finished game; FinishGame replaces the high score
            // only when the new score is strictly greater, and counts that as a high score won.
            if (!s_store.m_highScores.ContainsKey(_game))
            {
                s_store.m_highScores[_game] = new MiniGameHistory();
            }
            s_store.m_highScores[_game].FinishGame(_score);
        }
		public static uint FreePlayHighScore(MiniGameID _game)
        {
            // Games never finished report 0.
            return (s_store.m_highScores.ContainsKey(_game) ? s_store.m_highScores[_game].HighScore : 0);
        }
		
        public static float InspectOutOfGameTime()
        {
            // Reads the accumulated time without resetting it.
            Dbg.Log("Inspecting out-of-game time: " + s_timeOutOfGame);
            return s_timeOutOfGame;
        }

        public static float DrainOutOfGameTime()
        {
            Dbg.Log("Draining out-of-game time: " + s_timeOutOfGame);
            // Returns the accumulated seconds and resets them, so each gap is handed out once.
            float time = s_timeOutOfGame;
            s_timeOutOfGame = 0.0f;
            return time;
        }

        public static void MarkAchievementEarned(AchievementID _id)
        {
            // bandaid, not sure why the JNI call can happen before the game state is loaded
            if (s_store != null && s_store.m_settings != null && s_store.m_settings.m_earnedAchievements != null)
            {
                // The dictionary is used as a set: only the key matters, and marking the same
                // achievement twice keeps one entry.
                s_store.m_settings.m_earnedAchievements[_id] = new object();
            }
        }

        public static bool IsAchievementEarned(AchievementID _id)
        {
            // bandaid, not sure why the JNI call can happen before the game state is loaded
            if (s_store != null && s_store.m_settings != null && s_store.m_settings.m_earnedAchievements != null)
            {
                // Returns false while no state is loaded, not only when the achievement was never
                // earned.
                return s_store.m_settings.m_earnedAchievements.ContainsKey(_id);
            }
            else
            {
                return false;
            }
        }

        // Persisted load and save
        public static void Load()
        {
            Load_Unity();
        }

        static void Load_Unity()
        {
            // A null result covers a missing file, bad XML, a failed deserialisation and a store
            // that fails IsValid.
            GameStateStore store = LoadFile(c_fileName);

            // let development builds continue to use the save file, let Trial builds make a backup incase they corrupt it
            // this happens automatically on the Save side, where all SavedGame write attempts are atomic
            if (UnityEngine.Debug.isDebugBuild)
            {
                // Dev builds can use the save file
            }
            else
            {
                // Release builds must use the backup file if the save file has become corrupt
                if (store == null)
                {
                    // Release builds only: the backup holds the save from before the last
                    // completed Save.
                    store = LoadFile(c_backupFileName);
                    if (store != null)
                    {
                        // The backup was readable, so it is copied over the unreadable main file.
                        CopyFile(c_fileName, c_backupFileName);
                    }
                    else
                    {
                        // last resort - the temp file **should** always be valid
                        store = LoadFile(c_tempFileName);
                        if (store != null)
                        {
                            // Restores the main file from the temp copy, then moves the temp file
                            // into the backup slot.
                            CopyFile(c_fileName, c_tempFileName);
                            MoveFile(c_backupFileName, c_tempFileName);
                        }
                    }
                }
            }

            // When every file fails, s_store keeps whatever it held before, which may be null.
            if (store != null)
            {
                s_store = store;
                // Runs OnRestart so time since the saved quit is counted as soon as state is
                // loaded.
                OnRestart();
            }
        }
        public static void OnRestart()
        {
            if (s_store != null && s_store.m_lastQuitTimeValid)
            {
                // Adds the seconds between the quit time stamped by OnSave and now; a save stamped
                // five minutes earlier adds 300.
                s_timeOutOfGame += (float)(DateTime.Now - s_store.m_lastQuitTime).TotalSeconds;
                // Clearing the flag stops the same gap being counted again if OnRestart runs twice
                // before the next save.
                s_store.m_lastQuitTimeValid = false;
                Dbg.Log("Total time out of game: " + s_timeOutOfGame);
            }
        }
        
        public static void Save()
        {
            GameStateStore store = null;
            // Trial mode writes the snapshot from BackupStateAndClear with the live settings
            // attached, so only settings changes reach disk; without a snapshot nothing is saved.
            if (GameController.IsTrialMode)
            {
                // In trial mode, keep backup state unchanged, but update the settings.
                if ((s_backupSaveStore != null) && (s_store != null))
                {
                    // Assigns the same SettingsStore object, so from here on the snapshot and the
                    // live state share their settings.
                    s_backupSaveStore.m_settings = s_store.m_settings;
                    store = s_backupSaveStore;
                }
            }
            else
            {
                store = s_store;
            }

            // Only save if we actually have new info
            if (store != null)
            {
                // The full new save goes to the temp file first, so a write that throws leaves the
                // main and backup files untouched.
                SaveFile(c_tempFileName, store);

                // The current main file becomes the backup, then the temp file becomes the main
                // file; if the process stops between the two moves there is no main file and Load
                // recovers from the backup.
                MoveFile(c_backupFileName, c_fileName);
                MoveFile(c_fileName, c_tempFileName);
            }
        }
        /// <summary>
        /// Destination comes first and source second, matching the calls in Load_Unity and Save.
        /// </summary>
        static void CopyFile(string _dest, string _src)
        {
            CopyFile_Unity(_dest, _src);
        }
        static void CopyFile_Unity(string _dest, string _src)
        {
            IsolatedStorageFile store = GetFileStore();
            // A missing source is skipped without error, leaving the destination as it was.
            if (store.FileExists(_src))
            {
                store.CopyFile(_dest, _src); // this CopyFile method simply deletes destination and copies file over it
            }
        }
        static void MoveFile(string _dest, string _src)
        {
            IsolatedStorageFile store = GetFileStore();
            // Same skip as CopyFile_Unity when the source file does not exist.
            if (store.FileExists(_src))
            {
                store.MoveFile(_dest, _src); // this MoveFile simply deletes destination and moves file over it
            }
        }
        static GameStateStore LoadFile(string _name)
        {
            Dbg.Log("LoadFile: " + _name);

            IsolatedStorageFile store = GetFileStore();
            // A missing file falls through to the null return at the end, the same result as a
            // corrupt one.
            if (store.FileExists(_name))
            {
                string text;
                // The whole file is read into a string so it can be parsed twice, once to check it
                // and once to deserialise it.
                using (Stream stream = store.OpenFile(_name, FileMode.Open))
                {
                    var reader = new StreamReader(stream);
                    text = reader.ReadToEnd();
                }
                
                TextReader textReader = new StringReader(text);
                XmlReader xmlReader = null;
                try
                {
                    // Use a strict reader to work out if the save data is valid
                    xmlReader = XmlReader.Create(textReader, XmlFileUtils.GetXmlReaderSettings(true));
                    // Reading every node with the strict settings from XmlFileUtils is the whole
                    // check; nothing read here is kept.
                    while (xmlReader.Read())
                    {
                    }
                }
                catch (XmlException e)
                {
                    Dbg.Log("XML parsing error: " + e);
                    Dbg.Log("  Bad file name: " + _name);
                    Dbg.Log("  Bad file contents: " + text);
                    xmlReader.Close();
                    textReader.Close();
                    return null;
                }
                catch
                {
                    // do nothing
                }
                // Reached on success and after any non-XML exception, which was swallowed, so
                // deserialisation is still attempted.
                if (xmlReader != null)
                {
                    xmlReader.Close();
                }
                textReader.Close();

                // Then create an actual XmlSerializer and deserialise from the stream.
                textReader = new StringReader(text);
                XmlSerializer serializer = new XmlSerializer(typeof(GameStateStore));
                GameStateStore value = null;
                try
                {
                    // An exception here is logged and leaves value null.
                    value = (GameStateStore)serializer.Deserialize(textReader);
                }
                catch (Exception e)
                {
                    Dbg.Log(e);
                    Dbg.Log("Failed to read '" + _name + "': deserialization failed.");
                }
                
                // With Xml exceptions in dictionary loading, we have to cope with them with a hack
                if (Utils.DeserialisationErrorHack.CheckForError())
                {
                    // An error reported by Utils.DeserialisationErrorHack discards the store even
                    // when Deserialize returned one.
                    Dbg.Log("Failed to read '" + _name + "': DeserialisationErrorHack indicated an error.");
                    value = null;
                }

                textReader.Close();

                if (value != null)
                {
                    // Well-formed but inconsistent data, such as a current cat whose breed is not
                    // unlocked or an item both unlocked and in the shop, is rejected here.
                    if (value.IsValid())
                    {
                        Dbg.Log("Read ok: " + _name);
                        return value;
                    }
                    else
                    {
                        Dbg.Log("Failed to read '" + _name + "': save file was inconsistent.");
                    }
                }
            }

            return null;
        }
        static void SaveFile(string _name, GameStateStore _store)
        {
            Dbg.Log("SaveFile: " + _name);
            IsolatedStorageFile store = GetFileStore();
            if (store.FileExists(_name))
            {
                // Deletes the old file first so CreateFile starts from an empty file.
                store.DeleteFile(_name);
            }
            // Stamps the quit time and its valid flag into the store before it is serialised;
            // OnRestart later measures from that time.
            _store.OnSave();

            using (Stream stream = store.CreateFile(_name))
            {
                using (BufferedStream buffered_stream = new BufferedStream(stream))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(GameStateStore));
                    serializer.Serialize(buffered_stream, _store);
                }
            }

            // Debug builds reload the written file through LoadFile, so a store failing the XML
            // check or IsValid is reported at once.
            if (UnityEngine.Debug.isDebugBuild)
            {
                Dbg.Log("Test loading: " + _name);
                GameStateStore test_store = LoadFile(_name);
                if (test_store == null)
                {
                    UnityEngine.Debug.LogError("Save error, please report ASAP.");
                }
            }
        }

        public static void Clear()
        {
            // Also drops the cached cats; the accessors above then throw until Load or Init
            // supplies a store.
            s_store = null;
            s_catCache.Clear();
        }

        public static void Init()
        {
            // Starts a fresh store but carries the old settings over, so volumes, permissions and
            // earned achievements survive the reset.
            GameStateStore old_store = s_store;
            s_store = new GameStateStore();
            if (old_store != null)
            {
                s_store.m_settings = old_store.m_settings;
            }
            s_catCache.Clear();
            // Resets the stored fast-boot flag in the carried-over settings.
            FastBootEnabled = false;
        }
        public static void BackupStateAndClear()
        {
            // The same object, not a copy, is kept for trial-mode Save; Clear then nulls s_store,
            // so Load or Init must follow before the accessors are used.
            s_backupSaveStore = s_store;
            Clear();
        }

        /// <summary>
        /// The Conditional attribute removes calls to this method from builds compiled without the
        /// DEBUG symbol.
        /// </summary>
        [System.Diagnostics.Conditional("DEBUG")]
        public static void UnitTest()
        {
            // Init discards the current store except its settings, and the final Clear leaves no
            // store loaded.
            Init();

            // Test all the ways to access state do the right thing,
            // including the divisions between _unlocked and _shop lists.

            UnlockCat(Cat.Breed);
            // A default store has TigerBengal, Collar_None, Pendant_None and Environment_Glade, so
            // unlocking these lets it pass IsValid.
            UnlockItem(Cat.Collar);
            UnlockItem(Cat.Pendant);
            UnlockItem(HomeEnvironment);

            AddToShop(UnlockableItemID.FlyingDisc_UFO);
            AddToShop(UnlockableItemID.Collar_Denimblue);
            AddToShop(UnlockableItemID.Pendant_Cat);
            AddToShop(StackableItemID.Food_FishyKibble);

            // FlyingDisc_UFO moves from the shop to unlocked; the other three shop entries stay
            // locked.
            UnlockAndRemoveFromShop(UnlockableItemID.FlyingDisc_UFO);
            UnlockItem(UnlockableItemID.FlyingDisc_BowlerShamrock);

            // The banana count goes 1, 2, 3 and then back down to 1, with a play count of 2.
            AddItem(StackableItemID.Food_Banana);
            StackableItems[StackableItemID.Food_Banana].AddOne();
            StackableItems[StackableItemID.Food_Banana].AddOne();

            StackableItems[StackableItemID.Food_Banana].UseOneAndTouch();
            StackableItems[StackableItemID.Food_Banana].UseOneAndTouch();

            UnlockChallenge(ChallengeID.Tricks_Tutorial_PlayDead);
            UnlockedChallenges[ChallengeID.Tricks_Tutorial_PlayDead].History.Touch();
            // Medal and score are each kept at their best: after both calls the high score is 23
            // and the medal is Silver.
            UnlockedChallenges[ChallengeID.Tricks_Tutorial_PlayDead].FinishGame(23, ChallengeHistory.Medal.Bronze);
            UnlockedChallenges[ChallengeID.Tricks_Tutorial_PlayDead].FinishGame(9, ChallengeHistory.Medal.Silver);

            // Test save and load file
            SaveFile("gamesave.test", s_store);
            // SaveFile already reloads in debug builds; clearing and loading the test file checks
            // the round trip again.
            Clear();

            // A null result here means the written store failed parsing, deserialisation or
            // IsValid.
            s_store = LoadFile("gamesave.test");
            Clear();
        }
    }
}
