/*
 * Builds the help and options menu. It has a two-column grid of buttons that slide in from
 * alternating sides, a how-to-play button on one side of the grid and, outside the "KR" region
 * format, an extra button on the other side. The layout is built once in Init. OnInboundBegin and
 * OnOutboundBegin replay the slide effects on each entry and exit. Deleting the save goes through
 * a confirmation popup that resets the game behind a loading screen. The how-to-play button fills
 * GenericHelp's static data just before opening it.
 */
using System;
using UnityEngine;

using System.Xml.Serialization;

using GUIEngine;
using GameCodeShared;

////////////////////////////

namespace FrontEnd
{
	public class HelpAndOptions : FrontEndScreen 
	{
        private GUIContainer menu;
        private GUIWobblySlideEffect[] effects;
        private GUIWobblySlideEffect helpEffect;
		private GUIWobblySlideEffect sixthButtonEffect;
		private static Loading.UserAction du;
		
		public HelpAndOptions(string _name) : base(_name)
        {
        }

        public override void Init()
        {
			// Stays null in the "KR" region, where no extra button is built; the inbound and
			// outbound handlers check for that.
			sixthButtonEffect = null;
            string currentRegion = DeviceSettings.RegionFormat;
		    // In the "KR" region, the grid holds six buttons, including the extra one and an
		    // additional about screen. Elsewhere, the grid holds four and the extra button sits
		    // outside it.
		    if (currentRegion == "KR")
		    {
                menu = new GUIContainer();
                menu.Add(new GUIButtonToShowScreen(GUI.AboutScreen, GUI.Local("GUI_About")));
                menu.Add(new GUIButtonToShowScreen(GUI.ViewCreditsScreen));
                menu.Add(new GUIButtonToShowScreen(GUI.AudioOptionsScreen, GUI.Local("GUI_Settings")));
				menu.Add(DeleteSaveButton("GUI_Delete_Save"));
                menu.Add(new GUIButtonToShowScreen(GUI.XboxKinectimalsHypeScreen, GUI.Local("GUI_KINECT_UPSELL_TITLE")));
				menu.Add(new GUIButtonToShowScreen(GUI.About_koScreen, GUI.Local("GUI_About_Ko")));
				
		    }
            else
            {
                menu = new GUIContainer();
                menu.Add(new GUIButtonToShowScreen(GUI.AboutScreen, GUI.Local("GUI_About")));
                menu.Add(new GUIButtonToShowScreen(GUI.ViewCreditsScreen));
                menu.Add(new GUIButtonToShowScreen(GUI.AudioOptionsScreen, GUI.Local("GUI_Settings")));
				menu.Add(DeleteSaveButton("GUI_Delete_Save"));
                
            }
		    Vector2 shiftK;

		    if (currentRegion == "KR")
		    {
			    // Shifts the grid and the buttons placed around it by 8% of screen height in the
			    // "KR" region only.
			    shiftK = new Vector2(0, GUI.Bounds.Height * 0.08f);
		    }
		    else
		    {
			    shiftK = Vector2.zero;
		    }

		    // Two columns with count/2 rows: six buttons give three rows and four give two. This
		    // assumes an even count.
		    GridLayout glayout = new GridLayout( menu.Children.Count/2, 2, new Vector2(0, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));

		    menu.Layout = glayout;
		    Root.Layout.Add(menu, GUILocation.Centre, shiftK);

		    float[] dx = new float[] {-GUI.Bounds.Width, GUI.Bounds.Width};
		    float[] angles = new float[] {10, -10};

		    effects = new GUIWobblySlideEffect[menu.Children.Count];
		    for (int i = 0; i < menu.Children.Count; ++i)
		    {
			    // i&1 alternates the direction: even children enter from the left tilted 10, odd
			    // ones from the right tilted -10. Each child starts 0.06 s after the previous one.
			    effects[i] = new GUIWobblySlideEffect(new Vector2(dx[i&1], 0), Vector2.zero, new Vector2(angles[i&1], 0));
			    menu.Children[i].AddEffect(effects[i]);
			    effects[i].SetDelays(i * 0.06f);
		    }

		    GUIButtonToShowScreen btnHelp = new ButtonToShowHelp("GUI_HOW_TO_PLAY");

		    // Placed half the grid height plus half a cell from the centre, just past one edge of
		    // the grid.
		    Root.Layout.Add(btnHelp, GUILocation.Centre, new Vector2(0, -(menu.Size.y * 0.5f + glayout.CellSize.y * 0.5f)) + shiftK);

		    helpEffect = new GUIWobblySlideEffect(new Vector2(0, -GUI.Bounds.Height), Vector2.zero, Vector2.zero);
		    helpEffect.SetDelays(0.25f);
		    btnHelp.AddEffect(helpEffect);

		    if (currentRegion != "KR")
		    {
			    GUIButtonToShowScreen btnSixth = new GUIButtonToShowScreen(GUI.XboxKinectimalsHypeScreen, GUI.Local("GUI_KINECT_UPSELL_TITLE"));

			    // Mirrors the help button's offset, so it sits just past the opposite edge of the
			    // grid.
			    Root.Layout.Add(btnSixth, GUILocation.Centre, new Vector2(0, (menu.Size.y * 0.5f + glayout.CellSize.y * 0.5f)) + shiftK);

			    sixthButtonEffect = new GUIWobblySlideEffect(new Vector2(0, GUI.Bounds.Height), Vector2.zero, Vector2.zero);
			    sixthButtonEffect.SetDelays(0.25f);
			    btnSixth.AddEffect(sixthButtonEffect);
		    }

		    BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0));
			
