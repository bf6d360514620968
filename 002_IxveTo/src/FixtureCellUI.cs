/*
 * Renders one tournament fixture as a list row and keeps its status text and action buttons in
 * step with a clock seeded from the server. SetData binds a fixture, classifies it as a time
 * trial, a window match or a knockout/group match from its type string, fills the texts and
 * avatars, wires the button listeners and starts an asynchronous asset-version check. Update then
 * ticks the clock by unscaled time each frame and re-runs the branch for that kind of match:
 * UpdateTimeTrialStatus, UpdateWindowModeStatus, or the TournamentFeatureLogic evaluation for
 * knockout/group rows. RefreshReadyUpState reads the shared flags (participation, asset freshness,
 * offline mode, attempt counters) to set whether Ready Up, Rejoin and Post Match are visible and
 * interactable. Click handlers copy the fixture's identifiers into GameSessionManager before
 * handing off to navigation, check-in or rejoin flows.
 */
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Several methods use dateText, timeText, stageText, trackText, extraParticipantsText,
/// groupNameObj, readyUpButton and rejoinButton without a null check, so these references are
/// expected to be assigned on the prefab.
/// </summary>
public class FixtureCellUI : MonoBehaviour
{
    /// <summary>
    /// Activated only when SetData is called with enableHighlight true and the logged-in user's id
    /// matches a player_id in match_participants.
    /// </summary>
    public GameObject highlightBg;

    [Header("Texts")]
    public TextMeshProUGUI dateText;
    public TextMeshProUGUI timeText;
    public TextMeshProUGUI stageText;
    public TextMeshProUGUI trackText;
    public TextMeshProUGUI statusText;
    public TextMeshProUGUI extraParticipantsText;

    [Header("Status Colors")]
    public Color completedColor = new Color32(0, 174, 255, 255);
    /// <summary>
    /// Reused as the warning colour for the BUFFER TIME countdown and the INCOMPLETED window
    /// result, not only for cancelled fixtures.
    /// </summary>
    public Color cancelledColor = Color.red;
    public Color defaultStatusColor = Color.white;

    [Header("Participant Icons")]
    public Image participantIcon1;
    public Image participantIcon2;
    public Image participantIcon3;

    [Header("Participant Profile Roots")]
    public GameObject profile1;
    public GameObject profile2;
    public GameObject profile3;

    [Header("Popup")]
    public GameObject popUpBG;

    [Header("Buttons")]
    public Button threeDotButton;
    public Button downloadBtn;

    [Header("Participants Button")]
    public Button participantsButton;

    /// <summary>
    /// The bound fixture. Most readers return early when it is null, so nothing changes on screen
    /// until SetData has run.
    /// </summary>
    private GameData.MatchListingData fixtureData;

    [Header("Popup Buttons")]
    public Button readyUpButton;
    public Button rejoinButton;
    public Button postMatchButton;
    private FixturesListingController fixtureController;

    [Header("Time Trial")]
    public TextMeshProUGUI attemptsLeftText;

    [Header("Window Match Count")]
    public GameObject matchCountObj;      // The container holding Batch icon + number
    public TextMeshProUGUI matchCountText; // The number (e.g., "20")
    public GameObject groupNameObj;       // The container holding Group icon + name
    public TextMeshProUGUI groupNameText;  // The name (e.g., "Group A")

    private bool isTimeTrialMatch;
    private bool isWindowMatch;
    private int totalAttempts;
    private int completedAttempts;
    private bool unlimitedAttempts;
    /// <summary>
    /// Set by UpdateWindowModeStatus when the window lifecycle reports Completed;
    /// ShouldHideDownloadAsset reads it to hide Download Asset.
    /// </summary>
    private bool isWindowMatchFinished;
    /// <summary>
    /// True while ApplyStaticStatusDisplay is showing LIVE, and MATCH STARTED sets the flag below;
    /// both feed ShouldHideDownloadAsset, so the download button follows what the status text
    /// currently shows.
    /// </summary>
    private bool isLiveStatusShown;
    private bool isMatchStartedShown;
    /// <summary>
    /// Set once the time-trial check-in request is sent; it lets UpdateTimeTrialStatus keep
    /// evaluating the lifecycle even when the status is no longer "scheduled".
    /// </summary>
    private bool isCurrentTimeTrialMatch;
    /// <summary>
    /// Lowercased, trimmed copy of fixture.status taken in SetData; GetFixtureStatus falls back to
    /// it when fixtureData.status is empty.
    /// </summary>
    private string matchStatus = "";
    /// <summary>
    /// Defaults to true, so window rows stay playable unless SetWindowRoundPlayable(false) is
    /// called; only the window branch of RefreshReadyUpState reads it.
    /// </summary>
    private bool isCurrentPlayableWindowRound = true;
    /// <summary>
    /// Reseeded from the fixtures response's current_time in OnEnable and SetData and advanced in
    /// Update with unscaled time, so every countdown and window check here compares against server
    /// time rather than the device clock.
    /// </summary>
    private readonly ServerTimeContext serverTime = new ServerTimeContext();
    public static string CurrentTimeTrialMatchId;
    public static FixtureCellUI CurrentTimeTrialCell;

    /// <summary>
    /// Holds the same reference as fixtureData; the Post Match listener reads it at click time, so
    /// it always sends whichever fixture the cell is bound to when tapped.
    /// </summary>
    private GameData.MatchListingData currentFixture;
    /// <summary>
    /// Recomputed in SetData by matching GameSessionManager.userID against match_participants; it
    /// gates live status text, highlight and every Ready Up or Rejoin interaction.
    /// </summary>
    private bool isLoggedInUserParticipant;
    private bool canPlayWindowMode;
    private bool isOfflineTournament;
    /// <summary>
    /// Stays false until RefreshAssetStatusAsync reports success, and while false Ready Up is shown
    /// but disabled; offline rows force it to true.
    /// </summary>
    private bool isAssetUpToDate;
    /// <summary>
    /// Incremented for each online SetData and compared inside RefreshAssetStatusAsync. Example:
    /// bind fixture A (id 1), then fixture B (id 2) before A's check returns; A's coroutine sees 1
    /// != 2 and discards its result.
    /// </summary>
    private int assetCheckRequestId;

    public void SetData(GameData.MatchListingData fixture)
    {
        // Convenience overload with highlight and the three-dot button both enabled.
        SetData(fixture, true, true);
    }

    public void SetTournamentOffline(bool isOffline)
    {
        // SetData ORs this flag with the stage_mode check, so calling it before SetData is kept;
        // calling it afterwards takes effect on the next Update.
        isOfflineTournament = isOffline;
    }

    public void SetWindowRoundPlayable(bool isPlayable)
    {
        // False keeps the window-match Ready Up non-interactable whatever the time window or
        // attempt counts say.
        isCurrentPlayableWindowRound = isPlayable;
    }



    private void OnEnable()
    {
        // Reseeding on every enable means a reactivated cell measures from the last fetched server
        // time instead of continuing from when it was disabled.
        serverTime.Reset(GameData.Instance.getFixturesResponse?.current_time);
        popUpBG.SetActive(false);
    }

