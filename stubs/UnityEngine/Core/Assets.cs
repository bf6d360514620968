// Stands in for Unity's plain asset types: Sprite, Font, TextAsset, AudioClip, AnimationClip, RuntimeAnimatorController.
using System;
using System.Text;

namespace UnityEngine
{
    public enum SpriteMeshType { FullRect, Tight }
    public enum SpritePackingMode { Tight, Rectangle }
    public enum FontStyle { Normal, Bold, Italic, BoldAndItalic }
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
    public enum VerticalWrapMode { Truncate, Overflow }
    public enum ScaleMode { StretchToFill, ScaleAndCrop, ScaleToFit }

    public sealed class Sprite : Object
    {
        Texture2D m_Texture;
        Rect m_Rect;
        Vector2 m_Pivot;
        float m_PixelsPerUnit = 100f;
        Vector4 m_Border;

        internal Sprite()
        {
            m_Texture = new Texture2D(4, 4);
            m_Rect = new Rect(0, 0, 4, 4);
            m_Pivot = new Vector2(2, 2);
        }

        /// <summary>
        /// In this stub, extrude, meshType and generateFallbackPhysicsShape are ignored and no mesh
        /// is generated, while Unity uses them to build the sprite's mesh and physics shape.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, border, false);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border, bool generateFallbackPhysicsShape)
        {
            if (texture == null) { Debug.LogError("Sprite.Create: the texture is null."); return null; }
            if (rect.xMax > texture.width + 0.001f || rect.yMax > texture.height + 0.001f || rect.x < 0 || rect.y < 0)
            {
                Debug.LogError("Could not create sprite (" + rect.x + ", " + rect.y + ", " + rect.width + ", " + rect.height + ") from a " + texture.width + "x" + texture.height + " texture.");
                return null;
            }
            return new Sprite
            {
                m_Texture = texture, m_Rect = rect, m_Pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height),
                m_PixelsPerUnit = pixelsPerUnit, m_Border = border, name = texture.name,
            };
        }

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 textureRectOffset => Vector2.zero;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        /// <summary>
        /// packed is always false here, while Unity reports true for a sprite packed into an atlas.
        /// </summary>
        public bool packed => false;
        public SpritePackingMode packingMode => SpritePackingMode.Rectangle;
        public Texture2D associatedAlphaSplitTexture => null;
        public Bounds bounds
        {
            get
            {
                Vector2 size = m_Rect.size / m_PixelsPerUnit;
                Vector2 center = (m_Rect.size * 0.5f - m_Pivot) / m_PixelsPerUnit;
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }
        /// <summary>
        /// vertices, triangles and uv always describe one quad in this stub: vertices are pixel
        /// corners from the rect origin, ignoring pivot and pixelsPerUnit, and uv spans 0 to 1
        /// whatever the rect. Unity derives them from the sprite's generated mesh.
        /// </summary>
        public Vector2[] vertices => new[] { new Vector2(0, 0), new Vector2(m_Rect.width, 0), new Vector2(0, m_Rect.height), new Vector2(m_Rect.width, m_Rect.height) };
        public ushort[] triangles => new ushort[] { 0, 2, 1, 1, 2, 3 };
        public Vector2[] uv => new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
    }

    public struct CharacterInfo
    {
        public int index;
        public int size;
        public FontStyle style;
        public int advance { get; set; }
        public int glyphWidth { get; set; }
        public int glyphHeight { get; set; }
        public int bearing { get; set; }
        public int minX { get; set; }
        public int maxX { get; set; }
        public int minY { get; set; }
        public int maxY { get; set; }
    }

    public sealed class Font : Object
    {
        public static event Action<Font> textureRebuilt;

        public Font() { }
        public Font(string name) { this.name = name; }

        public static Font CreateDynamicFontFromOSFont(string fontname, int size) => new Font(fontname) { fontSize = size, dynamic = true };
        public static Font CreateDynamicFontFromOSFont(string[] fontnames, int size) => new Font(fontnames != null && fontnames.Length > 0 ? fontnames[0] : "Arial") { fontSize = size, dynamic = true };
        /// <summary>
        /// This returns a fixed list, while Unity queries the operating system.
        /// </summary>
        public static string[] GetOSInstalledFontNames() => new[] { "Arial", "Liberation Sans", "DejaVu Sans" };
        public static string[] GetPathsToOSFonts() => Array.Empty<string>();
        public static int GetMaxVertsForString(string str) => (str?.Length ?? 0) * 4 + 4;

