/*
 * Builds a tournament-list POST body from the caller's filters, sends it with Best.HTTP and stores
 * the parsed reply in GameData.Instance.currentTournamentsData, reporting the outcome through
 * OnTournamentListFetched. APIForTournamentList caches its arguments and the payload, then either
 * shows the no-internet screen or hands off to Internal_PerformRequest. Internal_PerformRequest
 * aborts any request still in flight, so ResponseCallback only acts on the newest one. The retry
 * handlers for timeouts and lost connectivity do not resend the cached payload; they call
 * tournamentListingController.RequestTournamentDataFromServer.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Serialized as the nested "filters" object, with field names used as the JSON keys. mode defaults
/// to "all" and the strings default to empty rather than null.
/// </summary>
[Serializable]
public class TournamentFilters
{
    public bool my_matches;
    public string player_id = "";
    public string team_id = "";
    public string status = "";
    public string format_type = "";
    public string mode = "all";
    public string tournament_mode = "";
}

/// <summary>
/// Top-level request body. start_index and length select the page window, and search carries the
/// free-text query.
/// </summary>
[Serializable]
public class TournamentListPayload
{
    public bool with_live_match;
    public int start_index;
    public int length;
    public string search = "";
    public TournamentFilters filters = new TournamentFilters();
}

public class GetTournamentListAPI : BaseApiManager
{
    private string tournamentListURL = "organizer/tournaments/list";
    private const string TAG = "[GetTournamentListAPI]";

    public static GetTournamentListAPI Instance { get; private set; }

    /// <summary>
    /// Receives true only after the parsed data has been stored in GameData. It receives false on
    /// no internet, a setup exception, a null response, a non-finished state, a failure code or a
    /// parse error. An aborted request raises nothing.
    /// </summary>
    public Action<bool> OnTournamentListFetched;

    /// <summary>
    /// Internal_PerformRequest reads this payload, so APIForTournamentList must run first to build
    /// it.
    /// </summary>
    private TournamentListPayload cachedPayload;
    private string cachedFilterMode;
    private string cachedOfflineMode;
    private int cachedStartIndex;
    private int cachedLength;
    private string cachedSearchQuery;
    private string player_ID;
    private string Team_ID;
    private string Status;
    private bool With_Live_Match;
    private bool my_Matches;
    /// <summary>
    /// Set per call. When false, the listing's loading screen is not turned on for that request.
    /// </summary>
    private bool shouldShowGlobalLoading;

    public TournamentListingController tournamentListingController;
    /// <summary>
    /// Kept so that a new request or OnDisable can abort the one still in flight.
    /// </summary>
    private HTTPRequest activeRequest;

    /// <summary>
    /// The first instance becomes Instance. Any later copy destroys its whole GameObject.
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

    public void APIForTournamentList(
        bool withLiveMatch,
        string filterMode,
        int startIndex,
        int length,
        string searchQuery,
        bool myMatches,
        string playerID,
        string teamID,
        string tour_Status,
        bool showMainLoadingScreen = true,
        string offlineMode = "")
    {
        cachedFilterMode = filterMode;
        cachedOfflineMode = offlineMode;
        cachedStartIndex = startIndex;
        cachedLength = length;
        cachedSearchQuery = searchQuery;
        my_Matches = myMatches;
        player_ID = playerID;
        Team_ID = teamID;
        Status = tour_Status;
        shouldShowGlobalLoading = showMainLoadingScreen;

        // format_type is always sent empty, and offlineMode is passed on as
        // filters.tournament_mode.
        cachedPayload = new TournamentListPayload
        {
            with_live_match = withLiveMatch,
            start_index = startIndex,
            length = length,
            search = searchQuery,
            filters = new TournamentFilters
            {
                mode = filterMode,
                my_matches = myMatches,
                player_id = playerID,
                team_id = teamID,
                status = tour_Status,
                format_type = "",
                tournament_mode = offlineMode
            }
        };

        // With no connection nothing is sent. Both loading screens are hidden, the no-internet
        // screen is shown with NoInternetConnectCallBack as its retry action, and listeners are
        // told the fetch failed.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            tournamentListingController.loadingScreen.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            OnTournamentListFetched?.Invoke(false);
            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // The aborted request's callback arrives in the Aborted state and returns early, so a
            // superseded reply cannot overwrite newer data.
            activeRequest?.Abort();
            activeRequest = null;

            if (shouldShowGlobalLoading && tournamentListingController.loadingScreen != null)
            {
                // When the session marker equals "REGISTERTOURNAMENTSCREENCAR", the loading screen
                // is skipped once and the marker is cleared, so the next request shows it again.
                if (GameSessionManager.Instance.toCarOrDriverGarage != "REGISTERTOURNAMENTSCREENCAR")
                {
                    tournamentListingController.loadingScreen.SetActive(true);
                }
                else
                {
                    GameSessionManager.Instance.toCarOrDriverGarage = string.Empty;
                }
            }

            string currentValidatedUrl = GetApiUrl("v2/", tournamentListURL);

            Debug.Log($"[GetTournamentListAPI] 🌐 Requesting: {currentValidatedUrl}");

            HTTPRequest request = HTTPRequest.CreatePost(currentValidatedUrl, ResponseCallback);
            activeRequest = request;

            // This string is used only for the log. The body itself is streamed by JSonDataStream
            // from the same cachedPayload object.
            string jsonPayload = JsonConvert.SerializeObject(cachedPayload, Formatting.Indented);
            Debug.Log($"[GetTournamentListAPI] 📤 Sending Payload:\n{jsonPayload}");

            request.UploadSettings.UploadStream = new JSonDataStream<TournamentListPayload>(cachedPayload);
            request.Send();
        }
        catch (Exception e)
        {
            // A failure while building or sending the request only hides the loaders and reports
            // false; no timeout popup is shown.
            Debug.LogError($"{TAG} Exception: {e}");
            tournamentListingController.loadingScreen.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
            OnTournamentListFetched?.Invoke(false);
        }
    }

    private void ResponseCallback(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // Checked first so that a cancelled request never shows popups or raises the event.
        if (request.State == HTTPRequestStates.Aborted)
        {
            Debug.Log("[GetTournamentListAPI] Request Aborted (superseded/cancelled). Ignoring response.");
            return;
        }

        // A null response is treated like a timeout: the loaders are hidden and the retryable
        // connection-timeout screen is shown.
        if (response == null)
        {
            Debug.LogError("[GetTournamentListAPI] Error: Response is NULL (Timeout or Connection Error)");
            HandleNoResponse();
            OnTournamentListFetched?.Invoke(false);
            return;
        }

        Debug.Log($"[GetTournamentListAPI] 📥 Raw Data Received: {response.DataAsText}");

        // Only the Finished state has a body worth parsing. Any other non-aborted state takes the
        // same timeout path as a null response.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject jsonResponse = JObject.Parse(response.DataAsText);
                // If the key is missing, responseCode is null and the success test below fails.
                string responseCode = jsonResponse["response_code"]?.ToString();

                // Both the HTTP status and the body's response_code must signal success. A 200
                // reply carrying a failure code goes to the else branch.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetTournamentListAPI] 🎉 Tournament List Data loaded successfully!");

                    tournamentListingController.loadingScreen.SetActive(false);
                    UiManager.Instance.SetLoadingScreen(false);

                    // Dates in the reply are read as ISO strings and normalized to UTC.
                    JsonSerializerSettings settings = new JsonSerializerSettings
                    {
                        DateTimeZoneHandling = DateTimeZoneHandling.Utc,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    };
                    // Replaces the whole stored list, and listeners read it after receiving true.
                    GameData.Instance.currentTournamentsData = jsonResponse.ToObject<GameData.TournamentListResponse>(JsonSerializer.Create(settings));

                    OnTournamentListFetched?.Invoke(true);
                }
                else
                {
                    Debug.LogWarning($"[GetTournamentListAPI] API responded with failure logic code: {responseCode}");

                    tournamentListingController.loadingScreen.SetActive(false);
                    UiManager.Instance.SetLoadingScreen(false);
                    OnTournamentListFetched?.Invoke(false);
                }
            }
            catch (Exception e)
            {
                // This catches malformed JSON as well as a reply that will not map onto
                // TournamentListResponse.
                Debug.LogError($"[GetTournamentListAPI] JSON Parse Exception Error: {e.Message}");
                tournamentListingController.loadingScreen.SetActive(false);
                UiManager.Instance.SetLoadingScreen(false);
                OnTournamentListFetched?.Invoke(false);
            }
        }
        else
        {
            Debug.LogError($"{TAG} Request failed with state: {request.State}");
            HandleNoResponse();
            OnTournamentListFetched?.Invoke(false);
        }
    }

    /// <summary>
    /// Shared by the null-response and failed-state paths so that both leave the UI in the same
    /// state.
    /// </summary>
    private void HandleNoResponse()
    {
        tournamentListingController.loadingScreen.SetActive(false);
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true);
        // Registers the retry that the timeout screen will run.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retries only when connectivity is back; otherwise the timeout screen stays up.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false);
            tournamentListingController.RequestTournamentDataFromServer();
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// If the connection is still down, the popup is hidden, the listing's loader is shown and
    /// connectivity is checked again after a short delay.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            tournamentListingController.RequestTournamentDataFromServer();
            return;
        }

        UiManager.Instance.SetNoInternetScreen(false, true);
        tournamentListingController.loadingScreen.SetActive(true);
        CheckInternetWithDelay();
    }

    public void CheckInternetWithDelay()
    {
        // A one-shot 0.4 s delay. CancelInvoke in OnDisable drops it if the object is disabled
        // first.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Either retries the fetch or puts the no-internet screen back and hides both loaders. It does
    /// not schedule another check.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            tournamentListingController.RequestTournamentDataFromServer();
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            tournamentListingController.loadingScreen.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        // Stops a pending delayed connectivity check.
        CancelInvoke();
        // Aborting here means a late reply is ignored by ResponseCallback instead of touching a
        // disabled UI.
        activeRequest?.Abort();
        activeRequest = null;
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Cleared only when this object is the registered instance, so destroying a duplicate
        // leaves the singleton in place.
        if (Instance == this) Instance = null;
    }
}
