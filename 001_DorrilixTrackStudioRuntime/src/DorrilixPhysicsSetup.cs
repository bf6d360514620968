/*
 * Adds and removes colliders on a generated track by looking up fixed child group names under the
 * root. EnsureColliders builds per-segment road collision from the AI racing line and gives the
 * ground a mesh collider. It then adds a box collider to each eligible mesh in the structural
 * groups and ends by giving surface zones their physics materials. RemoveSnagColliders takes away
 * the road's whole-mesh collider and the box colliders on parts of barrier, wall, fence or
 * tyre-wall segments, using the same segment-part name test.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixPhysicsSetup
    {
        // Structural groups that should be solid (raycast + wheel collision).
        // Each entry is a parent group name; we walk all descendant MeshFilters.
        static readonly string[] SolidGroups = new[]
        {
            "03_Barriers", "04_Fences", "07_Bridges", "08_BillboardGantries",
            "11_PitBuildings", "13_Grandstands", "12_FormulaProps"
        };

        /// <summary>
        /// Returns how many colliders were added, counting the whole road as one however many
        /// segment colliders it gets. Meshes that already carry any Collider are skipped, so ground
        /// and structural colliders are not doubled on a second call.
        /// </summary>
        public static int EnsureColliders(Transform root)
        {
            int added = 0;
            // Road surface
            added += EnsureRoadColliders(root);

            // Ground
            var env = root.Find("20_Environment");
            if (env != null)
            {
                var ground = env.Find("Ground");
                // The ground gets a MeshCollider only if it has no collider yet and a mesh to
                // share.
                if (ground != null && ground.GetComponent<Collider>() == null)
                {
                    var mf = ground.GetComponent<MeshFilter>();
                    if (mf != null && mf.sharedMesh != null)
                    {
                        var mc = ground.gameObject.AddComponent<MeshCollider>();
                        mc.sharedMesh = mf.sharedMesh;
                        added++;
                    }
                }
            }

            // Wall / structural groups: auto BoxCollider per child MeshFilter
            foreach (string groupName in SolidGroups)
            {
                var group = root.Find(groupName);
                if (group == null) continue;
                var mfs = group.GetComponentsInChildren<MeshFilter>(true);
                foreach (var mf in mfs)
                {
                    if (mf.GetComponent<Collider>() != null) continue;
                    // Marking strips are filtered by name and by thin vertical scale before a box
                    // is added.
                    if (IsDecorativeMarking(mf)) continue;
                    if (IsSegmentPartCollider(mf)) continue; // colliders added on the segment parent
                    mf.gameObject.AddComponent<BoxCollider>();
                    added++;
                }
            }

            // Surface material assignment for surface zones
            AssignSurfaceMaterials(root);
            return added;
        }

        /// <summary>
        /// Returns the number removed. Box colliders on objects without a MeshFilter, or whose
        /// parent is not a segment, are kept.
        /// </summary>
        public static int RemoveSnagColliders(Transform root)
        {
            int removed = 0;
            var road = root.Find("01_Road");
            if (road != null)
            {
                var surf = road.Find("RoadSurface");
                if (surf != null)
                {
                    var mc = surf.GetComponent<MeshCollider>();
                    if (mc != null) { Object.DestroyImmediate(mc); removed++; }
                }
            }
            foreach (string groupName in SolidGroups)
            {
                var group = root.Find(groupName);
                if (group == null) continue;
                var boxes = group.GetComponentsInChildren<BoxCollider>(true);
                foreach (var bc in boxes)
                {
                    var mf = bc.GetComponent<MeshFilter>();
                    if (mf == null) continue;
                    if (IsSegmentPartCollider(mf))
                    {
                        Object.DestroyImmediate(bc);
                        removed++;
                    }
                }
            }
            return removed;
        }

        /// <summary>
        /// The existing RoadSurface MeshCollider is deleted before the racing line is checked, so
        /// with fewer than three points it returns 0 and the surface is left without that collider.
        /// Returns 1 when segment colliders were requested.
        /// </summary>
        static int EnsureRoadColliders(Transform root)
        {
            int added = 0;
            var roadGroup = root.Find("01_Road");
            if (roadGroup == null) return 0;

            var surface = roadGroup.Find("RoadSurface");
            if (surface == null) return 0;

            var old = surface.GetComponent<MeshCollider>();
            if (old != null) Object.DestroyImmediate(old);

            var info = root.GetComponent<DorrilixTrackInfo>();
            var ai = root.GetComponentInChildren<DorrilixAIRacingLine>(true);
            if (ai == null || ai.points == null || ai.points.Count < 3) return 0;

            // Width falls back to 14 m when the track info is missing or its width is 1 m or less.
            float width = info != null && info.widthMeters > 1f ? info.widthMeters : 14f;
            var segmentPath = BuildPseudoPath(ai.points, width);
            var surfaceType = info != null && DorrilixRoadMaterialBuilder.IsWetWeather(info.weather)
                ? DorrilixSurfaceType.WetAsphalt
                : DorrilixSurfaceType.Asphalt;
            DorrilixRoadMeshBuilder.AddSegmentColliders(surface, segmentPath, surfaceType);
            added++;
            return added;
        }

        /// <summary>
        /// Converts racing-line positions into path points of one width, all typed Straight,
        /// treating the list as a closed loop.
        /// </summary>
        static List<DorrilixTrackPathPoint> BuildPseudoPath(List<Vector3> points, float width)
        {
            var pts = new List<DorrilixTrackPathPoint>(points.Count);
            int n = points.Count;
            for (int i = 0; i < n; i++)
            {
                // Central difference with wrap-around: for i = 0 of n points, forward is points[1]
                // minus points[n-1].
                var fwd = points[(i + 1) % n] - points[(i - 1 + n) % n];
                fwd.y = 0f;
                // If the neighbours almost coincide horizontally (squared length under 0.001,
                // about 3 cm), forward falls back to next minus current, and this fallback keeps
                // its vertical part.
                if (fwd.sqrMagnitude < 0.001f) fwd = points[(i + 1) % n] - points[i];
                pts.Add(new DorrilixTrackPathPoint(points[i], fwd, width, DorrilixSegmentType.Straight));
            }
            return pts;
        }

        /// <summary>
        /// Matches on the parent's name prefix, so any mesh under a Barrier_, ConcreteWall_, Fence_
        /// or TireWall_ object counts.
        /// </summary>
        public static bool IsSegmentPartCollider(MeshFilter mf)
        {
            var parentT = mf.transform.parent;
            if (parentT == null) return false;
            var name = parentT.name;
            return name.StartsWith("Barrier_") || name.StartsWith("ConcreteWall_") ||
                   name.StartsWith("Fence_") || name.StartsWith("TireWall_");
        }

        public static bool IsDecorativeMarking(MeshFilter mf)
        {
            // Skip thin marking strips so we don't block the road surface.
            var n = mf.name;
            // Substring tests are case-sensitive, and the broad "Line" and "Panel" checks also
            // catch any name containing them.
            if (n.Contains("Face") || n.Contains("SectorLine") || n.Contains("SectorPanel") ||
                n.Contains("GridSlot") || n.Contains("GridBox") || n.Contains("StartFinishLine") ||
                n.Contains("AdBoard") || n.Contains("Neon") || n.Contains("Line") ||
                n.Contains("Panel") || n.Contains("Marking")) return true;
            // Remaining thin strips are identified by their scale.
            return mf.transform.lossyScale.y < 0.15f;
        }

        /// <summary>
        /// Creates one PhysicsMaterial per surface type and shares it among that type's zones in
        /// this call; a later call creates new ones. Zones with no Collider on the same object are
        /// skipped.
        /// </summary>
        public static void AssignSurfaceMaterials(Transform root)
        {
            var dict = new Dictionary<DorrilixSurfaceType, PhysicsMaterial>();
            var zones = root.GetComponentsInChildren<DorrilixSurfaceZone>(true);
            foreach (var z in zones)
            {
                var col = z.GetComponent<Collider>();
                if (col == null) continue;
                if (!dict.TryGetValue(z.surfaceType, out var mat))
                {
                    mat = DorrilixSurfaceProperties.CreatePhysicsMaterial(z.surfaceType);
                    dict[z.surfaceType] = mat;
                }
                col.sharedMaterial = mat;
            }
        }
    }
}
