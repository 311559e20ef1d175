using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GameCodeShared;
using Xunit;

namespace Tests
{
    // The skipping game, played from the start: a rope from the inventory (free play) and the tutorial
    // challenge from the Challenges screen. A tap makes the cat crouch and jump; the rope passes under its
    // feet once a turn (in free play at 30 skips a minute, every 60 frames from frame 563; in the tutorial
    // at 20 a minute, every 90 frames from frame 651), so a tap 10 frames before a pass is in time.
    public class SkippingGameTests
    {
        [Fact]
        public void TapsInTimeCountSkipsALateTapTripsAndTheSkipsPlayWithTheCat()
        {
            // the playful cat has a rope: ten skips, then a tap two frames before the rope comes; then
            // the game is left for home, where the skips (playedness 30) have met the cat's playfulness
            string save = Start.AdoptedCat();
            Start.Edit(save, root =>
            {
                Start.Unlock(root, "Skipping_Sport");
                // The desires are saved as a float list ordered by CatDesireID, so the enum value
                // is used as the index.
                root.Element("m_currentCat").Element("Desires").Elements("float").ElementAt((int)CatDesireID.Playfulness).Value = "2";
            });
            List<string> events = new List<string>(Start.ToHome)
            {
                "340 tap \"GUI_InventoryIcon\"", "380 drag 800 400 200 400 6", "410 tap \"Skipping\"", "441 tap \"GUI_Skipping_Sport\"",
            };
            // Passes at frames 563, 623, ..., 1103: ten passes, each tapped 10 frames early,
            // giving ten skips.
            for (int pass = 563; pass <= 1103; pass += 60)
            {
                events.Add((pass - 10) + " tap 480 400");
            }
            // The next pass comes at frame 1163, so the tap at 1161 is two frames early: too late,
            // and it trips.
            events.AddRange(new[] { "1161 tap 480 400", "1180 show", "1190 tap \"GUI_Pause\"", "1230 tap \"Stop skipping\"", "1400 show", "1420 pause" });
            string output = Run(save, 1422, events);

            Assert.Contains("Skipping: skip 10", output);
            Assert.DoesNotContain("Skipping: skip 11", output);
            Assert.Contains("Skipping: trip 1 (Tripping)", output);
            Assert.Contains("text \"10\"", Start.Screen(output, 1180));
            Assert.Contains("== frame 1400: level MainInteraction, screen \"Home\"", output);
            Assert.Contains("0 exceptions", output);
            // Playfulness started at 2 and must fall below 0.1 through the skips.
            Assert.True(Start.Desires(Start.Saved(save))[(int)CatDesireID.Playfulness] < 0.1f);
        }

        [Fact]
        public void AChallengeEndsWithTheMedalItsSkipsGive()
        {
            // the tutorial (bronze 8, silver 13): eight skips, then the cat stands and trips until the
            // clock runs out; bronze and its 15 coins, not silver
            string save = Start.AdoptedCat();
            List<string> events = new List<string>(Start.ToHome)
            {
                "340 tap \"GUI_ChallengesIcon\"", "380 tap \"GUI_skipping_challenge\"", "421 tap \"GUI_icon_tick\"", "480 show",
            };
            // Five passes 90 frames apart (the first event's 5 skips at 20 a minute), then three
            // passes 60 frames apart. That makes eight skips, at bronze (8) and below silver (13).
            foreach (int pass in new[] { 651, 741, 831, 921, 1011, 1071, 1131, 1191 })
            {
                events.Add((pass - 10) + " tap 480 400");
            }
            // Nothing is tapped after the eighth skip, so the result at frame 1720 comes only
            // after the clock has run out.
            events.AddRange(new[] { "1720 show", "1730 pause" });
            string output = Run(save, 1732, events);

            Assert.Contains("== frame 480: level SkippingGame, screen \"MiniGame\"", output);
            Assert.Contains("text \"3\"", Start.Screen(output, 480));
            Assert.Contains("Skipping: bonus time 3", output);
            Assert.Contains("Skipping: 8 skips", output);
            string result = Start.Screen(output, 1720);
            Assert.Contains("level SkippingGame, screen \"Challenges\"", result);
            Assert.Contains("text \" 8\"", result);
            Assert.Contains("text \"You won bronze!\"", result);
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            XElement tutorial = Start.Challenge(state, "SkippingGame_Tutorial");
            Assert.Equal("Bronze", tutorial.Element("m_medal").Value);
            Assert.Equal("8", tutorial.Element("m_highScore").Value);
            // The 15 coins are bronze's alone, since silver was not reached.
            Assert.Equal("15", state.Element("m_money").Value);
        }

        [Fact]
        public void TheChallengeFileGivesEachSkippingChallengeItsEventsRopeAndRewards()
        {
            // the file's own values, not the code's defaults (30 s, 15/25/35 skips, the basic rope, trips allowed)
            InProcess.NewGame();
            ChallengeSetupSkippingGame tutorial = (ChallengeSetupSkippingGame)GameController.GetChallenge(ChallengeID.SkippingGame_Tutorial);
            // These are the file's values, 8/13/16, not the code's default 15/25/35.
            Assert.Equal(new uint[] { 8, 13, 16 }, new[] { tutorial.BronzeReward, tutorial.SilverReward, tutorial.GoldReward }.Select(r => r.PointsNeeded));
            Assert.Equal(60u, tutorial.GoldReward.RewardGold);
            Assert.Equal(6, tutorial.m_events.Length);
            SkipEvent first = Assert.IsType<SkipEvent>(tutorial.m_events[0]);
            Assert.Equal(new[] { 5, 20 }, new[] { first.m_numSkips, first.m_atSkipsPerMin });
            SkipBonusEvent bonus = Assert.IsType<SkipBonusEvent>(tutorial.m_events[1]);
            Assert.Equal(new[] { 3, 2 }, new[] { bonus.m_bonusTime, bonus.m_showTime });
            Assert.True(tutorial.IsChallenge());

            ChallengeSetupSkippingGame hard = (ChallengeSetupSkippingGame)GameController.GetChallenge(ChallengeID.SkippingGame_Hard_Five);
            // The file gives 48 seconds in place of the 30-second default.
            Assert.Equal(48f, hard.m_challengeTime);
            Assert.False(hard.m_tripsAllowed);
            Assert.Equal(UnlockableItemID.Skipping_Fancy, hard.m_unlockableID);
            Assert.Equal(UnlockableItemID.Environment_Glacier, hard.Environment);
            Assert.Equal(new uint[] { 35, 40, 45 }, new[] { hard.BronzeReward, hard.SilverReward, hard.GoldReward }.Select(r => r.PointsNeeded));
        }

        // ---- running and the save

        static string Run(string save, int frames, IEnumerable<string> events)
        {
            // Runs without a camera, as on the device where the adopted save was made.
            return Start.Play(save, frames, events, "--no-camera");
        }

    }
}
