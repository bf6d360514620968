/*
 * Runs the race start sequence, the end-of-match results broadcast and teardown, and the upkeep of
 * the racer lists for a Race_Manager that uses Photon. StartRaceDelay moves the UI from the start
 * screen to the race HUD. In multiplayer it then waits until Photon server time reaches the given
 * start time. It runs the countdown and releases the cars, and finally the master client writes
 * MatchStartTime into the room properties, which later runs of the same coroutine read as a rejoin
 * marker. At match end, the master merges stored live data and player custom properties into a
 * snapshot of positions, sorts it and sends it as parallel arrays over RPC, while
 * ShowResultsAndExitRoutine sends the final results guarded by the ApiDataSent room property.
 * UpdateInternalLists rebuilds positions, racer IDs, carPositions and sortedPositions after
 * CleanupInvalidEntries drops or flags racers whose PhotonView is gone.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        #region ***** CORE LOGIC METHODS *****

        // Coroutine to start race after a delay
        IEnumerator StartRaceDelay(double serverStartTime)
        {
            // serverStartTime is compared against PhotonNetwork.Time below, so it must be a Photon
            // server-clock value. The FlutterBridge, when present, is told to use the default
            // player camera first.
            if (FlutterBridge.Instance != null)
            {
                FlutterBridge.Instance.SendDefaultPlayerCam();
            }
            // 1. ENABLE "READY" SOUNDS
            if (racerAudios != null)
            {
                // Each racer's engine volume is set to 0.7 and copied into its AudioSource so the
                // change is heard at once. The loop is skipped when the array is null.
                for (int i = 0; i < racerAudios.Length; i++)
                {
                    racerAudios[i].engineVolume = 0.7f;
                    racerAudios[i].engineSource.volume = racerAudios[i].engineVolume;
                }
            }
            //stop cutscene
            Start_Cutscene cutscene = FindFirstObjectByType<Start_Cutscene>();
            if (cutscene != null)
            {
                // Hides the cutscene's fade overlay so it no longer covers the race view.
                cutscene.fadeImage.gameObject.SetActive(false);
            }
            if (startCharacters) startCharacters.SetActive(false);
            if (banner) banner.SetActive(false);
            if (startUI) startUI.SetActive(false);

            if (raceUI) raceUI.SetActive(true);


            // Spectators keep the race UI but lose the driver panels: lap, mirror, penalty and
            // damage, speedometer and menu.
            if (GameSessionManager.Instance.isSpectator)
            {
                if (lapPanel) lapPanel.SetActive(false);
                if (mirrorPanel) mirrorPanel.SetActive(false);
                if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                if (speedometerPanel) speedometerPanel.SetActive(false);
                if (menuPanel) menuPanel.SetActive(false);

            }
            if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
            if (startingGridController) startingGridController.gameObject.SetActive(false);

            // Mobile controls are shown only when the InputSystem found in this object's children
            // reports Mobile; the lookup expects such a child to exist.
            if (GetComponentInChildren<InputSystem>().controlType == InputType.Mobile)
            {
                mobileControls.SetActive(true);
            }
            else
                mobileControls.SetActive(false);
            // Control is enabled here, before the sync wait and the countdown, and the same flag
            // is set again once the countdown ends.
            if (FindFirstObjectByType<InputSystem>())
                FindFirstObjectByType<InputSystem>().canControl = true;
            Debug.Log("GO! CanControl : " + FindFirstObjectByType<InputSystem>().canControl);
            if (GameSessionManager.Instance.currentGameMode == GameMode.MULTIPLAYER)
            {
                bool isRejoining = false;
                // MatchStartTime is written only by the master client at the end of this
                // coroutine, so finding it here means the race is already running and this client
                // joined late. The coroutine then ends with the HUD shown and control on, skipping
                // the wait, the countdown and the per-race resets.
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
                {
                    isRejoining = true;
                    Debug.Log("[Sync] Rejoining an active race. Skipping reset logic.");
                }
                // Rejoining an active race: skip the start sequence
                if (isRejoining)
                {
                    yield break;
                }
            }
            Debug.Log("StartRaceDelay");
            // --- MULTIPLAYER SYNC WAIT ---
            if (GameSessionManager.Instance.currentGameMode == GameMode.MULTIPLAYER)
            {
                // 🔥 WAIT until the server time reaches the Match Start Time
                while (PhotonNetwork.Time < serverStartTime)
                {
                    yield return null;
                }
            }
            // The same UI switch made before the wait is applied again once the start time is
            // reached.
            if (startCharacters) startCharacters.SetActive(false);
            if (banner)banner.SetActive(false);
            if (startUI) startUI.SetActive(false);

            if (raceUI) raceUI.SetActive(true);

            if (GameSessionManager.Instance.isSpectator)
            {
                if (lapPanel) lapPanel.SetActive(false);
                if (mirrorPanel) mirrorPanel.SetActive(false);
                if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                if (speedometerPanel) speedometerPanel.SetActive(false);
                if (menuPanel) menuPanel.SetActive(false);

            }
            if (GetComponentInChildren<InputSystem>().controlType == InputType.Mobile)
            {
                mobileControls.SetActive(true);
            }
            else
                mobileControls.SetActive(false);
            // 3. Start Countdown (using the pre-generated timer)
            Debug.Log("Start Countdown Callback");
            // Starts the countdown display if a Start_Counter exists; the release of the cars is
            // timed by the wait below, not by the counter.
            if (FindFirstObjectByType<Start_Counter>())
                FindFirstObjectByType<Start_Counter>().StartCounter();

            // The wait is 11 seconds times timeScale in scaled time, so a timeScale of 1 gives 11
            // s; cars stay held until it ends.
            yield return new WaitForSeconds(11f * timeScale);

            if (FindFirstObjectByType<InputSystem>())
                FindFirstObjectByType<InputSystem>().canControl = true;
            Debug.Log("GO! CanControl : " + FindFirstObjectByType<InputSystem>().canControl);
            // Live data is initialized once the countdown is over and before the cars are
            // released.
            InitializeLiveData();
            // Releases every Car_AI: marks the race started, disengages the clutch on its
            // EasyCarController and starts its lap timer. Missing components are skipped.
            foreach (Car_AI car in FindObjectsByType<Car_AI>(FindObjectsSortMode.None))
            {
                car.raceStarted = true;
                var ecc = car.gameObject.GetComponent<EasyCarController>();
                if (ecc != null) ecc.Clutch = false;
                var lapTimer = car.GetComponent<BestCurrent_Time>();
                if (lapTimer != null) lapTimer.raceStarted = true;
            }
            // Picks the Car_Position whose PhotonView is owned by this client, searching inactive
            // objects too; the result is null when none matches.
            Car_Position localCar = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None)
    .FirstOrDefault(c =>
    {
        PhotonView pv = c.GetComponent<PhotonView>();
        return pv != null && pv.IsMine;
    });
            if (localCar != null)
            {
                var ecc = localCar.GetComponent<EasyCarController>();
                if (ecc != null) ecc.Clutch = false;
                var easyCarAudio = localCar.GetComponent<EasyCarAudio>();
                if (easyCarAudio != null) easyCarAudio.stopRandom = true;
                var lapTimer = localCar.GetComponent<BestCurrent_Time>();
                if (lapTimer != null) lapTimer.raceStarted = true;
                // The local start skid plays only when throttle is above 0.6 at release, that is,
                // when the player held the throttle through the countdown.
                if (ecc != null && ecc.throttleInput > 0.6f)
                {
                    EasyCarAudio audioScript = localCar.GetComponent<EasyCarAudio>();
                    if (audioScript != null)
                    {
                        audioScript.Play_StartSkid_Sound();
                    }
                }
            }

            // Play skid sounds for all tagged racers
            foreach (GameObject racerObj in GameObject.FindGameObjectsWithTag("Racer"))
            {
                // Every object tagged Racer plays the start skid, whatever its throttle.
                EasyCarAudio audioScript = racerObj.GetComponent<EasyCarAudio>();
                if (audioScript != null)
                {
                    audioScript.Play_StartSkid_Sound();
                }
            }
            // CarFinder.GetMyCar is a separate lookup from localCar, and a found car must carry a
            // Nitro component for the line below.
            GameObject ourCar = CarFinder.GetMyCar();
            if (FindFirstObjectByType<Pause_Menu>())
                FindFirstObjectByType<Pause_Menu>().raceIsStarted = true;
            if (ourCar)
                ourCar.GetComponent<Nitro>().raceIsStarted = true;

            // Wait for lights (Start Duration) then unfreeze
            if (localCar != null)
            {
                // The local car keeps shaking for its startDuration seconds after release, then
                // the flag is cleared; without a local car this wait is skipped.
                yield return new WaitForSeconds(localCar.GetComponent<EasyCarController>().startDuration);
                localCar.GetComponent<EasyCarController>().shaking = false;
            }

            // Reverse checks on AI cars are turned on one second after that.
            yield return new WaitForSeconds(1f);
            foreach (Car_AI car in FindObjectsByType<Car_AI>(FindObjectsSortMode.None))
            {
                car.canReverseCheck = true;
            }
            
            // The wrong-way system is initialized only after the cars have moved off.
            WrongWay_Manager wM = FindFirstObjectByType<WrongWay_Manager>();
            if (wM != null)
            {
                wM.InitializeSystem();
            }
            // raceStarted switches CleanupInvalidEntries and UpdateInternalLists to their in-race
            // branches.
            raceStarted = true;

            // Only save the timestamp here (after the wait)
            if (PhotonNetwork.IsMasterClient)
            {
                // The master records the real start moment on the server clock, after all the
                // waits; this is the key the rejoin check above looks for.
                double officialStartTime = PhotonNetwork.Time;

                Hashtable props = new Hashtable();
                props.Add("MatchStartTime", officialStartTime);
                PhotonNetwork.CurrentRoom.SetCustomProperties(props);
            }
            // The finish counter, host rank table and local finish flag are reset at the end of
            // the start sequence.
            globalFinishedCount = 0;
            hostFinishedPlayerRanks.Clear(); // Reset for new race
            localFinishTriggered = false;
            if(gameSettingsMenu)
            gameSettingsMenu.Init();
        }
        /// <summary>
        /// Only the master client starts the results routine; on any other client this call does
        /// nothing.
        /// </summary>
        public void BroadcastEndMatch()
        {
            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log("[Host] API Success! Broadcasting Final Results...");
                StartCoroutine(ShowResultsAndExitRoutine());
            }
        }
        IEnumerator ShowResultsAndExitRoutine()
        {
            Debug.Log("ShowResultsAndExitRoutine");

            // 1. Serialize once so we can cache it and send the same payload.
            var packetData = new GameData.FinalResultsBroadcastData();
            // The payload takes hostPayloadDebug and, when present, the host match response, and
            // is serialized to JSON before the wait, so it holds the values as they were at this
            // moment.
            packetData.summary = hostPayloadDebug;

            if (GameData.Instance.hostMatchResponse != null)
            {
                packetData.hostResponse = GameData.Instance.hostMatchResponse;
            }

            string finalJson = JsonUtility.ToJson(packetData);

            // 2. WAIT: Give the Host time to receive all API responses for other players.
            yield return new WaitForSeconds(5f);

            // 4. Skip fallback if API flow already finished meanwhile.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent"))
            {
                // If ApiDataSent appeared on the room during the 5 s wait, the routine ends
                // without sending, so the results go out once.
                Debug.Log("[Host] ShowResultsAndExitRoutine aborted post-wait - ApiDataSent became true while waiting.");
                yield break;
            }

            // 5. Buffered broadcast of the final results
            raceManagerPhotonView.RPC(nameof(Rpc_ShowResultsAndDisable), RpcTarget.AllBuffered, finalJson);
            // The RPC above is AllBuffered, so players joining later also receive it; setting
            // ApiDataSent afterwards stops later runs of this routine from sending again.
            if (PhotonNetwork.IsMasterClient)
            {
                Hashtable doneProps = new Hashtable
        {
            { "ApiDataSent", true }
        };
                PhotonNetwork.CurrentRoom.SetCustomProperties(doneProps);
            }
        }
        /// <summary>
        /// Starts the teardown coroutine, which only runs while this MonoBehaviour stays active.
        /// </summary>
        public void ReturnToGarageAfterFinalResult()
        {
            StartCoroutine(ReturnToGarageAfterFinalResultRoutine());
        }
        public IEnumerator ReturnToGarageAfterFinalResultRoutine()
        {
            Debug.Log("[Client] Match Over. Starting Cleanup and Disconnecting...");

            // 1. Host closes the room.
            if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom != null && PhotonNetwork.IsMasterClient)
            {
                // The master closes and hides the room so no one new can join. Both TTLs are set
                // to 5000 ms, keeping the empty room and any inactive players for 5 s.
                PhotonNetwork.CurrentRoom.IsOpen = false;
                PhotonNetwork.CurrentRoom.IsVisible = false;
                PhotonNetwork.CurrentRoom.EmptyRoomTtl = 5000;
                PhotonNetwork.CurrentRoom.PlayerTtl = 5000;
            }
            if (GameSessionManager.Instance)
            {
                // This flag and isIntentionalLeave below mark the departure as a normal exit
                // before the client disconnects.
                GameSessionManager.Instance.isGraceDisconnect = true; // 🔥 Mark as normal exit
            }
            // 2. Flag as intentional leave and close safely
            isIntentionalLeave = true; // Prevents auto-rejoin on kick/quit

            // Cleanup finishes first, then a 3 s realtime wait runs even when Time.timeScale is 0;
            // only after both is the loader hidden and the room left.
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(3f);

         

            if (loader) loader.SetActive(false);

            Debug.Log("[QUIT] Cleanup Complete. Leaving Room.");
            // Passing true leaves the room as an inactive player instead of removing the player
            // from it.
            PhotonNetwork.LeaveRoom(true);
        }
        // Called when the local player finishes the race
        public void Finish_Race()
        {

            // Builds the time-trial final leaderboard through RaceFinishSinglePlayer and sends
            // nothing over the network.
            RaceFinishSinglePlayer();

        }

        #region ***** NETWORK / PHOTON INTEGRATION *****

        // 2. Host Logic: Collect Data and Broadcast

        public void BroadcastRaceResults()
        {
            // Only the master client builds and sends results; other clients return after logging.
            Debug.Log("BroadcastRaceResults");
           
            // 2. Prepare Data
            if (!PhotonNetwork.IsMasterClient) return;
            
            // 🔥 1. CREATE A SNAPSHOT OF THE LIST FIRST
            // This ensures that even if the list is updated later, this snapshot remains valid.
            List<Racer_Position> snapshotListForBroadcast = new List<Racer_Position>(positions);
            // The loop runs over a copy of positions so later changes to the live list do not
            // alter what is sent. The Racer_Position entries themselves are shared objects, so the
            // field writes below also change the entries in positions.
            foreach (var racer in snapshotListForBroadcast)
            {
                // A racer is matched to stored live data and to a Photon player through the user
                // ID looked up by display name; an empty ID skips the live data.
                string uid = GetUserIDByName(racer.Name);
                Debug.Log($"[HostBroadcast] Checking racer: {racer.Name} (UID: {uid})");

                if (!string.IsNullOrEmpty(uid) && hostLiveStorage.ContainsKey(uid))
                {
                    IndividualMatchResult liveData = hostLiveStorage[uid];
                    // Log the raw JSON string exactly as it is stored
                    Debug.Log($"<color=yellow>[HOST LIVE DATA] User: {uid}</color>\n" +
                               $"MatchEnd: {liveData.match_end}\n" +
                               $"TotalTime (String): {liveData.total_time}\n" +
                               $"FinishTime (ISO): {liveData.finish_time}\n" +
                               $"Checkpoints: {liveData.checkpoints_passed}\n" +
                               $"Damage: {liveData.damage_percentage}%\n" +
                               $"Penalties: {liveData.penalties}");
                    // Check if the player is marked finished in Host's memory
                   
                    bool wasFinished = racer.matchCompleted;
                    float oldTime = racer.CurrentTime; // Capture Old Time (should be 0 if new)
                                                              // Apply the millisecond-precision time
                    racer.matchCompleted = liveData.match_end;

                    // match_end overwrites matchCompleted, so a racer marked finished locally can
                    // become unfinished here if the live data says so.
                    if (liveData.match_end)
                    {
                        Debug.Log($"[HostBroadcast] {racer.Name} is marked Finished in Storage. Raw Time String: '{liveData.total_time}'");

                        // Parse milliseconds and convert to seconds
                        if (long.TryParse(liveData.total_time, out long milliseconds))
                        {
                            
                            // total_time holds milliseconds as a string; "83456" parses to 83.456
                            // s. A string that fails to parse leaves CurrentTime unchanged.
                            float newTimeSec = milliseconds / 1000f;

                            // 3. Detailed logging
                            Debug.Log($"🔍 [HostBroadcast] Logic Check for {racer.Name}:");
                            Debug.Log($"    -> Cloud Time: {newTimeSec} sec (Raw: {liveData.total_time})");
                            Debug.Log($"    -> Local/Old Time: {oldTime} sec");
                            Debug.Log($"    -> Was Already Finished?: {wasFinished}");

                            // 4. THE CONDITION
                            // If we thought they were NOT finished, but the cloud says they HAVE a time.
                            // This implies "First Finish", so we trust the cloud time (e.g. 0s).
                            if (!wasFinished)
                            {
                                Debug.Log($"    ✅ [UPDATE] First finish detected! Updating time to {newTimeSec}");
                                racer.CurrentTime = newTimeSec;
                            }
                            else
                            {
                                // Otherwise (Reconnection or Time Refinement), just apply the new time
                                racer.CurrentTime = newTimeSec;
                            }
                        }
                        else
                        {
                            Debug.LogError($"❌ [HostBroadcast] Failed to parse time string for {racer.Name}: '{liveData.total_time}'");
                        }
                    }

                    // Step 2: Apply the Best Time
                    if (liveData.fastest_lap > 0)
                    {
                        // fastest_lap is applied only when positive, so a zero or negative value
                        // keeps the existing BestTime.
                        racer.BestTime = liveData.fastest_lap;
                        Debug.Log($"[HostBroadcast] Updated Best Time for {racer.Name}: {racer.BestTime}");
                    }
                }
                else
                {
                    Debug.LogWarning($"[HostBroadcast] No Live Data found for {racer.Name}");
                }
                // Player custom properties are applied after the live data and win over it.
                // FinishedStatus "completed" forces matchCompleted true, and FinishedTime replaces
                // CurrentTime whenever the two differ.
                foreach (var p in PhotonNetwork.PlayerList)
                {
                    if (p.UserId == uid)
                    {
                        if (p.CustomProperties.ContainsKey("FinishedStatus") && (string)p.CustomProperties["FinishedStatus"] == "completed")
                        {
                            racer.matchCompleted = true;
                        }

                        if (p.CustomProperties.ContainsKey("FinishedTime"))
                        {
                            // The property must be stored as a boxed double for this unboxing cast
                            // to succeed.
                            float cloudTime = (float)(double)p.CustomProperties["FinishedTime"]; // Cast to double then float
                            // The custom property overrides any differing time
                            if (racer.CurrentTime != cloudTime)
                            {
                                Debug.Log($"⚡ [HostBroadcast] Overwriting {racer.Name} time with Cloud Property: {cloudTime}");
                                racer.CurrentTime = cloudTime;
                            }
                        }
                    }
                }
            }
            // Step 3: Sort logically
            snapshotListForBroadcast.Sort((a, b) =>
            {
                // Racers with OfficialRank above 0 come first in ascending rank, and unranked
                // racers follow in descending Position. With rank 2, rank 1, an unranked racer at
                // position 5 and another at 8, the order is rank 1, rank 2, position 8, position
                // 5.
                if (a.OfficialRank > 0 && b.OfficialRank > 0)
                    return a.OfficialRank.CompareTo(b.OfficialRank);
                if (a.OfficialRank <= 0 && b.OfficialRank <= 0)
                    return b.Position.CompareTo(a.Position);
                return a.OfficialRank <= 0 ? 1 : -1;
            });

            // Each array index refers to the same racer across all seven arrays.
            int count = snapshotListForBroadcast.Count;
            string[] names = new string[count];
            float[] scores = new float[count];
            float[] times = new float[count];
            float[] bestTimes = new float[count];
            bool[] completedFlags = new bool[count];
            string[] userIDs = new string[count];
            int[] points = new int[count];

            for (int i = 0; i < count; i++)
            {
                names[i] = snapshotListForBroadcast[i].Name;
                scores[i] = snapshotListForBroadcast[i].Position;
                times[i] = snapshotListForBroadcast[i].CurrentTime;
                bestTimes[i] = snapshotListForBroadcast[i].BestTime; // <--- Collect it

                completedFlags[i] = snapshotListForBroadcast[i].matchCompleted;
                userIDs[i] = snapshotListForBroadcast[i].UserID;
                points[i] = snapshotListForBroadcast[i].Points;
            }

            // The arguments go as names, scores, times, completedFlags, userIDs, points and then
            // bestTimes last; Rpc_UpdateLeaderboardUI's parameters must follow this order.
            raceManagerPhotonView.RPC("Rpc_UpdateLeaderboardUI", RpcTarget.All, names, scores, times, completedFlags, userIDs, points, bestTimes);
        }
        void RaceFinishSinglePlayer()
        {
            Debug.Log("<color=cyan><b>=== FINAL RACE RESULTS (SNAPSHOT) ===</b></color>");
            // Single-player finishing ends in the time-trial leaderboard update.
            UpdateFinalLeaderboardUITimeTrail();
          
        }
        #endregion

        #endregion

        #region ***** LIST MANAGEMENT & AUDIO *****

        /// <summary>
        /// Before the race starts, positions and registeredViewIDs are rebuilt from only the
        /// entries whose PhotonView still exists, and the rest are dropped from viewIdToCarPos and
        /// sortedPositions.
        /// </summary>
        void CleanupInvalidEntries()
        {
            // Local Single Player Cleanup
            if (!raceStarted)
            {
                // Use a safe removal method
                List<Racer_Position> cleanPositions = new List<Racer_Position>();
                HashSet<int> cleanIDs = new HashSet<int>();

                foreach (var p in positions)
                {
                    // PhotonView.Find returns null for an unknown view ID, and Unity's overloaded
                    // == treats a destroyed gameObject as null.
                    PhotonView pv = PhotonView.Find(p.PhotonViewID);
                    // Check if valid object and gameObject exists
                    if (pv != null && pv.gameObject != null)
                    {
                        cleanPositions.Add(p);
                        cleanIDs.Add(p.PhotonViewID);
                    }
                    else
                    {
                        // Safe cleanup of dictionary
                        if (viewIdToCarPos.ContainsKey(p.PhotonViewID))
                            viewIdToCarPos.Remove(p.PhotonViewID);
                    }
                }

                positions = cleanPositions;
                registeredViewIDs = cleanIDs;


                sortedPositions.RemoveAll(x => !registeredViewIDs.Contains(x.PhotonViewID));
                return;
            }

            //Multi Cleanup
            positions.RemoveAll(p =>
            {
                // During the race only bots are removed outright when their view is gone; human
                // entries stay in the list.
                if (p.isBot)
                {
                    PhotonView pv = PhotonView.Find(p.PhotonViewID);
                    // Check for MissingReferenceException via null check on object wrapper
                    bool shouldRemove = pv == null || pv.gameObject == null;

                    if (shouldRemove)
                    {
                        if (viewIdToCarPos.ContainsKey(p.PhotonViewID)) viewIdToCarPos.Remove(p.PhotonViewID);
                        if (registeredViewIDs.Contains(p.PhotonViewID)) registeredViewIDs.Remove(p.PhotonViewID);
                    }
                    return shouldRemove;
                }
                return false;
            });

            foreach (var p in positions)
            {
                // Humans already flagged disconnected are skipped, so this loop never clears that
                // flag once it is set.
                if (!p.isBot && !p.isDisconnected)
                {
                    // Check if the PhotonView for this player still exists in the scene
                    PhotonView pv = PhotonView.Find(p.PhotonViewID);
                    bool isMissing = (pv == null || pv.gameObject == null);

                    // If player is missing...
                    if (isMissing)
                    {
                        // 1. CHECK RACE STATUS
                        // If the race is over (finished) OR they sent the "FinishedStatus=completed" prop...
                        // DO NOT mark as disconnected. Keep them ranked.
                        if (p.matchCompleted)
                        {
                            // A missing racer who finished keeps isDisconnected false and stays
                            // ranked. A missing racer who did not finish is flagged, which puts
                            // them at the bottom of sortedPositions in UpdateInternalLists.
                            p.isDisconnected = false;
                        }
                        else
                        {
                            // 2. MID-RACE DISCONNECT
                            // If they are missing and did NOT finish, they are a DNF / Disconnect.
                            p.isDisconnected = true;
                        }

                        if (viewIdToCarPos.ContainsKey(p.PhotonViewID))
                            viewIdToCarPos.Remove(p.PhotonViewID);
                    }
                    else
                    {
                        // -----------------------------------------------------------
                        // PLAYER IS PRESENT (Object Exists)
                        // -----------------------------------------------------------
                        p.isDisconnected = false;
                    }
                }
            }
            // Drops any sorted entry that is no longer in positions, compared by reference.
            sortedPositions.RemoveAll(x => !positions.Contains(x));
        }
        void RefreshAudioList()
        {
        }

        /// <summary>
        /// Cleanup runs first, then the list is rebuilt with humans first and bots after. Each
        /// racer's ID and its Car_Position.RacerID are set to its index, and racerNames follows the
        /// same order.
        /// </summary>
        void UpdateInternalLists()
        {
            // 1. Clean up disconnected/invalid entries
            CleanupInvalidEntries();

            // 2. Separate Humans and Bots (Local Snapshot List)
            List<Racer_Position> humans = positions.Where(x => !x.isBot).ToList();
            List<Racer_Position> bots = positions.Where(x => x.isBot).ToList();

            // 3. Sort Humans by their Actor Number (The same order used in SetPlayerDetails)
            humans.Sort((a, b) =>
            {
                // 99999 means no owner was found, and the racer's PhotonViewID is used instead.
                // Actors 2 and 1 sort as 1 then 2, while a human with no car and view 1001 is
                // compared using 1001.
                int actorA = 99999, actorB = 99999;

                // Try to get the stable Actor Number associated with this snapshot entry
                if (viewIdToCarPos.TryGetValue(a.PhotonViewID, out Car_Position carA) && carA != null)
                {
                    if (carA.GetComponent<PhotonView>()?.Owner != null)
                        actorA = carA.GetComponent<PhotonView>().Owner.ActorNumber;
                }
                if (viewIdToCarPos.TryGetValue(b.PhotonViewID, out Car_Position carB) && carB != null)
                {
                    if (carB.GetComponent<PhotonView>()?.Owner != null)
                        actorB = carB.GetComponent<PhotonView>().Owner.ActorNumber;
                }

                // Fallback: If car is missing, sort by PhotonViewID (stable enough for RPC matching)
                if (actorA == 99999) actorA = a.PhotonViewID;
                if (actorB == 99999) actorB = b.PhotonViewID;

                return actorA.CompareTo(actorB);
            });

            // 4. Sort Bots consistently
            bots.Sort((a, b) => a.PhotonViewID.CompareTo(b.PhotonViewID));

            // 5. Reconstruct snapshot positions with humans first (sorted by actor)
            List<Racer_Position> allRacers = new List<Racer_Position>();
            allRacers.AddRange(humans);
            allRacers.AddRange(bots);

            // 6. Update Indices (ID) and Arrays
            List<Car_Position> tempCars = new List<Car_Position>();
            racerNames = new string[allRacers.Count];

            for (int i = 0; i < allRacers.Count; i++)
            {
                Racer_Position pos = allRacers[i];
                racerNames[i] = pos.Name;
                pos.ID = i;

                // Racers with no Car_Position in viewIdToCarPos still get an ID and name but add
                // nothing to carPositions, so carPositions can be shorter than positions and its
                // indices need not match racer IDs.
                if (viewIdToCarPos.TryGetValue(pos.PhotonViewID, out Car_Position cp) && cp != null)
                {
                    tempCars.Add(cp);
                    cp.RacerID = i;
                }
            }

            carPositions = tempCars.ToArray();
            positions = allRacers;

            // 7. Initialize Ranks for Waiting Lobby
            if (!raceStarted && !isReconnecting)
            {
                Debug.Log("Resetting scores for Lobby...");
                foreach (var pos in positions) pos.Position = 0;
                sortedPositions = new List<Racer_Position>(positions);
            }
            else
            {
                // During race: normal sorting logic
                sortedPositions = new List<Racer_Position>(positions);
                // Higher Position ranks first, and disconnected racers count as -99999 so they
                // sink to the end; positions 3, 7 and a disconnected 9 sort as 7, 3, 9.
                sortedPositions = sortedPositions.OrderByDescending(p => p.isDisconnected ? -99999f : p.Position).ToList();
            }

            // The leaderboard is refreshed only while its GameObject is active in the hierarchy.
            if (leaderboardManager != null && leaderboardManager.gameObject.activeInHierarchy)
            {
                leaderboardManager.RefreshLeaderboard();
            }
        }

        #endregion
    }
}
