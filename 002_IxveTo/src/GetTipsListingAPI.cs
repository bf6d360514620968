/*
 * Posts a tips-listing request for a type and user type, stores the result in GameData and passes
 * it to whichever asset-download or loading screen is active. Only the request held in
 * currentRequest is accepted: responses from any other request are dropped. While that request is
 * pending, a coroutine checks connectivity every second and, if the connection drops, aborts the
 * request and hands waiting to DatabaseManager. Failed responses are retried silently up to
 * MAX_RETRIES times, 1.5 seconds apart, before the timeout popup with a manual Retry appears.
 * Offline starts also go to DatabaseManager instead of an error popup.
 */
using System.Collections;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

public class GetTipsListingAPI : BaseApiManager
{
    [SerializeField] string getCarTipsListURL = "game-play/list/tip";
    public static GetTipsListingAPI Instance { get; private set; }

    private const string TAG = "[GetTipsListingAPI]";
    /// <summary>
    /// Type and UserType keep the last arguments so ExecuteRetry and the popup retry can repeat the
    /// same call.
    /// </summary>
    public string Type;
    public string UserType;
    /// <summary>
    /// Screen scripts assigned in the Inspector; each is null-checked before the response handler
    /// uses it.
    /// </summary>
    public CarAssetDownloadAndLoadingUIScript carAssetDownloadAndLoadingUIScript;
    public DriverAssetDownloadAndLoadingUIScript driverAssetDownloadAndLoadingUIScript;
    public DownloadAssetsLoadingScreenController downloadAssetsLoadingScreenController;
    /// <summary>
    /// Counts consecutive silent retries; reset to 0 on success and when the limit is reached, so a
    /// manual retry from the popup starts a fresh series.
    /// </summary>
    private int retryCount = 0; 
    private const int MAX_RETRIES = 5; 
    /// <summary>
    /// The one request whose response is accepted; set just before Send and cleared when its
    /// response is handled or when the watchdog aborts it.
    /// </summary>
    private HTTPRequest currentRequest = null;
    /// <summary>
    /// Kept so a new request can stop the previous watchdog before starting its own.
    /// </summary>
    private Coroutine connectivityWatchdog = null;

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

    #region Request Calling

    protected override void Start()
    {
        // Initialize the base manager safely
        base.Start();
    }

