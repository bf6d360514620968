/*
 * Drives a paged leaderboard screen with player/team mode tabs, global/country/state region tabs
 * and an overall/weekly/monthly date dropdown, as a single instance reachable through the static
 * Instance. CallLeaderboardAPI sends one page request to GetLeaderboardAPI with the current start
 * index, page size, mode, region filter and date filter, tagged with a request version number.
 * LoadLeaderboardData then reads the response stored in GameData, fills the "my rank" panel and
 * adds one card per row under contentParent. It also moves currentStartIndex to the next page or
 * stops paging. Shared flags (isLoading, hasMoreItemsToLoad, isTabSwitching, ignoreScroll) keep
 * scroll-triggered paging, tab clicks and reloads from overlapping, and FinishLeaderboardLoad
 * releases them. A pinned copy of the user's own card is shown at the top or bottom of the
 * viewport whenever neither the user's row nor the MyRankSection header is on screen.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class LeaderboardUIScript : MonoBehaviour
{
    /// <summary>
    /// Both region arrays are index-aligned with the tabs: 0 global, 1 country, 2 state;
    /// SetRegionTab assumes unSelectedRegionImages is at least as long as selectedRegionImages.
    /// </summary>
    [Header("Region Tabs")]
    public GameObject[] selectedRegionImages;
    public GameObject[] unSelectedRegionImages;

    [Header("Mode Tabs")]
    public GameObject selectedPlayerImage;
    public GameObject unSelectedPlayerImage;
    public GameObject selectedTeamImage;
    public GameObject unSelectedTeamImage;
    public GameObject leaderboardLoaderObj;

    [Header("Leaderboard")]
    public Transform contentParent;
    public GameObject leaderboardPrefab;
    public ScrollRect scrollRect;

    [Header("Loading")]
    public GameObject loadingPrefab;
    /// <summary>
    /// Spinner row placed at the end of the list while a later page loads; it is removed in
    /// FinishLeaderboardLoad.
    /// </summary>
    private GameObject currentLoadingObj;
    public static LeaderboardUIScript Instance;
    [Header("My Rank UI")]
    public TMP_Text myRankText;
    public TMP_Text TotalPoint;
    public TMP_Text myPlayerNameText;
    public TMP_Text myTotalRacesText;
    public TMP_Text myWinsText;
    public TMP_Text myWinRateText;
    public Image myProfileImage;
    public Sprite defaultProfileSprite;
    public Sprite defaultTeamSprite;

    [Header("Pinned My Rank Card")]
    public RectTransform pinnedCardRect;
    public LeaderboardCardUI pinnedCardUI;
    /// <summary>
    /// Gap in canvas units between the pinned card and the viewport edge it is anchored to.
    /// </summary>
    public float pinnedTopOffset = 0f;
    public float pinnedBottomOffset = 0f;
    /// <summary>
    /// Rect of the list row that matches the signed-in user or their team; null until that row has
    /// been loaded and reset by ClearOldData.
    /// </summary>
    private RectTransform myRowRect;
    private RectTransform myRankSectionRect;
    public GameObject noDataObj;

    [Header("Date Filter")]
    public TMP_Dropdown leaderboardDropdown;
    public GameObject dropdownOverlayImage;

    [Header("Pagination")]
    public int currentStartIndex = 0;
    /// <summary>
    /// Load lock: set by CallLeaderboardAPI (and ShowLoaderOverlay), cleared when a page finishes
    /// or a reload forces a fresh request.
    /// </summary>
    private bool isLoading = false;
    /// <summary>
    /// Set while the list jumps back to the top for a reload, so the scroll event this causes and
    /// the per-frame bottom check cannot start paging until the new first page is in.
    /// </summary>
    private bool ignoreScroll = false;
    /// <summary>
    /// Incremented for every request sent; CurrentRequestVersion exposes it so a response carrying
    /// an older snapshot can be told apart from the latest request.
    /// </summary>
    private int requestVersion = 0;
    private bool wasDropdownOpen = false;
    public Button viewProfileBtn;
    /// <summary>
    /// One-shot flags read by the next OnEnable: skipReload keeps the list exactly as it was, while
    /// skipFilter keeps the tabs and filters but refetches from the first page.
    /// </summary>
    private bool skipReloadOnNextEnable = false;
    private bool skipFilterOnNextEnable = false;
    public GameObject loaderOverLay;
    public int CurrentRequestVersion
    {
        get { return requestVersion; }
    }
    /// <summary>
    /// Page size sent with every request; a page with fewer rows than this ends pagination.
    /// </summary>
    public int length = 15;
    private bool hasMoreItemsToLoad = true;
    /// <summary>
    /// Either "player" or "team"; it picks which id marks the user's own row and which image the
    /// my-rank panel shows.
    /// </summary>
    public string currentType = "player";
    private string currentFilter = "global";
    private string currentDateFilter = "overall";
    public void SkipReloadOnNextEnable()
    {
        skipReloadOnNextEnable = true;
    }
    public void SkipFilterEnable()
    {
        skipFilterOnNextEnable = true;
    }
    private bool isTabSwitching = false;
    private int currentRegionIndex = 0;
    /// <summary>
    /// Shows the selected image only for the given tab and the unselected image for every other
    /// one.
    /// </summary>
    private void SetRegionTab(int index)
    {
        currentRegionIndex = index;
        for (int i = 0; i < selectedRegionImages.Length; i++)
        {
            bool isActive = (i == index);

            selectedRegionImages[i].SetActive(isActive);
            unSelectedRegionImages[i].SetActive(!isActive);
        }
    }
    /// <summary>
    /// A second copy destroys its own GameObject, so Instance always points at the first one
    /// created.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

    }
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    /// <summary>
    /// Each return path re-adds the dropdown and scroll listeners that OnDisable removes, so every
    /// enable pairs with exactly one set of listeners.
    /// </summary>
    void OnEnable()
    {
        Debug.Log("<color=yellow>Leaderboard Enable</color>");
        // Returning from a team profile opened by a card click: cards, scroll position and paging
        // state are left untouched.
        if (skipReloadOnNextEnable)
        {
            skipReloadOnNextEnable = false;
            if (leaderboardDropdown != null)
                leaderboardDropdown.onValueChanged.AddListener(OnDateFilterChanged);
            scrollRect.onValueChanged.AddListener(OnScroll);
            if (dropdownOverlayImage != null)
                dropdownOverlayImage.SetActive(false);
            return;
        }
        // Returning from the user's own profile: mode, region and date filter are kept, but the
        // list restarts from the first page.
        if (skipFilterOnNextEnable)
        {
            skipFilterOnNextEnable = false;
            currentStartIndex = 0;
            isLoading = false;
            hasMoreItemsToLoad = true;

            ClearOldData();

            if (leaderboardDropdown != null)
            {
                Debug.Log("Coming Back : " + currentDateFilter);
                // SetValueWithoutNotify keeps the dropdown in step with the stored filter without
                // firing OnDateFilterChanged and starting a second reload.
                switch (currentDateFilter)
                {
                    case "overall":
                        leaderboardDropdown.SetValueWithoutNotify(0);
                        break;

                    case "weekly":
                        leaderboardDropdown.SetValueWithoutNotify(1);
                        break;

                    case "monthly":
                        leaderboardDropdown.SetValueWithoutNotify(2);
                        break;
                }
            }
            // The region and mode tab images are not touched here, so they still show the tabs
            // chosen before leaving.
            CallLeaderboardAPI();
            if (leaderboardDropdown != null)
                leaderboardDropdown.onValueChanged.AddListener(OnDateFilterChanged);
            scrollRect.onValueChanged.AddListener(OnScroll);
            if (dropdownOverlayImage != null)
                dropdownOverlayImage.SetActive(false);
            return;
        }
        // Plain enable: everything goes back to player mode, global region and overall dates.
        // ForceReload repeats these resets and sends the first request.
        currentType = "player";
        currentFilter = "global";
        currentDateFilter = "overall";
        SetModeTab(isPlayerSelected: true);
        SetRegionTab(0);


        currentStartIndex = 0;
        isLoading = false;
        ShowLoaderOverlay(false);
        hasMoreItemsToLoad = true;

        ClearOldData();

        if (leaderboardDropdown != null)
        {
            Debug.Log("Coming Back : " + currentDateFilter);
            switch (currentDateFilter)
            {
                case "overall":
                    leaderboardDropdown.SetValueWithoutNotify(0);
                    break;

                case "weekly":
                    leaderboardDropdown.SetValueWithoutNotify(1);
                    break;

                case "monthly":
                    leaderboardDropdown.SetValueWithoutNotify(2);
                    break;
            }
        }
        ForceReload();
        if (leaderboardDropdown != null)
            leaderboardDropdown.onValueChanged.AddListener(OnDateFilterChanged);
        scrollRect.onValueChanged.AddListener(OnScroll);
        if (dropdownOverlayImage != null)
            dropdownOverlayImage.SetActive(false);
    }
    void Start()
    {
        Debug.Log("Leaderboard Start");
    }
    void Update()
    {
        // Polls by name for the list object shown while the dropdown is open, and toggles the
        // overlay only when that state changes.
        bool isDropdownOpen = GameObject.Find("Dropdown List") != null;
        if (isDropdownOpen != wasDropdownOpen)
        {
            wasDropdownOpen = isDropdownOpen;
            if (dropdownOverlayImage != null)
                dropdownOverlayImage.SetActive(isDropdownOpen);
        }
        // In team mode the profile button is hidden until GameSessionManager has a team id, which
        // LoadMyRankUI fills in from the my_rank data.
        if (currentType == "player")
        {
            viewProfileBtn.gameObject.SetActive(true);
            viewProfileBtn.interactable = true;
        }
        else
        {
            if (string.IsNullOrEmpty(GameSessionManager.Instance.teamID))
            {
                viewProfileBtn.gameObject.SetActive(false);
                viewProfileBtn.interactable = false;
            }
            else
            {
                viewProfileBtn.gameObject.SetActive(true);
                viewProfileBtn.interactable = true;
            }
        }
        // Checked every frame as well as on scroll events, so a page is requested even when the
        // list stays parked near the bottom after the previous page arrives and no new scroll
        // event fires.
        if (scrollRect != null)
        {
            CheckAndLoadNextPage(scrollRect.verticalNormalizedPosition);
        }
    }
    private void OnDisable()
    {
        scrollRect.onValueChanged.RemoveListener(OnScroll);
        if (leaderboardDropdown != null)
        {
            Debug.Log("OnDisable");
            leaderboardDropdown.onValueChanged.RemoveListener(OnDateFilterChanged);
        }
        Debug.Log("Leaving Leaderboard : " + currentDateFilter);
    }
    /// <summary>
    /// Full reset to the default tabs and filters, then a first-page request.
    /// </summary>
    public void ForceReload()
    {
        Debug.Log("ForceReload");
        currentStartIndex = 0;
        hasMoreItemsToLoad = true;
        currentDateFilter = "overall";
        isLoading = false;

        currentType = "player";
        currentFilter = "global";

        if (string.IsNullOrEmpty(currentDateFilter))
            currentDateFilter = "overall";

        SetModeTab(true);
        SetRegionTab(0);
        ClearOldData();
        CallLeaderboardAPI();
    }
    /// <summary>
    /// Sends one page request. Each early exit also unlocks tab switching, because no
    /// FinishLeaderboardLoad will follow to do it, except the in-progress exit, where the pending
    /// load still will.
    /// </summary>
    public void CallLeaderboardAPI()
    {
        Debug.Log("CallLeaderboardAPI " + currentType + " Frame:" + Time.frameCount);
        if (isLoading)
        {
            Debug.Log("Leaderboard API already in progress, skipping duplicate call");
            return;
        }

        if (!hasMoreItemsToLoad)
        {
            Debug.Log("All Pagination Completed");
            Instance.UnlockTabSwitch();
            return;
        }

        if (GetLeaderboardAPI.Instance == null)
        {
            Debug.Log("GetLeaderboardAPI.Instance is NULL");
            Instance.UnlockTabSwitch();
            return;
        }
        if (GameSessionManager.Instance == null)
        {
            Debug.LogError("GameSessionManager.Instance is NULL");
            Instance.UnlockTabSwitch();
            return;
        }

        if (contentParent == null)
        {
            Debug.LogError("contentParent is NULL");
            Instance.UnlockTabSwitch();
            return;
        }

        isLoading = true;
        // The overlay call also sets isLoading, so the lock is held from here until the response
        // is handled.
        ShowLoaderOverlay(true);
        Debug.Log("Leaderboard API Calling");
        // The first page relies on the overlay; later pages get a spinner row appended below the
        // existing cards instead, at most one at a time.
        if (currentStartIndex != 0 && loadingPrefab != null && currentLoadingObj == null)
        {
            currentLoadingObj = Instantiate(loadingPrefab, contentParent, false);
        }
        // The incremented version is captured and sent with the request. If a reload issues a
        // newer request before this one returns, the two differ.
        int requestSnapshot = ++requestVersion;

        GetLeaderboardAPI.Instance.APIforGetLeaderboard(
           currentStartIndex,
           length,
           currentType,
           GameSessionManager.Instance.userID,
           currentDateFilter,
           currentFilter,
           requestSnapshot
       );


        Debug.Log("<color=yellow>API Called</color>");
    }

    /// <summary>
    /// Builds the list from the response stored in GameData and decides whether another page
    /// exists. Hiding the overlay here also clears isLoading.
    /// </summary>
    public void LoadLeaderboardData()
    {
        Debug.Log("if LoadLeaderboardData" + GameSessionManager.Instance.teamID);
        noDataObj.SetActive(false);
        ShowLoaderOverlay(false);
        LoadMyRankUI();

        // An empty first page shows the no-data panel; an empty later page just means the end of
        // the list was reached.
        if (GameData.Instance.getLeaderboardResponse == null ||
            GameData.Instance.getLeaderboardResponse.data == null ||
            GameData.Instance.getLeaderboardResponse.data.Count == 0)
        {
            if (currentStartIndex == 0)
            {
                noDataObj.SetActive(true);
            }
            else
            {
                hasMoreItemsToLoad = false;
            }
            FinishLeaderboardLoad();
            return;
        }


        // A first page replaces whatever the list held; later pages are appended after the
        // existing cards.
        if (currentStartIndex == 0)
        {
            ClearOldData();
        }

        foreach (GameData.LeaderboardPlayerData item in GameData.Instance.getLeaderboardResponse.data)
        {
            GameObject itemObj = Instantiate(leaderboardPrefab, contentParent);
            itemObj.transform.localScale = Vector3.one;

            LeaderboardCardUI cardUI = itemObj.GetComponent<LeaderboardCardUI>();

            if (cardUI != null)
            {
                cardUI.SetData(item);
                Debug.Log("Entering into" + GameSessionManager.Instance.teamID);
                // The user's row is matched by user id in player mode and by team id in team mode.
                // If several rows match, the last one built wins.
                bool isMyRow =
                    currentType == "player"
                    ? item.user_id == GameSessionManager.Instance.userID
                    : item.team_id == GameSessionManager.Instance.teamID;
                Debug.Log("Entering into after" + GameSessionManager.Instance.teamID);

                if (isMyRow)
                {
                    myRowRect = itemObj.GetComponent<RectTransform>();
                }
                Button btn = itemObj.GetComponent<Button>();

                // The click target may be on the card root or on a child, so both are searched.
                if (btn == null)
                {
                    btn = itemObj.GetComponentInChildren<Button>();
                }

                if (btn != null)
                {
                    // Listeners already on the prefab's button are cleared, so each card carries
                    // only the handler added below.
                    btn.onClick.RemoveAllListeners();

                    GameData.LeaderboardPlayerData clickedItem = item;

                    btn.onClick.AddListener(() =>
                    {
                        OnLeaderboardCardClicked(clickedItem);
                    });
                }
            }
        }
        GameData.GetLeaderboardResponse response = GameData.Instance.getLeaderboardResponse;
        // These counts are only logged. childCount also includes MyRankSection, any spinner row
        // and children destroyed earlier in the same frame.
        int completedCount = contentParent.childCount;
        int totalCount = response.total_count ?? 0;
        int pendingCount = totalCount - completedCount;

        Debug.Log("========================");
        Debug.Log("Completed Count : " + completedCount);
        Debug.Log("Pending Count : " + pendingCount);
        Debug.Log("Total Count : " + totalCount);
        Debug.Log("Current Start Index : " + currentStartIndex);
        Debug.Log("========================");

        // Example with length 15 and total_count 40: start 0 returns 15 rows with next_index 15,
        // so start becomes 15. The next page moves it to 30. A third page of 10 rows is below 15,
        // so paging stops.
        if (response.next_index == null)
        {
            hasMoreItemsToLoad = false;
            Debug.Log("Leaderboard Pagination Completed");
        }
        else
        {
            int nextStartIndex = response.next_index.Value;

            // Paging also stops if the server returns the same index again, which would otherwise
            // request the same page forever. It stops too if next_index reaches total_count; with
            // total_count 30, next_index 30 ends it. A null total_count makes that last test
            // false.
            if (response.data.Count < length ||
                nextStartIndex == currentStartIndex ||
                nextStartIndex >= response.total_count)
            {
                hasMoreItemsToLoad = false;
                Debug.Log("All Leaderboard Data Loaded");
            }
            else
            {
                currentStartIndex = nextStartIndex;
            }
        }
        FinishLeaderboardLoad();
    }
    /// <summary>
    /// Ends every load, successful or empty: frees the load and tab locks and removes the spinner
    /// row.
    /// </summary>
    private void FinishLeaderboardLoad()
    {
        isLoading = false;

        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }
        isTabSwitching = false;
        // Layout is rebuilt first so the new cards have real positions before the pinned-card
        // check reads their world corners.
        Canvas.ForceUpdateCanvases();
        UpdatePinnedCardState();

        // Re-enables scroll-driven paging only after the first page of a reload has been built.
        ignoreScroll = false;
    }
    /// <summary>
    /// Any missing response, my_rank entry or listed label aborts the whole panel update, leaving
    /// the previous values on screen.
    /// </summary>
    private void LoadMyRankUI()
    {
        Debug.Log("My Rank data is loading");
        if (GameData.Instance == null)
        {
            Debug.LogError("GameData Instance NULL");
            return;
        }

        if (GameData.Instance.getLeaderboardResponse == null)
        {
            Debug.LogError("Leaderboard Response NULL");
            return;
        }

        if (GameData.Instance.getLeaderboardResponse.my_rank == null)
        {
            Debug.LogError("My Rank Data NULL");
            return;
        }

        if (myRankText == null)
        {
            Debug.LogError("myRankText NULL");
            return;
        }

        if (myPlayerNameText == null)
        {
            Debug.LogError("myPlayerNameText NULL");
            return;
        }

        if (myTotalRacesText == null)
        {
            Debug.LogError("myTotalRacesText NULL");
            return;
        }

        if (myWinsText == null)
        {
            Debug.LogError("myWinsText NULL");
            return;
        }

        if (myWinRateText == null)
        {
            Debug.LogError("myWinRateText NULL");
            return;
        }
        GameData.MyRankData item = GameData.Instance.getLeaderboardResponse.my_rank;
        Debug.Log("InsideOutside" + GameSessionManager.Instance.teamID);
        // In team mode with no team data, the panel is first set to dashes with the default team
        // image. The assignments below then still run, each writing "-" where its field is
        // missing.
        if (currentType == "team" &&
            string.IsNullOrEmpty(item.team) &&
            string.IsNullOrEmpty(item.team_id))
        {
            Debug.Log("Inside" + GameSessionManager.Instance.teamID);
            myRankText.text = "-";
            myPlayerNameText.text = "-";
            myTotalRacesText.text = "-";
            myWinsText.text = "-";
            myWinRateText.text = "-";
            if (myProfileImage != null)
            {
                myProfileImage.sprite = defaultTeamSprite;
                myProfileImage.enabled = true;
            }
            Debug.LogWarning("[Leaderboard UI] Team mode active but player has no team data. Swapped view state to No Data.");
        }
        else if (myProfileImage != null)
        {
            myProfileImage.sprite = defaultProfileSprite;
            myProfileImage.enabled = true;
        }

        myRankText.text = item.rank.HasValue ? item.rank.ToString() : "-";

        // The driver name is preferred, then the team name, each passed through
        // CapitalizeFirstLetter. Example: "  aLEX " becomes "Alex".
        myPlayerNameText.text =
        !string.IsNullOrEmpty(item.driver) ? CapitalizeFirstLetter(item.driver) :
        (!string.IsNullOrEmpty(item.team) ? CapitalizeFirstLetter(item.team) : "-");


        myTotalRacesText.text = item.races.HasValue ? item.races.ToString() : "-";
        TotalPoint.text = item.total_points.HasValue ? item.total_points.ToString() : "-";
        Debug.Log("driver" + item.driver);
        Debug.Log("team" + item.team);
        Debug.Log("session" + GameSessionManager.Instance.driverName);
        myWinsText.text = item.wins.HasValue ? item.wins.ToString() : "-";
        myWinRateText.text = !string.IsNullOrEmpty(item.win_rate) ? item.win_rate + "%" : "-";
        // The stored team id drives the profile button in Update, the team branch of
        // OnClickMyProfile and own-row matching in team mode.
        if (!string.IsNullOrEmpty(item.team_id))
        {
            GameSessionManager.Instance.teamID = item.team_id;
        }
        // Team mode loads the team logo, player mode the avatar; either falls back to its default
        // sprite when there is no URL or downloader.
        if (Instance != null && Instance.currentType == "team")
        {
            if (!string.IsNullOrEmpty(item.team_logo) &&
                myProfileImage != null &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    item.team_logo,
                    myProfileImage,
                    null
                );
            }
            else
            {
                myProfileImage.sprite = defaultTeamSprite;
                myProfileImage.enabled = true;
            }
        }
        else if (!string.IsNullOrEmpty(item.avatar_url) &&
            myProfileImage != null &&
            ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(
                item.avatar_url,
                myProfileImage,
                null
            );
        }
        else
        {
            myProfileImage.sprite = defaultProfileSprite;
            myProfileImage.enabled = true;
        }



        Debug.Log("My Rank UI Loaded Successfully");
    }
    /// <summary>
    /// Decides whether the pinned my-rank card is shown and where. It runs after every load and on
    /// every scroll event.
    /// </summary>
    private void UpdatePinnedCardState()
    {
        if (pinnedCardRect == null || pinnedCardUI == null)
            return;

        if (GameData.Instance == null || GameData.Instance.getLeaderboardResponse == null)
        {
            pinnedCardRect.gameObject.SetActive(false);
            return;
        }

        GameData.MyRankData myRank = GameData.Instance.getLeaderboardResponse.my_rank;
        if (myRank == null || !myRank.rank.HasValue)
        {
            pinnedCardRect.gameObject.SetActive(false);
            return;
        }

        pinnedCardUI.SetData(ToLeaderboardPlayerData(myRank));
        // The MyRankSection child is searched for once and cached, since ClearOldData never
        // destroys it.
        if (myRankSectionRect == null)
        {
            Transform t = contentParent.Find("MyRankSection");
            if (t != null)
                myRankSectionRect = t as RectTransform;
        }
        Vector3[] viewportCorners = new Vector3[4];
        // GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, so index 2 gives
        // the top edge and index 0 the bottom edge.
        scrollRect.viewport.GetWorldCorners(viewportCorners);
        float viewportTop = viewportCorners[2].y;
        float viewportBottom = viewportCorners[0].y;

        bool isMyRankSectionVisible = IsRectVisibleInViewport(myRankSectionRect, viewportTop, viewportBottom);
        bool isMyRowVisible = IsRectVisibleInViewport(myRowRect, viewportTop, viewportBottom);

        // The pin is hidden whenever the real row or the header section can already be seen.
        if (isMyRankSectionVisible || isMyRowVisible)
        {
            pinnedCardRect.gameObject.SetActive(false);
            return;
        }
        float cardHeight = pinnedCardUI.GetComponent<RectTransform>().sizeDelta.y;

        // The user's row is not loaded yet. Pages load from the top down, so that row lies below
        // the loaded cards and the card is pinned to the bottom.
        if (myRowRect == null)
        {
            SetPinnedState(false, cardHeight);
            return;
        }
        Vector3[] corners = new Vector3[4];
        myRowRect.GetWorldCorners(corners);

        // The row's bottom edge at or above the viewport top means it has scrolled out upward, so
        // the card pins to the top; otherwise it pins to the bottom.
        bool aboveViewport = corners[0].y >= viewportTop;

        SetPinnedState(aboveViewport, cardHeight);
    }
    /// <summary>
    /// Overlap test on world-space y. With a viewport from 0 to 500, a rect spanning 500 to 560
    /// only touches the top edge, so it counts as not visible because the test is strict.
    /// </summary>
    private bool IsRectVisibleInViewport(RectTransform rect, float viewportTop, float viewportBottom)
    {
        if (rect == null || !rect.gameObject.activeInHierarchy)
            return false;

        Vector3[] corners = new Vector3[4];
        rect.GetWorldCorners(corners);

        float rectBottom = corners[0].y;
        float rectTop = corners[2].y;

        return rectBottom < viewportTop && rectTop > viewportBottom;
    }
    /// <summary>
    /// Anchors stretch across the parent's width, so a zero sizeDelta.x gives the card the full
    /// width, with the height copied from the card itself.
    /// </summary>
    private void SetPinnedState(bool pinAtTop, float cardHeight)
    {
        pinnedCardRect.gameObject.SetActive(true);
        pinnedCardRect.sizeDelta = new Vector2(0f, cardHeight);

        if (pinAtTop)
        {
            pinnedCardRect.anchorMin = new Vector2(0f, 1f);
            pinnedCardRect.anchorMax = new Vector2(1f, 1f);
            pinnedCardRect.pivot = new Vector2(0.5f, 1f);
            pinnedCardRect.anchoredPosition = new Vector2(0f, -pinnedTopOffset);
        }
        else
        {
            pinnedCardRect.anchorMin = new Vector2(0f, 0f);
            pinnedCardRect.anchorMax = new Vector2(1f, 0f);
            pinnedCardRect.pivot = new Vector2(0.5f, 0f);
            pinnedCardRect.anchoredPosition = new Vector2(0f, pinnedBottomOffset);
        }
    }
    /// <summary>
    /// Copies the my-rank fields into the row type so the pinned card can use the same SetData as
    /// the list cards.
    /// </summary>
    GameData.LeaderboardPlayerData ToLeaderboardPlayerData(GameData.MyRankData d)
    {
        return new GameData.LeaderboardPlayerData
        {
            rank = d.rank,
            user_id = d.user_id,
            driver = d.driver,
            avatar_url = d.avatar_url,
            country = d.country,
            team_id = d.team_id,
            team = d.team,
            team_logo = d.team_logo,
            banner_image = d.banner_image,
            state = d.state,
            races = d.races,
            wins = d.wins,
            podiums = d.podiums,
            best_lap = d.best_lap,
            penalty = d.penalty,
            total_points = d.total_points,
            abbreviation = d.abbreviation
        };
    }
    void OnScroll(Vector2 pos)
    {
        if (ignoreScroll)
            return;
        UpdatePinnedCardState();
        CheckAndLoadNextPage(pos.y);
    }
    /// <summary>
    /// Requests the next page once the scroll is within the bottom 10% of its range, where 0 is the
    /// bottom. Example: 0.08 triggers and 0.12 does not.
    /// </summary>
    void CheckAndLoadNextPage(float normalizedY)
    {
        if (ignoreScroll) return;
        if (isLoading) return;
        if (!hasMoreItemsToLoad) return;
        // With one child or fewer, only the header section or nothing is there, so no page has
        // been shown yet.
        if (contentParent.childCount <= 1) return;

        const float PaginationBottomThreshold = 0.1f;
        if (normalizedY <= PaginationBottomThreshold)
        {
            Debug.Log(
                "<color=yellow>[Leaderboard Pagination]</color> " +
                "Safe call triggered for Index: " + currentStartIndex
            );

            CallLeaderboardAPI();
        }
    }
    /// <summary>
    /// Restarts the list for a new tab or date filter. Clearing isLoading lets this request go out
    /// even if an older one is still pending; the new request version separates the two.
    /// </summary>
    void RefreshLeaderboard()
    {
        Debug.Log("RefreshLeaderboard " + Time.frameCount);
        ignoreScroll = true;
        // Moving to the top raises a scroll event, which ignoreScroll, set on the line above,
        // turns away.
        scrollRect.verticalNormalizedPosition = 1f;
        currentStartIndex = 0;
        hasMoreItemsToLoad = true;
        isLoading = false;

        ClearOldData();
        CallLeaderboardAPI();
    }
    /// <summary>
    /// If there is no connection, the guard gets this handler as the action to retry and the click
    /// stops here. A click on the tab already shown, or one made while a switch is still loading,
    /// is ignored.
    /// </summary>
    public void OnGlobalClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnGlobalClick))
            return;
        if (isTabSwitching || currentRegionIndex == 0)
            return;

        isTabSwitching = true;

        currentFilter = "";

        SetRegionTab(0);
        RefreshLeaderboard();
    }
    /// <summary>
    /// Same guards as the global tab; the country filter is sent with the current mode and date
    /// filter.
    /// </summary>
    public void OnCountryClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnCountryClick))
            return;
        if (isTabSwitching || currentRegionIndex == 1)
            return;

        isTabSwitching = true;

        currentFilter = "country";

        SetRegionTab(1);
        RefreshLeaderboard();
    }

    /// <summary>
    /// Same guards as the global tab, using the state filter.
    /// </summary>
    public void OnStateClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnStateClick))
            return;
        if (isTabSwitching || currentRegionIndex == 2)
            return;

        isTabSwitching = true;

        currentFilter = "state";

        SetRegionTab(2);
        RefreshLeaderboard();
    }

    /// <summary>
    /// Switching mode keeps the current region and date filter and reloads from the first page.
    /// </summary>
    public void OnPlayerClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnPlayerClick))
            return;
        if (isTabSwitching || currentType == "player")
            return;

        isTabSwitching = true;

        currentType = "player";
        SetModeTab(true);
        RefreshLeaderboard();
    }

    public void OnTeamClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnTeamClick))
            return;
        Debug.Log("OnTeamClick " + Time.frameCount);
        if (isTabSwitching || currentType == "team")
            return;

        isTabSwitching = true;

        currentType = "team";
        SetModeTab(false);
        RefreshLeaderboard();
    }
    /// <summary>
    /// Rows are walked from the end because destroying changes indices. The MyRankSection header is
    /// kept. Destroy is deferred to the end of the frame, so childCount still counts these rows
    /// until then.
    /// </summary>
    private void ClearOldData()
    {

        myRowRect = null;

        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            Transform child = contentParent.GetChild(i);

            if (child.name != "MyRankSection")
            {
                Destroy(child.gameObject);
            }
        }
    }
    void SetModeTab(bool isPlayerSelected)
    {
        selectedPlayerImage.SetActive(isPlayerSelected);
        unSelectedPlayerImage.SetActive(!isPlayerSelected);

        selectedTeamImage.SetActive(!isPlayerSelected);
        unSelectedTeamImage.SetActive(isPlayerSelected);
    }
    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }

    /// <summary>
    /// Index 0, 1 and 2 map to overall, weekly and monthly, the reverse of the mapping OnEnable
    /// uses to set the dropdown. Any other index keeps the old filter but still reloads.
    /// </summary>
    void OnDateFilterChanged(int index)
    {
        if (!UiManager.Instance.GuardInternetConnection(
        () => OnDateFilterChanged(index)))
            return;
        switch (index)
        {
            case 0:
                currentDateFilter = "overall";
                break;

            case 1:
                currentDateFilter = "weekly";
                break;

            case 2:
                currentDateFilter = "monthly";
                break;
        }

        Debug.Log("Current Date Filter : " + currentDateFilter);

        RefreshLeaderboard();
    }
    /// <summary>
    /// Toggles a separate loader object; unlike ShowLoaderOverlay it does not touch the load lock.
    /// </summary>
    public void LeaderboardLoader(bool status)
    {
        if (leaderboardLoaderObj != null)
        {
            leaderboardLoaderObj.SetActive(status);
        }
    }

    /// <summary>
    /// Only a null team id blocks the team branch; an empty one still opens the team profile.
    /// Setting the skip flag makes the return trip keep the tabs and filters but refetch the first
    /// page.
    /// </summary>
    public void OnClickMyProfile()
    {
        if (currentType == "team" && GameSessionManager.Instance.teamID!=null)
        {
            GameSessionManager.Instance.isTeamProfileClicked= "";
            SkipFilterEnable();
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.teamProfileScreen);
        }
        else if (currentType == "player")
        {
            SkipFilterEnable();
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
        }

    }
    /// <summary>
    /// Only team-mode cards do anything; in player mode a click is ignored. The profile request is
    /// sent here, and the list is kept as-is when this screen is enabled again.
    /// </summary>
    public void OnLeaderboardCardClicked(GameData.LeaderboardPlayerData item)
    {
        if (!UiManager.Instance.GuardInternetConnection(
       () => OnLeaderboardCardClicked(item)))
            return;
        if (item == null)
        {
            Debug.LogError("Leaderboard Clicked Item NULL");
            return;
        }

        if (currentType == "team")
        {
            if (string.IsNullOrEmpty(item.team_id))
            {
                Debug.LogError("Team ID NULL");
                return;
            }

            string finalTeamID = "";

            // Own team
            Debug.Log("user_id" + item.user_id);
            // Both branches use the row's team id; only for a row belonging to another user is it
            // also stored as the other player's team id.
            if (GameSessionManager.Instance.userID == item.user_id)
            {
                finalTeamID = item.team_id;
            }
            // Other team
            else
            {
                finalTeamID = item.team_id;
                GameSessionManager.Instance.otherPlayerProfileTeamID = finalTeamID;
            }

            Debug.Log("TeamID" + finalTeamID);
            GameSessionManager.Instance.isTeamProfileClicked = "IsTeamProfileClickedFromLeaderboard";
            SkipReloadOnNextEnable();
            // API CALL
            if (TeamProfileAPIController.Instance != null)
            {
                TeamProfileAPIController.Instance.APITeamProfile(
                    finalTeamID
                );
            }
        }
    }
    /// <summary>
    /// Returns "-" for null or blank input; otherwise trims, upper-cases the first character and
    /// lower-cases the rest.
    /// </summary>
    string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "-";
        }

        text = text.Trim();

        return char.ToUpper(text[0]) + text.Substring(1).ToLower();
    }
    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();
    /// <summary>
    /// Case-insensitive, whitespace-trimmed lookup; the first matching entry wins. Example: "
    /// FRANCE" matches an entry named "France". Returns null for empty input or no match.
    /// </summary>
    public Sprite GetCountryFlag(string countryName)
    {
        Debug.Log("<color=yellow>GetCountryFlag called</color>");
        if (string.IsNullOrEmpty(countryName))
        {
            return null;
        }

        string country = countryName.Trim().ToLower();

        foreach (CountryFlagData flag in countryFlagList)
        {
            if (flag.countryName.Trim().ToLower() == country)
            {
                return flag.countryFlag;
            }
        }
        return null;
    }
    /// <summary>
    /// Showing or hiding the overlay also takes or releases the load lock, so the two always change
    /// together.
    /// </summary>
    public void ShowLoaderOverlay(bool status)
    {
        if (loaderOverLay != null)
        {
            loaderOverLay.SetActive(status);
        }
        isLoading = status;
    }
    /// <summary>
    /// Releases the tab-switch lock when a request is abandoned before any response can finish the
    /// load.
    /// </summary>
    public void UnlockTabSwitch()
    {
        isTabSwitching = false;
    }
}
