/*
 * Builds overhead sponsor gantries at a few straight-section points along the track path. Build
 * picks the path indices and BuildGantry puts up two metal pillars and a top beam under a root
 * that faces along the track. The sponsor panels under the beam go into a separate sponsor group
 * rather than under each gantry root. So each panel's world pose is worked out from the gantry
 * root before the panel is created.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Sponsor billboard gantries spanning the track on straights, built from
    /// placeholder meshes.
    /// </summary>
    public static class DorrilixBillboardGantryGenerator
    {
        private const float GantryHeight = 8.5f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var s = ctx.Settings;
            // Nothing is built when the feature is off or the requested count is zero or negative.
            if (!s.enableBillboardGantries || s.billboardGantryCount <= 0) return;

            var group = ctx.GetGroup("08_BillboardGantries");
            var sponsorGroup = ctx.GetGroup("09_SponsorBillboards");

            var straights = DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.Straight);
            // Plain straights are preferred; the start/finish straight is used only when the path
            // has no plain straight at all.
            if (straights.Count == 0)
                straights = DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.StartFinishStraight);
            if (straights.Count == 0) return;

            var idx = DorrilixPlacementUtility.PickSpread(straights, s.billboardGantryCount);
            // The panel setting is clamped to 1–4, so a zero or negative value still gives one
            // panel.
            int panels = Mathf.Clamp(s.billboardPanelsPerGantry, 1, 4);
            // Gantry numbers start at 1 and follow the order PickSpread returns.
            int n = 1;
            foreach (int i in idx)
                BuildGantry(ctx, lib, group, sponsorGroup, ctx.Path[i], n++, panels);
        }

        private static void BuildGantry(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib,
            Transform group, Transform sponsorGroup, DorrilixTrackPathPoint pt, int number, int panels)
        {
            var root = new GameObject("BillboardGantry_" + number.ToString("000"));
            root.transform.SetParent(group, false);
            root.transform.position = pt.position;
            root.transform.rotation = Quaternion.LookRotation(pt.forward, Vector3.up);

            // Adding 6 m to the track width puts each pillar 3 m beyond the road edge. For
            // example, width 12 gives span 18 and pillars at x = ±9.
            float span = pt.width + 6f;
            float half = span * 0.5f;

            // Pillars + top beam (placeholder gantry).
            DorrilixMeshUtility.CreateBox(root.transform, "Pillar_L",
                new Vector3(-half, GantryHeight * 0.5f, 0f),
                new Vector3(0.6f, GantryHeight, 0.6f), lib.Metal);
            DorrilixMeshUtility.CreateBox(root.transform, "Pillar_R",
                new Vector3(half, GantryHeight * 0.5f, 0f),
                new Vector3(0.6f, GantryHeight, 0.6f), lib.Metal);
            DorrilixMeshUtility.CreateBox(root.transform, "TopBeam",
                new Vector3(0f, GantryHeight, 0f),
                new Vector3(span, 0.6f, 0.6f), lib.Metal);

            // Sponsor panels hanging under the beam.
            float bandWidth = span * 0.92f;
            // With span 18 and 3 panels the band is 16.56, each slot is 5.52, and each panel is
            // 4.75 wide. Panel centres land at x = -5.52, 0 and 5.52. A single panel uses 76% of
            // its slot instead of 86%.
            float slot = bandWidth / panels;
            float panelW = slot * (panels == 1 ? 0.76f : 0.86f);
            for (int p = 0; p < panels; p++)
            {
                float x = -bandWidth * 0.5f + slot * (p + 0.5f);
                // TransformPoint is needed because the panel is parented to sponsorGroup, not to
                // this root. The offset in root space must become a world position.
                Vector3 worldPos = root.transform.TransformPoint(
                    new Vector3(x, 6.9f, 0.4f));
                DorrilixSponsorPlaceholderGenerator.CreatePanel(ctx, sponsorGroup,
                    "SponsorPanel_G" + number.ToString("000") + "_" + (p + 1).ToString(),
                    worldPos, root.transform.rotation,
                    new Vector2(panelW, 2.2f), lib);
            }
        }
    }
}
