/*
 * Runs the start-up splash. On the normal path, Init builds a chain of preamble images: an
 * optional regional rating logo, then two full-screen splash images cropped to the screen's
 * aspect. It also builds a hidden logo composite. Update steps through the preamble images with
 * fade effects using the preambler index, then fades in the composite and starts GUI
 * initialisation. Draw counts showCountdown down to set showGo, and the next Update then unloads
 * the bootstrap group, loads a level and picks the following screen. In fast-boot mode the
 * preamble is skipped: the composite fades in, loading happens once it is shown, and the home
 * screen appears when the intro-scene event arrives.
 */
using UnityEngine;
using GameCodeShared;
using GUIEngine;
using Rendering;

namespace FrontEnd
{
	public class Splash : FrontEndScreen
	{
		/// <summary>
		/// Target screen chosen from outside. It is read only when showGo is set, then set back to
		/// null so that branch of Update runs once.
		/// </summary>
		internal GUIScreen AfterSplashScreen = null;

		public Splash( string _name ) : base(_name) {
		}

		/// <summary>
		/// Index of the preamble image being shown. It equals splashPreamble.Length once the
		/// composite has started fading in, and goes one past that after InitializeAfterSplash, so
		/// that step cannot repeat.
		/// </summary>
		int		preambler;
		/// <summary>
		/// Draw calls left before showGo turns true; zero means no countdown is running.
		/// </summary>
		int		showCountdown;
		bool	showGo = false;
		GUIImage[]	splashPreamble;
		float[]		splashPreambleTime;

		/// <summary>
		/// The splash textures are 1024x512 (aspect 2.0). The artwork's intended aspect is 800:480
		/// (about 1.667). The crop code scales by the ratio of the two, 0.8333.
		/// </summary>
		static float		splash23W = 1024.0f;
		static float		splash23H = 512.0f;
		static float		splash23AR = splash23W / splash23H;
		static float		splash23trueAR = 800.0f / 480.0f;

		// this device needs further special treatment (due to lack of memory):
		static bool	fastBootLoadCallPerformed = false;

