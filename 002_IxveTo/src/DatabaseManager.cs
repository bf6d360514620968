/*
 * Keeps the game's downloadable asset bundles in step with a server. It opens a local SQLite
 * catalogue, asks a version endpoint which cars, textures, tracks and track scenes exist,
 * downloads anything missing, damaged or older, records each asset's version and bundle file
 * names, and later resolves and loads those bundles from disk. Start runs a fixed sequence:
 * version-driven wipe, database connection and table setup, legacy driver cleanup, then the splash
 * call. Sync entry points bind a progress bar, percent text and completion callback into fields,
 * then a coroutine chain (version check, ProcessDownloadItems, SmartSyncItem,
 * DownloadWithFallback) raises targetProgress while UpdateLoadingUI eases visualProgress toward
 * it. A static cancel flag, a pause flag and a work queue drained by one background thread are
 * shared by all these paths.
 */
using Newtonsoft.Json;
using SQLiteDatabase;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Coroutines in this class run on the Unity main thread; only work handed to RunDbActionAsync or
/// RunDbCheckAsync runs on the worker thread, and both sides use the same db connection object.
/// </summary>
public class DatabaseManager : MonoBehaviour
{
    /// <summary>
    /// Work items for the SQLite worker thread. RunDbActionAsync and RunDbCheckAsync add to it, the
    /// thread runs items one at a time in the order they were added, and OnDestroy closes it with
    /// CompleteAdding so the thread's loop can end.
    /// </summary>
    private BlockingCollection<Action> dbWorkQueue;
    /// <summary>
    /// Created once in Awake through StartDbWorkerThread and joined with a bounded wait in
    /// OnDestroy.
    /// </summary>
    private Thread dbWorkerThread;

    /// <summary>
    /// Set by the first instance's Awake; any later copy destroys itself there, and OnDestroy
    /// clears it only when the active instance goes away.
    /// </summary>
    public static DatabaseManager Instance { get; private set; }


    /// <summary>
    /// Prefix placed in front of many log messages so download logs can be filtered together.
    /// </summary>
    public string TAG = "Download Bundle";

    /// <summary>
    /// Holds the library's shared connection object; InitializeDatabaseConnection reads the same
    /// singleton again, sets its folder and file name, and then connects it.
    /// </summary>
    private SQLiteDatabase.SQLiteDB db = SQLiteDatabase.SQLiteDB.Instance;

    // --- CONSTANTS ---
    private const string DB_NAME = "GameAssets.db";

    // Table Names (as per your diagram)
    private const string TABLE_CATEGORY = "MasterCategory";
    /// <summary>
    /// Each asset table has the columns AssetID, Name, Version and BundleName (see
    /// CreateAssetTable). GetSubfolderName returns these same names, so an asset's bundle folder on
    /// disk is named after its table.
    /// </summary>
    private const string TABLE_CARS = "Cars";
    private const string TABLE_CAR_TEXTURES = "CarTextures";
    private const string TABLE_DRIVERS = "Drivers";
    private const string TABLE_DRIVER_TEXTURES = "DriverTextures";
    private const string TABLE_TRACKS = "Tracks";
    private const string TABLE_TRACK_TEXTURES = "TrackTextures";
    private const string TABLE_TRACK_SCENES = "TrackScenes";
    /// <summary>
    /// The tournament and free-play tables each hold one row per id. The table name is also used as
    /// the name of the version column, so the schema helpers and the read and write methods must
    /// use the same constant.
    /// </summary>
    private const string TABLE_TOURNAMENT_VERSION = "TournamentVersion";
    private const string TABLE_FREEPLAY_VERSION = "FreePlayVersion";

    // Category IDs (Must match your diagram)
    public const int CAT_ID_CARS = 1;
    /// <summary>
    /// Category ids are the integers used for sync filters, table lookup, folder lookup and the
    /// master-category keys. GetMasterUniqueKey joins an id with its folder name, so 5 becomes
    /// "5_Tracks".
    /// </summary>
    public const int CAT_ID_TEXTURES = 2; // Car Textures
    public const int CAT_ID_DRIVERS = 3;
    public const int CAT_ID_DRIVER_TEXTURES = 4;
    public const int CAT_ID_TRACKS = 5;
    public const int CAT_ID_TRACK_TEXTURES = 6;
    public const int CAT_ID_TRACK_SCENES = 7;

    /// <summary>
    /// The three bundles of a free-play track by their category, in the order
    /// GameSessionManager.StartTrackLoad takes them: SCENE its textures, GAME its model and
    /// MANIFEST the bundle that holds the scene.
    /// </summary>
    public enum AssetType
    {
        /// <summary>
        /// Values reuse the category ids, so casting an AssetType to int gives an id that
        /// GetTableForCategory and GetSubfolderName accept; GAME, for example, is 5, the Tracks
        /// table.
        /// </summary>
        SCENE = CAT_ID_TRACK_TEXTURES,
        GAME = CAT_ID_TRACKS,
        MANIFEST = CAT_ID_TRACK_SCENES,
    }

    /// <summary>
    /// Scene loaded by LoadNextScene when CommunicationManager reports no active communication.
    /// </summary>
    public string nextSceneName = "CarShowRoomScene";

    /// <summary>
    /// Loading and error texts come in pairs per asset kind. ShowRandomTips, WaitForInternet,
    /// CancelAllDownloads and DownloaderFinishRoutine switch between the two members of each pair,
    /// so normally only one of them is visible at a time.
    /// </summary>
    [Header("UI References")]
    public TextMeshProUGUI loadingTextForCar;
    public TextMeshProUGUI errorTextForCar;
    public TextMeshProUGUI loadingTextForDriver;
    public TextMeshProUGUI errorTextForDriver;
    public TextMeshProUGUI loadingTextForTrack;
    public TextMeshProUGUI errorTextforTrack;


    /// <summary>
    /// arcFill is written only by UpdateSpeedometer; needle is rotated every frame in Update from
    /// visualProgress.
    /// </summary>
    [Header("Speedometer Loading")]
    public Image arcFill;
    public RectTransform needle;
    /// <summary>
    /// targetProgress is where the download code wants the bar to be, from 0 to 1 within the
    /// current sync; visualProgress is the eased value that UpdateLoadingUI moves toward it and
    /// that Update uses for the needle.
    /// </summary>
    public float targetProgress = 0f;
    public float visualProgress = 0f;

    /// <summary>
    /// Fraction of the bar treated as already filled before the current sync. UpdateLoadingUI maps
    /// visualProgress into the rest: with an offset of 0.3 and visualProgress 0.5, the bar shows
    /// 0.3 + 0.5 × 0.7 = 0.65.
    /// </summary>
    private float startOffsetProgress = 0f;

 
    /// <summary>
    /// Reset by the entry points. UpdateLoadingUI declares its own local with this name, so the
    /// damping velocity it uses starts at zero each time that coroutine is started by
    /// RestartLoadingUI.
    /// </summary>
    private float smoothVelocity = 0f;
    /// <summary>
    /// Handle of the running UpdateLoadingUI, kept so RestartLoadingUI can stop the previous one
    /// before starting another and only one instance drives the bar.
    /// </summary>
    private Coroutine updateLoadingUICoroutine;

    /// <summary>
    /// Set to true by WaitForInternet while the device is offline. UpdateLoadingUI and
    /// ShowRandomTips stop changing the UI until it is false again.
    /// </summary>
    private bool isPaused = false; // Controls if updates happen
    /// <summary>
    /// Set by DownloadWithFallback while it waits between failed attempts. Whenever it is
    /// non-empty, ShowRandomTips shows it in place of tips.
    /// </summary>
    private string currentErrorMessage = "";

    /// <summary>
    /// Becomes true only at the end of InitializeDatabaseConnection, after the master category rows
    /// exist. Public methods that write or reconcile data return early while it is false.
    /// </summary>
    private bool isDBReady = false;
    public bool IsDBReady
    {
        get { return isDBReady; }
    }

    /// <summary>
    /// Awake writes a fixed value under this key on every launch. CheckAndWipeOldData compares it
    /// with the installed key, wipes the database and bundles when they differ, and then copies the
    /// target into the installed key, so later launches skip the wipe until the fixed value
    /// changes.
    /// </summary>
    private const string PREF_TARGET_VERSION_KEY = "Game_Target_Version"; // Version of new asset bundle
    private const string PREF_INSTALLED_VERSION_KEY = "Installed_Game_Version"; // Old asset bundle version

    /// <summary>
    /// Needle angles for 0 and 1 progress. Update lerps between them, so with these defaults a
    /// visualProgress of 0.5 points the needle at 0 degrees.
    /// </summary>
    [SerializeField]
    private float minAngle = -120f; // Angle for 0% progress
    [SerializeField]
    private float maxAngle = 120f;

    /// <summary>
    /// Downloaded bundles live at persistentDataPath/GameAssets/&lt;category
    /// folder&gt;/&lt;lower-case file name&gt;. GetGameAssetPath builds the same layout on
    /// GameSessionManager.basePath.
    /// </summary>
    private const string ASSET_BUNDLE_FOLDER_NAME = "GameAssets";

    #region My Code
    /// <summary>
    /// ShowRandomTips picks a random line from this array about every three seconds for the car
    /// loading text; the driver and track arrays below work the same way for their texts.
    /// </summary>
    readonly string[] racingcarTips = {
        // 🚗 Car Download Specific
        "Downloading high-quality car models...",
        "Loading vehicle textures and materials...",
        "Preparing detailed car interiors...",
        "Optimizing car assets for smooth performance...",
        "Loading engine components and details...",
        "Streaming car data for best experience...",
        "Applying shaders to vehicle surfaces...",
        "Loading wheels, tires, and suspension systems...",
        "Preparing realistic lighting for cars...",
        "Fetching car customization assets...",
        "Building high-resolution car meshes...",
        "Loading vehicle physics configurations...",
        "Syncing car animations and effects...",
        "Importing premium vehicle assets...",
        "Finalizing car models for gameplay..."
    };

    readonly string[] racingDriverTips = {
        // 👤 Driver Download Specific
        "Downloading high-quality driver models...",
        "Loading driver textures and materials...",
        "Preparing detailed driver outfits...",
        "Optimizing driver assets for smooth performance...",
        "Loading driver animations and movements...",
        "Streaming driver data for best experience...",
        "Applying shaders to driver models...",
        "Loading helmets, suits, and gear...",
        "Preparing realistic lighting for drivers...",
        "Fetching driver customization assets...",
        "Building high-resolution driver meshes...",
        "Loading driver physics and rigging...",
        "Syncing driver animations and effects...",
        "Importing premium driver assets...",
        "Finalizing driver models for gameplay..."
    };

    readonly string[] racingTrackTips = {
        // 🏁 Track Download Specific
        "Downloading high-quality track models...",
        "Loading track textures and materials...",
        "Preparing detailed track environments...",
        "Optimizing track assets for smooth performance...",
        "Loading road surfaces and layouts...",
        "Streaming track data for best experience...",
        "Applying shaders to track surfaces...",
        "Loading barriers, curbs, and surroundings...",
        "Preparing realistic lighting for tracks...",
        "Fetching track environment assets...",
        "Building high-resolution track meshes...",
        "Loading track physics and collision data...",
        "Syncing environment animations and effects...",
        "Importing premium track assets...",
        "Finalizing track for gameplay..."
    };


    /// <summary>
    /// Callback of the most recent sync entry point. Each entry point overwrites it, so only the
    /// latest caller is notified. It runs after a sync finishes without cancellation, and
    /// CancelAllDownloads clears it.
    /// </summary>
    private Action onDownloadCompleteAction;


    /// <summary>
    /// Bound by each sync entry point. UpdateHorizontalUI writes to whichever bar and text are
    /// bound at that moment, and skips either one when it is null.
    /// </summary>
    [Header("Dynamic UI References")]
    private Image currentLoadingBar;
    private TextMeshProUGUI currentPercentText;

    /// <summary>
    /// Set the first time LoadNextScene runs; nothing in this class sets it back to false, so later
    /// calls on the same instance return at once.
    /// </summary>
    private bool isSceneLoading = false; // Prevents double loading
    /// <summary>
    /// UpdateLoadingUI keeps looping until this is true and visualProgress has reached 0.999.
    /// </summary>
    private bool isSyncCompleted = false;

    /// <summary>
    /// Becomes true when InitialSplashCallRoutine ends, either because local ads are disabled or
    /// after the ad preloading has finished.
    /// </summary>
    public bool isSplashApiDone = false;
    private float maxProgressReached;
    /// <summary>
    /// Written by the callback in WaitForRealInternet. It starts as true, so nothing is treated as
    /// offline until a probe reports otherwise.
    /// </summary>
    private bool lastRealInternetResult = true;
    #endregion

    #region Awake, Start
    /// <summary>
    /// Runs before Start. It sets up the singleton, the fixed target version and the worker thread,
    /// and Start relies on all three being in place.
    /// </summary>
    private void Awake()
    {
        // The lock set is static and shared, so this empties locks from any earlier instance. It
        // runs before the duplicate check, so a duplicate's Awake also empties it before that
        // duplicate is destroyed.
        currentlyLoadingFiles.Clear();

        // A second instance, for example from reloading a scene that contains one, removes itself
        // so the persistent original keeps its queue, its thread and its state.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;

        // Root the object so Flutter's SendMessage can always find it,
        // even if it was previously parented under another object.
        transform.parent = null;
        // DontDestroyOnLoad works only on root objects, which the parent reset above guarantees.
        DontDestroyOnLoad(gameObject);

        // Writes the target version that CheckAndWipeOldData reads in Start. Changing this string
        // makes every existing install wipe its database and bundles on the next launch.
        PlayerPrefs.SetString(PREF_TARGET_VERSION_KEY, "0.24");
        PlayerPrefs.Save();

        // Start the single SQLite worker thread once for the whole app lifetime.
        StartDbWorkerThread();
    }

    /// <summary>
    /// GetConsumingEnumerable blocks while the queue is empty and ends once CompleteAdding has been
    /// called and every queued item has run. Background status means the thread does not keep the
    /// process alive.
    /// </summary>
    private void StartDbWorkerThread()
    {
        dbWorkQueue = new BlockingCollection<Action>();
        dbWorkerThread = new Thread(() =>
        {
            foreach (var work in dbWorkQueue.GetConsumingEnumerable())
            {
                // Each item is a wrapper built by RunDbActionAsync or RunDbCheckAsync that catches
                // its own exceptions, so one failing item does not end the loop.
                work();
            }
        });
        dbWorkerThread.IsBackground = true;
        dbWorkerThread.Name = "SQLiteWorker";
        dbWorkerThread.Start();
    }
    #endregion

    #region Database Start LOgic
    // 1. SEQUENTITAL START: Database -> Splash API 
    private IEnumerator Start()
    {
        // Waits one frame, so the reads of CommunicationManager.Instance and GameData.Instance
        // further down happen after the first frame of other objects has run. The steps that
        // follow must stay in order: the wipe deletes the database file before the connection
        // opens it, and the splash call needs the category versions that the connection step sets
        // up.
        yield return null;

        // 1. WIPE CHECK (Safe)
        CheckAndWipeOldData();

        // 2. INIT DATABASE CONNECTION
        yield return InitializeDatabaseConnection();

        // 3. CALL SPLASH API (Download Deferred)
        if (isDBReady)
        {
            Debug.Log("✅ [DB-Init] Database Ready. Now calling Splash API...");
            // Started without being awaited, so Start continues to InitDownload without waiting
            // for the driver cleanup or the splash call.
            StartCoroutine(RunStartupCleanupThenSplash());
        }

        // InitDownload runs whether or not the database is ready; in asset-bundle mode it waits
        // for readiness on its own.
        if (CommunicationManager.Instance.isCommunicate == false)
        {
            InitDownload();
        }
    }

    // 🔥 NEW: Dedicated DB Setup Logic
    private IEnumerator InitializeDatabaseConnection()
    {
        // Takes the shared connection again so the path settings below are applied to the same
        // object that is then connected.
        db = SQLiteDatabase.SQLiteDB.Instance;

        // --- PATH LOGIC ---
        string writablePath = Application.persistentDataPath;

        // Ensure directory exists
        if (!Directory.Exists(writablePath))
        {
            Directory.CreateDirectory(writablePath);
        }

        // 3. Force SQLiteDB to use this writable path
        db.DBLocation = writablePath;
        // The connection opens persistentDataPath/GameAssets.db, the same file CheckAndWipeOldData
        // deletes when the version changes.
        db.DBName = DB_NAME;

        // --- HYBRID COPY LOGIC ---
        string finalPath = Path.Combine(db.DBLocation, db.DBName);

        // If DB doesn't exist in persistentDataPath, bring it from StreamingAssets
        if (!File.Exists(finalPath))
        {
            // The copy from StreamingAssets happens only when no database exists yet, so an
            // existing catalogue of downloaded assets is kept across launches.
            string sourcePath = Path.Combine(Application.streamingAssetsPath, DB_NAME);

            // Android requires UnityWebRequest to read from StreamingAssets.
            // Other platforms can use direct file copying.
            if (Application.platform == RuntimePlatform.Android)
            {
                using (UnityWebRequest www = UnityWebRequest.Get(sourcePath))
                {
                    // The coroutine stays here until the read finishes; on Android StreamingAssets
                    // sits inside the package and cannot be opened as a plain file.
                    yield return www.SendWebRequest();
                    if (www.result == UnityWebRequest.Result.Success)
                    {
                        // Either way a file now exists at finalPath. A zero-length file is treated
                        // by SQLite as an empty database, and CreateTables builds the schema in
                        // it.
                        File.WriteAllBytes(finalPath, www.downloadHandler.data);
                    }
                    else
                    {
                        // Create empty DB if none exists in streaming assets
                        File.WriteAllBytes(finalPath, new byte[0]);
                    }
                }
            }
            else
            {
                if (File.Exists(sourcePath))
                {
                    // File.Copy without overwrite cannot collide with an existing file here,
                    // because this branch runs only when finalPath is missing.
                    File.Copy(sourcePath, finalPath);
                }
                else
                {
                    // Create empty DB if none exists in streaming assets
                    File.WriteAllBytes(finalPath, new byte[0]);
                }
            }
        }

        // 4. CONNECT (Clean Start)
        try
        {
            // Dispose existing connection before creating a new one to avoid locks
            try { db.Dispose(); } catch { }

            // Tables are created right after connecting; every later select, insert and update
            // depends on them.
            db.ConnectToDefaultDatabase(db.DBName, false);
            CreateTables();
        }
        catch (Exception e)
        {
            // If connection fails, do NOT try to delete anything.
            // Just log it. The game offline mode might still work if user exists.
            Debug.LogError($"❌ [DB-Init] Connection Failed: {e.Message}");
            // isDBReady stays false, so the splash call is skipped and the public DB methods keep
            // returning early.
            isDBReady = false;
            yield break;
        }

        // 5. LOAD DATA
        yield return SetupMasterCategoriesRoutine();
        // Readiness is set only after every master-category row exists, so GetLocalCategoryVersion
        // finds a row for each category from then on.
        isDBReady = true;
    }
    /// <summary>
    /// The needle follows visualProgress, not targetProgress, so it moves smoothly. The added sine
    /// term swings it by up to 0.8 degrees either way.
    /// </summary>
    private void Update()
    {
        // Rotate Needle
        if (needle != null)
        {
            // Calculate
            float angle = Mathf.Lerp(minAngle, maxAngle, visualProgress);

            // ✨ VIBRATION LOGIC ✨
            // Time.unscaledTime is used to ensure vibration works even during slow-motion effects
            // 60f is the speed, 0.8f is the intensity (in degrees)
            float vibration = Mathf.Sin(Time.unscaledTime * 60f) * 0.8f;

            // Only the Z angle changes; with the default range a visualProgress of 0.25 gives −60
            // degrees before vibration.
            needle.localEulerAngles = new Vector3(0, 0, angle + vibration);
        }
    }
    /// <summary>
    /// Only the active singleton tears down shared state; duplicates destroyed in Awake skip all of
    /// this.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            // Stops every coroutine on this object, including any download or splash call in
            // progress, before the queue is closed.
            StopAllCoroutines();

            // Stop accepting new DB work and let any queued work finish
            // before the process goes away.
            if (dbWorkQueue != null)
            {
                // After CompleteAdding, new work is refused (RunDbActionAsync and RunDbCheckAsync
                // then return false), and the worker loop ends once the queue is empty.
                dbWorkQueue.CompleteAdding();
                // Waits at most 2000 ms for queued work to finish before the queue is disposed.
                dbWorkerThread?.Join(2000); // bounded wait, don't hang shutdown
                dbWorkQueue.Dispose();
                dbWorkQueue = null;
            }

