/*
 * Sends the player's chosen driver to the profile endpoint as a multipart POST, then moves the UI
 * on according to the reply and to where the driver garage was opened from. APIforUpdateDriver
 * stores the driver id and image URL in fields, checks connectivity, and either shows the
 * no-internet screen or builds the form and sends it. ResponseForAPIforUpdateDriver switches on
 * the request state. A success code routes the screens and saves the onboarding flags. Failures go
 * through HandleNoResponse to the connection-timeout popup. Both the popup's retry and the
 * no-internet retries call APIforUpdateDriver again with the stored fields, so those fields must
 * hold the last request's values.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class UpdateDriverAPI : BaseApiManager
{
    private const string TAG = "[UpdateDriverAPI]";
    /// <summary>
    /// Relative endpoint path; GetApiUrl joins it with the "v1/" prefix to make the full URL.
    /// </summary>
    private string updateDriverListURL = "general/profile";
    /// <summary>
    /// driverID and DriverImageURL are written on every call to APIforUpdateDriver, so that the
    /// retry callbacks can resend the same request without the caller.
    /// </summary>
    private string driverID;
    private string DriverImageURL;
    /// <summary>
    /// Passed back into APIforUpdateDriver by the retry callbacks.
    /// </summary>
    private string Tournament_ID;
    /// <summary>
    /// Scene reference used only when the driver selection screen is not active; it owns the
    /// spawned driver preview and the two skip-now loading bars hidden after a reply.
    /// </summary>
    public CarDriverDownloadingUIScript carDriverDownloadingUISCript;
    public static UpdateDriverAPI Instance { get; private set; }

    /// <summary>
    /// Keeps the first instance as Instance; any later copy destroys its whole GameObject, so other
    /// components on that object go with it.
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
    public void APIforUpdateDriver( string driver_id, string driverImageURL, string tournamentID)
    {
        // The values are stored before the connectivity check, so a retry after an offline attempt
        // still has the driver to send.
        DriverImageURL = driverImageURL;
        driverID = driver_id;
        // When offline, the driver list overlay is hidden so that the no-internet screen is not
        // covered, and nothing is sent.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            if (DriverListUIScript.Instance != null)
            {
                DriverListUIScript.Instance.loadingScreen.SetActive(false);
            }
            UiManager.Instance.SetNoInternetScreen(true, true);
            // This assignment replaces any earlier action, so the no-internet screen's button
            // calls back into this manager until another caller assigns its own action.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log("[UpdateDriverAPI] ✅ Internet Available");
        Debug.Log($"[UpdateDriverAPI] user_id {GameSessionManager.Instance.userID} ");
        Debug.Log($"[UpdateDriverAPI] driver_id {driver_id} ");
        Debug.Log($"[UpdateDriverAPI] driver_image {driverImageURL} ");
        Debug.Log($"[UpdateDriverAPI] tournament_ID {tournamentID} ");

        // ================== FINAL API URL ==================
        string url = GetApiUrl("v1/", updateDriverListURL);

        // ================== HTTP REQUEST ==================
        try
        {
            // The request is only built here; ResponseForAPIforUpdateDriver runs when it ends in
            // any state, with the request and the response it produced.
            HTTPRequest request_s = new HTTPRequest(new Uri(url), HTTPMethods.Post, ResponseForAPIforUpdateDriver);
            MultipartFormDataStream form = new MultipartFormDataStream();

            // The user id comes from GameSessionManager and not from a parameter, so the session
            // must already hold it when this is called.
            form.AddField("user_id", GameSessionManager.Instance.userID);
            form.AddField("driver_id", driver_id);
            form.AddField("driver_image", driverImageURL);
            form.AddField("tournament_id", "");

            // The multipart form becomes the request body; it has to be attached before Send.
            request_s.UploadSettings.UploadStream = form;
            Debug.Log("[UpdateDriverAPI] Sending HTTP Request...");
            request_s.Send();

        }
        catch (Exception e)
        {
            // Reached if building the Uri or sending throws, for example on a malformed URL; only
            // the global loading screen is hidden here, and no retry popup is shown.
            Debug.LogError($"{TAG} ❌ Exception while sending request → {e}");
            // Safe reset
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIforUpdateDriver(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[UpdateDriverAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        // Only the five states listed below are handled; any other state ends the callback with no
        // change to the UI.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[UpdateDriverAPI] Request Finished");

                // Non-2xx replies come here; their body is checked for a MATCH_LOCKED code before
                // the overlay is hidden and the method returns.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[UpdateDriverAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                    Debug.LogWarning($"[UpdateDriverAPI] Message → {response.Message}");
                    Debug.LogWarning($"[UpdateDriverAPI] Body → {response.DataAsText}");

                    // 🔹 Handle MATCH_LOCKED specifically
                    if (!string.IsNullOrEmpty(response.DataAsText))
                    {
                        try
                        {
                            // An empty body skips parsing and shows no popup; the method then only
                            // hides the driver list overlay before returning.
                            var jsonResponse = JObject.Parse(response.DataAsText);
                            // On MATCH_LOCKED, the driver selection screen hands over to
                            // DriverListUIScript's failure callback, and any other screen runs the
                            // same routing as the success path. Any other code, and any parse
                            // error, shows the retry popup through HandleNoResponse.
                            if ((string)jsonResponse["response_code"] == "MATCH_LOCKED")
                            {
                                Debug.LogWarning("⛔ Match is LOCKED. Cannot update driver.");
                                {

                                    Debug.Log("[UpdateDriverAPI] ✅ API SUCCESS");

                                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                                    {


                                        Debug.Log("[UpdateDriverAPI] ✅ API SUCCESS");
                                        DriverListUIScript.Instance.UpdateDriverAPIFailedCallBack();
                                    }
                                    else
                                    {
                                        // Hides the spawned driver preview and the skip-now bar of
                                        // whichever download screen is showing.
                                        carDriverDownloadingUISCript.driverSpawnObject.SetActive(false);

                                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverDownloadingScreen))
                                        {
                                            carDriverDownloadingUISCript.skipNowLoadingBar_DriverScreen_1.SetActive(false);
                                        }
                                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverAssetDownloadCompleteScreen))
                                        {
                                            carDriverDownloadingUISCript.skipNowLoadingBar_DriverScreen_2.SetActive(false);

                                        }

                                        // Unlike the success path, this chain has no final else,
                                        // so a toCarOrDriverGarage value that matches none of
                                        // these leaves the current screen in place.
                                        if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER")
                                        {
                                            Debug.Log("SuccessOnboarding");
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
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER")
                                        {
                                            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
                                            {
                                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
                                            }
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER")
                                        {
                                            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
                                            {
                                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                                            }
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER")
                                        {
                                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
                                            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
                                        {
                                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER")
                                        {
                                            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
                                        }
                                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER")
                                        {
                                            if (NavigationDirector.Instance != null)
                                            {
                                                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
                                            }
                                            BottomNavigationController navController = FindAnyObjectByType<BottomNavigationController>();
                                            if (navController != null)
                                            {
                                                navController.SetSelectedTab(GameSessionManager.Instance.previousTab);
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                HandleNoResponse();
                            }
                        }
                        catch (Exception e)
                        {
                            Debug.LogError("JSON Parse Error: " + e.Message);
                            HandleNoResponse();
                        }
                    }

                    // Runs for both empty and parsed error bodies, so the list overlay is hidden
                    // even when a popup or routing happened above.
                    if (DriverListUIScript.Instance != null)
                    {
                        DriverListUIScript.Instance.loadingScreen.SetActive(false);
                    }
                    return;
                }

                // From here on the HTTP status was 2xx, and the outcome depends on the
                // response_code field in the JSON body.
                Debug.Log("[UpdateDriverAPI] ✅ HTTP Success");
                Debug.Log("[UpdateDriverAPI] Raw Response → " + response.DataAsText);

                JToken json = JObject.Parse(response.DataAsText);
                // A missing response_code field gives null, which does not equal SUCCESS, so such
                // a body takes the error path below.
                string responseCode = json["response_code"]?.ToString();

                Debug.Log("[UpdateDriverAPI] Response Code → " + responseCode);

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    // When the driver list is on screen, DriverListUIScript handles what follows.
                    // Otherwise the reply came from one of the download screens, and this manager
                    // does the routing.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverSelectionScreen))
                    {


                        Debug.Log("[UpdateDriverAPI] 🎉 API SUCCESS");
                        DriverListUIScript.Instance.UpdateDriverAPICallBack();
                    }
                    else
                    {
                        // The driver preview object is hidden whichever download screen is up;
                        // each skip-now bar is hidden only if its own screen is active.
                        carDriverDownloadingUISCript.driverSpawnObject.SetActive(false);

                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverDownloadingScreen))
                        {
                            carDriverDownloadingUISCript.skipNowLoadingBar_DriverScreen_1.SetActive(false);
                        }
                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverAssetDownloadCompleteScreen))
                        {
                            carDriverDownloadingUISCript.skipNowLoadingBar_DriverScreen_2.SetActive(false);

                        }

                        // toCarOrDriverGarage records which flow opened the driver garage, and
                        // each value below picks the screen to return to.
                        if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGDRIVER")
                        {
                            Debug.Log("SuccessOnboarding");
                            // With is_new_user equal to 1, the onboarding carousel is pushed only
                            // if it is not already active, so it is never stacked twice; any other
                            // value goes to the dashboard.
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
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENDRIVER")
                        {
                            // NavigateBackToScreen is tried first; when it returns false, the free
                            // play home screen is pushed instead.
                            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails))
                            {
                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
                            }
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENDRIVER")
                        {
                            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
                            {
                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                            }
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENDRIVER")
                        {
                            // The tournament listing is pushed first and the register popup is
                            // then opened.
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
                            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENDRIVER")
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPDRIVER")
                        {
                            // previousScreen must have been stored in GameSessionManager by the
                            // flow that opened the garage; it is pushed as is.
                            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDDRIVER")
                        {
                            if (NavigationDirector.Instance != null)
                            {
                                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
                            }
                            // FindAnyObjectByType searches the loaded scene; if no
                            // BottomNavigationController exists, the screen is still pushed but no
                            // tab is selected.
                            BottomNavigationController navController = FindAnyObjectByType<BottomNavigationController>();
                            if (navController != null)
                            {
                                navController.SetSelectedTab(GameSessionManager.Instance.previousTab);
                            }
                        }
                        else
                        {

                            // Fallback for any other toCarOrDriverGarage value.
                            // IsOnboardingCompleted is read here before the call below sets it, so
                            // it reflects the state from before this reply.
                            if (AppSessionManager.IsOnboardingCompleted())
                            {
                                Debug.Log("✅ Onboarding Already Completed");
                                Debug.Log("➡️ Moving To Dashboard Screen");

                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                            }
                            else
                            {


                                Debug.Log("🆕 First Time User");
                                Debug.Log("➡️ Moving To Onboarding Screen");

                                // Same choice as the onboarding branch: a new user (is_new_user
                                // equal to 1) gets the carousel once, and anyone else gets the
                                // dashboard.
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
                            }
                        }


                    }
                    // Both flags are saved on every SUCCESS reply, after the routing, whichever
                    // screen handled it.
                    AppSessionManager.SetDriverSelected(true);
                    AppSessionManager.SetOnboardingCompleted(true);
                    return;
                }

                // ❌ API ERROR RESPONSE
                Debug.LogWarning("[UpdateDriverAPI] ❌ API Error Code → " + responseCode);

                // Any response_code other than SUCCESS hides the list overlay and offers a retry
                // through the timeout popup.
                if (DriverListUIScript.Instance != null)
                {
                    DriverListUIScript.Instance.loadingScreen.SetActive(false);
                }
                HandleNoResponse();

                break;

            // Transport-level failures each log their state and then show the same retry popup.
            case HTTPRequestStates.Error:
                Debug.LogError("[UpdateDriverAPI] ❌ Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[UpdateDriverAPI] ❌ Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[UpdateDriverAPI] ❌ Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[UpdateDriverAPI] ❌ Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }



    /// <summary>
    /// Clears the driver list overlay first, so that the popup is not left behind a loading screen.
    /// </summary>
    void HandleNoResponse()
    {
        if (DriverListUIScript.Instance != null)
        {
            DriverListUIScript.Instance.loadingScreen.SetActive(false);
        }
        EnableNoResponsePopup();
    }
    public void EnableNoResponsePopup()

    {
        Debug.Log("[UpdateDriverAPI] Showing Connection Timeout Popup");
        // Shows the connection-timeout popup and points its retry action at this manager,
        // replacing any action stored before.
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Called from the timeout popup. It resends only when connectivity is back; otherwise it shows
    /// the popup again and waits for another press.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[UpdateDriverAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateDriverAPI] Internet Restored ➜ Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            // Resends using the driver id and image URL stored by the last call to
            // APIforUpdateDriver.
            APIforUpdateDriver(driverID, DriverImageURL, Tournament_ID); // reuse stored values
        }
        else
        {
            Debug.LogWarning("[UpdateDriverAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Called from the no-internet screen. If still offline, it hides that screen, shows the list
    /// overlay, and checks again after a short delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[UpdateDriverAPI] NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateDriverAPI] Internet Available ➜ Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUpdateDriver(driverID, DriverImageURL, Tournament_ID);
        }
        else
        {
            Debug.LogWarning("[UpdateDriverAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            if (DriverListUIScript.Instance != null)
            {
                DriverListUIScript.Instance.loadingScreen.SetActive(true);
            }
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[UpdateDriverAPI] Checking Internet after delay (0.4s)");
        // Invoke finds the method by its name string, so renaming CheckInternetWithDelayCallBack
        // would silently stop this check; the 0.4 s delay is counted in scaled game time.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[UpdateDriverAPI] Delay Callback");
        // When the connection comes back, this hides the no-internet screen and resends the
        // request with the stored values. The driver list overlay stays on until the response.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateDriverAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUpdateDriver(driverID, DriverImageURL, Tournament_ID);
        }
        else
        {
            // Still offline after the delay: the no-internet screen comes back and the list
            // overlay is hidden again, so the user can press retry once more.
            Debug.LogWarning("[UpdateDriverAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            if (DriverListUIScript.Instance != null)
            {
                DriverListUIScript.Instance.loadingScreen.SetActive(false);
            }
        }
    }

}
