using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    // Sync with the Xbox version, from the start: a stone's code typed in, a QR code shown and scanned back in.
    public class SyncTests
    {
        // A stone's code for the African lion at the beach, with the heart pendant and the brown leather collar.
        const string LionCode = "7437-2188-5348";

        // A game whose cheetah (at home in the glade) has been played: a first start on a device without
        // a camera picks the cat and goes to the background, which saves.
        static readonly Lazy<string> s_played = new Lazy<string>(() =>
        {
            // Lazy, so the first start runs once however many tests ask for it; tests copy from
            // this folder and never edit it.
            string save = Start.SaveFolder();
            // The pause at 500 is what writes gamestate.sav, so the run must go past it, here to
            // 510.
            Run(save, 510, new[] { "--no-camera" }, Tap(200, "GUI_PLAY_GAME"), Tap(270, "Animal_cheetah_Name"), "500 pause");
            return save;
        });

        [Fact]
        public void AStoneCodeTypedInChangesTheCatAndItsHome()
        {
            string save = PlayedSave();
            // The twelve digits go in at 520 to 630, so the screen at 650 holds the whole code.
            // Enter follows the last digit, and the pause at 805 saves what Saved reads.
            string output = Run(save, 810, new string[0], ToManualInput().Concat(Type(520, LionCode)).Concat(new[] { "650 show", Tap(660, "GUI_KEYBOARD_ENTER"), "800 show", "805 pause" }).ToArray());
            Assert.Contains("text \"" + LionCode + "\"", Start.Screen(output, 650));
            Assert.Contains("== frame 800: level MainInteraction, screen \"Home\"", output);
            Assert.Equal(new[] { "LionAfrican", "Environment_Beach", "Collar_LeatherBrown", "Pendant_Heart", "25" }, Saved(save));
        }

        [Fact]
        public void AWrongCodeIsRefused()
        {
            string save = PlayedSave();
            // The tick at 730 dismisses the invalid-code message, which leaves Manual Input open
            // and the cheetah's save unchanged.
            string output = Run(save, 810, new string[0], ToManualInput().Concat(Type(520, "1234-5678-9012")).Concat(new[] { Tap(660, "GUI_KEYBOARD_ENTER"), "720 show", "730 tap \"GUI_icon_tick\"", "800 show", "805 pause" }).ToArray());
            Assert.Contains("text \"" + Local("GUI_MANUAL_INPUT_INVALID_CODE") + "\"", Start.Screen(output, 720));
            Assert.Contains("== frame 800: level MainMenu, screen \"Manual Input\"", output);
            Assert.Equal(new[] { "Cheetah", "Environment_Glade", "Collar_None", "Pendant_None", "0" }, Saved(save));
        }

        [Fact]
        public void TheQrCodeShownForTheXboxScansBackIn()
        {
            // out: the lion's code typed in, then Pause, Synchronization, Sync to Xbox
            string shown = Run(PlayedSave(), 1040, new string[0], ToManualInput().Concat(Type(520, LionCode)).Concat(new[] { Tap(650, "GUI_KEYBOARD_ENTER"),
                "800 tap \"GUI_Pause\"", Tap(860, "GUI_SYNCHRONIZATION"), Tap(920, "GUI_SYNC_TO_XBOX_360"), Tap(980, "GUI_OK"), "1040 show" }).ToArray());
            // The search starts at frame 1040's header, so an image from an earlier frame can't
            // match.
            Match qr = Regex.Match(shown.Substring(shown.IndexOf("== frame 1040: level MainInteraction, screen \"Sync To Xbox\"")), "image (\\S+\\.png) ");
            Assert.True(qr.Success, shown);

            // in: the cheetah's game scans that picture with the camera
            string save = PlayedSave();
            // --picture gives this PNG in place of a camera. This run starts from a fresh copy of
            // the cheetah's save, so the lion can only come from the scanned code.
            string output = Run(save, 610, new[] { "--picture", qr.Groups[1].Value }, "200 tap \"GUI_icon_tick\"", Tap(300, "GUI_SYNCHRONIZATION"), Tap(360, "GUI_CAMERA_SCAN"), Tap(430, "GUI_OK"),
                "450 show", "600 show", "605 pause");
            Assert.Contains("text \"" + Local("GUI_Transfer_Successful") + "\"", Start.Screen(output, 450));
            Assert.Contains("== frame 600: level MainInteraction, screen \"Home\"", output);
            Assert.Equal(new[] { "LionAfrican", "Environment_Beach", "Collar_LeatherBrown", "Pendant_Heart", "25" }, Saved(save));
        }

        static string Run(string save, int frames, string[] options, params string[] events)
        {
            return Start.Play(save, frames, events, options);
        }

        static string PlayedSave()
        {
            string save = Start.SaveFolder();
            // Only gamestate.sav is copied. Each test gets its own folder, and the played one
            // stays the cheetah's.
            File.Copy(Path.Combine(s_played.Value, "gamestate.sav"), Path.Combine(save, "gamestate.sav"));
            return save;
        }

        // The start asks about location services (tick), then Main menu, Synchronization, Manual input and its instructions' OK.
        static IEnumerable<string> ToManualInput()
        {
            return new[] { "200 tap \"GUI_icon_tick\"", Tap(300, "GUI_SYNCHRONIZATION"), Tap(360, "GUI_MANUAL_INPUT"), Tap(420, "GUI_OK") };
        }

        // A code's digits tapped on the keypad, ten frames apart.
        static IEnumerable<string> Type(int frame, string code)
        {
            // Dashes are dropped and each digit is tapped by its own label, digit i at frame + 10
            // i. Twelve digits from 520 end at 630.
            return code.Replace("-", "").Select((digit, i) => (frame + 10 * i) + " tap \"" + digit + "\"");
        }

        static string Tap(int frame, string id)
        {
            return frame + " tap \"" + Local(id) + "\"";
        }

        // A string of the English table, as the screen shows it.
        static string Local(string id)
        {
            // First throws when the id is absent, so a renamed string fails here and not on a
            // missing tap.
            XDocument strings = XDocument.Load(Path.Combine(AppContext.BaseDirectory, "Resources", "Text", "en.xml"));
            return strings.Root.Elements("String").First(s => (string)s.Attribute("id") == id).Value;
        }

        // The saved cat's breed, its home, collar and pendant, and the money.
        static string[] Saved(string save)
        {
            string saved = File.ReadAllText(Path.Combine(save, "gamestate.sav"));
            // A field that isn't found gives "", so the Assert.Equal fails rather than throws.
            // Only the first occurrence of each tag is read.
            return new[] { "Breed", "m_homeEnvironment", "Collar", "Pendant", "m_money" }.Select(f => Regex.Match(saved, "<" + f + ">([^<]*)</" + f + ">").Groups[1].Value).ToArray();
        }
    }
}
