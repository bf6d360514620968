/*
 * Runs an intro that spawns a row of cars, tours them with one camera, then drives them along
 * waypoint paths. Start spawns participant cars, then shuffled fallback cars, one per spawn point
 * in order, and starts RunCameraSequence. The sequence flies to the overview point, then to each
 * car's anchor, and finally calls StartTrackPhase. That phase moves each car to its start
 * position, attaches an IntroCarMover with that car's path, and starts FollowLeadCar on the first
 * car. spawnedCars holds only cars that loaded, so after a failed load, later cars pair with lower
 * anchor and start-position indexes.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SpacircuitIntroManager : MonoBehaviour
{
    [Header("Car Spawn Points — horizontal row in the room")]
    [Tooltip("One Transform per spawn slot, arranged horizontally")]
    public Transform[] carSpawnPoints;

    [Tooltip("Scale applied to every spawned car")]
    public Vector3 carScale = Vector3.one;

    [Header("Fallback cars for empty slots (randomised)")]
    public List<FallbackCarEntry> fallbackCars = new List<FallbackCarEntry>();

    [Header("Intro Camera")]
    [Tooltip("Single Camera used for overview, car tour, and track follow")]
    public Camera introCamera;

    [Tooltip("Transform positioned to show all cars in one wide shot")]
    public Transform overviewPoint;

    [Tooltip("One Transform per car — camera moves here to view each car (position + rotation)")]
    public Transform[] cameraAnchors;

    [Tooltip("Seconds to hold the overview shot")]
    public float overviewDuration = 2f;

    [Tooltip("Seconds to dwell on each car")]
    public float carDwellTime = 3f;

    [Tooltip("Seconds to travel between camera positions")]
    public float cameraMoveDuration = 1.5f;

    [Header("Track Phase")]
    [Tooltip("Name of the Waypoint_System GameObject in the scene")]
    public string waypointPathName = "Path_1";

    [Tooltip("Optional: one path name per car. If empty uses waypointPathName for all cars.")]
    public string[] waypointPathNames = new string[0];

    [Tooltip("One Transform per car — staggered start positions near Way 0")]
    public Transform[] trackStartPositions;

    [Tooltip("Speed for intro cars along the waypoints (units/sec)")]
    public float introCarSpeed = 20f;

    [Header("Track Follow Camera")]
    [Tooltip("Offset from the lead car in local space")]
    public Vector3 followOffset = new Vector3(0f, 4f, -10f);

    [Tooltip("Smooth follow speed")]
    public float followSmooth = 5f;

    private const string TAG = "[SpacircuitIntroManager]";
    /// <summary>
    /// Only successfully loaded cars are added, so an index here can differ from the spawn-point
    /// index.
    /// </summary>
    private readonly List<GameObject> spawnedCars = new List<GameObject>();
    private int fallbackCarIndex;
    private List<FallbackCarEntry> shuffledCars = new List<FallbackCarEntry>();

    [System.Serializable]
    public class FallbackCarEntry
    {
        public string carName;
        public string bundleName;
    }

    IEnumerator Start()
    {
        // Without spawn points, nothing is spawned and the camera sequence never starts.
        if (carSpawnPoints == null || carSpawnPoints.Length == 0)
        {
            Debug.LogError($"{TAG} No carSpawnPoints assigned.");
            yield break;
        }

        yield return null;

        PrepareShuffledFallbacks();

        var participants = GameData.Instance?.getParticipantDetails?.data?.participants;
        int realCount = participants?.Count ?? 0;
        int slotCount = carSpawnPoints.Length;

        // Spawn participant cars first
        int realSlots = Mathf.Min(realCount, slotCount);
        for (int i = 0; i < realSlots; i++)
        {
            string carName   = participants[i].selected_car?.car_name ?? "";
            // A missing bundle becomes "", which makes the primary path Cars/Core__Car/..., so
            // such a car loads only through the flat path.
            string carBundle = participants[i].selected_car?.bundle_name ?? "";
            yield return StartCoroutine(SpawnCar(carSpawnPoints[i], carName, carBundle));
        }

        // Fill remaining slots with shuffled fallback cars (one each, no repeats)
        for (int i = realSlots; i < slotCount; i++)
        {
            // With no fallback entries, the remaining spawn points stay empty.
            if (shuffledCars.Count == 0) { break; }
            // The index wraps modulo the list length: with 2 entries and 4 empty points, the third
            // point reuses the first entry.
            var carEntry = shuffledCars[fallbackCarIndex % shuffledCars.Count];
            fallbackCarIndex++;
            yield return StartCoroutine(SpawnCar(carSpawnPoints[i], carEntry.carName, carEntry.bundleName));
        }

        Debug.Log($"{TAG} {spawnedCars.Count} cars spawned. Starting camera sequence.");
        // Started without waiting, so Start finishes here while the camera sequence continues.
        StartCoroutine(RunCameraSequence());
    }

    /// <summary>
    /// Each camera move is awaited before its hold begins. The overview step runs only when
    /// overviewPoint is set, and the track phase starts right after the last car's dwell.
    /// </summary>
    private IEnumerator RunCameraSequence()
    {
        // 1 — overview
        if (overviewPoint != null)
        {
            yield return StartCoroutine(MoveCamera(overviewPoint, cameraMoveDuration));
            yield return new WaitForSeconds(overviewDuration);
        }

        // 2 — individual cars (each anchor has its own rotation)
        int anchorCount = cameraAnchors != null ? cameraAnchors.Length : 0;
        for (int i = 0; i < spawnedCars.Count; i++)
        {
            // A car without a matching non-null anchor is skipped entirely, with no move and no
            // dwell.
            Transform anchor = i < anchorCount && cameraAnchors[i] != null ? cameraAnchors[i] : null;
            if (anchor == null) { continue; }

            yield return StartCoroutine(MoveCamera(anchor, cameraMoveDuration));
            yield return new WaitForSeconds(carDwellTime);
        }

        // 3 — move cars onto track, camera follows lead car
        StartTrackPhase();
    }

    /// <summary>
    /// t advances by deltaTime over the duration, which is clamped to at least 0.01 s to avoid
    /// dividing by zero, and SmoothStep eases the blend. At 60 fps, a 1.5 s move takes about 90
    /// frames. The final assignment snaps to the target, because t can pass 1. A null camera
    /// returns at once.
    /// </summary>
    private IEnumerator MoveCamera(Transform target, float duration)
    {
        if (introCamera == null) { yield break; }

        Vector3 startPos = introCamera.transform.position;
        Quaternion startRot = introCamera.transform.rotation;
        float t = 0f;

        while (t < 1f)
        {
            t += Time.deltaTime / Mathf.Max(duration, 0.01f);
            float s = Mathf.SmoothStep(0f, 1f, t);
            introCamera.transform.position = Vector3.Lerp(startPos, target.position, s);
            introCamera.transform.rotation = Quaternion.Slerp(startRot, target.rotation, s);
            yield return null;
        }

        introCamera.transform.position = target.position;
        introCamera.transform.rotation = target.rotation;
    }

    private void StartTrackPhase()
    {
        // The shared path must exist and have children, or no car moves, even when per-car path
        // names are set.
        var waypointObj = GameObject.Find(waypointPathName);
        if (waypointObj == null)
        {
            Debug.LogError($"{TAG} Waypoint path '{waypointPathName}' not found.");
            return;
        }

        var waypoints = new List<Transform>();
        foreach (Transform child in waypointObj.transform)
        {
            waypoints.Add(child);
        }

        if (waypoints.Count == 0)
        {
            Debug.LogError($"{TAG} '{waypointPathName}' has no child waypoints.");
            return;
        }

        // Place cars at staggered positions near Way 0 and start moving
        for (int i = 0; i < spawnedCars.Count; i++)
        {
            var car = spawnedCars[i];

            car.transform.SetParent(null);

            // Place at staggered start position
            if (trackStartPositions != null && i < trackStartPositions.Length && trackStartPositions[i] != null)
            {
                car.transform.position = trackStartPositions[i].position;
                car.transform.rotation = trackStartPositions[i].rotation;
            }

            string pathName = GetWaypointPathName(i);
            var carWaypoints = LoadWaypoints(pathName);
            if (carWaypoints == null || carWaypoints.Count == 0)
            {
                Debug.LogError($"{TAG} Waypoint path '{pathName}' not found or has no child waypoints.");
                // A car without a path gets no mover, but is still followed if it is the first
                // car.
                continue;
            }

            var mover = car.AddComponent<IntroCarMover>();
            // The third argument grows by 0.5 per car: 0 for car 0, 0.5 for car 1, 1.0 for car 2.
            mover.Init(carWaypoints, introCarSpeed, i * 0.5f); // slight start stagger
        }

        // Camera follows the first car
        if (spawnedCars.Count > 0)
        {
            StartCoroutine(FollowLeadCar(spawnedCars[0]));
        }
    }

    /// <summary>
    /// Path names are resolved in this order: the car's own non-empty entry, otherwise the array's
    /// first entry, otherwise waypointPathName, otherwise "Path_&lt;index+1&gt;", so car 0 would
    /// get "Path_1".
    /// </summary>
    private string GetWaypointPathName(int carIndex)
    {
        if (waypointPathNames != null && waypointPathNames.Length > 0)
        {
            if (carIndex < waypointPathNames.Length && !string.IsNullOrEmpty(waypointPathNames[carIndex]))
            {
                return waypointPathNames[carIndex];
            }

            return waypointPathNames[0];
        }

        return !string.IsNullOrEmpty(waypointPathName) ? waypointPathName : $"Path_{carIndex + 1}";
    }

    /// <summary>
    /// Returns the direct children in hierarchy order. GameObject.Find only finds active objects,
    /// so an inactive path returns null.
    /// </summary>
    private List<Transform> LoadWaypoints(string pathName)
    {
        if (string.IsNullOrEmpty(pathName))
        {
            return null;
        }

        var waypointObj = GameObject.Find(pathName);
        if (waypointObj == null)
        {
            return null;
        }

        var waypoints = new List<Transform>();
        foreach (Transform child in waypointObj.transform)
        {
            waypoints.Add(child);
        }

        return waypoints;
    }

    /// <summary>
    /// Runs until the lead car is destroyed. Each frame, both position and rotation close a
    /// fraction followSmooth × deltaTime of the remaining gap; with 5 at 60 fps, that is about 8%
    /// per frame. The sqrMagnitude check skips LookRotation when the camera is almost on the car.
    /// </summary>
    private IEnumerator FollowLeadCar(GameObject leadCar)
    {
        while (leadCar != null)
        {
            Vector3 desired = leadCar.transform.TransformPoint(followOffset);
            introCamera.transform.position = Vector3.Lerp(
                introCamera.transform.position, desired, followSmooth * Time.deltaTime);

            Vector3 lookDir = leadCar.transform.position - introCamera.transform.position;
            if (lookDir.sqrMagnitude > 0.001f)
            {
                introCamera.transform.rotation = Quaternion.Slerp(
                    introCamera.transform.rotation,
                    Quaternion.LookRotation(lookDir),
                    followSmooth * Time.deltaTime);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Uses the same two load paths as the showroom. The car is placed in world space at the spawn
    /// point's pose, without a parent, and scaled to carScale.
    /// </summary>
    private IEnumerator SpawnCar(Transform spawnPoint, string carName, string bundleName)
    {
        string polyFolder  = GetPolyFolder();
        string subFolder   = $"Core_{bundleName}_Car";
        string primaryPath = $"Cars/{subFolder}/{polyFolder}/{subFolder}/Car";
        var req = Resources.LoadAsync<GameObject>(primaryPath);
        yield return req;

        if (req.asset == null)
        {
            // Fall back to flat structure
            req = Resources.LoadAsync<GameObject>($"Cars/{carName}/Game_Car");
            yield return req;
        }

        if (req.asset == null)
        {
            Debug.LogError($"{TAG} Could not load car: {carName}");
            yield break;
        }

        var car = Instantiate(req.asset as GameObject, spawnPoint.position, spawnPoint.rotation);
        car.transform.localScale = carScale;

        foreach (var rb in car.GetComponentsInChildren<Rigidbody>()) { Destroy(rb); }
        foreach (var t in car.GetComponentsInChildren<Transform>(true))
        {
            if (t.name == "MinimapIcon") { t.gameObject.SetActive(false); break; }
        }

        var holder = car.GetComponentInChildren<CarSkinHolder>();
        if (holder != null)
        {
            var textures = Resources.LoadAll<Texture2D>($"Cars/{subFolder}/{polyFolder}/Textures");
            if (textures != null && textures.Length > 0) holder.ApplyTexturesFromResources(textures, bundleName);
        }

        spawnedCars.Add(car);
    }

    private void PrepareShuffledFallbacks()
    {
        shuffledCars = new List<FallbackCarEntry>(fallbackCars);
        // This is the same Fisher–Yates shuffle, over a copy of the fallback list.
        for (int i = shuffledCars.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (shuffledCars[i], shuffledCars[j]) = (shuffledCars[j], shuffledCars[i]);
        }
    }

    string GetPolyFolder()
    {
        // The quality subfolder name used in car paths is chosen by DeviceQualityAdvisor.
        return DeviceQualityAdvisor.GetGaragePolyFolder();
    }
}
