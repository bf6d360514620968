/*
 * Fetches the time-trial summary for a match in a tournament and shows it on the post-match sheet.
 * APIPostMatchSummaryTimetrial saves the match and tournament IDs, shows the no-internet screen
 * when offline, and otherwise calls Internal_PerformRequest to post them. On success the callback
 * stores the parsed response in GameData, sets it as the sheet's only result type, and builds the
 * player and fastest-lap views. Error codes either empty the sheet, show an input error, log out
 * to the Login scene, or are logged. Each retry path calls APIPostMatchSummaryTimetrial again with
 * the saved IDs.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
/// <summary>
/// Body posted to the time-trial summary endpoint; its field names are the JSON keys.
/// </summary>
[System.Serializable]
public class PostMatchSummaryTimetrialAPIPayload
{
    public string match_id;
    public string tournament_id;
}

public class PostMatchSummaryTimetrialAPI : BaseApiManager
{
    /// <summary>
    /// Kept by the first instance; a later duplicate removes its own GameObject in Awake.
    /// </summary>
    public static PostMatchSummaryTimetrialAPI Instance { get; private set; }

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

    private const string TAG = "[PostMatchSummaryTimetrialAPI]";

    /// <summary>
    /// Inspector-assigned. Failure paths hide ViewResultScript's loader, and postMatchScreen
    /// renders data and errors, so neither may be left empty.
    /// </summary>
    public ViewResultScript ViewResultScript;
    public PostMatchSheetUI postMatchScreen;

    // store params for retry
    private string currentMatchID;
    /// <summary>
    /// Saved on each call and read by the request builder and by every retry, so only the latest
    /// pair is ever resent.
    /// </summary>
    private string currentTournamentID;

    /// <summary>
    /// The IDs are saved before the connectivity check, so a retry after the no-internet screen has
    /// them available.
    /// </summary>
    public void APIPostMatchSummaryTimetrial(string matchID, string tournamentID)
    {
        Debug.Log("APIPostMatchSummaryTimetrial");

        // store for retry
        this.currentMatchID = matchID;
        this.currentTournamentID = tournamentID;

        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("match ID : " + matchID);

        // ------------------ INTERNET CHECK ------------------
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // Captures no arguments: the fields are read when the action runs.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIPostMatchSummaryTimetrial(currentMatchID, currentTournamentID);
            };
            return;
        }
        // ---------------------------------------------------

        Internal_PerformRequest();
    }

    //PRODUCTION KEY
    private string postMatchSummaryURL = "game-play/postmatch-summary";
    /// <summary>
    /// Posts the saved IDs. An exception during setup hides both loaders, and no retry screen
    /// follows.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APIPostMatchSummaryTimetrial");
        try
        {
            // The time-trial summary path goes under the "v21/" prefix.
            string url = GetApiUrl("v21/", "game-play/timetrial-summary");
            Debug.Log("url" + url);
            var request = HTTPRequest.CreatePost(url, ResponseForAPIPostMatchSummaryTimetrial);


            PostMatchSummaryTimetrialAPIPayload payload = new PostMatchSummaryTimetrialAPIPayload
            {
                match_id = currentMatchID,
                tournament_id = currentTournamentID
            };
            // JsonUtility output for the log. The upload body comes from JSonDataStream.
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<PostMatchSummaryTimetrialAPIPayload>(payload);

            request.Send();
        }
        catch (Exception e)
        {
            Debug.Log(e.Message);
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }


    /// <summary>
    /// Turns the finished request into sheet data or an error outcome. A missing response and
    /// non-finished states open the retry screen.
    /// </summary>
    private void ResponseForAPIPostMatchSummaryTimetrial(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // No response object: go straight to the retry screen.
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        Debug.Log($"{TAG} ?? Raw Response Body: {response.DataAsText}");

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess);

                // Throws on a body that is not JSON; the catch below handles it with the retry
                // screen.
                JObject json = JObject.Parse(response.DataAsText);
                string res_code = json["response_code"]?.ToString();
                // Both a successful HTTP status and a SUCCESS code are required before any data is
                // applied.
                if (response.IsSuccess && res_code == APIResponseCode.SUCCESS)
                {
                    // The parsed response replaces the previous time-trial result on
                    // GameData.Instance.
                    GameData.Instance.postMatchResultTimeTrialResponse =
    JsonConvert.DeserializeObject<GameData.PostMatchResultTimeTrialResponse>(response.DataAsText);
                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.postMatchResultTimeTrialResponse == null)
                        Debug.Log("Response Object NULL");
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.postMatchResultTimeTrialResponse.response_code);
                        if (GameData.Instance.postMatchResultTimeTrialResponse.data == null)
                            Debug.Log("DATA NULL");
                    }


                    // The sheet is looked up in the scene. When none is found, the method returns
                    // after storing the data.
                    PostMatchSheetUI postMatchSheet = GameObject.FindFirstObjectByType<PostMatchSheetUI>();

                    if (postMatchSheet == null)
                    {
                        Debug.LogError("ViewResultScript NOT FOUND");
                        return;
                    }

                    if (GameData.Instance == null)
                    {
                        Debug.LogError("GameData Instance NULL");
                        return;
                    }

                    if (GameData.Instance.postMatchResultTimeTrialResponse == null)
                    {
                        Debug.LogError("Round Summary Response NULL");
                        return;
                    }
                    // The knockout/group and windows responses are cleared so the time-trial
                    // response is the only one set on the sheet.
                    postMatchSheet.postMatchknockoutAndGroupResultResponse = null;
                    postMatchSheet.windowsMatchResultResponse = null;
                    postMatchSheet.postMatchTimeTrialResponse = GameData.Instance.postMatchResultTimeTrialResponse;
                    postMatchScreen.GeneratePlayers();
                    postMatchScreen.GenerateFastestLapDetails();
                }
                else
                {
                    // Every error code hides the loader before branching.
                    UiManager.Instance.SetLoadingScreen(false);
                    // An empty result resets the sheet and shows "No Data Available" instead of an
                    // error.
                    if (res_code == "NOT_FOUND" || res_code == "NO_DATA")
                    {
                        Debug.Log("NO DATA FOUND");
                        postMatchScreen.ResetPostMatchUI();
                        postMatchScreen.ShowError("No Data Available");
                        return;
                    }


                    // Falls back to a generic text when the body carries no message. Only the
                    // default case uses it.
                    string message = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG} API Error: {res_code}");

                    string popupMsg = "";
                    switch (res_code)
                    {
                        case "MATCH_LOCKED":
                            popupMsg = "Profile update is locked 30 minutes before the tournament starts.";
                            break;

                        case "USER_NOT_FOUND":
                            popupMsg = "User not found. Please login again.";
                            // Deletes all saved preferences and returns to the Login scene.
                            PlayerPrefs.DeleteAll();
                            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                            break;

                        case "INPUT_VALIDATION_ERROR":
                            // Shown on the screen directly, leaving popupMsg as an empty string.
                            postMatchScreen.ShowError("Invalid input. Please check your details.");
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            popupMsg = "Server error. Please try again later.";
                            break;

                        default:
                            popupMsg = message;
                            break;
                    }

                    // Only logged; nothing here displays the message.
                    Debug.LogError(popupMsg);
                }

            }
            catch (Exception e)
            {
                // Covers parse failures and exceptions while applying data; either way the retry
                // screen appears.
                Debug.LogError($"{TAG} JSON Parse Error: {e.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            // A response that did not finish also gets the retry screen.
            HandleNoResponse();
        }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    /// <summary>
    /// Installs a retry that calls APIPostMatchSummaryTimetrial with the saved IDs, overwriting the
    /// shared action slot.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        //assign retry action
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIPostMatchSummaryTimetrial(currentMatchID, currentTournamentID);
        };
    }

    /// <summary>
    /// Online: closes the timeout screen under both second-flag values and resends. Offline: shows
    /// it again with the flag true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIPostMatchSummaryTimetrial(currentMatchID, currentTournamentID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// The result loader and no-internet screen are hidden in both branches. Offline, a recheck is
    /// scheduled 0.4 s later.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APIPostMatchSummaryTimetrial(currentMatchID, currentTournamentID);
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
        // The name passed to Invoke follows the method through renames via nameof.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Hides the no-internet screen and resends when online; otherwise reopens the screen.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIPostMatchSummaryTimetrial(currentMatchID, currentTournamentID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The no-internet screen reopens while the result loader is kept off.
            ViewResultScript.loader.SetActive(false);
        }
    }

}
