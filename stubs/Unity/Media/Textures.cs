// Stand-in for the Unity engine: textures held in memory (Texture, Texture2D, RenderTexture), Sprite, NativeArray and PNG image conversion.
using System;
using System.Runtime.InteropServices;

namespace Unity.Collections
{
    /// <summary>
    /// Keeps each texture as a Color32 array, whatever its format, and RenderTexture.active is what
    /// ReadPixels copies from. NativeArray here wraps the given array without copying and needs no
    /// allocator, and Dispose does nothing, unlike Unity's native memory.
    /// </summary>
    public struct NativeArray<T> : IDisposable where T : struct
    {
        private readonly T[] items;

        public NativeArray(T[] array)
        {
            items = array;
        }

        public int Length
        {
            get { return items.Length; }
        }

        public bool IsCreated
        {
            get { return items != null; }
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        public T[] ToArray()
        {
            return (T[])items.Clone();
        }

        public void CopyFrom(T[] array)
        {
            Array.Copy(array, items, items.Length);
        }

        public void Dispose()
        {
        }
    }
}

namespace UnityEngine
{
    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        RGBA4444 = 13,
        BGRA32 = 14,
        RFloat = 18,
        RGBAFloat = 20,
        R8 = 63
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp,
        Mirror,
        MirrorOnce
    }

    public enum FilterMode
    {
        Point,
        Bilinear,
        Trilinear
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7
    }

    public class Texture : Object
    {
        internal Color32[] pixels = new Color32[0];
        private int widthField;
        private int heightField;

        public virtual int width
        {
            get { return widthField; }
            set { widthField = value; }
        }

        public virtual int height
        {
            get { return heightField; }
            set { heightField = value; }
        }

        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }

        internal void Allocate(int w, int h)
        {
            widthField = w;
            heightField = h;
            pixels = new Color32[Math.Max(0, w) * Math.Max(0, h)];
        }
    }

    public sealed class Texture2D : Texture
    {
        private static Texture2D white;
        private static Texture2D black;
        private static Texture2D red;
        private static Texture2D gray;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            mipmapCount = mipChain ? 1 + (int)Math.Log2(Math.Max(1, Math.Max(width, height))) : 1;
            Allocate(width, height);
            Fill(new Color32(205, 205, 205, 205));
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; }
        public bool isReadable { get; internal set; } = true;

        public static Texture2D whiteTexture
        {
            get { return white ?? (white = Solid(new Color32(255, 255, 255, 255))); }
        }

        public static Texture2D blackTexture
        {
            get { return black ?? (black = Solid(new Color32(0, 0, 0, 255))); }
        }

        public static Texture2D redTexture
        {
            get { return red ?? (red = Solid(new Color32(255, 0, 0, 255))); }
        }

        public static Texture2D grayTexture
        {
            get { return gray ?? (gray = Solid(new Color32(128, 128, 128, 255))); }
        }

        private static Texture2D Solid(Color32 color)
        {
            Texture2D t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
            t.Fill(color);
            return t;
        }

        private void Fill(Color32 color)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = color;
            }
        }

        private int Index(int x, int y)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % width) + width) % width;
                y = ((y % height) + height) % height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, width - 1);
                y = Mathf.Clamp(y, 0, height - 1);
            }
            return y * width + x;
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Index(x, y)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, width, height);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = pixels[(y + j) * width + x + i];
                }
            }
            return result;
        }

        public void SetPixels(Color[] colors)
        {
            SetPixels(0, 0, width, height, colors);
        }

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    pixels[(y + j) * width + x + i] = colors[j * blockWidth + i];
                }
            }
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])pixels.Clone();
        }

        public void SetPixels32(Color32[] colors)
        {
            Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        }

        public void Apply()
        {
        }

        /// <summary>
        /// Only the flag changes and pixel access still works afterwards, whereas Unity throws when
        /// a texture that is not readable is read.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false)
        {
            if (makeNoLongerReadable)
            {
                isReadable = false;
            }
        }

        public bool Reinitialize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

        /// <summary>
        /// hasMipMap is ignored, mipmapCount keeps its old value and every pixel is reset to zero.
        /// </summary>
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            this.format = format;
            return Reinitialize(width, height);
        }

        public bool Resize(int width, int height)
        {
            return Reinitialize(width, height);
        }

        /// <summary>
        /// Always four bytes per pixel in RGBA order, whatever format says, unlike Unity, which
        /// gives the texture's own layout. The generic overload below shares the pixels only for
        /// Color32 and copies for any other type.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            return MemoryMarshal.AsBytes(pixels.AsSpan()).ToArray();
        }

        public Unity.Collections.NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            if (typeof(T) == typeof(Color32))
            {
                return new Unity.Collections.NativeArray<T>((T[])(object)pixels);
            }
            return new Unity.Collections.NativeArray<T>(MemoryMarshal.Cast<Color32, T>(pixels.AsSpan()).ToArray());
        }

        /// <summary>
        /// Reads four bytes per pixel regardless of format. Data that is too short fills only the
        /// leading pixels instead of being rejected as Unity does.
        /// </summary>
        public void LoadRawTextureData(byte[] data)
        {
            MemoryMarshal.Cast<byte, Color32>(data.AsSpan()).Slice(0, Math.Min(pixels.Length, data.Length / 4)).CopyTo(pixels);
        }

        /// <summary>
        /// Copies at once, and with no active RenderTexture the pixels become opaque black, whereas
        /// Unity reads from the screen.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture from = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
            {
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i;
                    int sy = (int)source.y + j;
                    Color32 c = new Color32(0, 0, 0, 255);
                    if (from != null && sx >= 0 && sy >= 0 && sx < from.width && sy < from.height)
                    {
                        c = from.pixels[sy * from.width + sx];
                    }
                    SetPixel(destX + i, destY + j, c);
                }
            }
        }

        internal void SetImage(int w, int h, Color32[] data)
        {
            format = TextureFormat.RGBA32;
            Allocate(w, h);
            Array.Copy(data, pixels, pixels.Length);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth;
            this.format = format;
            Allocate(width, height);
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public bool Create()
        {
            return true;
        }

        public bool IsCreated()
        {
            return true;
        }

        public void Release()
        {
        }
    }

    public enum SpriteMeshType
    {
        FullRect,
        Tight
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect
        {
            get { return rect; }
        }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public Vector4 border { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType)
        {
            return Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        }

        /// <summary>
        /// extrude and meshType are accepted but ignored here.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude,
            SpriteMeshType meshType, Vector4 border)
        {
            if (texture == null)
            {
                return null;
            }
            return new Sprite
            {
                name = texture.name,
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                border = border
            };
        }
    }
}
