/*
 * Sends a player's profile fields as a JSON POST and turns the reply into navigation or an error
 * message. APIUpdateProfileDetails first copies every argument into fields, so the no-internet and
 * timeout retry actions it registers on UiManager can replay the same call. When online it hands
 * off to Internal_PerformRequest, which builds an UpdateDriverPayload from those fields. On
 * success the response callback marks the profile as done in PlayerPrefs and AppSessionManager,
 * then pushes one of two screens depending on GameSessionManager's car-update flag. Missing,
 * unfinished or unparsable replies go through HandleNoResponse, which opens the timeout popup with
 * a retry.
 */
using System;
using UnityEngine;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using Best.HTTP;
using Best.HTTP.Request.Upload;

public class UpdateProfileAPI : BaseApiManager
{
    private const string TAG = "[UpdateProfileAPI]";

    /// <summary>
    /// Relative path; Internal_PerformRequest joins it to ApiManager.baseUrlv1 through GetApiUrl.
    /// </summary>
    private string getDriverListingURL = "general/v2/profile"; // General profile update endpoint (v2 corresponds to /v2/)

    /// <summary>
    /// This inspector reference is used only to show error messages; the loading bar and the update
    /// button are driven through the static CreateProfileController.Instance instead.
    /// </summary>
    public CreateProfileController CreateProfileController;
    
    // State caching for retry
    private string userID;
    /// <summary>
    /// Every call overwrites these fields, so a retry always resends the most recent arguments, not
    /// those of an earlier failed attempt.
    /// </summary>
    private string playerName;
    private string nickName;
    private string country;
    private string state;
    private string drivingStyle;
    private string driverImage;
    
    public static UpdateProfileAPI Instance { get; private set; }

