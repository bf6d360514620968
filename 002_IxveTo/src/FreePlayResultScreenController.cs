/*
 * Shows the result of a finished Free Play run. It fetches the result for the current user and
 * game through a shared API object, then fills in the header, total time, record status, lap rows
 * and performance values. Awake first fills any missing references from a fixed child hierarchy
 * and re-anchors the lap row container. OnEnable then calls LoadResult, whose success callback is
 * Bind. Bind stores the response in gameData, and the retry handlers read it back to copy mode,
 * laps, weather and track into GameSessionManager before starting a track load, either as a direct
 * scene load or through asset bundles.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TMPro;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FreePlayResultScreenController : MonoBehaviour
{
    /// <summary>
    /// Vertical distance from the panel top to the first lap row. It is used both to place the row
    /// container and to compute the panel height after the rows are built.
    /// </summary>
    private const float RowsTopOffset = 155f;
    /// <summary>
    /// Extra space added below the last lap row when the panel is resized.
    /// </summary>
    private const float PanelBottomPadding = 20f;

    [Header("Request")]
    [SerializeField] private string gameIdOverride;
    /// <summary>
    /// When true, every enable of the component fetches the result again.
    /// </summary>
    [SerializeField] private bool requestOnEnable = true;

    [Header("State")]
    [SerializeField] private GameObject loadingScreen;
    /// <summary>
    /// Visible only while it holds a non-blank message; see SetError.
    /// </summary>
    [SerializeField] private TMP_Text errorText;

    [Header("Header")]
    [SerializeField] private TMP_Text titleText;
    [SerializeField] private TMP_Text modeText;
    [SerializeField] private TMP_Text trackNameText;
    [SerializeField] private TMP_Text trackLocationText;
    [SerializeField] private TMP_Text weatherText;
    [SerializeField] private TMP_Text lapsText;
    [SerializeField] private Image bannerImage;
    [SerializeField] private Image weatherImage;

    [Header("Result")]
    [SerializeField] private TMP_Text totalTimeText;
    [SerializeField] private TMP_Text recordStatusText;
    [SerializeField] private TMP_Text previousBestText;
    [SerializeField] private TMP_Text improvementValueText;
    [SerializeField] private Transform lapTimesContent;
    [SerializeField] private GameObject lapRowPrefab;

    [Header("Performance")]
    [SerializeField] private TMP_Text bestLapText;
    [SerializeField] private TMP_Text averageLapText;
    [SerializeField] private TMP_Text topSpeedText;
    [SerializeField] private TMP_Text accelerationText;

    /// <summary>
    /// Weather icons are passed to WeatherDisplayUtility.GetIcon, and star is the marker placed on
    /// the fastest lap rows.
    /// </summary>
    public Sprite sunny;
    public Sprite rainy;
    public Sprite night;
    public Sprite cloudy;
    public Sprite evening;
    public Sprite clear;
    public Sprite star;

    private FreePlayResultAPI api;
    /// <summary>
    /// The last bound result. It is null until Bind receives data, and the retry handlers read it.
    /// </summary>
    private GameData.FreePlayResultData gameData;

    private void Awake()
    {
        // Order matters here, because references must be filled before FixLapRowsContainerAnchor
        // reads lapTimesContent.
        AutoWireGeneratedHierarchy();
        FixLapRowsContainerAnchor();
        EnsureAPI();
    }

    private void OnEnable()
    {
        // Clears the default-asset flag on every show, so it stays false unless something sets it
        // again before a track load.
        DefaultAssetManager.Instance.LoadDefalutAsset = false;
        if (requestOnEnable)
            LoadResult();
    }

    public void LoadResult()
    {
        EnsureAPI();
        // The user id comes from the session singleton when it exists, otherwise from the
        // PlayerPrefs key "user_id", with an empty string as the fallback.
        string userId = GameSessionManager.Instance != null
            ? GameSessionManager.Instance.userID
            : PlayerPrefs.GetString("user_id", string.Empty);
        // The game id is taken in priority order: the inspector override, then the session, then
        // PlayerPrefs "free_play_game_id".
        string freePlayGameId = !string.IsNullOrWhiteSpace(gameIdOverride)
            ? gameIdOverride
            : GameSessionManager.Instance != null
                ? GameSessionManager.Instance.freePlayGameID
                : PlayerPrefs.GetString("free_play_game_id", string.Empty);

        // The loader is shown and any old error is cleared before the request; both callbacks hide
        // the loader again.
        SetLoading(true);
        SetError(string.Empty);

        // Bind is the success callback, and the lambda is the failure path, which shows the
        // message as the error.
        api.GetFreePlayResult(
            userId,
            freePlayGameId,
            Bind,
            message =>
            {
                SetLoading(false);
                SetError(message);
            }
        );
    }

    /// <summary>
    /// Being public, Bind can also be called directly. A null response or null data sets gameData
    /// to null, shows an error and leaves every text unchanged.
    /// </summary>
    public void Bind(GameData.FreePlayResultResponse response)
    {
        SetLoading(false);

        gameData = response != null ? response.data : null;
        if (gameData == null)
        {
            SetError("No Free Play result data is available.");
            return;
        }

        SetText(titleText, "RESULT");
        // A non-blank mode is upper-cased as it is, while a blank one goes to FormatWords, which
        // returns "-".
        SetText(modeText, !string.IsNullOrWhiteSpace(gameData.mode)
            ? gameData.mode.ToUpperInvariant()
            : FormatWords(gameData.mode));
        SetText(trackNameText, SafeUpper(gameData.game_name));
        SetText(trackLocationText, BuildTrackSummary(gameData));
        SetText(weatherText, WeatherDisplayUtility.GetDisplayText(gameData.weather));
        weatherImage.sprite = WeatherDisplayUtility.GetIcon(gameData.weather, clear, sunny, cloudy, night, rainy);
        // For example, 1 gives "1 LAP", 3 gives "3 LAPS" and 0 gives "0 LAPS".
        SetText(lapsText, $"{gameData.no_of_laps} {(gameData.no_of_laps == 1 ? "LAP" : "LAPS")}");

        SetText(totalTimeText, FormatSeconds(gameData.total_time));
        // A missing previous best becomes 0 seconds here, and BindImprovementRow reads that 0 as
        // having no previous record.
        SetText(previousBestText, FormatSeconds(gameData.previous_best ?? 0f));
        BindImprovementRow(gameData.total_time, gameData.previous_best ?? 0f);
        PopulateLapRows(gameData.lap_json);

        SetText(bestLapText, FormatSeconds(gameData.best_lap));
        SetText(averageLapText, FormatSeconds(gameData.average_lap));
        // Top speed gets the suffix " KM/H", and a blank value shows "-".
        SetText(topSpeedText, string.IsNullOrWhiteSpace(gameData.top_speed) ? "-" : gameData.top_speed + " KM/H");
        SetText(accelerationText, gameData.acceleration ?? "-");
    }

    /// <summary>
    /// There are three outcomes. A parsed total below a positive previous best shows NEW RECORD
    /// with a negative delta. A parsed total with no previous best (0 or less) shows NEW RECORD
    /// with no delta. Anything else, including an unparseable, equal or slower time, clears the
    /// status. Example: total "95.5" against a previous best of 97.25 gives "-00:01.750".
    /// </summary>
    private void BindImprovementRow(string totalTimeRaw, float previousBest)
    {
        var totalTimeSeconds = ParseSeconds(totalTimeRaw);
        var hasNoPrevious = previousBest <= 0f;

        if (totalTimeSeconds.HasValue && !hasNoPrevious && totalTimeSeconds.Value < previousBest)
        {
            SetText(recordStatusText, "NEW RECORD");
            SetText(improvementValueText, FormatDelta(totalTimeSeconds.Value - previousBest));
            return;
        }

        if (hasNoPrevious && totalTimeSeconds.HasValue)
        {
            SetText(recordStatusText, "NEW RECORD");
            SetText(improvementValueText, "-");
            return;
        }

        // SetText turns the empty string into "-", so the status shows "-" here rather than blank.
        SetText(recordStatusText, string.Empty);
        SetText(improvementValueText, "-");
    }

    public void OnClickBack()
    {
        Debug.Log("OnClickBack");
        // Resets the session's result markers before navigating away.
        GameSessionManager.Instance.FreeplayUserDataId = "";
        GameSessionManager.Instance.showFreePlayResultScreen = false;

        if (NavigationDirector.Instance == null)
            return;

        // Prefers going back to the free play home screen in the navigation history; if that
        // returns false, the dashboard is pushed instead.
        if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freePlayHomeScreen))
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }

    public void OnClickRetry()
    {
        Debug.Log("OnClickRetry");
        GameSessionManager.Instance.isLoadingTextOn = true;
        GameSessionManager.Instance.FreeplayUserDataId = "";
        GameSessionManager.Instance.showFreePlayResultScreen = false;
        // The skip flag stored in PlayerPrefs decides whether ProceedLoadTrackScene loads default
        // assets instead of the track named in the session.
        if (PlayerPrefs.HasKey("isFreePlaySkipClicked") && PlayerPrefs.GetInt("isFreePlaySkipClicked") == 1)
        {
            DefaultAssetManager.Instance.LoadDefalutAsset = true;
        }
        else
        {
            DefaultAssetManager.Instance.LoadDefalutAsset = false;
        }

        // Falls back to the result's own id when it has no free play id.
        var freePlayId =
            string.IsNullOrWhiteSpace(gameData.free_play_id)
                ? gameData.id
                : gameData.free_play_id;

        GameSessionManager.Instance.SetSelectedFreePlay(
            gameData.id,
            freePlayId
        );
        // Saved so that LoadResult can find this game id in PlayerPrefs when the session singleton
        // is absent.
        PlayerPrefs.SetString("free_play_game_id", gameData.id);
        
        SetLoading(false);
        // Only the exact string "hotlap" selects hot-lap mode; any other value, including null,
        // starts a time trial.
        if (gameData.mode == "hotlap")
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_HotLap;
            GameSessionManager.Instance.lapCount = gameData.no_of_laps;
            ApplySelectedTrackMood(gameData);
            GameSessionManager.Instance.track = gameData.track_name;
            LoadTrackScene();
        }
        else
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_TimeTrial;
            GameSessionManager.Instance.lapCount = gameData.no_of_laps;
            ApplySelectedTrackMood(gameData);
            GameSessionManager.Instance.track = gameData.track_name;
            // A missing duration defaults to 3, and values are rounded to the nearest integer, so
            // 2.6 becomes 3.
            GameSessionManager.Instance.time = Mathf.RoundToInt(gameData.time_duration ?? 3f);
            LoadTrackScene();
        }
    }

    public void OnClickFreePlay()
    {
        Debug.Log("OnClickFreePlay");
        
        // Resets the skip flag, so a later OnClickRetry clears the default-asset switch.
        PlayerPrefs.SetInt("isFreePlaySkipClicked", 0);
        GameSessionManager.Instance.FreeplayUserDataId = "";
        GameSessionManager.Instance.showFreePlayResultScreen = false;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
    }

    /// <summary>
    /// Resolves the API in three steps: the singleton, then any instance in the loaded scenes, then
    /// a new GameObject carrying the component.
    /// </summary>
    private void EnsureAPI()
    {
        api = FreePlayResultAPI.Instance;
        if (api != null) return;

        api = UnityEngine.Object.FindFirstObjectByType<FreePlayResultAPI>();
        if (api == null)
        {
            var apiObject = new GameObject(nameof(FreePlayResultAPI));
            api = apiObject.AddComponent<FreePlayResultAPI>();
        }
    }

    private void AutoWireGeneratedHierarchy()
    {
        // Each reference set in the inspector is kept, and only null ones are looked up by path
        // under the scroll view content.
        titleText = titleText != null ? titleText : FindText("Hero/Title");
        modeText = modeText != null ? modeText : FindText("Hero/Mode");
        trackNameText = trackNameText != null ? trackNameText : FindText("Hero/TrackName");
        trackLocationText = trackLocationText != null ? trackLocationText : FindText("Hero/TrackLocation");
        weatherText = weatherText != null ? weatherText : FindText("Hero/WeatherChip/Label");
        lapsText = lapsText != null ? lapsText : FindText("Hero/LapsChip/Label");
        bannerImage = bannerImage != null ? bannerImage : FindComponent<Image>("Hero/HeroArtwork_Image_Placeholder");

        totalTimeText = totalTimeText != null ? totalTimeText : FindText("TotalTimePanel/TotalTimeValue");
        previousBestText = previousBestText != null ? previousBestText : FindText("TotalTimePanel/PREVIOUSBESTValue");

        bestLapText = bestLapText != null ? bestLapText : FindText("PerformancePanel/BESTLAPValue");
        averageLapText = averageLapText != null ? averageLapText : FindText("PerformancePanel/AVERAGELAPValue");
        topSpeedText = topSpeedText != null ? topSpeedText : FindText("PerformancePanel/TOPSPEEDValue");
        accelerationText = accelerationText != null ? accelerationText : FindText("PerformancePanel/ACCELERATIONValue");

        // Found by name anywhere below this object, inactive children included, and the first
        // match wins.
        lapTimesContent = lapTimesContent != null ? lapTimesContent : FindTransformDeep("LapRowsContainer");
    }

    /// <summary>
    /// Pins the divider and the row container to the top of their panel so rows grow downward from
    /// a fixed offset. The container's height starts at zero.
    /// </summary>
    private void FixLapRowsContainerAnchor()
    {
        if (lapTimesContent == null)
            return;

        Transform panel = lapTimesContent.parent;
        if (panel == null)
            return;

        Transform divider = panel.Find("Divider");
        if (divider != null)
        {
            RectTransform dividerRt = divider as RectTransform;
            dividerRt.anchorMin = new Vector2(dividerRt.anchorMin.x, 1f);
            dividerRt.anchorMax = new Vector2(dividerRt.anchorMax.x, 1f);
            dividerRt.pivot = new Vector2(dividerRt.pivot.x, 0.5f);
            dividerRt.anchoredPosition = new Vector2(dividerRt.anchoredPosition.x, -150.75f);
        }

        RectTransform rt = lapTimesContent as RectTransform;
        rt.anchorMin = new Vector2(0f, 1f);
        rt.anchorMax = new Vector2(1f, 1f);
        rt.pivot = new Vector2(0.5f, 1f);
        rt.anchoredPosition = new Vector2(0f, -RowsTopOffset);
        rt.sizeDelta = new Vector2(rt.sizeDelta.x, 0f);
    }

    /// <summary>
    /// Sets the scroll view height, two levels above the row container, to offset plus rows plus
    /// padding, then rebuilds the outer content layout. For example, rows 300 units high give 155 +
    /// 300 + 20 = 475.
    /// </summary>
    private IEnumerator ResizeLapTimesPanelCoroutine()
    {
        // Destroy takes effect only at the end of the frame, and new rows need a layout pass, so
        // the height is measured one frame later.
        yield return null;
        Canvas.ForceUpdateCanvases();

        if (lapTimesContent == null)
            yield break;

        RectTransform containerRt = (RectTransform)lapTimesContent;

        Transform panelTransform = lapTimesContent.parent;
        if (panelTransform == null)
            yield break;

        Transform scrollViewTransform = panelTransform.parent;
        if (scrollViewTransform == null)
            yield break;

        if (!scrollViewTransform.TryGetComponent(out RectTransform panelRt))
            yield break;

        float newHeight = RowsTopOffset + containerRt.rect.height + PanelBottomPadding;
        panelRt.sizeDelta = new Vector2(panelRt.sizeDelta.x, newHeight);

        Transform contentTransform = panelRt.parent;
        if (contentTransform != null && contentTransform.TryGetComponent(out RectTransform contentRt))
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentRt);
    }

    /// <summary>
    /// Rebuilds the rows from scratch: old children are destroyed, one prefab instance is made per
    /// lap, and the resize coroutine starts only when at least one lap exists.
    /// </summary>
    private void PopulateLapRows(List<FreePlayLapData> laps)
    {
        if (lapTimesContent == null || lapRowPrefab == null)
            return;

        for (int i = lapTimesContent.childCount - 1; i >= 0; i--)
            Destroy(lapTimesContent.GetChild(i).gameObject);

        if (laps == null || laps.Count == 0)
            return;

        // This is the fastest time across all laps. Every lap approximately equal to it gets the
        // star, so a tie shows more than one.
        float minTime = float.MaxValue;
        foreach (var l in laps)
            if (l.time < minTime) minTime = l.time;

        for (int i = 0; i < laps.Count; i++)
        {
            var lap = laps[i];
            bool isBest = Mathf.Approximately(lap.time, minTime);

            var row = Instantiate(lapRowPrefab, lapTimesContent);
            LapRowItemUI ui = row.GetComponent<LapRowItemUI>();
            // A prefab without LapRowItemUI leaves that row in place but unfilled.
            if (ui == null) continue;

            SetText(ui.lapText, lap.lap.ToString());
            SetText(ui.timeText, FormatSeconds(lap.time));
            // The delta is measured against the first lap, not the previous one. For example, laps
            // of 80.0 and 78.5 give "-" and then "-00:01.500".
            SetText(ui.deltaText, i == 0 ? "-" : FormatDelta(lap.time - laps[0].time));

            if (ui.starImage != null)
            {
                ui.starImage.sprite = star;
                ui.starImage.gameObject.SetActive(isBest);
            }
        }
        StartCoroutine(ResizeLapTimesPanelCoroutine());
    }

    /// <summary>
    /// Formats a signed difference as sign, minutes, seconds and milliseconds, and zero gets "+".
    /// For example, 65.25 gives "+01:05.250".
    /// </summary>
    private static string FormatDelta(double delta)
    {
        var sign = delta < 0 ? "-" : "+";
        var t = TimeSpan.FromSeconds(Math.Abs(delta));
        return $"{sign}{(int)t.TotalMinutes:00}:{t.Seconds:00}.{t.Milliseconds:000}";
    }

    private TMP_Text FindText(string relativePath)
    {
        return FindComponent<TMP_Text>(relativePath);
    }

    private Transform FindTransformDeep(string name)
    {
        foreach (Transform t in GetComponentsInChildren<Transform>(true))
            if (t.name == name) return t;
        return null;
    }

    private T FindComponent<T>(string relativePath) where T : Component
    {
        // All path lookups are relative to the scroll view content, and if that is missing every
        // lookup returns null.
        Transform content = transform.Find("ResultScrollView/Viewport/Content");
        Transform target = content != null ? content.Find(relativePath) : null;
        return target != null ? target.GetComponent<T>() : null;
    }

    /// <summary>
    /// A local loading object takes precedence; otherwise the UiManager loader is used when
    /// UiManager exists.
    /// </summary>
    private void SetLoading(bool active)
    {
        if (loadingScreen != null)
            loadingScreen.SetActive(active);
        else if (UiManager.Instance != null)
            UiManager.Instance.SetLoadingScreen(active);
    }

    private void SetError(string message)
    {
        if (errorText == null) return;
        errorText.text = message;
        errorText.gameObject.SetActive(!string.IsNullOrWhiteSpace(message));
    }

    /// <summary>
    /// Null targets are skipped, and blank values become "-", so a field set here never shows empty
    /// text.
    /// </summary>
    private static void SetText(TMP_Text target, string value)
    {
        if (target != null)
            target.text = string.IsNullOrWhiteSpace(value) ? "-" : value;
    }

    /// <summary>
    /// For example, "time_trial" gives "TIME TRIAL".
    /// </summary>
    private static string FormatWords(string value)
    {
        return string.IsNullOrWhiteSpace(value)
            ? "-"
            : value.Replace("_", " ").Replace("-", " ").ToUpperInvariant();
    }

    private static string SafeUpper(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "-" : value.ToUpperInvariant();
    }

    /// <summary>
    /// Copies time of day and weather into the session, defaulting empty values to "Sunset" and
    /// "Clear / Sunny". A missing temperature becomes 0.
    /// </summary>
    private static void ApplySelectedTrackMood(GameData.FreePlayResultData data)
    {
        GameSessionManager.Instance.selectedTimeOfDay = !string.IsNullOrEmpty(data.track_mode) ? data.track_mode : "Sunset";
        GameSessionManager.Instance.selectedWeather = !string.IsNullOrEmpty(data.weather) ? data.weather : "Clear / Sunny";
        GameSessionManager.Instance.currentTournamentName = data.game_name;
        GameSessionManager.Instance.currentDegree = data.temperature ?? 0;
    }

    /// <summary>
    /// Appends " KM" to the value, and a blank value gives "-".
    /// </summary>
    private static string FormatTrackLength(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "-" : value + " KM";
    }

    /// <summary>
    /// Does the same session setup and scene load as OnClickRetry, but leaves the skip flag, the
    /// default-asset switch and the session result markers as they are.
    /// </summary>
    public void OnRetryClick()
    {
        SetLoading(true);

        var freePlayId =
            string.IsNullOrWhiteSpace(gameData.free_play_id)
                ? gameData.id
                : gameData.free_play_id;

        GameSessionManager.Instance.SetSelectedFreePlay(
            gameData.id,
            freePlayId
        );
        PlayerPrefs.SetString("free_play_game_id", gameData.id);
        
        SetLoading(false);
        if (gameData.mode == "hotlap")
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_HotLap;
            GameSessionManager.Instance.lapCount = gameData.no_of_laps;
            ApplySelectedTrackMood(gameData);
            GameSessionManager.Instance.track = gameData.track_name;
            LoadTrackScene();
        }
        else
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Training_TimeTrial;
            GameSessionManager.Instance.lapCount = gameData.no_of_laps;
            ApplySelectedTrackMood(gameData);
            GameSessionManager.Instance.track = gameData.track_name;
            GameSessionManager.Instance.time = Mathf.RoundToInt(gameData.time_duration ?? 3f);
            LoadTrackScene();
        }
    }

    /// <summary>
    /// The summary is just the track name.
    /// </summary>
    private static string BuildTrackSummary(GameData.FreePlayResultData data)
    {
        return data.track_name;
    }

    /// <summary>
    /// Parses with the invariant culture, so "95.5" reads as 95.5 whatever the device locale is.
    /// Null or non-numeric text gives null.
    /// </summary>
    private static double? ParseSeconds(string value)
    {
        return double.TryParse(value, System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture, out var result)
            ? result
            : (double?)null;
    }

    private static string FormatSeconds(string rawValue)
    {
        return RaceTimeFormatter.ToMmSsFff(rawValue, "-");
    }

    private static string FormatSeconds(double totalSeconds)
    {
        return RaceTimeFormatter.ToMmSsFff(totalSeconds, "-");
    }

    public void OnButtonClick()
    {
        OnClickFreePlay();
    }

    /// <summary>
    /// When GuardLowMemory returns false, the load stops here, with ProceedLoadTrackScene handed to
    /// it as the callback. Without a UiManager the load goes ahead directly.
    /// </summary>
    public void LoadTrackScene()
    {
        if (UiManager.Instance != null &&
            !UiManager.Instance.GuardLowMemory(ProceedLoadTrackScene))
        {
            return;
        }

        ProceedLoadTrackScene();
    }

    private void ProceedLoadTrackScene()
    {
        SetLoading(true);

        string identifier = "";
        string tournamentIDToUse = null;
        string freePlayIDToUse = null;

        // Pre-game data is cleared before either load path runs.
        GameData.Instance?.ClearPreGameplayData();

        // The default-asset path ignores the session track and loads the default assets and scene
        // instead.
        if (DefaultAssetManager.Instance != null && DefaultAssetManager.Instance.LoadDefalutAsset)
        {
            Debug.LogWarning("[FreePlayResultScreenController] Loading default Free Play assets.");
            DefaultAssetManager.Instance.LoadDefaultAssetsForFreePlay();
            DefaultAssetManager.Instance.LoadDefaultTrackScene();
            return;
        }

        identifier = GameSessionManager.Instance.track;
        // Spaces are removed, and an empty name, "F_Track_1" or any casing of "SpaCircuit" maps to
        // "spacircuit". For example, "Spa Circuit" becomes "SpaCircuit" and then "spacircuit".
        identifier = identifier?.Replace(" ", "");
        if (string.IsNullOrEmpty(identifier) || identifier == "F_Track_1" ||
            identifier.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
            identifier = "spacircuit";

        // Only the two training modes use the free play asset id; any other mode passes the
        // tournament id instead.
        if (GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap &&
            GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial)
        {
            tournamentIDToUse = GameSessionManager.Instance.tournamentID;
        }
        else
        {
            freePlayIDToUse = GameSessionManager.Instance.GetActiveFreePlayAssetID();
        }

        // In asset bundle mode the track loads from bundles through a coroutine; otherwise the
        // identifier is used directly as a scene name.
        if (GameSessionManager.Instance.isAssetBundleMode)
            StartCoroutine(PreLoadCleanup(identifier, tournamentIDToUse, freePlayIDToUse));
        else
            SceneManager.LoadScene(identifier);
    }

    private IEnumerator PreLoadCleanup(string identifier, string tournamentID, string freePlayID)
    {
        yield return LoadTrackFromBundleSequence(identifier, tournamentID, freePlayID);
    }

    /// <summary>
    /// Looks up three asset paths for the track from DatabaseManager (the texture, track and scene
    /// categories) using the free play id, then waits for GameSessionManager.StartTrackLoad.
    /// </summary>
    private IEnumerator LoadTrackFromBundleSequence(string identifier, string tournamentID, string freePlayID)
    {
        string originalOrNormalized = identifier;
        string normalized = identifier;
        if (normalized.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
        {
            normalized = "spacircuit";
            originalOrNormalized = "spacircuit";
        }

        string currentVersion = DatabaseManager.Instance.GetGameAssetPath(normalized, DatabaseManager.CAT_ID_TRACK_TEXTURES, null, freePlayID);
        string currentBundlePath = DatabaseManager.Instance.GetGameAssetPath(normalized, DatabaseManager.CAT_ID_TRACKS, null, freePlayID);
        string currentBundleURL = DatabaseManager.Instance.GetGameAssetPath(originalOrNormalized, DatabaseManager.CAT_ID_TRACK_SCENES, null, freePlayID);
        // Passes the identifier as received, while the path lookups use the normalized name.
        yield return GameSessionManager.Instance.StartTrackLoad(identifier, currentVersion, currentBundlePath, currentBundleURL);
    }
}
