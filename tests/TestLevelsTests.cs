/*
 * Starts single test levels by name with --level and scripted input, then checks what the log
 * prints: the tile pictures the tile studio writes, the animations each screen names, and the
 * order of camera mode changes. Run wraps Start.Play with a fresh save folder. The tile studio
 * test builds its own adopted cat's save instead, so it can set the breed that is snapped first.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

namespace Tests
{
    // The test levels and the tile studio, started with --level and an input file. The tester's corner
    // buttons are 40 pixels square; the cat's animations are printed with what the screen shows.
    public class TestLevelsTests
    {
        static string Run(string level, int frames, params string[] events)
        {
            return Start.Play(Start.SaveFolder(), frames, events, "--level", level);
        }

        [Fact]
        public void TheTileStudioSnapsTheCatsBreedThenEveryBreedATileForEachPose()
        {
            // Snap One (key O) for the saved LionAfrican, then Snap All (key A) from Cheetah to SandCat
            string save = Start.AdoptedCat();
            // The breed set here is what Snap One (key O) captures, which is why LionAfrican leads
            // the expected list.
            Start.Edit(save, state => state.Element("m_currentCat").Element("Breed").Value = "LionAfrican");
            string tiles = Path.Combine(AppContext.BaseDirectory, "..", "Tiles");
            string[] breeds = Enum.GetNames(typeof(GameCodeShared.CatID));
            string[] poses = { "Idle", "FoodBowl" };
            // Expected file names in the order the log must print them: the saved breed, then each
            // CatID name in enum order, each with both poses, for example LionAfrican_Idle.png
            // then LionAfrican_FoodBowl.png.
            string[] written = new[] { "LionAfrican" }.Concat(breeds).SelectMany(b => poses.Select(p => b + "_" + p + ".png")).ToArray();
            // Deleting the old tiles first makes the files read below ones this run wrote.
            if (Directory.Exists(tiles)) foreach (string tile in written) File.Delete(Path.Combine(tiles, tile));

            string output = Start.Play(save, 2200, new[] { "10 key O", "20 key UpArrow", "30 show", "60 key A" }, "--level", "TileStudio");
            Assert.Contains("== frame 30: level TileStudio", output);
            Assert.Contains("image has 29929 pixels, overlay Frame has 29929", output);   // the food bowl's tile, framed
            // Only log lines holding /Tiles/ count, cut down to file names; the comparison is
            // ordered, so a missing, extra or reordered snapshot fails.
            Assert.Equal(written, output.Split('\n').Where(l => l.Contains("/Tiles/")).Select(l => Path.GetFileName(l.Trim())));
            // Distinct checks a name only once if it is listed twice, as when the saved breed is
            // also among the CatID names.
            foreach (string tile in written.Distinct())
            {
                byte[] png = File.ReadAllBytes(Path.Combine(tiles, tile));
                // Bytes 16 to 23 of a PNG are the IHDR width and height, big-endian; 0,0,0,173
                // reads as 173, so each tile must be 173 by 173.
                Assert.Equal(new byte[] { 0, 0, 0, 173, 0, 0, 0, 173 }, png.Skip(16).Take(8));   // 173 x 173
            }
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void TheAnimationTestersCornersCycleTheAnimationsAndTheCameraModes()
        {
            string output = Run("AnimationTest", 120, "20 tap 10 630", "25 show", "30 tap 10 630", "35 show", "40 tap 955 5",
                "50 tap 950 630", "60 drag 300 300 500 300 10", "80 tap 950 630", "90 tap 480 600", "100 tap 950 630");
            Assert.Contains("animation Cub: Cat_Idle", Start.Screen(output, 25).Split('\n').Select(l => l.Trim()));
            Assert.Contains("animation Cub: Cat_Idle_LookAround", Start.Screen(output, 35));
            Assert.DoesNotContain("Growl", output);     // each growl is loaded
            // Joins the camera mode and Headlook lines in log order, so the expected string checks
            // both which modes appear and their sequence.
            string modes = string.Join(" ", output.Split('\n').Select(l => l.Trim()).Where(l => l.StartsWith("Camera ") || l == "Headlook"));
            Assert.Equal("Camera Rotate Camera Pan Headlook Camera Rotate", modes);
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void TheItemCarryingTesterPlaysEachItemsCarryInLoopAndOutInTurn()
        {
            string output = Run("ItemCarryingTest", 200, "10 show", "20 tap 10 630", "90 show", "150 show", "200 show");
            Assert.Contains("animation Cub: Cat_GetToy_Rope_MouthIn", Start.Screen(output, 10));
            Assert.Contains("animation Cub: Cat_GetToy_Rope_MouthLoop", Start.Screen(output, 90));
            Assert.Contains("animation Cub: Cat_GetToy_Rope_MouthOutRefuse", Start.Screen(output, 150));
            Assert.Contains("animation Cub: Cat_GetToy_FoodWaterBowl_MouthIn", Start.Screen(output, 200));   // the water bowl next
            Assert.Contains("0 exceptions", output);
        }

        [Fact]
        public void TheIndividualAnimationTestPlaysItsAnimationsInTurnOverAndOver()
        {
            // The shows at 30 and 180 expect the same animation, and so do 100 and 240, so the
            // list must have started over within these frames.
            string output = Run("IndividualAnimationTest", 240, "30 show", "100 show", "180 show", "240 show");
            Assert.Contains("animation Cub: Cat_Idle_Yawn", Start.Screen(output, 30));
            Assert.Contains("animation Cub: Cat_Idle_Stretch", Start.Screen(output, 100));
            Assert.Contains("animation Cub: Cat_Idle_Yawn", Start.Screen(output, 180));
            Assert.Contains("animation Cub: Cat_Idle_Stretch", Start.Screen(output, 240));
        }

        [Fact]
        public void TheHeadLookTestStartsOnTheCat()
        {
            string output = Run("HeadLookTest", 60, "30 show");
            // StartsWith checks that the frame-30 screen printed is the HeadLookTest level.
            Assert.StartsWith("== frame 30: level HeadLookTest", Start.Screen(output, 30));
            Assert.Contains("0 exceptions", output);
        }
    }
}
