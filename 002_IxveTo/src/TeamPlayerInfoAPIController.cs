/*
 * Requests one range of a team's player list and passes it to the player-info table UI.
 * APITeamPlayerInfo takes a team id, a start index and a length, and drops the call while a
 * request is in flight. It stores all three values, checks connectivity and lets
 * Internal_PerformRequest post them as JSON. ResponseForAPITeamPlayerInfo accepts the reply only
 * when the HTTP status is a success and the body's response_code matches. It then stores the
 * parsed members in GameData and calls TeamPlayerInfoUIScript. Failed or rejected replies go to
 * HandleNoResponse, whose retry action resends the same three stored values.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Body of the POST. The public field names are the JSON keys, so start_index and length must keep
/// this spelling. Together they select the range of players that is requested.
/// </summary>
[System.Serializable]
public class TeamPlayerInfoPayload
{
    public string team_id;
    public int start_index;
    public int length;
}

public class TeamPlayerInfoAPIController : BaseApiManager
{
    #region Public Variables

    /// <summary>
    /// Points at the instance that most recently ran Awake, and is cleared in OnDestroy only by
    /// that instance.
    /// </summary>
    public static TeamPlayerInfoAPIController Instance { get; private set; }

    #endregion

    #region Private Variables

    private const string TAG = "[TeamPlayerInfoAPIController]";
    private const string TEAM_PLAYER_INFO_URL_PATH = "team/get-team-player-info";

    /// <summary>
    /// Guards against overlapping requests. It is set just before a request is built and cleared
    /// when the callback runs or sending throws.
    /// </summary>
    private bool isLoading;
    private string teamID;
    /// <summary>
    /// The stored range is reused by every retry path. For example, a call of
    /// APITeamPlayerInfo("t", 20, 10) is retried with start 20 and length 10 until a new call is
    /// accepted.
    /// </summary>
    private int startIndex;
    private int length;

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        Instance = this;
    }

    #endregion

    #region API Call

    public void APITeamPlayerInfo(string teamID, int startIndex, int length)
    {
        Debug.Log("APITeamPlayerInfo CALLED");

        // While a request is pending, the call is discarded along with its arguments. The stored
        // id and range stay those of the pending request.
        if (isLoading)
            return;

        // Stored before the connectivity check, so the no-internet and timeout retries resend this
        // exact id and range.
        this.teamID = teamID;
        this.startIndex = startIndex;
        this.length = length;

        // No Internet Check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);

            // The lambda reads the three fields when UiManager runs it. A later accepted call
            // therefore changes what this retry sends.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITeamPlayerInfo(this.teamID, this.startIndex, this.length);
            };

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // Raised first, so that any throw while showing the loader or building the request
            // reaches the catch, which lowers it again.
            isLoading = true;

            // Show UI Table Loader
            TeamPlayerInfoUIScript teamPlayerInfoUIScript =
                FindFirstObjectByType<TeamPlayerInfoUIScript>();

            if (teamPlayerInfoUIScript != null)
            {
                teamPlayerInfoUIScript.ShowTableLoader();
            }

            string url = GetApiUrl("v2/", TEAM_PLAYER_INFO_URL_PATH);

            Debug.Log($"{TAG} URL => {url}");

            // Sending is asynchronous. The outcome arrives only through
            // ResponseForAPITeamPlayerInfo, registered here as the callback.
            HTTPRequest request = HTTPRequest.CreatePost(
                url,
                ResponseForAPITeamPlayerInfo
            );

            TeamPlayerInfoPayload payload =
                new TeamPlayerInfoPayload()
                {
                    team_id = teamID,
                    start_index = startIndex,
                    length = length
                };

            // This serialized string is only logged. The upload body itself is produced by the
            // JSonDataStream below.
            Debug.Log(
                $"TEAM PLAYER INFO PAYLOAD:\n" +
                JsonUtility.ToJson(payload, true)
            );

            request.UploadSettings.UploadStream =
                new JSonDataStream<TeamPlayerInfoPayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Lets later calls through after a send failure. Only the loaders are reset; no retry
            // popup is offered on this path.
            isLoading = false;

            Debug.LogError($"{TAG} Exception: {ex.Message}");

            TeamPlayerInfoUIScript teamPlayerInfoUIScript =
                FindFirstObjectByType<TeamPlayerInfoUIScript>();

            if (teamPlayerInfoUIScript != null)
            {
                teamPlayerInfoUIScript.HideTableLoader();
            }
            
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITeamPlayerInfo(
        HTTPRequest request,
        HTTPResponse response
    )
    {
        Debug.Log(
            $"{TAG} Response Callback | State: {request.State}"
        );

        // Reset before any branching, so every exit from this method leaves the controller able to
        // accept a new call.
        isLoading = false;

        // Response Null
        if (response == null)
        {
            Debug.LogError($"{TAG} Response NULL");

            HandleNoResponse();

            return;
        }

        Debug.Log(
            $"{TAG} Raw Response Body: {response.DataAsText}"
        );

        // Request Finished
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                // Parsing the whole body as a JObject only to read response_code means a
                // non-object body throws here and falls into the catch.
                JObject json =
                    JObject.Parse(response.DataAsText);

                // Evaluates to null when the key is absent, instead of throwing.
                string responseCode =
                    json["response_code"]?.ToString();

                // Success
                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    // Reached only when the HTTP status is a success and the body's code equals
                    // SUCCESS. Any other code, even on a 200 reply, takes the else branch.
                    Debug.Log("TEAM PLAYER INFO API SUCCESS");

                    // Found again now rather than reused from the request, because the panel may
                    // have been created or removed while the request was pending.
                    TeamPlayerInfoUIScript teamPlayerInfoUIScript =
                        FindFirstObjectByType<TeamPlayerInfoUIScript>();
                    
                    if (teamPlayerInfoUIScript != null)
                    {
                        teamPlayerInfoUIScript.HideTableLoader();
                    }

                    UiManager.Instance
                        .SetLoadingScreen(false);

                    // Parse Json
                    GameData.TeamMembersResponse
                        teamMembersResponse =
                        Newtonsoft.Json.JsonConvert
                        .DeserializeObject<
                            GameData.TeamMembersResponse>(
                                response.DataAsText
                        );

                    // A reply whose data is missing is logged and ignored.
                    // GameData.teamMembersResponse keeps its earlier value, and no popup appears.
                    if (teamMembersResponse == null ||
                        teamMembersResponse.data == null)
                    {
                        Debug.LogError(
                            "Team player info response/data null"
                        );

                        return;
                    }

                    // Assigned before the UI lookup is checked, so the stored response is updated
                    // even when no TeamPlayerInfoUIScript is present.
                    GameData.Instance
                        .teamMembersResponse =
                        teamMembersResponse;

                    if (teamPlayerInfoUIScript == null)
                    {
                        Debug.LogError(
                            "TeamPlayerInfoUIScript NULL"
                        );

                        return;
                    }

                    teamPlayerInfoUIScript
                        .TeamPlayerInfoAPICallBackSuccess();
                }
                else
                {
                    TeamPlayerInfoUIScript teamPlayerInfoUIScript =
                        FindFirstObjectByType<TeamPlayerInfoUIScript>();
                    
                    if (teamPlayerInfoUIScript != null)
                    {
                        teamPlayerInfoUIScript.HideTableLoader();
                    }
                    UiManager.Instance
                        .SetLoadingScreen(false);

                    Debug.LogWarning(
                        $"{TAG} API Error: {responseCode}"
                    );

                    // Server-reported errors share the popup-and-retry handling used for transport
                    // failures.
                    HandleNoResponse();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(
                    $"{TAG} JSON Parse Error: {ex.Message}"
                );

                HandleNoResponse();
            }
        }
        else
        {
            // Every state other than Finished is handled the same way, as no usable response.
            Debug.LogError(
                $"{TAG} Request Failed State: {request.State}"
            );

            HandleNoResponse();
        }
    }

    #endregion

    #region Error Handling

    private void HandleNoResponse()
    {
        // This is the single failure handler for the callback. It resets the flag, clears the
        // loaders and the loading screen, and then raises the retry popup.
        isLoading = false;

        TeamPlayerInfoUIScript teamPlayerInfoUIScript =
        FindFirstObjectByType<TeamPlayerInfoUIScript>();
        
        if (teamPlayerInfoUIScript != null)
        {
            teamPlayerInfoUIScript.HideTableLoader();
        }

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance
            .SetConnectionTimeoutScreen(true, false);

        // Overwrites any earlier retry action. Pressing retry calls APITeamPlayerInfo with the
        // stored id and range, so the loading guard and the internet check apply again.
        UiManager.Instance
            .connectionTimeoutRetryAction = () =>
            {
                APITeamPlayerInfo(teamID, startIndex, length);
            };
    }

    #endregion

    #region Internet Callback

    /// <summary>
    /// When the connection is back, the screen is closed and the request is resent. When it is
    /// still down, the screen is hidden and is shown again after the 0.4 second recheck below.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APITeamPlayerInfo(teamID, startIndex, length);
        }
        else
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke locates CheckInternetWithDelayCallBack by its name string. Using nameof keeps
        // that string in step with the method name.
        Invoke(
            nameof(CheckInternetWithDelayCallBack),
            0.4f
        );
    }

    /// <summary>
    /// This is the one delayed recheck. When the connection is still down, it only shows the
    /// no-internet screen again and schedules nothing further.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);
            APITeamPlayerInfo(teamID, startIndex, length);
        }
        else
        {
            UiManager.Instance
                .SetNoInternetScreen(true, true);
        }
    }

    #endregion

    #region Destroy

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clearing only when Instance still refers to this object keeps a newer instance
        // registered if an older one is destroyed.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
