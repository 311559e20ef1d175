/*
 * Builds a promotional dialog each time the screen starts showing. The dialog is a framed panel
 * sized from the root and holds a wide picture, a logo and two localized yellow text lines. A back
 * button is added in the top-left corner.
 */
namespace FrontEnd
{
    using UnityEngine;
    using GUIEngine;
    using Rendering;
    using GameCodeShared;

    public class XboxKinectimalsHype : FrontEndScreen
    {
        public XboxKinectimalsHype(string _name)
            : base(_name)
        {
        }


        public override void OnInboundBegin()
        {
            // Clearing first means the widgets are rebuilt on every inbound transition instead of
            // a second copy piling up each time the screen is shown again.
            this.Root.Clear();
            this.BuildHype();

            this.BackButton = new GUIButtonToUnshowScreen();
            this.Root.Layout.Add(this.BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            base.OnInboundBegin();
        }


        private void BuildHype()
        {
            Vector2 dialogArea = new Vector2(this.Root.Size.x * 0.78f, this.Root.Size.y * 0.9f);

            GUIContainer dialog = new GUIContainer();
            dialog.ASize = dialogArea;
            dialog.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12, 16);

            GUIImage pic = new GUIImage(ResTexture2D.Get("GUI_XboxKM_Pic"));
            // The picture is twice as wide as it is tall, at 54% of the dialog height. For a
            // 500-unit-tall dialog that is 540 by 270, offset vertically by -25.
            float picSize = (dialogArea.y * 0.54f);
            pic.ASize = new Vector2(2f * picSize, picSize);
            dialog.Layout.Add(pic, GUILocation.Centre, new Vector2(0f, -dialogArea.y * 0.05f));

            GUIImage logo = new GUIImage(ResTexture2D.Get("KmalsLogo"));
            logo.AWidth = dialogArea.x * 0.42f;
            dialog.Layout.Add(logo, GUILocation.Top, new Vector2(0f, dialogArea.y * 0.05f));

            GUIContainer stamp = new GUIContainer();
            stamp.TextPadding = Vector2.zero;
            // The stamp spans the full dialog width and about a sixth of its height. It holds the
            // heading at its top and the link text at its bottom.
            stamp.RSize = new Vector2(1f, 0.1656f);
            dialog.Layout.Add(stamp, GUILocation.Bottom, new Vector2(0f, -dialogArea.y * 0.08f));

            GUIText heading = new GUIText(GUIFonts.Medium, GUI.Local("GUI_KINECT_UPSELL_MESSAGE"));
            heading.Colour = GUIColour.Yellow;
            stamp.Layout.Add(heading, GUILocation.Top);

            GUIText link = new GUIText(GUIFonts.Medium, GUI.Local("GUI_KINECT_UPSELL_LINK"));
            link.Colour = GUIColour.Yellow;
            stamp.Layout.Add(link, GUILocation.Bottom);

            this.Root.Layout.Add(dialog, GUILocation.Centre);
        }
    }
}
