/*
 * Shows a team's top winnings as a scrollable list of rows that can be filtered by typed text. On
 * enable it clears the old rows and rewires the search field and cancel button. It then asks
 * TeamTopWinningsAPIController for data, using the team id from GameData's profile response. When
 * TeamTopWinningsAPICallBackSuccess is invoked, the response stored in GameData is copied into
 * allTopWins. ApplyLocalSearch then rebuilds every row from that copy on each search change, so
 * filtering never calls the API again. Tapping a row's top section stores the tournament id in
 * GameSessionManager, hides this panel and pushes the view result screen.
 */
using System;
using System.Globalization;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TeamTopWinningsUIScript : MonoBehaviour
{
    [Header("Search")]
    public TMP_InputField searchInputField;
    public Button searchCancelButton;
    public TextMeshProUGUI searchPlaceholderText;

    /// <summary>
    /// searchBarRect is resized between the two widths below as the cancel button shows or hides.
    /// normalSearchBarX is its anchored x at normal width.
    /// </summary>
    public RectTransform searchBarRect;
    public float normalSearchBarX;
    public float normalSearchWidth = 850f;
    public float reducedSearchWidth = 750f;

    [Header("Instantiation")]
    public GameObject topWinsPrefab;
    public Transform topWinsContentParent;

    [Header("Scroll")]
    public ScrollRect topWinsScrollRect;

    [Header("Loading")]
    public GameObject loadingScreenParent;

    [Header("No Data")]
    public GameObject noDataObject;

    /// <summary>
    /// Lower-cased, trimmed filter text. An empty value means every entry matches.
    /// </summary>
    private string searchKey = "";
    /// <summary>
    /// Local copy of the last API response, which ApplyLocalSearch filters without fetching again.
    /// </summary>
    private List<GameData.TeamTopWinningData> allTopWins = new List<GameData.TeamTopWinningData>();

    /// <summary>
    /// Runs each time the panel is shown, so every visit starts from an empty list and sends a
    /// fresh request.
    /// </summary>
    void OnEnable()
    {
        ResetState();

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }

        if (searchInputField != null)
        {
            // Listeners are removed before being added because OnEnable runs on each activation.
            // Without this, each return to the panel would stack another handler and filter
            // several times per keystroke.
            searchInputField.onValueChanged.RemoveAllListeners();
            searchInputField.onSelect.RemoveAllListeners();
            searchInputField.onDeselect.RemoveAllListeners();

            // The field is cleared without notification before the handlers are attached, so the
            // reset does not trigger a search.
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
        {
            searchPlaceholderText.gameObject.SetActive(true);
        }

        // Moved last among its siblings so it draws above the search field and receives raycasts
        // first.
        searchCancelButton.transform.SetAsLastSibling();

        // A Button receives clicks only through a Graphic that is a raycast target. A fully
        // transparent Image is ensured here so the cancel button stays clickable without drawing
        // anything.
        Image cancelButtonImage = searchCancelButton.GetComponent<Image>();
        if (cancelButtonImage == null)
        {
            cancelButtonImage = searchCancelButton.gameObject.AddComponent<Image>();
        }

        cancelButtonImage.color = new Color(1f, 1f, 1f, 0f);
        cancelButtonImage.raycastTarget = true;

        LoadTopWinnings();
    }

    /// <summary>
    /// Shows the loader, then either fails early into the no-data state or starts the request. On
    /// the request path the loader stays visible until LoadTopWinsFromGameData hides it.
    /// </summary>
    void LoadTopWinnings()
    {
        ShowTableLoader();

        if (TeamTopWinningsAPIController.Instance == null)
        {
            Debug.LogError("TeamTopWinningsAPIController Instance NULL");
            HideTableLoader();

            if (noDataObject != null)
            {
                noDataObject.SetActive(true);
            }
            return;
        }
        // The check covers GameSessionManager and each step of the team id path read through
        // GameData.Instance, so a missing profile response shows the no-data state.
        if (GameSessionManager.Instance == null || GameData.Instance == null ||
            GameData.Instance.teamProfileResponse == null ||
            GameData.Instance.teamProfileResponse.data == null ||
            GameData.Instance.teamProfileResponse.data.team == null ||
            string.IsNullOrEmpty(GameData.Instance.teamProfileResponse.data.team.id))
        {
            Debug.LogError("Team ID NULL");
            HideTableLoader();
            if (noDataObject != null)
            {
                noDataObject.SetActive(true);
            }
            return;
        }

        TeamTopWinningsAPIController.Instance.APITeamTopWinnings(GameData.Instance.teamProfileResponse.data.team.id);
    }

    /// <summary>
    /// Entry point for the response. It reads GameData.Instance.teamTopWinningsResponse rather than
    /// taking the data as a parameter.
    /// </summary>
    public void TeamTopWinningsAPICallBackSuccess()
    {
        LoadTopWinsFromGameData();
    }

    void LoadTopWinsFromGameData()
    {
        GameData.TeamTopWinningsResponse response = GameData.Instance.teamTopWinningsResponse;

        // A null response, a null list or zero entries all clear both the cached list and the rows
        // before the no-data object is shown.
        if (response == null || response.data == null || response.data.Count == 0)
        {
            allTopWins.Clear();
            ClearTopWins();

            if (noDataObject != null)
            {
                noDataObject.SetActive(true);
            }

            HideTableLoader();
            return;
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }

        // Cleared before copying, so a second callback replaces the previous entries instead of
        // appending to them.
        allTopWins.Clear();

        for (int i = 0; i < response.data.Count; i++)
        {
            allTopWins.Add(response.data[i]);
        }

        // The current searchKey is applied, so a filter typed while the request was in flight
        // still holds for the new rows.
        ApplyLocalSearch();
        HideTableLoader();
    }

    /// <summary>
    /// Called on every edit. The placeholder shows only when the field is blank and unfocused. A
    /// value of only spaces counts as empty: the cancel button stays hidden, and after Trim the key
    /// is "" so every entry matches.
    /// </summary>
    void OnSearchValueChanged(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(value) &&
                !searchInputField.isFocused
            );
        }

        bool hasText = !string.IsNullOrWhiteSpace(value);

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(hasText);
            searchCancelButton.transform.SetAsLastSibling();
        }

        UpdateSearchBarWidth(hasText);

        searchKey = string.IsNullOrEmpty(value)
            ? ""
            : value.Trim().ToLower();

        ApplyLocalSearch();
    }

    void OnSearchSelected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// When the field loses focus, the placeholder returns only if the field holds no visible text.
    /// </summary>
    void OnSearchDeselected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(searchInputField.text)
            );
        }
    }

    /// <summary>
    /// Setting text through the property fires onValueChanged when the field was not already empty,
    /// so OnSearchValueChanged also runs. The steps after it set the same cleared state directly
    /// and apply the empty filter.
    /// </summary>
    public void OnClickSearchCancel()
    {
        if (searchInputField != null)
        {
            searchInputField.text = "";
            searchInputField.DeactivateInputField(false);
            searchInputField.ForceLabelUpdate();
        }

        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(true);
        }

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(false);
        }

        UpdateSearchBarWidth(false);

        searchKey = "";
        ApplyLocalSearch();

        Debug.Log("SEARCH CANCEL CLICKED");
    }

    /// <summary>
    /// Keeps the bar's left edge in place while it narrows. With the defaults, showCancel true
    /// gives width 750 and widthDiff 100, so x becomes normalSearchBarX - 50; with a centred pivot
    /// the right edge moves in by 100 and the left edge stays put. showCancel false gives widthDiff
    /// 0 and restores normalSearchBarX.
    /// </summary>
    void UpdateSearchBarWidth(bool showCancel)
    {
        if (searchBarRect == null)
        {
            return;
        }

        float newWidth = showCancel ? reducedSearchWidth : normalSearchWidth;
        float widthDiff = normalSearchWidth - newWidth;

        Vector2 size = searchBarRect.sizeDelta;
        size.x = newWidth;
        searchBarRect.sizeDelta = size;

        Vector2 pos = searchBarRect.anchoredPosition;
        pos.x = normalSearchBarX - (widthDiff * 0.5f);
        searchBarRect.anchoredPosition = pos;
    }

    /// <summary>
    /// Destroys all rows and recreates one for each cached entry that matches searchKey. It then
    /// shows the no-data object when nothing matched.
    /// </summary>
    void ApplyLocalSearch()
    {
        ClearTopWins();

        int count = 0;

        for (int i = 0; i < allTopWins.Count; i++)
        {
            GameData.TeamTopWinningData item = allTopWins[i];

            // Each field is lower-cased like searchKey, so matching ignores case. Null or empty
            // fields become "" and can only match an empty key.
            string tournamentName =
                string.IsNullOrEmpty(item.tournament_name)
                ? ""
                : item.tournament_name.ToLower();

            string formatType =
                string.IsNullOrEmpty(item.format_type)
                ? ""
                : item.format_type.ToLower();

            string startDateTime =
                string.IsNullOrEmpty(item.start_datetime)
                ? ""
                : item.start_datetime.ToLower();

            string endDateTime =
                string.IsNullOrEmpty(item.end_datetime)
                ? ""
                : item.end_datetime.ToLower();

            // Dates are matched as the raw strings from the response, not as the day-month-year
            // text shown in the row. For example, key "cup" matches a tournament named "Summer
            // Cup" through tournamentName.
            bool match =
                string.IsNullOrEmpty(searchKey) ||
                tournamentName.Contains(searchKey) ||
                formatType.Contains(searchKey) ||
                startDateTime.Contains(searchKey) ||
                endDateTime.Contains(searchKey);

            if (match)
            {
                CreateTopWinCell(item);
                count++;
            }
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(count == 0);
        }
    }

