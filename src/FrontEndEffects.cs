/*
 * Builds front-end GUI pieces: a confirmation banner, a notifier banner for new unlocks,
 * paging-grid helpers and a swipeable paging screen. Notifier.BuildNewItemInfo drains the
 * UnlockManager queues into a banner of up to five image buttons that slides in and stays until
 * hidden; each button's release handler asks GUI to show the related shop, map, inventory or
 * screen. A ConfirmationDialog keeps itself alive until Dismiss runs, which the OK and Cancel
 * handlers added by BuildConfirmationDialog call. PagingScreen wires a GUIPageControl in Init,
 * forwards input and per-frame updates to it, and shows the swipe hint only while there is more
 * than one page. PagingGridStyle turns a layout ID into sizes by indexing small static tables and
 * scaling them by the bottom frame's bounds.
 */
using System;
using GameCodeShared;
using GUIEngine;
using UnityEngine;

namespace FrontEnd
{
    /// <summary>
    /// Banner that never expires on its own: Update holds its Age just short of the end of the
    /// fade-in window until Dismiss is called, which then lets it run through fade-out.
    /// </summary>
    public class ConfirmationDialog : GUIBanner
    {
        public StandardButton Ok;
        public StandardButton Cancel;
        public GUIDialog Title;
        public GUIDialog Question;

        /// <summary>
        /// Set once by Dismiss and never cleared; while false, Update keeps holding Age back.
        /// </summary>
        bool Dismissed = false;

        public ConfirmationDialog()
        {
            // Ten seconds is only the nominal length, because Update never lets Age reach it
            // before Dismiss.
            LifeTime = 10.0f;
        }

        public override void Update(GUIUpdateContext _context)
        {
            // Whenever this frame would carry Age past LifeTime - FadeIn, it is pulled back by the
            // frame time first; if FadeIn were 0.5, Age would stay under 9.5.
            if (!Dismissed)
            {
                // Don't ever end!
                if (Age + _context.FrameTime > LifeTime - FadeIn) // LifeTime includes fade in and out...
                    Age -= _context.FrameTime;
            }

            base.Update(_context);
        }

        /// <summary>
        /// Dismissed must be set before Age moves, or the next Update would pull Age back again;
        /// jumping Age to LifeTime - FadeOut starts the fade-out at once, e.g. 10 - 0.6 = 9.4.
        /// </summary>
        public void Dismiss()
        {
            Dismissed = true;
            Age = LifeTime - FadeOut;
        }
    }

    /// <summary>
    /// Banner used by Notifier.BuildNewItemInfo: it plays a sound on its first Update and calls
    /// GUI.NotifyFurtherNewUnlocks when it dies.
    /// </summary>
    public class NotifierBanner : GUIBanner
    {
        /// <summary>
        /// True until the first Update, so the sound plays once per banner.
        /// </summary>
        public bool Ping = true;

        public NotifierBanner()
        {
        }

        /// <summary>
        /// Stops input, then hides the banner's effect, but only when it has exactly one effect, as
        /// with the single slide added by BuildNewItemInfo; with any other count nothing is hidden.
        /// </summary>
        public void SlideOut()
        {
            Interactive = false;

            // Slide out...
            if (Effects.Count == 1)
            {
                Effects[0].Hide();
            }
        }

        /// <summary>
        /// base.Die runs first, and only then is GUI told it may notify further unlocks.
        /// </summary>
        public override void Die()
        {
            base.Die();
            GUI.NotifyFurtherNewUnlocks();
        }

        public override void Update(GUIUpdateContext _context)
        {
            if (Ping)
            {
                Ping = false;
                GUI.PlayOneShot(GUISounds.NotifierNew);
            }
            base.Update(_context);
        }
    }

    /// <summary>
    /// Keeps track of new things
    /// </summary>
    class Notifier
    {
        public Notifier()
        {
        }

        /// <summary>
        /// Square side equals the smaller of 20% of screen height and 128; a 480-high screen gives
        /// 96, while a 1080-high one gives 216, capped to 128. The static initializer reads
        /// GUI.Bounds once, when the class is first used.
        /// </summary>
        static Vector2 NotifierButtonSize = new Vector2(Mathf.Min(GUI.Bounds.Height * 0.2f, 128.0f), Mathf.Min(GUI.Bounds.Height * 0.2f, 128.0f));

