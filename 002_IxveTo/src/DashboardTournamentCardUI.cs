/*
 * Drives one dashboard tournament card, which PopulateCardDisplayContext fills once and Update
 * then re-evaluates every frame while card data is present. Each refresh builds a
 * TournamentFeatureContext from the card data, the matching entry in the dashboard's
 * live_tournament_matches and a ticking server clock. It passes that context to
 * TournamentFeatureLogic.Evaluate and maps the result onto status chips, the register button,
 * timers and the check-in/rejoin row. A version-check coroutine may enable a download button, and
 * while it is enabled each refresh hides every chip and action. Click handlers copy this card's
 * tournament into GameSessionManager before asking NavigationDirector to change screens.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DashboardTournamentCardUI : MonoBehaviour
{
    [Header("🎯 Explicit Element Reference Fields")]
    [SerializeField] private TextMeshProUGUI tournamentNameText;
    [SerializeField] private Image tournamentThumbnailImage;
    [SerializeField] private TextMeshProUGUI executionModeText;
    [SerializeField] private TextMeshProUGUI prizePoolAmountText;
    [SerializeField] private TextMeshProUGUI dynamicTimerText;

    [Header("🎯 Functional Layout Interaction Buttons")]
    [SerializeField] private Button baseCardSelectButtonRef;
    [SerializeField] private Button registerActionButtonRef;

    [Header("🎯 Status Panel Visibility State Containers")]
    [SerializeField] private GameObject registerOpenTagObject;
    [SerializeField] private GameObject registerClosedTagObject;
    [SerializeField] private GameObject approvedTagObject;
    [SerializeField] private GameObject declinedTagObject;
    [SerializeField] private GameObject pendingTagObject;
    [SerializeField] private GameObject viewDetailsTagObject;

    [Header("🎯 Custom Timer Object Visibility Reference")]
    [SerializeField] private GameObject timerObject;

    [Header("🎯 Check-In Flow UI Elements")]
    [SerializeField] private GameObject checkInObject;
    [SerializeField] private GameObject rejoinButtonObject;
    [SerializeField] private GameObject matchStartedChipObject;
    [SerializeField] private TextMeshProUGUI matchTimerText;
    
    [Header("🎯 Check-In and Rejoin Button References")]
    [SerializeField] private Button checkInBtnRef;
    [SerializeField] private Button rejoinBtnRef;
    
    /// <summary>
    /// Copied from the data at populate time and read by the click listeners when they fire, so the
    /// latest PopulateCardDisplayContext call decides which tournament a click opens.
    /// </summary>
    private string cachedTournamentID;
    private string cachedBannerURL;
    public GameData.DashboardLatesttournamentsListData cardMetadataContext;
    private DashBoardUIScript parentDashboardController;
    /// <summary>
    /// Set only by the version-check coroutine and cleared by RefreshTournamentUI once availability
    /// lapses; while true, each refresh strips the chips and actions so only the download button
    /// remains.
    /// </summary>
    private bool isDownloadAssetButtonEnabled;
    
    public Button downloadAssetButton;
    /// <summary>
    /// Re-entry guard for ProceedWithCheckIn, held for one frame by ResetNavigationFlag so a double
    /// tap cannot push two navigations.
    /// </summary>
    private bool isNavigatingToCheckIn = false;

    /// <summary>
    /// Card-local clock: reset on populate, advanced in Update by unscaled delta time so countdowns
    /// keep moving when Time.timeScale is zero, and read as NowUtc for every time comparison on
    /// this card.
    /// </summary>
    private readonly ServerTimeContext serverTime = new ServerTimeContext();

    /// <summary>
    /// Safe to call again on a reused card, because every button has its listeners removed before
    /// new ones are added, so handlers never stack across populates.
    /// </summary>
    public void PopulateCardDisplayContext(GameData.DashboardLatesttournamentsListData tournamentData, DashBoardUIScript controller)
    {
        cardMetadataContext = tournamentData;
        parentDashboardController = controller;
        cachedTournamentID = tournamentData.id;
        cachedBannerURL = tournamentData.banner_image;

        if (tournamentNameText != null) 
            tournamentNameText.text = tournamentData.name;
        
        if (executionModeText != null) 
            executionModeText.text = tournamentData.mode.ToUpper();

        if (prizePoolAmountText != null)
            UpdatePrize(tournamentData.first_prize);

        if (tournamentThumbnailImage != null)
        {
            tournamentThumbnailImage.enabled = true;
            if (!string.IsNullOrEmpty(tournamentData.banner_image) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(tournamentData.banner_image, tournamentThumbnailImage);
            }
        }

        // Check whether a newer tournament/track version is available for download
        if (downloadAssetButton != null)
        {
            // Track identity is resolved before the coroutine starts, so a later change in
            // live-match data does not alter the track this version check and its download button
            // use.
            var (trackID, trackVersion) = ResolveTrackIdAndVersion(tournamentData);

            StartCoroutine(CheckTournamentVersionAsync(tournamentData.id, tournamentData.tournament_version, trackID, trackVersion, downloadAssetButton));
        }

        if (baseCardSelectButtonRef != null)
        {
            baseCardSelectButtonRef.onClick.RemoveAllListeners();
            // Routes through the dashboard controller, while the view-details tag below calls this
            // card's own ViewTournamentDetail; both read the same cached id and banner.
            baseCardSelectButtonRef.onClick.AddListener(() =>
            {
                if (parentDashboardController != null)
                    parentDashboardController.ViewTournamentDetail(cachedTournamentID, cachedBannerURL, tournamentData.format_type);
            });
        }
        
        if (registerActionButtonRef != null)
        {
            registerActionButtonRef.onClick.RemoveAllListeners();
            registerActionButtonRef.onClick.AddListener(HandleActionButtonExecutionRoute);
        }

        if (viewDetailsTagObject != null)
        {
            // The view-details tag doubles as a button, and ApplyTournamentUIState also shows it
            // for the Notify Me action, so both states lead to the result screen.
            viewDetailsTagObject.GetComponent<Button>().onClick.RemoveAllListeners();
            viewDetailsTagObject.GetComponent<Button>().onClick.AddListener(() =>
            {
                ViewTournamentDetail(cachedTournamentID, cachedBannerURL, tournamentData.format_type);
            });
        }

        // Falls back to the Button on the check-in object when no reference was set in the
        // Inspector; the rejoin button below uses the same lookup.
        if (checkInObject != null && checkInBtnRef == null)
        {
            checkInBtnRef = checkInObject.GetComponent<Button>();
        }
        if (checkInBtnRef != null)
        {
              checkInBtnRef.onClick.RemoveAllListeners();
              checkInBtnRef.onClick.AddListener(OnCheckInButtonClicked);
        }

        if (rejoinButtonObject != null && rejoinBtnRef == null)
        {
            rejoinBtnRef = rejoinButtonObject.GetComponent<Button>();
        }
        if (rejoinBtnRef != null)
        {
            rejoinBtnRef.onClick.RemoveAllListeners();
            rejoinBtnRef.onClick.AddListener(OnRejoinButtonClicked);
        }

        // The clock is reset and the card refreshed at once, so the correct chips show before the
        // first Update tick instead of whatever the prefab left active.
        serverTime.Reset(null);
        RefreshTournamentUI();
    }

    /// <summary>
    /// Returns false while no data has been populated, which keeps the offline exclusions in
    /// BuildContext and the download check from firing on an empty card.
    /// </summary>
    private bool IsOfflineTournament()
    {
        return cardMetadataContext != null
            && TournamentStatusParser.IsOffline(cardMetadataContext.mode);
    }

    /// <summary>
    /// Picks the track by priority: the live match for this tournament, then a track remembered in
    /// TournamentLiveMatchCache, then the tournament's own track. The last step yields nulls when
    /// the tournament has no track object.
    /// </summary>
    private (string trackId, string trackVersion) ResolveTrackIdAndVersion(GameData.DashboardLatesttournamentsListData tournamentData)
    {
        GameData.DashboardLiveTournamentMatchData matchData = null;
        if (GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null)
        {
            matchData = GameData.Instance.getDashboardListingDetails.data.live_tournament_matches
                .Find(x => x != null && x.tournament_id == tournamentData.id);
        }

        // Prefer the live match's track, remembering its end time for later availability checks
        if (matchData != null)
        {
            // Only a match with a non-empty end_at is remembered here, since the cached end time
            // feeds HasKnownMatchEnded in the download availability check.
            if (!string.IsNullOrEmpty(matchData.end_at))
            {
                TournamentLiveMatchCache.Remember(
                    tournamentData.id, matchData.track_id, matchData.track_version, TournamentTimeFormatter.ParseIsoToUtc(matchData.end_at));
            }
            return (matchData.track_id, matchData.track_version);
        }

        // Fall back to a track remembered from an earlier fetch
        if (TournamentLiveMatchCache.TryGetTrack(tournamentData.id, out string cachedTrackId, out string cachedTrackVersion))
        {
            return (cachedTrackId, cachedTrackVersion);
        }

        // Both values are null when tournamentData.track is null, and they are passed to the
        // version check in that state.
        return (tournamentData.track?.id, tournamentData.track?.version);
    }

    /// <summary>
    /// Gathers every input Evaluate needs. Registration and tournament times come from the card
    /// data, match-specific fields come from the first live match whose tournament_id equals this
    /// card's id, and the current time comes from serverTime.
    /// </summary>
    private TournamentFeatureContext BuildContext()
    {
        GameData.DashboardLiveTournamentMatchData matchData = null;
        if (GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null)
        {
            matchData = GameData.Instance.getDashboardListingDetails.data.live_tournament_matches
                .Find(x => x.tournament_id == cardMetadataContext.id);
        }

        // A live match entry for an offline-mode tournament still leaves HasLiveMatch false. Its
        // stage, status and timing fields are filled in below even so.
        var ctx = new TournamentFeatureContext
        {
            TournamentId = cardMetadataContext.id,
            RegistrationStatus = TournamentStatusParser.ParseRegistrationStatus(cardMetadataContext.player_register_status),
            RegistrationStartUtc = TournamentTimeFormatter.ParseIsoToUtc(cardMetadataContext.registration_start_date),
            RegistrationEndUtc = TournamentTimeFormatter.ParseIsoToUtc(cardMetadataContext.registration_end_date),
            TournamentStartUtc = TournamentTimeFormatter.ParseIsoToUtc(cardMetadataContext.start_datetime),
            TournamentEndUtc = TournamentTimeFormatter.ParseIsoToUtc(cardMetadataContext.end_datetime),
            NowUtc = serverTime.NowUtc,
            HasLiveMatch = matchData != null && !IsOfflineTournament()
        };

        if (matchData != null)
        {
            ctx.StageType = TournamentStatusParser.ParseStageType(matchData.stage_type, false);
            ctx.MatchStatus = TournamentStatusParser.ParseMatchStatus(matchData.match_status);
            ctx.ReadyStatus = TournamentStatusParser.ParseReadyStatus(matchData.user_ready_status);
            ctx.GamePlayStatus = TournamentStatusParser.ParseGamePlayStatus(matchData.user_game_playing_status);
            ctx.MatchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(matchData.start_at);
            ctx.MatchEndUtc = TournamentTimeFormatter.ParseIsoToUtc(matchData.end_at);
            // Non-positive server values fall back to defaults: countdown_start_at 0 gives 5
            // minutes, 10 gives 10; check_in_buffer 0 gives 2 minutes, 3 gives 3.
            ctx.CountdownMinutes = matchData.countdown_start_at > 0 ? matchData.countdown_start_at : 5;
            ctx.BufferMinutes = matchData.check_in_buffer > 0 ? matchData.check_in_buffer : 2;
            // Runs on every refresh while a match is listed, so the cache keeps the newest track
            // and end time even if a later listing drops this match.
            TournamentLiveMatchCache.Remember(
                cardMetadataContext.id, matchData.track_id, matchData.track_version, ctx.MatchEndUtc);
        }

        return ctx;
    }

    /// <summary>
    /// Order matters: chips are cleared, the download flag is rechecked, the evaluated state is
    /// applied, and the download override runs last so it can undo what the state just showed.
    /// </summary>
    private void RefreshTournamentUI()
    {
        if (cardMetadataContext == null) return;

        // ApplyTournamentUIState only turns chips on, so this clear stops a chip from an earlier
        // frame staying visible beside the new one.
        ResetAllStatusVisibilityContainers();

        // Recheck availability every refresh — end_datetime elapses at runtime
        // regardless of whether the player makes any action, which is how a
        // previously-Download card becomes truly gone without a fresh account
        // status fetch from the server.
        if (isDownloadAssetButtonEnabled && !IsTournamentAvailableForDownload())
        {
            isDownloadAssetButtonEnabled = false;
            if (downloadAssetButton != null)
                downloadAssetButton.gameObject.SetActive(false);
        }

        // The context is rebuilt every frame from current listing data and the ticked clock, so
        // state changes such as registration closing appear without any server call.
        var ctx = BuildContext();
        TournamentUIState state = TournamentFeatureLogic.Evaluate(in ctx);
        ApplyTournamentUIState(state);

        // Called after the normal chip/action logic — no mutual exclusivity checks against
        // chips or PrimaryAction here by design; Download lives in its own slot.
        if (isDownloadAssetButtonEnabled)
        {
            // Hides what ApplyTournamentUIState just enabled: tags, register button, check-in,
            // rejoin and match-started chip. timerObject and matchTimerText are left as the state
            // set them.
            ResetAllStatusVisibilityContainers();
            if (registerActionButtonRef != null) registerActionButtonRef.gameObject.SetActive(false);
            if (checkInObject != null) checkInObject.SetActive(false);
            if (rejoinButtonObject != null) rejoinButtonObject.SetActive(false);
            if (matchStartedChipObject != null) matchStartedChipObject.SetActive(false);
        }
    }
        
    /// <summary>
    /// Inspector-assigned font that UpdatePrize applies to the prize text before setting the
    /// amount.
    /// </summary>
    public TMP_FontAsset notoSansFont;

    /// <summary>
    /// Requires prizePoolAmountText to be assigned; PopulateCardDisplayContext only calls this
    /// after checking it.
    /// </summary>
    public void UpdatePrize(string prize)
    { 
        if (notoSansFont != null)
        {
            // The shared material is taken from the same font asset so the text renders with that
            // font's own atlas material rather than the previous font's.
            prizePoolAmountText.font = notoSansFont;
            prizePoolAmountText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }

        // Set the new text and force mesh update to fix character layout
        prizePoolAmountText.text = prize;
        prizePoolAmountText.ForceMeshUpdate();
    }


    /// <summary>
    /// Starts by hiding every action element and the match timer, so each frame builds the row from
    /// scratch; tags are cleared by the caller. A completed tournament shows only the view-details
    /// tag and skips every later step.
    /// </summary>
    private void ApplyTournamentUIState(TournamentUIState state)
    {
        // Baseline hiding of all tertiary action interactions
        if (registerActionButtonRef != null) registerActionButtonRef.gameObject.SetActive(false);
        if (timerObject != null) timerObject.SetActive(false);
        if (checkInObject != null) checkInObject.SetActive(false);
        if (rejoinButtonObject != null) rejoinButtonObject.SetActive(false);
        if (matchStartedChipObject != null) matchStartedChipObject.SetActive(false);
        if (matchTimerText != null) matchTimerText.gameObject.SetActive(false);

        if (state.IsTournamentCompleted)
        {
            if (viewDetailsTagObject != null) viewDetailsTagObject.SetActive(true);
            return;
        }

        // 1. Update Top-Right Registration Status Chip
        switch (state.Chip)
        {
            case TournamentChip.Pending:
                if (pendingTagObject != null) pendingTagObject.SetActive(true);
                break;
            case TournamentChip.Approved:
                if (approvedTagObject != null) approvedTagObject.SetActive(true);
                break;
            case TournamentChip.Rejected:
                if (declinedTagObject != null) declinedTagObject.SetActive(true);
                break;
            case TournamentChip.RegOpen:
                if (registerOpenTagObject != null) registerOpenTagObject.SetActive(true);
                break;
            case TournamentChip.RegClosed:
                if (registerClosedTagObject != null) registerClosedTagObject.SetActive(true);
                // The closed chip also writes CLOSED into the timer text; step 3 runs later and
                // replaces it only if the state also asks for a registration countdown.
                if (dynamicTimerText != null) dynamicTimerText.text = "CLOSED";
                break;
        }

        // 2. Update Bottom Action Button
        switch (state.PrimaryAction)
        {
            case TournamentPrimaryAction.Register:
                if (registerActionButtonRef != null)
                {
                    registerActionButtonRef.gameObject.SetActive(true);
                    registerActionButtonRef.interactable = state.PrimaryActionInteractable;
                }
                // The registration timer object is shown only alongside the Register action, so
                // other actions leave it hidden from the baseline step.
                if (timerObject != null) timerObject.SetActive(true);
                break;

            // "Notify Me" is shown the same way as View Details.
            case TournamentPrimaryAction.NotifyMe:
            case TournamentPrimaryAction.ViewDetails:
                if (viewDetailsTagObject != null) viewDetailsTagObject.SetActive(true);
                break;
        }

        // 3. Update Dynamic Health Timer
        if (state.ShowTimerText && state.TimerKind == TimerTextKind.RegistrationCountdown &&
            dynamicTimerText != null)
        {
            dynamicTimerText.text = TournamentTimeFormatter.FormatDaysHoursMinutes(state.TimerRemaining);
        }

        // 4. Update Check-In / Rejoin / Match Started row from the evaluated UI state.
        if (state.ShowCheckIn)
        {
            if (checkInObject != null) checkInObject.SetActive(true);
            if (checkInBtnRef != null) checkInBtnRef.interactable = state.CheckInInteractable;
        }

        if (state.ShowRejoin)
        {
            if (rejoinButtonObject != null) rejoinButtonObject.SetActive(true);
            if (rejoinBtnRef != null) rejoinBtnRef.interactable = state.RejoinInteractable;
        }

        // Match started takes priority over any match countdown, so at most one of the two texts
        // is written to matchTimerText per frame.
        if (state.ShowMatchStartedText)
        {
            if (matchTimerText != null)
            {
                matchTimerText.gameObject.SetActive(true);
                matchTimerText.fontSize = 35f;
                matchTimerText.text = "MATCH STARTED";
                matchTimerText.color = Color.green;
            }
        }
        else if (state.ShowTimerText &&
                 (state.TimerKind == TimerTextKind.MatchCountdown ||
                  state.TimerKind == TimerTextKind.BufferCountdown ||
                  state.TimerKind == TimerTextKind.ThresholdCountdown))
        {
            if (matchTimerText != null)
            {
                matchTimerText.gameObject.SetActive(true);
                // Threshold countdowns use a slightly smaller font of 32 against 35 for the
                // others. Only the buffer countdown turns red, and every other countdown resets
                // the color to white.
                matchTimerText.fontSize = state.TimerKind == TimerTextKind.ThresholdCountdown ? 32f : 35f;
                matchTimerText.text = FormatMatchTimerText(state.TimerRemaining);
                matchTimerText.color = state.TimerKind == TimerTextKind.BufferCountdown
                    ? Color.red : Color.white;
            }
        }
    }

    /// <summary>
    /// Dashboard card form of the "Match starts in" text — more than 24h away shows the
    /// absolute start time instead.
    /// </summary>
    private string FormatMatchTimerText(TimeSpan remaining)
    {
        // Strictly over 24 hours shows an absolute time: 30 hours left gives FormatAbsoluteIst of
        // now plus 30 hours; exactly 24 hours or 23 hours left gives Match starts in followed by
        // FormatClock of the remaining time.
        if (remaining.TotalHours > 24)
            return TournamentTimeFormatter.FormatAbsoluteIst(serverTime.NowUtc.Add(remaining));
        return "Match starts in " + TournamentTimeFormatter.FormatClock(remaining);
    }

    private void ResetAllStatusVisibilityContainers()
    {
        if (registerOpenTagObject != null) registerOpenTagObject.SetActive(false);
        if (registerClosedTagObject != null) registerClosedTagObject.SetActive(false);
        if (approvedTagObject != null) approvedTagObject.SetActive(false);
        if (declinedTagObject != null) declinedTagObject.SetActive(false);
        if (pendingTagObject != null) pendingTagObject.SetActive(false);
        if (viewDetailsTagObject != null) viewDetailsTagObject.SetActive(false);
    }
    
    private void SetActionButtonStateProfile(bool isInteractable)
    {
        if (registerActionButtonRef != null)
        {
            registerActionButtonRef.interactable = isInteractable;
        }
    }
    
    /// <summary>
    /// Does nothing until both card data and controller are set. Format is compared after
    /// lowercasing and trimming, so " Solo " counts as solo. Only solo starts registration; team
    /// and every other value open the restriction popup and copy this card's name into the
    /// controller's label.
    /// </summary>
    private void HandleActionButtonExecutionRoute()
    {
        if (cardMetadataContext == null || parentDashboardController == null) return;

        if (cardMetadataContext.format_type.ToLower().Trim() == "team")
        {
            if (parentDashboardController.teamRegisterRestrictPopup != null)
                parentDashboardController.teamRegisterRestrictPopup.SetActive(true);
            
            parentDashboardController.tournamentName.text = tournamentNameText.text;
        }
        else if (cardMetadataContext.format_type.ToLower().Trim() == "solo")
        {
            // The restriction popup is closed before registering, in case an earlier team card
            // left it open.
            if (parentDashboardController.teamRegisterRestrictPopup != null)
                parentDashboardController.teamRegisterRestrictPopup.SetActive(false);

            // is_college is compared with true, so only an explicit true value routes registration
            // as a college tournament.
            Debug.Log($"[DashboardTournamentCardUI] Register button clicked for tournament {cachedTournamentID} Version {cardMetadataContext.tournament_version}");
            
            // Call the popup based on whether it's a college or general tournament
            parentDashboardController.RegisterButtonClick(
                cachedTournamentID, 
                cardMetadataContext.tournament_version, 
                cardMetadataContext.is_college == true, 
                cardMetadataContext.college_id, 
                cardMetadataContext.college_name
            );
        }
        else 
        {
            if (parentDashboardController.teamRegisterRestrictPopup != null)
                parentDashboardController.teamRegisterRestrictPopup.SetActive(true);
            
            parentDashboardController.tournamentName.text = tournamentNameText.text;
        }
    }
    
    private void OnCheckInButtonClicked()
    {
       
        // When the guard returns false, ProceedWithCheckIn is passed to it as a callback and not
        // run here. Otherwise check-in proceeds at once.
        if (!UiManager.Instance.GuardLowMemory(ProceedWithCheckIn)) return;

        ProceedWithCheckIn();
    }

    /// <summary>
    /// Writes this tournament into the session before choosing a destination from the live match's
    /// stage_type. "window" opens the window-mode popup, "time_trial" starts a time trial, and
    /// anything else, including no live match, sets Compete mode and pushes the check-in screen.
    /// </summary>
    private void ProceedWithCheckIn()
    {
        // Prevent any control if a ProceedWithCheckIn call is already executing navigation
        if (isNavigatingToCheckIn) return;
        isNavigatingToCheckIn = true;

        // Cache this card's tournament into GameSessionManager BEFORE navigation so
        // CheckInScreenController/CheckInPlayer/CheckInTeam read the right tournament and
        // the right (per-tournament) match_timings — without this, it reads whichever
        // tournament was last opened from the detail page instead.
        GameSessionManager.Instance.gameSourceScreen = "Dashboard";
        StoreSelectedTournamentId();

        // Stays null when no listing or no matching live match exists, which sends the flow to the
        // default check-in screen branch.
        string stageType = null;
        if (GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null)
        {
            var match = GameData.Instance.getDashboardListingDetails.data.live_tournament_matches.Find(x => x.tournament_id == cardMetadataContext.id);
            if (match != null)
            {
                stageType = match.stage_type;
            }
        }

        // The flag is cleared so the popup knows it was not opened by the dashboard check-in flag
        // path.
        if(stageType == "window")
        {
            if (GameSessionManager.Instance != null)
            {
                GameSessionManager.Instance.windowPopupOpenedFromDashboardCheckIn = false;
            }
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.windowModePopup);
        }
        else if (stageType == "time_trial")
        {
            MainUtility_Script.Instance.QuickPlayTimeTrialButtonClicked();
        }
        else
        {
            GameSessionManager.Instance.currentGameMode = GameMode.Compete;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);
        }

        // Reset flag after a short delay in case navigation manager doesn't allow screen change
        StartCoroutine(ResetNavigationFlag());
    }

    /// <summary>
    /// Waits exactly one frame, so taps in the same frame are blocked while a tap on a later frame
    /// can start check-in again.
    /// </summary>
    private IEnumerator ResetNavigationFlag()
    {
        yield return null; // wait for frame
        isNavigatingToCheckIn = false;
    }

    private void OnRejoinButtonClicked()
    {
        // Passes itself as the retry callback when the connection guard returns false, so rejoin
        // can be attempted again through the same path.
        if (!UiManager.Instance.GuardInternetConnection(OnRejoinButtonClicked)) return;

        // Cache this card's tournament into GameSessionManager BEFORE rejoin starts so the
        // freeze-time lookup reads this tournament's own match_timings rather than whatever
        // tournament was last opened from the detail page.
        GameSessionManager.Instance.gameSourceScreen = "Dashboard";
        StoreSelectedTournamentId();

        Debug.Log("[DashboardTournamentCardUI] Rejoin Button Clicked!");

        // Freeze Time Verification & API call Logic Flow
        StartCoroutine(TournamentRejoinService.RejoinFlow(this));
    }

    /// <summary>
    /// Copies card fields into GameSessionManager, then looks up the match. matchID is cleared to
    /// an empty string first so a match from another tournament never lingers; stageID is written
    /// only when a match is found. The first live match with this tournament_id wins.
    /// </summary>
    private void StoreSelectedTournamentId()
    {
        if (cardMetadataContext == null || GameSessionManager.Instance == null)
            return;
            
        GameSessionManager.Instance.tournamentID = cardMetadataContext.id;
        GameSessionManager.Instance.formatType = cardMetadataContext.format_type;
        GameSessionManager.Instance.tournamentName = cardMetadataContext.name;
        GameSessionManager.Instance.bannerImage = cardMetadataContext.banner_image;
        GameSessionManager.Instance.tournamentStartDate = cardMetadataContext.registration_start_date;
        GameSessionManager.Instance.tournamentEndDate = cardMetadataContext.registration_end_date;
        Debug.Log("Tournament ID : " + GameSessionManager.Instance.tournamentID);
        Debug.Log("Format Type : " + GameSessionManager.Instance.formatType);
        
        // Match the current tournament with live match data to get correct Match ID
        GameSessionManager.Instance.matchID = "";
        if (GameData.Instance.getDashboardListingDetails != null &&
            GameData.Instance.getDashboardListingDetails.data != null &&
            GameData.Instance.getDashboardListingDetails.data.live_tournament_matches != null &&
            GameData.Instance.getDashboardListingDetails.data.live_tournament_matches.Count > 0)
        {
            foreach (var match in GameData.Instance.getDashboardListingDetails.data.live_tournament_matches)
            {
                if (match != null && match.tournament_id == cardMetadataContext.id)
                {
                    GameSessionManager.Instance.matchID = match.match_id;
                    GameSessionManager.Instance.stageID = match.stage_id;
                    Debug.Log("Matched Tournament Found. Stored Match ID : " + GameSessionManager.Instance.matchID);
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// Public entry used by the view-details tag. It records Dashboard as the navigation source and
    /// the given ids, which default to empty strings, before pushing the result screen.
    /// </summary>
    public void ViewTournamentDetail(string tournamentID, string bannerImage = "", string formatType = "")
    {
        GameSessionManager.Instance.formatType = formatType;
        GameSessionManager.Instance.tournamentID = tournamentID;
        GameSessionManager.Instance.bannerImage = bannerImage;
        GameSessionManager.Instance.viewResultNavigationSource = "Dashboard";
			if(NavigationDirector.Instance != null)
			{
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
			}
    }

    /// <summary>
    /// Skips all work until data is populated. After that, every frame ticks the clock and runs a
    /// full refresh, including list searches and one BuildContext, plus a second BuildContext
    /// through the availability check while download is enabled.
    /// </summary>
    private void Update()
    {
        if (cardMetadataContext != null)
        {
            serverTime.Tick(Time.unscaledDeltaTime);
            RefreshTournamentUI();
        }
    }

    private void Start()
    {
        // Hook up Check-In button
        if (checkInBtnRef != null)
        {
            checkInBtnRef.onClick.AddListener(OnCheckInButtonClicked);
        }

        // Hook up Rejoin button
        if (rejoinBtnRef != null)
        {
            // Removing first keeps the rejoin handler from being registered twice when
            // PopulateCardDisplayContext has already attached it before Start runs.
            rejoinBtnRef.onClick.RemoveListener(OnRejoinButtonClicked);
            rejoinBtnRef.onClick.AddListener(OnRejoinButtonClicked);
        }
    }
    
    /// <summary>
    /// Waits for DatabaseManager to report whether the local copy of this tournament and track
    /// version is current. It then shows the download button only when the version is outdated and
    /// the tournament is still available for download.
    /// </summary>
    private IEnumerator CheckTournamentVersionAsync(string tournamentID, string serverVersion, string trackID, string trackVersion, Button downloadBtn)
    {
        // Starts false, so unless the callback reports true, the version is treated as outdated
        // and availability alone decides the button.
        bool isUpToDate = false;
        
        // Call the async version check with callback
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(tournamentID, serverVersion, trackID, trackVersion, (bool result) =>
        {
            isUpToDate = result;
        });
        
        // Update UI based on result
        if (downloadBtn != null)
        {
            // Remove any existing listeners first to prevent leaks when re-refreshing
            downloadBtn.onClick.RemoveAllListeners();

            // Availability is checked after the wait, so it uses the clock and listing data as
            // they stand when the result arrives.
            bool isAvailableForDownload = IsTournamentAvailableForDownload();
            
            if (isUpToDate || !isAvailableForDownload)
            {
                // Hide the download button if already up-to-date OR tournament is no longer active/approved
                downloadBtn.gameObject.SetActive(false);
                isDownloadAssetButtonEnabled = false;
                if (!isAvailableForDownload)
                {
                    Debug.Log($"🔍 [Dashboard] Hiding download button for tournament {tournamentID} (Not approved or registration ended)");
                }
            }
            else
            {
                // Show the download button if new version is available and tournament is approved/active
                downloadBtn.gameObject.SetActive(true);
                isDownloadAssetButtonEnabled = true;
                // The listener captures this call's ids and versions, so a click downloads the
                // versions checked here even if the card is later repopulated without a new check
                // finishing.
                downloadBtn.onClick.AddListener(() => 
                {
                    Debug.Log($"✅ [Dashboard] Download button clicked for tournament {tournamentID} Version {serverVersion}");
                    OnDownloadAssetButtonClicked(tournamentID, serverVersion, trackID, trackVersion);
                    GameSessionManager.Instance.tournamentID = tournamentID;
                });
            }
        }
    }
    
     /// <summary>
     /// Fills the download-screen fields in GameSessionManager for a tournament download. The
     /// free-play id and version are cleared so values from an earlier free-play download are not
     /// read alongside the tournament ones.
     /// </summary>
     private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Set source as Dashboard (different from FreePlay)
        GameSessionManager.Instance.downloadAssetNavigationSource = "Dashboard";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";
        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;
        GameSessionManager.Instance.tournamentID = tournamentID;
        Debug.Log($"📱 [DashboardTournamentCardUI] Navigating to download assets screen for tournament {tournamentID}");
        if(NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    /// <summary>
    /// All five conditions must hold: a scheduled session, approved registration, tournament end
    /// still ahead, the latest match still open, and online mode. With no data it returns false.
    /// </summary>
    private bool IsTournamentAvailableForDownload()
    {
        if (cardMetadataContext == null) return false;

        // 1. Must be approved
        bool isApproved = TournamentStatusParser.ParseRegistrationStatus(cardMetadataContext.player_register_status) == RegistrationStatus.Approved;

        // 2. Tournament window (end_datetime) must still be active.
        bool isTournamentActive = false;
        // An empty end_datetime leaves isTournamentActive false, which alone makes the tournament
        // unavailable.
        if (!string.IsNullOrEmpty(cardMetadataContext.end_datetime))
        {
            DateTime tournamentEndDate = TournamentTimeFormatter.ParseIsoToUtc(cardMetadataContext.end_datetime);
            isTournamentActive = serverTime.NowUtc < tournamentEndDate;
        }

        // 3. The most recent live session for this tournament must still be open — once it
        // has ended, downloads stop showing regardless of what end_datetime says. A cached end
        // time from a past fetch counts immediately (TournamentLiveMatchCache), so an
        // already-open dashboard reacts even before any fresh live-matches response arrives.
        TournamentFeatureContext ctx = BuildContext();
        // Calling BuildContext here also refreshes TournamentLiveMatchCache for a listed match
        // before HasKnownMatchEnded reads it.
        bool isMatchAvailable = !TournamentFeatureLogic.IsMatchTimeOver(in ctx)
            && !TournamentLiveMatchCache.HasKnownMatchEnded(cardMetadataContext.id, serverTime.NowUtc);

        // 4. Only offer downloads when this card has a scheduled session, either in the
        // current live_tournament_matches or remembered in TournamentLiveMatchCache.
        bool hasScheduledMatch = GameData.Instance.getDashboardListingDetails?.data?.live_tournament_matches != null
            && GameData.Instance.getDashboardListingDetails.data.live_tournament_matches.Exists(x =>
                x != null && x.tournament_id == cardMetadataContext.id)
            || TournamentLiveMatchCache.HasAnyRecord(cardMetadataContext.id);

        // In hasScheduledMatch, && binds before ||, so either a live entry in the current list or
        // any cached record counts. Example: approved, end_datetime tomorrow, match listed but its
        // end time passed, giving isMatchAvailable false and a result of false.
        bool result = hasScheduledMatch && isApproved && isTournamentActive && isMatchAvailable && !IsOfflineTournament();

        Debug.Log($"🔍 [Dashboard] Tournament {cardMetadataContext.id} | HasScheduledMatch: {hasScheduledMatch} | Approved: {isApproved} | Tournament Active: {isTournamentActive} | Match Still Open: {isMatchAvailable} | Available: {result}");
        return result;
    }
}
