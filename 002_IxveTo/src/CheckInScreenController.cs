/*
 * Drives the tournament check-in screen. It fills its panels from the participant details cached
 * in GameData.Instance.getParticipantDetailsV2.data and sends the check-in request. The public
 * Load methods and InitializeCheckInButtonState all read that shared cache, so they give results
 * only after it has been filled; OnEnable itself only starts a fresh participants request. The
 * check-in button's interactable state follows MatchTimerManager events, which are subscribed in
 * InitializeCheckInButtonState and removed in OnDisable. A check-in click passes a connection
 * guard, refreshes participants and cars in a coroutine, looks up the player's team and hands the
 * request to CheckInAPI; CheckinAPISuccessCallBack then pushes the next screen.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// Fields are UI references wired in the Inspector and may be left unassigned; most writes check
/// them for null first.
/// </summary>
public class CheckInScreenController : MonoBehaviour
{
    [Header("Tournament Cell")]
    public Image tournamentImage;
    public TextMeshProUGUI tournamentNameText;
    public TextMeshProUGUI tournamentDescriptionText;
    public TextMeshProUGUI trackNameText;
    public TextMeshProUGUI startsInText;
    public TextMeshProUGUI prizePoolText;
    public TextMeshProUGUI playersCountText;
    [Header("Navigation")]
    public NavigationDirector.UIScreen homeScreen = NavigationDirector.UIScreen.dashBoardScreen;

    [Header("Check-In Window")]
    public TextMeshProUGUI checkInOpenText;
    public TextMeshProUGUI checkInCloseText;

    [Header("Check-In Status Section")]
    public TextMeshProUGUI checkInStatusTitleText;
    public TextMeshProUGUI checkInStatusSubText;
    public TextMeshProUGUI checkInStatusDescriptionText;

    [Header("Car Section")]
    public Image carImage;
    public TextMeshProUGUI carNameText;
    public TextMeshProUGUI carYearText;

    [Header("Driver Section")]
    public Image driverImage;
    public TextMeshProUGUI driverNameText;
    public TextMeshProUGUI driverAgeText;

    [Header("Pro Tip Section")]
    public TextMeshProUGUI proTipText;

    [Header("Requirements Section")]
    public TextMeshProUGUI requirementRow1Text;
    public TextMeshProUGUI requirementRow2Text;
    public TextMeshProUGUI requirementRow3Text;
    public TextMeshProUGUI requirementRow4Text;
    public TextMeshProUGUI importantNoteText;

    [Header("View Full Rules Popup")]
    public GameObject viewFullRulesPopup;
    public TextMeshProUGUI fullRulesContentText;
    public Button viewRulesButton;
    public Button fullRulesCloseButton;
    /// <summary>
    /// Hidden on every enable, then shown by SetFavoriteStar only when the loaded tournament is
    /// marked as a favorite.
    /// </summary>
    [SerializeField] private GameObject favoriteStarButton;

    [Header("Timer Section")]
    public TextMeshProUGUI timerStatusText;
    /// <summary>
    /// Faded to 0.15 alpha when there are no check-in rules, so the disabled View Rules button also
    /// looks inactive.
    /// </summary>
    public CanvasGroup viewRulesButtonCanvasGroup;

    [Header("Check-In Button")]
    public Button checkInButton;
    /// <summary>
    /// UpdatePrize puts this font and its material on prizePoolText before writing the prize
    /// string.
    /// </summary>
    public TMP_FontAsset notoSansFont;

    private void OnEnable()
    {
        // Starts a participants-listing request every time the screen becomes active; the panels
        // themselves are filled by the public Load methods, not here.
        GetParticipantsListAPIController.Instance.APIforGetParticipantsListing(null, true, false);
        if (viewRulesButton != null)
        {
            // Removing before adding keeps repeated enables from stacking duplicate click
            // handlers, since removing an unregistered listener does nothing.
            viewRulesButton.onClick.RemoveListener(OnViewFullRuleClick);
            viewRulesButton.onClick.AddListener(OnViewFullRuleClick);
        }

        if (fullRulesCloseButton != null)
        {
            fullRulesCloseButton.onClick.RemoveListener(CloseViewFullRulesPopup);
            fullRulesCloseButton.onClick.AddListener(CloseViewFullRulesPopup);
        }

        if (viewFullRulesPopup != null)
        {
            // The popup and favorite star start hidden on each enable; the star comes back only
            // through LoadTournamentCellFromGameData.
            viewFullRulesPopup.SetActive(false);
        }

        if (favoriteStarButton != null)
        {
            favoriteStarButton.SetActive(false);
        }
    }

    /// <summary>
    /// Wires the check-in button to MatchTimerManager and sets its starting state. It needs the
    /// participant details to be cached first, and it returns early, touching neither subscriptions
    /// nor the button, when the data or the timer singleton is missing.
    /// </summary>
    public void InitializeCheckInButtonState()
    {
        var data = GameData.Instance.getParticipantDetailsV2.data;

        if (data == null)
        {
            Debug.Log("Check-In button data null");
            return;
        }

        if (MatchTimerManager.Instance == null)
        {
            Debug.Log("MatchTimerManager instance null");
            return;
        }

        // Ensure no duplicate subscriptions
        MatchTimerManager.Instance.OnCountdownStarted -= EnableCheckInButton;
        MatchTimerManager.Instance.OnMatchStarted -= DisableCheckInButton;

        // Subscribe cleanly
        MatchTimerManager.Instance.OnCountdownStarted += EnableCheckInButton;
        // The Initialize call below receives start_at and current_time as given, and a null
        // countdown_start_at or check_in_buffer is passed as 0.
        MatchTimerManager.Instance.OnMatchStarted += DisableCheckInButton;

        // Initialize timer
        MatchTimerManager.Instance.Initialize(
            data.start_at,
            data.current_time,
            data.countdown_start_at ?? 0,
            data.check_in_buffer ?? 0
        );

        // Initial button state
        if (!MatchTimerManager.Instance.IsMatchStarted)
        {
            // Enabled only before the match starts and while the countdown or the buffer is
            // running; every other case disables it. Later changes arrive through
            // EnableCheckInButton and DisableCheckInButton.
            if (MatchTimerManager.Instance.IsCountdownStarted ||
                MatchTimerManager.Instance.IsBufferRunning)
            {
                SetCheckInButtonState(true);
            }
            else
            {
                SetCheckInButtonState(false);
            }
        }
        else
        {
            SetCheckInButtonState(false);
        }
    }

    /// <summary>
    /// Shows the star only when is_favorite is present and equal to 1; null data, a missing value
    /// or any other number hides it.
    /// </summary>
    private void SetFavoriteStar(GameData.GetParticipantData data)
    {
        if (favoriteStarButton == null)
        {
            Debug.LogError("FavoriteStarButton reference not assigned");
            return;
        }

        bool isFavorite = data != null &&
                          data.is_favorite.HasValue &&
                          data.is_favorite.Value == 1;

        favoriteStarButton.SetActive(isFavorite);
    }

    /// <summary>
    /// Sets the font and its shared material before the text, then ForceMeshUpdate rebuilds the
    /// text mesh at once instead of at the next layout pass.
    /// </summary>
    public void UpdatePrize(string prize)
    {
        if (notoSansFont != null)
        {
            prizePoolText.font = notoSansFont;
            prizePoolText.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }
        prizePoolText.text = prize;
        prizePoolText.ForceMeshUpdate();
    }

    /// <summary>
    /// Handler for MatchTimerManager.OnCountdownStarted.
    /// </summary>
    private void EnableCheckInButton()
    {
        Debug.Log("Countdown Started → Enable Check-In Button");
        SetCheckInButtonState(true);
    }

    /// <summary>
    /// Handler for OnMatchStarted; it also overwrites the timer status text, which nothing in this
    /// class sets back.
    /// </summary>
    private void DisableCheckInButton()
    {
        Debug.Log("Match Started → Disable Check-In Button");
        SetCheckInButtonState(false);
        if (timerStatusText != null)
        {
            timerStatusText.text = "MATCH STARTED";
        }
    }

    private void SetCheckInButtonState(bool isEnabled)
    {
        if (checkInButton != null)
        {
            checkInButton.interactable = isEnabled;
        }
    }

    /// <summary>
    /// Unsubscribes so a hidden screen stops toggling its button. Enabling the screen again does
    /// not resubscribe; only a new InitializeCheckInButtonState call does.
    /// </summary>
    private void OnDisable()
    {
        if (MatchTimerManager.Instance != null)
        {
            MatchTimerManager.Instance.OnCountdownStarted -= EnableCheckInButton;
            MatchTimerManager.Instance.OnMatchStarted -= DisableCheckInButton;
        }
    }
    /// <summary>
    /// Fills the tournament summary card from the cache. Null strings become empty text and a null
    /// participant count becomes blank.
    /// </summary>
    public void LoadTournamentCellFromGameData()
    {
        var data = GameData.Instance.getParticipantDetailsV2?.data;

        if (data == null)
        {
            Debug.Log("CheckInScreen tournament data is null");
            return;
        }

        SetFavoriteStar(data);

        if (tournamentNameText != null)
        {
            tournamentNameText.text = data.tournament_name ?? "";
        }

        if (tournamentDescriptionText != null)
        {
            tournamentDescriptionText.text = data.tournament_description ?? "";
        }

        if (trackNameText != null)
        {
            trackNameText.text = data.track_name ?? "";
        }

        if (playersCountText != null)
        {
            playersCountText.text = data.no_of_participants.HasValue
                ? data.no_of_participants.ToString()
                : "";
        }

        // A null or empty first_prize clears the text without changing its font.
        if (!string.IsNullOrEmpty(data.first_prize))
        {
            UpdatePrize(data.first_prize);
        }
        else
        {
            prizePoolText.text = "";
        }

        if (TryConvertUtcToLocal(data.start_at, out DateTime startLocal))
        {
            if (startsInText != null)
            {
                // start_at is shown in device-local time as day, abbreviated month and 12-hour
                // time with the AM/PM designator, using the current culture's names.
                startsInText.text = startLocal.ToString("dd MMM hh:mm tt");
            }
        }
        else
        {
            if (startsInText != null)
            {
                startsInText.text = "";
            }
        }

        if (tournamentImage != null)
        {
            // With no thumbnail the image is disabled rather than left showing a previous sprite.
            if (!string.IsNullOrEmpty(data.thumbnail_url))
            {
                tournamentImage.enabled = true;

                // If the downloader singleton is missing, the image stays enabled with whatever
                // sprite it already had.
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(
                        data.thumbnail_url,
                        tournamentImage
                    );
                }
            }
            else
            {
                tournamentImage.enabled = false;
            }
        }
    }

    /// <summary>
    /// Parses an API timestamp as UTC and converts it to device-local time. AssumeUniversal reads a
    /// string with no offset as UTC, and AdjustToUniversal keeps the parsed value in UTC, so
    /// ToLocalTime shifts it exactly once: 12:00 with no offset becomes 17:30 on a UTC+5:30 device.
    /// Null, empty or unparseable input returns false with MinValue.
    /// </summary>
    private bool TryConvertUtcToLocal(string utcDateTime, out DateTime localDateTime)
    {
        localDateTime = DateTime.MinValue;

        if (string.IsNullOrEmpty(utcDateTime))
        {
            return false;
        }

        if (DateTime.TryParse(
                utcDateTime,
                CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
                out DateTime parsedUtc))
        {
            localDateTime = parsedUtc.ToLocalTime();
            return true;
        }

        return false;
    }

    /// <summary>
    /// Shows when check-in opens and closes around the start: open is start minus
    /// countdown_start_at minutes, and close is start plus check_in_buffer minutes. For a start at
    /// 15:00 with 30 and 10 this gives 14:30 and 15:10. Null values count as 0, which makes both
    /// times equal the start. The texts stay unchanged if the data or start time is missing.
    /// </summary>
    public void LoadCheckInWindowFromGameData()
    {
        var data = GameData.Instance.getParticipantDetailsV2?.data;

        if (data == null)
        {
            return;
        }

        if (!TryConvertUtcToLocal(data.start_at, out DateTime startLocal))
        {
            return;
        }

        int countdownStartAt = data.countdown_start_at ?? 0;
        int checkInBuffer = data.check_in_buffer ?? 0;

        DateTime openTime = startLocal.AddMinutes(-countdownStartAt);
        DateTime closeTime = startLocal.AddMinutes(checkInBuffer);

        if (checkInOpenText != null)
        {
            // The quoted '/' keeps a literal slash instead of the culture's date separator.
            checkInOpenText.text = openTime.ToString("dd'/'MM, hh:mm tt");
        }

        if (checkInCloseText != null)
        {
            checkInCloseText.text = closeTime.ToString("dd'/'MM, hh:mm tt");
        }
    }

    /// <summary>
    /// Writes fixed status texts, then updates the View Rules button from the rules cached at this
    /// moment.
    /// </summary>
    public void LoadStaticCheckInSections()
    {
        if (checkInStatusTitleText != null)
        {
            checkInStatusTitleText.text = "READY TO CHECK-IN";
        }

        if (checkInStatusDescriptionText != null)
        {
            checkInStatusDescriptionText.text = "Once you check-in, you will be locked in and ready for the tournament.";
        }

        if (checkInStatusSubText != null)
        {
            checkInStatusSubText.text = "You are eligible to participate.";
        }

        UpdateViewRulesButtonState();
    }

    /// <summary>
    /// The button is interactable and fully opaque only when at least one check-in rule exists. A
    /// null anywhere along the chain, or an empty list, disables it and fades it to 0.15.
    /// </summary>
    private void UpdateViewRulesButtonState()
    {
        bool hasRules =
            GameData.Instance?.getParticipantDetailsV2?.data?.tournament_rules?.check_in_rules != null &&
            GameData.Instance.getParticipantDetailsV2.data.tournament_rules.check_in_rules.Count > 0;

        // Enable / Disable button
        if (viewRulesButton != null)
        {
            viewRulesButton.interactable = hasRules;
        }

        // Fade UI using CanvasGroup
        if (viewRulesButtonCanvasGroup != null)
        {
            viewRulesButtonCanvasGroup.alpha = hasRules ? 1f : 0.15f;
        }
    }

    /// <summary>
    /// Finds the signed-in player by matching player_id against GameSessionManager.Instance.userID,
    /// skipping null entries and taking the first match, then fills the car and driver panels. When
    /// the data, the list or the player is missing it returns before writing anything, including
    /// the fixed tip and requirement texts at the end.
    /// </summary>
    public void LoadCarAndDriverSectionFromGameData()
    {
        var data = GameData.Instance.getParticipantDetailsV2?.data;

        if (data == null ||
            data.participants == null ||
            data.participants.Count == 0)
        {
            Debug.Log("No participant data found for Car/Driver section");
            return;
        }

        string currentPlayerId =
            GameSessionManager.Instance.userID;

        GameData.GetParticipantList currentPlayer = null;

        for (int i = 0; i < data.participants.Count; i++)
        {
            if (data.participants[i] != null &&
                data.participants[i].player_id == currentPlayerId)
            {
                currentPlayer = data.participants[i];
                break;
            }
        }

        if (currentPlayer == null)
        {
            Debug.Log("Current player not found in participants");
            return;
        }

        // =========================================================
        // CAR SECTION
        // =========================================================
        if (currentPlayer.selected_car != null)
        {
            // A null selected_car leaves the whole car panel as it was.
            if (carNameText != null)
            {
                carNameText.text =
                    currentPlayer.selected_car.car_name ?? "";
            }

            if (carYearText != null)
            {
                carYearText.text =
                    currentPlayer.selected_car.year.HasValue
                    ? currentPlayer.selected_car.year.ToString()
                    : "";
            }

            if (carImage != null)
            {
                if (!string.IsNullOrEmpty(
                        currentPlayer.selected_car.thumbnail))
                {
                    carImage.enabled = true;

                    if (ImageDownloader.Instance != null)
                    {
                        Debug.Log("Downloading Car Image : " + currentPlayer.selected_car.thumbnail);
                        ImageDownloader.Instance.DownloadImage(
                            currentPlayer.selected_car.thumbnail,
                            carImage
                        );
                    }
                }
                else
                {
                    carImage.enabled = false;
                }
            }
        }

        // =========================================================
        // DRIVER SECTION
        // =========================================================
        if (currentPlayer.driver != null)
        {
            // Likewise, a null driver leaves the driver panel unchanged.
            if (driverNameText != null)
            {
                driverNameText.text =
                    currentPlayer.driver.driver_name ?? "";
            }

            if (driverAgeText != null)
            {
                // An age of 24 renders as "Age : 24"; a missing age gives blank text.
                driverAgeText.text =
                    currentPlayer.driver.age.HasValue
                    ? "Age : " + currentPlayer.driver.age.ToString()
                    : "";
            }

            if (driverImage != null)
            {
                if (!string.IsNullOrEmpty(
                        currentPlayer.driver.preview_image))
                {
                    driverImage.enabled = true;

                    if (ImageDownloader.Instance != null)
                    {
                        Debug.Log("Downloading Driver Image : " + currentPlayer.driver.preview_image);
                        ImageDownloader.Instance.DownloadImage(
                            currentPlayer.driver.preview_image,
                            driverImage
                        );
                    }
                }
                else
                {
                    driverImage.enabled = false;
                }
            }
        }
        // These fixed texts are written only once the current player has been found above.
        if (proTipText != null)
        {
            proTipText.text = "Check-in to avoid last minute issues and secure your spot!";
        }

        if (requirementRow1Text != null)
        {
            requirementRow1Text.text = "Account Level 10+";
        }

        if (requirementRow2Text != null)
        {
            requirementRow2Text.text = "Stable Internet Connection";
        }

        if (requirementRow3Text != null)
        {
            requirementRow3Text.text = "No Active Server Ban";
        }

        if (requirementRow4Text != null)
        {
            requirementRow4Text.text = "Tournament Rules Accepted";
        }

        if (importantNoteText != null)
        {
            importantNoteText.text =
                "Once checked in you must be ready when the match starts. " +
                "Missing the match may result in disqualification.";
        }
    }

    /// <summary>
    /// Does nothing when NavigationDirector is absent.
    /// </summary>
    public void OnClickBack()
    {
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
    }
    /// <summary>
    /// Rebuilds the popup text from the current cache on every open, so rules cached after the
    /// screen appeared are still shown.
    /// </summary>
    public void OnViewFullRuleClick()
    {
        LoadCheckInRulesToPopup();

        if (viewFullRulesPopup != null)
        {
            viewFullRulesPopup.SetActive(true);
        }
    }

    public void OnViewFullRuleCloseClick()
    {
        if (viewFullRulesPopup != null)
        {
            viewFullRulesPopup.SetActive(false);
        }
    }

    /// <summary>
    /// Joins the rules into bullet lines separated by a blank line, with no trailing separator:
    /// rules A and B give "• A\n\n• B". When there are no rules, a fixed message is shown instead.
    /// </summary>
    private void LoadCheckInRulesToPopup()
    {
        var data = GameData.Instance.getParticipantDetailsV2?.data;

        if (fullRulesContentText == null)
        {
            return;
        }

        if (data == null ||
            data.tournament_rules == null ||
            data.tournament_rules.check_in_rules == null ||
            data.tournament_rules.check_in_rules.Count == 0)
        {
            fullRulesContentText.text = "No check-in rules available.";
            return;
        }

        string rulesText = "";

        for (int i = 0; i < data.tournament_rules.check_in_rules.Count; i++)
        {
            rulesText += "• " + data.tournament_rules.check_in_rules[i];

            if (i < data.tournament_rules.check_in_rules.Count - 1)
            {
                rulesText += "\n\n";
            }
        }

        fullRulesContentText.text = rulesText;
    }
    public void CloseViewFullRulesPopup()
    {
        if (viewFullRulesPopup != null)
        {
            viewFullRulesPopup.SetActive(false);
        }
    }


    /// <summary>
    /// Continues only when UiManager's connection guard returns true; the guard receives this same
    /// method as its argument.
    /// </summary>
    public void OnClickCheckIn()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnClickCheckIn))
        {
            return;
        }

        ProceedWithCheckIn();
    }

    /// <summary>
    /// Clears the session's grace-disconnect flag before the coroutine starts.
    /// </summary>
    private void ProceedWithCheckIn()
    {
        GameSessionManager.Instance.isGraceDisconnect = false;
        StartCoroutine(CheckInFlow());
    }

    /// <summary>
    /// Coroutine that disables the button, waits for RefreshParticipantsAndLoadCars, and then reads
    /// the refreshed cache to build the request.
    /// </summary>
    private IEnumerator CheckInFlow()
    {
        Debug.Log("🚀 Check-In Flow Started");
        if (checkInButton != null)
        {
            checkInButton.interactable = false;
        }
        bool loadSuccess = false;
        bool loadFailed = false;

        // STEP 1 → REFRESH + LOAD CARS
        yield return StartCoroutine(
            MainUtility_Script.Instance.RefreshParticipantsAndLoadCars(
                onSuccess: () =>
                {
                    Debug.Log("✅ Cars Loaded Successfully");
                    loadSuccess = true;
                },
                onFailure: () =>
                {
                    Debug.LogError("❌ Car Loading Failed");
                    loadFailed = true;
                }
            )
        );

        // Both flags start false, so if neither callback ran, the case counts as a failure too:
        // the button is re-enabled and the flow stops. It continues only when onSuccess fired and
        // onFailure did not.
        if (loadFailed || !loadSuccess)
        {
            Debug.LogError("❌ Flow Stopped");
            if (checkInButton != null)
            {
                checkInButton.interactable = true;
            }
            yield break;
        }

        Debug.Log("🚗 Cars Ready");

        // STEP 2 → GET PLAYER
        var data = GameData.Instance.getParticipantDetailsV2?.data;
        string playerId = GameSessionManager.Instance.userID;

        GameData.GetParticipantList currentPlayer = null;

        // Reads the participants list as refreshed by step 1, matching player_id exactly.
        for (int i = 0; i < data.participants.Count; i++)
        {
            if (data.participants[i].player_id == playerId)
            {
                currentPlayer = data.participants[i];
                break;
            }
        }
        if (currentPlayer == null)
        {
            Debug.LogError("❌ Player Not Found");
            yield break;
        }
        // STEP 3 → PARAMS
        string tournamentId = GameSessionManager.Instance.tournamentID;
        string matchId = GameSessionManager.Instance.matchID;

        string player_id = GameSessionManager.Instance.userID;

        // team_id comes from the first participant whose player_id equals the user id; when none
        // is found it stays null and is sent as null.
        string teamId = null;
        if (GameData.Instance != null && GameData.Instance.getParticipantDetailsV2?.data?.participants != null)
        {
            GameData.GetParticipantList userInParticipants = GameData.Instance.getParticipantDetailsV2.data.participants.Find(p => p.player_id == player_id);
            if (userInParticipants != null)
            {
                teamId = userInParticipants.team_id;
            }
        }
        Debug.Log($"[CheckIn] User: {player_id} | TeamID: {teamId}");

        // Tells the API whether check-in is happening during the buffer window; it is false when
        // the timer singleton is absent.
        bool isBufferActive = false;
        if (MatchTimerManager.Instance != null)
        {
            isBufferActive = MatchTimerManager.Instance.IsBufferRunning;
        }
        // No result is awaited here, and the button stays disabled after the call.
        CheckInAPI.Instance.APIforCheckIn(
           tournamentId,
           matchId,
           teamId,
           player_id,
           true,
           isBufferActive,
           "car-uuid-123",
           "customized"
       );
    }
    /// <summary>
    /// Pushes tournamentCheckInScreen onto the navigation stack when called after a successful
    /// check-in.
    /// </summary>
    public void CheckinAPISuccessCallBack()
    {
        Debug.Log("✅ Check-In API Success Callback");
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentCheckInScreen);
        }
    }
    /// <summary>
    /// Opens the menu popup through NavigationDirector.
    /// </summary>
    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }
}