    protected override void OnDisable()
    {
        // Clear base instance actions safely
        base.OnDisable();
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// API call to get tips listing
    /// </summary>

    public void APIforGetTipsListing(string type, string user_type)
    {
        Type = type;
        UserType = user_type;

        // Offline: no spinner, no error popup. Hand off to DatabaseManager
        // which waits silently for internet to come back and then re-fetches.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No Internet. Waiting via DatabaseManager...");
            if (DatabaseManager.Instance != null)
            {
                // The lambda captures these exact arguments, so DatabaseManager repeats this same
                // call once it runs it.
                DatabaseManager.Instance.ShowNoInternetAndRetry(() => APIforGetTipsListing(type, user_type));
            }
            return;
        }

        try
        {
            string url = GetApiUrl("v2/", getCarTipsListURL);
            Debug.Log("Url" + url);

            // Sent as a POST whose type and user_type go in multipart form fields rather than in
            // the URL.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetTipsListing);

            var multipartFormDataStream = new MultipartFormDataStream();

            Debug.Log("Type"+type);
            Debug.Log("UserType" + user_type); 

            multipartFormDataStream.AddField("type", type);
            multipartFormDataStream.AddField("user_type", user_type);
            request.UploadSettings.UploadStream = multipartFormDataStream;

            // Must be set before the watchdog starts and before Send: the watchdog loop ends as
            // soon as currentRequest is not its request, and the response handler drops any
            // request that does not match it.
            currentRequest = request;

            // Watchdog covers connection loss even while waiting for a server
            // response (WiFi off before server responds = request hangs forever).
            if (connectivityWatchdog != null)
            {
                // Only one watchdog runs at a time; the previous one is stopped rather than left
                // polling a replaced request.
                StopCoroutine(connectivityWatchdog);
            }
            connectivityWatchdog = StartCoroutine(WatchConnectivityWhileRequestPending(request, type, user_type));

            request.Send();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"{TAG} Exception: {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Runs while a request is in-flight. If connectivity drops before the
    /// response comes back, aborts the request quietly and hands off all
    /// further waiting/retrying to DatabaseManager instead of showing an
    /// error popup.
    /// </summary>
    private IEnumerator WatchConnectivityWhileRequestPending(HTTPRequest watchedRequest, string type, string user_type)
    {
        // Polls while this request is still current and not in any end state; once its response is
        // handled currentRequest is null and the loop exits on the next check.
        while (currentRequest == watchedRequest &&
               watchedRequest.State != HTTPRequestStates.Finished &&
               watchedRequest.State != HTTPRequestStates.Error &&
               watchedRequest.State != HTTPRequestStates.Aborted &&
               watchedRequest.State != HTTPRequestStates.ConnectionTimedOut &&
               watchedRequest.State != HTTPRequestStates.TimedOut)
        {
            if (!UiManager.Instance.IsInternetAvailable())
            {
                Debug.LogWarning($"{TAG} Connectivity lost mid-request. Aborting and waiting via DatabaseManager...");
                // currentRequest is cleared before Abort, so when the aborted request calls back,
                // the identity check in the response handler drops it and no retry or popup
                // follows.
                if (currentRequest == watchedRequest)
                {
                    currentRequest = null;
                }

                // If Abort throws, the exception is only logged and the handoff to DatabaseManager
                // still happens.
                try
                {
                    watchedRequest.Abort();
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning($"{TAG} Abort failed: {e.Message}");
                }

                if (DatabaseManager.Instance != null)
                {
                    DatabaseManager.Instance.ShowNoInternetAndRetry(() => APIforGetTipsListing(type, user_type));
                }
                yield break;
            }

            // Connectivity is checked once per second, so a drop can go unnoticed for up to a
            // second.
            yield return new WaitForSeconds(1f);
        }
    }

    private void ResponseForAPIforGetTipsListing(HTTPRequest request, HTTPResponse response)
    {
        // Responses from a request that was replaced or aborted are dropped here.
        if (request != currentRequest)
        {
            return;
        }
        // Cleared before any handling, so a retry started from this callback can become the new
        // current request.
        currentRequest = null;

        Debug.Log($"{TAG} Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        // ? REQUEST FINISHED
        if (request.State == HTTPRequestStates.Finished)
        {
            Debug.Log($"{TAG} Request Finished");

            // An HTTP failure goes into the silent retry series rather than straight to the popup.
            if (!response.IsSuccess)
            {
                Debug.LogWarning($"{TAG} ? HTTP Failed. Attempting Auto-Retry.");
                HandleRetry();
                return;
            }

            Debug.Log($"{TAG} ? HTTP Success");

            JObject parsedJson = JObject.Parse(response.DataAsText);
            string responseCode = parsedJson["response_code"]?.ToString();

            // The response_code in the body, not only the HTTP status, decides success; any other
            // code takes the retry path.
            if (responseCode == APIResponseCode.SUCCESS)
            {
                // Reset so a later failure gets the full set of silent retries again.
                retryCount = 0; 
                Debug.Log($"{TAG} ?? API SUCCESS");
                GameData.Instance.getCarAndDriverListingTipsDetails = parsedJson.ToObject<GameData.GetCarAndDriverListingTipsDetails>();
                
                // Only the first active screen in this order receives the data; if none of the
                // three is active the data is stored in GameData but no screen is updated.
                if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.carAssetDownloadScreen))
                {
                    Debug.Log("CarTipsListingCallBack");
                    if(carAssetDownloadAndLoadingUIScript != null) 
                    {
                        carAssetDownloadAndLoadingUIScript.OnAPISuccess();
                        carAssetDownloadAndLoadingUIScript.InitializeCarTipsListing();
                    }
                }
                else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.driverAssetDownloadScreen))
                {
                    Debug.Log("DriverTipsListingCallBack");
                    if(driverAssetDownloadAndLoadingUIScript != null)
                    {
                        driverAssetDownloadAndLoadingUIScript.OnAPISuccessForDriver();
                        driverAssetDownloadAndLoadingUIScript.InitializeDriverTipsListing();
                    }
                }
                else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.downloadAssetsLoadingScreen))
                {
                    Debug.Log("DriverTipsListingCallBack");
                    if(downloadAssetsLoadingScreenController != null)
                    {
                        downloadAssetsLoadingScreenController.InitializeCarTipsListingFromDownloadAsset();
                    }
                }
            }
            else
            {
                Debug.LogWarning($"{TAG} ? API Error Code. Retrying...");
                HandleRetry();
            }
        }
        else
        {
            // ? ERROR, TIMEOUT, ABORTED
            Debug.LogError($"{TAG} ? Request {request.State}. Retrying...");
            // Error, timeout and abort states all retry; aborts started by the watchdog never
            // reach here because their request is no longer current.
            HandleRetry();
        }
    }

    private void HandleRetry()
    {
        // With MAX_RETRIES 5, failures one to five schedule retries 1/5 to 5/5; the sixth
        // consecutive failure finds retryCount at 5, resets it and shows the popup.
        if (retryCount < MAX_RETRIES)
        {
            retryCount++;
            Debug.Log($"{TAG} Silent Auto-Retry {retryCount}/{MAX_RETRIES} in 1.5 seconds...");
            // A retry pending here is cancelled by CancelInvoke in OnDisable.
            Invoke(nameof(ExecuteRetry), 1.5f);
        }
        else
        {
            Debug.LogError($"{TAG} Max retries reached. Now showing popup.");
            retryCount = 0; 
            HandleNoResponse();
        }
    }

    // Exact function to process the retry without dropping screen references
    private void ExecuteRetry()
    {
        // Uses the stored Type and UserType, so it repeats the most recent arguments.
        APIforGetTipsListing(Type, UserType);
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows no response error screen
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Registered after the popup is shown so its Retry button runs
        // ConnectionTimeoutRetryCallBack.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retry callback
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        // A manual retry sends only if the device is online when Retry is clicked; otherwise the
        // popup is shown again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetTipsListing(Type, UserType);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        // Execute base cleanup
        base.OnDestroy();
        // Clears the static only when it refers to this object, so a destroyed duplicate does not
        // unregister the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
