/*
 * Fills a post-registration popup with one tournament's details and runs a once-per-second start
 * countdown against the server's clock. OnEnable clears the clock state and requests the
 * tournament detail. InitilizeTournamentDetails reads the payload from GameData, fills the labels
 * and banner, and parses start_datetime and current_time; only when both parse does it start the
 * repeating UpdateTournamentCountdown. Update advances the elapsed time, so the countdown measures
 * from the server time plus real time passed rather than from the device clock. For modes that are
 * not offline, a coroutine then checks whether the tournament's assets are current and opens the
 * download popup if they are not.
 */
using System;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TournamentSuccessPopup : MonoBehaviour
{
    public Button closeButton;
    public Button goToMyTournamentsButton;
    public Button backToAllTournamentsButton;

    public GameObject loadingScreen;

    public TextMeshProUGUI tournamentName;
    public TextMeshProUGUI tournamentMode;
    public TextMeshProUGUI tournamentStartTimeText; 
    public TextMeshProUGUI tournamentRegisterCount;
    public TextMeshProUGUI tournamentPrizePoolAmt;
    public Image tournamentBannerImage;

     public GameObject tournamentStartTimePanel;
     public GameObject startTimmerEnable;
     public GameObject startTimmerDisable;

    public TournamentListingController listingController; // Drag Listing Controller here

    public TMP_FontAsset notoSansFont;

    // Ticker Clock Workspace Fields
    private DateTime tournamentStartDateTime;
    /// <summary>
    /// Server current_time converted to local time; together with elapsedSinceLastServerUpdate it
    /// forms the popup's clock.
    /// </summary>
    private DateTime serverBaseDateTime;
    private float elapsedSinceLastServerUpdate;
    /// <summary>
    /// Gates both the elapsed-time accumulation in Update and the countdown ticker; set only when
    /// both dates parsed.
    /// </summary>
    private bool datesParsedSuccessfully = false;

    private void Start()
    {
        Debug.Log("[TournamentSuccessPopup] Start() called. Hooking up button listeners.");
        if (listingController == null)
        {
            // Falls back to a scene search that also finds inactive objects when the Inspector
            // slot is empty; the tab switches below skip the call if it is still null.
            listingController = FindAnyObjectByType<TournamentListingController>(FindObjectsInactive.Include);
        }
       

        // Start runs once per component, so these listeners are added a single time even though
        // the popup is enabled repeatedly.
        closeButton.onClick.AddListener(ClosePopup);
        goToMyTournamentsButton.onClick.AddListener(GoToMyTournaments);
        backToAllTournamentsButton.onClick.AddListener(BackToAllTournaments);
    }

    private void OnEnable()
    {
        string targetTournamentID = GameSessionManager.Instance.tournamentID;
        Debug.Log($"[TournamentSuccessPopup] OnEnable triggered. Fetching details for Tournament ID: {targetTournamentID}");
        // With the flag cleared, any ticker still scheduled from a previous opening returns early,
        // and Update stops adding time until new dates are parsed.
        datesParsedSuccessfully = false;
        elapsedSinceLastServerUpdate = 0f;

        if (GetSingleTournamentDetailAPI.Instance != null)
        {
            GetSingleTournamentDetailAPI.Instance.APIForGetSingleTournamentDetail(targetTournamentID);
        }
        else
        {
            Debug.LogError("[TournamentSuccessPopup] GetSingleTournamentDetailAPI.Instance is NULL inside OnEnable!");
        }
    }

    private IEnumerator CheckTournamentDownloadAndShowPopup(string tournamentID, string serverVersion)
    {
        // Resumes after the current frame has rendered, so the filled-in popup is drawn before the
        // version check starts.
        yield return new WaitForEndOfFrame();
        Debug.Log($"[TournamentSuccessPopup] Checking if tournament {tournamentID} is up to date with server version {serverVersion}...");
        // Starts false, so if the callback never sets it the tournament is treated as out of date
        // and the download popup opens.
        bool isUpToDate = false;
        yield return DatabaseManager.Instance.IsTournamentVersionUpToDateAsync(tournamentID, serverVersion, (result) =>
        {
            isUpToDate = result;
        });

        if (!isUpToDate && NavigationDirector.Instance != null)
        {
            Debug.Log($"[TournamentSuccessPopup] Tournament {tournamentID} needs download. Showing download assets popup.");
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.downloadAssetsPopup);
        }
    }

    private void Update()
    {
        if (datesParsedSuccessfully)
        {
            // Unscaled time keeps the clock running at real speed even when Time.timeScale is
            // changed or zero.
            elapsedSinceLastServerUpdate += Time.unscaledDeltaTime;
        }
    }

    /// <summary>
    /// Populate UI fields with lightweight tournament details
    /// </summary>
    public void InitilizeTournamentDetails()
    {
        Debug.Log("[TournamentSuccessPopup] API CALLBACK -> InitilizeTournamentDetails() executed!");
        // Either missing reference stops the method before any label, timer or banner is touched.
        if (GameData.Instance == null || GameData.Instance.getSingleTournamentListingDetails == null)
        {
            Debug.LogError("[TournamentSuccessPopup] GameData payload references are missing entirely!");
            return;
        }
        GameData.GetSingleTournamentData data = GameData.Instance.getSingleTournamentListingDetails.data;
        if (data == null)
        {
            Debug.LogError("[TournamentSuccessPopup] tournamentDatas structure payload is completely NULL!");
            return;
        }

 
        if (tournamentName != null) 
        {
            tournamentName.text = CapitalizeFirstLetter(data.name);
        }
        if (tournamentMode != null) 
        {
            tournamentMode.text = data.mode;

            // The match is case-insensitive: "Online" and "ONLINE" both turn the label green, and
            // every other mode string is white.
            if (data.mode.Equals("online", StringComparison.OrdinalIgnoreCase))
            {
                tournamentMode.color = Color.green;
            }
            else
            {
                tournamentMode.color = Color.white; // normal color
            }
        }
        if (tournamentPrizePoolAmt != null) UpdatePrize(data.first_prize);
        if (tournamentRegisterCount != null) tournamentRegisterCount.text = data.registeredCount.ToString();

        Debug.Log($"[TournamentSuccessPopup] Text Data assigned -> Name: {data.name}, Mode: {data.mode}, Prized: {data.first_prize}, RegCount: {data.registeredCount}");
        Debug.Log($"[TournamentSuccessPopup] RAW Strings received from server -> start_datetime: '{data.start_datetime}' | current_time: '{data.current_time}'");

        // --- DEBUGGING PARSING ---
        elapsedSinceLastServerUpdate = 0f;
        // Reset before parsing so the ticker and Update stay idle if either date fails; the flag
        // turns true again only in the both-valid branch below.
        datesParsedSuccessfully = false;

        // Parse tournament start datetime
        DateTime startUtc;
        DateTime currentUtc;

// Parse keeping the time zone kind, then convert to local
        bool startValid = DateTime.TryParse(data.start_datetime, 
                                            CultureInfo.InvariantCulture, 
                                            DateTimeStyles.RoundtripKind, 
                                            out startUtc);

        // RoundtripKind keeps a trailing Z or offset as a UTC or local instant. A string with no
        // zone comes out unspecified, which ToLocalTime below treats as UTC.
        bool currentValid = DateTime.TryParse(data.current_time, 
                                              CultureInfo.InvariantCulture, 
                                              DateTimeStyles.RoundtripKind, 
                                              out currentUtc);

// Convert to local time
        if (startValid) 
        {
            // Stored as local time so that, for starts a day or more away, the formatted date
            // shows the user's own clock time.
            tournamentStartDateTime = startUtc.ToLocalTime();
        }
        if (currentValid) 
        {
            serverBaseDateTime = currentUtc.ToLocalTime();
        }
        
        Debug.Log("Tournament Name : " + tournamentName);
        Debug.Log("UTC Start Time : " + startUtc);
        Debug.Log("Local Start Time : " + tournamentStartDateTime);
        Debug.Log("UTC Current Time : " + currentUtc);
        Debug.Log("Local Current Time : " + serverBaseDateTime);

        Debug.Log($"[TournamentSuccessPopup] Parsing Results -> startValid: {startValid} (Parsed: {tournamentStartDateTime}) | currentValid: {currentValid} (Parsed: {serverBaseDateTime})");

        if (startValid && currentValid)
        {
            datesParsedSuccessfully = true;
            Debug.Log("[TournamentSuccessPopup] Starting Repeat loop clock ticker invocation chain.");
            // Cancelling first keeps a repeat call of this method from scheduling a second ticker.
            // InvokeRepeating with zero delay runs the first tick at once and then one each
            // second.
            CancelInvoke("UpdateTournamentCountdown"); // Remove dupes
            InvokeRepeating("UpdateTournamentCountdown", 0f, 1f); // Tick every second       
        }
        else
        {
            Debug.LogError($"[TournamentSuccessPopup] TIME PARSE CRITICAL MISMATCH CRASH! StartValid={startValid}, CurrentValid={currentValid}");
            if (tournamentStartTimeText != null)
            {
                // When either date fails to parse, the label shows a fixed "Scheduled" text and no
                // countdown runs.
                tournamentStartTimeText.text = "Scheduled";
                Debug.Log("[TournamentSuccessPopup] Forced status label to 'Scheduled' placeholder string.");
            }
            else
            {
                Debug.LogError("[TournamentSuccessPopup] tournamentStartTimeText component component slot is missing or unassigned in Inspector!");
            }
        }

        // -------- Banner Image --------
        if (tournamentBannerImage != null && tournamentBannerImage.transform.childCount > 0)
        {
            // Child 0 of the banner image is hidden here and again in the else branch below, so it
            // ends hidden whether or not a banner URL is present.
            tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
        }
        if (!string.IsNullOrEmpty(data.banner_image) && ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.DownloadImage(data.banner_image, tournamentBannerImage, null);
        }
        else
        {
            if (tournamentBannerImage != null && tournamentBannerImage.transform.childCount > 0)
            {
                tournamentBannerImage.transform.GetChild(0).gameObject.SetActive(false);
            }
        }

        // The loading screen is hidden here even while the banner download and the version check
        // below are still pending.
        loadingScreen.SetActive(false);

        // Offline tournaments return before the asset version check, so they never trigger the
        // download popup from here.
        if (TournamentStatusParser.IsOffline(data.mode))
        {
            Debug.Log($"[TournamentSuccessPopup] Tournament {data.id} is offline. Skipping download-needed check.");
            return;
        }

        // The version compared is the one stored in GameSessionManager, not a field of the fetched
        // data.
        string currentTournamentVersion = GameSessionManager.Instance.downloadAssetTournamentVersion;

        Debug.Log($"[TournamentSuccessPopup] Checking tournament version for download. Server Version: {currentTournamentVersion}, Tournament ID: {data.id}");
        StartCoroutine(CheckTournamentDownloadAndShowPopup(data.id, currentTournamentVersion));
    }


    public void UpdatePrize(string prize)
    {
         if (notoSansFont != null)
             {
                 // The font and its shared material are swapped together before the text is set,
                 // so the prize string renders with this font.
                 tournamentPrizePoolAmt.font = notoSansFont;
                 tournamentPrizePoolAmt.fontSharedMaterial = notoSansFont.material;
             }
             else
             {
                 Debug.LogError("SingleTournamentDetailScreenUIScript: notoSansFont is not assigned in the Inspector.");
             }
        
             tournamentPrizePoolAmt.text = prize;
             // ForceMeshUpdate regenerates the text mesh right away rather than waiting for
             // TextMeshPro's own update.
             tournamentPrizePoolAmt.ForceMeshUpdate();
    }
    /// <summary>
    /// Updates the start-time label from the server clock plus the time elapsed since it was received
    /// </summary>
    private void UpdateTournamentCountdown()
    {
        // Safety block loop guard catcher validation
        if (!datesParsedSuccessfully)
        {
            Debug.LogWarning("[TournamentSuccessPopup] Ticker loop firing while datesParsedSuccessfully is FALSE.");
            return;
        }

        if (tournamentStartTimeText == null)
        {
            Debug.LogError("[TournamentSuccessPopup] Ticker loop is missing text reference instance target slot!");
            // With no label the ticker cancels itself, so this error is logged once per scheduling
            // rather than every second.
            CancelInvoke("UpdateTournamentCountdown");
            return;
        }

        // Example: a server time of 10:00:00 received 90 s ago gives 10:01:30, and a start at
        // 12:00:00 then leaves 1 h 58 m 30 s.
        DateTime currentLocalTime = serverBaseDateTime.AddSeconds(elapsedSinceLastServerUpdate);
        TimeSpan timeRemaining = tournamentStartDateTime - currentLocalTime;

        // Once the start is reached, the label switches to a started text, the two timer objects
        // swap, and the ticker stops itself until InitilizeTournamentDetails schedules it again.
        if (timeRemaining.TotalSeconds <= 0)
        {
            tournamentStartTimeText.text = "Tournament Started";
            startTimmerEnable.SetActive(false);
            startTimmerDisable.SetActive(true);
            CancelInvoke("UpdateTournamentCountdown");
            return;
        }
        startTimmerEnable.SetActive(true);
        startTimmerDisable.SetActive(false);

        // Under one day, Hours is always below 24, so the h/m/s pattern covers the whole
        // remainder: 5 h 3 m 7 s prints "05h 03m 07s". At a day or more, the label shows the start
        // date itself, with month, day, weekday and 12-hour time.
        if (timeRemaining.TotalDays >= 1)
        {
            tournamentStartTimeText.text = tournamentStartDateTime.ToString("MMM dd ddd hh:mm tt");
        }
        else
        {
            tournamentStartTimeText.text = string.Format("{0:00}h {1:00}m {2:00}s",
                timeRemaining.Hours,
                timeRemaining.Minutes,
                timeRemaining.Seconds);
        }
    }

    private void ClosePopup()
    {
        // The popup is closed first, and the screen pushed next depends on
        // downloadAssetNavigationSource; any value other than the three listed only closes the
        // popup.
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterSuccess);

        // Close popup, return to listing (or previous screen)
        if (GameSessionManager.Instance.downloadAssetNavigationSource == "Dashboard")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
        else if (GameSessionManager.Instance.downloadAssetNavigationSource == "TournamentListing")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
        }
        else if (GameSessionManager.Instance.downloadAssetNavigationSource == "ViewResult")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
    }


    private void GoToMyTournaments()
    {
        
        // Close popup, go to "My Tournaments" tab
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        // isGoToMytournament is set true here and false in BackToAllTournaments, in both cases
        // before the listing screen is pushed.
        GameSessionManager.Instance.isGoToMytournament = true;
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterSuccess);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

        // Call the listing controller to switch to "My Tournaments"
        if (listingController != null)
        {
            // Here the tab is switched after the screen push, while BackToAllTournaments switches
            // it before closing the popup and pushing the screen.
            listingController.SwitchTab(TournamentListingController.TournamentCategory.MyTournaments);
        }
    }

    private void BackToAllTournaments()
    {
        BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
        GameSessionManager.Instance.isGoToMytournament = false;
        // Close popup, go back to all tournaments
        if (listingController != null)
        {
            listingController.SwitchTab(TournamentListingController.TournamentCategory.All);
        }

        // Closes the popup and pushes the tournament listing screen.
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterSuccess);
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
    } 
    public void OnClickManageBtn()
    {
        Debug.Log("OnClickManageBtn");
        // The marker string is stored before the popups close, so it is in place when the
        // notify-me popup opens.
        GameSessionManager.Instance.fromRegisterSuccessPopup = "NotifyMeFromRegisterSuccessPopup";
        NavigationDirector.Instance.CloseAllPopups();
        
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.notifyMePopup);
    }

    private string CapitalizeFirstLetter(string text)
    {
        if (string.IsNullOrWhiteSpace(text))
        {
            return "-";
        }

        text = text.Trim();

        // After trimming, only the first character is upper-cased and the rest lower-cased: "
        // hELLO World " becomes "Hello world", and null or whitespace input gives "-".
        return char.ToUpper(text[0]) + text.Substring(1).ToLower();
    }


}
