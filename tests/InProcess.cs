using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

namespace Tests
{
    // Runs the game's code inside the test process, on the same platform stand-ins as the start.
    // The game keeps its state in statics (and IsolatedStorageFile keeps its folder), so every test
    // that uses it shares one save folder and starts from a new game.
    public static class InProcess
    {
        public static readonly string SaveDir = Start.SaveFolder();

        static InProcess()
        {
            Player.Reset();
            Player.LogSink = s => { };
            Player.LevelBuilder = Host.Levels.Build;
            // The activity registered under this Java class name takes SaveDir as its save folder,
            // so the in-process game reads and writes its save there.
            Device.JavaClasses["com.unity3d.player.TrueColorActivity"] = new Host.Activity { mSaveDir = SaveDir };
        }

        /// <summary>A new game, with no save files left from another test.</summary>
        public static void NewGame()
        {
            // Deletes the files before the new game, so no save left by an earlier test can be
            // loaded.
            foreach (string f in Directory.GetFiles(SaveDir)) File.Delete(f);
            GameCodeShared.GameController.SetupNewGame();
            GameCodeShared.XPManager.Clear();
        }
    }

    // The tests that run the game's code in this process share its statics: they run alone, not beside other tests.
    [CollectionDefinition("In-process player", DisableParallelization = true)]
    public class InProcessPlayer
    {
    }
}
