/*
 * Sends the host's final match summary to the server once. On failure it waits up to thirty
 * seconds for a connection, then either resends or closes the match. APIforHostFinalResultUpdate
 * blocks duplicates with two flags, stores the payload and calls Internal_PerformRequest, which
 * either posts the payload or goes straight to StartAutoRetrySequence. ResponseCallback then picks
 * one of three outcomes: success, match cancellation or another retry window. The retry coroutine
 * polls connectivity once a second and calls OnRetry, which re-enters the main call with the
 * stored payload. Every exit path clears isApiCallInProgress so a retry can pass the guard, and
 * autoRetryCoroutine doubles as the "waiting" flag that IsRetrying reads.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TMPro; 
using System.Collections;

public class HostFinalResultUpdateAPI : BaseApiManager
{
    private const string TAG = "[HostFinalResultUpdateAPI]";
    /// <summary>
    /// Relative endpoint path; Internal_PerformRequest passes it to GetApiUrl together with the
    /// "v21/" prefix.
    /// </summary>
    private string hostFinalResultUpdateAPIURL = "game-play/host/match/result";
    
    /* ================= PAYLOAD ================= */
    public HostFinalSummaryPayload status_payload;
    /// <summary>
    /// Looked up in Start with FindFirstObjectByType, so it is null when the scene has no
    /// Race_Manager.
    /// </summary>
    public IxveTo.Race_Manager race_Manager;
    
    /* ================= STATE ================= */
    public bool isResultApiSuccess = false;
    /// <summary>
    /// Lock against overlapping sends. It is set just before sending and cleared either in
    /// ResponseCallback or on a local failure.
    /// </summary>
    private bool isApiCallInProgress = false;
    /// <summary>
    /// While this is non-null, StartAutoRetrySequence returns early, so only one 30-second window
    /// runs at a time.
    /// </summary>
    private Coroutine autoRetryCoroutine; // Tracks 30s countdown

    /* ================= SINGLETON ================= */
    public static HostFinalResultUpdateAPI Instance { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton. Any later copy destroys its whole GameObject, not
    /// just this component.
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

    protected override void Start()
    {
        // Race_Manager is resolved before base.Start runs; every later call on it goes through
        // this field.
        race_Manager = FindFirstObjectByType<IxveTo.Race_Manager>();
        base.Start();
    }

    /* ================= PUBLIC CHECK ================= */
    public bool IsRetrying()
    {
        // Return true only if our logic is actively waiting
        return autoRetryCoroutine != null;
    }

    /* ================= MAIN API CALL ================= */
    public void APIforHostFinalResultUpdate(HostFinalSummaryPayload payload)
    {
        // After a confirmed success, any further call, including one from OnRetry, is ignored.
        if (isResultApiSuccess)
        {
            Debug.LogWarning($"[HostFinalResultUpdateAPI] ⚠️ Result already sent successfully. Blocking duplicate call.");
            return;
        }

        // A second call while a request is pending is dropped rather than queued.
        if (isApiCallInProgress)
        {
            Debug.LogWarning($"[HostFinalResultUpdateAPI] ⏳ API Call already in progress. Blocking spam.");
            return;
        }

        Debug.Log("[HostFinalResultUpdateAPI] APIforHostFinalResultUpdate() called");
        
        // Set before any UI changes or network work, so re-entry during the send is blocked.
        isApiCallInProgress = true; 
        // Kept so OnRetry can resend exactly the same payload after a failure.
        status_payload = payload;

        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            race_Manager.commonPanel.SetActive(false);
        }
        
        if (race_Manager != null)
        {
            // Exit buttons stay disabled during the send; StartAutoRetrySequence turns them back
            // on if the send fails.
            race_Manager.SetExitButtonInteractableForAll(false);
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try {
            // Serialization here is only for the log. If it throws, the error is logged and the
            // request still goes out.
            string log = JsonConvert.SerializeObject(status_payload, Formatting.Indented);
            Debug.Log($"[HostFinalResultUpdateAPI] 📤 Sending Host Final Payload:\n{log}");
        } catch (System.Exception ex) {
            Debug.LogError($"[HostFinalResultUpdateAPI] Error serializing payload: {ex.Message}");
        }

        // 2. IF NO INTERNET -> GO TO AUTO-RETRY LOGIC
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[HostFinalResultUpdateAPI] ❌ No Internet. Moving to Auto-Retry Logic.");
            
            // The lock is released before the retry window opens so the later OnRetry call can
            // pass the in-progress guard.
            isApiCallInProgress = false; // Release lock
            
            StartAutoRetrySequence(); 
            return; 
        }

        // 3. IF INTERNET IS OK -> PROCEED
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            // ResponseCallback runs when the request ends, whatever the outcome.
            HTTPRequest request = HTTPRequest.CreatePost(
                GetApiUrl("v21/", hostFinalResultUpdateAPIURL),
                ResponseCallback
            );

            // The body is the stored payload streamed as JSON.
            request.UploadSettings.UploadStream =
                new JSonDataStream<HostFinalSummaryPayload>(status_payload);

            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
            // An exception thrown while building or sending the request also releases the lock and
            // opens the retry window.
            isApiCallInProgress = false; 
            
            StartAutoRetrySequence();
        }
    }

    /* ================= RESPONSE ================= */
    private void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered | State: {request.State}");
        // Cleared first, for every request state, so any branch below can start a fresh attempt.
        isApiCallInProgress = false; 

        switch (request.State)
        {
            // Every transport-level failure is handled the same way: hide loading and open the
            // retry window.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.Aborted:
                {
                    Debug.LogError("[HostFinalResultUpdateAPI] ❌ Request Failed/Timed Out");
                    UiManager.Instance.SetLoadingScreen(false);
                    StartAutoRetrySequence(); 
                    break;
                }

            case HTTPRequestStates.Finished:
                {
                    // Check for specific cancelled match error code before generic parsing
                    string rawResponseCode = null;
                    // response_code is read from the raw JSON before IsSuccess is checked. This
                    // way a NOT_FOUND code cancels the match even when the HTTP status is not a
                    // success.
                    try {
                        if (!string.IsNullOrEmpty(response.DataAsText)) {
                            var rawJson = JObject.Parse(response.DataAsText);
                            rawResponseCode = rawJson["response_code"]?.ToString();
                        }
                    } catch (System.Exception ex) {
                        Debug.LogError($"[HostFinalResultUpdateAPI] Error reading response_code: {ex.Message}");
                    }

                    // If the body was empty or failed to parse, rawResponseCode stays null and
                    // handling continues below.
                    if (rawResponseCode == APIResponseCode.NOT_FOUND)
                    {
                        Debug.LogWarning($"[HostFinalResultUpdateAPI] ⚠️ Match not found on server. Match cancelled.");
                        UiManager.Instance.SetLoadingScreen(false);
                        StartCoroutine(ShowMatchCancelledAndExit());
                        break;
                    }

                    if (response.IsSuccess)
                    {
                        try
                        {
                            // Deserialized with JsonUtility. A parse exception goes to the catch,
                            // which opens the retry window.
                            var jsonResponse = UnityEngine.JsonUtility.FromJson<GameData.HostMatchResponse>(response.DataAsText);
                            Debug.Log("Host API Response : " + response.DataAsText);

                            if (jsonResponse.response_code == APIResponseCode.SUCCESS)
                            {
                                var rawJson = JObject.Parse(response.DataAsText);

                                JToken dataToken = rawJson["data"];

                                // Data counts as present only when it is a non-empty object or
                                // array. For example, "data": {}, "data": [], "data": null or
                                // "data": "ok" all fail this check.
                                bool isDataValid =
                                    (dataToken is JObject o && o.HasValues) ||
                                    (dataToken is JArray a && a.Count > 0);

                                if (!isDataValid)
                                {
                                    Debug.LogWarning("[HostFinalResultUpdateAPI] ⚠️ SUCCESS but no host data returned. Treating as match cancelled.");
                                    UiManager.Instance.SetLoadingScreen(false);
                                    StartCoroutine(ShowMatchCancelledAndExit());
                                    // Returns instead of breaking, so the SetLoadingScreen call
                                    // after the if/else is skipped; loading was already hidden
                                    // just above.
                                    return; 
                                }

                                Debug.Log("[HostFinalResultUpdateAPI] 🎉 HOST SUCCESS. Saving response...");
                                // Set before any UI work so that a retry loop still running sees
                                // it and stops.
                                isResultApiSuccess = true;

                                GameData.Instance.hostMatchResponse = jsonResponse;

                                // Stops any pending retry window so it cannot resend or force an
                                // exit after success.
                                if (autoRetryCoroutine != null) StopCoroutine(autoRetryCoroutine);

                                if (race_Manager != null && race_Manager.commonPanel != null)
                                {
                                    race_Manager.commonPanel.SetActive(false);
                                }

                                if (race_Manager != null) 
                                {
                                    // Multiplayer broadcasts the match end, and the two quick-race
                                    // modes run their own summary. Any other mode only hides the
                                    // loader.
                                    if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer) 
                                    { 
                                        race_Manager.BroadcastEndMatch(); 
                                    }
                                    else if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                                    {
                                        race_Manager.HostFinalSummaryForWindowAndTimetrailMode();
                                    }
                                    if (race_Manager.loader) race_Manager.loader.SetActive(false);
                                }
                            }
                            else
                            {
                                Debug.LogWarning($"[HostFinalResultUpdateAPI] API Error: {jsonResponse.response_code}");
                                StartAutoRetrySequence();
                            }
                        }
                        catch (System.Exception ex)
                        {
                            Debug.LogError($"[HostFinalResultUpdateAPI] Parse Error: {ex.Message}");
                            StartAutoRetrySequence();
                        }
                    }
                    else
                    {
                        Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode}");
                        StartAutoRetrySequence(); 
                    }

                    // Reached after success, an API error code or a parse error, but not after the
                    // early cancellation return.
                    UiManager.Instance.SetLoadingScreen(false);
                    break;
                }
        }
    }

    /// <summary>
    /// The retry window is stopped first so it cannot later show its own popup or leave the room
    /// while this exit runs.
    /// </summary>
    private IEnumerator ShowMatchCancelledAndExit()
    {
        if (autoRetryCoroutine != null)
        {
            StopCoroutine(autoRetryCoroutine);
            autoRetryCoroutine = null;
        }

        if (race_Manager != null && race_Manager.loader) race_Manager.loader.SetActive(false);

        // Hides the congratulations popup before the cancellation message appears.
        race_Manager.congratsPopup.SetActive(false);
        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            if (race_Manager.commonPanelMessage != null)
                race_Manager.commonPanelMessage.text = "Match cancelled for some reason, you are moving back.";
            race_Manager.commonPanel.SetActive(true);
        }

        // Real time is used so the three-second pause still passes when Time.timeScale is zero.
        yield return new WaitForSecondsRealtime(3f);

        if (race_Manager != null)
            race_Manager.HandleMatchCancelledExit();
    }

    // ---------------- AUTO-RETRY LOGIC ----------------

    private void StartAutoRetrySequence()
    {
        // A second failure while a window is already counting is ignored, so the 30-second limit
        // is not reset.
        if (autoRetryCoroutine != null) return; 

        Debug.Log("[HostFinalResultUpdateAPI] 🔄 Initializing 30s Auto-Retry window...");

        // Hide loading immediately on fail
        UiManager.Instance.SetLoadingScreen(false);
        if (race_Manager != null && race_Manager.loader) race_Manager.loader.SetActive(false);

        if (race_Manager != null) 
        {
            // The exit buttons disabled at the start of the call are re-enabled so the host can
            // leave while waiting.
            race_Manager.SetExitButtonInteractableForAll(true);
        }
        
        // Show "Data Not Sent" popup
        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            if (race_Manager.commonPanelMessage != null)
                race_Manager.commonPanelMessage.text = "Host data not sent. Please reconnect to internet to send final results.";

            race_Manager.commonPanel.SetActive(true);
        }

        // The stored handle marks the window as active for IsRetrying and for the guards in
        // StartAutoRetrySequence and OnRetry.
        autoRetryCoroutine = StartCoroutine(AutoRetryConnectionRoutine());
    }

    /// <summary>
    /// Each pass checks for success and connectivity before waiting one second. For example, if the
    /// connection returns after 12 waits, the loop breaks and OnRetry runs. After 30 waits with no
    /// connection, the timer reaches 30 and the timeout branch runs.
    /// </summary>
    private IEnumerator AutoRetryConnectionRoutine()
    {
        float timer = 0f;
        float maxWaitTime = 30f;
        bool internetFound = false;

        Debug.Log("⏳ [HostFinalResultUpdateAPI] Auto-Retry Clock Started (30s limit)");

        // The timer advances in whole seconds, so the float modulo check below fires exactly at 5,
        // 10, 15, 20, 25 and 30.
        while (timer < maxWaitTime)
        {
            if (isResultApiSuccess)
            {
                // Clears the handle before quitting so IsRetrying reports false after a success.
                autoRetryCoroutine = null;
                yield break;
            }

            if (UiManager.Instance.IsInternetAvailable())
            {
                internetFound = true;
                break;
            }

            yield return new WaitForSecondsRealtime(1f);
            timer += 1f;

            if (timer % 5f == 0)
            {
                Debug.Log($"{TAG} Retry Timer: {timer}s / {maxWaitTime}s");
            }
        }

        // Cleared before OnRetry runs, so that if the connection drops again, OnRetry can open a
        // fresh window.
        autoRetryCoroutine = null;

        if (internetFound)
        {
            Debug.Log("[HostFinalResultUpdateAPI] ✅ Internet Detected! Retrying Host API...");
            
            if (race_Manager != null && race_Manager.commonPanel != null)
            {
                race_Manager.commonPanel.SetActive(false);
            }

            // OnRetry checks connectivity again and re-enters the main call with the stored
            // payload.
            OnRetry();
        }
        else
        {
            Debug.LogError("[HostFinalResultUpdateAPI] ❌ 30s TIMEOUT REACHED. Host Force Exit.");

            if (race_Manager != null && race_Manager.commonPanel != null)
            {
                if (race_Manager.commonPanelMessage != null)
                    race_Manager.commonPanelMessage.text = "Host data failed to upload. Match closed.";

                race_Manager.commonPanel.SetActive(true);
            }

            // The timeout message stays up for three seconds before cleanup begins.
            yield return new WaitForSecondsRealtime(3f);

            if (race_Manager != null)
            {
                // Waits for the full cleanup coroutine to finish before leaving the room.
                yield return StartCoroutine(race_Manager.FullMemoryCleanup());
            }

            yield return new WaitForSecondsRealtime(2f);

            Debug.Log("[HostFinalResultUpdateAPI] [QUIT] Host Final API Failure. Leaving Photon Room.");
            GameSessionManager.Instance.isGraceDisconnect = true;
            // The host leaves the Photon room only after the message, the cleanup and a further
            // two-second pause.
            Photon.Pun.PhotonNetwork.LeaveRoom(true);
        }
    }

    /* ================= RETRY ================= */
    public void OnRetry()
    {
        Debug.Log("[HostFinalResultUpdateAPI] 🔄 Retry Execution Triggered");
        // Nothing is resent once the result has been accepted.
        if (isResultApiSuccess) return;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // While still offline, this opens a new window only if none is counting.
            if (autoRetryCoroutine == null) StartAutoRetrySequence();
            return;
        }

        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            race_Manager.commonPanel.SetActive(false);
        }

        // With no stored payload, nothing is sent and only the panel is hidden.
        if (status_payload != null)
        {
            if (race_Manager != null && race_Manager.loader != null)
                race_Manager.loader.SetActive(true);

            APIforHostFinalResultUpdate(status_payload);
        }
    }

    /* ================= CLEANUP ================= */
    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops any retry window and pending Invoke calls so nothing fires after the component is
        // disabled.
        StopRetryLogic();

        if (UiManager.Instance != null)
        {
            // Clears both actions on the shared UiManager, including ones registered by other
            // components such as the login API.
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the live singleton clears Instance, so a destroyed duplicate does not wipe out the
        // reference.
        if (Instance == this) Instance = null;
    }

    private void StopRetryLogic()
    {
        if (autoRetryCoroutine != null)
        {
            StopCoroutine(autoRetryCoroutine);
            autoRetryCoroutine = null;
        }
        CancelInvoke();
    }
}
