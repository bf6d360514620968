/*
 * Restores a player into a running tournament as a coroutine. It turns on the loading indicators,
 * waits for the participants-listing API, waits for the cars to load, then finds the signed-in
 * user's entry in the V2 participant data and copies the track and lap count into the session.
 * Every failure step invokes onFailure, hides the loading screen and rejoin bar, and stops.
 * Non-spectators then start a coroutine on host that waits 8 seconds and connects through
 * PhotonLobbyManager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public static class TournamentRejoinService
{
    /// <summary>
    /// host is needed because a static class cannot run coroutines itself, so the delayed connect
    /// coroutine is started on it and stops if host is destroyed.
    /// </summary>
    public static IEnumerator RejoinFlow(MonoBehaviour host, System.Action onSuccess = null, System.Action onFailure = null)
    {
        GameSessionManager.Instance.isLoadingTextOn = true;
        UiManager.Instance.SetRejoinLoadingBar(true);
        Debug.Log("Rejoin Check-In Flow Started");

        // These flags are captured by the callback lambda; the coroutine only moves past the
        // WaitUntil once the callback has set apiFinished.
        bool apiFinished = false;
        bool apiSuccess = false;

        if (GetParticipantsListAPIController.Instance != null)
        {
            GetParticipantsListAPIController.Instance.APIforGetParticipantsListing((success) =>
            {
                apiSuccess = success;
                apiFinished = true;
            }, true, true);
        }
        else
        {
            Debug.LogError("GetParticipantsListAPIController Instance is missing!");
            onFailure?.Invoke();
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetRejoinLoadingBar(false);
            yield break;
        }

        yield return new WaitUntil(() => apiFinished);

        if (!apiSuccess)
        {
            Debug.LogError("Rejoin Flow Stopped: Participant list API download failed.");
            onFailure?.Invoke();
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetRejoinLoadingBar(false);
            yield break;
        }

        Debug.Log("Participant Data Restored successfully. Moving to load cars...");

        bool loadSuccess = false;
        bool loadFailed = false;

        // Yielding on the nested coroutine makes the flow resume only after car loading ends, and
        // the two flags record which callback ran.
        yield return MainUtility_Script.Instance.RefreshParticipantsAndLoadCars(
            onSuccess: () => { Debug.Log("Rejoin Cars Loaded Successfully"); loadSuccess = true; },
            onFailure: () => { Debug.LogError("Rejoin Car Loading Failed"); loadFailed = true; }
        );

        // If neither callback fired, loadSuccess stays false, so that run also counts as a
        // failure.
        if (loadFailed || !loadSuccess)
        {
            Debug.LogError("Rejoin Flow Stopped during vehicle assembly");
            onFailure?.Invoke();
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetRejoinLoadingBar(false);
            yield break;
        }

        Debug.Log("Rejoin Cars Ready");

        var participantData = GameData.Instance.getParticipantDetailsV2?.data;
        if (participantData == null || participantData.participants == null)
        {
            Debug.LogError("Rejoin Error: Deserialized V2 context data parameters are NULL");
            onFailure?.Invoke();
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetRejoinLoadingBar(false);
            yield break;
        }

        // A linear scan where the first participant whose player_id equals the session user ID
        // wins. If there is no match, the rejoin fails.
        var activeUserId = GameSessionManager.Instance.userID;
        GameData.GetParticipantList thisPlayerEntry = null;

        for (int i = 0; i < participantData.participants.Count; i++)
        {
            if (participantData.participants[i].player_id == activeUserId)
            {
                thisPlayerEntry = participantData.participants[i];
                break;
            }
        }

        if (thisPlayerEntry == null)
        {
            Debug.LogError("Rejoin Player Not Found in active participant response entries");
            onFailure?.Invoke();
            UiManager.Instance.SetLoadingScreen(false);
            UiManager.Instance.SetRejoinLoadingBar(false);
            yield break;
        }

        GameSessionManager.Instance.track = participantData.track_name;
        // no_of_laps is nullable; an empty value gives 1 lap, as at check-in.
        GameSessionManager.Instance.lapCount = participantData.no_of_laps ?? 1;

        // Spectators skip the connect step entirely but still reach onSuccess.
        if (!GameSessionManager.Instance.isSpectator)
        {
            if (GetParticipantsAPI.Instance != null)
            {
                // The connect delay starts inside the callback whatever the result, so a failed
                // second participants call still leads to a connection attempt.
                GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (success) =>
                {
                    Debug.Log($"[Rejoin] Participants API finished. Result: {success}. Starting connection delay sequence...");
                    host.StartCoroutine(StartPhotonConnectDelay());
                }, false);
            }
            else
            {
                host.StartCoroutine(StartPhotonConnectDelay());
            }
        }

        // This runs as soon as the second API call is issued, without waiting for its callback or
        // for the 8-second connect.
        onSuccess?.Invoke();
    }

    /// <summary>
    /// WaitForSeconds uses scaled game time. After the wait, it looks up the first
    /// PhotonLobbyManager in the scene and calls Connect, or logs an error if none is found.
    /// </summary>
    private static IEnumerator StartPhotonConnectDelay()
    {
        yield return new WaitForSeconds(8f);
        PhotonLobbyManager lobbyManager = UnityEngine.Object.FindAnyObjectByType<PhotonLobbyManager>();
        if (lobbyManager != null)
        {
            lobbyManager.Connect();
        }
        else
        {
            Debug.LogError("PhotonLobbyManager not found");
        }
    }
}
