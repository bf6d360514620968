/*
 * Drives one tournament listing card. SetupTournamentPrefabData binds a tournament item to the
 * card, resets a server-clock context from the item's current_time, loads the banner, starts an
 * async check that decides whether the download-asset button shows, and paints the card once.
 * After that, Update advances the clock with unscaled time and about once a second re-evaluates
 * the status tags, the registration, check-in and rejoin panels and the timer text, and may hide
 * the download button. Online tournaments are evaluated through BuildContext and
 * TournamentFeatureLogic.Evaluate; offline ones use only joining status and the registration
 * window. Click handlers copy the bound tournament into GameSessionManager before they open a
 * popup or push a screen.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// One instance per listing card. currentItemContext stays null until SetupTournamentPrefabData
/// runs, and Update does nothing until then, so the card can be rebound to another tournament at
/// any time without rewiring its buttons.
/// </summary>
public class TournamentListingUIScript : MonoBehaviour {
    [Header("Main Content Panels")]
    [SerializeField] private Image bannerImage;
    public TextMeshProUGUI trackNameText;
    public GameObject viewResultButtonLeft;

    [SerializeField] private GameObject parentPanelOne;

    /// <summary>
    /// SetActivePanels turns on the first-panel object whose value matches and turns off all the
    /// others, so None hides every first-panel chip and button.
    /// </summary>
    private enum ParentOneSubState {
        NotifyMe, Register, RegistrationClosed, Pending,
        Approved, Declined, PastTournament, Rejoin, MatchStarted, None
    }
    /// <summary>
    /// Chosen separately from ParentOneSubState; only CheckIn shows checkInObject, and only for
    /// online tournaments.
    /// </summary>
    private enum ParentTwoSubState { CheckIn, None }

    [Header("Parent Text Fields Group")]
    [SerializeField] private TournamentFieldsGroup parentOneFields;

    [Serializable]
    public class TournamentFieldsGroup {
        public TextMeshProUGUI tournamentNameText;
        public TextMeshProUGUI prizePoolText;
        public TextMeshProUGUI startDateText;
        public TextMeshProUGUI endDateText;
        public GameObject favouriteIcon;
        public GameObject favouriteHighlightIcon;
    }

    [Header("Parent Panel 1 UI Containers")]
    [SerializeField] private GameObject registerButton;
    [SerializeField] private GameObject notifyMeButton;
    [SerializeField] private GameObject registrationClosedButton;
    [SerializeField] private GameObject pendingButton;
    [SerializeField] private GameObject approvedButton;
    [SerializeField] private GameObject declinedButton;
    [SerializeField] private GameObject rejoinButtonObject;
    [SerializeField] private GameObject matchStartedChipObject;

    [Header("Parent Panel 2 UI Containers")]
    [SerializeField] private GameObject checkInObject;

    [Header("Status Tag Indicators")]
    [SerializeField] private GameObject upcomingTagObject;
    [SerializeField] private GameObject ongoingTagObject;
    [SerializeField] private GameObject completedTagObject;

    [Header("🎯 Separate Clickable Button Component References")]
    [SerializeField] private Button registerBtnRef;
    [SerializeField] private Button notifyMeBtnRef;
    [SerializeField] private Button checkInBtnRef;
    [SerializeField] private Button rejoinBtnRef;

    [Header("Window Mode/Standard Match Timer Text Ref")]
    [SerializeField] private TextMeshProUGUI windowModeTimerText;
    [SerializeField] private GameObject startTimerText;

    [Header("🎯 Download Asset Button")]
    [SerializeField] private Button downloadAssetButton;

    public Sprite soloPlayerIcon, teamPlayerIcon;

    public GameData.TournamentDataItem currentItemContext;
    public TournamentListingController tournamentListingController;
    public TMP_FontAsset notoSansFont;
    /// <summary>
    /// Local copy of the bound item's is_favorite; the favourite handlers update both this and the
    /// item before calling the API.
    /// </summary>
    private bool isFavourite;
    /// <summary>
    /// Counts down in unscaled seconds; when it reaches zero it is reset to UI_REFRESH_INTERVAL and
    /// the card is repainted.
    /// </summary>
    private float uiRefreshTimer;
    private const float UI_REFRESH_INTERVAL = 1.0f;
    /// <summary>
    /// Reset from the server-supplied current_time on each bind and ticked every frame, so every
    /// "now" comparison in this class uses server time rather than the device clock.
    /// </summary>
    private readonly ServerTimeContext serverTime = new ServerTimeContext();

    /// <summary>
    /// Listeners are added once. Each handler reads currentItemContext when clicked, so rebinding
    /// the card needs no new wiring. viewResultButtonLeft and both favourite icons must carry a
    /// Button component for these calls to succeed.
    /// </summary>
    void Start()
    {
        if (registerBtnRef != null) {
            registerBtnRef.onClick.AddListener(OnRegisterButtonClicked);
        }

        if (notifyMeBtnRef != null) {
            notifyMeBtnRef.onClick.AddListener(OnNotifyMeButtonClicked);
        }

        if (checkInBtnRef != null) {
            checkInBtnRef.onClick.AddListener(OnCheckInButtonClicked);
        }

        if (viewResultButtonLeft != null) {
            viewResultButtonLeft.GetComponent<Button>().onClick.AddListener(OnViewResultButtonClicked);
        }

        if (rejoinBtnRef != null) {
            rejoinBtnRef.onClick.AddListener(OnRejoinButtonClicked);
        }

        if (parentOneFields.favouriteIcon != null) {
            parentOneFields.favouriteIcon.GetComponent<Button>().onClick.AddListener(AddFavourite);
        }

        if (parentOneFields.favouriteHighlightIcon != null) {
            parentOneFields.favouriteHighlightIcon.GetComponent<Button>().onClick.AddListener(RemoveFavourite);
        }
    }

    private void Awake()
    {
        // Found here so it is ready before Start; SetupTournamentPrefabData looks again if it is
        // still null when data arrives.
        tournamentListingController = FindAnyObjectByType<TournamentListingController>();
    }

    void Update()
    {
        // Unscaled time keeps the server clock and the refresh cadence running even when
        // Time.timeScale is zero.
        if (currentItemContext != null)
        {
            serverTime.Tick(Time.unscaledDeltaTime);
            uiRefreshTimer -= Time.unscaledDeltaTime;
            // At 60 frames per second this branch runs roughly once every 60 frames. The repaint
            // re-evaluates tags and panels from the advanced server time without any new data from
            // the server.
            if (uiRefreshTimer <= 0f)
            {
                uiRefreshTimer = UI_REFRESH_INTERVAL;
                RefreshTournamentUI();
                RefreshDownloadButtonTimeGate();
            }
        }
    }

    /// <summary>
    /// The font and its shared material are set before the text so the prize string renders with
    /// that font. ForceMeshUpdate rebuilds the text mesh at once instead of at the next canvas
    /// rebuild. If the font is missing, an error is logged but the text is still set.
    /// </summary>
    public void UpdatePrize(string prize)
    {
        if (notoSansFont != null)
        {
            parentOneFields.prizePoolText.font = notoSansFont;
            parentOneFields.prizePoolText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }

        parentOneFields.prizePoolText.text = prize;
        parentOneFields.prizePoolText.ForceMeshUpdate();
    }

    /// <summary>
    /// Grey text goes with a non-interactable button and black with an interactable one; when
    /// checkInBtnRef is null neither the state nor the colour changes.
    /// </summary>
    private void SetCheckInButtonState(bool isEnabled)
    {
        if (checkInBtnRef != null)
        {
            checkInBtnRef.interactable = isEnabled;
        }

        TextMeshProUGUI buttonText = checkInBtnRef != null ? checkInBtnRef.GetComponentInChildren<TextMeshProUGUI>() : null;
        if (buttonText != null)
        {
            buttonText.color = isEnabled ? Color.black : Color.grey;
        }
    }

    /// <summary>
    /// Decides offline mode in this order: the bound item's own mode; then the entry with the same
    /// id in GameData's tournament list; then whether any entry in that list is offline; then the
    /// controller's current category; otherwise false. Each mode comparison is lower-cased and
    /// trimmed, so " Offline " counts as offline.
    /// </summary>
    private bool IsOfflineTournament()
    {
        if (currentItemContext != null && !string.IsNullOrEmpty(currentItemContext.mode))
        {
            return currentItemContext.mode.ToLower().Trim() == "offline";
        }

        GameData instance = GameData.Instance;

        if (instance != null && instance.currentTournamentsData != null && instance.currentTournamentsData.data != null && instance.currentTournamentsData.data.tournament_data != null)
        {
            if (currentItemContext != null)
            {
                // An entry with a matching id settles the answer even when its mode is empty, and
                // the result is then false.
                foreach (var t in instance.currentTournamentsData.data.tournament_data)
                {
                    if (t != null && !string.IsNullOrEmpty(t.id) && !string.IsNullOrEmpty(currentItemContext.id) && t.id == currentItemContext.id)
                    {
                        return !string.IsNullOrEmpty(t.mode) && t.mode.ToLower().Trim() == "offline";
                    }
                }
            }

            // Reached only when no entry matched by id. A single offline entry anywhere in the
            // list makes this card offline.
            foreach (var t in instance.currentTournamentsData.data.tournament_data)
            {
                if (t != null && !string.IsNullOrEmpty(t.mode) && t.mode.ToLower().Trim() == "offline")
                {
                    return true;
                }
            }
        }

        if (tournamentListingController != null)
        {
            // Used only when GameData or its tournament list is unavailable, or the list gave no
            // answer.
            return tournamentListingController.currentCategory == TournamentListingController.TournamentCategory.Offline;
        }

        return false;
    }

    /// <summary>
    /// Prefers the live match's track, then the cached track, then the tournament's own track. The
    /// null-conditional accesses yield a pair of nulls when the item has no track.
    /// </summary>
    private (string trackId, string trackVersion) ResolveTrackIdAndVersion(GameData.TournamentDataItem itemData)
    {
        GameData.liveTournamentMatchestItem liveMatch = null;
        if (GameData.Instance.currentTournamentsData?.data?.live_tournament_matches != null)
        {
            liveMatch = GameData.Instance.currentTournamentsData.data.live_tournament_matches.Find(x => x != null && x.tournament_id == itemData.id);
        }

        if (liveMatch != null)
        {
            // The live match is remembered together with its end time, so the same track and end
            // time can still be found after the match drops out of live_tournament_matches.
            // Without end_at nothing is cached, but the live track is still returned.
            if (!string.IsNullOrEmpty(liveMatch.end_at))
            {
                TournamentLiveMatchCache.Remember(itemData.id, liveMatch.track_id, liveMatch.track_version, TournamentTimeFormatter.ParseIsoToUtc(liveMatch.end_at));
            }
            return (liveMatch.track_id, liveMatch.track_version);
        }

        if (TournamentLiveMatchCache.TryGetTrack(itemData.id, out string cachedId, out string cachedVer))
        {
            return (cachedId, cachedVer);
        }

        return (itemData.track?.id, itemData.track?.version);
    }

    /// <summary>
    /// A live entry is authoritative: without end_at it counts as not ended. With no live entry,
    /// the answer comes from whatever TournamentLiveMatchCache recorded earlier.
    /// </summary>
    private bool HasLiveMatchEnded(GameData.TournamentDataItem itemData)
    {
        GameData.liveTournamentMatchestItem liveMatch = null;
        if (GameData.Instance.currentTournamentsData?.data?.live_tournament_matches != null)
        {
            liveMatch = GameData.Instance.currentTournamentsData.data.live_tournament_matches.Find(x => x != null && x.tournament_id == itemData.id);
        }

        if (liveMatch != null)
        {
            return !string.IsNullOrEmpty(liveMatch.end_at) && serverTime.NowUtc > TournamentTimeFormatter.ParseIsoToUtc(liveMatch.end_at);
        }

        return TournamentLiveMatchCache.HasKnownMatchEnded(itemData.id, serverTime.NowUtc);
    }

    /// <summary>
    /// True while a live entry exists, or while the cache holds any record for this tournament, so
    /// a match that has left the live list still counts as scheduled.
    /// </summary>
    private bool HasScheduledMatch(GameData.TournamentDataItem itemData)
    {
        bool inLive = GameData.Instance.currentTournamentsData?.data?.live_tournament_matches != null &&
                      GameData.Instance.currentTournamentsData.data.live_tournament_matches.Exists(x => x != null && x.tournament_id == itemData.id);

        return inLive || TournamentLiveMatchCache.HasAnyRecord(itemData.id);
    }

    /// <summary>
    /// Can only hide the button; showing it is decided once per bind by the coroutine. For example,
    /// with end_datetime at 10:00 and server time 10:00:01, the button is hidden. An already hidden
    /// button is left alone.
    /// </summary>
    private void RefreshDownloadButtonTimeGate()
    {
        if (downloadAssetButton == null || !downloadAssetButton.gameObject.activeSelf || currentItemContext == null)
        {
            return;
        }

        bool pastTournamentEnd = !string.IsNullOrEmpty(currentItemContext.end_datetime) &&
            serverTime.NowUtc > TournamentTimeFormatter.ParseIsoToUtc(currentItemContext.end_datetime);

        if (pastTournamentEnd || HasLiveMatchEnded(currentItemContext))
        {
            downloadAssetButton.gameObject.SetActive(false);
        }
    }

    public void SetupTournamentPrefabData(GameData.TournamentDataItem itemData)
    {
        // Awake may have found nothing, or this may run before Awake on a freshly instantiated
        // card.
        if (tournamentListingController == null)
        {
            tournamentListingController = FindAnyObjectByType<TournamentListingController>();
        }

        // Must be set before the coroutine starts, because the coroutine compares against it to
        // detect that the card was rebound while it waited.
        currentItemContext = itemData;
        // A random phase in [0, 1) seconds spreads the refreshes of many cards over different
        // frames instead of firing them all together.
        uiRefreshTimer = UnityEngine.Random.Range(0f, UI_REFRESH_INTERVAL);

        if (tournamentListingController != null)
        {
            // The favourite state is applied only when a controller was found; otherwise the icons
            // keep their previous state.
            this.isFavourite = itemData.is_favorite;
            UpdateFavouriteUI();
        }

        // Reset before the coroutine and RefreshTournamentUI so their first time checks already
        // use the new server time.
        serverTime.Reset(itemData.current_time);

        UpdateCommonUIElements(itemData);

        if (downloadAssetButton != null)
        {
            bool isOffline = IsOfflineTournament();
            if (isOffline)
            {
                // Listeners are cleared too, so a card reused from an online tournament cannot
                // start a download for the wrong item.
                downloadAssetButton.onClick.RemoveAllListeners();
                downloadAssetButton.gameObject.SetActive(false);
            }
            else
            {
                // Resolved now, so the download click uses this track even if the live match list
                // changes later.
                var trackInfo = ResolveTrackIdAndVersion(itemData);
                string trackID = trackInfo.trackId;
                string trackVersion = trackInfo.trackVersion;
                StartCoroutine(RefreshDownloadAssetButtonAsync(itemData, trackID, trackVersion));
            }
        }

        RefreshTournamentUI();

        Debug.Log($"Tournament : {itemData.name} | ID : {itemData.id} | IsFavourite : {tournamentListingController.favouriteTournamentIds.Contains(itemData.id)}");
    }

    /// <summary>
    /// Waits for the database version check, then gives up if the component was destroyed (Unity's
    /// overloaded == makes a destroyed component equal null), if the button is gone, or if the card
    /// was rebound to another item in the meantime. Otherwise it decides visibility and rebinds the
    /// click handler.
    /// </summary>
    private IEnumerator RefreshDownloadAssetButtonAsync(GameData.TournamentDataItem itemData, string trackID, string trackVersion)
    {
        bool isUpToDate = false;

        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(
            itemData.id,
            itemData.tournament_version,
            trackID,
            trackVersion,
            result => isUpToDate = result);

        if (this == null || downloadAssetButton == null || currentItemContext != itemData)
        {
            yield break;
        }

        bool showButton;
        bool isRegistrationApproved = TournamentStatusParser.ParseRegistrationStatus(itemData.joining_status) == RegistrationStatus.Approved;

        bool withinRegistrationPeriod = !registrationClosedButton.activeSelf &&
                                         !string.IsNullOrEmpty(itemData.registration_end_date) &&
                                         serverTime.NowUtc <= TournamentTimeFormatter.ParseIsoToUtc(itemData.registration_end_date);

        bool isPastTournament = !string.IsNullOrEmpty(itemData.end_datetime) &&
                                 serverTime.NowUtc > TournamentTimeFormatter.ParseIsoToUtc(itemData.end_datetime);

        bool liveMatchEnded = HasLiveMatchEnded(itemData);
        bool matchScheduled = HasScheduledMatch(itemData);

        // All five conditions must hold. For example, an approved registration with a scheduled
        // match and a locally outdated version before the tournament end shows the button; if the
        // database reports it up to date, the button is hidden.
        showButton = matchScheduled && !isUpToDate &&
                     isRegistrationApproved &&
                     !isPastTournament &&
                     !liveMatchEnded;

        downloadAssetButton.gameObject.SetActive(showButton);

        // Clearing first keeps repeated binds from stacking handlers. The lambda captures this
        // run's item and track values, not the card's later state.
        downloadAssetButton.onClick.RemoveAllListeners();
        downloadAssetButton.onClick.AddListener(delegate () {
            OnDownloadAssetButtonClicked(itemData.id, itemData.tournament_version, trackID, trackVersion);
            Debug.Log($"📥 Download Asset Button Clicked - Tournament ID: {itemData.id}, Version: {itemData.tournament_version}");
        });
    }

    /// <summary>
    /// Handles Download Asset button click - configures GameSessionManager with download asset data
    /// and navigates to the download assets screen
    /// </summary>
    private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        GameSessionManager.Instance.downloadAssetNavigationSource = "TournamentListing";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        // Free-play fields are cleared so the download screen treats this as a tournament download
        // rather than a leftover free-play request.
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";

        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;

        GameSessionManager.Instance.tournamentID = tournamentID;

        Debug.Log($"📱 [SingleTournamentDetailScreenUIScript] Navigating to download assets screen for tournament {tournamentID}");

        // Without a NavigationDirector the session fields are still written, but no screen is
        // pushed.
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    private void UpdateFavouriteUI()
    {
        // Plain icon when not a favourite, highlighted icon when it is; the plain icon adds a
        // favourite and the highlighted one removes it.
        if (parentOneFields.favouriteIcon != null) parentOneFields.favouriteIcon.SetActive(!isFavourite);
        if (parentOneFields.favouriteHighlightIcon != null) parentOneFields.favouriteHighlightIcon.SetActive(isFavourite);

        if (parentOneFields.favouriteIcon != null) parentOneFields.favouriteIcon.SetActive(!isFavourite);
        if (parentOneFields.favouriteHighlightIcon != null) parentOneFields.favouriteHighlightIcon.SetActive(isFavourite);
    }

    private void UpdateCommonUIElements(GameData.TournamentDataItem itemData)
    {
        // Nothing is downloaded when the image, the downloader or the URL is missing, so a reused
        // card keeps its previous banner in that case.
        if (bannerImage != null && ImageDownloader.Instance != null)
        {
            if (!string.IsNullOrEmpty(itemData.banner_image))
            {
                ImageDownloader.Instance.DownloadImage(itemData.banner_image, bannerImage);
            }
        }
    }

    /// <summary>
    /// Snapshots the registration and tournament times and the server "now" for
    /// TournamentFeatureLogic. Match-specific fields stay at their defaults unless a live match
    /// exists.
    /// </summary>
    private TournamentFeatureContext BuildContext(GameData.TournamentDataItem item, GameData.liveTournamentMatchestItem liveMatch)
    {
        var ctx = new TournamentFeatureContext
        {
            TournamentId = item.id,
            RegistrationStatus = TournamentStatusParser.ParseRegistrationStatus(item.joining_status),
            RegistrationStartUtc = TournamentTimeFormatter.ParseIsoToUtc(item.registration_start_date),
            RegistrationEndUtc = TournamentTimeFormatter.ParseIsoToUtc(item.registration_end_date),
            TournamentStartUtc = TournamentTimeFormatter.ParseIsoToUtc(item.start_datetime),
            TournamentEndUtc = TournamentTimeFormatter.ParseIsoToUtc(item.end_datetime),
            NowUtc = serverTime.NowUtc,
            HasLiveMatch = liveMatch != null
        };

        if (liveMatch != null)
        {
            ctx.StageType = TournamentStatusParser.ParseStageType(liveMatch.stage_type, item.is_time_trial, item.is_window_mode);
            ctx.MatchStatus = TournamentStatusParser.ParseMatchStatus(liveMatch.status);
            ctx.ReadyStatus = TournamentStatusParser.ParseReadyStatus(liveMatch.ready_status);
            ctx.GamePlayStatus = TournamentStatusParser.ParseGamePlayStatus(liveMatch.game_play_status);
            ctx.MatchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(liveMatch.start_at);
            ctx.MatchEndUtc = TournamentTimeFormatter.ParseIsoToUtc(liveMatch.end_at);
            // Non-positive server values fall back to 5 and 2; for example, countdown_start_at of
            // 0 gives CountdownMinutes 5, and check_in_buffer of 3 stays 3.
            ctx.CountdownMinutes = liveMatch.countdown_start_at > 0 ? liveMatch.countdown_start_at : 5;
            ctx.BufferMinutes = liveMatch.check_in_buffer > 0 ? liveMatch.check_in_buffer : 2;
        }

        return ctx;
    }

    /// <summary>
    /// Two parses of the same strings: the IST values feed only the displayed dates, and the UTC
    /// values feed every time comparison.
    /// </summary>
    private void RefreshTournamentUI()
    {
        if (currentItemContext == null) return;

        DateTime tourStartIst = DateTimeHelper.ParseISOStringToIST(currentItemContext.start_datetime);
        DateTime tourEndIst = DateTimeHelper.ParseISOStringToIST(currentItemContext.end_datetime);
        DateTime tourStartUtc = TournamentTimeFormatter.ParseIsoToUtc(currentItemContext.start_datetime);
        DateTime tourEndUtc = TournamentTimeFormatter.ParseIsoToUtc(currentItemContext.end_datetime);

        bool isOffline = IsOfflineTournament();

        // The offline path hides both timer objects, disables check-in and returns before any
        // live-match evaluation.
        if (isOffline)
        {
            if (windowModeTimerText != null) windowModeTimerText.gameObject.SetActive(false);
            if (startTimerText != null) startTimerText.SetActive(false);

            SetCheckInButtonState(false);
            ApplyTimelineTags(tourStartUtc, tourEndUtc);
            ApplyOfflineTournamentUI(currentItemContext, tourStartIst, tourEndIst);
            return;
        }

        ApplyTimelineTags(tourStartUtc, tourEndUtc);

        var liveMatch = GetLiveTournamentMatch(currentItemContext.id);
        var ctx = BuildContext(currentItemContext, liveMatch);
        // The evaluated state decides which panel, chip, timer and interactivity apply; the fields
        // are populated before that state is applied.
        TournamentUIState state = TournamentFeatureLogic.Evaluate(ctx);

        PopulateTextAndFieldsGroup(parentOneFields, currentItemContext, tourStartIst, tourEndIst);

        ApplyTournamentUIState(state);
    }

    /// <summary>
    /// All three tags are cleared first so exactly one ends up visible. Both start and end are
    /// inclusive for "ongoing": with start 10:00 and end 12:00, 12:00 is ongoing and 12:00:01 is
    /// completed. SetActivePanels, which runs afterwards, sets viewResultButtonLeft again.
    /// </summary>
    private void ApplyTimelineTags(DateTime tourStartUtc, DateTime tourEndUtc)
    {
        if (upcomingTagObject != null) upcomingTagObject.SetActive(false);
        if (ongoingTagObject != null) ongoingTagObject.SetActive(false);
        if (completedTagObject != null) completedTagObject.SetActive(false);

        DateTime currentUtc = serverTime.NowUtc;

        if (currentUtc > tourEndUtc)
        {
            if (completedTagObject != null) completedTagObject.SetActive(true);
            if (viewResultButtonLeft != null) viewResultButtonLeft.SetActive(false);
        }
        else if (currentUtc >= tourStartUtc)
        {
            if (ongoingTagObject != null) ongoingTagObject.SetActive(true);
            if (viewResultButtonLeft != null) viewResultButtonLeft.SetActive(true);
        }
        else
        {
            if (upcomingTagObject != null) upcomingTagObject.SetActive(true);
            if (viewResultButtonLeft != null) viewResultButtonLeft.SetActive(true);
        }
    }

    /// <summary>
    /// A known joining status decides the chip directly. Otherwise the registration window decides:
    /// at or after its end the card shows closed, before its start it shows Notify Me, and in
    /// between it shows Register. For example, with the window ending at 18:00, a server time of
    /// exactly 18:00 already shows closed.
    /// </summary>
    private void ApplyOfflineTournamentUI(GameData.TournamentDataItem item, DateTime tourStartIst, DateTime tourEndIst)
    {
        PopulateTextAndFieldsGroup(parentOneFields, item, tourStartIst, tourEndIst);

        var regStatus = TournamentStatusParser.ParseRegistrationStatus(item.joining_status);

        switch (regStatus)
        {
            case RegistrationStatus.Pending:
                SetActivePanels(ParentOneSubState.Pending, ParentTwoSubState.None);
                break;
            case RegistrationStatus.Approved:
                SetActivePanels(ParentOneSubState.Approved, ParentTwoSubState.None);
                break;
            case RegistrationStatus.Rejected:
                SetActivePanels(ParentOneSubState.Declined, ParentTwoSubState.None);
                break;
            default:
                DateTime regStartUtc = TournamentTimeFormatter.ParseIsoToUtc(item.registration_start_date);
                DateTime regEndUtc = TournamentTimeFormatter.ParseIsoToUtc(item.registration_end_date);
                DateTime nowUtc = serverTime.NowUtc;

                if (nowUtc >= regEndUtc) SetActivePanels(ParentOneSubState.RegistrationClosed, ParentTwoSubState.None);
                else if (nowUtc < regStartUtc) SetActivePanels(ParentOneSubState.NotifyMe, ParentTwoSubState.None);
                else SetActivePanels(ParentOneSubState.Register, ParentTwoSubState.None);
                break;
        }
    }

    /// <summary>
    /// Priority order is completed, then rejoin, then check-in, then match started, then the
    /// registration chip. Choosing check-in leaves the first panel at None, so its buttons are all
    /// hidden while check-in shows.
    /// </summary>
    private void ApplyTournamentUIState(TournamentUIState state)
    {
        ParentOneSubState p1State = ParentOneSubState.None;
        ParentTwoSubState p2State = ParentTwoSubState.None;

        if (state.IsTournamentCompleted)
        {
            p1State = ParentOneSubState.PastTournament;
        }
        else if (state.ShowRejoin)
        {
            p1State = ParentOneSubState.Rejoin;
        }
        else if (state.ShowCheckIn)
        {
            p2State = ParentTwoSubState.CheckIn;
        }
        else if (state.ShowMatchStartedText)
        {
            p1State = ParentOneSubState.MatchStarted;
        }
        else
        {
            switch (state.Chip)
            {
                case TournamentChip.Pending: p1State = ParentOneSubState.Pending; break;
                case TournamentChip.Approved: p1State = ParentOneSubState.Approved; break;
                case TournamentChip.Rejected: p1State = ParentOneSubState.Declined; break;
                case TournamentChip.RegOpen: p1State = ParentOneSubState.Register; break;
                case TournamentChip.RegClosed: p1State = ParentOneSubState.RegistrationClosed; break;
                // Any other chip shows Notify Me only when that is the primary action; otherwise
                // no first-panel button is shown.
                default: p1State = state.PrimaryAction == TournamentPrimaryAction.NotifyMe ? ParentOneSubState.NotifyMe : ParentOneSubState.None; break;
            }
        }

        SetActivePanels(p1State, p2State);

        // The check-in button is interactable only when check-in was chosen and the state allows
        // it, so it is disabled whenever check-in is hidden.
        SetCheckInButtonState(p2State == ParentTwoSubState.CheckIn && state.CheckInInteractable);

        if (rejoinBtnRef != null) rejoinBtnRef.interactable = state.RejoinInteractable;

        ApplyLiveMatchTimerText(state);
    }

    /// <summary>
    /// The timer shows for "match started" or for one of the three countdown kinds, and is always
    /// hidden while rejoin is offered. A threshold countdown uses a slightly smaller font, and a
    /// buffer countdown is drawn in red.
    /// </summary>
    private void ApplyLiveMatchTimerText(TournamentUIState state)
    {
        if (windowModeTimerText == null) return;

        bool showTimer = state.ShowMatchStartedText || (state.ShowTimerText &&
            (state.TimerKind == TimerTextKind.MatchCountdown ||
             state.TimerKind == TimerTextKind.BufferCountdown ||
             state.TimerKind == TimerTextKind.ThresholdCountdown));

        if (!showTimer || state.ShowRejoin)
        {
            windowModeTimerText.gameObject.SetActive(false);
            if (startTimerText != null) startTimerText.SetActive(false);
            return;
        }

        windowModeTimerText.gameObject.SetActive(true);

        if (state.ShowMatchStartedText)
        {
            if (startTimerText != null) startTimerText.SetActive(false);
            windowModeTimerText.fontSize = 35;
            windowModeTimerText.text = "MATCH STARTED";
            windowModeTimerText.color = Color.green;
            return;
        }

        if (startTimerText != null) startTimerText.SetActive(true);
        windowModeTimerText.fontSize = state.TimerKind == TimerTextKind.ThresholdCountdown ? 32 : 35;
        windowModeTimerText.color = state.TimerKind == TimerTextKind.BufferCountdown ? Color.red : Color.white;

        TimeSpan remaining = state.TimerRemaining;

        // More than a day away (86400 seconds) shows the local target time as a date instead of a
        // clock. For example, 25 hours remaining gives 90000 seconds and a date, while exactly 24
        // hours still shows a clock.
        if (remaining.TotalSeconds > 86400)
        {
            windowModeTimerText.text = serverTime.NowUtc.Add(remaining).ToLocalTime().ToString("dd MMM yyyy hh:mm tt");
        }
        else
        {
            windowModeTimerText.text = TournamentTimeFormatter.FormatClock(remaining);
        }
    }

    private string FormatBestLapTime(float lapTimeSeconds)
    {
        var ts = TimeSpan.FromSeconds(lapTimeSeconds);
        return $"{ts.Minutes:00}:{ts.Seconds:00}:{ts.Milliseconds:000}";
    }

    /// <summary>
    /// Dates equal to DateTime.MinValue show "--", and a null format_type shows "N/A". The prize is
    /// written through UpdatePrize so the font swap also applies here.
    /// </summary>
    private void PopulateTextAndFieldsGroup(TournamentFieldsGroup targetFields, GameData.TournamentDataItem itemData, DateTime startDateTime, DateTime endDateTime)
    {
        if (targetFields == null) return;

        if (targetFields.tournamentNameText != null)
            targetFields.tournamentNameText.text = itemData.name;

        if (targetFields.prizePoolText != null)
            UpdatePrize(itemData.first_prize);

        if (trackNameText != null)
        {
            trackNameText.text = itemData.format_type != null ? itemData.format_type : "N/A";
        }

        if (targetFields.startDateText != null)
            targetFields.startDateText.text = startDateTime != DateTime.MinValue ? startDateTime.ToString("dd MMM yyyy") : "--";

        if (targetFields.endDateText != null)
            targetFields.endDateText.text = endDateTime != DateTime.MinValue ? endDateTime.ToString("dd MMM yyyy") : "--";
    }

    /// <summary>
    /// Every object is set by comparison rather than only being switched on, so the previous state
    /// is always cleared. Panel one itself always stays visible.
    /// </summary>
    private void SetActivePanels(ParentOneSubState p1State, ParentTwoSubState p2State)
    {
        if (parentPanelOne != null) parentPanelOne.SetActive(true);

        if (registerButton != null) registerButton.SetActive(p1State == ParentOneSubState.Register);
        if (notifyMeButton != null) notifyMeButton.SetActive(p1State == ParentOneSubState.NotifyMe);
        if (viewResultButtonLeft != null) viewResultButtonLeft.SetActive(p1State == ParentOneSubState.PastTournament);
        if (registrationClosedButton != null) registrationClosedButton.SetActive(p1State == ParentOneSubState.RegistrationClosed);

        // While the download button is visible it takes the place of the pending, approved and
        // declined chips.
        bool hasDownloadButton = downloadAssetButton != null && downloadAssetButton.gameObject.activeSelf;
        if (pendingButton != null) pendingButton.SetActive(!hasDownloadButton && p1State == ParentOneSubState.Pending);
        if (approvedButton != null) approvedButton.SetActive(!hasDownloadButton && p1State == ParentOneSubState.Approved);
        if (declinedButton != null) declinedButton.SetActive(!hasDownloadButton && p1State == ParentOneSubState.Declined);

        if (rejoinButtonObject != null) rejoinButtonObject.SetActive(p1State == ParentOneSubState.Rejoin);
        if (matchStartedChipObject != null) matchStartedChipObject.SetActive(p1State == ParentOneSubState.MatchStarted);

        if (checkInObject != null)
        {
            viewResultButtonLeft.SetActive(true);
            checkInObject.SetActive(p2State == ParentTwoSubState.CheckIn && !IsOfflineTournament());
        }

        // Offline tournaments never show rejoin or match-started, whatever state was requested.
        if (IsOfflineTournament())
        {
            if (rejoinButtonObject != null) rejoinButtonObject.SetActive(false);
            if (matchStartedChipObject != null) matchStartedChipObject.SetActive(false);
        }
    }

    private ParentOneSubState GetJoinStatusPanelState(string joiningStatus)
    {
        switch (joiningStatus)
        {
            case "pending": return ParentOneSubState.Pending;
            case "approved": return ParentOneSubState.Approved;
            case "declined": return ParentOneSubState.Declined;
            default: return ParentOneSubState.None;
        }
    }

    /// <summary>
    /// Session data is stored before routing. Time-trial and window stages open the proceed-to-play
    /// popup. Other stages, or no live match at all, run the rejoin coroutine on this component, so
    /// it stops if the card is destroyed.
    /// </summary>
    private void OnRejoinButtonClicked()
    {
        if (IsOfflineTournament())
        {
            Debug.Log("[TournamentListingUI] Offline tournament: rejoin flow disabled.");
            return;
        }

        GameSessionManager.Instance.gameSourceScreen = "TournamentListingScreen";
        StoreSelectedTournamentId();

        Debug.Log("[TournamentListingUI] Rejoin Button Clicked!");

        var liveMatch = GetLiveTournamentMatch(currentItemContext.id);
        if (liveMatch != null)
        {
            string stageTypeNormalized = liveMatch.stage_type?.ToLower().Trim() ?? "";
            Debug.Log($"[TournamentListingUI] Rejoin - Tournament: {currentItemContext.name}, StageType: {stageTypeNormalized}");
            if (stageTypeNormalized == "time_trial" || stageTypeNormalized == "window")
            {
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.proceedToPlay);
                return;
            }
        }
        StartCoroutine(TournamentRejoinService.RejoinFlow(this));
    }

    /// <summary>
    /// When the internet guard returns false, nothing changes; the method passes itself to the
    /// guard. The item and the icons are updated before the API call, without waiting for its
    /// result.
    /// </summary>
    private void AddFavourite()
    {
        if (!UiManager.Instance.GuardInternetConnection(AddFavourite)) return;
        if (currentItemContext == null) return;

        isFavourite = true;
        currentItemContext.is_favorite = true;
        UpdateFavouriteUI();

        MyFavouriteAPI.Instance.APIforMyFavouriteTournament(GameSessionManager.Instance.userID, currentItemContext.id, true);
    }

    private void RemoveFavourite()
    {
        if (!UiManager.Instance.GuardInternetConnection(RemoveFavourite)) return;
        if (currentItemContext == null) return;

        isFavourite = false;
        currentItemContext.is_favorite = false;
        UpdateFavouriteUI();

        MyFavouriteAPI.Instance.APIforMyFavouriteTournament(GameSessionManager.Instance.userID, currentItemContext.id, false);
        Debug.Log($"Removed Favourite : {currentItemContext.name}");
    }

    /// <summary>
    /// The format comparison is case-sensitive. "team" shows the restriction popup with the
    /// tournament title; "solo" stores the session and opens a registration popup; any other value,
    /// including null, shows the restriction popup without changing its title.
    /// </summary>
    private void OnRegisterButtonClicked()
    {
        if (currentItemContext.format_type == "team")
        {
            tournamentListingController.teamTournamentTitleText.text = currentItemContext.name;
            tournamentListingController.teamRegisterRestrictPopup.SetActive(true);
        }
        else if (currentItemContext.format_type == "solo")
        {
            StoreSelectedTournamentId();

            GameSessionManager.Instance.isCarsAndDriverListInitial = false;
            GameSessionManager.Instance.downloadAssetNavigationSource = "TournamentListing";
            GameSessionManager.Instance.downloadAssetTournamentID = currentItemContext.id;
            GameSessionManager.Instance.downloadAssetTournamentVersion = currentItemContext.tournament_version;
            GameSessionManager.Instance.downloadAssetFreePlayID = "";
            GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
            GameSessionManager.Instance.tournamentID = currentItemContext.id;
            Debug.Log($"[TournamentListingUI] Register button clicked - Stored tournament data for ID: {currentItemContext.id}, Version: {currentItemContext.tournament_version}");

            // Non-college tournaments clear the college fields to null so values from an earlier
            // card do not carry over.
            if (currentItemContext.is_college == true)
            {
                GameSessionManager.Instance.collegeID = currentItemContext.college_id;
                GameSessionManager.Instance.collegeName = currentItemContext.college_name;
            }
            else
            {
                GameSessionManager.Instance.collegeID = null;
                GameSessionManager.Instance.collegeName = null;
            }

            if (NavigationDirector.Instance != null)
            {
                if (currentItemContext.is_college == true)
                {
                    NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.collegeConfirmationPopup);
                }
                else
                {
                    NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
                }
            }
        }
        else
        {
            tournamentListingController.teamRegisterRestrictPopup.SetActive(true);
        }
    }

    private void OnNotifyMeButtonClicked()
    {
        StoreSelectedTournamentId();
        // Marks where the Notify Me popup was opened from.
        GameSessionManager.Instance.fromRegisterSuccessPopup = "NotifyMeFromTourListing";
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.notifyMePopup);
        }
    }

    private void OnCheckInButtonClicked()
    {
        // When the low-memory guard returns false, check-in stops here; the guard is handed
        // ProceedWithCheckIn.
        if (!UiManager.Instance.GuardLowMemory(ProceedWithCheckIn)) return;
        ProceedWithCheckIn();
    }

    /// <summary>
    /// Routes by the live match's normalised stage type: "window" opens the rounds popup,
    /// "time_trial" starts quick-play time trial, and anything else, including no live match, sets
    /// Compete mode and pushes the check-in screen. Each branch stores the selected tournament
    /// first.
    /// </summary>
    private void ProceedWithCheckIn()
    {
        if (IsOfflineTournament())
        {
            Debug.Log("[TournamentListingUI] Offline tournament: check-in flow disabled.");
            return;
        }

        GameSessionManager.Instance.gameSourceScreen = "TournamentListingScreen";

        var liveMatch = GetLiveTournamentMatch(currentItemContext.id);
        string stageTypeNormalized = liveMatch != null ? (liveMatch.stage_type?.ToLower().Trim() ?? "") : "";
        Debug.Log($"[TournamentListingUI] CheckIn - Tournament: {currentItemContext.name}, StageType: {stageTypeNormalized}");

        if (stageTypeNormalized == "window")
        {
            StoreSelectedTournamentId();
            tournamentListingController.roundsPopupForWindowMode.SetActive(true);
            return;
        }
        if (stageTypeNormalized == "time_trial")
        {
            StoreSelectedTournamentId();
            MainUtility_Script.Instance.QuickPlayTimeTrialButtonClicked();
            return;
        }

        GameSessionManager.Instance.currentGameMode = GameMode.Compete;
        StoreSelectedTournamentId();

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
        }
    }

    private void OnViewResultButtonClicked()
    {
        StoreSelectedTournamentId();
        // Lets the result screen know it was opened from the listing.
        GameSessionManager.Instance.viewResultNavigationSource = "TournamentListing";

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
    }

    string FormatToAbsoluteDateTime(DateTime targetUtc)
    {
        DateTime localDate = targetUtc.ToLocalTime();
        string suffix = "th";
        int day = localDate.Day;
        if (day == 1 || day == 21 || day == 31) suffix = "st";
        else if (day == 2 || day == 22) suffix = "nd";
        else if (day == 3 || day == 23) suffix = "rd";

        return $"{day}{suffix} {localDate.ToString("MMM yyyy hh:mm tt").ToUpper()}".Replace("AM", "AM").Replace("PM", "PM");
    }

    private void OnViewDetailsButtonClicked()
    {
        StoreSelectedTournamentId();
        GameSessionManager.Instance.viewResultNavigationSource = "TournamentListing";
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
    }

    /// <summary>
    /// Closes the restriction popup that OnRegisterButtonClicked opens for team and unrecognised
    /// formats.
    /// </summary>
    public void BackButtonForTeamRestrictPopup()
    {
        tournamentListingController.teamRegisterRestrictPopup.SetActive(false);
    }

    /// <summary>
    /// Copies the bound tournament into GameSessionManager for later screens. The session start and
    /// end dates receive the registration dates, not the tournament dates. Nothing is stored when
    /// either the item or the manager is missing.
    /// </summary>
    private void StoreSelectedTournamentId()
    {
        if (currentItemContext == null || GameSessionManager.Instance == null) return;

        GameSessionManager.Instance.tournamentID = currentItemContext.id;
        GameSessionManager.Instance.formatType = currentItemContext.format_type;
        GameSessionManager.Instance.tournamentName = currentItemContext.name;
        GameSessionManager.Instance.bannerImage = currentItemContext.banner_image;
        GameSessionManager.Instance.tournamentStatus = currentItemContext.status;
        GameSessionManager.Instance.tournamentStartDate = currentItemContext.registration_start_date;
        GameSessionManager.Instance.tournamentEndDate = currentItemContext.registration_end_date;

        GameSessionManager.Instance.tournamentLogo = currentItemContext.tournament_logo;

        Debug.Log("Tournament ID : " + GameSessionManager.Instance.tournamentID);
        Debug.Log("Format Type : " + GameSessionManager.Instance.formatType);

        // Cleared before the search so a match id from an earlier tournament is never kept;
        // stageID is written only when a match is found.
        GameSessionManager.Instance.matchID = "";

        if (GameData.Instance.currentTournamentsData != null &&
            GameData.Instance.currentTournamentsData.data != null &&
            GameData.Instance.currentTournamentsData.data.live_tournament_matches != null &&
            GameData.Instance.currentTournamentsData.data.live_tournament_matches.Count > 0)
        {
            // The first live entry with this tournament id wins.
            foreach (GameData.liveTournamentMatchestItem live_tournament_matches in GameData.Instance.currentTournamentsData.data.live_tournament_matches)
            {
                if (live_tournament_matches != null && live_tournament_matches.tournament_id == currentItemContext.id)
                {
                    GameSessionManager.Instance.matchID = live_tournament_matches.match_id;

                    GameSessionManager.Instance.stageID = live_tournament_matches.stage_id;
                    Debug.Log("Matched Tournament Found. Stored Match ID : " + GameSessionManager.Instance.matchID);
                    break;
                }
            }
        }

        string E_LeagueName = currentItemContext.name;
        string E_1stName = "";
        string E_2ndName = "";
        string E_3rdName = "";

        // Titles "first"/"1", "second"/"2" and "third"/"3" fill the three places, and missing
        // ranks stay blank. The share text changes only when winners exist; otherwise the previous
        // value remains.
        if (currentItemContext.top_winners != null && currentItemContext.top_winners.Count > 0)
        {
            for (int j = 0; j < currentItemContext.top_winners.Count; j++)
            {
                string rankKey = currentItemContext.top_winners[j].title;
                if (rankKey == "first" || rankKey == "1") E_1stName = currentItemContext.top_winners[j].player_name;
                else if (rankKey == "second" || rankKey == "2") E_2ndName = currentItemContext.top_winners[j].player_name;
                else if (rankKey == "third" || rankKey == "3") E_3rdName = currentItemContext.top_winners[j].player_name;
            }

            string shareText = $"DORRILIX RACE RESULTS \n\nTournament : {E_LeagueName}\n\n1. {E_1stName}\n2. {E_2ndName}\n3. {E_3rdName}";
            GameSessionManager.Instance.shareWinnerName = shareText;
        }
        else
        {
            Debug.Log("currentItemContext null");
        }
    }

    /// <summary>
    /// Returns null when the data, its payload or the live list is missing, or when no entry has
    /// this tournament id; otherwise it returns the first entry that matches.
    /// </summary>
    private GameData.liveTournamentMatchestItem GetLiveTournamentMatch(string tournamentId)
    {
        if (GameData.Instance.currentTournamentsData == null ||
            GameData.Instance.currentTournamentsData.data == null ||
            GameData.Instance.currentTournamentsData.data.live_tournament_matches == null)
        {
            return null;
        }

        return GameData.Instance.currentTournamentsData.data.live_tournament_matches.Find(m => m.tournament_id == tournamentId);
    }
}
