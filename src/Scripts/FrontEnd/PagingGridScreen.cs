/*
 * Lays out a list of items as paged grids of buttons on top of the paging base screen, whose page
 * control slides between pages. Reset rebuilds the pages, the buttons and the bottom frame from an
 * item count and a grid shape, optionally animating the old page out and the new one in. PushPages
 * and PopPages save and restore whole page sets on a stack. A released item either calls its
 * client handler at once or first runs a staggered mushroom effect chain over the visible page;
 * Update then fires the handler, or unshows the screen, when the chain's last effect finishes.
 * While a swap or chain runs, input is inhibited and HandleInput ignores touches.
 */
namespace FrontEnd
{
    using System.Collections.Generic;
    using UnityEngine;
    using Rendering;
    using GUIEngine;
    using GameCodeShared;

    public class PagingGridScreen : PagingScreen
    {
        public PagingGridStyle GridStyle;
        public int NumItems;
        public int NumRows;
        public int NumCols;
        public GridPage[] Pages;
        public PagingGridButton[] Items;
        public GridLayout PageLayout;
        /// <summary>
        /// Duration of each page translation in a swap; the back icon's rotation takes half of
        /// this.
        /// </summary>
        public float SwapOutDuration;

        private GUIBasicEffect swapInEffect;
        private GUIBasicEffect swapOutEffect;
        private GUIBasicEffect rotateEffect;
        /// <summary>
        /// Set while a page swap animation runs and cleared by DetachSwapEffect. HandleInput,
        /// Update and Draw all branch on it.
        /// </summary>
        private GridPage swapOutPage;

        /// <summary>
        /// Non-null while a mushroom chain runs. Update clears it once the chain's final effect has
        /// lost its owner.
        /// </summary>
        internal MushroomChain mushroomChain;

        internal class MushroomChain
        {
            internal int ItemIndex = -1;
            internal bool UnshowOnDone;
            internal PagingGridButton InvokingGridButton;
            /// <summary>
            /// One slot per item on the current page. Update polls the last slot to detect the end
            /// of the chain.
            /// </summary>
            internal GridPageMushroomEffect[] Effects;
        }


        /// <summary>
        /// Snapshot saved by PushPages. It holds references to the live frame, pages and buttons,
        /// so popping reattaches the same widgets instead of rebuilding them. NumPages and NumItems
        /// are not stored; PopPages derives them from the array lengths.
        /// </summary>
        internal struct pagesRef
        {
            internal PagingGridStyle GridStyle;
            internal int NumRows;
            internal int NumCols;
            internal int Page;

            internal GUIContainer FrameBottom;
            internal GridPage[] Pages;
            internal PagingGridButton[] Items;
        }
        internal Stack<pagesRef> pagesRefStack = new Stack<pagesRef>();


        public PagingGridScreen(string _name)
            : base(_name)
        {
        }


        public void ClearStackedPages()
        {
            this.pagesRefStack.Clear();
        }


        /// <summary>
        /// Subclasses return the handler to call when an item is released. The base returns null,
        /// so a release then only disables sliding.
        /// </summary>
        public virtual GUIButton.ButtonEventHandler ItemEventHandler(int _itemIndex)
        {
            return null;
        }


        /// <summary>
        /// Subclasses return true for items whose release should play the outgoing mushroom chain
        /// before the client handler runs.
        /// </summary>
        public virtual bool ItemRunMushroomChainOnRelease(int _itemIndex)
        {
            return false;
        }


        public virtual GUIImageFramed ItemButtonBackground(int _itemIndex)
        {
            return new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01"), 16, 14);
        }


        public virtual GUIImageFramed ItemButtonHighlight(int _itemIndex)
        {
            return new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14);
        }


        internal class GridPageMushroomEffect : MushroomEffect
        {
            /// <summary>
            /// The removal flags make each effect detach from its item when it finishes. Update
            /// treats a null Owner on the last effect as the end of the chain.
            /// </summary>
            public GridPageMushroomEffect(float _delay) : base(new Vector2(0.5f, 0.5f), Vector2.one, new Vector2(0.1f, 0.1f))
            {
                SetKeyAlphas(KeySubPhases);
                SetDelays(_delay);
                RemoveFromOwnerOnDone = true;
                RemoveFromOwnerOnShown = true;
            }
        }


