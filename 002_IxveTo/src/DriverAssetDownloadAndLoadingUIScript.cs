/*
 * Drives the loading screen shown while driver assets download: a progress bar with percentage
 * text, a rotating set of tips and matching dot indicators. OnEnable resets the bar to 0%, shows
 * one built-in placeholder tip, starts a coroutine that creeps the bar toward 5% and requests the
 * driver tips listing. The public InitializeDriverTipsListing rebuilds the tips from GameData,
 * starts their rotation and starts the driver sync through DatabaseManager. The sync's completion
 * callback sets 100%, starts a splash version check and pushes the next screen based on
 * GameSessionManager.toCarOrDriverGarage. The tip list, the dots and currentIndex are shared
 * between the rebuild, the fade coroutine and the dot updates.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections.Generic;
using System.Collections;
public class DriverAssetDownloadAndLoadingUIScript : MonoBehaviour
{
    [Header("UI Prefabs & Parents")]
    public GameObject tipPrefab;
    public Transform parent;

    [Header("Dots")]
    public GameObject dotPrefab;
    public Transform dotParent;
    /// <summary>
    /// Holds one dot per tip entry, and child 0 of each dot is the marker that UpdateDots toggles;
    /// PrepareForLoading destroys and clears them.
    /// </summary>
    private List<GameObject> dots = new List<GameObject>();

    /// <summary>
    /// fadeDuration is the length of each half of a tip transition (fade out, then fade in), so
    /// with 1 s fades and a 3 s delay between tips a full cycle takes about 5 s.
    /// </summary>
    [Header("Fade Settings")]
    private float fadeDuration = 1f;
    private float delayBetweenTips = 3f;
    /// <summary>
    /// Index of the visible tip in tipCanvasGroups, which is also the dot that gets marked;
    /// FadeTransition changes it only after the fade-out finishes.
    /// </summary>
    private int currentIndex = 0;
    /// <summary>
    /// Holds the tips in creation order, matching the children under parent; AutoSwitchTips and
    /// FadeTransition index into it.
    /// </summary>
    private List<CanvasGroup> tipCanvasGroups = new List<CanvasGroup>();

    [Header("Loading UI - New Requirements")]
    public Image horizontalLoadingBar;
    public TextMeshProUGUI percentageText;

    [Header("No Internet Indicator")]
    public GameObject noInternetStatusObject;

    [Header("Fallback")]
    public Sprite defaultTipIcon;
    public GameObject loadingText, iconBG, bottomText;

    // API Progress Tracking
    private bool isAPIDone = false;
    /// <summary>
    /// The bar's fraction from 0 to 1 before the download starts; it is passed into SyncOnlyDrivers
    /// along with the bar and the text.
    /// </summary>
    private float apiProgress = 0f;
    /// <summary>
    /// Kept so that ResetLoadingUI and OnAPISuccessForDriver can stop this particular coroutine.
    /// </summary>
    private Coroutine apiLoadingCoroutine;
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;
    /// <summary>
    /// Start runs after OnEnable on the first activation, so this reference is still unset during
    /// that first OnEnable; it is only read by the download flow.
    /// </summary>
    void Start()
    {
        // Cache reference to avoid Find* calls at runtime
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
    }    // Check for asset updates after driver download completes via Splash API


    /// <summary>
    /// Builds a splash version payload from the locally stored version of each of six asset
    /// categories and sends it with the final argument false. The callback only logs the outcome,
    /// so nothing here waits for the result or acts on it.
    /// </summary>
    private void CheckForAssetUpdatesAfterDownload()
    {
        if (SplashAPI.Instance == null || DatabaseManager.Instance == null || GameSessionManager.Instance == null)
        {
            Debug.LogWarning("[DriverAssetDownload] Cannot check for updates - required managers not available");
            return;
        }

        // Check if Local Ads feature is enabled (Master Control)
        if (!GameData.Instance.isLocalAdsEnabled)
        {
            Debug.Log("[DriverAssetDownload] Local ads disabled, skipping update check");
            return;
        }

        Debug.Log("[DriverAssetDownload] Checking for asset updates via Splash API after driver download...");

        GameData.SplashVersionPayload versionData = new GameData.SplashVersionPayload();

        versionData.platform      = "game";
        versionData.device_type   = "windows";
        versionData.car_version   = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_CARS);
        versionData.driver_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVERS);
        versionData.track_version = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACKS);

        float carTextureVersion   = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TEXTURES);
        float driverTextureVersion = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_DRIVER_TEXTURES);
        float trackTextureVersion  = DatabaseManager.Instance.GetLocalCategoryVersion(DatabaseManager.CAT_ID_TRACK_TEXTURES);

        // Each texture request pairs an empty tournament_id with that category's local version
        // number.
        versionData.car_texture    = new GameData.SplashCarTextureRequest { tournament_id = "", version = carTextureVersion };
        versionData.driver_texture = new GameData.SplashDriverTextureRequest { tournament_id = "", version = driverTextureVersion };
        versionData.track_texture  = new GameData.SplashTrackTextureRequest { tournament_id = "", version = trackTextureVersion };
        versionData.is_default     = 0;

        // Initiate Background Check (isDefaultBg = false)
        SplashAPI.Instance.APIforGetSplash(versionData, (GameData.SplashResponse response) =>
        {
            if (response != null && response.response_code == "SUCCESS" && response.data?.version_data != null)
            {
                Debug.Log("[DriverAssetDownload] Splash API response processed successfully");
            }
            else
            {
                Debug.LogWarning("[DriverAssetDownload] Splash API failed or returned no version data");
            }
        }, false);
    }

    /// <summary>
    /// Removes every tip and dot left from earlier runs and shows one fixed tip at full alpha,
    /// labelled 1/10 with the default icon, so the screen has content while the tips request from
    /// OnEnable is pending. Resetting currentIndex to 0 matches the single entry left in
    /// tipCanvasGroups.
    /// </summary>
    public void PrepareForLoading()
    {
        foreach (Transform child in parent)
        {
            // Destroy is deferred to the end of the frame, so the old children still sit under
            // parent while this call runs.
            Destroy(child.gameObject);
        }

        foreach (var dot in dots)
        {
            Destroy(dot);
        }
        dots.Clear();
        tipCanvasGroups.Clear();
        currentIndex = 0;

        GameObject tipInstance = Instantiate(tipPrefab, parent);

        string headerText = "DRIVERS: THE REACTION EDGE";
        string descriptionText = "Elite drivers train their peripheral vision to anticipate track changes. Keep your eyes up and focused on the next turn, not the car immediately in front of you, to maintain high-speed consistency.";

        // These child paths tie the code to the tip prefab layout: child 0/1 holds the counter,
        // child 1 four levels down holds the logo Image, and child 2 holds the header and
        // description. Changing the prefab hierarchy breaks these lookups.
        TextMeshProUGUI headerTMP = tipInstance.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
        TextMeshProUGUI descriptionTMP = tipInstance.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
        Image logoImage = tipInstance.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();
        TextMeshProUGUI tipCountText = tipInstance.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();

        headerTMP.text = headerText;
        descriptionTMP.text = descriptionText;
        logoImage.sprite = defaultTipIcon;
        tipCountText.text = "1/10";

        CanvasGroup canvasGroup = tipInstance.GetComponent<CanvasGroup>();
        canvasGroup.alpha = 1;
        tipCanvasGroups.Add(canvasGroup);
    }

    /// <summary>
    /// Runs each time the screen is activated. It resets the bar and text to 0%, rebuilds the
    /// placeholder tip, restarts the progress creep and requests the driver tips listing; the
    /// download itself does not start here.
    /// </summary>
    void OnEnable()
    {
        loadingText.SetActive(true);
        iconBG.SetActive(true);
        bottomText.SetActive(true);

        // Reset loading UI for new requirements
        horizontalLoadingBar.fillAmount = 0f;
        percentageText.text = "0%";
        isAPIDone = false;
        apiProgress = 0f;

        PrepareForLoading();

        // Start API Loading Progress (up to 5%)
        apiLoadingCoroutine = StartCoroutine(APILoadingProgress());

        // The no-internet indicator is bound here and bound again when the download starts.
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.BindNoInternetStatusObject(noInternetStatusObject);
        }

        string userAssetType = "driver";
        string user_type = "player";

        // Without GetTipsListingAPI the request is skipped and only the placeholder tip remains.
        if (GetTipsListingAPI.Instance != null)
        {
            GetTipsListingAPI.Instance.APIforGetTipsListing(userAssetType, user_type);
        }
    }

    /// <summary>
    /// Adds 0.01 per second of frame time until isAPIDone becomes true, capped at 0.05, so the cap
    /// is reached after about 5 s; for example, after 2 s the bar reads 2%. Leaving the loop raises
    /// progress to at least 0.05, but OnAPISuccessForDriver stops this coroutine directly, so on
    /// that path the bar keeps the value reached so far.
    /// </summary>
    private IEnumerator APILoadingProgress()
    {
        // API progress runs from 0% up to 5%
        while (!isAPIDone)
        {
            apiProgress += Time.deltaTime * 0.01f; // Very slow until API completes

            if (apiProgress > 0.05f) // Cap at 5%
            {
                apiProgress = 0.05f;
            }

            UpdateLoadingUI(apiProgress);
            yield return null;
        }

        // API completed - ensure we're at least at 5%
        apiProgress = Mathf.Max(apiProgress, 0.05f);
        UpdateLoadingUI(apiProgress);
    }

    /// <summary>
    /// value is a fraction from 0 to 1 and the label is rounded to a whole percent; for example,
    /// 0.037 shows 4%.
    /// </summary>
    private void UpdateLoadingUI(float value)
    {
        horizontalLoadingBar.fillAmount = value;
        percentageText.text = Mathf.RoundToInt(value * 100f) + "%";
    }

    /// <summary>
    /// Stops any running creep before starting a new one, so two coroutines never raise apiProgress
    /// at the same time.
    /// </summary>
    public void ResetLoadingUI()
    {
        // Resets to 0%
        apiProgress = 0f;
        isAPIDone = false;
        horizontalLoadingBar.fillAmount = 0f;
        percentageText.text = "0%";

        if (apiLoadingCoroutine != null) StopCoroutine(apiLoadingCoroutine);
        apiLoadingCoroutine = StartCoroutine(APILoadingProgress());

        Debug.Log("Driver Loading UI Reset");
    }

    /// <summary>
    /// Setting isAPIDone and stopping the coroutine in the same call means the loop never resumes,
    /// and the bar is redrawn at the current apiProgress.
    /// </summary>
    public void OnAPISuccessForDriver()
    {
        isAPIDone = true;
        if (apiLoadingCoroutine != null) StopCoroutine(apiLoadingCoroutine);
        UpdateLoadingUI(apiProgress);
    }

    /// <summary>
    /// Clears the static cancellation flag, binds the indicator and cancel button, then passes the
    /// bar, the text and the current apiProgress to SyncOnlyDrivers; everything that happens after
    /// completion is in the callback.
    /// </summary>
    private void StartDriverDownloadProcess()
    {
        // ✅ CRITICAL: Reset cancellation flag before starting new driver download
        DatabaseManager.isDownloadCancelled = false;
        Debug.Log("[DriverAssetDownload] Reset cancellation flag before starting driver download");

        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.BindNoInternetStatusObject(noInternetStatusObject);

            // The cancel button is bound only if the CarDriverDownloadingUIScript exists, its
            // button object is set and that object carries a Button component.
            if (carDriverDownloadingUIScript != null && carDriverDownloadingUIScript.cancelDriverDownloadButton != null)
            {
                Button cancelBtn = carDriverDownloadingUIScript.cancelDriverDownloadButton.GetComponent<Button>();
                if (cancelBtn != null)
                {
                    DatabaseManager.Instance.BindCancelButton(cancelBtn);
                }
            }

            DatabaseManager.Instance.SyncOnlyDrivers(
                horizontalLoadingBar,
                percentageText,
                apiProgress,
                0,
                () =>
                {
                    Debug.Log("✅ [UI] Driver Download Logic Finished. Transitioning...");
                    // Marks the driver download as done in both AppSessionManager and
                    // GameSessionManager before the bar is forced to 100%.
                    AppSessionManager.SetDriverDownloaded(true);
                    GameSessionManager.Instance.isDriverUpdateNeeded = false;

                    horizontalLoadingBar.fillAmount = 1f;
                    // The splash check below is started without waiting, so navigation runs right
                    // after it in the same callback.
                    percentageText.text = "100%";

                    // Check for asset updates via Splash API after driver download completes
                    CheckForAssetUpdatesAfterDownload();

                    // --------------------------------------------------------
                    // ✅ NAVIGATION
                    // --------------------------------------------------------
                    if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER" || GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER"
                        || GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER" || GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER"
                        || GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER" || GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER"
                        || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
                    {
                        // Check if screen is already active before pushing again


                        if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
                        }

                        // For the seven driver-selection entry points, the screen's loading bar is
                        // shown and its button disabled while GetDriverListAPI fetches the list.
                        carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
                        carDriverDownloadingUIScript.driverSelectionButton.interactable = false;

                        if (GetDriverListAPI.Instance != null)
                        {
                            GetDriverListAPI.Instance.APIforGetDriverList();
                        }
                    }

                    else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDPOPUPDRIVER")
                    {
                        // Handle dashboard popup driver download
                        // This is triggered when user clicks Driver in dashboard popup and driver is not downloaded
                        Debug.Log("[DriverAssetDownload] Dashboard popup driver download complete - navigating to dashboard");

                        // Hide skip now loading bar
                        carDriverDownloadingUIScript.skipNowLoadingBar_DriverScreen_1.SetActive(false);

                        // Navigate to dashboard
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                    }

                    else
                    {
                        // Any other toCarOrDriverGarage value, including null or empty, lands
                        // here: is_new_user 1 goes to the download-complete screen and every other
                        // value goes to the dashboard.
                        carDriverDownloadingUIScript.skipNowLoadingBar_DriverScreen_1.SetActive(false);

                        if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverAssetDownloadCompleteScreen);
                        }
                        else
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                        }
                    }
                }
            );
        }
        else
        {
            // Without DatabaseManager no download starts, and the bar stays wherever the creep
            // left it.
            Debug.LogError("DatabaseManager Instance not found in scene!");
        }
    }

    /// <summary>
    /// Stops every coroutine on this component, including the progress creep and any running tip
    /// rotation, before rebuilding the tips from GameData. The order matters, because calling
    /// StopAllCoroutines after StartCoroutine would cancel the new rotation.
    /// </summary>
    public void InitializeDriverTipsListing()
    {
        StopAllCoroutines();
        foreach (Transform child in parent) Destroy(child.gameObject);
        tipCanvasGroups.Clear();

        loadingText.SetActive(true);
        iconBG.SetActive(true);
        bottomText.SetActive(true);

        GenerateCarTipsListing();
        CreateDots();

        // Only tip 0 is shown at full alpha; all others are hidden and transparent until a fade
        // brings them in.
        for (int i = 0; i < tipCanvasGroups.Count; i++)
        {
            tipCanvasGroups[i].gameObject.SetActive(i == 0);
            tipCanvasGroups[i].alpha = (i == 0) ? 1 : 0;
        }

        UpdateDots();
        StartCoroutine(AutoSwitchTips());

        StartDriverDownloadProcess();
    }

    /// <summary>
    /// Creates one tip per entry in the GameData tips list and labels each i+1 of the total, so the
    /// third of 8 reads 3/8. Each tip starts at alpha 0. A tip with an empty logo, or any tip when
    /// ImageDownloader is absent, gets defaultTipIcon; otherwise the logo is downloaded into its
    /// Image.
    /// </summary>
    public void GenerateCarTipsListing()
    {
        List<GameData.TipsDataList> dataList = GameData.Instance.getCarAndDriverListingTipsDetails.data;
        int totalTipCount = dataList.Count;

        for (int i = 0; i < totalTipCount; i++)
        {
            var tip = dataList[i];
            var tipInstance = Instantiate(tipPrefab, parent);

            var tipCount = tipInstance.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
            var headerTMP = tipInstance.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            var descriptionTMP = tipInstance.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
            var logoImage = tipInstance.transform.GetChild(1).GetChild(0).GetChild(0).GetChild(0).GetComponent<Image>();

            tipCount.text = (i + 1).ToString() + "/" + totalTipCount.ToString();
            headerTMP.text = tip.title;
            descriptionTMP.text = tip.description;

            if (!string.IsNullOrEmpty(tip.logo) && ImageDownloader.Instance != null)
            {
                ImageDownloader.Instance.DownloadImage(tip.logo, logoImage, null);
            }
            else
            {
                logoImage.sprite = defaultTipIcon;
            }

            CanvasGroup canvasGroup = tipInstance.GetComponent<CanvasGroup>();
            canvasGroup.alpha = 0;
            tipCanvasGroups.Add(canvasGroup);
        }
    }

    /// <summary>
    /// Reads the same list as GenerateCarTipsListing, so dot i lines up with tip i.
    /// </summary>
    private void CreateDots()
    {
        var dataList = GameData.Instance.getCarAndDriverListingTipsDetails.data;
        int totalDotCount = dataList.Count;

        for (int i = 0; i < totalDotCount; i++)
        {
            var dot = Instantiate(dotPrefab, dotParent);
            dots.Add(dot);
        }
    }

    /// <summary>
    /// Every delayBetweenTips seconds, fades to the next tip and wraps with modulo, so with 4 tips
    /// the order is 0, 1, 2, 3, 0. Waiting on the nested fade means the delay starts only after a
    /// transition ends. With one tip or none, the loop ends after the first wait.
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

    /// <summary>
    /// Runs two phases of fadeDuration each, one after the other. The outgoing tip fades from 1 to
    /// 0 while the incoming tip is already active but still at its own alpha, then the incoming tip
    /// fades from 0 to 1. On the last frame t can pass 1, Mathf.Lerp clamps it, and the assignments
    /// after each loop set the exact end values.
    /// </summary>
    private IEnumerator FadeTransition(int from, int to)
    {
        float time = 0;
        tipCanvasGroups[to].gameObject.SetActive(true);
        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            float t = time / fadeDuration;
            tipCanvasGroups[from].alpha = Mathf.Lerp(1f, 0f, t);
            yield return null;
        }
        tipCanvasGroups[from].alpha = 0;
        tipCanvasGroups[from].gameObject.SetActive(false);
        tipCanvasGroups[to].alpha = 1;
        tipCanvasGroups[to].gameObject.SetActive(true);
        // currentIndex and the dots change at the midpoint, after the fade-out and before the
        // fade-in.
        currentIndex = to;
        UpdateDots();
        time = 0;
        while (time < fadeDuration)
        {
            time += Time.deltaTime;
            float t = time / fadeDuration;
            tipCanvasGroups[to].alpha = Mathf.Lerp(0f, 1f, t);
            yield return null;
        }
        tipCanvasGroups[to].alpha = 1;
    }

    /// <summary>
    /// Toggles child 0 of each dot so that only the dot at currentIndex shows its marker.
    /// </summary>
    private void UpdateDots()
    {
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].transform.GetChild(0).gameObject.SetActive(i == currentIndex);
        }
    }
}
