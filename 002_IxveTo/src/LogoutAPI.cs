/*
 * Logs the user out on the server by posting the stored user id and device token as JSON. Only
 * after the server answers with a SUCCESS response code does it wipe local session state and send
 * the user to the login screen. APIforLogout builds and keeps the payload, checks the connection
 * and calls SendRequest, and ResponseForLogout then chooses between local logout and the timeout
 * popup. The retry callbacks call APIforLogout again, so each retry rebuilds the payload from
 * PlayerPrefs. When the request fails, nothing local is cleared except the cached profile details
 * dropped before sending.
 */
using System;
using System.Text;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using IxveTo;

public class LogoutAPI : BaseApiManager
{
    // Singleton instance
    public static LogoutAPI Instance { get; private set; }

    private const string logoutURL = "general/logout";
    private const string TAG = "[LogoutAPI]";
    /// <summary>
    /// Kept so SendRequest can serialize the last built payload; only APIforLogout sets it.
    /// </summary>
    private LogoutPayload _lastPayload;

    #region Lifecycle

    /// <summary>
    /// The first instance becomes Instance; later duplicates destroy their own GameObject.
    /// </summary>
    void Awake()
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

    #endregion

    #region Public Methods

    /// <summary>
    /// Calls logout API and clears all user session data.
    /// </summary>
    public void APIforLogout()
    {
        Debug.Log("[LogoutAPI] APIforLogout() called");

        // Prepare payload
        string userId = PlayerPrefs.GetString("user_id", "");
        // A missing user_id key is sent as an empty string, and a missing FCM_TOKEN key falls back
        // to the default given here.
        string fcmToken = PlayerPrefs.GetString("FCM_TOKEN", "65498465154wvevev");

        _lastPayload = new LogoutPayload
        {
            user_id = userId,
            device_token = fcmToken
        };

        // Early internet check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[LogoutAPI] No Internet");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            // When offline, no request is sent and the profile cache below is left untouched.
            return;
        }

        // Clear dashboard cache
        GameData.Instance.getPlayerProfileDetails = null;

