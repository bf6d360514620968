/*
 * Three singleton API managers load tournament result data for the view-results screens. Each one
 * posts a small JSON payload to its own organizer endpoint and accepts a reply only when both the
 * HTTP result and the body's response_code report success. It stores the parsed object on
 * GameData.Instance and then has a ViewResultScript or a ViewCurrentStandingsUIScript rebuild its
 * lists. The public API method stores the IDs, checks connectivity through UiManager, and either
 * sends the request or shows the no-internet screen with a retry action. Missing, unfinished or
 * unparseable replies show the connection-timeout screen, and every retry path calls the public
 * method again with the stored IDs.
 */
using Best.HTTP;
using UnityEngine;
using static GameData;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

/// <summary>
/// Requests the squad groups of one tournament stage. On success it clears the result view's stage
/// players and groups, then rebuilds the groups from GameData.Instance.squadGroupResponse, or shows
/// the no-data text when the list is empty.
/// </summary>
public class ViewResultsSquadAPI : BaseApiManager
{
    /// <summary>
    /// Only the response callback's log lines use TAG. The retry callbacks write the same prefix as
    /// literal text, so changing TAG does not change their output.
    /// </summary>
    private const string TAG = "[squadURL]";

    /// <summary>
    /// Relative endpoint path. It is passed to GetApiUrl together with "v1/" to build the full
    /// request URL.
    /// </summary>
    private string squadURL = "organizer/squads";

    /// <summary>
    /// Inspector-assigned view whose loader the exception and retry paths hide. The success path
    /// does not use this field; it looks up a view in the scene instead.
    /// </summary>
    public ViewResultScript ViewResultScript;

    /// <summary>
    /// Tournament and stage of the latest request. Retry lambdas read these fields when they run,
    /// not when they are created, so a later call with other IDs changes what a pending retry
    /// sends.
    /// </summary>
    string currentTournamentID;
    string currentStageID;

    #region Singleton

    /// <summary>
    /// Only Awake assigns the instance, so it holds whichever copy of this component woke first.
    /// </summary>
    public static ViewResultsSquadAPI Instance
    {
        get;
        private set;
    }

    /// <summary>
    /// The first instance registers itself. Any later copy destroys its entire GameObject,
    /// including any other components on that object.
    /// </summary>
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

    #endregion Singleton

    /// <summary>
    /// Keeps calling base.Start so BaseApiManager's own start-up still runs for this manager.
    /// </summary>
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Storing the IDs before the connectivity check matters, because the no-internet retry action
    /// created below reads them back from these fields.
    /// </summary>
    public void APITournamentSquad(string tournamentID, string stageID)
    {
        Debug.Log("APITournamentSquad");

        currentTournamentID = tournamentID;
        currentStageID = stageID;

        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("STAGE ID : " + currentStageID);

        // When offline, no request is sent. The global loader is hidden, the no-internet screen is
        // shown, and a retry action is registered before returning.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // Plain assignment replaces whatever action another manager stored earlier, so only
            // the most recently registered request is retried from that screen.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITournamentSquad(currentTournamentID, currentStageID);
            };

