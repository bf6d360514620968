using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using Photon.Pun;
using UnityEngine.SceneManagement;
using TMPro;
using ExitGames.Client.Photon;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Photon.Realtime;


namespace IxveTo
{
    #region Race Manager
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        #region  RaceManager Popup UIs Specation Mode
        #region Qualifier / Spectator

        private IEnumerator ShowSpectatorQualifiersSummary()
        {
            Debug.Log("ShowSpectatorQualifiersSummary Started");
            yield return new WaitForSeconds(0f);

            var MatchData = GameData.Instance.getParticipantDetails.data;

            SpectatorModeResultsPayload payload = new SpectatorModeResultsPayload
            {
                match_id = MatchData.match_id,
                stage_id = MatchData.stage_id
            };

            SpectatorModeResultsAPI.Instance.APIforSpectatorModeResults(payload);
        }
        public IEnumerator SpectatorQualifierAPICallBack()
        {
            yield return new WaitForSeconds(GLOBAL_TIMEOUT_LIMIT);
            StartCoroutine(ShowSpectatorWinnerSummary());
        }
        private IEnumerator ShowSpectatorWinnerSummary()
        {
            Debug.Log("ShowSpectatorWinnerSummary Started");
            var summaryResponse = GameData.Instance.spectatorMatchSummaryResponse;

            if (summaryResponse == null || summaryResponse.data == null || !summaryResponse.data.is_final)
            {
                Debug.Log("⛔ Not final stage or no data → Sequence complete.");
                if (GameSessionManager.Instance.isSpectator)
                {
                    StartCoroutine(SpectatorExitSequence());
                }

                yield break;
            }

            if (spectatorQualifierPopup != null)
            {
                spectatorQualifierPopup.SetActive(false);
            }

            if (spectatorFinalResultsPopup != null)
            {
                spectatorFinalResultsPopup.SetActive(true);
                Debug.Log("✅ Spectator Final Popup Opened");

                SpectatorWinnerResultsScript.Instance?.WinnerPopulateUI(summaryResponse);

                yield return new WaitForSeconds(GLOBAL_TIMEOUT_LIMIT);

                if (GameSessionManager.Instance.isSpectator)
                {
                    StartCoroutine(SpectatorExitSequence());
                }
            }

        }

        public IEnumerator SpectatorExitSequence()
        {
            Debug.Log("ExitSequence");
            yield return StartCoroutine(GracefulCleanupAndQuit());

        }
        #endregion
        #endregion


        #region COMMON LOGIC — Helpers
        /// <summary>Returns total accumulated points for a user. Reads from GameData host response first, falls back to sharedPlayerPoints.</summary>
        private int GetPointsForUser(string userId, HostFinalSummaryPayload sourceData)
        {
            // Primary source: raw host leaderboard from GameData
            if (sourceData != null)
            {
                var hostData = GameData.Instance.hostMatchResponse?.data;
                if (hostData != null)
                {
                    var entry = hostData.Find(x => x.user_id == userId);
                    if (entry != null) return entry.points;
                }
            }
            // Fallback: locally synced dictionary
            return sharedPlayerPoints.ContainsKey(userId) ? sharedPlayerPoints[userId] : 0;
        }



        private string FormatTime(float timeInSeconds)
        {
            // If time is invalid (e.g. 0 or negative), return placeholder
            if (timeInSeconds <= 0f) return "--:--:--";

            TimeSpan ts = TimeSpan.FromSeconds(timeInSeconds);
            // Format: Minutes : Seconds . Hundredths (00:00.00)
            return string.Format("{0:00}:{1:00}.{2:00}", (int)ts.TotalMinutes, ts.Seconds, ts.Milliseconds / 10);
        }



        private string FormatPoints(int points)
        {
            if (points >= 1000)
            {
                float k = points / 1000f;
                return k.ToString("0.#") + "k"; // 1000 -> 1k, 1500 -> 1.5k
            }
            return points.ToString();
        }
        #endregion


        #region SINGLE PLAYER & SHARED LOGIC

