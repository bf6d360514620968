/*
 * Builds the drivable road from the track path. It makes a closed visual ribbon between the left
 * and right edges of every point, a holder of box colliders tagged with a surface type, and a
 * narrower rubbered racing-line ribbon laid just above the road. Edges come from each point's
 * position, its Right vector and half its width. The weather setting feeds both the material
 * choice and the collider surface type through the road material builder, so the two stay matched.
 * Build returns the road surface object, or null when the path has fewer than three points.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixRoadMeshBuilder
    {
        /// <summary>
        /// Height of the visual road above each path point; the racing line is stacked on top of
        /// this.
        /// </summary>
        private const float RoadSurfaceOffset = 0.04f;
        /// <summary>
        /// Length of each collider box along the path direction, independent of the spacing between
        /// path points.
        /// </summary>
        private const float SegmentLength = 5.5f;
        /// <summary>
        /// Height of each collider box; Build also reuses it as the fraction of road width for the
        /// racing line's half width.
        /// </summary>
        private const float ColliderThickness = 0.12f;
        private const float ColliderTopOffset = 0.06f;

        public static GameObject Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            Transform roadParent = ctx.GetGroup("01_Road");
            List<DorrilixTrackPathPoint> path = ctx.Path;
            int n = path.Count;
            if (n < 3) return null;

            var left = new List<Vector3>(n);
            var right = new List<Vector3>(n);
            for (int i = 0; i < n; i++)
            {
                DorrilixTrackPathPoint p = path[i];
                Vector3 r = p.Right;
                float half = p.width * 0.5f;
                Vector3 center = p.position + Vector3.up * RoadSurfaceOffset;
                left.Add(center - r * half);
                right.Add(center + r * half);
            }

            Material roadMat = DorrilixRoadMaterialBuilder.GetBaseRoadMaterial(lib, ctx.Settings.weather);
            // Sets the queue on the library material itself, just after the default geometry queue
            // of 2000, so every user of that material gets the change.
            roadMat.renderQueue = 2002;
            Mesh visual = DorrilixMeshUtility.BuildRibbon(left, right, closed: true, uvTilingPerMeter: 8f, meshName: "Dorrilix_RoadMesh");
            GameObject go = new GameObject("RoadSurface");
            go.transform.SetParent(roadParent, false);
            go.AddComponent<MeshFilter>().sharedMesh = visual;
            go.AddComponent<MeshRenderer>().sharedMaterial = roadMat;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.RoadMaterial, true);

            // Wet weather switches the colliders to the wet asphalt surface, matching the wet road
            // material picked above.
            DorrilixSurfaceType surface = DorrilixRoadMaterialBuilder.IsWetWeather(ctx.Settings.weather)
                ? DorrilixSurfaceType.WetAsphalt : DorrilixSurfaceType.Asphalt;
            AddSegmentColliders(go.transform, path, surface);

            var cLeft = new List<Vector3>(n);
            var cRight = new List<Vector3>(n);
            for (int i = 0; i < n; i++)
            {
                DorrilixTrackPathPoint p = path[i];
                Vector3 r = p.Right;
                // Half width is 12 percent of the road width, floored at 0.6 m. A 12 m road gives
                // a 2.88 m wide line; a 4 m road gets the 1.2 m minimum.
                float half = Mathf.Max(0.6f, p.width * ColliderThickness);
                // The line sits 1 cm above the 4 cm road surface offset.
                Vector3 center = p.position + Vector3.up * (RoadSurfaceOffset + 0.01f);
                cLeft.Add(center - r * half);
                cRight.Add(center + r * half);
            }
            Mesh line = DorrilixMeshUtility.BuildRibbon(cLeft, cRight, closed: true, uvTilingPerMeter: 8f, meshName: "Dorrilix_RubberLine");
            GameObject lineGo = new GameObject("RubberRacingLine");
            lineGo.transform.SetParent(roadParent, false);
            lineGo.AddComponent<MeshFilter>().sharedMesh = line;
            lineGo.AddComponent<MeshRenderer>().sharedMaterial = lib.RubberLine;
            return go;
        }

        /// <summary>
        /// Creates one box collider per path point under a fresh RoadColliders child. It can be
        /// called on its own to rebuild the colliders with another surface type.
        /// </summary>
        public static void AddSegmentColliders(Transform roadParent, IList<DorrilixTrackPathPoint> path, DorrilixSurfaceType surface)
        {
            Transform existing = roadParent.Find("RoadColliders");
            // Removing an earlier holder first means repeated calls replace the colliders instead
            // of stacking a second set.
            if (existing != null) Object.DestroyImmediate(existing.gameObject);
            GameObject holder = new GameObject("RoadColliders");
            holder.transform.SetParent(roadParent, false);
            for (int i = 0; i < path.Count; i++)
            {
                DorrilixTrackPathPoint p = path[i];
                GameObject seg = new GameObject("RoadCol_" + i.ToString("0000"));
                seg.transform.SetParent(holder.transform, false);
                float cy = p.position.y + ColliderTopOffset - ColliderTopOffset;
                Vector3 center = new Vector3(p.position.x, cy, p.position.z);
                // Each box is turned to its point's forward direction, so its 5.5 m length runs
                // along the track.
                seg.transform.SetPositionAndRotation(center, Quaternion.LookRotation(p.forward, Vector3.up));
                BoxCollider col = seg.AddComponent<BoxCollider>();
                // Boxes are 0.6 m wider than the road, reaching 0.3 m past each edge.
                col.size = new Vector3(p.width + 0.6f, ColliderThickness, SegmentLength);
                // A new physics material is created for every segment rather than shared.
                col.sharedMaterial = DorrilixSurfaceProperties.CreateDrivablePhysicsMaterial();
                DorrilixSurfaceZone zone = seg.AddComponent<DorrilixSurfaceZone>();
                zone.surfaceType = surface;
            }
        }
    }
}
