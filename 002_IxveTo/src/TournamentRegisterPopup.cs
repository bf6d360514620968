/*
 * Drives the tournament registration popup. On enable it resets the scroll and error state and,
 * unless the session says the lists were already built, asks the list API to fetch cars and
 * drivers for the current user and tournament. When that data lands,
 * InitializeCarsAndDriversDetailsFromCallBack rebuilds both button lists from GameData, with the
 * user's current pick placed first. Tapping a car, a driver or a trailing button records the
 * choice and return context in GameSessionManager, closes the popup and routes to a download
 * screen or to the garage or driver screen. Confirm needs the rules toggle and a connection, then
 * calls the solo registration API, whose callbacks swap the loading popup for a result popup.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;

public class TournamentRegisterPopup : MonoBehaviour
{
    [HeaderAttribute("UI Refrence")]
    public Button backButton;
    public Button confirmRegisterButton;

    [Header("Cars Data Refrence")]
    public GameObject carListPrefab;
    public RectTransform carListContent;
    public GameObject goToGaragePrefabBtn;

    [Header("Drivers Data Refrence")]
    public GameObject driverListPrefab;
    public RectTransform driverListContent;
    public GameObject driverSelectionPrefabBtn;

    [Header("Terms & Conditions")]
    public Toggle privacyPolicyToggle;
    /// <summary>
    /// Whatever is assigned in the Inspector is replaced in Start by a scene search, and the garage
    /// and driver handlers dereference it.
    /// </summary>
    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;
    public ScrollRect overallScroll;
    public TextMeshProUGUI errorText;


    [Header("Popup")]
    public GameObject popupObject;

    public WebViewManager webViewManager;

    /// <summary>
    /// Copied from the session on enable so the garage and driver handlers can write it back before
    /// leaving this popup.
    /// </summary>
    string tourID = "";
    /// <summary>
    /// Only written by the list-item click closures, which then pass the value straight on to their
    /// handlers.
    /// </summary>
    string selectCar_Id = "", selectDriver_Id = "";


    void OnEnable()
    {
        // A vertical normalized position of 1 scrolls the view to the top.
        overallScroll.verticalNormalizedPosition = 1f;
        tourID = GameSessionManager.Instance.tournamentID;
        string userId = GameSessionManager.Instance.userID;
        privacyPolicyToggle.isOn = true;
        carListContent.anchoredPosition = Vector2.zero;
        driverListContent.anchoredPosition = Vector2.zero;
        errorText.gameObject.SetActive(false);
        errorText.text = "";
        overallScroll.content.anchoredPosition = new Vector2(
           overallScroll.content.anchoredPosition.x,
           0f
        );
        // Fetch/Reset Selected Car and Driver
        if (!GameSessionManager.Instance.isCarsAndDriverListInitial)
        {
            // Skipped once isCarsAndDriverListInitial is true. The garage and driver handlers set
            // it to true, and this class never sets it back to false, so reopening the popup after
            // leaving keeps the existing buttons instead of refetching.
            if (RegisterTournamentCarsAndDriversListAPI.Instance != null)
            {
                RegisterTournamentCarsAndDriversListAPI.Instance.APIForRegisterTournamentCarsAndDriversList(userId, tourID);
            }

        }
    }

    void Start()
    {

        carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
        // UI Setup
        if (backButton != null)
            backButton.onClick.AddListener(OnBackClicked);

        if (confirmRegisterButton != null)
            confirmRegisterButton.onClick.AddListener(OnConfirmClicked);

        // Set before the listener is added, so this assignment does not run OnToggleValueChanged.
        // OnEnable also forces it on each time the popup is shown.
        privacyPolicyToggle.isOn = true;
        // Toggle listener
        if (privacyPolicyToggle != null)
        {
            privacyPolicyToggle.onValueChanged.AddListener(OnToggleValueChanged);
        }
        confirmRegisterButton.interactable = true;

    }
    // TOGGLE STATE
    // ------------------------------------------------------------

    void OnToggleValueChanged(bool isOn)
    {
        // Only checking the box clears the error. Unchecking it shows nothing until Confirm is
        // pressed.
        if (isOn)
        {
            errorText.gameObject.SetActive(false);
            errorText.text = "";
        }

    }
    // ------------------------------------------------------------
    // BUTTON ACTIONS
    // ------------------------------------------------------------

    public void OnBackClicked()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
    }
    public void TournamentRulesLinkUrl(string url)
    {
        Application.OpenURL(url);
    }

    public void TournamentRegulationLinkUrl(string url)
    {
        Application.OpenURL(url);
    }

    void OnConfirmClicked()
    {
        // With the toggle off, registration stops here. The error is shown and the scroll content
        // jumps to a fixed y offset of 552.
        if (!privacyPolicyToggle.isOn)
        {
            errorText.gameObject.SetActive(true);
            errorText.text = "Please accept Tournament rules & Regulations.";
            overallScroll.content.anchoredPosition = new Vector2(overallScroll.content.anchoredPosition.x, 552f);
            return;
        }
        // This method is handed to the guard as the retry action. A false return means no
        // connection, and nothing below runs.
        if (!UiManager.Instance.GuardInternetConnection(OnConfirmClicked))
        {
            return;
        }
        errorText.gameObject.SetActive(false);
        errorText.text = "";
        // The popup closes before the request is sent. The outcome comes back through
        // RegisterTournamentSoloSuccessCallBack or RegisterTournamentSoloFailedCallBack. The
        // request reads the session's tournament ID rather than tourID.
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        Debug.Log("TournamentID" + GameSessionManager.Instance.tournamentID);
        // Call to Register API
        RegisterTournamentAPIForSolo.Instance.APIForRegisterTournamentforSolo(GameSessionManager.Instance.tournamentID);
    }
    /// <summary>
    /// Both callbacks close the tournamentRegisterLoading popup before opening the success or
    /// failure popup.
    /// </summary>
    public void RegisterTournamentSoloSuccessCallBack()
    {
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterLoading);
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterSuccess);
    }
    // ------------------------------------------------------------
    // INPUT VALUES FROM CALL BACK
    // ------------------------------------------------------------

    public void InitializeCarsAndDriversDetailsFromCallBack()
    {
        // UI POPULATION (No API calls, only local data)
        InitializeCarsDetails();
        InitializeDriversDetails();
        // The loading screen is hidden only after both lists are rebuilt from the cached data.
        UiManager.Instance.SetLoadingScreen(false);
    }
    public void InitializeCarsDetails()
    {
        // Reads the cached listing response, so the list API must have filled GameData before this
        // runs.
        GameData.RegisterTournamentCarsAndDriverListData data = GameData.Instance.registerTournamentCarsAndDriversListingDetails.data;

        string userCarId = data.user_car_id;
        // Clear previous car buttons
        for (int i = carListContent.childCount - 1; i >= 0; i--)
        {
            // Iterating from the last child down keeps the remaining indices valid while children
            // are removed.
            Destroy(carListContent.GetChild(i).gameObject);
        }

        // Create a mutable list from the original list
        List<GameData.RegisterTournamentCarsList> sortedCarList = new List<GameData.RegisterTournamentCarsList>(data.car_list);

        // Find user's selected car
        int selectedIndex = sortedCarList.FindIndex(x => x.id == userCarId);

        // Using > 0 leaves the order alone when the car is already first (0) or not found (-1).
        // For example, [A, B, C] with the user's car C at index 2 becomes [C, A, B].
        if (selectedIndex > 0)
        {
            // Move selected car to first position
            var selectedCar = sortedCarList[selectedIndex];
            sortedCarList.RemoveAt(selectedIndex);
            sortedCarList.Insert(0, selectedCar);
        }


        // Create new buttons
        for (int i = 0; i < sortedCarList.Count; i++)
        {
            // Per-iteration copies so that each click closure captures its own car ID.
            int idx = i;

            GameObject item = Instantiate(carListPrefab, carListContent);

            string carId = sortedCarList[idx].id;

            // Car Name
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text =
                sortedCarList[idx].name;

            // Car Year
            item.transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text =
                sortedCarList[idx].year;
            // The prefab layout is assumed by child index: 0 is the selected marker, 1 is the
            // thumbnail (its child 0 is hidden), 2 is the name, and 3 holds the year text.
            Image image = item.transform.GetChild(1).GetComponent<Image>();
            image.transform.GetChild(0).gameObject.SetActive(false);
            // With no thumbnail URL or no downloader, the image keeps whatever the prefab shows.
            if (!string.IsNullOrEmpty(sortedCarList[idx].thumbnail))
            {
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(sortedCarList[idx].thumbnail, image, null);
                }
            }
            // Only an item whose ID matches user_car_id shows the marker, and after the reorder
            // that item is first.
            bool isSelected = sortedCarList[idx].id == userCarId;
            item.transform.GetChild(0).gameObject.SetActive(isSelected);

            Button btn = item.GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            btn.onClick.AddListener(() =>
            {
                selectCar_Id = carId;
                GoToGarageBtnClick(selectCar_Id);
            });

        }
        // Last button "GO TO GARAGE"
        Button goToGarageBtn = Instantiate(goToGaragePrefabBtn, carListContent).GetComponent<Button>();
        // Created after the loop, so it always sits last. The empty car ID it passes tells the
        // garage flow that no specific car was tapped.
        goToGarageBtn.onClick.RemoveAllListeners();
        goToGarageBtn.onClick.AddListener(() =>
        {
            GoToGarageBtnClick("");
        });
    }



    public void GoToGarageBtnClick(string carID)
    {
        // The retry lambda captures carID so the same choice is replayed when the guard retries.
        if (!UiManager.Instance.GuardInternetConnection(() => GoToGarageBtnClick(carID)))
        {
            return;
        }
        // Setting the flag stops OnEnable from refetching when the popup is reopened on return.
        // The marker string and tournament ID tell the next screens where the user came from.
        GameSessionManager.Instance.isCarsAndDriverListInitial = true;
        GameSessionManager.Instance.selectedCarID = carID;
        GameSessionManager.Instance.toCarOrDriverGarage = "REGISTERTOURNAMENTSCREENCAR";
        GameSessionManager.Instance.tournamentID = tourID;
        // Open Garage Screen
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        // When cars need an update, the download screen opens with its back button shown and its
        // skip button hidden. Otherwise the garage opens.
        if (GameSessionManager.Instance.isCarUpdateNeeded)
        {
            Debug.Log("🔍 Car Not Downloaded");
            Debug.Log("🔍 FLOW : Opening Car Downloading Screen");
            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
        }
        else
        {

            // Pushing only when the garage screen is not already active avoids stacking a second
            // copy.
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
            }
            // The loading bar is shown and the garage button disabled before the default car list
            // request is sent.
            carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.goToGarageButton.interactable = false;
            if (GetDefaultCarListAPI.Instance != null)
            {
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
            }
        }

    }
    /// <summary>
    /// Builds the driver list the same way as the car list. The differences are that the name comes
    /// from driver_name, the integer age is shown as text, and the portrait color is reset to
    /// white.
    /// </summary>
    public void InitializeDriversDetails()
    {
        GameData.RegisterTournamentCarsAndDriverListData data = GameData.Instance.registerTournamentCarsAndDriversListingDetails.data;
        string userDriverId = data.user_driver_id;

        // Clear old buttons
        for (int i = driverListContent.childCount - 1; i >= 0; i--)
        {
            Destroy(driverListContent.GetChild(i).gameObject);
        }
        // Create a mutable list from the original list
        List<GameData.RegisterTournamentDriverssList> sortedDriverList = new List<GameData.RegisterTournamentDriverssList>(data.driver_list);

        // Find user's selected Driver
        int selectedIndex = sortedDriverList.FindIndex(x => x.id == userDriverId);

        // Same reordering as the cars: only an index above 0 moves the user's driver to the front.
        if (selectedIndex > 0)
        {
            // Move selected Driver to first position
            var selectedDriver = sortedDriverList[selectedIndex];
            sortedDriverList.RemoveAt(selectedIndex);
            sortedDriverList.Insert(0, selectedDriver);
        }

        // Create new dynamic buttons
        for (int i = 0; i < sortedDriverList.Count; i++)
        {
            int idx = i;
            GameObject item = Instantiate(driverListPrefab, driverListContent);

            string driverId = sortedDriverList[idx].id;

            // Set driver name
            item.transform.GetChild(2).GetComponent<TextMeshProUGUI>().text =
                sortedDriverList[idx].driver_name;

            // Set driver age
            item.transform.GetChild(3).GetChild(0).GetComponent<TextMeshProUGUI>().text =
                sortedDriverList[idx].age.ToString();
            Image image = item.transform.GetChild(1).GetComponent<Image>();
            // Resets any tint left on the prefab image before the preview downloads.
            image.color = Color.white;
            image.transform.GetChild(0).gameObject.SetActive(false);
            if (!string.IsNullOrEmpty(sortedDriverList[idx].preview_image))
            {
                if (ImageDownloader.Instance != null)
                {
                    ImageDownloader.Instance.DownloadImage(sortedDriverList[idx].preview_image, image, null);
                }
            }
            bool isSelected = sortedDriverList[idx].id == userDriverId;
            item.transform.GetChild(0).gameObject.SetActive(isSelected);

            // Button Click
            Button btn = item.GetComponent<Button>();
            btn.onClick.RemoveAllListeners();
            // The click stores the driver ID and passes it on, as the car items do.
            btn.onClick.AddListener(() => { selectDriver_Id = driverId; DriverSelectionBtnClick(selectDriver_Id); });
        }

        // Last "GO TO DRIVER SELECTION SCREEN" Button
        Button goToDriverBtn = Instantiate(driverSelectionPrefabBtn, driverListContent).GetComponent<Button>();
        goToDriverBtn.onClick.RemoveAllListeners();
        // The trailing button passes an empty driver ID, the same as the car list's last button.
        goToDriverBtn.onClick.AddListener(() => { DriverSelectionBtnClick(""); });
    }


    /// <summary>
    /// Mirrors GoToGarageBtnClick but uses the driver flag, the driver marker string, the driver
    /// screens and the driver list API.
    /// </summary>
    public void DriverSelectionBtnClick(string driverID)
    {
        if (!UiManager.Instance.GuardInternetConnection(() => DriverSelectionBtnClick(driverID)))
        {
            return;
        }
        // As with cars, this keeps OnEnable from refetching the lists when the popup is shown
        // again.
        GameSessionManager.Instance.isCarsAndDriverListInitial = true;
        GameSessionManager.Instance.toCarOrDriverGarage = "REGISTERTOURNAMENTSCREENDRIVER";
        GameSessionManager.Instance.tournamentID = tourID;
        GameSessionManager.Instance.selectedDriverID = driverID;
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
        // Screen navigation
        if (GameSessionManager.Instance.isDriverUpdateNeeded)
        {
            Debug.Log("🔍 Driver Not Downloaded");
            Debug.Log("🔍 FLOW : Opening Driver Downloading Screen");
            carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }
        else
        {
            // Pushes the driver selection screen only if it is not already active.
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
            {
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
            }
            // The loading bar is shown and the selection button disabled before the driver list
            // request is sent.
            carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.driverSelectionButton.interactable = false;
            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
        }

    }
    public void RegisterTournamentSoloFailedCallBack()
    {
        Debug.Log("FailedAPI");
        NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.tournamentRegisterLoading);
        NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterFailed);
    }
    /// <summary>
    /// Opens the cached tournament_rules URL in the system browser. An empty or null value only
    /// logs an error.
    /// </summary>
    public void OpenPopup()
    {
        errorText.gameObject.SetActive(false);
        errorText.text = "";
        GameData.RegisterTournamentCarsAndDriverListData data = GameData.Instance.registerTournamentCarsAndDriversListingDetails.data;
        if (!string.IsNullOrEmpty(data.tournament_rules))
        {
            LoadNewsAndUpdateWebView(data.tournament_rules);
        }
        else
        {
            Debug.LogError("Tournament Rules URL is empty or null.");
        }
    }

    public void LoadNewsAndUpdateWebView(string url)
    {

        // Empty or null URLs are ignored without any log.
        if (!string.IsNullOrEmpty(url))
        {
            Debug.Log("News URL = " + url);
            Application.OpenURL(url);
        }
    }
    /// <summary>
    /// Returns true only after the decoded HTML has been written to
    /// persistentDataPath/tournament_rules.html. Empty input, or any exception during the directory
    /// or file step, returns false.
    /// </summary>
    public bool WriteTournamentRulesHtml(string htmlContent)
    {
        try
        {
            if (string.IsNullOrEmpty(htmlContent))
            {
                Debug.LogWarning("Tournament rules HTML content is empty.");
                return false;
            }

            // File path in persistent data
            string filePath = System.IO.Path.Combine(
                Application.persistentDataPath,
                "tournament_rules.html"
            );

            // Ensure directory exists
            string directory = System.IO.Path.GetDirectoryName(filePath);
            // Guards against a missing persistent data directory before the file is written.
            if (!System.IO.Directory.Exists(directory))
            {
                System.IO.Directory.CreateDirectory(directory);
            }

            // Decode HTML
            string decoded = WebUtility.HtmlDecode(htmlContent);
            Debug.Log(decoded);

            // Write file
            System.IO.File.WriteAllText(filePath, decoded);

            Debug.Log(
                "Tournament rules HTML written successfully.\nPath: " + filePath
            );

            return true;
        }
        catch (System.Exception e)
        {
            Debug.LogError(
                $"Failed to write tournament_rules.html.\n{e}"
            );
            return false;
        }
    }




}
