/*
 * Fetches the knockout and group post-match summary for a match and fills the post-match sheet
 * with it. APIPostMatchSummaryKnockoutGroup records the match and user IDs and shows the
 * no-internet screen when offline; otherwise it calls Internal_PerformRequest, which posts the IDs
 * as JSON. The response callback stores the parsed result in GameData, clears the sheet's other
 * result types, and builds the player and fastest-lap views. Known error codes reset the screen,
 * show an error, or send the user to the Login scene. Every retry re-enters through
 * APIPostMatchSummaryKnockoutGroup with the stored IDs.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
/// <summary>
/// Request body whose field names are the JSON keys. Being Serializable also lets JsonUtility print
/// it for the log.
/// </summary>
[System.Serializable]
public class PostMatchSummaryKnockoutGroupPayload
{
    public string match_id;
    public string user_id;

}

public class PostMatchSummaryKnockoutGroupAPI : BaseApiManager
{
    /// <summary>
    /// The first instance becomes Instance; duplicates destroy their own GameObject in Awake.
    /// </summary>
    public static PostMatchSummaryKnockoutGroupAPI Instance { get; private set; }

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

    private const string TAG = "[PostMatchSummaryKnockoutGroupAPI]";

    /// <summary>
    /// ViewResultScript supplies the loader hidden on failures, and postMatchScreen renders results
    /// and errors. Both must be assigned because their members are used directly.
    /// </summary>
    public ViewResultScript ViewResultScript;
    public PostMatchSheetUI postMatchScreen;

    // store params for retry
    private string currentMatchID;
    /// <summary>
    /// IDs of the latest call. Every retry path resends these, and the request body is built from
    /// them rather than from parameters.
    /// </summary>
    private string currentUserID;

    /// <summary>
    /// Stores the IDs first because Internal_PerformRequest reads only the fields. It then either
    /// waits behind the no-internet screen or sends.
    /// </summary>
    public void APIPostMatchSummaryKnockoutGroup(string matchID, string userID)
    {
        Debug.Log("APIPostMatchSummaryKnockoutGroup");

        // store for retry
        this.currentMatchID = matchID;
        this.currentUserID = userID;
        Debug.Log("currentMatchID : " + this.currentMatchID);

        Debug.Log("match ID : " + matchID);

        // ------------------ INTERNET CHECK ------------------
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // The lambda reads the fields when it runs, so it resends whatever IDs the most recent
            // call stored.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIPostMatchSummaryKnockoutGroup(currentMatchID, currentUserID);
            };
            return;
        }
        // ---------------------------------------------------

        Internal_PerformRequest();
    }

    //PRODUCTION KEY
    private string postMatchSummaryURL = "game-play/postmatch-summary";

    /// <summary>
    /// Builds the payload from the stored fields and posts it to the "v2/" postmatch-summary
    /// endpoint. An exception here hides both loaders but shows no retry screen.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APIPostMatchSummaryKnockoutGroup");
        try
        {
            string url = GetApiUrl("v2/", postMatchSummaryURL);
            Debug.Log("url" + url);
            var request = HTTPRequest.CreatePost(url, ResponseForAPIPostMatchSummaryKnockoutGroup);


            PostMatchSummaryKnockoutGroupPayload payload = new PostMatchSummaryKnockoutGroupPayload
            {
                match_id = currentMatchID,
                user_id = currentUserID
            };
            // Only for the log. JSonDataStream serializes the same object separately for the
            // upload.
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));

            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<PostMatchSummaryKnockoutGroupPayload>(payload);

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
    /// Applies a successful knockout/group summary to the post-match sheet. Error codes are sorted
    /// into no-data, logout and logged cases, and transport failures go to the retry screen.
    /// </summary>
    private void ResponseForAPIPostMatchSummaryKnockoutGroup(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // A missing response object is treated like a network failure.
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

                // This parse throws on a non-JSON body, for example an HTML error page. The catch
                // below routes that to the retry screen.
                JObject json = JObject.Parse(response.DataAsText);
                string res_code = json["response_code"]?.ToString();
                // Results are applied only when the HTTP status is a success and response_code
                // equals SUCCESS. If either check fails, the error branch runs.
                if (response.IsSuccess && res_code == APIResponseCode.SUCCESS)
                {
                    // The whole body is deserialized and kept on GameData.Instance, replacing any
                    // earlier knockout/group result.
                    GameData.Instance.postMatchknockoutAndGroupResultResponse =
    JsonConvert.DeserializeObject<GameData.PostMatchknockoutAndGroupResultResponse>(response.DataAsText);
                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.postMatchknockoutAndGroupResultResponse == null)
                        Debug.Log("Response Object NULL");
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.postMatchknockoutAndGroupResultResponse.response_code);
                        if (GameData.Instance.postMatchknockoutAndGroupResultResponse.data == null)
                            Debug.Log("DATA NULL");
                    }


                    // Takes the first PostMatchSheetUI found in the loaded scenes. If there is
                    // none, the result stays in GameData and nothing is rendered.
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

                    if (GameData.Instance.postMatchknockoutAndGroupResultResponse == null)
                    {
                        Debug.LogError("Round Summary Response NULL");
                        return;
                    }
                    // After these assignments the knockout/group response is the only result type
                    // set on the sheet.
                    postMatchSheet.postMatchTimeTrialResponse = null;
                    postMatchSheet.windowsMatchResultResponse = null;
                    postMatchSheet.postMatchknockoutAndGroupResultResponse = GameData.Instance.postMatchknockoutAndGroupResultResponse;
                    postMatchScreen.GeneratePlayers();
                    postMatchScreen.GenerateFastestLapDetails();
                }
                else
                {
                    // The loader is hidden for every error code, including the no-data case that
                    // returns early.
                    UiManager.Instance.SetLoadingScreen(false);
                    // NOT_FOUND and NO_DATA count as an empty result: the sheet is reset and shows
                    // "No Data Available".
                    if (res_code == "NOT_FOUND" || res_code == "NO_DATA")
                    {
                        Debug.Log("NO DATA FOUND");
                        postMatchScreen.ResetPostMatchUI();
                        postMatchScreen.ShowError("No Data Available");
                        return;
                    }

                    // The server's message, or a generic fallback when the body has none. Only the
                    // default case uses it.
                    string message = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG} API Error: {res_code}");

                    string popupMsg = "";
                    switch (res_code)
                    {
                        case "MATCH_LOCKED":
                            popupMsg = "Profile update is locked 30 minutes before the tournament starts.";
                            break;

                        // Wipes all saved PlayerPrefs, including the stored user ID, and loads the
                        // Login scene.
                        case "USER_NOT_FOUND":
                            popupMsg = "User not found. Please login again.";
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
                            break;

                        // Writes straight to the screen and leaves popupMsg empty, so the log call
                        // below prints an empty string.
                        case "INPUT_VALIDATION_ERROR":
                            postMatchScreen.ShowError("Invalid input. Please check your details.");
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            popupMsg = "Server error. Please try again later.";
                            break;

                        default:
                            popupMsg = message;
                            break;
                    }

                    // The chosen message is only written to the error log; this method shows no
                    // popup with it.
                    Debug.LogError(popupMsg);
                }

            }
            catch (Exception e)
            {
                // Reached when the body fails to parse and when applying the result throws. Both
                // cases show the retry screen.
                Debug.LogError($"{TAG} JSON Parse Error: {e.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            // Any state other than Finished also goes to the retry screen.
            HandleNoResponse();
        }
    }

    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows the timeout screen and installs a retry action that re-enters with the stored IDs,
    /// replacing any earlier action.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        // assign retry action
        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APIPostMatchSummaryKnockoutGroup(currentMatchID, currentUserID);
        };
    }

    /// <summary>
    /// When online, hides the timeout screen under both values of the second flag and resends. When
    /// offline, shows the screen again with that flag true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored ? Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIPostMatchSummaryKnockoutGroup(currentMatchID, currentUserID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }
    /// <summary>
    /// Both branches hide the result loader and the no-internet screen. When offline it rechecks
    /// after 0.4 s, and the global loader is not shown during the wait.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available ? Retrying API");
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APIPostMatchSummaryKnockoutGroup(currentMatchID, currentUserID);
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
        // nameof ties the delayed call to the method name.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// This hides the screen and resends when online; otherwise it reopens the screen.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIPostMatchSummaryKnockoutGroup(currentMatchID, currentUserID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            // Still offline: the screen comes back and the result loader stays hidden.
            ViewResultScript.loader.SetActive(false);
        }
    }

}