        #region Debug menu Access
        /// <summary>
        /// Puts one entry into each of five queues, leaving environments empty. Because the cat
        /// sets gotNew in BuildNewItemInfo, the first banner shows only the cat and the others stay
        /// queued for a later banner.
        /// </summary>
        public static void testUnlocks()
        {
            GameCodeShared.UnlockManager.NewCats.Enqueue(GameCodeShared.CatID.FishingCat);
            GameCodeShared.UnlockManager.NewChallenges.Enqueue(GameCodeShared.ChallengeID.TricksGame_Easy);
            GameCodeShared.UnlockManager.NewItems.Enqueue(GameCodeShared.UnlockableItemID.Collar_PatchworkRed);
            GameCodeShared.UnlockManager.NewStackables.Enqueue(GameCodeShared.StackableItemID.Food_Steak);
            GameCodeShared.UnlockManager.NewShopItems.Enqueue(GameCodeShared.UnlockableItemID.LargeBall_BeachSilver);
        }
        #endregion

        #region Methods for constructing objects

        /// <summary>
        /// Same as the delayed overload with no delay before the slide-in.
        /// </summary>
        public static NotifierBanner BuildNewItemInfo()
        {
            return BuildNewItemInfo(0.0f);
        }

        /// <summary>
        /// Returns a banner holding up to five buttons, or null when every queue it reads is empty.
        /// Callers must check for null.
        /// </summary>
        public static NotifierBanner BuildNewItemInfo(float _delay)
        {
            NotifierBanner ret = new NotifierBanner();

            // Set duration parameters
            ret.LifeTime = 6.0f;
            ret.FadeIn = 0.6f;
            ret.FadeOut = 0.6f;

            // Padding
            ret.TextPadding = Vector2.zero;

            // can be dismissed by touch during these 
            ret.KeepOnTouch = true;

            // Title...
            GUIText title = new GUIText(GUIFonts.VeryLarge, GUI.Local("GUI_Newly_Available"));
            title.Colour = GUIColour.YellowGreen;

            // Content...
            GUIContainer content = new GUIContainer();
            
            // Set only by the cat and map sections, so once either adds a button, all later
            // categories are skipped and stay queued. The challenge, equipment and food sections
            // do not set it, so they can share one banner: two challenges and four items give two
            // challenge buttons and three item buttons, with one item left queued.
            bool gotNew = false;

            #region Animals
            // Dequeues one cat per button, stopping at five buttons or an empty queue.
            while (content.Children.Count < 5 && UnlockManager.NewCats.Count > 0)
            {
                GUIButton b = CreateCatButton(UnlockManager.NewCats.Dequeue());
                content.Add(b);
                gotNew = true; 
            }
            #endregion

            #region Map
            // One map button covers every queued environment, since the whole queue is cleared
            // instead of dequeued.
            if (!gotNew && content.Children.Count < 5 && UnlockManager.NewEnvironments.Count > 0)
            {
                UnlockManager.NewEnvironments.Clear(); // unimplemented
                GUIButton b = CreateMapButton();
                content.Add(b);
                gotNew = true;
            }
            #endregion

            #region Challenges
            // Each loop checks the five-button cap again, so earlier categories use up the room
            // left for later ones.
            while (!gotNew && content.Children.Count < 5 && UnlockManager.NewChallenges.Count > 0)
            {
                GUIButton b = CreateChallengeButton(UnlockManager.NewChallenges.Dequeue());
                content.Add(b);
            }
            #endregion

            #region Equipment
            while (!gotNew && content.Children.Count < 5 && UnlockManager.NewItems.Count > 0)
            {
                GUIButton b = CreateInventoryButton(UnlockManager.NewItems.Dequeue());
                content.Add(b);
            }
            #endregion

            #region Food & Drink
            // Food and drink ids share one queue; the button's handler picks the inventory
            // category later.
            while (!gotNew && content.Children.Count < 5 && UnlockManager.NewStackables.Count > 0)
            {
                GUIButton b = CreateStackableButton(UnlockManager.NewStackables.Dequeue());
                content.Add(b);
            }            
            #endregion

            #region Shop
            // Like the map, one shop button stands for all queued shop items, since the queue is
            // cleared.
            if (!gotNew && content.Children.Count < 5 && UnlockManager.NewShopItems.Count > 0)
            {
                UnlockManager.NewShopItems.Clear(); // unimplemented
                GUIButton b = CreateShopButton();
                content.Add(b);
            }
            #endregion

            // When nothing was added, the title text is dropped and null is returned.
            if (content.Children.Count > 0)
            {
                // Position the content, assumes GridLayout as that's what we create it with
                GridLayout container_layout = new GridLayout(1, content.Children.Count);
                // Buttons are spaced 16 units apart on x only.
                container_layout.ACellSpacing = new Vector2(16.0f, 0.0f); // no vertical padding between buttons
                content.Layout = container_layout;
                ret.Add(content);

                // Position the title and content...
                ret.Layout.Begin();
                ret.Layout.Add(title, GUILocation.Top);
                ret.Layout.Add(content, GUILocation.Bottom);
                ret.Layout.End();

                // Slide all that in
                GUISlideInOutEffect slide = new GUISlideInOutEffect(ret.Size.x, 0.0f);
                // The hold time is GUIEffect.Forever, so the banner stays until the slide is
                // hidden, as SlideOut does; _delay only pushes back the slide-in.
                slide.SetDurations(0.5f, GUIEffect.Forever, 0.5f);
                slide.SetDelays(_delay, 0.0f);
                ret.AddEffect(slide);
                slide.Show();

                // The banner starts shifted by its own width on x, the same width given to the
                // slide effect.
                ret.Translation = new Vector2(ret.Size.x, 0.0f);

                return ret;
            }
            else
                return null;
        }

