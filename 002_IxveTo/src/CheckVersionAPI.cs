/*
 * Sends the local asset version payload to the version-check endpoint and turns the reply into
 * update flags for car, driver and track on GameSessionManager. PostMasterVersion caches the
 * payload and callback, checks connectivity, posts the JSON and starts a watchdog coroutine that
 * polls connectivity once a second while the request is pending. The watchdog's abort path and
 * ResponseCallback both report an outcome, and currentRequest decides which one acts: whoever
 * handles the request clears it, and ResponseCallback ignores any request that no longer matches.
 * On success the reply is stored in GameData and compared with the cached payload. Network errors
 * open a timeout screen whose retry reposts the cached payload with the same callback.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public class CheckVersionAPI : BaseApiManager
{
    private const string TAG = "[CheckVersionAPI]";

    /// <summary>
    /// Set by the first instance to wake; any later instance destroys its own GameObject in Awake.
    /// </summary>
    public static CheckVersionAPI Instance { get; private set; }

    /// <summary>
    /// Relative endpoint path, passed together with the "v21/" segment to GetApiUrl when the
    /// request is built.
    /// </summary>
    private string getCarListURL = "garage/version-check";

    // ⚡ DYNAMIC CACHE: Stores the exact payload we sent
    private GameData.CheckVersionPayload cachedPayload;

    // ⚡ CALLBACK: For the caller to know when we are done
    private Action<GameData.MasterVersionResponse> onVersionCheckComplete;

    // The request currently in flight, watched by the connectivity watchdog
    private HTTPRequest currentRequest;

    /// <summary>
    /// Handle for the running watchdog, so a new post can stop the previous one before starting its
    /// own.
    /// </summary>
    private Coroutine connectivityWatchdog;

    private void Awake()
    {
        if (Instance == null) Instance = this;
        else Destroy(gameObject);
    }
         
    // PROCESS RESPONSE & SET FLAGS
    private void ProcessUpdateStatus(GameData.MasterVersionResponse response, GameData.CheckVersionPayload payload)
    {
        // If any input is missing, the method returns without writing, so the session flags keep
        // whatever values they had before.
        if (GameData.Instance == null || response == null || response.data == null || payload == null) return;

        var serverD = response.data;

        // --- Car Check ---
        bool carNeed = false;
        bool carTexNeed = false;
        // Server versions arrive as strings and are parsed with the invariant culture, so "1.5"
        // parses the same on every device locale. The comparison is strictly greater: a server
        // "2.1" against a local 2.0 sets the flag, equal values do not, and an empty or unparsable
        // string leaves it false.
        if (serverD.car != null && !string.IsNullOrEmpty(serverD.car.version) && float.TryParse(serverD.car.version, NumberStyles.Float, CultureInfo.InvariantCulture, out float carSV))
        {
            carNeed = carSV > payload.car_version;
            Debug.Log($"{TAG} 🏎️ Car Version - Local: {payload.car_version}, Server: {carSV}, Update Needed: {carNeed}");
        }

        if (serverD.car_texture != null && payload.car_texture != null && !string.IsNullOrEmpty(serverD.car_texture.version) && float.TryParse(serverD.car_texture.version, NumberStyles.Float, CultureInfo.InvariantCulture, out float carTexSV))
        {
            carTexNeed = carTexSV > payload.car_texture.version;
            Debug.Log($"{TAG} 🎨 Car Texture Version - Local: {payload.car_texture.version}, Server: {carTexSV}, Update Needed: {carTexNeed}");
        }

        // The car needs an update when either the model or its texture is newer. Texture values
        // come from payload.car_texture; a missing local texture entry leaves the texture flag
        // false.
        GameSessionManager.Instance.isCarUpdateNeeded = carNeed || carTexNeed;

        // --- Driver Check ---
        bool driverNeed = false;
        // Only the driver texture version is compared; payload.driver_version plays no part in the
        // driver flag.
        if (serverD.driver_texture != null && payload.driver_texture != null && !string.IsNullOrEmpty(serverD.driver_texture.version) && float.TryParse(serverD.driver_texture.version, NumberStyles.Float, CultureInfo.InvariantCulture, out float drivTexSV))
        {
            driverNeed = drivTexSV > payload.driver_texture.version;
            Debug.Log($"{TAG} 🎨 Driver Texture Version - Local: {payload.driver_texture.version}, Server: {drivTexSV}, Update Needed: {driverNeed}");
        }
        GameSessionManager.Instance.isDriverUpdateNeeded = driverNeed;

        // --- Track Check ---
        bool trackNeed = false;
        bool trackTexNeed = false;
        // The track follows the same rule as the car: model or texture being newer on the server
        // sets the flag.
        if (serverD.track != null && !string.IsNullOrEmpty(serverD.track.version) && float.TryParse(serverD.track.version, NumberStyles.Float, CultureInfo.InvariantCulture, out float trackSV))
        {
            trackNeed = trackSV > payload.track_version;
            Debug.Log($"{TAG} 🏁 Track Version - Local: {payload.track_version}, Server: {trackSV}, Update Needed: {trackNeed}");
        }

        if (serverD.track_texture != null && payload.track_texture != null && !string.IsNullOrEmpty(serverD.track_texture.version) && float.TryParse(serverD.track_texture.version, NumberStyles.Float, CultureInfo.InvariantCulture, out float trackTexSV))
        {
            trackTexNeed = trackTexSV > payload.track_texture.version;
            Debug.Log($"{TAG} 🎨 Track Texture Version - Local: {payload.track_texture.version}, Server: {trackTexSV}, Update Needed: {trackTexNeed}");
        }

        GameSessionManager.Instance.isTrackUpdateNeeded = trackNeed || trackTexNeed;

        Debug.Log($"{TAG} 📊 Update Check -> Car: {GameSessionManager.Instance.isCarUpdateNeeded}, " +
                  $"Driver: {GameSessionManager.Instance.isDriverUpdateNeeded}, Track: {GameSessionManager.Instance.isTrackUpdateNeeded}");
    }

    public void PostMasterVersion(GameData.CheckVersionPayload payload, Action<GameData.MasterVersionResponse> onComplete)
    {
        // The exact payload sent is kept so that the response handler compares against it and the
        // retry reposts it unchanged.
        cachedPayload = payload;
        // Store callback
        onVersionCheckComplete = onComplete;

        // When offline, the caller receives null synchronously and no request or watchdog is
        // created; the loading screen is not touched on this path.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[CheckVersionAPI] ❌ No Internet. Reporting failure to caller.");
            // Capture then null before invoking — prevents watchdog/callback races.
            var cb = onVersionCheckComplete;
            onVersionCheckComplete = null;
            cb?.Invoke(null);
            return;
        }
        else { Debug.Log("[CheckVersionAPI] 🟢 Internet Available"); }

        try
        {
           
                        // ResponseCallback is bound here and runs for every terminal state,
                        // including an abort started by the watchdog.
                        HTTPRequest request = HTTPRequest.CreatePost(GetApiUrl("v21/",getCarListURL), ResponseCallback);
            
                        // --- LOGGING PAYLOAD ---
                        string jsonPayload = JsonConvert.SerializeObject(payload, Formatting.Indented);
                        Debug.Log($"<color=cyan><b>[{TAG} Full Payload JSON Sent to Server]</b></color>\n{jsonPayload}");
            
                        // Detailed breakdown to make tournament tracking extremely easy in the logcat
                        Debug.Log($"<color=yellow><b>[{TAG} Payload Breakdown]</b></color>\n" +
                                  $"- Car Version: {payload.car_version}\n" +
                                  $"- Driver Version: {payload.driver_version}\n" +
                                  $"- Track Version: {payload.track_version}\n" +
                                  $"- Car Texture (Tourney ID: '{payload.car_texture?.tournament_id}', Ver: {payload.car_texture?.version})\n" +
                                  $"- Driver Texture (Tourney ID: '{payload.driver_texture?.tournament_id}', Ver: {payload.driver_texture?.version})\n" +
                                  $"- Track Texture (Tourney ID: '{payload.track_texture?.tournament_id}', Ver: {payload.track_texture?.version})\n" +
                                  $"- Is Default Flag: {payload.is_default}");
                        // -----------------------
            
                        request.UploadSettings.UploadStream = new JSonDataStream<GameData.CheckVersionPayload>(payload);

            // Track the request so the connectivity watchdog can find it.
            currentRequest = request;

            // Start a parallel watchdog: if Internet drops mid-request (or never
            // existed) we fail FAST instead of waiting for the Best HTTP TCP timeout.
            if (connectivityWatchdog != null) StopCoroutine(connectivityWatchdog);
            // Stopping the old watchdog first prevents two coroutines from reporting for different
            // requests; an old watchdog would also exit on its own once currentRequest changes.
            connectivityWatchdog = StartCoroutine(WatchConnectivityWhileRequestPending(request));

            // Send comes after currentRequest and the watchdog are set, so the stale guard in
            // ResponseCallback already matches this request when it completes.
            request.Send();
        }
        catch (Exception e)
        {
            // Covers failures while building, serializing or sending the request; the loading
            // screen is hidden and the caller gets null once.
            Debug.LogError($"{TAG} ❌ Exception: {e}");
            UiManager.Instance.SetLoadingScreen(false);

            // Capture & null the callback BEFORE invoking to prevent retry loops
            var cb = onVersionCheckComplete;
            onVersionCheckComplete = null;
            cb?.Invoke(null);
        }
    }

    /// <summary>
    /// The loop runs only while this request is still the current one and has not reached a
    /// terminal state. Replacing currentRequest or finishing the request ends it without an
    /// explicit stop.
    /// </summary>
    private System.Collections.IEnumerator WatchConnectivityWhileRequestPending(HTTPRequest watchedRequest)
    {
        // Only watch while THIS request is still the active one and still in flight.
        while (currentRequest == watchedRequest &&
               watchedRequest.State != HTTPRequestStates.Finished &&
               watchedRequest.State != HTTPRequestStates.Error &&
               watchedRequest.State != HTTPRequestStates.Aborted &&
               watchedRequest.State != HTTPRequestStates.TimedOut &&
               watchedRequest.State != HTTPRequestStates.ConnectionTimedOut)
        {
            if (!UiManager.Instance.IsInternetAvailable())
            {
                Debug.LogWarning("[CheckVersionAPI] 📡 Connectivity lost mid-request. Aborting and reporting failure immediately.");
                // Clearing currentRequest before Abort means the callback fired for the aborted
                // request hits the stale guard and returns, so the caller is notified exactly
                // once. No timeout popup is shown on this path.
                if (currentRequest == watchedRequest) currentRequest = null;

                // Abort first, then capture+null the callback, then invoke.
                try { watchedRequest.Abort(); } catch (Exception e) { Debug.LogWarning($"[CheckVersionAPI] Abort failed: {e.Message}"); }
                var cb = onVersionCheckComplete;
                onVersionCheckComplete = null;
                cb?.Invoke(null);
                yield break;
            }
            // A one-second poll detects lost connectivity within about a second, not after the
            // HTTP timeout.
            yield return new WaitForSeconds(1f);
        }
        // Watchdog exits naturally when the request finishes — no cancellation needed.
    }

    // RESPONSE CALLBACK
    private void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        // Stale callback guard: if connectivity was lost and we already aborted+abandoned
        // this request, ignore the eventual Abort callback so we don't double-fire.
        if (request != currentRequest) return;
        // Clearing the field marks the request handled and also ends the watchdog loop on its next
        // check.
        currentRequest = null;

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // A completed request with an error status, for example 500, gives the caller null
                // but shows no retry popup, unlike the network error cases below.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode} {response.Message}");
                    UiManager.Instance.SetLoadingScreen(false);
                    onVersionCheckComplete?.Invoke(null);
                    return;
                }

                Debug.Log($"[CheckVersionAPI] ✅ HTTP Success: {response.DataAsText}");
                

                try
                {
                    // ⚡ PARSE JSON to MasterVersionResponse
                    var jsonResponse = JsonConvert.DeserializeObject<GameData.MasterVersionResponse>(response.DataAsText);
                    // The loading screen is hidden before the content is checked, so every outcome
                    // below leaves it off.
                    UiManager.Instance.SetLoadingScreen(false);

                    if (jsonResponse != null)
                    {
                        // ⚡ STORE the full response in GameData
                        if (GameData.Instance != null)
                        {
                            // The reply is stored and the flags are updated only when GameData
                            // exists; ProcessUpdateStatus also returns early without it.
                            GameData.Instance.masterVersionDetails = jsonResponse;

                            // ⚡ UPDATE FLAGS PASSING BOTH LOCAL & SERVER DATA
                            ProcessUpdateStatus(jsonResponse, cachedPayload);
                        }

                        // Handle 'response_code' content (e.g. No Updates)
                        if (jsonResponse.response_code == "SUCCESS" || jsonResponse.response_code == "NO_UPDATES")
                        {
                            // Only "SUCCESS" and "NO_UPDATES" pass the reply to the caller. Any
                            // other code yields null, even though the reply has already been
                            // stored and the flags updated above.
                            Debug.Log("[CheckVersionAPI] ✅ Data Stored & Processing.");
                            // ⚡ TRIGGER CALLBACK
                            onVersionCheckComplete?.Invoke(jsonResponse);
                        }
                        else
                        {
                            Debug.LogWarning($"[CheckVersionAPI] ⚠️ Server Error Code: {jsonResponse.response_code}");
                            onVersionCheckComplete?.Invoke(null);
                        }
                    }
                    else
                    {
                        onVersionCheckComplete?.Invoke(null);
                    }
                }
                catch (Exception ex)
                {
                    // Malformed JSON is logged and reported as null instead of escaping the
                    // callback.
                    Debug.LogError($"[CheckVersionAPI] JSON Parse Error: {ex.Message}");
                    UiManager.Instance.SetLoadingScreen(false);
                    onVersionCheckComplete?.Invoke(null);
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} ❌ Network Error: {request.State}");
                // Unlike the offline and watchdog paths, this path does not clear the callback
                // before invoking it, so the timeout retry can reuse it.
                onVersionCheckComplete?.Invoke(null);
                HandleNoResponse();
                break;

            default:
                // Catches any other terminal state whose request still matches currentRequest,
                // such as an abort started elsewhere; it is treated like a network error.
                onVersionCheckComplete?.Invoke(null);
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

     
        public void EnableNoResponsePopup()
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true,false);
            // Registers the retry handler that the timeout screen calls back into.
            UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
        } 

        public void ConnectionTimeoutRetryCallBack()
        {
            if (UiManager.Instance.IsInternetAvailable())
            {
                UiManager.Instance.SetConnectionTimeoutScreen(false, true);

                UiManager.Instance.SetConnectionTimeoutScreen(false, false);
                // Reposts the cached payload with the stored callback; both survive because this
                // handler leaves them set after a network error.
                this.PostMasterVersion(cachedPayload, onVersionCheckComplete);
            }
            else
            {
                // Still offline, so the timeout screen is shown again and the retry handler stays
                // registered for the next attempt.
                UiManager.Instance.SetConnectionTimeoutScreen(true, true);
            }
        }

    // Cancel pending invokes and drop the cached state when leaving the scene
    protected override void OnDisable()
    {
        // Cancels only calls scheduled with Invoke on this component.
        base.OnDisable();
        CancelInvoke();
        onVersionCheckComplete = null;
        // With the payload and callback cleared, a late response runs ProcessUpdateStatus, which
        // returns early on the null payload, and the null-conditional invokes do nothing.
        cachedPayload = null;
    }

}
