/*
 * Sends a tournament reminder request for the current user and routes the result to the notify
 * popup. APIForNotifyReminderData stores its arguments in fields, checks connectivity, may show
 * the loader, and posts a JSON payload. The response callback then calls the popup's success or
 * failure callback, or opens the connection-timeout screen. The no-internet and timeout retry
 * callbacks call APIForNotifyReminderData again with the stored fields, so a first call must
 * happen before any retry. The actions on UiManager's shared screens are reassigned on each
 * failure path, which ties those screens to this component until another caller replaces them.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class NotifyReminderAPI : BaseApiManager
{
    /// <summary>
    /// Prefix put on the log lines of this class so its output can be filtered.
    /// </summary>
    private const string TAG = "[NotifyReminderAPI]";

    /// <summary>
    /// Set by the first instance to wake. Any later copy destroys its own GameObject, so Instance
    /// keeps pointing at the first one.
    /// </summary>
    public static NotifyReminderAPI Instance { get; private set; }

    /// <summary>
    /// Arguments of the latest APIForNotifyReminderData call. Every retry callback resends exactly
    /// these, so a new call overwrites what a pending retry will send.
    /// </summary>
    private string TournamentID;
    private int timeDuration;
    private bool isReminder;
    private List<string> notificationTypes;

    // PRODUCTION KEY
    private string notifyReminderAPIURL = "general/create-tournament-reminder";
    /// <summary>
    /// Receives the success and already-registered outcomes. It must be assigned in the inspector
    /// because the callback uses it directly.
    /// </summary>
    public NotifyMePopup notifyPopupUIScript;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroys the whole GameObject, not just this component, so other components on a
            // duplicate object go with it.
            Destroy(gameObject);
        }
    }

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Stores the arguments for retries, then either shows the no-internet screen and stops, or
    /// builds and posts the payload. On a retry the parameters are the stored fields passed back
    /// in, so the payload matches the original request.
    /// </summary>
    public void APIForNotifyReminderData(string tournamentID, int time_Duration, List<string> notifications, bool isStartReminder)
    {
        // store params for retry
        TournamentID = tournamentID;
        timeDuration = time_Duration;
        isReminder = isStartReminder;

        // Copies the caller's list so later changes to it do not alter what a retry sends. A null
        // list throws here, before the try block, so the exception reaches the caller.
        notificationTypes = new List<string>(notifications);

        // A missing user ID is sent as an empty string rather than blocking the request.
        string userId = PlayerPrefs.GetString("user_id", "");
        // Falls back to the fixed default shown here when nothing is stored under FCM_TOKEN.
        string deviceToken = PlayerPrefs.GetString("FCM_TOKEN", "1234567890");
        // Every platform other than the iOS player, including the editor, reports "android".
        string deviceType = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";

        // ------------------ INTERNET CHECK ------------------
        if (!UiManager.Instance.IsInternetAvailable())
        {
            // When offline, hides the loader, shows the no-internet screen and registers
            // NoInternetConnectCallBack as its action. Nothing is sent, and the stored fields
            // drive the later attempt.
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }
        Debug.Log($"{TAG} Internet Available");
        // ---------------------------------------------------

        try
        {
            // The global loader is turned on only when the request comes from the tournament
            // details screen or the notify popup. Other callers send without it.
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.SingleTournamentDetailsScreen) || NavigationDirector.Instance.IsPopupActive(NavigationDirector.UIPopup.notifyMePopup))
            {
                UiManager.Instance.SetLoadingScreen(true); // When user Clicked Notify Me on An Tournament Page
            }

            // GetApiUrl joins the endpoint path with the "v2/" prefix.
            string url = GetApiUrl("v2/", notifyReminderAPIURL);

            NotifyReminderPayload payload = new NotifyReminderPayload
            {
                user_id = userId,
                tournament_id = tournamentID,
                timer_duration = time_Duration,
                notification = notifications,
                device_token = deviceToken,
                device_type = deviceType,
                is_start_reminder = isStartReminder
            };

            // This indented string is only logged. The uploaded body is produced by JSonDataStream
            // from the same payload object.
            string jsonBody = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"{TAG} Payload :\n{jsonBody}");
            // ResponseForAPIForNotifyReminderData receives the outcome and branches on
            // request.State.
            var request = HTTPRequest.CreatePost(url, ResponseForAPIForNotifyReminderData);

            request.UploadSettings.UploadStream = new JSonDataStream<NotifyReminderPayload>(payload);
            request.Send();
        }
        catch (Exception e)
        {
            // Failures while building or sending only log and drop the loader. No retry popup is
            // shown for them.
            Debug.LogError($"{TAG} Exception : {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Maps the request state and the body's response_code to one UI outcome: the popup's success
    /// callback, its failure callback for an existing registration, or the timeout screen.
    /// </summary>
    private void ResponseForAPIForNotifyReminderData(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log($"{TAG} Request Finished");
                JObject json = null;
                // A body that is not valid JSON leaves json null, so res_code is null. The request
                // is then handled as an unknown code below instead of throwing.
                try { json = JObject.Parse(response.DataAsText); } catch (Exception) { }
                string res_code = json?["response_code"]?.ToString();

                // Even when the HTTP status is not a success, the body decides the outcome.
                // ALREADY_EXISTS goes to the popup's failure callback; anything else, including a
                // null code, goes to the timeout screen.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"{TAG} Message ? {response.Message}");
                    Debug.LogWarning($"{TAG} Body ? {response.DataAsText}");

                    UiManager.Instance.SetLoadingScreen(false);

                    // ?? API returned error with proper code
                    if (res_code == APIResponseCode.ALREADY_EXISTS)
                    {
                        Debug.Log($"{TAG} Already Registered");
                        notifyPopupUIScript.NotifyReminderAPIFailedCallBack();
                    }
                    else
                    {
                        HandleNoResponse();
                    }
                    return;
                }

                Debug.Log($"{TAG} ? HTTP Success");
                Debug.Log($"{TAG} Raw Response ? {response.DataAsText}");
                Debug.Log($"{TAG} Response Code ? {res_code}");


                // With a successful status, SUCCESS and ALREADY_EXISTS both go to the popup. Any
                // other code, including null from an unreadable body, hides the loader and shows
                // the timeout screen.
                if (res_code == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} ?? API SUCCESS");
                    notifyPopupUIScript.NotifyReminderAPISuccessCallBack();
                }
                else
                {
                    if (res_code == APIResponseCode.ALREADY_EXISTS)
                    {
                        Debug.Log($"{TAG} Already Registered");
                        notifyPopupUIScript.NotifyReminderAPIFailedCallBack();
                    }
                    else
                    {
                        Debug.LogWarning($"{TAG} ? API Error Code ? {res_code}");
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }                   
                }
                break;

            // Error, aborted and both timeout states all end on the same timeout screen. States
            // not listed in this switch change nothing in the UI.
            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"{TAG} ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }
    /// <summary>
    /// Hides the loader first so it does not stay over the timeout screen.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }
    /// <summary>
    /// Shows the timeout screen and makes ConnectionTimeoutRetryCallBack its retry action. The
    /// assignment replaces any action another component left there.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// When online, hides the timeout screen, calling with the second flag both true and false, and
    /// resends the stored request. When still offline, shows the screen again with that flag true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIForNotifyReminderData(TournamentID, timeDuration, notificationTypes, isReminder);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Action of the no-internet screen. When still offline it hides the screen, shows the loader
    /// and rechecks after 0.4 s, so each tap gives a short loading pause before the screen returns.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForNotifyReminderData(TournamentID, timeDuration, notificationTypes, isReminder);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet after delay (0.4s)");
        // nameof keeps the invoked name in step with the method if it is renamed.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// When the connection is back it hides the screen and the loader and resends the stored
    /// request. When offline it reopens the no-internet screen, which keeps the
    /// action assigned earlier.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            // Hides the loader shown by NoInternetConnectCallBack before resending.
            // APIForNotifyReminderData may turn it back on, depending on the active screen.
            UiManager.Instance.SetLoadingScreen(false);
            APIForNotifyReminderData(TournamentID, timeDuration, notificationTypes, isReminder);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Request body. Field names become the JSON keys, and the notification list is serialized as a
    /// JSON array.
    /// </summary>
    [Serializable]
    public class NotifyReminderPayload
    {
        public string user_id;
        public string tournament_id;
        public int timer_duration;
        public List<string> notification; // array
        public string device_token;
        public string device_type;
        public bool is_start_reminder;
    }

}
