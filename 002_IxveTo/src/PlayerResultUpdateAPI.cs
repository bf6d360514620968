/*
 * Sends one player's race result to the server as a JSON POST, using two flags to block duplicate
 * and overlapping sends. APIforPlayerResultUpdate stores the payload and calls
 * Internal_PerformRequest. ResponseCallback then takes one of three paths: it passes the points to
 * Race_Manager and notifies the host, or it shows a match-cancelled message and exits, or it
 * starts an auto-retry coroutine. That coroutine checks connectivity once per real-time second for
 * up to 30 seconds. If the connection returns it resends through OnRetry, and otherwise it cleans
 * up and leaves the Photon room. The serializable classes below define the shapes of the result,
 * host summary, progress, lap and penalty payloads.
 */
using UnityEngine;
using Best.HTTP;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using IxveTo;
using System.Collections;
using System.Collections.Generic;
using System;
using TMPro;

/// <summary>
/// Handles the POST request to send a player's Individual Match Results.
/// </summary>
public class PlayerResultUpdateAPI : BaseApiManager
{
    private const string TAG = "[PlayerResultUpdateAPI]";
    /// <summary>
    /// Holds the last payload passed in, so OnRetry can resend exactly the same result after a
    /// failure.
    /// </summary>
    public IndividualMatchResult status_payload;
    public Race_Manager race_Manager;

    [Header("Status")]
    public bool isResultApiSuccess = false;

    /// <summary>
    /// Set when a send starts and cleared on the response callback, on a send exception, on no
    /// internet, and in StopRetryLogic. While set, a second send is rejected.
    /// </summary>
    private bool isApiCallInProgress = false;
    /// <summary>
    /// Relative path; GetApiUrl prefixes it with "v1/".
    /// </summary>
    private string playerResultUpdateAPIURL = "gameplay/match/result";
    /// <summary>
    /// Handle of the running retry routine. A non-null value means a retry is pending; IsRetrying
    /// reports this, and StartAutoRetrySequence uses it to avoid starting a second routine.
    /// </summary>
    private Coroutine autoRetryCoroutine;

    public static PlayerResultUpdateAPI Instance { get; private set; }

    private void Awake()
    {
        // The first instance keeps the static Instance, and any later instance destroys its own
        // GameObject.
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }

    protected override void Start()
    {
        // Looks up the scene's Race_Manager before base Start runs, replacing any reference set in
        // the inspector.
        race_Manager = FindFirstObjectByType<Race_Manager>();
        base.Start();
    }

