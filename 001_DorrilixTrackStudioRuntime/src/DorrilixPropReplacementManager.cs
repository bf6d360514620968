using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Marker for procedurally generated level props (kerbs, barriers, road slivers,
    /// spectator stands, marshal/service clutter), so they can be found and
    /// replaced by category. <see cref="isMaterialSlot"/> flags slots where only
    /// the material should change (road/kerb), leaving the generated object in place.
    /// </summary>
    public class DorrilixGeneratedProp : MonoBehaviour
    {
        public DorrilixReplacementCategory category;
        [Tooltip("True for material-only slots (road, kerb) where we swap materials rather than the object.")]
        public bool isMaterialSlot;

        /// <summary>
        /// Idempotent: reuses an existing marker and overwrites both fields, so re-tagging never
        /// adds a second component. A null object returns null.
        /// </summary>
        public static DorrilixGeneratedProp Tag(GameObject go, DorrilixReplacementCategory category,
                                            bool materialSlot = false)
        {
            if (go == null) return null;
            var tag = go.GetComponent<DorrilixGeneratedProp>();
            if (tag == null) tag = go.AddComponent<DorrilixGeneratedProp>();
            tag.category = category;
            tag.isMaterialSlot = materialSlot;
            return tag;
        }
    }

    /// <summary>
    /// Keeps the scene from looking almost black: a too-dark ambient colour is
    /// replaced by a neutral fallback, skybox-driven scenes only get their ambient
    /// intensity raised when it is low, and other scenes get flat ambient on
    /// mobile or a trilight gradient otherwise.
    /// </summary>
    public static class DorrilixAmbientLighting
    {
        const float MinimumBrightness = 0.2f;

        /// <summary>No sun shadows at the mobile band or below; soft shadows
        /// on every higher band.</summary>
        public static void ApplySunShadows(Light sun)
        {
            if (sun == null) return;
            // Bands are compared by order, so every band at or below Low (mobile) loses shadows.
            sun.shadows = DorrilixGraphicsQuality.GetBand() <= GraphicsQualityBand.Low
                ? LightShadows.None
                : LightShadows.Soft;
        }

        public static void Apply(Color ambient)
        {
            // The check uses the brightest channel, so a saturated but dim colour such as (0.25,
            // 0, 0) passes unchanged.
            if (ambient.maxColorComponent < MinimumBrightness)
                ambient = new Color(0.55f, 0.58f, 0.64f);

            // Skybox ambient keeps the skybox's own colour; the ambient argument is ignored and
            // intensity is only raised when below 0.8, never lowered.
            if (RenderSettings.ambientMode == UnityEngine.Rendering.AmbientMode.Skybox)
            {
                if (RenderSettings.ambientIntensity < 0.8f)
                    RenderSettings.ambientIntensity = 1f;
                return;
            }

            if (DorrilixGraphicsQuality.GetBand() <= GraphicsQualityBand.Low)
            {
                RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
                RenderSettings.ambientLight = ambient;
                return;
            }

            // Desktop/Web: "Trilight" — sky from above, equator toward horizon, and a
            // dim bounce fill from below, keeping ground, wall and sky surfaces
            // visibly separated.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Trilight;
            RenderSettings.ambientSkyColor = ambient;
            // The equator is 35% of the way toward three quarters of the sky colour, about 91% of
            // the sky brightness.
            RenderSettings.ambientEquatorColor = Color.Lerp(ambient, ambient * 0.75f, 0.35f);
            // The ground is a 60/40 blend of a darkened ambient and a fixed warm brown, so it
            // stays faintly warm even under a blue sky.
            RenderSettings.ambientGroundColor = Color.Lerp(ambient * 0.35f, new Color(0.12f, 0.11f, 0.1f), 0.4f);
        }
    }
}
