/*
 * Fetches the points breakdown for one user and team in a tournament and has the scene's
 * ViewResultScript build the breakdown and the rounds from it. APIPointsBreakdownData saves the
 * three ids in fields and checks connectivity. Internal_PerformRequest then posts those fields as
 * JSON, and ResponseForAPIFinalResultsData handles the reply. A failed, unfinished or unparseable
 * reply shows the connection-timeout popup, and the retry callbacks repeat the call with the saved
 * ids. Only the single loader object is hidden on these paths.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// This class is the request body, and its public field names serve as the JSON keys.
/// </summary>
[Serializable]
public class TournamentPointsBreakdownPayload
{
    public string tournament_id;
    public string user_id;
    public string team_id;
}



public class ViewResultsPointsBreakdownAPI : BaseApiManager
{
    /// <summary>
    /// The first instance to reach Awake keeps this; any later instance destroys its GameObject.
    /// </summary>
    public static ViewResultsPointsBreakdownAPI Instance { get; private set; }
    private const string TAG = "[ViewResultsPointsBreakdownAPI]";

    public ViewResultScript ViewResultScript;
    /// <summary>
    /// These are the ids of the latest call. Internal_PerformRequest reads them to build the body,
    /// and every retry repeats them.
    /// </summary>
    string TournamentID, UserID, TeamId;
    string pointsBreakdownURL = "game-play/match/summary";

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
    public void APIPointsBreakdownData(string tournamentID, string userID, string teamId)
    {

        Debug.Log("APIFinalResultsData");
        TournamentID = tournamentID;
        UserID = userID;
        TeamId = teamId;
        if (!UiManager.Instance.IsInternetAvailable())
        {
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // This retry captures the call's parameters instead of reading the fields.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIPointsBreakdownData(tournamentID, userID, teamId);
            };

            return;
        }

        Internal_PerformRequest();
    }

    /// <summary>
    /// This method takes no parameters and reads the fields, so it depends on
    /// APIPointsBreakdownData having filled them first. An exception here is only logged and the
    /// loader hidden.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APIUpdateprofile");
        try
        {
            string url = $"{GetApiUrl("v2/", pointsBreakdownURL)}";
            print("url" + url);
            // The callback receives only the request and the response. Unlike the final-results
            // call, no ids travel with it.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIFinalResultsData);

            TournamentPointsBreakdownPayload payload = new TournamentPointsBreakdownPayload
            {
                tournament_id = TournamentID,
                user_id = UserID,
                team_id = TeamId
            };

            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TournamentPointsBreakdownPayload>(payload);
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIFinalResultsData(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A null response, a state other than Finished, or a parse exception each lead to
        // HandleNoResponse and the timeout popup.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} Raw Response Body: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess);
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                // Success needs both an HTTP success status and a body response_code equal to
                // APIResponseCode.SUCCESS.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("API SUCCESS");

                    UiManager.Instance.SetLoadingScreen(false);
                    print("Response : " + response.DataAsText);
                    // The typed response is stored on GameData and then copied to the view. The
                    // view builds the breakdown first and then the rounds. If no view is found,
                    // the data stays on GameData only.
                    GameData.Instance.tournamentPointsBreakdownResponse = JsonConvert.DeserializeObject<GameData.TournamentPointsBreakdownResponse>(response.DataAsText);

                    ViewResultScript viewResultScript = FindFirstObjectByType<ViewResultScript>();
                    if (viewResultScript != null)
                    {
                        viewResultScript.tournamentPointsBreakdownResponse = GameData.Instance.tournamentPointsBreakdownResponse;
                        viewResultScript.GeneratePointsBreakdown();
                        viewResultScript.GenerateRounds();
                        // The scroll rebuild coroutine is started on this component, not on the
                        // view.
                        StartCoroutine(viewResultScript.RebuildAndEnableScrollCoroutine());
                    }
                }
                else
                {
                    ViewResultScript.loader.SetActive(false);
                    UiManager.Instance.SetLoadingScreen(false);
                    string message = json["message"]?.ToString() ?? "Something went wrong.";

                    Debug.LogWarning($"{TAG} API Error: {responseCode}");

                    switch (responseCode)
                    {
                        // An unknown user clears every PlayerPrefs key and loads the Login scene;
                        // any other error code only hides the loader.
                        case "USER_NOT_FOUND":
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
                            break;
                    }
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
            HandleNoResponse();
        }
    }

    private void HandleNoResponse()
    {
        ViewResultScript.loader.SetActive(false);
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }


    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // The retry reads the fields when it runs, so it repeats the latest ids.
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIPointsBreakdownData(TournamentID, UserID, TeamId);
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

            APIPointsBreakdownData(TournamentID, UserID, TeamId);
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

        // When offline, the no-internet screen is hidden, and CheckInternetWithDelay shows it
        // again 0.4 seconds later if the connection is still down.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");

            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);


            APIPointsBreakdownData(TournamentID, UserID, TeamId);

        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            ViewResultScript.loader.SetActive(false);

            UiManager.Instance.SetNoInternetScreen(false, true);

            CheckInternetWithDelay();
        }

    }


    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet after delay (0.4s)");
        // Invoke calls the method by name once after 0.4 seconds, and nameof keeps that name in
        // step with the method.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIPointsBreakdownData(TournamentID, UserID, TeamId);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            ViewResultScript.loader.SetActive(false);
        }
    }


}