    /// <summary>
    /// Entry point to send result.
    /// </summary>
    public void APIforPlayerResultUpdate(IndividualMatchResult payload)
    {
        // The success check runs before the in-progress check, so a delivered result is reported
        // as a duplicate rather than as spam.
        if (isResultApiSuccess)
        {
            Debug.LogWarning($"{TAG} ⚠️ Result already sent successfully. Blocking duplicate call.");
            return;
        }

        if (isApiCallInProgress)
        {
            Debug.LogWarning($"{TAG} ⏳ API Call already in progress. Blocking spam.");
            return;
        }

        Debug.Log($"{TAG} APIforPlayerResultUpdate() called");
        // Set before the request goes out, so a call made before the asynchronous response
        // callback arrives is rejected.
        isApiCallInProgress = true;
        isResultApiSuccess = false;
        status_payload = payload;
        // Hides commonPanel, which may still show the retry message from an earlier failed
        // attempt.
        if (race_Manager != null && race_Manager.commonPanel != null)
            race_Manager.commonPanel.SetActive(false);

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // This serialization only produces the log line. If it fails, the error is logged and
            // the send still goes ahead, because the upload stream serializes the payload on its
            // own.
            string json = JsonConvert.SerializeObject(status_payload, Formatting.Indented);
            Debug.Log($"{TAG} 📤 Sending Individual Result Payload:\n{json}");
        }
        catch (System.Exception ex)
        {
            Debug.LogError($"{TAG} Error serializing payload: {ex.Message}");
        }

        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"{TAG} ❌ No Internet. Moving to Auto-Retry.");
            // Clears the in-progress flag before retrying, so OnRetry can later get back through
            // the entry point's guard.
            isApiCallInProgress = false;
            StartAutoRetrySequence();
            return;
        }

        try
        {
            UiManager.Instance.SetLoadingScreen(true);
            var request = HTTPRequest.CreatePost(GetApiUrl("v1/", playerResultUpdateAPIURL), ResponseCallback);
            // Best.HTTP's JSonDataStream writes status_payload as the JSON request body.
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<IndividualMatchResult>(status_payload);
            request.Send();
        }
        catch (System.Exception ex)
        {
            // Any exception while building or sending the request hides the loading screen, clears
            // the in-progress flag and hands over to auto-retry.
            Debug.LogError($"{TAG} ❌ Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
            isApiCallInProgress = false;
            StartAutoRetrySequence();
        }
    }

    private void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered | State: {request.State}");
        // Cleared first on every outcome, so any retry path below can start a new send.
        isApiCallInProgress = false;

        if (response != null && response.DataAsText != null)
        {
            Debug.Log($"🔍 RAW SERVER DATA: {response.DataAsText}");
        }

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                string responseCode = null;

                // Read response_code so we can detect match_not_found before HTTP status checks
                try
                {
                    // An empty body or unparsable JSON leaves responseCode null, which falls
                    // through to the normal HTTP status handling below.
                    if (!string.IsNullOrEmpty(response.DataAsText))
                    {
                        JObject earlyJson = JObject.Parse(response.DataAsText);
                        responseCode = earlyJson["response_code"]?.ToString();
                    }
                }
                catch (System.Exception ex)
                {
                    Debug.LogError($"{TAG} Error reading response_code: {ex.Message}");
                }

                // 🔹 If server says match_not_found, treat as match cancelled with popup
                if (responseCode == APIResponseCode.NOT_FOUND)
                {
                    // Match-not-found ends the flow with no retry. The cancelled message and exit
                    // coroutine take over, and the function returns before the shared
                    // loading-screen reset.
                    Debug.LogWarning($"{TAG} ⚠️ Match not found on server. Match cancelled.");
                    UiManager.Instance.SetLoadingScreen(false);
                    StartCoroutine(ShowMatchCancelledAndExit());
                    return;
                }

                Debug.Log($"response : {response.DataAsText}");

                // HTTP success alone is not enough: response_code must also equal SUCCESS, and any
                // other code starts a retry.
                if (response.IsSuccess)
                {
                    try
                    {
                        JObject json = JObject.Parse(response.DataAsText);
                        string apiStatus = json["response_code"]?.ToString();

                        if (apiStatus == APIResponseCode.SUCCESS)
                        {
                            // 🔹 Safely handle null / empty "data"
                            JToken dataToken = json["data"];

                            // data may be an object, an array or something else. For example,
                            // {"data":[{"points":15}]} uses the first element, while "data":[] or
                            // "data":null leaves dataObject null, which leads to the cancelled
                            // path.
                            JObject dataObject = dataToken as JObject;

                            // Handle case where server returns [] or [ { ... } ]
                            if (dataObject == null)
                            {
                                JArray dataArray = dataToken as JArray;
                                if (dataArray != null && dataArray.Count > 0)
                                {
                                    dataObject = dataArray[0] as JObject;
                                }
                            }

                            // If still null or has no values, treat as Match Cancelled (with popup)
                            if (dataObject == null || !dataObject.HasValues)
                            {
                                Debug.LogWarning($"{TAG} ⚠️ SUCCESS but no player data returned. Treating as match cancelled.");

                                UiManager.Instance.SetLoadingScreen(false);
                                StartCoroutine(ShowMatchCancelledAndExit());
                                return;
                            }

                            // A missing points field or one that fails int parsing leaves 0. For
                            // example, 15 or "15" gives 15, but "15.5" gives 0.
                            int pointsReceived = 0;

                            if (dataObject["points"] != null)
                                int.TryParse(dataObject["points"].ToString(), out pointsReceived);

                            // A missing user_id is passed to Race_Manager as an empty string.
                            string playerUserId = dataObject["user_id"]?.ToString() ?? "";

                            Debug.Log($"{TAG} 🎉 SUCCESS. Points: {pointsReceived}");

                            // Marks the result as delivered, which blocks all further sends, and
                            // stops any retry routine still pending.
                            isResultApiSuccess = true;
                            if (autoRetryCoroutine != null) StopCoroutine(autoRetryCoroutine);

                            // ✅ Hide waiting UI — result confirmed
                            if (race_Manager != null && race_Manager.commonPanel != null)
                                race_Manager.commonPanel.SetActive(false);

                            if (race_Manager != null)
                            {
                                // Race_Manager receives the points before the host is notified;
                                // TriggerHostNextStep does nothing outside online multiplayer.
                                race_Manager.OnPointsReceived(playerUserId, pointsReceived);
                                TriggerHostNextStep();
                            }
                        }
                        else
                        {
                            Debug.LogWarning($"{TAG} ⚠ API Error: {apiStatus}");
                            StartAutoRetrySequence();
                        }
                    }
                    catch (System.Exception ex)
                    {
                        Debug.LogError($"{TAG} ❌ JSON Parsing Error: {ex.Message}");
                        StartAutoRetrySequence();
                    }
                }
                else
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode}");
                    StartAutoRetrySequence();
                }
                // Reached by every Finished branch that does not return early; the two cancelled
                // branches hide the loading screen themselves.
                UiManager.Instance.SetLoadingScreen(false);
                break;

            // Transport-level failures all start an auto-retry with no status check.
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} ❌ Request Failed/Timed Out. Starting Retry.");
                UiManager.Instance.SetLoadingScreen(false);
                StartAutoRetrySequence();
                break;
        }
    }
    /// <summary>
    /// Stops any retry, hides the loader and congrats popup, and shows the cancelled message on
    /// commonPanel for 3 real-time seconds before calling HandleMatchCancelledExit. Real-time waits
    /// keep running when Time.timeScale is 0.
    /// </summary>
    private IEnumerator ShowMatchCancelledAndExit()
    {
        // Stop any auto-retry & black screen logic
        if (autoRetryCoroutine != null)
        {
            StopCoroutine(autoRetryCoroutine);
            autoRetryCoroutine = null;
        }

        // Hide normal loader if active
        if (race_Manager != null && race_Manager.loader)
            race_Manager.loader.SetActive(false);

        if (race_Manager != null && race_Manager.congratsPopup != null)
            race_Manager.congratsPopup.SetActive(false);
        // Reuse commonPanel UI to show message
        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            if (race_Manager.commonPanelMessage != null)
            {
                race_Manager.commonPanelMessage.text =
                    "Match cancelled for some reason, you are moving back.";
            }

            race_Manager.commonPanel.SetActive(true);
        }

        // Show message for 3 seconds
        yield return new WaitForSecondsRealtime(3f);

        // Run the same cleanup the host uses, then send spectator-mode result API
        if (race_Manager != null)
            race_Manager.HandleMatchCancelledExit();
    }
    private void StartAutoRetrySequence()
    {
        // Returns early while a retry routine is running, so repeated failures do not stack
        // coroutines or re-show the message.
        if (autoRetryCoroutine != null) return;

        Debug.Log($"{TAG} 🔄 Starting Auto-Retry Sequence...");
        UiManager.Instance.SetLoadingScreen(false);
        if (race_Manager != null && race_Manager.loader) race_Manager.loader.SetActive(false);
        if (race_Manager != null && race_Manager.commonPanel != null )
        {
            if (race_Manager.commonPanelMessage != null)
            {
                race_Manager.commonPanelMessage.text = "Your data not send server please reconnect internet to send you data to server please connect your internet";
            }
            race_Manager.commonPanel.SetActive(true);
        }
        // The handle is stored here. The routine's first-frame yield makes sure this assignment
        // happens before the routine can clear it.
        autoRetryCoroutine = StartCoroutine(AutoRetryConnectionRoutine());
    }

    /// <summary>
    /// Returns true if auto-retry is actively waiting for internet.
    /// </summary>
    public bool IsRetrying()
    {
        return autoRetryCoroutine != null;
    }

    /// <summary>
    /// Polls connectivity with a float timer that grows by 1 after each 1-second real-time wait.
    /// Checks run at timer 0 through 29, so there are at most 30 checks. The progress log fires at
    /// 5, 10, ... 30, and the loop ends once timer reaches 30.
    /// </summary>
    private IEnumerator AutoRetryConnectionRoutine()
    {
        float timer = 0f;
        float maxWaitTime = 30f; // Wait 30s
        bool internetFound = false;

        Debug.Log("⏳ [PlayerResultUpdateAPI] Starting 30s Auto-Retry Check...");

        // Wait one frame so the caller stores this handle before the loop can clear it.
        yield return null;

        while (timer < maxWaitTime)
        {
            // A success that arrives while waiting ends the routine with no retry and no
            // disconnect.
            if (isResultApiSuccess)
            {
                autoRetryCoroutine = null;
                yield break;
            }

            if (UiManager.Instance.IsInternetAvailable())
            {
                internetFound = true;
                break;
            }

            // 🔹 Use WaitForSecondsRealtime
            // When the game pauses (if you were waiting for other players), this continues to tick.
            yield return new WaitForSecondsRealtime(1f);
            timer++;

            if (timer % 5 == 0) Debug.Log($"{TAG} Retry Timer: {timer}s / {maxWaitTime}s");
        }

        // The handle is cleared before retrying, so a failure during OnRetry can start a fresh
        // retry sequence.
        autoRetryCoroutine = null;

        if (internetFound)
        {
            Debug.Log($"{TAG} ✅ Internet Detected! Triggering API Retry...");
            if (race_Manager != null && race_Manager.commonPanel != null)
            {
                race_Manager.commonPanel.SetActive(false);
            }
            OnRetry();
        }
        else
        {
            Debug.LogError($"{TAG} ❌ 30s TIMEOUT REACHED. No internet found. Stopping retries.");
            if (race_Manager != null)
            {
                // On timeout it waits for Race_Manager's FullMemoryCleanup, then 5 more real-time
                // seconds, then flags a grace disconnect and leaves the room with becomeInactive
                // set to true.
                yield return StartCoroutine(race_Manager.FullMemoryCleanup());
            }
            yield return new WaitForSecondsRealtime(5f);
            Debug.Log($"{TAG} [QUIT] Final Disconnect initiated.");
            GameSessionManager.Instance.isGraceDisconnect = true;
            PhotonNetwork.LeaveRoom(true);
        }
    }

    // 🔹 Called when connection restores via Retry
    public void OnRetry()
    {
        Debug.Log($"{TAG} 🔄 Retry Triggered");
        // Does nothing once the result has been delivered.
        if (isResultApiSuccess) return;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Still offline: this starts a new retry sequence only if none is already running.
            if (autoRetryCoroutine == null) StartAutoRetrySequence();
            return;
        }

        if (race_Manager != null && race_Manager.commonPanel != null)
        {
            race_Manager.commonPanel.SetActive(false);
        }
        if (status_payload != null)
        {
            if (race_Manager != null && race_Manager.loader != null)
            {
                race_Manager.loader.SetActive(true);
            }
            // Re-enters through the main entry point, so its duplicate and in-progress guards
            // still apply.
            APIforPlayerResultUpdate(status_payload);
        }
    }

    /// <summary>
    /// Acts only in the MultiplayerOnline game mode, where it hides the loader and tells
    /// Race_Manager this player's result API finished; in other modes it does nothing.
    /// </summary>
    private void TriggerHostNextStep()
    {
        // 🔹 Only online (GPS / multiplayer) game modes
        GameMode mode = GameSessionManager.Instance.currentGameMode;

        if (mode == GameMode.MultiplayerOnline)
        {
            if (race_Manager != null && race_Manager.loader != null)
                race_Manager.loader.SetActive(false);

            if (race_Manager != null)
            {
                race_Manager.NotifyHostMyAPIComplete();
            }
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Disabling the object stops any pending retry and clears the in-progress flag, so a later
        // enable can send again.
        StopRetryLogic();

        if (UiManager.Instance != null)
        {
            // Clears UiManager's reconnect actions so a retry button press cannot call into a
            // disabled object.
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Clears the singleton only if this is the registered instance, so destroying a duplicate
        // leaves the original in place.
        if (Instance == this) Instance = null;
    }

    private void StopRetryLogic()
    {
        // Stops the routine and drops its handle, so IsRetrying reports false afterwards.
        if (autoRetryCoroutine != null) StopCoroutine(autoRetryCoroutine);
        autoRetryCoroutine = null;
        isApiCallInProgress = false;
    }
}

/// <summary>
/// Fields shared by the individual and host payloads; their names become the JSON keys the server
/// receives.
/// </summary>
[System.Serializable]
public class BaseRaceStats
{
    // Note: We do NOT calculate points here. Server does.
    public string team_id;
    public string user_id;
    public int damage_percentage;
    public int checkpoints_passed;
    public int result_position;
    public string finish_time;
    public string total_time;
    public float fastest_lap;
    public int clean_race;
    public int penalties; // Kept for backward compatibility — sent as 0
    public string over_takes;
    /// <summary>
    /// Starting lists as empty instances makes the JSON carry [] instead of null when nothing was
    /// recorded.
    /// </summary>
    public List<MatchPenalty> match_penalties = new List<MatchPenalty>(); // Full penalty log
    public List<LapDetail> lap_details = new List<LapDetail>();
}

[Serializable]
public class IndividualMatchResult : BaseRaceStats
{
    /// <summary>
    /// Adds the match identifier and the match-end flag to the shared stats for a single player's
    /// submission.
    /// </summary>
    public string match_id;
    public bool match_end;
}

[Serializable]
public class HostParticipantData : BaseRaceStats
{
    public string status; // "completed" or "playing"
}

/// <summary>
/// Groups a list of participant stats under a match id and a user id in one object.
/// </summary>
[Serializable]
public class HostFinalSummaryPayload
{
    public string match_id;
    public string user_id; // Host's ID
    public List<HostParticipantData> participants = new List<HostParticipantData>();
}

/// <summary>
/// A lighter per-player snapshot holding identity, match-end flag, health, checkpoint count and lap
/// list.
/// </summary>
[System.Serializable]
public class RaceProgressPayload
{
    public string match_id;
    public string team_id;
    public string user_id;
    public bool match_end; // 🔹 Tells if Race is Done

    // --- SUMMARY FIELDS ---
    public int damage_percentage;       // Health
    public int checkpoints_passed;      // Total checkpoints

    // 🔹 Detailed lap list
    public List<LapDetail> lap_details = new List<LapDetail>();
}

[System.Serializable]
public class LapDetail
{
    public int lap_number;
    /// <summary>
    /// Stored as a float even though the field name suggests milliseconds.
    /// </summary>
    public float time_ms;
    public string Status;          // "Valid" or "Invalid" (e.g. missed all checkpoints)
    public int checkpoints_passed; // For this specific lap (e.g. 3/3)
}

[System.Serializable]
public class MatchPenalty
{
    public string type;        // "lap" or "match"
    public string penaltyType; // e.g. "collision", "missed_checkpoint"
    public string opponent;    // opponent's userId (if applicable)
    public int lap;
    public string timestamp;   // ISO 8601 with timezone offset
}
