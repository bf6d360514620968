/*
 * Race_Manager's network side: Photon RPCs and helpers that start the race, register each car into
 * the shared racer lists, rebuild and sort leaderboards, show final results and move players out
 * of the room. Registration fills positions, sortedPositions, registeredViewIDs and
 * viewIdToCarPos, and removal, leaderboard updates and results read those same collections. Room
 * custom properties carry flags between clients: the master keeps a '|'-separated FinishedUsers
 * string, and each client writes its own per-lap Sync_ keys. After a reconnect,
 * Rpc_ReceiveRestoredData restores local progress before it re-enables progress syncing. A client
 * reporting API completion retries its RPC to the master client, then falls back to a timed
 * connection check that can end in leaving the room.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using static GameData;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using Unity.Cinemachine;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Runs locally, with no PunRPC attribute. It swaps the start screens for the race HUD,
        /// hides driver-only panels for spectators, enables input, fires the start cutscene and
        /// launches StartRaceDelay with zero delay.
        /// </summary>
        public void StartRaceSession()
        {
            dontGetKey = true;

            // Reset UI
            if (startUI) startUI.SetActive(false);
            if (startCharacters) startCharacters.SetActive(false);
            if (banner) banner.SetActive(false);
            if (raceUI) raceUI.SetActive(true);

            // Spectators watch without driving, so the lap, mirror, damage, speedometer and menu
            // panels stay hidden for them.
            if (GameSessionManager.Instance.isSpectator)
            {
                //To close of few panels in game scene
                if (lapPanel) lapPanel.SetActive(false);
                if (mirrorPanel) mirrorPanel.SetActive(false);
                if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                if (speedometerPanel) speedometerPanel.SetActive(false);
                if (menuPanel) menuPanel.SetActive(false);
            }

            // InputSystem is looked up twice; when the scene has none, control is simply not
            // enabled and the race still starts.
            if (FindFirstObjectByType<InputSystem>())
            {
                //Enable control for playing race
                FindFirstObjectByType<InputSystem>().canControl = true;
            }

            Debug.Log("Rpc_StartRace (Fresh Start)");
            if (FindFirstObjectByType<Start_Cutscene>()) FindFirstObjectByType<Start_Cutscene>().Start_Race();
            
            if(startUI) startUI.SetActive(false);
            StartCoroutine(StartRaceDelay(0)); // Start immediately
              
            dontGetKey = true;
        }
        
        /// <summary>
        /// Final-results RPC: it parses the host's JSON, stores the host response, builds the
        /// podium list and opens the winner screen in match-summary mode. Host participant data is
        /// used when present. When the payload is empty, fails to parse or has no participants, the
        /// local sortedPositions list is shown instead.
        /// </summary>
        [PunRPC]
        public void Rpc_ShowResultsAndDisable(string jsonPayload) 
        {
            // Re-enables the exit button so the player can leave from the results screen.
            ApplyExitButtonInteractableLocally(true);

            Debug.Log("<color=cyan>--- [RPC] Rpc_ShowResultsAndDisable Called ---</color>");
            Debug.Log($"[RPC] Raw JSON Payload Received:\n{jsonPayload}"); // LOG RAW DATA

            // Disable HUD UI and Controls
            if (mobileControls) mobileControls.SetActive(false);
            if (raceUI) raceUI.SetActive(false);

            HostFinalSummaryPayload hostSummary = null;

            // A. PARSE HOST DATA
            if (!string.IsNullOrEmpty(jsonPayload))
            {
                try
                {
                    Debug.Log("[RPC] Attempting to parse JSON...");
                    // The payload wraps a summary and an optional host response. A parse exception
                    // is caught below and leaves hostSummary null, which routes to the local
                    // fallback.
                    var fullData = JsonUtility.FromJson<FinalResultsBroadcastData>(jsonPayload);
                    if (fullData != null)
                    {
                        hostSummary = fullData.summary;
                        hostPayloadDebug = hostSummary; // Assign to Inspector variable

                        if (fullData.hostResponse != null)
                        {
                            // Stored only when present, so an earlier stored response is not
                            // overwritten with null.
                            GameData.Instance.hostMatchResponse = fullData.hostResponse;
                        }
                    }
                }
                catch (Exception e) 
                { 
                    Debug.LogError($"[RPC] JSON Parse Error: {e.Message}"); 
                }
            }

            // B. BUILD UI LIST
            List<Racer_Position> uiPodiumList = new List<Racer_Position>();
            
            if (hostSummary != null && hostSummary.participants != null)
            {
                Debug.Log($"[RPC] Building UI List from Host Data ({hostSummary.participants.Count} participants)...");
                foreach (var p in hostSummary.participants)
                {
                    Racer_Position rp = new Racer_Position();
                    // The display name comes from a lookup by user ID, not from the payload
                    // itself.
                    rp.Name = GetPlayerNameFromID(p.user_id);
                    rp.Position = p.result_position;

                    float timeMs;
                    // total_time arrives as milliseconds in text: "83500" becomes 83.5 seconds,
                    // and text that fails to parse gives 0.
                    if (float.TryParse(p.total_time, out timeMs))
                        rp.CurrentTime = timeMs / 1000f;
                    else
                        rp.CurrentTime = 0f;

                    rp.BestTime = p.fastest_lap;
                    // Only the exact status "completed" counts as finished; any other status
                    // string leaves the racer unfinished.
                    rp.matchCompleted = (p.status == "completed");
                    rp.UserID = p.user_id;
                    
                    uiPodiumList.Add(rp);
                }

                // Sort: Ranked racers top, then by position and time
                uiPodiumList.Sort((a, b) =>
                {
                    // A position above zero means ranked; zero or negative means unranked.
                    bool aRanked = a.Position > 0f;
                    bool bRanked = b.Position > 0f;

                    if (aRanked && !bRanked) return -1;
                    if (!aRanked && bRanked) return 1;
                    // Unranked racers compare equal to each other, and List.Sort is not stable, so
                    // their relative order is not fixed.
                    if (!aRanked && !bRanked) return 0;

                    // Ties on position fall back to lower total time first. Example: positions 2,
                    // 0, 1 sort as 1, 2, then the unranked 0.
                    int positionCompare = a.Position.CompareTo(b.Position);
                    if (positionCompare != 0) return positionCompare;

                    return a.CurrentTime.CompareTo(b.CurrentTime);
                });
            }
            else
            {
                Debug.LogWarning("[RPC] No Host Participant Data. Using Local sortedPositions.");
                // A copy, so later edits to the podium list do not touch sortedPositions.
                uiPodiumList = new List<Racer_Position>(sortedPositions);
            }

            // C. ACTIVATE WINNER UI
            if (winnerUI != null)
            {
                Debug.Log($"[RPC] Activating Winner UI. Passing {uiPodiumList.Count} racers.");
                winnerUI.SetActive(true);
                // Pause-menu popups are closed so they do not sit over the results.
                CloseActivePauseMenuPopups();

                var header = winnerUIHeader.GetComponent<TextMeshProUGUI>();
                // currentMode records which results view is showing; the leaderboard RPC sets it
                // to Congratulation instead.
                currentMode = ResultMode.MatchSummary;

                if (header) header.text = LocalizationManager.Instance.GetText("GameScreenMatchSummaryResultText");

                // hostSummary is null here when the local fallback list is used.
                Update_Final_Leaderboard_UI(uiPodiumList, hostSummary);
            }
            else
            {
                Debug.LogError("[RPC] WinnerUI reference is NULL!");
            }
        }

        /// <summary>
        /// Ends the match for this client. The master sets both room TTLs to zero, so absent
        /// players are not held and an empty room is not kept. Every client sets its grace and
        /// intentional-leave flags before calling LeaveRoom, so both are already true while the
        /// leave is handled.
        /// </summary>
        [PunRPC] 
        public void Rpc_ReturnToGarage() 
        {
            Debug.Log("[Client] Match Over. Disconnecting...");

            // Prevent panic if server restarts
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null) 
            {
                if (PhotonNetwork.IsMasterClient)
                {
                    PhotonNetwork.CurrentRoom.EmptyRoomTtl = 0;
                    PhotonNetwork.CurrentRoom.PlayerTtl = 0;
                }
            }

            if (GameSessionManager.Instance)
            {
                GameSessionManager.Instance.isGraceDisconnect = true;
            }
            
            isIntentionalLeave = true; 
            // Now leave properly
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// Shows or hides a car by view ID on each receiving client; an unknown view ID is ignored.
        /// </summary>
        [PunRPC]
        private void Rpc_ToggleCarVisibility(int viewID, bool visible)
        {
            PhotonView pv = PhotonView.Find(viewID);
            if (pv == null) return;

            // Optimization: Don't toggle if state matches
            if (pv.gameObject.activeSelf == visible) return;

            pv.gameObject.SetActive(visible);
        }

        /// <summary>
        /// Freezes one car by disabling its Car_Position. In Unity, disabling a MonoBehaviour does
        /// not halt its running coroutines, so they are stopped explicitly as well.
        /// </summary>
        [PunRPC]
        public void Rpc_FreezeSpecificCar(int carViewID)
        {
            PhotonView pv = PhotonView.Find(carViewID);
            if (pv != null)
            {
                // Find movement script (Car_Position)
                Car_Position cp = pv.GetComponent<Car_Position>();
                if (cp != null)
                {
                    cp.enabled = false;
                    // Stop coroutines so the car stops checking speed/position
                    cp.StopAllCoroutines();
                }
            }
        }

        /// <summary>
        /// Acts only on the master client; other receivers return at once. The master appends the
        /// user to the FinishedUsers room property and then rebroadcasts results, even when the
        /// user was already listed.
        /// </summary>
        [PunRPC]
        public void Rpc_AddToFinishedList(string userID)
        {
            if (!PhotonNetwork.IsMasterClient) return;

            Debug.Log("Rpc_AddToFinishedList");
            // An absent or null property starts from an empty list.
            string currentList = "";
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("FinishedUsers"))
            {
                object val = PhotonNetwork.CurrentRoom.CustomProperties["FinishedUsers"];
                if (val != null)
                {
                    currentList = (string)val;
                }
            }

            // The format is "id1|id2|". The append is skipped when the ID text already appears
            // anywhere in the string.
            if (!currentList.Contains(userID))
            {
                currentList += userID + "|";
                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props.Add("FinishedUsers", currentList);
                PhotonNetwork.CurrentRoom.SetCustomProperties(props);
            }

            BroadcastRaceResults();
        }
        
        /// <summary>
        /// Rebuilds the leaderboard from seven parallel arrays indexed together, so every array
        /// needs at least names.Length entries. Each entry is mirrored onto the matching local
        /// racer and sortedPositions is replaced. The finish screen opens or refreshes only once
        /// this client's own racer is finished.
        /// </summary>
        [PunRPC]
        public void Rpc_UpdateLeaderboardUI(string[] names, float[] scores, float[] times, bool[] isFinished, string[] userID, int[] points, float[] bestTimes)
        {
            Debug.Log("<color=cyan>--- [RPC] Rpc_UpdateLeaderboardUI Called ---</color>");
            Debug.Log($"[RPC] Received Data for {names.Length} players:");

            for(int i=0; i<names.Length; i++)
            {
                string statusStr = isFinished[i] ? "<color=green>FINISHED</color>" : "<color=yellow>RACING</color>";
                Debug.Log($"   ➤ Index [{i}]: Name='{names[i]}' | ID={userID[i]} | Time={times[i]} | Points={points[i]} | Pos={scores[i]} | Status={statusStr} | BestLap={bestTimes[i]}");
            }

            List<Racer_Position> updatedList = new List<Racer_Position>();
            bool amIFinished = false;
            // The local name is read from the API first and falls back to the Photon nickname when
            // empty. It must match names[i] exactly for the finish check below.
            string myName = GetMyPlayerNameFromAPI();
            if (string.IsNullOrEmpty(myName)) myName = PhotonNetwork.NickName;

            for (int i = 0; i < names.Length; i++)
            {
                Racer_Position rp = new Racer_Position();
                rp.Name = names[i];
                rp.Position = scores[i];
                rp.CurrentTime = times[i];
                rp.matchCompleted = isFinished[i];
                rp.UserID = userID[i];
                rp.Points = points[i];
                rp.BestTime = bestTimes[i];
                updatedList.Add(rp);

                // Local racers are matched by display name, not user ID; a name not found locally
                // only goes into the new list.
                Racer_Position localMatch = positions.FirstOrDefault(x => x.Name == rp.Name);
                    
                if (localMatch != null) 
                {
                    localMatch.matchCompleted = rp.matchCompleted;
                    localMatch.Position = rp.Position;
                    localMatch.CurrentTime = rp.CurrentTime;
                    localMatch.Points = rp.Points;
                    localMatch.BestTime = rp.BestTime;
                }

                if (rp.Name == myName && rp.matchCompleted)
                {
                    amIFinished = true;
                    Debug.Log("[RPC] I (" + myName + ") have finished. UI Update will trigger.");
                }
            }

            // Finishers first (by points, then time), racers by progress
            updatedList.Sort((a, b) =>
            {
                // bool CompareTo ranks true above false, so reversing the operands puts finishers
                // first.
                if (a.matchCompleted != b.matchCompleted) return b.matchCompleted.CompareTo(a.matchCompleted);
                // Racers still driving sort by Position descending, so higher progress comes
                // first.
                if (!a.matchCompleted) return b.Position.CompareTo(a.Position);
                // Finishers sort by more points, then by lower time. Example: finished A (10 pts,
                // 90 s), finished B (10 pts, 85 s) and racing C sort as B, A, C.
                if (a.Points != b.Points) return b.Points.CompareTo(a.Points);
                return a.CurrentTime.CompareTo(b.CurrentTime);
            });

            // --- LOGGING sorted list   ---
            Debug.Log("[RPC] 📊 Sorted List (Sent to UI):");
            for (int i = 0; i < updatedList.Count; i++)
            {
                var r = updatedList[i];
                Debug.Log($"   #{i + 1}: {r.Name} | Pts: {r.Points} | Time: {r.CurrentTime}");
            }
            // Stored as a copy so the fallback in the results RPC sees the latest order.
            sortedPositions = new List<Racer_Position>(updatedList);
            
            if (amIFinished == true)
            {
                if (winnerUI != null)
                {
                    var finishUI = winnerUI.GetComponent<Start_Finish_UI>();
                    // When the finish menu is closed, the full finish coroutine runs. When it is
                    // already open, only the header and the leaderboard are refreshed in place.
                    if (!finishUI.finishRaceMenu.activeSelf) 
                    {
                        Debug.Log("[RPC] Starting Race_Finish_Manager Coroutine...");
                        StartCoroutine(Race_Finish_Manager(updatedList));
                    }
                    else
                    {
                        Debug.Log("[RPC] Popup open. Forcing Immediate UI Update.");
                        currentMode = ResultMode.Congratulation;
                        Debug.Log("Congralutioncoming");
                        winnerUIHeader.GetComponent<TextMeshProUGUI>().text = LocalizationManager.Instance.GetText("GameScreenCongratsTitleText");
                        Update_Final_Leaderboard_UI(updatedList, null);
                    }
                }
                else
                {
                    Debug.LogError("[RPC] WinnerUI is NULL!");
                }
            }
            else
            {
                Debug.Log("[RPC] I have not finished yet. UI update skipped.");
            }
        }

        /// <summary>
        /// Master-only: frees a spawn slot for a joining player by destroying one bot. It prefers a
        /// bot within 2 metres of spawnPositions[playerSpawnIndex] and otherwise takes the first
        /// tracked bot. With no tracked bots, nothing happens.
        /// </summary>
        [PunRPC]
        public void Rpc_RequestBotRemoval(int playerSpawnIndex)
        {
            if (PhotonNetwork.IsMasterClient && spawnedBots.Count > 0)
            {
                GameObject botToRemove = null;
                int botIndexInList = -1;

                // 1. Try to find a bot that is physically AT the spot player is joining
                for (int i = 0; i < spawnedBots.Count; i++)
                {
                    // Check distance (within 2 meters of spawn point)
                    if (Vector3.Distance(spawnedBots[i].transform.position, spawnPositions[playerSpawnIndex].position) < 2f)
                    {
                        botToRemove = spawnedBots[i];
                        botIndexInList = i;
                        Debug.Log("Found bot blocking player slot! Removing specific bot.");
                        break;
                    }
                }

                // 2. Fallback: If no bot is physically in the way, just remove the first one
                if (botToRemove == null)
                {
                    botToRemove = spawnedBots[0];
                    botIndexInList = 0;
                }

                if (botToRemove != null)
                {
                    // The view ID is read before the object is destroyed, because every client
                    // removes the racer entries by this ID.
                    int botViewID = botToRemove.GetComponent<PhotonView>().ViewID;

                    // Destroy bot
                    PhotonNetwork.Destroy(botToRemove);

                    // Remove from leaderboards
                    raceManagerPhotonView.RPC("Rpc_RemoveRacer", RpcTarget.All, botViewID);
                }

                // Remove from tracking list
                if (botIndexInList != -1)
                {
                    // The tracking list is trimmed after the network destroy, so spawnedBots no
                    // longer refers to the removed bot.
                    spawnedBots.RemoveAt(botIndexInList);
                }
            }
        }

        /// <summary>
        /// Removes every racer entry holding this view ID from positions and drops the ID from both
        /// caches. The audio and internal lists are then rebuilt so no stale racer stays listed.
        /// </summary>
        [PunRPC]
        public void Rpc_RemoveRacer(int viewID)
        {
            // Remove from Lists
            positions.RemoveAll(x => x.PhotonViewID == viewID);

            // Clean Caches
            if (registeredViewIDs.Contains(viewID))
            {
                registeredViewIDs.Remove(viewID);
            }
            if (viewIdToCarPos.ContainsKey(viewID))
            {
                viewIdToCarPos.Remove(viewID);
            }

            RefreshAudioList();
            UpdateInternalLists(); // Don't let any extra racer name showing.
        }

        [PunRPC]
        public void Rpc_EnableDriver(int actorNumber)
        {
        }

        /// <summary>
        /// Registers a car once per view ID on each receiver. A racer whose ID already sits in
        /// positions is treated as a reconnect and rebound to the new car; otherwise a new racer is
        /// appended to both positions and sortedPositions. Cars without a PhotonView or
        /// Car_Position are ignored and not cached.
        /// </summary>
        [PunRPC]
        public void Rpc_RegisterPlayerCar(int carViewID, string racerName, string userID, int carPrefabIndex, int actorNumber, bool isBot, string syncedUserID)
        {
            Debug.Log("User ID Stored...: " + syncedUserID);

            //Optimization to skip if already exist
            if (registeredViewIDs.Contains(carViewID)) return;

            PhotonView targetCarPV = PhotonView.Find(carViewID);
            if (targetCarPV == null)
            {
                return;
            }

            GameObject carObject = targetCarPV.gameObject;
            Car_Position carPos = carObject.GetComponent<Car_Position>();

            if (carPos == null)
            {
                return;
            }
            carPos.isBot = isBot;

            // Find Minimap Icon
            Transform minimapIconTransform = null;
            // Inactive children are included so a hidden MinimapIcon is still found; the first
            // transform with that exact name is used.
            Transform[] allTransforms = carObject.GetComponentsInChildren<Transform>(true);
            foreach (Transform t in allTransforms)
            {
                if (t.name == "MinimapIcon")
                {
                    minimapIconTransform = t;
                    break;
                }
            }

            // Players need the AI NEUTRALIZED (Disabled)
            if (!isBot && carObject.GetComponent<Car_AI>())
            {
                // A human car keeps its Car_AI component but disabled, so the AI does not drive
                // it.
                carObject.GetComponent<Car_AI>().enabled = false;
            }

            // Set Minimap Colors
            if (minimapIconTransform != null)
            {
                SpriteRenderer sr = minimapIconTransform.GetComponent<SpriteRenderer>();
                if (sr != null)
                {
                    // Bots share one color; humans get a color chosen from their actor number.
                    if (isBot) sr.color = botColor;
                    else sr.color = GetPlayerColor(actorNumber);
                }
            }

            // Set UI
            carObject.GetComponent<Car_Position>().playerName.text = racerName;
            carObject.GetComponent<Car_Position>().RacerName = racerName;
            carObject.GetComponent<Car_Position>().userID = userID;

            // Register Cache
            registeredViewIDs.Add(carViewID);
            // Caching happens before the racer lookup, so a new racer gets ID
            // registeredViewIDs.Count - 1, its zero-based registration order: the third registered
            // car gets 2.
            viewIdToCarPos[carViewID] = carPos;

            // Determine ID (Host says they are Bot, or local bot flag)
            string playerUniqueID = "";

            // Bot IDs come from the view ID, so view 1005 becomes "BOT_1005". A bot seen again
            // under a different view ID matches no existing racer and is added as new.
            if (isBot)
            {
                // Bots get a generic ID
                playerUniqueID = "BOT_" + carViewID.ToString();
            }
            else
            {
                // Human Player (Local or Remote)
                playerUniqueID = syncedUserID;
            }

            // Debug log to verify
            Debug.Log($"[RPC] Registered Car {carViewID}. UserID: {playerUniqueID}");

            // The cloud check sets matchCompleted for both reconnecting and new racers.
            bool apiFinished = CheckIfUserFinishedViaCloud(playerUniqueID);
            // 1. Try to find an existing racer in the list who matches this player
            Racer_Position racer = positions.FirstOrDefault(x => x.UserID == playerUniqueID);

            // A reconnect updates only this racer's view ID, connection flag and name; position,
            // times and points carry over.
            if (racer != null)
            {
                // BINGO! Found them. This is a RECONNECT.
                Debug.Log($"[RPC] Re-binding existing racer '{racerName}' to new ViewID {carViewID}");

                // UPDATE THIS SPECIFIC RACER (Do NOT update others)
                racer.PhotonViewID = carViewID; // <--- The most critical part
                racer.isDisconnected = false; // <--- Green dot again
                racer.Name = racerName; // Ensure name is fresh

                // This branch only sets finished; a racer already marked finished stays finished
                // whatever the cloud check returns.
                if (apiFinished)
                {
                    racer.matchCompleted = true;
                }
            }
            else
            {
                // Not found! This is a BRAND NEW player.
                Racer_Position rp = new Racer_Position();
                rp.ID = registeredViewIDs.Count - 1;
                // An empty name falls back to "Player" plus the actor number, for example
                // "Player3".
                rp.Name = string.IsNullOrEmpty(racerName) ? ("Player" + actorNumber) : racerName;
                rp.Position = 0f;
                rp.CurrentTime = 0f;
                rp.BestTime = 0f;
                rp.PhotonViewID = carViewID;
                rp.isBot = isBot;
                rp.matchCompleted = apiFinished;
                rp.isDisconnected = false;
                rp.UserID = playerUniqueID;

                // The same object goes into both lists, so later edits through either list affect
                // both.
                positions.Add(rp);
                sortedPositions.Add(rp);
            }

            RefreshAudioList();
            UpdateInternalLists();

            // Handle Checkin UI
            SpectatorManager specMgr = FindFirstObjectByType<SpectatorManager>();

            // Marks the player checked in on the start screen right away if that screen is
            // showing.
            if (startUI != null && startUI.activeInHierarchy)
            {
                Start_Finish_UI point_UI = startUI.GetComponent<Start_Finish_UI>();
                if (point_UI != null)
                {
                    point_UI.SetPlayerCheckedIn(playerUniqueID);
                }
            }

            // A second check-in attempt also runs after a delay.
            StartCoroutine(DelaySetupCheckIn(playerUniqueID));
        }

        /// <summary>
        /// Waits 3 seconds, then repeats the start-screen check-in if that screen is active at that
        /// moment. The call is made again even when the immediate attempt already ran.
        /// </summary>
        public IEnumerator DelaySetupCheckIn(string playerUniqueID)
        {
            yield return new WaitForSeconds(3f);

            if (startUI != null && startUI.activeInHierarchy)
            {
                Debug.Log("Reconnected so start UI check in call");
                Start_Finish_UI point_UI = startUI.GetComponent<Start_Finish_UI>();
                if (point_UI != null)
                {
                    point_UI.SetPlayerCheckedIn(playerUniqueID);
                }
            }
        }

        /// <summary>
        /// Restores this client's progress after a reconnect. Empty or unparseable JSON returns
        /// early and leaves canSyncProgress unchanged. On success it stores the progress, restores
        /// damage on the locally owned car, recalculates the lap start time and checks the current
        /// lap's sync flag; only then is syncing enabled.
        /// </summary>
        [PunRPC]
        public void Rpc_ReceiveRestoredData(string json)
        {
            Debug.Log("<color=cyan>--- [RPC DEBUG] START: Rpc_ReceiveRestoredData ---</color>");

            // 1. Log the raw JSON content
            Debug.Log($"[RPC] Raw JSON Received: '{json}'");

            // 2. Check for empty data
            if (string.IsNullOrEmpty(json))
            {
                Debug.LogError("<color=red>[RPC] Error: Received JSON is NULL or EMPTY.</color>");
                return;
            }

            // 3. Attempt Parsing
            IndividualMatchResult restored = JsonUtility.FromJson<IndividualMatchResult>(json);

            if (restored == null)
            {
                Debug.LogError("<color=red>[RPC] Error: JsonUtility parsed data as NULL. Class definition might not match JSON structure.</color>");
                return;
            }

            // 4. Verify Success
            Debug.Log("<color=green>[RPC] JSON Parsed Successfully!</color>");
            Debug.Log($"   - Checkpoints Passed: {restored.checkpoints_passed}");
            Debug.Log("   - Total Laps Data: " + (restored.lap_details != null ? restored.lap_details.Count.ToString() : "NULL"));

            myLiveProgress = restored;

            GameObject myCar = null;
            if (myCar == null)
            {
                // Inactive objects are searched too, and the first Car_Position whose PhotonView
                // is owned by this client is taken.
                Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);

                foreach (Car_Position cp in allCars)
                {
                    if (cp.photonView.IsMine)
                    {
                        myCar = cp.gameObject;
                        break;
                    }
                }
            }

            if (myCar != null)
            {
                CarDamage carDmg = myCar.GetComponent<CarDamage>();
                if (carDmg != null)
                {
                    carDmg.RestoreDamageState();
                }
            }

            // Runs after myLiveProgress is assigned, so the recalculation works from the restored
            // data.
            RecalculateLapStartTime();

            CheckAndFixMissingApiProgress();
            // Set last, after the restore and the sync check above have finished.
            canSyncProgress = true;
            Debug.Log("<color=yellow>[RaceManager] Restoration Complete. Syncing is now ENABLED.</color>");

        }

        /// <summary>
        /// Records in room properties that this user's lap was synced: user "u7" on lap 3 writes
        /// Sync_u7_L3 = true. CheckAndFixMissingApiProgress reads the same key format.
        /// </summary>
        public void MarkLapAsSynced(int lapNumber)
        {
            string myID = GameSessionManager.Instance.userID;

            string key = $"Sync_{myID}_L{lapNumber}";

            // Save to Room Memory (Visible to all, persists while we are in room)
            Photon.Realtime.Room currentRoom = PhotonNetwork.CurrentRoom;

            ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
            props.Add(key, true);
            currentRoom.SetCustomProperties(props);

            Debug.Log($"<color=green>[Sync] Photon Saved: {key} = TRUE</color>");
        }

        /// <summary>
        /// Compete mode only: if the room has no true Sync_ flag for the current lap of this
        /// client's car, the progress API is sent again with false. It returns early when no local
        /// car is found.
        /// </summary>
        public void CheckAndFixMissingApiProgress()
        {
            GameObject myCar = CarFinder.GetMyCar();
            if (myCar == null) return;

            Car_Position carPos = myCar.GetComponent<Car_Position>();

            string myID = GameSessionManager.Instance.userID;

            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                string key = $"Sync_{myID}_L{carPos.currentLap}";

                bool isSynced = false;
                Photon.Realtime.Room currentRoom = PhotonNetwork.CurrentRoom;

                if (currentRoom.CustomProperties.ContainsKey(key))
                {
                    // The stored value is cast to bool, which matches what MarkLapAsSynced writes.
                    isSynced = (bool)currentRoom.CustomProperties[key];
                }

                if (isSynced == false)
                {
                    Debug.LogError($"⚠️ [Sync] Mismatch found for {myID} on Lap {carPos.currentLap}. Fixing API...");
                    SendProgressAPI(false);
                }
            }
        }

        /// <summary>
        /// Shows a timed banner for "finished", with the player name inserted at {0}, or for
        /// "timerExpired", as plain text. Any other message type, or missing text objects, shows
        /// nothing.
        /// </summary>
        [PunRPC]
        public void Rpc_ShowRaceNotification(string playerName, string messageType)
        {
            if (notificationTextParent == null || notificationText == null) return;

            string localizationKey = "";

            // Determine which text to show
            if (messageType == "finished")
            {
                localizationKey = "GameScreen_NotificationFinished";
            }
            else if (messageType == "timerExpired")
            {
                localizationKey = "GameScreen_NotificationMatchTimerExpired";
            }
            else
            {
                return; // Invalid message type
            }

            // Formatting (Placeholder 0 replacement)
            string finalString;
            if (messageType == "finished")
            {
                // Format: "{0} Reached Finish Line!"
                string str = LocalizationManager.Instance.GetText(localizationKey);
                finalString = string.Format(str, playerName);
            }
            else
            {
                // Format: "Match Time Is Finished" (No placeholder)
                finalString = LocalizationManager.Instance.GetText(localizationKey);
            }

            // Update UI
            notificationText.text = finalString;
            notificationTextParent.SetActive(true);

            // Reset the Hiding Timer
            // Restarting the routine resets the timer if a new message comes in
            StopCoroutine("HideNotificationRoutine");
            // StopCoroutine with a string only stops coroutines started under that same string
            // name. Both calls therefore use the name form, which restarts the hide timer on every
            // new message.
            StartCoroutine("HideNotificationRoutine");
        }

        /// <summary>
        /// Tells every other client, not this one, that this player's connection is poor. It does
        /// nothing when there is no view or the client is outside a connected room.
        /// </summary>
        private void NotifyOthersLowInternet()
        {
            if (raceManagerPhotonView == null || !PhotonNetwork.IsConnected || !PhotonNetwork.InRoom) return;

            string myName = GetMyPlayerNameFromAPI();

            raceManagerPhotonView.RPC("Rpc_NotifyLowInternet", RpcTarget.Others, myName);
        }

        [PunRPC]
        public void Rpc_NotifyLowInternet(string playerName)
        {
            QueueLowInternetNotification(playerName);
        }

        /// <summary>
        /// Counterpart of the low-connection warning, sent to the same set of clients after
        /// recovery, under the same guards.
        /// </summary>
        private void NotifyOthersInternetRecovered()
        {
            if (raceManagerPhotonView == null || !PhotonNetwork.IsConnected || !PhotonNetwork.InRoom) return;

            string myName = GetMyPlayerNameFromAPI();

            raceManagerPhotonView.RPC("Rpc_NotifyInternetRecovered", RpcTarget.Others, myName);
        }

        [PunRPC]
        public void Rpc_NotifyInternetRecovered(string playerName)
        {
            ClearRemoteLowInternetNotification(playerName);
        }

        /// <summary>
        /// Starts reporting API completion to the host. It returns if the report is already
        /// confirmed, and it stops any earlier report routine so only one retry loop runs.
        /// </summary>
        public void NotifyHostMyAPIComplete()
        {
            if (apiReportConfirmed) return;

            Debug.Log("[RaceManager] My API Result finished. Notifying Host (Safely)...");

            if (apiReportCoroutine != null) StopCoroutine(apiReportCoroutine);

            apiReportCoroutine = StartCoroutine(SafeAPIReportRoutine());
        }

        /// <summary>
        /// Sends Rpc_ReportAPIStatus to the master client up to 5 times, 1.5 s apart, until
        /// apiReportConfirmed turns true, so about 7.5 s at most. A disconnect ends the loop early.
        /// If this client has become master while unconfirmed, it processes the report locally and
        /// exits with no timeout handling. If the report is still unconfirmed afterwards, it hides
        /// the loaders, shows an error and starts AutoRetryConnection.
        /// </summary>
        private IEnumerator SafeAPIReportRoutine()
        {
            waitingForHostConfirmation = true;
            apiReportConfirmed = false;

            int retryCount = 0;
            int maxRetries = 5;

            while (!apiReportConfirmed && retryCount < maxRetries)
            {
                // 1. Check if I cannot connect to Online Service
                if (!PhotonNetwork.IsConnected)
                {
                    break; // Stop trying to RPC. Wait for reconnect via other logic.
                }

                // 2. ONLY Send RPC if connected
                if (PhotonNetwork.IsConnected)
                {
                    raceManagerPhotonView.RPC("Rpc_ReportAPIStatus", RpcTarget.MasterClient);
                }

                yield return new WaitForSeconds(1.5f);

                // 3. Host disconnected but still connected to server so become host
                if (!apiReportConfirmed && PhotonNetwork.IsMasterClient)
                {
                    Debug.Log("[API] Host disconnected. I am now Host. Processing locally.");
                    // A default PhotonMessageInfo stands in for the sender because the call is
                    // local, not received.
                    Rpc_ReportAPIStatus(new PhotonMessageInfo()); // Call locally
                    yield break;
                }

                retryCount++;
            }

            // Only a client that is still connected clears the waiting flag; after a disconnect it
            // stays true.
            if (PhotonNetwork.IsConnected)
                waitingForHostConfirmation = false;
            // Handle Timeout
            if (!apiReportConfirmed)
            {
                Debug.LogError("❌ [Host] Connection Timeout! Host did not acknowledge API completion.");

                UiManager.Instance.SetLoadingScreen(false);
                if (loader) loader.SetActive(false);

                // Show Common Panel Error
                if (commonPanel != null && commonPanelMessage != null)
                {
                    commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_DataNotSentReconnect");
                    commonPanel.SetActive(true);
                }

                // Timer logic for Host
                StartCoroutine(AutoRetryConnection());
            }
        }

        /// <summary>
        /// Polls internet availability once a second until GLOBAL_TIMEOUT_LIMIT seconds have
        /// passed; a limit of 5 gives checks at 0 through 4 seconds. On success it hides the panel
        /// and calls OnConnectionLostRetry. On timeout it shows the disqualified message, waits,
        /// runs FullMemoryCleanup to completion and leaves the room as a grace disconnect.
        /// </summary>
        private IEnumerator AutoRetryConnection()
        {
            float timer = 0f;
            float maxWaitTime = GLOBAL_TIMEOUT_LIMIT; // 30 Seconds
            bool connected = false;

            Debug.Log("⏳ [AutoRetry-Host] Starting 30s Network Check...");

            // Loop for 30 seconds
            while (timer < maxWaitTime)
            {
                // Check if Internet/Photon is back
                if (UiManager.Instance.IsInternetAvailable())
                {
                    connected = true;
                    // The first success ends the wait immediately.
                    break; // Exit loop immediately
                }

                // Wait 1 second and increment timer
                yield return new WaitForSeconds(1f);
                timer += 1f;
            }

            if (connected)
            {
                Debug.Log("✅ [AutoRetry-Host] Internet Detected! Retrying Host Notification...");

                // Hide Panel
                if (commonPanel != null) commonPanel.SetActive(false);

                // Retry the logic
                OnConnectionLostRetry();
            }
            else
            {
                Debug.LogError("❌ [AutoRetry-Host] 30s Timeout. Disqualifying user.");

                if (commonPanel != null && commonPanelMessage != null)
                {
                    // Reveal Final Error State
                    commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_DataNotSentDisqualified");
                    commonPanel.SetActive(true);
                }

                // Wait 3 seconds for user to read text
                yield return new WaitForSeconds(3f);

                // --- CLEANUP ---
                yield return StartCoroutine(FullMemoryCleanup());
                // This wait uses real time, so it still elapses if timeScale is zero.
                yield return new WaitForSecondsRealtime(3f);

                if (loader) loader.SetActive(false);

                // Leave the room here.
                Debug.Log("[QUIT] Auto-Retry Failed. Leaving Room.");
                // The grace flag is set before LeaveRoom, so it is already true while the leave is
                // handled.
                GameSessionManager.Instance.isGraceDisconnect = true;
                PhotonNetwork.LeaveRoom();
            }
        }
    }
}
