/*
 * Moves the game from menus into a race. The quick-play handlers set the game mode and call
 * StartGameSession. For training or practice that schedules LoadTrackScene after four seconds;
 * otherwise it fetches participants by match ID, stores the track name, then calls it.
 * LoadTrackScene refreshes the participant list, then starts default free-play assets, loads a
 * scene by name, or resolves bundle paths for GameSessionManager.StartTrackLoad.
 * RefreshParticipantsAndLoadCars separately clears the prefab pool and registers one car prefab
 * per participant, while isLoadingTrack blocks overlapping track loads until each path resets it.
 */
using System;
using System.Collections;
using System.IO;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;

public class MainUtility_Script : MonoBehaviour
{
    public static MainUtility_Script Instance { get; private set; }

    /// <summary>
    /// Set once LoadTrackScene passes its guard. Every exit path clears it again, including the
    /// failed participant fetch and the null-manager returns; the bundle path clears it only when
    /// RunTrackLoadThenClearFlag finishes. While it is true, further LoadTrackScene calls are
    /// ignored.
    /// </summary>
    private bool isLoadingTrack;

    void Awake()
    {
        // The first instance to wake becomes Instance; any later one destroys its whole
        // GameObject, not just this component.
        if (Instance == null) { Instance = this; }
        else { Destroy(gameObject); }
    }

    /// <summary>
    /// Coroutine that rebuilds the car prefab pool for the current V2 participant list. It returns
    /// no value, so callers learn the outcome only through onSuccess or onFailure.
    /// </summary>
    public IEnumerator RefreshParticipantsAndLoadCars(Action onSuccess, Action onFailure)
    {
        Debug.Log("🚀 [MainUtility] RefreshParticipantsAndLoadCars STARTED.");

        // ✅ STEP 0: IMMEDIATE POOL CLEAR (BEFORE any loads or waits)
        if (BundlePrefabPool.Instance != null)
        {
            // Clearing first drops prefabs from any earlier race, so the HasPrefab checks below
            // can only skip keys registered during this run.
            BundlePrefabPool.Instance.pool.Clear();
            GameSessionManager.Instance.ClearRaceAssetBundleCache(); // Also clear bundle cache to be safe
            Debug.Log("🧹 [MainUtility] BundlePrefabPool cleared.");
        }
        else
        {
            onFailure?.Invoke();
            yield break;
        }

        // ✅ STEP 1: Validate participant data (V2)

        if (UiManager.Instance != null)
        {
            // Any missing link in the V2 participant chain ends the refresh: the loading screen is
            // hidden and onFailure runs.
            if (GameData.Instance == null || GameData.Instance.getParticipantDetailsV2 == null ||
                GameData.Instance.getParticipantDetailsV2.data == null ||
                GameData.Instance.getParticipantDetailsV2.data.participants == null)
            {
                Debug.LogError("❌ Participant data is NULL");
                if (UiManager.Instance != null) UiManager.Instance.SetLoadingScreen(false);
                onFailure?.Invoke();
                yield break;
            }
        }

        var participants = GameData.Instance.getParticipantDetailsV2.data.participants;
        bool criticalError = false;
        // Compared with each participant's player_id to decide whether that car uses the opponent
        // variant.
        string myUserID = GameSessionManager.Instance.userID;

        // Collect unique asset identifiers
        System.Collections.Generic.HashSet<string> uniqueAssetIdentifiers = new System.Collections.Generic.HashSet<string>();
        // The sets remove duplicates, so a car bundle or texture shared by several participants is
        // requested only once in this preload phase.
        System.Collections.Generic.HashSet<string> uniqueCarTextureNames = new System.Collections.Generic.HashSet<string>();
        System.Collections.Generic.HashSet<string> uniqueDriverTextureNames = new System.Collections.Generic.HashSet<string>();
        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            foreach (var p in participants)
            {
                if (p != null && p.selected_car != null)
                {
                    bool isOpponentRemote = (p.player_id != myUserID);
                    // Use hardcoded Core_ prefix for the car model bundle
                    string baseIdentifier = $"Core_{p.selected_car.bundle_name}";
                    // Same suffix rule as LoadCarFromDiskToPool, so both build the same
                    // identifier. For bundle_name "X1", the local player gives "Core_X1" and
                    // another player gives "Core_X1_Opponent". In spectator mode every car gives
                    // "Core_X1_Spectator", whatever the opponent flag.
                    if (!GameSessionManager.Instance.isSpectator)
                    {
                        if (isOpponentRemote)
                        {
                            baseIdentifier += "_Opponent"; // Apply suffix for matching Core assets
                        }
                    }
                    else
                    {
                        baseIdentifier += "_Spectator";
                    }
                    uniqueAssetIdentifiers.Add(baseIdentifier);
                    if (!string.IsNullOrEmpty(p.selected_car.car_name))
                        uniqueCarTextureNames.Add(p.selected_car.car_name);
                    if (p.driver != null && !string.IsNullOrEmpty(p.driver.driver_name))
                        uniqueDriverTextureNames.Add(p.driver.driver_name);
                }
            }

            // Pre-load shared assets first to prevent delays during loop
            string preloadTourneyID = null;
            string preloadFreePlayID = null;
            // Time trial and hot lap training scope lookups by the free-play asset ID; every other
            // mode, Practice included, uses the tournament ID.
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial && GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                preloadTourneyID = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                preloadFreePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }

