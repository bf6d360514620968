/*
 * Fetches the default car list for the profile screen by posting a category id as multipart form
 * data, stores the parsed reply in GameData and hands control to ProfileScreenController. The
 * failure paths in the response handler all lead to HandleNoResponse, which hides the loading
 * screen and opens the connection timeout popup with a retry action. If the device is offline
 * before sending, the no-internet screen is shown instead, and its action leads to
 * NoInternetConnectCallBack. That callback either resends at once or waits 0.4 seconds through
 * Invoke and checks again. The retry and reload actions are lambdas stored on UiManager; OnDisable
 * clears them and cancels any pending Invoke.
 */
using System;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using SixLabors.ImageSharp;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
public class GetCarListAPIInProfileScreen : BaseApiManager
{
    private const string TAG = "[GetDefaultCarListAPI]";
    /// <summary>
    /// Relative endpoint path; GetApiUrl places it under the v2/ prefix.
    /// </summary>
    private string getDefaultCarListURL = "garage/default-car-listing";

    /// <summary>
    /// Assigned on the component. The success path calls GetCarListAPICallback on it, so it must be
    /// set before a reply arrives.
    /// </summary>
    public ProfileScreenController profileScreenController;
    #region Singleton

    public static GetCarListAPIInProfileScreen Instance { get; private set; }
    #endregion

    #region Unity Lifecycle
    /// <summary>
    /// The first instance becomes Instance. Any later copy destroys its whole GameObject, taking
    /// every other component on that object with it.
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
    /// Clears all three UiManager actions this class sets, so the manager keeps no lambda that
    /// calls back into a disabled component. CancelInvoke drops a pending 0.4 second recheck. The
    /// null check covers UiManager.Instance already being gone.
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
    #endregion
    #region Public Methods
    /// <summary>
    /// Every call re-registers imagedownloaderAction to call this method again, so UiManager can
    /// repeat the whole request, offline check included.
    /// </summary>
    public void APIforGetDefaultCarList()
    {
        string userId = GameSessionManager.Instance.userID;

        UiManager.Instance.imagedownloaderAction = () =>
        {
            APIforGetDefaultCarList();
        };

        // When offline, nothing is sent. The loading screen goes off, the no-internet screen comes
        // on, and its action is routed to NoInternetConnectCallBack.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = () =>
            {
                NoInternetConnectCallBack();
            };
            return;
        }
        try
        {
            string apiUrl = GetApiUrl("v2/", getDefaultCarListURL);
            Debug.Log("URL : " + apiUrl);
            // A null or empty session category falls back to a fixed id, so category_id is never
            // sent empty. For example, categoryID "" sends the fixed value, while "abc" sends
            // "abc".
            string categoryId = string.IsNullOrEmpty(GameSessionManager.Instance.categoryID)
                ? "cccccccc-1111-2222-3333-cccccccccccc"
                : GameSessionManager.Instance.categoryID;
            // CreatePost binds the response handler. Send returns before any reply, and the result
            // arrives later in ResponseForAPIforGetDefaultCarList.
            HTTPRequest request = HTTPRequest.CreatePost(apiUrl, ResponseForAPIforGetDefaultCarList);
            MultipartFormDataStream formData = new MultipartFormDataStream();
            formData.AddField("category_id", categoryId);
            request.UploadSettings.UploadStream = formData;
            request.Send();
        }
        catch (Exception ex)
        {
            // Only failures while building or queuing the request land here. The loading screen is
            // hidden, but no retry popup is shown.
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    /// <summary>
    /// Branches on the request state. Only a Finished request with HTTP success and a response_code
    /// equal to APIResponseCode.SUCCESS stores data. HTTP failure, an unparsable body, any other
    /// response code, error, abort and both timeouts all end in HandleNoResponse. States not listed
    /// in the switch do nothing.
    /// </summary>
    private void ResponseForAPIforGetDefaultCarList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetDefaultCarListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[GetDefaultCarListAPI] Request Finished");
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetDefaultCarListAPI] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[GetDefaultCarListAPI] Message ? " + response.Message);
                    Debug.LogWarning("[GetDefaultCarListAPI] Body ? " + response.DataAsText);
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }
                Debug.Log("[GetDefaultCarListAPI] ? HTTP Success");
                Debug.Log("[GetDefaultCarListAPI] Raw Response ? " + response.DataAsText);
                JObject jsonObject;
                // Parsing is guarded, so a body that is not JSON opens the retry popup instead of
                // throwing out of the callback.
                try
                {
                    jsonObject = JObject.Parse(response.DataAsText);
                }
                catch (Exception ex)
                {
                    Debug.LogError($"{TAG} Parse Exception: {ex}");
                    HandleNoResponse();
                    return;
                }
                // The null-conditional leaves responseCode null when the key is absent. That fails
                // the SUCCESS comparison and takes the error branch.
                string responseCode = jsonObject["response_code"]?.ToString();
                Debug.Log("[GetDefaultCarListAPI] Response Code ? " + responseCode);
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetDefaultCarListAPI] ?? API SUCCESS");
                    // The whole reply is stored in GameData first, so the data is in place when
                    // the controller callback runs.
                    GameData.Instance.getDefaultCarListDetails = jsonObject.ToObject<GameData.GetDefaultCarListDetails>();
                    profileScreenController.GetCarListAPICallback();
                }
                else
                {
                    Debug.LogWarning("[GetDefaultCarListAPI] ? API Error Code ? " + responseCode);
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError("[GetDefaultCarListAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetDefaultCarListAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetDefaultCarListAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetDefaultCarListAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Shared failure path: hide loading, then show the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows the timeout popup with false as the second argument and sets its retry action to
    /// ConnectionTimeoutRetryCallBack.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetDefaultCarListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            ConnectionTimeoutRetryCallBack();
        };
    }

    /// <summary>
    /// When online, the popup is hidden for both second-argument values, because
    /// EnableNoResponsePopup shows it with false and a failed retry shows it with true; the request
    /// is then resent. When offline, the popup stays open with true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetDefaultCarListAPI] Retry Button Clicked");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDefaultCarListAPI] Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetDefaultCarList();
        }
        else
        {
            Debug.LogWarning("[GetDefaultCarListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When online, the screen is hidden and the request resent. When offline, the screen is
    /// hidden, loading is shown and the check repeats after 0.4 seconds. For example, a tap while
    /// still offline gives 0.4 seconds of loading before the no-internet screen returns.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetDefaultCarListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDefaultCarListAPI] Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDefaultCarList();
        }
        else
        {
            Debug.LogWarning("[GetDefaultCarListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetDefaultCarListAPI] Checking Internet after delay (0.4s)");
        // nameof keeps the Invoke string in step with the method name. CancelInvoke in OnDisable
        // stops the call if the component is disabled first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// A restored connection closes the screen and resends the request.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetDefaultCarListAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetDefaultCarListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetDefaultCarList();
        }
        else
        {
            Debug.LogWarning("[GetDefaultCarListAPI] Internet Still Not Available");

            // Still offline after the delay, so the no-internet screen comes back and the loading
            // shown by NoInternetConnectCallBack is turned off.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    #endregion
    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clears Instance only when it points here, so a duplicate destroyed in Awake does not
        // wipe the live singleton.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
