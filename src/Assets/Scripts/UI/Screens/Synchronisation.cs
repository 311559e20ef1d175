/*
 * A menu with three buttons leading to camera scan, manual input and the sync screen. Init lays
 * them out by child count and gives each a slide effect with a staggered start. OnInboundBegin
 * replays the effects and greys out the camera button when no camera is available; OnOutboundBegin
 * hides the effects. In trial mode, SubstituteShowScreen redirects to the upsell screen.
 */
using System;
using GUIEngine;
using Rendering;
using GameCodeShared;
using UnityEngine;
using FrontEnd;


namespace FrontEnd
{
	public class Synchronization : FrontEndScreen
	{
		private GUIContainer		menu;
		private GUIWobblySlideEffect[]	effects;
		private GUIButtonToShowScreen	CameraScanButton;

		public Synchronization( string _name ) : base(_name) {}

		public override void Init()
		{
			CameraScanButton = null;	// will be created in the following line...
			menu = new GUIContainer();
			CameraScanButton = new GUIButtonToShowScreen(GUI.CameraScanScreen, GUI.Local("GUI_CAMERA_SCAN"));
			menu.Add(CameraScanButton);
			menu.Add(new GUIButtonToShowScreen(GUI.ManualInputScreen, GUI.Local("GUI_MANUAL_INPUT")));
			menu.Add(new GUIButtonToShowScreen(GUI.SyncToXboxScreen, GUI.Local("GUI_SYNC_TO_XBOX_360")));
			menu.Layout = new GridLayout(menu.Children.Count, 1, new Vector2(0.0f, GUI.Bounds.Height * GUIDefaultStyle.ButtonSpacing));
			Root.Layout.Add(menu, GUILocation.Centre);
		
			effects = new GUIWobblySlideEffect[menu.Children.Count];
			// Even-indexed buttons slide in from one screen height above and odd-indexed ones from
			// below, with a 6-unit overshoot in the matching direction. Each start is delayed by
			// 0.06 s per index, so button 2 comes from above after 0.12 s.
			float[] fromY = new[] { -GUI.Bounds.Height, GUI.Bounds.Height };
			float[] moveY = new[] { 6f, -6f };
			for (int i = 0; i < menu.Children.Count; i++)
			{
				effects[i] = new GUIWobblySlideEffect(new Vector2(0, fromY[i & 1]),
					Vector2.zero, new Vector2(0.0f, moveY[i & 1]));

				menu.Children[i].AddEffect(effects[i]);
				effects[i].SetDelays(i * 0.06f);
			}

			BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUI.Bounds.Width * GUIDefaultStyle.BorderXOffset, 0f));

			base.Init();
		}

		public override GUIScreen SubstituteShowScreen()
		{
			if (GameController.IsTrialMode)
				return GUI.UpsellScreen;

			return this;
		}

		public override void OnInboundBegin()
		{
			bool cameraAvailable = DeviceSettings.CameraAvailable;
			// Child 0 is the camera scan button only because it is added first in Init; reordering
			// the Add calls would break this.
			this.menu.Children[0].Interactive = cameraAvailable;
			this.menu.Children[0].Colour = cameraAvailable ? GUIColour.White : GUIColour.Grey;

			for (int i = 0; i < effects.Length; ++i)
			{
				effects[i].Reshow();
			}
			base.OnInboundBegin();
		}

		public override void OnOutboundBegin()
		{
			for (int i = 0; i < effects.Length; ++i)
			{
				effects[i].Hide();
			}

			base.OnOutboundBegin();
		}
	}
}
