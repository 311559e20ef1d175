/*
 * Builds a paged leaderboard screen that shows ranked scores in pages of eight rows, redirecting
 * to the upsell screen in trial mode. Each time the screen comes in, it reuses the cached entries
 * if they are less than five minutes old. Otherwise GetLeaderboard refills and sorts the entries,
 * Populate builds one GUIPage per page, and the load time is recorded. BeginPopulate sizes the
 * page array and resets pageControl, PopulatePage fills one page from the sorted Entries array,
 * and Draw shows only the current page, plus the page it is sliding to, while the base class
 * draws.
 */
using GUIEngine;
using UnityEngine;

namespace FrontEnd
{
    public class Leaderboard : PagingScreen
    {
        /// <summary>
        /// Used for layout calculation.
        /// </summary>
        private const int NumEntriesPerPage = 8;

        /// <summary>
        /// The maximum number of entries.
        /// </summary>
        private const int MaxEntries = 256;

        /// <summary>
        /// The leaderboard's cachable data lifetime in seconds.
        /// </summary>
        private const float CachedDataLifetime = 5 * 60;

        /// <summary>
        /// The maximum amount of time in seconds to wait for loading.
        /// </summary>
        private const float LoadMaxWaitTime = 60f;

        /// <summary>
        /// TitleText, PageBackground and Message are created in Init, and Message is replaced on
        /// each ShowMessage call.
        /// </summary>
        private GUIText TitleText;
        private Texture2D PageBackground;
        private GUIDialog Message;
        /// <summary>
        /// Holds one page per pageControl page index, so it is rebuilt by BeginPopulate whenever
        /// the page count is recomputed.
        /// </summary>
        private GUIPage[] Pages;

        private class Entry
        {
            /// <summary>
            /// A score of -1 marks an entry that has not been filled in; every entry built by
            /// GetLeaderboard overwrites it.
            /// </summary>
            internal long score = -1;
            internal string name;

            // Comparison function for sorting the leaderboard entries.
            internal static int Compare(Entry a, Entry b)
            {
                // Negating CompareTo sorts in descending order; for scores 5 and 9, CompareTo
                // gives -1 and the negation gives 1, so 9 comes first.
                return -a.score.CompareTo(b.score);
            }
        }

        private System.IAsyncResult poller = null;
        private GUIImageFramed loadingBackground = null;

        /// <summary>
        /// Only the first NumEntries slots of Entries are read when pages are built.
        /// </summary>
        private int NumEntries = 0;
        private Entry[] Entries;

        /// <summary>
        /// Whether the leaderboard has been successfully retrieved.
        /// </summary>
        public bool Loaded = false;

        /// <summary>
        /// The elapsed time at which the cached data's loaded.
        /// Once this exceeds a limit, the cached data's considered to be stale.
        /// </summary>
        private float LoadedTimestamp;

        public Leaderboard(string _name) : base(_name) { }

        public override void Init()
        {
            base.Init();

            // Title.
            TitleText = new GUIText(GUIFonts.VeryLarge, GUI.Local("GUI_LEADERBOARD_TITLE"));
            FrameTop.Layout.Add(TitleText, GUILocation.Top);

            // Back button.
            BackButton = new GUIButtonToUnshowScreen();
            FrameTop.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            // The same framed texture backs both the loading panel and every page window, and it
            // is framed with an 8-pixel border (an inset of 8 on each side, hence the minus 16).
            PageBackground = Rendering.ResTexture2D.Get("GUI_dialog_leaderboard");

            // Loading background.
            loadingBackground = new GUIImageFramed(PageBackground, new GUIRectangle(0,0,PageBackground.GetWidth(), PageBackground.GetHeight()), new GUIRectangle(8,8,PageBackground.GetWidth()-16, PageBackground.GetHeight()-16));
            // The same relative size as each page, so the loading panel occupies the area where
            // the pages will appear.
            loadingBackground.RSize = new Vector2(0.85f, 0.95f);
            FrameBottom.Layout.Add(loadingBackground, GUILocation.Centre);
            loadingBackground.Visible = false;
        }

        public override GUIScreen SubstituteShowScreen()
        {
            // Trial builds are sent to the upsell screen instead of this one.
            if (GameCodeShared.GameController.IsTrialMode)
                return GUI.UpsellScreen;
            else
                return this;
        }

