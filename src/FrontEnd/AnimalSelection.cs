/*
 * Lets the player pick a cat breed, or rename one, from a paged 3-by-2 grid. OnInboundBegin lists
 * unlocked cats first and then the remaining unlockable ones, resets the grid, and Populate fills
 * each cell with an image and a legend; locked cats are shaded and disabled as mystery cats. A pen
 * button flips EditNames, which swaps the title and outlines the selectable cells. Releasing a
 * cell then opens the naming screen in edit mode, or otherwise uses the loading screen to change
 * the cat and load the adoption level. Update greys the pen button and title while the visible
 * page starts past the unlocked cats.
 */
using System;
using System.Collections.Generic;
using GameCodeShared;
using GUIEngine;
using UnityEngine;
using Rendering;

namespace FrontEnd
{
    public class AnimalSelection : PagingGridScreen
    {
        // We want to maintain power of 2 textures
        public const float CubImageAspectRatio = 0.74285716f;

        /// <summary>
        /// This grid style supplies the row and column counts below and is the style passed to
        /// Reset in OnInboundBegin.
        /// </summary>
        private const PagingGridStyle.ID style = PagingGridStyle.ID.Grid3x2;
        private GUIBannerScreenButton NameButton;
        /// <summary>
        /// Records whether the title and pen button are currently greyed, so Update changes them
        /// only when the page crosses the unlocked boundary.
        /// </summary>
        bool GreyedForMysteryCats; 
        
        private GUIText TitleText;

        /// <summary>
        /// While set, releasing a cell opens the naming screen instead of changing the cat.
        /// </summary>
        public bool EditNames;

        /// <summary>
        /// Number of unlocked cats; they occupy item indices 0 up to this count minus one.
        /// </summary>
        int numUnlockedCats;

        /// <summary>
        /// Set by the release handler and read later by ChangeCatLoadingAction when the loading
        /// screen runs it.
        /// </summary>
        private CatID loadingCatID;
        
        /// <summary>
        /// True when adoption was refused, there is no current cat, or the current cat's breed has
        /// never been played; in trial mode this keeps the player on this screen.
        /// </summary>
        public bool MustChoose
        {
            get
            {
                return GUI.AdoptionRefused || GameState.Cat == null || GameState.UnlockedCats[GameState.Cat.Breed].History.PlayCount == 0;
            }
        }

        private int nrows = PagingGridStyle.GetNumRows(style);
        private int ncols = PagingGridStyle.GetNumCols(style);
        
        /// <summary>
        /// Starts true, so SubstituteShowScreen returns this screen directly while the flag stays
        /// set.
        /// </summary>
        private bool catIconsLoaded = true;

        /// <summary>
        /// Constructor: given a name, feed that to the base constructor.
        /// </summary>
        /// <param name="_name">Screen's name.</param>
        public AnimalSelection(
            String _name)
            : base(_name)
        {
        }
        
        /// <summary>
        /// Allow us to progress to another screen (from the loading screen).
        /// </summary>
        /// <returns>The name of the next screen to display.</returns>
        
        public override GUIScreen SubstituteShowScreen()
        {
            // Trial players go to the upsell screen unless they still have to choose a cat.
            if (GameController.IsTrialMode && !MustChoose)
            {
                return GUI.UpsellScreen;
            }
            
            if (catIconsLoaded)
            {
                return this;
            }
            // CatIconsLoadingAction loads the cat icon group and sets the flag before this screen
            // is shown.
            GUI.LoadingScreen.Setup(CatIconsLoadingAction, this, false);
            return GUI.LoadingScreen;
        }

        public GUIText GetTitle()
        {
            string titleText = EditNames ? GUI.Local("GUI_ANIMAL_SELECTION_NAMING_TITLE") : GUI.Local("GUI_ANIMAL_SELECTION_TITLE");
            // Keeps the large font only if the title fits in 80% of the screen width; otherwise
            // falls back to the medium font.
            if (GUIFonts.Large.MeasureString(titleText).x < GUI.Bounds.Width * 0.8f)
            {
                return new GUIText(GUIFonts.Large, titleText);
            }
            return new GUIText(GUIFonts.Medium, titleText);
        }

