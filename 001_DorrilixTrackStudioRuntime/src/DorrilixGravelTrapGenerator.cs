/*
 * Lays flat gravel ribbons on one side of heavy turns under 06_GravelTraps and tags each one as a
 * gravel surface zone. It walks the closed path once, and at a heavy-turn point builds a 13-point
 * strip starting four points earlier. It then skips ahead, so a run of heavy-turn points yields
 * one trap rather than one per point.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Gravel traps laid beside the road around heavy corners - the
    /// safety escape strip next to the tarmac.
    /// </summary>
    public static class DorrilixGravelTrapGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<DorrilixTrackPathPoint> pts = ctx.Path;
            int n = pts.Count;
            // Paths with fewer than 8 points get no traps.
            if (n < 8) return;

            Transform group = ctx.GetGroup("06_GravelTraps");
            int trapIndex = 0;

            for (int i = 0; i < n; i++)
            {
                if (pts[i].segmentType != DorrilixSegmentType.HeavyTurn) continue;

                // Banking of zero or more puts the trap on the path's right; negative banking puts
                // it on the left.
                bool rightOutside = !(pts[i].banking < 0f);
                const int trapLength = 12;

                // Wraps around the start: with 100 points, a heavy turn at index 2 starts the
                // strip at 98.
                int startIdx = (i - 4 + n) % n; // begin a few points before the corner
                List<Vector3> lefts = new List<Vector3>();
                List<Vector3> rights = new List<Vector3>();
                float side = rightOutside ? 1f : -1f;

                for (int s = 0; s <= trapLength; s++)
                {
                    int idx = (startIdx + s) % n;
                    DorrilixTrackPathPoint pt = pts[idx];
                    Vector3 right = pt.Right * side;
                    float roadEdge = pt.width * 0.5f;
                    Vector3 outerLeft = pt.position + right * roadEdge;
                    // The strip runs from the road edge to 10 m beyond it, and its outer edge
                    // takes the path point's height.
                    Vector3 outerRight = pt.position + right * (roadEdge + 10f);
                    outerRight.y = pt.position.y;
                    lefts.Add(outerLeft);
                    rights.Add(outerRight);
                }

                Mesh mesh = DorrilixMeshUtility.BuildRibbon(lefts, rights, false, 6f, "Dorrilix_Gravel_" + trapIndex);
                GameObject go = new GameObject("GravelTrap_" + trapIndex.ToString("000"));
                go.transform.SetParent(group, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterial = lib.Gravel;
                go.AddComponent<DorrilixSurfaceZone>().surfaceType = DorrilixSurfaceType.Gravel;

                trapIndex++;
                // Together with the loop's i++, the scan resumes 13 points after the corner point,
                // so heavy-turn points inside that span start no new trap.
                i += trapLength; // skip along
            }
        }
    }
}