        public override void OnInboundBegin()
        {
            poller = null;

            // Evict the cached data, if it's stale.
            if (Loaded)
            {
                // The cache lasts CachedDataLifetime seconds: data loaded at 100s is still used at
                // 399s but is dropped at 401s, which forces a reload below.
                if (GUI.ElapsedTime > LoadedTimestamp + CachedDataLifetime)
                    Loaded = false;
            }

            if (Loaded)
            {
                // Goto first page.
                SetPage(0);

                // Cached data with no entries shows the localised "none" message instead of rows,
                // and any other count hides an old message.
                if (NumEntries == 0)
                    ShowMessage(GUI.Local("LEADERBOARD_NONE"));
                else
                    ShowMessage(null);
            }
            else
            {
                // Builds new entries and pages and sets Loaded, so the cache branch above is taken
                // on the next visit within five minutes.
                GetLeaderboard();
            }
            base.OnInboundBegin();
        }

        public override void OnOutboundEnd()
        {
            base.OnOutboundEnd();
        }

        public override void Clear()
        {
            PageBackground = null;
            Message = null;
            poller = null;
            Loaded = false;
            loadingBackground = null;
            base.Clear();
        }

        public override void OnOutboundBegin()
        {
            // Cancel the leaderboard retrieval.
            poller = null;

            base.OnOutboundBegin();
        }

        public override void Draw(GUIRenderContext _context)
        {
            // Pages stay hidden except during base.Draw, so only the current page and, during a
            // slide, the neighbouring page are rendered at the offsets pageControl supplies.
            if (NumPages > 0)
            {
                Pages[pageControl.Page].Translation = pageControl.PagePosition;
                Pages[pageControl.Page].Visible = true;

                if (pageControl.DrawOtherPage)
                {
                    Pages[pageControl.OtherPage].Visible = true;
                    Pages[pageControl.OtherPage].Translation = pageControl.OtherPagePosition;
                }
            }

            base.Draw(_context);

            if (NumPages > 0)
            {
                // Hiding them again keeps pages from drawing when pageControl moves to another
                // page.
                Pages[pageControl.Page].Visible = false;
                if (pageControl.DrawOtherPage)
                    Pages[pageControl.OtherPage].Visible = false;
            }
        }

        private void BeginPopulate()
        {
            // Ceiling division: 256 entries give (256 + 7) / 8 = 32 pages, 20 entries give 3, and
            // 0 entries give 0.
            NumPages = (NumEntries + NumEntriesPerPage - 1) / NumEntriesPerPage;

            // Show nothing at all.
            if (NumPages == 0)
                NumPages = 1;

            // Resets the pager to the new page count, starting at page 0, before the pages
            // themselves are created.
            pageControl.Reset(NumPages, 0);
            Pages = new GUIPage[NumPages];
        }

