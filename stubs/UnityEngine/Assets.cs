// Stand-in for Unity's assets and Resources (Unity itself is not part of this project).
// Resources.Load reads the files under the Resources folder: text as TextAsset, images as
// Texture2D with their real size and pixels, fonts, sounds and materials as inert assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
    /// <summary>
    /// Load keys its cache on the path plus the type name and reuses a cached asset while it is
    /// still alive. LoadFile scans the matching folder under Player.ResourcesRoot in ordinal order
    /// for a file whose name without extension equals the stem, ignoring case, or whose whole name
    /// equals it when the extension is unknown. The first file that Make turns into an asset of the
    /// requested type is returned, named after the stem.
    /// </summary>
    public static class Resources
    {
        internal static readonly Dictionary<string, Object> s_cache = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        static readonly string[] s_text = { ".txt", ".xml", ".bytes", ".json", ".csv", "" };
        static readonly string[] s_image = { ".png", ".jpg", ".jpeg" };
        static readonly string[] s_font = { ".fontsettings", ".ttf" };
        static readonly string[] s_sound = { ".wav", ".ogg", ".mp3" };

        public static Object Load(string path) { return Load(path, typeof(Object)); }
        public static Object Load(string path, Type type)
        {
            string key = path + "|" + type.Name;
            Object o;
            if (s_cache.TryGetValue(key, out o) && o) return o;
            o = LoadFile(path.Replace('\\', '/'), type);
            if (o != null) s_cache[key] = o;
            return o;
        }

        static Object LoadFile(string path, Type type)
        {
            string dir = Path.Combine(Player.ResourcesRoot, Path.GetDirectoryName(path) ?? "");
            string stem = Path.GetFileName(path);
            if (!Directory.Exists(dir)) return null;
            foreach (string file in Directory.GetFiles(dir).OrderBy(f => f, StringComparer.Ordinal))
            {
                string name = Path.GetFileName(file);
                string ext = Path.GetExtension(name).ToLowerInvariant();
                bool match = string.Equals(Path.GetFileNameWithoutExtension(name), stem, StringComparison.OrdinalIgnoreCase)
                          || (ext.Length > 0 && !s_text.Contains(ext) && !s_image.Contains(ext) && !s_font.Contains(ext) && !s_sound.Contains(ext) && ext != ".mat"
                              && string.Equals(name, stem, StringComparison.OrdinalIgnoreCase));
                if (!match) continue;
                if (string.Equals(name, stem, StringComparison.OrdinalIgnoreCase)) ext = "";
                Object asset = Make(file, ext, type);
                if (asset != null && type.IsInstanceOfType(asset))
                {
                    asset.name = stem;
                    return asset;
                }
            }
            return null;
        }

        static Object Make(string file, string ext, Type type)
        {
            if (s_image.Contains(ext)) return Texture2D.FromFile(file);
            if (s_font.Contains(ext)) return Font.FromFile(file);
            if (s_sound.Contains(ext)) return AudioClip.FromFile(file);
            if (ext == ".mat") return new Material((Shader)null);
            if (s_text.Contains(ext)) return new TextAsset(File.ReadAllBytes(file));
            return null;
        }

        /// <summary>
        /// This does nothing in this stub, unlike Unity, which frees assets nothing references any
        /// more.
        /// </summary>
        public static void UnloadUnusedAssets() { }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_bytes;
        public TextAsset(byte[] bytes) { m_bytes = bytes; }
        public byte[] bytes { get { return (byte[])m_bytes.Clone(); } }
        public string text { get { return new UTF8Encoding(false).GetString(m_bytes).TrimStart('\uFEFF'); } }
        public override string ToString() { return text; }
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7 }

    public class Texture2D : Texture
    {
        Color[] m_pixels;
        public TextureFormat format { get; private set; }

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
        /// <summary>
        /// The mipmap argument is ignored in this stub, unlike Unity, where it decides whether the
        /// texture gets a mip chain.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.width = width; this.height = height; this.format = format;
            m_pixels = new Color[width * height];
        }

        internal static Texture2D FromFile(string file)
        {
            byte[] data = File.ReadAllBytes(file);
            Texture2D t = Png.Decode(data);
            if (t == null)
            {
                int w, h;
                Png.ReadSize(data, out w, out h);
                t = new Texture2D(Math.Max(w, 1), Math.Max(h, 1));
            }
            return t;
        }

        public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
        public Color GetPixel(int x, int y)
        {
            // Coordinates are always clamped in this stub, unlike Unity, which clamps or repeats
            // them according to the texture's wrap mode.
            x = Mathf.Clamp(x, 0, width - 1); y = Mathf.Clamp(y, 0, height - 1);
            return m_pixels[y * width + x];
        }
        public void SetPixel(int x, int y, Color c)
        {
            if (x >= 0 && y >= 0 && x < width && y < height) m_pixels[y * width + x] = c;
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("SetPixels: wrong number of pixels");
            Array.Copy(colors, m_pixels, colors.Length);
        }
        public void SetPixels32(Color32[] colors)
        {
            if (colors.Length != m_pixels.Length) throw new ArgumentException("SetPixels32: wrong number of pixels");
            for (int i = 0; i < colors.Length; i++) m_pixels[i] = colors[i];
        }
        public Color32[] GetPixels32() { return m_pixels.Select(c => (Color32)c).ToArray(); }
        /// <summary>
        /// Apply does nothing in this stub, unlike Unity, which uploads the changed pixels to the
        /// graphics card.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public bool Resize(int w, int h)
        {
            width = w; height = h; m_pixels = new Color[w * h];
            return true;
        }

        /// <summary>Reads from the active render target; nothing renders here, so the pixels are blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.black);
        }

        public byte[] EncodeToPNG() { return Png.Encode(width, height, m_pixels); }
        public bool LoadImage(byte[] data)
        {
            Texture2D t = Png.Decode(data);
            if (t == null) return false;
            width = t.width; height = t.height; m_pixels = t.m_pixels;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        bool m_created;
        public int depth { get; set; }
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; this.depth = depth; }
        public static RenderTexture active { get; set; }
        public bool IsCreated() { return m_created; }
        /// <summary>
        /// This only sets a flag in this stub, unlike Unity, which allocates the texture on the
        /// graphics card.
        /// </summary>
        public bool Create() { m_created = true; return true; }
        public void Release() { m_created = false; }
    }

    public class Font : Object
    {
        /// <summary>Glyph height in pixels.</summary>
        public int size { get; private set; } = 24;
        readonly List<KeyValuePair<int, int>> m_ranges = new List<KeyValuePair<int, int>>();
        public Material material { get; set; } = new Material((Shader)null);

        public Font() { m_ranges.Add(new KeyValuePair<int, int>(0x20, 0xFF)); }

        /// <summary>A placeholder font file: "size N" and "chars FROM-TO" lines (hex code points).</summary>
        internal static Font FromFile(string file)
        {
            Font f = new Font();
            if (Path.GetExtension(file).ToLowerInvariant() != ".fontsettings") return f;
            bool ranges = false;
            foreach (string line in File.ReadAllLines(file))
            {
                string[] w = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (w.Length < 2) continue;
                if (w[0] == "size") f.size = int.Parse(w[1]);
                if (w[0] == "chars")
                {
                    if (!ranges) { f.m_ranges.Clear(); ranges = true; }
                    string[] r = w[1].Split('-');
                    f.m_ranges.Add(new KeyValuePair<int, int>(Convert.ToInt32(r[0], 16), Convert.ToInt32(r[r.Length - 1], 16)));
                }
            }
            return f;
        }

        public bool HasCharacter(char c)
        {
            foreach (var r in m_ranges) if (c >= r.Key && c <= r.Value) return true;
            return false;
        }

        /// <summary>Advance of one character: CJK glyphs are square, others half as wide.</summary>
        internal float Advance(char c) { return c >= 0x2E80 ? size : size * 0.5f; }
    }

    public class AudioClip : Object
    {
        public float length { get; private set; } = 1f;
        public int frequency { get; private set; } = 22050;

        /// <summary>
        /// Only WAV files get a real length, computed as the data chunk size divided by the byte
        /// rate; for example, 88200 bytes at a byte rate of 44100 gives 2 seconds. Every other
        /// format keeps the 1-second default, unlike Unity, which reports each clip's true length.
        /// </summary>
        internal static AudioClip FromFile(string file)
        {
            AudioClip c = new AudioClip();
            byte[] d = File.ReadAllBytes(file);
            // RIFF/WAVE: byte rate at 28, data size after the "data" tag
            if (d.Length >= 44 && Encoding.ASCII.GetString(d, 0, 4) == "RIFF")
            {
                int rate = BitConverter.ToInt32(d, 28);
                c.frequency = BitConverter.ToInt32(d, 24);
                for (int i = 12; i + 8 <= d.Length; i += 8 + BitConverter.ToInt32(d, i + 4))
                    if (Encoding.ASCII.GetString(d, i, 4) == "data")
                    {
                        c.length = rate > 0 ? BitConverter.ToInt32(d, i + 4) / (float)rate : 0f;
                        break;
                    }
            }
            return c;
        }
    }

    public class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
        public static Shader Find(string name)
        {
            Shader s;
            if (!s_shaders.TryGetValue(name, out s)) s_shaders[name] = s = new Shader { name = name };
            return s;
        }
        /// <summary>
        /// These global setters store nothing in this stub, unlike Unity, which sets the property
        /// for all shaders.
        /// </summary>
        public static void SetGlobalVector(string name, Vector4 v) { }
        public static void SetGlobalFloat(string name, float v) { }
        public static void SetGlobalColor(string name, Color c) { }
        public static void SetGlobalTexture(string name, Texture t) { }
    }

    public class Material : Object
    {
        readonly Dictionary<string, object> m_props = new Dictionary<string, object>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = 2000;

        public Material(Shader shader) { this.shader = shader; }
        public Material(Material source)
        {
            shader = source.shader; renderQueue = source.renderQueue;
            CopyPropertiesFromMaterial(source);
        }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
        public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
        public void SetTexture(string n, Texture t) { m_props[n] = t; }
        public Texture GetTexture(string n) { return Get<Texture>(n, null); }
        public void SetFloat(string n, float f) { m_props[n] = f; }
        public float GetFloat(string n) { return Get(n, 0f); }
        public void SetColor(string n, Color c) { m_props[n] = c; }
        public Color GetColor(string n) { return Get(n, Color.white); }
        public void SetVector(string n, Vector4 v) { m_props[n] = v; }
        public Vector4 GetVector(string n) { return Get(n, Vector4.zero); }
        public void SetMatrix(string n, Matrix4x4 m) { m_props[n] = m; }
        public Matrix4x4 GetMatrix(string n) { return Get(n, Matrix4x4.identity); }
        public bool HasProperty(string n) { return m_props.ContainsKey(n); }
        // a property of that type, or the value an unset one has
        T Get<T>(string n, T unset) { object o; return m_props.TryGetValue(n, out o) && o is T ? (T)o : unset; }
        public void CopyPropertiesFromMaterial(Material m) { foreach (var kv in m.m_props) m_props[kv.Key] = kv.Value; }
    }

    public sealed class MaterialPropertyBlock
    {
        /// <summary>
        /// Every method here discards its value in this stub, unlike Unity, which stores it for the
        /// renderer.
        /// </summary>
        public void Clear() { }
        public void AddMatrix(string name, Matrix4x4 m) { }
        public void AddVector(string name, Vector4 v) { }
        public void AddColor(string name, Color c) { }
        public void AddFloat(string name, float f) { }
        public void AddTexture(string name, Texture t) { }
    }
}
