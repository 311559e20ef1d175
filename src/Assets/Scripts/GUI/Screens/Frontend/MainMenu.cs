/*
 * Builds the main menu screen, whose buttons depend on whether it is the root screen, whether the
 * game has been played and whether trial mode is on. Rebuild runs on every inbound transition and
 * replaces the menu, the logo, the per-item slide effects and the corner play or back button.
 * OnInboundBegin and OnOutboundBegin then show or hide those effects. Menu items slide in
 * alternately from the left and right with a staggered delay, and the corner button moves side to
 * side without end.
 */
using System;
using UnityEngine;
using GUIEngine;
using GameCodeShared;
using Rendering;

namespace FrontEnd
{
    public class MainMenu : FrontEndScreen
    {
        private GUIContainer Menu;
        private GUIWobblySlideEffect[] effects;
        private GUIWobblySlideEffect buyEffect;
        private GUIBasicEffect playButtonEffect;
        private GUIButton BuyButton;
        private GUIButtonToShowScreen SyncButton;

        public MainMenu(string _name) : base(_name) { }

        /// <summary>
        /// A true/false indication of whether the game has ever been played.
        /// </summary>
        public static bool IsFirstPlay
        {
            // It is true when no cat is selected or when the selected cat's breed has a play count
            // of zero.
            get { return GameState.Cat == null || GameState.UnlockedCats[GameState.Cat.Breed].History.PlayCount == 0; }
        }

        // INotifyOnScreen... stuff

        public override void OnInboundBegin()
        {
            GUI.Pause(true);
            // Rebuild has to run before the loop, because it replaces the effects array and the
            // play button effect that are reshown below.
            Rebuild();
            for (int i = 0; i < effects.Length; ++i)
                effects[i].Reshow();
            if (buyEffect != null)
                buyEffect.Reshow();
            if (playButtonEffect != null)
                playButtonEffect.Reshow();

            base.OnInboundBegin();
        }

        public override void OnOutboundBegin()
        {
            for (int i = 0; i < effects.Length; ++i)
                effects[i].Hide();
            if (buyEffect != null)
                buyEffect.Hide();
            if (playButtonEffect != null)
                playButtonEffect.Hide();

            base.OnOutboundBegin();
        }

        public override void OnInboundBeginAsRoot()
        {
            base.OnInboundBeginAsRoot();
        }

        public override void Update(GUIUpdateContext _context)
        {
            // Only show the buy button in the trial version.
            if (BuyButton != null && !GameController.IsTrialMode)
            {
                BuyButton.Active = false;
                BuyButton.Visible = false;
            }

            base.Update(_context);
        }

        public void Rebuild()
        {
            // Whether this is the root screen is read first, and it decides both the menu items
            // and whether the corner button is a play button or a back button.
            bool isRoot = (ScreenManager.RootScreen == this);
            {
                Root.Clear();
                BuyButton = null;
                buyEffect = null;
                playButtonEffect = null;
                SyncButton = null;

                Vector2 offset = Vector2.zero;

                // The count starts at 1 for Options and matches the number of menu children: a
                // first play at root gives 3, and a later play in trial mode gives 1 + 2 + 1 + 1 =
                // 5.
                int numMenuItems = 1;
                Menu = new GUIContainer();
                // The first-play button is used only at root; otherwise the menu offers animal
                // selection and synchronisation.
                if (isRoot && IsFirstPlay)
                {
                    ++numMenuItems;
                    Menu.Add(new GUIButtonToFirstPlay());
                }
                else
                {
                    numMenuItems += 2;
                    Menu.Add(new GUIButtonToShowScreen(GUI.AnimalSelectionScreen, GUI.Local("GUI_CHOOSE_ANIMAL")));
                    SyncButton = new GUIButtonToShowScreen(GUI.SyncGameScreen, GUI.Local("GUI_SYNCHRONIZATION"));
                    Menu.Add(SyncButton);
                }

                Menu.Add(new GUIButtonToShowScreen(GUI.HelpAndOptionsScreen, GUI.Local("GUI_Options")));

                if (GameController.IsTrialMode)
                {
                    ++numMenuItems;
                    Menu.Add(new GUIButtonToPurchaseGame());
                }
                ++numMenuItems;
                Menu.Add(new GUIButtonToExitGame(GUI.Local("GUI_EXIT_GAME")));

                // Grid: Menu (vertical).
                GridLayout GridMenu = new GridLayout(Menu.Children.Count, 1, new Vector2(GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));
                Menu.Layout = GridMenu;

                // Each item beyond three offsets the menu by 7% of the screen height, so 5 items
                // give an offset of 0.14 times the height.
                if (numMenuItems > 3)
                {
                    offset = new Vector2(0, (numMenuItems - 3) * GUI.Bounds.Height * 0.07f);
                }

                Root.Layout.Add(Menu, GUILocation.Centre, offset);

                GUIImage logo = new GUIImage(ResTexture2D.Get("KmalsLogo"));
                logo.AWidth = GUI.Bounds.Width * 0.45f;
                Root.Layout.Add(logo, GUILocation.Top, new Vector2(0, GUI.Bounds.Height * 0.03f));

                effects = new GUIWobblySlideEffect[Menu.Children.Count];
                float[] xs = new float[] { -GUI.Bounds.Width, GUI.Bounds.Width };
                float[] angles = new float[] { 10.0f, -10.0f };
                for (int i = 0; i < Menu.Children.Count; ++i)
                {
                    // The parity of i picks the side and tilt, and the delay grows by 0.06s per
                    // item: item 3 comes from +width with a -10 angle after 0.18s.
                    effects[i] = new GUIWobblySlideEffect(new Vector2(xs[i & 1], 0), Vector2.zero, new Vector2(angles[i & 1], 0));
                    Menu.Children[i].AddEffect(effects[i]);
                    effects[i].SetDelays(i * 0.06f);
                }

                playButtonEffect = new GUIBasicEffect();
                // Zero-length in and out phases with an endless hold keep the effect running until
                // it is hidden.
                playButtonEffect.SetDurations(0, GUIEffect.Forever, 0);
                // The keys move the button 5 units left and 5 right and then back, once every 1.2
                // seconds.
                playButtonEffect.SetKeyTranslations(new Vector2[] { Vector2.zero, new Vector2(-5, 0), new Vector2(5, 0), Vector2.zero });
                playButtonEffect.SetCycleTime(1.2f);

                // Spawn a play button in the corner.
                if (isRoot)
                {
                    if (IsFirstPlay)
                    {
                        // A first play at root has no corner button, so the effect is dropped and
                        // the null checks in the transition handlers skip it.
                        playButtonEffect = null;
                    }
                    else
                    {
                        StandardButton playButton = new GUIButtonToPlay();
                        Root.Layout.Add(playButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));
                        playButton.AddEffect(playButtonEffect);
                        playButtonEffect.Show();
                    }
                }
                else // Play button pointing back.
                {
                    // When not root, the corner button acts as Back with a play image, unless
                    // GUI.AdoptionRefused is set, in which case it is a real play button.
                    if (GUI.AdoptionRefused)
                        BackButton = new GUIButtonToPlay();
                    else
                        BackButton = new GUIButtonToUnshowScreen(new GUIImage(ResTexture2D.Get("GUI_Play")));

                    Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));
                    BackButton.AddEffect(playButtonEffect);
                    playButtonEffect.Show();
                }
            }
        }
    }
}
