/*
 * Runs a paged challenge screen with three views: a grid of unlocked challenges, a details panel
 * for one challenge, and a results panel shown after a challenge is played. OnInboundBegin picks
 * the view. If Result was set, it builds the results frame at once; otherwise it rebuilds
 * ChallengeList from GameState.UnlockedChallenges, sizes the grid and fills the cells with
 * Populate. Later view changes only set Desired. Update then sees Desired differ from Current,
 * builds or reuses InfoFrame, and slides one frame out and the other in, removing the old frame
 * once both effects finish. LaunchID is the challenge being detailed or launched; it is shared by
 * grid clicks, the Result setter and the launch handlers.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using GUIEngine;
using GameCodeShared;
using static FrontEnd.Loading;

namespace FrontEnd
{
	public class Challenges : PagingGridScreen
	{
		/// <summary>
		/// Rows and columns per page, passed to Reset for both the list and the results layouts.
		/// </summary>
		const int nrows = 3;
		const int ncols = 2;

		// Internals
		GUIText TitleText = null;
		/// <summary>
		/// Container for the details or results view, built by BuildInfoFrame; nulled when leaving
		/// the screen so the next entry builds a fresh one.
		/// </summary>
		GUIContainer InfoFrame = null;
		
		// Category
		public enum Category
		{
			ChallengeList,
			ChallengeDetails,
			ChallengeResults
		};
		/// <summary>
		/// Current is the view on screen and Desired the requested one. Update runs a transition
		/// only while they differ, so setting both together switches views with no animation.
		/// </summary>
		internal Category Current = Category.ChallengeList;
		internal Category Desired = Category.ChallengeList;
		/// <summary>
		/// These three effects and the two frames below exist only during a transition;
		/// AttachSwapEffect fills them and DetachSwapEffect clears them.
		/// </summary>
		GUIBasicEffect swapInEffect = null;
		GUIBasicEffect swapOutEffect = null;
		GUIBasicEffect rotateEffect = null;
		GUIContainer swapInFrame = null;
		GUIContainer swapOutFrame = null;
		
		/// <summary>
		/// Replaced by a new button each time BuildRightPane builds the details or results view.
		/// </summary>
		GUIButton OKButton = null;
		/// <summary>
		/// Set by a grid click or by the Result setter, and read by BuildInfoFrame and the launch
		/// handlers.
		/// </summary>
		ChallengeID LaunchID;
		/// <summary>
		/// Grid page at the last cell click made without the item filter; OnInboundBegin restores
		/// it if that page still exists.
		/// </summary>
		int LastChosenPage = 0;
		
		// State
		public bool ItemSpecificChallenges = false;

		/// <summary>
		/// One grid entry. ID holds the int value of a ChallengeID, and the entry's index in
		/// ChallengeList is its grid item index.
		/// </summary>
		public class ChallengeItem
		{
			public int      ID;
			public bool     IsNew;
			public ChallengeHistory.Medal Medal;

			/// <summary>
			/// Orders entries by ascending ID, so the grid follows ChallengeID order.
			/// </summary>
			public static int Compare(ChallengeItem a, ChallengeItem b)
			{
				return a.ID.CompareTo(b.ID);
			}
		}

		/// <summary>
		/// Index i here is grid item i; ItemId, ItemLegend and ItemImage all rely on that match.
		/// </summary>
		List<ChallengeItem> ChallengeList = new List<ChallengeItem>();

		/// <summary>
		/// One-shot flag, set by the Result setter and cleared by OnInboundBegin once the results
		/// view is built.
		/// </summary>
		bool             m_showResults = false;
		ChallengeResult m_result = null;
		public class ChallengeResult
		{
			public int                    ID;
			public string                 Score;
			public ChallengeReward        Reward;
			public ChallengeHistory.Medal Medal;

			public ChallengeResult(int _id, string _score, ChallengeReward _reward, ChallengeHistory.Medal _medal)
			{
				ID     = _id;
				Score  = _score;
				Reward = _reward;
				Medal  = _medal;
			}
		};
		/// <summary>
		/// Setting a result also points LaunchID at its challenge, so play again relaunches the
		/// same one, and arms the results view. The value must not be null, since its ID is read at
		/// once.
		/// </summary>
		public ChallengeResult Result { 
			set{
				m_result = value;
				LaunchID = (ChallengeID)m_result.ID;
				m_showResults = true;  
			}
			get{
				return m_result;
			}
		}

		public Challenges( string _name ):base(_name)
		{
		}

		/// <summary>
		/// Swaps the base back button for a ChallengeBackButton, placed top-left and inset by
		/// BorderXOffset as a fraction of screen width.
		/// </summary>
		public override void Init()
		{
			base.Init();
			BackButton = new ChallengeBackButton( this );
			FrameTop.Layout.Add( BackButton, GUILocation.TopLeft, new Vector2( GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0 ) );
		}
		
		/// <summary>
		/// Removes any earlier title before adding the new one, so titles never stack. _title is a
		/// localisation key passed through GUI.Local.
		/// </summary>
		void ResetTitle( string _title )
		{
			if ( TitleText != null )
			{
				FrameTop.Remove( TitleText );
				TitleText = null;
			}
			
			if(Desired == Category.ChallengeResults)
			{
				TitleText = new GUIText( GUIFonts.Large, GUI.Local(_title));
				FrameTop.Layout.Add( TitleText, GUILocation.Top );
			}
			else if(Desired == Category.ChallengeDetails)
			{
				TitleText = new GUIText( GUIFonts.Large, GUI.Local(_title));
				FrameTop.Layout.Add(TitleText, GUILocation.Top);
			}
			else
			{
				TitleText = new GUIText( GUIFonts.Large, GUI.Local(_title));
				FrameTop.Layout.Add(TitleText, GUILocation.Top);
			}
			
			FrameTop.LayerBias = GUILayer.Text;
		}

		/// <summary>
		/// Sets up the view each time the screen is entered.
		/// </summary>
		public override void OnInboundBegin()
		{
			ClearStackedPages();

			if (m_showResults)
			{

				// The results view uses no grid cells, so the grid is reset with zero items.
				Reset(0, nrows, ncols);
				// Both are set equal so Update starts no swap animation.
				Desired = Current = Category.ChallengeResults;
				ResetTitle("GUI_Challenge_Results");
			
				// Uses the LaunchID set by the Result setter.
				BuildInfoFrame(LaunchID);
				m_showResults = false;
				
				ShowSlideInfo = false;
				// The back button is hidden and disabled; the results view is left through its own
				// OK or play again buttons.
				BackButton.Visible = false;
				BackButton.Interactive = false;
			}
			else
			{

				Desired = Current = Category.ChallengeList;
				ResetTitle( "GUI_CHOOSE_CHALLENGE" );
				// The list must be rebuilt before Reset so the item count matches it.
				GetChallengeList();
				
				Reset( ChallengeList.Count, nrows, ncols );
				Populate();
				
				//if we had hit the 'last' button, we want to restore that page
				if(!ItemSpecificChallenges && LastChosenPage < NumPages)
				{
					// Reached only when the stored page still exists. For example, a stored page 2
					// is ignored when the list now has only pages 0 and 1.
					SetPage(LastChosenPage);
				}
				
				ShowSlideInfo = true;
				BackButton.Visible = true;
				BackButton.Interactive = true;
			}
			
			// Runs after the view content is in place.
			base.OnInboundBegin();
		}
		
		/// <summary>
		/// The same framed texture is used for every cell; the index is not used.
		/// </summary>
		public override GUIImageFramed ItemButtonBackground( int _itemIndex)
		{
			return new GUIImageFramed ( Rendering.ResTexture2D.Get( "GUI_box_wfooter" ), 16, 16 );
		}
		
		public override GUIImageFramed ItemButtonHighlight( int _itemIndex)
		{
			return new GUIImageFramed ( Rendering.ResTexture2D.Get( "GUI_box_highlight_wfooter" ), 16, 16 );
		}

		/// <summary>
		/// Maps a grid index to its challenge and localises the challenge Name as a key.
		/// </summary>
		public string ItemLegend( int _itemIndex )
		{
			string legend = GameController.GetChallenge((ChallengeID)this.ItemId(_itemIndex)).Name;
			return GUI.Local( legend );
		}
		
		/// <summary>
		/// Completed shows a green tick. Any other value not listed, None included, gives the empty
		/// texture.
		/// </summary>
		public GUIImage ItemMedal( ChallengeHistory.Medal _medal)
		{
			switch( _medal )
			{
				case ChallengeHistory.Medal.Bronze:
				{
					return new GUIImage( Rendering.ResTexture2D.Get( "GUI_Medal_Bronze" ) );
				}
				case ChallengeHistory.Medal.Silver:
				{
					return new GUIImage( Rendering.ResTexture2D.Get( "GUI_Medal_Silver" ) );
			
				}
				case ChallengeHistory.Medal.Gold:
				{
					return new GUIImage( Rendering.ResTexture2D.Get( "GUI_Medal_Gold" ) );
				}
				case ChallengeHistory.Medal.Completed:
				{
					return new GUIImage( Rendering.ResTexture2D.Get( "GUI_icon_tick_green" ) );
				}
				default:
				{
					
					return new GUIImage( Rendering.ResTexture2D.Get( "GUI_Empty" ) );
				}
			}	
		}
		
		/// <summary>
		/// Falls back to GUI_Empty when the texture lookup throws.
		/// </summary>
		public GUIImage TutorialImage( string _image)
		{
			Texture2D tutorialImage;
			try
			{
				tutorialImage = Rendering.ResTexture2D.Get( _image );
			}
			catch
			{
				tutorialImage = Rendering.ResTexture2D.Get( "GUI_Empty" );
			}
			return new GUIImage( tutorialImage );
		}
		
		/// <summary>
		/// With _challenge true, _itemIndex is a grid index and the challenge's ImageName is
		/// loaded. With false, the index is ignored and the fixed GUI_agility texture is used, even
		/// though callers pass an UnlockableItemID. Any lookup that throws falls back to GUI_Empty.
		/// </summary>
		public GUIImage ItemImage( int _itemIndex, bool _challenge)
		{
			Texture2D itemImage;
			try
			{
				if(_challenge)
				{
					itemImage = Rendering.ResTexture2D.Get( GameController.GetChallenge((ChallengeID)this.ItemId(_itemIndex)).ImageName);
				}
				else
				{
					itemImage = Rendering.ResTexture2D.Get( "GUI_agility" );
				}
			}
			catch
			{
				itemImage = Rendering.ResTexture2D.Get( "GUI_Empty" );
			}
			return new GUIImage(itemImage);
		}
		
		/// <summary>
		/// An index outside ChallengeList throws ArgumentOutOfRangeException.
		/// </summary>
		public int ItemId( int _itemIndex)
		{
			return ChallengeList[_itemIndex].ID;
		}

		/// <summary>
		/// True only when both IDs lie inside the inclusive range; this relies on the declaration
		/// order of UnlockableItemID.
		/// </summary>
		bool AreWithin(UnlockableItemID _test1, UnlockableItemID _test2, UnlockableItemID _first, UnlockableItemID _last)
		{
			return (_test1 >= _first && _test1 <= _last && _test2 >= _first && _test2 <= _last);
		}

		/// <summary>
		/// Equal IDs always match. Otherwise both IDs must fall in the same one of four item
		/// ranges, so an ID outside all four matches only itself.
		/// </summary>
		bool SameCategory(UnlockableItemID _lhs, UnlockableItemID _rhs)
		{
			if (_lhs == _rhs)
				return true;

			if (AreWithin(_lhs, _rhs, UnlockableItemID.SmallBall_BaseballRWB, UnlockableItemID.SmallBall_Wooden))
				return true;

			if (AreWithin(_lhs, _rhs, UnlockableItemID.LargeBall_Basket, UnlockableItemID.LargeBall_Snowball))
				return true;

			if (AreWithin(_lhs, _rhs, UnlockableItemID.FlyingDisc_HooplaRing, UnlockableItemID.FlyingDisc_Wheel))
				return true;

			if (AreWithin(_lhs, _rhs, UnlockableItemID.Skipping_Basic, UnlockableItemID.Skipping_Tech))
				return true;

			return false;
		}

		/// <summary>
		/// Keeps a challenge when its play item is in the same category as the item currently set
		/// in MiniGameSetup.PlayItem.
		/// </summary>
		bool AddSpecificChallenge(ChallengeID _challenge)
		{
			UnlockableItemID play_item = MiniGameSetup.PlayItem;
			IChallengeSetup chal = GameController.GetChallenge(_challenge);
			return SameCategory(chal.PlayItem, play_item);
		}

		/// <summary>
		/// Rebuilds ChallengeList from the unlocked challenges, applying the item filter and the
		/// camera check.
		/// </summary>
		void GetChallengeList()
		{
			ChallengeList.Clear();
			foreach(ChallengeID id in GameState.UnlockedChallenges.Keys)
			{
				// If anything throws while looking up or filtering one challenge, only that entry
				// is dropped and the loop goes on.
				try
				{
					IChallengeSetup chal = GameController.GetChallenge( id );
					
					int intID = (int)id;
					
					// Skips a challenge when the item filter is on and its item does not match, or
					// when it is PhotoCat and no camera is available.
					if((ItemSpecificChallenges && !AddSpecificChallenge(id)) ||
						(chal.Game == MiniGameID.PhotoCat && !DeviceSettings.CameraAvailable))
					{
						continue;
					}
					
					ChallengeHistory hist = GameState.UnlockedChallenges[id];
					// A challenge counts as new while its play count is zero.
					ChallengeList.Add(new ChallengeItem(){ID = intID, Medal = hist.BestMedal, IsNew=(hist.History.PlayCount == 0)});
				}
				catch
				{
				}
			}
			
			// Sorting makes the order follow ID rather than the order in which the keys are
			// enumerated.
			ChallengeList.Sort( ChallengeItem.Compare );
		}

		/// <summary>
		/// Only the list view uses the paging grid's input handling; the details and results views
		/// send input straight to Root.
		/// </summary>
		public override void HandleInput( GUIInputContext _context)
		{
			if ( Current == Category.ChallengeList )
				base.HandleInput( _context );
			else
				Root.HandleInput( _context );
		}

		/// <summary>
		/// Results draw only Root; the list and details views draw through the base.
		/// </summary>
		public override void Draw( GUIRenderContext _context)
		{
			if(Current == Category.ChallengeResults)
			{
				//draw the root, as that means the bottom frame is transparent
				Root.Draw( _context );
			}
			else
			{
				base.Draw( _context );
			}
		}

		/// <summary>
		/// Runs a pending view change, then ends it once the slide has finished.
		/// </summary>
		public override void Update( GUIUpdateContext _context)
		{
			if ( Desired != Current )
			{
				// Create a layout
				if ( Desired == Category.ChallengeDetails )
				{
					// Entering details builds a fresh InfoFrame for LaunchID, and the grid frame
					// slides out.
					BuildInfoFrame(LaunchID);
					swapOutFrame = FrameBottom;
					swapInFrame = InfoFrame;
					ShowSlideInfo = false;
				}
				else
				{
					// Returning to the list slides InfoFrame out and the grid frame back in; the
					// title is reset because BuildInfoFrame had set it to the challenge name.
					swapOutFrame = InfoFrame;
					swapInFrame = FrameBottom;
					ResetTitle( "GUI_CHOOSE_CHALLENGE" );
					ShowSlideInfo = true;
				}

				// push the new one into the root
				Root.Add( swapInFrame );

				// Make swap effect for both of them
				AttachSwapEffect();

				// Set the current state
				Current = Desired;
			}

			// The old frame is removed only after both slide effects reach Shown. swapInEffect is
			// never null here, because both effects are created and cleared together.
			if ( swapOutFrame != null && swapOutEffect != null && swapOutEffect.State == GUIEffectState.Shown && swapInEffect.State == GUIEffectState.Shown)
			{
				Root.Remove( swapOutFrame );
				DetachSwapEffect();
			}

			// Runs after any frame swap, so the base updates the current tree.
			base.Update( _context);
		}

		/// <summary>
		/// Removes InfoFrame from Root whenever the screen is left from the details or results
		/// view.
		/// </summary>
		public override void OnOutboundEnd()
		{
			if(Current != Category.ChallengeList)
			{
				Root.Remove( InfoFrame );
			}

			//we need to reset to default when leaving this screen. This is required so that if we jump
			//straight to one minigame, then it doesn't keep those settings for future sessions
			ItemSpecificChallenges = false;
			// Dropped so the next entry rebuilds it, and so Update never swaps a stale frame.
			InfoFrame = null;
			base.OnOutboundEnd();
		}
		
		/// <summary>
		/// Fills one medal panel; a null reward leaves the container empty. _metal is used as a key
		/// suffix, so "Gold" gives the text key "GUI_Gold_Medal" and the texture "GUI_Medal_Gold".
		/// When _won is true the panel shows "GUI_Won", draws a larger medal (0.8 of the height
		/// instead of 0.5) and shows no reward item.
		/// </summary>
		void FillRewardInfo(ChallengeReward _reward, GUIContainer _container, string _metal, bool _won )
		{
			if(_reward != null)
			{
				// Metal icon and text
				GUIContainer metal = new GUIContainer();
				metal.TextPadding = Vector2.zero;
				GUIText medal;
				if ( _won )
					medal = new GUIText( GUIFonts.Medium, GUI.Local("GUI_Won" ));
				else
					medal = new GUIText( GUIFonts.Medium, GUI.Local("GUI_" + _metal + "_Medal" ));
				
				GUIImage line = new GUIImage( Rendering.ResTexture2D.Get("GUI_HorizontalLineB") );
				// The underline is sized to the medal text's width.
				line.AWidth = medal.Size.x;
				
				metal.Layout.Begin();
				metal.Layout.Add( medal, GUILocation.Centre );
				metal.Layout.Add( line, GUILocation.Bottom, new Vector2( 0, -line.Size.y * 0.25f ));
				metal.Layout.End();
				
				// Offsets scale with the container height; for example, a height of 100 gives an
				// offset of (75, 15).
				_container.Layout.Add( metal, GUILocation.TopLeft, new Vector2( _container.Size.y * 0.75f, _container.Size.y * 0.15f ) );
				//Score
				GUIText score = new GUIText( GUIFonts.Medium, _reward.PointsNeededText );
				_container.Layout.Add( score, GUILocation.BottomLeft, new Vector2( _container.Size.y * 0.75f, -12.16f ));
				
				// Gold
				GUIContainer gold = new GUIContainer();
				gold.TextPadding = Vector2.zero;
				GUIImage coin = new GUIImage( Rendering.ResTexture2D.Get("GUI_Coins") );
				coin.AHeight = _container.Size.y * 0.25f;
				GUIText amount = new GUIText( GUIFonts.Medium, _reward.RewardGold.ToString() );
				
				amount.Colour = GUIColour.Orange;
				gold.Layout.Begin();
				gold.Layout.Add( coin, GUILocation.CentreLeft );
				gold.Layout.Add( amount, GUILocation.CentreRight );
				gold.Layout.End();
				
				_container.Layout.Add( gold, GUILocation.BottomRight, new Vector2( -38, -12.16f ));
				
				// Item
				if(!_won)
				{
					GUIImage medalImage = new GUIImage( Rendering.ResTexture2D.Get("GUI_Medal_" + _metal ));
					medalImage.AHeight = _container.Size.y * 0.5f;
					_container.Layout.Add( medalImage, GUILocation.TopLeft, new Vector2( _container.Size.y * 0.15f, _container.Size.y * 0.1f ) );
					if ( _reward.RewardItem != null )
					{
						UnlockableItemID item = (UnlockableItemID)_reward.RewardItem;
						// ItemImage with false ignores the index, so a reward item always shows
						// the fixed item texture.
						GUIImage actualItem = ItemImage( (int)item, false);
						_container.Layout.Add( actualItem, GUILocation.CentreRight );
					}
				}
				else
				{
					GUIImage medalImage = new GUIImage( Rendering.ResTexture2D.Get("GUI_Medal_" + _metal ));
					medalImage.AHeight = _container.Size.y * 0.8f;
					_container.Layout.Add( medalImage, GUILocation.TopLeft, new Vector2( -_container.Size.y * 0.05f, _container.Size.y * 0.1f ) );
				}
			}
		}
		
		
		// Init functions
		public GUIContainer BuildLeftPane(IChallengeSetup challenge, ChallengeHistory history, GUIContainer frame)
		{
			// Takes half the width and the full height of the frame, on the left.
			GUIContainer leftPane = new GUIContainer();
			leftPane.RSize = new Vector2(0.5f, 1);
			frame.Layout.Add(leftPane, GUILocation.TopLeft);
			
			GUIImageFramed rewardsBackgroundSmall = new GUIImageFramed( Rendering.ResTexture2D.Get( "GUI_InfoBackgroundSmall" ), 12, 20 );
			GUIImageFramed rewardsBackgroundBig = new GUIImageFramed( Rendering.ResTexture2D.Get( "GUI_InfoBackground" ), 10, 10 );

			//Tutorial Panel
			if (challenge.UseTutorialGUI)
			{
				// Tutorial challenges show help text and an image in place of the three medal
				// panels.
				leftPane.Background = new GUIImageFramed( rewardsBackgroundSmall );

				GUIDialog tutorialText = new GUIDialog();
				tutorialText.TextPadding = Vector2.zero;
				tutorialText.MaxTextWidth = leftPane.Size.x * 0.8f;
				// A fixed help key is used when the challenge has no TutorialHelp.
				GUIText tText = new GUIText(GUIFonts.Medium, GUI.Local(challenge.TutorialHelp == null ? "GUI_Trace_shape_with_your_finger": challenge.TutorialHelp));
				tText.Colour = GUIColour.Yellow;
				tutorialText.Legend = tText;
				leftPane.Layout.Add(tutorialText, GUILocation.BottomLeft, new Vector2(leftPane.Size.x * 0.1f,-leftPane.Size.y * 0.1f));
				// A single space is passed when no image is set; TutorialImage falls back to
				// GUI_Empty if that lookup throws.
				GUIImage tImage = TutorialImage(challenge.TutorialImage == null ? " ": challenge.TutorialImage);
				leftPane.Layout.Add(tImage, GUILocation.Centre, new Vector2(0,-leftPane.Size.y * 0.15f));
			}
			else
			{
				GUIContainer goldPanel = new GUIContainer( new GUIImageFramed( rewardsBackgroundSmall ), null );
				GUIContainer silverPanel = new GUIContainer( new GUIImageFramed( rewardsBackgroundSmall ), null );
				GUIContainer bronzePanel = new GUIContainer( new GUIImageFramed( rewardsBackgroundSmall ), null );
				goldPanel.TextPadding = Vector2.zero;
				silverPanel.TextPadding = Vector2.zero;
				bronzePanel.TextPadding = Vector2.zero;
				leftPane.Add(goldPanel);
				leftPane.Add(silverPanel);
				leftPane.Add(bronzePanel);
				// One grid row per panel, in the order they were added: gold, silver, bronze.
				leftPane.Layout = new GridLayout(leftPane.Children.Count, 1);
			
				//rewards
			
				
				FillRewardInfo(challenge.GoldReward, goldPanel, "Gold", (history.BestMedal == ChallengeHistory.Medal.Gold) );
				// Gold counts as won only on an exact Gold best. Silver and Bronze count as won
				// when BestMedal compares at or above them in the Medal enum.
				FillRewardInfo(challenge.SilverReward, silverPanel, "Silver", (history.BestMedal >= ChallengeHistory.Medal.Silver ) );
				FillRewardInfo(challenge.BronzeReward, bronzePanel, "Bronze", (history.BestMedal >= ChallengeHistory.Medal.Bronze ) );
			}
			return leftPane;
		}
		
		/// <summary>
		/// Fills the right half according to Desired; for any other value the pane keeps only its
		/// background.
		/// </summary>
		public GUIContainer BuildRightPane(IChallengeSetup challenge, ChallengeHistory history, GUIContainer frame)
		{
			GUIImageFramed rewardsBackgroundBig = new GUIImageFramed( Rendering.ResTexture2D.Get( "GUI_InfoBackground" ), 10, 10 );
			GUIContainer rightPane = new GUIContainer();
			rightPane.RSize = new Vector2(0.5f, 1);
			rightPane.Background = new GUIImageFramed(rewardsBackgroundBig);
			rightPane.TextPadding = Vector2.zero;
			frame.Layout.Add(rightPane, GUILocation.TopRight);
			
			if(Desired == Category.ChallengeDetails)
			{
	
				GUIText heading = new GUIText(GUIFonts.Large, GUI.Local("GUI_Instructions" ));
				heading.Colour = GUIColour.YellowGreen;
				rightPane.Layout.Add(heading, GUILocation.TopLeft, new Vector2(rightPane.Size.x * 0.1f, rightPane.Size.y * 0.05f));
				GUIDialog descriptionPanel = new GUIDialog();
				descriptionPanel.TextPadding = Vector2.zero;
				descriptionPanel.ROffset = new Vector2(0.1f, 0.22f);
				descriptionPanel.MaxTextWidth = rightPane.Size.x * 0.8f;
				descriptionPanel.Legend = new GUIText( GUIFonts.Small, GUI.Local(challenge.Description));
				rightPane.Add(descriptionPanel);
				// In details view, OK launches LaunchID through LaunchButtonReleasedHander.
				this.OKButton = new StandardButton( StandardButton.DefaultSize, new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackground" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackgroundHighlight" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_icon_tick" ) ) );
				this.OKButton.ButtonReleased += this.LaunchButtonReleasedHander;
				rightPane.Layout.Add( this.OKButton, GUILocation.BottomRight, new Vector2( -rightPane.Size.x * 0.05f, -rightPane.Size.x * 0.05f ) );
				
				
				// PhotoCat needs both the locator permission and the game's location setting. If
				// either is missing, OK is disabled and a centred alert is shown, reporting device
				// permission first. The pane is hidden, and BuildInfoFrame then hides the left
				// pane too.
				if(challenge.Game == MiniGameID.PhotoCat)
				{
					if(!GameController.Locator.HasPermission || !GameState.AllowLocationServices)
					{
						this.OKButton.Deactivate();
						string text = null;
						if(!GameController.Locator.HasPermission)
						{
							text = "GUI_PhotoCat_GPS_Device_Error";
						}
						else
						{
							text = "GUI_PhotoCat_GPS_Game_Error";
						}
						
						// Location alert
						GUIText alert = new GUIText( GUIFonts.Large, GUI.Local(text));
						GUIDialog alertPanel = new GUIDialog();	
						alertPanel.Colour = GUIColour.White;
						alertPanel.MaxTextWidth = 0.6f * GUI.Bounds.Width;
						alertPanel.TextPadding = new Vector2(64, 32);
						alertPanel.Legend = alert;
						alertPanel.Background = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
						frame.Layout.Add(alertPanel, GUILocation.Centre);
						
						//hide the rightPane;
						rightPane.Visible = false;
					}
				}
			}
			else if(Desired == Category.ChallengeResults)
			{


				GUIText heading = new GUIText(GUIFonts.Large, GUI.Local("GUI_Challenge_Result" ));
				heading.Colour = GUIColour.YellowGreen;
				rightPane.Layout.Add(heading, GUILocation.TopLeft, new Vector2(rightPane.Size.x * 0.1f, rightPane.Size.y * 0.05f));
				// Running offset for the result lines, starting 20% down the pane.
				Vector2 halfHeight = new Vector2(0, rightPane.Size.y * 0.2f);
				// Completed results show no score line; the offset moves only sideways.
				if(Result.Medal != ChallengeHistory.Medal.Completed)
				{
					GUIContainer scoreContainer = new GUIContainer();
					scoreContainer.TextPadding = Vector2.zero;
					GUIText scoreGUText = new GUIText(GUIFonts.Large, GUI.Local("GUI_Score" )+":");
					scoreGUText.Colour = GUIColour.YellowGreen;
					GUIText scoreText = new GUIText(GUIFonts.Large, " "+this.Result.Score);
					scoreContainer.Layout.Begin();
					scoreContainer.Layout.Add(scoreGUText, GUILocation.CentreLeft);
					scoreContainer.Layout.Add(scoreText, GUILocation.CentreRight);
					scoreContainer.Layout.End();
				 	rightPane.Layout.Add(scoreContainer, GUILocation.Top, halfHeight);
				 	// The next line moves right by 10% of the pane width and down by 1.5 times the
				 	// score height.
				 	halfHeight += new Vector2(rightPane.Size.x * 0.1f, scoreContainer.Size.y * 1.5f);
				}
				else
				{
					halfHeight += new Vector2(rightPane.Size.x * 0.1f, 0);
				}
				if(Result.Medal != ChallengeHistory.Medal.None)
				{
					GUIDialog wonContainer = new GUIDialog();
					wonContainer.MaxTextWidth = rightPane.Size.x * 0.8f;
					// The key is built from the medal name, so Silver gives "GUI_Won_Silver".
					wonContainer.Legend = new GUIText(GUIFonts.Large, GUI.Local("GUI_Won_"+Result.Medal.ToString()));
					rightPane.Layout.Add(wonContainer, GUILocation.TopLeft, halfHeight + new Vector2(0,0));
				}
				
				if(Result.Reward != null)
				{
					if(Result.Reward.RewardItem != null)
					{
						UnlockableItemID item = (UnlockableItemID)Result.Reward.RewardItem;
						GUIImage actualItem = ItemImage( (int)item, false);
						actualItem.AWidth = rightPane.Size.y * 0.25f;
						rightPane.Layout.Add( actualItem, GUILocation.Centre );
					}
				}
				this.OKButton = new StandardButton( StandardButton.DefaultSize, new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackground" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackgroundHighlight" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_icon_tick" ) ) );
				// OK in the results view goes through the loading screen to the home screen and
				// loads the MainInteraction level.
				OKButton.ButtonReleased += delegate(object o, GUIButton.ButtonEventArgs e) {
					UserAction action = delegate(){
						LevelLoader.LoadLevel("MainInteraction");
					};
					GUI.LoadingScreen.Go(action, GUI.HomeScreen, true);
				};
				rightPane.Layout.Add( this.OKButton, GUILocation.BottomRight, new Vector2( -rightPane.Size.x * 0.1f, -rightPane.Size.x * 0.1f ) );
				GUIButton playAgainButton = new StandardButton( StandardButton.DefaultSize, new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackground" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_ButtonBannerBackgroundHighlight" ) ), new GUIImage( Rendering.ResTexture2D.Get( "GUI_icon_refresh" ) ) );
				// Play again reuses the launch handler with the LaunchID that the Result setter
				// put in place.
				playAgainButton.ButtonReleased += this.LaunchButtonReleasedHander;
				rightPane.Layout.Add( playAgainButton, GUILocation.BottomLeft, new Vector2( rightPane.Size.x * 0.1f, -rightPane.Size.x * 0.1f ) );

			}
			
			return rightPane;
		}
		
		/// <summary>
		/// _id must be a key of GameState.UnlockedChallenges. The left and right panes read Desired
		/// to choose their content, so Desired must already name the target view.
		/// </summary>
		public void BuildInfoFrame(ChallengeID _id)
		{
			IChallengeSetup chal = GameController.GetChallenge( _id );
			ChallengeHistory hist = GameState.UnlockedChallenges[_id];
			
			// Outer container
			InfoFrame = new GUIContainer( bottomBounds );
			Root.Layout.Add( InfoFrame, GUILocation.Bottom );
			
			GUIContainer contents = new GUIContainer();
			// Leaves a 5% margin inside the bottom frame.
			contents.RSize = new Vector2(0.95f, 0.95f);
			InfoFrame.Layout.Add(contents, GUILocation.Centre);
			
			GUIContainer leftPane = BuildLeftPane( chal, hist, contents );
			GUIContainer rightPane = BuildRightPane( chal, hist, contents );
		
			// If either pane was hidden (the PhotoCat location alert), both are hidden so that
			// only the alert shows.
			if(!leftPane.Visible || !rightPane.Visible)
			{
				leftPane.Visible = rightPane.Visible = false;
			}
			
			// The challenge name is used as the localisation key for the title.
			ResetTitle( chal.Name );
		}
		
		/// <summary>
		/// Must run before Current is updated, because Current decides the direction. Leaving
		/// details moves the old frame toward +y and the new one in from -y; entering details is
		/// the reverse. The back icon turns a quarter turn in half the slide time. Input is blocked
		/// until DetachSwapEffect.
		/// </summary>
		void AttachSwapEffect()
		{
			swapOutEffect = new GUIBasicEffect();
			swapInEffect = new GUIBasicEffect();
			rotateEffect = new GUIBasicEffect();
			
			if ( Current == Category.ChallengeDetails )
			{
				swapOutEffect.SetKeyTranslations( new Vector2[] { Vector2.zero, new Vector2(0, GUI.Bounds.Height) } );
				swapOutEffect.SetTransitionDurations( SwapOutDuration );
				
				swapInEffect.SetKeyTranslations( new Vector2[] { new Vector2(0, -bottomBounds.Height), Vector2.zero} );
				swapInEffect.SetTransitionDurations( SwapOutDuration );

				rotateEffect.SetKeyAngles( new float[] { Mathf.PI / 2, 0 } );
				rotateEffect.SetTransitionDurations( SwapOutDuration * 0.5f );
			}
			else
			{
				swapOutEffect.SetKeyTranslations( new Vector2[] { Vector2.zero, new Vector2(0, -GUI.Bounds.Height) } );
				swapOutEffect.SetTransitionDurations( SwapOutDuration );
				
				swapInEffect.SetKeyTranslations( new Vector2[] { new Vector2(0, bottomBounds.Height), Vector2.zero} );
				swapInEffect.SetTransitionDurations( SwapOutDuration );

				rotateEffect.SetKeyAngles( new float[] { 0, Mathf.PI / 2 } );
				rotateEffect.SetTransitionDurations( SwapOutDuration * 0.5f );
			}
			
			swapOutFrame.AddEffect( swapOutEffect );
			swapInFrame.AddEffect( swapInEffect );
			BackButton.IconImg.AddEffect( rotateEffect );
			
			swapOutEffect.Show();
			swapInEffect.Show();
			rotateEffect.Show();
			
			ScreenManager.InhibitInput = true;
		}
		
		/// <summary>
		/// Translations are zeroed so a frame used again later starts in place. Clearing the fields
		/// ends Update's completion check, and input is allowed again.
		/// </summary>
		void DetachSwapEffect()
		{
			swapOutFrame.RemoveEffect( swapOutEffect );
			swapOutFrame.Translation = Vector2.zero;
			
			swapInFrame.RemoveEffect( swapInEffect );
			swapInFrame.Translation = Vector2.zero;

			BackButton.IconImg.RemoveEffect( rotateEffect );

			swapOutFrame = null;
			swapInFrame = null;
			swapOutEffect = null;
			swapInEffect = null;
			rotateEffect = null;
			ScreenManager.InhibitInput = false;
		}
		
		/// <summary>
		/// Popping back through the page stack requests the list view, and Update animates the
		/// switch.
		/// </summary>
		public override void OnPoppedPages(int _newStackDepth)
		{
			Desired = Challenges.Category.ChallengeList;
			base.OnPoppedPages(_newStackDepth);
		}
		
		/// <summary>
		/// Must run after Reset so Items exist. Cells are visited page by page, row by row, then
		/// column by column, and itemIndex advances only on filled cells, so cell order matches
		/// ChallengeList order.
		/// </summary>
		public void Populate()
		{
			Vector2 cellSize = PageLayout.CellSize;
			
			int itemIndex = 0;
			
			for ( int iPage = 0; iPage < this.NumPages; ++iPage )
			{
				for ( int iRow = 0; iRow < this.NumRows; ++iRow )
				{
					for ( int iCol = 0; iCol < this.NumCols; ++iCol )
					{
						if ( itemIndex < this.NumItems )
						{
							PagingGridButton item = this.Items[itemIndex];
							
							// Don't want any padding, items are designed to full size
							item.TextPadding = Vector2.zero;
						
							//Set any behaviour
							int id = ItemId(itemIndex);
							item.ID = id;
							ChallengeID challengeId = (ChallengeID)id;
							IChallengeSetup chal = GameController.GetChallenge(challengeId);
						
							ChallengeHistory hist = GameState.UnlockedChallenges[challengeId];
							GUIImage IdImage = ItemImage(itemIndex, true);
							// The image is capped at 120; a cell 100 high gives 95, and one 200
							// high gives 120.
							float imageSize = Mathf.Min(cellSize.y*0.95f, 120);
							if(IdImage != null)
							{
								IdImage.AWidth = imageSize;
								item.Layout.Add( IdImage, GUILocation.CentreLeft, new Vector2(-imageSize*0.33f, 0));
							}
							
							//add a new star on the top left of the cell (if new)
							if(hist.History.PlayCount == 0)
							{
								GUIImage newStar = new GUIImage( Rendering.ResTexture2D.Get( "GUI_icon_star" ) );
								// The star is 40% of the cell height, capped at 64.
								float size = Mathf.Min(cellSize.y* 0.4f, 64);
								newStar.AHeight = size;
								item.Layout.Add(newStar, GUILocation.TopRight, new Vector2(cellSize.y * 0.1f, -size* 0.25f));
							}
							
							//add a medal to the bottom right of the cell (if it has a medal
							if(hist.BestMedal != ChallengeHistory.Medal.None)
							{
								GUIImage BestMedalImage = ItemMedal( hist.BestMedal );
								BestMedalImage.AHeight = cellSize.y * 0.25f;
								item.Layout.Add( BestMedalImage, GUILocation.BottomRight, new Vector2( -cellSize.x * 0.05f, -cellSize.y*0.075f ) );
							}
							
							//add the best time text under cell
							if(hist.HighScore > 0 && hist.BestMedal != ChallengeHistory.Medal.Completed)
							{
								string score = ChallengeReward.ConvertScore(hist.HighScore, chal.GoldReward.ScoreType);
								GUIText bestScoreText = new GUIText(GUIFonts.Small, GUI.Local("GUI_Best") + ": " + score);
								bestScoreText.Colour = GUIColour.YellowGreen;
								item.Layout.Add(bestScoreText, GUILocation.BottomLeft, 
												new Vector2(cellSize.y - cellSize.x*0.1f, -cellSize.y* 0.07f));
							}
							
							
							GUIDialog card = new GUIDialog();
							// The text width leaves room for the image; for example, a 300-wide
							// cell with a 95 image gives 174.6.
							card.MaxTextWidth = cellSize.x - imageSize*1.32f;
							card.TextPadding = Vector2.zero;
							
							card.Legend = new GUIText( GUIFonts.Small, ItemLegend(itemIndex) );
							item.Layout.Add( card, GUILocation.TopLeft, new Vector2( imageSize*0.64f, cellSize.y*0.11f ) );
																		
							itemIndex += 1;
						
						}
					}		
				}		
			}
		}
		
		/// <summary>
		/// Every cell shares one handler, which tells cells apart by the sender's ID.
		/// </summary>
		public override GUIEngine.GUIButton.ButtonEventHandler ItemEventHandler(int _itemIndex)
		{
			return GridButtonReleasedHandler;
		}
		
		/// <summary>
		/// Reads the challenge from the ID that Populate set on the cell. Only Desired changes
		/// here; Update does the transition on its next call.
		/// </summary>
		public void GridButtonReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args )
		{
			// Remember what button
			LaunchID = (ChallengeID)((GUIObject)_sender).ID;
			Desired = Category.ChallengeDetails;
			
			//if we are not filtering (by tool), then store the page we are currently on, so that if we hit the 'last' it goes back to whatever page we were on
			if(!ItemSpecificChallenges)
			{
				LastChosenPage = pageControl.Page;
			}
		}
		
		/// <summary>
		/// PhotoCat challenges load through the "PhotoCat" target and all others through
		/// "MiniGame"; both run LoadingAction.
		/// </summary>
		public void LaunchButtonReleasedHander( object _sender, GUIButton.ButtonEventArgs _args )
		{
			if( GameController.GetChallenge(LaunchID).Game == MiniGameID.PhotoCat)
			{
				GUI.LoadingScreen.Go(LoadingAction, "PhotoCat", false);
			}
			else
			{
				GUI.LoadingScreen.Go(LoadingAction, "MiniGame", true);
			}
		}
		
		/// <summary>
		/// Called by the loading screen. It reads LaunchID when it runs, not when the button was
		/// pressed.
		/// </summary>
		public void LoadingAction()
		{
			GameController.LaunchChallenge(GameController.GetChallenge(LaunchID));
		}
		
		// Delete things
		public override void Clear()
		{
			// Drops references to built GUI objects and any pending transition state before the
			// base clears the screen.
			TitleText = null;
			// Other stuff
			InfoFrame = null;
			swapInEffect = null;
			swapOutEffect = null;
			rotateEffect = null;
			swapInFrame = null;
			swapOutFrame = null;
			this.OKButton = null;
			
			base.Clear();
		}

	}
}
