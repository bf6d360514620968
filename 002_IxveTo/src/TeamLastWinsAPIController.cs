/*
 * Fetches a team's recent wins from the server and hands them to the last-wins table UI.
 * APITeamLastWins drops calls while a request is in flight, checks connectivity, and then
 * Internal_PerformRequest posts the team id as JSON. ResponseForAPITeamLastWins requires both a
 * successful HTTP status and a matching response_code, stores the parsed result in GameData and
 * tells TeamLastWinsUIScript to refresh. Null, failed, rejected or unparsable responses end in
 * HandleNoResponse, which hides the loaders and installs a retry action on UiManager. The
 * isLoading flag and the stored teamID are the state that the retries and the internet callbacks
 * share.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Request body sent to the server. The public field name becomes the JSON key, so renaming team_id
/// changes the key that is sent.
/// </summary>
[System.Serializable]
public class TeamLastWinsPayload
{
    public string team_id;
}

public class TeamLastWinsAPIController : BaseApiManager
{
    #region Public Variables

    /// <summary>
    /// Set by whichever instance ran Awake last. OnDestroy clears it only from that same instance,
    /// so other scripts can reach the controller without holding a reference.
    /// </summary>
    public static TeamLastWinsAPIController Instance { get; private set; }

    #endregion

    #region Private Variables

    private const string TAG = "[TeamLastWinsAPIController]";
    private const string TEAM_LAST_WINS_URL_PATH = "team/list-last-wins";

    /// <summary>
    /// True from just before a request is built until its callback runs or the send throws. While
    /// it is set, APITeamLastWins ignores new calls, so this controller has at most one request of
    /// its own in flight.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// Last team id accepted by APITeamLastWins. The retry lambdas and the internet callbacks read
    /// this field when they run, so they resend the most recently accepted id.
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

    public void APITeamLastWins(string teamID)
    {
        Debug.Log("APITeamLastWins CALLED");

        // A call made while loading is dropped rather than queued, and its teamID is not stored,
        // so retries keep using the id of the request already in flight.
        if (isLoading)
            return;

        this.teamID = teamID;

        // No Internet Check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);

            // UiManager runs this later from the no-internet screen. It reads this.teamID at run
            // time, so an accepted call with another id, made in the meantime, changes what gets
            // retried.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITeamLastWins(this.teamID);
            };

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            // Set before any other work, so that a throw from the loader lookup, the URL building
            // or Send is caught below, where the flag is cleared again.
            isLoading = true;

            // Show UI Table Loader
            TeamLastWinsUIScript teamLastWinsUIScript =
                FindFirstObjectByType<TeamLastWinsUIScript>();

            if (teamLastWinsUIScript != null)
            {
                teamLastWinsUIScript.ShowTableLoader();
            }

            string url = GetApiUrl("v2/", TEAM_LAST_WINS_URL_PATH);

            Debug.Log($"{TAG} URL => {url}");

            // CreatePost registers ResponseForAPITeamLastWins as the completion callback. The
            // result reaches that method later and is not returned here.
            HTTPRequest request = HTTPRequest.CreatePost(
                url,
                ResponseForAPITeamLastWins
            );

            TeamLastWinsPayload payload =
                new TeamLastWinsPayload()
                {
                    team_id = teamID
                };

            // ToJson only builds the log text. The bytes actually uploaded come from the
            // JSonDataStream assigned below.
            Debug.Log(
                $"TEAM LAST WINS PAYLOAD:\n" +
                JsonUtility.ToJson(payload, true)
            );

            request.UploadSettings.UploadStream =
                new JSonDataStream<TeamLastWinsPayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Clearing the flag lets the next call through. This path hides the loaders but sets
            // no retry action and shows no popup.
            isLoading = false;

            Debug.LogError($"{TAG} Exception: {ex.Message}");

            TeamLastWinsUIScript teamLastWinsUIScript =
                FindFirstObjectByType<TeamLastWinsUIScript>();

            if (teamLastWinsUIScript != null)
            {
                teamLastWinsUIScript.HideTableLoader();
            }

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITeamLastWins(
        HTTPRequest request,
        HTTPResponse response
    )
    {
        Debug.Log(
            $"{TAG} Response Callback | State: {request.State}"
        );

        // Cleared before any branch, so every outcome below, including the early returns, leaves
        // the controller ready for another call.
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
                // The body is parsed twice: loosely here to read response_code, and again below
                // into the typed response. A body that is not a JSON object throws here and lands
                // in the catch, which goes to HandleNoResponse.
                JObject json =
                    JObject.Parse(response.DataAsText);

                // If the key is missing, the null-conditional gives null instead of throwing, and
                // the comparison below decides the branch.
                string responseCode =
                    json["response_code"]?.ToString();

                // Success
                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    // Reached only when the HTTP status counts as success and the body's code
                    // equals SUCCESS. A 200 reply carrying any other code takes the else branch
                    // instead.
                    Debug.Log("TEAM LAST WINS API SUCCESS");

                    // Looked up again at response time rather than kept from the request, so the
                    // panel that exists now is the one that gets updated.
                    TeamLastWinsUIScript teamLastWinsUIScript =
                        FindFirstObjectByType<TeamLastWinsUIScript>();

                    if (teamLastWinsUIScript != null)
                    {
                        teamLastWinsUIScript.HideTableLoader();
                    }

                    UiManager.Instance
                        .SetLoadingScreen(false);

                    // Parse Json
                    GameData.TeamLastWinsResponse
                        teamLastWinsResponse =
                        Newtonsoft.Json.JsonConvert
                        .DeserializeObject<
                            GameData.TeamLastWinsResponse>(
                                response.DataAsText
                        );

                    // A body without last_wins is logged and dropped here. GameData keeps its
                    // previous value, and no popup is shown because the loaders were already
                    // hidden above.
                    if (teamLastWinsResponse == null ||
                        teamLastWinsResponse.last_wins == null)
                    {
                        Debug.LogError(
                            "Team last wins response/last_wins null"
                        );

                        return;
                    }

                    // Stored before the UI check, so GameData holds the new data even when no
                    // TeamLastWinsUIScript is present to be notified.
                    GameData.Instance
                        .teamLastWinsResponse =
                        teamLastWinsResponse;

                    if (teamLastWinsUIScript == null)
                    {
                        Debug.LogError(
                            "TeamLastWinsUIScript NULL"
                        );

                        return;
                    }

                    teamLastWinsUIScript
                        .TeamLastWinsAPICallBackSuccess();
                }
                else
                {
                    TeamLastWinsUIScript teamLastWinsUIScript =
                        FindFirstObjectByType<TeamLastWinsUIScript>();

                    if (teamLastWinsUIScript != null)
                    {
                        teamLastWinsUIScript.HideTableLoader();
                    }
                    UiManager.Instance
                        .SetLoadingScreen(false);

                    Debug.LogWarning(
                        $"{TAG} API Error: {responseCode}"
                    );

                    // A server-side error code takes the same popup-and-retry route as a transport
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
            // Any request state other than Finished counts as no response here, whatever the
            // cause.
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
        // This is the shared failure path. It clears the flag, hides the loaders, lowers the
        // loading screen and then offers a retry through the timeout popup.
        isLoading = false;

        TeamLastWinsUIScript teamLastWinsUIScript =
        FindFirstObjectByType<TeamLastWinsUIScript>();

        if (teamLastWinsUIScript != null)
        {
            teamLastWinsUIScript.HideTableLoader();
        }

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance
            .SetConnectionTimeoutScreen(true, false);

        // Replaces any retry action set earlier. It goes back through APITeamLastWins, so the
        // loading guard and the internet check run again, with teamID read when the action fires.
        UiManager.Instance
            .connectionTimeoutRetryAction = () =>
            {
                APITeamLastWins(teamID);
            };
    }

    #endregion

    #region Internet Callback

    /// <summary>
    /// When the connection is back, the screen is closed and the request is resent. Otherwise the
    /// screen is hidden now, and CheckInternetWithDelayCallBack shows it again 0.4 seconds later if
    /// the connection is still down.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APITeamLastWins(teamID);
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
        // Unity's Invoke finds the method by its name string. nameof keeps that string in step if
        // the callback is renamed.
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
            APITeamLastWins(teamID);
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

        // Only the registered instance clears the static. Destroying an older duplicate therefore
        // does not null out the instance that a later Awake set.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
