/*
 * Fetches the participant list for the current match from the v2 game-play/listing-participants
 * endpoint with an uncached GET, stores it in GameData and copies the server details into
 * GameSessionManager. When UI updates are requested, it also starts the match timer if none of its
 * phases is running, then reloads the tournament check-in panel and check-in popup if they are
 * active. An optional completion callback receives true on success and false on each failure path.
 * The callback and the UI flag are kept in fields so the retry handlers resend with them. Failures
 * hide the loading screen and show the connection timeout popup.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Best.HTTP;

public class GetParticipantsListAPIController : BaseApiManager
{
    public static GetParticipantsListAPIController Instance { get; private set; }

    private const string TAG = "[GetParticipantsListAPIController]";

    /// <summary>
    /// Callback of the latest call, also passed back into every retry. A caller can therefore be
    /// told false for an offline start and later true or false for the retried request.
    /// </summary>
    private Action<bool> dynamicCompletionCallback;
    /// <summary>
    /// UI flag of the latest call; every retry sets it back to true.
    /// </summary>
    private bool pendingUpdateUI = true;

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
        base.Start();
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();
        // Drops the pending callback so a disabled controller never reports back to its last
        // caller.
        dynamicCompletionCallback = null;

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    // ================= API Call =================
    public void APIforGetParticipantsListing(Action<bool> onComplete = null, bool updateUI = true, bool isRejoin = false)
    {
        UnityEngine.Debug.Log("isRejoin : " + isRejoin);
        // The match id is read at call time, so a retry uses whatever GameSessionManager holds at
        // that moment.
        string findMatchID = GameSessionManager.Instance.matchID;
        dynamicCompletionCallback = onComplete;
        pendingUpdateUI = updateUI;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            // The callback is told false right away, but it stays stored for the no-internet
            // retry.
            dynamicCompletionCallback?.Invoke(false);
            return;
        }

        try
        {
            // Rejoin calls run without the global loading screen. Retries always pass false here
            // and therefore show it.
            if (isRejoin == false)
            {
                UiManager.Instance.SetLoadingScreen(true);
            }

            string fullUrl = GetApiUrl("v2/", "game-play/listing-participants/" + findMatchID);

            Debug.Log($"[GetParticipantsListAPIController] URL : {fullUrl}");

            var request = new HTTPRequest(new Uri(fullUrl), HTTPMethods.Get, ResponseForAPIforGetParticipantsListing);
            // Caching is turned off in the client, and the no-cache headers ask any cache along
            // the way to skip it, so each request fetches a fresh participant list.
            request.DownloadSettings.DisableCache = true;
            request.SetHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetHeader("Pragma", "no-cache");
            request.SetHeader("Expires", "0");
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception : {ex}");
            UiManager.Instance.SetLoadingScreen(false);
            dynamicCompletionCallback?.Invoke(false);
        }
    }

    // ================= Response =================
    private void ResponseForAPIforGetParticipantsListing(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback Triggered | Request State : {request.State}");

        // Error, Aborted and both timeouts share one path: the popup plus a false completion.
        switch (request.State)
        {
            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} Request Error Context: {request.State}");
                HandleNoResponse();
                dynamicCompletionCallback?.Invoke(false);
                break;

            case HTTPRequestStates.Finished:
                if (response.IsSuccess)
                {
                    try
                    {
                        JObject json = JObject.Parse(response.DataAsText);
                        string responseCode = json["response_code"]?.ToString();

                        if (responseCode == APIResponseCode.SUCCESS)
                        {
                            Debug.Log("[GetParticipantsListAPIController] API SUCCESS");

                            // Log the data being received for debugging
                            Debug.Log($"[GetParticipantsListAPIController] 🎉 SUCCESS. Data Received {response.DataAsText} ");
                            // DateTimeZoneHandling.Utc makes any DateTime values read from the
                            // response UTC.
                            var settings = new JsonSerializerSettings
                            {
                                DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                                DateFormatHandling = DateFormatHandling.IsoDateFormat

                            };
                            GameData.Instance.getParticipantDetailsV2 =
                                json.ToObject<GameData.GetParticipantDetailsV2>(JsonSerializer.Create(settings));

                            // --- Save server details ---
                            var sd = GameData.Instance.getParticipantDetailsV2.data.server_details;
                            // server_details may be missing. Each value then falls back to an
                            // empty string, so GameSessionManager receives no null from here.
                            GameSessionManager.Instance.serverMode  = sd?.server_mode  ?? string.Empty;
                            GameSessionManager.Instance.serverName  = sd?.server_name  ?? string.Empty;
                            GameSessionManager.Instance.serverValue = sd?.server_value ?? string.Empty;

                            // Refresh the panels that are currently visible
                            if (pendingUpdateUI)
                            {
                                // 1. Tournament Check-In Panel Refresh
                                var tournamentPanel = FindAnyObjectByType<TournamentCheckInController>();
                                // Only a panel that is found and active in the hierarchy is
                                // reloaded.
                                if (tournamentPanel != null && tournamentPanel.gameObject.activeInHierarchy)
                                {
                                    var dp = GameData.Instance.getParticipantDetailsV2.data;

                                    // Ensure timer synchronization is safely initiated
                                    if (!MatchTimerManager.Instance.IsCountdownStarted && !MatchTimerManager.Instance.IsBufferRunning && !MatchTimerManager.Instance.IsMatchStarted)
                                    {
                                        // Runs only while no countdown, buffer or match is in
                                        // progress, so repeated calls do not restart a running
                                        // timer. If countdown_start_at or check_in_buffer is null,
                                        // Value throws, and the catch below turns that into the
                                        // timeout popup with a false completion.
                                        MatchTimerManager.Instance.Initialize(
                                            dp.start_at,
                                            dp.current_time,
                                            dp.countdown_start_at.Value,
                                            dp.check_in_buffer.Value);
                                    }

                                    // These loaders run after GameData was replaced above, so they
                                    // read the new list.
                                    tournamentPanel.LoadProfileCellFromGameData();
                                    tournamentPanel.LoadTournamentCellFromGameData();
                                    tournamentPanel.LoadParticipantsFromGameData();
                                }

                                // 2. Check-In Popup Panel Refresh
                                var checkInScreen = FindAnyObjectByType<CheckInScreenController>();
                                // Same rule as the tournament panel: only a found, active popup is
                                // reloaded.
                                if (checkInScreen != null && checkInScreen.gameObject.activeInHierarchy)
                                {
                                    checkInScreen.LoadTournamentCellFromGameData();
                                    checkInScreen.LoadStaticCheckInSections();
                                    checkInScreen.LoadCarAndDriverSectionFromGameData();
                                    checkInScreen.InitializeCheckInButtonState();
                                    checkInScreen.LoadCheckInWindowFromGameData();
                                }
                            }

                            // The loader is hidden and the callback told true only after GameData,
                            // the session server details and any active panels are updated.
                            UiManager.Instance.SetLoadingScreen(false);
                            dynamicCompletionCallback?.Invoke(true);
                        }
                        else
                        {
                            Debug.LogWarning("[GetParticipantsListAPIController] API Error Code : " + responseCode);
                            HandleNoResponse();
                            dynamicCompletionCallback?.Invoke(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from parsing, mapping, timer setup or the panel refreshes
                        // lands here.
                        Debug.LogError($"[GetParticipantsListAPIController] Exception parsing processing layers: {ex.Message}");
                        HandleNoResponse();
                        dynamicCompletionCallback?.Invoke(false);
                    }
                }
                else
                {
                    Debug.LogWarning($"{TAG} HTTP Failed | StatusCode : {response.StatusCode}");
                    HandleNoResponse();
                    dynamicCompletionCallback?.Invoke(false);
                }
                break;
        }
    }

    // ================= Error Handling =================
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shares the connection timeout popup; this assignment replaces whatever retry handler was in
    /// the slot.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // Resends with the stored callback, UI updates on and the loading screen shown,
            // whatever the original call used.
            APIforGetParticipantsListing(dynamicCompletionCallback, true, false);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    // ================= No Internet =================
    public void NoInternetConnectCallBack()
    {
        // If still offline, the loader is shown and the connection is rechecked after 0.4 s,
        // resending if it has returned. Otherwise the pending callback is not invoked again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipantsListing(dynamicCompletionCallback, true, false);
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
        // Scheduled by name via Invoke; the CancelInvoke in OnDisable drops it if the object is
        // disabled first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        // If online again, resends with the stored callback. If still offline, the no-internet
        // screen returns and the loader is hidden.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipantsListing(dynamicCompletionCallback, true, false);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered instance clears the static, so destroying a duplicate leaves the
        // live one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
