// Stands in for Unity's Material, MaterialPropertyBlock and Shader: property values kept by name, nothing drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<int, string> s_Names = new Dictionary<int, string>();
        static readonly PropertyStore s_Globals = new PropertyStore();
        static readonly HashSet<string> s_GlobalKeywords = new HashSet<string>();

        internal Shader() { }

        /// <summary>The stand-in has every shader: Find gives a Shader of that name so that the code's fallbacks work.</summary>
        public static Shader Find(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            lock (s_Shaders)
            {
                if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name };
                return s;
            }
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name ?? "", out int id))
                {
                    // Ids are handed out as 1, 2, 3 and so on, in order of first request, so they
                    // differ from the engine's ids.
                    id = s_Ids.Count + 1;
                    s_Ids[name ?? ""] = id;
                    s_Names[id] = name ?? "";
                }
                return id;
            }
        }
        internal static string NameOf(int id) { lock (s_Ids) return s_Names.TryGetValue(id, out var n) ? n : "#" + id; }

        public bool isSupported => true;
        public int maximumLOD { get; set; } = -1;
        public static int globalMaximumLOD { get; set; } = -1;
        /// <summary>
        /// Taken from the shader name here, where a name containing Transparent or Particle gives
        /// the transparent queue; Unity reads the shader's Queue tag.
        /// </summary>
        public int renderQueue => name != null && (name.Contains("Transparent") || name.Contains("Particle")) ? (int)RenderQueue.Transparent : (int)RenderQueue.Geometry;
        public int passCount => 1;
        /// <summary>
        /// Always 0 here, where Unity gives the number of properties the shader declares.
        /// </summary>
        public int GetPropertyCount() => 0;
        public static string globalRenderPipeline { get; set; } = "UniversalPipeline";

        public static void SetGlobalFloat(string name, float value) => s_Globals.Set(name, value);
        public static void SetGlobalFloat(int nameID, float value) => s_Globals.Set(NameOf(nameID), value);
        public static void SetGlobalInt(string name, int value) => s_Globals.Set(name, (float)value);
        public static void SetGlobalInt(int nameID, int value) => s_Globals.Set(NameOf(nameID), (float)value);
        public static void SetGlobalColor(string name, Color value) => s_Globals.Set(name, value);
        public static void SetGlobalColor(int nameID, Color value) => s_Globals.Set(NameOf(nameID), value);
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals.Set(name, value);
        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals.Set(NameOf(nameID), value);
        public static void SetGlobalTexture(string name, Texture value) => s_Globals.Set(name, value);
        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals.Set(NameOf(nameID), value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => s_Globals.Set(name, value);
        public static float GetGlobalFloat(string name) => s_Globals.Get(name, 0f);
        public static float GetGlobalFloat(int nameID) => s_Globals.Get(NameOf(nameID), 0f);
        public static int GetGlobalInt(string name) => (int)s_Globals.Get(name, 0f);
        public static Color GetGlobalColor(string name) => s_Globals.Get(name, Color.black);
        public static Vector4 GetGlobalVector(string name) => s_Globals.Get(name, Vector4.zero);
        public static Texture GetGlobalTexture(string name) => s_Globals.Get<Texture>(name, null);
        public static void EnableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Add(keyword); }
        public static void DisableKeyword(string keyword) { lock (s_GlobalKeywords) s_GlobalKeywords.Remove(keyword); }
        public static bool IsKeywordEnabled(string keyword) { lock (s_GlobalKeywords) return s_GlobalKeywords.Contains(keyword); }
        public static void WarmupAllShaders() { }
    }

    internal sealed class PropertyStore
    {
        readonly Dictionary<string, object> m_Values = new Dictionary<string, object>();
        public void Set(string name, object value) { lock (m_Values) m_Values[name ?? ""] = value; }
        public T Get<T>(string name, T fallback) { lock (m_Values) return m_Values.TryGetValue(name ?? "", out var v) && v is T t ? t : fallback; }
        public bool Has(string name) { lock (m_Values) return m_Values.ContainsKey(name ?? ""); }
        public void Clear() { lock (m_Values) m_Values.Clear(); }
        public int Count { get { lock (m_Values) return m_Values.Count; } }
        public void CopyFrom(PropertyStore other) { lock (other.m_Values) lock (m_Values) foreach (var kv in other.m_Values) m_Values[kv.Key] = kv.Value; }
        public IEnumerable<string> Names { get { lock (m_Values) return m_Values.Keys.ToList(); } }
    }

    public class Material : Object
    {
        PropertyStore m_Props = new PropertyStore();
        HashSet<string> m_Keywords = new HashSet<string>();
        Dictionary<string, string> m_Tags = new Dictionary<string, string>();
        Shader m_Shader;
        int m_RenderQueue = -1;

        static Material s_Default;
        internal static Material DefaultMaterial => s_Default ??= new Material(Shader.Find("Universal Render Pipeline/Lit")) { name = "Default-Material" };

        internal Material() : this(Shader.Find("Universal Render Pipeline/Lit")) { }
        public Material(Shader shader)
        {
            m_Shader = shader;
            name = shader != null ? shader.name : "";
            // A new material starts with only a white _Color and a white _BaseColor, where Unity
            // starts it with the defaults its shader declares.
            m_Props.Set("_Color", Color.white);
            m_Props.Set("_BaseColor", Color.white);
        }
        public Material(Material source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            name = source.name;
            CopyAll(source);
        }
        [Obsolete] public Material(string contents) : this(Shader.Find("Standard")) { }

        void CopyAll(Material source)
        {
            m_Shader = source.m_Shader;
            m_Props = new PropertyStore();
            m_Props.CopyFrom(source.m_Props);
            m_Keywords = new HashSet<string>(source.m_Keywords);
            m_Tags = new Dictionary<string, string>(source.m_Tags);
            m_RenderQueue = source.m_RenderQueue;
            globalIlluminationFlags = source.globalIlluminationFlags;
            enableInstancing = source.enableInstancing;
            doubleSidedGI = source.doubleSidedGI;
        }

        internal override Object CloneAsset()
        {
            var m = (Material)base.CloneAsset();
            m.CopyAll(this);
            return m;
        }

        public Shader shader
        {
            get => m_Shader;
            set { m_Shader = value; }
        }

        public Color color { get => GetColor(MainColorName); set { m_Props.Set("_Color", value); m_Props.Set("_BaseColor", value); } }
        public Texture mainTexture { get => GetTexture(MainTexName); set { m_Props.Set("_MainTex", value); m_Props.Set("_BaseMap", value); } }
        public Vector2 mainTextureOffset { get => GetTextureOffset(MainTexName); set { SetTextureOffset("_MainTex", value); SetTextureOffset("_BaseMap", value); } }
        public Vector2 mainTextureScale { get => GetTextureScale(MainTexName); set { SetTextureScale("_MainTex", value); SetTextureScale("_BaseMap", value); } }
        string MainColorName => m_Props.Has("_BaseColor") ? "_BaseColor" : "_Color";
        string MainTexName => m_Props.Has("_BaseMap") ? "_BaseMap" : "_MainTex";

        public int renderQueue
        {
            get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader != null ? m_Shader.renderQueue : (int)RenderQueue.Geometry);
            set => m_RenderQueue = value;
        }
        public int rawRenderQueue => m_RenderQueue;
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get; set; } = MaterialGlobalIlluminationFlags.EmissiveIsBlack;
        public bool enableInstancing { get; set; }
        public bool doubleSidedGI { get; set; }
        public int passCount => 1;
        public string[] shaderKeywords
        {
            get => m_Keywords.ToArray();
            set => m_Keywords = new HashSet<string>(value ?? Array.Empty<string>());
        }

        /// <summary>
        /// These checks are true for any name here, whatever the shader, where Unity answers false
        /// for a property the shader does not declare.
        /// </summary>
        public bool HasProperty(string name) => true;
        public bool HasProperty(int nameID) => true;
        public bool HasColor(string name) => true;
        public bool HasFloat(string name) => true;
        public bool HasInt(string name) => true;
        public bool HasInteger(string name) => true;
        public bool HasTexture(string name) => true;
        public bool HasVector(string name) => true;
        public bool HasMatrix(string name) => true;

        static string N(int id) => Shader.NameOf(id);

        public void SetColor(string name, Color value) => m_Props.Set(name, value);
        public void SetColor(int nameID, Color value) => m_Props.Set(N(nameID), value);
        public Color GetColor(string name) => m_Props.Get(name, m_Props.Get(name, Vector4.zero) is Vector4 v ? (Color)v : Color.black);
        public Color GetColor(int nameID) => GetColor(N(nameID));
        public void SetFloat(string name, float value) => m_Props.Set(name, value);
        public void SetFloat(int nameID, float value) => m_Props.Set(N(nameID), value);
        public float GetFloat(string name) => m_Props.Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(N(nameID));
        public void SetInt(string name, int value) => m_Props.Set(name, (float)value);
        public void SetInt(int nameID, int value) => m_Props.Set(N(nameID), (float)value);
        public int GetInt(string name) => (int)m_Props.Get(name, 0f);
        public int GetInt(int nameID) => GetInt(N(nameID));
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public int GetInteger(string name) => GetInt(name);
        public int GetInteger(int nameID) => GetInt(nameID);
        public void SetVector(string name, Vector4 value) => m_Props.Set(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Props.Set(N(nameID), value);
        public Vector4 GetVector(string name) => m_Props.Get(name, m_Props.Get(name, Color.clear) is Color c ? (Vector4)c : Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(N(nameID));
        public void SetTexture(string name, Texture value) => m_Props.Set(name, value);
        public void SetTexture(int nameID, Texture value) => m_Props.Set(N(nameID), value);
        public Texture GetTexture(string name) => m_Props.Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(N(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => m_Props.Set(name, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Props.Set(N(nameID), value);
        public Matrix4x4 GetMatrix(string name) => m_Props.Get(name, Matrix4x4.identity);
        public void SetFloatArray(string name, float[] values) => m_Props.Set(name, values);
        public void SetFloatArray(string name, List<float> values) => m_Props.Set(name, values?.ToArray());
        public void SetColorArray(string name, Color[] values) => m_Props.Set(name, values);
        public void SetVectorArray(string name, Vector4[] values) => m_Props.Set(name, values);
        public void SetBuffer(string name, object value) => m_Props.Set(name, value);
        public void SetTextureOffset(string name, Vector2 value) => m_Props.Set(name + "_ST.offset", value);
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(N(nameID), value);
        public Vector2 GetTextureOffset(string name) => m_Props.Get(name + "_ST.offset", Vector2.zero);
        public void SetTextureScale(string name, Vector2 value) => m_Props.Set(name + "_ST.scale", value);
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(N(nameID), value);
        public Vector2 GetTextureScale(string name) => m_Props.Get(name + "_ST.scale", Vector2.one);
        public string[] GetTexturePropertyNames() => m_Props.Names.Where(n => m_Props.Get<Texture>(n, null) != null).ToArray();

        public void EnableKeyword(string keyword) => m_Keywords.Add(keyword);
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);
        public void SetKeyword(string keyword, bool value) { if (value) EnableKeyword(keyword); else DisableKeyword(keyword); }

        public void SetOverrideTag(string tag, string val) => m_Tags[tag] = val;
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, "");
        /// <summary>
        /// Only tags set with SetOverrideTag are found and searchFallbacks is ignored, where Unity
        /// also reads the tags of the shader itself.
        /// </summary>
        public string GetTag(string tag, bool searchFallbacks, string defaultValue) => m_Tags.TryGetValue(tag, out var v) ? v : defaultValue;
        /// <summary>
        /// The call is ignored, so GetShaderPassEnabled stays true, where Unity keeps track of the
        /// passes that were disabled.
        /// </summary>
        public void SetShaderPassEnabled(string passName, bool enabled) { }
        public bool GetShaderPassEnabled(string passName) => true;
        /// <summary>
        /// Always 0 here, and GetPassName always gives an empty string, where Unity returns -1 when
        /// no pass has that name.
        /// </summary>
        public int FindPass(string passName) => 0;
        public string GetPassName(int pass) => "";
        public bool SetPass(int pass) => true;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null) return;
            m_Props.CopyFrom(mat.m_Props);
            foreach (var k in mat.m_Keywords) m_Keywords.Add(k);
        }
        /// <summary>
        /// Copies every property here, where Unity copies only the properties that both shaders
        /// share.
        /// </summary>
        public void CopyMatchingPropertiesFromMaterial(Material mat) => CopyPropertiesFromMaterial(mat);
        public void Lerp(Material start, Material end, float t)
        {
            // Only the main color is blended here, where Unity's Lerp blends all color and float
            // properties.
            color = Color.Lerp(start.color, end.color, t);
        }
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyStore m_Props = new PropertyStore();
        public bool isEmpty => m_Props.Count == 0;
        public void Clear() => m_Props.Clear();
        static string N(int id) => Shader.NameOf(id);
        public void SetColor(string name, Color value) => m_Props.Set(name, value);
        public void SetColor(int nameID, Color value) => m_Props.Set(N(nameID), value);
        public Color GetColor(string name) => m_Props.Get(name, Color.black);
        public Color GetColor(int nameID) => GetColor(N(nameID));
        public void SetFloat(string name, float value) => m_Props.Set(name, value);
        public void SetFloat(int nameID, float value) => m_Props.Set(N(nameID), value);
        public float GetFloat(string name) => m_Props.Get(name, 0f);
        public float GetFloat(int nameID) => GetFloat(N(nameID));
        public void SetInt(string name, int value) => m_Props.Set(name, (float)value);
        public void SetInt(int nameID, int value) => m_Props.Set(N(nameID), (float)value);
        public void SetInteger(string name, int value) => SetInt(name, value);
        public void SetInteger(int nameID, int value) => SetInt(nameID, value);
        public int GetInt(string name) => (int)m_Props.Get(name, 0f);
        public void SetVector(string name, Vector4 value) => m_Props.Set(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Props.Set(N(nameID), value);
        public Vector4 GetVector(string name) => m_Props.Get(name, Vector4.zero);
        public Vector4 GetVector(int nameID) => GetVector(N(nameID));
        public void SetTexture(string name, Texture value) => m_Props.Set(name, value);
        public void SetTexture(int nameID, Texture value) => m_Props.Set(N(nameID), value);
        public Texture GetTexture(string name) => m_Props.Get<Texture>(name, null);
        public void SetMatrix(string name, Matrix4x4 value) => m_Props.Set(name, value);
        public void SetFloatArray(string name, float[] values) => m_Props.Set(name, values);
        public void SetVectorArray(string name, Vector4[] values) => m_Props.Set(name, values);
        public bool HasProperty(string name) => m_Props.Has(name);
        public bool HasColor(string name) => m_Props.Has(name);
        public bool HasFloat(string name) => m_Props.Has(name);
        internal void CopyFrom(MaterialPropertyBlock other) { m_Props.Clear(); if (other != null) m_Props.CopyFrom(other.m_Props); }
    }
}
