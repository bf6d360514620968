/*
 * Places procedurally built scenery beside a race track's path, choosing one environment builder
 * from the generation settings and parenting every prop under a single holder in the environment
 * group. Build computes a density scalar once, then hands the context, material library, holder
 * and density to the matching BuildXxx method. Each builder first scatters base props while
 * walking the path, then, only when the settings enable them, adds optional extras. For the
 * extras, GatherPoses collects candidate poses, ExtraTarget scales the requested count and
 * PickPoses thins the candidates to that count. The Create methods assemble multi-part props from
 * primitives under one root, and most roots are tagged with a replacement category.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // Zestawy rekwizytów zależne od środowiska, budowane z prymitywów wzdłuż toru.
    public static class DorrilixEnvironmentPropSets
    {
        /// <summary>
        /// Entry point and the only public member. The order is fixed: the holder is created and
        /// parented first, density is derived next, and the builder runs last. The empty check at
        /// the end relies on the builders having finished.
        /// </summary>
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // With the flag off, nothing is created, not even the holder or the group lookup.
            if (!ctx.Settings.generateEnvironmentPropSets) return;

            // SetParent with false keeps the holder's local transform at its defaults, so it sits
            // at the group's origin rather than keeping a world position.
            Transform root = ctx.GetGroup("20_Environment");
            GameObject set = new GameObject("EnvironmentPropSet");
            set.transform.SetParent(root, false);

            // When the context carries no profile, a default profile for the configured
            // optimization target is built here. Density then still goes through a profile's
            // PropDensityScalar rather than using the raw setting.
            DorrilixOptimizationProfile profile = ctx.Profile != null ? ctx.Profile : DorrilixOptimizationProfile.CreateDefault(ctx.Settings.optimizationTarget);
            // This scalar multiplies the per-pose spawn chances and the lamp and neon counts in
            // the builders. It does not scale the optional extras, which use ExtraTarget with
            // environmentExtrasDensity.
            float density = profile.PropDensityScalar(ctx.Settings.propDensity);

            // An environment value that matches no case builds nothing, and the holder is then
            // removed by the check below.
            switch (ctx.Settings.environment)
            {
                case DorrilixEnvironmentType.Desert:      BuildDesert(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.Forest:      BuildForest(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.City:        BuildCity(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.Snow:        BuildSnow(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.Coastal:     BuildCoastal(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.Mountain:    BuildMountain(ctx, lib, set.transform, density); break;
                case DorrilixEnvironmentType.NightCircuit: BuildNight(ctx, lib, set.transform, density); break;
            }

            // Every environment builder can skip all of its placements,
            // so an empty holder is destroyed rather than left in the hierarchy. DestroyImmediate
            // is used because this builds scene content outside a frame loop, where a deferred
            // Destroy would leave the empty object in place for the rest of the build.
            if (set.transform.childCount == 0) Object.DestroyImmediate(set);
        }

        // Liczba dodatków przeskalowana przez gęstość dodatków środowiska.
        private static int ExtraTarget(DorrilixGenerationContext ctx, int count)
        {
            // Scales a requested extra count by environmentExtrasDensity and rounds it. For
            // example, a count of 6 at density 0.5 gives 3. The outer Max turns a negative density
            // into 0 instead of a negative target, and PickPoses returns an empty list for a
            // target of 0.
            return Mathf.Max(0, Mathf.RoundToInt(count * ctx.Settings.environmentExtrasDensity));
        }

        // Zbiera pozycje kandydatów wzdłuż toru z jednej lub obu stron.
        private static List<DorrilixSidePlacer.SidePose> GatherPoses(DorrilixGenerationContext ctx, int step, float offset, bool bothSides = true)
        {
            // Builds a fresh list each call, so the same settings always walk the path again. With
            // bothSides true, the false-flag walk is added first and the true-flag walk is
            // appended after it. The candidate list is therefore ordered by side first, then by
            // path order within each side.
            List<DorrilixSidePlacer.SidePose> pool = new List<DorrilixSidePlacer.SidePose>();
            // When bothSides is false, only the walk with the true flag is kept. The coastal
            // umbrellas use this so they stay on the same side as the palms.
            if (bothSides)
            {
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, step, false, offset)) pool.Add(pose);
            }
            foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, step, true, offset)) pool.Add(pose);
            return pool;
        }

        // Wybiera równomiernie rozłożone pozycje z puli kandydatów.
        private static List<DorrilixSidePlacer.SidePose> PickPoses(List<DorrilixSidePlacer.SidePose> candidates, int target)
        {
            // Turns a requested count into concrete poses by asking DorrilixPlacementUtility for
            // indices into the candidate list. Because candidates are ordered side by side, the
            // chosen indices can fall on either side depending on how they spread across the list.
            List<DorrilixSidePlacer.SidePose> chosen = new List<DorrilixSidePlacer.SidePose>();
            // A null or empty pool, or a non-positive target, returns an empty list, so callers
            // can iterate the result without checks.
            if (candidates == null || candidates.Count == 0 || target <= 0) return chosen;
            // The request is capped at the candidate count. For example, 40 candidates with a
            // target of 100 asks for 40 indices, so the indexing below stays within the list.
            foreach (int idx in DorrilixPlacementUtility.PickSpreadAll(candidates.Count, Mathf.Min(target, candidates.Count)))
                chosen.Add(candidates[idx]);
            return chosen;
        }

        // ─────────────── Desert ───────────────
        // Wydmy i krzewy po obu stronach, opcjonalnie kaktusy i ostańce.
        private static void BuildDesert(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // Dune and shrub materials are created on every call. Cactus and sandstone materials
            // are created only after the extras check below passes.
            Material duneMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Dune", new Color(0.8f, 0.7f, 0.45f));
            Material shrubMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Shrub", new Color(0.55f, 0.5f, 0.28f), 0.1f);

            // One counter numbers dunes, shrubs, cacti and buttes together. Names stay distinct
            // within one desert build even though the prefixes differ.
            int id = 1;
            for (int side = 0; side < 2; side++)
            {
                // side == 1 passes false on the first pass and true on the second, so both sides
                // are walked. Each walk uses step 4 and offset 30.
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, 4, side == 1, 30f))
                {
                    // The chance is linear in density. At density 1 each pose has an 18% dune
                    // chance, and at 0.5 it has 9%. Each pose makes an independent dune roll and
                    // shrub roll, so one pose can get both props.
                    if (ctx.RandomChance(0.18f * density))
                    {
                        float size = ctx.RandomRange(12f, 28f);
                        // The dune is jittered up to 8 units in x and z and sunk 3 units. Its
                        // flattened shape then reads as a low mound rather than a ball resting on
                        // the ground.
                        Vector3 p = pose.position + new Vector3(ctx.RandomRange(-8f, 8f), -3f, ctx.RandomRange(-8f, 8f));
                        // The y scale is 0.35 of the size. For example, a size of 20 gives a mound
                        // 20 by 7 by 20. It is tagged RockPrefab, while shrubs are tagged
                        // TreePrefab.
                        DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateLowPolySphere(parent, "Dune_" + (id++), p, new Vector3(size, size * 0.35f, size), duneMat), DorrilixReplacementCategory.RockPrefab);
                    }
                    // The shrub roll happens after the dune roll for the same pose, whatever the
                    // dune roll's outcome.
                    if (ctx.RandomChance(0.12f * density))
                    {
                        DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateBox(parent, "Shrub_" + (id++), pose.position + Vector3.up * 0.4f, new Vector3(1.2f, 0.8f, 1.2f), shrubMat), DorrilixReplacementCategory.TreePrefab);
                    }
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // Returning here when neither extra is enabled skips creating the two extra materials.
            if (!set.extraCacti && !set.extraButtes) return;
            Material cactusMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Cactus", new Color(0.24f, 0.42f, 0.22f), 0.1f);
            Material butteMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Sandstone", new Color(0.72f, 0.46f, 0.28f), 0.05f);
            if (set.extraCacti)
            {
                // Cacti draw from both sides at step 3 and offset 24. The offset is smaller than
                // the dunes' 30, so cacti sit nearer the road than the dune band.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 3, 24f), ExtraTarget(ctx, set.cactiCount)))
                    CreateCactus(ctx, parent, "Cactus_" + (id++), pose.position, cactusMat);
            }
            if (set.extraButtes)
            {
                // Buttes use offset 42, farther out than dunes and cacti. CreateButte adds up to 6
                // more units of horizontal jitter.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 3, 42f), ExtraTarget(ctx, set.buttesCount)))
                    CreateButte(ctx, parent, "Butte_" + (id++), pose.position, butteMat);
            }
        }

        // ─────────────── Forest ───────────────
        // Krzaki po obu stronach, drewniane słupki przy niebezpiecznych zakrętach, opcjonalnie stosy drewna i chatki.
        private static void BuildForest(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // Same shape as the desert builder: an independent per-pose base pass on both sides,
            // then optional extras whose materials are created only when at least one is enabled.
            Material bushMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Bush", new Color(0.16f, 0.36f, 0.16f), 0.1f);
            Material woodMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Wood", new Color(0.4f, 0.28f, 0.16f), 0.1f);

            int id = 1;
            for (int side = 0; side < 2; side++)
            {
                // Walks both sides at step 3 and offset 16. This is denser and closer than the
                // desert walk.
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, 3, side == 1, 16f))
                {
                    if (ctx.RandomChance(0.25f * density))
                    {
                        // Bushes are raised 0.6 and jittered up to 4 units horizontally. Their
                        // uniform scale of 1.2 to 2.6 is drawn after the position jitter.
                        Vector3 p = pose.position + new Vector3(ctx.RandomRange(-4f, 4f), 0.6f, ctx.RandomRange(-4f, 4f));
                        DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateLowPolySphere(parent, "Bush_" + (id++), p, Vector3.one * ctx.RandomRange(1.2f, 2.6f), bushMat), DorrilixReplacementCategory.TreePrefab);
                    }
                    // Posts depend on the pose's segment type, and their 10% chance is not scaled
                    // by density. They are also the only forest base prop left untagged, so they
                    // get no replacement category.
                    if (DorrilixSidePlacer.IsDangerousCorner(pose.segmentType) && ctx.RandomChance(0.10f))
                        DorrilixMeshUtility.CreateBox(parent, "WoodenPost_" + (id++), pose.position + Vector3.up * 1.1f, new Vector3(1.2f, 2.2f, 1.2f), woodMat, pose.rotation);
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // With both forest extras off, the log, cabin and roof materials are never created.
            if (!set.extraLogPiles && !set.extraRangerCabins) return;
            Material logMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Log", new Color(0.42f, 0.29f, 0.16f), 0.1f);
            Material cabinMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Cabin", new Color(0.45f, 0.32f, 0.2f), 0.1f);
            Material cabinRoofMat = DorrilixMaterialFactory.CreateLit("Dorrilix_CabinRoof", new Color(0.30f, 0.22f, 0.16f), 0.08f);
            if (set.extraLogPiles)
            {
                // Log piles keep the pose rotation, so the logs lie at the angle given by the walk
                // rather than at a random yaw.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 4, 22f), ExtraTarget(ctx, set.logPileCount)))
                    CreateLogPile(ctx, parent, "LogPile_" + (id++), pose.position, pose.rotation, logMat);
            }
            if (set.extraRangerCabins)
            {
                // Cabins use offset 34, beyond the log piles at 22. CreateCabin adds up to 20
                // degrees of yaw on top of the pose rotation.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 4, 34f), ExtraTarget(ctx, set.rangerCabinCount)))
                    CreateCabin(ctx, parent, "Cabin_" + (id++), pose.position, pose.rotation, cabinMat, cabinRoofMat);
            }
        }

        // ─────────────── City ───────────────
        // Latarnie na przemian po obu stronach; w nocy dostają światła Light, ograniczone limitem z profilu.
        // Opcjonalnie przystanki autobusowe i zaparkowane samochody.
        private static void BuildCity(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // The light cap comes from the profile's maxRealtimeLights, or 8 without a profile.
            // Only this cap limits how many lamps get a real Light; every lamp still gets its
            // emissive head.
            int lightFlipCap = ctx.Profile != null ? ctx.Profile.maxRealtimeLights : 8;
            int lightsPlaced = 0;

            Material poleMat = lib.Metal;
            Material glowMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_StreetGlow", new Color(1f, 0.9f, 0.6f), 2f);

            int id = 1;
            // The lamp count is 12 times density, rounded and clamped to 4 through 24. For
            // example, density 0.25 gives 3, which is raised to 4, and density 3 gives 36, which
            // is cut to 24. The indices are into the path itself, not into side poses.
            List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, Mathf.Clamp(Mathf.RoundToInt(12f * density), 4, 24));
            for (int i = 0; i < indices.Count; i++)
            {
                DorrilixTrackPathPoint pt = ctx.Path[indices[i]];
                // Even positions in the index list go on the +Right side and odd ones on the
                // opposite side. Consecutive chosen points therefore alternate sides.
                bool left = i % 2 == 0;
                // Offsets the lamp half the road width plus 3 from the centre point. For example,
                // a width of 12 gives 9 units out along Right.
                Vector3 p = pt.position + pt.Right * (left ? 1f : -1f) * (pt.width * 0.5f + 3f);
                GameObject lamp = new GameObject("StreetLight_" + (id++));
                lamp.transform.SetParent(parent, false);
                lamp.transform.position = p;
                DorrilixMeshUtility.CreateCylinder(lamp.transform, "Pole", new Vector3(0f, 3f, 0f), new Vector3(0.15f, 3f, 0.15f), poleMat);
                DorrilixMeshUtility.CreateBox(lamp.transform, "Lamp", new Vector3(0f, 6f, 0.4f), new Vector3(0.6f, 0.3f, 0.8f), glowMat);
                // Lights are added when either the nightCircuit flag or a Night time of day is
                // set. In daytime, lamps are mesh only.
                if (ctx.Settings.nightCircuit || ctx.Settings.timeOfDay == DorrilixTimeOfDay.Night)
                {
                    // Once the cap is reached, later lamps along the index order get no Light.
                    // With a cap of 8 and 20 lamps, only the first 8 chosen points are lit.
                    if (lightsPlaced < lightFlipCap)
                    {
                        GameObject lightGO = new GameObject("Light");
                        lightGO.transform.SetParent(lamp.transform, false);
                        lightGO.transform.localPosition = new Vector3(0f, 6f, 0.4f);
                        Light l = lightGO.AddComponent<Light>();
                        l.type = LightType.Point;
                        l.range = 18f;
                        l.intensity = 1.5f;
                        l.color = new Color(1f, 0.9f, 0.7f);
                        // Shadows are disabled on each lamp light.
                        l.shadows = LightShadows.None;
                        lightsPlaced++;
                    }
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // Extras for the city share the early return, so none of the glass, bench, car or tyre
            // materials are created unless shelters or parked cars are enabled.
            if (!set.extraBusShelters && !set.extraParkedCars) return;
            Material glassMat = DorrilixMaterialFactory.CreateTransparent("Dorrilix_ShelterGlass", new Color(0.6f, 0.75f, 0.85f, 0.4f), 0.9f);
            Material benchMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Bench", new Color(0.3f, 0.32f, 0.34f), 0.4f);
            Material cityCarGlassMat = DorrilixMaterialFactory.CreateTransparent("Dorrilix_CityCarGlass", new Color(0.08f, 0.1f, 0.13f, 0.6f), 0.9f);
            Material tyreMat = DorrilixMaterialFactory.CreateLit("Dorrilix_CityCarTyre", new Color(0.05f, 0.05f, 0.05f), 0.2f);
            // Parked cars each pick one of these five body materials. The materials are shared
            // across cars, not created per car.
            Material[] cityCarColors = new[]
            {
                DorrilixMaterialFactory.CreateLit("Dorrilix_CityCar_A", new Color(0.7f, 0.1f, 0.12f), 0.6f, 0.2f),
                DorrilixMaterialFactory.CreateLit("Dorrilix_CityCar_B", new Color(0.1f, 0.2f, 0.55f), 0.6f, 0.2f),
                DorrilixMaterialFactory.CreateLit("Dorrilix_CityCar_C", new Color(0.85f, 0.85f, 0.88f), 0.6f, 0.2f),
                DorrilixMaterialFactory.CreateLit("Dorrilix_CityCar_D", new Color(0.1f, 0.1f, 0.12f), 0.6f, 0.2f),
                DorrilixMaterialFactory.CreateLit("Dorrilix_CityCar_E", new Color(0.2f, 0.5f, 0.3f), 0.6f, 0.2f),
            };
            if (set.extraBusShelters)
            {
                // Shelters use offset 6.5 and step 5. That puts them near the road edge compared
                // with the other extras.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 5, 6.5f), ExtraTarget(ctx, set.busShelterCount)))
                    CreateBusShelter(ctx, parent, "BusShelter_" + (id++), pose.position, pose.rotation, lib.Metal, glassMat, benchMat);
            }
            if (set.extraParkedCars)
            {
                // The body colour index is drawn from ctx.RandomRange over 0 to the palette
                // length. CreateParkedCar then makes its own draw for a possible 180 degree flip.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 4, 7.5f), ExtraTarget(ctx, set.parkedCarCount)))
                    CreateParkedCar(ctx, parent, "ParkedCar_" + (id++), pose.position, pose.rotation, cityCarColors[ctx.RandomRange(0, cityCarColors.Length)], cityCarGlassMat, tyreMat);
            }
        }

        // ─────────────── Snow ───────────────
        // Zaspy śnieżne po obu stronach, opcjonalnie bałwany, płaty lodu i ośnieżone jodły.
        private static void BuildSnow(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // The snow bank material is reused for the snowmen and for the snow caps on the firs.
            Material snowMat = DorrilixMaterialFactory.CreateLit("Dorrilix_SnowBank", new Color(0.92f, 0.94f, 0.97f), 0.1f);

            int id = 1;
            for (int side = 0; side < 2; side++)
            {
                // Step 2 with offset 6 makes this the densest and closest base walk of all the
                // environments. It runs on both sides.
                foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, 2, side == 1, 6f))
                {
                    // A 50% chance times density. The bank's width of 3 to 6 is drawn only when
                    // the roll succeeds, and the box keeps the pose rotation so banks follow the
                    // track direction.
                    if (ctx.RandomChance(0.5f * density))
                        DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateBox(parent, "SnowBank_" + (id++), pose.position + Vector3.up * 0.4f, new Vector3(ctx.RandomRange(3f, 6f), 0.8f, 2f), snowMat, pose.rotation), DorrilixReplacementCategory.RockPrefab);
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // All four extra materials are created if any of the three snow extras is on, even
            // when only one of them needs a given material.
            if (!set.extraSnowmen && !set.extraIcePatches && !set.extraSnowyFirs) return;
            Material iceMat = DorrilixMaterialFactory.CreateTransparent("Dorrilix_Ice", new Color(0.7f, 0.85f, 0.95f, 0.55f), 0.95f);
            Material coalMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Coal", new Color(0.05f, 0.05f, 0.06f), 0.1f);
            Material carrotMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Carrot", new Color(0.95f, 0.5f, 0.1f), 0.2f);
            Material firMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Fir", new Color(0.12f, 0.28f, 0.18f), 0.05f);
            if (set.extraSnowmen)
            {
                // Snowmen use offset 12 and step 4 and are rotated randomly inside CreateSnowman,
                // not by the pose.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 4, 12f), ExtraTarget(ctx, set.snowmanCount)))
                    CreateSnowman(ctx, parent, "Snowman_" + (id++), pose.position, snowMat, coalMat, carrotMat);
            }
            if (set.extraIcePatches)
            {
                // Ice patches are laid as quads just above pose height, at offset 18.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 3, 18f), ExtraTarget(ctx, set.icePatchCount)))
                    CreateIcePatch(ctx, parent, "IcePatch_" + (id++), pose.position, iceMat);
            }
            if (set.extraSnowyFirs)
            {
                // Firs share offset 12 with the snowmen but walk at step 3, so their candidate
                // pools differ.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 3, 12f), ExtraTarget(ctx, set.snowyFirCount)))
                    CreateSnowyFir(ctx, parent, "Fir_" + (id++), pose.position, firMat, snowMat);
            }
        }

        // ─────────────── Coastal ───────────────
        // Tafla morza za torem, palmy po jednej stronie, opcjonalnie latarnie morskie, parasole plażowe i żaglówki.
        private static void BuildCoastal(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // The centroid of all path points is used to place the sea. Max(1, …) keeps the divide
            // valid on an empty path, which leaves the centre at the origin.
            Vector3 center = Vector3.zero;
            foreach (DorrilixTrackPathPoint p in ctx.Path) center += p.position;
            center /= Mathf.Max(1, ctx.Path.Count);
            float maxDist = 0f;
            foreach (DorrilixTrackPathPoint p in ctx.Path)
            {
                DorrilixTrackPathPoint pt = p;
                // Distance is measured on the ground plane, so track elevation does not enlarge
                // the radius. For example, a point at (300, 50, 0) around a centre at the origin
                // counts as 300.
                float d = Vector3.Distance(new Vector3(pt.position.x, 0f, pt.position.z), new Vector3(center.x, 0f, center.z));
                if (d > maxDist) maxDist = d;
            }

            // Płaszczyzna wody poza zasięgiem toru.
            Material seaMat = DorrilixMaterialFactory.CreateTransparent("Dorrilix_Water", new Color(0.15f, 0.35f, 0.55f, 0.75f), 0.9f);
            GameObject seaGO = new GameObject("WaterPlane");
            seaGO.transform.SetParent(parent, false);
            // The sea sits at height -1.5, pushed along +z by the track radius plus 220. For
            // example, a radius of 300 puts it 520 units past the centre in z. Its placement
            // ignores which side the palms are on.
            seaGO.transform.position = new Vector3(center.x, -1.5f, center.z + maxDist + 220f);
            // The quad is three times the track radius across and 500 deep. With a radius of 300,
            // that is 900 by 500. The mesh and renderer are added directly rather than through the
            // mesh utility's create helpers.
            seaGO.AddComponent<MeshFilter>().sharedMesh = DorrilixMeshUtility.BuildQuadMesh(new Vector2(maxDist * 3f, 500f));
            seaGO.AddComponent<MeshRenderer>().sharedMaterial = seaMat;

            Material palmTrunkMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Palm", new Color(0.4f, 0.3f, 0.16f), 0.1f);
            Material palmLeafMat = DorrilixMaterialFactory.CreateLit("Dorrilix_PalmLeaf", new Color(0.2f, 0.5f, 0.2f), 0.1f);

            int id = 1;
            // Palms are walked on only one side, the true-flag side, at step 4 and offset 14.
            foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, 4, true, 14f))
            {
                if (ctx.RandomChance(0.2f * density))
                {
                    GameObject palm = new GameObject("Palm_" + (id++));
                    palm.transform.SetParent(parent, false);
                    palm.transform.position = pose.position;
                    DorrilixGeneratedProp.Tag(palm, DorrilixReplacementCategory.TreePrefab);
                    // Only the trunk leans, by up to 8 degrees in x and z. The leaf sphere stays
                    // upright at height 6, above the trunk's nominal top.
                    DorrilixMeshUtility.CreateCylinder(palm.transform, "Trunk", new Vector3(0f, 3f, 0f), new Vector3(0.3f, 3f, 0.3f), palmTrunkMat, Quaternion.Euler(ctx.RandomRange(-8f, 8f), 0f, ctx.RandomRange(-8f, 8f)));
                    DorrilixMeshUtility.CreateLowPolySphere(palm.transform, "Leaves", new Vector3(0f, 6f, 0f), new Vector3(4f, 1.5f, 4f), palmLeafMat);
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // A disabled flag forces the count to 0, and a count scaled to 0 also skips the block,
            // so no lighthouse materials are created in either case.
            int lighthouses = set.extraLighthouse ? ExtraTarget(ctx, set.lighthouseCount) : 0;
            if (lighthouses > 0)
            {
                Material lighthouseMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Lighthouse", new Color(0.95f, 0.95f, 0.96f), 0.2f);
                Material lighthouseBandMat = DorrilixMaterialFactory.CreateLit("Dorrilix_LighthouseBand", new Color(0.85f, 0.15f, 0.12f), 0.2f);
                Material lampMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_LighthouseLamp", new Color(1f, 0.95f, 0.7f), 3f);
                // Indices come from the path itself. ctx.Path.Count / 3 is passed as a third
                // argument; for example, 300 path points pass 100.
                List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, lighthouses, ctx.Path.Count / 3);
                for (int i = 0; i < indices.Count; i++)
                {
                    DorrilixTrackPathPoint pt = ctx.Path[indices[i]];
                    // Lighthouses always go on the +Right side, 40 units beyond the road edge.
                    // Unlike the lamps, they do not alternate.
                    Vector3 p = pt.position + pt.Right * (pt.width * 0.5f + 40f);
                    // The height is fixed at -0.05 regardless of the path point's height, so
                    // towers stand on a flat base level rather than on the track's elevation.
                    p.y = -0.05f;
                    CreateLighthouse(ctx, parent, "Lighthouse_" + (i + 1), p, lighthouseMat, lighthouseBandMat, lampMat, lib.Metal);
                }
            }

            if (set.extraBeachUmbrellas)
            {
                Material umbrellaPoleMat = lib.Metal;
                Material[] umbrellaMats = new[]
                {
                    DorrilixMaterialFactory.CreateLit("Dorrilix_Umbrella_A", new Color(0.9f, 0.2f, 0.2f), 0.2f),
                    DorrilixMaterialFactory.CreateLit("Dorrilix_Umbrella_B", new Color(0.95f, 0.8f, 0.2f), 0.2f),
                    DorrilixMaterialFactory.CreateLit("Dorrilix_Umbrella_C", new Color(0.2f, 0.5f, 0.85f), 0.2f),
                };
                // Only the single true-flag side is gathered, and the canopy colour is drawn per
                // umbrella from the three shared materials.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 4, 26f, bothSides: false), ExtraTarget(ctx, set.beachUmbrellaCount)))
                    CreateBeachUmbrella(ctx, parent, "Umbrella_" + (id++), pose.position, umbrellaPoleMat, umbrellaMats[ctx.RandomRange(0, umbrellaMats.Length)]);
            }
            if (set.extraSailboats)
            {
                Material hullMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Hull", new Color(0.5f, 0.3f, 0.18f), 0.3f);
                Material sailMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Sail", new Color(0.95f, 0.95f, 0.97f), 0.1f);
                // Sailboats do not use path poses. Their count comes straight from ExtraTarget,
                // and each boat's position is random.
                int sailCount = ExtraTarget(ctx, set.sailboatCount);
                for (int sidx = 0; sidx < sailCount; sidx++)
                {
                    // x spans the track's full radius either side of the centre, and z is 240 to
                    // 460 beyond the radius. With the sea spanning 220 to 720 past it, every boat
                    // starts within the sea's z band. The height of -1.2 sits slightly above the
                    // sea plane at -1.5.
                    Vector3 position = new Vector3(center.x + ctx.RandomRange(-maxDist, maxDist), -1.2f, center.z + maxDist + ctx.RandomRange(240f, 460f));
                    CreateSailboat(ctx, parent, "Sailboat_" + (sidx + 1), position, hullMat, sailMat);
                }
            }
        }

        // ─────────────── Mountain ───────────────
        // Bloki skalne po jednej stronie, opcjonalnie schroniska i słupy wyciągu narciarskiego.
        private static void BuildMountain(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            Material cliffMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Cliff", new Color(0.4f, 0.38f, 0.35f));

            int id = 1;
            // Cliffs use one side only, the false-flag side, which is the opposite flag from the
            // coastal palms. The walk uses step 5 and offset 20.
            foreach (DorrilixSidePlacer.SidePose pose in DorrilixSidePlacer.Walk(ctx.Path, 5, false, 20f))
            {
                if (ctx.RandomChance(0.35f * density))
                {
                    // The box centre is raised 6 units. A box 12 to 30 tall therefore ranges from
                    // partly sunk to standing well above the pose.
                    Vector3 p = pose.position + Vector3.up * 6f;
                    // Pitch and roll are limited to 6 degrees while yaw is fully random, so blocks
                    // look placed rather than tumbled.
                    DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateBox(parent, "Cliff_" + (id++), p, new Vector3(ctx.RandomRange(10f, 24f), ctx.RandomRange(12f, 30f), ctx.RandomRange(10f, 24f)), cliffMat, Quaternion.Euler(ctx.RandomRange(-6f, 6f), ctx.RandomRange(0f, 360f), ctx.RandomRange(-6f, 6f))), DorrilixReplacementCategory.RockPrefab);
                }
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            // Chalet, roof and cable materials are created only if chalets or pylons are enabled.
            // Pylons take their mast material from the library instead.
            if (!set.extraChalets && !set.extraSkiPylons) return;
            Material chaletMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Chalet", new Color(0.5f, 0.34f, 0.2f), 0.1f);
            Material chaletRoofMat = DorrilixMaterialFactory.CreateLit("Dorrilix_ChaletRoof", new Color(0.35f, 0.2f, 0.14f), 0.08f);
            Material cableMat = DorrilixMaterialFactory.CreateLit("Dorrilix_Cable", new Color(0.15f, 0.15f, 0.16f), 0.3f);
            if (set.extraChalets)
            {
                // Chalets reuse CreateCabin with darker materials. They get the same size ranges,
                // roof layout and CityBuildingPrefab tag as forest cabins.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 5, 26f), ExtraTarget(ctx, set.chaletCount)))
                    CreateCabin(ctx, parent, "Chalet_" + (id++), pose.position, pose.rotation, chaletMat, chaletRoofMat);
            }
            if (set.extraSkiPylons)
            {
                // Pylons use offset 38, outside the chalets at 26, and keep the pose rotation so
                // their cables run along the walk direction.
                foreach (DorrilixSidePlacer.SidePose pose in PickPoses(GatherPoses(ctx, 5, 38f), ExtraTarget(ctx, set.skiPylonCount)))
                    CreateSkiPylon(ctx, parent, "SkiPylon_" + (id++), pose.position, pose.rotation, lib.Metal, cableMat);
            }
        }

        // ─────────────── NightCircuit ───────────────
        // Emisyjne neony na przemian po obu stronach, opcjonalnie reflektory i obrotowe hologramy.
        private static void BuildNight(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, float density)
        {
            // Each neon sign draws its colour from these four base colours.
            Color[] neonColors = new[] { new Color(0.2f, 0.9f, 1f), new Color(1f, 0.3f, 0.7f), new Color(0.6f, 1f, 0.3f), new Color(1f, 0.7f, 0.1f) };

            int id = 1;
            // The neon count is 10 times density, rounded and clamped to 4 through 20. For
            // example, density 2 gives 20. Despite the variable name, the list holds path indices.
            List<int> side = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, Mathf.Clamp(Mathf.RoundToInt(10f * density), 4, 20));
            for (int i = 0; i < side.Count; i++)
            {
                DorrilixTrackPathPoint pt = ctx.Path[side[i]];
                Color c = neonColors[ctx.RandomRange(0, neonColors.Length)];
                // A new emissive material is created for every sign, even when two signs draw the
                // same colour.
                Material neonMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_Neon", c, 3f);
                // Signs alternate sides by their position in the index list, starting on +Right.
                float sign = i % 2 == 0 ? 1f : -1f;
                Vector3 p = pt.position + pt.Right * sign * (pt.width * 0.5f + 5f) + Vector3.up * 3f;
                // Signs are raised 3 units and placed 5 beyond the road edge. Their local forward
                // is set opposite the path's forward, with world up kept.
                DorrilixGeneratedProp.Tag(DorrilixMeshUtility.CreateBox(parent, "Neon_" + (id++), p, new Vector3(3f, 1.4f, 0.2f), neonMat, Quaternion.LookRotation(-pt.forward, Vector3.up)), DorrilixReplacementCategory.BillboardFramePrefab);
            }

            DorrilixFormulaTrackSettings set = ctx.Settings;
            if (!set.extraSearchlights && !set.extraHolograms) return;
            Material beamMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_SearchBeam", new Color(0.6f, 0.85f, 1f), 2.2f);
            Material[] hologramMats = new[]
            {
                DorrilixMaterialFactory.CreateEmissive("Dorrilix_Holo_A", new Color(0.2f, 0.9f, 1f), 2.4f),
                DorrilixMaterialFactory.CreateEmissive("Dorrilix_Holo_B", new Color(1f, 0.3f, 0.8f), 2.4f),
                DorrilixMaterialFactory.CreateEmissive("Dorrilix_Holo_C", new Color(0.5f, 1f, 0.6f), 2.4f),
            };
            if (set.extraSearchlights)
            {
                // Searchlights use path indices and the plain ExtraTarget count, with no third
                // argument.
                List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, ExtraTarget(ctx, set.searchlightCount));
                for (int i = 0; i < indices.Count; i++)
                {
                    DorrilixTrackPathPoint pt = ctx.Path[indices[i]];
                    float sign = i % 2 == 0 ? 1f : -1f;
                    Vector3 p = pt.position + pt.Right * sign * (pt.width * 0.5f + 10f);
                    CreateSearchlight(ctx, parent, "Searchlight_" + (id++), p, lib.Metal, beamMat);
                }
            }
            if (set.extraHolograms)
            {
                // Holograms pass ctx.Path.Count / 8 as a third argument; for example, 400 points
                // pass 50.
                List<int> indices = DorrilixPlacementUtility.PickSpreadAll(ctx.Path.Count, ExtraTarget(ctx, set.hologramCount), ctx.Path.Count / 8);
                for (int i = 0; i < indices.Count; i++)
                {
                    DorrilixTrackPathPoint pt = ctx.Path[indices[i]];
                    // The sign order is the reverse of the searchlights: the first hologram goes
                    // to the -Right side, the first searchlight to +Right.
                    float sign = i % 2 == 0 ? -1f : 1f;
                    Vector3 p = pt.position + pt.Right * sign * (pt.width * 0.5f + 10f);
                    // Searchlights and holograms share the id counter with the neon signs, so
                    // their numbering continues from the neons'.
                    CreateHologramPylon(ctx, parent, "Hologram_" + (id++), p, pt, lib.Metal, hologramMats[ctx.RandomRange(0, hologramMats.Length)]);
                }
            }
        }

        // ─────────────── Desert-extras ───────────────
        private static void CreateCactus(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material mat)
        {
            // Builds a cactus under one root that takes the world position and a random yaw. The
            // root carries the TreePrefab tag, and the child parts are placed in the root's local
            // space.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.TreePrefab);
            float height = ctx.RandomRange(2.5f, 5f);
            // The trunk's centre sits at half its height with a y scale of half the height, the
            // same pattern the other cylinders in this class use.
            DorrilixMeshUtility.CreateCylinder(go.transform, "Trunk", new Vector3(0f, height * 0.5f, 0f), new Vector3(0.55f, height * 0.5f, 0.55f), mat);
            // Ramiona boczne.
            int armCount = ctx.RandomRange(0, 3);
            // armCount comes from ctx.RandomRange(0, 3), and the loop adds two pieces per arm.
            for (int i = 0; i < armCount; i++)
            {
                // The first arm goes to +x and the second to -x, so two arms never share a side.
                float side = i % 2 == 0 ? 1f : -1f;
                // Despite its name, heightFrac holds an absolute height between 40% and 62% of the
                // trunk. For a 4 unit trunk, that is 1.6 to 2.48.
                float heightFrac = ctx.RandomRange(height * 0.4f, height * 0.62f);
                // Pozioma nasada ramienia
                DorrilixMeshUtility.CreateCylinder(go.transform, "ArmBase_" + i, new Vector3(side * 0.45f, heightFrac, 0f), new Vector3(0.3f, 0.35f, 0.3f), mat, Quaternion.Euler(0f, 0f, 90f));
                // Pionowa część ramienia
                DorrilixMeshUtility.CreateCylinder(go.transform, "Arm_" + i, new Vector3(side * 0.8f, heightFrac + 0.55f, 0f), new Vector3(0.32f, 0.5f, 0.32f), mat);
            }
        }

        private static void CreateButte(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The butte root is offset up to 6 units from the pose on the ground plane, while its
            // height stays at the pose height.
            go.transform.position = pos + new Vector3(ctx.RandomRange(-6f, 6f), 0f, ctx.RandomRange(-6f, 6f));
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.RockPrefab);
            float w = ctx.RandomRange(10f, 20f);
            float h = ctx.RandomRange(10f, 26f);
            // The base is centred at 0.35h with height 0.7h, so it spans 0 to 0.7h. For h = 20, it
            // runs 0 to 14.
            DorrilixMeshUtility.CreateBox(go.transform, "Base", new Vector3(0f, h * 0.35f, 0f), new Vector3(w, h * 0.7f, w * 0.85f), mat);
            // The cap is centred at 0.82h with height 0.3h, spanning 0.67h to 0.97h. It overlaps
            // the base by 0.03h and is narrower, giving the stepped top. For h = 20, it runs 13.4
            // to 19.4.
            DorrilixMeshUtility.CreateBox(go.transform, "Cap", new Vector3(0f, h * 0.82f, 0f), new Vector3(w * 0.7f, h * 0.3f, w * 0.6f), mat);
        }

        private static void CreateLogPile(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Quaternion rot, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // The pile's root takes the pose rotation. All logs are defined in the root's local
            // space, so the pile turns with the track.
            go.transform.SetPositionAndRotation(pos, rot);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.TreePrefab);
            // Trzy kłody na dole, dwie na górze
            Quaternion flat = Quaternion.Euler(0f, 0f, 90f);
            // The flat rotation lays each cylinder along local x. The bottom row sits at z =
            // -0.75, 0 and 0.75, 0.75 apart.
            for (int i = 0; i < 3; i++)
                DorrilixMeshUtility.CreateCylinder(go.transform, "Log_b" + i, new Vector3(0f, 0.35f, (i - 1) * 0.75f), new Vector3(0.7f, 1.6f, 0.7f), mat, flat);
            // The top row sits at z = -0.375 and 0.375, halfway between the bottom logs, and is
            // raised to height 1.
            for (int i = 0; i < 2; i++)
                DorrilixMeshUtility.CreateCylinder(go.transform, "Log_t" + i, new Vector3(0f, 1f, (i - 0.5f) * 0.75f), new Vector3(0.7f, 1.6f, 0.7f), mat, flat);
        }

        private static void CreateCabin(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Quaternion rot, Material wallMat, Material roofMat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // Adds a yaw of up to 20 degrees either way on top of the pose rotation, so cabins
            // near each other do not align exactly.
            go.transform.SetPositionAndRotation(pos, rot * Quaternion.Euler(0f, ctx.RandomRange(-20f, 20f), 0f));
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            float width = ctx.RandomRange(5f, 7f);
            float depth = ctx.RandomRange(4f, 6f);
            float wallH = ctx.RandomRange(2.8f, 3.6f);
            DorrilixMeshUtility.CreateBox(go.transform, "Walls", new Vector3(0f, wallH * 0.5f, 0f), new Vector3(width, wallH, depth), wallMat);
            // Dwuspadowy dach z dwóch pochylonych płyt.
            float slope = wallH * 0.55f;
            // The two roof slabs sit a quarter of the width either side of the centre and tilt 38
            // degrees in opposite directions. They are 0.6 deeper than the walls to make eaves.
            // The height wallH plus half the slope puts their centres above the wall tops.
            DorrilixMeshUtility.CreateBox(go.transform, "RoofL", new Vector3(-width * 0.26f, wallH + slope * 0.5f, 0f), new Vector3(width * 0.6f, 0.18f, depth + 0.6f), roofMat, Quaternion.Euler(0f, 0f, 38f));
            DorrilixMeshUtility.CreateBox(go.transform, "RoofR", new Vector3(width * 0.26f, wallH + slope * 0.5f, 0f), new Vector3(width * 0.6f, 0.18f, depth + 0.6f), roofMat, Quaternion.Euler(0f, 0f, -38f));
            // The chimney stands at the roof's top height, toward the +x slab and shifted back by
            // a fifth of the depth.
            DorrilixMeshUtility.CreateBox(go.transform, "Chimney", new Vector3(width * 0.3f, wallH + slope, depth * 0.2f), new Vector3(0.5f, 1.2f, 0.5f), roofMat);
        }

        // ─────────────── City-extras ───────────────
        private static void CreateBusShelter(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Quaternion rot, Material frameMat, Material glassMat, Material benchMat)
        {
            // The shelter is built in the pose's frame. The back panel sits at local -z and the
            // side panel at local -x, while the other side and the front stay open.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, rot);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            DorrilixMeshUtility.CreateBox(go.transform, "Roof", new Vector3(0f, 2.4f, 0f), new Vector3(3.2f, 0.12f, 1.4f), frameMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Back", new Vector3(0f, 1.2f, -0.6f), new Vector3(3.2f, 2.2f, 0.08f), glassMat);
            DorrilixMeshUtility.CreateBox(go.transform, "SideL", new Vector3(-1.5f, 1.2f, 0f), new Vector3(0.08f, 2.2f, 1.3f), glassMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Bench", new Vector3(0f, 0.45f, -0.35f), new Vector3(2.6f, 0.12f, 0.5f), benchMat);
        }

        private static void CreateParkedCar(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Quaternion rot, Material bodyMat, Material glassMat, Material tyreMat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            // A 50% roll either keeps the pose rotation or turns the car 180 degrees, so parked
            // cars face both ways.
            go.transform.SetPositionAndRotation(pos, rot * Quaternion.Euler(0f, ctx.RandomChance(0.5f) ? 0f : 180f, 0f));
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            DorrilixMeshUtility.CreateBox(go.transform, "Body", new Vector3(0f, 0.55f, 0f), new Vector3(1.8f, 0.6f, 4.2f), bodyMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Cabin", new Vector3(0f, 1f, -0.2f), new Vector3(1.6f, 0.55f, 2f), glassMat);
            Quaternion wheelRot = Quaternion.Euler(0f, 0f, 90f);
            int wheelIdx = 0;
            // The nested loops make four wheels in the order left front, left rear, right front,
            // right rear, named W0 to W3.
            foreach (float side in new[] { -0.85f, 0.85f })
                foreach (float z in new[] { 1.4f, -1.4f })
                    DorrilixMeshUtility.CreateCylinder(go.transform, "W" + (wheelIdx++), new Vector3(side, 0.35f, z), new Vector3(0.7f, 0.12f, 0.7f), tyreMat, wheelRot);
        }

        // ─────────────── Snow-extras ───────────────
        private static void CreateSnowman(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material snowMat, Material coalMat, Material carrotMat)
        {
            // The snowman faces a random yaw, and the face parts sit on the root's local +z, so
            // the face turns with it.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.RockPrefab);
            // The three spheres shrink from 1.2 to 0.9 to 0.6 and are stacked at heights 0.6, 1.5
            // and 2.25.
            DorrilixMeshUtility.CreateLowPolySphere(go.transform, "Base", new Vector3(0f, 0.6f, 0f), Vector3.one * 1.2f, snowMat);
            DorrilixMeshUtility.CreateLowPolySphere(go.transform, "Torso", new Vector3(0f, 1.5f, 0f), Vector3.one * 0.9f, snowMat);
            DorrilixMeshUtility.CreateLowPolySphere(go.transform, "Head", new Vector3(0f, 2.25f, 0f), Vector3.one * 0.6f, snowMat);
            // Eyes
            DorrilixMeshUtility.CreateBox(go.transform, "EyeL", new Vector3(-0.13f, 2.35f, 0.28f), Vector3.one * 0.08f, coalMat);
            DorrilixMeshUtility.CreateBox(go.transform, "EyeR", new Vector3(0.13f, 2.35f, 0.28f), Vector3.one * 0.08f, coalMat);
            // Nose
            DorrilixMeshUtility.CreateCone(go.transform, "Nose", new Vector3(0f, 2.22f, 0.3f), new Vector3(0.12f, 0.4f, 0.12f), carrotMat, Quaternion.Euler(90f, 0f, 0f));
            // Buttons
            DorrilixMeshUtility.CreateBox(go.transform, "Button1", new Vector3(0f, 1.6f, 0.42f), Vector3.one * 0.09f, coalMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Button2", new Vector3(0f, 1.35f, 0.44f), Vector3.one * 0.09f, coalMat);
        }

        private static void CreateIcePatch(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material iceMat)
        {
            // The ice patch is a single quad raised 0.02 above the pose, with independent 4 to 9
            // sides and a random yaw. It has no separate root, so the quad itself is tagged.
            GameObject go = DorrilixMeshUtility.CreateQuad(parent, name, pos + Vector3.up * 0.02f, new Vector2(ctx.RandomRange(4f, 9f), ctx.RandomRange(4f, 9f)), iceMat, Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f));
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.RockPrefab);
        }

        private static void CreateSnowyFir(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material firMat, Material snowMat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.TreePrefab);
            float height = ctx.RandomRange(3.5f, 6f);
            // The trunk is short, with its centre and half-height both at 14% of the height. The
            // branch tiers start at 22%, overlapping it.
            DorrilixMeshUtility.CreateCylinder(go.transform, "Trunk", new Vector3(0f, height * 0.14f, 0f), new Vector3(0.28f, height * 0.14f, 0.28f), firMat);
            // Trzy zwężające się piętra gałęzi, każde z czapą śniegu.
            const int tiers = 3;
            for (int t = 0; t < tiers; t++)
            {
                // For tiers t = 0, 1 and 2, the fraction is 0, 1/3 and 2/3.
                float tFrac = (float)t / tiers;
                // Tier centres rise from 22% to about 59% of the height. For a height of 6, the
                // centres are 1.32, 2.42 and 3.52.
                float baseY = height * (0.22f + tFrac * 0.55f);
                // Widths shrink from 0.9h toward 0.4h, reaching 0.567h on the last tier because
                // the fraction stops at 2/3. For a height of 6, the widths are 5.4, 4.4 and 3.4.
                float width = Mathf.Lerp(height * 0.9f, height * 0.4f, tFrac);
                float tierH = height * 0.34f;
                DorrilixMeshUtility.CreateCone(go.transform, "Tier_" + t, new Vector3(0f, baseY, 0f), new Vector3(width, tierH, width), firMat);
                // Each snow cap is 82% as wide and 55% as tall as its tier, lifted by 12% of the
                // tier height so it sits over the tier's upper part.
                DorrilixMeshUtility.CreateCone(go.transform, "Snow_" + t, new Vector3(0f, baseY + tierH * 0.12f, 0f), new Vector3(width * 0.82f, tierH * 0.55f, width * 0.82f), snowMat);
            }
        }

        // ─────────────── Coastal-extras ───────────────
        private static void CreateLighthouse(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material towerMat, Material bandMat, Material lampMat, Material metalMat)
        {
            // The lighthouse is not rotated. The beacon spins on its own child, while the tower
            // body stays static.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            // The tower height is split into five equal bands. For a height of 20, each band is 4
            // tall, with centres at 2, 6, 10, 14 and 18.
            float height = ctx.RandomRange(16f, 24f);
            const int tiers = 5;
            float tierH = height / tiers;
            float baseR = 4.2f;
            // Wieża z naprzemiennych pasów
            for (int t = 0; t < tiers; t++)
            {
                // The width tapers from 4.2 by 0.4 of the range per tier. For tiers 0 to 4, that
                // gives 4.2, 3.864, 3.528, 3.192 and 2.856.
                float width = Mathf.Lerp(baseR, baseR * 0.6f, t / (float)tiers);
                // Even tiers use the tower material and odd tiers the band material, giving three
                // plain bands and two coloured ones.
                Material mat = t % 2 == 0 ? towerMat : bandMat;
                DorrilixMeshUtility.CreateCylinder(go.transform, "Tier_" + t, new Vector3(0f, (t + 0.5f) * tierH, 0f), new Vector3(width, tierH * 0.5f, width), mat);
            }
            // Gallery platform
            DorrilixMeshUtility.CreateCylinder(go.transform, "Gallery", new Vector3(0f, height + 0.2f, 0f), new Vector3(baseR * 0.75f, 0.2f, baseR * 0.75f), metalMat);
            // Lamp room
            DorrilixMeshUtility.CreateCylinder(go.transform, "LampRoom", new Vector3(0f, height + 0.95f, 0f), new Vector3(baseR * 0.45f, 0.7f, baseR * 0.45f), lampMat);
            // Above the tower, the gallery, lamp room and cap are stacked at height + 0.2, + 0.95
            // and + 1.7.
            DorrilixMeshUtility.CreateCone(go.transform, "Cap", new Vector3(0f, height + 1.7f, 0f), new Vector3(baseR * 0.5f, 0.8f, baseR * 0.5f), metalMat);
            // Obracająca się latarnia z reflektorem punktowym.
            GameObject beacon = new GameObject("Beacon");
            // The beacon pivot sits at the lamp room's centre height, so the light sweeps from
            // inside the lamp room.
            beacon.transform.SetParent(go.transform, false);
            beacon.transform.localPosition = new Vector3(0f, height + 0.95f, 0f);
            // The beacon gets DorrilixKeepDynamic and then a DorrilixSpinner about world-up. Its
            // rate is drawn from 20 to 35 per second.
            beacon.AddComponent<DorrilixKeepDynamic>();
            DorrilixSpinner spin = beacon.AddComponent<DorrilixSpinner>();
            spin.axis = Vector3.up;
            spin.degreesPerSecond = ctx.RandomRange(20f, 35f);
            GameObject beamLight = new GameObject("Beam_Light");
            beamLight.transform.SetParent(beacon.transform, false);
            // The spot light is tilted 4 degrees about x under the spinning pivot, so its sweep
            // stays near horizontal.
            beamLight.transform.localRotation = Quaternion.Euler(4f, 0f, 0f);
            Light light = beamLight.AddComponent<Light>();
            light.type = LightType.Spot;
            light.range = 140f;
            light.spotAngle = 22f;
            light.intensity = 4f;
            light.color = new Color(1f, 0.96f, 0.8f);
            light.shadows = LightShadows.None;
        }

        private static void CreateBeachUmbrella(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material poleMat, Material canopyMat)
        {
            // The umbrella root gets up to 6 degrees of tilt on x and a random yaw. The pole and
            // canopy are both children, so they tilt together.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(ctx.RandomRange(-6f, 6f), ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.TreePrefab);
            DorrilixMeshUtility.CreateCylinder(go.transform, "Pole", new Vector3(0f, 0.95f, 0f), new Vector3(0.1f, 0.95f, 0.1f), poleMat);
            DorrilixMeshUtility.CreateCone(go.transform, "Canopy", new Vector3(0f, 1.85f, 0f), new Vector3(2.8f, 0.85f, 2.8f), canopyMat);
        }

        private static void CreateSailboat(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material hullMat, Material sailMat)
        {
            // The sailboat's hull, cabin, mast and sail all share the root's random yaw. Only the
            // sail uses the sail material.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            DorrilixMeshUtility.CreateBox(go.transform, "Hull", new Vector3(0f, 0.25f, 0f), new Vector3(1.6f, 0.5f, 4.4f), hullMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Cabin", new Vector3(0f, 0.7f, -0.5f), new Vector3(1.1f, 0.5f, 1.4f), hullMat);
            DorrilixMeshUtility.CreateCylinder(go.transform, "Mast", new Vector3(0f, 2.3f, 0.3f), new Vector3(0.09f, 2f, 0.09f), hullMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Sail", new Vector3(0f, 2.2f, 0.35f), new Vector3(0.06f, 2.4f, 1.8f), sailMat);
        }

        private static void CreateSkiPylon(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Quaternion rot, Material metalMat, Material cableMat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, rot);
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.CityBuildingPrefab);
            // The mast's centre at 6 with half-height 6 puts its top at 12, where the 4 wide arm
            // is placed.
            DorrilixMeshUtility.CreateCylinder(go.transform, "Mast", new Vector3(0f, 6f, 0f), new Vector3(0.4f, 6f, 0.4f), metalMat);
            DorrilixMeshUtility.CreateBox(go.transform, "Arm", new Vector3(0f, 12f, 0f), new Vector3(4f, 0.3f, 0.3f), metalMat);
            // Each cable is 34 long, centred 16 ahead of or behind the pylon and 1.7 to the side,
            // near the arm's ends at plus and minus 2. The cables pitch 6 degrees in opposite
            // directions.
            DorrilixMeshUtility.CreateBox(go.transform, "Cable_F", new Vector3(-1.7f, 10.5f, 16f), new Vector3(0.08f, 0.08f, 34f), cableMat, Quaternion.Euler(6f, 0f, 0f));
            DorrilixMeshUtility.CreateBox(go.transform, "Cable_B", new Vector3(1.7f, 10.5f, -16f), new Vector3(0.08f, 0.08f, 34f), cableMat, Quaternion.Euler(-6f, 0f, 0f));
        }

        // ─────────────── NightCircuit-extras ───────────────
        private static void CreateSearchlight(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, Material metalMat, Material beamMat)
        {
            // The searchlight has a static base. The head above it carries the emissive cone and
            // the spot light and spins about world-up.
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.BillboardFramePrefab);
            DorrilixMeshUtility.CreateBox(go.transform, "Base", new Vector3(0f, 0.4f, 0f), new Vector3(1.4f, 0.8f, 1.4f), metalMat);
            GameObject head = new GameObject("Head");
            head.transform.SetParent(go.transform, false);
            head.transform.localPosition = new Vector3(0f, 1.2f, 0f);
            // DorrilixKeepDynamic and the spinner go on the head, not the root, so only the beam
            // parts rotate. The rate is drawn from 25 to 45 per second.
            head.AddComponent<DorrilixKeepDynamic>();
            DorrilixSpinner spin = head.AddComponent<DorrilixSpinner>();
            spin.axis = Vector3.up;
            spin.degreesPerSecond = ctx.RandomRange(25f, 45f);
            // Emisyjny stożek snopu światła
            DorrilixMeshUtility.CreateCone(head.transform, "Beam", new Vector3(0f, 0.2f, 0.5f), new Vector3(5f, 24f, 5f), beamMat, Quaternion.Euler(-55f, 0f, 0f));
            // Spot Light
            GameObject beamLight = new GameObject("Beam_Light");
            beamLight.transform.SetParent(head.transform, false);
            // The spot light is tilted 35 degrees about x, while the emissive cone above uses -55
            // degrees. The two are set independently.
            beamLight.transform.localRotation = Quaternion.Euler(35f, 0f, 0f);
            Light light = beamLight.AddComponent<Light>();
            light.type = LightType.Spot;
            light.range = 130f;
            light.spotAngle = 20f;
            light.intensity = 4f;
            light.color = new Color(0.7f, 0.85f, 1f);
            light.shadows = LightShadows.None;
        }

        private static void CreateHologramPylon(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, DorrilixTrackPathPoint pt, Material metalMat, Material holoMat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            DorrilixGeneratedProp.Tag(go, DorrilixReplacementCategory.BillboardFramePrefab);
            // The 4 tall pole runs from 0 to 4, and the spinning hologram node sits just above it
            // at 4.2.
            DorrilixMeshUtility.CreateCylinder(go.transform, "Pole", new Vector3(0f, 2f, 0f), new Vector3(0.2f, 2f, 0.2f), metalMat);
            GameObject holo = new GameObject("Holo");
            holo.transform.SetParent(go.transform, false);
            holo.transform.localPosition = new Vector3(0f, 4.2f, 0f);
            // The hologram node gets DorrilixKeepDynamic and a spinner at a fixed 55 per second.
            // Unlike the lighthouse and searchlight, this rate is not random.
            holo.AddComponent<DorrilixKeepDynamic>();
            DorrilixSpinner spin = holo.AddComponent<DorrilixSpinner>();
            spin.axis = Vector3.up;
            // The panel and the ring below it are both children of the spinning node and share the
            // one hologram material passed in.
            spin.degreesPerSecond = 55f;
            DorrilixMeshUtility.CreateBox(holo.transform, "Panel", Vector3.zero, new Vector3(1.7f, 2.2f, 0.08f), holoMat);
            DorrilixMeshUtility.CreateBox(holo.transform, "Ring", new Vector3(0f, -1.3f, 0f), new Vector3(2.2f, 0.08f, 2.2f), holoMat);
        }
    }
}
