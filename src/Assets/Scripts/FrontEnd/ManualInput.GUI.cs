/*
 * Lets the player type a 12-digit code on an on-screen keypad and turns it into SyncData values.
 * Each show is first redirected through the shared sync-instructions screen. The layout is built
 * in OnInboundBegin and cleared again in OnOutboundEnd. Key presses go through key_ButtonReleased
 * into CodeAppend, CodeDelete or CodeEnter, which share the raw Code string and its hyphenated
 * copy in CodeText. CodeEnter either runs a matching cheat delegate, or unshuffles, XORs and
 * checksums the digits. A valid code is applied and the player is sent home; a bad one shows an
 * invalid-code popup and resets the entry.
 */
namespace FrontEnd
{
    using System.Collections.Generic;

    public class ManualInput : ConnectivityScreen
    {
        public delegate void Cheat();
        /// <summary>
        /// Cheat delegates are keyed by the hyphenated text shown in CodeText, not by the raw
        /// digits, because both UpdateEnterButton and CodeEnter look them up with CodeText.Text.
        /// The code shown here adds no entries.
        /// </summary>
        private Dictionary<string, ManualInput.Cheat> CheatCodes = new Dictionary<string, ManualInput.Cheat>();

        /// <summary>The number of digits in a Stone's code</summary>
        private const int NumDigitsInCode = 12;

        // UI Frame widgets
        private GUIEngine.GUIText TitleText;
        private GUIEngine.GUIText InfoText;
        /// <summary>
        /// Holds only the typed digits, never more than NumDigitsInCode of them; CodeText shows the
        /// same digits with the hyphens from AddSeparator.
        /// </summary>
        private string Code;
        private GUIEngine.GUIText CodeText;
        private GUIEngine.GUIContainer TopFrame;
        private GUIEngine.GUIContainer BottomFrame;
        private GUIEngine.GUIContainer CodeFrame;
        private GUIEngine.GUIContainer KeyboardFrame;
        private GUIEngine.GUIContainer Keyboard;
        private GUIEngine.GridLayout KeyboardLayout;
        /// <summary>
        /// The key with ID -2, kept so that UpdateEnterButton and the failure path of CodeEnter can
        /// switch it on and off.
        /// </summary>
        private ManualInput.KeyboardButton Enter;

        public ManualInput(string _name) : base(_name)
        {
            if (! GameCodeShared.GameController.IsFinal)
            {
            }
        }

        /// <summary>
        /// Shuffles digits round and xors the hidden bits
        /// </summary>
        private static readonly int[] c_digitShuffle = { 11,  1,  9,  3, 12,  5,  6,  4, 8, 13, 10,  0,  7,  2 };
        /// <summary>
        /// XOR mask applied to the parsed number in CodeEnter. Its five parts are shifted to bits
        /// 31, 23, 15, 7 and 0, the same positions CodeEnter later reads the five values from.
        /// </summary>
        private static readonly ulong c_mutateXOR = (0x00B6UL << 31) | (0x006BUL << 23) | (0x0013UL << 15) | (0x0077UL << 7) | 0x7EUL;

        /// <summary>
        /// Uses the medium font when the localized info text is narrower than 80% of the screen
        /// width, otherwise the small font so the line still fits.
        /// </summary>
        private GUIEngine.GUIText GetInfoText()
        {
            string text = GUI.Local("GUI_MANUAL_INPUT_INFO");
            if (GUIFonts.Medium.MeasureString(text).x < GUI.Bounds.Width * .8f)
            {
                return new GUIEngine.GUIText(GUIFonts.Medium, text);
            }
            else
            {
                return new GUIEngine.GUIText(GUIFonts.Small, text);
            }
        }

