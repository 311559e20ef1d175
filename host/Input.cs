// The start's input file: one event a line, "<frame> <event> <arguments>", in screen pixels
// from the top left (as `show` prints them):
//   30 tap 480 320            a touch at one point, lifted on the next frame
//   30 tap "Play game"        a tap on the topmost text, or else image, of that name drawn the frame before
//   40 drag 100 300 500 300 8 a touch moved from one point to another over 8 frames, then lifted
//   45 stroke 100 300 300 100 500 300 12  one touch through several points over 12 frames, each leg
//                             an equal share of them (a point repeated holds the touch still), then lifted
//   50 key Escape             a key pressed for one frame (Escape is the back button)
//   60 type Whiskers          text typed into the open on-screen keyboard
//   70 show                   print what the screen shows after this frame
//   80 pause / 90 resume      the application is sent to the background and back
//   95 location 47.6 -122.1   the device is now at that latitude and longitude
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;

namespace Host
{
    public sealed class InputScript
    {
        sealed class Stroke
        {
            public int start, frames, finger; public Vector2[] via;

            // where the touch is a fraction k of the way along the legs through its points
            public Vector2 At(float k)
            {
                float legs = k * (via.Length - 1);
                int leg = Math.Min((int)legs, via.Length - 2);
                return Vector2.Lerp(via[leg], via[leg + 1], legs - leg);
            }

            // where the touch is t frames after it began
            public Vector2 AtFrame(int t)
            {
                return At(frames == 0 ? 1f : Math.Min(1f, t / (float)frames));
            }
        }

        readonly List<Stroke> m_strokes = new List<Stroke>();
        readonly Dictionary<int, List<KeyCode>> m_keys = new Dictionary<int, List<KeyCode>>();
        readonly Dictionary<int, List<string[]>> m_events = new Dictionary<int, List<string[]>>();
        readonly Dictionary<int, List<string>> m_namedTaps = new Dictionary<int, List<string>>();
        public int LastFrame { get; private set; }

        public static InputScript Parse(IEnumerable<string> lines)
        {
            InputScript s = new InputScript();
            int n = 0;
            foreach (string raw in lines)
            {
                n++;
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                string[] w = line.Split((char[])null, 3, StringSplitOptions.RemoveEmptyEntries);
                int frame;
                if (w.Length < 2 || !int.TryParse(w[0], out frame))
                    throw new FormatException("input line " + n + ": expected '<frame> <event> ...'");
                string[] args = w.Length > 2 ? w[2].Split((char[])null, StringSplitOptions.RemoveEmptyEntries) : new string[0];
                switch (w[1])
                {
                    case "tap":
                        if (w.Length > 2 && w[2].StartsWith("\""))
                        {
                            Add(s.m_namedTaps, frame, w[2].Trim('"'));
                            break;
                        }
                        s.m_strokes.Add(new Stroke { start = frame, frames = 0, via = new[] { Point(args, 0, n), Point(args, 0, n) } });
                        break;
                    case "drag":
                    case "swipe":
                        s.m_strokes.Add(new Stroke { start = frame, via = new[] { Point(args, 0, n), Point(args, 2, n) }, frames = args.Length > 4 ? int.Parse(args[4]) : 5 });
                        break;
                    case "stroke":
                        if (args.Length < 5 || args.Length % 2 == 0) throw new FormatException("input line " + n + ": expected x0 y0 x1 y1 ... frames");
                        Vector2[] via = new Vector2[args.Length / 2];
                        for (int i = 0; i < via.Length; i++) via[i] = Point(args, 2 * i, n);
                        s.m_strokes.Add(new Stroke { start = frame, via = via, frames = int.Parse(args[args.Length - 1]) });
                        break;
                    case "key":
                        KeyCode k;
                        if (args.Length < 1 || !Enum.TryParse(args[0], out k)) throw new FormatException("input line " + n + ": unknown key");
                        Add(s.m_keys, frame, k);
                        break;
                    case "type":
                        Add(s.m_events, frame, new[] { "type", w.Length > 2 ? w[2] : "" });
                        break;
                    case "show":
                    case "pause":
                    case "resume":
                        Add(s.m_events, frame, new[] { w[1] });
                        break;
                    case "location":
                        Point(args, 0, n);
                        Add(s.m_events, frame, new[] { "location", args[0], args[1] });
                        break;
                    default:
                        throw new FormatException("input line " + n + ": unknown event '" + w[1] + "'");
                }
                s.LastFrame = Math.Max(s.LastFrame, frame);
            }
            foreach (Stroke st in s.m_strokes) s.LastFrame = Math.Max(s.LastFrame, st.start + st.frames + 2);
            s.AssignFingers();
            return s;
        }

