// What the screen shows: the level, the active GUI screen, and every image (by resource name)
// and text drawn in the last frame with its rectangle in screen pixels from the top left.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;

namespace Host
{
    public static class Show
    {
        public static void Print(TextWriter w, int frame)
        {
            w.WriteLine("== frame " + frame + ": level " + Application.loadedLevelName + ", screen " + ActiveScreen());
            // images: the quads of one texture that touch each other (a framed image's nine slices) are one image
            List<KeyValuePair<int, string>> items = new List<KeyValuePair<int, string>>();
            foreach (Graphics.Draw d in Graphics.Draws)
            {
                Texture tex = d.material != null ? d.material.mainTexture : null;
                if (tex == null || d.mesh == null) continue;
                Vector3[] v = d.mesh.vertices;
                float[] box = null;
                int queue = 0;
                for (int i = 0; i + 3 < v.Length; i += 4)
                {
                    float x0 = Math.Min(Math.Min(v[i].x, v[i + 1].x), Math.Min(v[i + 2].x, v[i + 3].x));
                    float y0 = Math.Min(Math.Min(v[i].y, v[i + 1].y), Math.Min(v[i + 2].y, v[i + 3].y));
                    float x1 = Math.Max(Math.Max(v[i].x, v[i + 1].x), Math.Max(v[i + 2].x, v[i + 3].x));
                    float y1 = Math.Max(Math.Max(v[i].y, v[i + 1].y), Math.Max(v[i + 2].y, v[i + 3].y));
                    if (box != null && x0 <= box[2] + 1.5f && x1 >= box[0] - 1.5f && y0 <= box[3] + 1.5f && y1 >= box[1] - 1.5f)
                    {
                        box = new[] { Math.Min(box[0], x0), Math.Min(box[1], y0), Math.Max(box[2], x1), Math.Max(box[3], y1) };
                        continue;
                    }
                    if (box != null) items.Add(new KeyValuePair<int, string>(queue, "  image " + tex.name + " " + Rect(box[0], box[1], box[2] - box[0], box[3] - box[1])));
                    box = new[] { x0, y0, x1, y1 };
                    queue = d.material.renderQueue + i / 4;
                }
                if (box != null) items.Add(new KeyValuePair<int, string>(queue, "  image " + tex.name + " " + Rect(box[0], box[1], box[2] - box[0], box[3] - box[1])));
            }
            // texts: a drop shadow (the same text a few pixels off, drawn first) is not listed
            List<KeyValuePair<int, string[]>> texts = new List<KeyValuePair<int, string[]>>();
            foreach (GameObject go in Player.Objects)
            {
                TextMesh t = go.GetComponent<TextMesh>();
                MeshRenderer r = go.GetComponent<MeshRenderer>();
                if (t == null || r == null || !r.enabled || string.IsNullOrEmpty(t.text) || r.sharedMaterial == null) continue;
                Vector3 ndc = r.sharedMaterial.GetMatrix("TRS").MultiplyPoint(Vector3.zero);
                float x = (ndc.x + 1f) * UnityEngine.Screen.width / 2f, y = (1f - ndc.y) * UnityEngine.Screen.height / 2f;
                Vector2 size = new GUIStyle { font = t.font }.CalcSize(new GUIContent(t.text)) * (t.characterSize / 10f);
                texts.Add(new KeyValuePair<int, string[]>(r.sharedMaterial.renderQueue, new[] { t.text, x.ToString(CultureInfo.InvariantCulture), y.ToString(CultureInfo.InvariantCulture), Rect(x, y, size.x, size.y) }));
            }
            texts.Sort((a, b) => a.Key.CompareTo(b.Key));
            for (int i = 0; i < texts.Count; i++)
            {
                string[] t = texts[i].Value;
                bool shadow = texts.Skip(i + 1).Any(o => o.Value[0] == t[0]
                    && Math.Abs(float.Parse(o.Value[1], CultureInfo.InvariantCulture) - float.Parse(t[1], CultureInfo.InvariantCulture)) <= 4f
                    && Math.Abs(float.Parse(o.Value[2], CultureInfo.InvariantCulture) - float.Parse(t[2], CultureInfo.InvariantCulture)) <= 4f);
                if (!shadow) items.Add(new KeyValuePair<int, string>(texts[i].Key, "  text \"" + t[0].Replace("\n", "\\n") + "\" " + t[3]));
            }
            foreach (var item in items.OrderBy(i => i.Key)) w.WriteLine(item.Value);
        }

        static string Rect(float x, float y, float wd, float ht)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0} {2:0}x{3:0})", x, y, wd, ht);
        }

        /// <summary>The name of the GUI's active screen, read from the game's FrontEnd.GUI when it is in the build.</summary>
        public static string ActiveScreen()
        {
            Type gui = Type.GetType("FrontEnd.GUI, Game");
            if (gui == null) return "-";
            try
            {
                object manager = Member(null, gui, "ScreenManager");
                object screen = manager == null ? null : Member(manager, manager.GetType(), "ActiveScreen");
                object name = screen == null ? null : Member(screen, screen.GetType(), "Name");
                return name == null ? "-" : "\"" + name + "\"";
            }
            catch (TargetInvocationException) { return "-"; }
        }

        static object Member(object o, Type t, string name)
        {
            const BindingFlags f = BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance;
            PropertyInfo p = t.GetProperty(name, f);
            if (p != null) return p.GetValue(o);
            FieldInfo fi = t.GetField(name, f);
            return fi != null ? fi.GetValue(o) : null;
        }
    }
}