        static NotifierButton CreateShopButton()
        {
            NotifierButton ret = new NotifierButton("GUI_Shop");
            ret.ButtonReleased += (_sender, _args) =>
            {
                GUI.ShowShop();
            };
            return ret;
        }

        static NotifierButton CreateInventoryButton(UnlockableItemID _id)
        {
            // Texture name is "GUI_" plus the enum name, e.g. Collar_PatchworkRed gives
            // "GUI_Collar_PatchworkRed".
            string resource = "GUI_" + _id.ToString();
            NotifierButton ret = new NotifierButton(resource);
            ret.ButtonReleased += (_sender, _args) =>
            {
                // The lambda captures _id, so each button opens the inventory at its own item.
                GUI.ShowInventory(_id);
            };
            return ret;
        }

        static NotifierButton CreateMapButton()
        {
            string resource = "GUI_Map";
            NotifierButton ret = new NotifierButton(resource);
            ret.ButtonReleased += (_sender, _args) =>
            {
                GUI.ShowMap();
            };
            return ret;
        }

        static NotifierButton CreateStackableButton(StackableItemID _id)
        {
            NotifierButton ret = new NotifierButton("GUI_" + _id.ToString());
            ret.ButtonReleased += (_sender, _args) =>
            {
                // Relies on enum order: every id up to Food_ChickenDrumstick opens the Food
                // category, and any later id opens Drink.
                if (_id <= StackableItemID.Food_ChickenDrumstick)
                    GUI.ShowInventory(Inventory.CategoryName.Food);
                else
                    GUI.ShowInventory(Inventory.CategoryName.Drink);
            };
            return ret;
        }

        static NotifierButton CreateCatButton(CatID _id)
        {
            // Cat buttons keep the full button height with width scaled by 186/242, about 0.769;
            // with a 128 height the width is about 98.4.
            NotifierButton ret = new NotifierButton("GUI_" + _id.ToString(), 186.0f/242.0f);
            ret.ButtonReleased += (_sender, _args) =>
            {
                GUI.ScreenManager.ShowScreen(GUI.AnimalSelectionScreen);
            };
            return ret;
        }

        static NotifierButton CreateChallengeButton(ChallengeID _id)
        {
            // Challenge buttons take their image from the challenge's own ImageName instead of a
            // name built from the id.
            NotifierButton ret = new NotifierButton(GameController.GetChallenge(_id).ImageName);
            ret.ButtonReleased += (_sender, _args) =>
            {
                GUI.ScreenManager.ShowScreen(GUI.ChallengesScreen);
            };
            return ret;
        }

        /// <summary>
        /// Image button sized from NotifierButtonSize; the two-argument form keeps its height and
        /// scales its width by the given aspect ratio.
        /// </summary>
        private class NotifierButton : StandardButton
        {
            public NotifierButton(string _resource) :
                base(NotifierButtonSize, new GUIImage(SafeTexture(_resource)))
            {
            }
            public NotifierButton(string _resource, float _aspectRatio) :
                base(NotifierButtonSize.y * _aspectRatio, NotifierButtonSize.y, new GUIImage(SafeTexture(_resource)))
            {
            }
            /// <summary>
            /// If the texture lookup throws, "GUI_Empty" is loaded instead, so a missing resource
            /// still gives a button.
            /// </summary>
            private static GUIImage SafeTexture(string _resource)
            {
                Texture2D t;
                
                try
                {
                    t = Rendering.ResTexture2D.Get(_resource);
                }
                catch
                {
                    t = Rendering.ResTexture2D.Get("GUI_Empty");
                }
                
                return new GUIImage(t);
            }
        }

