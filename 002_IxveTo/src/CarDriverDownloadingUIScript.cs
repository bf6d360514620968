/*
 * Runs the car and driver asset-download screens. Button handlers start the car-list and
 * driver-list API calls, skip or cancel downloads, and route the back buttons. Update keeps camera
 * post-processing, anti-aliasing and the cancel buttons in step with whichever screen
 * NavigationDirector reports as active. The back handlers read
 * GameSessionManager.toCarOrDriverGarage, a string key naming where the download flow began; the
 * garage and driver entry buttons here set it to "CARDOWNLOAD" or "DRIVERDOWNLOAD". Most handlers
 * first pass themselves to UiManager.GuardInternetConnection and stop when it returns false. Start
 * must cache the camera data before Update does any work.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Rendering.Universal; // Required for UniversalAdditionalCameraData

public class CarDriverDownloadingUIScript : MonoBehaviour
{
    /// <summary>
    /// Scene references wired in the Inspector; the handlers below use them without null checks,
    /// except the cancel buttons, carShowroomUIScript in CancelCarDownload, and listingController.
    /// </summary>
    [SerializeField] public GameObject carGarageCylinder;
    [SerializeField] public GameObject garageScreenLoadingBar;
    [SerializeField] public Button goToGarageButton;
    [SerializeField] public GameObject driverSelectionScreenLoadingBar;
    [SerializeField] public GameObject driverSpawnObject;
    [SerializeField] public Button driverSelectionButton;
    [SerializeField] public GameObject lightingForCarScreen;
    [SerializeField] public GameObject lightingForDriverScreen;
    [SerializeField] public DriverListUIScript driverListUIScript;
    [SerializeField] public CarShowroomUIScript carShowroomUIScript;
    [SerializeField] public GameObject backButtonForCarDownloadScreen_1;
    [SerializeField] public GameObject backButtonForDriverDownloadScreen_1;
    [SerializeField] public GameObject skipNowButtonforCarDownloadScreen_1;
    [SerializeField] public GameObject skipNowButtonforDriverDownloadScreen_1;

    /// <summary>
    /// Each skip-now variant switches on its own loading bar before it delegates the skip, so every
    /// bar belongs to one specific button.
    /// </summary>
    [Header("LoadingBar")]
    [SerializeField] public GameObject skipNowLoadingBar_CarScreen_1;
    [SerializeField] public GameObject skipNowLoadingBar_CarScreen_2;
    [SerializeField] public GameObject skipNowLoadingBar_DriverScreen_1;
    [SerializeField] public GameObject skipNowLoadingBar_DriverScreen_2;

    /// <summary>
    /// Start overwrites this with FindAnyObjectByType, so an Inspector assignment does not survive;
    /// it can end up null, which TournamentFailedBackBtn tolerates.
    /// </summary>
    [SerializeField] public TournamentListingController listingController;

    [Header("Camera References")]
    [SerializeField] private Camera mainCam;
    /// <summary>
    /// Filled only in Start from the main camera. While it is null, Update returns at once, which
    /// also stops the cancel-button visibility logic.
    /// </summary>
    private UniversalAdditionalCameraData cameraData;

    [Header("Cancel Download")]
    [SerializeField] public GameObject cancelDownloadButton;
    [SerializeField] public GameObject cancelDriverDownloadButton;

    private void Start()
    {
        // Runs the search regardless of the serialized value; if no TournamentListingController
        // exists, the field becomes null.
        listingController = Object.FindAnyObjectByType<TournamentListingController>();

        // =========================================================
        // 🔥 CACHE CAMERA REFERENCES
        // =========================================================
        if (mainCam == null) mainCam = Camera.main;
        if (mainCam != null)
        {
            // Stays null when the camera has no URP additional data component, so the Update
            // branch never runs in that case.
            cameraData = mainCam.GetComponent<UniversalAdditionalCameraData>();
        }
        else
        {
            Debug.LogError("[Camera Controller] Main Camera is missing!");
        }
        // =========================================================

        if (cancelDownloadButton != null) cancelDownloadButton.SetActive(false);
        // Both cancel buttons start hidden; Update then shows each one only while its matching
        // download screen is active.
        if (cancelDriverDownloadButton != null) cancelDriverDownloadButton.SetActive(false);
    }

    /// <summary>
    /// A nullable bool gives three states, so the very first Update always applies one of the two
    /// settings whatever needs4K is; afterwards the settings change only when the value flips.
    /// </summary>
    private bool? lastStateCache = null; // Helper to ensure we only set properties 1 time

    private void Update()
    {
        // Needs both the navigation singleton and the cached camera data; without either, none of
        // the rendering or button logic below runs.
        if (NavigationDirector.Instance == null || cameraData == null) return;

        // True when either the car garage or the driver selection screen is active. Every other
        // screen, including the two download screens, counts as false.
        bool needs4K = NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen) ||
                       NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen);

        // Only run heavy rendering property changes when the state flips (NOT every frame)
        if (lastStateCache == null || lastStateCache != needs4K)
        {
            // The new state is stored before the settings are applied, so the block runs once per
            // flip and not once per frame.
            lastStateCache = needs4K;

            if (needs4K)
            {
                // TRUE: Turn on post-processing for 4K models + High Quality AA!
                cameraData.renderPostProcessing = true;
                cameraData.antialiasing = AntialiasingMode.TemporalAntiAliasing; // Use high-quality TAA for models
                Debug.Log("[Camera Optimization] Applied High-Quality TAA Graphics Settings.");
            }
            else
            {
                // FALSE: Turn off post-processing completely
                cameraData.renderPostProcessing = false;
                cameraData.antialiasing = AntialiasingMode.None; 
                Debug.Log("[Camera Optimization] Disabled Post-Processing Overhead.");
            }
        }

        // Cancel Download Button visibility
        if (cancelDownloadButton != null)
        {
            bool downloadingCars = NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carAssetDownloadScreen);
            // Compares with activeSelf first so SetActive is called only when visibility must
            // change. If a cancel handler hid the button while the download screen is still
            // active, the next frame shows it again.
            if (cancelDownloadButton.activeSelf != downloadingCars)
            {
                cancelDownloadButton.SetActive(downloadingCars);
            }
        }

        // Cancel Download Button visibility for Driver screen
        if (cancelDriverDownloadButton != null)
        {
            bool downloadingDriver = NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverAssetDownloadScreen);
            if (cancelDriverDownloadButton.activeSelf != downloadingDriver)
            {
                cancelDriverDownloadButton.SetActive(downloadingDriver);
            }
        }
    }

    /// <summary>
    /// Has no internet guard. It pushes the car download screen, then resets the first
    /// CarAssetDownloadAndLoadingUIScript found; the null-conditional call skips the reset when
    /// none exists.
    /// </summary>
    public void DownloadNowBtnClickForCarScreen_1()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carAssetDownloadScreen);
        var assetManager = Object.FindAnyObjectByType<CarAssetDownloadAndLoadingUIScript>();
        assetManager?.ResetLoadingUI();
    }

    /// <summary>
    /// The method passes itself to GuardInternetConnection, and a false result ends the click here
    /// with no UI change.
    /// </summary>
    public void GoToGarageBtnClickForScreen()
    {
        if(UiManager.Instance.GuardInternetConnection(GoToGarageBtnClickForScreen)==false)
        {
            return;
        }

        Debug.Log("Make From Onboard False");

        // The loading bar is shown and the button disabled before the request starts, so a second
        // tap cannot fire while the first one is in flight. Nothing in this method re-enables them
        // once the call succeeds.
        garageScreenLoadingBar.SetActive(true);
        goToGarageButton.interactable = false;

        try
        {
            // Sets the routing key before the request begins. No back-button branch matches
            // "CARDOWNLOAD", so TopBackButtonClickForCar does nothing while this value stands.
            GameSessionManager.Instance.toCarOrDriverGarage = "CARDOWNLOAD";
            
            // =========================================================
            // 🔥 INSTANT BACKGROUND START: Trigger the call without blocking
            // =========================================================
            if (GetDefaultCarListAPI.Instance != null)
            {
                // Starts the request and returns at once, without waiting for a result.
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
            }
            else
            {
                // When the API singleton is missing, only the button is made clickable again.
                goToGarageButton.interactable = true;
            }
            // =========================================================
        }
        catch (System.Exception e)
        {
            // Any exception hides the loading bar and re-enables the button, so the user can
            // retry.
            Debug.LogError($"GoToGarageBtnClickForScreen Exception: {e}");
            garageScreenLoadingBar.SetActive(false);
            goToGarageButton.interactable = true;
        }
    }

    /// <summary>
    /// Same flow as GoToGarageBtnClickForScreen but leaves toCarOrDriverGarage untouched, so the
    /// back handlers still see whatever key was set before.
    /// </summary>
    public void GoToGarageBtnClickForScreenFromOnboarding()
    {
        if(UiManager.Instance.GuardInternetConnection(GoToGarageBtnClickForScreenFromOnboarding)==false)
        {
            return;
        }

        Debug.Log("Make From Onboard False");

        garageScreenLoadingBar.SetActive(true);
        goToGarageButton.interactable = false;

        try
        {
            // =========================================================
            // 🔥 INSTANT BACKGROUND START: Trigger the call without blocking
            // =========================================================
            if (GetDefaultCarListAPI.Instance != null)
            {
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
            }
            else
            {
                goToGarageButton.interactable = true;
            }
            // =========================================================
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GoToGarageBtnClickForScreenFromOnboarding Exception: {e}");
            garageScreenLoadingBar.SetActive(false);
            goToGarageButton.interactable = true;
        }
    }
    
    /// <summary>
    /// All three car skip handlers delegate to carShowroomUIScript.SkipNowBtnforCarScreen; the _1
    /// and _2 forms also show their own loading bar first.
    /// </summary>
    public void SkipNowBtnClickForCarScreen()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForCarScreen) == false)
        {
            return;
        }

        carShowroomUIScript.SkipNowBtnforCarScreen();
    }

    public void SkipNowBtnClickForCarScreen_1()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForCarScreen_1) == false)
        {
            return;
        }

        skipNowLoadingBar_CarScreen_1.SetActive(true);
        carShowroomUIScript.SkipNowBtnforCarScreen();
    }

    public void SkipNowBtnClickForCarScreen_2()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForCarScreen_2) == false)
        {
            return;
        }

        skipNowLoadingBar_CarScreen_2.SetActive(true);
        carShowroomUIScript.SkipNowBtnforCarScreen();
    }
    
    /// <summary>
    /// Driver version of DownloadNowBtnClickForCarScreen_1, also without an internet guard.
    /// </summary>
    public void DownloadNowBtnClickForDriverScreen_1()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverAssetDownloadScreen);
        var assetManager = Object.FindAnyObjectByType<DriverAssetDownloadAndLoadingUIScript>();
        assetManager?.ResetLoadingUI();
    }

    /// <summary>
    /// Driver skip handlers mirror the car ones, delegating to
    /// driverListUIScript.SkipNowBtnForDriverscreen.
    /// </summary>
    public void SkipNowBtnClickForDriverScreen()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForDriverScreen) == false)
        {
            return;
        }

        driverListUIScript.SkipNowBtnForDriverscreen();
    }

    public void SkipNowBtnClickForDriverScreen_1()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForDriverScreen_1) == false)
        {
            return;
        }

        skipNowLoadingBar_DriverScreen_1.SetActive(true);
        driverListUIScript.SkipNowBtnForDriverscreen();
    }

    public void SkipNowBtnClickForDriverScreen_2()
    {
        if (UiManager.Instance.GuardInternetConnection(SkipNowBtnClickForDriverScreen_2) == false)
        {
            return;
        }

        skipNowLoadingBar_DriverScreen_2.SetActive(true);
        driverListUIScript.SkipNowBtnForDriverscreen();
    }

    /// <summary>
    /// Guarded by the internet check like the other handlers. It cancels through
    /// DatabaseManager.CancelAllDownloads, so any driver downloads in progress are stopped as well,
    /// then runs the normal car skip path.
    /// </summary>
    public void CancelCarDownload()
    {
        if (UiManager.Instance.GuardInternetConnection(CancelCarDownload) == false)
        {
            return;
        }

        Debug.Log("🚗 Cancelling Car Downloads...");
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.CancelAllDownloads();
        }

        if (carShowroomUIScript != null)
        {
            carShowroomUIScript.SkipNowBtnforCarScreen();
        }

        // Hides the button right away instead of waiting for Update. If the car download screen is
        // still active, Update shows it again on the next frame.
        if (cancelDownloadButton != null) cancelDownloadButton.SetActive(false);
    }
    
    /// <summary>
    /// Same sequence as CancelCarDownload, but it then skips through driverListUIScript.
    /// </summary>
    public void CancelDriverDownload()
    {
        if (UiManager.Instance.GuardInternetConnection(CancelDriverDownload) == false)
        {
            return;
        }

        Debug.Log("🏁 Cancelling Driver Downloads...");
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.CancelAllDownloads();
        }

        driverListUIScript.SkipNowBtnForDriverscreen();
        
        if (cancelDriverDownloadButton != null) cancelDriverDownloadButton.SetActive(false);
    }

    /// <summary>
    /// Driver counterpart of GoToGarageBtnClickForScreen. It sets the key to "DRIVERDOWNLOAD",
    /// which matches no branch in TopBackButtonClickForDriver.
    /// </summary>
    public void ChooseYourDriverBtnClick()
    {
        if(UiManager.Instance.GuardInternetConnection(ChooseYourDriverBtnClick)==false)
        {
            return;
        }

        Debug.Log("Make From Onboard False");

        driverSelectionScreenLoadingBar.SetActive(true);
        driverSelectionButton.interactable = false;

        try
        {
            GameSessionManager.Instance.toCarOrDriverGarage = "DRIVERDOWNLOAD";

            // =========================================================
            // 🔥 INSTANT BACKGROUND START: Trigger the call without blocking
            // =========================================================
            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
            else
            {
                driverSelectionButton.interactable = true;
            }
            // =========================================================
        }
        catch (System.Exception e)
        {
            Debug.LogError($"ChooseYourDriverBtnClick Exception: {e}");
            driverSelectionScreenLoadingBar.SetActive(false);
            driverSelectionButton.interactable = true;
        }
    }

    /// <summary>
    /// Same as ChooseYourDriverBtnClick, except it does not change toCarOrDriverGarage.
    /// </summary>
    public void ChooseYourDriverBtnClickFromOnboarding()
    {
        if(UiManager.Instance.GuardInternetConnection(ChooseYourDriverBtnClickFromOnboarding)==false)
        {
            return;
        }

        Debug.Log("Make From Onboard False");

        driverSelectionScreenLoadingBar.SetActive(true);
        driverSelectionButton.interactable = false;

        try
        {
            // =========================================================
            // 🔥 INSTANT BACKGROUND START: Trigger the call without blocking
            // =========================================================
            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
            else
            {
                driverSelectionButton.interactable = true;
            }
            // =========================================================
        }
        catch (System.Exception e)
        {
            Debug.LogError($"ChooseYourDriverBtnClickFromOnboarding Exception: {e}");
            driverSelectionScreenLoadingBar.SetActive(false);
            driverSelectionButton.interactable = true;
        }
    }

    // This method handles skipping when inside the asset loading screen
    public void SkipNowBtnLCickInDriverSelection()
    {
        // Hides the spawned driver before any navigation. A user whose is_new_user equals 1 goes
        // to the onboarding carousel, and every other value sends the user to the dashboard.
        driverSpawnObject.SetActive(false);
        if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
        {
            // Checking first stops the carousel from being pushed again while it is already
            // showing.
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

    /// <summary>
    /// Chooses the return path from the session key; each car key ends in "CAR". A key that matches
    /// no branch, such as "CARDOWNLOAD", leaves navigation unchanged.
    /// </summary>
    public void TopBackButtonClickForCar()
    {
        string key = GameSessionManager.Instance.toCarOrDriverGarage;

        if (key == "DASHBOARDCAR")
        {
            // Back from asset download -> Dashboard
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            // If no BottomNavigationController exists in the scene, the screen still changes but
            // the tab selection is left as it was.
            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "DASHBOARDPOPUPCAR")
        {
            // Back from asset download -> Dashboard (with popup state handled by dashboard)
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "FREEPLAYTRACKSCREENCAR")
        {
            // Back from asset download (triggered by freeplay track click) -> Free Play Track Details
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
            }
        }
        else if (key == "PROFILESCREENCAR")
        {
            // Back from asset download -> Profile
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
            {
                // The fallback pushes the profile screen itself, so the user still reaches profile
                // when backing through the stack fails.
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            }
            
            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "MENUPOPUPCAR")
        {
            // previousScreen is pushed without the null check on NavigationDirector that the
            // dashboard branches use.
            var goTo = GameSessionManager.Instance.previousScreen;
            NavigationDirector.Instance.PushScreen(goTo);
        }
        else if (key == "ONBOARDINGCAR")
        {
            // Matches the new-user routing in SkipNowBtnLCickInDriverSelection; the return stops a
            // new user from also being sent to the dashboard.
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user==1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OnboardingCarouselScreen);
                }

                return;
            }

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
        else if (key == "REGISTERTOURNAMENTSCREENCAR")
        {
            // downloadAssetNavigationSource picks the base screen. With an unmatched value no
            // screen is pushed, yet the register popup below still opens over the current screen.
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
            // Reopens the tournament register popup after the base screen is in place, so the user
            // returns to the registration they were in.
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        }
        else if (key == "VIEWTOURNAMENTSCREENCAR")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
    }

    /// <summary>
    /// Driver mirror of TopBackButtonClickForCar, keyed on "DRIVER" suffixes; the branch order
    /// differs, but the keys never overlap, so the result is the same.
    /// </summary>
    public void TopBackButtonClickForDriver()
    {
        string key = GameSessionManager.Instance.toCarOrDriverGarage;

        if (key == "DASHBOARDDRIVER")
        {
            // Back from asset download -> Dashboard
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "DASHBOARDPOPUPDRIVER")
        {
            // Back from asset download -> Dashboard (with popup state handled by dashboard)
            if (NavigationDirector.Instance != null)
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "FREEPLAYTRACKSCREENDRIVER")
        {
            // Back from asset download (triggered by freeplay track click) -> Free Play Track Details
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
            }
        }
        else if (key == "PROFILESCREENDRIVER")
        {
            // Back from asset download -> Profile
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            }

            var bottomNav = Object.FindAnyObjectByType<BottomNavigationController>();
            if (bottomNav != null)
                bottomNav.SetSelectedTab(GameSessionManager.Instance.previousTab);
        }
        else if (key == "MENUPOPUPDRIVER")
        {
            var goTo = GameSessionManager.Instance.previousScreen;
            NavigationDirector.Instance.PushScreen(goTo);
        }
        else if (key == "ONBOARDINGDRIVER")
        {
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user==1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.OnboardingCarouselScreen);
                }

                return;
            }

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
        }
        else if (key == "VIEWTOURNAMENTSCREENDRIVER")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }
        else if (key == "REGISTERTOURNAMENTSCREENDRIVER")
        {
            // As in the car version, the popup opens even when the source string matches none of
            // the three values.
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
    }

    /// <summary>
    /// When a listing controller was found in Start, switches it to the My Tournaments tab, then
    /// closes the registration-failed popup.
    /// </summary>
    public void TournamentFailedBackBtn()
    {
        if (listingController != null)
        {
            listingController.SwitchTab(TournamentListingController.TournamentCategory.MyTournaments);
        }

        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterFailed);
    }
}
