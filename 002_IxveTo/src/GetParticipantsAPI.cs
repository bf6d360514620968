/*
 * Loads the participant list for a match, records its match and stage ids in the session and
 * downloads participant avatars. Control then goes either to a caller's callback or to the lobby
 * flow. APIforGetParticipants stores the match id, callback and ExecuteLines in fields so every
 * retry handler can re-send with the same arguments. Once the avatars arrive,
 * OnAvatarsDownloadedSuccessfully picks a path by game mode and by those fields. HandleLobbyLogic
 * then sets the track and laps, starts the match timer and, based on the player's own participant
 * entry, rejects the player, connects to Photon or shows the participant list. Failures show the
 * connection timeout popup.
 */
using System;
using System.Collections.Generic;
using IxveTo;
using Best.HTTP;
using Newtonsoft.Json.Linq;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static GameData;

public class GetParticipantsAPI : BaseApiManager
{
    private const string TAG = "[GetParticipantsAPI]";

    public static GetParticipantsAPI Instance { get; private set; }

    /// <summary>
    /// Relative path; the match id is appended after a slash and the result is passed to GetApiUrl
    /// with "v1/".
    /// </summary>
    string getParticipantListURL = "gameplay/listing-participants";
    /// <summary>
    /// The last match id requested, reused by every retry handler.
    /// </summary>
    private string MatchID;

    public PhotonLobbyManager photonLobbyManager;

    public GameObject participantListingScreen;
    
    public MainUtility mainUtility;

    /// <summary>
    /// Caller's completion callback. It receives true after avatars download on the callback paths,
    /// and false on a send exception, an HTTP or request failure, or a non-success response code;
    /// an avatar download failure shows the popup without calling it.
    /// </summary>
    private Action<bool> currentCallback;
    /// <summary>
    /// With a callback set, true makes the lobby logic run after the callback, while false runs the
    /// callback alone. Time trial and hot lap modes never reach the lobby logic.
    /// </summary>
    public bool ExecuteLines;

