/*
 * Fetches a player profile with a GET to the v2 profile endpoint, stores the parsed reply in
 * GameData.Instance.getPlayerProfileDetails, and refreshes whichever profile screens are open.
 * APIforGetProfileDetails checks connectivity, remembers the requested id in lastPlayerId, and
 * sends the request. OnRequestFinished then either updates the screens or sends every failure
 * through HandleNoResponse to the connection-timeout popup. The no-internet screen and the timeout
 * popup call back into this component through action fields on UiManager, and each retry path
 * sends the request again with lastPlayerId. OnDisable clears those action fields and cancels any
 * pending delayed connectivity check.
 */
using System;
using System.Collections.Concurrent;
using UnityEngine;
using Newtonsoft.Json;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using static GameData;
using Best.HTTP.Request.Upload.Forms;
using static UiManager;
using static NavigationDirector;
using System.Reflection.Emit;


public class GetProfileDetailsV2API : BaseApiManager
{
    #region -- SINGLETON --

    public static GetProfileDetailsV2API Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes Instance. Any later copy destroys its whole GameObject,
    /// not just this component, so only one handler receives the UiManager retry callbacks.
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

    #endregion

    private const string TAG = "[GetProfileDetailsV2API]";

    public ProfileScreenController profileScreenController;

    public EditProfileScreenController editProfileScreenController;
    public OtherPlayerProfileController otherPlayerProfileController;

    private string getProfileDetailsURL = "general/profile";

    private bool isOtherProfileRequest = false;

    /// <summary>
    /// Holds the id exactly as the caller passed it, before an empty id is replaced by the session
    /// user, so retries repeat the same kind of request.
    /// </summary>
    private string lastPlayerId = "";

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// CancelInvoke drops a pending CheckInternetWithDelayCallBack, and the UiManager action fields
    /// are cleared so popups no longer call into a disabled handler. The fields are cleared no
    /// matter which component last set them.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    #region -- API CALL --

    /// <summary>
    /// An empty playerId means the signed-in user. For example, a call with "" stores "" in
    /// lastPlayerId and sends user_id as GameSessionManager.Instance.userID. A call with "42"
    /// builds "general/profile?user_id=42" and passes it with "v2/" to GetApiUrl. The reply arrives
    /// later in OnRequestFinished.
    /// </summary>
    public void APIforGetProfileDetails(string playerId = "", bool isOtherProfile = false)
    {
        Debug.Log("[GetProfileDetailsV2API] APIforGetProfileDetails called");
        lastPlayerId = playerId;

        if (string.IsNullOrEmpty(playerId))
        {
            playerId = GameSessionManager.Instance.userID;
        }
        Debug.Log("Other profile API Called");

        // Connectivity is checked before any request is built, so in this path no HTTP call is
        // made and the profile loader is never turned on.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The no-internet screen calls back into this handler when the user retries. Retries
            // pass the last requested id, so they fetch the same profile again.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            string v2endpoint = "v2/";
            string url = BaseApiManager.GetApiUrl(v2endpoint, getProfileDetailsURL + "?user_id=" + playerId);
            Debug.Log("Url" + url);
            var request = new HTTPRequest(
                new Uri(url),
                HTTPMethods.Get,
                OnRequestFinished
            );

            // Caching is disabled so every call, including retries, reads the profile from the
            // server rather than from a stored copy.
            request.DownloadSettings.DisableCache = true;
            if (profileScreenController != null)
            {
                profileScreenController.ProfileLoader(true);
            }
            

            request.Send();

            Debug.Log("[GetProfileDetailsV2API] HTTP Request Sent");
        }
        catch (Exception e)
        {
            // An exception while building the Uri or sending only logs and hides the global
            // loading screen; no retry popup is offered here.
            Debug.LogError($"{TAG} Exception: {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region -- RESPONSE HANDLER --

    /// <summary>
    /// Data is updated only when the request is Finished, the HTTP status is a success, and
    /// response_code equals APIResponseCode.SUCCESS. These cases all end in HandleNoResponse: a
    /// failed status, a different response_code, a missing response_code (which yields null), and
    /// the Error, Aborted, ConnectionTimedOut and TimedOut states.
    /// </summary>
    private void OnRequestFinished(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetProfileDetailsV2API] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");
        Debug.Log("Jordan: " + response);

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[GetProfileDetailsV2API] Request Finished");

                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetProfileDetailsV2API] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetProfileDetailsV2API] Message ? {response.Message}");
                    Debug.LogWarning($"[GetProfileDetailsV2API] Body ? {response.DataAsText}");

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[GetProfileDetailsV2API] ? HTTP Success");
                Debug.Log($"[GetProfileDetailsV2API] Raw Response ? {response.DataAsText}");

