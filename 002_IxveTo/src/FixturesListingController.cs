/*
 * Drives a fixtures list screen that runs in two modes: a full screen with search and a
 * my-fixtures filter, and a small embedded panel that shows the session tournament's fixtures.
 * Requests go out through FixturesListingAPIController with a start index, tournament id, user
 * filter and search key. The response is read from GameData.Instance.getFixturesResponse, and a
 * success callback calls LoadFixturesFromGameData, which rebuilds or appends fixture cells. Paging
 * state (startIndex, hasMoreData, isPagination, isLoading) is shared by the scroll handler,
 * search, filter toggle and tournament selection, and each of them resets it before a fresh
 * request. The same component also runs a participants popup and a team-mode confirm-player popup,
 * navigates to profile, check-in and post-match screens, and saves the scroll position on disable
 * so a later reload can restore it.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System.Globalization;
using UnityEngine.InputSystem;
using UnityEngine.EventSystems;

/// <summary>
/// Instance is set in Awake, so when a full screen and a small panel both exist, static callers
/// reach whichever copy ran Awake last.
/// </summary>
public class FixturesListingController : MonoBehaviour
{
    /// <summary>
    /// The mode switch. When true, Start skips search and my-fixtures wiring, OnEnable loads the
    /// session's tournament, paging uses the small-screen API, and Update hides or shows the panel
    /// as sibling tabs change.
    /// </summary>
    [Header("Small Fixtures Screen")]
    public bool isSmallFixturesScreen = false;

    /// <summary>
    /// Passed inverted to SetData for small-screen cells, so the default true turns off the cell
    /// highlight there.
    /// </summary>
    public bool disableSmallScreenHighlight = true;
    /// <summary>
    /// Also passed inverted to SetData, so the default true hides each small-screen cell's
    /// three-dot button.
    /// </summary>
    public bool disableSmallScreenThreeDot = true;

    /// <summary>
    /// The root that HideFixturesPanelOnly deactivates on the small screen while the participants
    /// or winners panel is active; Update reactivates it once the view-info panel shows.
    /// </summary>
    [Header("Auto Hide Fixtures Panel")]
    public GameObject fixturesPanelRoot;
    public GameObject participantsPanel;
    public GameObject winnersPanel;
    public GameObject viewInfoPanel;

    /// <summary>
    /// A latch that makes Update hide the panel once per tab switch instead of every frame, and
    /// reshow it only after it was hidden.
    /// </summary>
    private bool fixturesHiddenByOtherTab = false;

    /// <summary>
    /// optionsPopup is closed by Update when a press lands outside it; the close area below handles
    /// per-cell popups separately.
    /// </summary>
    [Header("Popup")]
    public GameObject optionsPopup;
    public GameObject fixturePopupCloseArea;

    /// <summary>
    /// Holds the cell whose popUpBG is open. Tapping the close area, enabling or disabling the
    /// screen turns that popup off and forgets the cell.
    /// </summary>
    private FixtureCellUI currentlyOpenedFixtureCell;

    /// <summary>
    /// The participants popup list is filtered locally from the fixture's match_participants;
    /// search here never calls the API.
    /// </summary>
    [HeaderAttribute("Participants Popup")]
    public GameObject participantsPopup;
    public Button participantsPopupCloseButton;
    public GameObject participantCellPrefab;
    public Transform participantContentParent;
    public GameObject noParticipantsFoundObject;
    public TMP_InputField participantsSearchInput;
    public Button participantsSearchCancelButton;
    public GameObject profileScreenParent;

    /// <summary>
    /// The fixture whose participants fill the popup. Each search keystroke re-filters this list,
    /// and closing the popup sets it to null.
    /// </summary>
    private GameData.MatchListingData currentParticipantsFixtureData;

    [Header("Buttons")]
    public Button threeDotButton;

    [Header("Search")]
    public TMP_InputField searchInputField;
    public Button searchCancelButton;
    public TextMeshProUGUI searchPlaceholderText;

    [Header("My Fixture")]
    public Button myFixturesButton;
    /// <summary>
    /// Sent as the user filter with every full-screen request. OnClickMyFixtures toggles it. A
    /// first open, a tournament change and ResetMyFixtureFilter set it to false, but a re-enable of
    /// the full screen keeps it.
    /// </summary>
    private bool filterByUser = false;
    public GameObject myFixturesTickMark;

    [Header("Instantiation")]
    public GameObject fixtureCellPrefab;
    public Transform fixtureContentParent;

    [Header("Scroll")]
    public ScrollRect fixtureScrollRect;

    [Header("Pagination")]
    public bool isLoading = false;

    private int pageLength = 10;
    /// <summary>
    /// The offset sent with each request. It is 0 for a fresh list, and LoadNextPage sets it from
    /// the response's next_index. LoadFixturesFromGameData also uses it as the count of res.data
    /// entries already shown when appending a page.
    /// </summary>
    private int startIndex = 0;

    /// <summary>
    /// Set to false when the loaded cell count reaches total_length or the response has no
    /// next_index; while it is false, OnScroll requests no pages.
    /// </summary>
    private bool hasMoreData = true;
    /// <summary>
    /// True while the pending request is a next page, which tells LoadFixturesFromGameData to keep
    /// existing cells and skip data already shown. Fresh loads set it to false and clear the list
    /// first.
    /// </summary>
    public bool isPagination = false;

    [Header("Loading Prefab")]
    public GameObject loadingPrefab;

    /// <summary>
    /// The inline loader placed at the end of the list during paging. It is destroyed when a
    /// response arrives, when loaders are force stopped, or by ClearFixtures along with the other
    /// children.
    /// </summary>
    private GameObject currentLoadingObj;

    [Header("No Data")]
    public GameObject noFixturesFoundPanel;

    [Header("Table Loader")]
    public GameObject loadingScreenParent;

    /// <summary>
    /// Set after the first successful render. Later refreshes show loadingScreenParent over the
    /// table only when it is true, and it gates both the same-tournament skip and the small-screen
    /// scroll restore.
    /// </summary>
    public bool hasInitialFixturesLoaded = false;

    /// <summary>
    /// Tracks, per (stage_id, group_id), whether every window round rendered so far has completed
    /// attempts. Only ClearFixtures empties it, so it carries over across appended pages but
    /// restarts on each fresh list.
    /// </summary>
    private readonly Dictionary<(string stage, string group), bool> roundTrackAllPriorRoundsCompleted = new();

    /// <summary>
    /// An empty value means no tournament is selected. The load, filter, search and paging paths
    /// then show the empty state or stop instead of calling the API.
    /// </summary>
    private string tournamentID = "";
    private string currentTournamentMode = "";
    private string searchKey = "";

    /// <summary>
    /// The vertical normalized position (1 is the top, 0 the bottom) captured in OnDisable and
    /// reapplied after the next load when restoreScrollOnNextLoad is set.
    /// </summary>
    private float savedFixturesScrollPosition = 1f;
    /// <summary>
    /// The pending search debounce. Each keystroke stops it and starts a new one, so only the last
    /// value typed within one second triggers a request.
    /// </summary>
    private Coroutine searchCoroutine;
    /// <summary>
    /// Guards small-screen responses. If a reply arrives after the panel was closed or disabled,
    /// both the callback and LoadFixturesFromGameData discard it instead of drawing cells.
    /// </summary>
    private bool smallFixturesPanelActive = false;
    public PostMatchSheetUI postMatchScreen;
    public GameData.TournamentDataItem selectedTournament;

    public static FixturesListingController Instance { get; private set; }

    [Header("Confirm Player Popup (Team Mode)")]
    public GameObject confirmPlayerPopup;
    public Transform  confirmPlayerContentParent;
    public GameObject confirmPlayerCellPrefab;

    private GameData.MatchListingData confirmPlayerFixture;

    [Header("New Dropdown Link Reference")]
    public TournamentSearchDropdownHandler searchDropdownHandler;
    /// <summary>
    /// Marks that the screen has been opened before. For the full screen, later enables take the
    /// refresh branch in OnEnable, which keeps the tournament and filter and restores the scroll.
    /// </summary>
    private bool hasLoadedOnce = false;
    /// <summary>
    /// Read by the next LoadFixturesFromGameData. It stops the jump to the top, and after a
    /// successful render it starts RestoreFixturesScrollPosition. Empty or discarded responses just
    /// clear it.
    /// </summary>
    private bool restoreScrollOnNextLoad = false;

    public ViewResultScript resultScript;

    private void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Has two paths. Re-enabling the full screen after an earlier open clears the search, keeps
    /// the tournament and my-fixtures choice, resets paging and reloads with scroll restore. Any
    /// other enable (the first full-screen open or any small-screen open) wipes state, search and
    /// filter. The small screen then loads the session's tournament, while the full screen shows
    /// its table loader and waits for a tournament pick.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("FIXTURES SCREEN ENABLED");
        Debug.Log("OnEnable filterByUser = " + filterByUser);

        CloseAllFixturePopups();

        // Computed before ResetFixtureState empties tournamentID, because it compares the previous
        // id with the session's current one. It is true only when the small panel reopens on the
        // same tournament after a completed load.
        bool smallScreenSameTournamentAsBefore =
            isSmallFixturesScreen &&
            hasInitialFixturesLoaded &&
            tournamentID == GameSessionManager.Instance.tournamentID;

        Debug.Log(
            "[ScrollFix] OnEnable start | " +
            "isSmallFixturesScreen=" + isSmallFixturesScreen + " " +
            "hasInitialFixturesLoaded=" + hasInitialFixturesLoaded + " " +
            "oldTournamentID=" + tournamentID + " " +
            "currentTournamentID=" + GameSessionManager.Instance.tournamentID + " " +
            "savedFixturesScrollPosition=" + savedFixturesScrollPosition + " " +
            "smallScreenSameTournamentAsBefore=" + smallScreenSameTournamentAsBefore + " " +
            "fixtureScrollRect.now=" + (fixtureScrollRect != null ? fixtureScrollRect.verticalNormalizedPosition.ToString() : "null")
        );

        if (!isSmallFixturesScreen && hasLoadedOnce)
        {
            Debug.Log("Returned from another screen. Refreshing fixtures.");

            // Set before the reload, so the first response keeps the previous scroll position
            // instead of snapping to the top.
            restoreScrollOnNextLoad = true;

            if (myFixturesTickMark != null)
            {
                myFixturesTickMark.SetActive(filterByUser);
            }

            // Search is cleared on return, but filterByUser is not; the tick mark above is
            // resynced to the kept filter.
            searchKey = "";

            if (searchInputField != null)
            {
                searchInputField.SetTextWithoutNotify("");
            }

            if (searchCancelButton != null)
            {
                searchCancelButton.gameObject.SetActive(false);
            }

            if (searchPlaceholderText != null)
            {
                searchPlaceholderText.gameObject.SetActive(true);
            }

            StartCoroutine(ResetSearchCaret());

            if (searchDropdownHandler != null)
            {
                // Removing before adding keeps exactly one subscription, however many times
                // OnEnable runs while the handler is still attached.
                searchDropdownHandler.OnTournamentSelected -= HandleTournamentSelectionCallback;
                searchDropdownHandler.OnTournamentSelected += HandleTournamentSelectionCallback;

            }

            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }

            // Paging restarts from offset 0 so the reload replaces the list instead of appending
            // to it.
            startIndex = 0;
            hasMoreData = true;
            isPagination = false;
            isLoading = false;

            if (loadingScreenParent != null)
            {
                // The table overlay appears over the old list only if content was shown before; a
                // screen that never rendered keeps it hidden.
                loadingScreenParent.SetActive(hasInitialFixturesLoaded);
            }

            // Triggers LoadFixturesForSelectedTournament() → APIFixturesListing() → data loads
            // → LoadFixturesFromGameData() → [ScrollFix] RestoreFixturesScrollPosition path below
            LoadFixturesForSelectedTournament();
            return;
        }

        // Set on every enable that takes this path, small screen included, although only the
        // full-screen branch above reads it.
        hasLoadedOnce = true;

        if (isSmallFixturesScreen)
        {
            smallFixturesPanelActive = true;
        }

        if (isSmallFixturesScreen)
        {
            // The small panel starts empty with no empty-state panel, so cells from an earlier
            // tournament never flash before the new response.
            ClearFixtures();
            SetNoFixturesPanel(false);

            // Clear old data before small screen open
            GameData.Instance.getFixturesResponse = null;

            ForceStopSmallFixturesLoader();
        }

        if (optionsPopup != null)
        {
            optionsPopup.SetActive(false);
        }

        // Empties tournamentID, the cells and the paging state, and raises the dropdown's static
        // reload flag, so a first open begins with no tournament selected.
        ResetFixtureState();

        filterByUser = false;

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(false);
        }

        // Reset so the first result after opening draws without the table overlay and is not
        // skipped by the same-tournament check.
        hasInitialFixturesLoaded = false;
        searchKey = "";

        if (searchDropdownHandler != null)
        {
            searchDropdownHandler.OnTournamentSelected -= HandleTournamentSelectionCallback;
            searchDropdownHandler.OnTournamentSelected += HandleTournamentSelectionCallback;

        }

        // A debounce still waiting from the last visit would otherwise fire a search after the
        // field was cleared.
        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }

        if (searchInputField != null)
        {
            // Removing and re-adding around the clear keeps a single OnSearchValueChanged listener
            // across repeated enables.
            searchInputField.onValueChanged.RemoveListener(OnSearchValueChanged);

            searchInputField.SetTextWithoutNotify("");

            if (searchCancelButton != null)
            {
                searchCancelButton.gameObject.SetActive(false);
            }

            if (searchPlaceholderText != null)
            {
                searchPlaceholderText.gameObject.SetActive(true);
            }

            // The caret reset waits a frame inside the coroutine, so the field has applied the
            // empty text first.
            StartCoroutine(ResetSearchCaret());

            searchInputField.onValueChanged.AddListener(OnSearchValueChanged);
        }

        // Always hide the main Fixtures loader on open.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }

        if (isSmallFixturesScreen)
        {
            // The small screen takes its tournament id and mode from the session, not from the
            // dropdown.
            tournamentID =
                GameSessionManager.Instance.tournamentID;

            currentTournamentMode =
            GameSessionManager.Instance.tournamentMode;

            // Restores scroll only when reopening on the same tournament; a different tournament
            // starts at the top.
            restoreScrollOnNextLoad = smallScreenSameTournamentAsBefore;

            Debug.Log(
                "[ScrollFix] Small-screen branch | " +
                "restoreScrollOnNextLoad=" + restoreScrollOnNextLoad + " " +
                "savedFixturesScrollPosition=" + savedFixturesScrollPosition
            );

            LoadFixturesForSmallScreen();
        }
        else
        {
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }

            // No request is made here; the full screen loads once
            // HandleTournamentSelectionCallback receives a tournament.
            ShowTableLoader();
        }
    }

    /// <summary>
    /// Wires listeners once per component. RemoveAllListeners before each AddListener keeps a
    /// single runtime listener per control. The scroll, participants and three-dot listeners are
    /// set in both modes; search, cancel, my-fixtures and close-area listeners are set only for the
    /// full screen.
    /// </summary>
    private void Start()
    {
        if (threeDotButton != null)
        {
            threeDotButton.onClick.RemoveAllListeners();

            threeDotButton.onClick.AddListener(
                TogglePopup
            );
        }

        if (participantsPopupCloseButton != null)
        {
            participantsPopupCloseButton.onClick.RemoveAllListeners();

            participantsPopupCloseButton.onClick.AddListener(
                CloseParticipantsPopup
            );

        }

        if (participantsSearchInput != null)
        {
            participantsSearchInput.onValueChanged.RemoveAllListeners();

            participantsSearchInput.onValueChanged.AddListener(
                OnParticipantsSearchChanged
            );

        }

        if (participantsSearchCancelButton != null)
        {
            participantsSearchCancelButton.onClick.RemoveAllListeners();

            participantsSearchCancelButton.onClick.AddListener(
                OnClickParticipantsSearchCancel
            );

        }

        if (fixtureScrollRect != null)
        {
            fixtureScrollRect.onValueChanged.RemoveAllListeners();

            // OnScroll runs on every scroll change and decides on its own whether to request the
            // next page.
            fixtureScrollRect.onValueChanged.AddListener(OnScroll);
        }

        // Returning here also leaves the close area's button without a listener on the small
        // screen.
        if (isSmallFixturesScreen)
        {
            // Small fixtures panel:
            // No search/filter button listeners
            return;
        }

        if (searchInputField != null)
        {
            searchInputField.onValueChanged.RemoveAllListeners();

            searchInputField.onValueChanged.AddListener(
                OnSearchValueChanged
            );

            // Hiding the placeholder on focus and showing it again on blur only when the field is
            // empty keeps it from overlapping typed text.
            searchInputField.onSelect.AddListener(
                OnSearchSelected
            );

            searchInputField.onDeselect.AddListener(
                OnSearchDeselected
            );
        }

        if (searchCancelButton != null)
        {
            searchCancelButton.onClick.RemoveAllListeners();

            searchCancelButton.onClick.AddListener(OnClickSearchCancel);

            searchCancelButton.gameObject.SetActive(false);
        }

        if (myFixturesButton != null)
        {
            Debug.Log("MY FIXTURES BUTTON ASSIGNED => " + myFixturesButton.name);

            myFixturesButton.onClick.RemoveAllListeners();
            myFixturesButton.onClick.AddListener(OnClickMyFixtures);
        }
        else
        {
            Debug.LogError("MY FIXTURES BUTTON IS NULL - Assign it in Inspector");
        }

        // The close area is the tap target that closes the cell popup recorded by
        // RegisterOpenedFixturePopup; it starts hidden.
        if (fixturePopupCloseArea != null)
        {
            Button closeAreaButton = fixturePopupCloseArea.GetComponent<Button>();

            if (closeAreaButton != null)
            {
                closeAreaButton.onClick.RemoveAllListeners();
                closeAreaButton.onClick.AddListener(CloseCurrentFixturePopup);
            }

            fixturePopupCloseArea.SetActive(false);
        }
    }

    private void OnSearchSelected(string value)
    {
        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(false);
        }
    }

    private void OnSearchDeselected(string value)
    {
        if (searchPlaceholderText != null)
        {
            // Shows the placeholder again only if the field is blank once focus leaves.
            searchPlaceholderText.gameObject.SetActive(
                string.IsNullOrWhiteSpace(searchInputField.text));
        }
    }

    /// <summary>
    /// Runs every frame. It keeps the scroll view and the no-fixtures panel mutually exclusive,
    /// closes the options popup on a press outside it, and on the small screen hides or restores
    /// the fixtures panel as sibling tabs change.
    /// </summary>
    private void Update()
    {
        // Because this runs each frame, any code that shows or hides noFixturesFoundPanel also
        // switches the scroll view by the next frame.
        if (noFixturesFoundPanel != null &&
            noFixturesFoundPanel.activeSelf &&
            fixtureScrollRect != null &&
            fixtureScrollRect.gameObject.activeInHierarchy)
        {
            fixtureScrollRect.gameObject.SetActive(false);
        }

        if (noFixturesFoundPanel != null &&
            !noFixturesFoundPanel.activeSelf &&
            fixtureScrollRect != null &&
            !fixtureScrollRect.gameObject.activeInHierarchy)
        {
            fixtureScrollRect.gameObject.SetActive(true);
        }

        // Uses the current pointer, mouse or touch, for this frame's press. A press on the popup
        // or any of its children leaves it open.
        if (optionsPopup != null && optionsPopup.activeSelf && Pointer.current != null && Pointer.current.press.wasPressedThisFrame)
        {
            if (!IsPointerOverGameObject(optionsPopup))
            {
                optionsPopup.SetActive(false);
            }
        }

        if (!isSmallFixturesScreen)
        {
            return;
        }

        // A visible participants or winners tab means the fixtures panel should step aside; a
        // visible view-info panel brings it back.
        bool secondaryPanelActive =
            (participantsPanel != null && participantsPanel.activeInHierarchy) ||
            (winnersPanel != null && winnersPanel.activeInHierarchy);

        bool viewInfoActive =
            (viewInfoPanel != null && viewInfoPanel.activeInHierarchy);

        if (secondaryPanelActive && !fixturesHiddenByOtherTab)
        {
            HideFixturesPanelOnly();
            fixturesHiddenByOtherTab = true;
        }

        // Only reactivates the root. The cells and cached response cleared by
        // HideFixturesPanelOnly are not reloaded here.
        if (viewInfoActive && fixturesHiddenByOtherTab)
        {
            if (fixturesPanelRoot != null)
            {
                fixturesPanelRoot.SetActive(true);
            }

            fixturesHiddenByOtherTab = false;
        }
    }

    /// <summary>
    /// Called by a cell when it opens its popUpBG. Only the latest cell is remembered, so this call
    /// does not close an earlier cell's popup.
    /// </summary>
    public void RegisterOpenedFixturePopup(FixtureCellUI cellUI)
    {
        currentlyOpenedFixtureCell = cellUI;

        if (fixturePopupCloseArea != null)
        {
            fixturePopupCloseArea.SetActive(true);
        }
    }

    public void CloseCurrentFixturePopup()
    {
        if (currentlyOpenedFixtureCell != null &&
            currentlyOpenedFixtureCell.popUpBG != null)
        {
            currentlyOpenedFixtureCell.popUpBG.SetActive(false);
        }

        currentlyOpenedFixtureCell = null;

        if (fixturePopupCloseArea != null)
        {
            fixturePopupCloseArea.SetActive(false);
        }
    }

    /// <summary>
    /// Raycasts all UI under the pointer and returns true if any hit is the target or one of its
    /// descendants. With no pointer it tests the screen origin, and it needs an active EventSystem.
    /// </summary>
    bool IsPointerOverGameObject(GameObject targetObject)
    {
        PointerEventData pointerEventData =
            new PointerEventData(EventSystem.current);

        pointerEventData.position =
            Pointer.current != null ? Pointer.current.position.ReadValue() : Vector2.zero;

        List<RaycastResult> results =
            new List<RaycastResult>();

        EventSystem.current.RaycastAll(pointerEventData, results);

        foreach (RaycastResult result in results)
        {
            if (result.gameObject == targetObject ||
                result.gameObject.transform.IsChildOf(targetObject.transform))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Direct children are toggled together with the panel, so children left inactive by an earlier
    /// call reappear along with it.
    /// </summary>
    void SetNoFixturesPanel(bool show)
    {
        if (noFixturesFoundPanel != null)
        {
            noFixturesFoundPanel.SetActive(show);

            foreach (Transform child in noFixturesFoundPanel.transform)
            {
                child.gameObject.SetActive(show);
            }
        }
    }

    /// <summary>
    /// Shows the empty state when a tournament has no data: it hides the table loader and turns on
    /// the panel and its first two children. Unlike SetNoFixturesPanel it does no null checks, so
    /// every reference and at least two children must exist.
    /// </summary>
    public void NoTournamentDataFoundCallBack()
    {
        loadingScreenParent.SetActive(false);

        noFixturesFoundPanel.SetActive(true);

        noFixturesFoundPanel.transform.GetChild(0).gameObject.SetActive(true);

        noFixturesFoundPanel.transform.GetChild(1).gameObject.SetActive(true);
    }

    /// <summary>
    /// The small screen never shows this overlay; its loading state is shown only by the inline
    /// paging loader.
    /// </summary>
    public void ShowTableLoader()
    {
        if (isSmallFixturesScreen)
        {
            return;
        }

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

    // Completely closes the small fixtures UI/pagination lock from anywhere.
    public void ForceStopSmallFixturesLoader()
    {
        // Clearing isLoading lets OnScroll request pages again. LoadFixturesFromGameData calls
        // this method on each of its exits, and the close and disable paths call it as well.
        isLoading = false;

        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }

        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }

        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }
    }

    void ResetFixtureState()
    {
        startIndex = 0;
        hasMoreData = true;
        isPagination = false;
        isLoading = false;

        searchKey = "";

        // MY FIXTURES RESET
        filterByUser = false;
        // Clearing the id here means every load path shows the empty state until a new tournament
        // is set.
        tournamentID = "";

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(false);
        }
        // Raises the dropdown handler's static reload flag together with emptying tournamentID.
        TournamentSearchDropdownHandler.ShouldReloadTournamentDropdown = true;
        Debug.Log("ResetFixtureState -> My Fixtures OFF");

        ClearFixtures();
        SetNoFixturesPanel(false);
    }

    /// <summary>
    /// Starts the small screen's first page. An empty id shows the empty state and stops the
    /// loaders. Otherwise it clears the cells and cached response, makes
    /// SmallFixturesListingAPICallBackSuccess this object's only handler on
    /// OnSmallFixturesListingSuccess, and requests from startIndex, which ResetFixtureState has set
    /// to 0.
    /// </summary>
    void LoadFixturesForSmallScreen()
    {
        if (string.IsNullOrEmpty(tournamentID))
        {
            Debug.Log(
                "Small screen Tournament ID empty. Showing No Fixtures panel."
            );
            ClearFixtures();
            SetNoFixturesPanel(true);
            ForceStopSmallFixturesLoader();
            return;
        }

        // Setting this before the request lets the callback accept the reply; closing the panel
        // sets it to false and discards replies still in flight.
        smallFixturesPanelActive = true;

        ClearFixtures();
        SetNoFixturesPanel(false);

        // Old data clear
        GameData.Instance.getFixturesResponse = null;

        // Remove opposite callback
        FixturesListingAPIController.Instance.OnSmallFixturesListingSuccess -=
            FixturesListingAPICallBackSuccess;

        // Both handlers are removed before the small one is added back, so reopening never stacks
        // a second subscription that would render each response twice.
        FixturesListingAPIController.Instance.OnSmallFixturesListingSuccess -=
            SmallFixturesListingAPICallBackSuccess;

        // Add correct callback
        FixturesListingAPIController.Instance.OnSmallFixturesListingSuccess +=
            SmallFixturesListingAPICallBackSuccess;

        FixturesListingAPIController.Instance.APIFixturesListingForSmallScreen(
            startIndex,
            tournamentID
        );

        // A paging loader left from before is removed; the first page shows no inline loader.
        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }
    }

    /// <summary>
    /// Raised by the dropdown with an id, name and mode. The internet guard receives a retry lambda
    /// that calls this method again with the same arguments, and a false result from the guard
    /// stops this call.
    /// </summary>
    private void HandleTournamentSelectionCallback(string receivedTournamentId, string receivedTournamentName, string receivedTournamentMode)
    {
        if (!UiManager.Instance.GuardInternetConnection(
            () => { HandleTournamentSelectionCallback(receivedTournamentId, receivedTournamentName,receivedTournamentMode); }))
        {
            return;
        }

        // Same-tournament reselect guard.
        if (hasInitialFixturesLoaded &&
            !string.IsNullOrEmpty(tournamentID) &&
            tournamentID == receivedTournamentId)
        {
            // Skips only after a successful render, so while hasInitialFixturesLoaded is still
            // false, picking the same id sends another request.
            Debug.Log("Same tournament selected again. Skipping fixtures API reload.");
            return;
        }

        Debug.Log("[Fixtures Sync] Direct integration triggered via handler script context -> ID: " + receivedTournamentId + " | Name: " + receivedTournamentName);

        filterByUser = false;

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(false);
        }

        // The mode is kept for SetTournamentOffline on each rendered cell.
        tournamentID = receivedTournamentId;
        currentTournamentMode = receivedTournamentMode;

        // A new tournament pages from offset 0; isLoading is left as it is here.
        startIndex = 0;
        hasMoreData = true;
        isPagination = false;

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(filterByUser);
        }

        // The overlay covers the previous tournament's list until the new response renders.
        if (hasInitialFixturesLoaded && loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }

        LoadFixturesForSelectedTournament();
    }

    /// <summary>
    /// Requests one page with the current startIndex, filter and search key; callers reset
    /// startIndex first when they want a fresh list. An empty id clears the list and shows the
    /// empty state without calling the API.
    /// </summary>
    public void LoadFixturesForSelectedTournament()
    {
        if (string.IsNullOrEmpty(tournamentID))
        {
            Debug.Log("Tournament ID empty. Showing No Fixtures panel.");
            ClearFixtures();
            SetNoFixturesPanel(true);
            return;
        }

        FixturesListingAPIController.Instance.APIFixturesListing(
            startIndex,
            tournamentID,
            filterByUser,
            searchKey
        );
    }

    /// <summary>
    /// Pages only when a tournament is set, no request is in flight, more data is expected, a
    /// response is cached, the list holds fewer children than total_length, and the view is within
    /// 5 percent of the bottom.
    /// </summary>
    void OnScroll(Vector2 position)
    {
        // Tournament not selected
        if (string.IsNullOrEmpty(tournamentID))
        {
            return;
        }

        // Already loading
        if (isLoading)
        {
            return;
        }

        // All loaded
        if (!hasMoreData)
        {
            return;
        }

        GameData.GetFixturesListingResponse res =
            GameData.Instance.getFixturesResponse;

        if (res == null)
        {
            return;
        }

        // Counts the children of the content, so every object under fixtureContentParent counts as
        // loaded.
        int loadedCount =
            fixtureContentParent.childCount;

        // A missing total_length counts as 0, which marks everything as loaded at once. Example:
        // total_length 25 with 20 children keeps paging, and at 25 children hasMoreData becomes
        // false.
        int total =
            res.total_length ?? 0;

        // All fixtures loaded
        if (loadedCount >= total)
        {
            hasMoreData = false;
            Debug.Log("ALL FIXTURES LOADED");
            return;
        }

        // Scroll reached bottom
        if (position.y <= 0.05f)
        {
            // verticalNormalizedPosition is 0 at the bottom, so 0.05 or less means the last 5
            // percent of the scroll range.
            Debug.Log("LOAD NEXT FIXTURES PAGE");

            // On a false result this scroll event makes no request; the lambda handed to the guard
            // calls LoadNextPage.
            if (!UiManager.Instance.GuardInternetConnection(
            () => { LoadNextPage(); }))
            {
                return;
            }

            LoadNextPage();
        }
    }

    /// <summary>
    /// Toggles the user filter and restarts the list from the first page with the current search
    /// key, scrolled to the top.
    /// </summary>
    void OnClickMyFixtures()
    {
        filterByUser = !filterByUser;

        Debug.Log("MY FIXTURES BUTTON CLICKED");
        Debug.Log("filterByUser NOW = " + filterByUser);

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(filterByUser);
        }

        // Reset
        startIndex = 0;

        hasMoreData = true;

        isPagination = false;
        isLoading = false;

        // The cached response is dropped so OnScroll cannot page from the old, unfiltered result
        // while the new request is pending.
        GameData.Instance.getFixturesResponse = null;

        ClearFixtures();

        SetNoFixturesPanel(false);

        if (fixtureScrollRect != null)
        {
            fixtureScrollRect.verticalNormalizedPosition = 1f;
        }

        // Tournament check
        if (string.IsNullOrEmpty(tournamentID))
        {
            Debug.Log("No tournament selected. Showing No Fixtures panel.");
            SetNoFixturesPanel(true);
            return;
        }

        // The retry lambda flips filterByUser back before calling this method again, so the re-run
        // toggles it to requestedFilter instead of undoing the click. Example: an off-to-on click
        // while offline leaves the filter true; the retry sets it false, and the toggle makes it
        // true again.
        bool requestedFilter = filterByUser;

        if (!UiManager.Instance.GuardInternetConnection(
            () => { filterByUser = !requestedFilter; OnClickMyFixtures(); }))
        {
            return;
        }

        if (hasInitialFixturesLoaded && loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }

        // Call API with ALL filters
        FixturesListingAPIController.Instance.APIFixturesListing(
            startIndex,
            tournamentID,
            filterByUser,
            searchKey
        );

        Debug.Log(
            "Clicked MyFixtures -> filterByUser = " + filterByUser
        );
    }

    /// <summary>
    /// Marks a page request in flight, takes the next offset from the cached response's next_index
    /// and requests it through the API for the current mode. The small screen's request carries no
    /// filter or search key.
    /// </summary>
    void LoadNextPage()
    {
        // Safety check
        if (string.IsNullOrEmpty(tournamentID))
        {
            Debug.LogWarning(
                "LoadNextPage blocked because tournamentID is empty."
            );
            return;
        }

        isLoading = true;
        isPagination = true;

        GameData.GetFixturesListingResponse res =
            GameData.Instance.getFixturesResponse;

        // A missing response or next_index closes paging and stops the loaders instead of
        // requesting.
        if (res == null || res.next_index == null)
        {
            hasMoreData = false;
            isLoading = false;

            Debug.Log("No next_index found");

            // Is case mein bhi loader/object close karo.
            ForceStopSmallFixturesLoader();
            return;
        }

        // Example: a page whose next_index is 10 makes startIndex 10, and the next render skips
        // the first 10 entries of res.data.
        startIndex = res.next_index.Value;

        // Show loader
        if (loadingPrefab != null && currentLoadingObj == null)
        {
            // The currentLoadingObj check allows only one inline loader at a time; it sits at the
            // end of the list until the response arrives.
            currentLoadingObj = Instantiate(
                loadingPrefab,
                fixtureContentParent
            );
        }

        Debug.Log(
            "LOADING NEXT FIXTURES PAGE => " + startIndex
        );

        // Both branches reach LoadFixturesFromGameData through their success callbacks with
        // isPagination still true, so cells are appended.
        if (isSmallFixturesScreen)
        {
            FixturesListingAPIController.Instance.APIFixturesListingForSmallScreen(
                startIndex,
                tournamentID
            );
        }
        else
        {
            FixturesListingAPIController.Instance.APIFixturesListing(
                startIndex,
                tournamentID,
                filterByUser,
                searchKey
            );
        }
    }

    /// <summary>
    /// Renders the cached response into cells. Fresh loads clear the list first; pages append only
    /// entries past startIndex. New entries are grouped by (stage_id, group_id) and ordered by
    /// numeric round within each group, then window rounds get a playable flag. Each exit stops the
    /// loaders.
    /// </summary>
    public void LoadFixturesFromGameData()
    {
        if (resultScript != null && resultScript.loader != null)
        {
            resultScript.loader.SetActive(false);
        }

        Debug.Log("========== LOAD FIXTURES ==========");

        if (isSmallFixturesScreen)
        {
            // Panel band hai toh old/stale response ignore karo
            if (!smallFixturesPanelActive ||
                !gameObject.activeInHierarchy)
            {
                Debug.Log(
                    "Small fixtures response ignored because panel is closed"
                );

                // A late reply for a closed small panel is discarded along with any pending scroll
                // restore.
                ForceStopSmallFixturesLoader();
                GameData.Instance.getFixturesResponse = null;
                restoreScrollOnNextLoad = false;
                return;
            }
        }

        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);

            Debug.Log("currentLoadingObj Name : "+ currentLoadingObj.gameObject.name);
            currentLoadingObj = null;
        }

        // On a fresh list the old cells go before new ones are built; the jump to the top is
        // skipped while a restore is pending.
        if (!isPagination)
        {
            ClearFixtures();

            // Restore-scroll case ke liye skip karo, taaki restore position override na ho.
            if (fixtureScrollRect != null && !restoreScrollOnNextLoad)
            {
                fixtureScrollRect.verticalNormalizedPosition = 1f;
            }
        }

        GameData.GetFixturesListingResponse res =
            GameData.Instance.getFixturesResponse;

        // A null, missing or empty response clears the list, shows the empty state and closes
        // paging and any pending restore.
        if (res == null ||
   res.data == null ||
   res.data.Count == 0)
        {
            Debug.Log("No fixtures found");

            ClearFixtures();

            SetNoFixturesPanel(true);

            hasMoreData = false;
            isLoading = false;
            isPagination = false;
            restoreScrollOnNextLoad = false;

            HideTableLoader();

            ForceStopSmallFixturesLoader();

            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }

            return;
        }

        SetNoFixturesPanel(false);

        // Example: with startIndex 10 during paging and 20 entries in res.data, only entries 10 to
        // 19 become new cells; a fresh load starts at 0.
        int startLoopIndex =
        isPagination ? startIndex : 0;

        Debug.Log(
            "UI LOAD DATA NULL => " + (res == null));

        Debug.Log(
    "UI LOAD DATA COUNT => " + (res.data.Count));

        Debug.Log(
            "FIXTURE CONTENT PARENT => " + fixtureContentParent.name);

        Debug.Log(
            "FIXTURE PREFAB => " + fixtureCellPrefab.name);

        // GroupBy keeps groups in order of first appearance and OrderBy is stable, so group order
        // and the order of equal rounds follow the server. Grouping covers only this call's
        // entries, so a stage-group seen on an earlier page starts a new run at the end.
        List<GameData.MatchListingData> allFixtures =
    res.data.Skip(startLoopIndex).GroupBy(
        f => (f.stage_id, f.group_id)
    ).SelectMany(
        g => g.OrderBy(   // stage-group ke andar round ke hisaab se
            f =>
            {
                if (int.TryParse(f.rounds, out int r))
                    return r;

                // Non-numeric rounds sort last. Example: rounds "2", "1", "x" in one group come
                // out as 1, 2, x.
                return int.MaxValue;   
            }
        )
    ).ToList();

        for (int i = 0; i < allFixtures.Count; i++)
        {
            var fixture = allFixtures[i];

            GameObject fixtureObj = Instantiate(fixtureCellPrefab, fixtureContentParent, false);
            fixtureObj.SetActive(true);

            Debug.Log("INSTANTIATED FIXTURE CELL => " + fixture.id);

            FixtureCellUI ui = fixtureObj.GetComponent<FixtureCellUI>();
            if (ui != null)
            {
                // The offline flag comes from the stored tournament mode string.
                ui.SetTournamentOffline(TournamentStatusParser.IsOffline(currentTournamentMode));

                // Window rounds: track per (stage_id, group_id).
                if (fixture.type !=null &&
                           fixture.type.ToLower().Trim() == "window")
                {
                   

                    // The type match is case-insensitive and ignores surrounding spaces.
                    var key =
                        (fixture.stage_id,
                         fixture.group_id);

                    // A group not seen yet starts as true, so its first window round is playable
                    // unless it already has attempts.
                    bool allPriorBefore =
                        roundTrackAllPriorRoundsCompleted
                            .TryGetValue(
                                key,
                                out bool prevVal)
                                ? prevVal
                                : true;

                    bool hasAttempts =
                        fixture.structure != null &&
                        fixture.structure.completed_attempts > 0;

                    // Trace for one group: round 1 with 1 attempt is not playable and the track
                    // stays true; round 2 with 0 attempts is playable and the track becomes false;
                    // round 3 is not playable because an earlier round is incomplete.
                    bool playable =
                        allPriorBefore &&
                        !hasAttempts;

                    ui.SetWindowRoundPlayable(playable);

                    roundTrackAllPriorRoundsCompleted[key] =
                        allPriorBefore &&
                        hasAttempts;
                }

                // Small-screen cells use the inverted inspector flags; with both defaults they
                // show neither highlight nor three-dot button.
                if (isSmallFixturesScreen)
                {
                    ui.SetData(
                        fixture,
                        !disableSmallScreenHighlight,
                        !disableSmallScreenThreeDot
                    );
                }
                else
                {
                    ui.SetData(fixture);

                    // With my-fixtures on, every full-screen cell rendered gets its highlight
                    // turned on.
                    if (filterByUser &&
                        ui.highlightBg != null)
                    {
                        ui.highlightBg.SetActive(true);
                    }
                }
            }
        }

        // isLoading is cleared only after the cells exist, so OnScroll counts the new children
        // before it pages again.
        isLoading = false;

        HideTableLoader();

        ForceStopSmallFixturesLoader();

        // From here on, refreshes show the table overlay and a reselect of the same tournament is
        // skipped.
        hasInitialFixturesLoaded = true;

        Debug.Log(
            "[ScrollFix] LoadFixturesFromGameData end | " +
            "restoreScrollOnNextLoad=" + restoreScrollOnNextLoad + " " +
            "savedFixturesScrollPosition=" + savedFixturesScrollPosition + " " +
            "cellsInstantiated=" + res.data.Count
        );

        if (restoreScrollOnNextLoad)
        {
            // The flag is cleared before the coroutine starts, so a later load does not restore a
            // second time.
            restoreScrollOnNextLoad = false;
            StartCoroutine(RestoreFixturesScrollPosition(savedFixturesScrollPosition));
        }
    }

    /// <summary>
    /// Waits two end-of-frames, then for about 0.35 seconds it rebuilds the content layout and sets
    /// the position on each frame. This keeps layout passes that follow the new cells from leaving
    /// the list elsewhere. Each pass also asks resultScript to reapply its own saved scroll.
    /// </summary>
    IEnumerator RestoreFixturesScrollPosition(float position)
    {
        Debug.Log(
            "[ScrollFix] RestoreFixturesScrollPosition STARTED | " +
            "target position=" + position + " " +
            "fixtureContentParent=" + (fixtureContentParent != null ? fixtureContentParent.name : "null") + " " +
            "resultScript=" + (resultScript != null ? "assigned" : "null")
        );

        // Let layout settle first.
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();

        float elapsed = 0f;
        int passCount = 0;
        while (elapsed < 0.35f)
        {
            if (fixtureContentParent != null)
            {
                UnityEngine.UI.LayoutRebuilder.ForceRebuildLayoutImmediate(
                    fixtureContentParent as RectTransform);
            }

            if (fixtureScrollRect != null)
            {
                // Setting the value every pass means a layout change that moves the content within
                // the window is undone on the next frame.
                fixtureScrollRect.verticalNormalizedPosition = position;
            }

            if (resultScript != null)
            {
                resultScript.ReapplySavedMainScrollPosition();
            }

            passCount++;
            yield return null;
            // Unscaled time keeps the window running even when Time.timeScale is 0.
            elapsed += Time.unscaledDeltaTime;
        }

        Debug.Log(
            "[ScrollFix] RestoreFixturesScrollPosition FINISHED | " +
            "passes=" + passCount + " " +
            "finalFixtureScrollRect=" + (fixtureScrollRect != null ? fixtureScrollRect.verticalNormalizedPosition.ToString() : "null")
        );
    }

    /// <summary>
    /// Destroys every child of the content, the paging loader included, and resets the window-round
    /// tracking. Destroy takes effect at the end of the frame, so childCount still counts these
    /// children until then.
    /// </summary>
    void ClearFixtures()
    {
        roundTrackAllPriorRoundsCompleted.Clear();

        if (fixtureContentParent == null)
        {
            return;
        }

        // Walks backward from the last child, so removal never shifts the indices still to be
        // visited.
        for (int i = fixtureContentParent.childCount - 1; i >= 0; i--)
        {
            GameObject child =
                fixtureContentParent.GetChild(i).gameObject;

            Debug.Log("Deleting child: " + child.name);

            Destroy(child);
        }
    }

    public void TogglePopup()
    {
        if (optionsPopup == null) return;

        optionsPopup.SetActive(
            !optionsPopup.activeSelf
        );
    }

    /// <summary>
    /// Opens the shared options popup. The cell argument is not read, and fixtureData must be
    /// non-null for the log line.
    /// </summary>
    public void OpenOptionsPopup(
        FixtureCellUI cellUI,
        GameData.MatchListingData fixtureData)
    {
        if (optionsPopup != null)
        {
            optionsPopup.SetActive(true);
        }

        Debug.Log(
            "Popup opened for fixture => " +
            fixtureData.id
        );
    }

    /// <summary>
    /// Shows the popup, stores the fixture, resets the search box without firing a search, and
    /// lists every participant. A fixture with no match_participants returns after clearing the
    /// cells, so the no-participants object keeps its earlier state.
    /// </summary>
    public void OpenParticipantsPopup(
    GameData.MatchListingData fixtureData)
    {
        Debug.Log("Open Participants Popup for fixture => " + fixtureData.id);

        if (participantsPopup != null)
        {
            participantsPopup.SetActive(true);
        }

        currentParticipantsFixtureData = fixtureData;

        if (participantsSearchInput != null)
        {
            // Removing and re-adding around SetTextWithoutNotify keeps a single listener even
            // though Start also added one.
            participantsSearchInput.onValueChanged.RemoveAllListeners();

            participantsSearchInput.SetTextWithoutNotify("");

            participantsSearchInput.onValueChanged.AddListener(
                OnParticipantsSearchChanged
            );
        }

        if (participantsSearchCancelButton != null)
        {
            participantsSearchCancelButton.gameObject.SetActive(false);
        }

        ClearParticipantPopupCells();

        if (fixtureData == null ||
            fixtureData.match_participants == null)
        {
            return;
        }

        LoadParticipantsPopupList("");
    }

    void ClearParticipantPopupCells()
    {
        if (participantContentParent == null)
        {
            return;
        }

        for (int i = participantContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(
                participantContentParent.GetChild(i).gameObject
            );
        }
    }

    /// <summary>
    /// Filters locally on each keystroke with no delay, unlike the fixtures search, and shows the
    /// cancel button only for non-blank text.
    /// </summary>
    void OnParticipantsSearchChanged(string value)
    {
        if (participantsSearchCancelButton != null)
        {
            participantsSearchCancelButton.gameObject.SetActive(
                !string.IsNullOrWhiteSpace(value)
            );
        }

        LoadParticipantsPopupList(value);
    }

    public void OnClickParticipantsSearchCancel()
    {
        if (participantsSearchInput != null)
        {
            participantsSearchInput.SetTextWithoutNotify("");
        }

        if (participantsSearchCancelButton != null)
        {
            participantsSearchCancelButton.gameObject.SetActive(false);
        }

        LoadParticipantsPopupList("");
    }

    /// <summary>
    /// Rebuilds the participant cells from currentParticipantsFixtureData and keeps those whose
    /// lowercased player or team name contains the trimmed, lowercased search text; an empty search
    /// keeps everyone. Example: " Ro " becomes "ro" and matches the player "Rover" or the team
    /// "Hero Squad".
    /// </summary>
    void LoadParticipantsPopupList(string searchValue)
    {
        ClearParticipantPopupCells();

        if (noParticipantsFoundObject != null)
        {
            noParticipantsFoundObject.SetActive(false);
        }

        if (currentParticipantsFixtureData == null ||
            currentParticipantsFixtureData.match_participants == null)
        {
            if (noParticipantsFoundObject != null)
            {
                noParticipantsFoundObject.SetActive(true);
            }

            return;
        }

        string searchText =
            string.IsNullOrEmpty(searchValue)
            ? ""
            : searchValue.Trim().ToLower();

        // Counts only the cells shown, so a search that filters out everyone turns on the
        // no-participants object.
        int shownCount = 0;

        foreach (var participant in
            currentParticipantsFixtureData.match_participants)
        {
            string playerName =
                string.IsNullOrEmpty(participant.player_name)
                ? ""
                : participant.player_name.ToLower();
                Debug.Log(
                    "Creating Cell For => " +
                    participant.player_name);
            string teamName =
                string.IsNullOrEmpty(participant.team_name)
                ? ""
                : participant.team_name.ToLower();

            // Clean search filter
            if (!string.IsNullOrEmpty(searchText) &&
                !playerName.Contains(searchText) &&
                !teamName.Contains(searchText))
            {
                continue;
            }

            shownCount++;

            GameObject cellObj = Instantiate(
                participantCellPrefab,
                participantContentParent,
                false
            );

            Debug.Log(
                "Cell Instantiated Successfully");

            // Text slots are taken by order in the prefab hierarchy, inactive ones included: index
            // 0 is the player name, 1 the team name, 2 the location.
            TextMeshProUGUI[] texts =
                cellObj.GetComponentsInChildren<TextMeshProUGUI>(true);

            // If the avatar path is missing from the prefab, an error is logged and only the
            // avatar is skipped; the other fields still fill.
            Transform playerAvatarTransform =
            cellObj.transform
                  .Find("Layout/Profile/Mask/PlayerAvatarImage");

            Button participantButton =
                cellObj.GetComponent<Button>();

            if (participantButton != null)
            {
                participantButton.onClick.RemoveAllListeners();

                // Each listener captures its own participant's ids, so tapping a cell opens that
                // cell's profile.
                string clickedUserId = participant.player_id;
                string clickedTeamId = participant.team_id;

                Debug.Log(
                    "PARTICIPANT CLICK player_id => " + clickedUserId
                );

                Debug.Log(
                    "PARTICIPANT CLICK team_id => " + clickedTeamId
                );

                Debug.Log(
                    "PARTICIPANT CLICK player_name => " + participant.player_name
                );

                // A non-blank team id opens the team profile; otherwise the player profile opens.
                participantButton.onClick.AddListener(() =>
                {
                    if (!string.IsNullOrWhiteSpace(clickedTeamId))
                    {
                        OpenTeamProfileScreen(clickedTeamId);
                    }
                    else
                    {
                        OpenProfileScreen(clickedUserId);
                    }
                });
            }

            if (playerAvatarTransform != null)
            {
                Image playerAvatarImage =
                playerAvatarTransform.GetComponent<Image>();

                // Without an avatar URL the prefab's default image stays.
                if (playerAvatarImage != null &&
                    !string.IsNullOrEmpty(participant.player_avatar_url))
                {
                    ImageDownloader.Instance.DownloadImage(
                        participant.player_avatar_url,
                        playerAvatarImage,
                        null
                    );
                }
            }
            else
            {
                Debug.LogError(
                    "PlayerAvatarImage not found in participant popup prefab"
                );
            }

            // A non-blank team_id switches the cell to team display: the player name hides, and
            // the team name and team location show instead.
            bool hasTeam =
                !string.IsNullOrWhiteSpace(participant.team_id);

            // Text[0] = Player Name
            if (texts.Length > 0)
            {
                // The player name shows only for participants without a team and with a real name;
                // a name of "-" counts as missing.
                bool isPlayerNameAvailable = hasTeam == false &&
                                             !string.IsNullOrWhiteSpace(participant.player_name) &&
                                             participant.player_name.Trim() != "-";

                texts[0].gameObject.SetActive(isPlayerNameAvailable);

                if (isPlayerNameAvailable)
                {
                    texts[0].text = FormatText(participant.player_name);
                }
            }

            // Text[1] = Team Name
            if (texts.Length > 1)
            {
                // A team participant with a blank team name shows neither name text.
                bool isTeamNameAvailable = hasTeam &&
                                           !string.IsNullOrWhiteSpace(participant.team_name);

                texts[1].gameObject.SetActive(isTeamNameAvailable);

                if (isTeamNameAvailable)
                {
                    texts[1].text = FormatText(participant.team_name);
                }
            }

            // Text[2] = Location
            Transform locationParent =
                cellObj.transform.Find("Layout/Details/LocationParent");

            // The location falls back from abbreviation to country to state, from the team fields
            // for teams and the personal fields otherwise. Example: no abbreviation, a blank
            // country and state "Ohio" yields "Ohio".
            string locationValue = "";

            if (hasTeam)
            {
                locationValue =
                    !string.IsNullOrWhiteSpace(participant.team_country_abbreviation)
                    ? participant.team_country_abbreviation
                    : !string.IsNullOrWhiteSpace(participant.team_country)
                        ? participant.team_country
                        : !string.IsNullOrWhiteSpace(participant.team_state)
                            ? participant.team_state
                            : "";
            }
            else
            {
                locationValue =
                    !string.IsNullOrWhiteSpace(participant.country_abbreviation)
                    ? participant.country_abbreviation
                    : !string.IsNullOrWhiteSpace(participant.country)
                        ? participant.country
                        : !string.IsNullOrWhiteSpace(participant.state)
                            ? participant.state
                            : "";
            }

            // An empty location hides its whole parent row instead of showing a blank label.
            if (locationParent != null)
            {
                locationParent.gameObject.SetActive(
                    !string.IsNullOrWhiteSpace(locationValue)
                );
            }

            if (texts.Length > 2)
            {
                texts[2].text = locationValue;
            }
        }

        if (noParticipantsFoundObject != null)
        {
            noParticipantsFoundObject.SetActive(shownCount == 0);
        }
    }

    /// <summary>
    /// Blank ids and the placeholder "TBD", in any case and after trimming, are ignored. Otherwise
    /// the team id is stored in the session before the team profile screen is pushed.
    /// </summary>
    public void OpenTeamProfileScreen(string teamId)
    {
        if (string.IsNullOrWhiteSpace(teamId) ||
            teamId.Trim().Equals(
                "TBD",
                System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Team Id is invalid. Navigation skipped.");
            return;
        }

        Debug.Log("OPEN TEAM PROFILE => " + teamId);
        GameSessionManager.Instance.teamID = teamId;
        if (participantsPopup != null)
        {
            participantsPopup.SetActive(false);
        }

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.teamProfileScreen);
    }

    /// <summary>
    /// Trims and title-cases with the current culture. The value is lowercased first because
    /// ToTitleCase leaves all-caps words unchanged. Example: "  RED TEAM " becomes "Red Team";
    /// blank input gives "-".
    /// </summary>
    string FormatText(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return "-";
        }

        return CultureInfo.CurrentCulture.TextInfo
            .ToTitleCase(value.Trim().ToLower());
    }

    public void CloseParticipantsPopup()
    {
        if (participantsPopup != null)
        {
            participantsPopup.SetActive(false);
        }

        // The fixture data is cleared before the text is reset, so a search event raised here
        // cannot rebuild cells from the old fixture.
        currentParticipantsFixtureData = null;

        if (participantsSearchInput != null)
        {
            participantsSearchInput.text = "";
        }

        ClearParticipantPopupCells();
    }

    /// <summary>
    /// Called on both enable and disable, so no popup from an earlier visit stays open.
    /// </summary>
    void CloseAllFixturePopups()
    {
        if (optionsPopup != null)
        {
            optionsPopup.SetActive(false);
        }

        if (fixturePopupCloseArea != null)
        {
            fixturePopupCloseArea.SetActive(false);
        }

        if (currentlyOpenedFixtureCell != null &&
            currentlyOpenedFixtureCell.popUpBG != null)
        {
            currentlyOpenedFixtureCell.popUpBG.SetActive(false);
        }

        currentlyOpenedFixtureCell = null;
    }

    /// <summary>
    /// Uses the same TBD guard as the team path. The id is stored as otherPlayerProfileId even for
    /// the signed-in user, whose own id pushes the own profile screen instead.
    /// </summary>
    public void OpenProfileScreen(string userId)
    {
        if (string.IsNullOrWhiteSpace(userId) ||
            userId.Trim().Equals(
                "TBD",
                System.StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Other Profile userId is invalid. Navigation skipped.");
            return;
        }

        Debug.Log("OPEN OTHER PROFILE user_id => " + userId);
        GameSessionManager.Instance.otherPlayerProfileId= userId;

        if (participantsPopup != null)
        {
            participantsPopup.SetActive(false);
        }

        if (GameSessionManager.Instance.userID == userId)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            return;
        }

        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    /// <summary>
    /// A success path that hides the table loader, removes the paging loader, clears isLoading and
    /// renders. It has no closed-panel check of its own; LoadFixturesFromGameData does that for the
    /// small screen.
    /// </summary>
    public void FixturesListingAPICallBackSuccess()
    {
        Debug.Log("========== FIXTURES CALLBACK ==========");

        Debug.Log("GameData NULL : " +
            (GameData.Instance == null));

        Debug.Log("Response NULL : " +
            (GameData.Instance.getFixturesResponse == null));

        // -1 in this log means the response or its data list is null.
        Debug.Log("Response Count : " +
            (GameData.Instance.getFixturesResponse?.data?.Count ?? -1));

        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }

        Debug.Log("Fixtures Listing API Success");

        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }

        isLoading = false;

        LoadFixturesFromGameData();
    }

    /// <summary>
    /// Discards replies that arrive after the small panel was closed or disabled, clearing the
    /// cached response so nothing renders it later; otherwise it stops the loaders and renders.
    /// </summary>
    public void SmallFixturesListingAPICallBackSuccess()
    {
        if (!smallFixturesPanelActive ||
            !gameObject.activeInHierarchy)
        {
            Debug.Log(
                "Small fixtures callback ignored because panel is closed"
            );

            ForceStopSmallFixturesLoader();
            GameData.Instance.getFixturesResponse = null;

            return;
        }

        Debug.Log("Small Fixtures Listing API Success");

        ForceStopSmallFixturesLoader();

        isLoading = false;

        LoadFixturesFromGameData();

        
        ForceStopSmallFixturesLoader();
    }

    public void ClosePopup()
    {
        if (optionsPopup != null)
        {
            optionsPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the search text and key, cancels a pending debounce and reloads the first page with
    /// the current filter. The retry lambda runs the whole cancel again.
    /// </summary>
    public void OnClickSearchCancel()
    {
        if (searchInputField != null)
        {
            searchInputField.SetTextWithoutNotify("");

            if (searchCancelButton != null)
            {
                searchCancelButton.gameObject.SetActive(false);
            }

            if (searchPlaceholderText != null)
            {
                searchPlaceholderText.gameObject.SetActive(true);
            }

            StartCoroutine(ResetSearchCaret());

            if (searchPlaceholderText != null)
            {
                searchPlaceholderText.gameObject.SetActive(true);
            }
        }

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(false);
        }

        searchKey = "";

        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }

        // Reset state
        startIndex = 0;
        // Restarting at offset 0 with the cache dropped keeps OnScroll from paging the old search
        // result.
        hasMoreData = true;
        isPagination = false;
        isLoading = false;

        // Remove old cached data
        GameData.Instance.getFixturesResponse = null;

        // Clear old cells
        ClearFixtures();
        SetNoFixturesPanel(false);

        if (string.IsNullOrEmpty(tournamentID))
        {
            SetNoFixturesPanel(true);
            return;
        }

        // Cells are already cleared before this check, so while offline the list stays empty until
        // the retry runs.
        if (!UiManager.Instance.GuardInternetConnection(
            () => { OnClickSearchCancel(); }))
        {
            return;
        }

        if (hasInitialFixturesLoaded && loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }

        FixturesListingAPIController.Instance.APIFixturesListing(
            startIndex,
            tournamentID,
            filterByUser,
            searchKey
        );
    }

    /// <summary>
    /// Updates the placeholder and cancel button at once and stores the key, but the request waits
    /// for SearchDelayCoroutine. Typing "abc" within one second restarts the timer twice and sends
    /// a single request for "abc".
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

        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(
                !string.IsNullOrWhiteSpace(value)
            );
        }

        searchKey = value;

        // The table overlay appears right away as feedback while the delay runs.
        if (hasInitialFixturesLoaded && loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(true);
        }

        // Stop previous delay
        if (searchCoroutine != null)
        {
            // Stopping the earlier wait before starting a new one is what turns a burst of
            // keystrokes into one request.
            StopCoroutine(searchCoroutine);
        }

        // Start 1 second delay
        searchCoroutine = StartCoroutine(SearchDelayCoroutine());
    }

    /// <summary>
    /// After one second with no new input, resets paging, clears the list and requests the first
    /// page with searchKey. When offline it only hides the table loader, and the guard receives no
    /// retry action.
    /// </summary>
    IEnumerator SearchDelayCoroutine()
    {
        yield return new WaitForSeconds(1f);

        // Reset state
        startIndex = 0;
        hasMoreData = true;
        isPagination = false;
        isLoading = false;

        // Remove old cached data
        GameData.Instance.getFixturesResponse = null;

        // Clear old fixtures
        ClearFixtures();

        // Tournament guard
        if (string.IsNullOrEmpty(tournamentID))
        {
            Debug.LogError(
                "Cannot search fixtures. Tournament ID empty."
            );

            SetNoFixturesPanel(true);
            yield break;
        }

        if (!UiManager.Instance.GuardInternetConnection(null))
        {
            HideTableLoader();
            yield break;
        }

        // Search API call
        FixturesListingAPIController.Instance.APIFixturesListing(
            startIndex,
            tournamentID,
            filterByUser,
            searchKey
        );
    }

    // Called only when the small fixtures panel/object is being closed.
    public void CloseSmallFixturesPanelAndClear()
    {
        // Marked inactive first, so any reply still in flight is discarded by the callbacks. The
        // method then unsubscribes, asks the API controller to drop its small-screen data, and
        // clears the cells, cache and loaders.
        smallFixturesPanelActive = false;

        if (FixturesListingAPIController.Instance != null)
        {
            FixturesListingAPIController.Instance
                .OnSmallFixturesListingSuccess -=
                    FixturesListingAPICallBackSuccess;

            FixturesListingAPIController.Instance
                .OnSmallFixturesListingSuccess -=
                    SmallFixturesListingAPICallBackSuccess;

            FixturesListingAPIController.Instance
                .ClearSmallFixturesDataOnClose();
        }

        ClearFixtures();

        SetNoFixturesPanel(false);

        GameData.Instance.getFixturesResponse = null;

        ForceStopSmallFixturesLoader();

        Debug.Log(
            "Small Fixtures Panel Cleared Completely"
        );
    }

    // Tab switch - sirf panel hide karo, close nahi.
    public void HideFixturesPanelOnly()
    {
        // Does not change smallFixturesPanelActive or the API subscriptions itself; it hides the
        // root and clears the cells and cached response.
        if (fixturesPanelRoot != null)
        {
            fixturesPanelRoot.SetActive(false);
        }
        ClearFixtures();

        SetNoFixturesPanel(false);

        GameData.Instance.getFixturesResponse = null;

        ForceStopSmallFixturesLoader();

        Debug.Log(
            "FixturesPanel hidden because another tab is active"
        );
    }

    /// <summary>
    /// Resets the filter and search UI and state without sending a request; the next load uses the
    /// cleared values.
    /// </summary>
    public void ResetMyFixtureFilter()
    {
        Debug.Log("ResetMyFixtureFilter Called");

        filterByUser = false;

        if (myFixturesTickMark != null)
        {
            myFixturesTickMark.SetActive(false);
        }

        searchKey = "";
        if (searchInputField != null)
        {
            searchInputField.SetTextWithoutNotify("");
        }
        if (searchCancelButton != null)
        {
            searchCancelButton.gameObject.SetActive(false);
        }

        if (searchPlaceholderText != null)
        {
            searchPlaceholderText.gameObject.SetActive(true);
        }

        StartCoroutine(ResetSearchCaret());
    }

    /// <summary>
    /// Waits one frame, then moves the caret and selection to 0 and deactivates the field, so the
    /// cleared field keeps no old caret and loses focus.
    /// </summary>
    IEnumerator ResetSearchCaret()
    {
        yield return null;

        if (searchInputField == null)
        {
            yield break;
        }

        searchInputField.caretPosition = 0;
        searchInputField.stringPosition = 0;
        searchInputField.selectionAnchorPosition = 0;
        searchInputField.selectionFocusPosition = 0;

        searchInputField.DeactivateInputField(false);
    }

    /// <summary>
    /// Saves the scroll position, closes popups, unhooks the dropdown, stops the loaders and any
    /// pending search, and removes this object's small-screen success handlers. Only the small
    /// screen also clears its cells and cached data; the full screen keeps them for its refresh on
    /// return.
    /// </summary>
    private void OnDisable()
    {
        Debug.Log("FIXTURES SCREEN DISABLED");

        if (fixtureScrollRect != null)
        {
            // Read first, because later steps can clear the content and move the position.
            savedFixturesScrollPosition =
                fixtureScrollRect.verticalNormalizedPosition;
        }

        Debug.Log(
            "[ScrollFix] OnDisable | captured savedFixturesScrollPosition=" +
            savedFixturesScrollPosition
        );

        CloseAllFixturePopups();

        if (searchDropdownHandler != null)
        {
            searchDropdownHandler.OnTournamentSelected -= HandleTournamentSelectionCallback;
        }

        if (isSmallFixturesScreen)
        {
            smallFixturesPanelActive = false;
        }

        ForceStopSmallFixturesLoader();

        if (loadingScreenParent != null)
        {
            loadingScreenParent.SetActive(false);
        }

        if (searchCoroutine != null)
        {
            StopCoroutine(searchCoroutine);
            searchCoroutine = null;
        }

        if (FixturesListingAPIController.Instance != null)
        {
            FixturesListingAPIController.Instance
                .OnSmallFixturesListingSuccess -=
                    FixturesListingAPICallBackSuccess;

            FixturesListingAPIController.Instance
                .OnSmallFixturesListingSuccess -=
                    SmallFixturesListingAPICallBackSuccess;
        }

        // Sirf small fixtures screen par panel sach me close/clear hoga.
        if (isSmallFixturesScreen)
        {
            // Old cached data clear
            if (FixturesListingAPIController.Instance != null)
            {
                // The small panel starts from a blank state if it is reused, so its first response
                // renders as on a first open.
                FixturesListingAPIController.Instance
                    .ClearSmallFixturesDataOnClose();
            }

            // UI reset (agar panel reuse ho toh first response bilkul normal).
            ClearFixtures();
            SetNoFixturesPanel(false);

            GameData.Instance.getFixturesResponse = null;

            if (loadingScreenParent != null)
            {
                loadingScreenParent.SetActive(false);
            }

            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }

    /// <summary>
    /// Stores the match and tournament ids in the session, shows the global loader, requests the
    /// summary from the API that matches the fixture type, then pushes the post-match screen and
    /// forces it to reload. The type match here is exact, while the window check in
    /// LoadFixturesFromGameData lowercases and trims.
    /// </summary>
    public void OnClickPostMatch(
    GameData.MatchListingData fixture)
    {
        Debug.Log("POST MATCH CLICKED");

        Debug.Log(
            "fixture NULL ? " + (fixture == null)
        );

        if (fixture == null)
        {
            Debug.LogError("FIXTURE IS NULL");
            return;
        }

        Debug.Log(
            "Fixture Type : " + fixture.type
        );

        Debug.Log(
            "Match ID : " + fixture.id
        );

        Debug.Log(
            "Tournament ID : " + fixture.tournament_id
        );

        // The retry lambda runs the whole click again with the same fixture.
        if (!UiManager.Instance.GuardInternetConnection(
            () => { OnClickPostMatch(fixture); }))
        {
            return;
        }

        GameSessionManager.Instance.matchID = fixture.id;
        GameSessionManager.Instance.tournamentID = fixture.tournament_id;

        UiManager.Instance.SetLoadingScreen(true); 
        // TIME TRIAL
        if (fixture.type == "time_trial")
        {
            Debug.Log(
                "TIME TRIAL POST MATCH"
            );

            PostMatchSummaryTimetrialAPI.Instance
                .APIPostMatchSummaryTimetrial(
                    fixture.id,
                    fixture.tournament_id
                );
        }

        // WINDOWS
        else if (fixture.type == "window")
        {
            Debug.Log(
                "WINDOW MODE POST MATCH"
            );

            PostMatchSummaryWindowsAPI.Instance
                .APIPostMatchSummaryWindows(
                    fixture.id,
                    fixture.tournament_id
                );
        }

        // ROUND ROBIN / KNOCKOUT
        else
        {
            Debug.Log(
                "KNOCKOUT/GROUP POST MATCH"
            );

            // Knockout and group summaries are requested with the signed-in user id instead of the
            // tournament id.
            PostMatchSummaryKnockoutGroupAPI.Instance
                .APIPostMatchSummaryKnockoutGroup(
                    fixture.id,
                    GameSessionManager.Instance.userID
                );
        }

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(
                NavigationDirector.UIScreen.postMatchSummary
                );

            // The post-match sheet is reloaded after the push, so it reads the ids stored in the
            // session above.
            PostMatchSheetUI.Instance.ForceReload();
        }
    }
    // ---- Team Mode: Confirm Player Popup ----

    /// <summary>
    /// Team Mode — shows the current team's players to confirm one before check-in.
    /// Falls back to the Check-In screen directly if popup references are not assigned.
    /// </summary>
    public void OpenConfirmPlayerPopup(GameData.MatchListingData fixture)
    {
        // Popup GameObject assign nahi hai (purana setup) — bina confirm kiye
        // sidha Check-In screen kholo taaki flow na ruke.
        if (confirmPlayerPopup == null || confirmPlayerContentParent == null || confirmPlayerCellPrefab == null)
        {
            Debug.LogWarning("[ConfirmPlayer] Popup references not assigned — proceeding to check-in directly.");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
            return;
        }

        // The fixture is stored before the list is built.
        confirmPlayerFixture = fixture;

        // Clear previous cells
        foreach (Transform child in confirmPlayerContentParent)
        {
            Destroy(child.gameObject);
        }

        // Only participants whose team_id equals the session's teamID are listed; if none match,
        // the popup opens empty.
        string myTeamId = GameSessionManager.Instance.teamID;

        if (fixture.match_participants != null)
        {
            foreach (var participant in fixture.match_participants)
            {
                // Only show MY team's players
                if (participant.team_id != myTeamId) continue;

                GameObject cellObj = Instantiate(confirmPlayerCellPrefab, confirmPlayerContentParent);
                SquadPlayersListingUI cell = cellObj.GetComponent<SquadPlayersListingUI>();

                // A cell without SquadPlayersListingUI stays in the list but gets no text or
                // listener.
                if (cell == null) continue;

                // Player name, fallback player_id
                if (cell.playerNameText != null)
                    cell.playerNameText.text = participant.player_name ?? participant.player_id;

                // State = ready_status
                if (cell.stateText != null)
                    cell.stateText.text = participant.ready_status ?? "";

                // Confirm tap — selected player_id Game Session me save karo, popup band karo
                string capturedPlayerId = participant.player_id;
                // Each listener confirms the player id copied for its own cell.
                if (cell.button != null)
                {
                    cell.button.onClick.RemoveAllListeners();
                    cell.button.onClick.AddListener(() => OnConfirmPlayerSelected(capturedPlayerId));
                }
            }
        }

        confirmPlayerPopup.SetActive(true);
    }

    /// <summary>
    /// Saves the choice as selectedSquadPlayerId before pushing the check-in screen.
    /// </summary>
    private void OnConfirmPlayerSelected(string selectedPlayerId)
    {
        Debug.Log("[ConfirmPlayer] Selected player: " + selectedPlayerId);

        if (confirmPlayerPopup != null)
            confirmPlayerPopup.SetActive(false);

        GameSessionManager.Instance.selectedSquadPlayerId = selectedPlayerId;

        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
    }

    public void CloseConfirmPlayerPopup()
    {
        if (confirmPlayerPopup != null)
            confirmPlayerPopup.SetActive(false);
    }

    /// <summary>
    /// Closes the proceed-to-play popup through NavigationDirector.
    /// </summary>
    public void OnBackPlayClick()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.proceedToPlay);
    }

    /// <summary>
    /// Closes the match-not-started popup through NavigationDirector.
    /// </summary>
    public void OnBackClickMatch()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.matchNotStarted);
    }
}
