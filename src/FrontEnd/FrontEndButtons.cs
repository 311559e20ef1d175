/*
 * Defines the front-end's menu buttons, a base class for its screens, and static holders for
 * sounds, fonts and style values. StandardButton builds its idle and highlight images and
 * subscribes three virtual handlers to the button's held, unheld and released events. While held,
 * the button narrows slightly and shows the highlight image; on release it plays a click sound.
 * Subclasses override ReleasedHandler to show, pop or root a screen, load a level, buy the game or
 * exit. Most call base.ReleasedHandler last, so the click sound comes after their action.
 * FrontEndScreen adds itself to GUI.ScreenManager as soon as it is constructed.
 */
using UnityEngine;
using GameCodeShared;
using GUIEngine;
using Rendering;


namespace FrontEnd
{
	/// <summary>
	/// Each constructor subscribes the handlers through delegates to virtual methods, so a subclass
	/// override is the one that runs when the event fires.
	/// </summary>
	public class StandardButton : GUIButton
	{
		/// <summary>
		/// BackgroundImg is the idle image that UnheldHandler restores, and HighlightImg replaces
		/// it while the button is held; either may stay null depending on the constructor used.
		/// </summary>
		public GUIImage BackgroundImg;
		public GUIImage HighlightImg;
		public GUIImage IconImg;
		
		/// <summary>
		/// When this is null, ReleasedHandler falls back to GUISounds.ButtonBleep.
		/// </summary>
		public AudioClip ReleasedSound;

		public StandardButton ()
			: base()
		{
			this.BackgroundImg = new GUIImageFramed(GUI.ButtonBackground);
			this.HighlightImg  = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
			
			// Background starts as the idle image; the held and unheld handlers switch it between
			// the two images.
			this.Background = BackgroundImg;
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
		}
		public StandardButton (string _legend)
			: base()
		{
			this.BackgroundImg = new GUIImageFramed(GUI.ButtonBackground);
			this.HighlightImg  = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
			
			this.Background = BackgroundImg;
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
			
			this.Legend = new GUIText(GUIFonts.Medium, _legend);
		}
		/// <summary>
		/// A non-null image is wrapped in a new GUIImage built from it, and a null one falls back
		/// to the framed default textures, so both image fields always end up set.
		/// </summary>
		public StandardButton (GUIImage _background, GUIImage _highlight)
			: base()
		{
			if (_background != null)
			{
				this.BackgroundImg = new GUIImage(_background);
			}
			else
			{
				this.BackgroundImg = new GUIImageFramed(GUI.ButtonBackground);
			}
			if (_highlight != null)
			{
				this.HighlightImg  = new GUIImage(_highlight);
			}
			else
			{
				this.HighlightImg  = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
			}
			
			this.Background = BackgroundImg;
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
		}
		/// <summary>
		/// ASize is assigned first because the icon height is derived from it. With DefaultSize at
		/// a screen height of 720, the button is 120 by 120 and the icon is 60 high.
		/// </summary>
		public StandardButton (Vector2 _size, GUIImage _background, GUIImage _highlight, GUIImage _icon)
			: base()
		{
			this.ASize  = _size;
			
			if (_background != null)
			{
				this.BackgroundImg = new GUIImage(_background);
			}
			else
			{
				this.BackgroundImg = new GUIImageFramed(GUI.ButtonBackground);
			}
			if (_highlight != null)
			{
				this.HighlightImg  = new GUIImage(_highlight);
			}
			else
			{
				this.HighlightImg  = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
			}
			
			this.Background = BackgroundImg;
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
			
			if (_icon != null)
			{
				this.IconImg   = new GUIImage(_icon);
				this.IconImg.AHeight = this.ASize.y*0.5f;
				this.Layout.Add(this.IconImg, GUILocation.Centre);
			}
		}
		/// <summary>
		/// Leaves BackgroundImg and HighlightImg null, so the held and unheld handlers only change
		/// the scale and never swap images. Here the icon takes the full button height.
		/// </summary>
		public StandardButton (Vector2 _size, GUIImage _icon)
			: base()
		{
			this.ASize = _size;
			
			if (_icon != null)
			{
				this.IconImg   = new GUIImage(_icon);
				this.IconImg.AHeight = this.ASize.y;
				this.Layout.Add(this.IconImg, GUILocation.Centre);
			}
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
		}
		/// <summary>
		/// The given size goes to the icon, not the button, and no background images are set.
		/// </summary>
		public StandardButton (float _xsize, float _ysize, GUIImage _icon)
			: base()
		{
			if (_icon != null)
			{
				this.IconImg   = new GUIImage(_icon);
				this.IconImg.ASize = new Vector2(_xsize, _ysize);
				this.Layout.Add(this.IconImg, GUILocation.Centre);
			}
			
			this.ButtonHeld     += new ButtonEventHandler(this.HeldHandler);
			this.ButtonUnheld   += new ButtonEventHandler(this.UnheldHandler);
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
		}


