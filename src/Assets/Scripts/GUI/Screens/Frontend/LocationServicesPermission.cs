/*
 * Asks the player whether to allow location services, showing a logo above a dialog with a policy
 * text, a question and OK and Cancel buttons. The content is built again each time the screen
 * comes in and cleared when it has gone out. Either button stores the answer in
 * GameState.AllowLocationServices and makes the main menu the root screen.
 */
using UnityEngine;
using GUIEngine;
using GameCodeShared;
using Rendering;

namespace FrontEnd
{
    public class LocationServicesPermission : FrontEndScreen
    {
        // === PUBLIC METHODS ===

        public LocationServicesPermission(string _name) : base(_name)
        {
        }

        public override void Init()
        {
            base.Init();
        }

        // === PUBLIC INTERFACE-MANDATED MEMBERS ===
        // INotifyOnScreen...

        public override void OnInboundBegin()
        {
            // Clearing first stops a second visit from adding a duplicate logo and dialog.
            Root.Clear();

            // Logo.
            GUIImage Logo = new GUIImage(ResTexture2D.Get("KmalsLogo"));
            Logo.AWidth = GUI.Bounds.Width * 0.45f;
            Root.Layout.Add(Logo, GUILocation.Top, new Vector2(0, GUI.Bounds.Height * 0.03f));

            // The dialogue.
            GUIContainer box = BuildDialogue(
                GUI.Local("GUI_LOCATION_POLICY2"),
                GUI.Local("GUI_LOCATION_POLICY_QUESTION"),
                delegate (object s, GUIButton.ButtonEventArgs a)
                {
                    // OK allows location services and Cancel below refuses them; both then replace
                    // the screen stack with the main menu as root.
                    GameState.AllowLocationServices = true;
                    BackButton = null;
                    ScreenManager.ShowScreenAsRoot(GUI.MainMenuScreen);
                },
                delegate (object s, GUIButton.ButtonEventArgs a)
                {
                    GameState.AllowLocationServices = false;
                    BackButton = null;
                    ScreenManager.ShowScreenAsRoot(GUI.MainMenuScreen);
                });
            Root.Layout.Add(box, GUILocation.Bottom, new Vector2(0, -Root.Size.y * 0.05f));

            base.OnInboundBegin();
        }

        public override void OnOutboundEnd()
        {
            Root.Clear();
            base.OnOutboundEnd();
        }

        // === PRIVATE METHODS ===

        // Dialogue.
        private GUIContainer BuildDialogue(string _waffle, string _question, GUIButton.ButtonEventHandler _okHandler, GUIButton.ButtonEventHandler _cancelHandler)
        {
            // Size.
            Vector2 padding = new Vector2(32, 24);

            // The caller's handlers run when each button is released.
            OKButton okButton = new OKButton();
            okButton.ButtonReleased += _okHandler;
            CancelButton cancelButton = new CancelButton();
            cancelButton.ButtonReleased += _cancelHandler;

            // Only buttons we're using.
            BackButton = null;

            // Waffle.
            GUIDialog title = new GUIDialog();
            title.TextPadding = padding;
            title.MaxTextWidth = Root.Size.x * 0.84f;
            GUIText WaffleText = new GUIText(GUIFonts.Small, _waffle);
            WaffleText.Colour = GUIColour.White;
            title.Legend = WaffleText;
            // Sizes are calculated here because the container below is measured from both dialogs'
            // sizes.
            title.CalcSize();

            GUIDialog quest = new GUIDialog();
            quest.TextPadding = padding;
            quest.MaxTextWidth = Root.Size.x * 0.84f;
            GUIText QuestionText = new GUIText(GUIFonts.Medium, _question);
            QuestionText.Colour = GUIColour.Yellow;
            quest.Legend = QuestionText;
            quest.CalcSize();

            GUIContainer dialog = new GUIContainer();
            // The width is the wider of the two dialogs, and the height stacks both dialogs plus
            // one button height for the button row.
            dialog.ASize = new Vector2(title.Size.x > quest.Size.x ? title.Size.x : quest.Size.x,
                title.Size.y + quest.Size.y + cancelButton.Size.y);
            dialog.Layout.Add(title, GUILocation.Top);
            // The question is raised by one button height, which leaves a strip at the bottom
            // where the OK and Cancel buttons sit.
            dialog.Layout.Add(quest, GUILocation.Bottom, new Vector2(0, -cancelButton.Size.y));
            // Both buttons are inset from their corners by half the horizontal padding, which is
            // 16.
            dialog.Layout.Add(okButton, GUILocation.BottomRight, new Vector2(-padding.x * 0.5f, 0));
            dialog.Layout.Add(cancelButton, GUILocation.BottomLeft, new Vector2(padding.x * 0.5f, 0));

            dialog.Background = new GUIImage(GUI.Renderer.WhiteTexture);
            dialog.Background.Colour = GUIColour.Black * 0.4f;

            return dialog;
        }
    }
}
