/*
 * Fetches the participant list for a quick-mode match. It posts a room code and a player display
 * id as a multipart form, stores the parsed reply in GameData and then hands control to
 * MainUtility. APIforGetParticipantsForPC saves both arguments in fields before anything else, so
 * the no-internet and timeout callbacks it registers on UiManager can resend the same request
 * later. ResponseForAPIforGetParticipants sorts the finished, failed and timed-out outcomes into
 * three cases: success, wrong player id, or the retry popup. The three status helpers read the
 * stored list afterwards.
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
using Photon.Pun;

public class GetParticipantAPIListForOfflineMode : BaseApiManager
{
    private const string TAG = "[GetParticipantsAPI]";
    /// <summary>
    /// Passed with "v1/" to GetApiUrl to build the request address.
    /// </summary>
    private string getParticipantListForPCURL = "gameplay/quick-mode/listing-participants";
    // API Instance
    public static GetParticipantAPIListForOfflineMode Instance { get; private set; }

    // Retry data
    private string MatchID;
    /// <summary>
    /// Saved with MatchID on every call so the retry callbacks, which take no arguments, can repeat
    /// the request with the same values.
    /// </summary>
    private string PlayerDisplayID;
    /// <summary>
    /// Must be set before a reply arrives, since the response handler calls it without a null check
    /// on both the success and the wrong-id paths.
    /// </summary>
    public MainUtility mainUtility;
    public bool ExecuteLines;

    #region Lifecycle

    /// <summary>
    /// The first instance to wake becomes Instance; any later copy destroys its whole GameObject,
    /// not just this component, so only one such manager survives.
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

    #endregion

    #region Public API

    /// <summary>
    /// Entry point for the request, also re-entered by each retry callback with the saved MatchID
    /// and PlayerDisplayID.
    /// </summary>
    public void APIforGetParticipantsForPC(string roomCode, string playerDispalyID)
    {
        Debug.Log("[GetParticipantsAPI] APIforGetParticipants() called. MatchID: " + roomCode);

        // Save for retry
        MatchID = roomCode;
        // Stored before the internet check so the values exist even when the call stops early and
        // a retry runs later.
        PlayerDisplayID = playerDispalyID;

        // Internet check
        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning("[GetParticipantsAPI] ❌ No Internet");
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            // No request is made on this path; the popup's button goes through
            // NoInternetConnectCallBack, which checks the connection again before resending.
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        // Only errors from building or sending the request are caught here; they hide the loading
        // screen but open no retry popup.
        try
        {
            UiManager.Instance.SetLoadingScreen(true);

            string url = GetApiUrl("v1/", getParticipantListForPCURL);
            Debug.Log("Url"+url);
            // ResponseForAPIforGetParticipants runs later, when the request ends.
            HTTPRequest request = HTTPRequest.CreatePost(url, ResponseForAPIforGetParticipants);

            MultipartFormDataStream stream = new MultipartFormDataStream();
            Debug.Log("RoomCode" + roomCode);
            Debug.Log("playerDispalyID" + playerDispalyID);
            // These form field names are what the server reads; room_code carries the value also
            // saved as MatchID.
            stream.AddField("room_code", roomCode);
            stream.AddField("player_display_id", playerDispalyID);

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
    /// Handles the finished case by API response code and sends the error, abort and timeout states
    /// to the timeout popup; request states not listed in the switch are ignored.
    /// </summary>
    private void ResponseForAPIforGetParticipants(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            case HTTPRequestStates.Finished:

                JObject jsonObject = null;
                // The body is parsed before the HTTP status is checked so an error reply can still
                // carry a response_code; a parse failure only logs and leaves jsonObject null,
                // which makes responseCode null too.
                try { jsonObject = JObject.Parse(response.DataAsText); }
                catch (Exception ex) { Debug.LogWarning($"{TAG} Unparsable body: {ex.Message}"); }
                string responseCode = jsonObject?["response_code"]?.ToString();

                // Example: an HTTP error whose body has response_code equal to NOT_FOUND shows the
                // wrong-player-id message, while an HTTP 500 with an unparsable body gives a null
                // code and goes to the timeout popup.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode}");

                    if (responseCode == APIResponseCode.NOT_FOUND)
                    {
                        Debug.Log("[GetParticipantsAPI] ⚠️ API NOT FOUND");
                        UiManager.Instance.SetLoadingScreen(false);
                        mainUtility.ErrorMessageForWrongPlayerID(
                            "Incorrect Player Id. Please Enter Correct Player ID");
                    }
                    else
                    {
                        UiManager.Instance.SetLoadingScreen(false);
                        HandleNoResponse();
                    }
                    break;
                }

                // A success status alone is not enough; the body's response_code decides, and any
                // code other than SUCCESS or NOT_FOUND opens the retry popup.
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetParticipantsAPI] ✅ SUCCESS. Data Received "+response.DataAsText +" ");

                    // Stored before the MainUtility callback runs so the callback can read it from
                    // GameData; this branch does not hide the loading screen itself.
                    GameData.Instance.getParticipantDetails =
                        jsonObject.ToObject<GameData.GetParticipantDetails>();

                    mainUtility.QuickPlayModeOfflineGetParticipantCallBack();
                }
                else if (responseCode == APIResponseCode.NOT_FOUND)
                {
                    Debug.Log("[GetParticipantsAPI] ⚠️ API NOT FOUND");
                    UiManager.Instance.SetLoadingScreen(false);
                    mainUtility.ErrorMessageForWrongPlayerID(
                        "Incorrect Player Id. Please Enter Correct Player ID");
                }
                else
                {
                    Debug.LogWarning($"[GetParticipantsAPI] ❌ API Error: {responseCode}");
                    HandleNoResponse();
                }
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                Debug.LogError("[GetParticipantsAPI] ❌ Request Error or Timeout");
                HandleNoResponse();
                break;
        }
    }

    #endregion

    #region Timeout / Internet Handling

    /// <summary>
    /// Hides the loader, shows the connection-timeout screen and registers the retry action, which
    /// resends with the saved MatchID and PlayerDisplayID.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);

        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Called from the timeout popup. If the connection is back, it hides the screen with both flag
    /// values and resends; otherwise it keeps the screen shown with the second flag set.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);
            APIforGetParticipantsForPC(MatchID, PlayerDisplayID);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
    }

    /// <summary>
    /// If still offline, hides the popup and shows the loader, then rechecks once after 0.4 seconds
    /// instead of immediately.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipantsForPC(MatchID, PlayerDisplayID);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);
            // Invoke finds the method by its name string, so renaming
            // CheckInternetWithDelayCallBack would stop this recheck without a compile error;
            // OnDisable cancels it if still pending.
            Invoke("CheckInternetWithDelayCallBack", 0.4f);
        }
    }

    /// <summary>
    /// Runs once per scheduled recheck. Online resends the request; offline shows the no-internet
    /// popup again and hides the loader, leaving the next retry to the user.
    /// </summary>
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipantsForPC(MatchID, PlayerDisplayID);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    #endregion

    #region Utility / Player State Checks

    /// <summary>
    /// Looks up the current user in the cached participant list by player_id. A missing list or
    /// missing entry returns false, and both "checked_in" and "late" count as checked in.
    /// </summary>
    bool IsUserAlreadyCheckedIn(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants
            .Find(x => x.player_id == myUserId);

        return me != null &&
               (me.ready_status == "checked_in" || me.ready_status == "late");
    }

    /// <summary>
    /// Reads game_play_status rather than ready_status; "incompleted" and "disqualified" both
    /// count, and no list or no matching entry gives false.
    /// </summary>
    bool IsUserStatusDisqualified(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants
            .Find(x => x.player_id == myUserId);

        return me != null &&
               (me.game_play_status == "incompleted" ||
                me.game_play_status == "disqualified");
    }

    /// <summary>
    /// True only for the exact status "completed"; like the other checks, it depends on an earlier
    /// successful request having filled GameData.
    /// </summary>
    bool IsUserStatusCompleted(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants
            .Find(x => x.player_id == myUserId);

        return me != null &&
               me.game_play_status == "completed";
    }

    #endregion

    #region Cleanup

    /// <summary>
    /// Stops any pending delayed internet check and clears both shared UiManager retry slots, so
    /// popup buttons no longer reach this object; it clears whatever is in those slots at that
    /// moment.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }

    /// <summary>
    /// Instance is cleared only when it points to this object, so a duplicate destroyed in Awake
    /// does not reset the surviving singleton.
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