		/// <summary>
		/// A square whose side is one sixth of the GUI bounds height, recomputed on each read; a
		/// height of 720 gives 120 by 120.
		/// </summary>
		public static Vector2 DefaultSize
		{
			get
			{
				return new Vector2(GUI.Bounds.Height/6.0f, GUI.Bounds.Height/6.0f);
			}
		}
		
		
		/// <summary>
		/// The x scale of 0.98 makes the button slightly narrower while its height stays the same.
		/// SetBackground is called after Background is assigned, and it is called even when no
		/// highlight exists.
		/// </summary>
		public virtual void HeldHandler (object _sender, ButtonEventArgs _args)
		{
			this.LocalTransform.Scale = new Vector2(0.98f, 1.00f);
			if (this.HighlightImg != null)
			{
				this.Background = this.HighlightImg;
			}
			this.SetBackground();
		}

		/// <summary>
		/// Restores full scale and the idle image. The null check means a button built without
		/// images keeps its current Background.
		/// </summary>
		public virtual void UnheldHandler (object _sender, ButtonEventArgs _args)
		{
			this.LocalTransform.Scale = new Vector2(1.00f, 1.00f);
			if (this.BackgroundImg != null && this.Background != this.BackgroundImg)
			{
				this.Background = this.BackgroundImg;
			}
			this.SetBackground();
		}
		
