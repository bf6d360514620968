using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Drives the garage menus: brand list, model list, and the rim and sponsor pickers, copying each
/// choice into CarSelectionScreenManager.Instance.
/// </summary>
public class CarBrandSelectionScript : MonoBehaviour
{
    [Header("UI Prefabs")]
    public GameObject brandNameListPrefab;       // Prefab for a brand UI button
    public RectTransform brandNameListContent;   // Parent for brand buttons
    public GameObject carModelListPrefab;        // Prefab for a car model UI button
    public RectTransform carModelListContent;    // Parent for Car Model buttons
    public GameObject carWheelRingPrefab;        // Prefab for a wheel rim UI button
    public RectTransform carWheelRingcontent;    // Parent for Car Wheel Rim buttons
    public RectTransform carTextureContent;      // Parent for Car Texture buttons
    public GameObject carTextureItemPrefab;      // Prefab for a car texture UI button
    public RectTransform carSponserContent;      // Parent for Car Sponsor buttons
    public GameObject carSponserItemPrefab;      // Prefab for a car sponsor UI button
    public RectTransform carToolSelectionContent;// Parent for Car Tool Selection buttons

    public GameObject carBrandScreen;            // Parent for Car Brand Screen
    public GameObject carModelScreen;            // Parent for Car Model Screen
    public GameObject carToolSelectionPanel;     // Parent for Car Tool Selection Panel
    public GameObject carWheelRingListPanel;     // Parent for Car WheelRings Panel
    public GameObject carTextureListPanel;       // Parent for Car Textures Panel
    public GameObject carSponserListPanel;       // Parent for Car SponserLogo Panel

    public GameObject nextButton;         // Assign Next Button in the inspector
    public GameObject previousButton;     // Assign Previous Button in the inspector
    public GameObject backButton;
    public GameObject startRaceButton;
    public GameObject loadingScreen;

    [Header("Setup")]
    public GarageDatabase gameDB;                // The Data Source
    public Transform spawnPoint;                 // Where to spawn the car

    [Header("Runtime State")]
    public GameObject currentCarObject;

    public CarData currentCarData;

    private int currentBrandIndex = 0;          // Current brand selected
    private int currentModelIndex = 0;          // Current model selected
    private int currentCarwheelRimIndex = 0;    // Current wheelRim selected
    private int currentCarTextureIndex = 0;     // Current texture selected
    private int currentCarSponserIndex = 0;     // Current carSponserLogo selected
    private int currentCarColorIndex = 0;       // Current color selected

    public IxveTo.LevelSelect levelSelect;
    void Start()
    {
        LoadBrandListUI();
        ResetUIScreen();
    }
    #region CarBrandSelection
    /// <summary>
    /// Rebuilds one button per brand in database order, so a button's index is the brand's index in
    /// allBrands.
    /// </summary>
    private void LoadBrandListUI()
    {
        // Clear previous items
        foreach (Transform child in brandNameListContent)
            Destroy(child.gameObject);

        // Create a button for each brand
        for (int i = 0; i < gameDB.allBrands.Count; i++)
        {
            ManufacturerData brand = gameDB.allBrands[i];
            GameObject item = Instantiate(brandNameListPrefab, brandNameListContent);

            // The prefab layout is fixed: child 0 is the highlight, child 1 the logo Image, child
            // 2 the name label; the highlight helpers rely on child 0 too.
            item.transform.GetChild(1).GetComponent<Image>().sprite = brand.brandLogo;
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = brand.brandName;

            item.GetComponent<Button>().onClick.RemoveAllListeners();
            // Copied into a loop-local so each listener keeps its own index rather than sharing
            // the loop variable.
            int brandIndex = i; // Capture index for delegate
            item.GetComponent<Button>().onClick.AddListener(() => 
            { 
                SelectBrand(brandIndex);
                UpdateBrandSelectionUI(item);
            });
        }
    }
    // Function to handle highlight logic.
    void UpdateBrandSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all brand in the content panel (Only single brand activation).
        foreach (Transform item in brandNameListContent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active brand.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }
    /// <summary>
    /// Selecting a brand always restarts at its first model and opens the model screen.
    /// </summary>
    public void SelectBrand(int brandIndex)
    {
        Debug.Log("Selected Brand: " + gameDB.allBrands[brandIndex].brandName);
        currentBrandIndex = brandIndex;
        currentModelIndex = 0;
        CarSelectionScreenManager.Instance.currentCarBrand = currentBrandIndex;
        carModelScreen.SetActive(true);
        LoadCarModelListUI(brandIndex);
        backButton.SetActive(true);
        startRaceButton.SetActive(true);
    }
    #endregion