        /// <summary>
        /// Every show first goes through the instructions screen. The first call fills it in with
        /// ShowScreenOnOK set to this screen and returns it. When OK brings the player back with
        /// InstructionsShown set, the flag is cleared and this screen is returned.
        /// </summary>
        public override GUIEngine.GUIScreen SubstituteShowScreen()
        {
            if (GUI.SyncInstructionsScreen.InstructionsShown)
            {
                // Clearing the flag here is what makes the next visit show the instructions again;
                // if it stayed set, the help would be skipped from then on.
                GUI.SyncInstructionsScreen.InstructionsShown = false;
                return this;
            }
            
            GUI.SyncInstructionsScreen.Title = GUI.Local("GUI_MANUAL_INPUT");
            GUI.SyncInstructionsScreen.ShowScreenOnOK = this;
            GUI.SyncInstructionsScreen.Instructions = GUI.Local("GUI_MANUAL_SCAN_STONE_HELP_1") + "\n\n"
            + GUI.Local("GUI_MANUAL_SCAN_STONE_HELP_2") + "\n"
            + GUI.Local("GUI_MANUAL_SCAN_STONE_HELP_3") + "\n"
            + GUI.Local("GUI_MANUAL_SCAN_STONE_HELP_4") + "\n"
            + GUI.Local("GUI_MANUAL_SCAN_STONE_HELP_5") + "\n";
            return GUI.SyncInstructionsScreen;
        }
        public override void OnOutboundEnd()
        {
            // The whole widget tree is dropped here and rebuilt by OnInboundBegin on the next
            // show, so the entry never carries over between visits.
            this.Root.Clear();
            Code = string.Empty;
            CodeText.Text = Code;
            base.OnOutboundEnd();
        }

        #region Initialisation
        /// <summary>
        /// Builds every widget afresh on each show, in the order Root needs them, then calls
        /// base.Init only after Root is filled.
        /// </summary>
        public override void OnInboundBegin()
        {
            // Top bar
            float title_h = GUI.Bounds.Height * 0.2f;
            // The top bar takes the upper 20% of the screen height; BottomFrame starts at title_h
            // and takes the rest.
            TopFrame = new GUIEngine.GUIContainer(new GUIEngine.GUIRectangle(0, 0, GUI.Bounds.Width, title_h));
            TopFrame.TextPadding = new UnityEngine.Vector2(16f, 8f);
            TopFrame.Background = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_header_blue"));
            TitleText = new GUIEngine.GUIText(GUIFonts.VeryLarge, GUI.Local("GUI_MANUAL_INPUT_TITLE"));
            InfoText = this.GetInfoText();
            InfoText.Colour = GUIEngine.GUIColour.Yellow;
            TopFrame.LayerBias = GUIEngine.GUILayer.Text;
            TopFrame.Layout.Add(TitleText, GUIEngine.GUILocation.Top);
            TopFrame.Layout.Add(InfoText, GUIEngine.GUILocation.Bottom);
            BackButton = new GUIButtonToUnshowScreen();
            TopFrame.Layout.Add(
                BackButton,
                GUIEngine.GUILocation.TopLeft,
                new UnityEngine.Vector2(
                    GUIDefaultStyle.BorderXOffset * GUI.Bounds.Width, 
                    0.0f));
            Root.Layout.Add(TopFrame, GUIEngine.GUILocation.Top);

            // Lower area
            BottomFrame = new GUIEngine.GUIContainer(
                new GUIEngine.GUIRectangle(
                    0, title_h,
                    GUI.Bounds.Width, GUI.Bounds.Height - title_h));

            UnityEngine.Texture2D texture = Rendering.ResTexture2D.Get("GUI_BlueBox01");
            // Nine-sliced box made from the whole texture, with an inner rectangle inset 32 pixels
            // at left and right and 26 at top and bottom, so the corners keep their size when the
            // frame is stretched.
            GUIEngine.GUIImageFramed box_image = new GUIEngine.GUIImageFramed(
                texture,
                new GUIEngine.GUIRectangle(
                    0, 0, 
                    GUIEngine.Texture2DExtensionMethods.GetWidth(texture), 
                    GUIEngine.Texture2DExtensionMethods.GetHeight(texture)),
                new GUIEngine.GUIRectangle(
                    32, 26,
                    GUIEngine.Texture2DExtensionMethods.GetWidth(texture) - 64, 
                    GUIEngine.Texture2DExtensionMethods.GetHeight(texture) - 52));

            // Code frame
            CodeFrame = new GUIEngine.GUIContainer(
                UnityEngine.Vector2.zero,
                UnityEngine.Vector2.zero,
                new UnityEngine.Vector2(0.85f, 0.3f),
                UnityEngine.Vector2.zero,
                new GUIEngine.GUIImageFramed(box_image),
                null);
            BottomFrame.Layout.Add(CodeFrame, GUIEngine.GUILocation.Top);

            // Starts empty, so AddSeparator returns an empty string and the code area shows
            // nothing.
            Code = string.Empty;
            CodeText = new GUIEngine.GUIText(GUIFonts.VeryLarge, AddSeparator(Code));
            CodeText.Colour = GUIEngine.GUIColour.Yellow;
            CodeFrame.Layout.Add(CodeText, GUIEngine.GUILocation.Centre);

            // Keyboard frame
            KeyboardFrame = new GUIEngine.GUIContainer(
                UnityEngine.Vector2.zero,
                UnityEngine.Vector2.zero,
                new UnityEngine.Vector2(0.85f, 0.7f),
                UnityEngine.Vector2.zero,
                new GUIEngine.GUIImageFramed(box_image),
                null);
            BottomFrame.Layout.Add(KeyboardFrame, GUIEngine.GUILocation.Bottom);

            Root.Layout.Add(BottomFrame, GUIEngine.GUILocation.Bottom);

            // Keyboard buttons in a layout
            Keyboard = new GUIEngine.GUIContainer();
            Keyboard.RSize = new UnityEngine.Vector2(0.9f, 0.8f);
            KeyboardFrame.Layout.Add(Keyboard, GUIEngine.GUILocation.Centre);
            GUIEngine.GUIImage key_image = new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_KeyboardButton"));
            // keyNames and keyIDs are parallel arrays. Each digit key uses its own value as ID, -1
            // marks delete and -2 marks enter. key_ButtonReleased appends a digit key's Name, so
            // that Name must be the digit itself.
            string[] keyNames =
            {
                "1", "2", "3", "4", "5", GUI.Local("GUI_KEYBOARD_DELETE"),
                "6", "7", "8", "9", "0", GUI.Local("GUI_KEYBOARD_ENTER")
            };
            int[] keyIDs =
            {
                1, 2, 3, 4, 5, -1,
                6, 7, 8, 9, 0, -2
            };
            for (int i = 0; i < keyNames.Length; ++i)
            {
                GUIEngine.GUIText text = new GUIEngine.GUIText(GUIFonts.LargeB, keyNames[i]);
                text.DropShadow = false;
                text.Colour = GUIEngine.GUIColour.Black;
                ManualInput.KeyboardButton button = new ManualInput.KeyboardButton();
                button.Name = keyNames[i];
                button.ID = keyIDs[i];
                button.TextPadding = new UnityEngine.Vector2(24, 16);
                button.Legend = text;
                button.Background = new GUIEngine.GUIImage(key_image);
                button.ButtonReleased += this.key_ButtonReleased;
                if(button.ID == -2)
                {
                    Enter = button;
                    // Enter starts disabled until UpdateEnterButton sees 12 digits or a text that
                    // matches a cheat.
                    Enter.Deactivate();
                }
                Keyboard.Add(button);
            }
            // The 12 keys divided by 2 give 6, matching the two rows of six in which keyNames is
            // written.
            KeyboardLayout = new GUIEngine.GridLayout(2, keyNames.Length / 2);
            Keyboard.Layout = KeyboardLayout;

            base.Init();
        }

