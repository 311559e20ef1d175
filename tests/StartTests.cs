/*
 * Starts the game from a new save folder and checks its printed log: a bare 60-frame run stays on
 * the splash screen, and a scripted first start passes the location services question and reaches
 * the main menu.
 */
using System.IO;
using Xunit;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void TheStartLoadsTheSplashScreenAndRunsItsFrames()
        {
            string output = Start.Run("--frames", "60", "--save", Start.SaveFolder());
            Assert.Contains("== frame 60: level SplashScreen, screen \"Splash\"", output);
            Assert.Contains("[host] 60 frames, 0 exceptions", output);
        }

        [Fact]
        public void AFirstStartAsksAboutLocationServicesThenShowsTheMainMenu()
        {
            // Each event line is a frame number and an action, and show prints that frame's
            // screen; the tick tap at 200 answers the question shown at 150.
            string output = Start.Play(Start.SaveFolder(), 260, new[] { "150 show", "200 tap \"GUI_icon_tick\"", "260 show" });
            Assert.Contains("== frame 150: level MainMenu, screen \"LSP\"", output);
            Assert.Contains("== frame 260: level MainMenu, screen \"Main Menu\"", output);
            Assert.Contains("text \"Play game\"", output);
            Assert.Contains("0 exceptions", output);
        }
    }
}
