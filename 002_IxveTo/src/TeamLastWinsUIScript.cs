/*
 * Fills a scrollable list with a team's recent wins and lets the user filter it by text. Enabling
 * the component clears earlier rows, rewires the search field and asks TeamLastWinsAPIController
 * to fetch data for the team id held in GameData's profile. The public
 * TeamLastWinsAPICallBackSuccess then copies GameData.Instance.teamLastWinsResponse.last_wins into
 * allLastWins. Each later search edit or cancel goes through ApplyLocalSearch, which destroys the
 * current rows and restarts one coroutine that filters allLastWins by searchKey and spawns prefab
 * rows over several frames. populateRoutine is the shared handle that keeps that fill to a single
 * run at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamLastWinsUIScript : MonoBehaviour
{
    [Header("Search")]
    public TMP_InputField searchInputField;
     public Button searchCancelButton;
    public TextMeshProUGUI searchPlaceholderText;
    public RectTransform searchBarRect;

    /// <summary>
    /// Widths for the search bar without and with the cancel button; normalSearchBarX is the
    /// anchored x the bar has at full width, and UpdateSearchBarWidth shifts it from there.
    /// </summary>
    public float normalSearchWidth = 850f;
    public float reducedSearchWidth = 750f;
    public float normalSearchBarX;

    [Header("Instantiation")]
    public GameObject lastWinsPrefab;
    public Transform lastWinsContentParent;

    [Header("Scroll")]
    public ScrollRect lastWinsScrollRect;

    [Header("Loading")]
    public GameObject loadingScreenParent;

    [Header("No Data")]
    public GameObject noDataObject;

    /// <summary>
    /// After every five spawned rows the fill coroutine waits one frame; rows that fail the filter
    /// do not count toward the five.
    /// </summary>
    private const int RowsPerBatch = 5;

    /// <summary>
    /// Trimmed, lower-cased filter text; an empty key lets every row through.
    /// </summary>
    private string searchKey = "";

    /// <summary>
    /// Local copy of the last response; searching only reads it, so clearing the search can rebuild
    /// the full list without another request.
    /// </summary>
    private List<GameData.TeamLastWinData> allLastWins = new List<GameData.TeamLastWinData>();

    /// <summary>
    /// Handle to the running fill coroutine, or null when none runs; ApplyLocalSearch and OnDisable
    /// stop it through this.
    /// </summary>
    private Coroutine populateRoutine;

    #region Unity Methods

    /// <summary>
    /// Runs on each enable, so listeners are removed before being added to avoid stacking duplicate
    /// handlers; SetTextWithoutNotify clears old text without firing OnSearchValueChanged and
    /// starting a fill before data arrives.
    /// </summary>
    private void OnEnable()
    {
        ResetState();

        if (noDataObject != null)
            noDataObject.SetActive(false);

        if (searchInputField != null)
        {
            searchInputField.onValueChanged.RemoveAllListeners();
            searchInputField.onSelect.RemoveAllListeners();
            searchInputField.onDeselect.RemoveAllListeners();

            searchInputField.SetTextWithoutNotify("");

            searchInputField.onValueChanged.AddListener(OnSearchValueChanged);
            searchInputField.onSelect.AddListener(OnSearchSelected);
            searchInputField.onDeselect.AddListener(OnSearchDeselected);
        }

        if (searchCancelButton != null)
        {
            searchCancelButton.onClick.RemoveAllListeners();
            searchCancelButton.onClick.AddListener(OnClickSearchCancel);
            searchCancelButton.gameObject.SetActive(false);
        }

        UpdateSearchBarWidth(false);

        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(true);

        LoadLastWins();
    }

    private void OnDisable()
    {
        // Clearing the handle as well as stopping keeps ApplyLocalSearch from later stopping a
        // coroutine that no longer runs.
        if (populateRoutine != null)
        {
            StopCoroutine(populateRoutine);
            populateRoutine = null;
        }
    }

    #endregion
    #region Load

    /// <summary>
    /// Shows the loader first; if the controller or the team id is missing it hides the loader and
    /// shows the no-data object instead of sending a request.
    /// </summary>
    private void LoadLastWins()
    {
        ShowTableLoader();

        if (TeamLastWinsAPIController.Instance == null)
        {
            Debug.LogError("TeamLastWinsAPIController Instance NULL");
            HideTableLoader();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            return;
        }

        GameData.TeamProfileData profile =
            GameData.Instance.teamProfileResponse?.data;

        if (GameSessionManager.Instance == null ||
            profile == null ||
            profile.team == null ||
            string.IsNullOrEmpty(profile.team.id))
        {
            Debug.LogError("Team ID NULL");
            HideTableLoader();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            return;
        }

        TeamLastWinsAPIController.Instance
            .APITeamLastWins(profile.team.id);
    }

    /// <summary>
    /// Takes no data itself; it rebuilds from whatever response GameData currently holds.
    /// </summary>
    public void TeamLastWinsAPICallBackSuccess()
    {
        LoadLastWinsFromGameData();
    }

    private void LoadLastWinsFromGameData()
    {
        GameData.TeamLastWinsResponse response =
            GameData.Instance.teamLastWinsResponse;

        // A null response, null list or empty list all end the same way: rows cleared, no-data
        // shown, loader hidden.
        if (response == null ||
            response.last_wins == null ||
            response.last_wins.Count == 0)
        {
            allLastWins.Clear();

            ClearLastWins();

            if (noDataObject != null)
                noDataObject.SetActive(true);

            HideTableLoader();
            return;
        }

        if (noDataObject != null)
            noDataObject.SetActive(false);

        allLastWins.Clear();

        for (int i = 0; i < response.last_wins.Count; i++)
            allLastWins.Add(response.last_wins[i]);

        // Reapplies the current searchKey to the new data; the loader is hidden as soon as the
        // coroutine starts, while rows may still be appearing over later frames.
        ApplyLocalSearch();

        HideTableLoader();
    }

    #endregion

    #region Search

    private void OnSearchValueChanged(string value)
    {
        if (searchPlaceholderText != null)
        {
            // The placeholder shows only when the text is blank and the field is not focused, so
            // it does not cover the caret while typing.
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(value) &&
                !searchInputField.isFocused);
        }

        bool showCancel = !string.IsNullOrWhiteSpace(value);

        if (searchCancelButton != null)
            searchCancelButton.gameObject.SetActive(showCancel);

        UpdateSearchBarWidth(showCancel);

        // Whitespace-only input such as two spaces trims to an empty key and shows all rows,
        // matching the hidden cancel button above.
        searchKey =
            string.IsNullOrEmpty(value)
                ? ""
                : value.Trim().ToLower();

        ApplyLocalSearch();
    }

    private void OnSearchSelected(string value)
    {
        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(false);
    }

    private void OnSearchDeselected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(searchInputField.text));
        }
    }

    public void OnClickSearchCancel()
    {
        // Deactivating the field and forcing a label update make the emptied text and placeholder
        // visible at once.
        if (searchInputField != null)
        {
            searchInputField.text = "";
            searchInputField.DeactivateInputField(false);
            searchInputField.ForceLabelUpdate();
        }

        if (searchPlaceholderText != null)
            searchPlaceholderText.gameObject.SetActive(true);

        if (searchCancelButton != null)
            searchCancelButton.gameObject.SetActive(false);

        UpdateSearchBarWidth(false);

        searchKey = "";

        ApplyLocalSearch();

        Debug.Log("SEARCH CANCEL CLICKED");
    }

    private void UpdateSearchBarWidth(bool showCancel)
    {
        if (searchBarRect == null)
            return;

        // With the defaults, showCancel gives width 750 and widthDifference (850 - 750) * 0.5 =
        // 50, so x becomes normalSearchBarX - 50; with a centred pivot the left edge stays put and
        // the right edge moves in by 100 for the cancel button.
        float targetWidth =
            showCancel ? reducedSearchWidth : normalSearchWidth;

        float widthDifference =
            (normalSearchWidth - targetWidth) * 0.5f;

        Vector2 size = searchBarRect.sizeDelta;
        size.x = targetWidth;

        searchBarRect.sizeDelta = size;

        Vector2 position = searchBarRect.anchoredPosition;
        position.x = normalSearchBarX - widthDifference;

        searchBarRect.anchoredPosition = position;
    }

    /// <summary>
    /// Stopping the previous run before starting a new one keeps two fills from adding rows to the
    /// same content parent.
    /// </summary>
    private void ApplyLocalSearch()
    {
        ClearLastWins();

        if (populateRoutine != null)
        {
            StopCoroutine(populateRoutine);
            populateRoutine = null;
        }

        populateRoutine =
            StartCoroutine(PopulateLastWinsRoutine());
    }

    #endregion

    #region Populate UI

    private IEnumerator PopulateLastWinsRoutine()
    {
        int shownCount = 0;

        // Prevent Unity freeze while spawning
        int sinceYield = 0;

        for (int i = 0; i < allLastWins.Count; i++)
        {
            // this == null uses Unity's destroyed-object check; either case ends the fill without
            // touching the no-data object.
            if (this == null ||
                !gameObject.activeInHierarchy)
                yield break;

            GameData.TeamLastWinData item =
                allLastWins[i];

            string tournamentName =
                string.IsNullOrEmpty(item.tournament_name)
                    ? ""
                    : item.tournament_name.ToLower();

            string stageName =
                string.IsNullOrEmpty(item.stage_name)
                    ? ""
                    : item.stage_name.ToLower();

            string bestLap =
                string.IsNullOrEmpty(item.best_lap)
                    ? ""
                    : item.best_lap.ToLower();

            string formatType =
                string.IsNullOrEmpty(item.format_type)
                    ? ""
                    : item.format_type.ToLower();

            // Case-insensitive substring match on four text fields only; a key "qual" matches a
            // stage named "Qualifier", while date, position and win flag are never searched.
            bool matched =
                string.IsNullOrEmpty(searchKey)
                ||
                tournamentName.Contains(searchKey)
                ||
                stageName.Contains(searchKey)
                ||
                bestLap.Contains(searchKey)
                ||
                formatType.Contains(searchKey);

            if (!matched)
                continue;

            CreateLastWinCell(item);

            shownCount++;

            if (++sinceYield >= RowsPerBatch)
            {
                sinceYield = 0;
                yield return null;
            }
        }

        // No-data appears only when the whole list was walked and nothing matched, including when
        // allLastWins is empty.
        if (noDataObject != null)
            noDataObject.SetActive(shownCount == 0);

        populateRoutine = null;
    }

    /// <summary>
    /// Each lookup tolerates a missing child: that part of the row is just left as the prefab has
    /// it. Children are searched under "BG" when present, otherwise under the row root.
    /// </summary>
    private void CreateLastWinCell(
        GameData.TeamLastWinData item)
    {
        GameObject cell =
            Instantiate(lastWinsPrefab,
                        lastWinsContentParent,
                        false);

        // Activated explicitly so an inactive prefab still yields visible rows.
        cell.SetActive(true);

        Transform bg =
            FindDeepChild(cell.transform, "BG");

        if (bg == null)
            bg = cell.transform;

        Image bannerImage =
            FindDeepChild(bg, "Banner")?.GetComponent<Image>();

        TextMeshProUGUI tournamentText =
            FindDeepChild(bg, "TournamentName")?
            .GetComponent<TextMeshProUGUI>();

        Transform resultBg =
            FindDeepChild(bg, "WinImg");

        TextMeshProUGUI dateText =
            FindDeepChild(bg, "DateTimeText")?
            .GetComponent<TextMeshProUGUI>();

        TextMeshProUGUI stageText =
            GetChildValueText(bg, "Stage");

        TextMeshProUGUI bestLapText =
            GetChildValueText(bg, "BestLap");

        TextMeshProUGUI positionText =
            GetChildValueText(bg, "Position");

        if (tournamentText != null)
        {
            tournamentText.text =
                string.IsNullOrEmpty(item.tournament_name)
                    ? "-"
                    : item.tournament_name;
        }

        if (dateText != null)
        {
            dateText.text =
                GetSingleDateText(item.start_datetime);
        }

        if (stageText != null)
        {
            stageText.text =
                string.IsNullOrEmpty(item.stage_name)
                    ? "-"
                    : item.stage_name;
        }

        if (bestLapText != null)
        {
            bestLapText.text =
                string.IsNullOrEmpty(item.best_lap)
                    ? "-"
                    : item.best_lap;
        }

        if (positionText != null)
        {
            // A position of 3 shows as "#3"; a missing position shows "-".
            positionText.text =
                item.result_position.HasValue
                    ? "#" + item.result_position.Value.ToString()
                    : "-";
        }

        if (resultBg != null)
        {
            // A null is_win counts as not a win and hides the marker.
            resultBg.gameObject.SetActive(
                item.is_win.HasValue && item.is_win.Value);
        }

        // The banner is requested only when there is an image, a URL and a downloader; otherwise
        // the prefab's image stays.
        if (bannerImage != null &&
            !string.IsNullOrEmpty(item.banner_image) &&
            ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(
                item.banner_image,
                bannerImage,
                null);
        }

        // Top section click (Tournament click)
        Transform topSection =
            FindDeepChild(bg, "TopSection");

        AddTournamentClick(
            topSection,
            item.tournament_id);
    }

     /// <summary>
     /// Reuses a Button already on the target or adds one; RemoveAllListeners drops any listeners
     /// the prefab carried. The lambda captures this row's tournamentId.
     /// </summary>
     private void AddTournamentClick(
        Transform target,
        string tournamentId)
    {
        if (target == null)
            return;

        Button button =
            target.GetComponent<Button>();

        if (button == null)
            button = target.gameObject.AddComponent<Button>();

        button.onClick.RemoveAllListeners();

        button.onClick.AddListener(() =>
        {
            OpenTournamentViewInfo(tournamentId);
        });
    }

    private void OpenTournamentViewInfo(
        string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }

        // The id is stored before this object is deactivated, and deactivation runs OnDisable,
        // which stops any fill still in progress.
        GameSessionManager.Instance.tournamentID =
            tournamentId;

        gameObject.SetActive(false);

        NavigationDirector.Instance.PushScreen(
            NavigationDirector.UIScreen.viewResultScreen);
    }

    #endregion

    #region Loader

    /// <summary>
    /// Hides no-data so the loader and the empty message are never shown together by this call.
    /// </summary>
    public void ShowTableLoader()
    {
        if (loadingScreenParent != null)
            loadingScreenParent.SetActive(true);

        if (noDataObject != null)
            noDataObject.SetActive(false);
    }

    public void HideTableLoader()
    {
        if (loadingScreenParent != null)
            loadingScreenParent.SetActive(false);
    }

    #endregion

    #region Helpers

    /// <summary>
    /// Clears key, cached data and rows so a re-enabled screen does not show the previous visit's
    /// list.
    /// </summary>
    private void ResetState()
    {
        searchKey = "";

        allLastWins.Clear();

        ClearLastWins();

        if (noDataObject != null)
            noDataObject.SetActive(false);
    }

    private void ClearLastWins()
    {
        if (lastWinsContentParent == null)
            return;

        // Destroy takes effect at the end of the frame, so the destroyed rows still count in
        // childCount until then.
        for (int i = lastWinsContentParent.childCount - 1;
             i >= 0;
             i--)
        {
            Destroy(
                lastWinsContentParent.GetChild(i).gameObject);
        }
    }

    private TextMeshProUGUI GetChildValueText(
        Transform root,
        string parentName)
    {
        Transform parent =
            FindDeepChild(root, parentName);

        if (parent == null)
            return null;

        // The true argument includes inactive texts, and the result can include a text on parent
        // itself.
        TextMeshProUGUI[] texts =
            parent.GetComponentsInChildren<TextMeshProUGUI>(true);

        for (int i = 0; i < texts.Length; i++)
        {
            if (texts[i].gameObject.name == "Value")
                return texts[i];
        }

        // With no text named "Value", falls back to the second text found; with one or none it
        // returns null and the row keeps that field unchanged.
        if (texts.Length > 1)
            return texts[1];

        return null;
    }

    /// <summary>
    /// Depth-first search in child order that returns the first match; parent itself is never
    /// compared, and no match returns null.
    /// </summary>
    private Transform FindDeepChild(
        Transform parent,
        string childName)
    {
        if (parent == null)
            return null;

        foreach (Transform child in parent)
        {
            if (child.name == childName)
                return child;

            Transform found =
                FindDeepChild(child, childName);

            if (found != null)
                return found;
        }

        return null;
    }

    private string GetSingleDateText(
    string dateValue)
    {
        if (string.IsNullOrEmpty(dateValue))
            return "-";

        DateTime parsedDate;

        // RoundtripKind keeps the zone the string carries: a value ending in Z parses as UTC, and
        // one with no zone parses as Unspecified, which ToLocalTime also treats as UTC.
        // Unparseable text yields "-".
        if (!DateTime.TryParse(
            dateValue,
            CultureInfo.InvariantCulture,
            DateTimeStyles.RoundtripKind,
            out parsedDate))
        {
            return "-";
        }

        // Convert UTC → Local Time
        parsedDate = parsedDate.ToLocalTime();

        // The month abbreviation follows the current culture, unlike the invariant culture used
        // for parsing.
        return parsedDate.ToString("dd MMM yyyy");
    }

    #endregion
}
