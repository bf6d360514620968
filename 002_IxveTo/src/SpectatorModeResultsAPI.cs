/*
 * Asks the server for a match's stage details and, based on whether the response lists any
 * qualifiers, either opens the qualifier popup or starts the spectator exit.
 * APIforSpectatorModeResults stores the payload and calls Internal_PerformRequest. That method
 * posts the payload, or, when there is no connection, shows UiManager's no-internet screen and
 * registers NoInternetConnectCallBack. That callback, its 0.4-second delayed check and
 * ConnectionTimeoutRetryCallBack all resend the stored payload once the connection is back. The
 * parsed response is stored in GameData before the UI branches on its qualifier list.
 */
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using IxveTo;
using System;

[System.Serializable]
public class SpectatorModeResultsPayload
{
    public string match_id;
    public string stage_id;
}

public class SpectatorModeResultsAPI : BaseApiManager
{
    string startMatchURL = "gameplay/stage-details";

    private const string TAG = "[SpectatorModeResultsAPI]";

    /// <summary>
    /// Kept so that each reconnection callback can resend the same request without the caller
    /// supplying it again.
    /// </summary>
    SpectatorModeResultsPayload spectator_payload;

    public event Action OnStartMatchSuccess;

    public static SpectatorModeResultsAPI Instance { get; private set; }
    /// <summary>
    /// The response handler uses this to toggle popups and start Race_Manager coroutines; this
    /// class does not assign it.
    /// </summary>
    public Race_Manager raceManager;

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    protected override void Start()
    {
        base.Start();
    }
    public void APIforSpectatorModeResults(SpectatorModeResultsPayload payLoad)
    {
        UiManager.Instance.SetLoadingScreen(true);
        Debug.Log($"{TAG} APIforPlayerStatus() called");

        // JsonUtility output is used only for the log line; the request body comes from
        // JSonDataStream.
        string json = JsonUtility.ToJson(payLoad, false);
        Debug.Log($"{TAG} 📦 Payload Data: \n{json}");

        spectator_payload = payLoad;
        Debug.Log("SpectatorModeResultsPayload"+payLoad);
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        if (!UiManager.Instance.IsInternetAvailable())
        {
            // With no connection it makes no request. It swaps the loading screen for the
            // no-internet screen and registers NoInternetConnectCallBack as that screen's action.
            Debug.LogWarning($"{TAG} ❌ No Internet. UI will handle reconnection.");
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            var request = HTTPRequest.CreatePost(GetApiUrl("v1/", startMatchURL), ResponseForAPIforSpectatorModeResults);
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<SpectatorModeResultsPayload>(spectator_payload);
            Debug.Log($"{TAG} Sending HTTP Request...");
            request.Send();
        }
        catch (Exception ex)
        {
            // A send exception is only logged. No retry starts, and the loading screen shown by
            // the entry method stays as it is.
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
        }
    }
    private void ResponseForAPIforSpectatorModeResults(HTTPRequest request, HTTPResponse response)
    {
        // Hidden first on every outcome, including failures that only log.
        UiManager.Instance.SetLoadingScreen(false);


        // 🔹NORMAL FLOW
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                if (response.IsSuccess)
                {
                    JObject json = JObject.Parse(response.DataAsText);

                    UiManager.Instance.SetLoadingScreen(false);

                    // A successful HTTP response with any other response_code does nothing
                    // further.
                    if (json["response_code"]?.ToString() == APIResponseCode.SUCCESS)
                    {
                        var result =
                            JsonConvert.DeserializeObject<GameData.SpectatorMatchSummaryResponse>(
                                response.DataAsText);
                        GameData.Instance.spectatorMatchSummaryResponse = result;
                        // A missing data object, a missing qualifiers list and an empty list are
                        // all treated the same way.
                        var qualifiers = result?.data?.qualifiers;
                        if (qualifiers == null || qualifiers.Count == 0)
                        {
                            Debug.Log("❌ No qualifiers → Do NOT open popup");

                            // 🔥 close popup
                            if (raceManager.spectatorQualifierPopup != null)
                            {
                                // The spectator exit sequence starts only for spectators, and only
                                // when the qualifier popup reference exists.
                                raceManager.spectatorQualifierPopup.SetActive(false);
                                
                                if (GameSessionManager.Instance.isSpectator)
                                {
                                   StartCoroutine(raceManager.SpectatorExitSequence());
                                }
                            }

                            return;
                        }

                        // When qualifiers exist, the summary popup is swapped for the qualifier
                        // popup, the UI is filled from the stored response, and Race_Manager's
                        // qualifier callback coroutine is started.
                        if (raceManager.spectatorMatchSummaryPopup != null)
                        {
                            raceManager.spectatorMatchSummaryPopup.SetActive(false);
                        }

                        if (raceManager.spectatorQualifierPopup != null)
                        {
                            raceManager.spectatorQualifierPopup.SetActive(true);
                        }

                        if (SpectatorQualifiersScript.Instance != null)
                        {
                            Debug.Log("✅ Showing Qualifiers UI");
                            SpectatorQualifiersScript.Instance.PopulateUI(result);
                        }

                        StartCoroutine(raceManager.SpectatorQualifierAPICallBack());
                    }
                }
                else
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed. StatusCode ➜ {response.StatusCode}");
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                // Transport failures are only logged, with no retry or reconnect screen.
                Debug.LogError($"{TAG} ❌ Request failed with state: {request.State}");
                break;
        }
    }

    #region NETWORK RECONNECTION LOGIC '
    /// <summary>
    /// Resends only if the connection is back; otherwise it leaves the timeout screen as it is.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforSpectatorModeResults(spectator_payload);
        }
    }

    /// <summary>
    /// When still offline, it closes the screen and shows the loading screen while a delayed check
    /// runs, instead of retrying at once.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        // Close popup
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforSpectatorModeResults(spectator_payload);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // The method is invoked by name after 0.4 seconds; CancelInvoke in OnDisable drops a
        // pending check.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforSpectatorModeResults(spectator_payload);
        }
        else
        {
            // Still offline: re-shows the no-internet screen, whose registered action leads back
            // to NoInternetConnectCallBack on the next press.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    protected override void OnDisable()
    {
        base.OnDisable();
        // Cancels a pending delayed internet check and clears UiManager's reconnect actions, so
        // neither can call into the disabled object.
        CancelInvoke();
        // 🔹 Reset UiManager to prevent stale callbacks
        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Drops all subscribers, and clears the singleton only when this object is the registered
        // instance.
        OnStartMatchSuccess = null;

        if (Instance == this) Instance = null;
    }
}
