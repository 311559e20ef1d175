using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    // Runs the game from its start (the host) in a process of its own, as a player would.
    public static class Start
    {
        /// <summary>
        /// Runs Host.dll from the test output folder with dotnet. ArgumentList passes each arg as
        /// one argument, with no quoting needed.
        /// </summary>
        public static string Run(params string[] args)
        {
            ProcessStartInfo p = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
            };
            p.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "Host.dll"));
            foreach (string a in args) p.ArgumentList.Add(a);
            using (Process proc = Process.Start(p))
            {
                string output = proc.StandardOutput.ReadToEnd();
                string errors = proc.StandardError.ReadToEnd();
                // Waits after both streams are read, so ExitCode is set when it is checked.
                proc.WaitForExit();
                // Any non-zero exit fails the test, with the host's errors and output in the
                // message.
                if (proc.ExitCode != 0) throw new Exception("the start failed (" + proc.ExitCode + "): " + errors + output);
                return output;
            }
        }

        /// <summary>A run of the given frames on the save folder, the player's input read from the events
        /// (one "frame event" a line); the options follow.</summary>
        public static string Play(string save, int frames, IEnumerable<string> events, params string[] options)
        {
            string input = Path.GetTempFileName();
            File.WriteAllLines(input, events);
            // The options go after the fixed arguments.
            return Run(new[] { "--frames", frames.ToString(), "--save", save, "--input", input }.Concat(options).ToArray());
        }

        /// <summary>What the screen showed at a frame (from its "== frame" line to the next).</summary>
        public static string Screen(string output, int frame)
        {
            // The colon keeps frame 58 from matching "== frame 580".
            int start = output.IndexOf("== frame " + frame + ":", StringComparison.Ordinal);
            Assert.True(start >= 0, "no show at frame " + frame);
            // Ends at the next line starting with "==". With none, the screen runs to the end of
            // the output.
            int end = output.IndexOf("\n==", start + 1, StringComparison.Ordinal);
            return output.Substring(start, (end < 0 ? output.Length : end) - start);
        }

        /// <summary>Changes the saved game in the folder.</summary>
        public static void Edit(string save, Action<XElement> change)
        {
            XDocument state = XDocument.Load(Path.Combine(save, "gamestate.sav"));
            change(state.Root);
            state.Save(Path.Combine(save, "gamestate.sav"));
        }

        /// <summary>The saved game in the folder.</summary>
        public static XElement Saved(string save)
        {
            return XDocument.Load(Path.Combine(save, "gamestate.sav")).Root;
        }

        /// <summary>An entry of a saved dictionary.</summary>
        public static XElement Item(XElement key, XElement value)
        {
            return new XElement("item", new XElement("key", key), new XElement("value", value));
        }

        /// <summary>Unlocks an item in the saved game, not yet played with.</summary>
        public static void Unlock(XElement state, string item)
        {
            // A play count of 0 marks the item as unlocked but never played with.
            state.Element("m_unlockedItems").Add(Item(new XElement("UnlockableItemID", item), new XElement("ItemPlayHistory", new XElement("m_playCount", 0))));
        }

        /// <summary>The saved cat's desires, by CatDesireID.</summary>
        public static float[] Desires(XElement state)
        {
            // Parsed with the invariant culture, so a culture with a decimal comma does not
            // misread the saved floats.
            return state.Element("m_currentCat").Element("Desires").Elements("float")
                .Select(f => float.Parse(f.Value, System.Globalization.CultureInfo.InvariantCulture)).ToArray();
        }

        /// <summary>A challenge's saved history; null while it is locked.</summary>
        public static XElement Challenge(XElement state, string id)
        {
            XElement item = state.Element("m_unlockedChallenges").Elements("item").FirstOrDefault(i => i.Element("key").Element("ChallengeID").Value == id);
            // No entry means the challenge is still locked.
            return item == null ? null : item.Element("value").Element("ChallengeHistory");
        }

        /// <summary>How many rewards of the type were given; null before the first.</summary>
        public static string RewardCount(XElement state, string type)
        {
            XElement item = state.Element("m_xpRewardCounts").Elements("item").FirstOrDefault(i => i.Element("key").Element("XPRewardType").Value == type);
            return item == null ? null : item.Element("value").Element("unsignedInt").Value;
        }

        /// <summary>
        /// The first adoption's folder is kept so the 612-frame adoption runs only once per test
        /// process.
        /// </summary>
        static string s_adopted;

        /// <summary>A save folder in which a first start adopted a cat ("Whiskers", the Cheetah, at home in
        /// the Glade, on a device without a camera); each call gets a copy of its own.</summary>
        public static string AdoptedCat()
        {
            if (s_adopted == null)
            {
                string save = SaveFolder();
                string output = Play(save, 612, new[] { "200 tap \"Play game\"", "260 tap \"GUI_Cheetah\"", "440 tap \"GUI_icon_tick\"",
                    "490 tap \"GUI_icon_tick\"", "530 type Whiskers", "610 pause" }, "--no-camera");
                // Stops here if the adoption did not reach Home, so no test starts from a
                // half-made save.
                if (!output.Contains("level MainInteraction, screen \"Home\"")) throw new Exception("the adoption did not reach Home:\n" + output);
                s_adopted = save;
            }
            string copy = SaveFolder();
            // Each caller gets its own copy, so tests cannot change each other's save. Only the
            // top-level files are copied.
            foreach (string f in Directory.GetFiles(s_adopted)) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
            return copy;
        }

        /// <summary>A later start's way to the cat at home: a tap through the intro, then the main menu's
        /// play button; Home shows by frame 330.</summary>
        public static readonly string[] ToHome = { "200 tap 480 320", "260 tap \"GUI_Play\"" };

        /// <summary>A fresh save folder for one run.</summary>
        public static string SaveFolder()
        {
            // "N" gives 32 hex digits, a new folder for every call.
            string dir = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
