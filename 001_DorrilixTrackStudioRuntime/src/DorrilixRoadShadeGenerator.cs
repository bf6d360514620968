/*
 * Lays darker asphalt strips over the road just before each corner entry, using the braking
 * material from the library. A corner entry is a heavy turn or chicane point whose previous point
 * is a straight or the start/finish straight. The strip covers that point and the 15 before it,
 * wrapping around the closed path. Strips go under a BrakingZones holder in the road group, which
 * is removed again if no entry is found.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // A braking-zone strip on the asphalt just before chicane entries and heavy corners.
    public static class DorrilixRoadShadeGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<DorrilixTrackPathPoint> path = ctx.Path;
            int n = path.Count;
            // Paths with fewer than eight points get no braking zones.
            if (n < 8) return;
            Transform roadParent = ctx.GetGroup("01_Road");
            GameObject holder = new GameObject("BrakingZones");
            holder.transform.SetParent(roadParent, false);

            int zones = 0;
            const int zoneLength = 15;
            for (int i = 0; i < n; i++)
            {
                if (!IsCornerEntry(path, i, n)) continue;
                // Adding n before the modulo keeps the start non-negative: with i = 3 and n = 100,
                // the strip runs from point 88 through 99 and on to 3.
                int start = (i - zoneLength + n) % n;
                var left = new List<Vector3>();
                var right = new List<Vector3>();
                for (int j = 0; j <= zoneLength; j++)
                {
                    int pi = (start + j) % n;
                    DorrilixTrackPathPoint p = path[pi];
                    Vector3 r = p.Right;
                    float half = p.width * 0.5f;
                    // The strip sits 5 mm above the 4 cm road surface so it draws over the
                    // asphalt.
                    Vector3 center = p.position + Vector3.up * 0.045f;
                    left.Add(center - r * half);
                    right.Add(center + r * half);
                }
                Mesh mesh = DorrilixMeshUtility.BuildRibbon(left, right, false, 6f, "Dorrilix_BrakingZone_" + zones);
                GameObject go = new GameObject("BrakingZone_" + zones.ToString("000"));
                go.transform.SetParent(holder.transform, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterial = lib.BrakingAsphalt;
                zones++;
                // Together with the loop's own increment, the next check starts 16 points on, so
                // consecutive strips don't overlap; a corner entry inside that gap gets no strip.
                i += zoneLength; // avoid overlapping zones
            }
            if (zones == 0) Object.DestroyImmediate(holder);
        }

        private static bool IsCornerEntry(List<DorrilixTrackPathPoint> path, int i, int n)
        {
            DorrilixSegmentType type = path[i].segmentType;
            DorrilixSegmentType prev = path[(i - 1 + n) % n].segmentType;
            bool corner = type == DorrilixSegmentType.HeavyTurn || type == DorrilixSegmentType.Chicane;
            bool entry = prev == DorrilixSegmentType.Straight || prev == DorrilixSegmentType.StartFinishStraight;
            return corner && entry;
        }
    }
}
