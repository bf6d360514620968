/*
 * Builds a flat pit lane beside the start/finish straight. It gathers the path indices tagged with
 * that segment type and offsets each of those points inward to form two edge lines. It turns the
 * edges into an open ribbon mesh with pit asphalt and an asphalt surface zone, then places two box
 * connectors at the first and last tagged points. Everything is parented under the context's
 * "10_PitLane" group.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>Placeholder pit lane ribbon along the inner side of the start/finish segment, with entry and exit connectors.</summary>
    public static class DorrilixPitLaneGenerator
    {
        public const float PitLaneInnerClearance = 9.0f;
        public const float PitLaneWidth = 9.0f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var startIdx = GetStartFinishIndices(ctx.Path);
            // With fewer than four tagged points the method returns before touching the group, so
            // no surface or connectors are made.
            if (startIdx.Count < 4) return;

            var group = ctx.GetGroup("10_PitLane");
            var left = new List<Vector3>();
            var right = new List<Vector3>();
            // Beside the racing surface on the inner side: ~9 m clearance, then ~9 m pit width.
            foreach (int i in startIdx)
            {
                var pt = ctx.Path[i];
                // Negating Right points toward the inner side, so the lane begins past the track's
                // half width plus the clearance.
                var inward = -pt.Right;
                float halfR = pt.width * 0.5f;
                // Worked example: width 12 gives halfR 6, so the inner edge lies 15 m and the
                // outer edge 24 m from the centreline. Both edges are lifted 3 cm above the road
                // surface.
                float ox = halfR + PitLaneInnerClearance + PitLaneWidth;
                left.Add(pt.position + inward * (halfR + PitLaneInnerClearance) + Vector3.up * 0.03f);
                right.Add(pt.position + inward * ox + Vector3.up * 0.03f);
            }

            // Edges follow path order and the ribbon is left open, so it spans only the tagged
            // points.
            var mesh = DorrilixMeshUtility.BuildRibbon(left, right, closed: false, uvTilingPerMeter: 8f, meshName: "Dorrilix_PitLane");
            var surface = new GameObject("PitLaneSurface");
            surface.transform.SetParent(group, false);
            var mf = surface.AddComponent<MeshFilter>(); mf.sharedMesh = mesh;
            var mr = surface.AddComponent<MeshRenderer>(); mr.sharedMaterial = lib.PitAsphalt;
            surface.AddComponent<DorrilixSurfaceZone>().surfaceType = DorrilixSurfaceType.Asphalt;

            // The entry connector uses the last tagged index and the exit uses the first, both
            // taken in path order.
            CreateConnector(ctx, lib, group, ctx.Path[startIdx[startIdx.Count - 1]], "PitEntry");
            CreateConnector(ctx, lib, group, ctx.Path[startIdx[0]], "PitExit");
        }

        private static void CreateConnector(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform group, DorrilixTrackPathPoint pt, string name)
        {
            var inward = -pt.Right;
            float halfR = pt.width * 0.5f;
            // The connector centre sits halfway through the clearance gap, for example 10.5 m
            // inward on a 12 m wide track, between the racing surface and the lane.
            Vector3 p = pt.position + inward * (halfR + DorrilixPitLaneGenerator.PitLaneInnerClearance * 0.5f) + Vector3.up * 0.03f;
            var rot = Quaternion.LookRotation(pt.forward, Vector3.up);
            var conn = DorrilixMeshUtility.CreateBox(group, name, Vector3.zero, new Vector3(9f, 0.02f, 6f), lib.PitAsphalt, rot, false);
            // The world position is set after creation, replacing the zero position passed to
            // CreateBox.
            conn.transform.position = p;
        }

        public static List<int> GetStartFinishIndices(IList<DorrilixTrackPathPoint> path)
        {
            var list = new List<int>();
            for (int i = 0; i < path.Count; i++)
                if (path[i].segmentType == DorrilixSegmentType.StartFinishStraight) list.Add(i);
            return list;
        }
    }
}