			base.Init();
		}
		
		
		
		
		private GUIContainer BuildDeleteSavePopup()
		{
			GUIContainer result = new GUIContainer();
		
			GUIDialog text = new GUIDialog();
			text.MaxTextWidth = GUI.Bounds.Width * 0.6f;
			text.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_Delete_Save_Confirmation_Message"));
			text.Legend.Colour = GUIColour.YellowGreen;	//brilliant green
			
			StandardButton OKButton = new StandardButton(StandardButton.DefaultSize,
							new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground")),
							new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")),
							new GUIImage(Rendering.ResTexture2D.Get("GUI_icon_tick")));

			OKButton.ButtonReleased += new GUIButton.ButtonEventHandler(OKButton_ButtonReleased);
			
			StandardButton cancelButton = new StandardButton(StandardButton.DefaultSize,
								new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground")),
								new GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")),
								new GUIImage(Rendering.ResTexture2D.Get("GUI_Cross")));
			// Cancel unshows the top screen, which closes the popup.
			cancelButton.ButtonReleased += (object _s, GUIButton.ButtonEventArgs _args) => { this.ScreenManager.UnshowScreen(); } ;
			// Declared as the popup's back button.
			GUI.DeclarePopupBackButton(cancelButton);
			result.Layout.ABorder = new Vector2(GUI.Bounds.Width*0.075f, GUI.Bounds.Height*0.1f);
			result.Layout.Begin();
			result.Layout.Add(text, GUILocation.Top);
			result.Layout.Add(OKButton, GUILocation.BottomRight);
			result.Layout.Add(cancelButton, GUILocation.BottomLeft);
			result.Layout.End();
			
			result.Background = new GUIImageFramed(Rendering.ResTexture2D.Get("GUI_dialog_blue"), 12, 16);
			
			return result;
		}
		
		
		public void OKButton_ButtonReleased(object _sender, EventArgs _args)
		{
			// Resets the game and reloads the "MainMenu" scene behind the loading screen, then
			// goes to the main menu screen.
			GUI.LoadingScreen.Go(
							() => { 
								GameCodeShared.GameController.ResetGame();
								Application.LoadLevel("MainMenu");
							},
							GUI.MainMenuScreen,
							true);
		}
		
		public void deleteSaveBtn_ButtonReleased(object _sender, EventArgs _args)
		{
			GUIContainer popup = BuildDeleteSavePopup();
			GUI.ShowPopup(popup);
		}
		
		/// <summary>
		/// Replays every slide-in each time the screen is entered.
		/// </summary>
		public override void OnInboundBegin()
		{
            for (int i = 0; i < effects.Length; ++i)
            {
                effects[i].Reshow();
            }

            if (helpEffect != null)
            {
                helpEffect.Reshow();
            }
			if (sixthButtonEffect != null)
			{
				sixthButtonEffect.Reshow();
			}
			base.OnInboundBegin();
		}

		public override void OnOutboundBegin()
		{
            for (int i = 0; i < effects.Length; ++i)
            {
                effects[i].Hide();
            }
            if (helpEffect != null)
            {
                helpEffect.Rehide();
            }
			if (sixthButtonEffect != null)
			{
				sixthButtonEffect.Rehide();
			}
			base.OnOutboundBegin();
		}
		
		private StandardButton DeleteSaveButton(string _nameID)
		{
			StandardButton btn = new StandardButton();
			btn.Legend = new GUIText(GUIFonts.Medium, GUI.Local(_nameID));
			btn.ButtonReleased += new GUIButton.ButtonEventHandler(this.deleteSaveBtn_ButtonReleased);
			return btn;
		}
		

        /// <summary>
        /// Button for adding to the bottom of main menu to show how to play page
        /// </summary>
        class ButtonToShowHelp : GUIButtonToShowScreen
        {
            public ButtonToShowHelp(string _legend) : base(GUI.GenericHelpScreen, GUI.Local(_legend)) {}

            /// <summary>
            /// Builds the six how-to-play entries when the button is released. HelpData is assigned
            /// first because its setter resets ResourceGroup and KeepPause. KeepPause is then set
            /// to true, so the GUI stays paused after leaving the help screen. Nothing is built
            /// when Show is null.
            /// </summary>
            public override void ReleasedHandler(System.Object _sender, GUIButton.ButtonEventArgs _args)
            {
                if (Show != null)
                {
					GenericHelpData data = new GenericHelpData("GUI_HOW_TO_PLAY");
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_STROKING_TITLE", "GUI_HTP_STROKING_DESCRIPTION", "GUI_Help_Stroking_Icon", "GUI_Help_Stroking_Detail")); 
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_CHALLENGE_TITLE", "GUI_HTP_CHALLENGE_DESCRIPTION", "GUI_Help_Challenge_Icon", "GUI_Help_Challenge_Detail")); 
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_INVENTORY_TITLE", "GUI_HTP_INVENTORY_DESCRIPTION", "GUI_Help_Inventory_Icon", "GUI_Help_Inventory_Detail")); 
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_BATHTIME_TITLE", "GUI_HTP_BATHTIME_DESCRIPTION", "GUI_Help_BathTime_Icon", "GUI_Help_BathTime_Detail")); 
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_PLAY_TITLE", "GUI_HTP_PLAY_DESCRIPTION", "GUI_Help_Play_Icon", "GUI_Help_Play_Detail")); 
					data.HelpItems.Add(new GenericHelpData.HelpEntry("GUI_HTP_PLAYERCERTIFICATE_TITLE", "GUI_HTP_PLAYERCERTIFICATE_DESCRIPTION", "GUI_Help_Certificate_Icon", "GUI_Help_Certificate_Detail")); 

                    GenericHelp.HelpData = data;
                    GenericHelp.ResourceGroup = "GUIHelp";
                    GenericHelp.KeepPause = true;
                }
                base.ReleasedHandler(_sender, _args);
            }
        }
	}
}
