/*
 * A static front-end hub that owns the GUI engine objects (manager, renderer, style, dictionary,
 * bounds) and one instance of every screen, and routes game code to them. Initialize must run
 * first: it loads the bootstrap resource groups, creates the engine, hooks gesture input, builds
 * all screens and starts the real-time clock. Loading of the main GUI resources, fonts and sounds
 * is deferred to InitializeAfterSplash, which SetScene triggers for every scene except the splash.
 * Per frame the host calls Update and then Draw. The Show*, Add and Remove helpers act on the
 * screen a load is heading to, or else on the active screen; the Adopt flags are shared state that
 * the adoption dialogs set and EndAdoption reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;


using GameCodeShared;
using GestureLib;
using GUIEngine;
using Rendering;
using Utils;

using UnityEngine;

namespace FrontEnd
{

    /// <summary>
    /// Holds all state in static fields, so the class acts as one process-wide instance; every
    /// member that touches m_manager, ScreenManager or a screen field needs Initialize to have run.
    /// </summary>
    public static class GUI
    {
        /// <summary>
        /// Equals the number of entries in SupportedLanguageCodes; keep the two in step when adding
        /// a language.
        /// </summary>
        public const int NumSupportedLanguages = 9;
        /// <summary>
        /// Two-letter codes; "ja", "zh" and "ko" are the ones CurrentLanguageIsNonLatin and
        /// LoadFonts treat as non-Latin scripts.
        /// </summary>
        public static string[] SupportedLanguageCodes = new string[] {
            "en",
            "de",
            "es",
            "fr",
            "it",
            "pt",
            "ja",
            "zh", // zh-cn would be more correct
            "ko"
        };

        public delegate void Callback();
        /// <summary>
        /// Invoked once, inside InitializeAfterSplash, before the main GUI resource groups are
        /// loaded; left null it is simply skipped.
        /// </summary>
        public static Callback AfterSplashCallback;
        /// <summary>
        /// Bound for the loop in ShowShopForCub; it matches the nine entries of shopcategorymap.
        /// </summary>
        private const int NumShopCategoryMap = 9;
        private static GUIEngine.GUIManager m_manager;
        private static GUIEngine.GUIRenderer m_renderer;
        private static GUIEngine.GUIStyle m_style;
        private static GUIEngine.GUIDictionary m_localization;
        private static GUIEngine.GUIRectangle m_bounds;
        /// <summary>
        /// Remembers which logo resource group is loaded so LoadKmalsLogo can unload it before
        /// loading another; null means none is loaded yet.
        /// </summary>
        private static string KmalsLogoResourceGroup = null;

        /// <summary>
        /// Set to true by the exit paths below; the setter is private, so only this class can
        /// request an exit.
        /// </summary>
        public static bool Exit { get; private set; }
        /// <summary>
        /// False until InitializeAfterSplash has loaded content; it guards that work from running
        /// twice and makes NameValidWithCurrentFont reject names before fonts exist.
        /// </summary>
        public static bool InitializeCompleted = false;
        /// <summary>
        /// Forwards to a static on GUIManager, so a value set here stays in place across screen
        /// changes until something else replaces it.
        /// </summary>
        public static Texture2D Backdrop
        {
            get { return GUIEngine.GUIManager.Backdrop; }
            set { GUIEngine.GUIManager.Backdrop = value; }
        }

        /// <summary>
        /// Checked by Update, which then ignores the Escape key entirely.
        /// </summary>
        public static bool BackButtonDisabled = false; // Stops back button on nook reader going back too far 

        ////////
        // Our real time clock (as opposed to Unity's internal time class
        // which stutters the clock each frame etc.
        private static float time0;
        /// <summary>
        /// Measured from time0, which Initialize sets; before Initialize time0 is zero, so this
        /// equals time since startup.
        /// </summary>
        public static float ElapsedTime { get { return Time.realtimeSinceStartup - time0; } }

        /// <summary>
        /// Cached handle to the Java-side market plugin; filled lazily by GetMarketObject.
        /// </summary>
        private static UnityEngine.AndroidJavaObject s_marketObject = null;

        /// <summary>
        /// Lazily reads the static plugin object from the Java activity class on first use and then
        /// returns the cached handle; the setter is an empty private stub, so the cache can only be
        /// filled by the getter.
        /// </summary>
        public static UnityEngine.AndroidJavaObject GetMarketObject
        {
            get
            {
                // The lookup through the Java bridge happens only while the cache is null; if the
                // Java side returned null, the next access would try again.
                if (s_marketObject == null)
                {
                    var activityClass = new AndroidJavaClass("com.unity3d.player.TrueColorActivity");

                    s_marketObject = activityClass.GetStatic<AndroidJavaObject>("mMarketPlugin");
                }

                return s_marketObject;
            }

            private set
            {
            }
        }

        /// <summary>
        /// True for Japanese, Chinese and Korean; drives taller button padding, the skipping of the
        /// naming question during adoption, and East Asian word wrap.
        /// </summary>
        public static bool CurrentLanguageIsNonLatin
        {
            get { return GameCodeShared.GameController.CurrentLanguage == "ja" || GameCodeShared.GameController.CurrentLanguage == "zh"|| GameCodeShared.GameController.CurrentLanguage == "ko"; }
        }

        private static Vector2 s_MenuButtonTextPadding = Vector2.zero;
        /// <summary>
        /// Recomputed on every read from the current language and Bounds, so it tracks language
        /// changes without any refresh; it reuses one static Vector2 and returns it by value.
        /// </summary>
        public static Vector2 MenuButtonTextPadding
        {
            get
            {
                s_MenuButtonTextPadding.x = 64;
                // Non-Latin scripts get taller padding. For a height of 480: Latin gives
                // floor(480/20)=24 within 16..30, so 24; non-Latin gives floor(480/16)=30 within
                // 16..36, so 30. At 800, Latin hits the cap of 30 and non-Latin the cap of 36.
                s_MenuButtonTextPadding.y = CurrentLanguageIsNonLatin ? Mathf.Clamp(Mathf.Floor(Bounds.Height / 16 ), 16, 36) : Mathf.Clamp(Mathf.Floor(Bounds.Height / 20 ), 16, 30);

                return s_MenuButtonTextPadding;
            }
        }

        /// <summary>
        /// Builds, but does not show, a confirm dialog for switching to the given language code;
        /// the caller is expected to display the returned container, for example via ShowPopup.
        /// </summary>
        public static GUIContainer BuildLanguageChangePopup(string _OKTargetLanguage)
        {
            GUIContainer container = new GUIContainer();

            GUIDialog dialog = new GUIDialog();
            // Caps the message at 60% of screen width so it wraps inside the framed background.
            dialog.MaxTextWidth = Bounds.Width * 0.6f;
            dialog.Legend = new GUIEngine.GUIText(GUIFonts.Medium, Local("GUI_Change_Language_Confirmation_Message"));
            dialog.Legend.Colour = GUIColour.YellowGreen;

            StandardButton okButton = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_icon_tick")));
            // The code is captured by the closure and applied only when OK is released.
            okButton.ButtonReleased += (object _s, GUIButton.ButtonEventArgs _args) =>
            {
                GameController.SetLanguage(_OKTargetLanguage);
                OnLanguageChange();
                // The language is set and OnLanguageChange flushes screens and reloads fonts
                // before the MainMenu level is reloaded behind the loading screen, so the menu is
                // rebuilt with the new text and fonts.
                LoadingScreen.Go( () => Application.LoadLevel("MainMenu"), MainMenuScreen, true );
            };

            StandardButton cancelButton = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_Cross")));
            // Cancel only closes the popup; no language state has been touched at this point.
            cancelButton.ButtonReleased += (object _s, GUIButton.ButtonEventArgs _args) => { ScreenManager.UnshowScreen(); };

            // Registers cancel as the popup's back button, so Escape in Update triggers cancel
            // rather than OK.
            DeclarePopupBackButton(cancelButton);

            // Margins are proportional to screen size; at 800x480 that is 60 px horizontally and
            // 48 px vertically.
            container.Layout.ABorder = new Vector2(Bounds.Width * 0.075f, Bounds.Height * 0.1f);
            container.Layout.Begin();
            container.Layout.Add(dialog, GUILocation.Top);
            container.Layout.Add(okButton, GUILocation.BottomRight);
            container.Layout.Add(cancelButton, GUILocation.BottomLeft);
            container.Layout.End();
            container.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12.0f, 16.0f);

            return container;
        }

        /// <summary>
        /// Created in InitContent from the button textures; null until then.
        /// </summary>
        public static GUIImageFramed ButtonBackground;
        public static GUIImageFramed ButtonBackgroundHighlight;

        #region Static Generated

        /// <summary>
        /// One field per screen; all are created in Initialize and stay null before it runs.
        /// </summary>
        public static About AboutScreen;
        public static About_ko About_koScreen;
        public static XboxKinectimalsHype XboxKinectimalsHypeScreen;
        public static Achievements AchievementsScreen;
        public static AnimalSelection AnimalSelectionScreen;
        public static AudioOptions AudioOptionsScreen;
        public static CameraScan CameraScanScreen;
        public static CatNaming CatNamingScreen;
        public static Challenges ChallengesScreen;
        public static Credits ViewCreditsScreen;
        public static GenericHelp GenericHelpScreen;
        public static GenericHelpDetail GenericHelpDetailScreen;
        public static HelpAndOptions HelpAndOptionsScreen;
        public static Home HomeScreen;
        public static HomeAdopt HomeAdoptScreen;
        public static Interactions InteractionsScreen;
        public static Intro IntroScreen;
        public static Inventory InventoryScreen;
        public static Leaderboard LeaderboardsScreen;
        public static LocationServicesPermission LocationServicesPermissionScreen;
        public static MainMenu MainMenuScreen;
        public static ManualInput ManualInputScreen;
        public static MiniGame MiniGameScreen;
        public static MiniGamePause MiniGamePauseScreen;
        public static Pause PauseScreen;
        public static PhotoCat PhotoCatScreen;
        public static PhotoCatPause PhotoCatPauseScreen;
        public static PlayerStatus StatusScreen;
        public static SaveGames DeleteSaveScreen;
        public static Shop ShopScreen;
        public static Map MapScreen;
        public static StandardPopup PopupScreen;
        public static Splash SplashScreen;
        public static Synchronization SyncGameScreen;
        public static SyncToXbox SyncToXboxScreen;
        public static Loading LoadingScreen;
        public static SyncInstructions SyncInstructionsScreen;
        public static Upsell UpsellScreen;
        public static Certificate CertificateScreen;

        #endregion // Static Generated

        /// <summary>
        /// Shared source used by PlayOneShot; nothing in this class assigns it.
        /// </summary>
        public static AudioSource Audio;

        #region Content
        /// <summary>
        /// Both animated-load calls forward to the loading screen, so they require Initialize to
        /// have run.
        /// </summary>
        public static void BeginAnimatedLoad()
        {
            LoadingScreen.BeginAnimatedLoad();
        }

        public static void EndAnimatedLoad()
        {
            LoadingScreen.EndAnimatedLoad();
        }

        /// <summary>
        /// Adds a notifier to the home screen right away; the next two methods instead defer it to
        /// the next time the screen is shown, or add a further one.
        /// </summary>
        public static void NotifyNewUnlocks()
        {
            HomeScreen.AddNotifier();
        }

        public static void NotifyNewUnlocksOnNextShow()
        {
            HomeScreen.AddNotifierOnNextInbound = true;
        }
        internal static void NotifyFurtherNewUnlocks()
        {
            HomeScreen.AddFurtherNotifier();
        }

        /// <summary>
        /// Thin wrapper over Notifier that only builds the dialog; the caller decides where to add
        /// it, as ConfirmAdoption does.
        /// </summary>
        public static ConfirmationDialog Confirmation( string _title, string _text, GUIButton.ButtonEventHandler _okHandler, GUIButton.ButtonEventHandler _cancelHandler )
        {
            ConfirmationDialog cd = Notifier.BuildConfirmationDialog(_title, _text, _okHandler, _cancelHandler);

            return (cd);
        }

        /// <summary>
        /// The game controller launches the minigame inside the loading screen's callback, with
        /// MiniGameScreen as the screen shown once loading ends.
        /// </summary>
        public static void LaunchMiniGame(GameCodeShared.UnlockableItemID _id)
        {
            LoadingScreen.Go( () =>
            {
                GameController.LaunchMiniGame(_id);
            },
            MiniGameScreen, true);
        }

        /// <summary>
        /// Whatever button is set here is what Escape fakes a release on while the popup screen is
        /// active.
        /// </summary>
        public static void DeclarePopupBackButton(StandardButton _button)
        {
            PopupScreen.BackButton = _button;
        }

        /// <summary>
        /// Adds the object to the centre of the shared popup screen's layout and then pushes that
        /// screen as a popup; declare a back button first if Escape should close it.
        /// </summary>
        public static void ShowPopup(GUIObject _info)
        {
            PopupScreen.Root.Layout.Add(_info, GUILocation.Centre);
            ScreenManager.ShowScreenAsPopup(PopupScreen);
        }

        public static void ShowMap()
        {
            ScreenManager.ShowScreen(MapScreen);
        }

        public static void ShowShop()
        {
            ScreenManager.ShowScreen(ShopScreen);
        }

        /// <summary>
        /// Leaves giveBoughtItemToCub as it was, unlike the stackable and category overloads, which
        /// clear it.
        /// </summary>
        public static void ShowShop(GameCodeShared.UnlockableItemID _id)
        {
            ShopScreen.UnlockableItemToShow = _id;
            ScreenManager.ShowScreen(ShopScreen);
        }

        /// <summary>
        /// Stackable items bought from here go to the player, not straight to the cub.
        /// </summary>
        public static void ShowShop(GameCodeShared.StackableItemID _id)
        {
            ShopScreen.giveBoughtItemToCub = false;
            ShopScreen.StackableItemToShow = _id;
            ScreenManager.ShowScreen(ShopScreen);
        }

        /// <summary>
        /// Same as the stackable overload but selects a whole category instead of one item.
        /// </summary>
        public static void ShowShop(Shop.Category _cat)
        {
            ShopScreen.CategoryToShow = _cat;
            ShopScreen.giveBoughtItemToCub = false;
            ScreenManager.ShowScreen(ShopScreen);
        }

        /// <summary>
        /// Pairs an inventory category with the shop category used for it in ShowShopForCub.
        /// </summary>
        private struct map
        {
            internal Inventory.CategoryName invcat;
            internal Shop.Category cat;
        }

        /// <summary>
        /// The Food entry sets no cat, so it maps to the default value of Shop.Category.
        /// </summary>
        private static map[] shopcategorymap = new[]
        {
            new map{invcat = Inventory.CategoryName.Food},
            new map{invcat = Inventory.CategoryName.Drink, cat = Shop.Category.Drink},
            new map{invcat = Inventory.CategoryName.Balls, cat = Shop.Category.Balls},
            new map{invcat = Inventory.CategoryName.LargeBalls, cat = Shop.Category.LargeBalls},
            new map{invcat = Inventory.CategoryName.Discs, cat = Shop.Category.Discs},
            new map{invcat = Inventory.CategoryName.Skipping, cat = Shop.Category.Skipping},
            new map{invcat = Inventory.CategoryName.Pendants, cat = Shop.Category.Pendants},
            new map{invcat = Inventory.CategoryName.Collars, cat = Shop.Category.Collars},
            new map{invcat = Inventory.CategoryName.CareItems, cat = Shop.Category.CareItems}
        };

        /// <summary>
        /// Opens the shop on the category matching the given inventory category and marks purchases
        /// as going to the cub.
        /// </summary>
        public static void ShowShopForCub(Inventory.CategoryName _invcat)
        {
            // Linear search that stops at the first match; if nothing matches, CategoryToShow
            // keeps whatever value it had before.
            for (int i = 0; i < NumShopCategoryMap; ++i)
                if (shopcategorymap[i].invcat == _invcat)
                {
                    ShopScreen.CategoryToShow = shopcategorymap[i].cat;
                    break;
                }

            // Set after the lookup and before showing, so the shop screen sees the flag when it
            // opens.
            ShopScreen.giveBoughtItemToCub = true;
            ScreenManager.ShowScreen(ShopScreen);
        }

        public static void ShowInventory()
        {
            ScreenManager.ShowScreen(InventoryScreen);
        }

        public static void ShowInventory(GameCodeShared.UnlockableItemID _id)
        {
            InventoryScreen.ItemToShow = _id;
            ScreenManager.ShowScreen(InventoryScreen);
        }

        public static void ShowInventory(Inventory.CategoryName _category)
        {
            InventoryScreen.CategoryToShow = _category;
            ScreenManager.ShowScreen(InventoryScreen);
        }

        /// <summary>
        /// Grades a finished challenge, grants rewards, records history, tests achievements, and
        /// then opens the challenges screen with the result.
        /// </summary>
        public static void ShowChallengeResult(GameCodeShared.ChallengeID _id, uint _score)
        {
            GameCodeShared.ChallengeReward reward = null;
            GameCodeShared.ChallengeHistory.Medal medal = GameCodeShared.ChallengeHistory.Medal.None;

            GameCodeShared.ChallengeHistory history = GameCodeShared.GameState.UnlockedChallenges[_id];
            GameCodeShared.IChallengeSetup cs = GameCodeShared.GameController.GetChallenge(_id);

            // The tiers are checked from bronze up, so every tier reached grants its own rewards
            // and the last one met sets medal and reward. For example, with thresholds of
            // 100/300/600 and a score of 500, bronze and silver rewards are both given and the
            // medal is Silver.
            if (cs.BronzeReward != null && cs.BronzeReward.PointsNeeded <= _score)
            {
                medal = GameCodeShared.ChallengeHistory.Medal.Bronze;
                reward = cs.BronzeReward;

                reward.GiveRewards();
            }

            if (cs.SilverReward != null && cs.SilverReward.PointsNeeded <= _score)
            {
                medal = GameCodeShared.ChallengeHistory.Medal.Silver;
                reward = cs.SilverReward;

                reward.GiveRewards();
            }

            if (cs.GoldReward != null && cs.GoldReward.PointsNeeded <= _score)
            {
                // Tutorial challenges record Completed instead of Gold at the top tier.
                medal = cs.UseTutorialGUI ? GameCodeShared.ChallengeHistory.Medal.Completed : GameCodeShared.ChallengeHistory.Medal.Gold;
                reward = cs.GoldReward;

                reward.GiveRewards();
            }

            // History is updated before the achievement tests, which run right after it.
            history.FinishGame(_score, medal);

            GameCodeShared.AchievementManager.TestAward( GameCodeShared.AchievementID.AGreatStart );
            GameCodeShared.AchievementManager.TestAward( GameCodeShared.AchievementID.Champion );

            // The score is converted using the gold tier's score type before it is handed to the
            // screen.
            ChallengesScreen.Result = new Challenges.ChallengeResult( (int)_id, GameCodeShared.ChallengeReward.ConvertScore(_score, cs.GoldReward.ScoreType), reward, medal);

            ScreenManager.ShowScreen(ChallengesScreen);
        }

        public static void ShowCertificate()
        {
            ScreenManager.ShowScreen(CertificateScreen);
        }

        public static bool ReadyForUpLevelBanner
        {
            get { return HomeScreen.ReadyForUpLevelBanner; }
        }
        #endregion Content
        
        #region External
        /// <summary>
        /// Only acts in trial mode, asking the Java market plugin to open the store page for the
        /// full game.
        /// </summary>
        public static void BuyFullGame()
        {
            if( GameController.IsTrialMode )
            {
                GetMarketObject.Call("LaunchMarketLink", "market://details?id=com.microsoft.kinectimals");
            }
        }

        /// <summary>
        /// Reads a pause flag set on the Java side and resets it when true, so each request is
        /// reported once; later calls return false until Java sets it again.
        /// </summary>
        public static bool ShouldPauseDueToSystemMessage()
        {
            var activityClass = new AndroidJavaClass("com.unity3d.player.TrueColorActivity");
            bool result = activityClass.GetStatic<bool>("mGameShouldPause");
            if (result)
            {
                activityClass.SetStatic<bool>("mGameShouldPause", false);
            }
            return result;
        }


        /// <summary>
        /// In trial mode, unless the upsell screen is already up, shows the upsell with an exit
        /// button instead of quitting; otherwise asks for confirmation and sets Exit only on OK.
        /// </summary>
        public static void ExitGame()
        {
            if( GameController.IsTrialMode && ScreenManager.ActiveScreen != UpsellScreen )
            {
                UpsellScreen.WithExitGameButton = true;
                ScreenManager.ShowScreen(UpsellScreen);
            }
            else
            {
                // Passing null for the cancel handler leaves cancel doing no more than what the
                // popup dialog does by itself.
                ShowPopup(Notifier.BuildPopupConfirmationDialog( GUI.Local("GUI_Exit_Game_Confirmation"), (object s, GUIButton.ButtonEventArgs a) => { Exit = true; }, null)) ;
            }
            
        }

        /// <summary>
        /// Same trial-mode routing as ExitGame, but the upsell replaces the screen stack as root
        /// and, outside trial mode, exit happens immediately.
        /// </summary>
        public static void ExitGameNoConfirm()
        {
            if (GameController.IsTrialMode && ScreenManager.ActiveScreen != UpsellScreen)
            {
                UpsellScreen.WithExitGameButton = true;
                ScreenManager.ShowScreenAsRoot(UpsellScreen);
            }
            else
            {
                Exit = true; 
            }

        }

        // for when Upsell has done its job
        public static void ReallyExitGame()
        {
            // Sets Exit with no trial-mode check, unlike ExitGame and ExitGameNoConfirm.
            Exit = true; 
        }

        /// <summary>
        /// Anchors the object to a 3D world point by attaching a WorldEffect, then adds it at
        /// screen position zero and leaves placement to the effect.
        /// </summary>
        public static void Add(GUIObject _object, Vector3 _worldPosition)
        {
            WorldEffect we = new WorldEffect(_worldPosition);
            _object.AddEffect(we);
            Add(_object, Vector2.zero);
        }

        public static void Add(GUIObject _object, Vector3 _worldPosition, FrontEndScreen _screen)
        {
            WorldEffect we = new WorldEffect(_worldPosition);
            _object.AddEffect(we);
            Add(_object, Vector2.zero, _screen);
        }

        /// <summary>
        /// Targets the screen a load is heading to, if any, else the active screen, and does
        /// nothing when that screen's AllowGUIAdd is false.
        /// </summary>
        public static void Add(GUIObject _object, Vector2 _position)
        {
            FrontEndScreen screen = LoadingTargetOrActiveScreen();
            if (screen.AllowGUIAdd)
            {
                screen.Add(_object, _position);
            }
        }

        public static void Add(GUIObject _object, Vector2 _position, FrontEndScreen _screen)
        {
            if (_screen.AllowGUIAdd)
            {
                _screen.Add(_object, _position);
            }
        }

        public static void Add(GUIObject _object, GUILocation _location)
        {
            FrontEndScreen screen = LoadingTargetOrActiveScreen();
            if (screen.AllowGUIAdd)
            {
                screen.Root.Layout.Add(_object, _location);
            }
        }
        public static void Add(GUIObject _object, GUILocation _location, FrontEndScreen _screen)
        {
            if (_screen.AllowGUIAdd)
            {
                _screen.Root.Layout.Add(_object, _location);
            }
        }

        /// <summary>
        /// The offset variants also skip quietly when no screen is found.
        /// </summary>
        public static void Add(GUIObject _object, GUILocation _location, Vector2 _offset)
        {
            FrontEndScreen screen = LoadingTargetOrActiveScreen();
            if (screen != null && screen.AllowGUIAdd)
            {
                screen.Root.Layout.Add(_object, _location, _offset);
            }
        }

        public static void Add(GUIObject _object, GUILocation _location, Vector2 _offset, FrontEndScreen _screen)
        {
            if (_screen != null && _screen.AllowGUIAdd)
            {
                _screen.Root.Layout.Add(_object, _location, _offset);
            }
        }

        /// <summary>
        /// Removal follows the same AllowGUIAdd rule as adding, so an object cannot be taken off a
        /// screen that refuses additions.
        /// </summary>
        public static void Remove(GUIObject _object)
        {
            FrontEndScreen screen = LoadingTargetOrActiveScreen();
            if (screen.AllowGUIAdd)
            {
                screen.Remove(_object);
            }
        }

        public static void Remove(GUIObject _object, FrontEndScreen _screen)
        {
            if (_screen.AllowGUIAdd)
            {
                _screen.Remove(_object);
            }
        }
        #endregion External

        #region Internal
        /// <summary>
        /// Screens are flushed first so that none keeps text or fonts from the old language; fonts
        /// and the logo group are then swapped.
        /// </summary>
        public static void OnLanguageChange()
        {
            ScreenManager.FlushScreens();
            LoadFonts();
            LoadKmalsLogo();
        }

        #region Adopt
        /// <summary>
        /// Shared flags for the adoption flow: set by the dialog handlers below, reset by
        /// StartAdoption and read by EndAdoption.
        /// </summary>
        public static bool AdoptAnswered { get; set; }
        public static bool AdoptNameAnswered { get; set; }
        public static bool Adopted { get; set; }
        public static bool AdoptionRefused { get; set; }

        /// <summary>
        /// Asks whether to adopt the current cat. OK marks it adopted; cancel answers both
        /// questions so the naming step is skipped.
        /// </summary>
        public static void ConfirmAdoption()
        {
            ConfirmationDialog cd = Confirmation(CurrentCatName, Local("GUI_ADOPTION_QUESTION"),
                (object s, GUIButton.ButtonEventArgs a) => { AdoptAnswered = true; Adopted = true; HomeAdoptScreen.BackButton = null; },
                (object s, GUIButton.ButtonEventArgs a) => { AdoptAnswered = true; AdoptNameAnswered = true; HomeAdoptScreen.BackButton = null; }
                );
            // While the dialog is up, Escape releases cancel; each handler clears the back button
            // again once answered.
            HomeAdoptScreen.BackButton = cd.Cancel;
            Add(cd, GUILocation.Centre, HomeAdoptScreen);
        }

        /// <summary>
        /// Asks whether to name the cat; OK opens the naming screen for the current breed, and
        /// cancel keeps the existing name.
        /// </summary>
        public static void ConfirmAdoptionName()
        {
            // Non-Latin languages skip the naming question and mark it answered at once.
            if (CurrentLanguageIsNonLatin)
                AdoptNameAnswered = true;
            else
            {
                ConfirmationDialog cd = Confirmation(CurrentCatName, Local("GUI_NAME_QUESTION"),
                    (object s, GUIButton.ButtonEventArgs a) => { HomeAdoptScreen.BackButton = null; CatNamingScreen.Cub = GameState.Cat.Breed; ScreenManager.ShowScreen(CatNamingScreen); },
                    (object s, GUIButton.ButtonEventArgs a) => { AdoptNameAnswered = true; HomeAdoptScreen.BackButton = null; }
                    );
                cd.Age = -1.0f;
                HomeAdoptScreen.BackButton = cd.Cancel;
                Add(cd, GUILocation.Centre, HomeAdoptScreen);
            }
        }

        /// <summary>
        /// Clears all four adoption flags in a single chained assignment; call it before the
        /// dialogs above.
        /// </summary>
        public static void StartAdoption()
        {
            AdoptionRefused = AdoptNameAnswered = AdoptAnswered = Adopted = false;
        }

        /// <summary>
        /// On adoption, loads the MainInteraction level with the home screen showing the cub's
        /// name. Otherwise, it only acts while the adoption screen is both active and fully shown:
        /// it marks the refusal, unchooses the cat and closes the screen.
        /// </summary>
        public static void EndAdoption()
        {
            if (Adopted)
            {
                HomeScreen.ShowCubName = true;
                LoadingScreen.Go( () => LevelLoader.LoadLevel( "MainInteraction" ), HomeScreen, true );
            }
            else if (ScreenManager.ActiveScreen == HomeAdoptScreen && HomeAdoptScreen.State == GUIEffectState.Shown)
            {
                AdoptionRefused = true;
                GameState.UnchooseCat();
                ScreenManager.UnshowScreen();
            }
        }
        #endregion Adopt

        /// <summary>
        /// Must run before any other member; builds the engine from the given screen rectangle and
        /// creates every screen, but leaves fonts, sounds and main content to
        /// InitializeAfterSplash.
        /// </summary>
        public static void Initialize(GUIRectangle _initParams)
        {
            // decide which GUIBootstrapKeep we want to load based on screensize
            string _BootstrapKeep = "GUIBootstrapKeep";
            // Scales fonts linearly with height relative to 320 and caps the result: a height of
            // 320 gives 0.7, 640 gives 1.4, and 768 would give 1.68 but is capped to 1.4.
            SpriteBatch.FontScale = Mathf.Min( 0.7f * _initParams.Height / 320f , 1.4f);
            // Only these exact resolutions pick a device-specific bootstrap group; any other size
            // keeps the default.
            if (Screen.width == 1024 && Screen.height==768)
            {
                _BootstrapKeep = "GUIBootstrapKeepIpad";
            }
            if (Screen.width == 960 && Screen.height==640)
            {
                _BootstrapKeep = "GUIBootstrapKeepIphone";
            }

            // Need to split this up because we need to see the splash screen global.
            if (!GameState.FastBootEnabled)
            {
                // With fast boot on, the separate bootstrap group is not loaded at all.
                GameController.ResManager.LoadSeparateGroup("GUIBootstrap");
            }
            GameController.ResManager.LoadGroup(_BootstrapKeep);
            LoadKmalsLogo();

            // The renderer must exist before the manager, which takes it in its constructor.
            m_renderer = new GUIEngine.GUIRenderer(_initParams);
            m_manager = new GUIEngine.GUIManager(m_renderer);
            m_manager.Initialize();

            //initialise the style for our application
            m_style = new GUIEngine.GUIStyle();
            
            m_localization = new GUIEngine.GUIDictionary();

            //initialise our timer-function
            time0 = Time.realtimeSinceStartup;

            // hold onto the bounds
            m_bounds = _initParams;

            Exit = false;

            // From here on every gesture batch reaches HandleInput, which uses m_manager; it is
            // assigned above, before this registration.
            GlobalGestureSystem.Instance.AddNewGestureHandler(HandleInput);

            #region Static Generated
            // SetScene refers to several screens by these same strings ("Main Menu", "Home",
            // "Intro", "Splash", "PhotoCat", "MiniGame"), so renaming one here means changing it
            // there too.
            LoadingScreen = new Loading("Loading");
            AboutScreen = new About("About");
            About_koScreen = new About_ko("About_ko");
            XboxKinectimalsHypeScreen = new XboxKinectimalsHype("XboxKMHype");
            AchievementsScreen = new Achievements("Achievements");
            AnimalSelectionScreen = new AnimalSelection("Select Animal");
            AudioOptionsScreen = new AudioOptions("Audio Options");
            CameraScanScreen = new CameraScan("Camera Scan");
            CatNamingScreen = new CatNaming("Cat Naming");
            ChallengesScreen = new Challenges("Challenges");
            ViewCreditsScreen = new Credits("View Credits");
            GenericHelpScreen = new GenericHelp("GenericHelp");
            GenericHelpDetailScreen = new GenericHelpDetail("GenericHelpDetail");
            HelpAndOptionsScreen = new HelpAndOptions("Options");
            HomeScreen = new Home("Home");
            HomeAdoptScreen = new HomeAdopt("Home Adopt");
            InteractionsScreen = new Interactions("Interactions");
            IntroScreen = new Intro("Intro");
            InventoryScreen = new Inventory("Inventory");
            LeaderboardsScreen = new Leaderboard("Leaderboards");
            LocationServicesPermissionScreen = new LocationServicesPermission("LSP");
            MainMenuScreen = new MainMenu("Main Menu");
            ManualInputScreen = new ManualInput("Manual Input");
            MiniGameScreen = new MiniGame("MiniGame");
            MiniGamePauseScreen = new MiniGamePause("MiniGame Pause");
            PauseScreen = new Pause("Pause");
            PhotoCatScreen = new PhotoCat("PhotoCat");
            PhotoCatPauseScreen = new PhotoCatPause("PhotoCat Pause");
            StatusScreen = new PlayerStatus("Player Status");
            DeleteSaveScreen = new SaveGames("Delete Save");
            ShopScreen = new Shop("Shop");
            MapScreen = new Map("Map");
            CertificateScreen = new Certificate("Certificate");
            SplashScreen = new Splash("Splash");
            SyncGameScreen = new Synchronization("Sync Game");
            SyncToXboxScreen = new SyncToXbox("Sync To Xbox");
            SyncInstructionsScreen = new SyncInstructions("Sync Instructions");
            UpsellScreen = new Upsell("Upsell");
            PopupScreen = new StandardPopup("Popup");

            #endregion // Static Generated
            AdoptionRefused = false;

            
            // Resets the guard, so calling Initialize again lets InitializeAfterSplash reload
            // content on its next call.
            InitializeCompleted = false;
        }

        /// <summary>
        /// Forwards gestures with the pause state, letting the manager treat input differently
        /// while the game is paused.
        /// </summary>
        public static void HandleInput(GestureSystem.GestureStateCollection _gestures)
        {
            m_manager.HandleInput( _gestures , GameController.Paused );
        }

        /// <summary>
        /// Runs once per Initialize: the callback first, then the main GUI and cat resource groups,
        /// and then content that depends on them, such as button textures, fonts and sounds.
        /// </summary>
        internal static void InitializeAfterSplash()
        {
            if (!InitializeCompleted)
            {
                if (AfterSplashCallback != null)
                {
                    AfterSplashCallback();
                }

                GameController.ResManager.LoadGroup("GUIMain");
                GameController.ResManager.LoadGroup("GUICats");

                InitContent();
                InitLocalization();

                InitializeCompleted = true;
            }
        }

        /// <summary>
        /// Maps a scene name to the root screen to show; any name not listed falls back to the
        /// minigame screen.
        /// </summary>
        public static void SetScene(string _name)
        {
            // Every scene except the splash needs the main content, so it is loaded here on first
            // entry to any other scene.
            if (_name != "SplashScreen")
            {
                InitializeAfterSplash();
            }

            switch( _name )
            {
                case "MainMenu":
                    ScreenManager.ShowScreenAsRoot( "Main Menu" );
                    break;

                case "MainInteraction":
                    ScreenManager.ShowScreenAsRoot( "Home" );
                    break;

                case "StartScreen":
                    ScreenManager.ShowScreenAsRoot("Intro");
                    break;

                // The splash is told to continue to the intro screen when it finishes.
                case "SplashScreen":
                    ScreenManager.ShowScreenAsRoot("Splash");
                    SplashScreen.AfterSplashScreen = ScreenManager.GetScreen("Intro");
                    break;

                case "PhotoCat":
                    ScreenManager.ShowScreenAsRoot( "PhotoCat" );
                    break;

                default:
                    ScreenManager.ShowScreenAsRoot( "MiniGame" );
                    break;
            }
        }

        /// <summary>
        /// These accessors return the objects Initialize created; ScreenManager dereferences
        /// m_manager, so it fails before Initialize.
        /// </summary>
        public static GUIEngine.GUIManager Manager { get { return m_manager; } }
        public static GUIEngine.GUIScreenManager ScreenManager { get { return m_manager.ScreenManager; } }
        public static GUIEngine.GUIRenderer Renderer { get { return m_renderer; } }
        public static GUIEngine.GUIStyle Style { get { return m_style; } }
        public static GUIEngine.GUIDictionary Localization { get { return m_localization; } }
        public static GUIEngine.GUIRectangle Bounds { get { return m_bounds; } }

        /// <summary>
        /// While a load is in progress, additions go to the screen being loaded rather than the
        /// loading screen itself.
        /// </summary>
        static FrontEndScreen LoadingTargetOrActiveScreen()
        {
            return LoadingTargetScreen != null ? (FrontEndScreen)LoadingTargetScreen : (FrontEndScreen)ScreenManager.ActiveScreen;
        }

        /// <summary>
        /// Advances the GUI and then maps the Escape key to the active screen's back button.
        /// </summary>
        public static void Update(float _frameTime)
        {
            m_manager.Update( _frameTime );

            // The Escape key reading is how the device back key is handled here.
            bool back = Input.GetKeyDown(KeyCode.Escape);

            // Ignored while a touch is in progress, so back cannot fire in the middle of a
            // gesture.
            bool stopper = m_manager.InputContext.TouchState == GUITouchState.Nothing && back;

            if (stopper)
            {
                // Returns before the back button lookup, so nothing else in Update is skipped.
                if (BackButtonDisabled) 
                    return; 

                FrontEndScreen screen = (FrontEndScreen)ScreenManager.ActiveScreen;
                if (ScreenManager.InputAllowed && screen != null && screen.State == GUIEngine.GUIEffectState.Shown)
                {
                    if (screen.BackButton != null)
                    {
                        screen.BackButton.FakeReleased();
                    }
                }
            }
        }
        
        public static void Draw(float _frameTime)
        {
            // Don't backdrop on screens with their own background art
            GUIEngine.GUIScreen screen = ScreenManager.ActiveScreen;
            // These screens draw their own scene behind them; the static backdrop is cleared and
            // stays cleared until something sets it again.
            if (screen == HomeScreen || screen == HomeAdoptScreen || screen == MiniGameScreen || screen == InteractionsScreen)
            {
                Backdrop = null;
            }

            m_manager.Draw( _frameTime );
        }
        
        /// <summary>
        /// Pausing also mutes all wrapped audio; unpausing unmutes it.
        /// </summary>
        public static void Pause( bool val )
        {
            GameController.Paused = val;

            AudioSourceWrapper.Mute(val);
        }
        
        /// <summary>
        /// Before Initialize creates the dictionary, the key itself is returned, so early text
        /// shows raw ids instead of failing.
        /// </summary>
        public static string Local(string _id)
        {
            if (m_localization == null)
            {
                return _id;
            }
            else
            {
                return m_localization.LookUp(_id);
            }
        }
        
        /// <summary>
        /// Null when no load is pending or before the loading screen exists.
        /// </summary>
        public static GUIEngine.GUIScreen LoadingTargetScreen
        {
            get { return LoadingScreen != null ? LoadingScreen.TargetScreen : null; }
        }

        /// <summary>
        /// Uses the player's chosen name when one is stored; otherwise the localized breed name,
        /// with the key built from the lowercased breed, so a breed whose ToString is "Lion" reads
        /// "Animal_lion_Name".
        /// </summary>
        public static string CurrentCatName
        {
            get { return GameState.UnlockedCats[GameState.Cat.Breed].Name != null ? GameState.UnlockedCats[GameState.Cat.Breed].Name : Local("Animal_" + GameState.Cat.Breed.ToString().ToLower() + "_Name"); }
        }

        /// <summary>
        /// Installed as a delegate on CatBreedState in InitContent; rejects names before content is
        /// loaded, as well as null or empty ones.
        /// </summary>
        public static bool NameValidWithCurrentFont(string _name)
        {
            if (!GUI.InitializeCompleted)
                return false;

            if (_name == null)
                return false;

            // An empty string starts as false, so "" is rejected.
            bool result = _name.Length > 0;

            // A single character missing from the small font rejects the whole name, since it
            // could not be displayed.
            foreach (char c in _name)
                if (!GUIFonts.Small.HasCharacter(c))
                    result = false;

            return result;
        }
        #endregion // Internal

        #region Resources

        /// <summary>
        /// Loads the font resource group for the current language's script, swapping groups only
        /// when the script changes, then fetches the named fonts and sets the substitute-font
        /// settings.
        /// </summary>
        private static void LoadFonts()
        {
            string script;
            // Every language outside ja, zh and ko uses the Latin group.
            if (GameController.CurrentLanguage == "ja")
                script = "Japanese";
            else if (GameController.CurrentLanguage == "zh")
                script = "Chinese";
            else if (GameController.CurrentLanguage == "ko")
                script = "Korean";
            else
                script = "Latin";

            // Skipping the reload when the script is unchanged avoids unloading and reloading the
            // same group.
            if (GUIFonts.Script != script)
            {
                // changing fonts

                // down with the old
                if (GUIFonts.Script != null)
                {
                    // Null on the first call, when no script group has been loaded yet.
                    GameController.ResManager.UnloadGroup(GUIFonts.Script);
                }

                // up with the new
                GameController.ResManager.LoadGroup(script);
                GUIFonts.Script = script;
            }

            // required fonts
            GUIFonts.Small = GetFont("GUI_Font_Small");
            // Fetched by the same names for every script, so each script group needs all five of
            // these resources.
            GUIFonts.Medium = GetFont("GUI_Font_MediumFBD");
            GUIFonts.LargeB = GetFont("GUI_Font_LargeFB");
            GUIFonts.Large = GetFont("GUI_Font_LargeFBD");
            GUIFonts.VeryLarge = GetFont("GUI_Font_VeryLargeFBD");

            // fallback on large B if text can't be displayed with the current font
            if (GameController.CurrentLanguage == "zh" || GameController.CurrentLanguage == "ko")
            {
                // For Chinese and Korean, these SpriteBatch statics name a substitute font and two
                // sized fonts with matching scale factors; other languages reset them to null and
                // a scale of 1.
                SpriteBatch.s_substituteFont = GUIFonts.LargeB;
                SpriteBatch.s_dummyFont1 = GUIFonts.Small;
                SpriteBatch.s_dummyFont2 = GUIFonts.VeryLarge;
                SpriteBatch.s_scaleFont1 = 0.7692308f;
                SpriteBatch.s_scaleFont2 = 1.1538461f;
            }
            else
            {
                SpriteBatch.s_substituteFont = null;
                SpriteBatch.s_dummyFont1 = null;
                SpriteBatch.s_dummyFont2 = null;
                SpriteBatch.s_scaleFont1 = 1.0f;
                SpriteBatch.s_scaleFont2 = 1.0f;
            }

            // use EA word wrapping for non latin characters
            GUIEngine.GUIDialog.EAWordWrap = CurrentLanguageIsNonLatin;
        }

        /// <summary>
        /// Looks the font up in the sprite font resources; it must belong to a loaded group.
        /// </summary>
        private static Font GetFont(string _name)
        {
            Font f = ResSpriteFont.Get(_name);
            return (f);
        }

        /// <summary>
        /// Picks the logo group by the device display language rather than the game's chosen
        /// language, and swaps groups only when the choice differs from the one already loaded.
        /// </summary>
        private static void LoadKmalsLogo()
        {
            string KmalsLogoResGroup;
            // Korean shares the "Kmals_ja" group with Japanese; every other language uses
            // "Kmals_en".
            if (DeviceSettings.DisplayLanguage == "ja" || DeviceSettings.DisplayLanguage == "ko")
            {
                KmalsLogoResGroup = "Kmals_ja";
            }
            else
            {
                KmalsLogoResGroup = "Kmals_en";
            }

            // Unloads the old group before loading the new one, and records the new group so the
            // next call can compare against it.
            if (KmalsLogoResGroup != KmalsLogoResourceGroup)
            {
                if (KmalsLogoResourceGroup != null)
                {
                    GameController.ResManager.UnloadGroup(KmalsLogoResourceGroup);
                }

                KmalsLogoResourceGroup = KmalsLogoResGroup;
                GameController.ResManager.LoadGroup(KmalsLogoResourceGroup);
            }
        }

        /// <summary>
        /// Fills GUISounds from the sound resources; the main groups must already be loaded, which
        /// InitContent ensures by being called after them.
        /// </summary>
        private static void LoadSounds()
        {
            //Common sounds.
            GUISounds.ButtonBleep = ResSoundEffectClip.Get("GUI_ButtonBleep");
            GUISounds.ButtonBack = ResSoundEffectClip.Get("GUI_back");
            GUISounds.ChallengeFail = ResSoundEffectClip.Get("GUI_challenge_fail");
            GUISounds.ChallengeScore = ResSoundEffectClip.Get("GUI_challenge_score");
            GUISounds.ChallengeSuccess = ResSoundEffectClip.Get("GUI_challenge_success");
            GUISounds.Confirm = ResSoundEffectClip.Get("GUI_confirm");
            GUISounds.SelectChallenge = ResSoundEffectClip.Get("GUI_select_challenge");
            GUISounds.SelectInventory = ResSoundEffectClip.Get("GUI_select_inventory");
            GUISounds.SelectMap = ResSoundEffectClip.Get("GUI_select_map");
            GUISounds.Swipe = ResSoundEffectClip.Get("GUI_swipe");
            GUISounds.Keypress = ResSoundEffectClip.Get("GUI_keypress");
            GUISounds.ShopBuy = ResSoundEffectClip.Get("GUI_Buy");
            GUISounds.CameraNew = ResSoundEffectClip.Get("GUI_camera_new");
            GUISounds.CameraOld = ResSoundEffectClip.Get("GUI_camera_old");
            // The new-notifier sound reuses the challenge-score clip.
            GUISounds.NotifierNew = ResSoundEffectClip.Get("GUI_challenge_score");
        }

        /// <summary>
        /// Builds the shared button backgrounds, then loads fonts and sounds; called from
        /// InitializeAfterSplash once "GUIMain" is loaded.
        /// </summary>
        public static void InitContent()
        {
            Texture2D bg = ResTexture2D.Get("GUI_ButtonBackground");

            Texture2D bgh = ResTexture2D.Get("GUI_ButtonBackgroundHighlight");

            // The inner rectangle is inset 16 px on each side, so a 128x64 texture gets a
            // stretchable area of (16, 16, 96, 32).
            ButtonBackground = new GUIImageFramed(bg, new GUIRectangle(0.0f, 0.0f, bg.GetWidth(), bg.GetHeight()), new GUIRectangle(16.0f, 16.0f, bg.GetWidth() - 32, bg.GetHeight() - 32));
            ButtonBackgroundHighlight = new GUIImageFramed(bgh, new GUIRectangle(0.0f, 0.0f, bg.GetWidth(), bg.GetHeight()), new GUIRectangle(16.0f, 16.0f, bg.GetWidth() - 32, bg.GetHeight() - 32));

            LoadFonts();

            // this must be after the fonts have been loaded!
            CatBreedState.NameValidWithCurrentFont = NameValidWithCurrentFont;

            // Sounds are loaded last, after fonts and the name-check delegate.
            LoadSounds();
        }
        #endregion // Resources

        #region Helpers

        /// <summary>
        /// Plays at full volume on the shared Audio source; the overload below takes an explicit
        /// volume.
        /// </summary>
        public static void PlayOneShot( AudioClip _clip )
        {
            AudioSourceWrapper.PlayOneShot(Audio, _clip, 1.0f);
        }

        public static void PlayOneShot( AudioClip _clip, float _volume)
        {
            AudioSourceWrapper.PlayOneShot(Audio, _clip, _volume);
        }
        #endregion // Helpers

        #region Localization

        private static void InitLocalization()
        {
        }
        #endregion // Localization
    }
}
