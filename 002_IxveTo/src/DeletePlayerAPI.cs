/*
 * Deletes a player account with a JSON POST to "v1/player/deleting-player" and reports the outcome
 * through optional callbacks. Success needs both an HTTP success and a SUCCESS response_code in
 * the body. Everything else, including no internet, a build exception, a null response and a body
 * that cannot be parsed, calls onFailure. The callbacks are cached in two fields for the one
 * request in flight and cleared once it resolves.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

// [1] Data Classes
[Serializable]
public class DeletePlayerPayload
{
    public string user_id;
}

// [2] API Class

public class DeletePlayerAPI : BaseApiManager
{
    private const string TAG = "[DeletePlayerAPI]";
    private const string ENDPOINT = "player/deleting-player";

    // ---- Singleton ----
    public static DeletePlayerAPI Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else { Destroy(gameObject); return; }
    }

    protected override void Start() { base.Start(); }

    // ---- Callback cache ----
    private Action _onSuccess;
    /// <summary>
    /// Single-slot cache: a second call before the reply overwrites the first caller's callbacks.
    /// </summary>
    private Action _onFailure;

    // Delete Player
    // Calls POST v1/player/deleting-player
    // onSuccess (optional) — called on HTTP success AND a SUCCESS response_code
    // onFailure (optional) — called on HTTP error OR any other response_code
    public void APIDeletePlayer(string userId,
                                 Action onSuccess = null,
                                 Action onFailure = null)
    {
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} No internet — delete player skipped");
            onFailure?.Invoke();
            return;
        }

        try
        {
            // Cached before the request is built, so the exception handler below can report a
            // failure that happens while building.
            _onSuccess = onSuccess;
            _onFailure = onFailure;

            // The version prefix differs from the other notification and contact endpoints;
            // GetApiUrl combines it with ENDPOINT.
            string url = GetApiUrl("v1/", ENDPOINT);
            Debug.Log($"{TAG} URL: {url}");

            HTTPRequest request = HTTPRequest.CreatePost(url, OnResponse);

            var payload = new DeletePlayerPayload { user_id = userId };
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            Debug.Log($"{TAG} Payload: {json}");

            request.SetHeader("Content-Type", "application/json");
            request.UploadSettings.UploadStream =
                new JSonDataStream<DeletePlayerPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            // A throw before Send is reported through onFailure, and both fields are cleared at
            // once, because no response will arrive to clear them.
            Debug.LogError($"{TAG} Exception: {ex}");
            _onFailure?.Invoke();
            _onSuccess = null;
            _onFailure = null;
        }
    }

    // Response Handler
    private void OnResponse(HTTPRequest request, HTTPResponse response)
    {
        // A missing response takes the failure path and clears both callbacks.
        if (response == null) { Debug.LogError($"{TAG} Response is NULL"); _onFailure?.Invoke(); _onSuccess = null; _onFailure = null; return; }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // An HTTP success alone is not enough; the body's response_code is checked as
                // well.
                if (response.IsSuccess)
                {
                    // Parse response_code from body
                    try
                    {
                        // Parsing sits inside try, so a body that is not JSON is reported as a
                        // failure rather than escaping the callback.
                        JObject json = JObject.Parse(response.DataAsText);
                        string responseCode = json["response_code"]?.ToString();

                        // A body whose response_code equals APIResponseCode.SUCCESS calls
                        // onSuccess. Any other value, including a missing key that gives null,
                        // calls onFailure.
                        if (responseCode == APIResponseCode.SUCCESS)
                        {
                            Debug.Log($"{TAG} Delete player success");
                            _onSuccess?.Invoke();
                        }
                        else
                        {
                            Debug.LogWarning($"{TAG} API error code: {responseCode}");
                            _onFailure?.Invoke();
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogError($"{TAG} Parse error: {ex.Message}");
                        _onFailure?.Invoke();
                    }
                }
                else
                {
                    Debug.LogWarning($"{TAG} HTTP failed — {response.StatusCode}: {response.Message}");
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
        // Cleared after every state, so a later response cannot reuse these callbacks.
        _onSuccess = null;
        _onFailure = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        if (Instance == this) Instance = null;
    }
}
