/*
 * Loads the player's dashboard from the v21 API, stores it in GameData, reconciles track data and
 * saves the contact details. It then decides whether to show an update popup or an
 * inactive-account popup before telling the dashboard UI it succeeded. APIforGetDashboardListing
 * sends an uncached GET for the current user. ResponseForAPIforGetTipsListing parses the reply
 * and, on a success code, runs CheckPlayerStatus, which compares the server's "windows" version
 * entry with Application.version through CompareVersion. IsPlayerStatusChecked is cleared at the
 * start of every call and set only after that check. Offline and failure states use a no-internet
 * loop and a timeout popup, both of which end by calling APIforGetDashboardListing again.
 */
using Best.HTTP;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using UnityEngine;

public class GetDashboardListingAPI : BaseApiManager
{
    private const string TAG = "[GetDashboardListingAPI]";

    public static GetDashboardListingAPI Instance { get; private set; }

    /// <summary>
    /// Reset to false on each call and set true only after a success reply has run
    /// CheckPlayerStatus; any failure leaves it false.
    /// </summary>
    public static bool IsPlayerStatusChecked { get; private set; }


    public DashBoardUIScript dashboardUIScript;

    private const string APP_VERSION_KEY = "APP_VERSION";


    void Awake()
    {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Drops a pending delayed internet recheck so it cannot run on a disabled component.
        CancelInvoke();

        // Clears all three shared UiManager callbacks so Retry presses no longer reach this
        // disabled component.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    // --------------------------------------------------------------------
    // API CALL
    // --------------------------------------------------------------------
    public void APIforGetDashboardListing()
    {
        IsPlayerStatusChecked = false;

        // The user ID goes straight into the path; for ID 42 the relative path is
        // "player/42/dashboard".
        string PlayerId = GameSessionManager.Instance.userID;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // When offline, this hides the dashboard's own loading screen, not UiManager's, and
            // wires the no-internet Retry to NoInternetConnectCallBack.
            dashboardUIScript.loadingScreen.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            dashboardUIScript.loadingScreen.SetActive(true);

            string url = GetApiUrl("v21/", "player/" + PlayerId + "/dashboard");
            Debug.Log("Url" + url);
            HTTPRequest request = HTTPRequest.CreateGet(url, ResponseForAPIforGetTipsListing);

            // Disables the client cache and sends standard no-cache headers, so each fetch returns
            // the server's current dashboard rather than a stored copy.
            request.DownloadSettings.DisableCache = true;
            request.SetHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetHeader("Pragma", "no-cache");
            request.SetHeader("Expires", "0");

            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception: {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // --------------------------------------------------------------------
    // API RESPONSE
    // --------------------------------------------------------------------
    private void ResponseForAPIforGetTipsListing(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"[GetDashboardListingAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log($"[GetDashboardListingAPI] Request Finished");

                // An HTTP failure here only hides the loader and returns; no popup or retry action
                // is set on this path.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"[GetDashboardListingAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetDashboardListingAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[GetDashboardListingAPI] Body ? {response.DataAsText}");

                    dashboardUIScript.loadingScreen.SetActive(false);
                    return;
                }

                Debug.Log($"[GetDashboardListingAPI] ? HTTP Success");
                Debug.Log($"[GetDashboardListingAPI] Raw Response ? {response.DataAsText}");

                JObject jsonObj = JObject.Parse(response.DataAsText);
                string responseCode = jsonObj["response_code"]?.ToString();

                Debug.Log($"[GetDashboardListingAPI] Response Code ? {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"[GetDashboardListingAPI] ?? API SUCCESS");

                    GameData.Instance.getDashboardListingDetails =
                        jsonObj.ToObject<GameData.GetDashboardListingDetails>();

                    // Track data is reconciled only when a DatabaseManager exists; the rest of the
                    // success path runs either way.
                    if (DatabaseManager.Instance != null)
                    {
                        DatabaseManager.Instance.ProcessTrackDataReconciliation(GameData.Instance.getDashboardListingDetails.data.track_data);
                    }

                    // Save email + phone from dashboard player data
                    var playerData = GameData.Instance.getDashboardListingDetails?.data?.player;
                    if (playerData != null)
                    {
                        // A null email or phone is saved as an empty string, which overwrites any
                        // earlier saved value.
                        PlayerPrefs.SetString("user_email", playerData.email ?? "");
                        PlayerPrefs.SetString("user_phone", playerData.phone ?? "");
                        PlayerPrefs.Save();
                    }

                    // The status check runs before the flag turns true and before
                    // DashboardAPICallBackSuccess, so the popup decision is already made when the
                    // dashboard is told it succeeded.
                    CheckPlayerStatus();
                    IsPlayerStatusChecked = true;
                    dashboardUIScript.DashboardAPICallBackSuccess();
                }
                else
                {
                    Debug.LogWarning($"[GetDashboardListingAPI] ? API Error Code ? {responseCode}");
                    dashboardUIScript.loadingScreen.SetActive(false);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError($"[GetDashboardListingAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"[GetDashboardListingAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"[GetDashboardListingAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError($"[GetDashboardListingAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    private void CheckPlayerStatus()
    {
        // Without dashboard data, neither update nor inactive-account popups are shown.
        var dashboardData = GameData.Instance.getDashboardListingDetails?.data;
        if (dashboardData == null)
            return;

        string currentStatus = dashboardData.player?.status;
        string currentPlatform = "";

        // The version entry is matched by platform name without regard to case, and this build
        // always looks for "windows".
        currentPlatform = "windows";

        // get saved App Version from Unity

        var versionList = dashboardData.version;
        var currentVersion = versionList?.FirstOrDefault(v =>
    v.platform.Equals(currentPlatform, StringComparison.OrdinalIgnoreCase)
);


        // With no entry for this platform, the method returns before any popup, including the
        // inactive-account one.
        if (currentVersion == null)
        {
            Debug.Log($"[GetDashboardListingAPI] No version found for platform : {currentPlatform}");
            return;
        }

        string serverVersionStr = currentVersion.version_number;
        string releaseMode = currentVersion.app_release_mode;

        // The local version is Application.version; an empty value stops the check with no popup.
        string savedVersionStr = Application.version;

        if (string.IsNullOrEmpty(savedVersionStr))
        {
            Debug.LogWarning($"[GetDashboardListingAPI] Saved app version not found in PlayerPrefs.");
            return;
        }

        bool needUpdate = CompareVersion(serverVersionStr, savedVersionStr);

        Debug.Log("Saved Version : " + savedVersionStr);
        Debug.Log("Server Version : " + serverVersionStr);
        Debug.Log($"Need Update : {needUpdate}");
        Debug.Log("Release Mode : " + releaseMode);
        Debug.Log("User Status : " + currentStatus);

        // Example: server "2.1", local "2.0", mode "force", status "inactive" opens only the force
        // popup. If nothing is newer, only an "inactive" status opens a popup.
        if (!needUpdate)
        {
            if (!string.IsNullOrEmpty(currentStatus) && currentStatus.Equals("inactive", StringComparison.OrdinalIgnoreCase))
            {
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.deleteAccountAlertPopup);
            }
            return;
        }

        // In soft mode an inactive account gets the delete-account alert instead of the soft
        // update popup; any mode other than soft or force shows nothing.
        if (releaseMode.Equals("soft", StringComparison.OrdinalIgnoreCase))
        {
            // Inactive access — bypass soft popup
            if (!string.IsNullOrEmpty(currentStatus) && currentStatus.Equals("inactive", StringComparison.OrdinalIgnoreCase))
            {
                NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.deleteAccountAlertPopup);
                return;
            }

            NavigationDirector.Instance.ShowSoftUpdatePopupOnce();
        }

        if (releaseMode.Equals("force", StringComparison.OrdinalIgnoreCase))
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.forceUpdatePopupForForce);
        }
    }



    /// <summary>
    /// Returns true only when the server version is strictly newer; an unparsable string on either
    /// side returns false, so no update popup is shown.
    /// </summary>
    private bool CompareVersion(string serverVersionStr, string savedVersionStr)
    {
        // Version.TryParse rejects a single component, so a value like "3" becomes "3.0" before
        // parsing.
        if (!string.IsNullOrEmpty(serverVersionStr) && !serverVersionStr.Contains("."))
        {
            serverVersionStr += ".0";
        }

        if (!string.IsNullOrEmpty(savedVersionStr) && !savedVersionStr.Contains("."))
        {
            savedVersionStr += ".0";
        }

        if (!Version.TryParse(serverVersionStr, out Version serverVersion))
        {
            Debug.LogError($"[GetDashboardListingAPI] Invalid server version format: {serverVersionStr}");
            return false;
        }

        if (!Version.TryParse(savedVersionStr, out Version savedVersion))
        {
            Debug.LogError($"[GetDashboardListingAPI] Invalid local version format: {savedVersionStr}");
            return false;
        }

        var safeServer = new Version(serverVersion.Major, serverVersion.Minor, Math.Max(0, serverVersion.Build), Math.Max(0, serverVersion.Revision));
        var safeSaved = new Version(savedVersion.Major, savedVersion.Minor, Math.Max(0, savedVersion.Build), Math.Max(0, savedVersion.Revision));

        return safeServer > safeSaved;

    }


    /// <summary>
    /// Hides the dashboard loader, then shows the timeout popup wired to this class's retry.
    /// </summary>
    void HandleNoResponse()
    {
        dashboardUIScript.loadingScreen.SetActive(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"[GetDashboardListingAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"[GetDashboardListingAPI] Retry Button Clicked");

        // Retry re-sends only when connectivity is back; otherwise the timeout screen is shown
        // again and the action stays registered.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[GetDashboardListingAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetDashboardListing();
        }
        else
        {
            Debug.LogWarning($"[GetDashboardListingAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"[GetDashboardListingAPI] NoInternetConnectCallBack triggered");

        // With the connection back, the dashboard is requested at once; otherwise the loader is
        // shown while a 0.4-second recheck runs.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[GetDashboardListingAPI] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDashboardListing();
        }
        else
        {
            Debug.LogWarning($"[GetDashboardListingAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);
            dashboardUIScript.loadingScreen.SetActive(true);

            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Delayed internet recheck
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log($"[GetDashboardListingAPI] Checking Internet after delay (0.4s)");
        // The callback is invoked by method name, so this string must keep matching
        // CheckInternetWithDelayCallBack.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Called after delay to verify internet again
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"[GetDashboardListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[GetDashboardListingAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDashboardListing();
        }
        else
        {
            // Still offline: the no-internet screen returns and the loader is hidden until the
            // next Retry press.
            Debug.LogWarning($"[GetDashboardListingAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            dashboardUIScript.loadingScreen.SetActive(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the live instance clears Instance, so a duplicate destroyed in Awake leaves it
        // intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }

}
