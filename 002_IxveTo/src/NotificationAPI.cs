/*
 * Deletes one or more of a user's notifications by posting the user id and message ids as JSON to
 * "v1/general/delete-notification". The call is fire-and-forget: there are no callbacks, and both
 * the no-internet case and every response outcome are only logged. One instance is kept as the
 * static Instance, set in Awake and cleared in OnDestroy.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

// [1] Data Classes

[Serializable]
public class NotificationReceiptPayload
{
    public string user_id;
    /// <summary>
    /// Sent as a JSON array, so several notifications can be removed in one request.
    /// </summary>
    public string[] message_id;
}

public class DeleteNotificationAPI : BaseApiManager
{
    private const string TAG      = "[DeleteNotificationAPI]";
    private const string ENDPOINT = "general/delete-notification";

    // ---- Singleton ----
    public static DeleteNotificationAPI Instance { get; private set; }

    /// <summary>
    /// The first instance is kept; a later one destroys its GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }
    }

    protected override void Start() { base.Start(); }

    // Delete Single Notification

    // Calls POST v1/general/delete-notification
    public void APIDeleteNotification(string userId, string[] messageIds)
    {
        // When offline the deletion is dropped without any screen or retry.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No internet — delete skipped");
            return;
        }

        try
        {
            string url = GetApiUrl("v1/", ENDPOINT);
            Debug.Log($"{TAG} Delete API URL: {url}");

            HTTPRequest request = HTTPRequest.CreatePost(url, OnResponse);

            var payload = new NotificationReceiptPayload
            {
                user_id    = userId,
                message_id = messageIds
            };
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"{TAG} Payload: {json}");
            // For example, ["a","b"] logs "Deleting 2 message(s)". A null array throws here, the
            // catch below logs it, and nothing is sent.
            Debug.Log($"{TAG} Deleting {messageIds.Length} message(s)");

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream =
                new JSonDataStream<NotificationReceiptPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
        }
    }

    // Response Handler
    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // A null response is only logged.
        if (response == null) { Debug.LogError($"{TAG} Response is NULL"); return; }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // Only the HTTP status is checked; the body is not parsed for a response_code.
                if (response.IsSuccess)
                    Debug.Log($"{TAG} Delete success");
                else
                    Debug.LogWarning($"{TAG} Delete failed — {response.StatusCode}: {response.Message}");
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed: {request.State}");
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} Request aborted");
                break;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Cleared only when this object is the registered instance.
        if (Instance == this) Instance = null;
    }
}