            return;
        }

        Internal_PerformRequest();
    }

    /// <summary>
    /// Builds the URL, creates a POST bound to the response callback, attaches the payload and
    /// sends it. The catch only covers exceptions thrown while the request is being set up;
    /// failures of the request itself reach the callback later.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APITournamentSquad");

        try
        {
            string url = GetApiUrl("v1/", squadURL);

            Debug.Log("url" + url);

            // The callback passed here receives both the request and its response once the request
            // ends, whatever the outcome.
            HTTPRequest request =
                    HTTPRequest.CreatePost(
                            url,
                            ResponseForAPITournamentSquad);
            TournamentSquadPayload payload = new TournamentSquadPayload
            {

                tournament_id = currentTournamentID,
                stage_id = currentStageID
            };

            // The JsonUtility text only goes to the log. The body that is sent is produced by the
            // JSonDataStream on the next line.
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TournamentSquadPayload>(payload);
            request.Send();
        }
        catch (System.Exception e)
        {
            // Set-up failures hide both the view's loader and the global loading screen but show
            // no retry popup, so the user must start the load again.
            Debug.Log(e.Message);

            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);

        }
    }


    /// <summary>
    /// Handles three outcomes. A null response or a state other than Finished opens the timeout
    /// popup. A finished reply counts as success only when response.IsSuccess is true and
    /// response_code equals APIResponseCode.SUCCESS; for example, HTTP 200 with any other code
    /// takes the error branch. Any exception inside the try, whether from JSON parsing or from the
    /// view methods called on success, reaches the catch and also opens the timeout popup.
    /// </summary>
    private void ResponseForAPITournamentSquad(
           HTTPRequest request,
           HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // 🔹 Step 1: Null check
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        // 🔹 Step 2: Raw response log
        Debug.Log($"{TAG} ?? Raw Response Body: {response.DataAsText}");

        // 🔹 Step 3: Check HTTP state
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log($"response.IsSuccess = {response.IsSuccess}");

                // 🔹 Step 4: Parse JSON
                JObject json = JObject.Parse(response.DataAsText);
                // The null-conditional returns null when the body has no response_code key,
                // instead of throwing.
                string responseCode = json["response_code"]?.ToString();

                // 🔹 Step 5: Success handling

                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {

                    // The whole body is deserialized a second time into the typed response and
                    // stored on GameData before any UI is touched. The data therefore stays
                    // available even when no view is found below.
                    GameData.Instance.squadGroupResponse = JsonConvert.DeserializeObject<GameData.SquadGroupResponse>(response.DataAsText);

                    Debug.Log("Deserialize Success");

                    // These checks only write to the log; they do not change which branch runs
                    // next.
                    if (GameData.Instance.squadGroupResponse == null)
                    {
                        Debug.Log("Response Object NULL");
                    }
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.squadGroupResponse.response_code);

                        if (GameData.Instance.squadGroupResponse.data == null)
                        {
                            Debug.Log("DATA NULL");
                        }


                    }

                    // This local shadows the inspector field of the same name. The view is
                    // searched for on every response, and if the scene has none, the data is only
                    // stored.
                    var ViewResultScript = FindFirstObjectByType<ViewResultScript>();

                    if (ViewResultScript != null)
                    {
                        ViewResultScript.groupResponse = GameData.Instance.squadGroupResponse;

                        if (ViewResultScript != null)
                        {
                            // Old players and groups are cleared before the empty check. This way
                            // an empty result does not leave rows from the previous stage on
                            // screen.
                            ViewResultScript.ClearStagePlayers();
                            ViewResultScript.ClearStageGroups();
                            ViewResultScript.groupResponse = GameData.Instance.squadGroupResponse;

                            // ✅ HANDLE EMPTY DATA HERE
                            if (GameData.Instance.squadGroupResponse.data == null ||
                                GameData.Instance.squadGroupResponse.data.Count == 0)
                            {
                                // The empty case covers both a null list and a list with zero
                                // items, for example "data": []. Both loaders are hidden and the
                                // no-data text is shown, and the method returns before
                                // GenerateStageGroups runs.
                                ViewResultScript.stagesloader.SetActive(false);
                                ViewResultScript.groupsloader.SetActive(false);
                                ViewResultScript.noDataText.SetActive(true);
                                return;
                            }
                            // The no-data text left over from an earlier empty result is hidden
                            // before the groups are generated.
                            ViewResultScript.noDataText.SetActive(false);
                            ViewResultScript.GenerateStageGroups();

                        }




                    }

                }
                else
                {
                    // An API error hides only the global loading screen and shows no popup. Apart
                    // from USER_NOT_FOUND, each code is just logged.
                    UiManager.Instance.SetLoadingScreen(false);

                    string apiMessage = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG} ? API Error: {responseCode}");

                    switch (responseCode)
                    {
                        case APIResponseCode.MATCH_LOCKED:
                            break;

                        case APIResponseCode.USER_NOT_FOUND:
                            // DeleteAll erases every PlayerPrefs key, not only session data. The
                            // user is then sent to the scene named "Login", which must be listed
                            // in the build settings to load by name.
                            PlayerPrefs.DeleteAll();
                            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                            break;

                        case APIResponseCode.INPUT_VALIDATION_ERROR:
                            break;

                        case APIResponseCode.INTERNAL_SERVER_ERROR:
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Exceptions from parsing and from the UI generation calls are handled in the same
                // way as a missing response.
                Debug.LogError($"{TAG} JSON Parse Error: {ex.Message}");
                HandleNoResponse();
            }
        }
        else
        {
            // Every non-finished state, such as an error, an abort or a timeout, leads to the same
            // timeout popup.
            HandleNoResponse();
        }
    }

    /// <summary>
    /// Shared by the null-response, unfinished and exception paths. It hides the global loader and
    /// then opens the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// The retry action calls the public entry point rather than resending directly, so
    /// connectivity is checked again before the request goes out.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APITournamentSquad(currentTournamentID, currentStageID);
        };
    }

    /// <summary>
    /// When the connection is back, the timeout screen is closed once with each value of the second
    /// argument and the stored IDs are requested again. When it is not, the screen stays open with
    /// the second argument set to true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[squadURL] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[squadURL] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APITournamentSquad(currentTournamentID, currentStageID);
        }
        else
        {
            Debug.LogWarning("[squadURL] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Both branches hide the view's loader and the no-internet screen. Online, the request is
    /// resent at once; offline, one delayed re-check is scheduled instead.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[squadURL] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[squadURL] Internet Available ? Retrying API");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APITournamentSquad(currentTournamentID, currentStageID);
        }
        else
        {
            Debug.LogWarning("[squadURL] Internet Still Not Available");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke finds the target by its name string, so renaming CheckInternetWithDelayCallBack
    /// breaks this without a compile error. It fires once after 0.4 seconds of scaled game time.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[squadURL] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Runs once per scheduled check and never reschedules itself. If the connection is still down,
    /// the no-internet screen is shown again and waits for the user.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[squadURL] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[squadURL] Internet Restored");

            // A restored connection hides the screen and sends the request again.
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITournamentSquad(currentTournamentID, currentStageID);
        }
        else
        {
            Debug.LogWarning("[squadURL] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);
            this.ViewResultScript.loader.SetActive(false);
        }
    }

}