                // The body is parsed once; the same JObject supplies response_code and is
                // deserialized into the profile model below.
                JObject obj = JObject.Parse(response.DataAsText);
                string serverResponseCode = obj["response_code"]?.ToString();

                Debug.Log($"[GetProfileDetailsV2API] Response Code ? {serverResponseCode}");

                if (serverResponseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetProfileDetailsV2API] ?? API SUCCESS");

                    // The model is stored before any screen is refreshed, and the refresh calls
                    // below take no arguments.
                    GameData.Instance.getPlayerProfileDetails = obj.ToObject<GameData.GetPlayerProfileResponse>();
                    // The three screen checks are separate ifs, not an else-if chain, so every
                    // active profile screen is refreshed from the same response.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.profileScreen))
                    {
                        Debug.Log("Refreshing Profile Screen UI");
                        if (profileScreenController != null)
                        {
                            profileScreenController.ProfileLoader(false);
                        }
                        profileScreenController.GetProfileDetailsAPICallBack();
                    }

                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.editProfileScreen))
                    {
                        Debug.Log("Refreshing Edit Profile UI");
                        editProfileScreenController.PrefillProfileData();
                    }

                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.otherPlayerProfileScreen))
                    {
                        Debug.Log("Loading Other Profile screen");
                        otherPlayerProfileController.LoadProfileData();
                    }

                    // This check only logs; the loading screen is hidden below whether or not
                    // profile data is present.
                    if (GameData.Instance.getPlayerProfileDetails != null &&
                GameData.Instance.getPlayerProfileDetails.data != null)
                    {
                        Debug.Log(
                            $"Stored Player Name : {GameData.Instance.getPlayerProfileDetails.data.player_name}"
                        );
                    }
                    else
                    {
                        Debug.LogError(
                            $"Player Profile Data is NULL"
                        );
                    }

                    UiManager.Instance.SetLoadingScreen(false);

                }
                else
                {
                    Debug.LogWarning($"[GetProfileDetailsV2API] ? API Error Code ? {serverResponseCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }

                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[GetProfileDetailsV2API] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetProfileDetailsV2API] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetProfileDetailsV2API] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetProfileDetailsV2API] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Shared failure path: turns off the profile screen's loader when that controller is assigned,
    /// hides the global loading screen, then shows the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        if (profileScreenController != null)
        {
            profileScreenController.ProfileLoader(false);
        }
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Points the timeout popup's retry action at this component, replacing any action set earlier,
    /// so a retry press reruns the profile request.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetProfileDetailsV2API] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Checks connectivity again when the user retries. If online, it hides the timeout screen by
    /// calling SetConnectionTimeoutScreen with both values of the second flag, then sends the
    /// request again. If still offline, it keeps the popup shown and sends nothing.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetProfileDetailsV2API] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetProfileDetailsV2API] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // Called with the last requested id, so after a timeout the retry fetches the same
            // profile that was being loaded.
            APIforGetProfileDetails(lastPlayerId);
        }
        else
        {
            Debug.LogWarning("[GetProfileDetailsV2API] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// If connectivity is back, the request is sent again at once. Otherwise the no-internet screen
    /// is hidden and the loading screen covers the short wait.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetProfileDetailsV2API] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetProfileDetailsV2API] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetProfileDetails(lastPlayerId);
        }
        else
        {
            Debug.LogWarning("[GetProfileDetailsV2API] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            // Shows a loader for 0.4 s, then re-checks the connection and resends the request if
            // it has returned.
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke finds the callback by its name string, so renaming CheckInternetWithDelayCallBack
    /// breaks the delay without a compile error. CancelInvoke in OnDisable cancels a pending call.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetProfileDetailsV2API] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Second and last check of the delayed retry. If online, it sends the request again with
    /// lastPlayerId. If offline, it shows the no-internet screen again and hides the loader, so
    /// nothing is pending until the user retries.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetProfileDetailsV2API] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetProfileDetailsV2API] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetProfileDetails(lastPlayerId);
        }
        else
        {
            Debug.LogWarning("[GetProfileDetailsV2API] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    /// <summary>
    /// Clears Instance only when it refers to this object, so destroying a duplicate from Awake
    /// does not unset the live singleton.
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
