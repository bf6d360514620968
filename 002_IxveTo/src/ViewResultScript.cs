/*
 * Runs a tournament results screen with eight tabs: final results, round summary, points
 * breakdown, winner, info, participants, fixtures and current standings. OnEnable decides whether
 * the screen is being reopened on the same tournament through a go-back navigation, wires the
 * header buttons, and opens the tab named in GameSessionManager.viewResultTargetInitialTab. Each
 * Open* method hides every panel, shows its own panel, restyles the tab strips and, for most tabs,
 * starts a request on an API singleton. The public response fields and Generate* methods then
 * build rows from prefabs and start RebuildAndEnableScrollCoroutine, which rebuilds the layouts,
 * re-enables the main scroll and fades the panels back in. currentActiveTab, startIndex,
 * currentLeaderboardType and tournamentId are the shared state that decide whether a tab opens
 * again and whether a final-results response still applies.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One MonoBehaviour owns every tab of the screen, so all tabs share the same loaders, main scroll
/// and session-derived ids, and switching tabs only toggles panels rather than loading new scenes.
/// </summary>
public class ViewResultScript : MonoBehaviour
{
    /// <summary>
    /// Vertical scroll for the whole screen. It is disabled while a tab is being rebuilt
    /// (AddButtonListeners, InitViewResultPage) and is enabled again only in
    /// RebuildAndEnableScrollCoroutine, and its normalized position is what a go-back reopen saves
    /// and restores.
    /// </summary>
    public ScrollRect mainScroll;
    /// <summary>
    /// Content rect of the main scroll; it is rebuilt last in RebuildAndEnableScrollCoroutine,
    /// after all nested containers, because its size depends on theirs.
    /// </summary>
    public RectTransform mainScrollContent;
    private int frameCounter = 0; // Count frames

    private RectTransform mainScrollContentRect => mainScrollContent;
    private RectTransform participantsContentParentRect => participantsContentParent;
    private RectTransform playersParentRect => playersParent;
    private RectTransform groupsParentRect => groupsParent;
    private int frameInterval = 10; // Apply changes every X frames


    /// <summary>
    /// Each loader is null-checked, so a scene without some of them still works; the
    /// current-standings view is told through SetSmallViewLoading instead of a GameObject toggle.
    /// </summary>
    private void HideAllTabLoaders()
    {
        // HIDE ALL TAB CONTENT LOADERS
        if (loader != null) loader.SetActive(false);
        if (stagesloader != null) stagesloader.SetActive(false);
        if (groupsloader != null) groupsloader.SetActive(false);
        if (loaderViewInfoResults != null) loaderViewInfoResults.SetActive(false);
        if (viewCurrentStandingsUIScript != null) viewCurrentStandingsUIScript.SetSmallViewLoading(false);
        if (loaderFinalResults != null) loaderFinalResults.SetActive(false);
        if (loaderFixtures != null) loaderFixtures.SetActive(false);
        if (loaderWinners != null) loaderWinners.SetActive(false);
    }

    /// <summary>
    /// Accepts a final-results page only if it still matches the open tab, the requested start
    /// index, the player/team mode and the tournament; otherwise it logs and returns false without
    /// touching any state. Example: the user taps Team while page 0 for "player" is in flight; that
    /// response arrives with type "player" against current "team" and is dropped, so it cannot
    /// overwrite the team rows.
    /// </summary>
    public bool TryApplyFinalResultsResponse(
        GameData.TournamentLeaderboardResponse response,
        int responseStartIndex,
        string responseLeaderboardType,
        string responseTournamentId)
    {
        if (currentActiveTab != "final" ||
            responseStartIndex != startIndex ||
            responseLeaderboardType != currentLeaderboardType ||
            responseTournamentId != tournamentId)
        {
            Debug.Log($"[FinalResults] Ignored stale response | start: {responseStartIndex}, type: {responseLeaderboardType}");
            return false;
        }

        // The response is stored before rendering because GenerateFinalResults and
        // UpdatePerformanceStats both read leaderboardResponse rather than taking a parameter.
        leaderboardResponse = response;
        // A start index above zero means a follow-up page, so GenerateFinalResults appends instead
        // of clearing. Example: a response for start 10 is added under the ten rows from start 0;
        // it is reset right after so a later mode switch clears again.
        isPagination = responseStartIndex > 0;
        GenerateFinalResults();
        isPagination = false;
        // Clearing isLoading here, after the rows exist, is what lets OnScroll request the next
        // page.
        isLoading = false;
        // Runs after rendering so the bottom performance panel reflects the page just applied.
        UpdatePerformanceStats();
        return true;
    }

    /// <summary>
    /// Puts the full-screen loader on top of its siblings and switches off every per-tab loader, so
    /// only one spinner is visible during a cold open.
    /// </summary>
    private void ShowInitialLoader()
    {
        // SHOW GENERAL LOADER
        if (initialLoader != null)
        {
            // SetAsLastSibling moves it to the end of its parent's children, which draws it above
            // the other siblings.
            initialLoader.SetActive(true);
            initialLoader.transform.SetAsLastSibling();
        }

        // HIDE ALL OTHER TAB LOADERS
        HideAllTabLoaders();
    }

    /// <summary>
    /// Shared loader used by the round summary, points breakdown, winner, participants and fixtures
    /// tabs; final results and view info have their own loaders.
    /// </summary>
    [Header("LOADER")] public GameObject loader;
    public GameObject stagesloader;
    public GameObject groupsloader;
    public GameObject loaderViewInfoResults;
    public GameObject loaderFinalResults;
    public GameObject loaderFixtures;
    public GameObject loaderWinners;

    /// <summary>
    /// Shown by ShowInitialLoader on a cold open; OpenViewInfo checks whether it is active to avoid
    /// showing its own loader on top of it.
    /// </summary>
    [Header("INITIAL SCREEN LOADER")] public GameObject initialLoader;


    [Header("TOP TOURNAMENT INFO")] public TextMeshProUGUI tournamentNameText;
    public Image bannerImage;
    public Image tournamentLogoImage;
    public Sprite defaultTournamentLogoImage;
    public Sprite defaultBanner;


    /// <summary>
    /// False until the first OnEnable finishes, so the very first enable can never be treated as a
    /// same-tournament reopen.
    /// </summary>
    private bool hasEnabledBefore;

    // Flags the upcoming OnEnable's scroll reset to be skipped. Set only
    // when the screen is being reopened from a go-back navigation—the
    // shared ViewResult view is reused across openers, so the normal
    // open paths need the fresh top-of-content reset.
    private bool suppressNextMainScrollReset;
    /// <summary>
    /// Tournament id seen on the previous enable; a reopen only counts as "same" when the session
    /// tournament id still equals it.
    /// </summary>
    private string lastOpenedTournamentId;
    /// <summary>
    /// Saved vertical normalized position of the main scroll, where 1 is the top and 0 the bottom;
    /// it starts at the top.
    /// </summary>
    private float savedMainScrollPosition = 1f;

    /// <summary>
    /// Only used here to switch off its small loader when the tab loaders are hidden.
    /// </summary>
    public ViewCurrentStandingsUIScript viewCurrentStandingsUIScript;

    /// <summary>
    /// Buttons of the main header tab strip; the matching *Temp buttons below sit in the fixed copy
    /// of the header, and AddButtonListeners wires both sets to the same Open* methods.
    /// </summary>
    [Header("TABS")] public Button finalResultsBtn;
    public Button roundSummaryBtn;
    public Button pointsBreakdownBtn;
    public Button winnerBtn;
    public Button viewInfoBtn;
    public Button participantsBtn;
    public Button fixturesBtn;
    public Button currentStandingsBtn;

    /// <summary>
    /// Groups the visuals of one tab in both headers so SelectTab and ResetTab can restyle the main
    /// and the fixed copy in one call; the selected and normal icons are shared by both copies.
    /// </summary>
    [Serializable]
    public class TabUI
    {
        [Header("Main Scroll Header Elements")]
        public Button button;
        public TMP_Text text;
        public Image icon;
        public GameObject underline;

        [Header("Temp Fixed Header Elements")]
        public Button tempButton;
        public TMP_Text tempText;
        public Image tempIcon;
        public GameObject tempUnderline;

        [Header("Shared Assets")]
        public Sprite selectedIcon;
        public Sprite normalIcon;
    }

    /// <summary>
    /// Fixed-header copies of the tab buttons; they must all be assigned, because
    /// AddButtonListeners uses them without null checks.
    /// </summary>
    public Button finalResultsBtnTemp;
    public Button roundSummaryBtnTemp;
    public Button pointsBreakdownBtnTemp;
    public Button winnerBtnTemp;
    public Button viewInfoBtnTemp;
    public Button participantsBtnTemp;
    public Button fixturesBtnTemp; 
    public Button currentStandingsBtnTemp; 

    /// <summary>
    /// The two horizontal tab strips; OnHorizontalScroll mirrors whichever one moves onto the
    /// other, and RestoreTopTabScroll drives both to the active tab.
    /// </summary>
    [Header("Horizontal Scroll Rect Systems")]
    public ScrollRect mainScrollRect; 
    public ScrollRect tempScrollRect; 

    /// <summary>
    /// Per-tab visuals passed to SelectTab; each Open* method selects its own entry.
    /// </summary>
    public TabUI finalResultsTab;
    public TabUI roundSummaryTab;
    public TabUI pointsBreakdownTab;
    public TabUI winnerTab;
    public TabUI viewInfoTab;
    public TabUI participantsTab;
    public TabUI fixturesTab;
    public TabUI currentStandingsTab;



    /// <summary>
    /// After any Open* call exactly one of these eight panels is active. The first seven must carry
    /// a CanvasGroup, because InitViewResultPage reads it without a null check to fade them to 0;
    /// currentStandingsPanel is only toggled, never faded.
    /// </summary>
    public GameObject finalResultsPanel;
    public GameObject roundSummaryPanel;
    public GameObject pointsBreakdownPanel;
    public GameObject winnersPanel;
    public GameObject viewInfoPanel;
    public GameObject participantsPanel;
    public GameObject fixturesPanel;
    public GameObject currentStandingsPanel;


    /// <summary>
    /// Rows of the final-results list; its childCount is what OnScroll compares with total_count,
    /// and it also holds the loading row while a page is in flight.
    /// </summary>
    [Header("LEADERBOARD")] public Transform leaderboardParent;
    public GameObject leaderboardEntryPrefab;
    public GameObject teamLeaderboardPrefab;

    /// <summary>
    /// Vertical scroll of the final-results list; OnEnable subscribes OnScroll to it and OnDisable
    /// removes that listener again.
    /// </summary>
    [Header("SCROLL")] public ScrollRect leaderboardScrollRect;


    [Header("SCROLL SIZE")] public RectTransform scrollViewRect;


    /// <summary>
    /// Bottom summary of the current user's own result, filled by UpdatePerformanceStats.
    /// </summary>
    [Header("BOTTOM PERFORMANCE")] public TextMeshProUGUI bestPositionText;
    public TextMeshProUGUI bestTimeText;
    public TextMeshProUGUI totalPointsEarnedText;
    public GameObject performanceRoot;


    [Header("BOTTOM BUTTONS")] public Button shareResultsButton;
    public Button backButton;

    /// <summary>
    /// Two image pairs for the player/team switch; SetModeTab always shows exactly one of each
    /// pair.
    /// </summary>
    [Header("Mode Tabs")] public GameObject selectedPlayerImage; // green bg player
    public GameObject unSelectedPlayerImage; //black bg player
    public GameObject selectedTeamImage; // green bg team
    public GameObject unSelectedTeamImage; //black bg team

    /// <summary>
    /// Text colors applied by SelectTab and ResetTab to both header copies.
    /// </summary>
    [Header("TAB VISUALS")] public Color selectedColor;
    public Color normalColor;
    /// <summary>
    /// Either "player" or "team". Every Open* method other than OpenFinalResults sets it to
    /// "player"; only OpenFinalResults and the team button keep or set "team".
    /// </summary>
    public string currentLeaderboardType = "player"; // player or team
    public TextMeshProUGUI fastestLapBonus;
    public TextMeshProUGUI cleanRaceBonus;
    public TextMeshProUGUI totalPoints;

    /// <summary>
    /// Page size; LoadNextPage advances startIndex by this amount, so the requested starts run 0,
    /// 10, 20 and so on.
    /// </summary>
    [Header("PAGINATION")] private int pageLength = 10;
    /// <summary>
    /// True while a next-page request is in flight; OnScroll ignores scroll events while it is set,
    /// and TryApplyFinalResultsResponse clears it.
    /// </summary>
    public bool isLoading;
    /// <summary>
    /// Set to false once the row count reaches total_count, after which OnScroll stops paging until
    /// a fresh load resets it.
    /// </summary>
    private bool hasMoreData = true;
    private bool isInitialLoad = true;
    /// <summary>
    /// Start index of the most recent final-results request; TryApplyFinalResultsResponse compares
    /// incoming pages against it.
    /// </summary>
    private int startIndex = 0;
    public bool isPagination;
    /// <summary>
    /// Key of the open tab ("final", "roundsummary", "points", "winner", "ViewResult",
    /// "participants", "fixtures", "currentstandings"). Each Open* method returns early if its key
    /// is already set, and OnEnable empties it so the first open after enabling always runs.
    /// </summary>
    private string currentActiveTab = "";

    /// <summary>
    /// Records that the current user was found on some page already, so a later page without them
    /// leaves the performance panel as it is instead of hiding it.
    /// </summary>
    private bool performanceStatsFound = false;

    [Header("LOADING PREFAB")] public GameObject loadingPrefab;

    /// <summary>
    /// The one in-flight loading row, if any; LoadNextPage creates it only when none exists, and
    /// GenerateFinalResults destroys it.
    /// </summary>
    private GameObject currentLoadingObj;

    /// <summary>
    /// Holds only the latest page, not all loaded rows, so UpdatePerformanceStats and
    /// OnClickPlayerCard search that page alone.
    /// </summary>
    public GameData.TournamentLeaderboardResponse leaderboardResponse;


    /// <summary>
    /// Containers for the points-breakdown tab: the base-points table on the left and the per-round
    /// rows on the right.
    /// </summary>
    [Header("POINTS BREAKDOWN")] public Transform leftPointsParent;
    public Transform roundsParent;
    public GameObject leftPointsPrefab;
    public GameObject roundsPrefab;
    public ScrollRect leftScrollRect;
    public ScrollRect rightScrollRect;

    /// <summary>
    /// Refreshed from GameSessionManager.tournamentID by most tab and stage handlers before each
    /// request, so the session value wins over whatever was stored here.
    /// </summary>
    public string tournamentId;
    public string userID;
    public string teamID;

    /// <summary>
    /// Read by GeneratePointsBreakdown, GenerateRounds and UpdateFooterData.
    /// </summary>
    public GameData.TournamentPointsBreakdownResponse tournamentPointsBreakdownResponse;

    /// <summary>
    /// Group chips of the participants tab; groupsParentObj is the surrounding container that is
    /// hidden when there are no groups.
    /// </summary>
    [Header("GROUPS")]
    public RectTransform groupsParent;
    public GameObject groupsPrefab;
    public GameObject groupsParentObj;
    /// <summary>
    /// Chips built by GenerateStageGroups, in creation order; index 0 is the one auto-clicked.
    /// </summary>
    private List<GroupPrefabUI> allGroupButtons = new List<GroupPrefabUI>();

    /// <summary>
    /// Group cards of the round summary tab, built by GenerateRoundSummaryGroups.
    /// </summary>
    [Header("GROUPS")] public Transform groupParent;
    public GameObject groupPrefab;


    // =========================================================
    // PARTICIPANTS / STAGE LEADERBOARD
    // =========================================================

    public GameObject stagePrefab;
    public RectTransform participantsContentParent;

    /// <summary>
    /// Stage list shared by two tabs: GenerateParticipants and GenerateRoundSummaryStages both read
    /// this same field.
    /// </summary>
    public GameData.TournamentStagesResponse participantsResponse;
    [SerializeField] private ScrollRect participantScrollRect;
    /// <summary>
    /// Stage chips of the participants tab, in the same order as participantsResponse.data, which
    /// AutoSelectFirstStage relies on.
    /// </summary>
    private List<StagePrefabUI> allStageButtons = new List<StagePrefabUI>();
    /// <summary>
    /// Last clicked stage and group ids, used to ignore a second click on the same chip; the clear
    /// methods reset them to null so the auto-click on a fresh list is not swallowed.
    /// </summary>
    private string selectedParticipantStageId;
    private string selectedParticipantGroupId;

    // SQUAD -> STAGE PLAYERS
    private string selectedRoundSummaryStageId;
    /// <summary>
    /// Input of GenerateStagePlayers; besides an API response it can be a response built locally by
    /// LoadGroupPlayers from one group's lists.
    /// </summary>
    public GameData.SquadListingTeamAndPlayerResponse squadListingTeamAndPlayerResponse;
    public GameData.TeamPlayersSquadResponse teamPlayersSquadResponse;
    public GameData.SquadGroupResponse groupResponse;

    /// <summary>
    /// Top tab strip that OnEnable resets to the left and RestoreTopTabScroll moves to the active
    /// tab.
    /// </summary>
    [Header("TOP TAB SCROLL")] public ScrollRect topTabsScrollRect;
    /// <summary>
    /// Fixed copy of the header; OnEnable and ShowMainHeadingParent hide it and make the main
    /// heading fully visible and clickable.
    /// </summary>
    [SerializeField] private GameObject headingParentTemp;
    [SerializeField] private CanvasGroup headingParentCanvasGroup;

    /// <summary>
    /// When left unassigned these are created by SetupCustomContentFitters;
    /// RebuildAndEnableScrollCoroutine forces them and RefreshContentSizes asks them for an update.
    /// </summary>
    [Header("CUSTOM CONTENT FITTERS")]
    public CustomContentSizeFitter mainContentFitter;
    public CustomContentSizeFitter participantsMainContentFitter;
    public CustomContentSizeFitter participantPlayersContentFitter;
    public CustomContentSizeFitter participantStageContentFitter;
    public CustomContentSizeFitter participantGroupContentFitter;
    public CustomContentSizeFitter roundSummaryMainContentFitter;
    public CustomContentSizeFitter roundSummaryGroupContentFitter;

    /// <summary>
    /// Player and team cards of the participants tab, filled by GenerateStagePlayers.
    /// </summary>
    [Header("STAGE PLAYERS")] public RectTransform playersParent;
    public GameObject playerPrefab;

    /// <summary>
    /// Empty-state object shared by the participants stage, group and player views.
    /// </summary>
    public GameObject noDataText;
    // ========================= TEAM POPUP SECTION =========================

    [Header("TEAM POPUP")] public GameObject teamPlayersPopup;
    /// <summary>
    /// Row container and prefab of the team players popup, filled by GenerateTeamPopupPlayers.
    /// </summary>
    public Transform activePlayersParent;
    public GameObject activePlayerPrefab;


    /// <summary>
    /// Re-entry guard for OnHorizontalScroll so mirroring one strip onto the other does not bounce
    /// back.
    /// </summary>
    private bool isSyncingScroll = false;

    /// <summary>
    /// Empty-state object and message text of the points breakdown tab; GenerateRounds chooses the
    /// message.
    /// </summary>
    [Header("POINTS BREAKDOWN")]
    public GameObject noDataPointsBreakdownObj;
    public TextMeshProUGUI nonDataText;
    public GameObject footerParent;
    public GameObject yourPointsParent;

    /// <summary>
    /// Footer of the points breakdown tab, filled by UpdateFooterData from the round data.
    /// </summary>
    [Header("FOOTER")]
    public TextMeshProUGUI footerRankText;
    public TextMeshProUGUI footerTotalPointsText;
    public TextMeshProUGUI nextRoundsText;
    public GameObject nextRoundsParent;
    public Image nextLine;
    public Image footerRankImage;
    public Sprite firstRankSprite;
    public Sprite secondRankSprite;
    public Sprite thirdRankSprite;
    public TextMeshProUGUI normalRankText;

    // ================= ROUNDS SUMMARY =================

    // ROUND SUMMARY STAGES 
    [Header("ROUND SUMMARY STAGES")]
    public Transform roundSummaryStageParent; 
    /// <summary>
    /// Stage chips of the round summary tab; roundSummaryStageButtons keeps them in creation order.
    /// </summary>
    public GameObject roundSummaryStagePrefab;
    public GameData.TournamentRoundSummaryResponse tournamentRoundSummaryResponse;
    public ScrollRect roundSummaryScrollRect;

    /// <summary>
    /// Round summary stage chips; index 0 is clicked automatically by
    /// AutoSelectFirstRoundSummaryStage.
    /// </summary>
    private List<RoundSummaryStagePrefabUI> roundSummaryStageButtons =
        new List<RoundSummaryStagePrefabUI>();
    /// <summary>
    /// Shown when the selected round summary stage has no groups.
    /// </summary>
    public TextMeshProUGUI NoGroupDataText;
    public ScrollRect roundSummaryStagesScrollRect;

    /// <summary>
    /// Details block that OnClickRoundSummaryStage hides for group and window stages.
    /// </summary>
    [Header("DETAILS PANEL")] public GameObject detailsPanel;
    public GameObject formatTypePanel;
    /// <summary>
    /// Empty state of final results; Update keeps the leaderboard scroll view active exactly when
    /// this object is inactive.
    /// </summary>
    public GameObject finalResultsNoDataObj;

    // ROUND SUMMARY FOOTER
    [Header("ROUND SUMMARY FOOTER")]
    public TextMeshProUGUI myPositionText;
    /// <summary>
    /// Fields of the round summary footer; GenerateRoundSummaryFooter fills them and
    /// ClearRoundSummaryFooter resets them to "--".
    /// </summary>
    public TextMeshProUGUI bestLapText;
    public TextMeshProUGUI completedLapsText;
    public TextMeshProUGUI totalPointsEarned;
    public TextMeshProUGUI myRank;
    public TextMeshProUGUI myOverallRank;
    public TextMeshProUGUI myPoints;
    public TextMeshProUGUI finishPointsText;
    public TextMeshProUGUI fastestLapPointsText;
    public TextMeshProUGUI cleanRacePointsText;
    public TextMeshProUGUI overallPointsText;
    public TextMeshProUGUI penaltyPointsText;

    // ROUND SUMMARY DETAILS
    [Header("ROUND SUMMARY DETAILS")]
    public TextMeshProUGUI roundTournamentNameText;
    /// <summary>
    /// Fields of the round summary details block; GenerateRoundSummaryDetails fills them from the
    /// first stage of the response.
    /// </summary>
    public Image roundBannerImage;
    public TextMeshProUGUI trackNameText;
    public TextMeshProUGUI lapsCountText;
    public TextMeshProUGUI bestLapTimeText;
    public TextMeshProUGUI pointsEarned;
    public TextMeshProUGUI innerRankText;
    public TextMeshProUGUI tourText;
    public GameObject summaryMessageRoot;
    /// <summary>
    /// Top banner rect that GenerateRoundSummaryFooter resizes when the summary message is shown.
    /// </summary>
    public RectTransform topBannerBg;

    public TextMeshProUGUI tourStatusText;
    public TextMeshProUGUI tournamentDateText;

    /// <summary>
    /// Entry point for each activation. It decides whether to keep the scroll position, resets
    /// header state, wires listeners, opens the requested tab and clears the top info before
    /// LoadTournamentData refills it.
    /// </summary>
    private void OnEnable()
    {
        Debug.Log("[ScrollFix] SCROLLFIX_BUILD_MARKER_V4 - ViewResultScript.OnEnable fired");

        // Detect reopen of the same tournament detail under a go-back navigation.
        string currentTournamentId = GameSessionManager.Instance.tournamentID;
        // True when the navigation system reports that this activation came from going back; a
        // missing NavigationDirector counts as not going back.
        bool cameFromGoBack = NavigationDirector.Instance != null && NavigationDirector.Instance.LastActivationWasGoBack;
        // All three must hold. Example: open tournament A, push a profile, go back: enabled
        // before, same id, go-back, so true. Open tournament B from a listing: the id differs, so
        // false and the screen starts at the top.
        bool isSameTournamentReopen = hasEnabledBefore && currentTournamentId == lastOpenedTournamentId && cameFromGoBack;
        // The position has to be read before anything below resets the scroll, because
        // InitViewResultPage and SnapMainScrollToTop overwrite it.
        if (isSameTournamentReopen && mainScroll != null)
        {
            // Capture the main scroll offset BEFORE OnEnable-driven resets wipe it,
            // so RebuildAndEnableScrollCoroutine can reapply it after layout builds.
            savedMainScrollPosition = mainScroll.verticalNormalizedPosition;
            // Tells ResetMainScrollPosition to use the saved value instead of the top until the
            // next rebuild clears the flag.
            suppressNextMainScrollReset = true;
        }
        else
        {
            // Cleared on every other path so a flag left from an earlier enable cannot carry a
            // stale position into a fresh open.
            suppressNextMainScrollReset = false;
        }
        // Updated on every enable, so the next comparison is against the tournament shown now.
        lastOpenedTournamentId = currentTournamentId;

        // In the same-context reopen case only the initial loader is hidden;
        // the cold-open and cross-tournament-reopen paths show it and hide the tab loaders.
        if (isSameTournamentReopen)
        {
            // On a same-tournament reopen no full-screen loader is shown; the tab loaders are left
            // to the tab that opens.
            if (initialLoader != null)
                initialLoader.SetActive(false);
        }
        else
        {
            // Cold opens and opens of another tournament show the full-screen loader and hide
            // every tab loader.
            ShowInitialLoader();
        }

        Debug.Log($"[ScrollFix] ViewResultScript.OnEnable start | " +
                  $"hasEnabledBefore(before)={hasEnabledBefore} " +
                  $"cameFromGoBack={cameFromGoBack} isSameTournamentReopen={isSameTournamentReopen} " +
                  $"savedMainScrollPosition={savedMainScrollPosition} suppressNextMainScrollReset={suppressNextMainScrollReset} " +
                  $"viewResultTargetInitialTab={GameSessionManager.Instance.viewResultTargetInitialTab}");

        // Set only after the reopen check, so the check above sees the value from before this
        // enable.
        hasEnabledBefore = true;
        // Emptied so the Open* call below is not skipped by its own "already open" check when the
        // same tab was open before the screen was disabled.
        currentActiveTab = "";

        // The global loading screen is switched off again by LoadTournamentData at the end of this
        // method, and also by GenerateFinalResults and GenerateParticipants.
        UiManager.Instance.SetLoadingScreen(true);

        // Heading state is reset here because a previous visit may have left the fixed header
        // showing or the main heading faded out.
        headingParentTemp.SetActive(false);
        headingParentCanvasGroup.alpha = 1f;
        headingParentCanvasGroup.interactable = true;
        headingParentCanvasGroup.blocksRaycasts = true;

        // Removes and re-adds the tab and strip listeners, and disables the main scroll until the
        // first rebuild finishes.
        AddButtonListeners();

        // Must run before any tab opens, because the rebuild coroutine started by the tab reads
        // these fitters.
        SetupCustomContentFitters();

        // Starts the tab strip at the left; RestoreTopTabScroll later moves it to the requested
        // tab.
        topTabsScrollRect.horizontalNormalizedPosition = 0f;

        // Known tab keys open their tab and then scroll the strip to it; "ViewResult" and any
        // unknown key fall through to the info tab with the strip left at the start.
        switch (GameSessionManager.Instance.viewResultTargetInitialTab)
        {
            case "fixtures":
                OpenFixtures();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "participants":
                OpenParticipants();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "winner":
                OpenWinner();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "roundsummary":
                OpenRoundSummary();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "points":
                OpenPointsBreakdown();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "final":
                OpenFinalResults();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "currentstandings":
                OpenCurrentStandings();
                StartCoroutine(RestoreTopTabScroll());
                break;
            case "ViewResult":
            default:
                topTabsScrollRect.horizontalNormalizedPosition = 0f;
                OpenViewInfo();
                break;
        }

        // Paired with the removal in OnDisable so repeated enables do not stack OnScroll handlers.
        leaderboardScrollRect.onValueChanged.AddListener(OnScroll);
        // Only assigned here; nothing in this class reads it afterwards.
        isInitialLoad = false;

        // Clears the header and restores the default images first, so a previous tournament's
        // name, status, date, logo or banner is not shown while LoadTournamentData runs.
        if (tournamentNameText != null) tournamentNameText.text = "";
        if (tourText != null) tourText.text = "";
        if (tournamentDateText != null) tournamentDateText.text = "";
        if (tournamentLogoImage != null) tournamentLogoImage.sprite = defaultTournamentLogoImage;
        if (bannerImage != null) bannerImage.sprite = defaultBanner;

        // Fills the header from cached tournament data and switches the global loading screen off.
        LoadTournamentData();

        // The share button stays hidden; every Open* method also hides it.
        shareResultsButton.gameObject.SetActive(false);
    }
    /// <summary>
    /// Runs every frame and keeps the leaderboard scroll view active exactly when the final-results
    /// empty state is inactive. It checks the scroll view's activeInHierarchy, so a scroll view
    /// that is only hidden because its parent panel is off is also switched on.
    /// </summary>
    private void Update()
    {
        // Hide scroll view when no data is shown
        if (finalResultsNoDataObj != null && finalResultsNoDataObj.activeSelf && leaderboardScrollRect != null &&
            leaderboardScrollRect.gameObject.activeInHierarchy)
            leaderboardScrollRect.gameObject.SetActive(false);

        // Show scroll view when no data is hidden
        if (finalResultsNoDataObj != null && !finalResultsNoDataObj.activeSelf && leaderboardScrollRect != null &&
            !leaderboardScrollRect.gameObject.activeInHierarchy)
            leaderboardScrollRect.gameObject.SetActive(true);
    }


    // ---------------------------
    // BUTTON LISTENERS
    // ---------------------------
    #region RESET ALL SCREENS

    public void InitViewResultPage()
    {
        // Prepares a tab switch: it applies the start position (the saved one on a pending go-back
        // restore, else the top), disables the main scroll, hides the tab loaders and fades seven
        // panels to alpha 0 so rows built afterwards stay invisible until
        // RebuildAndEnableScrollCoroutine raises them to 1.
        ResetMainScrollPosition();
        
        // Disable scroll temporarily
        if (mainScroll != null) mainScroll.enabled = false;

        // ALWAYS HIDE ALL TAB LOADERS
        HideAllTabLoaders();

        // Each of these GetComponent calls expects a CanvasGroup on the panel; without one this
        // line throws.
        finalResultsPanel.GetComponent<CanvasGroup>().alpha = 0f;
        roundSummaryPanel.GetComponent<CanvasGroup>().alpha = 0f;
        pointsBreakdownPanel.GetComponent<CanvasGroup>().alpha = 0f;
        participantsPanel.GetComponent<CanvasGroup>().alpha = 0f;
        winnersPanel.GetComponent<CanvasGroup>().alpha = 0f;
        fixturesPanel.GetComponent<CanvasGroup>().alpha = 0f;
        viewInfoPanel.GetComponent<CanvasGroup>().alpha = 0f;
    }
    
    /// <summary>
    /// Unlike ResetMainScrollPosition, this ignores the saved position and always goes to the top.
    /// The Open* methods call it after InitViewResultPage, so a pending go-back position is
    /// overwritten here and only reapplied when RebuildAndEnableScrollCoroutine calls
    /// ResetMainScrollPosition.
    /// </summary>
    private void SnapMainScrollToTop()
    {
        // Does nothing when no main scroll is assigned.
        if (mainScroll == null)
            return;

        // For a vertical ScrollRect a normalized position of 1 shows the top of the content.
        mainScroll.verticalNormalizedPosition = 1f;
    }


    /// <summary>
    /// Applies the saved position while a go-back restore is pending and the top otherwise; it does
    /// nothing when no main scroll is assigned.
    /// </summary>
    private void ResetMainScrollPosition()
    {
        if (mainScroll == null)
            return;

        // Stops any remaining scroll inertia so its velocity does not move the content away from
        // the position set next.
        mainScroll.StopMovement();

        // Fresh-open / cross-tournament reopen paths land at the top of the
        // content. Same-context go-back reopens apply the saved offset instead.
        float appliedPosition = suppressNextMainScrollReset
            ? savedMainScrollPosition
            : 1f;
        // Example: on a go-back reopen with 0.4 saved, this sets 0.4; on any other open it sets 1,
        // the top.
        mainScroll.verticalNormalizedPosition = appliedPosition;
        Debug.Log($"[ScrollFix] ResetMainScrollPosition | " +
                  $"suppressNextMainScrollReset={suppressNextMainScrollReset} " +
                  $"applied={appliedPosition}");
    }

    // Reapplies the saved main scroll offset while a go-back restore is pending.
    public void ReapplySavedMainScrollPosition()
    {
        // Public helper that does nothing unless a go-back restore is still pending, so calling it
        // during a fresh open cannot move the scroll away from the top.
        if (mainScroll == null || !suppressNextMainScrollReset)
        {
            Debug.Log($"[ScrollFix] ReapplySavedMainScrollPosition SKIPPED | " +
                      $"mainScroll={(mainScroll != null ? "assigned" : "null")} " +
                      $"suppressNextMainScrollReset={suppressNextMainScrollReset}");
            return;
        }
        Debug.Log($"[ScrollFix] ReapplySavedMainScrollPosition applying | " +
                  $"savedMainScrollPosition={savedMainScrollPosition}");
        mainScroll.verticalNormalizedPosition = savedMainScrollPosition;
    }

    /// <summary>
    /// Finishes every tab update. It waits for the end of the frame so newly instantiated rows are
    /// in the hierarchy, rebuilds the nested containers first and the main content last, forces a
    /// canvas update, enables the main scroll at its start position and fades the panels back in.
    /// Several Generate* methods and OpenCurrentStandings start it, including on their empty-data
    /// paths.
    /// </summary>
    public IEnumerator RebuildAndEnableScrollCoroutine()
    {
        // WAIT ONLY ONE FRAME
        yield return new WaitForEndOfFrame();

        // IMMEDIATE REBUILDS
        if (playersParent != null)
        {
            // Inner lists are rebuilt before their parents because each parent's size is computed
            // from its children; reversing the order would size the parents from stale child
            // sizes.
            LayoutRebuilder.ForceRebuildLayoutImmediate(playersParent.GetComponent<RectTransform>());
            if (participantPlayersContentFitter != null)
                participantPlayersContentFitter.ForceUpdate();
        }

        if (groupsParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(groupsParent.GetComponent<RectTransform>());
            if (participantStageContentFitter != null)
                participantStageContentFitter.ForceUpdate();
        }

        if (groupsParentObj != null)
        {
            RectTransform groupsParentRect = groupsParentObj.GetComponent<RectTransform>();
            if (groupsParentRect != null)
                LayoutRebuilder.ForceRebuildLayoutImmediate(groupsParentRect);
        }

        if (participantsContentParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(participantsContentParent.GetComponent<RectTransform>());
            if (participantsMainContentFitter != null)
                participantsMainContentFitter.ForceUpdate();
        }

        if (roundSummaryStageParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(roundSummaryStageParent.GetComponent<RectTransform>());
            if (roundSummaryMainContentFitter != null)
                roundSummaryMainContentFitter.ForceUpdate();
        }

        if (groupParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(groupParent.GetComponent<RectTransform>());
            if (roundSummaryGroupContentFitter != null)
                roundSummaryGroupContentFitter.ForceUpdate();
        }

        if (leaderboardParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(leaderboardParent.GetComponent<RectTransform>());
        }

        if (leftPointsParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(leftPointsParent.GetComponent<RectTransform>());
        }

        if (roundsParent != null)
        {
            LayoutRebuilder.ForceRebuildLayoutImmediate(roundsParent.GetComponent<RectTransform>());
        }

        // FINAL FORCED REBUILD
        if (mainScrollContent != null)
        {
            // The main content goes last because it contains every tab container rebuilt above.
            LayoutRebuilder.ForceRebuildLayoutImmediate(mainScrollContent.GetComponent<RectTransform>());
            if (mainContentFitter != null)
                mainContentFitter.ForceUpdate();
        }

        // Flushes pending canvas updates so the scroll bounds match the new sizes before a
        // position is applied.
        Canvas.ForceUpdateCanvases();

        // ENABLE SCROLL
        if (mainScroll != null)
        {
            // The scroll is enabled before the position is set, so the position is applied to the
            // fully rebuilt content.
            mainScroll.enabled = true;
            // On a pending go-back restore this is where the saved offset finally sticks, after
            // the tab opener had snapped to the top.
            ResetMainScrollPosition();
            // Cleared after the first rebuild, so any later rebuild in the same visit, such as one
            // after clicking a stage, goes back to the top.
            suppressNextMainScrollReset = false;
            Debug.Log($"[ScrollFix] RebuildAndEnableScrollCoroutine cleared suppressNextMainScrollReset | " +
                      $"final mainScroll={mainScroll.verticalNormalizedPosition}");
        }

        // SHOW ALL
        if (finalResultsPanel != null) finalResultsPanel.GetComponent<CanvasGroup>().alpha = 1f;
        // Restores the seven panels that InitViewResultPage faded out; only the active one is
        // visible, because the others stay inactive.
        if (roundSummaryPanel != null) roundSummaryPanel.GetComponent<CanvasGroup>().alpha = 1f;
        if (pointsBreakdownPanel != null) pointsBreakdownPanel.GetComponent<CanvasGroup>().alpha = 1f;
        if (participantsPanel != null) participantsPanel.GetComponent<CanvasGroup>().alpha = 1f;
        if (winnersPanel != null) winnersPanel.GetComponent<CanvasGroup>().alpha = 1f;
        if (fixturesPanel != null) fixturesPanel.GetComponent<CanvasGroup>().alpha = 1f;
        if (viewInfoPanel != null) viewInfoPanel.GetComponent<CanvasGroup>().alpha = 1f;

        Debug.Log("Layout Rebuilt and Scroll Rect Enabled Safely!");
    }

    
    #endregion
    
    #region DEFAULT SCREENS INITIALIZATION

    // Returns the tab button RectTransform corresponding to viewResultTargetInitialTab,
    // used to scroll the top tab strip to the tab the player was navigated for.
    private RectTransform GetActiveTabButtonRect()
    {
        switch (GameSessionManager.Instance.viewResultTargetInitialTab)
        {
            case "fixtures":
                return fixturesBtn != null ? fixturesBtn.transform as RectTransform : null;
            case "participants":
                return participantsBtn != null ? participantsBtn.transform as RectTransform : null;
            case "winner":
                return winnerBtn != null ? winnerBtn.transform as RectTransform : null;
            case "roundsummary":
                return roundSummaryBtn != null ? roundSummaryBtn.transform as RectTransform : null;
            case "points":
                return pointsBreakdownBtn != null ? pointsBreakdownBtn.transform as RectTransform : null;
            case "final":
                return finalResultsBtn != null ? finalResultsBtn.transform as RectTransform : null;
            case "currentstandings":
                return currentStandingsBtn != null ? currentStandingsBtn.transform as RectTransform : null;
            // Both the explicit info key and the empty key map to the info tab button, matching
            // the default branch of OnEnable.
            case "ViewResult":
            case "":
            default:
                return viewInfoBtn != null ? viewInfoBtn.transform as RectTransform : null;
        }
    }

    // Computes the normalized scroll position that brings target's rect fully
    // into view (left-biased, only scrolls when target is partially off-screen).
    private float CalculateHorizontalNormalizedPositionToShow(RectTransform target, ScrollRect scrollRect)
    {
        // With nothing to measure it keeps the strip where it is, or returns 0 when there is no
        // scroll rect at all.
        if (target == null || scrollRect == null || scrollRect.content == null)
            return scrollRect != null ? scrollRect.horizontalNormalizedPosition : 0f;

        // The viewport falls back to the ScrollRect's own rect when no viewport is assigned.
        RectTransform content = scrollRect.content;
        RectTransform viewport = scrollRect.viewport != null
            ? scrollRect.viewport
            : scrollRect.GetComponent<RectTransform>();

        // The widths are in each rect's own units, which are assumed to share the same scale for
        // the ratio below.
        float contentWidth = content.rect.width;
        float viewportWidth = viewport.rect.width;
        // When all tabs fit there is nothing to scroll, so the strip stays at the left.
        if (contentWidth <= viewportWidth)
            return 0f;

        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right; corners 0 and 2
        // give the horizontal extent of the tab.
        Vector3[] worldCorners = new Vector3[4];
        target.GetWorldCorners(worldCorners);
        // The corners are converted into the content's local space so they can be compared with
        // the content width.
        Vector3 localBL = content.InverseTransformPoint(worldCorners[0]);
        Vector3 localTR = content.InverseTransformPoint(worldCorners[2]);

        // Subtracting xMin measures from the content's left edge whatever its pivot; Min and Max
        // keep the order right even if the rect is mirrored.
        float targetMinX = Mathf.Min(localBL.x, localTR.x) - content.rect.xMin;
        float targetMaxX = Mathf.Max(localBL.x, localTR.x) - content.rect.xMin;

        // Example: content 1000 wide, viewport 400 gives visibleNorm 0.4; a tab spanning x 700 to
        // 800 gives 0.7 to 0.8.
        float targetMinNorm = targetMinX / contentWidth;
        float targetMaxNorm = targetMaxX / contentWidth;
        float visibleNorm = viewportWidth / contentWidth;

        // The current position is both the input and the fallback result, so a tab already in view
        // leaves the strip unchanged.
        float currentPos = scrollRect.horizontalNormalizedPosition;
        // Position 0 shows the left end and 1 the right end, so the visible window starts at pos ×
        // (1 − visible). Example: position 0 with visibleNorm 0.4 shows 0 to 0.4 of the content.
        float viewMin = currentPos * (1f - visibleNorm);
        float viewMax = viewMin + visibleNorm;

        float target_;
        // A tab past the right edge is aligned to the right edge of the view, and one past the
        // left edge to the left edge; the right edge is checked first. Example: 0.8 > 0.4, so the
        // window should start at 0.8 − 0.4 = 0.4.
        if (targetMaxNorm > viewMax)
            target_ = targetMaxNorm - visibleNorm;
        else if (targetMinNorm < viewMin)
            target_ = targetMinNorm;
        else
            return currentPos;

        // Clamped so the window start stays between 0 and 1.
        target_ = Mathf.Clamp01(target_);
        float scrollRange = 1f - visibleNorm;
        // The window start is turned back into a scroll position: 0.4 / 0.6 ≈ 0.667, and 0.667 ×
        // 0.6 puts the window at 0.4 to 0.8. The guard avoids dividing by a range of about zero.
        return scrollRange > 0.0001f ? Mathf.Clamp01(target_ / scrollRange) : 0f;
    }

    // Drives all three tab-strip ScrollRects to the normalized position of the active tab,
    // re-locking the snap across a few frames so later layout passes
    // can't drag the strip back to horizontal-position 0.
    private IEnumerator RestoreTopTabScroll()
    {
        // Waits until the end of the frame so the tab buttons have their final layout before they
        // are measured.
        yield return new WaitForEndOfFrame();

        Debug.Log($"[ScrollFix] RestoreTopTabScroll STARTED | tab={GameSessionManager.Instance.viewResultTargetInitialTab} " +
                  $"topTabsScrollRect.now={(topTabsScrollRect != null ? topTabsScrollRect.horizontalNormalizedPosition.ToString() : "null")}");

        // The loop re-applies the position every frame for about 0.35 s; elapsed counts real time,
        // so a time scale of 0 cannot keep it running.
        float elapsed = 0f;
        int passCount = 0;
        float lastAppliedPos = 0f;
        // Example: at 60 frames per second this makes about 21 passes before the loop ends.
        while (elapsed < 0.35f)
        {
            // The rect is fetched again on each pass because the tab key or the button layout may
            // change while the loop runs.
            RectTransform targetRect = GetActiveTabButtonRect();
            // Positions are measured on mainScrollRect and applied to all three strips; if no
            // button rect exists, the position last saved in the session is used instead.
            float targetPos = targetRect != null
                ? CalculateHorizontalNormalizedPositionToShow(targetRect, mainScrollRect)
                : GameSessionManager.Instance.tournamentTabScrollPosition;

            // topTabsScrollRect is used without a null check, so it must be assigned.
            topTabsScrollRect.horizontalNormalizedPosition = targetPos;
            if (mainScrollRect != null)
                mainScrollRect.horizontalNormalizedPosition = targetPos;
            if (tempScrollRect != null)
                tempScrollRect.horizontalNormalizedPosition = targetPos;

            // Forces the canvas so the next measurement sees the position just applied.
            Canvas.ForceUpdateCanvases();
            lastAppliedPos = targetPos;
            passCount++;

            // Yields one frame before adding the time of that frame to elapsed.
            yield return null;
            elapsed += Time.unscaledDeltaTime;
        }

        Debug.Log($"[ScrollFix] RestoreTopTabScroll FINISHED | passes={passCount} " +
                  $"lastAppliedPos={lastAppliedPos} " +
                  $"finalTopTabsScrollRect={topTabsScrollRect.horizontalNormalizedPosition}");
    }

    /// <summary>
    /// Shows the main heading and hides the fixed copy; both checks allow scenes without either
    /// object.
    /// </summary>
    private void ShowMainHeadingParent()
    {
        if (headingParentTemp != null)
            headingParentTemp.SetActive(false);

        if (headingParentCanvasGroup != null)
        {
            headingParentCanvasGroup.gameObject.SetActive(true);
            headingParentCanvasGroup.alpha = 1f;
            headingParentCanvasGroup.interactable = true;
            headingParentCanvasGroup.blocksRaycasts = true;
        }
    }
    
    /// <summary>
    /// Creates each custom fitter only when the field is still null and its container exists, so
    /// repeated OnEnable calls do not add a second fitter. The horizontal and vertical flags differ
    /// per container: the participants and round-summary stage containers fit both axes, the others
    /// only the horizontal one.
    /// </summary>
    private void SetupCustomContentFitters()
    {
        if (mainScrollContent != null && mainContentFitter == null)
            mainContentFitter = CustomContentSizeFitter.Setup(mainScrollContent, horizontal: true, vertical: false);

        if (participantsContentParent != null && participantsMainContentFitter == null)
            participantsMainContentFitter = CustomContentSizeFitter.Setup(participantsContentParent, horizontal: true, vertical: true);

        if (playersParent != null && participantPlayersContentFitter == null)
            participantPlayersContentFitter = CustomContentSizeFitter.Setup(playersParent, horizontal: true, vertical: false);

        if (groupsParent != null && participantStageContentFitter == null)
            participantStageContentFitter = CustomContentSizeFitter.Setup(groupsParent, horizontal: true, vertical: false);

        if (groupsParentObj != null && participantGroupContentFitter == null)
        {
            RectTransform rect = groupsParentObj.GetComponent<RectTransform>();
            if (rect != null)
                participantGroupContentFitter = CustomContentSizeFitter.Setup(rect, horizontal: true, vertical: false);
        }

        if (roundSummaryStageParent != null && roundSummaryMainContentFitter == null)
        {
            RectTransform rect = roundSummaryStageParent.GetComponent<RectTransform>();
            if (rect != null)
                roundSummaryMainContentFitter = CustomContentSizeFitter.Setup(rect, horizontal: true, vertical: true);
        }

        if (groupParent != null && roundSummaryGroupContentFitter == null)
        {
            RectTransform rect = groupParent.GetComponent<RectTransform>();
            if (rect != null)
                roundSummaryGroupContentFitter = CustomContentSizeFitter.Setup(rect, horizontal: true, vertical: false);
        }
    }

    /// <summary>
    /// Asks every assigned fitter for a size update; RebuildAndEnableScrollCoroutine uses
    /// ForceUpdate instead when it rebuilds the layouts.
    /// </summary>
    public void RefreshContentSizes()
    {
        if (mainContentFitter != null)
            mainContentFitter.RequestSizeUpdate();

        if (participantsMainContentFitter != null)
            participantsMainContentFitter.RequestSizeUpdate();

        if (participantPlayersContentFitter != null)
            participantPlayersContentFitter.RequestSizeUpdate();

        if (participantStageContentFitter != null)
            participantStageContentFitter.RequestSizeUpdate();

        if (roundSummaryMainContentFitter != null)
            roundSummaryMainContentFitter.RequestSizeUpdate();

        if (roundSummaryGroupContentFitter != null)
            roundSummaryGroupContentFitter.RequestSizeUpdate();
    }

    /// <summary>
    /// Waits in scaled time before refreshing; OpenFinalResults uses it with 0.1 s so the refresh
    /// runs after the first request has started.
    /// </summary>
    private IEnumerator RefreshContentSizesDelayed(float delay = 0.05f)
    {
        // WaitForSeconds follows Time.timeScale, so with a time scale of 0 the refresh does not
        // happen.
        yield return new WaitForSeconds(delay);
        RefreshContentSizes();
    }


    [Range(0.1f, 1f)] public float scrollAmount = 0.3f;
    #endregion
    
    #region FINAL RESULTS

    /// <summary>
    /// Rewires the tab and strip listeners on every OnEnable. RemoveAllListeners before each
    /// AddListener keeps a single runtime handler per tab button across repeated enables.
    /// </summary>
    private void AddButtonListeners()
    {
        // The main scroll stays disabled until RebuildAndEnableScrollCoroutine enables it after
        // the first tab has been built.
        mainScroll.enabled = false;

        // Main header buttons; the fixed-header copies below open the same tabs.
        finalResultsBtn.onClick.RemoveAllListeners();
        roundSummaryBtn.onClick.RemoveAllListeners();
        pointsBreakdownBtn.onClick.RemoveAllListeners();
        winnerBtn.onClick.RemoveAllListeners();
        viewInfoBtn.onClick.RemoveAllListeners();
        participantsBtn.onClick.RemoveAllListeners();
        fixturesBtn.onClick.RemoveAllListeners();
        currentStandingsBtn.onClick.RemoveAllListeners();

        finalResultsBtn.onClick.AddListener(OpenFinalResults);
        roundSummaryBtn.onClick.AddListener(OpenRoundSummary);
        pointsBreakdownBtn.onClick.AddListener(OpenPointsBreakdown);
        winnerBtn.onClick.AddListener(OpenWinner);
        viewInfoBtn.onClick.AddListener(OpenViewInfo);
        participantsBtn.onClick.AddListener(OpenParticipants);
        fixturesBtn.onClick.AddListener(OpenFixtures);
        currentStandingsBtn.onClick.AddListener(OpenCurrentStandings);

        // The fixed-header copies must be assigned, because they are used without null checks.
        finalResultsBtnTemp.onClick.RemoveAllListeners();
        roundSummaryBtnTemp.onClick.RemoveAllListeners();
        pointsBreakdownBtnTemp.onClick.RemoveAllListeners();
        winnerBtnTemp.onClick.RemoveAllListeners();
        viewInfoBtnTemp.onClick.RemoveAllListeners();
        participantsBtnTemp.onClick.RemoveAllListeners();
        fixturesBtnTemp.onClick.RemoveAllListeners();
        currentStandingsBtnTemp.onClick.RemoveAllListeners();

        finalResultsBtnTemp.onClick.AddListener(OpenFinalResults);
        roundSummaryBtnTemp.onClick.AddListener(OpenRoundSummary);
        pointsBreakdownBtnTemp.onClick.AddListener(OpenPointsBreakdown);
        winnerBtnTemp.onClick.AddListener(OpenWinner);
        viewInfoBtnTemp.onClick.AddListener(OpenViewInfo);
        participantsBtnTemp.onClick.AddListener(OpenParticipants);
        fixturesBtnTemp.onClick.AddListener(OpenFixtures);
        currentStandingsBtnTemp.onClick.AddListener(OpenCurrentStandings);

        // Each strip reports itself as the source, so OnHorizontalScroll knows which strip to copy
        // to.
        if (mainScrollRect != null)
        {
            mainScrollRect.onValueChanged.RemoveAllListeners();
            // The lambda passes true for the main strip, so its x position is copied to the fixed
            // strip.
            mainScrollRect.onValueChanged.AddListener((pos) => OnHorizontalScroll(pos, true));
        }

        if (tempScrollRect != null)
        {
            tempScrollRect.onValueChanged.RemoveAllListeners();
            tempScrollRect.onValueChanged.AddListener((pos) => OnHorizontalScroll(pos, false));
        }

        //  SIMPLE - DIRECT METHODS
        shareResultsButton.onClick.AddListener(ShareResults);
        backButton.onClick.AddListener(BackToTournaments);
    }

    /// <summary>
    /// Mirrors the horizontal position of one tab strip onto the other and stores it in the session
    /// so a later open can restore it.
    /// </summary>
    private void OnHorizontalScroll(Vector2 scrollPos, bool isMainHeaderSource)
    {
        // While a mirrored assignment is running, any scroll callback it triggers is ignored, so
        // the two strips cannot keep updating each other.
        if (isSyncingScroll) return;

        // persist to GameSessionManager so reopening restores the same tab strip position
        GameSessionManager.Instance.tournamentTabScrollPosition = scrollPos.x;

        // The flag is set before the other strip is moved and cleared afterwards.
        isSyncingScroll = true;
        if (isMainHeaderSource)
        {
            if (tempScrollRect != null)
                tempScrollRect.horizontalNormalizedPosition = scrollPos.x;
        }
        else
        {
            if (mainScrollRect != null)
                mainScrollRect.horizontalNormalizedPosition = scrollPos.x;
        }
        isSyncingScroll = false;
    }

    /// <summary>
    /// Starts the next final-results page when the list is scrolled near the bottom. It returns
    /// early while a page is loading, after the last page, or before any response exists.
    /// </summary>
    private void OnScroll(Vector2 position)
    {
        if (isLoading) return;
        if (!hasMoreData) return;
        if (leaderboardResponse == null) return;

        // This count includes the loading row while it exists, and rows passed to Destroy stay in
        // the count until the end of the frame.
        int currentCount = leaderboardParent.childCount;

        int totalCount = leaderboardResponse.total_count;

        // Example: total_count 25 and 20 rows loaded means more pages remain; at 25 rows paging
        // stops until OpenFinalResults or a mode button resets hasMoreData.
        if (currentCount >= totalCount)
        {
            hasMoreData = false;

            Debug.Log("ALL DATA LOADED");

            return;
        }

        // For vertical scrolling 0 is the bottom, so any position at or below 0.05 counts as
        // reaching the end of the list.
        if (position.y <= 0.05f)
        {
            Debug.Log("LOAD NEXT PAGE");

            LoadNextPage();
        }
    }

    /// <summary>
    /// Requests the next page of final results and appends a loading row below the existing rows.
    /// </summary>
    private void LoadNextPage()
    {
        // Passes itself as the callback given to the connection guard and stops here when the
        // guard returns false.
        if (!UiManager.Instance.GuardInternetConnection(LoadNextPage)) return;

        // Both flags are set before the request: isLoading blocks further OnScroll calls, and
        // isPagination makes the rows append.
        isLoading = true;
        isPagination = true;

        // The start index is advanced before the request, so TryApplyFinalResultsResponse can
        // match the answer against it. Example: after page 0 this requests start 10.
        startIndex += pageLength;

        // =========================
        // SHOW LOADING PREFAB
        // =========================

        if (loadingPrefab != null &&
            currentLoadingObj == null)
        {
            // A loading row is created only when none exists; it is appended to the list and later
            // removed by GenerateFinalResults.
            currentLoadingObj =
                Instantiate(
                    loadingPrefab,
                    leaderboardParent,
                    false);
        }

        Debug.Log("LOADING NEXT PAGE");

        // The request carries the same start, mode and tournament that the response is later
        // checked against.
        ViewResultsFinalResultsAPI
            .Instance
            .APIFinalResultsData(

                startIndex,

                currentLeaderboardType,

                tournamentId
            );
    }

    // ---------------------
    // CAPITALIZE FIRST LETTER
    // --------------------
    string CapitalizeFirstLetter(string text)
    {
        // Null, empty or whitespace-only names become "-".
        if (string.IsNullOrWhiteSpace(text))
            return "-";

        // Trimming first keeps a leading space from being taken as the letter to capitalize.
        text = text.Trim();

        // Only the first letter is uppercased and the rest lowercased. Example: "gRAND PRIX"
        // becomes "Grand prix".
        return char.ToUpper(text[0]) +
               text.Substring(1).ToLower();
    }

    /// <summary>
    /// Fills the top header from the cached single-tournament data and then turns the global
    /// loading screen off.
    /// </summary>
    public void LoadTournamentData()
    {
        // The cached data may belong to a different tournament than the one in the session, which
        // is why its id is compared below.
        GameData.GetSingleTournamentData tournamentData =
            GameData.Instance.getSingleTournamentListingDetails.data;

        // When no data is cached or the id differs, every text below is blanked instead of showing
        // another tournament.
        bool isTournamentLoaded = tournamentData != null &&
                                  tournamentData.id == GameSessionManager.Instance.tournamentID;

        // tournamentNameText, tourText, tourStatusText and tournamentDateText are used without
        // null checks, unlike the logo image.
        tournamentNameText.text = isTournamentLoaded
            ? CapitalizeFirstLetter(tournamentData.name)
            : "";

        // The banner is only downloaded for the matching tournament; otherwise the default sprite
        // set in OnEnable stays.
        if (isTournamentLoaded &&
            !string.IsNullOrEmpty(tournamentData.banner_image) &&
            ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(
                tournamentData.banner_image,
                bannerImage);
        }

        // Example: a session status of "completed" shows "COMPLETED" here and "TOURNAMENT
        // COMPLETED" below.
        tourText.text = isTournamentLoaded
            ? GameSessionManager.Instance.tournamentStatus.ToUpper()
            : "";

        tourStatusText.text = isTournamentLoaded
            ? "TOURNAMENT " + GameSessionManager.Instance.tournamentStatus.ToUpper()
            : "";

        // The date range is built from the session's start and end dates, not from the cached
        // tournament data.
        tournamentDateText.text = isTournamentLoaded
            ? FormatDateRange(
                GameSessionManager.Instance.tournamentStartDate,
                GameSessionManager.Instance.tournamentEndDate)
            : "";

        // The logo is reset to the default before any download, so a previous tournament's logo is
        // not shown while the new one loads.
        if (tournamentLogoImage != null)
        {
            tournamentLogoImage.sprite = defaultTournamentLogoImage;

            if (isTournamentLoaded &&
                !string.IsNullOrWhiteSpace(tournamentData.tournament_logo) &&
                ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(
                    tournamentData.tournament_logo,
                    tournamentLogoImage);
            }
        }

        // Runs on every path, including when the cached data does not match.
        UiManager.Instance.SetLoadingScreen(false);
    }

    /// <summary>
    /// Formats a date as day, short month name and four-digit year, or returns "--" for an empty or
    /// unparsable input.
    /// </summary>
    private string FormatDate(string isoDate)
    {
        if (string.IsNullOrEmpty(isoDate))
            return "--";

        // DateTime.TryParse uses the current culture, so the same text can parse differently on
        // different devices.
        if (DateTime.TryParse(isoDate, out DateTime parsedDate))
        {
            return parsedDate.ToString("dd MMM yyyy");
        }

        return "--";
    }

    private void UpdateFinalResultsPanelSize()
    {
    }

    #region FINAL RESULTS FLOW 

    /// <summary>
    /// Renders one final-results page into the list. It hides the tab loader and empty state,
    /// clears the list unless paginating, and builds one row per entry, choosing the rank badge,
    /// name, stats, avatar and current-user highlight. It ends by removing the loading row and
    /// starting the layout rebuild.
    /// </summary>
    public void GenerateFinalResults()
    {
        // Hides the global loading screen, which may still be on from OnEnable when this tab is
        // the first one opened.
        UiManager.Instance.SetLoadingScreen(false);

        loaderFinalResults.SetActive(false);
        finalResultsNoDataObj.SetActive(false);

        // formatType must not be null here, because ToLower is called on it.
        string formatType = GameSessionManager.Instance.formatType;
        // The format panel is shown for every format except solo, compared case-insensitively.
        formatTypePanel.SetActive(formatType.ToLower() != "solo");

        UpdateFinalResultsPanelSize();
        
        // Only clear existing entries when NOT paginating
        if (!isPagination)
        {
            // A follow-up page keeps the rows already shown; page 0 and mode switches start from
            // an empty list.
            ClearLeaderboard();
        }

        // Check for null or empty data — show targeted empty state
        if (leaderboardResponse == null || leaderboardResponse.data == null || leaderboardResponse.data.Count == 0)
        {
            Debug.Log("No leaderboard data found");
            // The empty state also hides the scroll view through Update; the rebuild still runs so
            // the panel fades back in.
            finalResultsNoDataObj.SetActive(true);
            shareResultsButton.gameObject.SetActive(false);
            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        // Each entry becomes one row; an empty page ends in the branch above before this loop.
        for (int i = 0; i < leaderboardResponse.data.Count; i++)
        {
            Debug.Log("count" + leaderboardResponse.data.Count.ToString());
            var player = leaderboardResponse.data[i];

            GameObject prefabToSpawn;

            // Any type other than "player" uses the team prefab; both prefabs must carry
            // LeaderboardEntryUI.
            if (currentLeaderboardType == "player")
                prefabToSpawn = leaderboardEntryPrefab;
            else
                prefabToSpawn = teamLeaderboardPrefab;

            // Instantiating with worldPositionStays false keeps the prefab's local layout under
            // the list.
            var obj = Instantiate(prefabToSpawn, leaderboardParent, false);

            // The rank text is set for every row, but it is only visible for ranks other than 1 to
            // 3.
            var ui = obj.GetComponent<LeaderboardEntryUI>();

            // =========================
            // RANK
            // =========================
            ui.rankText.text = player.rank.ToString();

            // Ranks 1, 2 and 3 swap the text for a medal sprite; any other rank, including 0,
            // shows the number.
            if (player.rank == 1)
            {
                ui.rankImage.sprite = ui.firstRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false); // hide normal text
            }
            else if (player.rank == 2)
            {
                ui.rankImage.sprite = ui.secondRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false);
            }
            else if (player.rank == 3)
            {
                ui.rankImage.sprite = ui.thirdRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false);
            }
            else
            {
                ui.rankImageObject.SetActive(false);
                ui.rankTextObject.SetActive(true); // show normal text
            }

            // =========================
            // NAME
            // =========================
            if (currentLeaderboardType == "player")
            {
                // Only the name object of the current mode is shown, so a team row never shows a
                // player name.
                ui.playerNameObject.SetActive(true);
                ui.teamNameObject.SetActive(false);

                ui.playerNameText.text = player.player_name;
            }
            else
            {
                ui.playerNameObject.SetActive(false);
                ui.teamNameObject.SetActive(true);

                ui.teamNameText.text = player.team_name;
            }

            // =========================
            // POINTS
            // =========================

            ui.pointsText.text = player.points.ToString();

            // =========================
            // METRICS
            // =========================

            ui.matchesText.text = player.total_matches.ToString();

            ui.cleanRaceText.text = player.clean_races.ToString();

            ui.goldText.text = player.podium_gold.ToString();

            ui.silverText.text = player.podium_silver.ToString();

            ui.bronzeText.text = player.podium_bronze.ToString();

            // =========================
            // AVATAR / TEAM LOGO
            // =========================
            if (ui.playerAvatar != null)
            {
                // The avatar image is enabled before a URL is chosen, and its first child, when
                // present, is switched off.
                ui.playerAvatar.enabled = true;

                if (ui.playerAvatar.transform.childCount > 0)
                    ui.playerAvatar.transform.GetChild(0).gameObject.SetActive(false);

                // Team rows show the team logo and player rows the player avatar.
                string imageUrl = currentLeaderboardType == "team"
                    ? player.team_logo
                    : player.avatar_url;

                // Without a URL the default image is shown and the avatar object hidden; with one,
                // the download fills the avatar.
                if (!string.IsNullOrEmpty(imageUrl))
                {
                    ui.playerAvatar.gameObject.SetActive(true);
                    ui.defaultPlayerImage.SetActive(false);

                    if (ImageDownloader.Instance != null)
                    {
                        ImageDownloader.Instance.DownloadImage(
                            imageUrl,
                            ui.playerAvatar
                        );
                    }
                }
                else
                {
                    ui.defaultPlayerImage.SetActive(true);
                    ui.playerAvatar.gameObject.SetActive(false);
                }
            }

            // =========================
            // BACKGROUND
            // =========================

            string currentUserId = GameSessionManager.Instance.userID;
            // The session ids decide which row is highlighted as the current user or team.
            string currentTeamId = GameSessionManager.Instance.teamID;

            Debug.Log("currentUserId" + currentUserId);
            Debug.Log("playerData.user_id" + player.user_id);
            Debug.Log("currentTeamId" + currentTeamId);
            Debug.Log("playerData.team_id" + player.team_id);

            // Highlighting compares team ids in team mode and user ids in player mode.
            bool isCurrentUser;

            if (currentLeaderboardType == "team")
            {
                // An empty session team id never highlights a row, so rows whose team_id is also
                // empty are not all marked as the user's team.
                isCurrentUser =
                    !string.IsNullOrEmpty(currentTeamId) &&
                    player.team_id == currentTeamId;
            }
            else
            {
                // Player mode compares user ids directly, without an empty check.
                isCurrentUser =
                    player.user_id == currentUserId;
            }

            // The current user's row gets the highlight background and the "you" marker; every
            // other row gets the normal background.
            if (isCurrentUser)
            {
                ui.backgroundImage.sprite = ui.firstPlaceBG;
                ui.youImage.SetActive(true);
            }
            else
            {
                ui.backgroundImage.sprite = ui.normalBG;
                ui.youImage.SetActive(false);
            }

            obj.transform.GetComponent<Button>().onClick.RemoveAllListeners();

            // player is declared inside the loop body, so each row's handler keeps its own entry;
            // currentLeaderboardType is read when the row is clicked, not when it was built.
            obj.transform.GetComponent<Button>().onClick.AddListener(() =>
            {
                // open the clicked player's or team's profile
                if (currentLeaderboardType == "player")
                {
                    Debug.Log("playerparticipant clciked" + player.user_id);
                    OnPlayerParticipantClicked(player.user_id);
                }
                else if (currentLeaderboardType == "team")
                {
                    Debug.Log("teamparticipant clciked" + player.team_id);

                    Debug.Log("playerparticipantInsideTeam clciked" + player.user_id);
                    OnTeamParticipantClicked(player.user_id, player.team_id);
                }
            });
        }
        // The loading row was added before this page's rows, so it sits above them until it is
        // destroyed here.
        if (currentLoadingObj != null)
        {
            Destroy(currentLoadingObj);
            currentLoadingObj = null;
        }
        // Started on every successful page, including follow-up pages.
        StartCoroutine(RebuildAndEnableScrollCoroutine());
    }

    /// <summary>
    /// Opens the profile of a leaderboard player: the user's own profile for their own id,
    /// otherwise the other-player profile for that id.
    /// </summary>
    public void OnPlayerParticipantClicked(string userId)
    {
        // Null or empty ids are reported as errors and ignored.
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        // Whitespace-only ids and the placeholder "TBD", in any case and with surrounding spaces,
        // are ignored silently.
        if (string.IsNullOrWhiteSpace(userId) ||
            userId.Trim().Equals("TBD", StringComparison.OrdinalIgnoreCase))
        {
            Debug.Log("Other Profile userId is invalid. Navigation skipped.");
            return;
        }

        // The user's own row opens their own profile screen rather than the other-player screen.
        if (GameSessionManager.Instance.userID == userId)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            return;
        }

        // The id is stored in the session before the screen is pushed.
        GameSessionManager.Instance.otherPlayerProfileId = userId;
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    /// <summary>
    /// Opens a team profile from a team leaderboard row; in player mode it does nothing.
    /// </summary>
    public void OnTeamParticipantClicked(string user_id,string team_id)
    {
        // Only team mode acts, and an empty team id is reported and ignored.
        if(currentLeaderboardType == "team"){
            if(string.IsNullOrEmpty(team_id))
                {
                    Debug.LogError("Team ID NULL");
                    return;
                }
            
                // The team id always comes from the clicked row; it is stored as the other
                // player's team only when the row does not belong to the current user.
                string teamId = "";
                Debug.Log($"user_id" + user_id);
                if(GameSessionManager.Instance.userID == user_id){
                    teamId = team_id;
                }
                else{
                    teamId = team_id;
                    GameSessionManager.Instance.otherPlayerProfileTeamID = teamId;
                }
                Debug.Log("TeamID" + teamId);
                // Marks where the team profile was opened from; this is written before the
                // connection check.
                GameSessionManager.Instance.isTeamProfileClicked = "IsTeamProfileClickedFromFinalResult";
                // Without a connection the guard receives a callback that repeats this whole call.
                if (!UiManager.Instance.GuardInternetConnection(() => OnTeamParticipantClicked(user_id, team_id))) return;
                // The team profile request is only started when its controller exists.
                if (TeamProfileAPIController.Instance != null)
                {
                    TeamProfileAPIController.Instance.APITeamProfile(teamId);
                }
        }
    }

    /// <summary>
    /// Destroys every row of the final-results list, including a loading row if present.
    /// </summary>
    private void ClearLeaderboard()
    {
        // Runs from the last child to the first. Destroy takes effect at the end of the frame, so
        // childCount does not drop until then.
        for (int i = leaderboardParent.childCount - 1; i >= 0; i--)
        {
            Destroy(leaderboardParent.GetChild(i).gameObject);
        }
    }
    
    #endregion
    /// <summary>
    /// Opens the final-results tab and requests the first page for the current mode. Every paging
    /// flag, the stored response and the list are reset first, so the first answer renders from
    /// scratch.
    /// </summary>
    public void OpenFinalResults()
    {
        // Without a connection it stops here and hands itself to the guard as the callback.
        if (!UiManager.Instance.GuardInternetConnection(OpenFinalResults)) return;

        // A second tap on the open tab does nothing; OnEnable empties currentActiveTab so the
        // first open after enabling always runs.
        if (currentActiveTab == "final")
            return;

        // The chained assignment also stores the key in the session, so the next OnEnable reopens
        // this tab.
        currentActiveTab =
            GameSessionManager.Instance.viewResultTargetInitialTab = "final";
        // Fades the panels out and disables the main scroll until the rebuild after the first
        // page.
        InitViewResultPage();
        ShowMainHeadingParent();
        // Overrides the position applied by InitViewResultPage; a pending go-back offset is
        // reapplied by the rebuild coroutine.
        SnapMainScrollToTop();

        // This tab's own loader is switched off by GenerateFinalResults.
        loaderFinalResults.SetActive(true);

        finalResultsPanel.SetActive(true);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        shareResultsButton.gameObject.SetActive(false);

        SelectTab(finalResultsTab);

        // Paging restarts at 0 and performanceStatsFound is cleared, so the bottom panel is
        // decided from the new pages alone.
        startIndex = 0;
        hasMoreData = true;

        isPagination = false;
        isLoading = false;
        performanceStatsFound = false;

        // Without a stored response, OnScroll cannot start paging before the first page arrives.
        leaderboardResponse = null;

        // Only "team" is kept as it was; any other value is normalized to "player", and the mode
        // images are set to match.
        if (currentLeaderboardType == "team")
        {
            currentLeaderboardType = "team";
            SetModeTab(false);
        }
        else
        {
            currentLeaderboardType = "player";
            SetModeTab(true);
        }

        ClearLeaderboard();
        // The list is scrolled to its top, where 1 is the top.
        leaderboardScrollRect.verticalNormalizedPosition = 1;

        // Forces a canvas update after the clear and scroll reset, before the request is sent.
        Canvas.ForceUpdateCanvases();

        // Prefer the persisted session value over the screen-held variable.
        tournamentId = GameSessionManager.Instance.tournamentID;

        // The first page always starts at 0, matching the startIndex that
        // TryApplyFinalResultsResponse checks.
        ViewResultsFinalResultsAPI
            .Instance
            .APIFinalResultsData(0, currentLeaderboardType, tournamentId);

        // Asks the fitters for an update 0.1 s later in scaled time.
        StartCoroutine(RefreshContentSizesDelayed(0.1f));
    }

    /// <summary>
    /// Opens the round summary tab and requests the stage list of the tournament.
    /// </summary>
    public void OpenRoundSummary()
    {
        if (!UiManager.Instance.GuardInternetConnection(OpenRoundSummary)) return;
        // The stage strip and the mode are reset before the "already open" check, so they are also
        // reset when the open tab is tapped again.
        if (roundSummaryStagesScrollRect != null)
            roundSummaryStagesScrollRect.horizontalNormalizedPosition = 0;
        // Round summary always works in player mode.
        currentLeaderboardType = "player";

        // Repeated taps on the open tab stop here after the resets above.
        if (currentActiveTab == "roundsummary")
            return;
        currentActiveTab =GameSessionManager.Instance.viewResultTargetInitialTab = "roundsummary";
        InitViewResultPage();
        ShowMainHeadingParent();

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(true);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        // DEFAULT STATE
        shareResultsButton.gameObject.SetActive(false);
        SelectTab(roundSummaryTab);
        SnapMainScrollToTop();

        // The shared loader is switched off by GenerateRoundSummaryStages or
        // GenerateRoundSummaryGroups.
        loader.SetActive(true);
        // This flag is set before the shared stage listing request; OpenParticipants sets it to
        // false before the same request.
        ViewResultsStageListingAPI.Instance.isRoundSummary = true;
        // Always pull the current tournament from GameSessionManager.
        tournamentId = GameSessionManager.Instance.tournamentID;
        // The request passes null as its second argument, as OpenParticipants does.
        ViewResultsStageListingAPI.Instance.APITournamentStageListing(tournamentId, null);
    }
    // ROUND SUMMARY AREA

    public void OpenPointsBreakdown()
    {
        // Opens the points breakdown tab and requests the breakdown for the tournament, user and,
        // outside solo format, the user's team.
        if (!UiManager.Instance.GuardInternetConnection(OpenPointsBreakdown)) return;

        // The mode is reset to player before the "already open" check, as in the other non-final
        // tabs.
        currentLeaderboardType = "player";

        if (currentActiveTab == "points")
            return;


        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "points";
        InitViewResultPage();
        SnapMainScrollToTop();

        loader.SetActive(true);
        ShowMainHeadingParent();

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(true);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        // DEFAULT STATE
        shareResultsButton.gameObject.SetActive(false);
        SelectTab(pointsBreakdownTab);

        Debug.Log("POINTS BREAKDOWN TOURNAMENT = " + tournamentId);

        tournamentId = GameSessionManager.Instance.tournamentID;
        userID = GameSessionManager.Instance.userID;
        // Solo tournaments send an empty team id; other formats send the session team id.
        string teamIDPointsBreakDown = "";
        if (GameSessionManager.Instance.formatType.ToLower() != "solo")
        {
            teamIDPointsBreakDown = GameSessionManager.Instance.teamID;
        }

        // The request uses the tournament and user ids refreshed from the session just above.
        ViewResultsPointsBreakdownAPI
            .Instance
            .APIPointsBreakdownData(
                tournamentId,
                userID,
                teamIDPointsBreakDown
            );
    }

    /// <summary>
    /// Shows the winner panel with the shared loader on; it has no connection check and starts no
    /// request itself.
    /// </summary>
    public void OpenWinner()
    {   
        currentLeaderboardType = "player";

        if (currentActiveTab == "winner")
            return;

        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "winner";
        InitViewResultPage();
        ShowMainHeadingParent();
        SnapMainScrollToTop();

        // The shared loader is switched on here but not switched off anywhere in this method.
        loader.SetActive(true);

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(true);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        SelectTab(winnerTab);
    }

    /// <summary>
    /// Shows the info panel; it has no connection check and starts no request itself.
    /// </summary>
    public void OpenViewInfo()
    {
        currentLeaderboardType = "player";
        // The key "ViewResult" matches the default case of OnEnable and of GetActiveTabButtonRect.
        if (currentActiveTab == "ViewResult")
            return;
        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "ViewResult";
        InitViewResultPage();
        ShowMainHeadingParent();
        SnapMainScrollToTop();

        // ONLY SHOW TAB LOADER IF INITIAL LOADER IS HIDDEN
        if (initialLoader == null || !initialLoader.activeSelf)
        {
            // On a cold open ShowInitialLoader has already activated the full-screen loader, so
            // the tab loader is only shown when that loader is off.
            loaderViewInfoResults.SetActive(true);
        }

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(true);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        // DEFAULT STATE
        shareResultsButton.gameObject.SetActive(false);
        SelectTab(viewInfoTab);
    }

    /// <summary>
    /// Opens the participants tab and requests the stage list of the tournament.
    /// </summary>
    public void OpenParticipants()
    {
        if (!UiManager.Instance.GuardInternetConnection(OpenParticipants)) return;

        currentLeaderboardType = "player";

        if (currentActiveTab == "participants")
            return;

        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "participants";
        InitViewResultPage();
        ShowMainHeadingParent();
        SnapMainScrollToTop();

        loader.SetActive(true);

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(true);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(false);

        // DEFAULT STATE
        shareResultsButton.gameObject.SetActive(false);
        SelectTab(participantsTab);
        // The stage chips are forgotten before the request so old chips cannot be clicked or
        // selected while the new list loads.
        allStageButtons.Clear();

        // False here marks the request as coming from the participants tab, the opposite of
        // OpenRoundSummary.
        ViewResultsStageListingAPI.Instance.isRoundSummary = false;
        // Always pull the current tournament from GameSessionManager.
        tournamentId = GameSessionManager.Instance.tournamentID;
        ViewResultsStageListingAPI.Instance.APITournamentStageListing(tournamentId, null);
    }

    /// <summary>
    /// Shows the fixtures panel with the shared loader on; it has no connection check and starts no
    /// request itself.
    /// </summary>
    public void OpenFixtures()
    {
        currentLeaderboardType = "player";

        if (currentActiveTab == "fixtures")
            return;

        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "fixtures";
        InitViewResultPage();
        ShowMainHeadingParent();
        SnapMainScrollToTop();

        loader.SetActive(true);

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(true);
        currentStandingsPanel.SetActive(false);

        // DEFAULT STATE
        shareResultsButton.gameObject.SetActive(false);
        SelectTab(fixturesTab);
    }
    /// <summary>
    /// Shows the current-standings panel and starts the layout rebuild right away, because this
    /// method waits for no response.
    /// </summary>
    public void OpenCurrentStandings()
    {   
        currentLeaderboardType = "player";
        if (currentActiveTab == "currentstandings")
            return;
        currentActiveTab = GameSessionManager.Instance.viewResultTargetInitialTab = "currentstandings";
        InitViewResultPage();
        ShowMainHeadingParent();
        SnapMainScrollToTop();

        finalResultsPanel.SetActive(false);
        roundSummaryPanel.SetActive(false);
        pointsBreakdownPanel.SetActive(false);
        winnersPanel.SetActive(false);
        viewInfoPanel.SetActive(false);
        participantsPanel.SetActive(false);
        fixturesPanel.SetActive(false);
        currentStandingsPanel.SetActive(true);

        shareResultsButton.gameObject.SetActive(false);
        SelectTab(currentStandingsTab);
        // The rebuild is what enables the main scroll again and restores the panels' alpha for
        // this tab.
        StartCoroutine(RebuildAndEnableScrollCoroutine());
    }
    /// <summary>
    /// Fills the bottom performance panel from the user's row on the latest page, or hides the
    /// panel when the user has not been found on any page since the last reset.
    /// </summary>
    public void UpdatePerformanceStats()
    {
        // A missing response or missing rows hide the panel.
        if (leaderboardResponse == null || leaderboardResponse.data == null)
        {
            performanceRoot.SetActive(false);
            return;
        }

        string currentUserId = GameSessionManager.Instance.userID;

        bool found = false;

        // Only the latest page is searched, because leaderboardResponse holds one page at a time.
        for (int i = 0; i < leaderboardResponse.data.Count; i++)
        {
            var player = leaderboardResponse.data[i];

            // Rows are matched by user id only, even in team mode.
            if (player.user_id == currentUserId)
            {
                found = true;

                // POSITION
                bestPositionText.text =
                    player.rank.ToString() +
                    " / " +
                    leaderboardResponse.total_count.ToString();

                // BEST TIME
                bestTimeText.text = leaderboardResponse.fastest_lap != null
                    ? RaceTimeFormatter.ToMmSsFff(player.best_lap)
                    : "--";

                // TOTAL POINTS
                totalPointsEarnedText.text =
                    player.points.ToString() + " PTS";

                break;
            }
        }

        // When the user is missing from this page but was found on an earlier one, the panel and
        // its texts are left as they are. Example: the user is 4th of 30 and appears on page 0;
        // loading page 10 leaves "4 / 30" in place.
        if (!found)
        {
            if (!performanceStatsFound)
            {
                performanceRoot.SetActive(false);
                return;
            }
        }
        else{
            // The first match sets the flag that keeps the panel visible through later pages.
            performanceStatsFound = true;
            performanceRoot.SetActive(true);
        }
    }
    #endregion

    #region BOTTOM BUTTONS

    /// <summary>
    /// Starts a coroutine that saves a screenshot.
    /// </summary>
    public void ShareResults()
    {
        Debug.Log("Share Results Clicked");
        StartCoroutine(CaptureScreenshot());
    }

    IEnumerator CaptureScreenshot()
    {
        // Waits until the end of the frame so the capture contains the fully rendered frame.
        yield return new WaitForEndOfFrame();

        // The capture is saved under the fixed file name "TournamentResult.png".
        ScreenCapture.CaptureScreenshot("TournamentResult.png");

        Debug.Log("Screenshot Captured");
    }


    /// <summary>
    /// Only logs a message; it is the handler AddButtonListeners attaches to the back button.
    /// </summary>
    public void BackToTournaments()
    {
        Debug.Log("Back To Tournaments");
    }

    #endregion

    #region TABS

    /// <summary>
    /// Restyles the tab strips so only the given tab looks selected in both the main and the fixed
    /// header.
    /// </summary>
    private void SelectTab(TabUI selectedTab)
    {
        // Every tab is reset first, so the previously selected tab loses its highlight whichever
        // it was; selectedTab must not be null.
        ResetTab(finalResultsTab);
        ResetTab(roundSummaryTab);
        ResetTab(pointsBreakdownTab);
        ResetTab(winnerTab);
        ResetTab(viewInfoTab);
        ResetTab(participantsTab);
        ResetTab(fixturesTab);
        ResetTab(currentStandingsTab);

        // Each visual is null-checked, so a tab may leave out its icon or underline in either
        // header.
        if (selectedTab.text != null) selectedTab.text.color = selectedColor;
        if (selectedTab.icon != null) selectedTab.icon.sprite = selectedTab.selectedIcon;
        if (selectedTab.underline != null) selectedTab.underline.SetActive(true);

        // The fixed-header copy gets the same selected styling as the main header.
        if (selectedTab.tempText != null) selectedTab.tempText.color = selectedColor;
        if (selectedTab.tempIcon != null) selectedTab.tempIcon.sprite = selectedTab.selectedIcon;
        if (selectedTab.tempUnderline != null) selectedTab.tempUnderline.SetActive(true);
    }

    /// <summary>
    /// Applies the normal color and icon and hides the underline in both headers, skipping any part
    /// that is not assigned.
    /// </summary>
    private void ResetTab(TabUI tab)
    {
        if (tab.text != null) tab.text.color = normalColor;
        if (tab.icon != null) tab.icon.sprite = tab.normalIcon;
        if (tab.underline != null) tab.underline.SetActive(false);

        if (tab.tempText != null) tab.tempText.color = normalColor;
        if (tab.tempIcon != null) tab.tempIcon.sprite = tab.normalIcon;
        if (tab.tempUnderline != null) tab.tempUnderline.SetActive(false);
    }
    #endregion

    /// <summary>
    /// Leaves the screen according to the stored navigation source and resets the session so the
    /// next open starts on the info tab with the strip at the left.
    /// </summary>
    public void OnClickBackButton()
    {
        Debug.Log("[ViewResultScript] Back button clicked");
        Debug.Log("[ViewResultScript] Navigation source: " + GameSessionManager.Instance.viewResultNavigationSource);
        // These session values are reset before the null check, so they are cleared even when
        // navigation cannot happen.
        GameSessionManager.Instance.tournamentTabScrollPosition = 0f;
        GameSessionManager.Instance.viewResultTargetInitialTab = "ViewResult";

        // Without a navigation director it logs an error and stays on this screen.
        if (NavigationDirector.Instance == null)
        {
            Debug.LogError("[ViewResultScript] NavigationDirector.Instance is null!");
            return;
        }

        // "Dashboard" pushes the dashboard; "TournamentListing" and "Notification" push the
        // tournament listing; any other source goes back.
        string source = GameSessionManager.Instance.viewResultNavigationSource;
        Debug.Log("[ViewResultScript] Navigating back from source: " + source);

        // Navigate back based on where user came from
        if (source == "Dashboard")
        {
            Debug.Log("[ViewResultScript] Navigating back to Dashboard");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
        else if (source == "TournamentListing")
        {
            Debug.Log("[ViewResultScript] Navigating back to Tournament Listing");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        }
        else if (source == "Notification")
        {
            Debug.Log("[ViewResultScript] Navigating back to Tournament Listing (from Notification)");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        }
        else
        {
            // Fallback - go back
            Debug.LogWarning("[ViewResultScript] Unknown navigation source: " + source + ", using GoBack()");
            // Unknown sources fall back to going back in the navigation history, with a warning.
            NavigationDirector.Instance.GoBack();
        }
    }


    /// <summary>
    /// Same routing as OnClickBackButton, with explicit go-back branches for "Profile" and
    /// "DownloadAssets".
    /// </summary>
    public void OnClickBackToTournament()
    {
        Debug.Log("[ViewResultScript] Back to Tournament button clicked");
        Debug.Log("[ViewResultScript] Navigation source: " + GameSessionManager.Instance.viewResultNavigationSource);
        GameSessionManager.Instance.tournamentTabScrollPosition = 0f;
        GameSessionManager.Instance.viewResultTargetInitialTab = "ViewResult";

        if (NavigationDirector.Instance == null)
        {
            Debug.LogError("[ViewResultScript] NavigationDirector.Instance is null!");
            return;
        }

        string source = GameSessionManager.Instance.viewResultNavigationSource;
        Debug.Log("[ViewResultScript] Navigating back from source: " + source);

        // Navigate back based on where user came from
        if (source == "Dashboard")
        {
            Debug.Log("[ViewResultScript] Navigating back to Dashboard");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
        else if (source == "TournamentListing")
        {
            Debug.Log("[ViewResultScript] Navigating back to Tournament Listing");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        }
        else if (source == "Notification")
        {
            Debug.Log("[ViewResultScript] Navigating back to Tournament Listing (from Notification)");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        }
        else if (source == "Profile")
        {
            Debug.Log("[ViewResultScript] Returning to Profile");
            // Profile and DownloadAssets sources go back without the warning that the fallback
            // logs.
            NavigationDirector.Instance.GoBack();
        }
        else if (source == "DownloadAssets")
        {
            Debug.Log("[ViewResultScript] Navigating back using GoBack() (from DownloadAssets)");
            NavigationDirector.Instance.GoBack();
        }
        else
        {
            // Fallback - go back
            Debug.LogWarning("[ViewResultScript] Unknown navigation source: " + source + ", using GoBack()");
            NavigationDirector.Instance.GoBack();
        }
    }
  

    /// <summary>
    /// Pushes the dashboard when a navigation director exists and does nothing otherwise.
    /// </summary>
    public void OnClickHome()
    {
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }

    /// <summary>
    /// Fills the bonus figures, the total and the base-points table of the points breakdown tab. It
    /// expects tournamentPointsBreakdownResponse and its data to be set, and it must run before
    /// GenerateRounds, because its clear step also empties the rounds list.
    /// </summary>
    public void GeneratePointsBreakdown()
    {
        // The shared loader opened by OpenPointsBreakdown is switched off here.
        loader.SetActive(false);

        // Missing bonuses show as "0 PTS" through GetValueOrDefault.
        fastestLapBonus.text =
            tournamentPointsBreakdownResponse.data.fastest_lap_bonus.GetValueOrDefault() + " PTS";

        cleanRaceBonus.text =
            tournamentPointsBreakdownResponse.data.clean_race_bonus.GetValueOrDefault() + " PTS";

        // Clears both the base-points table and the round rows, so calling it after GenerateRounds
        // removes the rounds just built.
        ClearPointsBreakdown();

        // The total is written as it comes, followed by " PTS".
        totalPoints.text =
            tournamentPointsBreakdownResponse.data.total_points + " PTS";

        // ================= BASE POINTS LIST =================

        foreach (var item
                 in tournamentPointsBreakdownResponse.data.base_points_json)
        {
            // One row per key and value pair of the base-points map, in the map's iteration order.
            var obj =
                Instantiate(
                    leftPointsPrefab,
                    leftPointsParent,
                    false
                );

            var ui =
                obj.GetComponent<PointsBreakdownLeftUI>();

            // Example labels: "1" gives "1st place", "5" gives "5th place", "4+" gives "4+
            // places".
            ui.positionText.text = GetPlaceText(item.Key);

            ui.pointsText.text = item.Value + " PTS";

            // Keys "1", "2" and "3" show medal sprites; every other key shows its number as text.
            if (item.Key == "1")
            {
                ui.rankImage.sprite = ui.firstRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false); // hide normal text
            }
            else if (item.Key == "2")
            {
                ui.rankImage.sprite = ui.secondRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false);
            }
            else if (item.Key == "3")
            {
                ui.rankImage.sprite = ui.thirdRank;
                ui.rankImageObject.SetActive(true);
                ui.rankTextObject.SetActive(false);
            }
            else
            {
                // REMOVE "+" SUFFIX
                string cleanKey = item.Key;
                // Example: the key "4+" shows "4" in the rank badge while its label keeps "4+
                // places".
                if (cleanKey.Contains("+"))
                {
                    cleanKey = cleanKey.Replace("+", ""); // "4+" → "4"
                }
                ui.rankText.text = cleanKey;

                ui.rankImageObject.SetActive(false);
                ui.rankTextObject.SetActive(true); // show normal text
            }
        }

        // Vertical scrolling of both lists is enabled once the table is filled.
        leftScrollRect.vertical = true;
        rightScrollRect.vertical = true;
    }

    /// <summary>
    /// Destroys every row of the base-points table and of the rounds list; the destruction
    /// completes at the end of the frame.
    /// </summary>
    private void ClearPointsBreakdown()
    {
        // Runs from the last child to the first.
        for (int i = leftPointsParent.childCount - 1; i >= 0; i--)
        {
            Destroy(leftPointsParent.GetChild(i).gameObject);
        }

        for (int i = roundsParent.childCount - 1; i >= 0; i--)
        {
            Destroy(roundsParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Turns a base-points key into a label: keys with "+" get " places" appended, numeric keys get
    /// an ordinal suffix.
    /// </summary>
    string GetPlaceText(string rankKey)
    {
        // Any key containing "+" is kept as it is. Example: "4+" gives "4+ places".
        if (rankKey.Contains("+"))
        {
            // "4+" → "4+ places"
            return rankKey + " places";
        }
        else
        {
            // A key without "+" that is not a number makes int.Parse throw a FormatException.
            int position = int.Parse(rankKey);
            if (position == 1) return "1st place";
            if (position == 2) return "2nd place";
            if (position == 3) return "3rd place";
            return position + "th place";
        }
    }

    /// <summary>
    /// Ordinal text for a finishing position: 1, 2 and 3 get "st", "nd" and "rd", every other
    /// number gets "th".
    /// </summary>
    string GetPositionText(int position)
    {
        if (position == 1)
            return "1st";

        if (position == 2)
            return "2nd";

        if (position == 3)
            return "3rd";

        return position + "th";
    }

    /// <summary>
    /// Builds one row per played round of the points breakdown tab, or shows one of three empty
    /// states, then updates the footer.
    /// </summary>
    public void GenerateRounds()
    {
        // Clears the old rounds before any empty check, so an empty state never shows rows from an
        // earlier response.
        loader.SetActive(false);
        ClearRounds();
        noDataPointsBreakdownObj.SetActive(false);

        footerParent.SetActive(true);
        yourPointsParent.SetActive(true);
        
        // Each empty state shows its own message and hides the footer and the "your points" block;
        // the checks run in order: no data, not a participant, no stages.
        if (tournamentPointsBreakdownResponse == null || tournamentPointsBreakdownResponse.data == null)
        {
            noDataPointsBreakdownObj.SetActive(true);
            nonDataText.text = "No data available";
            footerParent.SetActive(false);
            yourPointsParent.SetActive(false);
            return;
        }

        // Non-participants see the "not a part of this tournament" message even when stage data
        // exists.
        if (!tournamentPointsBreakdownResponse.data.is_participant)
        {
            noDataPointsBreakdownObj.SetActive(true);
            nonDataText.text = "You are not a part of this tournament";
            footerParent.SetActive(false);
            yourPointsParent.SetActive(false);
            return;
        }

        // A participant with no finished stages sees the "in progress" message.
        if (tournamentPointsBreakdownResponse.data.stages == null ||
            tournamentPointsBreakdownResponse.data.stages.Count == 0)
        {
            noDataPointsBreakdownObj.SetActive(true);
            nonDataText.text = "Your match is currently in progress and yet to finish.";
            footerParent.SetActive(false);
            yourPointsParent.SetActive(false);
            return;
        }

        // ==================================================
        // ROUND SUMMARY LIST
        // ==================================================

        foreach (var stage in tournamentPointsBreakdownResponse.data.stages)
        {
            foreach (var group in stage.groups)
            {
                foreach (var round in group.rounds)
                {
                    // Rounds without player data produce no row.
                    if (round.player == null)
                        continue;

                    var obj = Instantiate(
                        roundsPrefab,
                        roundsParent,
                        false
                    );
                    // The scale and position are reset in case the prefab carries other values;
                    // the layout of the list places the row.
                    var rect = obj.GetComponent<RectTransform>();
                    rect.localScale = Vector3.one;
                    rect.anchoredPosition = Vector2.zero;

                    var ui = obj.GetComponent<RoundItemUI>();
                    ui.roundCountText.text = "ROUND " + round.round;
                    ui.stageNameText.text = stage.stage_name.ToUpper();
                    // A missing position shows "-"; a value uses GetPositionText, so 2 shows
                    // "2nd".
                    ui.positionText.text = round.player.position.HasValue ? GetPositionText(round.player.position.Value) : "-";

                    // A missing total shows "0 PTS".
                    ui.pointsEarnedText.text = round.player.total_points.GetValueOrDefault() + " PTS";

                    // A fastest-lap value shows with a plus sign. Example: 1 becomes "+1"; a
                    // missing value shows "-".
                    if (round.player.fastest_lap.HasValue)
                    {
                        ui.fastLapText.text =
                            round.player.fastest_lap.HasValue ? "+" + round.player.fastest_lap.Value : "-";
                    }
                    else
                    {
                        ui.fastLapText.text = "-";
                    }

                    // A lifted comparison on a null clean_race is false, so null or 0 both show
                    // "-"; 2 shows "+2".
                    if (round.player.clean_race > 0)
                    {
                        ui.cleanRaceText.text =
                            round.player.clean_race.GetValueOrDefault() > 0 ? "+" + round.player.clean_race.Value : "-";
                    }
                    else
                    {
                        ui.cleanRaceText.text = "-";
                    }

                    // Penalties show with a minus sign. Example: 5 becomes "-5"; null or 0 show
                    // "-" as well.
                    ui.penaltyText.text =
                        round.player.penalty_points.GetValueOrDefault() > 0
                            ? "-" + round.player.penalty_points.Value
                            : "-";
                }
            }
        }

        // Footer totals are computed from the same nested round data.
        UpdateFooterData();
    }

    /// <summary>
    /// Destroys every round row; destruction waits for the end of the frame, so looping over the
    /// children while destroying them is fine.
    /// </summary>
    public void ClearRounds()
    {
        foreach (Transform child in roundsParent)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Fills the footer with the sum of the user's round points, the rank from the last round with
    /// player data, and the next stage.
    /// </summary>
    private void UpdateFooterData()
    {
        if (tournamentPointsBreakdownResponse == null ||
            tournamentPointsBreakdownResponse.data == null ||
            tournamentPointsBreakdownResponse.data.stages == null)
            return;

        // Both start at 0, so a response with no player rounds shows "0 PTS" and "#0".
        int totalPoints = 0;
        int currentRank = 0;

        foreach (var stage in tournamentPointsBreakdownResponse.data.stages)
        {
            foreach (var group in stage.groups)
            {
                foreach (var round in group.rounds)
                {
                    if (round.player != null)
                    {
                        // Missing totals add 0. Example: rounds with 10 and 15 points give "25
                        // PTS".
                        totalPoints +=
                            round.player.total_points.GetValueOrDefault();

                        // Each round overwrites the rank, so the rank of the last round with
                        // player data is the one shown. Example: ranks 4 then 2 show rank 2.
                        currentRank =
                            round.player.rank.GetValueOrDefault();

                        footerRankText.text =
                            round.player.rank?.ToString() ?? "-";

                        footerRankText.text = currentRank.ToString();
                        // UPCOMING STAGE
                        if (tournamentPointsBreakdownResponse.data.match == null)
                        {
                            // The next-stage row and its separator line are hidden when the
                            // response has no upcoming match, and otherwise show that match's
                            // stage name.
                            nextRoundsParent.SetActive(false);
                            nextLine.gameObject.SetActive(false);
                        }
                        else
                        {
                            nextRoundsParent.SetActive(true);
                            nextLine.gameObject.SetActive(true);

                            nextRoundsText.text =
                                tournamentPointsBreakdownResponse.data.match.stage_name;
                        }
                    }
                }
            }
        }

        // The summed points of every round with player data.
        footerTotalPointsText.text =
            totalPoints + " PTS";

        // Ranks 1 to 3 show a medal sprite; any other rank, including 0, shows "#" and the number.
        if (currentRank == 1)
        {
            footerRankImage.gameObject.SetActive(true);
            normalRankText.gameObject.SetActive(false);

            footerRankImage.sprite = firstRankSprite;
        }
        else if (currentRank == 2)
        {
            footerRankImage.gameObject.SetActive(true);
            normalRankText.gameObject.SetActive(false);

            footerRankImage.sprite = secondRankSprite;
        }
        else if (currentRank == 3)
        {
            footerRankImage.gameObject.SetActive(true);
            normalRankText.gameObject.SetActive(false);

            footerRankImage.sprite = thirdRankSprite;
        }
        else
        {
            footerRankImage.gameObject.SetActive(false);
            normalRankText.gameObject.SetActive(true);

            // Example: rank 7 shows "#7".
            normalRankText.text = "#" + currentRank;
        }
    }

    /// <summary>
    /// Shows the selected and unselected images so exactly one of player and team looks selected.
    /// </summary>
    private void SetModeTab(bool isPlayerSelected)
    {
        selectedPlayerImage.SetActive(isPlayerSelected);
        unSelectedPlayerImage.SetActive(!isPlayerSelected);

        selectedTeamImage.SetActive(!isPlayerSelected);
        unSelectedTeamImage.SetActive(isPlayerSelected);
    }

    /// <summary>
    /// Switches the final results to player mode and requests page 0; repeated taps request again.
    /// </summary>
    public void OnPlayerClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnPlayerClick)) return;
        SetModeTab(true);
        leaderboardScrollRect.verticalNormalizedPosition = 1;
        // Paging is reset and isPagination is false, so GenerateFinalResults clears the old rows
        // when the page arrives.
        startIndex = 0;
        hasMoreData = true;
        isPagination = false;
        performanceStatsFound = false;
        // The mode is set before the request, so TryApplyFinalResultsResponse accepts the matching
        // answer.
        currentLeaderboardType = "player";
        // Uses the tournamentId field as last set, normally by OpenFinalResults.
        ViewResultsFinalResultsAPI.Instance.APIFinalResultsData(startIndex,"player", tournamentId);
    }

    /// <summary>
    /// Team counterpart of OnPlayerClick, with the same resets and "team" as the mode.
    /// </summary>
    public void OnTeamClick()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnTeamClick)) return;
        SetModeTab(false);
        leaderboardScrollRect.verticalNormalizedPosition = 1;
        startIndex = 0;
        hasMoreData = true;
        isPagination = false;
        performanceStatsFound = false;
        currentLeaderboardType = "team";
        ViewResultsFinalResultsAPI.Instance.APIFinalResultsData(startIndex,"team", tournamentId);
    }

    // ---------------------------
    // PARTICIPANTS
    // ---------------------------

    public void GenerateParticipants()
    {
        // Builds one chip per stage for the participants tab, then selects the first one a frame
        // later. The global loading screen and the shared loader are switched off first.
        UiManager.Instance.SetLoadingScreen(false);

        loader.SetActive(false);
        ClearParticipants();

        // With no stages only the empty state is shown, and the rebuild still runs to restore the
        // panel.
        if (participantsResponse == null ||
            participantsResponse.data == null ||
            participantsResponse.data.Count == 0)
        {
            Debug.Log("No Participants Data Found");

            if (noDataText != null)
                noDataText.SetActive(true);

            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        // Layout settings are forced in code so the stage strip looks the same whatever the
        // prefab's layout component carries.
        HorizontalLayoutGroup layout =
            participantsContentParent.GetComponent<HorizontalLayoutGroup>();

        if (layout != null)
        {
            // RectOffset order is left, right, top, bottom: 20 at each side, 26 above and below.
            layout.padding = new RectOffset(20, 20, 26, 26);
            layout.spacing = 25f;
            layout.childAlignment = TextAnchor.MiddleCenter;

            layout.reverseArrangement = false;

            layout.childControlWidth = false;
            layout.childControlHeight = false;

            layout.childScaleWidth = false;
            layout.childScaleHeight = false;

            layout.childForceExpandWidth = true;
            layout.childForceExpandHeight = true;
        }

        // Chips are created in the order of participantsResponse.data, which AutoSelectFirstStage
        // relies on.
        for (int i = 0; i < participantsResponse.data.Count; i++)
        {
            GameData.StageData stageData =
                participantsResponse.data[i];

            GameObject stageObj =
                Instantiate(
                    stagePrefab,
                    participantsContentParent,
                    false
                );

            StagePrefabUI ui =
                stageObj.GetComponent<StagePrefabUI>();

            // SET STAGE NAME
            string stageDisplayName = stageData.stage_name;
            // Names over 20 characters are cut to 20 and get "..." appended. Example: a
            // 25-character name shows its first 20 characters plus "...".
            if (stageDisplayName.Length > 20)
            {
                stageDisplayName = stageDisplayName.Substring(
                    0,
                    20) + "...";
            }
            ui.stageNameText.text = stageDisplayName;

            // DEFAULT UNSELECTED STATE
            ui.SetSelected(false);

            // The list keeps every chip, so a click can clear the selection of all the others.
            allStageButtons.Add(ui);

            ui.button.onClick.RemoveAllListeners();

            // stageData and ui are declared inside the loop body, so each handler keeps its own
            // stage and chip.
            ui.button.onClick.AddListener(() =>
            {
                // AVOID DUPLICATE CLICK FOR SAME STAGE
                if (selectedParticipantStageId == stageData.stage_id)
                    return;

                // The id is recorded before the request, so a second tap on the same chip is
                // ignored while it loads.
                selectedParticipantStageId =
                    stageData.stage_id;

                // RESET ALL STAGES
                foreach (var stage in allStageButtons)
                {
                    stage.SetSelected(false);
                }

                // SELECT CURRENT STAGE
                ui.SetSelected(true);

                // Loads either groups or the player list of the stage, depending on its type.
                OnClickStage(stageData);
               
            });
        }

        // The first chip is selected automatically after a frame, through AutoSelectFirstStage.
        if (participantsResponse.data.Count > 0)
        {
            StartCoroutine(AutoSelectFirstStage());
        }
    }

    /// <summary>
    /// Waits until the end of the frame and then clicks the first stage chip, which runs the same
    /// handler as a user tap.
    /// </summary>
    private IEnumerator AutoSelectFirstStage()
    {
        // WAIT ONE FRAME UI GENERATION
        yield return new WaitForEndOfFrame();

        // Checks the chip list again in case it was cleared during the wait.
        if (allStageButtons.Count > 0)
        {
            // Chip 0 and data entry 0 refer to the same stage because both lists are built in the
            // same order.
            var firstStageData = participantsResponse.data[0];
            var firstStageUI = allStageButtons[0];

            // RESET ALL
            foreach (var stage in allStageButtons)
            {
                stage.SetSelected(false);
            }

            // SELECT FIRST
            firstStageUI.SetSelected(true);

            // TRIGGER SAME FLOW
            firstStageUI.button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Forgets the stage chips and the last selected stage and destroys every chip.
    /// </summary>
    private void ClearParticipants()
    {
        // Clearing the list and the id first lets the auto-click on the new list through the
        // duplicate check.
        allStageButtons.Clear();
        // A null id never equals a stage id, so the next click on any stage is handled.
        selectedParticipantStageId = null;
        for (int i = participantsContentParent.childCount - 1; i >= 0; i--)
        {
            Destroy(participantsContentParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Loads the content of one participants stage: group and window stages request squad groups,
    /// other stages request the stage's player or team listing.
    /// </summary>
    public void OnClickStage(GameData.StageData currentStage)
    {
        // Without a connection the guard receives a callback that repeats this call for the same
        // stage.
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickStage(currentStage))) return;

        Debug.Log("clciked OnClickStage");
        SnapMainScrollToTop();
        stagesloader.SetActive(true);

        Debug.Log("CLICKED STAGE : " + currentStage.stage_id);

        // The group container is hidden until GenerateStageGroups decides whether there are groups
        // to show.
        groupsParentObj.gameObject.SetActive(false);

        // The format is read from the session and only matters for stages that are not group or
        // window stages.
        string formatType = GameSessionManager.Instance.formatType;

        // GROUP STAGE HANDLING FIRST
        if (currentStage.stage_type.ToLower() == "group"  ||currentStage.stage_type.ToLower() == "window" )
        {
            // The stage type is compared in lowercase, so "Group" and "WINDOW" match too; old
            // groups and players are cleared before the request.
            loader.SetActive(false);
            stagesloader.SetActive(false);
            ClearStageGroups();
            ClearStagePlayers();
            noDataText.SetActive(false);
            SnapMainScrollToTop();
            groupsloader.SetActive(true);

            // GROUP STAGE = ALWAYS SQUAD API
            tournamentId = GameSessionManager.Instance.tournamentID;

            // Group and window stages use the squad request in every format.
            ViewResultsSquadAPI
                .Instance
                .APITournamentSquad(
                    tournamentId,
                    currentStage.stage_id
                );

            return;
        }

        // NORMAL STAGE HANDLING
        switch (formatType.Trim().ToLower())
        {
            // Solo, team and mixed formats all send the same listing request; the format is
            // compared trimmed and lowercased.
            case "solo":
                tournamentId = GameSessionManager.Instance.tournamentID;

                ViewResultsSquadListingAPI
                    .Instance
                    .APITournamentSquadListing( tournamentId ,  currentStage.stage_id);
                break;

            case "team":
                tournamentId = GameSessionManager.Instance.tournamentID;
                ViewResultsSquadListingAPI.Instance.APITournamentSquadListing(tournamentId, currentStage.stage_id);
                break;

            case "mixed":
                tournamentId = GameSessionManager.Instance.tournamentID;
                ViewResultsSquadListingAPI.Instance.APITournamentSquadListing(tournamentId, currentStage.stage_id);
                break;

            // An unknown format logs an error and hides the shared loader.
            default:
                Debug.LogError("Unknown format type");
                loader.SetActive(false);
                break;
        }
    }

    // ---------------------------
    // STAGE PLAYERS
    // ---------------------------
    public void GenerateStagePlayers()
    {
        // Builds player or team cards from squadListingTeamAndPlayerResponse, branching on the
        // session format. It is called both for a normal stage and by LoadGroupPlayers for one
        // group.
        Debug.Log("clciked GenerateStagePlayers");
        // Both loaders are switched off and the old cards removed before any empty check.
        stagesloader.SetActive(false);
        groupsloader.SetActive(false);
        ClearStagePlayers();

        // A missing response or data shows the empty state and still rebuilds the layout.
        if (squadListingTeamAndPlayerResponse == null ||
            squadListingTeamAndPlayerResponse.data == null)
        {
            noDataText.SetActive(true);

            StartCoroutine(RebuildAndEnableScrollCoroutine());

            return;
        }

        // formatType must not be null, because Trim is called on it.
        string formatType = GameSessionManager.Instance.formatType.Trim().ToLower();

        // ==================================================
        // SOLO
        // ==================================================
        if (formatType == "solo")
        {
            // Solo shows only players; no players means the empty state.
            if (squadListingTeamAndPlayerResponse.data.player == null ||
                squadListingTeamAndPlayerResponse.data.player.Count == 0)
            {
                noDataText.SetActive(true);

                StartCoroutine(RebuildAndEnableScrollCoroutine());

                return;
            }

            noDataText.SetActive(false);

            // Each player card shows the name, state and country abbreviation, with "--" for a
            // missing state or abbreviation.
            foreach (var player in squadListingTeamAndPlayerResponse.data.player)
            {
                GameObject playerObj = Instantiate(playerPrefab, playersParent, false);
                SquadPlayersListingUI ui = playerObj.GetComponent<SquadPlayersListingUI>();

                ui.playerNameText.text = player.name;
                // Example: an empty state string shows "--".
                ui.stateText.text = string.IsNullOrEmpty(player.state) ? "--" : player.state;
                ui.countryText.text = string.IsNullOrEmpty(player.abbreviation) ? "--" : player.abbreviation;

                // A card with an avatar URL downloads it; otherwise it shows the default player
                // image, never the team image.
                if (!string.IsNullOrEmpty(player.avatar_url))
                {
                    ui.avatarImage.gameObject.SetActive(true);
                    ui.defaultPlayerAvatar.SetActive(false);
                    ui.defaultTeamAvatar.SetActive(false);
                    ImageDownloader.Instance.DownloadImage(
                        player.avatar_url,
                        ui.avatarImage
                    );
                }
                else
                {
                    ui.avatarImage.gameObject.SetActive(false);
                    ui.defaultPlayerAvatar.SetActive(true);
                    ui.defaultTeamAvatar.SetActive(false);
                }

                // The id is copied into a local so the click handler keeps this card's player.
                string playerId = player.id;

                ui.button.onClick.RemoveAllListeners();
                ui.button.onClick.AddListener(() => { OnPlayerCardClick(playerId); });
            }
        }

        // ==================================================
        // TEAM
        // ==================================================
        else if (formatType == "team")
        {
            // Team format shows only teams; no teams means the empty state.
            if (squadListingTeamAndPlayerResponse.data.team == null ||
                squadListingTeamAndPlayerResponse.data.team.Count == 0)
            {
                noDataText.SetActive(true);

                StartCoroutine(RebuildAndEnableScrollCoroutine());

                return;
            }

            noDataText.SetActive(false);

            // Team cards reuse the player prefab and show the team logo or, without one, the
            // default team image.
            foreach (var team in squadListingTeamAndPlayerResponse.data.team)
            {
                GameObject teamObj = Instantiate(playerPrefab, playersParent, false);
                SquadPlayersListingUI ui = teamObj.GetComponent<SquadPlayersListingUI>();

                ui.playerNameText.text = team.name;
                ui.stateText.text = string.IsNullOrEmpty(team.state) ? "--" : team.state;
                ui.countryText.text = string.IsNullOrEmpty(team.abbreviation) ? "--" : team.abbreviation;

                // Team cards fall back to the default team image rather than the player one.
                if (!string.IsNullOrEmpty(team.logo_image))
                {
                    ui.avatarImage.gameObject.SetActive(true);
                    ui.defaultPlayerAvatar.SetActive(false);
                    ui.defaultTeamAvatar.SetActive(false);

                    ImageDownloader.Instance.DownloadImage(
                        team.logo_image,
                        ui.avatarImage
                    );
                }
                else
                {
                    ui.avatarImage.gameObject.SetActive(false);
                    ui.defaultPlayerAvatar.SetActive(false);
                    ui.defaultTeamAvatar.SetActive(true);
                }

                ui.button.onClick.RemoveAllListeners();

                // Clicking a team card opens the popup listing that team's players.
                ui.button.onClick.AddListener(() => { OpenTeamPopup(team.id); });
            }
        }

        // ==================================================
        // MIXED
        // ==================================================
        else if (formatType == "mixed")
        {
            // Mixed format shows the empty state only when both teams and players are missing or
            // empty.
            if ((squadListingTeamAndPlayerResponse.data.team == null ||
                 squadListingTeamAndPlayerResponse.data.team.Count == 0) &&
                (squadListingTeamAndPlayerResponse.data.player == null ||
                 squadListingTeamAndPlayerResponse.data.player.Count == 0))
            {
                noDataText.SetActive(true);

                StartCoroutine(RebuildAndEnableScrollCoroutine());

                return;
            }

            noDataText.SetActive(false);

            // TEAMS
            if (squadListingTeamAndPlayerResponse.data.team != null)
            {
                // Teams are listed first, each opening the team popup when clicked.
                foreach (var team in squadListingTeamAndPlayerResponse.data.team)
                {
                    GameObject teamObj = Instantiate(playerPrefab, playersParent, false);
                    SquadPlayersListingUI ui = teamObj.GetComponent<SquadPlayersListingUI>();

                    ui.playerNameText.text = team.name;
                    ui.stateText.text = string.IsNullOrEmpty(team.state) ? "--" : team.state;
                    Debug.Log("Team Abbreviation: " + team.abbreviation);
                    ui.countryText.text = string.IsNullOrEmpty(team.abbreviation) ? "--" : team.abbreviation;


                    if (!string.IsNullOrEmpty(team.logo_image))
                    {
                        ui.avatarImage.gameObject.SetActive(true);
                        ui.defaultPlayerAvatar.SetActive(false);
                        ui.defaultTeamAvatar.SetActive(false);

                        ImageDownloader.Instance.DownloadImage(
                            team.logo_image,
                            ui.avatarImage
                        );
                    }
                    else
                    {
                        ui.avatarImage.gameObject.SetActive(false);

                        ui.defaultPlayerAvatar.SetActive(false);

                        ui.defaultTeamAvatar.SetActive(true);
                    }

                    ui.button.onClick.RemoveAllListeners();

                    ui.button.onClick.AddListener(() => { OpenTeamPopup(team.id); });
                }
            }

            // PLAYERS
            if (squadListingTeamAndPlayerResponse.data.player != null)
            {
                // Players follow the teams in mixed format; these cards get no click handler in
                // this branch.
                foreach (var player in squadListingTeamAndPlayerResponse.data.player)
                {
                    GameObject playerObj = Instantiate(playerPrefab, playersParent, false);

                    SquadPlayersListingUI ui = playerObj.GetComponent<SquadPlayersListingUI>();

                    ui.playerNameText.text = player.name;
                    ui.stateText.text = string.IsNullOrEmpty(player.state) ? "--" : player.state;
                    ui.countryText.text = string.IsNullOrEmpty(player.abbreviation) ? "--" : player.abbreviation;

                    if (!string.IsNullOrEmpty(player.avatar_url))
                    {
                        ui.avatarImage.gameObject.SetActive(true);
                        ui.defaultPlayerAvatar.SetActive(false);
                        ui.defaultTeamAvatar.SetActive(false);

                        ImageDownloader.Instance.DownloadImage(
                            player.avatar_url,
                            ui.avatarImage
                        );
                    }
                    else
                    {
                        ui.avatarImage.gameObject.SetActive(false);

                        ui.defaultPlayerAvatar.SetActive(true);

                        ui.defaultTeamAvatar.SetActive(false);
                    }
                }
            }
        }

        // The rebuild runs at the end of every non-empty format, including an unknown format that
        // adds no cards.
        StartCoroutine(RebuildAndEnableScrollCoroutine());
        Canvas.ForceUpdateCanvases();
        // Scrolls the participants list to its top, where 1 is the top.
        participantScrollRect.verticalNormalizedPosition = 1;
    }

    /// <summary>
    /// Opens the user's own profile for their own id and the other-player profile for any other id.
    /// </summary>
    public void OnPlayerCardClick(string playerId)
    {
        Debug.Log("Player Card Clicked");
        // The comparison is exact, so ids differing only in case or spacing count as another
        // player.
        if (playerId == GameSessionManager.Instance.userID)
        {
            Debug.Log("My Profile Clicked");
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
        }
        else
        {
            // The id is stored in the session before the other-player screen is pushed.
            GameSessionManager.Instance.otherPlayerProfileId = playerId;

            Debug.Log("Other Player Selected : " + playerId);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
        }
    }

    /// <summary>
    /// Destroys every player and team card; destruction waits for the end of the frame, so looping
    /// over the children while destroying them is fine.
    /// </summary>
    public void ClearStagePlayers()
    {
        // Used both when a new stage or group is opened and before a group's cards are rebuilt.
        foreach (Transform child in playersParent)
        {
            Destroy(child.gameObject);
        }
    }

    // ---------------------------
    // TEAM POPUP
    // ---------------------------

    public void OpenTeamPopup(string teamID)
    {
        // Without a connection the guard receives a callback that repeats this call for the same
        // team.
        if (!UiManager.Instance.GuardInternetConnection(() => OpenTeamPopup(teamID))) return;
        // The popup opens and the old rows are cleared before the request, so the previous team's
        // players are never shown.
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.teamPlayerListPopup);
        ClearActivePlayers();

        // Uses the tournamentId field as last set by the participants flow.
        ViewResultsTeamPlayerSquadListingAPI
            .Instance
            .APITournamentTeamPlayerSquadListing(tournamentId, teamID);
    }

    /// <summary>
    /// Fills the team popup with one row per active player of each team in
    /// teamPlayersSquadResponse.
    /// </summary>
    public void GenerateTeamPopupPlayers()
    {
        // Clears first, so an empty response leaves an empty popup.
        ClearActivePlayers();

        // A missing or empty response returns right after clearing.
        if (teamPlayersSquadResponse == null ||
            teamPlayersSquadResponse.data == null ||
            teamPlayersSquadResponse.data.Count == 0)
        {
            return;
        }

        // Every team in the response is listed, one after another.
        foreach (var team in teamPlayersSquadResponse.data)
        {
            foreach (var player in team.active_players)
            {
                GameObject playerObj = Instantiate(activePlayerPrefab, activePlayersParent, false);

                TeamPopupPlayerUI ui = playerObj.GetComponent<TeamPopupPlayerUI>();

                ui.playerNameText.text = string.IsNullOrEmpty(player.name) ? "--" : player.name;

                // These two flags decide which of the role, state, country and location parts are
                // visible.
                bool hasState = !string.IsNullOrEmpty(player.state);
                bool hasCountry = !string.IsNullOrEmpty(player.abbreviation);

                // ROLE
                ui.roleText.gameObject.SetActive(!hasState);
                // The role is visible only when the player has no state. Blank roles show "--";
                // others get a capital first letter, so "CAPTAIN" shows "Captain".
                if (string.IsNullOrWhiteSpace(player.role))
                {
                    ui.roleText.text = "--";
                }
                else
                {
                    // Indexing role[0] is reached only for a role that is not blank.
                    ui.roleText.text = char.ToUpper(player.role[0]) + player.role.Substring(1).ToLower();
                }

                // STATE
                ui.stateText.gameObject.SetActive(hasState);
                // The state text is shown and filled only when a state exists.
                if (hasState)
                {
                    ui.stateText.text = player.state;
                }

                // COUNTRY
                if (hasState || hasCountry)
                {
                    // With a state but no abbreviation the country shows "--"; with neither, it is
                    // hidden together with the location icon below.
                    ui.countryText.gameObject.SetActive(true);
                    ui.countryText.text = hasCountry ? player.abbreviation : "--";
                }
                else
                {
                    ui.countryText.gameObject.SetActive(false);
                }

                // LOCATION ICON
                ui.locationIcon.SetActive(hasState || hasCountry);

                // AVATAR
                if (!string.IsNullOrEmpty(player.avatar_url))
                {
                    ui.defaultAvatar.SetActive(false);
                    ImageDownloader.Instance.DownloadImage(
                        player.avatar_url,
                        ui.avatarImage
                    );
                }
                else
                {
                    ui.defaultAvatar.SetActive(true);
                }

                string playerId = player.id;

                ui.button.onClick.RemoveAllListeners();
                // The popup is closed before navigating, so it does not stay open over the profile
                // screen.
                ui.button.onClick.AddListener(() =>
                {
                    // Closing goes through the navigation system, like OnBackClicked.
                    NavigationDirector.Instance.ClosePopup(
                        NavigationDirector.UIPopup.teamPlayerListPopup
                    );

                    OnPlayerCardClick(playerId);
                });
            }
        }
    }

    /// <summary>
    /// Destroys every row of the team popup; destruction waits for the end of the frame.
    /// </summary>
    private void ClearActivePlayers()
    {
        foreach (Transform child in activePlayersParent)
        {
            Destroy(child.gameObject);
        }
    }

    /// <summary>
    /// Hides the popup object directly, without going through the navigation system as
    /// OnBackClicked does.
    /// </summary>
    public void ClosePopup()
    {
        // teamPlayersPopup must be assigned, because it is used without a null check.
        teamPlayersPopup.SetActive(false);
    }

    // --------------------
    // AUTO SELECT FIRST GROUP
    // ---------------------
    public void GenerateStageGroups()
    {
        // Builds one chip per non-empty group of a group or window stage and auto-clicks the first
        // chip right away. Both loaders are switched off and old chips cleared first.
        groupsloader.SetActive(false);
        loader.SetActive(false);
        ClearStageGroups();
        // Cleared again after ClearStageGroups, which clears the same list.
        allGroupButtons.Clear();

        // No groups hides the group strip and shows the empty state, then still rebuilds the
        // layout.
        if (groupResponse == null ||
            groupResponse.data == null ||
            groupResponse.data.Count == 0)
        {
            // Hiding the strip on the empty path keeps an empty chip row from showing above the
            // empty state.
            groupsParentObj.SetActive(false);
            noDataText.SetActive(true);

            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        groupsParentObj.SetActive(true);
        noDataText.SetActive(false);

        // ==================================================
        // GENERATE GROUP BUTTONS
        // ==================================================

        foreach (var group in groupResponse.data)
        {
            // Each iteration works on its own local copy of the group, which the click handler
            // below keeps.
            GameData.SquadGroupData currentGroup = group;

            bool hasTeams =
                currentGroup.team != null &&
                currentGroup.team.Count > 0;

            bool hasPlayers =
                currentGroup.player != null &&
                currentGroup.player.Count > 0;

            // Groups without teams or players get no chip, so they can never be auto-selected.
            if (!hasTeams && !hasPlayers)
                continue;

            GameObject groupObj =
                Instantiate(
                    groupsPrefab,
                    groupsParent,
                    false
                );
            var ui = groupObj.GetComponent<GroupPrefabUI>();

            // SET GROUP NAME
            string groupDisplayName = currentGroup.group_name;
            // Names over 20 characters are cut to 20 and get "..." appended.
            if (groupDisplayName.Length > 20)
            {
                groupDisplayName = groupDisplayName.Substring(
                    0,
                    20) + "...";
            }
            ui.stageNameText.text = groupDisplayName;

            // DEFAULT UNSELECTED
            ui.SetSelected(false);

            allGroupButtons.Add(ui);

            ui.button.onClick.RemoveAllListeners();

            // A second tap on the selected group does nothing; any other group starts
            // LoadGroupPlayers.
            ui.button.onClick.AddListener(() =>
            {
                // PREVENT SAME GROUP DOUBLE CLICK
                if (selectedParticipantGroupId == currentGroup.group_id)
                    return;

                // The id is recorded before the coroutine starts, so taps during its wait on the
                // same group are ignored.
                selectedParticipantGroupId =
                    currentGroup.group_id;

                StartCoroutine(
                    LoadGroupPlayers(
                        currentGroup,
                        ui
                    )
                );
            });
        }

        // AUTO LOAD FIRST GROUP
        if (allGroupButtons.Count > 0)
        {
            // Unlike the stage chips, the first group is clicked in the same frame, not after a
            // frame.
            allGroupButtons[0]
                .button
                .onClick
                .Invoke();
        }
    }

    // ---------------------------------
    // LOAD GROUP PLAYERS
    // ---------------------------------
    private IEnumerator LoadGroupPlayers(
        GameData.SquadGroupData currentGroup,
        GroupPrefabUI ui)
    {
        // Selects the given group chip, waits half a second, then shows its teams and players
        // through GenerateStagePlayers.
        SnapMainScrollToTop();

        // The group loader is shown during the wait; GenerateStagePlayers and the line at the end
        // both switch it off.
        groupsloader.SetActive(true);
        // RESET ALL GROUP BUTTONS
        foreach (var btn in allGroupButtons)
        {
            btn.SetSelected(false);
        }

        // SELECT CURRENT
        ui.SetSelected(true);

        // Old cards are removed before the wait, so the previous group is not shown during it.
        ClearStagePlayers();

        // The wait is in scaled time, so a time scale of 0 holds the coroutine here.
        yield return new WaitForSeconds(0.5f);

        // CREATE TEMP RESPONSE
        squadListingTeamAndPlayerResponse =
            new GameData.SquadListingTeamAndPlayerResponse();

        // A local response is built from the group's own team and player lists so the card
        // building in GenerateStagePlayers can be reused.
        squadListingTeamAndPlayerResponse.response_code =
            "SUCCESS";

        squadListingTeamAndPlayerResponse.data =
            new GameData.SquadListingTeamAndPlayerData();

        // The lists are assigned, not copied; GenerateStagePlayers then chooses which of them to
        // show from the session format, so in solo format only the group's players appear.
        squadListingTeamAndPlayerResponse.data.team =
            currentGroup.team;

        squadListingTeamAndPlayerResponse.data.player =
            currentGroup.player;

        // USE EXISTING PLAYER GENERATION
        GenerateStagePlayers();

        // Switched off again after the cards are built, in case the build path left it on.
        groupsloader.SetActive(false);
    }

    // ---------------------
    // UTIL - FORMAT DATE RANGE
    // ---------------------

    private string FormatDateRange(string startDate, string endDate)
    {
        // Builds "start - end" from two session dates, or returns "--" when either is empty or
        // fails to parse.
        if (string.IsNullOrEmpty(startDate) || string.IsNullOrEmpty(endDate))
            return "--";

        // Only this exact format parses: month, day, four-digit year, then 24-hour time with
        // seconds.
        string inputFormat = "MM/dd/yyyy HH:mm:ss";

        // Both dates must parse with the invariant culture, so the result does not depend on the
        // device's language settings.
        if (DateTime.TryParseExact(
                startDate.Trim(),
                inputFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime start) &&

            DateTime.TryParseExact(
                endDate.Trim(),
                inputFormat,
                CultureInfo.InvariantCulture,
                DateTimeStyles.None,
                out DateTime end))
        {
            // Inputs are UTC; shown with a +05:30 offset
            start = DateTime.SpecifyKind(start, DateTimeKind.Utc);
            end = DateTime.SpecifyKind(end, DateTimeKind.Utc);

            // Adds five and a half hours to both times. Example: an end time of 20:00 becomes
            // 01:30, so the displayed end day moves one day forward.
            TimeSpan displayOffset = new TimeSpan(5, 30, 0);
            DateTime displayStart = start.Add(displayOffset);
            DateTime displayEnd = end.Add(displayOffset);

            // Both dates show as day, short month name and four-digit year, separated by " - ".
            return string.Format(
                "{0:dd MMM yyyy} - {1:dd MMM yyyy}",
                displayStart,
                displayEnd);
        }

        Debug.LogWarning(
            "[Date Parsing] Failed to parse UTC date range using format '" + inputFormat + "'. " +
            $"Inputs: Start='{startDate}', End='{endDate}'");

        // A parse failure logs both inputs and returns "--".
        return "--";
    }

    /// <summary>
    /// Opens the profile behind the user's own entry on the latest final-results page: their own
    /// profile when their user id matches a row, else their team profile when a row carries their
    /// team id.
    /// </summary>
    public void OnClickPlayerCard()
    {
        Debug.Log("Player Card Clicked");
        Debug.Log("Current User ID : " + GameSessionManager.Instance.userID);

        // leaderboardResponse must be set, because its data is read without a null check.
        foreach (var player in leaderboardResponse.data)
        {
            // Rows that match neither the user id nor the team id are skipped.
            if (player.user_id != GameSessionManager.Instance.userID &&
                player.team_id != GameSessionManager.Instance.teamID)
                continue;

            // A user id match opens the user's own profile and stops.
            if(player.user_id == GameSessionManager.Instance.userID)
                {
                    Debug.Log("Found my profile");
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                    return;
                }
                // A row that reaches this check did not match the user id, so it matched the team
                // id.
                if(player.team_id == GameSessionManager.Instance.teamID)
                {
                    Debug.Log("Found my team profile");
                    // The source flag is emptied before the team profile screen is pushed, unlike
                    // OnTeamParticipantClicked, which sets it.
                    GameSessionManager.Instance.isTeamProfileClicked = "";
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.teamProfileScreen);
                    return;
                }
                else
                {
                    GameSessionManager.Instance.otherPlayerProfileId = player.user_id;
                    Debug.Log("Other Player Selected : " + player.user_id);
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
                }

        }
    }


    // ---------------------
    // CLEAR GROUPS
    // ---------------------

    public void ClearStageGroups()
    {
         // Forgets the group chips and the last selected group, scrolls the strip back to the left
         // and destroys every chip.
         allGroupButtons.Clear();
        selectedParticipantGroupId = null;

        // The strip's ScrollRect is looked up on the container and reset only when present.
        var scrollRect = groupsParentObj != null
            ? groupsParentObj.GetComponent<ScrollRect>()
            : null;

        if (scrollRect != null)
            scrollRect.horizontalNormalizedPosition = 0f;

        // Runs from the last child to the first.
        for (int i = groupsParent.childCount - 1; i >= 0; i--)
        {
            Destroy(groupsParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Removes the OnScroll listener that OnEnable adds, so every enable leaves only one.
    /// </summary>
    private void OnDisable()
    {
        // leaderboardScrollRect must be assigned, as it is in OnEnable.
        leaderboardScrollRect.onValueChanged.RemoveListener(OnScroll);
    }

    // ROUND SUMMARY STAGE and GROUPS
    public void GenerateRoundSummaryStages()
    {
        // Builds one chip per stage of the round summary tab from the same participantsResponse as
        // the participants tab, then clicks the first chip after a frame.
        loader.SetActive(false);
        ClearRoundSummaryStages();

        // With no stages the rebuild still runs, so the panel fades back in.
        if (participantsResponse == null ||
            participantsResponse.data == null ||
            participantsResponse.data.Count == 0)
        {
            Debug.Log("NO STAGES FOUND");

            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        // Chips are created in data order, so chip 0 is the first stage.
        foreach (var stage in participantsResponse.data)
        {
            GameObject stageObj =
                Instantiate(
                    roundSummaryStagePrefab,
                    roundSummaryStageParent,
                    false
                );
            // The strip's layout settings are applied on every iteration and override whatever the
            // prefab carries.
            HorizontalLayoutGroup layout =
                roundSummaryStageParent.GetComponent<HorizontalLayoutGroup>();

            if (layout != null)
            {
                layout.padding = new RectOffset(10, 10, 25, 25);
                layout.spacing = 20f;
                layout.childAlignment = TextAnchor.MiddleCenter;

                layout.reverseArrangement = false;

                // DO NOT control width/height from layout
                layout.childControlWidth = false;
                layout.childControlHeight = false;

                // Prevent Unity stretching
                layout.childScaleWidth = false;
                layout.childScaleHeight = false;

                layout.childForceExpandWidth = true;
                layout.childForceExpandHeight = true;

                // This rebuilds the participants container, not the round summary strip, which is
                // rebuilt once after the loop.
                LayoutRebuilder.ForceRebuildLayoutImmediate(
                    participantsContentParent.GetComponent<RectTransform>());
            }

            // The prefab must carry RoundSummaryStagePrefabUI, because it is used without a null
            // check.
            RoundSummaryStagePrefabUI ui =
                stageObj.GetComponent<RoundSummaryStagePrefabUI>();

            // SET STAGE NAME
            string stageDisplayName = stage.stage_name;
            // Names over 20 characters are cut to 20 and get "..." appended.
            if (stageDisplayName.Length > 20)
            {
                stageDisplayName = stageDisplayName.Substring(
                    0,
                    20) + "...";
            }
            ui.stageNameText.text = stageDisplayName;

            // DEFAULT UNSELECTED
            ui.SetSelected(false);

            // The list lets a click clear every other chip's selection.
            roundSummaryStageButtons.Add(ui);

            ui.button.onClick.RemoveAllListeners();

            // stage and ui are fresh for each iteration, so each handler keeps its own stage and
            // chip.
            ui.button.onClick.AddListener(() =>
            {
                // AVOID DUPLICATE CLICK
                if (selectedRoundSummaryStageId == stage.stage_id)
                    return;

                selectedRoundSummaryStageId =
                    stage.stage_id;

                // RESET ALL STAGES
                foreach (var item in roundSummaryStageButtons)
                {
                    item.SetSelected(false);
                }

                // SELECT CURRENT STAGE
                ui.SetSelected(true);

                // Requests the round summary of the clicked stage.
                OnClickRoundSummaryStage(stage);
            });
        }

        // The strip is rebuilt once all chips exist, before the first one is clicked.
        LayoutRebuilder.ForceRebuildLayoutImmediate(
          roundSummaryStageParent.GetComponent<RectTransform>());

        // The first chip is clicked after a frame through the coroutine below.
        if (roundSummaryStageButtons.Count > 0)
        {
            StartCoroutine(AutoSelectFirstRoundSummaryStage());
        }
    }
    
    /// <summary>
    /// Waits until the end of the frame and clicks the first stage chip; the selection visuals are
    /// handled inside the click handler.
    /// </summary>
    private IEnumerator AutoSelectFirstRoundSummaryStage()
    {
        // WAIT ONE FRAME
        yield return new WaitForEndOfFrame();

        // Checks again, because the list may have been cleared during the wait.
        if (roundSummaryStageButtons.Count > 0)
        {
            // AUTO CLICK FIRST STAGE
            roundSummaryStageButtons[0].button.onClick.Invoke();
        }
    }

    /// <summary>
    /// Forgets the stage chips and the last selected stage and destroys every chip.
    /// </summary>
    private void ClearRoundSummaryStages()
    {
        roundSummaryStageButtons.Clear();
        // Resetting the id lets the auto-click on a newly built list through the duplicate check.
        selectedRoundSummaryStageId = null;
        for (int i = roundSummaryStageParent.childCount - 1; i >= 0; i--)
        {
            Destroy(roundSummaryStageParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Builds one group card per subject of the first stage in tournamentRoundSummaryResponse.
    /// </summary>
    public void GenerateRoundSummaryGroups()
    {
        // The shared loader and the no-group text are reset before any data check.
        if (loader != null)
            loader.SetActive(false);

        if (NoGroupDataText != null)
            NoGroupDataText.gameObject.SetActive(false);

        // Old cards are cleared first, so an empty response never shows cards from a previous
        // stage.
        ClearRoundSummaryGroups();

        // ==================================================
        // NULL CHECK
        // ==================================================

        if (tournamentRoundSummaryResponse == null ||
            tournamentRoundSummaryResponse.data == null ||
            tournamentRoundSummaryResponse.data.stages == null ||
            tournamentRoundSummaryResponse.data.stages.Count == 0)
        {
            Debug.Log("NO ROUND SUMMARY DATA");

            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        // Only the first stage of the response is read.
        var stage =
            tournamentRoundSummaryResponse.data.stages[0];

        // ==================================================
        // NO GROUPS
        // ==================================================

        if (stage.subjects == null ||
            stage.subjects.Count == 0)
        {
            Debug.Log("NO GROUPS FOUND");

            // A stage without subjects shows the no-group text and still rebuilds the layout.
            if (NoGroupDataText != null)
                NoGroupDataText.gameObject.SetActive(true);

            StartCoroutine(RebuildAndEnableScrollCoroutine());
            return;
        }

        // ==================================================
        // GROUP GENERATION
        // ==================================================

        foreach (var subject in stage.subjects)
        {
            // Without a prefab or a parent each subject is skipped and no cards are created.
            if (groupPrefab == null ||
                groupParent == null)
                continue;

            GameObject groupObj =
                Instantiate(
                    groupPrefab,
                    groupParent,
                    false
                );

            // The card is filled only when the prefab carries TournamentGroupItem.
            var ui =
                groupObj
                    .GetComponent<TournamentGroupItem>();

            // --------------------------------------------
            // GROUP TITLE
            // --------------------------------------------

            if (ui != null &&
                ui.groupNameText != null)
            {
                // Blank subject names show "Participants".
                ui.groupNameText.text =
                    string.IsNullOrWhiteSpace(
                        subject.subject_name)
                        ? "Participants"
                        : subject.subject_name;
            }

            // --------------------------------------------
            // GENERATE QUALIFIERS
            // --------------------------------------------

            if (ui != null)
            {
                // The card's own GeneratePlayers builds its rows; without qualifiers the card's
                // own empty text is shown.
                if (subject.qualifiers != null)
                {
                    ui.GeneratePlayers(
                        subject.qualifiers
                    );
                }
                else
                {
                    Debug.Log("QUALIFIERS NULL");

                    // The card's empty text is optional.
                    if (ui.noDataText != null)
                        ui.noDataText.gameObject.SetActive(true);
                }
            }
        }

        // Runs after every card is created, so the cards' rows take part in the rebuild.
        StartCoroutine(RebuildAndEnableScrollCoroutine());
    }

    /// <summary>
    /// After the frame ends, rebuilds the round summary group container and then its parent, inner
    /// first.
    /// </summary>
    private IEnumerator WaitForEnd()
    {
        yield return new WaitForEndOfFrame();
        // groupParent is rebuilt first because its parent's size depends on it.
        if (groupParent != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(groupParent.GetComponent<RectTransform>());
        if (groupParent.transform.parent != null)
            LayoutRebuilder.ForceRebuildLayoutImmediate(
                groupParent.transform.parent.GetComponent<RectTransform>());
    }

    /// <summary>
    /// Fills the round summary footer for the current user. It first checks whether the user
    /// appears anywhere in the response, then fills position, laps, points and message, or dashes
    /// when they do not.
    /// </summary>
    public void GenerateRoundSummaryFooter()
    {
        // Without a response or data the footer keeps its previous texts.
        if (tournamentRoundSummaryResponse == null ||
            tournamentRoundSummaryResponse.data == null)
            return;

        GameData.TournamentDetailsData data =
            tournamentRoundSummaryResponse.data;
        // Rows are matched against the session user id.
        string currentUserId = GameSessionManager.Instance.userID;
        bool isParticipant = false;

        // data.stages must not be null here, because it is iterated without a check.
        foreach (var stage in data.stages)
        {
            if (stage.subjects == null)
                continue;

            foreach (var group in stage.subjects)
            {
                if (group.qualifiers == null)
                    continue;

                foreach (var qualifier in group.qualifiers)
                {
                    Debug.Log("Qualifier User : " + qualifier.user_id);
                    // A direct qualifier match ends the inner loop, and the break checks after it
                    // end the outer loops as well.
                    if (qualifier.user_id == currentUserId)
                    {
                        isParticipant = true;
                        break;
                    }

                    // Qualifiers can carry their own participants, which are searched too.
                    if (qualifier.participants != null)
                    {
                        foreach (var participant in qualifier.participants)
                        {
                            Debug.Log("Participant User : " + participant.user_id);
                            if (participant.user_id == currentUserId)
                            {
                                isParticipant = true;
                                break;
                            }
                        }
                    }

                    // Each level checks the flag after its inner loop, so one match stops the
                    // whole search.
                    if (isParticipant)
                        break;
                }

                if (isParticipant)
                    break;
            }

            if (isParticipant)
                break;
        }

        // ==================================================
        // NO DATA FOR CURRENT PLAYER
        // ==================================================

        if (!isParticipant)
        {
            // Users not found see dashes in every field and the summary message root hidden.
            if (summaryMessageRoot != null)
                summaryMessageRoot.SetActive(false);

            if (myPositionText != null)
                myPositionText.text = "-";

            if (bestLapText != null)
                bestLapText.text = "-";

            if (completedLapsText != null)
                completedLapsText.text = "-";

            if (totalPointsEarned != null)
                totalPointsEarned.text = "-";

            if (myRank != null)
                myRank.text = "-";

            if (myOverallRank != null)
                myOverallRank.text = "-";

            if (myPoints != null)
                myPoints.text = "-";

            // POINTS BREAKDOWN
            if (finishPointsText != null)
                finishPointsText.text = "-";

            if (fastestLapPointsText != null)
                fastestLapPointsText.text = "-";

            if (cleanRacePointsText != null)
                cleanRacePointsText.text = "-";

            if (overallPointsText != null)
                overallPointsText.text = "-";

            if (penaltyPointsText != null)
                penaltyPointsText.text = "-";

            // MESSAGE
            if (innerRankText != null)
                innerRankText.text =
                    "Great job! You finished - in this tournament.";

            return;
        }

        // A match shows the message root and, because it is then active, resizes the banner below.
        if (summaryMessageRoot != null)
            summaryMessageRoot.SetActive(true);

         // The activeSelf check also guards against a parent that is inactive.
         if (summaryMessageRoot != null &&
            summaryMessageRoot.activeSelf &&
            topBannerBg != null)
        {
            // The banner is set to a fixed size of 1022 by 395 units.
            topBannerBg.sizeDelta = new Vector2(
                1022f,
                395f);
        }
        // ==================================================
        // MY PERFORMANCE
        // ==================================================
        Debug.Log("data.my_performance" + data.my_performance);
        // The position, lap and rank fields need my_performance; without it they show dashes in
        // the branch below.
        if (data.my_performance != null)
        {
            Debug.Log("data.my_performance.my_position" + data.my_performance.my_position);

            // POSITION
            if (myPositionText != null)
            {
                // Example: position 3 of 20 players shows "3/20"; no position shows "-".
                myPositionText.text =
                    data.my_performance.my_position.HasValue
                        ? $"{data.my_performance.my_position}/{data.my_performance.total_players}"
                        : "-";
            }

            // BEST LAP
            if (bestLapText != null)
            {
                // A blank lap time shows "--"; otherwise the formatter output is shown.
                bestLapText.text =
                    (string.IsNullOrWhiteSpace(data.my_performance.best_lap_time)
                        ? "--"
                        : FormatLapTimes(data.my_performance.best_lap_time));
            }

            // COMPLETED LAPS
            if (completedLapsText != null)
            {
                // The completed laps value is written as it comes.
                completedLapsText.text =
                    data.my_performance.completed_laps.ToString();
            }

            // TOTAL POINTS
            if (totalPointsEarned != null &&
                data.points_breakdown != null)
            {
                // The total comes from the points breakdown, not from my_performance, and is only
                // written when that breakdown exists.
                totalPointsEarned.text =
                    data.points_breakdown.overall_points + " PTS";
            }

            // TOTAL RANK
            if (myRank != null)
            {
                // Shows the position alone, or "--" when it is missing.
                myRank.text =
                    data.my_performance.my_position?.ToString() ?? "--";
            }

            // OVERALL RANK
            if (myOverallRank != null)
            {
                // Same "position/total" text as myPositionText, but with "--" for a missing
                // position.
                myOverallRank.text =
                    data.my_performance.my_position.HasValue
                        ? $"{data.my_performance.my_position.Value}/{data.my_performance.total_players}"
                        : "--";
            }

            // MY POINTS
            if (myPoints != null &&
                data.points_breakdown != null)
            {
                // The bare number without " PTS", unlike totalPointsEarned.
                myPoints.text =
                    data.points_breakdown.overall_points.ToString();
            }

            // ==================================================
            // MESSAGE
            // ==================================================
            Debug.Log("pos text" + data.my_performance.my_position);
            // The message text depends on the position: none, 1 to 3, or anything else.
            if (innerRankText != null)
            {
                // Example: position 2 gives "Great job! You finished 2 in this tournament.", and 5
                // gives "You finished 5 in this tournament."
                if (!data.my_performance.my_position.HasValue)
                {
                    innerRankText.text = "--";
                }
                else if (data.my_performance.my_position.Value >= 1 &&
                         data.my_performance.my_position.Value <= 3)
                {
                    innerRankText.text =
                        $"Great job! You finished {data.my_performance.my_position.Value} in this tournament.";
                }
                else
                {
                    innerRankText.text =
                        $"You finished {data.my_performance.my_position.Value} in this tournament.";
                }
            }
        }
        else
        {
            // A participant without performance data sees dashes in the position, lap and rank
            // fields.
            if (myPositionText != null)
                myPositionText.text = "-";

            if (bestLapText != null)
                bestLapText.text = "-";

            if (completedLapsText != null)
                completedLapsText.text = "-";

            if (totalPointsEarned != null)
                totalPointsEarned.text = "-";

            if (myRank != null)
                myRank.text = "-";

            if (myOverallRank != null)
                myOverallRank.text = "-";

            if (myPoints != null)
                myPoints.text = "-";
        }

        // ==================================================
        // POINTS BREAKDOWN
        // ==================================================
        if (data.points_breakdown != null)
        {
            // Each point category shows its value followed by " PTS"; without a breakdown every
            // category shows "-".
            if (finishPointsText != null)
                finishPointsText.text =
                    data.points_breakdown.finish_points + " PTS";

            if (fastestLapPointsText != null)
                fastestLapPointsText.text =
                    data.points_breakdown.fastest_lap_points + " PTS";

            if (cleanRacePointsText != null)
                cleanRacePointsText.text =
                    data.points_breakdown.clean_race_points + " PTS";

            if (overallPointsText != null)
                overallPointsText.text =
                    data.points_breakdown.overall_points + " PTS";

            if (penaltyPointsText != null)
                penaltyPointsText.text =
                    data.points_breakdown.penalty_points + " PTS";
        }
        else
        {
            // Dashes for every category when the response carries no breakdown.
            if (finishPointsText != null)
                finishPointsText.text = "-";

            if (fastestLapPointsText != null)
                fastestLapPointsText.text = "-";

            if (cleanRacePointsText != null)
                cleanRacePointsText.text = "-";

            if (overallPointsText != null)
                overallPointsText.text = "-";

            if (penaltyPointsText != null)
                penaltyPointsText.text = "-";
        }
    }

    /// <summary>
    /// Formats a lap time for display through the shared race-time formatter.
    /// </summary>
    string FormatLapTimes(string lapTime)
    {
        // Passes "--" as the formatter's second argument.
        return RaceTimeFormatter.ToMmSsFff(lapTime, "--");
    }
    /// <summary>
    /// Fills the round summary details block: tournament name, banner, and the track, lap count,
    /// points and best lap of the first stage.
    /// </summary>
    public void GenerateRoundSummaryDetails()
    {
        // Without a response or data it logs and leaves the block as it is.
        if (tournamentRoundSummaryResponse == null ||
            tournamentRoundSummaryResponse.data == null)
        {
            Debug.Log("ROUND SUMMARY DATA NULL");
            return;
        }

        // All fields below read this one data object.
        var data = tournamentRoundSummaryResponse.data;

        // TOURNAMENT NAME
        if (roundTournamentNameText != null)
        {
            // The name is written as it comes, without the capitalizing used in the top header.
            roundTournamentNameText.text =
                data.tournament_name;
        }

        // BANNER
        if (!string.IsNullOrEmpty(data.banner_image) &&
            roundBannerImage != null)
        {
            // The banner is downloaded only when a URL and the target image exist.
            ImageDownloader.Instance.DownloadImage(
                data.banner_image,
                roundBannerImage
            );
        }

        // Without stages only the name and banner are updated.
        if (data.stages == null ||
            data.stages.Count == 0)
            return; 

        // Only the first stage is read, as in GenerateRoundSummaryGroups.
        var stage = data.stages[0]; 
        if (trackNameText != null)
        {
            trackNameText.text =
                string.IsNullOrEmpty(stage.track_name)
                    ? "-"
                    : stage.track_name;
        }

        // LAP COUNT
        if (lapsCountText != null)
        {
            // Zero or negative lap counts show "-".
            lapsCountText.text =
              stage.no_of_laps > 0
                    ? stage.no_of_laps.ToString()
                    : "-";
        }

        // POINTS EARNED
        if (pointsEarned != null)
        {
            // Example: overall points 42 show "42 PTS"; without a breakdown "-" is shown.
            pointsEarned.text =
              data.points_breakdown != null
                    ? $"{data.points_breakdown.overall_points} PTS"
                    : "-";
        }

        // BEST LAP
        if (bestLapTimeText != null)
        {
            // No performance data or a blank lap time shows "-".
            bestLapTimeText.text =
               data.my_performance == null ||
               string.IsNullOrWhiteSpace(data.my_performance.best_lap_time)
                    ? "-"
                   : FormatLapTimes(data.my_performance.best_lap_time);
        }
    }

    /// <summary>
    /// Destroys every round summary group card, from the last child to the first.
    /// </summary>
    public void ClearRoundSummaryGroups()
    {
        for (int i = groupParent.childCount - 1; i >= 0; i--)
        {
            Destroy(groupParent.GetChild(i).gameObject);
        }
    }

    /// <summary>
    /// Resets every footer field to "--".
    /// </summary>
    public void ClearRoundSummaryFooter()
    {
        if (myPositionText != null) myPositionText.text = "--";
        if (bestLapText != null) bestLapText.text = "--";
        if (completedLapsText != null) completedLapsText.text = "--";
        if (totalPointsEarned != null) totalPointsEarned.text = "--";

        if (myRank != null) myRank.text = "--";
        // Uses "--/--" to keep the "position/total" shape of this field.
        if (myOverallRank != null) myOverallRank.text = "--/--";
        if (myPoints != null) myPoints.text = "--";

        if (finishPointsText != null) finishPointsText.text = "--";
        if (fastestLapPointsText != null) fastestLapPointsText.text = "--";
        if (cleanRacePointsText != null) cleanRacePointsText.text = "--";
        if (penaltyPointsText != null) penaltyPointsText.text = "--";
        if (overallPointsText != null) overallPointsText.text = "--";
    }

    /// <summary>
    /// Resets the details texts to "--"; the banner image is left as it is.
    /// </summary>
    public void ClearRoundSummaryDetails()
    {
        if (roundTournamentNameText != null) roundTournamentNameText.text = "--";
        if (trackNameText != null) trackNameText.text = "--";
        if (lapsCountText != null) lapsCountText.text = "--";
        if (bestLapTimeText != null) bestLapTimeText.text = "--";
        if (pointsEarned != null) pointsEarned.text = "--";
        if (innerRankText != null) innerRankText.text = "--";
    }


    // ROUND SUMMARY STAGE CLICK
    public void OnClickRoundSummaryStage(GameData.StageData currentStage)
    {
        // Without a connection the guard receives a callback that repeats this call for the same
        // stage.
        if (!UiManager.Instance.GuardInternetConnection(() => OnClickRoundSummaryStage(currentStage))) return;
        Debug.Log("ROUND SUMMARY STAGE CLICKED");
        // Scrolls both the main scroll and the round summary list to the top before loading the
        // stage.
        SnapMainScrollToTop();

        // The round summary list is only reset when assigned; 1 is the top.
        if (roundSummaryScrollRect != null)
            roundSummaryScrollRect.verticalNormalizedPosition = 1;

        // The shared loader is switched off by GenerateRoundSummaryGroups.
        loader.SetActive(true);

        // The stage type is compared trimmed and lowercased; the local is named formatType but
        // holds the stage type.
        string formatType =
            currentStage.stage_type.Trim().ToLower();

        // GROUP = HIDE DETAILS PANEL
        if (formatType == "group"  || formatType == "window"  )
        {
            // Group and window stages hide the details block; every other stage type shows it.
            detailsPanel.SetActive(false);
        }
        else
        {
            detailsPanel.SetActive(true);
        }

        // Tournament and user ids are refreshed from the session before the request.
        tournamentId = GameSessionManager.Instance.tournamentID;
        userID = GameSessionManager.Instance.userID;

        // The request sends the stage id first, then the tournament id, then the user id.
        ViewResultsRoundSummaryAPI
            .Instance
            .APITournamentRoundSummary(
                currentStage.stage_id,
                tournamentId,
                userID
            );
    }

    // =========================================================
    // SHARE
    // =========================================================
    public void OnClickShareBtn()
    {
        // Shares the text stored in the session through the native share sheet, then clears that
        // text.
        Debug.Log("SHARE BUTTON CLICKED");

        Debug.Log("shareText : " + GameSessionManager.Instance.shareWinnerName);

        // The message is read from the session as it is; an empty value is passed on unchanged.
        string message = GameSessionManager.Instance.shareWinnerName;
        Debug.Log(message);

        // The subject is a fixed string and the body is the session message.
        new NativeShare()
            .SetSubject("DORRILIX RACE")
            .SetText(message)
            .Share();
        // Cleared after sharing, so a later share does not send the same text again.
        GameSessionManager.Instance.shareWinnerName = "";
    }

    // =========================================================
    // TEAM PLAYERS POPUP CLOSE
    // =========================================================
    public void OnBackClicked()
    {
        // Closes the team players popup through the navigation system.
        Debug.Log("BACK BUTTON CLICKED");

        // Closes the same popup that OpenTeamPopup opens.
        NavigationDirector.Instance.ClosePopup(
            NavigationDirector.UIPopup.teamPlayerListPopup);
    }
}
