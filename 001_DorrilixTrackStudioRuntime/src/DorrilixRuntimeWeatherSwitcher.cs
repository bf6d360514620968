/*
 * SetWeather captures the current fog density, fog colour, sun intensity and rain intensity as
 * start values and computes the target values. It switches lightning, mist and the sky
 * immediately, then starts a fade. Update advances progress by frame time over the duration, Step
 * interpolates the render settings, sun and rain toward the targets, and FinishTransition writes
 * the final weather, fog colour and wetness into the manager's controllers. ApplyImmediate runs
 * that whole sequence in one call, and Start uses it for the first frame. The time-of-day switcher
 * calls SunIntensityFor and FogColorFor to set its own targets.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Runtime weather switch for procedural tracks: animates fog, sun and rain, then syncs the
    /// <see cref="DorrilixWeatherManager"/> which drives its own wet-road and fog controllers.
    /// Mirrors <see cref="DorrilixRuntimeTimeOfDaySwitcher"/>.
    /// </summary>
    [RequireComponent(typeof(DorrilixWeatherManager))]
    public class DorrilixRuntimeWeatherSwitcher : MonoBehaviour
    {
        /// <summary>
        /// This is the fade length in seconds, floored at 0.05 in Update so zero or negative values
        /// cannot divide by zero. At 2.5 s and 60 fps, each frame adds about 0.0067 progress.
        /// </summary>
        public float transitionDuration = 2.5f;

        /// <summary>
        /// Cached in Awake; SetWeather fetches it again if it is still null.
        /// </summary>
        DorrilixWeatherManager _manager;

        bool _transitioning;
        float _t;
        /// <summary>
        /// These start and target pairs are captured by SetWeather and read by Step on every frame
        /// of the fade.
        /// </summary>
        float _fromFog, _toFog, _fromSun, _toSun;
        float _fromRain, _toRain;
        Color _fromFogColor, _toFogColor;
        bool _targetWet;
        /// <summary>
        /// Kept after the fade ends because FinishTransition and Step's fog distances read it.
        /// </summary>
        DorrilixWeatherType _targetWeather;

        /// <summary>The weather being faded to, or null when no fade runs.</summary>
        public DorrilixWeatherType? FadingTo => _transitioning ? _targetWeather : (DorrilixWeatherType?)null;

        void Awake()
        {
            _manager = GetComponent<DorrilixWeatherManager>();
        }

        void Start()
        {
            // Pick up the manager's weather on first frame so the road + fog are correct without
            // waiting for an external trigger/TOD event.
            if (_manager != null) ApplyImmediate(_manager.weather);
        }

        public void SetWeather(DorrilixWeatherType type)
        {
            if (_manager == null) _manager = GetComponent<DorrilixWeatherManager>();
            Debug.Log($"[DorrilixFog] DorrilixRuntimeWeatherSwitcher.SetWeather called with type={type} on '{gameObject.name}'");
            _targetWeather = type;
            // Fog that is switched off counts as density 0, so the fade starts from clear whatever
            // density is stored.
            _fromFog = RenderSettings.fog ? RenderSettings.fogDensity : 0f;
            _toFog = DorrilixFogController.DensityFor(type);
            _fromFogColor = RenderSettings.fogColor;
            _toFogColor = FogColorFor(type);
            _fromSun = CurrentSun();
            _toSun = SunIntensityFor(type);
            // Rain starts from the rig's live intensity, so switching during a fade continues from
            // the current level; it is 0 when there is no rig.
            _fromRain = _manager != null && _manager.rainRig != null ? _manager.rainRig.Intensity : 0f;
            _toRain = DorrilixRainEffectGenerator.RainIntensity(type);
            // Fog never counts as wet, whatever IsWetWeather reports for it.
            _targetWet = DorrilixRoadMaterialBuilder.IsWetWeather(type) && type != DorrilixWeatherType.Fog;
            _t = 0f;
            _transitioning = true;

            // Lightning, mist and sky change at once rather than fading with the rest.
            if (_manager != null && _manager.lightningController != null)
                _manager.lightningController.enabledFlashes = type == DorrilixWeatherType.Thunderstorm;
            if (_manager != null)
            {
                _manager.SetMist(type == DorrilixWeatherType.Fog || type == DorrilixWeatherType.NightRain);
                if (_manager.skyController != null) _manager.skyController.SetWeather(type);
            }
            // Turn fog on so the new weather's fog is visible.
            if (!RenderSettings.fog && _toFog > 0f) RenderSettings.fog = true;
        }

        /// <summary>
        /// SetWeather resets progress to 0, so progress is forced to 1 and Step(1) writes the end
        /// state. FinishTransition then clears the fade so Update does nothing more.
        /// </summary>
        public void ApplyImmediate(DorrilixWeatherType type)
        {
            SetWeather(type);
            _t = 1f;
            Step(1f);
            FinishTransition();
        }

        float CurrentSun()
        {
            // Reads the same sun that Step writes, so a new fade starts from whatever intensity an
            // earlier fade left.
            if (_manager != null && _manager.timeOfDayController != null && _manager.timeOfDayController.sun != null)
                return _manager.timeOfDayController.sun.intensity;
            return 1f;
        }

        /// <summary>
        /// The base comes from the preset, not the live sun, so repeated calls do not compound.
        /// Example: a preset intensity of 1.2 gives 0.6 for HeavyRain and 0.96 for Cloudy; other
        /// types keep 1.2.
        /// </summary>
        internal float SunIntensityFor(DorrilixWeatherType type)
        {
            // Scale the active preset's sun intensity by an overcast factor.
            float baseIntensity = _manager != null
                ? DorrilixTimeOfDayController.GetPreset(_manager.timeOfDay).sunIntensity
                : 1f;
            switch (type)
            {
                case DorrilixWeatherType.Thunderstorm:
                case DorrilixWeatherType.HeavyRain:
                case DorrilixWeatherType.NightRain: return baseIntensity * 0.5f;
                case DorrilixWeatherType.Fog:
                case DorrilixWeatherType.Cloudy: return baseIntensity * 0.8f;
                default: return baseIntensity;
            }
        }

        /// <summary>
        /// Fog lands halfway to grey: a base of (0.9, 0.9, 0.9) becomes (0.8, 0.81, 0.825). The
        /// storm types scale all four channels by 0.55, alpha included.
        /// </summary>
        internal Color FogColorFor(DorrilixWeatherType type)
        {
            var baseFog = _manager != null ? DorrilixTimeOfDayController.GetPreset(_manager.timeOfDay).fogColor : new Color(0.8f, 0.85f, 0.9f);
            switch (type)
            {
                case DorrilixWeatherType.Fog: return Color.Lerp(baseFog, new Color(0.7f, 0.72f, 0.75f), 0.5f);
                case DorrilixWeatherType.HeavyRain:
                case DorrilixWeatherType.NightRain:
                case DorrilixWeatherType.Thunderstorm: return baseFog * 0.55f; // dim / overcast
                default: return baseFog;
            }
        }

        void Update()
        {
            if (!_transitioning) return;
            // Progress can pass 1 on the last frame; Step clamps it and FinishTransition ends the
            // fade.
            _t += Time.deltaTime / Mathf.Max(0.05f, transitionDuration);
            Step(_t);
            if (_t >= 1f) FinishTransition();
        }

        void Step(float t)
        {
            t = Mathf.Clamp01(t);
            float fogDensity = Mathf.Lerp(_fromFog, _toFog, t);
            // Fully-clear weather has ~zero fog density — turn fog off outright.
            if (fogDensity <= 0.0001f)
            {
                // Interpolated density only decides whether fog is on here. In Linear mode the
                // start and end distances, not fogDensity, set the falloff.
                RenderSettings.fog = false;
            }
            else
            {
                RenderSettings.fog = true;
                RenderSettings.fogColor = Color.Lerp(_fromFogColor, _toFogColor, t);
                RenderSettings.fogMode = FogMode.Linear;
                // The distances jump straight to the target weather's values rather than fading.
                RenderSettings.fogStartDistance = DorrilixFogController.StartDistanceFor(_targetWeather);
                RenderSettings.fogEndDistance = DorrilixFogController.EndDistanceFor(_targetWeather);
            }
            if (_manager != null && _manager.timeOfDayController != null && _manager.timeOfDayController.sun != null)
                _manager.timeOfDayController.sun.intensity = Mathf.Lerp(_fromSun, _toSun, t);
            if (_manager != null && _manager.rainRig != null)
                _manager.rainRig.SetIntensity(Mathf.Lerp(_fromRain, _toRain, t));
        }

        void FinishTransition()
        {
            // Cleared first, so FadingTo reports null even when the manager is missing and the
            // method returns early.
            _transitioning = false;
            if (_manager == null) return;
            // Let the manager finalize its own controllers at the destination state.
            _manager.weather = _targetWeather;
            Debug.Log($"[DorrilixFog] DorrilixRuntimeWeatherSwitcher.FinishTransition weather={_targetWeather} RenderSettings.fog={RenderSettings.fog}");
            if (_manager.fogController != null)
            {
                _manager.fogController.weather = _targetWeather;
                _manager.fogController.fogColor = _toFogColor;
            }
            if (_manager.wetRoadController != null)
            {
                // The wet-road state is applied immediately at the end rather than faded.
                _manager.wetRoadController.wet = _targetWet;
                _manager.wetRoadController.ApplyNow();
            }
        }
    }
}
