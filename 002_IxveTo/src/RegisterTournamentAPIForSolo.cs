/*
 * Registers the current player in a tournament as a solo entry. APIForRegisterTournamentforSolo
 * checks connectivity, opens the registration loading popup and posts the tournament id, player id
 * and college details read from GameSessionManager. The response callback reports success or an
 * already-registered outcome to TournamentRegisterPopup and sends other failures to a
 * connection-timeout popup. The retry methods resend with the stored TournamentID and read the
 * session values again on each attempt.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RegisterTournamentAPIForSolo : BaseApiManager
{
    private const string TAG = "[RegisterTournamentAPIForSolo]";
    /// <summary>
    /// Public and overwritten by every call; the retry methods resend with whatever value it holds
    /// at that moment.
    /// </summary>
    public string TournamentID;
    private string registerTournamentAPIForSoloURL = "organizer/join-tournament";
    public TournamentRegisterPopup tournamentRegisterPopup;

    public static RegisterTournamentAPIForSolo Instance { get; private set; }

    /// <summary>
    /// The first instance to wake becomes the shared one; later copies destroy their GameObject.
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

    public void APIForRegisterTournamentforSolo(string tournamentID)
    {

        TournamentID = tournamentID;

        // Read at call time, so each retry uses the session's current user id and not a copy from
        // the first attempt.
        string playerId = GameSessionManager.Instance.userID;

        // Offline: nothing is sent; the no-internet screen is shown with NoInternetConnectCallBack
        // as its action.
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        Debug.Log($"{TAG} ✔ Internet Available");

        try
        {
            // Opened before the request is built, so it is showing while the request is in flight.
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.tournamentRegisterLoading);

            string url = BaseApiManager.GetApiUrl("v1/", registerTournamentAPIForSoloURL);

            var request = HTTPRequest.CreatePost(url, ResponseForAPIForRegisterTournamentforSolo);

            MultipartFormDataStream FormStreamData = new MultipartFormDataStream();
            FormStreamData.AddField("tournament_id", tournamentID);
            FormStreamData.AddField("player_id", playerId);
            // Null college values are sent as empty strings so both fields are always in the form;
            // the logs below print the raw values, which may be null.
            FormStreamData.AddField("college_id", GameSessionManager.Instance.collegeID ?? "");
            FormStreamData.AddField("college_name", GameSessionManager.Instance.collegeName ?? "");

            Debug.Log("url" + url);
            Debug.Log("TourId" + tournamentID);
            Debug.Log("player_id" + playerId);
            Debug.Log("college_id" + GameSessionManager.Instance.collegeID);
            Debug.Log("college_name" + GameSessionManager.Instance.collegeName);

            request.UploadSettings.UploadStream = FormStreamData;
            request.Send();
        }
        catch (Exception e)
        {
            Debug.LogError($"{TAG} ❌ Exception while sending request → {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIForRegisterTournamentforSolo(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log($"[RegisterTournamentAPIForSolo] Request Finished");

                // Parsing happens before the status check; a non-JSON body leaves the response
                // code empty so the status branches still run.
                JObject json = null;
                try { json = JObject.Parse(response.DataAsText); } catch (Exception) { }
                // With json null the ?. chain gives null instead of throwing; for example an HTML
                // error page leaves responseCode null.
                string responseCode = json?["response_code"]?.ToString();

                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"[RegisterTournamentAPIForSolo] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                    Debug.LogWarning($"[RegisterTournamentAPIForSolo] Message → {response.Message}");
                    Debug.LogWarning($"[RegisterTournamentAPIForSolo] Body → {response.DataAsText}");
                    UiManager.Instance.SetLoadingScreen(false);

                    // HTTP 409 is treated as already registered and reported through the failed
                    // callback instead of the retry popup; every other failing status goes to
                    // retry.
                    if (response.StatusCode == 409)
                    {
                        Debug.Log($"[RegisterTournamentAPIForSolo] Already Registered");
                        tournamentRegisterPopup.RegisterTournamentSoloFailedCallBack();
                    }
                    else
                    {
                        HandleNoResponse();
                    }
                    return;
                }

                Debug.Log($"[RegisterTournamentAPIForSolo] ✔ HTTP Success");
                Debug.Log($"[RegisterTournamentAPIForSolo] Raw Response → {response.DataAsText}");
                Debug.Log($"[RegisterTournamentAPIForSolo] Response Code → {responseCode}");

                // On a successful status, SUCCESS reports the registration, ALREADY_EXISTS reaches
                // the same failed callback as a 409, and any other or missing code opens the retry
                // popup.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"[RegisterTournamentAPIForSolo] ✅ API SUCCESS");
                    UiManager.Instance.SetLoadingScreen(false);
                    tournamentRegisterPopup.RegisterTournamentSoloSuccessCallBack();
                }
                else if (responseCode == APIResponseCode.ALREADY_EXISTS)
                {
                    Debug.Log($"[RegisterTournamentAPIForSolo] ✅ API FAILED");
                    UiManager.Instance.SetLoadingScreen(false);
                    tournamentRegisterPopup.RegisterTournamentSoloFailedCallBack();
                }
                else
                {
                    Debug.LogWarning($"[RegisterTournamentAPIForSolo] ❌ API Error Code → {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            // Error, abort and both kinds of timeout share the retry popup; states not listed here
            // cause no action.
            case HTTPRequestStates.Error:
                Debug.LogError($"[RegisterTournamentAPIForSolo] ❌ Request ERROR");
                HandleNoResponse();
                break;
            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"[RegisterTournamentAPIForSolo] ❌ Request ABORTED");
                HandleNoResponse();
                break;
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"[RegisterTournamentAPIForSolo] ❌ Connection TIMEOUT");
                HandleNoResponse();
                break;
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"[RegisterTournamentAPIForSolo] ❌ Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Clears the UI manager's loading screen, then shows the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Points the shared retry action at this instance, replacing any earlier handler.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] Retry Button Clicked");

        // Connectivity is checked again before resending; if still offline the popup stays up and
        // nothing is sent.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentAPIForSolo] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIForRegisterTournamentforSolo(TournamentID);
        }
        else
        {
            Debug.LogWarning($"[RegisterTournamentAPIForSolo] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] NoInternetConnectCallBack triggered");

        // A retry from the no-internet screen resends at once if the connection is back.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentAPIForSolo] Internet Available → Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIForRegisterTournamentforSolo(TournamentID);
        }
        else
        {
            // Still offline: the no-internet screen is closed and the loading screen shown while a
            // single delayed check runs.
            Debug.LogWarning($"[RegisterTournamentAPIForSolo] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Checks once after 0.4 seconds; the delayed check resends the request if the connection is back.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] Checking Internet after delay (0.4s)");
        // Invoke finds the method by its name on this MonoBehaviour, and nameof keeps that name in
        // step if the method is renamed.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Closes the no-internet screen and resends the request, or reopens the screen if still offline.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"[RegisterTournamentAPIForSolo] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentAPIForSolo] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForRegisterTournamentforSolo(TournamentID);
        }
        else
        {
            Debug.LogWarning($"[RegisterTournamentAPIForSolo] Internet Still Not Available");
            // The screen's action is not reassigned here, so it keeps whatever the UI manager last
            // held.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
