/*
 * Drives the car customization screen. It takes the car and selection state that
 * CarSelectionScreenManager carries over from the previous screen. Start either reuses the car
 * object already held by that manager or builds one from an asset bundle or Resources, then
 * snapshots the selected indices as a baseline. Each tool button opens one list panel and rebuilds
 * its item buttons, and each click writes the chosen index back to the manager and applies it to
 * the car. Update compares the manager's indices with the baseline to show or hide the save
 * button. Saving sends either an update or an add request, and the callbacks then change scene.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using UnityEngine.SceneManagement;

public class CarCustomizeScreenScript : MonoBehaviour
{
    /// <summary>
    /// Singleton reference set in Awake and used by other scripts to reach this screen.
    /// </summary>
    public static CarCustomizeScreenScript Instance;
    /// <summary>
    /// Every list item prefab is expected to have child 0 as the selection marker, child 1 as the
    /// thumbnail (Image or RawImage) and child 2 as the TextMeshPro label.
    /// </summary>
    [Header("UI Prefabs")]
    public GameObject carWheelRingPrefab;
    public RectTransform carWheelRingcontent;
    public RectTransform carTextureContent;
    public GameObject carTextureItemPrefab;
    public RectTransform carSpoilercontent;
    public GameObject carSpoilerPrefab;
    public RectTransform carTyreContent;
    public GameObject carTyrePrefab;
    public RectTransform carSponserContent;
    public GameObject carSponserItemPrefab;
    public RectTransform carToolSelectionContent;
    public GameObject carToolSelectionPanel;
    public GameObject carWheelRingListPanel;
    public GameObject carTextureListPanel;
    public GameObject carSponserListPanel;
    public GameObject carSpoilerListPanel;
    public GameObject carTyreListPanel;
    public GameObject customizeSaveAndChangeBtn;
    public GameObject loadingScreen;

    [Header("Setup")]
    public GarageDatabase gameDB;
    public Transform spawnPoint;
    public GameObject currentCarObject;
    public CarData currentCarData;

    // Store active memory bundle reference safely
    private AssetBundle activeBundle;

    /// <summary>
    /// Local copies of the chosen indices. The shared copies on CarSelectionScreenManager are the
    /// ones that change detection and saving read.
    /// </summary>
    private int currentBrandIndex;
    private int currentModelIndex;
    private int currentCarwheelRimIndex;
    public int currentCarTextureIndex;
    private int currentCarSponserIndex;
    private int currentCarColorIndex;
    private int currentCarSpoilerIndex;
    private int currentCarTyreIndex;

    /// <summary>
    /// Selection indices taken in Start, before any user click. They are the baseline for
    /// CheckForCustomizationChanges and the indices applied to a freshly built car.
    /// </summary>
    private int originalTextureIndex;
    private int originalWheelRingIndex;
    private int originalSpoilerIndex;
    private int originalTyreIndex;
    private int originalSponsorIndex;

    /// <summary>
    /// Filled only in SaveAndChangeBtnClick, from the user car list entry at the manager's
    /// currentCarModel.
    /// </summary>
    public string existingUserCarModel_Id;
    /// <summary>
    /// Holds the save button state last set by Update, so SetActive runs only when the state flips.
    /// </summary>
    private bool hasUnsavedChanges = false;

    /// <summary>
    /// Kept the same length and order as currentCarData.textureNames, so an index from a texture
    /// button maps straight to its texture.
    /// </summary>
    private List<Texture2D> runtimeCarTextures = new List<Texture2D>();

    /// <summary>
    /// The first instance claims Instance. Any later instance destroys its own GameObject and
    /// returns before doing anything else.
    /// </summary>
    private void Awake() {
        if (Instance == null) {
            Instance = this;
        } else {
            Destroy(gameObject);
            return;
        }
    }

    /// <summary>
    /// Steps here run in a fixed order. The bundle must be known before a bundle reload, and the
    /// originals must be cached before InstantiateAndSetupCar applies them. currentCarData must be
    /// set before OpenTextureToolBySession reads its texture names.
    /// </summary>
    private void Start()
    {
        // 1. Resolve Session Bundle Pointer Safely
        if (GameSessionManager.Instance.isAssetBundleMode) {
            // The bundle stays owned by CarSelectionScreenManager and is released through its
            // UnloadCurrentBundle, never unloaded here.
            activeBundle = CarSelectionScreenManager.Instance.activeCarBundle;
        } else {
            activeBundle = null;
        }

        // 2. Setup Original States Cache
        originalTextureIndex = CarSelectionScreenManager.Instance.selectedTextureIndex;
        originalWheelRingIndex = CarSelectionScreenManager.Instance.selectedWheelRimIndex;
        originalSpoilerIndex = CarSelectionScreenManager.Instance.selectedSpoilerIndex;
        originalTyreIndex = CarSelectionScreenManager.Instance.selectedTyreIndex;
        originalSponsorIndex = CarSelectionScreenManager.Instance.selectedSponserIndex;

        // 3. Instantiate Car (Carry Over or Fresh Load)
        if (CarSelectionScreenManager.Instance.currentCarObject != null)
        {
            // The carried-over car is detached from its parent, moved onto the spawn point and
            // re-enabled. It keeps whatever customization it already shows.
            currentCarObject = CarSelectionScreenManager.Instance.currentCarObject;
            currentCarObject.transform.SetParent(null);
            currentCarObject.transform.position = spawnPoint.position;
            currentCarObject.transform.rotation = spawnPoint.rotation;
            currentCarObject.SetActive(true);
        }
        else
        {
            // No carried-over car exists, so one is built from the brand and the garage model
            // index resolved from the previous screen's list.
            int brandIdx = CarSelectionScreenManager.Instance.currentCarBrand;
            int modelIdx = GetGarageModelIndex();

            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                ReloadCarFromBundle(brandIdx, modelIdx);
            }
            else
            {
                ReloadCarFromResources(brandIdx, modelIdx);
            }
        }

        // 4. Update local container states
        currentBrandIndex = CarSelectionScreenManager.Instance.currentCarBrand;
        currentModelIndex = GetGarageModelIndex();
        
        // Any later code that reads currentCarData, such as the texture list, uses this database
        // entry.
        currentCarData = gameDB.allBrands[currentBrandIndex].modelsList[currentModelIndex];

        // 5. Setup User Interface Panels
        ResetUIScreen();
        OpenTextureToolBySession();
        
        // The button starts hidden. Update shows it once any shared selection index moves away
        // from the Start snapshot.
        hasUnsavedChanges = false;
        customizeSaveAndChangeBtn.SetActive(false);
    }

    /// <summary>
    /// Looks up the prefab in the session bundle by the model's carName. It returns without logging
    /// when there is no bundle or no asset of that name.
    /// </summary>
    private void ReloadCarFromBundle(int bIndex, int mIndex)
    {
        if (activeBundle == null) return;
        CarData data = gameDB.allBrands[bIndex].modelsList[mIndex];
        GameObject carPrefab = activeBundle.LoadAsset<GameObject>(data.carName);

        if (carPrefab != null) {
            InstantiateAndSetupCar(carPrefab, bIndex, mIndex, activeBundle);
        }
    }

    /// <summary>
    /// Builds a Resources path with a nested "&lt;group&gt;_Car" folder. For example,
    /// modelGroupFolder "A" and carName "B" give "Cars/A/A_Car/B".
    /// </summary>
    private void ReloadCarFromResources(int bIndex, int mIndex)
    {
        CarData data = gameDB.allBrands[bIndex].modelsList[mIndex];
        string innerFolder = data.modelGroupFolder + "_Car";
        string resourcePath = "Cars/" + data.modelGroupFolder + "/" + innerFolder + "/" + data.carName;
        
        GameObject carPrefab = Resources.Load<GameObject>(resourcePath);
        if (carPrefab != null) {
            InstantiateAndSetupCar(carPrefab, bIndex, mIndex, null);
        } else {
            Debug.LogError("Resource Prefab missing: " + resourcePath);
        }
    }

    /// <summary>
    /// Spawns the prefab at the spawn point and registers it with CarSelectionScreenManager so
    /// other screens can reuse it. It then applies the original indices. The sponsor index is not
    /// applied here.
    /// </summary>
    private void InstantiateAndSetupCar(GameObject prefab, int bIndex, int mIndex, AssetBundle bundle)
    {
        currentCarObject = Instantiate(prefab, spawnPoint.position, spawnPoint.rotation);
        CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;

        // Lock visual target instances directly inside the script parameters
        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        if (updater != null)
        {
            // The bundle is passed on (null in Resources mode) so the texture can come from the
            // same source as the car.
            updater.SetCarTexture(originalTextureIndex, bIndex, mIndex, bundle);
            updater.SetSpoiler(originalSpoilerIndex);
            updater.SetTyre(originalTyreIndex);
            updater.SetWheelRing(originalWheelRingIndex);
        }
    }

    // =====================================================================
    // SESSION MENUS RESTORATION SYSTEMS
    // =====================================================================

    private void OpenTextureToolBySession() {
        // Opens the texture list as the default tool, hides the four other list panels, rebuilds
        // the texture items and marks the current one.
        carToolSelectionPanel.SetActive(true);
        carTextureListPanel.SetActive(true);
        
        carWheelRingListPanel.SetActive(false);
        carSpoilerListPanel.SetActive(false);
        carTyreListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        
        LoadTextureListUI();
        HighlightTextureUI(CarSelectionScreenManager.Instance.selectedTextureIndex);
    }

    /// <summary>
    /// Turns on the marker (child 0) of the item whose child position equals selectedIndex and
    /// turns off every other marker. The index is compared with the child position, not with a
    /// texture name.
    /// </summary>
    private void HighlightTextureUI(int selectedIndex) {
        for (int i = 0; i < carTextureContent.childCount; i++) {
            Transform itemTransform = carTextureContent.GetChild(i);
            bool isSelected = (i == selectedIndex);
            itemTransform.GetChild(0).gameObject.SetActive(isSelected);
        }
    }

    /// <summary>
    /// Turns the manager's currentCarModel, which indexes the previous screen's list, into an index
    /// into gameDB modelsList for the current brand. It matches by carName. List&lt;T&gt;.FindIndex
    /// returns -1 when no name matches, and callers use the result directly as a list index.
    /// </summary>
    private int GetGarageModelIndex()
    {
        int brandIdx = CarSelectionScreenManager.Instance.currentCarBrand;
        if (CarSelectionScreenManager.Instance.fromScreen == "UserCarList") {
            int userCarIdx = CarSelectionScreenManager.Instance.currentCarModel;
            // For user cars, currentCarModel indexes GameData's user car list, and the car's name
            // is looked up there.
            GameData.UserCarListData userCar = GameData.Instance.getUserCarListDetails.data[userCarIdx];
            return gameDB.allBrands[brandIdx].modelsList.FindIndex(m => m.carName == userCar.car.name);
        } 
        else if (CarSelectionScreenManager.Instance.fromScreen == "DefaultCarList") {
            int defModelIdx = CarSelectionScreenManager.Instance.currentCarModel;
            // For default cars, only the first entry of the default list data is read.
            // currentCarBrand indexes its makes and currentCarModel indexes that make's cars.
            string modelName = GameData.Instance.getDefaultCarListDetails.data[0].makes[brandIdx].cars[defModelIdx].name;
            return gameDB.allBrands[brandIdx].modelsList.FindIndex(m => m.carName == modelName);
        }
        // For any other fromScreen value, currentCarModel is already taken as the garage model
        // index.
        return CarSelectionScreenManager.Instance.currentCarModel;
    }

    /// <summary>
    /// Polls every frame. The save button toggles only on a change. For example, if the original
    /// texture is 2 and the user picks 3, the button appears. Picking 2 again, with the other
    /// indices unchanged, hides it.
    /// </summary>
    private void Update()
    {
        bool modified = CheckForCustomizationChanges();
        if (modified != hasUnsavedChanges) {
            hasUnsavedChanges = modified;
            customizeSaveAndChangeBtn.SetActive(hasUnsavedChanges);
        }
    }

    /// <summary>
    /// Replaces the current car with a prefab loaded from "Cars/&lt;group&gt;/&lt;carName&gt;". It
    /// applies the manager's selected indices, using Resources only (null bundle), and registers
    /// the new object with the manager. It returns after logging if the prefab is missing, which
    /// leaves currentCarObject destroyed.
    /// </summary>
    private void LoadCarModel(int bIndex, int mIndex)
    {
        if (currentCarObject != null) Destroy(currentCarObject);

        currentCarData = gameDB.allBrands[bIndex].modelsList[mIndex];
        string modelGroup = currentCarData.modelGroupFolder;
        string carName = currentCarData.carName;
        string prefabPath = "Cars/" + modelGroup + "/" + carName;

        GameObject carPrefab = Resources.Load<GameObject>(prefabPath);
        if (carPrefab == null) {
            Debug.LogError("Prefab not found at: " + prefabPath);
            return;
        }

        Debug.Log("PrfabInstantiateBefore: ");
        currentCarObject = Instantiate(carPrefab, spawnPoint.position, spawnPoint.rotation);
        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        
        if (updater != null) {
            updater.SetCarTexture(CarSelectionScreenManager.Instance.selectedTextureIndex, bIndex, mIndex, null);
            updater.SetSpoiler(CarSelectionScreenManager.Instance.selectedSpoilerIndex);
            updater.SetTyre(CarSelectionScreenManager.Instance.selectedTyreIndex);
            updater.SetWheelRing(CarSelectionScreenManager.Instance.selectedWheelRimIndex);
        }

        CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;
    }

    /// <summary>
    /// True when any of the five shared indices (texture, rim, spoiler, tyre, sponsor) differs from
    /// its Start snapshot.
    /// </summary>
    private bool CheckForCustomizationChanges()
    {
        return (CarSelectionScreenManager.Instance.selectedTextureIndex != originalTextureIndex ||
                CarSelectionScreenManager.Instance.selectedWheelRimIndex != originalWheelRingIndex ||
                CarSelectionScreenManager.Instance.selectedSpoilerIndex != originalSpoilerIndex ||
                CarSelectionScreenManager.Instance.selectedTyreIndex != originalTyreIndex ||
                CarSelectionScreenManager.Instance.selectedSponserIndex != originalSponsorIndex);
    }

    /// <summary>
    /// Clears the marker on every tool button, then sets the marker on the clicked one.
    /// </summary>
    private void UpdateCarToolSelectionUI(GameObject selectedPrefab)
    {
        foreach (Transform item in carToolSelectionContent) {
            item.GetChild(0).gameObject.SetActive(false);
        }
        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    // =====================================================================
    // WHEEL RING LISTING HANDLERS
    // =====================================================================

    public void CarWheelRimSelectionBtn(GameObject selectedGameObject)
    {
        // Marks the rim tool, shows only the rim list panel and rebuilds its items.
        UpdateCarToolSelectionUI(selectedGameObject);
        carWheelRingListPanel.SetActive(true);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        carSpoilerListPanel.SetActive(false);
        carTyreListPanel.SetActive(false);
        LoadWheelRingListUI();
    }

    /// <summary>
    /// Destroys the previous rim items, then creates one button per gameDB wheelRingList entry,
    /// labelled "Rim_" plus its index, for example "Rim_0".
    /// </summary>
    void LoadWheelRingListUI()
    {
        foreach (Transform prefab in carWheelRingcontent) {
            Destroy(prefab.gameObject);
        }

        for (int i = 0; i < gameDB.wheelRingList.Count; i++)
        {
            WheelRing ring = gameDB.wheelRingList[i];
            GameObject wheelRingPrefab = Instantiate(carWheelRingPrefab, carWheelRingcontent);

            wheelRingPrefab.transform.GetChild(1).GetComponent<Image>().sprite = ring.wheelRingThumbnail;
            wheelRingPrefab.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = ("Rim_" + i);

            wheelRingPrefab.GetComponent<Button>().onClick.RemoveAllListeners();
            // The loop variable is copied per iteration so each click lambda captures its own
            // index instead of the shared counter's final value.
            int brandIndex = i; 
            wheelRingPrefab.GetComponent<Button>().onClick.AddListener(() => {
                SelectWheelRing(brandIndex); 
                UpdateWheelRimsSelectionUI(wheelRingPrefab);
            });
        }
    }

    /// <summary>
    /// Clears the marker on every rim item, then sets it on the clicked one.
    /// </summary>
    private void UpdateWheelRimsSelectionUI(GameObject selectedPrefab) {
        foreach (Transform item in carWheelRingcontent) {
            item.GetChild(0).gameObject.SetActive(false);
        }
        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// The list lookup throws for an index outside wheelRingList before any state changes. After
    /// that, the shared index, the local copy and the car's rim are all updated.
    /// </summary>
    public void SelectWheelRing(int ringIndex)
    {
        Debug.Log("WheelRingSelect");
        WheelRing selectedRing = gameDB.wheelRingList[ringIndex];
        Debug.Log("WheelRingSelect22");
        
        // Writing the shared index is what Update's change check and SaveAndChangeBtnClick read.
        CarSelectionScreenManager.Instance.selectedWheelRimIndex = ringIndex;
        currentCarwheelRimIndex = ringIndex; 

        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        if (updater != null) updater.SetWheelRing(ringIndex);
    }

    // =====================================================================
    // CAR TEXTURE LISTING HANDLERS (ASSET BUNDLE + RESOURCES FALLBACK)
    // =====================================================================

    public void CarTextureSelectionBtn(GameObject selectedGameObject)
    {
        // Marks the texture tool, shows only the texture list panel and rebuilds its items.
        Debug.Log("TExturechoose");
        UpdateCarToolSelectionUI(selectedGameObject);
        carTextureListPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        carSpoilerListPanel.SetActive(false);
        carTyreListPanel.SetActive(false);
        LoadTextureListUI();
    }

    /// <summary>
    /// The previous textures are released with Resources.UnloadAsset, and the old items are
    /// destroyed before the list is refilled from currentCarData.textureNames.
    /// </summary>
    void LoadTextureListUI()
    {
        // Clear out old strongly bound objects
        foreach (Texture2D oldText in runtimeCarTextures) {
            if (oldText != null) Resources.UnloadAsset(oldText);
        }
        foreach (Transform prefab in carTextureContent) {
            Destroy(prefab.gameObject);
        }
        runtimeCarTextures.Clear();

        // Loop safely through dynamic database container items
        for (int i = 0; i < currentCarData.textureNames.Count; i++)
        {
            // Each name is tried first in the session bundle (bundle mode only), then in Resources
            // under "Cars/<group>/Textures/<name>".
            string texName = currentCarData.textureNames[i];
            Texture2D tex = null;

            // BUNDLE CHECK PRIORITY 1
            if (GameSessionManager.Instance.isAssetBundleMode && activeBundle != null) {
                tex = activeBundle.LoadAsset<Texture2D>(texName);
            }

            // RESOURCES FALLBACK PRIORITY 2
            if (tex == null) {
                string resTexPath = "Cars/" + currentCarData.modelGroupFolder + "/Textures/" + texName;
                tex = Resources.Load<Texture2D>(resTexPath);
            }

            // A texture missing from both sources gets no button; a null entry keeps
            // runtimeCarTextures aligned with textureNames.
            if (tex == null) { runtimeCarTextures.Add(null); continue; } // Skip missing items gracefully

            // Example: for names [A, B, C] with B missing, the list becomes [A, null, C]. Buttons
            // exist only for indices 0 and 2, labelled "Body_0" and "Body_2", and the second
            // button calls SelectCarTexture(2).
            runtimeCarTextures.Add(tex);
            // The index is copied per iteration so each lambda captures its own value.
            int captureIndex = i;
            GameObject item = Instantiate(carTextureItemPrefab, carTextureContent);
            
            item.transform.GetChild(1).GetComponent<RawImage>().texture = tex; 
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = ("Body_" + i);
            
            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() => {
                SelectCarTexture(captureIndex);
                UpdateCarTextureSelectionUI(item);
            });
        }
    }

    /// <summary>
    /// Clears the marker on every texture item, then sets it on the clicked one.
    /// </summary>
    private void UpdateCarTextureSelectionUI(GameObject selectedPrefab)
    {
        foreach (Transform textItem in carTextureContent) {
            textItem.GetChild(0).gameObject.SetActive(false);
        }

        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Indices outside runtimeCarTextures are ignored without changing any state. Otherwise the
    /// texture already loaded for the list is handed to the car directly rather than being loaded
    /// again.
    /// </summary>
    public void SelectCarTexture(int textureIndex)
    {
        if (textureIndex < 0 || textureIndex >= runtimeCarTextures.Count) return;

        CarSelectionScreenManager.Instance.selectedTextureIndex = textureIndex;
        currentCarTextureIndex = textureIndex;
        
        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        
        // Feed cleanly tracked runtime texture onto model
        if (updater != null) updater.SetCarTextureDirect(runtimeCarTextures[textureIndex]);
    }

    // =====================================================================
    // CAR SPOILER LISTING HANDLERS
    // =====================================================================

    public void CarSpoilerSelectionBtn(GameObject selectedGameObject) {
        // Marks the spoiler tool, shows only the spoiler list panel and rebuilds its items.
        UpdateCarToolSelectionUI(selectedGameObject);
        carSpoilerListPanel.SetActive(true);
        carTyreListPanel.SetActive(false);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        LoadCarSpoilerListUI();
    }

    /// <summary>
    /// Destroys the previous spoiler items and creates one button per gameDB spoilerList entry,
    /// labelled "Spoiler_" plus its index.
    /// </summary>
    void LoadCarSpoilerListUI()
    {
        foreach (Transform prefab in carSpoilercontent) {
            Destroy(prefab.gameObject);
        }

        for (int i = 0; i < gameDB.spoilerList.Count; i++)
        {
            Spoilers spoiler = gameDB.spoilerList[i];
            GameObject spoilerPrefab = Instantiate(carSpoilerPrefab, carSpoilercontent);

            spoilerPrefab.transform.GetChild(1).GetComponent<Image>().sprite = spoiler.spoilersThumbnail;
            spoilerPrefab.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = ("Spoiler_" + i);

            spoilerPrefab.GetComponent<Button>().onClick.RemoveAllListeners();
            // The index is copied per iteration so each click lambda keeps its own value.
            int brandIndex = i; 
            spoilerPrefab.GetComponent<Button>().onClick.AddListener(() => {
                SelectSpoilerRing(brandIndex); 
                UpdateSpoilerSelectionUI(spoilerPrefab);
            });
        }
    }

    /// <summary>
    /// Clears the marker on every spoiler item, then sets it on the clicked one.
    /// </summary>
    private void UpdateSpoilerSelectionUI(GameObject selectedPrefab)
    {
        foreach (Transform item in carSpoilercontent) {
            item.GetChild(0).gameObject.SetActive(false);
        }
        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// The list lookup throws for an out-of-range index before any state changes. It then updates
    /// the shared and local spoiler index and applies the spoiler to the car.
    /// </summary>
    public void SelectSpoilerRing(int spoilerIndex)
    {
        Debug.Log("WheelRingSelect");
        Spoilers selectedSpoiler = gameDB.spoilerList[spoilerIndex];
        Debug.Log("WheelRingSelect22");
        
        CarSelectionScreenManager.Instance.selectedSpoilerIndex = spoilerIndex;
        currentCarSpoilerIndex = spoilerIndex; 

        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        if (updater != null) updater.SetSpoiler(spoilerIndex);
    }

    // =====================================================================
    // CAR TYRES LISTING HANDLERS
    // =====================================================================

    public void CarTyreSelectionBtn(GameObject selectedGameObject) {
        // Marks the tyre tool, shows only the tyre list panel and rebuilds its items.
        UpdateCarToolSelectionUI(selectedGameObject);
        carTyreListPanel.SetActive(true);
        carSpoilerListPanel.SetActive(false);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        LoadCarTyreListUI();
    }

    /// <summary>
    /// Destroys the previous tyre items and creates one button per gameDB tyreList entry, labelled
    /// "Tyre_" plus its index.
    /// </summary>
    void LoadCarTyreListUI()
    {
        foreach (Transform prefab in carTyreContent) {
            Destroy(prefab.gameObject);
        }

        for (int i = 0; i < gameDB.tyreList.Count; i++)
        {
            Tyre tyre = gameDB.tyreList[i];
            GameObject tyrePrefab = Instantiate(carTyrePrefab, carTyreContent);

            tyrePrefab.transform.GetChild(1).GetComponent<Image>().sprite = tyre.tyreThumbnail;
            tyrePrefab.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = ("Tyre_" + i);

            tyrePrefab.GetComponent<Button>().onClick.RemoveAllListeners();
            // The index is copied per iteration so each click lambda keeps its own value.
            int brandIndex = i; 
            tyrePrefab.GetComponent<Button>().onClick.AddListener(() => {
                SelectTyre(brandIndex); 
                UpdateTyreSelectionUI(tyrePrefab);
            });
        }
    }

    /// <summary>
    /// Clears the marker on every tyre item, then sets it on the clicked one.
    /// </summary>
    private void UpdateTyreSelectionUI(GameObject selectedPrefab)
    {
        foreach (Transform item in carTyreContent) {
            item.GetChild(0).gameObject.SetActive(false);
        }
        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// The list lookup throws for an out-of-range index before any state changes. It then updates
    /// the shared and local tyre index and applies the tyre to the car.
    /// </summary>
    public void SelectTyre(int tyreIndex)
    {
        Debug.Log("TyreSelect");
        Tyre selectedTyre = gameDB.tyreList[tyreIndex];
        Debug.Log("TyreSelect22");
        
        CarSelectionScreenManager.Instance.selectedTyreIndex = tyreIndex;
        currentCarTyreIndex = tyreIndex; 

        UpdateCarModelScript updater = currentCarObject.GetComponent<UpdateCarModelScript>();
        if (updater != null) updater.SetTyre(tyreIndex);
    }

    // =====================================================================
    // CAR SPONSER LOGO HANDLERS
    // =====================================================================

    public void CarSponserBtn(GameObject selectedGameObject) {
        // Marks the sponsor tool, shows only the sponsor list panel and rebuilds its items.
        UpdateCarToolSelectionUI(selectedGameObject);
        carSponserListPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSpoilerListPanel.SetActive(false);
        carTyreListPanel.SetActive(false);
        LoadCarSponserListUI();
    }

    /// <summary>
    /// Destroys the previous sponsor items and creates one button per gameDB sponserLogoList entry.
    /// The thumbnail goes into a RawImage and the label is "Sponsor_" plus its index.
    /// </summary>
    void LoadCarSponserListUI()
    {
        foreach (Transform prefab in carSponserContent) {
            Destroy(prefab.gameObject);
        }

        for (int i = 0; i < gameDB.sponserLogoList.Count; i++)
        {
            int sponserIndex = i;
            SponserLogo sponser = gameDB.sponserLogoList[i];
            GameObject item = Instantiate(carSponserItemPrefab, carSponserContent);

            item.transform.GetChild(1).GetComponent<RawImage>().texture = sponser.sponserLogoThumbnail;
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = ("Sponsor_" + i);

            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() => {
                SelectCarSponser(sponserIndex);
                UpdateCarSponserLogoSelectionUI(item);
            });
        }
    }

    /// <summary>
    /// Clears the marker on every sponsor item, then sets it on the clicked one.
    /// </summary>
    private void UpdateCarSponserLogoSelectionUI(GameObject selectedPrefab)
    {
        foreach (Transform item in carSponserContent) {
            item.GetChild(0).gameObject.SetActive(false);
        }
        selectedPrefab.transform.GetChild(0).gameObject.SetActive(true);
    }

    /// <summary>
    /// Unlike the other parts, the sponsor is applied through the car's SponsorLogoPlacer component
    /// rather than UpdateCarModelScript.
    /// </summary>
    public void SelectCarSponser(int sponserIndex)
    {
        SponserLogo selectedLogo = gameDB.sponserLogoList[sponserIndex];

        CarSelectionScreenManager.Instance.selectedSponserIndex = sponserIndex;
        currentCarSponserIndex = sponserIndex;
        
        var placer = currentCarObject.GetComponent<SponsorLogoPlacer>();
        if (placer != null) placer.SetSelectedSponsor(sponserIndex);
    }

    public void SaveAndChangeBtnClick() {
        // The guard gets this same method as its callback. Nothing is sent unless the guard
        // returns true.
        if (!UiManager.Instance.GuardInternetConnection(() => SaveAndChangeBtnClick())) {
            return; 
        }

        // A car already in the user's list is updated by its server id. Otherwise a new entry is
        // added with the player, make and car ids. Both requests carry the same four kit indices.
        if (CarSelectionScreenManager.Instance.isCarAddedInList)
        {
            // currentCarModel is used here as an index into GameData's user car list to find the
            // id.
            existingUserCarModel_Id = GameData.Instance.getUserCarListDetails.data[CarSelectionScreenManager.Instance.currentCarModel].id;
            Debug.Log("UPDATE car customization");
            Debug.Log("existingUserCarModel_Id" + existingUserCarModel_Id);
            Debug.Log("selectedSpoilerIndex" + CarSelectionScreenManager.Instance.selectedSpoilerIndex);
            Debug.Log("selectedTextureIndex" + CarSelectionScreenManager.Instance.selectedTextureIndex);
            Debug.Log("selectedTyreIndex" + CarSelectionScreenManager.Instance.selectedTyreIndex);

            // The payload carries the spoiler, texture, tyre and rim indices; the sponsor is not sent.
            CustomizeCarModelPayload customizeCarModelPayload = new CustomizeCarModelPayload
            {
                id = existingUserCarModel_Id,
                car_kit = new CarKitPayload
                {
                    selectedSpoilerIndex = CarSelectionScreenManager.Instance.selectedSpoilerIndex,
                    selectedTextureIndex = CarSelectionScreenManager.Instance.selectedTextureIndex,
                    selectedTyreIndex = CarSelectionScreenManager.Instance.selectedTyreIndex,
                    selectedRimsIndex = CarSelectionScreenManager.Instance.selectedWheelRimIndex
                }
            };

            UpdateCustomizedCarAPI.Instance.APIforUpdateCustomizedCar(customizeCarModelPayload);
        }
        else
        {
            Debug.Log("ADD new car");
            string user_Id = GameSessionManager.Instance.userID;

            Debug.Log("UPDATE car customization");
            Debug.Log("make_id" + CarSelectionScreenManager.Instance.makeID);
            Debug.Log("car_id" + CarSelectionScreenManager.Instance.carID);
            Debug.Log("selectedSpoilerIndex" + CarSelectionScreenManager.Instance.selectedSpoilerIndex);
            Debug.Log("selectedTextureIndex" + CarSelectionScreenManager.Instance.selectedTextureIndex);
            Debug.Log("selectedTyreIndex" + CarSelectionScreenManager.Instance.selectedTyreIndex);

            AddCarListPayload addCarListPayload = new AddCarListPayload
            {
                player_id = user_Id,
                make_id = CarSelectionScreenManager.Instance.makeID,
                car_id = CarSelectionScreenManager.Instance.carID,
                car_kit = new CarKiPayload
                {
                    selectedSpoilerIndex = CarSelectionScreenManager.Instance.selectedSpoilerIndex,
                    selectedTextureIndex = CarSelectionScreenManager.Instance.selectedTextureIndex,
                    selectedTyreIndex = CarSelectionScreenManager.Instance.selectedTyreIndex,
                    selectedRimsIndex = CarSelectionScreenManager.Instance.selectedWheelRimIndex
                }
            };
            AddCarListAPI.Instance.APIforAddCarList(addCarListPayload);
        }
    }

    /// <summary>
    /// After a successful update, the user car list is fetched again.
    /// </summary>
    public void UpdateCustomizeCarModelCallBack() {
        Debug.Log("UpdateCustomizeCarModelCallBackSuccessfully !");
        GetUserCarListAPI.Instance.APIforGetUserCarList();
    }

    /// <summary>
    /// Destroys the car and, in bundle mode, releases the bundle through the manager before
    /// switching to the car list scene. SceneManager.LoadScene completes on a later frame, so the
    /// lines after it still run on this screen.
    /// </summary>
    public void CustomizeCarListCallBack() {
        if (currentCarObject != null) {
            Destroy(currentCarObject);
            currentCarObject = null;
        }

        if (GameSessionManager.Instance.isAssetBundleMode) {
            CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        }

        GameData.Instance.toMyCarScreen = "FromDefaultCarScene";
        SceneManager.LoadScene("MyCarListScene");
        hasUnsavedChanges = false;
        customizeSaveAndChangeBtn.SetActive(false);
        UiManager.Instance.SetLoadingScreen(false);
    }

    /// <summary>
    /// Unused assets are unloaded and the shared selection is zeroed before leaving, so the next
    /// screen starts from brand 0, model 0 and index 0 for every part. The car is destroyed and the
    /// bundle released as on save.
    /// </summary>
    public void BackBtnClick()
    {
        Resources.UnloadUnusedAssets();
        ResetSelectedItem();

        if (currentCarObject != null) {
            Destroy(currentCarObject);
            currentCarObject = null;
        }

        if (GameSessionManager.Instance.isAssetBundleMode) {
            CarSelectionScreenManager.Instance.UnloadCurrentBundle();
        }

        // Users who came from their own car list return there. Any other source returns to the
        // showroom scene.
        if (CarSelectionScreenManager.Instance.fromScreen == "UserCarList") {
            GameData.Instance.toMyCarScreen = "FromDefaultCarScene";
            SceneManager.LoadScene("MyCarListScene");
        } else {
            SceneManager.LoadScene("CarShowRoomScene");
        }
    }

    /// <summary>
    /// Destroys the car, frees unused assets and resets the local indices, the panels and the
    /// shared selection, in that order.
    /// </summary>
    public void ResetGarageScreen()
    {
        if (currentCarObject != null) {
            Destroy(currentCarObject);
            currentCarObject = null;
        }
        Resources.UnloadUnusedAssets();

        ResetLocalIndices();
        ResetUIScreen();
        ResetSelectedItem();
    }

    /// <summary>
    /// Sets the brand, model, rim, texture, spoiler, tyre and color copies to 0. The sponsor copy
    /// is not touched.
    /// </summary>
    public void ResetLocalIndices() {
        currentBrandIndex = 0;
        currentModelIndex = 0;
        currentCarwheelRimIndex = 0;
        currentCarTextureIndex = 0;
        currentCarSpoilerIndex = 0;
        currentCarTyreIndex = 0;
        currentCarColorIndex = 0;
    }

    /// <summary>
    /// Leaves only the tool selection panel visible and hides all five list panels.
    /// </summary>
    public void ResetUIScreen()
    {
        carToolSelectionPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        carSpoilerListPanel.SetActive(false);
        carTyreListPanel.SetActive(false);
    }

    /// <summary>
    /// Zeroes the manager's brand, model and five selection indices. That state is shared with the
    /// other screens.
    /// </summary>
    public void ResetSelectedItem() {
        CarSelectionScreenManager.Instance.currentCarBrand = 0;
        CarSelectionScreenManager.Instance.currentCarModel = 0;
        CarSelectionScreenManager.Instance.selectedTextureIndex = 0;
        CarSelectionScreenManager.Instance.selectedWheelRimIndex = 0;
        CarSelectionScreenManager.Instance.selectedSponserIndex = 0;
        CarSelectionScreenManager.Instance.selectedTyreIndex = 0;
        CarSelectionScreenManager.Instance.selectedSpoilerIndex = 0;
    }

    /// <summary>
    /// Releases the textures this screen loaded for its list, then asks Unity to unload any assets
    /// left unreferenced.
    /// </summary>
    private void OnDestroy()
    {
        foreach (Texture2D oldText in runtimeCarTextures) {
            if (oldText != null) Resources.UnloadAsset(oldText);
        }
        runtimeCarTextures.Clear();
        Resources.UnloadUnusedAssets();
    }
}
