// What the screen shows: the level, the active GUI screen, and every image (by resource name, or a
// picture the game made by the PNG file it is saved as) and text drawn in the last frame with its
// rectangle in screen pixels from the top left; then the animations the models play.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;

namespace Host
{
    public static class Show
    {
        /// <summary>One image or text drawn this frame, with its rectangle in screen pixels from the top left.</summary>
        public sealed class Item
        {
            public int Queue; public bool IsText; public string Name; public float X, Y, W, H;
            public override string ToString()
            {
                return IsText ? "  text \"" + Name.Replace("\n", "\\n") + "\" " + Rect(X, Y, W, H) : "  image " + Name + " " + Rect(X, Y, W, H);
            }
        }

        public static void Print(TextWriter w, int frame)
        {
            w.WriteLine("== frame " + frame + ": level " + Application.loadedLevelName + ", screen " + ActiveScreen());
            foreach (Item item in Items()) w.WriteLine(item);
            // the models draw nothing: what each animated one shown plays, the strongest first
            foreach (GameObject go in Player.Objects)
            {
                Animation a = go.GetComponent<Animation>();
                if (a == null || !a.isPlaying || !go.activeInHierarchy) continue;
                IEnumerable<AnimationState> playing = a.Cast<AnimationState>().Where(st => st.enabled).OrderByDescending(st => st.weight);
                w.WriteLine("  animation " + go.name + ": " + string.Join(", ", playing.Select(st => st.name.Replace(" - Queued Clone", ""))));
            }
        }

        /// <summary>What the last frame drew, back to front.</summary>
        public static List<Item> Items()
        {
            // images: the quads of one texture that touch each other (a framed image's nine slices) are one image
            List<Item> items = new List<Item>();
            foreach (Graphics.Draw d in Graphics.Draws)
            {
                Texture tex = d.material != null ? d.material.mainTexture : null;
                if (tex == null || d.mesh == null) continue;
                Vector3[] v = d.mesh.vertices;
                Item box = null;
                for (int i = 0; i + 3 < v.Length; i += 4)
                {
                    float x0 = Math.Min(Math.Min(v[i].x, v[i + 1].x), Math.Min(v[i + 2].x, v[i + 3].x));
                    float y0 = Math.Min(Math.Min(v[i].y, v[i + 1].y), Math.Min(v[i + 2].y, v[i + 3].y));
                    float x1 = Math.Max(Math.Max(v[i].x, v[i + 1].x), Math.Max(v[i + 2].x, v[i + 3].x));
                    float y1 = Math.Max(Math.Max(v[i].y, v[i + 1].y), Math.Max(v[i + 2].y, v[i + 3].y));
                    if (box != null && x0 <= box.X + box.W + 1.5f && x1 >= box.X - 1.5f && y0 <= box.Y + box.H + 1.5f && y1 >= box.Y - 1.5f)
                    {
                        float bx1 = Math.Max(box.X + box.W, x1), by1 = Math.Max(box.Y + box.H, y1);
                        box.X = Math.Min(box.X, x0); box.Y = Math.Min(box.Y, y0); box.W = bx1 - box.X; box.H = by1 - box.Y;
                        continue;
                    }
                    if (box != null) items.Add(box);
                    box = new Item { Queue = d.material.renderQueue + i / 4, Name = Name(tex), X = x0, Y = y0, W = x1 - x0, H = y1 - y0 };
                }
                if (box != null) items.Add(box);
            }
            // texts: a drop shadow (the same text a few pixels off, drawn first) is not listed
            List<Item> texts = new List<Item>();
            foreach (GameObject go in Player.Objects)
            {
                TextMesh t = go.GetComponent<TextMesh>();
                MeshRenderer r = go.GetComponent<MeshRenderer>();
                if (t == null || r == null || !r.enabled || string.IsNullOrEmpty(t.text) || r.sharedMaterial == null) continue;
                Vector3 ndc = r.sharedMaterial.GetMatrix("TRS").MultiplyPoint(Vector3.zero);
                Vector2 size = new GUIStyle { font = t.font }.CalcSize(new GUIContent(t.text)) * (t.characterSize / 10f);
                texts.Add(new Item { Queue = r.sharedMaterial.renderQueue, IsText = true, Name = t.text, X = (ndc.x + 1f) * UnityEngine.Screen.width / 2f, Y = (1f - ndc.y) * UnityEngine.Screen.height / 2f, W = size.x, H = size.y });
            }
            texts.Sort((a, b) => a.Queue.CompareTo(b.Queue));
            for (int i = 0; i < texts.Count; i++)
            {
                Item t = texts[i];
                if (!texts.Skip(i + 1).Any(o => o.Name == t.Name && Math.Abs(o.X - t.X) <= 4f && Math.Abs(o.Y - t.Y) <= 4f)) items.Add(t);
            }
            return items.OrderBy(i => i.Queue).ToList();
        }

        /// <summary>The centre of the topmost text, or else image, of that name drawn in the last frame.</summary>
        public static Vector2? Find(string name)
        {
            List<Item> items = Items();
            Item found = items.LastOrDefault(i => i.IsText && i.Name == name) ?? items.LastOrDefault(i => !i.IsText && i.Name == name);
            return found == null ? (Vector2?)null : new Vector2(found.X + found.W / 2f, found.Y + found.H / 2f);
        }

        static readonly Dictionary<Texture, string> s_made = new Dictionary<Texture, string>();

        /// <summary>A texture's resource name; a picture the game made at run time has none (the QR code of
        /// Sync To Xbox): it is saved once as a PNG file in the save folder and named by that file.</summary>
        static string Name(Texture tex)
        {
            Texture2D t = tex as Texture2D;
            object activity;
            if (tex.name != "" || t == null || !Device.JavaClasses.TryGetValue("com.unity3d.player.TrueColorActivity", out activity)) return tex.name;
            string file;
            if (!s_made.TryGetValue(tex, out file))
            {
                s_made[tex] = file = Path.Combine(((Activity)activity).mSaveDir, "shown", "picture" + (s_made.Count + 1) + ".png");
                Directory.CreateDirectory(Path.GetDirectoryName(file));
                File.WriteAllBytes(file, t.EncodeToPNG());
            }
            return file;
        }

        static string Rect(float x, float y, float wd, float ht)
        {
            return string.Format(CultureInfo.InvariantCulture, "({0:0},{1:0} {2:0}x{3:0})", x, y, wd, ht);
        }

        /// <summary>The name of the GUI's active screen ("-" while the GUI is not up).</summary>
        public static string ActiveScreen()
        {
            GUIEngine.GUIScreen screen = FrontEnd.GUI.Manager == null ? null : FrontEnd.GUI.Manager.ScreenManager.ActiveScreen;
            return screen == null ? "-" : "\"" + screen.Name + "\"";
        }
    }
}
