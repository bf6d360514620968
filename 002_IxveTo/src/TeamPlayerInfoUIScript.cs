/*
 * Shows a team's members as a scrollable list of cells, loading them page by page from an API
 * controller and filtering the loaded rows locally by a search box. OnEnable resets state, wires
 * the search and scroll listeners, and requests the first page. The controller's results are read
 * back from GameData.Instance.teamMembersResponse in LoadPlayersFromGameData, which appends them
 * to allLoadedPlayers and rebuilds every cell through ApplyLocalSearch. Scrolling near the bottom
 * asks for the next page from the last response's next_index, but only while no search text is
 * set. Flags isLoading and hasMoreData stop overlapping or useless requests.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class TeamPlayerInfoUIScript : MonoBehaviour
{
    [Header("Search")]
    public TMP_InputField searchInputField;
    public Button searchCancelButton;
    public TextMeshProUGUI searchPlaceholderText;
    public RectTransform searchBarRect;
    public float normalSearchBarX;
    public float normalSearchWidth = 850f;
    public float reducedSearchWidth = 750f;

    [Header("Instantiation")]
    public GameObject teamPlayersPrefab;
    public Transform teamPlayersContentParent;

    [Header("Scroll")]
    public ScrollRect teamPlayersScrollRect;

    [Header("Loading")]
    public GameObject loadingScreenParent;
    public GameObject loadingPrefab;
    GameObject currentLoadingObj;

    [Header("No Data")]
    public GameObject noData;

    /// <summary>
    /// Offset of the next page request; LoadNextPage takes it from the last response's next_index,
    /// not from a running count.
    /// </summary>
    int startIndex = 0;
    int pageLength = 5;

    /// <summary>
    /// Set while a request is in flight so OnScroll does not fire a second request for the same
    /// page.
    /// </summary>
    bool isLoading = false;
    bool isPagination = false;
    bool hasMoreData = true;

    public string teamID;

    string searchKey = "";

    /// <summary>
    /// Every member received so far across all pages, in arrival order; the visible cells are
    /// always rebuilt from this list, never appended directly.
    /// </summary>
    List<GameData.TeamMemberData> allLoadedPlayers = new List<GameData.TeamMemberData>();

    void OnEnable()
    {
        ResetState();

        if (noData != null)
        {
            noData.SetActive(false);
        }

        if (searchInputField != null)
        {
            // Listeners are cleared before being added so re-enabling the object does not stack
            // duplicate handlers that would run the search logic twice.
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
        {
            searchPlaceholderText.gameObject.SetActive(true);
        }

        if (teamPlayersScrollRect != null)
        {
            teamPlayersScrollRect.onValueChanged.RemoveAllListeners();
            teamPlayersScrollRect.onValueChanged.AddListener(OnScroll);
        }

        LoadFirstPage();
    }

    /// <summary>
    /// Starts a fresh listing: clears cells and cached players, shows the full-table loader, then
    /// requests offset 0 with page length 5. Each failed precondition hides the loader, clears
    /// isLoading and shows the no-data panel so the screen does not stay stuck loading.
    /// </summary>
    void LoadFirstPage()
    {
        startIndex = 0;
        pageLength = 5;
        hasMoreData = true;
        isLoading = true;
        isPagination = false;

        ClearPlayers();

        allLoadedPlayers.Clear();

        if (noData != null)
        {
            noData.SetActive(false);
        }

        ShowTableLoader();

        if (TeamPlayerInfoAPIController.Instance == null)
        {
            Debug.LogError("TeamPlayerInfoAPIController Instance NULL - Add API script in scene");

            HideTableLoader();

            isLoading = false;

            if (noData != null)
            {
                noData.SetActive(true);
            }

            return;
        }

        if (GameSessionManager.Instance == null)
        {
            Debug.LogError("GameSessionManager Instance NULL");

            HideTableLoader();

            isLoading = false;

            if (noData != null)
            {
                noData.SetActive(true);
            }

            return;
        }

        if (string.IsNullOrEmpty(GameData.Instance.teamProfileResponse.data.team.id))
        {
            Debug.LogError("Team ID NULL");

            HideTableLoader();

            isLoading = false;

            if (noData != null)
            {
                noData.SetActive(true);
            }

            return;
        }

        // The team id comes from the stored team profile response, not from the public teamID
        // field.
        TeamPlayerInfoAPIController.Instance.APITeamPlayerInfo(
            GameData.Instance.teamProfileResponse.data.team.id,
            startIndex,
            pageLength
        );
    }

    /// <summary>
    /// Success entry point for the API request; the data itself is read from GameData rather than
    /// passed in.
    /// </summary>
    public void TeamPlayerInfoAPICallBackSuccess()
    {
        LoadPlayersFromGameData();
    }

    public void LoadPlayersFromGameData()
    {
        // Removes the bottom spinner that LoadNextPage adds, before ApplyLocalSearch rebuilds the
        // content.
        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }

        GameData.TeamMembersResponse response = GameData.Instance.teamMembersResponse;

        if (response == null || response.data == null || response.data.Count == 0)
        {
            hasMoreData = false;

            isLoading = false;
            isPagination = false;

            HideTableLoader();

            // The no-data panel appears only when nothing has ever loaded, so an empty later page
            // leaves the existing rows visible.
            if (!isPagination && allLoadedPlayers.Count == 0)
            {
                if (noData != null)
                {
                    noData.SetActive(true);
                }
            }

            return;
        }

        for (int i = 0; i < response.data.Count; i++)
        {
            allLoadedPlayers.Add(response.data[i]);
        }

        // Rebuilds all cells, so a new page also respects the current search text.
        ApplyLocalSearch();

        int totalLoaded = allLoadedPlayers.Count;
        int totalLength = response.total_length ?? 0;

        // Example: total_length 12, 10 loaded and next_index 10 gives true; after loading 12 it is
        // false. A missing total_length counts as 0, which ends paging.
        hasMoreData = totalLoaded < totalLength && response.next_index.HasValue;

        isLoading = false;
        isPagination = false;

        HideTableLoader();
    }

    void OnScroll(Vector2 position)
    {
        if (isLoading) return;

        if (!hasMoreData) return;

        if (!string.IsNullOrEmpty(searchKey)) return;

        // Normalised y is 0 at the bottom of the ScrollRect, so this fires within the last 5% of
        // the scroll range.
        if (position.y <= 0.05f)
        {
            LoadNextPage();
        }
    }

    void LoadNextPage()
    {
        // The method passes itself to the connection guard and stops here whenever the guard
        // returns false.
        if (!UiManager.Instance.GuardInternetConnection(LoadNextPage))
        {
            return;
        }
        GameData.TeamMembersResponse response = GameData.Instance.teamMembersResponse;

        if (response == null || !response.next_index.HasValue)
        {
            hasMoreData = false;
            return;
        }

        startIndex = response.next_index.Value;

        isLoading = true;
        isPagination = true;

        // Only one bottom spinner exists at a time, placed inside the content parent after the
        // current cells.
        if (loadingPrefab != null && currentLoadingObj == null)
        {
            currentLoadingObj = Instantiate(
                loadingPrefab,
                teamPlayersContentParent,
                false
            );
        }

        TeamPlayerInfoAPIController.Instance.APITeamPlayerInfo(
            GameData.Instance.teamProfileResponse.data.team.id,
            startIndex,
            pageLength
        );
    }

    void OnSearchValueChanged(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(value) && !searchInputField.isFocused
            );
        }

        bool hasSearchValue = !string.IsNullOrWhiteSpace(value);

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(hasSearchValue);
        }

        UpdateSearchBarWidth(hasSearchValue);

        // Whitespace-only input trims to an empty key, which matches every player.
        searchKey = string.IsNullOrEmpty(value) ? "" : value.Trim().ToLower();

        ApplyLocalSearch();
    }

    void OnSearchSelected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(false);
        }
    }

    void OnSearchDeselected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(searchInputField.text)
            );
        }
    }

    public void OnClickSearchCancel()
    {
        if (searchInputField != null)
        {
            searchInputField.SetTextWithoutNotify("");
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
    }

    /// <summary>
    /// Example with widths 850 and 750: delta 100, so x moves left by 50; with a centred pivot this
    /// keeps the bar's left edge in place while the right side shrinks to make room for the cancel
    /// button.
    /// </summary>
    void UpdateSearchBarWidth(bool showCancel)
    {
        if (searchBarRect == null) return;

        float targetWidth = showCancel ? reducedSearchWidth : normalSearchWidth;
        float widthDelta = normalSearchWidth - targetWidth;
        float targetX = normalSearchBarX - (widthDelta * 0.5f);

        Vector2 size = searchBarRect.sizeDelta;
        size.x = targetWidth;
        searchBarRect.sizeDelta = size;

        Vector2 pos = searchBarRect.anchoredPosition;
        pos.x = targetX;
        searchBarRect.anchoredPosition = pos;
    }

    /// <summary>
    /// Destroys all cells and recreates those whose name, role, state or country contains the
    /// search key, ignoring case; abbreviation is not searched. The no-data panel shows whenever
    /// nothing matched.
    /// </summary>
    void ApplyLocalSearch()
    {
        ClearPlayers();

        int matchedCount = 0;

        for (int i = 0; i < allLoadedPlayers.Count; i++)
        {
            GameData.TeamMemberData player = allLoadedPlayers[i];

            string playerName = string.IsNullOrEmpty(player.player_name) ? "" : player.player_name.ToLower();
            string role = string.IsNullOrEmpty(player.role) ? "" : player.role.ToLower();
            string state = string.IsNullOrEmpty(player.state) ? "" : player.state.ToLower();
            string country = string.IsNullOrEmpty(player.country) ? "" : player.country.ToLower();

            if (string.IsNullOrEmpty(searchKey) ||
                playerName.Contains(searchKey) ||
                role.Contains(searchKey) ||
                state.Contains(searchKey) ||
                country.Contains(searchKey))
            {
                CreatePlayerCell(player);
                matchedCount++;
            }
        }

        if (noData != null)
        {
            noData.SetActive(matchedCount == 0);
        }
    }

    void CreatePlayerCell(GameData.TeamMemberData player)
    {
        GameObject obj = Instantiate(
            teamPlayersPrefab,
            teamPlayersContentParent,
            false
        );

        obj.SetActive(true);

        // Cells are found by fixed child paths in the prefab; a missing path yields null and that
        // field is simply left unset.
        Image avatar = obj.transform.Find("Profile/Mask/PlayerAvatarImage")
            ?.GetComponent<Image>();

        TextMeshProUGUI playerNameText = obj.transform.Find("Details/PlayerName")
            ?.GetComponent<TextMeshProUGUI>();

        if (playerNameText != null)
        {
            playerNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : FormatText(player.player_name);
        }

        TextMeshProUGUI roleText = obj.transform.Find("Details/Role")
            ?.GetComponent<TextMeshProUGUI>();

        Transform locationParent = obj.transform.Find("Details/LocationParent");

        TextMeshProUGUI locationText = locationParent
            ?.Find("Location")
            ?.GetComponent<TextMeshProUGUI>();

        // This later assignment replaces the FormatText result above, so the name appears exactly
        // as received.
        if (playerNameText != null)
        {
            playerNameText.text = string.IsNullOrEmpty(player.player_name) ? "-" : player.player_name;
        }

        if (roleText != null)
        {
            roleText.text = string.IsNullOrEmpty(player.role) ? "-" : FormatText(player.role);
        }

        // Location shows a single value, chosen in order abbreviation, then country, then state;
        // the whole location row is hidden when all are blank.
        string locationValue = GetLocationText(
            player.abbreviation,
            player.country,
            player.state
        );

        if (locationParent != null)
        {
            locationParent.gameObject.SetActive(!string.IsNullOrWhiteSpace(locationValue));
        }

        if (locationText != null)
        {
            locationText.text = locationValue;
        }

        if (avatar != null && !string.IsNullOrEmpty(player.avatar_url))
        {
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(player.avatar_url, avatar, null);
            }
        }

        Button btn = obj.GetComponent<Button>();

        if (btn == null)
        {
            btn = obj.AddComponent<Button>();
        }

        // Copied into a local so each cell's click handler keeps its own player's id.
        string userId = player.user_id;

        btn.onClick.RemoveAllListeners();
        btn.onClick.AddListener(() =>
        {
            OpenOtherPlayerProfile(userId);
        });
    }

    /// <summary>
    /// Stores the id in GameSessionManager for the profile screen to read, hides this screen and
    /// pushes the other player's profile screen.
    /// </summary>
    void OpenOtherPlayerProfile(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        Debug.Log("OPEN OTHER PROFILE user_id => " + userId);

        GameSessionManager.Instance.otherPlayerProfileId = userId;

        gameObject.SetActive(false);
        NavigationDirector.Instance.PushScreen(
            NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    string GetLocationText(string abbreviation, string country, string state)
    {
        if (!string.IsNullOrWhiteSpace(abbreviation))
        {
            return abbreviation;
        }

        if (!string.IsNullOrWhiteSpace(country))
        {
            return country;
        }

        if (!string.IsNullOrWhiteSpace(state))
        {
            return state;
        }

        return string.Empty;
    }

    public void ShowTableLoader()
    {
        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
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
        startIndex = 0;
        pageLength = 5;

        hasMoreData = true;

        isLoading = false;
        isPagination = false;

        searchKey = "";

        allLoadedPlayers.Clear();

        ClearPlayers();

        if (noData != null)
        {
            noData.SetActive(false);
        }
    }

    void ClearPlayers()
    {
        if (teamPlayersContentParent == null) return;

        // Walks children from last to first; Destroy is deferred to the end of the frame, so the
        // children are still present while this loop runs.
        for (int i = teamPlayersContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(teamPlayersContentParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Capitalises the first letter of each space-separated word and lowercases the rest, e.g. "mid
    /// LANER" becomes "Mid Laner"; empty words from repeated spaces are kept, so spacing is
    /// preserved.
    /// </summary>
    string FormatText(string value)
    {
        if (string.IsNullOrEmpty(value)) return "-";

        string[] words = value.Split(' ');

        for (int i = 0; i < words.Length; i++)
        {
            if (!string.IsNullOrEmpty(words[i]))
            {
                words[i] =
                    char.ToUpper(words[i][0]) +
                    words[i].Substring(1).ToLower();
            }
        }

        return string.Join(" ", words);
    }
}
