// Stand-in for Unity's Texture, Texture2D, Cubemap, RenderTexture, Sprite, ImageConversion and ScreenCapture: real pixels in memory (decoded and encoded with StbImageSharp / StbImageWriteSharp); render targets hold blank pixels of the right size.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
    /// <summary>
    /// Pixels live as a bottom-up Color32 array on Texture. Texture2D reads and writes that array
    /// directly, while RenderTexture creates it lazily at its current size. ImageConversion flips
    /// rows between that array and the top-down byte order the stb codecs use. ReadPixels and
    /// ScreenCapture fill textures from the active render target or from one solid screen colour.
    /// </summary>
    public enum TextureFormat
    {
        Alpha8 = 1,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        DXT1 = 10,
        DXT5 = 12,
        BGRA32 = 14,
        RGBAFloat = 20,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Depth = 1,
        ARGBHalf = 2,
        Default = 7,
        DefaultHDR = 9,
    }

    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
        Mirror = 2,
        MirrorOnce = 3,
    }

    public class Texture : Object
    {
        internal int m_Width;
        internal int m_Height;
        // Row 0 is the bottom row, as in Unity.
        internal Color32[] m_Pixels;

        public virtual int width
        {
            get => m_Width;
            set => throw new NotSupportedException("Texture width can't be set on this texture type.");
        }

        public virtual int height
        {
            get => m_Height;
            set => throw new NotSupportedException("Texture height can't be set on this texture type.");
        }

        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public int anisoLevel { get; set; } = 1;
        /// <summary>
        /// This stub always returns true. In Unity, a texture imported without read access, or one
        /// applied with makeNoLongerReadable, reports false.
        /// </summary>
        public virtual bool isReadable => true;

        internal override Object CoreClone()
        {
            var copy = (Texture)base.CoreClone();
            copy.m_Pixels = (Color32[])m_Pixels?.Clone();
            return copy;
        }

        internal static Color32[] Blank(int width, int height, Color32 fill)
        {
            var pixels = new Color32[Math.Max(0, width) * Math.Max(0, height)];
            Array.Fill(pixels, fill);
            return pixels;
        }

        // Bilinear sample at normalized (u, v), clamped to the edges.
        internal Color32 Sample(float u, float v)
        {
            if (m_Pixels == null || m_Width == 0 || m_Height == 0)
            {
                return new Color32(0, 0, 0, 0);
            }
            float x = u * m_Width - 0.5f;
            float y = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(x), y0 = Mathf.FloorToInt(y);
            float fx = x - x0, fy = y - y0;
            Color c00 = At(x0, y0), c10 = At(x0 + 1, y0), c01 = At(x0, y0 + 1), c11 = At(x0 + 1, y0 + 1);
            return Color.Lerp(Color.Lerp(c00, c10, fx), Color.Lerp(c01, c11, fx), fy);
        }

        private Color32 At(int x, int y)
        {
            x = Mathf.Clamp(x, 0, m_Width - 1);
            y = Mathf.Clamp(y, 0, m_Height - 1);
            return m_Pixels[y * m_Width + x];
        }
    }

    public class Texture2D : Texture
    {
        // A new texture's pixels are uninitialised in Unity; in practice they read as this grey.
        private static readonly Color32 s_Uninitialised = new Color32(205, 205, 205, 205);
        private static Texture2D s_White;
        private static Texture2D s_Black;

        private TextureFormat m_Format;
        private bool m_MipChain;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat = TextureFormat.RGBA32, bool mipChain = true, bool linear = false)
        {
            if (width < 0 || height < 0)
            {
                throw new ArgumentException("Texture dimensions can't be negative.");
            }
            m_Width = width;
            m_Height = height;
            m_Format = textureFormat;
            m_MipChain = mipChain;
            m_Pixels = Blank(width, height, s_Uninitialised);
            name = "";
        }

        public TextureFormat format => m_Format;

        public static Texture2D whiteTexture => s_White != null ? s_White : (s_White = Solid(Color.white, "UnityWhite"));
        public static Texture2D blackTexture => s_Black != null ? s_Black : (s_Black = Solid(Color.black, "UnityBlack"));

        private static Texture2D Solid(Color c, string textureName)
        {
            var tex = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = textureName };
            tex.m_Pixels = Blank(4, 4, c);
            return tex;
        }

        internal bool HasAlpha => m_Format != TextureFormat.RGB24 && m_Format != TextureFormat.DXT1;

        public Color GetPixel(int x, int y)
        {
            if (m_Width == 0 || m_Height == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return m_Pixels[y * m_Width + x];
        }

        /// <summary>
        /// This stub always clamps at the edges through Sample and never looks at wrapMode. Unity's
        /// GetPixelBilinear repeats or clamps according to wrapMode.
        /// </summary>
        public Color GetPixelBilinear(float u, float v) => Sample(u, v);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);

        /// <summary>
        /// This stub ignores miplevel and always returns the full-size pixels. Unity returns the
        /// pixels of the requested, smaller mip level.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = m_Pixels[(y + j) * m_Width + x + i];
                }
            }
            return result;
        }

        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();

        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = Store(color);
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors == null || colors.Length < blockWidth * blockHeight)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    m_Pixels[(y + j) * m_Width + x + i] = Store(colors[j * blockWidth + i]);
                }
            }
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < m_Pixels.Length)
            {
                throw new ArgumentException("Array size must be at least width*height");
            }
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = Store(colors[i]);
            }
        }

        /// <summary>
        /// The body is empty in this stub. Writes already sit in m_Pixels, so there is nothing to
        /// upload, and makeNoLongerReadable has no effect. In Unity, makeNoLongerReadable frees the
        /// CPU copy and isReadable turns false.
        /// </summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>
        /// This stub only changes the reported format and ignores highQuality, so the pixels stay
        /// uncompressed. Unity actually compresses the pixel data.
        /// </summary>
        public void Compress(bool highQuality)
        {
            m_Format = HasAlpha ? TextureFormat.DXT5 : TextureFormat.DXT1;
        }

        public bool Reinitialize(int width, int height) => Reinitialize(width, height, m_Format, m_MipChain);

        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_MipChain = hasMipMap;
            m_Pixels = Blank(width, height, s_Uninitialised);
            return true;
        }

        public bool Resize(int width, int height) => Reinitialize(width, height);

        // Copies from RenderTexture.active (the blank screen when none is active, see ScreenCapture).
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            RenderTexture rt = RenderTexture.active;
            int srcW = rt != null ? rt.width : Screen.width;
            int srcH = rt != null ? rt.height : Screen.height;
            Color32[] src = rt != null ? rt.Pixels : null;
            Color32 screen = ScreenCapture.BlankScreenColor();
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    int px = sx + i, py = sy + j, dx = destX + i, dy = destY + j;
                    if (px < 0 || py < 0 || px >= srcW || py >= srcH || dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height)
                    {
                        continue;
                    }
                    m_Pixels[dy * m_Width + dx] = Store(src != null ? src[py * srcW + px] : screen);
                }
            }
        }

        internal void SetDecoded(int width, int height, Color32[] pixels, TextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            m_Format = format;
            m_Pixels = pixels;
            if (!HasAlpha)
            {
                for (int i = 0; i < m_Pixels.Length; i++)
                {
                    m_Pixels[i].a = 255;
                }
            }
        }

        private Color32 Store(Color32 c)
        {
            if (!HasAlpha)
            {
                c.a = 255;
            }
            return c;
        }

        private void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
            {
                throw new ArgumentException($"Texture2D block ({x},{y},{w},{h}) is outside the {m_Width}x{m_Height} texture.");
            }
        }
    }

    public sealed class Cubemap : Texture
    {
        /// <summary>
        /// This stub ignores textureFormat and mipChain and never allocates pixels, so Sample on a
        /// cubemap gives transparent black. Unity's Cubemap holds pixel data for six faces.
        /// </summary>
        public Cubemap(int width, TextureFormat textureFormat, bool mipChain)
        {
            m_Width = width;
            m_Height = width;
        }
    }

    public class RenderTexture : Texture
    {
        private static RenderTexture s_Active;
        private bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
            name = "";
        }

        public static RenderTexture active
        {
            get => s_Active != null ? s_Active : null;
            set => s_Active = value;
        }

        public override int width
        {
            get => m_Width;
            set
            {
                m_Width = value;
                m_Pixels = null;
            }
        }

        public override int height
        {
            get => m_Height;
            set
            {
                m_Height = value;
                m_Pixels = null;
            }
        }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;
        public bool useMipMap { get; set; }

        // The render target's contents: transparent black until something renders or blits into it.
        internal Color32[] Pixels
        {
            get
            {
                if (m_Pixels == null || m_Pixels.Length != m_Width * m_Height)
                {
                    m_Pixels = Blank(m_Width, m_Height, new Color32(0, 0, 0, 0));
                }
                return m_Pixels;
            }
        }

        /// <summary>
        /// In this stub, Create only sets the flag that IsCreated reports. Unity allocates the
        /// render target on the GPU here.
        /// </summary>
        public bool Create()
        {
            m_Created = true;
            return true;
        }

        public void Release()
        {
            m_Created = false;
            m_Pixels = null;
        }

        public bool IsCreated() => m_Created;

        /// <summary>
        /// This stub builds a new texture on every call, and ReleaseTemporary just releases it.
        /// Unity keeps temporary textures in a pool: it hands back a matching released one, and
        /// ReleaseTemporary returns the texture to that pool.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer = 0, RenderTextureFormat format = RenderTextureFormat.Default)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp != null)
            {
                temp.Release();
            }
        }

        internal void Fill(Color color)
        {
            Array.Fill(Pixels, (Color32)color);
        }
    }

    public sealed class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        // In pixels from the rect's bottom-left corner, as Unity's Sprite.pivot.
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            if (texture == null)
            {
                Debug.LogError("Sprite.Create: texture is null");
                return null;
            }
            if (rect.x < 0 || rect.y < 0 || rect.xMax > texture.width || rect.yMax > texture.height)
            {
                Debug.LogError($"Could not create sprite ({rect.x}, {rect.y}, {rect.width}, {rect.height}) from a {texture.width}x{texture.height} texture.");
                return null;
            }
            return new Sprite
            {
                texture = texture,
                rect = rect,
                pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                pixelsPerUnit = pixelsPerUnit,
                name = texture.name,
            };
        }
    }

    public static class ImageConversion
    {
        // Decodes PNG, JPG (and the other formats stb_image reads); JPG gives RGB24, others RGBA32.
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable = false)
        {
            // markNonReadable is never read in this stub, so the loaded texture stays readable. In
            // Unity, passing true makes the texture non-readable after loading.
            if (tex == null)
            {
                throw new ArgumentNullException(nameof(tex));
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            if (image == null || image.Data == null)
            {
                return false;
            }
            int w = image.Width, h = image.Height;
            var pixels = new Color32[w * h];
            for (int y = 0; y < h; y++)
            {
                int srcRow = (h - 1 - y) * w * 4;
                for (int x = 0; x < w; x++)
                {
                    int s = srcRow + x * 4;
                    pixels[y * w + x] = new Color32(image.Data[s], image.Data[s + 1], image.Data[s + 2], image.Data[s + 3]);
                }
            }
            bool jpeg = data.Length > 2 && data[0] == 0xFF && data[1] == 0xD8;
            tex.SetDecoded(w, h, pixels, jpeg ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            bool alpha = tex.HasAlpha;
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(TopDown(tex, alpha), tex.width, tex.height,
                alpha ? StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha : StbImageWriteSharp.ColorComponents.RedGreenBlue, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            using var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(TopDown(tex, false), tex.width, tex.height,
                StbImageWriteSharp.ColorComponents.RedGreenBlue, stream, Mathf.Clamp(quality, 1, 100));
            return stream.ToArray();
        }

        public static byte[] EncodeToJPG(this Texture2D tex) => EncodeToJPG(tex, 75);

        private static byte[] TopDown(Texture2D tex, bool alpha)
        {
            int w = tex.width, h = tex.height, comps = alpha ? 4 : 3;
            var data = new byte[w * h * comps];
            for (int y = 0; y < h; y++)
            {
                int dstRow = (h - 1 - y) * w * comps;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = tex.m_Pixels[y * w + x];
                    int d = dstRow + x * comps;
                    data[d] = c.r;
                    data[d + 1] = c.g;
                    data[d + 2] = c.b;
                    if (alpha)
                    {
                        data[d + 3] = c.a;
                    }
                }
            }
            return data;
        }
    }

    public static class ScreenCapture
    {
        // No frame is drawn here: the capture is the screen's size, filled with the main camera's
        // background colour (opaque).
        public static Texture2D CaptureScreenshotAsTexture(int superSize = 1)
        {
            int scale = Math.Max(1, superSize);
            var tex = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGBA32, false);
            tex.SetDecoded(tex.width, tex.height, Texture.Blank(tex.width, tex.height, BlankScreenColor()), TextureFormat.RGBA32);
            return tex;
        }

        internal static Color32 BlankScreenColor()
        {
            Camera cam = Camera.main;
            Color fill = cam != null ? cam.backgroundColor : Color.black;
            fill.a = 1f;
            return fill;
        }
    }
}
