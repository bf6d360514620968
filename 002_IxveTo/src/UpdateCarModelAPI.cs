/*
 * Asks the server to apply a chosen car model for the player, then picks the next screen from the
 * reply and from where the user entered the garage. APIforUpdateCarModel stores the payload,
 * checks connectivity and posts it as JSON. ResponseForAPIforUpdateCarModel reads response_code
 * from the body; on success it either hands control back to the showroom or routes the user
 * onward, and then marks the car as selected. Network failures and unexpected codes end in a
 * connection-timeout popup or the no-internet screen. Their retry actions on UiManager call back
 * into this class and resend the stored payload, with a 0.4 second recheck while the network is
 * still down.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using UnityEngine;
using UnityEngine.UI;
using PhotonPlayer = Photon.Realtime.Player;
using Newtonsoft.Json.Linq;

/// <summary>
/// Reached through Instance; Awake keeps a single live copy, which owns the retry actions it
/// registers on UiManager.
/// </summary>
public class UpdateCarModelAPI : BaseApiManager
{
    private const string TAG = "[UpdateCarModelAPI]";

    /// <summary>
    /// Last payload passed to APIforUpdateCarModel; every retry callback resends this value, so it
    /// is written before any retry action can be registered.
    /// </summary>
    private UpdateCarModelAPIPayload updateCarModelAPIPayload;

    /// <summary>
    /// Not assigned in this class; its skip loading bars, garage cylinder and driver-download
    /// buttons are switched when the reply arrives while the user is outside the garage.
    /// </summary>
    public CarDriverDownloadingUIScript cardriverDownloadingUIScript;

    /// <summary>
    /// Relative path that GetApiUrl combines with the v21 prefix in APIforUpdateCarModel.
    /// </summary>
    private string updateCarModelURL = "garage/player-apply-car";

    /* ================= Singleton ================= */

    public static UpdateCarModelAPI Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance; any later copy destroys its whole GameObject,
    /// leaving one handler per session.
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
    /// Stores the payload first so a retry can resend it. With no connection it hides the showroom
    /// loading screen, shows the no-internet screen and registers NoInternetConnectCallBack as that
    /// screen's retry action. Otherwise it posts the payload, and the reply arrives in
    /// ResponseForAPIforUpdateCarModel.
    /// </summary>
    public void APIforUpdateCarModel(UpdateCarModelAPIPayload payload)
    {
        updateCarModelAPIPayload = payload;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            if (CarShowroomUIScript.Instance != null)
            {
                CarShowroomUIScript.Instance.loadingScreen.SetActive(false);
            }
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
        }
        else
        {
            Debug.Log($"[UpdateCarModelAPI] ? Internet Available");
            try
            {

                // Builds the endpoint from the v21 prefix and the garage path; the customization
                // call uses v1 instead.
                string url = GetApiUrl("v21/", updateCarModelURL);

                // 🔍 LOG PAYLOAD (plain)
                string rawPayload = JsonUtility.ToJson(payload);

                Debug.Log($"[UpdateCarModelAPI] -> Sending Payload to {url}: {rawPayload}");

                string userId = GameSessionManager.Instance.userID;

                HTTPRequest req = HTTPRequest.CreatePost(
                    url,
                    ResponseForAPIforUpdateCarModel);

                // The request body is streamed as JSON from the payload object itself; rawPayload
                // above only feeds the log.
                req.UploadSettings.UploadStream = new JSonDataStream<UpdateCarModelAPIPayload>(payload);

                req.Send();
            }
            catch (Exception ex)
            {
                // Exceptions while building or sending only hide the showroom loading screen; this
                // path shows no popup and sets no retry action.
                Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");

                if (CarShowroomUIScript.Instance != null)
                {
                    CarShowroomUIScript.Instance.loadingScreen.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Runs when the request ends. Only Finished reads the body; Error, Aborted, ConnectionTimedOut
    /// and TimedOut each go to HandleNoResponse after logging, and any other state does nothing
    /// here.
    /// </summary>
    private void ResponseForAPIforUpdateCarModel(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[UpdateCarModelAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[UpdateCarModelAPI] Request Finished");

                // A reply with a failing status can still carry a JSON body with response_code, so
                // the body is inspected before the generic popup is chosen.
                if (!response.IsSuccess)
                {
                    // =========================
                    // ❌ HTTP ERROR
                    // =========================
                    Debug.LogWarning("[UpdateCarModelAPI] ? HTTP Failed");

                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[UpdateCarModelAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[UpdateCarModelAPI] Body ? {response.DataAsText}");

                    // 🔥 Try to extract error code from response body (even for HTTP errors like 400)
                    if (!string.IsNullOrEmpty(response.DataAsText))
                    {
                        try
                        {
                            var jObj = JObject.Parse(response.DataAsText);
                            string errorCode = jObj?["response_code"]?.ToString();

                            // MATCH_LOCKED means the car cannot be changed right now. In the
                            // garage, the showroom handles this through its failure callback. From
                            // any other screen, the skip bar of whichever car download screen is
                            // active is hidden, and the driver download screen is pushed.
                            if (errorCode == "MATCH_LOCKED")
                            {
                                if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                                {
                                    Debug.Log($"[UpdateCarModelAPI] ?? API SUCCESS");
                                    CarShowroomUIScript.Instance.UpdateCarModelAPIFailedCallBack();
                                }
                                else
                                {
                                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carDownloadingScreen))
                                    {
                                        cardriverDownloadingUIScript.skipNowLoadingBar_CarScreen_1.SetActive(false);
                                    }

                                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carAssetDownloadCompleteScreen))
                                    {
                                        cardriverDownloadingUIScript.skipNowLoadingBar_CarScreen_2.SetActive(false);
                                    }

                                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                                }
                                Debug.LogWarning("⛔ Match is LOCKED. Cannot update car.");
                            }
                            else
                            {
                                // Any other error code gets the generic timeout popup.
                                HandleNoResponse();
                            }
                        }
                        catch (Exception jsonEx)
                        {
                            // A body that is not valid JSON is treated like no response.
                            Debug.LogError("JSON Parse Error: " + jsonEx.Message);
                            HandleNoResponse();
                        }
                    }
                    

                    // Reached after every HTTP-failure branch, including an empty body where
                    // nothing above ran, so the showroom loading screen is hidden before
                    // returning.
                    if (CarShowroomUIScript.Instance != null)
                    {
                        CarShowroomUIScript.Instance.loadingScreen.SetActive(false);
                    }
                    return;
                }

                // =========================
                // ✅ HTTP SUCCESS
                // =========================
                Debug.Log("[UpdateCarModelAPI] ? HTTP Success");

                Debug.Log("[UpdateCarModelAPI] Raw Response ? " + response.DataAsText);

                // On a successful status the body is parsed as JSON, and response_code alone
                // decides the outcome.
                var json = JObject.Parse(response.DataAsText);
                string code = json["response_code"]?.ToString();

                Debug.Log("[UpdateCarModelAPI] Response Code ? " + code);

                if (code == APIResponseCode.SUCCESS)
                {
                    // In the garage the showroom callback completes the flow; elsewhere this
                    // method chooses the next screen itself.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carGaragescreen))
                    {
                        Debug.Log($"[UpdateCarModelAPI] ?? API SUCCESS");
                        CarShowroomUIScript.Instance.UpdateCarModelAPICallBack();
                    }
                    else
                    {
                        Debug.Log("User not in the car garage");
                        cardriverDownloadingUIScript.carGarageCylinder.SetActive(false);

                        // Each skip bar is hidden only when its own car download screen is the
                        // active one.
                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carDownloadingScreen))
                        {
                            cardriverDownloadingUIScript.skipNowLoadingBar_CarScreen_1.SetActive(false);
                        }

                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carAssetDownloadCompleteScreen))
                        {
                            cardriverDownloadingUIScript.skipNowLoadingBar_CarScreen_2.SetActive(false);
                        }

                        // toCarOrDriverGarage records where the user came from, and the first
                        // matching origin wins. isDriverUpdateNeeded and the driver and onboarding
                        // checks are reached only when no origin name matches. For example, with
                        // FREEPLAYTRACKSCREENCAR the code first tries to return to the track
                        // details screen; if NavigateBackToScreen returns false, it pushes the
                        // free-play home screen instead.
                        if (GameSessionManager.Instance.toCarOrDriverGarage == "ONBOARDINGCAR")
                        {
                            // New users (is_new_user == 1) get the onboarding carousel, pushed
                            // only if it is not already showing; everyone else goes to the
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
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "FREEPLAYTRACKSCREENCAR")
                        {
                            bool nav = NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.freeplayTrackDetails);

                            if (!nav)
                            {
                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.freePlayHomeScreen);
                            }
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "PROFILESCREENCAR")
                        {
                            // Returns to the profile screen when NavigateBackToScreen succeeds;
                            // otherwise pushes it.
                            if (!NavigationDirector.Instance.NavigateBackToScreen(NavigationDirector.UIScreen.profileScreen))
                            {
                                NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.profileScreen);
                            }
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "REGISTERTOURNAMENTSCREENCAR")
                        {
                            // Pushes the listing first, so that the register popup opens over it.
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.tournamentListingScreen);
                            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterPopup);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "MENUPOPUPCAR")
                        {
                            // Goes to whatever screen previousScreen holds.
                            NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "VIEWTOURNAMENTSCREENCAR")
                        {
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.viewResultScreen);
                        }
                        else if (GameSessionManager.Instance.toCarOrDriverGarage == "DASHBOARDCAR")
                        {
                            // Restores previousScreen, then reselects previousTab on the bottom
                            // navigation when a BottomNavigationController exists in the scene.
                            if (NavigationDirector.Instance != null)
                                NavigationDirector.Instance.PushScreen(GameSessionManager.Instance.previousScreen);

                            BottomNavigationController nav = UnityEngine.Object.FindAnyObjectByType<BottomNavigationController>();
                            if (nav != null)
                                nav.SetSelectedTab(GameSessionManager.Instance.previousTab);
                        }

                        else if (GameSessionManager.Instance.isDriverUpdateNeeded)
                        {
                            // Driver assets must be refreshed: the downloaded flag is cleared, the
                            // first driver download screen shows skip instead of back, and that
                            // screen is pushed.
                            AppSessionManager.SetDriverDownloaded(false);
                            cardriverDownloadingUIScript.backButtonForDriverDownloadScreen_1.SetActive(false);
                            cardriverDownloadingUIScript.skipNowButtonforDriverDownloadScreen_1.SetActive(true);
                            NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverDownloadingScreen);
                        }
                        else
                        {
                            // Without a selected driver, new users go to the driver asset screen
                            // and others to the dashboard. With one, completed onboarding leads to
                            // the dashboard; otherwise new users see the carousel and others the
                            // dashboard.
                            if (!AppSessionManager.IsDriverSelected())
                            {
                                if (GameData.Instance.playerRegistrationDetailscheck.data.is_new_user == 1)
                                {
                                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverAssetDownloadCompleteScreen);
                                }
                                else
                                {
                                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                                }
                            }
                            else
                            {
                                if (AppSessionManager.IsOnboardingCompleted())
                                {
                                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.dashBoardScreen);
                                }
                                else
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
                                }
                            }
                        }
                    }

                    // Set on every SUCCESS reply, whether the garage branch or the routing branch
                    // ran.
                    AppSessionManager.SetCarSelected(true);
                }
                else
                {
                    // A non-success response_code on a successful status hides the loading screen
                    // and shows the timeout popup.
                    Debug.LogWarning($"[UpdateCarModelAPI] ? API Error Code ? {code}");

                    CarShowroomUIScript.Instance.loadingScreen.SetActive(false);

                    HandleNoResponse();

                }
                break;

            // Transport failures all end in the same popup; the state is only logged.
            case HTTPRequestStates.Error:
                Debug.LogError("[UpdateCarModelAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[UpdateCarModelAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[UpdateCarModelAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[UpdateCarModelAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Shared failure path: hides the showroom loading screen, then shows the retry popup.
    /// </summary>
    private void HandleNoResponse()
    {
        CarShowroomUIScript.Instance.loadingScreen.SetActive(false);
        EnableNoResponsePopup();
    }


    /// <summary>
    /// Shows the timeout screen and registers ConnectionTimeoutRetryCallBack as its retry action,
    /// replacing whatever action was there.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[UpdateCarModelAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When a connection is available, this closes the timeout screen with both
    /// SetConnectionTimeoutScreen(false, …) calls and resends the stored payload. When offline, it
    /// shows the screen again so the user can press retry once more.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[UpdateCarModelAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCarModelAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);

            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforUpdateCarModel(updateCarModelAPIPayload);
        }
        else
        {
            Debug.LogWarning("[UpdateCarModelAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Retry action for the no-internet screen. When still offline it hides that screen, shows the
    /// showroom loading screen and checks again after 0.4 seconds. The user sees a short loading
    /// pause before the no-internet screen returns.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[UpdateCarModelAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCarModelAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforUpdateCarModel(updateCarModelAPIPayload);
        }
        else
        {
            Debug.LogWarning("[UpdateCarModelAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);

            if (CarShowroomUIScript.Instance != null)
            {
                CarShowroomUIScript.Instance.loadingScreen.SetActive(true);
            }
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke schedules the recheck on this component; CancelInvoke in OnDisable drops a check that
    /// is still pending.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[UpdateCarModelAPI] Checking Internet after delay (0.4s)");

        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Resends the stored payload when online. Otherwise it restores the no-internet screen and
    /// hides the loading screen that NoInternetConnectCallBack turned on.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[UpdateCarModelAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[UpdateCarModelAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIforUpdateCarModel(updateCarModelAPIPayload);
        }
        else
        {
            Debug.LogWarning("[UpdateCarModelAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);

            if (CarShowroomUIScript.Instance != null)
            {
                CarShowroomUIScript.Instance.loadingScreen.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Cancels any pending delayed recheck and clears both UiManager retry actions, whichever class
    /// set them, so the retry buttons no longer call into this component once it is disabled.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    

    /// <summary>
    /// Clears Instance only if this object holds it, so a duplicate destroyed in Awake leaves the
    /// live singleton in place.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Instance == this)
        {
            Instance = null;
        }
    }
}

    #region payload
/// <summary>
/// Each index names the chosen option for one kit part. CustomizeCarModelPayload wraps them with
/// the car id and is what UpdateCustomizedCarAPI serializes, so the field names id and car_kit
/// appear in the request as written.
/// </summary>
[System.Serializable]
    public class CarKitPayload
    {
        public int selectedTextureIndex;
        public int selectedSpoilerIndex;
        public int selectedTyreIndex;
        public int selectedRimsIndex;
    }

    [System.Serializable]
    public class CustomizeCarModelPayload
    {
        public string id;
        public CarKitPayload car_kit;
    }
#endregion
