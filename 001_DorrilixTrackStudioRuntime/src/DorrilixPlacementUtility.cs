/*
 * Selects path indices for placing objects. One helper filters points by segment type. Two others
 * spread a requested number of picks evenly, either over a candidate list or around the whole path
 * with wrap-around.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixPlacementUtility
    {
        public static List<int> CollectIndices(IList<DorrilixTrackPathPoint> path, DorrilixSegmentType type)
        {
            var list = new List<int>();
            for (int i = 0; i < path.Count; i++) if (path[i].segmentType == type) list.Add(i);
            return list;
        }

        public static List<int> PickSpread(List<int> candidates, int count)
        {
            var result = new List<int>();
            if (candidates == null || candidates.Count == 0 || count <= 0) return result;
            // Example: with 5 candidates, count 3 gives t values 0, 0.5 and 1 and list positions
            // 0, 2 and 4. Count 1 picks position 2, the middle.
            count = Mathf.Min(count, candidates.Count);
            for (int i = 0; i < count; i++)
            {
                float t = (count == 1) ? 0.5f : i / (float)(count - 1);
                int idx = Mathf.Clamp(Mathf.RoundToInt(t * (candidates.Count - 1)), 0, candidates.Count - 1);
                // Repeated candidate values are skipped, so the result can hold fewer than count
                // entries.
                if (!result.Contains(candidates[idx])) result.Add(candidates[idx]);
            }
            return result;
        }

        public static List<int> PickSpreadAll(int pathCount, int count, int startOffset = 0)
        {
            var result = new List<int>();
            if (pathCount <= 0 || count <= 0) return result;
            for (int i = 0; i < count; i++)
            {
                // Example: pathCount 100, count 4 and offset 10 yield 10, 35, 60 and 85. The
                // modulo wraps past the end of the path, and a count above pathCount repeats
                // indices.
                int idx = (startOffset + Mathf.RoundToInt((float)i / count * pathCount)) % pathCount;
                result.Add(idx);
            }
            return result;
        }
    }
}
