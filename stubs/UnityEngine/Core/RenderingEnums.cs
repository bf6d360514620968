// Stands in for Unity's UnityEngine.Rendering types that the code names (enums, DebugUI, GraphicsSettings): values only.
using System;

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum BlendMode { Zero = 0, One = 1, DstColor = 2, SrcColor = 3, OneMinusDstColor = 4, SrcAlpha = 5, OneMinusSrcColor = 6, DstAlpha = 7, OneMinusDstAlpha = 8, SrcAlphaSaturate = 9, OneMinusSrcAlpha = 10 }
    public enum BlendOp { Add, Subtract, ReverseSubtract, Min, Max }
    public enum CompareFunction { Disabled, Never, Less, Equal, LessEqual, Greater, NotEqual, GreaterEqual, Always }
    public enum CullMode { Off, Front, Back }
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3, Custom = 4 }
    public enum DefaultReflectionMode { Skybox, Custom }
    public enum RenderQueue { Background = 1000, Geometry = 2000, AlphaTest = 2450, GeometryLast = 2500, Transparent = 3000, Overlay = 4000 }
    public enum ReflectionProbeUsage { Off, BlendProbes, BlendProbesAndSkybox, Simple }
    public enum ReflectionProbeMode { Baked, Realtime, Custom }
    public enum ReflectionProbeRefreshMode { OnAwake, EveryFrame, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces, NoTimeSlicing }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
    public enum LightProbeUsage { Off = 0, BlendProbes = 1, UseProxyVolume = 2, CustomProvided = 4 }
    public enum IndexFormat { UInt16, UInt32 }
    [Flags] public enum MeshUpdateFlags { Default = 0, DontValidateIndices = 1, DontResetBoneBounds = 2, DontNotifyMeshUsers = 4, DontRecalculateBounds = 8 }
    public enum LightShadowResolution { FromQualitySettings = -1, Low, Medium, High, VeryHigh }
    public enum OpaqueSortMode { Default, FrontToBack, NoDistanceSort }
    public enum GraphicsDeviceType { OpenGL2 = 0, Direct3D11 = 2, Null = 4, OpenGLES3 = 11, Metal = 16, OpenGLCore = 17, Direct3D12 = 18, Vulkan = 21 }
    public enum ShadowSamplingMode { CompareDepths, RawDepth, None }
    public enum LightEvent { BeforeShadowMap, AfterShadowMap }
    public enum CameraEvent { BeforeDepthTexture, AfterDepthTexture, BeforeForwardOpaque = 6, AfterForwardOpaque = 7, BeforeImageEffects = 18, AfterImageEffects = 19, AfterEverything = 20 }

    public static class DebugUI { }

    public abstract class RenderPipelineAsset : ScriptableObject { }

    public static class GraphicsSettings
    {
        public static RenderPipelineAsset renderPipelineAsset { get; set; }
        public static RenderPipelineAsset defaultRenderPipeline { get; set; }
        /// <summary>
        /// The asset set here is preferred over the quality level's asset, the reverse of Unity,
        /// where QualitySettings.renderPipeline wins over the default pipeline.
        /// </summary>
        public static RenderPipelineAsset currentRenderPipeline => renderPipelineAsset ?? QualitySettings.renderPipeline;
        public static bool lightsUseLinearIntensity { get; set; } = true;
        public static bool useScriptableRenderPipelineBatching { get; set; } = true;
        public static TransparencySortMode transparencySortMode { get; set; }
    }

    public struct SphericalHarmonicsL2
    {
        /// <summary>
        /// Both methods are empty and the struct holds no coefficients, unlike Unity's, which
        /// stores and adds up the lighting terms.
        /// </summary>
        public void Clear() { }
        public void AddAmbientLight(Color color) { }
    }
}

namespace UnityEngine
{
    public enum TransparencySortMode { Default, Perspective, Orthographic, CustomAxis }
    public enum ColorSpace { Uninitialized = -1, Gamma = 0, Linear = 1 }
}
