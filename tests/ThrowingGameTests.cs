using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using BallGame;
using GameCodeShared;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    // The ball game, played from the start: a ball from the inventory (free play) and the tutorial
    // challenge from the Challenges screen. The cat waits at its start position, on the screen's left; a
    // flick up to (275, 200) over 7 frames throws the ball to it at about 656 cm/s, and it catches the
    // ball in the air 0.83 s later, ready for the next throw 55 frames after the last. A quick flat flick
    // to the far left throws the ball into the level's stump; a short slow flick drops it in front of the
    // player. Free play is ready by frame 500; the tutorial's clock runs from frame 536.
    public class ThrowingGameTests
    {
        /// <summary>
        /// Starts with a space; the caller puts the frame number in front.
        /// </summary>
        const string c_toTheCat = " drag 300 600 275 200 7";
        /// <summary>
        /// Three frames, far left and flat, so it meets the stump and not the cat.
        /// </summary>
        const string c_intoTheStump = " drag 100 600 69 330 3";

        [Fact]
        public void ThrowsTheCatCatchesCountAndMeetItsPlayfulnessAtHome()
        {
            // the playful cat has a ball: ten throws, ten catches (playedness 30); then home
            string save = Start.AdoptedCat();
            Start.Edit(save, root =>
            {
                Start.Unlock(root, "SmallBall_Jigsaw");
                // Desires is a list of floats indexed by CatDesireID. Starting at 2, ten catches
                // must bring it below 0.1.
                root.Element("m_currentCat").Element("Desires").Elements("float").ElementAt((int)CatDesireID.Playfulness).Value = "2";
            });
            List<string> events = new List<string>(Start.ToHome)
            {
                "340 tap \"GUI_InventoryIcon\"", "380 drag 800 400 200 400 6", "420 tap \"Balls\"", "460 tap \"Jigsaw\"", "520 show",
            };
            for (int i = 0; i < 10; i++)
            {
                // 55 frames apart, the spacing the cat needs between catches. The last throw is at
                // 540 + 55 * 9 = 1035.
                events.Add((540 + 55 * i) + c_toTheCat);
            }
            // The last catch lands about 25 frames (0.83 s) after 1035, before the pause at 1110.
            events.AddRange(new[] { "1110 tap \"GUI_Pause\"", "1150 tap \"Stop playing with ball\"", "1300 show", "1320 pause" });
            // 1322 runs past the pause at 1320, which writes the save read below.
            string output = Run(save, 1322, events);

            Assert.Contains("== frame 520: level ThrowingGame, screen \"MiniGame\"", output);
            Assert.Contains("ThrowingGame: the cat goes to 6 to catch it at 0.83 s", output);
            Assert.Contains("ThrowingGame: caught after 0 bounces: 10 catches", output);
            Assert.DoesNotContain("missed", output);
            Assert.Contains("== frame 1300: level MainInteraction, screen \"Home\"", output);
            Assert.Contains("0 exceptions", output);
            Assert.True(Start.Desires(Start.Saved(save))[(int)CatDesireID.Playfulness] < 0.1f);
        }

        [Fact]
        public void AChallengeShowsItsCountdownCatchesAndTimeAndEndsPastItsMissesWithTheMedalItsCatchesEarn()
        {
            // the tutorial (bronze 3, silver 5, five misses allowed, 30 s): the HUD counts down, then three
            // catches; a weak fling ends before the cat can reach it, so it chases and misses; five throws
            // into the stump end it early; bronze and its 10 coins, not silver, and the HUD is gone
            string save = Start.AdoptedCat();
            List<string> events = new List<string>(Start.ToHome)
            {
                "340 tap \"GUI_ChallengesIcon\"", "380 tap \"Ball game tutorial\"", "421 tap \"GUI_icon_tick\"", "500 show",
                "560" + c_toTheCat, "615" + c_toTheCat, "670" + c_toTheCat, "720 show", "725 drag 480 620 470 560 12", "860 show",
            };
            for (int i = 0; i < 5; i++)
            {
                // Five stump throws at 900 to 1200 join the weak fling's miss. The sixth miss is
                // past the five allowed and ends the challenge.
                events.Add((900 + 75 * i) + c_intoTheStump);
            }
            events.AddRange(new[] { "1300 show", "1310 pause" });
            string output = Run(save, 1312, events);

            string countdown = Start.Screen(output, 500);
            Assert.Contains("text \"2\"", countdown);
            Assert.Contains("text \"0/3\"", countdown);
            Assert.Contains("text \"30.0\"", countdown);
            Assert.Contains("ThrowingGame: caught after 0 bounces: 3 catches, 0 misses", output);
            Assert.Contains("text \"3/3\"", Start.Screen(output, 720));
            Assert.Contains("ThrowingGame: throw at 200 cm/s, aim -0.7\nThrowingGame: it first bounces after 0.28 s at (0.7, 0.0, -82.3)\nThrowingGame: the cat chases it to ", output);   // the position nearest where it stops, either side of the player
            Assert.Contains("ThrowingGame: missed: 3 catches, 1 misses", output);
            Assert.Contains("animation Cub: Cat_Ball_Miss", Start.Screen(output, 860));
            Assert.Contains("ThrowingGame: an obstruction stops it", output);
            Assert.Contains("ThrowingGame: missed: 3 catches, 6 misses", output);
            string result = Start.Screen(output, 1300);
            Assert.Contains("level ThrowingGame, screen \"Challenges\"", result);
            // The score is shown with a leading space.
            Assert.Contains("text \" 3\"", result);
            Assert.Contains("text \"You won bronze!\"", result);
            Assert.DoesNotContain("text \"3/3\"", result);
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            XElement tutorial = Start.Challenge(state, "BallGame_Tutorial");
            Assert.Equal("Bronze", tutorial.Element("m_medal").Value);
            Assert.Equal("3", tutorial.Element("m_highScore").Value);
            Assert.Equal("10", state.Element("m_money").Value);
        }

        // ---- running and the save

        static string Run(string save, int frames, IEnumerable<string> events)
        {
            return Start.Play(save, frames, events, "--no-camera");
        }

    }

    // The flights, obstructions and challenge rules the ball game rests on, run in this process on the
    // Unity stand-in's player loop.
    [Collection("In-process player")]
    public class ThrowingGameRuleTests
    {
        [Fact]
        public void ABallLandsWhereItsArcMeetsTheGroundAndADiscWhereItsHeightRunsOut()
        {
            // The expected times below assume g = 981, which this construction sets up.
            new BaseBallGame(null);        // the game's gravity, 981 cm/s/s

            // thrown from 19 cm up at 300 cm/s up and 400 cm/s ahead: down after (300 + sqrt(300^2 + 2g19)) / g
            BallisticTrajectory ball = BallisticTrajectory.Create(new Vector3(0f, 19f, -30f), new Vector3(0f, 300f, -400f));
            // sqrt(90000 + 37278) is about 356.8, so the flight is about 656.8 / 981 = 0.670 s,
            // landing near z = -297.8.
            float flight = (300f + Mathf.Sqrt(300f * 300f + 2f * 981f * 19f)) / 981f;
            Assert.Equal(flight, ball.Duration(), 3);
            Assert.Equal(0f, ball.EndPos().y, 2);
            Assert.Equal(-30f - 400f * flight, ball.EndPos().z, 1);

            // a disc climbing 20 cm/s for 1 s from 19 cm, then sinking at 300 cm/s/s: down 0.58 s later
            DiscStraightTrajectory disc = DiscStraightTrajectory.Create(new Vector3(0f, 19f, 0f), new Vector3(0f, 0f, -300f), new DiscHeightFn(19f, 20f, 1f, 300f), float.MaxValue);
            // It climbs to 39 cm. (20 + sqrt(400 + 23400)) / 300 = 174.3 / 300 is about 0.581 s of
            // sinking.
            float sinking = (20f + Mathf.Sqrt(20f * 20f + 2f * 300f * 39f)) / 300f;
            Assert.Equal(1f + sinking, disc.Duration(), 3);
            Assert.Equal(0f, disc.EndPos().y, 2);
            Assert.Equal(-300f * (1f + sinking), disc.EndPos().z, 1);
        }

        [Fact]
        public void AnObstructionStopsAFlightIntoItAtItsSurfaceButNotOneLeavingIt()
        {
            // Reset first, so the stump below is the only obstruction.
            Player.Reset();
            GameObject stump = new GameObject("Stump");
            stump.transform.position = new Vector3(0f, 0f, -300f);
            stump.AddComponent<ThrowingGameObstruction>();        // 100 cm across
            try
            {
                Vector3 hit = Vector3.zero;
                // Only the far end reaches the stump; the hit is its surface at -260, not that
                // end.
                Assert.True(ThrowingGameObstruction.FindIntersection(new Vector3(0f, 30f, -200f), new Vector3(0f, 30f, -280f), ref hit));
                Assert.Equal(-260f, hit.z, 1);
                Assert.False(ThrowingGameObstruction.FindIntersection(new Vector3(0f, 30f, -360f), new Vector3(0f, 30f, -440f), ref hit));
                Assert.False(ThrowingGameObstruction.FindIntersection(new Vector3(0f, 30f, -200f), new Vector3(0f, 30f, -240f), ref hit));
            }
            finally
            {
                // Unity's Destroy takes effect after the frame, so one frame runs before later
                // tests in the collection.
                UnityEngine.Object.Destroy(stump);
                Player.Frame();
            }
        }

        [Fact]
        public void AChallengeCountsCatchesOnceRunningNotBouncedOnesWhereSetAndEndsPastItsMissesOrTime()
        {
            // A fresh game state is needed for GetChallenge, and a reset player clock for counting
            // frames.
            InProcess.NewGame();
            Player.Reset();
            AudioSource audio = new GameObject("BallGame").AddComponent<AudioSource>();
            BallGameChallenge tutorial = new BallGameChallenge((ChallengeSetupBallGame)GameController.GetChallenge(ChallengeID.BallGame_Tutorial), audio);
            BallGameChallenge hard = new BallGameChallenge((ChallengeSetupBallGame)GameController.GetChallenge(ChallengeID.BallGame_Hard), audio);

            // the cat is ready: three seconds of counting down, when a catch does not count
            Assert.False(Frames(1, tutorial, hard));
            // At 30 frames a second the countdown is 90 frames. After 1 + 85 frames it is still
            // counting, so the catch at 360 is refused. After 6 more it runs.
            Assert.False(Frames(85, tutorial, hard));
            Assert.False(tutorial.CatchAttempt(true, 0));
            Assert.False(Frames(6, tutorial, hard));

            // running: a catch after a bounce counts in the tutorial, not where catches are without bounces
            Assert.True(tutorial.CatchAttempt(true, 2));
            // The hard one takes catches only with no bounces.
            Assert.False(hard.CatchAttempt(true, 1));
            Assert.True(hard.CatchAttempt(true, 0));

            // five misses are allowed in the tutorial, the sixth ends it
            for (int i = 0; i < 5; i++)
            {
                Assert.False(tutorial.CatchAttempt(false, 0));
            }
            Assert.False(Frames(1, tutorial));
            // The sixth miss ends it only on the next Update, not in CatchAttempt.
            tutorial.CatchAttempt(false, 0);
            Assert.True(Frames(1, tutorial));
            Assert.True(tutorial.Finished());

            // the hard one runs out after its 45 s
            Assert.False(Frames(45 * 30 - 10, hard));
            Assert.True(Frames(20, hard));
        }

        // frames of the player with the challenges' updates, the cat ready; whether the last finished them
        static bool Frames(int _count, params BallGameChallenge[] _challenges)
        {
            bool finished = false;
            for (int i = 0; i < _count; i++)
            {
                Player.Frame();
                foreach (BallGameChallenge challenge in _challenges)
                {
                    // Only the last challenge's result on the last frame is returned. Callers
                    // passing two expect both to be false.
                    finished = challenge.Update(true);
                }
            }
            return finished;
        }
    }
}