/// <summary>
/// Request body for the squad-listing call. The snake_case field names are the JSON keys of the
/// body.
/// </summary>
[System.Serializable]
public class TournamentSquadListingPayload
{
    public string tournament_id;
    public string stage_id;
}

/// <summary>
/// Requests the team-and-player listing of one tournament stage and stores it on GameData. It then
/// has the result view generate the stage players and rebuild its scroll area. Connectivity checks
/// and retry handling follow the same pattern as ViewResultsSquadAPI.
/// </summary>
public class ViewResultsSquadListingAPI : BaseApiManager
{
    /// <summary>
    /// Only the response callback's log lines use TAG. The retry callbacks write the same prefix as
    /// literal text.
    /// </summary>
    private const string TAG = "[stageListingAPI]";

    /// <summary>
    /// Relative endpoint path, combined with "v1/" by GetApiUrl.
    /// </summary>
    private string stageListingURL = "organizer/squad-listing";

    /// <summary>
    /// Inspector-assigned view used only to hide its loader on the exception and retry paths. The
    /// success path finds the view in the scene instead.
    /// </summary>
    public ViewResultScript ViewResultScript;


    /// <summary>
    /// Tournament and stage of the latest request. The retry lambdas read these fields at the
    /// moment they run.
    /// </summary>
    string currentTournamentID;
    string currentStageID;

    #region Singleton

    public static ViewResultsSquadListingAPI Instance
    {
        get;
        private set;
    }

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

