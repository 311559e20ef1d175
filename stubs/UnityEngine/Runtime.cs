// Stand-in for Unity's runtime services (Unity itself is not part of this project): time, screen,
// input, application and log. The host sets the screen, the input and the platform answers.
using System;
using System.Collections.Generic;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Time, input and the other runtime state move only when internal calls or SetFrame drive
    /// them, not a device, and several of Unity's answers are fixed here.
    /// </summary>
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal System.Collections.IEnumerator routine;
        internal object wait;
        internal bool done;
        internal float resumeAt;
        internal int lastFrame;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_seconds;
        public WaitForSeconds(float seconds) { m_seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public class AsyncOperation : YieldInstruction
    {
        internal bool m_done;
        internal float m_progress;
        public bool isDone { get { return m_done; } }
        public float progress { get { return m_progress; } }
    }

    public static class Time
    {
        static float s_timeScale = 1f;
        public static float deltaTime { get; private set; }
        public static float time { get; private set; }
        public static float realtimeSinceStartup { get; private set; }
        public static float timeSinceLevelLoad { get; private set; }
        public static int frameCount { get { return Player.FrameCount; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float timeScale { get { return s_timeScale; } set { s_timeScale = Math.Max(0f, value); } }
        internal static float unscaledDelta { get; private set; }

        internal static void Reset()
        {
            s_timeScale = 1f; deltaTime = 0; time = 0; realtimeSinceStartup = 0; timeSinceLevelLoad = 0; unscaledDelta = 0;
        }
        internal static void Advance(float dt)
        {
            unscaledDelta = dt;
            realtimeSinceStartup += dt;
            deltaTime = Math.Min(dt, maximumDeltaTime) * s_timeScale;
            time += deltaTime;
            timeSinceLevelLoad += deltaTime;
        }
        internal static void LevelLoaded() { timeSinceLevelLoad = 0; }
    }

    public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation, Landscape = LandscapeLeft }

    public static class Screen
    {
        /// <summary>
        /// Unlike Unity, where the screen size is read-only and comes from the display, it starts
        /// at 960 by 640 and any code may set it.
        /// </summary>
        public static int width { get; set; } = 960;
        public static int height { get; set; } = 640;
        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public float deltaTime { get; set; }
        public int tapCount { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow,
        RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306,
    }

    public static class Input
    {
        static Touch[] s_touches = new Touch[0];
        static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();

        public static Touch[] touches { get { return (Touch[])s_touches.Clone(); } }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int i) { return s_touches[i]; }
        public static bool GetKey(KeyCode k) { return s_held.Contains(k); }
        public static bool GetKeyDown(KeyCode k) { return s_down.Contains(k); }
        public static bool GetKeyUp(KeyCode k) { return s_up.Contains(k); }

        internal static void Reset() { s_touches = new Touch[0]; s_held.Clear(); s_down.Clear(); s_up.Clear(); }

        /// <summary>The host's input for the coming frame.</summary>
        public static void SetFrame(Touch[] touches, IEnumerable<KeyCode> held)
        {
            s_touches = touches ?? new Touch[0];
            HashSet<KeyCode> now = new HashSet<KeyCode>(held ?? new KeyCode[0]);
            s_down.Clear(); s_up.Clear();
            foreach (KeyCode k in now) if (!s_held.Contains(k)) s_down.Add(k);
            foreach (KeyCode k in s_held) if (!now.Contains(k)) s_up.Add(k);
            s_held.Clear();
            s_held.UnionWith(now);
        }
    }

    public enum RuntimePlatform { OSXEditor, OSXPlayer, WindowsPlayer, OSXWebPlayer, OSXDashboardPlayer, WindowsWebPlayer, WindowsEditor = 7, IPhonePlayer = 8, Android = 11 }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// Unlike Unity, isEditor is always false and platform is always Android, whatever machine
        /// runs the code.
        /// </summary>
        public static bool isEditor { get { return false; } }
        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
        /// <summary>
        /// Unity gives the project's data folder; here it is the application's base directory with
        /// any trailing slash removed.
        /// </summary>
        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string loadedLevelName { get { return Player.LoadedLevel; } }
        public static bool isLoadingLevel { get { return false; } }

        public static void LoadLevel(string name) { Player.RequestLoad(name, false, false); }
        public static void LoadLevelAdditive(string name) { Player.RequestLoad(name, true, false); }
        public static AsyncOperation LoadLevelAsync(string name) { return Player.RequestLoad(name, false, true); }
        /// <summary>
        /// Unlike Unity, OpenURL opens nothing and Quit does not end the program: both only log,
        /// and Quit also sets Player.QuitRequested.
        /// </summary>
        public static void OpenURL(string url) { Player.Log("[Application.OpenURL] " + url); }
        public static void Quit() { Player.Log("[Application.Quit]"); Player.QuitRequested = true; }
    }

    public static class Debug
    {
        /// <summary>
        /// Unity reports true in the editor and in development builds; here it is always false, and
        /// the DrawLine overloads draw nothing.
        /// </summary>
        public static bool isDebugBuild { get { return false; } }
        public static void Log(object message) { Player.Log(message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message) { Player.Log("Warning: " + message); }
        public static void LogError(object message) { Player.Log("Error: " + message); }
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
    }
}