        /// <summary>
        /// Builds a dialog with an optional title and question, OK at centre right and Cancel at
        /// centre left. For each button the client handler is subscribed before the handler that
        /// calls Dismiss, so the client's code runs while the dialog is still shown.
        /// </summary>
        public static ConfirmationDialog BuildConfirmationDialog(string _title, string _text, GUIButton.ButtonEventHandler _okHandler, GUIButton.ButtonEventHandler _cancelHandler)
        {
            ConfirmationDialog ret = new ConfirmationDialog();
            // The dialog takes 95% of screen width and 90% of height; the title and question both
            // use its width as their text limit.
            ret.ASize = new Vector2(GUI.Bounds.Width * 0.95f, GUI.Bounds.Height * 0.9f);
                        
            // Title...
            if (_title != null)
            {
                GUIDialog d = new GUIDialog();
                d.MaxTextWidth = ret.Size.x;
                Vector2 size = GUIFonts.VeryLarge.MeasureString(_title);
                GUIText title;
                // VeryLarge is used only when the whole title fits on one line within that width;
                // otherwise Medium is used.
                if (size.x < d.MaxTextWidth)
                {
                    title = new GUIText(GUIFonts.VeryLarge, _title);
                }
                else
                {
                    title = new GUIText(GUIFonts.Medium, _title);
                }
                d.Legend = title;
                ret.Layout.Add(d, GUILocation.Top);
                ret.Title = d;
            }

            // Buttons...
            ret.Ok = new OKButton();
            ret.Cancel = new CancelButton();

            // Client releaded handlers...
            if (_okHandler != null)
            {
                // Null handlers are skipped, so a caller may pass null for either button.
                ret.Ok.ButtonReleased += _okHandler;
            }
            if (_cancelHandler != null)
            {
                ret.Cancel.ButtonReleased += _cancelHandler;
            }

            // Parent releaded handlers...
            ret.Ok.ButtonReleased += (object s, GUIButton.ButtonEventArgs a) =>
            {
                // The cast assumes the button's Parent is the dialog, which holds because the
                // layout adds the buttons straight to it.
                ConfirmationDialog parent = (ConfirmationDialog)((GUIButton)s).Parent;
                parent.Dismiss();
            };
            ret.Cancel.ButtonReleased += (object s, GUIButton.ButtonEventArgs a) =>
            {
                ConfirmationDialog parent = (ConfirmationDialog)((GUIButton)s).Parent;
                parent.Dismiss();
            };
            
            // Both buttons are pushed in from the sides by BorderXOffset times screen width.
            ret.Layout.Add(ret.Ok, GUILocation.CentreRight, new Vector2(-GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0.0f));
            ret.Layout.Add(ret.Cancel, GUILocation.CentreLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0.0f));

            // Question...
            if (_text != null)
            {
                GUIDialog d = new GUIDialog();
                d.MaxTextWidth = ret.Size.x;
                Vector2 size = GUIFonts.VeryLarge.MeasureString(_text);
                GUIText title;
                if (size.x < d.MaxTextWidth)
                {
                    title = new GUIText(GUIFonts.VeryLarge, _text);
                }
                else
                {
                    title = new GUIText(GUIFonts.Medium, _text);
                }
                // Same font rule as the title, but the question is yellow and placed at the
                // bottom.
                title.Colour = GUIColour.Yellow;
                d.Legend = title;
                ret.Layout.Add(d, GUILocation.Bottom);
                ret.Question = d;
            }
            
            return ret;
        }

