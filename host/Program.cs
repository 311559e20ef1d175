// The start: plays Unity's part for the game. Loads the first level, then runs frames at a fixed
// 1/30 s of virtual time, feeding the input file, printing the game's log and what the screen shows.
//   dotnet run --project host -- [--frames N] [--level NAME] [--input FILE] [--size WxH]
//                                [--save DIR] [--picture FILE] [--no-location] [--no-camera]
//                                [--language CODE] [--region CODE]
using System;
using System.IO;
using UnityEngine;
using UnityStandIn;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            try
            {
                return Run(args, Console.Out);
            }
            catch (FormatException e)
            {
                Console.Error.WriteLine(e.Message);
                return 2;
            }
        }

        public static int Run(string[] args, TextWriter output)
        {
            Session session = new Session(args, output);
            while (!session.Finished) session.Step();
            session.End();
            return 0;
        }
    }

    /// <summary>One run of the game from its start, a frame at a time (tests step it in-process).</summary>
    public sealed class Session
    {
        readonly TextWriter m_output;
        readonly InputScript m_input;
        readonly int m_frames;
        int m_shown = -1;

        public int Frame { get; private set; }
        public bool Finished { get { return Frame >= m_frames || Player.QuitRequested; } }

        public Session(string[] args, TextWriter output)
        {
            m_output = output;
            m_frames = 300;
            string level = "SplashScreen", inputFile = null, picture = null;
            string save = Path.Combine(AppContext.BaseDirectory, "save");
            string language = "en", region = "US";
            bool camera = true;
            int width = 960, height = 640;
            bool location = true;
            for (int i = 0; i < args.Length; i++)
            {
                string a = args[i];
                string next = i + 1 < args.Length ? args[i + 1] : null;
                switch (a)
                {
                    case "--frames": m_frames = int.Parse(next); i++; break;
                    case "--level": level = next; i++; break;
                    case "--input": inputFile = next; i++; break;
                    case "--save": save = next; i++; break;
                    case "--picture": picture = next; i++; break;
                    case "--no-location": location = false; break;
                    case "--no-camera": camera = false; break;
                    case "--language": language = next; i++; break;
                    case "--region": region = next; i++; break;
                    case "--size":
                        string[] wh = next.Split('x');
                        width = int.Parse(wh[0]); height = int.Parse(wh[1]); i++;
                        break;
                    default: throw new FormatException("unknown option " + a);
                }
            }
            m_input = inputFile != null ? InputScript.Load(inputFile) : InputScript.Parse(new string[0]);
            Directory.CreateDirectory(save);

            Player.Reset();
            Player.LogSink = output.WriteLine;
            Player.LevelBuilder = Levels.Build;
            UnityEngine.Screen.width = width;
            UnityEngine.Screen.height = height;
            Device.LocationEnabled = location;
            Device.Latitude = 47.64f;
            Device.Longitude = -122.13f;
            // one activity a process, as on the device (the game keeps what it reads of it)
            object known;
            Activity activity = Device.JavaClasses.TryGetValue("com.unity3d.player.TrueColorActivity", out known) ? (Activity)known : new Activity();
            activity.mSaveDir = Path.GetFullPath(save);
            activity.mDisplayLanguage = language;
            activity.mRegionFormat = region;
            activity.mUseMetric = region != "US";
            activity.mCameraAvailable = camera;
            activity.mCameraPlugin.PictureFile = picture;
            activity.mCameraPlugin.AlbumFolder = Path.Combine(activity.mSaveDir, "album");
            Device.JavaClasses["com.unity3d.player.TrueColorActivity"] = activity;

            Player.LoadFirstLevel(level);
        }

        /// <summary>Runs the next frame with its input.</summary>
        public void Step()
        {
            int frame = ++Frame;
            foreach (string name in m_input.NamedTapsAt(frame))
            {
                Vector2? at = Show.Find(name);
                if (at.HasValue) m_input.AddTap(frame, at.Value);
                else m_output.WriteLine("[host] frame " + frame + ": nothing called \"" + name + "\" on the screen to tap");
            }
            Input.SetFrame(m_input.TouchesAt(frame), m_input.KeysAt(frame));
            bool show = false;
            foreach (string[] e in m_input.EventsAt(frame))
            {
                if (e[0] == "type" && !Device.TypeText(e[1])) m_output.WriteLine("[host] frame " + frame + ": no keyboard is open for \"" + e[1] + "\"");
                if (e[0] == "pause") Player.Broadcast("OnApplicationPause", true);
                if (e[0] == "resume") Player.Broadcast("OnApplicationPause", false);
                if (e[0] == "show") show = true;
                if (e[0] == "location")
                {
                    Device.Latitude = float.Parse(e[1], System.Globalization.CultureInfo.InvariantCulture);
                    Device.Longitude = float.Parse(e[2], System.Globalization.CultureInfo.InvariantCulture);
                }
            }
            Player.Frame();
            if (show) { Show.Print(m_output, frame); m_shown = frame; }
        }

        /// <summary>Runs frames up to that one (or the end of the run).</summary>
        public void RunTo(int frame)
        {
            while (Frame < frame && !Finished) Step();
        }

        /// <summary>What the screen shows at the end, and the summary line.</summary>
        public void End()
        {
            if (m_shown != Frame) Show.Print(m_output, Frame);
            m_output.WriteLine("[host] " + Frame + " frames, " + Player.ExceptionCount + " exceptions" + (Player.QuitRequested ? ", quit" : ""));
        }
    }
}
