/*
 * Fetches one team's top-winnings list from the server and hands it to a TeamTopWinningsUIScript
 * found in the scene. A caller passes a team id to APITeamTopWinnings, which checks connectivity.
 * Internal_PerformRequest then posts a JSON body, and the callback checks response_code, stores
 * the parsed model in GameData and notifies the UI script. The isLoading flag drops overlapping
 * calls, and the teamID field lets the no-internet and connection-timeout retries resend the same
 * request. Every failure path hides the table loader and the loading screen, and most of them open
 * the timeout screen with a retry.
 */
using System;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using UnityEngine;
using Newtonsoft.Json;

/// <summary>
/// Serialized as the JSON upload body, so the field name becomes the team_id key sent to the
/// server.
/// </summary>
[Serializable]
public class TeamTopWinningsPayload
{
    public string team_id;
}

public class TeamTopWinningsAPIController : BaseApiManager
{
    /// <summary>
    /// Set just before sending and cleared in the send-error path and at the top of the response
    /// callback; while it is true, APITeamTopWinnings returns without doing anything.
    /// </summary>
    bool isLoading = false;

    private const string TAG = "[TeamTopWinningsAPIController]";
    private const string TEAM_TOP_WINNINGS_URL_PATH = "team/list-top-winnings";
    /// <summary>
    /// Most recently requested team; retry lambdas and callbacks read this field when they run, so
    /// they always resend the latest team, not the one current when the lambda was made.
    /// </summary>
    string teamID;

    public static TeamTopWinningsAPIController Instance { get; private set; }

    void Awake()
    {
        // Assigned without checking for an existing instance, so the most recent Awake wins;
        // OnDestroy clears it only if it still points here.
        Instance = this;
    }

    public void APITeamTopWinnings(string teamID)
    {
        Debug.Log("APITeamTopWinnings CALLED");

        // Returns before teamID is stored, so a call made during loading does not change which
        // team the retries use.
        if (isLoading)
            return;

        this.teamID = teamID;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The lambda reads this.teamID when the user retries, not when it is created.
            UiManager.Instance.noInternetConnectAction =
                () => APITeamTopWinnings(this.teamID);
            return;
        }

        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        try
        {
            isLoading = true;

            // Looked up on every use because the UI object may not be active; each use checks for
            // null.
            TeamTopWinningsUIScript uiScript =
                FindFirstObjectByType<TeamTopWinningsUIScript>();

            if (uiScript != null)
                uiScript.ShowTableLoader();

            string url = GetApiUrl("v2/", TEAM_TOP_WINNINGS_URL_PATH);
            Debug.Log($"{TAG} URL => {url}");

            HTTPRequest request =
                HTTPRequest.CreatePost(url, ResponseForAPITeamTopWinnings);

            TeamTopWinningsPayload payload = new TeamTopWinningsPayload
            {
                team_id = teamID
            };

            Debug.Log("TEAM TOP WINNINGS PAYLOAD:\n" +
                      JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream =
                new Best.HTTP.Request.Upload.JSonDataStream<TeamTopWinningsPayload>(payload);

            request.Send();
        }
        catch (Exception ex)
        {
            // Reset here so that a send that throws does not block every later call.
            isLoading = false;

            Debug.LogError($"{TAG} Exception: {ex.Message}");

            TeamTopWinningsUIScript uiScript =
                FindFirstObjectByType<TeamTopWinningsUIScript>();

            if (uiScript != null)
                uiScript.HideTableLoader();

            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITeamTopWinnings(
        HTTPRequest request,
        HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // Cleared before any branch below, so each outcome, including the early returns, leaves
        // the controller ready for a new call.
        isLoading = false;

        if (response == null)
        {
            Debug.LogError($"{TAG} Response NULL");
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} Raw Response Body: {response.DataAsText}");

        // Finished means a response arrived; error, abort and timeout states fall to the else
        // branch and show the timeout screen.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                JObject jsonResponse =
                    JObject.Parse(response.DataAsText);

                string responseCode =
                    jsonResponse["response_code"]?.ToString();

                // Both checks must pass. For example, HTTP 200 with a response_code other than
                // SUCCESS goes to the error branch.
                if (response.IsSuccess &&
                    responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("TEAM TOP WINNINGS API SUCCESS");

                    TeamTopWinningsUIScript uiScript =
                        FindFirstObjectByType<TeamTopWinningsUIScript>();

                    if (uiScript != null)
                        uiScript.HideTableLoader();

                    // Loaders are hidden before deserializing, so the early returns below leave no
                    // spinner visible.
                    UiManager.Instance.SetLoadingScreen(false);

                    GameData.TeamTopWinningsResponse model =
                        JsonConvert.DeserializeObject<GameData.TeamTopWinningsResponse>(
                            response.DataAsText);

                    // A null model or a null data list is only logged; no popup is shown and the
                    // earlier GameData value stays.
                    if (model == null || model.data == null)
                    {
                        Debug.LogError("Team top winnings response/data null");
                        return;
                    }

                    // Stored before the UI check, so GameData is updated even when no UI script is
                    // found.
                    GameData.Instance.teamTopWinningsResponse = model;

                    if (uiScript == null)
                    {
                        Debug.LogError("TeamTopWinningsUIScript NULL");
                        return;
                    }

                    uiScript.TeamTopWinningsAPICallBackSuccess();
                }
                else
                {
                    TeamTopWinningsUIScript uiScript =
                        FindFirstObjectByType<TeamTopWinningsUIScript>();

                    if (uiScript != null)
                        uiScript.HideTableLoader();

                    UiManager.Instance.SetLoadingScreen(false);

                    Debug.LogWarning(
                        $"{TAG} API Error: {responseCode}");

                    // API-level errors get the same timeout popup and retry as network failures.
                    HandleNoResponse();
                }
            }
            catch (Exception ex)
            {
                Debug.LogError($"{TAG} JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            Debug.LogError(
                $"{TAG} Request Failed State: {request.State}");

            HandleNoResponse();
        }
    }

    /// <summary>
    /// Shared failure path: resets the flag, hides both loaders, then offers a retry.
    /// </summary>
    private void HandleNoResponse()
    {
        isLoading = false;

        TeamTopWinningsUIScript uiScript =
            FindFirstObjectByType<TeamTopWinningsUIScript>();

        if (uiScript != null)
            uiScript.HideTableLoader();

        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // Replaces any earlier retry action; teamID is read when the retry is pressed.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APITeamTopWinnings(teamID);
        };
    }

    public void NoInternetConnectCallBack()
    {
        // The no-internet screen is hidden in both branches; if still offline, it is reopened only
        // after the 0.4 s re-check.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITeamTopWinnings(teamID);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoke looks the method up by its name string, so renaming
        // CheckInternetWithDelayCallBack stops this call from reaching it.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITeamTopWinnings(teamID);
        }
        else
        {
            // Still offline: the screen is shown again so the user can try once more.
            UiManager.Instance.SetNoInternetScreen(true, true);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();

        // Clears the static reference only when it still points to this object, so a newer
        // instance is not cleared.
        if (Instance == this)
            Instance = null;
    }
}
