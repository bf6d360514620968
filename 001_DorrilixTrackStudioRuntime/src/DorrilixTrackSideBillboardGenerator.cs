/*
 * Places sponsor panels along both sides of the track. For each side it walks path poses every 8
 * steps for ad boards and, when safety fences are on, every 16 steps further out for taller
 * banners. Each pose is kept at random with a chance tied to density. Kept panels are turned to
 * face the track and created under one host object.
 */
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Track-side dressing: big ad boards and, where safety fences are enabled,
    /// taller banners alongside the track.
    /// </summary>
    public static class DorrilixTrackSideBillboardGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var s = ctx.Settings;
            // Densities at or below 0.001 count as off, and no host object is created.
            if (!s.generateTrackSideBillboards || s.trackSideBillboardDensity <= 0.001f) return;

            Transform root = ctx.GetGroup("09_SponsorBillboards");
            GameObject host = new GameObject("TracksideBillboards");
            host.transform.SetParent(root, false);

            // Used as a per-pose keep chance: 0.5 keeps about half of the boards and, through the
            // 0.6 factor, about 0.3 of the banners.
            float density = Mathf.Clamp01(s.trackSideBillboardDensity);
            // City tracks set boards 3 m out and others 6 m; banners sit 1.5 m beyond that.
            float outerOffset = s.environment == DorrilixEnvironmentType.City ? 3.0f : 6.0f;
            float safetyOffset = outerOffset + 1.5f;
            int stepGrid = 8;
            // The counter is shared by both sides and both panel kinds, so names under the host do
            // not repeat, e.g. AdBoard_001 followed later by AdBanner_042.
            int panelNumber = 1;

            for (int side = 0; side < 2; side++)
            {
                bool rightSide = side == 1;

                // --- Big ad boards (primary sponsor presence) ---
                foreach (var pose in DorrilixSidePlacer.Walk(ctx.Path, stepGrid, rightSide, outerOffset))
                {
                    // A random draw is taken for every pose, whether or not the panel is kept.
                    if (ctx.RandomRange(0f, 1f) > density) continue;

                    Vector3 inward = InwardDir(pose.rotation, rightSide);
                    float width = ctx.RandomRange(3.2f, 4.6f);
                    float height = ctx.RandomRange(0.75f, 1.05f);

                    // Nudged 0.28 m toward the track. The centre height includes half the panel
                    // height, so the lower edge stays 0.55 m up for a panel centred on pos.
                    Vector3 pos = pose.position + inward * 0.28f + Vector3.up * (0.55f + height * 0.5f);
                    Quaternion rot = FaceTrack(pose.rotation, rightSide);

                    DorrilixSponsorPlaceholderGenerator.CreatePanel(
                        ctx, host.transform, $"AdBoard_{panelNumber++:000}",
                        pos, rot, new Vector2(width, height), lib);
                }

                // --- Taller banners at a wider step ---
                if (s.generateSafetyFences)
                {
                    foreach (var pose in DorrilixSidePlacer.Walk(ctx.Path, stepGrid * 2, rightSide, safetyOffset))
                    {
                        if (ctx.RandomRange(0f, 1f) > density * 0.6f) continue;

                        Vector3 inward = InwardDir(pose.rotation, rightSide);
                        // Tall, wide sign that reads from far off.
                        float width = ctx.RandomRange(4.0f, 6.0f);
                        float height = ctx.RandomRange(1.6f, 2.2f);

                        // Banners sit only 0.1 m inward and higher up, with 1.4 m of base
                        // clearance under the same centring.
                        Vector3 pos = pose.position + inward * 0.1f + Vector3.up * (1.4f + height * 0.5f);
                        Quaternion rot = FaceTrack(pose.rotation, rightSide);

                        DorrilixSponsorPlaceholderGenerator.CreatePanel(
                            ctx, host.transform, $"AdBanner_{panelNumber++:000}",
                            pos, rot, new Vector2(width, height), lib);
                    }
                }
            }
        }

        private static Vector3 InwardDir(Quaternion sideRot, bool rightSide)
        {
            // The pose's local right axis points inward on the left side and is negated for the
            // right side.
            Vector3 inward = sideRot * Vector3.right;
            return rightSide ? -inward : inward;
        }

        private static Quaternion FaceTrack(Quaternion sideRot, bool rightSide)
        {
            // A quarter yaw in the pose's frame, opposite for each side, so both rows turn toward
            // the track.
            return sideRot * Quaternion.Euler(0f, rightSide ? 90f : -90f, 0f);
        }
    }
}
