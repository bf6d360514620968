/*
 * Sends a tournament ID and a team ID as a JSON POST to the team-player squad endpoint and hands
 * the returned squad to the results view. The public entry method stores both IDs in fields and
 * checks connectivity. It then either shows the no-internet screen or builds and sends the
 * request. The callback parses the body, stores the typed response on GameData and asks the first
 * ViewResultScript found to build its player popup. Failures open the connection-timeout popup,
 * and every retry path re-enters the entry method with the stored IDs, so those two fields are the
 * shared state behind all retries.
 */
using System;
using UnityEngine;

using Best.HTTP;
using Best.HTTP.Request.Upload;


using Newtonsoft.Json.Linq;
using UnityEngine.SceneManagement;
using Newtonsoft.Json;



public class ViewResultsTeamPlayerSquadListingAPI : BaseApiManager
{
    /// <summary>
    /// Prefix for log lines from the response and retry paths, so they can be filtered in the
    /// console.
    /// </summary>
    private const string TAG = "[TeamPlayerSquadListingAPI]";
    /// <summary>
    /// Assigned by the first instance to wake; any later copy destroys its whole GameObject, not
    /// just this component.
    /// </summary>
    public static ViewResultsTeamPlayerSquadListingAPI Instance { get; private set; }
    /// <summary>
    /// Relative path that GetApiUrl joins with the "v1/" version segment.
    /// </summary>
    private string stageListingURL = "organizer/teamplayer-squad";
    /// <summary>
    /// Assigned in the scene and used only to hide its loader on failure and offline paths; the
    /// success path finds the view again at run time.
    /// </summary>
    public ViewResultScript ViewResultScript;

    /// <summary>
    /// Holds the IDs from the most recent call; retry lambdas and callbacks read these fields when
    /// they run, so a retry resends whatever was last requested.
    /// </summary>
    private string currentTournamentID;
    private string currentTeamID;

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

