/*
 * Fetches a free-play track's details each time this screen is enabled, fills the track, car,
 * driver and weather widgets from the response, and starts the race scene on request. Data flows
 * from OnEnable through GetTrackDetailAPI into Bind, which keeps the details in boundData and
 * writes the chosen game, car and driver into GameSessionManager. OnClickStartRace copies
 * boundData into the session, then LoadTrackScene passes a low-memory guard into
 * ProceedLoadTrackScene. That method picks default assets, an asset-bundle load or a direct scene
 * load, each run as a coroutine that clears isLoadingTrack when it finishes. OnDisable clears the
 * free-play selection unless the screen is closing for a forward screen or for the race.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TrackDetailController : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so each new instance overwrites the previous reference.
    /// </summary>
    public static TrackDetailController Instance;
    /// <summary>
    /// Resolved in Start with FindAnyObjectByType; the change-car and change-driver handlers
    /// dereference it to toggle buttons and loading bars.
    /// </summary>
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    [Header("State")]
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private TMP_Text errorText;

    [Header("Track Info")]
    [SerializeField] private TMP_Text trackNameText;
    [SerializeField] private TMP_Text trackLocationText;
    [SerializeField] private Image modeIcon;
    [SerializeField] private TMP_Text modeText;
    [SerializeField] private TMP_Text modeTopDescText;

    [SerializeField] private TMP_Text lapsText;
    [SerializeField] private TMP_Text trackName1Text;
    [SerializeField] private TMP_Text trackLengthText;
    [SerializeField] private TMP_Text difficultyText;
    [SerializeField] private TMP_Text bestLapText;
    [SerializeField] private TMP_Text bestDriverText;
    [SerializeField] private Image bannerImage;
    [SerializeField] private Image trackThumbnailImage;
    [SerializeField] private Image weatherIcon;
    [SerializeField] private TMP_Text weatherText;

    [Header("Car")]
    [SerializeField] private TMP_Text carNameText;
    [SerializeField] private TMP_Text carTitleText;
    [SerializeField] private TMP_Text carDescriptionText;
    [SerializeField] private Image carImage;
    /// <summary>
    /// These Image bars are filled through fillAmount from 0–100 stats, while downforceSlider is a
    /// real Slider that takes the raw stat value.
    /// </summary>
    [SerializeField] private Image topSpeedSlider;
    [SerializeField] private Image accelerationSlider;
    [SerializeField] private Image handlingSlider;
    [SerializeField] private Image brakingSlider;
    [SerializeField] private Slider downforceSlider;
    [SerializeField] private TMP_Text topSpeedText;
    [SerializeField] private TMP_Text accelerationText;
    [SerializeField] private TMP_Text brakingText;
    [SerializeField] private TMP_Text handlingText;

    [Header("Driver")]
    [SerializeField] private TMP_Text driverNameText;
    [SerializeField] private TMP_Text driverDescriptionText;
    [SerializeField] private TMP_Text driverAgeText;
    [SerializeField] private TMP_Text driverCountryText;
    [SerializeField] private Image driverImage;
    /// <summary>
    /// Despite their names, these four fields are text labels that show the driver stat numbers.
    /// </summary>
    [SerializeField] private TMP_Text speedSlider;
    [SerializeField] private TMP_Text focusSlider;
    [SerializeField] private TMP_Text driverHandlingSlider;
    [SerializeField] private TMP_Text consistencySlider;
    [SerializeField] private Transform traitsContainer;
    [SerializeField] private GameObject traitItemPrefab;
    [SerializeField] private TMP_Text driveAveragePoints;
    /// <summary>
    /// Filled from the rounded average of the four driver stats.
    /// </summary>
    [SerializeField] private Image driverSlider;

    [Header("Button")]
    [SerializeField] private TMP_Text btnTitleText;
    [SerializeField] private TMP_Text btnDescText;
    [SerializeField] private Button startRaceButton;

    /// <summary>
    /// Bind passes these sprites to WeatherDisplayUtility.GetIcon in the order clear, sunny,
    /// cloudy, night, rainy.
    /// </summary>
    public Sprite sunny;
    public Sprite rainy;
    public Sprite night;
    public Sprite cloudy;
    public Sprite evening;
    public Sprite clear;

    /// <summary>
    /// Bind picks hotlap only when game.mode is exactly "hotlap"; every other mode gets timeTrial.
    /// </summary>
    public Sprite timeTrial;
    public Sprite hotlap;

    /// <summary>
    /// Null until Bind succeeds or SetBoundData is called; OnClickStartRace needs it to start a
    /// race, and OnClickBack reads its mode.
    /// </summary>
    private GameData.GameDetailsData boundData;
    /// <summary>
    /// Set by OnClickStartRace so that OnDisable keeps the free-play selection when the screen
    /// closes for the race.
    /// </summary>
    private bool isStartingRace;
    /// <summary>
    /// Re-entry guard for ProceedLoadTrackScene; the load coroutines clear it after they finish, or
    /// it is cleared on the early return when the session is missing.
    /// </summary>
    private bool isLoadingTrack;

    /// <summary>
    /// Replaces boundData without touching any widget, so the screen can show older data than the
    /// one a race would start with.
    /// </summary>
    public void SetBoundData(GameData.GameDetailsData data)
    {
        boundData = data;
    }

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Unity runs OnEnable before Start, so this field may still be unset during the first
        // OnEnable; only the click handlers use it.
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
    }

    private void OnEnable()
    {
        // Resets the skip choice each time the screen appears, so a previous skip does not carry
        // over; OnClickStartRace sets it again.
        DefaultAssetManager.Instance.LoadDefalutAsset = false;

        // Session values win; otherwise the persisted PlayerPrefs keys are used, falling back to
        // empty strings if they were never saved.
        string userId = GameSessionManager.Instance != null ? GameSessionManager.Instance.userID : PlayerPrefs.GetString("user_id", string.Empty);
        string freePlayGameId = GameSessionManager.Instance != null ? GameSessionManager.Instance.freePlayGameID : PlayerPrefs.GetString("free_play_game_id", string.Empty);

        // The spinner is shown and any old error cleared before the request; both the success path
        // (Bind) and the failure callback hide it again.
        SetLoading(true);
        SetError(string.Empty);

        // Without the service, no request is sent: the spinner is hidden and a message is shown
        // instead.
        if (GetTrackDetailAPI.Instance == null)
        {
            SetLoading(false);
            SetError("Track detail service unavailable.");
            return;
        }

        GetTrackDetailAPI.Instance.GetTrackDetail(
            userId,
            freePlayGameId,
            Bind,
            (message) =>
            {
                SetLoading(false);
                SetError(message);
            }
        );
    }

    private void OnDisable()
    {
        // Clear the freeplay game selection ONLY when the app is genuinely
        // leaving the freeplay flow. We must NOT clear it during:
        //   - Forward pushes to related screens (Car/Driver Garage, Download).
        //   - The "Start Race" flow (handled by the isStartingRace flag).
        if (GameSessionManager.Instance != null
            && NavigationDirector.Instance != null
            && !isStartingRace
            && !NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen)
            && !NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen)
            && !NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carDownloadingScreen)
            && !NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverDownloadingScreen))
        {
            GameSessionManager.Instance.ClearSelectedFreePlay();
        }
    }

    public void Bind(GameData.GameDetailsResponse response)
    {
        SetLoading(false);

        // A null response or null data counts as an error; the spinner is already hidden above.
        GameData.GameDetailsData data = response != null ? response.data : null;
        if (data == null)
        {
            SetError("No track detail data available.");
            return;
        }

        boundData = data;

        // The asset id falls back to game.id when free_play_id is blank, e.g. free_play_id "" with
        // id "g1" selects asset "g1"; OnClickStartRace repeats the same rule.
        string selectedAssetID = string.IsNullOrWhiteSpace(data.game.free_play_id) ? data.game.id : data.game.free_play_id;
        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.SetSelectedFreePlay(data.game.id, selectedAssetID);
        }

        // Track Info
        SetText(trackNameText, SafeUpper(data.game.game_name));
        SetText(trackName1Text, SafeUpper(data.game.track_name));
        SetText(trackLocationText, data.game.track_name);
        SetText(modeText, SafeUpper(data.game.mode));
        // The plural depends only on the count: 1 gives "1 LAP", while 3 gives "3 LAPS" and 0
        // gives "0 LAPS".
        SetText(lapsText, $"{data.game.no_of_laps} {(data.game.no_of_laps == 1 ? "LAP" : "LAPS")}");
        SetText(difficultyText, SafeUpper(data.game.game_difficulty_level));
        SetDifficultyColor(difficultyText, data.game.game_difficulty_level);
        // The raw best-lap string is formatted as minutes, seconds and milliseconds, with "-" as
        // the fallback text.
        SetText(bestLapText, FormatSeconds(data.game.best_lap));
        SetText(bestDriverText, data.game.driver_name);
        // Because the " KMS" suffix is always appended, SetText's "-" fallback never applies to
        // this label.
        SetText(trackLengthText, data.game.track_length + " KMS");
        DownloadImage(data.game.banner_url, bannerImage);
        DownloadImage(data.game.thumbnail_url, trackThumbnailImage);
        SetText(modeTopDescText, data.game.description);
        // A case-sensitive match on "hotlap", the same comparison OnClickBack and OnClickStartRace
        // use to pick the mode.
        if (data.game.mode == "hotlap")
        {
            modeIcon.sprite = hotlap;
        }
        else
        {
            modeIcon.sprite = timeTrial;
        }

        // Car
        if (data.cars != null && data.cars.Count > 0)
        {
            GameData.CarInfo car = data.cars[0].car;
            if (GameSessionManager.Instance != null)
            {
                GameSessionManager.Instance.selectedFreeplayCarID = data.cars[0].car_id;
                GameSessionManager.Instance.selectedFreeplayCarName = car.name;
            }
            SetText(carNameText, car.name);
            SetText(carTitleText, car.model_code);
            SetText(carDescriptionText, car.description);
            DownloadImage(car.thumbnail, carImage);
            // Each bar fills to stat / 100, clamped to 0–1, e.g. top_speed 85 gives 0.85 and 130
            // gives a full bar.
            SetSlider(topSpeedSlider, car.car_stats.top_speed);
            SetSlider(accelerationSlider, car.car_stats.acceleration);
            SetSlider(handlingSlider, car.car_stats.handling);
            SetSlider(brakingSlider, car.car_stats.braking);
            SetSlider(downforceSlider, car.car_stats.downforce);
            SetText(topSpeedText, car.car_stats.top_speed.ToString());
            SetText(accelerationText, car.car_stats.acceleration.ToString());
            SetText(handlingText, car.car_stats.handling.ToString());
            SetText(brakingText, car.car_stats.braking.ToString());
        }

        // Driver
        if (data.drivers != null && data.drivers.Count > 0)
        {
            GameData.DriverInfo driver = data.drivers[0].driver;
            if (GameSessionManager.Instance != null)
            {
                GameSessionManager.Instance.selectedFreeplayDriverID = data.drivers[0].driver_id;
                GameSessionManager.Instance.selectedFreeplayDriverName = driver.name;
            }
            SetText(driverNameText, driver.name);
            SetText(driverDescriptionText, driver.description);
            // Age and country fall back to "-" when driver_stats is null, and the stat lines below
            // are skipped in that case.
            SetText(driverAgeText, driver.driver_stats?.age.ToString() ?? "-");
            SetText(driverCountryText, driver.driver_stats?.country ?? "-");

            DownloadImage(driver.preview_image, driverImage);
            if (driver.driver_stats != null)
            {
                SetText(speedSlider, driver.driver_stats.speed.ToString());
                SetText(focusSlider, driver.driver_stats.focus.ToString());
                SetText(driverHandlingSlider, driver.driver_stats.handling.ToString());
                SetText(consistencySlider, driver.driver_stats.consistency.ToString());
                // For example, stats of 80, 75, 90 and 70 sum to 315, and 315 / 4 = 78.75 rounds
                // to 79, which also fills driverSlider to 0.79; Mathf.RoundToInt sends exact
                // halves to the even integer, so 78.5 becomes 78.
                int average_points = Mathf.RoundToInt((driver.driver_stats.speed + driver.driver_stats.focus + driver.driver_stats.handling + driver.driver_stats.consistency) / 4.0f);
                SetText(driveAveragePoints, average_points.ToString());
                SetSlider(driverSlider, average_points);
            }
            // Rebuilds the trait list from scratch, including when the list is null.
            PopulateTraits(driver.driver_traits);
        }

        // Weather is set whether or not any car or driver data arrived, with icon and label both
        // resolved from game.weather.
        weatherIcon.sprite = WeatherDisplayUtility.GetIcon(data.game.weather, clear, sunny, cloudy, night, rainy);
        weatherText.text = WeatherDisplayUtility.GetDisplayText(data.game.weather);
    }

    public void OnClickBack()
    {
        if (NavigationDirector.Instance == null)
        {
            return;
        }

        // The persisted game id is cleared both in the session and in PlayerPrefs, so a later
        // OnEnable will not pick up this track through the fallback.
        GameSessionManager.Instance.freePlayGameID = "";
        PlayerPrefs.SetString("free_play_game_id", "");
        PlayerPrefs.Save();

        // Pop back to the upstream FreePlayScreen if it's still on the
        // stack; otherwise push a fresh one.
        if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freePlayScreen))
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayScreen);
            if (FreePlayController.Instance != null)
            {
                // Honour the mode of the track the user just came from
                // (hotlap → HotLap), otherwise TimeTrial.
                FreePlayCategory modeForReload = boundData != null && boundData.game.mode == "hotlap"
                    ? FreePlayCategory.HotLap
                    : FreePlayCategory.TimeTrial;
                FreePlayController.Instance.OnClickCategory(modeForReload);
            }
        }
    }

    public void OnClickStartRace(bool isSkipClicked)
    {
        GameSessionManager.Instance.isLoadingTextOn = true;

        // The skip choice both tells ProceedLoadTrackScene to load default assets and is persisted
        // as 1 or 0 under "isFreePlaySkipClicked".
        if(isSkipClicked)
        {
            DefaultAssetManager.Instance.LoadDefalutAsset = true;
            PlayerPrefs.SetInt("isFreePlaySkipClicked",1);
        }
        else
        {
            DefaultAssetManager.Instance.LoadDefalutAsset = false;
            PlayerPrefs.SetInt("isFreePlaySkipClicked",0);
        }

        // This check runs after the skip flags are written; missing data or a missing session
        // stops the start here without any scene load.
        if (boundData == null || GameSessionManager.Instance == null)
        {
            Debug.LogWarning("[TrackDetailController] Cannot start race — data or session missing.");
            return;
        }

        // The session selection is refreshed and the game id persisted under the key that OnEnable
        // reads as its fallback.
        string assetId = string.IsNullOrWhiteSpace(boundData.game.free_play_id) ? boundData.game.id : boundData.game.free_play_id;
        GameSessionManager.Instance.SetSelectedFreePlay(boundData.game.id, assetId);
        PlayerPrefs.SetString("free_play_game_id", boundData.game.id);

        // Hot lap sets no time limit; time trial rounds time_duration to whole units, defaulting
        // to 3 when it is null, e.g. 2.6 becomes 3.
        if (boundData.game.mode == "hotlap")
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_HotLap;

        }
        else
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_TimeTrial;
            GameSessionManager.Instance.time = Mathf.RoundToInt(boundData.game.time_duration ?? 3f);
        }

        GameSessionManager.Instance.lapCount = boundData.game.no_of_laps;
        // Empty values fall back to "Sunset" and "Clear / Sunny", and a null temperature becomes
        // 0.
        GameSessionManager.Instance.selectedTimeOfDay = !string.IsNullOrEmpty(boundData.game.track_mode) ? boundData.game.track_mode : "Sunset";
        GameSessionManager.Instance.selectedWeather = !string.IsNullOrEmpty(boundData.game.weather) ? boundData.game.weather : "Clear / Sunny";
        GameSessionManager.Instance.currentTournamentName = boundData.game.game_name;
        GameSessionManager.Instance.currentDegree = boundData.game.temperature ?? 0;
        GameSessionManager.Instance.track = boundData.game.track_name;
        // This must be set before the scene load begins so that OnDisable does not clear the
        // selection.
        isStartingRace = true;

        // Marks where the race started from, so the session can return to this flow after the
        // race.
        GameSessionManager.Instance.gameSourceScreen = "FreePlayHomeScreen";
        GameSessionManager.Instance.returnToSourceScreen = true;

        // Carry the names of the car/driver shown on this screen over to the
        // training selection.
        if (!string.IsNullOrEmpty(GameSessionManager.Instance.selectedFreeplayCarName))
        {
            GameSessionManager.Instance.trainingCar = GameSessionManager.Instance.selectedFreeplayCarName;
        }
        if (!string.IsNullOrEmpty(GameSessionManager.Instance.selectedFreeplayDriverName))
        {
            GameSessionManager.Instance.trainingDriver = GameSessionManager.Instance.selectedFreeplayDriverName;
        }

        // The spinner is hidden here, but ProceedLoadTrackScene shows it again once it passes its
        // guards.
        SetLoading(false);
        LoadTrackScene();
    }

    public void OnClickChangeCar()
    {
        // The guard receives this method as its retry callback; when it returns false, nothing
        // further happens now.
        if (!UiManager.Instance.GuardInternetConnection(OnClickChangeCar))
            return;

        // The marker string tells the garage flow which screen it was opened from.
        GameSessionManager.Instance.toCarOrDriverGarage = "FREEPLAYTRACKSCREENCAR";

        // When the car needs an update, the download screen opens with back shown and skip hidden;
        // otherwise the garage is pushed only if it is not already active, its loading bar shown,
        // its button locked, and the car list requested.
        if (GameSessionManager.Instance.isCarUpdateNeeded)
        {
            Debug.Log("?? Car Not Downloaded");
            Debug.Log("?? FLOW : Opening Car Downloading Screen");

            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
        }
        else
        {
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
            }

            carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.goToGarageButton.interactable = false;

            if (GetDefaultCarListAPI.Instance != null)
            {
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
            }
        }
    }

    public void OnClickChangeDriver()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnClickChangeDriver))
            return;

        // Driver counterpart of OnClickChangeCar: it uses the same marker idea, the update check,
        // the download-or-selection screen choice, and the driver list request.
        GameSessionManager.Instance.toCarOrDriverGarage = "FREEPLAYTRACKSCREENDRIVER";

        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            Debug.Log("?? Driver Not Downloaded");
            Debug.Log("?? FLOW : Opening Driver Downloading Screen");

            carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }
        else
        {
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
            }

            carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.driverSelectionButton.interactable = false;

            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
        }
    }

    /// <summary>
    /// Loads track scene for freeplay tracks.
    /// Used for track loading
    /// </summary>
    public void LoadTrackScene()
    {
        // If the low-memory guard declines, it holds ProceedLoadTrackScene as a callback; without
        // a UiManager, loading goes ahead directly.
        if (UiManager.Instance != null && !UiManager.Instance.GuardLowMemory(ProceedLoadTrackScene))
        {
            return;
        }

        ProceedLoadTrackScene();
    }

    /// <summary>
    /// Proceeds with track scene loading after low memory checks
    /// </summary>
    private void ProceedLoadTrackScene()
    {
        // ✅ Guard against multiple simultaneous calls
        if (isLoadingTrack)
        {
            Debug.LogWarning("⚠️ [TrackDetailController] LoadTrackScene called while a track load is already in progress. Ignoring duplicate call.");
            return;
        }
        // The flag is set before the remaining checks, so the early return below must clear it.
        isLoadingTrack = true;

        SetLoading(true);

        // ✅ Resolve asset IDs from GameSessionManager
        string tournamentID = null;
        string freePlayID = null;

        if (GameSessionManager.Instance == null)
        {
            isLoadingTrack = false;
            return;
        }

        // ✅ Ensure trackName has no spaces
        string trackName = GameSessionManager.Instance.track;
        // Spaces are stripped, e.g. "Spa Circuit" becomes "SpaCircuit", which the check below maps
        // to the lowercase bundle name; a null or empty name and "F_Track_1" map to it as well.
        trackName = trackName?.Replace(" ", "");

        if (string.IsNullOrEmpty(trackName) || trackName == "F_Track_1" || trackName.Equals("SpaCircuit", System.StringComparison.OrdinalIgnoreCase))
        {
            // Asset bundles are built on all-lowercase names ("spacircuit").
            trackName = "spacircuit";
        }
        

        // Determine if it's a tournament or freeplay
        if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap &&
            GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial &&
            GameSessionManager.Instance.currentGameMode != GameMode.Practice)
        {
            tournamentID = GameSessionManager.Instance.tournamentID;
        }
        else
        {
            freePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
        }

        Debug.Log($"🚀 [TrackDetailController] Loading track: {trackName}");

        // Check all required bundles (track, car, driver)
        if (GameSessionManager.Instance.isAssetBundleMode && GameSessionManager.Instance.currentGameMode != GameMode.Practice)
        {
            bool trackBundleExists = DefaultAssetManager.Instance.AssetBundleExists(trackName, AssetTypeIndex.TRACK, tournamentID);
            bool carBundleExists = DefaultAssetManager.Instance.AssetBundleExists(GameSessionManager.Instance.selectedCarID ?? "Core_F1-75_Car", AssetTypeIndex.CAR);
            bool driverBundleExists = DefaultAssetManager.Instance.AssetBundleExists(GameSessionManager.Instance.selectedDriverID ?? "Core_Lando_White_Driver", AssetTypeIndex.DRIVER);

            Debug.Log($"🔍 [TrackDetailController] Asset bundle check - Track: {trackBundleExists}, Car: {carBundleExists}, Driver: {driverBundleExists}");
        }

        // Pre-gameplay data is cleared before any of the three load paths.
        GameData.Instance?.ClearPreGameplayData();

        // ✅ MAIN LOADING LOGIC
        if (DefaultAssetManager.Instance != null && DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.LogWarning("⚠️ [TrackDetailController] Asset bundles missing. Loading default assets...");
            DefaultAssetManager.Instance.LoadDefaultAssetsForFreePlay();
            // The coroutines run on GameSessionManager rather than on this component, so they keep
            // running if this screen's GameObject is deactivated.
            GameSessionManager.Instance.StartCoroutine(LoadDefaultTrackSceneNextFrame());
        }
        else
        {
            Debug.Log($"✅ [TrackDetailController] All required asset bundles exist. Proceeding to load track scene: {trackName}");
            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                GameSessionManager.Instance.StartCoroutine(RunTrackLoadThenClearFlag(trackName, tournamentID, freePlayID));
            }
            else
            {
                GameSessionManager.Instance.StartCoroutine(LoadTrackSceneNextFrame(trackName));
            }
        }
    }

    /// <summary>
    /// Loads default track scene next frame so MainMenuScene can show loading bar first.
    /// </summary>
    private IEnumerator LoadDefaultTrackSceneNextFrame()
    {
        yield return null; // Wait 1 frame so MainMenuScene gets a chance to show loading bar
        DefaultAssetManager.Instance.LoadDefaultTrackScene();
        isLoadingTrack = false; // ✅ Clear flag after direct scene load
    }

    /// <summary>
    /// Loads track scene next frame so MainMenuScene can show loading bar first.
    /// </summary>
    private IEnumerator LoadTrackSceneNextFrame(string identifier)
    {
        yield return null; // Wait 1 frame so MainMenuScene gets a chance to show loading bar
        // Loads by scene name, so trackName must match a scene included in the build.
        UnityEngine.SceneManagement.SceneManager.LoadScene(identifier);
        isLoadingTrack = false;
    }

    /// <summary>
    /// Runs the bundle track load and clears the loading flag once it has finished.
    /// </summary>
    private IEnumerator RunTrackLoadThenClearFlag(string identifier, string tournamentID, string freePlayID)
    {
        // Yielding the nested enumerator runs the whole bundle sequence before the flag is
        // cleared.
        yield return PreLoadCleanup(identifier, tournamentID, freePlayID);
        isLoadingTrack = false;
    }

    private IEnumerator PreLoadCleanup(string identifier, string tournamentID, string freePlayID)
    {
        // Only delegates to the bundle sequence.
        yield return LoadTrackFromBundleSequence(identifier, tournamentID, freePlayID);
    }

    private IEnumerator LoadTrackFromBundleSequence(string identifier, string tournamentID, string freePlayID)
    {
        string normalizedIdentifier = identifier;
        string pascalIdentifier = identifier;
        // ProceedLoadTrackScene already lowercases this name, so both identifiers end up the same
        // lowercase value here.
        if (pascalIdentifier.Equals("SpaCircuit", System.StringComparison.OrdinalIgnoreCase))
        {
            pascalIdentifier = "spacircuit";
            normalizedIdentifier = "spacircuit";
        }

        // The physics and graphics paths come from pascalIdentifier and the track path from
        // normalizedIdentifier; freePlayID selects the asset set.
        string physicsGraphicURL   = DatabaseManager.Instance.GetGameAssetPath(pascalIdentifier, AssetTypeIndex.PHYSICS, null, freePlayID);
        string physicsGraphicURLLowered = DatabaseManager.Instance.GetGameAssetPath(pascalIdentifier, AssetTypeIndex.GRAPHICS, null, freePlayID);
        string trackPath = DatabaseManager.Instance.GetGameAssetPath(normalizedIdentifier, AssetTypeIndex.TRACK, null, freePlayID);

        // StartTrackLoad receives the unmodified identifier together with the three resolved
        // paths.
        yield return GameSessionManager.Instance.StartTrackLoad(identifier, physicsGraphicURL, physicsGraphicURLLowered, trackPath);
    }

    private void PopulateTraits(List<GameData.DriverTrait> traits)
    {
        if (traitsContainer == null || traitItemPrefab == null)
        {
            return;
        }

        // Children are removed from the last index down; Destroy takes effect at the end of the
        // frame, so childCount does not shrink inside this loop.
        for (int i = traitsContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(traitsContainer.GetChild(i).gameObject);
        }

        // A null list leaves the container empty after the old items are removed.
        if (traits == null)
        {
            return;
        }

        foreach (GameData.DriverTrait trait in traits)
        {
            // Each item shows the trait name in its first text component and downloads the icon
            // into its first Image, which can be the item's own root Image.
            GameObject item = Instantiate(traitItemPrefab, traitsContainer);
            TMP_Text text = item.GetComponentInChildren<TMP_Text>();
            if (text != null)
            {
                text.text = trait.traits;
            }

            Image image = item.GetComponentInChildren<Image>();
            if (image != null && !string.IsNullOrWhiteSpace(trait.icon))
            {
                DownloadImage(trait.icon, image);
            }
        }
    }

    private void SetLoading(bool active)
    {
        // An assigned local loadingScreen takes priority; UiManager's shared loading screen is
        // used only when none is assigned.
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(active);
            return;
        }

        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(active);
        }
    }

    /// <summary>
    /// Re-enables the START RACE button and clears the loading screen.
    /// </summary>
    public void ReenableStartRaceButton()
    {
        // Public so other code can unlock the START RACE button; it also hides the spinner.
        if (startRaceButton != null)
        {
            startRaceButton.interactable = true;
        }
        SetLoading(false);
    }

    /// <summary>
    /// Displays error message
    /// </summary>
    /// <param name="message"></param>
    private void SetError(string message)
    {
        if (errorText == null)
        {
            return;
        }

        // A blank message hides the text object, so SetError(string.Empty) clears any shown error.
        errorText.text = message;
        errorText.gameObject.SetActive(!string.IsNullOrWhiteSpace(message));
    }

    private static void SetText(TMP_Text target, string value)
    {
        if (target != null)
        {
            // Null or whitespace values are shown as "-".
            target.text = string.IsNullOrWhiteSpace(value) ? "-" : value;
        }
    }

    /// <summary>
    /// Sets difficulty text color
    /// </summary>
    /// <param name="target"></param>
    /// <param name="difficulty"></param>
    private static void SetDifficultyColor(TMP_Text target, string difficulty)
    {
        if (target == null)
        {
            return;
        }

        // Trimmed and lowercased, so " Medium " matches "medium"; null or unknown values fall to
        // the default case.
        string normalized = (difficulty ?? string.Empty).Trim().ToLowerInvariant();
        string colorHex;

        switch (normalized)
        {
            case "easy":
                colorHex = "#61CD25"; // green
                break;
            case "medium":
                colorHex = "#F38E02"; // orange
                break;
            case "hard":
                colorHex = "#B1060D"; // red
                break;
            default:
                colorHex = "#B1060D"; // default red
                break;
        }

        // If parsing fails, the text keeps its current colour.
        if (ColorUtility.TryParseHtmlString(colorHex, out Color color))
        {
            target.color = color;
        }
    }

    /// <summary>
    /// Takes the raw value on the slider's own range, unlike the Image overload, which maps 0–100
    /// to a fill.
    /// </summary>
    private static void SetSlider(Slider slider, float value)
    {
        if (slider != null)
        {
            slider.value = value;
        }
    }

    private static void SetSlider(Image image, float value)
    {
        if (image != null)
        {
            image.fillAmount = Mathf.Clamp01(value / 100f);
        }
    }

    private static void DownloadImage(string url, Image target)
    {
        if (target == null || string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        // Without an ImageDownloader, the image is left unchanged.
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(url, target, null);
        }
    }

    private static string SafeUpper(string value)
    {
        // Uppercases with invariant culture; blank input gives "-".
        return string.IsNullOrWhiteSpace(value) ? "-" : value.ToUpperInvariant();
    }

    private static string FormatSeconds(string rawValue)
    {
        // Passes "-" as the fallback text to RaceTimeFormatter.
        return RaceTimeFormatter.ToMmSsFff(rawValue, "-");
    }
}
