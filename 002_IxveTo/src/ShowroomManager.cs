/*
 * Fills a row of showroom platforms with car and driver models, then hands the filled platforms to
 * a camera tour. Start first shows either the cutscene objects or the track and gameplay objects,
 * depending on a static showroom flag. It then resolves the slot list and hides every slot. Slots
 * are filled in order, participants first and shuffled fallback entries after, with each fill
 * running SpawnCar and then SpawnDriver as nested coroutines that load prefabs from Resources.
 * Once every slot is in occupiedSlots, an assigned loading screen is held, swapped for showroom
 * music and a fade-in, and cameraController.StartTour runs with the garage intro wired to its
 * completion.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;

public class ShowroomManager : MonoBehaviour
{
    public static ShowroomManager Instance { get; private set; }

    /// <summary>
    /// Singleton setup: the first instance to wake keeps Instance, and any later duplicate destroys
    /// its own GameObject.
    /// </summary>
    void Awake()
    {
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    [ContextMenu("StartShowroomTour")]
    public void StartShowroomTour()
    {
        // Start is a coroutine here, so this runs the same population and tour sequence that Unity
        // starts automatically when the scene begins.
        StartCoroutine(Start());
    }
    [Header("Slots — assign ShowroomSlot_0 … ShowroomSlot_5 in order")]
    public List<ShowroomSlot> slots = new List<ShowroomSlot>();

    [Header("Camera Tour")]
    public ShowroomCameraController cameraController;

    [Header("Fallback assets for empty slots (randomised)")]
    public List<FallbackCarEntry> fallbackCars = new List<FallbackCarEntry>();
    public List<FallbackDriverEntry> fallbackDrivers = new List<FallbackDriverEntry>();

    [Header("Garage Intro (optional)")]
    [Tooltip("Assign the GarageIntroManager in the scene — its Begin() is called when the tour ends")]
    public GarageIntroManager garageIntroManager;

    /// <summary>
    /// Both timings are passed unchanged to cameraController.StartTour.
    /// </summary>
    public float dwellTimePerSlot = 3f;
    public float cameraTravelTime = 1.5f;

    [Header("Driver Animations")]
    public string[] maleAnimations   = { "HandsFold", "HandsFree", "HandsOnHip", "OneHandDown" };
    public string[] femaleAnimations = { "F_Hands_Down", "F_Hands_On_Hip", "F_Onehand_Down", "F_Wrist_Hold" };

    private const string TAG = "[ShowroomManager]";
    /// <summary>
    /// These are cursors into the shuffled lists, read modulo the list length so they wrap. With 3
    /// shuffled cars, the fourth fallback slot reuses the first car.
    /// </summary>
    private int fallbackCarIndex;
    private int fallbackDriverIndex;
    /// <summary>
    /// Holds the slots in fill order, and this list is what the tour visits. A slot is added even
    /// when its spawns failed or it had no fallback data.
    /// </summary>
    private List<ShowroomSlot> occupiedSlots = new List<ShowroomSlot>();

    /// <summary>
    /// These are shuffled copies made by PrepareShuffledFallbacks, so the Inspector lists keep
    /// their order.
    /// </summary>
    private List<FallbackCarEntry> shuffledCars = new List<FallbackCarEntry>();
    private List<FallbackDriverEntry> shuffledDrivers = new List<FallbackDriverEntry>();
    /// <summary>
    /// Which of these three is active is decided once, at the start of Start, from
    /// CONTROLLER.isInShowroom.
    /// </summary>
    public GameObject trackObj,gameplayObj,cutsceneObj;

    [System.Serializable]
    public class FallbackCarEntry
    {
        public string carName;
        public string bundleName;
    }

    [System.Serializable]
    public class FallbackDriverEntry
    {
        public string driverName;
        public string bundleName;
        [Tooltip("male or female")]
        public string gender = "male";
    }

    IEnumerator Start()
    {
        // Loading music plays only if the loading screen is already active when Start begins.
        if (CutsceneAudioManager.Instance != null && loadingObj != null && loadingObj.activeInHierarchy)
        {
            CutsceneAudioManager.Instance.PlayLoadingScreenMusic();
        }
        GameMode gameplayType = GameSessionManager.Instance.currentGameMode;
        // When the showroom flag is set, the cutscene is shown and the track and gameplay are
        // hidden; otherwise the reverse.
        if (CONTROLLER.isInShowroom)
        {
            cutsceneObj.SetActive(true);
            trackObj.SetActive(false);
            gameplayObj.SetActive(false);
        }
        else
        {
            trackObj.SetActive(true);
            gameplayObj.SetActive(true);
            cutsceneObj.SetActive(false);
        }
            // The flag is cleared after one read, so a later run sees false unless other code sets
            // it again.
            CONTROLLER.isInShowroom = false;

    if (slots.Count == 0)
        {
            slots.AddRange(FindObjectsByType<ShowroomSlot>(FindObjectsSortMode.None));
            // The sort is an ordinal name sort, so ShowroomSlot_0 to ShowroomSlot_5 come out in
            // order. A name such as ShowroomSlot_10 would sort before ShowroomSlot_2.
            slots.Sort((a, b) => string.Compare(a.name, b.name, System.StringComparison.Ordinal));
            Debug.Log($"{TAG} Auto-found {slots.Count} ShowroomSlot(s) in scene.");
        }

        if (slots.Count == 0)
        {
            Debug.LogError("[ShowroomManager] No ShowroomSlot GameObjects found. Add ShowroomSlot components to your platform GameObjects.");
            // With no slots, the coroutine ends here: nothing is spawned and no tour or fade
            // starts.
            yield break;
        }

        // Hide all slots until they are populated
        foreach (var s in slots) { s.gameObject.SetActive(false); }
        // Loading is deferred to the next frame, after all slots are hidden.
        yield return null;

        // The shuffle is done once per run, before any fallback entry is taken.
        PrepareShuffledFallbacks();

        // Any missing link in this chain yields null, which gives realCount 0 and fills every slot
        // from the fallbacks.
        var participants = GameData.Instance?.getParticipantDetails?.data?.participants;
        int realCount = participants?.Count ?? 0;

        if (realCount == 0)
        {
            Debug.Log("[ShowroomManager] No participant data — running in test mode using fallback assets.");
        }

        // Real participant slots
        int realSlots = Mathf.Min(realCount, slots.Count);
        // realSlots is the smaller of the participant count and the slot count. With 8
        // participants and 6 slots, participants 6 and 7 are ignored. With 2 participants, slots 0
        // and 1 are real and slots 2 to 5 use fallbacks.
        for (int i = 0; i < realSlots; i++)
        {
            slots[i].gameObject.SetActive(true);
            // Yielding on the nested coroutine waits for both the car and the driver, so slots
            // fill one after another, each one appearing as it is activated.
            yield return StartCoroutine(PopulateSlotFromParticipant(slots[i], participants[i]));
            occupiedSlots.Add(slots[i]);
        }

        // Fill remaining slots with fallback assets
        for (int i = realSlots; i < slots.Count; i++)
        {
            slots[i].gameObject.SetActive(true);
            // Either list being non-empty is enough; PopulateSlotFromFallback then skips whichever
            // kind is empty.
            if (fallbackCars.Count > 0 || fallbackDrivers.Count > 0)
            {
                yield return StartCoroutine(PopulateSlotFromFallback(slots[i]));
            }
            else
            {
                Debug.LogWarning($"{TAG} Slot {i} has no fallback data — platform will be empty. Add entries to Fallback Cars / Fallback Drivers in the Inspector.");
            }
            occupiedSlots.Add(slots[i]);
        }

        Debug.Log($"{TAG} {occupiedSlots.Count} slots populated ({realSlots} real, {occupiedSlots.Count - realSlots} fallback). Starting tour.");

        // Without a camera controller, the tour, the loading-screen handoff and the fade never
        // happen.
        if (cameraController != null && occupiedSlots.Count > 0)
        {
            // Begin is subscribed before StartTour, so it runs when the tour reports completion.
            if (garageIntroManager != null)
                cameraController.onTourComplete += garageIntroManager.Begin;
            
            if (loadingObj != null)
            {
                // The fixed 5-second hold keeps the loading screen up after all slots have loaded.
                yield return new WaitForSeconds(5f);
                if (CutsceneAudioManager.Instance != null)
                {
                    CutsceneAudioManager.Instance.PlayShowroomMusic();
                }
                loadingObj.SetActive(false);
                Debug.Log("Starting fade in.");
                if (screenFader != null)
                {
                    // The fade is started but not awaited, so the tour begins in the same frame as
                    // the fade-in.
                    StartCoroutine(screenFader.FadeIn(startFadeDuration));
                }
                else
                {
                    Debug.LogWarning("[ShowroomManager] ScreenFader is not assigned, skipping fade in.");
                }
            }


            cameraController.StartTour(occupiedSlots, dwellTimePerSlot, cameraTravelTime);

        }
    }

    /// <summary>
    /// Labels are set before any loading starts, and the car finishes loading before the driver
    /// load begins.
    /// </summary>
    private IEnumerator PopulateSlotFromParticipant(ShowroomSlot slot, GameData.ParticipantData participant)
    {
        string playerName  = !string.IsNullOrEmpty(participant.player_name) ? participant.player_name : participant.player_name;
        string carName     = participant.selected_car?.car_name ?? "";
        // If the participant has no bundle name, the car name is used as the bundle. A missing
        // driver gender becomes "male".
        string carBundle   = participant.selected_car?.bundle_name ?? carName;
        string driverBundle= participant.driver?.bundle_name ?? "";
        string driverName  = participant.driver?.driver_name ?? "";
        string gender      = participant.driver?.gender ?? "male";

        slot.SetLabels(playerName, carName);
        yield return StartCoroutine(SpawnCar(slot, carName, carBundle));
        yield return StartCoroutine(SpawnDriver(slot, driverName, driverBundle, gender));
    }

    private IEnumerator PopulateSlotFromFallback(ShowroomSlot slot)
    {
        // Fallback platforms get blank player and car labels.
        slot.SetLabels("", "");

        if (shuffledCars.Count > 0)
        {
            var carEntry = shuffledCars[fallbackCarIndex % shuffledCars.Count];
            fallbackCarIndex++;
            yield return StartCoroutine(SpawnCar(slot, carEntry.carName, carEntry.bundleName));
        }

        if (shuffledDrivers.Count > 0)
        {
            var driverEntry = shuffledDrivers[fallbackDriverIndex % shuffledDrivers.Count];
            fallbackDriverIndex++;
            yield return StartCoroutine(SpawnDriver(slot, driverEntry.driverName, driverEntry.bundleName, driverEntry.gender));
        }
    }

    /// <summary>
    /// The car is first loaded from the quality-specific nested path. For bundle "Carrera" this is
    /// Cars/Core_Carrera_Car/&lt;folder from GetPolyFolder&gt;/Core_Carrera_Car/Car. If that fails,
    /// it tries Cars/&lt;carName&gt;/Game_Car, and if both fail it logs an error and leaves the
    /// slot without a car.
    /// </summary>
    private IEnumerator SpawnCar(ShowroomSlot slot, string carName, string bundleName)
    {
        string polyFolder   = GetPolyFolder();
        string subFolder    = $"Core_{bundleName}_Car"; // e.g. Core_Carrera_Car
        string primaryPath  = $"Cars/{subFolder}/{polyFolder}/{subFolder}/Car";
        Debug.Log($"path: {primaryPath}");
        var req = Resources.LoadAsync<GameObject>(primaryPath);
        yield return req;

        // Fall back to old flat structure
        if (req.asset == null)
        {
            string fallbackPath = $"Cars/{carName}/Game_Car";
            Debug.LogWarning($"[ShowroomManager] Car primary path failed, trying: {fallbackPath}");
            req = Resources.LoadAsync<GameObject>(fallbackPath);
            yield return req;
        }

        if (req.asset == null)
        {
            Debug.LogError($"[ShowroomManager] Could not load car prefab for: {carName}");
            yield break;
        }

        // The car is parented under the slot's spawn point and its local pose is reset, so it sits
        // exactly on that point at the slot's carScale.
        var car = Instantiate(req.asset as GameObject, slot.carSpawnPoint);
        car.transform.localPosition = Vector3.zero;
        car.transform.localRotation = Quaternion.identity;
        car.transform.localScale    = slot.carScale;

        // Rigidbodies are removed so the display car is not moved by physics.
        foreach (var rb in car.GetComponentsInChildren<Rigidbody>())
        {
            Destroy(rb);
        }

        // Disable minimap icon
        foreach (Transform t in car.GetComponentsInChildren<Transform>(true))
        {
            if (t.name == "MinimapIcon") { t.gameObject.SetActive(false); break; }
        }

        // Apply skin using CarSkinHolder so textures match this car bundle
        var holder = car.GetComponentInChildren<CarSkinHolder>();
        if (holder != null)
        {
            // Textures come from the Textures folder beside the chosen quality folder. If none are
            // found, the prefab's own skin stays.
            var textures = Resources.LoadAll<Texture2D>($"Cars/{subFolder}/{polyFolder}/Textures");
            if (textures != null && textures.Length > 0)
            {
                holder.ApplyTexturesFromResources(textures, bundleName);
            }
        }

        // Set only after a successful load, so a failed load leaves spawnedCar unchanged.
        slot.spawnedCar = car;

        // Resolve wheel transform for wheel spin sequence
        if (slot.doWheelSequence && !string.IsNullOrEmpty(slot.wheelBoneName))
        {
            // The wheel is found by a partial name match; it stays null when no child matches.
            slot.resolvedWheelTransform = FindChildByName(car.transform, slot.wheelBoneName);
        }
    }

    /// <summary>
    /// Drivers load from a single path, Drivers/Core_&lt;bundle&gt;_Driver/Driver, with no
    /// alternative path. Unlike cars, a driver always gets unit scale.
    /// </summary>
    private IEnumerator SpawnDriver(ShowroomSlot slot, string driverName, string bundleName, string gender)
    {
        string driverFolder = $"Core_{bundleName}_Driver"; // e.g. Core_Logan_Driver
        string path = $"Drivers/{driverFolder}/Driver";
        var req = Resources.LoadAsync<GameObject>(path);
        yield return req;

        if (req.asset == null)
        {
            Debug.LogError($"[ShowroomManager] Could not load driver prefab at: {path}");
            yield break;
        }

        var driver = Instantiate(req.asset as GameObject, slot.driverSpawnPoint);
        driver.transform.localPosition = Vector3.zero;
        driver.transform.localRotation = Quaternion.identity;
        driver.transform.localScale    = Vector3.one;

        // Apply driver skin
        var skinHolder = driver.GetComponent<DriverSkinHolder>();
        if (skinHolder != null)
        {
            skinHolder.ApplyFromResources(driverName, driverName);
        }

        // Play gender-specific random idle animation
        var animator = driver.GetComponentInChildren<Animator>();
        if (animator != null)
        {
            string[] pool = gender.ToLower() == "female" ? femaleAnimations : maleAnimations;
            if (pool.Length > 0)
            {
                // The integer overload of Random.Range excludes the upper bound, so any index from
                // 0 to pool.Length - 1 can be chosen.
                string chosen = pool[Random.Range(0, pool.Length)];
                animator.Play(chosen);
            }
        }

        slot.spawnedDriver = driver;
    }

    /// <summary>
    /// Makes fresh copies on each call, then shuffles them in place.
    /// </summary>
    private void PrepareShuffledFallbacks()
    {
        shuffledCars = new List<FallbackCarEntry>(fallbackCars);
        ShuffleList(shuffledCars);

        shuffledDrivers = new List<FallbackDriverEntry>(fallbackDrivers);
        ShuffleList(shuffledDrivers);
    }

    /// <summary>
    /// This is a Fisher–Yates shuffle: walking from the end, each position swaps with a random
    /// index up to and including itself. For 3 items, i = 2 picks j from 0 to 2, then i = 1 picks j
    /// from 0 to 1.
    /// </summary>
    private void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            (list[i], list[j]) = (list[j], list[i]);
        }
    }

    /// <summary>
    /// Depth-first search in hierarchy order using a case-sensitive substring match. The root
    /// itself is not tested. For example, "FWR.003" matches a child named "Wheel_FWR.003".
    /// </summary>
    private Transform FindChildByName(Transform root, string namePattern)
    {
        foreach (Transform child in root)
        {
            if (child.name.Contains(namePattern)) { return child; }
            var found = FindChildByName(child, namePattern);
            if (found != null) { return found; }
        }
        return null;
    }
    public ScreenFader screenFader;
    public GameObject loadingObj;

    string GetPolyFolder()
    {
        // The quality subfolder name used in car paths is chosen by DeviceQualityAdvisor.
        return DeviceQualityAdvisor.GetGaragePolyFolder();
    }

     /// <summary>
     /// Duration in seconds of the fade-in that follows the loading screen. It is private, so it
     /// does not appear in the Inspector.
     /// </summary>
     float startFadeDuration = 1f;
}
