/*
 * Shows the summary of a player's onboarding choices and routes the buttons on that screen. Each
 * time the object is enabled, text fields are filled from GameSessionManager with "N/A" for
 * blanks, and driver, car and profile images are requested from their URLs. Finish and Enter lead
 * to the dashboard; the garage and driver buttons first check connectivity, record which
 * onboarding selection started the flow, then either open a downloading screen or open the
 * selection screen and request the list from the server.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OnboardingCompletedController : MonoBehaviour
{
    [Header("UI Text Fields")]
    public TextMeshProUGUI playerNameTxt;
    public TextMeshProUGUI nickNameTxt;
    public TextMeshProUGUI drivingStyleTxt;
    public TextMeshProUGUI driverName;
    public TextMeshProUGUI driverAge;
    public TextMeshProUGUI driverDescription;
    public TextMeshProUGUI carName;
    public TextMeshProUGUI carDescription;
    public TextMeshProUGUI carYear;

    public Sprite defaultProfileSprite; // Assign in Inspector
    public GameObject defaultProfileImageObject;

    [Header("UI Image Fields")]
    public Image carPreviewImage;
    public Image driverPreviewImage;
    public Image profileImage;

    public CarDriverDownloadingUIScript carDriverDownloadingUIScript;

    /// <summary>
    /// OnEnable runs on every activation by NavigationDirector, including returns through GoBack,
    /// so the summary reflects the latest selections.
    /// </summary>
    private void OnEnable()
    {
        DisplayOnboardingSummary();
    }

    private void Start()
    {
    }

    private void Update()
    {
        // Update only runs while this screen is active, so once the dashboard is pushed and this
        // screen is hidden, Enter no longer triggers here.
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
        {
            Debug.Log("[Onboarding] Enter pressed -> Enter Dashboard");
            OnFinishClicked();
        }
    }

    public void DisplayOnboardingSummary()
    {
        if (GameSessionManager.Instance == null)
        {
            return;
        }

        playerNameTxt.text = GetValidString(GameSessionManager.Instance.driverName);
        nickNameTxt.text = GetValidString(GameSessionManager.Instance.nickName);
        drivingStyleTxt.text = GetValidString(GameSessionManager.Instance.drivingStyle);

        driverName.text = GetValidString(GameSessionManager.Instance.selectedDriverName);
        // The number is converted to text first, so it is never blank and an unset value shows as
        // its number rather than "N/A".
        driverAge.text = GetValidString(GameSessionManager.Instance.selectedDriverAge.ToString());
        driverDescription.text = GetValidString(GameSessionManager.Instance.selectedDriverDescription);

        carName.text = GetValidString(GameSessionManager.Instance.selectedCarName);
        carDescription.text = GetValidString(GameSessionManager.Instance.selectedCarDescription);
        // Shown as the raw converted value without the "N/A" fallback.
        carYear.text = GameSessionManager.Instance.selectedCarYear.ToString();

        Debug.Log("Onboarding Summary Displayed: " + driverAge.text + ", " + carDescription.text + ", " + carYear.text);

        // Load driver image (if URL available)
        if (!string.IsNullOrEmpty(GameSessionManager.Instance.selectedDriverImageUrl))
        {
            ImageDownloader.Instance.DownloadImage(GameSessionManager.Instance.selectedDriverImageUrl, driverPreviewImage);
        }

        // Load car image (if URL available)
        if (!string.IsNullOrEmpty(GameSessionManager.Instance.selectedCarImageUrl))
        {
            ImageDownloader.Instance.DownloadImage(GameSessionManager.Instance.selectedCarImageUrl, carPreviewImage);
        }

        // Load profile image (if URL available)
        if (!string.IsNullOrEmpty(GameSessionManager.Instance.selectedDriverProfileUrl))
        {
            ImageDownloader.Instance.DownloadImage(GameSessionManager.Instance.selectedDriverProfileUrl, profileImage);
            // The placeholder object is hidden as soon as a download is requested, before the
            // image has arrived.
            defaultProfileImageObject.SetActive(false);
        }
        else
        {
            // No URL found, fallback to default profile image
            defaultProfileImageObject.SetActive(true);
        }
    }

    /// <summary>
    /// Null, empty or whitespace-only text becomes "N/A"; e.g. "  " shows "N/A", while "Max" is
    /// kept.
    /// </summary>
    private string GetValidString(string value)
    {
        return string.IsNullOrWhiteSpace(value) ? "N/A" : value;
    }

    public void OnFinishClicked()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
    }

    public void OnProfileClicked()
    {
        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.createProfileScreen);
    }
    public void OnGarageClicked()
    {
        // Passes this same method as the callback and stops here when the guard returns false.
        if (!UiManager.Instance.GuardInternetConnection(OnGarageClicked)) return;
        // Records that the garage was entered from onboarding for the car flow; the driver button
        // sets a matching marker.
        GameSessionManager.Instance.toCarOrDriverGarage = "ONBOARDINGCAR";
        carDriverDownloadingUIScript.driverSelectionButton.interactable = true;

        if (GameSessionManager.Instance.isCarUpdateNeeded )
        {
            Debug.Log("?? Car Not Downloaded");
            Debug.Log("?? FLOW : Opening Car Downloading Screen");

            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(false);

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
        }
        else
        {
            // Skips the push when the garage is already showing, so the same screen is not stacked
            // twice in the history.
            if(!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);
            
            // The loading bar is shown and the garage button disabled while the car list is
            // requested.
            carDriverDownloadingUIScript.garageScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.goToGarageButton.interactable = false;
            if (GetDefaultCarListAPI.Instance != null)
                {
                GetDefaultCarListAPI.Instance.APIforGetDefaultCarList();
                }
        }
    }

    public void OnDriverClicked()
    {
        if (!UiManager.Instance.GuardInternetConnection(OnDriverClicked)) return;
        GameSessionManager.Instance.toCarOrDriverGarage = "ONBOARDINGDRIVER";

        // When an update is needed, the downloading screen is shown with its back button and
        // without the skip options.
        if (GameSessionManager.Instance.isDriverUpdateNeeded )
        {
            Debug.Log("?? Driver Not Downloaded");
            Debug.Log("?? FLOW : Opening Driver Downloading Screen");

            carDriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(true);
            carDriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(false);
            carDriverDownloadingUIScript.skipNowLoadingBar_DriverScreen_1.SetActive(false);

            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
        }
        else
        {
            if (!NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);
            carDriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(true);
            carDriverDownloadingUIScript.driverSelectionButton.interactable = false;
            if (GetDriverListAPI.Instance != null)
            {
                GetDriverListAPI.Instance.APIforGetDriverList();
            }
        }
    }

    public void OnBackClicked()
    {
        NavigationDirector.Instance.GoBack();
    }
}
