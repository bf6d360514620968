/*
 * Logs in a single-window player by posting a display id. On success it copies the first returned
 * match's ids into GameSessionManager, then notifies MainUtility. The payload is stored on every
 * call so the retry callbacks, which UiManager invokes through the actions registered here, can
 * resend it. When offline it shows the no-internet screen. A transport failure, a non-success HTTP
 * status, or an empty or non-JSON body instead shows the connection-timeout popup through
 * HandleNoResponse. A retry attempted while still offline schedules one more check 0.4 seconds
 * later with Invoke.
 */
using UnityEngine;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

public class LoginSingleWindowPlayerAPI : BaseApiManager
{
    private string loginSingleWindowPlayerURL = "player/login-single-window-player";
    /// <summary>
    /// Serialized so it can be assigned in the inspector; it is used only after a successful login.
    /// </summary>
    [SerializeField]private IxveTo.MainUtility mainUtility;

    private const string TAG = "[LoginSingleWindowPlayerURL]";

    /* ================= PAYLOAD ================= */
    private SingleWindowAPIPayload singleWindowAPIPayload;

    /* ================= SINGLETON ================= */
    public static LoginSingleWindowPlayerAPI Instance { get; private set; }

    /// <summary>
    /// The first instance becomes the singleton; any later copy destroys its GameObject.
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

    protected override void Start()
    {
        base.Start();
    }

    /* =========================================================
       CALL API
    ========================================================= */
    public void APIforLoginSingleWindowPlayer(SingleWindowAPIPayload payload)
    {
        // Stored before the internet check so the offline retry callbacks have a payload to
        // resend.
        singleWindowAPIPayload = payload;

        // ---------------- INTERNET CHECK ----------------
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);

            UiManager.Instance.SetNoInternetScreen(true, true);

            // Replaces any action already registered on UiManager; UiManager calls it when the
            // user retries from the no-internet screen.
            UiManager.Instance.noInternetConnectAction =
                () => NoInternetConnectCallBack();

