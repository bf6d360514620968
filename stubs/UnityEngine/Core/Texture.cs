// Stands in for Unity's textures (Texture, Texture2D, RenderTexture, Cubemap) and ImageConversion: pixels kept, PNG/JPEG through ImageSharp.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using UnityEngine.Experimental.Rendering;

namespace UnityEngine
{
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, YUY2 = 21, RGB9e5Float = 22,
        BC6H = 24, BC7 = 25, BC4 = 26, BC5 = 27, DXT1Crunched = 28, DXT5Crunched = 29, ETC_RGB4 = 34, EAC_R = 41, ETC2_RGB = 45,
        ETC2_RGBA8 = 47, ASTC_4x4 = 48, ASTC_6x6 = 50, ASTC_8x8 = 51, RG16 = 62, R8 = 63, RG32 = 72, RGB48 = 73, RGBA64 = 74,
    }
    public enum TextureDimension { Unknown = -1, None = 0, Any = 1, Tex2D = 2, Tex3D = 3, Cube = 4, Tex2DArray = 5, CubeArray = 6 }
    public enum RenderTextureFormat
    {
        ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, ARGB2101010 = 8,
        DefaultHDR = 9, ARGB64 = 10, ARGBFloat = 11, RGFloat = 12, RGHalf = 13, RFloat = 14, RHalf = 15, R8 = 16, ARGBInt = 17,
        RGInt = 18, RInt = 19, BGRA32 = 20, RGB111110Float = 22, RG32 = 23, RGBAUShort = 24, RG16 = 25, R16 = 28,
    }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }
    public enum RenderTextureMemoryless { None = 0, Color = 1, Depth = 2, MSAA = 4 }
    public enum CubemapFace { Unknown = -1, PositiveX, NegativeX, PositiveY, NegativeY, PositiveZ, NegativeZ }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get => wrapModeU; set { wrapModeU = value; wrapModeV = value; wrapModeW = value; } }
        public TextureWrapMode wrapModeU { get; set; }
        public TextureWrapMode wrapModeV { get; set; }
        public TextureWrapMode wrapModeW { get; set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public virtual TextureDimension dimension { get; set; } = TextureDimension.Tex2D;
        public virtual bool isReadable => true;
        public virtual int mipmapCount => 1;
        public Vector2 texelSize => new Vector2(m_Width > 0 ? 1f / m_Width : 0f, m_Height > 0 ? 1f / m_Height : 0f);
        public uint updateCount { get; internal set; }
        public GraphicsFormat graphicsFormat { get; protected set; } = GraphicsFormat.R8G8B8A8_SRGB;
        /// <summary>
        /// Always IntPtr.Zero in this stub, since no GPU texture exists, while Unity returns the
        /// graphics API's native handle.
        /// </summary>
        public IntPtr GetNativeTexturePtr() => IntPtr.Zero;
        public void IncrementUpdateCount() => updateCount++;
        public static int masterTextureLimit { get; set; }
        public static bool streamingTextureForceLoadAll { get; set; }
        /// <summary>
        /// A fixed 0 here, while Unity reports the memory its textures use.
        /// </summary>
        public static ulong currentTextureMemory => 0;
        public static void SetGlobalAnisotropicFilteringLimits(int forcedMin, int globalMax) { }
    }

    public enum TextureCreationFlags { None = 0, MipChain = 1, DontInitializePixels = 4, Crunch = 64, DontUploadUponCreate = 1024, IgnoreMipmapLimit = 2048 }

    public class Texture2D : Texture
    {
        internal Color32[] m_Pixels;
        bool m_Readable = true;
        public TextureFormat format { get; private set; } = TextureFormat.RGBA32;
        bool m_MipChain;

        internal Texture2D() : this(2, 2) { }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true, false) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }
        /// <summary>
        /// The linear flag is ignored, so isDataSRGB stays true, whereas Unity marks a linear
        /// texture as not sRGB.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Init(width, height);
            format = textureFormat;
            m_MipChain = mipChain;
        }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear, bool createUninitialized) : this(width, height, textureFormat, mipChain, linear) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, int mipCount, bool linear) : this(width, height, textureFormat, mipCount != 1, linear) { }
        /// <summary>
        /// Both GraphicsFormat constructors ignore their flags and mip count, so the texture keeps
        /// the mip chain the width-height constructor gives, while Unity adds mips only with
        /// TextureCreationFlags.MipChain.
        /// </summary>
        public Texture2D(int width, int height, GraphicsFormat format, TextureCreationFlags flags) : this(width, height) { graphicsFormat = format; }
        public Texture2D(int width, int height, GraphicsFormat format, int mipCount, TextureCreationFlags flags) : this(width, height) { graphicsFormat = format; }

        void Init(int w, int h)
        {
            m_Width = Math.Max(1, w);
            m_Height = Math.Max(1, h);
            m_Pixels = new Color32[m_Width * m_Height];
            // a new Unity texture is not blank-black but an undefined grey-ish white; white keeps tinted placeholders visible
            for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 255, 255, 255);
        }

        public override bool isReadable => m_Readable;
        public override int mipmapCount => m_MipChain ? 1 + (int)Math.Floor(Math.Log(Math.Max(m_Width, m_Height), 2)) : 1;
        public bool alphaIsTransparency { get; set; }
        public bool requestedMipmapLevel { get; set; }
        public bool isDataSRGB => true;

        static Texture2D s_White, s_Black, s_Gray, s_Red, s_Normal;
        static Texture2D Solid(Color32 c, string name)
        {
            var t = new Texture2D(4, 4) { name = name };
            for (int i = 0; i < t.m_Pixels.Length; i++) t.m_Pixels[i] = c;
            return t;
        }
        public static Texture2D whiteTexture => s_White ??= Solid(new Color32(255, 255, 255, 255), "UnityWhite");
        public static Texture2D blackTexture => s_Black ??= Solid(new Color32(0, 0, 0, 255), "UnityBlack");
        public static Texture2D grayTexture => s_Gray ??= Solid(new Color32(128, 128, 128, 255), "UnityGrey");
        public static Texture2D redTexture => s_Red ??= Solid(new Color32(255, 0, 0, 255), "UnityRed");
        public static Texture2D normalTexture => s_Normal ??= Solid(new Color32(128, 128, 255, 255), "UnityNormalMap");
        public static Texture2D linearGrayTexture => grayTexture;

        void CheckReadable()
        {
            if (!m_Readable) throw new UnityException("Texture '" + name + "' is not readable, the texture memory can not be accessed from scripts. You can make the texture readable in the Texture Import Settings.");
        }

        int Index(int x, int y)
        {
            x = Wrap(x, m_Width, wrapModeU);
            y = Wrap(y, m_Height, wrapModeV);
            return y * m_Width + x;
        }
        static int Wrap(int v, int size, TextureWrapMode mode)
        {
            if (mode == TextureWrapMode.Clamp) return v < 0 ? 0 : v >= size ? size - 1 : v;
            v %= size;
            return v < 0 ? v + size : v;
        }

        public void SetPixel(int x, int y, Color color) { CheckReadable(); m_Pixels[Index(x, y)] = color; }
        /// <summary>
        /// Each overload taking a mip level ignores it here and works on the single stored level,
        /// where Unity addresses that mip.
        /// </summary>
        public void SetPixel(int x, int y, Color color, int mipLevel) => SetPixel(x, y, color);
        public Color GetPixel(int x, int y) { CheckReadable(); return m_Pixels[Index(x, y)]; }
        public Color GetPixel(int x, int y, int mipLevel) => GetPixel(x, y);
        public Color GetPixelBilinear(float u, float v)
        {
            CheckReadable();
            float fx = u * m_Width - 0.5f, fy = v * m_Height - 0.5f;
            int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
            float tx = fx - x0, ty = fy - y0;
            Color a = GetPixel(x0, y0), b = GetPixel(x0 + 1, y0), c = GetPixel(x0, y0 + 1), d = GetPixel(x0 + 1, y0 + 1);
            return Color.LerpUnclamped(Color.LerpUnclamped(a, b, tx), Color.LerpUnclamped(c, d, tx), ty);
        }
        public Color GetPixelBilinear(float u, float v, int mipLevel) => GetPixelBilinear(u, v);

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);
        public Color[] GetPixels(int miplevel) => GetPixels();
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckReadable();
            var r = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) r[j * blockWidth + i] = m_Pixels[Index(x + i, y + j)];
            return r;
        }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight, int miplevel) => GetPixels(x, y, blockWidth, blockHeight);
        public Color32[] GetPixels32() { CheckReadable(); return (Color32[])m_Pixels.Clone(); }
        public Color32[] GetPixels32(int miplevel) => GetPixels32();

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) m_Pixels[Index(x + i, y + j)] = colors[j * blockWidth + i];
        }
        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors, int miplevel) => SetPixels(x, y, blockWidth, blockHeight, colors);
        public void SetPixels32(Color32[] colors) => SetPixels32(0, 0, m_Width, m_Height, colors);
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        public void SetPixels32(int x, int y, int blockWidth, int blockHeight, Color32[] colors)
        {
            CheckReadable();
            if (colors == null || colors.Length < blockWidth * blockHeight) throw new ArgumentException("Array size must be at least width*height");
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++) m_Pixels[Index(x + i, y + j)] = colors[j * blockWidth + i];
        }

        public void Apply() => Apply(true, false);
        public void Apply(bool updateMipmaps) => Apply(updateMipmaps, false);
        /// <summary>
        /// Only bumps updateCount and may drop readability in this stub, while Unity also uploads
        /// the pixels to the GPU and rebuilds mips when updateMipmaps is true.
        /// </summary>
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable)
        {
            updateCount++;
            if (makeNoLongerReadable) m_Readable = false;
        }

        public bool Reinitialize(int width, int height) { Init(width, height); return true; }
        public bool Reinitialize(int width, int height, TextureFormat format, bool hasMipMap) { Init(width, height); this.format = format; m_MipChain = hasMipMap; return true; }
        public bool Reinitialize(int width, int height, GraphicsFormat format, bool hasMipMap) { Init(width, height); graphicsFormat = format; m_MipChain = hasMipMap; return true; }
        [Obsolete] public bool Resize(int width, int height) => Reinitialize(width, height);
        [Obsolete] public bool Resize(int width, int height, TextureFormat format, bool hasMipMap) => Reinitialize(width, height, format, hasMipMap);

        /// <summary>
        /// Does nothing here, so the format stays as it was, while Unity converts the texture to a
        /// compressed format.
        /// </summary>
        public void Compress(bool highQuality) { }

        // raw data is RGBA32, rows from the bottom, as Unity's for that format
        public void LoadRawTextureData(byte[] data)
        {
            if (data == null) throw new ArgumentNullException(nameof(data));
            int bpp = format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
            if (data.Length < m_Width * m_Height * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                switch (bpp)
                {
                    case 1: m_Pixels[i] = new Color32(data[o], data[o], data[o], data[o]); break;
                    case 3: m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255); break;
                    default:
                        m_Pixels[i] = format == TextureFormat.ARGB32 ? new Color32(data[o + 1], data[o + 2], data[o + 3], data[o])
                                    : format == TextureFormat.BGRA32 ? new Color32(data[o + 2], data[o + 1], data[o], data[o + 3])
                                    : new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
                        break;
                }
            }
        }
        public void LoadRawTextureData(IntPtr data, int size)
        {
            var bytes = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(data, bytes, 0, size);
            LoadRawTextureData(bytes);
        }
        /// <summary>
        /// Always four bytes per pixel in r, g, b, a order, whatever the format, unlike Unity,
        /// which returns the format's own layout with its mip levels; a 2x2 RGB24 texture gives 16
        /// bytes here.
        /// </summary>
        public byte[] GetRawTextureData()
        {
            var r = new byte[m_Pixels.Length * 4];
            for (int i = 0; i < m_Pixels.Length; i++) { var c = m_Pixels[i]; r[i * 4] = c.r; r[i * 4 + 1] = c.g; r[i * 4 + 2] = c.b; r[i * 4 + 3] = c.a; }
            return r;
        }

        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            // from the active render texture (what a Blit put there); the screen is never drawn, so it reads black
            var rt = RenderTexture.active;
            var black = new Color32(0, 0, 0, 255);
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                {
                    int px = destX + x, py = destY + y;
                    if (px < 0 || py < 0 || px >= m_Width || py >= m_Height) continue;
                    int sx = (int)source.x + x, sy = (int)source.y + y;
                    m_Pixels[py * m_Width + px] = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : black;
                }
        }

        // bilinear sample at normalised coordinates, for Blit
        internal Color32 Sample(float u, float v)
        {
            var saveU = wrapModeU; var saveV = wrapModeV;
            wrapModeU = TextureWrapMode.Clamp; wrapModeV = TextureWrapMode.Clamp;
            bool readable = m_Readable; m_Readable = true;
            try { return GetPixelBilinear(u, v); }
            finally { wrapModeU = saveU; wrapModeV = saveV; m_Readable = readable; }
        }

        // ---- image files ----
        public bool LoadImage(byte[] data) => LoadImage(data, false);
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            try
            {
                using (var img = SixLabors.ImageSharp.Image.Load<Rgba32>(data))
                {
                    Init(img.Width, img.Height);
                    format = TextureFormat.RGBA32;
                    // image rows run top-down; Unity's texture rows run bottom-up
                    img.ProcessPixelRows(acc =>
                    {
                        for (int row = 0; row < acc.Height; row++)
                        {
                            var span = acc.GetRowSpan(row);
                            int y = m_Height - 1 - row;
                            for (int x = 0; x < span.Length; x++)
                            {
                                var p = span[x];
                                m_Pixels[y * m_Width + x] = new Color32(p.R, p.G, p.B, p.A);
                            }
                        }
                    });
                }
                m_Readable = !markNonReadable;
                updateCount++;
                return true;
            }
            catch (Exception)
            {
                // Unity leaves an 8x8 red-and-white "?" texture when the data is not an image
                Init(8, 8);
                return false;
            }
        }

        SixLabors.ImageSharp.Image<Rgba32> ToImage()
        {
            var img = new SixLabors.ImageSharp.Image<Rgba32>(m_Width, m_Height);
            img.ProcessPixelRows(acc =>
            {
                for (int row = 0; row < acc.Height; row++)
                {
                    var span = acc.GetRowSpan(row);
                    int y = m_Height - 1 - row;
                    for (int x = 0; x < span.Length; x++)
                    {
                        var c = m_Pixels[y * m_Width + x];
                        span[x] = new Rgba32(c.r, c.g, c.b, c.a);
                    }
                }
            });
            return img;
        }

        public byte[] EncodeToPNG()
        {
            using var img = ToImage();
            using var ms = new MemoryStream();
            img.SaveAsPng(ms);
            return ms.ToArray();
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using var img = ToImage();
            using var ms = new MemoryStream();
            img.SaveAsJpeg(ms, new SixLabors.ImageSharp.Formats.Jpeg.JpegEncoder { Quality = Math.Max(1, Math.Min(100, quality)) });
            return ms.ToArray();
        }
        public byte[] EncodeToTGA()
        {
            using var img = ToImage();
            using var ms = new MemoryStream();
            img.SaveAsTga(ms);
            return ms.ToArray();
        }

        internal override Object CloneAsset()
        {
            var copy = (Texture2D)base.CloneAsset();
            copy.m_Pixels = (Color32[])m_Pixels.Clone();
            return copy;
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodeToJPG(quality);
        public static byte[] EncodeToTGA(this Texture2D tex) => tex.EncodeToTGA();
    }

    public struct RenderTextureDescriptor
    {
        public int width { get; set; }
        public int height { get; set; }
        public int depthBufferBits { get; set; }
        public int msaaSamples { get; set; }
        public RenderTextureFormat colorFormat { get; set; }
        public GraphicsFormat graphicsFormat { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; }
        public bool sRGB { get; set; }
        public bool enableRandomWrite { get; set; }
        public TextureDimension dimension { get; set; }
        public int volumeDepth { get; set; }
        public RenderTextureDescriptor(int width, int height) : this(width, height, RenderTextureFormat.Default, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat) : this(width, height, colorFormat, 0) { }
        public RenderTextureDescriptor(int width, int height, RenderTextureFormat colorFormat, int depthBufferBits) : this()
        {
            this.width = width; this.height = height; this.colorFormat = colorFormat; this.depthBufferBits = depthBufferBits;
            msaaSamples = 1; dimension = TextureDimension.Tex2D; volumeDepth = 1; sRGB = true;
        }
    }

    public class RenderTexture : Texture
    {
        bool m_Created;
        Color32[] m_Pixels;
        internal Color32[] Pixels
        {
            get
            {
                int n = Math.Max(1, width) * Math.Max(1, height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color32[n];
                return m_Pixels;
            }
        }

        // bilinear sample at normalised coordinates, for Blit
        internal Color32 Sample(float u, float v)
        {
            var px = Pixels;
            float fx = Mathf.Clamp(u * width - 0.5f, 0f, width - 1), fy = Mathf.Clamp(v * height - 0.5f, 0f, height - 1);
            int x0 = (int)fx, y0 = (int)fy, x1 = Math.Min(x0 + 1, width - 1), y1 = Math.Min(y0 + 1, height - 1);
            float tx = fx - x0, ty = fy - y0;
            Color a = px[y0 * width + x0], b = px[y0 * width + x1], c = px[y1 * width + x0], d = px[y1 * width + x1];
            return Color.Lerp(Color.Lerp(a, b, tx), Color.Lerp(c, d, tx), ty);
        }
        public static RenderTexture active { get; set; }

        internal RenderTexture() : this(256, 256, 24) { }
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            m_Width = width; m_Height = height; this.depth = depth; this.format = format;
            antiAliasing = 1;
        }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth, format) { }
        public RenderTexture(int width, int height, int depth, GraphicsFormat format) : this(width, height, depth) { graphicsFormat = format; }
        public RenderTexture(RenderTextureDescriptor desc) : this(desc.width, desc.height, desc.depthBufferBits, desc.colorFormat) { antiAliasing = Math.Max(1, desc.msaaSamples); useMipMap = desc.useMipMap; }
        public RenderTexture(RenderTexture textureToCopy) : this(textureToCopy.width, textureToCopy.height, textureToCopy.depth, textureToCopy.format) { }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; }
        public bool useMipMap { get; set; }
        public bool autoGenerateMips { get; set; } = true;
        public bool enableRandomWrite { get; set; }
        public bool useDynamicScale { get; set; }
        /// <summary>
        /// Always true here, so the readWrite argument taken by the constructor and GetTemporary
        /// changes nothing, while Unity gives false for linear textures.
        /// </summary>
        public bool sRGB => true;
        public RenderTextureMemoryless memorylessMode { get; set; }
        public RenderTextureDescriptor descriptor
        {
            get => new RenderTextureDescriptor(width, height, format, depth) { msaaSamples = antiAliasing, useMipMap = useMipMap };
            set { m_Width = value.width; m_Height = value.height; format = value.colorFormat; depth = value.depthBufferBits; }
        }

        /// <summary>
        /// Create and Release only flip a flag here, and the pixel buffer stays after Release,
        /// while Unity's Release frees the texture's GPU memory.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        public void Release() { m_Created = false; }
        public bool IsCreated() => m_Created;
        public void DiscardContents() { }
        public void DiscardContents(bool discardColor, bool discardDepth) { }
        public void MarkRestoreExpected() { }
        public void GenerateMips() { }

        /// <summary>
        /// Each call builds a new RenderTexture, and ReleaseTemporary only clears its created flag,
        /// whereas Unity hands out pooled textures and reuses them.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => new RenderTexture(width, height, depthBuffer);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture(width, height, depthBuffer, format);
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite, int antiAliasing) => new RenderTexture(width, height, depthBuffer, format) { antiAliasing = antiAliasing };
        public static RenderTexture GetTemporary(RenderTextureDescriptor desc) => new RenderTexture(desc);
        public static void ReleaseTemporary(RenderTexture temp) { temp?.Release(); }
        public static bool SupportsStencil(RenderTexture rt) => true;
    }

    public class Cubemap : Texture
    {
        internal Cubemap() : this(16, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// The format and mip flag are ignored and no face pixels are stored: SetPixel drops its
        /// colour and GetPixel always gives white, unlike Unity, which keeps each face's pixels.
        /// </summary>
        public Cubemap(int width, TextureFormat format, bool mipChain) { m_Width = width; m_Height = width; dimension = TextureDimension.Cube; }
        public void SetPixel(CubemapFace face, int x, int y, Color color) { }
        public Color GetPixel(CubemapFace face, int x, int y) => Color.white;
        public void Apply() { }
    }
}

namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0, R8_SRGB = 1, R8G8_SRGB = 2, R8G8B8_SRGB = 3, R8G8B8A8_SRGB = 4, R8_UNorm = 5, R8G8_UNorm = 6, R8G8B8_UNorm = 7,
        R8G8B8A8_UNorm = 8, R16G16B16A16_SFloat = 48, R32G32B32A32_SFloat = 52, B8G8R8A8_SRGB = 58, B8G8R8A8_UNorm = 62,
        D32_SFloat = 93, D24_UNorm_S8_UInt = 94,
    }
    public enum DefaultFormat { LDR, HDR, DepthStencil, Shadow, Video }
}
