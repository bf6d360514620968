/*
 * Exercises the generated race track end to end with xUnit facts. Each test builds a path or a
 * whole track, then advances simulated frames or sends keys and taps through Host, and asserts on
 * the scene hierarchy, events, render settings or component state. Most tests start from
 * Track.Generate and inspect r.root, r.checkpointManager or r.weatherManager. Some change global
 * state such as QualitySettings or a static session instance, and those restore it in finally
 * blocks. Frame counts are derived from transition durations so that each fade has finished before
 * the assertions run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dorrilix.TrackStudio.Runtime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace TrackStudio.Tests
{
    /// <summary>One test per feature of the track library.</summary>
    public class JobTests
    {
        /// <summary>
        /// Generates with the car option on and records every progress value passed to the
        /// callback.
        /// </summary>
        [Fact]
        public void Generate_builds_every_stage_from_a_sample_preset()
        {
            var progress = new List<float>();
            var s = Track.Settings(car: true);
            Host.Reset();
            var r = DorrilixFormulaTrackGenerator.Generate(s, null, (_, p) => progress.Add(p));

            // Progress must end at exactly 1 and rise strictly. The Zip pairs each value with its
            // successor and requires b > a for every pair, so a repeated value fails as well.
            Assert.Equal(1f, progress.Last());
            Assert.True(progress.Zip(progress.Skip(1), (a, b) => b > a).All(x => x));
            // The measured length must land between 700 and 900, which brackets the 800 that the
            // metadata test shows Track.Settings produces.
            Assert.InRange(r.measuredLength, 700f, 900f);
            Assert.Equal(r.checkpointManager.totalCheckpoints, r.info.checkpointCount);
            // Each named group must exist and hold children. For a missing group the
            // null-conditional yields null, and null > 0 is false, so the assertion fails with the
            // group name as its message.
            foreach (var group in new[] { "01_Road", "02_Kerbs", "03_Barriers", "10_PitLane", "11_PitBuildings", "12_FormulaProps", "14_Weather", "17_Checkpoints", "19_TestScene" })
                Assert.True(r.root.transform.Find(group)?.childCount > 0, group);
            // The garage block must carry a BoxCollider, while its fascia face must have no
            // collider of any kind.
            var garage = r.root.transform.Find("11_PitBuildings/PitBuilding/PitGarage_01");
            Assert.NotNull(garage.Find("Block").GetComponent<BoxCollider>());
            Assert.Null(garage.Find("PitFascia_Face").GetComponent<Collider>());
            Assert.Equal(DorrilixSponsorGroup.PitLane, garage.GetComponentInChildren<DorrilixSponsorSurface>().group);
            Assert.NotNull(r.root.GetComponentInChildren<DorrilixKeyboardCarController>());
            // For each runoff mesh, more than half of the normals must point up. For example, 40
            // normals gives 40 / 2 = 20, so at least 21 must have y > 0. The mesh name is the
            // failure message.
            Assert.All(r.root.transform.Find("05_Runoff").GetComponentsInChildren<MeshFilter>(), f => Assert.True(f.sharedMesh.normals.Count(n => n.y > 0f) > f.sharedMesh.normals.Length / 2, f.name));
        }

        [Fact]
        public void Path_is_a_closed_loop_starting_on_the_start_finish_straight()
        {
            var s = Track.Settings();
            // The fixed seed 7 makes the built path the same on every run.
            var path = DorrilixTrackPathBuilder.Build(s, new System.Random(7));
            var sectors = DorrilixAdvancedTrackRules.Apply(path, s);

            Assert.Equal(DorrilixSegmentType.StartFinishStraight, path[0].segmentType);
            // The last point must lie 1 to 6 units from the first: near enough to close the loop,
            // but not coincident with the start.
            Assert.InRange(Vector3.Distance(path[^1].position, path[0].position), 1f, 6f);
            // Distinct keeps the order of first appearance, so sectors must first appear as 0,
            // then 1, then 2 along the path.
            Assert.Equal(new[] { 0, 1, 2 }, path.Select(p => p.sector).Distinct());
            Assert.Equal(3, sectors.Count);
            Assert.Contains(path, p => p.isDrsZone);
        }

        [Fact]
        public void Triggers_count_checkpoints_sectors_laps_and_wrong_way()
        {
            var r = Track.Generate();
            var m = r.checkpointManager;
            var line = Track.Line(r);
            var probe = Track.Probe();
            var checkpoints = new List<int>();
            var sectors = new List<int>();
            var laps = new List<int>();
            var wrongWay = new List<bool>();
            // Only passes by the probe are recorded; checkpoint events from any other object are
            // ignored.
            m.OnCheckpointPassedEvent += (i, c) => { if (c.gameObject == probe) checkpoints.Add(i); };
            m.OnSectorCompleted += sectors.Add;
            m.OnLapCompleted += laps.Add;
            m.OnWrongWayChanged += wrongWay.Add;

            // Drives from point 0 for twice the line's point count, which makes two full laps.
            Track.Drive(probe, line, 0, line.Count * 2);
            // Each lap must report every checkpoint in order, from 0 to totalCheckpoints − 1.
            // Sectors are numbered from 1 within each lap, and laps are counted from 1.
            Assert.Equal(Enumerable.Range(0, m.totalCheckpoints).Concat(Enumerable.Range(0, m.totalCheckpoints)), checkpoints);
            Assert.Equal(new[] { 1, 2, 3, 1, 2, 3 }, sectors);
            Assert.Equal(new[] { 1, 2 }, laps);
            Assert.InRange(m.lastLapTime, 1f, 4f);
            Assert.Empty(wrongWay);

            // Starts at the midpoint and drives a quarter of the line backwards; with 200 points,
            // that is from 100 for −50 steps. The wrong-way event must then fire exactly once,
            // with true.
            Track.Drive(probe, line, line.Count / 2, -line.Count / 4);
            Assert.Equal(new[] { true }, wrongWay);
        }

        [Fact]
        public void Test_car_drives_by_keyboard_and_in_demo_mode()
        {
            var r = Track.Generate(Track.Settings(car: true));
            var car = r.root.GetComponentInChildren<DorrilixKeyboardCarController>();
            Host.Frames(30); // the car first drops from its spawn height onto the road
            Vector3 start = car.transform.position;
            // Holding W for 40 frames must pass 40 km/h. Movement is measured along the car's
            // forward axis, so sideways travel does not count toward the 5 units.
            Host.SetKey("W", true);
            Host.Frames(40);
            Host.SetKey("W", false);
            Assert.True(car.SpeedKmh > 40f);
            Assert.True(Vector3.Dot(car.transform.position - start, car.transform.forward) > 5f);

            // A one-frame press of T enables demo mode. The car must then keep moving with no key
            // held.
            Host.SetKey("T", true);
            Host.Frame();
            Host.SetKey("T", false);
            Assert.True(car.demoDrive);
            start = car.transform.position;
            Host.Frames(40);
            Assert.True(car.SpeedKmh > 40f);
            Assert.True(Vector3.Distance(car.transform.position, start) > 5f);
        }

        /// <summary>Any car: records what the adapter hands on.</summary>
        private class RecordingCar : MonoBehaviour, IDorrilixTrackCar
        {
            /// <summary>
            /// Each callback appends a short tag, such as cp0 for checkpoint 0 or lap1 for lap 1,
            /// so the test can check order and content as plain strings.
            /// </summary>
            public readonly List<string> calls = new List<string>();
            public void SetSpawnPosition(Vector3 position, Quaternion rotation) => calls.Add("spawn");
            public void OnCheckpointPassed(int index) => calls.Add("cp" + index);
            public void OnLapCompleted(int lap) => calls.Add("lap" + lap);
            public void OnSurfaceChanged(DorrilixSurfaceType surface) => calls.Add(surface.ToString());
            public void OnWrongWayDetected(bool wrongWay) => calls.Add("wrong" + wrongWay);
        }

        [Fact]
        public void Generic_adapter_connects_any_car_to_the_track()
        {
            var r = Track.Generate();
            var car = Track.Probe("AnyCar");
            var rec = car.AddComponent<RecordingCar>();
            car.AddComponent<DorrilixGenericCarAdapter>();
            var spawn = r.root.GetComponentInChildren<DorrilixCarSpawnPoint>().transform.position;

            // Adding the adapter alone must already have spawned the car. The first call is spawn,
            // and the car sits 0.5 above the spawn point.
            Assert.Equal("spawn", rec.calls[0]);
            Assert.Equal(spawn + Vector3.up * 0.5f, car.transform.position);
            // Thirty steps from point 0 must be enough to pass checkpoint 0 and complete lap 1.
            Track.Drive(car, Track.Line(r), 0, 30);
            Assert.Contains("cp0", rec.calls);
            Assert.Contains("lap1", rec.calls);
        }

        [Fact]
        public void Runtime_API_answers_queries_about_the_track()
        {
            var r = Track.Generate();
            var api = r.root.GetComponentInChildren<DorrilixTrackRuntimeAPI>();
            var line = Track.Line(r);

            Assert.Equal("MobileNightRain", api.GetTrackName());
            Assert.Equal(r.checkpointManager.totalCheckpoints, api.GetCheckpointCount());
            // Checkpoint names are zero-padded to three digits. An index equal to the count
            // returns null, and a negative respawn index gives the same point as index 0.
            Assert.Equal("Checkpoint_002", api.GetCheckpoint(2).name);
            Assert.Null(api.GetCheckpoint(api.GetCheckpointCount()));
            Assert.Equal(api.GetRespawnPoint(0), api.GetRespawnPoint(-5));
            Assert.True(api.GetStartPose(out var pos, out _));
            Assert.Equal(r.root.GetComponentInChildren<DorrilixCarSpawnPoint>().transform.position, pos);
            // Line point 10 is expected on the road, which the night-rain settings report as wet
            // asphalt.
            Assert.Equal(DorrilixSurfaceType.WetAsphalt, api.GetSurfaceAtPosition(line[10]));
            Assert.Equal(DorrilixWeatherType.NightRain, api.GetCurrentWeather());
        }

        [Fact]
        public void Weather_switcher_fades_fog_and_rain_to_the_new_weather()
        {
            var r = Track.Generate();
            Host.Frame();
            var switcher = r.root.GetComponentInChildren<DorrilixRuntimeWeatherSwitcher>();
            switcher.SetWeather(DorrilixWeatherType.Fog);
            // Frames run equal transitionDuration divided by 0.02, plus two; a 2-second transition
            // runs 102 frames.
            Host.Frames((int)(switcher.transitionDuration / 0.02f) + 2);

            Assert.Equal(DorrilixWeatherType.Fog, r.weatherManager.weather);
            Assert.Equal((true, FogMode.Linear, -15f, 400f), (RenderSettings.fog, RenderSettings.fogMode, RenderSettings.fogStartDistance, RenderSettings.fogEndDistance));
            // The rain intensity must have faded to zero, compared to three decimal places.
            Assert.Equal(0f, r.weatherManager.rainRig.Intensity, 3);
        }

        [Fact]
        public void Time_of_day_switcher_moves_sun_and_ambient_and_switches_floodlights()
        {
            var r = Track.Generate();
            Host.Frame();
            var switcher = r.root.GetComponentInChildren<DorrilixRuntimeTimeOfDaySwitcher>();
            var noon = DorrilixTimeOfDayController.GetPreset(DorrilixTimeOfDay.Noon);
            // Heavy rain is set before switching to noon. The test then expects half the preset's
            // sun intensity and 0.55 of its fog colour, while ambient light matches the preset
            // unscaled.
            r.root.GetComponentInChildren<DorrilixRuntimeWeatherSwitcher>().SetWeather(DorrilixWeatherType.HeavyRain);
            switcher.SetTimeOfDay(DorrilixTimeOfDay.Noon);
            Host.Frames((int)(switcher.transitionDuration / 0.02f) + 2);

            Assert.Equal(DorrilixTimeOfDay.Noon, r.weatherManager.timeOfDay);
            Assert.Equal(noon.sunIntensity * 0.5f, switcher.sun.intensity, 3);
            Assert.Equal(noon.fogColor * 0.55f, RenderSettings.fogColor);
            Assert.Equal(noon.ambient, RenderSettings.ambientLight);
            // Passing true includes inactive children, so every light under a floodlight prop,
            // hidden or not, must end up disabled at noon.
            var floodlights = r.root.GetComponentsInChildren<DorrilixGeneratedProp>(true)
                .Where(p => p.category == DorrilixReplacementCategory.FloodlightPrefab).SelectMany(p => p.GetComponentsInChildren<Light>(true)).ToList();
            Assert.NotEmpty(floodlights);
            Assert.All(floodlights, l => Assert.False(l.enabled));
        }

        [Fact]
        public void Control_panel_buttons_switch_weather_and_time_and_M_toggles_the_minimap()
        {
            var r = Track.Generate();
            Host.Frame();
            // The show command returns the panel text, which must name the track.
            Assert.Contains("Track: MobileNightRain", Host.Execute("show"));
            Host.Execute("tap Heavy Rain");
            Host.Execute("tap Morning");
            // 130 frames give both the weather and the time transitions room to finish.
            Host.Frames(130);
            Assert.Equal(DorrilixWeatherType.HeavyRain, r.weatherManager.weather);
            Assert.Equal(DorrilixTimeOfDay.Morning, r.weatherManager.timeOfDay);

            var map = r.root.GetComponentInChildren<DorrilixMiniMap>();
            // Records the map's current state so that M is checked as a toggle, whatever the
            // starting value.
            bool shown = map.show;
            Host.Execute("key M down");
            Host.Frame();
            Assert.NotEqual(shown, map.show);
        }

        [Fact]
        public void Cameras_follow_the_car_rise_to_the_top_view_and_fly_through()
        {
            Host.Reset();
            var car = new GameObject("Car");
            var cam = DorrilixCameraSetup.CreateStartCamera(null, Vector3.zero, Quaternion.identity);
            Assert.Same(cam, Camera.main);
            var follow = cam.gameObject.AddComponent<DorrilixFollowCamera>();
            follow.target = car.transform;
            var director = cam.gameObject.AddComponent<DorrilixTrackCameraDirector>();
            // With the intro off and the radius fixed at 100, the follow position and the top-view
            // height become predictable.
            director.playIntro = false;
            director.trackRadius = 100f;
            car.transform.position = new Vector3(50f, 0f, 50f);
            Host.Frames(100);
            // After 100 frames the camera must sit within 0.5 of the follow offset, transformed
            // into world space by the car.
            Assert.True(Vector3.Distance(cam.transform.position, car.transform.TransformPoint(follow.offset)) < 0.5f);

            director.ShowTopView(true);
            Host.Frames((int)(director.toggleDuration / 0.02f) + 2);
            Assert.True(director.IsTopView);
            // The top-view height is expected at 0.9 × radius + 60, here 150, compared with zero
            // decimal places.
            Assert.Equal(100f * 0.9f + 60f, cam.transform.position.y, 0);

            var fly = new GameObject("Fly").AddComponent<DorrilixFlythroughCamera>();
            fly.waypoints = new List<Vector3> { Vector3.zero, new Vector3(100f, 0f, 0f) };
            fly.duration = 1f;
            fly.loop = false;
            // A one-second, non-looping flight is given 60 frames and must end exactly on the last
            // waypoint.
            Host.Frames(60);
            Assert.Equal(new Vector3(100f, 0f, 0f), fly.transform.position);
        }

        /// <summary>The game's session, found by the sky builder by name.</summary>
        private class GameSessionManager
        {
            /// <summary>
            /// The test sets this static instance and clears it in finally, so no other test sees a
            /// session.
            /// </summary>
            public static GameSessionManager Instance { get; set; }
            public string selectedWeather;
            public string selectedTimeOfDay;
        }

        [Fact]
        public void Sky_is_rebuilt_from_the_game_session_choice()
        {
            var r = Track.Generate();
            // The weather string has surrounding spaces and reads Foggy, yet the test expects it
            // to become Fog.
            GameSessionManager.Instance = new GameSessionManager { selectedWeather = " Foggy ", selectedTimeOfDay = "Morning" };
            try { Host.Frames(2); }
            finally { GameSessionManager.Instance = null; }

            Assert.Equal(DorrilixWeatherType.Fog, r.weatherManager.weather);
            Assert.Equal(DorrilixTimeOfDay.Morning, r.weatherManager.timeOfDay);
            // After the rebuild, exactly one child named DorrilixSky may exist under the lighting
            // group.
            Assert.Single(r.root.transform.Find("15_Lighting").Cast<Transform>(), t => t.name == "DorrilixSky");
        }

        [Fact]
        public void Race_bootstrap_installs_the_race_policies_once()
        {
            var r = Track.Generate();
            // Applying twice must still leave a single streamer in the scene, with the draw policy
            // on that same object.
            DorrilixRaceTrackBootstrap.ApplyToActiveScene();
            DorrilixRaceTrackBootstrap.ApplyToActiveScene();

            var host = UnityEngine.Object.FindObjectsByType<DorrilixRaceLightStreamer>(FindObjectsSortMode.None);
            Assert.Single(host);
            Assert.NotNull(host[0].GetComponent<DorrilixRaceDrawPolicy>());
        }

        [Fact]
        public void Quality_band_configures_streaming_and_optimisation()
        {
            var r = Track.Generate();
            var streamer = r.root.GetComponentInChildren<DorrilixDetailStreamer>();
            int level = QualitySettings.GetQualityLevel();
            QualitySettings.SetQualityLevel(Array.IndexOf(QualitySettings.names, "Mobile_Low"));
            try
            {
                var quality = r.root.GetComponentInChildren<DorrilixAdaptiveQuality>();
                // With autoDetect off, the test expects Apply on the Mobile_Low level to give the
                // Low tier and a gameplay radius of 180.
                quality.autoDetect = false;
                quality.Apply();
                Assert.Equal(DorrilixDeviceTier.Low, quality.AppliedTier);
                Assert.Equal(180f, streamer.gameplayRadius);
                Assert.True(streamer.ManagedCount > 0);
            }
            finally { QualitySettings.SetQualityLevel(level); }
            Assert.Equal(40f, QualitySettings.shadowDistance);
            Assert.NotEmpty(r.root.transform.Find("12_FormulaProps").GetComponentsInChildren<LODGroup>());
        }

        [Fact]
        public void Rain_and_night_mood_presets_build_their_groups_once()
        {
            var r = Track.Generate();
            var mobile = DorrilixOptimizationProfile.CreateDefault(DorrilixOptimizationTarget.Mobile);
            // Applies rain mood twice and keeps only the second summary. The group must still
            // exist once, with exactly ten puddles.
            DorrilixRainMoodPreset.Apply(r.root.transform, mobile);
            string rain = DorrilixRainMoodPreset.Apply(r.root.transform, mobile);
            string night = DorrilixNightLightingPreset.Apply(r.root.transform, mobile);

            Assert.Contains("10 puddles", rain);
            Assert.Equal(FogMode.Linear, RenderSettings.fogMode);
            Assert.Single(r.root.transform.Cast<Transform>(), t => t.name == DorrilixRainMoodPreset.GroupName);
            Assert.Equal(10, r.root.transform.Find(DorrilixRainMoodPreset.GroupName).Cast<Transform>().Count(t => t.name.StartsWith("Puddle_")));
            // The night summary must quote the mobile profile's real-time light budget.
            Assert.Contains($"budget {mobile.maxRealtimeLights}", night);
            Assert.True(r.root.GetComponentInChildren<DorrilixWetRoadController>().wet);
        }

        [Fact]
        public void Start_lights_hold_the_car_until_green()
        {
            var r = Track.Generate();
            var lights = r.root.GetComponentInChildren<DorrilixStartLightController>();
            lights.car = new GameObject("Car").AddComponent<DorrilixKeyboardCarController>();
            lights.holdCarUntilGreen = true;
            lights.redStepSeconds = 0.2f;
            // Setting equal minimum and maximum holds fixes the wait before green at 0.5.
            lights.minHoldSeconds = lights.maxHoldSeconds = 0.5f;
            Host.Frames(5);
            // After five frames the car must be held and every bulb still off.
            Assert.False(lights.car.controlEnabled);
            Assert.All(lights.bulbs, b => Assert.Same(lights.offMaterial, b.sharedMaterial));
            // Ten frames per bulb give each red step time to light.
            Host.Frames(10 * lights.bulbs.Length);
            Assert.All(lights.bulbs, b => Assert.Same(lights.redMaterial, b.sharedMaterial));
            // RunUntil must see control return within 100 frames; every bulb must then be green.
            Assert.True(Host.RunUntil(() => lights.car.controlEnabled, 100));
            Assert.All(lights.bulbs, b => Assert.Same(lights.greenMaterial, b.sharedMaterial));
        }

        [Fact]
        public void Sponsor_rotator_paints_and_rotates_group_textures()
        {
            var r = Track.Generate();
            var set = ScriptableObject.CreateInstance<DorrilixSponsorGroupSet>();
            // Adds two boards per group: numbers 1 and 2 for the pit lane and 11 and 12 for
            // trackside, each of size 16.
            foreach (var n in new[] { 1, 2 })
            {
                set.AddImage(DorrilixSponsorGroup.PitLane, DorrilixNumberTextureFactory.CreateNumberBoard(n, 16));
                set.AddImage(DorrilixSponsorGroup.Trackside, DorrilixNumberTextureFactory.CreateNumberBoard(n + 10, 16));
            }
            var rotator = r.root.AddComponent<DorrilixSponsorRotator>();
            // With randomizeStart off, rotation starts from the first image. The 0.1 s period and
            // the cap of 1000 let every panel change on each tick.
            rotator.randomizeStart = false;
            rotator.groupSet = set;
            rotator.rotateEverySeconds = 0.1f;
            rotator.maxPanelsPerTick = 1000;
            rotator.Rebuild();

            var pit = r.root.transform.Find("11_PitBuildings").GetComponentInChildren<DorrilixSponsorSurface>().GetComponent<Renderer>();
            // The material name carries the board number, which must move from 1 to 2 within six
            // frames.
            Assert.Equal("Dorrilix_Sponsor_Dorrilix_Number_1", pit.sharedMaterial.name);
            Host.Frames(6);
            Assert.Equal("Dorrilix_Sponsor_Dorrilix_Number_2", pit.sharedMaterial.name);
            // With two pit-lane images, the share for index 1 must be 0.5.
            Assert.Equal(0.5f, set.ShareFraction(DorrilixSponsorGroup.PitLane, 1));
        }

        [Fact]
        public void Procedural_textures_and_materials_follow_the_target()
        {
            DorrilixProceduralTextureFactory.SetQuality(DorrilixOptimizationTarget.Mobile);
            var mobile = DorrilixProceduralTextureFactory.Asphalt();
            DorrilixProceduralTextureFactory.SetQuality(DorrilixOptimizationTarget.PC);
            var pc = DorrilixProceduralTextureFactory.Asphalt();
            // The mobile target gives a 128-wide asphalt texture and PC gives 256. A repeated PC
            // call must return the same instance.
            Assert.Equal(128, mobile.width);
            Assert.Equal(256, pc.width);
            Assert.Same(pc, DorrilixProceduralTextureFactory.Asphalt());
            // The clouds texture must contain at least one fully transparent pixel.
            Assert.Contains(DorrilixProceduralTextureFactory.Clouds().GetPixels(), c => c.a == 0f);

            var lib = DorrilixMaterialLibrary.Build(Track.Settings());
            // Night rain picks the wet road material, and sunny weather picks the main asphalt.
            Assert.Same(lib.WetRoad, DorrilixRoadMaterialBuilder.GetBaseRoadMaterial(lib, DorrilixWeatherType.NightRain));
            Assert.Same(lib.MainAsphalt, DorrilixRoadMaterialBuilder.GetBaseRoadMaterial(lib, DorrilixWeatherType.Sunny));

            // "100" in 4-pixel cells: the board's border, the face below the digits, the stem of the 1.
            var board = DorrilixNumberTextureFactory.CreateNumberBoard(100, 64);
            Assert.Equal(Color.black, board.GetPixel(0, 0));
            Assert.Equal(Color.white, board.GetPixel(32, 20));
            Assert.Equal(Color.black, board.GetPixel(15, 32));
        }

        [Fact]
        public void Metadata_and_manifest_record_the_settings()
        {
            var s = Track.Settings();
            // With bridges off, both the metadata and the manifest must report a bridge count of
            // 0.
            s.enableBridges = false;
            var meta = ScriptableObject.CreateInstance<DorrilixTrackMetadata>();
            meta.ApplyFrom(s);
            // The summary supplies the checkpoint count of 12 that the manifest must carry.
            var manifest = DorrilixTrackManifest.FromSettings(s, new DorrilixGenerationResultSummary { checkpointCount = 12 });

            Assert.Equal(("MobileNightRain", 800f, 0, DorrilixWeatherType.NightRain), (meta.trackName, meta.trackLength, meta.bridgeCount, meta.weather));
            // The manifest stores environment, weather and optimisation target as strings, not
            // enums.
            Assert.Equal(("City", "NightRain", "Mobile", 12, 0), (manifest.environment, manifest.weather, manifest.optimizationTarget, manifest.checkpointCount, manifest.bridgeCount));
        }
    }
}
