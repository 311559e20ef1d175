/*
 * Builds the pause menu shown during a minigame. On each inbound transition it rebuilds the root
 * with optional restart, options and exit buttons, slides them in one after another, and adds a
 * wobbling play button that unshows the screen. Exit and restart ask for confirmation in a popup
 * while a challenge is set, otherwise they act at once. Both then run their work behind the
 * loading screen. The effects array is filled in OnInboundBegin and read in OnOutboundBegin, so
 * the inbound step must run first.
 */
using System;
using UnityEngine;
using GameCodeShared;
using Rendering;
using GUIEngine;

namespace FrontEnd
{
		/// <summary>
		/// Minigame Pause Menu
		/// </summary>
		public class MiniGamePause : FrontEndScreen
		{
				/// <summary>
				/// The menu.
				/// </summary>
				public GUIContainer Menu;
				/// <summary>
				/// One slide effect per menu child, indexed in the same order as Menu.Children.
				/// </summary>
				private GUIWobblySlideEffect[] effects;
				private GUIBasicEffect playButtonEffect;

				/// <summary>
				/// Initializes a new instance of the <see cref="MiniGamePause"/> class.
				/// </summary>
				public MiniGamePause (string _name)
						: base (_name)
				{
				}

				public override void Init ()
				{
						base.Init ();
				}

				/// <summary>
				/// Trick whistle is matched first, then inclusive ID ranges for balls (small
				/// through large), flying discs and skipping ropes; any other item gets the generic
				/// exit label.
				/// </summary>
				private string GetExitText() {
					switch(MiniGameSetup.PlayItem) {
					case UnlockableItemID.Trick_Whistle:
						return GUI.Local("GUI_StopDoingTricks");
					}
					UnlockableItemID item = MiniGameSetup.PlayItem;
					if (item >= IDs.FirstSmallBall && item <= IDs.LastLargeBall)
						return GUI.Local("GUI_StopPlayingWithBall");
					if (item >= IDs.FirstFlyingDisc && item <= IDs.LastFlyingDisc)
						return GUI.Local("GUI_StopPlayingWithDisc");
					if (item >= IDs.FirstSkippingRope && item <= IDs.LastSkippingRope)
						return GUI.Local("GUI_StopSkipping");
				return GUI.Local("GUI_EXIT_INTERACTION");
			}

