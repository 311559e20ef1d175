/*
 * Builds a static about page once at init. A framed container holds a top-down stack of the title,
 * the build version, fixed credit lines, localized legal text, two tappable links and an
 * image-credit dialog, and a back button sits beside it. Both link buttons share one release
 * handler that opens the button's own legend text as a URL, so each link's displayed text is also
 * its target.
 */
namespace FrontEnd
{
    using System;
    using UnityEngine;
    using GUIEngine;
    using Rendering;
    using GameCodeShared;

    public class About : FrontEndScreen
    {
        public About(string _name)
            : base(_name)
        {
        }


        /// <summary>
        /// Works for any button whose legend holds a URL. The sender is cast with as, so a
        /// non-button sender or a missing legend is ignored. After the URL is opened, the button is
        /// recoloured orange.
        /// </summary>
        void URLButtonClickHandler(System.Object _sender, GUIButton.ButtonEventArgs _args)
        {
            GUIButton button = _sender as GUIButton;
            if (button != null && button.Legend != null)
            {
                Application.OpenURL(button.Legend.Text);
                button.Colour = GUIColour.RGB(222, 128, 26);
            }
        }


        public override void Init()
        {
            // Root is not cleared here, so calling Init a second time would add a second copy of
            // the content.
            this.BuildAboutInfo();

            this.BackButton = new GUIButtonToUnshowScreen();
            this.Root.Layout.Add(this.BackButton, GUILocation.TopLeft, new Vector2(GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 0));

            base.Init();
        }


        private void BuildAboutInfo()
        {
            // Non-Korean version

            GUIContainer container = new GUIContainer();
            container.RSize = new Vector2(0.9f, 0.95f);
            this.Root.Layout.Add(container, GUILocation.Centre);

            GUIText title = new GUIText(GUIFonts.Medium, GUI.Local("GUI_Kinectimals_Mobile"));
            title.Colour = GUIColour.YellowGreen;

            GUIText devL1 = new GUIText(GUIFonts.Small, "Developed by Brightvale Games Ltd. Brightvale, ");
            GUIText devL2 = new GUIText(GUIFonts.Small, "Cobra, and the Brightvale and Cobra logos are trademarks");
            GUIText devL3 = new GUIText(GUIFonts.Small, "of Brightvale Games Ltd. All rights reserved.");
            GUIText cobraLogo = new GUIText(GUIFonts.Small, "Cobra game development technology");
            GUIText copyRight = new GUIText(GUIFonts.Small, "© 2010, 2011 Brightvale Games Ltd. All rights reserved.");

            GUIText legal = new GUIText(GUIFonts.Small, GUI.Local("GUI_Legal"));
            GUIText version = new GUIText(GUIFonts.Small, GUI.Local("GUI_About_Version") + " " + GameController.BuildVersion);

            // The suffix picks the platform variants of the contact, privacy title and privacy
            // link strings; for example, the contact key becomes GUI_Contact_Information_IOS.
            string platformKey = "_IOS";

            GUIText website = new GUIText(GUIFonts.Small, GUI.Local("GUI_Contact_Information" + platformKey));
            website.Colour = GUIColour.YellowGreen;
            GUIText privacyPolicy = new GUIText(GUIFonts.Small, GUI.Local("GUI_Privacy_Title" + platformKey));
            GUIText privacyPolicyLink = new GUIText(GUIFonts.Small, GUI.Local("GUI_Privacy_Link" + platformKey));
            privacyPolicyLink.Colour = GUIColour.YellowGreen;

            Vector2 padding = new Vector2(0, 30);
            // The link buttons have no background image, only the text legend, which is what the
            // handler reads the URL from.
            GUIButton urlWebsite = new GUIButton(null, website);
            urlWebsite.ButtonReleased += this.URLButtonClickHandler;
            urlWebsite.TextPadding = padding;
            GUIButton urlPrivacyPolicy = new GUIButton(null, privacyPolicyLink);
            urlPrivacyPolicy.ButtonReleased += this.URLButtonClickHandler;
            urlPrivacyPolicy.TextPadding = padding;

            // Shadows are turned off for the credit and legal lines only; the title, version,
            // website and privacy texts keep their default.
            devL1.DropShadow = devL2.DropShadow = devL3.DropShadow = cobraLogo.DropShadow
                = copyRight.DropShadow = legal.DropShadow = false;

            GUIText imageCopyText = new GUIText(GUIFonts.Small, GUI.Local("GUI_Image_Copyright"));
            imageCopyText.DropShadow = false;

            GUIDialog imageCopyright = new GUIDialog();
            // This reads container.Size, which is why the container is given its relative size and
            // placed on Root before any content is built.
            imageCopyright.MaxTextWidth = container.Size.x * 0.9f;
            imageCopyright.TextPadding = Vector2.zero;
            imageCopyright.Legend = imageCopyText;

            // itemHeight is a running offset from the container top. Each row adds the previous
            // item's height times a spacing factor, then places the next item. With a 24-unit
            // title and 20-unit small text, the version sits at 24, devL1 at 24 + 1.1 * 20 = 46,
            // and devL2 at 66.
            Vector2 itemHeight = Vector2.zero;
            // Multiplying by zero keeps the title at offset zero while following the same pattern
            // as the other rows.
            itemHeight.y += title.Size.y * 0f;  container.Layout.Add(title, GUILocation.Top, itemHeight);
            itemHeight.y += title.Size.y * 1.0f;    container.Layout.Add(version, GUILocation.Top, itemHeight);

            itemHeight.y += version.Size.y * 1.1f;   container.Layout.Add(devL1, GUILocation.Top, itemHeight);
            itemHeight.y += devL1.Size.y * 1.0f;     container.Layout.Add(devL2, GUILocation.Top, itemHeight);
            itemHeight.y += devL2.Size.y * 1.0f;     container.Layout.Add(devL3, GUILocation.Top, itemHeight);
            itemHeight.y += devL3.Size.y * 1.0f;     container.Layout.Add(cobraLogo, GUILocation.Top, itemHeight);
            itemHeight.y += cobraLogo.Size.y * 1.0f; container.Layout.Add(copyRight, GUILocation.Top, itemHeight);
            itemHeight.y += copyRight.Size.y * 1.1f; container.Layout.Add(legal, GUILocation.Top, itemHeight);

            itemHeight.y += legal.Size.y * 1.1f;            container.Layout.Add(urlWebsite, GUILocation.Top, itemHeight);
            // Offsets advance by the heights of the text objects, not of the button wrappers, so
            // the buttons' TextPadding is not counted in the spacing.
            itemHeight.y += website.Size.y * 1.1f;          container.Layout.Add(privacyPolicy, GUILocation.Top, itemHeight);
            itemHeight.y += privacyPolicy.Size.y * 1.1f;    container.Layout.Add(urlPrivacyPolicy, GUILocation.Top, itemHeight);
            // The 1.6 factor plus 8 units leaves a wider gap before the image-credit dialog than
            // between the other rows.
            itemHeight.y += privacyPolicyLink.Size.y * 1.6f + 8.0f;   container.Layout.Add(imageCopyright, GUILocation.Top, itemHeight);

            container.Background = new GUIImageFramed(ResTexture2D.Get("GUI_dialog_blue"), 12, 16);
        }
    }
}
