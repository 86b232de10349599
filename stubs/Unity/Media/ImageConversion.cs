// Stand-in for the Unity engine: ImageConversion (EncodeToPNG and LoadImage with a small real PNG writer and reader).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
    public static class ImageConversion
    {
        private static readonly uint[] crcTable = BuildCrcTable();

        private static uint[] BuildCrcTable()
        {
            uint[] table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                uint c = n;
                for (int k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }
                table[n] = c;
            }
            return table;
        }

        private static uint Crc(byte[] type, byte[] data)
        {
            uint c = 0xFFFFFFFFu;
            foreach (byte b in type)
            {
                c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            foreach (byte b in data)
            {
                c = crcTable[(c ^ b) & 0xFF] ^ (c >> 8);
            }
            return c ^ 0xFFFFFFFFu;
        }

        private static void WriteBigEndian(Stream s, uint v)
        {
            s.WriteByte((byte)(v >> 24));
            s.WriteByte((byte)(v >> 16));
            s.WriteByte((byte)(v >> 8));
            s.WriteByte((byte)v);
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] typeBytes = Encoding.ASCII.GetBytes(type);
            WriteBigEndian(s, (uint)data.Length);
            s.Write(typeBytes, 0, 4);
            s.Write(data, 0, data.Length);
            WriteBigEndian(s, Crc(typeBytes, data));
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.format != TextureFormat.RGB24 && tex.format != TextureFormat.RGB565;
            int channels = alpha ? 4 : 3;
            int w = tex.width;
            int h = tex.height;
            MemoryStream raw = new MemoryStream();
            using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Optimal, true))
            {
                byte[] row = new byte[1 + w * channels];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        Color32 c = tex.pixels[y * w + x];
                        int o = 1 + x * channels;
                        row[o] = c.r;
                        row[o + 1] = c.g;
                        row[o + 2] = c.b;
                        if (alpha)
                        {
                            row[o + 3] = c.a;
                        }
                    }
                    z.Write(row, 0, row.Length);
                }
            }
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            MemoryStream header = new MemoryStream();
            WriteBigEndian(header, (uint)w);
            WriteBigEndian(header, (uint)h);
            header.Write(new byte[] { 8, (byte)(alpha ? 6 : 2), 0, 0, 0 }, 0, 5);
            WriteChunk(png, "IHDR", header.ToArray());
            WriteChunk(png, "IDAT", raw.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            Color32[] pixels;
            int w;
            int h;
            try
            {
                // Only PNG is decoded here, so JPG data makes this return false, whereas Unity
                // loads both PNG and JPG.
                if (!DecodePng(data, out w, out h, out pixels))
                {
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
            tex.SetImage(w, h, pixels);
            // Only the flag is set here, whereas Unity also frees the texture's CPU-side copy when
            // markNonReadable is true.
            tex.isReadable = !markNonReadable;
            return true;
        }

        private static uint ReadBigEndian(byte[] d, int o)
        {
            return (uint)(d[o] << 24 | d[o + 1] << 16 | d[o + 2] << 8 | d[o + 3]);
        }

        private static bool DecodePng(byte[] d, out int w, out int h, out Color32[] pixels)
        {
            w = h = 0;
            pixels = null;
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (d == null || d.Length < 8 || !d.AsSpan(0, 8).SequenceEqual(signature))
            {
                return false;
            }
            int depth = 0, colorType = 0, interlace = 0;
            byte[] palette = new byte[0];
            byte[] trns = new byte[0];
            MemoryStream idat = new MemoryStream();
            for (int pos = 8; pos + 8 <= d.Length;)
            {
                int len = (int)ReadBigEndian(d, pos);
                string type = Encoding.ASCII.GetString(d, pos + 4, 4);
                int start = pos + 8;
                if (type == "IHDR")
                {
                    w = (int)ReadBigEndian(d, start);
                    h = (int)ReadBigEndian(d, start + 4);
                    depth = d[start + 8];
                    colorType = d[start + 9];
                    interlace = d[start + 12];
                }
                else if (type == "PLTE")
                {
                    palette = d.AsSpan(start, len).ToArray();
                }
                else if (type == "tRNS")
                {
                    trns = d.AsSpan(start, len).ToArray();
                }
                else if (type == "IDAT")
                {
                    idat.Write(d, start, len);
                }
                else if (type == "IEND")
                {
                    break;
                }
                pos = start + len + 4;
            }
            // Interlaced images are refused here, whereas Unity decodes them.
            if (w <= 0 || h <= 0 || interlace != 0)
            {
                return false;
            }
            int samplesPerPixel = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (samplesPerPixel == 0)
            {
                return false;
            }
            int bitsPerPixel = samplesPerPixel * depth;
            int stride = (w * bitsPerPixel + 7) / 8;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            byte[] raw = new byte[h * (stride + 1)];
            idat.Position = 0;
            using (ZLibStream z = new ZLibStream(idat, CompressionMode.Decompress))
            {
                z.ReadExactly(raw, 0, raw.Length);
            }
            byte[] prev = new byte[stride];
            byte[] cur = new byte[stride];
            pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int filter = raw[y * (stride + 1)];
                Array.Copy(raw, y * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= bpp ? cur[i - bpp] : 0;
                    int b = prev[i];
                    int c = i >= bpp ? prev[i - bpp] : 0;
                    int add = filter switch
                    {
                        1 => a,
                        2 => b,
                        3 => (a + b) / 2,
                        4 => Paeth(a, b, c),
                        _ => 0
                    };
                    cur[i] = (byte)(cur[i] + add);
                }
                int row = (h - 1 - y) * w;
                for (int x = 0; x < w; x++)
                {
                    pixels[row + x] = Pixel(cur, x, depth, colorType, samplesPerPixel, palette, trns);
                }
                (prev, cur) = (cur, prev);
            }
            return true;
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static int Sample(byte[] row, int index, int depth)
        {
            if (depth == 8)
            {
                return row[index];
            }
            if (depth == 16)
            {
                return (row[index * 2] << 8 | row[index * 2 + 1]) >> 8;
            }
            int bit = index * depth;
            int value = (row[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
            return value;
        }

        private static Color32 Pixel(byte[] row, int x, int depth, int colorType, int spp, byte[] palette, byte[] trns)
        {
            int i = x * spp;
            switch (colorType)
            {
                case 3:
                {
                    int p = Sample(row, x, depth);
                    byte alpha = p < trns.Length ? trns[p] : (byte)255;
                    return 3 * p + 2 < palette.Length
                        ? new Color32(palette[3 * p], palette[3 * p + 1], palette[3 * p + 2], alpha)
                        : new Color32(0, 0, 0, alpha);
                }
                case 0:
                {
                    int g = Sample(row, x, depth);
                    if (depth < 8)
                    {
                        g = g * 255 / ((1 << depth) - 1);
                    }
                    return new Color32((byte)g, (byte)g, (byte)g, 255);
                }
                case 4:
                {
                    byte g = (byte)Sample(row, i, depth);
                    return new Color32(g, g, g, (byte)Sample(row, i + 1, depth));
                }
                case 2:
                    return new Color32((byte)Sample(row, i, depth), (byte)Sample(row, i + 1, depth), (byte)Sample(row, i + 2, depth), 255);
                default:
                    return new Color32((byte)Sample(row, i, depth), (byte)Sample(row, i + 1, depth), (byte)Sample(row, i + 2, depth),
                        (byte)Sample(row, i + 3, depth));
            }
        }
    }
}
