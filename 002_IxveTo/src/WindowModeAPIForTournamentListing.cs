/*
 * Fetches match details for a tournament listing as a multipart form POST. The parsed result goes
 * to GameData, and the WindowPopUpController is told to build the participant listing. The five
 * request arguments are stored in fields, so the no-internet and timeout retry handlers can resend
 * the same request without the caller. On a success response_code, the whole JSON body is
 * converted into GameData's windowsMatchDetailsResponseForTournamentList before the controller is
 * notified. On any failure, both the UiManager loading screen and the controller's loading
 * indicator are hidden, and the timeout popup offers a retry.
 */
using Best.HTTP;
using Newtonsoft.Json.Linq;
using System;
using UnityEngine;

public class WindowModeAPIForTournamentListing : BaseApiManager
{
    const string TAG = "[WindowModeAPIForTournamentListing]";

    /// <summary>
    /// Arguments of the last request, which the retries resend; they are set only by
    /// APIforWindowModeForTournamentList.
    /// </summary>
    string Tour_ID;
    string User_ID;
    string Stage_ID;
    string Match_ID;
    bool Is_Stage;

    /// <summary>
    /// Null-checked before its loading indicator is hidden; on a success response it receives
    /// InitializeParticipantListing.
    /// </summary>
    public WindowPopUpController windowPopUpController = null;

    string windowModeTournamentListURL = "game-play/windows-match-details";

    public static WindowModeAPIForTournamentListing Instance
    {
        get; private set;
    }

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

    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            // Clears the image downloader slot and both retry slots on UiManager, whichever object
            // assigned them.
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// Never shows a loading screen itself; it only hides UiManager's and the controller's
    /// indicators on failure.
    /// </summary>
    public void APIforWindowModeForTournamentList(string tourID, string userID, string stageId, string matchId, bool isStage)
    {
        Tour_ID = tourID;
        User_ID = userID;
        Stage_ID = stageId;
        Match_ID = matchId;
        Is_Stage = isStage;

        // ================= INTERNET CHECK =================
        if (!UiManager.Instance.IsInternetAvailable())
        {
            // Offline: both loading indicators are hidden, and the no-internet screen's button is
            // wired to NoInternetConnectCallBack.
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            if (windowPopUpController != null)
            {
                windowPopUpController.HideLoading();
            }

            return;
        }

        try
        {
            // This route uses the v21/ version segment, while the match status and result calls
            // use v1/.
            string url = GetApiUrl("v21/", windowModeTournamentListURL);
            Debug.Log($"URL : {url}");

            var request = HTTPRequest.CreatePost(url, ResponseForAPIforWindowModeForTournamentList);

            // ================= FORM-DATA =================
            var form = new Best.HTTP.Request.Upload.Forms.MultipartFormDataStream();

            // Sent as multipart form fields rather than JSON, so every value goes as text.
            form.AddField("tournament_id", tourID);
            form.AddField("stage_id", stageId);
            form.AddField("user_id", userID);
            form.AddField("match_id", matchId);
            // The bool is sent as literal text; for example, isStage = false sends is_stage=false.
            form.AddField("is_stage", isStage ? "true" : "false");

            // ---------- Print All Payload Values ----------
            Debug.Log(
                $"[Payload] " +
                $"tournament_id: {tourID}, " +
                $"stage_id: {stageId}, " +
                $"user_id: {userID}, " +
                $"match_id: {matchId}, " +
                $"is_stage: {(isStage ? "true" : "false")}"
            );

            request.UploadSettings.UploadStream = form;
            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");

            UiManager.Instance.SetLoadingScreen(false);
            if (windowPopUpController != null)
            {
                windowPopUpController.HideLoading();
            }
        }
    }

