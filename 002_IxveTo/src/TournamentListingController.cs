/*
 * Runs a tabbed, paged tournament list with a slide-in search panel, a wrapped search history and
 * favourites, with history and favourites kept in PlayerPrefs. Tab clicks, search input and
 * scrolling reset or advance the shared paging fields, then call RequestTournamentDataFromServer,
 * which maps the current category to filter arguments and asks GetTournamentListAPI for one page
 * of PAGE_LENGTH items. The API's OnTournamentListFetched event brings control back to
 * HandleTournamentsFetched, which reads GameData.Instance.currentTournamentsData and starts a
 * coroutine that builds cards in the main list or the search list, depending on isSearchMode. A
 * listGeneration counter goes up whenever a list is cleared, so card-building coroutines started
 * for an older list stop before adding cards. Tab buttons stay locked from a tab switch until a
 * fetch result arrives or a timeout runs out.
 */
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class TournamentListingController : MonoBehaviour
{
    #region Parameters
    [HeaderAttribute("UI Structure & Tabs")]
    [SerializeField] private List<TabUI> tabs;
    /// <summary>
    /// OnEnable resets this rect's x position to -960 each time the screen is shown.
    /// </summary>
    [SerializeField] private RectTransform scrollRectForTabSwitch;
    public GameObject loadingScreen;

    [HeaderAttribute("Dynamic Content Setup")]
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private Transform itemContainer;
    [SerializeField] private GameObject tournamentItemPrefab;
    /// <summary>
    /// Instantiated under itemContainer only for pages after the first, and destroyed when a fetch
    /// result arrives or the main list is cleared.
    /// </summary>
    [SerializeField] private GameObject loadingIndicatorPrefab;

    [HeaderAttribute("Search")]
    [SerializeField] private TMP_InputField searchInputField;
    [SerializeField] private GameObject searchInputFieldParent;
    [SerializeField] private ScrollRect searchListingscrollRect;
    [SerializeField] private RectTransform searchListingContent;
    [SerializeField] private GameObject searchListingParent;
    [SerializeField] private GameObject searchTextContentParent;
    [SerializeField] private Button searchButton;
    [SerializeField] private Button searchPanelCloseButton;
    /// <summary>
    /// Seconds that both the search button and the search panel's close button stay
    /// non-interactable after LockButtonInteractable; both buttons share this one delay.
    /// </summary>
    [SerializeField] private float searchButtonInteractableDelay = 5f;
    /// <summary>
    /// These handles let a second lock on the same button stop the running timer and start it
    /// again, instead of running two timers.
    /// </summary>
    private Coroutine searchButtonInteractableCoroutine;
    private Coroutine closeButtonInteractableCoroutine;
    /// <summary>
    /// True from SearchIconClick until the panel is closed; HandleTournamentsFetched reads it to
    /// choose which container to clear and fill.
    /// </summary>
    private bool isSearchMode;

    [HeaderAttribute("Empty State Panel Configuration")]
    [SerializeField] private GameObject noDataAvailableObject;
    [SerializeField] private TextMeshProUGUI noDataAvailableText;

    public TournamentCategory pendingCategory;
    public TournamentCategory currentCategory;

    /// <summary>
    /// Offset of the next page to request. A value of 0 marks the first page, which decides whether
    /// a loading indicator appears and whether the container is emptied when results arrive.
    /// </summary>
    private int currentStartIndex = 0;
    /// <summary>
    /// Also caps the search history at 10 entries in AddSearchHistory.
    /// </summary>
    private const int PAGE_LENGTH = 10;
    private int nextIndex = 0;
    private string currentSearchText = "";
    /// <summary>
    /// Blocks overlapping requests. RequestTournamentDataFromServer sets it; a failed or empty
    /// fetch clears it, and so does the end of card population.
    /// </summary>
    private bool isPageLoading = false;
    /// <summary>
    /// Set to false once a response shows no further pages; after that, scrolling near the bottom
    /// stops requesting.
    /// </summary>
    private bool hasMoreItemsToLoad = true;
    /// <summary>
    /// Lets the first SwitchTab after enabling run even when the requested category equals
    /// currentCategory.
    /// </summary>
    private bool hasInitialTournamentsLoaded = false;
    private GameObject activeLoadingIndicatorInstance = null;
    /// <summary>
    /// Incremented by ClearSearchContainer and ClearLayoutContainer. PopulateTournamentCardsRoutine
    /// compares it with the value captured at start and stops if they differ.
    /// </summary>
    private int listGeneration = 0;
    private Coroutine searchCoroutine;

    /// <summary>
    /// Saved as one comma-joined string under FavouriteKey and split on commas when loaded.
    /// </summary>
    public List<string> favouriteTournamentIds = new List<string>();
    private const string FavouriteKey = "FavouriteTournamentIds";
    public GameObject teamRegisterRestrictPopup;
    public TMP_Text teamTournamentTitleText;
    public GameObject roundsPopupForWindowMode;

    [HeaderAttribute("Search History (Dynamic Size Row Wrapping)")]
    [SerializeField] private Transform searchHistoryContent;
    [SerializeField] private GameObject searchHistoryRowPrefab;
    [SerializeField] private GameObject searchHistoryCardPrefab;
    [SerializeField] private float cardSpacingX = 15f;

    private TouchScreenKeyboard keyboard;
    /// <summary>
    /// Most recent search first. It is saved as a '|'-joined string under SearchHistoryKey.
    /// </summary>
    private List<string> searchHistoryList = new List<string>();
    private const string SearchHistoryKey = "TournamentSearchHistory";
    [SerializeField] private GameObject clearHistoryButtonObject;
    [SerializeField] private GameObject recentHistoryTitleObject;

    [HeaderAttribute("Search Panel Animation")]
    [SerializeField] private RectTransform searchPanelParentRect;
    /// <summary>
    /// Off-screen vertical position. It is used both as the anchored y when the panel resets and as
    /// the offset target for the closing slide.
    /// </summary>
    private float searchCloseY = -1920f;
    private float searchOpenY;
    /// <summary>
    /// Units per second for the panel slide; at 5000, a 1920-unit travel takes about 0.38 seconds.
    /// </summary>
    private float searchSlideSpeed = 5000f;
    /// <summary>
    /// Non-null while the panel is sliding. The open and close handlers ignore clicks until the
    /// slide finishes and clears it.
    /// </summary>
    private Coroutine searchSlideCoroutine;
    private Coroutine historyRoutine;
    private Coroutine tabSwitchLockCoroutine;
    /// <summary>
    /// Seconds after which the tab buttons are re-enabled if no fetch result has arrived.
    /// </summary>
    [SerializeField] private float tabSwitchLockTimeout = 6f;
    [SerializeField] private CanvasScaler canvasScaler;
    public bool isSearching;

    /// <summary>
    /// Links a category to its tab button and the two visuals that SwitchTab swaps between selected
    /// and unselected.
    /// </summary>
    [System.Serializable]
    public class TabUI
    {
        public TournamentCategory category;
        public Button tabButton;
        public GameObject selectedObject;
        public GameObject unselectedObject;
    }

    /// <summary>
    /// Each value is mapped to its own request filters in RequestTournamentDataFromServer and to a
    /// message in GetNoDataMessageForCategory.
    /// </summary>
    public enum TournamentCategory
    {
        All,
        Ongoing,
        Upcoming,
        Past,
        MyTournaments,
        Offline,
        MyFavourite
    }
    #endregion
    #region OnEnable / OnDisable

    /// <summary>
    /// Returns the screen to the plain list view each time it is shown, registers listeners, and
    /// resets the paging state. It then picks the starting tab from the GameSessionManager flags,
    /// checked in order: MyTournaments, then Upcoming, then Ongoing, otherwise pendingCategory. The
    /// flag used is cleared afterwards.
    /// </summary>
    void OnEnable()
    {
        scrollRect.gameObject.SetActive(true);
        // Tracked coroutine handles are cleared and the buttons re-enabled, so a lock or slide
        // left from before the object was disabled cannot block input now.
        tabSwitchLockCoroutine = null;
        searchSlideCoroutine = null;
        SetTabButtonsInteractable(true);
        searchButtonInteractableCoroutine = null;
        closeButtonInteractableCoroutine = null;
        if (searchButton != null)
        {
            searchButton.interactable = true;
        }
        if (searchPanelCloseButton != null)
        {
            searchPanelCloseButton.interactable = true;
        }

        LoadFavourites();

        scrollRect.verticalNormalizedPosition = 1f;
        scrollRectForTabSwitch.anchoredPosition = new Vector2(-960f, scrollRectForTabSwitch.anchoredPosition.y);

        isSearchMode = false;

        searchPanelParentRect.gameObject.SetActive(false);
        searchInputFieldParent.SetActive(false);
        searchListingParent.SetActive(false);
        // The panel starts hidden at the off-screen position that SearchIconClick also uses as its
        // start point.
        searchPanelParentRect.anchoredPosition = new Vector2(searchPanelParentRect.anchoredPosition.x, searchCloseY);
        searchTextContentParent.SetActive(false);

        ToggleEmptyStatePlaceholder(false);
        ClearSearchContainer();
        LoadSearchHistory();

        currentSearchText = "";
        
        // onValidateInput filters each typed character one by one; RemoveEmoji, on the next line,
        // strips sequences that arrive through paste or in several characters at once.
        searchInputField.onValidateInput = ValidateFullName;
        searchInputField.onValueChanged.AddListener(RemoveEmoji);

        if (searchInputField != null)
        {
            searchInputField.text = "";
            searchInputField.caretPosition = 0;
            searchInputField.selectionAnchorPosition = 0;
            searchInputField.selectionFocusPosition = 0;
        }

        // Removing all listeners first keeps repeated enables from stacking click handlers.
        // currentTab gives each closure its own tab.
        foreach (TabUI customTab in tabs)
        {
            customTab.tabButton.onClick.RemoveAllListeners();
            TabUI currentTab = customTab;
            customTab.tabButton.onClick.AddListener(() => 
            {
                // The switch runs here only when the guard returns true; the same action goes to
                // the guard as a callback for the other case.
                if(!UiManager.Instance.GuardInternetConnection(() => SwitchTab(currentTab.category))) return;
                SwitchTab(currentTab.category);
            });
        }

        if (scrollRect != null)
        {
            // Both scroll views feed the same handler, so scrolling to the bottom of either list
            // loads the next page through the shared paging state.
            scrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }
        if (searchListingscrollRect != null)
        {
            searchListingscrollRect.onValueChanged.AddListener(OnScrollValueChanged);
        }

        if (searchButton != null)
        {
            searchButton.onClick.RemoveAllListeners();
            searchButton.onClick.AddListener(OnSearchButtonClicked);
        }

        searchInputField.onSubmit.RemoveAllListeners();
        searchInputField.onSubmit.AddListener(OnSearchSubmit);

        if (GetTournamentListAPI.Instance != null)
        {
            // Subscribed here and removed in OnDisable, so fetch results are only handled while
            // this screen is active.
            GetTournamentListAPI.Instance.OnTournamentListFetched += HandleTournamentsFetched;
        }

        currentStartIndex = 0;
        nextIndex = 0;
        hasMoreItemsToLoad = true;
        isPageLoading = false;
        // Cleared so the SwitchTab call below is not skipped as a repeat of the same tab.
        hasInitialTournamentsLoaded = false;

        if (GameSessionManager.Instance.isGoToMytournament)
        {
            currentCategory = TournamentCategory.MyTournaments;
            SwitchTab(currentCategory);
            GameSessionManager.Instance.isGoToMytournament = false;
        }
        else if (GameSessionManager.Instance.isGoToUpcoming)
        {
            currentCategory = TournamentCategory.Upcoming;
            SwitchTab(currentCategory);
            GameSessionManager.Instance.isGoToUpcoming = false;
        }
        else if (GameSessionManager.Instance.isGoToLive)
        {
            currentCategory = TournamentCategory.Ongoing;
            SwitchTab(currentCategory);
            GameSessionManager.Instance.isGoToLive = false;
        }
        else
        {

            currentCategory = pendingCategory;
            SwitchTab(currentCategory);

            // The pending category is used up here; the next enable falls back to All unless
            // something sets it again.
            pendingCategory = TournamentCategory.All;
        }
    }

    /// <summary>
    /// Removes only the event and scroll subscriptions made in OnEnable. Tab, search and submit
    /// click listeners are replaced by RemoveAllListeners on the next enable.
    /// </summary>
    void OnDisable()
    {
        if (GetTournamentListAPI.Instance != null)
        {
            GetTournamentListAPI.Instance.OnTournamentListFetched -= HandleTournamentsFetched;
        }
        if (scrollRect != null)
        {
            scrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
        }
        if (searchListingscrollRect != null)
        {
            searchListingscrollRect.onValueChanged.RemoveListener(OnScrollValueChanged);
        }
    }

    /// <summary>
    /// Moves offsetMin.y and offsetMax.y together, so the panel slides without changing size. Each
    /// frame it moves by at most searchSlideSpeed * deltaTime until it is within 0.1 of the target,
    /// then snaps to the exact value. For example, at 60 fps it moves about 83 units per frame, so
    /// -1920 to 0 takes about 24 frames.
    /// </summary>
    private System.Collections.IEnumerator AnimateSearchPanel(float targetY, bool closeAfterAnimation = false)
    {
        while (Mathf.Abs(searchPanelParentRect.offsetMin.y - targetY) > 0.1f)
        {
            float newY = Mathf.MoveTowards(searchPanelParentRect.offsetMin.y, targetY, searchSlideSpeed * Time.deltaTime);
            searchPanelParentRect.offsetMin = new Vector2(searchPanelParentRect.offsetMin.x, newY);
            searchPanelParentRect.offsetMax = new Vector2(searchPanelParentRect.offsetMax.x, newY);
            yield return null;
        }

        searchPanelParentRect.offsetMin = new Vector2(searchPanelParentRect.offsetMin.x, targetY);
        searchPanelParentRect.offsetMax = new Vector2(searchPanelParentRect.offsetMax.x, targetY);

        // Closing path: hides the panel and empties the search list and search text, so the main
        // list is reloaded for currentCategory without a search filter.
        if (closeAfterAnimation)
        {
            searchInputFieldParent.SetActive(false);
            searchListingParent.SetActive(false);
            searchPanelParentRect.gameObject.SetActive(false);
            ClearSearchContainer();
            currentSearchText = "";

            currentStartIndex = 0;
            nextIndex = 0;
            hasMoreItemsToLoad = true;
            isPageLoading = false;
            ClearLayoutContainer();
            // searchSlideCoroutine is cleared even when the guard fails, so the panel can still be
            // opened again.
            if(!UiManager.Instance.GuardInternetConnection(() => RequestTournamentDataFromServer())) { searchSlideCoroutine = null; yield break; }
            RequestTournamentDataFromServer();
            searchSlideCoroutine = null;
        }
        else
        {
            // Opening path: hides the main list and focuses the input one frame later. The
            // placeholder is moved in sibling order and hidden while in search mode.
            scrollRect.gameObject.SetActive(false);
            StartCoroutine(FocusSearchField());
            if (noDataAvailableObject != null)
            {
                noDataAvailableObject.transform.SetSiblingIndex(5);
                noDataAvailableObject.SetActive(false);
            }
            searchSlideCoroutine = null;
        }
    }

    /// <summary>
    /// Blank or whitespace-only submits from the keyboard are ignored, while a click on the search
    /// button still goes through.
    /// </summary>
    private void OnSearchSubmit(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return;

        OnSearchButtonClicked();
    }
    /// <summary>
    /// Rebuilds the list from PlayerPrefs. A missing key returns "", which leaves the history empty
    /// instead of holding one blank entry.
    /// </summary>
    private void LoadSearchHistory()
    {
        searchHistoryList.Clear();
        string savedHistory = PlayerPrefs.GetString(SearchHistoryKey, "");

        if (!string.IsNullOrEmpty(savedHistory))
        {
            string[] historyArray = savedHistory.Split('|');
            searchHistoryList.AddRange(historyArray);
        }
    }

    /// <summary>
    /// An empty history deletes the key rather than saving "", so loading it produces no entries.
    /// </summary>
    private void SaveSearchHistory()
    {
        if (searchHistoryList.Count == 0)
        {
            PlayerPrefs.DeleteKey(SearchHistoryKey);
        }
        else
        {
            string joinedHistory = string.Join("|", searchHistoryList);
            PlayerPrefs.SetString(SearchHistoryKey, joinedHistory);
        }
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Moves the term to the front, using an exact, case-sensitive match to remove any older copy.
    /// With 10 entries, a new term makes 11 and the oldest is dropped; a repeated term keeps the
    /// count at 10, so nothing is dropped.
    /// </summary>
    private void AddSearchHistory(string searchText)
    {
        searchHistoryList.Remove(searchText);
        searchHistoryList.Insert(0, searchText);

        if (searchHistoryList.Count > PAGE_LENGTH)
        {
            searchHistoryList.RemoveAt(searchHistoryList.Count - 1);
        }

        SaveSearchHistory();
        RefreshSearchHistoryUI();
    }

    /// <summary>
    /// The header and clear button show only when there is history. A running layout pass is
    /// stopped so two rebuilds cannot interleave in the same container.
    /// </summary>
    private void RefreshSearchHistoryUI()
    {
        if (clearHistoryButtonObject != null)
            clearHistoryButtonObject.SetActive(searchHistoryList.Count > 0);

        if (recentHistoryTitleObject != null)
            recentHistoryTitleObject.SetActive(searchHistoryList.Count > 0);

        if (historyRoutine != null)
        {
            StopCoroutine(historyRoutine);
        }
        historyRoutine = StartCoroutine(ExecuteDeferredRowWrappingLayout());
    }

    /// <summary>
    /// Lays out history cards in rows that wrap, keeping the content transparent while building.
    /// Each card is added to the current row, sized after a frame, then measured. If it does not
    /// fit and is not the row's first card, it moves to a new row. Example with width 1000 and
    /// spacing 15: cards of 400, 400 and 300 give totals of 400 and then 815; the third card would
    /// reach 1130, so it starts a new row at 300.
    /// </summary>
    private IEnumerator ExecuteDeferredRowWrappingLayout()
    {
        CanvasGroup canvasGroup = searchHistoryContent.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
            canvasGroup = searchHistoryContent.gameObject.AddComponent<CanvasGroup>();

        canvasGroup.alpha = 0f; 

        foreach (Transform child in searchHistoryContent)
        {
            Destroy(child.gameObject);
        }

        if (searchHistoryList.Count == 0)
        {
            canvasGroup.alpha = 1f;
            yield break;
        }

        RectTransform contentParentRect = searchHistoryContent.GetComponent<RectTransform>();
        LayoutRebuilder.ForceRebuildLayoutImmediate(contentParentRect);

        float maxAvailableWidth = contentParentRect.rect.width;
        // Falls back to 1080 when the container has no resolved width yet.
        if (maxAvailableWidth <= 0) maxAvailableWidth = 1080f;

        Transform activeRowContainer = null;
        float currentLineAccumulatedWidth = 0f;

        for (int i = 0; i < searchHistoryList.Count; i++)
        {
            string historyText = searchHistoryList[i];

            if (activeRowContainer == null)
            {
                GameObject newRow = Instantiate(searchHistoryRowPrefab, searchHistoryContent, false);
                newRow.SetActive(true);
                activeRowContainer = newRow.transform;
            }

            GameObject cardObj = Instantiate(searchHistoryCardPrefab, activeRowContainer, false);
            cardObj.SetActive(true);

            // The label is read from the card's second child. Text longer than 20 characters is
            // cut to 20 plus "...", but clicking still searches with the full text.
            TextMeshProUGUI cardTMP = cardObj.transform.GetChild(1).GetComponent<TextMeshProUGUI>();
            if (cardTMP != null)
            {
                cardTMP.text = historyText.Length > 20 ? historyText.Substring(0, 20) + "..." : historyText;
            }

            Button cardBtn = cardObj.GetComponent<Button>();
            if (cardBtn != null)
            {
                // A per-card copy, so each click handler keeps its own text.
                string selectedText = historyText;
                cardBtn.onClick.RemoveAllListeners();
                cardBtn.onClick.AddListener(() => OnHistoryItemClicked(selectedText));
            }

            // Waits for the frame to end so the new card's text and layout exist before its
            // preferred width is measured.
            yield return new WaitForEndOfFrame();

            RectTransform rowContentRect = activeRowContainer.GetComponent<RectTransform>();
            RectTransform cardRect = cardObj.GetComponent<RectTransform>();
            LayoutRebuilder.ForceRebuildLayoutImmediate(cardRect);
            LayoutRebuilder.ForceRebuildLayoutImmediate(rowContentRect);

            float requiredCardWidth = LayoutUtility.GetPreferredWidth(cardRect);
            // A row holding only this card is its first. Such a card is never moved, even if it is
            // wider than the row, so rows cannot be left empty.
            bool isFirstInRow = activeRowContainer.childCount == 1;
            float effectiveSpacing = isFirstInRow ? 0f : cardSpacingX;

            if (!isFirstInRow && (currentLineAccumulatedWidth + requiredCardWidth + effectiveSpacing) > maxAvailableWidth)
            {
                GameObject nextRow = Instantiate(searchHistoryRowPrefab, searchHistoryContent, false);
                nextRow.SetActive(true);
                activeRowContainer = nextRow.transform;

                cardObj.transform.SetParent(activeRowContainer, false);
                // The new row's running width starts at this card's width, with no spacing before
                // it.
                currentLineAccumulatedWidth = requiredCardWidth;

                LayoutRebuilder.ForceRebuildLayoutImmediate(activeRowContainer.GetComponent<RectTransform>());
            }
            else
            {
                currentLineAccumulatedWidth += requiredCardWidth + effectiveSpacing;
            }
        }

        LayoutRebuilder.ForceRebuildLayoutImmediate(contentParentRect);
        
        canvasGroup.alpha = 1f;
    }

    /// <summary>
    /// Stops any running layout pass first, so it cannot add cards after the purge. It then deletes
    /// the stored key and removes the existing cards and header.
    /// </summary>
    public void ClearAllSearchHistory()
    {
        Debug.Log("[History System] Clear All button clicked. Purging cached text data elements.");
        if (historyRoutine != null)
        {
            StopCoroutine(historyRoutine);
        }

        searchHistoryList.Clear(); 

        PlayerPrefs.DeleteKey(SearchHistoryKey);
        PlayerPrefs.Save();

        foreach (Transform child in searchHistoryContent)
        {
            Destroy(child.gameObject);
        }

        if (clearHistoryButtonObject != null)
            clearHistoryButtonObject.SetActive(false);

        if (recentHistoryTitleObject != null)
            recentHistoryTitleObject.SetActive(false);

        LayoutRebuilder.ForceRebuildLayoutImmediate(searchHistoryContent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Puts the full stored text in the input and runs the normal search path, which also moves
    /// this entry back to the front of the history.
    /// </summary>
    private void OnHistoryItemClicked(string searchText)
    {
        searchInputField.text = searchText;
        OnSearchButtonClicked();
    }

#endregion
    /// <summary>
    /// An empty list saves "", which LoadFavourites treats as no favourites.
    /// </summary>
    void SaveFavourites()
    {
        string joined = string.Join(",", favouriteTournamentIds);
        PlayerPrefs.SetString(FavouriteKey, joined);
        PlayerPrefs.Save();
    }
    void LoadFavourites()
    {
        favouriteTournamentIds.Clear();
        string saved = PlayerPrefs.GetString(FavouriteKey, "");
        if (!string.IsNullOrEmpty(saved))
        {
            string[] ids = saved.Split(',');
            favouriteTournamentIds.AddRange(ids);
        }

        Debug.Log("Loaded Favourite Count : " + favouriteTournamentIds.Count);
    }
    /// <summary>
    /// Stores the trimmed text, which later requests send as their search filter. Empty text clears
    /// both lists and resets paging without making a request. Otherwise a search starts 0.5 s
    /// later, and each new call restarts that wait, so only the last value in a burst is searched.
    /// </summary>
    public void OnSearchValueChanged(string searchText)
    {
        Debug.Log("OnSearchValueChanged");
        currentSearchText = searchText.Trim();

        if (string.IsNullOrEmpty(currentSearchText))
        {
            ToggleEmptyStatePlaceholder(false);
            ClearSearchContainer();
            currentStartIndex = 0;
            nextIndex = 0;
            hasMoreItemsToLoad = true;
            isPageLoading = false;

            ClearLayoutContainer();
            return;
        }
        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
        }
        Debug.Log("SearchDelayCoroutine");
        searchCoroutine = StartCoroutine(SearchDelayCoroutine());
    }

    public void BackButtonForTeamRestrictPopup()
    {
        teamRegisterRestrictPopup.SetActive(false);
    }

    /// <summary>
    /// ClearSearchContainer increments listGeneration, so any card population still running for an
    /// earlier query stops.
    /// </summary>
    private IEnumerator SearchDelayCoroutine()
    {
        yield return new WaitForSeconds(0.5f);


        ToggleEmptyStatePlaceholder(false);
        ClearSearchContainer();
        currentStartIndex = 0;
        nextIndex = 0;
        hasMoreItemsToLoad = true;
        isPageLoading = false;
        RequestTournamentDataFromServer();
    }

    /// <summary>
    /// Ignored while a slide is running. Otherwise it shows the panel at the closed position and
    /// slides it up. The close button is locked for the delay so it cannot be pressed right after
    /// opening.
    /// </summary>
    public void SearchIconClick()
    {
        if (searchSlideCoroutine != null)
        {
            Debug.Log("[SearchPanel] Open button clicked during animation, ignoring");
            return;
        }
        noDataAvailableObject.SetActive(false);
        loadingScreen.SetActive(false);
        searchPanelParentRect.gameObject.SetActive(true);
        searchInputFieldParent.SetActive(true);
        searchPanelParentRect.anchoredPosition = new Vector2(searchPanelParentRect.anchoredPosition.x, searchCloseY);

        float targetY = searchOpenY;
        // When the CanvasScaler matches width fully (matchWidthOrHeight at 0), the panel slides to
        // 0 instead of searchOpenY.
        if (canvasScaler != null && Mathf.Approximately(canvasScaler.matchWidthOrHeight, 0f))
        {
            targetY = 0f;
        }

        searchSlideCoroutine = StartCoroutine(AnimateSearchPanel(targetY));
        searchTextContentParent.SetActive(true);
        isSearchMode = true;
        RefreshSearchHistoryUI();
        LockButtonInteractable(searchPanelCloseButton, ref closeButtonInteractableCoroutine);
    }

    /// <summary>
    /// Waits one frame after the panel appears before activating and selecting the field.
    /// </summary>
    private IEnumerator FocusSearchField()
    {
        yield return null;
        searchInputField.interactable = true;
        searchInputField.ActivateInputField();
        searchInputField.Select();
    }
    /// <summary>
    /// Ignored while a slide is running. Otherwise it returns to the list view, starts the closing
    /// slide, and clears the query; the closing slide then reloads the list. The search button is
    /// locked afterwards for the same delay.
    /// </summary>
    public void SearchPanelCloseBtnClick()
    {
        if (searchSlideCoroutine != null)
        {
            Debug.Log("[SearchPanel] Close button clicked during animation, ignoring");
            return;
        }
        ToggleEmptyStatePlaceholder(false);
        isSearching = true;
        isSearchMode = false;
        scrollRect.gameObject.SetActive(true);
        searchTextContentParent.SetActive(false);
        searchSlideCoroutine = StartCoroutine(AnimateSearchPanel(searchCloseY, true));
        searchInputField.text = "";

        if (noDataAvailableObject != null)
        {
            noDataAvailableObject.transform.SetSiblingIndex(4); 
            noDataAvailableObject.SetActive(false);
        }

        LockButtonInteractable(searchButton, ref searchButtonInteractableCoroutine);
    }

    /// <summary>
    /// Uses a ref parameter so the matching tracking field is updated. Calling it again restarts
    /// the delay instead of running a second timer.
    /// </summary>
    private void LockButtonInteractable(Button button, ref Coroutine trackingCoroutine)
    {
        if (button == null)
        {
            return;
        }

        button.interactable = false;

        if (trackingCoroutine != null)
        {
            StopCoroutine(trackingCoroutine);
        }

        trackingCoroutine = StartCoroutine(EnableButtonAfterDelay(button));
    }

    /// <summary>
    /// After the delay, re-enables the button and clears whichever tracking field belongs to it, so
    /// the next lock starts cleanly.
    /// </summary>
    private IEnumerator EnableButtonAfterDelay(Button button)
    {
        yield return new WaitForSeconds(searchButtonInteractableDelay);
        if (button != null)
        {
            button.interactable = true;
        }
        if (button == searchButton)
        {
            searchButtonInteractableCoroutine = null;
        }
        else if (button == searchPanelCloseButton)
        {
            closeButtonInteractableCoroutine = null;
        }
    }
    /// <summary>
    /// Increments listGeneration before destroying results, so card population for the old query
    /// stops.
    /// </summary>
    private void ClearSearchContainer()
    {
        listGeneration++;
        foreach (Transform child in searchListingContent)
        {
            Destroy(child.gameObject);
        }
    }
    /// <summary>
    /// Needs a connection, and is retried through the guard's callback otherwise. The search
    /// results view is shown and history hidden before the query runs.
    /// </summary>
    public void OnSearchButtonClicked()
    {
        if(!UiManager.Instance.GuardInternetConnection(() => OnSearchButtonClicked())) return;
        Debug.Log("onsearchclicked");
        searchListingParent.SetActive(true);
        searchTextContentParent.SetActive(false);
        string query = searchInputField.text.Trim();

        if (string.IsNullOrEmpty(query))
        {
            ToggleEmptyStatePlaceholder(true);
        }

        if (!string.IsNullOrEmpty(query))
        {
            Debug.Log("AddSearchHistory");
            // Only non-empty queries enter the history, and before the request starts, so the
            // history updates even if the fetch fails.
            AddSearchHistory(query);
        }

        OnSearchValueChanged(query);
    }

    /// <summary>
    /// Does nothing when the same tab is selected again after the first load. Otherwise it locks
    /// the tabs, resets paging, updates the selected visuals, clears the main list, and requests
    /// page 0 for the new category.
    /// </summary>
    public void SwitchTab(TournamentCategory selectedCategory)
    {
        if (hasInitialTournamentsLoaded && selectedCategory == currentCategory)
        {
            Debug.Log("Same tab selected again. Skipping tournament list reload.");
            return;
        }

        LockTabButtons();

        currentCategory = selectedCategory;
        hasInitialTournamentsLoaded = true;
        currentStartIndex = 0;
        nextIndex = 0;
        hasMoreItemsToLoad = true;
        isPageLoading = false;

        foreach (TabUI customTab in tabs)
        {
            bool isActive = (customTab.category == selectedCategory);
            if (customTab.selectedObject != null)
            {
                customTab.selectedObject.SetActive(isActive);
            }
            if (customTab.unselectedObject != null)
            {
                customTab.unselectedObject.SetActive(!isActive);
            }
        }

        ClearLayoutContainer();

        RequestTournamentDataFromServer();
    }
    /// <summary>
    /// Does nothing while a page is already loading. If the API is missing, it unlocks the tabs so
    /// they do not stay disabled until the timeout.
    /// </summary>
    public void RequestTournamentDataFromServer()
    {
        Debug.Log("RequestTournamentDataFromServer");
        if (isPageLoading)
        {
            Debug.Log("Already loading...");
            return;
        }

        if (GetTournamentListAPI.Instance == null)
        {
            UnlockTabButtons();
            return;
        }

        isPageLoading = true;

        // A start index of 0 marks the first page. That flag goes to the API and also suppresses
        // the bottom loading indicator.
        bool isFirstPage = (currentStartIndex == 0);
        if (!isFirstPage && loadingIndicatorPrefab != null && activeLoadingIndicatorInstance == null)
        {
            activeLoadingIndicatorInstance = Instantiate(loadingIndicatorPrefab, itemContainer);
        }

        string filterState = "all";
        string filterMode = "";
        bool getMyTournaments = false;
        string overridePublishState = "";

        bool useOverrides = false;
        // Category to request: All, Ongoing, Upcoming and Past send publish state "published" with
        // their own state string. MyTournaments sets getMyTournaments with state "mytournament".
        // Offline sends an empty state with mode "offline". MyFavourite sends "favorite". All of
        // them set useOverrides.
        if (currentCategory == TournamentCategory.All)
        {
            useOverrides = true;
            overridePublishState = "published";
            filterState = "all";
        }
        else if (currentCategory == TournamentCategory.Ongoing)
        {
            useOverrides = true;
            overridePublishState = "published";
            filterState = "ongoing";
        }
        else if (currentCategory == TournamentCategory.Upcoming)
        {
            useOverrides = true;
            overridePublishState = "published";
            filterState = "upcoming";
        }
        else if (currentCategory == TournamentCategory.Past)
        {
            useOverrides = true;
            overridePublishState = "published";
            filterState = "past";
        }
        else if (currentCategory == TournamentCategory.MyTournaments)
        {
            useOverrides = true;
            getMyTournaments = true;
            filterState = "mytournament";
        }
        else if (currentCategory == TournamentCategory.Offline)
        {
            useOverrides = true;
            getMyTournaments = false;
            filterState = "";
            filterMode = "offline";
        }
        else if (currentCategory == TournamentCategory.MyFavourite)
        {
            useOverrides = true;
            getMyTournaments = false;
            overridePublishState = "";
            filterState = "favorite";
        }

        // An empty user ID is sent when there is no session manager.
        string safeUserID = GameSessionManager.Instance != null ? GameSessionManager.Instance.userID : "";

        GetTournamentListAPI.Instance.APIForTournamentList(
            useOverrides,
            filterState,
            currentStartIndex,
            PAGE_LENGTH,
            currentSearchText,
            getMyTournaments,
            safeUserID,
            "",
            overridePublishState,
            isFirstPage,
            filterMode
        );
    }

    /// <summary>
    /// Ignores ids that are already favourites, and saves right away after a change.
    /// </summary>
    public void AddToFavourite(GameData.TournamentDataItem item)
    {
        if (!favouriteTournamentIds.Contains(item.id))
        {
            favouriteTournamentIds.Add(item.id);
            SaveFavourites();
            Debug.Log("Added Favourite Tournament : " + item.id);
        }
    }

    public void RemoveFromFavourite(string tournamentId)
    {
        if (favouriteTournamentIds.Contains(tournamentId))
        {
            favouriteTournamentIds.Remove(tournamentId);
            SaveFavourites();
            Debug.Log("Removed Favourite Tournament : " + tournamentId);
        }
    }

    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }

    /// <summary>
    /// Unlocks the tabs and removes the page indicator on every result. A failure shows the
    /// placeholder only for the first page, so a failed later page keeps the existing cards and
    /// leaves hasMoreItemsToLoad true, and scrolling can retry.
    /// </summary>
    private void HandleTournamentsFetched(bool isSuccess)
    {
        Debug.Log("HandleTournamentsFetched");
        UnlockTabButtons();
        if (activeLoadingIndicatorInstance != null)
        {
            Destroy(activeLoadingIndicatorInstance);
            activeLoadingIndicatorInstance = null;
        }

        if (!isSuccess || GameData.Instance.currentTournamentsData == null)
        {
            isPageLoading = false;
            if (currentStartIndex == 0)
            {
                ToggleEmptyStatePlaceholder(true);
            }
            return;
        }

        GameData.TournamentListResponse freshApiData = GameData.Instance.currentTournamentsData;

        // An empty page ends paging and shows the placeholder, whatever page was requested.
        if (freshApiData.data == null || freshApiData.data.tournament_data == null || freshApiData.data.tournament_data.Count == 0)
        {
            isPageLoading = false;
            hasMoreItemsToLoad = false;

            ToggleEmptyStatePlaceholder(true);

            return;
        }

        ToggleEmptyStatePlaceholder(false);

        // The first page replaces the container's contents, because population only appends.
        if (currentStartIndex == 0)
        {
            Transform destroyTarget = isSearchMode ? searchListingContent : itemContainer;
            foreach (Transform child in destroyTarget)
            {
                Destroy(child.gameObject);
            }
        }

        // Passes the current mode and generation, so the coroutine fills the list that was active
        // when the results arrived.
        StartCoroutine(PopulateTournamentCardsRoutine(freshApiData, isSearchMode, listGeneration));
    }

    /// <summary>
    /// Adds one card per entry to the chosen container, then advances paging. The generation checks
    /// stop it without touching paging if a clear happened in the meantime.
    /// </summary>
    private IEnumerator PopulateTournamentCardsRoutine(GameData.TournamentListResponse response, bool populateSearchMode, int startGeneration)
    {
        var tournamentEntries = response.data.tournament_data;

        Transform targetContainer = populateSearchMode ? searchListingContent : itemContainer;

        // Re-enables the main list's layout group, which ClearLayoutContainer turned off. This
        // happens even when the cards go to the search list.
        var verticalLayoutGroup = itemContainer.GetComponent<VerticalLayoutGroup>();
        if (verticalLayoutGroup != null)
        {
            verticalLayoutGroup.enabled = true;
        }

        foreach (var entry in tournamentEntries)
        {
            if (listGeneration != startGeneration)
            {
                yield break;
            }

            GameObject cardInstance = Instantiate(tournamentItemPrefab, targetContainer);
            TournamentListingUIScript listingItem = cardInstance.GetComponent<TournamentListingUIScript>();

            if (listingItem != null)
            {
                listingItem.SetupTournamentPrefabData(entry);
            }
        }

        if (listGeneration != startGeneration)
        {
            yield break;
        }

        if (response.next_index.HasValue)
        {
            nextIndex = response.next_index.Value;
        }
        else
        {
            // Without a next_index, the start index stays the same, and the check below reads that
            // as the end of the list.
            nextIndex = currentStartIndex;
        }

        // Paging ends on a short page, a next index at or past total_count, or no progress. For
        // example, with total 25: pages of 10 from 0 and 10 advance to 20, then 5 entries end it.
        if (tournamentEntries.Count < PAGE_LENGTH || nextIndex >= response.total_count || nextIndex == currentStartIndex)
        {
            hasMoreItemsToLoad = false;
        }
        else
        {
            currentStartIndex = nextIndex;
        }

        isPageLoading = false;
    }

    /// <summary>
    /// Fires for both scroll views. It requests the next page when the view is within the bottom
    /// 10% (normalized y at or below 0.1) and no load is running.
    /// </summary>
    private void OnScrollValueChanged(Vector2 scrollNormalizedPos)
    {
        if (isPageLoading || !hasMoreItemsToLoad)
        {
            return;
        }

        if (scrollNormalizedPos.y <= 0.1f)
        {
            if(!UiManager.Instance.GuardInternetConnection(() => RequestTournamentDataFromServer())) return;
                RequestTournamentDataFromServer();
        }
    }

    /// <summary>
    /// The message is only updated when showing, so hiding keeps the last text.
    /// </summary>
    private void ToggleEmptyStatePlaceholder(bool showNoData)
    {
        if (noDataAvailableObject != null)
        {
            noDataAvailableObject.SetActive(showNoData);
        }

        if (showNoData && noDataAvailableText != null)
        {
            noDataAvailableText.text = GetNoDataMessageForCategory(currentCategory);
        }
    }

    /// <summary>
    /// All and any other category fall through to the generic message.
    /// </summary>
    private string GetNoDataMessageForCategory(TournamentCategory category)
    {
        switch (category)
        {
            case TournamentCategory.Ongoing: return "No Live Tournament Available";
            case TournamentCategory.Upcoming: return "No Upcoming Tournament Available";
            case TournamentCategory.Past: return "No Past Tournament Available";
            case TournamentCategory.MyTournaments: return "No My Tournaments Available";
            case TournamentCategory.Offline: return "No Offline Tournament Available";
            case TournamentCategory.MyFavourite: return "No Favourite Tournament Available";
            default: return "No Tournament Available";
        }
    }

    private void SetTabButtonsInteractable(bool interactable)
    {
        foreach (TabUI customTab in tabs)
        {
            if (customTab.tabButton != null)
            {
                customTab.tabButton.interactable = interactable;
            }
        }
    }

    /// <summary>
    /// Disables every tab and restarts the timeout, so a quick second switch gets a full timeout
    /// again.
    /// </summary>
    private void LockTabButtons()
    {
        SetTabButtonsInteractable(false);
        if (tabSwitchLockCoroutine != null)
        {
            StopCoroutine(tabSwitchLockCoroutine);
        }
        tabSwitchLockCoroutine = StartCoroutine(TabSwitchLockTimeoutRoutine());
    }

    private void UnlockTabButtons()
    {
        if (tabSwitchLockCoroutine != null)
        {
            StopCoroutine(tabSwitchLockCoroutine);
            tabSwitchLockCoroutine = null;
        }
        SetTabButtonsInteractable(true);
    }

    /// <summary>
    /// Re-enables tabs if no fetch result arrived within tabSwitchLockTimeout seconds.
    /// </summary>
    private IEnumerator TabSwitchLockTimeoutRoutine()
    {
        yield return new WaitForSeconds(tabSwitchLockTimeout);
        tabSwitchLockCoroutine = null;
        SetTabButtonsInteractable(true);
    }

    /// <summary>
    /// Increments listGeneration before the null check, so stale population stops even without a
    /// container. The layout group is disabled while children are removed;
    /// PopulateTournamentCardsRoutine turns it back on.
    /// </summary>
    private void ClearLayoutContainer()
    {
        listGeneration++;
        if (itemContainer == null)
            return;

        if (activeLoadingIndicatorInstance != null)
        {
            Destroy(activeLoadingIndicatorInstance);
            activeLoadingIndicatorInstance = null;
        }

        VerticalLayoutGroup vlg = itemContainer.GetComponent<VerticalLayoutGroup>();
        if (vlg != null)
        {
            vlg.enabled = false;
        }

        foreach (Transform child in itemContainer)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// TMP_InputField drops a character when this returns '\0'. The added character is rejected if
    /// its Unicode category is OtherSymbol, Surrogate or a combining mark, or if its code falls in
    /// one of the listed ranges. Otherwise it is returned unchanged.
    /// </summary>
    private char ValidateFullName(string text, int charIndex, char addedChar)
    {
        UnicodeCategory category = char.GetUnicodeCategory(addedChar);

        if (category == UnicodeCategory.OtherSymbol ||
            category == UnicodeCategory.Surrogate ||
            category == UnicodeCategory.NonSpacingMark ||
            category == UnicodeCategory.EnclosingMark)
        {
            return '\0';
        }

        int codePoint = addedChar;
        if ((codePoint >= 0x200D && codePoint <= 0x200F) ||
            (codePoint >= 0xFE00 && codePoint <= 0xFE0F) ||
            (codePoint >= 0x1F000 && codePoint <= 0x1FAFF) ||
            (codePoint >= 0x2600 && codePoint <= 0x27BF))
        {
            return '\0';
        }

        return addedChar;
    }

    private void RemoveEmoji(string value)
    {
        string pattern = @"[\uD800-\uDBFF][\uDC00-\uDFFF]|" +
                         @"[\u2600-\u27BF]|" +
                         @"[\uFE00-\uFE0F]|" +
                         @"\u200D";

        string cleanValue = Regex.Replace(value, pattern, "");

        if (cleanValue != value)
        {
            searchInputField.text = cleanValue;
            searchInputField.caretPosition = cleanValue.Length;
        }
    }
}