		/// <summary>
		/// Subclasses call this after their own action, so the sound plays once the navigation or
		/// purchase call has returned.
		/// </summary>
		public virtual void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			if (this.ReleasedSound != null)
			{
				GUI.PlayOneShot(this.ReleasedSound);
			}
			else
			{
				GUI.PlayOneShot(GUISounds.ButtonBleep);
			}
		}
	}
	
	/// <summary>
	/// Tick icon on the banner background at the default size.
	/// </summary>
	public class OKButton : StandardButton
	{
		public OKButton ()
			: base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_icon_tick")))
		{
		}
	}

	public class CancelButton : StandardButton
	{
		public CancelButton ()
			: base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")), new GUIImage(ResTexture2D.Get("GUI_Cross")))
		{
		}
	}

	public class GUIButtonToShowScreen : StandardButton
	{
		/// <summary>
		/// When Show is null, releasing does no navigation but still plays the sound.
		/// </summary>
		public GUIScreen Show;

		public GUIButtonToShowScreen (GUIScreen _screen)
			: base()
		{
			// The legend is the localised text looked up by the screen's name.
			this.Init(_screen, GUI.Local(_screen.Name));
		}
		public GUIButtonToShowScreen (GUIScreen _screen, string _legend)
			: base()
		{
			this.Init(_screen, _legend);
		}
		public GUIButtonToShowScreen (GUIScreen _screen, Vector2 _asize, GUIImage _background, GUIImage _highglight, GUIImage _icon)
			: base(_asize, _background, _highglight, _icon)
		{
			// A null legend means only the icon is shown.
			this.Init(_screen, null);
		}
		
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			if (this.Show != null)
			{
				GUI.ScreenManager.ShowScreen(this.Show);
			}
			
			base.ReleasedHandler(_sender, _args);
		}
		
		private void Init (GUIScreen _screen, string _legend)
		{
			this.Show = _screen;
			
			// TextPadding is set in every case, but a legend is created only for non-null text.
			this.TextPadding = GUI.MenuButtonTextPadding;
			if (_legend != null)
			{
				this.Legend = new GUIText(GUIFonts.Medium, _legend);
			}
		}
	}
	
	/// <summary>
	/// Pops the current screen through UnshowScreen, then plays the base sound.
	/// </summary>
	public class GUIMenuButtonToUnShowScreen : StandardButton
	{
		public GUIMenuButtonToUnShowScreen (string _legend)
			: base()
		{
			this.TextPadding = GUI.MenuButtonTextPadding;
			if (_legend != null)
			{
				this.Legend = new GUIText(GUIFonts.Medium, _legend);
			}
		}
		
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			GUI.ScreenManager.UnshowScreen();
			
			base.ReleasedHandler(_sender, _args);
		}
	}
	
	/// <summary>
	/// The single-argument constructor passes _screen.Name as the legend as it is, without the
	/// GUI.Local lookup that the base single-argument constructor uses. Deactivate runs after the
	/// base setup.
	/// </summary>
	public class GUIButtonToShowScreen_Inactive : GUIButtonToShowScreen
	{
		public GUIButtonToShowScreen_Inactive (GUIScreen _screen)
			: base(_screen, _screen.Name)
		{
			this.Deactivate();
		}
		public GUIButtonToShowScreen_Inactive (GUIScreen _screen, string _legend)
			: base(_screen, _legend)
		{
			this.Deactivate();
		}
		

		/// <summary>
		/// Only forwards to the base Draw.
		/// </summary>
		public override void Draw (GUIRenderContext _context)
		{
			base.Draw(_context);
		}
	}
	
	
	public class GUIButtonToPurchaseGame : StandardButton
	{
		public GUIButtonToPurchaseGame ()
			: base()
		{
			this.TextPadding = GUI.MenuButtonTextPadding;
			this.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_PURCHASE_GAME"));
		}
		public GUIButtonToPurchaseGame (Vector2 _size)
			: base()
		{
			this.ASize = _size;
			this.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_PURCHASE_GAME"));
		}

		/// <summary>
		/// The purchase is started only in trial mode, but the click sound plays in either mode.
		/// </summary>
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			if (GameController.IsTrialMode)
			{
				GUI.BuyFullGame();
			}
			
			base.ReleasedHandler(_sender, _args);
		}
	}

	
	/// <summary>
	/// Releasing passes ShowAsRoot as it is to ShowScreenAsRoot. Unlike GUIButtonToShowScreen, Init
	/// here leaves TextPadding unchanged.
	/// </summary>
	public class GUIButtonToShowScreenAsRoot : StandardButton
	{
		public GUIScreen ShowAsRoot;

		public GUIButtonToShowScreenAsRoot (GUIScreen _screen)
			: base()
		{
			this.Init(_screen, GUI.Local(_screen.Name));
		}
		public GUIButtonToShowScreenAsRoot (GUIScreen _screen, string _legend)
			: base()
		{
			this.Init(_screen, _legend);
		}
		public GUIButtonToShowScreenAsRoot (GUIScreen _screen, Vector2 _asize, GUIImage _background, GUIImage _highglight, GUIImage _icon)
			: base(_asize, _background, _highglight, _icon)
		{
			this.Init(_screen, null);
		}
		
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			GUI.ScreenManager.ShowScreenAsRoot(this.ShowAsRoot);
			
			base.ReleasedHandler(_sender, _args);
		}
		
		private void Init (GUIScreen _screen, string _legend)
		{
			this.ShowAsRoot = _screen;
			
			if (_legend != null)
			{
				this.Legend = new GUIText(GUIFonts.Medium, _legend);
			}
		}
	}
	
	

	public class GUIButtonToPlay : StandardButton
	{
		public GUIButtonToPlay ()
			: base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")), new GUIImage(ResTexture2D.Get("GUI_Play")))
		{
		}
		
		/// <summary>
		/// Does not call base, so it plays the bleep itself before acting. When the animal
		/// selection screen requires a choice, that screen is shown instead of loading the level.
		/// </summary>
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			GUI.PlayOneShot(GUISounds.ButtonBleep);

			if (!GUI.AnimalSelectionScreen.MustChoose)
			{
				GUI.LoadingScreen.Go(this.LoadingAction, "Home", true);
			}
			else
			{
				GUI.ScreenManager.ShowScreen(GUI.AnimalSelectionScreen);
			}
		}
		
		/// <summary>
		/// Callback handed to LoadingScreen.Go; it loads the MainInteraction level.
		/// </summary>
		public void LoadingAction ()
		{
			LevelLoader.LoadLevel ("MainInteraction");
		}
	}
	
	public class GUIButtonToFirstPlay : StandardButton
	{
		public GUIButtonToFirstPlay ()
			: base()
		{
			// Horizontal padding is fixed at 96, and vertical padding comes from the menu padding.
			this.TextPadding = new Vector2(96.0f, GUI.MenuButtonTextPadding.y);
			this.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_PLAY_GAME"));
		}
		public GUIButtonToFirstPlay (Vector2 _size)
			: base()
		{
			this.ASize = _size;
			this.Legend = new GUIText(GUIFonts.Medium, GUI.Local("GUI_PLAY_GAME"));
		}

		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			// Always goes to animal selection, whatever state that screen is in.
			GUI.ScreenManager.ShowScreen(GUI.AnimalSelectionScreen);
			
			base.ReleasedHandler(_sender, _args);
		}
	}

	
	public class GUIButtonToMainMenu : GUIButtonToShowScreenAsRoot
	{
		public GUIButtonToMainMenu (string _legend)
			: base(GUI.MainMenuScreen, _legend)
		{
		}

		/// <summary>
		/// The MainMenu level is loaded first; the base handler then shows GUI.MainMenuScreen as
		/// root and plays the sound.
		/// </summary>
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			LevelLoader.LoadLevel ("MainMenu");
			
			base.ReleasedHandler(_sender, _args);
		}
	}
	
	public class GUIButtonToExitGame : StandardButton
	{
		public GUIButtonToExitGame ()
			: base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")), new GUIImage(ResTexture2D.Get("GUI_Cross")))
		{
		}
		public GUIButtonToExitGame (string _legend)
			: base()
		{
			this.TextPadding = GUI.MenuButtonTextPadding;
			if (_legend != null)
			{
				this.Legend = new GUIText(GUIFonts.Medium, _legend);
			}
		}
		/// <summary>
		/// No base call, so no release sound is played before exiting.
		/// </summary>
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			GUI.ExitGame();
		}
	}
	
	
	public class GUIButtonToUnshowScreen : StandardButton
	{
		public GUIButtonToUnshowScreen ()
			: base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")),new GUIImage( ResTexture2D.Get("GUI_BackIcon")))
		{
			// Uses the back sound. When GUIDebug.HideBackButton is set, the button is both hidden
			// and made non-interactive.
			this.ReleasedSound = GUISounds.ButtonBack;
			if (GUIDebug.HideBackButton)
			{
				this.Interactive = false;
				this.Visible     = false;
			}
		}
		/// <summary>
		/// The given icon is wrapped in a new GUIImage; passing null here is not guarded against.
		/// </summary>
		public GUIButtonToUnshowScreen(GUIImage _icon)
		:base(StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")),  new GUIImage(_icon))
		{
			this.ReleasedSound = GUISounds.ButtonBack;
			if (GUIDebug.HideBackButton)
			{
				this.Interactive = false;
				this.Visible     = false;
			}
		}
		public override void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			GUI.ScreenManager.UnshowScreen();
			
			base.ReleasedHandler(_sender, _args);
		}
	}
	
	public class GUIPauseScreenButton : GUIButtonToShowScreen
	{
		public GUIPauseScreenButton (GUIScreen _screen)
			: base(_screen, StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")), new GUIImage(ResTexture2D.Get("GUI_Pause")))
		{
			this.ReleasedSound = GUISounds.ButtonBack;
			if (GUIDebug.HideBackButton)
			{
				this.Interactive = false;
				this.Visible     = false;
			}
		}
	}
	
	public class GUIHelpScreenButton : GUIButtonToShowScreen
	{
		public GUIHelpScreenButton (GUIScreen _screen)
			: base(_screen, StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")), null)
		{
			// No icon is passed, so a "?" text legend takes its place.
			this.Legend = new GUIText(GUIFonts.Medium, "?");
			this.ReleasedSound = GUISounds.ButtonBack;
			if (GUIDebug.HideBackButton)
			{
				this.Interactive = false;
				this.Visible     = false;
			}
		}
	}
	
	public class GUIBannerScreenButton : GUIButtonToShowScreen
	{
		public GUIBannerScreenButton (GUIScreen _screen, GUIImage _icon)
			: base(_screen, StandardButton.DefaultSize, new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackground")), new GUIImage(ResTexture2D.Get("GUI_ButtonBannerBackgroundHighlight")), new GUIImage(_icon))
		{
		}
	}
	
	
	/// <summary>
	/// A release calls Toggle, which is empty here and meant for subclasses to override. Unlike
	/// StandardButton, there is no sound and no held or unheld handling.
	/// </summary>
	public class ToggleButton : GUIButton
	{
		public ToggleButton ()
			: base()
		{
			this.TextPadding = Vector2.zero;
			
			this.ButtonReleased += new ButtonEventHandler(this.ReleasedHandler);
		}
		
		public virtual void ReleasedHandler (object _sender, ButtonEventArgs _args)
		{
			this.Toggle();
		}
		
		public virtual void Toggle()
		{
		}
	}
	
	
	/// <summary>
	/// The constructor registers the screen with GUI.ScreenManager, so each instance is added
	/// exactly once, at creation.
	/// </summary>
	public class FrontEndScreen : GUIFadeInOutScreen
	{
		public StandardButton BackButton;
		public bool AllowGUIAdd;

		public FrontEndScreen (string _name)
			: base(_name, GUI.Bounds)
		{
			BackButton = null;
			AllowGUIAdd = false;
			GUI.ScreenManager.AddScreen(this);
		}
		
		/// <summary>
		/// BackButton is cleared before the base Clear runs.
		/// </summary>
		public override void Clear ()
		{
			this.BackButton = null;
		
			base.Clear();
		}
	}
	
	
	/// <summary>
	/// Shared audio clips that are not assigned in this file; StandardButton and its subclasses
	/// read ButtonBleep and ButtonBack.
	/// </summary>
	public class GUISounds
	{
		public static AudioClip ButtonBleep;
		public static AudioClip ButtonBack;
		public static AudioClip ChallengeFail;
		public static AudioClip ChallengeScore;
		public static AudioClip ChallengeSuccess;
		public static AudioClip Confirm;
		public static AudioClip SelectChallenge;
		public static AudioClip SelectInventory;
		public static AudioClip SelectMap;
		public static AudioClip Swipe;
		public static AudioClip Keypress;
		public static AudioClip ShopBuy;
		public static AudioClip CameraOld;
		public static AudioClip CameraNew;
		public static AudioClip NotifierNew;
	}
	
	public class GUIFonts
	{
		static string m_script;
		
		/// <summary>
		/// The setter is internal, so only this assembly can change Script, while anyone can read
		/// it.
		/// </summary>
		public static string Script
		{
			internal set { m_script = value; }
			get { return m_script; }
		}
		
		/// <summary>
		/// Shared fonts that are not assigned in this file; the buttons here create their legends
		/// with Medium.
		/// </summary>
		public static Font Small;
		public static Font Medium;
		public static Font LargeB;
		public static Font Large;
		public static Font VeryLarge;
	}
	
	/// <summary>
	/// Shared spacing values that are not read anywhere in this file.
	/// </summary>
	public class GUIDefaultStyle
	{
		public static float ButtonSpacing = 0.04f;
		public static float BorderXOffset = 0.01f;
	}
}
