/*
 * Places the start/finish line about 72% of the way along the start/finish run of path indices
 * taken from the pit lane generator. It records the line pose and pole position on the context.
 * Under a StartingGrid object it builds the line strip, numbered grid boxes stepping back two
 * indices per row with alternating sides, and a gantry. The gantry can also carry five start
 * lights driven by a controller. If the run has fewer than four indices, only the poses are set,
 * from path point 0, and nothing is built.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>Builds the start/finish line, the grid boxes and the start gantry.</summary>
    public static class DorrilixStartingGridGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            List<int> sf = DorrilixPitLaneGenerator.GetStartFinishIndices(ctx.Path);
            if (sf.Count < 4)
            {
                DorrilixTrackPathPoint only = ctx.Path[0];
                ctx.StartLinePosition = only.position;
                ctx.StartLineRotation = Quaternion.LookRotation(only.forward, Vector3.up);
                ctx.PolePosition = only.position + Vector3.up * 0.5f;
                return;
            }

            Transform group = ctx.GetGroup("12_FormulaProps");
            GameObject root = new GameObject("StartingGrid");
            root.transform.SetParent(group, false);

            int count = sf.Count;
            // With 20 indices, RoundToInt(14.4) is 14, which lies within 3 to 18, so the line sits
            // on path index sf[14].
            int poleSlot = Mathf.Clamp(Mathf.RoundToInt(count * 0.72f), 3, count - 2);
            int gridIndex = sf[poleSlot];

            DorrilixTrackPathPoint pt = ctx.Path[gridIndex];
            Quaternion rot = Quaternion.LookRotation(pt.forward, Vector3.up);
            ctx.StartLinePosition = pt.position;
            ctx.StartLineRotation = rot;

            // The box is created at the local origin with the track rotation, and its world
            // position is then set 0.04 above the track point so it sits on the surface.
            DorrilixMeshUtility.CreateBox(root.transform, "StartFinishLine", Vector3.zero,
                new Vector3(pt.width, 0.03f, 1.2f), lib.RaceLineWhite, rot)
                .transform.position = pt.position + Vector3.up * 0.04f;

            int start = poleSlot - 1;
            // Rows are count/3 clamped to 4–22, then capped at start/2 so two-step spacing stays
            // inside the run. With 20 indices, start is 13 and rows is 6, so the boxes use run
            // slots 13, 11, 9, 7, 5 and 3.
            int rows = Mathf.Clamp(count / 3, 4, 22);
            rows = Mathf.Min(rows, Mathf.Max(1, start / 2));
            Material painted = DorrilixMaterialFactory.CreateLit("Dorrilix_GridSlot", new Color(0.92f, 0.92f, 0.92f), 0.1f);
            for (int r = 0; r < rows; r++)
            {
                // The floor at 0 keeps idx a valid position in the run.
                int idx = Mathf.Max(0, start - r * 2);
                DorrilixTrackPathPoint p = ctx.Path[sf[idx]];
                // Even rows go to the left, odd rows to the right, each offset by 20% of the track
                // width from the centre.
                bool left = r % 2 == 0;
                Vector3 lateral = p.Right * (left ? -1f : 1f) * (p.width * 0.2f);
                Vector3 boxPos = p.position + lateral + Vector3.up * 0.045f;
                BuildGridMark(root.transform, r + 1, boxPos, Quaternion.LookRotation(p.forward, Vector3.up), painted);

                // The first row is the pole box, so the pole position is placed 0.5 above it.
                if (r == 0)
                    ctx.PolePosition = p.position + lateral + Vector3.up * 0.5f;
            }

            BuildStartGantry(ctx, lib, root.transform, pt, rot);
        }

        private static void BuildGridMark(Transform parent, int number, Vector3 pos, Quaternion rot, Material mat)
        {
            GameObject box = new GameObject("GridBox_" + number.ToString("00"));
            box.transform.SetParent(parent, false);
            box.transform.SetPositionAndRotation(pos, rot);
            DorrilixMeshUtility.CreateBox(box.transform, "GridBoxLine_Front", new Vector3(0f, 0f, 2.5f), new Vector3(2.6f, 0.02f, 0.16f), mat);
            DorrilixMeshUtility.CreateBox(box.transform, "GridBoxLine_L", new Vector3(-1.3f, 0f, 0f), new Vector3(0.16f, 0.02f, 5f), mat);
            DorrilixMeshUtility.CreateBox(box.transform, "GridBoxLine_R", new Vector3(1.3f, 0f, 0f), new Vector3(0.16f, 0.02f, 5f), mat);
        }

        private static void BuildStartGantry(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent,
                                             DorrilixTrackPathPoint pt, Quaternion rot)
        {
            GameObject gantry = new GameObject("StartFinishGantry");
            gantry.transform.SetParent(parent, false);

            // The direction of travel is flattened to the ground plane. If it points straight up
            // or down, world forward is used instead. The gantry then stands 16 units ahead of the
            // line.
            Vector3 outward = rot * Vector3.forward;
            outward.y = 0f;
            outward = outward.sqrMagnitude > 0.001f ? outward.normalized : Vector3.forward;
            gantry.transform.position = pt.position + outward * 16f;
            gantry.transform.rotation = rot;

            // The span is 6 wider than the track. The pillars stand at each end and the beam sits
            // on top at height 8.
            float span = pt.width + 6f;
            float half = span * 0.5f;
            DorrilixMeshUtility.CreateBox(gantry.transform, "Pillar_L", new Vector3(-half, 4f, 0f), new Vector3(0.6f, 8f, 0.6f), lib.Metal);
            DorrilixMeshUtility.CreateBox(gantry.transform, "Pillar_R", new Vector3(half, 4f, 0f), new Vector3(0.6f, 8f, 0.6f), lib.Metal);
            DorrilixMeshUtility.CreateBox(gantry.transform, "Beam", new Vector3(0f, 8f, 0f), new Vector3(span, 0.7f, 0.9f), lib.Metal);

            // The method returns here when settings are null or lights are turned off, which
            // guarantees ctx.Settings is non-null where holdCarAtStart is read below.
            if (ctx.Settings == null || !ctx.Settings.generateStartLights)
                return;

            Material housing = lib.StartLightHousing;
            Material red = DorrilixMaterialFactory.CreateEmissive("Dorrilix_StartLightRed", new Color(1f, 0.08f, 0.08f), 3f);
            Material green = DorrilixMaterialFactory.CreateEmissive("Dorrilix_StartLightGreen", new Color(0.1f, 1f, 0.15f), 3f);
            Material off = DorrilixMaterialFactory.CreateLit("Dorrilix_StartLightOff", new Color(0.05f, 0.05f, 0.06f), 0.2f, 0f, true);
            Renderer[] bulbs = new Renderer[5];
            for (int i = 0; i < bulbs.Length; i++)
            {
                // i / 4 runs from 0 to 1, so the five lights sit at x = -3, -1.5, 0, 1.5 and 3.
                float x = Mathf.Lerp(-3f, 3f, i / 4f);
                DorrilixMeshUtility.CreateBox(gantry.transform, "LightHousing_" + i, new Vector3(x, 7f, -0.5f), new Vector3(1f, 1.2f, 0.5f), housing);
                GameObject b = DorrilixMeshUtility.CreateCylinder(gantry.transform, "StartLight_" + i, new Vector3(x, 7f, -0.8f),
                    new Vector3(0.5f, 0.1f, 0.5f), off, Quaternion.Euler(90f, 0f, 0f));
                // The object names are renumbered to run 1–5, while the bulbs array stays indexed
                // 0–4.
                b.name = "StartLight_" + (i + 1);
                bulbs[i] = b.GetComponent<Renderer>();
            }

            // All bulbs begin with the off material. The controller receives the same off material
            // along with the red and green ones, so it can switch the bulbs between them.
            DorrilixStartLightController ctrl = gantry.AddComponent<DorrilixStartLightController>();
            ctrl.bulbs = bulbs;
            ctrl.offMaterial = off;
            ctrl.redMaterial = red;
            ctrl.greenMaterial = green;
            ctrl.holdCarUntilGreen = ctx.Settings.holdCarAtStart;
        }
    }
}