    #endregion Singleton

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Stores the IDs before the connectivity check because the no-internet retry action reads them
    /// back from the fields.
    /// </summary>
    public void APITournamentSquadListing(string tournamentID, string stageID)
    {
        Debug.Log("APIParticipantListing");

        currentTournamentID = tournamentID;
        currentStageID = stageID;

        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("STAGE ID : " + currentStageID);

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITournamentSquadListing(currentTournamentID, currentStageID);
            };

            return;
        }

        Internal_PerformRequest();
    }

    /// <summary>
    /// Same request set-up as the squad call, with the squad-listing payload. Only exceptions
    /// thrown during set-up are caught here.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APIUpdateprofile");

        try
        {
            string url = GetApiUrl("v1/", stageListingURL);

            Debug.Log("url" + url);

            HTTPRequest request =
                    HTTPRequest.CreatePost(
                            url,
                            ResponseForAPITournamentStageListing);
            TournamentSquadListingPayload payload = new TournamentSquadListingPayload
            {

                tournament_id = currentTournamentID,
                stage_id = currentStageID
            };

            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TournamentSquadListingPayload>(payload);
            request.Send();
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);

            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }


    /// <summary>
    /// Outcome handling matches the squad call, but there is no empty-data branch. On success, the
    /// players are generated whatever the size of the team list.
    /// </summary>
    private void ResponseForAPITournamentStageListing(
           HTTPRequest request,
           HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // 🔹 Step 1: Null check
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        // 🔹 Step 2: Raw response log
        Debug.Log($"{TAG} ?? Raw Response Body: {response.DataAsText}");

        // 🔹 Step 3: Check HTTP state
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log($"response.IsSuccess = {response.IsSuccess}");

                // 🔹 Step 4: Parse JSON
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                // 🔹 Step 5: Success handling

                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {

                    GameData.Instance.squadListingTeamAndPlayerResponse = JsonConvert.DeserializeObject<GameData.SquadListingTeamAndPlayerResponse>(response.DataAsText);

                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.squadListingTeamAndPlayerResponse == null)
                    {
                        Debug.Log("Response Object NULL");
                    }
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.squadListingTeamAndPlayerResponse.response_code);

                        if (GameData.Instance.squadListingTeamAndPlayerResponse.data == null)
                        {
                            Debug.Log("DATA NULL");
                        }
                        else
                        {
                            // Here data is an object that holds a team list, so the size of that
                            // list is what gets logged.
                            Debug.Log("DATA COUNT : " + GameData.Instance.squadListingTeamAndPlayerResponse.data.team.Count);
                        }

                    }

                    // This local shadows the inspector field. If no view exists in the scene, the
                    // listing is only stored on GameData.
                    var ViewResultScript = FindFirstObjectByType<ViewResultScript>();

                    if (ViewResultScript != null)
                    {
                        ViewResultScript.squadListingTeamAndPlayerResponse = GameData.Instance.squadListingTeamAndPlayerResponse;
                        ViewResultScript.GenerateStagePlayers();

                        // 🔥 Rebuild after generation
                        StartCoroutine(ViewResultScript.RebuildAndEnableScrollCoroutine());
                    }
                }
                else
                {
                    // An API error hides only the global loading screen. USER_NOT_FOUND wipes
                    // PlayerPrefs and loads the Login scene; other codes are just logged.
                    UiManager.Instance.SetLoadingScreen(false);

                    string apiMessage = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG} ? API Error: {responseCode}");

                    switch (responseCode)
                    {
                        case APIResponseCode.MATCH_LOCKED:
                            break;

                        case APIResponseCode.USER_NOT_FOUND:
                            PlayerPrefs.DeleteAll();
                            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                            break;

                        case APIResponseCode.INPUT_VALIDATION_ERROR:
                            break;

                        case APIResponseCode.INTERNAL_SERVER_ERROR:
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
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

    /// <summary>
    /// Shared by the null-response, unfinished and exception paths before the timeout popup is
    /// shown.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// The retry action goes back through the public method, so connectivity is re-checked before
    /// the listing is requested again.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APITournamentSquadListing(currentTournamentID, currentStageID);
        };
    }

    /// <summary>
    /// When online, the timeout screen is closed with both values of the second argument and the
    /// request is repeated. When offline, it stays shown with the second argument set to true.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[stageListingAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[stageListingAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APITournamentSquadListing(currentTournamentID, currentStageID);
        }
        else
        {
            Debug.LogWarning("[stageListingAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Both branches hide the loader and the no-internet screen. Offline, one check is scheduled
    /// 0.4 seconds later.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[stageListingAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[stageListingAPI] Internet Available ? Retrying API");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APITournamentSquadListing(currentTournamentID, currentStageID);
        }
        else
        {
            Debug.LogWarning("[stageListingAPI] Internet Still Not Available");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// The delayed call is looked up by its name string, so CheckInternetWithDelayCallBack must
    /// keep that exact name.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[stageListingAPI] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// A restored connection only hides the no-internet screen; no request is sent from this path.
    /// If still offline, the screen is shown again and the loader hidden.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[stageListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[stageListingAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);
        }
        else
        {
            Debug.LogWarning("[stageListingAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);
            this.ViewResultScript.loader.SetActive(false);
        }
    }

}