        private void UpdateFinalLeaderboardUITimeTrail()
        {
            Debug.Log("<color=cyan>=== [UI UPDATE] Single Player Leaderboard (Direct) ===</color>");

            if (winnerUI == null) return;
            Start_Finish_UI uiManager = winnerUI.GetComponent<Start_Finish_UI>();
            if (uiManager == null) return;

            // 1. ACTIVATE UI (HARDCODED)
            uiManager.gameObject.SetActive(true);

            // 2. FORCE SHOW EXIT BUTTON (Since Host Timer is Dead)
            uiManager.exitButton.SetActive(true);

            // 3. CLEARANCE: Destroy all active rows without recording them into an array
            foreach (Transform child in uiManager.contentParent) Destroy(child.gameObject);

            // 5. PROCEED WITH DIRECT LOCAL UI UPDATE (Bypass GameData.MatchData completely)
            var rowObj = Instantiate(uiManager.rowPrefab, uiManager.contentParent);
            var rowUI = rowObj.GetComponent<WinnerboardRowUI>();

            if (rowUI != null && rowUI.menuBtn != null)
            rowUI.menuBtn.gameObject.SetActive(false);

            if (rowUI != null)
            {
                if (rowUI.posText) rowUI.posText.text = "1";
                if (rowUI.nameText) rowUI.nameText.text = playerName;

                // --- SIMPLE TIME FORMATTING ---
                TimeSpan ts = TimeSpan.FromSeconds(currentTime);
                string timeStr = string.Format("{0:00}:{1:00}:{2:00}", (int)ts.TotalMinutes, ts.Seconds, ts.Milliseconds / 10);
                // ------------------------------

                if (rowUI.timeText) 
                    rowUI.timeText.text = timeStr;
                
                // Update Status Text to show Race Completion
                if (rowUI.statusText) 
                    rowUI.statusText.text = LocalizationManager.Instance.GetText("GameScreen_MatchcompletedText");


                if (rowUI.pointsText) 
                    rowUI.pointsText.gameObject.SetActive(false);
                if (rowUI.highlightImg) 
                    rowUI.highlightImg.SetActive(true);
            }
            int WalletScores = PlayerPrefs.GetInt("TotalScores");
            if (uiManager.totalScores)
            {
                uiManager.totalScores.text = "Total Coins : " + WalletScores;
            }

        }




        private IEnumerator Race_Finish_Manager(List<Racer_Position> finalResultsSnapshot)
        {
            if (winnerUI != null)
            {
                Start_Finish_UI uiManager = winnerUI.GetComponent<Start_Finish_UI>();
                uiManager.startButton.SetActive(false);
                uiManager.raceUI.SetActive(false);
            }
            

            if (mobileControls != null)
                mobileControls.SetActive(false);
            // --- WAIT BEFORE SHOWING UI ---
            yield return new WaitForSeconds(5f);

            if (winnerUI != null)
            {
                Start_Finish_UI uiManager = winnerUI.GetComponent<Start_Finish_UI>();
                this.congratsPopup.SetActive(false);
                this.winnerUI.SetActive(true);
                CloseActivePauseMenuPopups();
                uiManager.finishRaceMenu.SetActive(true);

                uiManager.totalScores.text = "Total Coins : " + PlayerPrefs.GetInt("TotalScores");
            }


            this.currentMode = ResultMode.Congratulation;
            Debug.Log("Congralutioncoming");
            this.winnerUIHeader.GetComponent<TextMeshProUGUI>().text = LocalizationManager.Instance.GetText("GameScreenCongratsTitleText");
            
            // Pass the single-player snapshot
            Update_Final_Leaderboard_UI(finalResultsSnapshot, null);
        }
        #endregion

        #region Notification Logic
        // PUBLIC: Call this from other scripts instead of directly assigning text.
        public void QueueNotification(string message)
        {
            notificationQueue.Enqueue(message);

            // If we aren't currently showing a notification, start the processor.
            if (!isShowingNotification)
            {
                StartCoroutine(ProcessNotificationQueue());
            }
        }

