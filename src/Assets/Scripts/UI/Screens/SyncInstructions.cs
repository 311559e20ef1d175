/*
 * An instruction screen whose content is set by a caller: Title, Instructions and ShowScreenOnOK
 * are filled in before it is shown. OnInboundBegin rebuilds every widget from them each time. The
 * OK button clears the fields, sets InstructionsShown and moves to the target screen without
 * pushing. Clear and OnOutboundEnd also reset the fields.
 */
using GUIEngine;
using Rendering;
using GameCodeShared;
using UnityEngine;
using FrontEnd;


namespace FrontEnd
{
	public class SyncInstructions : FrontEndScreen
	{
		public string	Title;
		public string	Instructions;
		public GUIScreen ShowScreenOnOK;

		/// <summary>
		/// Set by the OK button. SyncToXbox.SubstituteShowScreen reads this flag to let itself be
		/// shown instead of redirecting back here.
		/// </summary>
		public bool			InstructionsShown;

		public SyncInstructions(string _name ) : base(_name) {}

		public override void Init()
		{
			base.Init();
		}

		public override void Clear()
		{
			Root.Clear();
			Clear_();
			base.Clear();
		}

		public override void OnInboundBegin()
		{
			Root.Clear();
			BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0f));

			GUIText		title = new GUIText(GUIFonts.Large, Title);
			Root.Layout.Add(title, GUILocation.Top);

			GUIDialog	fatDialog = new GUIDialog();
			fatDialog.Background = new GUIImageFramed(GUI.ButtonBackgroundHighlight);
			fatDialog.MaxTextWidth = Root.Size.x * 0.8f;
			fatDialog.TextPadding = new Vector2(32.0f, 32.0f);
			fatDialog.Legend = new GUIText(GUIFonts.Small, Instructions);
			fatDialog.Legend.Colour = GUIColour.Yellow;
			Root.Layout.Add(fatDialog, GUILocation.Centre);

			StandardButton		okButton = new StandardButton();
			okButton.Legend = new GUIText(GUIFonts.LargeB, GUI.Local("GUI_OK"));
			okButton.ButtonReleased += delegate(object s, GUIButton.ButtonEventArgs a)
				{
					// The target is captured first because Clear_ nulls ShowScreenOnOK.
					GUIScreen screen = ShowScreenOnOK;
					Clear_();
					// Set after Clear_, which would otherwise reset it to false.
					InstructionsShown = true;
					ScreenManager.ShowScreenNoPush(screen);
				};
			Root.Layout.Add(okButton, GUILocation.Bottom, new Vector2(0.0f, -16.0f));
            
			base.OnInboundBegin();
		}

		public override void OnOutboundEnd()
		{
			Root.Clear();
			Clear_();
			base.OnOutboundEnd();
		}

		private void Clear_()
		{
			Title = null;
			Instructions = null;
			ShowScreenOnOK = null;
			InstructionsShown = false;
		}
	}
}
