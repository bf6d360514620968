using UnityEngine;
using System.IO;
using System.Collections.Generic;
using System.Collections;
using Photon.Pun;
using IxveTo;

/// <summary>
/// Scene-surviving singleton holding session state; the first instance to wake keeps the role and
/// later copies destroy themselves in Awake.
/// </summary>
public class GameSessionManager : MonoBehaviour
{
    public static GameSessionManager Instance { get; private set; }
    public static bool isLogEnabled = false;

    /// <summary>
    /// Read on every access, so it always reflects the platform's current persistent data folder.
    /// </summary>
    public string basePath
    {
        get { return Application.persistentDataPath; }
    }

    [Header("Onboarding Persistence")]
    public string driverName;
    public string nickName;
    public string playerState;
    public string drivingStyle;

    [Header("Car Selection")]
    public string selectedCarBundleName;
    public string selectedCarImageUrl;
    public string selectedCarID;
    public string selectedCarName;
    public int selectedCarYear;
    public string selectedCarDescription;

    [Header("Driver Selection")]
    public string selectedDriverBundleName;
    public string selectedDriverID;
    public string selectedDriverImageUrl;
    public string selectedDriverName;
    public int selectedDriverAge;
    public string selectedDriverDescription;
    public Sprite selectedDriverProfileSprite;
    public string selectedDriverProfileUrl;

    [Header("Freeplay Car Selection")]
    public string selectedFreeplayCarID;
    public string selectedFreeplayCarName;

    [Header("Freeplay Driver Selection")]
    public string selectedFreeplayDriverID;
    public string selectedFreeplayDriverName;

    [Header("Loading Screen Config")]
    public bool isLoadingTextOn;

    public const string DefaultTimeOfDay = "Sunset";
    public const string DefaultWeather = "Clear / Sunny";

    // Time of day and weather selected for the race.
    public string selectedTimeOfDay;
    public string selectedWeather;

    /// <summary>Tournament display name of the current race.</summary>
    public string currentTournamentName;

    /// <summary>0–360 compass heading.</summary>
    public int currentDegree;

    public int selectedTrackIndex;
    public bool isCarsAndDriverListInitial;
    public GameMode currentGameMode;
    public Dorrilix.TrackStudio.Runtime.DorrilixDeviceTier currentDeviceTier;

    public bool isTestGarage;

    public bool isTimeTrial;

    public bool isWindowMode;

    [Header("Spectator Mode Config")]
    public bool isSpectator;
    public bool isWebsiteMode;
    public bool isSpectatorLocal;
    public bool isGraceDisconnect;
    
    [Header("Flutter Side Config")]
    public bool isOfflineMode;

    public bool isAssetBundleMode;
    public int lapCount ;
    public bool isRaining = false;

    public string collegeID;
    public string collegeName;

    // Set true when the player pressed Leave from the race UI so that the menu
    // scene we transition to next releases the race bundles once it loads
    // (see OnMenuSceneLoadedAfterRace below).
    private bool _purgeRaceMemoryAfterLeave = false;

    public AssetBundle currentTrackTextureBundle;
    public AssetBundle currentTrackModelBundle;
    public AssetBundle currentTrackSceneBundle;
    private UnityEngine.Coroutine _trackLoadRoutine;

    [Header("Flow Flags")]
    public string toCarOrDriverGarage;
    public bool isGoToMytournament;
    public bool isGoToUpcoming;
    public bool isGoToLive;
    public bool isNewUserFlowActive;
    public NavigationDirector.UIScreen previousScreen;
    public BottomNavigationController.NavigationTab previousTab;
    public string gameSourceScreen;
    public bool returnToSourceScreen;
    public bool windowPopupOpenedFromDashboardCheckIn;
    public float tournamentTabScrollPosition;
    public string shareWinnerName;

    [Header("Free Play")]
    public string freePlayGameID;
    public string freePlayID;
    public string FreeplayUserDataId;
    public bool showFreePlayResultScreen;
    public bool isFreePlayTrackSkiped;
    public string selectedFreePlayMode;

