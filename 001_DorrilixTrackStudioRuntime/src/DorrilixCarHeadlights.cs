using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Turns the car's headlight spot lights on after dark / in overcast weather
    /// and off in bright daylight. Listens to the scene's weather manager by
    /// polling its public time-of-day state.
    /// </summary>
    public class DorrilixCarHeadlights : MonoBehaviour
    {
        [Tooltip("The headlight spot lights to toggle.")]
        public Light[] lights;
        [Tooltip("Force the headlights on regardless of the time of day.")]
        public bool alwaysOn;
        [Tooltip("How often (seconds) to re-check the time of day.")]
        public float checkInterval = 0.5f;

        /// <summary>
        /// Found lazily; stays null when the scene has no weather manager, which reads as daylight.
        /// </summary>
        DorrilixWeatherManager _weather;
        float _timer;

        void Start() { FindManager(); Apply(); }

        void Update()
        {
            _timer += Time.deltaTime;
            // Polling every checkInterval seconds instead of every frame keeps the scene search
            // and light toggles cheap.
            if (_timer < checkInterval) return;
            _timer = 0f;
            // Retries the search each interval so a manager spawned after Start is still picked
            // up.
            if (_weather == null) FindManager();
            Apply();
        }

        void FindManager() => _weather = FindAnyObjectByType<DorrilixWeatherManager>();

        void Apply()
        {
            bool on = alwaysOn || IsDark();
            // Computed before the null check so alwaysOn stays consistent, but with no lights
            // assigned nothing is changed.
            if (lights == null) return;
            foreach (var l in lights)
                if (l != null && l.enabled != on) l.enabled = on;
        }

        bool IsDark()
        {
            // No weather manager means headlights stay off unless alwaysOn is set.
            if (_weather == null) return false;
            var t = _weather.timeOfDay;
            return t == DorrilixTimeOfDay.Evening || t == DorrilixTimeOfDay.Sunset
                || t == DorrilixTimeOfDay.Night
                || _weather.weather == DorrilixWeatherType.Fog;
        }
    }
}
