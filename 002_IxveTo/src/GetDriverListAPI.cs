/*
 * Fetches the default driver list, stores it in GameData and opens the driver selection screen.
 * APIforGetDriverList checks connectivity and posts the player id as a multipart form.
 * ResponseForAPIforGetDriverList later receives the request's final state. Network failures, error
 * HTTP statuses and non-success response codes all go through HandleNoResponse to the connection
 * timeout popup, whose retry re-runs the request. Starting offline instead shows the no-internet
 * screen, whose retry can wait 0.4 s and check again. The UiManager retry actions and any pending
 * delayed check are cleared in OnDisable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using static GameData;

/// <summary>
/// Single-instance API wrapper; URL building is inherited from BaseApiManager through GetApiUrl.
/// </summary>
public class GetDriverListAPI : BaseApiManager
{
    private const string TAG = "[GetDriverListAPI]";

    public static GetDriverListAPI Instance { get; private set; }

    /// <summary>
    /// Endpoint path, paired with the "v21/" segment when passed to GetApiUrl.
    /// </summary>
    string getDriverListURL = "garage/drivers/default";

    /// <summary>
    /// Holds the driver button, spawn object, loading bar and lighting objects that this class
    /// toggles; HandleNoResponse skips its part when this is null.
    /// </summary>
    public CarDriverDownloadingUIScript cardriverDownloadingUIScript;

    /// <summary>
    /// The first instance to wake keeps Instance; any later one destroys its entire GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject); // ✅ Removes duplicate instances
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Sends only the player id; no category is part of this request.
    /// </summary>
    public void APIforGetDriverList() 
    {
        string playerId = GameSessionManager.Instance.userID;

        // When offline, no request is sent: the loading screen is hidden, the no-internet screen
        // is shown and its retry is pointed at NoInternetConnectCallBack.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log("[GetDriverListAPI] ✅ Internet Available");
        try
        {
            string url = GetApiUrl("v21/", getDriverListURL);  // API URL

            // Create POST request
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetDriverList);
            // The form carries only user_id and becomes the request body through UploadStream.
            MultipartFormDataStream form = new MultipartFormDataStream();
            form.AddField("user_id", playerId);      // user ID

            request.UploadSettings.UploadStream = form;

            Debug.Log("[GetDriverListAPI] Sending HTTP Request...");

            // ⚠ OLD VERSION USED AddForm() → NEW VERSION MUST USE UploadStream

            request.Send();

        }
        catch (Exception ex)
        {
            // An exception while building or sending only logs and hides the loading screen; no
            // retry popup appears.
            Debug.LogError($"{TAG} ❌ Exception while sending request ? {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIforGetDriverList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetDriverListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        // Only terminal states are matched; any other state does nothing.
        switch (request.State)
        {
            // ✅ SUCCESS
            case HTTPRequestStates.Finished:
                Debug.Log("[GetDriverListAPI] Request Finished");

                // A non-success HTTP status is logged with its details and then treated like a
                // lost connection, ending at the retry popup.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetDriverListAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetDriverListAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[GetDriverListAPI] Body ? {response.DataAsText}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[GetDriverListAPI] ✅ HTTP Success");
                Debug.Log($"[GetDriverListAPI] Raw Response ? {response.DataAsText}");

                // The body is read as a JSON object. A missing response_code reads as null and is
                // treated as an API error.
                JObject data = JObject.Parse(response.DataAsText);
                string responseCode = data["response_code"]?.ToString();

                Debug.Log($"[GetDriverListAPI] Response Code ? {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetDriverListAPI] 🎉 API SUCCESS");

                    // The list is stored first and DriverListUIScript.Instance.DriverListCallBack
                    // runs last, so GameData already holds this response when that callback runs.
                    GameData.Instance.getDefaultDriverListDetails =
                        data.ToObject<GameData.GetDefaultDriverListDetails>();

                    cardriverDownloadingUIScript.driverSelectionButton.interactable = true;

                    cardriverDownloadingUIScript.driverSpawnObject.SetActive(true);

                    // The lighting switches to the driver setup, the reverse of the car-list
                    // success: car lighting off, driver lighting on.
                    cardriverDownloadingUIScript.lightingForCarScreen.SetActive(false);

                    cardriverDownloadingUIScript.lightingForDriverScreen.SetActive(true);

                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.driverSelectionScreen);

                    DriverListUIScript.Instance.DriverListCallBack();
                }
                else
                {
                    Debug.LogWarning($"[GetDriverListAPI] ⚠ API Error Code ? {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);

                    HandleNoResponse();
                }
                break;

            // ❌ REQUEST ERROR
            case HTTPRequestStates.Error:
                // Every remaining terminal state gets the same handling as a finished request that
                // failed.
                Debug.LogError("[GetDriverListAPI] ❌ Request ERROR");

                HandleNoResponse();

                break;

            // ⚠ ABORTED
            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetDriverListAPI] ⚠ Request ABORTED");

                HandleNoResponse();

                break;

            // ⌛ CONNECTION TIMEOUT
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetDriverListAPI] ⌛ Connection TIMEOUT");

                HandleNoResponse();

                break;

            // ⌛ PROCESSING TIMEOUT
            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetDriverListAPI] ⌛ Processing TIMEOUT");

                HandleNoResponse();

                break;
        }
    }

    /// <summary>
    /// Hides the loading screen and the driver loading bar and re-enables the driver button so the
    /// user can try again, then shows the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        // Stop Loading Indicator
        UiManager.Instance.SetLoadingScreen(false);

        if (cardriverDownloadingUIScript != null)
        {
            cardriverDownloadingUIScript.driverSelectionScreenLoadingBar.SetActive(false);
            cardriverDownloadingUIScript.driverSelectionButton.interactable = true;
        }

        EnableNoResponsePopup();
    }

    /// <summary>
    /// Overwrites UiManager's retry action with this class's handler at the moment the popup
    /// appears.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetDriverListAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// If the internet is back, the timeout screen is hidden for both second-flag values and the
    /// request is re-sent. If still offline, the popup stays shown with its second flag true.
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
    /// If still offline, the no-internet screen is swapped for the loading screen and the
    /// connection is rechecked after 0.4 s. That check either re-sends the request or restores the
    /// no-internet screen and hides the loading screen.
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

        // The delayed call is a named Invoke on this component, so CancelInvoke in OnDisable
        // removes it.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }
    /// <summary>
    /// Updates the screens and re-sends the request once the connection is back.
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
    /// <summary>
    /// Cancels a pending delayed recheck and clears the two UiManager retry actions so they cannot
    /// call into this disabled object; the null check covers UiManager already being gone.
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
    /// Instance is cleared only when it refers to this object, so destroying a duplicate leaves the
    /// live instance in place.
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
