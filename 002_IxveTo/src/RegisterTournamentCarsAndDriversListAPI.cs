/*
 * Requests the cars and drivers listing for a user and a tournament and passes it to
 * TournamentRegisterPopup. APIForRegisterTournamentCarsAndDriversList stores both ids, checks
 * connectivity, shows the shared loading screen and posts the ids as a form. The callback stores
 * the parsed listing in GameData and asks the popup to initialise from it. Any failure ends at a
 * connection-timeout popup, and its retry, like the no-internet path, resends with the two stored
 * ids.
 */
using Best.HTTP;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class RegisterTournamentCarsAndDriversListAPI : BaseApiManager
{
    private const string TAG = "[RegisterTournamentCarsAndDriversListAPI]";

    private string registerTournamentCarsAndDriversListAPIURL = "general/usercaranddriver";
    public TournamentRegisterPopup tournamentRegisterPopup;

    /// <summary>
    /// Both ids are kept so the retry callbacks, which take no arguments, can repeat the exact
    /// request.
    /// </summary>
    private string UserID;
    private string TournamentID;
    public static RegisterTournamentCarsAndDriversListAPI Instance { get; private set; }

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
    /// The ids are stored before the connectivity test, so a retry from the no-internet screen
    /// still has them even though nothing was sent.
    /// </summary>
    public void APIForRegisterTournamentCarsAndDriversList(string user_id,string tournament_Id)
    {
        UserID = user_id;
        TournamentID = tournament_Id;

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
            UiManager.Instance.SetLoadingScreen(true);
            // Built under the v2/ prefix; the form carries tournament_id and user_id.
            string url = BaseApiManager.GetApiUrl("v2/", registerTournamentCarsAndDriversListAPIURL);

            var request = HTTPRequest.CreatePost(url, ResponseForAPIForRegisterTournamentCarsAndDriversList);

            Debug.Log("URL"+url);

            MultipartFormDataStream FormStreamData = new MultipartFormDataStream();
            FormStreamData.AddField("tournament_id", tournament_Id);
            FormStreamData.AddField("user_id", user_id);


            Debug.Log("TourId" + tournament_Id);
            Debug.Log("player_id" + user_id);

            request.UploadSettings.UploadStream = FormStreamData;
            // Send returns before the response arrives; the loading screen stays on until the
            // callback runs.
            request.Send();
        }
        catch (Exception e)
        {
            // Only exceptions while building or sending are caught; failures after sending arrive
            // through the callback's request state.
            Debug.LogError($"{TAG} ❌ Exception while sending request → {e}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    private void ResponseForAPIForRegisterTournamentCarsAndDriversList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State → {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Request Finished");

                // Parsing is skipped for failed statuses, so a non-JSON error body reaches the
                // failure branch.
                JObject json = response.IsSuccess ? JObject.Parse(response.DataAsText) : null;
                // When parsing was skipped, json is null and responseCode is null; that value is
                // never read, because the failure branch returns first.
                string responseCode = json?["response_code"]?.ToString();

                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode → {response.StatusCode}");
                    Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] Message → {response.Message}");
                    Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] Body → {response.DataAsText}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] ✔ HTTP Success");
                Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Raw Response → {response.DataAsText}");
                Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Response Code → {responseCode}");

                // A JSON body with any other code on a successful status also goes to the retry
                // popup. On success the listing replaces the earlier GameData value before the
                // popup is told to read it, and the loading screen is not cleared in this branch.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] ✅ API SUCCESS");
                    GameData.Instance.registerTournamentCarsAndDriversListingDetails = json.ToObject<GameData.RegisterTournamentCarsAndDriversListingDetails>();
                    tournamentRegisterPopup.InitializeCarsAndDriversDetailsFromCallBack();
                }
                else
                {
                    Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] ❌ API Error Code → {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;
            // Error, abort and both kinds of timeout share the retry popup; states not listed here
            // cause no action.
            case HTTPRequestStates.Error:
                Debug.LogError($"[RegisterTournamentCarsAndDriversListAPI] ❌ Request ERROR");
                HandleNoResponse();
                break;
            case HTTPRequestStates.Aborted:
                Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] ❌ Request ABORTED");
                HandleNoResponse();
                break;
            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError($"[RegisterTournamentCarsAndDriversListAPI] ❌ Connection TIMEOUT");
                HandleNoResponse();
                break;
            case HTTPRequestStates.TimedOut:
                Debug.LogError($"[RegisterTournamentCarsAndDriversListAPI] ❌ Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Clears the shared loading screen, then shows the timeout popup.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Showing Connection Timeout Popup");
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // Points the shared retry action at this instance, replacing any earlier handler.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Retry Button Clicked");

        // Connectivity is checked again before resending; if still offline the popup stays up and
        // nothing is sent.
        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Internet Restored → Retrying API");

            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIForRegisterTournamentCarsAndDriversList(UserID, TournamentID);
        }
        else
        {
            Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Internet Available → Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);

            APIForRegisterTournamentCarsAndDriversList(UserID, TournamentID);
        }
        else
        {
            // Still offline: the no-internet screen is closed and the loading screen shown while
            // one check runs 0.4 seconds later.
            Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Checking Internet after delay (0.4s)");
        // Invoke finds the method by its name on this MonoBehaviour, and nameof keeps that name in
        // step if the method is renamed.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// Restored connectivity closes the screen and requests the list again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log($"[RegisterTournamentCarsAndDriversListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIForRegisterTournamentCarsAndDriversList(UserID, TournamentID);
        }
        else
        {
            Debug.LogWarning($"[RegisterTournamentCarsAndDriversListAPI] Internet Still Not Available");
            // The screen's action is not reassigned here, so it keeps whatever the UI manager last
            // held.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }
}
