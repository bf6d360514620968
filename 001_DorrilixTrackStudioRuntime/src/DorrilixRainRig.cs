using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Rain intensity control. <see cref="SetIntensity"/> scales every layer's
    /// <c>emission.rateOverTime</c> LINEARLY from its captured reference rate,
    /// clamped to <see cref="maxEmission"/>. At intensity ~0 a playing layer
    /// stops emitting; above that a stopped layer starts playing again. At
    /// intensity 1 each layer emits at its reference rate.
    /// </summary>
    public class DorrilixRainRig : MonoBehaviour
    {
        public List<ParticleSystem> layers = new List<ParticleSystem>();
        public List<float> referenceRates = new List<float>();
        [Tooltip("Hard cap on emission (particles/sec) to protect low-end devices.")]
        public float maxEmission = 4000f;

        float _intensity;

        public float Intensity => _intensity;

        public void SetIntensity(float intensity)
        {
            // Negative values clamp to zero. The cap applies per layer, so 900 × 1.4 = 1260 stays
            // under the 4000 default.
            _intensity = Mathf.Max(0f, intensity);
            for (int i = 0; i < layers.Count; i++)
            {
                var ps = layers[i];
                if (ps == null) continue;
                // A layer without a matching reference rate falls back to 100 per second.
                var reference = i < referenceRates.Count ? referenceRates[i] : 100f;
                var emission = ps.emission;
                emission.rateOverTime = Mathf.Clamp(reference * _intensity, 0f, maxEmission);

                if (_intensity <= 0.01f)
                {
                    if (ps.isPlaying)
                        ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
                }
                else if (!ps.isPlaying)
                {
                    ps.Play();
                }
            }
        }
    }
}
