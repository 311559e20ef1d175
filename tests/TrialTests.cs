/*
 * Runs the host program in this process with trial mode switched on, feeding it a temporary input
 * file. It then checks the log for the purchase button, a market link with no purchase, the upsell
 * screen on exit and a quit with no exceptions.
 */
using System.IO;
using GameCodeShared;
using Xunit;

namespace Tests
{
    // Trial mode is set by nothing in the game: only this test's own call sets it, in-process.
    public class TrialTests
    {
        [Fact]
        public void InTrialTheMenuOffersTheFullGameBuyingNeverCompletesAndExitShowsTheUpsell()
        {
            string input = Path.GetTempFileName();
            // Each line is a frame and an action; the second Exit game tap, made on the upsell
            // screen, is the one that quits.
            File.WriteAllLines(input, new[] {
                "200 tap \"GUI_icon_tick\"", "260 show",
                "270 tap \"Purchase game\"", "330 show",
                "340 tap \"Exit game\"", "400 show",   // in trial, leaving shows the full game first
                "410 tap \"Exit game\"",
            });
            StringWriter output = new StringWriter();
            InProcess.NewGame();
            // IsTrialMode is static state set before Run; the finally clears it so that later
            // in-process tests start outside trial.
            GameController.IsTrialMode = true;
            try
            {
                Host.Program.Run(new[] { "--frames", "500", "--save", InProcess.SaveDir, "--input", input }, output);
            }
            finally
            {
                GameController.IsTrialMode = false;
            }
            string log = output.ToString();
            Assert.Contains("text \"Purchase game\"", Start.Screen(log, 260));
            Assert.Contains("[market] market://details?id=com.microsoft.kinectimals (no purchase)", log);
            Assert.Contains("== frame 330: level MainMenu, screen \"Main Menu\"", log);
            string upsell = Start.Screen(log, 400);
            Assert.StartsWith("== frame 400: level MainMenu, screen \"Upsell\"", upsell);
            Assert.Contains("text \"Exit game\"", upsell);
            Assert.Contains("0 exceptions, quit", log);
        }
    }
}
