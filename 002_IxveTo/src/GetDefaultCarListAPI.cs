/*
 * Fetches the default car list from the server and, on success, stores it in GameData and opens
 * the car garage screen. APIforGetDefaultCarList checks connectivity first, then posts a multipart
 * form with a category id and the player id. The HTTP library later calls
 * ResponseForAPIforGetDefaultCarList with the request's final state. Every failure path ends in
 * HandleNoResponse, which shows the connection timeout popup and registers
 * ConnectionTimeoutRetryCallBack; starting offline instead registers NoInternetConnectCallBack,
 * which can loop through a 0.4 s delayed recheck. The retry handlers are stored on the shared
 * UiManager, so OnDisable clears them and cancels any pending delayed recheck.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using static GameData;

/// <summary>
/// Single-instance API wrapper reached through Instance; URL building comes from the inherited
/// GetApiUrl.
/// </summary>
public class GetDefaultCarListAPI : BaseApiManager
{
    private const string TAG = "[GetDefaultCarListAPI]";

    public static GetDefaultCarListAPI Instance { get; private set; }

    /// <summary>
    /// Relative endpoint path, passed to GetApiUrl together with the "v2/" segment.
    /// </summary>
    string getDefaultCarListURL = "garage/default-car-listing";

    /// <summary>
    /// Scene reference holding the garage button, loading bar, cylinder and lighting objects that
    /// the success and failure handlers toggle; HandleNoResponse skips its part when this is
    /// unassigned.
    /// </summary>
    public CarDriverDownloadingUIScript cardriverDownloadingUIScript;

    /// <summary>
    /// The first instance to wake becomes Instance. Any later one destroys its whole GameObject,
    /// not just this component, so anything else on that object goes with it.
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

    protected override void OnDisable()
    {
        base.OnDisable();

        // Cancels a pending CheckInternetWithDelayCallBack so it cannot fire and re-send the
        // request while this object is disabled.
        CancelInvoke();

        // The actions live on the shared UiManager, so clearing them stops its buttons from
        // calling back into this disabled object; the null check covers UiManager already being
        // gone.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }

    }

    public void APIforGetDefaultCarList()
    {
        string playerId = GameSessionManager.Instance.userID;

        // Registered before the connectivity check, so the image-downloader hook points at this
        // request even when the method returns early while offline.
        UiManager.Instance.imagedownloaderAction = APIforGetDefaultCarList;

        // When offline, no request is sent: the loading screen is hidden, the no-internet screen
        // is shown and its retry is pointed at NoInternetConnectCallBack.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            string url = GetApiUrl("v2/", getDefaultCarListURL);

            Debug.Log("URL : " + url);

            // The form's category_id is the session's categoryID, or a fixed fallback id when that
            // is null or empty; the local is named userID but holds the category.
            string userID = string.IsNullOrEmpty(GameSessionManager.Instance.categoryID)
            ? "cccccccc-1111-2222-3333-cccccccccccc"
            : GameSessionManager.Instance.categoryID;

            // The request is sent asynchronously and the response method runs later. An exception
            // while building or sending only logs and hides the loading screen; no retry popup
            // appears.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetDefaultCarList);

            MultipartFormDataStream form = new MultipartFormDataStream();
            form.AddField("category_id", userID);
            form.AddField("user_id", playerId);

            request.UploadSettings.UploadStream = form;

            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    private void ResponseForAPIforGetDefaultCarList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetDefaultCarListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        // Only the terminal states below are handled; any other state leaves the UI untouched.
        switch (request.State)
        {
            // ✅ SUCCESS
            case HTTPRequestStates.Finished:
                Debug.Log("[GetDefaultCarListAPI] Request Finished");

                // A finished request with a non-success HTTP status logs its status, message and
                // body, then takes the same retry-popup path as a network failure.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"[GetDefaultCarListAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetDefaultCarListAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[GetDefaultCarListAPI] Body ? {response.DataAsText}");

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[GetDefaultCarListAPI] ✅ HTTP Success");
                Debug.Log($"[GetDefaultCarListAPI] Raw Response ? {response.DataAsText}");

                // A successful HTTP status still needs response_code to equal
                // APIResponseCode.SUCCESS. A missing key reads as null and takes the error branch.
                JObject data = JObject.Parse(response.DataAsText);
                string responseCode = data["response_code"]?.ToString();

                Debug.Log($"[GetDefaultCarListAPI] Response Code ? {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetDefaultCarListAPI] 🎉 API SUCCESS");

                    // The list is stored before the screen push and the InitializeFunction call,
                    // so GameData already holds this response when they run.
                    GameData.Instance.getDefaultCarListDetails =
                        data.ToObject<GameData.GetDefaultCarListDetails>();
                    NavigationDirector.Instance.PushScreen(NavigationDirector.UIScreen.carGaragescreen);

                    // Re-enables the garage button and switches to the car setup: cylinder and car
                    // lighting on, driver lighting off.
                    cardriverDownloadingUIScript.goToGarageButton.interactable = true;

                    cardriverDownloadingUIScript.carGarageCylinder.SetActive(true);

                    cardriverDownloadingUIScript.lightingForCarScreen.SetActive(true);

                    cardriverDownloadingUIScript.lightingForDriverScreen.SetActive(false);

                    CarShowroomUIScript.Instance.InitializeFunction();
                }
                else
                {
                    Debug.LogWarning($"[GetDefaultCarListAPI] ⚠ API Error Code ? {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);

                    HandleNoResponse();
                }
                break;

            // ❌ REQUEST ERROR
            case HTTPRequestStates.Error:
                // Error, Aborted, ConnectionTimedOut and TimedOut all end in HandleNoResponse;
                // only the log text differs.
                Debug.LogError("[GetDefaultCarListAPI] ❌ Request ERROR");

                HandleNoResponse();

                break;

            // ⚠ ABORTED
            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetDefaultCarListAPI] ⚠ Request ABORTED");

                HandleNoResponse();

                break;

            // ⌛ CONNECTION TIMEOUT
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetDefaultCarListAPI] ⌛ Connection TIMEOUT");

                HandleNoResponse();

                break;

            // ⌛ PROCESSING TIMEOUT
            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetDefaultCarListAPI] ⌛ Processing TIMEOUT");

                HandleNoResponse();

                break;
        }
    }

    /// <summary>
    /// Shared failure path. It hides the loading indicators and re-enables the garage button so the
    /// user can start again, then shows the retry popup.
    /// </summary>
    private void HandleNoResponse()
    {
        // Stop Loading Indicator
        UiManager.Instance.SetLoadingScreen(false);

        if (cardriverDownloadingUIScript != null)
        {
            cardriverDownloadingUIScript.garageScreenLoadingBar.SetActive(false);
            cardriverDownloadingUIScript.goToGarageButton.interactable = true;
        }

        EnableNoResponsePopup();
    }

    /// <summary>
    /// The popup is shown and its retry action is overwritten in the same step, so the retry button
    /// runs this class's handler and not one left by another API.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetDefaultCarListAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// If the internet is back, the timeout screen is hidden for both values of its second flag
    /// before the request is re-sent. If still offline, the screen stays shown with the second flag
    /// true.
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
    /// Retry handler for the no-internet screen. Example: still offline, a tap hides that screen
    /// and shows the loading screen for 0.4 s; then the no-internet screen returns with its retry
    /// action still registered.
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

        // Invoke schedules the callback by name on this MonoBehaviour, so CancelInvoke in
        // OnDisable drops it.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }
    /// <summary>
    /// Runs 0.4 s after a failed retry. It updates the screens and re-sends the request when the
    /// connection has been restored.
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
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    /// <summary>
    /// Clears Instance only when it points at this object, so a destroyed duplicate never nulls out
    /// the live instance.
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
