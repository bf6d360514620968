/*
 * Runs a bottom navigation bar. Each configured item's button selects a tab, swaps its selected
 * and unselected visuals and asks NavigationDirector to push the matching screen. A Customize
 * panel slides up from its own button, closes on a press outside it and offers Garage and Driver
 * entries. Opening the panel refreshes the car and driver update badges through a version request.
 * CurrentActiveTab is static, so the highlight survives re-enabling. Garage and Driver navigation
 * records the screen to return to in GameSessionManager and goes to a downloading screen instead
 * when an update is pending.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using Newtonsoft.Json.Linq;


public class BottomNavigationController : MonoBehaviour
{
    /// <summary>
    /// Static, so it keeps its value across disable, enable and instances. OnEnable redraws the bar
    /// from it.
    /// </summary>
    public static NavigationTab CurrentActiveTab;
    /// <summary>
    /// Awake assigns this unconditionally, so the most recently woken instance wins.
    /// </summary>
    public static BottomNavigationController Instance { get; private set; }
    public enum NavigationTab
    {
        Home, Tournament, Garage, Driver, MyTeam, Leaderboard, Profile, MyFixture, Customize
    }

    /// <summary>
    /// One entry per tab button. UpdateVisuals toggles selectedState and unselectedState as
    /// opposites and skips whichever is null.
    /// </summary>
    [System.Serializable]
    public class NavigationItem
    {
        public NavigationTab tabType;
        public Button clickButton;
        public GameObject selectedState;
        public GameObject unselectedState;
    }

    [Header("📁 Navigation Configurations")]
    [SerializeField] private List<NavigationItem> navigationItems;

    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    [Header("⚡ Custom Dynamic Update Badges")]
    public GameObject downloadButtonForCar;
    public GameObject downloadButtonForDriver;

    [Header("🎯 Slide Popup Panel Configuration")]
    public RectTransform customizePopupRect;
    public Button customizeButton;
    public Button popupGarageButton;
    public Button popupDriverButton;

    /// <summary>
    /// Changed by ToggleCustomizePopup and reset to false in OnEnable.
    /// </summary>
    private bool isPopupOpen = false;
    /// <summary>
    /// Holds the running slide so that a new toggle can stop it before starting another.
    /// </summary>
    private Coroutine slideCoroutine;
    [SerializeField] private GameObject overlayImage;
    /// <summary>
    /// Measured in anchoredPosition units per second. The full 685-unit move between -475 and 210
    /// takes about 0.86 s at 800.
    /// </summary>
    public float slideSpeed = 800f;

    private void Awake()
    {
        Instance = this;

        // Looked up in the scene on wake, which replaces any value set in the Inspector.
        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();

        foreach (var item in navigationItems)
        {
            // Each click lambda captures its own tab value.
            NavigationTab targetTab = item.tabType;

            if (item.clickButton != null)
            {
                // Clearing runtime listeners first keeps one click handler per button.
                item.clickButton.onClick.RemoveAllListeners();
                item.clickButton.onClick.AddListener(() => OnTabButtonClicked(targetTab));
            }
        }

        if (customizeButton != null)
        {
            customizeButton.onClick.RemoveAllListeners();
            customizeButton.onClick.AddListener(ToggleCustomizePopup);
        }
        if (popupGarageButton != null)
        {
            popupGarageButton.onClick.RemoveAllListeners();
            popupGarageButton.onClick.AddListener(() => OnPopupSubItemClicked(NavigationTab.Garage));
        }
        if (popupDriverButton != null)
        {
            popupDriverButton.onClick.RemoveAllListeners();
            popupDriverButton.onClick.AddListener(() => OnPopupSubItemClicked(NavigationTab.Driver));
        }
    }

    private void Update()
    {
        // When the overlay is open, check if the player clicked anywhere outside of the panel
        if (isPopupOpen && UnityEngine.InputSystem.Pointer.current != null && UnityEngine.InputSystem.Pointer.current.press.wasPressedThisFrame
            && UnityEngine.EventSystems.EventSystem.current != null)
        {
            // The test uses the EventSystem's selected object. When nothing is selected (null),
            // the press counts as outside the panel.
            var currentObj = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            if (currentObj != null)
            {
                // If what we clicked is part of the customize panel or its internal buttons, do nothing
                if (currentObj == customizeButton.gameObject ||
                    currentObj == popupGarageButton.gameObject ||
                    currentObj == popupDriverButton.gameObject ||
                    currentObj.transform.IsChildOf(customizePopupRect))
                {
                    return;
                }
            }

            // User clicked outside the panel area -> close it
            Debug.Log("[BottomNav] Click detected outside customize panel boundaries. Sliding out.");
            ToggleCustomizePopup();
        }
    }

    private void OnEnable()
    {
        Debug.Log("CurrentActiveTab : " + CurrentActiveTab);

        // While the dashboard screen is showing, the highlight is forced back to Home whatever was
        // stored.
        if (NavigationDirector.Instance != null && NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.dashBoardScreen))
        {
            CurrentActiveTab = NavigationTab.Home;
        }

        if (GameSessionManager.Instance != null)
        {
            if (downloadButtonForCar != null)
            {
                downloadButtonForCar.SetActive(GameSessionManager.Instance.isCarUpdateNeeded);
            }

            if (downloadButtonForDriver != null)
            {
                downloadButtonForDriver.SetActive(GameSessionManager.Instance.isDriverUpdateNeeded);
            }
        }

        if (customizePopupRect != null)
        {
            // Snaps the panel to its closed position, which matches the closed targetY in
            // ToggleCustomizePopup, without animating.
            customizePopupRect.anchoredPosition = new Vector2(-180f, -475f);
        }

        isPopupOpen = false;
        if (overlayImage != null) overlayImage.SetActive(false);

        UpdateVisuals(CurrentActiveTab);
    }

    /// <summary>
    /// Customize has no case in HandleScreenNavigation, so an item with that tab only changes the
    /// highlight.
    /// </summary>
    public void OnTabButtonClicked(NavigationTab selectedTab)
    {
        if (isPopupOpen && selectedTab != NavigationTab.Customize)
        {
            // Closing redraws the previous CurrentActiveTab, and the next two lines then replace
            // it with the chosen tab.
            ToggleCustomizePopup();
        }
        CurrentActiveTab = selectedTab;
        UpdateVisuals(selectedTab);
        HandleScreenNavigation(selectedTab);
    }

    /// <summary>
    /// Called while the panel is open, so the toggle closes it. Opening set CurrentActiveTab to
    /// Customize, so Customize stays highlighted while the Garage or Driver screen is pushed.
    /// </summary>
    private void OnPopupSubItemClicked(NavigationTab subTab)
    {
        ToggleCustomizePopup();
        HandleScreenNavigation(subTab);
    }

    /// <summary>
    /// Runs only when GameData, its isLocalAdsEnabled flag and DatabaseManager are all present. It
    /// sends the locally stored version of each category, with empty tournament ids and is_default
    /// 0.
    /// </summary>
    private void RefreshDownloadBadgesFromVersionCheck()
    {
        if (GameData.Instance == null || !GameData.Instance.isLocalAdsEnabled || DatabaseManager.Instance == null) return;

        GameData.SplashVersionPayload localRequestPayload = new GameData.SplashVersionPayload()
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

        SplashAPI.Instance.APIforGetSplash(localRequestPayload, (updatedResponse) =>
        {
            // The reply object is not read. The badges are redrawn from GameSessionManager's flags
            // as they stand when the callback runs.
            if (GameSessionManager.Instance == null) return;
            if (downloadButtonForCar != null)
            {
                downloadButtonForCar.SetActive(GameSessionManager.Instance.isCarUpdateNeeded);
            }

            if (downloadButtonForDriver != null)
            {
                downloadButtonForDriver.SetActive(GameSessionManager.Instance.isDriverUpdateNeeded);
            }
        }, false);
    }

    /// <summary>
    /// Flips the open state, then drives the overlay, the highlight and the slide from it. It does
    /// nothing when the panel rect is missing.
    /// </summary>
    public void ToggleCustomizePopup()
    {
        if (customizePopupRect == null) return;

        isPopupOpen = !isPopupOpen;

        if (isPopupOpen)
        {
            // Badges are refreshed only on opening, not on closing.
            RefreshDownloadBadgesFromVersionCheck();
        }

        if (overlayImage != null) overlayImage.SetActive(isPopupOpen);

        // 210 is the open height and -475 the closed one; x is never changed.
        float targetY = isPopupOpen ? 210f : -475f;

        if (isPopupOpen)
        {
            CurrentActiveTab = NavigationTab.Customize;
            UpdateVisuals(NavigationTab.Customize);
        }
        else
        {
            UpdateVisuals(CurrentActiveTab);
        }

        // Stopping the running slide lets a quick second toggle reverse from wherever the panel is
        // now.
        if (slideCoroutine != null) StopCoroutine(slideCoroutine);
        slideCoroutine = StartCoroutine(ExecutePanelSlideAnimation(targetY));
    }

    /// <summary>
    /// Moves the panel a fixed step per frame and stops within 0.1 units of the target. It then
    /// snaps to the exact position and clears slideCoroutine.
    /// </summary>
    private System.Collections.IEnumerator ExecutePanelSlideAnimation(float targetY)
    {
        Vector2 destination = new Vector2(customizePopupRect.anchoredPosition.x, targetY);

        while (Mathf.Abs(customizePopupRect.anchoredPosition.y - targetY) > 0.1f)
        {
            // At 60 fps and speed 800, each step is about 13.3 units, clamped so it never
            // overshoots.
            customizePopupRect.anchoredPosition = Vector2.MoveTowards(customizePopupRect.anchoredPosition, destination, slideSpeed * Time.deltaTime);
            yield return null;
        }

        customizePopupRect.anchoredPosition = destination;
        slideCoroutine = null;
    }

    /// <summary>
    /// Closes the panel if it is open and highlights Home, but pushes no screen.
    /// </summary>
    public void ResetToHome()
    {
        if (isPopupOpen) ToggleCustomizePopup();
        CurrentActiveTab = NavigationTab.Home;
        UpdateVisuals(NavigationTab.Home);
    }

    /// <summary>
    /// Every item whose tabType matches is shown as selected. If none matches, as with Customize
    /// when no item is configured for it, every item shows unselected.
    /// </summary>
    public void UpdateVisuals(NavigationTab activeTab)
    {
        foreach (var item in navigationItems)
        {
            bool isActive = (item.tabType == activeTab);
            if (item.selectedState != null) item.selectedState.SetActive(isActive);
            if (item.unselectedState != null) item.unselectedState.SetActive(!isActive);
        }
    }

    /// <summary>
    /// The simple tabs push their screen only when it is not already active, so a repeated tap does
    /// not stack a duplicate.
    /// </summary>
    private void HandleScreenNavigation(NavigationTab tab)
    {
        if (NavigationDirector.Instance == null) return;
        Debug.Log("HandleScreenNavigation -> " + tab);

        switch (tab)
        {
            case NavigationTab.Home:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.dashBoardScreen))
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                break;
            case NavigationTab.Tournament:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentListingScreen))
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
                break;

            case NavigationTab.Garage:
                // Recorded before routing so the garage or download screen knows where to return.
                SavePreviousScreen();
                GameSessionManager.Instance.toCarOrDriverGarage = "DASHBOARDCAR";

                // A pending car update goes straight to the car download screen with the back
                // button shown and skip hidden, and the garage is not opened.
                if (GameSessionManager.Instance.isCarUpdateNeeded)
                {
                    Debug.Log("?? Car Asset Missing -> Route directly to Downloading wrapper UI screen layout container.");

                    carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
                    carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);

                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);

                    break;
                }
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                {
                    // When the guard returns false, nothing is pushed. The guard receives a lambda
                    // that would re-enter this same case.
                    if (!UiManager.Instance.GuardInternetConnection(() => HandleScreenNavigation(NavigationTab.Garage))) return;

                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
                    // The loading bar is shown and the garage button disabled before the default
                    // car list is requested.
                    carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
                    carDriverDownloadingUIScript.goToGarageButton.interactable = false;

                    if (GetDefaultCarListAPI.Instance != null)
                        GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
                }
                break;

            case NavigationTab.Driver:
                SavePreviousScreen();
                GameSessionManager.Instance.toCarOrDriverGarage = "DASHBOARDDRIVER";

                if (GameSessionManager.Instance.isDriverUpdateNeeded)
                {
                    Debug.Log("?? Driver Asset Missing -> Route directly to Downloading wrapper UI screen layout container.");

                    carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
                    carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);

                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);

                    break;
                }

                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                {
                    if (!UiManager.Instance.GuardInternetConnection(() => HandleScreenNavigation(NavigationTab.Driver))) return;

                    // Unlike Garage, the Driver path also turns on the global loading screen
                    // before requesting the driver list.
                    UiManager.Instance.SetLoadingScreen(true);
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
                    carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
                    carDriverDownloadingUIScript.driverSelectionButton.interactable = false;

                    if (GetDriverListAPI.Instance != null)
                        GetDriverListAPI.Instance.APIforGetDriverList();
                }
                break;

            case NavigationTab.Profile:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.profileScreen))
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                break;

            case NavigationTab.Leaderboard:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.leaderBoardScreen))
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.leaderBoardScreen);
                break;

            case NavigationTab.MyTeam:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.createOrJoinTeam))
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.createOrJoinTeam);
                break;

            case NavigationTab.MyFixture:
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.fixtureListingScreen))
                {
                    // The flag is set before the push so that the fixture screen's dropdown
                    // reloads on arrival.
                    TournamentSearchDropdownHandler.ShouldReloadTournamentDropdown = true;
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.fixtureListingScreen);
                }
                break;
        }
    }

    /// <summary>
    /// Checks the screens in a fixed order, and the first active one wins. If none of them is
    /// active, the previous screen and tab are left unchanged.
    /// </summary>
    private void SavePreviousScreen()
    {
        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.dashBoardScreen))
        {
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.dashBoardScreen;
            GameSessionManager.Instance.previousTab = NavigationTab.Home;
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.profileScreen))
        {
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.profileScreen;
            GameSessionManager.Instance.previousTab = NavigationTab.Profile;
        }

        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentListingScreen))
        {
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.tournamentListingScreen;
            GameSessionManager.Instance.previousTab = NavigationTab.Tournament;
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.leaderBoardScreen))
        {
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.leaderBoardScreen;
            GameSessionManager.Instance.previousTab = NavigationTab.Leaderboard;
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.fixtureListingScreen))
        {
            GameSessionManager.Instance.previousScreen = NavigationDirector.UIScreen.fixtureListingScreen;
            GameSessionManager.Instance.previousTab = NavigationTab.MyFixture;
        }
    }
    /// <summary>
    /// Changes the highlight only, without pushing a screen or touching the Customize panel.
    /// </summary>
    public void SetSelectedTab(NavigationTab tab)
    {
        CurrentActiveTab = tab;
        UpdateVisuals(tab);
    }
}