        /// <summary>
        /// Builds a framed popup with the question at the top, a tick button bottom right and a
        /// cross button bottom left. Neither button calls Dismiss; each closes through
        /// ScreenManager.UnshowScreen. Its own handler is subscribed before any client handler, so
        /// UnshowScreen runs first.
        /// </summary>
        public static ConfirmationDialog BuildPopupConfirmationDialog(string _text, GUIButton.ButtonEventHandler _okHandler, GUIButton.ButtonEventHandler _cancelHandler)
        {
            ConfirmationDialog ret = new ConfirmationDialog();

            // Question...
            GUIDialog question = new GUIDialog();
            question.MaxTextWidth = GUI.Bounds.Width * 0.6f;
            question.Legend = new GUIText(GUIFonts.Medium, _text);
            question.Legend.Colour = GUIColour.YellowGreen;

            // Buttons...
            StandardButton cancel = new StandardButton(StandardButton.DefaultSize, new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(Rendering.ResTexture2D.Get("GUI_Cross")));
            cancel.ButtonReleased += (object _s, GUIButton.ButtonEventArgs _args) =>
            {
                GUI.ScreenManager.UnshowScreen();
            };
            // Registers the cross button with GUI as this popup's back button.
            GUI.DeclarePopupBackButton(cancel);
            
            ret.Cancel = cancel;

            StandardButton ok = new StandardButton(StandardButton.DefaultSize, new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(Rendering.ResTexture2D.Get("GUI_icon_tick")));
            ok.ButtonReleased += (object _s, GUIButton.ButtonEventArgs _args) =>
            {
                GUI.ScreenManager.UnshowScreen();
            };
            ret.Ok = ok;
            
            // Client released handlers...
            if (_okHandler != null)
            {
                ret.Ok.ButtonReleased += _okHandler;
            }
            if (_cancelHandler != null)
            {
                ret.Cancel.ButtonReleased += _cancelHandler;
            }

            // Setup the layout
            ret.Layout.ABorder = new Vector2(GUI.Bounds.Width * 0.075f, GUI.Bounds.Height * 0.1f);
            ret.Layout.Begin();
            ret.Layout.Add(question, GUILocation.Top);
            ret.Layout.Add(ok, GUILocation.BottomRight);
            ret.Layout.Add(cancel, GUILocation.BottomLeft);
            ret.Layout.End();

            // Background...
            ret.Background = new GUIImageFramed(Rendering.ResTexture2D.Get("GUI_dialog_blue"), 12.0f, 16.0f);

            return ret;
        }

