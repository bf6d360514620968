/*
 * Counts a timer up to a random interval and then flashes the light and cues thunder. While a
 * flash is lit, Update only counts down its remaining time and switches the light off, so the next
 * gap is measured from the end of each flash.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Periodically flashes a directional light and triggers
    /// <see cref="DorrilixThunderController"/> playback with a randomized distance,
    /// for Thunderstorm weather. No effect unless <see cref="enabledFlashes"/>.
    /// </summary>
    public class DorrilixLightningController : MonoBehaviour
    {
        public bool enabledFlashes = true;
        public Light flashLight;
        public DorrilixThunderController thunder;
        public float minInterval = 4f;
        public float maxInterval = 12f;
        public float flashIntensity = 3f;
        public float flashDuration = 0.12f;

        private float _timer, _nextFlash, _flashTimeLeft;

        void Start()
        {
            ScheduleNext();
            if (flashLight != null) flashLight.enabled = false;
        }

        void Update()
        {
            // Without a light assigned, nothing runs, including thunder.
            if (!enabledFlashes || flashLight == null) return;
            if (_flashTimeLeft > 0f)
            {
                _flashTimeLeft -= Time.deltaTime;
                if (_flashTimeLeft <= 0f) flashLight.enabled = false;
                return;
            }
            _timer += Time.deltaTime;
            if (_timer >= _nextFlash)
            {
                Flash();
                ScheduleNext();
            }
        }

        void Flash()
        {
            flashLight.enabled = true;
            flashLight.intensity = flashIntensity;
            _flashTimeLeft = flashDuration;
            // Passes thunder a random value between 0.4 and 2.5.
            if (thunder != null) thunder.PlayThunder(Random.Range(0.4f, 2.5f));
        }

        void ScheduleNext()
        {
            _timer = 0f;
            // Both ends can be drawn; the defaults give gaps of 4 to 12 seconds.
            _nextFlash = Random.Range(minInterval, maxInterval);
        }
    }
}
