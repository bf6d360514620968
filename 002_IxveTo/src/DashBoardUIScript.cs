/*
 * Drives the home dashboard screen. OnEnable resets the scroll position, the bottom tab and the
 * banner indexes, then requests the dashboard listing. When that call succeeds,
 * DashboardAPICallBackSuccess fills every section from
 * GameData.Instance.getDashboardListingDetails.data. Each section destroys its old children and
 * rebuilds them, and hides its root when its list is empty; several sections also start a
 * coroutine that cycles their banners, by cross-fading, by stepping one banner at a time, or by
 * sliding continuously. Once the sections are built, the screen offers at most one of three
 * popups: check-in, registration or asset download. Button handlers write ids into
 * GameSessionManager.Instance before NavigationDirector pushes a screen or opens a popup, so those
 * fields must be set first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Rendering;
using UnityEngine.UI;
using static GameSessionManager;

public class DashBoardUIScript : MonoBehaviour
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy only while it still points at this component, so
    /// destroying an older copy cannot wipe a newer one.
    /// </summary>
    public static DashBoardUIScript Instance;

    [Header("Main Dashboard Scroll")]
    public ScrollRect mainContentScrollRect;

    [Header("TopPlayerDetails")]
    public GameObject topPlayerOfMonthContent;
    public Image playerProfileIcon;
    public Sprite defaultPlayerImage;
    public TextMeshProUGUI playerName;
    public TextMeshProUGUI teamName;
    public Image teamIcon;
    public TextMeshProUGUI playerCount;
    public Image countryImage;

    [Header("PremiumSeasonListDetail")]
    public TextMeshProUGUI driverLevel;
    public TextMeshProUGUI garageValue;
    public TextMeshProUGUI winRate;
    public TextMeshProUGUI raceWon;
    public GameObject premiumSeasonListPrefab;
    public RectTransform premiumSeasonListContent;
    [Header("PremiumSSeason Auto Scroll")]
    public ScrollRect premiumSeasonListScrollRect;
    [Header("Dots")]
    public GameObject dotPrefabForPremiumSeasonList;
    public RectTransform dotPrefabForPremiumSeasonContent;
    public float autoScrollDelayForPremium = 30f;
    public float scrollSpeedForPremium = 5f;

    [Header("LandscapeBannerAds")]
    public GameObject landscapeAdsBannersSectionRoot;
    public GameObject adsLandscapeBannerListPrefab;
    public RectTransform adsLandscapeBannerListContent;
    [Header("Ads Banner Auto Scroll")]
    public ScrollRect adsLandscapeBannerScrollRect;
    [Header("Dots")]
    public GameObject dotPrefabForLandscapeAds;
    public RectTransform dotParentForLandscapeAdsContent;

    [Header("College Tournaments 1 (Sponsor-banner style)")]
    public GameObject collegeTournament1SectionRoot;
    public GameObject collegeTournament1BannerPrefab;
    public RectTransform collegeTournament1BannerContent;
    public ScrollRect collegeTournament1BannerScrollRect;
    public GameObject viewAllBtnForCollegeTournament1;
    /// <summary>
    /// Index of the college tournament banner the strip is showing. It goes back to 0 on every
    /// rebuild and whenever the strip reaches its trailing copy.
    /// </summary>
    private int currentBannerIndexForCollegeTournament1 = 0;
    private Coroutine collegeTournament1ScrollCoroutine;

    [Header("BannerAds")]
    public GameObject adsBannersSectionRoot;
    public GameObject adsBannerListPrefab;
    public RectTransform adsBannerListContent;
    [Header("Ads Banner Auto Scroll")]
    public ScrollRect adsBannerScrollRect;
    [Header("Dots")]
    public GameObject dotPrefabForAds;
    public RectTransform dotParentForAdsContent;

    [Header("CollegePartners")]
    public GameObject collegePartnersSectionRoot;
    public GameObject collegePartnersListPrefab;
    public RectTransform collegePartnersListContent;
    [Header("College Partners Auto Scroll")]
    public ScrollRect collegePartnersScrollRect;

    public float autoScrollDelayForLandscapeAds = 3f;       // delay (seconds) before moving to next banner
    /// <summary>
    /// Multiplies Time.deltaTime to advance the lerp fraction from 0 to 1, so one slide takes about
    /// 1/speed seconds; the default of 5 gives roughly 0.2 seconds per step.
    /// </summary>
    public float scrollSpeedForLandscapeAds = 5f;   // higher = faster movement
    public float autoScrollDelayForCollegeTournament1 = 8f;       // delay (seconds) before moving to next banner
    /// <summary>
    /// Same meaning as the landscape speed: the default of 5 moves the strip one banner in about
    /// 0.2 seconds, after the 8 second pause above.
    /// </summary>
    public float scrollSpeedForCollegeTournament1 = 5f;
    public float autoScrollDelayForAds = 3f;
    public float scrollSpeedForAds = 100f;
    public float autoScrollDelayForCollegePartners = 3f;
    /// <summary>
    /// Distance in UI units the partner row moves left each second, applied per frame as speed
    /// times Time.deltaTime.
    /// </summary>
    public float scrollSpeedForCollegePartners = 100f;
    /// <summary>
    /// Position of the landscape strip, counted in banners. UpdateDots reads it to choose which dot
    /// is lit, and it can briefly equal the index of the trailing copy.
    /// </summary>
    private int currentBannerIndex = 0;
    private int currentAdsBannerIndex = 0;
    /// <summary>
    /// Filled by both InitializeLandscapeAdsBannerDots and InitializeBannerDots. Each one clears it
    /// first, so it holds the dots made by whichever ran last, and UpdateDots works on that set.
    /// </summary>
    private List<GameObject> dotList = new List<GameObject>();
    /// <summary>
    /// Set by AutoScrollLandscapeAdsBanner as soon as it starts and cleared in OnDisable.
    /// InitializeLandscapeAdsBannerDetail reads it to avoid a second start.
    /// </summary>
    private bool isAutoScrolling = false;
    /// <summary>
    /// One dot per premium banner, in the same order as premiumBannerGroups. It stays empty when
    /// there is only one banner.
    /// </summary>
    private List<GameObject> dotListForPremiumSeason = new List<GameObject>();
    /// <summary>
    /// Index into premiumBannerGroups of the banner that is fully visible and takes taps.
    /// </summary>
    private int currentBannerIndexForPremium = 0;
    private bool isAutoScrollingForPremium = false;
    /// <summary>
    /// Handles for the banner loops, kept so each Initialize method can stop the loop it started
    /// before it rebuilds the row.
    /// </summary>
    private Coroutine landscapeScrollCoroutine;
    private Coroutine premiumScrollCoroutine;
    private Coroutine adsScrollCoroutine;
    private Coroutine collegePartnersScrollCoroutine;

    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();

    [Header("New Tournament")]
    public GameObject newTournamentSectionRoot;
    public GameObject newTournamentListPrefab;
    public RectTransform newTournamentListContent;

    [Header("Upcoming Tournament")]
    public GameObject upcomingTourSectionRoot;
    public GameObject updateTournamentListPrefab;
    public GameObject upcomingTourLine;
    public RectTransform updateTournamentListContent;
    public GameObject viewALlBtnForUpcoming;
    public GameObject noDataForUpcoming;

    [Header("Recent Tournament Winners")]
    public GameObject recentTourWinnerSectionRoot;
    public GameObject recentTournamentWinnerListPrefab;
    public RectTransform recentTournamentWinnerListContent;

    public Sprite gold_BG;
    public Sprite silver_BG;
    public Sprite bronze_BG;
    public Sprite common_BG;
    public Sprite gold_Blur;
    public Sprite silver_Blur;
    public Sprite bronze_Blur;
    public Sprite gold_Circle;
    public Sprite silver_Circle;
    public Sprite bronze_Circle;
    public Sprite common_Circle;

    public Sprite goldLeafIcon;
    public Sprite silverLeafIcon;
    public Sprite bronzeLeafIcon;
    public Sprite trophyIcon;

    [Header("Top Player of the Month")]
    public Image topPlayerProfileIcon;
    public TextMeshProUGUI topPlayerName;
    public Image topPlayerCountryFlag;
    public TextMeshProUGUI topPlayerWon;
    public TextMeshProUGUI topPlayerWinRates;
    public TextMeshProUGUI topPlayerPoints;
    public GameObject topPlayerBtn;

    [Header("News & Updates")]
    public GameObject newsAndUpdateSectionRoot;
    public GameObject newsAndUpdateListPrefab;
    public RectTransform newsAndUpdateListContent;
    public Sprite reward_BG;
    public Sprite event_BG;
    public Sprite update_BG;

    /// <summary>
    /// After the tournament listing screen is pushed, this controller is told which tab to open.
    /// </summary>
    public TournamentListingController listingController;

    public GameObject loadingScreen;

    // restriction to register tournament if team is not created
    public GameObject teamRegisterRestrictPopup;

    //Register popup and check-in popup variables

    public List<GameData.DashboardUpcomingtournamentsListData> arrTournamentsForRegistration = new List<GameData.DashboardUpcomingtournamentsListData>();
    /// <summary>
    /// Rebuilt on each CheckForCheckInFlowSetup call and handed to the check-in popup. It keeps its
    /// contents afterwards so ReopenCheckInPopupIfEligible can show the same matches again.
    /// </summary>
    public List<GameData.DashboardLiveTournamentMatchData> arrLiveMatchToJoin = new List<GameData.DashboardLiveTournamentMatchData>();

    // Ensures each action popup (registration / check-in) is shown at most once per app launch, even if the user collapses and re-expands the
    // section or navigates away and back to Dashboard. Reset only when the app is closed (domain reload / restart).
    private static bool tournamentActionPopupShownThisLaunch = false;

    public TextMeshProUGUI tournamentName;
    /// <summary>
    /// Length in seconds of each premium cross-fade. Each cycle is a fixed 5 second wait followed
    /// by the fade, so with 3 a new banner settles about every 8 seconds.
    /// </summary>
    public float fadeDuration = 3f;

    // True while the user is dragging the premium banner strip.
    private bool isUserDraggingPremium = false;

    // List to store banner groups for fade transitions (one per banner)
    private List<CanvasGroup> premiumBannerGroups = new List<CanvasGroup>();

    [Header("Asset Download Popup")]
    [SerializeField] private GameObject assetDownloadPopup;
    [SerializeField] private TextMeshProUGUI assetDownloadPopupTitle;
    [SerializeField] private TextMeshProUGUI assetDownloadPopupMessage;
    [SerializeField] private Button assetDownloadPopupDownloadButton;
    [SerializeField] private TextMeshProUGUI assetDownloadPopupDownloadButtonText;
    [SerializeField] private Button assetDownloadPopupCancelButton;
    [Header("Registration Flow Popup")]
    [SerializeField] private GameObject dashboardTournamentRegistrationPopup;
    [Header("Check-In Flow Popup")]
    [SerializeField] private GameObject dashboardCheckInPopup;

    [Header("Premium Season Fade")]
    public CanvasGroup premiumSeasonCanvasGroup;

    public WebViewManager webViewManager;

    public TMP_FontAsset notoSansFont;


    /// <summary>
    /// Unity runs Awake before OnEnable on the same object, so Instance is already set when
    /// OnEnable starts the listing request.
    /// </summary>
    void Awake()
    {
        Instance = this;
    }

    /// <summary>
    /// Only clears Instance when it still refers to this component.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }

    /// <summary>
    /// Walks every Image under this object, inactive ones included, and collects the part of each
    /// sprite name before the first '|' (the whole name when there is none). The resulting set,
    /// named keep, goes to ImageDownloader.EvictUrls. For example, a sprite named "abc|1" adds
    /// "abc". Images with no sprite or an empty sprite name add nothing. The method does nothing
    /// when ImageDownloader has no instance.
    /// </summary>
    public void EvictDashboardOnlyImages()
    {
        if (ImageDownloader.Instance == null) return;
        HashSet<string> keep = new HashSet<string>();
        UnityEngine.UI.Image[] imgs = GetComponentsInChildren<UnityEngine.UI.Image>(true);
        for (int i = 0; i < imgs.Length; i++)
        {
            UnityEngine.UI.Image im = imgs[i];
            // The player and team icons are left out, so their sprite names never enter the keep
            // set.
            if (im == playerProfileIcon || im == teamIcon) continue;
            if (im.sprite == null) continue;
            string name = im.sprite.name;
            if (string.IsNullOrEmpty(name)) continue;
            // IndexOf returns -1 when the name has no '|', and in that case the whole name is used
            // as the key.
            int pipe = name.IndexOf('|');
            keep.Add(pipe >= 0 ? name.Substring(0, pipe) : name);
        }
        ImageDownloader.Instance.EvictUrls(keep);
    }

    /// <summary>
    /// SubsystemRegistration runs before the first scene loads on every launch and on every play
    /// session in the editor, even with domain reload turned off. That makes the once-per-launch
    /// popup rule start fresh each time.
    /// </summary>
    [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.SubsystemRegistration)]
    private static void ResetTournamentActionPopupLaunchState()
    {
        tournamentActionPopupShownThisLaunch = false;
    }

    public static void ResetShowOncePopupFlagsForNewSession()
    {
        // Reserved for callers that need explicit control - the show-once flag above already resets automatically
        // whenever the app is reloaded.
        tournamentActionPopupShownThisLaunch = false;
    }

    /// <summary>
    /// Only logs the device region taken from RegionInfo.CurrentRegion, which follows the current
    /// culture settings; nothing else reads these values here.
    /// </summary>
    void Start()
    {
        // CurrentRegion - actual region/locale of the user's device (e.g. India, United States)
        RegionInfo region = RegionInfo.CurrentRegion;
        Debug.Log("Country: " + region.EnglishName);
        Debug.Log("Code: " + region.TwoLetterISORegionName);
    }

    /// <summary>
    /// Every visit starts from a fixed state: the first landscape and premium banner, the scroll at
    /// the top and the Home tab. Then it asks for fresh dashboard data; the sections are filled
    /// later, when DashboardAPICallBackSuccess is called.
    /// </summary>
    private void OnEnable()
    {
        // Clears the default-asset flag on DefaultAssetManager each time the dashboard opens; the
        // flag is not read in this class.
        DefaultAssetManager.Instance.LoadDefalutAsset = false;

        if (GameSessionManager.Instance != null)
            GameSessionManager.Instance.isAppStartupSequenceRunning = false;

        // Resetting the index here keeps the first dot lit until the banners are rebuilt.
        currentBannerIndex = 0;
        currentBannerIndexForPremium = 0; //reset to first premium banner

        //Reset dashboard main scroll to top so the header + premium banner are visible
        //from the first frame when returning to the dashboard.
        if (mainContentScrollRect != null)
            mainContentScrollRect.verticalNormalizedPosition = 1f;

        // Dashboard is the HOME landing - reset the bottom nav to HOME.
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Home;

        // When the API component is missing, no request is sent and the sections keep whatever
        // they showed last.
        if (GetDashboardListingAPI.Instance != null)
        {
            GetDashboardListingAPI.Instance.APIforGetDashboardListing();
        }
        Debug.Log("🔥 Dashboard Opened -> Bottom Tab Reset To HOME");
    }

    /// <summary>
    /// Stops the premium and college loops by handle and nulls those handles, then
    /// StopAllCoroutines ends the rest, including the ads, partners and landscape loops and
    /// PostChurnUnload. The flags are reset so the landscape loop can start again on the next
    /// rebuild.
    /// </summary>
    private void OnDisable()
    {
        // Stop premium fade coroutine
        if (premiumScrollCoroutine != null)
        {
            StopCoroutine(premiumScrollCoroutine);
            premiumScrollCoroutine = null;
        }

        // Stop college tournament 1 auto-scroll coroutine
        if (collegeTournament1ScrollCoroutine != null)
        {
            StopCoroutine(collegeTournament1ScrollCoroutine);
            collegeTournament1ScrollCoroutine = null;
        }

        // Stops every coroutine on this component, not only the two stopped above.
        StopAllCoroutines();

        // Reset scroll flags
        isAutoScrolling = false;
        isAutoScrollingForPremium = false;
    }

    /// <summary>
    /// Called when the dashboard listing arrives. It fills the stat texts, rebuilds every section
    /// in a fixed order, offers at most one popup, then frees cached images and unused assets.
    /// </summary>
    public void DashboardAPICallBackSuccess()
    {
        // StartCoroutine cannot run on an inactive object, and several initializers below start
        // one, so a result that arrives after the screen was hidden is ignored.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        loadingScreen.SetActive(false);
        // 1. Access the parsed data model
        GameData.DashboardDataList dashboardDetails = GameData.Instance.getDashboardListingDetails.data;
        // Each stat is nullable and shows "-" when missing. For example, a win_rate of 42 shows
        // "42%", and a missing one shows "-".
        driverLevel.text = dashboardDetails.tournament_register_count.HasValue ? dashboardDetails.tournament_register_count.ToString() : "-";
        garageValue.text = dashboardDetails.match_count.HasValue ? dashboardDetails.match_count.ToString() : "-";
        raceWon.text = dashboardDetails.races_won_count.HasValue ? dashboardDetails.races_won_count.ToString() : "-";
        winRate.text = dashboardDetails.win_rate.HasValue ? dashboardDetails.win_rate.ToString() + "%" : "-";

        // InitializePlayerDetail runs first, so the GameSessionManager menu fields are filled
        // before the other sections and popups run.
        InitializePlayerDetail();
        InitializeLandscapeAdsBannerDetail();
        InitializePremiumSeasonListDetail();
        InitializeCollegeTournament1Detail();
        InitializeAdsBannerDetail();
        InitializeCollegePartnersDetail();
        InitializeUpcomingTournamentDetail();
        InitializeNewTournamentDatalist();
        InitializeNewsAndUpdateDetail();
        InitializeRecentTournamentWinnerList();
        InitializeTopPlayerofTheMonthDetail();

        // The check is skipped while the register popup is already open. Otherwise the check-in
        // popup is tried first; the registration popup is tried only if check-in showed nothing;
        // and the asset download popup only if neither showed. Because of the short-circuit, at
        // most one of the three opens per call.
        bool isRegisterPopupActive = NavigationDirector.Instance != null && NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.tournamentRegisterPopup);
        if (!isRegisterPopupActive && !ShowCheckInFlowPopupOncePerLaunch() && !ShowRegistrationFlowPopupOncePerLaunch())
        {
            ShowAssetDownloadPopupIfNeeded();
        }

        // Release image cache entries whose UI images were destroyed.
        if (ImageDownloader.Instance != null)
            ImageDownloader.Instance.SweepDestroyedImageReferences();

        // Free assets no longer referenced by earlier screens.
        StartCoroutine(PostChurnUnload());
    }

    /// <summary>
    /// Waits for the asynchronous UnloadUnusedAssets to finish before forcing a garbage collection,
    /// so memory freed by the unload can be collected in the same pass.
    /// </summary>
    private IEnumerator PostChurnUnload()
    {
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();
    }

    /// <summary>
    /// Collects upcoming tournaments that the player can register for now. Entries with any
    /// player_register_status are skipped. Each remaining one is evaluated from its registration
    /// and tournament times against the current UTC time, with no live match, and kept when
    /// TournamentFeatureLogic.Evaluate returns Register as the primary action. Returns false when
    /// there is no data or nothing qualifies.
    /// </summary>
    public bool CheckForRegistrationFlowSetup()
    {
        arrTournamentsForRegistration.Clear();

        GameData.DashboardDataList dashData = GameData.Instance.getDashboardListingDetails.data;
        if (dashData == null || dashData.upcoming_tournaments == null)
        {
            return false;
        }

        foreach (GameData.DashboardUpcomingtournamentsListData details in dashData.upcoming_tournaments)
        {
            if (details == null)
                continue;

            // A non-empty player_register_status is taken as an existing registration, so only
            // tournaments with an empty status go on to the time check.
            if (!string.IsNullOrEmpty(details.player_register_status))
                continue;

            TournamentFeatureContext ctx = new TournamentFeatureContext
            {
                TournamentId = details.id,
                RegistrationStatus = TournamentStatusParser.ParseRegistrationStatus(details.player_register_status),
                RegistrationStartUtc = TournamentTimeFormatter.ParseIsoToUtc(details.registration_start_date),
                RegistrationEndUtc = TournamentTimeFormatter.ParseIsoToUtc(details.registration_end_date),
                TournamentStartUtc = TournamentTimeFormatter.ParseIsoToUtc(details.start_datetime),
                TournamentEndUtc = TournamentTimeFormatter.ParseIsoToUtc(details.end_datetime),
                NowUtc = System.DateTime.UtcNow,
                HasLiveMatch = false
            };

            // The context is passed with in, so Evaluate reads it without copying it.
            TournamentUIState view = TournamentFeatureLogic.Evaluate(in ctx);
            if (view.PrimaryAction == TournamentPrimaryAction.Register)
            {
                arrTournamentsForRegistration.Add(details);
            }
        }
        // The list is cleared at the top of the method, so a false result always leaves it empty.
        return arrTournamentsForRegistration.Count > 0;
    }

    // Returns true if the popup was shown. The show-once rule spans the whole app launch, not the current Dashboard visit,
    // and is skipped while a cold-start notification deep link is pending.
    private bool ShowRegistrationFlowPopupOncePerLaunch()
    {
        if (tournamentActionPopupShownThisLaunch)
        {
            return false;
        }

        if (FirebaseNotificationManager.IsColdStartDeepLinkPending)
        {
            return false;
        }

        if (dashboardTournamentRegistrationPopup == null)
        {
            Debug.LogWarning("[DashBoardUIScript] dashboardTournamentRegistrationPopup is not assigned in the Inspector - registration flow popup will not show. Wire it to the DashboardTournamentRegistrationPopup instance in MainMenuScene.unity.");
            return false;
        }

        if (!CheckForRegistrationFlowSetup())
        {
            return false;
        }

        // Both action popups share this flag, so once the registration popup is shown the check-in
        // popup is also blocked for the rest of the launch, and the same holds the other way
        // round. It is set before the popup opens, so the SetActive fallback below counts too.
        tournamentActionPopupShownThisLaunch = true;
        DashboardTournamentRegistrationPopupUIScript popupUI = dashboardTournamentRegistrationPopup.GetComponent<DashboardTournamentRegistrationPopupUIScript>();
        if (popupUI != null)
        {
            popupUI.ShowPopup(arrTournamentsForRegistration, this);
        }
        else
        {
            Debug.LogWarning("[DashBoardUIScript] dashboardTournamentRegistrationPopup has no DashboardTournamentRegistrationPopupUIScript component - falling back to a plain SetActive(true).");
            dashboardTournamentRegistrationPopup.SetActive(true);
        }
        return true;
    }

    /// <summary>
    /// Collects live matches that should prompt a check-in right now. Matches that are null, have
    /// an unparseable start time, or are cancelled or completed are skipped. Window and time-trial
    /// stages qualify once the countdown threshold has passed and the user is neither CheckedIn nor
    /// Late. Knockout and group stages qualify while check-in is eligible or just expired but not
    /// locked, and only when the user's game status is Pending. Each decision is logged.
    /// </summary>
    public bool CheckForCheckInFlowSetup()
    {
        arrLiveMatchToJoin.Clear();

        GameData.DashboardDataList dashData = GameData.Instance.getDashboardListingDetails.data;
        if (dashData == null || dashData.live_tournament_matches == null)
        {
            return false;
        }

        foreach (GameData.DashboardLiveTournamentMatchData details in dashData.live_tournament_matches)
        {
            if (details == null)
                continue;

            // A start time that cannot be parsed comes back as DateTime.MinValue and the match is
            // skipped.
            System.DateTime matchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(details.start_at);
            if (matchStartUtc == System.DateTime.MinValue)
                continue;

            StageType stageType = TournamentStatusParser.ParseStageType(details.stage_type);
            bool isWindow = stageType == StageType.Window;
            MatchStatus matchStatus = TournamentStatusParser.ParseMatchStatus(details.match_status);

            // Cancelled and Completed matches never prompt, whatever their timers say.
            if (matchStatus == MatchStatus.Cancelled || matchStatus == MatchStatus.Completed)
                continue;

            System.DateTime nowUtc = System.DateTime.UtcNow;
            bool isUserGameStatusPending = TournamentStatusParser.ParseGamePlayStatus(details.user_game_playing_status) == GamePlayStatus.Pending;
            ReadyStatus readyStatus = TournamentStatusParser.ParseReadyStatus(details.user_ready_status);

            bool shouldShowCheckInPopup;
            // For these stages the countdown begins countdown_start_at seconds before the start,
            // or 5 seconds when the server sends 0. For example, a start at 12:00:00 with 0 gives
            // a countdown start of 11:59:55. The game-status check is not applied on this path.
            if (isWindow || stageType == StageType.TimeTrial)
            {
                int countdownStartAt = details.countdown_start_at > 0 ? details.countdown_start_at : 5;
                System.DateTime countdownStartUtc = matchStartUtc.AddSeconds(-countdownStartAt);
                bool isCountdownActive = TournamentFeatureLogic.EvaluateThresholdTimer(nowUtc, countdownStartUtc).Item1;
                bool isCheckedIn = readyStatus == ReadyStatus.CheckedIn || readyStatus == ReadyStatus.Late;
                shouldShowCheckInPopup = isCountdownActive && !isCheckedIn;
            }
            else
            {
                // knockout/group stage - countdown and check-in buffer fall back to 5s/2s when the server sends 0/missing.
                int countdownStartAt = details.countdown_start_at > 0 ? details.countdown_start_at : 5;
                // A value of 0 or less falls back to 2 seconds for the check-in buffer, just as
                // the countdown falls back to 5.
                int checkInBuffer = details.check_in_buffer > 0 ? details.check_in_buffer : 2;
                var (isEligibleToCheckIn, isCheckInPeriodExpired, isCheckInLocked, _) = TournamentFeatureLogic.EvaluateKnockoutGroupTimer(nowUtc, matchStartUtc, countdownStartAt, checkInBuffer);

                // An expired period still qualifies unless the check-in is locked, so late users
                // are prompted until the lock point.
                shouldShowCheckInPopup = ((isEligibleToCheckIn || isCheckInPeriodExpired) && !isCheckInLocked) && isUserGameStatusPending;
            }

            Debug.Log($"[DashBoardUIScript] CheckIn eval match={details.match_id} tournament={details.tournament_name} " +
                $"stageType={stageType} matchStatus={matchStatus} " +
                $"nowUtc={nowUtc:O} matchStartUtc={matchStartUtc:O} " +
                $"userGamePlayingStatus={details.user_game_playing_status} isPending={isUserGameStatusPending} " +
                $"userReadyStatus={details.user_ready_status} readyStatus={readyStatus} " +
                $"qualifies={shouldShowCheckInPopup}");

            if (shouldShowCheckInPopup)
            {
                arrLiveMatchToJoin.Add(details);
            }
        }

        return arrLiveMatchToJoin.Count > 0;
    }

    // Returns true if the popup was shown. The show-once rule spans the whole app launch, not the current Dashboard visit,
    // and is skipped while a cold-start notification deep link is pending.
    private bool ShowCheckInFlowPopupOncePerLaunch()
    {
        if (tournamentActionPopupShownThisLaunch)
        {
            return false;
        }

        if (FirebaseNotificationManager.IsColdStartDeepLinkPending)
        {
            Debug.Log("[DashBoardUIScript] Check-in flow popup skipped: FirebaseNotificationManager.IsColdStartDeepLinkPending is true.");
            return false;
        }

        if (dashboardCheckInPopup == null)
        {
            Debug.LogWarning("[DashBoardUIScript] dashboardCheckInPopup is not assigned in the Inspector - check-in flow popup will not show. Wire it to the DashboardCheckInPopup instance in MainMenuScene.unity.");
            return false;
        }

        if (!CheckForCheckInFlowSetup())
        {
            return false;
        }

        // Set before the popup opens, on the same shared flag the registration popup uses, so
        // whichever popup is shown first blocks the other.
        tournamentActionPopupShownThisLaunch = true;
        DashboardCheckInPopupUIScript popupUI = dashboardCheckInPopup.GetComponent<DashboardCheckInPopupUIScript>();
        if (popupUI != null)
        {
            popupUI.ShowPopup(arrLiveMatchToJoin, this);
        }
        else
        {
            Debug.LogWarning("[DashBoardUIScript] dashboardCheckInPopup has no DashboardCheckInPopupUIScript component - falling back to a plain SetActive(true).");
            dashboardCheckInPopup.SetActive(true);
        }
        return true;
    }

    // Re-opens the multi-match check-in popup when more than one match is waiting. Returns true only if the popup is actually showing.
    public bool ReopenCheckInPopupIfEligible()
    {
        // Needs at least two waiting matches. With one match the list is unchanged but false is
        // returned. The list comes from the last CheckForCheckInFlowSetup call and is not
        // evaluated again here.
        if (dashboardCheckInPopup == null || arrLiveMatchToJoin == null || arrLiveMatchToJoin.Count <= 1)
        {
            return false;
        }

        DashboardCheckInPopupUIScript popupUI = dashboardCheckInPopup.GetComponent<DashboardCheckInPopupUIScript>();
        if (popupUI == null)
        {
            return false;
        }

        popupUI.ShowPopup(arrLiveMatchToJoin, this);
        return true;
    }

    // Stores the ids of this specific match in the session and opens the check-in flow matching its stage type.
    public void CheckInButtonClicked(GameData.DashboardLiveTournamentMatchData match)
    {
        if (match == null || GameSessionManager.Instance == null)
            return;

        GameSessionManager.Instance.gameSourceScreen = "Dashboard";
        GameSessionManager.Instance.tournamentID = match.tournament_id;
        GameSessionManager.Instance.matchID = match.match_id;
        GameSessionManager.Instance.stageID = match.stage_id;
        GameSessionManager.Instance.tournamentName = match.tournament_name;
        GameSessionManager.Instance.bannerImage = match.tournament_logo;

        // stage_type is compared as a raw string here. Any other value, null included, falls
        // through to the check-in screen in Compete mode.
        if (match.stage_type == "window")
        {
            GameSessionManager.Instance.windowPopupOpenedFromDashboardCheckIn = true;
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.windowModePopup);
        }
        else if (match.stage_type == "time_trial")
        {
            MainUtility_Script.Instance.QuickPlayTimeTrialButtonClicked();
        }
        else
        {
            // Knockout and group matches go through the check-in screen with the game mode set to
            // Compete first.
            GameSessionManager.Instance.currentGameMode = GameMode.Compete;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
        }
    }

    // Looks the match's tournament up in the latest and upcoming dashboard sections; empty if not found.
    public string ResolveTrackNameForLiveMatch(GameData.DashboardLiveTournamentMatchData match)
    {
        GameData.DashboardDataList dashboardData = GameData.Instance.getDashboardListingDetails?.data;
        if (dashboardData == null || match == null)
            return "";

        var recent = dashboardData.latest_tournaments?.Find(t => t != null && t.id == match.tournament_id);
        // A latest tournament with an empty or missing track name falls through to the upcoming
        // list, and an empty string comes back when neither list has a name.
        if (!string.IsNullOrEmpty(recent?.track?.name))
            return recent.track.name;

        var upcoming = dashboardData.upcoming_tournaments?.Find(t => t != null && t.id == match.tournament_id);
        return upcoming?.track?.name ?? "";
    }

    public string ResolveTournamentVersionForLiveMatch(GameData.DashboardLiveTournamentMatchData match)
    {
        GameData.DashboardDataList dashboardData = GameData.Instance.getDashboardListingDetails?.data;
        if (dashboardData == null || match == null)
            return "";

        var recent = dashboardData.latest_tournaments?.Find(t => t != null && t.id == match.tournament_id);
        // Same lookup order as the track name: the version from the latest tournaments wins, then
        // the upcoming one, otherwise an empty string.
        if (!string.IsNullOrEmpty(recent?.tournament_version))
            return recent.tournament_version;

        var upcoming = dashboardData.upcoming_tournaments?.Find(t => t != null && t.id == match.tournament_id);
        return upcoming?.tournament_version ?? "";
    }

    // Sets up GameSessionManager download-asset fields for the given match, then opens downloadAssetsScreen.
    public void DownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        GameSessionManager.Instance.downloadAssetNavigationSource = "CheckIn";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        // The free-play ids are blanked so that only the tournament ids set here are filled for
        // this download.
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;
        GameSessionManager.Instance.tournamentID = tournamentID;

        PopulateTournamentDetailsFieldsForCheckIn(tournamentID);

        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
    }

    // Fills the session's tournament detail fields from the latest (or else upcoming) dashboard section.
    // Each field is only written when the resolved source has a value, so already-set values are kept.
    private void PopulateTournamentDetailsFieldsForCheckIn(string tournamentID)
    {
        GameData.DashboardDataList dashboardData = GameData.Instance.getDashboardListingDetails?.data;
        if (dashboardData == null)
            return;

        var recent = dashboardData.latest_tournaments?.Find(t => t != null && t.id == tournamentID);
        // The upcoming list is searched only when the latest list has no match. The ?? fallbacks
        // therefore only take upcoming values when no latest entry exists; a null field on a found
        // latest entry stays null, and the session field keeps its earlier value.
        var upcoming = recent == null
            ? dashboardData.upcoming_tournaments?.Find(t => t != null && t.id == tournamentID)
            : null;

        string name = recent?.name ?? upcoming?.name;
        string banner = recent?.banner_image ?? upcoming?.banner_image;
        string format = recent?.format_type ?? upcoming?.format_type;
        string registrationStart = recent?.registration_start_date ?? upcoming?.registration_start_date;
        string registrationEnd = recent?.registration_end_date ?? upcoming?.registration_end_date;

        if (!string.IsNullOrEmpty(name))
            GameSessionManager.Instance.tournamentName = name;
        if (!string.IsNullOrEmpty(banner))
            GameSessionManager.Instance.bannerImage = banner;
        if (!string.IsNullOrEmpty(format))
            GameSessionManager.Instance.formatType = format;
        if (!string.IsNullOrEmpty(registrationStart))
            GameSessionManager.Instance.tournamentStartDate = registrationStart;
        if (!string.IsNullOrEmpty(registrationEnd))
            GameSessionManager.Instance.tournamentEndDate = registrationEnd;
    }

    /// <summary>
    /// Shows the asset download popup only when it is assigned, no cold-start deep link is pending,
    /// the delete-account alert is not open, and the car or driver flag says an update is needed.
    /// When both are needed the title names car assets.
    /// </summary>
    void ShowAssetDownloadPopupIfNeeded()
    {
        if (assetDownloadPopup == null)
        {
            return;
        }

        if (FirebaseNotificationManager.IsColdStartDeepLinkPending)
        {
            return;
        }

        if (NavigationDirector.Instance != null && NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.deleteAccountAlertPopup))
        {
            return;
        }

        // The two checks only read GameSessionManager flags and are both false when there is no
        // session manager.
        bool isCarAssetMissing = IsCarAssetMissing();
        bool isDriverAssetMissing = IsDriverAssetMissing();
        if (!isCarAssetMissing && !isDriverAssetMissing)
        {
            return;
        }

        int isPopupShown = PlayerPrefs.GetInt("DownloadAssetPopup", 0);

        if (assetDownloadPopupTitle != null)
        {
            assetDownloadPopupTitle.text = isCarAssetMissing ? "Download Car Assets" : "Download Driver Assets";
        }

        if (assetDownloadPopupMessage != null)
        {
            assetDownloadPopupMessage.text = "Required assets are missing. Download them now?";
        }

        if (assetDownloadPopupDownloadButton != null)
        {
            // Removing the listeners first keeps one handler per button, even though the popup is
            // set up again after every dashboard refresh.
            assetDownloadPopupDownloadButton.onClick.RemoveAllListeners();
            assetDownloadPopupDownloadButton.onClick.AddListener(OnAssetDownloadPopupDownloadClicked);
        }

        if (assetDownloadPopupCancelButton != null)
        {
            assetDownloadPopupCancelButton.onClick.RemoveAllListeners();
            assetDownloadPopupCancelButton.onClick.AddListener(CloseAssetDownloadPopup);
        }

        if (assetDownloadPopupDownloadButtonText != null)
        {
            assetDownloadPopupDownloadButtonText.text = "Download";
        }

        assetDownloadPopup.SetActive(true);
    }

    /// <summary>
    /// Hides the popup and records the dashboard and Home tab as where to return. Then it opens the
    /// car download screen if car assets are missing, otherwise the driver screen. On that screen
    /// the back button is shown and the skip button hidden. If neither flag is set any more, only
    /// the popup closes.
    /// </summary>
    public void OnAssetDownloadPopupDownloadClicked()
    {
        if (assetDownloadPopup != null)
        {
            assetDownloadPopup.SetActive(false);
        }

        if (NavigationDirector.Instance == null || GameSessionManager.Instance == null)
        {
            return;
        }

        GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.dashBoardScreen;
        GameSessionManager.Instance.previousTab = BottomNavigationController.NavigationTab.Home;

        // FindObjectsInactive.Include lets this find the downloading screen's script even while
        // that screen is hidden.
        CarDriverDownloadingUIScript carDriverScript = FindAnyObjectByType<CarDriverDownloadingUIScript>(FindObjectsInactive.Include);

        // Car is checked first, so when both are missing only the car screen is opened from this
        // click.
        if (IsCarAssetMissing())
        {
            GameSessionManager.Instance.toCarOrDriverGarage = "DASHBOARDPOPUPCAR";
            if (carDriverScript != null)
            {
                if (carDriverScript.backButtonForCarDownloadScreen_1 != null)
                    carDriverScript.backButtonForCarDownloadScreen_1.SetActive(true);

                if (carDriverScript.skipNowButtonforCarDownloadScreen_1 != null)
                    carDriverScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);
            }
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
        }
        else if (IsDriverAssetMissing())
        {
            GameSessionManager.Instance.toCarOrDriverGarage = "DASHBOARDPOPUPDRIVER";
            if (carDriverScript != null)
            {
                if (carDriverScript.backButtonForDriverDownloadScreen_1 != null)
                    carDriverScript.backButtonForDriverDownloadScreen_1.SetActive(true);

                if (carDriverScript.skipNowButtonforDriverDownloadScreen_1 != null)
                    carDriverScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
            }
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }

    }

    public void CloseAssetDownloadPopup()
    {
        if (assetDownloadPopup != null)
        {
            assetDownloadPopup.SetActive(false);
        }
    }

    /// <summary>
    /// False when there is no GameSessionManager, so a missing session manager never triggers the
    /// popup.
    /// </summary>
    private bool IsCarAssetMissing()
    {
        return GameSessionManager.Instance != null && GameSessionManager.Instance.isCarUpdateNeeded;
    }

    private bool IsDriverAssetMissing()
    {
        return GameSessionManager.Instance != null && GameSessionManager.Instance.isDriverUpdateNeeded;
    }


    //Setup Player Profile and Name with Dashboard response API.
    public void InitializePlayerDetail()
    {
        // Copies player, team, notification and country data into GameSessionManager's menu fields
        // for other screens, then fills the header texts and icons. A missing player or team gives
        // empty strings, and a missing notification count gives 0.
        GameData.DashboardDataList dashboardDetails = GameData.Instance.getDashboardListingDetails.data;

        GameSessionManager.Instance.menuPlayerName =
            dashboardDetails.player != null
            ? dashboardDetails.player.player_name
            : "";

        GameSessionManager.Instance.menuPlayerDisplayID =
            dashboardDetails.player != null
            ? dashboardDetails.player.player_display_id
            : "";

        GameSessionManager.Instance.menuAvatarURL =
            dashboardDetails.player != null
            ? dashboardDetails.player.avatar_url
            : "";

        GameSessionManager.Instance.menuTeamName =
            dashboardDetails.team != null
            ? dashboardDetails.team.name
            : "";

        GameSessionManager.Instance.menuUnreadNotificationCount =
            dashboardDetails.notification_count.HasValue
            ? dashboardDetails.notification_count.Value
            : 0;

        GameSessionManager.Instance.menuCountry = dashboardDetails.player?.country;
        GameSessionManager.Instance.menuCountryCode = dashboardDetails.player?.country_code;

        // The flag sprite is only replaced when GetCountryFlag finds a match; otherwise the
        // previous sprite stays and is also what gets stored in menuCountryImage.
        Image countryImageView = countryImage;
        Sprite flag = GetCountryFlag(dashboardDetails.player?.country);
        if (flag != null)
        {
            countryImageView.sprite = flag;
        }
        GameSessionManager.Instance.menuCountryImage = countryImageView.sprite;


        Debug.Log("MENU PLAYER NAME => " + GameSessionManager.Instance.menuPlayerName);
        Debug.Log("MENU TEAM NAME => " + GameSessionManager.Instance.menuTeamName);
        Debug.Log("MENU DISPLAY ID => " + GameSessionManager.Instance.menuPlayerDisplayID);
        Debug.Log("MENU DISPLAY ID 1 => " + GameSessionManager.Instance.menuAvatarURL);
        Debug.Log("MENU COUNTRY => " + GameSessionManager.Instance.menuCountry);


        Debug.Log("MENU PLAYER NAME => " + dashboardDetails.player?.player_name);
        Debug.Log("MENU TEAM NAME => " + dashboardDetails.player?.nick_name);
        Debug.Log("MENU DISPLAY ID => " + dashboardDetails.player?.avatar_url);
        Debug.Log("MENU COUNTRY => " + GameSessionManager.Instance.menuCountry);

        // Set Team ID in Game Data for quick match later
        if (dashboardDetails.team != null)
        {
            GameSessionManager.Instance.teamID = dashboardDetails.team.id;
            Debug.Log("TEAM ID SAVED => " + GameSessionManager.Instance.teamID);
        }

        playerName.text = CapitalizeFirstLetter(dashboardDetails.player?.player_name);
        // With no player, the ?. chain yields null and the text becomes "LEVEL ".
        playerCount.text = "LEVEL " + dashboardDetails.player?.player_level.ToString();

        Debug.Log("SET TEXT => " + playerName.text);

        teamName.text = dashboardDetails.player?.nick_name;


        Image playerIconView = playerProfileIcon;

        playerIconView.enabled = true;

        // Without an avatar URL the default sprite is used. With a URL but no ImageDownloader, the
        // icon keeps its earlier sprite.
        if (!string.IsNullOrEmpty(dashboardDetails.player?.avatar_url))
        {
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(dashboardDetails.player.avatar_url, playerIconView, null);
            }
        }
        else
        {
            playerProfileIcon.sprite = defaultPlayerImage;
        }

        if (dashboardDetails.team != null)
        {
            teamName.text = dashboardDetails.team.name;

            Image teamIconView = teamIcon;

            teamIconView.enabled = true;
            // Child 0 of the team icon is hidden whenever a team is present, whether or not a logo
            // is downloaded.
            teamIconView.transform.GetChild(0).gameObject.SetActive(false);

            if (!string.IsNullOrEmpty(dashboardDetails.team.logo_image))
            {
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(dashboardDetails.team.logo_image, teamIconView, null);
                }
            }
            else
            {
                teamIconView.enabled = false;
                teamIconView.transform.GetChild(0).gameObject.SetActive(false);
            }
        }
        else
        {
            teamIcon.enabled = false;
            teamIcon.transform.GetChild(0).gameObject.SetActive(false);
            teamName.text = "";
        }
    }

    /// <summary>
    /// Puts the header and stats back to a blank state: empty texts, the default avatar, the team
    /// icon hidden and "-" for every stat. Each reference is checked before use, so this runs even
    /// when some fields are unassigned.
    /// </summary>
    public void ClearPlayerDetailDisplay()
    {
        // Reset player text
        if (playerName != null)
        {
            playerName.text = "";
        }

        if (playerCount != null)
        {
            playerCount.text = "";
        }

        if (teamName != null)
        {
            teamName.text = "";
        }

        // Reset player icon
        if (playerProfileIcon != null)
        {
            playerProfileIcon.sprite = defaultPlayerImage;
        }

        // Reset team icon
        if (teamIcon != null)
        {
            teamIcon.enabled = false;
            teamIcon.transform.GetChild(0).gameObject.SetActive(false);
        }

        // Reset stats dashboard
        if (driverLevel != null)
        {
            driverLevel.text = "-";
        }

        if (garageValue != null)
        {
            garageValue.text = "-";
        }

        if (raceWon != null)
        {
            raceWon.text = "-";
        }

        if (winRate != null)
        {
            winRate.text = "-";
        }
    }

    public void InitializePremiumSeasonListDetail()
    {
        // Clear existing banners before creating new ones
        foreach (Transform child in premiumSeasonListContent)
        {
            Destroy(child.gameObject);
        }

        // Destroy only takes effect at the end of the frame, so the old banners still exist here.
        // Clearing the group list keeps its indexes matched to the banners created below.
        premiumBannerGroups.Clear();
        currentBannerIndexForPremium = 0;

        // Safe null checks
        var dashboardData = GameData.Instance.getDashboardListingDetails.data;
        if (dashboardData == null ||
            dashboardData.premium_tournaments == null ||
            dashboardData.premium_tournaments.Count == 0)
        {
            return;
        }

        for (int i = 0; i < dashboardData.premium_tournaments.Count; i++)
        {
            var detail = dashboardData.premium_tournaments[i];
            // CreateSeasonListBanner adds exactly one CanvasGroup per call, so
            // premiumBannerGroups[i] is the group of this banner.
            GameObject banner = CreateSeasonListBanner(detail);

            // Banner group was already added inside CreateSeasonListBanner
            // Set initial alpha (first = 1, others = 0)
            if (i == 0)
            {
                // All banners are stacked over the same area, so only the first is visible and
                // takes raycasts. The hidden ones must not block raycasts, or taps would land on
                // an invisible banner.
                premiumBannerGroups[i].alpha = 1f;
                banner.transform.localScale = Vector3.one;
                premiumBannerGroups[i].interactable = true;
                premiumBannerGroups[i].blocksRaycasts = true; // 👈 CRITICAL
            }
            else
            {
                premiumBannerGroups[i].alpha = 0f;
                banner.transform.localScale = Vector3.one;
                premiumBannerGroups[i].interactable = false;
                premiumBannerGroups[i].blocksRaycasts = false; // 👈 CRITICAL
            }
        }

        InitializeSeasonListDots();

        // Start fade coroutine
        if (premiumScrollCoroutine != null)
        {
            StopCoroutine(premiumScrollCoroutine);
            premiumScrollCoroutine = null;
        }
        // Any running fade loop is stopped before a new one starts, so only one loop advances the
        // index. An empty list returns before reaching here; the old loop then finds at most one
        // group and does nothing.
        premiumScrollCoroutine = StartCoroutine(FadePremiumSeasonList());
    }

    /// <summary>
    /// Creates one premium banner under the content, stretches it over the whole area, registers
    /// its CanvasGroup for fading and starts the banner image download. Tapping it opens the
    /// tournament detail with that tournament's id, banner and format.
    /// </summary>
    private GameObject CreateSeasonListBanner(GameData.PremiumTournamentsListData premiumTournamentListDetail)
    {
        GameObject instance = Instantiate(premiumSeasonListPrefab, premiumSeasonListContent);

        Button button = instance.GetComponent<Button>();
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            ViewTournamentDetail(premiumTournamentListDetail.id, premiumTournamentListDetail.banner_image, premiumTournamentListDetail.format_type);
        });

        // Stretch the banner over the whole content area
        RectTransform instanceRect = instance.GetComponent<RectTransform>();
        // Zero anchors and offsets stretch the banner to the parent's full rect, which stacks
        // every premium banner on the same spot for the cross-fade.
        instanceRect.anchorMin = Vector2.zero;
        instanceRect.anchorMax = Vector2.one;
        instanceRect.offsetMin = Vector2.zero;
        instanceRect.offsetMax = Vector2.zero;

        // CanvasGroup used by the fade transition
        CanvasGroup canvasGroup = instance.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = instance.AddComponent<CanvasGroup>();
        }

        // The fade loop and InitializePremiumSeasonListDetail index this list by banner order, so
        // it must grow in step with the instantiated banners.
        premiumBannerGroups.Add(canvasGroup);

        // Image Logic
        Image bannerImageView = instance.transform.GetChild(0).GetChild(0).GetComponent<Image>();
        if (!string.IsNullOrEmpty(premiumTournamentListDetail.banner_image))
        {
            ImageDownloader.Instance.DownloadImage(premiumTournamentListDetail.banner_image, bannerImageView, null);
        }

        return instance;
    }

    /// <summary>
    /// Loops forever: waits a fixed 5 seconds, then cross-fades from the current banner to the next
    /// over fadeDuration, finishes with exact end values, moves input over to the new banner and
    /// advances the index and dots. With zero or one banner it only keeps waiting.
    /// </summary>
    private IEnumerator FadePremiumSeasonList()
    {
        while (true)
        {
            // The wait is fixed at 5 seconds and is separate from fadeDuration.
            yield return new WaitForSeconds(5f);

            if (premiumBannerGroups.Count > 1)
            {
                int currentIndex = currentBannerIndexForPremium;
                // The index wraps round. For example, with 3 banners, index 2 moves to 0.
                int next = (currentIndex + 1) % premiumBannerGroups.Count;

                CanvasGroup currentGroup = premiumBannerGroups[currentIndex];
                CanvasGroup nextGroup = premiumBannerGroups[next];

                // Next banner ko wapas active karein taake visible ho sake
                nextGroup.gameObject.SetActive(true);
                nextGroup.alpha = 0f;
                currentGroup.transform.localScale = Vector3.one;
                // The incoming banner starts slightly enlarged at 1.08 and settles to 1 while the
                // outgoing one shrinks from 1 to 0.95.
                nextGroup.transform.localScale = Vector3.one * 1.08f;

                float elapsed = 0f;
                // Cache the configurable fade duration
                float duration = fadeDuration;

                // If fadeDuration is 0 or less the loop does not run, and the values below snap
                // straight to the end state.
                while (elapsed < duration)
                {
                    elapsed += Time.deltaTime;
                    float t = Mathf.Clamp01(elapsed / duration);
                    // Smoothstep easing for a seamless cross-fade
                    t = t * t * (3f - 2f * t);

                    // With smoothstep easing, a linear fraction of 0.25 becomes 0.15625 and 0.5
                    // stays 0.5, so the fade starts and ends slowly.
                    currentGroup.alpha = 1f - t;
                    nextGroup.alpha = t;
                    currentGroup.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one * 0.95f, t);
                    nextGroup.transform.localScale = Vector3.Lerp(Vector3.one * 1.08f, Vector3.one, t);
                    yield return null;
                }

                currentGroup.alpha = 0f;
                nextGroup.alpha = 1f;
                currentGroup.transform.localScale = Vector3.one;
                nextGroup.transform.localScale = Vector3.one;

                currentGroup.interactable = false;
                currentGroup.blocksRaycasts = false;
                nextGroup.interactable = true;
                nextGroup.blocksRaycasts = true;

                // The index and dots only advance after the fade ends, so the lit dot changes once
                // the new banner is fully shown.
                currentBannerIndexForPremium = next;
                UpdateDotsForPremiumSeasonList();
            }
        }
    }

    //Setup Ads banner detail with Dashboard response API.
    public void InitializeAdsBannerDetail()
    {
        // Rebuilds the ads row: clears it, puts the content back at x = 0, re-enables the
        // ScrollRect (the loop turns it off) and stops the old loop. It then creates each real
        // banner plus six repeated ones and starts the continuous scroll. An empty list hides the
        // section.
        foreach (Transform child in adsBannerListContent)
        {
            Destroy(child.gameObject);
        }
        adsBannerRealCount = 0;

        // The previous loop disabled the ScrollRect, so it is turned back on before the row is
        // rebuilt.
        adsBannerScrollRect.enabled = true;
        adsBannerListContent.anchoredPosition = Vector2.zero;

        if (adsScrollCoroutine != null)
            StopCoroutine(adsScrollCoroutine);

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;



        if (dataList == null || dataList.dashboard_banners == null || dataList.dashboard_banners.Count == 0)
        {
            if (adsBannersSectionRoot != null) adsBannersSectionRoot.SetActive(false);
            return;
        }

        if (adsBannersSectionRoot != null) adsBannersSectionRoot.SetActive(true);

        // The real count is stored before any banner is made, because the loop uses it to work out
        // how far to scroll before wrapping.
        adsBannerRealCount = dataList.dashboard_banners.Count;
        for (int i = 0; i < adsBannerRealCount; i++)
        {
            CreateAdsBanner(dataList.dashboard_banners[i]);
        }

        // Six trailing copies so the looping row never shows an empty gap at the wrap point.
        for (int i = 0; i < 6; i++)
        {
            // Copies cycle through the real banners. For example, 2 real banners give copies
            // 0,1,0,1,0,1, so the row holds 8 children.
            CreateAdsBanner(dataList.dashboard_banners[i % adsBannerRealCount]);
        }

        // The new handle replaces the old one, which was stopped above.
        adsScrollCoroutine = StartCoroutine(AutoScrollAdsBanner());
    }

    // Number of real, distinct banners in the row (the trailing copies are not counted).
    private int adsBannerRealCount = 0;
    /// <summary>
    /// Real partner count, excluding the six trailing copies; AutoScrollCollegePartners multiplies
    /// it by the item width to get the wrap distance.
    /// </summary>
    private int collegePartnersRealCount = 0;

    /// <summary>
    /// Creates one ad banner whose tap opens its sponsor URL. The logo Image is child 0 of child 0;
    /// its own first child is hidden, and the logo is downloaded when a URL is given or the Image
    /// is disabled when not.
    /// </summary>
    private void CreateAdsBanner(GameData.DashboardBannersListData adsBannersListDetail)
    {
        GameObject adsBannerPrefabInstance = Instantiate(adsBannerListPrefab, adsBannerListContent);
        Button adsBannerButton = adsBannerPrefabInstance.GetComponent<Button>();
        adsBannerButton.onClick.RemoveAllListeners();
        adsBannerButton.onClick.AddListener(() =>
        {
            OpenSponsorURL(adsBannersListDetail.sponsor_url);
        });


        Image adsBannerLogoView = adsBannerPrefabInstance.transform.GetChild(0).GetChild(0).GetComponent<Image>();

        adsBannerLogoView.enabled = true;
        // The logo's first child is hidden before any download starts.
        adsBannerLogoView.transform.GetChild(0).gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(adsBannersListDetail.logo_url))
        {
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(adsBannersListDetail.logo_url, adsBannerLogoView, null);
            }
        }
        else
        {
            adsBannerLogoView.enabled = false;
            adsBannerLogoView.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    //Setup College Partners detail with Dashboard response API.
    public void InitializeCollegePartnersDetail()
    {
        // Same rebuild as the ads row, applied to the college partners: reset position, re-enable
        // the ScrollRect, stop the old loop, build the real items plus six repeats and start the
        // loop. An empty list hides the section.
        foreach (Transform child in collegePartnersListContent)
        {
            Destroy(child.gameObject);
        }
        collegePartnersRealCount = 0;

        collegePartnersScrollRect.enabled = true;
        collegePartnersListContent.anchoredPosition = Vector2.zero;

        if (collegePartnersScrollCoroutine != null)
            StopCoroutine(collegePartnersScrollCoroutine);

        GameData.DashboardDataList collegePartnersDataList = GameData.Instance.getDashboardListingDetails.data;

        if (collegePartnersDataList == null || collegePartnersDataList.college_partners == null || collegePartnersDataList.college_partners.Count == 0)
        {
            if (collegePartnersSectionRoot != null) collegePartnersSectionRoot.SetActive(false);
            return;
        }

        if (collegePartnersSectionRoot != null) collegePartnersSectionRoot.SetActive(true);

        collegePartnersRealCount = collegePartnersDataList.college_partners.Count;
        for (int i = 0; i < collegePartnersRealCount; i++)
        {
            CreateCollegePartner(collegePartnersDataList.college_partners[i]);
        }

        // Six repeats cycle through the real partners, as in the ads row, so the row keeps filling
        // the view across the wrap point.
        for (int i = 0; i < 6; i++)
        {
            CreateCollegePartner(collegePartnersDataList.college_partners[i % collegePartnersRealCount]);
        }

        collegePartnersScrollCoroutine = StartCoroutine(AutoScrollCollegePartners());
    }

    private void CreateCollegePartner(GameData.CollegePartnersListData collegePartnerDetail)
    {
        GameObject collegePartnersPrefabInstance = Instantiate(collegePartnersListPrefab, collegePartnersListContent);
        Button collegePartnersBannerButton = collegePartnersPrefabInstance.GetComponent<Button>();
        collegePartnersBannerButton.onClick.RemoveAllListeners();
        collegePartnersBannerButton.onClick.AddListener(() =>
        {
            OpenSponsorURL(collegePartnerDetail.sponsor_url);
        });


        Image collegePartnersLogoView = collegePartnersPrefabInstance.transform.GetChild(0).GetChild(0).GetComponent<Image>();

        collegePartnersLogoView.enabled = true;
        collegePartnersLogoView.transform.GetChild(0).gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(collegePartnerDetail.logo_url))
        {
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(collegePartnerDetail.logo_url, collegePartnersLogoView, null);
            }
        }
        else
        {
            collegePartnersLogoView.enabled = false;
            collegePartnersLogoView.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Clears the landscape strip, restarts its stepping loop, moves the view back to the start and
    /// lights the first dot, then builds the banners. The loop waits one second before it counts
    /// children, so banners created later in this call are included. An empty list hides the
    /// section.
    /// </summary>
    public void InitializeLandscapeAdsBannerDetail()
    {
        foreach (Transform child in adsLandscapeBannerListContent)
        {
            Destroy(child.gameObject);
        }

        if (landscapeScrollCoroutine != null)
            StopCoroutine(landscapeScrollCoroutine);

        // StartCoroutine runs the loop up to its first wait right away, which sets isAutoScrolling
        // before the banners below are created.
        if (gameObject.activeInHierarchy)
        {
            landscapeScrollCoroutine = StartCoroutine(AutoScrollLandscapeAdsBanner());
        }

        currentBannerIndex = 0;
        // Resetting before the banners exist makes the strip open on the first banner whatever
        // position it was left at.
        adsLandscapeBannerScrollRect.horizontalNormalizedPosition = 0f; // explicit reset so first visible banner is always #1 when Dashboard loads
        UpdateDots();

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;
        if (dataList == null || dataList.dashboard_landscape_banners == null || dataList.dashboard_landscape_banners.Count == 0)
        {
            if (landscapeAdsBannersSectionRoot != null) landscapeAdsBannersSectionRoot.SetActive(false);
            return;
        }

        if (landscapeAdsBannersSectionRoot != null) landscapeAdsBannersSectionRoot.SetActive(true);


        for (int i = 0; i < dataList.dashboard_landscape_banners.Count; i++)
        {
            CreateBanner(dataList.dashboard_landscape_banners[i]);
        }

        // With 3 banners the strip holds 4 children, the last being a copy of the first, so the
        // loop can slide onto it and then jump back to 0 without a visible change. A single banner
        // gets no copy.
        if (dataList.dashboard_landscape_banners.Count > 1)
        {
            CreateBanner(dataList.dashboard_landscape_banners[0]);
        }

        // The start above has already set isAutoScrolling whenever it ran, so this second start
        // only happens when that one did not.
        if (!isAutoScrolling && gameObject.activeInHierarchy)
        {
            StartCoroutine(AutoScrollLandscapeAdsBanner());
        }
    }

    //Setup Ads banner detail with Dashboard response API.
    private void CreateBanner(GameData.DashboardLandscapeBannersListData adsBannersListDetail)
    {
        // Builds one landscape banner the same way as CreateAdsBanner, using the landscape prefab
        // and content.
        GameObject adsBannerPrefabInstance = Instantiate(adsLandscapeBannerListPrefab, adsLandscapeBannerListContent);
        Button adsBannerButton = adsBannerPrefabInstance.GetComponent<Button>();
        adsBannerButton.onClick.RemoveAllListeners();
        adsBannerButton.onClick.AddListener(() =>
        {
            OpenSponsorURL(adsBannersListDetail.sponsor_url);
        });


        Image adsBannerLogoView = adsBannerPrefabInstance.transform.GetChild(0).GetChild(0).GetComponent<Image>();

        adsBannerLogoView.enabled = true;
        adsBannerLogoView.transform.GetChild(0).gameObject.SetActive(false);

        if (!string.IsNullOrEmpty(adsBannersListDetail.logo_url))
        {
            if (ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(adsBannersListDetail.logo_url, adsBannerLogoView, null);
            }
        }
        else
        {
            adsBannerLogoView.enabled = false;
            adsBannerLogoView.transform.GetChild(0).gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Rebuilds dotList under the landscape dot parent, one dot per dashboard_banners entry, then
    /// lights the dot for currentBannerIndex.
    /// </summary>
    private void InitializeLandscapeAdsBannerDots()
    {
        foreach (Transform child in dotParentForLandscapeAdsContent)
        {
            Destroy(child.gameObject);
        }
        dotList.Clear();

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;
        // The dot count is taken from dashboard_banners, and no null check is made on the data
        // here.
        int bannerCount = dataList.dashboard_banners.Count;

        for (int i = 0; i < bannerCount; i++)
        {
            GameObject dot = Instantiate(dotPrefabForLandscapeAds, dotParentForLandscapeAdsContent);
            dotList.Add(dot);
        }

        UpdateDots();
    }

    /// <summary>
    /// Same as the landscape version but under the ads dot parent with the ads dot prefab. It also
    /// refills the shared dotList.
    /// </summary>
    private void InitializeBannerDots()
    {
        foreach (Transform child in dotParentForAdsContent)
        {
            Destroy(child.gameObject);
        }
        dotList.Clear();

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;
        int bannerCount = dataList.dashboard_banners.Count;

        for (int i = 0; i < bannerCount; i++)
        {
            GameObject dot = Instantiate(dotPrefabForAds, dotParentForAdsContent);
            dotList.Add(dot);
        }

        UpdateDots();
    }

    /// <summary>
    /// Makes one dot per premium tournament, matching the number of premium banners, and lights the
    /// one for the current premium index.
    /// </summary>
    private void InitializeSeasonListDots()
    {
        foreach (Transform child in dotPrefabForPremiumSeasonContent)
        {
            Destroy(child.gameObject);
        }
        dotListForPremiumSeason.Clear();

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;
        // Needs premium_tournaments to be non-null; the premium initializer only calls this after
        // checking it has entries.
        int bannerCount = dataList.premium_tournaments.Count;

        // Dots are only shown when there is more than one banner.
        dotPrefabForPremiumSeasonContent.gameObject.SetActive(bannerCount > 1);
        if (bannerCount <= 1)
        {
            return;
        }

        for (int i = 0; i < bannerCount; i++)
        {
            GameObject dot = Instantiate(dotPrefabForPremiumSeasonList, dotPrefabForPremiumSeasonContent);
            dotListForPremiumSeason.Add(dot);
        }

        UpdateDotsForPremiumSeasonList();
    }

    /// <summary>
    /// Lights child 0 of the dot at currentBannerIndex and turns it off on all others.
    /// </summary>
    private void UpdateDots()
    {
        int index = currentBannerIndex;
        // An index past the last dot maps to the first. For example, at the trailing copy (index 3
        // with 3 dots) the first dot is lit, which matches the copy of the first banner.
        if (index >= dotList.Count) index = 0;
        for (int i = 0; i < dotList.Count; i++)
        {
            dotList[i].transform.GetChild(0).gameObject.SetActive(i == index);
        }
    }

    /// <summary>
    /// Same as UpdateDots, for the premium dots and premium index.
    /// </summary>
    private void UpdateDotsForPremiumSeasonList()
    {
        int index = currentBannerIndexForPremium;
        if (index >= dotListForPremiumSeason.Count) index = 0;
        for (int i = 0; i < dotListForPremiumSeason.Count; i++)
        {
            dotListForPremiumSeason[i].transform.GetChild(0).gameObject.SetActive(i == index);
        }
    }

    // Steps the landscape banner strip one banner at a time and jumps back to the start after the trailing copy.
    private IEnumerator AutoScrollLandscapeAdsBanner()
    {
        isAutoScrolling = true;
        yield return new WaitForSeconds(1f); // wait UI instantiate fully
        while (true)
        {
            // The child count is read on each pass, so a rebuilt strip is picked up without
            // restarting the loop.
            int totalBanners = adsLandscapeBannerListContent.childCount;

            // With zero or one child it checks again every frame and never starts the delay.
            if (totalBanners <= 1)
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(autoScrollDelayForLandscapeAds);

            currentBannerIndex++;

            // Converts the banner index to a scroll fraction. For example, with 4 children, index
            // 1 gives 1/3 ≈ 0.333, and index 3 gives 1.0, the trailing copy.
            float targetPos = (float)currentBannerIndex / (totalBanners - 1);
            float startPos = adsLandscapeBannerScrollRect.horizontalNormalizedPosition;

            float time = 0f;
            // Mathf.Lerp clamps its fraction, so the last frame may overshoot 1 without scrolling
            // past the target; the exact target is set right after the loop.
            while (time < 1f)
            {
                time += Time.deltaTime * scrollSpeedForLandscapeAds;
                adsLandscapeBannerScrollRect.horizontalNormalizedPosition = Mathf.Lerp(startPos, targetPos, time);
                yield return null;
            }

            adsLandscapeBannerScrollRect.horizontalNormalizedPosition = targetPos;
            UpdateDots();

            // After reaching the trailing copy it waits for the end of the frame and jumps to 0,
            // which shows the same first banner, so the jump is not seen.
            if (currentBannerIndex >= totalBanners - 1)
            {
                yield return new WaitForEndOfFrame();
                adsLandscapeBannerScrollRect.horizontalNormalizedPosition = 0f;
                currentBannerIndex = 0;
            }
        }
    }

    // Seamless infinite right-to-left loop. The content slides steadily left, and once it has moved one full set width
    // it is moved back by that width; the trailing copies show the same banners, so the jump is not visible.
    private IEnumerator AutoScrollAdsBanner()
    {
        yield return null;   // let the layout rebuild finish
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(adsBannerListContent);
        yield return new WaitForSecondsRealtime(1.0f); // let rect/layout settle after rebuild

        // Measure per-banner width off the live layout: the X distance between child 0 and child 1,
        // falling back to the first child's width.
        float childW = 281f;
        // The step between the first two children includes any layout spacing. For example, child
        // 0 at x = 150 and child 1 at x = 431 gives 281. When that step is 1 or less, the first
        // child's width is used instead; 281 is the value when neither can be measured.
        if (adsBannerListContent.childCount >= 2)
        {
            RectTransform c0 = (RectTransform)adsBannerListContent.GetChild(0);
            float step = ((RectTransform)adsBannerListContent.GetChild(1)).anchoredPosition.x - c0.anchoredPosition.x;
            if (step > 1f)
                childW = step;
            else if (c0.sizeDelta.x > 1f)
                childW = c0.sizeDelta.x;
        }
        else if (adsBannerListContent.childCount == 1)
        {
            RectTransform c0 = (RectTransform)adsBannerListContent.GetChild(0);
            if (c0.sizeDelta.x > 1f)
                childW = c0.sizeDelta.x;
        }

        // One full set of real banners. For example, 3 banners at 281 units give a wrap distance
        // of 843. The width and count are measured only once, when the loop starts.
        float loopWidth = childW * adsBannerRealCount;
        // Disabling the ScrollRect stops it from moving the content, so only the positions set
        // below apply; InitializeAdsBannerDetail turns it back on.
        adsBannerScrollRect.enabled = false;

        while (true)
        {
            if (adsBannerRealCount <= 1)
            {
                yield return null;
                continue;
            }

            // The offset is in UI units per second. With scrollSpeedForAds = 100, the row moves
            // 100 units each second, whatever the frame rate.
            float nx = adsBannerListContent.anchoredPosition.x - scrollSpeedForAds * Time.deltaTime;
            // Adding the width back keeps the remainder, so the row does not stutter. For example,
            // -845 with a width of 843 becomes -2.
            if (nx <= -loopWidth) nx += loopWidth;
            adsBannerListContent.anchoredPosition = new Vector2(nx, adsBannerListContent.anchoredPosition.y);
            yield return null;
        }
    }

    // Seamless infinite loop - same as the ads loop above, bound to collegePartnersListContent/collegePartnersRealCount.
    private IEnumerator AutoScrollCollegePartners()
    {
        yield return null;   // let the layout rebuild finish
        yield return null;
        LayoutRebuilder.ForceRebuildLayoutImmediate(collegePartnersListContent);
        yield return new WaitForSecondsRealtime(1.0f); // let rect/layout settle after rebuild

        // Measure actual per-banner width off the live layout (see AutoScrollAdsBanner).
        float childW = 281f;
        if (collegePartnersListContent.childCount >= 2)
        {
            RectTransform c0 = (RectTransform)collegePartnersListContent.GetChild(0);
            float step = ((RectTransform)collegePartnersListContent.GetChild(1)).anchoredPosition.x - c0.anchoredPosition.x;
            if (step > 1f)
                childW = step;
            else if (c0.sizeDelta.x > 1f)
                childW = c0.sizeDelta.x;
        }
        else if (collegePartnersListContent.childCount == 1)
        {
            RectTransform c0 = (RectTransform)collegePartnersListContent.GetChild(0);
            if (c0.sizeDelta.x > 1f)
                childW = c0.sizeDelta.x;
        }

        // The wrap distance for the partner row, measured once, exactly as in the ads loop.
        float loopWidth = childW * collegePartnersRealCount;
        collegePartnersScrollRect.enabled = false;

        while (true)
        {
            if (collegePartnersRealCount <= 1)
            {
                yield return null;
                continue;
            }

            // The speed is applied per second through Time.deltaTime, so the row moves at the same
            // rate whatever the frame rate.
            float nx = collegePartnersListContent.anchoredPosition.x - scrollSpeedForCollegePartners * Time.deltaTime;
            if (nx <= -loopWidth) nx += loopWidth;
            collegePartnersListContent.anchoredPosition = new Vector2(nx, collegePartnersListContent.anchoredPosition.y);
            yield return null;
        }
    }

    //Setup Upcoming Tournament detail with Dashboard response API.
    public void InitializeUpcomingTournamentDetail()
    {
        // Row holds the single upcoming card only.
        foreach (Transform child in updateTournamentListContent)
        {
            Destroy(child.gameObject);
        }

        // When the data is null, the row is emptied but the section root keeps its previous
        // visibility.
        GameData.DashboardDataList dataList =
            GameData.Instance.getDashboardListingDetails.data;

        Debug.Log (
            "Upcoming Tournament Count => " +
            (dataList != null && dataList.upcoming_tournaments != null ? dataList.upcoming_tournaments.Count : 0)
        );

        if (dataList != null)
        {
            if (dataList == null || dataList.upcoming_tournaments == null || dataList.upcoming_tournaments.Count == 0)
            {
                if (upcomingTourSectionRoot != null) upcomingTourSectionRoot.SetActive(false);
                return;
            }

            Debug.Log("Initializing Upcoming Tournaments. Count: " + dataList.upcoming_tournaments.Count);
            if (upcomingTourSectionRoot != null) upcomingTourSectionRoot.SetActive(true);
            // The View All button is shown whenever there is at least one upcoming tournament,
            // even though the row shows only one card.
            viewALlBtnForUpcoming.SetActive(true);

            // Only the first upcoming tournament gets a card; View All opens the full list.
            if (dataList.upcoming_tournaments != null && dataList.upcoming_tournaments.Count > 0)
            {
                GameData.DashboardUpcomingtournamentsListData item = dataList.upcoming_tournaments[0];

                GameObject upcomingTourPrefabInstance = Instantiate(updateTournamentListPrefab, updateTournamentListContent);
                Debug.Log("Initializing Upcoming Tournament: " + item.name);

                // The card component is added at runtime if the prefab lacks it; Populate receives
                // this component so the card can call back into it.
                UpcomingTournamentCardUI cardUI = upcomingTourPrefabInstance.GetComponent<UpcomingTournamentCardUI>();
                if (cardUI == null) cardUI = upcomingTourPrefabInstance.AddComponent<UpcomingTournamentCardUI>();
                cardUI.Populate(item, this);
            }
        }
    }

    //Setup New Tournament Data list with Dashboard response API.
    public void InitializeNewTournamentDatalist()
    {
        // Builds one card per latest tournament, skipping null entries. Each card fills itself
        // through DashboardTournamentCardUI and gets this component for callbacks. An empty list
        // hides the section.
        foreach (Transform child in newTournamentListContent)
        {
            Destroy(child.gameObject);
        }

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;

        if (dataList == null || dataList.latest_tournaments == null || dataList.latest_tournaments.Count == 0)
        {
            if (newTournamentSectionRoot != null) newTournamentSectionRoot.SetActive(false);
            return;
        }

        if (newTournamentSectionRoot != null) newTournamentSectionRoot.SetActive(true);

        for (int i = 0; i < dataList.latest_tournaments.Count; i++)
        {
            GameData.DashboardLatesttournamentsListData item = dataList.latest_tournaments[i];
            if (item == null) continue;

            GameObject newTournamentPrefabInstance = Instantiate(newTournamentListPrefab, newTournamentListContent);
            DashboardTournamentCardUI cardUI = newTournamentPrefabInstance.GetComponent<DashboardTournamentCardUI>();
            if (cardUI == null) cardUI = newTournamentPrefabInstance.AddComponent<DashboardTournamentCardUI>();
            cardUI.PopulateCardDisplayContext(item, this);
        }
    }

    /// <summary>
    /// Sets whether the button can be clicked and writes buttonText into the first TextMeshProUGUI
    /// found under it. A null button does nothing.
    /// </summary>
    void SetRegisterButtonState(Button registerButton, bool isInteractable, string buttonText = "REGISTER")
    {
        if (registerButton == null)
        {
            return;
        }

        registerButton.interactable = isInteractable;

        TextMeshProUGUI buttonLabel = registerButton.GetComponentInChildren<TextMeshProUGUI>();
        if (buttonLabel != null)
        {
            buttonLabel.text = buttonText;
            buttonLabel.color = isInteractable ? Color.black : Color.black;
        }
    }

    /// <summary>
    /// Closes the popup shown when registration is blocked because the player has no team.
    /// </summary>
    public void BackButtonForTeamRestrictPopup()
    {
        teamRegisterRestrictPopup.SetActive(false);
    }

    // isCollege/collegeId/collegeName route the tap through the college confirmation popup
    // instead of the default tournamentRegisterPopup.
    public void RegisterButtonClick(string tourId, string serverVersion = "", bool isCollege = false, string collegeId = null, string collegeName = null)
    {
        // The download source, ids and college fields are written before the popup opens, and the
        // popup reads them from the session. The free-play ids are blanked, and
        // isCarsAndDriverListInitial is reset for this flow.
        GameSessionManager.Instance.downloadAssetNavigationSource = "Dashboard";
        GameSessionManager.Instance.downloadAssetTournamentID = tourId;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
        GameSessionManager.Instance.tournamentID = tourId;
        GameSessionManager.Instance.isCarsAndDriverListInitial = false;

        // Non-college taps set the college fields to null, so a value left from an earlier college
        // tap cannot carry over.
        if (isCollege)
        {
            GameSessionManager.Instance.collegeID = collegeId;
            GameSessionManager.Instance.collegeName = collegeName;
        }
        else
        {
            GameSessionManager.Instance.collegeID = null;
            GameSessionManager.Instance.collegeName = null;
        }

        if (NavigationDirector.Instance != null)
        {
            if (isCollege)
            {
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.collegeConfirmationPopup);
            }
            else
            {
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
            }
        }
    }

    /// <summary>
    /// Stores the format, id, banner and a "Dashboard" source in the session before pushing the
    /// results screen. Banner and format default to empty strings.
    /// </summary>
    public void ViewTournamentDetail(string tournamentID, string bannerImage = "", string formatType = "")
    {
        GameSessionManager.Instance.formatType = formatType;
        GameSessionManager.Instance.tournamentID = tournamentID;
        GameSessionManager.Instance.bannerImage = bannerImage;
        GameSessionManager.Instance.viewResultNavigationSource = "Dashboard";

        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
    }

    /// <summary>
    /// Counts down to the end of registration once a second. An empty, unparseable or past end date
    /// switches to the closed state: the text reads "Closed", the open button object is hidden, the
    /// end-timer object is shown and the register button is disabled. After that the coroutine
    /// ends.
    /// </summary>
    private IEnumerator UpdateRegistrationTimer(
       string registrationEndDate,
       TextMeshProUGUI timerTxt,
       GameObject registerOpenBtnObject,
       GameObject endTimerObject,
       Button registerButton)
    {
        if (string.IsNullOrEmpty(registrationEndDate))
        {
            timerTxt.text = "Closed";
            registerOpenBtnObject.SetActive(false);
            endTimerObject.SetActive(true);
            registerButton.interactable = false;
            yield break;
        }

        // DateTime.TryParse uses the current culture, and a failed parse is treated the same as a
        // closed registration.
        if (!System.DateTime.TryParse(registrationEndDate, out System.DateTime endTime))
        {
            timerTxt.text = "Closed";
            registerOpenBtnObject.SetActive(false);
            endTimerObject.SetActive(true);
            registerButton.interactable = false;
            yield break;
        }

        while (true)
        {
            // The remaining time is measured against the UTC clock on every tick.
            System.TimeSpan remainingTime = endTime - System.DateTime.UtcNow;

            if (remainingTime <= System.TimeSpan.Zero)
            {
                timerTxt.text = "Closed";
                registerOpenBtnObject.SetActive(false);
                endTimerObject.SetActive(true);
                registerButton.interactable = false;
                yield break;
            }

            // For example, 1 day, 2 hours, 5 minutes and 40 seconds left shows "01d 02h 05m"; the
            // seconds are not shown.
            timerTxt.text = string.Format(
                "{0:D2}d {1:D2}h {2:D2}m",
                remainingTime.Days,
                remainingTime.Hours,
                remainingTime.Minutes
            );

            yield return new WaitForSeconds(1f);
        }
    }

    /// <summary>
    /// An empty id only logs an error; otherwise the id is stored in the session before the other
    /// player's profile screen is pushed.
    /// </summary>
    public void OnOpenProfileScreen(string userId)
    {
        if (string.IsNullOrEmpty(userId))
        {
            Debug.LogError("Other Profile userId is empty");
            return;
        }

        Debug.Log("OPEN OTHER PROFILE user_id => " + userId);

        GameSessionManager.Instance.otherPlayerProfileId = userId;
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    public void OnOpenTeamProfileScreen(string teamId)
    {
        if (string.IsNullOrEmpty(teamId))
        {
            Debug.LogError("Recent Tournament Winner team_id is empty");
            return;
        }

        Debug.Log("OPEN TEAM PROFILE team_id => " + teamId);

        // The flag is set before the connection check, so it is already in place if the check
        // fails.
        GameSessionManager.Instance.isTeamProfileClicked = "IsTeamProfileClickedFromLeaderboard";

        // When the guard returns false the method stops here; the lambda passed to it calls this
        // method again with the same team id.
        if (!UiManager.Instance.GuardInternetConnection(() => OnOpenTeamProfileScreen(teamId)))
            return;

        if (TeamProfileAPIController.Instance != null)
        {
            TeamProfileAPIController.Instance.APITeamProfile(teamId);
        }
    }

    //Setup Recent Tournament Winner Data list with Dashboard response API.
    public void InitializeRecentTournamentWinnerList()
    {
        // Builds one winner card per recent winner, skipping null entries. An empty list hides the
        // section.
        foreach (Transform child in recentTournamentWinnerListContent)
        {
            Destroy(child.gameObject);
        }

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;

        if (dataList == null || dataList.recent_tournament_winners == null || dataList.recent_tournament_winners.Count == 0)
        {
            if (recentTourWinnerSectionRoot != null) recentTourWinnerSectionRoot.SetActive(false);
            return;
        }

        if (recentTourWinnerSectionRoot != null) recentTourWinnerSectionRoot.SetActive(true);

        for (int i = 0; i < dataList.recent_tournament_winners.Count; i++)
        {
            GameData.DashboardRecentTourWinnersListData recentWinnersListDetail = dataList.recent_tournament_winners[i];
            // Null winners are skipped, so the card count can be lower than the list count.
            if (recentWinnersListDetail == null) continue;

            GameObject recentWinnersListPrefabInstance = Instantiate(recentTournamentWinnerListPrefab, recentTournamentWinnerListContent);
            RecentTourWinnerCardUI cardUI = recentWinnersListPrefabInstance.GetComponent<RecentTourWinnerCardUI>();
            if (cardUI == null) cardUI = recentWinnersListPrefabInstance.AddComponent<RecentTourWinnerCardUI>();
            cardUI.Populate(recentWinnersListDetail, this);
        }

    }

    //Setup Country Flag from Country name.
    public Sprite GetCountryFlag(string countryName)
    {
        // Matches after trimming and lower-casing both names. For example, " India " matches an
        // entry named "india". Returns null for an empty name or when nothing matches, and callers
        // then keep their current sprite.
        if (string.IsNullOrEmpty(countryName))
        {
            return null;
        }

        string searchCountry = countryName.Trim().ToLower();

        foreach (CountryFlagData item in countryFlagList)
        {
            if (item.countryName.Trim().ToLower() == searchCountry)
            {
                return item.countryFlag;
            }
        }

        return null;
    }

    /// <summary>
    /// Opens the news URL with Application.OpenURL; an empty URL does nothing.
    /// </summary>
    public void LoadNewsAndUpdateWebView(string url)
    {
        NewsPopupUI newsPopupUI = FindAnyObjectByType<NewsPopupUI>(FindObjectsInactive.Include);

        if (!string.IsNullOrEmpty(url))
        {
            Debug.Log("News URL = " + url);
            Application.OpenURL(url);
        }
    }

    //Setup News and Update Data list with Dashboard response API.
    public void InitializeNewsAndUpdateDetail()
    {
        // Shows at most three news rows. For each row it fills the title, message, type label,
        // type background, a time-ago label and an icon, and a tap marks the item read and opens
        // its page. An empty list hides the section.
        foreach (Transform child in newsAndUpdateListContent)
        {
            Destroy(child.gameObject);
        }

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;

        if (dataList == null || dataList.news == null || dataList.news.Count == 0)
        {
            if (newsAndUpdateSectionRoot != null) newsAndUpdateSectionRoot.SetActive(false);
            return;
        }

        if (newsAndUpdateSectionRoot != null) newsAndUpdateSectionRoot.SetActive(true);

        // For example, with 5 news items only the first 3 become rows.
        int maxNewsAndUpdateCount = Mathf.Min(3, dataList.news.Count);

        for (int i = 0; i < maxNewsAndUpdateCount; i++)
        {
            if (dataList.news != null)
            {
                GameObject newsAndUpdateInstance = Instantiate(newsAndUpdateListPrefab, newsAndUpdateListContent);
                GameData.DashboardNewsListData newsAndUpdatePrefabListDetail = dataList.news[i];

                newsAndUpdateInstance.GetComponent<Button>().onClick.RemoveAllListeners();
                // A tap first passes the connection guard, then reports the item as read for the
                // current user and opens its news_html_url.
                newsAndUpdateInstance.GetComponent<Button>().onClick.AddListener(() =>
                {
                    if (!UiManager.Instance.GuardInternetConnection(null))
                        return;

                    UpdateNewsReadStatusAPI.Instance.APIforUpdateNewsReadStatus(GameSessionManager.Instance.userID, newsAndUpdatePrefabListDetail.id);

                    LoadNewsAndUpdateWebView(newsAndUpdatePrefabListDetail.news_html_url);
                });

                TextMeshProUGUI newsAndUpdatePrefabTitle = newsAndUpdateInstance.transform.GetChild(1).GetChild(0).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI newsAndUpdatePrefabSubTitle = newsAndUpdateInstance.transform.GetChild(1).GetChild(1).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI newsAndUpdatePrefabPostedTimeLag = newsAndUpdateInstance.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
                TextMeshProUGUI newsAndUpdatePrefabRowTypeText = newsAndUpdateInstance.transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>();

                // Child 5 of each row is always hidden, on every row.
                newsAndUpdateInstance.transform.GetChild(5).gameObject.SetActive(false);
                newsAndUpdatePrefabTitle.text = newsAndUpdatePrefabListDetail.title;
                newsAndUpdatePrefabSubTitle.text = newsAndUpdatePrefabListDetail.message;
                newsAndUpdatePrefabRowTypeText.text = newsAndUpdatePrefabListDetail.type;

                //Get News and Update type for set BG color
                if (newsAndUpdatePrefabListDetail.type == "announcement") //reward
                {
                    newsAndUpdateInstance.transform.GetChild(3).GetComponent<Image>().sprite = reward_BG;
                }
                else if (newsAndUpdatePrefabListDetail.type == "event")
                {
                    newsAndUpdateInstance.transform.GetChild(3).GetComponent<Image>().sprite = event_BG;
                }
                else
                {
                    newsAndUpdateInstance.transform.GetChild(3).GetComponent<Image>().sprite = update_BG;
                }

                if (i == 2)
                {
                    newsAndUpdateInstance.transform.GetChild(5).gameObject.SetActive(false);
                }

                // Get Time and date and calculate ago text ui
                if (DateTime.TryParse(newsAndUpdatePrefabListDetail.created_at, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out DateTime parsedCreatedAtTime))
                {
                    // RoundtripKind keeps a trailing Z as UTC, and ToUniversalTime then makes the
                    // subtraction from DateTime.UtcNow consistent.
                    TimeSpan timeDifferance = DateTime.UtcNow - parsedCreatedAtTime.ToUniversalTime();

                    // Picks the largest whole unit. For example, 26 hours gives "1d ago", 90
                    // minutes gives "1h ago" and 45 seconds gives "45s ago"; a created_at that
                    // cannot be parsed shows "Now".
                    if (timeDifferance.TotalDays >= 1)
                    {
                        newsAndUpdatePrefabPostedTimeLag.text = string.Format("{0}d ago", (int)timeDifferance.TotalDays);
                    }
                    else if (timeDifferance.TotalHours >= 1)
                    {
                        newsAndUpdatePrefabPostedTimeLag.text = string.Format("{0}h ago", (int)timeDifferance.TotalHours);
                    }
                    else if (timeDifferance.TotalMinutes >= 1)
                    {
                        newsAndUpdatePrefabPostedTimeLag.text = string.Format("{0}m ago", (int)timeDifferance.TotalMinutes);
                    }
                    else
                    {
                        newsAndUpdatePrefabPostedTimeLag.text = string.Format("{0}s ago", (int)timeDifferance.TotalSeconds);
                    }
                }
                else
                {
                    newsAndUpdatePrefabPostedTimeLag.text = "Now"; // Fallback safety
                }
                // The icon is child 0 of child 0. Its own first child is hidden before loading,
                // and the Image is disabled when there is no image URL.
                Image newsAndUpdateIcon = newsAndUpdateInstance.transform.GetChild(0).GetChild(0).GetComponent<Image>();

                newsAndUpdateIcon.enabled = true;
                // hide border while loading
                newsAndUpdateIcon.transform.GetChild(0).gameObject.SetActive(false);

                if (!string.IsNullOrEmpty(newsAndUpdatePrefabListDetail.image))
                {
                    if (ImageDownloader.Instance != null)
                    {
                        ImageDownloader.Instance.DownloadImage(newsAndUpdatePrefabListDetail.image, newsAndUpdateIcon, null);
                    }
                }
                else
                {
                    newsAndUpdateIcon.enabled = false;
                    newsAndUpdateIcon.transform.GetChild(0).gameObject.SetActive(false);
                }

                //To show horizontal line between News banners
                if (i < 2)
                {
                    // A separator follows rows 0 and 1 only. For example, three items give row,
                    // line, row, line, row.
                    Instantiate(upcomingTourLine, newsAndUpdateListContent);
                }
            }
        }
    }

    //Setup Top Player Of Month detail with Dashboard response API.
    public void InitializeTopPlayerofTheMonthDetail()
    {
        // Fills the top player card from top_player_of_month. The card is hidden when the data,
        // the player or its user_id is missing.
        GameData.DashboardDataList topPlayerMonthData =
            GameData.Instance.getDashboardListingDetails.data;

        // A player without a user_id is treated as absent, because the profile button needs that
        // id.
        if (
            topPlayerMonthData == null ||
            topPlayerMonthData.top_player_of_month == null ||
            string.IsNullOrEmpty(
                topPlayerMonthData.top_player_of_month.user_id
            )
        )
        {
            topPlayerOfMonthContent.SetActive(false);
            return;
        }

        if (topPlayerMonthData != null)
        {
            topPlayerOfMonthContent.SetActive(true);
            topPlayerName.text = CapitalizeFirstLetter(topPlayerMonthData.top_player_of_month.driver);
            topPlayerWon.text = topPlayerMonthData.top_player_of_month.wins.ToString();
            // win_rate arrives as a string and is shown as it is, while wins and total_points are
            // numbers turned into text.
            topPlayerWinRates.text = topPlayerMonthData.top_player_of_month.win_rate;
            topPlayerPoints.text = topPlayerMonthData.top_player_of_month.total_points.ToString();

            Button thisButton = topPlayerBtn.GetComponent<Button>();
            thisButton.onClick.RemoveAllListeners();
            thisButton.onClick.AddListener(() =>
            {
                OnOpenProfileScreen(topPlayerMonthData.top_player_of_month.user_id);
            });

            Image topPlayerIconView = topPlayerProfileIcon;

            topPlayerIconView.enabled = true;
            // hide border while loading
            topPlayerIconView.transform.GetChild(0).gameObject.SetActive(false);

            Debug.Log("TopPlayerImage :: " + topPlayerMonthData.top_player_of_month.avatar_url);
            if (!string.IsNullOrEmpty(topPlayerMonthData.top_player_of_month.avatar_url))
            {
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(topPlayerMonthData.top_player_of_month.avatar_url, topPlayerIconView, null);
                }
            }
            else
            {
                topPlayerIconView.transform.GetChild(0).gameObject.SetActive(false);
            }

            Image topPlayerCountryFlagView = topPlayerCountryFlag;
            Sprite topPlayerFlag = GetCountryFlag(topPlayerMonthData.top_player_of_month.country);
            // The flag is only replaced when a match is found; otherwise the previous sprite
            // stays.
            if (topPlayerFlag != null)
            {
                topPlayerCountryFlagView.sprite = topPlayerFlag;
            }
        }
    }

    /// <summary>
    /// Opens the menu popup; with no NavigationDirector only nothing happens.
    /// </summary>
    public void MenuButton()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
            Debug.Log("Menu Opened");
        }
    }

    /// <summary>
    /// Closes the menu popup through NavigationDirector when one exists.
    /// </summary>
    public void MenuCloseButton()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.menuPopup);
            Debug.Log("Menu Closed");
        }
    }

    /// <summary>
    /// Pushes the full news and updates screen.
    /// </summary>
    public void NewsAndUpdateButton()
    {
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.newsAndUpdateScreen);

    }

    /// <summary>
    /// The tab and isGoToLive are set before the listing screen is pushed; after the push, the
    /// controller is switched to the Ongoing tab.
    /// </summary>
    public void TournamentListLiveButton()
    {
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        GameSessionManager.Instance.isGoToLive = true;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        if (listingController != null)
            listingController.SwitchTab(TournamentListingController.TournamentCategory.Ongoing);
    }

    /// <summary>
    /// Same as the live button but with no session flag, and the controller switches to All.
    /// </summary>
    public void TournamentListButton()
    {
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        if (listingController != null)
            listingController.SwitchTab(TournamentListingController.TournamentCategory.All);
    }

    /// <summary>
    /// Marks the Leaderboard tab active and pushes the leaderboard screen.
    /// </summary>
    public void LeaderboardButton()
    {
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Leaderboard;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.leaderBoardScreen);
    }

    /// <summary>
    /// Pushes the recent winners screen.
    /// </summary>
    public void RecentTournamentwinnersListButton()
    {
        Debug.Log("RecentWinners CLicked");
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.recentWinnersScreen);
    }

    /// <summary>
    /// Sets isGoToUpcoming in the session and pushes the tournament listing screen. No controller
    /// tab switch is made here.
    /// </summary>
    public void UpcomingTournamentButton()
    {
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        GameSessionManager.Instance.isGoToUpcoming = true;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
    }

    /// <summary>
    /// Reads user_id straight from top_player_of_month, so the card must have been filled with a
    /// valid player.
    /// </summary>
    public void TopPlayerViewProfileClicked()
    {
        var top = GameData.Instance.getDashboardListingDetails.data;
        GameSessionManager.Instance.otherPlayerProfileId = top.top_player_of_month.user_id;
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.otherPlayerProfileScreen);
    }

    /// <summary>
    /// Pushes the free play home screen.
    /// </summary>
    public void FreePlayClicked()
    {
        if (NavigationDirector.Instance != null)
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
    }

    /// <summary>
    /// Blank or whitespace URLs are ignored; any other URL goes to Application.OpenURL.
    /// </summary>
    private void OpenSponsorURL(string url)
    {
        if (string.IsNullOrWhiteSpace(url))
        {
            return;
        }

        Application.OpenURL(url);
    }

    /// <summary>
    /// Builds the college tournament strip in the same way as the landscape ads, without dots. The
    /// View All button is shown and hidden together with the section. The stepping loop starts only
    /// while the object is active.
    /// </summary>
    public void InitializeCollegeTournament1Detail()
    {
        foreach (Transform child in collegeTournament1BannerContent)
        {
            Destroy(child.gameObject);
        }

        if (collegeTournament1ScrollCoroutine != null)
            StopCoroutine(collegeTournament1ScrollCoroutine);

        currentBannerIndexForCollegeTournament1 = 0;
        // The view is reset before the banners are rebuilt, so the strip always opens on the first
        // one.
        collegeTournament1BannerScrollRect.horizontalNormalizedPosition = 0f; // explicit reset so first visible banner is always #1

        GameData.DashboardDataList dataList = GameData.Instance.getDashboardListingDetails.data;
        if (dataList == null || dataList.is_college_tournaments == null || dataList.is_college_tournaments.Count == 0)
        {
            if (collegeTournament1SectionRoot != null) collegeTournament1SectionRoot.SetActive(false);
            if (viewAllBtnForCollegeTournament1 != null) viewAllBtnForCollegeTournament1.SetActive(false);
            return;
        }

        if (collegeTournament1SectionRoot != null) collegeTournament1SectionRoot.SetActive(true);
        if (viewAllBtnForCollegeTournament1 != null) viewAllBtnForCollegeTournament1.SetActive(true);


        for (int i = 0; i < dataList.is_college_tournaments.Count; i++)
        {
            CreateCollegeTournament1Banner(dataList.is_college_tournaments[i]);
        }

        // Trailing copy of the first banner so the strip can jump back to the start seamlessly.
        if (dataList.is_college_tournaments.Count > 1)
        {
            // With 2 tournaments the strip holds 3 children, and the loop targets 0.5 and then 1.0
            // before jumping back to 0.
            CreateCollegeTournament1Banner(dataList.is_college_tournaments[0]);
        }

        // StartCoroutine cannot run on an inactive object, so the loop only starts while the
        // dashboard is showing.
        if (gameObject.activeInHierarchy)
        {
            collegeTournament1ScrollCoroutine = StartCoroutine(AutoScrollCollegeTournament1());
        }
    }

    /// <summary>
    /// The banner's CollegeTournamentBannerCardUI is added if missing and fills itself from the
    /// tournament data, with this component passed in for callbacks.
    /// </summary>
    void CreateCollegeTournament1Banner(GameData.CollegeTournamentsListData detail)
    {
        GameObject prefabInstance = Instantiate(collegeTournament1BannerPrefab, collegeTournament1BannerContent);
        CollegeTournamentBannerCardUI cardUI = prefabInstance.GetComponent<CollegeTournamentBannerCardUI>();
        if (cardUI == null) cardUI = prefabInstance.AddComponent<CollegeTournamentBannerCardUI>();
        cardUI.Populate(detail, this);
    }

    /// <summary>
    /// Steps the college tournament strip one banner every autoScrollDelayForCollegeTournament1
    /// seconds, sliding over about 1/scrollSpeedForCollegeTournament1 seconds, and jumps back to 0
    /// from the trailing copy.
    /// </summary>
    private IEnumerator AutoScrollCollegeTournament1()
    {
        yield return new WaitForSeconds(1f); // wait UI instantiate fully
        while (true)
        {
            int totalBanners = collegeTournament1BannerContent.childCount;

            if (totalBanners <= 1)
            {
                yield return null;
                continue;
            }

            yield return new WaitForSeconds(autoScrollDelayForCollegeTournament1);

            currentBannerIndexForCollegeTournament1++;

            // Same index-to-fraction step as the landscape strip. For example, index 1 of 3
            // children gives 0.5.
            float targetPos = (float)currentBannerIndexForCollegeTournament1 / (totalBanners - 1);
            float startPos = collegeTournament1BannerScrollRect.horizontalNormalizedPosition;

            float time = 0f;
            while (time < 1f)
            {
                time += Time.deltaTime * scrollSpeedForCollegeTournament1;
                collegeTournament1BannerScrollRect.horizontalNormalizedPosition = Mathf.Lerp(startPos, targetPos, time);
                yield return null;
            }

            collegeTournament1BannerScrollRect.horizontalNormalizedPosition = targetPos;

            // The jump to 0 lands on the first banner, which looks the same as the trailing copy
            // just shown.
            if (currentBannerIndexForCollegeTournament1 >= totalBanners - 1)
            {
                yield return new WaitForEndOfFrame();
                collegeTournament1BannerScrollRect.horizontalNormalizedPosition = 0f;
                currentBannerIndexForCollegeTournament1 = 0;
            }
        }
    }

    /// <summary>
    /// Trims the text and uppercases only its first character, leaving the rest unchanged. For
    /// example, " max speed " becomes "Max speed", and blank or null input gives an empty string.
    /// </summary>
    private string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return string.Empty;
        }

        text = text.Trim();

        // A one-character string is handled separately because Substring(1) would have nothing to
        // return.
        if (text.Length == 1)
        {
            return char.ToUpper(text[0]).ToString();
        }

        return char.ToUpper(text[0]) + text.Substring(1);
    }

    /// <summary>
    /// Shortens a winner name for a narrow card. For example, "Speedy Racer One" (16 characters)
    /// becomes "Speedy", and "Thunderbolting" (14 characters, one word) becomes "Thunderbolt...".
    /// Names of 13 characters or fewer are returned trimmed and unchanged.
    /// </summary>
    public string FormatWinnerDisplayName(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
            return string.Empty;

        // Only a single space is used as the separator, so a name split by other whitespace counts
        // as one word.
        name = name.Trim();

        // Agar <= 13 characters hain → full name same rahega
        if (name.Length <= 13)
            return name;

        // Split by space
        string[] parts = name.Split(' ');

        // Suppose two words hain → first name show karo
        if (parts.Length > 1)
            return parts[0];

        // Single word > 13 → first 11 chars + ...
        return name.Substring(0, 11) + "...";
    }

    /// <summary>
    /// Tries a general invariant-culture parse first, then a list of exact server formats. Blank
    /// input or a value neither can parse gives DateTime.MinValue, and a failed parse is also
    /// logged, so callers should compare against MinValue.
    /// </summary>
    public DateTime ParseServerDate(string dateValue)
    {
        // Blank input returns MinValue without logging an error.
        if (string.IsNullOrWhiteSpace(dateValue))
            return DateTime.MinValue;

        // 1. Try normal parse first
        if (DateTime.TryParse(
            dateValue,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out DateTime parsedDate))
        {
            return parsedDate;
        }

        // 2. Common server formats
        string[] formats =
        {
            "MM/dd/yyyy HH:mm:ss",
            "MM/dd/yyyy hh:mm:ss",
            "yyyy-MM-ddTHH:mm:ss.fffZ",
            "yyyy-MM-ddTHH:mm:ssZ",
            "yyyy-MM-dd HH:mm:ss"
        };

        // Reached only when the general parse fails; the exact formats cover slash dates and a few
        // ISO layouts.
        if (DateTime.TryParseExact(
            dateValue,
            formats,
            CultureInfo.InvariantCulture,
            DateTimeStyles.None,
            out parsedDate))
        {
            return parsedDate;
        }

        // 3. Failed
        Debug.LogError("Failed to parse date: " + dateValue);

        // MinValue marks a failed parse, in the same way TournamentTimeFormatter.ParseIsoToUtc
        // results are checked against it in CheckForCheckInFlowSetup.
        return DateTime.MinValue;
    }
}