/// <summary>
/// Builds one row from the prefab. Elements are looked up by name under a child called "BG", or
/// under the row itself if there is none. Any missing element is skipped, so a partial prefab still
/// renders.
/// </summary>
void CreateTopWinCell(GameData.TeamTopWinningData item)
{
    GameObject row = Instantiate(topWinsPrefab, topWinsContentParent, false);
    row.SetActive(true);

    Transform bg = FindDeepChild(row.transform, "BG");
    if (bg == null)
    {
        bg = row.transform;
    }

    Transform bannerObj = FindDeepChild(bg, "Banner");
    Transform tournamentObj = FindDeepChild(bg, "TournamentName");
    Transform startObj = FindDeepChild(bg, "StartDateTimeText");
    Transform endObj = FindDeepChild(bg, "EndDateTimeText");

    Image bannerImage = bannerObj != null ? bannerObj.GetComponent<Image>() : null;
    TextMeshProUGUI tournamentNameText = tournamentObj != null ? tournamentObj.GetComponent<TextMeshProUGUI>() : null;
    TextMeshProUGUI startDateTimeText = startObj != null ? startObj.GetComponent<TextMeshProUGUI>() : null;
    TextMeshProUGUI endDateTimeText = endObj != null ? endObj.GetComponent<TextMeshProUGUI>() : null;

    TextMeshProUGUI totalWinsText = GetChildValueText(bg, "TotalWins");
    TextMeshProUGUI goldText = GetChildValueText(bg, "Gold");
    TextMeshProUGUI silverText = GetChildValueText(bg, "Silver");
    TextMeshProUGUI bronzeText = GetChildValueText(bg, "Bronze");

    if (tournamentNameText != null)
    {
        tournamentNameText.text =
            string.IsNullOrEmpty(item.tournament_name)
            ? "-"
            : item.tournament_name;
    }

    if (startDateTimeText != null)
    {
        startDateTimeText.text = GetSingleDateText(item.start_datetime);
    }

    if (endDateTimeText != null)
    {
        endDateTimeText.text = GetSingleDateText(item.end_datetime);
    }

    // Missing counts show "0" rather than staying blank.
    if (totalWinsText != null)
    {
        totalWinsText.text =
            item.wins != null
            ? item.wins.ToString()
            : "0";
    }

    if (goldText != null)
    {
        goldText.text =
            item.no_of_gold != null
            ? item.no_of_gold.ToString()
            : "0";
    }

    if (silverText != null)
    {
        silverText.text =
            item.no_of_silver != null
            ? item.no_of_silver.ToString()
            : "0";
    }

    if (bronzeText != null)
    {
        bronzeText.text =
            item.no_of_bronze != null
            ? item.no_of_bronze.ToString()
            : "0";
    }

    // The banner is fetched only when an image target, a URL and the downloader all exist.
    // Otherwise the prefab's own image remains.
    if (bannerImage != null &&
        !string.IsNullOrEmpty(item.banner_image) &&
        ImageDownloader.Instance != null)
    {
        ImageDownloader.Instance.DownloadImage(item.banner_image, bannerImage);
    }

    // Only the "TopSection" child is made clickable. If it is absent, the row gets no click
    // handler.
    Transform clickableObj = FindDeepChild(bg, "TopSection");
    AddTournamentClick(clickableObj, item.tournament_id);
}

    /// <summary>
    /// Reuses a Button already on the target or adds one. Its listeners are cleared first, so any
    /// click handler that came with the prefab is dropped, and the lambda captures this row's own
    /// tournamentId.
    /// </summary>
    void AddTournamentClick(Transform target, string tournamentId)
    {
        if (target == null)
        {
            return;
        }

        Button btn = target.GetComponent<Button>();
        if (btn == null)
        {
            btn = target.gameObject.AddComponent<Button>();
        }

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            OpenTournamentViewInfo(tournamentId);
        });
    }

    /// <summary>
    /// An empty id is logged and nothing else happens. Otherwise the id is stored in
    /// GameSessionManager before navigating, and this panel is deactivated, so coming back re-runs
    /// OnEnable and reloads the list.
    /// </summary>
    void OpenTournamentViewInfo(string tournamentId)
    {
        if (string.IsNullOrEmpty(tournamentId))
        {
            Debug.LogError("Tournament ID is empty");
            return;
        }

        GameSessionManager.Instance.tournamentID = tournamentId;

        gameObject.SetActive(false);

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
    }

    /// <summary>
    /// Turns the no-data object off so it never shows together with the loader.
    /// </summary>
    public void ShowTableLoader()
    {
        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }
    }

    public void HideTableLoader()
    {
        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }
    }

    void ResetState()
    {
        searchKey = "";
        allTopWins.Clear();
        ClearTopWins();

        if (noDataObject != null)
        {
            noDataObject.SetActive(false);
        }
    }

    /// <summary>
    /// Walks the children from the last index down. Destroy takes effect at the end of the frame,
    /// so the old rows still exist until then, even while new rows are being added.
    /// </summary>
    void ClearTopWins()
    {
        if (topWinsContentParent == null)
        {
            return;
        }

        for (int i = topWinsContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(topWinsContentParent.GetChild(i).gameObject);
        }
    }