        /// <summary>
        /// Perform standard setup.
        /// </summary>
        public override void Init()
        {
            base.Init();
            numUnlockedCats = 0;
            TitleText = GetTitle();
            FrameTop.Layout.Add(TitleText, GUILocation.Top);

            BackButton = new PagingBackButton(this);
            FrameTop.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            NameButton = new GUIBannerScreenButton(null, new GUIImage(ResTexture2D.Get("GUI_icon_pen")));
            // Toggling edit mode rebuilds the title so its text matches the mode, then updates the
            // cell outlines.
            NameButton.ButtonReleased += delegate (object s, GUIButton.ButtonEventArgs a) { EditNames = !EditNames; TitleText.Detach(); TitleText = GetTitle(); FrameTop.Layout.Add(TitleText, GUILocation.Top); 
                ToggleEditBox();
            };
            FrameTop.Layout.Add(NameButton, GUILocation.TopRight, new Vector2(-GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

        }

        public override void OnOutboundBegin()
        {
            // Leaving the screen always turns edit mode off and clears the outlines.
            EditNames = false;
            ToggleEditBox();
            base.OnOutboundBegin();
        }

        /// <summary>
        /// Initialize the populated lists.
        /// </summary>
        public override void OnInboundBegin()
        {
            // Hidden and disabled for non-Latin languages, here and also when Update restores it.
            NameButton.Visible = NameButton.Interactive = !GUI.CurrentLanguageIsNonLatin;
            NameButton.Colour = GUIColour.White;
            GreyedForMysteryCats = false;
            EditNames = false;
            
            // The title is rebuilt because EditNames was just reset.
            if (TitleText != null) { TitleText.Detach(); TitleText = GetTitle(); FrameTop.Layout.Add(TitleText, GUILocation.Top); }
           
            int oldUnlockedCats = this.numUnlockedCats;
            List<CatID> cats = new List<CatID>();
            // Unlocked cats come first, in dictionary enumeration order, so indices below
            // numUnlockedCats are selectable and the rest become mystery cats.
            foreach (KeyValuePair<CatID, CatBreedState> kvp in GameState.UnlockedCats)
            {
                cats.Add(kvp.Key);
            }
            numUnlockedCats = cats.Count;
            // Appends each unlockable cat that is not already listed, so no cat appears twice.
            foreach (CatID catID in UnlockManager.UnlockableCats)
            {
                if (!cats.Contains(catID))
                {
                    cats.Add(catID);
                }
            }
            
            // Captured before Reset so the previous page can be restored afterwards.
            int pageBeforeReset = pageControl.Page;
            Reset(cats.Count, PagingGridStyle.ID.Grid3x2);
            
            Populate(cats, numUnlockedCats);
            
            // Restores the page only if the unlocked count is unchanged, the page still exists and
            // it starts with an unlocked cat. With six cells a page, page 1 starts at index 6 and
            // needs at least seven unlocked cats.
            if (oldUnlockedCats == numUnlockedCats && pageBeforeReset < pageControl.NumPages && pageBeforeReset * NumRows * NumCols < numUnlockedCats)
            {
                // No change in unlocked cats so might as well go back to the page we were at before
                SetPage(pageBeforeReset);
            }

            base.OnInboundBegin();
        }

        public override void Update(GUIUpdateContext _context)
        {
            // Index of the first cell on the current page; with six cells a page, page 2 starts at
            // 12.
            int startIndex = pageControl.Page * NumRows * NumCols;
            // Greys once when the page begins with a mystery cat, for example page 2 with 8
            // unlocked cats, since 12 >= 8; the flag stops this repeating every frame.
            if (startIndex >= numUnlockedCats && !GreyedForMysteryCats)
            {
                NameButton.Interactive = false;
                NameButton.Colour = GUIColour.Grey;
                if (TitleText != null) TitleText.Colour = GUIColour.Grey;
                GreyedForMysteryCats = true;
            }
            else if (startIndex < numUnlockedCats && GreyedForMysteryCats)
            {
                // Restores the state OnInboundBegin sets, keeping the non-Latin rule.
                NameButton.Interactive = !GUI.CurrentLanguageIsNonLatin;
                NameButton.Colour = GUIColour.White;
                if (TitleText != null) TitleText.Colour = GUIColour.White;
                GreyedForMysteryCats = false;
            }
            base.Update(_context);
        }
        
        public string ItemLegend(CatID _catID)
        {
            bool isName;
            return ItemLegend(_catID, out isName);
        }
        public string ItemLegend(CatID _catID, out bool isName)
        {
            // Locked cats show only question marks.
            if (!GameState.UnlockedCats.ContainsKey(_catID))
            {
                isName = false;
                return "???";
            }
            // A custom name takes priority over the localized breed name and is reported through
            // isName.
            if (GameState.UnlockedCats[_catID].Name != null)
            {
                isName = true;
                return GameState.UnlockedCats[_catID].Name;
            }

            isName = false;
            // The key is built from the lower-cased ID; for example, TigerBengal gives
            // "Animal_tigerbengal_Name".
            string key = "Animal_" + _catID.ToString().ToLower() + "_Name";
            return GUI.Local(key);
        }
        
        public GUIImage ItemImage(CatID _catID)
        {
            // The texture key is "GUI_" followed by the ID's name.
            string key = "GUI_" + _catID.ToString();
            Texture2D cat = ResTexture2D.Get(key); // Might not be loaded until we ask for it.
            return new GUIImage(cat); 
        }
        
        public void ToggleEditBox()
        {
            // Visits only unlocked cells. A cell is outlined only if it is still interactive, so
            // cells disabled in trial mode stay plain.
            for (int i = 0; i < numUnlockedCats; i++)
            {
                Items[i].DrawTextOutline = EditNames && Items[i].Interactive;
            }
        }
        
        public void Populate(List<CatID> _cats, int _nUnlockedCats)
        {
            // Collect order in which cats appear
            int index;
            // index starts at each page's first cell and counts up, so cells are walked in order;
            // the NumItems check skips empty slots on the final page.
            for (int page = 0; page < NumPages; page++)
            {
                index = page * NumRows * NumCols;
                for (int row = 0; row < NumRows; row++)
                {
                    for (int col = 0; col < NumCols; col++)
                    {
                        // Not guaranteed to have a full page to show
                        if (index < NumItems)
                        {
                            // Cells at or past the unlocked count are mystery cats: disabled,
                            // greyed and shaded.
                            bool isCatMystery = (index >= _nUnlockedCats);
                            if (isCatMystery)
                            {
                                Items[index].Interactive = false; 
                                Items[index].BackgroundImg.Colour = GUIColour.Grey;
                            }
                            CatID catID = _cats[index];
                            Items[index].ID = (int)catID;
                            // In trial mode only the TigerBengal cell stays selectable.
                            if (GameController.IsTrialMode && catID != CatID.TigerBengal)
                            {
                                Items[index].Interactive = false; 
                                Items[index].BackgroundImg.Colour = GUIColour.Grey;
                            }
                            GUIImage img = ItemImage(catID);
                            // Image height is 1.1 times the cell height, capped at 140; a 100-high
                            // cell gives 110. The width is that height times CubImageAspectRatio.
                            float catGridSize = Mathf.Min(PageLayout.CellSize.y * 1.1f, 140f);
                            img.ASize = new Vector2(catGridSize * CubImageAspectRatio, catGridSize);
                            // Shifted left by a fifth of its own width.
                            Items[index].Layout.Add(img, GUILocation.CentreLeft, new Vector2(-img.Size.x * 0.2f, 0));
                            if (isCatMystery)
                            {
                                // A black copy of the same image, at 98% of its size and slightly
                                // offset, is laid over it so the cat shows as a silhouette.
                                GUIImage shade = ItemImage(catID);
                                shade.ASize = new Vector2(img.Size.x * 0.98f, img.Size.y * 0.98f);
                                shade.Colour = GUIColour.Black;
                                Items[index].Layout.Add(shade, GUILocation.CentreLeft, new Vector2(-img.Size.x * 0.19f, img.Size.y * 0.01f));
                            }

                            GUIDialog itemTxt = new GUIDialog();
                            // Text width is 90% of the cell width less the image width; the text
                            // starts 0.8 image widths from the left.
                            itemTxt.MaxTextWidth = PageLayout.CellSize.x * 0.9f - img.Size.x;
                            itemTxt.TextPadding = Vector2.zero;
                            bool isName;
                            itemTxt.Legend = new GUIText(GUIFonts.Small, ItemLegend(catID, out isName));
                            // Custom names are yellow; localized names and question marks are
                            // white.
                            itemTxt.Colour = isName ? GUIColour.Yellow : GUIColour.White;
                            Items[index].Layout.Add(itemTxt, GUILocation.CentreLeft, new Vector2(img.Size.x * 0.8f, 0));
                            Items[index].ItemName = itemTxt.Legend;
                            // Outlined only in edit mode and never on mystery cells.
                            Items[index].DrawTextOutline = EditNames && !isCatMystery;

                            index ++;
                        }
                        
                        
                    }
                }
            }            
        }
        
        /// <summary>
        /// Event handler to use for an item.
        /// </summary>
        /// <param name="_itemIndex">Item index.</param>
        /// <returns>The handler called when the item is released.</returns>
        public override GUIButton.ButtonEventHandler ItemEventHandler(int _itemIndex)
        {
            // Every cell uses the same release handler; the cell's ID identifies the cat.
            return GridButtonReleasedHandler;
        }
        
        
        /// <summary>
        /// Item should start Mushroom Chain on release.
        /// </summary>
        /// <param name="_itemIndex">Item index.</param>
        /// <returns>True if mushroom chain should start.</returns>
        public override bool ItemRunMushroomChainOnRelease(int _itemIndex)
        {
            // Returns true for every item.
            return true;
        }

        public void GridButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
        {
            PagingGridButton gridButton = (PagingGridButton)_sender;
            // The cell ID holds the CatID that Populate cast to int.
            loadingCatID = (CatID)gridButton.ID;
            if (EditNames)
            {
                // The naming screen is told which cat to rename before it is shown.
                GUI.CatNamingScreen.Cub = loadingCatID;
                GUI.ScreenManager.ShowScreen(GUI.CatNamingScreen);
            }
            else
            {
                // The loading screen runs ChangeCatLoadingAction and then shows the home adoption
                // screen.
                GUI.LoadingScreen.Go(ChangeCatLoadingAction, GUI.HomeAdoptScreen, false);
            }
        }

        public void ChangeCatLoadingAction()
        {
            // Uses the ID stored by the release handler, then loads the "Adoption" level.
            GameController.ChangeCat(loadingCatID);
             LevelLoader.LoadLevel("Adoption");
        }

        public void CatIconsLoadingAction()
        {
            // Loads the "GUICats" resource group, then marks the icons as loaded so
            // SubstituteShowScreen returns this screen.
            GameController.ResManager.LoadGroup("GUICats");
            catIconsLoaded = true;
        }
    }
}