    private void Update()
    {
        // Ticking first makes every check in this frame read the same advanced NowUtc.
        serverTime.Tick(Time.unscaledDeltaTime);
        // Runs before the offline early return so Download Asset can disappear the frame any
        // hiding condition becomes true.
        RefreshDownloadButtonVisibility();

        if (isOfflineTournament)
        {
            // Offline tournament: only the knockout/group status text is refreshed.
            // Live Ready Up/Rejoin management is disabled.
            if (!isTimeTrialMatch && !isWindowMatch && isLoggedInUserParticipant)
                UpdateKnockoutGroupStatusText();
            return;
        }

        if (isTimeTrialMatch)
        {
            UpdateTimeTrialStatus();
            RefreshReadyUpState();
        }
        else if (isWindowMatch)
        {
            UpdateWindowModeStatus();
            RefreshReadyUpState();
        }
        else
        {
            // Non-participants get no live countdown; they keep the text SetData wrote, while
            // button state is still refreshed.
            if (isLoggedInUserParticipant)
                UpdateKnockoutGroupStatusText();

            RefreshReadyUpState();
        }
    }
    private void Start()
    {
        // Runs once before listeners are attached so the buttons show the right state from the
        // first frame; RemoveAllListeners clears runtime listeners so each button carries exactly
        // one handler from here.
        RefreshReadyUpState();

        if (readyUpButton != null)
        {
            readyUpButton.onClick.RemoveAllListeners();
            readyUpButton.onClick.AddListener(OnReadyUpButtonClicked);
        }

        if (rejoinButton != null)
        {
            rejoinButton.onClick.RemoveAllListeners();
            rejoinButton.onClick.AddListener(OnRejoinClicked);
        }

        // PostMatch button click listener initialization
        if (postMatchButton != null)
        {
            postMatchButton.onClick.RemoveAllListeners();
            postMatchButton.onClick.AddListener(() =>
            {
                Debug.Log("BUTTON CLICK");
                Debug.Log("currentFixture NULL ? " + (currentFixture == null));

                FixturesListingController.Instance.OnClickPostMatch(currentFixture);
            });
        }


    }