        /// <summary>
        /// All counts and transient chain, swap and stack state are reset before base.Init.
        /// GridStyle is built afterwards from bottomBounds.
        /// </summary>
        public override void Init()
        {
            this.NumItems = 0;
            this.NumRows = 0;
            this.NumCols = 0;
            this.SwapOutDuration = 0.5f;
            this.swapOutPage = null;
            this.mushroomChain = null;
            this.pagesRefStack.Clear();

            base.Init();

            this.GridStyle = new PagingGridStyle(PagingGridStyle.ID.Grid3x2, this.bottomBounds);
        }


        public override void OnInboundBegin()
        {
            // Any unfinished chain is discarded, then an inbound chain (direction +1, starting
            // after 0.25) runs over the current page's items.
            this.mushroomChain = null;

            this.ApplyMushroomEffects(+1, 0.25f);

            base.OnInboundBegin();
        }


        public override void OnInboundEnd()
        {
            // If the inbound chain is still running when the transition ends, input is inhibited
            // so touches stay blocked until Update sees the chain finish and re-enables them.
            if (this.mushroomChain != null)
            {
                this.ScreenManager.InhibitInput = true;
            }

            base.OnInboundEnd();
        }


        public void Reset(int _numItems, int _numRows, int _numCols)
        {
            // The swap animation defaults to on only when the screen is fully shown, so a reset
            // while hidden or mid-transition switches pages instantly.
            this.Reset(_numItems, _numRows, _numCols, this.State == GUIEffectState.Shown);
        }


        public void Reset(int _numItems, int _numRows, int _numCols, bool _doSwapEffect)
        {
            // Only 2x2 gets its own style. 3x3 and every other shape use Grid3x2 but keep the
            // requested row and column counts, so a 4-by-1 request lays out 4x1 cells inside
            // Grid3x2 page sizing.
            PagingGridStyle.ID style;

            // For the screen's convenience, allow directly specifying rows and cols.

            if (_numRows == 2 && _numCols == 2)
            {
                style = PagingGridStyle.ID.Grid2x2;
            }
            else if (_numRows == 3 && _numCols == 3)
            {
                style = PagingGridStyle.ID.Grid3x2;
            }
            else
            {
                style = PagingGridStyle.ID.Grid3x2;
            }

            this.Reset(_numItems, _numRows, _numCols, style, _doSwapEffect);
        }


        public void Reset(int _numItems, PagingGridStyle.ID _style)
        {
            this.Reset(_numItems, PagingGridStyle.GetNumRows(_style), PagingGridStyle.GetNumCols(_style), this.State == GUIEffectState.Shown);
        }


        public void Reset(int _numItems, PagingGridStyle.ID _style, bool _doSwapEffect)
        {
            this.Reset(_numItems, PagingGridStyle.GetNumRows(_style), PagingGridStyle.GetNumCols(_style), _doSwapEffect);
        }