    /// <summary>
    /// The first instance keeps the static slot; any later copy destroys its whole GameObject,
    /// including other components on it.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Calls the profile update API.
    /// API: POST v1/general/v2/profile
    /// Payload: user_id, player_name, nick_name, country, state, driving_style, avatar_url
    /// </summary>
    /// <param name="PlayerName">Display name of the player</param>
    /// <param name="NickName">Nick name of the player</param>
    /// <param name="DrivingStyle">Driving style ID string, e.g. "DS002"</param>
    /// <param name="DriverImage">Avatar URL</param>
    public void APIUpdateProfileDetails(string UserID, string PlayerName, string NickName, string DrivingStyle, string DriverImage, string Country = "", string State = "")
    {
        // Caching has to come before the connectivity check, because both retry actions read these
        // fields rather than the parameters.
        this.userID = UserID;
        this.playerName = PlayerName;
        this.nickName = NickName;
        this.country = Country;
        this.state = State;
        this.drivingStyle = DrivingStyle;
        this.driverImage = DriverImage;


        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The lambda reads the fields when it runs, so a later call with new values changes
            // what this pending retry sends.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIUpdateProfileDetails(userID, playerName, nickName, drivingStyle, driverImage, country, state);
            };
        }
        else
        {
            Internal_PerformRequest();
        }
    }

    private void Internal_PerformRequest()
    {
        print("APIUpdateprofile");

        try
        {
            // The bar is shown before the request is built; each response branch switches it off
            // again, either directly or through HandleNoResponse.
            CreateProfileController.Instance.OTPScreenLoadingBar(true);

            string url = BaseApiManager.GetApiUrl(ApiManager.baseUrlv1, getDriverListingURL);

            Debug.Log("url" + url);
            // The callback runs later with the request and its response; the response is null when
            // nothing came back.
            var request = HTTPRequest.CreatePost(
                url,
                ResponseForUpdateProfileDetails);

            // The body is built from the cached fields, so a first attempt and its retries send
            // identical data.
            UpdateDriverPayload payload = new UpdateDriverPayload();
            payload.user_id = userID;
            payload.player_name = playerName;
            payload.nick_name = nickName;
            payload.country = country;
            payload.state = state;
            payload.driving_style = drivingStyle;
            payload.avatar_url = driverImage;

                Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            // The upload stream must be set before Send so the payload becomes the request body.
            request.UploadSettings.UploadStream = new JSonDataStream<UpdateDriverPayload>(payload);
            
            request.Send();
        }
        catch (Exception e)
        {
            // A failure while building or sending only hides the loading bar; no retry popup is
            // shown on this path.
            Debug.Log(e.Message);
            CreateProfileController.Instance.OTPScreenLoadingBar(false);
        }
    }

    private void ResponseForUpdateProfileDetails(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response (timeout or connection failure) is routed to the retry popup before
        // DataAsText is touched.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"[UpdateProfileAPI] 📥 Raw Response Body: {response.DataAsText}");
        // Only a Finished request carries a body worth parsing; any other state goes straight to
        // HandleNoResponse.
        if (request.State == HTTPRequestStates.Finished)
        {
            try 
            {
                Debug.Log("response.IsSuccess" + response.IsSuccess);
                // Parse throws on a body that is not JSON, and the catch below turns that into the
                // retry popup.
                JObject jsonResponse = JObject.Parse(response.DataAsText);
                string responseCode = jsonResponse["response_code"]?.ToString();

                // Both the HTTP status and the body's response_code must agree: a 2xx status with
                // a non-success code takes the error branch, and so does a success code on a
                // non-2xx status.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    print("Response : " + response.DataAsText);
                    Debug.Log("enter" + jsonResponse);
                    print("HandleUpdateProfileAPISuccess");

                    CreateProfileController.Instance.OTPScreenLoadingBar(false);

                    Debug.Log("Profile update successful - determining next screen");

                    // Set user session state to completed profile
                    PlayerPrefs.SetInt("UserSessionState", (int)UserSessionState.completedProfileCreation);
                    // Save writes PlayerPrefs to disk so the completed state survives an app
                    // restart.
                    PlayerPrefs.Save();
                    Debug.Log("Create profile screen updated successfully");
        
                    // Profile completion is recorded in two places, PlayerPrefs and
                    // AppSessionManager, before any navigation happens.
                    AppSessionManager.SetProfileDone(true);
                    
                    // Check if vehicle and driver update is needed
                    bool isCarUpdateNeeded = GameSessionManager.Instance.isCarUpdateNeeded;
                    bool isDriverUpdateNeeded = GameSessionManager.Instance.isDriverUpdateNeeded;
                    
                    Debug.Log($"[UpdateProfileAPI] Navigation check - isCarUpdateNeeded: {isCarUpdateNeeded}, isDriverUpdateNeeded: {isDriverUpdateNeeded}");
                    
                    // When true, the download screen is pushed with its back button hidden and
                    // skip shown; when false, the download-complete screen is pushed instead.
                    if (isCarUpdateNeeded)
                    {
                        // Car update needed - navigate to car downloading screen
                        Debug.Log("[UpdateProfileAPI] Car update needed - navigating to car garage");
                 
                        // If no such object is in the scene the lookup returns null; the buttons
                        // are then left as they are and the screen is still pushed.
                        CarDriverDownloadingUIScript carDriverDownloadingUIScript = FindAnyObjectByType<CarDriverDownloadingUIScript>();
                        if (carDriverDownloadingUIScript != null)
                        {
                            carDriverDownloadingUIScript.backButtonForCarDownloadScreen_1.SetActive(false);
                            carDriverDownloadingUIScript.skipNowButtonforCarDownloadScreen_1.SetActive(true);
                
                        }
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carDownloadingScreen);
                    }
                    else
                    {
                        // Car already up to date - navigate to car garage confirmation
                        Debug.Log("[UpdateProfileAPI] Car already up to date - navigating to car garage confirmation");
                        NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carAssetDownloadCompleteScreen);
                    }
                }
                else
                {           
                    CreateProfileController.Instance.OTPScreenLoadingBar(false);
                    // The server's message is used only by the default case below, with a fixed
                    // fallback when the key is missing.
                    string message = jsonResponse["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"[UpdateProfileAPI] ❌ API Error: {responseCode}");

                    string finalErrorMessage = "";

                    // Known codes get fixed text; any other code, including null when
                    // response_code is absent, falls to default and shows the server message.
                    switch (responseCode)
                    {
                        case "MATCH_LOCKED":
                            finalErrorMessage = "Profile update is locked 30 minutes before the tournament starts.";
                            if (CreateProfileController.Instance != null)
                            {
                                CreateProfileController.Instance.DisableUpdateButton(true);
                            }
                            break;

                        case "USER_NOT_FOUND":
                            finalErrorMessage = "User not found. Please login again.";
                            // Every PlayerPrefs key is cleared, not only the session keys, before
                            // the Login scene loads; the error text is still passed to
                            // ShowErrorMessages afterwards.
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
                            break;

                        case "INPUT_VALIDATION_ERROR":
                            finalErrorMessage = "Invalid input. Please check your details.";
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            finalErrorMessage = "Server error. Please try again later.";
                            break;

                        default:
                            finalErrorMessage = message;
                            break;
                    }
                    // The field is null-checked here; when it is unset the error is only logged.
                    if (CreateProfileController != null)
                    {
                        CreateProfileController.ShowErrorMessages(finalErrorMessage);
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions thrown anywhere in either branch land here, not only parse errors,
                // for example a missing GameSessionManager, and they show the retry popup.
                Debug.LogError($"[UpdateProfileAPI] JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Shared by the null, unfinished and unparsable response paths; it clears both the profile
    /// loading bar and the global loading screen.
    /// </summary>
    private void HandleNoResponse()
    {
        CreateProfileController.Instance.OTPScreenLoadingBar(false);
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // Replaces any earlier retry action; it replays the call from the cached fields as they
        // are when the user taps retry.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIUpdateProfileDetails(userID, playerName, nickName, drivingStyle, driverImage, country, state);
        };
    }
}
