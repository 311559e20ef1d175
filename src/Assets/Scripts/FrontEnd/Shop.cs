/*
 * Runs an in-game shop screen with two levels of paging grid: level 0 shows one cell per category
 * that has stock, and a higher level lists the items of one category. Init loads the price table
 * from XML and builds the popup once. Each entry to the screen (OnInboundBegin) rebuilds the stock
 * from the shop entries in GameState and sorts it into per-category lists, then can jump straight
 * to a requested category or item. Pressing an item cell fills a shared popup that either confirms
 * a purchase or explains a refusal, and BuyGoody charges the money, hands over the item and
 * redraws the grid. The level, the category maps and PopupItemIndex are shared by all these steps,
 * so they must stay consistent with the current Goodies lists.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using UnityEngine;
using GUIEngine;
using GameCodeShared;
using static FrontEnd.Loading;
using Rendering;

namespace FrontEnd
{
    /// <summary>
    /// Grid screen whose cell contents depend on level: category cells when level is 0, otherwise
    /// the goods of the category at position level-1 of CategoryMap.
    /// </summary>
    public class Shop : PagingGridScreen
    {
        private const PagingGridStyle.ID style0 = PagingGridStyle.ID.Grid2x2;
        /// <summary>
        /// Grid layout that matches the current level, using the same choice as the Reset calls
        /// made for each level.
        /// </summary>
        public PagingGridStyle.ID Style
        {
            get { return (level == 0) ? PagingGridStyle.ID.Grid2x2 : PagingGridStyle.ID.Grid3x2; }
        }

        private const PagingGridStyle.ID style = PagingGridStyle.ID.Grid3x2;

        /// <summary>
        /// Row and column counts for each layout, taken from PagingGridStyle; nrows and ncols are
        /// used to work out which item page a requested item falls on.
        /// </summary>
        int nrows0 = PagingGridStyle.GetNumRows(style0);
        int ncols0 = PagingGridStyle.GetNumCols(style0);

        int nrows = PagingGridStyle.GetNumRows(style);
        int ncols = PagingGridStyle.GetNumCols(style);

        /// <summary>
        /// Current grid level: 0 is the category overview, and a value n above 0 shows the category
        /// CategoryMap[n-1].
        /// </summary>
        int level;
        /// <summary>
        /// Level requested by a category press or a jump; Update switches the grid when it differs
        /// from level.
        /// </summary>
        int targetLevel;

        public Shop( string _name ) : base( _name )
        {
        }

        /// <summary>
        /// Pass-through to GameState.Money, so balance changes made here are seen by the rest of
        /// the game.
        /// </summary>
        private uint Money
        {
            get { return GameState.Money; }
            set { GameState.Money = value; }
        }

        /// <summary>
        /// Jump requests: each setter stores the target and raises its flag, and OnInboundBegin
        /// acts on at most one of them (category first, then stackable, then unlockable) and then
        /// clears every flag.
        /// </summary>
        StackableItemID stackableItemToShow;
        bool            jumpToStackableItem;
        UnlockableItemID unlockableItemToShow;
        bool             jumpToUnlockableItem;

        internal StackableItemID StackableItemToShow
        {
            set
            {
                stackableItemToShow = value;
                jumpToStackableItem = true;
            }
        }

        internal UnlockableItemID UnlockableItemToShow
        {
            set
            {
                unlockableItemToShow = value;
                jumpToUnlockableItem = true;
            }
        }

        private Category            categoryToShow;
        private bool                jumpToCategory;

        internal Category CategoryToShow
        {
            set
            {
                categoryToShow = value;
                jumpToCategory = true;
            }
        }

        /// <summary>
        /// Set by callers before the screen is shown; OnInboundBegin keeps it only when jumping to
        /// the Food or Drink category, and any buy, OK, cancel or page pop resets it to false.
        /// </summary>
        internal bool               giveBoughtItemToCub;

        GUIText         TitleText;

        /// <summary>
        /// Unit prices by item id, filled by LoadItemPrices; ItemPrice uses 999 for ids missing
        /// from these tables.
        /// </summary>
        Dictionary<UnlockableItemID, uint> UnlockablesPrices;
        Dictionary<StackableItemID, uint>  StackablesPrices;

        /// <summary>
        /// One offer in the shop. Price is the unit price, so the cost of an offer is price times
        /// quantity, and sold is only set for unlockables.
        /// </summary>
        class Goody
        {
            public int id;
            public uint price;
            public uint quantity;
            public GoodyType type;
            public bool sold;
            public bool new_;
            public Goody( int _id, uint _price, uint _quantity, GoodyType _type, bool _new )
            {
                id = _id;
                price = _price;
                quantity = _quantity;
                type = _type;
                sold = false;
                new_ = _new;
            }
            /// <summary>
            /// Sorts by unit price, then id, then quantity, so the 1-unit and 5-unit offers of the
            /// same stackable sit next to each other with the single unit first.
            /// </summary>
            public static int Compare( Goody a, Goody b )
            {
                if (a.price == b.price)
                {
                    if (a.id == b.id)
                    {
                        return a.quantity.CompareTo( b.quantity );
                    }
                    else
                    {
                        return a.id.CompareTo( b.id );
                    }
                }
                else
                {
                    return a.price.CompareTo( b.price );
                }
            }
        };

        /// <summary>
        /// One list per Category index. The lists are rebuilt by StockTheShop on each entry to the
        /// screen.
        /// </summary>
        List<Goody>[]   Goodies;

        /// <summary>
        /// Stackable categories must occupy the first NumStackableCategories values of Category,
        /// because GetCategory searches only those rows for stackables and only the rest for
        /// unlockables.
        /// </summary>
        public const int        NumUnlockableCategories = 7;
        public const int        NumStackableCategories = 2;
        public const int        NumCategories = NumUnlockableCategories + NumStackableCategories;
        /// <summary>
        /// CategoryMap turns a shop position (cell or level-1) into a Category index, and
        /// CategoryInvMap turns it back. Both are only meaningful for categories that have goods
        /// and for the first NumCategoriesInShop positions.
        /// </summary>
        int[]                   CategoryMap;
        int[]                   CategoryInvMap;
        bool[]                  CategoryHasNewItems;
        int                     NumCategoriesInShop;

        Texture2D       Coins;
        GUIText         BankAmount;
        GUIImage        BankCoins;
        GUIContainer    Bank;

        /// <summary>
        /// Values double as row indices into CategoryCounts and as localisation and text symbols,
        /// since ItemSymbol prints the enum name for category cells.
        /// </summary>
        public enum Category
        {
            Food,
            Drink,
            Balls,
            LargeBalls,
            Discs,
            Skipping,
            Pendants,
            Collars,
            CareItems,
        };

        /// <summary>
        /// Inclusive id range [first, last] for each Category, in enum order; an item id outside
        /// its type's ranges is left out of the shop.
        /// </summary>
        static int[,] CategoryCounts = new int[,]
        {
            { 1000, 1006 },
            { 2000, 2002 },
            { 2001, 2034 },
            { 3002, 3011 },
            { 4001, 4022 },
            { 5001, 5004 },
            { 7001, 7034 },
            { 6001, 6052 },
            { 8021, 8023 },
        };

        /// <summary>
        /// Allocates the per-category arrays, builds the title bar, back button and popup, then
        /// loads prices. The prices must be loaded before the first StockTheShop, because ItemPrice
        /// reads those dictionaries.
        /// </summary>
        public override void Init()
        {
            base.Init();

            Goodies = new List<Goody>[NumCategories];
            CategoryMap = new int[NumCategories];
            CategoryInvMap = new int[NumCategories];
            CategoryHasNewItems = new bool[NumCategories];

            Root.Background = new GUIImage( ResTexture2D.Get("GUI_ShopBackground") );
            TitleText = new GUIText( GUIFonts.VeryLarge, GUI.Local("GUI_SHOP_TITLE") );

            // top frame

            Coins = ResTexture2D.Get("GUI_Coins");
            // The bank display is created by NewBankBalance on entry; null here tells it there is
            // nothing to remove yet.
            Bank = null;
            BankCoins = new GUIImage( Coins );
            // Coin icon is a square one third the height of the top frame.
            BankCoins.ASize = new Vector2( FrameTop.ASize.y * 0.33f, FrameTop.ASize.y * 0.33f );

            FrameTop.LayerBias = GUILayer.Text;
            FrameTop.Layout.Add( TitleText, GUILocation.Top );
            {
                BackButton = new PagingBackButton( this );
                FrameTop.Layout.Add( BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0) );
            }

            InitPopup();
            LoadItemPrices();
        }

        /// <summary>
        /// In trial mode the upsell screen is shown in place of the shop.
        /// </summary>
        public override GUIScreen SubstituteShowScreen()
        {
            if (GameController.IsTrialMode)
            {
                return GUI.UpsellScreen;
            }
            else
            {
                return this;
            }
        }

        /// <summary>
        /// Clears all category lists before refilling them, so items bought or removed since the
        /// last visit drop out and new ones appear.
        /// </summary>
        void StockTheShop()
        {
            NumCategoriesInShop = 0;
            for( int i=0; i<NumCategories; i++ )
            {
                Goodies[i] = new List<Goody>();
            }
            GetGoodies();
            SortGoodies();
        }

        /// <summary>
        /// Returns the Category index whose CategoryCounts range holds the id, searching only the
        /// rows for the given type; for example, a stackable id of 2001 matches row 1 (Drink),
        /// while an unlockable id of 2001 matches row 2 (Balls). Returns -1 when no row matches.
        /// </summary>
        private int GetCategory( int _id, GoodyType _type )
        {
            int i, j;

            if( _type == GoodyType.Stackable )
            {
                i = 0;
                j = NumStackableCategories;
            }
            else
            {
                i = NumStackableCategories;
                j = NumCategories;
            }

            for( int k=i; k<j; k++ )
            {
                if( _id >= CategoryCounts[k,0] && _id <= CategoryCounts[k,1] )
                {
                    return k;
                }
            }
            return -1;
        }

        /// <summary>
        /// True if any shop entry that falls in a shop category is still flagged New; it reads
        /// GameState directly and does not need the shop to be stocked.
        /// </summary>
        public bool HasNewItems()
        {
            foreach( KeyValuePair<StackableItemID, ShopItemHistory> sish in GameState.ShopStackableItems )
            {
                int _id = (int)sish.Key;
                int cat = GetCategory(_id, GoodyType.Stackable);
                if(cat >= 0 && sish.Value.New)
                {
                    return true;
                }
            }
            foreach( KeyValuePair<UnlockableItemID, ShopItemHistory> sish in GameState.ShopUnlockableItems )
            {
                int _id = (int)sish.Key;
                int cat = GetCategory(_id, GoodyType.Unlockable);
                if(cat >= 0 && sish.Value.New)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Each stackable becomes two offers, 1 unit and 5 units at the same unit price, while each
        /// unlockable becomes a single offer. Ids outside every category range are skipped.
        /// </summary>
        private void GetGoodies()
        {
            foreach( KeyValuePair<StackableItemID, ShopItemHistory> sish in GameState.ShopStackableItems )
            {
                int _id = (int)sish.Key;
                int cat = GetCategory(_id, GoodyType.Stackable);
                if(cat >= 0)
                {
                    Goodies[cat].Add( new Goody( _id, ItemPrice(_id,GoodyType.Stackable), 1, GoodyType.Stackable, sish.Value.New ) );
                    Goodies[cat].Add( new Goody( _id, ItemPrice(_id,GoodyType.Stackable), 5, GoodyType.Stackable, sish.Value.New ) );
                }
            }
            foreach( KeyValuePair<UnlockableItemID, ShopItemHistory> sish in GameState.ShopUnlockableItems )
            {
                int _id = (int)sish.Key;
                int cat = GetCategory(_id, GoodyType.Unlockable);
                if(cat >= 0)
                {
                    Goodies[cat].Add( new Goody( _id, ItemPrice(_id,GoodyType.Unlockable), 1, GoodyType.Unlockable, sish.Value.New) );
                }
            }
        }

        /// <summary>
        /// Packs the non-empty categories into consecutive shop positions and sorts each of them
        /// with Goody.Compare. For example, if only Food, Balls and Collars have goods, then
        /// CategoryMap starts [0, 2, 7], CategoryInvMap[0]=0, [2]=1, [7]=2, and NumCategoriesInShop
        /// is 3.
        /// </summary>
        private void SortGoodies()
        {
            // Renumber the categories. Keep those that are actually in use (have 1 or more items)
            int j = 0;
            for( int i=0; i<NumCategories; i++ )
            {
                if( Goodies[i].Count > 0 )
                {
                    CategoryMap[j] = i;
                    CategoryInvMap[i] = j;
                    Goodies[i].Sort( Goody.Compare );
                    j++;
                }
            }
            NumCategoriesInShop = j;
            // Records which categories hold at least one New goody, so that Populate can star
            // their category cells.
            for( int i=0; i<NumCategories; i++ )
            {
                CategoryHasNewItems[i] = false;
                foreach( Goody g in Goodies[i] )
                {
                    if( g.new_ )
                    {
                        CategoryHasNewItems[i] = true;
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Shows at most six digits; for example, a balance of 1234567 is shown as 999999. The
        /// earlier bank container is removed from the top frame before a new one is built, so the
        /// frame holds only one.
        /// </summary>
        private void NewBankBalance( uint _balance )
        {
            if (_balance > 999999)
            {
                _balance = 999999;
            }

            if( Bank != null )
            {
                FrameTop.Remove( Bank );
            }

            Bank = new GUIContainer();

            Bank.TextPadding = Vector2.zero;

            Bank.Layout.Begin();
            {
                Bank.Layout.Add( BankCoins, GUILocation.CentreLeft );
                BankAmount = new GUIText( GUIFonts.Large, _balance.ToString() );
                BankAmount.Colour = GUIColour.Yellow;
                Bank.Layout.Add( BankAmount, GUILocation.CentreRight );
            }
            Bank.Layout.End();

            // Placed at the right of the top frame, shifted left by 2% of its width and up by 12%
            // of its height.
            FrameTop.Layout.Add( Bank, GUILocation.CentreRight, new Vector2( 	-FrameTop.ASize.x*2f/100, 
                                                                            -FrameTop.ASize.y*12f/100 ) );
        }

        /// <summary>
        /// Order matters: the balance and stock are refreshed first, and the grid is rebuilt at the
        /// category level before any jump, so the category page is the one that PushPages keeps
        /// under an item page.
        /// </summary>
        public override void OnInboundBegin()
        {
            NewBankBalance( Money );
            StockTheShop();
            level = 0;
            ClearStackedPages();
            Reset( NumCategoriesInShop, style0 );
            Populate();
            targetLevel = 0;


            // based on the most recently selected item, prepare the stack of pages that will be navigated to, when required,
            // and set the target level

            int     tPage = 0;

            if( jumpToCategory )
            {
                {
                    // The cast of categoryToShow is a Category index, and CategoryInvMap turns it
                    // into a shop position. Nothing happens if that category has no goods, and the
                    // screen stays on the overview.
                    int i = (int)categoryToShow;
                    if (Goodies[i].Count > 0)
                    {
                        tPage = 0;
                        targetLevel = CategoryInvMap[i] + 1;
                    }
                }
            }

            else if( jumpToStackableItem )
            {
                {
                    int _id = (int)stackableItemToShow;
                    // Finds the first offer with the id; for a stackable that is the 1-unit offer,
                    // since the sort puts quantity 1 before 5.
                    int cat = GetCategory(_id, GoodyType.Stackable);
                    
                    if(cat >= 0)
                    {
                        for(int i=0; i<Goodies[cat].Count; i++)
                        {
                            if(Goodies[cat][i].id == _id)
                            {
                                // Page of the found offer in the item-level grid; for example,
                                // with six cells per page, index 7 gives page 1.
                                tPage = i / (nrows * ncols);
                                targetLevel = CategoryInvMap[cat] + 1;
                                break;
                            }
                        }
                    }
                }
            }
            else if( jumpToUnlockableItem )
            {
                {
                    int _id = (int)unlockableItemToShow;
                    int cat = GetCategory(_id, GoodyType.Unlockable);
                    
                    if(cat >= 0)
                    {
                        for(int i=0; i<Goodies[cat].Count; i++)
                        {
                            if(Goodies[cat][i].id == _id)
                            {
                                tPage = i / (nrows * ncols);
                                targetLevel = CategoryInvMap[cat] + 1;
                                break;
                            }
                        }
                    }
                }
            }

            // A jump was found: push the category overview, switch to the item level, rebuild it
            // and open the page that holds the item.
            if( level != targetLevel )
            {
                // if needed transit to the target page
                level = targetLevel;
                PushPages();
                Reset( Goodies[ CategoryMap[level-1] ].Count, style );
                Populate();
                SetPage( tPage );
            }

            if( giveBoughtItemToCub )
            {
                // Giving the bought item to the cub is only kept for a jump into Food or Drink;
                // any other entry drops the request.
                giveBoughtItemToCub = jumpToCategory && ((categoryToShow == Category.Food) || (categoryToShow == Category.Drink));
            }

            // Clears the jump requests so the next entry opens on the overview unless a new target
            // is set.
            jumpToCategory = jumpToStackableItem = jumpToUnlockableItem = false;

            // The back button icon is turned a quarter turn (pi/2) on item pages and left upright
            // on the overview.
            BackButton.IconImg.RotationAngle = (level == 0) ? 0 : ((float)Math.PI / 2.0f);

            base.OnInboundBegin();
        }

        /// <summary>
        /// Popping pages always returns to the category overview, so both levels go back to 0 and
        /// the pending give request is dropped.
        /// </summary>
        public override void OnPoppedPages( int _newStackDepth )
        {
            giveBoughtItemToCub = false;
            level = targetLevel = 0;
            base.OnPoppedPages( _newStackDepth );
        }

        /// <summary>
        /// On an item page, clears the New flag in GameState for each offer shown on that page. The
        /// local new_ flags are left set, so stars stay until the shop is restocked on the next
        /// entry.
        /// </summary>
        public override void OnNewlyDisplayedPage(int _page)
        {
            if (level > 0)
            {
                // Index of the first cell on the page; cells past NumItems on the last page are
                // skipped.
                int item = _page * NumRows * NumCols;
                for (int row = 0; row < NumRows; row++)
                {
                    for (int col = 0; col < NumCols; col++)
                    {
                        if (item < NumItems)
                        {
                            Goody g = ItemGoody(item);
                            if (g.new_)
                            {
                                GoodyType gType = g.type;
                                if (gType == GoodyType.Unlockable)
                                {
                                    // The lookup is guarded because the entry can be gone from
                                    // GameState, for example after an unlockable was bought and
                                    // removed from the shop.
                                    if (GameState.ShopUnlockableItems.ContainsKey((UnlockableItemID)g.id))
                                    {
                                        GameState.ShopUnlockableItems[(UnlockableItemID)g.id].New = false;
                                    }
                                }
                                else
                                {
                                    if (GameState.ShopStackableItems.ContainsKey((StackableItemID)g.id))
                                    {
                                        GameState.ShopStackableItems[(StackableItemID)g.id].New = false;
                                    }
                                }
                            }
                            item++;
                        }
                    }
                }
            }
            base.OnNewlyDisplayedPage( _page );
        }

        /// <summary>
        /// Performs the level change asked for by a category press: PushPages runs while still on
        /// the overview so that back returns to it, and then the grid is rebuilt for the chosen
        /// category.
        /// </summary>
        public override void Update(GUIUpdateContext _context)
        {
            if ( targetLevel != level )
            {
                // if needed transit to the target page
                {
                    PushPages();
                    level = targetLevel;
                    Reset( Goodies[ CategoryMap[level-1] ].Count, style );
                    Populate();
                }
            }
            base.Update(_context);
        }

        string ItemSymbol(int _itemIndex)
        {
            return ItemSymbol( _itemIndex, false );
        }

        /// <summary>
        /// Symbol used as a localisation key and as a texture suffix: the Category name on the
        /// overview, otherwise the item enum name. For a stackable offer of 5 with the multiplier
        /// asked for, "_x5" is appended, which gives a different image per pack size while both
        /// offers keep the same name.
        /// </summary>
        string ItemSymbol(int _itemIndex, bool _withMultiplier)
        {
            if (level == 0)
            {
                return ((Category)CategoryMap[_itemIndex]).ToString();
            }
            
            Goody   g = Goodies[ CategoryMap[level-1] ][ _itemIndex ];

            int _id = g.id;
            GoodyType type = g.type;
            if (type == GoodyType.Unlockable)
            {
                return ((UnlockableItemID)_id).ToString();
            }
            else
            {
                string extra = (_withMultiplier && g.quantity > 1) ? ("_x"+g.quantity.ToString()) : string.Empty;
                return ((StackableItemID)_id).ToString() + extra;
            }
        }

        /// <summary>
        /// Localised display name; it leaves out the multiplier, so the 1-unit and 5-unit offers
        /// show the same name.
        /// </summary>
        public string ItemName(int _itemIndex)
        {
            return GUI.Local( ItemSymbol(_itemIndex) );
        }

        /// <summary>
        /// Texture named "GUI_" plus the symbol with its multiplier; if that lookup throws, the
        /// GUI_Empty texture is used.
        /// </summary>
        public GUIImage ItemImage(int _itemIndex)
        {
            Texture2D img;
            string imgName = "GUI_"+ItemSymbol(_itemIndex,true);
            try
            {
                img = ResTexture2D.Get( imgName );
            }
            catch
            {
                img = ResTexture2D.Get( "GUI_Empty" );
            }
            return new GUIImage( img );
        }

        /// <summary>
        /// Unit price from the loaded tables; an id missing from the table of its type costs 999.
        /// </summary>
        private uint ItemPrice( int _item, GoodyType _type )
        {
            uint    price = 999;

            if ((_type == GoodyType.Unlockable) && UnlockablesPrices.ContainsKey((UnlockableItemID)_item))
            {
                price = UnlockablesPrices[(UnlockableItemID)_item];
            }
            else if (_type == GoodyType.Stackable && StackablesPrices.ContainsKey((StackableItemID)_item))
            {
                price = StackablesPrices[(StackableItemID)_item];
            }
            return price;
        }

        /// <summary>
        /// Only valid on an item page (level above 0), since it reads CategoryMap[level-1].
        /// </summary>
        private Goody ItemGoody( int _itemIndex )
        {
            return Goodies[ CategoryMap[level-1] ][ _itemIndex ];
        }

        /// <summary>
        /// Fills every cell on every page with an image and a name. On item pages it adds the price
        /// or a sold tick, greys out offers that cost more than the balance, and stars New offers;
        /// on the overview it stars categories that hold New goods. Items is indexed across all
        /// pages, so cell i of page p is p*rows*cols plus its position on the page.
        /// </summary>
        public void Populate()
        {
            int i;
            // initialise the page contents
            for( int pn=0; pn < NumPages; pn++ )
            {
                i = pn * NumRows * NumCols;

                Vector2 v = PageLayout.CellSize;

                for( uint r=0; r<NumRows; r++ )
                {
                    for( uint c=0; c<NumCols; c++ )
                    {
                        if (i < NumItems)
                        {
                            // Standard Layout: Image | Legend | Image

                            // Item image
                            GUIImage     image = ItemImage(i);
                            image.AWidth = GridStyle.ImageAWidth;
                            Items[i].Layout.Add( image, GUILocation.CentreLeft, GridStyle.ImageAOffset );

                            // Item text
                            GUIDialog    description = new GUIDialog();
                            description.MaxTextWidth = GridStyle.MaxTextWidth(v.x);
                            description.TextPadding = Vector2.zero;
                            description.Legend = new GUIText( GridStyle.Font, ItemName(i) );
                            Items[i].Layout.Add( description, GUILocation.CentreLeft, GridStyle.TextAOffset );

                            if (level > 0)
                            {
                                GUIContainer    container = new GUIContainer();
                                Goody   g = ItemGoody(i);
                                // Shown and compared price is the whole offer, unit price times
                                // quantity; for example, 40 per unit for 5 units shows 200.
                                uint    price = g.price * g.quantity;
                                bool    s = g.sold;
                                bool    n = g.new_;
                                // Price area fills the cell width left over after the image
                                // column.
                                container.ASize = (PageLayout.CellSize - new Vector2( GridStyle.ImageAWidth, 0 ));
                                container.CalcSize();
                                container.TextPadding = Vector2.zero;
                                // Sold offers show a green tick in place of a price, with
                                // yellow-green text on a grey background.
                                if (s)
                                {
                                    GUIImage img = new GUIImage(ResTexture2D.Get("GUI_icon_tick_green"));
                                    img.AHeight = v.y*0.3f;
                                    container.Layout.Add( img, GUILocation.BottomRight, new Vector2(-v.x*0.05f, -v.y*0.1f ) );
                                    description.Colour = GUIColour.YellowGreen;
                                    Items[i].Background.Colour = GUIColour.Grey;
                                    
                                }
                                else
                                {
                                    GUIText priceText = new GUIText( GUIFonts.Large, price.ToString() );
                                    priceText.Colour = GUIColour.Yellow;

                                    GUIContainer piece = new GUIContainer();
                                    piece.TextPadding = Vector2.zero;

                                    GUIImage img = new GUIImage( Coins );
                                    img.AHeight = PageLayout.CellSize.y*0.27f;

                                    piece.Layout.Begin();
                                    piece.Layout.Add( img, GUILocation.CentreLeft );
                                    piece.Layout.Add( priceText, GUILocation.CentreRight );
                                    piece.Layout.End();

                                    container.Layout.Add( piece, GUILocation.BottomRight, new Vector2(-v.x*0.05f, -v.y*0.1f ) );
                                }
                                Items[i].Layout.Add( container, GUILocation.CentreRight );
                                
                                // An offer is greyed when its full price is more than the current
                                // balance; the press still opens a popup explaining why it cannot
                                // be bought.
                                if( Money < price )
                                {
                                    Items[i].Colour = GUIColour.Grey;
                                }
                                else
                                {
                                    Items[i].Colour = GUIColour.White;
                                }

                                if (n == true)
                                {
                                    GUIImage img = new GUIImage(ResTexture2D.Get("GUI_icon_star"));
                                    // Star height is 40% of the cell height, capped at 64.
                                    float favail = Mathf.Min(v.y*0.4f, 64f);
                                    img.AHeight = favail;
                                    Items[i].Layout.Add(img, GUILocation.TopRight, new Vector2(0.1f*v.y, -favail*0.25f));
                                }
                            }
                            else
                            {
                                if (CategoryHasNewItems[CategoryMap[i]] == true)
                                {
                                    GUIImage img = new GUIImage(ResTexture2D.Get("GUI_icon_star"));
                                    float favail = Mathf.Min(v.y*0.4f, 64f);
                                    img.AHeight = favail;
                                    Items[i].Layout.Add(img, GUILocation.TopRight, new Vector2(0.1f*v.y, -favail*0.25f));
                                }
                            }
                            i++;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Every cell uses the same handler, which tells cells apart by their item index.
        /// </summary>
        public override GUIButton.ButtonEventHandler ItemEventHandler( int _itemIndex )
        {
            return GridButtonReleasedHandler;
        }


        /// <summary>
        /// On the overview it only sets targetLevel, and Update performs the switch on the next
        /// frame. On an item page it picks a popup message and shows the popup.
        /// </summary>
        public void GridButtonReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args )
        {
            PagingGridButton    b = (PagingGridButton)_sender;
            int     itemIndex = b.ItemIndex;

            if (level == 0)
            {
                targetLevel = itemIndex + 1;
            }
            else
            {
                Goody   goody = ItemGoody(itemIndex);
                // Refuses a stackable when the owned count plus the offer would reach 100; for
                // example, owning 95 and buying 5 is refused, while owning 94 and buying 5 is
                // allowed. The check applies only when the item already exists in
                // GameState.StackableItems.
                if (goody.type == GoodyType.Stackable
                &&  GameState.StackableItems.ContainsKey( (StackableItemID)goody.id )
                &&  ((GameState.StackableItems[ (StackableItemID)goody.id ].ItemCount + goody.quantity) >= 100))
                {
                    PreparePopup( itemIndex, GUI.Local("GUI_SHOP_MAX_STACKABLE"), false );
                }
                else
                {
                    // Only affordable, unsold offers get the confirming popup with Buy and Cancel.
                    // The Buy path in BuyGoody depends on this check having passed.
                    if (((goody.price * goody.quantity) <= Money) && (!goody.sold))
                    {
                        if (giveBoughtItemToCub && ((categoryToShow == Category.Food) || (categoryToShow == Category.Drink)))
                        {
                            PreparePopup( itemIndex, GUI.Local("GUI_SHOP_CONFIRM_BUY_AND_GIVE"), true );
                        }
                        else
                        {
                            PreparePopup( itemIndex, GUI.Local("GUI_SHOP_CONFIRM_BUY"), true );
                        }
                    }
                    else 
                    {
                        // Refusal popup with only OK; being sold takes priority over being too
                        // expensive in the message.
                        PreparePopup( itemIndex, goody.sold?GUI.Local("GUI_SHOP_ALREADY_SOLD"):GUI.Local("GUI_SHOP_TOO_EXPENSIVE"), false );
                    }
                }
                GUI.ScreenManager.ShowScreenAsPopup( GUI.PopupScreen );
            }
        }

        /// <summary>
        /// Completes the purchase of the offer at PopupItemIndex on the current item page. The
        /// caller must have already checked that the full price is covered, because Money is
        /// unsigned.
        /// </summary>
        private Goody BuyGoody()
        {
            int         itemIndex = PopupItemIndex;
            List<Goody> goodies = Goodies[ CategoryMap[level-1] ];
            Goody       goody = goodies[ itemIndex ];

            Money -= goody.price * goody.quantity;
            NewBankBalance( Money );

            // An unlockable is marked sold locally and removed from the shop in GameState, while a
            // stackable is added one unit at a time, quantity times.
            if (goody.type == GoodyType.Unlockable)
            {
                goody.sold = true;
                GameState.UnlockAndRemoveFromShop((UnlockableItemID)goody.id);
            }
            else
            {
                for( uint i=0; i<goody.quantity; i++ )
                {
                    GameState.AddItem((StackableItemID)goody.id);
                }
            }

            // Rebuilds the current page in place so the sold tick, the balance-based greying and
            // the page position are all up to date.
            int page = pageControl.Page;
            Reset( goodies.Count, style, false );
            SetPage( page );

            Populate();

            BackButton.IconImg.RotationAngle = (level == 0) ? 0 : ((float)Math.PI / 2.0f);

            return goody;
        }

        /// <summary>
        /// Reads every item element of GUI/Shop/Prices.xml, which has attributes type ("U" for
        /// unlockable, "S" for stackable), id (the enum name) and price. Other type values are
        /// ignored, and a bad price or an unknown id name makes uint.Parse or Enum.Parse throw.
        /// </summary>
        private void LoadItemPrices()
        {

            UnlockablesPrices = new Dictionary<UnlockableItemID, uint>();
            StackablesPrices = new Dictionary<StackableItemID, uint>();

            string path = String.Format("GUI/Shop/Prices.xml");
            using (XmlReader xr = XmlFileUtils.OpenFileAsXmlReader(path, false))
            {

                while (xr.Read())
                {
                    if (xr.IsStartElement() && (xr.Name == "item"))
                    {
                        var type  = xr["type"];
                        var id    = xr["id"];
                        var price = uint.Parse(xr["price"]);

                        if (type == "U")
                        {
                            var unlockable_id = (UnlockableItemID)Enum.Parse(typeof(UnlockableItemID), id);
                            // If an id appears more than once, the first price read is kept.
                            if (!UnlockablesPrices.ContainsKey(unlockable_id)) UnlockablesPrices.Add(unlockable_id, price);
                        }
                        else if (type == "S")
                        {
                            var stackable_id = (StackableItemID)Enum.Parse(typeof(StackableItemID), id);
                            if (!StackablesPrices.ContainsKey(stackable_id)) StackablesPrices.Add(stackable_id, price);
                        }
                    }
                }

            }
        }

        // Popup
        int PopupItemIndex = 0;
        /// <summary>
        /// Popup widgets are built once by InitPopup and refilled by PreparePopup for each press.
        /// </summary>
        GUIRectangle    PopupBounds;
        GUIContainer    PopupFrame;
        GUIContainer    PopupTop;
        GUIContainer    PopupMid;
        GUIContainer    PopupBot1;
        GUIContainer    PopupBot2;
        StandardButton  PopupOk;
        StandardButton  PopupBuy;
        StandardButton  PopupCancel;


        private void InitPopup()
        {
            // Popup box is 76% wide and 60% tall, with a 12% side margin and 20% top margin, which
            // centres it on screen.
            PopupBounds = new GUIRectangle( GUI.Bounds.Width * 0.12f, 
                                            GUI.Bounds.Height * 0.2f, 
                                            GUI.Bounds.Width * 0.76f, 
                                            GUI.Bounds.Height * 0.6f );

            PopupFrame = new GUIContainer( PopupBounds );

            Texture2D t = ResTexture2D.Get("GUI_ButtonBackground");
            // Frame image is stretched with a 16-pixel border kept unscaled on each side.
            GUIImageFramed frameImg = new GUIImageFramed( t, new GUIRectangle( 0, 0, t.GetWidth(), t.GetHeight() ), new GUIRectangle( 16f, 16f, t.GetWidth()-32, t.GetHeight()-32 ) );
            frameImg.RSize = new Vector2(1, 1);

            PopupFrame.Layout.Add( frameImg, GUILocation.Centre );

            // Vertical split of the popup: 30% item header, 45% message, 25% button row.
            PopupTop = new GUIContainer();
            PopupTop.RSize = new Vector2( 1, 0.3f );
            PopupFrame.Layout.Add( PopupTop, GUILocation.Top );

            PopupMid = new GUIContainer();
            PopupMid.RSize = new Vector2( 1, 0.45f );
            PopupFrame.Layout.Add( PopupMid, GUILocation.Centre );

            // Both button rows share the bottom slot; PreparePopup shows just one of them, OK
            // alone or Buy with Cancel.
            PopupBot1 = new GUIContainer();
            PopupBot1.RSize = new Vector2( 1, 0.25f );
            PopupFrame.Layout.Add( PopupBot1, GUILocation.Bottom );

            PopupOk = new StandardButton( new GUIImageFramed( ResTexture2D.Get( "GUI_BlueBox01" ), 16, 14 ), new GUIImageFramed( ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14 ) );
            PopupOk.Legend = new GUIText( GUIFonts.Large, GUI.Local("GUI_OK") );
            PopupOk.ButtonReleased += PopupOkOrCancelReleasedHandler;
            PopupBot1.Layout.Add( PopupOk, GUILocation.Centre );

            PopupBot2 = new GUIContainer();
            PopupBot2.RSize = new Vector2( 0.9f, 0.25f );
            PopupFrame.Layout.Add( PopupBot2, GUILocation.Bottom );

            PopupBuy = new StandardButton( new GUIImageFramed( ResTexture2D.Get( "GUI_BlueBox01" ), 16, 14 ), new GUIImageFramed( ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14 ) );
            PopupBuy.Legend = new GUIText( GUIFonts.Large, GUI.Local("GUI_BUY") );
            PopupBuy.ReleasedSound = GUISounds.ShopBuy;
            PopupBuy.ButtonReleased += PopupBuyReleasedHandler;
            PopupBot2.Layout.Add( PopupBuy, GUILocation.CentreRight );

            PopupCancel = new StandardButton( new GUIImageFramed( ResTexture2D.Get( "GUI_BlueBox01" ), 16, 14 ) , new GUIImageFramed( ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14 ) );
            PopupCancel.Legend = new GUIText( GUIFonts.Large, GUI.Local("GUI_CANCEL") );
            PopupCancel.ButtonReleased += PopupOkOrCancelReleasedHandler;
            PopupBot2.Layout.Add( PopupCancel, GUILocation.CentreLeft );
        }

        /// <summary>
        /// Remembers the item index for BuyGoody, rebuilds the header (image, name, and price
        /// unless sold) and the message, and toggles which button row is visible and interactive.
        /// The back key is mapped to Cancel or OK so it never triggers Buy. It then places the
        /// frame on the shared popup screen.
        /// </summary>
        private void PreparePopup( int _itemIndex, string _message, bool _confirming )
        {
            PopupItemIndex = _itemIndex;

            PopupTop.Clear();
            PopupTop.TextPadding = Vector2.zero;

            GUIImage img = ItemImage(_itemIndex);
            img.AWidth = PopupTop.Size.y * 1.2f;
            PopupTop.Layout.Add( img, GUILocation.CentreLeft, new Vector2(-PopupTop.Size.y * 0.2f, 0) );
            
            GUIDialog description = new GUIDialog();
            description.MaxTextWidth = PopupTop.Size.x * 0.55f;
            description.TextPadding = Vector2.zero;
            description.Legend = new GUIText( GUIFonts.Medium, ItemName(_itemIndex) );
            PopupTop.Layout.Add( description, GUILocation.CentreLeft, new Vector2(PopupTop.Size.y * 1.05f, 0) );

            // display the price
            Goody   g = ItemGoody(_itemIndex);
            if (!g.sold)
            {
                uint    price = g.price * g.quantity;
                GUIText priceText = new GUIText( GUIFonts.Large, price.ToString() );
                priceText.Colour = GUIColour.Yellow;

                GUIContainer piece = new GUIContainer();
                piece.TextPadding = Vector2.zero;

                GUIImage img2 = new GUIImage( Coins );
                img2.AHeight = PopupTop.Size.y * 0.3f;

                piece.Layout.Begin();
                piece.Layout.Add( img2, GUILocation.CentreLeft );
                piece.Layout.Add( priceText, GUILocation.CentreRight );
                piece.Layout.End();

                PopupTop.Layout.Add( piece, GUILocation.CentreRight, new Vector2(-PopupTop.Size.x*0.03f, 0) );
            }

            PopupMid.Clear();

            GUIDialog description2 = new GUIDialog();
            description2.MaxTextWidth = PopupBounds.Width * 0.9f;
            description2.TextPadding = Vector2.zero;
            description2.Legend = new GUIText( GUIFonts.Medium, _message );
            PopupMid.Layout.Add( description2, GUILocation.Centre );

            PopupBot1.Visible = !_confirming;
            PopupOk.Interactive = !_confirming;

            PopupBot2.Visible = _confirming;
            PopupBuy.Interactive = _confirming;
            PopupCancel.Interactive = _confirming;

            GUI.DeclarePopupBackButton( ( _confirming ? PopupCancel : PopupOk ) );

            GUI.PopupScreen.Root.Layout.Add( PopupFrame, GUILocation.Centre );
        }

        /// <summary>
        /// Closing without buying also cancels any pending give-to-cub request.
        /// </summary>
        public void PopupOkOrCancelReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args )
        {
            giveBoughtItemToCub = false;
            ScreenManager.UnshowScreen();
        }

        /// <summary>
        /// After a purchase, a stackable bought with the give request goes through the loading
        /// screen: one unit is used, the matching action is applied and the MainInteraction level
        /// is loaded, with HomeScreen given to the loading screen. Any other purchase just closes
        /// the popup.
        /// </summary>
        public void PopupBuyReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args )
        {
            Goody   goody = BuyGoody();
            if (giveBoughtItemToCub && (goody.type == GoodyType.Stackable))
            {
                GUI.LoadingScreen.Go( (UserAction)(() => 
                                        {
                                            GameState.StackableItems[ (StackableItemID)goody.id ].UseOneAndTouch();
    					                    GameController.ApplyAction( ((StackableItemID)goody.id).ToString() );
    					                    LevelLoader.LoadLevel("MainInteraction");
    				                    }),
                                    GUI.HomeScreen, true );
            }
            else
            {
                ScreenManager.UnshowScreen();
            }
            giveBoughtItemToCub = false;
        }

        /// <summary>
        /// Tells the two kinds of offer apart: unlockables are bought once and marked sold,
        /// stackables add units to a count.
        /// </summary>
        private enum GoodyType
        {
            Unlockable,
            Stackable,
        }
    }
}
