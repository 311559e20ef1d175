/*
 * Plays the game from its start in a separate process to check the main menu and the screens
 * behind it. These cover the audio slider, the about pages in the KR region, cycling the language,
 * the location services choice, the credits, the help entries, deleting the save and exiting. Each
 * test gets a fresh save folder, and the checks read the screen dumps printed at show frames, the
 * host's log lines and the gamestate.sav the run leaves behind.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    // The main menu, options and settings screens, from the start.
    public class MenuTests
    {
        /// <summary>
        /// A first start asks about location services, and the tick at frame 200 accepts and leads
        /// on to the main menu.
        /// </summary>
        static readonly string[] ToMainMenu = { "200 tap \"GUI_icon_tick\"" };

        static string Run(string save, int frames, params string[] events)
        {
            // No host options are passed here, unlike the suites that add --no-camera.
            return Start.Play(save, frames, events);
        }

        static string[] Then(params string[] events)
        {
            // Puts ToMainMenu's tick first, so the events given to it begin at the main menu.
            return ToMainMenu.Concat(events).ToArray();
        }

        [Fact]
        public void TheMusicSliderStoresTheVolumeInTheSave()
        {
            string save = Start.SaveFolder();
            // Dragging from x 795 to x 500 along y 230 over 6 frames pulls the music slider down
            // to 0, while the effects volume keeps the 1 checked below.
            string output = Run(save, 420, Then("260 tap \"Options\"", "320 tap \"Settings\"", "380 show", "390 drag 795 230 500 230 6", "410 pause"));
            Assert.Contains("screen \"Audio Options\"", output);
            string saved = File.ReadAllText(Path.Combine(save, "gamestate.sav"));
            Assert.Equal("0", Regex.Match(saved, "<m_musicVolume>([^<]*)</m_musicVolume>").Groups[1].Value);
            Assert.Contains("<m_effectVolume>1</m_effectVolume>", saved);
        }

        [Fact]
        public void AboutShowsTheBuildsVersionAndInKoreaAboutKoTheRatings()
        {
            // in Korea the splash shows the rating logo too: the menu comes later
            string output = Start.Play(Start.SaveFolder(), 682, new[] { "400 tap \"GUI_icon_tick\"", "460 tap \"Options\"",
                "530 tap \"About\"", "580 show", "590 key Escape", "630 tap \"About ko\"", "680 show" }, "--region", "KR");
            // Escape at 590 leaves About; in the KR region Options also offers "About ko", which
            // opens the ratings page.
            Assert.Contains("text \"About version 1\"", Start.Screen(output, 580));
            string ratings = Start.Screen(output, 680);
            Assert.Contains("screen \"About_ko\"", ratings);
            Assert.Contains("image KoreanRatings", ratings);
        }

        [Fact]
        public void ALanguageChosenInTheSettingsReloadsTheStrings()
        {
            // Each tap moves the language button on to the next language, so English, Deutsch and
            // Español lead to Français, which the reloaded menu uses after the confirmation.
            string output = Run(Start.SaveFolder(), 620, Then("260 tap \"Options\"", "320 tap \"Settings\"",
                "380 tap \"English\"", "390 tap \"Deutsch\"", "400 tap \"Español\"", "410 show",
                "420 tap \"GUI_BackIcon\"", "460 show", "470 tap \"GUI_icon_tick\"", "620 show"));
            Assert.Contains("text \"Français\"", Start.Screen(output, 410));
            // Going back after the change shows a notice that the game returns, and the tick at
            // 470 confirms it.
            Assert.Contains("The game returns", Start.Screen(output, 460));
            string menu = Start.Screen(output, 620);
            Assert.Contains("screen \"Main Menu\"", menu);
            Assert.Contains("text \"Jouer\"", menu);
            Assert.Contains("text \"Quitter le jeu\"", menu);
        }

        [Fact]
        public void RefusingLocationServicesIsStoredAndTheMenuFollows()
        {
            string save = Start.SaveFolder();
            string output = Run(save, 262, "200 tap \"GUI_Cross\"", "260 pause");
            Assert.Contains("== frame 262: level MainMenu, screen \"Main Menu\"", output);
            // The cross at 200 refuses, and the choice is stored as false in the save.
            Assert.Contains("<m_allowLocationServices>false</m_allowLocationServices>", File.ReadAllText(Path.Combine(save, "gamestate.sav")));
        }

        [Fact]
        public void TheCreditsPageThemselvesAndCloseAfterTheLast()
        {
            // The credits turn their own pages: one page shows at 400, a later one by 560, and by
            // 900 they have closed back to Options.
            string output = Run(Start.SaveFolder(), 900, Then("260 tap \"Options\"", "320 tap \"View Credits\"", "400 show", "560 show", "900 show"));
            Assert.Contains("text \"Game design\"", Start.Screen(output, 400));
            Assert.Contains("text \"Art and animation\"", Start.Screen(output, 560));
            Assert.Contains("== frame 900: level MainMenu, screen \"Options\"", output);
        }

        [Fact]
        public void HowToPlayOpensAnEntryAndBackReturns()
        {
            string output = Run(Start.SaveFolder(), 580, Then("260 tap \"Options\"", "320 tap \"How to play\"", "380 show",
                "390 tap \"GUI_Help_Stroking_Icon\"", "450 show", "460 key Escape", "520 key Escape", "580 show"));
            Assert.Contains("== frame 380: level MainMenu, screen \"GenericHelp\"", output);
            Assert.Contains("image GUI_Help_Stroking_Detail", Start.Screen(output, 450));
            // The first Escape leaves the help entry and the second leaves the help list, which
            // puts Options back by 580.
            Assert.Contains("== frame 580: level MainMenu, screen \"Options\"", output);
            Assert.DoesNotContain("unknown group", output);
        }

        [Fact]
        public void DeletingTheSaveStartsANewGame()
        {
            string save = Start.SaveFolder();
            // A first run to frame 210 creates the save, and the money is then set to 500 so that
            // its reset to 0 can be seen.
            Run(save, 210, Then("205 pause"));
            string file = Path.Combine(save, "gamestate.sav");
            Start.Edit(save, root => root.Element("m_money").Value = "500");

            // The second run starts from that save; it answers no location prompt, and it taps
            // Options at 200.
            string output = Run(save, 400, "150 show", "200 tap \"Options\"", "260 tap \"Delete save\"", "320 tap \"GUI_icon_tick\"", "390 pause");

            // The host logs that it read the existing save before the delete.
            Assert.Contains("Read ok: gamestate.sav", output);
            // Confirming the delete writes a new game's save with money 0, and the game returns to
            // the main menu.
            Assert.Contains("<m_money>0</m_money>", File.ReadAllText(file));
            Assert.Contains("== frame 400: level MainMenu, screen \"Main Menu\"", output);
        }

        [Fact]
        public void ExitingFromTheMainMenuSavesAndQuits()
        {
            string save = Start.SaveFolder();
            string output = Run(save, 500, Then("260 tap \"Exit game\"", "320 tap \"GUI_icon_tick\""));
            Assert.Contains("[Application.Quit]", output);
            // The pattern allows 320 to 399 frames, so the game has to quit soon after the tick at
            // 320, well before the run's 500 frames, with no exceptions.
            Assert.Matches("\\[host\\] 3[2-9]\\d frames, 0 exceptions, quit", output);
            Assert.True(File.Exists(Path.Combine(save, "gamestate.sav")));
        }
    }
}
