using System;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class NotifyMePopup : MonoBehaviour
{
    public static NotifyMePopup Instance;

    [Header("Main Buttons")]
    public Button closeButton;
    public Button confirmButton;
    public Button cancleButton;

    [Header("Selection Buttons")]
    public Button emailSelectionButton;
    public Button pushSelectionButton;
    public Button smsSelectionButton;

    [Serializable]
    public class NotificationTab
    {
        public GameObject iconSelected;
        public GameObject optionSelected;
        public GameObject selectBG;
    }

    [Header("UI States")]
    public NotificationTab emailTab;
    public NotificationTab pushTab;
    public NotificationTab smsTab;
    public GameObject tournamentStartIn;
    public GameObject tournamentStarted;
    public GameObject loadingBar;

    public TextMeshProUGUI tournamentName;
    public TextMeshProUGUI tournamentStartTimeText;
    public TextMeshProUGUI tournamentRegisterCount;
    public TextMeshProUGUI tournamentPrizePoolAmt;
    public Image tournamentBannerImage;

    public TMP_Dropdown reminderTimeDropdown;

    private List<string> selectedNotifications = new List<string>();

    // --- Reminder dropdown state ---
    // Catalog of all possible reminder options (display label → minutes before closure).
    // Maintained in ascending order; at runtime we only show the subset whose minute
    // value is still before the tournament closes, so users can't pick a reminder
    // fire-time that has already passed. If the closing time changes while the popup
    // is open, call PopulateReminderDropdown(remaining) to rebuild the list.
    private static readonly (string label, int minutes)[] ReminderOptionCatalog = new[]
    {
        ("5 MINUTES",  5),
        ("10 MINUTES", 10),
        ("30 MINUTES", 30),
        ("1 HOUR",     60),
        ("2 HOURS",    120),
        ("3 HOURS",    180),
        ("4 HOURS",    240),
        ("5 HOURS",    300),
    };
    // Associates each label shown in the dropdown with its minute value, so the
    // selected option can be resolved back to a concrete fire-time at confirm.
    private readonly List<int> currentReminderOptionMinutes = new List<int>();

    // --- Caption/Arrow repositioning when the dropdown has no selectable reminders ---
    // The dropdown's caption area normally has an Arrow (right), a padded caption on
    // the left, and a "LowerSideText" (bottom-right). When no reminders are available,
    // we stretch the caption across the full width with no padding and hide both
    // the Arrow and LowerSideText so the message can sit more centered visually.
    private Transform         reminderArrowTransform;
    private Transform         reminderLowerSideTextTransform;
    private RectTransform     reminderCaptionRect;
    private Vector2           reminderCaptionOriginalAnchorMin;
    private Vector2           reminderCaptionOriginalAnchorMax;
    private Vector2           reminderCaptionOriginalOffsetMin;
    private Vector2           reminderCaptionOriginalOffsetMax;
    private bool              reminderVisualsCached = false;

    private TournamentListingController listingController;

    private DateTime tournamentStartDateTime;
    private DateTime serverBaseDateTime;
    private float elapsedSinceLastServerUpdate;
    private bool datesParsedSuccessfully = false;

    private string tournamentId;
    private int selectedTime;
    private const string PUSH_KEY = "notif_push";
    private const string EMAIL_KEY = "notif_email";
    private const string SMS_KEY = "notif_sms";
    private const string INAPP_KEY = "notif_inapp";

    public GameObject notifySuccessPanel;
    public TextMeshProUGUI notifyCallBackPopupText;

    public TMP_Text descriptionText;
    public TMP_FontAsset notoSansFont;

    private void Awake()
    {
        Instance = this;
    }

    private string expectedTournamentId; // Tracks which tournament we're waiting for
    void OnEnable()
    {
        string id = GameSessionManager.Instance.tournamentID;
        Debug.Log("TourId");
        expectedTournamentId = id; // Store it so we can validate the response later

        if (GetSingleTournamentDetailAPI.Instance != null)
            GetSingleTournamentDetailAPI.Instance.APIForGetSingleTournamentDetail(id);

        if (GameSessionManager.Instance.fromRegisterSuccessPopup == "NotifyMeFromRegisterSuccessPopup")
        {
            descriptionText.text = "Get notified when this tournament is about to start";
        }
        else
        {
            descriptionText.text = "Get notified when registration is about to start.";
        }
    }

    void Start()
    {
        listingController = FindAnyObjectByType<TournamentListingController>(FindObjectsInactive.Include);
        if (closeButton != null)
        {
            closeButton.onClick.AddListener(OnCloseClicked);
        }
        if(cancleButton != null)
        {
            cancleButton.onClick.AddListener(OnCloseClicked);
        }
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmClicked);
        }

        if (emailSelectionButton != null) emailSelectionButton.onClick.AddListener(SelectEmailOption);
        if (pushSelectionButton != null)  pushSelectionButton.onClick.AddListener(SelectPushOption);
        if (smsSelectionButton != null)   smsSelectionButton.onClick.AddListener(SelectSMSOption);

        LoadSavedNotificationPreferences();
    }

    void LoadSavedNotificationPreferences()
    {
        // Reset selected notifications for freshness
        selectedNotifications.Clear();

        // First check if push notification permission is granted on the device.
        bool serverPermissionGranted = (FirebaseNotificationManager.Instance == null) ||
                                       FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();
        bool pushEnabled = PlayerPrefs.GetInt(PUSH_KEY, 0) == 1;

        // If permission is missing, but player prefs say push was enabled, revert to false.
        if (!serverPermissionGranted && pushEnabled)
        {
            pushEnabled = false;
            PlayerPrefs.SetInt(PUSH_KEY, 0);
            PlayerPrefs.Save();
        }

        bool emailEnabled = PlayerPrefs.GetInt(EMAIL_KEY, 0) == 1;
        bool smsEnabled = PlayerPrefs.GetInt(SMS_KEY, 0) == 1;

        UpdateTabUI(pushTab, pushEnabled);
        UpdateTabUI(emailTab, emailEnabled);
        UpdateTabUI(smsTab, smsEnabled);

        if (pushEnabled)  selectedNotifications.Add("push");
        if (emailEnabled) selectedNotifications.Add("email");
        if (smsEnabled)   selectedNotifications.Add("sms");
    }

    public void InitilizeTournamentDetails()
    {
        GameData.GetSingleTournamentData data = GameData.Instance.getSingleTournamentListingDetails.data;

        // ── Guard: ignore stale responses ──────────────────────────────────────
        // If multiple SingleTournamentDetail requests are in flight (e.g., user
        // opened a tournament then returned to the dashboard and tapped the same
        // card), only the last one sent must drive the UI. Compare the returned
        // tournament ID against the one we're still waiting for.
        if (!string.IsNullOrEmpty(expectedTournamentId) && data.id != expectedTournamentId)
        {
            Debug.LogWarning("[NotifyMePopup] Ignoring stale tournament details response for " + data.id
                             + ", expected " + expectedTournamentId);
            // The loading bar is hidden even for a dropped response, so it does not stay visible
            // while waiting for a matching one.
            loadingBar.SetActive(false);
            return;
        }

        tournamentId = data.id;

        tournamentName.text = CapitalizeFirstLetter(data.name);
        UpdatePrize(data.first_prize);
        tournamentRegisterCount.text = data.registeredCount.ToString();

        // Elapsed time restarts with each server response, because the countdown adds it to this
        // response's current_time.
        elapsedSinceLastServerUpdate = 0f;
        datesParsedSuccessfully = false;

        Debug.Log("Start Date Raw : " + data.start_datetime);
        Debug.Log("Current Time Raw : " + data.current_time);

        /*
         * SERVER DATETIME FORMAT (UTC)
         * ----------------------------------------------------
         * Example server response:
         *
         * start_datetime: "2026-05-13T10:32:23Z"
         * current_time  : "2026-05-13T11:17:09Z"
         *
         * Here:
         * - "Z" means UTC / GMT+0
         * - The API is sending tournament and server times in UTC.
         *
         * Expected India Time (IST):
         * --------------------------------------------------
         * If server UTC time is:
         * 2026-05-13T10:00:00Z
         *
         * Then local IST time becomes:
         * 2026-05-13 15:30:00 (IST)
         *
         * Because India standard time is GMT+5:30.
         */

        DateTime utcStartTime;
        DateTime utcCurrentTime;

        // Parse API DateTime and adjust it to UTC.
        bool startParsed = DateTime.TryParse(
            data.start_datetime,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal,
            out utcStartTime
        );

        bool currentParsed = DateTime.TryParse(
            data.current_time,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal,
            out utcCurrentTime
        );

        /*
         * Because we used:
         * DateTimeStyles.AdjustToUniversal
         *
         * both parsed DateTimes are UTC.
         *
         * Then:
         * ToLocalTime()
         *
         * automatically converts:
         * UTC ➜ Device Local Timezone
         */

        if (startParsed)
            tournamentStartDateTime = utcStartTime.ToLocalTime();

        if (currentParsed)
            serverBaseDateTime = utcCurrentTime.ToLocalTime();

        Debug.Log("UTC Start Time : " + utcStartTime);
        Debug.Log("Local Start Time : " + tournamentStartDateTime);
        Debug.Log("UTC Current Time : " + utcCurrentTime);
        Debug.Log("Local Current Time : " + serverBaseDateTime);

        // Both times must parse, because the countdown subtracts the server "now" from the start
        // time; if either is missing, the ticking countdown is never started.
        if (startParsed && currentParsed)
        {
            datesParsedSuccessfully = true;

            // Cancel before restarting so a second details response for the same popup does not
            // leave two repeating timers updating the same label.
            CancelInvoke("UpdateTournamentCountdown");
            InvokeRepeating("UpdateTournamentCountdown", 0f, 1f);

            bool isRegisterAlert = GameSessionManager.Instance.fromRegisterSuccessPopup == "NotifyMeFromRegisterSuccessPopup";
            DateTime registrationStart = TournamentTimeFormatter.ParseIsoToUtc(data.registration_start_date);
            
            DateTime deadline;
            if (isRegisterAlert)
            {
                // "Notify when ready to register"
                // The reminder period ends exactly at tournament start time.
                deadline = utcStartTime; 
            }
            else
            {
                // "Notify when registration starts"
                // The reminder period ends exactly at registration start time.
                // Fall back to tournament start if the API didn't supply a reg window.
                deadline = registrationStart != DateTime.MinValue
                           ? registrationStart
                           : utcStartTime;
            }

            // Rebuild the dropdown to only include reminder times that
            // still fire BEFORE the deadline. If no options fit
            // (e.g. deadline inside the smallest reminder window), this
            // method disables the dropdown and Confirm button and
            // displays a "No Reminders Available" message.
            PopulateReminderDropdown(deadline - utcCurrentTime);
        }
        else
        {
            tournamentStartTimeText.text = "Scheduled";

            // Fallback for unparseable dates: show the full catalog so the
            // user can still configure reminders even without a known window.
            PopulateReminderDropdown(TimeSpan.FromDays(3650));
        }

        // The banner's first child is hidden before the download request, whether or not a
        // download is started.
        tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
        if (!string.IsNullOrEmpty(data.banner_image) && ImageDownloader.Instance != null)
             {
                ImageDownloader.Instance.DownloadImage(data.banner_image, tournamentBannerImage, null);
            }
            else{
                tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
            }
        loadingBar.SetActive(false);
    }

    public void SelectEmailOption()
    {
        ToggleSelection(emailTab, "email", EMAIL_KEY);
    }

    public void UpdatePrize(string prize)
    {
        if (notoSansFont != null)
        {
            tournamentPrizePoolAmt.font = notoSansFont;
            tournamentPrizePoolAmt.fontSharedMaterial = notoSansFont.material;
        }
        else
        {
            Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
        }
        tournamentPrizePoolAmt.text = prize;
        tournamentPrizePoolAmt.ForceMeshUpdate();
    }

    public void SelectPushOption()
    {
        // If user attempts to toggle push notifications ON while permission is denied,
        // redirect them to the device's app settings.
        if (!selectedNotifications.Contains("push"))
        {
            bool granted = FirebaseNotificationManager.Instance == null || FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();
            if (!granted)
            {
                // Show native application info/settings to the player so they can manually turn on push notifications
                FirebaseNotificationManager.Instance?.OpenDeviceAppSettings();
                // The selection is left unchanged here; RefreshPushToggle re-reads permission and
                // the preference afterwards.
                return;
            }
        }

        ToggleSelection(pushTab, "push", PUSH_KEY);
    }

    /// <summary>
    /// The push tab is shown active only when permission and the saved preference both hold, and
    /// "push" is added at most once.
    /// </summary>
    public void RefreshPushToggle()
    {
        bool granted = FirebaseNotificationManager.Instance == null || FirebaseNotificationManager.Instance.IsNotificationPermissionGranted();
        bool pushPref = PlayerPrefs.GetInt(PUSH_KEY, 0) == 1;

        bool active = granted && pushPref;
        UpdateTabUI(pushTab, active);
        if (active)
        {
            if (!selectedNotifications.Contains("push"))
                selectedNotifications.Add("push");
        }
        else
        {
            selectedNotifications.Remove("push");
        }
    }

    public void SelectSMSOption()
    {
        ToggleSelection(smsTab, "sms", SMS_KEY);
    }

    /// <summary>
    /// The list, the tab visuals and PlayerPrefs are kept in step, so the next
    /// LoadSavedNotificationPreferences restores the same choices.
    /// </summary>
    private void ToggleSelection(NotificationTab tab, string notificationType, string playerPrefKey)
    {
        if (selectedNotifications.Contains(notificationType))
        {
            selectedNotifications.Remove(notificationType);
            UpdateTabUI(tab, false);
            PlayerPrefs.SetInt(playerPrefKey, 0);
        }
        else
        {
            selectedNotifications.Add(notificationType);
            UpdateTabUI(tab, true);
            PlayerPrefs.SetInt(playerPrefKey, 1);
        }

        PlayerPrefs.Save();
        Debug.Log("Selected Notifications : " + string.Join(", ", selectedNotifications));
    }

    private void UpdateTabUI(NotificationTab tab, bool isActive)
    {
        if (tab == null) return;
        if (tab.iconSelected != null) tab.iconSelected.SetActive(isActive);
        if (tab.optionSelected != null) tab.optionSelected.SetActive(isActive);
        if (tab.selectBG != null) tab.selectBG.SetActive(isActive);
    }

    void OnCloseClicked()
    {
        CancelInvoke("UpdateTournamentCountdown");
        datesParsedSuccessfully = false;
        Debug.Log("closeButton");
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.notifyMePopup);
        // The screen is refreshed only for the three known navigation sources; any other source
        // only closes the popup.
        RefreshUnderlyingScreen();
    }

    private void RefreshUnderlyingScreen()
    {
        string source = GameSessionManager.Instance.downloadAssetNavigationSource;

        if (source == "Dashboard")
        {
            if (GetDashboardListingAPI.Instance != null)
            {
                GetDashboardListingAPI.Instance.APIforGetDashboardListing();
            }
        }
        else if (source == "TournamentListing")
        {
            Debug.Log("BackTotournament");
            // The tab and flag are set before pushing the screen so the listing opens on the
            // tournament tab showing My Tournaments.
            BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
            GameSessionManager.Instance.isGoToMytournament = true;
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

            if (listingController == null)
                listingController = FindAnyObjectByType<TournamentListingController>(FindObjectsInactive.Include);

            if (listingController != null)
                listingController.SwitchTab(TournamentListingController.TournamentCategory.MyTournaments);
        }
        else if (source == "ViewResult")
        {
            if (GetSingleTournamentDetailAPI.Instance != null)
                GetSingleTournamentDetailAPI.Instance.APIForGetSingleTournamentDetail(GameSessionManager.Instance.tournamentID);
        }
    }

    void OnConfirmClicked()
    {
        // When offline, the guard is given this method to retry, so the request is sent later
        // rather than dropped.
        if (!UiManager.Instance.GuardInternetConnection(OnConfirmClicked)) return;

        selectedTime = GetSelectedReminderMinutes();

        // "inapp" is always sent with the request, though it has no toggle and is never saved to
        // PlayerPrefs. It is added only once, so repeated confirms do not duplicate it.
        if (!selectedNotifications.Contains("inapp"))
        {
            selectedNotifications.Add("inapp");
        }

        Debug.Log("Tournament Id : " + tournamentId);
        Debug.Log("Selected Time : " + selectedTime);
        Debug.Log("Notifications : " + string.Join(", ", selectedNotifications));

        // The last argument marks a register notification:
        //   * true when fromRegisterSuccessPopup == "NotifyMeFromRegisterSuccessPopup"
        //   * false otherwise (the "Notify Me" button on a tournament card)
        if (GameSessionManager.Instance.fromRegisterSuccessPopup == "NotifyMeFromRegisterSuccessPopup")
        {
            NotifyReminderAPI.Instance.APIForNotifyReminderData(tournamentId, selectedTime, selectedNotifications, true);
        }
        else
        {
            NotifyReminderAPI.Instance.APIForNotifyReminderData(tournamentId, selectedTime, selectedNotifications, false);
        }
    }

    // ------------------------------------------------------------------
    // Dropdown helpers
    // ------------------------------------------------------------------

    // First call: cache the Arrow and LowerSideText references from the
    // dropdown prefab. Subsequent calls are no-ops since the prefab
    // structure never changes at runtime.
    private void CacheReminderDropdownVisuals()
    {
        // The original caption anchors and offsets are captured only once, before any "no
        // reminders" stretching, so they can always be restored.
        if (reminderVisualsCached) return;

        foreach (var t in reminderTimeDropdown.GetComponentsInChildren<Transform>(true))
        {
            if (t.name == "Arrow")             reminderArrowTransform         = t;
            else if (t.name == "LowerSideText") reminderLowerSideTextTransform = t;
        }

        reminderCaptionRect               = reminderTimeDropdown.captionText.rectTransform;
        reminderCaptionOriginalAnchorMin  = reminderCaptionRect.anchorMin;
        reminderCaptionOriginalAnchorMax  = reminderCaptionRect.anchorMax;
        reminderCaptionOriginalOffsetMin  = reminderCaptionRect.offsetMin;
        reminderCaptionOriginalOffsetMax  = reminderCaptionRect.offsetMax;

        reminderVisualsCached = true;
    }

    /// <summary>
    /// Rebuild the dropdown to show only the reminder times whose fire-time is
    /// still in the future relative to the deadline (i.e., their minute offset
    /// is not more than <paramref name="remaining"/>.TotalMinutes).
    ///
    /// When no options fit — e.g., a tournament starting within 5 minutes —
    /// the dropdown is disabled, Confirm is disabled, and a "No Reminders Available"
    /// message becomes the caption text with Arrow and LowerSideText hidden.
    /// </summary>
    private void PopulateReminderDropdown(TimeSpan remaining)
    {
        CacheReminderDropdownVisuals();

        reminderTimeDropdown.ClearOptions();
        currentReminderOptionMinutes.Clear();

        double remainingMinutes = remaining.TotalMinutes;
        var    newOptions       = new List<TMP_Dropdown.OptionData>();

        foreach (var (label, minutes) in ReminderOptionCatalog)
        {
            // Options equal to the remaining minutes are kept. Example: 60 minutes remaining
            // offers 5, 10, 30 and 1 HOUR.
            if (minutes > remainingMinutes) continue;  // fire-time already passed

            newOptions.Add(new TMP_Dropdown.OptionData(label));
            currentReminderOptionMinutes.Add(minutes);
        }

        // With no option in the window, Confirm is disabled as well, so no request can go out with
        // the fallback minutes.
        if (newOptions.Count == 0)
        {
            reminderTimeDropdown.interactable = false;
            if (confirmButton != null) confirmButton.interactable = false;

            if (reminderArrowTransform         != null) reminderArrowTransform.gameObject.SetActive(false);
            if (reminderLowerSideTextTransform != null) reminderLowerSideTextTransform.gameObject.SetActive(false);

            // Stretch caption width to full box with no padding, and center the text.
            reminderCaptionRect.anchorMin = new Vector2(0f, reminderCaptionOriginalAnchorMin.y);
            reminderCaptionRect.anchorMax = new Vector2(1f, reminderCaptionOriginalAnchorMax.y);
            reminderCaptionRect.offsetMin = new Vector2(0f, reminderCaptionOriginalOffsetMin.y);
            reminderCaptionRect.offsetMax = new Vector2(0f, reminderCaptionOriginalOffsetMax.y);

            reminderTimeDropdown.captionText.textWrappingMode = TextWrappingModes.NoWrap;
            reminderTimeDropdown.captionText.alignment        = TextAlignmentOptions.Center;
            reminderTimeDropdown.captionText.text             = "No Reminders Available";
            return;
        }

        reminderTimeDropdown.interactable = true;
        if (confirmButton != null) confirmButton.interactable = true;

        if (reminderArrowTransform         != null) reminderArrowTransform.gameObject.SetActive(true);
        if (reminderLowerSideTextTransform != null) reminderLowerSideTextTransform.gameObject.SetActive(true);

        // The stored layout is restored, because an earlier call may have stretched the caption
        // for the empty message.
        reminderCaptionRect.anchorMin = reminderCaptionOriginalAnchorMin;
        reminderCaptionRect.anchorMax = reminderCaptionOriginalAnchorMax;
        reminderCaptionRect.offsetMin = reminderCaptionOriginalOffsetMin;
        reminderCaptionRect.offsetMax = reminderCaptionOriginalOffsetMax;
        reminderTimeDropdown.captionText.textWrappingMode = TextWrappingModes.Normal;

        reminderTimeDropdown.AddOptions(newOptions);
        // The selection is reset to the shortest option, because the previous index may no longer
        // exist after filtering.
        reminderTimeDropdown.value = 0;
        reminderTimeDropdown.RefreshShownValue();
    }

    /// <summary>
    /// Return the minutes value associated with the dropdown's currently selected option.
    /// Falls back to the first catalog entry if the captured options list is out of sync
    /// with the dropdown.
    /// </summary>
    private int GetSelectedReminderMinutes()
    {
        // If the index falls outside the options captured at population, 5 minutes from the first
        // catalog entry is used instead of throwing.
        int idx = reminderTimeDropdown.value;
        return (idx >= 0 && idx < currentReminderOptionMinutes.Count)
            ? currentReminderOptionMinutes[idx]
            : ReminderOptionCatalog[0].minutes;
    }

    public void NotifyCallBackMessag(string message)
    {
        notifyCallBackPopupText.text = message;
    }

    public void NotifyReminderAPISuccessCallBack()
    {
        UiManager.Instance.SetLoadingScreen(false);
        notifySuccessPanel.SetActive(true);
        NotifyCallBackMessag("Your reminder has been set successfully.");
    }

    public void NotifyReminderAPIFailedCallBack()
    {
        UiManager.Instance.SetLoadingScreen(false);
        notifySuccessPanel.SetActive(true);
        NotifyCallBackMessag("Tournament reminder already exists");
    }

    public void BackToTournament()
    {
        notifySuccessPanel.SetActive(false);
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        GameSessionManager.Instance.isGoToMytournament = true;
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.notifyMePopup);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

        if (listingController == null)
        {
            listingController = FindAnyObjectByType<TournamentListingController>(FindObjectsInactive.Include);
        }

        if (listingController != null)
        {
            listingController.SwitchTab(TournamentListingController.TournamentCategory.MyTournaments);
        }
    }

    string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
            return "-";

        text = text.Trim();
        // Only the first character is upper-cased and the rest lower-cased, so "WORLD CUP" becomes
        // "World cup".
        return char.ToUpper(text[0]) + text.Substring(1).ToLower();
    }

    void Update()
    {
        if (datesParsedSuccessfully)
        {
            // Unscaled time keeps counting when Time.timeScale is changed, for example by a pause.
            elapsedSinceLastServerUpdate += Time.unscaledDeltaTime;
        }
    }

    void UpdateTournamentCountdown()
    {
        if (!datesParsedSuccessfully) return;

        // The server time is estimated as the last server-reported time plus the unscaled seconds
        // since then, so the device clock is not used and pausing or time scale does not skew the
        // countdown.
        DateTime currentEstimatedServerTime =
            serverBaseDateTime.AddSeconds(elapsedSinceLastServerUpdate);

        TimeSpan timeRemaining =
            tournamentStartDateTime - currentEstimatedServerTime;

        // Once the start time is reached, the repeating timer stops itself; it only restarts when
        // new details arrive.
        if (timeRemaining.TotalSeconds <= 0)
        {
            tournamentStartTimeText.text = "Tournament Started";
            tournamentStartIn.SetActive(false);
            tournamentStarted.SetActive(true);

            CancelInvoke("UpdateTournamentCountdown");
            return;
        }
        tournamentStartIn.SetActive(true);
        tournamentStarted.SetActive(false);

        // One day or more shows the local start date. Under a day, Hours, Minutes and Seconds are
        // enough because Days is zero. Example: 1h 5m 9s shows as "01h 05m 09s".
        if (timeRemaining.TotalDays >= 1)
        {
            tournamentStartTimeText.text =
                tournamentStartDateTime.ToString("MMM dd ddd hh:mm tt");
        }
        else
        {
            tournamentStartTimeText.text =
                string.Format("{0:00}h {1:00}m {2:00}s",
                              timeRemaining.Hours,
                              timeRemaining.Minutes,
                              timeRemaining.Seconds);
        }
    }

    public void CloseSuccessPopup()
    {
        notifySuccessPanel.SetActive(false);
        Debug.Log("Popup Closed");
    }
}