        public void Reset(int _numItems, int _numRows, int _numCols, PagingGridStyle.ID _style, bool _doSwapEffect)
        {
            // Captured before pageControl is reset to page 0, so the swap-out animates the page
            // that was on view.
            int outgoingPage = this.pageControl.Page;

            this.GridStyle = new PagingGridStyle(_style, this.bottomBounds);

            // Any zero dimension empties the grid, which also keeps the page count below from
            // dividing by zero.
            if (_numItems == 0 || _numRows == 0 || _numCols == 0)
            {
                this.NumRows = 0;
                this.NumCols = 0;
                this.NumItems = 0;
                this.NumPages = 0;
            }
            else
            {
                this.NumRows = _numRows;
                this.NumCols = _numCols;
                this.NumItems = _numItems;
                // Ceiling division: 7 items on a 3x2 grid give (7 + 6 - 1) / 6 = 2 pages, while 6
                // items give exactly 1.
                this.NumPages = (this.NumItems + (this.NumRows * this.NumCols) - 1) / (this.NumRows * this.NumCols);
            }

            this.pageControl.Reset(this.NumPages, 0);

            Vector2 pageSize = this.GridStyle.PageRSize;
            Vector2 cellSpacing = this.GridStyle.PageACellSpacing;

            // One GridLayout instance is shared by every page of this set.
            this.PageLayout = new GridLayout(this.NumRows, this.NumCols);
            this.PageLayout.AutoSize = false;
            this.PageLayout.ACellSpacing = cellSpacing;

            this.swapOutPage = null;

            // When a previous set exists, a new FrameBottom replaces the old one instead of
            // clearing it. The old pages then stay intact for the swap-out animation or for a set
            // saved by PushPages. InitSwapEffect runs first because it indexes the old Pages
            // array.
            if (this.Pages != null)
            {
                if (_doSwapEffect)
                {
                    this.InitSwapEffect(outgoingPage);
                }

                // The old frame is removed only if it is still attached to Root.
                if (this.FrameBottom.Parent == this.Root)
                {
                    this.Root.Remove(this.FrameBottom);
                }
                this.FrameBottom = new GUIContainer(this.bottomBounds);
                this.Root.Layout.Add(this.FrameBottom, GUILocation.Bottom);
            }

            // With no items, one hidden empty page is still created, so Draw and HandleInput,
            // which index Pages by the current page, still find a page.
            if (this.NumItems == 0)
            {
                this.Pages = new GridPage[1];
                this.Pages[0] = new GridPage();
                this.Pages[0].RSize = pageSize;
                this.FrameBottom.Layout.Add(this.Pages[0], GUILocation.Centre);
                this.Pages[0].Visible = false;
                this.Items = null;
            }
            else
            {
                this.Pages = new GridPage[this.NumPages];
                this.Items = new PagingGridButton[this.NumItems];

                for (int i = 0; i < this.NumPages; ++i)
                {
                    this.Pages[i] = new GridPage();
                    this.Pages[i].RSize = pageSize;
                    this.FrameBottom.Layout.Add(this.Pages[i], GUILocation.Centre); // Vertical centred in bottom frame

                    // n is the global index of the first item on page i. Buttons fill rows left to
                    // right, and the last page stops once n reaches NumItems, leaving its
                    // remaining cells empty.
                    int n = i * this.NumRows * this.NumCols;

                    for (int y = 0; y < this.NumRows; ++y)
                    {
                        for (int x = 0; x < this.NumCols; ++x)
                        {
                            if (n < this.NumItems)
                            {
                                // The background, highlight, client handler and chain flag come
                                // from the overridable methods and are read only here, so changes
                                // in what they return take effect only at the next Reset.
                                this.Items[n] = new PagingGridButton(n, this.ItemButtonBackground(n), this.ItemButtonHighlight(n));
                                this.Items[n].ButtonReleased += this.ItemButtonReleasedHandler;
                                this.Items[n].ClientReleasedHandler = this.ItemEventHandler(n);
                                this.Items[n].RunMushroomChainOnRelease = this.ItemRunMushroomChainOnRelease(n);
                                this.Items[n].TextPadding = Vector2.zero;
                                this.Pages[i].Add(this.Items[n]);
                                ++n;
                            }
                        }
                    }

                    this.Pages[i].Layout = this.PageLayout;
                    // Pages start hidden. Draw makes the current page, and the sliding neighbour,
                    // visible only for the duration of its own draw.
                    this.Pages[i].Visible = false;
                }
            }

            // Puts the back icon at zero rotation before any swap below rotates it again.
            this.BackButton.IconImg.RotationAngle = 0;

            // The swap is attached only after the new pages exist, because AttachSwapEffect adds
            // the swap-in effect to the new current page.
            if (this.swapOutPage != null)
            {
                this.AttachSwapEffect();
            }
        }


        /// <summary>
        /// A following Reset builds a new FrameBottom and new arrays, so the saved ones survive
        /// untouched until PopPages restores them.
        /// </summary>
        public void PushPages()
        {
            pagesRef push;

            push = new pagesRef();

            push.GridStyle = this.GridStyle;
            push.NumRows = this.NumRows;
            push.NumCols = this.NumCols;
            push.Page = this.pageControl.Page;

            push.FrameBottom = this.FrameBottom;
            push.Pages = this.Pages;
            push.Items = this.Items;

            this.pagesRefStack.Push(push);
        }


        public virtual void OnPoppedPages(int _newStackDepth)
        {
        }


        public void PopPages()
        {
            this.PopPages(this.State == GUIEffectState.Shown);
        }