		public override void Init()
		{
			Vector2	fullSize = new Vector2(GUI.Bounds.Width, GUI.Bounds.Height);
			if (!GameState.FastBootEnabled)
			{
				// "KR" selects ko and "BR" selects pt; every other region uses en. Only ko and pt
				// add a rating logo, which makes three preamble slots instead of two.
				string	langPreamble = "en";
				if (DeviceSettings.RegionFormat == "KR")
					langPreamble = "ko";
				if (DeviceSettings.RegionFormat == "BR")
					langPreamble = "pt";
				bool	needRatingPreamble = langPreamble == "ko" || langPreamble == "pt";
				int		preambleMax = needRatingPreamble ? 3 : 2;
				int		preamblei = 0;
				splashPreamble = new GUIImage[preambleMax];
				splashPreambleTime = new float[preambleMax];
				if (needRatingPreamble)
				{
					// The rating logo is visible at once and lasts 3 seconds. It is 158x184 for ko
					// and 200x200 for pt.
					splashPreamble[preamblei] = new GUIImage(ResTexture2D.Get("RatingLogo_" + langPreamble));
					splashPreambleTime[preamblei] = 3.0f;
					splashPreamble[preamblei].Visible = true;
					splashPreamble[preamblei].ASize = langPreamble == "ko" ? new Vector2(158.0f, 184.0f) : new Vector2(200.0f, 200.0f);
					Root.Layout.Add(splashPreamble[preamblei], GUILocation.Centre);
					preamblei++;
				}
				// This code gets a bit tricky: we try to crop the 2.0:1 image to the mix of the screen, or not crop it
				// at all if the screen is actually 5:3.
				float	watchAR = fullSize.x / fullSize.y;
				// The 0.001 tolerance sends screens within rounding of 5:3 to the uncropped
				// branch.
				if (watchAR > splash23trueAR + 0.001)
				{
					// The screen is wider than 5:3, so a horizontal band of full texture width is
					// cropped. For 1280x720 (aspect 1.778): 0.5*1024/1.778 = 288, times 0.8333 =
					// 240. The crop therefore starts at y = 256-240 = 16 with height 480. At
					// exactly 5:3 the result is 256, which gives the full height.
					float	taller = Mathf.Floor(0.5f * splash23W / watchAR * (splash23trueAR / splash23AR));
					GUIRectangle	cropBounds = new GUIRectangle(
						0.0f,
						0.5f * splash23H - taller,
						splash23W,
						2.0f * taller);
					splashPreamble[preamblei  ] = new GUIImage(ResTexture2D.Get("SplashScreen2"), cropBounds);
					splashPreamble[preamblei+1] = new GUIImage(ResTexture2D.Get("SplashScreen3"), cropBounds);
				}
				else if (watchAR < splash23trueAR - 0.001)
				{
					// The screen is narrower than 5:3, so a vertical band of full texture height
					// is cropped. For 4:3 (aspect 1.333): 0.5*512*1.333/0.8333 = 409.6, floored to
					// 409. That gives x = 512-409 = 103 and width 818. At exactly 5:3 the result
					// is 512, the full width.
					float	wider = Mathf.Floor(0.5f * splash23H * watchAR / (splash23trueAR / splash23AR));
					GUIRectangle	cropBounds = new GUIRectangle(
						0.5f * splash23W - wider,
						0.0f,
						2.0f * wider,
						splash23H);
					splashPreamble[preamblei  ] = new GUIImage(ResTexture2D.Get("SplashScreen2"), cropBounds);
					splashPreamble[preamblei+1] = new GUIImage(ResTexture2D.Get("SplashScreen3"), cropBounds);
				}
				else
				{
					splashPreamble[preamblei  ] = new GUIImage(ResTexture2D.Get("SplashScreen2"));
					splashPreamble[preamblei+1] = new GUIImage(ResTexture2D.Get("SplashScreen3"));
				}
				// Each splash image lasts 1.5 seconds. The first is visible at once only when no
				// rating logo came before it; the second starts hidden.
				splashPreambleTime[preamblei] = 1.5f;
				splashPreamble[preamblei].ASize = fullSize;
				splashPreamble[preamblei].Visible = preamblei == 0;
				Root.Layout.Add(splashPreamble[preamblei], GUILocation.Centre);
				preamblei++;
				splashPreambleTime[preamblei] = 1.5f;
				splashPreamble[preamblei].ASize = fullSize;
				splashPreamble[preamblei].Visible = false;
				Root.Layout.Add(splashPreamble[preamblei], GUILocation.Centre);
				preamblei++;
			}

			// The composite is built on both paths, because fast boot fades it in directly. It
			// stays hidden until a fade effect shows it.
			splashBackground = new GUIImage(ResTexture2D.Get("SplashScreen1"));
			splashBackground.ASize = fullSize;

			splashKlogo = new GUIImage(ResTexture2D.Get("KmalsLogo"));
			splashKlogo.AWidth = fullSize.x * 0.45f;

			splashFlogo = new GUIImage(ResTexture2D.Get("BraratoLogo"));
			splashFlogo.ASize = new Vector2(fullSize.x * 0.2f, fullSize.x * 0.1f);
			
			splashMlogo = new GUIImage(ResTexture2D.Get("MsLogo"));
			splashMlogo.ASize = new Vector2(fullSize.x * 0.2f, fullSize.x * 0.15f);

			splashScreen = new GUIContainer();
			splashScreen.Layout.Add(splashBackground, GUILocation.Centre);
			splashScreen.Layout.Add(	splashKlogo,	GUILocation.Top,				new Vector2(0.0f, fullSize.y * 0.03f));
			splashScreen.Layout.Add(	splashMlogo,	GUILocation.BottomRight,		new Vector2(-fullSize.x * 0.22f, 0.0f));
			splashScreen.Layout.Add(	splashFlogo,	GUILocation.BottomRight,		new Vector2(-fullSize.x * 0.02f, -fullSize.y * 0.04f));
			splashScreen.Visible = false;
			Root.Layout.Add(splashScreen, GUILocation.Centre);

			// The flag is static, so it is reset here to let the fast-boot load calls run once per
			// Init.
			fastBootLoadCallPerformed = false;

			base.Init();
		}

		GUIScreen deferredAfterSplashScreen;

		public override void OnInboundBegin()
		{
			// Resets the sequence each time the screen comes in, so the preamble starts again from
			// image 0 with no countdown.
			preambler = 0;
			showGo = false;
			showCountdown = 0;

			base.OnInboundBegin();
		}

		GUIImage splashBackground;
		GUIImage splashKlogo;
		GUIImage splashFlogo;
		GUIImage splashMlogo;
		GUIContainer splashScreen;