        #endregion
    }

    /// <summary>
    /// Page with a HasDisplayed flag that starts false; nothing here reads or sets it again.
    /// </summary>
    public class GridPage : GUIPage
    {
        public bool HasDisplayed = false;

        public GridPage()
        {
        }

    }

    /// <summary>
    /// Grid cell button holding an item index and a client handler and args for other code to use.
    /// </summary>
    public class PagingGridButton : StandardButton
    {
        public int ItemIndex;
        public GUIText ItemName;
        public bool DrawTextOutline = false;
        public ButtonEventHandler ClientReleasedHandler;
        public ButtonEventArgs ClientReleasedArgs;

        public bool RunMushroomChainOnRelease = false;

        public PagingGridButton(int _itemIndex, GUIImageFramed _background, GUIImageFramed _highlight) : base(_background, _highlight)
        {
            ItemIndex = _itemIndex;
        }

        /// <summary>
        /// When DrawTextOutline is set and a name exists, draws a one-unit line along the bottom of
        /// the name's draw rect, its colour scaled by the button's alpha.
        /// </summary>
        public override void Draw(GUIRenderContext _context)
        {
            base.Draw(_context);

            if (DrawTextOutline && ItemName != null)
            {
                _context.Renderer.DebugDrawLine(new Vector2(ItemName.DrawRect.Left, ItemName.DrawRect.Bottom), new Vector2(ItemName.DrawRect.Right, ItemName.DrawRect.Bottom), 1.0f, GUIColour.YellowGreen * Alpha);                
            }
        }

        /// <summary>
        /// Clears pressed state only if the button is pressed: it resets the flags and press count,
        /// restores unit scale and the normal background, then calls SetBackground.
        /// </summary>
        public void ForceUnheld()
        {
            if (Pressed)
            {
                Held = false;
                Pressed = false;
                Released = false;
                PressCount = 0;
                LocalTransform.Scale = new Vector2(1.0f, 1.0f);
                if (BackgroundImg != null && Background != BackgroundImg)
                    Background = BackgroundImg;
                SetBackground();
            }
        }
    }

    /// <summary>
    /// Maps a grid ID to fonts, counts and sizes; relative values come from static tables indexed
    /// by the ID and are scaled by the bottom frame's bounds.
    /// </summary>
    public class PagingGridStyle
    {
        public enum ID : int
        {
            /// <summary>
            /// The numeric values index every table below, so only 0 and 1 are valid; Default is
            /// the same as Grid3x2.
            /// </summary>
            Grid2x2 = 0,
            Grid3x2 = 1,
            Default = Grid3x2
        }

        private GUIRectangle bottomBounds;
        private int id;

        public Font Font
        {
            // Only Grid2x2 (id 0) uses Medium; every other id uses Small.
            get { return (id == 0) ? GUIFonts.Medium : GUIFonts.Small; }
        }

        /// <summary>
        /// Grid2x2 has 2 rows and Grid3x2 has 3; both have 2 columns.
        /// </summary>
        static private int[] Rows = { 2, 3 };
        public int NumRows
        {
            get { return Rows[id]; }
        }
        public static int GetNumRows(ID _id)
        {
            return Rows[(int)_id];
        }
        
        static private int[] Cols = { 2, 2 };
        public int NumCols
        {
            get { return Cols[id]; }
        }
        public static int GetNumCols(ID _id)
        {
            return Cols[(int)_id];
        }
        
        static private Vector2[] PageRSizes = { new Vector2() { x = 0.85f, y = 0.75f }, new Vector2() { x = 0.95f, y = 0.95f } };
        public Vector2 PageRSize
        {
            get { return PageRSizes[id]; }
        }

        /// <summary>
        /// Spacing is 5% of the page size for each layout: 0.0425 by 0.0375 for id 0 and 0.0475
        /// both ways for id 1. It reads PageRSizes, which is declared above it and so initialized
        /// first.
        /// </summary>
        static private Vector2[] PageRCellSpacings = { new Vector2() { x = PageRSizes[0].x * 0.05f, y = PageRSizes[0].y * 0.05f }, new Vector2() { x = PageRSizes[1].x * 0.05f, y = PageRSizes[1].y * 0.05f } };
        public Vector2 PageACellSpacing
        {
            get { return new Vector2(PageRCellSpacings[id].x * bottomBounds.Width, PageRCellSpacings[id].y * bottomBounds.Height); }
        }

        static public float[] ImageRWidths = { 0.35f, 0.25f };
        static private float[] ImagMaxAWidths = { 160.0f, 120.0f };
        public float ImageAWidth
        {
            // Scales by bottom height, not width, then caps: a 384-high frame gives min(134.4,
            // 160) = 134.4 for id 0 and min(96, 120) = 96 for id 1.
            get { return Mathf.Min(bottomBounds.Height * ImageRWidths[id], ImagMaxAWidths[id]); }
        }

        static public Vector2[] ImageROffsets = { new Vector2() { x = -0.04f }, new Vector2() { x = -0.04f } };
        public Vector2 ImageAOffset
        {
            get { return new Vector2(ImageROffsets[id].x * bottomBounds.Width, ImageROffsets[id].y * bottomBounds.Height); }
        }

        static public Vector2[] TextROffsets = { new Vector2() { x = -0.04f }, new Vector2() { x = -0.04f, y = -0.04f } };
        public Vector2 TextAOffset
        {
            // Text starts right after the image width, shifted by a fraction of the bottom frame;
            // only Grid3x2 also moves it up by 4% of the height.
            get { return new Vector2(ImageAWidth + TextROffsets[id].x * bottomBounds.Width, TextROffsets[id].y * bottomBounds.Height); }
        }
        
        public float MaxTextWidth(float _cellWidth)
        {
            // Leaves 93% of the cell less 110% of the image: a 300-wide cell with a 96 image gives
            // 279 - 105.6 = 173.4. Narrow cells can give zero or less.
            return _cellWidth * 0.93f - ImageAWidth * 1.1f;
        }

        /// <summary>
        /// The bounds are stored, so every absolute value follows the rectangle given here.
        /// </summary>
        public PagingGridStyle(ID _id, GUIRectangle _bottomBounds)
        {
            id = (int)_id;
            bottomBounds = _bottomBounds;
        }
    }

    /// <summary>
    /// back button for paging screens that don't use the GUIPageControl class but do allow 'paging' without sliding
    /// </summary>
    public class PagingBackButton : GUIButtonToUnshowScreen
    {
        public PagingGridScreen Owner;

        public PagingBackButton(PagingGridScreen _owner)
        {
            Owner = _owner;
        }

        /// <summary>
        /// Always plays the bleep. With an empty page stack it leaves the screen: through
        /// ApplyMushroomEffects when mushroomChain is null, else through UnshowScreen. With pages
        /// stacked it only pops them.
        /// </summary>
        public override void ReleasedHandler(object _sender, ButtonEventArgs _args)
        {
            GUI.PlayOneShot(GUISounds.ButtonBleep);
            if (Owner.pagesRefStack.Count == 0)
            {
                // unshow if we did not actually go to a new paging screen (it should then be on top anyway)
                if (Owner.mushroomChain == null)
                {
                    Owner.ApplyMushroomEffects(-1, 0.0f, null, true);
                }
                else
                    Owner.ScreenManager.UnshowScreen();
            }
            else
            {
                Owner.PopPages();
            }
        }
    }

    /// <summary>
    /// Screen split into a header and a content frame, with a ring page control that takes all
    /// touches and a swipe hint in the header.
    /// </summary>
    public class PagingScreen : FrontEndScreen
    {
        public int NumPages = 0;
        public GUIContainer FrameTop;
        public GUIContainer FrameBottom;
        
        GUIText SwipeInfoText;
        GUIContainer SwipeInfo;
        GUIImage SwipeInfoLeft;
        GUIImage SwipeInfoRight;

        internal GUIPageControl pageControl;

        protected GUIRectangle bottomBounds;

        public bool ShowSlideInfo = true;

        public PagingScreen(string _name) : base(_name)
        {
        }

        /// <summary>
        /// The page control is created and its events wired before the frames are built; base.Init
        /// runs last, after the layout is filled.
        /// </summary>
        public override void Init()
        {
            WantsNullInputs = true;
            NumPages = 0;
            pageControl = new GUIPageControl(GUIPageControlType.HorizontalRing, GUI.Bounds, this);
            pageControl.SlideBeginEvent += this.SlideBeginEvent;
            pageControl.SlideEndEvent += this.SlideEndEvent;
            pageControl.InputReleaseEvent += this.InputReleaseEvent;

            // Header gets 20% of screen height and content the rest; a 480-high screen gives a 96
            // header and a 384 content frame starting at y 96.
            float height = GUI.Bounds.Height * 0.2f;

            bottomBounds = new GUIRectangle(0.0f, height, GUI.Bounds.Width, GUI.Bounds.Height - height);

            // Top...
            FrameTop = new GUIContainer(new GUIRectangle(0.0f, 0.0f, GUI.Bounds.Width, height));
            FrameTop.TextPadding = new Vector2(16.0f, 8.0f);
            FrameBottom = new GUIContainer(bottomBounds);
            Root.Layout.Add(FrameTop, GUILocation.Top);
            Root.Layout.Add(FrameBottom, GUILocation.Bottom);
            FrameTop.Background = new GUIImage(Rendering.ResTexture2D.Get("GUI_header_blue"));

            Vector2 textSize = GUIFonts.Medium.MeasureString(GUI.Local("GUI_Swipe_For_More"));
            // Medium is used only when the hint fits within 90% of the width left after two
            // default buttons and one border offset; otherwise Small.
            if (textSize.x < 0.9f * (GUI.Bounds.Width - (2.0f * StandardButton.DefaultSize.x + GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width)))
                SwipeInfoText = new GUIText(GUIFonts.Medium, GUI.Local("GUI_Swipe_For_More"));
            else
                SwipeInfoText = new GUIText(GUIFonts.Small, GUI.Local("GUI_Swipe_For_More"));
            SwipeInfoText.Colour = GUIColour.Yellow;
            SwipeInfoText.AddEffect(new InfoFader());

            // Caution - Code duplication - See CategoryLayoutControls
            GUIImage arrow = new GUIImage(Rendering.ResTexture2D.Get("GUI_button_arrow_small"));
            // Turning the arrow by pi points it left; the right arrow is made from this one and
            // keeps the default direction.
            arrow.RotationAngle = 3.14159265f;
            // Arrows are 30% of header height, and each sits in a wrapper 1.25 times as wide to
            // keep a gap from the text.
            Vector2 arrowSize = new Vector2(FrameTop.Size.y * 0.3f, FrameTop.Size.y * 0.3f);
            SwipeInfoLeft = arrow;
            SwipeInfoLeft.ASize = arrowSize;
            SwipeInfoLeft.AddEffect(new InfoFader());
            SwipeInfoRight = new GUIImage(arrow);
            SwipeInfoRight.ASize = arrowSize;
            SwipeInfoRight.AddEffect(new InfoFader());

            SwipeInfo = new GUIContainer();

            GUIContainer leftWrapper = new GUIContainer();
            leftWrapper.ASize = new Vector2(arrowSize.x * 1.25f, arrowSize.y);
            leftWrapper.Layout.Add(SwipeInfoLeft, GUILocation.CentreLeft);
            GUIContainer rightwrapper = new GUIContainer();
            rightwrapper.ASize = new Vector2(arrowSize.x * 1.25f, arrowSize.y);
            rightwrapper.Layout.Add(SwipeInfoRight, GUILocation.CentreRight);

            SwipeInfo.Layout.Begin();
            SwipeInfo.Layout.Add(leftWrapper, GUILocation.CentreLeft);
            SwipeInfo.Layout.Add(SwipeInfoText, GUILocation.Centre);
            SwipeInfo.Layout.Add(rightwrapper, GUILocation.CentreRight);
            SwipeInfo.Layout.End();

            // The hint sits at the header's bottom, raised by 10% of header height.
            FrameTop.Layout.Add(SwipeInfo, GUILocation.Bottom, new Vector2(0.0f, -FrameTop.Size.y * 0.1f));

            base.Init();
        }
        
        /// <summary>
        /// NumPages must be set before this call, since Reset gets the page count and the start
        /// page together.
        /// </summary>
        public void SetPage(int _page)
        {
            pageControl.Reset(NumPages, _page);
        }

        public override void HandleInput(GUIInputContext _context)
        {
            // Capturing all touches first gives this screen the input before the page control and
            // base controls see it.
            _context.CaptureAllTouches();
            pageControl.HandleInput(_context);
            base.HandleInput(_context);
        }

        /// <summary>
        /// Each time the screen comes in, the three hint faders reset, which sets their owners'
        /// alpha to 0 so the hint fades in again. This relies on Effects[0] being the InfoFader
        /// added in Init.
        /// </summary>
        public override void OnInboundBegin()
        {
            SwipeInfoText.Effects[0].Reset();
            SwipeInfoLeft.Effects[0].Reset();
            SwipeInfoRight.Effects[0].Reset();

            base.OnInboundBegin();
        }

        public override void Update(GUIUpdateContext _context)
        {
            // The hint shows only with more than one page and ShowSlideInfo set. In a non-ring
            // control with 3 pages on page 0, the left arrow shows (0 < 2) and the right arrow
            // hides (not > 0).
            if (NumPages > 1 && ShowSlideInfo)
            {
                SwipeInfoText.Effects[0].Show();
                SwipeInfoLeft.Effects[0].Show(pageControl.RingOfPages || pageControl.Page < NumPages - 1);
                SwipeInfoRight.Effects[0].Show(pageControl.RingOfPages || pageControl.Page > 0);
            }
            else
            {
                SwipeInfoText.Effects[0].Hide();
                SwipeInfoLeft.Effects[0].Hide();
                SwipeInfoRight.Effects[0].Hide();
            }

            pageControl.Update(_context);
            base.Update(_context);
        }

        public void InputReleaseEvent(object sender, GUIPageInputEventArgs args)
        {
        }

        public void SlideBeginEvent(object sender, GUIPageSlideEventArgs args)
        {
            GUI.PlayOneShot(GUISounds.Swipe);
        }

        public void SlideEndEvent(object sender, GUIPageSlideEventArgs args)
        {
        }

        public void LeftButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
        {
            // Slides back when a ring has at least two pages or the page is past the first;
            // otherwise the press does nothing.
            if ((pageControl.RingOfPages && NumPages > 1) || pageControl.Page > 0)
                pageControl.SlideToPreviousPage();
        }

        public void RightButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
        {
            // Slides forward when a ring has at least two pages or the page is before the last.
            if ((pageControl.RingOfPages && NumPages > 1) || pageControl.Page < NumPages - 1)
                pageControl.SlideToNextPage();
        }

        /// <summary>
        /// Fade used by the swipe hint, with 0.5 and 0.3 transitions; Reset zeroes the owner's
        /// alpha before the base reset, so the hint starts hidden.
        /// </summary>
        class InfoFader : GUIFadeInOutEffect
        {
            public InfoFader()
            {
                SetTransitionDurations(0.5f, 0.3f);
            }
            public override void Reset()
            {
                if (Owner != null)
                    Owner.Alpha = 0.0f;
                base.Reset();
            }
        }

        /// <summary>
        /// Fade with 0.3 and 0.1 transitions that starts in the Shown state instead of hidden.
        /// </summary>
        class SlideButtonFader : GUIFadeInOutEffect
        {
            public SlideButtonFader()
            {
                SetTransitionDurations(0.3f, 0.1f);
                State = GUIEffectState.Shown;
            }
        }
    }
}
