/*
 * Posts a match id and tournament id as a JSON body to fetch a match summary, stores the reply in
 * GameData and fills the post-match sheet with players and fastest-lap details. The ids are kept
 * in fields, so the no-internet action, the timeout popup and the delayed recheck all resend the
 * same match. A reply succeeds only when HTTP succeeds and response_code equals
 * APIResponseCode.SUCCESS. NOT_FOUND and NO_DATA reset the sheet and show a message, while other
 * codes are mapped to logged text. A null response, a parse error or a request that did not finish
 * opens the timeout popup. ViewResultScript and postMatchScreen are dereferenced on these paths,
 * so both must be assigned.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PostMatchSummaryWindowsAPI : BaseApiManager
{
    private const string TAG = "[PostMatchSummaryWindowsAPI]";

    public ViewResultScript ViewResultScript;
    public PostMatchSheetUI postMatchScreen;

    /// <summary>
    /// The ids from the latest call, reused by every retry path.
    /// </summary>
    private string currentMatchID;
    private string currentTournamentID;

    [Header("API Endpoint")]
    private string postMatchSummaryURL = "gameplay/windows-match-summary";

    #region Singleton
    public static PostMatchSummaryWindowsAPI Instance { get; private set; }
    #endregion

    #region Unity Lifecycle
    private void Awake()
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
    #endregion

    #region Public Methods
    /// <summary>
    /// The ids are stored before the offline check, so the offline action can resend them.
    /// </summary>
    public void APIPostMatchSummaryWindows(string matchID, string tournamentID)
    {
        Debug.Log("APIPostMatchSummaryWindows");
        currentMatchID = matchID;
        currentTournamentID = tournamentID;
        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("match ID : " + currentMatchID);

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // The offline action calls this method directly, so connectivity is checked again on
            // the tap rather than through NoInternetConnectCallBack.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APIPostMatchSummaryWindows(currentMatchID, currentTournamentID);
            };
            return;
        }
        Internal_PerformRequest();
    }
    #endregion

    #region Internal Logic
    /// <summary>
    /// Builds the URL under v21/ and sends the payload as a JSON body through JSonDataStream, not
    /// as a multipart form.
    /// </summary>
    private void Internal_PerformRequest()
    {

        print("APIPostMatchSummaryWindows");
        try
        {
            string apiUrl = GetApiUrl("v21/", "game-play/windows-match-summary");
            Debug.Log("url" + apiUrl);
            HTTPRequest request = HTTPRequest.CreatePost(apiUrl, ResponseForAPIPostMatchSummaryWindows);

            PostMatchSummaryWindowsPayload requestData = new PostMatchSummaryWindowsPayload()
            {
                match_id = currentMatchID,
                tournament_id = currentTournamentID
            };

            // Debug print of payload
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(requestData, true));

            // JSonDataStream serializes requestData as the request body.
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<PostMatchSummaryWindowsPayload>(requestData);

            request.Send();
        }
        catch (System.Exception ex)
        {
            // Only errors while building or queuing land here. Both the ViewResultScript loader
            // and the loading screen are hidden, with no retry popup.
            Debug.Log(ex.Message);
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Handles the reply in order: a null response opens the popup, a state other than Finished
    /// opens the popup, and Finished bodies are parsed and checked. Any exception during parsing,
    /// deserializing or drawing the sheet also opens the popup.
    /// </summary>
    private void ResponseForAPIPostMatchSummaryWindows(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // Handle null response immediately
        if (response == null)
        {
            HandleNoResponse();
            return;
        }
        Debug.Log("[PostMatchSummaryWindowsAPI] ?? Raw Response Body: " + response.DataAsText);

        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log("response.IsSuccess = " + response.IsSuccess);
                var jsonObject = JObject.Parse(response.DataAsText);
                string responseCode = jsonObject["response_code"]?.ToString();

                // Both conditions are required. A 200 with another code goes to the else branch,
                // and a non-2xx status with a JSON body also goes there, where its code is mapped.
                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {
                    // The raw text is deserialized a second time, this time with JsonConvert into
                    // the typed GameData field.
                    GameData.Instance.windowsMatchResultResponse = JsonConvert.DeserializeObject<GameData.WindowsMatchResultResponse>(response.DataAsText);
                    Debug.Log("Deserialize Success");
                    // The sheet is looked up by type at callback time. If none exists, the method
                    // returns with the result stored in GameData but nothing drawn and the loading
                    // screen left as it is.
                    var ui = Object.FindFirstObjectByType<PostMatchSheetUI>();

                    if (ui == null)
                    {
                        Debug.LogError("PostMatchSheetUI NOT FOUND");
                        return;
                    }

                    // The knockout/group and time-trial responses are nulled, so the windows
                    // result is the only one set on the sheet.
                    ui.postMatchknockoutAndGroupResultResponse = null;
                    ui.postMatchTimeTrialResponse = null;
                    ui.windowsMatchResultResponse = GameData.Instance.windowsMatchResultResponse;

                    // Players are generated first, then fastest-lap details, both on the
                    // postMatchScreen field.
                    postMatchScreen.GeneratePlayers();
                    postMatchScreen.GenerateFastestLapDetails();
                }
                else
                {
                    // Hide loader for failures
                    UiManager.Instance.SetLoadingScreen(false);



                    // Handle "no data" response separately
                    if (responseCode == "NOT_FOUND" || responseCode == "NO_DATA")
                    {
                        Debug.Log("NO DATA FOUND");
                        // The sheet is reset before the message is shown, and the return skips the
                        // code mapping below.
                        postMatchScreen.ResetPostMatchUI();
                        postMatchScreen.ShowError("No Data Available");
                        return;
                    }
                    // Uses the server's message, or "Something went wrong." when that key is
                    // absent or null.
                    string apiMessage = jsonObject["message"]?.ToString() ?? "Something went wrong.";

                    Debug.LogWarning($"[PostMatchSummaryWindowsAPI] API Error: {responseCode}");

                    string customMessage = "";

                    // Only two cases act beyond choosing text. USER_NOT_FOUND deletes every
                    // PlayerPrefs key and loads the Login scene. INPUT_VALIDATION_ERROR shows its
                    // text on the sheet instead of setting customMessage.
                    switch (responseCode)
                    {
                        case "MATCH_LOCKED":
                            customMessage = "Profile update is locked 30 minutes before the tournament starts.";
                            break;

                        case "USER_NOT_FOUND":
                            customMessage = "User not found. Please login again.";
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
                            break;

                        case "INPUT_VALIDATION_ERROR":
                            postMatchScreen.ShowError("Invalid input. Please check your details.");
                            break;

                        case "INTERNAL_SERVER_ERROR":
                            customMessage = "Server error. Please try again later.";
                            break;

                        default:
                            // An unlisted code, such as one added on the server, logs the server
                            // message.
                            customMessage = apiMessage;
                            break;
                    }
                    // The chosen text only reaches the error log, not the screen.
                    Debug.LogError(customMessage);
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"[PostMatchSummaryWindowsAPI] JSON Parse Error: {e.Message}");

                HandleNoResponse();
            }
        }
        else
        {
            // Error, abort, either timeout or any other non-finished state goes to the popup.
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
        // The retry action calls APIPostMatchSummaryWindows directly with the stored ids, and that
        // method runs its own offline check first.
        UiManager.Instance.connectionTimeoutRetryAction = () => APIPostMatchSummaryWindows(currentMatchID, currentTournamentID);
    }

    /// <summary>
    /// Hides the popup for both second-argument values before resending, and reshows it with true
    /// when still offline. EnableNoResponsePopup does not bind this method as the retry action.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[PostMatchSummaryWindowsAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PostMatchSummaryWindowsAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIPostMatchSummaryWindows(currentMatchID, currentTournamentID);
        }
        else
        {
            Debug.LogWarning("[PostMatchSummaryWindowsAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// The ViewResultScript loader is hidden in both branches. Unlike the profile screen request
    /// classes, this one does not show UiManager's loading screen during the 0.4 second wait.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[PostMatchSummaryWindowsAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PostMatchSummaryWindowsAPI] Internet Available ? Retrying API");
            ViewResultScript.loader.SetActive(false);

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIPostMatchSummaryWindows(currentMatchID, currentTournamentID);
        }
        else
        {
            Debug.LogWarning("[PostMatchSummaryWindowsAPI] Internet Still Not Available");
            ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[PostMatchSummaryWindowsAPI] Checking Internet after delay (0.4s)");
        // nameof ties the Invoke string to the callback name, and the call fires 0.4 seconds
        // later.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Toggles the screen; a restored connection resends the request here.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[PostMatchSummaryWindowsAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[PostMatchSummaryWindowsAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIPostMatchSummaryWindows(currentMatchID, currentTournamentID);
        }
        else
        {
            Debug.LogWarning("[PostMatchSummaryWindowsAPI] Internet Still Not Available");

            // Still offline, so the no-internet screen is reopened and the ViewResultScript loader
            // stays off.
            UiManager.Instance.SetNoInternetScreen(true, true);
            ViewResultScript.loader.SetActive(false);
        }
    }
    #endregion
}
