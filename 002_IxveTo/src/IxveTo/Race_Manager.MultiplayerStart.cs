/*
 * Sets up the local player's side of a race when the scene opens. It first resets HUD text, time
 * scale and internal lists, then in Compete mode waits for a Photon room, sends spectators and
 * already-ended matches down short exits, and finds or spawns the local networked car. Once a car
 * exists it is wired to checkpoints, HUD, respawn button and textures, and announced to other
 * clients through RPCs on raceManagerPhotonView. Room properties (RaceStarted, ApiDataSent,
 * PreRaceState, MatchStartTime) and the player property FinishedStatus decide whether the car
 * waits in the lobby, resumes a live race, or leaves. Flags such as isReconnecting, raceStarted,
 * startCutscene and canSyncProgress are shared with the rest of the partial class and are set here
 * in a fixed order before the host is told the player is ready.
 */
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.Universal;
using UnityEngine.Video;
using UnityEngine.UI;
using System.Net.Sockets;
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using Best.HTTP.Shared;
using Best.HTTP;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Coroutine, so it has to be run through StartCoroutine; each yield hands a frame or more
        /// back to Unity so Photon and scene objects can catch up. It ends early with yield break
        /// for spectators, for matches whose results were already sent, and for players who already
        /// finished. Outside Compete mode only the reset steps before the mode check run, and the
        /// routine then ends without finding or spawning a car.
        /// </summary>
        IEnumerator StartGameMultiplayer()
        {
            #region APISend
            // 🔥 TRIGGER: Fire the API now that the Lobby is 100% ready!
            if (!GameSessionManager.Instance.isSpectator)
            {
                // The participants request is started before the coroutine waits on anything, so
                // it runs alongside the rest of setup. Its callback calls CheckAndForceStartAPI
                // whatever the success value is; the value only reaches the log. Spectators never
                // send this request.
                GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (success) =>
                {
                    Debug.Log($"[API Callback] API Finished. Result: {success}. Calling CheckAndForceStartAPI...");
                    CheckAndForceStartAPI();
                }, false);
            }
            #endregion APISend

            // 1. Mark Setup Done
            isSetupComplete = true;
            // isSetupComplete is set on the first frame, before any wait, so it marks that this
            // routine has begun, not that a car exists or the room has been joined.
            Debug.Log("[StartGameMultiplayer] Routine Started.");

            // startCutscene is cleared here and set true again only in the closing block, and only
            // for a player who is not reconnecting and whose race has not started.
            startCutscene = false;
            // The stored best time is in seconds; a missing key yields 0 and shows "00:00:00".
            // Example: 75.5 becomes TimeSpan 00:01:15.5 and formats as "01:15:50". Only the minute
            // field is printed, so 3700 seconds (1 h 1 min 40 s) shows as "01:40:00".
            bestTimeInfo.text = TimeSpan.FromSeconds(PlayerPrefs.GetFloat("BestTime_Racer_0")).ToString(@"mm\:ss\:ff");
            currentTimeInfo.text = "00:00:00";
            // The match timer label starts with localized default text rather than a number; the
            // real timer value is written elsewhere once the match runs.
            matchTimerText.text = LocalizationManager.Instance.GetText("GameScreenMatchTimerDefaultText");

            damageText.text = "0%";
            penaltyText.text = "0%";
            // Audio is set back to full volume and Time.timeScale to the class's timeScale field;
            // the same field is handed to Start_Counter below so the countdown and the game use
            // one speed.
            AudioListener.volume = 1;
            Time.timeScale = timeScale;
            // fpsValue is only written to the log here; GetInt returns 0 when the key was never
            // stored.
            int fpsValue = PlayerPrefs.GetInt("Target FPS");
            Debug.Log($"[StartGameMultiplayer] Disabling UI elements. Target FPS: {fpsValue}");

            // Each panel is hidden behind a null check so a missing scene reference does not
            // throw; the later branches switch on only the panels their case needs.
            if (raceUI) raceUI.SetActive(false);
            if (mobileControls) mobileControls.SetActive(false);
            if (startUI) startUI.SetActive(false);
            if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
            if (startingGridController) startingGridController.gameObject.SetActive(false);

            // If no Start_Counter is in the scene the routine only warns and continues, so the
            // countdown keeps whatever timeScale it already had.
            Start_Counter startCounter = FindFirstObjectByType<Start_Counter>();
            if (startCounter != null) startCounter.timeScale = timeScale;
            else Debug.LogWarning("Start_Counter not found! Skipping time scale setup.");

            Debug.Log("[StartGameMultiplayer] Clearing internal lists...");
            // These collections are emptied before the coroutine yields for the room, so every
            // position, view ID, car mapping and bot added after this point belongs to the current
            // race.
            positions.Clear();
            sortedPositions.Clear();
            registeredViewIDs.Clear();
            viewIdToCarPos.Clear();
            spawnedBots.Clear();

            // Everything from here on, including the car search and spawn, happens only in Compete
            // mode.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                Debug.Log("[StartGameMultiplayer] Multiplayer Mode Active.");

                // 🔥 NEW: ACTIVATE THE EXISTING POOL (Don't Load)
                if (BundlePrefabPool.Instance != null)
                {
                    // Assigning PhotonNetwork.PrefabPool makes the later PhotonNetwork.Instantiate
                    // call resolve the car name through this pool instead of the default Resources
                    // lookup. When the pool instance is missing only an error is logged and setup
                    // goes on with whatever pool Photon already holds.
                    PhotonNetwork.PrefabPool = BundlePrefabPool.Instance;
                    Debug.Log("✅ [RaceManager] Linked existing BundlePrefabPool from Lobby.");
                }
                else
                {
                    Debug.LogError("❌ [RaceManager] Pool is missing! Did you skip the Lobby loader?");
                }

                Debug.Log("[StartGameMultiplayer] Waiting for Photon Network connection and room join...");
                // WaitUntil checks the condition once per frame and has no timeout, so the
                // coroutine stays here until the client is both connected and inside a room.
                yield return new WaitUntil(() => PhotonNetwork.IsConnected && PhotonNetwork.InRoom);
                Debug.Log("Player joined Room");

                // For players this block only logs the user ID; the spectator flag is tested
                // separately just below.
                if (!GameSessionManager.Instance.isSpectator)
                {
                    Debug.Log("RegisterUserNotSpectator" + GameSessionManager.Instance.userID);
                }

                // Spectator path: input is blocked, then either the start UI (first join) or the
                // race view (reconnect) is shown, and in both cases control passes to
                // SpectatorManager and the coroutine stops without spawning a car.
                if (GameSessionManager.Instance.isSpectator)
                {
                    Debug.Log("👁 Spectator Mode Active");
                    if (mobileControls) mobileControls.SetActive(false);

                    // canControl false keeps the input component from driving any car while
                    // spectating.
                    InputSystem input = FindFirstObjectByType<InputSystem>();
                    if (input) input.canControl = false;

                    // isSpectatorReconnecting picks the case. When false, the lobby start UI is
                    // shown. When true, the flag is cleared so the next run shows the start UI
                    // again, the race UI is turned on with the driver-only panels hidden,
                    // raceStarted is set, and Start_Race is called on the cutscene if one exists.
                    if (!isSpectatorReconnecting)
                    {
                        Debug.Log("Show Start UI for Spectator");
                        Show_StartUI();
                    }
                    else
                    {
                        Debug.Log("Start race for spectator");
                        isSpectatorReconnecting = false;
                        if (raceUI) raceUI.SetActive(true);

                        if (GameSessionManager.Instance.isSpectator)
                        {
                            if (lapPanel) lapPanel.SetActive(false);
                            if (mirrorPanel) mirrorPanel.SetActive(false);
                            if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                            if (speedometerPanel) speedometerPanel.SetActive(false);
                            if (menuPanel) menuPanel.SetActive(false);
                        }

                        raceStarted = true;

                        // The cutscene is looked up twice; when none exists the race flag is still
                        // set but no Start_Race call is made.
                        if (FindFirstObjectByType<Start_Cutscene>())
                        {
                            FindFirstObjectByType<Start_Cutscene>().Start_Race();
                        }
                    }
                    // Runs in both spectator cases. The result of FindFirstObjectByType is used
                    // without a null check, so the scene needs a SpectatorManager; without one
                    // this line throws and the preference below is not written.
                    GameObject.FindFirstObjectByType<SpectatorManager>().HandleReconnectSelection();
                    // The flag is written as the string "True" and is not flushed with
                    // PlayerPrefs.Save here.
                    PlayerPrefs.SetString("IsSpectatorConnected", "True");
                    yield break; 
                }
                
                Debug.Log("Player joined in room : " + PhotonNetwork.CurrentRoom.Name);
                
                Debug.Log("Saving Room Name: " + PhotonNetwork.CurrentRoom.Name);
                // The room name is stored and flushed to disk at once with PlayerPrefs.Save, so it
                // survives an app restart.
                PlayerPrefs.SetString("LastRoomName", PhotonNetwork.CurrentRoom.Name);
                PlayerPrefs.Save();
                // If i am host then i need to check 
                 if (PhotonNetwork.InRoom) RebuildHostStorageFromCloud();

                // ApiDataSent true means the match results were already sent. Setup stops here
                // with the loader, reconnect panel, race UI and start UI all hidden, and no car is
                // searched or spawned. The (bool) cast requires the stored value to be a bool.
                if (PhotonNetwork.InRoom && PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent") &&
                    (bool)PhotonNetwork.CurrentRoom.CustomProperties["ApiDataSent"])
                {
                    Debug.Log("🏁 [Reconnect] Match already ended. Stopping setup and waiting for Buffered Results RPC.");
                    if (loader) loader.SetActive(false);
                    if (reconnectingPanel) reconnectingPanel.SetActive(false);
                    if (raceUI) raceUI.SetActive(false);
                    if (startUI) startUI.SetActive(false);
                    yield break; 
                }

                // Reaching this line means the match is still open, so the reconnect and loading
                // overlays are removed before the car search begins.
                if (reconnectingPanel) reconnectingPanel.SetActive(false);
                if (loader) loader.SetActive(false);

                if (GameSessionManager.Instance.isSpectator)
                {
                    Debug.Log("Joined as Spectator. Skipping Car Spawn.");
                    if (mobileControls) mobileControls.SetActive(false);
                    yield break;
                }

                // Being master client only adds a log here; host-specific recovery happens later,
                // at the timer checks and the MatchTimerEnded call.
                if (PhotonNetwork.IsMasterClient)
                {
                    Debug.Log("I am the host now");
                }

                Debug.Log("⏳ [Reconnect] Waiting 1 second for Photon to sync scene objects...");
                // One second of waiting before the search gives Photon time to instantiate the
                // room's networked objects in this scene, so a car left from an earlier connection
                // can be found instead of a duplicate being spawned.
                yield return new WaitForSeconds(1.0f);

                // --- C. FIND MY CAR ---
                string localRacerName = GetMyPlayerNameFromAPI();
                // The session user ID is the only key used to recognise the player's own car;
                // names play no part in the match.
                string myUserId = GameSessionManager.Instance.userID;
                GameObject myCar = null;

                // The search repeats every 0.5 s until the counter reaches 3.0, giving six passes
                // at counter values 0, 0.5, 1.0, 1.5, 2.0 and 2.5. The counter grows in fixed
                // steps, so it tracks passes rather than real elapsed time, and the timeScale set
                // above changes how long WaitForSeconds really takes.
                float searchTimeout = 3.0f;
                float currentTime = 0f;

                while (currentTime < searchTimeout && myCar == null)
                {
                    // Find inactive objects too
                    Car_Position[] allCars = Resources.FindObjectsOfTypeAll<Car_Position>();

                    // FindObjectsOfTypeAll also returns inactive objects and loaded prefab assets;
                    // the scene-name test skips assets that are not in a loaded scene, so an
                    // inactive car in the scene can still be matched.
                    foreach (var p in allCars)
                    {
                        // Ignore project files/prefabs
                        if (p.gameObject.scene.name == null) continue;
                        // Bots are skipped so a bot carrying the same userID can never be taken as
                        // the player's car.
                        if (p.isBot) continue;

                        PhotonView pv = p.GetComponent<PhotonView>();
                        string carUserId = p.userID;

                        // The match needs a non-empty userID equal to the session ID under
                        // ordinal, case-sensitive comparison; a car with an empty userID never
                        // matches.
                        if (!string.IsNullOrEmpty(carUserId) && carUserId.Equals(myUserId))
                        {
                            Debug.Log($"✅ [Success] Reconnected to car: {p.name} | UserID: {carUserId}");

                            // When the found view is owned by another actor, ownership is
                            // requested for the local player. The request is not awaited; the code
                            // carries on at once and treats the car as its own.
                            if (pv != null && !pv.IsMine)
                            {
                                Debug.Log("⚠️ Requesting Takeover of PhotonView Ownership...");
                                pv.TransferOwnership(PhotonNetwork.LocalPlayer);
                            }

                            // isReconnecting is set true only here, when an existing car is
                            // claimed; it selects the reconnect scenario further down.
                            myCar = p.gameObject;
                            isReconnecting = true;

                            // Cutscene sounds are stopped because a reclaimed car skips the intro.
                            if (CutsceneAudioManager.Instance != null) CutsceneAudioManager.Instance.StopAllSounds();
                            break;
                        }
                    }

                    // The break inside foreach leaves only that loop, so this check is needed to
                    // end the outer polling loop without another wait.
                    if (myCar != null) break;

                    currentTime += 0.5f;
                    yield return new WaitForSeconds(0.5f);
                }

                // 3. Fail-safe
                if (myCar == null)
                {
                    Debug.LogWarning($"❌ [Reconnect] Search timed out. No car matched my UserID.");
                }

                // D. Spawn NEW if not found

                if (myCar == null)
                {
                    // No car matched within the search window, so a new networked car is created
                    // for this player.
                    Debug.Log("Car is null. Preparing to Spawn a NEW car...");

                    // 1. Calculate Actor Index
                    int actorIndex = PhotonNetwork.LocalPlayer.ActorNumber - 1;

                    // Worked example: ActorNumber 1 gives index 0; ActorNumber 7 with four spawn
                    // points gives 6, and 6 % 4 = 2. Because of the modulo, two players can share
                    // a spawn point once actor numbers pass the number of spawn points.
                    if (actorIndex < 0) actorIndex = 0;
                    if (actorIndex >= spawnPositions.Length) actorIndex = actorIndex % spawnPositions.Length;

                    Debug.Log($"[Spawn] My Index from UserList: {actorIndex}");

                    // 2. Tell MasterClient to clear the bot from this slot
                    if (!PhotonNetwork.IsMasterClient)
                    {
                        Debug.Log("[Spawn] Requesting MasterClient to clear bot slot if occupied...");
                        // A non-master client asks the master to free the slot with the same index
                        // used for spawning, then waits 0.2 s. The master skips both the RPC and
                        // the wait.
                        raceManagerPhotonView.RPC("Rpc_RequestBotRemoval", RpcTarget.MasterClient, actorIndex);

                        // Small buffer to give the MasterClient time to destroy the bot ghost
                        yield return new WaitForSeconds(0.2f);
                    }

                    // 3. Determine Car Name and Position
                    Transform spawn = spawnPositions[actorIndex];

                    // "DefaultCar" stays the network prefab name when there is no participant data
                    // or no matching participant.
                    string myCarName = "DefaultCar";
                    string carNameNew = "";
                    GameData.ParticipantData GameData1 = null;

                    // The null-conditional chain leaves the defaults in place when the
                    // participants response is missing; Find returns the first participant whose
                    // player_id equals the user ID, or null.
                    if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                    {
                        GameData1 = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myUserId);
                        if (GameData1 != null && GameData1.selected_car != null)
                        {
                            carNameNew = GameData1.selected_car.car_name;
                            // Worked example: car_name "Game_X" with user ID "u1" gives myCarName
                            // "Game_X_u1" and carNameNew "X". The prefix is kept in the network
                            // name; the stripped name appears only in the log.
                            myCarName = carNameNew + "_" + myUserId;

                            // Strip the bundle prefix to get the raw car name
                            if (carNameNew.StartsWith("Game_"))
                                carNameNew = carNameNew.Replace("Game_", "");

                            Debug.Log($"[Spawn] Found Participant Data. Raw: {carNameNew} | Unique Network ID: {myCarName}");
                        }
                        else
                        {
                            Debug.LogWarning("Could not find my participant data! Using fallback car.");
                        }
                    }

                    // 4. Instantiate Networked Car
                    Debug.Log($"[Spawn] Instantiating Networked Car: {myCarName}");
                    // The one-second pause happens only when others are in the room, so a lone
                    // player spawns without delay.
                    if (PhotonNetwork.CurrentRoom.PlayerCount > 1)
                    {
                        Debug.Log("Waiting 1s for opponents to load my car asset...");
                        yield return new WaitForSeconds(1.0f);
                    }

                    // 4. Instantiate
                    Debug.Log($"[Spawn] Instantiating Networked Car: {myCarName}");
                    // The pool flag is true only for the duration of this Instantiate call and is
                    // cleared right after, so the pool can tell this spawn is the local player's
                    // own car.
                    BundlePrefabPool.Instance.isLocallySpawningMyOwnCar = true;
                    myCar = PhotonNetwork.Instantiate(myCarName, spawn.position, spawn.rotation);
                    BundlePrefabPool.Instance.isLocallySpawningMyOwnCar = false;
                }

            
                // E. Setup Car Components (FIXED ORDER)

                if (myCar != null)
                {
                    // From here the code is shared by reclaimed and newly spawned cars.
                    Debug.Log("[Init] Local Car Initialized. Proceeding to setup components...");

                    
                    // The wrong-way system is initialised and its blockers reset before the car's
                    // checkpoint fields are set.
                    WrongWay_Manager wrongWayMgr = FindFirstObjectByType<WrongWay_Manager>();
                    if (wrongWayMgr != null)
                    {
                        wrongWayMgr.InitializeSystem();
                        wrongWayMgr.ResetAllBlockers();
                    }

                    
                    // Car_AI is turned off so the car is driven by the player rather than the AI
                    // component.
                    myCar.GetComponent<Car_AI>().enabled = false;

                    Checkpoint_Manager cpManagerSp = FindFirstObjectByType<Checkpoint_Manager>();
                    // At least two checkpoints are required: current checkpoint 0, next checkpoint
                    // is checkpoints[1], spawn point 1. With one or no checkpoint the car keeps
                    // its existing values.
                    if (cpManagerSp != null && cpManagerSp.checkpoints.Count > 1)
                    {
                        myCar.GetComponent<Car_Position>().currentCheckpoint = 0;
                        myCar.GetComponent<Car_Position>().nextCheckpoint = cpManagerSp.checkpoints[1];
                        myCar.GetComponent<Car_Position>().currentSpawnpoint = 1;
                    }

                    // The cutscene label gets the same name written to the car below.
                    if (cutScenenDriverName)
                        cutScenenDriverName.text = localRacerName;

                    // The name label, RacerName and userID are overwritten for both new and
                    // reclaimed cars, so a later search by userID finds this car.
                    myCar.GetComponent<Car_Position>().playerName.text = localRacerName;
                    myCar.GetComponent<Car_Position>().RacerName = localRacerName;
                    myCar.GetComponent<Car_Position>().userID = GameSessionManager.Instance.userID;
                    // Removing all listeners first stops repeated runs from stacking handlers; the
                    // lambda captures myCar, so each click calls RespawnCar(true) on this car.
                    respawnButton.onClick.RemoveAllListeners();
                    respawnButton.onClick.AddListener(() => myCar.GetComponent<Car_Position>().RespawnCar(true));

                    // These cached references are what the rest of the class uses to reach the
                    // local player's position, timing and name.
                    playerPosition = myCar.GetComponent<Car_Position>();
                    playerCurrentBestTime = myCar.GetComponent<BestCurrent_Time>();
                    playerName = playerPosition.RacerName;

                    // Clutch is set true on the car controller before the race logic below turns
                    // the car on.
                    myCar.GetComponent<EasyCarController>().Clutch = true;

                    // C. Re-enable Checkpoint Colliders

                    Checkpoint_Manager cpManager = FindFirstObjectByType<Checkpoint_Manager>();
                    // Every checkpoint's BoxCollider is enabled; null entries and checkpoints
                    // without a BoxCollider are skipped.
                    if (cpManager != null && cpManager.checkpoints != null)
                    {
                        foreach (var cp in cpManager.checkpoints)
                        {
                            if (cp != null && cp.GetComponent<BoxCollider>())
                            {
                                cp.GetComponent<BoxCollider>().enabled = true;
                            }
                        }
                        Debug.Log("🔄 [Respawn] All Checkpoint Colliders Re-Enabled.");
                    }

                    // D. Safety Lap Correction
                    if (playerPosition.currentLap > totalLaps)
                    {
                        // Worked example: currentLap 4 with totalLaps 3 is set back to 3, so the
                        // lap can never read past the race length.
                        Debug.Log($"🔄 [Respawn] Lap Count Correction: Was {playerPosition.currentLap}, Resetting to {totalLaps}");
                        playerPosition.currentLap = totalLaps;
                    }

                    // Car_Position is enabled here for both scenarios, before the branches decide
                    // visibility and control.
                    myCar.GetComponent<Car_Position>().enabled = true;

                    //-------------------- D. REPORT TO SERVER (RPC) --------------------


                    //------------------------------ <<SCENARIO 1 : NEW USER AND IS NOT RECONNECTING>>  ------------------------------

                    if (!isReconnecting)
                    {
                        // New-car path: old finish data is cleared, the car is registered with
                        // every client, textures are applied and synced, then the room state picks
                        // a live join or a pre-race join.
                        Debug.Log("[Init] New Player detected (Not Reconnecting).");
                        Debug.Log("[Lobby] Clearing old 'Finished' status from previous games.");
                        // Whether the player had already completed the match is read before the
                        // properties are cleared, because clearing removes that evidence; the
                        // live-race branch uses it to send a finished player out.
                        bool alreadyFinishedBeforeClear = PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("FinishedStatus") &&
                            (string)PhotonNetwork.LocalPlayer.CustomProperties["FinishedStatus"] == "completed";
                        PhotonHashtable cleanProps = new PhotonHashtable();
                        cleanProps["FinishedStatus"] = null; // Remove flag
                        cleanProps["FinishedTime"] = null;   // Remove time
                        cleanProps["CleanQuit"] = null;      // Remove disconnect status
                        // Putting null values into a Photon custom-property hashtable deletes
                        // those keys from the player's properties.
                        PhotonNetwork.LocalPlayer.SetCustomProperties(cleanProps);

                        // Reset local state
                        finishConfirmedByServer = false;
                        // Both local flags go back to false to match the properties just removed.
                        apiPlayerResultAlreadySent = false;


                        myCar.SetActive(true);

                        PhotonView carPV = myCar.GetComponent<PhotonView>();
                        // carViewID is 0 when the car has no PhotonView; otherwise it is the
                        // view's network ID.
                        int carViewID = (carPV != null) ? carPV.ViewID : 0;
                        // The car ID comes from PlayerPrefs and falls back to 0 when it was never
                        // saved.
                        int savedCarId = PlayerPrefs.GetInt("CarID", 0);

                        // Rpc_RegisterPlayerCar is sent AllBuffered, so players who join later
                        // still receive it. The seven arguments must stay in the order of the
                        // RPC's parameter list; the session user ID is passed twice, as 3rd and
                        // 7th.
                        Debug.Log($"[Init] Registering New Car via RPC. ViewID: {carViewID}");

                        // 🔥 RACE CONDITION FIX: Tell the Host about this car!
                       raceManagerPhotonView.RPC("Rpc_RegisterPlayerCar", RpcTarget.AllBuffered, 
                                    carViewID,               // ✅ 1st: ViewID
                                    localRacerName,          // ✅ 2nd: Name
                                    GameSessionManager.Instance.userID, // ✅ 3rd: UserID
                                    savedCarId,              // ✅ 4th: CarID (Int)
                                    PhotonNetwork.LocalPlayer.ActorNumber, // ✅ 5th: ActorNumber
                                    false,                   // ✅ 6th: isBot
                                    GameSessionManager.Instance.userID // ✅ 7th: PlayerID (Game ID)
                                );
                        // Rpc_EnableDriver is also buffered and is keyed by actor number rather
                        // than view ID.
                        raceManagerPhotonView.RPC("Rpc_EnableDriver", RpcTarget.AllBuffered, PhotonNetwork.LocalPlayer.ActorNumber);

                        // Worked example: car_name "X" gives carNameResources "Game_X" and
                        // carNameResources2 "X"; car_name "Game_X" gives the same pair. A
                        // non-empty carNameResources2 is what allows the texture sync RPCs below.
                        string carNameResources = "DefaultCar";
                        string carNameResources2 = "";


                        // This lookup repeats the spawn-time search because the earlier GameData1
                        // belongs to the spawn block and is not visible here; a reclaimed car
                        // reaches this point without it.
                        GameData.ParticipantData GameData1 = null;

                        if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                        {
                            GameData1 = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myUserId);
                            if (GameData1 != null && GameData1.selected_car != null)
                            {
                                carNameResources2 = GameData1.selected_car.car_name;
                                carNameResources = "Game_" + GameData1.selected_car.car_name;

                                if (carNameResources2.StartsWith("Game_"))
                                {
                                    // It is already an Asset Bundle name (e.g. "Game_Camaro_...")
                                    carNameResources = carNameResources2;

                                    // Clean "Game_" off to get the raw name (e.g. "Camaro_...")
                                    carNameResources2 = carNameResources2.Replace("Game_", "");
                                }

                                Debug.Log($"[Spawn] Found Participant Data. Raw: {carNameResources2} | Prefab: {carNameResources}");
                            }
                            else
                            {
                                Debug.LogWarning("Could not find my participant data! Using fallback car.");
                            }
                        }

                        #region appyingTheCarAndDriverTextures

                        if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                        {
                            if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                            {
                                // GameData1 is already set in the Find above, but we check rawCarName here
                                if (GameData1 != null && GameData1.selected_car != null)
                                {
                                    // The driver's name, bundle name and gender are read from
                                    // GameData1.driver, alongside the car name.
                                    string rawCarName = GameData1.selected_car.car_name;
                                    string driverName = GameData1.driver.driver_name;
                                    string driverBundleName = GameData1.driver.bundle_name;

                                    Debug.Log($"[Reconnect] Applying Car Texture Locally: {rawCarName}");
                                    Debug.Log($"[Reconnect] Applying Driver Texture Locally: {driverName}");
                                    Debug.Log($"[Reconnect] Applying Driver Texture Bundle Name: {driverBundleName}");

                                    // Asset bundle mode loads textures from bundles, preferring
                                    // the cache; otherwise they come from Resources. In both modes
                                    // the same two OthersBuffered RPCs go out on the car's own
                                    // view, so later joiners also paint this car.
                                    if (GameSessionManager.Instance.isAssetBundleMode)
                                    {
                                        // A. LOCAL Client Logic
                                        StartCoroutine(LoadAndApplyCarTexture(myCar, GameData1.selected_car.car_name, isOpponent: false, preferCacheOnly: true));
                                        // Both texture loads are coroutines, so they finish over
                                        // later frames while this routine carries on.
                                        StartCoroutine(LoadAndApplyDriverTexture(myCar, driverName, GameData1.driver.gender, isOpponent: false, preferCacheOnly: true));

                                        // =========================================================
                                        // 🔥 B. HOST / RPC SYNC LOGIC
                                        // =========================================================
                                        if (myCar != null && !string.IsNullOrEmpty(carNameResources2))
                                        {
                                            // The sync RPCs go through the car's own PhotonView,
                                            // not raceManagerPhotonView, so receivers apply them
                                            // to this car.
                                            PhotonView pView = myCar.GetComponent<PhotonView>();
                                            if (pView != null)
                                            {
                                                // 1. Sync Car Texture
                                                string cBundleName = GameData1.selected_car.bundle_name;

                                                // Both the bundle name and the car_name are sent, so
                                                // receivers know which bundle holds the asset and
                                                // which asset key to load.
                                                Debug.Log($"[Spawn] Applying Texture Sync RPC for Bundle: {cBundleName}");

                                                // Send both the bundle name and the car name as the asset key.
                                                pView.RPC("Rpc_SyncCarTexture", RpcTarget.OthersBuffered, cBundleName, GameData1.selected_car.car_name);
                                            }

                                            // 2. Sync Driver Texture
                                            if (GameData1 != null && GameData1.driver != null && !string.IsNullOrEmpty(GameData1.driver.driver_name))
                                            {

                                                // The driver sync is sent only when a driver name
                                                // exists; it carries the name, the bundle name and
                                                // the gender.
                                                pView.RPC("Rpc_SyncDriverTexture", RpcTarget.OthersBuffered,
                                                    driverName, driverBundleName, GameData1.driver.gender);
                                            }
                                        }
                                    }
                                    // 2. OFFLINE MODE (Resources)
                                    else
                                    {
                                        //Car Texture Resources
                                        StartCoroutine(ApplyCarTextureFromResources(myCar, rawCarName, isOpponent: false));
                                        // Driver Texture Resources
                                        StartCoroutine(ApplyDriverTextureFromResources(myCar, driverName, driverBundleName, GameData1.driver.gender, isOpponent: false));

                                        // The Resources path still sends the bundle-based sync
                                        // RPCs, so remote clients receive the same data whichever
                                        // mode this client uses.
                                        if (myCar != null && !string.IsNullOrEmpty(carNameResources2))
                                        {
                                            PhotonView pView = myCar.GetComponent<PhotonView>();
                                            if (pView != null)
                                            {
                                                // 1. Sync Car Texture
                                                string cBundleName = GameData1.selected_car.bundle_name;

                                                Debug.Log($"[Spawn] Applying Texture Sync RPC for Bundle: {cBundleName}");

                                                // Send both the bundle name and the car name as the asset key.
                                                pView.RPC("Rpc_SyncCarTexture", RpcTarget.OthersBuffered, cBundleName, GameData1.selected_car.car_name);
                                            }

                                            // 2. Sync Driver Texture
                                            if (GameData1 != null && GameData1.driver != null && !string.IsNullOrEmpty(GameData1.driver.driver_name))
                                            {

                                                pView.RPC("Rpc_SyncDriverTexture", RpcTarget.OthersBuffered,
                                                    driverName, driverBundleName, GameData1.driver.gender);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                        #endregion

                        // RewireLocalPlayer runs after the texture coroutines are started but not
                        // finished, and before the live-race check.
                        RewireLocalPlayer(myCar);

                        // RaceStarted is missing before the race starts, which is read as false;
                        // when present it must be a bool.
                        bool raceAlreadyLive = false;
                        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("RaceStarted"))
                        {
                            raceAlreadyLive = (bool)PhotonNetwork.CurrentRoom.CustomProperties["RaceStarted"];
                        }

                        if (raceAlreadyLive)
                        {
                            Debug.Log($"<color=red>[Edge Case] Joined/Spawned after Race Started! Force-starting gameplay.</color>");
                            // Only the master repairs a missing MatchStartTime, writing
                            // PhotonNetwork.Time, the synchronised server clock, so every client
                            // reads one shared start value.
                            if (PhotonNetwork.IsMasterClient && !PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
                            {
                                Debug.LogWarning("⚠️ [Timer Recovery] Race is LIVE but MatchStartTime is NULL. Fixing as new Master...");
                                ExitGames.Client.Photon.Hashtable timerProp = new ExitGames.Client.Photon.Hashtable();
                                timerProp.Add("MatchStartTime", PhotonNetwork.Time);
                                PhotonNetwork.CurrentRoom.SetCustomProperties(timerProp);
                            }
                            // --- STOP USER FROM RACING IF ALREADY FINISHED ---
                            if (alreadyFinishedBeforeClear)
                            {
                                // A player who already completed the match sees the message, the
                                // car is hidden, then 3 s of scaled wait, the memory cleanup, and
                                // 3 s of real-time wait before leaving the room.
                                Debug.LogWarning("⚠️ [Reconnect] User ALREADY FINISHED this match. Aborting.");

                                // Show Message to Player
                                LocalizationManager.Instance.ApplyCorrectFont(commonPanelMessage);
                                // Font is applied before the localized text is assigned.
                                if (commonPanelMessage != null) commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_MatchCompleted");
                                if (commonPanel != null) commonPanel.SetActive(true);

                                if (loader) loader.SetActive(false);
                                myCar.SetActive(false);

                                // Wait a bit so they see the message
                                yield return new WaitForSeconds(3f);

                                // Clean up and leave
                                yield return StartCoroutine(FullMemoryCleanup());
                                yield return new WaitForSecondsRealtime(3f);
                                // isGraceDisconnect is set just before LeaveRoom, so it is already
                                // true when the leave begins.
                                GameSessionManager.Instance.isGraceDisconnect = true;                               
                                PhotonNetwork.LeaveRoom();

                                yield break;
                            }
                            // ---------------------------------------------------------

                            // Enable Controls
                            myCar.GetComponent<Car_Position>().enabled = true;

                            // Enable Car Visuals
                            int carViewIDRace = myCar.GetComponent<PhotonView>().ViewID;
                            myCar.SetActive(true);
                            // Visibility goes to Others without buffering, so only players
                            // currently in the room receive it.
                            raceManagerPhotonView.RPC("Rpc_ToggleCarVisibility", RpcTarget.Others, carViewIDRace, true);

                            // Skip Start UI
                            if (startUI) startUI.SetActive(false);
                            startCutscene = false;
                            // Late joiners get control at once because the countdown has already
                            // passed.
                            if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = true;

                            // Recover Stats
                            Debug.Log("[Edge Case] Restoring Progress for new car object...");
                            // Lap and checkpoint progress stored in room properties is copied onto
                            // this car.
                            RestoreProgressFromRoomProperties(myCar);

                            if (raceUI) raceUI.SetActive(true);

                            // Spectator UI Logic
                            if (GameSessionManager.Instance.isSpectator)
                            {
                                if (lapPanel) lapPanel.SetActive(false);
                                if (mirrorPanel) mirrorPanel.SetActive(false);
                                if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                                if (speedometerPanel) speedometerPanel.SetActive(false);
                                if (menuPanel) menuPanel.SetActive(false);
                            }

                            // raceStarted is set before SyncNetworkedCarStates so the closing
                            // cutscene block is skipped for this player.
                            raceStarted = true;
                            SyncNetworkedCarStates();
                        }
                        else
                        {
                            // Pre-race path: the race has not started, so the intro camera and
                            // lobby UI logic apply.
                            Debug.Log($"Fresh Joining");


                            if (!isReconnecting)
                            {
                                Debug.Log("No Reconnecting detected.");

                                Start_Cutscene cutsceneManager = FindFirstObjectByType<Start_Cutscene>();
                                if (cutsceneManager != null)
                                {
                                    // The camera coroutine runs on the cutscene manager's own
                                    // MonoBehaviour, so it lives with that object rather than with
                                    // this one.
                                    cutsceneManager.StartCoroutine(cutsceneManager.StartPreMatchTransitionCamera());
                                }
                            }

                            Debug.Log("[Lobby] Clearing old 'Finished' status from previous games.");
                            // The same hashtable is sent again with the same three keys set to
                            // null.
                            cleanProps["FinishedStatus"] = null; // Remove flag
                            cleanProps["FinishedTime"] = null;   // Remove time
                            cleanProps["CleanQuit"] = null;      // Remove disconnect status
                            PhotonNetwork.LocalPlayer.SetCustomProperties(cleanProps);

                            // Reset local state
                            finishConfirmedByServer = false;
                            apiPlayerResultAlreadySent = false;

                            int cViewID = myCar.GetComponent<PhotonView>().ViewID;
                            myCar.SetActive(true);
                            // Same non-buffered visibility broadcast as the live branch.
                            raceManagerPhotonView.RPC("Rpc_ToggleCarVisibility", RpcTarget.Others, cViewID, true);

                            // Runs only when no cutscene is flagged and no race-start RPC arrived.
                            // A PreRaceState of StartingGrid or RaceLive sets isLobbyStage and
                            // hides the start UI; any other state, or no property, shows it.
                            if (!startCutscene && !raceStartRpcReceived)
                            {
                                bool isLobbyStage = false;

                                // Check Photon Room Properties for state
                                if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("PreRaceState", out object stateObj))
                                {
                                    // If the room is in StartingGrid (waiting for users) or RaceLive, this is late join.
                                    PreRaceState state = (PreRaceState)stateObj;
                                    if (state == PreRaceState.StartingGrid || state == PreRaceState.RaceLive)
                                        isLobbyStage = true;
                                }

                                if (!isLobbyStage)
                                {
                                    Debug.Log("[Init] Room is still in Lobby. Showing Start UI.");
                                    Show_StartUI();
                                }
                                else
                                {
                                    Debug.Log("[Init] Room is already Starting/Live. Blocking Lobby UI to prevent overlap.");
                                    if (startUI) startUI.SetActive(false);
                                    if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
                                }
                            }
                            else
                            {
                                Debug.Log("[Init] Skipping Start UI (Race Countdown in progress).");
                            }

                            // canSyncProgress is turned on here for the pre-race path; the
                            // live-race branch does not set it in this routine.
                            canSyncProgress = true;
                        }

                        //------------------------------ <<SCENARIO 2 : RECONNECTING AND THE HOST STARTED THE RACE>>  ------------------------------

                    }
                    else if (isReconnecting)
                    {
                        // Reconnect path: textures are applied locally only; no texture sync RPCs
                        // are sent from this branch.
                        Debug.Log("[Init] Reconnecting Player detected.");

                        if (GameData.Instance.getParticipantDetails?.data?.participants != null)
                        {
                            GameData.ParticipantData GameData1 = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == GameSessionManager.Instance.userID);
                            if (GameData1 != null && GameData1.selected_car != null)
                            {
                                string rawCarName = GameData1.selected_car.car_name;
                                string driverName = GameData1.driver.driver_name;
                                string driverBundleName = GameData1.driver.bundle_name;

                                Debug.Log($"[Reconnect] Applying Texture Locally: {rawCarName}");
                                if (GameSessionManager.Instance.isAssetBundleMode)
                                {
                                    StartCoroutine(LoadAndApplyCarTexture(myCar, GameData1.selected_car.car_name, isOpponent: false, preferCacheOnly: true));
                                    StartCoroutine(LoadAndApplyDriverTexture(myCar, driverName, GameData1.driver.gender, isOpponent: false, preferCacheOnly: true));
                                }
                                else
                                {
                                    StartCoroutine(ApplyCarTextureFromResources(myCar, rawCarName, isOpponent: false));
                                    StartCoroutine(ApplyDriverTextureFromResources(myCar, driverName, driverBundleName, GameData1.driver.gender, isOpponent: false));
                                }
                            }
                        }

                        //----------Reconnect API Call Start---------------------

                        // DATA FOR RECONNECT API
                        var reconnectData = new PlayerStatusPayload()
                        {
                            match_id = GameSessionManager.Instance.matchID,
                            player_id = GameSessionManager.Instance.userID,
                            status = "reconnect",
                            // No payload is needed for a reconnect, so send a reset one:
                            status_json = new DisconnectPayload
                            {
                                reason = "",
                                position = 0,
                                damagePercentage = 0
                            }
                        };

                        // The reconnect status uses a zeroed status_json. It is sent only when the
                        // API instance exists, and both callbacks are null, so the outcome is not
                        // acted on here.
                        if (PlayerDisconnectAndReconnectAPI.Instance != null)
                        {
                            Debug.Log("[Reconnect] Sending Reconnect API status...");
                            PlayerDisconnectAndReconnectAPI.Instance.APIforPlayerStatus(reconnectData, null, null);

                        }
                        //----------Reconnect API Call End---------------------

                        bool raceAlreadyLive = false;

                        // Missing RaceStarted is read as not live; the found value is logged.
                        if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("RaceStarted"))
                        {
                            raceAlreadyLive = (bool)PhotonNetwork.CurrentRoom.CustomProperties["RaceStarted"];
                            Debug.Log($"[Reconnect] Server 'RaceStarted' property found: {raceAlreadyLive}");
                        }

                        // RewireLocalPlayer runs before the gear coroutine and the camera pass.
                        RewireLocalPlayer(myCar);

                        // FORCE CAR PHYSICS START
                        StartCoroutine(myCar.GetComponent<EasyCarController>().GearChanging());

                        //----------Bug-Track->Camera overlaping---------------------
                        int carViewID = myCar.GetComponent<PhotonView>().ViewID;


                        // Every car in the scene, including inactive ones, is visited once. The
                        // player's car gets its mirrors refreshed and CameraSwitch enabled; every
                        // other car has its rear and side camera objects deactivated, so only the
                        // local car's mirror cameras stay in use.
                        int totalCarsInScene = 0;
                        string totalCarcountlog = "Total Car In Scene : "; 
                        //finding all the cars and the camera objects and handling the cars with camera object
                        Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                        // The count only feeds the log line.
                        totalCarsInScene = allCars.Length;
                        Debug.Log(totalCarcountlog + totalCarsInScene);

                        foreach (Car_Position carObj in allCars)
                        {
                            GameObject mainCar = carObj.gameObject;
                            Rigidbody carRb = mainCar.GetComponent<Rigidbody>();

                            Camera rearCam = carObj.rearCamera;
                            Camera leftCam = carObj.leftMirrorCamera;
                            Camera rightCam = carObj.rightMirrorCamera;

                            // The comparison uses the GameObject reference, so only the car
                            // claimed or spawned above counts as local.
                            if (mainCar == myCar)
                            {
                                // This IS MY CAR
                                carObj.RefreshLocalMirrors();
                                carObj.gameObject.GetComponent<CameraSwitch>().enabled = true;

                                if (rearCam != null)
                                {
                                    bool mirrorLevelOn = PlayerPrefs.GetInt("Opt_Mirror", 1) == 1;
                                    // The rear mirror renders only when the device band is Low or
                                    // above and the mirror option is on. The option defaults to on
                                    // (1).
                                    rearCam.enabled = DeviceQualityAdvisor.GetBand() >= Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.Low && mirrorLevelOn;
                                }
                            }
                            else
                            {
                                // This is a REMOTE CAR: NUKE THE CAMERAS
                                if (rearCam != null) rearCam.gameObject.SetActive(false);
                                // Each side-mirror camera is null-checked on its own, so a car
                                // missing one still has the others disabled.
                                if (leftCam != null) leftCam.gameObject.SetActive(false);
                                if (rightCam != null) rightCam.gameObject.SetActive(false);
                            }
                        }

                        //----------Bug-Track->Camera overlaping---------------------
                        if (raceAlreadyLive)
                        {
                            // Resume path for a reconnect while the race is live.
                            Debug.Log($"<color=green>Reconnect: Race is LIVE. Resuming Gameplay...</color>");
                            // Same MatchStartTime repair as the new-car path, for the case where
                            // this client became master.
                            if (PhotonNetwork.IsMasterClient && !PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
                            {
                                Debug.LogWarning("⚠️ [Timer Recovery] Race is LIVE but MatchStartTime is NULL. Fixing as new Master...");
                                ExitGames.Client.Photon.Hashtable timerProp = new ExitGames.Client.Photon.Hashtable();
                                timerProp.Add("MatchStartTime", PhotonNetwork.Time);
                                PhotonNetwork.CurrentRoom.SetCustomProperties(timerProp);
                            }
                            // --- STOP USER FROM RACING IF ALREADY FINISHED ---
                            if (PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("FinishedStatus") &&
                                (string)PhotonNetwork.LocalPlayer.CustomProperties["FinishedStatus"] == "completed")
                            {
                                // Here the finished status is read straight from the player
                                // properties, because the reconnect path has not cleared them.
                                Debug.LogWarning("⚠️ [Reconnect] User ALREADY FINISHED this match. Aborting.");

                                // Show Message to Player
                                LocalizationManager.Instance.ApplyCorrectFont(commonPanelMessage);
                                if (commonPanelMessage != null) commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_MatchCompleted");
                                if (commonPanel != null) commonPanel.SetActive(true);

                                if (loader) loader.SetActive(false);
                                myCar.SetActive(false);

                                // Wait a bit so they see the message
                                yield return new WaitForSeconds(3f);

                                // Clean up and leave
                                yield return StartCoroutine(FullMemoryCleanup());
                                // The real-time wait is not affected by timeScale.
                                yield return new WaitForSecondsRealtime(3f);
                                GameSessionManager.Instance.isGraceDisconnect = true;
                                PhotonNetwork.LeaveRoom();

                                yield break;
                            }
                            // ---------------------------------------------------------

                            // Enable Controls
                            myCar.GetComponent<Car_Position>().enabled = true;

                            // Enable Visuals
                            myCar.SetActive(true);
                            // carViewID was captured before the camera loop, and the broadcast
                            // again skips buffering.
                            raceManagerPhotonView.RPC("Rpc_ToggleCarVisibility", RpcTarget.Others, carViewID, true);

                            // Start Game Logic
                            Start_Cutscene startScript = FindFirstObjectByType<Start_Cutscene>();

                            // Restore Stats
                            myCar.GetComponent<Car_Position>().enabled = true;
                            // canPassLap is set false before progress is restored, and the follow
                            // camera's vertical offset is zeroed.
                            myCar.GetComponent<Car_Position>().canPassLap = false;
                            smoothFollow2.YOffset = 0f;
                            Debug.Log("RequestCheckpointData");
                            // Progress is restored, then networked car states are synced in that
                            // order.
                            RestoreProgressFromRoomProperties(myCar);
                            SyncNetworkedCarStates();
                        }
                        else
                        {
                            // Reconnect before the race: finish data is cleared as for a new
                            // player, and isReconnecting is reset below, so the closing cutscene
                            // block also runs when raceStarted is still false.
                            Debug.Log("[Lobby] Clearing old 'Finished' status from previous games.");
                            PhotonHashtable cleanProps = new PhotonHashtable();
                            cleanProps["FinishedStatus"] = null; // Remove flag
                            cleanProps["FinishedTime"] = null;   // Remove time
                            cleanProps["CleanQuit"] = null;      // Remove disconnect status
                            PhotonNetwork.LocalPlayer.SetCustomProperties(cleanProps);

                            // Reset local state
                            finishConfirmedByServer = false;
                            apiPlayerResultAlreadySent = false;

                            // Start Pre-Race Sequence (Intro Presentation)
                            Start_Cutscene cutsceneManager = FindFirstObjectByType<Start_Cutscene>();
                            if (cutsceneManager != null)
                            {
                                cutsceneManager.StartCoroutine(cutsceneManager.StartPreMatchTransitionCamera());
                            }

                            // Show Lobby UI
                            Debug.Log($"<color=yellow>Reconnect: Race hasn't started. Showing Lobby UI.</color>");
                            isReconnecting = false;

                            // Ensure Car is Active
                            myCar.GetComponent<Car_Position>().enabled = true;
                            myCar.SetActive(true);
                            raceManagerPhotonView.RPC("Rpc_ToggleCarVisibility", RpcTarget.Others, carViewID, true);

                            // Disable Controls (Wait for green light)
                            if (FindFirstObjectByType<InputSystem>())
                                FindFirstObjectByType<InputSystem>().canControl = false;

                            // Resume Distance Checks
                            StartCoroutine(myCar.GetComponent<Car_Position>().Check_Distance());

                            // Refresh Lists
                            RebuildRacerListFromScene();

                            // Show UI
                            IsWeatherPopupClosed = true;
                            // IsWeatherPopupClosed is set, then the weather background,
                            // single-player detail and starting grid are hidden before the start
                            // UI is shown with a fresh participant list.
                            tournamentWeatherBG.SetActive(false);
                            startingSinglePlayerDetail.gameObject.SetActive(false);
                            startingGridController.gameObject.SetActive(false);

                            if (startUI)
                            {
                                startUI.SetActive(true);


                                Start_Finish_UI startUIScript = startUI.GetComponent<Start_Finish_UI>();
                                if (startUIScript) startUIScript.InitializeParticipantList();
                            }

                            // canSyncProgress is enabled last, after the UI and the racer list are
                            // rebuilt.
                            canSyncProgress = true;
                        }
                    }

                    // Edge case: if the host reconnects while the match timer is already running, force the start logic
                    if (PhotonNetwork.IsMasterClient && MatchTimerManager.Instance != null && MatchTimerManager.Instance.IsMatchStarted)
                    {
                        // For a host that reconnects while the match timer is already running,
                        // HandleMatchTimerEnded_Host is called directly.
                        Debug.Log("[Reconnect Recovery] Host reconnected. Match timer is already done. Forcing start.");
                        // Manually trigger the logic that normally happens when the timer ends
                        HandleMatchTimerEnded_Host();
                    }

                    // F. Notify Server that my car is ready (RPC Fallback)
                    yield return new WaitForSeconds(0.5f);
                    // After half a second the ready report goes to the master by actor number;
                    // when this client is master the RPC is still sent to itself.
                    Debug.Log($"✅ [Client] My Car is Spawned & Initialized. Reporting Ready to Host : " + myCar.GetComponent<Car_Position>().currentLap);
                    raceManagerPhotonView.RPC("Rpc_ReportPlayerReady", RpcTarget.MasterClient, PhotonNetwork.LocalPlayer.ActorNumber);

                    // G. FINAL UI SETTLEMENT RULE 
                    // If I am NOT reconnecting and NOT already started, start the intro cutscene.
                    if (!isReconnecting && !raceStarted)
                    {
                        // Closing block: only a non-reconnecting player whose race has not started
                        // gets startCutscene set and input disabled.
                        Debug.Log("[Init] Starting Cutscene Logic...");

                        // 1. Start Camera Pan / Intro
                        startCutscene = true;
                        if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = false;

                        // 2. Apply Lobby UI Check
                        if (!startCutscene && !raceStartRpcReceived)
                        {
                            bool isLobbyStage = false;

                            // Check Photon Room Properties for state
                            if (PhotonNetwork.CurrentRoom.CustomProperties.TryGetValue("PreRaceState", out object stateObj))
                            {
                                // If the room is in StartingGrid (waiting for users) or RaceLive, this is late join.
                                PreRaceState state = (PreRaceState)stateObj;
                                if (state == PreRaceState.StartingGrid || state == PreRaceState.RaceLive)
                                    isLobbyStage = true;
                            }

                            if (!isLobbyStage)
                            {
                                Debug.Log("[Init] Room is still in Lobby. Showing Start UI.");
                                Show_StartUI();
                            }
                            else
                            {
                                Debug.Log("[Init] Room is already Starting/Live. Blocking Lobby UI to prevent overlap.");
                                if (startUI) startUI.SetActive(false);
                                if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
                            }
                        }
                        else
                        {
                            Debug.Log("[Init] Skipping Start UI (Race Countdown in progress).");
                        }
                    }

                    // WaitForEndOfFrame lets the current frame finish, so objects activated in
                    // this frame are in place before the audio list is rebuilt.
                    yield return new WaitForEndOfFrame();
                    RefreshAudioList();
                    Debug.Log("[StartGameMultiplayer] Routine Complete.");
                }
            }
        }
    }
}