    #region Model Selection Screen
    /// <summary>
    /// Every model button shows the brand's name, not a per-model name; models are told apart by
    /// thumbnail.
    /// </summary>
    private void LoadCarModelListUI(int brandIndex)
    {
        // Clear previous items
        foreach (Transform child in carModelListContent)
            Destroy(child.gameObject);

        // Get the brand data
        List<CarData> carList = gameDB.allBrands[brandIndex].modelsList;
        var brand = gameDB.allBrands[brandIndex];

        // Create a button for each model
        for (int i = 0; i < carList.Count; i++)
        {
            int modelIndex = i; // Capture index for delegate

            GameObject modelItem = Instantiate(carModelListPrefab, carModelListContent);

            modelItem.transform.GetChild(1).GetComponent<Image>().sprite = carList[i].carThumbnail;
            modelItem.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = brand.brandName;
            // The button comes from a fresh Instantiate, so this clears only listeners carried
            // over from the prefab.
            modelItem.GetComponent<Button>().onClick.RemoveAllListeners();
            modelItem.GetComponent<Button>().onClick.AddListener(() => {
                SelectModel(brandIndex, modelIndex);
                UpdateCarModelSelectionUI(modelItem);
            });
        }
    }
    void UpdateCarModelSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all models in the content panel (Only single model activation).
        foreach (Transform item in carModelListContent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active model.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }
    public void SelectModel(int brandIndex, int modelIndex)
    {
        carToolSelectionPanel.SetActive(true);
        currentBrandIndex = brandIndex;
        currentModelIndex = modelIndex;
        CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
        LoadCarModel(currentBrandIndex, currentModelIndex);
    }
    #endregion

    #region 3D Car Model
    /// <summary>
    /// Destroys the displayed car and records the chosen CarData; nothing here spawns a new object,
    /// so currentCarObject is left referring to a destroyed object.
    /// </summary>
    private void LoadCarModel(int bIndex, int mIndex)
    {
        Debug.Log("BrandIndex: " + bIndex);
        Debug.Log("Modelindexz: " + mIndex);

        if (currentCarObject != null)
            Destroy(currentCarObject);

        currentCarData = gameDB.allBrands[bIndex].modelsList[mIndex];
        Debug.Log("PrfabInstantiateBefore: ");
    }
    /// <summary>
    /// Wraps forward: with 4 models, index 3 becomes 0.
    /// </summary>
    public void NextModel()
    {
        int totalModels = gameDB.allBrands[currentBrandIndex].modelsList.Count;

        currentModelIndex++;

        if (currentModelIndex >= totalModels)
            currentModelIndex = 0;
        // currentCarObject may be unset or already destroyed, so it is checked before use.
        if (currentCarObject != null)
        {
            CarSelectionScreenManager.Instance.currentCarName = currentCarObject.name;
            CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;
        }
        CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
        LoadCarModel(currentBrandIndex, currentModelIndex);
        BackBtnClick();
    }

    /// <summary>
    /// Wraps backward: with 4 models, index 0 becomes 3.
    /// </summary>
    public void PreviousModel()
    {
        int totalModels = gameDB.allBrands[currentBrandIndex].modelsList.Count;

        currentModelIndex--;

        if (currentModelIndex < 0)
            currentModelIndex = totalModels - 1;
        if (currentCarObject != null)
        {
            CarSelectionScreenManager.Instance.currentCarName = currentCarObject.name;
            CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;
        }
        CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
        LoadCarModel(currentBrandIndex, currentModelIndex);
        BackBtnClick();
    }
    #endregion

    /// <summary>
    /// currentCarSponserIndex is not cleared here; the shared manager's sponsor index is reset
    /// separately in ResetSelectedItem.
    /// </summary>
    public void ResetGarageScreen()
    {
        if (currentCarObject != null)
        {
            Destroy(currentCarObject);
            currentCarObject = null;
        }

        currentBrandIndex = 0;
        currentModelIndex = 0;
        currentCarwheelRimIndex = 0;
        currentCarTextureIndex = 0;
        currentCarColorIndex = 0;

        // Reset screen and backup action selection
        ResetUIScreen();
        ResetSelectedItem();
    }