    /// <summary>
    /// Overwrites an existing bundle under the same key without unloading the old one, while the
    /// debug name list stays free of duplicates.
    /// </summary>
    public void AddToRaceAssetBundleCache(string key, AssetBundle bundle)
    {
        raceAssetBundleCache[key] = bundle;
        if (!debugLoadedBundleNames.Contains(key))
        {
            debugLoadedBundleNames.Add(key);
        }
    }

    public void ClearRaceAssetBundleCache()
    {
        raceAssetBundleCache.Clear();
        debugLoadedBundleNames.Clear();
    }

    /// <summary>
    /// Cars are destroyed now, but bundle release waits for a menu scene to load, because the race
    /// scene may still reference those assets until then.
    /// </summary>
    public void RequestRaceMemoryPurgeAfterLeave()
    {
        DestroyRaceCarsAndClearPool();
        _purgeRaceMemoryAfterLeave = true;
    }

    /// <summary>
    /// Destroys all race cars in the scene and clears the bundle prefab pool.
    /// </summary>
    public void DestroyRaceCarsAndClearPool()
    {
        // Includes inactive cars so pooled or hidden ones are destroyed too; the null check covers
        // entries destroyed between the search and the loop.
        Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        for (int i = 0; i < allCars.Length; i++)
        {
            if (allCars[i] != null)
            {
                Destroy(allCars[i].gameObject);
            }
        }

        if (BundlePrefabPool.Instance != null)
        {
            BundlePrefabPool.Instance.ClearPool();
        }
    }

    // Registered on Awake. The handler only acts when a deferred memory release
    // has been requested and one of the menu/login scenes has loaded.
    void OnMenuSceneLoadedAfterRace(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        if (!_purgeRaceMemoryAfterLeave)
        {
            return;
        }

        // Only these three scene names release race memory; any other scene leaves the flag set
        // until one of them loads.
        if (scene.name != "MainMenuScene" && scene.name != "Lobby" && scene.name != "Launcher")
        {
            return;
        }

        _purgeRaceMemoryAfterLeave = false;
        StartCoroutine(UnloadRaceBundlesAndAssets());
    }

    /// <summary>
    /// Releases all asset bundles that were loaded for the race that just ended:
    /// the current track bundles and every bundle routed through
    /// <see cref="AddToRaceAssetBundleCache"/>.
    /// </summary>
    public IEnumerator UnloadRaceBundlesAndAssets()
    {
        // Wait one frame so the Destroy() calls from DestroyRaceCarsAndClearPool
        // have taken effect before we unload the bundles they were referencing.
        yield return null;

        // Passing true also destroys objects loaded from the track bundles, which is why this runs
        // only after leaving the race.
        UnloadPreviousTrackBundles(true);

        // The values are copied before the cache is cleared, so the loop unloads every bundle even
        // though the dictionary is emptied first.
        List<AssetBundle> snapshot = new List<AssetBundle>(raceAssetBundleCache.Values);
        ClearRaceAssetBundleCache();

        for (int i = 0; i < snapshot.Count; i++)
        {
            AssetBundle bundle = snapshot[i];
            // Skips entries whose bundle was already unloaded elsewhere, which Unity reports as
            // null.
            if (bundle == null) continue;
            try
            {
                // true = also unload objects instantiated from the bundle.
                bundle.Unload(true);
            }
            catch (System.Exception ex)
            {
                // One failed unload is logged and the loop moves on, so the remaining bundles are
                // still released.
                Debug.LogWarning("[RaceUnload] Failed to unload race bundle: " + ex.Message);
            }
        }

        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.ClearPendingRaceBundleLoads();
        }

        if (BundlePrefabPool.Instance != null)
        {
            BundlePrefabPool.Instance.ClearPool();
        }

        // Drop any unreferenced textures/meshes/audio clips left by the race bundles.
        yield return Resources.UnloadUnusedAssets();
        // Runs after the unused-asset sweep so the managed wrappers freed there are collected in
        // the same pass.
        System.GC.Collect();

