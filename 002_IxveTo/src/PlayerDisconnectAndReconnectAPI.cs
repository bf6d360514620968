/*
 * Reports a player's match connection status to the server as a JSON POST and sends the outcome
 * either to caller-supplied callbacks or to UiManager screens. APIforPlayerStatus stores the
 * payload and both callbacks in fields, checks connectivity, and sends the request.
 * ResponseCallback later reads those same fields to decide which callback to run. When no failure
 * callback is stored, a failure opens the no-internet or connection-timeout screen instead. The
 * retry buttons on those screens call this class's handlers, which resend the stored payload, so
 * they depend on an earlier call having set status_payload.
 */
using Best.HTTP;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

/// <summary>
/// Sent as the status_json object inside PlayerStatusPayload; the field names become the JSON keys,
/// so renaming a field changes what is sent.
/// </summary>
[Serializable]
public class DisconnectPayload
{
    public string reason;
    public int position;
    public int damagePercentage;
}

[Serializable]
public class PlayerStatusPayload
{
    public string match_id;
    public string player_id;
    public string status;

    /// <summary>
    /// A nested object rather than a string, so it is sent as a JSON object under the status_json
    /// key.
    /// </summary>
    public DisconnectPayload status_json;
}

public class PlayerDisconnectAndReconnectAPI : BaseApiManager
{
    const string TAG = "[PlayerDisconnectAndReconnectAPI]";
    /// <summary>
    /// These fields hold request state between the call and its asynchronous response. The retry
    /// handlers resend status_payload, so it must be the last payload passed in.
    /// </summary>
    private PlayerStatusPayload status_payload;
    private Action pendingSuccessCallback;
    private Action pendingFailureCallback;
    string playerDisconnectAndReconnectAPIURL = "gameplay/match/connect-status";

    public static PlayerDisconnectAndReconnectAPI Instance
    {
        get; private set;
    }

