/*
 * Fetches the round summary for one stage, tournament and user, stores the parsed result in
 * GameData, and passes it to the ViewResultScript found in the scene, which then rebuilds its
 * groups, footer and details. A NO_DATA answer clears those sections and shows the empty-state
 * text instead of an error. Other failures open the timeout popup, whose retry action goes back
 * into APITournamentRoundSummary. The retry lambdas read the current ID fields when they run, so
 * the IDs of a newer call replace the ones an older pending prompt would resend.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

/// <summary>
/// Request body; JsonUtility can log it because it is marked serializable and has public fields.
/// </summary>
[System.Serializable]
public class RoundSummaryPayload
{
    public string stage_id;
    public string tournament_id;
    public string user_id;
}

public class ViewResultsRoundSummaryAPI : BaseApiManager
{
    private const string TAG = "[APITournamentRoundSummary]";
    private string stageListingURL = "game-play/tournament-qualifiers";
    public static ViewResultsRoundSummaryAPI Instance { get; private set; }
    public ViewResultScript ViewResultScript;

    /// <summary>
    /// IDs of the latest call, read by the request builder and by every retry lambda.
    /// </summary>
    private string currentStageID;
    private string currentTournamentID;
    private string currentUserID;
    /// <summary>
    /// The first instance becomes the shared one; any later copy destroys its GameObject.
    /// </summary>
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
    protected override void Start() => base.Start();

    /// <summary>
    /// Stores the three IDs, then either shows the no-internet screen or sends the request. Retry
    /// lambdas come back through here, so the connection check is repeated.
    /// </summary>
    public void APITournamentRoundSummary(string stageID, string tournamentID, string userID)
    {
        Debug.Log("APITournamentRoundSummary");
        currentStageID = stageID;
        currentTournamentID = tournamentID;
        currentUserID = userID;

        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("STAGE ID : " + currentStageID);
        Debug.Log("USER ID : " + currentUserID);
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The lambda reads the fields when the button is pressed, not when the lambda is
            // created: if a call stores A, B, C and a later call stores D, E, F, pressing the
            // button sends D, E, F.
            UiManager.Instance.noInternetConnectAction =
                () => APITournamentRoundSummary(currentStageID, currentTournamentID,currentUserID);
            return;
        }
        Internal_PerformRequest();
    }

    private void Internal_PerformRequest()
    {
        print("APITournamentRoundSummary");
        try
        {
            string url = GetApiUrl("v2/", stageListingURL);
            Debug.Log("url" + url);
            // The request is sent without an explicit Content-Type header; its body comes from the
            // upload stream below.
            var request = HTTPRequest.CreatePost(url, ResponseForAPITournamentRoundSummary);
            RoundSummaryPayload payload = new RoundSummaryPayload
            {
                stage_id = currentStageID,
                tournament_id = currentTournamentID,
                user_id = currentUserID
            };
            // JsonUtility is used only for this log output; the upload is built by JSonDataStream.
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream =
                new JSonDataStream<RoundSummaryPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            // Hides the results view's own loader as well as the global loading screen, since
            // nothing else would clear it after a setup failure.
            var vrs = UnityEngine.Object.FindFirstObjectByType<ViewResultScript>(); if (vrs != null && vrs.loader != null) vrs.loader.SetActive(false);           
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPITournamentRoundSummary(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A missing response goes straight to the timeout popup, whatever the request state.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"[APITournamentRoundSummary] ?? Raw Response Body: {response.DataAsText}");


        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess);
                // Parsing comes before the IsSuccess check, so a non-JSON error body throws into
                // the catch below and ends in HandleNoResponse.
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                // Data is applied only when both the HTTP status and the server's response_code
                // indicate success.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // ? Deserialize strongly using JsonConvert

                    GameData.Instance.tournamentRoundSummaryResponse = JsonConvert.DeserializeObject<GameData.TournamentRoundSummaryResponse>(response.DataAsText);
                    Debug.Log("Deserialize Success");

                    // ✅ Safe reference capture at time of response resolution
                    var layoutRef = UnityEngine.Object.FindFirstObjectByType<ViewResultScript>();
                    // Unity overloads == and ! so that a destroyed component counts as null;
                    // either check stops rendering into a view that no longer exists.
                    if (layoutRef == null || !layoutRef || layoutRef.gameObject == null)
                    {
                        Debug.LogError("ViewResultScript context reference has been destroyed. Aborting rendering callback sequence.");
                        return;
                    }

                    // Deserialization can yield null, for example for a literal JSON null body, so
                    // the stored result is checked before use.
                    if (GameData.Instance == null || GameData.Instance.tournamentRoundSummaryResponse == null)
                    {
                        Debug.LogError("Data structures missing context.");
                        return;
                    }

                    // The view gets the same object that is stored in GameData, then rebuilds in
                    // order: groups, footer, details.
                    layoutRef.tournamentRoundSummaryResponse = GameData.Instance.tournamentRoundSummaryResponse;
                    Debug.Log("ROUND SUMMARY ASSIGNED");

                    // 🔹 Re-initiate component layout build
                    layoutRef.GenerateRoundSummaryGroups();
                    layoutRef.GenerateRoundSummaryFooter();
                    layoutRef.GenerateRoundSummaryDetails();
                }
                else
                {
                    // Any failure here first hides the global loading screen and, if a view
                    // exists, its own loader.
                    UiManager.Instance.SetLoadingScreen(false);

                    var layoutRef = UnityEngine.Object.FindFirstObjectByType<ViewResultScript>();
                    if (layoutRef != null && layoutRef.loader != null)
                    {
                        layoutRef.loader.SetActive(false);

                        // NO_DATA is handled only when both the view and its loader exist;
                        // otherwise it falls through to the error popup like any other code.
                        if (responseCode == "NO_DATA")
                        {
                            layoutRef.ClearRoundSummaryGroups();
                            layoutRef.ClearRoundSummaryFooter();
                            layoutRef.ClearRoundSummaryDetails();

                            if (layoutRef.NoGroupDataText != null)
                            {
                                layoutRef.NoGroupDataText.gameObject.SetActive(true);
                            }

                            // The coroutine runs on the view, so its lifetime is tied to that
                            // object rather than to this manager.
                            layoutRef.StartCoroutine(layoutRef.RebuildAndEnableScrollCoroutine());

                            return;
                        }
                    }

                    string responseMessage = json["message"]?.ToString();
                    Debug.LogWarning($"{TAG} ? API Error: {responseCode}");
                    // Loading was already hidden above, so this goes straight to the popup rather
                    // than through HandleNoResponse.
                    EnableNoResponsePopup();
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
            // Any state other than Finished, such as an error, an abort or a timeout, ends in the
            // timeout popup.
            HandleNoResponse();
        }
    }


    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // The retry lambda resends with whatever IDs the fields hold when it is pressed.
        UiManager.Instance.connectionTimeoutRetryAction = () => APITournamentRoundSummary(currentStageID, currentTournamentID, currentUserID);
    }

    /// <summary>
    /// When online, it hides the timeout popup and resends; when offline, it does nothing, and the
    /// popup stays as it is.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APITournamentRoundSummary(currentStageID, currentTournamentID, currentUserID);
        }
    }
    /// <summary>
    /// When online, it hides the no-internet screen and resends; when offline, it schedules a
    /// recheck after 0.4 seconds.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITournamentRoundSummary(currentStageID, currentTournamentID, currentUserID);
        }
        else
        {
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// The delayed recheck only updates the no-internet screen and sends no request itself.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
        }
    }
}