            // The connection is disposed after the worker has been given time to finish queued
            // work.
            if (db != null) db.Dispose();
            Instance = null;
        }
    }
    /// <summary>
    /// The driver cleanup finishes completely before the splash call starts.
    /// </summary>
    private IEnumerator RunStartupCleanupThenSplash()
    {
        yield return CleanupLegacyDriverBundlesRoutine();
        yield return InitialSplashCallRoutine();
    }
    #endregion

    #region Splash API
    // Call Splash API during app startup
    private IEnumerator InitialSplashCallRoutine()
    {
        // Only ping the Splash API (and download ad images) when Local Ads is enabled via Flutter.
        // If disabled, skip downloading Ads completely.
        if (!GameData.Instance.isLocalAdsEnabled)
        {
            // When ads are off, the splash endpoint is never called and no images are fetched.
            Debug.Log("🚫 [DataManager] Local Ads Disabled. Skipping API.");
            isSplashApiDone = true; // Mark done, lobby will skip remote ad requests.
            yield break;
        }

        // Build JSON Payload
        GameData.SplashVersionPayload payload = new GameData.SplashVersionPayload();
        // The payload reports this device's stored category versions. Texture requests carry an
        // empty tournament id and is_default is 0, so this call is not tied to any tournament.
        payload.platform = "game";
        payload.device_type = "windows";
        payload.car_version = GetLocalCategoryVersion(CAT_ID_CARS);
        payload.driver_version = GetLocalCategoryVersion(CAT_ID_DRIVERS);
        payload.track_version = GetLocalCategoryVersion(CAT_ID_TRACKS);

        payload.car_texture = new GameData.SplashCarTextureRequest { tournament_id = "", version = GetLocalCategoryVersion(CAT_ID_TEXTURES) };
        payload.driver_texture = new GameData.SplashDriverTextureRequest { tournament_id = "", version = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES) };
        payload.track_texture = new GameData.SplashTrackTextureRequest { tournament_id = "", version = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES) };

        payload.is_default = 0;

        // The callback below writes these captured locals; WaitUntil checks apiFinished once per
        // frame.
        GameData.SplashResponse serverResponse = null;
        // Skips the wait for internet on the first attempt only.
        bool firstAttempt = true;

        // 🔁 RETRY LOOP: Keep trying until we get a valid response
        while (serverResponse == null)
        {
            // If this is not the first try, wait for internet and a brief cooldown
            if (!firstAttempt)
            {
                // Block here until internet is back
                while (UiManager.Instance != null && !UiManager.Instance.IsInternetAvailable())
                {
                    // Polls once a second while UiManager reports no connection; when UiManager is
                    // missing, this wait is skipped and the retry goes ahead after the cooldown.
                    yield return new WaitForSeconds(1f);
                }

                if (UiManager.Instance != null)
                {
                    UiManager.Instance.SetNoInternetScreen(false, true); // Log reconnection
                }
                yield return new WaitForSeconds(2f); // Cooldown
            }

            firstAttempt = false;
            bool apiFinished = false;

            // There is no retry limit; any null response, whatever its cause, leads to another
            // attempt after connectivity returns.
            SplashAPI.Instance.APIforGetSplash(payload, (resp) =>
            {
                serverResponse = resp; // Save result
                apiFinished = true;
            }, showNoInternetPopup: true);

            yield return new WaitUntil(() => apiFinished);
        }

        // A missing data or splash_data object skips preloading but still marks the splash as done
        // below.
        GameData.SplashContentData data = serverResponse?.data?.splash_data;

        // 📥 Pre-process ads preload before showing lobby
        if (data?.game_splash != null)
        {
            List<string> urls = data.game_splash;
            GameData.Instance.PreloadedAds.Clear();
            // AdUrls gets a copy of the list, so later changes to the response object do not
            // change it.
            GameData.Instance.AdUrls = new List<string>(urls);

            // Counts each URL exactly once: at once when no downloader exists or the URL is a
            // video, otherwise when its download callback runs. The wait below ends only when
            // every one of these has been counted.
            int processedCount = 0;
            foreach (string url in urls)
            {
                string cleanUrl = url.Trim();
                if (ImageDownloader.Instance == null)
                {
                    processedCount++;
                    continue;
                }

                if (ImageDownloader.Instance.IsVideoUrl(cleanUrl))
                {
                    // Do not pre-download videos (too large!)
                    processedCount++;
                    continue;
                }

                // The callback counts the URL whether or not a sprite was produced; downloads run
                // in parallel and finish in any order.
                ImageDownloader.Instance.DownloadImageAsSprite(cleanUrl, (downloadedSprite) =>
                {
                    processedCount++;
                });
            }

            // Reached only when game_splash was present; for an empty list the count is already
            // equal and the wait ends at once.
            yield return new WaitUntil(() => processedCount == urls.Count);
        }

        // Done whether success or failure
        isSplashApiDone = true;
        // Logged once per splash routine, on every path that gets past the ads-disabled check.
        Debug.Log("✅ [DataManager] Splash API & Media pre-processing Completed.");
    }

    #endregion

    #region Test Data for Download

    /// <summary>
    /// Used by every entry point so a bar left behind by scene navigation or an earlier sync is
    /// driven again from its current state.
    /// </summary>
    private void RestartLoadingUI()
    {
        if (updateLoadingUICoroutine != null)
        {
            StopCoroutine(updateLoadingUICoroutine);
        }
        updateLoadingUICoroutine = StartCoroutine(UpdateLoadingUI());
    }

    /// <summary>
    /// Starts the tip rotation and the progress bar. In asset-bundle mode it defers itself until
    /// the database is ready; outside that mode it sets the target to full, so the bar simply fills
    /// up.
    /// </summary>
    public void InitDownload()
    {
        StopCoroutine("ShowRandomTips");

        // If still waiting for DB, restart the wait loop
        if (GameSessionManager.Instance.isAssetBundleMode && !isDBReady)
        {
            // WaitForDBAndStartDownload calls InitDownload again once the database is ready, so
            // this check runs a second time and then passes.
            StartCoroutine(WaitForDBAndStartDownload());
            return;
        }

        // Start new Coroutines
        StartCoroutine(ShowRandomTips());

        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            // Restart the loadingUI to pick up the reset state
            RestartLoadingUI();
        }
        else
        {
            // With no bundles to fetch, the bar is sent straight to 100%.
            targetProgress = 1f;
            RestartLoadingUI();
        }

    }
    private GameObject noInternetStatusObject;
    /// <summary>
    /// The scene's no-internet overlay registers here; WaitForInternet shows it while offline and
    /// CancelAllDownloads hides it.
    /// </summary>
    public void BindNoInternetStatusObject(GameObject statusObject)
    {
        noInternetStatusObject = statusObject;
        if (noInternetStatusObject != null)
        {
            noInternetStatusObject.SetActive(false);
        }
    }

    private UnityEngine.UI.Button cancelButton;

    /// <summary>
    /// Registering the button makes it clickable again; CancelAllDownloads does the same after a
    /// cancel.
    /// </summary>
    public void BindCancelButton(UnityEngine.UI.Button button)
    {
        cancelButton = button;
        if (cancelButton != null)
        {
            cancelButton.interactable = true;
        }
    }

    /// <summary>
    /// Cancel runs in order: abort the current transfer, set the static flag that SmartSyncItem and
    /// DownloadWithFallback check, then stop every coroutine on this object (including
    /// UpdateLoadingUI, the tips and any WaitForInternet pause), and finally reset progress and UI.
    /// The flag stays true until the next entry point sets it back to false.
    /// </summary>
    public void CancelAllDownloads()
    {
        Debug.Log("🛑 [DatabaseManager] Cancelling all downloads...");

        // 1. Notify AssetBundleDownloader to abort ongoing downloads
        if (AssetBundleDownloader.instance != null)
        {
            // Aborting first stops the transfer in the downloader component, whose coroutines are
            // not stopped by StopAllCoroutines on this object.
            AssetBundleDownloader.instance.AbortCurrentDownload();
        }

        // 2. Set the booleans to break loops
        isDownloadCancelled = true;

        // 3. Stop all coroutines
        StopAllCoroutines();

        // 4. Clear state variables
        updateLoadingUICoroutine = null;
        visualProgress = 0f;
        targetProgress = 0f;
        // Zeroing progress here means the next RestartLoadingUI starts from an empty bar.
        smoothVelocity = 0f;
        isSyncCompleted = false;
        isPaused = false;

        // 5. Reset UI elements
        if (currentLoadingBar != null)
        {
            currentLoadingBar.fillAmount = 0f;
        }

        if (currentPercentText != null)
        {
            // Written directly, because UpdateLoadingUI is no longer running to refresh it.
            currentPercentText.text = "0%";
        }

        // 6. Clear callbacks
        onDownloadCompleteAction = null;

        // 7. Reset UI state — hide the no-internet overlay and unlock the cancel
        // button so that on app restart the user is not stuck on a frozen screen.
        isPaused = false;
        // Hides the overlay that WaitForInternet may have shown before its coroutine was stopped.
        if (noInternetStatusObject != null)
        {
            noInternetStatusObject.SetActive(false);
        }
        if (cancelButton != null)
        {
            cancelButton.interactable = true;
        }
        if (errorTextForCar)
        {
            if (loadingTextForCar) loadingTextForCar.enabled = false;
            errorTextForCar.enabled = false;
        }
        if (errorTextForDriver)
        {
            if (loadingTextForDriver) loadingTextForDriver.enabled = false;
            errorTextForDriver.enabled = false;
        }
        if (errorTextforTrack)
        {
            if (loadingTextForTrack) loadingTextForTrack.enabled = false;
            errorTextforTrack.enabled = false;
        }

        Debug.Log("✅ [DatabaseManager] All downloads cancelled and state reset");
    }

    /// <summary>
    /// Polls once per frame; as long as readiness never arrives, it keeps waiting.
    /// </summary>
    private IEnumerator WaitForDBAndStartDownload()
    {
        while (!isDBReady)
        {
            yield return null;
        }
        InitDownload();
    }

    /// <summary>
    /// Builds the same version payload as RunSyncForTournament: is_default is 1 when no tournament
    /// id is given and 0 otherwise, e.g. "" gives 1.
    /// </summary>
    private GameData.CheckVersionPayload PrepareVersionPayload(string tourID)
    {
        GameData.CheckVersionPayload payload = new GameData.CheckVersionPayload();
        payload.car_version = GetLocalCategoryVersion(CAT_ID_CARS);
        payload.driver_version = GetLocalCategoryVersion(CAT_ID_DRIVERS);
        payload.track_version = GetLocalCategoryVersion(CAT_ID_TRACKS);

        payload.car_texture = new GameData.CarTextureRequest()
        { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_TEXTURES) };

        payload.driver_texture = new GameData.DriverTextureRequest()
        { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES) };


        // The flag marks a base-content request, i.e. one without a tournament id.
        int d = (string.IsNullOrEmpty(tourID) == true ? 1 : 0);


        payload.track_texture = new GameData.TrackTextureRequest()
        { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES) };

        payload.is_default = d;
        return payload;
    }

    /// <summary>
    /// Car sync entry point: it resets the cancel flag and progress, binds the UI and callback,
    /// restarts the bar, then syncs the car and car-texture categories. apiCallType selects base,
    /// tournament or both, as handled in SyncSpecificCategoryRoutine.
    /// </summary>
    public void SyncOnlyCars(Image loadingBar, TextMeshProUGUI percentText,float startOffset,int apiCallType, Action onComplete)
    {
        isDownloadCancelled = false;
        Debug.Log($"{TAG} [Sync] Reset cancellation flag for Car download");

        currentLoadingBar = loadingBar;
        currentPercentText = percentText;
        onDownloadCompleteAction = onComplete;
        // The offset is kept for the whole sync, so this caller's bar begins partly filled.
        this.startOffsetProgress = startOffset;

        visualProgress = 0f;
        targetProgress = 0f;
        smoothVelocity = 0f;
        isSyncCompleted = false;

        // Restart loading UI if it was lost during scene navigation
        RestartLoadingUI();

        // [ApiCall] 0 for Base
        // [ApiCall] 1 for Tournament
        // [ApiCall] 2 for Both
        StartCoroutine(SyncSpecificCategoryRoutine(new[] { CAT_ID_CARS, CAT_ID_TEXTURES }, apiCallType));
    }

    /// <summary>
    /// Driver sync entry point. Its filter holds only the driver-texture category, so driver prefab
    /// items in the response are not processed by this call.
    /// </summary>
    public void SyncOnlyDrivers(Image loadingBar, TextMeshProUGUI percentText, float startOffset, int apiCallType, Action onComplete)
    {
        isDownloadCancelled = false;
        Debug.Log($"{TAG} [Sync] Reset cancellation flag for Driver download");

        currentLoadingBar = loadingBar;
        currentPercentText = percentText;
        onDownloadCompleteAction = onComplete;
        startOffsetProgress = startOffset;

        // Clear specific UI state
        visualProgress = 0f;
        targetProgress = 0f;
        smoothVelocity = 0f;
        isSyncCompleted = false;

        // Restart loading UI if it was lost during scene navigation
        RestartLoadingUI();

        // Start Coroutine for Driver Textures only
        StartCoroutine(SyncSpecificCategoryRoutine(new[] 
        {
            CAT_ID_DRIVER_TEXTURES 
        }, apiCallType));
    }

    /// <summary>
    /// Track sync entry point. It leaves startOffsetProgress and smoothVelocity as they are and
    /// clears progress through ResetProgress, which also restarts the bar.
    /// </summary>
    public void SyncOnlyTracks(Image loadingBar, TextMeshProUGUI percentText, int apiCallType, Action onComplete)
    {
        currentLoadingBar = loadingBar;
        currentPercentText = percentText;
        onDownloadCompleteAction = onComplete;
        isDownloadCancelled = false;

        // Unlike the car and driver entry points, this does not reset the start offset. It keeps
        // its value from the last call.
        ResetProgress();

        // Start Coroutine for Tracks, TrackTextures and TrackScenes only
        StartCoroutine(SyncSpecificCategoryRoutine(new[] 
        {
            CAT_ID_TRACKS,
            CAT_ID_TRACK_TEXTURES,
            CAT_ID_TRACK_SCENES
        }, apiCallType));
    }

    /// <summary>
    /// Full sync for one tournament or free-play entry. trackID and trackVersion narrow the track
    /// and track-texture lists to a single track. Progress, flags and callback are reset before the
    /// routine starts.
    /// </summary>
    public void DownloadAllTournamentData(string tournamentID, string tournamentVersion, string freePlayID, string freePlayVersion, Image loadingBar, TextMeshProUGUI percentText, float startOffset, Action<string> onStatusUpdate, Action onComplete, string trackID = "", string trackVersion = "")
    {
        currentLoadingBar = loadingBar;
        currentPercentText = percentText;
        onDownloadCompleteAction = onComplete;
        startOffsetProgress = startOffset;
        isDownloadCancelled = false;

        visualProgress = 0f;
        targetProgress = 0f;
        smoothVelocity = 0f;
        isSyncCompleted = false;
        maxProgressReached = 0f;

        RestartLoadingUI();
        StartCoroutine(DownloadAllTournamentDataRoutine(tournamentID, tournamentVersion, freePlayID, freePlayVersion, trackID, trackVersion, onStatusUpdate));
    }

    /// <summary>
    /// Repeats the version call until SUCCESS or NO_UPDATES. NO_UPDATES completes at once. SUCCESS
    /// completes without downloading when CheckIfAllVersionsMatch passes; otherwise it downloads
    /// six categories. On success it stores the tournament and free-play versions and clears the
    /// car and driver update flags, except on the NO_UPDATES path.
    /// </summary>
    private IEnumerator DownloadAllTournamentDataRoutine(string tournamentID, string tournamentVersion, string freePlayID, string freePlayVersion, string trackID, string trackVersion, Action<string> onStatusUpdate = null)
    {
        Debug.Log($"🚀 [DownloadAll] Starting download for Tournament: {tournamentID}, FreePlay: {freePlayID}, TrackID: {trackID}, TrackVersion: {trackVersion}");

        // Determine which ID to use for the master sync endpoint
        GameData.MasterVersionResponse apiResponse = null;

        // Tournament mode wins when both a tournament id and a free-play id are supplied.
        bool isTournamentMode = !string.IsNullOrEmpty(tournamentID);
        string activeID = isTournamentMode ? tournamentID : freePlayID;

        Debug.Log($"📊 [DownloadAll] Mode: {(isTournamentMode ? "Tournament" : "FreePlay")}, ID: {activeID}");


        while (true)
        {
            // The payload is rebuilt on every retry, so it always reports the versions stored at
            // that moment.
            GameData.CheckVersionPayload payload = new GameData.CheckVersionPayload();

            // 1. Car Assets
            payload.car_version = GetLocalCategoryVersion(CAT_ID_CARS);

            // 2. Driver Assets
            payload.driver_version = GetLocalCategoryVersion(CAT_ID_DRIVERS);

            // 3. Track Assets
            payload.track_version = GetLocalCategoryVersion(CAT_ID_TRACKS);

            // Textures depend on switch mode
            if (isTournamentMode)
            {
                // In tournament mode each texture request carries only the tournament id; the
                // free-play branch below carries only the free-play id. Both send is_default 0.
                payload.car_texture = new GameData.CarTextureRequest()
                {
                    tournament_id = tournamentID,
                    free_play_id = "",
                    version = GetLocalCategoryVersion(CAT_ID_TEXTURES)
                };
                payload.driver_texture = new GameData.DriverTextureRequest()
                {
                    tournament_id = tournamentID,
                    free_play_id = "",
                    version = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES)
                };
                payload.track_texture = new GameData.TrackTextureRequest()
                {
                    tournament_id = tournamentID,
                    free_play_id = "",
                    version = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES)
                };
                payload.is_default = 0;
            }
            else
            {
                payload.car_texture = new GameData.CarTextureRequest()
                {
                    tournament_id = "",
                    free_play_id = freePlayID,
                    version = GetLocalCategoryVersion(CAT_ID_TEXTURES)
                };
                payload.driver_texture = new GameData.DriverTextureRequest()
                {
                    tournament_id = "",
                    free_play_id = freePlayID,
                    version = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES)
                };
                payload.track_texture = new GameData.TrackTextureRequest()
                {
                    tournament_id = "",
                    free_play_id = freePlayID,
                    version = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES)
                };
                payload.is_default = 0;
            }

            onStatusUpdate?.Invoke("Checking for updates...");

            // --- SINGLE MASTER CALL ---
            Debug.Log("📡 [DownloadAll] Calling CheckVersion API...");
            apiResponse = null;

            bool apiDone = false;
            // The callback only stores the response and sets the done flag; all decisions are made
            // after the wait below.
            CheckVersionAPI.Instance.PostMasterVersion(payload, (serverResponse) =>
            {
                apiResponse = serverResponse;
                apiDone = true;
            });

            // WAIT for API to finish
            yield return new WaitUntil(() => apiDone);
            // Any response other than SUCCESS or NO_UPDATES, including null, is treated as a
            // failure and retried.
            if (apiResponse != null && apiResponse.response_code == "SUCCESS")
            {
                break;
            }
            else if (apiResponse != null && apiResponse.response_code == "NO_UPDATES")
            {
                // This path invokes the callback without saving tournament or free-play versions
                // and without clearing the update flags.
                Debug.Log($"✅ [DownloadAll] No updates available for {activeID}");
                isSyncCompleted = true;
                targetProgress = 1f;
                yield return new WaitForSeconds(0.8f);
                onDownloadCompleteAction?.Invoke();
                yield break;
            }
            else
            {
                Debug.LogError($"❌ [DownloadAll] CheckVersion API failed for {activeID}. Retrying...");
                // Waits until connectivity is confirmed, then pauses 1.5 s; there is no retry
                // limit.
                yield return WaitForInternet();
                yield return new WaitForSeconds(1.5f);
            }
        }

        Debug.Log("✅ [DownloadAll] CheckVersion API success. Downloading assets...");

        // Step 2: Check if all versions match
        if (CheckIfAllVersionsMatch(apiResponse.data, trackID))
        {
            Debug.Log("⚡ [DownloadAll] All versions match! Skipping download and showing success immediately.");
            onStatusUpdate?.Invoke("All assets up to date!");

            // Save versions in SQLite DB
            if (!string.IsNullOrEmpty(tournamentID))
            {
                // Versions are saved only for ids that are non-empty; one call can save both.
                SaveOrUpdateTournamentVersion(tournamentID, tournamentVersion);
            }
            if (!string.IsNullOrEmpty(freePlayID))
            {
                SaveOrUpdateFreePlayVersion(freePlayID, freePlayVersion);
            }

            // Reset update flags since all assets are confirmed up to date
            if (GameSessionManager.Instance != null)
            {
                Debug.Log($"✅ [DownloadAll] Resetting update flags - Car: {GameSessionManager.Instance.isCarUpdateNeeded} → false, Driver: {GameSessionManager.Instance.isDriverUpdateNeeded} → false");
                // Clearing these flags lets IsVersionUpToDate report up to date again for later
                // checks.
                GameSessionManager.Instance.isCarUpdateNeeded = false;
                GameSessionManager.Instance.isDriverUpdateNeeded = false;
            }

            // Short delay to show the success UI, then invoke completion callback
            isSyncCompleted = true;
            // isSyncCompleted lets UpdateLoadingUI finish once the bar reaches the top.
            targetProgress = 1f;
            yield return new WaitForSeconds(0.5f);
            onDownloadCompleteAction?.Invoke();
            yield break;
        }

        Debug.Log("⚠️ [DownloadAll] Version mismatch detected. Proceeding with download...");

        // The list leaves out CAT_ID_DRIVERS, so driver prefab items are never downloaded by this
        // routine.
        int[] categoriesToSync = new int[]
        {
            CAT_ID_CARS, CAT_ID_TEXTURES, CAT_ID_DRIVER_TEXTURES, CAT_ID_TRACKS, CAT_ID_TRACK_TEXTURES, CAT_ID_TRACK_SCENES
        };

        if (isTournamentMode)
        {
            // Process and apply server response with primary tournament ID
            onStatusUpdate?.Invoke("Download Cars");
            // The tournament id is passed as tourID, which SmartSyncItem appends to non-default
            // texture file names.
            yield return RunSyncForTournamentWithoutCheckVersion(apiResponse.data, tournamentID, categoriesToSync, 0f, 1f, "", trackID, onStatusUpdate);
        }
        else
        {
            // Process and apply server response with string.Empty for primary, passing freePlayID
            onStatusUpdate?.Invoke("Download Cars");
            // In free-play mode tourID is empty and the free-play id is passed instead, so it
            // becomes the texture file suffix.
            yield return RunSyncForTournamentWithoutCheckVersion(apiResponse.data, "", categoriesToSync, 0f, 1f, freePlayID, trackID, onStatusUpdate);
        }

        // Check if download was cancelled before marking as complete
        if (isDownloadCancelled)
        {
            // The cancel flag can also be set by a storage shortfall in ProcessDownloadItems or
            // SmartSyncItem, not only by CancelAllDownloads.
            Debug.LogWarning($"🛑 [DownloadAll] Download was cancelled for {activeID}. Skipping completion.");
            yield break;
        }

        onStatusUpdate?.Invoke("Finalizing download...");
        Debug.Log($"✅ [DownloadAll] All assets downloaded successfully for {activeID}");

        // Save versions in SQLite DB
        if (!string.IsNullOrEmpty(tournamentID))
        {
            Debug.Log($"💾 [DownloadAll] Saving Tournament version: {tournamentID} = {tournamentVersion}");
            SaveOrUpdateTournamentVersion(tournamentID, tournamentVersion);
        }
        if (!string.IsNullOrEmpty(freePlayID))
        {
            Debug.Log($"💾 [DownloadAll] Saving FreePlay version: {freePlayID} = {freePlayVersion}");
            SaveOrUpdateFreePlayVersion(freePlayID, freePlayVersion);
        }

        // Reset update flags after successful download - car/driver assets are now downloaded
        if (GameSessionManager.Instance != null)
        {
            Debug.Log($"✅ [DownloadAll] Resetting update flags - Car: {GameSessionManager.Instance.isCarUpdateNeeded} → false, Driver: {GameSessionManager.Instance.isDriverUpdateNeeded} → false");
            GameSessionManager.Instance.isCarUpdateNeeded = false;
            GameSessionManager.Instance.isDriverUpdateNeeded = false;
        }

        isSyncCompleted = true;
        targetProgress = 1f;
        yield return new WaitForSeconds(0.8f);
        onDownloadCompleteAction?.Invoke();
    }
    #endregion

    #region Sync Data API logic

    // Update your Coroutine to accept Ints
    private IEnumerator SyncSpecificCategoryRoutine(int[] categoriesToSync, int APICallType)
    {
        // APICallType 0 syncs base content, 1 syncs the session's tournament, and 2 syncs both,
        // base first.
        Debug.Log($"🚀 [Sync] Starting TARGETED Sync. Type: {APICallType}");

        // Clears the bar before the first slice, so it starts from empty even when the entry point
        // did not reset it.
        targetProgress = 0f;
        visualProgress = 0f;
        isSyncCompleted = false;

        // Read once, so a tournament change during the sync does not switch ids halfway through.
        string sessionTourneyID = GameSessionManager.Instance != null ? GameSessionManager.Instance.tournamentID : "";

        switch (APICallType)
        {
            case 0:
                Debug.Log("🔄 [Sync] Running Type 0: Base content only (Empty Tourney ID).");
                yield return RunSyncForTournament("", categoriesToSync, 0f, 1f);
                break;

            case 1:
                Debug.Log($"🔄 [Sync] Running Type 1: Tournament content only (ID: {sessionTourneyID}).");
                string tourID = !string.IsNullOrEmpty(sessionTourneyID) ? sessionTourneyID : "";
                yield return RunSyncForTournament(tourID, categoriesToSync, 0f, 1f);
                break;

            case 2:
                Debug.Log($"🔄 [Sync] Running Type 2: Dual Sync (Base + Tournament ID: {sessionTourneyID}).");
                // With a tournament id the two passes split the bar: base fills 0 to 0.5 and the
                // tournament pass 0.5 to 1. Without one, base uses the whole bar.
                float baseProgressWeight = string.IsNullOrEmpty(sessionTourneyID) ? 1f : 0.5f;

                yield return RunSyncForTournament("", categoriesToSync, 0f, baseProgressWeight);

                if (!string.IsNullOrEmpty(sessionTourneyID))
                {
                    // The tournament pass sends its own version call, so its payload reflects the
                    // category versions the base pass has just stored.
                    yield return RunSyncForTournament(sessionTourneyID, categoriesToSync, 0.5f, 0.5f);
                }
                break;

            default:
                // No sync runs for an unknown type, but the code below still marks completion and
                // invokes the callback.
                Debug.LogError($"❌ [Sync] Invalid APICallType passed: {APICallType}. Defaulting out.");
                break;
        }

        // Check if download was cancelled before marking as complete
        if (isDownloadCancelled)
        {
            // Returns without invoking the callback, so a cancelled caller is never told the sync
            // completed.
            Debug.LogWarning($"🛑 [Sync] Download was cancelled. Skipping completion.");
            yield break;
        }

        isSyncCompleted = true;
        // isSyncCompleted together with the full target lets UpdateLoadingUI end after the bar
        // reaches the top.
        targetProgress = 1f;

        // The 0.8 s pause lets the bar finish easing before the callback runs.
        yield return new WaitForSeconds(0.8f);

        onDownloadCompleteAction?.Invoke();
    }

    /// <summary>
    /// Runs one version call for tourID, retrying until SUCCESS or NO_UPDATES, then processes the
    /// response within the progress slice from progressOffset to progressOffset + progressWeight.
    /// </summary>
    private IEnumerator RunSyncForTournament(string tourID, int[] filterCategories, float progressOffset, float progressWeight, string freePlayID = "")
    {
        GameData.MasterVersionResponse apiResponse = null;

        while (true)
        {
            // Prepare Payload specifically for this tournament call
            GameData.CheckVersionPayload payload = new GameData.CheckVersionPayload();

            // 1. Car Assets (Independent)
            payload.car_version = GetLocalCategoryVersion(CAT_ID_CARS);

            // 2. Driver Assets (Independent)
            payload.driver_version = GetLocalCategoryVersion(CAT_ID_DRIVERS);

            // 3. Track Assets (Independent)
            payload.track_version = GetLocalCategoryVersion(CAT_ID_TRACKS);

            // 4. Textures (Tournament Specific)
            payload.car_texture = new GameData.CarTextureRequest()
            { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_TEXTURES) };

            payload.driver_texture = new GameData.DriverTextureRequest()
            { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES) };


            // Base requests, those with an empty tourID, are flagged with is_default 1.
            int d = (string.IsNullOrEmpty(tourID) == true ? 1 : 0);


            payload.track_texture = new GameData.TrackTextureRequest()
            { tournament_id = tourID, version = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES) };

            payload.is_default = d;

            // --- MASTER API CALL ---
            apiResponse = null;

            // Wait for completion
            bool apiDone = false;
            // The callback only stores the response; the loop below decides whether to retry.
            CheckVersionAPI.Instance.PostMasterVersion(payload, (serverResponse) =>
            {
                apiResponse = serverResponse;
                apiDone = true;
            });

            // 2. WAIT for API to finish
            yield return new WaitUntil(() => apiDone);
            if (apiResponse != null && apiResponse.response_code == "SUCCESS")
            {
                break;
            }
            else if (apiResponse != null && apiResponse.response_code == "NO_UPDATES")
            {
                Debug.Log($"✅ [Sync] No updates for {(string.IsNullOrEmpty(tourID) ? "Base" : tourID)}.");
                float targetEnd = progressOffset + progressWeight;
                // Sends the bar to the end of this slice and waits until it is within 0.01, so the
                // next slice starts after the bar has caught up.
                targetProgress = targetEnd;
                while (visualProgress < targetEnd - 0.01f) yield return null;
                yield break;
            }
            else
            {
                Debug.LogWarning($"❌ [Sync] Master Sync failed for {(string.IsNullOrEmpty(tourID) ? "Base" : tourID)}. Retrying...");
                // Retries have no limit: wait for connectivity, pause 1.5 s, then ask again with a
                // fresh payload.
                yield return WaitForInternet();
                yield return new WaitForSeconds(1.5f);
            }
        }

        // No trackID is passed, so every track in the response is processed.
        yield return ProcessDownloadItems(apiResponse.data, filterCategories, progressOffset, progressWeight, tourID, freePlayID);
    }

    /// <summary>
    /// Reuses a response that has already been fetched, so no second version call is made before
    /// downloading.
    /// </summary>
    private IEnumerator RunSyncForTournamentWithoutCheckVersion(GameData.MasterVersionData versionData, string tourID, int[] filterCategories, float progressOffset, float progressWeight, string freePlayID = "", string trackID = "", Action<string> onStatusUpdate = null)
    {
        Debug.Log($"⚡ [Sync-NoCheck] Processing download for {(string.IsNullOrEmpty(tourID) ? "Base" : tourID)} with cached version data, TrackID: {trackID}");
        yield return ProcessDownloadItems(versionData, filterCategories, progressOffset, progressWeight, tourID, freePlayID, trackID, onStatusUpdate);
    }

    /// <summary>
    /// An item counts as current only if it has a database row, the server version is not newer, a
    /// bundle name is stored, and the first stored bundle file exists and passes the integrity
    /// check. With BundleName "a,b" only "a" is checked. An empty id counts as current.
    /// </summary>
    private bool ItemIsUpToDateLocally(string id, string version, int catID)
    {
        if (string.IsNullOrEmpty(id))
            return true;

        AssetItem localItem = GetAssetFromDB(id, catID);
        if (localItem == null)
        {
            return false;
        }

        // IsNewerVersion(local, server) is true only when the server is ahead, so a local version
        // equal to or above the server's passes.
        if (IsNewerVersion(localItem.Version, version))
        {
            return false;
        }

        // Check file existence & integrity if BundleName is recorded
        if (string.IsNullOrEmpty(localItem.BundleName))
        {
            return false;
        }

        string subFolder = GetSubfolderName(catID);
        string savedNames = localItem.BundleName.Split(',')[0];
        // File names are stored and looked up in lower case, matching how SmartSyncItem saves
        // them.
        string basePath = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, subFolder, savedNames.ToLower());

        if (!File.Exists(basePath))
        {
            return false;
        }

        string errInt;
        if (!AssetBundleDownloader.IsValidAssetBundleFile(basePath, out errInt, false))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// A null list counts as current and null entries are skipped; the scan stops at the first item
    /// that is not current.
    /// </summary>
    private bool AllItemsUpToDate<T>(IEnumerable<T> items, int catID, Func<T, string> idSelector, Func<T, string> versionSelector)
    {
        if (items == null)
            return true;

        foreach (var item in items)
        {
            if (item != null)
            {
                string id = idSelector(item);
                string version = versionSelector(item);

                if (!ItemIsUpToDateLocally(id, version, catID))
                {
                    Debug.Log($"🔍 [VersionCheck] Item mismatch/missing locally - CatID: {catID}, ID: {id}, ServerVersion: {version}");
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// The first URL of a track is its prefab and any others are scene parts. Scene ids follow
    /// ProcessDownloadItems: "u0,u1" gives "&lt;id&gt;_scn", while "u0,u1,u2" gives
    /// "&lt;id&gt;_scn_1" and "&lt;id&gt;_scn_2".
    /// </summary>
    private bool TrackAndScenesUpToDate(List<GameData.TrackItemData> trackItems)
    {
        if (trackItems == null)
            return true;

        foreach (var item in trackItems)
        {
            // Entries with no id or no URL are skipped and so do not count against the check.
            if (item == null || string.IsNullOrEmpty(item.id))
                continue;

            string rawUrl = GetPlatformUrl(item.prefab_url);
            if (string.IsNullOrEmpty(rawUrl))
                continue;

            if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_TRACKS))
            {
                Debug.Log($"🔍 [VersionCheck] Track mismatch/missing locally - ID: {item.id}, ServerVersion: {item.version}");
                return false;
            }

            string[] urls = rawUrl.Split(',');
            for (int i = 1; i < urls.Length; i++)
            {
                string url = urls[i].Trim();
                if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith("http"))
                {
                    // The numeric suffix is used only when there are two or more scene URLs.
                    string subId = urls.Length > 2 ? $"_{i}" : "";
                    string sceneId = item.id + "_scn" + subId;

                    if (!ItemIsUpToDateLocally(sceneId, item.version, CAT_ID_TRACK_SCENES))
                    {
                        Debug.Log($"🔍 [VersionCheck] Track scene mismatch/missing locally - ID: {sceneId}, ServerVersion: {item.version}");
                        return false;
                    }
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Adds up the declared sizes (Windows file_size, in MB) of every item in the filtered
    /// categories that is not current locally. A track's one file_size is added for its prefab and
    /// again for each stale scene: with file_size "50", a stale prefab and two stale scenes give 3
    /// × 50 MB.
    /// </summary>
    private long CalculatePendingDownloadBytes(GameData.MasterVersionData data, int[] filterCategories, List<GameData.TrackItemData> trackItemsToProcess, List<GameData.TextureItemData> trackTextureItemsToProcess)
    {
        long totalSize = 0;

        // 1. Car Data
        if (data.car?.data != null)
        {
            // A null filter means every category counts.
            if (filterCategories == null || filterCategories.Contains(CAT_ID_CARS))
            {
                foreach (var item in data.car.data)
                {
                    if (item != null && !string.IsNullOrEmpty(GetPlatformUrl(item.prefab_url)))
                    {
                        if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_CARS))
                        {
                            totalSize += GetPlatformFileSizeBytes(item.file_size);
                        }
                    }
                }
            }
        }

        // 2. Driver Data
        if (data.driver?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVERS))
            {
                foreach (var item in data.driver.data)
                {
                    if (item != null && !string.IsNullOrEmpty(GetPlatformUrl(item.prefab_url)))
                    {
                        if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_DRIVERS))
                        {
                            totalSize += GetPlatformFileSizeBytes(item.file_size);
                        }
                    }
                }
            }
        }

        // 3. Track & Scene Data
        if (trackItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACKS))
            {
                foreach (var item in trackItemsToProcess)
                {
                    if (item != null)
                    {
                        string rawUrl = GetPlatformUrl(item.prefab_url);
                        if (!string.IsNullOrEmpty(rawUrl))
                        {
                            string[] urls = rawUrl.Split(',');

                            // The prefab counts only when its URL starts with "http", matching the
                            // download condition in ProcessDownloadItems.
                            string primaryUrl = urls.Length > 0 ? urls[0].Trim() : "";
                            if (!string.IsNullOrEmpty(primaryUrl) && primaryUrl.ToLower().StartsWith("http"))
                            {
                                if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_TRACKS))
                                {
                                    totalSize += GetPlatformFileSizeBytes(item.file_size);
                                }
                            }

                            for (int i = 1; i < urls.Length; i++)
                            {
                                string url = urls[i].Trim();
                                if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith("http"))
                                {
                                    string subId = urls.Length > 2 ? $"_{i}" : "";
                                    string sceneId = item.id + "_scn" + subId;

                                    if (!ItemIsUpToDateLocally(sceneId, item.version, CAT_ID_TRACK_SCENES))
                                    {
                                        totalSize += GetPlatformFileSizeBytes(item.file_size);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        // 4. Car Textures
        if (data.car_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TEXTURES))
            {
                foreach (var item in data.car_texture.data)
                {
                    if (item != null && item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_TEXTURES))
                        {
                            totalSize += GetPlatformFileSizeBytes(item.file_size);
                        }
                    }
                }
            }
        }

        // 5. Driver Textures
        if (data.driver_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVER_TEXTURES))
            {
                foreach (var item in data.driver_texture.data)
                {
                    if (item != null && item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_DRIVER_TEXTURES))
                        {
                            totalSize += GetPlatformFileSizeBytes(item.file_size);
                        }
                    }
                }
            }
        }

        // 6. Track Textures
        if (trackTextureItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACK_TEXTURES))
            {
                foreach (var item in trackTextureItemsToProcess)
                {
                    if (item != null && item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        if (!ItemIsUpToDateLocally(item.id, item.version, CAT_ID_TRACK_TEXTURES))
                        {
                            totalSize += GetPlatformFileSizeBytes(item.file_size);
                        }
                    }
                }
            }
        }

        Debug.Log($"[PendingBytes] : {totalSize}");

        // Used only for the storage check; the download itself does not depend on this total.
        return totalSize;
    }

    /// <summary>
    /// For every category whose server version is non-empty, compares that version text with the
    /// local version converted to a string, then, if they match, checks the listed items. For
    /// example a stored "3" is read as 3f and prints "3", which matches a server "3". Categories
    /// with an empty server version are skipped and do not affect the result. The driver prefab
    /// category is not checked.
    /// </summary>
    private bool CheckIfAllVersionsMatch(GameData.MasterVersionData serverData, string trackID = "")
    {
        if (serverData == null)
        {
            Debug.LogWarning("⚠️ [VersionCheck] Server data is null, versions don't match");
            return false;
        }

        bool allMatch = true;

        // Check Car Category Version

        if (!string.IsNullOrEmpty(serverData.car?.version))
        {
            string localCarVersion = GetLocalCategoryVersion(CAT_ID_CARS).ToString();
            bool carMatch = serverData.car.version.Equals(localCarVersion, StringComparison.OrdinalIgnoreCase);

            Debug.Log($"🔍 [VersionCheck] Car - Server: {serverData.car.version}, Local: {localCarVersion}, Match: {carMatch}");
            // Once allMatch is false, the && below skips the file checks for the remaining
            // categories.
            allMatch &= carMatch;

            // File existence & integrity checks also run when the version matches,
            // so a bundle deleted from persistentDataPath is still detected.
            if (carMatch)
            {
                // Runs only when the category version matches, so a bundle deleted from disk still
                // counts as a mismatch.
                allMatch = allMatch && AllItemsUpToDate(serverData.car.data, CAT_ID_CARS, i => i.id, i => i.version);
            }
        }

        // Check Car Texture Category Version
        if (!string.IsNullOrEmpty(serverData.car_texture?.version))
        {
            string localCarTextureVersion = GetLocalCategoryVersion(CAT_ID_TEXTURES).ToString();
            bool textureMatch = serverData.car_texture.version.Equals(localCarTextureVersion, StringComparison.OrdinalIgnoreCase);

            Debug.Log($"🔍 [VersionCheck] CarTexture - Server: {serverData.car_texture.version}, Local: {localCarTextureVersion}, Match: {textureMatch}");
            allMatch &= textureMatch;

            if (textureMatch)
            {
                allMatch = allMatch && AllItemsUpToDate(serverData.car_texture.data, CAT_ID_TEXTURES, i => i.id, i => i.version);
            }
        }

        // Check Driver Texture Category Version
        if (!string.IsNullOrEmpty(serverData.driver_texture?.version))
        {
            string localDriverTextureVersion = GetLocalCategoryVersion(CAT_ID_DRIVER_TEXTURES).ToString();
            bool textureMatch = serverData.driver_texture.version.Equals(localDriverTextureVersion, StringComparison.OrdinalIgnoreCase);

            Debug.Log($"🔍 [VersionCheck] DriverTexture - Server: {serverData.driver_texture.version}, Local: {localDriverTextureVersion}, Match: {textureMatch}");
            allMatch &= textureMatch;

            if (textureMatch)
            {
                allMatch = allMatch && AllItemsUpToDate(serverData.driver_texture.data, CAT_ID_DRIVER_TEXTURES, i => i.id, i => i.version);
            }
        }

        // Check Track Category Version
        if (!string.IsNullOrEmpty(serverData.track?.version))
        {
            string localTrackVersion = GetLocalCategoryVersion(CAT_ID_TRACKS).ToString();
            bool trackMatch = serverData.track.version.Equals(localTrackVersion, StringComparison.OrdinalIgnoreCase);

            Debug.Log($"🔍 [VersionCheck] Track - Server: {serverData.track.version}, Local: {localTrackVersion}, Match: {trackMatch}");
            allMatch &= trackMatch;

            if (trackMatch)
            {
                List<GameData.TrackItemData> items = serverData.track.data;
                if (!string.IsNullOrEmpty(trackID) && items != null)
                {
                    // With a trackID, only that track is checked; ids are compared trimmed and
                    // case-insensitively.
                    items = items.Where(t => t != null && !string.IsNullOrEmpty(t.id) && t.id.Trim().Equals(trackID.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                }
                allMatch = allMatch && TrackAndScenesUpToDate(items);
            }
        }

        // Check Track Texture Category Version
        if (!string.IsNullOrEmpty(serverData.track_texture?.version))
        {
            string localTrackTextureVersion = GetLocalCategoryVersion(CAT_ID_TRACK_TEXTURES).ToString();
            bool textureMatch = serverData.track_texture.version.Equals(localTrackTextureVersion, StringComparison.OrdinalIgnoreCase);

            Debug.Log($"🔍 [VersionCheck] TrackTexture - Server: {serverData.track_texture.version}, Local: {localTrackTextureVersion}, Match: {textureMatch}");
            allMatch &= textureMatch;

            if (textureMatch)
            {
                List<GameData.TextureItemData> items = serverData.track_texture.data;
                if (!string.IsNullOrEmpty(trackID) && items != null)
                {
                    // Track textures are matched to the track by subject_id rather than by their
                    // own id.
                    items = items.Where(t => t != null && !string.IsNullOrEmpty(t.subject_id) && t.subject_id.Trim().Equals(trackID.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
                }
                allMatch = allMatch && AllItemsUpToDate(items, CAT_ID_TRACK_TEXTURES, i => i.id, i => i.version);
            }
        }

        Debug.Log($"✅ [VersionCheck] All versions match: {allMatch}");
        return allMatch;
    }

    // Helper to handle one category block
    private IEnumerator ProcessDownloadItems(GameData.MasterVersionData data, int[] filterCategories, float progressOffset, float progressWeight, string tourID = "", string freePlayID = "", string trackID = "", Action<string> onStatusUpdate = null)
    {
        // 1. Calculate expected total items
        int totalItems = 0;

        // Filters tracks and track textures by trackID before counting, sizing and downloading, so
        // all three steps see the same lists. It then checks storage, counts progress units, and
        // processes cars, drivers, tracks, car textures, driver textures and track textures in
        // that order.
        List<GameData.TrackItemData> trackItemsToProcess = data.track?.data;
        if (!string.IsNullOrEmpty(trackID) && trackItemsToProcess != null)
        {
            trackItemsToProcess = trackItemsToProcess.Where(t => t != null && !string.IsNullOrEmpty(t.id) && t.id.Trim().Equals(trackID.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        List<GameData.TextureItemData> trackTextureItemsToProcess = data.track_texture?.data;
        if (!string.IsNullOrEmpty(trackID) && trackTextureItemsToProcess != null)
        {
            trackTextureItemsToProcess = trackTextureItemsToProcess.Where(t => t != null && !string.IsNullOrEmpty(t.subject_id) && t.subject_id.Trim().Equals(trackID.Trim(), StringComparison.OrdinalIgnoreCase)).ToList();
        }

        long totalPendingBytes = CalculatePendingDownloadBytes(data, filterCategories, trackItemsToProcess, trackTextureItemsToProcess);
        // Requires 200 MiB of headroom on top of the pending bytes. For 30 MB pending: 209715200 +
        // 31457280 = 241172480 bytes.
        long requiredBytes = (200L * 1024L * 1024L) + totalPendingBytes;

        if (!DeviceStorageHelper.HasEnoughFreeSpace(requiredBytes))
        {
            Debug.LogWarning($"<color=red>{TAG} [ProcessDownloadItems] INSUFFICIENT STORAGE for batch. Required: {requiredBytes} bytes (100MB buffer + {totalPendingBytes} bytes pending). Aborting.</color>");
            // Setting the cancel flag makes the calling routines skip their completion step. If
            // storage is later freed, the popup's callback starts a new, separate
            // ProcessDownloadItems with the same arguments; the caller that started this batch has
            // already ended.
            isDownloadCancelled = true;

            if (UiManager.Instance != null)
            {
                UiManager.Instance.GuardStorageAvailable(requiredBytes, () =>
                {
                    isDownloadCancelled = false;
                    StartCoroutine(ProcessDownloadItems(data, filterCategories, progressOffset, progressWeight, tourID, freePlayID, trackID, onStatusUpdate));
                });
            }
            else
            {
                Debug.LogError($"{TAG} Insufficient storage but UiManager.Instance is null - cannot show popup.");
            }
            yield break;
        }

        // Cars, drivers, car textures and driver textures count one unit per list entry, nulls
        // included. Each track counts one unit per comma-separated URL part, so "a,b,c" adds 3.
        if (data.car?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_CARS))
                totalItems += data.car.data.Count;
        }
        if (data.driver?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVERS))
                totalItems += data.driver.data.Count;
        }
        if (trackItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACKS))
            {
                foreach (var item in trackItemsToProcess)
                {
                    if (item != null && !string.IsNullOrEmpty(GetPlatformUrl(item.prefab_url)))
                    {
                        string[] urlsForCount = GetPlatformUrl(item.prefab_url).Split(',');
                        totalItems += urlsForCount.Length;
                    }
                }
            }
        }
        
        if (data.car_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TEXTURES))
                totalItems += data.car_texture.data.Count;
        }
        if (data.driver_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVER_TEXTURES))
                totalItems += data.driver_texture.data.Count;
        }
        if (trackTextureItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACK_TEXTURES))
                totalItems += trackTextureItemsToProcess.Count;
        }

        // With nothing to process, the slice is filled at once and the routine waits for the bar
        // to catch up.
        if (totalItems == 0)
        {
            float targetEnd = progressOffset + progressWeight;
            targetProgress = targetEnd;
            while (visualProgress < targetEnd - 0.01f) yield return null;
            yield break;
        }

        int processedCount = 0;

        // Internal Helper to map 0-1 progress to global progress range
        Action<float> calculateTarget = (itemInternalPercent) =>
        {
            // Maps an item's own 0–1 progress onto the slice. With 4 units, 1 done and the current
            // item half done: 0.25 + 0.125 = 0.375 locally; with offset 0.5 and weight 0.5 the
            // global target is 0.6875.
            float basePerItem = (1f / totalItems);
            float contribution = (itemInternalPercent / totalItems);
            float localSectionTarget = ((processedCount) * basePerItem) + contribution;
            float globalTarget = progressOffset + (progressWeight * localSectionTarget);

            // ✨ MONOTONIC COMPLETION ✨
            // Only update targetProgress if it increases. 
            targetProgress = Mathf.Max(targetProgress, globalTarget);
        };

        #region Cars, Drivers, Tracks,Cars Texture, Diver Texture, Track Texture Data Store Initialize

        // 2. PROCESS CARS
        if (data.car?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_CARS))
            {
                onStatusUpdate?.Invoke("Preparing Car...");
                foreach (var item in data.car.data)
                {
                    // Null entries still advance the count, because they were included in
                    // totalItems.
                    if (item == null)
                    {
                        processedCount++;
                        calculateTarget(0f);
                        continue;
                    }
                    if (item.prefab_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.prefab_url)))
                    {
                        // SmartSyncItem reports 0–1 for this item; car and driver items get no
                        // tournament or free-play id and is_default 0.
                        yield return SmartSyncItem(item.id, item.name, item.version, item.prefab_url, item.file_size, CAT_ID_CARS, (p) =>
                        {
                            calculateTarget(p);
                        }, "", "", 0, onStatusUpdate);
                    }
                    // Counting the item as done and recomputing with 0 moves the target to the
                    // start of the next unit.
                    processedCount++;
                    calculateTarget(0f);
                }

                // The category version is stored only after the whole loop and only when not
                // cancelled. A cancelled batch keeps the old category version, so the next version
                // call asks for these items again.
                if (!string.IsNullOrEmpty(data.car?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_CARS, data.car.version);
                }
            }
        }

        // 3. PROCESS DRIVERS
        if (data.driver?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVERS))
            {
                onStatusUpdate?.Invoke("Preparing Driver...");
                foreach (var item in data.driver.data)
                {
                    if (item == null)
                    {
                        processedCount++;
                        calculateTarget(0f);
                        continue;
                    }
                    if (item.prefab_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.prefab_url)))
                    {
                        yield return SmartSyncItem(item.id, item.name, item.version, item.prefab_url, item.file_size, CAT_ID_DRIVERS, (p) =>
                        {
                            calculateTarget(p);
                        }, "", "", 0, onStatusUpdate);
                    }
                    processedCount++;
                    calculateTarget(0f);
                }

                if (!string.IsNullOrEmpty(data.driver?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_DRIVERS, data.driver.version);
                }
            }
        }

        // 4. PROCESS TRACKS
        if (trackItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACKS))
            {
                onStatusUpdate?.Invoke("Building Track...");
                foreach (var item in trackItemsToProcess)
                {
                    if (item == null)
                    {
                        // A null or URL-less track counts two units regardless of how many URL
                        // parts it might have had.
                        processedCount += 2;
                        calculateTarget(0f);
                        continue;
                    }

                    string rawUrl = GetPlatformUrl(item.prefab_url);
                    if (string.IsNullOrEmpty(rawUrl) || rawUrl.Trim() == "")
                    {
                        Debug.LogWarning("⚠️ Skipping Track '" + item.name + "' because prefab_url is empty.");
                        processedCount += 2;
                        calculateTarget(0f);
                        continue;
                    }

                    // The track's prefab_url can hold several comma-separated URLs; each part is
                    // handled as its own download.
                    string[] urls = rawUrl.Split(',');

                    // The 1st URL is the track itself and is stored in the Tracks table (CAT_ID_TRACKS).
                    string firstUrl = urls.Length > 0 ? urls[0].Trim() : "";
                    if (!string.IsNullOrEmpty(firstUrl) && firstUrl.ToLower().StartsWith("http"))
                    {
                        // The single URL is placed in every platform field, so SmartSyncItem's
                        // GetPlatformUrl sees only that part.
                        var trackUrlData = new GameData.PlatformUrlData
                        { android = firstUrl, ios = firstUrl, windows = firstUrl, mac = firstUrl };
                        // Tournament and free-play ids are passed on, but SmartSyncItem uses them
                        // only when naming texture files.
                        yield return SmartSyncItem(item.id, item.name, item.version, trackUrlData, item.file_size, CAT_ID_TRACKS, (p) => { calculateTarget(p); }, tourID, freePlayID, 0, onStatusUpdate);
                    }
                    // The prefab's unit is counted even when its URL part did not start with
                    // "http" and nothing was downloaded.
                    processedCount++;
                    calculateTarget(0f);

                    // Remaining URLs are the track's scene parts, stored in the TrackScenes table
                    for (int i = 1; i < urls.Length; i++)
                    {
                        string url = urls[i].Trim();
                        if (!string.IsNullOrEmpty(url) && url.ToLower().StartsWith("http"))
                        {
                            // Scene ids and names get "_1", "_2" and so on only when there are two
                            // or more scene parts; a single scene is plain "<id>_scn".
                            string subId = urls.Length > 2 ? $"_{i}" : "";
                            var sceneUrlData = new GameData.PlatformUrlData
                            { android = url, ios = url, windows = url, mac = url };

                            // Every scene part shares the track's version and file_size.
                            yield return SmartSyncItem(
                                item.id + "_scn" + subId,
                                item.name + "_Scene" + subId,
                                item.version,
                                sceneUrlData,
                                item.file_size,
                                CAT_ID_TRACK_SCENES,
                                (p) => { calculateTarget(p); },
                                tourID, freePlayID, 0, onStatusUpdate
                            );
                        }
                        processedCount++;
                        calculateTarget(0f);
                    }
                }
                if (!string.IsNullOrEmpty(data.track?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_TRACKS, data.track.version);
                    // The scene category takes the track category's version, since scenes arrive
                    // as part of the track list.
                    UpdateCategoryVersion(CAT_ID_TRACK_SCENES, data.track.version);
                }
            }
        }

        // 5. PROCESS CAR TEXTURES
        if (data.car_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TEXTURES))
            {
                onStatusUpdate?.Invoke("Applying Car Texture...");
                foreach (var item in data.car_texture.data)
                {
                    if (item == null)
                    {
                        processedCount++;
                        calculateTarget(0f);
                        continue;
                    }
                    if (item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        // The identifier comes from the texture URL's file name and becomes both
                        // the database Name and the base of the bundle file name.
                        string identifier = ExtractAssetIdentifierFromUrl(GetPlatformUrl(item.texture_url), "texture");
                        // A missing is_default counts as 0, which lets SmartSyncItem add the
                        // tournament or free-play suffix.
                        int isDefaultVal = (item.is_default.HasValue) ? item.is_default.Value : 0;

                        yield return SmartSyncItem(item.id, identifier, item.version, item.texture_url, item.file_size, CAT_ID_TEXTURES, (p) =>
                        {
                            calculateTarget(p);
                        }, tourID, freePlayID, isDefaultVal, onStatusUpdate);
                    }
                    processedCount++;
                    calculateTarget(0f);
                }

                if (!string.IsNullOrEmpty(data.car_texture?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_TEXTURES, data.car_texture.version);
                }
            }
        }

        // 6. PROCESS DRIVER TEXTURES
        if (data.driver_texture?.data != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_DRIVER_TEXTURES))
            {
                onStatusUpdate?.Invoke("Applying Driver Texture...");
                foreach (var item in data.driver_texture.data)
                {
                    if (item == null)
                    {
                        processedCount++;
                        calculateTarget(0f);
                        continue;
                    }
                    if (item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        string identifier = ExtractAssetIdentifierFromUrl(GetPlatformUrl(item.texture_url), "texture");
                        int isDefaultVal = (item.is_default.HasValue) ? item.is_default.Value : 0;

                        yield return SmartSyncItem(item.id, identifier, item.version, item.texture_url, item.file_size, CAT_ID_DRIVER_TEXTURES, (p) =>
                        {
                            calculateTarget(p);
                        }, tourID, freePlayID, isDefaultVal, onStatusUpdate);
                    }
                    processedCount++;
                    calculateTarget(0f);
                }

                if (!string.IsNullOrEmpty(data.driver_texture?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_DRIVER_TEXTURES, data.driver_texture.version);
                }
            }
        }

        // 7. PROCESS TRACK TEXTURES
        if (trackTextureItemsToProcess != null)
        {
            if (filterCategories == null || filterCategories.Contains(CAT_ID_TRACK_TEXTURES))
            {
                onStatusUpdate?.Invoke("Applying Track Texture...");
                foreach (var item in trackTextureItemsToProcess)
                {
                    if (item == null)
                    {
                        processedCount++;
                        calculateTarget(0f);
                        continue;
                    }
                    if (item.texture_url != null && !string.IsNullOrEmpty(GetPlatformUrl(item.texture_url)))
                    {
                        string identifier = ExtractAssetIdentifierFromUrl(GetPlatformUrl(item.texture_url), "texture");
                        int isDefaultVal = (item.is_default.HasValue) ? item.is_default.Value : 0;

                        yield return SmartSyncItem(item.id, identifier, item.version, item.texture_url, item.file_size, CAT_ID_TRACK_TEXTURES, (p) =>
                        {
                            calculateTarget(p);
                        }, tourID, freePlayID, isDefaultVal, onStatusUpdate);
                    }
                    processedCount++;
                    calculateTarget(0f);
                }

                if (!string.IsNullOrEmpty(data.track_texture?.version) && !isDownloadCancelled)
                {
                    UpdateCategoryVersion(CAT_ID_TRACK_TEXTURES, data.track_texture.version);
                }
            }
        }

        // Fills the slice whatever the running count reached, then waits until the bar is within
        // 0.01 of it, so the caller continues only after the visible bar has caught up.
        float finalTarget = progressOffset + progressWeight;
        targetProgress = finalTarget;

        while (visualProgress < finalTarget - 0.01f)
        {
            yield return null;
        }
        #endregion
    }

    // --- Helper Functions ---
    // Mark sync as complete and move progress to 95%
    private void FinishSync()
    {
        // Stops the target at 0.95; FinalFillRoutine raises it to 1 once the bar is near 0.94.
        // FinishRoutine only waits half a second.
        isSyncCompleted = true;
        targetProgress = 0.95f; // Stop at 95% so the last 5% is visual filling

        // Start the final "Fill to 100%" coroutine
        StartCoroutine(FinalFillRoutine());
        StartCoroutine(FinishRoutine());
    }

    // Logic to jump visual to 100% once 95% is reached
    private IEnumerator FinalFillRoutine()
    {
        // Wait until visual reaches 95%
        while (visualProgress < 0.94f) yield return null;

        // Now force into 100%
        targetProgress = 1f;
    }

    private IEnumerator FinishRoutine()
    {
        yield return new WaitForSeconds(0.5f);
    }

    #endregion

    #region Smart Sync Item & Download Logic

    /// <summary>
    /// Decides whether one asset needs downloading, removes files of an outdated version, downloads
    /// each of its URLs, and records the joined bundle names. It reports progress from 0 to 1
    /// through onProgress and ends with 1 on every path that gets past the cancel and storage
    /// checks.
    /// </summary>
    private IEnumerator SmartSyncItem(string id, string name, string version, GameData.PlatformUrlData urlData, GameData.FileSizeData fileSize, int catID, Action<float> onProgress, string tournamentID = "", string freePlayID = "", int isDefault = 0, Action<string> onStatusUpdate = null)
    {
        Debug.Log($"<color=cyan>{TAG} [SmartSync] Starting sync for: {name} (ID: {id}, Cat: {catID}, TourID: {tournamentID}, FreePlayID: {freePlayID}, IsDefault: {isDefault})</color>");

        // 🔥 CHECK CANCELLATION FLAG FIRST
        if (isDownloadCancelled)
        {
            Debug.LogWarning($"<color=red>{TAG} [SmartSync] CANCELLED: {name}. Download was cancelled by user.</color>");
            yield break;
        }

        // The row is looked up by trimmed id in the table for catID; a missing row means a
        // first-time download.
        AssetItem localItem = GetAssetFromDB(id, catID);

        bool localFileActuallyExists = false;
        bool versionMatches = false;
        bool oldVersionDetected = false;

        // Texture categories take their file name from the asset name rather than from the URL.
        bool isTextureCategory = (catID == CAT_ID_TEXTURES || catID == CAT_ID_DRIVER_TEXTURES || catID == CAT_ID_TRACK_TEXTURES);

        if (localItem != null)
        {
            Debug.Log($"{TAG} [SmartSync] Found local record. DB Version: {localItem.Version}, Server Version: {version}");

            // Verify that the saved bundle file exists on disk
            string subFolder = GetSubfolderName(catID);
            if (!string.IsNullOrEmpty(localItem.BundleName))
            {
                // Only the first stored bundle name is checked for existence and integrity.
                string savedNames = localItem.BundleName.Split(',')[0];
                string localFilePath = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, subFolder, savedNames.ToLower());
                localFileActuallyExists = File.Exists(localFilePath);

                if (localFileActuallyExists)
                {
                    string errInt;
                    if (!AssetBundleDownloader.IsValidAssetBundleFile(localFilePath, out errInt, false))
                    {
                        Debug.LogWarning($"{TAG} [SmartSync] Existing file failed integrity check ({errInt}): {localFilePath}. Forcing re-download.");
                        localFileActuallyExists = false;
                    }
                }

                Debug.Log($"{TAG} [SmartSync] Checking file: {localFilePath} | Exists: {localFileActuallyExists}");
            }

            // versionMatches is true when the local version is equal to or above the server's.
            oldVersionDetected = IsNewerVersion(localItem.Version, version);
            versionMatches = !oldVersionDetected;

            Debug.Log($"{TAG} [SmartSync] Version Comparison: Matches/Newer? {versionMatches}");

            if (oldVersionDetected)
            {
                Debug.Log($"<color=red>{TAG} [SmartSync] New version detected for {name}. Cleaning up old files...</color>");

                if (!string.IsNullOrEmpty(localItem.BundleName))
                {
                    string subFolderCleaning = GetSubfolderName(catID);
                    string[] filesToDelete = localItem.BundleName.Split(',');
                    foreach (var oldFile in filesToDelete)
                    {
                        if (!string.IsNullOrEmpty(oldFile))
                        {
                            string path = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, subFolderCleaning, oldFile.ToLower());
                            // Each old bundle is unloaded through a coroutine on the downloader,
                            // started by name; the file is deleted right after it starts, without
                            // waiting for it to finish.
                            AssetBundleDownloader.instance.StartCoroutine("ForceUnloadSpecificBundle", oldFile);

                            if (File.Exists(path))
                            {
                                try
                                {
                                    // A failed delete is only logged; the new download will write
                                    // to the same path when the file name is unchanged.
                                    File.Delete(path);
                                    Debug.Log($"{TAG} Deleted: {oldFile}");
                                }
                                catch (Exception e)
                                {
                                    Debug.LogError($"{TAG} Delete failed: {e.Message}");
                                }
                            }
                        }
                    }
                }
                // After cleanup the asset is treated as missing, so the download below always
                // runs.
                localFileActuallyExists = false;
            }
        }
        else
        {
            Debug.Log($"{TAG} [SmartSync] No local record found in DB for ID: {id}");
        }

        // --- DECISION ---
        bool skipDownload = (localItem != null && localFileActuallyExists && versionMatches);

        if (skipDownload)
        {
            Debug.Log($"<color=green>{TAG} [SmartSync] SKIPPING {name}. Already up to date.</color>");
            onProgress?.Invoke(1f);
            yield break;
        }

        Debug.Log($"<color=orange>{TAG} [SmartSync] NEEDS DOWNLOAD: {name}. Version Match: {versionMatches}, File Exists: {localFileActuallyExists}</color>");

        // 🔥 PRE-CHECK STORAGE BEFORE DOWNLOAD
        long individualRequiredBytes = (200L * 1024L * 1024L) + GetPlatformFileSizeBytes(fileSize);
        // Per-item check: 200 MiB plus this item's declared size. Failing sets the cancel flag, so
        // every later SmartSyncItem in the batch returns at its first check.
        if (!DeviceStorageHelper.HasEnoughFreeSpace(individualRequiredBytes))
        {
            Debug.LogWarning($"<color=red>{TAG} [SmartSync] INSUFFICIENT STORAGE for {name}. Required: {individualRequiredBytes} bytes. Aborting download.</color>");
            isDownloadCancelled = true;
            if (UiManager.Instance != null)
            {
                // The popup gets no retry callback here, unlike the batch-level check in
                // ProcessDownloadItems.
                UiManager.Instance.GuardStorageAvailable(individualRequiredBytes, null);
            }
            else
            {
                Debug.LogError($"{TAG} Insufficient storage but UiManager.Instance is null - cannot show popup.");
            }
            yield break;
        }

        string rawUrlString = GetPlatformUrl(urlData);
        Debug.Log($"{TAG} [SmartSync] Raw URL String: {rawUrlString}");

        if (string.IsNullOrEmpty(rawUrlString))
        {
            Debug.LogWarning($"{TAG} [SmartSync] No URL available for {name}. Skipping.");
            yield break;
        }

        // 🔥 Split multiple URLs by comma separator
        string[] allUrls = rawUrlString.Split(new[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);
        // RemoveEmptyEntries drops parts left by doubled or trailing commas.
        Debug.Log($"{TAG} [SmartSync] Detected {allUrls.Length} URLs to process.");

        List<string> savedFileNames = new List<string>();
        bool anyFileActuallyDownloaded = false;

        for (int urlIndex = 0; urlIndex < allUrls.Length; urlIndex++)
        {
            string rawUrl = allUrls[urlIndex].Trim();
            if (string.IsNullOrEmpty(rawUrl) || !rawUrl.ToLower().StartsWith("http"))
            {
                Debug.LogWarning($"{TAG} [SmartSync] Invalid URL found: {rawUrl}");
                continue;
            }

            string cleanUrl = System.Uri.UnescapeDataString(rawUrl.Split('?')[0]);
            string filename;
            try
            {
                filename = Path.GetFileName(cleanUrl).ToLower();
            }
            catch (Exception ex)
            {
                Debug.LogWarning($"{TAG} [SmartSync] Could not extract filename from URL '{rawUrl}': {ex.Message}. Skipping.");
                continue;
            }

            // Textures use a fixed bundle name built from the identifier, category tag and quality suffix
            if (isTextureCategory)
            {
                // Builds "<name>_texture" followed by the device quality suffix. A default texture
                // keeps that name; a new non-default one adds "_<tournament id>", or "_<free-play
                // id>" when there is no tournament id; an existing row reuses its first stored
                // name. Every URL of a texture item therefore gets the same file name.
                filename = (name + "_" + GetCategoryTag(catID) + GetQualitySuffix()).ToLower();
                if (isDefault == 1)
                {
                    Debug.Log($"{TAG} [SmartSync] Default texture detected (is_default=1). No suffix will be added.");
                }
                else
                {
                    if (localItem == null || string.IsNullOrEmpty(localItem.BundleName))
                    {
                        string tierID = !string.IsNullOrEmpty(tournamentID) ? tournamentID : freePlayID;
                        if (!string.IsNullOrEmpty(tierID))
                        {
                            filename = filename + "_" + tierID;
                        }
                    }
                    else
                    {
                        Debug.Log($"{TAG} [SmartSync] Asset {id} already exists in DB. Preserving existing bundle name: {localItem.BundleName}");
                        filename = localItem.BundleName.Split(',')[0].ToLower();
                    }
                }
            }

            // Names are collected in URL order and later joined with commas into BundleName.
            savedFileNames.Add(filename);
            Debug.Log($"{TAG} [SmartSync] Processing file: {filename}");

            string subFolder = GetSubfolderName(catID);
            string localPath = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, subFolder, filename);

            bool fileActuallyExists = File.Exists(localPath);
            if (fileActuallyExists)
            {
                string errInt;
                if (!AssetBundleDownloader.IsValidAssetBundleFile(localPath, out errInt, false))
                {
                    Debug.LogWarning($"{TAG} [SmartSync] File {filename} failed integrity check ({errInt}). Forcing re-download.");
                    fileActuallyExists = false;
                }
            }

            Debug.Log($"{TAG} [SmartSync-Debug] File: {filename} | Version Match: {versionMatches} | Exists on Disk: {fileActuallyExists}");

            // A file that is present, valid and not outdated is skipped, and its share of progress
            // is reported as done.
            if (fileActuallyExists && versionMatches)
            {
                Debug.Log($"<color=green>{TAG} [SmartSync] File {filename} is valid. Skipping individual download.</color>");
                onProgress?.Invoke((float)(urlIndex + 1) / allUrls.Length);
                continue;
            }

            Debug.Log($"<color=orange>{TAG} [SmartSync] DOWNLOAD TRIGGERED for: {filename} (Reason: {(versionMatches ? "File Missing" : "New Version Available")})</color>");

            // Pass the raw URL directly without modifying it
            Debug.Log($"<color=white>{TAG} [SmartSync] CALLING DownloadWithFallback for: {filename}</color>");
            Debug.Log($"{TAG} [SmartSync] URL: {rawUrl}");

            // Mark anyFileActuallyDownloaded to true
            anyFileActuallyDownloaded = true;

            // Copies the loop index for the lambda. With 3 URLs and the second one half done: (1 +
            // 0.5) / 3 = 0.5.
            int currentSubIndex = urlIndex;
            // pass empty string for suffix since we don't want any modifications to the raw URL
            yield return DownloadWithFallback(id, filename, subFolder, version, rawUrl, "", catID, (p) =>
            {
                // Same formula as the skip path above, so progress keeps rising across the item's
                // URLs.
                float contribution = (currentSubIndex + p) / allUrls.Length;
                onProgress?.Invoke(contribution);
            }, onStatusUpdate);
        }

        // Update DB (join all file names if they occupy multiple paths)
        if (anyFileActuallyDownloaded || localItem == null)
        {
            string finalBundleNames = string.Join(",", savedFileNames);
            Debug.Log($"<color=yellow>{TAG} [SmartSync] SYNC COMPLETE. Updating DB for {id} with BundleNames: {finalBundleNames}</color>");
            // Writes when anything was downloaded or no row existed. An empty joined name leaves
            // BundleName untouched, because UpdateAssetDBContext omits an empty bundle name.
            UpdateAssetDBContext(id, name, version, catID, finalBundleNames);
        }
        else
        {
            Debug.Log($"<color=green>{TAG} [SmartSync] No DB update required for {name}. Files were already perfect.</color>");
        }

        // Reached even after a cancelled download, so callers always see this item at 100%.
        onProgress?.Invoke(1f);
    }

    // Utility to extract clean identifier from an url
    private string ExtractAssetIdentifierFromUrl(string url, string defaultType)
    {
        // Turns a texture URL into a lower-case name with quality and type markers removed:
        // ".../RedLine_Texture_high.bundle?x" gives "redline_texture_high", then
        // "redline_texture", then "redline". Replace removes these markers anywhere in the name,
        // not just at the end.
        if (string.IsNullOrEmpty(url))
            return $"{defaultType}_unknown";
            
        try
        {
            string cleanUrl = Uri.UnescapeDataString(url.Split('?')[0]);
            string fileName = Path.GetFileNameWithoutExtension(cleanUrl).ToLower();
            
            // Strip known quality suffixes to get clean identifier
            fileName = fileName.Replace("_low", "").Replace("_med", "").Replace("_high", "");
            
            // Also clean typical tag suffix patterns if included
            fileName = fileName.Replace("_texture", "").Replace("_driver", "").Replace("_track", "");
            fileName = fileName.Trim('_');
            
            // Anything that leaves nothing, or throws while parsing, falls back to
            // "<type>_unknown".
            return string.IsNullOrEmpty(fileName) ? $"{defaultType}_unknown" : fileName;
        }
        catch
        {
            return $"{defaultType}_unknown";
        }
    }

    /// <summary>
    /// Downloads one file, retrying without limit until the downloader reports success or the
    /// cancel flag is set. Each attempt first waits for confirmed connectivity. A 404 on a URL with
    /// a suffix drops the suffix once; other failures show a retry message and wait 2 s.
    /// </summary>
    private IEnumerator DownloadWithFallback(string id, string bundleName, string subFolder, string version, string baseUrl, string suffix, int catID, Action<float> onProgress, Action<string> onStatusUpdate = null)
    {
        Debug.Log($"DownloadWithFallback");
        // 🔥 CHECK CANCELLATION FLAG FIRST
        if (isDownloadCancelled)
        {
            Debug.LogWarning($"<color=red>{TAG} [DownloadWithFallback] CANCELLED: {bundleName}. Download was cancelled by user.</color>");
            yield break;
        }

        // Destination passed to the downloader, relative to the GameAssets folder layout used
        // elsewhere in this class.
        string relativePath = System.IO.Path.Combine(ASSET_BUNDLE_FOLDER_NAME, subFolder, bundleName);

        bool success = false;
        bool triedFallback = false;

        // Determine active URL to download (with quality suffix if appendable)
        string activeUrl = baseUrl;
        // A suffix is appended only when given, when the URL is not a firebasestorage link, and
        // when the URL does not already end with it. SmartSyncItem passes an empty suffix, so its
        // URLs are used unchanged.
        if (!string.IsNullOrEmpty(suffix) && !activeUrl.Contains("firebasestorage") && !activeUrl.EndsWith(suffix))
        {
            activeUrl += suffix;
        }

        int retryCount = 0;
        while (!success)
        {
            // 🔥 CHECK CANCELLATION FLAG INSIDE RETRY LOOP
            if (isDownloadCancelled)
            {
                Debug.LogWarning($"<color=red>{TAG} [DownloadWithFallback] CANCELLED during retry: {bundleName}. Download was cancelled by user.</color>");
                yield break;
            }

            yield return WaitForInternet();
            // Clears the retry message before each attempt so tips can show during the transfer.
            currentErrorMessage = "";

            // The downloader reports success through the callback; LastError is read only after a
            // failure.
            yield return AssetBundleDownloader.instance.DownloadDirectly(activeUrl, relativePath, version, onProgress, (result) =>
            {
                success = result;
            });

            if (success) break;

            retryCount++;
            string err = AssetBundleDownloader.instance.LastError;

            if (err.Contains("404") && !triedFallback && !string.IsNullOrEmpty(suffix))
            {
                Debug.LogWarning($"⚠️ 404 on '{activeUrl}'. Fallback...");
                triedFallback = true;
                // Revert active URL back to clean base
                if (activeUrl.EndsWith(suffix))
                {
                    // After the fallback the plain URL is retried at once, without the 2 s pause.
                    activeUrl = activeUrl.Substring(0, activeUrl.Length - suffix.Length);
                }
            }
            else
            {
                Debug.LogWarning($"❌ Download Failed: {err}. Retrying...");
                // Picked up by ShowRandomTips, which shows it in place of tips until the next
                // attempt clears it.
                currentErrorMessage = "Connection unstable. Retrying...";
                yield return new WaitForSeconds(2f);
            }
        }
        // Cleared on success so the tip rotation resumes.
        currentErrorMessage = "";
    }

    #endregion

    #region Track Data Reconciliation

    /// <summary>
    /// Removes local tracks the server no longer lists, together with their textures and scenes;
    /// the work runs as a coroutine.
    /// </summary>
    public void ProcessTrackDataReconciliation(List<GameData.TrackDataItem> trackData)
    {
        if (!isDBReady)
        {
            Debug.LogWarning("⚠️ [DB] Skipped ProcessTrackDataReconciliation: DB not ready yet.");
            return;
        }

        // An absent/empty track_data must never be read as "the user has ZERO
        // tracks assigned" — that would wipe every installed track and its textures.
        if (trackData == null || trackData.Count == 0)
        {
            // An empty or missing list is ignored rather than treated as "no tracks", so nothing
            // is deleted.
            Debug.LogWarning("⚠️ [DeleteAssets] track_data was empty or missing — skipping track reconciliation this fetch.");
            return;
        }

        StartCoroutine(TrackReconciliationRoutine(trackData));
    }

    /// <summary>
    /// Reconciles all locally-synced tracks against the track ids the server
    /// returned, deleting any local track (with its textures and scenes) that
    /// is no longer referenced.
    /// </summary>
    private IEnumerator TrackReconciliationRoutine(List<GameData.TrackDataItem> trackData)
    {
        // Ids are trimmed and compared case-insensitively, matching the trimmed comparison below.
        HashSet<string> activeTrackIds = new HashSet<string>(
            trackData.Where(t => t != null && !string.IsNullOrEmpty(t.id)).Select(t => t.id.Trim()),
            StringComparer.OrdinalIgnoreCase);

        // Reads every row into a list first, so deleting rows inside the loop does not disturb the
        // iteration.
        List<AssetItem> localTracks = GetAllAssetItems(TABLE_TRACKS);
        foreach (AssetItem track in localTracks)
        {
            if (activeTrackIds.Contains(track.AssetID.Trim())) continue;

            Debug.Log($"<color=red>[DeleteAssets] Track '{track.Name}' (ID: {track.AssetID}) not in track_data — deleting.</color>");

            yield return DeleteAssetFilesAndDbRow(track.AssetID, CAT_ID_TRACKS);

            // Track textures are matched by name slug: "Grand Loop" becomes "grandloop", which
            // matches texture names "grandloop" and "grandloop_…".
            string baseKey = ToTrackSlug(track.Name);
            if (!string.IsNullOrEmpty(baseKey))
            {
                yield return DeleteRowsByPredicate(CAT_ID_TRACK_TEXTURES, name => !string.IsNullOrEmpty(name) &&
                    (name.Equals(baseKey, StringComparison.OrdinalIgnoreCase) ||
                     name.StartsWith(baseKey + "_", StringComparison.OrdinalIgnoreCase)));
            }

            // Removes every scene row whose id starts with "<trackID>_scn", covering single and
            // numbered scenes.
            yield return DeleteRowsByIdPrefix(CAT_ID_TRACK_SCENES, track.AssetID.Trim() + "_scn");
        }
    }

    /// <summary>
    /// Lower-cases and removes spaces, the same form ExtractAssetIdentifierFromUrl produces for
    /// texture names.
    /// </summary>
    private string ToTrackSlug(string rawName)
    {
        if (string.IsNullOrEmpty(rawName)) return "";
        return rawName.Trim().ToLowerInvariant().Replace(" ", "");
    }

    /// <summary>
    /// Unloads and deletes this asset's bundle files and removes its DB row.
    /// File and DB work runs on the SQLite worker thread.
    /// </summary>
    private IEnumerator DeleteAssetFilesAndDbRow(string assetID, int catID)
    {
        // The row is read on the main thread; a missing row means there is nothing to delete.
        AssetItem item = GetAssetFromDB(assetID, catID);
        if (item == null) yield break;

        string table = GetTableForCategory(catID);
        string subFolder = GetSubfolderName(catID);
        List<string> files = string.IsNullOrEmpty(item.BundleName)
            ? new List<string>()
            : item.BundleName.Split(',').Where(f => !string.IsNullOrEmpty(f)).ToList();

        foreach (string file in files)
        {
            // Unloading runs before the files go, so no loaded bundle still refers to a file being
            // deleted.
            AssetBundleDownloader.instance.StartCoroutine("ForceUnloadSpecificBundle", file);
        }
        // Yields one frame between starting the unloads and deleting the files.
        yield return null;

        List<string> filePaths = files
            .Select(file => Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, subFolder, file.ToLower()))
            .ToList();

        // File deletion and the row delete run on the worker thread; the coroutine polls the task
        // each frame until it finishes. A failed file delete is logged and the row is still
        // removed.
        Task<bool> deleteTask = RunDbActionAsync(() =>
        {
            foreach (string path in filePaths)
            {
                try
                {
                    if (File.Exists(path)) File.Delete(path);
                    Debug.Log($"{TAG} [DeleteAssets] Deleted file: {path}");
                }
                catch (Exception ex) { Debug.LogError($"❌ [DeleteAssets] File delete failed for {path}: {ex.Message}"); }
            }

            try
            {
                SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
                {
                    fieldName = "AssetID",
                    value = assetID,
                    condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
                };
                db.DeleteRow(table, cond);
                Debug.Log($"{TAG} [DeleteAssets] Deleted DB row: {assetID} from {table}");
            }
            catch (Exception ex) { Debug.LogError($"❌ [DeleteAssets] DB row delete failed for {assetID} in {table}: {ex.Message}"); }
        }, "DeleteAsset-" + table);
        while (!deleteTask.IsCompleted) yield return null;
    }

    private IEnumerator DeleteRowsByPredicate(int catID, Func<string, bool> nameMatches)
    {
        string table = GetTableForCategory(catID);
        if (string.IsNullOrEmpty(table)) yield break;

        // Matches on the Name column only; the id argument of the predicate is ignored here.
        List<string> matchingKeys = CollectMatchingAssetIDs(table, (assetIdValue, nameValue) => nameMatches(nameValue));
        foreach (string key in matchingKeys) yield return DeleteAssetFilesAndDbRow(key, catID);
    }

    /// <summary>
    /// One-shot cleanup for the retired standalone driver asset category (ID 3).
    /// Deletes the driver bundle folder and clears the Drivers table. Runs to
    /// completion before InitialSplashCallRoutine starts.
    /// </summary>
    private IEnumerator CleanupLegacyDriverBundlesRoutine()
    {
        // Deletes the whole Drivers bundle folder and all rows of the Drivers table on the worker
        // thread, and finishes before the splash call starts.
        string driverFolder = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME, GetSubfolderName(CAT_ID_DRIVERS));
        Task<bool> cleanupTask = RunDbActionAsync(() =>
        {
            try
            {
                if (Directory.Exists(driverFolder))
                {
                    Directory.Delete(driverFolder, true);
                    Debug.Log($"{TAG} [DriverCleanup] Deleted driver bundle folder: {driverFolder}");
                }
            }
            catch (Exception ex) { Debug.LogError($"❌ [DriverCleanup] Failed to delete driver folder: {ex.Message}"); }

            try
            {
                // Raw SQL empties the table in one statement rather than one row at a time.
                db.ExecuteNonQuery("DELETE FROM Drivers");
                Debug.Log($"{TAG} [DriverCleanup] Cleared all rows from Drivers");
            }
            catch (Exception ex) { Debug.LogError($"❌ [DriverCleanup] Failed to clear Drivers: {ex.Message}"); }
        }, "DriverCleanup");
        while (!cleanupTask.IsCompleted) yield return null;
    }

    private IEnumerator DeleteRowsByIdPrefix(int catID, string idPrefix)
    {
        string table = GetTableForCategory(catID);
        if (string.IsNullOrEmpty(table)) yield break;

        // Prefix match on AssetID, case-insensitive.
        List<string> matchingKeys = CollectMatchingAssetIDs(table, (assetIdValue, nameValue) => assetIdValue.StartsWith(idPrefix, StringComparison.OrdinalIgnoreCase));
        foreach (string key in matchingKeys) yield return DeleteAssetFilesAndDbRow(key, catID);
    }

    /// <summary>
    /// Snapshot of a table as plain C# values. The reader is always disposed
    /// before returning.
    /// </summary>
    private List<AssetItem> GetAllAssetItems(string table)
    {
        // Rows with an empty AssetID are skipped. A failure part way through is logged and the
        // rows read so far are returned.
        List<AssetItem> items = new List<AssetItem>();
        DBReader reader = null;
        try
        {
            reader = db.GetAllData(table);
            if (reader != null)
            {
                while (reader.Read())
                {
                    string assetId = reader.GetStringValue("AssetID");
                    if (string.IsNullOrEmpty(assetId)) continue;
                    items.Add(new AssetItem
                    {
                        AssetID = assetId,
                        Name = reader.GetStringValue("Name"),
                        Version = reader.GetStringValue("Version"),
                        BundleName = reader.GetStringValue("BundleName")
                    });
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DeleteAssets] Scan failed on {table}: {e.Message}");
        }
        finally
        {
            if (reader != null) { try { reader.Dispose(); } catch { } }
        }
        return items;
    }

    private List<string> CollectMatchingAssetIDs(string table, Func<string, string, bool> predicate)
    {
        // Works on a snapshot from GetAllAssetItems, so no reader is open while the matching rows
        // are deleted.
        return GetAllAssetItems(table)
            .Where(item => predicate(item.AssetID, item.Name))
            .Select(item => item.AssetID)
            .ToList();
    }

    #endregion

    #region DB Worker Queue
    // Queues work on the dedicated SQLite thread; the task completes with true on success.
    private Task<bool> RunDbActionAsync(Action dbWork, string sourceLabel)
    {
        // RunContinuationsAsynchronously keeps code awaiting this task from running on the worker
        // thread inside SetResult. The task completes with false when the queue is closed, when
        // Add races with CompleteAdding, or when the work throws; otherwise with true.
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        // Hand the work to the one dedicated SQLite thread and report back when it finishes.
        if (dbWorkQueue == null || dbWorkQueue.IsAddingCompleted)
        {
            tcs.SetResult(false);
            return tcs.Task;
        }

        try
        {
            dbWorkQueue.Add(() =>
            {
                try { dbWork(); tcs.SetResult(true); }
                catch (Exception ex) { Debug.LogError($"❌ [DB-Async-{sourceLabel}] {ex.Message}"); tcs.SetResult(false); }
            });
        }
        catch (InvalidOperationException)
        {
            // Add throws InvalidOperationException when CompleteAdding happens between the check
            // above and this call.
            tcs.SetResult(false);
        }
        return tcs.Task;
    }


    #endregion

    #region Database Structure & Migration

    /// <summary>
    /// Creates the master-category table, seven asset tables sharing one column layout, and the two
    /// version tables. The asset tables are named after the categories they hold.
    /// </summary>
    private void CreateTables()
    {
        // Table 1: Master Categories
        CreateSimpleTable(TABLE_CATEGORY);

        // Table 2: Asset Tables
        CreateAssetTable(TABLE_CARS);
        CreateAssetTable(TABLE_CAR_TEXTURES);
        CreateAssetTable(TABLE_DRIVERS);
        CreateAssetTable(TABLE_DRIVER_TEXTURES);
        CreateAssetTable(TABLE_TRACKS);
        CreateAssetTable(TABLE_TRACK_TEXTURES);
        CreateAssetTable(TABLE_TRACK_SCENES);

        // Tournament & FreePlay Version Tables
        CreateTournamentVersionTable(TABLE_TOURNAMENT_VERSION);
        CreateFreePlayVersionTable(TABLE_FREEPLAY_VERSION);

        Debug.Log("✅ [DB] Schema Verified.");
    }

    //  FreePlay Version Table
    private void CreateFreePlayVersionTable(string tableName)
    {
        // One row per free-play id: the id field and a version column named after the table.
        SQLiteDatabase.DBSchema schema = new SQLiteDatabase.DBSchema(tableName);

        // Define Fields
        schema.AddField("FreePlayID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 50, false, true, true);
        // The column name equals TABLE_FREEPLAY_VERSION; SaveOrUpdateFreePlayVersion and
        // IsFreePlayVersionUpToDate use the same constant as the field name.
        schema.AddField(TABLE_FREEPLAY_VERSION, SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 20, false, false, false);

        db.CreateTable(schema);
        Debug.Log($"📝 [DB] Schema verification completed for table: {tableName}");
    }


    // Tournament Version Table
    private void CreateTournamentVersionTable(string tableName)
    {
        SQLiteDatabase.DBSchema schema = new SQLiteDatabase.DBSchema(tableName);

        // Define Fields
        schema.AddField("TournamentID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 50, false, true, true);  // Primary Key
        // As in the free-play table, the version column is named after the table itself.
        schema.AddField(TABLE_TOURNAMENT_VERSION, SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 20, false, false, false);

        db.CreateTable(schema);
        Debug.Log($"📝 [DB] Schema verification completed for table: {tableName}");
    }

    // --- SCHEMA CREATION HELPERS ---

    private void CreateSimpleTable(string tableName)
    {
        // Rows are keyed by AssetID values from GetMasterUniqueKey such as "1_Cars", and Version
        // holds that category's version text.
        SQLiteDatabase.DBSchema schema = new SQLiteDatabase.DBSchema(tableName);

        schema.AddField("CategoryID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_INT, 0, false, false, false);
        schema.AddField("Version", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 20, false, false, false);

        // AssetID for global lookup
        schema.AddField("AssetID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 50, false, true, true);

        schema.AddField("TournamentID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 50, false, false, false);


        // isPrimary = false for CategoryID
        db.CreateTable(schema);
    }

    private void CreateAssetTable(string tableName)
    {
        SQLiteDatabase.DBSchema schema = new SQLiteDatabase.DBSchema(tableName);
        // BundleName holds a comma-separated list of lower-case file names written by
        // SmartSyncItem.
        schema.AddField("AssetID", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 50, false, true, true); // Primary Key
        schema.AddField("Name", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 100, false, false, false);
        schema.AddField("Version", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 20, false, false, false);
        schema.AddField("BundleName", SQLiteDatabase.SQLiteDB.DB_DataType.DB_VARCHAR, 100, false, false, false);
        db.CreateTable(schema);
    }


    private IEnumerator SetupMasterCategoriesRoutine()
    {
        // Ensures a row exists for each of the seven categories, one per frame.
        int[] cats = new int[] {
            CAT_ID_CARS, CAT_ID_TEXTURES, CAT_ID_DRIVERS, CAT_ID_DRIVER_TEXTURES,
            CAT_ID_TRACKS, CAT_ID_TRACK_TEXTURES, CAT_ID_TRACK_SCENES
        };

        foreach (var cat in cats)
        {
            Debug.Log($"🔍 [DB] SetupMasterCategories: initializing category {cat}...");
            InitializeCategoryIfMissing(cat);
            Debug.Log($"✅ [DB] SetupMasterCategories: category {cat} done.");
            yield return null; // yield between each so the Unity thread never freezes for >1 frame
        }
    }

    private void InitializeCategoryIfMissing(int catID)
    {
        // The key has the form "<id>_<folder>", e.g. "5_Tracks", the same as GetMasterUniqueKey.
        string masterUniqueKey = $"{catID}_{GetSubfolderName(catID)}";

        // Check SQLite database first
        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "AssetID",
            value = masterUniqueKey,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        DBReader reader = null;
        bool hasRecord = false;
        try
        {
            // The reader is disposed in the finally block before any insert, so no read is still
            // open during the write.
            reader = db.Select(TABLE_CATEGORY, null, cond);
            if (reader != null)
                hasRecord = reader.Read();
        }
        catch (Exception e)
        {
            Debug.LogError($"[DB Leak Check] Failed to check category {masterUniqueKey}: {e.Message}");
        }
        finally
        {
            if (reader != null)
            {
                reader.Dispose();
                reader = null;
            }
        }

        // A row is inserted with version "0" only when missing, so stored versions survive
        // restarts.
        if (!hasRecord)
        {
            Debug.Log($"[DB] Initializing new category row: {masterUniqueKey}");
            List<SQLiteDatabase.SQLiteDB.DB_DataPair> data = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>
            {
                new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "CategoryID", value = catID.ToString() },
                new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "Version", value = "0" },
                new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "AssetID", value = masterUniqueKey }
            };
            try
            {
                // A failed insert is only logged; GetLocalCategoryVersion then reports 0 for that
                // category.
                db.Insert(TABLE_CATEGORY, data);
            }
            catch (Exception e)
            {
                Debug.LogError($"❌ [DB Leak Check] Failed to insert category {masterUniqueKey}: {e.Message}");
            }
        }
    }

    // --- SAVE FREE PLAY VERSION ---
    public void SaveOrUpdateFreePlayVersion(string freePlayID, string version)
    {
        if (!isDBReady)
        {
            Debug.LogWarning($"⚠️ [DB-FreePlay] Skipped save for {freePlayID}: DB not ready yet.");
            return;
        }

        // An empty version is stored as "0"; ids and versions are trimmed before use.
        if (string.IsNullOrEmpty(version)) version = "0";
        Debug.Log($"🔍 [SERVER-Free play] : {freePlayID} | Local: {version}");

        // 3. Safety Check
        if (string.IsNullOrEmpty(freePlayID))
        {
            // A missing id writes nothing, after the log line above.
            return;
        }

        freePlayID = freePlayID.Trim();
        version = version.Trim();

        // 4. Conditions & Data
        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "FreePlayID",
            value = freePlayID,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        // The version is written into the column named after the table.
        List<SQLiteDatabase.SQLiteDB.DB_DataPair> data = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>
        {
            new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = TABLE_FREEPLAY_VERSION, value = version }
        };

        // 5. Check Existence (Scoped to close before Write)
        bool exists = false;
        DBReader reader = null;
        try
        {
            // Select FreePlayID instead of *
            reader = db.Select(TABLE_FREEPLAY_VERSION, new List<string> { "FreePlayID" }, cond);
            // Existence is decided by whether a row comes back; the reader is then closed before
            // writing.
            if (reader != null) exists = reader.Read();
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-FreePlay] Select check failed: {e.Message}");
        }
        finally
        {
            if (reader != null) { try { reader.Dispose(); } catch { } reader = null; }
        }

        // 6. Write Data
        try
        {
            if (exists)
            {
                Debug.Log($"💾 [DB-FreePlay] Updating FreePlay ID: {freePlayID} to version: {version}");
                db.Update(TABLE_FREEPLAY_VERSION, data, cond);
            }
            else
            {
                Debug.Log($"📝 [DB-FreePlay] Inserting NEW FreePlay ID: {freePlayID} with version: {version}");
                // Inserts need the id column as well, which updates already get from the
                // condition.
                List<SQLiteDatabase.SQLiteDB.DB_DataPair> insertData = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>(data);
                insertData.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "FreePlayID", value = freePlayID });
                db.Insert(TABLE_FREEPLAY_VERSION, insertData);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-FreePlay] Insert/Update failed: {e.Message}");
        }
    }

    // --- SAVE TOURNAMENT ID ---
    public void SaveOrUpdateTournamentVersion(string tournamentID, string version)
    {
        // Same select-then-update-or-insert sequence as SaveOrUpdateFreePlayVersion, keyed by
        // TournamentID.
        if (!isDBReady)
        {
            Debug.LogWarning($"⚠️ [DB-Tournament] Skipped save for {tournamentID}: DB not ready yet.");
            return;
        }

        // An empty version is stored as "0".
        if (string.IsNullOrEmpty(version)) version = "0";
        Debug.Log($"🔍 [SERVER-Tournament] : {tournamentID} | Local: {version}");

        // 3. Safety Check
        if (string.IsNullOrEmpty(tournamentID))
        {
            return;
        }

        tournamentID = tournamentID.Trim();
        version = version.Trim();

        // 4. Conditions & Data
        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "TournamentID",
            value = tournamentID,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        List<SQLiteDatabase.SQLiteDB.DB_DataPair> data = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>
        {
            new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = TABLE_TOURNAMENT_VERSION, value = version }
        };

        // 5. Check Existence (Scoped to close before Write)
        bool exists = false;
        DBReader reader = null;
        try
        {
            // Select TournamentID instead of *
            reader = db.Select(TABLE_TOURNAMENT_VERSION, new List<string> { "TournamentID" }, cond);
            if (reader != null) exists = reader.Read();
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-Tournament] Select check failed: {e.Message}");
        }
        finally
        {
            if (reader != null) { try { reader.Dispose(); } catch { } reader = null; }
        }

        // 6. Write Data
        try
        {
            if (exists)
            {
                Debug.Log($"💾 [DB-Tournament] Updating Tournament: {tournamentID} to version: {version}");
                db.Update(TABLE_TOURNAMENT_VERSION, data, cond);
            }
            else
            {
                Debug.Log($"📝 [DB-Tournament] Inserting NEW Tournament: {tournamentID} with version: {version}");
                List<SQLiteDatabase.SQLiteDB.DB_DataPair> insertData = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>(data);
                insertData.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "TournamentID", value = tournamentID });
                db.Insert(TABLE_TOURNAMENT_VERSION, insertData);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-Tournament] Insert/Update failed: {e.Message}");
        }
    }

    // ✅ FREEPLAY VERSION MATCH CHECK
    public bool IsFreePlayVersionUpToDate(string freePlayID, string serverVersion)
    {
        // With no track id or version, IsTrackAssetUpToDate reports true, so only the free-play
        // version and the update flags decide the result.
        return IsFreePlayVersionUpToDate(freePlayID, serverVersion, "", "");
    }

    public bool IsFreePlayVersionUpToDate(string freePlayID, string serverVersion, string trackID, string trackVersion)
    {
        // Shares IsVersionUpToDate with the tournament check; only the table, the id field and the
        // log label differ.
        return IsVersionUpToDate(freePlayID, serverVersion, trackID, trackVersion,
            TABLE_FREEPLAY_VERSION, "FreePlayID", TABLE_FREEPLAY_VERSION, "FreePlay");
    }

    /// <summary>
    /// Runs a DB check on the dedicated SQLite worker thread and completes
    /// the returned task with its result (false if the queue is closed or the
    /// check throws).
    /// </summary>
    private Task<bool> RunDbCheckAsync(Func<bool> dbWork, string sourceLabel)
    {
        // Like RunDbActionAsync but carries the check's boolean result. False also covers a closed
        // queue and a thrown exception, so callers cannot tell "outdated" from "failed".
        var tcs = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);

        if (dbWorkQueue == null || dbWorkQueue.IsAddingCompleted)
        {
            tcs.SetResult(false);
            return tcs.Task;
        }

        try
        {
            dbWorkQueue.Add(() =>
            {
                try { tcs.SetResult(dbWork()); }
                catch (Exception ex) { Debug.LogError($"❌ [DB-Async-{sourceLabel}] {ex.Message}"); tcs.SetResult(false); }
            });
        }
        catch (InvalidOperationException)
        {
            tcs.SetResult(false);
        }
        return tcs.Task;
    }

    //  --- CHECK ASYNC METHOD FOR FREEPLAY ---
    public Task<bool> IsFreePlayVersionUpToDateTaskAsync(string freePlayID, string serverVersion, string trackID, string trackVersion)
    {
        // Run the existing check logic on the DB worker thread
        return RunDbCheckAsync(() => IsFreePlayVersionUpToDate(freePlayID, serverVersion, trackID, trackVersion), "FreePlay");
    }

    // --- CHECK ASYNC METHOD FOR TOURNAMENT ---
    public Task<bool> IsTournamentVersionUpToDateTaskAsync(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Run the existing check logic on the DB worker thread
        return RunDbCheckAsync(() => IsTournamentVersionUpToDate(tournamentID, serverVersion, trackID, trackVersion), "Tournament");
    }

    public IEnumerator IsFreePlayVersionUpToDateAsync(string freePlayID, string serverVersion, Action<bool> callback)
    {
        yield return IsFreePlayVersionUpToDateAsync(freePlayID, serverVersion, "", "", callback);
    }

    public IEnumerator IsFreePlayVersionUpToDateAsync(string freePlayID, string serverVersion, string trackID, string trackVersion, Action<bool> callback)
    {
        // The check runs on the worker thread; this coroutine polls the task each frame on the
        // main thread.
        var task = IsFreePlayVersionUpToDateTaskAsync(freePlayID, serverVersion, trackID, trackVersion);

        // Wait for the background task to finish
        yield return new WaitUntil(() => task.IsCompleted);

        // Return the Result
        callback?.Invoke(!task.IsFaulted && task.Result);
    }

    // ✅ TOURNAMENT VERSION MATCH CHECK
    public bool IsTournamentVersionUpToDate(string tournamentID, string serverVersion)
    {
        // Empty track arguments skip the track-asset part of the check.
        return IsTournamentVersionUpToDate(tournamentID, serverVersion, "", "");
    }

    public bool IsTournamentVersionUpToDate(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Uses the tournament table and its TournamentID field.
        return IsVersionUpToDate(tournamentID, serverVersion, trackID, trackVersion,
            TABLE_TOURNAMENT_VERSION, "TournamentID", TABLE_TOURNAMENT_VERSION, "Tournament");
    }

    public IEnumerator IsTournamentVersionUpToDateAsync(string tournamentID, string serverVersion, Action<bool> callback)
    {
        yield return IsTournamentVersionUpToDateAsync(tournamentID, serverVersion, "", "", callback);
    }

    public IEnumerator IsTournamentVersionUpToDateAsync(string tournamentID, string serverVersion, string trackID, string trackVersion, Action<bool> callback)
    {
        // A faulted task is reported to the callback as false.
        var task = IsTournamentVersionUpToDateTaskAsync(tournamentID, serverVersion, trackID, trackVersion);

        // Wait for the background task to finish
        yield return new WaitUntil(() => task.IsCompleted);

        // Return the Result
        callback?.Invoke(!task.IsFaulted && task.Result);
    }




    // 🔥 Common Version Match Logic
    private bool IsVersionUpToDate(
        string id,
        string serverVersion,
        string trackID,
        string trackVersion,
        string table,
        string idField,
        string versionField,
        string sourceLabel)
    {

        // Decision order: an empty id returns false; an empty server version depends only on the
        // update flags and the track assets; otherwise the local row is read, then the update
        // flags, the track assets, the presence of a row and finally a case-insensitive version
        // comparison each decide in turn. Example: local "3", server "3", flags clear and track
        // current gives true.
        if (string.IsNullOrEmpty(id)) return false;

        id = id.Trim();

        // 🔥 If server sends empty version, check if update flags say it's needed
        if (string.IsNullOrEmpty(serverVersion))
        {
            // If car/driver flags indicate update needed, don't skip download even with empty version
            bool updateFlagsSuggestDownload = false;
            if (GameSessionManager.Instance != null)
            {
                // Either car or driver update flag forces a download even when the server sends no
                // version.
                updateFlagsSuggestDownload = GameSessionManager.Instance.isCarUpdateNeeded || GameSessionManager.Instance.isDriverUpdateNeeded;
            }

            if (updateFlagsSuggestDownload)
            {
                Debug.Log($"⚠️ [DB-{sourceLabel}] Server version is empty but car/driver update needed. Skipping {idField} lookup. Returning FALSE (download needed).");
                return false;
            }

            // Verify track assets (prefabs and TrackScenes) before returning TRUE for 'no update needed'
            if (!IsTrackAssetUpToDate(trackID, trackVersion, sourceLabel))
            {
                Debug.Log($"⚠️ [DB-{sourceLabel}] Server version is empty but mapped track is outdated. Skipping {idField} lookup. Returning FALSE (download needed).");
                return false;
            }

            // Server sent empty version and cars/drivers are up to date, mapped track is confirmed perfect, skip lookup
            Debug.Log($"✅ [DB-{sourceLabel}] Server version is empty, no car/driver update needed, track up to date. Skipping {idField} lookup in SQLite. Returning TRUE (no download needed).");
            // With an empty server version the database is never read, so a missing row does not
            // matter on this path.
            return true;
        }

        serverVersion = serverVersion.Trim();

        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = idField,   // "TournamentID" or "FreePlayID"
            value = id,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        DBReader reader = null;
        // Defaults to "0" when no row is found; hasEntry tells a missing row apart from a stored
        // "0".
        string localVersion = "0"; // default
        bool hasEntry = false;

        try
        {
            // Select versionField instead of *
            reader = db.Select(table, new List<string> { versionField }, cond);
            if (reader != null && reader.Read())
            {
                localVersion = reader.GetStringValue(versionField);
                hasEntry = true;
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-{sourceLabel}] Error reading version for match: {e.Message}");
        }
        finally
        {
            if (reader != null)
            {
                try { reader.Dispose(); } catch { }
                reader = null;
            }
        }
        Debug.Log($"🔍 [DB-{sourceLabel}] Comparing ID: {id} | Local: {localVersion} | Server: {serverVersion} | HasEntry: {hasEntry}");

        // 🔥 If car/driver update flags indicate they need downloading, don't skip download
        if (GameSessionManager.Instance != null)
        {
            // The flags are checked after the read, so the comparison log above is still written.
            if (GameSessionManager.Instance.isCarUpdateNeeded || GameSessionManager.Instance.isDriverUpdateNeeded)
            {
                Debug.Log($"⚠️ [DB-{sourceLabel}] Car or driver update needed. Returning FALSE (download needed).");
                return false;
            }
        }

        // Check individual track assets (prefab and scene) even if tournament/freeplay versions match
        if (!IsTrackAssetUpToDate(trackID, trackVersion, sourceLabel))
        {
            // Track assets are checked before the version row, so an outdated track forces a
            // download even when the tournament or free-play version matches.
            return false;
        }

        if (!hasEntry)
        {
            Debug.Log($"⚠️ [DB-{sourceLabel}] No local entry found for {id}. Marking as outdated.");
            return false;
        }

        // Compared as text, ignoring case, after both sides were trimmed.
        bool result = localVersion.Equals(serverVersion, StringComparison.OrdinalIgnoreCase);

        // 🔥 LOG REASON
        Debug.Log($"🔍 [DB-{sourceLabel}] Version match result: {result}");

        return result;
    }

    private bool IsTrackAssetUpToDate(string trackID, string trackVersion, string sourceLabel)
    {
        // Without both a track id and a track version, there is nothing to validate and the check
        // passes.
        if (string.IsNullOrWhiteSpace(trackID) || string.IsNullOrWhiteSpace(trackVersion))
        {
            Debug.Log($"ℹ️ [DB-{sourceLabel}] Track ID/version not provided. Skipping track asset validation.");
            return true;
        }

        string normalizedTrackID = trackID.Trim();

        // 1. Check if the track itself exists in the 'Tracks' table and its version matches
        AssetItem localTrackItem = GetAssetFromDB(normalizedTrackID, CAT_ID_TRACKS);
        if (localTrackItem == null)
        {
            Debug.Log($"⚠️ [DB-{sourceLabel}] Track '{normalizedTrackID}' not found in Tracks table. Marking as outdated.");
            return false;
        }

        // A missing local version reads as "0".
        string localTrackVersion = string.IsNullOrEmpty(localTrackItem.Version) ? "0" : localTrackItem.Version.Trim();
        string normalizedTrackVersion = trackVersion.Trim();
        bool trackVersionMatch = localTrackVersion.Equals(normalizedTrackVersion, StringComparison.OrdinalIgnoreCase);
        Debug.Log($"🔍 [DB-{sourceLabel}] Track check ID: {normalizedTrackID} | Local: {localTrackVersion} | Server: {normalizedTrackVersion} | Match: {trackVersionMatch}");

        // 2. Check if the track's scene exists in the 'TrackScenes' table
        if (!CheckIfTrackSceneExists(normalizedTrackID, sourceLabel))
        {
            Debug.Log($"⚠️ [DB-{sourceLabel}] Track '{normalizedTrackID}' scene not found in TrackScenes table. Marking as outdated.");
            return false;
        }

        // 3. Check if the track's texture exists in the 'TrackTextures' table (name based on track name without spaces)
        string trackName = localTrackItem.Name;
        if (!string.IsNullOrEmpty(trackName))
        {
            // Texture names are the track name without spaces: "Grand Loop" gives "GrandLoop", and
            // CheckIfTrackTextureExists also tries "grandloop".
            string cleanedTrackName = trackName.Replace(" ", "");
            if (!CheckIfTrackTextureExists(cleanedTrackName, sourceLabel))
            {
                Debug.Log($"⚠️ [DB-{sourceLabel}] Track texture for '{trackName}' (without spaces: '{cleanedTrackName}') not found in TrackTextures table. Marking as outdated.");
                return false;
            }
        }
        else
        {
            Debug.LogWarning($"⚠️ [DB-{sourceLabel}] Track '{normalizedTrackID}' has no name in Tracks table. Cannot verify track texture.");
            return false;
        }

        Debug.Log($"✅ [DB-{sourceLabel}] All track asset checks passed for '{normalizedTrackID}'. Track is up to date.");
        // Reaching this point means the scene and texture rows exist; the result is then just
        // whether the track version matched.
        return trackVersionMatch;
    }

    /// <summary>
    /// Looks for the exact scene id "&lt;trackID&gt;_scn".
    /// </summary>
    private bool CheckIfTrackSceneExists(string trackID, string sourceLabel)
    {
        try
        {
            // Track scenes are stored in TrackScenes table with AssetID like: "trackID_scn", "trackID_scn_1", etc.
            SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
            {
                fieldName = "AssetID",
                value = trackID.Trim() + "_scn",
                condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
            };

            DBReader reader = null;
            bool exists = false;
            try
            {
                reader = db.Select(TABLE_TRACK_SCENES, new List<string> { "AssetID" }, cond);
                if (reader != null)
                {
                    exists = reader.Read();
                }
            }
            catch (Exception e)
            {
                Debug.LogError($"❌ [DB-{sourceLabel}] Error checking TrackScenes table: {e.Message}");
                return false;
            }
            finally
            {
                if (reader != null)
                {
                    try { reader.Dispose(); } catch { }
                    reader = null;
                }
            }

            Debug.Log($"🔍 [DB-{sourceLabel}] TrackScene check for '{trackID}': Exists = {exists}");
            return exists;
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-{sourceLabel}] Exception in CheckIfTrackSceneExists: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Tries the name as given, then its lower-case form when that differs.
    /// </summary>
    private bool CheckIfTrackTextureExists(string trackNameWithoutSpaces, string sourceLabel)
    {
        try
        {
            // Check direct match first
            bool exists = TrackTextureNameExists(trackNameWithoutSpaces, sourceLabel);

            // Also check lowercase variant since some fetch paths convert to lowercase
            if (!exists && trackNameWithoutSpaces != trackNameWithoutSpaces.ToLower())
            {
                exists = TrackTextureNameExists(trackNameWithoutSpaces.ToLower(), sourceLabel);
            }

            Debug.Log($"🔍 [DB-{sourceLabel}] TrackTexture check for '{trackNameWithoutSpaces}': Exists = {exists}");
            return exists;
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-{sourceLabel}] Exception in CheckIfTrackTextureExists: {e.Message}");
            return false;
        }
    }

    /// <summary>
    /// Matches exactly on the Name column of the track-texture table.
    /// </summary>
    private bool TrackTextureNameExists(string nameValue, string sourceLabel)
    {
        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "Name",
            value = nameValue,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        DBReader reader = null;
        try
        {
            reader = db.Select(TABLE_TRACK_TEXTURES, new List<string> { "AssetID" }, cond);
            return (reader != null && reader.Read());
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-{sourceLabel}] Error checking TrackTextures table: {e.Message}");
            return false;
        }
        finally
        {
            if (reader != null)
            {
                try { reader.Dispose(); } catch { }
            }
        }
    }

    /// <summary>
    /// Writes only the name and version; UpdateAssetDBContext is called without a bundle name, so
    /// an existing row keeps its BundleName. The other parameters are not read.
    /// </summary>
    public void InsertOrUpdateAssetInDB(string id, string name, string version, int catID, string tourneyID, string subID, string matchJSON)
    {
        if (!isDBReady)
        {
            Debug.LogWarning($"⚠️ [DB] Skipped InsertOrUpdateAssetInDB for {id}: DB not ready yet.");
            return;
        }
        UpdateAssetDBContext(id, name, version, catID);
    }

    private AssetItem GetAssetFromDB(string id, int catID)
    {
        // Empty ids and unknown categories return null without touching the database.
        if (string.IsNullOrEmpty(id)) return null;
        string table = GetTableForCategory(catID);
        if (string.IsNullOrEmpty(table)) return null;

        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "AssetID",
            value = id.Trim(),
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };
        List<string> cols = new List<string> { "AssetID", "Version", "Name", "BundleName" };

        DBReader reader = null;
        AssetItem item = null;
        try
        {
            reader = db.Select(table, cols, cond);
            // Only the first matching row is read; AssetID is the key, so there is at most one.
            if (reader != null && reader.Read())
            {
                item = new AssetItem
                {
                    AssetID = reader.GetStringValue("AssetID"),
                    Version = reader.GetStringValue("Version"),
                    Name = reader.GetStringValue("Name"),
                    BundleName = reader.GetStringValue("BundleName")
                };
            }
        }
        catch (Exception e) { Debug.LogError($"❌ Error reading Asset from DB: {e.Message}"); }
        finally
        {
            if (reader != null) { try { reader.Dispose(); } catch { } reader = null; }
        }
        return item;
    }

    /// <summary>
    /// Inserts or updates an asset row by trimmed id. Name and Version are always written;
    /// BundleName only when non-empty. When the select itself fails, ForceInsert writes the row
    /// with raw SQL instead.
    /// </summary>
    private void UpdateAssetDBContext(string id, string name, string version, int catID, string bundleName = "")
    {
        if (string.IsNullOrEmpty(id)) { Debug.LogError($"❌ UpdateAssetDBContext called with null/empty id for catID {catID}."); return; }
        id = id.Trim();
        string table = GetTableForCategory(catID);
        if (string.IsNullOrEmpty(table)) { Debug.LogError($"❌ catID {catID} returned no table name."); return; }

        List<SQLiteDatabase.SQLiteDB.DB_DataPair> data = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>();

        data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "Name", value = name });
        data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "Version", value = version });
        if (!string.IsNullOrEmpty(bundleName))
        {
            data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "BundleName", value = bundleName });
        }

        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "AssetID",
            value = id,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        DBReader reader = null;
        bool recordExists = false;
        try
        {
            reader = db.Select(table, new List<string> { "AssetID" }, cond);
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ Select failed: {e.Message}");
        }

        // Guard: if Select itself threw (or the connection was null), reader is null — ForceInsert directly.
        if (reader == null)
        {
            Debug.LogWarning($"⚠️ Reader is NULL for {id}. Running ForceInsert recovery.");
            // INSERT OR REPLACE replaces the whole row, so a row that already existed loses its
            // BundleName on this path.
            ForceInsert(table, id, name, version);
            return;
        }

        try
        {
            recordExists = reader.Read();
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ Error reading from DB: {e.Message}");
        }
        finally
        {
            // The reader is disposed before the write below.
            if (reader != null) { try { reader.Dispose(); } catch { } reader = null; }
        }
        // reader is now disposed — safe to write

        try
        {
            if (recordExists)
            {
                Debug.Log($"💾 Updating {id} in {table}");
                db.Update(table, data, cond);
            }
            else
            {
                Debug.Log($"📝 Inserting NEW {id} in {table}");
                List<SQLiteDatabase.SQLiteDB.DB_DataPair> insertData = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>(data);
                insertData.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "AssetID", value = id });
                db.Insert(table, insertData);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB-Asset] Insert/Update failed for {id} in {table}: {e.Message}");
        }
    }

    private void ForceInsert(string table, string id, string name, string version)
    {
        try
        {
            // Using ExecuteNonQuery for direct SQL execution; values are escaped as SQL literals
            string sql = $"INSERT OR REPLACE INTO {table} (AssetID, Name, Version) VALUES ('{EscapeSqlLiteral(id)}', '{EscapeSqlLiteral(name)}', '{EscapeSqlLiteral(version)}')";
            db.ExecuteNonQuery(sql);
            Debug.Log($"✅ [Recovery] ForceInsert/Replace success for {id}");
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ ForceInsert Failed: {e.Message}. Is the DB file locked?");
        }
    }

    private static string EscapeSqlLiteral(string value)
    {
        // Doubles every single quote, the SQL escape inside a quoted literal: "a'b" becomes
        // "a''b". Null becomes an empty string.
        return value == null ? "" : value.Replace("'", "''");
    }

    /// <summary>
    /// Replaces a category's version by deleting its master row and inserting a new one with the
    /// same key. If the insert fails, the row is gone and GetLocalCategoryVersion reports 0 until
    /// another insert succeeds.
    /// </summary>
    private void UpdateCategoryVersion(int catID, string newVersion)
    {
        string masterUniqueKey = GetMasterUniqueKey(catID);
        Debug.Log("uniqueKey : " + masterUniqueKey);

        SQLiteDatabase.SQLiteDB.DB_ConditionPair cond = new SQLiteDatabase.SQLiteDB.DB_ConditionPair
        {
            fieldName = "AssetID",
            value = masterUniqueKey,
            condition = SQLiteDatabase.SQLiteDB.DB_Condition.Equal
        };

        // A failed delete is ignored; the insert below then runs anyway.
        try { db.DeleteRow(TABLE_CATEGORY, cond); } catch { }

        List<SQLiteDatabase.SQLiteDB.DB_DataPair> data = new List<SQLiteDatabase.SQLiteDB.DB_DataPair>();

        // 🔥 Use unique key for the row ID so categories and textures are isolated!
        data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "AssetID", value = masterUniqueKey });
        data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "Version", value = newVersion });
        data.Add(new SQLiteDatabase.SQLiteDB.DB_DataPair { fieldName = "CategoryID", value = catID.ToString() });

        try
        {
            db.Insert(TABLE_CATEGORY, data);
            Debug.Log($"💾 [DB] Forced Version {newVersion} for {masterUniqueKey}");
        }
        catch (Exception e)
        {
            Debug.LogError($"❌ [DB] Failed to insert forced version for {masterUniqueKey}: {e.Message}");
        }
    }

    /// <summary>
    /// Scans every master-category row for the key, ignoring case, and parses Version as a float
    /// with the invariant culture. A missing row, an unparseable value or any read error gives 0.
    /// Example: stored "2.5" returns 2.5f; if several rows match, the last parseable one wins.
    /// </summary>
    public float GetLocalCategoryVersion(int catID)
    {
        if (db == null)
        {
            Debug.LogError("❌ [DB] SQLiteDB Instance is null!");
            return 0f;
        }

        // 🔥 Use unique key to retrieve category and texture correctly!
        string masterUniqueKey = GetMasterUniqueKey(catID).Trim();
        float version = 0f;

        try
        {
            DBReader reader = null;
            try
            {
                reader = db.GetAllData(TABLE_CATEGORY);
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        try
                        {
                            string currentId = reader.GetStringValue("AssetID");
                            if (string.IsNullOrEmpty(currentId)) continue;

                            if (currentId.Trim().Equals(masterUniqueKey, StringComparison.OrdinalIgnoreCase))
                            {
                                // This uses the invariant culture, so "1.5" reads the same on
                                // every device.
                                if (float.TryParse(reader.GetStringValue("Version"), NumberStyles.Float, CultureInfo.InvariantCulture, out float parsedVal))
                                {
                                    version = parsedVal;
                                    Debug.Log($"<color=green>✅ [DB MATCH] {masterUniqueKey} = {version}</color>");
                                }
                            }
                        }
                        catch (Exception ex) { Debug.LogWarning($"⚠️ [DB] Error reading row: {ex.Message}"); }
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log($"⚠️ [DB] Error reading version: {e.Message}");
            }
            finally
            {
                if (reader != null)
                {
                    try { reader.Dispose(); } catch { }
                }
            }
        }
        catch (Exception e)
        {
            Debug.Log($"⚠️ [DB] Error reading version: {e.Message}");
        }

        return version;
    }
    #endregion

    #region File Load Logics

    // Static HashSet to track currently loading/locked files across instances
    private static HashSet<string> currentlyLoadingFiles = new HashSet<string>();
    /// <summary>
    /// Static, so a cancel applies to every instance and survives scene loads. It is public so
    /// other classes can read it, and each sync entry point resets it.
    /// </summary>
    [Header("Download Cancellation")]
    public static bool isDownloadCancelled = false;

    // Set when critical memory pressure is detected; bundle loads are skipped
    // (reported as null) while it is active.
    public static bool isLowMemoryAbort = false;

    // Bundle keys currently being loaded for the race cache. A second request
    // for the same bundle waits for the first one instead of loading it again.
    private static HashSet<string> pendingRaceBundleLoads = new HashSet<string>();

    /// <summary>
    /// Waits while another load holds the lock for this file name, checking once per frame. The 10
    /// s cap counts Time.deltaTime, which is scaled game time.
    /// </summary>
    public IEnumerator WaitForFileLock(string fileName)
    {
        // 10s safety cap so a leaked lock cannot hang the caller forever.
        float lockTimeout = 10f;
        float lockElapsed = 0f;
        // Keys are lower-cased, so the lock ignores case.
        while (currentlyLoadingFiles.Contains(fileName.ToLower()) && lockElapsed < lockTimeout)
        {
            lockElapsed += Time.deltaTime;
            yield return null;
        }
        if (lockElapsed >= lockTimeout)
        {
            Debug.LogWarning($"[DatabaseManager] WaitForFileLock timed out for: {fileName}. Proceeding anyway.");
        }
    }

    public void LockFile(string fileName)
    {
        // The set is static and has no reference count; a second LockFile for the same name adds
        // nothing, and one UnlockFile releases it.
        currentlyLoadingFiles.Add(fileName.ToLower());
    }

    public void UnlockFile(string fileName)
    {
        currentlyLoadingFiles.Remove(fileName.ToLower());
    }

    /// <summary>
    /// Builds "&lt;clean name&gt;_&lt;tag&gt;&lt;quality suffix&gt;" and then tries the
    /// tournament-suffixed file, the free-play-suffixed file and the plain file, in that order,
    /// returning the first that exists or null. The game mode first clears whichever ids it does
    /// not use. Example: car "Red Line" gives "red_line_car" plus the quality suffix.
    /// </summary>
    public string GetGameAssetPath(string identifier, int catID, string tournamentID = "", string freePlayID = "")
    {
        // Remove spaces ONLY for track (5), track scene (7), and track texture (6) assets
        if (catID == CAT_ID_TRACKS || catID == CAT_ID_TRACK_SCENES || catID == CAT_ID_TRACK_TEXTURES)
        {
            // Track names lose their spaces before GetCleanName runs, so "Grand Loop" becomes
            // "grandloop_track" rather than "grand_loop_track".
            if (identifier != null) identifier = identifier.Replace(" ", "");
        }
        Debug.Log("identifier : " + identifier);

        // 🔥 Diagnostic Logging: Input Parameters
        Debug.Log($"[Path Initialization] Input parameters -> catID: {catID}, tournamentID: '{tournamentID}', freePlayID: '{freePlayID}'");

        if (string.IsNullOrEmpty(identifier))
        {
            Debug.LogWarning($"[Path Failure] Identifier is null or empty. Returning null.");
            return null;
        }

        // Enforce IDs by game mode
        if (GameSessionManager.Instance != null)
        {
            switch (GameSessionManager.Instance.currentGameMode)
            {
                // Compete and quick-race modes use tournament files only; training modes use
                // free-play files only; practice uses plain files only.
                case GameMode.Compete:
                case GameMode.QuickRace_TimeTrial:
                case GameMode.QuickRace_HotLap:
                    Debug.Log($"[Path Status] Compete/QuickRace Mode detected. Clearing freePlayID.");
                    freePlayID = ""; // Free Play ID ignored
                    break;
                case GameMode.Training_TimeTrial:
                case GameMode.Training_HotLap:
                    Debug.Log($"[Path Status] Training Mode detected. Clearing tournamentID.");
                    tournamentID = ""; // Tournament ID ignored
                    break;
                case GameMode.Practice:
                    Debug.Log($"[Path Status] Practice Mode detected. Clearing tournamentID and freePlayID.");
                    tournamentID = ""; // Base only
                    freePlayID = "";   // Base only
                    break;
            }
        }
        else
        {
            Debug.LogWarning($"[Path Warning] GameSessionManager.Instance is null!");
        }

        string cleanName = GetCleanName(identifier);
        string subFolder = GetSubfolderName(catID);
        string tag = GetCategoryTag(catID);
        // Only cars and the three texture categories carry a quality suffix; tracks and scenes do
        // not.
        string qualitySuffix = (catID == CAT_ID_CARS || catID == CAT_ID_TEXTURES || catID == CAT_ID_DRIVER_TEXTURES || catID == CAT_ID_TRACK_TEXTURES) ? GetQualitySuffix() : "";

        // 🔥 Diagnostic Logging: Path Components
        Debug.Log($"[Path Components] cleanName: '{cleanName}', subFolder: '{subFolder}', tag: '{tag}', qualitySuffix: '{qualitySuffix}'");

        // Naming convention for non-tournament assets: {name}_{tag}{Q}
        string baseBundleName = (cleanName + "_" + tag + qualitySuffix).ToLower();

        string basePath = Path.Combine(GameSessionManager.Instance.basePath, ASSET_BUNDLE_FOLDER_NAME, subFolder, baseBundleName);

        // 🔥 Diagnostic Logging: Target Path
        Debug.Log($"[Path Constructed] baseBundleName: '{baseBundleName}'");
        Debug.Log($"[Path Constructed] Target basePath: '{basePath}'");

        // --- PRIORITY SUFFIX PATH SWITCH ---
        bool hasTournamentID = !string.IsNullOrEmpty(tournamentID);
        bool hasFreePlayID = !string.IsNullOrEmpty(freePlayID);

        Debug.Log($"[Path Evaluation] hasTournamentID: {hasTournamentID} ('{tournamentID}'), hasFreePlayID: {hasFreePlayID} ('{freePlayID}')");

        if (hasTournamentID || hasFreePlayID)
        {
            Debug.Log($"[Path mode] Entering PRIORITY MODE (Suffixes provided)");

            // 🔥 Strategy 1: Check Tournament asset bundle ({name}_{tag}{Q}_{tournament_id})
            if (hasTournamentID)
            {
                // Matches the texture naming in SmartSyncItem, where a tournament id is appended
                // after the quality suffix.
                string tournamentBundleName = baseBundleName + "_" + tournamentID;
                string tournamentPath = Path.Combine(GameSessionManager.Instance.basePath, ASSET_BUNDLE_FOLDER_NAME, subFolder, tournamentBundleName);

                Debug.Log($"[Path Checking] Verifying Tournament Path existence: '{tournamentPath}'");
                if (File.Exists(tournamentPath))
                {
                    Debug.Log($"✅ [Path] Found Tournament Asset: {tournamentBundleName}");
                    return tournamentPath;
                }
                else
                {
                    Debug.LogWarning($"⚠️ [Path] Tournament asset not found: {tournamentBundleName}, falling back to base path");
                }
            }

            // 🔥 Strategy 2: Check FreePlay asset bundle ({name}_{tag}{Q}_{free_play_id})
            if (hasFreePlayID)
            {
                string freePlayBundleName = baseBundleName + "_" + freePlayID;
                string freePlayPath = Path.Combine(GameSessionManager.Instance.basePath, ASSET_BUNDLE_FOLDER_NAME, subFolder, freePlayBundleName);

                Debug.Log($"[Path Checking] Verifying FreePlay Path existence: '{freePlayPath}'");
                if (File.Exists(freePlayPath))
                {
                    Debug.Log($"✅ [Path] Found FreePlay Asset: {freePlayBundleName}");
                    return freePlayPath;
                }
                else
                {
                    Debug.LogWarning($"⚠️ [Path] FreePlay asset not found: {freePlayBundleName}, falling back to base path");
                }
            }

            // 🔥 Strategy 3: Fallback to base path (no suffix)
            Debug.Log($"[Path Checking] Fallback triggered. Verifying Base Path existence: '{basePath}'");
            // The plain file is the last fallback when suffixed files are missing.
            if (File.Exists(basePath))
            {
                Debug.Log($"✅ [Path] Found Base Asset (fallback without suffix): {baseBundleName}");
                return basePath;
            }
        }
        
        // 🔥 Strategy 4: No IDs passed - try base path only
        else
        {
            Debug.Log($"[Path mode] Entering NO ID MODE (No suffixes provided)");
            Debug.Log($"[Path Checking] Verifying Base Path existence: '{basePath}'");
            if (File.Exists(basePath))
            {
                Debug.Log($"✅ [Path] Found Base Asset (no suffix): {baseBundleName}");
                return basePath;
            }
        }

        // ❌ File not found in any path
        Debug.LogError($"❌ [Path] Critical Failure: No Asset found for {cleanName}. Tried: base, tournament suffix, freeplay suffix");
        return null;
    }

    /// <summary>
    /// Loads a bundle from a path, reusing an already loaded bundle when the name matches exactly
    /// or differs only by quality suffix. A request for a GUID-suffixed file unloads a loaded base
    /// copy first. A per-file lock keeps concurrent loads of the same file apart. The callback
    /// always runs, with null on failure.
    /// </summary>
    public IEnumerator LoadAssetBundleWithSuffixPriority(string bundlePath, Action<AssetBundle> onComplete)
    {
        // Memory-pressure guard: report null like a missing bundle so callers
        // fall through to their existing skip-and-continue path.
        if (isLowMemoryAbort)
        {
            Debug.LogWarning($"⚠️ [DatabaseManager] Skipping AssetBundle load ('{bundlePath}') - low memory abort is active.");
            // Reports null just like a missing bundle.
            onComplete?.Invoke(null);
            yield break;
        }

        Debug.Log($"🚀 [DatabaseManager] LoadAssetBundleWithSuffixPriority invoked. Path: '{bundlePath}'");

        // Verify input value
        if (string.IsNullOrEmpty(bundlePath))
        {
            Debug.LogWarning($"⚠️ [DatabaseManager] bundlePath is null or empty. Invoking callback with null.");
            onComplete?.Invoke(null);
            yield break;
        }

        // Get target file name cleanly based on OS path separators
        string targetFileName = Path.GetFileName(bundlePath).ToLower();

        // A server suffix is a trailing segment after '_' that is 32+ chars long and contains '-'.
        bool hasSuffix = HasGuidSuffix(targetFileName);

        // Compute the unsuffixed base name used for base/old-fallback matching.
        string baseTarget = hasSuffix ? StripTrailingGuidSuffix(targetFileName) : targetFileName;

        // Example: "redline_texture_" followed by a 36-character id containing dashes has a
        // suffix, and its base target is "redline_texture".
        Debug.Log($"📋 [DatabaseManager] Parsed file info -> Target: '{targetFileName}', Has Suffix: {hasSuffix}, Base Target: '{baseTarget}'");

        AssetBundle loadedBundle = null;
        AssetBundle oldBase = null;

        // Check if target OR its base asset is already loaded in memory
        Debug.Log($"🔍 [DatabaseManager] Checking currently loaded AssetBundles for matches... ");
        // Scans once: the first exact or quality-suffix match wins; any base copy of a suffixed
        // request is remembered as oldBase.
        foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
        {
            Debug.Log($"Asset bundle Name : " + b.name);
            // Track exact match
            if (string.Equals(b.name, targetFileName, StringComparison.OrdinalIgnoreCase))
            {
                loadedBundle = b;
                Debug.Log($"♻️ [DatabaseManager] Reusing bundle already loaded: {targetFileName}");
                break;
            }
            // Match when only quality suffix differs (_low/_med/_high)
            if (IsSameBundleIgnoringQualitySuffix(b.name, targetFileName))
            {
                loadedBundle = b;
                Debug.Log($"♻️ [DatabaseManager] Reusing bundle already loaded (name lacks quality suffix): '{b.name}' matches requested '{targetFileName}'.");
                break;
            }
            // When a suffixed bundle is requested while its base copy is loaded,
            // remember the base so it can be unloaded in favour of the suffixed file.
            if (hasSuffix)
            {
                string loadedBase = StripTrailingGuidSuffix(b.name);
                if (!string.IsNullOrEmpty(loadedBase) && (string.Equals(baseTarget, loadedBase, StringComparison.OrdinalIgnoreCase) || string.Equals(StripQualitySuffix(baseTarget), StripQualitySuffix(loadedBase), StringComparison.OrdinalIgnoreCase)))
                {
                    oldBase = b;
                    Debug.Log($"⚠️ [DatabaseManager] Found conflicting/base bundle loaded while suffix bundle is requested: {b.name}");
                }
            }
        }

        // If suffix file is requested but base copy is already in memory, unload it
        // so the suffixed asset is not skipped.
        if (loadedBundle == null && hasSuffix && oldBase != null)
        {
            Debug.Log($"⚠️ [DatabaseManager] Unloading base bundle {oldBase.name} to prioritize suffix bundle {targetFileName}.");
            // Unload(false) frees the bundle but leaves objects already loaded from it alive.
            oldBase.Unload(false);
            Debug.Log($"🔁 [DatabaseManager] Base bundle unloaded. Will load suffix bundle: {targetFileName}");
            loadedBundle = null;
        }

        if (loadedBundle == null)
        {
            string lockFileName = targetFileName;
            Debug.Log($"🔒 [DatabaseManager] Bundle '{targetFileName}' not loaded. Waiting for file lock on '{lockFileName}'...");
            // After the wait, the bundle may already have been loaded by the request that held the
            // lock, so the loaded list is checked again.
            yield return WaitForFileLock(lockFileName);

            // 🔥 Re-check after waiting — another caller might have loaded this bundle while we were waiting
            foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
            {
                if (string.Equals(b.name, targetFileName, StringComparison.OrdinalIgnoreCase) ||
                    IsSameBundleIgnoringQualitySuffix(b.name, targetFileName))
                {
                    loadedBundle = b;
                    Debug.Log($"♻️ [DatabaseManager] Bundle '{targetFileName}' was loaded by a concurrent request while waiting. Reusing it.");
                    break;
                }
            }

            if (loadedBundle == null)
            {
                Debug.Log($"🔒 [DatabaseManager] Acquiring file lock on '{lockFileName}'...");
                // Taken only when this request does the disk read, and released after every
                // outcome below.
                LockFile(lockFileName);

                if (Application.platform == RuntimePlatform.Android)
                {
                    string androidPath = bundlePath.Contains("://") ? bundlePath : "file://" + bundlePath;
                    Debug.Log($"🤖 [DatabaseManager] Platform is Android. Requesting via UnityWebRequest from: '{androidPath}'");

                    using (UnityWebRequest uwr = UnityWebRequestAssetBundle.GetAssetBundle(androidPath))
                    {
                        yield return uwr.SendWebRequest();
                        if (uwr.result == UnityWebRequest.Result.Success)
                        {
                            loadedBundle = DownloadHandlerAssetBundle.GetContent(uwr);
                            Debug.Log($"✅ [DatabaseManager] Android AssetBundle loaded: {targetFileName}");
                        }
                        else
                        {
                            Debug.LogError($"❌ [DatabaseManager] Android AssetBundle load failed: {uwr.error} at {androidPath}");
                        }
                    }
                }
                else if (File.Exists(bundlePath))
                {
                    Debug.Log($"🗄️ [DatabaseManager] Platform is Standalone/iOS. File found. Initializing LoadFromFileAsync for: '{bundlePath}'");
                    // Loading fails when a bundle with the same internal name is already loaded;
                    // the scans below then try to find that loaded copy instead.
                    AssetBundleCreateRequest request = AssetBundle.LoadFromFileAsync(bundlePath);
                    yield return request;
                    loadedBundle = request.assetBundle;
                    if (loadedBundle != null)
                    {
                        Debug.Log($"✅ [DatabaseManager] AssetBundle loaded from file: {targetFileName}");
                    }
                    else
                    {
                        // Handle load failures when two filenames structurally overlap (e.g., driver_01 & driver_01_low):
                        // scan loaded bundles directly and capture a matching reference.
                        if (loadedBundle == null)
                        {
                            Debug.LogWarning($"⚠️ [DatabaseManager] Read error or structural file overlap detected. Scanning active memory definitions directly for: {targetFileName}");
                            foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
                            {
                                if (string.Equals(b.name, targetFileName, StringComparison.OrdinalIgnoreCase))
                                {
                                    loadedBundle = b;
                                    Debug.Log($"✅ [DatabaseManager] Recovered exact bundle match after load failure: {b.name}");
                                    break;
                                }
                            }

                            // If still nothing, scan by approximate base root
                            if (loadedBundle == null)
                            {
                                foreach (var b in AssetBundle.GetAllLoadedAssetBundles())
                                {
                                    // Takes the first loaded bundle whose name contains the base
                                    // target or shares a prefix with the requested name, which may
                                    // not be the right bundle.
                                    if (b.name.Contains(baseTarget) || targetFileName.StartsWith(b.name) || b.name.StartsWith(targetFileName))
                                    {
                                        loadedBundle = b;
                                        Debug.LogWarning($"⚠️ [DatabaseManager] No exact match found; using APPROXIMATE bundle match '{b.name}' for requested '{targetFileName}'. Texture/material lookups may fail if this is the wrong bundle.");
                                        break;
                                    }
                                }
                            }
                        }

                        if (loadedBundle == null)
                        {
                            Debug.LogError($"❌ [DatabaseManager] Failed to load AssetBundle from path: {bundlePath}");
                        }
                    }
                }
                else
                {
                    Debug.LogError($"❌ [DatabaseManager] Bundle file missing: {bundlePath}");
                }

                Debug.Log($"🔓 [DatabaseManager] Releasing file lock on '{lockFileName}'.");
                // Released on success, failure and missing file alike, so waiters in
                // WaitForFileLock can continue.
                UnlockFile(lockFileName);
            }
        }
        else
        {
            // Bundle was already loaded; report whether it is exactly the requested one.
            bool resolvedAsRequested = hasSuffix
                ? string.Equals(loadedBundle.name, targetFileName, StringComparison.OrdinalIgnoreCase)
                : string.Equals(loadedBundle.name, baseTarget, StringComparison.OrdinalIgnoreCase);

            // Only affects the log; the loaded bundle is returned either way.
            if (resolvedAsRequested)
            {
                Debug.Log($"✨ [DatabaseManager] Suffix priority load skipped disk read; bundle '{targetFileName}' already resolved.");
            }
            else
            {
                Debug.LogWarning($"⚠️ [DatabaseManager] Loaded bundle '{loadedBundle.name}' doesn't match requested '{targetFileName}'. This shouldn't happen.");
            }
        }

        Debug.Log($"🏁 [DatabaseManager] Execution complete. Invoking callback with {(loadedBundle != null ? "bundle: '" + loadedBundle.name + "'" : "null")}.");
        onComplete?.Invoke(loadedBundle);
    }

    /// <summary>
    /// Call once per race load attempt before any race bundles load. Empties
    /// the in-flight set so a previous attempt that never ran its own cleanup
    /// can't block a retry. The race cache itself is NOT cleared here.
    /// </summary>
    public void ClearPendingRaceBundleLoads()
    {
        // Only the in-flight set is emptied; bundles already in the race cache stay.
        pendingRaceBundleLoads.Clear();
    }

    /// <summary>
    /// Race-cache-aware drop-in for LoadAssetBundleWithSuffixPriority.
    /// Resolution order:
    /// 1. raceAssetBundleCache hit -> invoke immediately, no disk I/O.
    /// 2. A load for this same bundle is already in flight in
    ///    pendingRaceBundleLoads -> wait for it to land in the cache instead
    ///    of issuing a duplicate load.
    /// 3. Otherwise -> load normally (LoadAssetBundleWithSuffixPriority),
    ///    then cache the result under its bundle filename for the rest of
    ///    this race.
    /// </summary>
    public IEnumerator GetOrLoadCachedBundle(string bundlePath, Action<AssetBundle> onComplete)
    {
        // Memory-pressure guard — see LoadAssetBundleWithSuffixPriority.
        if (isLowMemoryAbort)
        {
            Debug.LogWarning($"⚠️ [DatabaseManager] Skipping race AssetBundle load ('{bundlePath}') - low memory abort is active.");
            onComplete?.Invoke(null);
            yield break;
        }
        if (string.IsNullOrEmpty(bundlePath))
        {
            onComplete?.Invoke(null);
            yield break;
        }

        // Cache keys are lower-case file names, so two paths with the same file name share one
        // entry.
        var cache = GameSessionManager.Instance.raceAssetBundleCache;
        string key = Path.GetFileName(bundlePath).ToLower();

        AssetBundle cached;
        // A cached entry that Unity has since destroyed compares equal to null and is treated as a
        // miss.
        if (cache.TryGetValue(key, out cached) && cached != null)
        {
            Debug.Log($"♻️ [DatabaseManager] Reusing cached bundle for this race: '{key}'");
            onComplete?.Invoke(cached);
            yield break;
        }

        if (pendingRaceBundleLoads.Contains(key))
        {
            Debug.Log($"⏳ [DatabaseManager] Bundle '{key}' load already in flight for this race. Waiting...");
            // Polls each frame until the other load removes the key, then reads the cache again.
            while (pendingRaceBundleLoads.Contains(key))
            {
                yield return null;
            }
            // The other load completed — whatever landed in the cache is what we want.
            if (cache.TryGetValue(key, out cached) && cached != null)
            {
                onComplete?.Invoke(cached);
                yield break;
            }
            // In-flight load failed; fall through and try our own load once.
        }

        // Marks this file as in flight so later callers wait instead of starting a duplicate load.
        pendingRaceBundleLoads.Add(key);
        AssetBundle loaded = null;
        yield return LoadAssetBundleWithSuffixPriority(bundlePath, (b) => { loaded = b; });
        // Removed whether or not the load succeeded, so waiting callers move on; after a failure
        // each of them tries its own load once.
        pendingRaceBundleLoads.Remove(key);

        if (loaded != null)
        {
            // Only successful loads are cached; a null result is never stored.
            GameSessionManager.Instance.AddToRaceAssetBundleCache(key, loaded);
        }
        onComplete?.Invoke(loaded);
    }

    public void UnloadAllLoadedAssetBundles(bool unloadAllLoadedObjects = false)
    {
        Debug.Log("🧹 [DatabaseManager] Global Memory Purge requested. Fetching all open asset bundles...");

        // 🔥 Copy the active list to avoid collection modification exceptions while unloading
        List<AssetBundle> activeBundles = new List<AssetBundle>(AssetBundle.GetAllLoadedAssetBundles());
        int count = activeBundles.Count;

        Debug.Log($"⏳ [DatabaseManager] Found {count} loaded AssetBundle(s) to completely remove from VRAM.");

        // Iterate backwards and unload each bundle (loaded objects too when unloadAllLoadedObjects is true)
        for (int i = count - 1; i >= 0; i--)
        {
            if (activeBundles[i] != null)
            {
                string bundleName = activeBundles[i].name;
                Debug.Log($"💥 [DatabaseManager] Force-unloading bundle: '{bundleName}' (Objects Destroyed: {unloadAllLoadedObjects})");
                try
                {
                    // With unloadAllLoadedObjects true, objects loaded from the bundle are
                    // destroyed as well.
                    activeBundles[i].Unload(unloadAllLoadedObjects);
                }
                catch (Exception e)
                {
                    // Stale handles can throw "Bundle has already been unloaded";
                    // log and keep purging the rest instead of aborting the loop.
                    Debug.LogWarning($"⚠️ [DatabaseManager] Failed to unload bundle '{bundleName}' (likely a stale handle from a previous session): {e.Message}");
                }
            }
        }

        Debug.Log("🏁 [DatabaseManager] Global AssetBundle memory is now 100% purged.");
    }

    // Strips the extension and a trailing server GUID suffix (32+ chars containing '-') from a filename.
    private static string StripTrailingGuidSuffix(string name)
    {
        // Removes the extension, then the last "_" segment when it is at least 32 characters and
        // contains '-'. Example: "redline_texture_<36-char id>.bundle" gives "redline_texture";
        // "redline_texture_t1" stays as it is because "t1" is too short.
        if (string.IsNullOrEmpty(name)) return name;
        // Remove extension first
        int dotIdx = name.LastIndexOf('.');
        if (dotIdx >= 0) name = name.Substring(0, dotIdx);
        // Only treat the trailing segment as a server GUID suffix if it looks like one.
        int underscoreIdx = name.LastIndexOf('_');
        // underscoreIdx > 0 ignores a leading underscore, so a name is never reduced to an empty
        // string here.
        if (underscoreIdx > 0)
        {
            string suffix = name.Substring(underscoreIdx + 1);
            if (suffix.Length >= 32 && suffix.IndexOf('-') >= 0)
            {
                return name.Substring(0, underscoreIdx);
            }
        }
        return name;
    }

    // Returns true if the filename ends with a server GUID suffix (32+ chars containing '-') after an underscore.
    private static bool HasGuidSuffix(string name)
    {
        // Same rule as StripTrailingGuidSuffix, returning only whether a suffix was found.
        if (string.IsNullOrEmpty(name)) return false;
        int dotIdx = name.LastIndexOf('.');
        if (dotIdx >= 0) name = name.Substring(0, dotIdx);
        int underscoreIdx = name.LastIndexOf('_');
        if (underscoreIdx <= 0) return false;
        string suffix = name.Substring(underscoreIdx + 1);
        return suffix.Length >= 32 && suffix.IndexOf('-') >= 0;
    }

    /// <summary>
    /// Checked in this order; a name ends with at most one of them.
    /// </summary>
    private static readonly string[] QUALITY_SUFFIXES = new string[] { "_low", "_med", "_high" };

    private static string StripQualitySuffix(string name)
    {
        // Removes one trailing quality marker, ignoring case: "redline_car_HIGH" gives
        // "redline_car".
        if (string.IsNullOrEmpty(name)) return name;
        foreach (string suffix in QUALITY_SUFFIXES)
        {
            if (name.EndsWith(suffix, StringComparison.OrdinalIgnoreCase))
                return name.Substring(0, name.Length - suffix.Length);
        }
        return name;
    }

    /// <summary>
    /// True when the target equals the loaded name, or is the loaded name plus one quality marker.
    /// Example: loaded "redline_car" and target "redline_car_high" give true; target
    /// "redline_car_red" gives false. The reverse case, where only the loaded name has the marker,
    /// gives false.
    /// </summary>
    private static bool IsSameBundleIgnoringQualitySuffix(string loadedName, string targetFileName)
    {
        if (string.IsNullOrEmpty(loadedName) || string.IsNullOrEmpty(targetFileName))
            return false;
        if (!targetFileName.StartsWith(loadedName, StringComparison.OrdinalIgnoreCase))
            return false;
        // Extract the remainder after the loaded name
        string remainder = targetFileName.Substring(loadedName.Length);
        if (remainder.Length == 0)
            return true;
        foreach (string suffix in QUALITY_SUFFIXES)
        {
            if (string.Equals(remainder, suffix, StringComparison.OrdinalIgnoreCase))
                return true;
        }
        return false;
    }

    #endregion

    #region Optimization Logics

    // We separate the wipe logic so we can run it BEFORE connecting to DB
    private void CheckAndWipeOldData()
    {
        // The defaults apply only when a key is missing; Awake always writes the target key first,
        // so on a fresh install the installed default "0.0" differs and a wipe runs over an empty
        // folder.
        string targetVersion = PlayerPrefs.GetString(PREF_TARGET_VERSION_KEY, "1.0");
        string installedVersion = PlayerPrefs.GetString(PREF_INSTALLED_VERSION_KEY, "0.0");

        if (targetVersion != installedVersion)
        {
            Debug.LogWarning("🆕 New App Version! Wiping old DB & Assets...");
            try
            {
                // The shared connection is disposed so the file can be deleted; Start reconnects
                // afterwards.
                if (SQLiteDatabase.SQLiteDB.Instance != null) SQLiteDatabase.SQLiteDB.Instance.Dispose();

                string dbPath = Path.Combine(Application.persistentDataPath, DB_NAME);
                if (File.Exists(dbPath)) File.Delete(dbPath);

                string assetFolder = Path.Combine(Application.persistentDataPath, ASSET_BUNDLE_FOLDER_NAME);
                // The asset folder is deleted with all its contents and then created again empty.
                if (Directory.Exists(assetFolder)) Directory.Delete(assetFolder, true);
                if (!Directory.Exists(assetFolder)) Directory.CreateDirectory(assetFolder);
            }
            catch (Exception e) { Debug.LogError($"❌ [DB-Wipe] Failed to fully wipe old DB/assets: {e.Message}"); }

            // Recorded even when the wipe threw, so a failed wipe is not retried on the next
            // launch.
            PlayerPrefs.SetString(PREF_INSTALLED_VERSION_KEY, targetVersion);
            PlayerPrefs.Save();
        }
    }

    #endregion

    #region Scene Loading

    public void DelayLoadScene()
    {
        // Has an effect only outside asset-bundle mode.
        if (GameSessionManager.Instance.isAssetBundleMode == false)
        {
            LoadNextScene();
        }
    }

    private void LoadNextScene()
    {
        // Guards against loading the next scene twice from the same instance.
        if (isSceneLoading) return;

        isSceneLoading = true;

        string tourID = GameSessionManager.Instance.tournamentID;

        // In the Downloader scene the versions go to Flutter and DownloaderFinishRoutine ends the
        // session; in other scenes the next scene is loaded directly.
        if (CommunicationManager.Instance.currentSceneName == "Downloader")
        {
            // Reads the tournament version from the stored master-version response; that chain
            // must be filled in before this scene finishes.
            string tourVersion = GameData.Instance.masterVersionDetails.data.tournament_version;

            Debug.Log($"tourVersion : {tourVersion}");

            // --- CAPTURE: Send Tournament Info to Flutter ---
            if (!string.IsNullOrEmpty(tourID))
            {
                CommunicationManager.Instance.SendTournamentInfoToFlutter(tourVersion, tourID);
            }
            else
            {
                CommunicationManager.Instance.SendAllAssetVersionsToFlutter();
            }
            StartCoroutine(DownloaderFinishRoutine());
        }
        else
        {
            // Send Asset Versions To Flutter
            CommunicationManager.Instance.SendAllAssetVersionsToFlutter();

            if (CommunicationManager.Instance.isCommunicate)
            {
                // Reloads the scene CommunicationManager reports as current.
                UnityEngine.SceneManagement.SceneManager.LoadScene(CommunicationManager.Instance.currentSceneName);
            }
            else
            {
                UnityEngine.SceneManagement.SceneManager.LoadScene(nextSceneName);

                if (LauncherManager.Instance != null)
                {
                    LauncherManager.Instance.AssignUserDetails();
                }
            }
        }
    }

    /// <summary>
    /// Shows success messages for each asset kind, waits 2 s, then either quits through
    /// CommunicationManager or loads MainMenuScene.
    /// </summary>
    private IEnumerator DownloaderFinishRoutine()
    {
        if (loadingTextForCar != null)
        {
            loadingTextForCar.enabled = true;
            // Enabled together with the car text, before the track block below sets its message.
            loadingTextForTrack.enabled = true;
            errorTextForCar.enabled = false;
            loadingTextForCar.text = "Cars Downloaded Successfully!";
        }

        if (loadingTextForDriver != null)
        {
            loadingTextForDriver.enabled = true;
            errorTextForDriver.enabled = false;
            loadingTextForDriver.text = "Drivers Downloaded Successfully!";
        }

        if (loadingTextForTrack != null)
        {
            loadingTextForTrack.enabled = true;
            errorTextforTrack.enabled = false;
            loadingTextForTrack.text = "Track Downloaded Successfully!";
        }

        yield return new WaitForSeconds(2f);

        if (CommunicationManager.Instance.isCommunicate)
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
        else
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("MainMenuScene");
        }
    }
    #endregion

    #region Download UI Tips, Loading Progress
    // Called when switching tabs to go back to 0% smoothly
    private void ResetProgress()
    {
        // Zeroes progress and restarts the bar without touching startOffsetProgress.
        targetProgress = 0f;
        visualProgress = 0f;
        isSyncCompleted = false;
        RestartLoadingUI();
    }

    private IEnumerator ShowRandomTips()
    {
        // Loop continues until the progress reaches 100%
        while (visualProgress < 1f)
        {
            // --- CHECK: Is the download paused? ---
            if (isPaused)
            {
                // While paused the tips stay as they are; WaitForInternet owns the texts during
                // that time.
                yield return null;
                continue;
            }

            // --- ERROR DISPLAY (HIGHEST PRIORITY OVERRIDES TIPS) ---
            if (!string.IsNullOrEmpty(currentErrorMessage))
            {
                // The retry message is written into every bound loading text; tips resume once it
                // is cleared.
                if (loadingTextForCar)
                {
                    loadingTextForCar.enabled = true;
                    errorTextForCar.enabled = false;
                    loadingTextForCar.text = currentErrorMessage;
                }

                if (loadingTextForDriver)
                {
                    loadingTextForDriver.enabled = true;
                    errorTextForDriver.enabled = false;
                    loadingTextForDriver.text = currentErrorMessage;
                }

                if (loadingTextForTrack)
                {
                    loadingTextForTrack.enabled = true;
                    errorTextforTrack.enabled = false;
                    loadingTextForTrack.text = currentErrorMessage;
                }

                // Wait until the error message is cleared
                yield return null;

                // Skip tip randomization and display while error is active
                continue;
            }

            // --- Random Tip Logic ---
            if (loadingTextForCar)
            {
                loadingTextForCar.enabled = true;
                errorTextForCar.enabled = false;
                // Random.Range with int arguments excludes the upper bound, so every index stays
                // inside the array.
                loadingTextForCar.text = racingcarTips[UnityEngine.Random.Range(0, racingcarTips.Length)];
            }

            if (loadingTextForDriver)
            {
                loadingTextForDriver.enabled = true;
                errorTextForDriver.enabled = false;
                loadingTextForDriver.text = racingDriverTips[UnityEngine.Random.Range(0, racingDriverTips.Length)];
            }

            if (loadingTextForTrack)
            {
                loadingTextForTrack.enabled = true;
                errorTextforTrack.enabled = false;
                loadingTextForTrack.text = racingTrackTips[UnityEngine.Random.Range(0, racingTrackTips.Length)];
            }

            // The tip stays for 3 s unless a pause or an error message starts, which breaks the
            // wait at once.
            float timer = 0f;
            float waitDuration = 3f;

            while (timer < waitDuration)
            {
                if (isPaused || !string.IsNullOrEmpty(currentErrorMessage))
                    break;

                timer += Time.deltaTime;
                yield return null;
            }
        }
    }

    // Smoothly animates the visible progress towards targetProgress and drives the horizontal progress UI.
    private IEnumerator UpdateLoadingUI()
    {
        // Local private variable for the engine. 
        // This is separate from 'targetProgress' so we don't mess up the external API.
        float smoothVelocity = 0f;

        // Ends only when the sync is marked complete and the eased value has reached 0.999, since
        // SmoothDamp approaches its target without ever quite reaching it.
        while (!isSyncCompleted || visualProgress < 0.999f)
        {
            // --- UI PAUSE LOGIC ---
            if (isPaused)
            {
                // While paused the bar stays where it is.
                yield return null;
                continue;
            }

            // Protect against rogue NaN or Infinity values passed to targetProgress
            if (float.IsNaN(targetProgress) || float.IsInfinity(targetProgress))
            {
                Debug.LogWarning($"{TAG} [UpdateLoadingUI] targetProgress was invalid ({targetProgress}). Resetting to last valid visualProgress.");
                // A NaN or infinite target is replaced by the current eased value so SmoothDamp
                // never receives it.
                targetProgress = visualProgress;
            }

            // With 0.5 s smooth time, most of the gap to the target is closed within about a
            // second.
            visualProgress = Mathf.SmoothDamp(visualProgress, targetProgress, ref smoothVelocity, 0.5f); // Smooth time

            // Map progress into the remaining span after the start offset
            float remainingSpan = 1.0f - startOffsetProgress;
            // Maps visualProgress onto the part of the bar above the start offset.
            float displayProgress = startOffsetProgress + (visualProgress * remainingSpan);

            UpdateHorizontalUI(displayProgress);

            yield return null;
        }

        // Sets the bar to exactly full when the loop ends.
        UpdateHorizontalUI(1f);
    }

    private void UpdateHorizontalUI(float progress)
    {
        if (float.IsNaN(progress) || float.IsInfinity(progress))
        {
            Debug.LogWarning($"{TAG} [UpdateHorizontalUI] Ignoring invalid progress value: {progress}");
            return;
        }

        // Values outside 0–1, such as an overshoot from SmoothDamp, are clamped before display.
        float clamped = Mathf.Clamp01(progress);

        if (currentLoadingBar != null)
        {
            currentLoadingBar.fillAmount = clamped;
        }

        if (currentPercentText != null)
        {
            // F0 rounds to the nearest whole number: 0.996 shows "100%".
            currentPercentText.text = (clamped * 100f).ToString("F0") + "%";
        }
    }

    /// <summary>
    /// Fills the arc image with the clamped progress; the needle is handled in Update.
    /// </summary>
    private void UpdateSpeedometer(float progress)
    {
        // Protection against NaN and clamping
        if (float.IsNaN(progress) || float.IsInfinity(progress))
        {
            Debug.LogWarning($"{TAG} [UpdateSpeedometer] Ignoring invalid progress value: {progress}");
            return;
        }

        progress = Mathf.Clamp01(progress);

        // 1. Fill the Arc
        if (arcFill != null)
        {
            arcFill.fillAmount = progress;
        }


    }

    public void ShowNoInternetAndRetry(Action retryAction)
    {
        // Runs retryAction once connectivity is confirmed.
        StartCoroutine(ShowNoInternetAndRetryRoutine(retryAction));
    }

    private IEnumerator ShowNoInternetAndRetryRoutine(Action retryAction)
    {

        // When UiManager is missing, WaitForInternet returns at once and the retry runs
        // immediately.
        yield return WaitForInternet();

        // After internet is back → retry
        retryAction?.Invoke();
    }

    // Runs a real internet reachability probe and stores the result in lastRealInternetResult.
    private IEnumerator WaitForRealInternet()
    {
        // When UiManager is missing, the stored result is left as it was.
        if (UiManager.Instance == null)
            yield break;
        yield return UiManager.Instance.CheckInternetAvailable(result => lastRealInternetResult = result);
    }

    /// <summary>
    /// Returns at once when a probe succeeds. Otherwise it pauses the UI, shows the overlay and "No
    /// Internet Connection." texts, re-probes every second, then shows "Resuming..." for 1.5 s and
    /// unpauses.
    /// </summary>
    private IEnumerator WaitForInternet()
    {
        if (UiManager.Instance == null)
            yield break;

        yield return WaitForRealInternet();
        // Every caller waits here, so retry loops never fire attempts while the device is known to
        // be offline.
        if (!lastRealInternetResult)
        {
            Debug.Log("WaitForInternet");
            // ✋ FREEZE
            isPaused = true;

            // Show overlay
            if (noInternetStatusObject != null)
            {
                noInternetStatusObject.SetActive(true);
            }

            if (errorTextForCar)
            {
                if (loadingTextForCar) loadingTextForCar.enabled = false;
                errorTextForCar.enabled = true;
                errorTextForCar.text = "No Internet Connection.";
            }

            if (errorTextForDriver)
            {
                if (loadingTextForDriver) loadingTextForDriver.enabled = false;
                errorTextForDriver.enabled = true;
                errorTextForDriver.text = "No Internet Connection.";
            }

            if (errorTextforTrack)
            {
                if (loadingTextForTrack) loadingTextForTrack.enabled = false;
                errorTextforTrack.enabled = true;
                errorTextforTrack.text = "No Internet Connection.";
            }

            // ⏳ Wait until real connectivity returns (re-probe every second)
            do
            {
                yield return new WaitForSeconds(1f);
                yield return WaitForRealInternet();
            } while (!lastRealInternetResult);

            // ✅ Resume
            if (noInternetStatusObject != null)
            {
                noInternetStatusObject.SetActive(false);
            }

            if (errorTextForCar)
            {
                if (loadingTextForCar) loadingTextForCar.enabled = false;
                // The loading text stays hidden here; ShowRandomTips turns it back on once the
                // pause ends.
                errorTextForCar.text = "Resuming...";
            }

            if (errorTextForDriver)
            {
                if (loadingTextForDriver) loadingTextForDriver.enabled = false;
                errorTextForDriver.text = "Resuming...";
            }

            if (errorTextforTrack)
            {
                if (loadingTextForTrack) loadingTextForTrack.enabled = false;
                errorTextforTrack.text = "Resuming...";
            }

            yield return new WaitForSeconds(1.5f);

            // Unpausing last keeps the tips and the bar frozen until the resume message has been
            // shown.
            isPaused = false;
        }
    }
    #endregion

    #region Helper Methods & Mappings

    /// <summary>
    /// A single URL is returned trimmed. For cars and car textures with several URLs, it returns
    /// the first whose path, without its query, contains the quality suffix; otherwise the first
    /// URL.
    /// </summary>
    private string PickURLByQuality(string rawString, int catID)
    {
        if (string.IsNullOrEmpty(rawString)) return null;
        string[] splitUrls = rawString.Split(',');
        if (splitUrls.Length == 1) return splitUrls[0].Trim();

        if (catID == CAT_ID_CARS || catID == CAT_ID_TEXTURES)
        {
            string requiredSuffix = GetQualitySuffix().ToLower();
            foreach (var url in splitUrls)
            {
                if (url.Split('?')[0].ToLower().Contains(requiredSuffix)) return url.Trim();
            }
        }
        return splitUrls[0].Trim();
    }

    public string GetCleanName(string rawName)
    {
        // Lower-cases, trims and turns spaces into underscores: "Track hardcode" gives
        // "track_hardcode". Null or empty gives "unknown".
        if (string.IsNullOrEmpty(rawName)) return "unknown";
        // Converts "Track hardcode" to "track_hardcode"
        return rawName.ToLower().Trim().Replace(" ", "_");
    }

    public string GetCategoryTag(int catID)
    {
        // All three texture categories share the tag "texture", so their files are told apart by
        // folder, not by name.
        switch (catID)
        {
            case CAT_ID_CARS: return "car";
            case CAT_ID_TEXTURES: return "texture";
            case CAT_ID_DRIVERS: return "driver";
            case CAT_ID_DRIVER_TEXTURES: return "texture";
            case CAT_ID_TRACKS: return "track";
            case CAT_ID_TRACK_TEXTURES: return "texture";
            case CAT_ID_TRACK_SCENES: return "track_scene";
            default: return "asset";
        }
    }

    private string GetTableForCategory(int catID)
    {
        // An unknown category gives an empty string, which callers treat as "no table".
        switch (catID)
        {
            case CAT_ID_CARS: return TABLE_CARS;
            case CAT_ID_TEXTURES: return TABLE_CAR_TEXTURES;
            case CAT_ID_DRIVERS: return TABLE_DRIVERS;
            case CAT_ID_DRIVER_TEXTURES: return TABLE_DRIVER_TEXTURES;
            case CAT_ID_TRACKS: return TABLE_TRACKS;
            case CAT_ID_TRACK_TEXTURES: return TABLE_TRACK_TEXTURES;
            case CAT_ID_TRACK_SCENES: return TABLE_TRACK_SCENES;
            default: return "";
        }
    }

    public string GetTrackIDByMatchID(string matchID)
    {
        // The incoming ID is returned directly.
        return matchID;
    }
    public string GetTextureID(int catID, string parentAssetID, string tournamentID)
    {
        // Direct context binding.
        return parentAssetID;
    }

    /// <summary>
    /// True only when serverVer is strictly newer. Versions that System.Version cannot parse,
    /// including single numbers such as "3", fall back to string comparison: local "2" and server
    /// "3" give true because "3" sorts after "2".
    /// </summary>
    private bool IsNewerVersion(string localVer, string serverVer)
    {
        // Empty values count as "0".
        if (string.IsNullOrEmpty(localVer)) localVer = "0";
        if (string.IsNullOrEmpty(serverVer)) serverVer = "0";

        try
        {
            return new System.Version(serverVer) > new System.Version(localVer);
        }
        catch
        {
            return string.Compare(serverVer, localVer) > 0;
        }
    }

    private bool IsValidUrl(string url)
    {
        // Requires a well-formed absolute URI.
        return !string.IsNullOrEmpty(url) && Uri.IsWellFormedUriString(url, UriKind.Absolute);
    }

    private string GetPlatformUrl(GameData.PlatformUrlData urlData)
    {
        if (urlData == null) return null;
        // Reads the Windows field on every platform.
        return urlData.windows; // Windows only platform
    }

    private long GetPlatformFileSizeBytes(GameData.FileSizeData fileSize)
    {
        if (fileSize == null) return 0L;
        string sizeStr = fileSize.windows;
        // The size field is in megabytes; unparseable or non-positive values give 0. Example:
        // "12.5" gives 12.5 × 1048576 = 13107200 bytes.
        if (!double.TryParse(sizeStr, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double parsedSize) || parsedSize <= 0)
        {
            return 0L;
        }
        // Bytes = MB * 1024 * 1024
        return (long)(parsedSize * 1024.0 * 1024.0);
    }

    private string GetQualitySuffix()
    {
        // Device quality tier suffix comes from DeviceQualityAdvisor.
        return DeviceQualityAdvisor.GetBundleSuffix();
    }

    public string GetSubfolderName(int catID)
    {
        // Returns the table names, so each category's files sit in a folder named after its table;
        // an unknown category goes to "Misc".
        switch (catID)
        {
            case CAT_ID_CARS: return TABLE_CARS;
            case CAT_ID_TEXTURES: return TABLE_CAR_TEXTURES;
            case CAT_ID_DRIVERS: return TABLE_DRIVERS;
            case CAT_ID_DRIVER_TEXTURES: return TABLE_DRIVER_TEXTURES;
            case CAT_ID_TRACKS: return TABLE_TRACKS;
            case CAT_ID_TRACK_TEXTURES: return TABLE_TRACK_TEXTURES;
            case CAT_ID_TRACK_SCENES: return TABLE_TRACK_SCENES;
            default: return "Misc";
        }
    }

    private string GetMasterUniqueKey(int catID)
    {
        string subfolder = GetSubfolderName(catID);
        // Example: category 5 gives "5_Tracks", the key used for master-category rows.
        return catID.ToString() + "_" + subfolder;
    }

    #endregion
}