        /// <summary>
        /// Stack.Pop throws InvalidOperationException if nothing was pushed.
        /// </summary>
        public void PopPages(bool _doSwapEffect)
        {
            pagesRef pop;

            pop = this.pagesRefStack.Pop();

            this.GridStyle = pop.GridStyle;
            this.NumRows = pop.NumRows;
            this.NumCols = pop.NumCols;

            this.swapOutPage = null;

            // The swap-back is set up before Pages is replaced, so it captures the page being left
            // as the one that slides out.
            if (_doSwapEffect)
            {
                this.InitSwapBackEffect();
            }

            this.Root.Remove(this.FrameBottom);
            this.FrameBottom = pop.FrameBottom;
            this.Root.Layout.Add(this.FrameBottom, GUILocation.Bottom);
            this.Pages = pop.Pages;
            this.Items = pop.Items;

            // Counts come from the restored arrays; an empty set restores as one hidden page with
            // NumItems 0.
            this.NumPages = this.Pages.Length;
            this.NumItems = (this.Items == null) ? 0 : this.Items.Length;

            // Returns to the page that was on view when the set was pushed.
            this.pageControl.Reset(this.NumPages, pop.Page);

            // Translations left over from sliding are zeroed so that restored pages draw in place.
            for (int pageIndex = 0; pageIndex < this.NumPages; ++pageIndex)
            {
                this.Pages[pageIndex].Visible = false;
                this.Pages[pageIndex].Translation = Vector2.zero;
            }

            if (this.swapOutPage != null)
            {
                this.AttachSwapEffect();
            }

            // Subclasses receive the remaining stack depth, for example 0 after returning to the
            // bottom-most set.
            this.OnPoppedPages(this.pagesRefStack.Count);
        }


        /// <summary>
        /// Forward swap: the old page moves from 0 to minus the screen height, and the new page
        /// moves from plus the screen height to 0. The back icon rotates from 0 to a quarter turn
        /// in half the time. InitSwapBackEffect mirrors all three.
        /// </summary>
        private void InitSwapEffect(int _outgoingPage)
        {
            this.swapOutPage = this.Pages[_outgoingPage];

            this.swapOutEffect = new GUIBasicEffect();
            this.swapOutEffect.SetKeyTranslations(new Vector2[] { Vector2.zero, new Vector2(0, -GUI.Bounds.Height) });
            this.swapOutEffect.SetTransitionDurations(this.SwapOutDuration);

            this.swapInEffect = new GUIBasicEffect();
            this.swapInEffect.SetKeyTranslations(new Vector2[] { new Vector2(0, GUI.Bounds.Height), Vector2.zero });
            this.swapInEffect.SetTransitionDurations(this.SwapOutDuration);

            this.rotateEffect = new GUIBasicEffect();
            this.rotateEffect.SetKeyAngles(new float[] { 0f, Mathf.PI / 2f });
            this.rotateEffect.SetTransitionDurations(this.SwapOutDuration * 0.5f);
        }


        private void InitSwapBackEffect()
        {
            this.swapOutPage = this.Pages[this.pageControl.Page];

            this.swapOutEffect = new GUIBasicEffect();
            this.swapOutEffect.SetKeyTranslations(new Vector2[] { Vector2.zero, new Vector2(0, GUI.Bounds.Height) });
            this.swapOutEffect.SetTransitionDurations(this.SwapOutDuration);

            this.swapInEffect = new GUIBasicEffect();
            this.swapInEffect.SetKeyTranslations(new Vector2[] { new Vector2(0, -GUI.Bounds.Height), Vector2.zero });
            this.swapInEffect.SetTransitionDurations(this.SwapOutDuration);

            this.rotateEffect = new GUIBasicEffect();
            this.rotateEffect.SetKeyAngles(new float[] { Mathf.PI / 2f, 0f });
            this.rotateEffect.SetTransitionDurations(this.SwapOutDuration * 0.5f);
        }


        /// <summary>
        /// All three effects start at once, and input stays blocked until DetachSwapEffect
        /// re-enables it.
        /// </summary>
        private void AttachSwapEffect()
        {
            this.swapOutPage.AddEffect(this.swapOutEffect);
            this.swapOutEffect.Show();

            this.Pages[this.pageControl.Page].AddEffect(this.swapInEffect);
            this.swapInEffect.Show();

            this.BackButton.IconImg.AddEffect(this.rotateEffect);
            this.rotateEffect.Show();

            this.ScreenManager.InhibitInput = true;
        }


