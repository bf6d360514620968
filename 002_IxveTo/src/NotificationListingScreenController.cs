/*
 * Drives a paged, filterable notification list inside a scroll view. OnEnable resets to the all
 * filter, wires buttons and requests the first page. FetchPage calls GetNotificationListAPI with
 * the current offset, and OnDataReceived then reads GameData.Instance.notificationListResponse,
 * adds one card per record and moves the offset on. _isLoading blocks fetches while a request is
 * out, and _isAllDataLoaded stops them once no next index returns. _displayedItems mirrors the
 * cards, so the empty state and delete-all button follow its count.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Controls the Notification Listing Screen.
/// - Fetches paginated notifications from API (all types in one list)
/// - Filter: All / Schedule / System / Alert
/// - Pagination: 10 items per page, loads next page on scroll to bottom
/// - Delete individual or all items
/// </summary>
public class NotificationListingScreenController : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; a later instance destroys its own GameObject.
    /// </summary>
    public static NotificationListingScreenController Instance;

    [Header("Header")]
    [SerializeField] private Button backButton;
    [SerializeField] private Button deleteAllButton;

    [Header("Tabs")]
    [SerializeField] private Button tabAll;
    [SerializeField] private Button tabSchedule;
    [SerializeField] private Button tabSystem;
    [SerializeField] private Button tabAlert;

    [SerializeField] private Image tabAllBorder;
    [SerializeField] private Image tabScheduleBorder;
    [SerializeField] private Image tabSystemBorder;
    [SerializeField] private Image tabAlertBorder;

    [Header("Scroll List")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform contentParent;
    [SerializeField] private GameObject notificationItemPrefab;

    [Header("States")]
    [SerializeField] private GameObject emptyStateObject;
    [SerializeField] private GameObject loadingScreen;
    [SerializeField] private GameObject paginationLoader;

    // ── State ──────────────────────────────────────────────────────────────
    private string _currentFilter = "all";
    /// <summary>
    /// Records shown as cards, in arrival order; its count drives the empty-state object and the
    /// delete-all button.
    /// </summary>
    private List<GameData.NotificationListData> _displayedItems = new List<GameData.NotificationListData>();

    private const int PAGE_LENGTH = 10;
    /// <summary>
    /// Offset for the next page request; it is replaced by the response's next_index, not advanced
    /// by PAGE_LENGTH.
    /// </summary>
    private int _startIndex = 0;
    private bool _isLoading = false;
    private bool _isAllDataLoaded = false;

    // ─── Lifecycle ────────────────────────────────────────────────────────────

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void OnEnable()
    {
        // Every enable starts over from the all filter at offset zero, dropping any earlier list.
        ResetState("all");

        backButton.onClick.RemoveAllListeners();
        backButton.onClick.AddListener(OnClickBack);

        deleteAllButton.onClick.RemoveAllListeners();
        deleteAllButton.onClick.AddListener(OnClickDeleteAll);

        tabAll.onClick.RemoveAllListeners();
        tabAll.onClick.AddListener(() => SwitchTab("all"));
        tabSchedule.onClick.RemoveAllListeners();
        tabSchedule.onClick.AddListener(() => SwitchTab("schedule"));
        tabSystem.onClick.RemoveAllListeners();
        tabSystem.onClick.AddListener(() => SwitchTab("system"));
        tabAlert.onClick.RemoveAllListeners();
        tabAlert.onClick.AddListener(() => SwitchTab("alert"));

        UpdateTabHighlight();
        ClearCards();
        FetchPage();

        // Removing before adding keeps a single OnScroll subscription across repeated enables;
        // OnDisable removes it so a hidden screen does not fetch.
        scrollRect.onValueChanged.RemoveListener(OnScroll);
        scrollRect.onValueChanged.AddListener(OnScroll);
    }

    private void OnDisable()
    {
        scrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    private void ResetState(string filter)
    {
        _currentFilter = filter;
        _startIndex = 0;
        _isLoading = false;
        _isAllDataLoaded = false;
        _displayedItems.Clear();
    }

    // ─── Tab switching ────────────────────────────────────────────────────────

    private void SwitchTab(string filter)
    {
        // When the connection guard returns false the switch stops here, and the same SwitchTab
        // call is handed to the guard as a callback.
        if (!UiManager.Instance.GuardInternetConnection(() => SwitchTab(filter))) return; 
        // Tapping the active tab does nothing, so the list is not reloaded.
        if (_currentFilter == filter) return;
        ResetState(filter);
        UpdateTabHighlight();
        ClearCards();
        FetchPage();
    }

    private void UpdateTabHighlight()
    {
        tabAllBorder.gameObject.SetActive(_currentFilter == "all");
        tabScheduleBorder.gameObject.SetActive(_currentFilter == "schedule");
        tabSystemBorder.gameObject.SetActive(_currentFilter == "system");
        tabAlertBorder.gameObject.SetActive(_currentFilter == "alert");
    }

    // ─── Fetching ─────────────────────────────────────────────────────────────

    private void FetchPage()
    {
        if (GetNotificationListAPI.Instance == null)
        {

            return;
        }

        _isLoading = true;

        //show different loading state for first vs subsequent pages 
        string apiType = _currentFilter == "all" ? "" : _currentFilter;

        // The first page uses the full loading screen; later pages show only the inline loader
        // below the cards.
        if (_startIndex == 0)
        {
            SetLoading(true);
        }
        else
        {
            SetPaginationLoading(true);
        }

        GetNotificationListAPI.Instance.APIGetNotifications(GameSessionManager.Instance.userID, apiType, _startIndex, PAGE_LENGTH);
    }

    /// <summary>
    /// Called by GetNotificationListAPI when data is ready in GameData.
    /// </summary>
    public void OnDataReceived()
    {
        // SetLoading(false) also hides the pagination loader, so both loaders clear whichever one
        // the request showed.
        SetLoading(false);

        GameData.NotificationListResponse response = GameData.Instance.notificationListResponse;
        if (response == null || response.data == null)
        {
            // A missing response leaves _isAllDataLoaded false, so a later scroll to the bottom
            // can request the same offset again.
            _isLoading = false;
            emptyStateObject.SetActive(_displayedItems.Count == 0);
            UpdateDeleteAllButtonVisibility();
            return;
        }

        foreach (var item in response.data)
        {
            _displayedItems.Add(item);
            SpawnCard(item);
        }

        // Example: offset 0 returns 10 records with next_index 10, so the next scroll asks for
        // offset 10; a response without next_index marks the list complete.
        if (response.next_index.HasValue)
        {
            _startIndex = response.next_index.Value;
        }
        else
        {
            _isAllDataLoaded = true;
        }

        _isLoading = false;
        emptyStateObject.SetActive(_displayedItems.Count == 0);
        UpdateDeleteAllButtonVisibility();

        if (contentParent != null)
        {
            // Lays out the new cards now rather than on the next layout pass, so the content's new
            // height is known at once.
            LayoutRebuilder.ForceRebuildLayoutImmediate(contentParent.GetComponent<RectTransform>());
        }
    }

    // ─── Card management ──────────────────────────────────────────────────────

    private void SpawnCard(GameData.NotificationListData data)
    {
        GameObject cardObj = Instantiate(notificationItemPrefab, contentParent);
        // Resets scale so the card matches the prefab size under contentParent.
        cardObj.transform.localScale = Vector3.one;

        NotificationItemUI item = cardObj.GetComponent<NotificationItemUI>();
        if (item != null)
        {
            item.SetData(data, this);
        }
        else
        {
            Debug.LogError("[NotificationListingScreenController] NotificationItemUI missing on prefab.");
        }

        if (paginationLoader != null)
        {
            // Keeps the inline loader after the newest card.
            paginationLoader.transform.SetAsLastSibling();
        }
    }

    private void ClearCards()
    {
        for (int i = contentParent.childCount - 1; i >= 0; i--)
        {
            GameObject child = contentParent.GetChild(i).gameObject;
            // emptyStateObject and paginationLoader are skipped because they may sit under
            // contentParent; Destroy is deferred, so removed cards remain until frame end.
            if (child == emptyStateObject || child == paginationLoader)
                continue;
            Destroy(child);
        }

        if (emptyStateObject != null)
            emptyStateObject.SetActive(false);

        // Reads _displayedItems, so callers clear that list first for the button to hide.
        UpdateDeleteAllButtonVisibility();
    }

    private void UpdateDeleteAllButtonVisibility()
    {
        if (deleteAllButton != null)
            deleteAllButton.gameObject.SetActive(_displayedItems.Count > 0);
    }

    // ─── Delete ───────────────────────────────────────────────────────────────

    public void DeleteItem(GameData.NotificationListData data, NotificationItemUI card)
    {
        // False marks a single-item delete; OnClickDeleteAll passes true with no record or card.
        UiManager.Instance.DeleteNotificationEvent(data, card, false);
    }

    public void RefreshDeletedItem(GameData.NotificationListData data, NotificationItemUI card, bool deleteEnalbled)
    {
        // True runs the delete-all request and empties the list only in its success callback; the
        // failure callback just clears the loading state and keeps the cards.
        if (deleteEnalbled)
        {
            _isLoading = true;
            SetLoading(true);

            if (DeleteAllNotificationAPI.Instance != null)
            {
                DeleteAllNotificationAPI.Instance.APIDeleteAllNotifications(GameSessionManager.Instance.userID, () =>
                {
                    _displayedItems.Clear();
                    ClearCards();
                    // Stops the scroll handler from asking for more pages of a list that is now
                    // empty.
                    _isAllDataLoaded = true;
                    emptyStateObject.SetActive(true);
                    UpdateDeleteAllButtonVisibility();

                    _isLoading = false;
                    SetLoading(false);

                }, () =>
                {
                    _isLoading = false;
                    SetLoading(false);
                });
            }
            else
            {
                Debug.LogError("[NotificationListingScreenController] DeleteAllNotificationAPI.Instance is null — add the component to the scene");
            }
               
        }
        else
        {
            if (DeleteNotificationAPI.Instance != null)
            {
                // The single delete is sent without a callback, and the card is removed at once,
                // not after the server answers.
                DeleteNotificationAPI.Instance.APIDeleteNotification(GameSessionManager.Instance.userID,new string[] { data.id });
            }

            _displayedItems.Remove(data);
            Destroy(card.gameObject);
            emptyStateObject.SetActive(_displayedItems.Count == 0);
            UpdateDeleteAllButtonVisibility();
        }
    }

    public void showDetails(GameData.NotificationListData data, NotificationItemUI card)
    {
        UiManager.Instance.ViewNotificationDetailsEvent(data, card);
    }

    public void UpdateCardItem(GameData.NotificationListData data, NotificationItemUI card)
    {
        GameData.NotificationListData item = data;

        //for first time saving is_read list
        if (item.is_read == null)
        {
            item.is_read = new List<string>();
        }

        // Computed before the ID is added, so the read request below goes out only the first time;
        // reopening a read card re-renders it without another request.
        bool isNewlyRead = !data.is_read.Contains(GameSessionManager.Instance.userID);

        //for first time adding userID to the is_read list
        if (isNewlyRead)
        {
            data.is_read.Add(GameSessionManager.Instance.userID);
        }

        // Re-running SetData hides the unread dot now that is_read holds the user's ID.
        card.SetData(data, this);

        if (isNewlyRead)
        {
            if (ReadNotificationAPI.Instance)
            {
                ReadNotificationAPI.Instance.APIReadNotification(GameSessionManager.Instance.userID, data.id);
            }
              
        }
    }


    private void OnClickDeleteAll()
    {
        UiManager.Instance.DeleteNotificationEvent(null, null, true);
    }
    // ─── Infinite scroll ──────────────────────────────────────────────────────

    private void OnScroll(Vector2 pos)
    {
        // A vertical normalized position of 0 is a ScrollRect's bottom, so this fires in the last
        // 5 percent of scroll range, only with no request in flight and more pages left.
        if (pos.y <= 0.05f && !_isLoading && !_isAllDataLoaded)
        {
            // When the guard returns false, FetchPage is handed to it as a callback instead of
            // running now.
            if (!UiManager.Instance.GuardInternetConnection(FetchPage)) return;
            FetchPage();
        }
    }

    // ─── Loading ──────────────────────────────────────────────────────────────

    public void SetLoading(bool active)
    {
        // Falls back to the shared UiManager loading screen when no local one is assigned.
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(active);
        }
        else if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(active);
        }

        if (!active)
        {
            SetPaginationLoading(false);
        }
    }

    private void SetPaginationLoading(bool active)
    {
        if (paginationLoader != null)
            paginationLoader.SetActive(active);
    }

    // ─── Navigation ───────────────────────────────────────────────────────────

    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
        {
            // Back pushes the dashboard screen rather than popping this one.
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
    }
}
