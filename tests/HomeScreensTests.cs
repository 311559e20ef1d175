using System.IO;
using Xunit;

namespace Tests
{
    // Cat selection and naming, and the screens reached from Home.
    public class HomeScreensTests
    {
        static string Run(string save, int frames, params string[] events)
        {
            string input = Path.GetTempFileName();
            File.WriteAllLines(input, events);
            return Start.Run("--frames", frames.ToString(), "--save", save, "--input", input);
        }

        [Fact]
        public void ANameWithACharacterTheFontLacksIsQueriedThenKeptWithAMark()
        {
            string save = Start.SaveFolder();
            string output = Run(save, 610, "200 tap \"GUI_icon_tick\"", "260 tap \"Play game\"", "330 tap \"GUI_icon_pen\"",
                "400 tap \"GUI_Cheetah\"", "470 type Neko\u732b", "530 show", "540 tap \"GUI_Cross\"", "600 show", "605 pause");
            string query = output.Substring(output.IndexOf("== frame 530"));
            Assert.StartsWith("== frame 530: level MainMenu, screen \"Cat Naming\"", query);
            Assert.Contains("text \"That name has characters we cannot show: Neko?\"", query);
            string grid = output.Substring(output.IndexOf("== frame 600"));
            Assert.Contains("screen \"Select Animal\"", grid);
            Assert.Contains("text \"Neko?\"", grid);
            Assert.Contains("<Name>Neko?</Name>", File.ReadAllText(Path.Combine(save, "gamestate.sav")));
        }
    }
}