        /// <summary>
        /// Translations are reset after the effects are removed, so neither page is left at an
        /// off-screen offset.
        /// </summary>
        private void DetachSwapEffect()
        {
            this.swapOutPage.RemoveEffect(this.swapOutEffect);
            this.swapOutPage.Translation = Vector2.zero;

            this.Pages[this.pageControl.Page].RemoveEffect(this.swapInEffect);
            this.Pages[this.pageControl.Page].Translation = Vector2.zero;

            this.BackButton.IconImg.RemoveEffect(this.rotateEffect);

            this.swapOutPage = null;
            this.swapOutEffect = null;
            this.swapInEffect = null;
            this.rotateEffect = null;

            this.ScreenManager.InhibitInput = false;
        }


        public override void HandleInput(GUIInputContext _context)
        {
            // Touches are captured even when a swap or chain blocks handling, so this screen still
            // claims them.
            _context.CaptureAllTouches();

            if (this.swapOutPage == null && this.mushroomChain == null)
            {
                this.pageControl.HandleInput(_context);

                // While a page slides, held states are cleared on the current page's buttons so a
                // drag does not end as a press. For example, page 1 of a 3x2 grid with 10 items
                // clears items 6 to 9.
                if (this.pageControl.SlidingOrWasSliding)
                {
                    if (this.Items != null && this.Items.Length > 0)
                    {
                        int pageIndex = this.pageControl.Page;
                        int dataPerPage = this.NumRows * this.NumCols;
                        int firstItemOnPage = pageIndex * dataPerPage;
                        int lastItemOnPage = (this.Items.Length < (firstItemOnPage + dataPerPage)) ? this.Items.Length : (firstItemOnPage + dataPerPage);

                        for (int itemIndex = firstItemOnPage; itemIndex < lastItemOnPage; ++itemIndex)
                        {
                            this.Items[itemIndex].ForceUnheld();
                        }
                    }
                }
                else
                {
                    // Only when no slide is under way does the current page get input, and sliding
                    // is re-enabled, undoing the DisableSlide from an item release.
                    this.pageControl.EnableSlide();
                    this.Pages[this.pageControl.Page].HandleInput(_context);
                    this.FrameTop.HandleInput(_context);
                }
            }
        }


        public override void Update(GUIUpdateContext _context)
        {
            if (this.swapOutPage != null)
            {
                this.swapOutEffect.UpdateEffect(_context);

                // The swap finishes only when both the out and in effects have reached Shown.
                if (this.swapOutEffect.State == GUIEffectState.Shown && this.swapInEffect.State == GUIEffectState.Shown)
                {
                    this.DetachSwapEffect();
                }
            }

            if (this.mushroomChain != null)
            {
                // Effects is sized to the page's item count, so index - 1 is the last slot. It
                // holds the latest-starting effect, which is the invoking button's own when there
                // is one.
                int index = this.mushroomChain.Effects.Length;

                if (this.mushroomChain.Effects[index - 1].Owner == null)
                {
                    MushroomChain chain = this.mushroomChain;
                    // The chain is cleared before acting, so a handler that starts a new chain is
                    // not overwritten afterwards.
                    this.mushroomChain = null;

                    if (chain.UnshowOnDone)
                    {
                        this.ScreenManager.UnshowScreen();
                    }
                    else
                    {
                        this.ScreenManager.InhibitInput = false;

                        PagingGridButton item = chain.InvokingGridButton;

                        if (item != null)
                        {
                            if (item.ClientReleasedHandler != null)
                            {
                                // The client handler receives the arguments saved when the button
                                // was released.
                                item.ClientReleasedHandler(item, item.ClientReleasedArgs);
                            }
                        }
                    }
                }
            }

            base.Update(_context);
        }


        public virtual void OnNewlyDisplayedPage(int _page)
        {
        }


        public override void Draw(GUIRenderContext _context)
        {
            if (this.swapOutPage == null)
            {
                // The slide position is applied only when no swap runs, because during a swap the
                // swap-in effect drives the page's translation.
                this.Pages[this.pageControl.Page].Translation = this.pageControl.PagePosition;

                // OnNewlyDisplayedPage fires once per page, the first time that page is drawn with
                // no neighbour in view.
                if (!this.pageControl.DrawOtherPage && !this.Pages[this.pageControl.Page].HasDisplayed)
                {
                    this.Pages[this.pageControl.Page].HasDisplayed = true;
                    this.OnNewlyDisplayedPage(this.pageControl.Page);
                }
            }

            this.Pages[this.pageControl.Page].Visible = true;

            if (this.pageControl.DrawOtherPage)
            {
                this.Pages[this.pageControl.OtherPage].Visible = true;
                this.Pages[this.pageControl.OtherPage].Translation = this.pageControl.OtherPagePosition;
            }

            base.Draw(_context);

            // The outgoing page belongs to the detached old FrameBottom, so it is drawn explicitly
            // after the base draw.
            if (this.swapOutPage != null)
            {
                this.swapOutPage.Visible = true;
                this.swapOutPage.Draw(_context);
            }

            // Pages are hidden again after drawing, so their visibility is only true during this
            // call.
            this.Pages[this.pageControl.Page].Visible = false;

            if (this.pageControl.DrawOtherPage)
            {
                this.Pages[this.pageControl.OtherPage].Visible = false;
            }
        }


