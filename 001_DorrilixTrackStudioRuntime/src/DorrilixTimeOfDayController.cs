/*
 * Sets the sun and flat ambient light from one of five fixed presets chosen by timeOfDay. Because
 * the component also runs in edit mode, enabling it applies the preset in the editor; other code
 * calls ApplyNow after changing timeOfDay.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // Drives the sun (direction/colour/intensity) and ambient lighting from a time-of-day preset.
    [ExecuteAlways]
    public class DorrilixTimeOfDayController : MonoBehaviour
    {
        public Light sun;
        public DorrilixTimeOfDay timeOfDay = DorrilixTimeOfDay.Noon;

        /// <summary>
        /// fogColor is not used by ApplyNow; it is read by callers of GetPreset.
        /// </summary>
        public struct Preset
        {
            public Vector3 sunEuler;
            public Color sunColor;
            public float sunIntensity;
            public Color ambient;
            public Color fogColor;
        }

        /// <summary>
        /// Any value without its own case, Noon included, falls to the default branch.
        /// </summary>
        public static Preset GetPreset(DorrilixTimeOfDay tod)
        {
            switch (tod)
            {
                case DorrilixTimeOfDay.Morning:
                    return new Preset {
                        sunEuler = new Vector3(25f, 40f, 0f), sunColor = new Color(1.0f, 0.9f, 0.8f), sunIntensity = 1.0f,
                        ambient = new Color(0.50f, 0.55f, 0.60f), fogColor = new Color(0.75f, 0.8f, 0.85f) };
                case DorrilixTimeOfDay.Evening:
                    return new Preset {
                        sunEuler = new Vector3(20f, 210f, 0f), sunColor = new Color(1.0f, 0.8f, 0.6f), sunIntensity = 0.9f,
                        ambient = new Color(0.45f, 0.45f, 0.50f), fogColor = new Color(0.70f, 0.65f, 0.60f) };
                case DorrilixTimeOfDay.Sunset:
                    return new Preset {
                        sunEuler = new Vector3(8f, 250f, 0f), sunColor = new Color(1.0f, 0.55f, 0.30f), sunIntensity = 0.8f,
                        ambient = new Color(0.40f, 0.35f, 0.35f), fogColor = new Color(0.80f, 0.50f, 0.35f) };
                case DorrilixTimeOfDay.Night:
                    // A pitch of -30 aims the light upward from below the horizon, with intensity
                    // cut to 0.15.
                    return new Preset {
                        sunEuler = new Vector3(-30f, 200f, 0f), sunColor = new Color(0.40f, 0.45f, 0.60f), sunIntensity = 0.15f,
                        ambient = new Color(0.12f, 0.13f, 0.18f), fogColor = new Color(0.06f, 0.07f, 0.10f) };
                default: // Noon
                    return new Preset {
                        sunEuler = new Vector3(70f, 30f, 0f), sunColor = new Color(1.0f, 0.98f, 0.95f), sunIntensity = 1.3f,
                        ambient = new Color(0.60f, 0.62f, 0.66f), fogColor = new Color(0.80f, 0.85f, 0.90f) };
            }
        }

        void OnEnable() => ApplyNow();

        public void ApplyNow()
        {
            var p = GetPreset(timeOfDay);
            if (sun != null)
            {
                // The rotation is absolute and replaces any earlier orientation of the sun.
                sun.transform.rotation = Quaternion.Euler(p.sunEuler);
                sun.color = p.sunColor;
                sun.intensity = p.sunIntensity;
            }
            // Ambient mode is forced to Flat on every call, even when no sun is assigned, so
            // ambientLight sets the scene's ambient term.
            RenderSettings.ambientMode = UnityEngine.Rendering.AmbientMode.Flat;
            RenderSettings.ambientLight = p.ambient;
        }
    }
}
