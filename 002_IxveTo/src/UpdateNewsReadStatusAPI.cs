/*
 * Tells the server that a user has read a news item by POSTing user_id and news_id as JSON, then
 * checks both the HTTP status and the server's response_code. The IDs from the latest call are
 * kept so the no-internet and timeout prompts can resend the same request. An offline call hands
 * the no-internet button to NoInternetConnectCallBack, while a failed or rejected response opens
 * the timeout popup wired to ConnectionTimeoutRetryCallBack. Each retry goes back through
 * APIforUpdateNewsReadStatus and so repeats the connection check.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Request body; its field names become the JSON keys that the endpoint receives.
/// </summary>
[System.Serializable]
public class UpdateNewsReadStatusPayload
{
    public string user_id;
    public string news_id;
}

public class UpdateNewsReadStatusAPI : BaseApiManager
{
    private const string TAG = "[UpdateNewsReadStatusAPI]";
    private string updateNewsStatusURL = "general/update-news-read-status";

    /// <summary>
    /// IDs from the latest call, reused by every retry path; a new call overwrites them.
    /// </summary>
    private string UserId;
    private string NewsId;

    public static UpdateNewsReadStatusAPI Instance { get; private set; }

    /// <summary>
    /// The first instance becomes the shared one; a later duplicate destroys its entire GameObject.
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

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();

        // Clears every UiManager action slot so that prompts left on screen stop calling back into
        // this component; the null check covers UiManager already being destroyed.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// Stores the IDs before the connection check, so a retry started from the no-internet screen
    /// sends the same pair.
    /// </summary>
    public void APIforUpdateNewsReadStatus(string userId, string newsId)
    {
        Debug.Log("Update News Read Status API Call");

        UserId = userId;
        NewsId = newsId;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The no-internet button now leads to NoInternetConnectCallBack.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            Debug.Log("API Calling");

            string url = GetApiUrl("v2/", updateNewsStatusURL);

            Debug.Log("Url" + url);

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForUpdateNewsReadStatus);

            Debug.Log("Before Send");

            UpdateNewsReadStatusPayload payload = new UpdateNewsReadStatusPayload
            {
                user_id = userId,
                news_id = newsId
            };

            // The indented text is only for the log; the upload stream serializes payload on its
            // own.
            string jsonPayload = JsonConvert.SerializeObject(payload, Formatting.Indented);

            Debug.Log("Payload : " + jsonPayload);

            // SetHeader replaces any existing Content-Type value rather than adding a second one.
            request.SetHeader("Content-Type", "application/json");

            request.UploadSettings.UploadStream = new JSonDataStream<UpdateNewsReadStatusPayload>(payload);
            request.Send();

            Debug.Log("After Send");
        }
        catch (System.Exception ex)
        {
            // Reached only for exceptions thrown while preparing or starting the request; it hides
            // the loading screen but offers no retry.
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    void ResponseForUpdateNewsReadStatus(HTTPRequest request, HTTPResponse response)
    {

        // With no response object, the callback only logs and returns, so no popup appears and the
        // screens stay as they were.
        if (response == null)
        {
            Debug.LogError("Response is NULL");
            return;
        }
        Debug.Log("API Ready to Call");

        Debug.Log("[UpdateNewsReadStatusAPI] Response Callback Triggered");

        Debug.Log($"{TAG} Request State ? {request.State}");

        // The Error, Aborted and both timeout states all share HandleNoResponse; a state not
        // listed here does nothing.
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[UpdateNewsReadStatusAPI] Request Finished");

                if (!response.IsSuccess)
                {
                    Debug.Log("API FAILURE");
                    Debug.LogWarning("[UpdateNewsReadStatusAPI] ? HTTP Failed");

                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[UpdateNewsReadStatusAPI] Message ? " + response.Message);
                    Debug.LogWarning("[UpdateNewsReadStatusAPI] Body ? " + response.DataAsText);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[UpdateNewsReadStatusAPI] ? HTTP Success");
                Debug.Log("[UpdateNewsReadStatusAPI] Raw Response ? " + response.DataAsText);

                // A missing response_code yields null through ?. and is treated like any other
                // code that does not match SUCCESS.
                string responseCode =
                    JObject.Parse(response.DataAsText)["response_code"]?.ToString();

                Debug.Log("[UpdateNewsReadStatusAPI] Response Code ? " + responseCode);

                // Success is only logged; this handler changes no UI here.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[UpdateNewsReadStatusAPI] ?? API SUCCESS");
                    Debug.Log("News Read Status Updated Successfully");
                }
                else
                {
                    Debug.LogWarning("[UpdateNewsReadStatusAPI] ? API Error Code ? " + responseCode);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }

                break;

            case HTTPRequestStates.Error:

                Debug.LogError("[UpdateNewsReadStatusAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:

                Debug.LogWarning("[UpdateNewsReadStatusAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:

                Debug.LogError("[UpdateNewsReadStatusAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:

                Debug.LogError("[UpdateNewsReadStatusAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Common failure path: it hides the loading screen and shows the timeout popup with its retry
    /// action.
    /// </summary>
    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[UpdateNewsReadStatusAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // The popup's retry button now calls ConnectionTimeoutRetryCallBack.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When online, it hides the timeout popup for both values of the second flag and resends; when
    /// offline, it shows the popup again and waits for the next press.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[UpdateNewsReadStatusAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforUpdateNewsReadStatus(UserId, NewsId);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// When online, it hides the no-internet screen and resends; when offline, it shows loading
    /// instead and rechecks after the delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUpdateNewsReadStatus(UserId, NewsId);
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
        // The 0.4 second recheck updates the prompts and resends the request once online.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// When online, it clears both screens and resends the stored IDs; when offline, it restores
    /// the no-internet screen with loading hidden, so the user can try again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            APIforUpdateNewsReadStatus(UserId, NewsId);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Only the registered instance clears Instance, which stops a destroyed duplicate from
    /// unsetting the live one.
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
