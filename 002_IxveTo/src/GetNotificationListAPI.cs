/*
 * Fetches a page of notifications for a user from the v1 general/notification-listing endpoint
 * with a POST. It stores the parsed result in GameData and tells the notification listing screen,
 * when one exists, that data has arrived. The user id, filter, start index and length of the last
 * call are kept in fields so the retry and no-internet handlers resend the same query. HTTP
 * errors, timeouts, bad response codes and parse failures end the screen's loading state and show
 * the connection timeout popup. An aborted request only ends the loading state. Access goes
 * through the single Instance kept by Awake.
 */
using System;
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// Serialized as the JSON request body, so the field names are the keys the endpoint receives.
/// </summary>
[Serializable]
public class NotificationListPayload
{
    public string user_id;
    public string user_type;
    public string filter;
    public int start_index;
    public int length;
}

public class GetNotificationListAPI : BaseApiManager
{
    public static GetNotificationListAPI Instance { get; private set; }

    private const string TAG = "[GetNotificationListAPI]";
    private const string ENDPOINT = "general/notification-listing";

    /// <summary>
    /// Last query, reused unchanged by RetryCallback and NoInternetCallback.
    /// </summary>
    private string _userId;
    private string _filter;
    private int _startIndex;
    private int _length;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    protected override void Start()
    {
        base.Start();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops a pending CheckInternetDelayed and clears the shared UiManager handlers so they no
        // longer point at this disabled object.
        CancelInvoke();
        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    // ================= API CALL =================
    public void APIGetNotifications(string userId, string filter, int startIndex, int length)
    {
        // Saved before the connection check so that an offline call can still be resent later with
        // the same values.
        _userId     = userId;
        _filter     = filter;
        _startIndex = startIndex;
        _length     = length;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetCallback;

            // The screen controller may not exist, so each access to it is null-checked.
            if (NotificationListingScreenController.Instance != null)
                NotificationListingScreenController.Instance.SetLoading(false);
            return;
        }

        try
        {
            var request = HTTPRequest.CreatePost(
                GetApiUrl("v1/", ENDPOINT),
                OnResponse);

            // user_type is fixed to "player" for every request; the other fields come straight
            // from the arguments.
            NotificationListPayload payload = new NotificationListPayload
            {
                user_id     = userId,
                user_type   = "player",
                filter      = filter,
                start_index = startIndex,
                length      = length,
            };

            // Serialized only for logging. The upload stream builds the body from the payload
            // object itself.
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"[GetNotificationListAPI] Payload: {json}");

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<NotificationListPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            if (NotificationListingScreenController.Instance != null)
                NotificationListingScreenController.Instance.SetLoading(false);
        }
    }

    // ================= RESPONSE =================
    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // A missing response is handled like a failed request before request.State is read.
        if (response == null)
        {
            Debug.LogError("[GetNotificationListAPI] Response is NULL");
            HandleNoResponse();
            return;
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} HTTP Failed — {response.StatusCode}: {response.Message}");
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"[GetNotificationListAPI] Raw: {response.DataAsText}");

                // Parsing and mapping sit in their own try, so malformed JSON or a shape mismatch
                // ends in the timeout popup instead of escaping the callback.
                try
                {
                    JObject json     = JObject.Parse(response.DataAsText);
                    string  respCode = json["response_code"]?.ToString();

                    if (respCode == APIResponseCode.SUCCESS)
                    {
                        GameData.Instance.notificationListResponse =
                            json.ToObject<GameData.NotificationListResponse>();

                        // Uses null-conditional access, so a response without data logs an empty
                        // count instead of throwing.
                        Debug.Log($"{TAG} Count: {GameData.Instance.notificationListResponse?.data?.Count}");

                        if (NotificationListingScreenController.Instance != null)
                            NotificationListingScreenController.Instance.OnDataReceived();
                    }
                    else
                    {
                        Debug.LogWarning("[GetNotificationListAPI] API error code: " + respCode);
                        HandleNoResponse();
                    }
                }
                catch (Exception ex)
                {
                    Debug.LogError("[GetNotificationListAPI] Parse error: " + ex.Message);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed: {request.State}");
                HandleNoResponse();
                break;

            // Aborted skips the popup and its retry handler; it only ends the screen's loading
            // state.
            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetNotificationListAPI] Request aborted");
                if (NotificationListingScreenController.Instance != null)
                    NotificationListingScreenController.Instance.SetLoading(false);
                break;
        }
    }

    // ================= ERROR =================
    private void HandleNoResponse()
    {
        if (NotificationListingScreenController.Instance != null)
            NotificationListingScreenController.Instance.SetLoading(false);
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Replaces whatever handler another class left in the shared slot.
        UiManager.Instance.connectionTimeoutRetryAction = RetryCallback;
    }

    private void RetryCallback()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIGetNotifications(_userId, _filter, _startIndex, _length);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    private void NoInternetCallback()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIGetNotifications(_userId, _filter, _startIndex, _length);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            // Rechecks once after 0.4 s while the loading screen is shown.
            Invoke(nameof(CheckInternetDelayed), 0.4f);
        }
    }

    /// <summary>
    /// Only switches the no-internet screen on or off from a fresh check; unlike
    /// NoInternetCallback, it never calls APIGetNotifications.
    /// </summary>
    private void CheckInternetDelayed()
    {
        if (UiManager.Instance.IsInternetAvailable())
            UiManager.Instance.SetNoInternetScreen(false, true);
        else
            UiManager.Instance.SetNoInternetScreen(true, true);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered instance clears the static, so a destroyed duplicate leaves it
        // alone.
        if (Instance == this)
            Instance = null;
    }
}
