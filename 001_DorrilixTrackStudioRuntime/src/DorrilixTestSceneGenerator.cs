using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Makes the generated Track immediately Play-Mode testable with no manual setup. Adds:
    ///   - a CarSpawnPoint marker at the pole position
    ///   - a DorrilixKeyboardCarController test car on a dynamic Rigidbody
    ///   - a start camera with follow camera and camera director, plus an overview camera
    ///   - a DorrilixTrackRuntimeManager with debug panel, weather/time switchers, runtime API,
    ///     sky builder, control panel, mini-map, detail streamer and adaptive quality
    /// </summary>
    public static class DorrilixTestSceneGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixWeatherManager weather, DorrilixCheckpointManager checkpoints, DorrilixTrackInfo info)
        {
            // Everything created here is parented under this group, including the test car and
            // managers.
            var countdown = ctx.GetGroup("19_TestScene");

            // ---------------- Car spawn marker ----------------
            DorrilixCarSpawnPoint carSpawn = null;
            Transform spawnTransform = null;
            if (ctx.Settings.generateCarSpawn)
            {
                var spawnGo = new GameObject("CarSpawnPoint");
                spawnGo.transform.SetParent(countdown, false);
                // Spawn marker and car share the pole position and start rotation, so respawns
                // land where the car started.
                spawnGo.transform.position = ctx.PolePosition;
                spawnGo.transform.rotation = ctx.StartLineRotation;
                carSpawn = spawnGo.AddComponent<DorrilixCarSpawnPoint>();
                spawnTransform = spawnGo.transform;
            }

            // ---------------- Test car (dynamic rigidbody, placeholder) ----------------
            DorrilixKeyboardCarController carCtrl = null;
            if (ctx.Settings.generateDrivableTestCar)
            {
                // Hand the car the AI racing line (if one was generated) so the optional
                // demo drive can follow it; harmless when demoDrive is off.
                var racingLine = ctx.Root.GetComponentInChildren<DorrilixAIRacingLine>(true);
                carCtrl = DorrilixTestCarBuilder.Build(countdown, ctx.PolePosition, ctx.StartLineRotation,
                                                   spawnTransform, ctx.Settings.enableDemoDrive, racingLine);
            }

            // ---------------- Start camera ----------------
            DorrilixTrackCameraDirector camDirector = null;
            if (ctx.Settings.generateTestCamera)
            {
                var cam = DorrilixCameraSetup.CreateStartCamera(countdown, ctx.StartLinePosition, ctx.StartLineRotation);
                // Computed even without a car because the director and overview camera both need
                // the centre and radius.
                var centroid = ComputeCentroid(ctx.Path, out var radius);
                DorrilixFollowCamera followCam = null;

                // Without a car no follow camera exists; the director is then given a null follow
                // and target.
                if (carCtrl != null && cam != null)
                {
                    // Follow camera shares the start camera's object.
                    followCam = cam.gameObject.AddComponent<DorrilixFollowCamera>();
                    followCam.target = carCtrl.transform;
                }

                // Director lives on the start-camera object and switches between cameras.
                if (cam != null)
                {
                    camDirector = cam.gameObject.AddComponent<DorrilixTrackCameraDirector>();
                    camDirector.follow = followCam;
                    camDirector.target = carCtrl != null ? carCtrl.transform : null;
                    camDirector.trackRoot = ctx.Root;
                    camDirector.trackCentre = centroid;
                    camDirector.trackRadius = radius;
                    camDirector.playIntro = ctx.Settings.cinematicIntroCamera;
                }

                // Overview camera framing the whole track.
                DorrilixCameraSetup.CreateOverviewCamera(countdown, centroid, radius);
            }
            // ---------------- Runtime manager ----------------
            var runtimeGo = new GameObject("DorrilixTrackRuntimeManager");
            runtimeGo.transform.SetParent(countdown, false);

            var runtime = runtimeGo.AddComponent<DorrilixTrackRuntimeManager>();
            runtime.trackInfo = info;
            runtime.weatherManager = weather;
            runtime.checkpointManager = checkpoints;
            runtime.carSpawn = carSpawn;

            var debugPanel = runtimeGo.AddComponent<DorrilixDebugPanel>();
            debugPanel.trackInfo = info;
            debugPanel.checkpointManager = checkpoints;
            debugPanel.weatherManager = weather;
            debugPanel.car = carCtrl;

            // ---------------- Runtime weather / time + sky ----------------
            DorrilixRuntimeWeatherSwitcher weatherSwitcher = null;
            DorrilixRuntimeTimeOfDaySwitcher timeSwitcher = null;
            if (weather != null)
            {
                // The weather switcher lives on the weather manager's object, while the time
                // switcher sits on the runtime manager.
                weatherSwitcher = weather.gameObject.AddComponent<DorrilixRuntimeWeatherSwitcher>();
                timeSwitcher = runtimeGo.AddComponent<DorrilixRuntimeTimeOfDaySwitcher>();
                // The sun may be null when the weather has no time-of-day controller.
                timeSwitcher.sun = weather.timeOfDayController != null ? weather.timeOfDayController.sun : null;
                timeSwitcher.trackRoot = ctx.Root;
                timeSwitcher.weatherManager = weather;
            }

            // Runtime API hub.
            var api = runtimeGo.AddComponent<DorrilixTrackRuntimeAPI>();
            api.trackInfo = info;
            api.checkpointManager = checkpoints;
            api.weatherManager = weather;
            api.weatherSwitcher = weatherSwitcher;
            api.timeSwitcher = timeSwitcher;
            api.carSpawn = carSpawn;
            runtime.trackInfo = info;

            var app = runtimeGo.AddComponent<DorrilixSkyRuntimeBuilder>();
            app.trackInfo = info;
            app.weatherManager = weather;

            // ---------------- Runtime control panel ----------------
            var controlPanel = runtimeGo.AddComponent<DorrilixRuntimeControlPanel>();
            controlPanel.weatherSwitcher = weatherSwitcher;
            controlPanel.timeSwitcher = timeSwitcher;

            // ---------------- Mini-map ----------------
            var miniMap = runtimeGo.AddComponent<DorrilixMiniMap>();
            miniMap.trackInfo = info;
            miniMap.racingLine = ctx.Root.GetComponentInChildren<DorrilixAIRacingLine>(true);
            miniMap.car = carCtrl != null ? carCtrl.transform : null;

            // ---------------- Runtime detail streaming (always placed, also without a car) ----------------
            var streamer = runtimeGo.AddComponent<DorrilixDetailStreamer>();
            streamer.trackRoot = ctx.Root;
            streamer.focus = carCtrl != null ? carCtrl.transform : null;
            streamer.gameplayRadius = GameplayStreamRadius(ctx.Settings.optimizationTarget);
            // Only wired when a start camera exists, since the director may not have been created.
            if (camDirector != null) camDirector.streamer = streamer;

            // ---------------- Adaptive quality gate ----------------
            // The tier is fixed by the optimization target
            // (mobile=Low, balanced=Medium, pc=High).
            var quality = runtimeGo.AddComponent<DorrilixAdaptiveQuality>();
            quality.streamer = streamer;
            quality.tier = TierFor(ctx.Settings.optimizationTarget);
            debugPanel.adaptiveQuality = quality;
        }

        private static DorrilixDeviceTier TierFor(DorrilixOptimizationTarget target)
        {
            switch (target)
            {
                case DorrilixOptimizationTarget.Mobile: return DorrilixDeviceTier.Low;
                case DorrilixOptimizationTarget.PC: return DorrilixDeviceTier.High;
                // Any target other than Mobile or PC falls back to Medium, matching the 450 stream
                // radius default.
                default: return DorrilixDeviceTier.Medium;
            }
        }

        private static float GameplayStreamRadius(DorrilixOptimizationTarget target)
        {
            switch (target)
            {
                case DorrilixOptimizationTarget.Mobile: return 260f;
                case DorrilixOptimizationTarget.PC: return 750f;
                default: return 450f;
            }
        }

        /// <summary>Centroid of the path + the farthest point's horizontal distance —
        /// the overview camera's framing data (where the track actually is).</summary>
        private static Vector3 ComputeCentroid(IList<DorrilixTrackPathPoint> path, out float radius)
        {
            var sum = Vector3.zero;
            foreach (var p in path) sum += p.position;
            // An empty path gives a centre at the origin and radius 0.
            var centre = path.Count > 0 ? sum / path.Count : Vector3.zero;
            radius = 0f;
            foreach (var p in path)
            {
                // Y is flattened so height differences never enlarge the framing radius.
                var d = Vector3.Distance(new Vector3(p.position.x, 0f, p.position.z),
                                         new Vector3(centre.x, 0f, centre.z));
                if (d > radius) radius = d;
            }
            return centre;
        }
    }
}
