/*
 * Fetches the default driver list for the profile screen by posting the session user id as
 * multipart form data. The parsed reply is stored in GameData, then
 * ProfileScreenController.GetDriverListAPICallback is called. An HTTP failure, a non-success
 * response code, a request error, an abort or either timeout goes through HandleNoResponse to the
 * timeout popup, whose retry checks connectivity and resends. If the device is offline before
 * sending, the no-internet screen is shown; its action leads to NoInternetConnectCallBack and, if
 * still offline, to a 0.4 second delayed recheck. OnDisable clears both UiManager actions and
 * cancels the pending Invoke.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;

public class GetDriverListAPIInProfileScreen : BaseApiManager
{
    private const string TAG = "[GetDriverListAPI]";

    

    /// <summary>
    /// Relative endpoint path; GetApiUrl places it under the v2/ prefix.
    /// </summary>
    [Header("API Endpoint")]
    private string getDriverListURL = "garage/drivers/default";
    /// <summary>
    /// Must be assigned before a successful reply, since the success path calls
    /// GetDriverListAPICallback on it.
    /// </summary>
    public ProfileScreenController profileScreenController;
    #region Singleton
    public static GetDriverListAPIInProfileScreen Instance { get; private set; }
    #endregion

    #region Unity Lifecycle
    /// <summary>
    /// The first instance becomes Instance. A later copy destroys its whole GameObject.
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
    #endregion

    #region Public Methods
    /// <summary>
    /// No imagedownloaderAction is registered here, unlike the car list request, so OnDisable has
    /// only two actions to clear.
    /// </summary>
    public void APIforGetDriverList()
    {
        // Read once from the session and sent as the user_id form field.
        string userId = GameSessionManager.Instance.userID;
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            // When offline, nothing is sent; the no-internet screen's action is routed to
            // NoInternetConnectCallBack.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = () =>
            {
                NoInternetConnectCallBack();
            };
            return;
        }
        Debug.Log("[GetDriverListAPI] ? Internet Available");

        try
        {
            string apiUrl = GetApiUrl("v2/", getDriverListURL);

            // Send returns at once, and the reply is handled later in
            // ResponseForAPIforGetDriverList.
            HTTPRequest request = HTTPRequest.CreatePost(apiUrl, ResponseForAPIforGetDriverList);

            MultipartFormDataStream formData = new MultipartFormDataStream();
            formData.AddField("user_id", userId);
            request.UploadSettings.UploadStream = formData;

            Debug.Log("[GetDriverListAPI] Sending HTTP Request...");
            request.Send();
        }
        catch (Exception ex)
        {
            // Only errors while building or queuing the request reach this block. Loading is
            // hidden, with no retry popup.
            Debug.LogError($"{TAG} ? Exception while sending request ? {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    /// <summary>
    /// Branches on the request state. Only Finished with HTTP success and response_code equal to
    /// APIResponseCode.SUCCESS stores data; every other listed case opens the timeout popup. States
    /// outside the switch do nothing.
    /// </summary>
    private void ResponseForAPIforGetDriverList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetDriverListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[GetDriverListAPI] Request Finished");
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetDriverListAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[GetDriverListAPI] Message ? " + response.Message);
                    Debug.LogWarning("[GetDriverListAPI] Body ? " + response.DataAsText);
                     UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }
                Debug.Log("[GetDriverListAPI] ? HTTP Success");
                Debug.Log("[GetDriverListAPI] Raw Response ? " + response.DataAsText);
                var jsonObject = JObject.Parse(response.DataAsText);
                // An absent response_code gives null, which fails the SUCCESS comparison and goes
                // to the error branch.
                string responseCode = jsonObject["response_code"]?.ToString();
                Debug.Log("[GetDriverListAPI] Response Code ? " + responseCode);
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetDriverListAPI] ?? API SUCCESS");
                    // The reply is stored in GameData before the controller callback, so it is
                    // available when that callback runs.
                    GameData.Instance.getDefaultDriverListDetails = jsonObject.ToObject<GameData.GetDefaultDriverListDetails>();
                    profileScreenController.GetDriverListAPICallback();
                }
                else
                {
                    Debug.LogWarning("[GetDriverListAPI] ? API Error Code ? " + responseCode);
                     UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[GetDriverListAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetDriverListAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetDriverListAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetDriverListAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }
     /// <summary>
     /// Shared failure path: loading off, timeout popup on.
     /// </summary>
     private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows the popup with false as the second argument and points its retry action at
    /// ConnectionTimeoutRetryCallBack.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetDriverListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            ConnectionTimeoutRetryCallBack();
        };
    }

    /// <summary>
    /// When online, the popup is hidden for both second-argument values, since it is shown with
    /// false first and with true after a failed retry, and the request is resent. When offline, it
    /// stays shown with true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetDriverListAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDriverListAPI] Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetDriverList();
        }
        else
        {
            Debug.LogWarning("[GetDriverListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When online, the screen is hidden and the request resent. When offline, the screen is hidden
    /// and loading shown for 0.4 seconds before CheckInternetWithDelayCallBack decides again.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetDriverListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDriverListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDriverList();
        }
        else
        {
            Debug.LogWarning("[GetDriverListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetDriverListAPI] Checking Internet after delay (0.4s)");
        // nameof ties the Invoke string to the method. CancelInvoke in OnDisable stops a pending
        // call.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// After the delay, a restored connection hides the screen and resends. Otherwise the
    /// no-internet screen returns and the loading screen turns off.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetDriverListAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDriverListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDriverList();
        }
        else
        {
            Debug.LogWarning("[GetDriverListAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    #endregion

    /// <summary>
    /// Clears the two actions this class sets and cancels a pending Invoke, so UiManager calls
    /// nothing on a disabled component. The null check allows UiManager to be gone already.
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

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the live instance clears Instance, so a destroyed duplicate leaves it intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
