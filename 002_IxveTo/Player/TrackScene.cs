using System.Collections.Generic;
using System.Linq;
using Dorrilix.TrackStudio.Runtime;
using IxveTo;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveToPlayer
{
    /// <summary>
    /// A track scene: the track library generates the circuit from a sample preset, and the game's race objects
    /// sit on it. Checkpoint 0 of the game is the generated lap line (the start/finish line), followed by the
    /// generated checkpoints in driving order from there; the grid boxes are the spawn points; the generated
    /// racing line gives the bots' paths (Path_1..3). Laps are counted by Checkpoint_Trigger at checkpoint 0, and
    /// Car_Position starts every car on lap 1; a Lap_Trigger on the same line would count each lap twice, so the
    /// lap line holds none.
    /// </summary>
    internal static class TrackScene
    {
        /// <summary>The track scenes the code loads: its default track, the seed's track scenes (asset bundle scene
        /// names), the track names it loads with their spaces stripped, and the preset each is generated from.</summary>
        internal static readonly (string scene, System.Func<DorrilixFormulaTrackSettings> preset)[] Tracks =
        {
            (DefaultAssetManager.DEFAULT_TRACK_ID, DorrilixSamplePresets.PCSunnyDesert),      // "spacircuit": Spa Circuit, long and fast
            ("lakesidering", DorrilixSamplePresets.BalancedCityNight),                        // Lakeside Ring, 4.2 km
            ("LakesideRing", DorrilixSamplePresets.BalancedCityNight),                        // its track_name with the spaces stripped
        };

        public static void Build(string scene, DorrilixFormulaTrackSettings settings)
        {
            settings.trackName = scene;
            settings.generateDrivableTestCar = false;   // the race spawns the cars
            settings.generateTestCamera = false;        // and has its own cameras
            if (GamePlayer.Options.TrackLength > 0f)
            {
                // As many corners per kilometre as the preset: its corners squeezed into a shorter lap would turn
                // into hairpins tighter than the road is wide, with the roadside fences and stands on the road.
                float share = Mathf.Min(1f, GamePlayer.Options.TrackLength / settings.trackLengthMeters);
                settings.normalTurns = Mathf.RoundToInt(settings.normalTurns * share);
                settings.heavyTurns = Mathf.RoundToInt(settings.heavyTurns * share);
                settings.chicanes = Mathf.RoundToInt(settings.chicanes * share);
                settings.trackLengthMeters = GamePlayer.Options.TrackLength;
            }
            DorrilixGenerationResult track = DorrilixFormulaTrackGenerator.Generate(settings);
            Debug.Log($"[Player] Track '{scene}' generated: {track.info.checkpointCount} checkpoints, {track.measuredLength:0} m");

            var camera = Kit.Go("Main Camera", null, false, typeof(Camera), typeof(AudioListener), typeof(SpectatorCameraFollow));
            camera.tag = "MainCamera";
            Kit.Go("EventSystem", null, false, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));

            Checkpoints(track, out List<Transform> spawns, out Transform lapLine);
            BotPaths(track);

            // The race and its HUD.
            var hud = Kit.Add<Canvas>("RaceCanvas", null, true).transform;
            var race = Kit.Go("RaceManager", hud, true, typeof(PhotonView), typeof(Race_Manager)).GetComponent<Race_Manager>();
            race.trackName = scene;
            race.spawnPositions = spawns.ToArray();
            race.victoryParkingSpots = spawns.Take(4).ToArray();
            race.playerColors = new[] { Color.red, Color.blue, Color.green, Color.yellow, Color.magenta, Color.cyan, Color.white, Color.gray };
            race.racerPrefabs = new GameObject[0];
            race.startUI = Kit.Go("StartUI", hud, true, typeof(Start_Finish_UI));
            race.winnerUI = Kit.Go("WinnerUI", hud, true, typeof(Start_Finish_UI));
            race.startCounter = Kit.Go("StartCounter", hud, true, typeof(Start_Counter));
            race.sponsorsLogoPreTransitionScreenBG = Kit.Go("SponsorsLogo", hud, true, typeof(SponsorsLogoScreenUIScript));
            race.tournamentWeatherBG = Kit.Go("TournamentWeatherCast", hud, true, typeof(TournamentAndWeatherCastUI));
            race.trackingSpectatorCameras = Kit.Go("SpectatorCameras", null, false, typeof(TrackingCameraSwitch));
            TrackCameras(track, race.trackingSpectatorCameras.GetComponent<TrackingCameraSwitch>());
            foreach (var ui in new[] { race.startUI, race.winnerUI })
            {
                var sfu = ui.GetComponent<Start_Finish_UI>();
                sfu.rowPrefab = Prefabs.Row("Start_Finish_UI.rowPrefab", typeof(WinnerboardRowUI));
                sfu.trainingrowPrefab = Prefabs.Row("Start_Finish_UI.trainingrowPrefab", typeof(WinnerboardRowUI));
                sfu.awards = Kit.Children(ui.transform, "Award", 3).ToArray();
            }
            Kit.Go("StartingGrid", hud, true, typeof(StartingGridController));
            var gridRow = Prefabs.Row("StartingGridController.centerRow", typeof(CenterGridRow));
            Kit.Go("StartingPlayerDetail", hud, true, typeof(StartingPlayerDetailScript));
            Kit.Go("BigMapWeather", hud, true, typeof(BigMapWeatherImage));
            Kit.Go("Leaderboard", hud, true, typeof(LeaderboardManager)).GetComponent<LeaderboardManager>().itemPrefab =
                Prefabs.Row("LeaderboardManager.itemPrefab", new[] { typeof(LeaderboardItem) }, new[] { typeof(Image) });
            Kit.Go("GameSettingsMenu", hud, true, typeof(GameSettingsMenu));
            Kit.Go("PauseMenu", hud, true, typeof(Pause_Menu));
            Kit.Go("Fade", hud, true, typeof(FadeMode));
            // The spectator's chase camera holds its camera switch; off until SpectatorManager turns it on for a spectator.
            var spectator = Kit.Go("Spectator", hud, true, typeof(SpectatorManager)).GetComponent<SpectatorManager>();
            spectator.spectatorCameraObject = Kit.Go("SpectatorCamera", null, false, typeof(Camera), typeof(SpectatorCameraFollow), typeof(SpectatorCameraSwitch));
            spectator.spectatorCameraObject.SetActive(false);
            spectator.specFollowScript = spectator.spectatorCameraObject.GetComponent<SpectatorCameraFollow>();
            spectator.mainCam = camera;

            // Race-time objects the race and the cars look up.
            // The race reads the input from its own children; on the Windows build the keyboard drives.
            Kit.Go("InputSystem", race.transform, false, typeof(InputSystem)).GetComponent<InputSystem>().controlType = InputType.Keyboard;
            var cutscene = Kit.Go("StartCutscene", null, false, typeof(Camera), typeof(Start_Cutscene)).GetComponent<Start_Cutscene>();
            cutscene.cameraPoints = CameraPoints(lapLine, cutscene.transform);
            Kit.Go("TrackCameras", null, false, typeof(TrackCamera_Manager));
            Kit.Go("MinimapCamera", null, false, typeof(Camera), typeof(Minimap_Camera));
            Kit.Go("WrongWay", null, false, typeof(WrongWay_Manager));
            Kit.Go("Skidmarks_Manager", null, false, typeof(MeshFilter), typeof(MeshRenderer), typeof(Skidmarks_Manager));
            Kit.Go("OffRoadTireMarks_Manager", null, false, typeof(OffRoadTireMarks_Manager));

            if (GamePlayer.Options.AiDriver) Kit.Go("AiDriver", null, false, typeof(AiDriver));
            Apis.Add(Apis.Race);
            var overlay = Overlay.Add();

            AfterFill.Then(() => { Overlay.AfterFill(overlay); RaceAfterFill(race, gridRow); });
        }

        /// <summary>
        /// The game's checkpoints: the lap line becomes checkpoint 0 and each generated checkpoint the next, in
        /// driving order from the line; all under one Checkpoint_Manager. The grid boxes become spawn points.
        /// </summary>
        static void Checkpoints(DorrilixGenerationResult track, out List<Transform> spawns, out Transform lapLine)
        {
            Transform group = track.checkpointManager.transform.parent;           // 17_Checkpoints
            Transform generated = group.Find("Checkpoints");
            lapLine = group.Find("LapTrigger");
            var manager = generated.gameObject.AddComponent<Checkpoint_Manager>();

            // Driving order: the path runs from its first point, the line sits part way along it.
            var line = track.root.GetComponentInChildren<DorrilixAIRacingLine>(true).points;
            int lineIndex = Nearest(line, lapLine.position);
            var ordered = Enumerable.Range(0, generated.childCount).Select(i => generated.GetChild(i))
                .OrderBy(cp => (Nearest(line, cp.position) - lineIndex + line.Count) % line.Count).ToList();

            lapLine.SetParent(generated, true);
            lapLine.SetSiblingIndex(0);
            ordered.Insert(0, lapLine);
            for (int i = 0; i < ordered.Count; i++)
            {
                var trigger = ordered[i].gameObject.AddComponent<Checkpoint_Trigger>();
                trigger.currentCheckpoint = i;
                trigger.currentSpawnpoint = i;
            }
            manager.checkpoints = ordered;

            spawns = track.root.GetComponentsInChildren<Transform>(true).Where(t => t.name.StartsWith("GridBox_")).OrderBy(t => t.name).ToList();
            if (spawns.Count == 0) spawns.Add(lapLine);
        }

        static int Nearest(List<Vector3> points, Vector3 p)
        {
            int best = 0;
            float bestD = float.MaxValue;
            for (int i = 0; i < points.Count; i++)
            {
                float d = (points[i] - p).sqrMagnitude;
                if (d < bestD) { bestD = d; best = i; }
            }
            return best;
        }

        /// <summary>Path_1..3: the bots' routes, waypoints along the racing line (the middle, and a metre either side).</summary>
        static void BotPaths(DorrilixGenerationResult track)
        {
            var line = track.root.GetComponentInChildren<DorrilixAIRacingLine>(true).points;
            float[] offsets = { 0f, -1.5f, 1.5f };
            for (int p = 0; p < offsets.Length; p++)
            {
                var path = Kit.Go("Path_" + (p + 1), null, false, typeof(Waypoint_System));
                var waypoints = new List<Transform>();
                for (int i = 0; i < line.Count; i += 4)
                {
                    Vector3 forward = (line[(i + 1) % line.Count] - line[i]).normalized;
                    Vector3 right = Vector3.Cross(Vector3.up, forward);
                    var wp = Kit.Go("WP_" + waypoints.Count, path.transform);
                    wp.transform.position = line[i] + right * offsets[p];
                    waypoints.Add(wp.transform);
                }
                path.GetComponent<Waypoint_System>().waypoints = waypoints;
            }
        }

        /// <summary>The trackside cameras a spectator switches between (track_cam_1..10), evenly along the racing line.</summary>
        static void TrackCameras(DorrilixGenerationResult track, TrackingCameraSwitch cameras)
        {
            var line = track.root.GetComponentInChildren<DorrilixAIRacingLine>(true).points;
            for (int i = 0; i < 10; i++)
            {
                Vector3 p = line[i * line.Count / 10];
                var cam = Kit.Go("track_cam_" + (i + 1), cameras.transform, false, typeof(Camera));
                cam.transform.position = p + new Vector3(15f, 8f, 0f);
                cam.transform.LookAt(p);
                cameras.fovOnlyCameras.Add(new TrackingCameraSwitch.FOVOnlyCamera { cameraName = cam.name, cameraObject = cam });
            }
        }

        static Transform[] CameraPoints(Transform lapLine, Transform parent)
        {
            var points = new List<Transform>();
            Vector3[] offsets = { new Vector3(-12f, 4f, -20f), new Vector3(12f, 6f, 10f), new Vector3(0f, 15f, -35f) };
            for (int i = 0; i < offsets.Length; i++)
            {
                var t = Kit.Go("CameraPoint" + (i + 1), parent).transform;
                t.position = lapLine.TransformPoint(offsets[i]);
                t.LookAt(lapLine.position);
                points.Add(t);
            }
            return points.ToArray();
        }

        /// <summary>
        /// The HUD groups the race switches on and off through a control's parent: the match timer, and the
        /// penalty and damage bars.
        /// </summary>
        static void RaceAfterFill(Race_Manager race, GameObject gridRow)
        {
            // The starting grid's centre column: a row for each place of a full room (20 players).
            var grid = Object.FindFirstObjectByType<StartingGridController>();
            for (int i = 0; i < 20; i++) grid.centerRows.Add(Object.Instantiate(gridRow, grid.centerContent).GetComponent<CenterGridRow>());
            // The countdown and the fade draw on their own objects' text and image.
            Kit.Go("CounterText", race.startCounter.transform, true, typeof(TextMeshProUGUI));
            Kit.Go("FadeImage", Object.FindFirstObjectByType<FadeMode>(FindObjectsInactive.Include).transform, true, typeof(Image));
            race.bigmapPopup.AddComponent<CanvasGroup>();
            // The result panel's exit buttons (after the race, after the final result), wired as in the Inspector.
            var result = race.winnerUI.GetComponent<Start_Finish_UI>();
            InspectorClick.Wire(result.exitButton.AddComponent<Button>(), result, nameof(Start_Finish_UI.ExitButtonClicked));
            InspectorClick.Wire(result.finalResultExitButton.AddComponent<Button>(), result, nameof(Start_Finish_UI.ExitButtonClicked));
            // The pop-ups the race opens on an event start hidden (an open one holds the spectator's camera keys).
            foreach (var popup in new[] { race.winnerUI, race.reconnectingPanel, race.noInternetPanel, race.commonPanel, race.quitGameNoInternetPanel, race.spectatorMatchSummaryPopup, race.spectatorQualifierPopup, race.spectatorFinalResultsPopup })
                popup.SetActive(false);
            result.finishRaceMenu.SetActive(false);   // the finish menu opens when the race ends
            var board = race.leaderboardManager;
            board.scrollRect.content = (RectTransform)board.contentParent;
            board.scrollRect.viewport = board.viewport;
            var timer = Kit.Go("MatchTimer", race.transform, true);
            race.matchTimerText.transform.SetParent(timer.transform, false);
            race.penaltyAndDamagePanel.transform.SetParent(race.transform, false);
            foreach (var (control, name) in new (Component, string)[]
                     { (race.penaltySlider, "Penalty"), (race.penaltyText, "Penalty"), (race.damageSlider, "Damage"), (race.damageText, "Damage") })
            {
                Transform group = race.penaltyAndDamagePanel.transform.Find(name) ?? Kit.Go(name, race.penaltyAndDamagePanel.transform, true).transform;
                control.transform.SetParent(group, false);
            }
        }
    }

    /// <summary>
    /// The driver at the wheel (option --ai-driver): each time the race starts (again after a reconnect, which gives
    /// the car back to the player), the local car is handed to its own Car_AI, which follows Path_1 round the track,
    /// and the keyboard and on-screen input let it be.
    /// </summary>
    internal sealed class AiDriver : MonoBehaviour
    {
        bool driving;

        void Update()
        {
            var race = FindAnyObjectByType<Race_Manager>();
            GameObject car = CarFinder.GetMyCar();
            var ai = car != null ? car.GetComponent<Car_AI>() : null;
            if (race != null && !race.raceStarted) driving = false;
            if (race == null || !race.raceStarted || ai == null || driving) return;
            foreach (var input in FindObjectsByType<InputSystem>(FindObjectsSortMode.None)) input.enabled = false;
            ai.enabled = true;
            ai.raceStarted = true;
            driving = true;
        }
    }
}
