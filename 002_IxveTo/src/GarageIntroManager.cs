/*
 * Runs the garage intro: spawns a car in each spawn slot, sweeps the main camera through reveal
 * anchors, drives up to three cars along waypoint paths while the camera visits runway positions,
 * then swaps the showroom object for the gameplay object. Participants from GameData fill slots in
 * order and a shuffled copy of fallbackCars fills the rest. Each stage starts the next itself:
 * SpawnAndRun, RunCameraSequence, StartTrackPhase, CameraSequence, StartGame. Spawns are awaited
 * one by one, so spawnedCars holds cars in slot order, minus any that failed to load. screenFader
 * is shared by the reveal fade-in and the runway fade-outs.
 */
using UnityEngine;
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.SceneManagement;
using UnityEngine.Rendering.Universal;
using System;
using IxveTo;
using Photon.Pun;


/// <summary>
/// Drives the full Garage intro cutscene.
///
/// Sequence:
///   1. Spawn one car per slot; empty slots use randomised fallback cars.
///      Cars are frozen (no Rigidbody) and show their bundle textures.
///      Minimap icons are hidden.
///   2. Camera performs one reveal pass through the reveal anchors.
///   3. Track phase: the first three cars drive along their waypoint paths while
///      the camera moves through the runway positions, then gameplay starts.
/// </summary>
public class GarageIntroManager : MonoBehaviour
{
    private const string TAG = "[GarageIntroManager]";

    /// <summary>
    /// The array length sets the slot count; slot i takes participant i while participants last.
    /// </summary>
    [Header("Car Spawn Points")]
    [Tooltip("Up to 6 spawn points matching showroom slot order")]
    public Transform[] carSpawnPoints;

    /// <summary>
    /// Written to localScale under the spawn point, so the spawn point's own scale also applies.
    /// </summary>
    [Tooltip("Scale applied to every spawned car")]
    public Vector3 carScale = Vector3.one;

    [Header("Fallback cars for empty slots (randomised)")]

    [Serializable]
    public class FallbackCarEntry
    {
        /// <summary>
        /// Used only for the second load attempt, Cars/{carName}/Game_Car.
        /// </summary>
        public string carName;
        /// <summary>
        /// Forms the Core_{bundleName}_Car folder for the first load attempt and is passed on when
        /// textures are applied.
        /// </summary>
        public string bundleName;
    }

    /// <summary>
    /// Copied and reshuffled on each run; when empty, slots beyond the participant count stay
    /// empty.
    /// </summary>
    public List<FallbackCarEntry> fallbackCars = new List<FallbackCarEntry>();

    public Race_Manager raceManager;

    [Header("Camera Reveal")]
    [Tooltip("MainCamera in the scene (has Cinemachine Brain)")]
    public Camera introCamera;

    /// <summary>
    /// Deactivated at the start of both camera sequences before introCamera is moved by hand.
    /// </summary>
    [Tooltip("The ShowroomDollyCamera virtual camera — disabled when garage intro starts so MainCamera is free to move")]
    public GameObject showroomVirtualCamera;

    /// <summary>
    /// Null entries are skipped.
    /// </summary>
    [Tooltip("2-3 Transforms the camera sweeps through to reveal all cars")]
    public Transform[] cameraRevealAnchors;

    /// <summary>
    /// Also used for each move through CarRunwayPositions.
    /// </summary>
    [Tooltip("Seconds to travel between reveal anchors")]
    public float revealMoveDuration = 1.5f;

    /// <summary>
    /// The wait runs only when the last array entry is non-null, because a null entry hits continue
    /// before the check.
    /// </summary>
    [Tooltip("Seconds to dwell at the final reveal anchor before cars drive off")]
    public float overviewDuration = 2f;

    [Header("Track Phase")]
    [Tooltip("Name of the Waypoint_System GameObject in the scene")]
    public string waypointPathName = "Path_1";

    /// <summary>
    /// Index i names car i's path; a missing or empty entry falls back to element 0, not to
    /// waypointPathName.
    /// </summary>
    [Tooltip("Optional: one path name per car. If empty uses waypointPathName for all cars.")]
    public string[] waypointPathNames = new string[0];

    [Tooltip("One Transform per car — staggered start positions near the first waypoint")]
    public Transform[] trackStartPositions;

    [Tooltip("Speed for intro cars along the waypoints (units/sec)")]
    public float introCarSpeed = 20f;

    [Tooltip("Seconds between each car's staggered start")]
    public float staggerDelay = 0.5f;

    [Header("Track Follow Camera")]
    [Tooltip("Offset from the lead car in local space")]
    public Vector3 followOffset = new Vector3(0f, 4f, -10f);

    [Tooltip("Smooth follow speed")]
    public float followSmooth = 5f;

    public GameObject showrromIntro;

