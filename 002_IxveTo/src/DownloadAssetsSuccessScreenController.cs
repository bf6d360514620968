/*
 * Success popup that waits autoNavigateDelay seconds after each activation and then routes by the
 * navigation source captured at enable time, clearing the shared source before it navigates. The
 * routes mirror the download prompt's back button, except that "Dashboard" pushes the dashboard
 * instead of going back and "CheckIn" sets the view-result source to "Dashboard" and opens the
 * view-result screen.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using System.Collections;

public class DownloadAssetsSuccessScreenController : MonoBehaviour
{
    [Header("Settings")]
    [SerializeField] private float autoNavigateDelay = 2.5f; // Time to wait before auto-navigating
    
    /// <summary>
    /// Captured in OnEnable so the routing still works after the shared value is cleared.
    /// </summary>
    private string navigationSource = ""; // "Dashboard", "FreePlay", or "ViewResult"
    
    /// <summary>
    /// Each activation starts a new routine; deactivating the GameObject before the delay ends
    /// stops it, so no navigation happens.
    /// </summary>
    private void OnEnable()
    {
        // Get navigation source from GameSessionManager
        navigationSource = GameSessionManager.Instance.downloadAssetNavigationSource;
        
        Debug.Log($"✅ [DownloadAssetsSuccessScreen] Source: {navigationSource}");
        
        // Start auto-navigation coroutine
        StartCoroutine(AutoNavigateRoutine());
    }

    private IEnumerator AutoNavigateRoutine()
    {
        // Wait for the specified delay
        Debug.Log($"⏳ [DownloadAssetsSuccessScreen] Waiting {autoNavigateDelay} seconds before auto-navigation...");
        yield return new WaitForSeconds(autoNavigateDelay);
        
        // Navigate to appropriate screen based on source
        Debug.Log("🚀 [DownloadAssetsSuccessScreen] Auto-navigating to appropriate screen...");
        
        // Clear navigation source
        GameSessionManager.Instance.downloadAssetNavigationSource = "";
        
        if (NavigationDirector.Instance != null)
        {
            if (navigationSource == "Dashboard")
            {
                Debug.Log("📱 [DownloadAssetsSuccessScreen] Navigating to Dashboard...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
            else if (navigationSource == "FreePlay")
            {
                Debug.Log("🎮 [DownloadAssetsSuccessScreen] Navigating back to FreePlay Listing Screen...");
                // A false result means no freePlayScreen was found to return to, so one is pushed
                // instead.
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
                Debug.Log("🏆 [DownloadAssetsSuccessScreen] Navigating to Single Tournament Details Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
            }
            else if (navigationSource == "TournamentListing")
            {
                Debug.Log("🏆 [DownloadAssetsSuccessScreen] Navigating to Single Tournament Details Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
            }
            else if (navigationSource == "Fixtures")
            {
                Debug.Log("🏆 [DownloadAssetsSuccessScreen] Navigating to Single Tournament Details Screen...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.fixtureListingScreen);
            }
            else if (navigationSource == "CheckIn")
            {
                Debug.Log("🏆 [DownloadAssetsSuccessScreen] Navigating to Tournament Details Screen (from Check-In)...");
                // Set before the push so that the view-result screen is given "Dashboard" as its
                // source.
                GameSessionManager.Instance.viewResultNavigationSource = "Dashboard";
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
            }
            else
            {
                // An empty or unrecognised source lands on the dashboard.
                Debug.Log("⚠️ [DownloadAssetsSuccessScreen] Unknown source, defaulting to Dashboard...");
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
        }
    }
    
    private void OnDestroy()
    {
    }
}
