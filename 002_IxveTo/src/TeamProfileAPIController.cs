/*
 * Loads a team's profile and then either pushes the team profile screen or refreshes the profile
 * panel already open. APITeamProfile drops calls while a request is pending, checks connectivity
 * and hands off to Internal_PerformRequest. That method raises the loading screen and posts the
 * team id to the v1/ endpoint. ResponseForAPITeamProfile accepts the reply only when the HTTP
 * status and the body's response_code both indicate success, and stores it in GameData. It then
 * chooses the next step from GameSessionManager.isTeamProfileClicked. Failures go to
 * HandleNoResponse, which offers a retry that resends the stored teamID.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json.Linq;
using UnityEngine;

/// <summary>
/// Request body. Its public field name is used as the JSON key, so team_id must keep this spelling.
/// </summary>
[System.Serializable]
public class TeamProfilePayload
{
    public string team_id;
}

public class TeamProfileAPIController : BaseApiManager
{
    #region Public Variables

    /// <summary>
    /// Holds the instance that last ran Awake. Only that same instance clears it, in OnDestroy.
    /// </summary>
    public static TeamProfileAPIController Instance { get; private set; }

    #endregion

    #region Private Variables

    private const string TAG = "[TeamProfileAPIController]";
    private const string TEAM_PROFILE_URL_PATH = "team/get-team-info";

    /// <summary>
    /// Set just before a request is built and cleared by the callback or the send-failure catch.
    /// While it is true, APITeamProfile ignores new calls.
    /// </summary>
    private bool isLoading;
    /// <summary>
    /// The team id the retry actions resend. Each retry reads it at the moment it runs, not when
    /// the retry was registered.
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

    public void APITeamProfile(string teamID)
    {
        Debug.Log("APITeamProfile CALLED");

        // Calls made while loading are discarded without storing their id, so retries still target
        // the pending request's team.
        if (isLoading)
            return;

        this.teamID = teamID;

        // No Internet Check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);

            // Read at run time, so if another call with a new id is accepted before the user
            // retries, that newer id is the one sent.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITeamProfile(this.teamID);
            };

            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            isLoading = true;
            // This request also raises the full-screen loading screen. The catch below and each
            // path through the response callback lower it again.
            UiManager.Instance.SetLoadingScreen(true);

            // Show UI Table Loader
            TeamProfileUIScript teamProfileUIScript =
                FindFirstObjectByType<TeamProfileUIScript>();

            if (teamProfileUIScript != null)
            {
                teamProfileUIScript.ShowTableLoader();
            }

            // This endpoint sits under the v1/ version segment, so changing the path or the
            // version has to be done at this call.
            string url = GetApiUrl("v1/", TEAM_PROFILE_URL_PATH);

            Debug.Log($"{TAG} URL => {url}");

            // The reply is delivered later to ResponseForAPITeamProfile. Nothing is returned to
            // the caller.
            HTTPRequest request = HTTPRequest.CreatePost(
                url,
                ResponseForAPITeamProfile
            );

            TeamProfilePayload payload =
                new TeamProfilePayload()
                {
                    team_id = teamID
                };

            // Only the log uses this JsonUtility string. The uploaded JSON comes from the
            // JSonDataStream assigned below.
            Debug.Log(
                $"TEAM PROFILE PAYLOAD:\n" +
                JsonUtility.ToJson(payload, true)
            );

            request.UploadSettings.UploadStream =
                new JSonDataStream<TeamProfilePayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Reset so that a failure while building or sending does not block later calls. No
            // retry popup is raised on this path.
            isLoading = false;

            Debug.LogError($"{TAG} Exception: {ex.Message}");

            TeamProfileUIScript teamProfileUIScript =
                FindFirstObjectByType<TeamProfileUIScript>();
            if (teamProfileUIScript != null)
            {
                teamProfileUIScript.HideTableLoader();
            }

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITeamProfile(
        HTTPRequest request,
        HTTPResponse response
    )
    {
        Debug.Log(
            $"{TAG} Response Callback | State: {request.State}"
        );

        // Cleared at the top, so every return below, including the early ones, leaves the
        // controller ready for a new call.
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
                // A body that is not a JSON object throws at this parse and is handled by the
                // catch below as no response.
                JObject json =
                    JObject.Parse(response.DataAsText);

                // A missing response_code gives null here rather than an exception.
                string responseCode =
                    json["response_code"]?.ToString();

                // Success
                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    // Fetched fresh at response time, so the lookup reflects whichever profile
                    // panel exists now.
                    TeamProfileUIScript teamProfileUIScript =
                        FindFirstObjectByType<TeamProfileUIScript>();

                    if (teamProfileUIScript != null)
                    {
                        teamProfileUIScript.HideTableLoader();
                    }

                    // The loading screen is lowered before deserializing, so the early returns
                    // below leave it down.
                    UiManager.Instance
                        .SetLoadingScreen(false);

                    // Parse Json
                    GameData.TeamProfileResponse
                        teamProfileResponse =
                        Newtonsoft.Json.JsonConvert
                        .DeserializeObject<
                            GameData.TeamProfileResponse>(
                                response.DataAsText
                        );

                    // Without data the reply is logged and dropped. GameData keeps the earlier
                    // profile, and neither navigation nor the UI callback happens.
                    if (teamProfileResponse == null ||
                        teamProfileResponse.data == null)
                    {
                        Debug.LogError(
                            "Team profile response/data null"
                        );

                        return;
                    }

                    // Stored before navigation, so whichever screen opens or refreshes next can
                    // read this response from GameData.
                    GameData.Instance
                        .teamProfileResponse =
                        teamProfileResponse;

                    Debug.Log("TEAM PROFILE API SUCCESS");

                    // A plain string comparison: only these two exact values push
                    // teamProfileScreen through NavigationDirector, and neither of them calls the
                    // panel's callback. Any other value, null included, falls through to
                    // TeamProfileUIScript.
                    if (GameSessionManager.Instance.isTeamProfileClicked == "IsTeamProfileClickedFromLeaderboard")
                    {
                        NavigationDirector.Instance
                                .PushScreen(NavigationDirector.UIScreen.teamProfileScreen);
                    }
                    else if (GameSessionManager.Instance.isTeamProfileClicked == "IsTeamProfileClickedFromFinalResult")
                    {
                        NavigationDirector.Instance
                            .PushScreen(NavigationDirector.UIScreen.teamProfileScreen);
                    }
                    else
                    {
                        // If Team Profile'll Open From Other Screens Like As "Main Lobby Team Screen, Create Team, Member Details Screen Or Join Team Screen, Etc"
                        if (teamProfileUIScript == null)
                        {
                            Debug.LogError(
                                "TeamProfileUIScript NULL"
                            );

                            return;
                        }

                        // Used only when the profile was opened from a place other than the two
                        // named origins, and only when a TeamProfileUIScript was found above.
                        teamProfileUIScript
                            .TeamProfileAPICallBackSuccess();
                    }
                }
                else
                {
                    TeamProfileUIScript teamProfileUIScript =
                        FindFirstObjectByType<TeamProfileUIScript>();

                    if (teamProfileUIScript != null)
                    {
                        teamProfileUIScript.HideTableLoader();
                    }

                    UiManager.Instance
                        .SetLoadingScreen(false);

                    Debug.LogWarning(
                        $"{TAG} API Error: {responseCode}"
                    );

                    // Server-side error codes get the same popup-and-retry treatment as transport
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
        // Clears the flag, the loaders and the loading screen before raising the retry popup, so
        // the popup sits over a settled UI.
        isLoading = false;

        TeamProfileUIScript teamProfileUIScript =
        FindFirstObjectByType<TeamProfileUIScript>();

        if (teamProfileUIScript != null)
        {
            teamProfileUIScript.HideTableLoader();
        }

        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance
            .SetConnectionTimeoutScreen(true, false);

        // Replaces any earlier retry action. Retrying goes back through APITeamProfile, so the
        // loading guard and the internet check run again.
        UiManager.Instance
            .connectionTimeoutRetryAction = () =>
            {
                APITeamProfile(teamID);
            };
    }

    #endregion

    #region Internet Callback

    /// <summary>
    /// With the connection back, the screen closes and the request is resent. Otherwise the screen
    /// is hidden, and it is shown again after a single 0.4 second recheck if the connection is
    /// still down.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APITeamProfile(teamID);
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
        // Invoke looks the method up by its name string. nameof keeps that string in step with the
        // method name.
        Invoke(
            nameof(CheckInternetWithDelayCallBack),
            0.4f
        );
    }

    public void CheckInternetWithDelayCallBack()
    {
        // This recheck does not reschedule itself. When still offline, it only shows the
        // no-internet screen again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance
                .SetNoInternetScreen(false, true);
            APITeamProfile(teamID);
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

        // Only the registered instance clears the static, so destroying an older duplicate leaves
        // the newer registration intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
