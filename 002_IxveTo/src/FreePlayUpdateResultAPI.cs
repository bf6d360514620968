/*
 * Uploads the stats of a finished free-play run and, on success, records the returned
 * freeplay_user_data_id in the session so the result screen can be shown. APIUpdateFreePlayResult
 * copies every argument into fields, and SendRequest builds its payload from those fields, which
 * lets the no-internet callback, the connection-timeout callback and the timed auto retry resend
 * the same data. Failed transport states and 5xx replies schedule a resend after 4 seconds, while
 * a missing or unreadable response opens the connection-timeout screen instead. Each failure is
 * also passed to Fail, so the failure callback can fire once per attempt, including auto retries.
 */
using System;
using System.Collections.Generic;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;

[Serializable]
public class FreePlayLapData
{
    public int lap;
    public float time;
}

[Serializable]
public class FreePlayUpdateResultPayload
{
    public string game_id;
    public string user_id;
    public float best_time;
    /// <summary>
    /// Serialized as a JSON array of lap and time objects.
    /// </summary>
    public List<FreePlayLapData> lap_json;
    public float top_speed;
    public float acceleration;
    public float best_lap;
    public float average_lap;
}

public class FreePlayUpdateResultAPI : BaseApiManager
{
    private const string updateFreePlayResultURLPath = "organizer/update-free-play-result";
    private const string TAG = "[FreePlayUpdateResultAPI]";

    // ── Singleton ────────────────────────────────────────────────────
    public static FreePlayUpdateResultAPI Instance { get; private set; }

    // ── Stored while waiting for No-Internet popup response ──────────
    private string _gameId;
    private string _userId;
    private float _bestTime;
    /// <summary>
    /// The caller's list is kept by reference, so changes made to it before a retry are included in
    /// the resend.
    /// </summary>
    private List<FreePlayLapData> _lapJson;
    private float _topSpeed;
    private float _acceleration;
    private float _bestLap;
    private float _averageLap;
    private Action<GameData.FreePlayUpdateResultResponse> _successCallback;
    private Action<string> _failureCallback;

    private void Awake()
    {
        if (Instance != null && Instance != this) { Destroy(gameObject); return; }
        Instance = this;
    }

    protected override void Start() { base.Start(); }

    public void APIUpdateFreePlayResult(
        string gameId,
        string userId,
        float bestTime,
        List<FreePlayLapData> lapJson,
        float topSpeed,
        float acceleration,
        float bestLap,
        float averageLap,
        Action<GameData.FreePlayUpdateResultResponse> onSuccess = null,
        Action<string> onFailure = null)
    {
        _gameId = gameId;
        _userId = userId;
        _bestTime = bestTime;
        _lapJson = lapJson;
        _topSpeed = topSpeed;
        _acceleration = acceleration;
        _bestLap = bestLap;
        _averageLap = averageLap;
        _successCallback = onSuccess;
        _failureCallback = onFailure;

        // Arguments are stored before this check, so a later retry repeats the same missing ids.
        if (string.IsNullOrWhiteSpace(gameId) || string.IsNullOrWhiteSpace(userId))
        {
            Fail("Game ID or User ID is missing."); return;
        }

        if (UiManager.Instance != null && !UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No Internet");
            UiManager.Instance.SetNoInternetScreen(true);
            // The callback goes back through this method, so validation and the connection check
            // run again.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            Fail("No internet connection."); return;
        }

        SendRequest();
    }

