/*
 * Drives a paged list of free-play track cards, filtered by category. A category choice comes from
 * the tab buttons, the two mode buttons or another screen calling OnClickCategory. It restyles the
 * Time Trial and Hot Lap headers, clears the list and asks FreePlayListingAPI for the first page.
 * Each page of results arrives through OnFreePlayListSuccess, which appends cards and stores the
 * next index. Scrolling near the bottom asks for more pages only while isLoading is false and
 * hasMoreData is true. NotifyOpeningTrackDetails must run before the screen is disabled, or the
 * selected free play in GameSessionManager is cleared.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;
using static GameData;
using UnityEngine.Events;

public class FreePlayController : MonoBehaviour
{
    public static FreePlayController Instance;

    // Pagination & Request State
    [Header("Pagination")]
    [SerializeField] private int pageLength = 10;
    /// <summary>
    /// Becomes false once a response carries no next_index, and OnScroll then asks for no more
    /// pages until ResetPagination sets it back to true.
    /// </summary>
    private bool hasMoreData = true;
    /// <summary>
    /// Collects the items of every page since the last reset; only its count is read, to decide
    /// whether the no-data object shows.
    /// </summary>
    private List<GameItemData> loadedGameList = new List<GameItemData>();



    [Header("Top Header")]
    public TextMeshProUGUI subTitle;

    [Header("Time Trail Button")]
    public Image timeTrialTab;
    public Image timeTrialIcon;
    public TextMeshProUGUI timeTrialText;

    [Header("Hot Lap Button")]
    public Image hotLapTab;
    public Image hotLapIcon;
    public TextMeshProUGUI hotLapText;

    public TextMeshProUGUI modeSelectionMessage;
    public TextMeshProUGUI infoMessage;

    public Sprite ttActiveIcon;
    public Sprite ttInactiveIcon;
    public Sprite ttActiveBG;
    public Sprite hlActiveIcon;
    public Sprite hlInactiveIcon;
    public Sprite hlActiveBG;
    public Sprite commonBorderBG;

    [Header("Tabs")]
    [Serializable]
    public class TabUI
    {
        public FreePlayCategory category;
        public Button tabButton;
        public GameObject orangeHighlight;
    }
    [SerializeField] private List<TabUI> tabs;

    [Header("Scroll")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform itemContainer;
    [SerializeField] private GameObject cardPrefab;

    [SerializeField] private GameObject noDataAvailableObject;

    public GameObject loadingScreen;
    public FreePlayCategory currentCategory;
    /// <summary>
    /// Set by CallAPI and cleared only in OnFreePlayListSuccess, so at most one page request is
    /// started from scrolling at a time.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Offset sent with each request; 0 means the first page, which also decides that the inline
    /// loading object is not created.
    /// </summary>
    private int nextIndex;

    [Header("Loading")]
    [SerializeField] private GameObject loadingPrefab;
    private GameObject currentLoadingObj;

    /// <summary>
    /// Set by NotifyOpeningTrackDetails so the next OnDisable keeps the selected free play;
    /// OnDisable resets it, so only one disable is spared.
    /// </summary>
    bool isOpeningTrackDetails = false;

    void Awake()
    {
        Instance = this;
    }

    private void OnEnable()
    {
        // Listeners are rewired on every enable; clearing each tab button first keeps repeated
        // enables from stacking duplicate click handlers.
        DefaultAssetManager.Instance.LoadDefalutAsset = false;
        // Remove any existing listeners before adding new ones
        foreach (var tab in tabs)
        {
            tab.tabButton.onClick.RemoveAllListeners();
            // Copies the category so the listener uses the value held at enable time rather than
            // reading the tab object at click time.
            FreePlayCategory capturedCategory = tab.category;
            tab.tabButton.onClick.AddListener(() => OnClickCategory(capturedCategory));
        }

        // Removing before adding keeps OnScroll registered exactly once however often the screen
        // is enabled.
        scrollRect.onValueChanged.RemoveListener(OnScroll);
        scrollRect.onValueChanged.AddListener(OnScroll);
    }

    private void OnDisable()
    {
        foreach (var tab in tabs)
        {
            tab.tabButton.onClick.RemoveAllListeners();
        }
        scrollRect.onValueChanged.RemoveListener(OnScroll);
        if (GameSessionManager.Instance != null && !isOpeningTrackDetails)
        {
            GameSessionManager.Instance.ClearSelectedFreePlay();
        }
        isOpeningTrackDetails = false;
    }

    public void NotifyOpeningTrackDetails()
    {
        isOpeningTrackDetails = true;
    }

    public void OnClickCategory(FreePlayCategory category)
    {

        // The guard is handed this same call as a callback, and the method stops when it returns
        // false. Unlike the two mode handlers, this reloads even when the category is unchanged,
        // and any category other than TimeTrial, All included, gets the Hot Lap styling.
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickCategory(category))) return;

        loadingScreen.SetActive(true);

        currentCategory = category;

        // Update UI based on selected tab
        if (currentCategory == FreePlayCategory.TimeTrial)
        {
            UpdateTimeTrialSelection();
        }
        else
        {
            UpdateHotLapSelection();
        }

        ResetPagination();
        CallAPI();
    }

    public void OnClickCategoryTimeTrial()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnClickCategoryTimeTrial)) return;

        // Clicking the mode that is already active does nothing, so the list is not reset and
        // reloaded.
        if (currentCategory == FreePlayCategory.TimeTrial) return;

        loadingScreen.SetActive(true);

        currentCategory = FreePlayCategory.TimeTrial;
        UpdateTimeTrialSelection();
        ResetPagination();
        CallAPI();
    }

    public void OnClickCategoryHotlap()
    {
        if(!UiManager.Instance.GuardInternetConnection(OnClickCategoryHotlap)) return;

        if (currentCategory == FreePlayCategory.HotLap ) return;

        loadingScreen.SetActive(true);

        currentCategory = FreePlayCategory.HotLap;
        UpdateHotLapSelection();
        ResetPagination();
        CallAPI();
    }

    public void UpdateTimeTrialSelection()
    {
        subTitle.text = "Select a track and start your time trial.";
        // Orange active
        timeTrialTab.sprite = ttActiveBG;
        timeTrialIcon.sprite = ttActiveIcon;
        // The colour falls back to white if the hex string fails to parse; the same pattern is
        // used for every tab text colour.
        timeTrialText.color = ColorUtility.TryParseHtmlString("#FF8900", out var timecolor) ? timecolor : Color.white;
        modeSelectionMessage.text = "SELECT TIME TRIAL TRACK";
        infoMessage.text = "Complete multiple laps and achieve the best total time to improve your record";
        // Inactive state
        hotLapTab.sprite = commonBorderBG;
        hotLapIcon.sprite = hlInactiveIcon;
        hotLapText.color = ColorUtility.TryParseHtmlString("#9C9C9C", out var inactiveColor) ? inactiveColor : Color.white;

     
    }

    public void UpdateHotLapSelection()
    {
        subTitle.text = "Select a track and set yourfastest single lap.";

        // Orange Spritching
        timeTrialTab.sprite = commonBorderBG;
        timeTrialIcon.sprite = ttInactiveIcon;
        timeTrialText.color = ColorUtility.TryParseHtmlString("#9C9C9C", out var inactiveColor) ? inactiveColor : Color.white;
        modeSelectionMessage.text = "SELECT HOTLAP TRACK";

        // Blue Spritching
        hotLapTab.sprite = hlActiveBG;
        hotLapIcon.sprite = hlActiveIcon;
        hotLapText.color = ColorUtility.TryParseHtmlString("#0881FA", out var color) ? color : Color.white;
        infoMessage.text = "Hotlap is a single lap challenge. No opponents. Just you and the clock.";
    }

    private void ResetPagination()
    {
        // Starting again at index 0 with the old items and cards removed means the next response
        // replaces the list instead of adding to it.
        nextIndex = 0;
        hasMoreData = true;
        loadedGameList.Clear();

        ClearOldCards();
    }

    private void OnScroll(Vector2 value)
    {
        // Do nothing if we are currently fetching new data, OR if we know we've reached the end
        if (isLoading || !hasMoreData) return;

        // Check if the user has scrolled to the very bottom 
        // (0.05f adds a slight tolerance so it triggers just before hitting the absolute bottom edge)
        if (scrollRect.verticalNormalizedPosition <= 0.05f)
        {
           

            // With no connection, CallAPI is handed to the guard as a callback instead of running
            // here.
            if (!UiManager.Instance.GuardInternetConnection(CallAPI)) return;

            CallAPI();
        }
    }

    private void CallAPI()
    {
        isLoading = true;

        // Show loading ONLY for next page (pagination)

        if (nextIndex > 0 && loadingPrefab != null && currentLoadingObj == null)
        {
            currentLoadingObj = Instantiate(loadingPrefab, itemContainer);
        }

        string  currentMode = "";
        Debug.Log("response request mode : " + currentCategory.ToString().ToLower());
        // All sends an empty mode; other categories send the lowercased enum name, for example
        // TimeTrial becomes "timetrial".
        if (currentCategory != FreePlayCategory.All)
        {
            currentMode = currentCategory.ToString().ToLower();

        }

        FreePlayListingAPI.Instance.APIFreeplayData(nextIndex, currentMode);
    }

    public void OnFreePlayListSuccess(FreePlayResponse response)
    {
        loadingScreen.SetActive(false);
        isLoading = false;

        // Remove loading ALWAYS after response
        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }

        // A null response or data list shows the no-data object and leaves nextIndex and
        // hasMoreData as they were.
        if (response == null || response.data == null)
        {
            noDataAvailableObject.SetActive(true);
            return;
        }

        var data = response.data;

        loadedGameList.AddRange(data);

        // Example: a first page with next_index 10 stores 10 and keeps paging on; a later page
        // without next_index stops further scroll requests.
        if (response.next_index.HasValue)
        {
            nextIndex = response.next_index.Value;
            hasMoreData = true;
        }
        else
        {
            hasMoreData = false;
        }

        GenerateCards(data);
        // Checks the total across all pages, so an empty later page does not show the no-data
        // message over existing cards.
        noDataAvailableObject.SetActive(loadedGameList.Count == 0);
    }

    public void RefreshDownloadStates()
    {
        for (int i = 0; i < itemContainer.childCount; i++)
        {
            // Children without a FreePlayCardUI, such as the inline loading object, are skipped.
            var card = itemContainer.GetChild(i).GetComponent<FreePlayCardUI>();
            if (card != null)
            {
                card.RefreshDownloadState();
            }
        }
    }

    public void OnClickBack()
    {
        // Resetting to All means a later OnClickCategoryTimeTrial or OnClickCategoryHotlap is
        // never skipped as already active.
        currentCategory = FreePlayCategory.All;
        if (NavigationDirector.Instance == null)
            return;
        // Only change to home screen when coming from free play page otherwise go back

        if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freePlayHomeScreen))
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
        }
    }

    private void GenerateCards(List<GameItemData> dataList)
    {
        foreach (var game in dataList)
        {
            var card = Instantiate(cardPrefab, itemContainer);
            var ui = card.GetComponent<FreePlayCardUI>();
            ui.Setup(game);
        }

        // Rebuilding the layout at once lets the scroll content size include the new cards in this
        // frame, so the scroll position reflects them straight away.
        LayoutRebuilder.ForceRebuildLayoutImmediate(itemContainer.GetComponent<RectTransform>());
    }
    private void ClearOldCards()
    {
        // Removes every child, the inline loading object included; Destroy takes effect at the end
        // of the frame, so childCount does not shrink during the loop.
        for (int i = itemContainer.childCount - 1; i >= 0; i--)
        {
            Destroy(itemContainer.GetChild(i).gameObject);
        }

    }
}