    public GameObject StartCutsceneObject;
    public GameObject lights1;
    public GameObject lights2;
    public GameObject showroomObject;
    public GameObject gameplayObj;

    public GameObject showroomCameraObject;

    public Transform[] CarRunwayPositions;

    // ── Private state ────────────────────────────────────────────────────────

    private readonly List<GameObject> spawnedCars = new List<GameObject>();
    /// <summary>
    /// PrepareShuffledFallbacks does not reset this, so a second run starts partway into its new
    /// shuffle.
    /// </summary>
    private int fallbackCarIndex = 0;
    private List<FallbackCarEntry> shuffledCars = new List<FallbackCarEntry>();

    [Header("Fade")]
    public ScreenFader screenFader;
    public GameObject trackObj;
    private float introFadeDuration = 1f;
    public GameObject tyreTransition;

    // ── Lifecycle ─────────────────────────────────────────────────────────────

    void Start()
    {
    }
    // ── Public API ────────────────────────────────────────────────────────────

    public void Begin()
    {
        // Each call starts an independent sequence that appends to the same spawnedCars list.
        StartCoroutine(SpawnAndRun());
    }

    // Sequence 1: Spawn all cars at their slot positions (no physics, bundle textures)

    IEnumerator SpawnAndRun()
    {
        if (carSpawnPoints == null || carSpawnPoints.Length == 0)
        {
            Debug.LogError($"{TAG} No carSpawnPoints assigned.");
            yield break;
        }

        // Waiting one frame before spawning.
        yield return null; // wait one frame

        PrepareShuffledFallbacks();

        // Any null link in the chain yields null here, which counts as zero participants and makes
        // every slot a fallback.
        var participants = GameData.Instance?.getParticipantDetails?.data?.participants;
        int participantCount = participants?.Count ?? 0;
        Debug.Log($"{TAG} Participant count from GameData: {participantCount}, Fallback cars: {fallbackCars.Count}");

        int slotCount = carSpawnPoints.Length;
        // With 8 participants and 6 slots, 6 real cars spawn; with 2 participants, 2 real cars and
        // 4 fallbacks.
        int realCount = Mathf.Min(participantCount, slotCount);

        // Spawn real participant cars
        for (int i = 0; i < realCount; i++)
        {
            Debug.Log($"{TAG} Spawning car for participant {i}: {participants[i].selected_car?.car_name} / {participants[i].selected_car?.bundle_name}");
            yield return StartCoroutine(SpawnCar(
                carSpawnPoints[i],
                participants[i].selected_car?.car_name ?? "",
                participants[i].selected_car?.bundle_name ?? ""
            ));
        }

        // Fill any remaining slots with shuffled fallback cars
        for (int i = realCount; i < slotCount; i++)
        {
            Debug.Log($"{TAG} Spawning fallback car for empty slot {i}");
            // With no fallback cars configured, the remaining slots are left empty.
            if (shuffledCars.Count == 0) break;
            // The index wraps, so 3 fallback entries over 4 empty slots use shuffled entries 0, 1,
            // 2, 0.
            var fallback = shuffledCars[fallbackCarIndex % shuffledCars.Count];
            fallbackCarIndex++;
            yield return StartCoroutine(SpawnCar(carSpawnPoints[i], fallback.carName, fallback.bundleName));
        }
        Debug.Log($"{TAG} {spawnedCars.Count} cars spawned. Starting reveal.");
        tyreTransition.SetActive(false);
        // Started, not awaited, so SpawnAndRun ends here.
        StartCoroutine(RunCameraSequence());
    }

    IEnumerator RunCameraSequence()
    {
        if (showroomVirtualCamera != null)
            showroomVirtualCamera.SetActive(false);

        yield return new WaitForSeconds(0.1f);

        if (introCamera != null)
        {
            Debug.Log($"{TAG} Enabling intro camera: {introCamera.name}");
            introCamera.enabled = true;
        }

        yield return null;
        // The lookup includes inactive objects, so a disabled ScreenFader is still found.
        if(screenFader == null)
        {
            screenFader = FindFirstObjectByType<ScreenFader>(FindObjectsInactive.Include);
        }
        // We assume the screen is already fully black/blocked by the loading screen.
        // We just fade in from this black state to reveal the camera animation.
        if (screenFader != null)
        {
            // The reveal waits for the fade-in to finish before the camera starts moving.
            yield return StartCoroutine(screenFader.FadeIn(introFadeDuration));
        }
        else
        {
            Debug.LogWarning($"{TAG} ScreenFader is not assigned, skipping intro fade in.");
        }

        if (cameraRevealAnchors != null)
        {
            Debug.Log($"{TAG} Starting camera reveal sequence with {cameraRevealAnchors.Length} anchors.");
            for (int i = 0; i < cameraRevealAnchors.Length; i++)
            {
                var anchor = cameraRevealAnchors[i];
                if (anchor == null) continue;
                Debug.Log($"{TAG} Moving camera to anchor {i}: {anchor.name}");
                yield return StartCoroutine(MoveCamera(anchor, revealMoveDuration));

                if (i == cameraRevealAnchors.Length - 1)
                    yield return new WaitForSeconds(overviewDuration);
            }
        }

        // Reached even when cameraRevealAnchors is null, so the track phase always follows the
        // fade.
        StartTrackPhase();
    }
    // ── Camera movement ───────────────────────────────────────────────────────

