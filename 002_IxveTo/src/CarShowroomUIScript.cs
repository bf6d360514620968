/*
 * Drives a car showroom screen: it builds a button list for one make from the car data cached in
 * GameData, preselects the saved or first car, and spawns a preview of it at spawnPoint. Clicks,
 * arrow keys and the next/previous buttons all reach SelectModel. SelectModel records the choice
 * in CarSelectionScreenManager and GameSessionManager, then starts a load coroutine that takes the
 * model from DatabaseManager asset bundles or from Resources, skins it through CarSkinHolder and
 * ends in OnLoadingFinished. While isCarLoading is set, only the newest selection is held, and it
 * is replayed afterwards. Continue or skip sends the choice to UpdateCarModelAPI, and success
 * routes on by toCarOrDriverGarage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using IxveTo;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = System.Object;

public class CarShowroomUIScript : MonoBehaviour
{
    /// <summary>
    /// Set by Awake to the first instance that wakes; a later instance destroys its own GameObject
    /// and leaves this field unchanged.
    /// </summary>
    public static CarShowroomUIScript Instance;

    [Header("UI Prefabs")] 
    public GameObject brandNameListPrefab;
    public RectTransform brandNameListContent;
    /// <summary>
    /// Instantiated once per car in LoadCarModelListUI, and its children are read by position: 2 is
    /// the name text, 3 the selection tick, 4 the thumbnail Image, 5 the year text and 6 the object
    /// shown when a car has no thumbnail. Changing the prefab's child order breaks the list.
    /// </summary>
    public GameObject carModelListPrefab;
    /// <summary>
    /// Parent of the spawned car buttons; its child order is the UI index used by NextModel,
    /// PreviousModel, SelectModelByUIIndex, the tick marks and the scroll code.
    /// </summary>
    public RectTransform carModelListContent;
    public GameObject carBrandScreen;
    public GameObject carModelScreen;
    public GameObject addToCarPopupPanel;
    public GameObject nextButton;
    public GameObject previousButton;
    
    public TextMeshProUGUI myCarListErrorTxt;
    public GameObject loadingScreen;

    [Header("Loading Overlay")] 
    public GameObject loadingOverlay;

    [Header("Setup")]
    public Transform spawnPoint; // Assigned Spawn Point in Scene
    public TextMeshProUGUI addCarPopupErrorTxt;
    // State tracking
    public int currentBrandIndex = 0;
    /// <summary>
    /// Position of the selected car in the make's car list, which after LoadCarModelListUI equals
    /// its UI position; NextModel and PreviousModel step it, and UpdateCarCollectionText shows it
    /// plus one.
    /// </summary>
    public int currentModelIndex = 0;
    /// <summary>
    /// Seconds that HideLoadingOverlayAfterDelay waits after a load finishes before hiding
    /// loadingOverlay; with 0.5 the overlay stays half a second past the end of the load.
    /// </summary>
    public float loadingOverlayHideDelay = 0.5f;
    /// <summary>
    /// Id of the car most recently sent to loading. SelectModel skips the load when it equals the
    /// new id and currentCarObject exists. ClearSpawnedCar and ResetGarageScreen empty it, so the
    /// next selection of the same car loads again.
    /// </summary>
    private string currentLoadedCarId = "";

    [Header("Runtime State")]
    public GameObject currentCarObject; 
    public CarData currentCarData;      
    /// <summary>
    /// Overwritten for every car while LoadCarModelListUI builds the list, so it ends holding the
    /// last car's make_id; SelectModel, the pending replay and AddToMyCarsButtonClick pass that
    /// value on.
    /// </summary>
    public string makeId;
    public string car_ID;
    public string car_BrandName;
    public string car_ModelName;
    public string car_ModelDescription;

    [Header("Scroll")]
    public ScrollRect carModelScrollRect;
    /// <summary>
    /// Maps UI position to index in the make's car list. LoadCarModelListUI adds every index in
    /// order, so entry i is i. Its Count is the total in the collection text and the wrap limit for
    /// NextModel and PreviousModel.
    /// </summary>
    public List<int> validModelIndexes = new List<int>();
    /// <summary>
    /// One list step: the first item's width plus the layout spacing, measured by InitBatchScroll.
    /// </summary>
    float itemWidth;
    /// <summary>
    /// Set once InitBatchScroll has measured an item; ScrollToBatch returns while it is false.
    /// </summary>
    bool scrollInitialized;
    /// <summary>
    /// True between OnBeginDrag and OnEndDrag; ScrollToBatch returns while it is set.
    /// </summary>
    private bool isUserDragging = false;
    
    
    [Header("Batch Scroll Settings")]
    private int itemsPerBatch = 9; // 9 cars = 1 "page"

    [Header("Asset Bundle System")]
    public AssetBundle currentLoadedBundle; 
    private string bundlePathBase;  
    
    [Header("Loading Mode")]
    private Coroutine currentLoadCoroutine;
    private bool isLoadRequestPending = false;          // Is there a queued request?
    private string pendingBundleName = "";              // Bundle name for pending request
    private int pendingBrandIndex = -1;                 // Brand index for pending request
    private int pendingModelIndex = -1;                 // Model index for pending request
    private string pendingCarId = "";                   // Car ID for pending request
    private string pendingCarBrandName = "";            // Brand name for pending request
    private string pendingCarModelName = "";            // Model name for pending request
    private string pendingCarModelDescription = "";     // Description for pending request
    private string pendingYear = "";                    // Year for pending request
    private GameObject pendingSelectedUIItem = null;    // UI item for pending request
    /// <summary>
    /// Button of the car last clicked. The click listener sets it before calling SelectModel, so a
    /// request queued during a load carries the item to tick when it is replayed.
    /// </summary>
    private GameObject currentSelectedUIItem = null;

    
    public GameObject exitButton;
    public TextMeshProUGUI carModelNameTxt;
    public TextMeshProUGUI carModelDescriptionTxt;
    public TextMeshProUGUI carModelTxt;
    public GameObject updatedCarModelPopup;
    public TextMeshProUGUI carCollectionTxt;
    
    /// <summary>
    /// Shared with the download screens; this class uses its garage cylinder, garage loading bar,
    /// go-to-garage button and driver-download buttons.
    /// </summary>
    public CarDriverDownloadingUIScript cardriverDownloadingUIScript;
    
    public GameObject continueBtn;
    /// <summary>
    /// True from the start of LoadCarSequence until OnLoadingFinished. While it is set, SelectModel
    /// queues instead of loading, and Update, NextModel and PreviousModel ignore input.
    /// </summary>
    private bool isCarLoading = false;

    [Header("Camera Settings")]
    public Camera mainCamera;
    public float androidFOV = 75f;
    public float defaultFOV = 60f;
    
    public GameObject backBtn, skipBtn;
    
    private TournamentRegisterPopup tournamentRegisterPopup;
    /// <summary>
    /// Cached Button of backBtn, fetched in OnEnable or later by EnableBackButtonNextFrame and
    /// EnableBackButton. OnEnable turns it off; a finished load, a same-car selection or OnDisable
    /// turns it back on.
    /// </summary>
    private Button backBtnComponent;

    /// <summary>
    /// Keeps one live instance: the first to wake becomes Instance, and any later one destroys its
    /// whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null) { Instance = this; } else { Destroy(gameObject); }
    }

    private void Start()
    {
        tournamentRegisterPopup = FindAnyObjectByType<TournamentRegisterPopup>();
        // GameSessionManager.Instance is read without a null check, so that singleton must exist
        // before this component starts.
        bundlePathBase = Path.Combine(GameSessionManager.Instance.basePath, "GameAssets");
        
        // Re-enables the go-to-garage button on the download screen when the showroom starts.
        cardriverDownloadingUIScript.goToGarageButton.interactable = true;
    }

    /// <summary>
    /// Each time the screen opens, the list scroll returns to its left end and the back button is
    /// turned off. It stays off until a car finishes loading or a same-car selection runs
    /// EnableBackButtonNextFrame.
    /// </summary>
    private void OnEnable()
    {
        carModelScrollRect.horizontalNormalizedPosition = 0f;
        
        // Disable back button when screen opens
        if (backBtn == null)
        {
            // Falls back to a scene search under either spelling of the name; GameObject.Find
            // returns only active objects, so an inactive back button is not found here.
            backBtn = GameObject.Find("BackBtn") ?? GameObject.Find("backBtn");
        }
        if (backBtn != null)
        {
            backBtnComponent = backBtn.GetComponent<Button>();
            if (backBtnComponent != null)
            {
                backBtnComponent.interactable = false;
                Debug.Log("Back button interactable set to FALSE in OnEnable");
            }
        }
    }

    /// <summary>
    /// Restores the back button when the screen closes and asks ImageDownloader to sweep its
    /// references to destroyed images, such as thumbnails of list items removed with the screen.
    /// </summary>
    private void OnDisable()
    {
        if (backBtnComponent != null)
        {
            backBtnComponent.interactable = true;
        }
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.SweepDestroyedImageReferences();
        }
    }

    /// <summary>
    /// Routes the top back button by GameSessionManager.toCarOrDriverGarage, the marker of where
    /// the showroom was opened from. Each branch pushes or returns to that source screen, and a
    /// value matching no branch only hides the garage cylinder. The routing largely mirrors
    /// OnNextClicked, which runs after a successful save.
    /// </summary>
    public void TopBackButtonClick()
    {
        // Hidden before any routing, so the garage cylinder is off whichever screen comes next.
        cardriverDownloadingUIScript.carGarageCylinder.SetActive(false);
        if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDCAR")
        {
            if (NavigationDirector.Instance != null)
            {
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
            }

            BottomNavigationController bottomNavController = FindAnyObjectByType<BottomNavigationController>();
            if(bottomNavController != null)
            {
                bottomNavController.SetSelectedTab(GameSessionManager.Instance.previousTab);
            }

            return;
        }

        if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENCAR")
        {
            // When NavigateBackToScreen reports false for the track details screen, the free play
            // home screen is pushed instead.
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
            }
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENCAR")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            }

            BottomNavigationController bottomNavController = FindAnyObjectByType<BottomNavigationController>();
            if (bottomNavController != null)
            {
                bottomNavController.SetSelectedTab(GameSessionManager.Instance.previousTab);
            }
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPCAR")
        {
            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
        }
        else if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGCAR")
        {
            // New users (is_new_user == 1) return to the onboarding carousel, pushed only if it
            // isn't already active; returning users go to the dashboard.
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen
                        .OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen
                        .OnboardingCarouselScreen);
                }
            }
            else
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
           
        }
        else if(GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR")
        {
            // downloadAssetNavigationSource picks the screen under the tournament popup; the
            // register popup is opened afterwards even when no source matches.
            if (GameSessionManager.Instance.downloadAssetNavigationSource == "Dashboard")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
            else if(GameSessionManager.Instance.downloadAssetNavigationSource == "TournamentListing")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);

            }
            else if(GameSessionManager.Instance.downloadAssetNavigationSource == "ViewResult")
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);

            }

            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        }

        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
        }

    }


    // ==========================================================
    // Keyboard Input with Popup Guard
    // ==========================================================
    private void Update()
    {
        // Only let keyboard shortcuts run if cars are not currently loading
        if (isCarLoading) return;

        // Prevent switching cars if the "Car Updated" popup is visible
        if (updatedCarModelPopup != null && updatedCarModelPopup.activeSelf) return;

        // Next Carousel Step (Right Arrow)
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            // NextModel and PreviousModel also check isCarLoading themselves, so the on-screen
            // buttons get the same guard as these keys.
            NextModel();
        }
        // Previous Carousel Step (Left Arrow)
        else if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            PreviousModel();
        }
    }

    /// <summary>
    /// Sets the camera's field of view to defaultFOV with no platform check; InitializeFunction
    /// calls it and then logs the value.
    /// </summary>
    private void ApplyCameraFOV()
    {
        if (mainCamera == null)
            return;

        mainCamera.fieldOfView = defaultFOV;
    }


    /// <summary>
    /// Halts scroll inertia and snaps the list content to its origin; StopMovement alone leaves the
    /// content where it was, so the position is also zeroed.
    /// </summary>
    private void ResetScroll()
    {
        carModelScrollRect.StopMovement();
        carModelScrollRect.velocity = Vector2.zero;
        carModelScrollRect.content.anchoredPosition = Vector2.zero;
    }

  /// <summary>
  /// Entry point that rebuilds the showroom from GameData's cached car list. It shows the back or
  /// skip button by source. Then, when the first data entry has makes, it unloads every bundle and
  /// the spawned car before building the list for make 0. Because the car and its id are cleared
  /// first, the same-car skip in SelectModel cannot fire for the first selection.
  /// </summary>
  public void InitializeFunction()
    {
        // Any of these seven sources shows the back button; any other value shows skip, which
        // sends the fixed default car through SkipNowBtnforCarScreen.
        if(GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPCAR" 
           || GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
        {
            backBtn.SetActive(true);
            skipBtn.SetActive(false);
        }
        else
        {
            backBtn.SetActive(false);
            skipBtn.SetActive(true);
        }
        // ContinueButton
        continueBtn.GetComponent<Button>().interactable = true;

        Debug.Log("InitializeFunction - Loading directly from Server Data");

        ApplyCameraFOV();
        
        Debug.Log("FieldOfViewForCar" + mainCamera.fieldOfView);
        
        // 1. Validation
        if (GameData.Instance.getDefaultCarListDetails == null || GameData.Instance.getDefaultCarListDetails.data.Count == 0)
        {
            // With no data the method returns here, leaving the current list and car as they are.
            Debug.LogError("❌ [Showroom] No server data found!");
            return;
        }

        // 2. Get Brands from Server
        var getCarDetails = GameData.Instance.getDefaultCarListDetails.data[0];
        
        // This class reads only data[0]; its makes list decides whether a car list is built at
        // all.
        if (getCarDetails.makes.Count > 0)
        {
            Debug.Log($"Found {getCarDetails.makes.Count} brands on server.");

            // 3. Load Default Car (Brand 0, Car 0)
            StartCoroutine(UnloadAssetBundlesThenRun(() => {
                // Runs after UnloadAssetBundlesThenRun has cleared the old car, the bundles and
                // unused assets, so the new list and first car load into freed memory.
                LoadInitialCarModelListUI(0); 
            }));
        }
        else
        {
            // No makes: show the brand screen and drop the loading bar without building a list.
            ResetUIScreen();
            cardriverDownloadingUIScript.garageScreenLoadingBar.SetActive(false);
        }
    }
  

    /// <summary>
    /// Builds the list for the given make, which also starts loading its selected car, then shows
    /// the brand screen and hides the garage loading bar. The bar is hidden before the car has
    /// finished loading, because the load runs in a coroutine.
    /// </summary>
    private void LoadInitialCarModelListUI(int brandIndex)
    {
        LoadCarModelListUI(brandIndex);
        ResetUIScreen();
        cardriverDownloadingUIScript.garageScreenLoadingBar.SetActive(false);
    }

  

    // --- UI LOGIC: PARSE JSON AND CREATE BUTTONS ---

    public void SelectBrand(int brandIndex)
    {
       
        // Store brand index
        currentBrandIndex = brandIndex;

        // Reset to first car of this brand
        currentModelIndex = 0;

        // Persist (same as car)
        CarSelectionScreenManager.Instance.currentCarBrand = currentBrandIndex;
    }

    /// <summary>
    /// Rebuilds the car buttons for one make and selects a car. The saved car id is moved to the
    /// front of the make's list, one button is made per car, and the saved car, or the first one
    /// when none is saved or found, goes through SelectModel. The list object belongs to GameData,
    /// so the reorder persists, and later lookups by index (SelectModelByUIIndex, ContinueBtnClick)
    /// use the new order.
    /// </summary>
    private void LoadCarModelListUI(int brandIndex)
    {
        Debug.Log($"LoadCarModelListUI : " + brandIndex);

        // 1. Clean up UI
        foreach (Transform child in carModelListContent)
        {
            // Sprites are detached before each old item is destroyed. Destroy takes effect at the
            // end of the frame, so the old children still count in childCount until then.
            Image img = child.GetComponentInChildren<Image>();
            if (img != null && img.sprite != null)
                img.sprite = null; // Free the Android Graphics RAM

            Destroy(child.gameObject);
        }
        validModelIndexes.Clear();

        // 2. Get Data
        var getCarDetails = GameData.Instance.getDefaultCarListDetails.data[0];
        // An out-of-range make index returns here with the list already emptied and no car
        // selected.
        if (brandIndex >= getCarDetails.makes.Count) return;
        var currentBrand = getCarDetails.makes[brandIndex];

        // -------------------------
        // Variables for selection
        // -------------------------
        GameObject carSelect = null;
        // -1 marks that no car is chosen yet; the saved, first or fallback car replaces it before
        // SelectModel runs.
        int carSelectModelIndex = -1;

        string carSelectId = "";
        string carSelectBrandName = "";
        string carSelectModelName = "";
        string carSelectModelDescription = "";
        string carSelectBundleName = "";
        string carSelectYear = "";

        // 3. Create Buttons
        var carModelList = currentBrand.cars;

        // -------------------------------------------------
        // USER LAST SELECTED CAR (comes from server)
        // -------------------------------------------------
        string savedCarId = "";
        // isCarsAndDriverListInitial picks the source of the preselected car: false reads the
        // server's stored choice, true reads the id kept in the session.
        if (!GameSessionManager.Instance.isCarsAndDriverListInitial)
        {
            savedCarId = getCarDetails.user_selected_car_id;
        }
        else
        {
            savedCarId = GameSessionManager.Instance.selectedCarID;
        }

        Debug.Log("UserSelectedCarBasedtour" + savedCarId);
        Debug.Log("UserSelectedCarNotBasedtour" + savedCarId);
        // Move saved car to first so it becomes default selection
        if (!string.IsNullOrEmpty(savedCarId))
        {
            // Example: cars [A, B, C] with saved id C give index 2, so the list becomes [C, A, B]
            // and C is button 0. An index of 0 is already first, and -1 (not found) leaves the
            // order alone.
            int index = carModelList.FindIndex(x => x.id == savedCarId);
            if (index > 0)
            {
                var savedCar = carModelList[index];
                carModelList.RemoveAt(index);
                carModelList.Insert(0, savedCar);
            }
        }

        for (int modelIndex = 0; modelIndex < carModelList.Count; modelIndex++)
        {
            var carData = carModelList[modelIndex];
            // Copied each pass because the click lambda below captures it; a captured for-loop
            // variable is shared by all passes and would read Count in every listener.
            int i = modelIndex;
            // Every car is added, so UI position and list index stay equal.
            validModelIndexes.Add(i);
            
            GameObject instance = Instantiate(carModelListPrefab, carModelListContent);

            Image instanceImage = instance.transform.GetChild(4).GetComponent<Image>();
            
            instance.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = carData.name;
            
            string year = carData.year.ToString();
            
            instance.transform.GetChild(5).GetComponent<TextMeshProUGUI>().text = year;

            // Visuals
            if (!string.IsNullOrEmpty(carData.thumbnail) && ImageDownloader.Instance != null)
            {
                // With a thumbnail URL and a downloader, the image is fetched into the slot, and
                // both the slot's first child and item child 6 are hidden; otherwise the Image is
                // disabled and child 6 is shown in its place.
                ImageDownloader.Instance.DownloadImage(carData.thumbnail, instanceImage);
                instanceImage.transform.GetChild(0).gameObject.SetActive(false);
                instance.transform.GetChild(6).gameObject.SetActive(false);
            }
            else
            {
                instanceImage.enabled = false;
                instance.transform.GetChild(6).gameObject.SetActive(true);
            }

            string carId = carData.id;
            string carBrandName = currentBrand.name;
            string carModelName = carData.name;
            string carModelDescription = carData.description;
            makeId = carData.make_id;

            // Save reference if matches saved car
            if (string.IsNullOrEmpty(savedCarId))
            {
                // NO saved car → select FIRST car
                if (carSelect == null)
                {
                    // With no saved id, only the first car is taken, because carSelect is no
                    // longer null after it.
                    carSelect = instance;
                    carSelectModelIndex = i;

                    carSelectId = carId;
                    carSelectBrandName = carBrandName;
                    carSelectModelName = carModelName;
                    carSelectModelDescription = carModelDescription;
                    carSelectBundleName = carData.bundle_name;
                    carSelectYear = year;
                }
            }
            else if (carId == savedCarId)
            {
                // Saved car exists
                carSelect = instance;
                // A saved-id match selects this car; after the reorder it sits at index 0.
                carSelectModelIndex = i;

                carSelectId = carId;
                carSelectBrandName = carBrandName;
                carSelectModelName = carModelName;
                carSelectModelDescription = carModelDescription;
                carSelectBundleName = carData.bundle_name;
                carSelectYear = year;
            }

            // Clears runtime listeners before adding this car's. The listener records its item,
            // runs SelectModel, then sets the tick, the manager's model and make indexes and the
            // bundle name, whether SelectModel loads, queues or skips the car.
            instance.GetComponent<Button>().onClick.RemoveAllListeners();
            instance.GetComponent<Button>().onClick.AddListener(() =>
            {
                currentSelectedUIItem = instance;
                SelectModel(
                    brandIndex,
                    i,
                    carId,
                    carBrandName,
                    carModelName,
                    carModelDescription,
                    carData.bundle_name,
                    year
                );

                UpdateCarModelSelectionUI(instance);
                CarSelectionScreenManager.Instance.currentCarModel = i;
                CarSelectionScreenManager.Instance.currentCarBrand = brandIndex;
                
                // Save bundle name immediately so the calling scene (or AddToMyCars) can read it
                CarSelectionScreenManager.Instance.selectedBundleName = carData.bundle_name;
            });
        }

        // -------------------------
        // Auto Select Saved or First Car
        // -------------------------
        if (carSelect == null && carModelListContent.childCount > 0)
        {
            // Safety fallback
            Transform first = carModelListContent.GetChild(0);
            // Reached when a saved id matches no car in this make; the first button and the first
            // car are chosen instead.
            var cars = currentBrand.cars[0];
            
            carSelect = first.gameObject;
            carSelectModelIndex = 0;

            carSelectId = cars.id;
            carSelectBrandName = currentBrand.name;
            carSelectModelName = cars.name;
            carSelectModelDescription = cars.description;
            carSelectBundleName = cars.bundle_name;
            carSelectYear = cars.year.ToString();
        }

        if (carSelect != null)
        {
            SelectModel(
                brandIndex,
                carSelectModelIndex,
                carSelectId,
                carSelectBrandName,
                carSelectModelName,
                carSelectModelDescription,
                carSelectBundleName,
                carSelectYear
            );

            // The tick and currentModelIndex are set here even when SelectModel skipped the same
            // car or queued the request during a load.
            UpdateCarModelSelectionUI(carSelect);
            currentModelIndex = carSelectModelIndex;
        }

        // 3. UPDATE COLLECTION TEXT
        UpdateCarCollectionText();
        
        // InitBatchScroll measures the first item and marks scrolling ready before ScrollToBatch
        // runs with the selected index.
        InitBatchScroll();
        ScrollToBatch(currentModelIndex);
    }

    // --- HANDLES THE GREEN CHECKMARK UI ---

    private void UpdateCarModelSelectionUI(GameObject selectedPrefab)
    {
        // Iterate over the carModelListContent directly, which contains all the spawned car buttons.
        foreach (Transform child in carModelListContent)
        {
            // Deactivate the ImgTic component (assumed index 3) on every car button
            child.GetChild(3).gameObject.SetActive(false);
        }
        
        // Activate the ImgTic component only on the currently selected prefab.
        selectedPrefab.transform.GetChild(3).gameObject.SetActive(true);
    }

   
    
    /// <summary>
    /// Central selection step. It skips a car already on show and queues the request while another
    /// load runs. Otherwise it records the car in this class, CarSelectionScreenManager,
    /// GameSessionManager and PlayerPrefs and starts LoadCarModel. Only the newest queued request
    /// survives; OnLoadingFinished replays it through ProcessPendingRequestNextFrame.
    /// </summary>
    public void SelectModel(int brandIndex, int modelIndex, string carId, string carBrandName, string carModelName, string carModelDescription,  string bundleName, string year)
    {
        // Both the object and the id must match; after ClearSpawnedCar the id is empty, so the
        // same car is spawned again.
        if (currentCarObject != null && currentLoadedCarId == carId)
        {
            Debug.Log("Same car already loaded. Skipping instantiate.");
            // Nothing loads, but the back button is still re-enabled two frames later because
            // OnEnable switched it off.
            StartCoroutine(EnableBackButtonNextFrame());
            return;
        }
        
        // Check if already loading - add to queue
        if (isCarLoading)
        {
            Debug.Log($"⚠️ [RapidClick] Car loading in progress. Queuing request for: {carModelName}");
            // Store the last click as queued request (overwrite previous queue)
            pendingBundleName = bundleName;
            pendingBrandIndex = brandIndex;
            pendingModelIndex = modelIndex;
            pendingCarId = carId;
            pendingCarBrandName = carBrandName;
            pendingCarModelName = carModelName;
            pendingCarModelDescription = carModelDescription;
            pendingYear = year;
            // The item the click listener just stored becomes the one to tick when the queued
            // request runs.
            pendingSelectedUIItem = currentSelectedUIItem;
            // Set last; OnLoadingFinished reads it to decide whether to replay.
            isLoadRequestPending = true;
            return;
        }
        
        Debug.Log($"SelectModel: {carModelName} | Bundle: {bundleName}");

        currentBrandIndex = brandIndex;
        currentModelIndex = modelIndex;
        
        car_ID = carId;
        currentLoadedCarId = carId;
        car_BrandName = carBrandName;
        car_ModelName = carModelName;
        car_ModelDescription = carModelDescription;



        carModelNameTxt.text = car_ModelName;
        carModelDescriptionTxt.text = car_ModelDescription;
        carModelTxt.text = year;

        // A year that doesn't parse leaves selectedCarYear unchanged, while the year text still
        // shows the raw string.
        if (int.TryParse(year, out int carModelyear))
        {
            GameSessionManager.Instance.selectedCarYear = carModelyear;
        }
        CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
        CarSelectionScreenManager.Instance.carID = car_ID;
        CarSelectionScreenManager.Instance.makeID = makeId;

        CarSelectionScreenManager.Instance.currentCarBrandName = car_BrandName;
        CarSelectionScreenManager.Instance.currentCarModelName = car_ModelName;
        GameSessionManager.Instance.selectedCarDescription = car_ModelDescription;
        
        // Save bundle name immediately so the calling scene (or AddToMyCars) can read it
        CarSelectionScreenManager.Instance.selectedBundleName = bundleName;
        
        // Only the description is persisted here; ContinueBtnClick writes the name and image URL
        // prefs.
        PlayerPrefs.SetString("Selected_CarDescription", GameSessionManager.Instance.selectedCarDescription);
        
        // currentBrandIndex and currentModelIndex were set above, so LoadCarModel receives the new
        // selection.
        LoadCarModel(currentBrandIndex, currentModelIndex, bundleName);

        UpdateCarCollectionText();
    }


    // --- ASSET BUNDLE LOADING ---
    private void LoadCarModel(int bIndex, int mIndex, string bundleName)
    {
        // Stops a running load sequence before starting another. The handle is kept so that
        // UnloadAssetBundlesThenRun and OnDestroy can stop it too.
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
        }
        
        Debug.Log($"LoadCarModel for Bundle: {bundleName}");
        currentLoadCoroutine = StartCoroutine(LoadCarSequence(bIndex, mIndex, bundleName));
    }


    /// <summary>
    /// Marks loading, locks the next/previous buttons, shows the overlay, destroys the current car
    /// and waits a frame, then hands off to the bundle or Resources routine by
    /// GameSessionManager.isAssetBundleMode. OnLoadingFinished, reached from those routines, clears
    /// the flag and unlocks the buttons.
    /// </summary>
    private System.Collections.IEnumerator LoadCarSequence(int bIndex, int mIndex, string bundleName)
    {
        isCarLoading = true;
        SetButtonsState(false);
        
        if (loadingOverlay != null)
            loadingOverlay.SetActive(true);

        // Destroy old car
        if (currentCarObject != null)
        {
            // Textures are unlinked from the car's materials before Destroy, and the frame wait
            // lets the deferred Destroy finish before a new car spawns.
            ClearTextures(currentCarObject);
            Destroy(currentCarObject);
            currentCarObject = null;
            yield return null; 
        }

        // Use Server Data Name
        string expectedPrefabName = car_ModelName;

        // isAssetBundleMode also decides, inside LoadPrefabFromActiveBundle, which texture routine
        // runs.
        if (GameSessionManager.Instance.isAssetBundleMode)
        {
            Debug.Log($"[Showroom] Loading via AssetBundle: {bundleName}");
            yield return StartCoroutine(LoadCarFromBundleRoutine(bundleName, expectedPrefabName));
        }
        else
        {
            yield return StartCoroutine(LoadCarFromResourcesRoutine(bundleName, expectedPrefabName));
        }
    }
    
 
    /// <summary>
    /// Loads the car prefab asynchronously from Resources under a path built from the bundle name
    /// and the device quality folder, spawns it at spawnPoint and skins it through
    /// ApplyTextureFromResources. Example: bundle name Foo with quality folder Q gives
    /// Cars/Core_Foo_Car/Q/Core_Foo_Car/Car. A missing prefab logs an error, and the routine still
    /// hides the loading screen and calls OnLoadingFinished, so input unlocks.
    /// </summary>
    private System.Collections.IEnumerator LoadCarFromResourcesRoutine(string bundleName, string prefabName)
    {
        string resSuffix = GetResourceQualitySuffix();
        string coreFolderName = "Core_" + bundleName + "_Car";
        string path = "Cars/" + coreFolderName + "/" + resSuffix + "/" + coreFolderName + "/Car";
        Debug.Log("[Resources] Loading Core Prefab: " + path);

        ResourceRequest request = Resources.LoadAsync<GameObject>(path);
        yield return request;

        GameObject carPrefab = request.asset as GameObject;
        if (carPrefab != null)
        {
            // When entered through LoadCarSequence, currentCarObject is already null, so oldCar is
            // null and the later Destroy is skipped.
            GameObject oldCar = currentCarObject;
            currentCarObject = Instantiate(carPrefab, spawnPoint);
            CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;
            ApplyPlatformScale(currentCarObject);

            // Interpolation is turned off on the new body; FinishCarSetup later removes the
            // Rigidbody once texturing reaches it.
            Rigidbody rb = currentCarObject.GetComponent<Rigidbody>();
            if (rb != null)
                rb.interpolation = RigidbodyInterpolation.None;

            Debug.Log("[Resources] Applying Textures for: " + prefabName);
            ApplyTextureFromResources(currentCarObject, bundleName);

            if (oldCar != null)
                Destroy(oldCar);
        }
        else
        {
            Debug.LogError("❌ Resource Prefab not found at: " + path);
        }

        if (loadingScreen != null)
            loadingScreen.SetActive(false);

        currentLoadCoroutine = null;
        OnLoadingFinished();
    }

    /// <summary>
    /// Synchronously takes the named prefab from the core bundle that LoadCarFromBundleRoutine
    /// stored in CarSelectionScreenManager, spawns and scales it, and passes it to the bundle or
    /// Resources texture step, which ends in FinishCarSetup. carName is the model name, used as the
    /// texture prefix. With no active bundle the method returns at once. A prefab missing from the
    /// bundle calls OnLoadingFinished directly.
    /// </summary>
    private void LoadPrefabFromActiveBundle(string prefabName, string bundleName, string carName)
    {
        Debug.Log("prefabName : " + prefabName);
        Debug.Log("bundleName : " + bundleName);

        AssetBundle carBundle = CarSelectionScreenManager.Instance.activeCarBundle;
        if (carBundle == null) return;

        GameObject carPrefab = carBundle.LoadAsset<GameObject>(prefabName);
        if (carPrefab != null)
        {
            GameObject oldCar = currentCarObject;
            currentCarObject = Instantiate(carPrefab, spawnPoint);
            ApplyPlatformScale(currentCarObject);

            Rigidbody rb = currentCarObject.GetComponent<Rigidbody>();
            // A kinematic body is not moved by physics, which holds the preview still until
            // FinishCarSetup destroys the Rigidbody.
            if (rb != null)
                rb.isKinematic = true;

            CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;

            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                ApplyTextureFromLoadedBundle(currentCarObject, bundleName, carName);
            }
            else
            {
                ApplyTextureFromResources(currentCarObject, bundleName);
            }

            if (oldCar != null)
                Destroy(oldCar);
        }
        else
        {
            Debug.LogError("❌ [CarSelection] Prefab " + prefabName + " not found in core bundle for " + bundleName);
            OnLoadingFinished();
        }
    }

    /// <summary>
    /// Hands the active texture bundle and the model-name prefix to the car's CarSkinHolder, then
    /// finishes setup. A car without a CarSkinHolder still reaches FinishCarSetup untextured. An
    /// empty bundle name or a missing texture bundle returns before FinishCarSetup.
    /// </summary>
    private void ApplyTextureFromLoadedBundle(GameObject carObj, string bundleName, string carPrefix)
    {
        if (carObj == null || string.IsNullOrEmpty(bundleName)) return;

        AssetBundle textureBundle = CarSelectionScreenManager.Instance.activeTextureBundle;
        if (textureBundle == null)
        {
            Debug.LogWarning("⚠️ [Texture] No active texture bundle found.");
            return;
        }

        CarSkinHolder skinHolder = carObj.GetComponent<CarSkinHolder>();
        if (skinHolder != null)
        {
            Debug.Log("🎨 [Bundle Load] CarSkinHolder found. Processing slots for Bundle: " + bundleName);
            skinHolder.ApplyTexturesFromBundle(textureBundle, carPrefix);
        }

        FinishCarSetup(carObj);
    }

    /// <summary>
    /// Fills each CarSkinHolder slot from Resources. Texture slots load a Texture2D from the
    /// quality folder's texture directory, colour slots are passed with a null texture, and
    /// FinishCarSetup runs after all slots. The method returns before FinishCarSetup when the
    /// bundle name is empty or the holder is missing.
    /// </summary>
    private void ApplyTextureFromResources(GameObject carObj, string bundleName)
    {
        if (carObj == null || string.IsNullOrEmpty(bundleName)) return;

        CarSkinHolder skinHolder = carObj.GetComponent<CarSkinHolder>();
        if (skinHolder == null)
        {
            Debug.LogError("❌ [Resource] CarSkinHolder missing on " + carObj.name + "!");
            return;
        }

        string carFolder = bundleName;
        string resSuffix = GetResourceQualitySuffix();
        // Example: bundle Foo with quality folder Q gives Cars/Foo/Q/Foo_Texture/Textures/ as the
        // prefix each texture name is appended to.
        string texturesPath = "Cars/" + carFolder + "/" + resSuffix + "/" + carFolder + "_Texture/Textures/";

        Debug.Log($"🔍 [Resource] Processing {skinHolder.textureSlots.Count} slots for {bundleName}...");

        foreach (CarTextureSlot slot in skinHolder.textureSlots)
        {
            if (slot.type == SlotType.Texture)
            {
                string suffix = slot.partName;
                string dynamicTexName = "";
                Debug.Log("suffix : " + suffix);

                // Part names containing Brand or Steering (a case-sensitive match) are used as
                // they are; other names get the bundle name as a prefix. Example with bundle Foo:
                // part Body loads Foo_Body, and part BrandLogo loads BrandLogo.
                if (suffix.Contains("Brand") || suffix.Contains("Steering"))
                {
                    dynamicTexName = suffix;
                }
                else
                {
                    dynamicTexName = bundleName + "_" + suffix;
                }
                Debug.Log("dynamicTexName : " + dynamicTexName);

                string texturePath = texturesPath + dynamicTexName;
                Texture2D texture = Resources.Load<Texture2D>(texturePath);

                if (texture != null)
                {
                    skinHolder.ApplyFromResource(slot, texture);
                    Debug.Log("✅ [Resource] Applied " + dynamicTexName + " to " + slot.partName);
                }
                else
                {
                    Debug.LogWarning("⚠️ [Resource] Texture NOT found at: " + texturePath);
                    // A missing texture still goes through ApplyFromResource with null, so the
                    // slot is passed on rather than skipped.
                    skinHolder.ApplyFromResource(slot, null);
                }
            }
            else if (slot.type == SlotType.Color)
            {
                skinHolder.ApplyFromResource(slot, null);
            }
        }

        FinishCarSetup(carObj);
    }

    /// <summary>
    /// Last step of a spawn on both load paths. It re-resolves each material's shader by name,
    /// enables the scene's camera rotator and the car's drag rotator, removes the Rigidbody, and
    /// calls OnLoadingFinished to unlock input and replay any queued selection.
    /// </summary>
    private void FinishCarSetup(GameObject carObj)
    {
        Debug.Log("FinishCarSetup");

        // Re-bind shaders so materials from bundles render correctly
        foreach (Renderer rend in carObj.GetComponentsInChildren<Renderer>(true))
        {
            // Renderer.materials returns per-renderer material instances, and the array must be
            // assigned back for the changes to stick. Shader.Find looks up a shader of the same
            // name in the running player, and the material keeps its current shader when none is
            // found.
            Material[] mats = rend.materials;
            for (int m = 0; m < mats.Length; m++)
            {
                if (mats[m] != null && mats[m].shader != null)
                {
                    Shader shader = Shader.Find(mats[m].shader.name);
                    if (shader != null)
                        mats[m].shader = shader;
                }
            }
            rend.materials = mats;
        }

        // The first CameraRotator found in the scene is allowed to rotate once a car exists.
        IxveTo.CameraRotator cameraRotator = FindFirstObjectByType<IxveTo.CameraRotator>();
        if (cameraRotator != null)
        {
            Debug.Log("EnableRotatorForCar");
            cameraRotator.canRotate = true;
        }

        DragRotatorScript dragRotator = carObj.GetComponent<DragRotatorScript>();
        if (dragRotator != null)
        {
            dragRotator.enabled = true;
            dragRotator.canRotate = true;
        }

        // Removing the Rigidbody keeps physics off the preview car; the Destroy runs at the end of
        // the frame.
        Rigidbody rb = carObj.GetComponent<Rigidbody>();
        if (rb != null)
            Destroy(rb);

        OnLoadingFinished();
    }

    /// <summary>
    /// Resolves the core and texture bundle paths through DatabaseManager, loads both, makes them
    /// the active bundles in CarSelectionScreenManager, spawns the car through
    /// LoadPrefabFromActiveBundle, then unloads the previously active bundles. The core asset is
    /// Core_ plus the bundle name. The texture asset is the model name lowercased, with spaces and
    /// dots turned into underscores, so Model X 2.0 becomes model_x_2_0.
    /// </summary>
    private System.Collections.IEnumerator LoadCarFromBundleRoutine(string bundleName, string prefabName)
    {
        Debug.Log("📦 [CarSelection] Optimized Load (Core-Based): " + bundleName);
        GetResourceQualitySuffix();

        string sanitizedName = prefabName.ToLower().Replace(" ", "_").Replace(".", "_");
        string coreAssetName = "Core_" + bundleName;
        string textureAssetName = sanitizedName;

        if (GameSessionManager.Instance != null)
        {
            GameSessionManager.Instance.GetActiveFreePlayAssetID();
        }

        string ssbPath = DatabaseManager.Instance.GetGameAssetPath(coreAssetName, DatabaseManager.CAT_ID_CARS);
        string texPath = DatabaseManager.Instance.GetGameAssetPath(textureAssetName, DatabaseManager.CAT_ID_TEXTURES);

        // The load requires both the core path and the texture path. If either is missing, the
        // routine calls OnLoadingFinished and stops without spawning anything.
        if (string.IsNullOrEmpty(ssbPath) || string.IsNullOrEmpty(texPath))
        {
            Debug.LogError("❌ [CarSelection] Core or Texture paths missing for " + sanitizedName);
            OnLoadingFinished();
            yield break;
        }

        // Bundle file names without extension, lowercased; they appear only in the failure logs.
        string coreInternalName = System.IO.Path.GetFileNameWithoutExtension(ssbPath).ToLower();
        string texInternalName = System.IO.Path.GetFileNameWithoutExtension(texPath).ToLower();

        // The previous bundles are captured before the new ones load, so they are unloaded after
        // the swap rather than before the new car is built.
        AssetBundle oldCarBundle = CarSelectionScreenManager.Instance.activeCarBundle;
        AssetBundle oldTexBundle = CarSelectionScreenManager.Instance.activeTextureBundle;

        // Load the new core bundle
        AssetBundle coreBundle = null;
        // LoadAssetBundleWithSuffixPriority reports through its callback; coreBundle stays null
        // when the callback gives none.
        yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(ssbPath, (bundle) =>
        {
            coreBundle = bundle;
        });

        // On either bundle failure, the routine exits before LoadPrefabFromActiveBundle runs, so
        // FinishCarSetup is not reached and OnLoadingFinished is called here instead.
        if (coreBundle == null)
        {
            Debug.LogError("❌ [CarSelection] Failed to load core bundle: " + coreInternalName);
            OnLoadingFinished();
            yield break;
        }

        // Load the new texture bundle
        AssetBundle newTextureBundle = null;
        yield return DatabaseManager.Instance.LoadAssetBundleWithSuffixPriority(texPath, (bundle) =>
        {
            newTextureBundle = bundle;
        });

        if (newTextureBundle == null)
        {
            Debug.LogError("❌ [CarSelection] Failed to load texture bundle: " + texInternalName);
            OnLoadingFinished();
            yield break;
        }

        if (coreBundle != null)
        {
            // The active bundles are replaced before the prefab loads, because
            // LoadPrefabFromActiveBundle and ApplyTextureFromLoadedBundle read them from
            // CarSelectionScreenManager.
            CarSelectionScreenManager.Instance.activeCarBundle = coreBundle;
            CarSelectionScreenManager.Instance.activeTextureBundle = newTextureBundle;

            // The core bundle's prefab is looked up under the fixed name Car, whatever the model.
            string targetPrefab = "Car";
            LoadPrefabFromActiveBundle(targetPrefab, bundleName, prefabName);
        }
        else
        {
            Debug.LogError("❌ [Critical] Core Bundle null after load attempt for " + bundleName);
        }

        // Wait a frame for material binding
        yield return null;

        // Cleanup old bundles
        if (oldCarBundle != null && oldCarBundle != coreBundle)
        {
            Debug.Log("🧹 Unloading old car bundle: " + oldCarBundle.name);
            // Unload(false) frees the bundle's file data but leaves objects already loaded from it
            // alive. The checks skip any old bundle that is the same object as one just made
            // active.
            oldCarBundle.Unload(false);
        }

        if (oldTexBundle != null && oldTexBundle != newTextureBundle && oldTexBundle != coreBundle)
        {
            Debug.Log("🧹 Unloading old texture bundle: " + oldTexBundle.name);
            oldTexBundle.Unload(false);
        }

        // After the frame wait and the unloads, unused assets are released and a garbage
        // collection is forced.
        yield return Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }

    /// <summary>
    /// Sets a uniform local scale of 0.8 on the spawned car, replacing the prefab's own scale, with
    /// no platform check.
    /// </summary>
    private void ApplyPlatformScale(GameObject obj)
    {
        if (obj == null) return;

        // 1. Define a base global scale for the showroom
        float baseScale = 0.8f;

        // 2. Apply the base scale
        obj.transform.localScale = Vector3.one * baseScale;
    }

    // =========================================================================
    // 7. RESET & UTILS
    // =========================================================================

    public void ResetUIScreen()
    {
         // Shows the brand screen; called after a list build and by ResetGarageScreen.
         carBrandScreen.SetActive(true);
    }

    /// <summary>
    /// Resets only the shared make and model indexes in CarSelectionScreenManager to 0; this
    /// class's own indexes are left as they are.
    /// </summary>
    public void ResetSelectedItem()
    {
        CarSelectionScreenManager.Instance.currentCarBrand = 0;
        CarSelectionScreenManager.Instance.currentCarModel = 0;
    }

    /// <summary>
    /// Starts customization from scratch: the texture, spoiler and tyre choices reset to 0, the
    /// source is marked DefaultCarList, the preview car is destroyed, and CarCustomizeScene
    /// replaces this scene.
    /// </summary>
    public void CustomizeButtonClick()
    {
        CarSelectionScreenManager.Instance.selectedTextureIndex = 0;
        CarSelectionScreenManager.Instance.selectedSpoilerIndex = 0;
        CarSelectionScreenManager.Instance.selectedTyreIndex = 0;
        CarSelectionScreenManager.Instance.fromScreen = "DefaultCarList";
        ClearSpawnedCar();
        // Marks the car as not yet in the player's list; the popup variant below leaves this flag
        // as it is.
        CarSelectionScreenManager.Instance.isCarAddedInList = false;
        SceneManager.LoadScene("CarCustomizeScene");
    }
    /// <summary>
    /// Same reset as CustomizeButtonClick, started from the add-to-list popup, which is closed
    /// before the scene loads.
    /// </summary>
    public void CustomizeButtonClickInPopup()
    {
        CarSelectionScreenManager.Instance.selectedTextureIndex = 0;
        CarSelectionScreenManager.Instance.selectedSpoilerIndex = 0;
        CarSelectionScreenManager.Instance.selectedTyreIndex = 0;
        CarSelectionScreenManager.Instance.fromScreen = "DefaultCarList";
        ClearSpawnedCar();
        addToCarPopupPanel.SetActive(false);
        SceneManager.LoadScene("CarCustomizeScene");
    }

    /// <summary>
    /// Leaves for MyCarListScene after marking the source in GameData and unloading the current
    /// bundle, so the bundle doesn't outlive the scene change.
    /// </summary>
    public void GoToMyCarClick()
    {
        GameData.Instance.toMyCarScreen = "FromDefaultCarScene";
        addToCarPopupPanel.SetActive(false);
        ClearSpawnedCar();
        CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        SceneManager.LoadScene("MyCarListScene");
    }

    /// <summary>
    /// Sends the current car, its make id and the current customization indexes to AddCarListAPI;
    /// AddCarListAPICallBack is the method that shows the success popup.
    /// </summary>
    public void AddToMyCarsButtonClick()
    {
        // 1. Require an internet connection
        if (!UiManager.Instance.GuardInternetConnection(AddToMyCarsButtonClick)) return;

        // 2. Take the values
        string playerId = GameSessionManager.Instance.userID;

        // The customization indexes come from CarSelectionScreenManager; CustomizeButtonClick
        // resets three of them to 0 before opening the customize scene.
        CarKiPayload carKit = new CarKiPayload
        {
            selectedSpoilerIndex = CarSelectionScreenManager.Instance.selectedSpoilerIndex,
            selectedTextureIndex = CarSelectionScreenManager.Instance.selectedTextureIndex,
            selectedTyreIndex = CarSelectionScreenManager.Instance.selectedTyreIndex,
            selectedRimsIndex = CarSelectionScreenManager.Instance.selectedWheelRimIndex,
        };

        AddCarListPayload payload = new AddCarListPayload()
        {
            player_id = playerId,
            make_id = makeId,
            car_id = car_ID,
            car_kit = carKit
        };
    
        AddCarListAPI.Instance.APIforAddCarList(payload);
    }

    /// <summary>
    /// Opens addToCarPopupPanel with a success message; CustomizeButtonClickInPopup, GoToMyCarClick
    /// and CancelBtnClickInPopup each close it.
    /// </summary>
    public void AddCarListAPICallBack()
    {
        Debug.Log("Car Saved Successfully2");
        addCarPopupErrorTxt.text = "You have successfully added the car to your car list!";
        addToCarPopupPanel.SetActive(true);
    }

    public void CancelBtnClickInPopup()
    {
        addToCarPopupPanel.SetActive(false);
    }

    /// <summary>
    /// Destroys the preview car, clears the loaded id so the next selection reloads, removes
    /// anything else under spawnPoint, and frees memory. The cleanup runs by coroutine a frame
    /// later while this object is active, and immediately otherwise, since a coroutine cannot start
    /// on an inactive object.
    /// </summary>
    private void ClearSpawnedCar()
    {
        if (currentCarObject != null)
        {
            ClearTextures(currentCarObject);
            Destroy(currentCarObject);
            currentCarObject = null;
            currentLoadedCarId = "";
        }

        // Remove any leftover children in the spawnPoint
        if (spawnPoint != null)
        {
            // Catches objects still parented to spawnPoint that currentCarObject no longer
            // references.
            foreach (Transform child in spawnPoint)
            {
                if (child != null && child.gameObject != null)
                    Destroy(child.gameObject);
            }
        }
        
        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ForceMemoryCleanup());
        }
        else
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    /// <summary>
    /// Used by ClearSpawnedCar and OnDestroy while this object is active in the hierarchy.
    /// </summary>
    private IEnumerator ForceMemoryCleanup()
    {
        yield return null; // Wait one frame to let Unity destroy the object fully
        yield return Resources.UnloadUnusedAssets(); // Unloads textures not attached to any prefab
        System.GC.Collect(); // Forces C# garbage collection
    }
    
    /// <summary>
    /// Clears everything a previous visit loaded: the running load, the spawned car, the manager's
    /// current bundle and every bundle DatabaseManager tracks. It then waits a frame, releases
    /// unused assets, collects garbage and only then runs onComplete. InitializeFunction builds the
    /// new list inside onComplete, so no old car or bundle overlaps the new one.
    /// </summary>
    IEnumerator UnloadAssetBundlesThenRun(Action onComplete)
    {
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
            currentLoadCoroutine = null;
        }

        ClearSpawnedCar(); 
        if (CarSelectionScreenManager.Instance != null)
        {
            CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        }

       
        // Sweep and unload every loaded AssetBundle
        if (DatabaseManager.Instance != null)
        {
            DatabaseManager.Instance.UnloadAllLoadedAssetBundles(true);
        }
        else
        {
            Debug.LogWarning("⚠️ [CarShowroom] DatabaseManager.Instance is null. Skipping global AssetBundle unload.");
        }

        // The frame wait lets the destroys from ClearSpawnedCar take effect before unused assets
        // are released.
        yield return null; 
        yield return Resources.UnloadUnusedAssets();
        GC.Collect();

        onComplete?.Invoke();
    }

    /// <summary>
    /// Nulls the main texture of every material on the car's active child renderers;
    /// GetComponentsInChildren without true skips inactive ones, and reading materials works on
    /// per-renderer instances.
    /// </summary>
    void ClearTextures(GameObject car)
    {
        foreach (Renderer r in car.GetComponentsInChildren<Renderer>())
        {
            foreach (Material mat in r.materials)
            {
                mat.mainTexture = null;
            }
        }
    }

    /// <summary>
    /// Clears the preview car and all list buttons and sets both indexes back to 0, leaving
    /// validModelIndexes and the counter text as they were.
    /// </summary>
    void ResetMakeCarScreen()
    {
        ClearSpawnedCar();

        foreach (Transform child in carModelListContent)
        {
            Destroy(child.gameObject);
        }

        currentBrandIndex = 0;
        currentModelIndex = 0;
    }

    /// <summary>
    /// Hides both arrow buttons while the list is dragged; OnEndDrag shows them again two seconds
    /// later through DelayFunction.
    /// </summary>
    public void OnBeginDrag()
    {
        isUserDragging = true;
        nextButton.SetActive(false);
        previousButton.SetActive(false);
    }

    public void OnEndDrag()
    {
        isUserDragging = false;
        StartCoroutine(DelayFunction());
    }

    /// <summary>
    /// Each call waits its own two seconds, so ending several drags in a row starts several timers.
    /// </summary>
    public IEnumerator DelayFunction()
    {
        yield return new WaitForSeconds(2f);
        nextButton.SetActive(true);
        previousButton.SetActive(true);
    }

    /// <summary>
    /// Returns before the list is measured and while the user is dragging.
    /// </summary>
    void ScrollToBatch(int index)
    {
        if (!scrollInitialized) return;
        if (isUserDragging) return;
    }
    
    /// <summary>
    /// Measures one list step as the first item's width plus the HorizontalLayoutGroup spacing; for
    /// example, a 200-unit item with 20 spacing gives 220. An empty list returns early, leaving
    /// scrollInitialized as it was.
    /// </summary>
    void InitBatchScroll()
    {
        if (carModelListContent.childCount == 0) return;

        RectTransform firstItem = carModelListContent.GetChild(0) as RectTransform;

        float spacing = 0f;
        var grid = carModelListContent.GetComponent<UnityEngine.UI.HorizontalLayoutGroup>();
        if (grid != null)
            spacing = grid.spacing;

        itemWidth = firstItem.rect.width + spacing;

        scrollInitialized = true;
    }
    
    /// <summary>
    /// Selects the car at a UI position for NextModel or PreviousModel. It maps the position
    /// through validModelIndexes, reads the car from the current make's cached list, runs
    /// SelectModel, ticks the matching button, scrolls it into view and refreshes the counter.
    /// uiIndex must be below both validModelIndexes.Count and carModelListContent.childCount.
    /// </summary>
    void SelectModelByUIIndex(int uiIndex)
    {
        Debug.Log("uiIndex : " + uiIndex);
        int realModelIndex = validModelIndexes[uiIndex];
        Debug.Log($"realModelIndex : " + realModelIndex);
        var getCarDetails = GameData.Instance.getDefaultCarListDetails.data[0];
        
        var currentBrand = getCarDetails.makes[currentBrandIndex];
        var carData = currentBrand.cars[realModelIndex];

        string carId = carData.id;
        string carModelName = carData.name;
        string carModelDescription = carData.description;
        string carBundleName = carData.bundle_name;
        string year = carData.year.ToString();
        Debug.Log("CarId: "+ carId);
        Debug.Log("carModelName: "+ carModelName);
        Debug.Log("carBundleName: "+ carBundleName);

        SelectModel(
            currentBrandIndex,
            realModelIndex,
            carId,
            currentBrand.name,
            carModelName,
            carModelDescription,
            carBundleName,
            year
        );
        
        UpdateCarModelSelectionUI(carModelListContent.GetChild(uiIndex).gameObject);
        // SelectModel already wrote realModelIndex here; the two values are equal because
        // validModelIndexes holds identity entries.
        currentModelIndex = uiIndex;
        ScrollToSelectedCar(uiIndex);
        UpdateCarCollectionText();
    }
    
    
    
    /// <summary>
    /// Shows position/total with a 1-based position, so index 2 of 5 cars reads 3/5; an empty list
    /// reads 0/0.
    /// </summary>
    void UpdateCarCollectionText()
    {
        int totalCars = validModelIndexes.Count;

        if (totalCars == 0)
        {
            carCollectionTxt.text = "0/0";
            return;
        }

        int currentIndex = currentModelIndex + 1; // UI always starts from 1
        Debug.Log("currenttext" + currentIndex);
        Debug.Log("currentModelIndex" + currentModelIndex);

        carCollectionTxt.text = currentIndex + "/" + totalCars;
    }

    /// <summary>
    /// Steps forward with wrap-around: with 3 cars, index 2 becomes 3, which resets to 0. The step
    /// is ignored during a load or when there are no cars.
    /// </summary>
    public void NextModel()
    {
        Debug.Log("NExtButton" + isCarLoading);
        Debug.Log("NExtButton00" + validModelIndexes.Count);
        // Only block if we are actively loading
        if (isCarLoading) return;
        
        if (validModelIndexes.Count == 0) return;
        Debug.Log("NExtButton11");
        currentModelIndex++;

        if (currentModelIndex >= validModelIndexes.Count)
            currentModelIndex = 0;

        SelectModelByUIIndex(currentModelIndex);
      
    }

    /// <summary>
    /// Steps back with wrap-around: with 3 cars, index 0 becomes -1, which is set to 2.
    /// </summary>
    public void PreviousModel()
    {
        Debug.Log("PrevButton" + isCarLoading);
        Debug.Log("PrevButton00" + validModelIndexes.Count);
        // Only block if we are actively loading
        if (isCarLoading) return;
        if (validModelIndexes.Count == 0) return;
        Debug.Log("PrevButton11");
        currentModelIndex--;

        if (currentModelIndex < 0)
            currentModelIndex = validModelIndexes.Count - 1;
        
        SelectModelByUIIndex(currentModelIndex);
    }

    /// <summary>
    /// Destroys the preview car, zeroes the local and shared selection indexes, clears the loaded
    /// id so the next selection reloads, and shows the brand screen; loaded bundles are left alone.
    /// </summary>
    public void ResetGarageScreen()
    {
        if(currentCarObject!=null)
        {
            ClearTextures(currentCarObject);
            Destroy(currentCarObject);
            currentCarObject = null;
        }

        currentBrandIndex = 0;
        currentModelIndex = 0;
        currentLoadedCarId = "";
        ResetUIScreen();
        ResetSelectedItem();
    }
  
    /// <summary>
    /// Saves the selected car. After the internet guard, it shows the loading screen, writes the
    /// name prefs and copies the car at currentBrandIndex and currentModelIndex from the cached
    /// list into GameSessionManager. It then sends UpdateCarModelAPI a default-type request with an
    /// empty kit and apply set. UpdateCarModelAPICallBack and UpdateCarModelAPIFailedCallBack each
    /// hide the loading screen shown here.
    /// </summary>
    public void ContinueBtnClick()
    {
        // Require an internet connection
        if (!UiManager.Instance.GuardInternetConnection(ContinueBtnClick)) return;

        bool apply = true;
        loadingScreen.SetActive(true);

        // Both keys receive the model name text shown on screen.
        PlayerPrefs.SetString("SelectedCarName", carModelNameTxt.text);
        PlayerPrefs.SetString("SelectedCarURL", carModelNameTxt.text);

        PlayerPrefs.Save();
        
        Debug.Log("PlayerId" + GameSessionManager.Instance.userID);
        Debug.Log("carId" + car_ID);

        // FETCH THE EXACT MODEL DATA OBJECT FROM CACHE USING STORED UI INDICES
        var carData = GameData.Instance.getDefaultCarListDetails.data[0]
            .makes[currentBrandIndex]
            .cars[currentModelIndex];

        // POPULATE GAME SESSION VARIABLES BEFORE PREFS WRITE
        GameSessionManager.Instance.selectedCarImageUrl = carData.thumbnail;
        GameSessionManager.Instance.selectedCarName = carData.name;
        GameSessionManager.Instance.selectedCarYear = carData.year;

        // Set initial PlayerPrefs for Hanger UI elements
        PlayerPrefs.SetString("Selected_CarName", GameSessionManager.Instance.selectedCarName);
        PlayerPrefs.SetString("Selected_CarURL", GameSessionManager.Instance.selectedCarImageUrl);

        // Tournament sources clear isCarsAndDriverListInitial, so the next LoadCarModelListUI
        // preselects from the server's stored choice; the request sent is the same in both
        // branches.
        if(GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
        {
            GameSessionManager.Instance.isCarsAndDriverListInitial = false;

            var payload = new UpdateCarModelAPIPayload
            {
                player_id = GameSessionManager.Instance.userID,
                car_id = car_ID,
                type = "default",
                kit = new CarKit(),
                tournament_id="",
                apply=apply,
            };

            UpdateCarModelAPI.Instance.APIforUpdateCarModel(payload);
        }
        else
        {
            var payload = new UpdateCarModelAPIPayload
            {
                player_id = GameSessionManager.Instance.userID,
                car_id = car_ID,
                type = "default",
                kit = new CarKit(),
                tournament_id="",
                apply=apply,
            };

            UpdateCarModelAPI.Instance.APIforUpdateCarModel(payload);
        }

    }
    
    

    /// <summary>
    /// Uses a fixed default car instead of the selection. It writes that car's name, description,
    /// image URL and year to GameSessionManager and PlayerPrefs, then sends its id to
    /// UpdateCarModelAPI as ContinueBtnClick does, without the internet guard or the loading
    /// screen.
    /// </summary>
    public void SkipNowBtnforCarScreen()
    {
        bool apply = true;
        
        string carIdDefault = "01234567-89ab-cdef-0123-456789abcde8";
        string carUrlDefault = "https://cdn.example/game/thumbnail/cars/6bc3462c-df9f-4f58-9927-f8e155c7db2b.png";
        string carNameDefault = "F1-75-V 0.4";
        string carDescriptionDefault = "Entry version tuned for smooth balance and predictable cornering.";
        int carVersionDefault = 2021;

        PlayerPrefs.SetString("SelectedCarName", carNameDefault);
        PlayerPrefs.Save();

        Debug.Log("PlayerId : " + GameSessionManager.Instance.userID);
        Debug.Log("FirstCarId : " + carIdDefault);

        // SYNC ALL SESSION VARIABLES FOR THE SKIP BRANCH
        GameSessionManager.Instance.selectedCarName = carNameDefault;
        GameSessionManager.Instance.selectedCarDescription = carDescriptionDefault;
        GameSessionManager.Instance.selectedCarImageUrl = carUrlDefault;
        GameSessionManager.Instance.selectedCarYear = carVersionDefault;

        // Set initial PlayerPrefs for Hanger UI elements
        PlayerPrefs.SetString("Selected_CarName", GameSessionManager.Instance.selectedCarName);
        PlayerPrefs.SetString("Selected_CarDescription", GameSessionManager.Instance.selectedCarDescription);
        PlayerPrefs.SetString("Selected_CarURL", GameSessionManager.Instance.selectedCarImageUrl);
  
        if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR" || GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
        {
            GameSessionManager.Instance.isCarsAndDriverListInitial = false;

            var payload = new UpdateCarModelAPIPayload
            {
                player_id = GameSessionManager.Instance.userID,
                car_id = carIdDefault,
                type = "default",
                kit = new CarKit(),
                tournament_id="",
                apply=apply,
            };

            UpdateCarModelAPI.Instance.APIforUpdateCarModel(payload);
        }
        else
        {
            var payload = new UpdateCarModelAPIPayload
            {
                player_id = GameSessionManager.Instance.userID,
                car_id = carIdDefault,
                type = "default",
                kit = new CarKit(),
                tournament_id="",
                apply=apply,
            };

            UpdateCarModelAPI.Instance.APIforUpdateCarModel(payload);
        }
    }

    /// <summary>
    /// Stores the displayed model name under PracticeCar and loads MainMenuScene.
    /// </summary>
    public void WindowModeButtonclcik()
    {
        PlayerPrefs.SetString("PracticeCar", carModelNameTxt.text);
        SceneManager.LoadScene("MainMenuScene");
    }

    // Callback function for updating car model using api

    public void UpdateCarModelAPICallBack()
    {
        // Success path of the save: hides both loading screens, disables Continue so the save
        // can't be sent again, unloads the current bundle before leaving, then routes through
        // OnNextClicked.
        loadingScreen.SetActive(false);
        continueBtn.GetComponent<Button>().interactable = false;
        UiManager.Instance.SetLoadingScreen(false);
        
        // Cleanly unload the dynamic AssetBundles to minimize memory footprint before leaving
        if (CarSelectionScreenManager.Instance != null)
        {
            CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        }

        OnNextClicked();
    }

    /// <summary>
    /// Failure path: hides the loading screens and shows updatedCarModelPopup with the message in
    /// the text of its first grandchild; while the popup is active, Update ignores the arrow keys.
    /// </summary>
    public void UpdateCarModelAPIFailedCallBack()
    {
        loadingScreen.SetActive(false);
        UiManager.Instance.SetLoadingScreen(false);
        updatedCarModelPopup.SetActive(true);
        updatedCarModelPopup.transform.GetChild(0).GetChild(0).GetComponent<TextMeshProUGUI>().text =
            "Match going to start cannot able to change car";
    }

    /// <summary>
    /// Scene-level back routing by GameSessionManager's fromUnityScreen and fromFlutterScreen
    /// values. The first match wins, and no match does nothing.
    /// </summary>
    public void BackButtonClicked()
    {
        if (GameSessionManager.Instance.fromUnityScreen == "Car Preview Screen")
        {
            GameSessionManager.Instance.fromUnityScreen = "";
            SceneManager.LoadScene("MainMenuScene");
        }
        else if (GameSessionManager.Instance.fromFlutterScreen == "Create Profile Screen")
        {
            SceneManager.LoadScene("DriverCustomize");
        }
        else if(GameSessionManager.Instance.fromFlutterScreen == "Dashboard Screen")
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
    }

    public void BAck()
    {
        SceneManager.LoadScene("MainMenuScene");
    }

    /// <summary>
    /// Same routing as BackButtonClicked, except that the profile case calls QuitApplication with
    /// Car Selected instead of loading DriverCustomize.
    /// </summary>
    public void SuccessPopupContinueBtnClicked()
    {
        if (GameSessionManager.Instance.fromUnityScreen == "Car Preview Screen")
        {
            GameSessionManager.Instance.fromUnityScreen = "";
            SceneManager.LoadScene("MainMenuScene");
        }
        else if (GameSessionManager.Instance.fromFlutterScreen == "Create Profile Screen")
        {
            CommunicationManager.Instance.QuitApplication("Car Selected");
        }
        else if(GameSessionManager.Instance.fromFlutterScreen == "Dashboard Screen")
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        }
    }

    /// <summary>
    /// Stops the running load and clears the preview car. ClearSpawnedCar already requests one
    /// memory cleanup, and the block below requests another.
    /// </summary>
    void OnDestroy()
    {
        if (currentLoadCoroutine != null)
        {
            StopCoroutine(currentLoadCoroutine);
        }

        // Also clean current texture materials before destroying to prevent lingering native references
        ClearSpawnedCar();

        if (gameObject.activeInHierarchy)
        {
            StartCoroutine(ForceMemoryCleanup());
        }
        else
        {
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }
    }

    /// <summary>
    /// Ends a load: clears isCarLoading, unlocks the next/previous buttons, hides the overlay after
    /// loadingOverlayHideDelay, re-enables the back button two frames later, and replays a queued
    /// selection a frame later. The method can be reached from more than one place during a load,
    /// and the pending check inside ProcessPendingRequestNextFrame makes a queued request replay
    /// once.
    /// </summary>
    private void OnLoadingFinished()
    {
        Debug.Log("OnLoadingFinished");
        isCarLoading = false;
        SetButtonsState(true);
        StartCoroutine(HideLoadingOverlayAfterDelay());
        
        // Enable back button after loading finishes
        StartCoroutine(EnableBackButtonNextFrame());
        
        // Check if there's a queued request to process after this one completes
        if (isLoadRequestPending)
        {
            Debug.Log($"✅ [RapidClick] Processing queued request for: {pendingCarModelName}");
            
            // Process the queued request next frame for safety
            StartCoroutine(ProcessPendingRequestNextFrame());
        }
    }

    private IEnumerator HideLoadingOverlayAfterDelay()
    {
        yield return new WaitForSeconds(loadingOverlayHideDelay);
        if (loadingOverlay != null)
            loadingOverlay.SetActive(false);
    }
    
    /// <summary>
    /// Replays the queued selection by copying the pending fields into the current state and the
    /// managers, as SelectModel does, then calls LoadCarModel directly, so SelectModel's same-car
    /// check and queueing are skipped. On this path the year is not parsed into selectedCarYear.
    /// </summary>
    private IEnumerator ProcessPendingRequestNextFrame()
    {
        yield return null; // Wait one frame
        
        // Checked again after the frame wait; the flag is cleared before loading, so a later
        // OnLoadingFinished does not replay the same request.
        if (isLoadRequestPending)
        {
            // Reset flag before processing the request
            isLoadRequestPending = false;
            
            // Apply the stored pending parameters
            currentBrandIndex = pendingBrandIndex;
            currentModelIndex = pendingModelIndex;
            car_ID = pendingCarId;
            currentLoadedCarId = pendingCarId;
            car_BrandName = pendingCarBrandName;
            car_ModelName = pendingCarModelName;
            car_ModelDescription = pendingCarModelDescription;

            carModelNameTxt.text = car_ModelName;
            carModelDescriptionTxt.text = car_ModelDescription;
            carModelTxt.text = pendingYear;

            CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
            CarSelectionScreenManager.Instance.carID = car_ID;
            // makeId is whatever the last list build left, not a value stored with the request.
            CarSelectionScreenManager.Instance.makeID = makeId;
            CarSelectionScreenManager.Instance.currentCarBrandName = car_BrandName;
            CarSelectionScreenManager.Instance.currentCarModelName = car_ModelName;
            GameSessionManager.Instance.selectedCarDescription = car_ModelDescription;
            
            // Sync pending bundle name for the calling scene
            CarSelectionScreenManager.Instance.selectedBundleName = pendingBundleName;

            PlayerPrefs.SetString("Selected_CarDescription", GameSessionManager.Instance.selectedCarDescription);
            
            // Update UI selection
            if (pendingSelectedUIItem != null)
            {
                // Ticks the item saved with the request; without one, the tick stays where it was.
                UpdateCarModelSelectionUI(pendingSelectedUIItem);
                currentSelectedUIItem = pendingSelectedUIItem;
                pendingSelectedUIItem = null;
            }
            
            LoadCarModel(currentBrandIndex, currentModelIndex, pendingBundleName);
            UpdateCarCollectionText();
        }
    }
    
    /// <summary>
    /// Waits two frames before turning the back button on. If no component is cached, it finds the
    /// button the way OnEnable does, and it logs a warning when none is found.
    /// </summary>
    private IEnumerator EnableBackButtonNextFrame()
    {
        yield return null;
        yield return null;
      

        if (backBtnComponent == null)
        {
            if (backBtn != null)
            {
                backBtnComponent = backBtn.GetComponent<Button>();
            }
            else
            {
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
            Debug.Log("Back button interactable set to TRUE");
        }
        else
        {
            Debug.LogWarning("Back button component still null - could not enable");
        }
    }
    
    /// <summary>
    /// Immediate version of EnableBackButtonNextFrame, without the frame wait or the scene search.
    /// </summary>
    public void EnableBackButton()
    {
        if (backBtnComponent == null && backBtn != null)
        {
            backBtnComponent = backBtn.GetComponent<Button>();
        }
        
        if (backBtnComponent != null)
        {
            backBtnComponent.interactable = true;
        }
    }

    /// <summary>
    /// Sets interactable on the Button components of the next and previous buttons; a missing
    /// object or component is skipped.
    /// </summary>
    private void SetButtonsState(bool interactable)
    {
        if (nextButton != null)
        {
            var btn = nextButton.GetComponent<UnityEngine.UI.Button>();
            if (btn) btn.interactable = interactable;
        }
        
        if (previousButton != null)
        {
            var btn = previousButton.GetComponent<UnityEngine.UI.Button>();
            if (btn) btn.interactable = interactable;
        }
        
    }
    
    /// <summary>
    /// Device quality folder name from DeviceQualityAdvisor, inserted into the Resources paths.
    /// </summary>
    private string GetResourceQualitySuffix()
    {
        return DeviceQualityAdvisor.GetGaragePolyFolder();
    }

    /// <summary>
    /// Routes after a successful save. Each known toCarOrDriverGarage source returns to its screen;
    /// any other source continues the first-run flow. A pending driver update opens the driver
    /// download screen with skip shown and back hidden. With no driver selected, new users go to
    /// the driver-download-complete screen and others to the dashboard. Completed onboarding goes
    /// to the dashboard; otherwise new users see the onboarding carousel.
    /// </summary>
    public void OnNextClicked()
    {
        cardriverDownloadingUIScript.carGarageCylinder.SetActive(false);
        if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGCAR")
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
           
            return;
        }

        if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENCAR")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
            }

            return;
        }

        if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENCAR")
        {
            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
            }
            return;
        }

        // Unlike TopBackButtonClick, this returns to the tournament listing under the register
        // popup whatever downloadAssetNavigationSource holds.
        if(GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
            return;
        }

        if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPCAR")
        {
            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
            return;
        }

        if(GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
        {
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
            return;
        }

        if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDCAR")
        {
            if (NavigationDirector.Instance != null)
            {
                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
            }

            BottomNavigationController bottomNavController = FindAnyObjectByType<BottomNavigationController>();
            if (bottomNavController != null)
            {
                bottomNavController.SetSelectedTab(GameSessionManager.Instance.previousTab);
            }
            return;
        }

        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            AppSessionManager.SetDriverDownloaded(false);
            cardriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(false);
            cardriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(true);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }
        else
        {

            if (!AppSessionManager.IsDriverSelected())
            {
                if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen
                        .driverAssetDownloadCompleteScreen);
                }
                else
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                }
               
                return;
            }

            // Driver already selected and onboarding done, go to the dashboard
            if (AppSessionManager.IsOnboardingCompleted())
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                return;
            }

            // Onboarding NOT completed - Go to carousel once
            if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
            {
                if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen
                        .OnboardingCarouselScreen))
                {
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen
                        .OnboardingCarouselScreen);
                }
            }
            else
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
            }
        }
    }

    /// <summary>
    /// Loads the DriverCustomize scene in place of this one.
    /// </summary>
    public void OnBackClicked()
    {
        SceneManager.LoadScene("DriverCustomize");
    }

    // =========================================================================
    // SCROLL FUNCTIONS
    // =========================================================================
    private void ScrollToSelectedCar(int index)
    {
        // The index is checked now and again after the frame wait, since the list can change in
        // between.
        if (carModelScrollRect == null || carModelListContent == null)
            return;

        if (index < 0 || index >= carModelListContent.childCount)
            return;

        StartCoroutine(ScrollToSelectedCarNextFrame(index));
    }

    /// <summary>
    /// Scrolls only as far as needed to bring the item fully into view. After a frame and a forced
    /// canvas update, so layout sizes are current, the item's edges are mapped into viewport space,
    /// and any overflow becomes a normalized step over the scroll range. Example: content 1000 wide
    /// and viewport 400 give a range of 600; an item 60 units past the right edge moves the
    /// position by 60/600 = 0.1, say from 0.5 to 0.6, clamped to 0..1.
    /// </summary>
    private IEnumerator ScrollToSelectedCarNextFrame(int index)
    {
        yield return null; // wait one frame

        if (index < 0 || index >= carModelListContent.childCount)
            yield break;

        RectTransform target = carModelListContent.GetChild(index) as RectTransform;
        RectTransform viewport = carModelScrollRect.viewport;

        if (target == null || viewport == null)
            yield break;

        Canvas.ForceUpdateCanvases();

        float contentWidth = carModelListContent.rect.width;
        float viewportWidth = viewport.rect.width;

        // Content that fits inside the viewport has nothing to scroll.
        if (contentWidth <= viewportWidth)
            yield break;

        // WORLD → LOCAL VIEWPORT SPACE
        Vector3[] corners = new Vector3[4];
        target.GetWorldCorners(corners);

        // GetWorldCorners fills bottom-left, top-left, top-right and bottom-right in that order,
        // so corners 0 and 2 give the item's left and right edges.
        float targetLeft  = viewport.InverseTransformPoint(corners[0]).x;
        float targetRight = viewport.InverseTransformPoint(corners[2]).x;

        float viewLeft  = viewport.rect.xMin;
        float viewRight = viewport.rect.xMax;

        float scrollRange = contentWidth - viewportWidth;
        if (scrollRange <= 0f)
            yield break;

        // MOVE ONLY IF NEEDED
        if (targetLeft < viewLeft)
        {
            // An item cut off on the left lowers the normalized position, which moves the content
            // right.
            float delta = (viewLeft - targetLeft) / scrollRange;
            carModelScrollRect.horizontalNormalizedPosition =
                Mathf.Clamp01(carModelScrollRect.horizontalNormalizedPosition - delta);
        }
        else if (targetRight > viewRight)
        {
            float delta = (targetRight - viewRight) / scrollRange;
            carModelScrollRect.horizontalNormalizedPosition =
                Mathf.Clamp01(carModelScrollRect.horizontalNormalizedPosition + delta);
        }
    }
}