            return;
        }

        Debug.Log("[LoginSingleWindowPlayerURL] ? Internet Available");

        try
        {
            UiManager.Instance.SetLoadingScreen(true);
            string apiUrl = GetApiUrl("v1/", loginSingleWindowPlayerURL);
            Debug.Log("url" + apiUrl);

            // Built from a System.Uri, so a malformed URL throws here and lands in the catch
            // below.
            HTTPRequest request = new HTTPRequest(
                new System.Uri(apiUrl),
                HTTPMethods.Post,
                ResponseForAPIforLoginSingleWindowPlayer
            );


            request.UploadSettings.UploadStream =
                new JSonDataStream<SingleWindowAPIPayload>(payload);

            request.Send();
        }
        catch (System.Exception ex)
        {
            Debug.LogError(
                $"{TAG} ? Exception while sending request ? {ex}"
            );

            // A local exception only hides loading; no retry popup is shown for it.
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /* =========================================================
       RESPONSE
    ========================================================= */
    private void ResponseForAPIforLoginSingleWindowPlayer(
        HTTPRequest request,
        HTTPResponse response)
    {
        Debug.Log("[LoginSingleWindowPlayerURL] Response Callback Triggered");

        Debug.Log(
            $"{TAG} Request State ? {request.State}"
        );

        switch (request.State)
        {
            case HTTPRequestStates.Error:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
            case HTTPRequestStates.Aborted:
                {
                    Debug.LogError(
                        $"{TAG} ? Request Failed ({request.State})"
                    );

                    HandleNoResponse();
                    break;
                }

            case HTTPRequestStates.Finished:
                {
                    // A non-success HTTP status is handled like no response, which opens the
                    // timeout popup.
                    if (!response.IsSuccess)
                    {
                        Debug.LogWarning(
                            $"{TAG} ? HTTP Failed ? {response.StatusCode}"
                        );

                       UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                        break;
                    }

                    Debug.Log("[LoginSingleWindowPlayerURL] ? HTTP Success");

                    // The body text is used directly as the JSON to parse.
                    string decryptedJson =
                        response.DataAsText;

                    // An empty body also opens the timeout popup.
                    if (string.IsNullOrEmpty(decryptedJson))
                    {
                        Debug.LogError(
                            "[LoginSingleWindowPlayerURL] ? Decryption Failed"
                        );
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                        break;
                    }

                    Debug.Log(
                        "Decrypted JSON: " + decryptedJson
                    );

                    Debug.Log(
                        "[LoginSingleWindowPlayerURL] ?? Decrypted JSON ? " +
                        decryptedJson
                    );

                    // A body that is not valid JSON is treated as no response and opens the retry popup.
                    JObject json;
                    try { json = JObject.Parse(decryptedJson); }
                    catch (JsonException) { HandleNoResponse(); break; }

                    // Read as a string and null if missing, so a missing code falls into the error
                    // branch.
                    string responseCode =
                        json["response_code"]?.ToString();

                    Debug.Log(
                        "[LoginSingleWindowPlayerURL] Response Code ? " +
                        responseCode
                    );

               // Any code other than SUCCESS is only logged; loading is then hidden after the
               // if/else.
               if(responseCode ==APIResponseCode.SUCCESS)
               {
                   // The full body is deserialized with Newtonsoft into GameData, after the raw
                   // response_code has been checked.
                   GameData.Instance.loginSingleWindowPlayer=JsonConvert.DeserializeObject<GameData.LoginSingleWindowPlayer>(decryptedJson);
                   
                   
                   
                   // The null-conditional chain yields null if the model, its data or its matches
                   // are missing.
                   var matches = GameData.Instance.loginSingleWindowPlayer?.data?.matches;
                   

                   if (matches == null || matches.Count == 0)
                   {
                       Debug.LogError("No matches found in login response");
                       UiManager.Instance.SetLoadingScreen(false);
                       // Returns early, skipping the later SetLoadingScreen call; loading was
                       // already hidden on the previous line, and MainUtility is not notified.
                       return;
                   }

                   // Only the first match is used; any further matches are ignored.
                   GameData.LoginSingleWindowPlayerMatches  firstMatch  = matches[0]; // ? first match

                   // The same ids go into both the QuickPlay fields and the general user,
                   // tournament and match fields.
                   GameSessionManager.Instance.QuickPlayuserID = firstMatch.user_id;
                   GameSessionManager.Instance.QuickPlaytournamentID =
                       firstMatch.tournament_id;
                   GameSessionManager.Instance.QuickPlaymatchID =
                       firstMatch.match_id;
                   GameSessionManager.Instance.QuickPlaystageID =
                       firstMatch.stage_id;
                   GameSessionManager.Instance.stageType   = firstMatch.stage_type;
                   GameSessionManager.Instance.userID =firstMatch.user_id;
                   GameSessionManager.Instance.tournamentID =firstMatch.tournament_id;
                   GameSessionManager.Instance.matchID =firstMatch.match_id;
                  
                   Debug.Log("StageType: " + GameSessionManager.Instance.stageType);
                   Debug.Log("QuickPlayuserID: " + GameSessionManager.Instance.QuickPlayuserID);
                   Debug.Log("QuickPlaytournamentID: " + GameSessionManager.Instance.QuickPlaytournamentID);
                   Debug.Log("QuickPlaymatchID: " + GameSessionManager.Instance.QuickPlaymatchID);
                   Debug.Log("QuickPlaystageID: " + GameSessionManager.Instance.QuickPlaystageID);
                  
                 // Called only after every session field has been set, so the callback can read
                 // them.
                 mainUtility.OnLoginSingleWindowSuccessCallBack();

               }
               else
               {
                   Debug.LogWarning(
                       "[LoginSingleWindowPlayerURL] ? API Error Code ? " +
                       responseCode
                   );
               }

                  
                    UiManager.Instance.SetLoadingScreen(false);
                    break;
                }
        }
    }

    /* =========================================================
       NO RESPONSE
    ========================================================= */
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
   
        // Every failed response ends in this popup, with the retry action attached.
        EnableNoResponsePopup();
    }

    /* =========================================================
       POPUP
    ========================================================= */
    public void EnableNoResponsePopup()
    {
        Debug.Log(
            "[LoginSingleWindowPlayerURL] Showing Connection Timeout Popup"
        );

        UiManager.Instance.SetConnectionTimeoutScreen(
            true,
            false
        );

        // Overwrites any retry action already registered on UiManager.
        UiManager.Instance.connectionTimeoutRetryAction =
            () => ConnectionTimeoutRetryCallBack();
    }

    /* =========================================================
       RETRY CALLBACK
    ========================================================= */
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log(
            "[LoginSingleWindowPlayerURL] Retry Button Clicked"
        );

        // Connectivity is checked again before resending, so a retry while still offline just
        // shows the popup again.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log(
                "[LoginSingleWindowPlayerURL] Internet Restored ? Retrying API"
            );

            UiManager.Instance
                .SetConnectionTimeoutScreen(false, true);

            UiManager.Instance
                .SetConnectionTimeoutScreen(false, false);

            // Resends the payload stored by the last call.
            APIforLoginSingleWindowPlayer(
                singleWindowAPIPayload
            );
        }
        else
        {
            Debug.LogWarning(
                "[LoginSingleWindowPlayerURL] Internet Still Not Available"
            );

            UiManager.Instance
                .SetConnectionTimeoutScreen(true, true);
        }
    }

    /* =========================================================
       INTERNET RESTORED
    ========================================================= */
    public void NoInternetConnectCallBack()
    {
        Debug.Log(
            "[LoginSingleWindowPlayerURL] NoInternetConnectCallBack triggered"
        );

        // When online, this hides the no-internet screen and resends at once.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log(
                "[LoginSingleWindowPlayerURL] Internet Available ? Retrying API"
            );

            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APIforLoginSingleWindowPlayer(
                singleWindowAPIPayload
            );
        }
        else
        {
            Debug.LogWarning(
                "[LoginSingleWindowPlayerURL] Internet Still Not Available"
            );

            // The no-internet screen is swapped for the loading screen while the delayed check
            // runs.
            UiManager.Instance
                .SetNoInternetScreen(false, true);

            UiManager.Instance
                .SetLoadingScreen(true);

            // Gives the connection 0.4 seconds to recover before a second and final automatic
            // check.
            CheckInternetWithDelay();
        }
    }

    /* =========================================================
       RECONNECT CHECK
    ========================================================= */
    public void CheckInternetWithDelay()
    {
        Debug.Log(
            "[LoginSingleWindowPlayerURL] Checking Internet after delay (0.4s)"
        );

        // Invoke finds the method by name, so renaming CheckInternetWithDelayCallBack without
        // updating nameof would break it at compile time rather than silently.
        Invoke(
            nameof(CheckInternetWithDelayCallBack),
            0.4f
        );
    }

    /* =========================================================
       DELAY CALLBACK
    ========================================================= */
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log(
            "[LoginSingleWindowPlayerURL] Delay Callback"
        );

        // If the connection is back, this hides the screen and resends the login.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log(
                "[LoginSingleWindowPlayerURL] Internet Restored"
            );

            UiManager.Instance
                .SetNoInternetScreen(false, true);

            APIforLoginSingleWindowPlayer(
                singleWindowAPIPayload
            );
        }
        else
        {
            Debug.LogWarning(
                "[LoginSingleWindowPlayerURL] Internet Still Not Available"
            );

            // Still offline after the delay: the no-internet screen returns, and no further
            // automatic check is scheduled.
            UiManager.Instance
                .SetNoInternetScreen(true, true);

            UiManager.Instance
                .SetLoadingScreen(false);
        }
    }
}
/* ================= PAYLOAD ================= */

[System.Serializable]
public class SingleWindowAPIPayload
{
    /// <summary>
    /// The only field in the login request body.
    /// </summary>
    public string display_id;
}