/// <summary>
/// Request body for the stage list. It carries only the tournament, so all stages of that
/// tournament are requested.
/// </summary>
[System.Serializable]
public class TournamentStageListingPayload
{
    public string tournament_id;
}

/// <summary>
/// Fetches every stage of a tournament and stores the result on GameData. Which screen is active
/// when the reply arrives decides where the stages go: the view's participants list, its
/// round-summary list, or a current-standings script.
/// </summary>
public class ViewResultsStageListingAPI : BaseApiManager
{
    private const string TAG = "[ViewResultsStageListingAPI]";

    private string stageListingURL = "organizer/get-stages";

    public ViewResultScript ViewResultScript;
    /// <summary>
    /// The response handling in this class branches on isRoundSummary, not on this value.
    /// </summary>
    public ViewResultScreenType currentScreen;
    /// <summary>
    /// Read when the response arrives, not when the request is sent. True makes the view generate
    /// round-summary stages; false makes it generate participants and then rebuild its scroll area.
    /// </summary>
    public bool isRoundSummary;

    /// <summary>
    /// The tournament of the latest call, used both for the payload and for every retry action.
    /// </summary>
    string TournamentID;

    /// <summary>
    /// Standings script whose small loader and tab buttons are reset on the failure paths. A null
    /// caller never overwrites it, so it keeps pointing at the last script that passed itself in.
    /// </summary>
    private ViewCurrentStandingsUIScript currentStandingsCaller;

    public enum ViewResultScreenType
    {
        Participants,    // Standard View Result flow
        RoundSummary     // Round Summary flow
    }


    #region Singleton

    public static ViewResultsStageListingAPI Instance
    {
        get;
        private set;
    }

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

    #endregion Singleton

    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// The caller is optional. Retries pass null, which keeps the previously stored caller, so the
    /// failure paths still reset that same screen's controls.
    /// </summary>
    public void APITournamentStageListing(string tournamentID, ViewCurrentStandingsUIScript caller = null)
    {
        Debug.Log("APITournamentStageListing");

        TournamentID = tournamentID;
        if (caller != null)
        {
            currentStandingsCaller = caller;
        }

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);

            // This lambda captures the tournamentID parameter of this call, not the field. It
            // still retries the same tournament because the field was just set from that
            // parameter.
            UiManager.Instance.noInternetConnectAction = () =>
            {
                APITournamentStageListing(tournamentID, null);
            };

            // Reset loaders if triggered from ViewCurrentStandingsScreen
            if (currentStandingsCaller != null)
            {
                currentStandingsCaller.SetSmallViewLoading(false);
                currentStandingsCaller.SetTabButtonsInteractable(true);
            }
            if (this.ViewResultScript != null && this.ViewResultScript.loader != null)
            {
                this.ViewResultScript.loader.SetActive(false);
            }

