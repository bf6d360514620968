/*
 * Scales every particle system under a root, including inactive ones, by multiplying emission
 * rates and max-particle counts with an optional hard cap. It can also sum max-particle counts.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixParticleOptimizer
    {
        public static void Apply(Transform root, float multiplier, int maxParticlesCap = -1)
        {
            var systems = root.GetComponentsInChildren<ParticleSystem>(includeInactive: true);
            foreach (var ps in systems)
            {
                var emission = ps.emission;
                var rate = emission.rateOverTime;
                rate.constantMax *= multiplier;
                rate.constantMin *= multiplier;
                emission.rateOverTime = rate;

                var main = ps.main;
                // A cap of 0 or below means no cap. Example: 3000 max particles with multiplier 1
                // and cap 1500 gives 1500. The floor of 10 is applied after the cap.
                int cap = Mathf.RoundToInt(main.maxParticles * multiplier);
                if (maxParticlesCap > 0) cap = Mathf.Min(cap, maxParticlesCap);
                main.maxParticles = Mathf.Max(10, cap);
            }
        }

        public static int CountParticles(Transform root)
        {
            int total = 0;
            var systems = root.GetComponentsInChildren<ParticleSystem>(includeInactive: true);
            foreach (var ps in systems)
            {
                total += ps.main.maxParticles;
            }
            return total;
        }
    }
}
