/*
 * Requests a page of news items from the v2 general/list-news endpoint as a POST with a JSON body.
 * On a success response code it stores the parsed list in GameData and has the news screen
 * controller load it. The last request's start index, length, user id and type are kept in fields,
 * so the no-internet and connection-timeout handlers registered on UiManager's shared action slots
 * can resend the same page. Failures hide the news loader and show the connection timeout popup,
 * while an offline start shows the no-internet screen instead. Awake keeps one instance, reachable
 * through Instance.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public partial class GetNewsListAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first instance to wake, and cleared in OnDestroy only by that same instance.
    /// </summary>
    public static GetNewsListAPI Instance { get; private set; }

    private const string TAG = "[GetNewsListAPI]";
    private string getNewsListURL = "general/list-news";
    /// <summary>
    /// Last requested page, kept for resends. StartIndex also decides whether the news loader is
    /// shown at send time and hidden on success, which happens only for the first page (0).
    /// </summary>
    private int StartIndex;
    private int Length;
    private string UserId;
    private string Type;
    /// <summary>
    /// Keeps the first instance; any later one destroys its whole GameObject, not just this
    /// component.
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

    protected override void OnDisable()
    {
        base.OnDisable();
        // Cancels a pending CheckInternetWithDelayCallBack so it cannot fire while the object is
        // disabled.
        CancelInvoke();

        // These action slots on UiManager are shared by the API classes, and clearing them stops
        // the popups from calling back into this disabled object. UiManager.Instance may already
        // be null here, hence the check.
        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    // ================= API Call =================
    public void APIforGetNewsListing(int startIndex, int length, string userId,string type)
    {
        UnityEngine.Debug.Log("News List  API Call");
        // Stored before the connection check so that the no-internet retry resends exactly these
        // values.
        UserId = userId;
        StartIndex = startIndex;
        Length = length;
        Type = type;
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            UnityEngine.Debug.Log("API Calling");
            // The loader only appears for the first page; a later page, for example start index
            // 10, loads without it.
            if(StartIndex == 0)
            {
                NewsAndUpdateScreenController.Instance.newsAndUpdateLoader(true);
            }
            string fullUrl = GetApiUrl("v2/", getNewsListURL);

            UnityEngine.Debug.Log("Url" + fullUrl);

            var request = new HTTPRequest(
                new Uri(fullUrl),
                HTTPMethods.Post,
                ResponseForAPIforGetNewsListing
            );
            UnityEngine.Debug.Log("Before Send");
            NewsListPayload payload = new NewsListPayload
            {
                user_id = userId,
                start_index = startIndex,
                length = length,
                type = type
            };

            // This string is used only for the log line. The request body comes from the
            // JSonDataStream built from the same payload below.
            string jsonPayload = JsonConvert.SerializeObject(payload, Formatting.Indented);
            UnityEngine.Debug.Log("Payload : " + jsonPayload);

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<NewsListPayload>(payload);
            request.Send();
            UnityEngine.Debug.Log("After Send");
        }
        catch (Exception ex)
        {
            UnityEngine.Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    // ================= RESPONSE =================
    private void ResponseForAPIforGetNewsListing(HTTPRequest request, HTTPResponse response)
    {
        // A null response hides the loader and shows the retry prompt before returning.
        if (response == null)
        {
            UnityEngine.Debug.LogError("Response is NULL");
            HandleNoResponse();
            return;
        }
        UnityEngine.Debug.Log("API Ready to Call");
        UnityEngine.Debug.Log("[GetNewsListAPI] Response Callback Triggered");
        UnityEngine.Debug.Log($"{TAG} Request State ? {request.State}");

        // Error, Aborted and both timeout states all end in the same popup. Only Finished goes on
        // to read the body.
        switch (request.State)
        {
            case HTTPRequestStates.Error:
                UnityEngine.Debug.LogError("[GetNewsListAPI] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                UnityEngine.Debug.LogWarning("[GetNewsListAPI] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                UnityEngine.Debug.LogError("[GetNewsListAPI] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                UnityEngine.Debug.LogError("[GetNewsListAPI] ? Processing TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Finished:
                {
                    UnityEngine.Debug.Log("[GetNewsListAPI] Request Finished");

                    // A non-success HTTP result hides the loader and shows the timeout popup
                    // without parsing the body.
                    if (!response.IsSuccess)
                    {
                        UnityEngine.Debug.Log("API FAILURE");
                        UnityEngine.Debug.LogWarning("[GetNewsListAPI] ? HTTP Failed");
                        UnityEngine.Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                        UnityEngine.Debug.LogWarning($"[GetNewsListAPI] Message ? {response.Message}");
                        UnityEngine.Debug.LogWarning($"[GetNewsListAPI] Body ? {response.DataAsText}");
                        NewsAndUpdateScreenController.Instance.newsAndUpdateLoader(false);                        
                        HandleNoResponse();
                        return;
                    }

                    UnityEngine.Debug.Log("[GetNewsListAPI] ? HTTP Success");
                    UnityEngine.Debug.Log("[GetNewsListAPI] Raw Response ? " + response.DataAsText);
                    JObject json = JObject.Parse(response.DataAsText);
                    string responseCode = json["response_code"]?.ToString();
                    UnityEngine.Debug.Log("[GetNewsListAPI] Response Code ? " + responseCode);

                    // The server can answer with HTTP success but a different response_code in the
                    // body, and that case is treated like a failed request.
                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        // Read from the field, so it reflects the most recent call to
                        // APIforGetNewsListing. A first page (0) hides the loader here; a page at
                        // 20 leaves the loader as it is.
                        if (StartIndex == 0)
                        {
                            NewsAndUpdateScreenController.Instance.newsAndUpdateLoader(false);
                        }
                        UnityEngine.Debug.Log("[GetNewsListAPI] ?? API SUCCESS");
                        // Replaces the previous page in GameData. LoadNewsData is called only
                        // after this assignment.
                        GameData.Instance.newsListResponse =
                            json.ToObject<GameData.NewsListResponse>();
                        UnityEngine.Debug.Log("News Count : "+GameData.Instance.newsListResponse.data.Count.ToString());

                        FindAnyObjectByType<NewsAndUpdateScreenController>().LoadNewsData();
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("[GetNewsListAPI] ? API Error Code ? " + responseCode);
                         UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }
                    break;
                }
        }
    }

    // ================= ERROR HANDLING =================
    private void HandleNoResponse()
    {
        // Hides the loader unconditionally, so failures clear it whichever page was requested.
        NewsAndUpdateScreenController.Instance.newsAndUpdateLoader(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UnityEngine.Debug.Log("[GetNewsListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Overwrites whatever retry handler another class left in the shared slot.
        UiManager.Instance.connectionTimeoutRetryAction =
            ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        UnityEngine.Debug.Log("[GetNewsListAPI] Retry Button Clicked");

        // If the device is still offline, the timeout screen stays up instead of a resend.
        if (UiManager.Instance.IsInternetAvailable())
        {
            // Both values of the second flag are cleared before the stored page is resent.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetNewsListing(StartIndex, Length, UserId, Type);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    // ================= No Internet =================
    public void NoInternetConnectCallBack()
    {
        // When online, hides the screen and resends the stored page. When offline, shows the
        // loader and checks once more after 0.4 s.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetNewsListing(StartIndex, Length, UserId,Type);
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
        // Scheduled by name through Unity's Invoke; the CancelInvoke in OnDisable drops it if the
        // object is disabled first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Updates the screens, and resends the last stored page when the connection is back.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);
            APIforGetNewsListing(StartIndex, Length, UserId, Type);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered instance clears the static, so destroying a duplicate leaves the
        // live one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
