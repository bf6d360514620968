/*
 * Takes the client from a Photon connection into a race room. Connect picks an app id from the
 * session's server settings. If the app id or the user id differs from the live connection, it
 * disconnects and reconnects through a coroutine; otherwise it joins the lobby or opens a new
 * connection. OnConnectedToMaster and OnJoinedLobby carry on into Smart Play, which refreshes
 * participant data through an API callback, reads the local player's statuses, and then rejoins
 * the saved room, joins or creates it, or leaves for the main menu. Join failures either raise a
 * multi-device block, which a flag and a redirect coroutine control, or lead to a delayed return
 * to the lobby.
 */
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PhotonLobbyManager : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// GetSelectedPhotonAppId returns this whenever the session does not supply a usable pun server
    /// value.
    /// </summary>
    private const string DEFAULT_APP_ID = "YOUR_PHOTON_APP_ID";

    [Header("Multi-Device Login Detection")]
    [SerializeField] private bool enableMultiDeviceDetection = true;

    public MainUtility_Script mainUtility;
    [SerializeField] private string gameVersion = "1.0";
    /// <summary>
    /// HandleMultiDeviceLoginBlock sets this. The end of the redirect routine or
    /// ResetMultiDeviceBlock clears it. While it is true, further block triggers are ignored.
    /// </summary>
    private bool isMultiDeviceBlocked = false;
    /// <summary>
    /// The running redirect coroutine is kept here so that a new block or a manual reset can stop
    /// it.
    /// </summary>
    private Coroutine multiDeviceRedirectCoroutine = null;

    private void Start()
    {
        // The longer timeouts are applied only when the current mode is GameMode.Offline; other
        // modes keep Photon's defaults.
        if (GameSessionManager.Instance.currentGameMode == GameMode.Offline)
        {
            // Both limits are in milliseconds, so 60000 is 60 s. runInBackground keeps the player
            // loop ticking while the app is unfocused, which lets Photon keep servicing the
            // connection.
            Application.runInBackground = true;
            PhotonNetwork.NetworkingClient.LoadBalancingPeer.DisconnectTimeout = 60000;
            PhotonNetwork.KeepAliveInBackground = 60000f;
            Debug.Log("✅ [PhotonLobby] Timeout limits increased to 60 seconds.");
        }
        if (BundlePrefabPool.Instance != null)
        {
            // Assigning the pool before any network instantiation makes PUN take prefabs from
            // BundlePrefabPool instead of Resources.
            PhotonNetwork.PrefabPool = BundlePrefabPool.Instance;
            Debug.Log("✅ [Lobby] PrefabPool assigned successfully.");
        }
        else
        {
            Debug.LogWarning("❌ [Lobby] BundlePrefabPool Instance is null! Make sure it's in the scene.");
        }
    }

    public override void OnJoinedRoom()
    {
        Debug.Log("Joined: " + PhotonNetwork.CurrentRoom.Name);

        // TryRejoinByName reads this saved name later, and OnClick_Popup_No deletes it.
        PlayerPrefs.SetString("LastRoomName", PhotonNetwork.CurrentRoom.Name);

        // Pausing the queue holds incoming events and RPCs, so none are dispatched before the
        // track scene's objects exist. They are delivered once the flag is set back to true.
        PhotonNetwork.IsMessageQueueRunning = false;
        if (PhotonNetwork.InRoom && mainUtility != null)
        {
            // If mainUtility is unassigned, no scene loads and the client stays in the room with
            // the queue paused.
            mainUtility.LoadTrackScene();
        }
    }

    public override void OnLeftRoom()
    {
        // Restored on leaving, so the next room again loads the master client's scene
        // automatically.
        PhotonNetwork.AutomaticallySyncScene = true;
        Debug.Log("Left Room.");
    }

    /// <summary>
    /// The checks run in a fixed order. An app id mismatch comes first, then the new app id is
    /// applied, then a user id mismatch is checked, then AuthValues is ensured, and only then does
    /// the method choose between lobby and a new connection.
    /// </summary>
    public void Connect()
    {
        Debug.Log("[Photon] Connect to master server...");

        string targetAppId = GetSelectedPhotonAppId();
        string currentAppId = PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime;
        string myNewID = GameSessionManager.Instance.userID;
        string currentPhotonUserID = "";

        if (PhotonNetwork.NetworkingClient != null)
        {
            currentPhotonUserID = PhotonNetwork.NetworkingClient.UserId;
        }

        Debug.Log($"[Photon] 🔍 Check -> New Flutter ID: {myNewID} | Active Photon ID: {currentPhotonUserID}");

        // The comparison ignores case, so "ABC" and "abc" count as the same id. AuthValues is set
        // before Disconnect so that the coroutine's ConnectUsingSettings logs in as the new user.
        if (PhotonNetwork.IsConnected && !string.Equals(currentAppId, targetAppId, StringComparison.OrdinalIgnoreCase))
        {
            Debug.LogWarning($"[Photon] App ID changed. Reconnecting with match App ID: {targetAppId}");
            PhotonNetwork.AuthValues = new Photon.Realtime.AuthenticationValues(myNewID);
            PhotonNetwork.Disconnect();
            // Returning here keeps the code below from joining a lobby on a connection that is
            // closing.
            StartCoroutine(ReconnectWithNewID());
            return;
        }

        // This is written before any new ConnectUsingSettings below, so that connection uses the
        // chosen app id.
        ApplyPhotonAppId(targetAppId);

        // An empty current user id is not treated as a mismatch, so a connection that never
        // carried a user id is kept.
        if (PhotonNetwork.IsConnected && !string.IsNullOrEmpty(currentPhotonUserID) && currentPhotonUserID != myNewID)
        {
            Debug.LogWarning($"[Photon] ⚠️ ID Mismatch! Connected as '{currentPhotonUserID}' but want '{myNewID}'. Disconnecting...");

            PhotonNetwork.AuthValues = new Photon.Realtime.AuthenticationValues(myNewID);
            PhotonNetwork.Disconnect();
            StartCoroutine(ReconnectWithNewID());
            return;
        }

        // A matching AuthValues object is left as it is. A missing or different one is replaced,
        // so a new connection logs in with the session's user id.
        if (PhotonNetwork.AuthValues == null || PhotonNetwork.AuthValues.UserId != myNewID)
        {
            PhotonNetwork.AuthValues = new Photon.Realtime.AuthenticationValues(myNewID);
        }

        if (PhotonNetwork.IsConnectedAndReady && PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.ConnectedToMasterServer)
        {
            Debug.Log("[Photon] Connected & Ready. Joining Lobby...");
            PhotonNetwork.JoinLobby();
        }
        else if (PhotonNetwork.InLobby)
        {
            Debug.Log("[Photon] Already in Lobby.");
            // Calling the callback by hand runs the same grace check and Smart Play path as a real
            // lobby join.
            OnJoinedLobby();
        }
        else
        {
            Debug.Log("[Photon] Establishing New Connection...");
            PhotonNetwork.GameVersion = gameVersion;
            // Fresh connections here and in ReconnectWithNewID both pin the region to "asia".
            PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "asia";
            PhotonNetwork.ConnectUsingSettings();
        }
    }

    private IEnumerator ReconnectWithNewID()
    {
        // Disconnect completes asynchronously. WaitUntil checks once per frame, so connecting
        // starts only after the client reports that it is disconnected.
        yield return new WaitUntil(() => !PhotonNetwork.IsConnected);

        Debug.Log("[Photon] Disconnected complete. Connecting now with NEW ID...");
        // The app id is read again instead of reusing Connect's value, so a change to the
        // session's server settings in the meantime is picked up.
        ApplyPhotonAppId(GetSelectedPhotonAppId());
        PhotonNetwork.GameVersion = gameVersion;
        PhotonNetwork.PhotonServerSettings.AppSettings.FixedRegion = "asia";
        PhotonNetwork.ConnectUsingSettings();
    }

    /// <summary>
    /// serverValue is used only when serverMode contains "pun" in any case and serverValue is not
    /// blank. For example, mode "PUN2" with value " abc " gives "abc", while mode "fusion" or a
    /// null session gives DEFAULT_APP_ID.
    /// </summary>
    private string GetSelectedPhotonAppId()
    {
        GameSessionManager session = GameSessionManager.Instance;
        string serverMode = session != null ? session.serverMode : null;
        string serverValue = session != null ? session.serverValue : null;

        if (!string.IsNullOrWhiteSpace(serverMode) &&
            serverMode.IndexOf("pun", StringComparison.OrdinalIgnoreCase) >= 0 &&
            !string.IsNullOrWhiteSpace(serverValue))
        {
            return serverValue.Trim();
        }

        return DEFAULT_APP_ID;
    }

    private void ApplyPhotonAppId(string appId)
    {
        PhotonNetwork.PhotonServerSettings.AppSettings.AppIdRealtime = appId;
        Debug.Log($"[Photon] Using App ID: {appId} | Server mode: {GameSessionManager.Instance?.serverMode ?? "<null>"}");
    }


    public override void OnConnectedToMaster()
    {
        Debug.Log("[PHOTON] Connected to master server...");
        // Every master connection, including the one from ReconnectWithNewID, goes on to the lobby
        // and so to OnJoinedLobby.
        PhotonNetwork.JoinLobby();
    }

    public override void OnJoinedLobby()
    {
        Debug.Log("[PHOTON] Joined Lobby.");

        // This is a one-shot flag. It is cleared here so that the next lobby join auto-starts
        // Smart Play again.
        if (GameSessionManager.Instance.isGraceDisconnect)
        {
            Debug.Log("User just quit the race (Graceful Disconnect). Staying in Lobby.");
            GameSessionManager.Instance.isGraceDisconnect = false;

            // Stay on the lobby scene; no auto-start after a graceful quit.
            return;
        }

        // If NOT graceful quit, run Smart Play (Rejoin / Fetch Race)
        Debug.Log("Auto-starting Smart Play...");
        OnClick_SmartPlay();
    }

    public void OnClick_SmartPlay()
    {
        Debug.Log("[SMART PLAY] Refreshing participant data before running Smart Play logic...");

        // ⭐ FORCE API REFRESH
        // This ensures GameData has the actual 'checked_in', 'completed', or 'live' status
        // BEFORE we try to connect or rejoin.
        GetParticipantsListAPIController.Instance.APIforGetParticipantsListing((success) =>
        {
            // On failure nothing else runs, and the client stays in the lobby with no room join.
            if (!success)
            {
                Debug.LogError("[SMART PLAY] Failed to fetch participant data. Aborting Smart Play.");
                return;
            }

            // Data is now FRESH. Proceed with the logic.
            RunSmartPlayLogic();

        }, false, true);
    }

    // ⭐ EXTRACTED LOGIC (Runs only after Fresh Data is fetched)
    private void RunSmartPlayLogic()
    {
        // The match data is read from getParticipantDetailsV2, which the refresh above just filled.
        if (GameData.Instance == null || GameData.Instance.getParticipantDetailsV2.data == null || GameData.Instance.getParticipantDetailsV2.data.participants == null)
        {
            Debug.LogError("API Data missing or participants list is empty. Cannot determine Play logic.");
            return;
        }

        // Everything below reads the same data object: match status, room code, and the per-player
        // statuses.
        GameData.GetParticipantData m = GameData.Instance.getParticipantDetailsV2.data;

        string matchNo = m.match_id;
        string matchStatus = m.status;

        string myUserID = GameSessionManager.Instance.userID;
        string myReadyStatus = "";
        string gamePlayStatus = "";
        bool userFound = false;

        // The first entry whose player_id matches wins. If there is none, both statuses stay as
        // empty strings, which pass the block checks and fall through to JoinNewGame as a pending
        // player.
        foreach (var p in m.participants)
        {
            Debug.Log("Other Participant : " + p.player_id);
            Debug.Log("My ID : " + myUserID);

            if (p.player_id == myUserID)
            {
                myReadyStatus = p.ready_status;
                gamePlayStatus = p.game_play_status;
                userFound = true;
                break;
            }
        }

        if (!userFound)
        {
            Debug.LogWarning($"User {myUserID} not found in this match participant list.");
        }

        Debug.Log($"[SMART PLAY] Match: {matchNo} | PlayStatus: {gamePlayStatus} | ReadyStatus: {myReadyStatus}");

        // The block checks come before the ready-status branch, so a blocked player never joins a
        // room. Outside offline mode the method just returns and the client stays in the lobby.
        if (gamePlayStatus == "incompleted" || gamePlayStatus == "disqualified")
        {
            Debug.LogWarning("User blocked: Status is 'incompleted' or 'disqualified'");
            if (GameSessionManager.Instance.isOfflineMode)
            {
                // The reason is stored in PlayerPrefs before the scene change, so it survives the
                // load.
                PlayerPrefs.SetString("InOfflineModeFailed", "UserDisqualified");
                SceneManager.LoadScene("MainMenuScene");
            }
            return;
        }
        else if (gamePlayStatus == "completed")
        {
            Debug.LogWarning("User blocked: Status is 'completed'");
            if (GameSessionManager.Instance.isOfflineMode)
            {
                PlayerPrefs.SetString("InOfflineModeFailed", "MatchCompleted");
                SceneManager.LoadScene("MainMenuScene");
            }
            return;
        }

        Debug.Log("Ready Status : " + myReadyStatus);
        Debug.Log("Game Status : " + gamePlayStatus);

        // Only checked_in or late players whose game_play_status is "started" try a rejoin. Every
        // other case joins or creates the room.
        if (myReadyStatus == "checked_in" || myReadyStatus == "late")
        {
            Debug.Log("User is Checked-In. Loading Assets then Rejoining...");

            // ⭐⭐ CHECK GAME PLAY STATUS HERE ⭐⭐
            if (gamePlayStatus == "started")
            {
                AttemptRejoinLoop(matchStatus);
            }
            else
            {
                JoinNewGame();
            }
        }
        else
        {
            // --- SCENARIO: USER IS PENDING ---
            Debug.Log("User is Pending. Joining Lobby UI...");
            JoinNewGame();
        }
    }

    /// <summary>
    /// This makes a single attempt, and only when mainUtility is assigned; with it null, nothing
    /// happens.
    /// </summary>
    private void AttemptRejoinLoop(string matchStatus)
    {

        if (mainUtility != null)
        {
            Debug.Log("✅ [Rejoin] Assets Loaded. Joining Photon...");
            AttemptRejoinLogic(matchStatus);
        }
    }

    IEnumerator AutoRetryRejoinRoutine(string matchStatus)
    {
        // Waits three seconds, then makes one more attempt through AttemptRejoinLoop.
        yield return new WaitForSeconds(3);
        AttemptRejoinLoop(matchStatus);
    }

    void AttemptRejoinLogic(string matchStatus)
    {
        // Only use the raw Room ID string.
        string targetRoomName = GameData.Instance.getParticipantDetailsV2.data.room_code;
        bool rejoinInitiated = false;

        if (!string.IsNullOrEmpty(targetRoomName))
        {
            Debug.Log($"User attempting rejoin...");
            // A true result only means the request was sent. A refusal by the server arrives later
            // in OnJoinRoomFailed.
            rejoinInitiated = PhotonNetwork.RejoinRoom(targetRoomName);
        }

        // An empty room_code also lands here, because rejoinInitiated stays false.
        if (!rejoinInitiated)
        {
            Debug.LogWarning("Rejoin failed locally (TTL expired or first time?).");

            if (matchStatus == "live")
            {
                // If match is LIVE and Rejoin Failed -> We are a Late Joiner.
                JoinNewGame();
            }
            else // matchStatus == "scheduled"
            {
                // If match is scheduled, join normally.
                Debug.Log("Match is Scheduled. Switching to Normal Join.");
                JoinNewGame();
            }
        }
    }

    // --- Manual Button Callbacks ---
    public void OnClick_Popup_Yes()
    {
        AttemptRejoin();
    }

    public void OnClick_Popup_No()
    {
        // With the saved name gone, a later TryRejoinByName falls back to JoinNewGame.
        PlayerPrefs.DeleteKey("LastRoomName");
        PhotonNetwork.LeaveRoom();
    }

    /// <summary>
    /// JoinOrCreateRoom joins room_code if that room exists and otherwise creates it. The options
    /// below take effect only in the create case.
    /// </summary>
    void JoinNewGame()
    {
        string targetRoom = GameData.Instance.getParticipantDetailsV2.data.room_code;
        RoomOptions options = new RoomOptions();
        options.MaxPlayers = 20;
        options.IsVisible = true;
        options.IsOpen = true;
        // Publishing user ids lets other clients see each player's UserId, which is the id Connect
        // places in AuthValues.
        options.PublishUserId = true;

        Debug.Log("Match Timer : " + GameData.Instance.getParticipantDetailsV2.data.lap_time_limit);

        // A null limit becomes 1200 s; a value of 0 or below is then replaced by 3600 s below.
        // A missing lap count reads as 0.
        int lapTimeLimit = GameData.Instance.getParticipantDetailsV2.data.lap_time_limit ?? 1200;
        int numberOfLaps = GameData.Instance.getParticipantDetailsV2.data.no_of_laps.GetValueOrDefault();


        // Logic: If lapTime is missing (null), use 1200s; if it is 0 or less, use 3600s.
        // Otherwise, use the API Value.
        int effectiveMatchDuration = (lapTimeLimit <= 0) ? 3600 : lapTimeLimit;

        Debug.Log("lapTimeLimit : " + lapTimeLimit);

        // The value is in milliseconds: 300000 keeps an empty room alive for five minutes.
        options.EmptyRoomTtl = 300000;

        // Player slot is kept for the whole match duration.
        options.PlayerTtl = effectiveMatchDuration * 1000;

        PhotonNetwork.JoinOrCreateRoom(targetRoom, options, TypedLobby.Default);
    }

    void AttemptRejoin()
    {
        // If in 'Disconnected' state locally, try Reconnect & Rejoin
        if (PhotonNetwork.NetworkClientState == ClientState.Disconnected)
        {

            // ReconnectAndRejoin relies on the previous session's data. When it returns false, the
            // by-name rejoin is tried instead.
            if (!PhotonNetwork.ReconnectAndRejoin())
            {
                TryRejoinByName();
            }
        }
        else
        {
            TryRejoinByName();
        }
    }

    void TryRejoinByName()
    {
        // A missing key reads as an empty string, which sends the client to JoinNewGame.
        string lastRoom = PlayerPrefs.GetString("LastRoomName", "");
        if (!string.IsNullOrEmpty(lastRoom))
        {
            PhotonNetwork.RejoinRoom(lastRoom);
        }
        else
        {
            JoinNewGame();
        }
    }

    // --- Error Handling ---
    public override void OnJoinRoomFailed(short returnCode, string message)
    {
        Debug.Log($"Join Failed: {returnCode} - {message}");

        // The rejoin bar is hidden first, on every failure path.
        UiManager.Instance.SetRejoinLoadingBar(false);



        // ⭐ CHECK FOR MULTI-DEVICE LOGIN CONFLICT
        if (enableMultiDeviceDetection && IsMultiDeviceLoginError(returnCode, message))
        {
            Debug.LogWarning($"🚨 [MultiDevice] Detected multi-device login conflict! Error: {returnCode} - {message}");
            HandleMultiDeviceLoginBlock();
            return;
        }

        // Handle other errors
        if (GameSessionManager.Instance.isOfflineMode)
        {
            // Only these two codes record a reason. When multi-device detection is on, 32746 has
            // already been handled above, so here it arrives only with detection off. Every other
            // failure still returns to the lobby.
            if (returnCode == 32746 || returnCode == 32758)
            {
                Debug.Log("RoomJoinedFailed");
                PlayerPrefs.SetString("InOfflineModeFailed", "FailedToJoinRoom");
            }
        }

        // Invoke resolves ReturnToLobby by name after 3 s, so renaming the method without updating
        // this string stops the call.
        Invoke("ReturnToLobby", 3);
    }

    public void ReturnToLobby()
    {
        // When CommunicationManager reports isCommunicate, the app is quit instead of loading the
        // main menu.
        if(CommunicationManager.Instance.isCommunicate)
        {
            CommunicationManager.Instance.QuitApplication("QuitApplication");
        } else { 
        GameSessionManager.Instance.returnToSourceScreen = true;
        SceneManager.LoadScene("MainMenuScene");
        }
    }

    public void UserDisqualifiedOrCompletedCallBack(string message)
    {
        // The message argument is not used. EmptyStatusText is invoked by name 2.5 s later to hide
        // the loading screen.
        Invoke("EmptyStatusText", 2.5f);
    }

    public void EmptyStatusText()
    {
        UiManager.Instance.SetLoadingScreen(false);
    }

    // ============ MULTI-DEVICE LOGIN DETECTION METHODS ============
    /// <summary>
    /// Check if the error is a multi-device login error (ErrorCode 32746 or 32766)
    /// </summary>
    private bool IsMultiDeviceLoginError(short returnCode, string message)
    {
        // Besides answering, this stores a readable message on GameSessionManager as a side
        // effect. That message is in place before HandleMultiDeviceLoginBlock opens the popup.
        if (returnCode == 32746 ||
            returnCode == 32766)
        {
            // ⭐ Store the detailed error message based on the error code
            if (GameSessionManager.Instance != null)
            {
                string detailedMessage = MultiDeviceLoginErrorData.GetUserFriendlyErrorMessage(returnCode, message);
                GameSessionManager.Instance.multiDeviceLoginErrorMessage = detailedMessage;
                Debug.Log($"[MultiDevice] Stored error message: {detailedMessage}");
            }
            return true;
        }

        return false;
    }

    /// <summary>
    /// Handle multi-device login by blocking access and disconnecting
    /// </summary>
    private void HandleMultiDeviceLoginBlock()
    {
        // This guard is what makes repeated failures during one block show a single popup and
        // start a single redirect.
        if (isMultiDeviceBlocked)
        {
            Debug.LogWarning("[MultiDevice] Already handling multi-device block, ignoring duplicate trigger.");
            return;
        }

        isMultiDeviceBlocked = true;

        // Stop any existing redirect coroutine
        if (multiDeviceRedirectCoroutine != null)
        {
            StopCoroutine(multiDeviceRedirectCoroutine);
        }

        // Show popup immediately, then start redirect coroutine with delay
        ShowMultiDeviceLoginPopup();
        // The popup opens at once, and the coroutine then holds it on screen for 5 s before
        // redirecting.
        multiDeviceRedirectCoroutine = StartCoroutine(MultiDeviceRedirectRoutine());
    }

    /// <summary>
    /// Display the multi-device login popup (scenario event)
    /// </summary>
    private void ShowMultiDeviceLoginPopup()
    {
        Debug.Log("[MultiDevice] Showing multi-device login popup...");

        // Use NavigationDirector to open the popup
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.OpenPopup(NavigationDirector.UIPopup.multiDeviceLoginPopup);
        }
        else
        {
            Debug.LogError("[MultiDevice] NavigationDirector.Instance is null! Cannot show popup.");
        }
    }

    /// <summary>
    /// Routine that redirects to Dashboard after showing error message
    /// </summary>
    private IEnumerator MultiDeviceRedirectRoutine()
    {
        Debug.Log("[MultiDevice] Waiting 5 seconds before redirect...");

        // Wait 5 seconds to show the error message
        yield return new WaitForSeconds(5f);

        Debug.Log("[MultiDevice] Redirecting to dashboard...");

        // Disconnect from Photon if connected
        if (PhotonNetwork.IsConnected)
        {
            Debug.Log("[MultiDevice] Disconnecting from Photon...");
            // The client disconnects before navigation, so the dashboard is shown with no live
            // Photon session.
            PhotonNetwork.Disconnect();
        }

        // Navigate to dashboard and close popup
        if (NavigationDirector.Instance != null)
        {
            NavigationDirector.Instance.ClearHistoryAndPush(NavigationDirector.UIScreen.dashBoardScreen);
            NavigationDirector.Instance.ClosePopup(NavigationDirector.UIPopup.multiDeviceLoginPopup);
        }

        // Wait a bit before resetting the flag (allow cleanup)
        yield return new WaitForSeconds(2f);

        // The extra 2 s keep the flag set, so any failure arriving during the screen change is
        // ignored.
        isMultiDeviceBlocked = false;
        Debug.Log("[MultiDevice] Redirect complete. Multi-device block reset.");
    }

    /// <summary>
    /// Public method to check multi-device block status
    /// </summary>
    public bool IsMultiDeviceBlocked()
    {
        return isMultiDeviceBlocked;
    }

    /// <summary>
    /// Public method to manually reset multi-device block
    /// </summary>
    public void ResetMultiDeviceBlock()
    {
        // The coroutine is stopped and its handle cleared as well, so no delayed reset can run
        // after this call.
        isMultiDeviceBlocked = false;
        if (multiDeviceRedirectCoroutine != null)
        {
            StopCoroutine(multiDeviceRedirectCoroutine);
            multiDeviceRedirectCoroutine = null;
        }
        Debug.Log("[MultiDevice] Multi-device block flag reset.");
    }
}
