/*
 * Builds a complete racing scene in one fixed sequence. It creates a root object carrying
 * DorrilixTrackInfo and a shared DorrilixGenerationContext holding the settings, a seeded random
 * source and the racing line. It then runs a chain of generators that each read that context and
 * add objects under named group transforms of the root. The path comes first because the
 * generators after it read ctx.Path, and one material library is built once and passed to the
 * geometry generators. The weather result feeds the sky and the test scene, checkpoints feed the
 * test scene and the returned result, and optimization runs last over the finished hierarchy.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Formula/NASCAR focused orchestrator that assembles a complete racing
    /// environment (track, pit lane, grid, grandstands, billboards,
    /// tunnels, service vehicles, props, lighting, barriers, test scene).
    /// </summary>
    public static class DorrilixFormulaTrackGenerator
    {
        /// <summary>
        /// Receives a status message and a completion fraction; Generate calls it at fixed points
        /// from 0.05 up to 1.
        /// </summary>
        public delegate void ProgressReporter(string message, float progress01);

        /// <summary>
        /// Settings must not be null, while profile and progress may be. Returns the root object
        /// plus info, checkpoint and weather managers, the path point count and the measured loop
        /// length.
        /// </summary>
        public static DorrilixGenerationResult Generate(DorrilixFormulaTrackSettings settings, DorrilixOptimizationProfile profile = null, ProgressReporter progress = null)
        {
            // Wraps the optional callback so each stage can report without its own null check.
            void Report(string msg, float r) { if (progress != null) progress(msg, r); }

            if (settings == null) throw new ArgumentNullException("settings");

            // With useRandomSeed a fresh seed in [0, int.MaxValue) is drawn from Unity's global
            // random state; otherwise the configured seed is used. The chosen seed is written to
            // info below, so a random run can be reproduced.
            int usedSeed = settings.useRandomSeed ? UnityEngine.Random.Range(0, int.MaxValue) : settings.randomSeed;

            GameObject rootGO = new GameObject("DorrilixFormulaTrack_" + settings.SafeTrackName);
            var info = rootGO.AddComponent<DorrilixTrackInfo>();
            info.ApplyFrom(settings);

            var ctx = new DorrilixGenerationContext(settings, rootGO.transform, usedSeed);
            // A null profile falls back to the default profile for the settings' optimization
            // target.
            ctx.Profile = profile ?? DorrilixOptimizationProfile.CreateDefault(settings.optimizationTarget);

            try
            {
                Report("Building racing line...", 0.05f);
                // The path builder draws from ctx.Random, which stays shared through the whole
                // run, so the order of later draws depends on what this call consumed.
                ctx.Path = DorrilixTrackPathBuilder.Build(settings, ctx.Random);

                // The sectors returned here are kept until DorrilixSectorMarkerGenerator near the
                // end; the loop length is measured only after this pass has run on the path.
                List<DorrilixAdvancedTrackRules.SectorInfo> sectors = DorrilixAdvancedTrackRules.Apply(ctx.Path, settings);
                ctx.MeasuredLength = ComputeLength(ctx);
                info.usedSeed = usedSeed;

                var pathGroup = ctx.GetGroup("00_Path");
                var viz = pathGroup.gameObject.AddComponent<DorrilixTrackPathVisualizer>();
                viz.SetPath(ctx.Path);

                // Ground & environment
                Report("Laying environment ground...", 0.12f);
                // One material library is built here and shared by the geometry generators that
                // follow.
                var lib = DorrilixMaterialLibrary.Build(settings);
                DorrilixEnvironmentGenerator.Build(ctx, lib);
                DorrilixEnvironmentPropSets.Build(ctx, lib);
                DorrilixSurroundingsGenerator.Build(ctx, lib);
                DorrilixWaterFeatureGenerator.Build(ctx, lib);

                // Road
                Report("Building road & racing line...", 0.22f);
                DorrilixRoadMeshBuilder.Build(ctx, lib);
                DorrilixRoadShadeGenerator.Build(ctx, lib);

                // Side structures
                Report("Adding kerbs...", 0.30f);
                DorrilixKerbGenerator.Build(ctx, lib);
                Report("Adding run-off & gravel...", 0.38f);
                DorrilixRunoffGenerator.Build(ctx, lib);
                DorrilixGravelTrapGenerator.Build(ctx, lib);

                // Barriers
                Report("Placing barriers & fences...", 0.46f);
                DorrilixBarrierGenerator.Build(ctx, lib);
                DorrilixFenceGenerator.Build(ctx, lib);
                DorrilixTireWallGenerator.Build(ctx, lib);

                // Infrastructure
                Report("Building bridges & billboards...", 0.55f);
                DorrilixBridgeGenerator.Build(ctx, lib);
                DorrilixBillboardGantryGenerator.Build(ctx, lib);
                DorrilixTrackSideBillboardGenerator.Build(ctx, lib);
                DorrilixTunnelGenerator.Build(ctx, lib);

                // Paddock & Formula props
                Report("Building pit lane & Formula props...", 0.64f);
                DorrilixStartingGridGenerator.Build(ctx, lib);
                DorrilixPitLaneGenerator.Build(ctx, lib);
                DorrilixPitBuildingGenerator.Build(ctx, lib);
                DorrilixRaceControlGenerator.Build(ctx, lib);
                DorrilixGrandstandGenerator.Build(ctx, lib);
                DorrilixFormulaPropGenerator.Build(ctx, lib);
                DorrilixServiceVehicleGenerator.Build(ctx, lib);
                DorrilixAerialPropGenerator.Build(ctx, lib);
                DorrilixBrakeBoardGenerator.Build(ctx, lib);
                DorrilixSectorMarkerGenerator.Build(ctx, sectors);

                // Weather & lighting
                Report("Adding weather & lighting...", 0.74f);
                var weather = DorrilixWeatherGenerator.Build(ctx, lib);
                DorrilixSkyGenerator.Build(ctx, weather);

                // Physics & checkpoints
                Report("Setting up physics & checkpoints...", 0.84f);
                // Colliders are ensured after all geometry exists and before the checkpoints and
                // test scene are built.
                DorrilixPhysicsSetup.EnsureColliders(rootGO.transform);
                var checkpoints = DorrilixCheckpointGenerator.Build(ctx);

                // Test scene
                Report("Creating test scene...", 0.92f);
                DorrilixTestSceneGenerator.Build(ctx, weather, checkpoints, info);

                // Optimization
                Report("Optimizing...", 0.97f);
                // Runs last so the profile is applied to the whole finished hierarchy under
                // ctx.Root.
                DorrilixOptimizationManager.Apply(ctx.Root, ctx.Profile);

                // A null checkpoint manager records zero checkpoints.
                info.checkpointCount = checkpoints != null ? checkpoints.totalCheckpoints : 0;

                Report("Done", 1f);

                return new DorrilixGenerationResult
                {
                    root = rootGO,
                    info = info,
                    checkpointManager = checkpoints,
                    weatherManager = weather,
                    pathPointCount = ctx.Path.Count,
                    measuredLength = ctx.MeasuredLength
                };
            }
            catch (Exception ex)
            {
                VelleVelLogger.Exception(ex, "Track generation failed.");
                // The bare throw rethrows the same exception with its original stack trace after
                // logging, so callers still see the failure.
                throw;
            }
        }

        /// <summary>
        /// Sums straight-line distances between consecutive path points, including the closing edge
        /// from the last point back to the first, so the path is treated as a loop. Example: four
        /// points on the corners of a 10 m square give 40. An empty path returns 0.
        /// </summary>
        private static float ComputeLength(DorrilixGenerationContext ctx)
        {
            float l = 0f;
            var path = ctx.Path;
            for (int i = 0; i < path.Count; i++)
            {
                l += Vector3.Distance(path[i].position, path[(i + 1) % path.Count].position);
            }
            return l;
        }
    }
}