        IEnumerator ProcessNotificationQueue()
        {
            isShowingNotification = true;

            while (notificationQueue.Count > 0)
            {
                string msgToShow = notificationQueue.Dequeue();

                // 1. Show the Message
                if (notificationText != null)
                {
                    notificationText.text = msgToShow;
                    notificationTextParent.SetActive(true);
                }

                yield return new WaitForSeconds(7f);
            }

            // 3. Clean up when queue is empty
            if (notificationText != null)
            {
                notificationTextParent.SetActive(false);
            }

            isShowingNotification = false;
        }
        #endregion







        #region Common Logics for all Modes
        public Color GetPlayerColor(int actorNumber)
        {
            if (playerColors == null || playerColors.Length == 0) return Color.white;
            int index = ((actorNumber - 1) % playerColors.Length + playerColors.Length) % playerColors.Length;
            return playerColors[index];
        }

        string GetMyPlayerNameFromAPI()
        {
            if (GameSessionManager.Instance == null) return "Unknown";

            string myUID = GameSessionManager.Instance.userID;

            // 1. Try to get name from API Data
            if (GameData.Instance != null && GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                foreach (var participant in GameData.Instance.getParticipantDetails.data.participants)
                {
                    if (participant.player_id == myUID)
                        return participant.player_name;
                }
            }

            // 2. Fallback
            Debug.LogWarning("Could not find my name in GameData API List. Using Fallback.");
            return "Player " + PhotonNetwork.LocalPlayer.ActorNumber;
        }

        string GetUserIDByName(string racerName)
        {
            // 1. Broadest Match: Check GameData API First (This is usually most reliable for Pre-filled rows)
            if (GameData.Instance != null && GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                foreach (var p in GameData.Instance.getParticipantDetails.data.participants)
                {
                    if (p.player_name == racerName)
                        return p.player_id;
                }
            }

            // 2. Fallback: Check Live Players (If API fails/missing)
            foreach (var p in PhotonNetwork.PlayerList)
            {
                if (p.NickName == racerName)
                    return p.UserId;
            }

            // 3. Last Resort: nothing found, return empty.
            Debug.LogWarning($"[ID Lookup] Could not find UserID for Name: {racerName}");
            return "";
        }

        string GetMyTeamID(string uid)
        {
            // 1. Search the Participant List from API
            if (GameData.Instance != null && GameData.Instance.getParticipantDetails != null &&
                GameData.Instance.getParticipantDetails.data != null && GameData.Instance.getParticipantDetails.data.participants != null)
            {
                foreach (var participant in GameData.Instance.getParticipantDetails.data.participants)
                {
                    if (participant.player_id == uid)
                    {
                        return participant.team_id;
                    }
                }
            }

            return ""; // Returns empty if not found
        }
        #endregion

        #region LIVE DATA TRACKING (Client Side)
        public void InitializeLiveData()
        {
            if (isReconnecting && myLiveProgress != null && !string.IsNullOrEmpty(myLiveProgress.match_id))
            {
                Debug.Log($"<color=green>[InitializeLiveData] Skipping Reset. Preserving Restored Data (CP: {myLiveProgress.checkpoints_passed})</color>");

                // Sync UI Headers
                RecalculateLapStartTime();
                return;
            }

            Debug.Log("InitializeLiveData (Fresh Start)");
            canSyncProgress = true;

            // 1. Create Base Template
            myLiveProgress = new IndividualMatchResult();

            myLiveProgress.match_id = GameSessionManager.Instance.matchID;
            myLiveProgress.user_id = GameSessionManager.Instance.userID;
            myLiveProgress.team_id = GetMyTeamID(myLiveProgress.user_id);
            myLiveProgress.match_end = false;
            myLiveProgress.clean_race = 1;
            myLiveProgress.fastest_lap = 0f;
            myLiveProgress.damage_percentage = 0;
            myLiveProgress.checkpoints_passed = 0;
            myLiveProgress.result_position = 0;

            if (currentTime > 0f)
            {
                Debug.Log("Current time greater");
                currentLapStartTimeSec = 0f;
            }
            else
            {
                Debug.Log("Current time lesser");
                currentLapStartTimeSec = currentTime;
            }

            if (GameSessionManager.Instance.currentGameMode == GameMode.TrainingMode)
            {
                SyncProgressToHost();
            }
        }