        private void ItemButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
        {
            PagingGridButton button = (PagingGridButton)_sender;
            button.ClientReleasedArgs = _args;

            // Sliding stays disabled until HandleInput next sees no slide under way.
            this.pageControl.DisableSlide();

            if (button.RunMushroomChainOnRelease)
            {
                // Direction -1 runs the chain out with no start delay and keeps the released
                // button for last. The screen is not unshown, so Update calls the client handler
                // when the chain ends.
                this.ApplyMushroomEffects(-1, 0.0f, button, false);
            }
            else
            {
                if (button.ClientReleasedHandler != null)
                {
                    button.ClientReleasedHandler(button, button.ClientReleasedArgs);
                }
            }
        }


        public void ApplyMushroomEffects(int _direction, float _delay)
        {
            this.ApplyMushroomEffects(_direction, _delay, null, false);
        }


        public void ApplyMushroomEffects(int _direction, float _delay, PagingGridButton _lastItem, bool _forUnshow)
        {
            // With nothing to animate there is no chain, so an unshow request is carried out at
            // once instead of when a chain finishes.
            if (this.Items == null || this.Items.Length == 0)
            {
                if (_forUnshow)
                {
                    this.ScreenManager.UnshowScreen();
                }
            }
            else
            {
                this.ScreenManager.InhibitInput = true;

                this.mushroomChain = new MushroomChain();
                this.mushroomChain.InvokingGridButton = _lastItem;
                this.mushroomChain.UnshowOnDone = _forUnshow;

                PagingGridButton itemLast = null;

                // Delays step by 0.06 per item in grid order, and the invoking button gets an
                // extra 0.12 on top. With a 0 start and six items on the page, the other five
                // start at 0 to 0.24 and the invoking one at 0.42.
                float delay = _delay;
                const float inc = 0.06f;
                int pageIndex = this.pageControl.Page;
                int dataPerPage = this.NumRows * this.NumCols;
                int firstItemOnPage = pageIndex * dataPerPage;
                int lastItemOnPage = (this.Items.Length < (firstItemOnPage + dataPerPage)) ? this.Items.Length : (firstItemOnPage + dataPerPage);

                this.mushroomChain.Effects = new GridPageMushroomEffect[lastItemOnPage - firstItemOnPage];
                int effectIndex = 0;

                for (int itemIndex = firstItemOnPage; itemIndex < lastItemOnPage; ++itemIndex)
                {
                    // The invoking button is skipped in this loop so that its effect goes into the
                    // final slot.
                    if (this.Items[itemIndex] == _lastItem)
                    {
                        itemLast = _lastItem;
                    }
                    else
                    {
                        this.mushroomChain.Effects[effectIndex] = new GridPageMushroomEffect(delay);
                        this.Items[itemIndex].AddEffect(this.mushroomChain.Effects[effectIndex]);
                        this.mushroomChain.Effects[effectIndex].Rerun(_direction);
                        ++effectIndex;

                        delay += inc;

                        if (_direction == 1)
                        {
                            // Inbound runs (+1) set each item to alpha 0 before its effect runs.
                            this.Items[itemIndex].Alpha = 0;
                        }
                    }
                }

                if (itemLast != null)
                {
                    // The extra delay separates the invoking button's effect from the rest of the
                    // chain.
                    delay += inc * 2f;
                    this.mushroomChain.Effects[effectIndex] = new GridPageMushroomEffect(delay);
                    itemLast.AddEffect(this.mushroomChain.Effects[effectIndex]);
                    this.mushroomChain.Effects[effectIndex].Rerun(_direction);

                    if (_direction == 1)
                    {
                        itemLast.Alpha = 0;
                    }
                }
            }
        }
    }
}
