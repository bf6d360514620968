/*
 * Fills one free-play card from a single GameItemData record: name, track, banner, a difficulty
 * badge, lap and time labels that depend on the mode, the record holder and weather. Setup keeps
 * the record in gameData, which the button handlers and RefreshDownloadState read later; each of
 * them returns early while it is null. Setup and RefreshDownloadState both start a coroutine that
 * asks DatabaseManager whether local assets match the server versions, and its result shows either
 * the download button or the play button. The download click writes a free-play context into
 * GameSessionManager and pushes the download screen. OnButtonClick records the selection and
 * pushes track details, and LoadTrackScene picks a scene name and loads it directly or through the
 * asset-bundle coroutines. Wherever a free-play ID is needed, free_play_id is used, falling back
 * to id when it is blank.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.SceneManagement;
using System.Collections.Generic;
using System;
using System.Globalization;

public class FreePlayCardUI : MonoBehaviour
{
    [Header("UI")]
    [SerializeField] private TextMeshProUGUI gameNameText;
    [SerializeField] private Image bannerImage;

    public TextMeshProUGUI location;
    public Image raceTypeBG;
    public TextMeshProUGUI raceType;
    public TextMeshProUGUI lapTitle;
    public TextMeshProUGUI lapValue;
    public TextMeshProUGUI lengthTitle;
    public TextMeshProUGUI lengthValue;
    public TextMeshProUGUI timeTitle;
    public TextMeshProUGUI timeValue;
    public TextMeshProUGUI recordHolder;
    public TextMeshProUGUI buttonTitle;
    public TextMeshProUGUI fastestLapTime;
    public GameObject recommended;
    public GameObject weather;
    public Image weatherIcon;
    public TextMeshProUGUI weatherText;
    
    public GameObject weather1;
    public Image weather1Icon;
    public TextMeshProUGUI weather1Text;


    public Sprite sunny;
    public Sprite rainy;
    public Sprite night;
    public Sprite cloudy;
    public Sprite evening;
    public Sprite clear;

    public Sprite easyBG;
    public Sprite mediumBG;
    public Sprite hardBG;

    public GameObject recordHolderView;

    public Button downloadAssetButton;  // Button for downloading assets (shown when outdated/missing)
    public Button overAllButton;         // Button for starting overall (shown when assets are updated)
    
    /// <summary>
    /// Assigned only by Setup; until then the click handlers and RefreshDownloadState do nothing.
    /// </summary>
    public GameData.GameItemData gameData;

    public void Setup(GameData.GameItemData data)
    {
        gameData = data;
        gameNameText.text = data.game_name;
        location.text = data.track_name;
        // The helper returns without effect for a null target or a blank URL, and also when no
        // ImageDownloader instance exists, so the banner keeps its prefab sprite.
        DownloadImage(data.banner_url, bannerImage);
        
        // Recommended cards show the weather1 slot and hide the weather slot; other cards do the
        // reverse. Both slots get the same icon and text further down, so only the visible one
        // matters.
        if (data.is_recommended == true)
        {
            recommended.SetActive(true);
            weather1.SetActive(true);
            weather.SetActive(false);
        }
        else
        {
            recommended.SetActive(false);
            weather1.SetActive(false);
            weather.SetActive(true);
        }
        
        raceType.text = data.game_difficulty_level.ToUpper();
        // The level is lowercased before comparing, so "Medium" picks the medium art. Any other
        // value, such as "hard", "expert" or an empty string, falls through to the hard sprite and
        // colour.
        if (data.game_difficulty_level.ToLower() == "easy")
        {
            raceTypeBG.sprite = easyBG;
            // TryParseHtmlString fills c only on success; if the hex string fails to parse, the
            // label falls back to white.
            raceType.color = (UnityEngine.ColorUtility.TryParseHtmlString("#61CD25", out Color c)) ? c : Color.white;
        }
        else if (data.game_difficulty_level.ToLower() == "medium")
        {
            raceTypeBG.sprite = mediumBG;
            raceType.color = (UnityEngine.ColorUtility.TryParseHtmlString("#F38E02", out Color c)) ? c : Color.white;
        }
        else
        {
            raceTypeBG.sprite = hardBG;
            raceType.color = (UnityEngine.ColorUtility.TryParseHtmlString("#FF2400", out Color c)) ? c : Color.white;
        }

        // This is an exact, case-sensitive match: only "hotlap" gets the hotlap labels, and every
        // other mode string is shown as a race.
        if (data.mode == "hotlap")
        {
            lapTitle.text = "LAP COUNT";
            // For example, no_of_laps 3 gives "3 HOTLAP", with no singular or plural handling in
            // this branch.
            lapValue.text = data.no_of_laps.ToString() + " HOTLAP";
            lapValue.color = (UnityEngine.ColorUtility.TryParseHtmlString("#0881FA", out Color c)) ? c : Color.white;
            lengthValue.color = UnityEngine.ColorUtility.TryParseHtmlString("#0881FA", out c) ? c : Color.white;
            timeValue.color = UnityEngine.ColorUtility.TryParseHtmlString("#0881FA", out c) ? c : Color.white;
            buttonTitle.text = "START HOTLAP";
        }
        else
        {
            lapTitle.text = "LAPS";
             // The singular form is used only when the count is exactly 1: 1 gives "1 Lap", while
             // 0 and 5 give "0 Laps" and "5 Laps".
             lapValue.text = data.no_of_laps == 1
                ? data.no_of_laps.ToString() + " Lap"
                : data.no_of_laps.ToString() + " Laps";

            lapValue.color = UnityEngine.ColorUtility.TryParseHtmlString("#FFFFFF", out Color c) ? c : Color.white;
            lengthValue.color = UnityEngine.ColorUtility.TryParseHtmlString("#FFFFFF", out c) ? c : Color.white;
            timeValue.color = UnityEngine.ColorUtility.TryParseHtmlString("#FFFFFF", out c) ? c : Color.white;
            buttonTitle.text = "RACE NOW";
        }

        // Both timeValue and fastestLapTime show best_lap, formatted through RaceTimeFormatter.
        timeValue.text = FormatTimeWithMilliseconds(data.best_lap);

        lengthValue.text = data.track_length;
        fastestLapTime.text = FormatTimeWithMilliseconds(data.best_lap);

        // The record-holder row is hidden when driver_name is null or empty, so no stale name from
        // an earlier record can show.
        if (!string.IsNullOrEmpty(data.driver_name))
        {
            recordHolderView.SetActive(true);
            recordHolder.text = data.driver_name;
        }
        else
        {
            recordHolderView.SetActive(false);
        }

        // The display text and icon are resolved once and shared by both weather slots. The five
        // sprites are passed in the order clear, sunny, cloudy, night, rainy, which GetIcon
        // expects.
        string weatherDisplay = WeatherDisplayUtility.GetDisplayText(data.weather);
        Sprite weatherSprite = WeatherDisplayUtility.GetIcon(data.weather, clear, sunny, cloudy, night, rainy);
        weatherIcon.sprite = weatherSprite;
        weatherText.text = weatherDisplay;
        weather1Icon.sprite = weatherSprite;
        weather1Text.text = weatherDisplay;

        // Check free play version and download assets if needed (ASYNC - won't block other API calls)
        string freePlayID = string.IsNullOrWhiteSpace(data.free_play_id) ? data.id : data.free_play_id;
        // Until the coroutine's check finishes, the download and play buttons stay in whatever
        // state they were left in.
        StartCoroutine(CheckFreePlayVersionAsync(freePlayID, data.free_play_version, data.track_id, data.track_version));
    }

    /// <summary>
    /// This handler is attached only by CheckFreePlayVersionAsync, and only when it finds the
    /// assets out of date.
    /// </summary>
    private void OnDownloadAssetClicked()
    {
        if (gameData == null) return;

        string freePlayID = string.IsNullOrWhiteSpace(gameData.free_play_id) ? gameData.id : gameData.free_play_id;
        string freePlayVersion = gameData.free_play_version;
        Debug.Log($"⬇️ [FreePlayCardUI] Download button clicked for FreePlay {freePlayID} Version {freePlayVersion}");

        // Store navigation context
        GameSessionManager.Instance.downloadAssetNavigationSource = "FreePlay";
        GameSessionManager.Instance.downloadAssetFreePlayID = freePlayID;
        GameSessionManager.Instance.downloadAssetFreePlayVersion = freePlayVersion;
        // The tournament fields are set to empty strings, overwriting any values left in the
        // shared GameSessionManager by an earlier tournament download.
        GameSessionManager.Instance.downloadAssetTournamentID = "";
        GameSessionManager.Instance.downloadAssetTournamentVersion = "";
        GameSessionManager.Instance.downloadAssetTrackID = gameData.track_id;
        GameSessionManager.Instance.downloadAssetTrackVersion = gameData.track_version;

        Debug.Log($"📱 [FreePlayCardUI] Navigating to download assets screen for FreePlay {freePlayID}");

        // Navigate to download assets screen via NavigationDirector
        if (NavigationDirector.Instance != null)
        {
            // If NavigationDirector has no instance, the context is still stored but no screen is
            // pushed.
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    /// <summary>
    /// Re-runs the version check and updates button visibility. Called by FreePlayController
    /// after a download completes so the download button disappears and Race Now appears
    /// without requiring a full list refresh.
    /// </summary>
    public void RefreshDownloadState()
    {
        // Each call starts a separate coroutine, so when checks overlap, the last one to finish
        // sets which button is visible.
        if (gameData == null) return;
        string freePlayID = string.IsNullOrWhiteSpace(gameData.free_play_id) ? gameData.id : gameData.free_play_id;
        StartCoroutine(CheckFreePlayVersionAsync(freePlayID, gameData.free_play_version, gameData.track_id, gameData.track_version));
    }

    /// <summary>
    /// Checks if free play version matches server version using ASYNC coroutine
    /// This prevents blocking other API calls and data operations
    /// </summary>
    private IEnumerator CheckFreePlayVersionAsync(string freePlayID, string serverVersion, string trackID, string trackVersion)
    {
        // Starts as false, so if the callback is never invoked, the card shows the download
        // button.
        bool isUpdated = false;

        // Yielding the returned enumerator suspends this coroutine until the database check
        // completes; the callback writes its answer into the captured local.
        yield return DatabaseManager.Instance.IsFreePlayVersionUpToDateAsync(
            freePlayID,
            serverVersion,
            trackID,
            trackVersion,
            (bool result) => {
                isUpdated = result;
            }
        );

        // Update UI based on result
        if (downloadAssetButton != null)
        {
            // Listeners are cleared on every check, so running Setup and then RefreshDownloadState
            // never registers OnDownloadAssetClicked twice.
            downloadAssetButton.onClick.RemoveAllListeners();

            // Exactly one of the two buttons ends up active. When downloadAssetButton is null,
            // neither button is touched.
            if (isUpdated)
            {
                downloadAssetButton.gameObject.SetActive(false);
                overAllButton.gameObject.SetActive(true);
            }
            else
            {
                downloadAssetButton.gameObject.SetActive(true);
                overAllButton.gameObject.SetActive(false);
                downloadAssetButton.onClick.AddListener(OnDownloadAssetClicked);
            }
        }
    }

    /// <summary>
    /// Both gameData and GameSessionManager are checked first, because the selection, the stored
    /// preference and the navigation all depend on them.
    /// </summary>
    public void OnButtonClick()
    {
        if (gameData == null)
        {
            Debug.LogError("[FreePlayCardUI] OnButtonClick called before Setup – gameData is null.");
            return;
        }

        if (GameSessionManager.Instance == null)
        {
            Debug.LogError("[FreePlayCardUI] GameSessionManager.Instance is null.");
            return;
        }

        // Set navigation context before navigating
        string freePlayID = string.IsNullOrWhiteSpace(gameData.free_play_id) ? gameData.id : gameData.free_play_id;
        // Passes both the record id and the resolved free-play ID, since the two can differ.
        GameSessionManager.Instance.SetSelectedFreePlay(gameData.id, freePlayID);

        // Store locally for direct access (must store gameData.id — the fpl_ record ID —
        // NOT free_play_id, which is a versioned hash like "fp_jcr0geki_271225"
        // and causes a 404 when used in GET /tournaments/free-play/{id}).
        PlayerPrefs.SetString("free_play_game_id", gameData.id);

        // Notify controller so the grid (which may be a sibling panel) fades out
        // alongside the outgoing screen during the forward-push slide transition.
        if (FreePlayController.Instance != null)
            FreePlayController.Instance.NotifyOpeningTrackDetails();

        // Navigate to track details screen
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freeplayTrackDetails);
    }
    

    /// <summary>
    /// When a UiManager exists and its GuardLowMemory returns false, loading stops here. Without a
    /// UiManager the memory check is skipped entirely.
    /// </summary>
    public void LoadTrackScene()
    {

        if (UiManager.Instance != null &&
        !UiManager.Instance.GuardLowMemory()) return;

        string currentPlayer = "";
        string tournamentID = null;
        string freePlayID = null;

        if (GameSessionManager.Instance == null)
        {

            // Without a GameSessionManager there is no track or mode to read, so the method
            // returns silently.
            return;
        }

        currentPlayer = GameSessionManager.Instance.track;
        // Spaces are stripped before matching, so "Spa Circuit" becomes "SpaCircuit" and is then
        // mapped to "spacircuit" below.
        currentPlayer = currentPlayer.Replace(" ", "");

        // An empty track, "F_Track_1" and any casing of "SpaCircuit" all resolve to the
        // "spacircuit" scene.
        if (string.IsNullOrEmpty(currentPlayer) ||
            currentPlayer == "F_Track_1" ||
            currentPlayer.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
        {
            currentPlayer = "spacircuit";
        }

        // The two training modes resolve a free-play asset ID and leave tournamentID null. Every
        // other mode uses tournamentID and leaves freePlayID null.
        if (GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
            GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
        {
            freePlayID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
        }
        else
        {
            tournamentID = GameSessionManager.Instance.tournamentID;
        }


        // Pre-gameplay data is cleared before either load path runs.
        GameData.Instance?.ClearPreGameplayData();

        // In asset-bundle mode the scene is loaded through the coroutine chain. Otherwise
        // SceneManager.LoadScene loads it by name, which needs that scene in the build settings.
        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            StartCoroutine(PreLoadCleanup(currentPlayer, tournamentID, freePlayID));
        }
        else
        {
            SceneManager.LoadScene(currentPlayer);
        }
    }

    private IEnumerator PreLoadCleanup(string identifier, string tournamentID, string freePlayID)
    {

        // Waits one frame before the bundle sequence starts.
        yield return null;

        yield return LoadTrackFromBundleSequence(identifier, tournamentID, freePlayID);
    }

    private IEnumerator LoadTrackFromBundleSequence(string identifier, string tournamentID, string freePlayID)
    {
        string baseTrackName = identifier;
        string sceneLogicalName = identifier;

        if (sceneLogicalName.Equals("SpaCircuit", StringComparison.OrdinalIgnoreCase))
        {
            sceneLogicalName = "spacircuit";
            baseTrackName = "spacircuit";
        }

        // The scene, game bundle and manifest paths are all resolved with the same tournament or
        // free-play id, so they come from one asset set.
        string scenePath = DatabaseManager.Instance.GetGameAssetPath(
            baseTrackName, (int)DatabaseManager.AssetType.SCENE, tournamentID, freePlayID);

        // baseTrackName and sceneLogicalName start equal and change together, so the scene, game
        // and manifest lookups use the same name and differ only in asset type.
        string gameBundlePath = DatabaseManager.Instance.GetGameAssetPath(
            baseTrackName, (int)DatabaseManager.AssetType.GAME, tournamentID, freePlayID);

        string manifestPath = DatabaseManager.Instance.GetGameAssetPath(
            sceneLogicalName, (int)DatabaseManager.AssetType.MANIFEST, tournamentID, freePlayID);

        // Suspends until the session manager's track-load enumerator finishes. It receives the
        // identifier as passed in, not the normalised name.
        yield return GameSessionManager.Instance.StartTrackLoad(
            identifier, scenePath, gameBundlePath, manifestPath);
    }

    /// <summary>
    /// Parses with the invariant culture, so "75.5" reads the same in any locale, and unparsable
    /// input gives "00:00". Under an hour the result is mm:ss, so "75.5" gives "01:15", with the
    /// fraction dropped. From an hour up it uses total hours, so "3725" gives "01:02:05".
    /// </summary>
    public static string FormatTime(string secondsString)
    {
        if (!float.TryParse(secondsString,
            System.Globalization.NumberStyles.Float,
            System.Globalization.CultureInfo.InvariantCulture,
            out float totalSeconds))
            return "00:00";

        TimeSpan time = TimeSpan.FromSeconds(totalSeconds);

        if (time.TotalHours >= 1)
            return string.Format("{0:00}:{1:00}:{2:00}",
                (int)time.TotalHours, time.Minutes, time.Seconds);

        return string.Format("{0:00}:{1:00}",
            time.Minutes, time.Seconds);
    }

    public static string FormatTimeWithMilliseconds(string secondsString)
    {
        // Used for the best-lap fields; RaceTimeFormatter.ToMmSsFff does all of the formatting.
        return RaceTimeFormatter.ToMmSsFff(secondsString);
    }

    private static void DownloadImage(string url, Image target)
    {
        if (target == null || string.IsNullOrWhiteSpace(url))
            return;

        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(url, target);
        }
    }

}