        private void PopulatePage(int _page)
        {
            // Each page is parented to FrameBottom at the same relative size as the loading panel
            // and starts hidden until Draw shows it.
            Pages[_page] = new GUIPage();
            Pages[_page].RSize = new Vector2(0.85f, 0.95f);
            FrameBottom.Layout.Add(Pages[_page], GUILocation.Centre);

            // Window.
            GUIImageFramed blue = new GUIImageFramed(PageBackground, new GUIRectangle(0,0,PageBackground.GetWidth(), PageBackground.GetHeight()), new GUIRectangle(8,8,PageBackground.GetWidth()-16, PageBackground.GetHeight()-16));
            blue.RSize = new Vector2(1f, 1f);
            Pages[_page].Layout.Add(blue, GUILocation.Centre);
            Pages[_page].Visible = false;

            // Contents.
            GUIContainer Contents = new GUIContainer();
            Contents.RSize = new Vector2(0.98f, 0.98f);
            Pages[_page].Layout.Add(Contents, GUILocation.Centre);

            // Full pages hold eight rows and the last page holds the rest: with 20 entries and 3
            // pages, page 2 gets 20 - 16 = 4 rows; with 0 entries and the forced single page, it
            // gets 0 rows.
            int count = (_page < NumPages - 1) ? NumEntriesPerPage : NumEntries - NumEntriesPerPage * (NumPages - 1);

            for (int dex = 0; dex < count; dex++)
            {
                // Maps a row on this page to its index in the sorted entries, so page 2, row 3 is
                // entry 19 and is shown as rank 20.
                int entryDex = NumEntriesPerPage * _page + dex;

                // Entry.
                GUIContainer Entry = new GUIContainer();
                Entry.TextPadding = Vector2.zero;
                // A height of 0.125 is one eighth of the contents, so eight rows fill the page.
                Entry.RSize = new Vector2(1.0f, 0.125f);
                Contents.Add(Entry);

                // Rank.
                GUIContainer Rank = new GUIContainer();
                Rank.TextPadding = Vector2.zero;
                // The rank column takes 5% of the row width and the score and name take the
                // remaining 95%.
                Rank.RSize = new Vector2(0.05f, 1.0f);
                Entry.Layout.Add(Rank, GUILocation.CentreLeft);

                // Score and name.
                GUIContainer Rest = new GUIContainer();
                Rest.TextPadding = Vector2.zero;
                Rest.RSize = new Vector2(0.95f, 1.0f);
                Entry.Layout.Add(Rest, GUILocation.CentreRight);

                GUIText Num = new GUIText(GUIFonts.Small, (entryDex+1).ToString());
                Num.Colour = GUIColour.Yellow;
                Rank.Layout.Add(Num, GUILocation.CentreRight);

                GUIText Score = new GUIText(GUIFonts.Small, Entries[entryDex].score.ToString());
                // The score is right-aligned and inset by a tenth of the row height, and the name
                // is left-aligned 12 units in.
                Rest.Layout.Add(Score, GUILocation.CentreRight, new Vector2(-Entry.Size.y * 0.1f, 0));

                GUIText Name = new GUIText(GUIFonts.Small, Entries[entryDex].name);
                Name.DropShadow = false;
                Rest.Layout.Add(Name, GUILocation.CentreLeft, new Vector2(12, 0));

                // Gap between entries.
                if (dex < NumEntriesPerPage-1)
                {
                    // A divider is placed under row slots 0 to 6; the eighth slot gets none, and
                    // every row on a shorter last page gets one.
                    GUIImage Gap = new GUIImage(Rendering.ResTexture2D.Get("GUI_divider"));
                    Gap.AWidth = Entry.Size.x;
                    Entry.Layout.Add(Gap, GUILocation.Bottom, new Vector2(0, Entry.Size.y * 0.2f));
                }
            }
            // The 8-row grid is set after the rows are added and has AutoSize switched off, so the
            // 0.125 row heights are kept.
            GridLayout ContentsGrid = new GridLayout(NumEntriesPerPage, 1);
            ContentsGrid.AutoSize = false;
            Contents.Layout = ContentsGrid;
        }

        private void EndPopulate()
        {
        }

        /// <summary>
        /// Populate the leaderboard.
        /// </summary>
        private void Populate()
        {
            // BeginPopulate always leaves at least one page, so the loading panel is hidden after
            // every populate.
            BeginPopulate();
            for (int page = 0; page < NumPages; page++)
                PopulatePage(page);
            EndPopulate();
            if (NumPages > 0)
                loadingBackground.Visible = false;
        }

        /// <summary>
        /// Show or hide a message dialogue.
        /// </summary>
        /// <param name="_msg">The message to show, null to hide the current message (if any).</param>
        private void ShowMessage(string _msg)
        {
            // The previous dialog is removed only if it is still a child of FrameBottom, and the
            // reference is dropped either way.
            if (Message != null && Message.Parent == FrameBottom)
                FrameBottom.Remove(Message);
            Message = null;

            if (_msg != null)
            {
                Message = new GUIDialog();
                Message.TextPadding = Vector2.zero;
                // The dialog's text is limited to half the width of the bottom frame.
                Message.MaxTextWidth = FrameBottom.Size.x * 0.5f;
                Message.Legend = new GUIText(GUIFonts.LargeB, _msg);
                FrameBottom.Layout.Add(Message, GUILocation.Centre);
            }
        }

        public void GetLeaderboard()
        {
            poller = null;

            // The array is filled to MaxEntries, which also sets how many pages are built.
            NumEntries = MaxEntries;
            Entries = new Entry[NumEntries];
            for (int i = 0; i < NumEntries; ++i)
            {
                Entries[i] = new Entry();
                // Entries 0 to 254 get scores 9990001 to 9990255 and numbered names, and the final
                // entry gets 2000000000; after the descending sort, the final entry ranks first
                // and "Name number 255" ranks second.
                Entries[i].score = (i < NumEntries-1) ? 9990000+i+1 : 2000000000;
                Entries[i].name = (i < NumEntries-1) ? string.Format("Name number {0}", i+1) : "WWWWWWWWWWWWWWW";
            }
            System.Array.Sort(Entries, new System.Comparison<Entry>(Entry.Compare));

            // Create the GUI.
            Populate();

            // Mark the leaderboard to be ignored if the next cache request occurs too late.
            Loaded = true;
            // Recording the load time starts the five-minute lifetime that OnInboundBegin checks.
            LoadedTimestamp = GUI.ElapsedTime;
        }
    }
}
