/*
 * Stores quality settings as an asset and provides factory presets per target. CreateDefault
 * builds an in-memory instance and overwrites every tuning field from the chosen target. Any
 * target other than Mobile or PC falls to the Balanced values, which equal the field initializers.
 * PropDensityScalar combines a per-track density choice with this profile's prop multiplier. The
 * extension class supplies a display label and a description for each target.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Creates the asset from the editor's Create menu under the VelleVel submenu.
    /// </summary>
    [CreateAssetMenu(fileName = "DorrilixOptimizationProfile", menuName = "VelleVel/Optimization Profile", order = 40)]
    public class DorrilixOptimizationProfile : ScriptableObject
    {
        /// <summary>
        /// DorrilixOptimizationManager.Apply checks this against Mobile. That decides whether
        /// particles get capped and what the lighting optimizer receives as its third argument.
        /// </summary>
        public DorrilixOptimizationTarget target = DorrilixOptimizationTarget.Balanced;

        [Header("Lighting")]
        [Tooltip("Shadow draw distance in metres.")]
        public float shadowDistance = 90f;
        /// <summary>
        /// Passed to the lighting optimizer by DorrilixOptimizationManager.Apply.
        /// </summary>
        [Tooltip("Maximum number of extra realtime lights (floodlights etc.) allowed.")]
        public int maxRealtimeLights = 16;

        [Header("Particles & Effects")]
        [Range(0.1f, 2f)] public float particleMultiplier = 1f;
        public bool allowLayeredRain = true;
        public bool postProcessingEnabled = true;
        public bool reflectionProbesEnabled = true;

        [Header("Props & Meshes")]
        [Range(0.1f, 2f)] public float propDensityMultiplier = 1f;
        /// <summary>
        /// Passed to every LOD that DorrilixOptimizationManager adds to props and grandstands.
        /// </summary>
        [Range(0.5f, 3f)] public float lodDistanceMultiplier = 1f;
        public bool staticBatchingEnabled = true;
        public bool gpuInstancingEnabled = true;
        public bool addLodGroups = true;

        [Header("Textures")]
        public int textureMaxSize = 2048;

        public static DorrilixOptimizationProfile CreateDefault(DorrilixOptimizationTarget target = DorrilixOptimizationTarget.Balanced)
        {
            // CreateInstance makes an object in memory only; nothing is written as an asset unless
            // the caller saves it.
            var profile = CreateInstance<DorrilixOptimizationProfile>();
            profile.target = target;

            switch (target)
            {
                case DorrilixOptimizationTarget.Mobile:
                    profile.shadowDistance = 40f;
                    profile.maxRealtimeLights = 4;
                    profile.particleMultiplier = 0.35f;
                    profile.allowLayeredRain = false;
                    profile.postProcessingEnabled = false;
                    profile.reflectionProbesEnabled = false;
                    profile.propDensityMultiplier = 0.5f;
                    profile.lodDistanceMultiplier = 0.7f;
                    profile.staticBatchingEnabled = true;
                    profile.gpuInstancingEnabled = true;
                    profile.addLodGroups = true;
                    profile.textureMaxSize = 1024;
                    break;

                case DorrilixOptimizationTarget.PC:
                    profile.shadowDistance = 180f;
                    profile.maxRealtimeLights = 40;
                    profile.particleMultiplier = 1.4f;
                    profile.allowLayeredRain = true;
                    profile.postProcessingEnabled = true;
                    profile.reflectionProbesEnabled = true;
                    profile.propDensityMultiplier = 1.3f;
                    profile.lodDistanceMultiplier = 1.5f;
                    profile.staticBatchingEnabled = true;
                    profile.gpuInstancingEnabled = true;
                    profile.addLodGroups = true;
                    profile.textureMaxSize = 2048;
                    break;

                // Balanced and any other value land here with the same numbers as the field
                // initializers. CreateDefault() with no argument therefore matches a freshly
                // created asset.
                default:
                    profile.shadowDistance = 90f;
                    profile.maxRealtimeLights = 16;
                    profile.particleMultiplier = 1f;
                    profile.allowLayeredRain = true;
                    profile.postProcessingEnabled = true;
                    profile.reflectionProbesEnabled = true;
                    profile.propDensityMultiplier = 1f;
                    profile.lodDistanceMultiplier = 1f;
                    profile.staticBatchingEnabled = true;
                    profile.gpuInstancingEnabled = true;
                    profile.addLodGroups = true;
                    profile.textureMaxSize = 2048;
                    break;
            }

            return profile;
        }

        /// <summary>
        /// Low maps to 0.5, High to 1.5, and anything else to 1.0, then the result is scaled by
        /// propDensityMultiplier. Examples: High with the PC preset gives 1.5 × 1.3 = 1.95, and Low
        /// with the Mobile preset gives 0.5 × 0.5 = 0.25.
        /// </summary>
        public float PropDensityScalar(DorrilixPropDensity density)
        {
            float baseScalar = density switch
            {
                DorrilixPropDensity.Low => 0.5f,
                DorrilixPropDensity.High => 1.5f,
                _ => 1.0f,
            };
            return baseScalar * propDensityMultiplier;
        }
    }

    public static class DorrilixOptimizationTargetExtensions
    {
        /// <summary>
        /// Unlisted targets get the Balanced label, matching the CreateDefault fallback.
        /// </summary>
        public static string DisplayName(this DorrilixOptimizationTarget target) => target switch
        {
            DorrilixOptimizationTarget.Mobile => "Mobile (lightweight)",
            DorrilixOptimizationTarget.PC => "PC (high quality)",
            _ => "Balanced",
        };

        public static string Description(this DorrilixOptimizationTarget target) => target switch
        {
            DorrilixOptimizationTarget.Mobile => "Fewer props, low particle counts, aggressive LODs, few realtime lights.",
            DorrilixOptimizationTarget.PC => "More props, richer particles, longer shadow/LOD distances, more lights.",
            _ => "A sensible middle ground that runs well on most hardware.",
        };
    }
}
