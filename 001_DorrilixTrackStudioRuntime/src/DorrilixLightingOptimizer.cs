/*
 * Counts and limits realtime point, spot and area lights under a root, including inactive objects,
 * leaving directional and baked lights out of both.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixLightingOptimizer
    {
        public static int CountRealtimeLights(Transform root)
        {
            int n = 0;
            foreach (var l in root.GetComponentsInChildren<Light>(true))
            {
                if (!l.enabled) continue;
                if (l.type == LightType.Directional) continue;
                if (l.bakingOutput.lightmapBakeType == LightmapBakeType.Baked) continue;
                n++;
            }
            return n;
        }

        public static void Apply(Transform root, int maxRealtimeLights, bool allowShadows)
        {
            // Lights get the budget in hierarchy order. The first maxRealtimeLights
            // non-directional, non-baked lights are enabled and the rest are disabled. A budget of
            // 0 or less disables all of them.
            var lights = new List<Light>(root.GetComponentsInChildren<Light>(true));
            int budget = maxRealtimeLights;
            foreach (var l in lights)
            {
                // When allowShadows is true, a light keeps its existing shadow mode; otherwise it
                // is set to None.
                if (l.type == LightType.Directional) { l.shadows = allowShadows ? l.shadows : LightShadows.None; continue; }
                if (l.bakingOutput.lightmapBakeType == LightmapBakeType.Baked) continue;
                if (budget > 0) { l.enabled = true; l.shadows = allowShadows ? l.shadows : LightShadows.None; budget--; }
                else l.enabled = false;
            }
        }
    }
}
