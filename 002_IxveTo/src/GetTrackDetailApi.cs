/*
 * Requests the car and driver list for one game and user with a JSON POST, then passes the parsed
 * result to the caller's callbacks. GetTrackDetail stores the ids and callbacks in fields,
 * validates them and checks connectivity before calling SendRequest. OnResponse checks the
 * transport state, HTTP status and response_code, stores the result in GameData and calls
 * onSuccess. Every failure path goes through Fail, which logs the message and calls onFailure.
 * Retry resends using the stored fields.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// JSonDataStream serializes this into the POST body, so these field names become the JSON keys
/// sent to the server.
/// </summary>
[Serializable]
public class TrackDetailPayload
{
    public string game_id;
    public string user_id;
}

public class GetTrackDetailAPI : BaseApiManager
{
    #region Singleton

    private const string TAG = "[GetTrackDetailAPI]";
    public static GetTrackDetailAPI Instance { get; private set; }
    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    #endregion

    private const string URL_PATH = "organizer/list-car-driver";

    /// <summary>
    /// These hold the last ids and callbacks given to GetTrackDetail. Retry resends with these
    /// values, and any response is delivered to whichever callbacks were stored most recently.
    /// </summary>
    private string currentUserId;
    private string currentGameId;

    private Action<GameData.GameDetailsResponse> successCallback;
    private Action<string> failureCallback;

    /// <summary>
    /// Call this method from any screen.
    /// </summary>
    public void GetTrackDetail(
        string userId,
        string gameId,
        Action<GameData.GameDetailsResponse> onSuccess,
        Action<string> onFailure)
    {
        // Stored before validation so that Fail can still reach this call's onFailure when the ids
        // are rejected.
        currentUserId = userId;
        currentGameId = gameId;
        successCallback = onSuccess;
        failureCallback = onFailure;

        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(gameId))
        {
            Fail("User ID or game ID is missing.");
            return;
        }

        if (UiManager.Instance != null && !UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            // onFailure fires immediately even though Retry is registered, so a later retry can
            // still end in onSuccess on the same callbacks.
            UiManager.Instance.noInternetConnectAction = Retry;
            Fail("No internet connection.");
            return;
        }

        SendRequest();
    }

    private void SendRequest()
    {
        try
        {
            var payload = new TrackDetailPayload
            {
                game_id = currentGameId,
                user_id = currentUserId
            };

            string url = GetApiUrl("v2/", URL_PATH);
            Debug.Log($"[GetTrackDetailAPI] URL: {url}");
            Debug.Log($"[GetTrackDetailAPI] Payload:\n" + JsonConvert.SerializeObject(payload, Formatting.Indented));

            var request = HTTPRequest.CreatePost(url, OnResponse);
            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream = new JSonDataStream<TrackDetailPayload>(payload);
            request.Send();
        }
        catch (Exception exception)
        {
            Debug.LogError($"{TAG} Request exception: {exception}");
            Fail("Unable to request track details.");
        }
    }

    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // A null response or any state other than Finished is treated as no answer from the
        // server.
        if (response == null || request.State != HTTPRequestStates.Finished)
        {
            ShowConnectionTimeout();
            Fail("The track detail server did not respond.");
            return;
        }

        Debug.Log("[GetTrackDetailAPI] Raw response: " + response.DataAsText);

        try
        {
            // The body is parsed before the status check. An error reply that is not JSON
            // therefore lands in the catch block and produces the read-failure message.
            var rawData = JObject.Parse(response.DataAsText);
            var responseCode = rawData["response_code"]?.ToString();

            if (!response.IsSuccess || responseCode != APIResponseCode.SUCCESS)
            {
                // Prefers the server's message. For example, response_code "500" with no message
                // gives "Track detail request failed: 500".
                string error = rawData["message"]?.ToString() ?? "Track detail request failed: " + responseCode;
                Fail(error);
                return;
            }
            
            // The body is deserialized a second time, into the typed model. A null data object
            // counts as a failure.
            var parsed = JsonConvert.DeserializeObject<GameData.GameDetailsResponse>(response.DataAsText);

            if (parsed == null || parsed.data == null)
            {
                Fail("Track detail response contains no data.");
                return;
            }
            
            if (GameData.Instance != null)
            {
                GameData.Instance.gameDetailsResponse = parsed;
            }

            successCallback?.Invoke(parsed);
        }
        catch (Exception exception)
        {
            Debug.LogError($"{TAG} Response parse error: {exception}");
            Fail("Track detail response could not be read.");
        }
    }

    private void ShowConnectionTimeout()
    {
        if (UiManager.Instance == null)
        {
            return;
        }

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = Retry;
    }

    /// <summary>
    /// Does not recheck the ids or connectivity. It hides both error screens and resends with the
    /// stored fields.
    /// </summary>
    public void Retry()
    {
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
        }

        SendRequest();
    }

    private void Fail(string message)
    {
        Debug.LogWarning($"[GetTrackDetailAPI] {message}");
        failureCallback?.Invoke(message);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Instance is cleared only when this object is the registered instance, so destroying a
        // duplicate leaves the live one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