    void ResponseForAPIforWindowModeForTournamentList(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[WindowModeAPIForTournamentListing] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ? {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                Debug.Log("[WindowModeAPIForTournamentListing] Request Finished");

                // A non-success HTTP status logs the status, message and body, then takes the same
                // retry popup path as transport failures.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[WindowModeAPIForTournamentListing] ? HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ? {response.StatusCode}");
                    Debug.LogWarning("[WindowModeAPIForTournamentListing] Message ? " + response.Message);
                    Debug.LogWarning("[WindowModeAPIForTournamentListing] Body ? " + response.DataAsText);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                    return;
                }

                Debug.Log("[WindowModeAPIForTournamentListing] ? HTTP Success");
                Debug.Log("[WindowModeAPIForTournamentListing] Raw Response ? " + response.DataAsText);

                // Reached only on an HTTP success; the body is read as JSON with response_code at
                // the top level.
                JObject json = JObject.Parse(response.DataAsText);
                string responseCode = json["response_code"]?.ToString();

                Debug.Log("[WindowModeAPIForTournamentListing] Response Code ? " + responseCode);

                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[WindowModeAPIForTournamentListing] ?? API SUCCESS");

                    // The entire response object is mapped to the GameData type and stored before
                    // InitializeParticipantListing runs. Neither loading indicator is hidden on
                    // this path.
                    GameData.Instance.windowsMatchDetailsResponseForTournamentList = json.ToObject<GameData.WindowsMatchDetailsResponseForTournamentList>();
                    windowPopUpController.InitializeParticipantListing();
                }
                else
                {
                    Debug.LogWarning("[WindowModeAPIForTournamentListing] ? API Error Code ? " + responseCode);

                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            // Each transport failure state logs its own message, and all of them end in the retry
            // popup.
            case HTTPRequestStates.Error:
                Debug.LogError("[WindowModeAPIForTournamentListing] ? Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[WindowModeAPIForTournamentListing] ? Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[WindowModeAPIForTournamentListing] ? Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[WindowModeAPIForTournamentListing] ? Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    /// <summary>
    /// Hides both the UiManager loading screen and the controller's own loading indicator before
    /// opening the popup.
    /// </summary>
    void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        if (windowPopUpController != null)
        {
            windowPopUpController.HideLoading();
        }

        EnableNoResponsePopup();
    }

    public void EnableNoResponsePopup()
    {
        Debug.Log("[WindowModeAPIForTournamentListing] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        // The popup's retry button now resends this listing request, replacing any action another
        // API set.
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[WindowModeAPIForTournamentListing] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForTournamentListing] Internet Restored ? Retrying API");

            // The timeout screen is hidden with both values of the second flag before the stored
            // arguments are resent.
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforWindowModeForTournamentList(Tour_ID, User_ID, Stage_ID, Match_ID,Is_Stage);
            return;
        }

        Debug.LogWarning("[WindowModeAPIForTournamentListing] Internet Still Not Available");
        UiManager.Instance.SetConnectionTimeoutScreen(true, true);
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[WindowModeAPIForTournamentListing] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForTournamentListing] Internet Available ? Retrying API");

            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforWindowModeForTournamentList(Tour_ID, User_ID, Stage_ID, Match_ID, Is_Stage);
        }
        else
        {
            Debug.LogWarning("[WindowModeAPIForTournamentListing] Internet Still Not Available");

            // The no-internet screen is swapped for the loading screen during the 0.4-second wait.
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            CheckInternetWithDelay();
        }
    }

    public void CheckInternetWithDelay()
    {
        Debug.Log("[WindowModeAPIForTournamentListing] Checking Internet after delay (0.4s)");
        // Scaled-time delay by method name; CancelInvoke in OnDisable drops it.
        Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
    }

    /// <summary>
    /// This updates the screens and resends the request once the connection is back; if still
    /// offline the user must press retry again.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[WindowModeAPIForTournamentListing] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[WindowModeAPIForTournamentListing] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforWindowModeForTournamentList(Tour_ID, User_ID, Stage_ID, Match_ID, Is_Stage);
        }
        else
        {
            Debug.LogWarning("[WindowModeAPIForTournamentListing] Internet Still Not Available");
            // The no-internet screen returns with whatever action UiManager still holds, since
            // nothing here reassigns or clears it.
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        // Only the registered singleton clears Instance, so a duplicate destroyed in Awake leaves
        // it intact.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
