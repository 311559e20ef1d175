/*
 * Home screen of the front end: it builds the corner buttons, shows the cub name banner once when
 * asked, and turns queued XP and coin gains, one at a time, into short sliding labels
 * ("whizzers"). Update drives the whizzers: once the screen is Shown and ShowElapsedTime reaches
 * WhizzerStartTime, it builds a new label only after the previous effect no longer has an owner. A
 * notifier requested while the screen is neither shown nor inbound is held in
 * AddNotifierOnNextInbound and raised in OnInboundBegin. ReadyForUpLevelBanner reports when none
 * of this work is pending, and Clear drops what Init and Update created.
 */
using System.Collections.Generic;
using GUIEngine;
using UnityEngine;
using Rendering;
using GameCodeShared;
using MediaUtils;

namespace FrontEnd
{
    public class Home : FrontEndScreen
    {
        // Members

        public bool ShowCubName;
        const float ShowCubNameTime = 4f; // time to delay the whizzer after the cub name has been shown

        GUIBannerScreenButton InventoryButton;
        GUIBannerScreenButton ChallengesButton;
        GUIBannerScreenButton CertificateButton;
        NotifierBanner NotifierBar;

        /// <summary>
        /// Combined width of the two top corner containers, set at the end of Init; ShowName
        /// subtracts it from the screen width, and before Init runs it is 0.
        /// </summary>
        float topButtonsWidth;

        // When we have acquired XP or Coins we want to show that in the screen, this lovely container has it
        GUIContainer WhizzerCt;
        // The effect to slide the container to the position
        WhizzerEffect Whizzer;
        /// <summary>
        /// Value ShowElapsedTime must reach before Update builds a whizzer; OnInboundBegin sets it
        /// to 4.5 when the cub name will be shown, otherwise to 0.
        /// </summary>
        float WhizzerStartTime;

        // Constructors

        public Home(string _name)
            : base(_name)
        {
            AllowGUIAdd = true;
            ShowCubName = false;

            AddNotifierOnNextInbound = false;
        }

        // Properties

        public bool ReadyForUpLevelBanner
        {
            get
            {
                // True only when the screen is fully shown, no notifier bar is attached, no
                // whizzer effect still has an owner, and both the XP and money gain queues are
                // empty.
                return (State == GUIEffectState.Shown)
                    && (NotifierBar == null || NotifierBar.Parent == null)
                    && (Whizzer == null || Whizzer.Owner == null)
                    && GameCodeShared.XPManager.XPGains.Count == 0
                    && GameCodeShared.MoneyManager.MoneyGains.Count == 0;
            }
        }

        /// <summary>
        /// Set when a notifier cannot be shown yet; OnInboundBegin clears it and raises the
        /// notifier.
        /// </summary>
        internal bool AddNotifierOnNextInbound;
        public void AddNotifier()
        {
            // A pending deferral takes priority: if the flag is already set, the notifier is not
            // shown now, even while the screen is shown, and the flag simply stays set.
            if (!AddNotifierOnNextInbound
                && (State == GUIEffectState.Shown || State == GUIEffectState.Inbound))
            {
                InvokeNotifier(0f);
            }
            else
            {
                AddNotifierOnNextInbound = true;
            }
        }

        public void AddFurtherNotifier()
        {
            // Unlike AddNotifier, this ignores a pending deferral and shows the notifier with a
            // 0.1 second delay whenever the screen is shown or inbound.
            if (State == GUIEffectState.Shown || State == GUIEffectState.Inbound)
            {
                InvokeNotifier(0.1f);
            }
            else
            {
                AddNotifierOnNextInbound = true;
            }
        }

        void InvokeNotifier(float _delay)
        {
            // Only one notifier bar is attached at a time, so an attached bar is removed before a
            // new one is built.
            if (NotifierBar != null && NotifierBar.Parent != null)
            {
                Root.Remove(NotifierBar);
            }
            NotifierBar = Notifier.BuildNewItemInfo(_delay);
            // BuildNewItemInfo can return null, and then nothing is added; NotifierBar stays null,
            // which ReadyForUpLevelBanner treats as no notifier.
            if (NotifierBar != null)
            {
                Root.Layout.Add(NotifierBar, GUILocation.BottomRight);
            }
        }

        public override void OnInboundBegin()
        {
            // Discards a whizzer left from an earlier visit so Update starts a fresh one.
            if (WhizzerCt != null && WhizzerCt.Parent == Root) Root.Remove(WhizzerCt);
            WhizzerCt = null;
            Whizzer = null;
            // Holds whizzers back until after the name banner: 4 + 0.5 = 4.5 seconds of shown time
            // when ShowCubName is set, and none otherwise.
            WhizzerStartTime = ShowCubName ? ShowCubNameTime + 0.5f : 0f;

            if (AddNotifierOnNextInbound)
            {
                AddNotifierOnNextInbound = false;
                InvokeNotifier(0f);
            }

            // Unpauses the GUI while this screen comes in; OnOutboundBegin pauses it again.
            GUI.Pause(false);
            base.OnInboundBegin();
        }

