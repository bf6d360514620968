/*
 * Builds decorative scenery beside and around a generated track, all parented under one
 * "12_FormulaProps" group. Build resolves a prop density and then runs five builders in a fixed
 * order: floodlights, marshal posts, camera towers, vegetation and rocks, then distant mountains
 * or a city skyline. Trackside props read points from ctx.Path and push outward along each point's
 * Right vector by half the track width plus a fixed margin. Trees, rocks, peaks and buildings vary
 * through ctx.RandomRange and ctx.RandomChance. Most prop roots are tagged through
 * DorrilixGeneratedProp.Tag with a replacement category.
 */
namespace Dorrilix.TrackStudio.Runtime
{
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// Formula-feel detail set dressing — spotlight towers, marshal posts on
    /// tight corners, camera towers, plus environment-specific flavour:
    /// low-poly trees and boulders for forest/mountain/coastal/desert circuits,
    /// distant mountain ranges for mountain/snow tracks, and a building
    /// skyline for city circuits. All of it is collider-free scenery.
    /// </summary>
    public static class DorrilixFormulaPropGenerator
    {
        /// <summary>
        /// Falls back to a default profile for the settings' optimization target when ctx.Profile
        /// is null, so density is always computed from a non-null profile.
        /// </summary>
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            Transform group = ctx.GetGroup("12_FormulaProps");
            // Derive the scalar from the effective profile so a user-assigned
            // profile takes effect.
            DorrilixOptimizationProfile profile = ctx.Profile != null
                ? ctx.Profile
                : DorrilixOptimizationProfile.CreateDefault(ctx.Settings.optimizationTarget);
            // Only the floodlight and vegetation builders receive this density. Marshal posts,
            // camera towers and distant scenery use fixed or path-derived counts.
            float density = profile.PropDensityScalar(ctx.Settings.propDensity);
            BuildFloodlights(ctx, lib, group, density);
            BuildMarshalPosts(ctx, lib, group);
            BuildCameraTowers(ctx, lib, group);
            BuildVegetationAndRocks(ctx, lib, group, density);
            BuildDistantScenery(ctx, lib, group);
        }

