// Stand-in for Unity's mobile platform APIs (Unity itself is not part of this project): the
// on-screen keyboard, location services and Android Java calls answer from the host (Device).
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// The keyboard that Open creates stays the single open one until Device.TypeText fills its
    /// text, marks it done and closes it. Location answers come from the Device fields. Each
    /// AndroidJavaClass wraps the object registered under its name in Device.JavaClasses, and calls
    /// on it go through reflection on that object.
    /// </summary>
    public enum iPhoneKeyboardType { Default, ASCIICapable, NumbersAndPunctuation, URL, NumberPad, PhonePad, NamePhonePad, EmailAddress }

    public class iPhoneKeyboard
    {
        internal static iPhoneKeyboard s_open;

        public string text { get; set; }
        public bool done { get; internal set; }
        public bool active { get; set; }

        public static bool visible { get { return s_open != null && s_open.active; } }
        public static bool autorotateToPortrait { get; set; }
        public static bool autorotateToPortraitUpsideDown { get; set; }
        public static bool autorotateToLandscapeLeft { get; set; }
        public static bool autorotateToLandscapeRight { get; set; }

        /// <summary>
        /// The type, autocorrection, multiline, secure and alert arguments are ignored in this
        /// stub, unlike Unity, which uses them to set up the keyboard.
        /// </summary>
        public static iPhoneKeyboard Open(string text, iPhoneKeyboardType type, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            s_open = new iPhoneKeyboard { text = text ?? "", active = true };
            Player.Log("[keyboard] open: \"" + textPlaceholder + "\"");
            return s_open;
        }
    }

    public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

    public struct LocationInfo
    {
        public float latitude, longitude, altitude, horizontalAccuracy, verticalAccuracy;
        public double timestamp;
    }

    public static class iPhoneSettings
    {
        public static bool locationServiceEnabledByUser { get { return Device.LocationEnabled; } }
        public static LocationServiceStatus locationServiceStatus { get; private set; }
        public static void StartLocationServiceUpdates()
        {
            locationServiceStatus = Device.LocationEnabled ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
        }
        public static void StartLocationServiceUpdates(float accuracy, float distance) { StartLocationServiceUpdates(); }
        public static void StopLocationServiceUpdates() { locationServiceStatus = LocationServiceStatus.Stopped; }
    }

    public static class iPhoneInput
    {
        public static LocationInfo lastLocation
        {
            get { return new LocationInfo { latitude = Device.Latitude, longitude = Device.Longitude, altitude = Device.Altitude, timestamp = Time.realtimeSinceStartup }; }
        }
    }

    public class AndroidJavaException : Exception
    {
        public AndroidJavaException(string message) : base(message) { }
    }

    /// <summary>A Java object: its methods and fields are those of the host's C# object behind it.</summary>
    public class AndroidJavaObject : IDisposable
    {
        internal object m_target;

        internal AndroidJavaObject(object target) { m_target = target; }

        public void Call(string method, params object[] args) { Invoke(method, args); }
        public T Call<T>(string method, params object[] args) { return Convert<T>(Invoke(method, args)); }
        public T Get<T>(string field) { return Convert<T>(Read(field)); }
        public T GetStatic<T>(string field) { return Convert<T>(Read(field)); }
        public void Set<T>(string field, T value) { Write(field, value); }
        public void SetStatic<T>(string field, T value) { Write(field, value); }
        /// <summary>
        /// Dispose does nothing in this stub, unlike Unity, which releases the Java reference.
        /// </summary>
        public void Dispose() { }

        object Invoke(string method, object[] args)
        {
            args = args ?? new object[0];
            foreach (MethodInfo m in m_target.GetType().GetMethods())
                if (m.Name == method && m.GetParameters().Length == args.Length) return m.Invoke(m_target, args);
            throw new AndroidJavaException("java.lang.NoSuchMethodError: " + method);
        }

        object Read(string name)
        {
            Type t = m_target.GetType();
            FieldInfo f = t.GetField(name);
            if (f != null) return f.GetValue(m_target);
            PropertyInfo p = t.GetProperty(name);
            if (p != null) return p.GetValue(m_target);
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
        }

        void Write(string name, object value)
        {
            Type t = m_target.GetType();
            FieldInfo f = t.GetField(name);
            if (f != null) { f.SetValue(m_target, value); return; }
            PropertyInfo p = t.GetProperty(name);
            if (p != null) { p.SetValue(m_target, value); return; }
            throw new AndroidJavaException("java.lang.NoSuchFieldError: " + name);
        }

        static T Convert<T>(object v)
        {
            if (typeof(T) == typeof(AndroidJavaObject) && v != null && !(v is AndroidJavaObject)) v = new AndroidJavaObject(v);
            return v == null ? default(T) : (T)v;
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(Lookup(className)) { }

        static object Lookup(string className)
        {
            object o;
            if (!Device.JavaClasses.TryGetValue(className, out o))
                throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
            return o;
        }
    }
}

namespace UnityStandIn
{
    using UnityEngine;

    /// <summary>What the platform answers: set by the host.</summary>
    public static class Device
    {
        public static bool LocationEnabled = true;
        public static float Latitude = 47.64f, Longitude = -122.13f, Altitude = 50f;
        /// <summary>Java classes by name: C# objects whose public fields and methods stand for the Java members.</summary>
        public static readonly Dictionary<string, object> JavaClasses = new Dictionary<string, object>();

        /// <summary>Text typed into the open on-screen keyboard; false when none is open.</summary>
        public static bool TypeText(string text)
        {
            iPhoneKeyboard k = iPhoneKeyboard.s_open;
            if (k == null || !k.active) return false;
            k.text = text;
            k.done = true;
            k.active = false;
            iPhoneKeyboard.s_open = null;
            return true;
        }
    }
}
