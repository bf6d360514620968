/*
 * Requests one page of leaderboard rows from the v2 API by POST and pushes successful results into
 * LeaderboardUIScript. APIforGetLeaderboard stores the paging and filter arguments in fields and
 * picks one of three payload shapes, based on the type and on whether the session has a team ID.
 * It keeps the request in currentLeaderboardRequest so OnDisable can abort it. The response
 * callback captures the caller's requestVersion and drops a success reply whose version no longer
 * matches LeaderboardUIScript.CurrentRequestVersion. Failures release the loaders and the tab
 * lock, then show a timeout popup. Both retry paths ask LeaderboardUIScript to call the API again
 * instead of resending the fields stored here.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Request body for non-team leaderboards; the field names are the JSON keys that are sent.
/// </summary>
[System.Serializable]
public class LeaderboardPayload
{
    public int start_index;
    public int length;
    public string type;
    public string user_id;
    public string date_filter;
    public string filter;
}

/// <summary>
/// Team request body used when the session has a team ID; it adds team_id to the common keys.
/// </summary>
public class LeaderboardPayloadTeam
{
    public int start_index;
    public int length;
    public string type;
    public string team_id;
    public string user_id;
    public string date_filter;
    public string filter;
}

/// <summary>
/// Team request body used when the session has no team ID; it has the same keys as
/// LeaderboardPayload.
/// </summary>
public class LeaderboardPayloadTeamWithoutTeam
{
    public int start_index;
    public int length;
    public string user_id;
    public string type;
    public string date_filter;
    public string filter;
}

public class GetLeaderboardAPI : BaseApiManager
{
    private const string TAG = "[GetLeaderboardAPI]";

    public static GetLeaderboardAPI Instance { get; private set; }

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

    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        // Abort any in-flight request from a prior session/sort so its stale response doesn't arrive later.
        HTTPRequest requestToAbort = currentLeaderboardRequest;
        currentLeaderboardRequest = null;
        requestToAbort?.Abort();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    #region LEADERBOARD API

    string leaderboardURL = "game-play/leaderboard";

    // SERVER-DRIVEN PARAMETERS (Paginated)
    private int StartIndex;
    private int Length;
    private string Type;
    private string UserId;
    private string DateFilter;
    private string Filter;
    private int RequestVersion;

    // Track in-flight leaderboard request so we can abort on cancel/teardown.
    private HTTPRequest currentLeaderboardRequest;
    /// <summary>
    /// A startIndex of 0 marks the first page; only then is LeaderboardLoader turned on here and
    /// off on failure.
    /// </summary>
    public void APIforGetLeaderboard(int startIndex, int length ,string type ,string userId, string dateFilter, string filter, int requestVersion)
    {
        Debug.Log("Leaderboard API Call");

        // Set Pagination Parameters
        StartIndex = startIndex;
        Length = length;

        // Set API Parameters
        Type = type;
        UserId = userId;
        DateFilter = dateFilter;
        Filter = filter;
        RequestVersion = requestVersion;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            // Reset loader and re-enable tabs even on no internet
            if (LeaderboardUIScript.Instance != null)
            {
                LeaderboardUIScript.Instance.ShowLoaderOverlay(false);
                if (startIndex == 0)
                {
                    LeaderboardUIScript.Instance.LeaderboardLoader(false);
                }
                LeaderboardUIScript.Instance.UnlockTabSwitch();
            }

            return;
        }


        try
        {
            if (startIndex == 0)
                LeaderboardUIScript.Instance.LeaderboardLoader(true);

            string url = GetApiUrl("v2/", leaderboardURL);

            Debug.Log($"URL : {url}");

            Debug.Log("before api call " + GameSessionManager.Instance.teamID);
            
            // The lambda captures requestVersion for this request, so each reply is checked
            // against the version it was sent with, not the RequestVersion field.
            HTTPRequest request = HTTPRequest.CreatePost(url, (req, resp) =>
            {
                ResponseForGetLeaderboard(req, resp, requestVersion);
            });

            // Stored before Send so that OnDisable can abort this request even while it is in
            // flight.
            currentLeaderboardRequest = request;

            // Type "team" without a session team ID sends no team_id; with one, team_id is added.
            // Any other type uses LeaderboardPayload.
            if (type == "team")
            {
                if (string.IsNullOrEmpty(GameSessionManager.Instance.teamID))
                {
                    LeaderboardPayloadTeamWithoutTeam payload = new LeaderboardPayloadTeamWithoutTeam
                    {
                        start_index = startIndex,
                        length = length,
                        type = type,
                        user_id = userId,
                        date_filter = dateFilter,
                        filter = filter
                    };

                    Debug.Log(JsonConvert.SerializeObject(payload, Formatting.Indented));

                    request.UploadSettings.UploadStream = new JSonDataStream<LeaderboardPayloadTeamWithoutTeam>(payload);

                }
                else
                {
                    LeaderboardPayloadTeam payload = new LeaderboardPayloadTeam
                    {
                        start_index = startIndex,
                        length = length,
                        type = type,
                        user_id = userId,
                        team_id = GameSessionManager.Instance.teamID,
                        date_filter = dateFilter,
                        filter = filter
                    };

                    Debug.Log(JsonConvert.SerializeObject(payload, Formatting.Indented));

                    request.UploadSettings.UploadStream = new JSonDataStream<LeaderboardPayloadTeam>(payload);
                }

            }
            else
            {
                LeaderboardPayload payload = new LeaderboardPayload
                {
                    start_index = startIndex,
                    length = length,
                    type = type,
                    user_id = userId,
                    date_filter = dateFilter,
                    filter = filter
                };

                Debug.Log("Payload Player :\n" + JsonConvert.SerializeObject(payload, Formatting.Indented));

                request.UploadSettings.UploadStream =
                    new JSonDataStream<LeaderboardPayload>(payload);
            }


            request.Send();

            Debug.Log("Leaderboard Request Sent");
        }
        catch (Exception e)
        {
            // A throw before Send releases the tab lock and the first-page loader, but shows no
            // popup.
            LeaderboardUIScript.Instance.UnlockTabSwitch();
            Debug.LogError($"{TAG} Exception : {e}");
            UiManager.Instance.SetLoadingScreen(false);
            if (startIndex == 0)
            {
                LeaderboardUIScript.Instance.LeaderboardLoader(false);
            }
        }
    }

    private void ResponseForGetLeaderboard(HTTPRequest request, HTTPResponse response, int requestVersion)
    {
        // An abort from teardown leaves no current request, so no popup or retry action is set.
        if (request.State == HTTPRequestStates.Aborted && request != currentLeaderboardRequest)
        {
            return;
        }

        // A null response still clears the overlay and falls into the timeout popup, before
        // request.State is read.
        if (response == null)
        {
            // Still need to reset overlay even on null response
            if (LeaderboardUIScript.Instance != null)
            {
                LeaderboardUIScript.Instance.ShowLoaderOverlay(false);
            }
            UiManager.Instance.SetLoadingScreen(false);
            HandleNoResponse();
            Debug.LogError("Response NULL");
            return;
        }

        Debug.Log($"[GetLeaderboardAPI] Response : {response.DataAsText}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // The tab lock is released for every finished request, successful or not, before
                // the body is checked.
                if (LeaderboardUIScript.Instance != null)
                    LeaderboardUIScript.Instance.UnlockTabSwitch();
                if (!response.IsSuccess)
                {
                    Debug.LogError($"[GetLeaderboardAPI] API Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"[GetLeaderboardAPI] Message ? {response.Message}");
                    Debug.LogWarning($"[GetLeaderboardAPI] Body ? {response.DataAsText}");

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                JObject jsonObj = JObject.Parse(response.DataAsText);
                string responseCode = jsonObj["response_code"]?.ToString();

                Debug.Log($"Response Code : {responseCode}");

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    // ---------------------------------------
                    // DROP IF RESPONSE IS STALE
                    // Guard against NRE if LeaderboardUIScript was destroyed after scene change.
                    // ---------------------------------------
                    if (LeaderboardUIScript.Instance == null || requestVersion != LeaderboardUIScript.Instance.CurrentRequestVersion)
                    {
                        // Example: a reply sent as version 3 after the UI moved to version 4 is
                        // logged and dropped, with no change to GameData or the UI.
                        Debug.Log($"{TAG} Discarding stale leaderboard response (version {requestVersion})");
                        return;
                    }

                    Debug.Log($"Leaderboard Success");

                    // StartIndex is the field set by the most recent call, not necessarily the
                    // start index this reply was requested with.
                    if (StartIndex == 0)
                    {
                        LeaderboardUIScript.Instance.LeaderboardLoader(false);
                    }

                    // Only a reply that passes the version check replaces
                    // GameData.Instance.getLeaderboardResponse before LoadLeaderboardData runs.
                    GameData.Instance.getLeaderboardResponse =
                        jsonObj.ToObject<GameData.GetLeaderboardResponse>();

                    // Push new rows into the UI
                    if (LeaderboardUIScript.Instance != null)
                    {
                        LeaderboardUIScript.Instance.LoadLeaderboardData();
                    }
                    Debug.Log("Leaderboard Load");
                }
                else
                {
                    Debug.LogError($"[GetLeaderboardAPI] API Error : {responseCode}");
                    Debug.LogWarning($"[GetLeaderboardAPI] ? API Error Code ? {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
                Debug.LogError($"[GetLeaderboardAPI] Request Error");
                HandleNoResponse();
                break;

            // Reached only when the aborted request is still the current one; a teardown abort has
            // already returned at the top.
            case HTTPRequestStates.Aborted:
                Debug.LogError($"[GetLeaderboardAPI] Request Aborted");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"[GetLeaderboardAPI] Connection Timeout");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError($"[GetLeaderboardAPI] Processing Timeout");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Clears the overlay, the first-page loader (keyed on the StartIndex field) and the tab lock,
    /// then shows the timeout popup.
    /// </summary>
    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        if (LeaderboardUIScript.Instance != null)
        {
            LeaderboardUIScript.Instance.ShowLoaderOverlay(false);
            if (StartIndex == 0)
            {
                LeaderboardUIScript.Instance.LeaderboardLoader(false);
            }

            LeaderboardUIScript.Instance.UnlockTabSwitch();
        }

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"[GetLeaderboardAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        // When connectivity is back, both timeout screens are hidden and the request is rebuilt
        // through LeaderboardUIScript.CallLeaderboardAPI; otherwise the timeout screen is shown
        // again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            // Guard: Instance is null if the leaderboard scene was torn down by the time retry fires.
            if (LeaderboardUIScript.Instance != null)
            {
                LeaderboardUIScript.Instance.CallLeaderboardAPI();
            }
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            // Guard: Instance is null if the leaderboard scene was torn down by the time retry fires.
            if (LeaderboardUIScript.Instance != null)
            {
                LeaderboardUIScript.Instance.CallLeaderboardAPI();
            }
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            // Still offline: the loader is shown while a 0.4-second recheck runs.
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // The callback is invoked by method name, so this string must match
        // CheckInternetWithDelayCallBack; CancelInvoke in OnDisable drops a pending call.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(false);

            // Guard: Instance is null if the leaderboard scene was torn down by the time retry fires.
            if (LeaderboardUIScript.Instance != null)
            {
                LeaderboardUIScript.Instance.CallLeaderboardAPI();
            }
        }
        else
        {
            // Still offline after the delay: the no-internet screen returns and the loader is
            // hidden until the next Retry press.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Only the live instance clears Instance, so a duplicate destroyed in Awake cannot null
        // it.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
