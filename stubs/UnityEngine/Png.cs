// Part of the Unity stand-in (Unity itself is not part of this project): a small PNG codec
// for Texture2D (8-bit greyscale, RGB, palette and RGBA images). Texture rows run bottom-up.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine;

namespace UnityStandIn
{
    internal static class Png
    {
        static readonly byte[] s_signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static byte[] Encode(int width, int height, Color[] pixels)
        {
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[y * width + x];
                    raw.WriteByte(c.r); raw.WriteByte(c.g); raw.WriteByte(c.b); raw.WriteByte(c.a);
                }
            }
            MemoryStream z = new MemoryStream();
            using (ZLibStream zs = new ZLibStream(z, CompressionLevel.Optimal, true)) raw.WriteTo(zs);

            MemoryStream png = new MemoryStream();
            png.Write(s_signature, 0, 8);
            byte[] ihdr = new byte[13];
            PutInt(ihdr, 0, width); PutInt(ihdr, 4, height);
            ihdr[8] = 8; ihdr[9] = 6;
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", z.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static void ReadSize(byte[] d, out int w, out int h)
        {
            w = h = 0;
            if (d.Length >= 24 && d[0] == 137 && d[1] == 80) { w = GetInt(d, 16); h = GetInt(d, 20); return; }
            // JPEG: the first start-of-frame marker holds the size
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                byte m = d[i + 1];
                int len = (d[i + 2] << 8) | d[i + 3];
                if (m >= 0xC0 && m <= 0xC3) { h = (d[i + 5] << 8) | d[i + 6]; w = (d[i + 7] << 8) | d[i + 8]; return; }
                i += 2 + len;
            }
        }

        public static Texture2D Decode(byte[] d)
        {
            if (d.Length < 33 || d[0] != 137 || d[1] != 80) return null;
            int w = 0, h = 0, depth = 0, type = 0, interlace = 0;
            byte[] palette = null, trns = null;
            MemoryStream idat = new MemoryStream();
            for (int i = 8; i + 8 <= d.Length;)
            {
                int len = GetInt(d, i);
                string tag = Encoding.ASCII.GetString(d, i + 4, 4);
                int at = i + 8;
                if (tag == "IHDR") { w = GetInt(d, at); h = GetInt(d, at + 4); depth = d[at + 8]; type = d[at + 9]; interlace = d[at + 12]; }
                else if (tag == "PLTE") { palette = new byte[len]; Array.Copy(d, at, palette, 0, len); }
                else if (tag == "tRNS") { trns = new byte[len]; Array.Copy(d, at, trns, 0, len); }
                else if (tag == "IDAT") idat.Write(d, at, len);
                else if (tag == "IEND") break;
                i = at + len + 4;
            }
            if (depth != 8 || interlace != 0) return null;
            int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : 4;
            int stride = w * channels;
            byte[] raw;
            idat.Position = 0;
            using (ZLibStream zs = new ZLibStream(idat, CompressionMode.Decompress))
            using (MemoryStream o = new MemoryStream()) { zs.CopyTo(o); raw = o.ToArray(); }
            if (raw.Length < h * (stride + 1)) return null;

            byte[] prev = new byte[stride], cur = new byte[stride];
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                int f = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int x = 0; x < stride; x++)
                {
                    int a = x >= channels ? cur[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
                    int add = f == 1 ? a : f == 2 ? b : f == 3 ? (a + b) / 2 : f == 4 ? Paeth(a, b, c) : 0;
                    cur[x] = (byte)(cur[x] + add);
                }
                for (int x = 0; x < w; x++)
                {
                    int p = x * channels;
                    byte r, g, bl, al = 255;
                    if (type == 3)
                    {
                        int idx = cur[p];
                        r = palette[idx * 3]; g = palette[idx * 3 + 1]; bl = palette[idx * 3 + 2];
                        if (trns != null && idx < trns.Length) al = trns[idx];
                    }
                    else if (channels <= 2) { r = g = bl = cur[p]; if (channels == 2) al = cur[p + 1]; }
                    else { r = cur[p]; g = cur[p + 1]; bl = cur[p + 2]; if (channels == 4) al = cur[p + 3]; }
                    pixels[(h - 1 - y) * w + x] = new Color32(r, g, bl, al);
                }
                byte[] t = prev; prev = cur; cur = t;
            }
            Texture2D tex = new Texture2D(w, h);
            tex.SetPixels(pixels);
            return tex;
        }

        static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        static void Chunk(Stream s, string tag, byte[] data)
        {
            byte[] head = new byte[8];
            PutInt(head, 0, data.Length);
            Encoding.ASCII.GetBytes(tag, 0, 4, head, 4);
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = Crc(head, 4, 4, 0xFFFFFFFFu);
            crc = Crc(data, 0, data.Length, crc) ^ 0xFFFFFFFFu;
            byte[] c = new byte[4];
            PutInt(c, 0, (int)crc);
            s.Write(c, 0, 4);
        }

        static uint Crc(byte[] d, int at, int len, uint crc)
        {
            for (int i = at; i < at + len; i++)
            {
                crc ^= d[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
            }
            return crc;
        }

        static void PutInt(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }
        static int GetInt(byte[] b, int at) { return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3]; }
    }
}
