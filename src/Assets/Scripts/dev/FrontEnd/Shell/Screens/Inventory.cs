/*
 * Shows the player's unlocked and stackable items as a paged grid with one level of categories
 * under a root page, and routes item presses to equipment changes, mini-games or other screens.
 * Each time the screen comes in, OnInboundBegin empties and refills every category from GameState,
 * builds the root grid and then lets CheckCategory jump to a requested category or item. Later
 * category changes only set DesiredCategory, which CheckCategory applies on the next Update. A
 * press records the button in LoadingActionButton and CurrentCategory decides what LoadingAction
 * does once the loading screen runs it.
 */
using System;
using System.Collections.Generic;
using Rendering;
using GUIEngine;
using UnityEngine;
using GameCodeShared;

namespace FrontEnd
{
	public class Inventory : PagingGridScreen
	{
		/// <summary>
		/// Values double as indices into Categories, so Root must stay 0 and Max must stay last, as
		/// it gives the array size.
		/// </summary>
		public enum CategoryName
		{
			Root = 0,
			Balls,
			LargeBalls,
			Discs,
			Skipping,
			Collars,
			Pendants,
			CareItems,
			Environments,
			Food,
			Drink,
			Max
		}
		/// <summary>
		/// One grid entry: Name is the key for localised text, the texture name and string checks
		/// in the handlers, while ID is the value given to the grid button.
		/// </summary>
		public class InventoryItem
		{
			/// <summary>
			/// Leaves showNew false; only root entries read showNew, while other categories work
			/// out the star from play counts.
			/// </summary>
			public InventoryItem(string _name, int _id)
			{
				Name = _name;
				ID = _id;
			}
			public InventoryItem(string _name, int _id, bool _showNew)
			{
				Name = _name;
				ID = _id;
				showNew = _showNew;
			}
			public string Name;
			public int ID;
			public bool showNew;
		}

		/// <summary>
		/// Holds one category's items plus its page shape; each page holds Rows times Columns
		/// items, 6 by default.
		/// </summary>
		public class InventoryCategory
		{
			public string Name;
			public int index;
			public bool hidden;
			/// <summary>
			/// Set while filling when a non-root item has a play count of zero; it drives the star
			/// on the root button for that category.
			/// </summary>
			public bool hasNewItems;
			public List<InventoryItem> Items = new List<InventoryItem>();
			public int Rows = 3;
			public int Columns = 2;
		}

		private const int MaxCategories = (int)Inventory.CategoryName.Max;

		private GUIText TitleText;

		public InventoryCategory[] Categories = new InventoryCategory[MaxCategories];
		private string LoadingTargetScreenName;
		private GUIButton LoadingActionButton;

		private UnlockableItemID m_toShow;
		private int m_jumpToPage;
		private bool m_jumpToItem;
		private bool m_jumpToCategory;
		private int CurrentCategory;
		private int DesiredCategory;

		/// <summary>
		/// Must be set before the screen comes in, since GetInventory reads m_toShow and
		/// m_jumpToItem while filling.
		/// </summary>
		public UnlockableItemID ItemToShow { set { m_toShow = value; m_jumpToItem = true; } }
		/// <summary>
		/// Like ItemToShow, takes effect on the next entry through OnInboundBegin; OnOutboundEnd
		/// clears the request.
		/// </summary>
		public CategoryName CategoryToShow { set { DesiredCategory = (int)value; m_jumpToCategory = true; } }

		public Inventory(string _name)
			: base(_name)
		{	
		}

		public override void Init()
		{
			base.Init();
			TitleText = new GUIText(GUIFonts.VeryLarge, GUI.Local("GUI_INVENTORY_TITLE"));
			FrameTop.LayerBias = GUILayer.Text;
			FrameTop.Layout.Add(TitleText, GUILocation.Top);

			BackButton = new PagingBackButton(this);

			FrameTop.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset*GUI.Bounds.Width, 0));

			// Builds one category per enum value below Max, with the enum name as its Name and its
			// value as its index.
			for (int i = 0; i < MaxCategories; i++)
			{
				Categories[i] = new InventoryCategory();
				Categories[i].Name = Enum.GetName(typeof(CategoryName), i);
				Categories[i].index = i;
			}

