/*
 * Drives the app's UI navigation by showing one full screen at a time from a history stack, with
 * popups layered on a separate canvas. Screens and popups are looked up from Inspector lists that
 * map enum IDs to scene objects, and every object is hidden in Awake before exactly one entry
 * screen is pushed based on flags left by a previous game session or by PlayerPrefs. Pushing,
 * going back and jumping back deactivate the old top and activate the new one. Arriving on certain
 * screens schedules a deferred asset bundle purge. Each frame, canvas sorting orders are
 * recomputed so an open popup draws above screens.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System.Linq;


public class NavigationDirector : MonoBehaviour
{
    /// <summary>
    /// Singleton reference, set by the first instance to run Awake; other scripts reach navigation
    /// through it.
    /// </summary>
    public static NavigationDirector Instance;

    // ?? Navigation Stacks
    private Stack<GameObject> _screenHistory = new Stack<GameObject>();
    /// <summary>
    /// Popups opened through OpenPopup, so CloseAllPopups can hide them without scanning
    /// popupDatabase.
    /// </summary>
    private List<GameObject> _activePopups = new List<GameObject>();
    /// <summary>
    /// Last unscaled time each popup object was opened or closed, used for the reopen cooldown.
    /// </summary>
    private readonly Dictionary<GameObject, float> _lastPopupToggleTime = new Dictionary<GameObject, float>();
    /// <summary>
    /// Seconds that must pass after a popup's last open or close before it may be opened again.
    /// </summary>
    private const float PopupToggleCooldown = 0.3f;

    /// <summary>
    /// Unity serializes these enum fields by numeric value, so inserting a member into the middle
    /// of UIScreen or UIPopup changes which screen every existing Inspector entry points to.
    /// </summary>
    [Header("Screen Configuration")]
    public List<ScreenMapping> screenDatabase;

    [Header("Popup Configuration")]
    public List<PopupMapping> popupDatabase;

    [Header("Canvas References")]
    [Tooltip("Reference to the main screen canvas")]
    public Canvas screenCanvas;
    [Tooltip("Reference to the popup canvas")]
    public Canvas popupCanvas;

    public static string TargetScreenOnLoad = "";

    // Screens on which loaded asset bundles are released after arrival.
    private static readonly HashSet<UIScreen> AssetBundlePurgeAllowlist = new HashSet<UIScreen>
    {
        UIScreen.profileScreen,
        UIScreen.editProfileScreen,
        UIScreen.leaderBoardScreen,
        UIScreen.tournamentWinnersListScreen,
        UIScreen.newsAndUpdateScreen,
        UIScreen.otherPlayerProfileScreen,
        UIScreen.myTeamInfoListingScreen,
        UIScreen.teamProfileScreen,
        UIScreen.SingleTournamentDetailsScreen,
        UIScreen.settingScreen,
        UIScreen.recentWinnersScreen,
        UIScreen.viewStagesScreen,
        UIScreen.notificationListingScreen,
        UIScreen.loginScreen,
        UIScreen.welcomeScreen,
        UIScreen.OTPScreen,
        UIScreen.createProfileScreen,
        UIScreen.OnboardingCarouselScreen,
    };

    [System.Serializable]
    public class ScreenMapping
    {
        public UIScreen screenID;
        public GameObject screenGameObject;
    }

    [System.Serializable]
    public class PopupMapping
    {
        public UIPopup popupID;
        public GameObject popupGameObject;
    }

    // ?? Screen Enum
    public enum UIScreen
    {
        None,
        splashScreen,
        welcomeScreen,
        loginScreen,
        OTPScreen,
        createProfileScreen,
        carDownloadingScreen,
        carAssetDownloadScreen,
        carAssetDownloadCompleteScreen,
        carGaragescreen,
        driverDownloadingScreen,
        driverAssetDownloadScreen,
        driverAssetDownloadCompleteScreen,
        driverSelectionScreen,
        OnboardingCarouselScreen,
        dashBoardScreen,
        tournamentListingScreen,
        profileScreen,
        editProfileScreen,
        leaderBoardScreen,
        tournamentWinnersListScreen,
        viewResultScreen,
        newsAndUpdateScreen,
        checkInScreen,
        otherPlayerProfileScreen,
        createOrJoinTeam,
        tournamentCheckInScreen,
        adsScreen,
        myTeamInfoListingScreen,
        createTeamScreenParent,
        SingleTournamentDetailsScreen,
        teamInivitePlayerScreen,
        settingScreen,
        fixtureListingScreen,
        teamProfileScreen,
        postMatchSummary,
        defaultCarSelectionScreen,
        defaultDriverSelectionScreen,
        recentWinnersScreen,
        viewStagesScreen,
        freePlayHomeScreen,
        freePlayScreen,
        freeplayTrackDetails,
        notificationListingScreen,
        freePlayResultScreen,
        downloadAssetsScreen,
        downloadAssetsLoadingScreen,
        downloadAssetsSuccessPopup,
        FAQScreen,
        viewCurrentStandingScreen,
    }

    // ?? Popup Enum
    public enum UIPopup
    {
        None,
        tournamentRegisterPopup,
        tournamentRegisterLoading,
        tournamentRegisterSuccess,
        tournamentRegisterFailed,
        menuPopup,
        notifyMePopup,
        tournamentFilterPopup,
        teamInvitePopup,
        teamInviteSuccessPopup,
        uploadImage,
        newsDetailsPopup,
        teamPlayerListPopup,
        contactusPopup,
        fixtureListingPopup,
        proceedToPlay,
        matchNotStarted,
        logoutPopup,
        followUsPopup,
        topRaceResultPopup,
        recentRacersHistoryScreen,
        downloadAssetsPopup,
        deleteAccountAlertPopup,
        forceUpdatePopupForSoft,
        forceUpdatePopupForForce,
        multiDeviceLoginPopup,
        windowModePopup,
        viewStagePopup,
        collegeConfirmationPopup,
        switchOrganizerPopup,
        CommunityPopUp
    }

    // Public Accessors for Tab Sync
    public bool LastActivationWasGoBack { get; private set; }
    /// <summary>
    /// Static, so it persists across scene reloads for the rest of the process and the soft-update
    /// popup is offered once per run.
    /// </summary>
    public static bool SoftUpdatePopupShownThisSession { get; private set; }

     private void Awake()
    {
        // The branches after the singleton check run in priority order, and each consumes its
        // trigger flag so a later reload of the scene does not repeat the redirect.
        if (Instance == null)
            Instance = this;
        else
        {
            Destroy(gameObject);
        }

        InitializeAllScreens();
        InitializeAllPopups();

        // ?? Check if returning from a Freeplay game result, skip splash
        if (GameSessionManager.Instance != null && GameSessionManager.Instance.showFreePlayResultScreen)
        {
            Debug.Log("[NavigationDirector] FreePlay result ready. Redirecting to freePlayResultScreen.");

            // Consume the flag so it only happens once
            GameSessionManager.Instance.showFreePlayResultScreen = false;
            // Also cleared here so the race-return branch does not fire on the next load.
            GameSessionManager.Instance.returnToSourceScreen = false;

            PushScreen(UIScreen.freePlayResultScreen);
        }
        else if (GameSessionManager.Instance != null && GameSessionManager.Instance.isFreePlayTrackSkiped)
        {
            Debug.Log("[NavigationDirector] FreePlay result ready. Redirecting to freePlayScreen.");

            // Consume the flag so it only happens once
            GameSessionManager.Instance.isFreePlayTrackSkiped = false;
            // Clear game ID from both the manager and PlayerPrefs
            GameSessionManager.Instance.freePlayGameID = "";
            PlayerPrefs.SetString("free_play_game_id", "");
            PlayerPrefs.Save();

            PushScreen(UIScreen.freePlayScreen);

            if (FreePlayController.Instance != null)
            {
                // Any mode other than the exact string "hotlap", including null or empty, selects
                // TimeTrial.
                FreePlayCategory category = (GameSessionManager.Instance.selectedFreePlayMode != null && GameSessionManager.Instance.selectedFreePlayMode == "hotlap")
                                    ? FreePlayCategory.HotLap
                                    : FreePlayCategory.TimeTrial;

                GameSessionManager.Instance.selectedFreePlayMode = "";
                FreePlayController.Instance.OnClickCategory(category);
            }
        }
        else if (GameSessionManager.Instance != null && GameSessionManager.Instance.returnToSourceScreen)
        {
            string source = GameSessionManager.Instance.gameSourceScreen;
            Debug.Log($"[NavigationDirector] Returning from race. Source: {source}. Skipping splash.");

            GameSessionManager.Instance.returnToSourceScreen = false;

            // The source string is matched exactly; any unrecognized or empty value lands on the
            // dashboard.
            if (source == "FixtureListingScreen")
            {
                BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.MyFixture;
                PushScreen(UIScreen.fixtureListingScreen);
            }
            else if (source == "TournamentListingScreen")
            {
                BottomNavigationController.CurrentActiveTab = BottomNavigationController.NavigationTab.Tournament;
                PushScreen(UIScreen.tournamentListingScreen);
            }
            else if (source == "TournamentDetailScreen")
            {
                PushScreen(UIScreen.viewResultScreen);
            }
            else if (source == "FreePlayHomeScreen")
            {
                PushScreen(UIScreen.freePlayHomeScreen);
            }
            else if (source == "FreePlayTrackDetails")
            {
                PushScreen(UIScreen.freeplayTrackDetails);
            }
            else if (source == "LiveMatchSummary")
            {
                PushScreen(UIScreen.viewCurrentStandingScreen);
            }
            else
            {
                PushScreen(UIScreen.dashBoardScreen);
            }
            return;
        }

        // ?? Check for Redirect flag (e.g. from Fuel Purchase)
        else if (PlayerPrefs.HasKey("RedirectToTournaments") && PlayerPrefs.GetString("RedirectToTournaments") == "true")
        {
            Debug.Log("[NavigationDirector] Redirect flag detected in Awake. Forcing entry via Tournament Listing Screen.");
            // The key is deleted before navigating, so the redirect happens only once.
            PlayerPrefs.DeleteKey("RedirectToTournaments");
            PlayerPrefs.Save();
            
            PushScreen(UIScreen.tournamentListingScreen);
        }
        else
        {
            PushScreen(UIScreen.splashScreen);
        }
    }

    /// <summary>
    /// Hides every mapped screen so that only the screen pushed in Awake is visible; null entries
    /// are skipped.
    /// </summary>
    private void InitializeAllScreens()
    {
        foreach (var screen in screenDatabase)
        {
            if (screen.screenGameObject != null)
            {
                screen.screenGameObject.SetActive(false);
            }
        }
    }

    private void InitializeAllPopups()
    {
        foreach (var popup in popupDatabase)
        {
            if (popup.popupGameObject != null)
            {
                popup.popupGameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Runs every frame, so sorting orders follow popups that are opened or closed by any means,
    /// not only through this class.
    /// </summary>
    private void Update()
    {
        UpdateCanvasSortingLayers();
    }

    /// <summary>
    /// Setting order 1 on whichever canvas should be on top; with a popup open, popups win over
    /// screens even if a screen is also active. Values are only assigned when they differ, to avoid
    /// touching the canvas every frame.
    /// </summary>
    private void UpdateCanvasSortingLayers()
    {
        if (screenCanvas == null || popupCanvas == null)
            return;

        bool anyPopupActive = IsAnyPopupActive();
        bool anyScreenActive = IsAnyScreenActive();

        int screenSortingOrder = 0;
        int popupSortingOrder = 0;

        if (anyPopupActive)
        {
            // If popup is active, popup should be above screen
            popupSortingOrder = 1;
            screenSortingOrder = 0;
        }
        else if (anyScreenActive)
        {
            // Only screen active, screen should be above popup
            screenSortingOrder = 1;
            popupSortingOrder = 0;
        }
        else
        {
            // Neither screen nor popup active, reset both
            screenSortingOrder = 0;
            popupSortingOrder = 0;
        }

        if (screenCanvas.sortingOrder != screenSortingOrder)
        {
            screenCanvas.sortingOrder = screenSortingOrder;
        }

        if (popupCanvas.sortingOrder != popupSortingOrder)
        {
            popupCanvas.sortingOrder = popupSortingOrder;
        }
    }

    /// <summary>
    /// Checks activeInHierarchy, so a screen whose parent is disabled counts as inactive.
    /// </summary>
    private bool IsAnyScreenActive()
    {
        foreach (var screen in screenDatabase)
        {
            if (screen.screenGameObject != null && screen.screenGameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    private bool IsAnyPopupActive()
    {
        foreach (var popup in popupDatabase)
        {
            if (popup.popupGameObject != null && popup.popupGameObject.activeInHierarchy)
                return true;
        }
        return false;
    }

    /// <summary>
    /// An ID with no mapping or a null object is ignored and the history is unchanged. Only the
    /// previous top is hidden; deeper entries are assumed already hidden. The same object can be
    /// pushed more than once, leaving duplicate entries in the history.
    /// </summary>
    public void PushScreen(UIScreen screenID)
    {
        GameObject newScreen = GetScreenObject(screenID);
        if (newScreen == null)
        {
            return;
        }

        if (_screenHistory.Count > 0)
        {
            GameObject currentScreen = _screenHistory.Peek();
            currentScreen.SetActive(false);
        }

        LastActivationWasGoBack = false;
        newScreen.SetActive(true);
        _screenHistory.Push(newScreen);
        MaybeTriggerPurge(screenID);
    }

    /// <summary>
    /// The allowlist check uses the screen being arrived at, whether reached by push or by going
    /// back.
    /// </summary>
    private void MaybeTriggerPurge(UIScreen screenID)
    {
        if (!AssetBundlePurgeAllowlist.Contains(screenID)) return;

        // Defer one frame so the user gets the screen immediately.
        StartCoroutine(PurgeAssetBundlesAfterFrame());
    }

    /// <summary>
    /// The first yield waits one frame so the new screen renders before the heavy cleanup. Order
    /// matters: bundles and pooled prefabs are released and cached references dropped before
    /// Resources.UnloadUnusedAssets, so those assets are no longer referenced when it runs; the
    /// forced garbage collection follows once the unload finishes.
    /// </summary>
    private IEnumerator PurgeAssetBundlesAfterFrame()
    {
        yield return null;
        // Without the database manager nothing is released at all, including the pool and image
        // cleanup.
        if (DatabaseManager.Instance == null) yield break;

        DatabaseManager.Instance.UnloadAllLoadedAssetBundles(false);

        if (BundlePrefabPool.Instance != null)
        {
            BundlePrefabPool.Instance.ClearPool();
        }

        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.currentTrackTextureBundle = null;
        }

        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.SweepDestroyedImageReferences();
        }

        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// The bottom screen is never popped, so the history always keeps at least one entry once
    /// anything has been pushed.
    /// </summary>
    public void GoBack()
    {
        if (_screenHistory.Count <= 1)
        {
            Debug.LogWarning("[NavigationDirector] GoBack() called but stack has 1 or 0 screens. Cannot go back.");
            return;
        }

        // Deactivate current screen (remove from stack)
        GameObject currentScreen = _screenHistory.Pop();
        string currentScreenName = GetCurrentScreen().ToString();
        currentScreen.SetActive(false);

        // Activate and show the previous screen
        GameObject previousScreen = _screenHistory.Peek();
        UIScreen newActiveScreen = GetCurrentScreen();
        string newActiveScreenName = newActiveScreen.ToString();
        // Set before activation so the screen's OnEnable handlers can tell a back navigation from
        // a fresh push.
        LastActivationWasGoBack = true;
        previousScreen.SetActive(true);
        MaybeTriggerPurge(newActiveScreen);
        
        Debug.Log($"[NavigationDirector] GoBack() executed: {currentScreenName} → {newActiveScreenName} | Stack size: {_screenHistory.Count}");
    }

    /// <summary>
    /// Returns the first mapping for the ID, so a duplicate ID later in the list is never used;
    /// returns null when there is no mapping.
    /// </summary>
    private GameObject GetScreenObject(UIScreen screenID)
    {
        var screenMapping = screenDatabase.FirstOrDefault(s => s.screenID == screenID);
        return screenMapping?.screenGameObject;
    }

    public void OpenPopup(UIPopup popupID)
    {
        var popupMapping = popupDatabase.FirstOrDefault(p => p.popupID == popupID);
        if (popupMapping != null && popupMapping.popupGameObject != null)
        {
            OpenPopup(popupMapping.popupGameObject);
        }
        else
        {
            Debug.LogWarning("Popup ID not found in database: " + popupID);
        }
    }

    /// <summary>
    /// Opening is ignored if the object is already active or was opened or closed less than
    /// PopupToggleCooldown seconds ago; e.g. a popup closed at 5.0 s cannot reopen at 5.2 s but can
    /// at 5.35 s.
    /// </summary>
    public void OpenPopup(GameObject popupPrefab)
    {
        if (!popupPrefab.activeSelf && IsPopupToggleAllowed(popupPrefab))
        {
            popupPrefab.SetActive(true);
            _activePopups.Add(popupPrefab);
        }
    }

    public void ShowSoftUpdatePopupOnce()
    {
        if (SoftUpdatePopupShownThisSession) return;

        SoftUpdatePopupShownThisSession = true;
        OpenPopup(UIPopup.forceUpdatePopupForSoft);
    }

    public void ClosePopup(UIPopup popupID)
    {
        var popupMapping = popupDatabase.FirstOrDefault(p => p.popupID == popupID);
        if (popupMapping != null && popupMapping.popupGameObject != null)
        {
            ClosePopup(popupMapping.popupGameObject);
        }
    }

    /// <summary>
    /// Stamps the close time so a quick tap-through cannot immediately reopen the same popup.
    /// </summary>
    public void ClosePopup(GameObject popupPrefab)
    {
        popupPrefab.SetActive(false);
        _activePopups.Remove(popupPrefab);
        _lastPopupToggleTime[popupPrefab] = Time.unscaledTime;
    }

    /// <summary>
    /// Uses unscaled time so the cooldown still runs while the game's time scale is zero. A
    /// successful check also records the time, counting as the open.
    /// </summary>
    private bool IsPopupToggleAllowed(GameObject popupPrefab)
    {
        if (_lastPopupToggleTime.TryGetValue(popupPrefab, out float lastToggleTime) &&
            Time.unscaledTime - lastToggleTime < PopupToggleCooldown)
        {
            return false;
        }

        _lastPopupToggleTime[popupPrefab] = Time.unscaledTime;
        return true;
    }

    /// <summary>
    /// Only popups opened through OpenPopup are hidden; a popup activated directly on its object
    /// stays visible.
    /// </summary>
    public void CloseAllPopups()
    {
        foreach (var popup in _activePopups)
        {
            popup.SetActive(false);
        }
        _activePopups.Clear();
    }

    public bool IsScreenActive(UIScreen screenID)
    {
        GameObject screen = GetScreenObject(screenID);
        return screen != null && screen.activeInHierarchy;
    }

    // Check if popup is active
    public bool IsPopupActive(UIPopup popupID)
    {
        var popupMapping = popupDatabase.FirstOrDefault(p => p.popupID == popupID);
        if (popupMapping == null || popupMapping.popupGameObject == null)
            return false;
        
        return popupMapping.popupGameObject.activeInHierarchy;
    }

    // Check if any blocking popup is active
    public bool IsAnyBlockingPopupActive()
    {
        return IsPopupActive(UIPopup.deleteAccountAlertPopup)
            || IsPopupActive(UIPopup.forceUpdatePopupForSoft)
            || IsPopupActive(UIPopup.forceUpdatePopupForForce);
    }

    public void MenuButton()
    {
        if (Instance != null)
        {
            Instance.OpenPopup(UIPopup.menuPopup);
            Debug.Log("Menu Opened");
        }
    }

    public void MenuCloseButton()
    {
        if (Instance != null)
        {
            Instance.ClosePopup(UIPopup.menuPopup);
            Debug.Log("Menu Closed");
        }
    }

    // Clear history and push single screen (resets navigation stack)
    public void ClearHistoryAndPush(UIScreen screenID)
    {
        // Every screen in the history is hidden, then the target becomes the only entry, so GoBack
        // afterwards has nowhere to go.
        while (_screenHistory.Count > 0)
        {
            GameObject screen = _screenHistory.Pop();
            screen.SetActive(false);
        }

        PushScreen(screenID);
    }

    // Query current active screen
    public UIScreen GetCurrentScreen()
    {
        if (_screenHistory.Count == 0)
            return UIScreen.None;

        GameObject currentScreen = _screenHistory.Peek();
        foreach (var mapping in screenDatabase)
        {
            if (mapping.screenGameObject == currentScreen)
                return mapping.screenID;
        }

        return UIScreen.None;
    }

    // Navigate back to a specific screen (pops all screens until target is reached)
    public bool NavigateBackToScreen(UIScreen targetScreen)
    {
        GameObject targetScreenObject = GetScreenObject(targetScreen);
        if (targetScreenObject == null)
            return false;

        // Check if screen exists in stack
        bool screenFound = false;
        // A copy is searched so the real history is left untouched if the target is absent and
        // false is returned.
        var tempStack = new Stack<GameObject>(_screenHistory);
        while (tempStack.Count > 0)
        {
            if (tempStack.Pop() == targetScreenObject)
            {
                screenFound = true;
                break;
            }
        }

        if (!screenFound)
            return false;

        // Pop screens until we reach target
        while (_screenHistory.Count > 1 && _screenHistory.Peek() != targetScreenObject)
        {
            GameObject current = _screenHistory.Pop();
            current.SetActive(false);
        }

        LastActivationWasGoBack = true;
        _screenHistory.Peek().SetActive(true);
        MaybeTriggerPurge(targetScreen);

        return true;
    }

    // Check if screen exists anywhere in the current stack
    public bool IsScreenInStack(UIScreen screenID)
    {
        GameObject screenObject = GetScreenObject(screenID);
        if (screenObject == null)
            return false;

        return _screenHistory.Contains(screenObject);
    }

    // Remove a specific screen from history (useful for invalidated screens)
    public void RemoveScreenFromHistory(UIScreen screenID)
    {
        GameObject screenObject = GetScreenObject(screenID);
        if (screenObject == null || !_screenHistory.Contains(screenObject))
            return;

        // Rebuild stack without the target screen
        var tempStack = new Stack<GameObject>();
        while (_screenHistory.Count > 0)
        {
            GameObject screen = _screenHistory.Pop();
            if (screen != screenObject)
            {
                tempStack.Push(screen);
            }
        }

        // Rebuild original stack in correct order
        while (tempStack.Count > 0)
        {
            _screenHistory.Push(tempStack.Pop());
        }
    }
}
