// Stand-in for Unity's object model (Unity itself is not part of this project).
// GameObjects own components; a destroyed object compares equal to null, as in Unity.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId = 1;
        readonly int m_id = s_nextId++;
        string m_name = "";
        internal bool m_destroyed;

        public virtual string name { get { return m_name; } set { m_name = value; } }
        public int GetInstanceID() { return m_id; }

        static bool IsNull(Object o) { return ReferenceEquals(o, null) || o.m_destroyed; }
        public static bool operator ==(Object a, Object b)
        {
            bool an = IsNull(a), bn = IsNull(b);
            if (an || bn) return an && bn;
            return ReferenceEquals(a, b);
        }
        public static bool operator !=(Object a, Object b) { return !(a == b); }
        public static implicit operator bool(Object o) { return !IsNull(o); }
        public override bool Equals(object o) { return this == (o as Object); }
        public override int GetHashCode() { return m_id; }
        public override string ToString() { return name + " (" + GetType().Name + ")"; }

        public static void Destroy(Object o) { Player.Destroy(o, false); }
        /// <summary>
        /// The delay t is ignored, so the object is queued and destroyed at the end of the current
        /// frame, unlike Unity, which waits t seconds.
        /// </summary>
        public static void Destroy(Object o, float t) { Player.Destroy(o, false); }
        public static void DestroyImmediate(Object o) { Player.Destroy(o, true); }
        public static void DontDestroyOnLoad(Object o)
        {
            GameObject go = o as GameObject ?? (o is Component ? ((Component)o).gameObject : null);
            if (go != null) go.transform.root.gameObject.m_keepOnLoad = true;
        }

        public static Object Instantiate(Object o) { return Player.Clone(o); }
        public static Object Instantiate(Object o, Vector3 pos, Quaternion rot)
        {
            Object c = Player.Clone(o);
            Transform t = c is GameObject ? ((GameObject)c).transform : c is Component ? ((Component)c).transform : null;
            if (t != null) { t.position = pos; t.rotation = rot; }
            return c;
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            Array found = Array.CreateInstance(type, 0);
            List<Object> list = new List<Object>();
            // Objects that are inactive and the components on them are included, unlike Unity's
            // FindObjectsOfType, which skips objects that are not active.
            foreach (GameObject go in Player.Objects)
            {
                if (type.IsAssignableFrom(typeof(GameObject))) list.Add(go);
                else foreach (Component c in go.m_components) if (type.IsInstanceOfType(c)) list.Add(c);
            }
            Array arr = Array.CreateInstance(type, list.Count);
            for (int i = 0; i < list.Count; i++) arr.SetValue(list[i], i);
            return (Object[])arr;
        }
        public static Object FindObjectOfType(Type type)
        {
            Object[] all = FindObjectsOfType(type);
            return all.Length > 0 ? all[0] : null;
        }

        internal virtual Object CloneObject() { return (Object)MemberwiseClone(); }
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal bool m_keepOnLoad;
        bool m_active = true;

        public string tag = "Untagged";
        public int layer;

        public GameObject() : this("New Game Object") { }
        public GameObject(string name) : this(name, true) { }
        public GameObject(string name, params Type[] components) : this(name, true)
        {
            foreach (Type t in components) AddComponent(t);
        }
        internal GameObject(string name, bool register)
        {
            this.name = name;
            Transform t = new Transform();
            t.m_gameObject = this;
            m_components.Add(t);
            if (register) Player.Register(this);
        }

        public GameObject gameObject { get { return this; } }
        public Transform transform { get { return (Transform)m_components[0]; } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public Light light { get { return GetComponent<Light>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public ParticleEmitter particleEmitter { get { return GetComponent<ParticleEmitter>(); } }

        public bool active
        {
            get { return m_active; }
            // Changing the flag sends no OnEnable or OnDisable message, unlike Unity.
            set { m_active = value; }
        }
        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent) if (!t.gameObject.m_active) return false;
                return true;
            }
        }
        public void SetActiveRecursively(bool state)
        {
            m_active = state;
            foreach (Transform c in transform) c.gameObject.SetActiveRecursively(state);
        }

        public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
        public Component AddComponent(string className)
        {
            Type t = Player.FindType(className);
            if (t == null)
            {
                Debug.LogError("AddComponent: script '" + className + "' not found");
                return null;
            }
            return AddComponent(t);
        }
        public Component AddComponent(Type type)
        {
            Component c = (Component)Activator.CreateInstance(type, true);
            c.m_gameObject = this;
            m_components.Add(c);
            Player.Added(c);
            return c;
        }

        public T GetComponent<T>() where T : class { return GetComponent(typeof(T)) as T; }
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components) if (type.IsInstanceOfType(c) && !c.m_destroyed) return c;
            return null;
        }
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components) if (c.GetType().Name == type && !c.m_destroyed) return c;
            return null;
        }
        public T[] GetComponents<T>() where T : class
        {
            return m_components.Where(c => c is T && !c.m_destroyed).Cast<T>().ToArray();
        }
        public Component[] GetComponents(Type type)
        {
            return m_components.Where(c => type.IsInstanceOfType(c) && !c.m_destroyed).ToArray();
        }

        public T GetComponentInChildren<T>() where T : class { return GetComponentInChildren(typeof(T)) as T; }
        public Component GetComponentInChildren(Type type)
        {
            if (!m_active) return null;
            Component c = GetComponent(type);
            if (c != null) return c;
            foreach (Transform child in transform)
            {
                c = child.gameObject.GetComponentInChildren(type);
                if (c != null) return c;
            }
            return null;
        }
        public T[] GetComponentsInChildren<T>() where T : class { return GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class
        {
            return GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();
        }
        public Component[] GetComponentsInChildren(Type type) { return GetComponentsInChildren(type, false); }
        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            List<Component> found = new List<Component>();
            Collect(type, includeInactive, found);
            Array arr = Array.CreateInstance(type, found.Count);
            for (int i = 0; i < found.Count; i++) arr.SetValue(found[i], i);
            return arr as Component[] ?? found.ToArray();
        }
        void Collect(Type type, bool includeInactive, List<Component> found)
        {
            if (!m_active && !includeInactive) return;
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform) child.gameObject.Collect(type, includeInactive, found);
        }

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
                foreach (GameObject go in Player.Objects)
                {
                    if (go.name != parts[0] || go.transform.parent != null || !go.m_active) continue;
                    Transform t = go.transform.Find(parts[1]);
                    if (t != null) return t.gameObject;
                }
                return null;
            }
            foreach (GameObject go in Player.Objects)
                if (go.name == name && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject FindWithTag(string tag) { return FindGameObjectWithTag(tag); }
        public static GameObject FindGameObjectWithTag(string tag)
        {
            foreach (GameObject go in Player.Objects)
                if (go.tag == tag && go.activeInHierarchy) return go;
            return null;
        }
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            return Player.Objects.Where(go => go.tag == tag && go.activeInHierarchy).ToArray();
        }

        public bool CompareTag(string t) { return tag == t; }
    }

    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }
        public override string name { get { return m_gameObject.name; } set { m_gameObject.name = value; } }
        public string tag { get { return m_gameObject.tag; } set { m_gameObject.tag = value; } }
        public Camera camera { get { return m_gameObject.camera; } }
        public Light light { get { return m_gameObject.light; } }
        public AudioSource audio { get { return m_gameObject.audio; } }
        public Renderer renderer { get { return m_gameObject.renderer; } }
        public Animation animation { get { return m_gameObject.animation; } }
        public ParticleEmitter particleEmitter { get { return m_gameObject.particleEmitter; } }

        public T GetComponent<T>() where T : class { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type t) { return m_gameObject.GetComponent(t); }
        public T[] GetComponents<T>() where T : class { return m_gameObject.GetComponents<T>(); }
        public Component[] GetComponents(Type t) { return m_gameObject.GetComponents(t); }
        public T GetComponentInChildren<T>() where T : class { return m_gameObject.GetComponentInChildren<T>(); }
        public Component GetComponentInChildren(Type t) { return m_gameObject.GetComponentInChildren(t); }
        public T[] GetComponentsInChildren<T>() where T : class { return m_gameObject.GetComponentsInChildren<T>(); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) where T : class { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }
        public Component[] GetComponentsInChildren(Type t) { return m_gameObject.GetComponentsInChildren(t); }
        public Component[] GetComponentsInChildren(Type t, bool includeInactive) { return m_gameObject.GetComponentsInChildren(t, includeInactive); }
        public bool CompareTag(string t) { return m_gameObject.tag == t; }
    }

    public class Behaviour : Component
    {
        bool m_enabled = true;
        /// <summary>
        /// Setting enabled only stores the flag, unlike Unity, which sends OnEnable or OnDisable to
        /// the script.
        /// </summary>
        public bool enabled { get { return m_enabled; } set { m_enabled = value; } }
    }

    public class MonoBehaviour : Behaviour
    {
        public Coroutine StartCoroutine(IEnumerator routine) { return Player.StartCoroutine(this, routine); }
        public void StopAllCoroutines() { Player.StopCoroutines(this); }
        public static void print(object message) { Debug.Log(message); }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute { }
}

namespace UnityEngine.Events
{
    // The game imports this namespace without using anything from it.
    internal static class Placeholder { }
}