            // Load car model bundles from disk/cache
            foreach (string identifier in uniqueAssetIdentifiers)
            {
                // Car model paths never get a tournament ID, only the free-play ID, matching the
                // car bundle lookup in LoadCarFromDiskToPool.
                string modelPath = DatabaseManager.Instance.GetGameAssetPath(identifier, DatabaseManager.CAT_ID_CARS, null, preloadFreePlayID);
                if (!string.IsNullOrEmpty(modelPath))
                {
                    AssetBundle b = null;
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(modelPath, (bundle) => { b = bundle; });
                }
            }
            // Load car texture bundles from disk/cache
            foreach (string textureName in uniqueCarTextureNames)
            {
                // Same normalisation as LoadCarFromDiskToPool: lowercase, with spaces and dots
                // turned into underscores, so "Falcon GT 2.0" becomes "falcon_gt_2_0".
                string textureKey = textureName.ToLower().Replace(" ", "_").Replace(".", "_");
                string texturePath = DatabaseManager.Instance.GetGameAssetPath(textureKey, DatabaseManager.CAT_ID_TEXTURES, preloadTourneyID, preloadFreePlayID);
                if (!string.IsNullOrEmpty(texturePath))
                {
                    AssetBundle b = null;
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(texturePath, (bundle) => { b = bundle; });
                }
            }
            foreach (string driverTextureName in uniqueDriverTextureNames)
            {
                // Driver texture names are passed as-is, without the lowercase and underscore
                // normalisation applied to car textures.
                string driverPath = DatabaseManager.Instance.GetGameAssetPath(driverTextureName, DatabaseManager.CAT_ID_DRIVER_TEXTURES, preloadTourneyID, preloadFreePlayID);
                if (!string.IsNullOrEmpty(driverPath))
                {
                    AssetBundle b = null;
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(driverPath, (bundle) => { b = bundle; });
                }
            }
        }

        // Runs in both asset-bundle and Resources mode; each participant with a selected car gets
        // one prefab stored under its car name plus player ID.
        foreach (var participant in participants)
        {
            if (participant != null && participant.selected_car != null)
            {
                Debug.Log("Bundle Car : + " + participant.selected_car);

                string carName = participant.selected_car.car_name;
                string bundleName = participant.selected_car.bundle_name;
                string pID = participant.player_id;
                bool isOpponentRemote = (pID != myUserID);
                // For example, car "Falcon GT" for player "42" gives "Falcon GT_42". This must
                // equal the poolKey both loaders build, or the check after loading fails.
                string uniqueKey = carName + "_" + pID;

                // A key already present, such as a repeated entry with the same car and player, is
                // skipped without loading.
                if (BundlePrefabPool.Instance.HasPrefab(uniqueKey))
                {
                    Debug.Log($"⏩ {uniqueKey} already in pool, skipping load.");
                    continue;
                }

                //  LOAD LOGIC (From Downloads or Resources)
                if (GameSessionManager.Instance.isAssetBundleMode)
                {
                    // passing the needed assets to the coroutine
                    yield return LoadCarFromDiskToPool(
                        bundleName,
                        carName,
                        isOpponentRemote,
                        pID,
                        participant.driver?.driver_name
                    );
                }
                else
                {
                    // Neither loader reports failure to this method; success is judged only by
                    // whether the key is in the pool afterwards.
                    yield return LoadCarFromResourcesToPool(bundleName, carName, isOpponentRemote, pID);
                }
                //  VERIFY
                if (!BundlePrefabPool.Instance.HasPrefab(uniqueKey))
                {
                    // The first missing prefab stops the loop, so later participants are not
                    // loaded and onFailure runs instead of onSuccess.
                    Debug.LogError($"❌ [Check] {uniqueKey} NOT found after load!");
                    criticalError = true;
                    break;
                }
            }
        }

        // Hidden before either callback runs, whether loading succeeded or not.
        if (UiManager.Instance != null) UiManager.Instance.SetLoadingScreen(false);

        if (criticalError)
        {
            if (onFailure != null) onFailure.Invoke();
        }
        else
        {
            // Trigger preparation of high-fidelity preview assets before rejoin/race
            if (CarPreviewManager.Instance != null)
            {
                // Runs only on the success path, and before onSuccess.
                CarPreviewManager.Instance.SetGameStarting();
            }
            if (onSuccess != null) onSuccess.Invoke();
        }
    }

    /// <summary>
    /// Loads one participant's car from asset bundles. It awaits the car texture bundle and the
    /// driver texture bundle, then opens the core car bundle and registers a GameObject from it
    /// under prefabName_pID. Failures are only logged, which leaves the pool without that key for
    /// the caller's check to catch.
    /// </summary>
    IEnumerator LoadCarFromDiskToPool(string carIdentifier, string prefabName, bool isOpponent, string pID, string driverName)
    {
        Debug.Log($"🔄 [DiskToPool] Syncing Car: {prefabName} (Using Core Mesh) for Player: {pID}");

        string poolKey = $"{prefabName}_{pID}";
        // Repeats the caller's pool check, so a direct call for a key already in the pool does
        // nothing.
        if (BundlePrefabPool.Instance.HasPrefab(poolKey))
        {
            Debug.Log($"✅ [DiskToPool] {poolKey} already in Pool. Skipping logic.");
            yield break;
        }

        string cleanName = prefabName.ToLower().Replace(" ", "_").Replace(".", "_");
        string textureAssetName = cleanName;
        string qualitySuffix = GetQualitySuffix();
        // Spectator mode takes precedence over the opponent flag, as in the preload identifiers of
        // RefreshParticipantsAndLoadCars.
        string hardcodedCoreBundle = $"Core_{carIdentifier}";
        if (!GameSessionManager.Instance.isSpectator)
        {
            if (isOpponent)
            {
                hardcodedCoreBundle += "_Opponent";
            }
        }
        else
        {
            hardcodedCoreBundle += "_Spectator";
        }
        string tourneyID = null;
        string freePlayID = null;

        if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial && GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
        {
            tourneyID = GameSessionManager.Instance.tournamentID;
        }
        else
        {
            freePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
        }

        // Texture and driver bundles are awaited before the car bundle is opened, so they are
        // already loaded when the car asset is pulled from it.
        string texPath = DatabaseManager.Instance.GetGameAssetPath(textureAssetName, DatabaseManager.CAT_ID_TEXTURES, tourneyID, freePlayID);
        if (!string.IsNullOrEmpty(texPath))
        {
            AssetBundle carTextureBundle = null;
            yield return DatabaseManager.Instance.GetOrLoadCachedBundle(texPath, (bundle) => { carTextureBundle = bundle; });
        }

        if (!string.IsNullOrEmpty(driverName))
        {
            string driverTextureName = driverName;

            string driverPath = DatabaseManager.Instance.GetGameAssetPath(driverTextureName, DatabaseManager.CAT_ID_DRIVER_TEXTURES, tourneyID, freePlayID);

            if (!string.IsNullOrEmpty(driverPath))
            {
                AssetBundle driverTextureBundle = null;
                yield return DatabaseManager.Instance.GetOrLoadCachedBundle(driverPath, (bundle) => { driverTextureBundle = bundle; });
            }
        }

        string assetID = hardcodedCoreBundle;
        string carBundlePath = DatabaseManager.Instance.GetGameAssetPath(assetID, DatabaseManager.CAT_ID_CARS, null, freePlayID);

        // Only a missing car path aborts; a missing texture or driver path above is simply
        // skipped.
        if (string.IsNullOrEmpty(carBundlePath))
        {
            Debug.LogError($"❌ [DiskToPool] Failed to resolve paths for: {prefabName}");
            yield break;
        }

        AssetBundle carBundle = null;
        yield return DatabaseManager.Instance.GetOrLoadCachedBundle(carBundlePath, (bundle) => { carBundle = bundle; });

        if (carBundle != null)
        {
            string gameAssetName = $"Game_{prefabName}";
            // Names are tried in order: "Game_" plus the car name, then the bare car name, then
            // "Game_Car". For "Falcon GT" that is "Game_Falcon GT", "Falcon GT", then "Game_Car".
            AssetBundleRequest assetReq = carBundle.LoadAssetAsync<GameObject>(gameAssetName);
            yield return assetReq;

            if (assetReq.asset == null)
            {
                assetReq = carBundle.LoadAssetAsync<GameObject>(prefabName);
                yield return assetReq;
            }
            if (assetReq.asset == null)
            {
                assetReq = carBundle.LoadAssetAsync<GameObject>("Game_Car");
                yield return assetReq;
            }
            if (assetReq.asset != null)
            {
                BundlePrefabPool.Instance.RegisterPrefab(poolKey, assetReq.asset as GameObject);
                Debug.Log($"✅ [Pool] Registered Prefab with Unique ID: {poolKey}");
            }
            else
            {
                Debug.LogError($"❌ [Pool] Could not find asset '{prefabName}' inside bundle!");
            }
        }
        else
        {
            Debug.LogError($"❌ [CarBundle] Critical failure: carBundle is null for bundle path {carBundlePath}");
        }
    }

    /// <summary>
    /// Resources counterpart of the disk loader, with the role encoded in the folder name. Bundle
    /// "X1" gives "Core_X1_Car" for the local player and "Core_X1_Opponent_Car" for others. In
    /// spectator mode it gives "Core_X1_Car_Spectator", so here the spectator suffix follows
    /// "_Car".
    /// </summary>
    IEnumerator LoadCarFromResourcesToPool(string bundleName, string carName, bool isOpponent, string pID)
    {
        string poolKey = $"{carName}_{pID}";
        // The quality folder comes from DeviceQualityAdvisor and depends on whether the car is an
        // opponent.
        string resourceQ = GetResourceQualitySuffix(isOpponent);
        string folderName;
        if (GameSessionManager.Instance.isSpectator)
        {
            folderName = "Core_" + bundleName + "_Car_Spectator";
        }
        else if (isOpponent)
        {
            folderName = "Core_" + bundleName + "_Opponent_Car";
        }
        else
        {
            folderName = "Core_" + bundleName + "_Car";
        }
        // For example "Cars/Core_X1_Opponent_Car/{quality}/Core_X1_Opponent_Car/Game_Car", with
        // the folder name appearing on both sides of the quality folder.
        string resourcePath = $"Cars/{folderName}/{resourceQ}/{folderName}/Game_Car";

        Debug.Log($"🚀 [Resources Pool] Attempting Load: {resourcePath}");
        ResourceRequest request = Resources.LoadAsync<GameObject>(resourcePath);
        yield return request;

        if (request.asset == null)
        {
            Debug.LogWarning($"⚠\uFE0F [Resources Pool] Path failed, trying fallback...");
            // The fallback ignores role and quality and uses the car name directly, e.g.
            // "Cars/Falcon GT/Game_Car".
            string fallbackPath = $"Cars/{carName}/Game_Car";
            request = Resources.LoadAsync<GameObject>(fallbackPath);
            yield return request;
        }

        if (request.asset != null)
        {
            BundlePrefabPool.Instance.RegisterPrefab(poolKey, request.asset as GameObject);
            Debug.Log($"✅ [Resources Pool] Registered: {poolKey}");
        }
        else
        {
            Debug.LogError($"❌ [Resources Pool] CRITICAL: Could not find car in Resources. Ensure it is in a folder named 'Resources' and path matches: {resourcePath}");
        }
    }

    public void QuickPlayHotLapButtonClicked()
    {
        // GuardInternetConnection receives this same handler; when it returns false, nothing
        // further happens here.
        if (!UiManager.Instance.GuardInternetConnection(QuickPlayHotLapButtonClicked)) return;
        Debug.Log("QuickPlayCalled");
        GameSessionManager.Instance.isLoadingTextOn = true;
        UiManager.Instance.SetRejoinLoadingBar(true);
        SoundManager.Instance.PlayClick();

        // StartGameSession reads this mode, so it must be set before the call; quick race modes
        // take the online participant-fetch path.
        GameSessionManager.Instance.currentGameMode = GameMode.QuickRace_HotLap;
        StartGameSession();
    }

    /// <summary>
    /// Can be reached directly, from StartGameSession's participant callback, or from the
    /// four-second Invoke for training modes. The steps run in order: evict images, check the
    /// reentrancy flag, check GameSessionManager, then fetch participants.
    /// </summary>
    public void LoadTrackScene()
    {
        // Evict dashboard-only images before loading the track.
        if (DashBoardUIScript.Instance != null)
        {
            // This runs ahead of the reentrancy check, so a duplicate call that is then ignored
            // still evicts these images.
            DashBoardUIScript.Instance.EvictDashboardOnlyImages();
        }

        // 🛡️ REENTRANCY GUARD: Prevent multiple concurrent calls to LoadTrackScene
        if (isLoadingTrack)
        {
            Debug.LogWarning("⚠️ [MainUtility] LoadTrackScene called while a track load is already in progress. Ignoring duplicate call.");
            return;
        }
        isLoadingTrack = true;

        if (GameSessionManager.Instance == null)
        {
            isLoadingTrack = false;
            return;
        }

        // The fetch result decides whether the load continues; without the controller the load
        // goes ahead on whatever participant data GameData already holds.
        if (GetParticipantsListAPIController.Instance != null)
        {
            GetParticipantsListAPIController.Instance.APIforGetParticipantsListing((isSuccess) =>
            {
                if (isSuccess)
                    ContinueLoadTrackSceneAfterParticipantsFetch();
                else
                {
                    Debug.LogWarning("⚠️ [MainUtility] GetParticipantsListing V2 failed. Aborting track load.");
                    // Clearing the flag here lets a later call try the load again.
                    isLoadingTrack = false;
                }
            }, false, false);
        }
        else
        {
            ContinueLoadTrackSceneAfterParticipantsFetch();
        }
    }

    private void ContinueLoadTrackSceneAfterParticipantsFetch()
    {
        string trackID = "";
        string tournamentID = null;
        if (GameSessionManager.Instance == null)
        {
            isLoadingTrack = false;
            return;
        }

        // With default assets enabled, training and practice modes skip track lookup entirely:
        // DefaultAssetManager loads free-play assets and the default track scene, and the flag is
        // cleared at once.
        if ((GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
             GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
             GameSessionManager.Instance.currentGameMode == GameMode.Practice) &&
            DefaultAssetManager.Instance != null &&
            DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            GameData.Instance?.ClearPreGameplayData(); // Remove stale data from previous match
            DefaultAssetManager.Instance.LoadDefaultAssetsForFreePlay();
            DefaultAssetManager.Instance.LoadDefaultTrackScene();
            isLoadingTrack = false;
            return;
        }

        // A null session track becomes empty, which the alias check below turns into "spacircuit".
        trackID = GameSessionManager.Instance.track ?? "";
        // Spaces are stripped, e.g. "Level 1" becomes "Level1". The "Level 1" alias check further
        // down therefore reads the unstripped session track.
        trackID = trackID.Replace(" ", "");

        // ✅ Snapshot settings for Rejoin support (Multiplayer AND Tournament Solo)
        if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap &&
            GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial &&
            GameSessionManager.Instance.currentGameMode != GameMode.Practice)
        {
            var pData = GameData.Instance?.getParticipantDetailsV2?.data;
            var settings = pData?.track_settings;

            // Missing settings fall back to "Sunset", "Clear / Sunny" and a temperature of 0.
            GameSessionManager.Instance.selectedTimeOfDay = !string.IsNullOrEmpty(settings?.track_type) ? settings.track_type : "Sunset";
            GameSessionManager.Instance.selectedWeather = !string.IsNullOrEmpty(settings?.weather) ? settings.weather : "Clear / Sunny";
            GameSessionManager.Instance.currentTournamentName = pData?.tournament_name;
            GameSessionManager.Instance.currentDegree = settings?.temperature ?? 0;
        }

        // Clear historical data from GameData so HUD doesn't initialize with "dirty" data
        GameData.Instance?.ClearPreGameplayData();

        // For example, "", "F_Track_1", a session track of "Level 1" or "SPACIRCUIT" all become
        // "spacircuit"; any other ID passes through with only its spaces removed.
        if (string.IsNullOrEmpty(trackID) || trackID == "F_Track_1" || GameSessionManager.Instance.track == "Level 1" || trackID.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
        {
            trackID = "spacircuit";
        }

        // Same mode test as the settings snapshot: only modes other than training and practice
        // pass a tournament ID on.
        if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap &&
            GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial &&
            GameSessionManager.Instance.currentGameMode != GameMode.Practice)
        {
            tournamentID = GameSessionManager.Instance.tournamentID;
        }
        Debug.Log($"🚀 [MainUtility] Requesting Load. ID: {trackID} | Season: {GameSessionManager.Instance.selectedTimeOfDay}");

        // Non-bundle mode loads the scene by the resolved ID through SceneManager and clears the
        // flag at once. Bundle mode clears it only when the coroutine chain ends.
        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            StartCoroutine(RunTrackLoadThenClearFlag(trackID, tournamentID));
        }
        else
        {
            SceneManager.LoadScene(trackID);
            isLoadingTrack = false;
        }
    }

    /// <summary>
    /// Keeps isLoadingTrack true for the whole asynchronous bundle load and clears it once
    /// PreLoadCleanup has finished.
    /// </summary>
    private IEnumerator RunTrackLoadThenClearFlag(string identifier, string tournamentID)
    {
        yield return PreLoadCleanup(identifier, tournamentID);
        isLoadingTrack = false;
    }

    /// <summary>
    /// Chooses the ID that scopes asset lookups. The two training modes use the free-play asset ID;
    /// other modes use the passed tournament ID, or the session's when that is empty. With no
    /// GameSessionManager, the passed ID is used as given.
    /// </summary>
    IEnumerator PreLoadCleanup(string identifier, string tournamentID)
    {
        string preloadTourneyID = null;
        string preloadFreePlayID = null;

        if (GameSessionManager.Instance != null)
        {
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial && GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                preloadTourneyID = string.IsNullOrEmpty(tournamentID) ? GameSessionManager.Instance.tournamentID : tournamentID;
            }
            else
            {
                preloadFreePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }
        }
        else
        {
            preloadTourneyID = tournamentID;
        }

        yield return LoadTrackFromBundleSequence(identifier, preloadTourneyID, preloadFreePlayID);
    }

    /// <summary>
    /// Resolves three asset paths for the track and waits while GameSessionManager.StartTrackLoad
    /// uses them with the identifier.
    /// </summary>
    IEnumerator LoadTrackFromBundleSequence(string identifier, string tournamentID, string freePlayID)
    {
        string sceneIdentifier = identifier;
        string environmentIdentifier = identifier;

        // Coming from ContinueLoadTrackSceneAfterParticipantsFetch the ID is already "spacircuit";
        // this check forces both IDs to lowercase for any spelling of that name.
        if (environmentIdentifier.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
        {
            environmentIdentifier = "spacircuit"; // Force lowercase for bundle lookup
            sceneIdentifier = "spacircuit"; // Also lowercase for scene lookup
        }

        // Only the texture path is scoped by tournament or free-play ID; the tracks and scene
        // paths are looked up with neither.
        string envPath = DatabaseManager.Instance.GetGameAssetPath(environmentIdentifier, DatabaseManager.CAT_ID_TRACK_TEXTURES, tournamentID, freePlayID);
        string vegPath = DatabaseManager.Instance.GetGameAssetPath(environmentIdentifier, DatabaseManager.CAT_ID_TRACKS, null, null);
        string scenePath = DatabaseManager.Instance.GetGameAssetPath(sceneIdentifier, DatabaseManager.CAT_ID_TRACK_SCENES, null, null);

        // Passes the original identifier, not the lowercased scene or environment IDs.
        yield return GameSessionManager.Instance.StartTrackLoad(identifier, envPath, vegPath, scenePath);
    }

    private string GetQualitySuffix()
    {
        return DeviceQualityAdvisor.GetBundleSuffix();
    }

    private string GetResourceQualitySuffix(bool opponent = false)
    {
        return DeviceQualityAdvisor.GetRacePolyFolder(opponent);
    }

    public void QuickPlayTimeTrialButtonClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(QuickPlayTimeTrialButtonClicked)) return;
        Debug.Log("QuickPlayTimeTrialButtonClicked");
        GameSessionManager.Instance.isLoadingTextOn = true;
        UiManager.Instance.SetRejoinLoadingBar(true);
        SoundManager.Instance.PlayClick();
        GameSessionManager.Instance.currentGameMode = GameMode.QuickRace_TimeTrial;
        StartGameSession();
    }

    /// <summary>
    /// Needs currentGameMode set first, since it picks the offline or online path.
    /// </summary>
    public void StartGameSession()
    {
        Debug.Log("StartGameSession");
        if (!CommunicationManager.Instance.isCommunicate)
        {
            Debug.Log("GAMEPLAY MATCH ID = " + GameSessionManager.Instance.matchID);
        }

        GameMode mode = GameSessionManager.Instance.currentGameMode;
        Debug.Log($"🚀 [MainUtility] Starting Game Session. Mode: {mode}");

        // Skip API call for Training and Practice modes
        bool isTeleOnlyMode = (mode == GameMode.Training_TimeTrial ||
                               mode == GameMode.Training_HotLap ||
                               mode == GameMode.Practice);

        if (isTeleOnlyMode)
        {
            Debug.Log("✅ [MainUtility] Training Mode Detected. Skipping API.");
            UiManager.Instance.SetLoadingScreen(true);
            // The method is named by string, so renaming LoadTrackScene breaks this call without a
            // compile error. The loading screen stays up during the four-second delay.
            Invoke("LoadTrackScene", 4.0f);
            return;
        }

        // Online modes fetch participants by match ID. The track_name from that result becomes the
        // session track before LoadTrackScene runs, and LoadTrackScene then fetches the V2
        // participant list itself.
        Debug.Log($"📡 [MainUtility] Online Mode ({mode}). Fetching API Data...");

        // --- ONLINE MODES (Quick Race, Tournament) ---
        GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (isSuccess) =>
        {
            if (isSuccess)
            {
                Debug.Log("✅ [MainUtility] API Success. Loading Game Scene...");

                if (GameData.Instance.getParticipantDetails?.data != null)
                {
                    string trackName = GameData.Instance.getParticipantDetails.data.track_name;
                    GameSessionManager.Instance.track = trackName;
                    LoadTrackScene();
                }
                else
                {
                    // Both failure paths hide the rejoin loading bar and never reach
                    // LoadTrackScene, so isLoadingTrack is left unchanged.
                    UiManager.Instance.SetRejoinLoadingBar(false);
                    Debug.LogError("❌ [MainUtility] API Data is null! Cannot load track.");
                }
            }
            else
            {
                UiManager.Instance.SetRejoinLoadingBar(false);
                Debug.LogError("❌ [MainUtility] Failed to get participant list or No Internet.");
            }
        }, true);
    }
}