    /// <summary>
    /// The first instance becomes Instance; any later copy destroys its whole GameObject, not just
    /// this component.
    /// </summary>
    void Awake()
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
    /// Calling again before a response arrives overwrites the stored payload and callbacks, so the
    /// earlier response will run the newer callbacks.
    /// </summary>
    public void APIforPlayerStatus(PlayerStatusPayload payload,
                                   Action onSuccess = null,
                                   Action onFailure = null)
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] APIforPlayerStatus() called");
        // This JSON is only logged; the body that is sent is built from payload by the upload
        // stream below.
        string json = JsonUtility.ToJson(payload, false);
        Debug.Log($"[PlayerDisconnectAndReconnectAPI] 📦 Payload Data: \n{json}");

        status_payload = payload;
        pendingSuccessCallback = onSuccess;
        pendingFailureCallback = onFailure;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[PlayerDisconnectAndReconnectAPI] ❌ No Internet");

            // A caller's failure callback replaces the no-internet screen. It is cleared after it
            // runs so it fires once, while the success callback stays stored.
            if (pendingFailureCallback != null)
            {
                pendingFailureCallback();
                pendingFailureCallback = null;
                return;
            }

            // The no-internet callback is assigned to UiManager here, so this screen's button
            // retries this request.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            UiManager.Instance.SetNoInternetScreen(true, true);
            return;
        }

        try
        {
            // Shown before sending; ResponseCallback or the catch below hides it.
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", playerDisconnectAndReconnectAPIURL);
            var req = HTTPRequest.CreatePost(url, ResponseCallback);

            req.UploadSettings.UploadStream =
                new Best.HTTP.Request.Upload.JSonDataStream<PlayerStatusPayload>(payload);

            req.Send();
        }
        catch (Exception ex)
        {
            // Only exceptions thrown while building or sending the request land here; neither
            // stored callback is invoked, and both stay pending.
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    /// <summary>
    /// Success needs all three: a finished request, an HTTP success status, and a response_code
    /// equal to APIResponseCode.SUCCESS. Every other outcome runs the stored failure callback or,
    /// without one, the timeout popup.
    /// </summary>
    void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                if (response.IsSuccess)
                {
                    var json = JObject.Parse(response.DataAsText);
                    string responseCode = json["response_code"]?.ToString();

                    if (responseCode == APIResponseCode.SUCCESS)
                    {
                        Debug.Log("[PlayerDisconnectAndReconnectAPI] 🎉 SUCCESS. Executing Callback...");

                        // ⭐ EXECUTE THE SUCCESS CALLBACK
                        pendingSuccessCallback?.Invoke();
                        // Both are cleared after success so a later response or retry cannot run
                        // them again.
                        pendingSuccessCallback = null;
                        pendingFailureCallback = null;
                    }
                    else
                    {
                        Debug.LogWarning($"[PlayerDisconnectAndReconnectAPI] ⚠ API Error: {responseCode}");

                        // A readable response with a non-success code is treated like a failure;
                        // without a failure callback, the timeout popup offers a retry.
                        if (pendingFailureCallback != null)
                        {
                            pendingFailureCallback();
                            pendingFailureCallback = null;
                        }
                        else
                        {
                            HandleNoResponse();
                        }
                    }
                }
                else
                {
                    // A failed HTTP response is parsed as JSON too; a body that is not JSON leaves
                    // the message empty.
                    string message = null;
                    try
                    {
                        var json = JObject.Parse(response.DataAsText);
                        message = json["message"]?.ToString();
                    }
                    catch (Exception)
                    {
                    }

                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode} {message}");

                    if (pendingFailureCallback != null)
                    {
                        pendingFailureCallback();
                        pendingFailureCallback = null;
                    }
                    else
                    {
                        HandleNoResponse();
                    }
                }

                // The loading screen is hidden here on a finished request; for the error states it
                // is hidden before the failure callback or by HandleNoResponse.
                UiManager.Instance.SetLoadingScreen(false);
                break;


            // These are transport-level failures, and response is not read on these paths.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:

                if (pendingFailureCallback != null)
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    pendingFailureCallback();       // ⭐ CALL FAILURE CALLBACK
                    pendingFailureCallback = null;
                }
                else
                {
                    HandleNoResponse();
                }
                break;
        }
    }
    /// <summary>
    /// Fallback when no failure callback is stored: hides the loading screen and opens the retry
    /// popup.
    /// </summary>
    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // UiManager holds a single retry action, so this replaces any action another API placed
        // there.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] Retry Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PlayerDisconnectAndReconnectAPI] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            // The timeout screen is hidden with both values of the second flag before resending.
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // Only the stored success callback is passed on, so the retried request has no failure
            // callback and any further failure goes to the popups.
            APIforPlayerStatus(status_payload, pendingSuccessCallback);
            return;
        }

        Debug.LogWarning("[PlayerDisconnectAndReconnectAPI] Internet Still Not Available");
        // Still offline: the timeout screen stays up, shown with the second flag true, and nothing
        // is resent.
        UiManager.Instance.SetConnectionTimeoutScreen(true, true);
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PlayerDisconnectAndReconnectAPI] Internet Available → Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforPlayerStatus(status_payload, pendingSuccessCallback);
        }
        else
        {
            Debug.LogWarning("[PlayerDisconnectAndReconnectAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(false, true);
            // The loading screen covers the 0.4-second wait before the delayed recheck.
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }
    public void CheckInternetWithDelay()
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] Checking Internet after delay (0.4s)");
        // Invoke runs by method name after 0.4 seconds of scaled time; CancelInvoke in OnDisable
        // drops it.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Makes a single check. If the connection is still down, it restores the no-internet screen
    /// and hides loading, and the next retry waits for another button press.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[PlayerDisconnectAndReconnectAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PlayerDisconnectAndReconnectAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforPlayerStatus(status_payload, pendingSuccessCallback);
        }
        else
        {
            Debug.LogWarning("[PlayerDisconnectAndReconnectAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
        pendingSuccessCallback = null;
        pendingFailureCallback = null;

        if (UiManager.Instance != null)
        {
            // These UiManager slots are cleared whether or not this class set them, so disabling
            // this object also unwires another API's retry handler.
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered instance clears Instance, so a duplicate destroyed in Awake leaves
        // the live one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
