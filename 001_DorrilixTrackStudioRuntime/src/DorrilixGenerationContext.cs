/*
 * Holds the state the generators share during one run: the settings, the root transform, the
 * racing line, one System.Random seeded at construction, the optimization profile, the measured
 * length, start-line placement values and a cache of named child groups. Every random helper draws
 * from that single seeded sequence, so the results depend on the order of calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Shared mutable context passed between the individual generators so
    /// they can query the shared racing line, settings, random seed and the
    /// group hierarchy.
    /// </summary>
    public class DorrilixGenerationContext
    {
        public DorrilixFormulaTrackSettings Settings { get; }
        public Transform Root { get; }
        public List<DorrilixTrackPathPoint> Path { get; set; }
        public System.Random Random { get; }
        public DorrilixOptimizationProfile Profile { get; set; }
        public float MeasuredLength { get; set; }
        public Vector3 StartLinePosition { get; set; }
        public Vector3 PolePosition { get; set; }
        public Quaternion StartLineRotation { get; set; } = Quaternion.identity;

        private readonly Dictionary<string, Transform> _groups = new Dictionary<string, Transform>();

        public DorrilixGenerationContext(DorrilixFormulaTrackSettings settings, Transform root, int seed)
        {
            Settings = settings;
            Root = root;
            Random = new System.Random(seed);
            Path = new List<DorrilixTrackPathPoint>();
        }

        /// <summary>
        /// Returns the cached group if its transform still exists. Otherwise it looks for a direct
        /// child of Root with that name, creates one if none is found and caches it, so repeated
        /// calls with one name return the same transform.
        /// </summary>
        public Transform GetGroup(string groupName)
        {
            if (_groups.TryGetValue(groupName, out Transform existing) && existing != null) return existing;
            Transform found = Root.Find(groupName);
            if (found == null)
            {
                GameObject go = new GameObject(groupName);
                found = go.transform;
                found.SetParent(Root, false);
            }
            _groups[groupName] = found;
            return found;
        }

        /// <summary>
        /// The float range is [min, max): NextDouble stays below 1, so max itself is never
        /// returned.
        /// </summary>
        public float RandomRange(float min, float max) => min + (float)Random.NextDouble() * (max - min);
        /// <summary>
        /// Max is exclusive here as well, and min is returned whenever max &lt;= min.
        /// </summary>
        public int RandomRange(int min, int max) { if (max <= min) return min; return Random.Next(min, max); }
        /// <summary>
        /// A probability of 0 is never true and a probability of 1 is always true.
        /// </summary>
        public bool RandomChance(float probability01) => Random.NextDouble() < probability01;
    }
}
