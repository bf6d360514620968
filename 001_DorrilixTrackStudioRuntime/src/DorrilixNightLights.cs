using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Switches a set of lights on (and off) based on the time of day: on at night,
    /// off during the day. Polls DorrilixWeatherManager's time of day, re-checking at a
    /// set interval so it follows the switcher / day-night cycle.
    /// </summary>
    public class DorrilixNightLights : MonoBehaviour
    {
        [Tooltip("The lights to switch on at night.")]
        public Light[] lights;
        [Tooltip("Force the lights on regardless of the time of day.")]
        public bool alwaysOn;
        [Tooltip("How often (seconds) to re-check the time of day.")]
        public float checkInterval = 0.5f;

        DorrilixWeatherManager _weather;
        float _timer;

        void Start()
        {
            FindManager();
            Apply();
        }

        void Update()
        {
            // The timer restarts at zero rather than carrying the overshoot over, so checks run at
            // least checkInterval apart.
            _timer += Time.deltaTime;
            if (_timer < checkInterval) return;
            _timer = 0f;
            // While no manager exists, a search runs every interval. Until one is found, lights
            // count as daytime (off) unless alwaysOn is set.
            if (_weather == null) FindManager();
            Apply();
        }

        void FindManager()
        {
            _weather = FindAnyObjectByType<DorrilixWeatherManager>();
        }

        void Apply()
        {
            bool on = alwaysOn || IsDark();
            if (lights == null) return;
            foreach (var l in lights)
            {
                if (l == null) continue;
                // Lights are written only when their state differs, avoiding a change every check.
                if (l.enabled != on) l.enabled = on;
            }
        }

        bool IsDark()
        {
            if (_weather == null) return false;
            switch (_weather.timeOfDay)
            {
                case DorrilixTimeOfDay.Evening:
                // Evening and Sunset count as dark, alongside Night.
                case DorrilixTimeOfDay.Sunset:
                case DorrilixTimeOfDay.Night:
                    return true;
                default:
                    return false;
            }
        }
    }
}
