using Best.HTTP;
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.SceneManagement;
namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Returns the first listed team name found anywhere inside the car name, so order matters
        /// when one name is a substring of another: "F10" is checked before "F14 T" but any name
        /// containing "F1-75" matches first.
        /// </summary>
        string GetBundleFromCarName(string carName)
        {
            string[] teams = { "F1-75", "F10", "F14 T", "F248", "F2002", "SF-16-H" };
            foreach (string t in teams)
            {
                if (carName.Contains(t)) return t;
            }
            // An unmatched or differently formatted car name silently falls back to "F1-75" rather
            // than failing.
            return "F1-75"; // Default
        }

        // ============================================================
        //  RECONNECT HANDLING
        // ============================================================

        private void RestoreProgressFromRoomProperties(GameObject myCar)
        {
            // Progress is keyed per Photon user id, so it survives a reconnect that hands out a
            // new actor number.
            string key = "CP_" + PhotonNetwork.LocalPlayer.UserId;
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(key))
            {
                string data = (string)PhotonNetwork.CurrentRoom.CustomProperties[key];
                // Stored format is "lap|checkpoint|spawnpoint", for example "2|7|3" restores lap
                // 2, checkpoint 7, spawn point 3.
                string[] split = data.Split('|');

                // A value with any other number of fields is ignored and, unlike the missing-key
                // branch, the car is not finalized at all.
                if (split.Length == 3)
                {
                    // int.Parse throws on a non-numeric field, which would abort the restore
                    // before the car is enabled.
                    int sLap = int.Parse(split[0]);
                    int sCP = int.Parse(split[1]);
                    int sSP = int.Parse(split[2]);

                    Debug.Log($"[Photon] Found Saved Progress: Lap {sLap} | CP {sCP} | SP {sSP}");

                    PlayerCheckpointData restoredData = new PlayerCheckpointData()
                    {
                        lap = sLap,
                        checkpoint = sCP,
                        spawnpoint = sSP
                    };
                    // Checkpoint data must be applied before finalizing, because finalizing
                    // broadcasts the car's current transform to the other clients.
                    ApplyRestoredCheckpointData(restoredData);
                    FinalizeReconnectSpawn(myCar);
                    Debug.Log("Car Lap : " + myCar.GetComponent<Car_Position>().currentLap);
                    Debug.Log("Car CP : " + myCar.GetComponent<Car_Position>().currentCheckpoint);
                    Debug.Log("Car SP : " + myCar.GetComponent<Car_Position>().currentSpawnpoint);

                }
            }
            else
            {
                Debug.LogWarning("[Photon] No saved progress found on server. Using default spawn.");
                FinalizeReconnectSpawn(myCar);
            }
        }

        /// <summary>
        /// Runs on both the restored and the default path; order matters because the car is
        /// activated before its view sends RPCs and before the distance coroutine starts on it.
        /// </summary>
        private void FinalizeReconnectSpawn(GameObject myCar)
        {
            // A null car skips every step, including the race UI transition and the host data
            // request.
            if (myCar == null) return;

            Debug.Log("[Client] Finalizing Spawn (Enabling Car & UI)...");

            // 1. LOCAL ENABLE
            int netID = myCar.GetComponent<PhotonView>().ViewID;
            // The object must be active before StartCoroutine on its component, since Unity does
            // not run coroutines on inactive objects.
            myCar.SetActive(true);

            // 2. ENABLE FOR OTHERS
            raceManagerPhotonView.RPC("Rpc_ToggleCarVisibility", RpcTarget.Others, netID, true);
            Debug.Log("My Lap : " + myCar.GetComponent<Car_Position>().currentLap);
            // 3. SYNC POSITION
            PhotonView carView = myCar.GetComponent<PhotonView>();
            if (carView != null)
            {
                // Sent to Others only; the local client already holds this transform.
                carView.RPC("Rpc_SyncTeleport", RpcTarget.Others, myCar.transform.position, myCar.transform.rotation);
            }

            // 4. START DISTANCE CHECK
            StartCoroutine(myCar.GetComponent<Car_Position>().Check_Distance());

            // 5. REBUILD LEADERBOARD
            RebuildRacerListFromScene();

            // 6. TRANSITION TO RACE UI
            Debug.Log("[Reconnect] Jumping straight to Race UI.");


            // Start the specific reconnect UI flow (Syncs state, goes to Gameplay)
            StartCoroutine(GameStartReconnect());

            // Requested after the reconnect flow starts, so the flow cannot rely on the host's
            // reply having arrived.
            RequestDataFromHost();
            Debug.Log("Car Lap : " + myCar.GetComponent<Car_Position>().currentLap);
            Debug.Log("Car CP : " + myCar.GetComponent<Car_Position>().currentCheckpoint);
            Debug.Log("Car SP : " + myCar.GetComponent<Car_Position>().currentSpawnpoint);
        }

        /// <summary>
        /// Reconnect path into gameplay with no countdown; it unlocks controls, AI and timers in
        /// one pass and clears isReconnecting at the end.
        /// </summary>
        public IEnumerator GameStartReconnect()
        {
            Debug.Log("GameStartReconnect");
            // === VISUALS & CUTSCENE ===
            // It jumps straight to gameplay without counting down.

            // 1. Trigger Cutscene (Camera Cut)
            if (FindFirstObjectByType<Start_Cutscene>())
                FindFirstObjectByType<Start_Cutscene>().Start_Race();

            // 2. Hide Lobby / Show HUD
            if (startUI) startUI.SetActive(false);
            if (startCharacters) startCharacters.SetActive(false);
            // Unlock the car controls immediately
            FindFirstObjectByType<InputSystem>().canControl = true;

            // Hide Lobby UI
            banner.SetActive(false);

            if (startUI) startUI.SetActive(false);
            if (raceUI) raceUI.SetActive(true);

            // Spectators get the race UI but not the driver panels.
            if(GameSessionManager.Instance.isSpectator)
            {
                if(lapPanel)
                    lapPanel.SetActive(false);
                if (mirrorPanel)
                    mirrorPanel.SetActive(false);
                if (penaltyAndDamagePanel)
                    penaltyAndDamagePanel.SetActive(false);
                if (speedometerPanel)
                    speedometerPanel.SetActive(false);
                if (menuPanel)
                    menuPanel.SetActive(false);
            }

            // Movement is unlocked only after the room carries "MatchStartTime", or after
            // GLOBAL_TIMEOUT_LIMIT seconds as a fallback.
            if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
            {
                Debug.Log("[GameStartReconnect] Waiting for synchronized 'MatchStartTime' before unlocking movement...");

                // Wait until the RPC delivers the time, with a safety timeout
                float waitedForSync = 0f;
                while (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime") && waitedForSync < GLOBAL_TIMEOUT_LIMIT)
                {
                    // Unscaled time keeps the timeout counting even while time scale is zero.
                    waitedForSync += Time.unscaledDeltaTime;
                    yield return null;
                }

                if (waitedForSync >= GLOBAL_TIMEOUT_LIMIT)
                {
                    Debug.LogWarning("[GameStartReconnect] Timed out waiting for 'MatchStartTime'. Unlocking as a safety fallback.");
                }
            }
            // The InputSystem is looked up among this object's children here, while controls were
            // unlocked through a scene-wide search above.
            if (GetComponentInChildren<InputSystem>().controlType == InputType.Mobile)
            {
                mobileControls.SetActive(true);
            }
            else
            {
                mobileControls.SetActive(false);
            }
            // === GAMEPLAY LOGIC ===

            // Unlock AI Cars
            foreach (Car_AI ai in FindObjectsByType<Car_AI>(FindObjectsSortMode.None))
            {
                // AI cars are released before the local car so they are not left holding the
                // clutch once the player can move.
                ai.raceStarted = true;
                EasyCarController aiCtrl = ai.gameObject.GetComponent<EasyCarController>();
                if (aiCtrl != null) aiCtrl.Clutch = false;
                BestCurrent_Time ai_timer = ai.GetComponent<BestCurrent_Time>();
                if (ai_timer != null) ai_timer.raceStarted = true;
            }

            // Unlock Player Car
            Car_Position localPlayer = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None)
                .FirstOrDefault(c =>
                {
                    PhotonView v = c.GetComponent<PhotonView>();
                    // Only the car whose PhotonView is owned by this client counts as the local
                    // player; inactive cars are included in the search.
                    return v != null && v.IsMine;
                });

            if (localPlayer != null)
            {
                EasyCarController playerCtrl = localPlayer.GetComponent<EasyCarController>();
                if (playerCtrl != null) playerCtrl.Clutch = false;

                EasyCarAudio audio = localPlayer.GetComponent<EasyCarAudio>();
                if (audio != null) audio.stopRandom = true;

                BestCurrent_Time timer = localPlayer.GetComponent<BestCurrent_Time>();
                if (timer != null) timer.raceStarted = true;

                // Go Sound for Player
                if (playerCtrl != null && playerCtrl.throttleInput > 0.6f)
                {
                    EasyCarAudio aud = localPlayer.GetComponent<EasyCarAudio>();
                    if (aud != null) aud.Play_StartSkid_Sound();
                }
            }

            // Go Sound for Others
            GameObject[] allRacers = GameObject.FindGameObjectsWithTag("Racer");
            foreach (GameObject racer in allRacers)
            {
                EasyCarAudio aud = racer.GetComponent<EasyCarAudio>();
                if (aud != null) aud.Play_StartSkid_Sound();
            }

            GameObject myCar = CarFinder.GetMyCar();
            // Enable Nitro
            if (FindFirstObjectByType<Pause_Menu>()) FindFirstObjectByType<Pause_Menu>().raceIsStarted = true;
            // Assumes the car found carries Nitro; a car without it would throw here.
            if (myCar)
                myCar.GetComponent<Nitro>().raceIsStarted = true;
            // Wait for clutch release (Physics timing)
            if (localPlayer != null)
            {
                // Note: In reconnect we don't have the exact original floats, 
                // using a safe default or checking controller randomization is safer.
                yield return new WaitForSeconds(localPlayer.GetComponent<EasyCarController>().startDuration);
                // Shaking stops only after the controller's own start duration has elapsed.
                localPlayer.GetComponent<EasyCarController>().shaking = false;
            }

            // Allow Reverse after delay
            yield return new WaitForSeconds(1.0f);
            foreach (Car_AI ai in FindObjectsByType<Car_AI>(FindObjectsSortMode.None))
            {
                // Reverse checks open one second after launch so AI cars do not back up while
                // still bunched at the start.
                ai.canReverseCheck = true;
            }

            // Set only after both delays, so anything checking raceStarted stays false for the
            // start duration plus one second.
            raceStarted = true;

            // === RESET STATE ===
            isReconnecting = false;
            // Settings are initialized last, after the reconnect flag is cleared.
            gameSettingsMenu.Init();
        }

        /// <summary>
        /// Checks Room Properties to see if anyone finished while we were away.
        /// If so, we hide their cars (or ensure they are hidden since Active=False)
        /// and remove them from our local collision logic.
        /// </summary>
        public void SyncNetworkedCarStates()
        {
            string finishedStr = "";
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("FinishedUsers"))
            {
                finishedStr = (string)PhotonNetwork.CurrentRoom.CustomProperties["FinishedUsers"];
            }

            // A missing or empty finished list means no car needs freezing.
            if (string.IsNullOrEmpty(finishedStr)) return;

            // Logic:
            // 1. Find all cars in scene (even inactive ones if any).
            // 2. Check if their Owner ID is in the 'FinishedUsers' list.
            // 3. If YES, call FreezeCarPhysics().

            // Note: 'Rpc_ToggleCarVisibility(false)' usually handles the visual hiding (SetActive false).
            // If the local object is still active (e.g., we reconnected to a state where races was active but cars valid?), 
            // we ensure we don't crash into it.

            Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            Debug.Log("Total Car In Scene : " + allCars.Length);
            foreach (Car_Position carPos in allCars)
            {
                if (carPos.photonView != null && carPos.photonView.Owner != null)
                {
                    // Check if this car belongs to a finisher
                    if (finishedStr.Contains(carPos.photonView.Owner.UserId) && carPos.gameObject.activeSelf)
                    {
                        Debug.Log($"[Sync] User {carPos.photonView.Owner.NickName} is Finished. Hiding car on Reconnect.");
                        FreezeCarPhysics(carPos.gameObject);
                    }
                }
            }
        }

        /// <summary>
        /// The per-user "Rank_" key is checked first; the joined "FinishedUsers" string is a
        /// substring fallback.
        /// </summary>
        public bool CheckIfUserFinishedViaCloud(string userID)
        {
            if (string.IsNullOrEmpty(userID) || PhotonNetwork.CurrentRoom == null) return false;

            // 1. Check specific Cloud Slot (Primary & Best)
            string rankKey = "Rank_" + userID;
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(rankKey))
            {
                return true;
            }

            // 2. Fallback: Check legacy string
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("FinishedUsers"))
            {
                string fStr = (string)PhotonNetwork.CurrentRoom.CustomProperties["FinishedUsers"];
                if (!string.IsNullOrEmpty(fStr) && fStr.Contains(userID))
                {
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Besides re-marking the car as hidden, in Grand Prix it republishes the finish time and
        /// status to the player's properties.
        /// </summary>
        public void MarkMeAsFinishedOnCloud()
        {
            if (PhotonNetwork.IsConnected)
            {
                Debug.Log("[Sync] Restoring Finish State on Cloud...");

                ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                props["IsCarHidden"] = true;

                if (GameSessionManager.Instance.currentGameMode == GameMode.GrandPrix)
                {
                    double finalTime = currentTime;

                    // If time is 0, try to recover from the string
                    if (finalTime <= 0.001 && !string.IsNullOrEmpty(myLiveProgress.total_time))
                    {
                        // The string is in Milliseconds (ms). Convert to Seconds.
                        if (long.TryParse(myLiveProgress.total_time, out long ms))
                        {
                            // Milliseconds to seconds, for example "83456" becomes 83.456.
                            finalTime = ms / 1000.0;
                            Debug.Log($"[Sync] Recovered Time from String: {finalTime}");
                        }
                    }

                    props["FinishedTime"] = finalTime;


                    // If we do not send this, Logic twirls waiting for a key that never arrives.
                    props["FinishedStatus"] = "completed";
                }

                // Push to Master Server
                PhotonNetwork.LocalPlayer.SetCustomProperties(props);

                // Push to Current Room
                SyncProgressToHost();
            }
        }



        /// <summary>
        /// Host-only check that starts the early-start countdown once every expected player has a
        /// "Ready_" room key.
        /// </summary>
        private void CheckForEarlyStart()
        {
            Debug.Log("CheckForEarlyStart");
            // 1. SAFETY CHECKS
            if (!PhotonNetwork.IsMasterClient) return; // Only Host logic
            if (isStartSequenceTriggered) return;      // Already starting
            if (isEarlyStartCountingDown) return;      // Already counting down to early start
            if (expectedTotalPlayers == 0) return;    // We don't know the room size yet
            Debug.Log("CheckForEarlyStart 1");

            // 2. COUNT READY PLAYERS
            // We iterate over the actual Photon Player List to see how many are currently in the room
            int readyCount = 0;
            // Only players currently in the room are counted, so a ready key left by someone who
            // has gone still counts only while they remain in the list.
            foreach (Player p in PhotonNetwork.PlayerList)
            {
                // Check the custom property we set in Rpc_ReportReady
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("Ready_" + p.ActorNumber))
                {
                    readyCount++;
                }
            }
            Debug.Log("CheckForEarlyStart  : " + readyCount);

            // 3. CHECK IF FULL
            if (readyCount >= expectedTotalPlayers)
            {
                Debug.Log($"<color=green>[HOST] All {readyCount} Players Ready! Starting Countdown (10s)...</color>");

                // Start "Everyone is here" 10s countdown
                StartCoroutine(EarlyStartRoutine());
            }
        }




        /// <summary>
        /// Sets the counting-down flag first so repeated ready reports during the wait cannot start
        /// a second routine; the flag is never cleared here.
        /// </summary>
        IEnumerator EarlyStartRoutine()
        {
            isEarlyStartCountingDown = true;

            // 1. Wait the buffer time (10s)
            Debug.Log("[HOST] Waiting 10 seconds before early start...");
            // The same constant also sets the cutscene delay, so changing it moves both timings.
            yield return new WaitForSeconds(HOST_FINAL_SUMMARY_DELAY_SECONDS);

            // 2. Check if timer hasn't already started it
            if (!isStartSequenceTriggered)
            {
                // Skipped if the match timer already triggered the start during the wait.
                HandleMatchTimerEnded_Host();
            }
        }

        // 3. Existing Timer Event Reused
        void HandleMatchTimerEnded_Host()
        {
            Debug.Log("HandleMatchTimerEnded_Host");
            // Each guard only returns, so a start blocked by a lost connection is not retried from
            // here.
            if (!PhotonNetwork.IsMasterClient) return;

            if (!UiManager.Instance.IsInternetAvailable() || !PhotonNetwork.IsConnectedAndReady)
            {
                Debug.LogWarning("[Host] Internet lost. Suspending Match Start logic.");
                return;
            }
            if (raceStarted)
            {
                Debug.LogWarning("[Host] HandleMatchTimerEnded_Host called, but Race has ALREADY STARTED. Ignoring.");
                return;
            }
            // The room state guards against a second start after the master client changes, since
            // local flags do not carry over to a new host.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("PreRaceState"))
            {
                PreRaceState currentState = (PreRaceState)PhotonNetwork.CurrentRoom.CustomProperties["PreRaceState"];
                if (currentState == PreRaceState.StartingGrid || currentState == PreRaceState.RaceLive)
                {
                    Debug.LogWarning($"[Host] HandleMatchTimerEnded_Host called, but State is already '{currentState}'. Ignoring.");
                    return;
                }
            }

            // The state is published before the RPC so a late joiner reading room properties sees
            // StartingGrid.
            SetPreRaceState(PreRaceState.StartingGrid);

            // Trigger UI Flow
            raceManagerPhotonView.RPC("Rpc_StartingGridFunctionCall", RpcTarget.All);
        }

        [PunRPC] // 1. IMPORTANT: Ensure this is treated as a network function
        public void Rpc_StartingGridFunctionCall()
        {
            // 2. If the switch has already been flipped, stop the function here.
            if (hasTriggeredStartingGrid) return;

            // 3. Set the switch immediately
            hasTriggeredStartingGrid = true;

            // 4. Start the flow
            StartCoroutine(StartingGridFlow());
        }


        IEnumerator ShowCutSceneWithDelay(float delay)
        {
            yield return new WaitForSeconds(delay);
            ShowCutScene();
        }

        public void CancelPreRacePresentation()
        {
            preRacePresentationCancelled = true;

            // Hide the big map popup immediately if it's currently open
            if (bigmapPopup != null) bigmapPopup.SetActive(false);
        }

        public void ShowCutScene(bool ignorePresentationCancellation = false)
        {
            // Called AFTER Delay. By then, the "Race Started" event (if any)
            // should have arrived and cancelled us.
            if (preRacePresentationCancelled && !ignorePresentationCancellation) return;
            if (startingGridController != null)
            {
                var cutscene = FindFirstObjectByType<Start_Cutscene>();
                if (cutscene != null)
                    cutscene.OnStartingGridOpened();


                // Single-driver modes show the solo detail panel instead of the grid.
                if (GameSessionManager.Instance.currentGameMode == GameMode.Practice || GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                {

                    startingSinglePlayerDetail.gameObject.SetActive(true);
                    startingSinglePlayerDetail.ShowStartingSinglePlayerDetail();
                }
                else
                {
                    startingGridController.gameObject.SetActive(true);
                    startingGridController.InitializeDataForStartingGrid();
                }
            }

            if(GameSessionManager.Instance.isSpectator)
            {
                SpectatorManager specManager = FindFirstObjectByType<SpectatorManager>();
                if (specManager != null)
                {
                    string json = specManager.GenerateSpectatorJson();
                    if (FlutterBridge.Instance != null)
                    {
                        FlutterBridge.Instance.SendJsonToFlutter(json);
                    }
                }
            }
        }

        /// <summary>
        /// Each wait is followed by a cancellation check so a race start arriving mid-presentation
        /// closes the big map and stops.
        /// </summary>
        public IEnumerator StartingGridFlow()
        {
            Debug.Log("StartingGridFlow");
            if (preRacePresentationCancelled) yield break;
            if (tournamentWeatherCastUI != null)
            {
                tournamentWeatherCastUI.ForceStopSequence();
            }

            Debug.Log("Hide Card");
            if (tournamentWeatherBG != null)
                tournamentWeatherBG.SetActive(false);

            if (startUI != null)
                startUI.SetActive(false);


            IsWeatherPopupClosed = true;

            CanvasGroup canvas = bigmapPopup.GetComponent<CanvasGroup>();
            if (bigMapWeatherImage != null)
            {
                bigMapWeatherImage.AssignMapSpriteForCurrentWeather();
            }
            bigmapPopup.SetActive(true);
            // bigmapPopup is assumed to have a CanvasGroup; a missing one makes FadeCanvas throw
            // on its first line.
            yield return StartCoroutine(FadeCanvas(canvas, true));
            if (preRacePresentationCancelled) { bigmapPopup.SetActive(false); yield break; }

            Debug.Log("Show Big Map");
            yield return new WaitForSeconds(5f);
            if (preRacePresentationCancelled) { bigmapPopup.SetActive(false); yield break; }

            Debug.Log("Hide Big Map");
            yield return StartCoroutine(FadeCanvas(canvas, false));
            bigmapPopup.SetActive(false);

            if (preRacePresentationCancelled) yield break;

            if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap ||
           GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
           GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial ||
           GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
           GameSessionManager.Instance.currentGameMode == GameMode.GrandPrix ||
           GameSessionManager.Instance.currentGameMode == GameMode.Practice)
            {
                // Half the early-start delay, for example 5 s when that delay is 10 s; started
                // without being awaited, so the flow returns at once.
                StartCoroutine(ShowCutSceneWithDelay(HOST_FINAL_SUMMARY_DELAY_SECONDS / 2f));
            }

        }

        /// <summary>
        /// With fadeTime at zero or less the loop is skipped and alpha jumps straight to the end
        /// value.
        /// </summary>
        private IEnumerator FadeCanvas(CanvasGroup canvas, bool fadeIn)
        {
            float start = fadeIn ? 0 : 1;
            float end = fadeIn ? 1 : 0;
            float t = 0;

            canvas.alpha = start;
            // Input is disabled at the start of a fade-out and enabled at the start of a fade-in.
            canvas.interactable = fadeIn;
            canvas.blocksRaycasts = fadeIn;

            while (t < fadeTime)
            {
                t += Time.deltaTime;
                canvas.alpha = Mathf.Lerp(start, end, t / fadeTime);
                yield return null;
            }

            canvas.alpha = end;

            if (!fadeIn)
            {
                canvas.interactable = false;
                canvas.blocksRaycasts = false;
            }
        }

        /// <summary>
        /// None of these references are null-checked, unlike in the other UI methods.
        /// </summary>
        public void RaceStartUICouroutine()
        {
            startingGridController.gameObject.SetActive(false);
            startUI.gameObject.SetActive(false);
            tournamentWeatherBG.gameObject.SetActive(false);
            var cutscene = FindFirstObjectByType<Start_Cutscene>();
            if (cutscene != null)
                cutscene.OnStartingGridClosed();

            // Optional: Extra buffer before timer strictly starts counting down
            Invoke("MatchStartedAfterBufferTime", 1.5f);
        }


        /// <summary>
        /// Host-only, Grand Prix only; guarded by both the room "RaceStarted" key and the local
        /// flag so the start fires once.
        /// </summary>
        public void MatchStartedAfterBufferTime()
        {
            if (GameSessionManager.Instance.currentGameMode != GameMode.GrandPrix)
                return;

            if (!PhotonNetwork.IsMasterClient)
                return;

            // If the game is already marked as started in Room Properties, do nothing.
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("RaceStarted") &&
                (bool)PhotonNetwork.CurrentRoom.CustomProperties["RaceStarted"])
            {
                return;
            }

            // Stop the timer so it doesn't fire again later
            if (isStartSequenceTriggered) return;
            isStartSequenceTriggered = true;

            Debug.Log("StartMatchFromHost");
            if (MatchTimerManager.Instance != null)
            {
                // Unsubscribing stops a later timer event from starting the race a second time.
                MatchTimerManager.Instance.OnMatchStarted -= HandleMatchTimerEnded_Host;
            }

            // Trigger the actual race start (Lights Out)
            TriggerRaceStart();
        }

        void TriggerRaceStart()
        {
            Debug.Log("TriggerRaceStart");
            // PreRace -> Live. This latches transitions taken before the event arrived.
            SetPreRaceState(PreRaceState.RaceLive);

            // 1. Prepare Room Properties
            ExitGames.Client.Photon.Hashtable roomProps = new ExitGames.Client.Photon.Hashtable();
            roomProps.Add("RaceStarted", true);
            // Room flag first, so a client joining after this skips the start path.
            PhotonNetwork.CurrentRoom.SetCustomProperties(roomProps);

            // 2. Prepare RPC Time
            // We give a 3-second buffer for clients to load scenes/count down
            double syncTime = PhotonNetwork.Time + 3.0;

            // 3. Send RPC
            raceManagerPhotonView.RPC("Rpc_StartRace", RpcTarget.AllBuffered, syncTime);
        }
    }
}
