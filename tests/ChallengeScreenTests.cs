/*
 * Drives the game in a separate process with scripted taps and key presses to reach the skipping
 * tutorial, lets the tutorial run out on its clock, then checks the screen dumps that the "show"
 * events print at the given frames.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // The challenge screens and the mini-game front end, played through the skipping tutorial (the
    // challenge that is open from the first start and ends by its clock, ~frame 1700).
    public class ChallengeScreenTests
    {
        /// <summary>
        /// These taps come after Start.ToHome, whose last event is at frame 260 and which shows
        /// Home by 330: the challenges icon, the skipping challenge, then the tick that confirms
        /// it.
        /// </summary>
        static readonly string[] ToTheTutorial =
        {
            "340 tap \"GUI_ChallengesIcon\"", "380 tap \"GUI_skipping_challenge\"", "421 tap \"GUI_icon_tick\"",
        };

        static string Run(int frames, params string[] events)
        {
            // Each run starts from its own copy of the adopted-cat save, with no camera, so the
            // runs share no saved state.
            return Start.Play(Start.AdoptedCat(), frames, Start.ToHome.Concat(ToTheTutorial).Concat(events), "--no-camera");
        }


        [Fact]
        public void TheResultsPageReplaysTheChallenge()
        {
            string output = Run(1830, "1720 show", "1730 tap \"GUI_icon_refresh\"", "1830 show");
            // The tutorial ends around frame 1700, so by 1720 its results page shows, with a score
            // of 0 because no skipping input was given.
            string result = Start.Screen(output, 1720);
            Assert.Contains("level SkippingGame, screen \"Challenges\"", result);
            Assert.Contains("text \" 0\"", result);
            Assert.Contains("image GUI_icon_refresh", result);
            string again = Start.Screen(output, 1830);
            // The refresh icon starts the same challenge again, so the mini-game screen is back at
            // 1830.
            Assert.Contains("level SkippingGame, screen \"MiniGame\"", again);
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void StoppingAChallengeFromItsPauseMenuAsksFirstThenGoesHome()
        {
            string output = Run(900, "600 key Escape", "660 show", "670 tap \"Stop skipping\"", "730 show",
                "740 tap \"GUI_icon_tick\"", "900 show");
            // Escape at 600 opens the pause menu, and its restart option confirms that the menu is
            // showing before Stop is tapped.
            Assert.Contains("text \"Restart challenge\"", Start.Screen(output, 660));
            Assert.Contains("level SkippingGame, screen \"Popup\"", Start.Screen(output, 730));
            Assert.Contains("== frame 900: level MainInteraction, screen \"Home\"", output);
            Assert.Contains("0 exceptions", output);
        }
    }
}
