/*
 * Fetches the result of one free-play session by posting the user id, game id and the session's
 * free-play data id, and returns the parsed result through callbacks given by the caller.
 * GetFreePlayResult stores its arguments and callbacks in fields, so Retry, wired to both the
 * no-internet and connection-timeout screens, can resend the same request without arguments. Every
 * failure goes through Fail, which logs and calls the failure callback; success stores the result
 * in GameData and calls the success callback.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class FreePlayResultPayload
{
    public string user_id;
    public string game_id;
    public string freeplay_user_data_id;
}

public class FreePlayResultAPI : BaseApiManager
{
    private const string freePlayResultURLPath = "organizer/list-free-play-result";
    private const string TAG = "[FreePlayResultAPI]";

    public static FreePlayResultAPI Instance { get; private set; }

    private string currentUserId;
    private string currentGameId;
    private string currentFreeplayUserDataId;
    /// <summary>
    /// Overwritten on each call, so only the latest caller's callbacks hear about any response.
    /// </summary>
    private Action<GameData.FreePlayResultResponse> successCallback;
    private Action<string> failureCallback;

    private void Awake()
    {
        // Returning here keeps the later copy from replacing Instance.
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
    }

    public void GetFreePlayResult(string userId, string gameId,
        Action<GameData.FreePlayResultResponse> onSuccess, Action<string> onFailure)
    {
        currentUserId = userId;
        currentGameId = gameId;
        // Read when the call is made; it becomes an empty string when no session manager exists
        // and is not validated.
        currentFreeplayUserDataId = GameSessionManager.Instance != null ?
            GameSessionManager.Instance.FreeplayUserDataId : string.Empty;
        successCallback = onSuccess;
        failureCallback = onFailure;

        if (string.IsNullOrWhiteSpace(userId) || string.IsNullOrWhiteSpace(gameId))
        {
            Fail("User ID or game ID is missing.");
            return;
        }
        // With no UiManager the request is sent as if online.
        if (UiManager.Instance != null && !UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(true);
            // Failure is reported now, yet Retry may later succeed and call the success callback
            // for the same request.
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
            FreePlayResultPayload payload = new FreePlayResultPayload
            {
                user_id = currentUserId,
                game_id = currentGameId,
                freeplay_user_data_id = currentFreeplayUserDataId
            };

            string url = GetApiUrl("v2/", freePlayResultURLPath);
            Debug.Log($"{TAG} URL: {url}");
            Debug.Log($"{TAG} Payload:\n{JsonConvert.SerializeObject(payload, Formatting.Indented)}");

            HTTPRequest request = HTTPRequest.CreatePost(url, OnResponse);
            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream = new JSonDataStream<FreePlayResultPayload>(payload);
            request.Send();
        }
        catch (Exception exception)
        {
            Debug.LogError($"{TAG} Request exception: {exception}");
            Fail("Unable to request the Free Play result.");
        }
    }

    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // An unfinished state counts as no response and opens the timeout screen.
        if (response == null || request.State != HTTPRequestStates.Finished)
        {
            ShowConnectionTimeout();
            Fail("The result server did not respond.");
            return;
        }

        Debug.Log($"{TAG} Raw response: {response.DataAsText}");

        try
        {
            JObject json = JObject.Parse(response.DataAsText);
            string responseCode = json["response_code"]?.ToString();

            if (!response.IsSuccess || responseCode != APIResponseCode.SUCCESS)
            {
                // Example: code "X" with no message fails with "Result request failed: X".
                string message = json["message"]?.ToString() ?? $"Result request failed: {responseCode}";
                Fail(message); return;
            }

            GameData.FreePlayResultResponse result =
                JsonConvert.DeserializeObject<GameData.FreePlayResultResponse>(response.DataAsText);

            // A success reply without data is a failure, and GameData keeps its previous result.
            if (result == null || result.data == null)
            {
                Fail("The result response contains no data."); return;
            }

            if (GameData.Instance != null)
                GameData.Instance.freePlayResultResponse = result;

            successCallback?.Invoke(result);
        }
        catch (Exception exception)
        {
            Debug.LogError($"{TAG} Response parse error: {exception}");
            Fail("The result response could not be read.");
        }
    }

    private void ShowConnectionTimeout()
    {
        if (UiManager.Instance == null) return;
        UiManager.Instance.SetConnectionTimeoutScreen(true);
        UiManager.Instance.connectionTimeoutRetryAction = Retry;
    }

    public void Retry()
    {
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetNoInternetScreen(false);
            UiManager.Instance.SetConnectionTimeoutScreen(false);
        }

        // Resends from the stored fields without checking the connection again.
        SendRequest();
    }

    private void Fail(string message)
    {
        Debug.LogWarning($"{TAG} {message}");
        failureCallback?.Invoke(message);
    }
}
