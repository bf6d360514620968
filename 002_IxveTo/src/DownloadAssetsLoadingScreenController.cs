/*
 * Runs the screen shown while tournament, free-play and track assets download. OnEnable copies the
 * download parameters from GameSessionManager, zeroes the bar and text, wires the cancel button
 * and starts DownloadAssetsRoutine. That routine hands the IDs, the UI and two callbacks to
 * DatabaseManager.DownloadAllTournamentData. Its success callback fills the bar and pushes the
 * success popup, while cancelling stops the routine, cancels through DatabaseManager and goes
 * back. A tips carousel runs alongside: tips and dots are built from GameData into parallel lists
 * indexed by currentIndex, and AutoSwitchTips cross-fades them on a timer.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;


public class DownloadAssetsLoadingScreenController : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private Image loadingBar;
    [SerializeField] private TextMeshProUGUI progressText;
    [SerializeField] private TextMeshProUGUI statusText; // Optional: shows what's being downloaded
    
    [Header("Cancel Button")]
    [SerializeField] private Button cancelButton;
    
    [Header("No Internet Indicator")]
    [SerializeField] private GameObject noInternetStatusObject;
    
    /// <summary>
    /// Each OnEnable sets this false and then true when it starts the routine; cancel and OnDestroy
    /// set it false. OnCancelButtonClicked does nothing while it is false.
    /// </summary>
    private bool isDownloading = false;
    /// <summary>
    /// Handle kept so the cancel handler can stop DownloadAssetsRoutine; it is set to null once
    /// stopped.
    /// </summary>
    private Coroutine downloadCoroutine = null;

    [Header("UI Prefabs & Parents")]
    public GameObject tipPrefab;     // 1 tip prefab in scene
    public Transform parent;        // Tip parent in scene
    [Header("Dots")]
    public GameObject dotPrefab;     // 1 dot prefab in scene 
    public Transform dotParent;     // Dot parent in scene

    /// <summary>
    /// One dot per tip, in the same order as tipCanvasGroups, so the same index picks a tip and its
    /// dot.
    /// </summary>
    private List<GameObject> dots = new List<GameObject>();      // Master list of dots
    /// <summary>
    /// Index of the shown tip in both tipCanvasGroups and dots; AutoSwitchTips advances it modulo
    /// the tip count.
    /// </summary>
    private int currentIndex = 0;               // Index of the visible tip

    [Header("Fade Settings")]
    private float fadeDuration = 1f;            // fade time
    /// <summary>
    /// Seconds AutoSwitchTips waits before each switch; with the defaults each tip cycle lasts 3 s
    /// of waiting plus 2 s of fading, 5 s in all.
    /// </summary>
    private float delayBetweenTips = 3f;        // time spent on same tip before fading
    /// <summary>
    /// The CanvasGroup on each tip instance, faded through alpha and toggled through SetActive on
    /// its GameObject.
    /// </summary>
    private List<CanvasGroup> tipCanvasGroups = new List<CanvasGroup>(); // one per tip instance
    [Header("Fallback")]
    public Sprite defaultTipIcon;

    private int lastDisplayedProgress = 0;

    
    private string navigationSource = ""; // "Dashboard", "FreePlay", or "ViewResult"
    /// <summary>
    /// These are copied from GameSessionManager in OnEnable, and DownloadAssetsRoutine passes them
    /// to DownloadAllTournamentData.
    /// </summary>
    private string tournamentID = "";
    private string freePlayID = "";
    private string tournamentVersion = "";
    private string freePlayVersion = "";
    private string trackID = "";
    private string trackVersion = "";
    
    /// <summary>
    /// Runs on every activation, so each activation reads fresh parameters and starts a new
    /// download; GameSessionManager.Instance must already exist.
    /// </summary>
    private void OnEnable()
    {
        // Cleared first so that the check further down starts a routine on every enable.
        isDownloading = false;
        
        // Get download parameters from GameSessionManager
        navigationSource = GameSessionManager.Instance.downloadAssetNavigationSource;
        tournamentID = GameSessionManager.Instance.downloadAssetTournamentID;
        freePlayID = GameSessionManager.Instance.downloadAssetFreePlayID;
        tournamentVersion = GameSessionManager.Instance.downloadAssetTournamentVersion;
        freePlayVersion = GameSessionManager.Instance.downloadAssetFreePlayVersion;
        trackID = GameSessionManager.Instance.downloadAssetTrackID;
        trackVersion = GameSessionManager.Instance.downloadAssetTrackVersion;
        
        Debug.Log($"📥 [DownloadAssetsLoadingScreen] Source: {navigationSource}, TournamentID: {tournamentID}, FreePlayID: {freePlayID}, TrackID: {trackID}");
        
        lastDisplayedProgress = 0;

        // Initialize UI
        if (loadingBar != null)
        {
            loadingBar.fillAmount = 0f;
        }
        
        if (progressText != null)
        {
            progressText.text = "0%";
        }
        
        if (loadingBar != null)
        {
            loadingBar.fillAmount = 0f;
        }
        
        if (progressText != null)
        {
            progressText.text = "0%";
        }
        
        if (statusText != null)
        {
            statusText.text = "Initializing download...";
        }
        
        // Bind cancel button
        if (cancelButton != null)
        {
            // RemoveAllListeners before AddListener leaves exactly one handler even though this
            // runs on every activation.
            cancelButton.onClick.RemoveAllListeners();
            cancelButton.onClick.AddListener(OnCancelButtonClicked);
            cancelButton.gameObject.SetActive(true);
        }
        
        // Start download process
        if (!isDownloading)
        {
            isDownloading = true;
            // The routine ends after one frame; progress and completion arrive later through the
            // callbacks it hands to DatabaseManager.
            downloadCoroutine = StartCoroutine(DownloadAssetsRoutine());
        }
        
        // The tips are built later by InitializeCarTipsListingFromDownloadAsset from GameData, not
        // from a value returned here.
        if(GetTipsListingAPI.Instance != null)
        {
            string type = "track";
            string mode = "player";
            GetTipsListingAPI.Instance.APIforGetTipsListing(type, mode);
        }
    }

    /// <summary>
    /// StopAllCoroutines halts any running AutoSwitchTips or FadeTransition before their
    /// CanvasGroups are destroyed. It stops every coroutine on this behaviour, including
    /// DownloadAssetsRoutine if that is still in its single yield frame.
    /// </summary>
    public void InitializeCarTipsListingFromDownloadAsset()
    {
        StopAllCoroutines();
        
        // Clear old tips
        foreach (Transform child in parent)
            Destroy(child.gameObject);
        tipCanvasGroups.Clear();

        // Clear old dots
        foreach (GameObject dot in dots)
            Destroy(dot);
        dots.Clear();

        currentIndex = 0;

        GenerateCarTipsListing();             // Create tips
        CreateDots();                // Create dots

        // Only the first tip starts active and opaque: with 4 tips, index 0 gets alpha 1 and
        // indexes 1 to 3 are inactive with alpha 0.
        for (int i = 0; i < tipCanvasGroups.Count; i++)
        {
            tipCanvasGroups[i].gameObject.SetActive(i == 0);
            tipCanvasGroups[i].alpha = i == 0 ? 1 : 0;
        }

        UpdateDots();
        // With zero or one tip, AutoSwitchTips exits after its first wait.
        StartCoroutine(AutoSwitchTips());

        // Hides the global loading overlay once the tips are in place.
        UiManager.Instance.SetLoadingScreen(false);
    }

    /// <summary>
    /// Appends one tip per data entry without clearing earlier ones. The prefab root must carry a
    /// CanvasGroup and the child layout used below; otherwise GetChild or the alpha assignment
    /// throws.
    /// </summary>
    public void GenerateCarTipsListing()
    {
        var tipList = GameData.Instance.getCarAndDriverListingTipsDetails.data;
        
        int total = tipList.Count;

        for (int i = 0; i < total; i++)
        {
            var data = tipList[i];

            GameObject tipObj = Instantiate(tipPrefab, parent);
            // Child paths: 0/1 is the number text, 2/0/0 the title, 2/1 the description and 1/0
            // the icon image.
            var numberText = tipObj.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
            var titleText = tipObj.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
            var descriptionText = tipObj.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
            var tipIcon = tipObj.transform.GetChild(1).GetChild(0).GetComponent<Image>();

            // Number (01/04)
            numberText.text = (i + 1).ToString() + "/" + total.ToString();

            // Text
            titleText.text = data.title;
            descriptionText.text = data.description;

            // Icon loading
            if (!string.IsNullOrEmpty(data.logo) && ImageDownloader.Instance != null)
            {
                // The icon is filled asynchronously and no completion callback is passed.
                ImageDownloader.Instance.DownloadImage(data.logo, tipIcon, null);
            }
            else
            {
                tipIcon.sprite = defaultTipIcon;
            }

            // Add CanvasGroup to memory list
            CanvasGroup cg = tipObj.GetComponent<CanvasGroup>();
            // Starts hidden; the caller picks which tip becomes visible.
            cg.alpha = 0;
            tipCanvasGroups.Add(cg);
        }
    }

    /// <summary>
    /// Counts the same GameData list as GenerateCarTipsListing, so dots and tips pair one to one as
    /// long as the data does not change between the two calls.
    /// </summary>
    private void CreateDots()
    {
        int total = GameData.Instance.getCarAndDriverListingTipsDetails.data.Count;

        for (int i = 0; i < total; i++)
        {
            GameObject dot = Instantiate(dotPrefab, dotParent);
            dots.Add(dot);
        }
    }

    /// <summary>
    /// Waits, switches to the next index and waits for the fade to finish before waiting again;
    /// with 3 tips the order is 0, 1, 2, 0. It ends only on StopAllCoroutines or when the
    /// GameObject is deactivated.
    /// </summary>
    private IEnumerator AutoSwitchTips()
    {
        while (true)
        {
            yield return new WaitForSeconds(delayBetweenTips);

            // Checked after the wait, so a single tip stays put and an empty list never reaches
            // the modulo, which would divide by zero.
            if (tipCanvasGroups.Count <= 1)
                yield break;

            int next = (currentIndex + 1) % tipCanvasGroups.Count;

            yield return StartCoroutine(FadeTransition(currentIndex, next));
        }
    }

    /// <summary>
    /// Runs in two phases of fadeDuration each: first the outgoing tip fades out, then the indexes
    /// and dots switch. After the switch the target is set to alpha 1, and the second loop then
    /// drives it as Lerp(0, 1, t), so it drops near 0 and rises back to 1.
    /// </summary>
    private IEnumerator FadeTransition(int from, int to)
    {
        float time = 0;

        // Enable both tips
        tipCanvasGroups[to].gameObject.SetActive(true);

        while (time < fadeDuration)
        {
            // On the last frame t can exceed 1; Mathf.Lerp clamps it, and the assignments after
            // the loop set the exact end values.
            time += Time.deltaTime;
            float t = time / fadeDuration;

            tipCanvasGroups[from].alpha = Mathf.Lerp(1, 0, t);

            yield return null;
        }

        tipCanvasGroups[from].alpha = 0;
        tipCanvasGroups[from].gameObject.SetActive(false);

        tipCanvasGroups[to].alpha = 1;
        tipCanvasGroups[to].gameObject.SetActive(true);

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
    /// Child 0 of each dot is its highlight. Only the dot at currentIndex is lit, for example dot 2
    /// of 4 when currentIndex is 2; if currentIndex is out of range, none is lit.
    /// </summary>
    private void UpdateDots()
    {
        for (int i = 0; i < dots.Count; i++)
        {
            dots[i].transform.GetChild(0).gameObject.SetActive(i == currentIndex);
        }
    }

    /// <summary>
    /// Leaves one fixed tip at full alpha with no dots. Because tipCanvasGroups ends with one
    /// entry, an AutoSwitchTips started afterwards stops after its first wait.
    /// </summary>
    public void PrepareForLoading()
    {
        foreach (Transform child in parent)
            Destroy(child.gameObject);

        foreach (GameObject dot in dots)
            Destroy(dot);
        dots.Clear();

        tipCanvasGroups.Clear();

        currentIndex = 0;


        GameObject tipObj = Instantiate(tipPrefab, parent);
        var titleText = tipObj.transform.GetChild(2).GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>();
        var descriptionText = tipObj.transform.GetChild(2).GetChild(1).GetComponent<TextMeshProUGUI>();
        var tipIcon = tipObj.transform.GetChild(1).GetChild(0).GetComponent<Image>();
        var numberText = tipObj.transform.GetChild(0).GetChild(1).GetComponent<TextMeshProUGUI>();
    
        string dummyTitle = "MASTERING THE APEX";
        string dummyDescription = "To achieve the fastest lap time, focus on the 'late apex' approach. Braking later and turning in slightly later allows for a straighter exit and maximum acceleration out of the corner.";

        titleText.text = dummyTitle;
        descriptionText.text = dummyDescription;
        tipIcon.sprite = defaultTipIcon;
        numberText.text = "1/10";
    
        CanvasGroup cg = tipObj.GetComponent<CanvasGroup>();
        cg.alpha = 1;
        tipCanvasGroups.Add(cg);
    }
    
    private void Start()
    {
        
    }

    /// <summary>
    /// Sets up and starts the download within one frame and then ends. DatabaseManager receives the
    /// bar and the progress text, so it can update them directly from 0. Success is reported only
    /// through the completion callback.
    /// </summary>
    private IEnumerator DownloadAssetsRoutine()
    {
        Debug.Log("🚀 [DownloadAssetsLoadingScreen] Starting download routine...");
        
        bool downloadCompleted = false;
        bool downloadSuccess = false;
        
        // Reset cancellation flag in DatabaseManager for this download session
        DatabaseManager.isDownloadCancelled = false;
        Debug.Log("[DownloadAssetsLoadingScreen] Reset cancellation flag before starting download");
        
        // Get all IDs from GameSessionManager
        string currentTournamentID = !string.IsNullOrEmpty(tournamentID) ? tournamentID : "";
        string currentFreePlayID = !string.IsNullOrEmpty(freePlayID) ? freePlayID : "";
        string currentTournamentVersion = !string.IsNullOrEmpty(tournamentVersion) ? tournamentVersion : "";
        string currentFreePlayVersion = !string.IsNullOrEmpty(freePlayVersion) ? freePlayVersion : "";
        
        // Used only for the log label: any source other than "Dashboard" is reported as FreePlay.
        Debug.Log($"📊 [DownloadAssetsLoadingScreen] Mode: {(navigationSource == "Dashboard" ? "Tournament" : "FreePlay")}");
        Debug.Log($"   TournamentID: {currentTournamentID}, FreePlayID: {currentFreePlayID}");
        Debug.Log($"   TournamentVersion: {currentTournamentVersion}, FreePlayVersion: {currentFreePlayVersion}");
        
        // Bind no internet indicator
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.BindNoInternetStatusObject(noInternetStatusObject);
        }
        
        // Bind cancel button to DatabaseManager
        if (DatabaseManager.Instance != null)
        {
            // DatabaseManager receives the same button that OnEnable wired to
            // OnCancelButtonClicked.
            DatabaseManager.Instance.BindCancelButton(cancelButton);
        }
        
        // Use DownloadAllTournamentData which handles both tournament and free play
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.DownloadAllTournamentData(
                currentTournamentID,
                currentTournamentVersion,
                currentFreePlayID,
                currentFreePlayVersion,
                loadingBar,
                progressText,
                0f, // Start from 0
                (statusMessage) => {
                    // Update status text with download progress
                    if (statusText != null)
                    {
                        statusText.text = statusMessage;
                    }
                },
                () => {
                    downloadCompleted = true;
                    downloadSuccess = true;
                    Debug.Log("✅ [DownloadAssetsLoadingScreen] Download completed successfully!");
                    
                    // Ensure loading bar shows 100%
                    if (loadingBar != null)
                    {
                        loadingBar.fillAmount = 1f;
                    }
                    if (progressText != null)
                    {
                        progressText.text = "100%";
                    }
                    
                    // Download complete - now manage navigation
                    Debug.Log("🎉 [DownloadAssetsLoadingScreen] Navigating to success screen...");
                    if (NavigationDirector.Instance != null)
                    {
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsSuccessPopup);
                    }
                },
                trackID,
                trackVersion
            );
        }
        else
        {
            Debug.LogError("❌ [DownloadAssetsLoadingScreen] DatabaseManager.Instance is null!");
            downloadCompleted = true;
            downloadSuccess = false;
        }
        
        yield return null;
    }
    
    // Handle cancel button click
    public void OnCancelButtonClicked()
    {
        if (!isDownloading)
        {
            return;
        }

        Debug.Log("🛑 [DownloadAssetsLoadingScreen] Cancel button clicked!");
        
        // Stop the download coroutine if running
        if (downloadCoroutine != null)
        {
            StopCoroutine(downloadCoroutine);
            downloadCoroutine = null;
        }
        
        // Cancel all downloads through DatabaseManager
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.CancelAllDownloads();
        }
        
        // Reset download state
        isDownloading = false;
        
        // Navigate back
        NavigateBack();
    }
    
    // Navigate back to previous screen
    private void NavigateBack()
    {
        Debug.Log("🔙 [DownloadAssetsLoadingScreen] Navigating back...");
        
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.GoBack();
        }
        else
        {
            Debug.LogWarning("⚠️ [DownloadAssetsLoadingScreen] NavigationDirector.Instance is null!");
        }
    }
    
    /// <summary>
    /// OnEnable adds the cancel listener again on the next activation; coroutines stop by
    /// themselves when the GameObject is deactivated.
    /// </summary>
    private void OnDisable()
    {
        // Clean up listeners
        if (cancelButton != null)
        {
            cancelButton.onClick.RemoveAllListeners();
        }
    }
    
    private void OnDestroy()
    {
        isDownloading = false;
    }
}