        public override void OnOutboundBegin()
        {
            GUI.Pause(true);
            base.OnOutboundBegin();
        }

        public override void Update(GUIUpdateContext _context)
        {
            // Waits until the screen manager has made this the active screen, then clears the flag
            // so the name appears once per request.
            if(ShowCubName && ScreenManager.ActiveScreen == this)
            {
                ShowName();
                ShowCubName = false;
            }

            if(State == GUIEffectState.Shown && ShowElapsedTime >= WhizzerStartTime)
            {
                // Only one whizzer runs at a time: a new gain is dequeued only when there is no
                // effect or the last effect's Owner is null.
                if (Whizzer == null  || Whizzer.Owner == null)
                {
                    if (WhizzerCt != null && WhizzerCt.Parent == Root) Root.Remove(WhizzerCt);
                    Whizzer = null;

                    WhizzerCt = WhizzerItem();
                    if (WhizzerCt != null)
                    {
                        // Placed at half the width and 5% down from the top; the effect then
                        // slides it left by 30% of the root width.
                        Root.Add(WhizzerCt, new Vector2(Root.Size.x * 0.5f, Root.Size.y * 0.05f));
                        Whizzer = new WhizzerEffect(WhizzerCt, Root.Size.x * 0.3f);
                    }
                }
            }

            // When the GUI must pause for a system message, this screen gives way to the main menu
            // screen.
            if (GUI.ShouldPauseDueToSystemMessage())
            {
                ScreenManager.ShowScreen(GUI.MainMenuScreen);
            }

            base.Update(_context);
        }

        void ShowName()
        {
            GUIBanner Banner = new GUIBanner();
            Banner.FadeIn = 0f;
            Banner.LifeTime = ShowCubNameTime;

            GUIDialog Dialog = new GUIDialog();
            // Limits the name to 90% of the width left beside the top buttons, e.g. a 1000-wide
            // screen with 300 of buttons gives 630.
            Dialog.MaxTextWidth = (GUI.Bounds.Width - topButtonsWidth) * 0.9f;
            Vector2 nameSize = SpriteBatchExtensions.MeasureString(GUIFonts.Large, GUI.CurrentCatName);
            // Uses the Large font if the name measures narrower than the limit, and Medium
            // otherwise.
            if (nameSize.x < Dialog.MaxTextWidth)
            {
                Dialog.Legend = new GUIText(GUIFonts.Large, GUI.CurrentCatName);
            }
            else
            {
                Dialog.Legend = new GUIText(GUIFonts.Medium, GUI.CurrentCatName);
            }

            // Sizes the banner from the dialog after its legend has been set.
            Banner.ASize= Dialog.Size;
            Banner.Add(Dialog);

            Root.Layout.Add(Banner, GUILocation.Top, new Vector2(0f, Root.Size.y * 0.05f));
        }

        public override void OnInboundEnd()
        {
            // Clears the stored photo image, then makes sure the achievement is awarded, each time
            // the inbound transition ends.
            SystemInformation.PhotoImage = null;

            ////////////////////////////////////////////// AwardAchievement
            AchievementManager.EnsureAward(AchievementID.AFriendForLife);
            base.OnInboundEnd();
        }

        public override void Clear()
        {
            // Drops the references that Init, Update and InvokeNotifier create, along with the
            // deferred notifier flag, so a later Init starts clean.
            InventoryButton = null;
            ChallengesButton = null;
            CertificateButton = null;
            NotifierBar = null;

            WhizzerCt = null;
            Whizzer = null;
            WhizzerStartTime = 0f;

            AddNotifierOnNextInbound = false;
            base.Clear();
        }

        /// <summary>
        /// Builds two top corner groups, each inset by BorderXOffset of the screen width: the left
        /// one holds the back button (to the main menu) and the certificate button, the right one
        /// holds the inventory and challenges buttons.
        /// </summary>
        public override void Init()
        {
            GUIContainer TopLeft = new GUIContainer();
            TopLeft.Layout.ACellSpacing = new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f);
            TopLeft.Layout.Begin();
            BackButton = new GUIPauseScreenButton(GUI.MainMenuScreen);
            TopLeft.Layout.Add(BackButton, GUILocation.CentreLeft);