    /// <summary>
    /// Packs the fixture and the user's participant state into the input TournamentFeatureLogic
    /// evaluates. Callers guard fixtureData against null before calling, because this method
    /// dereferences it directly.
    /// </summary>
    private TournamentFeatureContext BuildKnockoutGroupContext()
    {
        var fixtures = GameData.Instance.getFixturesResponse;

        // Missing or non-positive settings fall back to defaults: countdown_start_at of 0 or null
        // gives 5 minutes, 10 gives 10; check_in_buffer does the same with a default of 2.
        int timerMins = fixtures != null && fixtures.countdown_start_at.GetValueOrDefault() > 0
            ? fixtures.countdown_start_at.Value
            : 5;

        int bufferMins = fixtures != null && fixtures.check_in_buffer.GetValueOrDefault() > 0
            ? fixtures.check_in_buffer.Value
            : 2;

        var readyStatus = ReadyStatus.None;
        var gamePlayStatus = GamePlayStatus.Unknown;

        if (fixtureData.match_participants != null)
        {
            // Only the first participant whose player_id equals the logged-in user id is read; if
            // none matches, readiness stays None and game-play status Unknown.
            foreach (var participant in fixtureData.match_participants)
            {
                if (participant.player_id == GameSessionManager.Instance.userID)
                {
                    readyStatus = TournamentStatusParser.ParseReadyStatus(participant.ready_status);
                    gamePlayStatus = TournamentStatusParser.ParseGamePlayStatus(participant.game_play_status);
                    break;
                }
            }
        }

        // NowUtc comes from serverTime, so repeated calls within a countdown give results that
        // move with the ticking server clock.
        return new TournamentFeatureContext
        {
            TournamentId = fixtureData.tournament_id,
            RegistrationStatus = RegistrationStatus.Approved, // Logged-in participants only.
            HasLiveMatch = true,
            StageType = TournamentStatusParser.ParseStageType(fixtureData.type, false, false),
            MatchStatus = TournamentStatusParser.ParseMatchStatus(fixtureData.status),
            ReadyStatus = readyStatus,
            GamePlayStatus = gamePlayStatus,
            MatchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at),
            MatchEndUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.end_at),
            NowUtc = serverTime.NowUtc,
            CountdownMinutes = timerMins,
            BufferMinutes = bufferMins
        };
    }

    /// <summary>
    /// Decides the knockout/group status line in priority order: non-scheduled fixtures get the
    /// static label, offline tournaments get their own countdown, starts more than 24 hours away
    /// get the static label, and only then is TournamentFeatureLogic consulted. isMatchStartedShown
    /// is cleared first so it is true only while this call wrote MATCH STARTED.
    /// </summary>
    private void UpdateKnockoutGroupStatusText()
    {
        if (fixtureData == null || statusText == null) return;
        isMatchStartedShown = false;

        string fixtureStatus = fixtureData.status?.ToLower().Trim() ?? "";
        if (fixtureStatus != "scheduled")
        {
            ApplyStaticStatusDisplay();
            return;
        }

        if (isOfflineTournament)
        {
            UpdateOfflineScheduledStatusText();
            return;
        }

        DateTime startUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);
        // A start time that failed to parse comes back as DateTime.MinValue and skips the 24-hour
        // test, so evaluation still proceeds. Example: start 30 hours away shows the static label,
        // 3 hours away goes on to the evaluation.
        if (startUtc != DateTime.MinValue && (startUtc - serverTime.NowUtc).TotalHours > 24)
        {
            ApplyStaticStatusDisplay();
            return;
        }

        var context = BuildKnockoutGroupContext();
        var uiState = TournamentFeatureLogic.Evaluate(in context);

        if (uiState.ShowRejoin)
            return;   // RefreshReadyUpState toggles the Rejoin button; status text unchanged.

        // When the evaluated state asks for neither the started text nor a timer, the previous
        // status text is left untouched.
        if (uiState.ShowMatchStartedText)
        {
            isMatchStartedShown = true;
            statusText.text = "MATCH STARTED";
            statusText.color = defaultStatusColor;
        }
        else if (uiState.ShowTimerText)
        {
            // Only the buffer countdown gets the BUFFER TIME prefix and the cancelled colour; any
            // other timer kind shows a bare clock in the default colour.
            string prefix = uiState.TimerKind == TimerTextKind.BufferCountdown ? "BUFFER TIME " : "";
            statusText.text = prefix + TournamentTimeFormatter.FormatClock(uiState.TimerRemaining);
            statusText.color = uiState.TimerKind == TimerTextKind.BufferCountdown
                ? cancelledColor
                : defaultStatusColor;
        }
    }

    /// <summary>
    /// Offline scheduled rows have three outcomes: an unparsable start falls back to the static
    /// label, a start more than 24 hours away or already passed shows SCHEDULED, and anything in
    /// between shows the remaining time. Example: start 90 minutes ahead gives a 90-minute span to
    /// FormatClock.
    /// </summary>
    private void UpdateOfflineScheduledStatusText()
    {
        DateTime startUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);
        if (startUtc == DateTime.MinValue)
        {
            ApplyStaticStatusDisplay();
            return;
        }

        TimeSpan remaining = startUtc - serverTime.NowUtc;
        if (remaining.TotalHours > 24 || remaining <= TimeSpan.Zero)
        {
            statusText.text = "SCHEDULED";
            statusText.color = defaultStatusColor;
            return;
        }

        // Do NOT change to "MATCH STARTED" — offline rounds start via "Start Next Round".
        statusText.text = TournamentTimeFormatter.FormatClock(remaining);
        statusText.color = defaultStatusColor;
    }

    /// <summary>
    /// Window fixtures are handed to UpdateWindowModeStatus; every other fixture is labelled from
    /// matchStatus, with unknown values shown uppercased and an empty status giving empty text.
    /// </summary>
    private void ApplyStaticStatusDisplay()
    {
        if (fixtureData != null && fixtureData.type != null && fixtureData.type.ToLower().Trim() == "window")
        {
            UpdateWindowModeStatus();
            return;
        }

        isLiveStatusShown = matchStatus == "live";
        if (matchStatus == "live")
        {
            statusText.text = "LIVE";
            statusText.color = defaultStatusColor;
        }
        else if (matchStatus == "completed")
        {
            statusText.text = "COMPLETED";
            statusText.color = completedColor;
        }
        else if (matchStatus == "cancelled")
        {
            statusText.text = "CANCELLED";
            statusText.color = cancelledColor;
        }
        else
        {
            statusText.text = matchStatus.ToUpper();
            statusText.color = defaultStatusColor;
        }
    }

    /// <summary>
    /// Publishes the match, tournament and the user's team id for the screens that run after Ready
    /// Up or Rejoin. teamID is written only when the user is found among the participants;
    /// otherwise it keeps its previous value.
    /// </summary>
    private void SaveSessionContextData()
    {
        if (fixtureData == null)
            return;

        GameSessionManager.Instance.matchID = fixtureData.id;
        GameSessionManager.Instance.tournamentID = fixtureData.tournament_id;

        if (fixtureData.match_participants != null)
        {
            foreach (var participant in fixtureData.match_participants)
            {
                if (participant.player_id == GameSessionManager.Instance.userID)
                {
                    GameSessionManager.Instance.teamID = participant.team_id;
                    Debug.Log("[Session Sync] Saved Tournament ID: " + fixtureData.tournament_id + ", Match ID: " + fixtureData.id + ", Team ID: " + participant.team_id);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The internet guard receives this method as its callback and a false result drops the click;
    /// session mode and ids are set before the rejoin coroutine starts so it reads the current
    /// fixture.
    /// </summary>
    private void OnRejoinClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnRejoinClicked)) return;
        if (fixtureData == null)
            return;

        GameSessionManager.Instance.gameSourceScreen = "FixtureListingScreen";
        GameSessionManager.Instance.currentGameMode = GameMode.Compete;
        SaveSessionContextData();

        Debug.Log("Rejoin Clicked : " + fixtureData.id);


        // The coroutine runs on this MonoBehaviour, so Unity stops it if the cell's GameObject is
        // deactivated or destroyed.
        StartCoroutine(TournamentRejoinService.RejoinFlow(this));


    }

    /// <summary>
    /// ProceedWithReadyUp is handed to the low-memory guard as its callback; when the guard returns
    /// true the flow continues immediately.
    /// </summary>
    private void OnReadyUpButtonClicked()
    {
        if (!UiManager.Instance.GuardLowMemory(ProceedWithReadyUp)) return;
        ProceedWithReadyUp();
    }

    /// <summary>
    /// Routes Ready Up by match kind: window matches go to the hot-lap quick play, time trials are
    /// validated and checked in through TimeTrialMatchCheckinAPI, and everything else goes to the
    /// player-confirmation popup for team stages or the check-in screen.
    /// </summary>
    private void ProceedWithReadyUp()
    {
        GameSessionManager.Instance.gameSourceScreen = "FixtureListingScreen";

        if (fixtureData == null)
            return;

        SaveSessionContextData();

        Debug.Log("Ready Up Clicked : " + fixtureData.id);


        if (fixtureData.type != null && fixtureData.type.ToLower().Trim() == "window")
        {
            if (MainUtility_Script.Instance != null)
            {
                MainUtility_Script.Instance.QuickPlayHotLapButtonClicked();
            }
            return;

        }
        if (isTimeTrialMatch)
        {
            string currentStatus = GetFixtureStatus();
            bool timeOver = IsTimeTrialTimeOver();
            bool attemptsCompleted = AreTimeTrialAttemptsCompleted();

            // Any terminal condition blocks the time-trial check-in and immediately re-renders
            // status and buttons so the row reflects why the tap did nothing.
            if (
                currentStatus == "cancelled" ||
                currentStatus == "completed" ||
                timeOver ||
                attemptsCompleted)
            {
                Debug.Log(
                    "TIME TRIAL - READY UP BLOCKED. Status: " + currentStatus +
                    " TimeOver: " + timeOver +
                    " Exhausted: " + attemptsCompleted
                );

                UpdateTimeTrialStatus();
                RefreshReadyUpState();
                return;
            }

            // When start_at does not parse, the time-trial branch is skipped and execution
            // continues into the normal check-in flow below.
            DateTime utcBased = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);

            if (utcBased != DateTime.MinValue)
            {
                DateTime now = serverTime.NowUtc;

                Debug.Log("START TIME : " + utcBased);
                Debug.Log("CURRENT CALC UTC : " + now);

                if (now < utcBased)
                {
                    Debug.Log("TIME TRIAL - MATCH NOT STARTED");

                    // Show Match Not Started popup
                    if (FixturesListingController.Instance != null)
                    {
                        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.matchNotStarted);
                    }

                    return;
                }

                Debug.Log("TIME TRIAL - MATCH STARTED");

                // The retry callback is OnReadyUpButtonClicked, so a retry passes through the
                // low-memory guard again before reaching this point.
                if (!UiManager.Instance.GuardInternetConnection(OnReadyUpButtonClicked)) return;

                isCurrentTimeTrialMatch = true;

                Debug.Log("Saving Match ID = " + fixtureData.id);

                GameSessionManager.Instance.matchID = fixtureData.id;

                TimeTrialMatchCheckinAPI.Instance.APITimeTrialMatchCheckin(
                    fixtureData.id,
                    GameSessionManager.Instance.userID
                );
                return;
            }
        }

        Debug.LogWarning("FALLING TO NORMAL CHECKIN FLOW");


        // stage_mode is compared case- and whitespace-insensitively; if neither the listing
        // controller nor the navigation director exists, the tap has no effect.
        if (fixtureData.stage_mode?.ToLower().Trim() == "team" &&
        FixturesListingController.Instance != null)
        {
            FixturesListingController.Instance.OpenConfirmPlayerPopup(fixtureData);
        }
        else if (NavigationDirector.Instance != null)
        {

            GameSessionManager.Instance.currentGameMode = GameMode.Compete;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.checkInScreen);

        }

    }

    /// <summary>
    /// Besides toggling interactable, dims the first child TextMeshProUGUI to alpha 0.4 when
    /// disabled and restores 1 when enabled, keeping its RGB.
    /// </summary>
    private void SetButtonInteractable(Button button, bool interactable)
    {
        if (button == null) return;
        button.interactable = interactable;
        TextMeshProUGUI txt = button.GetComponentInChildren<TextMeshProUGUI>();
        if (txt != null)
        {
            Color c = txt.color;
            c.a = interactable ? 1f : 0.4f;
            txt.color = c;
        }
    }

    /// <summary>
    /// Post Match is interactable only when the fixture is not cancelled and is either completed or
    /// a time trial whose end time has passed. Example: a time trial with status "live" and end_at
    /// in the past enables it.
    /// </summary>
    private void UpdatePopupButtonStates()
    {
        string fixtureStatus = GetFixtureStatus();
        bool cancelled = fixtureStatus == "cancelled";
        bool isMatchCompletedOrTimeBased = fixtureStatus == "completed" || (isTimeTrialMatch && IsTimeTrialTimeOver());

        SetButtonInteractable(postMatchButton, !cancelled && isMatchCompletedOrTimeBased);
        RefreshDownloadButtonVisibility();
    }

    /// <summary>
    /// Fixture-cell Download Asset must hide once its fixture is terminal or
    /// its time window has passed — including the days after the match ends.
    /// </summary>
    private bool ShouldHideDownloadAsset()
    {
        // With no fixture bound nothing is hidden. The knockout time-over check builds a fresh
        // context on each call, and Update calls this every frame.
        if (fixtureData == null) return false;

        string fixtureStatus = GetFixtureStatus();
        bool cancelled = fixtureStatus == "cancelled";
        bool matchCompletedOrEnded =
            fixtureStatus == "completed" ||
            (isTimeTrialMatch && IsTimeTrialTimeOver());
        bool knockoutTimeOver = !isTimeTrialMatch && !isWindowMatch &&
            TournamentFeatureLogic.IsMatchTimeOver(BuildKnockoutGroupContext());

        return cancelled || matchCompletedOrEnded || isWindowMatchFinished ||
               knockoutTimeOver || isLiveStatusShown || isMatchStartedShown;
    }

    /// <summary>
    /// Visibility here only ever goes one way: the button is hidden, never shown again; re-showing
    /// happens only in RefreshAssetStatusAsync.
    /// </summary>
    private void RefreshDownloadButtonVisibility()
    {
        if (downloadBtn == null || !downloadBtn.gameObject.activeSelf) return;
        if (ShouldHideDownloadAsset())
            downloadBtn.gameObject.SetActive(false);
    }


    /// <summary>
    /// Prefers the fixture's current status, normalized (" Completed " becomes "completed"), and
    /// falls back to the matchStatus snapshot when the fixture's status is empty.
    /// </summary>
    private string GetFixtureStatus()
    {
        if (fixtureData != null && !string.IsNullOrEmpty(fixtureData.status))
        {
            return fixtureData.status.ToLower().Trim();
        }

        return matchStatus;
    }
    /// <summary>
    /// Always false for non-time-trial rows; otherwise true once the server clock reaches the
    /// resolved end time, and false when no end time can be resolved.
    /// </summary>
    private bool IsTimeTrialTimeOver()
    {
        if (!isTimeTrialMatch || fixtureData == null)
            return false;

        DateTime? endUtc = GetTimeTrialEndUtc();
        return endUtc.HasValue && serverTime.NowUtc >= endUtc.Value;
    }

    /// <summary>
    /// A time-trial's fixture-level end_at may be empty while the structure end_time
    /// is populated. Falls back to the structure so the end time can still be computed.
    /// </summary>
    private DateTime? GetTimeTrialEndUtc()
    {
        if (fixtureData == null)
            return null;

        string raw = !string.IsNullOrEmpty(fixtureData.end_at)
            ? fixtureData.end_at
            : fixtureData.structure?.end_time;

        // An empty source or an unparsable value yields null, which callers treat as a time trial
        // without a known end.
        if (string.IsNullOrEmpty(raw))
            return null;

        DateTime utc = TournamentTimeFormatter.ParseIsoToUtc(raw);
        return utc == DateTime.MinValue ? (DateTime?)null : utc;
    }

    private void ShowTimeTrialStatus(string text, Color color)
    {
        if (statusText != null)
        {
            statusText.gameObject.SetActive(true);
            statusText.text = text;
            statusText.color = color;
        }

        if (attemptsLeftText != null)
        {
            attemptsLeftText.gameObject.SetActive(false);
        }
    }

    private void ShowTimeTrialAttempts(string text)
    {
        if (statusText != null)
        {
            statusText.gameObject.SetActive(false);
        }

        if (attemptsLeftText != null)
        {
            attemptsLeftText.gameObject.SetActive(true);
            attemptsLeftText.text = text;
            attemptsLeftText.color = completedColor;
        }
    }

    /// <summary>
    /// Unlimited attempts never count as exhausted, and a total of 0 disables the check. Example:
    /// total 3 with 3 completed gives true; total 0 with 5 completed gives false.
    /// </summary>
    private bool AreTimeTrialAttemptsCompleted()
    {
        return !unlimitedAttempts &&
               totalAttempts > 0 &&
               completedAttempts >= totalAttempts;
    }

    /// <summary>Parses the fixture's end_at as UTC. Null when end_at is empty or unparsable.</summary>
    private DateTime? GetWindowEndUtc()
    {
        if (fixtureData == null || string.IsNullOrEmpty(fixtureData.end_at))
            return null;

        DateTime endUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.end_at);

        return endUtc == DateTime.MinValue ? (DateTime?)null : endUtc;
    }

    /// <summary>
    /// Order matters: the clock, match kind and attempt counters are set before any status text is
    /// drawn, participation is resolved before the status dispatch and highlight, and button state
    /// is refreshed last so it sees everything bound above.
    /// </summary>
    public void SetData(GameData.MatchListingData fixture, bool enableHighlight, bool enableThreeDot)
    {


        this.fixtureData = fixture;
        currentFixture = fixture;
        // The OR means an offline flag, once set on this cell, survives later SetData calls even
        // if the new fixture's stage_mode is online.
        isOfflineTournament = isOfflineTournament || TournamentStatusParser.IsOffline(fixture.stage_mode);
        serverTime.Reset(GameData.Instance.getFixturesResponse?.current_time);

        // Type matching ignores case and surrounding spaces, so " Time_Trial " counts as a time
        // trial.
        isTimeTrialMatch =
            fixture.type != null &&
            fixture.type.ToLower().Trim() == "time_trial";

        isWindowMatch =
            fixture.type != null &&
            fixture.type.ToLower().Trim() == "window";



        // Resets visibility left by any earlier binding so the status line, not the attempts line,
        // is the default.
        if (attemptsLeftText != null)
            attemptsLeftText.gameObject.SetActive(false);

        if (statusText != null)
            statusText.gameObject.SetActive(true);






        if (isTimeTrialMatch)
        {
            if (fixture.structure != null)
            {

                Debug.Log("MATCH ID = " + fixture.id);
                Debug.Log("SERVER completed_attempts = " + fixture.structure.completed_attempts);
                Debug.Log("SERVER total_attempts = " + fixture.structure.no_of_attempts);


                // A null no_of_attempts becomes 0, which AreTimeTrialAttemptsCompleted treats as
                // never exhausted. With a null structure the counters keep whatever values they
                // held before.
                SetTimeTrialData(
                    fixture.structure.no_of_attempts ?? 0,
                    fixture.structure.completed_attempts,
                    fixture.structure.unlimited_attempts
                );
            }

            UpdateTimeTrialStatus();
        }

        if (isWindowMatch)
        {
            if (fixture.structure != null)
            {
                // Window matches default a null no_of_attempts to 1, unlike the 0 used for time
                // trials.
                totalAttempts = fixture.structure.no_of_attempts ?? 1;
                completedAttempts = fixture.structure.completed_attempts;
                unlimitedAttempts = fixture.structure.unlimited_attempts;
            }
        }

        Debug.Log("MATCH TYPE = " + fixture.type);
        Debug.Log("IS TIME TRIAL = " + isTimeTrialMatch);


        matchStatus =
         fixture.status != null
         ? fixture.status.ToLower().Trim()
         : "";

        if (threeDotButton != null)
        {
            // Listeners are cleared even when the button will be hidden, so a disabled three-dot
            // never keeps a handler from an earlier binding.
            threeDotButton.onClick.RemoveAllListeners();

            threeDotButton.gameObject.SetActive(enableThreeDot);

            // Moving the button to the last sibling makes Unity's UI draw it above the other
            // children of its parent.
            threeDotButton.transform.SetAsLastSibling();

            threeDotButton.interactable = true;

            if (enableThreeDot)
            {
                threeDotButton.onClick.AddListener(OnThreeDotClicked);
            }
        }

        // "-" is shown when start_at is empty; FormatDate and FormatTime also return "-" when the
        // string does not parse.
        dateText.text =
            string.IsNullOrEmpty(fixture.start_at)
            ? "-"
            : FormatDate(fixture.start_at);

        timeText.text =
            string.IsNullOrEmpty(fixture.start_at)
            ? "-"
            : FormatTime(fixture.start_at);

        stageText.text =
            string.IsNullOrEmpty(fixture.stage_name)
            ? "-"
            : fixture.stage_name.ToUpper();

        trackText.text =
            fixture.track == null ||
            string.IsNullOrEmpty(fixture.track.name)
            ? "-"
            : fixture.track.name.ToUpper();

        // Reset before the scan so a rebound cell never inherits participation from its previous
        // fixture.
        isLoggedInUserParticipant = false;

        if (fixture.match_participants != null)
        {
            Debug.Log("LOGIN USER => " + GameSessionManager.Instance.userID);

            foreach (var p in fixture.match_participants)
            {
                Debug.Log("PARTICIPANT => " + p.player_id);

                if (p.player_id == GameSessionManager.Instance.userID)
                {
                    isLoggedInUserParticipant = true;
                    break;
                }
            }
        }
        // Window Match Count & Group Name Logic
        if (matchCountObj != null) matchCountObj.SetActive(true);

        if (matchCountText != null)
        {
            // rounds is a string; null, non-numeric, zero or negative values all display as 1.
            // Example: "20" shows "Match : 20", "abc" shows "Match : 1".
            int count = int.TryParse(fixture.rounds, out int r) ? r : 0;

            if (count <= 0) count = 1; 

            matchCountText.text = "Match : " + count.ToString();

        }

        if (groupNameText != null)
        {
            string groupName = fixture.group_name;

            // An empty or missing group name hides the group container rather than showing blank
            // text.
            if (!string.IsNullOrEmpty(groupName))
            {
                groupNameObj.SetActive(true);
                groupNameText.text = groupName;
            }
            else
            {
                groupNameObj.SetActive(false);
            }
        }
        // Picks the initial status line: window fixtures use the window lifecycle, scheduled
        // matches the user plays in get the live knockout text, and everything else the static
        // label. Time-trial rows also pass through here; Update rewrites their text each frame
        // through UpdateTimeTrialStatus.
        if (fixtureData.type != null && fixtureData.type.ToLower().Trim() == "window")
        {
            UpdateWindowModeStatus();
        }
        else if (isLoggedInUserParticipant && matchStatus == "scheduled")
        {
            UpdateKnockoutGroupStatusText();
        }
        else
        {
            ApplyStaticStatusDisplay();
        }

        int extraParticipants =
            fixture.match_participants == null
            ? 0
            : fixture.match_participants.Count;

        // Three avatars are shown, so only the remainder is counted. Example: 5 participants gives
        // "+ 2 MORE"; 3 or fewer gives empty text.
        extraParticipantsText.text =
            extraParticipants <= 3
            ? ""
            : "+ " + (extraParticipants - 3) + " MORE";

        Debug.Log("SET PARTICIPANT AVATAR CALLED");

        if (fixture.match_participants != null)
        {
            Debug.Log("MATCH PARTICIPANTS COUNT = " + fixture.match_participants.Count);
        }

        // Slots 0 to 2 map to the three profile roots; each root is hidden when the fixture has no
        // participant at that index.
        SetParticipantProfile(profile1, participantIcon1, fixture, 0);
        SetParticipantProfile(profile2, participantIcon2, fixture, 1);
        SetParticipantProfile(profile3, participantIcon3, fixture, 2);

        if (participantsButton != null)
        {
            participantsButton.onClick.RemoveAllListeners();

            participantsButton.onClick.AddListener(() =>
            {
                OnParticipantsClicked();
            });
        }
        var fixturesResponseData = GameData.Instance.getFixturesResponse;
        // Evaluated once at bind time and passed to the asset coroutine, so a finished match keeps
        // Download Asset hidden even if its assets turn out to be outdated.
        bool isMatchOver = ShouldHideDownloadAsset();

        // SUBSCRIBE TO DOWNLOAD BUTTON CLICK
        if (downloadBtn != null)
        {
            downloadBtn.onClick.RemoveAllListeners();
            // The lambda captures this call's fixture and response, so the click uses the data
            // from the binding that registered it until SetData runs again.
            downloadBtn.onClick.AddListener(() => {

                OnDownloadAssetButtonClicked(
                    fixture.tournament_id,
                    fixturesResponseData.tournament_version,
                    fixture.track?.id,
                    fixture.track?.version
                );

                Debug.Log("📥 Download Asset Button Clicked - Tournament ID: " +
                    fixture.tournament_id + ", Version: " + fixturesResponseData.tournament_version);
            });
        }

        if (isOfflineTournament)
        {
            // Offline tournaments have no live assets to check — hide Download Asset
            // and treat as asset-up-to-date so Ready Up Button is never blocked.
            isAssetUpToDate = true;
            if (downloadBtn != null) downloadBtn.gameObject.SetActive(false);
            RefreshReadyUpState();
        }
        else
        {
            // At this point isAssetUpToDate still holds its earlier value; the coroutine calls
            // RefreshReadyUpState again once the version check completes.
            RefreshReadyUpState();

            int requestId = ++assetCheckRequestId;
            StartCoroutine(RefreshAssetStatusAsync(fixture, fixturesResponseData, isMatchOver, requestId));
        }


        Debug.Log("CHECK MATCH => " + fixture.id);
        Debug.Log("ENABLE HIGHLIGHT PARAM => " + enableHighlight);
        Debug.Log("IS LOGIN USER PARTICIPANT => " + isLoggedInUserParticipant);
        Debug.Log("HIGHLIGHT BG ASSIGNED => " + (highlightBg != null));

        if (highlightBg != null)
        {
            highlightBg.SetActive(enableHighlight && isLoggedInUserParticipant);

            Debug.Log("Highlight Active = " + (enableHighlight && isLoggedInUserParticipant));

        }
        else
        {
            Debug.LogError("HighlightBg not assigned in prefab");

        }

        // Final refresh after highlight and the asset branch so buttons and Post Match reflect
        // every flag set during this binding.
        RefreshReadyUpState();
        UpdatePopupButtonStates();

        if (popUpBG != null)
        {
            popUpBG.SetActive(false);
        }
    }

    /// <summary>
    /// Passes its inputs to the download screen through GameSessionManager fields, all written
    /// before PushScreen so the screen reads this fixture's values.
    /// </summary>
    private void OnDownloadAssetButtonClicked(string tournamentID, string serverVersion, string trackID, string trackVersion)
    {
        // Store both tournament ID and version for proper download and version management
        GameSessionManager.Instance.downloadAssetNavigationSource = "Fixtures";
        GameSessionManager.Instance.downloadAssetTournamentID = tournamentID;
        GameSessionManager.Instance.downloadAssetTournamentVersion = serverVersion;

        // For tournaments, freePlay version fields are empty
        GameSessionManager.Instance.downloadAssetFreePlayID = "";
        GameSessionManager.Instance.downloadAssetFreePlayVersion = "";

        // Track info from fixture JSON
        GameSessionManager.Instance.downloadAssetTrackID = trackID;
        GameSessionManager.Instance.downloadAssetTrackVersion = trackVersion;

        // Also set the old variable for backward compatibility if needed
        GameSessionManager.Instance.tournamentID = tournamentID;

        Debug.Log($"📱 [SingleTournamentDetailScreenUIScript] Navigating to download assets screen for tournament {tournamentID}");

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsScreen);
        }
    }

    /// <summary>
    /// Draws the window-match status line. It needs a non-empty end_at and statusText, handles
    /// cancellation first, then maps the lifecycle phase from TournamentFeatureLogic to text;
    /// phases without a case leave the text unchanged. isWindowMatchFinished is cleared at the
    /// start so it reflects only this evaluation.
    /// </summary>
    private void UpdateWindowModeStatus()
    {
        if (fixtureData == null ||
            string.IsNullOrEmpty(fixtureData.end_at) ||
            statusText == null)
            return;

        try
        {
            isWindowMatchFinished = false;

            if (GetFixtureStatus() == "cancelled")
            {
                statusText.text = "CANCELLED";
                statusText.color = cancelledColor;
                return;
            }

            DateTime startUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);
            DateTime endUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.end_at);

            // A start that fails to parse is still passed on as DateTime.MinValue, but an
            // unparsable end stops the update with the previous text left in place.
            if (endUtc == DateTime.MinValue)
                return;

            var window = TournamentFeatureLogic.EvaluateFixtureLifecycle(
                serverTime.NowUtc,
                startUtc,
                endUtc,
                0,
                0,
                false,
                true,
                totalAttempts,
                completedAttempts,
                unlimitedAttempts);
            // The tuple's first item is the lifecycle phase and the second the time span that
            // phase reports, used below for countdown and end text.
            FixtureLifecycleStatus currentWindowStatus = window.Item1;
            TimeSpan remainingTime = window.Item2;

            switch (currentWindowStatus)
            {
                case FixtureLifecycleStatus.Countdown:
                    // Countdowns more than 24 hours out show SCHEDULED; closer ones show the clock
                    // on a second line under MATCH STARTS IN.
                    if (remainingTime.TotalHours > 24)
                        statusText.text = "SCHEDULED";
                    else
                        statusText.text = "MATCH STARTS IN\n" + TournamentTimeFormatter.FormatClock(remainingTime);

                    statusText.color = defaultStatusColor;
                    break;

                case FixtureLifecycleStatus.Completed:
                    isWindowMatchFinished = true;
                    // A participant who submitted zero window laps sees "INCOMPLETED" instead of "COMPLETED".
                    if (isLoggedInUserParticipant && completedAttempts <= 0)
                    {
                        statusText.text = "INCOMPLETED";
                        statusText.color = cancelledColor;
                    }
                    else
                    {
                        statusText.text = "COMPLETED";
                        statusText.color = completedColor;
                    }
                    SetButtonInteractable(postMatchButton, true);
                    break;

                case FixtureLifecycleStatus.WindowLive:
                    // Long-running window (window in days) — show local end date instead of a countdown.
                    if (remainingTime.TotalHours > 24)
                    {
                        // Ordinal suffix for the end day in local time: 1, 21 and 31 get ST, 2 and
                        // 22 ND, 3 and 23 RD, everything else (including 11, 12 and 13) TH.
                        // Example: day 2 at 14:05 gives "02ND" followed by the uppercased month,
                        // year and "02:05 PM".
                        DateTime endLocal = endUtc.ToLocalTime();
                        string suffix = "TH";
                        int day = endLocal.Day;

                        switch (day)
                        {
                            case 1:
                            case 21:
                            case 31:
                                suffix = "ST";
                                break;

                            case 2:
                            case 22:
                                suffix = "ND";
                                break;

                            case 3:
                            case 23:
                                suffix = "RD";
                                break;
                        }

                        string formattedDate = string.Format(
                            "{0:D2}{1} {2}",
                            day,
                            suffix,
                            endLocal.ToString("MMM yyyy hh:mm tt").ToUpper()
                        );

                        statusText.text = formattedDate;
                        statusText.color = defaultStatusColor;
                    }
                    else
                    {
                        // Uses TextMeshPro rich-text colour tags, so the label and clock get their
                        // own colours regardless of statusText.color.
                        statusText.text = "<color=white>ENDS IN</color>\n" +
                                             "<color=green>" + TournamentTimeFormatter.FormatClock(remainingTime) + "</color>";
                    }
                    break;
            }
        }
        catch (Exception ex)
        {
            // Any exception here is only logged; the status text keeps whatever it showed before
            // the failure.
            Debug.LogError("End Time Parse Error : " + ex.Message);
        }
    }

    /// <summary>
    /// Gates the action buttons in priority order: offline tournaments, non-participants and
    /// outdated assets all show Ready Up disabled and hide Rejoin; only after those checks does the
    /// per-kind logic for time trial, window and knockout/group decide interactability.
    /// </summary>
    private void RefreshReadyUpState()
    {
        if (isOfflineTournament)
        {
            // Skip profile/participant/asset guards — those fields are unpopulated for offline fixtures.
            // Both buttons stay disabled (matches live non-participant behaviour).
            if (readyUpButton != null)
            {
                readyUpButton.gameObject.SetActive(true);
                SetButtonInteractable(readyUpButton, false);
            }
            if (rejoinButton != null)
            {
                rejoinButton.gameObject.SetActive(false);
                SetButtonInteractable(rejoinButton, false);
            }
            return;
        }

        // Non-participant → show Ready Up button but keep it non-interactable.
        if (!isLoggedInUserParticipant)
        {
            if (readyUpButton != null)
            {
                readyUpButton.gameObject.SetActive(true);
                SetButtonInteractable(readyUpButton, false);
            }
            if (rejoinButton != null)
            {
                rejoinButton.gameObject.SetActive(false);
                SetButtonInteractable(rejoinButton, false);
            }

            // PostMatch stays independently gated by fixture status.
            string fixtureStatus = fixtureData?.status?.ToLower().Trim() ?? "";
            bool cancelled = fixtureStatus == "cancelled";
            bool isMatchCompletedOrTimeBased = fixtureStatus == "completed"
                || (isTimeTrialMatch && IsTimeTrialTimeOver());

            SetButtonInteractable(postMatchButton, !cancelled && isMatchCompletedOrTimeBased);
            return;
        }


        if (!isAssetUpToDate)
        {
            if (readyUpButton != null)
            {
                readyUpButton.gameObject.SetActive(true);
                SetButtonInteractable(readyUpButton, false);
            }
            if (rejoinButton != null)
            {
                rejoinButton.gameObject.SetActive(false);
                SetButtonInteractable(rejoinButton, false);
            }

            return;
        }

        if (isTimeTrialMatch)
        {
            readyUpButton.gameObject.SetActive(true);
            rejoinButton.gameObject.SetActive(false);

            string fixtureStatus = GetFixtureStatus();
            bool timeOver = IsTimeTrialTimeOver();
            bool attemptsCompleted = AreTimeTrialAttemptsCompleted();

            // Example: total 2 attempts with 2 completed makes attemptsCompleted true, so Ready Up
            // is disabled and Post Match is enabled below.
            bool canCheckIn =
                fixtureStatus != "cancelled" &&
                fixtureStatus != "completed" &&
                !timeOver &&
                !attemptsCompleted;

            DateTime utc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);
            DateTime? endUtc = GetTimeTrialEndUtc();

            // With no resolvable end time the window check is skipped, so an open-ended time trial
            // is interactable from a parsed start as long as the terminal checks pass.
            bool canInteract =
                canCheckIn &&
                utc != DateTime.MinValue &&
                (!endUtc.HasValue ||
                 TournamentFeatureLogic.CanCheckInFixture(
                     serverTime.NowUtc,
                     utc,
                     0,
                     endUtc,
                     true,
                     false,
                     totalAttempts,
                     completedAttempts,
                     unlimitedAttempts,
                     false));

            SetButtonInteractable(readyUpButton, canInteract);

            SetButtonInteractable(
                postMatchButton,
                !(fixtureStatus == "cancelled") &&
                (fixtureStatus == "completed" || timeOver || attemptsCompleted)
            );
        }
        else if (isWindowMatch)
        {
            readyUpButton.gameObject.SetActive(true);
            rejoinButton.gameObject.SetActive(false);

            string fixtureStatus = GetFixtureStatus();

            DateTime startDate = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);
            DateTime? endDate = GetWindowEndUtc();
            // Window Ready Up requires the playable-round flag, a non-cancelled status, a parsed
            // start and approval from CanCheckInFixture; a null end date is passed through to that
            // check as is.
            bool canInteract =
            isCurrentPlayableWindowRound &&
            fixtureStatus != "cancelled" &&
            startDate != DateTime.MinValue &&
            TournamentFeatureLogic.CanCheckInFixture(
                serverTime.NowUtc,
                startDate,
                0,
                endDate,
                false,
                true,
                totalAttempts,
                completedAttempts,
                unlimitedAttempts, false);

            Debug.Log(
                $"[WindowReadyUp] id={fixtureData.id} " +
                $"status={fixtureStatus} " +
                $"completedAttempts={completedAttempts} " +
                $"startTime={startDate:o} " +
                $"endTime={endDate:o} " +
                $"nowUtc={serverTime.NowUtc:o} " +
                $"isCurrentPlayableWindowRound={isCurrentPlayableWindowRound} " +
                $"canCheckIn={canInteract}");

            SetButtonInteractable(readyUpButton, canInteract);
        }
        else
        {
            // Missing button references or fixture leave the buttons as they are.
            if (readyUpButton == null || rejoinButton == null || fixtureData == null)
                return;

            string fixtureStatus = fixtureData.status?.ToLower().Trim() ?? "";
            // Terminal knockout fixtures keep Ready Up visible but disabled, hide Rejoin, and
            // enable Post Match only for completed ones.
            if (fixtureStatus == "completed" || fixtureStatus == "cancelled")
            {
                readyUpButton.gameObject.SetActive(true);
                SetButtonInteractable(readyUpButton, false);
                rejoinButton.gameObject.SetActive(false);
                SetButtonInteractable(postMatchButton, fixtureStatus == "completed");
                return;
            }

            TournamentFeatureContext context = BuildKnockoutGroupContext();
            TournamentUIState uiState = TournamentFeatureLogic.Evaluate(in context);

            // Ready Up and Rejoin are mutually exclusive in visibility; only the visible one has
            // its interactable state updated.
            readyUpButton.gameObject.SetActive(!uiState.ShowRejoin);
            if (!uiState.ShowRejoin)
                SetButtonInteractable(readyUpButton, uiState.CheckInInteractable);

            rejoinButton.gameObject.SetActive(uiState.ShowRejoin);
            if (uiState.ShowRejoin)
                SetButtonInteractable(rejoinButton, uiState.RejoinInteractable);
        }
    }

    /// <summary>
    /// Checks asynchronously whether the tournament assets are up to date, and only
    /// applies the result if no newer cell data arrived meanwhile.
    /// </summary>
    private IEnumerator RefreshAssetStatusAsync(
        GameData.MatchListingData fixture,
        GameData.GetFixturesListingResponse fixturesResponseData,
        bool isMatchOver,
        int requestId)
    {
        // Stays false if the callback never runs, which leaves Ready Up disabled and lets Download
        // Asset show.
        bool isUpToDate = false;

        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(
            fixture.tournament_id,
            fixturesResponseData?.tournament_version,
            fixture.track?.id,
            fixture.track?.version,
            result => isUpToDate = result);

        // Cell was rebound/destroyed while the check ran — drop the stale result.
        if (this == null || requestId != assetCheckRequestId) yield break;

        isAssetUpToDate = isUpToDate;

        if (downloadBtn != null)
            downloadBtn.gameObject.SetActive(!isUpToDate && !isOfflineTournament && !isMatchOver);

        RefreshReadyUpState();
    }

    /// <summary>
    /// Toggles the action popup. A tap while it is open just closes it without an API call; window
    /// fixtures fetch details first and open through WindowModeAPIForFixtureCallback, while other
    /// fixtures close every other cell's popup, refresh Post Match and open immediately.
    /// </summary>
    private void OnThreeDotClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnThreeDotClicked)) return;

        if (fixtureData == null)
        {
            return;
        }

        string currentMatchID = fixtureData.id;
        string currentPlayerID = GameSessionManager.Instance.userID;


        // Prevent redundant state validation API calls
        // when toggling closed the active popup panel.
        if (popUpBG != null && popUpBG.activeSelf)
        {
            popUpBG.SetActive(false);
            Debug.Log("Popup panel toggled off manually. Skipping redundant window structure API layer.");
            return;
        }

        if (fixtureData.type != null &&
            fixtureData.type.ToLower().Trim() == "window")
        {
            if (WindowModeAPIForFixtureScreen.Instance != null)
            {
                WindowModeAPIForFixtureScreen.Instance.APIforWindowModeForFixtureList(
                    currentMatchID,
                    currentPlayerID,
                    this);
            }
        }
        else
        {
            CloseAllOtherCellPopups();
            UpdatePopupButtonStates();

            if (popUpBG != null)
            {
                bool isOpeningPopup = !popUpBG.activeSelf;
                popUpBG.SetActive(isOpeningPopup);

                if (isOpeningPopup && FixturesListingController.Instance != null)
                    FixturesListingController.Instance.RegisterOpenedFixturePopup(this);
            }
        }

        Debug.Log("Three dot clicked for match: " + fixtureData.id);
    }

    /// <summary>
    /// Called after the window-details request for this cell. It opens the popup the same way as
    /// the non-window path, then copies completed attempts from the response and the totals from
    /// the fixture structure, and finally refreshes the buttons so Ready Up reflects the new
    /// counts.
    /// </summary>
    public void WindowModeAPIForFixtureCallback()
    {
        CloseAllOtherCellPopups();
        UpdatePopupButtonStates();

        if (popUpBG != null)
        {
            bool isOpeningPopup = !popUpBG.activeSelf;
            popUpBG.SetActive(isOpeningPopup);

            if (isOpeningPopup && FixturesListingController.Instance != null)
                FixturesListingController.Instance.RegisterOpenedFixturePopup(this);
        }

        var data = GameData.Instance.windowsMatchDetailsResponseForFixtureList.data;
        if (data != null && fixtureData != null && fixtureData.structure != null)
        {
            try
            {
                completedAttempts = data.completed_attempts;
                totalAttempts = fixtureData.structure.no_of_attempts ?? 1;
                unlimitedAttempts = fixtureData.structure.unlimited_attempts;

                bool canplayAttempt = (completedAttempts == 0);

                // Liveness here uses the structure's start_time and end_time, not the
                // fixture-level start_at and end_at; if either fails to parse, the playability
                // flag keeps its previous value.
                DateTime startUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.structure.start_time);
                DateTime endUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.structure.end_time);

                if (startUtc != DateTime.MinValue && endUtc != DateTime.MinValue)
                {
                    DateTime now = serverTime.NowUtc;
                    bool isCurrentlyLive = now >= startUtc && now < endUtc;

                    canPlayWindowMode = canplayAttempt && isCurrentlyLive;
                }
            }
            catch (Exception ex)
            {
                Debug.LogError("Error evaluating window mode timings inside callback from listing struct data: " + ex.Message);
                canPlayWindowMode = false;
            }
        }
        else
        {
            canPlayWindowMode = false;
        }

        RefreshReadyUpState();
    }

    private void CloseAllOtherCellPopups()
    {
        // Includes inactive objects so hidden cells cannot keep a popup open; the lookup covers
        // every cell in the loaded scenes.
        FixtureCellUI[] allCells = FindObjectsByType<FixtureCellUI>(FindObjectsInactive.Include, FindObjectsSortMode.None);

        foreach (FixtureCellUI cell in allCells)
        {
            if (cell == null || cell == this) continue;

            if (cell.popUpBG != null)
            {
                cell.popUpBG.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Passes the whole fixture to the listing controller, which shows the participants popup;
    /// nothing happens if the controller is missing.
    /// </summary>
    private void OnParticipantsClicked()
    {
        Debug.Log("Participants clicked for match: " + fixtureData.id);

        if (FixturesListingController.Instance != null)
        {
            FixturesListingController.Instance.OpenParticipantsPopup(fixtureData);
        }
    }

    /// <summary>
    /// DateTime.TryParse uses the current culture. ToLocalTime converts UTC or unspecified values
    /// to device time and leaves values already parsed as local unchanged; the result is month
    /// abbreviation, two-digit day and two-digit year, uppercased.
    /// </summary>
    string FormatDate(string utcDate)
    {
        DateTime dt;

        if (DateTime.TryParse(utcDate, out dt))
        {
            return dt
                .ToLocalTime()
                .ToString("MMM dd, yy")
                .ToUpper();
        }

        return "-";
    }

    /// <summary>
    /// Same parsing and local conversion as FormatDate, rendered as a 12-hour clock with an AM/PM
    /// designator.
    /// </summary>
    string FormatTime(string utcDate)
    {
        DateTime dt;

        if (DateTime.TryParse(utcDate, out dt))
        {
            return dt
                .ToLocalTime()
                .ToString("hh:mm tt");
        }

        return "-";
    }

    void SetParticipantProfile(
        GameObject profileRoot,
        Image avatarImage,
        GameData.MatchListingData fixture,
        int index
    )
    {
        // Participants are displayed in list order, so index 0 to 2 are simply the first three
        // entries.
        bool hasParticipant =
            fixture != null &&
            fixture.match_participants != null &&
            fixture.match_participants.Count > index;

        if (profileRoot != null)
            profileRoot.SetActive(hasParticipant);

        if (!hasParticipant || avatarImage == null)
            return;

        string avatarUrl = fixture.match_participants[index].player_avatar_url;

        // With an empty avatar URL the image keeps whatever sprite and colour it already had.
        if (string.IsNullOrEmpty(avatarUrl))
            return;
        avatarImage.color = Color.white;
        // The download is requested only while the cell is active in the hierarchy; a cell bound
        // while inactive shows no new avatar until SetData runs again.
        if (gameObject.activeInHierarchy)
            DownloadImage(avatarUrl, avatarImage);
    }

    static void DownloadImage(string url, Image target)
    {
        if (target == null || string.IsNullOrWhiteSpace(url)) return;
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(url, target);
        }
    }

    /// <summary>
    /// Stores the attempt counters and picks the attempts display: unlimited shows UNLIMITED, a
    /// non-positive total returns early without the final button refresh, no attempts left shows
    /// ATTEMPTS COMPLETED and enables Post Match, one or more completed shows the remaining count,
    /// and zero completed keeps the status line. Example: total 3 with 1 completed gives "ATTEMPTS
    /// LEFT : 2". The display logic runs only when attemptsLeftText is assigned.
    /// </summary>
    public void SetTimeTrialData(int noOfAttempts, int completed, bool unlimited)
    {
        Debug.Log("RECEIVED completedAttempts = " + completed);

        Debug.Log(
         "SET DATA -> " +
         gameObject.name +
         " totalAttempts=" +
         totalAttempts
        );

        totalAttempts = noOfAttempts;
        completedAttempts = completed;
        unlimitedAttempts = unlimited;

        if (statusText != null)
            statusText.gameObject.SetActive(true);

        if (attemptsLeftText != null)
            attemptsLeftText.gameObject.SetActive(false);
        if (attemptsLeftText != null)
        {
            if (unlimitedAttempts)
            {
                ShowTimeTrialAttempts("ATTEMPTS LEFT : UNLIMITED");
            }
            else
            {
                if (totalAttempts <= 0)
                    return;

                Debug.Log("CELL NAME = " + gameObject.name);
                Debug.Log("noOfAttempts = " + noOfAttempts);
                Debug.Log("completed = " + completed);

                int left = totalAttempts - completedAttempts;

                if (left <= 0)
                {
                    ShowTimeTrialStatus("ATTEMPTS COMPLETED", completedColor);
                    SetButtonInteractable(postMatchButton, true);
                    RefreshReadyUpState();
                    return;
                }

                if (completedAttempts >= 1)
                {
                    ShowTimeTrialAttempts("ATTEMPTS LEFT : " + left);
                }
                else
                {
                    attemptsLeftText.gameObject.SetActive(false);
                }

                Debug.Log("LEFT = " + left);
            }
        }
        RefreshReadyUpState();
    }

    /// <summary>
    /// Renders the time-trial status in priority order: cancelled, completed or past the end,
    /// attempts exhausted, then non-scheduled rows not yet checked into, and finally the lifecycle
    /// countdown or attempts display. Update calls this every frame for time-trial rows.
    /// </summary>
    public void UpdateTimeTrialStatus()
    {
        if (fixtureData == null)
            return;

        string fixtureStatus = GetFixtureStatus();

        bool timeOver = IsTimeTrialTimeOver();
        bool attemptsCompleted = AreTimeTrialAttemptsCompleted();

        if (fixtureStatus == "cancelled")
        {
            ShowTimeTrialStatus("CANCELLED", cancelledColor);
            SetButtonInteractable(readyUpButton, false);
            SetButtonInteractable(postMatchButton, false);
            return;
        }


        if (fixtureStatus == "completed" || timeOver)
        {
            ShowTimeTrialStatus("COMPLETED", completedColor);
            SetButtonInteractable(readyUpButton, false);
            SetButtonInteractable(postMatchButton, true);
            return;
        }


        if (attemptsCompleted)
        {
            ShowTimeTrialStatus("ATTEMPTS COMPLETED", completedColor);
            SetButtonInteractable(readyUpButton, false);
            SetButtonInteractable(postMatchButton, true);
            return;
        }


        if (!isCurrentTimeTrialMatch && fixtureStatus != "scheduled")
        {
            ApplyStaticStatusDisplay();
            return;
        }

        DateTime matchStartUtc = TournamentTimeFormatter.ParseIsoToUtc(fixtureData.start_at);

        // An unparsable start leaves the status line untouched.
        if (matchStartUtc == DateTime.MinValue)
            return;

        DateTime? matchEndUtc = GetTimeTrialEndUtc();

        FixtureLifecycleStatus timeTrialStatus;
        TimeSpan timeTrialRemaining = TimeSpan.Zero;

        // With a known end the phase comes from TournamentFeatureLogic; without one it is computed
        // here: before start it is a countdown, after start Unlimited or Live. Live has no case
        // below, so it leaves the text unchanged. Example: start 2 hours ahead and no end gives
        // MATCH STARTS IN with a 2-hour clock.
        if (matchEndUtc.HasValue)
        {
            var lifecycle = TournamentFeatureLogic.EvaluateFixtureLifecycle(
                serverTime.NowUtc,
                matchStartUtc,
                matchEndUtc,
                0,
                0,
                true,
                false,
                totalAttempts,
                completedAttempts,
                unlimitedAttempts);
            timeTrialStatus = lifecycle.Item1;
            timeTrialRemaining = lifecycle.Item2;
        }
        else if (serverTime.NowUtc < matchStartUtc)
        {
            timeTrialStatus = FixtureLifecycleStatus.Countdown;
            timeTrialRemaining = matchStartUtc - serverTime.NowUtc;
        }
        else
        {
            timeTrialStatus = unlimitedAttempts
                ? FixtureLifecycleStatus.Unlimited
                : FixtureLifecycleStatus.Live;
        }

        switch (timeTrialStatus)
        {
            case FixtureLifecycleStatus.Countdown:
                if (timeTrialRemaining.TotalHours > 24)
                {
                    ShowTimeTrialStatus("SCHEDULED", Color.white);
                }
                else
                {
                    ShowTimeTrialStatus(
                        "MATCH STARTS IN " + TournamentTimeFormatter.FormatClock(timeTrialRemaining),
                        Color.white);
                }
                break;

            case FixtureLifecycleStatus.Unlimited:
                ShowTimeTrialAttempts("ATTEMPTS LEFT : UNLIMITED");
                break;

            case FixtureLifecycleStatus.AttemptsRemaining:
                // Math.Max clamps the display at 0, so 5 completed against 3 allowed shows 0
                // rather than -2.
                int left = Math.Max(totalAttempts - completedAttempts, 0);
                ShowTimeTrialAttempts("ATTEMPTS LEFT : " + left);
                break;

            case FixtureLifecycleStatus.Completed:
                ShowTimeTrialStatus("ATTEMPTS COMPLETED", completedColor);
                SetButtonInteractable(readyUpButton, false);
                SetButtonInteractable(postMatchButton, true);
                break;
        }
    }
}
