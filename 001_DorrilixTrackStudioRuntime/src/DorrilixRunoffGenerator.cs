/*
 * Builds a flat runoff band on each side of the track, sized by the segment type and surfaced
 * according to the environment setting. For every path point, the band starts at the road edge and
 * extends outward by a width chosen from the segment type, with both edges held 4 cm above the
 * point. Each side becomes a closed ribbon with a surface zone tagged with the same surface type
 * that chose its material.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixRunoffGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<DorrilixTrackPathPoint> path = ctx.Path;
            int n = path.Count;
            // Paths with fewer than four points get no runoff.
            if (n < 4) return;
            Transform parent = ctx.GetGroup("05_Runoff");
            DorrilixSurfaceType surface = EnvironmentSurface(ctx.Settings.environment);
            Material mat = SurfaceMaterial(lib, surface);

            for (int side = 0; side < 2; side++)
            {
                bool rightSide = side == 1;
                // The left band pushes out along negative Right, the right band along positive
                // Right.
                float sign = rightSide ? 1f : -1f;
                var left = new List<Vector3>(n);
                var right = new List<Vector3>(n);

                for (int i = 0; i < n; i++)
                {
                    DorrilixTrackPathPoint p = path[i];
                    Vector3 dir = p.Right * sign;
                    float half = p.width * 0.5f;
                    float width = RunoffWidth(p.segmentType);
                    Vector3 innerEdge = p.position + dir * half;
                    // Only the height is reset, to the point's own height plus 4 cm, so both edges
                    // sit at the same height even if the Right vector has a vertical part.
                    innerEdge.y = p.position.y + 0.04f;
                    // On the right side the inner edge goes into the list named left and the outer
                    // edge into right; the left side swaps them so both ribbons wind the same way.
                    (rightSide ? left : right).Add(innerEdge);
                    // On a 12 m heavy-turn point, the band runs from 6 m to 20 m off the centre
                    // line.
                    Vector3 outerEdge = p.position + dir * (half + width);
                    outerEdge.y = p.position.y + 0.04f;
                    (rightSide ? right : left).Add(outerEdge);
                }

                Mesh mesh = DorrilixMeshUtility.BuildRibbon(left, right, closed: true, uvTilingPerMeter: 12f,
                    meshName: "Dorrilix_Runoff_" + (rightSide ? "R" : "L"));
                GameObject go = new GameObject("Runoff_" + (rightSide ? "Right" : "Left"));
                go.transform.SetParent(parent, false);
                go.AddComponent<MeshFilter>().sharedMesh = mesh;
                go.AddComponent<MeshRenderer>().sharedMaterial = mat;
                DorrilixSurfaceZone zone = go.AddComponent<DorrilixSurfaceZone>();
                zone.surfaceType = surface;
            }
        }

        /// <summary>
        /// Wider runoff for harder corners: heavy turns get 14 m, chicanes 10 m, normal turns 8 m
        /// and every other segment type 6 m.
        /// </summary>
        private static float RunoffWidth(DorrilixSegmentType type)
        {
            switch (type)
            {
                case DorrilixSegmentType.HeavyTurn: return 14f;
                case DorrilixSegmentType.Chicane: return 10f;
                case DorrilixSegmentType.NormalTurn: return 8f;
                default: return 6f;
            }
        }

        /// <summary>
        /// Desert and coastal map to sand, forest and any unlisted environment to grass, mountain
        /// to rock, snow to snow and city to concrete.
        /// </summary>
        public static DorrilixSurfaceType EnvironmentSurface(DorrilixEnvironmentType env)
        {
            switch (env)
            {
                case DorrilixEnvironmentType.Desert: return DorrilixSurfaceType.Sand;
                case DorrilixEnvironmentType.Coastal: return DorrilixSurfaceType.Sand;
                case DorrilixEnvironmentType.Forest: return DorrilixSurfaceType.Grass;
                case DorrilixEnvironmentType.Mountain: return DorrilixSurfaceType.Rock;
                case DorrilixEnvironmentType.Snow: return DorrilixSurfaceType.Snow;
                case DorrilixEnvironmentType.City: return DorrilixSurfaceType.Concrete;
                default: return DorrilixSurfaceType.Grass;
            }
        }

        /// <summary>
        /// Sand, snow and unlisted types share the off-road ground material. EnvironmentSurface
        /// never returns gravel, so that case is reached only through other callers.
        /// </summary>
        public static Material SurfaceMaterial(DorrilixMaterialLibrary lib, DorrilixSurfaceType type)
        {
            switch (type)
            {
                case DorrilixSurfaceType.Sand: return lib.OffRoadGround;
                case DorrilixSurfaceType.Grass: return lib.Grass;
                case DorrilixSurfaceType.Rock: return lib.Rock;
                case DorrilixSurfaceType.Snow: return lib.OffRoadGround;
                case DorrilixSurfaceType.Concrete: return lib.Concrete;
                case DorrilixSurfaceType.Gravel: return lib.Gravel;
                default: return lib.OffRoadGround;
            }
        }
    }
}
