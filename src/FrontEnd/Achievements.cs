/*
 * Shows a paged list of achievements, three per page, behind a loading step. SubstituteShowScreen
 * sends trial players to the upsell screen. Otherwise it routes through the loading screen, which
 * runs GetAchievements to fill and sort the Entries array and set Loaded; a show with Loaded set
 * clears it and returns this screen. OnInboundBegin rebuilds every page from Entries and attaches
 * any pending message. Pages are created hidden, and Draw makes only the current page, plus the
 * other page during a page turn, visible while the base draw runs.
 */
using System;
using GameCodeShared;
using GUIEngine;
using UnityEngine;
using Rendering;

namespace FrontEnd
{
    /// <summary>
    /// List of trophies and achievements to be shown to the user.
    /// </summary>
    public class Achievements : PagingScreen
    {
        /// <summary>
        /// The page builder relies on three: entry rows are one third of the container height, the
        /// container gets a GridLayout(3, 1), and the divider test treats the third slot as the
        /// last.
        /// </summary>
        private const int NumEntriesPerPage = 3;
        private const int MaxEntries = 99;
        
        // GUI components
        private GUIText TitleText;
        private Texture2D PageBackground;
        private GUIDialog Message;
        private GUIPage[] Pages;
        
        // List entries
        private int NumEntries;
        /// <summary>
        /// Filled by GetAchievements with earned entries first; PopulatePage reads it at index page
        /// times three plus slot.
        /// </summary>
        private Entry[] Entries;            // Actual achievements sorted appropriately

        // Have we got their achievements
        public bool Loaded;                 // Have we got their achievements
        
        /// <summary>
        /// Initializes a new instance of the <see cref="FrontEnd.Achievements"/> class.
        /// </summary>
        public Achievements(string _name)
            : base(_name)
        {
            
        }
        
