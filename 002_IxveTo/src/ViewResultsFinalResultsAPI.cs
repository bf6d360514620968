/*
 * Requests one page of a tournament's final results from the server and hands the parsed page to a
 * ViewResultScript, or else shows a no-internet or connection-timeout screen with a retry hook.
 * APIFinalResultsData is the entry point: it saves its arguments in fields, checks connectivity,
 * and then Internal_PerformRequest posts a JSON body. That request's callback carries the
 * request's own arguments into ResponseForAPIFinalResultsData. A null response, an unfinished
 * request or a parse failure all go through HandleNoResponse to the timeout popup. The retry
 * callbacks reread the saved fields, so a retry repeats the most recent call.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using TMPro;
using Best.HTTP;
using Best.HTTP.Request.Upload;

public class ViewResultsFinalResultsAPI : BaseApiManager
{
    /// <summary>
    /// The first instance to reach Awake sets this; any later instance destroys its whole
    /// GameObject, so only one copy of this component survives.
    /// </summary>
    public static ViewResultsFinalResultsAPI Instance { get; private set; }
    private const string TAG = "[ViewResultsFinalResultsAPI]";

    public ViewResultScript ViewResultScript;
    /// <summary>
    /// These hold the arguments of the latest APIFinalResultsData call. Every retry path reads
    /// them, so a retry repeats that call even if an older request is the one that failed.
    /// </summary>
    string tournament_ID, leaderboardType;
    int startIndex;
    string postMatchSummaryURL = "organizer/tournament/team-stats";
    /// <summary>
    /// This is sent as length in every request. For example, a call with startIndex 20 posts
    /// start_index 20 and length 10.
    /// </summary>
    int pageLength = 10;
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
    }

    protected override void Start()
    {
        base.Start();
    }
    public void APIFinalResultsData(int startIndex, string type, string tournamentID)
    {
        Debug.Log("APIFinalResultsData");
        // The arguments are stored before the connectivity check, so the retries further down have
        // values to reuse even when no request goes out.
        tournament_ID = tournamentID;
        leaderboardType = type;
        this.startIndex = startIndex;
        Debug.Log("SAVED TOURNAMENT ID : " + tournament_ID);

        // When offline, both loaders and the loading screen are hidden, the no-internet screen is
        // shown, and a retry is registered that captures this call's own parameters rather than
        // the fields.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            ViewResultScript.loader.SetActive(false);
            if (ViewResultScript.loaderFinalResults != null)
            {
                ViewResultScript.loaderFinalResults.SetActive(false);
            }
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction = () =>
             {
                 APIFinalResultsData(startIndex, type, tournamentID);
             };

            return;
        }

        Internal_PerformRequest(startIndex, type, tournamentID);
    }

    /// <summary>
    /// An exception while building or sending the request is only logged and the loaders hidden; no
    /// retry screen is shown on this path.
    /// </summary>
    private void Internal_PerformRequest(int requestStartIndex, string requestLeaderboardType, string requestTournamentId)
    {
        print("APIUpdateprofile");
        try
        {
            string url = $"{GetApiUrl("v2/", postMatchSummaryURL)}";
            Debug.Log("url" + url);
            // The lambda captures this request's arguments, so the response handler sees the
            // values that were actually sent even if a later call has replaced the fields in the
            // meantime.
            HTTPRequest request = HTTPRequest.CreatePost(url, (completedRequest, completedResponse) =>
            {
                ResponseForAPIFinalResultsData(completedRequest, completedResponse, requestStartIndex, requestLeaderboardType, requestTournamentId);
            });

            TournamentLeaderboardPayload payload = new TournamentLeaderboardPayload
            {
                start_index = requestStartIndex,
                length = pageLength,
                type = requestLeaderboardType,
                tournament_id = requestTournamentId
            };

            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            // The payload goes out as the JSON request body through the library's upload stream;
            // the JsonUtility call above only writes it to the log.
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TournamentLeaderboardPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            ViewResultScript.loader.SetActive(false);
            if (ViewResultScript.loaderFinalResults != null)
            {
                ViewResultScript.loaderFinalResults.SetActive(false);
            }
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIFinalResultsData(HTTPRequest request, HTTPResponse response, int requestStartIndex, string requestLeaderboardType, string requestTournamentId)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response goes straight to the timeout popup without the body being read.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} Raw Response Body: {response.DataAsText}");

        // Any state other than Finished, such as an error or a timeout, also ends at the timeout
        // popup in the else branch.
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess);
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                // Success needs both an HTTP success status and a response_code in the body equal
                // to APIResponseCode.SUCCESS. A successful HTTP status carrying any other code
                // takes the error branch.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("API SUCCESS");

                    UiManager.Instance.SetLoadingScreen(false);

                    // The whole body is deserialized a second time into the typed response and
                    // kept on GameData. The null checks below only log and return, which leaves
                    // the results view unchanged.
                    GameData.Instance.tournamentLeaderboardResponse = JsonConvert.DeserializeObject<GameData.TournamentLeaderboardResponse>(response.DataAsText);

                    if (GameData.Instance.tournamentLeaderboardResponse == null)
                    {
                        Debug.LogError("Response NULL");
                        return;
                    }

                    Debug.Log("Response NOT NULL");

                    if (GameData.Instance.tournamentLeaderboardResponse.data == null)
                    {
                        Debug.LogError("Data NULL");
                        return;
                    }

                    Debug.Log("Data Count = " + GameData.Instance.tournamentLeaderboardResponse.data.Count);

                    // The view is looked up in the scene here rather than through the serialized
                    // ViewResultScript field. TryApplyFinalResultsResponse receives the request's
                    // own start index, type and tournament id, and its return value decides only
                    // whether the log line runs.
                    ViewResultScript viewResultScript = FindFirstObjectByType<ViewResultScript>();
                    if (viewResultScript == null)
                    {
                        Debug.LogError("ViewResultScript NULL");
                        return;
                    }

                    Debug.Log("ViewResultScript FOUND");

                    if (viewResultScript.TryApplyFinalResultsResponse(GameData.Instance.tournamentLeaderboardResponse, requestStartIndex, requestLeaderboardType, requestTournamentId))
                    {
                        Debug.Log("GenerateLeaderboard Called");
                    }
                }
                else
                {
                    ViewResultScript.loader.SetActive(false);
                    if (ViewResultScript.loaderFinalResults != null)
                    {
                        ViewResultScript.loaderFinalResults.SetActive(false);
                    }
                    UiManager.Instance.SetLoadingScreen(false);

                    string message = json["message"]?.ToString() ?? "Something went wrong.";

                    Debug.LogWarning($"{TAG} API Error: {responseCode}");

                    switch (responseCode)
                    {
                        // An unknown user clears every PlayerPrefs key and loads the Login scene;
                        // any other error code only hides the loaders.
                        case "USER_NOT_FOUND":
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
                            break;
                    }
                }
            }
            catch (Exception ex)
            {
                // Malformed JSON, or an exception thrown while applying the result, is handled
                // like a lost response.
                Debug.LogError($"{TAG} JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            HandleNoResponse();
        }
    }

    private void HandleNoResponse()
    {
        ViewResultScript.loader.SetActive(false);
        
        if (ViewResultScript.loaderFinalResults != null)
        {
            ViewResultScript.loaderFinalResults.SetActive(false);
        }
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // The retry reads the fields when it runs, not when it is set, so it repeats whichever
        // call came last.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIFinalResultsData(startIndex, leaderboardType, tournament_ID);
        };
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored ? Retrying API");

            // With connectivity back, the timeout screen is hidden with both flag values before
            // the call is repeated; otherwise the screen is shown again.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIFinalResultsData(startIndex, leaderboardType, tournament_ID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }

    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");

        // When online, the loaders and the no-internet screen are hidden and the last call is
        // repeated. When offline, the screen is hidden and checked again after a delay, and that
        // check shows it again if the connection is still down.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");

            ViewResultScript.loader.SetActive(false);
            if (ViewResultScript.loaderFinalResults != null)
            {
                ViewResultScript.loaderFinalResults.SetActive(false);
            }
            UiManager.Instance.SetNoInternetScreen(false, true);


            APIFinalResultsData(startIndex, leaderboardType, tournament_ID);

        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            ViewResultScript.loader.SetActive(false);
            if (ViewResultScript.loaderFinalResults != null)
            {
                ViewResultScript.loaderFinalResults.SetActive(false);
            }

            UiManager.Instance.SetNoInternetScreen(false, true);

            CheckInternetWithDelay();
        }

    }


    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet after delay (0.4s)");
        // Invoke finds the method by name, so nameof keeps the string in step with a rename. The
        // check runs once, 0.4 seconds later.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIFinalResultsData(startIndex, leaderboardType, tournament_ID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            ViewResultScript.loader.SetActive(false);
            if (ViewResultScript.loaderFinalResults != null)
            {
                ViewResultScript.loaderFinalResults.SetActive(false);
            }
        }
    }
}
