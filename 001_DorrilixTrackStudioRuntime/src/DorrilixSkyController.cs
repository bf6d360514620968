/*
 * SetTimeOfDay and SetWeather only set target values. Update eases the current values toward those
 * targets and ApplyVisuals writes them into the skybox, star, cloud and moon materials and the
 * moon light. In play mode, LateUpdate recentres the domes and moon on the camera, spins the
 * domes, and switches their objects on or off by visibility. Time of day sets exposure, sky tint,
 * star level, moon level and cloud tint; weather sets cloud density and an exposure multiplier.
 * RecomputeCloudAlpha combines the two, and outside play mode every change and OnEnable snap
 * straight to the targets.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Sky dome: layers recentered on the camera every frame in play mode
    /// (so the player can never reach the edge).
    ///   1. Skybox material — exposure and tint per time of day and weather.
    ///   2. Star dome — fades in at night, slow rotation.
    ///   3. Cloud dome — alpha follows weather cloud cover, slow drift.
    /// Plus a moon quad that fades in at night and a directional moon light.
    /// Driven by <see cref="DorrilixWeatherManager"/> via <see cref="SetTimeOfDay"/> /
    /// <see cref="SetWeather"/>; outside play mode changes are applied immediately for previews.
    /// Cloudy weather reduces star visibility.
    /// </summary>
    [ExecuteAlways]
    public class DorrilixSkyController : MonoBehaviour
    {
        /// <summary>
        /// When a layer is disabled, its alpha eases to 0 and LateUpdate deactivates its dome.
        /// </summary>
        [Header("Options")]
        public bool enableStars = true;
        public bool enableClouds = true;
        /// <summary>
        /// Spin accumulates only in play mode and is applied as a rotation about Y in LateUpdate.
        /// </summary>
        public float cloudDriftSpeed = 0.6f;   // degrees / second
        public float starDriftSpeed = 0.15f;

        [Header("References")]
        public Material skyboxMaterial;        // _Exposure (float), _SkyTint
        public Transform starDome;
        public Renderer starRenderer;          // _Color alpha = star visibility
        public Transform cloudDome;
        public Renderer cloudRenderer;         // _Color/_BaseColor rgb tint + alpha
        public Transform moon;
        public Renderer moonRenderer;          // _Color alpha = moon visibility
        public Light moonLight;
        /// <summary>
        /// At the default 2200, the moon sits 1936 units from the camera and the camera's far clip
        /// is raised to at least 3520.
        /// </summary>
        public float followRadius = 2200f;     // kept below camera far clip on spawn
        /// <summary>
        /// Normalised on each use, so only its direction matters; it also aims the moon light.
        /// </summary>
        public Vector3 moonDirection = new Vector3(-0.4f, 0.55f, -0.7f);

        /// <summary>
        /// Target values set by the public setters; the current values below start equal to them
        /// and ease toward them.
        /// </summary>
        float _tgtCloudAlpha = 0.5f;
        float _tgtSkyExposure = 1.3f;
        Color _tgtSkyTint = new Color(0.55f, 0.62f, 0.72f);
        Color _tgtCloudTint = Color.white;
        float _tgtStarAlpha;
        /// <summary>
        /// This is the time-of-day star level before cloud dimming; _tgtStarAlpha is derived from
        /// it.
        /// </summary>
        float _todStarAlpha;
        float _tgtMoon;

        float _cloudAlpha = 0.5f;
        float _skyExposure = 1.3f;
        Color _skyTint = new Color(0.55f, 0.62f, 0.72f);
        Color _cloudTint = Color.white;
        float _starAlpha;
        float _moon;

        /// <summary>
        /// Written only by SetWeather. The exposure multiplier is applied as is in ApplyVisuals, so
        /// weather exposure changes jump instead of easing.
        /// </summary>
        float _weatherCloudDensity = 0.5f;
        float _weatherExposureMul = 1f;

        Camera _cam;
        float _cloudSpin;
        float _starSpin;

        /// <summary>
        /// Enabling snaps to the targets so the sky does not fade from stale values.
        /// </summary>
        void OnEnable() { SnapToTargets(); }

        /// <summary>
        /// The camera is resolved only in play mode, because edit previews stay centred on the
        /// root.
        /// </summary>
        void Start()
        {
            if (Application.isPlaying)
            {
                ResolveCamera();
                SnapToTargets();
            }
        }

        /// <summary>
        /// Any value without its own case gets the bright day look with no stars or moon.
        /// </summary>
        public void SetTimeOfDay(DorrilixTimeOfDay tod)
        {
            switch (tod)
            {
                case DorrilixTimeOfDay.Morning:
                    _tgtSkyExposure = 1.15f; _tgtSkyTint = new Color(0.6f, 0.66f, 0.75f);   // lifted — morning is bright
                    _todStarAlpha = 0f; _tgtMoon = 0f;
                    _tgtCloudTint = new Color(1f, 0.97f, 0.92f);
                    break;
                case DorrilixTimeOfDay.Evening:
                    _tgtSkyExposure = 1.0f; _tgtSkyTint = new Color(0.6f, 0.55f, 0.55f);    // lifted from muddy grey
                    _todStarAlpha = 0.15f; _tgtMoon = 0.1f;
                    _tgtCloudTint = new Color(1f, 0.85f, 0.72f);
                    break;
                case DorrilixTimeOfDay.Sunset:
                    _tgtSkyExposure = 0.9f; _tgtSkyTint = new Color(0.7f, 0.42f, 0.32f);
                    _todStarAlpha = 0.3f; _tgtMoon = 0.2f;
                    _tgtCloudTint = new Color(1f, 0.7f, 0.55f);
                    break;
                case DorrilixTimeOfDay.Night:
                    _tgtSkyExposure = 0.18f; _tgtSkyTint = new Color(0.1f, 0.13f, 0.22f);
                    _todStarAlpha = 1f; _tgtMoon = 1f;
                    _tgtCloudTint = new Color(0.35f, 0.4f, 0.55f);
                    break;
                default:
                    _tgtSkyExposure = 1.35f; _tgtSkyTint = new Color(0.55f, 0.62f, 0.75f);
                    _todStarAlpha = 0f; _tgtMoon = 0f;
                    _tgtCloudTint = Color.white;
                    break;
            }
            // The star target depends on both the time-of-day star level and cloud cover, so it is
            // recomputed here.
            RecomputeCloudAlpha();
            if (!Application.isPlaying) SnapToTargets();
        }

        public void SetWeather(DorrilixWeatherType weather)
        {
            switch (weather)
            {
                case DorrilixWeatherType.Clear:
                case DorrilixWeatherType.Sunny:
                    _weatherCloudDensity = 0.25f; _weatherExposureMul = 1f; break;
                case DorrilixWeatherType.Cloudy:
                    _weatherCloudDensity = 0.85f; _weatherExposureMul = 0.75f; break;
                case DorrilixWeatherType.Fog:
                    _weatherCloudDensity = 0.5f; _weatherExposureMul = 0.8f; break;
                case DorrilixWeatherType.LightRain:
                    _weatherCloudDensity = 0.8f; _weatherExposureMul = 0.7f; break;
                case DorrilixWeatherType.HeavyRain:
                    _weatherCloudDensity = 1f; _weatherExposureMul = 0.55f; break;
                case DorrilixWeatherType.NightRain:
                    _weatherCloudDensity = 1f; _weatherExposureMul = 0.6f; break;
                case DorrilixWeatherType.Thunderstorm:
                    _weatherCloudDensity = 1f; _weatherExposureMul = 0.45f; break;
                default:
                    _weatherCloudDensity = 0.5f; _weatherExposureMul = 1f; break;
            }
            RecomputeCloudAlpha();
            if (!Application.isPlaying) SnapToTargets();
        }

        /// <summary>
        /// Example: Cloudy (0.85) gives a cloud alpha of 0.18 + 0.67 × 0.85 ≈ 0.75 and a star
        /// factor of Lerp(1, 0.25, 0.7) = 0.475. Clear (0.25) clamps to full stars with a cloud
        /// alpha of about 0.35.
        /// </summary>
        void RecomputeCloudAlpha()
        {
            // Cloud alpha follows weather cloud cover, capped at 0.85.
            _tgtCloudAlpha = Mathf.Lerp(0.18f, 0.85f, _weatherCloudDensity);
            // Cloud cover above 0.5 dims the stars, down to a quarter at full cover.
            _tgtStarAlpha = _todStarAlpha * Mathf.Lerp(1f, 0.25f, Mathf.Clamp01((_weatherCloudDensity - 0.5f) * 2f));
        }

        void Update()
        {
            // In play mode this is a per-frame lerp fraction: at 60 fps each frame closes about
            // 2.5% of the remaining gap. Mathf.Lerp clamps it, so a fraction of 1 or more, as in
            // edit mode, snaps.
            float dt = Application.isPlaying ? Time.deltaTime * 1.5f : 1f;

            _starAlpha = Mathf.Lerp(_starAlpha, enableStars ? _tgtStarAlpha : 0f, dt);
            _cloudAlpha = Mathf.Lerp(_cloudAlpha, enableClouds ? _tgtCloudAlpha : 0f, dt);
            _skyExposure = Mathf.Lerp(_skyExposure, _tgtSkyExposure, dt);
            _skyTint = Color.Lerp(_skyTint, _tgtSkyTint, dt);
            _cloudTint = Color.Lerp(_cloudTint, _tgtCloudTint, dt);
            _moon = Mathf.Lerp(_moon, _tgtMoon, dt);

            // Visuals are rewritten every frame, even when nothing has changed.
            ApplyVisuals();

            if (Application.isPlaying)
            {
                _cloudSpin += cloudDriftSpeed * Time.deltaTime;
                _starSpin += starDriftSpeed * Time.deltaTime;
            }
        }

        void LateUpdate()
        {
            if (!Application.isPlaying) return;                 // edit preview stays centered on the root
            if (_cam == null) ResolveCamera();

            // Recenter all dome layers + moon on the camera each frame — player never reaches the edge.
            Vector3 center = _cam != null ? _cam.transform.position : transform.position;

            if (starDome != null)
            {
                starDome.position = center;
                starDome.rotation = Quaternion.Euler(0f, _starSpin, 0f);
                // Objects are hidden below an alpha of 0.01 so invisible domes are not drawn.
                starDome.gameObject.SetActive(enableStars && _starAlpha > 0.01f);
            }
            if (cloudDome != null)
            {
                cloudDome.position = center;
                cloudDome.rotation = Quaternion.Euler(0f, _cloudSpin, 0f);
                cloudDome.gameObject.SetActive(enableClouds && _cloudAlpha > 0.01f);
            }
            if (moon != null)
            {
                // The moon sits along moonDirection at 0.88 × followRadius from the centre, inside
                // the dome radius.
                moon.position = center + moonDirection.normalized * (followRadius * 0.88f);
                // The 0.02 threshold matches the moon light's enable check in ApplyVisuals.
                moon.gameObject.SetActive(_moon > 0.02f);
            }
        }

        void SnapToTargets()
        {
            // Like Update, disabled layers snap to 0 rather than to their targets.
            _starAlpha = enableStars ? _tgtStarAlpha : 0f;
            _cloudAlpha = enableClouds ? _tgtCloudAlpha : 0f;
            _skyExposure = _tgtSkyExposure;
            _skyTint = _tgtSkyTint;
            _cloudTint = _tgtCloudTint;
            _moon = _tgtMoon;
            ApplyVisuals();
        }

        void ApplyVisuals()
        {
            if (skyboxMaterial != null)
            {
                if (skyboxMaterial.HasProperty("_Exposure"))
                    skyboxMaterial.SetFloat("_Exposure", _skyExposure * _weatherExposureMul);
                if (skyboxMaterial.HasProperty("_SkyTint"))
                    skyboxMaterial.SetColor("_SkyTint", _skyTint);
            }

            SetRendererAlpha(starRenderer, Color.white, _starAlpha);
            SetRendererAlpha(cloudRenderer, _cloudTint, _cloudAlpha);
            SetRendererAlpha(moonRenderer, new Color(1f, 0.97f, 0.9f), _moon);

            if (moonLight != null)
            {
                // The moon light reaches at most 0.35 at full moon visibility.
                moonLight.intensity = _moon * 0.35f;
                moonLight.enabled = _moon > 0.02f;
                // Looking along the reversed moon direction makes the light shine from the moon
                // toward the scene.
                moonLight.transform.rotation = Quaternion.LookRotation(-moonDirection.normalized, Vector3.up);
            }
        }

        /// <summary>
        /// The colour's rgb comes from the argument and its alpha is replaced, then it is written
        /// to both _Color and _BaseColor on the shared material, whichever the shader has.
        /// </summary>
        void SetRendererAlpha(Renderer r, Color rgb, float alpha)
        {
            if (r == null || r.sharedMaterial == null) return;
            var m = r.sharedMaterial;
            var col = new Color(rgb.r, rgb.g, rgb.b, alpha);
            if (m.HasProperty(BaseColorId)) m.SetColor(BaseColorId, col);
            if (m.HasProperty("_BaseColor")) m.SetColor("_BaseColor", col);
        }

        /// <summary>
        /// Despite its name, this holds the property ID of "_Color".
        /// </summary>
        static readonly int BaseColorId = Shader.PropertyToID("_Color");

        /// <summary>
        /// Camera.main is tried first; otherwise the first active camera found is used, in no
        /// guaranteed order.
        /// </summary>
        void ResolveCamera()
        {
            _cam = Camera.main;
            if (_cam == null)
            {
                var cams = FindObjectsByType<Camera>(FindObjectsSortMode.None);
                foreach (var c in cams) { if (c != null && c.isActiveAndEnabled) { _cam = c; break; } }
            }
            if (_cam != null)
            {
                // Far clip must reach past the follow radius.
                _cam.clearFlags = CameraClearFlags.Skybox;
                // The far clip is only ever raised, never lowered.
                if (_cam.farClipPlane < followRadius * 1.6f) _cam.farClipPlane = followRadius * 1.6f;
            }
        }
    }
}
