/*
 * Scatters environment dressing around the circuit on a jittered grid, keeping it away from the
 * road and scaling how much is placed by the optimization profile's density. Build takes the
 * path's centroid and farthest horizontal distance to size a circular scatter area. It creates the
 * shared materials once, then walks the grid and filters each candidate by that circle, by
 * distance to a subsampled path and by a density-scaled random chance. Each survivor goes to
 * PlaceCluster, which picks one builder by environment preset. Every builder parents its geometry
 * under one "Surroundings" root, and all randomness is drawn from the context.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Environment dressing — groves, rocks, field patches, ponds, suburban blocks, desert
    /// dunes/shrubs — scattered around the circuit and kept clear of the road itself.
    /// Density follows the circuit's optimization target so heavy exports strip the
    /// dressing down.
    /// </summary>
    public static class DorrilixSurroundingsGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // When the flag is off, Build returns before touching the environment group, so no
            // root object is created.
            if (!ctx.Settings.generateEnvironmentPropSets) return;
            Transform env = ctx.GetGroup("20_Environment");
            var root = new GameObject("Surroundings");
            root.transform.SetParent(env, false);

            // A profile on the context wins; otherwise a default one is built for the target, and
            // its density scalar drives both the cluster cap and the per-cell chance below.
            var profile = ctx.Profile != null ? ctx.Profile : DorrilixOptimizationProfile.CreateDefault(ctx.Settings.optimizationTarget);
            float density = profile.PropDensityScalar(ctx.Settings.propDensity);

            Vector3 centroid = Centroid(ctx.Path, out float radius);
            float area = radius + 210f;                    // scatter extent beyond the circuit
            // Measured from path points, so a 12 m track gives 6 + 30 = 36 m of clearance from the
            // centre line.
            float clearUnchanged = ctx.Settings.trackWidthMeters * 0.5f + 30f; // min gap from asphalt edge
            // Density 1 allows at most 340 clusters and 0.5 allows 170; once the cap is hit both
            // loops stop, so later grid columns (higher x) get nothing.
            int targetClusters = Mathf.RoundToInt(340f * density);
            int placed = 0;
            DorrilixEnvironmentType env0 = ctx.Settings.environment;

            // Shared lit materials for the dressing.
            Material trunkMat = DorrilixMaterialFactory.CreateLit("Dorrilix_S_Trunk", new Color(0.30f, 0.21f, 0.12f), 0.10f, 0f, true);
            // One of these three is picked per tree, not per grove.
            Material[] canopyMats = new Material[]
            {
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Canopy_A", new Color(0.14f, 0.32f, 0.12f), 0.08f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Canopy_B", new Color(0.19f, 0.38f, 0.15f), 0.08f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Canopy_C", new Color(0.24f, 0.34f, 0.13f), 0.08f, 0f, true)
            };
            Material[] fieldMats = new Material[]
            {
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Field_A", new Color(0.42f, 0.52f, 0.26f), 0.05f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Field_B", new Color(0.68f, 0.6f, 0.32f), 0.05f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_S_Field_C", new Color(0.50f, 0.44f, 0.28f), 0.05f, 0f, true)
            };
            Material waterMat = DorrilixMaterialFactory.CreateTransparent("Dorrilix_S_Pond", new Color(0.15f, 0.35f, 0.55f, 0.8f), 0.9f);

            // Coarse grid across the bounding box, then thin it by path proximity.
            int pathSample = Mathf.Max(1, ctx.Path.Count / 160); // subsample path for the distance test
            // The 34 m step with ±13.6 m jitter (40% of a cell) keeps neighbouring candidates at
            // least 6.8 m apart along each axis.
            for (float x = -area; x <= area && placed < targetClusters; x += 34f)
            {
                for (float z = -area; z <= area && placed < targetClusters; z += 34f)
                {
                    var pos = centroid + new Vector3(x + ctx.RandomRange(-13.6f, 13.6f), 0f, z + ctx.RandomRange(-13.6f, 13.6f));
                    // The same height the terrain generator uses for its outer ground, so flat
                    // props sit on the terrain beyond the road corridor.
                    pos.y = -0.05f;
                    var flat = new Vector2(pos.x, pos.z);
                    var c2d = new Vector2(centroid.x, centroid.z);
                    // Trims the square grid to a circle of radius area; rejected corners do not
                    // count toward the cap.
                    if (Vector2.Distance(flat, c2d) > area) continue;
                    // Distance is taken to every pathSample-th path point rather than to segments;
                    // with 800 points, every 5th point is tested.
                    if (MinDistanceToPath(pos, ctx.Path, pathSample) < clearUnchanged) continue; // keep road clear
                    // With density 1 each surviving cell has a 0.55 chance of getting a cluster.
                    if (!ctx.RandomChance(0.55f * density)) continue;

                    PlaceCluster(ctx, root.transform, pos, env0, lib, canopyMats, trunkMat, fieldMats, waterMat);
                    placed++;
                }
            }

            // An empty root is removed so no placeholder object remains in the hierarchy.
            if (root.transform.childCount == 0) Object.DestroyImmediate(root);
        }

        /// <summary>Place one dressing unit weighted to the environment preset.</summary>
        private static void PlaceCluster(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, DorrilixEnvironmentType env,
            DorrilixMaterialLibrary lib, Material[] canopy, Material trunk, Material[] fields, Material water)
        {
            // One roll decides the cluster kind.
            float pick = ctx.RandomRange(0f, 1f);
            // Shares per preset: Forest 68/22/10, Desert 60/25/15, Mountain 50/40/10, Snow
            // 50/30/20, City and NightCircuit 70/20/10, and anything else 40/30/15/15 across
            // grove, farmland, rocks and pond.
            switch (env)
            {
                case DorrilixEnvironmentType.Forest:
                    if (pick < 0.68f) TreeGrove(ctx, parent, pos, canopy, trunk);
                    else if (pick < 0.9f) Farmland(ctx, parent, pos, fields);
                    else Pond(ctx, parent, pos, water);
                    break;
                case DorrilixEnvironmentType.Desert:
                    if (pick < 0.6f) RockCluster(ctx, parent, pos, lib);
                    else if (pick < 0.85f) Dune(ctx, parent, pos);
                    else Shrub(ctx, parent, pos);
                    break;
                case DorrilixEnvironmentType.Mountain:
                    if (pick < 0.5f) RockCluster(ctx, parent, pos, lib);
                    else if (pick < 0.9f) TreeGrove(ctx, parent, pos, canopy, trunk);
                    else Farmland(ctx, parent, pos, fields);
                    break;
                case DorrilixEnvironmentType.Snow:
                    if (pick < 0.5f) RockCluster(ctx, parent, pos, lib);
                    else if (pick < 0.8f) TreeGrove(ctx, parent, pos, canopy, trunk);
                    else Farmland(ctx, parent, pos, fields);
                    break;
                case DorrilixEnvironmentType.City:
                case DorrilixEnvironmentType.NightCircuit:
                    if (pick < 0.7f) SuburbBlock(ctx, parent, pos, lib);
                    else if (pick < 0.9f) Farmland(ctx, parent, pos, fields);
                    else TreeGrove(ctx, parent, pos, canopy, trunk);
                    break;
                default: // Countryside
                    if (pick < 0.4f) TreeGrove(ctx, parent, pos, canopy, trunk);
                    else if (pick < 0.7f) Farmland(ctx, parent, pos, fields);
                    else if (pick < 0.85f) RockCluster(ctx, parent, pos, lib);
                    else Pond(ctx, parent, pos, water);
                    break;
            }
        }

        private static void TreeGrove(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, Material[] canopy, Material trunk)
        {
            var grove = new GameObject("Grove");
            grove.transform.SetParent(parent, false);
            grove.transform.position = pos;
            // Only the grove parent is tagged, so a replacement swaps the whole grove and not
            // single trees.
            DorrilixGeneratedProp.Tag(grove, DorrilixReplacementCategory.TreePrefab, false);
            int trees = ctx.RandomRange(3, 8);
            for (int t = 0; t < trees; t++)
            {
                Vector3 local = new Vector3(ctx.RandomRange(-9f, 9f), 0f, ctx.RandomRange(-9f, 9f));
                float h = ctx.RandomRange(4f, 9f);
                var tree = new GameObject("Tree_" + t);
                tree.transform.SetParent(grove.transform, false);
                tree.transform.localPosition = local;
                tree.transform.localRotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
                // Trunk and canopy sizes both scale with h, so taller trees also get bigger,
                // higher canopies.
                DorrilixMeshUtility.CreateCylinder(tree.transform, "Trunk", new Vector3(0f, h * 0.28f, 0f), new Vector3(0.4f, h * 0.3f, 0.4f), trunk);
                // Every blob of one tree shares this material so the tree reads as one colour.
                var mat = canopy[ctx.RandomRange(0, canopy.Length)];
                int blobs = ctx.RandomRange(2, 4);
                for (int k = 0; k < blobs; k++)
                {
                    // Blobs sit between 0.6h and 0.85h high; for h = 8 that is 4.8 to 6.8 m,
                    // spread ±1.2 m sideways.
                    Vector3 off = new Vector3(ctx.RandomRange(-h * 0.15f, h * 0.15f), h * ctx.RandomRange(0.6f, 0.85f), ctx.RandomRange(-h * 0.15f, h * 0.15f));
                    DorrilixMeshUtility.CreateLowPolySphere(tree.transform, "Leaf", off, Vector3.one * h * ctx.RandomRange(0.4f, 0.6f), mat);
                }
            }
        }

        private static void RockCluster(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, DorrilixMaterialLibrary lib)
        {
            var rocks = new GameObject("Rocks");
            rocks.transform.SetParent(parent, false);
            rocks.transform.position = pos;
            DorrilixGeneratedProp.Tag(rocks, DorrilixReplacementCategory.RockPrefab, false);
            int count = ctx.RandomRange(2, 5);
            for (int i = 0; i < count; i++)
            {
                var rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
                rock.name = "Rock_" + i;
                rock.transform.SetParent(rocks.transform, false);
                float s = ctx.RandomRange(1.5f, 4.5f);
                // For s = 2 the cube is 1.2 to 1.8 tall with its centre at 0.6, so its base ends
                // between 0 and 0.3 below the cluster origin and the rock looks partly buried.
                rock.transform.localPosition = new Vector3(ctx.RandomRange(-6f, 6f), s * 0.3f, ctx.RandomRange(-6f, 6f));
                rock.transform.localRotation = Quaternion.Euler(ctx.RandomRange(0f, 40f), ctx.RandomRange(0f, 360f), ctx.RandomRange(0f, 40f));
                rock.transform.localScale = new Vector3(s, s * ctx.RandomRange(0.6f, 0.9f), s * ctx.RandomRange(0.8f, 1.3f));
                // Rocks keep no collider; only their render mesh remains.
                DorrilixMeshUtility.RemoveCollider(rock);
                DorrilixMeshUtility.ApplyMaterial(rock, lib.Rock);
            }
        }

        private static void Farmland(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, Material[] fields)
        {
            float w = ctx.RandomRange(16f, 34f);
            float l = ctx.RandomRange(16f, 34f);
            // Width and length come from the same range, so a yaw of 0 to 90 degrees already
            // covers every orientation. Fields and ponds get no replacement tag.
            DorrilixMeshUtility.CreateBox(parent, "Field", pos + Vector3.up * 0.04f, new Vector3(w, 0.08f, l), fields[ctx.RandomRange(0, fields.Length)],
                Quaternion.Euler(0f, ctx.RandomRange(0f, 90f), 0f));
        }

        private static void Pond(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, Material water)
        {
            float r = ctx.RandomRange(10f, 26f);
            // The small lift and the 0.6 to 1.2 aspect give each pond an elongated sheet just
            // above the ground.
            DorrilixMeshUtility.CreateQuad(parent, "Pond", pos + Vector3.up * 0.03f, new Vector2(r, r * ctx.RandomRange(0.6f, 1.2f)), water,
                Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f));
        }

        private static void SuburbBlock(DorrilixGenerationContext ctx, Transform parent, Vector3 pos, DorrilixMaterialLibrary lib)
        {
            var block = new GameObject("Suburb");
            block.transform.SetParent(parent, false);
            block.transform.position = pos;
            block.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 90f), 0f);
            DorrilixGeneratedProp.Tag(block, DorrilixReplacementCategory.CityBuildingPrefab, false);
            int houses = ctx.RandomRange(2, 5);
            for (int h = 0; h < houses; h++)
            {
                float hh = ctx.RandomRange(6f, 26f); // multi-storey
                float w = ctx.RandomRange(6f, 12f);
                float l = ctx.RandomRange(6f, 12f);
                // Raising the centre by half the height puts each box's base on the block's origin
                // plane.
                Vector3 local = new Vector3(ctx.RandomRange(-10f, 10f), hh * 0.5f, ctx.RandomRange(-10f, 10f));
                DorrilixMeshUtility.CreateBox(block.transform, "Block_" + h, local, new Vector3(w, hh, l), lib.Building);
            }
        }

        private static void Dune(DorrilixGenerationContext ctx, Transform parent, Vector3 pos)
        {
            float s = ctx.RandomRange(14f, 32f);
            // Softly shaded sand so dunes read as a lit form instead of a posterised patch.
            Material duneMat = DorrilixMaterialFactory.CreateLit("Dorrilix_S_Dune", new Color(0.8f, 0.7f, 0.45f), 0.05f, 0f, true);
            // The dune is sunk by 0.15s so only a low mound shows; it is tagged as a rock for
            // replacement.
            var dune = DorrilixMeshUtility.CreateLowPolySphere(parent, "Dune", pos + Vector3.down * s * 0.15f, new Vector3(s, s * 0.3f, s), duneMat);
            DorrilixGeneratedProp.Tag(dune, DorrilixReplacementCategory.RockPrefab, false);
        }

        private static void Shrub(DorrilixGenerationContext ctx, Transform parent, Vector3 pos)
        {
            float s = ctx.RandomRange(1.2f, 2.6f);
            Material shrubMat = DorrilixMaterialFactory.CreateLit("Dorrilix_S_Shrub", new Color(0.4f, 0.42f, 0.24f), 0.1f, 0f, true);
            var shrub = DorrilixMeshUtility.CreateLowPolySphere(parent, "Shrub", pos + Vector3.up * s * 0.4f, new Vector3(s, s * 0.7f, s), shrubMat);
            // Shrubs are tagged as trees, so tree replacements apply to them too.
            DorrilixGeneratedProp.Tag(shrub, DorrilixReplacementCategory.TreePrefab, false);
        }

        // --- helpers ---

        private static float MinDistanceToPath(Vector3 pos, IList<DorrilixTrackPathPoint> path, int sample)
        {
            // Squared horizontal distances are compared and one square root is taken at the end.
            // An empty path leaves best at MaxValue, so no candidate is culled. sample must be at
            // least 1 or the loop never advances; Build guarantees this.
            float best = float.MaxValue;
            for (int i = 0; i < path.Count; i += sample)
            {
                float dx = path[i].position.x - pos.x;
                float dz = path[i].position.z - pos.z;
                float d = dx * dx + dz * dz;
                if (d < best) best = d;
            }
            return Mathf.Sqrt(best);
        }

        private static Vector3 Centroid(IList<DorrilixTrackPathPoint> path, out float radius)
        {
            var sum = Vector3.zero;
            foreach (var p in path) sum += p.position;
            // The mean includes height, but the radius below is purely horizontal. An empty path
            // yields a zero centroid and radius, giving a 210 m scatter area around the origin.
            var c = path.Count > 0 ? sum / path.Count : Vector3.zero;
            radius = 0f;
            foreach (var p in path)
            {
                float d = Vector3.Distance(new Vector3(p.position.x, 0f, p.position.z), new Vector3(c.x, 0f, c.z));
                if (d > radius) radius = d;
            }
            return c;
        }
    }
}
