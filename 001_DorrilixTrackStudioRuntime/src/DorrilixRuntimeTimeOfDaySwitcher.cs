using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Runtime time-of-day switch for procedural tracks: animates the sun and ambient lighting
    /// and keeps a <see cref="DorrilixWeatherManager"/> (if wired) in sync so the
    /// sky dome (stars/moon/clouds) updates too. Floodlights are switched on at sunset/evening/night
    /// and off by day. Floodlights are gathered lazily on the first switch.
    /// </summary>
    public class DorrilixRuntimeTimeOfDaySwitcher : MonoBehaviour
    {
        public Light sun;
        public Transform trackRoot;
        [Tooltip("Optional: kept in sync so the sky (stars/moon/clouds) updates with the time of day.")]
        public DorrilixWeatherManager weatherManager;
        public float transitionDuration = 2.5f;

        readonly List<Light> _floodlights = new List<Light>();
        bool _floodlightsGathered;

        bool _transitioning;
        float _t;
        DorrilixTimeOfDayController.Preset _from;
        DorrilixTimeOfDayController.Preset _to;
        DorrilixTimeOfDay _target;

        /// <summary>
        /// Missing references are filled in before any SetTimeOfDay call needs them.
        /// </summary>
        void Awake()
        {
            if (sun == null)
            {
                // Procedural runs spawn at runtime, so the sun is on a DorrilixTimeOfDayController
                // in the scene (often on a sibling rig, NOT a parent of this switcher). Search
                // the whole scene to find it.
                var todController = GetComponentInParent<DorrilixTimeOfDayController>() ?? FindTod();
                if (todController != null) sun = todController.sun;
            }
            if (trackRoot == null)
            {
                var info = GetComponentInParent<DorrilixTrackInfo>();
                // The fallback is the transform root, so floodlights are gathered from the whole
                // hierarchy.
                trackRoot = info != null ? info.transform : transform.root;
            }
        }

        DorrilixTimeOfDayController FindTod()
        {
            return Object.FindAnyObjectByType<DorrilixTimeOfDayController>();
        }

        /// <summary>
        /// Collects lights under generated floodlight props, including inactive ones. It runs once,
        /// so props spawned after the first switch are not included.
        /// </summary>
        void GatherFloodlights()
        {
            _floodlights.Clear();
            var root = trackRoot != null ? trackRoot : transform.root;
            if (root != null)
                foreach (var prop in root.GetComponentsInChildren<DorrilixGeneratedProp>(true))
                    if (prop.category == DorrilixReplacementCategory.FloodlightPrefab)
                        _floodlights.AddRange(prop.GetComponentsInChildren<Light>(true));
            _floodlightsGathered = true;
        }

        public void SetTimeOfDay(DorrilixTimeOfDay tod)
        {
            // Gathering happens at the first switch rather than in Awake, so that lights spawned
            // before that first switch are found.
            if (!_floodlightsGathered) GatherFloodlights();

            _target = tod;
            // The transition starts from the live sun and ambient values. A switch made halfway
            // through a fade continues smoothly from where it was.
            _from = CurrentPreset();
            _to = DorrilixTimeOfDayController.GetPreset(tod);
            _t = 0f;
            _transitioning = true;

            // Night/Evening/Sunset → floodlights on. Morning/Day → off.
            bool lampsOn = tod == DorrilixTimeOfDay.Night || tod == DorrilixTimeOfDay.Sunset || tod == DorrilixTimeOfDay.Evening;
            // Floodlights switch at once and are not faded.
            foreach (var l in _floodlights) if (l != null) l.enabled = lampsOn;

            if (weatherManager != null)
            {
                weatherManager.timeOfDay = tod;
                // The weather's sun dimming and fog tint carry over to the new time of day, and the
                // weather fade restarts towards the same values, so the two switchers do not fight.
                var weatherSwitcher = weatherManager.GetComponent<DorrilixRuntimeWeatherSwitcher>();
                if (weatherSwitcher != null)
                {
                    var weather = weatherSwitcher.FadingTo ?? weatherManager.weather;
                    weatherSwitcher.SetWeather(weather);
                    _to.sunIntensity = weatherSwitcher.SunIntensityFor(weather);
                    _to.fogColor = weatherSwitcher.FogColorFor(weather);
                }
                if (weatherManager.timeOfDayController != null)
                    weatherManager.timeOfDayController.timeOfDay = tod;
                if (weatherManager.skyController != null)
                    weatherManager.skyController.SetTimeOfDay(tod);
            }
        }

        /// <summary>
        /// Without a sun, the fallbacks (70, 30, 0), white and intensity 1 are used as the start
        /// pose.
        /// </summary>
        DorrilixTimeOfDayController.Preset CurrentPreset()
        {
            return new DorrilixTimeOfDayController.Preset
            {
                sunEuler = sun != null ? sun.transform.rotation.eulerAngles : new Vector3(70f, 30f, 0f),
                sunColor = sun != null ? sun.color : Color.white,
                sunIntensity = sun != null ? sun.intensity : 1f,
                ambient = RenderSettings.ambientLight,
                fogColor = RenderSettings.fogColor,
            };
        }

        void Update()
        {
            if (!_transitioning) return;
            // The floor of 0.05 s prevents division by zero. At 2.5 s and 60 fps, each frame
            // advances about 0.0067.
            _t += Time.deltaTime / Mathf.Max(0.05f, transitionDuration);
            float t = Mathf.Clamp01(_t);

            if (sun != null)
            {
                // Slerp takes the shortest rotation between the two orientations, so the sun does
                // not swing the long way round.
                sun.transform.rotation = Quaternion.Slerp(Quaternion.Euler(_from.sunEuler), Quaternion.Euler(_to.sunEuler), t);
                sun.color = Color.Lerp(_from.sunColor, _to.sunColor, t);
                sun.intensity = Mathf.Lerp(_from.sunIntensity, _to.sunIntensity, t);
            }
            // Flat ambient is forced, because ambientLight only takes effect in Flat mode.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = Color.Lerp(_from.ambient, _to.ambient, t);
            // Fog colour is faded only while fog is on, so this switcher never turns fog on
            // itself.
            if (RenderSettings.fog) RenderSettings.fogColor = Color.Lerp(_from.fogColor, _to.fogColor, t);

            if (t >= 1f) _transitioning = false;
        }
    }
}