        #endregion
        #region Functionality

        private void key_ButtonReleased(object _sender, GUIEngine.GUIButton.ButtonEventArgs _args)
        {
            // Dispatches on the IDs set in OnInboundBegin: digits are 0 to 9, -1 deletes and -2
            // enters.
            int id = ((GUIEngine.GUIButton)_sender).ID;
            if (id >= 0)
            {
                // Digits typed past the twelfth are dropped, but the Enter state is still
                // refreshed.
                if (Code.Length < ManualInput.NumDigitsInCode)
                {
                    this.CodeAppend(((GUIEngine.GUIButton)_sender).Name);
                }
                this.UpdateEnterButton();
            }
            else if (id == -1)
            {
                this.CodeDelete();
            }
            else if (id == -2)
            {
                this.CodeEnter();
            }

            // Re-adding CodeText at Centre makes the layout place it again now that its text, and
            // so its width, has changed.
            CodeFrame.Remove(CodeText);
            CodeFrame.Layout.Add(CodeText, GUIEngine.GUILocation.Centre);
        }

        // Add hyphens
        private string AddSeparator(string _iCode)
        {
            // Splits the digits into groups of four joined by hyphens. For example, "123456" gives
            // "1234-56", twelve digits give "1234-5678-9012", and an empty string gives "".
            string s = string.Empty;
            int i = _iCode.Length;  // how much left to build
            int j = 0; // where the current granule is starting
            int k = 4; // length of a granule of digits
            // The strict greater-than keeps a final group of exactly four digits out of the loop,
            // so the loop never adds a trailing hyphen.
            while (i > k)
            {
                s = s + _iCode.Substring(j, k) + "-";
                i -= k;
                j += k;
            }
            s = s + _iCode.Substring(j, i);
            // After a group has just been filled at 4 or 8 digits, a trailing hyphen is shown, so
            // "12345678" gives "1234-5678-". At 12 digits no hyphen is added.
            if (_iCode.Length == 4 || _iCode.Length == 8)
            {
                s = s + "-";
            }
            return s;
        }

