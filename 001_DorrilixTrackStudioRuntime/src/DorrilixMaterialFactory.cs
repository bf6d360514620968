/*
 * Builds the Unity materials for a generated race track so they work under either the Universal
 * Render Pipeline shaders or the older built-in ones. The static factory looks up each shader by
 * name once, caches it in static fields, and writes colour, texture, smoothness and blend settings
 * only where the chosen shader has the matching property. The library's Build method sends the
 * settings' optimization target to the procedural texture factory before generating any texture.
 * It then makes the textures and uses enum switches to pick road, ground, grass and sand variants.
 * Each material it creates is stored in a public field.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixMaterialFactory
    {
        /// <summary>
        /// Null until LitShader is first read. Unity's overloaded null check also treats a
        /// destroyed shader as null, so that case triggers a fresh lookup too.
        /// </summary>
        private static Shader litShader;
        private static Shader unlitShader;

        public static Shader LitShader
        {
            get
            {
                // Shader.Find returns null for a missing shader, so the ?? chain tries the URP Lit
                // shader, then built-in Standard, then legacy Diffuse. If none exists, the field
                // stays null and the lookup repeats on every access.
                if (litShader == null)
                {
                    litShader = Shader.Find("Universal Render Pipeline/Lit")
                             ?? Shader.Find("Standard")
                             ?? Shader.Find("Diffuse");
                }
                return litShader;
            }
        }

        public static Shader UnlitShader
        {
            get
            {
                if (unlitShader == null)
                {
                    // The last fallback is the lit shader, so on a project with neither unlit
                    // shader, "unlit" materials are actually lit.
                    unlitShader = Shader.Find("Universal Render Pipeline/Unlit")
                               ?? Shader.Find("Unlit/Color")
                               ?? LitShader;
                }
                return unlitShader;
            }
        }

        /// <summary>
        /// Smoothness is written to both _Smoothness and _Glossiness because SetFloatIfExists skips
        /// whichever name the shader lacks. One call therefore works on URP Lit and on Standard.
        /// </summary>
        public static Material CreateLit(string name, Color color, float smoothness = 0.2f, float metallic = 0f, bool gpuInstancing = true)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, color);
            SetFloatIfExists(mat, "_Smoothness", smoothness);
            SetFloatIfExists(mat, "_Glossiness", smoothness);
            SetFloatIfExists(mat, "_Metallic", metallic);
            mat.enableInstancing = gpuInstancing;
            return mat;
        }

        /// <summary>
        /// Same steps as CreateLit, plus ApplyBaseMap between colour and smoothness. A null baseMap
        /// yields a plain tinted lit material.
        /// </summary>
        public static Material CreateTextured(string name, Color tint, Texture2D baseMap, float tiling = 1f, float smoothness = 0.2f, float metallic = 0f, bool gpuInstancing = true)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, tint);
            ApplyBaseMap(mat, baseMap, tiling);
            SetFloatIfExists(mat, "_Smoothness", smoothness);
            SetFloatIfExists(mat, "_Glossiness", smoothness);
            SetFloatIfExists(mat, "_Metallic", metallic);
            mat.enableInstancing = gpuInstancing;
            return mat;
        }

        /// <summary>
        /// Unlike the other textured variants, this takes no instancing flag; instancing is always
        /// switched on at the end. Default metallic is 0.4 rather than 0.
        /// </summary>
        public static Material CreateCutout(string name, Color tint, Texture2D baseMap, float tiling = 1f, float cutoff = 0.4f, float smoothness = 0.35f, float metallic = 0.4f)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, tint);
            ApplyBaseMap(mat, baseMap, tiling);
            SetFloatIfExists(mat, "_Smoothness", smoothness);
            SetFloatIfExists(mat, "_Glossiness", smoothness);
            SetFloatIfExists(mat, "_Metallic", metallic);
            if (mat.HasProperty("_AlphaClip"))
            {
                mat.SetFloat("_AlphaClip", 1f);
            }
            if (mat.HasProperty("_Cutoff"))
            {
                mat.SetFloat("_Cutoff", cutoff);
            }
            // The alpha-test keyword is enabled even when the shader has neither _AlphaClip nor
            // _Cutoff.
            mat.EnableKeyword("_ALPHATEST_ON");
            // A _Cull value of 0 is CullMode.Off, so both faces render. doubleSidedGI is set to
            // match, letting back faces also take part in baked lighting.
            if (mat.HasProperty("_Cull"))
            {
                mat.SetFloat("_Cull", 0f);
            }
            mat.doubleSidedGI = true;
            // 2450 is Unity's AlphaTest queue value, so cutout geometry draws after opaque (2000)
            // and before transparent (3000).
            mat.renderQueue = 2450;
            mat.enableInstancing = true;
            return mat;
        }

        /// <summary>
        /// Returns early on a null texture, so tiling is then ignored. Otherwise the same uniform
        /// scale goes to both axes. For example, tiling 4 makes the texture repeat four times
        /// across the 0–1 UV range in U and V.
        /// </summary>
        private static void ApplyBaseMap(Material mat, Texture2D baseMap, float tiling)
        {
            if (baseMap == null)
            {
                return;
            }
            var st = new Vector2(tiling, tiling);
            // The URP name (_BaseMap) and the built-in name (_MainTex) are each written only if
            // present, so either shader family picks up the texture.
            if (mat.HasProperty("_BaseMap"))
            {
                mat.SetTexture("_BaseMap", baseMap);
                mat.SetTextureScale("_BaseMap", st);
            }
            if (mat.HasProperty("_MainTex"))
            {
                mat.SetTexture("_MainTex", baseMap);
                mat.SetTextureScale("_MainTex", st);
            }
            // Also sets the shader's designated main texture and its scale. This covers shaders
            // whose main texture uses neither property name above.
            mat.mainTexture = baseMap;
            mat.mainTextureScale = st;
        }

        /// <summary>
        /// Sets only the colour. No smoothness, metallic or texture is applied.
        /// </summary>
        public static Material CreateUnlit(string name, Color color, bool gpuInstancing = true)
        {
            var mat = new Material(UnlitShader) { name = name };
            SetColor(mat, color);
            mat.enableInstancing = gpuInstancing;
            return mat;
        }

        /// <summary>
        /// Only _Smoothness is written here, not _Glossiness. Instancing is forced on regardless of
        /// any caller preference.
        /// </summary>
        public static Material CreateTransparent(string name, Color color, float smoothness = 0.6f)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, color);
            SetFloatIfExists(mat, "_Smoothness", smoothness);
            // The blend setup runs only when the shader has URP's _Surface property. Otherwise the
            // material keeps the shader's default opaque state.
            if (mat.HasProperty("_Surface"))
            {
                // _Surface 1 selects transparent in URP, and _Blend 0 selects alpha blending. The
                // SrcAlpha / OneMinusSrcAlpha pair mixes by the colour's alpha.
                mat.SetFloat("_Surface", 1f);
                mat.SetFloat("_Blend", 0f);
                mat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                // Depth writes are turned off so this surface does not hide transparent surfaces
                // drawn behind it later in the queue. The keyword swap makes the shader compile
                // its transparent variant.
                mat.SetInt("_ZWrite", 0);
                mat.DisableKeyword("_SURFACE_TYPE_OPAQUE");
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)RenderQueue.Transparent;
            }
            mat.enableInstancing = true;
            return mat;
        }

        /// <summary>
        /// Combines the textured path with the transparent blend block and double-sided culling.
        /// Metallic is fixed at 0.1, and default tiling is 3 rather than 1.
        /// </summary>
        public static Material CreateWater(string name, Color color, Texture2D baseMap, float tiling = 3f, float smoothness = 0.92f)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, color);
            ApplyBaseMap(mat, baseMap, tiling);
            SetFloatIfExists(mat, "_Smoothness", smoothness);
            SetFloatIfExists(mat, "_Glossiness", smoothness);
            SetFloatIfExists(mat, "_Metallic", 0.1f);
            if (mat.HasProperty("_Surface"))
            {
                mat.SetFloat("_Surface", 1f);
                mat.SetFloat("_Blend", 0f);
                mat.SetInt("_SrcBlend", (int)BlendMode.SrcAlpha);
                mat.SetInt("_DstBlend", (int)BlendMode.OneMinusSrcAlpha);
                mat.SetInt("_ZWrite", 0);
                mat.DisableKeyword("_SURFACE_TYPE_OPAQUE");
                mat.EnableKeyword("_SURFACE_TYPE_TRANSPARENT");
                mat.renderQueue = (int)RenderQueue.Transparent;
            }
            if (mat.HasProperty("_Cull"))
            {
                mat.SetFloat("_Cull", 0f);
            }
            mat.doubleSidedGI = true;
            mat.enableInstancing = true;
            return mat;
        }

        /// <summary>
        /// Cached separately from the lit and unlit shaders, with its own three-step fallback that
        /// ends at UnlitShader.
        /// </summary>
        private static Shader _skyDomeShader;

        public static Material CreateSkyDome(string name, Texture2D texture, Color tint)
        {
            if (_skyDomeShader == null)
            {
                _skyDomeShader = Shader.Find("Sprites/Default") ?? Shader.Find("Unlit/Transparent") ?? UnlitShader;
            }
            var mat = new Material(_skyDomeShader) { name = name };
            // The texture is assigned only when the shader has _MainTex and a texture was given. A
            // null texture leaves a flat tinted material.
            if (mat.HasProperty("_MainTex") && texture != null)
            {
                mat.SetTexture("_MainTex", texture);
                mat.mainTexture = texture;
            }
            SetColor(mat, tint);
            mat.enableInstancing = false;
            // Transparent is 3000, so the queue becomes 2950. The dome therefore draws before
            // ordinary transparent materials such as the ones above, which are layered over it.
            mat.renderQueue = (int)RenderQueue.Transparent - 50;
            return mat;
        }

        /// <summary>
        /// Emission is enabled only if the shader has _EmissionColor; otherwise the result is a
        /// plain lit material in the given colour.
        /// </summary>
        public static Material CreateEmissive(string name, Color color, float intensity = 2f)
        {
            var mat = new Material(LitShader) { name = name };
            SetColor(mat, color);
            if (mat.HasProperty("_EmissionColor"))
            {
                mat.EnableKeyword("_EMISSION");
                mat.globalIlluminationFlags = MaterialGlobalIlluminationFlags.RealtimeEmissive;
                // LinearToGammaSpace(1) is 1, so intensity 1 leaves the colour unchanged, and
                // larger values brighten it. Multiplying a Color by a float scales all four
                // channels, alpha included.
                mat.SetColor("_EmissionColor", color * Mathf.LinearToGammaSpace(intensity));
            }
            mat.enableInstancing = true;
            return mat;
        }

        /// <summary>
        /// Writes _BaseColor for URP and _Color for built-in shaders. If a shader has neither
        /// property, the colour is silently not applied.
        /// </summary>
        private static void SetColor(Material mat, Color color)
        {
            if (mat.HasProperty("_BaseColor"))
            {
                mat.SetColor("_BaseColor", color);
            }
            if (mat.HasProperty("_Color"))
            {
                mat.SetColor("_Color", color);
            }
        }

        /// <summary>
        /// Lets one call serve shaders that name a property differently. A missing property is
        /// simply skipped rather than written.
        /// </summary>
        private static void SetFloatIfExists(Material mat, string prop, float value)
        {
            if (mat.HasProperty(prop))
            {
                mat.SetFloat(prop, value);
            }
        }
    }

    /// <summary>
    /// Holds one material per track surface. An instance made with new has every field null; only
    /// Build fills them.
    /// </summary>
    public class DorrilixMaterialLibrary
    {
        public Material MainAsphalt;
        public Material BrakingAsphalt;
        public Material RubberLine;
        public Material WetRoad;
        public Material PitAsphalt;
        public Material KerbRed;
        public Material KerbWhite;
        public Material RaceLineWhite;
        public Material Barrier;
        public Material Concrete;
        public Material Fence;
        public Material TireWall;
        public Material Building;
        public Material Grandstand;
        public Material Metal;
        public Material Sponsor;
        public Material StartLightHousing;
        public Material OffRoadGround;
        public Material Gravel;
        public Material Grass;
        public Material Rock;
        public Material Tree;
        public Material Crowd;

        /// <summary>
        /// Each call creates new textures and materials; nothing is cached between calls. Within
        /// one call, some textures are shared by several materials: asphalt by WetRoad and two road
        /// styles, concrete by Concrete, Grandstand and ConcreteSlab, and metal by Barrier and
        /// Metal.
        /// </summary>
        public static DorrilixMaterialLibrary Build(DorrilixFormulaTrackSettings settings)
        {
            var lib = new DorrilixMaterialLibrary();
            // Called before any texture is generated, so every texture in this call is made after
            // the optimization target has been passed on.
            DorrilixProceduralTextureFactory.SetQuality(settings.optimizationTarget);

            var white = Color.white;
            var asphaltTex = DorrilixProceduralTextureFactory.Asphalt();
            var concreteTex = DorrilixProceduralTextureFactory.Concrete();
            var metalTex = DorrilixProceduralTextureFactory.Metal();
            var facadeTex = DorrilixProceduralTextureFactory.Facade();

            lib.MainAsphalt = BuildRoadSurface(settings.roadSurfaceStyle, asphaltTex, concreteTex);
            // The braking zone always uses its own dark asphalt texture, whatever road style is
            // chosen.
            lib.BrakingAsphalt = DorrilixMaterialFactory.CreateTextured("Dorrilix_BrakingZone", new Color(0.7f, 0.7f, 0.72f), DorrilixProceduralTextureFactory.DarkAsphalt(), 4f, 0.28f);
            lib.RubberLine = DorrilixMaterialFactory.CreateLit("Dorrilix_RubberLine", new Color(0.05f, 0.05f, 0.05f), 0.35f);
            lib.WetRoad = DorrilixMaterialFactory.CreateTextured("Dorrilix_WetRoad", new Color(0.7f, 0.72f, 0.78f), asphaltTex, 4f, 0.88f, 0.1f);
            lib.PitAsphalt = DorrilixMaterialFactory.CreateTextured("Dorrilix_PitAsphalt", white, DorrilixProceduralTextureFactory.PitAsphalt(), 4f, 0.35f);
            lib.KerbRed = DorrilixMaterialFactory.CreateLit("Dorrilix_KerbRed", new Color(0.75f, 0.1f, 0.1f), 0.35f);
            lib.KerbWhite = DorrilixMaterialFactory.CreateLit("Dorrilix_KerbWhite", new Color(0.9f, 0.9f, 0.9f), 0.35f);
            lib.RaceLineWhite = DorrilixMaterialFactory.CreateLit("Dorrilix_LineWhite", new Color(0.95f, 0.95f, 0.95f), 0.1f);

            lib.Barrier = DorrilixMaterialFactory.CreateTextured("Dorrilix_Barrier", new Color(0.88f, 0.88f, 0.9f), metalTex, 1.5f, 0.55f, 0.7f);
            lib.Concrete = DorrilixMaterialFactory.CreateTextured("Dorrilix_Concrete", white, concreteTex, 1.5f, 0.08f);
            lib.Fence = DorrilixMaterialFactory.CreateCutout("Dorrilix_Fence", new Color(0.55f, 0.57f, 0.6f), DorrilixProceduralTextureFactory.ChainLink(), 6f, 0.4f, 0.4f, 0.5f);
            lib.TireWall = DorrilixMaterialFactory.CreateTextured("Dorrilix_TireWall", white, DorrilixProceduralTextureFactory.Rubber(), 2f, 0.18f);
            lib.Building = DorrilixMaterialFactory.CreateTextured("Dorrilix_Building", white, facadeTex, 3f, 0.35f, 0.1f);
            lib.Grandstand = DorrilixMaterialFactory.CreateTextured("Dorrilix_Grandstand", new Color(0.55f, 0.58f, 0.66f), concreteTex, 2f, 0.15f);
            lib.Metal = DorrilixMaterialFactory.CreateTextured("Dorrilix_Metal", white, metalTex, 1f, 0.6f, 0.8f);
            lib.Sponsor = DorrilixMaterialFactory.CreateLit("Dorrilix_Sponsor", new Color(0.9f, 0.9f, 0.95f), 0.1f);
            lib.StartLightHousing = DorrilixMaterialFactory.CreateLit("Dorrilix_StartLightHousing", new Color(0.05f, 0.05f, 0.05f), 0.2f);

            Color baseGroundColor;
            // Coastal and any other unlisted environment take the default colour. The desert
            // colour is never used, because desert goes through the sand branch below, which
            // ignores baseGroundColor.
            switch (settings.environment)
            {
                case DorrilixEnvironmentType.Desert: baseGroundColor = new Color(0.76f, 0.66f, 0.42f); break;
                case DorrilixEnvironmentType.Forest: baseGroundColor = new Color(0.22f, 0.44f, 0.18f); break;
                case DorrilixEnvironmentType.City: baseGroundColor = new Color(0.55f, 0.55f, 0.55f); break;
                case DorrilixEnvironmentType.Snow: baseGroundColor = new Color(0.9f, 0.92f, 0.95f); break;
                case DorrilixEnvironmentType.Mountain: baseGroundColor = new Color(0.45f, 0.42f, 0.38f); break;
                default: baseGroundColor = new Color(0.72f, 0.68f, 0.5f); break;
            }

            var grassColor = GrassColor(settings.grassStyle);
            // Desert and Coastal get a sand texture from the sand style at tiling 18. Forest uses
            // the ground colour both to make the grass texture and as the tint, at tiling 12.
            // Every other environment uses a white tint at tiling 14.
            bool sandyEnv = settings.environment == DorrilixEnvironmentType.Desert || settings.environment == DorrilixEnvironmentType.Coastal;
            bool forestEnv = settings.environment == DorrilixEnvironmentType.Forest;

            if (sandyEnv)
            {
                Color sColor; float ripple, grain;
                // The out values come from the sand style alone. For example, RippledDunes gives
                // ripple 0.85 and grain 0.05 for the texture.
                SandParams(settings.sandStyle, out sColor, out ripple, out grain);
                lib.OffRoadGround = DorrilixMaterialFactory.CreateTextured("Dorrilix_OffRoad", white,
                    DorrilixProceduralTextureFactory.Sand(sColor, ripple, grain), 18f, 0.05f);
            }
            else if (forestEnv)
            {
                lib.OffRoadGround = DorrilixMaterialFactory.CreateTextured("Dorrilix_OffRoad", baseGroundColor,
                    DorrilixProceduralTextureFactory.Grass(baseGroundColor), 12f, 0.08f);
            }
            else
            {
                lib.OffRoadGround = DorrilixMaterialFactory.CreateTextured("Dorrilix_OffRoad", white,
                    DorrilixProceduralTextureFactory.Grass(baseGroundColor), 14f, 0.08f);
            }

            // Gravel, Rock and Crowd do not depend on settings beyond the quality set earlier.
            lib.Gravel = DorrilixMaterialFactory.CreateTextured("Dorrilix_Gravel", white, DorrilixProceduralTextureFactory.Gravel(), 8f, 0.1f);
            // Uses the grass style, unlike OffRoadGround, whose grass texture is coloured by the
            // environment instead.
            lib.Grass = DorrilixMaterialFactory.CreateTextured("Dorrilix_Grass", white, DorrilixProceduralTextureFactory.Grass(grassColor), 10f, 0.08f);
            lib.Rock = DorrilixMaterialFactory.CreateTextured("Dorrilix_Rock", white, DorrilixProceduralTextureFactory.Rock(), 1.5f, 0.1f);
            // Trees get an untextured green lit material.
            lib.Tree = DorrilixMaterialFactory.CreateLit("Dorrilix_Tree", new Color(0.16f, 0.34f, 0.14f), 0.1f);
            lib.Crowd = DorrilixMaterialFactory.CreateTextured("Dorrilix_Crowd", white, DorrilixProceduralTextureFactory.Crowd(), 1f, 0.1f);
            return lib;
        }

        /// <summary>
        /// Every style creates a material with the same name, "Dorrilix_Asphalt", so the name does
        /// not show which style was chosen. Unknown styles fall back to the default asphalt texture
        /// with a white tint.
        /// </summary>
        private static Material BuildRoadSurface(DorrilixRoadSurfaceStyle style, Texture2D asphaltTex, Texture2D concreteTex)
        {
            Color white = Color.white;
            // SmoothModern and RedTarmac reuse the shared asphalt texture and differ only by tint
            // and smoothness. DarkTarmac and WeatheredAsphalt each generate a fresh texture.
            switch (style)
            {
                case DorrilixRoadSurfaceStyle.DarkTarmac:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", white, DorrilixProceduralTextureFactory.DarkAsphalt(), 4f, 0.30f);
                case DorrilixRoadSurfaceStyle.WeatheredAsphalt:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", white, DorrilixProceduralTextureFactory.WeatheredAsphalt(), 4f, 0.2f);
                case DorrilixRoadSurfaceStyle.SmoothModern:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", new Color(0.85f, 0.87f, 0.92f), asphaltTex, 4f, 0.6f);
                case DorrilixRoadSurfaceStyle.ConcreteSlab:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", new Color(0.9f, 0.9f, 0.9f), concreteTex, 3f, 0.16f);
                case DorrilixRoadSurfaceStyle.RedTarmac:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", new Color(1f, 0.42f, 0.34f), asphaltTex, 4f, 0.32f);
                default:
                    return DorrilixMaterialFactory.CreateTextured("Dorrilix_Asphalt", white, asphaltTex, 4f, 0.32f);
            }
        }

        /// <summary>
        /// Any unlisted style, including the enum's remaining values, returns the default green.
        /// </summary>
        public static Color GrassColor(DorrilixGrassStyle style)
        {
            switch (style)
            {
                case DorrilixGrassStyle.Meadow: return new Color(0.34f, 0.5f, 0.2f);
                case DorrilixGrassStyle.DrySavanna: return new Color(0.55f, 0.52f, 0.28f);
                case DorrilixGrassStyle.SportsTurf: return new Color(0.12f, 0.5f, 0.16f);
                case DorrilixGrassStyle.Autumn: return new Color(0.45f, 0.38f, 0.16f);
                default: return new Color(0.2f, 0.42f, 0.16f);
            }
        }

        /// <summary>
        /// All three outputs are assigned in every case, including the default, as out parameters
        /// require. CoarseSand has the largest grain (0.18), and RippledDunes the strongest ripple
        /// (0.85).
        /// </summary>
        public static void SandParams(DorrilixSandStyle style, out Color color, out float ripple, out float grain)
        {
            switch (style)
            {
                case DorrilixSandStyle.RippledDunes: color = new Color(0.82f, 0.71f, 0.47f); ripple = 0.85f; grain = 0.05f; break;
                case DorrilixSandStyle.PaleBeach: color = new Color(0.87f, 0.83f, 0.68f); ripple = 0.2f; grain = 0.04f; break;
                case DorrilixSandStyle.RedDesert: color = new Color(0.68f, 0.38f, 0.24f); ripple = 0.45f; grain = 0.06f; break;
                case DorrilixSandStyle.CoarseSand: color = new Color(0.72f, 0.64f, 0.46f); ripple = 0.15f; grain = 0.18f; break;
                default: color = new Color(0.8f, 0.7f, 0.46f); ripple = 0.35f; grain = 0.05f; break;
            }
        }
    }
}
