/*
 * Prompt screen offered before assets are downloaded. OnEnable reads the navigation source and IDs
 * from GameSessionManager and shows or hides buttons by source, with skip offered only for
 * "FreePlay". Download runs an internet check and then a storage check, each registering the
 * download click as its retry, and then pushes the loading screen. Skip marks default assets for
 * use, fetches the free-play track details and starts the race through TrackDetailController. Back
 * cancels downloads, clears the shared source and returns to a screen chosen from the source
 * string.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;


public class DownloadAssetsScreenController : MonoBehaviour
{
    [Header("UI Elements")]
    [SerializeField] private Button skipButton;
    [SerializeField] private Button downloadButton;
    [SerializeField] private Button backButton;
    [SerializeField] private Button topBackButton;
    [SerializeField] private GameObject loadingScreen;
    
    [Header("Button State Settings")]
    [SerializeField] private bool enableBackButtonForFreePlay = false; // Enable back button even when source is FreePlay
    
    /// <summary>
    /// This is a copy taken in OnEnable. Skip and back clear the shared value first but still
    /// branch on this copy, so their routing is unaffected.
    /// </summary>
    private string navigationSource = ""; // "Dashboard", "FreePlay", or "ViewResult"
    private string tournamentID = "";
    private string freePlayID = "";
    private string tournamentVersion = "";
    private string freePlayVersion = "";

    /// <summary>
    /// Shown only for FreePlay. It is toggled inside the skipButton check, so it keeps its last
    /// state when skipButton is unassigned.
    /// </summary>
    [SerializeField] public GameObject bottomInfoTextObj;
    
    /// <summary>
    /// Rebinds every listener on each activation; RemoveAllListeners before AddListener keeps one
    /// handler per button.
    /// </summary>
    private void OnEnable()
    {
        // Get navigation source and IDs from GameSessionManager
        navigationSource = GameSessionManager.Instance.downloadAssetNavigationSource;
        tournamentID = GameSessionManager.Instance.downloadAssetTournamentID;
        freePlayID = GameSessionManager.Instance.downloadAssetFreePlayID;
        tournamentVersion = GameSessionManager.Instance.downloadAssetTournamentVersion;
        freePlayVersion = GameSessionManager.Instance.downloadAssetFreePlayVersion;
        
        Debug.Log($"📱 [DownloadAssetsScreen] Source: {navigationSource}, TournamentID: {tournamentID}, FreePlayID: {freePlayID}");
        
        // Show skip button only in FreePlay screen
        if (skipButton != null)
        {
            // With source "Dashboard", skip and the info text are hidden and skip is not
            // interactable; with "FreePlay" both are shown and skip is bound to
            // OnSkipButtonClicked.
            skipButton.gameObject.SetActive(navigationSource == "FreePlay");
            bottomInfoTextObj.gameObject.SetActive(navigationSource == "FreePlay");
            skipButton.interactable = navigationSource == "FreePlay";
            
            if (navigationSource == "FreePlay")
            {
                skipButton.onClick.RemoveAllListeners();
                skipButton.onClick.AddListener(OnSkipButtonClicked);
                Debug.Log("✅ [DownloadAssetsScreen] Skip button ENABLED (FreePlay source)");
            }
            else
            {
                Debug.Log("🔒 [DownloadAssetsScreen] Skip button DISABLED (not FreePlay source)");
            }
        }

        if (downloadButton != null)
        {
            downloadButton.onClick.RemoveAllListeners();
            downloadButton.onClick.AddListener(OnDownloadButtonClicked);
        }
        
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(OnBackButtonClicked);
            
            // Set back button state based on navigation source
            // If source is FreePlay AND enableBackButtonForFreePlay is false, disable back button
            bool shouldEnableBackButton = navigationSource != "FreePlay" || enableBackButtonForFreePlay;
            backButton.gameObject.SetActive(shouldEnableBackButton);
            backButton.interactable = shouldEnableBackButton;
            
            Debug.Log($"✅ [DownloadAssetsScreen] Back button {(shouldEnableBackButton ? "ENABLED" : "DISABLED")} for source: {navigationSource}");
        }
        // Its visibility is not changed here, and it shares OnBackButtonClicked with backButton.
        if (topBackButton != null)
        {
            topBackButton.onClick.RemoveAllListeners();
            topBackButton.onClick.AddListener(OnBackButtonClicked);
        }
    }
    
    // Handle skip button click - start the race with default assets
    private void OnSkipButtonClicked()
    {
        Debug.Log($"⏭️ [DownloadAssetsScreen] Skip button clicked from {navigationSource}");
        
        // Clear download asset navigation flags since we're skipping
        GameSessionManager.Instance.downloadAssetNavigationSource = "";
        
        // If source is "FreePlay", skip download and fetch track details to start race
        if (navigationSource == "FreePlay" && !string.IsNullOrEmpty(freePlayID))
        {
            Debug.Log("🎮 [DownloadAssetsScreen] Skipping download and starting race directly...");
            // This is set before the fetch, so it stays true even when the track details cannot be
            // loaded.
            DefaultAssetManager.Instance.LoadDefalutAsset = true;
            StartCoroutine(FetchTrackDetailsAndStartRace());
        }
    }
    
    // Coroutine to fetch track details and start race when skip button is pressed
    private IEnumerator FetchTrackDetailsAndStartRace()
    {
        if (GameSessionManager.Instance == null || TrackDetailController.Instance == null)
        {
            Debug.LogError("[DownloadAssetsScreen] GameSessionManager or TrackDetailController is null");
            yield break;
        }

        string userID = GameSessionManager.Instance.userID;
        string selectedTrackID = freePlayID;

        // Show loading screen while fetching
        SetLoading(true);

        // Fetch track details using callback approach
        bool completed = false;
        GameData.GameDetailsData trackData = null;

        if (GetTrackDetailAPI.Instance != null)
        {
            GetTrackDetailAPI.Instance.GetTrackDetail(
                userID,
                selectedTrackID,
                (response) =>
                {
                    if (response?.data != null)
                    {
                        trackData = response.data;
                    }
                    completed = true;
                },
                (errorMessage) =>
                {
                    Debug.LogError($"[DownloadAssetsScreen] Failed to fetch track details: {errorMessage}");
                    completed = true;
                }
            );
        }
        else
        {
            Debug.LogError("[DownloadAssetsScreen] GetTrackDetailAPI.Instance is null");
            completed = true;
        }

        // Wait until the request completes
        while (!completed)
        {
            yield return null;
        }

        // Hide loading screen
        SetLoading(false);

        if (trackData != null)
        {
            // The session flags and bound data are set before OnClickStartRace(true), so they are
            // in place when the race starts.
            GameSessionManager.Instance.isFreePlayTrackSkiped = true;
            GameSessionManager.Instance.selectedFreePlayMode = trackData.game.mode;
            TrackDetailController.Instance.SetBoundData(trackData);
            Debug.Log("✅ [DownloadAssetsScreen] Track details fetched, starting race...");
            TrackDetailController.Instance.OnClickStartRace(true);
        }
        else
        {
            Debug.LogError("[DownloadAssetsScreen] Failed to fetch track details");
        }
    }
    
    /// <summary>
    /// Prefers the local loadingScreen and falls back to UiManager's overlay only when none is
    /// assigned.
    /// </summary>
    private void SetLoading(bool active)
    {
        if (loadingScreen != null)
        {
            loadingScreen.SetActive(active);
        }
        else if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(active);
        }
    }
    
    // Handle download button click - show loading popup and navigate
    private void OnDownloadButtonClicked()
    {
        Debug.Log($"⬇️ [DownloadAssetsScreen] Download button clicked from {navigationSource}");
        
        // Guard: must have real internet before downloading
        if (UiManager.Instance != null)
        {
            StartCoroutine(GuardRealInternetThenDownload());
        }
    }
    
    /// <summary>
    /// Checks real internet first, then storage, before proceeding to download.
    /// </summary>
    private System.Collections.IEnumerator GuardRealInternetThenDownload()
    {
        // Step 1: Real internet check
        bool hasInternet = true;
        // hasInternet starts true, so it stays true if the check ends without calling back;
        // yielding the check's result waits for it to finish.
        yield return UiManager.Instance.CheckInternetAvailable((result) => { hasInternet = result; });

        if (!hasInternet)
        {
            // The retry is assigned with =, so each failure replaces the earlier action instead of
            // adding another.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = () => OnDownloadButtonClicked();
            yield break;
        }

        // Step 2: Storage check
        if (!UiManager.Instance.GuardStorageAvailable(() => OnDownloadButtonClicked()))
        {
            yield break;
        }

        // === All checks passed: proceed to download ===
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.downloadAssetsLoadingScreen);
        }
    }
    
    // Handle view result button click - navigate to tournament details
    private void OnViewResultButtonClicked()
    {
        Debug.Log("🏆 [DownloadAssetsScreen] View Result button clicked");
        
        GameSessionManager.Instance.tournamentID = tournamentID;

        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
    }
    
    // Handle back button click - navigate back to previous screen
    private void OnBackButtonClicked()
    {
        Debug.Log($"🔙 [DownloadAssetsScreen] Back button clicked from {navigationSource}");
        
        // ✅ STOP ALL DOWNLOADS when back button is pressed
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.CancelAllDownloads();
        }
        
        // Clear download asset navigation flags
        GameSessionManager.Instance.downloadAssetNavigationSource = "";
        
        if (NavigationDirector.Instance != null)
        {
            // Navigate back based on source
            if (navigationSource == "Dashboard")
            {
                Debug.Log("📱 [DownloadAssetsScreen] Navigating back to Dashboard...");
                NavigationDirector.Instance.GoBack();
            }
            else if (navigationSource == "FreePlay")
            {
                Debug.Log("🎮 [DownloadAssetsScreen] Navigating back to FreePlay Listing Screen...");
                // A false result means no freePlayScreen was found to return to, so a new one is
                // pushed.
                if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freePlayScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayScreen);
                }
                
                // Refresh download states in FreePlay screen
                if (FreePlayController.Instance != null)
                {
                    FreePlayController.Instance.RefreshDownloadStates();
                }
            }
            else if (navigationSource == "ViewResult")
            {
                Debug.Log("🏆 [DownloadAssetsScreen] Navigating back to Single Tournament Details Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
            }
            else if (navigationSource == "TournamentListing")
            {
                Debug.Log("🏆 [DownloadAssetsScreen] Navigating back to Tournament Listing Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
            }
            else if (navigationSource == "Fixtures")
            {
                Debug.Log("🏆 [DownloadAssetsScreen] Navigating back to Fixtures Listing Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.fixtureListingScreen);
            }
            else if (navigationSource == "CheckIn")
            {
                Debug.Log("📱 [DownloadAssetsScreen] Navigating back to Dashboard (from Check-In)...");
                NavigationDirector.Instance.GoBack();
            }
            else
            {
                Debug.Log("⚠️ [DownloadAssetsScreen] Unknown source, defaulting to Dashboard...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
        }
    }
    
    private void OnDestroy()
    {
        // Clean up listeners
        if (skipButton != null)
        {
            skipButton.onClick.RemoveAllListeners();
        }
        if (downloadButton != null)
        {
            downloadButton.onClick.RemoveAllListeners();
        }
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
        }
    }
}