        public void InitializeLiveDataAfterReconnect()
        {
            Debug.Log("InitializeLiveData (Fresh Start)");
            RecalculateLapStartTime();
            // 1. Create Base Template
            myLiveProgress = new IndividualMatchResult();

            myLiveProgress.match_id = GameSessionManager.Instance.matchID;
            myLiveProgress.user_id = GameSessionManager.Instance.userID;
            myLiveProgress.team_id = GetMyTeamID(myLiveProgress.user_id);
            myLiveProgress.match_end = false;
            myLiveProgress.clean_race = 1;
            myLiveProgress.fastest_lap = 0f;
            myLiveProgress.damage_percentage = 0;
            myLiveProgress.checkpoints_passed = 0;
            myLiveProgress.result_position = 0;          

            SyncProgressToHost();
        }

        // Recalculate when Lap Started based on restored lap history.
        private void RecalculateLapStartTime()
        {
            Debug.Log("RecalculateLapStartTime");
            if (myLiveProgress == null || myLiveProgress.lap_details == null || myLiveProgress.lap_details.Count == 0)
            {
                Debug.Log("RecalculateLapStartTime_Progress_Null");
                currentLapStartTimeSec = 0f;
            }
            else
            {
                Debug.Log("RecalculateLapStartTime_Progress_Not_Null");
                // 1. Sum the durations of all COMPLETED laps
                float totalPastDuration = 0f;

                foreach (var lap in myLiveProgress.lap_details)
                {
                    // We only care about laps that are finished/closed
                    if (lap.Status == "Completed")
                    {
                        totalPastDuration += lap.time_ms;
                    }
                }

                // 2. Since the current lap is "Ongoing", its start time is simply 
                // the total of all completed laps prior to it.
                currentLapStartTimeSec = totalPastDuration;
            }

            Debug.Log($"<color=yellow>[RaceManager] Restored Lap Timer. Current Lap Started at: {currentLapStartTimeSec}s (Global Time: {currentTime}s)</color>");
        }

