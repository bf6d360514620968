/*
 * Looks up tournament details for a match code. It posts the code as a multipart form, stores the
 * parsed reply in GameData and hands control to MainUtility, choosing the spectator or quick-play
 * callback from GameSessionManager. APIforGetTournamentListForOfflineMode saves the code and
 * registers a rerun delegate on UiManager before checking the connection, so retries work even
 * when the first call stops early. Failures end in one of two popups: no-internet, whose callback
 * rechecks after 0.4 seconds, or connection-timeout, whose retry button resends with the saved
 * code. OnDisable and OnDestroy undo the shared registrations and the singleton.
 */
using System;
using Best.HTTP;
using Best.HTTP.Request.Upload;
using Best.HTTP.Request.Upload.Forms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using IxveTo;

public class GetTournamentDetailForOfflineMode : BaseApiManager
{
    // API Instance
    public static GetTournamentDetailForOfflineMode Instance { get; private set; }
    /// <summary>
    /// Must be set before a reply arrives, since both the success and the wrong-match-id paths call
    /// it without a null check.
    /// </summary>
    public MainUtility mainUtility;
    private const string TAG = "[GetTournamentListAPI]";

    // Retry data
    private string MatchCode;

    /// <summary>
    /// Passed with "v1/" to GetApiUrl to build the request address.
    /// </summary>
    private string getTournamentListURL = "organizer/tournament-details ";

    #region Lifecycle

    /// <summary>
    /// The first instance becomes Instance; a later duplicate destroys its whole GameObject, so
    /// only one survives.
    /// </summary>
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

    /// <summary>
    /// Cancels the pending delayed internet check and clears all three shared UiManager actions,
    /// including the image-downloader rerun delegate that this class registers on every call.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();
        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.imagedownloaderAction = null;
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    #endregion

    #region Public API

    /// <summary>
    /// Entry point, re-entered by every retry path and by the image-downloader delegate, always
    /// with the saved MatchCode.
    /// </summary>
    public void APIforGetTournamentListForOfflineMode(string matchCode)
    {
        // Save for retry
        MatchCode = matchCode;

        // Set retry action FIRST
        UiManager.Instance.imagedownloaderAction = delegate ()
        {
            // The delegate reads the MatchCode field when it runs, not the argument of this call,
            // so it repeats whichever code was requested last.
            this.APIforGetTournamentListForOfflineMode(MatchCode);
        };

        // Internet check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // No request is made when offline; the popup's button goes through
            // NoInternetConnectCallBack, which checks the connection again.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        // Only exceptions while building or sending are caught; they hide the loader without
        // showing a retry popup.
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            HTTPRequest request = HTTPRequest.CreatePost(
                GetApiUrl("v1/", getTournamentListURL),
                ResponseForAPIforGetTournamentListForOfflineMode
            );
            // The single form field match_code carries the code the server looks up.
            MultipartFormDataStream stream = new MultipartFormDataStream(); stream.AddField("match_code", matchCode);
            request.UploadSettings.UploadStream = stream;

            request.Send();
        }
        catch (Exception ex)
        {
            Debug.LogError($"{TAG} Exception: {ex}");
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region Response Handling

    /// <summary>
    /// Callback for the request. A finished request is judged first by HTTP status and then by
    /// response_code, and each failure state ends in the timeout popup.
    /// </summary>
    private void ResponseForAPIforGetTournamentListForOfflineMode(HTTPRequest request, HTTPResponse response)
    {
        Debug.Log("[GetTournamentListAPI] Response Callback Triggered");
        Debug.Log($"{TAG} Request State ➜ {request.State}");

        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                Debug.Log("[GetTournamentListAPI] Request Finished");

                JObject json = null;
                // Parsing comes before the HTTP check so a NOT_FOUND code inside an error body can
                // still show the wrong-match-id message; a failed parse leaves json and
                // responseCode null.
                try { json = JObject.Parse(response.DataAsText); }
                catch (Exception ex) { Debug.LogWarning($"{TAG} Parse failed: {ex.Message}"); }
                string responseCode = json?["response_code"]?.ToString();
                // With an HTTP error, NOT_FOUND means a wrong match id, and anything else,
                // including an unparsable body, opens the timeout popup.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning("[GetTournamentListAPI] ❌ HTTP Failed");
                    Debug.LogWarning($"{TAG} StatusCode ➜ {response.StatusCode}");
                    Debug.LogWarning($"[GetTournamentListAPI] Message ➜ {response.Message}");
                    Debug.LogWarning($"[GetTournamentListAPI] Body ➜ {response.DataAsText}");

                    if (responseCode == APIResponseCode.NOT_FOUND)
                    {
                        Debug.Log("[GetTournamentListAPI] ⚠️ API NOT FOUND");
                        UiManager.Instance.SetLoadingScreen(false);
                        mainUtility.ErrorMessageForWrongMatchID("Incorrect Match Id. Please Enter Correct Match ID");
                    }
                    else
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }
                    break;
                }