    /// <summary>
    /// The first instance keeps Instance; later ones destroy their GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject); // ✅ Removes duplicate instances
        }
    }
    protected override void Start()
    {
        base.Start();
    }

    /// <summary>
    /// Example: APIforGetParticipants("m1", cb, true) stores all three values, then requests the
    /// participants path with "/m1" appended. While offline nothing is sent, and cb is not called
    /// until a retry gets through.
    /// </summary>
    public void APIforGetParticipants(string matchID, Action<bool> onComplete = null, bool executeLines = false )
    {
        Debug.Log($"[GetParticipantsAPI] APIforGetParticipants() called. MatchID: {matchID}");

        MatchID = matchID;
        currentCallback = onComplete;
        ExecuteLines = executeLines;

        if (!UiManager.Instance.IsInternetAvailable())
        {
            Debug.LogWarning($"[GetParticipantsAPI] ❌ No Internet");

            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.noInternetConnectAction = NoInternetConnectCallBack;
            return;
        }

        try
        {
            string url = GetApiUrl("v1/", getParticipantListURL + "/" + MatchID);

            // A GET with the library cache disabled and no-cache headers, so repeated calls for
            // the same match fetch current statuses and not a cached copy.
            HTTPRequest request = new HTTPRequest(new Uri(url), HTTPMethods.Get, ResponseForAPIforGetParticipants);

            request.DownloadSettings.DisableCache = true;
            request.SetHeader("Cache-Control", "no-cache, no-store, must-revalidate");
            request.SetHeader("Pragma", "no-cache");
            request.SetHeader("Expires", "0");

            // Send the request
            request.Send();
        }
        catch (Exception ex)
        {
            // A synchronous exception hides the loading screen and reports false to the callback;
            // no popup is shown.
            Debug.LogError($"{TAG} ❌ Exception: {ex}");

            UiManager.Instance.SetLoadingScreen(false);
            currentCallback?.Invoke(false);
        }
    }
    private void ResponseForAPIforGetParticipants(HTTPRequest request, HTTPResponse response)
    {
        switch (request.State)
        {
            case HTTPRequestStates.Finished:
                // A finished request with a non-success HTTP status reports false and shows the
                // retry popup.
                if (!response.IsSuccess)
                {
                    Debug.LogWarning($"{TAG} ❌ HTTP Failed: {response.StatusCode}");
                    UiManager.Instance.SetLoadingScreen(false);
                    currentCallback?.Invoke(false);
                    HandleNoResponse();
                    return;
                }

                // Success requires response_code to equal APIResponseCode.SUCCESS; a missing key
                // reads as null and goes to the error branch.
                JObject data = JObject.Parse(response.DataAsText);
                string responseCode = data["response_code"]?.ToString();
    
                if (responseCode == APIResponseCode.SUCCESS)
                {
                    Debug.Log("[GetParticipantsAPI] 🎉 SUCCESS. Data Received " + response.DataAsText + " ");

                    // The parsed details replace GameData's copy, and the session's match and
                    // stage ids are taken from the server's answer, not from the id that was
                    // requested.
                    GameData.Instance.getParticipantDetails = data.ToObject<GameData.GetParticipantDetails>();
                    var match = GameData.Instance.getParticipantDetails.data;                    

                    GameSessionManager.Instance.matchID = match.match_id;
                    GameSessionManager.Instance.stageID = match.stage_id;

                    // The avatar download finishes later through one of the two lambdas. The
                    // return skips the loading-screen hide below on this path. If the download
                    // fails, only the popup is shown.
                    if (match.participants != null && match.participants.Count > 0)
                    {
                        Debug.Log("[GetParticipantsAPI] ⬇ Starting avatar download...");

                        GameSessionManager.Instance.DownloadAvatars(
                            match.participants,
                            () =>
                            {
                                Debug.Log("[GetParticipantsAPI] ✅ All avatars downloaded");
                                OnAvatarsDownloadedSuccessfully(match);
                            },
                            () =>
                            {
                                Debug.LogError("[GetParticipantsAPI] ❌ Avatar download failed");
                                HandleNoResponse();                                
                            }
                        );
                        return;
                    }
                }
                else
                {
                    // API error: the timeout popup is shown, and the callback receives false when
                    // one is set.
                    Debug.LogWarning($"[GetParticipantsAPI] ⚠ API Error: {responseCode}");
                    HandleNoResponse();
                    if (currentCallback != null)
                    {                      
                        currentCallback?.Invoke(false);
                    }
                    else { 
                        HandleNoResponse();   
                    }
                }

                // Reached after an API error or when the participant list is null or empty. With
                // an empty list, neither the callback nor the lobby logic runs; only the loading
                // screen is hidden.
                UiManager.Instance.SetLoadingScreen(false);
                break;

            case HTTPRequestStates.Error:
            case HTTPRequestStates.Aborted:
            case HTTPRequestStates.ConnectionTimedOut:
            case HTTPRequestStates.TimedOut:
                // All four failure states share one path: the popup is shown, plus false to the
                // callback when one is set.
                Debug.LogError($"[GetParticipantsAPI] ❌ Request Error or Timeout");
                HandleNoResponse();
                if (currentCallback != null)
                {
                    currentCallback?.Invoke(false);
                }
                else
                {
                    HandleNoResponse();
                }
                break;
        }
    }

    /// <summary>
    /// With avatars downloaded, the order is as follows. Time trial or hot lap sets the track and
    /// laps, reports true and stops. Otherwise, a callback with ExecuteLines false reports true and
    /// stops. A callback with ExecuteLines true reports true and continues to the lobby logic. No
    /// callback goes straight to the lobby logic.
    /// </summary>
    private void OnAvatarsDownloadedSuccessfully(GameData.MatchData match)
    {
        bool isTimeTrial =
            GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial ||
            GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap;

        if (isTimeTrial)
        {
            Debug.Log("[GetParticipantsAPI] ⏱ Time Trial Mode → Skip Lobby");
            GameSessionManager.Instance.track = match.track_name;
            GameSessionManager.Instance.lapCount = match.no_of_laps;
            // ✅ Safe callback execution
            currentCallback?.Invoke(true);
            return;
        }

        if (currentCallback != null && ExecuteLines == false)
        {
            Debug.Log("[GetParticipantsAPI] 🔁 Refresh callback mode");
            currentCallback.Invoke(true);
            return;
        }
        else if (currentCallback != null && ExecuteLines == true)
        {
            Debug.Log("[GetParticipantsAPI] ▶ ExecuteLines TRUE");
            currentCallback.Invoke(true);
        }

        HandleLobbyLogic();
    }

    /// <summary>
    /// Needs photonLobbyManager; without it nothing in this method runs, not even the track and lap
    /// setup.
    /// </summary>
    private void HandleLobbyLogic()
    {
        if (photonLobbyManager == null)
            return;

        var match = GameData.Instance.getParticipantDetails.data;

        Debug.Log("AfterGetParticipantListSuzzess");

        GameSessionManager.Instance.track = match.track_name;
        GameSessionManager.Instance.lapCount = match.no_of_laps;

        // The timer receives the start time, the server's current time, the countdown start and
        // the check-in buffer exactly as given in the response.
        MatchTimerManager.Instance.Initialize(
            match.start_at,
            match.current_time,
            match.countdown_start_at, match.check_in_buffer
        );

        // Checks run in order: disqualified, then completed, then checked in; a game_play_status
        // of "incompleted" also counts as disqualified. In offline mode the reason is saved under
        // "InOfflineModeFailed" before MainMenuScene loads.
        if (IsUserStatusDisqualified(GameSessionManager.Instance.userID))
        {
            photonLobbyManager.UserDisqualifiedOrCompletedCallBack("Cannot able to join match");
            if (GameSessionManager.Instance.isOfflineMode)
            {
                PlayerPrefs.SetString("InOfflineModeFailed", "UserDisqualified");
                SceneManager.LoadScene("MainMenuScene");
            }
            return;
        }
        if (IsUserStatusCompleted(GameSessionManager.Instance.userID))
        {
            photonLobbyManager.UserDisqualifiedOrCompletedCallBack("Cannot able to join completed match");
            if (GameSessionManager.Instance.isOfflineMode)
            {
                PlayerPrefs.SetString("InOfflineModeFailed", "MatchCompleted");
                SceneManager.LoadScene("MainMenuScene");
            }
            return;
        }

        // Checked-in or late players hide the participant list and connect to Photon. Anyone else,
        // including a player missing from the list, sees the list instead.
        if (IsUserAlreadyCheckedIn(GameSessionManager.Instance.userID))
        {
            Debug.Log("[GetParticipantsAPI] User checked-in → Connecting Photon...");
            if (participantListingScreen) participantListingScreen.SetActive(false);
            photonLobbyManager.Connect();
        }
        else
        {
            Debug.Log("[GetParticipantsAPI] User pending → Showing List");
            if (participantListingScreen) participantListingScreen.SetActive(true);
        }
        
    }

    /// <summary>
    /// Touches no downloading UI: it hides the loading screen, shows the timeout popup and points
    /// its retry at this class.
    /// </summary>
    private void HandleNoResponse()
    {
        UiManager.Instance.SetLoadingScreen(false);
        UiManager.Instance.SetConnectionTimeoutScreen(true, false);
        UiManager.Instance.connectionTimeoutRetryAction = ConnectionTimeoutRetryCallBack;
    }

    /// <summary>
    /// Retries reuse the stored MatchID, callback and ExecuteLines, so the original caller still
    /// gets the eventual result.
    /// </summary>
    public void ConnectionTimeoutRetryCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetConnectionTimeoutScreen(false, true);
            UiManager.Instance.SetConnectionTimeoutScreen(false, false);

            APIforGetParticipants(MatchID, currentCallback, ExecuteLines);
        }
        else
        {
            UiManager.Instance.SetConnectionTimeoutScreen(true, true);
        }
        
    }

    /// <summary>
    /// If still offline, the no-internet screen is swapped for the loading screen. After 0.4 s,
    /// CheckInternetWithDelayCallBack either re-sends the request or brings the no-internet screen
    /// back.
    /// </summary>
    public void NoInternetConnectCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipants(MatchID, currentCallback, ExecuteLines);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            UiManager.Instance.SetLoadingScreen(true);

            // Rechecks after 0.4 s and re-sends the request if the connection is back.
            Invoke(nameof(CheckInternetWithDelayCallBack), 0.4f);
        }
    }
    public void CheckInternetWithDelayCallBack()
    {
        if (UiManager.Instance.IsInternetAvailable())
        {
            UiManager.Instance.SetNoInternetScreen(false, true);
            APIforGetParticipants(MatchID, currentCallback, ExecuteLines);
        }
        else
        {
            UiManager.Instance.SetNoInternetScreen(true, true);
            UiManager.Instance.SetLoadingScreen(false);
        }
    }

    /// <summary>
    /// Each status helper returns false when the details, data or participant list is null, or when
    /// no entry matches; Find takes the first entry whose player_id matches.
    /// </summary>
    bool IsUserAlreadyCheckedIn(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myUserId);

        // Allow if checked-in OR late
        return me != null && (me.ready_status == "checked_in" || me.ready_status == "late");
    }
    bool IsUserStatusDisqualified(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myUserId);

        // "incompleted" and "disqualified" both count here, so either one blocks joining.
        return me != null && (me.game_play_status == "incompleted" || me.game_play_status == "disqualified");
    }

    bool IsUserStatusCompleted(string myUserId)
    {
        if (GameData.Instance.getParticipantDetails?.data?.participants == null)
            return false;

        var me = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myUserId);

        return me != null && (me.game_play_status == "completed");
    }

    /// <summary>
    /// Clearing currentCallback means a response arriving after disable, or a retry re-sent from
    /// the stored fields, reports to no caller. The pending delayed recheck and the UiManager retry
    /// actions are also removed.
    /// </summary>
    protected override void OnDisable()
    {
        base.OnDisable();

        CancelInvoke();

        currentCallback = null;

        if (UiManager.Instance != null)
        {
            UiManager.Instance.noInternetConnectAction = null;
            UiManager.Instance.connectionTimeoutRetryAction = null;
        }
    }
    /// <summary>
    /// Clears Instance only when it is this object, leaving any live instance untouched.
    /// </summary>
    protected override void OnDestroy()
    {
        base.OnDestroy();

        if (Instance == this)
        {
            Instance = null;
        }
    }

}