    private void SendRequest()
    {
        try
        {
            FreePlayUpdateResultPayload payload = new FreePlayUpdateResultPayload
            {
                game_id = _gameId,
                user_id = _userId,
                best_time = _bestTime,
                lap_json = _lapJson,
                top_speed = _topSpeed,
                acceleration = _acceleration,
                best_lap = _bestLap,
                average_lap = _averageLap
            };

            string url = GetApiUrl("v2/", updateFreePlayResultURLPath);
            Debug.Log($"[FreePlayUpdateResultAPI] URL → {url}");
            Debug.Log($"[FreePlayUpdateResultAPI] Payload → {JsonConvert.SerializeObject(payload)}");

            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForUpdateFreePlayResult);
            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream = new JSonDataStream<FreePlayUpdateResultPayload>(payload);
            request.Send();
        }
        catch (Exception exception)
        {
            Debug.LogError($"{TAG} Exception → {exception}");
            Fail("Unable to send Free Play result.");
        }
    }

    private void ResponseForUpdateFreePlayResult(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback — State: {request.State}");

        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                HandleFinishedResponse(response);
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogWarning($"{TAG} Request failed: {request.State}");
                // The retry is scheduled and the failure is still reported, so callers hear about
                // every failed attempt.
                AttemptAutoRetry();
                Fail($"Request failed: {request.State}");
                break;
        }
    }

    private void HandleFinishedResponse(HTTPResponse response)
    {
        Debug.Log($"[FreePlayUpdateResultAPI] Raw Response → {response.DataAsText}");

        try
        {
            JObject jsonObject = JObject.Parse(response.DataAsText);
            string responseCode = jsonObject["response_code"]?.ToString();

            if (!response.IsSuccess || responseCode != APIResponseCode.SUCCESS)
            {
                string apiMessage = jsonObject["message"]?.ToString() ?? $"Update result failed: {responseCode}";
                Debug.LogWarning($"[FreePlayUpdateResultAPI] API Error → {apiMessage}");
                // A server error (5xx) auto-retries every 4 seconds; a rejection is reported once
                // and not resent, as it would only be rejected again.
                if (response.StatusCode >= 500) AttemptAutoRetry();
                Fail(apiMessage);
                return;
            }

            GameData.FreePlayUpdateResultResponse result =
                JsonConvert.DeserializeObject<GameData.FreePlayUpdateResultResponse>(response.DataAsText);

            // ── Store response ──
            if (GameData.Instance != null)
                GameData.Instance.freePlayUpdateResultResponse = result;

            // ── Store freeplay_user_data_id for view-result API ──
            if (GameSessionManager.Instance != null)
            {
                // Only a non-empty id is stored, and only then is the result screen flag raised
                // for the session.
                if (result?.data != null && !string.IsNullOrEmpty(result.data.freeplay_user_data_id))
                {
                    GameSessionManager.Instance.FreeplayUserDataId = result.data.freeplay_user_data_id;
                    GameSessionManager.Instance.showFreePlayResultScreen = true;
                    Debug.Log($"[FreePlayUpdateResultAPI] FreeplayUserDataId stored: {result.data.freeplay_user_data_id}");
                }
            }

            Debug.Log("[FreePlayUpdateResultAPI] Free Play result updated successfully.");
            _successCallback?.Invoke(result);
        }
        catch (Exception exception)
        {
            // A reply that cannot be parsed is handled like no reply and opens the timeout screen.
            Debug.LogError($"{TAG} JSON Parse Error → {exception}");
            HandleNoResponse();
        }
    }

    private void AttemptAutoRetry()
    {
        Debug.LogWarning("[FreePlayUpdateResultAPI] Retrying in 4 seconds...");
        // Cancelling first leaves at most one pending resend even after repeated failures.
        CancelInvoke("SendRequest");
        // Invoke calls the private SendRequest by name; it resends the stored fields without
        // rechecking the connection.
        Invoke("SendRequest", 4f);
    }

    private void HandleNoResponse()
    {
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true);
            UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
        }
        Fail("Server did not respond.");
    }

    /// <summary>
    /// Goes through the public entry point, so validation and the connection check run again.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance != null)
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false);
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
        }
        APIUpdateFreePlayResult(_gameId, _userId, _bestTime, _lapJson,
            _topSpeed, _acceleration, _bestLap, _averageLap,
            _successCallback, _failureCallback);
    }

    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance != null)
            UiManager.Instance.SetNoInternetScreen(false);

        APIUpdateFreePlayResult(_gameId, _userId, _bestTime, _lapJson,
            _topSpeed, _acceleration, _bestLap, _averageLap,
            _successCallback, _failureCallback);
    }

    private void Fail(string message)
    {
        Debug.LogWarning($"[FreePlayUpdateResultAPI] {message}");
        _failureCallback?.Invoke(message);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops a pending auto retry and clears both screen actions, even ones another component
        // set, so the popups cannot call into a disabled component.
        CancelInvoke("SendRequest");
        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }
}
