/*
 * Applies an optimization profile to a generated track hierarchy. It sets the global shadow
 * distance, caps realtime lights, scales particles only on Mobile, enables instancing or static
 * batching, and adds LODs to the prop and grandstand groups. Each step goes to a helper and is
 * gated by a profile flag or by the target.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixOptimizationManager
    {
        public static void Apply(Transform root, DorrilixOptimizationProfile profile)
        {
            if (root == null || profile == null) return;

            // 1. Lighting
            QualitySettings.shadowDistance = profile.shadowDistance;
            DorrilixLightingOptimizer.Apply(root, profile.maxRealtimeLights, profile.target != DorrilixOptimizationTarget.Mobile);

            // 2. Particles
            if (profile.target == DorrilixOptimizationTarget.Mobile)
            {
                // A multiplier of 1 leaves emission rates unchanged, so only the 1500 max-particle
                // cap takes effect.
                DorrilixParticleOptimizer.Apply(root, multiplier: 1.0f, maxParticlesCap: 1500);
            }

            // 3. Props & Meshes
            if (profile.gpuInstancingEnabled) DorrilixBatchingUtility.EnableInstancing(root);
            if (profile.staticBatchingEnabled) DorrilixBatchingUtility.MarkStatic(root);
            if (profile.addLodGroups)
            {
                AddLodsToGroup(root, "12_FormulaProps", profile.lodDistanceMultiplier);
                AddLodsToGroup(root, "13_Grandstands", profile.lodDistanceMultiplier);
            }
        }

        private static void AddLodsToGroup(Transform root, string groupName, float lodMult)
        {
            Transform group = root.Find(groupName);
            if (group == null) return;
            // LODs go on grandchildren: each child of the named group acts as a container, and
            // each of its children gets its own LOD.
            for (int i = 0; i < group.childCount; i++)
            {
                Transform child = group.GetChild(i);
                for (int j = 0; j < child.childCount; j++)
                {
                    DorrilixLODUtility.AddSimpleLOD(child.GetChild(j).gameObject, 0.015f, lodMult);
                }
            }
        }
    }
}