        Debug.Log("[RaceUnload] Race track/car/driver memory released.");
    }

    public IEnumerator ReturnToMenuAfterRace(bool quitToFlutter)
    {
        // Snap back to portrait for the menu.
        Screen.autorotateToPortrait = true;
        Screen.autorotateToPortraitUpsideDown = false;
        Screen.autorotateToLandscapeLeft = false;
        Screen.autorotateToLandscapeRight = false;
        Screen.orientation = ScreenOrientation.Portrait;

        // Set before the menu scene loads so that scene can read it during its own startup.
        returnToSourceScreen = true;

        UnityEngine.AsyncOperation op = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainMenuScene");
        if (op != null)
        {
            while (!op.isDone)
            {
                yield return null;
            }
        }

        // Quitting waits until the menu scene has finished loading.
        if (quitToFlutter && CommunicationManager.Instance != null)
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }

    }

    /// <summary>
    /// True when the most recent <see cref="LoadTrackBundlesAndScene"/> completed
    /// successfully. Reset to false at the start of every load.
    /// </summary>
    public bool lastTrackLoadSucceeded { get; private set; }

    /// <summary>
    /// True from the moment <see cref="StartTrackLoad"/> begins until the
    /// spawned <see cref="LoadTrackBundlesAndScene"/> coroutine finishes.
    /// Blocks a second load from being triggered on top of one already in flight.
    /// </summary>
    public bool IsTrackLoadInProgress => _trackLoadRoutine != null;

    /// <summary>
    /// Releases the AssetBundles (texture, model and scene) from the previous track's load.
    /// </summary>
    public void UnloadPreviousTrackBundles(bool unloadLoadedObjects = false)
    {
        SafeUnload(ref currentTrackTextureBundle, unloadLoadedObjects);
        SafeUnload(ref currentTrackModelBundle, unloadLoadedObjects);
        SafeUnload(ref currentTrackSceneBundle, unloadLoadedObjects);
    }

    /// <summary>
    /// Takes the field by ref so the stored reference is nulled even when Unload throws; a second
    /// call is then a no-op.
    /// </summary>
    static void SafeUnload(ref AssetBundle bundle, bool unloadLoadedObjects)
    {
        if (bundle == null) return;
        try { bundle.Unload(unloadLoadedObjects); }
        catch (System.Exception ex)
        {
            Debug.LogWarning("[TrackUnload] Failed to unload bundle: " + ex.Message);
        }
        bundle = null;
    }

    /// <summary>
    /// Begins a track-bundle/scene load on <c>GameSessionManager</c>, which
    /// survives scene changes, rather than on the caller.
    /// <param name="identifier">Scene name to look for in the scene bundle.</param>
    /// <param name="texturePath">Texture bundle path.</param>
    /// <param name="trackPath">Track model bundle path.</param>
    /// <param name="scenePath">Track scene bundle path.</param>
    /// </summary>
    public UnityEngine.Coroutine StartTrackLoad(string identifier, string texturePath,
                                                string trackPath, string scenePath)
    {
        // A load already in flight wins: later calls get the running coroutine back, and their
        // arguments are ignored.
        if (_trackLoadRoutine != null)
        {
            return _trackLoadRoutine;
        }
        _trackLoadRoutine = StartCoroutine(
            LoadTrackBundlesAndScene(identifier, texturePath, trackPath, scenePath));
        return _trackLoadRoutine;
    }

    /// <summary>
    /// Disables the menu's active top-level GameObjects (everything except the
    /// loading screen root, the main camera and the ScreenCanvas) while a race
    /// scene is loading. Roots that were already inactive are not tracked, so
    /// the matching reactivation only re-enables what was turned off here.
    /// </summary>
    private readonly System.Collections.Generic.List<GameObject> _menuRootsDeactivatedForRace
        = new System.Collections.Generic.List<GameObject>();

    /// <summary>
    /// The list is cleared first, so calling this twice before a reactivation forgets the earlier
    /// set of roots.
    /// </summary>
    public void DeactivateMenuHubForRace()
    {
        _menuRootsDeactivatedForRace.Clear();

        UnityEngine.SceneManagement.Scene menu = UnityEngine.SceneManagement.SceneManager.GetSceneByName("MainMenuScene");
        // With no loaded menu scene nothing is disabled, and the later reactivation has nothing to
        // restore.
        if (!menu.IsValid() || !menu.isLoaded)
        {
            return;
        }

        GameObject loaderRoot = UiManager.Instance != null ? UiManager.Instance.GetLoadingScreen() : null;
        // The loading screen may sit deep in a hierarchy, so its whole top-level root is kept
        // active.
        Transform keepRoot = loaderRoot != null ? loaderRoot.transform.root : null;

        GameObject[] roots = menu.GetRootGameObjects();
        for (int i = 0; i < roots.Length; i++)
        {
            GameObject g = roots[i];
            if (g == null) continue;
            // Roots already inactive are not recorded, so reactivation will not switch on objects
            // the menu had hidden itself.
            if (!g.activeSelf) continue;
            if (keepRoot != null && g.transform == keepRoot) continue;
            if (g.name == "Main Camera") continue;
            if (g.name == "ScreenCanvas") continue;

            g.SetActive(false);
            _menuRootsDeactivatedForRace.Add(g);
        }
    }

    /// <summary>
    /// Re-enables the menu roots that <see cref="DeactivateMenuHubForRace"/> turned off.
    /// </summary>
    private void ReactivateMenuHubIfNeeded()
    {
        for (int i = 0; i < _menuRootsDeactivatedForRace.Count; i++)
        {
            var g = _menuRootsDeactivatedForRace[i];
            // Entries destroyed since they were disabled compare equal to null and are skipped.
            if (g != null) g.SetActive(true);
        }
        _menuRootsDeactivatedForRace.Clear();
    }

    /// <summary>
    /// Every exit path goes through EndTrackLoad, which clears _trackLoadRoutine; an early return
    /// without it would block all later loads.
    /// </summary>
    public IEnumerator LoadTrackBundlesAndScene(string identifier,
        string texturePath, string trackPath, string scenePath)
    {
        lastTrackLoadSucceeded = false;

        // Release the bundle currently shown by the car selection screen.
        if (CarSelectionScreenManager.Instance != null)
        {
            CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        }

        // Suspend the menu before anything else can fire.
        DeactivateMenuHubForRace();

        // Release the previous track's bundles BEFORE new bundles load.
        UnloadPreviousTrackBundles(false);

        // Lets the assets of the bundles just released be freed before the three new bundles take
        // up memory.
        yield return Resources.UnloadUnusedAssets();

        if (DatabaseManager.Instance == null)
        {
            Debug.LogError("[TrackLoad] DatabaseManager is missing.");
            EndTrackLoad(false);
            yield break;
        }

        AssetBundle textureBundle = null;
        AssetBundle modelBundle = null;
        AssetBundle sceneBundle = null;

        // The three loads run one after another, and each callback may leave its bundle null when
        // loading fails.
        yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(texturePath, (bundle) => textureBundle = bundle);
        yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(trackPath, (bundle) => modelBundle = bundle);
        yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(scenePath, (bundle) => sceneBundle = bundle);

        if (textureBundle == null)
        {
            Debug.LogError("Texture bundle failed");
            // On failure the bundles that did load are unloaded here, because they are not yet
            // stored in the current-track fields.
            UnloadIfLoaded(modelBundle);
            UnloadIfLoaded(sceneBundle);
            EndTrackLoad(false);
            yield break;
        }

        if (modelBundle == null)
        {
            Debug.LogError("Model bundle failed");
            UnloadIfLoaded(textureBundle);
            UnloadIfLoaded(sceneBundle);
            EndTrackLoad(false);
            yield break;
        }

        // A bundle that loads but holds no scenes is rejected too, because a scene can only be
        // loaded from a streamed scene bundle.
        if (sceneBundle == null || !sceneBundle.isStreamedSceneAssetBundle)
        {
            Debug.LogError("Scene bundle failed or is not a Streamed Scene");
            UnloadIfLoaded(textureBundle);
            UnloadIfLoaded(modelBundle);
            UnloadIfLoaded(sceneBundle);
            EndTrackLoad(false);
            yield break;
        }

        // Find the matching scene in the bundle.
        string[] scenePaths = sceneBundle.GetAllScenePaths();
        string foundSceneName = "";
        if (scenePaths != null)
        {
            for (int i = 0; i < scenePaths.Length; i++)
            {
                string nameInBundle = Path.GetFileNameWithoutExtension(scenePaths[i]);
                // Case-insensitive match against the caller-supplied key.
                if (nameInBundle.Equals(identifier, System.StringComparison.OrdinalIgnoreCase))
                {
                    foundSceneName = nameInBundle;
                    break;
                }
            }

            // If we couldn't find a direct match, fall back to first scene
            if (string.IsNullOrEmpty(foundSceneName) && scenePaths.Length > 0)
            {
                Debug.LogWarning("Scene matching '" + identifier + "' not found in bundle. Loading first available scene.");
                foundSceneName = Path.GetFileNameWithoutExtension(scenePaths[0]);
            }
        }

        // Also reached when GetAllScenePaths returns null or an empty array.
        if (string.IsNullOrEmpty(foundSceneName))
        {
            Debug.LogError("Scene bundle contains no scenes.");
            UnloadIfLoaded(textureBundle);
            UnloadIfLoaded(modelBundle);
            UnloadIfLoaded(sceneBundle);
            EndTrackLoad(false);
            yield break;
        }

        // Track the bundles so the next load can release them.
        currentTrackTextureBundle = textureBundle;
        currentTrackModelBundle = modelBundle;
        currentTrackSceneBundle = sceneBundle;

        Debug.Log("[TrackLoad] Loading Scene: " + foundSceneName + " from bundle.");

        UnityEngine.AsyncOperation loadOp = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(foundSceneName);
        if (loadOp == null)
        {
            Debug.LogError("[TrackLoad] LoadSceneAsync returned null.");
            // The bundles are already in the current-track fields at this point, so they are
            // released through them.
            UnloadPreviousTrackBundles(false);
            EndTrackLoad(false);
            yield break;
        }

        yield return loadOp;

        // Success is reported only after the scene load finishes, not when it starts.
        EndTrackLoad(true);
    }

    /// <summary>
    /// Single exit for a track-bundle load attempt: records success/failure,
    /// hides the loading screen, and runs the failure recovery when needed.
    /// </summary>
    private void EndTrackLoad(bool succeeded)
    {
        lastTrackLoadSucceeded = succeeded;
        // Clearing the handle lets IsTrackLoadInProgress report false and allows StartTrackLoad to
        // begin a new load.
        _trackLoadRoutine      = null;
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        if (!succeeded)
        {
            NotifyIfTrackLoadFailed();
        }
    }

    private static void UnloadIfLoaded(AssetBundle bundle)
    {
        if (bundle != null)
        {
            bundle.Unload(false);
        }
    }

    /// <summary>
    /// Recovery hook for a track bundle/scene load that did <b>not</b> set
    /// <see cref="GameSessionManager.lastTrackLoadSucceeded"/>.
    /// Hides the loading indicators, re-activates the menu roots that were
    /// disabled for the race and re-enables the start race button.
    /// </summary>
    public void NotifyIfTrackLoadFailed()
    {
        // Does nothing after a successful load, so callers may invoke it without checking the
        // result first.
        if (lastTrackLoadSucceeded) { return; }

        isLoadingTextOn = false;
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetRejoinLoadingBar(false);
        }

        ReactivateMenuHubIfNeeded();

        TrackDetailController.Instance?.ReenableStartRaceButton();

        MainUtility mu = FindFirstObjectByType<MainUtility>(FindObjectsInactive.Include);
        if (mu != null && mu.Loading != null)
        {
            mu.Loading.SetActive(false);
        }
    }

    void Awake()
    {
        Debug.Log("Log Enabled : " + CONTROLLER.isLogEnabled);
        // Applies the log setting on every Awake, including duplicates that go on to destroy
        // themselves.
        Debug.unityLogger.logEnabled = CONTROLLER.isLogEnabled;
        Debug.Log(string.Format("[AppInitializer] Logging status enabled: {0}", CONTROLLER.isLogEnabled));

        if (GameSessionManager.Instance != null && GameSessionManager.Instance != this)
        {
            Destroy(gameObject); // Destroy duplicate
            return;
        }

        Instance = this;
        // DontDestroyOnLoad works only on root objects, so the object is detached from its parent
        // first.
        transform.parent = null;
        DontDestroyOnLoad(gameObject);

        // Registered once on the surviving GameSessionManager.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnMenuSceneLoadedAfterRace;

        ApplyPhotonRatesForCurrentBand();
    }

    private void OnDestroy()
    {
        if (GameSessionManager.Instance == this)
        {
            // Only the registered instance unsubscribes; a duplicate destroyed in Awake never
            // subscribed.
            UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnMenuSceneLoadedAfterRace;
        }
    }

    /// <summary>
    /// Sets PhotonNetwork.SendRate / SerializationRate from
    /// <see cref="DeviceQualityAdvisor.GetPhotonRates"/>.
    /// </summary>
    public static void ApplyPhotonRatesForCurrentBand()
    {
        int send, serialization;
        DeviceQualityAdvisor.GetPhotonRates(out send, out serialization);
        PhotonNetwork.SendRate = send;
        PhotonNetwork.SerializationRate = serialization;
        Debug.Log(string.Format(
            "[GraphicsSettings] Photon rates -> SendRate={0}, SerializationRate={1}",
            send, serialization));
    }

    private void Start()
    {
        // Restore persisted preferences and selections after a restart.
        controlsCount = PlayerPrefs.GetInt("ControlType", 1);

        // Missing keys read as empty strings and overwrite the field's initial value.
        userID = PlayerPrefs.GetString("user_id");
        driverName = PlayerPrefs.GetString("Player_Name");
        nickName = PlayerPrefs.GetString("Player_NickName");
        drivingStyle = PlayerPrefs.GetString("Player_DrivingStyle");

        selectedDriverName = PlayerPrefs.GetString("Selected_DriverName");
        selectedCarName = PlayerPrefs.GetString("Selected_CarName");
        selectedCarDescription = PlayerPrefs.GetString("Selected_CarDescription");
        selectedCarImageUrl = PlayerPrefs.GetString("Selected_CarURL");
        selectedDriverImageUrl = PlayerPrefs.GetString("Selected_DriverURL");
        selectedDriverProfileUrl = PlayerPrefs.GetString("Player_ProfileURL");
        selectedDriverDescription = PlayerPrefs.GetString("Selected_DriverDescription");
    }

    // ---- Avatar Persistent Cache -----------------------------------------
    // Non-blocking download queue that keeps player avatars in RAM.
    // ------------------------------------------------------------------------
    private System.Collections.Generic.Dictionary<string, Sprite> avatarCache =
        new System.Collections.Generic.Dictionary<string, Sprite>();

    public bool HasAvatar(string userId)
    {
        return avatarCache.ContainsKey(userId);
    }

    public Sprite GetAvatar(string userId)
    {
        avatarCache.TryGetValue(userId, out Sprite s);
        return s;
    }

    /// <summary>
    /// Starts a non-blocking coroutine on GameSessionManager that downloads
    /// and caches avatars for every player in the list.
    /// </summary>
    public void DownloadAvatars(System.Collections.Generic.List<GameData.ParticipantData> participants,
                                System.Action onSuccess,
                                System.Action onFailure)
    {
        StartCoroutine(DownloadAvatarsCoroutine(participants, onSuccess, onFailure));
    }

    private System.Collections.IEnumerator DownloadAvatarsCoroutine(
        System.Collections.Generic.List<GameData.ParticipantData> participants,
        System.Action onSuccess,
        System.Action onFailure)
    {
        foreach (var p in participants)
        {
            // Participants without an ID or a URL are skipped quietly and do not count as
            // failures.
            if (string.IsNullOrEmpty(p.player_id) || string.IsNullOrEmpty(p.avatar_url)) continue;
            // Cached players are skipped, so repeat calls only fetch new avatars; a failed fetch
            // is tried again next time.
            if (avatarCache.ContainsKey(p.player_id)) continue; // already cached

            using (var req = UnityEngine.Networking.UnityWebRequestTexture.GetTexture(p.avatar_url))
            {
                yield return req.SendWebRequest();

                if (req.result != UnityEngine.Networking.UnityWebRequest.Result.Success)
                {
                    // onFailure is never invoked; onSuccess runs once the list is done, even when
                    // every download failed.
                    Debug.LogError("[AvatarDownload] Failed for " + p.player_id + " → " + req.error);
                    // Non-fatal. Keep going.
                    continue;
                }

                Texture2D tex = UnityEngine.Networking.DownloadHandlerTexture.GetContent(req);
                tex.name = "Avatar_" + p.player_id;
                Sprite sprite = Sprite.Create(tex,
                    new Rect(0, 0, tex.width, tex.height),
                    new Vector2(0.5f, 0.5f));

                // Each sprite owns its texture, so ClearAvatarCache destroys both.
                avatarCache[p.player_id] = sprite;
            }
        }

        onSuccess?.Invoke();
    }

    /// <summary>
    /// Clears all cached avatars and destroys their textures.
    /// </summary>
    public void ClearAvatarCache()
    {
        Debug.Log("🧹 Clearing Avatar Cache from RAM...");
        foreach (var sprite in avatarCache.Values)
        {
            if (sprite != null)
            {
                if (sprite.texture != null)
                {
                    Destroy(sprite.texture);
                }
                Destroy(sprite);
            }
        }
        avatarCache.Clear();
        // The returned operation is not awaited, so the unload finishes in the background after
        // this call returns.
        Resources.UnloadUnusedAssets();
    }

    public void SetSelectedFreePlay(string gameID, string selectedFreePlayID)
    {
        // Selecting free play clears the tournament, so only one of the two modes is active at a
        // time.
        tournamentID = null;
        freePlayGameID = gameID;
        freePlayID = selectedFreePlayID;
    }

    /// <summary>
    /// Clears the Free Play selection from GameSessionManager.
    /// </summary>
    public void ClearSelectedFreePlay()
    {
        // Only freePlayID is cleared; freePlayGameID keeps its value.
        freePlayID = null;
    }

    public string GetActiveFreePlayAssetID()
    {
        // Empty and whitespace-only IDs are returned as null, so callers need a single null check.
        if (!string.IsNullOrWhiteSpace(freePlayID))
        {
            return freePlayID;
        }

        return null;
    }

    /// <summary>
    /// Clears the user's session data.
    /// </summary>
    public void ResetSession()
    {
        ClearAvatarCache();
        menuPlayerName      = "";
        menuAvatarURL       = "";
        menuTeamName        = "";
        menuPlayerDisplayID = "";
        menuCountry         = "";
        menuCountryCode     = "";
        menuCountryImage    = null;
        menuUnreadNotificationCount = 0;

        // User
        teamID         = "DefaultRoom";
        driverName     = "";
        nickName       = "";
        playerState    = "";
        drivingStyle   = "";

        // Car
        selectedCarBundleName = "";
        selectedCarImageUrl   = "";
        selectedCarID         = "";
        selectedCarName       = "";
        selectedCarYear       = 0;
        selectedCarDescription = "";

        // Driver
        selectedDriverBundleName = "";
        selectedDriverID         = "";
        selectedDriverImageUrl   = "";
        selectedDriverName       = "";
        selectedDriverAge        = 0;
        selectedDriverDescription = "";
        selectedDriverProfileSprite = null;
        selectedDriverProfileUrl  = "";
        
        // Navigation Flags
        isNewUserFlowActive = false;
    }

    public string isEnterInputfieldInLogin = "";

    // New Driver Registration
    public string selectedDriverGender = "male";

    [Header("Training / Season Selection")]
    public string trainingCar = "";
    public string trainingDriver = "";

    // For Multiplayer
    [Header("Multiplayer Config")]
    public bool allowAI = true;
    public string multiDeviceLoginErrorMessage = "";
    public bool allowDynamicTextureAssignment = true;
    public string fromFlutterScreen = "DefaultScene";
    public string fromUnityScreen = "DefaultScene";
    public string flutterMode = "DefaultScene";

    // For Pre-Race
    [Header("Race Settings")]
    public string track = "Level 1";
    public string terrainType = "Asphalt";
    public int maxWinners = 5;
    // Seeded from PlayerPrefs("ControlType") on app start.
    public int controlsCount = 1;

    public int time = 3;

    [Header("User Config")]
    public string userID = "Player";
    public string otherPlayerProfileId = "OtherPlayerProfile";
    public string teamID = "DefaultRoom";
    public string playerName = "George";
    public string player_DisplayId = "";
    public string matchID = "DefaultRoom";
    public string tournamentID = "DefaultRoom";
    public string tournamentMode = "";
    public string formatType = "DefaultRoom";
    public string categoryID = "DefaultRoom";
    public string stageID = "DefaultRoom";
    public string stageType = "";
    public string selectedSquadPlayerId = "";

    public string tournamentName = "";

    // For UI
    public string bannerImage = "";
    public string tournamentLogo = "";
    public string tournamentStatus = "";
    public string tournamentStartDate = "";
    public string tournamentEndDate = "";

    public int gameSound = 1;
    public int gameMusic = 1;

    // For camera Setting
    public int rear_camera = 1;
    public int player_name = 1;
    public int minimap = 1;
    public int fullmap = 1;
    public int speedometer = 1;
    public int leaderboard = 1;
    public string language = "en";

    // For Save User account
    public string QuickPlayuserID = "";
    public string QuickPlaytournamentID = "";
    public string QuickPlaymatchID = "";
    public string QuickPlaystageID = "";

    // Bundles loaded for the current race, released after leaving the race.
    public System.Collections.Generic.Dictionary<string, AssetBundle> raceAssetBundleCache =
        new System.Collections.Generic.Dictionary<string, AssetBundle>();
    [SerializeField]
    private System.Collections.Generic.List<string> debugLoadedBundleNames =
        new System.Collections.Generic.List<string>();

    // Asset bundle state
    [Header("Update Flags")]
    public bool isCarUpdateNeeded;
    public bool isDriverUpdateNeeded;
    public bool isTrackUpdateNeeded;

    public string viewResultTargetInitialTab = "ViewResult";
    
    // Source flag for "View Result" navigation
    [Header("View Result Navigation")]
    public string viewResultNavigationSource = "";
    
    // Download Asset Screen Navigation Tracking
    [Header("Download Asset Navigation")]
    public string downloadAssetNavigationSource = "";
    public string downloadAssetTournamentID = "";
    public string downloadAssetFreePlayID = "";
    public string downloadAssetTournamentVersion = "";
    public string downloadAssetFreePlayVersion = "";
    public string downloadAssetTrackID = "";
    public string downloadAssetTrackVersion = "";
    
    // Menu UI Profile Details
    [Header("Menu Profile Details")]
    public string menuPlayerName      = "";
    public string menuTeamName        = "";
    public string menuPlayerDisplayID = "";
    public string menuCountry         = "";
    public string menuAvatarURL       = "";
    public string menuCountryCode     = "";
    public Sprite menuCountryImage;
    public int    menuUnreadNotificationCount;

    #region Server Terms
    public string serverMode = "";
    public string serverValue = "";
    public string serverName = "";
    public bool isAppStartupSequenceRunning = true;
    public bool isRegisterFromViewInfoScreen;
    public bool isNotifymeFromViewInfoScreen;

    #endregion
    
    public string isTeamProfileClicked = "";
    public string otherPlayerProfileTeamID = "";
    public string fromRegisterSuccessPopup = "";
}
