/*
 * Places tyre-wall props along both sides of the track path, but only at poses whose segment type
 * counts as a dangerous corner, collecting them under a TireWalls holder in the barriers group.
 * Each prop is a four-by-three checkerboard stack of jittered tyres with a metal cap rail, two
 * posts and one box collider; the holder is removed again when no prop was placed.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixTireWallGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            if (!ctx.Settings.generateTireWalls) return;

            var barrierParent = ctx.GetGroup("03_Barriers");
            var holder = new GameObject("TireWalls");
            holder.transform.SetParent(barrierParent, false);

            // The library material and a darker worn one are alternated across the stack.
            var tireA = lib.TireWall;
            var tireB = DorrilixMaterialFactory.CreateLit("Dorrilix_TireWallWorn", new Color(0.12f, 0.12f, 0.12f), 0.15f, 0f);

            // City tracks pass an offset of 3 - 0.6 = 2.4, every other environment 6 - 0.6 = 5.4.
            float offset = (ctx.Settings.environment == DorrilixEnvironmentType.City ? 3f : 6f) - 0.6f;
            int every = 3; // dense wall at every danger corner
            int created = 0;

            // Side 1 walks the path with invert set; the name counter runs on across both sides,
            // so names stay unique.
            for (int side = 0; side < 2; side++)
            {
                bool invert = side == 1;
                foreach (var pose in DorrilixSidePlacer.Walk(ctx.Path, every, invert, offset))
                {
                    if (!DorrilixSidePlacer.IsDangerousCorner(pose.segmentType)) continue;

                    CreateTireStack(ctx, holder.transform, "TireWall_" + created.ToString("000"),
                        pose.position, pose.rotation, tireA, tireB, lib.Metal);
                    created++;
                }
            }

            if (created == 0) Object.DestroyImmediate(holder);
        }

        private static void CreateTireStack(DorrilixGenerationContext ctx, Transform parent, string name,
            Vector3 pos, Quaternion rot, Material tyreA, Material tyreB, Material metal)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = rot;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.TireWallPrefab);

            float width = 2.1f;
            float tyreH = 0.35f;
            float tyreD = 0.7f;

            // Four columns of three stacked tyres, each with a little jitter.
            for (int col = 0; col < 4; col++)
            {
                for (int row = 0; row < 3; row++)
                {
                    // Column centres are (col - 1.5) × 0.7, giving -1.05, -0.35, 0.35 and 1.05,
                    // which is why the posts sit at half of the 2.1 width; rows rise 0.35, about
                    // 1.00 and 1.65, each stepping back 0.12.
                    float x = (col - 1.5f) * tyreD + ctx.RandomRange(-0.04f, 0.04f);
                    float y = tyreH + row * tyreH * 1.85f;
                    float z = -row * 0.12f + ctx.RandomRange(-0.03f, 0.03f);
                    // (row + col) parity gives a checkerboard of the two tyre materials.
                    var mat = ((row + col) % 2 == 0) ? tyreA : tyreB;
                    DorrilixMeshUtility.CreateCylinder(go.transform, "Tire_" + col + "_" + row,
                        new Vector3(x, y, z), new Vector3(tyreD, 0.20f, tyreD), mat,
                        Quaternion.Euler(90f, ctx.RandomRange(-8f, 8f), 0f));
                }
            }

            // Cap rail + twin posts.
            float capY = 2.095f;
            DorrilixMeshUtility.CreateBox(go.transform, "CapRail", new Vector3(0, capY, -0.2f),
                new Vector3(width + 0.7f, 0.12f, 0.25f), metal);
            for (int p = 0; p < 2; p++)
            {
                float px = p == 0 ? -width * 0.5f : width * 0.5f;
                DorrilixMeshUtility.CreateBox(go.transform, "Post_" + p, new Vector3(px, capY * 0.5f, -0.35f),
                    new Vector3(0.10f, capY, 0.10f), metal);
            }

            // The box is 3.2 × 2.395 × 1.1 and centred at y 0.943, so it covers y -0.255 to 2.14,
            // from just below ground to about the top of the cap rail.
            var box = go.AddComponent<BoxCollider>();
            box.center = new Vector3(0f, capY * 0.45f, -0.15f);
            box.size = new Vector3(width + 0.7f + 0.4f, capY + 0.3f, tyreD + 0.4f);
        }
    }
}