				/// <summary>
				/// Called when [begin inbound transition].
				/// </summary>
				public override void OnInboundBegin ()
				{
						// Clearing the root makes every inbound transition rebuild the menu, so
						// the current Challenge and PlayItem are picked up each time.
						Root.Clear ();
						Menu = new GUIContainer ();

						GUIButton	optionsButton = new GUIButtonToShowScreen (GUI.HelpAndOptionsScreen, GUI.Local ("GUI_Options"));
						// No target screen is given here; the released handler decides where to
						// go.
						GUIButton exitInteractionButton = new GUIButtonToShowScreen(null,GetExitText());
						exitInteractionButton.ButtonReleased += this.exitInteractionButton_Released;

            // Restart is added before options and exit, so when present it takes the top grid row.
            if(MiniGameSetup.Challenge != null)
            {
						    GUIButton restartInteractionButton = new GUIButtonToShowScreen(null,GUI.Local("GUI_RESTART_CHALLENGE"));
						    restartInteractionButton.ButtonReleased += this.restartInteractionButton_Released;
                Menu.Add(restartInteractionButton);
            }
		
						Menu.Add (optionsButton);
						Menu.Add (exitInteractionButton);

						// Rows equal the child count (two without a challenge, three with one) in
						// a single column, spaced by a fraction of screen height.
						Menu.Layout = new GridLayout (Menu.Children.Count, 1, new Vector2 (0, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));
						Root.Layout.Add (Menu, GUILocation.Centre);

						//Show each children in with a progressive delay.
						effects = new GUIWobblySlideEffect[Menu.Children.Count];
						// Indexed by i & 1, so buttons alternate sides: with three buttons, the
						// first and third slide in from the left edge and the second from the
						// right.
						float[] inDirections = new float[2] { -GUI.Bounds.Width, GUI.Bounds.Width };
						float[] outDirections = new float[2] { 10, -10 };
						for (int i = 0; i < Menu.Children.Count; i++) {
								effects [i] = new GUIWobblySlideEffect (new Vector2 (inDirections [i & 1], 0), Vector2.zero, new Vector2 (outDirections [i & 1], 0));
								Menu.Children [i].AddEffect (effects [i]);
								// Staggered start: the third button begins 0.12 after the first.
								effects [i].SetDelays (i * 0.06f);
						}

						BackButton = new GUIButtonToUnshowScreen (new GUIImage (ResTexture2D.Get ("GUI_Play")));
						Root.Layout.Add (BackButton, GUILocation.TopLeft, new Vector2 (GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

						for (int i = 0; i < effects.Length; i++) {
								effects [i].Reshow ();
						}

						//The back button is simply a Play button with a slight movement effect.
						playButtonEffect = new GUIBasicEffect ();
						// A forever duration with zero in and out keeps the nudge running; each
						// 1.2 cycle moves 5 left, 5 right and back to rest.
						playButtonEffect.SetDurations (0, GUIEffect.Forever, 0);
						playButtonEffect.SetKeyTranslations (new Vector2[] { Vector2.zero,			   
							new Vector2 (-5, 0),
							new Vector2 (5, 0), Vector2.zero  });
						playButtonEffect.SetCycleTime (1.2f);
						BackButton.AddEffect (playButtonEffect);
						playButtonEffect.Show ();

						base.OnInboundBegin ();
				}

				/// <summary>
				/// Called when [begin outbound transition].
				/// </summary>
				public override void OnOutboundBegin ()
				{
						for (int i = 0; i < effects.Length; i++) {
								effects [i].Hide ();
						}

						base.OnOutboundBegin ();
				}

				public void exitInteractionButton_Released(object _sender, GUIButton.ButtonEventArgs _args)
				{
					if (MiniGameSetup.Challenge != null)
					{
						// The OK handler is passed in so one popup builder serves both exit and
						// restart.
						GUI.ShowPopup (BuildExitInteractionPopup ("GUI_Exit_Challenge_Confirmation", OKButton_ButtonReleased_Exit));
						return;
					}
					OKButton_ButtonReleased_Exit(_sender,_args);
				}

				public void restartInteractionButton_Released(object _sender, GUIButton.ButtonEventArgs _args)
				{
          if(MiniGameSetup.Challenge != null)
          {
				        GUI.ShowPopup (BuildExitInteractionPopup ("GUI_Restart_Confirmation_Unsaved_Progress", OKButton_ButtonReleased_Restart));
              return;
          }
					// Restart only exists when a challenge was set at build time, so this direct
					// path runs only if it was cleared since.
					OKButton_ButtonReleased_Restart(_sender,_args);
				}

				public void OKButton_ButtonReleased_Exit (object _sender, GUIButton.ButtonEventArgs _args)
				{
						// Go Back to HomeScreen
						GUI.LoadingScreen.Go (() =>
            {
              LevelLoader.LoadLevel("MainInteraction");
						}, GUI.HomeScreen, true);
				}

				public void OKButton_ButtonReleased_Restart(object _sender, GUIButton.ButtonEventArgs _args)
				{
          GUI.LoadingScreen.Go(()=>
          {
            // Challenge is read when the loading screen runs this, not when the button was
            // pressed.
            GameController.LaunchChallenge(MiniGameSetup.Challenge);
          },GUI.MiniGameScreen, true);
				}

				private GUIContainer BuildExitInteractionPopup (string _messageID, GUIButton.ButtonEventHandler _okHandler)
				{
						GUIContainer popup = new GUIContainer ();

						// Create the dialog box
						GUIDialog dialog = new GUIDialog ();
						dialog.MaxTextWidth = GUI.Bounds.Width * 0.6f;
						dialog.Legend = new GUIEngine.GUIText (GUIFonts.Medium, GUI.Local (_messageID));
						dialog.Legend.Colour = GUIColour.YellowGreen;

						// Create the Yes button and sign up for its events
						StandardButton yesButton = new OKButton ();
						yesButton.ButtonReleased += _okHandler;

						// Create the No button, and attach it to the back button
						StandardButton noButton = new CancelButton ();
						// No only unshows the top screen, closing the popup without acting.
						noButton.ButtonReleased += delegate(object _s, GUIButton.ButtonEventArgs _args) {
							GUI.ScreenManager.UnshowScreen ();
						};
						// Hide the widget if the system flags an emergency back
						GUI.DeclarePopupBackButton (noButton);

						// Layout the popup
						popup.Layout.ABorder = new Vector2 (GUI.Bounds.Width * 0.075f, GUI.Bounds.Height * 0.1f);
						popup.Layout.Begin ();
						popup.Layout.Add (dialog, GUILocation.Top);
						popup.Layout.Add (yesButton, GUILocation.BottomRight);
						popup.Layout.Add (noButton, GUILocation.BottomLeft);
						popup.Layout.End ();

						popup.Background = new GUIImageFramed (ResTexture2D.Get ("GUI_dialog_blue"), 12, 16);
						return popup;
				}
		}
}
