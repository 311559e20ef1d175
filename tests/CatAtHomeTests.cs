/*
 * Exercises the cat at home in two ways. CatAtHomeTests gives Run a save folder, a frame count and
 * input lines that each begin with a frame number; Start.Play runs them and returns a log. The
 * tests then check that log, the screen text Start.Screen gives for one frame, and the save XML
 * that Start.Saved loads. Edits to a save are Action<XElement> values that Start.Edit applies
 * before the run. CatAtHomeRuleTests builds game objects in this process, steps them with
 * Player.Frame, and relies on its constructor to reset Player before every test.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using GameCodeShared;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    // The cat at home, played from the start: adoption, desires, start-up actions, environments.
    // Later starts begin from the save a first start leaves (a cat adopted and named), edited as a
    // player's time would have changed it (the game closed for hours, rewards earned, items unlocked).
    public class CatAtHomeTests
    {
        /// <summary>
        /// Takes a fresh save through adoption: the capture at frame 420 must be Home Adopt, and by
        /// 580 the home screen shows the typed name. The save is then checked in two places.
        /// m_currentCat names only the breed, while the name is stored under that breed's entry in
        /// m_unlockedCats.
        /// </summary>
        [Fact]
        public void AChosenBreedRunsInIsAdoptedNamedAndTakenHome()
        {
            string save = Start.SaveFolder();
            string output = Run(save, 642, "200 tap 480 203", "242 tap 720 214", "420 show",
                "440 tap 873 320", "480 tap 873 320", "520 type Whiskers", "580 show", "640 pause");
            Assert.Contains("== frame 420: level Adoption, screen \"Home Adopt\"", output);
            Assert.Contains("== frame 580: level MainInteraction, screen \"Home\"", output);
            Assert.Contains("text \"Whiskers\"", Start.Screen(output, 580));
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            Assert.Equal("LionAfrican", state.Element("m_currentCat").Element("Breed").Value);
            Assert.Equal("Whiskers", CatBreed(state, "LionAfrican").Element("Name").Value);
        }

        /// <summary>
        /// Uses the same first tap as the adoption test, but the second tap is at x 240 instead of
        /// 720 and the tap at 440 is at x 87 instead of 873. The run must still pass Home Adopt at
        /// 420 and then be back on Select Animal by 480.
        /// </summary>
        [Fact]
        public void RefusingTheAdoptionGoesBackToTheChoiceOfAnimal()
        {
            string output = Run(Start.SaveFolder(), 480, "200 tap 480 203", "242 tap 240 214", "420 show", "440 tap 87 320", "480 show");
            Assert.Contains("== frame 420: level Adoption, screen \"Home Adopt\"", output);
            Assert.Contains("== frame 480: level Adoption, screen \"Select Animal\"", output);
            Assert.Contains("0 exceptions", output);
        }

        /// <summary>
        /// The save from AdoptedCat already holds a named cat, and at frame 150 the game must still
        /// be in the StartScreen level, showing Intro.
        /// </summary>
        [Fact]
        public void ALaterStartShowsTheIntroOverTheCatsScene()
        {
            string output = Run(Start.AdoptedCat(), 150, "150 show");
            Assert.Contains("== frame 150: level StartScreen, screen \"Intro\"", output);
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void DesiresRiseWhileTheGameIsClosedTheCatAsksAndADrinkAnswersWithXP()
        {
            string save = Start.AdoptedCat();
            float[] before = Start.Desires(Start.Saved(save));
            // Backdates the last quit by twelve hours: 12 × 3600 = 43200 seconds. The regex below
            // accepts 43200 to 43299, leaving room for the time that passes between this edit and
            // the drain.
            Start.Edit(save, ClosedFor(12));

            // the thirsty cat brings its water bowl and waits; a tap on it opens the drinks, a drink
            // is given and the cat drinks
            string output = Run(save, 830, Start.ToHome, "500 tap 480 320", "530 show", "540 tap 240 214", "760 show", "828 pause");
            Assert.Matches("Draining out-of-game time: 432[0-9][0-9]", output);
            Assert.Contains("== frame 530: level MainInteraction, screen \"Inventory\"", output);
            Assert.Contains("image GUI_Drink_Water", Start.Screen(output, 530));
            Assert.Contains("text \"750\"", output);
            Assert.Contains("0 exceptions", output);

            XElement state = Start.Saved(save);
            float[] after = Start.Desires(state);
            // Thirst is the desire the drink meets, so it must end below 0.1. The four others got
            // no action and must each have risen by at least a full 1.0 over the value read before
            // the twelve-hour edit.
            Assert.True(after[(int)CatDesireID.Thirst] < 0.1f, "thirst " + after[0]);
            foreach (CatDesireID desire in new[] { CatDesireID.Hunger, CatDesireID.Dirtiness, CatDesireID.Affection, CatDesireID.Playfulness })
            {
                Assert.True(after[(int)desire] >= before[(int)desire] + 1f, desire + ": " + before[(int)desire] + " -> " + after[(int)desire]);
            }
            // The 750 appears twice, once in the log as screen text and once as the saved m_xp.
            // m_xpRewardCounts must record exactly one Water reward.
            Assert.Equal("750", state.Element("m_xp").Value);
            Assert.Equal("1", Start.RewardCount(state, "Water"));
        }

        /// <summary>
        /// Has the same twelve-hour gap as the drink test, but the tap at 500 lands at (100,600)
        /// instead of the (480,320) that opened the drinks. The inventory must never appear, and
        /// thirst must stay at 1 or more in the save.
        /// </summary>
        [Fact]
        public void ATapAwayFromTheCatRefusesWhatItAsksFor()
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, ClosedFor(12));
            string output = Run(save, 600, Start.ToHome, "500 tap 100 600", "530 show", "598 pause");
            Assert.Contains("== frame 530: level MainInteraction, screen \"Home\"", output);
            Assert.DoesNotContain("screen \"Inventory\"", output);
            Assert.True(Start.Desires(Start.Saved(save))[(int)CatDesireID.Thirst] >= 1f);
        }

        /// <summary>
        /// Six Feed rewards are written into the save before the run. The same two taps as the
        /// drink test follow, and by frame 900 the run must stand on the Certificate screen with no
        /// exceptions.
        /// </summary>
        [Fact]
        public void ARankUpPlaysItsSequenceAndShowsTheCertificate()
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, ClosedFor(12));
            Start.Edit(save, RewardsEarned("Feed", 6));
            string output = Run(save, 900, Start.ToHome, "500 tap 480 320", "540 tap 240 214", "900 show");
            Assert.Contains("== frame 900: level MainInteraction, screen \"Certificate\"", output);
            Assert.Contains("0 exceptions", output);
        }

        /// <summary>
        /// Collar_HitechRed is unlocked in the save before the run. At frame 510 its GUI image must
        /// be drawn starting at (464,154), and after the tap at 512 the save must record it as the
        /// current cat's Collar.
        /// </summary>
        [Fact]
        public void ACollarFromTheInventoryIsWornAtHome()
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, root => Start.Unlock(root, "Collar_HitechRed"));
            string output = Run(save, 642, Start.ToHome, "400 tap 896 53", "440 drag 800 400 200 400 6", "470 tap 240 484",
                "510 show", "512 tap 720 214", "600 show", "640 pause");
            Assert.Contains("image GUI_Collar_HitechRed (464,154", Start.Screen(output, 510));
            Assert.Contains("== frame 600: level MainInteraction, screen \"Home\"", output);
            Assert.Equal("Collar_HitechRed", Start.Saved(save).Element("m_currentCat").Element("Collar").Value);
        }

        /// <summary>
        /// With Environment_Beach unlocked, the map captured at 480 must show the beach piece. The
        /// run must then log the Environment_Beach group loading, log no load failure, return to
        /// Home by 620, and leave the choice in m_homeEnvironment.
        /// </summary>
        [Fact]
        public void TheMapTakesTheCatToAnotherEnvironment()
        {
            string save = Start.AdoptedCat();
            Start.Edit(save, root => Start.Unlock(root, "Environment_Beach"));
            string output = Run(save, 662, Start.ToHome, "400 tap 896 53", "440 tap 694 283", "480 show", "480 tap 301 487", "620 show", "660 pause");
            Assert.Contains("image GUI_Beach_MapPiece", Start.Screen(output, 480));
            Assert.Contains("loading group:Environment_Beach", output);
            Assert.Contains("== frame 620: level MainInteraction, screen \"Home\"", output);
            Assert.DoesNotContain("couldn't be loaded", output);
            Assert.Equal("Environment_Beach", Start.Saved(save).Element("m_homeEnvironment").Value);
        }

        // ---- running and the save

        static string Run(string save, int frames, params object[] events)
        {
            List<string> lines = new List<string>();
            foreach (object e in events)
            {
                if (e is string[]) lines.AddRange((string[])e);
                else lines.Add((string)e);
            }
            return Start.Play(save, frames, lines, "--no-camera");
        }

        /// <summary>
        /// Returns a save edit that sets m_lastQuitTime to now minus the given hours. The value is
        /// written in XmlConvert's round-trip form, which keeps the local offset; for example,
        /// ClosedFor(12) run at 18:00 writes 06:00 of the same day. The edit throws
        /// NullReferenceException if the element is missing.
        /// </summary>
        static Action<XElement> ClosedFor(double hours)
        {
            return root => root.Element("m_lastQuitTime").Value = XmlConvert.ToString(DateTime.Now.AddHours(-hours), XmlDateTimeSerializationMode.RoundtripKind);
        }

        /// <summary>
        /// Returns an edit that appends one entry to m_xpRewardCounts, keyed by an XPRewardType
        /// element with an unsignedInt count and wrapped by Start.Item. It adds an entry rather
        /// than changing any entry already there.
        /// </summary>
        static Action<XElement> RewardsEarned(string type, int count)
        {
            return root => root.Element("m_xpRewardCounts").Add(Start.Item(new XElement("XPRewardType", type), new XElement("unsignedInt", count)));
        }

        /// <summary>
        /// Returns the CatBreedState of the m_unlockedCats item whose key's CatID equals the breed.
        /// First throws InvalidOperationException when no item matches, and a missing child element
        /// gives NullReferenceException.
        /// </summary>
        static XElement CatBreed(XElement state, string breed)
        {
            return state.Element("m_unlockedCats").Elements("item")
                .First(i => i.Element("key").Element("CatID").Value == breed).Element("value").Element("CatBreedState");
        }

    }
}

namespace Tests
{
    // The rules the cat at home rests on, run in this process on the Unity stand-in's player loop and
    // the game's static state: alone, not beside other tests.
    [Collection("In-process player")]
    public class CatAtHomeRuleTests
    {
        /// <summary>
        /// A slash-separated chain of child names from the cat's root down to the head bone, passed
        /// to transform.Find in the head-look test.
        /// </summary>
        const string c_head = "Bip01/Bip01 Pelvis/Bip01 Spine/Bip01 Spine1/Bip01 Spine2/Bip01 Spine3/Bip01 Neck/Bip01 Neck1/Bip01 Head";

        /// <summary>
        /// xUnit makes a new instance for every test, so each test starts with Player reset and its
        /// log sink cleared.
        /// </summary>
        public CatAtHomeRuleTests()
        {
            Player.Reset();
            Player.LogSink = null;
        }

        /// <summary>
        /// Each clip lasts one second, which is about 30 frames at the pace the desires test uses
        /// (301 frames for ten seconds). So after 27 frames Sit is still playing, and by 47 frames
        /// Walk has taken over at full weight with Sit finished. QueueAnim returns null for Jump, a
        /// clip the Animation lacks.
        /// </summary>
        [Fact]
        public void AQueuedAnimationPlaysWhenTheOneBeforeEndsAndThenFinishes()
        {
            AnimationQueue queue = Animated(new GameObject("Cub"), "Sit", "Walk");
            Assert.Equal(new[] { "Sit", "Walk" }, queue.ToArray());
            Assert.Null(queue.QueueAnim("Jump"));

            QueuedAnimation sit = queue.QueueAnim("Sit");
            QueuedAnimation walk = queue.QueueAnim("Walk");
            Assert.Equal(QueuedAnimState.Pending, sit.state);
            Frames(2);
            Assert.Equal(QueuedAnimState.Playing, sit.state);
            Assert.Equal(QueuedAnimState.Pending, walk.state);
            Frames(25);
            Assert.Equal(QueuedAnimState.Playing, sit.state);
            Frames(20);
            Assert.Equal(QueuedAnimState.Playing, walk.state);
            Assert.Equal(QueuedAnimState.Finished, sit.state);
            Assert.Equal(1f, walk.weight);
        }

        [Fact]
        public void ASequencePushedOverTheIdlePlaysThroughFinishesAndHandsBack()
        {
            AnimationQueue queue = Animated(new GameObject("Cub"), "Sit", "Walk", "Wave");
            // Idle loops its single Sit from index 0 and names Greet to run next. Greet plays Walk
            // then Wave and names Idle to run next.
            AnimSequence idle = new AnimSequence { name = "Idle", loopPoint = 0, anims = new[] { new AnimSequenceItem { name = "Sit" } } };
            AnimSequence greet = new AnimSequence { name = "Greet", anims = new[] { new AnimSequenceItem { name = "Walk" }, new AnimSequenceItem { name = "Wave" } } };
            idle.transitions = new[] { new AnimSequenceTransition { destSequence = "Greet", runThisNext = "Greet" } };
            greet.transitions = new[] { new AnimSequenceTransition { destSequence = "Idle", runThisNext = "Idle" } };
            AnimSequence.OnSceneEnd();
            AnimSequence.OnSceneStart();

            AnimSequenceInstance resting = queue.sequences.SwitchTo(idle);
            Frames(20);
            Assert.Equal(AnimSequenceState.Looping, resting.state);

            AnimSequenceInstance greeting = queue.sequences.Push(greet);
            List<AnimSequenceState> seen = new List<AnimSequenceState>();
            // Records each change of greeting's state with repeats dropped, so the list must read
            // Playing, Frozen, Finished in that order. A sequence that never reaches Finished
            // stops the loop after 200 frames and fails the Equal below.
            for (int i = 0; i < 200 && greeting.state != AnimSequenceState.Finished; i++)
            {
                Frames(1);
                if (seen.Count == 0 || seen[seen.Count - 1] != greeting.state) seen.Add(greeting.state);
            }
            Assert.Equal(new[] { AnimSequenceState.Playing, AnimSequenceState.Frozen, AnimSequenceState.Finished }, seen);
            Frames(20);
            Assert.Equal(AnimSequenceState.Looping, resting.state);
        }

        [Fact]
        public void AnItemFollowsTheCatsAnimationThroughItsDummy()
        {
            GameObject dummy = new GameObject("ItemAnimationDummy0");
            Animated(dummy, "Eat_Item");
            GameObject bone = new GameObject("Bone");
            bone.transform.parent = dummy.transform;
            bone.transform.localPosition = new Vector3(0f, 0f, -25f);
            GameObject bowl = new GameObject("Bowl_Food");
            bowl.transform.position = new Vector3(-30f, 0f, -25f);

            // The dummy sits at the origin and its bone at (0,0,-25). With the cat at (10,0,0), a
            // bowl that follows the bone relative to the cat ends at (10,0,-25) and no longer at
            // its start of (-30,0,-25).
            GameObject cat = new GameObject("Cub");
            cat.transform.position = new Vector3(10f, 0f, 0f);
            AnimationQueue queue = Animated(cat, "Idle", "Eat");
            ItemAnimatingComponent item = cat.AddComponent<ItemAnimatingComponent>();
            Frames(1);
            item.SetItem(bowl);
            queue.PlayAnimNow("Eat");
            Frames(10);
            Assert.Equal(new Vector3(10f, 0f, -25f), bowl.transform.position);

            // when the cat's animation has gone, the item goes back where it was
            queue.PlayAnimNow("Idle", 0f);
            Frames(2);
            Assert.Equal(new Vector3(-30f, 0f, -25f), bowl.transform.position);
        }

        [Fact]
        public void DesiresRiseAtTheirInGameRateAndAnActionLowersThemWithXP()
        {
            GameState.Init();
            GameState.Cat.initialised = true;
            DesiresScript desires = new GameObject("Script").AddComponent<DesiresScript>();
            desires.actions = new[]
            {
                new CatDesireAction
                {
                    name = "Food_Banana", unlockableItem = UnlockableItemID.Bowl_Food, stackableItem = StackableItemID.Food_Banana, animSequence = "Eat",
                    effects = new[] { new CatDesireActionEffect { desire = CatDesireID.Hunger, setValue = 0f, XPRewardSize = 1, XPOfType = XPRewardType.Feed } },
                },
            };
            // Awake is called by hand after the actions are set. The 301 frames are the ten
            // seconds counted below.
            desires.Awake();
            Frames(301);

            // ten seconds: thirst rises by 1/900 to 1/1200 a second, playfulness by 1/450 to 1/600
            float[] risen = GameState.Cat.Desires;
            // Ten seconds at the slowest rate gives 10/1200 ≈ 0.0083, and at the fastest 10/900 ≈
            // 0.0111. The bounds widen that range by two seconds' worth below and half a second's
            // worth above; playfulness uses the same margins.
            Assert.InRange(risen[(int)CatDesireID.Thirst], 8f / 1200f, 10.5f / 900f);
            Assert.InRange(risen[(int)CatDesireID.Playfulness], 8f / 600f, 10.5f / 450f);

            // fed when not hungry: the desire is met but earns nothing
            GameState.Cat.Hunger = 0.5f;
            DesiresScript.ApplyActionNow("Food_Banana", false);
            Assert.Equal(0f, GameState.Cat.Hunger);
            Assert.False(GameState.XPRewardCounts.ContainsKey(XPRewardType.Feed));

            // fed when hungry: one feeding reward, 750 XP when the rewards are issued
            GameState.Cat.Hunger = 1.5f;
            // Both calls pass false, so the different result comes from hunger alone: 0.5 earns
            // nothing and 1.5 earns one Feed count. XP only changes when XPManager.Update issues
            // the counts.
            DesiresScript.ApplyActionNow("Food_Banana", false);
            Assert.Equal(0f, GameState.Cat.Hunger);
            Assert.Equal(1u, GameState.XPRewardCounts[XPRewardType.Feed]);
            XPManager.Update();
            Assert.Equal(750u, GameState.XP);

            // an action the cat does not know changes nothing
            GameState.Cat.Thirst = 2f;
            DesiresScript.ApplyActionNow("Food_Unknown", false);
            Assert.Equal(2f, GameState.Cat.Thirst);
        }

        [Fact]
        public void TheCatsHeadTurnsToWhatItLooksAtButNoFurtherThanItsLimits()
        {
            // rest is the head's up axis before any target is added. The assertions treat that
            // axis as the way the head faces.
            GameObject cub = Host.Levels.Cat(Vector3.zero);
            HeadLookBehaviour look = cub.GetComponent<HeadLookBehaviour>();
            Transform head = cub.transform.Find(c_head);
            Transform eye = head.Find("Bip01 L Eyeball");
            Vector3 rest = head.rotation * Vector3.up;
            Frames(1);

            // ahead and to the cat's side: the head turns to face it (near enough: it stops within 7 degrees)
            Vector3 side = head.position + new Vector3(-40f, 0f, -60f);
            // The side target lies at (-40,0,-60) from the head, a heading of atan2(-40, 60) ≈
            // -33.7 degrees. The head's heading must land within 7 degrees of it.
            look.AddTarget(new HeadLookBehaviour.Target(10f, 0f, side, 1), true);
            Frames(60);
            Vector3 facing = head.rotation * Vector3.up;
            Assert.InRange(Heading(facing) - Heading(side - head.position), -7f, 7f);

            // behind it: the head turns as far as it can, the eyes further on towards it
            Vector3 behind = head.position + new Vector3(-60f, 0f, 40f);
            look.AddTarget(new HeadLookBehaviour.Target(10f, 0f, behind, 1), true);
            Frames(90);
            facing = head.rotation * Vector3.up;
            // The eye's gaze is its -x axis. It must point closer to the target than the head's up
            // axis does, which shows the eyes carry the turn further than the head.
            Vector3 gaze = eye.rotation * new Vector3(-1f, 0f, 0f);
            Assert.InRange(Vector3.Angle(rest, facing), 60f, HeadLookController.HeadAngleLimit * Mathf.Rad2Deg + 1f);
            Assert.True(Vector3.Angle(gaze, behind - eye.position) < Vector3.Angle(facing, behind - head.position));
        }

        /// <summary>
        /// Adds an Animation holding each named clip, one second long and stored under its own
        /// name. An AnimationQueue is then added to the same object and returned; the first test
        /// reads the clip names back from it in the order given.
        /// </summary>
        static AnimationQueue Animated(GameObject go, params string[] clips)
        {
            Animation animation = go.AddComponent<Animation>();
            foreach (string clip in clips)
            {
                animation.AddClip(new AnimationClip(clip, 1f), clip);
            }
            return go.AddComponent<AnimationQueue>();
        }

        /// <summary>
        /// Each step is one Player.Frame. At the pace the desires test implies, Frames(30) is about
        /// one second.
        /// </summary>
        static void Frames(int count)
        {
            for (int i = 0; i < count; i++)
            {
                Player.Frame();
            }
        }

        // the compass heading of a direction, in degrees
        static float Heading(Vector3 direction)
        {
            return Mathf.Atan2(direction.x, -direction.z) * Mathf.Rad2Deg;
        }
    }
}
