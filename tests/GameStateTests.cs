/*
 * Runs the game's state code inside the test process to check saving and loading, the fallback to
 * the backup when the save is damaged, resetting, resource groups and localised string lookup. The
 * game keeps its state in statics, so each test except the last begins with InProcess.NewGame,
 * which empties the shared save folder and sets up a new game. The checks read both the static
 * state and the files in InProcess.SaveDir.
 */
using System.IO;
using GameCodeShared;
using Xunit;

namespace Tests
{
    public class GameStateTests
    {
        [Fact]
        public void ASavedGameLoadsBackWithItsMoneyCatsAndDesires()
        {
            InProcess.NewGame();
            GameState.Money = 321;
            GameState.UnlockCat(CatID.Serval);
            GameState.Cat.Hunger = 0.75f;
            GameState.Save();

            // SetupNewGame resets the state in memory, putting money back to 0, and leaves the
            // files alone, so the values checked next can only come from Load.
            GameController.SetupNewGame();
            Assert.Equal(0u, GameState.Money);
            GameState.Load();

            Assert.Equal(321u, GameState.Money);
            Assert.True(GameState.UnlockedCats.ContainsKey(CatID.Serval));
            Assert.Equal(0.75f, GameState.Cat.Hunger);
            Assert.True(File.Exists(Path.Combine(InProcess.SaveDir, "gamestate.sav")));
            // Once saving has finished, no gamestate.tmp may remain beside the save.
            Assert.False(File.Exists(Path.Combine(InProcess.SaveDir, "gamestate.tmp")));
        }

        [Fact]
        public void ADamagedSaveFallsBackToTheBackup()
        {
            InProcess.NewGame();
            GameState.Money = 100;
            GameState.Save();
            GameState.Money = 200;
            GameState.Save();
            // The truncated XML replaces the second save, which held 200, so a load that succeeds
            // can only have read the earlier save's 100 from the backup.
            File.WriteAllText(Path.Combine(InProcess.SaveDir, "gamestate.sav"), "<GameStateStore><m_money>9");

            GameController.SetupNewGame();
            GameState.Load();

            Assert.Equal(100u, GameState.Money);
            // Loading from the backup also writes the recovered state back to gamestate.sav.
            Assert.Contains("<m_money>100</m_money>", File.ReadAllText(Path.Combine(InProcess.SaveDir, "gamestate.sav")));
        }

        [Fact]
        public void ResettingTheGameStartsANewOne()
        {
            InProcess.NewGame();
            GameState.Money = 500;
            GameState.UnlockCat(CatID.Caracal);

            // ResetGame brings back a new game's money and cats, and a new game starts with the
            // Cheetah unlocked.
            GameController.ResetGame();

            Assert.Equal(0u, GameState.Money);
            Assert.False(GameState.UnlockedCats.ContainsKey(CatID.Caracal));
            Assert.True(GameState.UnlockedCats.ContainsKey(CatID.Cheetah));
        }

        [Fact]
        public void AResourceGroupLoadsAndUnloadsItsItems()
        {
            InProcess.NewGame();
            Resource.ResourceManager resources = GameController.ResManager;
            // Keeps what the alias resolves to before any load, for comparison after the last
            // unload.
            UnityEngine.Object before = resources.GetItem("SpriteFont", "GUI_Font_Small", true);

            resources.LoadGroup("Latin");
            // A second LoadGroup of the same group is counted, so it takes two UnloadGroup calls
            // to release the group.
            resources.LoadGroup("Latin");
            UnityEngine.Font font = resources.GetItem("SpriteFont", "GUI_Font_Small") as UnityEngine.Font;
            Assert.NotNull(font);
            Assert.True(font.HasCharacter('e'));
            // The loaded font has 'e' but lacks the hiragana character U+3042.
            Assert.False(font.HasCharacter('\u3042'));

            // the group is still loaded once: its items keep their aliases
            resources.UnloadGroup("Latin");
            Assert.Same(font, resources.GetItem("SpriteFont", "GUI_Font_Small", true));

            resources.UnloadGroup("Latin");
            // After the matching second unload, the alias resolves just as it did before the group
            // was loaded.
            Assert.Equal(before, resources.GetItem("SpriteFont", "GUI_Font_Small", true));
        }

        [Fact]
        public void StringsComeFromTheLoadedLanguageAndFallBackToTheId()
        {
            LocalisedText.SafeLoadLanguage("xx");
            // An unknown language code falls back to English.
            Assert.Equal("en", LocalisedText.LoadedLanguage);
            string text;
            Assert.True(LocalisedText.Lookup("METRES_SUFFIX", out text));
            Assert.Equal("m", text);
            Assert.False(LocalisedText.Lookup("NO_SUCH_STRING", out text));
            // A missing id returns false and hands back the id itself as the text, so callers
            // still have something to show.
            Assert.Equal("NO_SUCH_STRING", text);
        }
    }
}