    IEnumerator MoveCamera(Transform target, float duration)
    {
        Debug.Log($"{TAG} Moving camera to {target.name} over {duration} seconds.");
        // The log above reads target.name before this check, so target must be non-null.
        if (introCamera == null) yield break;

        Vector3 startPos = introCamera.transform.position;
        Quaternion startRot = introCamera.transform.rotation;
        float t = 0f;
        while (t < 1f)
        {
            // t grows by frame time over duration; the 0.01 floor keeps a zero duration from
            // dividing by zero, and a 1.5 s move takes about 90 frames at 60 fps.
            t += Time.deltaTime / Mathf.Max(duration, 0.01f);
            // SmoothStep clamps t and eases both ends, so the camera starts and stops slowly.
            float eased = Mathf.SmoothStep(0f, 1f, t);
            introCamera.transform.position = Vector3.Lerp(startPos, target.position, eased);
            introCamera.transform.rotation = Quaternion.Slerp(startRot,  target.rotation, eased);
            yield return null;
        }

        // Leaves the camera exactly on the target pose once the loop ends.
        introCamera.transform.SetPositionAndRotation(target.position, target.rotation);
    }

    // ── Sequence 2: Track phase ──────────────────────────────────────────────

    void StartTrackPhase()
    {
        // Lights and track are activated before any car starts moving.
        lights1.SetActive(true);
        lights2.SetActive(true);
        trackObj.SetActive(true);

        // Drives up to the first three cars; with fewer spawned cars, fewer cars drive.
        for (int i = 0; i < Mathf.Min(3, spawnedCars.Count); i++)
        {
            // Index i is the i-th successfully spawned car, which may not be slot i if an earlier
            // load failed.
            GameObject carObj = spawnedCars[i];
            string pathName = GetWaypointPathName(i);
            List<Transform> waypoints = LoadWaypoints(pathName);
            if (waypoints == null || waypoints.Count == 0)
            {
                Debug.LogError($"{TAG} Waypoint path '{pathName}' not found or has no child waypoints.");
                // A car without a path stays parked while the others drive.
                continue;
            }

            IntroCarMover mover = carObj.AddComponent<IntroCarMover>();
            // Init starts the mover's driving coroutine immediately, with its own stagger delay.
            mover.Init(waypoints, introCarSpeed, i * staggerDelay);
        }

        StartCoroutine(CameraSequence());
    }

    IEnumerator CameraSequence()
    {
        // Repeats the camera hand-off from RunCameraSequence, without its 0.1 s wait.
        if (showroomVirtualCamera != null)
            showroomVirtualCamera.SetActive(false);

        if (introCamera != null)
        {
            Debug.Log($"{TAG} Enabling intro camera: {introCamera.name}");
            introCamera.enabled = true;
        }

        yield return null;

        if (CarRunwayPositions != null)
        {
            Debug.Log($"{TAG} Starting camera reveal sequence with {CarRunwayPositions.Length} anchors.");
            for (int i = 0; i < CarRunwayPositions.Length; i++)
            {
                Transform target = CarRunwayPositions[i];
                if (target == null) continue;
                Debug.Log($"{TAG} Moving camera to anchor {i}: {target.name}");
                yield return StartCoroutine(MoveCamera( target, revealMoveDuration));
                // Starts a fade-out after every runway move without waiting, when a screenFader is
                // available.
                if (screenFader != null)
                    StartCoroutine(screenFader.FadeOut(introFadeDuration));
            }
        }

        StartCoroutine(StartGame());
    }

    IEnumerator StartGame()
    {
        Debug.Log("Starting Game");
        // Gives the last runway move and fade one second before the swap.
        yield return new WaitForSeconds(1f);
        showroomObject.SetActive(false);
        gameplayObj.SetActive(true);
    }

    // ── Follow camera ─────────────────────────────────────────────────────────

    string GetWaypointPathName(int carIndex)
    {
        // With names ["A", "", "C"], car 1 gets "A" and car 5 gets "A"; generated Path_N names are
        // used only when waypointPathName is also empty.
        if (waypointPathNames != null && waypointPathNames.Length > 0)
        {
            if (carIndex < waypointPathNames.Length && !string.IsNullOrEmpty(waypointPathNames[carIndex]))
                return waypointPathNames[carIndex];
            return waypointPathNames[0];
        }

        if (!string.IsNullOrEmpty(waypointPathName))
            return waypointPathName;

        return $"Path_{carIndex + 1}";
    }

