using System;
using GameCodeShared;
using Location;
using Resource;
using UnityEngine;

namespace GameCodeShared
{
	/// <summary>
	/// Various utility functions that depend on the game having global data.
	/// </summary>
	/// 
	/// This used to contain all sorts of miscellaneous code, which has since been moved into new
	/// classes as part of a general tidy-up. All that remains are functions that need to access
	/// the global state or perform at least two separate aspects of game logic. If something can
	/// be moved out of here, please do so!

	public class GameController
	{
		static uint s_mainInteractionEntryCount = 0; // N.B. Set to zero in EnsureGameState()
		const uint c_autoSaveDelay = 1;

		public static Location.Locator Locator { get; set; }
		private static Resource.ResourceManager m_resManager;

		public static Resource.ResourceManager ResManager
		{
			get
			{
				if (m_resManager == null)
				{
					m_resManager = new Resource.ResourceManager();
				}
				return m_resManager;
			}
			set
			{
				m_resManager = value;
			}
		}

		public static bool BlurToBlack { get; set; }

		/// <summary>
		/// The version of the game.
		/// </summary>
		public static string BuildVersion { get; set; }

		/// <summary>
		/// If True, we're playing the latest and greatest version of the game.
		/// </summary>
		/// If false, this is an evaluation copy - see IsTrialMode.
		public static bool IsFinal { get; set; }

		public static bool IsTrialMode { get; set; }

		public static bool ConnectedToGamerServices { get; set; }
		public static bool AllowGamerServices { get; set; }

		private static bool s_doneStartup = false;

		public static string CurrentLanguage { get; private set; }

		public static bool ForceSaveSoon { get; set; }

		private static UnlockableItemID s_loadedEnvironmentMember = UnlockableItemID.Unlockable_None;

		public static UnlockableItemID LoadedEnvironment
		{
			get { return s_loadedEnvironmentMember; }
			private set { s_loadedEnvironmentMember = value; }
		}

		/// <summary>
		/// Any nonzero timeScale reads as not paused. Unpausing always sets 1, not any earlier
		/// scale.
		/// </summary>
		public static bool Paused
		{
			get { return Time.timeScale == 0; }
			set { Time.timeScale = value ? 0 : 1; }
		}

