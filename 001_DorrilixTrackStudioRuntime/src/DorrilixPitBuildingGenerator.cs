using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// The pit building: a row of garages behind the pit lane along the start/finish straight,
    /// each with a door facing the lane, a canopy over the lane edge and a pit-lane sponsor
    /// fascia. The row's root is tagged as the pit building placeholder.
    /// </summary>
    public static class DorrilixPitBuildingGenerator
    {
        private const float GarageDepth = 8f;
        private const float GarageHeight = 5f;
        /// <summary>One garage every three path points (about 12 m at the 4 m path spacing).</summary>
        private const int GarageStride = 3;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            if (!ctx.Settings.generatePitBuilding) return;
            List<int> starts = DorrilixPitLaneGenerator.GetStartFinishIndices(ctx.Path);
            // The same rule as the pit lane: without four start/finish points there is no lane to
            // face.
            if (starts.Count < 4) return;

            Transform parent = ctx.GetGroup("11_PitBuildings");
            var building = new GameObject("PitBuilding");
            building.transform.SetParent(parent, false);
            DorrilixGeneratedProp.Tag(building, DorrilixReplacementCategory.PitBuildingPrefab);

            Material door = DorrilixMaterialFactory.CreateLit("Dorrilix_PitGarageDoor", new Color(0.16f, 0.17f, 0.19f), 0.3f, 0.5f);
            // The race control tower stands at the start/finish point a third of the way along,
            // 26 m beyond the road edge; the garages leave its place free.
            int towerAt = starts.Count / 3;
            int garage = 0;
            for (int k = 0; k + 1 < starts.Count; k += GarageStride)
            {
                if (Mathf.Abs(k - towerAt) <= GarageStride) continue;
                DorrilixTrackPathPoint p = ctx.Path[starts[k]];
                float behindLane = p.width * 0.5f + DorrilixPitLaneGenerator.PitLaneInnerClearance + DorrilixPitLaneGenerator.PitLaneWidth;
                float length = GarageStride * Vector3.Distance(p.position, ctx.Path[starts[k + 1]].position) - 0.2f;

                var g = new GameObject("PitGarage_" + (garage + 1).ToString("00"));
                g.transform.SetParent(building.transform, false);
                // Local +X points at the track (the lane is on the left of travel), so the
                // garage front is its +X face.
                g.transform.position = p.position - p.Right * (behindLane + GarageDepth * 0.5f);
                g.transform.rotation = Quaternion.LookRotation(p.forward, Vector3.up);

                DorrilixMeshUtility.CreateBox(g.transform, "Block", new Vector3(0f, GarageHeight * 0.5f, 0f), new Vector3(GarageDepth, GarageHeight, length), lib.Building);
                DorrilixMeshUtility.CreateBox(g.transform, "GarageDoor", new Vector3(GarageDepth * 0.5f + 0.05f, 1.8f, 0f), new Vector3(0.1f, 3.6f, length * 0.75f), door);
                DorrilixMeshUtility.CreateBox(g.transform, "Canopy", new Vector3(GarageDepth * 0.5f + 1.5f, GarageHeight - 0.15f, 0f), new Vector3(3f, 0.3f, length), lib.Metal);

                var face = DorrilixMeshUtility.CreateBillboardQuad(g.transform, "PitFascia_Face", new Vector3(GarageDepth * 0.5f + 0.06f, GarageHeight - 0.7f, 0f),
                    new Vector2(length * 0.9f, 0.8f), lib.Sponsor, Quaternion.Euler(0f, -90f, 0f));
                var surface = face.AddComponent<DorrilixSponsorSurface>();
                surface.panelWidth = length * 0.9f;
                surface.panelHeight = 0.8f;
                surface.group = DorrilixSponsorGroup.PitLane;
                garage++;
            }
        }
    }
}
