/*
 * Requests the winner list of one tournament by posting a JSON body, stores the result in GameData
 * and shows it on the active screen: either the tournament winners list screen, which uses the
 * global loading screen, or the view-result screen, which has its own loader and winners script.
 * Most steps ask NavigationDirector which of the two is active to choose the loader and no-data
 * object. A "NO_DATA" code and a success with missing or empty data both show the empty state and
 * rebuild the ViewResultScript scroll. Other failures end in a retry popup; TournamentId lets
 * every retry path repeat the call.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System;
using Best.HTTP.Request.Upload;

[Serializable]
public class TournamentWinnerPayload
{
    /// <summary>
    /// Its name becomes the JSON key when the payload is serialized, so renaming it changes the
    /// request body.
    /// </summary>
    public string tournament_id;
}

public class GetTournamentWinnersAPI : BaseApiManager
{
    [SerializeField] string getTournamentWinnerListURL = "organizer/tournament-list-winner";

    public static GetTournamentWinnersAPI Instance { get; private set; }

    private const string TAG = "[GetTournamentWinnersAPI]";

    /// <summary>
    /// Last requested tournament, reused by the popup retry, the no-internet callback and the
    /// delayed internet check.
    /// </summary>
    private string TournamentId;
    /// <summary>
    /// Two instances of the same script: this one belongs to the winners list screen and the next
    /// one to the view-result screen; the active screen decides which receives data.
    /// </summary>
    public TournamentWinnersScreenUIScript tournamentWinnersScreenUIScript;
    public TournamentWinnersScreenUIScript viewResultTournamentWinnersScreenUIScript;
    /// <summary>
    /// Supplies the loader that the view-result screen shows instead of the global loading screen.
    /// </summary>
    public ViewResultScript viewResultScript;

    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A later copy destroys its whole GameObject so the first instance stays the only one.
            Destroy(gameObject);
        }
    }

    #region Request Calling

    protected override void Start()
    {
        // Initialize the base manager safely
        base.Start();
    }

    protected override void OnDisable()
    {
        // Clear base instance actions safely
        base.OnDisable();
        // Cancels a pending CheckInternetWithDelayCallBack so it cannot fire while disabled.
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// API call to get tournament winners listing
    /// </summary>
    public void APIforGetTournamentWinnerListing(string tournamentId)
    {
        Debug.Log($"Tournament Winners API Call");
        // Saved before the connectivity check so the offline path can retry the same tournament.
        TournamentId = tournamentId;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            // The view-result check comes first, so only its loader is hidden when that screen is
            // active; if neither screen is active no loader is touched.
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
            
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            Debug.Log($"API Calling");
            string url = GetApiUrl("v21/", getTournamentWinnerListURL);
            Debug.Log("Url" + url);

            // A POST whose body is the JSON payload built below rather than form fields.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetTournamentWinnerListing);
            
            Debug.Log($"Before Send");
            
            TournamentWinnerPayload payload = new TournamentWinnerPayload
            {
                tournament_id = tournamentId
            };

            // This serialization only feeds the log; the body actually sent comes from the
            // JSonDataStream below.
            string jsonDebug = JsonConvert.SerializeObject(payload, Newtonsoft.Json.Formatting.Indented);
            Debug.Log($"Payload : {jsonDebug}");

            // Set header specifically as application/json
            request.SetHeader("Content-Type", "application/json");
            
            // The upload stream is attached before Send, which is when the body is written out.
            request.UploadSettings.UploadStream = new JSonDataStream<TournamentWinnerPayload>(payload);

            request.Send();
            
            Debug.Log($"After Send");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"{TAG} Exception: {e}");
            // Same loader cleanup as the offline path, but no popup or retry callback is set up
            // here.
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }
    private void ResponseForAPIforGetTournamentWinnerListing(HTTPRequest request, HTTPResponse response)
    {

        if (response == null)
        {
            // A null response skips parsing and goes straight to the popup with its loader
            // cleanup.
            Debug.LogError("Response is NULL");
            HandleNoResponse();
            return;
        }
        
        Debug.Log($"API Ready to Call");
        Debug.Log($"{TAG} Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                // In this branch the body is parsed before the HTTP status is checked, because a
                // failing status may still carry a NO_DATA code that should show the empty state.
                Debug.Log($"{TAG} Request Finished");
               
                Debug.Log($"{TAG} ? HTTP Success");

                Debug.Log($"{TAG} Raw Response ? {response.DataAsText}");

                // ? Parse Response
                JObject parsedJson;
                try
                {
                    // An empty or null body becomes an empty object, so response_code reads as
                    // null instead of throwing; malformed JSON throws JsonReaderException, a
                    // JsonException, and is caught below.
                    parsedJson = string.IsNullOrEmpty(response.DataAsText) ? new JObject() : JObject.Parse(response.DataAsText);
                }
                catch (JsonException e)
                {
                    Debug.LogError($"{TAG} Parse Exception: {e}");
                    HandleNoResponse();
                    return;
                }

                string responseCode = parsedJson["response_code"]?.ToString();

                Debug.Log($"{TAG} Response Code ? {responseCode}");

                // ? Handle Non-Success HTTP (still parse for NO_DATA before giving up)
                if (!response.IsSuccess)
                {
                    // Only a non-empty body whose code is exactly "NO_DATA" avoids the popup on a
                    // failing status.
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning($"{TAG} Body ? {response.DataAsText}");

                    // This match is case-sensitive while the one in the success-status branch
                    // ignores case: "no_data" with a failing status ends in the popup, with a
                    // successful status it shows the empty state.
                    if (!string.IsNullOrEmpty(response.DataAsText) && responseCode == "NO_DATA")
                    {
                        Debug.Log("NO DATA FOUND");

                        // =========================
                        // HIDE LOADERS
                        // =========================
                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                        {
                            // View-result screen: its own loader is hidden and its no-data object
                            // shown; the list screen uses the global loading screen instead.
                            viewResultScript.loader.SetActive(false);
                            viewResultTournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }
                        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
                        {
                            UiManager.Instance.SetLoadingScreen(false);
                            tournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }

                        // Found by type in the scene rather than through viewResultScript, so the
                        // scroll rebuild runs whichever screen is active. The coroutine runs on
                        // that object, so Unity stops it if that object is deactivated.
                        ViewResultScript viewResult = FindFirstObjectByType<ViewResultScript>();
                        if (viewResult != null)
                        {
                            viewResult.StartCoroutine(viewResult.RebuildAndEnableScrollCoroutine());
                        }
                        else
                        {
                            Debug.LogError($"[API] ViewResultScript could not be found in the current scene hierarchy!");
                        }
                        return;
                    }

                    HandleNoResponse();
                    return;
                }

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"{TAG} ?? API SUCCESS");

                    // =========================
                    // PARSE & STORE DATA
                    // =========================
                    GameData.Instance.singleTournamentWinnerListResponse =
                        parsedJson.ToObject<GameData.SingleTournamentWinnerListResponse>();

                    // =========================
                    // CHECK IF DATA IS EMPTY
                    // =========================
                    if (GameData.Instance.singleTournamentWinnerListResponse == null || 
                        GameData.Instance.singleTournamentWinnerListResponse.data == null || 
                        GameData.Instance.singleTournamentWinnerListResponse.data.Count == 0)
                    {
                        // A missing or empty data list is shown like a NO_DATA code, and
                        // LoadWinnerData is not called.
                        Debug.LogWarning($"[GetTournamentWinnersAPI] Response parsed but data is null or empty");
                        
                        // =========================
                        // HIDE LOADERS
                        // =========================
                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                        {
                            viewResultScript.loader.SetActive(false);
                            viewResultTournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }
                        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
                        {
                            UiManager.Instance.SetLoadingScreen(false);
                            tournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }

                        ViewResultScript viewResult = FindFirstObjectByType<ViewResultScript>();
                        if (viewResult != null)
                        {
                            viewResult.StartCoroutine(viewResult.RebuildAndEnableScrollCoroutine());
                        }
                        return;
                    }

                    // =========================
                    // NAVIGATION
                    // =========================
                    if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
                    {
                        // Screens are checked here in the reverse order of the loader logic, so if
                        // both were reported active, the list screen would load the data while the
                        // view-result loader would be the one hidden.
                        Debug.Log($"tournamentWinnersListScreen");
                        tournamentWinnersScreenUIScript.LoadWinnerData();
                    }
                    else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                    {
                        Debug.Log($"viewResultScreen");
                        viewResultTournamentWinnersScreenUIScript.LoadWinnerData();
                    }

                    // The scroll is rebuilt after LoadWinnerData has run, in the same frame.
                    ViewResultScript vr = FindFirstObjectByType<ViewResultScript>();
                    if (vr != null)
                    {
                        vr.StartCoroutine(vr.RebuildAndEnableScrollCoroutine());
                    }
                    else
                    {
                        Debug.LogError($"[API] ViewResultScript could not be found in the current scene hierarchy!");
                    }
                }
                else
                {
                    // =========================
                    // HANDLE SPECIFIC FAILURE CODES
                    // =========================
                    if (string.Equals(responseCode, "NO_DATA", StringComparison.OrdinalIgnoreCase))
                    {
                        // A NO_DATA code with a successful HTTP status, compared ignoring case,
                        // also shows the empty state rather than an error.
                        Debug.Log("NO DATA FOUND");

                        // =========================
                        // HIDE LOADERS
                        // =========================
                        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
                        {
                            viewResultScript.loader.SetActive(false);
                            viewResultTournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }
                        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
                        {
                            UiManager.Instance.SetLoadingScreen(false);
                            tournamentWinnersScreenUIScript.nodataObj.SetActive(true);
                        }

                        ViewResultScript viewResult = FindFirstObjectByType<ViewResultScript>();
                        if (viewResult != null)
                        {
                            viewResult.StartCoroutine(viewResult.RebuildAndEnableScrollCoroutine());
                        }
                        else
                        {
                            Debug.LogError($"[API] ViewResultScript could not be found in the current scene hierarchy!");
                        }
                    }
                    else
                    {
                        // Any other code, including null when the key is missing, ends in the
                        // popup.
                        Debug.LogWarning("UNKNOWN RESPONSE CODE : " + responseCode);
                        HandleNoResponse();
                    }
                }

                break;

            // Error, abort and both timeout states share the popup; any state not listed leaves
            // the loaders as they are.
            case HTTPRequestStates.Error:
                Debug.LogError($"{TAG} ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"{TAG} ? Request ABORTED");
                HandleNoResponse();
                break;
                
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"{TAG} ? Connection TIMEOUT");
                HandleNoResponse();
                break;
                
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"{TAG} ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    private void HandleNoResponse()
    {
        // Clean up loaders
        if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
        {
            // Only the active screen's loader is hidden; the global loading screen is hidden only
            // on the winners list screen.
            viewResultScript.loader.SetActive(false);
        }
        else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
        {
            UiManager.Instance.SetLoadingScreen(false);
        }
        
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Shows no response error screen
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log($"{TAG} Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Registered after the popup is shown so its Retry button runs
        // ConnectionTimeoutRetryCallBack.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retry callback when user clicks Retry on the popup
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"{TAG} Retry Button Clicked");

        // Connectivity is checked at click time; if still offline the popup is shown again and
        // nothing is sent.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            
            // Re-show the loader during retry
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                // The loader is shown again before the request, so the response handlers have a
                // loader to hide when the result arrives.
                viewResultScript.loader.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(true);
            }

            APIforGetTournamentWinnerListing(TournamentId);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }
    
    public void NoInternetConnectCallBack()
    {
        // Runs through noInternetConnectAction when the user acts on the no-internet screen.
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            
            // Re-show loader during retry
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(true);
            }

            APIforGetTournamentWinnerListing(TournamentId);
        }
        else
        {
            // Still offline: the screen is hidden and a loader shown for the 0.4 s wait;
            // CheckInternetWithDelayCallBack then hides the loader again if the connection is
            // still missing.
            UiManager.Instance.SetNoInternetScreen(false, true);
            
            // Show loader while checking internet again
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(true);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(true);
            }

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        // Invoked by method name as a string, so renaming CheckInternetWithDelayCallBack breaks
        // this call without a compile error.
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// When the connection is back, this clears the screen and re-issues the request.
    /// The loader turned on by the caller is left showing.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetTournamentWinnerListing(TournamentId);
        }
        else
        {
            // The no-internet screen comes back, but noInternetConnectAction is not set again
            // here, so it keeps whatever callback is currently in that slot.
            UiManager.Instance.SetNoInternetScreen(true, true);
            
            // Ensure loader is turned off if internet still missing
            if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.viewResultScreen))
            {
                viewResultScript.loader.SetActive(false);
            }
            else if (NavigationDirector.Instance.IsScreenActive(NavigationDirector.UIScreen.tournamentWinnersListScreen))
            {
                UiManager.Instance.SetLoadingScreen(false);
            }
        }
    }

    #endregion

    protected override void OnDestroy()
    {
        // Execute base cleanup
        base.OnDestroy();
        // Clears the static only when it refers to this object, so destroying a duplicate leaves
        // the live instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
