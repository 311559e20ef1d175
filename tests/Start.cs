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

        /// <summary>A fresh save folder for one run.</summary>
        public static string SaveFolder()
        {
            string dir = Path.Combine(Path.GetTempPath(), "game-save-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            return dir;
        }
    }
}
