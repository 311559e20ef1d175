// Stand-in for the Unity player loop (Unity itself is not part of this project).
// The host drives it: it names the levels (LevelBuilder), feeds input and calls Frame() at a
// fixed virtual time step. Lifecycle messages are found by name on any access level, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
    public static class Player
    {
        static readonly List<GameObject> s_objects = new List<GameObject>();
        static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
        static readonly List<UnityEngine.Object> s_destroyQueue = new List<UnityEngine.Object>();
        static readonly List<LoadRequest> s_loads = new List<LoadRequest>();
        static readonly HashSet<Component> s_started = new HashSet<Component>();
        static List<Component> s_pendingAwake;
        static readonly Dictionary<string, MethodInfo> s_methods = new Dictionary<string, MethodInfo>();
        static readonly Dictionary<string, Type> s_types = new Dictionary<string, Type>();

        class LoadRequest { public string name; public bool additive; public AsyncOperation op; public int delay; }

        /// <summary>Builds the named level's objects; false when the level is unknown.</summary>
        public static Func<string, bool> LevelBuilder;
        /// <summary>Where Debug.Log and friends go.</summary>
        public static Action<string> LogSink = Console.WriteLine;
        /// <summary>Unity's Resources folder.</summary>
        public static string ResourcesRoot = System.IO.Path.Combine(AppContext.BaseDirectory, "Resources");
        public static float FrameStep = 1f / 30f;
        public static int FrameCount { get; private set; }
        public static int ExceptionCount { get; private set; }
        public static bool QuitRequested { get; internal set; }
        public static string LoadedLevel { get; private set; } = "";
        /// <summary>Levels loaded so far, in order, additive ones included.</summary>
        public static readonly List<string> LevelHistory = new List<string>();
        public static IEnumerable<GameObject> Objects { get { return s_objects.Where(o => !o.m_destroyed).ToArray(); } }

        /// <summary>Clears everything, as a fresh start of the player.</summary>
        public static void Reset()
        {
            foreach (GameObject go in s_objects) go.m_destroyed = true;
            s_objects.Clear(); s_coroutines.Clear(); s_destroyQueue.Clear(); s_loads.Clear(); s_started.Clear();
            s_pendingAwake = null;
            FrameCount = 0; ExceptionCount = 0; QuitRequested = false; LoadedLevel = "";
            LevelHistory.Clear();
            Time.Reset();
            Input.Reset();
            Graphics.s_draws.Clear();
            Resources.s_cache.Clear();
        }

        public static void Log(string s) { LogSink?.Invoke(s); }

        internal static void LogException(Exception e)
        {
            if (e is TargetInvocationException && e.InnerException != null) e = e.InnerException;
            ExceptionCount++;
            Log(e.GetType().Name + ": " + e.Message + "\n" + e.StackTrace);
        }

        // ---- objects

        internal static void Register(GameObject go) { s_objects.Add(go); }

        internal static void Added(Component c)
        {
            // Awake is sent whether or not the GameObject is active, unlike Unity, which holds
            // Awake back until the object is first active.
            if (s_pendingAwake != null) s_pendingAwake.Add(c);
            else Send(c, "Awake");
        }

        internal static Type FindType(string name)
        {
            Type t;
            if (s_types.TryGetValue(name, out t)) return t;
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                t = types.FirstOrDefault(x => (x.FullName == name || x.Name == name) && typeof(Component).IsAssignableFrom(x));
                if (t != null) break;
            }
            s_types[name] = t;
            return t;
        }

        internal static void Destroy(UnityEngine.Object o, bool now)
        {
            if (ReferenceEquals(o, null) || o.m_destroyed) return;
            if (now) DestroyNow(o);
            else if (!s_destroyQueue.Contains(o)) s_destroyQueue.Add(o);
        }

        static void DestroyNow(UnityEngine.Object o)
        {
            if (o.m_destroyed) return;
            GameObject go = o as GameObject;
            if (go != null)
            {
                foreach (Transform child in go.transform) DestroyNow(child.gameObject);
                foreach (Component c in go.m_components.ToArray())
                    if (!(c is Transform)) DestroyComponent(c);
                go.m_destroyed = true;
                go.transform.m_destroyed = true;
                if (go.transform.parent != null) go.transform.parent.m_children.Remove(go.transform);
                s_objects.Remove(go);
                return;
            }
            Component comp = o as Component;
            if (comp is Transform) { DestroyNow(comp.gameObject); return; }
            if (comp != null) { DestroyComponent(comp); comp.gameObject.m_components.Remove(comp); return; }
            o.m_destroyed = true;
        }

        static void DestroyComponent(Component c)
        {
            if (c.m_destroyed) return;
            if (c is MonoBehaviour) Send(c, "OnDestroy");
            c.m_destroyed = true;
            s_started.Remove(c);
        }

        internal static UnityEngine.Object Clone(UnityEngine.Object o)
        {
            GameObject go = o as GameObject;
            Component comp = o as Component;
            if (go == null && comp == null) return o.CloneObject();
            GameObject source = go ?? comp.gameObject;
            Dictionary<UnityEngine.Object, UnityEngine.Object> map = new Dictionary<UnityEngine.Object, UnityEngine.Object>(ReferenceEqualityComparer.Instance);
            List<Component> made = new List<Component>();
            GameObject copy = CloneTree(source, null, map, made);
            copy.name = source.name + "(Clone)";
            foreach (Component c in made) RemapFields(c, map);
            // As in Added, clones on inactive objects also get Awake here, which Unity would hold
            // back until they are active.
            foreach (Component c in made) Send(c, "Awake");
            return go != null ? (UnityEngine.Object)copy : map[comp];
        }

        static GameObject CloneTree(GameObject src, Transform parent, Dictionary<UnityEngine.Object, UnityEngine.Object> map, List<Component> made)
        {
            GameObject dst = new GameObject(src.name, true);
            dst.tag = src.tag; dst.layer = src.layer; dst.active = src.active;
            map[src] = dst;
            map[src.transform] = dst.transform;
            Transform t = dst.transform;
            if (parent != null) { parent.m_children.Add(t); typeof(Transform).GetField("m_parent", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(t, parent); }
            t.localPosition = src.transform.localPosition;
            t.localRotation = src.transform.localRotation;
            t.localScale = src.transform.localScale;
            foreach (Component c in src.m_components)
            {
                if (c is Transform || c.m_destroyed) continue;
                Component k = (Component)c.CloneObject();
                k.m_gameObject = dst;
                dst.m_components.Add(k);
                map[c] = k;
                made.Add(k);
            }
            foreach (Transform child in src.transform) CloneTree(child.gameObject, t, map, made);
            return dst;
        }

        static void RemapFields(Component c, Dictionary<UnityEngine.Object, UnityEngine.Object> map)
        {
            for (Type t = c.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    UnityEngine.Object v = f.GetValue(c) as UnityEngine.Object;
                    UnityEngine.Object to;
                    if (!ReferenceEquals(v, null) && map.TryGetValue(v, out to)) f.SetValue(c, to);
                }
        }

        // ---- messages

        static MethodInfo FindMethod(Type type, string name)
        {
            string key = type.FullName + ":" + name;
            MethodInfo m;
            if (s_methods.TryGetValue(key, out m)) return m;
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                     .FirstOrDefault(x => x.Name == name && x.GetParameters().Length <= 1);
                if (m != null) break;
            }
            s_methods[key] = m;
            return m;
        }

        internal static bool Send(Component c, string message, params object[] args)
        {
            if (!(c is MonoBehaviour) || c.m_destroyed) return false;
            MethodInfo m = FindMethod(c.GetType(), message);
            if (m == null) return false;
            try
            {
                // A one-parameter message sent with no arguments gets null, which reflection turns
                // into the default value when the parameter is a value type.
                object[] a = m.GetParameters().Length == 0 ? null : args.Length > 0 ? args : new object[] { null };
                object r = m.Invoke(c, a);
                if (r is IEnumerator) StartCoroutine((MonoBehaviour)c, (IEnumerator)r);
            }
            catch (Exception e) { LogException(e); }
            return true;
        }

        /// <summary>Sends a message to every live script, as Unity does for OnApplicationPause.</summary>
        public static void Broadcast(string message, params object[] args)
        {
            foreach (MonoBehaviour b in Behaviours(false)) Send(b, message, args);
        }

        static List<MonoBehaviour> Behaviours(bool enabledOnly)
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                foreach (Component c in go.m_components)
                {
                    MonoBehaviour b = c as MonoBehaviour;
                    if (b != null && !b.m_destroyed && (!enabledOnly || b.enabled)) list.Add(b);
                }
            }
            return list;
        }

        // ---- coroutines

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            Coroutine c = new Coroutine { owner = owner, routine = routine };
            s_coroutines.Add(c);
            Step(c);
            return c;
        }

        internal static void StopCoroutines(MonoBehaviour owner)
        {
            foreach (Coroutine c in s_coroutines) if (c.owner == (object)owner) c.done = true;
            s_coroutines.RemoveAll(c => c.done);
        }

        static void Step(Coroutine c)
        {
            c.lastFrame = FrameCount;
            bool more;
            try { more = c.routine.MoveNext(); }
            catch (Exception e) { LogException(e); more = false; }
            if (!more) { c.done = true; return; }
            c.wait = c.routine.Current;
            WaitForSeconds w = c.wait as WaitForSeconds;
            if (w != null) c.resumeAt = Time.time + w.m_seconds;
            IEnumerator nested = c.wait as IEnumerator;
            if (nested != null) c.wait = StartCoroutine(c.owner, nested);
        }

        static void ResumeCoroutines(bool endOfFrame)
        {
            foreach (Coroutine c in s_coroutines.ToArray())
            {
                if (c.done) continue;
                if (ReferenceEquals(c.owner, null) || c.owner.m_destroyed || !c.owner.gameObject.activeInHierarchy) { c.done = true; continue; }
                bool ready;
                if (endOfFrame) ready = c.wait is WaitForEndOfFrame;
                else if (c.wait is WaitForEndOfFrame) ready = false;
                else if (c.wait is WaitForSeconds) ready = Time.time >= c.resumeAt;
                else if (c.wait is Coroutine) ready = ((Coroutine)c.wait).done;
                else if (c.wait is AsyncOperation) ready = ((AsyncOperation)c.wait).isDone;
                else ready = c.lastFrame != FrameCount;
                if (ready) Step(c);
            }
            s_coroutines.RemoveAll(c => c.done);
        }

        // ---- levels

        internal static AsyncOperation RequestLoad(string name, bool additive, bool async)
        {
            AsyncOperation op = new AsyncOperation();
            // An async load waits two frames at progress 0.5 whatever the level, whereas Unity's
            // timing depends on the load itself.
            s_loads.Add(new LoadRequest { name = name, additive = additive, op = op, delay = async ? 2 : 0 });
            return op;
        }

        /// <summary>Loads the first level at once, as the player does at start-up.</summary>
        public static void LoadFirstLevel(string name)
        {
            Load(name, false);
        }

        static void Load(string name, bool additive)
        {
            if (!additive)
            {
                foreach (GameObject go in s_objects.ToArray())
                    if (!go.m_destroyed && go.transform.parent == null && !go.m_keepOnLoad) DestroyNow(go);
                LoadedLevel = name;
                Time.LevelLoaded();
            }
            LevelHistory.Add(name);
            s_pendingAwake = new List<Component>();
            bool known;
            try { known = LevelBuilder != null && LevelBuilder(name); }
            catch (Exception e) { LogException(e); known = false; }
            List<Component> awake = s_pendingAwake;
            s_pendingAwake = null;
            if (!known)
                Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
            foreach (Component c in awake) Send(c, "Awake");
            // No argument is passed, so an OnLevelWasLoaded(int) handler receives 0 through the
            // null that Send supplies, unlike Unity, which passes the loaded level's index.
            if (!additive) Broadcast("OnLevelWasLoaded");
        }

        static void ProcessLoads()
        {
            foreach (LoadRequest r in s_loads.ToArray())
                if (r.delay > 0) { r.delay--; r.op.m_progress = 0.5f; }
            // a level that a loading level asks for (an environment added to it) loads with it
            LoadRequest next;
            while ((next = s_loads.FirstOrDefault(r => r.delay == 0)) != null)
            {
                s_loads.Remove(next);
                Load(next.name, next.additive);
                next.op.m_progress = 1f;
                next.op.m_done = true;
            }
        }

        // ---- the frame

        /// <summary>Runs one frame: Start, Update, coroutines, animation, LateUpdate, end of frame.</summary>
        public static void Frame()
        {
            FrameCount++;
            Time.Advance(FrameStep);
            Graphics.s_draws.Clear();

            foreach (MonoBehaviour b in Behaviours(true))
                if (!s_started.Contains(b) && !b.m_destroyed && b.enabled) { s_started.Add(b); Send(b, "Start"); }
            foreach (MonoBehaviour b in Behaviours(true))
                if (s_started.Contains(b) && !b.m_destroyed && b.enabled) Send(b, "Update");
            ResumeCoroutines(false);
            foreach (GameObject go in s_objects.ToArray())
            {
                if (go.m_destroyed || !go.activeInHierarchy) continue;
                Animation a = go.GetComponent<Animation>();
                if (a != null && a.enabled) a.Advance(Time.deltaTime);
                foreach (AudioSource s in go.GetComponents<AudioSource>()) s.Advance(Time.unscaledDelta);
            }
            foreach (MonoBehaviour b in Behaviours(true))
                if (s_started.Contains(b) && !b.m_destroyed && b.enabled) Send(b, "LateUpdate");
            ResumeCoroutines(true);

            while (s_destroyQueue.Count > 0)
            {
                UnityEngine.Object[] q = s_destroyQueue.ToArray();
                s_destroyQueue.Clear();
                foreach (UnityEngine.Object o in q) DestroyNow(o);
            }
            ProcessLoads();
        }
    }
}