    List<Transform> LoadWaypoints(string pathName)
    {
        if (string.IsNullOrEmpty(pathName)) return null;

        // GameObject.Find searches active objects by name, so an inactive path object yields null.
        GameObject parent = GameObject.Find(pathName);
        if (parent == null) return null;

        var waypoints = new List<Transform>();
        // Only direct children are collected, in sibling order, which becomes the driving order.
        foreach (Transform child in parent.transform)
            waypoints.Add(child);
        return waypoints;
    }

    IEnumerator FollowLeadCar(GameObject leadCar)
    {
        // Runs until leadCar is destroyed; Unity's overloaded null check makes the loop end then.
        while (leadCar != null)
        {
            Vector3 targetPos = leadCar.transform.TransformPoint(followOffset);
            introCamera.transform.position = Vector3.Lerp(
                introCamera.transform.position, targetPos, followSmooth * Time.deltaTime);
            Vector3 toCar = leadCar.transform.position - introCamera.transform.position;
            // Skips rotation when the camera sits on the car, since LookRotation of a near-zero
            // vector has no defined direction.
            if (toCar.sqrMagnitude > 0.001f)
                introCamera.transform.rotation = Quaternion.Slerp(
                    introCamera.transform.rotation,
                    Quaternion.LookRotation(toCar),
                    followSmooth * Time.deltaTime);
            yield return null;
        }
    }

    // ── Spawn helpers ─────────────────────────────────────────────────────────

    IEnumerator SpawnCar(Transform spawnPoint, string carName, string bundleName)
    {
        // Determine which poly folder was actually deployed for this build's quality level.
        string polyFolder = GetPolyFolder();

        // Try the quality-appropriate folder first.
        string subFolder = $"Core_{bundleName}_Car";
        // For bundleName B and poly folder P this loads Cars/Core_B_Car/P/Core_B_Car/Car.
        string resourcePath = $"Cars/{subFolder}/{polyFolder}/{subFolder}/Car";
        ResourceRequest req = Resources.LoadAsync<GameObject>(resourcePath);
        yield return req;

        // Fall back to the car's own Game_Car prefab.

        if (req.asset == null)
        {
            string fallbackPath = $"Cars/{carName}/Game_Car";
            req = Resources.LoadAsync<GameObject>(fallbackPath);
            yield return req;
        }

        // Both attempts failed; nothing is added to spawnedCars, so later indices shift down.
        if (req.asset == null)
        {
            Debug.LogError($"{TAG} Could not load car: {carName} / {bundleName}");
            yield break;
        }

        // Parented to the spawn point and zeroed locally, so the car takes the slot's pose.
        GameObject carInstance = Instantiate(req.asset as GameObject, spawnPoint);
        carInstance.transform.localPosition = Vector3.zero;
        carInstance.transform.localRotation = Quaternion.identity;
        carInstance.transform.localScale = carScale;

        // No physics — cars are stationary in the garage
        foreach (var rb in carInstance.GetComponentsInChildren<Rigidbody>())
            Destroy(rb);

        // Hide minimap icons
        foreach (var t in carInstance.GetComponentsInChildren<Transform>(true))
        {
            // Only the first MinimapIcon found is hidden.
            if (t.name == "MinimapIcon") { t.gameObject.SetActive(false); break; }
        }

        // Apply bundle textures using the same detected folder
        var skinHolder = carInstance.GetComponentInChildren<CarSkinHolder>();
        if (skinHolder != null)
        {
            // Uses the same poly folder as the prefab path; if none are found the prefab's own
            // textures stay.
            string textureFolder = $"Cars/{subFolder}/{polyFolder}/Textures";
            Texture2D[] bundleTextures = Resources.LoadAll<Texture2D>(textureFolder);
            if (bundleTextures != null && bundleTextures.Length > 0)
                skinHolder.ApplyTexturesFromResources(bundleTextures, bundleName);
        }

        // Added only after a successful load, so spawnedCars.Count can be lower than the slot
        // count.
        spawnedCars.Add(carInstance);
    }

    void PrepareShuffledFallbacks()
    {
        shuffledCars = new List<FallbackCarEntry>(fallbackCars);
        // Fisher-Yates shuffle: Range with int bounds excludes the upper bound, so j runs from 0
        // to i and every ordering is equally likely.
        for (int i = shuffledCars.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            var temp = shuffledCars[i];
            shuffledCars[i] = shuffledCars[j];
            shuffledCars[j] = temp;
        }
    }

    string GetPolyFolder() => DeviceQualityAdvisor.GetGaragePolyFolder();
}
