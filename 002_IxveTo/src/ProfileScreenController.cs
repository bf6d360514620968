/*
 * Shows the player's profile screen and refreshes it each time the object is enabled. OnEnable
 * clears every field, shows a loader and asks GetProfileDetailsV2API for data.
 * GetProfileDetailsAPICallBack then reads GameData.Instance.getPlayerProfileDetails.data into
 * texts, images, the XP bar and two instantiated lists, and starts the car and driver list
 * requests. Their callbacks build up to three car cards and three driver cards and each set a
 * flag. When both flags are set, the scroll view is snapped back to the top. The button handlers
 * send the user to garages, popups, editing, copying the id and logout through NavigationDirector
 * and UiManager.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ProfileScreenController : MonoBehaviour
{

    /// <summary>
    /// Set in Awake only by the first instance to wake. A later instance leaves it pointing at that
    /// first object.
    /// </summary>
    public static ProfileScreenController Instance;

   
    /// <summary>
    /// Start replaces any Inspector value with the result of FindAnyObjectByType. OnCarViewAllClick
    /// and OnDriverViewAllClick use its buttons and loading bars directly.
    /// </summary>
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    [Header("Profile UI")]
    public TMP_Text playerNameText;
    public TMP_Text teamNameText;
    public TMP_Text playerDisplayIdText;
    public TMP_Text nickName;
    public TMP_Text country;

    [Header("NEW TROPHIES")]
    public TMP_Text totalPodiumsText;
    public TMP_Text winPercentageText;
    public TMP_Text bestTimerText1;

    [Header("New Profile Card")]
    public TMP_Text driverLevelText;
    public TMP_Text rankText;
    public TMP_Text xpProgressText;   // XP progress
    public TMP_Text userTypeText;

    public TMP_Text currentXpText;     // Current XP value
    public TMP_Text totalXpText; 

    /// <summary>
    /// Fill shows user_xp as a fraction of total_xp_progress, clamped to 0..1, and is reset to 0 by
    /// ResetProfileUI.
    /// </summary>
    [SerializeField] private Image loaderFill;
    public Image profileImage;
    public GameObject defaultProfileImageObject;
    public TMP_Text userLevel;
    public TMP_Text driverLevel;

    [Header("Stats UI")]
    public TMP_Text trophiesText;
    public TMP_Text racesPlayedText;
    public TMP_Text winsText;
    public TMP_Text bestTimerText;

    public TMP_Text podiumText;
    public TMP_Text matchesPlayedText;
    public TMP_Text cleanRacesText;
    public TMP_Text goldFinishText;
    public TMP_Text silverFinishText;
    public TMP_Text bronzeFinishText;

    [Header("Top Winning UI")]
    public TMP_Text topTournamentNameText;
    public TMP_Text topGoldText;
    public TMP_Text topSilverText;
    public TMP_Text topBronzeText;

    [Header("Car & Driver UI")]
    public TMP_Text carNameText;
    public TMP_Text carYearText;
    public TMP_Text carPower;
    public TMP_Text driverNameText;
    public TMP_Text driverAgeText;
    public TMP_Text driverDescriptionText;
    public TMP_Text carDescriptionText;
    public Image driverThumbnailImage;
    public Image carThumbnailImage;

    public RectTransform carListContent;
    public GameObject carListPrefab;

    public RectTransform driverListContent;
    public GameObject driverListPrefab;

    [Header("Country Flags")]
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();

    public TMP_Text driverSubHeadingText;
    public TMP_Text winRateText;

    public Transform topRaceResultsContent;
    public GameObject topRaceResultPrefab;
    [Header("Copy Player ID")]
    public GameObject copyToastObject;

    /// <summary>
    /// Both flags are cleared in OnEnable and set by the car and driver list callbacks.
    /// CheckAllDataLoaded acts only once both are true, so the two callbacks can arrive in either
    /// order.
    /// </summary>
    private bool carListLoaded = false;
    private bool driverListLoaded = false;
    public GameObject teamNameParent;

    [Header("Recent Race History")]
    public Transform recentRaceHistoryContent; // ScrollView Content
    public GameObject recentRaceHistoryPrefab; // Prefab for recent race history item
    public Image flagImage;
    [SerializeField] private GameObject noDataObj;
    [SerializeField] private GameObject noDataRecentObj;

    [Header("Top Race Results Popup")]
    public GameObject topRaceResultsPopup; // Popup GameObject
    public Button topRaceResultsViewAllButton; // View All button
    public Button recentHistoryViewAllButton; // Recent History View All button
    public Button topRaceResultsPopupCloseButton; // Close button for popup

    [Header("Loading")]
    public GameObject profileLoaderObj;

    /// <summary>
    /// OnEnable writes to this before any null check, so it has to be assigned in the Inspector.
    /// </summary>
    [SerializeField] private ScrollRect profileScrollRect;
   




    /// <summary>
    /// First instance wins the singleton slot. A second controller still runs but is never
    /// reachable through Instance.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
    }

    /// <summary>
    /// Start runs once, after the first OnEnable, so the first profile request can go out before
    /// carDriverDownloadingUIScript is looked up.
    /// </summary>
    void Start()
    {
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
        // Add button listeners
        if (topRaceResultsViewAllButton != null)
        {
            // RemoveAllListeners drops only listeners added from code. Any listeners wired in the
            // Inspector keep firing alongside this one.
            topRaceResultsViewAllButton.onClick.RemoveAllListeners();
            topRaceResultsViewAllButton.onClick.AddListener(OnClickTopRaceResultsViewAll);
        }
        
        if (topRaceResultsPopupCloseButton != null)
        {
            topRaceResultsPopupCloseButton.onClick.RemoveAllListeners();
            topRaceResultsPopupCloseButton.onClick.AddListener(CloseTopRaceResultsPopup);
        }
    }

    public void OnEnable()
    {
        // Order matters here: scroll to top, clear the list flags, blank the UI, then show the
        // loader. Any earlier data is gone before a new request is made.
        profileScrollRect.verticalNormalizedPosition = 1f;
        carListLoaded = false;
        driverListLoaded = false;

        ResetProfileUI(); // reset UI so previous data doesn't leak

        ProfileLoader(true); // show loader

        Debug.Log("GetProfileDetailsV2API.Instance: " + GetProfileDetailsV2API.Instance);
        // Disabling the object stops a running ShowCopyToast coroutine before it can hide the
        // toast, so the toast is hidden here instead.
        copyToastObject.SetActive(false);
        if (profileScrollRect != null)
        {
            StartCoroutine(ResetScrollPosition());
        }
        // With no API instance the loader is hidden again and the screen stays on the placeholders
        // set by ResetProfileUI.
        if (GetProfileDetailsV2API.Instance == null)
        {
            ProfileLoader(false);
            Debug.Log("GetProfileDetailsV2API.Instance is NULL");
            return;
        }

        GetProfileDetailsV2API.Instance.APIforGetProfileDetails();
    }

    /// <summary>
    /// Waits one frame so content sizes from children just instantiated or destroyed have settled,
    /// then forces a canvas update. It then stops inertia and puts the view at the top (y = 1).
    /// Setting the position at once could be undone by the pending layout rebuild. Runs from
    /// OnEnable, at the end of the profile callback, and when both lists have loaded.
    /// </summary>
    IEnumerator ResetScrollPosition()
    {
        // wait for ALL objects to rebuild
        yield return null;

        Canvas.ForceUpdateCanvases();

        // Reset scroll node
        profileScrollRect.StopMovement();
        profileScrollRect.normalizedPosition = new Vector2(0f, 1f);
        profileScrollRect.verticalNormalizedPosition = 1f;
    }




    /// <summary>
    /// Entry point once the profile data is in GameData. The global loading screen is closed before
    /// the null check, so it closes even when the data is missing. In that case every field keeps
    /// the placeholder from ResetProfileUI.
    /// </summary>
    public void GetProfileDetailsAPICallBack()
    {
        UiManager.Instance.SetLoadingScreen(false);
        var data = GameData.Instance.getPlayerProfileDetails.data;
        if (data == null)
        {
            Debug.LogError("Player Data Null");
            return;
        }

        Debug.Log("Prfilling Profile Deatils");

        Debug.Log("Updates player nam" + data.player_name);
        playerNameText.text = data.player_name ?? "";
        string teamName = data.team_name;

        // Null, empty or whitespace team names hide the whole team row. teamNameText keeps the
        // blank value set by ResetProfileUI.
        if (string.IsNullOrWhiteSpace(teamName))
        {
            teamNameParent.SetActive(false);
        }
        else
        {
            teamNameParent.SetActive(true);
            teamNameText.text = teamName;
        }
        string displayId = data.player_display_id;
        // Trimmed so the text copied by OnClickCopyPlayerID carries no stray spaces.
        playerDisplayIdText.text = (displayId ?? "").Trim();
        nickName.text = data.nick_name ?? "";
        Debug.Log("flag print" + data.country);
        Debug.Log("flag abbr" + data.abbreviation);
        Debug.Log("count text" + country.text);
        // Shows the short country code, or "-" when none is sent. The flag below is looked up by
        // the full country name instead.
        country.text = string.IsNullOrEmpty(data.abbreviation) ? "-" : data.abbreviation;





       // Flag update
Image flag = flagImage;

// No country? Clear instantly
if (string.IsNullOrWhiteSpace(data.country))
{
    // The Image is disabled as well as losing its sprite, because an enabled Image with no sprite
    // draws as a plain filled rectangle.
    flag.sprite = null;
    flag.enabled = false; // Hard remove
    Debug.Log("Country is null/empty. Flag cleared.");
}
else
{
    // Null when no countryFlagList entry matches, and then the flag is hidden the same way as for
    // a missing country.
    Sprite f = GetCountryFlag(data.country);

    if (f != null)
    {
        flag.sprite = f;
        flag.enabled = true;      // ENSURE FLAG SHOWS
        Debug.Log("Country: " + data.country + ", Flag Found");
    }
    else
    {
        flag.sprite = null;
        flag.enabled = false;     // HARD HIDE if missing
        Debug.Log("Country: " + data.country + ", Flag Not Found");
    }
}



        // Hides the avatar while a new one is chosen. Alpha goes back to 1 right after
        // DownloadImage is called, not in a completion callback.
        Color color = profileImage.color;
        color.a = 0;
        profileImage.color = color;

        if (!string.IsNullOrEmpty(data.avatar_url))
        {
            ImageDownloader.Instance.DownloadImage(data.avatar_url, profileImage);
            color.a = 1;
            profileImage.color = color;
            defaultProfileImageObject.SetActive(false);
        }
        else
        {
            color.a = 0;
            profileImage.color = color;
            defaultProfileImageObject.SetActive(true);
        }


        // user_level and user_rank may be null. They show "--" in that case, while most other
        // fields use "-".
        driverLevelText.text = data.user_level?.ToString() ?? "--";

        // Rank
        rankText.text = data.user_rank?.ToString() ?? "--";

        // XP Progress
        xpProgressText.text =
       $"{data.user_xp:N0} / {data.total_xp_progress:N0}";


        // Capitalize + "-" if null
        string userType = data.user_type?.ToString() ?? "-";
        // Capitalizes only the first letter, so "driver" becomes "Driver". An empty string becomes
        // "-", and ?? above already covers null.
        userType = string.IsNullOrEmpty(userType) ? "-" : char.ToUpper(userType[0]) + userType.Substring(1);
        userTypeText.text = userType;
        // First text – current XP only

        currentXpText.text = data.user_xp?.ToString() ?? "-";

        // Second text – "/" only if total XP exists
        totalXpText.text = data.total_xp_progress > 0
            ? $"/ {data.total_xp_progress:N0}"
            : "-";

      // Replaces the plain value set just above with rich text. For example, user_xp 1500 and
      // total 3000 give an orange "1,500" followed by a white "/3,000". A null user_xp formats as
      // an empty string here. The digit separators follow the current culture.
      currentXpText.text =
      $"<color=#FD8900>{data.user_xp:N0}</color>" +  // Orange part
      $"<color=#FFFFFF>/{data.total_xp_progress:N0}</color>"; // White part

        // Example: 1500 / 3000 gives a fill of 0.5. A null user_xp counts as 0. A total of zero or
        // less skips the division and leaves the bar empty. XP above the total is clamped to a
        // full bar.
        if (data.total_xp_progress > 0)
        {
            float fill = (float)data.user_xp.GetValueOrDefault() / data.total_xp_progress;
            loaderFill.fillAmount = Mathf.Clamp01(fill);
        }
        else
        {
            loaderFill.fillAmount = 0;
        }

        // avoid null crash
        trophiesText.text = data.overall_stats != null ? data.overall_stats.wins.ToString() : "-";
        // Every overall_stats field falls back to "-" when the stats object is missing.
        // trophiesText and winsText both show the wins count.
        racesPlayedText.text = data.overall_stats != null ? data.overall_stats.total_matches.ToString() : "-";
        winsText.text = data.overall_stats != null ? data.overall_stats.wins.ToString() : "-";
        // win_percentage is already a string and only gets a "%" appended, so "62.5" shows as
        // "62.5%".
        winRateText.text = !string.IsNullOrEmpty(data.win_percentage) ? data.win_percentage + "%" : "-";
        podiumText.text = data.total_podiums?.ToString() ?? "-";
        Debug.Log("Win Percentage " + winsText.text);
        Debug.Log("Podium UI Value: " + podiumText.text);
        matchesPlayedText.text = data.overall_stats != null ? data.overall_stats.total_matches.ToString() : "-";
        cleanRacesText.text = data.overall_stats != null ? data.overall_stats.clean_races.ToString() : "-";
        goldFinishText.text = data.overall_stats != null ? data.overall_stats.podium_gold.ToString() : "-";
        silverFinishText.text = data.overall_stats != null ? data.overall_stats.podium_silver.ToString() : "-";
        bronzeFinishText.text = data.overall_stats != null ? data.overall_stats.podium_bronze.ToString() : "-";

        // No fallback here: driver_level is printed as whatever its ToString gives.
        driverLevel.text = data.driver_level.ToString();
       
        Debug.Log("Best Timer: " + data.best_time);
        // best_time is a string handed to RaceTimeFormatter, with "--" when it cannot be
        // formatted.
        bestTimerText.text = FormatMillisecondsToTime(data.best_time);
        // Only the first top_winnings entry fills the summary card. The full list goes to
        // PopulateTopRaceResults, and the view-all button is hidden when there is nothing to show.
        if (data.top_winnings != null && data.top_winnings.Count > 0)
        {
            topRaceResultsViewAllButton.gameObject.SetActive(true);
            noDataObj.SetActive(false);
            var top = data.top_winnings[0];
            topTournamentNameText.text = top.tournament_name;
            topGoldText.text = top.no_of_gold.ToString();
            topSilverText.text = top.no_of_silver.ToString();
            topBronzeText.text = top.no_of_bronze.ToString();
        }
        else
        {
            noDataObj.SetActive(true);
            topRaceResultsViewAllButton.gameObject.SetActive(false);
        }


        // Populate Top Race Results list
        PopulateTopRaceResults();
        
        // Populate Recent Race History list
        PopulateRecentRaceHistory();

        carNameText.text = data.car_name ?? "";
        // A year or power of zero or less shows "-".
        carYearText.text = data.car_year > 0 ? data.car_year.ToString() : "-";
        carPower.text = data.car_power > 0 ? data.car_power.ToString() : "-";
        driverNameText.text = data.driver_name ?? "";
        driverAgeText.text = data.driver_age.ToString();
        driverDescriptionText.text = data.driver_description ?? "";
       
        driverSubHeadingText.text = data.driving_style ?? "-";

        

        carDescriptionText.text = data.car_description ?? "";


        // The thumbnail changes only when preview_image is set. ResetProfileUI does not clear
        // thumbnails, so otherwise the image keeps whatever sprite it already has.
        if (!string.IsNullOrEmpty(data.preview_image))
        {

            ImageDownloader.Instance.DownloadImage(data.preview_image, driverThumbnailImage);
        }


         Debug.Log("matchesPlayedText -> " + matchesPlayedText.name);
        Debug.Log("cleanRacesText -> " + cleanRacesText.name);
        Debug.Log("winsText -> " + winsText.name);
        Debug.Log("podiumText -> " + podiumText.name);
        Debug.Log("bestTimerText -> " + bestTimerText.name);
        totalPodiumsText.text = data.total_podiums?.ToString() ?? "-";
        winPercentageText.text = !string.IsNullOrEmpty(data.win_percentage) ? data.win_percentage + "%" : "-";
        Debug.Log("Best Timer: " + data.best_time);
        bestTimerText1.text = FormatMillisecondsToTime(data.best_time);

        if (!string.IsNullOrEmpty(data.car_thumbnail))
        {
            ImageDownloader.Instance.DownloadImage(data.car_thumbnail, carThumbnailImage);
        }
        
        Debug.Log("Profile UI Updated Successfully");

        // The list requests start only after the profile fields are filled. Their results come
        // back through GetCarListAPICallback and GetDriverListAPICallback.
        GetCarListAPIInProfileScreen.Instance.APIforGetDefaultCarList();
        GetDriverListAPIInProfileScreen.Instance.APIforGetDriverList();

         // Resets the scroll again because the content height has just changed with the new texts
         // and list entries.
         StartCoroutine(ResetScrollPosition());
   
    }


    /// <summary>
    /// Activates the popup, then turns TopRaceResultsUIScript off and on so any OnDisable and
    /// OnEnable it defines run again before OnViewAllClicked. If the popup is unassigned, the click
    /// only logs.
    /// </summary>
    public void OnClickTopRaceResultsViewAll()
    {
        Debug.Log("TOP RACE RESULTS VIEW ALL CLICKED");
        
        if (topRaceResultsPopup != null)
        {
            topRaceResultsPopup.SetActive(true);
        }

        // Ensure data is populated
        var popupScript = topRaceResultsPopup != null ? topRaceResultsPopup.GetComponent<TopRaceResultsUIScript>() : null;
        if (popupScript != null)
        {
            // Force refresh popup data
            popupScript.enabled = false;
            popupScript.enabled = true;
            popupScript.OnViewAllClicked();
        }
    }
   
   

    /// <summary>
    /// Hides the popup only; its contents stay as they are until the next view-all click.
    /// </summary>
    public void CloseTopRaceResultsPopup()
    {
        if (topRaceResultsPopup != null)
        {
            topRaceResultsPopup.SetActive(false);
        }
    }

    // Format milliseconds to "01:45:000" format
    string FormatMillisecondsToTime(string timeString)
    {
        return RaceTimeFormatter.ToMmSsFff(timeString, "--");
    }
   
    /// <summary>
    /// The flag is set before populating so CheckAllDataLoaded sees it on this same call.
    /// </summary>
    public void GetCarListAPICallback()
    {
        carListLoaded = true;
        PopulateCars();
        CheckAllDataLoaded();
    }
    /// <summary>
    /// Destroy is deferred to the end of the frame, so looping over the children while destroying
    /// them is fine. Reads at most the first three categories and walks makes then cars, stopping
    /// at three cars in total. Example: categories holding 2 and 5 cars give two cards from the
    /// first and one from the second. The prefab must keep the thumbnail Image at child 2, the name
    /// text at child 3, and the year text as the first child of child 4.
    /// </summary>
    void PopulateCars()
    {
        foreach (Transform child in carListContent)
        {
            Destroy(child.gameObject);
        }

        var cars = GameData.Instance.getDefaultCarListDetails.data;

        // Hard cap = 3
        int count = 0;
        int categoriesToRead = Mathf.Min(3, cars.Count);

        // Read ONLY first 3 categories
        for (int c = 0; c < categoriesToRead; c++)
        {
            var brands = cars[c].makes;

            foreach (var brand in brands)
            {
                foreach (var model in brand.cars)
                {
                  

                    // Safety: never exceed 3 even if APIs break
                    if (count >= 3)
                        return;

                    GameObject entry = Instantiate(carListPrefab, carListContent);

                    Image thumbnail = entry.transform.GetChild(2).GetComponent<Image>();
                    if (!string.IsNullOrEmpty(model.thumbnail) && ImageDownloader.Instance != null)
                    {
                        ImageDownloader.Instance.DownloadImage(model.thumbnail, thumbnail);
                    }

                    entry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = model.name;
                    entry.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text = model.year.ToString();

                    count++;
                }
            }
        }
    }


    /// <summary>
    /// One prefab per top_winnings entry, each filled by TopRaceResultItem.Setup. A null or empty
    /// list leaves the content empty.
    /// </summary>
    void PopulateTopRaceResults()
    {
        foreach (Transform child in topRaceResultsContent)
        {
            Destroy(child.gameObject);
        }

        var topWinnings = GameData.Instance.getPlayerProfileDetails.data.top_winnings;

        if (topWinnings == null) return;

        foreach (var result in topWinnings)
        {
            GameObject entry = Instantiate(topRaceResultPrefab, topRaceResultsContent);
            TopRaceResultItem item = entry.GetComponent<TopRaceResultItem>();
            item.Setup(result);
        }
    }

    /// <summary>
    /// A null or empty recent_matches list shows the no-data object and hides the view-all button.
    /// Otherwise it creates one entry per match.
    /// </summary>
    void PopulateRecentRaceHistory()
    {
        // Clear existing children
        foreach (Transform child in recentRaceHistoryContent)
        {
            Destroy(child.gameObject);
        }

        var recentMatches = GameData.Instance.getPlayerProfileDetails.data.recent_matches;

        if (recentMatches == null || recentMatches.Count == 0)
        {
            Debug.Log("No recent matches found");
            if (noDataRecentObj != null)
            {
                noDataRecentObj.SetActive(true);
            }
            recentHistoryViewAllButton.gameObject.SetActive(false);
            return;
        }

        if (noDataRecentObj != null)
        {
            noDataRecentObj.SetActive(false);
        }
        recentHistoryViewAllButton.gameObject.SetActive(true);

        foreach (var match in recentMatches)
        {
            GameObject entry = Instantiate(recentRaceHistoryPrefab, recentRaceHistoryContent);
            RecentRaceHistoryItem item = entry.GetComponent<RecentRaceHistoryItem>();

            // An entry without the component stays in the list unfilled and the error is logged.
            if (item != null)
            {
                item.Setup(match);
            }
            else
            {
                Debug.LogError("RecentRaceHistoryItem component missing on prefab");
            }
        }
    }


    // ==========================
    // DRIVER LIST POPULATE
    // ==========================
    public void GetDriverListAPICallback()
    {
        // The flag is set before populating, the same way as in the car callback.
        driverListLoaded = true;
        PopulateDrivers();
        CheckAllDataLoaded();
    }

    /// <summary>
    /// Shows the first min(3, count) drivers, using the same child layout as the car prefab. Age
    /// comes from driver_stats.
    /// </summary>
    void PopulateDrivers()
    {
        foreach (Transform child in driverListContent)
        {
            Destroy(child.gameObject);
        }

        var drivers = GameData.Instance.getDefaultDriverListDetails.data.drivers;

        // FOR LOOP CLAMPED TO MAX 3
        int loopCount = Mathf.Min(3, drivers.Count);

        for (int j = 0; j < loopCount; j++)
        {
            GameObject entry = Instantiate(driverListPrefab, driverListContent);

            Image thumbnail = entry.transform.GetChild(2).GetComponent<Image>();
            if (!string.IsNullOrEmpty(drivers[j].preview_image) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(drivers[j].preview_image, thumbnail);
            }

            entry.transform.GetChild(3).GetComponent<TextMeshProUGUI>().text = drivers[j].name;
            entry.transform.GetChild(4).GetChild(0).GetComponent<TextMeshProUGUI>().text = drivers[j].driver_stats.age.ToString();
        }
    }




    /// <summary>
    /// Scrolls back to the top only once both lists are in. A later repeat of either callback
    /// triggers another reset, because the flags are cleared only in OnEnable.
    /// </summary>
    void CheckAllDataLoaded()
    {
        if (carListLoaded && driverListLoaded)
        {
            Debug.Log("Profile + Cars + Drivers Loaded");
            StartCoroutine(ResetScrollPosition());
        }
    }


    public void OnClickBackButton()
    {
        NavigationDirector.Instance.GoBack();
    }

    public void OnClickEditProfile()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.editProfileScreen);
    }

    public void OnClickMenu()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.menuPopup);
    }

    /// <summary>
    /// If the internet guard returns false, the click does nothing more. The method hands itself to
    /// the guard as an argument.
    /// </summary>
    public void OnCarViewAllClick()
    {
        // Check internet connection
        if (!UiManager.Instance.GuardInternetConnection(OnCarViewAllClick))
        {
            return; // Connection error, don't proceed
        }
        
        // The tag is set before either branch, so both the download screen and the garage see
        // "PROFILESCREENCAR".
        GameSessionManager.Instance.toCarOrDriverGarage = "PROFILESCREENCAR";

        //  CAR NOT DOWNLOADED → GO TO CAR DOWNLOAD SCREEN
        if (GameSessionManager.Instance.isCarUpdateNeeded)
        {
            Debug.Log("⚡ Car Not Downloaded");
            Debug.Log("✅ FLOW : Opening Car Downloading Screen");

            // On the download screen opened from here, the back button is shown and skip is
            // hidden.
            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
            return;
        }

        //  CAR ALREADY DOWNLOADED → OPEN GARAGE DIRECTLY
        if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
        }

        // Shows the garage loading bar and locks its button before fetching the car list again.
        // Nothing in this class unlocks it.
        carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
        carDriverDownloadingUIScript.goToGarageButton.interactable = false;

        if (GetDefaultCarListAPI.Instance != null)
        {
            GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
        }
    }




    /// <summary>
    /// Same flow as OnCarViewAllClick, for drivers: tag "PROFILESCREENDRIVER", the driver download
    /// screen, then driver selection and GetDriverListAPI.
    /// </summary>
    public void OnDriverViewAllClick()
    {
        // Check internet connection
        if (!UiManager.Instance.GuardInternetConnection(OnDriverViewAllClick))
        {
            return; // Connection error, don't proceed
        }
        
        GameSessionManager.Instance.toCarOrDriverGarage = "PROFILESCREENDRIVER";

        //  DRIVER NOT DOWNLOADED → GO TO DRIVER DOWNLOAD SCREEN
        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            Debug.Log("⚡ Driver Not Downloaded");
            Debug.Log("✅ FLOW : Opening Driver Downloading Screen");

            carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
            return;
        }

        //  DRIVER ALREADY DOWNLOADED → OPEN GARAGE DIRECTLY
        if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
        }

        carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
        carDriverDownloadingUIScript.driverSelectionButton.interactable = false;

        if (GetDriverListAPI.Instance != null)
        {
            GetDriverListAPI.Instance.APIforGetDriverList();
        }
    }

    public void OnRecentRacersHistoryViewAllBtnClick()
    {
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.recentRacersHistoryScreen);
    }

    /// <summary>
    /// Copies whatever the display id text holds, already trimmed by the profile callback. Each
    /// click starts its own toast coroutine. Clicks at 0s and 1.5s hide the toast at 2s, only half
    /// a second after the second click.
    /// </summary>
    public void OnClickCopyPlayerID()
    {
       Debug.Log("Copy button clicked");
        // Copy Text to Clipboard
        GUIUtility.systemCopyBuffer = playerDisplayIdText.text;

        Debug.Log("Player ID Copied : " + playerDisplayIdText.text);

        // Show Toast message
        StartCoroutine(ShowCopyToast());
    }
    /// <summary>
    /// Returns true whatever Application.platform is.
    /// </summary>
    bool ShouldShowCustomToast()
    {
        var platform = Application.platform;

         return true;
    }


    IEnumerator ShowCopyToast()
    {
        copyToastObject.SetActive(true);
        yield return new WaitForSeconds(2f);
        copyToastObject.SetActive(false);
    }
    /// <summary>
    /// Case-insensitive, trimmed comparison, so "  Japan " matches an entry named "japan". Null or
    /// empty input returns null without searching.
    /// </summary>
    Sprite GetCountryFlag(string countryName)
    {
        if (string.IsNullOrEmpty(countryName))
            return null;

        string target = countryName.Trim().ToLower();

        foreach (var item in countryFlagList)
        {
            if (item.countryName.Trim().ToLower() == target)
                return item.countryFlag;   // FOUND MATCH
        }

        return null; // NOT FOUND
    }
    /// <summary>
    /// Deletes the player through DeletePlayerAPI with the session userID. LogoutAPI runs only on
    /// success, and the loading screen stays up for it. On failure the loading screen is hidden and
    /// the user stays on this screen.
    /// </summary>
    public void performLogout()
    {
        if (!UiManager.Instance.GuardInternetConnection(performLogout))
        {
            return;
        }

        UiManager.Instance.SetLoadingScreen(true);

        DeletePlayerAPI.Instance.APIDeletePlayer(
            GameSessionManager.Instance.userID,
            onSuccess: () =>
            {
                LogoutAPI.Instance.APIforLogout(); // Navigate to login
            },
            onFailure: () =>
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        );
    }

    /// <summary>
    /// Hands the delete-account flow entirely to UiManager.
    /// </summary>
    public void OnDeleteAccountClick()
    {
        UiManager.Instance.DeleteAccountEvent();
    }

    /// <summary>
    /// Toggles the loader only when one is assigned, so a missing reference is silently ignored.
    /// </summary>
    public void ProfileLoader(bool status)
    {
        if (profileLoaderObj != null)
            profileLoaderObj.SetActive(status);
    }







    /// <summary>
    /// Waits one frame for the texts to lay out, then 0.15s more, then opens the popup through
    /// OnClickTopRaceResultsViewAll. Must be run with StartCoroutine.
    /// </summary>
    IEnumerator OpenTopRaceResultsPopupAfterProfileLoads()
    {
        // Wait 1 frame so UI finishes updating texts
        yield return null;

        // Small delay so user sees profile loaded first
        yield return new WaitForSeconds(0.15f);

        // Now open popup
        OnClickTopRaceResultsViewAll();
    }



    /// <summary>
    /// Uses the same placeholders the profile callback uses for missing values. It does not touch
    /// the flag, the thumbnails, the avatar alpha, the team row or the no-data objects, which the
    /// callback sets itself. The list children are destroyed at the end of the frame.
    /// </summary>
    void ResetProfileUI()
    {
        // SAFE DEFAULT VALUES
        playerNameText.text = "";
        teamNameText.text = "";
        playerDisplayIdText.text = "";
        nickName.text = "";
        country.text = "-";

        trophiesText.text = "-";
        racesPlayedText.text = "-";
        winsText.text = "-";
        podiumText.text = "-";
        bestTimerText.text = "--";

        matchesPlayedText.text = "-";
        cleanRacesText.text = "-";
        goldFinishText.text = "-";
        silverFinishText.text = "-";
        bronzeFinishText.text = "-";

        topTournamentNameText.text = "-";
        topGoldText.text = "-";
        topSilverText.text = "-";
        topBronzeText.text = "-";

        carNameText.text = "";
        carYearText.text = "-";
        carPower.text = "-";
        driverNameText.text = "";
        driverAgeText.text = "-";
        driverDescriptionText.text = "";
        carDescriptionText.text = "";
        driverSubHeadingText.text = "-";
        totalPodiumsText.text = "-";
        winPercentageText.text = "-";
        bestTimerText1.text = "--";

        loaderFill.fillAmount = 0f;
        defaultProfileImageObject.SetActive(true);

        // Also clear lists
        foreach (Transform child in carListContent)
            Destroy(child.gameObject);

        foreach (Transform child in driverListContent)
            Destroy(child.gameObject);

        foreach (Transform child in topRaceResultsContent)
            Destroy(child.gameObject);

        foreach (Transform child in recentRaceHistoryContent)
            Destroy(child.gameObject);
    }
}
