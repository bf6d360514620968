/*
 * Fetches a team's top players and gives them to the top-players table UI. APITeamTopPlayers
 * ignores calls while a request is pending, stores the team id, checks connectivity and lets
 * Internal_PerformRequest post the id as JSON to the v2/ path. ResponseForAPITeamTopPlayers
 * requires both a successful HTTP status and a matching response_code. It then stores the typed
 * result in GameData and calls TeamTopPlayersUIScript. Null, failed, rejected and unparsable
 * responses all reach HandleNoResponse, which hides the loaders and registers a retry that resends
 * the stored id.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Request body. The public field name is the JSON key, so team_id must keep this spelling.
/// </summary>
[System.Serializable]
public class TeamTopPlayersPayload
{
    public string team_id;
}

public class TeamTopPlayersAPIController : BaseApiManager
{
    #region Public Variables

    /// <summary>
    /// Refers to the instance that most recently ran Awake, and is cleared in OnDestroy only by
    /// that instance.
    /// </summary>
    public static TeamTopPlayersAPIController Instance { get; private set; }

    #endregion

    #region Private Variables

    private const string TAG = "[TeamTopPlayersAPIController]";
    private const string TEAM_TOP_PLAYERS_URL_PATH = "team/get-team-top-players";

    /// <summary>
    /// Ensures at most one request from this controller is pending. It is raised before the request
    /// is built and lowered by the callback or by the send-failure catch.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// The id that the retry paths resend. Each of them reads it when it runs.
    /// </summary>
    private string teamID;

    #endregion

    #region Unity Callbacks

    private void Awake()
    {
        Instance = this;
    }

    #endregion

    #region API Call

    public void APITeamTopPlayers(string teamID)
    {
        Debug.Log("APITeamTopPlayers CALLED");

        // A call made during loading is dropped together with its id. The stored teamID stays the
        // pending request's.
        if (isLoading)
            return;

        this.teamID = teamID;

        // No Internet Check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);

            // Because this.teamID is read when UiManager runs the action, a newer accepted call
            // changes which team is retried.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITeamTopPlayers(this.teamID);
            };

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // Raised before the loader lookup and the request setup, so any throw there is caught
            // below and the flag is lowered again.
            isLoading = true;

            // Show UI Table Loader
            TeamTopPlayersUIScript teamTopPlayersUIScript =
                FindFirstObjectByType<TeamTopPlayersUIScript>();

            if (teamTopPlayersUIScript != null)
            {
                teamTopPlayersUIScript.ShowTableLoader();
            }

            string url = GetApiUrl("v2/", TEAM_TOP_PLAYERS_URL_PATH);

            Debug.Log($"{TAG} URL => {url}");

            // The response is handled asynchronously by ResponseForAPITeamTopPlayers, registered
            // here.
            HTTPRequest request = HTTPRequest.CreatePost(
                url,
                ResponseForAPITeamTopPlayers
            );

            TeamTopPlayersPayload payload =
                new TeamTopPlayersPayload()
                {
                    team_id = teamID
                };

            // Log output only. The request body is written by the JSonDataStream below.
            Debug.Log(
                $"TEAM TOP PLAYERS PAYLOAD:\n" +
                JsonUtility.ToJson(payload, true)
            );

            request.UploadSettings.UploadStream =
                new JSonDataStream<TeamTopPlayersPayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Allows a new call after a send failure. The loaders are reset, but no retry popup is
            // set up here.
            isLoading = false;

            Debug.LogError($"{TAG} Exception: {ex.Message}");

            TeamTopPlayersUIScript teamTopPlayersUIScript =
                FindFirstObjectByType<TeamTopPlayersUIScript>();

            if (teamTopPlayersUIScript != null)
            {
                teamTopPlayersUIScript.HideTableLoader();
            }

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITeamTopPlayers(
        HTTPRequest request,
        HTTPResponse response
    )
    {
        Debug.Log(
            $"{TAG} Response Callback | State: {request.State}"
        );

        // Lowered before any branch, so every outcome leaves the controller free to send again.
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
                // A reply body that is not a JSON object throws here, and the catch turns it into
                // the no-response path.
                JObject json =
                    JObject.Parse(response.DataAsText);

                // Yields null instead of throwing when response_code is missing.
                string responseCode =
                    json["response_code"]?.ToString();

                // Success
                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    // Reached only when the HTTP status is a success and the body code equals
                    // SUCCESS. A 200 with any other code goes to the else branch.
                    Debug.Log("TEAM TOP PLAYERS API SUCCESS");

                    // Looked up again rather than reused from send time, so the panel that
                    // currently exists is the one updated.
                    TeamTopPlayersUIScript teamTopPlayersUIScript =
                        FindFirstObjectByType<TeamTopPlayersUIScript>();

                    if (teamTopPlayersUIScript != null)
                    {
                        teamTopPlayersUIScript.HideTableLoader();
                    }

                    UiManager.Instance
                        .SetLoadingScreen(false);

                    // Parse Json
                    GameData.TeamTopPlayersResponse
                        teamTopPlayersResponse =
                        Newtonsoft.Json.JsonConvert
                        .DeserializeObject<
                            GameData.TeamTopPlayersResponse>(
                                response.DataAsText
                        );

                    // A reply without data is logged and ignored. GameData keeps its previous
                    // top-players value, and no popup appears.
                    if (teamTopPlayersResponse == null ||
                        teamTopPlayersResponse.data == null)
                    {
                        Debug.LogError(
                            "Team top players response/data null"
                        );

                        return;
                    }

                    // Stored before the panel check, so GameData is updated even when no
                    // TeamTopPlayersUIScript is present.
                    GameData.Instance
                        .teamTopPlayersResponse =
                        teamTopPlayersResponse;

                    if (teamTopPlayersUIScript == null)
                    {
                        Debug.LogError(
                            "TeamTopPlayersUIScript NULL"
                        );

                        return;
                    }

                    teamTopPlayersUIScript
                        .TeamTopPlayersAPICallBackSuccess();
                }
                else
                {
                    TeamTopPlayersUIScript teamTopPlayersUIScript =
                        FindFirstObjectByType<TeamTopPlayersUIScript>();

                    if (teamTopPlayersUIScript != null)
                    {
                        teamTopPlayersUIScript.HideTableLoader();
                    }

                    UiManager.Instance
                        .SetLoadingScreen(false);

                    Debug.LogWarning(
                        $"{TAG} API Error: {responseCode}"
                    );

                    // An error code from the server leads to the same retry popup as a network
                    // failure.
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
            // Any state other than Finished is treated as no usable response.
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
        // This is the common failure handler. It resets the flag, loaders and loading screen, then
        // raises the retry popup.
        isLoading = false;

        TeamTopPlayersUIScript teamTopPlayersUIScript =
        FindFirstObjectByType<TeamTopPlayersUIScript>();

        if (teamTopPlayersUIScript != null)
        {
            teamTopPlayersUIScript.HideTableLoader();
        }

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance
            .SetConnectionTimeoutScreen(true, false);

        // Overwrites any earlier retry action. Retrying re-enters APITeamTopPlayers, so the
        // loading guard and the internet check apply again.
        UiManager.Instance
            .connectionTimeoutRetryAction = () =>
            {
                APITeamTopPlayers(teamID);
            };
    }

    #endregion

    #region Internet Callback

    /// <summary>
    /// Online again means the screen closes and the request is resent. If still offline, the screen
    /// is hidden now and re-shown after one 0.4 second recheck.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APITeamTopPlayers(teamID);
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
        // Invoke resolves the callback by its name string. nameof keeps that string matching the
        // method.
        Invoke(
            nameof(CheckInternetWithDelayCallBack),
            0.4f
        );
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);
            APITeamTopPlayers(teamID);
        }
        else
        {
            // The recheck does not repeat. Further retries depend on the no-internet screen's own
            // action.
            UiManager.Instance
                .SetNoInternetScreen(true, true);
        }
    }

    #endregion

    #region Destroy

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Prevents an older, destroyed duplicate from clearing the static that a newer instance
        // set in Awake.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