    /// <summary>
    /// Returns to the brand screen with every tool panel and navigation button hidden; the model
    /// screen is left as it was.
    /// </summary>
    public void ResetUIScreen()
    {
        carBrandScreen.SetActive(true);
        nextButton.SetActive(false);
        previousButton.SetActive(false);
        backButton.SetActive(false);
        startRaceButton.SetActive(false);
        carToolSelectionPanel.SetActive(false);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);

    }

    public void ResetSelectedItem()
    {
        CarSelectionScreenManager.Instance.currentCarBrand = 0;
        CarSelectionScreenManager.Instance.currentCarModel = 0;
        CarSelectionScreenManager.Instance.selectedTextureIndex = 0;
        CarSelectionScreenManager.Instance.selectedWheelRimIndex = 0;
        CarSelectionScreenManager.Instance.selectedSponserIndex = 0;
    }
    /// <summary>
    /// Instantiated objects get a "(Clone)" suffix; removing it leaves a name usable to find the
    /// matching prefab.
    /// </summary>
    public void SelectCar()
    {
        string cleanName = currentCarObject != null ? currentCarObject.name.Replace("(Clone)", "").Trim() : CarSelectionScreenManager.Instance.currentCarName;
        CarSelectionScreenManager.Instance.currentCarObject = currentCarObject;
        CarSelectionScreenManager.Instance.currentCarName = cleanName;
        CarSelectionScreenManager.Instance.currentCarModel = currentModelIndex;
        CarSelectionScreenManager.Instance.selectedTextureIndex = currentCarTextureIndex;
        CarSelectionScreenManager.Instance.selectedSponserIndex = currentCarSponserIndex;
        CarSelectionScreenManager.Instance.selectedWheelRimIndex = currentCarwheelRimIndex;

        Debug.Log("SelectCar Model: " + CarSelectionScreenManager.Instance.currentCarModel);
        Debug.Log("SelectCar Cleaned Name: " + CarSelectionScreenManager.Instance.currentCarName);
        Debug.Log("SelectCar Texture: " + CarSelectionScreenManager.Instance.selectedTextureIndex);
        Debug.Log("SelectCar Sponser: " + CarSelectionScreenManager.Instance.selectedSponserIndex);
        Debug.Log("SelectCar WheelRims: " + CarSelectionScreenManager.Instance.selectedWheelRimIndex);
    }

    #region CarToolSelection
    /// <summary>
    /// Same highlight pattern as the brand list: child 0 of each tool button is its highlight.
    /// </summary>
    void UpdateCarToolSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all tools in the content panel (Only single tool activation).
        foreach (Transform item in carToolSelectionContent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active tool.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }

    #endregion

    #region CarWheelRimTool 

    /// <summary>
    /// Only one tool list is open at a time, so opening this one hides the other two.
    /// </summary>
    public void CarWheelRimSelectionBtn(GameObject selectedGameObject)
    {
        UpdateCarToolSelectionUI(selectedGameObject);
        carWheelRingListPanel.SetActive(true);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        LoadWheelRingListUI();
    }

    #region List
    /// <summary>
    /// Rims come from the shared database list, not per brand, and are labelled by index, e.g.
    /// "Rim_0".
    /// </summary>
    private void LoadWheelRingListUI()
    {
        // Clear previous items
        foreach (Transform child in carWheelRingcontent)
            Destroy(child.gameObject);

        // Create a button for each car wheelRim.
        for (int i = 0; i < gameDB.wheelRingList.Count; i++)
        {
            WheelRing rings = gameDB.wheelRingList[i];
            GameObject wheelRingPrefab = Instantiate(carWheelRingPrefab, carWheelRingcontent);

            wheelRingPrefab.transform.GetChild(1).GetComponent<Image>().sprite = rings.wheelRingThumbnail;
            wheelRingPrefab.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = "Rim_" + i;

            wheelRingPrefab.GetComponent<Button>().onClick.RemoveAllListeners();
            int brandIndex = i; // Capture index for delegate
            wheelRingPrefab.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectWheelRing(brandIndex);
                UpdateWheelRimsSelectionUI(wheelRingPrefab);
            });
        }
    }
    void UpdateWheelRimsSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all rims in the content panel (Only single rim activation).
        foreach (Transform item in carWheelRingcontent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active rim.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }

    #endregion

    /// <summary>
    /// Indexing the list throws for an out-of-range ringIndex before any state changes.
    /// </summary>
    public void SelectWheelRing(int ringIndex)
    {
        Debug.Log("WheelRingSelect");
        var selectedRing = gameDB.wheelRingList[ringIndex];
        Debug.Log("WheelRingSelect22");
        CarSelectionScreenManager.Instance.selectedWheelRimIndex = ringIndex;
        currentCarwheelRimIndex = ringIndex;
        // The choice is stored even when the car has no UpdateCarModelScript; only the visual
        // change is skipped.
        UpdateCarModelScript car = currentCarObject != null ? currentCarObject.GetComponent<UpdateCarModelScript>() : null;
        if (car != null)
        {
            car.SetWheelRing(ringIndex);
        }
    }
    #endregion

    #region CarTextureTool

    public void CarTextureSelectionBtn(GameObject selectedGameObject)
    {
        Debug.Log("TExturechoose");
        UpdateCarToolSelectionUI(selectedGameObject);
        carTextureListPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
        LoadTextureListUI();
    }

    #region List
    void LoadTextureListUI()
    {
    }

    void UpdateCarTextureSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all textures in the content panel (Only single texture activation).
        foreach (Transform item in carTextureContent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active texture.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }
    #endregion

    public void SelectCarTexture(int textureIndex)
    {
    }
    #endregion

    #region SponserTool
    public void CarSponserBtn(GameObject selectedGameObject)
    {
        UpdateCarToolSelectionUI(selectedGameObject);
        carSponserListPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        LoadCarSponserListUI();
    }

    #region List
    /// <summary>
    /// Sponsor thumbnails are Textures, so child 1 needs a RawImage instead of an Image.
    /// </summary>
    private void LoadCarSponserListUI()
    {
        // Clear previous items
        foreach (Transform child in carSponserContent)
            Destroy(child.gameObject);

        // Create a button for each sponsor logo
        for (int i = 0; i < gameDB.sponserLogoList.Count; i++)
        {
            int sponserIndex = i;
            SponserLogo sponserItems = gameDB.sponserLogoList[i];
            GameObject item = Instantiate(carSponserItemPrefab, carSponserContent);

            item.transform.GetChild(1).GetComponent<RawImage>().texture = sponserItems.sponserLogoThumbnail;
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text = "Sponsor_" + i;

            item.GetComponent<Button>().onClick.RemoveAllListeners();
            item.GetComponent<Button>().onClick.AddListener(() =>
            {
                SelectCarSponser(sponserIndex);
                UpdateCarSponserLogoSelectionUI(item);
            });
        }
    }
    void UpdateCarSponserLogoSelectionUI(GameObject selectedPrefab)
    {
        // Loop through all sponsor logos in the content panel (Only single logo activation).
        foreach (Transform item in carSponserContent)
        {
            GameObject brand = item.GetChild(0).gameObject;
            brand.SetActive(false); // Disable all highlights.
        }

        // Enable the highlight on the active logo.
        GameObject highlight = selectedPrefab.transform.GetChild(0).gameObject;
        highlight.SetActive(true);
    }

    #endregion

    /// <summary>
    /// The chosen index is stored in both places before the car object is touched.
    /// </summary>
    public void SelectCarSponser(int sponserIndex)
    {
        var selectedSponserIndex = gameDB.sponserLogoList[sponserIndex];
        CarSelectionScreenManager.Instance.selectedSponserIndex = sponserIndex;
        currentCarSponserIndex = sponserIndex;

        var car = currentCarObject.GetComponent<SponsorLogoPlacer>();

    }
    #endregion

    /// <summary>
    /// Shows the tool panel with every tool list closed; the model-step methods also call this to
    /// close an open list.
    /// </summary>
    public void BackBtnClick()
    {
        carToolSelectionPanel.SetActive(true);
        carWheelRingListPanel.SetActive(false);
        carTextureListPanel.SetActive(false);
        carSponserListPanel.SetActive(false);
    }
}
