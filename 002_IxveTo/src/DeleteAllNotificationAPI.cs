/*
 * Asks the server to delete all of a user's notifications with a JSON POST to the "v2/" endpoint
 * and reports the result through optional callbacks. APIDeleteAllNotifications stores the
 * callbacks in two fields for the request in flight. OnResponse invokes one of them and then
 * clears both. Success depends only on the HTTP status; the response body is never read.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using System;
using UnityEngine;

// [1] Data Classes

[Serializable]
public class DeleteAllNotificationsPayload
{
    public string user_id;
}

public class DeleteAllNotificationAPI : BaseApiManager
{
    private const string TAG = "[DeleteAllNotificationAPI]";
    private const string ENDPOINT = "general/delete-all-notification";

    // ---- Singleton ----
    public static DeleteAllNotificationAPI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }
    }

    protected override void Start() { base.Start(); }

    // ---- Callback cache ----
    private Action _onSuccess;
    /// <summary>
    /// There is one slot per callback. A second call before the first response arrives replaces
    /// both, so the first response runs the second caller's actions.
    /// </summary>
    private Action _onFailure;

    // Delete All Notifications
    // Calls POST v2/general/delete-all-notification
    // onSuccess (optional) — called on HTTP success
    // onFailure (optional) — called on HTTP error, failed request or no internet
    public void APIDeleteAllNotifications(string userId,
                                           Action onSuccess = null,
                                           Action onFailure = null)
    {
        // When offline, onFailure runs right away and the cached fields are not changed.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No internet — delete all skipped");
            onFailure?.Invoke();
            return;
        }

        try
        {
            // Stored before the request is built, so OnResponse can find them when the reply
            // arrives.
            _onSuccess = onSuccess;
            _onFailure = onFailure;

            string url = GetApiUrl("v2/", ENDPOINT);
            Debug.Log($"{TAG} Delete All URL: {url}");

            HTTPRequest request = HTTPRequest.CreatePost(url, OnResponse);

            // The body carries only the user id.
            var payload = new DeleteAllNotificationsPayload { user_id = userId };
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"{TAG} Payload: {json}");

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream =
                new JSonDataStream<DeleteAllNotificationsPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            // An exception here is only logged; onFailure is not invoked and the stored callbacks
            // stay set until the next call.
            Debug.LogError($"{TAG} Exception: {ex}");
        }
    }

    // Response Handler
    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // A missing response counts as a failure and clears both callbacks before returning.
        if (response == null) { Debug.LogError($"{TAG} Response is NULL"); _onFailure?.Invoke(); _onSuccess = null; _onFailure = null; return; }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // IsSuccess alone decides the outcome; a 2xx reply with any body is reported as
                // success.
                if (response.IsSuccess)
                {
                    Debug.Log($"{TAG} Delete all success");
                    _onSuccess?.Invoke();
                }
                else
                {
                    Debug.LogWarning($"{TAG} Delete all failed — {response.StatusCode}: {response.Message}");
                    _onFailure?.Invoke();
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request failed: {request.State}");
                _onFailure?.Invoke();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} Request aborted");
                _onFailure?.Invoke();
                break;
        }
        // Cleared after every state. A state not listed in the switch reaches this point without
        // invoking either callback.
        _onSuccess = null;
        _onFailure = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this) Instance = null;
    }
}