                Debug.Log("[GetTournamentListAPI] ✅ HTTP Success");
                Debug.Log("[GetTournamentListAPI] Raw Response ➜ " + response.DataAsText);
                Debug.Log($"[GetTournamentListAPI] Response Code ➜ {responseCode}");

                // Handle API-level response codes
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetTournamentListAPI] ✅ API SUCCESS");
                    // Stored before either callback runs so that callback can read the details
                    // from GameData.
                    GameData.Instance.getTournamentListDetails =
                        json.ToObject<GameData.GetTournamentListDetailsForOffline>();

                    // The same reply feeds two flows: spectators go to the spectator callback, and
                    // everyone else goes to quick play.
                    if (GameSessionManager.Instance.isSpectator)
                    {
                        mainUtility.SpectatorModeTournamentListCallBack();
                    }
                    else
                    {
                        mainUtility.QuickPlayModeOfflineGetTournamentListCallBack();
                    }
                }
                else if (responseCode == APIResponseCode.NOT_FOUND)
                {
                    Debug.Log("[GetTournamentListAPI] ⚠️ API NOT FOUND");
                    UiManager.Instance.SetLoadingScreen(false);
                    mainUtility.ErrorMessageForWrongMatchID("Incorrect Match Id. Please Enter Correct Match ID");
                }
                else
                {
                    Debug.LogWarning($"[GetTournamentListAPI] ❌ API Error Code ➜ {responseCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    HandleNoResponse();
                }
                break;

            // The four failure states differ only in their log text; all of them go to the same
            // timeout popup.
            case HTTPRequestStates.Error:
                Debug.LogError("[GetTournamentListAPI] ❌ Request ERROR");
                HandleNoResponse();
                break;

            case HTTPRequestStates.Aborted:
                Debug.LogWarning("[GetTournamentListAPI] ❌ Request ABORTED");
                HandleNoResponse();
                break;

            case HTTPRequestStates.ConnectionTimedOut:
                Debug.LogError("[GetTournamentListAPI] ❌ Connection TIMEOUT");
                HandleNoResponse();
                break;

            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetTournamentListAPI] ❌ Processing TIMEOUT");
                HandleNoResponse();
                break;
        }
    }

    #endregion

    #region Timeout / Internet Handling

    /// <summary>
    /// Every failure path in the response handler ends here; the loader is hidden first, then the
    /// popup and its retry action are set up.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        EnableNoResponsePopup();
    }

    /// <summary>
    /// Registers ConnectionTimeoutRetryCallBack as the popup's retry action each time the popup is
    /// shown, replacing any earlier action in that shared slot.
    /// </summary>
    public void EnableNoResponsePopup()
    {
        Debug.Log("[GetTournamentListAPI] Showing Connection Timeout Popup");

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// If the connection is back, hides the timeout screen with both flag values and resends with
    /// the saved MatchCode; otherwise keeps it shown with the second flag set.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        Debug.Log("[GetTournamentListAPI] Retry Button Clicked");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentListAPI] Internet Restored ➜ Retrying API");
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetTournamentListForOfflineMode(MatchCode);
        }
        else
        {
            Debug.LogWarning("[GetTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    public void NoInternetConnectCallBack()
    {
        Debug.Log("[GetTournamentListAPI] NoInternetConnectCallBack triggered");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentListAPI] Internet Available ➜ Retrying API");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetTournamentListForOfflineMode(MatchCode);
        }
        else
        {
            Debug.LogWarning("[GetTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            // The popup is hidden, and the recheck after 0.4 s shows it again if the connection is
            // still down, or resends the request once it is back.
            CheckInternetWithDelay();
        }
    }

    /// <summary>
    /// Invoke looks the callback up by its name string, so a rename breaks the recheck without a
    /// compile error; CancelInvoke in OnDisable stops it.
    /// </summary>
    public void CheckInternetWithDelay()
    {
        Debug.Log("[GetTournamentListAPI] Checking Internet after delay (0.4s)");
        Invoke("CheckInternetWithDelayCallBack", 0.4f);
    }

    /// <summary>
    /// Runs once per schedule and does not reschedule itself, so after an offline result the next
    /// attempt waits for the popup's button.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        Debug.Log("[GetTournamentListAPI] Delay Callback");

        if (UiManager.Instance.IsInternetAvailable())
        {
            Debug.Log("[GetTournamentListAPI] Internet Restored");
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetTournamentListForOfflineMode(MatchCode);
        }
        else
        {
            Debug.LogWarning("[GetTournamentListAPI] Internet Still Not Available");
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Clears Instance only when it is this object, so a duplicate destroyed in Awake leaves the
    /// live singleton in place.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    #endregion
}
