using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using GameCodeShared;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    // Stroking and cleaning the cat at home, played from the start. A tap on the cat (at frame 340, while
    // the cat waits after the level starts) strokes it through three positions, each ready about 15 frames
    // after the camera starts to move there: over the head (from frame 354), down the back (461), under
    // the chin (571). A stroke is a drag along the position's line, 20 frames long; the points are the
    // lines' circles on a 960x640 screen.
    public class StrokingTests
    {
        /// <summary>
        /// Pixel endpoints on the 960x640 screen. The head stroke runs straight up, from y 397 to y
        /// 141, over 20 frames.
        /// </summary>
        const string c_strokeHead = "drag 480 397 480 141 20";
        const string c_strokeBack = "drag 621 250 352 384 20";
        const string c_strokeChin = "drag 480 461 480 243 20";

        [Fact]
        public void AStrokeAlongEachLineCompletesItsPositionAndTheSeriesStrokesTheCat()
        {
            // a lonely cat: stroked through all three positions, its affection is met ("Stroked3") with
            // one stroking reward, and stroking it is its owner's first contact
            string save = Cat("Affection", "1.5");
            // Each drag starts after its position is ready: head ready at 354 with the drag at
            // 370, back at 461 with 480, chin at 571 with 590.
            string output = Run(save, 720, "340 tap 480 320", "370 " + c_strokeHead, "480 " + c_strokeBack, "590 " + c_strokeChin, "700 show", "718 pause");
            Assert.Contains("== frame 700: level MainInteraction, screen \"Home\"", output);
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            Assert.True(Desire(state, "Affection") < 0.1f, "affection " + Desire(state, "Affection"));
            Assert.Equal("1", Start.RewardCount(state, "Stroke"));
            Assert.Equal("750", state.Element("m_xp").Value);
            Assert.Contains(state.Descendants("AchievementID"), a => a.Value == "FirstContact");
        }

        [Fact]
        public void ATouchOffTheCatFailsItsPositionAndEndsTheStroking()
        {
            // a tap on the cat's face beside the line changes nothing; the head is stroked; then a tap
            // off the cat fails the back: the stroking ends with one position ("Stroked1"), no first contact
            string save = Cat("Affection", "1.5");
            // The tap at 608 352 is on the face but off the head line. The tap at 60 600, with the
            // back ready, is off the cat.
            string output = Run(save, 560, "340 tap 480 320", "360 tap 608 352", "370 " + c_strokeHead, "480 tap 60 600", "558 pause");
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            // Affection falls from 1.5 to this band after a single position.
            Assert.InRange(Desire(state, "Affection"), 0.66f, 0.7f);
            Assert.Equal("1", Start.RewardCount(state, "Stroke"));
            Assert.DoesNotContain(state.Descendants("AchievementID"), a => a.Value == "FirstContact");
        }

        [Fact]
        public void ASpongeCoveringTheCatsBackCleansItAStep()
        {
            // a dirty cat with a sponge: Inventory, Care items, the sponge; the level starts again in
            // cleaning, the back ready from frame 536. Rubbing across it row by row covers 18 of its 20
            // cells, nine tenths: "Cleaning_SpongeBasic1" takes the dirt down a third, with a cleaning reward
            string save = Cat("Dirtiness", "1.5");
            Start.Edit(save, root => Start.Unlock(root, "Cleaning_SpongeBasic"));
            // The two drags at 380 and 400 scroll the inventory. The rubbing rows start at 540,
            // after the back is ready at 536, each lasting 4 frames.
            string output = Run(save, 580, "340 tap \"GUI_InventoryIcon\"", "380 drag 800 400 200 400 6", "400 drag 800 400 200 400 6",
                "440 tap \"Care items\"", "480 tap \"Sponge basic\"",
                "540 drag 544 235 587 235 4", "548 drag 459 277 629 277 4", "556 drag 373 320 587 320 4", "564 drag 331 363 501 363 4", "578 pause");
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            // Dirtiness falls from 1.5 to this band after one cleaning step.
            Assert.InRange(Desire(state, "Dirtiness"), 0.66f, 0.7f);
            Assert.Equal("1", Start.RewardCount(state, "Clean"));
        }

        // ---- a later start from an adopted cat that wants only what the test gives it

        static string Cat(string desire, string value)
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, root =>
            {
                XElement cat = root.Element("m_currentCat");
                // Hunger is set to zero so that only the desire passed in is left to meet.
                cat.Element("Hunger").Value = "0";
                cat.Element(desire).Value = value;
            });
            return save;
        }

        static string Run(string save, int frames, params string[] events)
        {
            // Start.ToHome goes first, so each test's events start from the cat at home.
            return Start.Play(save, frames, Start.ToHome.Concat(events), "--no-camera");
        }

        static float Desire(XElement state, string desire)
        {
            return float.Parse(state.Element("m_currentCat").Element(desire).Value, CultureInfo.InvariantCulture);
        }

    }

    // The touch matching the stroking rests on, run in this process on the Unity stand-in's player loop:
    // touches from input lines go through the gesture system to a StrokingTouchSystem, as in the game.
    [Collection("In-process player")]
    public class StrokingRuleTests
    {
        [Fact]
        public void ALineScoresOnlyAStrokeThatFollowsIt()
        {
            // a line up the middle of the screen, 0.3 screen heights long: stroked against its direction
            // it scores no more than the lenient last stretch at its end; along it, its length
            StrokingLine line = Stroke<StrokingLine>(new Circle(new Vector2(0f, 0.1f), 0.08f), new Circle(new Vector2(0f, -0.2f), 0.08f));
            // The circles' centres lie 0.3 screen heights apart; from y 384 to y 192 is 192 / 640
            // = 0.3. Stroked downward, against the line, it scores at most about the 0.08 radius.
            Assert.InRange(Touches(line, "1 drag 480 192 480 384 10").Sum(), 0f, 0.08f);
            Assert.InRange(Touches(line, "1 drag 480 384 480 192 10").Sum(), 0.28f, 0.31f);
        }

        [Fact]
        public void AnAreaAskingForATouchTimeScoresAFingerThatStaysThatLong()
        {
            // an area that wants a quarter of a second: a tap scores nothing, a finger held on it for
            // half a second scores the time it has been there
            StrokingArea area = Stroke<StrokingArea>(new Circle(Vector2.zero, 0.1f));
            area.minimumTouchTime = 0.25f;
            Assert.Equal(0f, Touches(area, "1 tap 480 320").Sum());
            List<float> scored = Touches(area, "1 drag 470 320 490 320 15");
            Assert.InRange(scored.Sum(), 0.4f, 0.55f);
        }

        static T Stroke<T>(params Circle[] circles) where T : StrokingComponent
        {
            Player.Reset();
            Player.LogSink = null;
            Assert.NotNull(GameController.ResManager); // the resources a finger's trail loads, as the game's start makes them
            // Matches the 960x640 pixel coordinates used by the input lines.
            UnityEngine.Screen.width = 960;
            UnityEngine.Screen.height = 640;
            GameObject camera = new GameObject("Camera");
            // Tagged MainCamera so that Camera.main finds it.
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            T stroke = new GameObject("Stroke").AddComponent<T>();
            stroke.screenPositions = new List<Circle>(circles);
            return stroke;
        }

        // the time each frame's match scored while the touches were played to the stroke
        static List<float> Touches(StrokingComponent _stroke, params string[] _lines)
        {
            List<float> scored = new List<float>();
            // The fixed seed makes each run repeat exactly.
            StrokingTouchSystem touches = new StrokingTouchSystem(new System.Random(1));
            touches.SetStrokingComponents(new List<StrokingComponent> { _stroke }, null, 1f, null, false);
            // A line's score is the distance covered; any other component's score is the time.
            _stroke.scoreAddDelegate = (time, distance) => scored.Add(_stroke is StrokingLine ? distance : time);
            Host.InputScript input = Host.InputScript.Parse(_lines);
            // The same order each frame: touches in, the player frame, the gestures, then the
            // stroking system that reads them.
            for (int frame = 1; frame <= input.LastFrame; frame++)
            {
                Input.SetFrame(input.TouchesAt(frame), null);
                Player.Frame();
                GlobalGestureSystem.Instance.Advance();
                touches.Update();
            }
            touches.OnDestroy();
            return scored;
        }
    }
}
