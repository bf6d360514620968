using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Walks a track path and reports poses beside it, offset to the side of
    /// the track the caller asked for and aligned with the direction of travel.
    /// </summary>
    public static class DorrilixSidePlacer
    {
        public struct SidePose
        {
            public Vector3 position;
            public Quaternion rotation;
            public DorrilixSegmentType segmentType;
            public int pathIndex;
        }

        /// <summary>
        /// Yields a pose for every <paramref name="step"/>-th path point,
        /// already offset to the requested side and aligned with travel.
        /// </summary>
        public static IEnumerable<SidePose> Walk(IList<DorrilixTrackPathPoint> path, int step,
                                                 bool rightSide, float offset)
        {
            int n = path.Count;
            // A step of zero or below would never advance the loop, so it is raised to 1.
            step = Mathf.Max(1, step);
            for (int i = 0; i < n; i += step)
            {
                DorrilixTrackPathPoint p = path[i];
                // Right is negated for the left side, so the same offset works on both sides.
                Vector3 dir = p.Right * (rightSide ? 1f : -1f);
                float halfWidth = p.width * 0.5f;

                SidePose pose;
                // Half the track width puts the pose on the edge; the offset is added beyond that
                // edge.
                pose.position = p.position + dir * (halfWidth + offset);
                pose.rotation = Quaternion.LookRotation(p.forward, Vector3.up);
                pose.segmentType = p.segmentType;
                pose.pathIndex = i;
                yield return pose;
            }
        }

        /// <summary>
        /// Only HeavyTurn and Chicane count; every other segment type returns false.
        /// </summary>
        public static bool IsDangerousCorner(DorrilixSegmentType type)
        {
            return type == DorrilixSegmentType.HeavyTurn || type == DorrilixSegmentType.Chicane;
        }
    }
}
