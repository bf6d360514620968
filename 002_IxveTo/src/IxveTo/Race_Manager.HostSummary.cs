/*
 * Builds the end-of-race result payload for a Photon room, sends it, and drives the finish screens
 * for training, single-player and stage-based races. On the master client, per-player progress
 * held in hostLiveStorage is matched against the participant list from GameData.
 * CheckAndSendHostSummary decides when every racer still in the room has reported match_end.
 * Host_SendFinalSummary then classifies, sorts and ranks everyone and hands the payload to
 * HostFinalResultUpdateAPI after a delay. The hostSummarySent flag and the room's ApiDataSent key
 * both stop a second build in that method. UpdateDebugPayload rebuilds the same list only for the
 * hostPayloadDebug field, and SendSinglePlayerHostSummary sends a one-entry payload built from
 * myLiveProgress.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Builds the same per-participant list as Host_SendFinalSummary but only stores it in
        /// hostPayloadDebug, so nothing is sent. It does not sort, and it keeps the result_position
        /// held in storage instead of recomputing ranks. Each item in the API participant list gets
        /// one entry, whether or not hostLiveStorage holds data for that player.
        /// </summary>
        void UpdateDebugPayload()
        {
            HostFinalSummaryPayload payload = new HostFinalSummaryPayload();

            // 1. Set Match ID
            if (GameSessionManager.Instance) payload.match_id = GameSessionManager.Instance.matchID;

            // 2. Set Main User ID (Only for Quick Race)
            if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
            {
                if (GameSessionManager.Instance) payload.user_id = GameSessionManager.Instance.userID;
            }
            else if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerRace)
            {
                if (GameSessionManager.Instance) payload.user_id = "";
            }
            if (GameData.Instance != null)
            {
                if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                {
                    var rules = GameData.Instance.getParticipantDetails?.data?.tournament_rules;
                    // The nullable flag is compared with true, so a null flag turns
                    // disqualification off, just as missing rules do.
                    bool eliminationRule = rules != null ? (rules.more_than_hundred_disqualify == true) : false;

                    // Iterate through EVERY person the API says should be here
                    foreach (var apiPlayer in GameData.Instance.getParticipantDetails.data.participants)
                    {
                        string uid = apiPlayer.player_id;
                        // Identity fields always come from the API entry, so even a player with no
                        // synced data is reported under the ID the API gave.
                        var participantEntry = new HostParticipantData();
                        participantEntry.user_id = uid;
                        participantEntry.team_id = apiPlayer.team_id;

                        // A player the API lists but who never synced progress falls to the else
                        // branch below, so a missing storage entry never drops them from the
                        // payload.
                        if (hostLiveStorage.ContainsKey(uid))
                        {
                            var data = hostLiveStorage[uid];

                            // Copy Data
                            participantEntry.damage_percentage = data.damage_percentage;
                            participantEntry.checkpoints_passed = data.checkpoints_passed;
                            participantEntry.result_position = data.result_position;
                            participantEntry.finish_time = data.finish_time;
                            participantEntry.total_time = data.total_time;
                            // Any fastest lap above 90000 is sent as 0. For example, 95000 becomes
                            // 0 while 62.5 passes through unchanged.
                            participantEntry.fastest_lap = data.fastest_lap > 90000f ? 0f : data.fastest_lap;
                            participantEntry.clean_race = data.clean_race;
                            participantEntry.penalties = data.penalties;
                            participantEntry.over_takes = data.over_takes;
                            // The penalty and lap lists are copied into new lists, so later edits
                            // to the stored lists do not change the payload's lists.
                            if (data.match_penalties != null) participantEntry.match_penalties = new List<MatchPenalty>(data.match_penalties);
                            if (data.lap_details != null) participantEntry.lap_details = new List<LapDetail>(data.lap_details);

                            // Determine Status
                            float penalty = data.penalties;

                            // Status is chosen in a fixed order. The penalty limit comes first, so
                            // a player who finished with penalties at or over the limit is still
                            // disqualified; then match_end; then whether the player is still
                            // active. rules is non-null whenever eliminationRule is true, and the
                            // limit falls back to 100 without a damage_per_hit value. For example,
                            // with the rule on, penalties of 100 disqualify while 99.5 does not.
                            if (eliminationRule && penalty >= (rules.damage_per_hit?.disqualification ?? 100))
                            {
                                Debug.Log($"[Host] Disqualifying {uid} due to Penalty: {penalty}%");
                                participantEntry.status = "disqualified";
                                participantEntry.total_time = "9999999999";
                            }

                            else if (data.match_end)
                            {
                                Debug.Log("[Host] User Completed the game");
                                participantEntry.status = "completed";
                            }
                            else
                            {
                                Debug.Log("[Host] User not completed the game");
                                // An unfinished player who is still active in the room is reported
                                // as incompleted. One who has left, or is flagged inactive, is
                                // disqualified.
                                bool isActive = IsPlayerActive(uid);
                                Debug.Log("isActive : " + isActive);
                                if (isActive)
                                    participantEntry.status = "incompleted";
                                else
                                    participantEntry.status = "disqualified";
                            }
                        }
                        else
                        {
                            // DATA IS MISSING!
                            Debug.LogWarning($"[Host] No Data for {uid}. Marking Disqualified.");
                            // The same activity test decides the status when no data exists,
                            // because an empty storage entry alone cannot tell a slow loader from
                            // a player who quit.
                            bool isActive = IsPlayerActive(uid);
                            Debug.Log("isActive : " + isActive);
                            // If they are in the game, mark as Incomplete (0%)
                            if (isActive)
                            {
                                // An active player with no synced data is sent with zero damage
                                // and zero checkpoints. Their total_time is the same fixed string
                                // used for disqualified entries.
                                participantEntry.status = "incompleted";
                                participantEntry.damage_percentage = 0;
                                participantEntry.checkpoints_passed = 0;
                                participantEntry.total_time = "9999999999";
                            }
                            // If they left the game (crashed/quit app) and synced nothing, mark as Disqualified
                            else
                            {
                                Debug.Log("Disqualified 3");
                                participantEntry.status = "disqualified";
                                participantEntry.total_time = "9999999999";
                            }
                        }

                        payload.participants.Add(participantEntry);
                    }
                }
            }

            // Store for Inspector
            hostPayloadDebug = payload;
        }

        // Sets 'hostSummarySent' to TRUE and executes logic
        public void CheckAndSendHostSummary(string excludedUserId = null)
        {
            // Only the master client runs the check, and only until a summary has gone out. It
            // never builds the payload itself; it calls Host_SendFinalSummary once every
            // waited-for racer reports match_end. excludedUserId drops one player from the wait
            // list even while their entry is still in PlayerList.
            Debug.Log("CheckAndSendHostSummary");
            if (!PhotonNetwork.IsMasterClient)
            {
                Debug.Log("[HostCheck] Exit: I am not the Master Client.");
                return;
            }

            if (hostSummarySent)
            {
                Debug.Log("[HostCheck] Exit: Summary has already been sent.");
                return;
            }

            Debug.Log("<color=cyan>[HostCheck] Start: Check For Host API Call Back</color>");

            // --- 1. Identify who we need data from ---
            var participantList = GameData.Instance.getParticipantDetails?.data?.participants;
            // With no participant list from the API there is nothing to compare against, so the
            // method returns without sending anything.
            if (participantList == null || participantList.Count == 0)
            {
                Debug.LogWarning("[HostCheck] Exit: GameData participants list is null or empty.");
                return;
            }

            Debug.Log($"[HostCheck] Total participants expected from API: {participantList.Count}");

            // Create a strict list of UserIDs currently inside the Photon Room
            HashSet<string> photonPlayerUserIds = new HashSet<string>();
            Debug.Log($"[HostCheck] Scanning Photon Room. Total Players: {PhotonNetwork.PlayerList.Length}");

            // The wait list holds only Photon players that have a UserId, are not the excluded
            // player, and have not set a true CleanQuit custom property. API participants outside
            // this set are skipped below, so a racer who left never blocks the summary.
            foreach (Player p in PhotonNetwork.PlayerList)
            {
                if (string.IsNullOrEmpty(p.UserId))
                {
                    Debug.Log($"[HostCheck] Ignoring Actor {p.ActorNumber}: No UserId found.");
                    continue;
                }

                // We should NOT wait for this player because they are quitting now
                if (excludedUserId != null && p.UserId == excludedUserId)
                {
                    Debug.Log($"[HostCheck] Ignoring {p.UserId}: This player is currently leaving.");
                    continue;
                }

                // The property value is cast to bool, so CleanQuit must be stored as a boolean.
                if (p.CustomProperties.TryGetValue("CleanQuit", out object isCleanQuit) && (bool)isCleanQuit)
                {
                    Debug.Log($"[HostCheck] Ignoring {p.UserId}: Player flagged CleanQuit.");
                    continue;
                }

                // The wait list is a HashSet, so the same UserId on several actors counts once.
                photonPlayerUserIds.Add(p.UserId);
                Debug.Log($"[HostCheck] Added to Wait List: {p.UserId} ({p.NickName})");
            }

            // --- 2. Check if those specific users have sent their score ---
            bool everyoneHasFinished = true;
            bool foundAtLeastOneRacerInRoom = false;

            // Participants are checked in API order. The loop stops at the first present racer who
            // has no stored data or has match_end false, because one such racer is enough to hold
            // the summary. For example, if racers A and B are present, A is done and B is missing
            // from hostLiveStorage, everyoneHasFinished becomes false and nothing is sent.
            foreach (var participant in participantList)
            {
                string expectedUserID = participant.player_id;

                // Only check data for people actually inside the Photon Room
                if (photonPlayerUserIds.Contains(expectedUserID))
                {
                    // This flag is set only when an API participant's ID is also on the Photon
                    // wait list.
                    foundAtLeastOneRacerInRoom = true;
                    Debug.Log($"[HostCheck] Validating Status for Racer: {participant.player_name} ({expectedUserID})");

                    if (hostLiveStorage.ContainsKey(expectedUserID))
                    {
                        bool isUserDone = hostLiveStorage[expectedUserID].match_end;
                        Debug.Log($"[HostCheck] Racer {participant.player_name} state in Storage: match_end = {isUserDone}");

                        if (isUserDone) continue;
                        else
                        {
                            everyoneHasFinished = false;
                            Debug.Log($"[HostCheck] RESULT: Still waiting for {participant.player_name}. Breaking loop.");
                            break;
                        }
                    }
                    else
                    {
                        everyoneHasFinished = false;
                        Debug.Log($"[HostCheck] RESULT: {participant.player_name} has no data in hostLiveStorage yet. Breaking loop.");
                        break;
                    }
                }
            }

            Debug.Log($"[HostCheck] Summary: everyoneHasFinished={everyoneHasFinished}, foundAtLeastOneRacerInRoom={foundAtLeastOneRacerInRoom}");

            // --- 3. Trigger Only If Everyone Present Finished ---
            if (everyoneHasFinished && foundAtLeastOneRacerInRoom)
            {
                // Both flags are needed, because everyoneHasFinished starts true. A room where no
                // API participant is present would otherwise count as finished and send a summary.
                Debug.Log("<color=green>[HostCheck] SUCCESS: All active racers finished. Calling Host_SendFinalSummary().</color>");
                Host_SendFinalSummary(false);
            }
            else if (!foundAtLeastOneRacerInRoom)
            {
                Debug.Log("<color=orange>[HostCheck] ABORT: Only Spectators found in room. No racers to wait for yet.</color>");
            }
            else
            {
                Debug.Log("<color=yellow>[HostCheck] HOLD: Some racers are still driving or loading.</color>");
            }
        }

        /// <summary>
        /// Builds the final leaderboard from hostLiveStorage and the API participant list, stores
        /// it for the Inspector, and schedules its upload through a coroutine.
        /// </summary>
        public void Host_SendFinalSummary(bool saveBackupFile = false)
        {
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // If the room properties already contain ApiDataSent, the local flag is set and
            // nothing is built, whatever this client's own hostSummarySent was.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent"))
            {
                hostSummarySent = true;
                return;
            }
            Debug.Log("Host Send Final Summary");
            if (hostSummarySent) return;
            // The flag is set before any work, so a repeat call, for example from
            // CheckAndSendHostSummary, returns at the check above instead of scheduling a second
            // upload.
            hostSummarySent = true;

            Debug.Log("============== [HOST FINAL SUMMARY START] ==============");
            var payload = new HostFinalSummaryPayload();

            if (payload.participants == null)
                payload.participants = new List<HostParticipantData>();

            // 1. Set Match ID
            if (GameSessionManager.Instance) payload.match_id = GameSessionManager.Instance.matchID;

            // 2. Set Main User ID (Only for Quick Race)
            if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
            {
                if (GameSessionManager.Instance) payload.user_id = GameSessionManager.Instance.userID;
            }
            else if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerRace)
            {
                if (GameSessionManager.Instance) payload.user_id = "";
            }

            // 3. Build Participants List from HOST STORAGE
            if (GameData.Instance?.getParticipantDetails?.data?.participants != null)
            {
                var rules = GameData.Instance.getParticipantDetails.data.tournament_rules;
                var participants = GameData.Instance.getParticipantDetails.data.participants;

                // The elimination rule stays off and the limit stays 100 unless the tournament
                // rules supply values. A null more_than_hundred_disqualify also counts as off, and
                // a null disqualification value keeps 100.
                bool eliminationRule = false;
                float eliminationLimit = 100f;
                if (rules != null)
                {
                    eliminationRule = rules.more_than_hundred_disqualify ?? false;
                    if (rules.damage_per_hit != null)
                    {
                        eliminationLimit = rules.damage_per_hit.disqualification ?? 100;
                    }
                }

                foreach (var apiPlayer in participants)
                {
                    // Null entries in the API list are skipped, so they produce no payload row and
                    // take no rank.
                    if (apiPlayer == null) continue;

                    string uid = apiPlayer.player_id;
                    var participantEntry = new HostParticipantData();
                    participantEntry.user_id = uid;
                    participantEntry.team_id = apiPlayer.team_id;

                    // Unlike UpdateDebugPayload, result_position is not copied here, because ranks
                    // are recomputed after sorting.
                    if (hostLiveStorage != null && hostLiveStorage.ContainsKey(uid))
                    {
                        var data = hostLiveStorage[uid];

                        participantEntry.damage_percentage = data.damage_percentage;
                        participantEntry.checkpoints_passed = data.checkpoints_passed;
                        participantEntry.finish_time = data.finish_time;
                        participantEntry.total_time = data.total_time;
                        participantEntry.fastest_lap = (data.fastest_lap > 90000f) ? 0f : data.fastest_lap;
                        participantEntry.clean_race = data.clean_race;
                        participantEntry.penalties = data.penalties;
                        participantEntry.over_takes = data.over_takes;
                        if (data.match_penalties != null) participantEntry.match_penalties = new System.Collections.Generic.List<MatchPenalty>(data.match_penalties);
                        if (data.lap_details != null) participantEntry.lap_details = new System.Collections.Generic.List<LapDetail>(data.lap_details);

                        // The status order matches the debug payload. Penalties at or above
                        // eliminationLimit disqualify even a finished player; otherwise match_end
                        // gives completed. For example, with a limit of 100 and the rule on,
                        // penalties of 120 give disqualified, and total_time is forced to the
                        // fixed string.
                        if (eliminationRule && data.penalties >= eliminationLimit)
                        {
                            participantEntry.status = "disqualified";
                            participantEntry.total_time = "9999999999";
                        }
                        else if (data.match_end)
                        {
                            participantEntry.status = "completed";
                        }
                        else
                        {
                            // An unfinished player counts as incompleted only while IsPlayerActive
                            // finds them in the room and not flagged inactive.
                            participantEntry.status = (IsPlayerActive(uid)) ? "incompleted" : "disqualified";
                        }
                    }
                    else
                    {
                        // Players with no stored data get zero checkpoints. They therefore sort
                        // behind anyone in the same status group who passed at least one
                        // checkpoint.
                        participantEntry.status = (IsPlayerActive(uid)) ? "incompleted" : "disqualified";
                        participantEntry.total_time = "9999999999";
                        participantEntry.checkpoints_passed = 0;
                    }

                    payload.participants.Add(participantEntry);
                }
            }

            // 3. Sort Leaderboard
            payload.participants.Sort((a, b) =>
            {
                // The comparer orders by status priority, highest first: completed is 3,
                // incompleted 2, disqualified or anything else 1. Completed entries then sort by
                // total_time parsed as a long, lowest first, and all others by checkpoints_passed,
                // highest first. A total_time that fails to parse compares as 0. List.Sort is not
                // stable, so ties have no guaranteed order. For example, completed times "125" and
                // "98" plus incompleted racers with 7 and 4 checkpoints sort as 98, 125, 7, 4.
                int pA = GetStatusPriority(a.status);
                int pB = GetStatusPriority(b.status);

                // First Priority: Status (Completed > Incomplete > Disqualified)
                if (pA != pB) return pB.CompareTo(pA);

                if (a.status == "completed")
                {
                    // Second Priority: Total Time (Lowest is Best)
                    long.TryParse(a.total_time, out long tA);
                    long.TryParse(b.total_time, out long tB);
                    return tA.CompareTo(tB);
                }
                else
                {
                    // Second Priority: Checkpoints Passed (Highest is Best)
                    return b.checkpoints_passed.CompareTo(a.checkpoints_passed);
                }
            });

            // 4. Assign Ranks
            for (int i = 0; i < payload.participants.Count; i++)
            {
                // Completed entries sort first, so they take positions 1 to n in order, and every
                // other status gets 0. For example, three completed and two incompleted entries
                // give 1, 2, 3, 0, 0.
                payload.participants[i].result_position = (payload.participants[i].status == "completed") ? (i + 1) : 0;
            }

            // The Inspector copy is updated at once, before the delayed upload fires.
            hostPayloadDebug = payload;

            // Send after a delay to allow clients to finish uploads
            StartCoroutine(SendFinalSummaryAfterDelay(payload, HOST_FINAL_SUMMARY_DELAY_SECONDS));

            Debug.Log("============== [HOST FINAL SUMMARY END] ==============");
        }

        /// <summary>
        /// Waits delaySeconds, then passes the same payload object to HostFinalResultUpdateAPI. If
        /// that singleton is absent when the wait ends, nothing is sent, and hostSummarySent stays
        /// set.
        /// </summary>
        private IEnumerator SendFinalSummaryAfterDelay(HostFinalSummaryPayload payload, float delaySeconds)
        {
            yield return new WaitForSeconds(delaySeconds);

            if (HostFinalResultUpdateAPI.Instance)
                HostFinalResultUpdateAPI.Instance.APIforHostFinalResultUpdate(payload);
        }
        /// <summary>
        /// Only waits one second and does nothing else, so a caller that yields on it gets a
        /// one-second pause.
        /// </summary>
        public IEnumerator DelayHostAPICall()
        {
            yield return new WaitForSeconds(1f);
        }
        /// <summary>
        /// Refills hostLiveStorage from room custom properties whose keys start with RaceData_,
        /// each holding an IndividualMatchResult as JSON. Entries are upserted by user_id, so room
        /// data replaces any local entry for the same player. Parsed results without a user_id are
        /// ignored. Outside a room the method does nothing, not even the debug refresh.
        /// </summary>
        private void RebuildHostStorageFromCloud()
        {
            if (!PhotonNetwork.InRoom) return;

            Debug.Log("[Host] ♻️ Rebuilding Live Storage from Cloud Properties...");

            // Loop through all properties in the room
            foreach (DictionaryEntry prop in PhotonNetwork.CurrentRoom.CustomProperties)
            {
                if (prop.Key.ToString().StartsWith("RaceData_"))
                {
                    // The property value is cast to string, so every RaceData_ key must hold JSON
                    // text.
                    var data = JsonUtility.FromJson<IndividualMatchResult>((string)prop.Value);
                    if (data != null && !string.IsNullOrEmpty(data.user_id))
                    {
                        if (hostLiveStorage.ContainsKey(data.user_id))
                            hostLiveStorage[data.user_id] = data;
                        else
                            hostLiveStorage.Add(data.user_id, data);

                        Debug.Log($"[Host] ♻️ Recovered Data for: {data.user_id}");
                    }
                }
            }

            // Update the Inspector view so you can see what happened
            UpdateDebugPayload();
        }

        /// <summary>
        /// Builds a one-participant payload from myLiveProgress and sends it at once. It has no
        /// master-client check, no delay and no hostSummarySent latch, so each call sends again.
        /// Any status other than exactly "completed" is sent as incompleted.
        /// </summary>
        public void SendSinglePlayerHostSummary(string status)
        {
            // No Lock Needed for Single Player

            Debug.Log("============== [SINGLE PLAYER FINAL SUMMARY START] ==============");

            var payload = new HostFinalSummaryPayload();

            // 1. Set Match ID
            if (GameSessionManager.Instance) payload.match_id = GameSessionManager.Instance.matchID;

            // 2. Set Main User ID (Only for Quick Race)
            if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
            {
                if (GameSessionManager.Instance) payload.user_id = GameSessionManager.Instance.userID;
            }
            else if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerRace)
            {
                if (GameSessionManager.Instance) payload.user_id = "";
            }

            var myData = new HostParticipantData();
            // Every field, including user_id and team_id, comes from the local progress record;
            // hostLiveStorage and the API participant list are not consulted.
            myData.user_id = myLiveProgress.user_id;
            myData.team_id = myLiveProgress.team_id;
            myData.damage_percentage = myLiveProgress.damage_percentage;
            myData.checkpoints_passed = myLiveProgress.checkpoints_passed;
            myData.finish_time = myLiveProgress.finish_time;
            myData.total_time = myLiveProgress.total_time;
            myData.fastest_lap = (myLiveProgress.fastest_lap > 90000f) ? 0f : myLiveProgress.fastest_lap;
            myData.clean_race = myLiveProgress.clean_race;
            myData.penalties = myLiveProgress.penalties;
            myData.over_takes = myLiveProgress.over_takes;
            if (myLiveProgress.match_penalties != null) myData.match_penalties = new System.Collections.Generic.List<MatchPenalty>(myLiveProgress.match_penalties);
            if (myLiveProgress.lap_details != null) myData.lap_details = new System.Collections.Generic.List<LapDetail>(myLiveProgress.lap_details);
            if (status == "completed") myData.status = "completed";
            else myData.status = "incompleted";

            // The rank is taken as stored, not computed by sorting as in the multiplayer summary.
            myData.result_position = myLiveProgress.result_position;
            
            Debug.Log($"[API] Setting Final Rank to: {myData.result_position}");

            payload.participants.Add(myData);
            hostPayloadDebug = payload;
            Debug.Log("========== FINAL PAYLOAD ==========");
            Debug.Log("Match ID     : " + payload.match_id);
            Debug.Log("User ID      : " + payload.user_id);
            Debug.Log($"Game Mode    : {GameSessionManager.Instance.currentGameMode}");
            Debug.Log("Status       : " + status);

            Debug.Log("===================================");

            // Without the API singleton, only an error is logged and the payload stays in
            // hostPayloadDebug.
            if (HostFinalResultUpdateAPI.Instance)
            {
                Debug.Log("[SinglePlayer] Sending Host Final Summary API..." + JsonUtility.ToJson(payload));
                HostFinalResultUpdateAPI.Instance.APIforHostFinalResultUpdate(payload);
            }
            else
            {
                Debug.LogError("HostFinalResultUpdateAPI Instance not found!");
            }

            Debug.Log("============== [SINGLE PLAYER FINAL SUMMARY END] ==============");
        }

        // Helper to assign rank values for sorting
        private int GetStatusPriority(string status)
        {
            // Any status other than completed or incompleted, including null or an unexpected
            // string, ranks lowest, together with disqualified.
            if (status == "completed") return 3;
            if (status == "incompleted") return 2;
            return 1; // disqualified
        }

        /// <summary>
        /// Returns true only when a PlayerList entry has this UserId and is not flagged inactive. A
        /// player missing from the list, or kept as inactive, counts as not active, which turns an
        /// unfinished result into disqualified in both payload builders.
        /// </summary>
        private bool IsPlayerActive(string uid)
        {
            foreach (var p in PhotonNetwork.PlayerList)
            {
                if (p.UserId == uid && !p.IsInactive) return true;
            }
            return false;
        }

        /// <summary>
        /// The win routine starts only when the room holds exactly one player at the moment of the
        /// call.
        /// </summary>
        public void CheckForSinglePlayerWin()
        {
            // Check if I am the only one in the room
            if (PhotonNetwork.CurrentRoom.PlayerCount == 1)
            {
                Debug.Log("<color=green>[RaceManager] Single Player Detected! Triggering Instant Win.</color>");
                // We use a Coroutine to allow the scene/UI to initialize first
                StartCoroutine(SinglePlayerWinRoutine());
            }
        }

        /// <summary>
        /// Only multiplayer races forward points. The RPC targets All, so the sender also runs
        /// Rpc_SharePoints.
        /// </summary>
        public void OnPointsReceived(string userId, int points)
        {
            if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerRace)
            {
                Debug.Log($"[RaceManager] API Success! Points: {points}. Sharing with room...");

                // Call the RPC to distribute to everyone
                raceManagerPhotonView.RPC("Rpc_SharePoints", RpcTarget.All, userId, points);
            }
        }

        /// <summary>
        /// currentTime is set to 0.1 before the local result is sent as completed. A further 1.5
        /// seconds then pass before the master broadcasts the end and builds the summary.
        /// Host_SendFinalSummary reads hostLiveStorage, so the host's own entry must be stored by
        /// then, or it goes through the no-data branch.
        /// </summary>
        private IEnumerator SinglePlayerWinRoutine()
        {
            // 1. Short delay to bypass the EasyCarController "2-second warmup"
            yield return new WaitForSeconds(1.0f);

            // 2. Set time and result locally
            currentTime = 0.1f; // Minimal time
            SendLocalMatchResult("completed", 0);
            yield return new WaitForSeconds(1.5f);

            // 3. Force the transition
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log("[RaceManager] Single Player: Broadcasting End.");
                BroadcastEndMatch();
                Host_SendFinalSummary(false);
            }


        }
        /// <summary>
        /// Looks up a display name in order: the first API participant with this player_id, then a
        /// Photon nickname with the same UserId, otherwise "Unknown".
        /// </summary>
        private string GetPlayerNameFromID(string uid)
        {
            if (GameData.Instance != null)
            {
                if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                {
                    var p = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == uid);
                    if (p != null) return p.player_name;
                }
            }
            foreach (var p in PhotonNetwork.PlayerList)
            {
                if (p.UserId == uid) return p.NickName;
            }
            return "Unknown";
        }

        /// <summary>
        /// Fills the finish screen from GameData.hostMatchResponse. Window stages show rounds as
        /// completed/total; time_trial stages show attempts; both show current position and the
        /// remaining-matches message. Any other stage_type leaves the panels as they are, but the
        /// standings button is still rewired.
        /// </summary>
        public void HostFinalSummaryForWindowAndTimetrailMode()
        {
            Start_Finish_UI Sfu = winnerUI.GetComponent<Start_Finish_UI>();
            var match = GameData.Instance.hostMatchResponse;

            Debug.Log("hostMatchFinalResponse.stage_type : " + match.stage_type);

            if (match.stage_type == "window")
            {
                Debug.Log("WindowMode True 111");
                // ---------------- ENABLE WINDOW MODE ----------------
                Sfu.windowModeItems.SetActive(true);
                Sfu.knockoutModeItems.SetActive(false);

                Sfu.viewCurrentStandingsBtn.SetActive(true);
                Sfu.roundsItems.SetActive(true);
                Sfu.attemptsItems.SetActive(false);

                // The position text is written only when both the item and text references are
                // set.
                if (Sfu.currentPosItems != null && Sfu.currentPosText != null)
                {
                    Sfu.currentPosText.text = match.current_position.ToString();
                }

                if (Sfu.roundsItems != null && Sfu.roundsText != null)
                {
                    Sfu.roundsText.text = match.completed_rounds.ToString() + "/" + match.total_rounds.ToString();
                }

                ShowRemainingMessage(Sfu, match.completed_rounds, match.total_rounds);
            }
            else if (match.stage_type == "time_trial")
            {
                Debug.Log("TimeTraial True 11");
                // ---------------- ENABLE TIME TRIAL MODE ----------------
                Sfu.windowModeItems.SetActive(true);
                Sfu.knockoutModeItems.SetActive(false);

                Sfu.viewCurrentStandingsBtn.SetActive(true);
                Sfu.roundsItems.SetActive(false);
                Sfu.attemptsItems.SetActive(true);

                if (Sfu.currentPosItems != null && Sfu.currentPosText != null)
                {
                    Sfu.currentPosText.text = match.current_position.ToString();
                }

                if (Sfu.attemptsItems != null && Sfu.attemptsText != null)
                {
                    Sfu.attemptsText.text = match.completed_attempts.ToString() + "/" + match.total_attempts.ToString();
                }

                // Attempts play the role that rounds play in window mode when counting what is
                // left.
                int completedA = match.completed_attempts;
                int totalA = match.total_attempts;

                ShowRemainingMessage(Sfu, completedA, totalA);
            }

            // ---------------- BUTTON ON CLICK ----------------
            Sfu.viewCurrentStandingsBtn.GetComponent<Button>().onClick.RemoveAllListeners();
            Sfu.viewCurrentStandingsBtn.GetComponent<Button>().onClick.AddListener(() =>
            {

                // These flags are set before either exit path. In any mode other than multiplayer
                // and the two quick race modes, the click only sets these flags.
                GameSessionManager.Instance.gameSourceScreen = "LiveMatchSummary";
                GameSessionManager.Instance.returnToSourceScreen = true;

                if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerRace)
                    ReturnToGarageAfterFinalResult();

                if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                {
                    Sfu.ExitButtonClicked();
                }

            });
        }

        // Shared message logic
        private void ShowRemainingMessage(Start_Finish_UI sfu, int completed, int total)
        {
            if (sfu.showingTextforUser == null) return;

            // For example, 2 of 5 completed gives "3 more matches", 4 of 5 gives "1 more match",
            // and any completed count at or above total, including a total of 0, gives the
            // all-done message. Nothing is written when the message text reference is missing.
            if (completed >= total)
            {
                sfu.showingTextforUser.text = $"You completed all the matches in this stage";
            }
            else
            {
                int remaining = total - completed;
                string matchWord = (remaining == 1) ? "match" : "matches";
                sfu.showingTextforUser.text = $"You have  {remaining}  more {matchWord} to complete in this stage";
            }
        }
        /// <summary>
        /// Ends a training race once and shows a single-row result board. trainingRaceEnded latches
        /// on the first call, so later calls with a different result are ignored.
        /// </summary>
        public void EndTrainingRace(bool isSuccess, string mode)
        {
            // 1. Prevent Multiple Calls
            if (trainingRaceEnded) return;
            trainingRaceEnded = true;

            // 2. Enforce Time Limit if Failed
            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial && !isSuccess)
            {
                // On a failed timed training run, the shown time is clamped to the session limit.
                // For example, a limit of 60 and currentTime 60.4 shows 60.
                float maxTime = GameSessionManager.Instance.time;
                if (currentTime > maxTime)
                {
                    currentTime = maxTime; // Clamp to limit
                }
            }

            Debug.Log($"[Training] Ending Race. Result: {(isSuccess ? "WIN" : "FAIL")}");


            // 3. Stop Player Control
            if (!isSuccess && playerPosition != null)
            {
                // Only a failed run freezes the car here: the controller and position script are
                // disabled and the velocity is zeroed. A successful run leaves them enabled.
                playerPosition.GetComponent<EasyCarController>().enabled = false;
                playerPosition.enabled = false;
                Rigidbody rb = playerPosition.GetComponent<Rigidbody>();
                if (rb) rb.linearVelocity = Vector3.zero;
            }

            if (mobileControls) mobileControls.SetActive(false);
            if (raceUI) raceUI.SetActive(false);

            // 4. Activate Winner UI
            if (winnerUI != null)
            {
                winnerUI.SetActive(true);
                CloseActivePauseMenuPopups();
                Start_Finish_UI uiScript = winnerUI.GetComponent<Start_Finish_UI>();

                if (uiScript != null)
                {
                    uiScript.finishRaceMenu.SetActive(true);
                    // Old rows are destroyed before the new row is added. Unity defers Destroy to
                    // the end of the frame, so the old rows are still children when the new one is
                    // instantiated.
                    congratsPopup.SetActive(false);
                    // Clear Old Rows
                    foreach (Transform t in uiScript.contentParent)
                        Destroy(t.gameObject);

                    // Set Header
                    if (winnerUIHeader != null)
                    {
                        TextMeshProUGUI headerText = winnerUIHeader.GetComponent<TextMeshProUGUI>();
                        if (headerText != null)
                        {
                            if (isSuccess)
                            {

                                // The header tells a successful "Training" mode run apart from any
                                // other successful mode. Every failure uses the time-over text.
                                if (mode == "Training")
                                {
                                    Debug.Log("TRainingWinning");
                                    headerText.text = LocalizationManager.Instance.GetText("GameScreen_TrainingCompletedText");
                                }
                                else
                                { headerText.text = LocalizationManager.Instance.GetText("GameScreen_RaceCompletedText"); }
                            }
                            else
                            {
                                headerText.text = LocalizationManager.Instance.GetText("GameScreen_TimeOverFailedText");
                            }
                        }
                    }

                    // Uses trainingrowPrefab when it is assigned, otherwise the regular rowPrefab.
                    GameObject newRow = Instantiate(uiScript.trainingrowPrefab != null ? uiScript.trainingrowPrefab : uiScript.rowPrefab, uiScript.contentParent);
                    WinnerboardRowUI row = newRow.GetComponent<WinnerboardRowUI>();

                    if (row != null)
                    {
                        // Name
                        if (row.nameText)
                        {
                            row.nameText.text = playerName;
                        }

                        if (row != null && row.menuBtn != null)
                            row.menuBtn.gameObject.SetActive(false);

                        // Time Formatting
                        TimeSpan t = TimeSpan.FromSeconds(currentTime);
                        // The format is minutes:seconds:hundredths, using whole TotalMinutes. So
                        // 83.456 s shows 01:23:45, and times over an hour keep counting minutes;
                        // for example, 3725 s shows 62:05:00.
                        string timeStr = string.Format("{0:00}:{1:00}:{2:00}", (int)t.TotalMinutes, t.Seconds, t.Milliseconds / 10);
                        if (row.timeText) row.timeText.text = timeStr;


                        // Status
                        if (row.statusText)
                        {
                            // Success and failure use different localized status texts, so the row
                            // matches the header chosen above.
                            if (isSuccess)
                                row.statusText.text = LocalizationManager.Instance.GetText("GameScreen_MatchSuccessText"); // "COMPLETED"
                            else
                                row.statusText.text = LocalizationManager.Instance.GetText("GameScreen_MatchFailedText"); // "FAILED"
                        }

                        // Highlight
                        if (row.highlightImg) row.highlightImg.SetActive(true);

                        // Hide Extras for Training
                        if (row.posText) row.posText.gameObject.SetActive(false);
                        if (row.pointsText) row.pointsText.gameObject.SetActive(false);

                    }

                    uiScript.exitButton.SetActive(true);
                }
            }
        }

        /// <summary>
        /// Writes the restored lap, checkpoint and spawnpoint onto the local car, derives
        /// nextCheckpoint and canPassLap from the scene's Checkpoint_Manager, then forces a
        /// respawn. Without a manager, or with no checkpoints, the two derived fields keep their
        /// old values, but the respawn still runs. Nothing happens if no local car is found.
        /// </summary>
        private void ApplyRestoredCheckpointData(PlayerCheckpointData data)
        {
            Car_Position myCarPos = CarFinder.GetMyCar()?.GetComponent<Car_Position>();
            if (myCarPos != null)
            {
                // 1. Apply basic checkpoint data
                myCarPos.currentLap = data.lap;
                myCarPos.currentCheckpoint = data.checkpoint;
                myCarPos.currentSpawnpoint = data.spawnpoint;
                Debug.Log("Name : " + myCarPos.playerName);
                Debug.Log("Current Lap : " + myCarPos.currentLap);
                Debug.Log("Current CP : " + myCarPos.currentCheckpoint);
                Debug.Log("Current SP : " + myCarPos.currentSpawnpoint);
                // 2. RECALCULATE: Set the NextCheckpoint object so the arrow appears immediately
                Checkpoint_Manager manager = FindFirstObjectByType<Checkpoint_Manager>();
                if (manager != null && manager.checkpoints.Count > 0)
                {
                    // The next checkpoint wraps around. With 10 checkpoints, current 3 gives 4 and
                    // current 9 gives 0.
                    int nextCpIndex = (myCarPos.currentCheckpoint + 1) % manager.checkpoints.Count;
                    myCarPos.nextCheckpoint = manager.checkpoints[nextCpIndex];

                    // 3. Restore Halfway logic for laps
                    int halfWay = manager.checkpoints.Count / 2;
                    // canPassLap is true from the halfway index on, using integer division. With
                    // 10 checkpoints, index 5 and above allow the lap; with 7 checkpoints, the
                    // halfway index is 3.
                    if (myCarPos.currentCheckpoint >= halfWay)
                        myCarPos.canPassLap = true;
                    else
                        myCarPos.canPassLap = false;
                }
                Debug.Log("Car Lap : " + myCarPos.currentLap);
                Debug.Log("Car CP : " + myCarPos.currentCheckpoint);
                Debug.Log("Car SP : " + myCarPos.currentSpawnpoint);
                // 4. Force a visual respawn
                myCarPos.RespawnCar(true);
            }
        }
    }
}