			// Root gets 2 rows instead of 3, so 4 entries per page; Environments is hidden so it
			// never gets a root button.
			Categories[(int)CategoryName.Root].Rows = 2;
			Categories[(int)CategoryName.Environments].hidden = true;
		}

		/// <summary>
		/// Maps a stackable ID to Food (up to 1006) or Drink (1007 to 2002); anything higher falls
		/// back to Root.
		/// </summary>
		InventoryCategory GetStackableCategory(int _itemID)
		{
			if (_itemID <= 1006)
			{
				return Categories[(int)CategoryName.Food];
			}
			if (_itemID <= 2002)
			{
				return Categories[(int)CategoryName.Drink];
			}

			return Categories[(int)CategoryName.Root];
		}

		/// <summary>
		/// Checks ascending upper bounds, so the first one the ID fits wins: 2034 goes to Balls,
		/// 2035 to LargeBalls, and IDs under 2001 or above 9026 go to Root.
		/// </summary>
		InventoryCategory GetCategory(int _itemID)
		{
			if (_itemID < 2001)
			{
				return Categories[(int)CategoryName.Root];
			}
			if (_itemID <= 2034)
			{
				return Categories[(int)CategoryName.Balls];
			}
			if (_itemID <= 3011)
			{
				return Categories[(int)CategoryName.LargeBalls];
			}
			if (_itemID <= 4022)
			{
				return Categories[(int)CategoryName.Discs];
			}
			if (_itemID <= 5004)
			{
				return Categories[(int)CategoryName.Skipping];
			}
			if (_itemID <= 6052)
			{
				return Categories[(int)CategoryName.Collars];
			}
			if (_itemID <= 7034)
			{
				return Categories[(int)CategoryName.Pendants];
			}
			if (_itemID <= 8023)
			{
				return Categories[(int)CategoryName.CareItems];
			}
			if (_itemID <= 9026)
			{
				return Categories[(int)CategoryName.Environments];
			}
			return Categories[(int)CategoryName.Root];
		}

		/// <summary>
		/// Walks enum values from Environment_Beach up to 9026 by incrementing the enum, and
		/// returns true if any of them is unlocked with a play count of zero.
		/// </summary>
		bool MapHasNewPlaces()
		{
			bool res = false;
			for (UnlockableItemID _id = UnlockableItemID.Environment_Beach; (int)_id <= 9026; _id++)
			{
				if( GameState.UnlockedItems.ContainsKey(_id) && (GameState.UnlockedItems[_id].PlayCount == 0) )
				{
					res = true;
				}
			}
			return res;
		}

		/// <summary>
		/// Order matters here: special root entries come first, then unlocked and stackable items,
		/// then the food and drink flags, and the category buttons are added last so their new
		/// flags are already set.
		/// </summary>
		private void GetInventory()
		{
			//Add special buttons to root
			Categories[(int)CategoryName.Root].Items.Add(new InventoryItem("Shop", 101, GUI.ShopScreen.HasNewItems()));
			// Root IDs 101 and 103 are matched by ScreenSwitch, which opens the Shop for 101 and
			// the Map for any other ID.
			Categories[(int)CategoryName.Root].Items.Add(new InventoryItem("Map", 103, MapHasNewPlaces()));

			// The Camera is added here and skipped in the loop below, so it appears once, with ID
			// 1005, which LevelSwitch maps to PhotoCat.
			if (GameState.UnlockedItems.ContainsKey(UnlockableItemID.Camera))
			{
				Categories[(int)CategoryName.Root].Items.Add(new InventoryItem(Enum.GetName(typeof(UnlockableItemID), UnlockableItemID.Camera), 1005));
			}
			foreach (UnlockableItemID itemID in GameState.UnlockedItems.Keys)
			{
				if (itemID != UnlockableItemID.Camera)
				{
					string itemName = Enum.GetName(typeof(UnlockableItemID), itemID);
					InventoryCategory category = GetCategory((int)itemID);
					if (category != null)
					{
						category.Items.Add(new InventoryItem(itemName, (int)itemID));

						// Root items never set hasNewItems; root stars come from showNew alone.
						if (category != Categories[(int)CategoryName.Root] && GameState.UnlockedItems[itemID].PlayCount == 0)
						{
							// Check if any item is 'new'
							category.hasNewItems |= true;
						}
						if (m_jumpToItem)
						{
							if (itemID == m_toShow)
							{
								// Count minus one is this item's index, so an item added seventh
								// in a 3 by 2 category gives (7 - 1) / 6 = page 1, the second
								// page.
								m_jumpToPage = (category.Items.Count - 1) / (category.Rows * category.Columns);

								// Override root if needed
								DesiredCategory = category.index;
							}
						}

					}
				}
			}

			// Only stackables with a count above zero are listed, so a used-up item disappears on
			// the next entry.
			foreach (StackableItemID itemID in GameState.StackableItems.Keys)
			{
				if(GameState.StackableItems[itemID].ItemCount > 0)
				{
					string itemName = Enum.GetName(typeof(StackableItemID), itemID);
					InventoryCategory category = GetStackableCategory((int)itemID);
					category.Items.Add(new InventoryItem(itemName, (int)itemID));
					
					if(GameState.StackableItems[itemID].History.PlayCount == 0)
					{
						category.hasNewItems = true;
					}
					
				}
			}
			
			// Flag the food and drink entries in root when those categories have new items.
			for (int i = 0; i < Categories[(int)CategoryName.Root].Items.Count; i++)
			{
				if (Categories[(int)CategoryName.Root].Items[i].ID == 1003)
				{
					Categories[(int)CategoryName.Root].Items[i].showNew = Categories[(int)CategoryName.Food].hasNewItems;
				}
				else if (Categories[(int)CategoryName.Root].Items[i].ID == 1004)
				{
					Categories[(int)CategoryName.Root].Items[i].showNew = Categories[(int)CategoryName.Drink].hasNewItems;
				}
			}
			
			
			//Add categories to root
			for (int i = 1; i < (int)CategoryName.Food; i++)
			{
				if(!Categories[i].hidden)
				{
					if(Categories[i].Items.Count > 0)
					{
						// The button ID is the category index, such as 5 for Collars, which
						// CategorySwitch stores as DesiredCategory.
						Categories[(int)CategoryName.Root].Items.Add(new InventoryItem(Enum.GetName(typeof(CategoryName), i), i, Categories[i].hasNewItems));
					}
				}
			}
		}

		/// <summary>
		/// Needed before every refill in OnInboundBegin; otherwise each entry would add every item
		/// a second time.
		/// </summary>
		private void ClearInventory()
		{
			for (int i = 0; i < MaxCategories; i++)
			{
				Categories[i].Items.Clear();
				Categories[i].hasNewItems = false;
			}
		}

		/// <summary>
		/// GetInventory must run before the root fallback below, since it may set DesiredCategory
		/// to a jumped-to item's category. The root grid is always built first and CheckCategory
		/// then moves to any requested category, which pushes the root pages.
		/// </summary>
		public override void OnInboundBegin()
		{
			ClearInventory();
			ClearStackedPages();
			GetInventory();

			CurrentCategory = (int)CategoryName.Root;
			if ( !m_jumpToCategory && !m_jumpToItem )
			{
				DesiredCategory = (int)CategoryName.Root;
			}
			Reset(Categories[CurrentCategory].Items.Count, Categories[CurrentCategory].Rows, Categories[CurrentCategory].Columns);
			Populate();
			CheckCategory();
			base.OnInboundBegin();
		}

		/// <summary>
		/// Clears the jump requests so the next entry opens at the root unless new ones are set.
		/// </summary>
		public override void OnOutboundEnd()
		{
			DesiredCategory = 0;
			m_jumpToCategory = false;
			m_jumpToItem = false;
			base.OnOutboundEnd();
		}

		#region Grid Callbacks

		/// <summary>
		/// Grid callbacks read from the current category, so they are only valid while
		/// CurrentCategory matches the grid last passed to Reset.
		/// </summary>
		public string ItemLegend(int _itemIndex)
		{
			return GUI.Local(Categories[CurrentCategory].Items[_itemIndex].Name);
		}

		public int ItemID(int _itemIndex)
		{
			return Categories[CurrentCategory].Items[_itemIndex].ID;
		}

		public string ItemName(int _itemIndex)
		{
			return GUI.Local(Categories[CurrentCategory].Items[_itemIndex].Name);
		}

		/// <summary>
		/// If ResTexture2D.Get throws for the "GUI_" plus name texture, the GUI_Empty texture is
		/// used.
		/// </summary>
		public GUIImage ItemImage(int _itemIndex)
		{
			Texture2D texture;
			try
			{
				texture = ResTexture2D.Get("GUI_" + Categories[CurrentCategory].Items[_itemIndex].Name);
			}
			catch
			{
				texture = ResTexture2D.Get("GUI_Empty");
			}
			return new GUIImage(texture);
		}

		#endregion

		/// <summary>
		/// CheckCategory runs every frame, so a category chosen by a handler is applied on the next
		/// Update.
		/// </summary>
		public override void Update(GUIEngine.GUIUpdateContext _context)
		{
			CheckCategory();
			base.Update(_context);
		}
		
		/// <summary>
		/// Does nothing while the two indices match. Going back to root only updates
		/// CurrentCategory and does not rebuild the grid here. Going into a category rebuilds the
		/// grid for it, pushing the root pages first.
		/// </summary>
		void CheckCategory()
		{
			if (DesiredCategory != CurrentCategory)
			{
				//If we're going back to root then we do the normal slide in
				if( DesiredCategory == (int)CategoryName.Root )
				{
					CurrentCategory = DesiredCategory;
				}
				else
				{
					bool _requireAnim = false;
					if( CurrentCategory == (int)CategoryName.Root )
					{
						PushPages();				
						// The new grid is only animated when the screen is already Shown; during
						// OnInboundBegin it is not.
						_requireAnim = State == GUIEffectState.Shown;
					}
					CurrentCategory = DesiredCategory;
					Reset(Categories[CurrentCategory].Items.Count, Categories[CurrentCategory].Rows, Categories[CurrentCategory].Columns,_requireAnim);
					Populate();
					if (m_jumpToItem)
					{
						// Moves to the page worked out in GetInventory, then clears the flag so
						// later category changes start on the first page.
						SetPage(m_jumpToPage);
						m_jumpToItem = false;
					}
					((PagingBackButton)BackButton).IconImg.RotationAngle = 0.5f*Mathf.PI;
				}
			}
		}

		/// <summary>
		/// Both indices are set to Root together so CheckCategory sees no change and does not
		/// rebuild the grid.
		/// </summary>
		public override void OnPoppedPages(int _newStackDepth)
		{
			CurrentCategory = DesiredCategory = 0;
			base.OnPoppedPages(_newStackDepth);
		}
		
		bool StackableCategory()
		{
			return CurrentCategory == (int)CategoryName.Food || CurrentCategory == (int)CategoryName.Drink;
		}

		/// <summary>
		/// Reads the dictionary that fits the current category; for an ID missing from it the
		/// indexer would throw, so it is only called for non-root entries, which all come from
		/// those dictionaries.
		/// </summary>
		bool NewItem(int _itemId)
		{
			return StackableCategory() ? GameState.StackableItems[(StackableItemID)_itemId].History.PlayCount == 0 
				: GameState.UnlockedItems[(UnlockableItemID)_itemId].PlayCount == 0;
		}

		/// <summary>
		/// Fills the buttons from Reset in order across pages; page p starts at item p * NumRows *
		/// NumCols, so with 3 rows and 2 columns page 1 starts at item 6. Cells past NumItems are
		/// left empty.
		/// </summary>
		public void Populate()
		{
			for (int p = 0; p < NumPages; p++)
			{
				int i = p * NumRows * NumCols;
				Vector2 gridCellSize = PageLayout.CellSize;
				for (int row = 0; row < NumRows; row++)
				{
					for (int col = 0; col < NumCols; col++)
					{
						if (i < NumItems)
						{
							GUIImage img = ItemImage(i);
							img.AWidth = GridStyle.ImageAWidth;
							Items[i].Layout.Add(img, GUILocation.CentreLeft, GridStyle.ImageAOffset);
							GUIDialog text = new GUIDialog();
							text.MaxTextWidth = GridStyle.MaxTextWidth(gridCellSize.x);
							text.TextPadding = Vector2.zero;
							text.Legend = new GUIText(GridStyle.Font, ItemLegend(i));

							Items[i].Layout.Add(text, GUILocation.CentreLeft, GridStyle.TextAOffset);

							PagingGridButton btn = Items[i];
							btn.ID = ItemID(i);
							btn.Name = Categories[CurrentCategory].Items[i].Name;

							bool isNewCategory = false;

							if (CurrentCategory == (int)CategoryName.Root)
							{
								isNewCategory = Categories[(int)CategoryName.Root].Items[i].showNew;
							}
							else
							{
								isNewCategory = NewItem(btn.ID);
							}

							if( isNewCategory )
							{
								GUIImage image = new GUIImage(ResTexture2D.Get("GUI_icon_star"));
								// The star is 40% of the cell height capped at 64: a 100 high cell
								// gives 40, a 200 high cell gives 64.
								float imgSize = Mathf.Min( gridCellSize.y * 0.4f, 64.0f);
								image.AHeight = imgSize;
								btn.Layout.Add(image, GUILocation.TopRight, new Vector2(gridCellSize.y * 0.1f, imgSize * -0.25f));
							}

							// Only Food and Drink show an "x" count, taken from the live item
							// count.
							if(StackableCategory())
							{
								if(GameState.StackableItems.ContainsKey((StackableItemID)(btn.ID)))
								{

									uint itemcount = GameState.StackableItems[(StackableItemID)(btn.ID)].ItemCount;
									if(itemcount > 0 )
									{

										GUIText item_text = new GUIText(GUIFonts.Large, "x" + itemcount);
										item_text.Colour = GUIColour.YellowGreen;
										btn.Layout.Add(item_text, GUILocation.BottomRight, new Vector2(gridCellSize.x * -0.05f, gridCellSize.y * -0.02f));
									}

								}

							}


							if (btn.ID == -1)
							{
								//Can't do anything with this
								btn.Deactivate();
							}
							i++;
						}
					}
				}
			}
			
			
			// With no pages, Food and Drink show an empty message and a popup offering the shop;
			// other empty categories show nothing.
			if(NumPages == 0)
			{
				if(CurrentCategory == (int)CategoryName.Food  || CurrentCategory == (int)CategoryName.Drink)
				{
						GUIDialog textbox = new GUIDialog();
						textbox.MaxTextWidth = GUI.Bounds.Width * 0.5f;
						textbox.TextPadding = new UnityEngine.Vector2(48,32);
						textbox.Legend = new GUIText(GUIFonts.Large, GUI.Local("GUI_Inventory_Empty"));
						textbox.Background = new GUIImageFramed(GUI.ButtonBackground);
						FrameBottom.Layout.Add(textbox, GUILocation.Centre);
						GUI.ShowPopup(BuildEmptyCategoryPopupInfo());
				}
			}
			
		}

		/// <summary>
		/// Both overrides share one selector and drop the output they do not need, so the handler
		/// and flag always agree.
		/// </summary>
		public override GUIButton.ButtonEventHandler ItemEventHandler(int _itemIndex) { GUIButton.ButtonEventHandler _res; bool _dummy; ItemHandlerAndMushroomFlag(_itemIndex, out _res, out _dummy); return _res; }
		public override bool ItemRunMushroomChainOnRelease(int _itemIndex) { GUIButton.ButtonEventHandler _dummy; bool _mush; ItemHandlerAndMushroomFlag(_itemIndex, out _dummy, out _mush); return _mush; }
		/// <summary>
		/// Root entries are matched by name: the listed test and camera names go to LevelSwitch,
		/// Shop and Map to ScreenSwitch, and all others to CategorySwitch with the flag off. Every
		/// other category sets the flag on, except Pendants, which sets it only when a collar is
		/// worn.
		/// </summary>
		private void ItemHandlerAndMushroomFlag(int _itemIndex, out GUIButton.ButtonEventHandler _handler, out bool _mushrooms)
		{
			switch((CategoryName)(CurrentCategory))
			{
			case CategoryName.Root:
				if (Categories[CurrentCategory].Items[_itemIndex].Name == "Trick_Whistle" || Categories[CurrentCategory].Items[_itemIndex].Name == "Stopwatch"
				    || Categories[CurrentCategory].Items[_itemIndex].Name == "Animation Test" || Categories[CurrentCategory].Items[_itemIndex].Name == "Camera" || Categories[CurrentCategory].Items[_itemIndex].Name == "Item Carrying Test")
				{	
					_mushrooms = true;
					_handler = LevelSwitch;
				}
				else if (Categories[(int)CategoryName.Root].Items[_itemIndex].Name == "Shop"  || Categories[(int)CategoryName.Root].Items[_itemIndex].Name == "Map") 
				{
					_mushrooms = true;
					_handler = ScreenSwitch;
				}
				else
				{
					_mushrooms = false;
					_handler = CategorySwitch;
				}
				break;
			case CategoryName.Food:
			case CategoryName.Drink:
				_mushrooms = true;
				_handler = ReturnToInteractionStackable;
				break;
			case CategoryName.CareItems:
				_mushrooms = true;
				_handler = ReturnToInteractionCareItem;
				break;
			case CategoryName.Pendants:
				_mushrooms = GameState.Cat.Collar != UnlockableItemID.Collar_None;				
				_handler = ReturnToInteractionPendant;
				break;
			case CategoryName.Collars:
				_mushrooms = true;
				_handler = ReturnToInteractionCollar;
				break;
			case CategoryName.Balls:
			case CategoryName.LargeBalls:
			case CategoryName.Discs:
			case CategoryName.Skipping:
			case CategoryName.Environments:
				_mushrooms = true;
				_handler = LevelSwitch;
				break;
			default:
				_mushrooms = true;
				_handler = LevelSwitch;
				break;
			}
		}

		/// <summary>
		/// Loads Home and runs LoadingAction only if the pressed ID is still a key in
		/// StackableItems; otherwise it just leaves the screen.
		/// </summary>
		public void ReturnToInteractionStackable(object _sender, GUIButton.ButtonEventArgs _args)
		{
			LoadingActionButton = (GUIButton)_sender;
			if (GameState.StackableItems.ContainsKey((StackableItemID)(LoadingActionButton.ID)))
			{
				LoadingTargetScreenName = "Home";
				GUI.LoadingScreen.Go(new Loading.UserAction(LoadingAction), LoadingTargetScreenName, true);
			}
			else
			{
				ScreenManager.UnshowScreen();
			}
		}

		public void ReturnToInteractionCareItem(object _sender, GUIButton.ButtonEventArgs _args)
		{
			LoadingActionButton = (GUIButton)_sender;
			LoadingTargetScreenName = "Home";
			GUI.LoadingScreen.Go(new Loading.UserAction(LoadingAction), LoadingTargetScreenName, true);
		}

		public void OKButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
		{
			GUI.ScreenManager.UnshowScreen();
		}

		/// <summary>
		/// Text differs for Food and Drink. The cross button leaves the screen; the tick button
		/// opens the shop for the current category.
		/// </summary>
		GUIContainer BuildEmptyCategoryPopupInfo()
		{
			GUIContainer baseContainer = new GUIContainer();
			GUIDialog text = new GUIDialog();
			text.MaxTextWidth = bottomBounds.Width * 0.6f;
			text.Legend = new GUIText(GUIFonts.Medium, (CurrentCategory == (int)Inventory.CategoryName.Food ? GUI.Local("GUI_Inventory_NoFoodItems") : GUI.Local("GUI_Inventory_NoDrinkItems")));
			text.Legend.Colour = GUIColour.YellowGreen;

			StandardButton btnBack = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_Cross")));
			
			btnBack.ButtonReleased += delegate(object _s, GUIButton.ButtonEventArgs _args) { ScreenManager.UnshowScreen(); };
			
			GUI.DeclarePopupBackButton(btnBack);

			StandardButton btnShop = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_icon_tick")));
			
			btnShop.ButtonReleased += delegate(object _s, GUIButton.ButtonEventArgs _args)
			{
				GUI.ShowShopForCub((CategoryName)CurrentCategory);
			};
			
			//Set up the overall layout
			baseContainer.Layout.ABorder = new Vector2(bottomBounds.Width * 0.075f, bottomBounds.Height * 0.1f);
			
			//Then the different sections
			baseContainer.Layout.Begin();
			baseContainer.Layout.Add(text, GUILocation.Top);
			baseContainer.Layout.Add(btnShop, GUILocation.BottomRight);
			baseContainer.Layout.Add(btnBack, GUILocation.BottomLeft);
			baseContainer.Layout.End();
			
			baseContainer.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12, 16);
			
			return baseContainer;
		}

		/// <summary>
		/// Shown by ReturnToInteractionPendant; its single tick button calls
		/// OKButton_ButtonReleased, which leaves the screen.
		/// </summary>
		GUIContainer BuildPopupInfo()
		{
			GUIContainer baseContainer = new GUIContainer();
			
			GUIDialog text = new GUIDialog();
			text.MaxTextWidth = bottomBounds.Width * 0.6f;
			text.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_Pendant_Selected_Without_Collar"));
			text.Legend.Colour = GUIColour.YellowGreen;
			StandardButton btn = new StandardButton(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_icon_tick")));
			btn.ButtonReleased += OKButton_ButtonReleased;
			
			GUI.DeclarePopupBackButton(btn);
			
			//Set up the overall layout
			baseContainer.Layout.ABorder = new Vector2(bottomBounds.Width * 0.075f, bottomBounds.Height * 0.1f);
			
			//Then the different sections
			baseContainer.Layout.Begin();
			baseContainer.Layout.Add(text, GUILocation.Top);
			baseContainer.Layout.Add(btn, GUILocation.Bottom);
			baseContainer.Layout.End();
			
			baseContainer.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12, 16);
			
			return baseContainer;
		}

		/// <summary>
		/// An ID of 6001 while a pendant is worn first sets the pendant to Pendant_None; then the
		/// normal level switch runs.
		/// </summary>
		public void ReturnToInteractionCollar(object _sender, GUIButton.ButtonEventArgs _args)
		{	
			if( ((GUIButton)_sender).ID == 6001 && GameState.Cat.Pendant != UnlockableItemID.Pendant_None )
			{
				GameController.ChangePendant(UnlockableItemID.Pendant_None);
			}
			LevelSwitch(_sender, _args);
		}

		/// <summary>
		/// Any ID but 7001 with no collar shows a warning popup instead of loading; otherwise the
		/// pendant goes through LevelSwitch.
		/// </summary>
		public void ReturnToInteractionPendant(object _sender, GUIButton.ButtonEventArgs _args)
		{
			//if we're equipping a pendant and we don't have a collar then Warning!
			if(((GUIButton)_sender).ID != 7001 && GameState.Cat.Collar == UnlockableItemID.Collar_None)
			{
				GUIContainer baseContainer = BuildPopupInfo();
				
				GUI.PopupScreen.Root.Layout.Add(baseContainer, GUILocation.Centre);			
				GUI.ScreenManager.ShowScreenAsPopup(GUI.PopupScreen);
			}
			else
			{
				LevelSwitch(_sender, _args);
			}
		}

		public void ReturnToInteraction(object _sender, GUIButton.ButtonEventArgs _args)
		{
			LoadingActionButton = (GUIButton)_sender;
			ScreenManager.UnshowScreen();
		}

		/// <summary>
		/// Only sets DesiredCategory; CheckCategory applies it next Update. In trial mode the
		/// CareItems, Pendants and Collars buttons open the upsell screen instead.
		/// </summary>
		public void CategorySwitch(object _sender, GUIButton.ButtonEventArgs _args)
		{
			GUIButton _btn = (GUIButton)_sender;
			if(_btn.ID == 1003)
			{
				DesiredCategory = (int)CategoryName.Food;
			}
			else if(_btn.ID == 1004)
			{
				DesiredCategory = (int)CategoryName.Drink;
			}
			else if(GameController.IsTrialMode &&
			        (_btn.ID == (int)CategoryName.CareItems || _btn.ID == (int)CategoryName.Pendants || _btn.ID == (int)CategoryName.Collars))
			{
				ScreenManager.ShowScreen(GUI.UpsellScreen);
			}
			else
			{
				DesiredCategory = _btn.ID;
			}
		}

		public void ScreenSwitch(object _sender, GUIButton.ButtonEventArgs _args)
		{
			GUIButton _btn = (GUIButton)_sender;
			switch ((int)_btn.ID)
			{
			case 101:
				ScreenManager.ShowScreen(GUI.ShopScreen);
				break;
			default:
				ScreenManager.ShowScreen(GUI.MapScreen);
				break;
			}
		}

		/// <summary>
		/// Picks the target screen name: the two test names go to MiniGame, root ID 1005 to
		/// PhotoCat, and Collars, Pendants or Environments to Home. Other unlocked IDs go to
		/// MiniGame and the rest to Home. PhotoCat alone passes false as the last argument.
		/// </summary>
		public void LevelSwitch(object _sender, GUIButton.ButtonEventArgs _args)
		{
			LoadingActionButton = (GUIButton)_sender;
			if (LoadingActionButton.Name == "Animation Test")
			{
				LoadingTargetScreenName = "MiniGame";
			}
			else if (LoadingActionButton.Name == "Item Carrying Test")
			{
				LoadingTargetScreenName = "MiniGame";
			}
			else if (CurrentCategory == (int)CategoryName.Root && LoadingActionButton.ID == 1005)
			{
				LoadingTargetScreenName = "PhotoCat";
			}
			else if (CurrentCategory == (int)CategoryName.Collars || CurrentCategory == (int)CategoryName.Pendants || CurrentCategory == (int)CategoryName.Environments)
			{
				LoadingTargetScreenName = "Home";
			}
			else if (GameState.UnlockedItems.ContainsKey((UnlockableItemID)(LoadingActionButton.ID)))
			{
				LoadingTargetScreenName = "MiniGame";
			}
			else
			{
				LoadingTargetScreenName = "Home";
			}
			GUI.LoadingScreen.Go(new Loading.UserAction(LoadingAction), LoadingTargetScreenName, LoadingTargetScreenName == "PhotoCat" ? false : true);
		}

		/// <summary>
		/// Runs from the loading screen and relies on LoadingActionButton and CurrentCategory as
		/// they were at the press. Test names are checked before categories, so those two always
		/// load their own levels.
		/// </summary>
		public void LoadingAction()
		{
			if (LoadingActionButton.Name == "Animation Test")
			{
				LevelLoader.LoadLevel("AnimationTest");
			}
			else if (LoadingActionButton.Name == "Item Carrying Test")
			{
				LevelLoader.LoadLevel("ItemCarryingTest");
			}
			else if(CurrentCategory == (int)CategoryName.Food	||	CurrentCategory == (int)CategoryName.Drink)
			{
				// One unit is used up before the action, named after the item's enum value, is
				// applied.
				GameState.StackableItems[(StackableItemID)(LoadingActionButton.ID)].UseOneAndTouch();
				GameController.ApplyAction(((StackableItemID)(LoadingActionButton.ID)).ToString());
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (CurrentCategory == (int)CategoryName.CareItems)
			{
				GameController.ApplyAction(((UnlockableItemID)(LoadingActionButton.ID)).ToString());
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (CurrentCategory == (int)CategoryName.Collars)
			{
				GameController.ChangeCollar((UnlockableItemID)(LoadingActionButton.ID));
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (CurrentCategory == (int)CategoryName.Pendants)
			{
				GameController.ChangePendant((UnlockableItemID)(LoadingActionButton.ID));
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (CurrentCategory == (int)CategoryName.Environments)
			{
				GameController.LoadHomeEnvironment((UnlockableItemID)(LoadingActionButton.ID));
				LevelLoader.LoadLevel("MainInteraction");
			}
			else if (GameState.UnlockedItems.ContainsKey((UnlockableItemID)(LoadingActionButton.ID)))
			{
				GameController.LaunchMiniGame((UnlockableItemID)(LoadingActionButton.ID));
			}
		}
	}
}
