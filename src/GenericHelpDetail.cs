/*
 * Shows one help entry full screen, with a header title, the detail image in a square pane on the
 * left and the detail text in a matching pane on the right. The entry comes from CurrentHelpEntry
 * and is read on each entry to the screen, where the whole layout is rebuilt.
 */
using UnityEngine;

using System.Xml.Serialization;

using GUIEngine;
using GameCodeShared;

namespace FrontEnd
{
	public class GenericHelpDetail : FrontEnd.FrontEndScreen
	{
		private GUIContainer FrameTop;
		private GUIContainer FrameBottom;
		private GUIContainer leftInfoPane;
		private GUIContainer rightInfoPane;
		private GenericHelpData.HelpEntry m_helpEntry;

		public GenericHelpData.HelpEntry CurrentHelpEntry
		{
			get
			{
				return m_helpEntry;
			}
			set
			{
				m_helpEntry = value;
			}
		}

        public GenericHelpDetail(string _name)
            : base(_name)
        {
        }

        public override void Init()
        {
			base.Init();
        }
		public override void OnInboundBegin()
		{
			// Pauses the GUI on entry.
			GUI.Pause(true);
			ConstructHelpScreen();

			base.OnInboundBegin();
		}

		public override void OnOutboundBegin()
		{
			base.OnOutboundBegin();
		}

		public override void OnOutboundEnd()
		{
			base.OnOutboundEnd();
		}

		public void DoneButton_ButtonReleased(object _sender, GUIButton.ButtonEventArgs _args)
		{
		}

		/// <summary>
		/// Replaces Root entirely, so no widgets from an earlier entry remain. The top frame takes
		/// 20% of the height, and the bottom frame takes 95% of the width and 80% of the height.
		/// </summary>
		private void ResetTitle(string _title)
		{
			Root = new GUIContainer(GUI.Bounds);

			FrameTop = new GUIContainer();
			FrameTop.RSize = new Vector2(1.0f, 0.2f);
			Root.Layout.Add(FrameTop, GUILocation.Top);
			
			FrameBottom = new GUIContainer();
			FrameBottom.RSize = new Vector2(0.95f, 0.8f);
			Root.Layout.Add(FrameBottom, GUILocation.Bottom);

			FrameTop.Background = new GUIImage(Rendering.ResTexture2D.Get("GUI_header_blue"));

			GUIText t = new GUIText(GUIFonts.LargeB, _title);
			t.Colour = GUIColour.White;
			FrameTop.Layout.Add(t, GUILocation.Top);

			BackButton = new GUIButtonToUnshowScreen();
			Root.Layout.Add(BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));
		}

		private void ConstructHelpScreen()
		{
			ResetTitle(m_helpEntry.Title);
			
			// Each pane is square and at most 47% of the bottom width, so two fit side by side;
			// with a 900x500 bottom, minSize is min(460, 423) = 423.
			float minSize = Mathf.Min(FrameBottom.Size.y * 0.92f, FrameBottom.Size.x * 0.47f);

			FrameBottom.Clear();

			leftInfoPane = new GUIContainer();
			leftInfoPane.ASize = new Vector2(minSize, minSize);

			leftInfoPane.Background = new GUIImageFramed(Rendering.ResTexture2D.Get("GUI_ButtonBackground"), 24, 16);

			FrameBottom.Layout.Add(leftInfoPane, GUILocation.CentreLeft);

			GUIImage helpImage = new GUIImage(Rendering.ResTexture2D.Get(m_helpEntry.DetailImage));
			float nativeSize = helpImage.NativeSize.x;
			// Native width is kept if it falls within 70–90% of the pane, otherwise 80% is used.
			// With minSize 400, a 300 image stays 300 and a 500 image becomes 320.
			float size = (nativeSize >= minSize * 0.7f && nativeSize <= minSize * 0.9f) ? nativeSize : minSize * 0.8f;
			helpImage.AFit(size, size, 1.0f);

			leftInfoPane.Layout.Add(helpImage, GUILocation.Centre);

			rightInfoPane = new GUIContainer();
			rightInfoPane.ASize = new Vector2(minSize, minSize);

			rightInfoPane.Background = new GUIImageFramed(Rendering.ResTexture2D.Get("GUI_ButtonBackground"), 24, 16);

			FrameBottom.Layout.Add(rightInfoPane, GUILocation.CentreRight);

			GUIDialog infoText = new GUIDialog();
			infoText.TextPadding = Vector2.zero;
			infoText.MaxTextWidth = rightInfoPane.Size.x * 0.84f;
			infoText.Legend = new GUIText(GUIFonts.Small, m_helpEntry.Detail);
			rightInfoPane.Layout.Add(infoText, GUILocation.Centre);
		}
	}
}
