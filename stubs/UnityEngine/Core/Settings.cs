// Stands in for Unity's RenderSettings, QualitySettings, LODGroup/LOD, ReflectionProbe, DynamicGI, Graphics, LightmapSettings: values kept.
using System;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum ShadowQuality { Disable, HardOnly, All }
    public enum ShadowResolution { Low, Medium, High, VeryHigh }
    public enum ShadowProjection { CloseFit, StableFit }
    public enum ShadowmaskMode { Shadowmask, DistanceShadowmask }
    public enum AnisotropicFiltering { Disable, Enable, ForceEnable }
    public enum SkinWeights { None = 0, OneBone = 1, TwoBones = 2, FourBones = 4, Unlimited = 255 }
    public enum LODFadeMode { None, CrossFade, SpeedTree }
    public enum QualityLevel { Fastest, Fast, Simple, Good, Beautiful, Fantastic }

    public static class RenderSettings
    {
        public static bool fog { get; set; }
        public static FogMode fogMode { get; set; } = FogMode.ExponentialSquared;
        public static Color fogColor { get; set; } = new Color(0.5f, 0.5f, 0.5f, 1f);
        public static float fogDensity { get; set; } = 0.01f;
        public static float fogStartDistance { get; set; }
        public static float fogEndDistance { get; set; } = 300f;
        public static AmbientMode ambientMode { get; set; } = AmbientMode.Skybox;
        public static Color ambientSkyColor { get; set; } = new Color(0.212f, 0.227f, 0.259f, 1f);
        public static Color ambientEquatorColor { get; set; } = new Color(0.114f, 0.125f, 0.133f, 1f);
        public static Color ambientGroundColor { get; set; } = new Color(0.047f, 0.043f, 0.035f, 1f);
        public static Color ambientLight { get => ambientSkyColor; set => ambientSkyColor = value; }
        public static float ambientIntensity { get; set; } = 1f;
        public static SphericalHarmonicsL2 ambientProbe { get; set; }
        public static Color subtractiveShadowColor { get; set; } = new Color(0.42f, 0.478f, 0.627f, 1f);
        public static Material skybox { get; set; }
        public static Light sun { get; set; }
        public static float reflectionIntensity { get; set; } = 1f;
        public static int reflectionBounces { get; set; } = 1;
        public static DefaultReflectionMode defaultReflectionMode { get; set; }
        public static int defaultReflectionResolution { get; set; } = 128;
        public static Texture customReflectionTexture { get; set; }
        [Obsolete] public static Cubemap customReflection { get; set; }
        public static float haloStrength { get; set; } = 0.5f;
        public static float flareStrength { get; set; } = 1f;
        public static float flareFadeSpeed { get; set; } = 3f;
    }

    public static class QualitySettings
    {
        // the game's quality levels, as its callers index and name them (the settings dropdowns map Very Low..Ultra to
        // levels 4, 0, 1, 2, 3; DeviceQualityAdvisor looks the levels up by these names); the highest is the default
        static readonly string[] s_Names = { "Mobile_Low", "Mobile_Medium", "Mobile_High", "Mobile_Ultra", "Mobile_VeryLow" };
        static int s_Level = 3;

        public static string[] names => (string[])s_Names.Clone();
        public static int count => s_Names.Length;
        public static int GetQualityLevel() => s_Level;
        public static void SetQualityLevel(int index) => SetQualityLevel(index, true);
        public static void SetQualityLevel(int index, bool applyExpensiveChanges)
        {
            int old = s_Level;
            s_Level = Math.Max(0, Math.Min(s_Names.Length - 1, index));
            if (old != s_Level) activeQualityLevelChanged?.Invoke(old, s_Level);
        }
        public static event Action<int, int> activeQualityLevelChanged;
        public static void IncreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level + 1);
        public static void DecreaseLevel(bool applyExpensiveChanges = false) => SetQualityLevel(s_Level - 1);
        /// <summary>
        /// The index is ignored and the current pipeline asset is returned, unlike Unity, which
        /// gives the asset of that quality level.
        /// </summary>
        public static RenderPipelineAsset GetRenderPipelineAssetAt(int index) => renderPipeline;

        public static int vSyncCount { get; set; } = 1;
        public static float shadowDistance { get; set; } = 150f;
        public static ShadowQuality shadows { get; set; } = ShadowQuality.All;
        public static ShadowResolution shadowResolution { get; set; } = ShadowResolution.High;
        public static ShadowProjection shadowProjection { get; set; } = ShadowProjection.StableFit;
        public static int shadowCascades { get; set; } = 4;
        public static float shadowNearPlaneOffset { get; set; } = 3f;
        public static ShadowmaskMode shadowmaskMode { get; set; } = ShadowmaskMode.DistanceShadowmask;
        public static float lodBias { get; set; } = 2f;
        public static int maximumLODLevel { get; set; }
        public static int antiAliasing { get; set; }
        public static AnisotropicFiltering anisotropicFiltering { get; set; } = AnisotropicFiltering.Enable;
        public static int pixelLightCount { get; set; } = 4;
        public static bool softParticles { get; set; } = true;
        public static bool softVegetation { get; set; } = true;
        public static bool realtimeReflectionProbes { get; set; } = true;
        public static bool billboardsFaceCameraPosition { get; set; } = true;
        public static int globalTextureMipmapLimit { get; set; }
        [Obsolete] public static int masterTextureLimit { get => globalTextureMipmapLimit; set => globalTextureMipmapLimit = value; }
        public static int particleRaycastBudget { get; set; } = 4096;
        public static int asyncUploadTimeSlice { get; set; } = 2;
        public static int asyncUploadBufferSize { get; set; } = 16;
        public static SkinWeights skinWeights { get; set; } = SkinWeights.FourBones;
        public static bool streamingMipmapsActive { get; set; }
        public static float streamingMipmapsMemoryBudget { get; set; } = 512f;
        public static float resolutionScalingFixedDPIFactor { get; set; } = 1f;
        public static RenderPipelineAsset renderPipeline { get; set; }
        /// <summary>
        /// Both color spaces are fixed at Linear, while Unity reports the project's setting.
        /// </summary>
        public static ColorSpace activeColorSpace => ColorSpace.Linear;
        public static ColorSpace desiredColorSpace => ColorSpace.Linear;
        public static int maxQueuedFrames { get; set; } = 2;
        public static float terrainDetailDensityScale { get; set; } = 1f;
    }

    public struct LOD
    {
        public float screenRelativeTransitionHeight;
        public float fadeTransitionWidth;
        public Renderer[] renderers;
        public LOD(float screenRelativeTransitionHeight, Renderer[] renderers)
        {
            this.screenRelativeTransitionHeight = screenRelativeTransitionHeight;
            this.renderers = renderers;
            fadeTransitionWidth = 0f;
        }
    }

    public sealed class LODGroup : Component
    {
        LOD[] m_LODs = Array.Empty<LOD>();
        public bool enabled { get; set; } = true;
        public Vector3 localReferencePoint { get; set; }
        public float size { get; set; } = 1f;
        public int lodCount => m_LODs.Length;
        public LODFadeMode fadeMode { get; set; }
        public bool animateCrossFading { get; set; }
        public static float crossFadeAnimationDuration { get; set; } = 0.5f;
        public LOD[] GetLODs() => (LOD[])m_LODs.Clone();
        public void SetLODs(LOD[] lods) { m_LODs = lods == null ? Array.Empty<LOD>() : (LOD[])lods.Clone(); }
        public void RecalculateBounds()
        {
            var rs = m_LODs.Where(l => l.renderers != null).SelectMany(l => l.renderers).Where(r => r != null).ToArray();
            if (rs.Length == 0) return;
            var b = rs[0].bounds;
            foreach (var r in rs) b.Encapsulate(r.bounds);
            localReferencePoint = transform.InverseTransformPoint(b.center);
            size = Mathf.Max(b.size.x, b.size.y, b.size.z);
        }
        /// <summary>
        /// This does nothing, while Unity forces the group to show the given LOD level.
        /// </summary>
        public void ForceLOD(int index) { }
    }

    public sealed class ReflectionProbe : Behaviour
    {
        public ReflectionProbeMode mode { get; set; } = ReflectionProbeMode.Baked;
        public ReflectionProbeRefreshMode refreshMode { get; set; } = ReflectionProbeRefreshMode.OnAwake;
        public ReflectionProbeTimeSlicingMode timeSlicingMode { get; set; }
        public ReflectionProbeClearFlags clearFlags { get; set; } = ReflectionProbeClearFlags.Skybox;
        public Vector3 size { get; set; } = new Vector3(10f, 10f, 10f);
        public Vector3 center { get; set; }
        public int resolution { get; set; } = 128;
        public float intensity { get; set; } = 1f;
        public bool boxProjection { get; set; }
        public int importance { get; set; } = 1;
        public bool hdr { get; set; } = true;
        public float blendDistance { get; set; } = 1f;
        public Color backgroundColor { get; set; }
        public int cullingMask { get; set; } = -1;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float shadowDistance { get; set; } = 100f;
        public bool renderDynamicObjects { get; set; }
        public Texture customBakedTexture { get; set; }
        public Texture bakedTexture { get; set; }
        public Texture realtimeTexture { get; set; }
        public Texture texture => customBakedTexture ?? bakedTexture;
        public Bounds bounds => new Bounds(transform.position + center, size);
        int m_Renders;
        public int RenderProbe() => RenderProbe(null);
        /// <summary>
        /// Nothing is rendered: each call only returns the next count as its id, and
        /// IsFinishedRendering reports every id as done.
        /// </summary>
        public int RenderProbe(RenderTexture targetTexture) => ++m_Renders;
        public bool IsFinishedRendering(int renderId) => true;
        public void Reset() { }
    }

    public static class DynamicGI
    {
        public static float indirectScale { get; set; } = 1f;
        public static float updateThreshold { get; set; } = 1f;
        public static bool synchronousMode { get; set; }
        /// <summary>
        /// isConverged is fixed at true and the methods below do nothing, unlike Unity, which
        /// updates realtime global illumination.
        /// </summary>
        public static bool isConverged => true;
        public static void UpdateEnvironment() { }
        public static void SetEmissive(Renderer renderer, Color color) { }
        public static void SetEnvironmentData(float[] input) { }
    }

    public static class Graphics
    {
        // a stretched (bilinear) copy of the source's pixels into the render texture; materials are not run
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, Vector2.one, Vector2.zero);
        public static void Blit(Texture source, RenderTexture dest, Material mat) => Blit(source, dest, Vector2.one, Vector2.zero);
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass) => Blit(source, dest, Vector2.one, Vector2.zero);
        /// <summary>
        /// This does nothing here, while Unity copies the source into the active render target
        /// through the material.
        /// </summary>
        public static void Blit(Texture source, Material mat) { }
        public static void Blit(Texture source, RenderTexture dest, Vector2 scale, Vector2 offset)
        {
            if (dest == null || source == null) return;
            var px = dest.Pixels;
            int w = dest.width, h = dest.height;
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                {
                    float u = (x + 0.5f) / w * scale.x + offset.x, v = (y + 0.5f) / h * scale.y + offset.y;
                    px[y * w + x] = source is Texture2D t2 ? t2.Sample(u, v) : source is RenderTexture rt ? rt.Sample(u, v) : new Color32(0, 0, 0, 255);
                }
            dest.IncrementUpdateCount();
        }
        public static void CopyTexture(Texture src, Texture dst)
        {
            // Mismatched sizes are skipped without a message, and a copy from one render texture
            // to another does nothing, while Unity copies any matching pair and logs an error on a
            // mismatch.
            if (src == null || dst == null || src.width != dst.width || src.height != dst.height) return;
            if (src is Texture2D s && dst is Texture2D d) Array.Copy(s.m_Pixels, d.m_Pixels, d.m_Pixels.Length);
            else if (src is Texture2D s2 && dst is RenderTexture r) Array.Copy(s2.m_Pixels, r.Pixels, r.Pixels.Length);
            else if (src is RenderTexture r2 && dst is Texture2D d2) Array.Copy(r2.Pixels, d2.m_Pixels, d2.m_Pixels.Length);
        }
        public static bool ConvertTexture(Texture src, Texture dst)
        {
            if (src == null || dst == null) return false;
            if (dst is RenderTexture rt) { Blit(src, rt); return true; }
            if (dst is Texture2D d)
            {
                var tmp = new RenderTexture(d.width, d.height, 0);
                Blit(src, tmp);
                Array.Copy(tmp.Pixels, d.m_Pixels, d.m_Pixels.Length);
                return true;
            }
            return false;
        }
        /// <summary>
        /// The draw calls below do nothing, unlike Unity, which queues the mesh or texture for
        /// drawing.
        /// </summary>
        public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer) { }
        public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer) { }
        public static void DrawMeshInstanced(Mesh mesh, int submeshIndex, Material material, Matrix4x4[] matrices) { }
        public static void DrawTexture(Rect screenRect, Texture texture) { }
        public static void SetRenderTarget(RenderTexture rt) { RenderTexture.active = rt; }
        public static GraphicsDeviceType activeTier => GraphicsDeviceType.Null;
    }

    public static class LightmapSettings
    {
        public static LightmapData[] lightmaps { get; set; } = Array.Empty<LightmapData>();
        public static LightmapsMode lightmapsMode { get; set; }
    }
    public enum LightmapsMode { NonDirectional, CombinedDirectional }
    public sealed class LightmapData
    {
        public Texture2D lightmapColor { get; set; }
        public Texture2D lightmapDir { get; set; }
        public Texture2D shadowMask { get; set; }
    }
}
