using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GestureLib;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    // The tricks game, played from the start: a challenge launched from the Challenges screen, gestures
    // drawn on the screen, the tricks they play scored by the challenge. Later starts begin from the save
    // of a first start that adopted a cat, with the challenges and tricks a player would have unlocked.
    public class TricksGameTests
    {
        // a later start: Home, the Challenges screen (launches go through the challenge's tick at 450)
        static readonly string[] s_toChallenges = { Start.ToHome[0], Start.ToHome[1], "340 tap \"GUI_ChallengesIcon\"" };

        // sit (a line down, held), then a flick up: the high jump
        const string c_highJump = "stroke 480 200 480 450 480 450 480 450 480 150 40";
        /// <summary>
        /// Right to left over 6 frames; c_rollOverRight is the mirror image.
        /// </summary>
        const string c_rollOverLeft = "drag 700 350 300 350 6";
        const string c_rollOverRight = "drag 300 350 700 350 6";

        [Fact]
        public void TheTutorialTeachesItsTrickAndEndsWithItsMedal()
        {
            string save = Start.AdoptedCat();
            // The pause at 860 saves, and frame 862 is past it.
            string output = Run(save, 862, s_toChallenges, "400 tap \"Tricks tutorial jump\"", "450 tap \"GUI_icon_tick\"",
                "560 stroke 480 500 480 200 480 200 480 200 30", "600 show",
                "660 drag 480 500 480 200 6", "690 show", "700 tap 480 300", "740 show", "750 tap \"GUI_icon_tick\"", "860 pause");

            // a line up held before it is let go is no jump: the tutorial says why; flung, it is
            Assert.Contains("text \"Tutorial help let go quicker\"", Start.Screen(output, 600));
            Assert.Contains("Trick: Jump", output);
            Assert.Contains("text \"Challenge complete\\n\"", Start.Screen(output, 690));
            Assert.Contains("text \"Challenge completed!\"", Start.Screen(output, 740));
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            Assert.Equal("Completed", Start.Challenge(state, "Tricks_Tutorial_Jump").Element("m_medal").Value);
            // Completing the jump tutorial adds the sit tutorial's entry.
            Assert.NotNull(Start.Challenge(state, "Tricks_Tutorial_Sit"));
            Assert.Contains("Jump", state.Element("m_unlockedTricks").Descendants("TrickID").Select(t => t.Value));
        }

        [Fact]
        public void TheRightTricksScoreTheirSequenceAndAWrongOneGoesBackToItsStart()
        {
            string save = Unlocked(new[] { "TricksGame_Sequence" }, "Sit", "HighJump", "RollOverLeft", "RollOverRight");
            string output = Run(save, 960, s_toChallenges, "400 tap \"Tricks game sequence\"", "450 tap \"GUI_icon_tick\"",
                "610 " + c_highJump, "670 show", "680 " + c_rollOverRight, "730 show",
                "740 " + c_highJump, "800 " + c_rollOverLeft, "840 " + c_rollOverRight, "870 show", "880 tap 480 300", "920 show");

            // the high jump was right (its sequence goes on), the roll to the right was not: back to the high jump
            Assert.Contains("text \"Roll over left\\n\"", Start.Screen(output, 670));
            Assert.Contains("image GUI_Trick_HighJump (108,496 128x128)", Start.Screen(output, 730));
            // After the wrong roll, the score shown is still 0.
            Assert.Contains("text \"0\"", Start.Screen(output, 730));
            // the whole sequence scores its points; a tap then turns the time left into points
            Assert.Contains("text \"300\"", Start.Screen(output, 870));
            Assert.Contains("text \"You won gold!\"", Start.Screen(output, 920));
            // The final score's text has a leading space; the time left has been added to the 300.
            Assert.True(int.Parse(Start.Screen(output, 920).Split("text \" ")[1].Split('"')[0]) > 300);
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void AGrabRingTakenByATrickGivesItsGoldAndTime()
        {
            string save = Unlocked(new[] { "TricksGame_Medium" }, "SpinningTop", "RollOverRight");
            // Circle gives 19 points, 1.5 turns, drawn over 36 frames.
            string output = Run(save, 712, s_toChallenges, "400 tap \"Tricks game medium\"", "450 tap \"GUI_icon_tick\"",
                "600 stroke " + Circle(480, 320, 150, 18) + " 36", "650 show", "660 " + c_rollOverRight, "700 show", "710 pause");

            // after the spinning top, a ring at the right of the screen; a roll that way takes it
            Assert.Contains("Trick: SpinningTop", output);
            Assert.Contains("image GUI_Coins (864,272 96x96)", Start.Screen(output, 650));
            Assert.DoesNotContain("GUI_Coins", Start.Screen(output, 700));
            // Taking the ring adds time.
            Assert.True(TimeLeft(Start.Screen(output, 700)) > TimeLeft(Start.Screen(output, 650)));
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            // The ring's coins are the only money earned, so both totals match.
            Assert.Equal("5", state.Element("m_money").Value);
            Assert.Equal("5", state.Element("m_totalMoneyEarned").Value);
        }

        // ---- running and the save

        static string Run(string save, int frames, string[] before, params string[] events)
        {
            return Start.Play(save, frames, before.Concat(events), "--no-camera");
        }

        // the time a challenge shows left: the text under "Time"
        static float TimeLeft(string screen)
        {
            // IndexOf gives -1 when "Time" is absent, and Substring then throws.
            string after = screen.Substring(screen.IndexOf("text \"Time\"", StringComparison.Ordinal));
            // Piece 2 is the first text after "Time". InvariantCulture reads the decimal point
            // whatever the machine's locale.
            return float.Parse(after.Split("text \"")[2].Split('"')[0], System.Globalization.CultureInfo.InvariantCulture);
        }

        // one and a half turns clockwise on the screen, from the bottom, in 12 legs a turn
        static string Circle(int _x, int _y, int _r, int _legs)
        {
            // Screen y grows downward, so an angle of pi/2 is the bottom and rising angles go
            // clockwise. Each leg is pi/6, 12 to a turn. Point 0 of Circle(480, 320, 150, 18) is
            // (480, 470).
            return string.Join(" ", Enumerable.Range(0, _legs + 1).Select(i => (int)Math.Round(_x + _r * Math.Cos(Math.PI / 2 + i * Math.PI / 6))
                + " " + (int)Math.Round(_y + _r * Math.Sin(Math.PI / 2 + i * Math.PI / 6))));
        }

        // a save of an adopted cat with these challenges and tricks unlocked
        static string Unlocked(string[] _challenges, params string[] _tricks)
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, root =>
            {
                foreach (string challenge in _challenges)
                {
                    // Start.Item pairs the key element with its value, in the layout the save uses
                    // for unlocked items.
                    root.Element("m_unlockedChallenges").Add(Start.Item(new XElement("ChallengeID", challenge), new XElement("ChallengeHistory",
                        new XElement("m_highScore", 0), new XElement("m_medal", "None"), new XElement("m_history", new XElement("m_playCount", 0)))));
                }
                foreach (string trick in _tricks)
                {
                    root.Element("m_unlockedTricks").Add(Start.Item(new XElement("TrickID", trick), new XElement("ItemPlayHistory", new XElement("m_playCount", 0))));
                }
            });
            return save;
        }
    }

    // The gesture library the tricks rest on, run in this process on the Unity stand-in's player loop.
    [Collection("In-process player")]
    public class TricksGameRuleTests
    {
        [Fact]
        public void ADrawnGestureIsClassifiedAsItsShape()
        {
            Player.Reset();
            GestureSystem gestures = new GestureSystem();
            // The reader is disposed once the set is built from it.
            using (System.Xml.XmlReader reader = XmlFileUtils.OpenFileAsXmlReader("TricksGame/Gestures.xml", false))
            {
                gestures.GestureSet = GestureSet.CreateFromXml(reader, false, false);
            }
            List<GestureState> drawn = new List<GestureState>();
            gestures.AddNewGestureHandler(drawn.AddRange);

            // a caret, a vee (the caret upside down) and a zed (no shape of the set), one after another
            Host.InputScript input = Host.InputScript.Parse(new[] {
                "1 stroke 330 450 480 150 630 450 12", "20 stroke 330 150 480 450 630 150 12", "40 stroke 300 150 650 150 300 450 650 450 18" });
            // The touches are set before each player frame and the gestures advanced after it, up
            // to the script's last frame.
            for (int frame = 1; frame <= input.LastFrame; frame++)
            {
                Input.SetFrame(input.TouchesAt(frame), null);
                Player.Frame();
                gestures.Advance();
            }

            Assert.Equal(3, drawn.Count);
            Assert.All(drawn, g => Assert.Equal(GestureState.Types.Gesture, g.Type));
            Assert.Equal("Caret", drawn[0].Gesture.Name);
            Assert.Equal("Vee", drawn[1].Gesture.Name);
            // A shape outside the set is still reported as a gesture, with a null Gesture.
            Assert.Null(drawn[2].Gesture);
        }
    }
}