		static bool IsRetinaDisplay()
		{
			// True only when wider than 900 and shorter than 700 pixels.
			if (UnityEngine.Screen.width > 900 && UnityEngine.Screen.height < 700)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// The startup block runs once per process. The Locator check runs on every call.
		/// </summary>
		public static void EnsureGameState()
		{
			if (!s_doneStartup)
			{
				s_doneStartup = true;

				if (IsTrialMode)
				{
					// SetupTrialBackupGame runs its own SetupNewGame and backs that up, so the
					// next SetupNewGame starts from fresh defaults.
					SetupTrialBackupGame();
				}

				SetupNewGame();
				// Load overwrites the defaults set just above. NumPlaySessions and resource
				// loading must follow it so they use saved values.
				GameState.Load();
				GameState.NumPlaySessions++;
				SetLanguage(LocalisedText.GetNaturalLanguage());
				
				LoadGameStateResources();

				// Initial games (i.e. those having no save file) will not be attached to Gamer Services. We can't
				// create game data before being attached, so defer initialisation until we have a GameState.
				AchievementManager.Initialise();
			}

			if (Locator == null)
			{
				Locator = new Location.Locator_Unity();
			}
		}

		public static void ResetGame()
		{
			// Unloading uses the current cat's collar, pendant and environment. It must run before
			// SetupNewGame replaces them.
			UnloadGameStateResources();
			UnlockManager.Clear();
			XPManager.Clear();
			MoneyManager.Clear();
			SetupNewGame();
			LoadGameStateResources();
		}

		public static void OnStartingMainInteraction()
		{
			GameState.UpdateDaysPlayed();
			MiniGameSetup.Challenge = null;
			AchievementManager.EnsureEnvironmentAward(GameState.HomeEnvironment);
			AchievementManager.TestAward(AchievementID.PiecesofFlair);
			AchievementManager.TestAward(AchievementID.WildlifeGuru);
			AchievementManager.TestAward(AchievementID.TreasureHunter);
			WriteToLeaderboard();

			// With c_autoSaveDelay at 1, n % 1 is always 0, so every entry saves. With 3 it would
			// save on every third entry.
			if (ForceSaveSoon || (++s_mainInteractionEntryCount % c_autoSaveDelay) == 0)
			{
				GameState.Save();
				ForceSaveSoon = false;
				s_mainInteractionEntryCount = 0;
			}
		}

		public static void IssuePlayerRewards()
		{
			XPManager.Update();
			UnlockManager.Update();
			AchievementManager.TestAward(AchievementID.WildlifeGuru);
		}

		/// <summary>
		/// Change the global language of the game, mostly for localised text. The game is primarily
		/// running either in the native language, or in English (as set by GetNaturalLanguage()), but the
		/// user might be playing one game through a BadgePed and wish to select a specific language.
		/// </summary>
		public static void SetLanguage(string _langCode)
		{
			// A null code falls back to "en". CurrentLanguage is read back from what LocalisedText
			// reports as loaded, not from _langCode.
			if (_langCode == null)
			{
				// If language not safe or could not be parsed
				_langCode = "en";
			}

			LocalisedText.SafeLoadLanguage(_langCode);
			CurrentLanguage = LocalisedText.LoadedLanguage;
		}

		/// <summary>
		/// The IDs of the allowed starting cats in a new game.
		/// </summary>
		/// 
		/// We can't simply unlock all cats from array, because new games must start with the default
		/// environment unlocked.
		public static CatID[] InitialCats
		{
			get
			{
				// A new array is returned on each access, so callers cannot alter the defaults.
				return new CatID[] { CatID.Cheetah, CatID.LionAfrican, CatID.JaguarBlack, CatID.LeopardAfrican, CatID.TigerBengal };
			}
		}

		/// <summary>
		/// The IDs of the unlockables that players should be given when starting a new game.
		/// </summary>
		public static UnlockableItemID[] InitialItems
		{
			get
			{
				return new UnlockableItemID[] { UnlockableItemID.Trick_Whistle, UnlockableItemID.Bowl_Food, UnlockableItemID.Bowl_Water, UnlockableItemID.Camera, UnlockableItemID.Collar_None, UnlockableItemID.Pendant_None };
			}
		}

		public static UnlockableItemID InitialEnvironment
		{
			get
			{
				return UnlockableItemID.Environment_Glade;
			}
		}

		/// <summary>
		/// Reset the profile with an initial set of starter items. This should be run before attempting to load an existing
		/// save file. Loading then overwrites the state set up within this function.
		/// </summary>
		public static void SetupNewGame()
		{
			GameState.Init();

			foreach (CatID catID in InitialCats)
			{
				GameState.UnlockCat(catID);
			}
			foreach (UnlockableItemID id in InitialItems)
			{
				GameState.UnlockItem(id);
			}
			// Relies on the food and drink IDs being contiguous in enum order between these
			// bounds.
			for (StackableItemID iter = StackableItemID.Food_Banana; iter <= StackableItemID.Food_ChickenDrumstick; ++iter)
			{
				GameState.AddToShop(iter);
			}
			for (StackableItemID iter = StackableItemID.Drink_Water; iter <= StackableItemID.Drink_Milk; ++iter)
			{
				GameState.AddToShop(iter);
			}
			GameState.UnlockItem(InitialEnvironment);
			GameState.AddToShop(UnlockableItemID.Cleaning_SpongePaw);
			GameState.AddToShop(UnlockableItemID.SmallBall_CricketRed);
			GameState.AddToShop(UnlockableItemID.SmallBall_MarvinYellow);
			GameState.AddToShop(UnlockableItemID.Collar_LeatherBrown);
			GameState.AddToShop(UnlockableItemID.Collar_LeatherBlue);
			GameState.AddToShop(UnlockableItemID.Collar_ChainMetal);
			GameState.AddToShop(UnlockableItemID.Pendant_PawMetal);
			GameState.AddToShop(UnlockableItemID.Pendant_Bone);
			GameState.AddToShop(UnlockableItemID.Pendant_CatWooden);
			GameState.AddItem(StackableItemID.Food_MeatyKibble);
			GameState.AddItem(StackableItemID.Drink_Water);
			GameState.Money = 0;

			GameState.HomeEnvironment = InitialEnvironment;
			GameState.UnlockedItems[GameState.HomeEnvironment].Touch();
			GameState.UnlockedItems[UnlockableItemID.Collar_None].Touch();
			GameState.UnlockedItems[UnlockableItemID.Pendant_None].Touch();
			UnlockManager.Update();
			UnlockManager.Clear();
		}

		private static void SetupTrialBackupGame()
		{
			SetupNewGame();
			GameState.BackupStateAndClear();
		}


		static void LoadCatResources(CatID _id)
		{
		}

		static void UnloadCatResources(CatID _id)
		{
		}

		static void LoadCollarResources(UnlockableItemID _id)
		{
			ResManager.LoadSeparateGroup(_id.ToString());
		}

		static void UnloadCollarResources(UnlockableItemID _id)
		{
			ResManager.UnloadSeparateGroup(_id.ToString());
		}

		static void LoadPendantResources(UnlockableItemID _id)
		{
			ResManager.LoadSeparateGroup(_id.ToString());
		}

		static void UnloadPendantResources(UnlockableItemID _id)
		{
			ResManager.UnloadSeparateGroup(_id.ToString());
		}

		static void LoadEnvironmentResources(UnlockableItemID _id)
		{
			ResManager.LoadSeparateGroup(_id.ToString());
			LoadedEnvironment = _id;
			// SetEnvironment only stores the name. Particle customisation for it happens on the
			// next SetParticleSystem call.
			FootstepManager.Get.SetEnvironment(_id.ToString());
		}

		static void UnloadEnvironmentResources()
		{
			// Uses LoadedEnvironment, not a parameter, then resets it to Unlockable_None.
			ResManager.UnloadSeparateGroup(LoadedEnvironment.ToString());
			LoadedEnvironment = UnlockableItemID.Unlockable_None;
		}

		static string GetDirtResGroupName(CatID _breed, UnlockableItemID _env)
		{
			// Beach maps to Sand, Glacier to Snow, everything else to Mud. A breed with dirt map
			// index 2 on the beach gives "Cat_2_Sand".
			string env = _env == UnlockableItemID.Environment_Beach ? "Sand" : (_env == UnlockableItemID.Environment_Glacier ? "Snow" : "Mud");
			return "Cat_" + BreedDatabase.GetDirtMapIdx(_breed) + "_" + env;
		}

		static void LoadDirtResources(CatID _breed, UnlockableItemID _env)
		{
			ResManager.LoadSeparateGroup(GetDirtResGroupName(_breed, _env));
		}

		static void UnloadDirtResources(CatID _breed, UnlockableItemID _env)
		{
			ResManager.UnloadSeparateGroup(GetDirtResGroupName(_breed, _env));
		}

		public static void LoadGameStateResources()
		{
			LoadCollarResources(GameState.Cat.Collar);
			LoadPendantResources(GameState.Cat.Pendant);
			LoadEnvironmentResources(GameState.HomeEnvironment);
			LoadDirtResources(GameState.Cat.Breed, GameState.HomeEnvironment);
		}

		public static void UnloadGameStateResources()
		{
			UnloadCollarResources(GameState.Cat.Collar);
			UnloadPendantResources(GameState.Cat.Pendant);
			UnloadEnvironmentResources();
			UnloadDirtResources(GameState.Cat.Breed, GameState.HomeEnvironment);
		}

		public static void ChangeCat(CatID _breed)
		{
			// Also runs for the same breed when it has never been played, so a first adoption
			// still applies "Adopt".
			if (_breed != GameState.Cat.Breed || GameState.UnlockedCats[_breed].History.PlayCount == 0)
			{
				// Collar and pendant are unloaded before ChooseNewCat, because GameState.Cat
				// refers to the new cat afterwards.
				UnloadCollarResources(GameState.Cat.Collar);
				UnloadPendantResources(GameState.Cat.Pendant);

				// Breeds sharing a dirt map index in the same environment keep their loaded group.
				if (GetDirtResGroupName(GameState.Cat.Breed, LoadedEnvironment) != GetDirtResGroupName(_breed, LoadedEnvironment))
				{
					UnloadDirtResources(GameState.Cat.Breed, LoadedEnvironment);
					LoadDirtResources(_breed, LoadedEnvironment);
				}

				GameState.ChooseNewCat(_breed);
				LoadCollarResources(GameState.Cat.Collar);
				LoadPendantResources(GameState.Cat.Pendant);
				GameController.ApplyAction("Adopt");
			}
		}

		public static void ChangeCollar(UnlockableItemID _collar)
		{
			// Choosing the current collar does nothing, so nothing is unloaded or touched.
			if (_collar != GameState.Cat.Collar)
			{
				UnloadCollarResources(GameState.Cat.Collar);
				LoadCollarResources(_collar);
				GameState.Cat.Collar = _collar;
				GameState.UnlockedItems[_collar].Touch();
			}
		}

		public static void ChangePendant(UnlockableItemID _pendant)
		{
			if (_pendant != GameState.Cat.Pendant)
			{
				UnloadPendantResources(GameState.Cat.Pendant);
				LoadPendantResources(_pendant);
				GameState.Cat.Pendant = _pendant;
				GameState.UnlockedItems[_pendant].Touch();
			}
		}

		public static void ApplyAction(string _name)
		{
			DesiresScript.ApplyAction(_name);
		}

		public static void GiveXPReward(XPRewardType _type)
		{
			GameState.GiveXPReward(_type);
		}

		/// <summary>
		/// Load the game and seed it with the passed-in environment.
		/// </summary>
		/// 
		/// If you're loading an existing saved game, you can omit the environment parameter; it will intuit
		/// the environment from the saved game during loading.
		public static void LoadHomeEnvironment(UnlockableItemID _env)
		{
			GameState.HomeEnvironment = _env;
			// "Arrive" is applied only when the environment actually changed.
			if (LoadEnvironment(_env))
			{
				GameController.ApplyAction("Arrive");
			}
		}

		public static void LoadHomeEnvironment()
		{
			if (LoadEnvironment(GameState.HomeEnvironment))
			{
				GameController.ApplyAction("Arrive");
			}
		}

		/// <summary>
		/// Change the current game environment. This also updates the set of items to display for
		/// sale on the shop screen.
		/// </summary>
		/// <param name="_env">Unlockable ID of the new environment</param>
		/// <returns>True if environment actually changed</returns>
		static public bool LoadEnvironment(UnlockableItemID _env)
		{
			if (_env != LoadedEnvironment)
			{
				// Captured before the unload, which resets LoadedEnvironment to Unlockable_None.
				UnlockableItemID _oldenv = LoadedEnvironment;
				UnloadEnvironmentResources();
				LoadEnvironmentResources(_env);

				if (GetDirtResGroupName(GameState.Cat.Breed, _oldenv) != GetDirtResGroupName(GameState.Cat.Breed, _env))
				{
					UnloadDirtResources(GameState.Cat.Breed, _oldenv);
					LoadDirtResources(GameState.Cat.Breed, _env);
				}

				GameState.UnlockedItems[_env].Touch();
				Utils.MusicPlayer.OnChangeEnvironment();
				return true;
			}
			else
			{
				return false;
			}
		}

		public static void LaunchMiniGame(UnlockableItemID _item)
		{
			MiniGameSetup.PlayItem = _item;
			MiniGameSetup.Challenge = null;
			GameState.UnlockedItems[_item].Touch();

			// The range tests depend on enum order. Each <= bound assumes earlier branches took
			// the lower values. Stopwatch, and IDs past Cleaning_SpongePaw, load no level.
			if (_item == UnlockableItemID.Trick_Whistle)
			{
				LevelLoader.LoadLevel("TricksGame");
			}
			else if (_item == UnlockableItemID.Stopwatch)
			{
				// Don't need to do anything
			}
			else if (_item == UnlockableItemID.Camera)
			{
				LevelLoader.LoadLevel("PhotoCat");
			}
			else if (_item < UnlockableItemID.SmallBall_BaseballRWB)
			{
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (_item <= UnlockableItemID.SmallBall_Wooden)
			{
				LevelLoader.LoadLevel("ThrowingGame");
			}
			else if (_item <= UnlockableItemID.LargeBall_Snowball)
			{ // Also not yet in the game!
			}
			else if (_item <= UnlockableItemID.FlyingDisc_Wheel)
			{ // Not yet there!
			}
			else if (_item <= UnlockableItemID.Skipping_Tech)
			{
				LevelLoader.LoadLevel("SkippingGame");
			}
			else if (_item <= UnlockableItemID.Collar_StitchedPink)
			{
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (_item <= UnlockableItemID.Cleaning_SpongePaw)
			{
				LevelLoader.LoadLevel("MainInteraction");
			}
		}

		public static IChallengeSetup GetChallenge(ChallengeID _challengeID)
		{
			return ChallengeBank.Get().GetChallenge(_challengeID);
		}

		public static void LaunchChallenge(IChallengeSetup _challenge)
		{
			MiniGameSetup.PlayItem = _challenge.PlayItem;
			MiniGameSetup.Challenge = _challenge;
			if (_challenge.Environment != null)
			{
				// A locked environment is not loaded, so the challenge runs in the current one.
				if (GameState.UnlockedItems.ContainsKey(_challenge.Environment.Value))
				{
					LoadEnvironment(_challenge.Environment.Value);
				}
			}
			LevelLoader.LoadLevel(_challenge.Game.ToString());
			GameState.UnlockedChallenges[_challenge.ID].History.Touch();
		}

		public static void Sync(CatID _breed, UnlockableItemID _collar, UnlockableItemID _pendant, UnlockableItemID _environment)
		{
			// Each ID is unlocked before the matching Change or Load call, because those index
			// UnlockedCats and UnlockedItems by it.
			if (!GameState.UnlockedCats.ContainsKey(_breed))
			{
				GameState.UnlockCat(_breed);
			}
			ChangeCat(_breed);
			if (!GameState.UnlockedItems.ContainsKey(_collar))
			{
				TryUnlockItem(_collar);
			}
			ChangeCollar(_collar);
			if (!GameState.UnlockedItems.ContainsKey(_pendant))
			{
				TryUnlockItem(_pendant);
			}
			ChangePendant(_pendant);
			if (!GameState.UnlockedItems.ContainsKey(_environment))
			{
				GameState.UnlockAndRemoveFromShop(_environment);
			}
			LoadHomeEnvironment(_environment);
			if (!s_givenSyncBonus)
			{
				// The 25-coin bonus is paid once per process, since s_givenSyncBonus is a static
				// flag that is not saved.
				MoneyManager.Award(25);
				s_givenSyncBonus = true;
			}
			LevelLoader.LoadLevel("MainInteraction");
		}

		static bool s_givenSyncBonus = false;

		static DateTime s_lastLeaderboardWriteTime = DateTime.MinValue;
		public static void WriteToLeaderboard()
		{
		}

		public static void OnGameUpdateRequiredException()
		{
			Globals.FindEvent(GameEventID.UpdateRequired).Send();
			// This should supercede any other challenges that are going on.
			AllowGamerServices = false;
		}

		static void TryUnlockItem(UnlockableItemID _id)
		{
			// Undefined enum values inside a loop range are skipped. Shop items move out of the
			// shop. Already-unlocked items are left as they are.
			if (Enum.IsDefined(typeof(UnlockableItemID), _id))
			{
				if (GameState.ShopUnlockableItems.ContainsKey(_id))
				{
					GameState.UnlockAndRemoveFromShop(_id);
				}
				else if (!GameState.UnlockedItems.ContainsKey(_id))
				{
					GameState.UnlockItem(_id);
				}
			}
		}

		public static void TimeCheat()
		{
			// 30 days' time seems appropriate.
			GameState.NumDaysPlayed += 30;
		}

		public static void MoneyCheat()
		{
			GameState.Money = 444000; // Should be more than will probably ever be needed
		}

		public static void UnlockCheat()
		{
			// Miscellaneous
			TryUnlockItem(UnlockableItemID.Stopwatch);

			// Balls
			for (UnlockableItemID _iter = UnlockableItemID.SmallBall_BaseballRWB; _iter <= UnlockableItemID.SmallBall_Wooden; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Large balls
			for (UnlockableItemID _iter = UnlockableItemID.LargeBall_Basket; _iter <= UnlockableItemID.LargeBall_Snowball; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Discs
			for (UnlockableItemID _iter = UnlockableItemID.FlyingDisc_HooplaRing; _iter <= UnlockableItemID.FlyingDisc_Wheel; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Skipping
			for (UnlockableItemID _iter = UnlockableItemID.Skipping_Basic; _iter <= UnlockableItemID.Skipping_Tech; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Collars
			for (UnlockableItemID _iter = UnlockableItemID.Collar_None; _iter <= UnlockableItemID.Collar_StitchedPink; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Pendants
			for (UnlockableItemID _iter = UnlockableItemID.Pendant_None; _iter <= UnlockableItemID.Pendant_StarGold; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Cleaning
			for (UnlockableItemID _iter = UnlockableItemID.Cleaning_NylonBrush; _iter <= UnlockableItemID.Cleaning_SpongePaw; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Environments
			for (UnlockableItemID _iter = UnlockableItemID.Environment_Beach; _iter <= UnlockableItemID.Environment_MountainLake; ++_iter)
			{
				TryUnlockItem(_iter);
			}

			// Stackable items : add and stock up
			for (StackableItemID _iter = StackableItemID.Food_Banana; _iter <= StackableItemID.Drink_Milk; ++_iter)
			{
				if (Enum.IsDefined(typeof(StackableItemID), _iter))
				{
					if (!GameState.ShopStackableItems.ContainsKey(_iter))
					{
						GameState.AddToShop(_iter);
					}
					// Adds one at a time until at least 10 are held.
					while (!GameState.StackableItems.ContainsKey(_iter) || GameState.StackableItems[_iter].ItemCount < 10)
					{
						GameState.AddItem(_iter);
					}
				}
			}

			// Cats
			for (CatID _iter = CatID.Cheetah; _iter <= CatID.SandCat; ++_iter)
			{
				if (!GameState.UnlockedCats.ContainsKey(_iter))
				{
					GameState.UnlockCat(_iter);
				}
			}

			// Challenges
			for (ChallengeID _iter = ChallengeID.Tricks_Tutorial_Jump; _iter <= ChallengeID.PhotoCat_Vacation; ++_iter)
			{
				if (!GameState.UnlockedChallenges.ContainsKey(_iter))
				{
					GameState.UnlockChallenge(_iter);
				}
			}

			// Tricks
			for (TrickID _iter = TrickID.Jump; _iter <= TrickID.SittingJump; ++_iter)
			{
				if (!GameState.UnlockedTricks.ContainsKey(_iter))
				{
					GameState.UnlockTrick(_iter);
				}
			}

			// Overwrites any balance, including MoneyCheat's.
			GameState.Money = 555000; // Should be more than will probably ever be needed
		}

		public static void UnlockAll()
		{
			UnlockCheat();

			// Covers the whole ID range, including values that fall between the category ranges
			// above.
			for (UnlockableItemID iter = UnlockableItemID.Trick_Whistle; iter <= UnlockableItemID.Environment_MountainLake; ++iter)
			{
				TryUnlockItem(iter);
			}
		}
	}
}
