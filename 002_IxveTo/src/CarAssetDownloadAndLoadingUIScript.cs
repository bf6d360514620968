/*
 * Runs the car-download loading screen: a progress bar, a rotating set of tips with indicator
 * dots, and the car asset sync with navigation to the next screen. OnEnable resets the bar, shows
 * one placeholder tip, starts a coroutine that creeps the bar toward 5% and requests the tips
 * listing. OnAPISuccess freezes that creep. InitializeCarTipsListing rebuilds the tips from
 * GameData, starts their rotation and then the car sync, handing it the apiProgress value reached
 * so far. When the sync finishes, the bar is forced to 100%, a splash version check is sent, and
 * the next screen is chosen from the session's origin string and its driver and new-user flags.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;

public class CarAssetDownloadAndLoadingUIScript : MonoBehaviour
{
    [Header("UI Prefabs & Parents")]
    public GameObject tipPrefab;
    public Transform parent;

    [Header("Dots")]
    public GameObject dotPrefab;
    public Transform dotParent;
    /// <summary>
    /// Indicator dots, one per tip. CreateDots appends to this list and PrepareForLoading destroys
    /// and clears it; UpdateDots lights the one at currentIndex.
    /// </summary>
    List<GameObject> dots = new List<GameObject>();

    [Header("Loading UI - New Requirements")]
    public Image horizontalLoadingBar;
    public TextMeshProUGUI percentageText;

    [Header("No Internet Indicator")]
    public GameObject noInternetStatusObject;

    [Header("Fade Settings")]
    private float fadeDuration = 1f;
    /// <summary>
    /// Wait before each switch; with fadeDuration a full tip cycle is 3 + 2 = 5 s.
    /// </summary>
    private float delayBetweenTips = 3f;

    /// <summary>
    /// Index into tipCanvasGroups of the tip currently shown; the dots follow it.
    /// </summary>
    private int currentIndex = 0;
    /// <summary>
    /// Canvas groups of the spawned tips, in the order of the tips data; the rotation and fade
    /// coroutines index into this list.
    /// </summary>
    List<CanvasGroup> tipCanvasGroups = new List<CanvasGroup>();

    [Header("Fallback")]
    public Sprite defaultTipIcon;

    /// <summary>
    /// Fallback objects that are switched on in both OnEnable and InitializeCarTipsListing.
    /// </summary>
    public GameObject loadingText;
    public GameObject iconBG;
    public GameObject bottomText;

    // API & Combined Progress Logic
    private bool isAPIDone = false; 
    /// <summary>
    /// Simulated progress in the range 0–0.05 while the tips request is pending; it also becomes
    /// the value passed to SyncOnlyCars.
    /// </summary>
    private float apiProgress = 0f; 
    /// <summary>
    /// Kept so ResetLoadingUI and OnAPISuccess can stop this particular coroutine.
    /// </summary>
    private Coroutine apiLoadingCoroutine;
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;
    void Start()
    {

        // Start runs after the first OnEnable, so this lookup is not yet done when OnEnable first
        // runs; only StartCarDownloadProcess uses this reference.
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
    }

    /// <summary>
    /// Checks for asset updates after car download completes using Splash API.
    /// </summary>
    private void CheckForAssetUpdatesAfterDownload()
    {
        // Returns early with a warning if any of the three singletons is missing, so no request is
        // sent.
        if (SplashAPI.Instance == null || DatabaseManager.Instance == null || GameSessionManager.Instance == null)
        {
            Debug.LogWarning("[CarAssetDownload] Cannot check for updates - required managers not available");
            return;
        }

        if (!GameData.Instance.isLocalAdsEnabled)
        {
            Debug.Log("[CarAssetDownload] Local ads disabled, skipping update check");
            return;
        }

        Debug.Log("[CarAssetDownload] Checking for asset updates via Splash API after car download...");

        // Build splash payload with current versions
        GameData.SplashVersionPayload splashPayload = new GameData.SplashVersionPayload
        {
            platform = "game",
            device_type = "windows",
            car_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_CARS),
            driver_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVERS),
            track_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACKS),
            car_texture = new GameData.SplashCarTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TEXTURES)
            },
            driver_texture = new GameData.SplashDriverTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVER_TEXTURES)
            },
            track_texture = new GameData.SplashTrackTextureRequest
            {
                tournament_id = "",
                version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACK_TEXTURES)
            },
            is_default = 0
        };

        // Call Splash API
        SplashAPI.Instance.APIforGetSplash(splashPayload, (splashResponse) =>
        {
            // The callback only logs the outcome; nothing on this screen waits for it or uses the
            // response.
            if (splashResponse != null && splashResponse.response_code == "SUCCESS" && splashResponse.data?.version_data != null)
            {
                Debug.Log("[CarAssetDownload] Splash API response processed successfully");
            }
            else
            {
                Debug.LogWarning("[CarAssetDownload] Splash API failed or returned no version data");
            }
        }, false);
    }

    /// <summary>
    /// Destroy is deferred to the end of the frame, so the old tips are still children while the
    /// new placeholder is created beside them. The placeholder's "1/10" is fixed text, not a count.
    /// No dots are created here, so none is lit until InitializeCarTipsListing runs.
    /// </summary>
    public void PrepareForLoading()
    {
        // Clear existing tips
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }

        // Clear dots
        foreach (var dot in dots)
        {
            Destroy(dot);
        }
        dots.Clear();

        tipCanvasGroups.Clear();
        currentIndex = 0;

        // Show only the first tip until API loads
        GameObject tip = Instantiate(tipPrefab, parent);

        string title = "MASTERING THE APEX";
        string description = "To achieve the fastest lap time, focus on the 'late apex' approach. Braking later and turning in slightly later allows for a straighter exit and maximum acceleration out of the corner.";

        // These child paths assume a fixed tip prefab layout: 0/1 count text, 1/0 logo, 2/0/0
        // title and 2/1 description. GenerateCarTipsListing uses the same paths, so a prefab
        // change must keep them in step.
        var titleText = tip.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
        var desriptionText = tip.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();

        titleText.text = title;
        desriptionText.text = description;

        Image logo = tip.transform.GetChild(1).GetChild(0).GetComponent<Image>(); // optional fallback icon
        logo.sprite = defaultTipIcon;

        TextMeshProUGUI countText = tip.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
        countText.text = "1/10";

        CanvasGroup tipCanvasGroup = tip.GetComponent<CanvasGroup>();
        // The placeholder is the only entry and is fully visible. With one tip, AutoSwitchTips
        // would never rotate.
        tipCanvasGroup.alpha = 1;
        tipCanvasGroups.Add(tipCanvasGroup);

    }

    /// <summary>
    /// The values are reset before the coroutine starts, so its loop sees isAPIDone false and
    /// begins from 0%.
    /// </summary>
    void OnEnable()
    {
        loadingText.SetActive(true);
        iconBG.SetActive(true);
        bottomText.SetActive(true);

        // Reset UI for Fresh Flow
        horizontalLoadingBar.fillAmount = 0f;
        percentageText.text = "0%";
        isAPIDone = false;
        apiProgress = 0f;

        // Rebuilds the tips area with only the placeholder before the tips request goes out.
        PrepareForLoading();

        // Start 0-5% Simulation for API
        apiLoadingCoroutine = StartCoroutine(APILoadingProgress());

        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.BindNoInternetStatusObject(noInternetStatusObject);
        }

        // Fresh API Call for Tips
        string fromWhere = "car";
        // These two strings identify the request as a car/player tips listing for
        // GetTipsListingAPI.
        string loadingType = "player";
        if (GetTipsListingAPI.Instance != null)
        {
            GetTipsListingAPI.Instance.APIforGetTipsListing(fromWhere, loadingType);
        }
    }

    /// <summary>
    /// Adds 0.01 per second and caps at 0.05, so 5% is reached after 5 s. For example, at 3 s
    /// apiProgress is 0.03 and the label shows "3%". It updates every frame until isAPIDone is true
    /// or the coroutine is stopped.
    /// </summary>
    private IEnumerator APILoadingProgress()
    {
        while (!isAPIDone)
        {
            // Increment slowly up to 5% (0.01 per second)
            apiProgress += Time.deltaTime * 0.01f; 
            if (apiProgress > 0.05f) apiProgress = 0.05f;

            UpdateLoadingUI(apiProgress);
            yield return null;
        }

        // Ensure at least 5% once the API has finished
        apiProgress = Mathf.Max(apiProgress, 0.05f);
        // Runs only if the loop ends because isAPIDone was set while the coroutine was still
        // running; it raises the bar to at least 0.05.
        UpdateLoadingUI(apiProgress);
    }

    /// <summary>
    /// Maps a 0–1 value to the fill amount and a rounded percent label, for example 0.05 → "5%".
    /// </summary>
    private void UpdateLoadingUI(float value)
    {
        horizontalLoadingBar.fillAmount = value;
        percentageText.text = Mathf.RoundToInt(value * 100f) + "%";
    }

    /// <summary>
    /// Stops any running simulation before starting a new one, so two coroutines never write the
    /// bar at once. The tips and dots are left unchanged.
    /// </summary>
    public void ResetLoadingUI()
    {
        apiProgress = 0f;
        isAPIDone = false;
        horizontalLoadingBar.fillAmount = 0f;
        Debug.Log("Reset Fill 135 = " + horizontalLoadingBar.fillAmount);
        percentageText.text = "0%";
        if (apiLoadingCoroutine != null) StopCoroutine(apiLoadingCoroutine);
        apiLoadingCoroutine = StartCoroutine(APILoadingProgress());

        Debug.Log("Loading UI Reset");
    }

    /// <summary>
    /// Called when GetTipsListing API succeeds. Stops the 0-5% API simulation.
    /// </summary>
    public void OnAPISuccess()
    {
        // Stopping the coroutine freezes the bar at whatever it has reached. A response after 2 s
        // leaves it at 0.02, "2%", and that value is what SyncOnlyCars later receives.
        isAPIDone = true;
        if (apiLoadingCoroutine != null) StopCoroutine(apiLoadingCoroutine);
        UpdateLoadingUI(apiProgress);
    }

    /// <summary>
    /// Starts car asset download process using injected DatabaseManager
    /// </summary>
    private void StartCarDownloadProcess()
    {
        Debug.Log("[CarAssetDownload] StartCarDownloadProcess() called");
        
        // Reset the cancellation flag before starting new car download
        DatabaseManager.isDownloadCancelled = false;
        Debug.Log("[CarAssetDownload] Reset cancellation flag before starting car download");

        if (DatabaseManager.Instance != null)
        {
            Debug.Log("[CarAssetDownload] DatabaseManager found, starting SyncOnlyCars...");
            
            // Log the current state before starting download
            Debug.Log($"[CarAssetDownload] Current progress: {apiProgress}, toCarOrDriverGarage: {GameSessionManager.Instance.toCarOrDriverGarage}");
            
            // Set no internet handler
            DatabaseManager.Instance.BindNoInternetStatusObject(noInternetStatusObject);
            
            // Bind cancel button if available
            if (carDriverDownloadingUIScript != null && carDriverDownloadingUIScript.cancelDownloadButton != null)
            {
                Button cancelButton = carDriverDownloadingUIScript.cancelDownloadButton.GetComponent<Button>();
                if (cancelButton != null)
                {
                    // The cancel button is bound only if the downloading UI script and its button
                    // object both exist and the object has a Button component.
                    DatabaseManager.Instance.BindCancelButton(cancelButton);
                }
            }

            // Call car asset download via generic sync system (Category 1)
            DatabaseManager.Instance.SyncOnlyCars(horizontalLoadingBar, percentageText, apiProgress, 0, delegate
            {
                Debug.Log("✅ [UI] Car Download Logic Finished. Transitioning...");
                AppSessionManager.SetCarDownloaded(true);
                // Clearing the update flag records that the car assets are now current for this
                // session.
                GameSessionManager.Instance.isCarUpdateNeeded = false;

                // Forces the bar to full, whatever value the sync left it at.
                horizontalLoadingBar.fillAmount = 1;
                percentageText.text = "100%";

                // The version check is sent without waiting; navigation below goes ahead at once.
                CheckForAssetUpdatesAfterDownload();

                // Seven origin strings, all from garage-related entry points, lead to the car
                // garage screen.
                if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENCAR"
                    || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
                {
                    Debug.Log($"[CarAssetDownload] Navigating to car garage screen. IsScreenActive: {NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen)}");
                    
                    // Only push screen if not already active
                    if(!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);

                    carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
                    // The garage's loading bar is shown and its button disabled while the default
                    // car list is requested.
                    carDriverDownloadingUIScript.goToGarageButton.interactable = false;
                    
                    if (GetDefaultCarListAPI.Instance != null)
                    {
                        GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
                    }
                }
                else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDPOPUPCAR")
                {
                    // User came from dashboard car popup "Use Button" — navigate to driver download or dashboard
                    if (GameSessionManager.Instance.isDriverUpdateNeeded)
                    {
                        Debug.Log("[CarAssetDownload] Dashboard popup car download complete, driver update needed - navigating to driver download screen");
                        // Before the driver download screen is pushed, the origin is rewritten
                        // from the car popup value to its driver counterpart.
                        GameSessionManager.Instance.toCarOrDriverGarage = "DASHBOARDPOPUPDRIVER";
                        if (carDriverDownloadingUIScript != null)
                        {
                            if (carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1 != null)
                            {
                                // On the driver screen the back button is shown and skip is
                                // hidden.
                                carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
                            }
                            if (carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1 != null)
                            {
                                carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
                            }
                        }
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                    }
                    else
                    {
                        Debug.Log("[CarAssetDownload] Dashboard popup car download complete, no driver needed - navigating to dashboard");
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                    }
                }
                else
                {
                    Debug.Log("[CarAssetDownload] Navigating to completion/dashboard screen");
                    // Any other origin, including an empty one, ends here. A new user (is_new_user
                    // == 1) goes to the completion screen first; otherwise the driver screen if a
                    // driver update is needed, else the dashboard.
                    carDriverDownloadingUIScript.skipNowLoadingBar_CarScreen_1.SetActive(false);
                    int isNewUser = GameData.Instance.playerRegistrationDetailscheck.data.is_new_user;
                    Debug.Log($"[CarAssetDownload] isNewUser: {isNewUser}, isDriverUpdateNeeded: {GameSessionManager.Instance.isDriverUpdateNeeded}");
                    
                    if (isNewUser == 1)
                    {
                        Debug.Log("[CarAssetDownload] New user - navigating to carAssetDownloadCompleteScreen");
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carAssetDownloadCompleteScreen);
                    }
                    else if (GameSessionManager.Instance.isDriverUpdateNeeded)
                    {
                        Debug.Log("[CarAssetDownload] Existing user needs driver update - navigating to driverDownloadingScreen");
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                    }
                    else
                    {
                        Debug.Log("[CarAssetDownload] Existing user - navigating to dashBoardScreen");
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                    }
                }
            });
        }
        else
        {
            Debug.LogError("DatabaseManager Instance not found in scene!");
        }
    }


    public void InitializeCarTipsListing()
    {
        // StopAllCoroutines also stops APILoadingProgress, fixing apiProgress before it is passed
        // on. It also halts any tip rotation or fade still running.
        StopAllCoroutines();

        // Clear existing dynamic tips
        foreach (Transform child in parent)
        {
            Destroy(child.gameObject);
        }

        // Clearing the list drops the placeholder from rotation; its GameObject is destroyed at
        // the end of the frame.
        tipCanvasGroups.Clear();

        // Start with fallback visible to avoid empty screen
        loadingText.SetActive(true);
        iconBG.SetActive(true);
        bottomText.SetActive(true);

        GenerateCarTipsListing();
        // Both calls read the same tips list, so there is one dot per tip.
        CreateDots();

        // Only the first tip is active and opaque. With 4 tips, index 0 is shown and 1–3 are
        // inactive at alpha 0.
        for (int i = 0; i < tipCanvasGroups.Count; i++)
        {
            tipCanvasGroups[i].gameObject.SetActive(i == 0);
            tipCanvasGroups[i].alpha = (i == 0) ? 1 : 0;
        }
        UpdateDots();

        // Start Tips Rotation
        StartCoroutine(AutoSwitchTips());

        // Start car asset download process using injected DatabaseManager
        StartCarDownloadProcess();

        // The global loading overlay is hidden once the tips and the download have started.
        UiManager.Instance.SetLoadingScreen(false);
    }

    /// <summary>
    /// The tips list in GameData must already be filled; a null list would throw on Count. Each
    /// tip's label is "(i+1)/count", so the third of five reads "3/5". All tips are created at
    /// alpha 0, and the caller decides which one is visible.
    /// </summary>
    public void GenerateCarTipsListing()
    {
        List<GameData.TipsDataList> tipsList = GameData.Instance.getCarAndDriverListingTipsDetails.data;
        int count = tipsList.Count;
        for (int i = 0; i < count; i++)
        {
            GameData.TipsDataList tip = tipsList[i];
            GameObject go = Instantiate(tipPrefab, parent);

            TextMeshProUGUI countText = go.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI titleText = go.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            TextMeshProUGUI descriptionText = go.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
            Image logo = go.transform.GetChild(1).GetChild(0).GetComponent<Image>();

            countText.text = (i + 1) + "/" + count;
            titleText.text = tip.title;
            descriptionText.text = tip.description;

            // A non-empty logo URL is handed to ImageDownloader to fill the Image; otherwise, or
            // if the downloader is missing, the default icon is used.
            if (!string.IsNullOrEmpty(tip.logo) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(tip.logo, logo, null);
            }
            else
            {
                logo.sprite = defaultTipIcon;
            }

            CanvasGroup canvasGroup = go.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            tipCanvasGroups.Add(canvasGroup);
        }
    }

    private void CreateDots()
    {
        List<GameData.TipsDataList> tipsList = GameData.Instance.getCarAndDriverListingTipsDetails.data;
        int count = tipsList.Count;
        for (int i = 0; i < count; i++)
        {
            GameObject d = Instantiate(dotPrefab, dotParent);
            dots.Add(d);
        }
    }

    /// <summary>
    /// Waits 3 s, then ends the coroutine for good if there are fewer than two tips. The next index
    /// wraps around: with 3 tips, 2 → (2+1) % 3 = 0. Yielding on the transition makes the next wait
    /// start only after both fades finish.
    /// </summary>
    private IEnumerator AutoSwitchTips()
    {
        while (true)
        {
            yield return new WaitForSeconds(delayBetweenTips);

            if (tipCanvasGroups.Count <= 1) yield break;

            int nextIndex = (currentIndex + 1) % tipCanvasGroups.Count;
            yield return StartCoroutine(FadeTransition(currentIndex, nextIndex));
        }
    }

    private IEnumerator FadeTransition(int from, int to)
    {
        float time = 0;
        // The target is activated at its current alpha, 0 for generated tips, so it stays
        // invisible while the outgoing tip fades.
        tipCanvasGroups[to].gameObject.SetActive(true);

        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            float t = time / fadeDuration;

            // On the last frame t can exceed 1; Mathf.Lerp clamps t, so alpha never goes below 0.
            tipCanvasGroups[from].alpha = Mathf.Lerp(1, 0, t);
            yield return null;
        }

        tipCanvasGroups[from].alpha = 0;
        tipCanvasGroups[from].gameObject.SetActive(false);

        // Fade In
        tipCanvasGroups[to].alpha = 1;
        tipCanvasGroups[to].gameObject.SetActive(true);

        // currentIndex changes between the two halves, so the lit dot moves at the midpoint of the
        // transition.
        currentIndex = to;
        UpdateDots();

        time = 0;
        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            float t = time / fadeDuration;

            tipCanvasGroups[to].alpha = Mathf.Lerp(0, 1, t);
            yield return null;
        }

        tipCanvasGroups[to].alpha = 1;
    }

    /// <summary>
    /// Child 0 of each dot prefab is its "selected" marker. Only the dot at currentIndex has it
    /// active.
    /// </summary>
    private void UpdateDots()
    {
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].transform.GetChild(0).gameObject.SetActive(i == currentIndex);
        }
    }
}