    /// <summary>
    /// The IDs are stored before the connectivity check so the no-internet retry has them even
    /// though nothing is sent.
    /// </summary>
    public void APITournamentTeamPlayerSquadListing(string tournamentID, string teamID)
    {
        Debug.Log("APITournamentTeamPlayerSquadListing");
        currentTournamentID = tournamentID;
        currentTeamID = teamID;
        Debug.Log("TOURNAMENT ID : " + currentTournamentID);
        Debug.Log("STAGE ID : " + currentTeamID);

        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // This replaces, not adds to, UiManager's single action, so the last API to set it
            // owns the retry button.
            UiManager.Instance.noInternetConnectAction =
                () => APITournamentTeamPlayerSquadListing(currentTournamentID, currentTeamID);
            return;
        }
        Internal_PerformRequest();
    }

    /// <summary>
    /// Builds and sends the POST; the answer arrives later in the callback given to CreatePost. If
    /// building or sending throws, only the loaders are hidden and no popup appears.
    /// </summary>
    private void Internal_PerformRequest()
    {
        print("APIUpdateprofile");
        try
        {
            string url = GetApiUrl("v1/", stageListingURL);
            Debug.Log("url" + url);

            var request = HTTPRequest.CreatePost(url, ResponseForAPITournamentTeamPlayerSquadListing);

            var payload = new TournamentTeamPlayerSquadListingPayload
            {
                tournament_id = currentTournamentID,
                team_id = currentTeamID
            };
            // JsonUtility is used only for this log line; the request body itself is produced by
            // JSonDataStream.
            Debug.Log("END GAME PAYLOAD:\n" + JsonUtility.ToJson(payload, true));
            request.UploadSettings.UploadStream = new JSonDataStream<TournamentTeamPlayerSquadListingPayload>(payload);
            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.Log(ex.Message);
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetLoadingScreen(false);
        }

    }

    /// <summary>
    /// A null response or any state other than Finished goes to the timeout popup. A Finished
    /// response succeeds only when both HTTP success and response_code equal SUCCESS.
    /// </summary>
    private void ResponseForAPITournamentTeamPlayerSquadListing(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"{TAG} Response Callback | State: {request.State}");

        if (response == null)
        {
            HandleNoResponse();
            return;
        }
        Debug.Log($"{TAG}  Raw Response Body: {response.DataAsText}");
        if (request.State == HTTPRequestStates.Finished)
        {
            try
            {
                Debug.Log($"response.IsSuccess = {response.IsSuccess}");

                var raw = response.DataAsText;
                // Throws on a body that is not JSON, such as an HTML error page; the catch below
                // turns that into the timeout popup.
                JObject json = JObject.Parse(raw);
                // A missing field leaves code null, which fails the SUCCESS comparison and falls
                // through the switch to its default.
                string code = json["response_code"]?.ToString();

                if (response.IsSuccess && code == APIResponseCode.SUCCESS)
                {
                    // The same text is parsed a second time into the typed model, and it is stored
                    // on GameData before any UI is touched.
                    GameData.Instance.teamPlayersSquadResponse = JsonConvert.DeserializeObject<GameData.TeamPlayersSquadResponse>(response.DataAsText);
                    Debug.Log("Deserialize Success");

                    if (GameData.Instance.teamPlayersSquadResponse == null)
                    {
                        Debug.Log("Response Object NULL");
                    }
                    else
                    {
                        Debug.Log("Response Code : " + GameData.Instance.teamPlayersSquadResponse.response_code);

                        if (GameData.Instance.teamPlayersSquadResponse.data == null)
                        {
                            Debug.Log("DATA NULL");
                        }
                    }

                    // The view is looked up at call time; if none is active, the response stays on
                    // GameData and nothing is drawn.
                    var vrScript = UnityEngine.Object.FindFirstObjectByType<ViewResultScript>();
                    if (vrScript != null)
                    {
                        vrScript.teamPlayersSquadResponse =
                            GameData.Instance.teamPlayersSquadResponse;

                        // GenerateTeamPopupPlayers runs only after the field above is assigned, so
                        // the response must be set first.
                        vrScript.GenerateTeamPopupPlayers();
                    }
                }
                else
                {
                    UiManager.Instance.SetLoadingScreen(false);
                    string message = json["message"]?.ToString() ?? "Something went wrong.";
                    Debug.LogWarning($"{TAG}  API Error: {code}");

                    switch (code)
                    {
                        case APIResponseCode.MATCH_LOCKED:
                            break;
                        case APIResponseCode.USER_NOT_FOUND:
                            // Wipes every PlayerPrefs key and loads the Login scene. The other
                            // listed codes do nothing beyond hiding the loading screen above.
                            PlayerPrefs.DeleteAll();
                            SceneManager.LoadScene("Login");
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

    /// <summary>
    /// The one failure path for null responses, bad states and parse errors.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        UiManager.Instance.SetConnectionTimeoutScreen(true);
        UiManager.Instance.connectionTimeoutRetryAction = () => APITournamentTeamPlayerSquadListing(currentTournamentID, currentTeamID);
    }

    /// <summary>
    /// Handler for the timeout popup's retry button: it resends when connectivity is back,
    /// otherwise it keeps the popup open.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored  Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false);

            APITournamentTeamPlayerSquadListing(currentTournamentID, currentTeamID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// Handler for the no-internet popup. When still offline it closes the popup and schedules one
    /// re-check 0.4 s later, which reopens the popup if the connection is still down.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        Debug.Log($"{TAG} NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Available  Retrying API");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);

            APITournamentTeamPlayerSquadListing(currentTournamentID, currentTeamID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            this.ViewResultScript.loader.SetActive(false);
            UiManager.Instance.SetNoInternetScreen(false, true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"{TAG} Checking Internet after delay (0.4s)");
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// The second and last automatic check; no further delay is scheduled, so the user must press
    /// retry again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"{TAG} Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"{TAG} Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APITournamentTeamPlayerSquadListing(currentTournamentID, currentTeamID);
        }
        else
        {
            Debug.LogWarning($"{TAG} Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            this.ViewResultScript.loader.SetActive(false);

        }
    }
}