        private static void BuildFloodlights(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib,
                                             Transform group, float density)
        {
            // This is the only builder with its own on/off setting. The others decide from the
            // environment or always run.
            if (!ctx.Settings.generateFloodlights) return;

            GameObject root = new GameObject("Floodlights");
            root.transform.SetParent(group, false);

            // Scales a base of ten towers by density and clamps the result to 4..30. Density 1
            // gives 10, 0.2 gives 2 and is raised to 4, and 5 gives 50 and is cut to 30.
            int count = Mathf.Clamp(Mathf.RoundToInt(10f * density), 4, 30);
            // Spotlights are only worth their cost at night; down-size for shipping.
            int maxSpots = ctx.Profile != null ? ctx.Profile.maxRealtimeLights : 8;
            // Night is true if any of three independent settings says so. The spotlight cap set
            // just above falls back to 8 when no profile is assigned.
            bool night = ctx.Settings.nightCircuit || ctx.Settings.timeOfDay == DorrilixTimeOfDay.Night ||
                         ctx.Settings.environment == DorrilixEnvironmentType.NightCircuit;

            // One emissive material is shared by every tower head. It glows at 3.0 at night and
            // 1.2 otherwise.
            Material glow = DorrilixMaterialFactory.CreateEmissive("Dorrilix_FloodGlow",
                new Color(1f, 0.96f, 0.85f), night ? 3.0f : 1.2f);

            // The loop runs over indices.Count rather than count, so the number of towers follows
            // whatever list PickSpreadAll returns.
            List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, count);
            int spotsAdded = 0;
            for (int n = 0; n < indices.Count; n++)
            {
                DorrilixTrackPathPoint p = ctx.Path[indices[n]];
                // Towers alternate sides: even n offsets toward +Right and odd n toward -Right,
                // starting with the first tower.
                bool left = (n % 2) == 0;
                // Sets the tower 9 units beyond the track edge. A point 12 wide puts the tower 15
                // from the centre line.
                Vector3 pos = p.position + p.Right * (left ? 1f : -1f) * (p.width * 0.5f + 9f);

                GameObject tower = new GameObject("Floodlight_" + (n + 1).ToString("00"));
                tower.transform.SetParent(root.transform, false);
                tower.transform.position = pos;
                // Faces each tower along the opposite sign of its side offset, so the head turns
                // back toward the track.
                tower.transform.rotation = Quaternion.LookRotation(p.Right * (left ? -1f : 1f), Vector3.up);
                DorrilixGeneratedProp.Tag(tower, DorrilixReplacementCategory.FloodlightPrefab);

                // The pole is centred at height 7 and the head box sits at 14, pushed 0.6 forward
                // so it overhangs the track side.
                DorrilixMeshUtility.CreateCylinder(tower.transform, "Pole",
                    new Vector3(0f, 7f, 0f), new Vector3(0.4f, 7f, 0.4f), lib.Metal);
                GameObject head = DorrilixMeshUtility.CreateBox(tower.transform, "Head",
                    new Vector3(0f, 14f, 0.6f), new Vector3(3f, 1f, 0.5f), glow);

                // Only the first maxSpots towers in index order get a real Light, and only at
                // night. If maxSpots is 0 or less, no lights are added. Daytime towers keep just
                // the glowing head.
                if (night && spotsAdded < maxSpots)
                {
                    GameObject lightGo = new GameObject("Spot");
                    lightGo.transform.SetParent(head.transform, false);
                    lightGo.transform.localPosition = new Vector3(0f, 0f, 0.4f);
                    // Tilts the spot 35 degrees down about its local X axis from just in front of
                    // the head. Shadows stay off for every spot.
                    lightGo.transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
                    Light l = lightGo.AddComponent<Light>();
                    l.type = LightType.Spot;
                    l.range = 60f;
                    l.spotAngle = 70f;
                    l.intensity = 3.0f;
                    l.color = new Color(1f, 0.97f, 0.9f);
                    l.shadows = LightShadows.None;
                    spotsAdded++;
                }
            }
        }

        /// <summary>
        /// Has no setting check, so the MarshalPosts root is created on every Build even if no
        /// posts are placed.
        /// </summary>
        private static void BuildMarshalPosts(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform group)
        {
            GameObject root = new GameObject("MarshalPosts");
            root.transform.SetParent(group, false);

            List<int> candidates = new List<int>();
            // Heavy-turn indices come first, then normal-turn ones, in a single candidate list.
            candidates.AddRange(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.HeavyTurn));
            candidates.AddRange(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.NormalTurn));

            // Requests a third of the candidates, clamped to 2..12. 20 candidates give 6, 3
            // candidates give 1 and are raised to 2, and 45 give 15 and are cut to 12.
            List<int> indices = DorrilixPlacementUtility.PickSpread(candidates, Mathf.Clamp(candidates.Count / 3, 2, 12));
            Material orange = DorrilixMaterialFactory.CreateLit("Dorrilix_MarshalPost",
                new Color(0.95f, 0.55f, 0.1f), 0.2f, 0f, true);

            int i = 1;
            foreach (int idx in indices)
            {
                DorrilixTrackPathPoint p = ctx.Path[idx];
                // The first post goes on the +Right side and later posts alternate. The name
                // increments i after this line uses it.
                float side = ((i - 1) % 2) == 0 ? 1f : -1f;
                // Posts stand 4 units beyond the track edge, closer in than the towers.
                Vector3 pos = p.position + p.Right * side * (p.width * 0.5f + 4f);

                GameObject post = DorrilixMeshUtility.CreateBox(root.transform,
                    "MarshalPost_" + (i++).ToString("00"),
                    Vector3.zero,
                    new Vector3(1.5f, 2.4f, 1.5f), orange,
                    Quaternion.LookRotation(p.forward, Vector3.up));
                // Overwrites the zero local position with a world position. It lifts the post by
                // 1.2, half of the 2.4 height passed to CreateBox.
                post.transform.position = pos + Vector3.up * 1.2f;
            }
        }

        private static void BuildCameraTowers(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform group)
        {
            GameObject root = new GameObject("CameraTowers");
            root.transform.SetParent(group, false);

            // Asks for 4 towers and passes a third argument of Path.Count / 8; a 400-point path
            // passes 50.
            List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, 4, ctx.Path.Count / 8);
            int i = 1;
            foreach (int idx in indices)
            {
                DorrilixTrackPathPoint p = ctx.Path[idx];
                float side = ((i - 1) % 2) == 0 ? 1f : -1f;
                // Camera towers sit 12 units beyond the edge and alternate sides the same way as
                // the marshal posts.
                Vector3 pos = p.position + p.Right * side * (p.width * 0.5f + 12f);

                GameObject tower = new GameObject("CameraTower_" + (i++).ToString("00"));
                tower.transform.SetParent(root.transform, false);
                tower.transform.position = pos;

                // The mast is centred at 6 and the platform at 12, both in the shared metal
                // material.
                DorrilixMeshUtility.CreateCylinder(tower.transform, "Mast",
                    new Vector3(0f, 6f, 0f), new Vector3(0.3f, 6f, 0.3f), lib.Metal);
                DorrilixMeshUtility.CreateBox(tower.transform, "Platform",
                    new Vector3(0f, 12f, 0f), new Vector3(2f, 0.3f, 2f), lib.Metal);
            }
        }

        // ---------------------------------------------------------------
        // Environment-specific vegetation / terrain
        // ---------------------------------------------------------------

        private static void BuildVegetationAndRocks(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib,
                                                    Transform group, float density)
        {
            // Forest gets both tree kinds; Mountain gets both plus rocks; Coastal gets broadleaf
            // trees and rocks; Snow gets conifers with snow caps; Desert gets rocks only. Any
            // other environment returns before anything is created.
            DorrilixEnvironmentType env = ctx.Settings.environment;
            bool broadleafFavoured = env == DorrilixEnvironmentType.Forest || env == DorrilixEnvironmentType.Coastal ||
                                     env == DorrilixEnvironmentType.Mountain;
            bool coniferFavoured = env == DorrilixEnvironmentType.Forest || env == DorrilixEnvironmentType.Mountain ||
                                   env == DorrilixEnvironmentType.Snow;
            bool wantTrees = broadleafFavoured | coniferFavoured;
            bool wantRocks = env == DorrilixEnvironmentType.Desert || env == DorrilixEnvironmentType.Mountain ||
                             env == DorrilixEnvironmentType.Coastal;
            bool snowCaps = env == DorrilixEnvironmentType.Snow;
            if (!wantTrees && !wantRocks) return;

            // Both roots are always created once either flag is set. The root that stays empty is
            // destroyed after the loops.
            GameObject treesRoot = new GameObject("Vegetation");
            treesRoot.transform.SetParent(group, false);
            GameObject rocksRoot = new GameObject("Rocks");
            rocksRoot.transform.SetParent(group, false);

            // Every Build call creates fresh trunk, bark, leaf, needle and snow materials, even
            // when only rocks are wanted.
            Material trunkMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Trunk",
                new Color(0.28f, 0.19f, 0.11f), 0.1f, 0f, true);
            Material barkMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Bark",
                new Color(0.22f, 0.15f, 0.09f), 0.1f, 0f, true);
            Material[] leafPalette =
            {
                DorrilixMaterialFactory.CreateLit("Dorrilix_Leaf_A", new Color(0.16f, 0.34f, 0.13f), 0.06f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Leaf_B", new Color(0.21f, 0.4f, 0.16f), 0.06f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Leaf_C", new Color(0.27f, 0.36f, 0.14f), 0.06f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Leaf_D", new Color(0.34f, 0.42f, 0.18f), 0.06f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Leaf_E", new Color(0.45f, 0.4f, 0.16f), 0.06f, 0f, true)
            };
            Material[] needlePalette =
            {
                DorrilixMaterialFactory.CreateLit("Dorrilix_Needle_A", new Color(0.1f, 0.26f, 0.16f), 0.05f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Needle_B", new Color(0.13f, 0.3f, 0.19f), 0.05f, 0f, true),
                DorrilixMaterialFactory.CreateLit("Dorrilix_Needle_C", new Color(0.16f, 0.28f, 0.17f), 0.05f, 0f, true)
            };
            Material treeSnow = DorrilixMaterialFactory.CreateLit("Dorrilix_TreeSnow",
                new Color(0.92f, 0.94f, 0.98f), 0.1f, 0f, true);

            // A stride of 3 and an offset of 18 are passed to DorrilixSidePlacer.Walk for each
            // side of the path.
            int treePoleStride = 3;
            int treeIndex = 1;
            int rockIndex = 1;
            // The first pass walks with left false and the second with left true, so both sides of
            // the track are covered.
            for (int s = 0; s < 2; s++)
            {
                bool left = s == 1;
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, treePoleStride, left, 18f))
                {
                    // The chance per pose is 0.25 times density, so density 1 gives a 25% chance
                    // of a tree at each walked pose.
                    if (wantTrees && ctx.RandomChance(0.25f * density))
                    {
                        // Scatters the tree up to 6 units in X and Z from the walked pose, leaving
                        // Y unchanged.
                        Vector3 jitter = new Vector3(ctx.RandomRange(-6f, 6f), 0f, ctx.RandomRange(-6f, 6f));
                        string tname = "Tree_" + (treeIndex++).ToString("000");
                        // Pure conifer biomes always get conifers; mixed biomes
                        // roll, with mountains leaning conifer.
                        bool useConifer = coniferFavoured && (!broadleafFavoured || ctx.RandomChance(
                            env == DorrilixEnvironmentType.Mountain ? 0.6f : 0.35f));
                        // Snow is conifer-only and always picks a conifer. Coastal is never
                        // conifer. Forest picks a conifer 35% of the time and Mountain 60%. The
                        // extra random draw only happens when both flags are set.
                        if (useConifer)
                        {
                            // The snow material is non-null only in the Snow environment, which is
                            // what turns on the conifer's snow cap.
                            CreateConiferTree(ctx, treesRoot.transform, tname,
                                pose.position + jitter, trunkMat, needlePalette,
                                snowCaps ? treeSnow : null);
                        }
                        else
                        {
                            CreateBroadleafTree(ctx, treesRoot.transform, tname,
                                pose.position + jitter, trunkMat, barkMat, leafPalette);
                        }
                    }

                    // Rolled independently after the tree roll, so one pose can yield both a tree
                    // and a rock. The chance is 0.12 times density.
                    if (wantRocks && ctx.RandomChance(0.12f * density))
                    {
                        // Rocks scatter wider than trees, up to 8 units in X and Z.
                        Vector3 jitter = new Vector3(ctx.RandomRange(-8f, 8f), 0f, ctx.RandomRange(-8f, 8f));
                        CreateRock(ctx, rocksRoot.transform, "Rock_" + (rockIndex++).ToString("000"),
                                   pose.position + jitter, lib);
                    }
                }
            }

            // prune anything the random rolls didn't fill
            if (treesRoot.transform.childCount == 0) Object.DestroyImmediate(treesRoot);
            if (rocksRoot.transform.childCount == 0) Object.DestroyImmediate(rocksRoot);
        }

        /// <summary>Round-crowned broadleaf tree: tiered trunk → several
        /// overlapping low-poly blob clusters around a central crown.</summary>
        private static void CreateBroadleafTree(DorrilixGenerationContext ctx, Transform parent, string name,
                                                Vector3 pos, Material trunkMat, Material barkMat, Material[] leafPalette)
        {
            // Sets the world position after parenting, so the walked pose lands in world space
            // whatever the parent transform is.
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);
            // Slight random lean plus a random yaw so neighbouring trees differ.
            root.transform.position = pos;
            // Leans the tree up to 3 degrees on X and Z and gives it a full random yaw.
            root.transform.rotation = Quaternion.Euler(
                ctx.RandomRange(-3f, 3f), ctx.RandomRange(0f, 360f), ctx.RandomRange(-3f, 3f));
            DorrilixGeneratedProp.Tag(root, DorrilixReplacementCategory.TreePrefab);

            // Height is 4.5 to 9. The three trunk pieces are centred at 12%, 32% and 52% of the
            // height, which for height 8 is 0.96, 2.56 and 4.16.
            float height = ctx.RandomRange(4.5f, 9f);
            // trunk → three tiers (base is wider and dark, the
            // upper trunk tapers towards the crown)
            DorrilixMeshUtility.CreateCylinder(root.transform, "TrunkBase",
                new Vector3(0f, height * 0.12f, 0f), new Vector3(0.5f, height * 0.14f, 0.5f), barkMat);
            DorrilixMeshUtility.CreateCylinder(root.transform, "TrunkMid",
                new Vector3(0f, height * 0.32f, 0f), new Vector3(0.38f, height * 0.16f, 0.38f), trunkMat);
            DorrilixMeshUtility.CreateCylinder(root.transform, "TrunkTop",
                new Vector3(0f, height * 0.52f, 0f), new Vector3(0.26f, height * 0.16f, 0.26f), trunkMat);

            // one leaf palette per tree → shared material across the crown
            Material canopyPalette = leafPalette[ctx.RandomRange(0, leafPalette.Length)];
            // The tuft count is drawn before crownY, so random draws happen in this order: lean
            // and yaw, height, palette, tuft count, then each tuft.
            int tuftCount = ctx.RandomRange(4, 7);
            // The crown centre sits at 74% of height with a core diameter of 66%. Height 8 puts
            // the core at 5.92 with a diameter of 5.28.
            float crownY = height * 0.74f;
            // central dense core
            AddBlob(ctx, root.transform, "Crown", new Vector3(0f, crownY, 0f), height * 0.66f, canopyPalette);
            // tufts woven around the core → silhouette has no single centre point
            for (int i = 0; i < tuftCount; i++)
            {
                // Spaces tufts evenly around the core with up to ±0.3 radians of jitter. Five
                // tufts start at 0, 72, 144, 216 and 288 degrees.
                float angle = (i / (float)tuftCount) * Mathf.PI * 2f + ctx.RandomRange(-0.3f, 0.3f);
                // Tufts sit 18% to 28% of the height out from the trunk axis and between -14% and
                // +16% of the height around the crown level.
                float radius = height * ctx.RandomRange(0.18f, 0.28f);
                Vector3 tuftPos = new Vector3(
                    Mathf.Cos(angle) * radius,
                    crownY + ctx.RandomRange(-height * 0.14f, height * 0.16f),
                    Mathf.Sin(angle) * radius);
                // Each tuft is 30% to 46% of the height across and uses the same leaf material as
                // the core.
                AddBlob(ctx, root.transform, "Leaf_" + i, tuftPos, height * ctx.RandomRange(0.3f, 0.46f), canopyPalette);
            }
        }

        /// <summary>Tiered conifer: slim trunk → three/four stacked low-poly
        /// cone tiers (alpine spruce), with an optional cone snow cap.</summary>
        private static void CreateConiferTree(DorrilixGenerationContext ctx, Transform parent, string name,
                                              Vector3 pos, Material trunkMat, Material[] needlePalette, Material snowMat)
        {
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);
            root.transform.position = pos;
            // Conifers get yaw only, with no lean, unlike broadleaf trees.
            root.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(root, DorrilixReplacementCategory.TreePrefab);

            // Height is 6 to 13 and the trunk is 26% of it, centred at half the trunk height.
            // Height 10 gives a trunk 2.6 tall centred at 1.3.
            float height = ctx.RandomRange(6f, 13f);
            float trunkH = height * 0.26f;
            DorrilixMeshUtility.CreateCylinder(root.transform, "Trunk",
                new Vector3(0f, trunkH * 0.5f, 0f), new Vector3(0.28f, trunkH * 0.5f, 0.28f), trunkMat);

            // one needle colour per tree, shared by all its tiers
            Material needles = needlePalette[ctx.RandomRange(0, needlePalette.Length)];
            int tiers = ctx.RandomRange(3, 5);
            // Tiers start at 60% of the trunk height and fill the rest. Height 10 starts them at
            // 1.56 with a span of 8.44.
            float tierStart = trunkH * 0.6f;
            float tierSpan = height - tierStart;
            float tierStep = tierSpan / tiers;
            for (int i = 0; i < tiers; i++)
            {
                float frac = i / (float)tiers;
                float y = tierStart + i * tierStep;
                // Diameter shrinks linearly from 50% toward 12% of the height but never reaches
                // 12%, because frac stays below 1. With height 10 and 4 tiers the diameters are 5,
                // 4.05, 3.1 and 2.15.
                float diameter = Mathf.Lerp(height * 0.5f, height * 0.12f, frac);
                // Each cone is 1.7 steps tall, so neighbouring tiers overlap. A 2.11 step gives
                // cones about 3.59 tall.
                float tierHeight = tierStep * 1.7f;
                DorrilixMeshUtility.CreateCone(root.transform, "Tier_" + i,
                    new Vector3(0f, y, 0f),
                    new Vector3(diameter, tierHeight, diameter), needles);
            }
            // tight spruce cap, not a big cloud lump
            if (snowMat != null)
            {
                // The cap is 20% of the height across and placed 0.6 cap-widths below the top of
                // the tier span. Height 10 puts a 2 by 3.2 cap at y 8.8.
                float capD = height * 0.2f;
                DorrilixMeshUtility.CreateCone(root.transform, "SnowCap",
                    new Vector3(0f, tierStart + tierSpan - capD * 0.6f, 0f),
                    new Vector3(capD, capD * 1.6f, capD), snowMat);
            }
        }

        /// <summary>One foliage blob: a slightly squashed low-poly sphere.</summary>
        private static void AddBlob(DorrilixGenerationContext ctx, Transform parent, string name,
                                    Vector3 localPos, float diameter, Material mat)
        {
            // Keeps X and Z at the full diameter and scales Y by 0.8 to 1.05, so blobs are mostly
            // slightly flattened.
            DorrilixMeshUtility.CreateLowPolySphere(parent, name, localPos,
                new Vector3(diameter, diameter * ctx.RandomRange(0.8f, 1.05f), diameter), mat);
        }

        /// <summary>
        /// Boulder cluster: one main rotated, stretched block plus one or two
        /// smaller companions.
        /// </summary>
        private static void CreateRock(DorrilixGenerationContext ctx, Transform parent, string name,
                                      Vector3 pos, DorrilixMaterialLibrary lib)
        {
            GameObject root = new GameObject(name);
            root.transform.SetParent(parent, false);
            root.transform.position = pos;
            root.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(root, DorrilixReplacementCategory.RockPrefab);

            // The main block is 1.4 to 3.6 units and sits at the cluster origin.
            float size = ctx.RandomRange(1.4f, 3.6f);
            AddRockChunk(ctx, root.transform, "RockMesh", Vector3.zero, size, lib.Rock);
            // 1-2 smaller companions so rocks don't read as an identical primitive
            int companions = ctx.RandomRange(1, 3);
            for (int c = 0; c < companions; c++)
            {
                // Offsets are drawn in ±size horizontally and -0.2 to +0.3 size vertically, then
                // halved. Size 2 keeps companions within ±1 in X and Z.
                Vector3 chunkPos = new Vector3(
                    ctx.RandomRange(-size, size),
                    ctx.RandomRange(-size * 0.2f, size * 0.3f),
                    ctx.RandomRange(-size, size)) * 0.5f;
                // Companions are 40% to 70% of the main block size.
                AddRockChunk(ctx, root.transform, "Chunk_" + c, chunkPos,
                             size * ctx.RandomRange(0.4f, 0.7f), lib.Rock);
            }
        }

        private static void AddRockChunk(DorrilixGenerationContext ctx, Transform parent, string name,
                                         Vector3 localPos, float size, Material mat)
        {
            // tilted, stretched cube sitting slightly raised on the ground
            GameObject rock = GameObject.CreatePrimitive(PrimitiveType.Cube);
            rock.name = name;
            rock.transform.SetParent(parent, false);
            // Raises the chunk by 35% of its size; combined with the 0.6 to 0.85 Y scale, this
            // keeps it roughly on the ground.
            rock.transform.localPosition = localPos + Vector3.up * size * 0.35f;
            // Tilts up to 40 degrees on X and Z with any yaw, so chunks do not share one
            // orientation.
            rock.transform.localRotation = Quaternion.Euler(ctx.RandomRange(0f, 40f),
                                                            ctx.RandomRange(0f, 360f),
                                                            ctx.RandomRange(0f, 40f));
            rock.transform.localScale = new Vector3(size,
                                                    size * ctx.RandomRange(0.6f, 0.85f),
                                                    size * ctx.RandomRange(0.8f, 1.3f));
            // visual only — no collider
            DorrilixMeshUtility.RemoveCollider(rock);
            // The material is applied after the collider is removed and all chunks share lib.Rock.
            DorrilixMeshUtility.ApplyMaterial(rock, mat);
        }

        // ---------------------------------------------------------------
        // Distant scenery: mountain ranges & city skyline
        // ---------------------------------------------------------------

        private static void BuildDistantScenery(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform group)
        {
            DorrilixEnvironmentType env = ctx.Settings.environment;
            bool mountains = env == DorrilixEnvironmentType.Mountain || env == DorrilixEnvironmentType.Snow;
            // The skyline is gated by the City environment or by its own setting, so a Mountain or
            // Snow track can have both peaks and buildings.
            bool cityscape = env == DorrilixEnvironmentType.City || ctx.Settings.generateCitySkyline;
            if (!mountains && !cityscape) return;

            // Both rings are placed around the path's average position. The radius is the largest
            // horizontal distance from it plus a 120-unit margin, so a track reaching 500 out puts
            // the ring at 620.
            Vector3 centroid = ComputeCentroid(ctx.Path);
            float radius = ComputeRadius(ctx.Path, centroid) + 120f;
            // Repeats the floodlight night test, so the lit windows follow the same three
            // settings.
            bool night = ctx.Settings.nightCircuit
                         || ctx.Settings.timeOfDay == DorrilixTimeOfDay.Night
                         || ctx.Settings.environment == DorrilixEnvironmentType.NightCircuit;

            if (mountains)
            {
                GameObject range = new GameObject("Mountains");
                range.transform.SetParent(group, false);
                Material rock = lib.Rock;
                // The snow material is created whenever mountains are built, even if no peak ends
                // up with a cap.
                Material snow = DorrilixMaterialFactory.CreateLit("Dorrilix_MountainSnow", new Color(0.92f, 0.94f, 0.98f), 0.12f);
                bool snowRange = env == DorrilixEnvironmentType.Snow;

                // Nine peaks start at 40-degree steps with up to ±0.15 radians of jitter. Each is
                // pushed 0 to 90 units past the ring.
                int peaks = 9;
                for (int i = 0; i < peaks; i++)
                {
                    float angle = (i / (float)peaks) * Mathf.PI * 2f + ctx.RandomRange(-0.15f, 0.15f);
                    Vector3 pos = centroid + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle))
                                  * (radius + ctx.RandomRange(0f, 90f));

                    GameObject peak = new GameObject("Mountain_" + (i + 1).ToString("00"));
                    peak.transform.SetParent(range.transform, false);
                    peak.transform.position = pos;
                    peak.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
                    DorrilixGeneratedProp.Tag(peak, DorrilixReplacementCategory.MountainPrefab);

                    // Peaks are 70 to 160 tall and 1.0 to 1.4 times as wide as they are tall.
                    float height = ctx.RandomRange(70f, 160f);
                    float width = height * ctx.RandomRange(1.0f, 1.4f);
                    DorrilixMeshUtility.CreateCone(peak.transform, "Peak",
                        Vector3.zero, new Vector3(width, height, width), rock);
                    // a secondary ridge for a less symmetric silhouette
                    Vector3 ridgeOff = new Vector3(ctx.RandomRange(-width * 0.4f, width * 0.4f), 0f,
                                                   ctx.RandomRange(-width * 0.4f, width * 0.4f));
                    float ridgeH = height * ctx.RandomRange(0.55f, 0.8f);
                    DorrilixMeshUtility.CreateCone(peak.transform, "Ridge",
                        ridgeOff, new Vector3(width * 0.7f, ridgeH, width * 0.7f), rock);

                    // snow cap: top segment only
                    if (snowRange || ctx.RandomChance(0.7f))
                    {
                        // The cap starts at 58% of the height and takes the remaining 42% as its
                        // height. It scales the width by the same 0.42 factor, so height 100 and
                        // width 120 give a 42-tall, 50.4-wide cap at y 58.
                        float capH = height * 0.58f;
                        float capFrac = (height - capH) / height;
                        float capW = width * capFrac;
                        DorrilixMeshUtility.CreateCone(peak.transform, "SnowCap",
                            new Vector3(0f, capH, 0f),
                            new Vector3(capW, height - capH, capW), snow);
                    }
                }
            }

            if (cityscape)
            {
                GameObject root = new GameObject("CitySkyline");
                root.transform.SetParent(group, false);

                // One procedural facade texture is shared by all four building materials, which
                // differ in tint and the last two numeric arguments.
                Texture2D sharedFacade = DorrilixProceduralTextureFactory.Facade();
                Material[] glass = new Material[] {
                    DorrilixMaterialFactory.CreateTextured("Dorrilix_Bldg_Glass",
                        new Color(0.72f, 0.78f, 0.86f), sharedFacade, 3f, 0.55f, 0.2f),
                    DorrilixMaterialFactory.CreateTextured("Dorrilix_Bldg_Stone",
                        new Color(0.64f, 0.62f, 0.6f), sharedFacade, 3f, 0.3f, 0.05f),
                    DorrilixMaterialFactory.CreateTextured("Dorrilix_Bldg_Steel",
                        new Color(0.52f, 0.56f, 0.63f), sharedFacade, 3f, 0.6f, 0.35f),
                    DorrilixMaterialFactory.CreateTextured("Dorrilix_Bldg_Warm",
                        new Color(0.7f, 0.64f, 0.55f), sharedFacade, 3f, 0.35f, 0.1f)
                };
                Material roofMat = DorrilixMaterialFactory.CreateLit("Dorrilix_BldgRoof",
                    new Color(0.18f, 0.19f, 0.21f), 0.2f);
                Material antennaMat = lib.Metal;
                // warm-lit window bands only at night
                Material litGlass = night
                    ? DorrilixMaterialFactory.CreateEmissive("Dorrilix_BldgWindowsLit", new Color(1f, 0.92f, 0.7f), 2.2f)
                    : null;

                // Unlike the peaks, the 34 buildings get fully random angles rather than even
                // spacing. They stand 20 to 220 units beyond the ring.
                int count = 34;
                for (int ci = 0; ci < count; ci++)
                {
                    float angle = ctx.RandomRange(0f, Mathf.PI * 2f);
                    float dist = radius + ctx.RandomRange(20f, 220f);
                    Vector3 pos = centroid + new Vector3(Mathf.Cos(angle), 0f, Mathf.Sin(angle)) * dist;

                    GameObject bld = new GameObject("Building_" + (ci + 1).ToString("00"));
                    bld.transform.SetParent(root.transform, false);
                    bld.transform.position = pos;
                    bld.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
                    DorrilixGeneratedProp.Tag(bld, DorrilixReplacementCategory.CityBuildingPrefab);

                    // Each building picks one of the four facade materials at random, while roof
                    // and antenna materials are shared.
                    CreateCityBuilding(ctx, bld.transform, glass[ctx.RandomRange(0, glass.Length)],
                                       roofMat, antennaMat, litGlass);
                }
            }
        }

        /// <summary>
        /// Block-stack tower: 1-3 stepped tiers, optional lit window bands,
        /// then a parapet, a roof unit and an antenna on top.
        /// </summary>
        private static void CreateCityBuilding(DorrilixGenerationContext ctx, Transform root,
                                               Material facade, Material roofMat, Material antennaMat,
                                               Material litMat)
        {
            // The footprint is 12 to 28 units on each axis and the total height is 28 to 120.
            float baseW = ctx.RandomRange(12f, 28f);
            float baseD = ctx.RandomRange(12f, 28f);
            float height = ctx.RandomRange(28f, 120f);
            // 1-3 tiers: taller towers step more, occasional 1-tier slabs
            // still read as different buildings
            int tiers = height > 85f ? 3 : (height > 50f ? 2 : 1);
            float[] fracs = tiers == 3
                ? new[] { 0.5f, 0.3f, 0.2f }
                : (tiers == 2 ? new[] { 0.62f, 0.38f } : new[] { 1f });

            float yCursor = 0f, wCur = baseW, dCur = baseD;
            for (int t = 0; t < tiers; t++)
            {
                // Each tier takes its share of the height and is centred halfway up from yCursor.
                // Height 100 gives tiers 50, 30 and 20 tall with tops at 50, 80 and 100.
                float tierH = height * fracs[t];
                DorrilixMeshUtility.CreateBox(root, "Tier_" + t,
                    new Vector3(0f, yCursor + tierH * 0.5f, 0f),
                    new Vector3(wCur, tierH, dCur), facade);

                if (litMat != null)
                {
                    // emissive inset bands = warm-lit windows at dusk read
                    AddLitWindows(ctx, root, t, yCursor, tierH, wCur, dCur, litMat);
                }

                yCursor += tierH;
                // Each tier's footprint is 78% of the one below. A 20-wide base gives 20, 15.6 and
                // 12.168.
                wCur *= 0.78f;
                dCur *= 0.78f;
            }

            // roofline detail on top of the last tier
            float topW = wCur / 0.78f, topD = dCur / 0.78f;
            // The parapet is 0.8 tall and centred 0.4 above the roof, so it sits on it and
            // overhangs by 2%.
            DorrilixMeshUtility.CreateBox(root, "Parapet", new Vector3(0f, yCursor + 0.4f, 0f),
                new Vector3(topW * 1.02f, 0.8f, topD * 1.02f), roofMat);
            DorrilixMeshUtility.CreateBox(root, "RoofUnit", new Vector3(topW * 0.15f, yCursor + 2f, topD * 0.1f),
                new Vector3(topW * 0.35f, 3.2f, topD * 0.3f), roofMat);
            float antH = ctx.RandomRange(4f, 10f);
            // The antenna stands off-centre at -20% of the top width. Its base is at roof plus 1
            // and it is centred at half its 4 to 10 height.
            DorrilixMeshUtility.CreateCylinder(root, "Antenna",
                new Vector3(-topW * 0.2f, yCursor + 1f + antH * 0.5f, 0f),
                new Vector3(0.25f, antH * 0.5f, 0.25f), antennaMat);
        }

        /// <summary>
        /// Called once per tier, with the tier's own base height and footprint so bands shrink with
        /// the step-backs.
        /// </summary>
        private static void AddLitWindows(DorrilixGenerationContext ctx, Transform root, int tier,
                                          float baseY, float tierH, float w, float d, Material litMat)
        {
            // 1-3 inset emissive bands per tier, slightly proud of the
            // facade so they read as "lit glass".
            int bands = ctx.RandomRange(1, 4);
            for (int i = 0; i < bands; i++)
            {
                // Keeps bands between 15% and 85% up the tier, away from its top and bottom edges.
                float y = baseY + ctx.RandomRange(tierH * 0.15f, tierH * 0.85f);
                bool longX = ctx.RandomChance(0.5f); // which facade carries the bands
                float sign = ctx.RandomChance(0.5f) ? 1f : -1f;
                Vector3 p;
                Vector3 s;
                if (longX)
                {
                    // Pushes the band 0.05 past the half-depth on the chosen ±Z face. With d 16 it
                    // sits at ±8.05 and spans 72% of the width.
                    p = new Vector3(0f, y, sign * (d * 0.5f + 0.05f));
                    s = new Vector3(w * 0.72f, tierH * 0.08f, 0.2f);
                }
                else
                {
                    // The ±X face variant mirrors this with the half-width and 72% of the depth.
                    // The band is 8% of the tier height tall and 0.2 thick.
                    p = new Vector3(sign * (w * 0.5f + 0.05f), y, 0f);
                    s = new Vector3(0.2f, tierH * 0.08f, d * 0.72f);
                }
                DorrilixMeshUtility.CreateBox(root, "Lit_" + tier + "_" + i, p, s, litMat);
            }
        }

        private static Vector3 ComputeCentroid(IList<DorrilixTrackPathPoint> path)
        {
            Vector3 sum = Vector3.zero;
            foreach (DorrilixTrackPathPoint p in path) sum += p.position;
            // Averages all three axes including height. An empty path yields the origin instead of
            // dividing by zero.
            return path.Count > 0 ? sum / path.Count : Vector3.zero;
        }

        private static float ComputeRadius(IList<DorrilixTrackPathPoint> path, Vector3 centre)
        {
            float max = 0f;
            foreach (DorrilixTrackPathPoint p in path)
            {
                // Measures only in the XZ plane, so elevation changes do not enlarge the scenery
                // ring. An empty path returns 0.
                float d = Vector2.Distance(new Vector2(p.position.x, p.position.z),
                                           new Vector2(centre.x, centre.z));
                if (d > max) max = d;
            }
            return max;
        }
    }
}
