// Part of the Unity stand-in (Unity itself is not part of this project): Texture2D's PNG files,
// read and written with BigGustave. Texture rows run bottom-up, a PNG's top-down.
using System.IO;
using BigGustave;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Png
    {
        public static byte[] Encode(int width, int height, Color[] pixels)
        {
            PngBuilder builder = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    builder.SetPixel(new Pixel(c.r, c.g, c.b, c.a, false), x, height - 1 - y);
                }
            }
            using (MemoryStream png = new MemoryStream())
            {
                builder.Save(png);
                return png.ToArray();
            }
        }

        /// <summary>A JPEG image's size (0 for another kind of file): its first start-of-frame marker holds it.</summary>
        public static void ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xC3) { h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8]; return; }
                i += 2 + len;
            }
        }

        /// <summary>The PNG image as a texture; null for another kind of file.</summary>
        public static Texture2D Decode(byte[] d)
        {
            // Only PNG is decoded here; Unity's Texture2D.LoadImage also reads JPEG.
            if (d.Length < 8 || d[0] != 137 || d[1] != 80) return null;
            BigGustave.Png png = BigGustave.Png.Open(d);
            Color[] pixels = new Color[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
            {
                for (int x = 0; x < png.Width; x++)
                {
                    Pixel p = png.GetPixel(x, y);
                    pixels[(png.Height - 1 - y) * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            }
            Texture2D tex = new Texture2D(png.Width, png.Height);
            tex.SetPixels(pixels);
            return tex;
        }
    }
}