        public static InputScript Load(string path) { return Parse(File.ReadAllLines(path)); }

        static Vector2 Point(string[] a, int at, int line)
        {
            if (a.Length < at + 2) throw new FormatException("input line " + line + ": expected x y");
            return new Vector2(float.Parse(a[at], CultureInfo.InvariantCulture), float.Parse(a[at + 1], CultureInfo.InvariantCulture));
        }

        static void Add<T>(Dictionary<int, List<T>> byFrame, int frame, T item)
        {
            if (!byFrame.ContainsKey(frame)) byFrame[frame] = new List<T>();
            byFrame[frame].Add(item);
        }

        static IEnumerable<T> At<T>(Dictionary<int, List<T>> byFrame, int frame)
        {
            List<T> items;
            return byFrame.TryGetValue(frame, out items) ? items : Enumerable.Empty<T>();
        }

        void AssignFingers()
        {
            // each touch takes the lowest finger that no touch begun before it (or with it) still holds
            List<Stroke> assigned = new List<Stroke>();
            foreach (Stroke s in m_strokes.OrderBy(x => x.start))
            {
                s.finger = FreeFinger(assigned, s.start);
                assigned.Add(s);
            }
        }

        // the lowest finger that none of the touches holds at the frame
        static int FreeFinger(IEnumerable<Stroke> touches, int frame)
        {
            int finger = 0;
            while (touches.Any(o => o.finger == finger && o.start <= frame && o.start + o.frames + 1 >= frame)) finger++;
            return finger;
        }

        /// <summary>The touches of a frame, in Unity's screen space (origin bottom left).</summary>
        public Touch[] TouchesAt(int frame)
        {
            List<Touch> touches = new List<Touch>();
            foreach (Stroke s in m_strokes)
            {
                int t = frame - s.start;
                if (t < 0 || t > s.frames + 1) continue;
                Vector2 p = s.AtFrame(t);
                Vector2 prev = s.AtFrame(t - 1);
                TouchPhase phase = t == 0 ? TouchPhase.Began : t == s.frames + 1 ? TouchPhase.Ended : (p == prev ? TouchPhase.Stationary : TouchPhase.Moved);
                touches.Add(new Touch
                {
                    fingerId = s.finger,
                    position = new Vector2(p.x, UnityEngine.Screen.height - p.y),
                    deltaPosition = t == 0 ? Vector2.zero : new Vector2(p.x - prev.x, prev.y - p.y),
                    deltaTime = 1f / 30f,
                    tapCount = 1,
                    phase = phase,
                });
            }
            return touches.ToArray();
        }

        /// <summary>The names tapped at a frame, to be found on the screen the frame before.</summary>
        public IEnumerable<string> NamedTapsAt(int frame)
        {
            return At(m_namedTaps, frame);
        }

        /// <summary>A tap found on the screen: a touch at one point, lifted on the next frame.</summary>
        public void AddTap(int frame, Vector2 at)
        {
            m_strokes.Add(new Stroke { start = frame, frames = 0, via = new[] { at, at }, finger = FreeFinger(m_strokes, frame) });
        }

        public IEnumerable<KeyCode> KeysAt(int frame)
        {
            return At(m_keys, frame);
        }

        public IEnumerable<string[]> EventsAt(int frame)
        {
            return At(m_events, frame);
        }
    }
}