            CertificateButton = new GUIBannerScreenButton(GUI.CertificateScreen, new GUIImage(ResTexture2D.Get("GUI_CertificateIcon")));
            CertificateButton.ReleasedSound = GUISounds.SelectChallenge;         
            TopLeft.Layout.Add(CertificateButton, GUILocation.CentreRight);
            TopLeft.Layout.End();
            Root.Layout.Add(TopLeft, GUILocation.TopLeft, new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f));

            GUIContainer TopRight = new GUIContainer();
            TopRight.Layout.ACellSpacing = new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f);
            TopRight.Layout.Begin();
            InventoryButton = new GUIBannerScreenButton(GUI.InventoryScreen, new GUIImage(ResTexture2D.Get("GUI_InventoryIcon")));
            InventoryButton.ReleasedSound = GUISounds.SelectInventory;
            TopRight.Layout.Add(InventoryButton, GUILocation.CentreRight);

            ChallengesButton = new GUIBannerScreenButton(GUI.ChallengesScreen, new GUIImage(ResTexture2D.Get("GUI_ChallengesIcon")));
            ChallengesButton.ReleasedSound = GUISounds.SelectChallenge;
            TopRight.Layout.Add(ChallengesButton, GUILocation.CentreLeft);
            TopRight.Layout.End();
            Root.Layout.Add(TopRight, GUILocation.TopRight, new Vector2(-GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f));

            // Read after both Layout.End calls, so the container sizes are final.
            topButtonsWidth = TopLeft.Size.x + TopRight.Size.x;

            base.Init();
        }

        /// <summary>
        /// Dequeues at most one gain per call, and XP gains are taken before money gains; returns
        /// null when both queues are empty. The label shows NewValue - OldValue, so a gain from 120
        /// to 150 shows "30".
        /// </summary>
        GUIContainer WhizzerItem()
        {
            GUIContainer WhizzerCt = null;
            if (GameCodeShared.XPManager.XPGains.Count > 0)
            {
                WhizzerCt = new GUIContainer();
                WhizzerCt.TextPadding = Vector2.zero;
                GameCodeShared.XPManager.XPGain gain = GameCodeShared.XPManager.XPGains.Dequeue();
                GUIText text = new GUIText(GUIFonts.Medium, (gain.NewValue - gain.OldValue).ToString());
                text.Colour = GUIColour.RGB(18, 196, 202);
                text.ShadowColour = GUIColour.Black * 0.8f;
                WhizzerCt.Layout.Begin();
                WhizzerCt.Layout.Add(text, GUILocation.Centre);
                WhizzerCt.Layout.End();
            }
            else
            if (GameCodeShared.MoneyManager.MoneyGains.Count > 0)
            {
                WhizzerCt = new GUIContainer();
                WhizzerCt.TextPadding = Vector2.zero;
                GameCodeShared.MoneyManager.MoneyGain gain = GameCodeShared.MoneyManager.MoneyGains.Dequeue();
                GUIText text = new GUIText(GUIFonts.Medium, (gain.NewValue - gain.OldValue).ToString());
                text.Colour = GUIColour.RGB(230, 178, 40);
                text.ShadowColour = GUIColour.Black * 0.8f;
                GUIImage image = new GUIImage(ResTexture2D.Get("GUI_Coins"));
                // The coin icon is 5% of the root height and sits to the left of the amount.
                image.AHeight = Root.Size.y * 0.05f;

                WhizzerCt.Layout.Begin();
                WhizzerCt.Layout.Add(image, GUILocation.CentreLeft);
                WhizzerCt.Layout.Add(text, GUILocation.CentreRight);
                WhizzerCt.Layout.End();
            }

            return WhizzerCt;
        }

        /// <summary>
        /// Fades in for 0.05 s, holds for 0.4 s and fades out for 0.05 s, a total of 0.5 s. The key
        /// translations move in proportion to time: 10% of the slide at 0.05 s, 90% at 0.45 s and
        /// all of it at the end, so a slide of 300 gives 30, 270 and 300 to the left. The
        /// constructor attaches the effect to its owner and starts it, and Update treats a null
        /// Owner as finished.
        /// </summary>
        public class WhizzerEffect : GUIBasicEffect
        {
            // Methods
            public WhizzerEffect(GUIObject _owner, float _slidex)
            {
                RemoveFromOwnerOnDone = true;
                SetDurations(0.05f, 0.4f, 0.05f);
                SetKeyAlphas(new float[] { 0f, 1f, 1f, 0f });
                SetKeyTranslations(new Vector2[] { Vector2.zero
                    , new Vector2(-_slidex * 0.05f / 0.5f, 0f)
                    , new Vector2(-_slidex * 0.45f / 0.5f, 0f)
                    , new Vector2(-_slidex, 0f)});
                _owner.AddEffect(this);
                Show();
            }
        }
    }
}
