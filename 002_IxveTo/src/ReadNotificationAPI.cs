/*
 * Marks a notification message as read by sending a PUT with user_id and message_id as JSON, with
 * no UI and no retry. When offline, the call is skipped with a warning. Every response outcome is
 * only logged, and the method returns void with no callback, so callers get no signal of success
 * or failure.
 */
using System;
using Best.HTTP;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Newtonsoft uses these field names as the JSON keys, so renaming a field changes the request
/// body.
/// </summary>
[Serializable]
public class NotificationReceipt1Payload
{
    public string user_id;
    public string message_id;
}

public class ReadNotificationAPI : BaseApiManager
{
    #region Singleton
    public static ReadNotificationAPI Instance { get; private set; }

    /// <summary>
    /// The first instance becomes Instance; a later copy destroys its GameObject.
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
    #endregion

    protected override void Start()
    {
        base.Start();
    }

    #region Fields
    private const string TAG = "[ReadNotificationAPI]";
    private const string ENDPOINT = "general/recipt-notification";
    #endregion

    #region Public API
    /// <summary>
    /// An offline call returns at once and is not queued. The same message must be marked again
    /// later if needed.
    /// </summary>
    public void APIReadNotification(string userId, string messageId)
    {
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[ReadNotificationAPI] No internet — read skipped for message " + messageId);
            return;
        }

        try
        {
            string url = GetApiUrl("v1/", ENDPOINT);
            Debug.Log($"[ReadNotificationAPI] Delete API URL: {url}");
            HTTPRequest request = HTTPRequest.CreatePut(url, OnResponse);

            var payload = new NotificationReceipt1Payload
            {
                user_id = userId,
                message_id = messageId
            };

            // This indented string is only logged. The body itself is produced by JSonDataStream
            // from the same payload object.
            string jsonPayload =
            JsonConvert.SerializeObject(payload, Formatting.Indented);

            Debug.Log("[ReadNotificationAPI] Payload: " + jsonPayload);
            Debug.Log("[ReadNotificationAPI] Marking read: " + messageId);

            // Sets the JSON Content-Type header explicitly alongside the JSON upload stream.
            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream =
                new Best.HTTP.Request.Upload.JSonDataStream<NotificationReceipt1Payload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
        }
    }
    #endregion

    #region Response Handling
    /// <summary>
    /// A null response returns before the state is read. Finished is split on IsSuccess, error and
    /// both timeouts share one log line, and abort logs a warning. Every case ends there, with
    /// nothing retried or shown.
    /// </summary>
    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        if (response == null)
        {
            Debug.LogError("[ReadNotificationAPI] Response is NULL");
            return;
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                if (response.IsSuccess)
                {
                    Debug.Log("[ReadNotificationAPI] Read success");
                }
                else
                {
                    Debug.LogWarning($"{TAG} Read failed — {response.StatusCode}: {response.Message}");
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed: {request.State}");
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[ReadNotificationAPI] Request aborted");
                break;
        }
    }
    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the live instance clears Instance, so a destroyed duplicate does not reset it.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
