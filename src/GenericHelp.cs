/*
 * Shows a paging grid of help items whose content comes from the static HelpData, which a caller
 * sets before showing this screen. Each cell pairs an icon with a title. Selecting a cell hands
 * its entry to the detail screen. A flag marks that the detail screen is open, so leaving for it
 * and coming back does not unpause the GUI or reload and unload the resource group.
 */
using UnityEngine;
using System.Collections.Generic;

using System.Xml.Serialization;

using GUIEngine;
using GameCodeShared;

namespace FrontEnd
{
	public class GenericHelp : FrontEnd.PagingGridScreen 
    {
		/// <summary>
		/// Optional texture group loaded on entry and unloaded on final exit; null means none.
		/// </summary>
		public static string	ResourceGroup;
        /// <summary>
        /// Pause state restored when this screen is finally left.
        /// </summary>
        public static bool		KeepPause; 
		int nrows = PagingGridStyle.GetNumRows(PagingGridStyle.ID.Grid3x2);
		int ncols = PagingGridStyle.GetNumCols(PagingGridStyle.ID.Grid3x2);
		const PagingGridStyle.ID style = PagingGridStyle.ID.Grid3x2;
		private GUIText TitleText;

		private bool m_showingDetailScreen;

        public GenericHelp(string _name) : base(_name) {}

		#region Help data
		private static GenericHelpData m_helpData = null;
        public static GenericHelpData HelpData
        {
			get 
            {
				return m_helpData;
			}
            // Assigning data resets ResourceGroup and KeepPause, so callers must set those two
            // after HelpData.
            set	
            {
				m_helpData = value;
                // reset to defaults for the static vars
                ResourceGroup = null;
                KeepPause = false;
			}
		}
		#endregion

		#region Psuedo-abstract GUI implementations
		public override void Init()
		{
			base.Init();

			BackButton = new PagingBackButton(this);
			FrameTop.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));
		}

		public override void OnInboundBegin()
		{
			// Coming back from the detail screen skips the load, because the group was never
			// unloaded.
			if (!m_showingDetailScreen && ResourceGroup != null)
			{
				GameCodeShared.GameController.ResManager.LoadSeparateGroup(ResourceGroup);
			}
			m_showingDetailScreen = false;
			GUI.Pause(true);
			TitleText = new GUIText(GUIFonts.Large, GUI.Local(m_helpData.Heading));
			FrameTop.Layout.Add(TitleText, GUILocation.Top);
			int NumItems = m_helpData.HelpItems.Count;
			// Resizes the grid to the item count before Populate fills the Items cells.
			Reset(NumItems, style);
			Populate();

			base.OnInboundBegin();
		}
		
		public override void OnOutboundBegin()
		{
			base.OnOutboundBegin();
		}

		public override void OnOutboundEnd()	
		{
			// While the detail screen is open, the pause and the resources stay in place.
			if (!m_showingDetailScreen)
			{
				GUI.Pause(KeepPause);
				if (ResourceGroup != null)
				{
					GameCodeShared.GameController.ResManager.UnloadSeparateGroup(ResourceGroup);
				}
			}
			// The title is added on every entry, so it must be removed on every exit to avoid
			// stacking.
			FrameTop.Remove(TitleText);
			TitleText = null;
			base.OnOutboundEnd();
		}
		public string ItemLegend(int _itemID)
		{
			return m_helpData.HelpItems[_itemID].Title;
		}

		public GUIImage ItemImage(int _itemID)
		{
			Texture2D texture = Rendering.ResTexture2D.Get(m_helpData.HelpItems[_itemID ].Image);
			return new GUIImage(texture);
		}

		#endregion 

		#region Screen populator
		public void Populate()
		{
			{
				int itemIndex;
				for (int pageIndex=0; pageIndex<NumPages; pageIndex++)
				{
					// Items are numbered page by page, then row by row; with 3x2 cells, page 1
					// starts at item 6.
					itemIndex = pageIndex * NumRows * NumCols;
					for (int rowIndex=0; rowIndex<NumRows; rowIndex++) 
					{
						for (int colIndex=0; colIndex<NumCols; colIndex++) 
						{
							if(itemIndex < NumItems)
							{
								Items[itemIndex].ID = itemIndex;
		
								GUIImage item = ItemImage(itemIndex);
								// The icon height is capped at the smaller of 1.1 cell heights and
								// 140; a 100-high cell gives 110.
								item.AHeight = Mathf.Min(PageLayout.CellSize.y*1.1f, 140f);
								Items[itemIndex].Layout.Add(item, GUILocation.CentreLeft, new Vector2(-item.Size.x * 0.2f, 0));
								
								GUIDialog dialog = new GUIDialog();
								// The text gets 90% of the cell width minus the icon width and
								// starts at 80% of the icon width, overlapping its right edge
								// slightly.
								dialog.MaxTextWidth = PageLayout.CellSize.x * 0.9f - item.Size.x;
								dialog.TextPadding = Vector2.zero;
								dialog.Legend = new GUIText(GUIFonts.Small, ItemLegend(itemIndex));
								Items[itemIndex].Layout.Add(dialog, GUILocation.CentreLeft, new Vector2(item.Size.x * 0.8f, 0.0f));
			
								itemIndex++;
							}
						}
					}
				}
			}
		}
		#endregion

		#region PagingGridScreen Item Delegates
		public override GUIButton.ButtonEventHandler ItemEventHandler(int _itemIndex)
		{
			return new GUIButton.ButtonEventHandler(GridButtonReleasedHandler);
		}

		public override bool ItemRunMushroomChainOnRelease(int _itemIndex)
		{
			return true;
		}
		#endregion
		
		#region Event handler functions
		public void GridButtonReleasedHandler(object _sender, GUIButton.ButtonEventArgs _args)
		{
			PagingGridButton button = (PagingGridButton) _sender;
			int itemNum = button.ItemIndex;
			// The detail screen reads this entry when it opens, so it is set before ShowScreen.
			GUI.GenericHelpDetailScreen.CurrentHelpEntry = m_helpData.HelpItems[itemNum];
			m_showingDetailScreen = true;
			GUI.ScreenManager.ShowScreen(GUI.GenericHelpDetailScreen);
		}
		#endregion
    }
}
