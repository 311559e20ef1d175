using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs the game from its start (the host) in a process of its own, as a player would.
    public static class Start
    {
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
                proc.WaitForExit();
                if (proc.ExitCode != 0) throw new Exception("the start failed (" + proc.ExitCode + "): " + errors + output);
                return output;
            }
        }

        static string s_adopted;

        /// <summary>A save folder in which a first start adopted a cat ("Whiskers", the Cheetah, at home in
        /// the Glade, on a device without a camera); each call gets a copy of its own.</summary>
        public static string AdoptedCat()
        {
            if (s_adopted == null)
            {
                string save = SaveFolder(), input = Path.GetTempFileName();
                File.WriteAllLines(input, new[] { "200 tap \"Play game\"", "260 tap \"GUI_Cheetah\"", "440 tap \"GUI_icon_tick\"",
                    "490 tap \"GUI_icon_tick\"", "530 type Whiskers", "610 pause" });
                string output = Run("--frames", "612", "--save", save, "--input", input, "--no-camera");
                if (!output.Contains("level MainInteraction, screen \"Home\"")) throw new Exception("the adoption did not reach Home:\n" + output);
                s_adopted = save;
            }
            string copy = SaveFolder();
            foreach (string f in Directory.GetFiles(s_adopted)) File.Copy(f, Path.Combine(copy, Path.GetFileName(f)));
            return copy;
        }

        /// <summary>A later start's way to the cat at home: a tap through the intro, then the main menu's
        /// play button; Home shows by frame 330.</summary>
        public static readonly string[] ToHome = { "200 tap 480 320", "260 tap \"GUI_Play\"" };

        /// <summary>A fresh save folder for one run.</summary>
        public static string SaveFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