        SendRequest();
    }

    #endregion

    #region Request / Response

    /// <summary>
    /// Reads _lastPayload, so APIforLogout must run first; it shows the loader and sends the
    /// payload as a JSON body to the v2 endpoint.
    /// </summary>
    public void SendRequest()
    {
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v2/", logoutURL);

            Debug.Log($"[LogoutAPI] Request URL → {url}");
            Debug.Log($"[LogoutAPI] Payload → user_id: {_lastPayload?.user_id}");

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForLogout);

            request.UploadSettings.UploadStream =
                new Best.HTTP.Request.Upload.JSonDataStream<LogoutPayload>(_lastPayload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Only errors from building or sending land here; they hide the loader but open no
            // retry popup.
            Debug.LogError($"{TAG} Exception → {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// The HTTP status is not checked here. A parseable body with a SUCCESS response_code logs out
    /// locally even under an HTTP error status, and every other outcome opens the timeout popup.
    /// </summary>
    private void ResponseForLogout(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                {
                    Debug.Log($"[LogoutAPI] Raw Response → {response.DataAsText}");

                    JObject json;
                    try
                    {
                        // Only JsonReaderException is caught; it goes straight to the timeout
                        // popup, and the break leaves this case.
                        json = JObject.Parse(response.DataAsText);
                    }
                    catch (JsonReaderException ex)
                    {
                        Debug.LogError($"{TAG} Invalid response body → {ex.Message}");
                        HandleNoResponse();
                        break;
                    }
                    // A body without response_code gives null, which is handled like any other
                    // non-SUCCESS code.
                    string responseCode = json["response_code"]?.ToString();

                    UiManager.Instance.SetLoadingScreen(false);

                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[LogoutAPI] Logout successful");
                        // Local state is cleared only on this path, after the server confirms the
                        // logout.
                        PerformLocalLogout();
                    }
                    else
                    {
                        HandleNoResponse();
                        Debug.LogWarning($"[LogoutAPI] API Error Code → {responseCode}");
                    }
                    break;
                }

            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} Request Error → {request.Exception}");
                UiManager.Instance.SetLoadingScreen(false);
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed → {request.State}");
                UiManager.Instance.SetLoadingScreen(false);
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[LogoutAPI] Request Aborted");
                UiManager.Instance.SetLoadingScreen(false);
                HandleNoResponse();
                break;
        }
    }

    #endregion

    #region Local Logout / Clear

    /// <summary>
    /// Clears the session in layers. Persistent session and PlayerPrefs keys come first, then the
    /// GameSessionManager fields and its own reset, then GameData, dashboard and search state,
    /// images and login UI, and finally navigation. GameData, the dashboard, ImageDownloader and
    /// the login screen are null-checked; GameSessionManager and NavigationDirector are used
    /// directly, so they must exist.
    /// </summary>
    private void PerformLocalLogout()
    {
        // Reset persistent session
        AppSessionManager.ResetSession();

        // Clear misc PlayerPrefs
        PlayerPrefs.DeleteKey("user_id");
        PlayerPrefs.DeleteKey("user_email");
        PlayerPrefs.DeleteKey("user_phone");
        // The download popup flag is reset to 0 rather than deleted.
        PlayerPrefs.SetInt("DownloadAssetPopup", 0);

        // Reset runtime session
        GameSessionManager.Instance.userID = string.Empty;
        GameSessionManager.Instance.tournamentID = string.Empty;
        GameSessionManager.Instance.matchID = string.Empty;
        GameSessionManager.Instance.stageID = string.Empty;
        GameSessionManager.Instance.toCarOrDriverGarage = string.Empty;

        GameSessionManager.Instance.ResetSession();

        // Reset GameData session
        if (GameData.Instance != null)
        {
            GameData.Instance.ResetUserSession();
        }

        DashBoardUIScript.ResetShowOncePopupFlagsForNewSession();

        // Clear Dashboard UI
        if (GetDashboardListingAPI.Instance != null &&
            GetDashboardListingAPI.Instance.dashboardUIScript != null)
        {
            GetDashboardListingAPI.Instance.dashboardUIScript.ClearPlayerDetailDisplay();
        }

        // Static flag set so the tournament dropdown is marked for reloading for the next user.
        TournamentSearchDropdownHandler.ShouldReloadTournamentDropdown = true;

        PlayerPrefs.DeleteKey("Selected_CarName");
        PlayerPrefs.DeleteKey("Selected_CarDescription");
        PlayerPrefs.DeleteKey("Selected_CarURL");
        PlayerPrefs.DeleteKey("Selected_DriverName");
        PlayerPrefs.DeleteKey("Selected_DriverURL");
        PlayerPrefs.DeleteKey("Selected_DriverDescription");
        PlayerPrefs.DeleteKey("Player_Name");
        PlayerPrefs.DeleteKey("Player_NickName");
        PlayerPrefs.DeleteKey("Player_DrivingStyle");
        PlayerPrefs.DeleteKey("Player_ProfileURL");
        PlayerPrefs.DeleteKey("TournamentSearchHistory");

        // Writes all the PlayerPrefs changes above to disk at once instead of waiting for Unity to
        // save on quit.
        PlayerPrefs.Save();

        // Reset ImageDownloader
        if (ImageDownloader.Instance != null)
        {
            ImageDownloader.Instance.ResetDownloader(true);
        }

        // Reset Login UI (local only)
        if (LoginScreenScript.instance != null)
        {
            LoginScreenScript.instance.ResetUI();
        }

        // Clearing the history before pushing the login screen leaves no back step to the
        // logged-out user's screens.
        NavigationDirector.Instance.ClearHistoryAndPush(
            NavigationDirector.UIScreen.loginScreen
        );

        // IMPORTANT:
        // No auto-login
        // No OTP
        // No scene load
        // User now manually goes back to Login
    }

    #endregion

    #region No Internet / Timeout Handling

    /// <summary>
    /// Every failure path ends here; the loader is hidden before the timeout popup is shown.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[LogoutAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When back online, hides the timeout screen with both flag values and calls APIforLogout,
    /// which rebuilds the payload and checks the connection again before sending.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[LogoutAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforLogout();
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Offline again means the popup is hidden, the loader shown and one recheck scheduled 0.4
    /// seconds later.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforLogout();
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke looks the method up by name, so renaming CheckInternetWithDelayCallBack breaks
        // the recheck without a compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Does not reschedule itself; if still offline, it shows the popup again and hides the loader,
    /// leaving the next try to the popup's button.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        // A connection that comes back during the delay hides the popup and resends the logout.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            APIforLogout();
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Clears Instance only when it is this object, so a duplicate destroyed in Awake leaves the
    /// live singleton alone.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