        // Append a digit to the code
        private void CodeAppend(string _digit)
        {
            Code += _digit;
            CodeText.Text = this.AddSeparator(Code);
        }

        // Delete the last element of the code
        private void CodeDelete()
        {
            // Deleting on an empty code changes nothing but still refreshes Enter.
            if (Code.Length > 0)
            {
                Code = Code.Remove(Code.Length - 1);
                CodeText.Text = this.AddSeparator(Code);
            }
            this.UpdateEnterButton();
        }

        // If we have typed a code, enable the enter button
        private void UpdateEnterButton()
        {
            // The cheat lookup uses the hyphenated display text, so a cheat key must be written
            // the way AddSeparator formats it.
            if (Code.Length == ManualInput.NumDigitsInCode || this.CheatCodes.ContainsKey(CodeText.Text))
            {
                Enter.Activate();
            }
            else
            {
                Enter.Deactivate();
            }
        }

        private void CodeEnter()
        {
            if (this.CheatCodes.ContainsKey(CodeText.Text))
            {
                // Runs the cheat, then shows its method name in a centred box. Afterwards control
                // falls through to the UnshowScreen call at the end of this method.
                this.CheatCodes[CodeText.Text]();
                GUIEngine.GUIText text = new GUIEngine.GUIText(GUIFonts.Large, this.CheatCodes[CodeText.Text].Method.Name);
                text.AutoSize = true;
                GUIEngine.GUIContainer cheat = new GUIEngine.GUIContainer(new GUIEngine.GUIImageFramed(GUI.ButtonBackgroundHighlight), text);
                this.Root.Layout.Add(cheat, GUIEngine.GUILocation.Centre);
            }
            else
            {
                // Enter is only active at 12 digits in this branch, so CodeText.Text is always 14
                // characters: 12 digits and two hyphens. c_digitShuffle sends each text position
                // to a slot. The hyphens at text positions 4 and 9 land in slots 12 and 13, which
                // the parse skips, so the 12 parsed characters are the digits in shuffled order.
                char[] shuffledCode = new char[ManualInput.NumDigitsInCode + 2];
                for (uint i = 0; i < ManualInput.NumDigitsInCode + 2; ++i)
                {
                    shuffledCode[ManualInput.c_digitShuffle[i]] = this.CodeText.Text[(int)i];
                }
                // Twelve digits are at most 999999999999, which is below 2^40, so the value fits
                // in a ulong and uses only bits 0 to 39.
                ulong code = ulong.Parse(new string(shuffledCode, 0, ManualInput.NumDigitsInCode));
                code ^= ManualInput.c_mutateXOR;

                // These are the decoded SyncData values + checksum bits
                byte[] values = new byte[5]
                {
                    (byte)((code >> 31) & ((1 << 8) - 1)),
                    (byte)((code >> 23) & ((1 << 8) - 1)),
                    (byte)((code >> 15) & ((1 << 8) - 1)),
                    (byte)((code >> 7) & ((1 << 8) - 1)),
                    (byte)((code >> 0) & ((1 << 7) - 1))
                };
                // values holds four 8-bit fields read from bits 31, 23, 15 and 7, plus a 7-bit
                // check field from bits 0 to 6. The checksum is 228 plus the four bytes, and only
                // its low 7 bits are compared. For example, bytes 1, 2, 3 and 4 give 238, and 238
                // & 127 = 110, so values[4] must be 110.
                uint checksum = 228;
                for (uint i = 0; i < 4; ++i)
                {
                    checksum += values[i];
                }

                // The && short-circuits, so ApplyCode is only called once the checksum matches.
                if ((checksum & ((1 << 7) - 1)) == values[4] && this.ApplyCode(new SyncData(values[0], values[1], values[2], values[3])))
                {
                    // On success the method leaves through SendToHomeScreen and returns before the
                    // UnshowScreen call at the end.
                    SendToHomeScreen();
                    return;
                }
                else
                {
                    GUIEngine.GUIText label = new GUIEngine.GUIText(GUIFonts.Large, GUI.Local("GUI_MANUAL_INPUT_INVALID_CODE"));
                    label.AutoSize = true;
                    label.Colour = GUIEngine.GUIColour.Yellow;
                    StandardButton closeButton = new StandardButton(
                        StandardButton.DefaultSize,
                        new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackground")),
                        new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_ButtonBannerBackgroundhighlight")),
                        new GUIEngine.GUIImage(Rendering.ResTexture2D.Get("GUI_icon_tick")));
                    // The tick button only closes the popup, leaving the keypad screen underneath.
                    closeButton.ButtonReleased += (_sender, _args) => { GUI.ScreenManager.UnshowScreen(); return; };
                    GUIEngine.GUIContainer failedPopup = new GUIEngine.GUIContainer();
                    failedPopup.ASize = new UnityEngine.Vector2(GUI.Bounds.Width * 0.75f, GUI.Bounds.Height * 0.5f);
                    failedPopup.Background = new GUIEngine.GUIImageFramed(Rendering.ResTexture2D.Get("GUI_dialog_blue"), 12, 16);
                    failedPopup.Layout.Add(label, GUIEngine.GUILocation.Centre);
                    failedPopup.Layout.Add(closeButton, GUIEngine.GUILocation.BottomRight, new UnityEngine.Vector2(-24, -24));
                    GUI.DeclarePopupBackButton(closeButton);
                    GUI.ShowPopup(failedPopup);

                    // After a failure the code is cleared and Enter is disabled, so the player
                    // starts again from an empty entry.
                    Code = string.Empty;
                    CodeText.Text = Code;
                    Enter.Deactivate();
                    return;
                }
            }

            // Reached only after a cheat has run.
            GUI.ScreenManager.UnshowScreen();
        }
        #endregion
        #region keyboard button implementation
        /// <summary>
        /// Implements the custom behaviour and response for the neat keyboard buttons.
        /// </summary>
        public class KeyboardButton : GUIEngine.GUIButton
        {
            /// <summary>
            /// Prepare the neat keyboard button
            /// </summary>
            public KeyboardButton()
            {
                // Each key wires up its own tint and click-sound handlers here; ManualInput
                // subscribes key_ButtonReleased separately for the input logic.
                this.ButtonHeld += this.HeldHandler;
                this.ButtonUnheld += this.UnheldHandler;
                this.ButtonReleased += this.ReleasedHandler;
            }

            /// <summary>
            /// When the neat keyboard buttons are held, change the tint to indicate that action.
            /// </summary>
            /// <param name="_sender">The button that received the event</param>
            /// <param name="_args">The standard arguments</param>
            public virtual void HeldHandler(object _sender, GUIEngine.GUIButton.ButtonEventArgs _args)
            {
                this.Colour = GUIEngine.GUIColour.YellowGreen;
            }
            /// <summary>
            /// When the neat keyboard buttons are un-held (including when they are released), return to normal
            /// </summary>
            /// <param name="_sender">The button that received the event</param>
            /// <param name="_args">The standard arguments</param>
            public virtual void UnheldHandler(object _sender, GUIEngine.GUIButton.ButtonEventArgs _args)
            {
                this.Colour = GUIEngine.GUIColour.White;
            }

            /// <summary>
            /// When the neat keyboard buttons are released make a click sound.
            /// </summary>
            /// <param name="_sender">The button that received the event</param>
            /// <param name="_args">The standard arguments</param>
            public virtual void ReleasedHandler(object _sender, GUIEngine.GUIButton.ButtonEventArgs _args)
            {
                GUI.PlayOneShot(GUISounds.Keypress);
            }
        }
        #endregion
    }
}