            return;
        }

        Internal_PerformRequest();
    }

    /// <summary>
    /// Sends a POST whose payload holds only the stored tournament ID. Set-up exceptions reset the
    /// same loaders as the offline path.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APITournamentStageListing");

        try
        {
            string url = GetApiUrl("v1/", stageListingURL);

            Debug.Log("url" + url);

            HTTPRequest request =
                    HTTPRequest.CreatePost(
                            url,
                            ResponseForAPITournamentStageListing);
            TournamentStageListingPayload payload = new TournamentStageListingPayload
            {

                tournament_id = TournamentID
            };

            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            request.UploadSettings.UploadStream = new Best.HTTP.Request.Upload.JSonDataStream<TournamentStageListingPayload>(payload);
            request.Send();
        }
        catch (System.Exception e)
        {
            Debug.Log(e.Message);

            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);

            if (currentStandingsCaller != null)
            {
                currentStandingsCaller.SetSmallViewLoading(false);
                currentStandingsCaller.SetTabButtonsInteractable(true);
            }

        }
    }


    /// <summary>
    /// Outcome checks match the other two managers. On success, the parsed stages are routed by the
    /// active screen. On an API error, the standings caller's loader and tabs and the view's loader
    /// are also reset before the error code is handled.
    /// </summary>
    private void ResponseForAPITournamentStageListing(
           HTTPRequest request,
           HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        // 🔹 Step 1: Null check
        if (response == null)
        {
            HandleNoResponse();
            return;
        }

        // 🔹 Step 2: Raw response log
        Debug.Log($"{TAG} ?? Raw Response Body: {response.DataAsText}");

        // 🔹 Step 3: Check HTTP state
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log($"response.IsSuccess = {response.IsSuccess}");

                // 🔹 Step 4: Parse JSON
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                // 🔹 Step 5: Success handling

                if (response.IsSuccess && responseCode == APIResponseCode.SUCCESS)
                {

                    GameData.Instance.tournamentStagesResponse = JsonConvert.DeserializeObject<GameData.TournamentStagesResponse>(response.DataAsText);

                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.tournamentStagesResponse == null)
                    {
                        Debug.Log("Response Object NULL");
                    }
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.tournamentStagesResponse.response_code);

                        if (GameData.Instance.tournamentStagesResponse.data == null)
                        {
                            Debug.Log("DATA NULL");
                        }
                        else
                        {
                            Debug.Log("DATA COUNT : " + GameData.Instance.tournamentStagesResponse.data.Count);
                        }

                    }

                    // On the view-result screen, an active standings panel takes the standings
                    // route; otherwise the participants or round-summary list is built. On the
                    // current-standings screen, the standings route is always taken. If neither
                    // screen is active, the stages are only stored on GameData.
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                    {
                        var ViewResultScript = FindFirstObjectByType<ViewResultScript>();
                        if (ViewResultScript != null)
                        {
                            if (ViewResultScript.currentStandingsPanel.activeInHierarchy)
                            {
                                // Prefers the stored caller and falls back to a scene search. No
                                // data is passed to InitializeStageData; the parsed stages sit on
                                // GameData.Instance.tournamentStagesResponse.
                                ViewCurrentStandingsUIScript currentStandingsScript = currentStandingsCaller != null ? currentStandingsCaller : FindFirstObjectByType<ViewCurrentStandingsUIScript>();
                                if (currentStandingsScript != null)
                                {
                                    currentStandingsScript.InitializeStageData();
                                }
                            }
                            else
                            {
                                // The response is handed to the view before either generator runs.
                                ViewResultScript.participantsResponse = GameData.Instance.tournamentStagesResponse;
                                if (isRoundSummary)
                                {
                                    ViewResultScript.GenerateRoundSummaryStages();
                                }
                                else
                                {
                                    ViewResultScript.GenerateParticipants();
                                    // 🔥 Rebuild after generation
                                    ViewResultScript.StartCoroutine(ViewResultScript.RebuildAndEnableScrollCoroutine());
                                }
                            }
                        }
                    }
                    else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewCurrentStandingScreen))
                    {
                        ViewCurrentStandingsUIScript currentStandingsScript = currentStandingsCaller != null ? currentStandingsCaller : FindFirstObjectByType<ViewCurrentStandingsUIScript>();
                        if (currentStandingsScript != null)
                        {
                            currentStandingsScript.InitializeStageData();
                        }
                    }
                }
                else
                {
                    // Every loader that might be running is reset before the code is handled.
                    // USER_NOT_FOUND wipes PlayerPrefs and loads the Login scene.
                    UiManager.Instance.SetLoadingScreen(false);

                    if (currentStandingsCaller != null)
                    {
                        currentStandingsCaller.SetSmallViewLoading(false);
                        currentStandingsCaller.SetTabButtonsInteractable(true);
                    }
                    if (this.ViewResultScript != null && this.ViewResultScript.loader != null)
                    {
                        this.ViewResultScript.loader.SetActive(false);
                    }

                    string apiMessage = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG} ? API Error: {responseCode}");

                    switch (responseCode)
                    {
                        case APIResponseCode.MATCH_LOCKED:
                            break;

                        case APIResponseCode.USER_NOT_FOUND:
                            PlayerPrefs.DeleteAll();
                            UnityEngine.SceneManagement.SceneManager.LoadScene("Login");
                            break;

                        case APIResponseCode.INPUT_VALIDATION_ERROR:
                            break;

                        case APIResponseCode.INTERNAL_SERVER_ERROR:
                            break;

                        default:
                            break;
                    }
                }
            }
            catch (System.Exception ex)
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

    /// <summary>
    /// Resets the global loader, the standings caller's loader and tabs, and the view's loader, in
    /// that order, before showing the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        if (currentStandingsCaller != null)
        {
            currentStandingsCaller.SetSmallViewLoading(false);
            currentStandingsCaller.SetTabButtonsInteractable(true);
        }
        if (this.ViewResultScript != null && this.ViewResultScript.loader != null)
        {
            this.ViewResultScript.loader.SetActive(false);
        }
        EnableNoResponsePopup();
    }

    /// <summary>
    /// The retry passes a null caller, which keeps the stored standings caller for the next
    /// attempt.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);

        UiManager.Instance.connectionTimeoutRetryAction = () =>
        {
            APITournamentStageListing(TournamentID, null);
        };
    }

    /// <summary>
    /// When online, the timeout screen is closed with both values of the second argument and the
    /// stages are requested again for the stored tournament. When offline, it stays open.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[ViewResultsStageListingAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewResultsStageListingAPI] Internet Restored ? Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APITournamentStageListing(TournamentID, null);
        }
        else
        {
            Debug.LogWarning("[ViewResultsStageListingAPI] Internet Still Not Available");

            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Both branches hide the view's loader without a null check and hide the no-internet screen.
    /// Offline, a delayed re-check follows.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log("[ViewResultsStageListingAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewResultsStageListingAPI] Internet Available ? Retrying API");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APITournamentStageListing(TournamentID, null);
        }
        else
        {
            Debug.LogWarning("[ViewResultsStageListingAPI] Internet Still Not Available");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke finds its target by name string and runs it once after 0.4 seconds of scaled time.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[ViewResultsStageListingAPI] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// A restored connection only hides the no-internet screen and sends no request. If still
    /// offline, the screen is shown again and the view's loader is hidden.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[ViewResultsStageListingAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[ViewResultsStageListingAPI] Internet Restored");

            UiManager.Instance.SetNoInternetScreen(false, true);
        }
        else
        {
            Debug.LogWarning("[ViewResultsStageListingAPI] Internet Still Not Available");

            UiManager.Instance.SetNoInternetScreen(true, true);
            this.ViewResultScript.loader.SetActive(false);
        }
    }

}








/// <summary>
/// Request body that pairs a tournament with one team. The snake_case field names are the JSON keys
/// of the body.
/// </summary>
[System.Serializable]
public class TournamentTeamPlayerSquadListingPayload
{
    public string tournament_id;
    public string team_id;
}