        public void RequestDataFromHost()
        {
            string myUID = GameSessionManager.Instance.userID;
            string my_key = "RaceData_" + myUID;

            // Pause sync while we check for backup
            canSyncProgress = false;

            Debug.Log($"[Client] Checking Photon Server for Key: {my_key}");

            // Check Photon Custom Properties (The Backup)
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(my_key))
            {
                string jsonBackup = (string)PhotonNetwork.CurrentRoom.CustomProperties[my_key];

                Debug.Log($"<color=green>[Client] Found Data on Server! Restoring...</color>");
                Rpc_ReceiveRestoredData(jsonBackup);
            }
            else
            {
                Debug.LogWarning("[Client] No data found on Server (First time joining?). Starting Fresh.");
                canSyncProgress = true; // No data to restore, so we are Live!

                // Initialize fresh data
                InitializeLiveDataAfterReconnect();
            }
        }


        // --- UPDATE CALLS (Simplified) ---

        // Call this whenever damage changes (Physics.cs)
        // Force Sends to Host API
        public void UpdateLiveDamage(float currentDamage)
        {
            myLiveProgress.damage_percentage = (int)currentDamage;
            bool isClean = myLiveProgress.damage_percentage == 0;
            bool hasNoPenalties = myLiveProgress.penalties == 0;
            if(GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
            {
                myLiveProgress.clean_race = isClean ? 1 : 0;
            }
            else
            {
                myLiveProgress.clean_race = (isClean && hasNoPenalties) ? 1 : 0;
            }
            
            // Sync to Host (Strategy #1)
            SyncProgressToHost();
        }

        // Force Sends to Host API
        public void UpdateLiveCheckpoint(int totalPassed)
        {
            Debug.Log("UpdateLiveCheckpoint : " + totalPassed.ToString());
            myLiveProgress.checkpoints_passed = totalPassed;
            SyncProgressToHost();
        }

        public void UpdateLiveLap(int lapNumber, int checkpointsForThisLap, bool isFinished)
        {
            // 1. Calculate Duration
            float durationSec = currentTime - currentLapStartTimeSec;
            if (durationSec < 0) durationSec = 0;
            Debug.Log($"<color=red>Lap {lapNumber} Duration: {durationSec} (Total: {currentTime})</color>");

            // 2. Find or Create the Row
            var existingLap = myLiveProgress.lap_details.Find(x => x.lap_number == lapNumber);

            if (existingLap != null)
            {
                // --- UPDATE EXISTING ROW ---
                existingLap.time_ms = durationSec;
                existingLap.checkpoints_passed = checkpointsForThisLap; // <--- Updates CP row by row

                if (isFinished)
                {
                    existingLap.Status = "Completed";
                }
                else
                {
                    // Keep Ongoing until finished
                    existingLap.Status = "Ongoing";
                }
            }
            else
            {
                // --- CREATE NEW ROW ---
                var newLap = new LapDetail
                {
                    lap_number = lapNumber,
                    time_ms = durationSec,
                    Status = isFinished ? "Completed" : "Ongoing",
                    checkpoints_passed = checkpointsForThisLap // <--- Saves CP row by row
                };
                myLiveProgress.lap_details.Add(newLap);
            }

            // 3. Handle Finish Logic
            if (isFinished)
            {
                if (durationSec > HOST_FINAL_SUMMARY_DELAY_SECONDS)
                {
                    if (durationSec < myLiveProgress.fastest_lap || myLiveProgress.fastest_lap == 0f)
                        myLiveProgress.fastest_lap = durationSec;
                }

                // Reset timer for the NEXT lap
                currentLapStartTimeSec = currentTime;
            }

            // Force Sends to Host API
            SyncProgressToHost();
        }


        // Call this when player overtakes someone
        // Force Sends to Host API
        public void AddOvertake(int count)
        {
            totalOvertakes += count;

            // Convert int to String for the DTO
            myLiveProgress.over_takes = totalOvertakes.ToString();

            // Sync to Host
            SyncProgressToHost();
        }
        #endregion
        
        
        #region Backend API
        /// <summary>
        /// Sends progress to API. 
        /// Handles both running state and ending state.
        /// </summary>
        public void SendProgressAPI(bool isMatchEnd)
        {
            // --- BUILD RAW PAYLOAD ---
            var payload = new RaceProgressPayload
            {
                match_id = myLiveProgress.match_id,
                team_id = myLiveProgress.team_id,
                user_id = myLiveProgress.user_id,
                match_end = isMatchEnd,
                damage_percentage = myLiveProgress.damage_percentage,
                checkpoints_passed = myLiveProgress.checkpoints_passed
            };
            payload.lap_details.AddRange(myLiveProgress.lap_details);
            Debug.Log($"[API] Sending Progress Update. Total Laps in payload: {payload.lap_details.Count}");
            if (PlayerProgressUpdateAPI.Instance)
            {
                PlayerProgressUpdateAPI.Instance.APIforPlayerProgressUpdate(payload);
            }
        }
        #endregion

        #region COMPLETION EVENT LOGIC (Server Sync)

        public void SendLocalMatchResult(string statusLogicString, int overrideRank = 0)
        {
            if (GameSessionManager.Instance.currentGameMode == GameMode.TrainingMode)
            {
                trainingRaceEnded = true;
            }
            if (localFinishTriggered) return; // Already done

            localFinishTriggered = true;

            // 1. SET FLAG & TIME
            // Set the boolean flag so the DTO knows it's positively a finish
            myLiveProgress.match_end = true;

            // Format Time
            myLiveProgress.finish_time = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            myLiveProgress.total_time = ((long)(currentTime * 1000)).ToString();

            // Final Sync of data
            SyncProgressToHost();
            Debug.Log("total_time : " + myLiveProgress.total_time);


            
            // --- SCENARIO 1: COMPETE (Photon Server) ---
            // If they "complete", we strictly use the SERVER's time.
            if (statusLogicString == "completed")
            {
                if (GameSessionManager.Instance.currentGameMode == GameMode.TrainingMode)
                {
                    Debug.Log("SendLocalMatchResult_Compete");
                    // Send SUCCESS to Server
                    double finalRaceTime = currentTime;
                    Hashtable propsToSet = new Hashtable
                    {
                        { "FinishedTime", finalRaceTime },
                        { "FinishedStatus", "completed" }
                    };
                    PhotonNetwork.LocalPlayer.SetCustomProperties(propsToSet);
                   
                }
                else
                {
                    // --- TIME CHALLENGE / SINGLE PLAYER PATH ---
                    // We bypass Photon sync because you aren't racing others!
                    Debug.Log("[SinglePlayer] Race Finished.");

                    // Wir speichern das Zeit-Ergebnis lokal in unserem Ergebnis-Management-Objekt ab
                    if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap && overrideRank > 0)
                    {
                        myLiveProgress.result_position = overrideRank;
                    }
                    else
                    {
                        myLiveProgress.result_position = 1;
                    }
                    
                    
                    // Tell API we finished
                    SendSinglePlayerHostSummary(statusLogicString);
                }
            }
            // --- SCENARIO 2: OTHER MODES (Local Trackers) ---
            // If "Exit Race" or "Timeout", we trust the Local Timer/Placeholder.
            else
            {
                // We don't change FinishedTime (Server doesn't know us if we exited)
                // We simply send our Placeholder Rank immediately.

                myLiveProgress.result_position = 0; // Indicates they didn't complete

                if (GameSessionManager.Instance.currentGameMode == GameMode.TrainingMode)
                {
                    // Send API immediately
                    SendAPI_Internal();
                }
                else
                {
                    SendSinglePlayerHostSummary(statusLogicString); // Fallback
                }
            }
        }

        #endregion

        #region RMG API DATA TRANSFER

        public override void OnPlayerPropertiesUpdate(Player targetPlayer, ExitGames.Client.Photon.Hashtable changedProps)
        {
            string racerName = string.IsNullOrEmpty(targetPlayer.NickName) ? $"Actor {targetPlayer.ActorNumber}" : targetPlayer.NickName;
            Debug.Log("OnPlayerPropertiesUpdate for: " + racerName);


            // 1. Check if this change contains our completion status
            if (changedProps.ContainsKey("FinishedStatus"))
            {
                object statusObj = changedProps["FinishedStatus"];
                if (statusObj != null && (string)statusObj == "completed")
                {
                    Debug.Log($"[Sync] {racerName} status: Completed");

                    // Send the real username to the RPC so the UI knows the right racer
                    string realUsername = targetPlayer.NickName; // Start with fallback

                    Racer_Position matchingRacer = positions.FirstOrDefault(x => x.UserID == targetPlayer.UserId);
                    if (matchingRacer != null)
                    {
                        realUsername = matchingRacer.Name; // Overwrite with the racer's display name
                    }

                    // Pass the explicit name to the UI Script
                    if (targetPlayer.IsLocal)
                        raceManagerPhotonView.RPC("Rpc_ShowRaceNotification", RpcTarget.All, realUsername, "finished");

                    // --- VICTORY LAP INITIALIZATION (local only — no RPCs) ---
                    if (targetPlayer.IsLocal)
                    {
                        Debug.Log("✅ [Victory Lap] Server confirmed finish. Enabling AI for my car.");

                        // targetPlayer is already verified to be this local client — no further
                        // ownership check needed. EnableVictoryLap handles NonAlloc + AI internally.
                        if (playerPosition != null)
                        {
                            EnableVictoryLap(playerPosition.gameObject, false);
                        }
                    }
                }
            }

            // 1. Check if the Finish Time was updated
            if (changedProps.ContainsKey("FinishedTime"))
            {
                // A. Time is SET (Valid)
                if (changedProps["FinishedTime"] != null)
                {
                    // A. Safe Flag Check (Only for Local Player)
                    if (targetPlayer.IsLocal)
                    {
                        Debug.Log("✅ [Sync] Server confirmed my Finish Time! Safety Flag Set.");
                        finishConfirmedByServer = true;
                    }

                    // B. Trigger Ranking Only for Local Player
                    if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("FinishedTime") &&
                        PhotonNetwork.LocalPlayer.CustomProperties["FinishedTime"] != null &&
                        !apiPlayerResultAlreadySent)
                    {
                        Debug.Log("FinishedTime_CalculateDecentralizedRank: Triggering ranking calculation.");
                        CalculateDecentralizedRank();
                    }

                }
                // B. Time is NULL
                else
                {
                    if (targetPlayer.IsLocal)
                    {
                        Debug.Log("🧹 [Sync] FinishedTime is NULL (Resetting). Safety Flag cleared.");
                        finishConfirmedByServer = false;
                    }
                }
            }
        }
        void CalculateDecentralizedRank()
        {
            Debug.Log("⚡ [Rank System] Calculating Rank based on TIME...");

            // 1. Get all players in the room
            Player[] players = PhotonNetwork.PlayerList;

            // 2. Create a list of all valid "Finish Times"
            List<double> finishTimes = new List<double>();
            if (!PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("FinishedTime")) return;

            double myTime = (double)PhotonNetwork.LocalPlayer.CustomProperties["FinishedTime"];

            // Gather everyone who has finished
            foreach (Player p in players)
            {
                // Check if player has a completed race time
                if (p.CustomProperties.ContainsKey("FinishedTime"))
                {
                    // We use (double) cast for consistency
                    double t = (double)p.CustomProperties["FinishedTime"];

                    // Filter out 0.0f (DNFs) so they don't mess up the sort if they haven't finished
                    // We check > 0.1f just to be safe from floating point errors
                    if (t > 0.1f)
                    {
                        finishTimes.Add(t);
                    }
                }
            }

            // 3. SORT THE TIMES (Low time = Higher Rank)
            finishTimes.Sort();

            // 4. Find my position in this sorted list "Race Results"
            // Example: If my time is lowest, I am index 0, so I get Rank 1.
            int calculatedRank = finishTimes.IndexOf(myTime) + 1;

            Debug.Log($"✅ [Rank System] My Time: {myTime}. My Rank: {calculatedRank}");

            TriggerFinalCompletionLogic(calculatedRank);
        }

        void TriggerFinalCompletionLogic(int rank)
        {
            if (loader)
                loader.SetActive(false);

            // --- 1. FINAL DATA PREP ---
            myLiveProgress.result_position = rank;
            myLiveProgress.match_end = true; // Ensure this is set

            SyncProgressToHost(); // Final Sync to Cloud

            // --- HOST SCORING LOGIC (Reported to host/master client) ---
            if (PhotonNetwork.IsConnected)
            {
                raceManagerPhotonView.RPC("Rpc_AddToFinishedList", RpcTarget.MasterClient, GameSessionManager.Instance.userID);
            }
            // -------------------------------------------
            // --- 2. FREEZE CAR & UPDATE PHOTON PROPERTIES ---
            if (playerPosition != null)
            {
                // A. Stop Physics/AI
                Car_Position uiAiBrain = playerPosition.GetComponent<Car_Position>();
                if (uiAiBrain != null)
                {
                    uiAiBrain.enabled = false;
                    uiAiBrain.StopAllCoroutines();
                }

                // B. Stop Network Sync (Freeze on all clients)
                PhotonView pv = playerPosition.GetComponent<PhotonView>();
                if (pv != null)
                {
                    // RPC to all clients so everyone runs the freeze
                    raceManagerPhotonView.RPC("Rpc_FreezeSpecificCar", RpcTarget.All, pv.ViewID);
                }
            }
            else
            {
                // Find and freeze using Photon ID
                Racer_Position myRacer = positions.FirstOrDefault(x => x.UserID == GameSessionManager.Instance.userID);
                if (myRacer != null)
                {
                    raceManagerPhotonView.RPC("Rpc_FreezeSpecificCar", RpcTarget.All, myRacer.PhotonViewID);
                }
            }

            // --- 3. UI (Template UI Routing) ---
            if (winnerUI != null)
            {
                Start_Finish_UI uiManager = winnerUI.GetComponent<Start_Finish_UI>();

                // Pass the Rank to the UI
                uiManager.Update_Award(rank, this.levelID);
            }

            // --- 4. API SEND ---
            SendAPI_Internal();
        }


        private void SendAPI_Internal(bool saveBackupFile = false)
        {
            // 1. Strict Check (Ensures we never send twice)
            if (apiPlayerResultAlreadySent)
            {
                Debug.LogWarning("⚠️ [API] Blocked Duplicate Call. API already sent.");
                return;
            }

            apiPlayerResultAlreadySent = true;

            // 2. Lock in the Rank
            int finalRank = myLiveProgress.result_position;
            SyncProgressToHost(); // Sync Final Data to Cloud

            // Restore rank if overwritten by sync
            if (finalRank > 0) myLiveProgress.result_position = finalRank;

            // 4. Create the backup file only if requested
            if (saveBackupFile)
            {
                try
                {
                    string json = JsonConvert.SerializeObject(myLiveProgress);
                    string UID = GameSessionManager.Instance.userID;
                    string TiD = GameSessionManager.Instance.tournamentID;
                    string MID = GameSessionManager.Instance.matchID;
                }
                catch (Exception ex)
                {
                    Debug.LogError($"[Backup] Error creating backup file: {ex.Message}");
                }
            }

            // 5. Send The Packet
            Debug.Log($"[API] 🚀 Sending FINAL Result. Rank: {myLiveProgress.result_position}");

            if (PlayerResultUpdateAPI.Instance)
            {
                PlayerResultUpdateAPI.Instance.APIforPlayerResultUpdate(myLiveProgress);
            }
        }
        #endregion
        
        #region RMG API Client Side

        #region Client Side Backup
        public void SyncProgressToHost()
        {
            if (!canSyncProgress)
            {
                Debug.LogWarning("[Sync] 🛑 Sync blocked: Data is still being restored or initialized.");
                return; // Don't overwrite Cloud Database with empty local data
            }

            if (GameSessionManager.Instance.currentGameMode == GameMode.TrainingMode)
            {
                string UID = GameSessionManager.Instance.userID;

                if (string.IsNullOrEmpty(UID))
                {
                    Debug.LogError("❌ [Client] Sync Failed: UserID is NULL/Empty!");
                }

                Debug.Log($"[Client] Pre-Sync Check -> MatchEnd: {myLiveProgress.match_end}, Time: {myLiveProgress.total_time}");

                // 1. Serialize
                string jsonData = UnityEngine.JsonUtility.ToJson(myLiveProgress);

                // 2. Log the Exact JSON sent to Photon
                Debug.Log($"[Client] 📤 Sending JSON to Cloud: {jsonData}");

                string my_key = "RaceData_" + UID;

                // 3. Send
                var customProps = new ExitGames.Client.Photon.Hashtable
                {
                    { my_key, jsonData }
                };
                PhotonNetwork.CurrentRoom.SetCustomProperties(customProps);
            }


        }

        public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
        {
            //Backup of Host
            foreach (object key in propertiesThatChanged.Keys)
            {
                string keyStr = key.ToString();

                // Only care if the key starts with our prefix
                if (keyStr.StartsWith("RaceData_"))
                {
                    string jsonValue = (string)propertiesThatChanged[keyStr];

                    Debug.Log($"[Host] 📥 Received Cloud Update for Key: {keyStr}");
                    Debug.Log($"[Host] 📥 JSON Content: {jsonValue}");

                    // Deserialize
                    IndividualMatchResult data = UnityEngine.JsonUtility.FromJson<IndividualMatchResult>(jsonValue);

                    // Check if data is valid
                    if (data != null && !string.IsNullOrEmpty(data.user_id))
                    {
                        Debug.Log($"[Host] Storing data for UserID: '{data.user_id}' | MatchEnd: {data.match_end}");

                        // Update Local Dictionary
                        if (hostLiveStorage.ContainsKey(data.user_id))
                        {
                            hostLiveStorage[data.user_id] = data;
                        }
                        else
                        {
                            hostLiveStorage.Add(data.user_id, data);
                        }
                        UpdateDebugPayload();
                    }
                    else
                    {
                        Debug.LogError($"[Host] ❌ Received Data has NULL User ID! Key: {keyStr}");
                    }
                }
            }
            if (PhotonNetwork.IsMasterClient)
            {
                bool isReadyUpdate = false;
                foreach (object key in propertiesThatChanged.Keys)
                {
                    if (key.ToString().StartsWith("Ready_"))
                    {
                        isReadyUpdate = true;
                        break;
                    }
                }
                if (isReadyUpdate)
                {
                    CheckForEarlyStart();
                }
            }
        }

        #endregion
        #endregion
    }
}
#endregion