		public override void Update(GUIUpdateContext _context)
		{
			if (GameState.FastBootEnabled)
			{
				// Not doing any fancy transition stuff, are we.
				if (splashScreen.Effects.Count == 0) 
				{
					// Activate logo transition.
					splashScreen.AddEffect(new GUIFadeInOutEffect());
					// The first fast-boot Update adds the fade and starts it. Later frames wait
					// for it to reach Shown before loading.
					splashScreen.Effects[0].Reshow();
				}
				else if (splashScreen.Effects.Count > 0 && splashScreen.Effects[0].State == GUIEffectState.Shown && !fastBootLoadCallPerformed)
				{
					// if we are in the minimum memory boot, we need to perform the load calls here.
					// It is done in screen 2 (showscreen/level load delay!)
					fastBootLoadCallPerformed = true;
					// The static flag guards these calls, so GUI initialisation and the level load
					// happen only once even though this branch runs every frame.
					GUI.InitializeAfterSplash();
					LevelLoader.LoadLevel("MainInteraction");
				}
				// - actually, awesome gimmick, we load out of start up and the splash screen is already being caught by the shown screen! Yay!!            
				if (Globals.FindEvent(GameEventID.IntroSceneStarted).WasReceived()) 
				{
					// Done waiting.  Start up the game
					ScreenManager.ShowScreenAsRoot(GUI.HomeScreen);
				}

				// Returns early so the preamble logic below never runs in fast-boot mode.
				base.Update(_context);
				return;
			}

			// The normal sequence advances only while this screen is fully shown and GUI
			// initialisation has not completed.
			if (State == GUIEffectState.Shown && !GUI.InitializeCompleted)
			{
				// Image 0 has no fade effect of its own, so its time is measured with this
				// screen's ShowElapsedTime. It gets a fade effect only here, in order to hide it.
				if (preambler == 0 && ShowElapsedTime > splashPreambleTime[preambler])
				{
					preambler = 1;
					splashPreamble[0].AddEffect(new GUIFadeInOutEffect());
					splashPreamble[0].Effects[0].Rehide();
					splashPreamble[1].AddEffect(new GUIFadeInOutEffect());
					splashPreamble[1].Effects[0].Reshow();
				}
				else if (preambler > 0 && preambler < splashPreamble.Length
					&& splashPreamble[preambler].Effects[0].ShowElapsedTime > splashPreambleTime[preambler])
				{
					// Later images measure time with their own effect, which was added when they
					// were shown. Effects[0] must exist for every image past index 0.
					splashPreamble[preambler].Effects[0].Rehide();
					preambler++;
					if (preambler < splashPreamble.Length)
					{
						splashPreamble[preambler].AddEffect(new GUIFadeInOutEffect());
						splashPreamble[preambler].Effects[0].Reshow();
					}
					else
					{
						// Once the last preamble image is hidden, the logo composite fades in.
						splashScreen.AddEffect(new GUIFadeInOutEffect());
						splashScreen.Effects[0].Reshow();
					}
				}
				else if (preambler == splashPreamble.Length && splashScreen.Effects[0].State == GUIEffectState.Shown)
				{
					// Runs once when the composite is fully shown. Bumping preambler past Length
					// stops this branch from matching again, and the countdown of 5 is consumed in
					// Draw.
					preambler++;
					GUI.InitializeAfterSplash();
					showCountdown = 5;
				}
			}
			else if (AfterSplashScreen != null && showGo)
			{
				// This is a good point in time to downsize our final memory footprint
				// and then reload an extra memory block which is used in the following menu screens.
				GameController.ResManager.UnloadSeparateGroup("GUIBootstrap");
				// Three outcomes. The permission screen shows if permission has not yet been asked
				// and a camera exists. The main menu shows on first play. Otherwise the target
				// screen is held back until the intro-scene event below.
				if (!GameState.HasAskedLocationServicesPermission && DeviceSettings.CameraAvailable)
				{
					// The backdrop takes over the splash background, so the image is removed from
					// the composite to avoid drawing it twice.
					GUI.Backdrop			= ResTexture2D.Get("SplashScreen1");
					splashScreen.Remove(		  splashBackground);
					ScreenManager.ShowScreenAsRoot(GUI.LocationServicesPermissionScreen);
					LevelLoader.LoadLevel("MainMenu");
				}
				else if (MainMenu.IsFirstPlay)
				{
					GUI.Backdrop = ResTexture2D.Get("SplashScreen1");
					splashScreen.Remove(splashBackground);
					ScreenManager.ShowScreenAsRoot(GUI.MainMenuScreen);
					LevelLoader.LoadLevel("MainMenu");
				}
				else
				{
					deferredAfterSplashScreen = AfterSplashScreen;
					LevelLoader.LoadLevel("StartScreen");
				}
				AfterSplashScreen = null;
			}
			// Checked on every normal-path Update, separate from the branches above. It shows the
			// screen held back in deferredAfterSplashScreen once the intro scene has started.
			if (Globals.FindEvent(GameEventID.IntroSceneStarted).WasReceived())
			{
				GUI.Backdrop = null;		// black done by intro screen
				ScreenManager.ShowScreenAsRoot(deferredAfterSplashScreen);
			}

			base.Update(_context);
		}

		public override void Draw(GUIRenderContext _context)
		{
			// When there is no backdrop, a black quad is drawn under the screen. It is fully
			// opaque while inbound and uses TransitionPhase as its alpha otherwise.
			if (!GameState.FastBootEnabled && GUI.Backdrop == null)
			{
				float alpha = (State == GUIEffectState.Inbound) ? 1.0f : TransitionPhase;
				GUI.Renderer.DrawScreenQuad(GUIColour.Black * alpha, GUILayer.Bottom);
			}

			// The countdown ticks once per Draw call. From 5, showGo turns true on the fifth call
			// (5→4→3→2→1→0), and Update acts on it afterwards.
			if (showCountdown > 0)
			{
				--showCountdown;
				showGo = showCountdown == 0;
			}

			base.Draw(_context);
		}
	}
}
