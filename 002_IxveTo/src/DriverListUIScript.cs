/*
 * Runs the driver selection screen: it shows a scrollable row of driver cards, a large center
 * preview with name, age, country and flag, and sends the chosen driver to the server before
 * moving to the next screen. DriverListCallBack starts the flow. It unloads asset bundles,
 * preloads the first batch of preview and garage images into a URL-keyed sprite cache, builds one
 * card per driver and selects the first card, and the remaining images then download in background
 * batches. A generation counter is shared by every download coroutine and callback, and bumping it
 * makes all in-flight work drop its results. The field toCarOrDriverGarage in GameSessionManager
 * decides which buttons show and where both back and continue navigate.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class DriverListUIScript : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake; any later copy destroys its own GameObject, and OnDestroy
    /// clears the field so a new screen instance can register.
    /// </summary>
    public static DriverListUIScript Instance;

    [Header("UI References")]
    public Transform spawnPoint;
    public GameObject previousBtn;
    public GameObject nextBtn;
    public TextMeshProUGUI driverNameText;
    public TextMeshProUGUI driverDescriptionTxt;
    public TextMeshProUGUI driverAgeTxt;
    public TextMeshProUGUI driverCountryTxt;
    public Button continueBtn;
    public GameObject updatedDriverPopup;

    [Header("State")]
    private int currentIndex = 0;
    private GameObject currentModel = null;
    /// <summary>
    /// While true, arrow keys, Next, Previous and card clicks are all ignored; OnDisable,
    /// TopBackButtonClick, DriverListCallBack and OnLoadingFinished reset it to false.
    /// </summary>
    private bool isDriverLoading = false;
    /// <summary>
    /// Holds a selection made while a load is running; pendingDriverIndex of -1 means no index has
    /// been queued yet.
    /// </summary>
    private bool isLoadRequestPending = false;
    private string pendingSkinName = "";
    private int pendingDriverIndex = -1;
    private string pendingDriverId = "";
    private string pendingDriverName = "";
    private string pendingDriverDescription = "";
    private int pendingDriverAge = 0;
    public GameObject loadingScreen;
    private Coroutine randomAnimCoroutine;

    [Header("Animation Settings")]
    public string[] maleAnimations = 
    { "HandsFold", "HandsFree", "HandsOnHip", "OneHandDown" };

    public string[] femaleAnimations = 
    { "F_Hands_Down", "F_Hands_On_Hip", "F_Onehand_Down", "F_Wrist_Hold" };

    /// <summary>
    /// One instantiated card per driver, in list order. Child 0 is the preview Image, 1 the name, 2
    /// the selection marker, 3 the spec text, 4 the spec icon and 5 the empty-state shown when a
    /// driver has no preview URL.
    /// </summary>
    List<GameObject> driverUIItems = new List<GameObject>();

    [Header("Spawn Rotation Angles")]
    public Vector3[] spawnAngles;

    [Header("Driver Carousel UI (NEW)")]
    public ScrollRect driverModelScrollRect;
    public RectTransform driverModelContent;
    public GameObject driverModelPrefab;
    public TextMeshProUGUI specificationText;

    /// <summary>
    /// Filled with 0 to n-1 in CreateDriverListUI; Next and Previous read only its Count to know
    /// where to wrap.
    /// </summary>
    List<int> validDriverIndexes = new List<int>();

    [Header("Driver Specs")]
    public List<DriverSpec> allSpecs = new List<DriverSpec>();
    public int specCountPerDriver = 5;

    public CarDriverDownloadingUIScript cardriverDownloadingUIScript;

    public GameObject backBtn;
    public GameObject skipBtn;

    [Header("Camera Settings")]
    public float defaultFOV = 60;
    public float androidFOV = 70;
    public Camera mainCamera;
    private TournamentRegisterPopup tournamentRegisterPopup;
    public string finalText = "";

    /// <summary>
    /// Searched by GetCountryFlag with a trimmed, lower-cased comparison against each entry's
    /// countryName.
    /// </summary>
    public List<CountryFlagData> countryFlagList = new List<CountryFlagData>();
    private Button backBtnComponent; // Reference to the back button component

    public Image flagImage;

    public Image centerDriverImage;
    public GameObject standImage;

    public Sprite defaultDriverImage;

    [Header("Preload Cache")]
    private Dictionary<string, Sprite> preloadedDriverImages =
        new Dictionary<string, Sprite>();
    /// <summary>
    /// Every tokened URL requested during the current load; the next preload hands this list to
    /// ImageDownloader.EvictUrls once the new cards exist.
    /// </summary>
    private List<string> driverImageRequestUrls = new List<string>();
    /// <summary>
    /// True only while the initial image batch is downloading; it blocks input and card selection
    /// so the list cannot be browsed half-loaded.
    /// </summary>
    private bool isPreloadingImages = false;

    [Header("Driver Image Preload/Background Loading")]
    [Tooltip("Drivers whose preview_image + garage_image are downloaded synchronously " +
             "before the list UI is built.")]
    public int initialPreloadDriverCount = 5;

    [Tooltip("Images downloaded per background batch after the screen is already showing.")]
    public int backgroundImageBatchSize = 10;

    private Coroutine backgroundImageLoadCoroutine;
    /// <summary>
    /// Incremented when each preload starts and in StopBackgroundImageLoading. Coroutines and
    /// download callbacks capture the value at start and discard their work once it no longer
    /// matches.
    /// </summary>
    private int driverListLoadGeneration = 0;
    /// <summary>
    /// The remaining URLs, their token and the offset live in fields rather than coroutine locals
    /// so ResumeBackgroundImageLoading can continue after StopAllCoroutines.
    /// </summary>
    private List<string> backgroundRemainingImageUrls;
    private string backgroundImageRefreshToken;
    private int backgroundImageLoadOffset = 0;
    /// <summary>
    /// Appended to preview URLs in CreateDriverListUI and RetryFallbackDriverImages; null when
    /// preloading was skipped, and then raw URLs are used.
    /// </summary>
    private string currentImageRefreshToken;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    private void OnEnable()
    {
        // The loading screen stays up until PreloadDriversThenCreateUI has built the cards and
        // turns it off.
        UiManager.Instance.SetLoadingScreen(true);
        centerDriverImage.sprite = defaultDriverImage;
        // Resets the carousel to its leftmost position so a reopened screen does not keep the old
        // scroll offset.
        driverModelScrollRect.horizontalNormalizedPosition = 0f;

        // ✅ Find back button by name
        if (backBtn == null)
        {
            // Falls back to two spellings of the name when the inspector reference is empty;
            // GameObject.Find only returns active objects.
            backBtn = GameObject.Find("BackBtn") ?? GameObject.Find("backBtn");
        }

        if (backBtn != null)
        {
            backBtnComponent = backBtn.GetComponent<Button>();

            if (backBtnComponent != null)
            {
                // Kept disabled until a driver has been shown, when EnableBackButtonNextFrame
                // turns it back on.
                backBtnComponent.interactable = false;
                Debug.Log("Back button interactable set to FALSE in OnEnable (Driver)");
            }
        }
        // Runs for as long as the component is enabled, since OnDisable stops all coroutines.
        StartCoroutine(WatchForInternetReconnect());
    }

    void OnDisable()
    {
        if (backBtnComponent != null)
        {
            backBtnComponent.interactable = true;
        }

        // Stops the watcher, the preload and the background loader. StopBackgroundImageLoading
        // then bumps the generation so downloads already in flight cannot write into the cache
        // after the screen closes.
        StopAllCoroutines();
        isDriverLoading = false;

        StopBackgroundImageLoading();
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.SweepDestroyedImageReferences();
        }
    }

    void Start()
    {
        tournamentRegisterPopup = FindAnyObjectByType<TournamentRegisterPopup>();
        Debug.Log("🚀 [DriverUI] Start() Called.");
        
        ApplyCameraFOV();
        cardriverDownloadingUIScript.driverSelectionButton.interactable = true;
    }

    /// <summary>
    /// Leaves the screen without saving a choice and routes by the entry point stored in
    /// toCarOrDriverGarage; with any other value only the stop and hide steps run.
    /// </summary>
    public void TopBackButtonClick()
    {
        // Force a hard stop on all operations
        StopAllCoroutines();
        isDriverLoading = false;
        // Bumps the generation so pending image callbacks stop filling the cache once the screen
        // is left.
        StopBackgroundImageLoading();
        cardriverDownloadingUIScript.driverSpawnObject.SetActive(false);

        if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER")
        {
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            BottomNavigationController bottomNav =
                FindAnyObjectByType<BottomNavigationController>();

            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER")
        {
            // NavigateBackToScreen returns false when it cannot go back to that screen, and the
            // free-play home screen is pushed instead.
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);

            BottomNavigationController bottomNav =
                FindAnyObjectByType<BottomNavigationController>();

            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER")
        {
            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER")
        {
            // Pushes whichever screen the tournament flow started from, then reopens the register
            // popup over it; with an unmatched source only the popup opens.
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
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER")
        {
            // New users go to the onboarding carousel unless it is already showing; returning
            // users go to the dashboard.
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OnboardingCarouselScreen);
                }
            }
            else
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
        }
    }

    /// <summary>
    /// Only defaultFOV is applied here; returns quietly when no camera is assigned.
    /// </summary>
    void ApplyCameraFOV()
    {
        if (mainCamera == null)
            return;

        mainCamera.fieldOfView = defaultFOV;

        Debug.Log("Applied FOV : " + mainCamera.fieldOfView);
    }

    void Update()
    {
        // Arrow keys act as Next and Previous, except while anything is loading or while the
        // update-failed popup is open.
        if (isDriverLoading || isPreloadingImages) return;
        
        if (updatedDriverPopup != null && updatedDriverPopup.activeSelf)
            return;
        
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            Next();
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            Previous();
        }
    }

    /// <summary>
    /// Entry point once the driver list data has arrived; it resets loading, picks the visible
    /// buttons and starts the unload, preload and build chain.
    /// </summary>
    public void DriverListCallBack()
    {
        isDriverLoading = false;
        ApplyCameraFOV();


        // The known entry points show the back button; any other value, such as an empty one,
        // shows the skip button instead.
        if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER" ||
            GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
        {
            skipBtn.SetActive(false);
            backBtn.SetActive(true);
        }
        else
        {
            backBtn.SetActive(false);
            skipBtn.SetActive(true);
        }

        Debug.Log("FieldOfViewForDriver"+ mainCamera.fieldOfView);
        Debug.Log("✅ [DriverUI] API Callback Received.");


        // Keeps the loading screen on through the unload and preload; PreloadDriversThenCreateUI
        // turns it off.
        UiManager.Instance.SetLoadingScreen(true);
        continueBtn.interactable = true;
        cardriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(false);
        spawnPoint.gameObject.SetActive(true);
        if(standImage!=null)
        {
             standImage.SetActive(true);
        }
        // Asset bundles are unloaded and memory collected first, then images are preloaded, and
        // only then is the card list built.
        StartCoroutine(UnloadAssetBundlesThenRun(() =>
        {
            StartCoroutine(PreloadDriversThenCreateUI());
        }));
    }
    /// <summary>
    /// Fetches the initial images, builds the cards, and hands the remaining URLs to the background
    /// loader, all under one generation number.
    /// </summary>
    private IEnumerator PreloadDriversThenCreateUI()
    {
        var details = GameData.Instance != null ?
            GameData.Instance.getDefaultDriverListDetails : null;
        var list = (details != null && details.data != null) ?
            details.data.drivers : null;

        // A background loader from an earlier list would otherwise keep running alongside the new
        // one.
        if (backgroundImageLoadCoroutine != null)
        {
            StopCoroutine(backgroundImageLoadCoroutine);
            backgroundImageLoadCoroutine = null;
        }

        // Captured locally so every check below can tell whether a newer load or a stop has
        // replaced this one.
        int myGeneration = ++driverListLoadGeneration;

        // With no drivers or no downloader the cards are built at once, with a null token so raw
        // URLs are used.
        if (list == null || list.Count == 0 || ImageDownloader.Instance == null)
        {
            currentImageRefreshToken = null;
            CreateDriverListUI();
            UiManager.Instance.SetLoadingScreen(false);
            yield break;
        }

        // Puts the selected driver first so its images land in the initial batch and its card is
        // the one selected after the build.
        MoveSelectedDriverToFront(list);

        isPreloadingImages = true;
        preloadedDriverImages.Clear();

        // Copies the old request URLs before the list is cleared; they are evicted only after the
        // new cards have issued their own requests.
        List<string> staleRequestUrls = new List<string>(driverImageRequestUrls);
        driverImageRequestUrls.Clear();

        // The current UTC tick count as invariant-culture digits gives each load distinct request
        // URLs, so this load's requests never match URLs cached by an earlier one.
        string imageRefreshToken = System.DateTime.UtcNow.Ticks.ToString(
            System.Globalization.CultureInfo.InvariantCulture);
        currentImageRefreshToken = imageRefreshToken;

        List<string> orderedImageUrls = BuildOrderedImageUrlList(list);

        // With 12 unique URLs and a count of 5, the first 10 download now and 2 go to the
        // background; with 6 URLs all 6 download now.
        int initialBatchCount = Mathf.Min(orderedImageUrls.Count, initialPreloadDriverCount * 2);
        List<string> initialBatch = orderedImageUrls
            .GetRange(0, initialBatchCount);
        List<string> remainingUrls = orderedImageUrls
            .GetRange(initialBatchCount, orderedImageUrls.Count - initialBatchCount);

        // Wait for the batch, and if it still has images missing while offline,
        // sit on it until connectivity returns rather than showing an image-less screen.
        while (true)
        {
            // The loop leaves once every image is cached, or once the device is online even if
            // some images failed.
            yield return DownloadImageBatch(initialBatch, imageRefreshToken, myGeneration);

            // A newer load or a stop replaced this one, so it ends without touching the UI.
            if (myGeneration != driverListLoadGeneration)
                yield break;

            bool batchComplete = true;
            foreach (string url in initialBatch)
            {
                if (!preloadedDriverImages.ContainsKey(url))
                {
                    batchComplete = false;
                    break;
                }
            }

            if (batchComplete || (UiManager.Instance != null && UiManager.Instance.IsInternetAvailable()))
                break;

            // Keep polling until the device is back online.
            Debug.Log("[DriverUI] Initial image batch incomplete while offline - waiting " +
                      "for internet before retrying.");

            // Polls once a second in real time, so the wait still advances when Time.timeScale is
            // zero.
            while (UiManager.Instance == null || !UiManager.Instance.IsInternetAvailable())
            {
                if (myGeneration != driverListLoadGeneration)
                    yield break;

                yield return new WaitForSecondsRealtime(1f);
            }
        }

        // Must be cleared before CreateDriverListUI, because SelectDriverByUIIndex returns early
        // while it is set and the first card would not be shown.
        isPreloadingImages = false;
        CreateDriverListUI();
        UiManager.Instance.SetLoadingScreen(false);

        // Evicted after the new requests so the downloader drops the previous load's entries
        // without touching the ones just issued.
        if (staleRequestUrls.Count > 0)
            ImageDownloader.Instance.EvictUrls(staleRequestUrls);

        if (remainingUrls.Count > 0)
        {
            // The remaining URLs, token and a zero offset are stored before the loop starts,
            // because the loop reads them from fields.
            backgroundRemainingImageUrls = remainingUrls;
            backgroundImageRefreshToken = imageRefreshToken;
            backgroundImageLoadOffset = 0;
            backgroundImageLoadCoroutine = StartCoroutine(
                BackgroundLoadRemainingImages(myGeneration));
        }
        else
        {
            backgroundRemainingImageUrls = null;
        }
    }

    /// <summary>
    /// Collects each driver's preview and then garage URL in list order, skipping blank ones and
    /// keeping only the first occurrence. Drivers A(p1, g1) and B(p1, g2) give p1, g1, g2.
    /// </summary>
    private static List<string> BuildOrderedImageUrlList(List<GameData.DriversListing> drivers)
    {
        List<string> urls = new List<string>();
        HashSet<string> seen = new HashSet<string>();

        foreach (var driver in drivers)
        {
            string[] candidateUrls = { driver.preview_image, driver.garage_image };
            foreach (string imageUrl in candidateUrls)
            {
                if (string.IsNullOrWhiteSpace(imageUrl))
                    continue;

                if (seen.Add(imageUrl))
                    urls.Add(imageUrl);
            }
        }

        return urls;
    }


    /// <summary>
    /// Starts one download per URL, one per frame, and counts the callbacks down, returning when
    /// all have reported or 40 seconds of real time have passed.
    /// </summary>
    private IEnumerator DownloadImageBatch(List<string> imageUrls, string imageRefreshToken,
        int generation)
    {
        if (imageUrls.Count == 0)
            yield break;

        int remaining = imageUrls.Count;

        for (int i = 0; i < imageUrls.Count; i++)
        {
            // The raw URL is the cache key, while the tokened freshUrl is what gets requested.
            string capturedUrl = imageUrls[i];
            string freshUrl = AddImageRefreshToken(capturedUrl, imageRefreshToken);
            // Recorded so the next load can evict this exact request URL from the downloader.
            driverImageRequestUrls.Add(freshUrl);

            // A generation mismatch means this batch is stale, so its result is discarded.
            ImageDownloader.Instance.DownloadImageAsSprite(freshUrl, (sprite) =>
            {
                // Results from a superseded generation are dropped; the count still goes down so
                // the wait below ends.
                if (generation == driverListLoadGeneration)
                {
                    // Fallback sprites stay out of the cache so the image still counts as missing
                    // and can be retried.
                    if (sprite != ImageDownloader.Instance.fallbackDefaultSprite)
                    {
                        preloadedDriverImages[capturedUrl] = sprite;
                    }
                }
                remaining--;
            });

            // Yields between requests but not after the last one, spreading the calls over frames;
            // 10 URLs take 9 extra frames to issue.
            if (i < imageUrls.Count - 1)
                yield return null;
        }

        // The cap below is a safety net against downloads that never report back.
        float waitStart = Time.unscaledTime;
        while (remaining > 0)
        {
            // Measured in unscaled time, so the cap holds even when the game is paused.
            if (Time.unscaledTime - waitStart > 40f)
            {
                Debug.LogWarning($"[DriverListUIScript] Image batch wait exceeded " +
                    $"{40f}s with {remaining} image(s) still pending - proceeding without them.");
                yield break;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Walks the remaining URLs in batches from backgroundImageLoadOffset, advancing the offset
    /// only after a batch has finished.
    /// </summary>
    private IEnumerator BackgroundLoadRemainingImages(int generation)
    {
        while (backgroundImageLoadOffset < backgroundRemainingImageUrls.Count)
        {
            // Checked before each batch, so a stop or a new load ends this loop at the next batch
            // boundary.
            if (generation != driverListLoadGeneration)
                yield break;

            int count = Mathf.Min(backgroundImageBatchSize,
                backgroundRemainingImageUrls.Count - backgroundImageLoadOffset);
            List<string> batch = backgroundRemainingImageUrls.GetRange(
                backgroundImageLoadOffset, count);

            yield return DownloadImageBatch(batch, backgroundImageRefreshToken, generation);

            backgroundImageLoadOffset += count;
        }

        // Only the current run clears the handle, so a stale run finishing late cannot null out a
        // newer loader's coroutine.
        if (generation == driverListLoadGeneration)
            backgroundImageLoadCoroutine = null;
    }

    /// <summary>
    /// Restarts the background download loop if images are still left unfinished.
    /// </summary>
    private void ResumeBackgroundImageLoading()
    {
        if (backgroundRemainingImageUrls == null ||
            backgroundImageLoadOffset >= backgroundRemainingImageUrls.Count)
            return;

        // Reuses the current generation, so this works after StopAllCoroutines, which does not
        // bump it. A batch cut off midway is requested again because the offset had not advanced.
        backgroundImageLoadCoroutine = StartCoroutine(
            BackgroundLoadRemainingImages(driverListLoadGeneration));
    }

    /// <summary>
    /// Cancels the background download loop by invalidating <see cref="driverListLoadGeneration"/>.
    /// </summary>
    private void StopBackgroundImageLoading()
    {
        // StopCoroutine is not called: the running loop exits at its next generation check, and
        // in-flight callbacks stop writing to the cache.
        backgroundImageLoadCoroutine = null;
        driverListLoadGeneration++;
    }

    /// <summary>
    /// Watches for connectivity every 2 seconds, and whenever it returns, retries any
    /// driver image that is still showing the fallback sprite.
    /// </summary>
    private IEnumerator WatchForInternetReconnect()
    {
        WaitForSecondsRealtime wait = new WaitForSecondsRealtime(2f);
        // Treated as online when there is no UiManager, so no retry fires on the first check.
        bool wasAvailable = UiManager.Instance == null || UiManager.Instance.IsInternetAvailable();

        while (true)
        {
            yield return wait;

            if (UiManager.Instance == null)
                continue;

            bool isAvailable = UiManager.Instance.IsInternetAvailable();

            // Retries only on the offline-to-online edge, not on every check while online.
            if (isAvailable && !wasAvailable)
            {
                Debug.Log("[DriverUI] Internet reconnected - retrying any driver images left on the fallback sprite.");
                RetryFallbackDriverImages();
            }

            wasAvailable = isAvailable;
        }
    }

    /// <summary>
    /// Re-downloads the preview/garage image for any driver UI item or the center
    /// preview that still shows the placeholder sprite.
    /// </summary>
    private void RetryFallbackDriverImages()
    {
        if (ImageDownloader.Instance == null)
            return;

        Sprite fallback = ImageDownloader.Instance.fallbackDefaultSprite;

        var details = GameData.Instance != null ? GameData.Instance.getDefaultDriverListDetails : null;
        // Cards are paired with drivers by index, which matches because both lists share the order
        // set by MoveSelectedDriverToFront.
        var drivers = details != null ? details.data.drivers : null;

        if (drivers == null)
            return;

        for (int i = 0; i < driverUIItems.Count && i < drivers.Count; i++)
        {
            GameObject item = driverUIItems[i];
            if (item == null || item.transform.childCount == 0)
                continue;

            string previewUrl = drivers[i].preview_image;
            if (string.IsNullOrEmpty(previewUrl))
                continue; // already showed the empty-state, nothing to retry

            Image img = item.transform.GetChild(0).GetComponent<Image>();
            // Only cards still showing the downloader's fallback sprite are refetched; loaded or
            // cleared images are left as they are.
            if (img == null || img.sprite != fallback)
                continue;

            string retryUrl = string.IsNullOrEmpty(currentImageRefreshToken)
                ? previewUrl
                : AddImageRefreshToken(previewUrl, currentImageRefreshToken);

            ImageDownloader.Instance.DownloadImage(retryUrl, img);
        }

        if (centerDriverImage != null && centerDriverImage.sprite == fallback &&
            currentIndex >= 0 && currentIndex < drivers.Count)
        {
            // The center image is retried by its raw garage URL, without the refresh token.
            ImageDownloader.Instance.DownloadImage(drivers[currentIndex].garage_image, centerDriverImage);
        }
    }

    private static string AddImageRefreshToken(string imageUrl, string refreshToken)
    {
        if (!imageUrl.StartsWith("http://") && !imageUrl.StartsWith("https://"))
            imageUrl = "https://" + imageUrl;

        return imageUrl + (imageUrl.Contains("?") ? "&" : "?") +
               "driver_refresh=" + refreshToken;
    }

    /// <summary>
    /// Reorders the list in place, so the shared GameData list changes for every reader. On the
    /// first pass the session's selected ID is used; otherwise the server's user_selected_driver_id
    /// is.
    /// </summary>
    private void MoveSelectedDriverToFront(List<GameData.DriversListing> list)
    {
        string selectedDriverId;

        if (GameSessionManager.Instance.isCarsAndDriverListInitial)
        {
            selectedDriverId = GameSessionManager.Instance.selectedDriverID;
        }
        else
        {
            selectedDriverId =
                GameData.Instance.getDefaultDriverListDetails.data.user_selected_driver_id;
        }

        if (string.IsNullOrEmpty(selectedDriverId))
            return;

        int selectedIndex =
            list.FindIndex(x => x.id == selectedDriverId);

        // An index of 0 is already first and -1 means not found; both leave the order unchanged.
        // Other drivers keep their relative order.
        if (selectedIndex > 0)
        {
            GameData.DriversListing selectedDriver = list[selectedIndex];

            list.RemoveAt(selectedIndex);
            list.Insert(0, selectedDriver);

            Debug.Log("Selected Driver Moved To First Position : " +
                      selectedDriver.name);
        }
    }

    public void CreateDriverListUI()
    {
        // The list was already reordered during preload, so this second move finds the driver at
        // index 0 and changes nothing.
        var dataList = GameData.Instance.getDefaultDriverListDetails.data.drivers;
        MoveSelectedDriverToFront(dataList);

        // Destroy is deferred to the end of the frame, so old cards are still children while the
        // new ones are added.
        foreach (Transform item in driverModelContent)
            Destroy(item.gameObject);

        driverUIItems.Clear();
        validDriverIndexes.Clear();

        GameObject firstItem = null;
        int firstValidIndex = -1;

        for (int i = 0; i < dataList.Count; i++)
        {
            var driver = dataList[i];

            GameObject entry = Instantiate(driverModelPrefab, driverModelContent);

            // NAME
            entry.transform.GetChild(1).GetComponent<TextMeshProUGUI>().text = driver.name;

            // --------- IMAGE HANDLER ---------
            Image img = entry.transform.GetChild(0).GetComponent<Image>();

            // Cards without a preview URL hide the image and show child 5 instead of requesting
            // anything.
            if (!string.IsNullOrEmpty(driver.preview_image))
            {
                string refreshedUrl = string.IsNullOrEmpty(currentImageRefreshToken)
                    ? driver.preview_image
                    : AddImageRefreshToken(driver.preview_image, currentImageRefreshToken);
                ImageDownloader.Instance.DownloadImage(refreshedUrl, img);
            }
            else
            {
                img.enabled = false;
                entry.transform.GetChild(5).gameObject.SetActive(true);
            }

            // SPEC & ICON
            TextMeshProUGUI specText = entry.transform.GetChild(3).GetComponent<TextMeshProUGUI>();
            Image specIcon = entry.transform.GetChild(4).GetComponent<Image>();

            if (allSpecs != null && allSpecs.Count > 0)
            {
                // Reuses specs when there are more drivers than specs, e.g. driver 6 of 5 specs
                // gets spec 1.
                int loopedIndex = i % allSpecs.Count;

                var specData = allSpecs[loopedIndex];

                specText.text = specData.specName;
                specText.color = specData.textColor;

                specIcon.sprite = specData.icon;
                specIcon.enabled = true;
            }
            else
                Debug.LogWarning("⚠️ No Driver Specs Assigned!");

            // A fresh local per iteration, so each click listener captures its own index rather
            // than the loop variable.
            int index = i;
            validDriverIndexes.Add(index);

            // Removes any listeners set on the prefab before this screen's listener is added.
            entry.GetComponent<Button>().onClick.RemoveAllListeners();
            entry.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectDriverByUIIndex(index);
            });

            driverUIItems.Add(entry);

            // The first card is selected after the build; it is the selected driver whenever
            // MoveSelectedDriverToFront found one.
            if (i == 0)
            {
                firstItem = entry;
                firstValidIndex = 0;
            }
        }

        if (firstItem != null)
        {
            currentIndex = firstValidIndex;
            SelectDriverByUIIndex(firstValidIndex);
        }
    }

    /// <summary>
    /// Copies the selected card's spec text and colour into the shared specification label.
    /// </summary>
    void UpdateSelectedDriverSpecUI(GameObject selectedItem)
    {
        TextMeshProUGUI sourceTxt = selectedItem.transform.GetChild(3).GetComponent<TextMeshProUGUI>();

        if (sourceTxt != null && specificationText != null)
        {
            specificationText.text = sourceTxt.text;
            specificationText.color = sourceTxt.color;
        }
    }


    /// <summary>
    /// Ignored while anything is loading or when the index is outside the card list.
    /// </summary>
    void SelectDriverByUIIndex(int uiIndex)
    {
        if (isDriverLoading || isPreloadingImages) return;
        
        if (uiIndex < 0 || uiIndex >= driverUIItems.Count)
            return;

        currentIndex = uiIndex;

        UpdateDriverSelectionUI(driverUIItems[uiIndex]);
        UpdateSelectedDriverSpecUI(driverUIItems[uiIndex]);


        if (isDriverLoading)
        {
            Debug.Log($"⚠️ [RapidClick] Driver loading in progress. Queuing request for index: {uiIndex}");
            isLoadRequestPending = true;
            pendingDriverIndex = uiIndex;
            
            var dataList = GameData.Instance.getDefaultDriverListDetails.data.drivers;

            if (uiIndex < dataList.Count)
            {
                pendingSkinName = dataList[uiIndex].name;
                pendingDriverId = dataList[uiIndex].id;
                pendingDriverName = dataList[uiIndex].name;
                pendingDriverDescription = dataList[uiIndex].description;
                pendingDriverAge = dataList[uiIndex].driver_stats.age;
            }
            return;
        }

        // Scrolls the card into view, then refreshes the center preview and details.
        ScrollToSelectedDriver(uiIndex);
        ShowSelectedDriver();
    }

    /// <summary>
    /// Turns off child 2 on every card, then turns it on for the selected card; cards with two or
    /// fewer children are skipped.
    /// </summary>
    void UpdateDriverSelectionUI(GameObject selectedItem)
    {
        foreach (Transform child in driverModelContent)
        {
            if (child.childCount > 2)
                child.GetChild(2).gameObject.SetActive(false);
        }

        if (selectedItem.transform.childCount > 2)
            selectedItem.transform.GetChild(2).gameObject.SetActive(true);
    }


    /// <summary>
    /// Fills the center preview and text fields from the driver at currentIndex, saves the choice
    /// to the session and PlayerPrefs, and rebinds Continue.
    /// </summary>
    void ShowSelectedDriver()
    {
        // The previous model's material textures are cleared before it is destroyed.
        if (currentModel != null)
        {
            ClearDriverTextures(currentModel);
            Destroy(currentModel);
            currentModel = null;
        }


        Debug.Log("🚀 [DriverUI] Starting Core-Optimized Load...");

        if (GameData.Instance == null || GameData.Instance.getDefaultDriverListDetails == null)
        {
            Debug.LogError("❌ [DriverUI] GameData or DriverList is NULL!");
            return;
        }

        var driverData = GameData.Instance.getDefaultDriverListDetails.data.drivers;
        if (currentIndex < 0 || currentIndex >= driverData.Count)
        {
            Debug.LogError($"❌ [DriverUI] Index Out of Bounds: {currentIndex} / {driverData.Count}");
            // Pulls an out-of-range index back to the first or last driver before it is used.
            currentIndex = Mathf.Clamp(currentIndex, 0, driverData.Count - 1);
        }

        string name = driverData[currentIndex].name;
        string description = driverData[currentIndex].description;
        string countryAbbrevation = driverData[currentIndex].driver_stats.country_abbreviation;
        int age = driverData[currentIndex].driver_stats.age;



        if (centerDriverImage != null)
        {
            // Uses the cached sprite when the preload fetched this garage image; otherwise it
            // downloads the raw URL straight into the image.
            string centerImageURL = driverData[currentIndex].garage_image;

            Sprite preloadedSprite = null;
            if (centerImageURL != null &&
                preloadedDriverImages.TryGetValue(centerImageURL, out preloadedSprite) &&
                preloadedSprite != null)
            {
                ApplyPreloadedSprite(centerDriverImage, preloadedSprite);
            }
            else
            {
                ImageDownloader.Instance.DownloadImage(centerImageURL, centerDriverImage);
            }
        }

        driverNameText.text = name;
        driverDescriptionTxt.text = description;
        driverAgeTxt.text = age.ToString();
        driverCountryTxt.text = countryAbbrevation;

        Image flagImg = flagImage;   // assign reference once

        // A blank country or one missing from countryFlagList hides the flag instead of leaving
        // the previous driver's flag showing.
        if (string.IsNullOrWhiteSpace(driverData[currentIndex].driver_stats.country))
        {
            flagImg.sprite = null;
            flagImg.enabled = false;
            Debug.Log("Country is null/empty. Flag cleared.");
        }
        else
        {
            Sprite countryFlag = GetCountryFlag(driverData[currentIndex].driver_stats.country);

            if (countryFlag != null)
            {
                flagImg.sprite = countryFlag;
                flagImg.enabled = true;
                Debug.Log("Country: " + driverData[currentIndex].driver_stats.country + ", Flag Found");
            }
            else
            {
                flagImg.sprite = null;
                flagImg.enabled = false;
                Debug.Log("Country: " + driverData[currentIndex].driver_stats.country + ", Flag Not Found");
            }
        }

        // Written here on every selection, before Continue is pressed, so the session and
        // PlayerPrefs always hold the driver on screen.
        GameSessionManager.Instance.selectedDriverName = name;
        GameSessionManager.Instance.selectedDriverDescription = description;
        GameSessionManager.Instance.selectedDriverAge = age;

        PlayerPrefs.SetString("Selected_DriverName",
                              GameSessionManager.Instance.selectedDriverName);

        PlayerPrefs.SetString("Selected_DriverDescription",
                              GameSessionManager.Instance.selectedDriverDescription);

        continueBtn.onClick.RemoveAllListeners();
        // The lambda reads currentIndex when clicked rather than when bound, so it sends whichever
        // driver is current at that moment.
        continueBtn.onClick.AddListener(() => 
            ContinueButtonClick(driverData[currentIndex].id, driverData[currentIndex].preview_image)
        );

        UpdateButtons();
        
        // Re-enables the back button a frame after the first driver is shown.
        StartCoroutine(EnableBackButtonNextFrame());
    }

    /// <summary>
    /// Assigns a sprite already held in the preload cache and hides the image's
    /// "Loading" child if present.
    /// </summary>
    private static void ApplyPreloadedSprite(Image image, Sprite sprite)
    {
        if (image == null)
            return;

        image.sprite = sprite;
        image.enabled = true;

        // Transform.Find with a plain name looks only at direct children.
        Transform loadingImage = image.transform.Find("Loading");
        if (loadingImage != null)
            loadingImage.gameObject.SetActive(false);
    }

    /// <summary>
    /// Compares trimmed, lower-cased names, so " France " matches "france". The first matching
    /// entry wins, and null comes back when none matches.
    /// </summary>
    Sprite GetCountryFlag(string countryName)
    {
        if (string.IsNullOrEmpty(countryName))
            return null;

        string searchText = countryName.Trim().ToLower();

        foreach (var item in countryFlagList)
        {
            if (item.countryName.Trim().ToLower() == searchText)
            {
                return item.countryFlag;
            }
        }
        return null;
    }
    /// <summary>
    /// Clears loading state, re-enables the arrow buttons, and runs a queued selection on the next
    /// frame.
    /// </summary>
    void OnLoadingFinished()
    {
        isDriverLoading = false;
        UpdateButtons();
        
        StartCoroutine(EnableBackButtonNextFrame());

        if (isLoadRequestPending)
        {
            Debug.Log($"✅ [RapidClick] Processing queued request for driver index: {pendingDriverIndex}");
            isLoadRequestPending = false;
            StartCoroutine(ProcessPendingRequestNextFrame());
        }
    }

    /// <summary>
    /// Applies a queued selection a frame later: highlights its card and shows its details.
    /// </summary>
    private IEnumerator ProcessPendingRequestNextFrame()
    {
        yield return null;
        
        if (isLoadRequestPending)
        {
            isLoadRequestPending = false;
            currentIndex = pendingDriverIndex;
            
            if (pendingDriverIndex >= 0 && pendingDriverIndex < driverUIItems.Count)
            {
                UpdateDriverSelectionUI(driverUIItems[pendingDriverIndex]);
                UpdateSelectedDriverSpecUI(driverUIItems[pendingDriverIndex]);
            }

            // StopAllCoroutines also ends the background loader, so whether it was running is read
            // first and it is restarted from its saved offset.
            bool resumeBackgroundImages =
                backgroundImageLoadCoroutine != null;
            StopAllCoroutines();
            if (resumeBackgroundImages)
                ResumeBackgroundImageLoading();
            ShowSelectedDriver();
        }
    }

    /// <summary>
    /// Waits one frame, looks the back button up again if its reference is empty, then makes it
    /// interactable.
    /// </summary>
    private IEnumerator EnableBackButtonNextFrame()
    {
        yield return null;
        
        // Find back button if not assigned
        if (backBtnComponent == null)
        {
            if (backBtn != null)
            {
                backBtnComponent = backBtn.GetComponent<Button>();
            }
            else
            {
                // Try to find it again by name
                backBtn = GameObject.Find("BackBtn") ?? GameObject.Find("backBtn");
                if (backBtn != null)
                {
                    backBtnComponent = backBtn.GetComponent<Button>();
                }
            }
        }

        if (backBtnComponent != null)
        {
            backBtnComponent.interactable = true;
            Debug.Log("Back button interactable set to TRUE (Driver)");
        }
        else
        {
            Debug.LogWarning("Back button component still null - could not enable (Driver)");
        }
    }

    /// <summary>
    /// Both arrow buttons are interactable unless a driver is loading.
    /// </summary>
    void UpdateButtons()
    {
        var driverList = GameData.Instance.getDefaultDriverListDetails.data.drivers;
        
        SetButtonInteractable(previousBtn, !isDriverLoading);
        SetButtonInteractable(nextBtn, !isDriverLoading);
    }

    void SetButtonInteractable(GameObject btnObj, bool isInteractable)
    {
        if (btnObj != null)
        {
            Button btn = btnObj.GetComponent<Button>();
            if (btn != null) btn.interactable = isInteractable;
        }
    }
    
    void SetButtonsState(bool interactable)
    {
        SetButtonInteractable(previousBtn, interactable);
        SetButtonInteractable(nextBtn, interactable);
    }
    
    /// <summary>
    /// Wraps at the ends: with 4 drivers, Next at index 3 goes to 0 and Previous at 0 goes to 3.
    /// </summary>
    public void Next()
    {
        if (isDriverLoading) return;
        if (validDriverIndexes.Count == 0) return;

        currentIndex++;
        if (currentIndex >= validDriverIndexes.Count)
            currentIndex = 0;

        SelectDriverByUIIndex(currentIndex);
    }

    public void Previous()
    {
        if (isDriverLoading) return;
        if (validDriverIndexes.Count == 0) return;

        currentIndex--;
        if (currentIndex < 0)
            currentIndex = validDriverIndexes.Count - 1;

        SelectDriverByUIIndex(currentIndex);
    }

    /// <summary>
    /// Loads the main menu scene by name.
    /// </summary>
    public void BAck()
    {
        SceneManager.LoadScene("MainMenuScene");
    }

    /// <summary>
    /// Sends the chosen driver to the server; the result comes back through UpdateDriverAPICallBack
    /// or UpdateDriverAPIFailedCallBack.
    /// </summary>
    public void ContinueButtonClick(string DriverID, string driverImageURL)
    {
        // Passes a callback that reruns this method with the same arguments; when the guard
        // returns false, nothing else runs now.
        if (!UiManager.Instance.GuardInternetConnection(() => ContinueButtonClick(DriverID, driverImageURL)))
            return;

        loadingScreen.SetActive(true);
        Debug.Log($"👆 [DriverUI] Continue Clicked. ID: {DriverID}");

        PlayerPrefs.SetString("SelectedDriverName", driverNameText.text);
        PlayerPrefs.Save();

        GameSessionManager.Instance.selectedDriverImageUrl = driverImageURL;
        PlayerPrefs.SetString("Selected_DriverURL",
                              GameSessionManager.Instance.selectedDriverImageUrl);
        // Tournament entry points send the session's tournament ID and clear
        // isCarsAndDriverListInitial; all others send an empty ID.
        if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER" || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
        {
            GameSessionManager.Instance.isCarsAndDriverListInitial = false;
            string tournamentID = GameSessionManager.Instance.tournamentID;
            UpdateDriverAPI.Instance.APIforUpdateDriver(DriverID, driverImageURL, tournamentID);
        }
        else
        {
            string tournamentID = "";
            UpdateDriverAPI.Instance.APIforUpdateDriver(DriverID, driverImageURL, tournamentID);
        }
    }

    /// <summary>
    /// Picks a fixed default driver without using the list. It writes the same session fields and
    /// PlayerPrefs keys as a normal selection, then makes the same update call.
    /// </summary>
    public void SkipNowBtnForDriverscreen()
    {
        if (!UiManager.Instance.GuardInternetConnection(SkipNowBtnForDriverscreen))
            return;

        string FirstDriverID         = "ac786ac0-149c-11f1-8565-5254aa19f35d";
        string FirstDriverImageURL   = "https://storage.googleapis.com/example-racers-dev/driver/preview_image/Jamie carter.png";
        string FirstDriverName       = "Jamie Carter";
        int FirstDriverAge           = 22;

        Debug.Log($"👆 [DriverUI] Skip Now Clicked. First Driver ID: {FirstDriverID}");

        PlayerPrefs.SetString("SelectedDriverName", FirstDriverName);

        GameSessionManager.Instance.selectedDriverImageUrl = FirstDriverImageURL;
        GameSessionManager.Instance.selectedDriverName = FirstDriverName;
        GameSessionManager.Instance.selectedDriverAge = FirstDriverAge;
        GameSessionManager.Instance.selectedDriverDescription =
            "Smooth operator with tire-saving skills.";

        PlayerPrefs.SetString("Selected_DriverName",
                              GameSessionManager.Instance.selectedDriverName);

        PlayerPrefs.SetString("Selected_DriverURL",
                              GameSessionManager.Instance.selectedDriverImageUrl);

        PlayerPrefs.SetString("Selected_DriverDescription",
                            GameSessionManager.Instance.selectedDriverDescription);
        
        if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER" || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
        {
            GameSessionManager.Instance.isCarsAndDriverListInitial = false;
            string tournamentID = GameSessionManager.Instance.tournamentID;
            UpdateDriverAPI.Instance.APIforUpdateDriver(FirstDriverID, FirstDriverImageURL, tournamentID);
        }
        else
        {
            string tournamentID = "";
            UpdateDriverAPI.Instance.APIforUpdateDriver(FirstDriverID, FirstDriverImageURL, tournamentID);
        }
    }

    /// <summary>
    /// On success, Continue is disabled so it cannot be pressed twice, then the screen navigates on
    /// through OnNextClicked.
    /// </summary>
    public void UpdateDriverAPICallBack()
    {
        continueBtn.interactable = false;
        Debug.Log("✅ [DriverUI] Driver Update Success.");
        loadingScreen.SetActive(false);
        OnNextClicked();
    }

    public void UpdateDriverAPIFailedCallBack()
    {
        loadingScreen.SetActive(false);
        Debug.LogError("❌ [DriverUI] Driver Update Failed.");
        // While this popup is active, Update ignores the arrow keys.
        updatedDriverPopup.SetActive(true);

        updatedDriverPopup.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text = "Match going to start cannot able to change driver";
    }
    /// <summary>
    /// Quits only for the two listed source screens; any other value does nothing.
    /// </summary>
    public void BackButtonClicked()
    {
        if (GameSessionManager.Instance.fromFlutterScreen == "Create Profile Screen" || GameSessionManager.Instance.fromFlutterScreen == "Profile Screen")
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
    }

    /// <summary>
    /// Starts heavy cleanup and then routes by source screen: a scene load for profile creation, an
    /// app quit for the profile screen.
    /// </summary>
    public void SuccessPopupContinueBtnClicked()
    {
        StartCoroutine(CleanUpMemory(forceAll: true));

        if (GameSessionManager.Instance.fromFlutterScreen == "Create Profile Screen")
        {
            SceneManager.LoadScene("CarCustomization");
        }
        else if (GameSessionManager.Instance.fromFlutterScreen == "Profile Screen")
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
    }
    
    /// <summary>
    /// Invalidates image loads and releases the model, card sprites and cached references, then
    /// clears Instance so a later screen can register.
    /// </summary>
    void OnDestroy()
    {
        StopBackgroundImageLoading();

        if (randomAnimCoroutine != null)
        {
            StopCoroutine(randomAnimCoroutine);
        }
        if (currentModel != null)
        {
            ClearDriverTextures(currentModel);
            Destroy(currentModel);
            currentModel = null;
        }
        ClearDownloadedDriverUIImages();
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.SweepDestroyedImageReferences();
        }
        Instance = null;
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Releases the sprites the screen owns, destroys every card and empties both index lists, so
    /// nothing points at destroyed cards afterwards.
    /// </summary>
    private void ClearDownloadedDriverUIImages()
    {
        if (centerDriverImage != null)
        {
            centerDriverImage.sprite = null;
            centerDriverImage.overrideSprite = null;
        }

        if (flagImage != null)
        {
            flagImage.sprite = null;
        }

        foreach (GameObject item in driverUIItems)
        {
            if (item == null)
                continue;

            if (item.transform.childCount > 0)
            {
                Image imageComponent = item.transform.GetChild(0).GetComponent<Image>();
                ReleaseImageSprite(imageComponent);
            }

            if (item.transform.childCount > 4)
            {
                Image specIcon = item.transform.GetChild(4).GetComponent<Image>();
                if (specIcon != null)
                {
                    specIcon.sprite = null;
                }
            }

            Destroy(item);
        }

        driverUIItems.Clear();
        validDriverIndexes.Clear();
    }

    /// <summary>
    /// Clears the Image, then destroys its sprite and texture unless the downloader owns them.
    /// </summary>
    private void ReleaseImageSprite(Image img)
    {
        if (img == null || img.sprite == null)
            return;

        Sprite sprite = img.sprite;
        // The texture is read before the sprite is cleared, since it is reached only through the
        // sprite.
        Texture2D texture = sprite.texture;

        img.sprite = null;
        img.overrideSprite = null;

        // Never destroy the shared fallback default sprite.
        if (ImageDownloader.Instance != null &&
            sprite == ImageDownloader.Instance.fallbackDefaultSprite)
        {
            return;
        }

        // Leave sprites owned by ImageDownloader's cache alone; that cache owns their lifetime.
        if (ImageDownloader.Instance != null && ImageDownloader.Instance.IsCachedMasterSprite(sprite))
            return;

        if (sprite != null)
        {
            DestroyImmediate(sprite);
        }

        if (texture != null)
        {
            DestroyImmediate(texture);
        }
    }
    /// <summary>
    /// Waits a frame, then unloads unused assets and collects garbage only when forceAll is true.
    /// </summary>
    public IEnumerator CleanUpMemory(bool forceAll)
    {
        yield return null;

        if (forceAll)
        {
            Debug.Log("🧹 [DriverUI] Doing Heavy Cleanup (Scene Exit)...");
            yield return Resources.UnloadUnusedAssets();
            System.GC.Collect();
        }
    }

    /// <summary>
    /// Stops the animation loop, unloads all asset bundles through DatabaseManager, waits a frame,
    /// unloads unused assets and collects garbage, then runs onComplete.
    /// </summary>
    private IEnumerator UnloadAssetBundlesThenRun(System.Action onComplete)
    {
        if (randomAnimCoroutine != null)
        {
            StopCoroutine(randomAnimCoroutine);
            randomAnimCoroutine = null;
        }

        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.UnloadAllLoadedAssetBundles(true);
        }
        else
        {
            Debug.LogWarning("⚠️ [DriverUI] DatabaseManager.Instance is null. Skipping global AssetBundle unload.");
        }

        // The one-frame wait lets objects destroyed this frame go away before UnloadUnusedAssets
        // runs.
        yield return null;
        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();

        onComplete?.Invoke();
    }

    /// <summary>
    /// Plays random states from animationList back to back until the animator is destroyed.
    /// </summary>
    IEnumerator PlayRandomAnimations(Animator anim, string[] animationList)
    {
        while (anim != null)
        {
            // Random.Range with ints excludes the upper bound, so every index from 0 to Length - 1
            // can be picked.
            int randomIndex = Random.Range(0, animationList.Length);
            string selectedAnim = animationList[randomIndex];

            anim.CrossFadeInFixedTime(selectedAnim, 0f);
            // Waits briefly so the animator has switched to the new state before its progress is
            // read.
            yield return new WaitForSeconds(0.1f);

            bool isDone = false;
            while (!isDone)
            {
                if (anim == null) yield break;

                AnimatorStateInfo info = anim.GetCurrentAnimatorStateInfo(0);

                // A state is finished once it is current and its normalizedTime reaches 1, meaning
                // one full play.
                if (info.IsName(selectedAnim) && info.normalizedTime >= 1f)
                    isDone = true;

                yield return null;
            }
            yield return new WaitForSeconds(0.5f);
        }
    }

    /// <summary>
    /// Nulls the main texture on every material of every renderer under obj.
    /// </summary>
    void ClearDriverTextures(GameObject obj)
    {
        Renderer[] renderers = obj.GetComponentsInChildren<Renderer>();
        foreach (Renderer r in renderers)
        {
            foreach (Material m in r.materials)
            {
                m.mainTexture = null;
            }
        }
    }

    /// <summary>
    /// Unloads unused assets, then runs a full garbage collection.
    /// </summary>
    IEnumerator FinalCleanup()
    {
        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }


    /// <summary>
    /// Runs after a successful update: restores androidFOV, hides the driver spawn object and
    /// routes by entry point.
    /// </summary>
    public void OnNextClicked()
    {
        mainCamera.fieldOfView = androidFOV;
        cardriverDownloadingUIScript.driverSpawnObject.SetActive(false);
        if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER")
        {
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OnboardingCarouselScreen);
                }
            }
            else
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER")
        {
            // Unlike the back path, this always goes to the tournament listing before reopening
            // the register popup.
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER")
        {
            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER")
        {
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            BottomNavigationController bottomNav =
                FindAnyObjectByType<BottomNavigationController>();

            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else
        {
            // With no known entry point, the onboarding-completed flag decides first, then the
            // new-user flag.
            if (AppSessionManager.IsOnboardingCompleted())
            {
                Debug.Log("✅ Onboarding Already Completed");
                Debug.Log("➡️ Moving To Dashboard Screen");

                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
            else
            {
                Debug.Log("🆕 First Time User");
                Debug.Log("➡️ Moving To Onboarding Screen");

                if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
                {
                    if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.OnboardingCarouselScreen))
                    {
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OnboardingCarouselScreen);
                    }
                }
                else
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                }
            }

        }
    }

    public void OnBackClicked()
    {
        // The target is stored in a static field before LoadScene because statics survive the
        // scene load while this object does not.
        NavigationDirector.TargetScreenOnLoad = "CreateProfileScreen";
        SceneManager.LoadScene("MainScene");
    }

    /// <summary>
    /// Scrolling waits a frame through the coroutine, so newly instantiated cards have been laid
    /// out.
    /// </summary>
    private void ScrollToSelectedDriver(int index)
    {
        if (driverModelScrollRect == null || driverModelContent == null)
            return;

        if (index < 0 || index >= driverUIItems.Count)
            return;

        StartCoroutine(ScrollToSelectedDriverNextFrame(index));
    }

    private IEnumerator ScrollToSelectedDriverNextFrame(int index)
    {
        yield return null;

        if (index < 0 || index >= driverUIItems.Count)
            yield break;

        RectTransform item = driverUIItems[index].GetComponent<RectTransform>();
        RectTransform viewport = driverModelScrollRect.viewport;

        if (item == null || viewport == null)
            yield break;

        // Forces a layout pass so the content width and card corners are current.
        Canvas.ForceUpdateCanvases();

        float contentWidth = driverModelContent.rect.width;
        float viewportWidth = viewport.rect.width;

        // When all cards fit in the viewport there is nothing to scroll.
        if (contentWidth <= viewportWidth)
            yield break;

        Vector3[] itemCorners = new Vector3[4];
        item.GetWorldCorners(itemCorners);

        // Card corners 0 and 2 are its bottom-left and top-right; converting them into viewport
        // space gives left and right edges comparable with the viewport rect.
        float itemLeft = viewport.InverseTransformPoint(itemCorners[0]).x;
        float itemRight = viewport.InverseTransformPoint(itemCorners[2]).x;

        float visibleLeft = viewport.rect.xMin;
        float visibleRight = viewport.rect.xMax;

        float scrollableDistance = contentWidth - viewportWidth;

        if (scrollableDistance <= 0f)
            yield break;

        // Scrolls only as far as needed to bring the clipped edge into view. With content 1000
        // wide and viewport 400, the scrollable distance is 600, so a card 60 units past the right
        // edge moves the position from 0.3 to 0.4.
        if (itemLeft < visibleLeft)
        {
            float distanceToMove = visibleLeft - itemLeft;
            float normalizedMove = distanceToMove / scrollableDistance;

            driverModelScrollRect.horizontalNormalizedPosition =
                Mathf.Clamp01(driverModelScrollRect.horizontalNormalizedPosition - normalizedMove);
        }
        else if (itemRight > visibleRight)
        {
            float distanceToMove = itemRight - visibleRight;
            float normalizedMove = distanceToMove / scrollableDistance;

            driverModelScrollRect.horizontalNormalizedPosition =
                Mathf.Clamp01(driverModelScrollRect.horizontalNormalizedPosition + normalizedMove);
        }
    }
}
