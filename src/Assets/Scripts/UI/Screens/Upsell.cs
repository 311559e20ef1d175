/*
 * A purchase prompt for trial mode. Init builds the background, logo, two text panels and the buy
 * and exit buttons once. OnInboundBegin decides what appears: the back button only when this
 * screen is not the root, and the exit button only when the caller set WithExitGameButton. Update
 * leaves the screen automatically once trial mode has ended.
 */
using GUIEngine;
using Rendering;
using GameCodeShared;
using UnityEngine;
using FrontEnd;

namespace FrontEnd
{
	public class Upsell : FrontEndScreen
	{
		/// <summary>
		/// One-shot request for the exit button. It is cleared in OnInboundBegin, so each showing
		/// that needs the button must set it again.
		/// </summary>
		public bool WithExitGameButton;

		private GUIDialog HypeTitle;
		private GUIDialog Hype;
		private GUIContainer Bottom;
		private StandardButton BuyNow;
		private StandardButton ExitGame;
		private GUIButtonToUnshowScreen	backButton;

		public Upsell( string _name ) : base(_name) { }

		/// <summary>
		/// True only in trial mode once the rank is above 1. For example, rank 2 in a trial counts
		/// as done.
		/// </summary>
		public static bool TrialGameDone
		{
			get { return GameController.IsTrialMode && XPManager.CurrentRank > 1u; }
		}

		public override void Init()
		{
			base.Init();

			GUIImage	background = new GUIImage(ResTexture2D.Get("SplashScreen1"));
			background.ASize = new Vector2(GUI.Bounds.Width, GUI.Bounds.Height);
			Root.Background = background;

			GUIImage	klogo = new GUIImage(ResTexture2D.Get("KmalsLogo"));
			klogo.AWidth = GUI.Bounds.Width * 0.45f;
			Root.Layout.Add(	klogo,	GUILocation.Top,		new Vector2(0.0f, GUI.Bounds.Height * 0.03f));

			backButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(backButton, GUILocation.TopLeft, new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f));

			Hype = new GUIDialog();
			Hype.TextPadding = new Vector2(32.0f, 32.0f);
			Hype.MaxTextWidth = GUI.Bounds.Width;
			Hype.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12.0f, 16.0f);
			Hype.Background.Colour = GUIColour.Black;
			Hype.Background.Alpha = 0.45f;
			Hype.Legend = new GUIText(GUIFonts.Small, GUI.Local("GUI_UPSELL_HYPE2_IOS"));

			Root.Layout.Add(Hype, GUILocation.Bottom, new Vector2(0f, -GUI.Bounds.Height * 0.15f));

			HypeTitle = new GUIDialog();
			HypeTitle.TextPadding = new Vector2(32.0f, 32.0f);
			HypeTitle.MaxTextWidth = GUI.Bounds.Width;
			HypeTitle.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12.0f, 16.0f);
			HypeTitle.Background.Colour = GUIColour.Black;
			HypeTitle.Background.Alpha = 0.45f;
			HypeTitle.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_UPSELL_HYPE1"));
			HypeTitle.Legend.Colour = GUIColour.Yellow;

			Root.Layout.Add(HypeTitle, GUILocation.Bottom, new Vector2(0, -GUI.Bounds.Height * 0.53f));

			Bottom = new GUIContainer();
			Bottom.RSize = new Vector2(0.9f, 0.15f);
			Root.Layout.Add(Bottom, GUILocation.Bottom);

			BuyNow = new StandardButton(
					new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01"), 16, 14),
					new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14));
			BuyNow.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_PURCHASE_GAME"));
			BuyNow.TextPadding = GUI.MenuButtonTextPadding;
			BuyNow.ButtonReleased += BuyNowReleasedHandler;

			ExitGame = new StandardButton(
					new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01"), 16, 14),
					new GUIImageFramed(ResTexture2D.Get("GUI_BlueBox01Highlight"), 16, 14));
			ExitGame.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_EXIT_GAME"));
			ExitGame.TextPadding = GUI.MenuButtonTextPadding;
			ExitGame.ButtonReleased += ExitGameReleasedHandler;
		}

		public override void OnInboundBegin()
		{
			// When this screen is the root there is nothing to return to, so the back button is
			// hidden, made non-interactive and not registered as BackButton.
			backButton.Interactive = backButton.Visible = !(ScreenManager.RootScreen == this);
			BackButton = backButton.Visible ? backButton : null;

			// Bottom is cleared first so buttons from a previous showing are not added twice.
			Bottom.Clear();
			if(WithExitGameButton)
			{
				Bottom.Layout.Add(BuyNow, GUILocation.CentreLeft);
				Bottom.Layout.Add(ExitGame, GUILocation.CentreRight);
			}
			else
			{
				Bottom.Layout.Add(BuyNow, GUILocation.Centre);
			}
			WithExitGameButton = false;

			base.OnInboundBegin();
		}

		public override void Update( GUIUpdateContext _context )
		{
			// Checked every frame while fully shown. As the root, the screen replaces itself with
			// the main menu; otherwise it pops back to the previous screen.
			if (State == GUIEffectState.Shown && !GameController.IsTrialMode)
			{
				if( ScreenManager.RootScreen == this )
				{
					ScreenManager.ShowScreenAsRoot(GUI.MainMenuScreen);
				}
				else
				{
					ScreenManager.UnshowScreen();	
				}
			}
			base.Update(_context);
		}

		/// <summary>
		/// Both button handlers hand off directly to GUI, which performs the purchase or the exit.
		/// </summary>
		public void BuyNowReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args)
		{
			GUI.BuyFullGame();
		}

		public void ExitGameReleasedHandler( object _sender, GUIButton.ButtonEventArgs _args)
		{
			GUI.ReallyExitGame();
		}
	}
}
