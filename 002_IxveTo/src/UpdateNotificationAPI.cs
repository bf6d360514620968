/*
 * Sends the player's notification preferences, with the device's push token and platform name, as
 * a JSON POST. APIforUpdateNotification copies the list, builds the payload and keeps it in
 * _lastPayload, checks connectivity, then calls SendRequest. ResponseForUpdateNotification hides
 * the loading screen and, on a SUCCESS code, copies the sent list into the cached player profile.
 * Transport failures and an unparseable body show the connection-timeout popup. Its retries, and
 * those of the no-internet screen, call APIforUpdateNotification again with the saved copy of the
 * list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Request payload for update notification API
/// </summary>
[Serializable]
public class UpdateNotificationPayload
{
    public string user_id;
    /// <summary>
    /// The notification keys the player has turned on; the list is sent in full on each update.
    /// </summary>
    public List<string> notification;
    /// <summary>
    /// Comes from the FCM_TOKEN PlayerPrefs entry unless the caller passes an override.
    /// </summary>
    public string device_token;
    public string device_type;
}

/// <summary>
/// Response model for update notification API
/// </summary>
[Serializable]
public class UpdateNotificationResponse
{
    /// <summary>
    /// Compared against APIResponseCode.SUCCESS to decide whether the cached profile is updated.
    /// </summary>
    public string response_code;
    public string message;
}

/// <summary>
/// API Manager for updating user notification preferences
/// </summary>
public class UpdateNotificationAPI : BaseApiManager
{
    /// <summary>
    /// Set by the first instance in Awake and cleared in OnDestroy only if it still points at this
    /// object.
    /// </summary>
    public static UpdateNotificationAPI Instance { get; private set; }

    private const string updateNotificationURL = "general/update/notification";
    private const string TAG = "[UpdateNotificationAPI]";

    /// <summary>
    /// Rebuilt on every call and read by SendRequest and by the success handler; its notification
    /// field holds the caller's own list object, not the copy.
    /// </summary>
    private UpdateNotificationPayload _lastPayload;
    /// <summary>
    /// Own copy of the last list, which the retry paths resend even if the caller later changes its
    /// list.
    /// </summary>
    private List<string> notifications_local;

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
    /// Initiates update notification API call with the given notification list.
    /// Checks internet connectivity before sending. If no internet, triggers the no-internet popup.
    /// </summary>
    /// <param name="notifications">List of notification tokens to enable.</param>
    public void APIforUpdateNotification(List<string> notifications)
    {
        // Passing null for both overrides makes the device token come from PlayerPrefs and the
        // device type from the running platform.
        APIforUpdateNotification(notifications, null, null);
    }

    /// <summary>
    /// Initiates update notification API call with optional device token and type overrides.
    /// </summary>
    /// <param name="notifications">List of notification tokens to enable.</param>
    /// <param name="deviceTokenOverride">Optional device token override.</param>
    /// <param name="deviceTypeOverride">Optional device type override.</param>
    public void APIforUpdateNotification(List<string> notifications, string deviceTokenOverride, string deviceTypeOverride)
    {
        // Copying a null list throws ArgumentNullException here, before anything is sent.
        notifications_local = new List<string>(notifications);

        Debug.Log($"{TAG} APIforUpdateNotification() called");

        string userId = PlayerPrefs.GetString("user_id", "");
        // Only null falls back to the stored value; an empty override string is sent as it is.
        string deviceToken = deviceTokenOverride ?? PlayerPrefs.GetString("FCM_TOKEN", "");
        string deviceType = deviceTypeOverride ?? GetDefaultDeviceType();

        _lastPayload = new UpdateNotificationPayload
        {
            user_id = userId,
            notification = notifications,
            device_token = deviceToken,
            device_type = deviceType
        };

        // With no UiManager instance, the connectivity check is skipped and the request is sent
        // anyway.
        if (UiManager.Instance != null && !UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No Internet");

            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;

            return;
        }

        SendRequest();
    }

    /// <summary>
    /// Returns the default device type based on the current runtime platform.
    /// Used when no platform-specific device type override is provided.
    /// </summary>
    private static string GetDefaultDeviceType()
    {
        // Maps the running platform to a lowercase name; any platform not listed, the editor
        // included, reports "android".
        switch (Application.platform)
        {
            case RuntimePlatform.Android:
                return "android";
            case RuntimePlatform.IPhonePlayer:
                return "ios";
            case RuntimePlatform.WindowsPlayer:
                return "windows";
            case RuntimePlatform.OSXPlayer:
                return "macos";
            default:
                return "android";
        }
    }

    /// <summary>
    /// Sends whatever payload the last call to APIforUpdateNotification left in _lastPayload, so
    /// that call must come first.
    /// </summary>
    public void SendRequest()
    {
        try
        {
            string url = GetApiUrl("v1/", updateNotificationURL);

            Debug.Log($"{TAG} Request URL → {url}");
            Debug.Log($"{TAG} Payload → {JsonConvert.SerializeObject(_lastPayload)}");

            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Post, ResponseForUpdateNotification);
            // The payload is serialized as a JSON body, unlike the multipart form the driver
            // update uses.
            request.UploadSettings.UploadStream = new JSonDataStream<UpdateNotificationPayload>(_lastPayload);

            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} Exception → {e}");
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }

    private void ResponseForUpdateNotification(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // A non-2xx reply only hides the loading screen; no retry popup is offered.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} HTTP Failed → {response.StatusCode} {response.DataAsText}");
                    if (UiManager.Instance != null)
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                    }
                    return;
                }

                Debug.Log($"{TAG} Raw Response → {response.DataAsText}");

                // A 2xx body that is not a JSON object hides the loading overlay and offers a retry.
                JToken json;
                try
                {
                    json = JObject.Parse(response.DataAsText);
                }
                catch (JsonException e)
                {
                    Debug.LogWarning($"{TAG} Parse Failed → {e.Message}");
                    HandleNoResponse();
                    return;
                }
                string responseCode = json["response_code"]?.ToString();

                // The loading screen is hidden before the code is checked, so both success and
                // error codes clear it.
                if (UiManager.Instance != null)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                }

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    // Persist updated notification settings
                    if (GameData.Instance != null &&
                        GameData.Instance.getPlayerProfileDetails != null &&
                        GameData.Instance.getPlayerProfileDetails.data != null)
                    {
                        // A new list is built from the sent one, so the profile cache does not
                        // share the list object with the payload.
                        GameData.Instance.getPlayerProfileDetails.data.notification =
                            new System.Collections.Generic.List<string>(_lastPayload.notification);
                    }
                }
                else
                {
                    // Error codes are only logged; the player sees no popup and the cached profile
                    // stays as it was.
                    Debug.LogWarning($"{TAG} API Error Code → {responseCode}");
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} Request Error → {request.Exception}");
                if (UiManager.Instance != null)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                }
                HandleNoResponse();
                break;

            // Both timeout kinds are handled the same way as a request error.
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed → {request.State}");
                if (UiManager.Instance != null)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                }
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} Request Aborted");
                if (UiManager.Instance != null)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                }
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetLoadingScreen(false);
        }
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        if (UiManager.Instance == null)
        {
            return;
        }

        Debug.Log($"{TAG} Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retries resend only the saved list; the device token and type overrides of the first call
    /// are not kept and are recomputed.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance != null && UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforUpdateNotification(notifications_local);
        }
        else
        {
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetConnectionTimeoutScreen(true, true);
            }
        }
    }

    /// <summary>
    /// If still offline, it hides the no-internet screen, shows the loading screen, and checks
    /// again after a delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance != null && UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUpdateNotification(notifications_local);
        }
        else
        {
            if (UiManager.Instance != null)
            {
                UiManager.Instance.SetNoInternetScreen(false, true);
                UiManager.Instance.SetLoadingScreen(true);
                CheckInternetWithDelay();
            }
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke looks up the method by its name string, so renaming the callback breaks this
        // without a compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance == null)
        {
            return;
        }

        if (UiManager.Instance.IsInternetAvailable())
        {
            // This hides the screen and resends the request with the saved copy.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforUpdateNotification(notifications_local);
        }
        else
        {
            // Still offline: the no-internet screen is shown again with the loading screen hidden,
            // waiting for another press.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDestroy()
    {
        // Instance is cleared only if it refers to this object, so destroying a duplicate does not
        // reset the live singleton.
        base.OnDestroy();
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