        public int fontSize { get; set; } = 16;
        public bool dynamic { get; set; } = true;
        public int ascent => (int)(fontSize * 0.8f);
        public int lineHeight => (int)(fontSize * 1.15f);
        public Material material { get; set; }
        public string[] fontNames { get; set; } = new[] { "Arial" };
        public CharacterInfo[] characterInfo { get; set; } = Array.Empty<CharacterInfo>();
        /// <summary>
        /// HasCharacter always answers true and RequestCharactersInTexture does nothing, so no font
        /// texture is built and textureRebuilt is never raised in this stub.
        /// </summary>
        public bool HasCharacter(char c) => true;
        public void RequestCharactersInTexture(string characters) { }
        public void RequestCharactersInTexture(string characters, int size) { }
        public void RequestCharactersInTexture(string characters, int size, FontStyle style) { }
        public bool GetCharacterInfo(char ch, out CharacterInfo info) => GetCharacterInfo(ch, out info, fontSize, FontStyle.Normal);
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size) => GetCharacterInfo(ch, out info, size, FontStyle.Normal);
        /// <summary>
        /// This always succeeds, with metrics scaled from the size (size 20 gives advance 12,
        /// glyphWidth 11, maxY 16), whereas Unity returns false for a character not yet requested
        /// into the font texture.
        /// </summary>
        public bool GetCharacterInfo(char ch, out CharacterInfo info, int size, FontStyle style)
        {
            int s = size > 0 ? size : fontSize;
            info = new CharacterInfo { index = ch, size = s, style = style, advance = (int)(s * 0.6f), glyphWidth = (int)(s * 0.55f), glyphHeight = s, maxX = (int)(s * 0.55f), maxY = (int)(s * 0.8f) };
            return true;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? Array.Empty<byte>(); }
        public string text => Encoding.UTF8.GetString(m_Bytes);
        public byte[] bytes => (byte[])m_Bytes.Clone();
        public long dataSize => m_Bytes.Length;
        public override string ToString() => text;
    }

    public enum AudioDataLoadState { Unloaded, Loading, Loaded, Failed }
    public enum AudioClipLoadType { DecompressOnLoad, CompressedInMemory, Streaming }
    public enum AudioType { UNKNOWN = 0, ACC = 1, AIFF = 2, IT = 10, MOD = 12, MPEG = 13, OGGVORBIS = 14, S3M = 17, WAV = 20, XM = 21, XMA = 22, VAG = 23, AUDIOQUEUE = 24 }

    public sealed class AudioClip : Object
    {
        float[] m_Data;
        internal AudioClip() { m_Data = Array.Empty<float>(); frequency = 44100; channels = 1; }

        public delegate void PCMReaderCallback(float[] data);
        public delegate void PCMSetPositionCallback(int position);

        /// <summary>
        /// stream is ignored here, and the overloads below drop their PCM callbacks, while Unity
        /// calls the reader callback to fill the clip.
        /// </summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new AudioClip { name = name, m_Data = new float[Math.Max(0, lengthSamples * channels)], channels = channels, frequency = frequency };
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback) => Create(name, lengthSamples, channels, frequency, stream);
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream, PCMReaderCallback pcmreadercallback, PCMSetPositionCallback pcmsetpositioncallback) => Create(name, lengthSamples, channels, frequency, stream);

        public int channels { get; private set; }
        public int frequency { get; private set; }
        public int samples => channels > 0 ? m_Data.Length / channels : 0;
        public float length => frequency > 0 ? (float)samples / frequency : 0f;
        public AudioDataLoadState loadState => AudioDataLoadState.Loaded;
        public AudioClipLoadType loadType => AudioClipLoadType.DecompressOnLoad;
        public bool preloadAudioData => true;
        public bool loadInBackground => false;
        public bool ambisonic => false;
        public bool LoadAudioData() => true;
        public bool UnloadAudioData() => true;
        public bool GetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) data[i] = m_Data[start + i];
            return true;
        }
        public bool SetData(float[] data, int offsetSamples)
        {
            if (data == null) return false;
            int start = offsetSamples * channels;
            for (int i = 0; i < data.Length && start + i < m_Data.Length; i++) m_Data[start + i] = data[i];
            return true;
        }
    }

    public class Motion : Object { }

    public sealed class AnimationClip : Motion
    {
        public float length { get; set; } = 1f;
        public float frameRate { get; set; } = 60f;
        public WrapMode wrapMode { get; set; }
        public bool legacy { get; set; }
        public bool isLooping => wrapMode == WrapMode.Loop;
        public bool empty => false;
        public Bounds localBounds { get; set; }
        public AnimationEvent[] events { get; set; } = Array.Empty<AnimationEvent>();
        /// <summary>
        /// SetCurve, ClearCurves and SampleAnimation have empty bodies here, and empty is always
        /// false, whereas Unity's empty is true for a clip with no curves.
        /// </summary>
        public void SetCurve(string relativePath, Type type, string propertyName, AnimationCurve curve) { }
        public void ClearCurves() { }
        public void AddEvent(AnimationEvent evt) { var e = events; Array.Resize(ref e, e.Length + 1); e[e.Length - 1] = evt; events = e; }
        public void SampleAnimation(GameObject go, float time) { }
    }

    public sealed class AnimationEvent
    {
        public string functionName { get; set; } = "";
        public float time { get; set; }
        public float floatParameter { get; set; }
        public int intParameter { get; set; }
        public string stringParameter { get; set; } = "";
        public Object objectReferenceParameter { get; set; }
    }

    public class RuntimeAnimatorController : Object
    {
        public AnimationClip[] animationClips { get; set; } = Array.Empty<AnimationClip>();
    }

    public sealed class AnimatorOverrideController : RuntimeAnimatorController
    {
        public AnimatorOverrideController() { }
        public AnimatorOverrideController(RuntimeAnimatorController controller) { runtimeAnimatorController = controller; }
        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        readonly System.Collections.Generic.Dictionary<string, AnimationClip> m_Overrides = new System.Collections.Generic.Dictionary<string, AnimationClip>();
        public AnimationClip this[string name] { get => m_Overrides.TryGetValue(name, out var c) ? c : null; set => m_Overrides[name] = value; }
        public AnimationClip this[AnimationClip clip] { get => clip == null ? null : this[clip.name]; set { if (clip != null) this[clip.name] = value; } }
    }

    public sealed class Avatar : Object
    {
        public bool isValid => true;
        public bool isHuman => false;
    }
}