/// <summary>
/// Finds parentName anywhere under root, then returns the first TextMeshProUGUI named "Value" among
/// it and its descendants, inactive ones included. Without such a text it falls back to the second
/// text in hierarchy order, and it returns null when there are fewer than two.
/// </summary>
TextMeshProUGUI GetChildValueText(Transform root, string parentName)
{
    Transform parent = FindDeepChild(root, parentName);
    if (parent == null)
    {
        return null;
    }

    TextMeshProUGUI[] texts = parent.GetComponentsInChildren<TextMeshProUGUI>(true);

    for (int i = 0; i < texts.Length; i++)
    {
        if (texts[i].gameObject.name == "Value")
        {
            return texts[i];
        }
    }

    if (texts.Length > 1)
    {
        return texts[1];
    }

    return null;
}

/// <summary>
/// Depth-first search that checks each child, then that child's whole subtree, before moving to the
/// next sibling. It returns the first match, and parent itself is never compared.
/// </summary>
Transform FindDeepChild(Transform parent, string childName)
{
    if (parent == null)
    {
        return null;
    }

    foreach (Transform child in parent)
    {
        if (child.name == childName)
        {
            return child;
        }

        Transform found = FindDeepChild(child, childName);
        if (found != null)
        {
            return found;
        }
    }

    return null;
}

    /// <summary>
    /// Returns "-" for null, empty or unparseable input. RoundtripKind keeps a trailing Z or offset
    /// in the parsed Kind, and ToLocalTime then shifts the value to the device's time zone. A value
    /// without zone information has Kind Unspecified, which ToLocalTime treats as UTC. The month
    /// abbreviation follows the current culture.
    /// </summary>
    string GetSingleDateText(string dateValue)
    {
        if (string.IsNullOrEmpty(dateValue))
        {
            return "-";
        }

        DateTime parsedDate;
        bool parsed = DateTime.TryParse(dateValue, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out parsedDate);

        if (!parsed)
        {
            return "-";
        }

        parsedDate = parsedDate.ToLocalTime();
        return parsedDate.ToString("dd MMM yyyy");
    }
}