        /// <summary>
        /// Initializes this instance with GUI components.
        /// </summary>
        public override void Init()
        {
            base.Init();
            
            // Title banner
            TitleText = new GUIText(GUIFonts.VeryLarge, GUI.Local("GUI_ACHIEVEMENTS_TITLE"));
            FrameTop.Layout.Add(TitleText, GUILocation.Top);
                        
            // Back button
            BackButton = new GUIButtonToUnshowScreen();
            FrameTop.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));
        }
        
        /// <summary>
        /// Allow us to progress to another screen (from the loading screen).
        /// </summary>
        /// <returns>The name of the next screen to display.</returns>
        public override GUIScreen SubstituteShowScreen()
        {
            // In trial mode the list and the loading step are never reached.
            if (GameController.IsTrialMode)
            {
                return GUI.UpsellScreen;
            }
            
            if (Loaded)
            {
                // Cleared before returning, so the next show runs GetAchievements again through
                // the loading screen.
                Loaded = false;
                return this;
            }
            
            // The loading screen is set up to run GetAchievements, with this screen as its target.
            GUI.LoadingScreen.Setup(GetAchievements, this, false);
            return GUI.LoadingScreen;
        }
        
        /// <summary>
        /// Initializes the screen with data if necessary.
        /// </summary>
        public override void OnInboundBegin()
        {
            // Pages are rebuilt on every inbound transition, so they match whatever Entries holds
            // at that moment.
            Populate();
            // A message set by ShowMessage is attached once and the reference dropped, so it is
            // not added again on the next visit.
            if (Message != null)
            {
                FrameBottom.Layout.Add(Message, GUILocation.Centre);
            }
            Message = null;

            base.OnInboundBegin();
        }
        
        /// <summary>
        /// Clears data.
        /// </summary>
        public override void Clear()
        {
            Message = null;
            base.Clear();
        }
        
        /// <summary>
        /// Draws the specified context.
        /// </summary>
        /// <param name="_context">The context to render in.</param>
        public override void Draw(GUIRenderContext _context)
        {
            // Pages stay invisible outside Draw; here the current page is positioned and shown
            // only for the base draw.
            Pages[pageControl.Page].Translation = pageControl.PagePosition;
            Pages[pageControl.Page].Visible = true;
            // During a page turn, both the outgoing and incoming pages are drawn at the offsets
            // pageControl supplies.
            if (pageControl.DrawOtherPage)
            {
                Pages[pageControl.OtherPage].Visible = true;
                Pages[pageControl.OtherPage].Translation = pageControl.OtherPagePosition;
            }
            base.Draw(_context);
            // Hidden again afterwards, so only the pages chosen on the next frame are drawn.
            Pages[pageControl.Page].Visible = false;
            if (pageControl.DrawOtherPage)
            {
                Pages[pageControl.OtherPage].Visible = false;
            }
        }
        
        /// <summary>
        /// Prepares the pages before they are populated.
        /// </summary>
        private void BeginPopulate()
        {
            // Ceiling division: 10 entries give (10 + 2) / 3 = 4 pages. Zero entries still produce
            // one empty page, so Pages and pageControl are never empty.
            NumPages = (NumEntries + NumEntriesPerPage - 1) / NumEntriesPerPage;
            if (NumPages == 0) NumPages = 1;
            pageControl.Reset(NumPages, 0);
            Pages = new GUIPage[NumPages];
            // One texture shared by the framed background of every page.
            PageBackground = ResTexture2D.Get("GUI_ButtonBackground");
        }
        
        /// <summary>
        /// Populates a page.
        /// </summary>
        /// <param name="_page">Page.</param>
        private void PopulatePage(int _page)
        {
            Pages[_page] = new GUIPage();
            Pages[_page].RSize = new Vector2(0.85f, 0.95f);
            FrameBottom.Layout.Add(Pages[_page], GUILocation.Centre);
            // Frames the whole texture, with an inner rectangle inset 16 pixels on each side.
            GUIImageFramed backgroundImg = new GUIImageFramed(PageBackground, new GUIRectangle(0f, 0f, PageBackground.GetWidth(), PageBackground.GetHeight()), new GUIRectangle(16f, 16f, PageBackground.GetWidth() - 32, PageBackground.GetHeight() - 32));
            backgroundImg.RSize = new Vector2(1f, 1f);
            Pages[_page].Layout.Add(backgroundImg, GUILocation.Centre);
            // Starts hidden; Draw switches visibility on and off each frame.
            Pages[_page].Visible = false;
            
            GUIContainer container = new GUIContainer();
            container.RSize = new Vector2(0.95f, 0.95f);
            Pages[_page].Layout.Add(container, GUILocation.Centre);
            // Full pages hold three entries and the last page holds the remainder. For example, 10
            // entries over 4 pages leave 10 - 3 * 3 = 1 on the last page, and an empty list gives
            // 0.
            int numEntriesOnPage = (_page < (NumPages - 1)) ? NumEntriesPerPage : NumEntries - NumEntriesPerPage * (NumPages - 1);
            for (int i = 0; i < numEntriesOnPage; i++)
            {
                // Global index into Entries; for example, page 2 slot 1 is entry 7.
                int entryIndex = NumEntriesPerPage * _page + i;
                float iconRelativeSize = 0.8f;
                GUIContainer entry = new GUIContainer();
                entry.TextPadding = Vector2.zero;
                entry.RSize = new Vector2(1.0f, 0.33333334f);
                container.Add(entry);
                GUIContainer icon = new GUIContainer();
                icon.TextPadding = Vector2.zero;
                // The relative width makes the icon's absolute width equal 0.8 of the entry
                // height, so the icon box is square. An entry 600 by 100 gives 80 / 600, about
                // 0.133.
                float width = (entry.Size.y * iconRelativeSize) / entry.Size.x;
                icon.RSize = new Vector2(width, iconRelativeSize);
                entry.Layout.Add(icon, GUILocation.CentreLeft);
                GUIContainer text = new GUIContainer();
                text.TextPadding = Vector2.zero;
                // The text column takes the remaining width, less a 0.02 gap.
                text.RSize = new Vector2(1f - width - 0.02f, iconRelativeSize);
                entry.Layout.Add(text, GUILocation.CentreRight);
                                
                GUIImage image = new GUIImage(Entries[entryIndex].icon);
                // Sizes the image by its larger side, so it fits inside the square box at its own
                // aspect.
                if (image.Size.x > image.Size.y)
                {
                    image.AWidth = entry.Size.y * iconRelativeSize; 
                }
                else
                {
                    image.AHeight = entry.Size.y * iconRelativeSize; 
                }
                icon.Layout.Add(image, GUILocation.Centre);
                GUIText title = new GUIText(GUIFonts.Medium, Entries[entryIndex].name);
                // Earned titles turn yellow; unearned entries are greyed further down.
                if (Entries[entryIndex].isEarned)
                {
                    title.Colour = GUIColour.Yellow;
                }
                text.Layout.Add(title, GUILocation.TopLeft);
                GUIDialog description = new GUIDialog();
                description.MaxTextWidth = container.Size.x * (1 - width - 0.1f);
                description.Legend = new GUIText(GUIFonts.Small, Entries[entryIndex].description);
                // Single-line descriptions are raised by 18% of the entry height; multi-line ones
                // sit at the bottom edge.
                bool multiLine = description.Legend.Text.Contains("\n");
                text.Layout.Add(description, GUILocation.BottomLeft, multiLine ? Vector2.zero : new Vector2(0, -entry.Size.y * 0.18f));
                GUIText gamerScore = new GUIText(GUIFonts.Medium, Entries[entryIndex].gamerScore.ToString());
                text.Layout.Add(gamerScore, GUILocation.CentreRight);

                if (!Entries[entryIndex].isEarned) 
                { 
                    image.Colour = GUIColour.Grey; 
                    title.Colour = GUIColour.Grey;
                    description.Colour = GUIColour.Grey;
                    gamerScore.Colour = GUIColour.Grey;
                }

                // Dividers go under the first two slots only, never under the third.
                if (i < (NumEntriesPerPage - 1))
                {
                    GUIImage divider = new GUIImage(ResTexture2D.Get("GUI_divider"));
                    divider.AWidth = Pages[_page].Size.x;
                    entry.Layout.Add(divider, GUILocation.Bottom, new Vector2(0, (entry.Size.y) * 0.1f));
                }
            }
            // The container switches to a GridLayout(3, 1) only after its entries are added, with
            // AutoSize turned off.
            GridLayout gl = new GridLayout(3, 1);
            gl.AutoSize = false;
            container.Layout = gl;
        }
        
        /// <summary>
        /// Ends the populate.
        /// </summary>
        private void EndPopulate()
        {
        }

        /// <summary>
        /// Populates the list pages.
        /// </summary>
        private void Populate()
        {
            // BeginPopulate must run first, because it sizes Pages and resets pageControl before
            // any page is filled.
            BeginPopulate();
            
            for (int i = 0; i < NumPages; i++)
            {
                PopulatePage(i);
            }
            
            EndPopulate();
        }
        
        /// <summary>
        /// Shows a message.
        /// </summary>
        /// <param name="_msg">Message.</param>
        private void ShowMessage(string _msg)
        {
            // Passing null only clears any pending message.
            Message = null;
            if (_msg != null)
            {
                Message = new GUIDialog();
                Message.TextPadding = Vector2.zero;
                Message.MaxTextWidth = FrameBottom.Size.x * 0.5f;
                Message.Legend = new GUIText(GUIFonts.LargeB, _msg);
            }
        }
       
        public void GetAchievements()
        {
            // Clears any pending message, so OnInboundBegin adds nothing.
            ShowMessage(null);
            // Builds ten entries, all with the same icon. Each scores index * 10 + 1 and is earned
            // when its index is even.
            NumEntries = 10;
            Entries = new Entry[NumEntries];
            Texture2D icon = ResTexture2D.Get("GUI_Ladybird");
            for (int currentEntry = 0; currentEntry < NumEntries; currentEntry++)
            {
                Entries[currentEntry] = new Entry();
                Entries[currentEntry].gamerScore = currentEntry * 10 + 1;
                Entries[currentEntry].name = string.Format("Achievement {0}", currentEntry + 1);
                Entries[currentEntry].description = string.Format("Attain oneness with the number {0}", currentEntry + 1);
                Entries[currentEntry].isEarned = (currentEntry & 1) == 0;
                Entries[currentEntry].icon = icon;
            }
            // Sort achievements with those not earned last
            Array.Sort<Entry>(Entries, Entry.Compare);

            // Wahey. Loaded!
            Loaded = true;
        }
        
        // An entry to be displayed
        private class Entry
        {
            internal int gamerScore;
            internal Texture2D icon;
            internal bool isEarned;
            internal string name;
            internal string description;
            
            /// <summary>
            /// Orders earned entries before unearned ones, then by ascending gamer score. For the
            /// ten generated entries this gives scores 1, 21, 41, 61, 81, then 11, 31, 51, 71, 91.
            /// </summary>
            internal static int Compare(Entry a, Entry b)
            {
                if (a.isEarned != b.isEarned)
                {
                    return a.isEarned ? -1 : 1;
                }
                return a.gamerScore.CompareTo(b.gamerScore);
            }
        }
    }
}
