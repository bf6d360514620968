/*
 * Manages the room lifecycle of a Photon race: joining and rejoining, every way of leaving,
 * hot-loading a late joiner's car into the prefab pool, and RPCs for exit-button state, readiness
 * and race start. OnJoinedRoom publishes the local isSpectator flag and takes master authority
 * from a spectator host. On a rejoin it parks cars that already finished, rolls back a finish the
 * server has not confirmed, and restarts StartGameMultiplayer. The quit coroutines run
 * FullMemoryCleanup before they leave the room or load a scene, and that sets isIntentionalLeave
 * so OnLeftRoom hands off to ReturnToMenuAfterRace. Car loading picks AssetBundles or Resources
 * from isAssetBundleMode and registers each prefab under "<prefab>_<playerId>".
 */
using ExitGames.Client.Photon;
using Newtonsoft.Json;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using static GameData;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Debug = UnityEngine.Debug;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Runs after both a first join and a rejoin. Only the isReconnectingToRoom branch does
        /// recovery work; a first join just publishes the spectator flag and may claim master
        /// client.
        /// </summary>
        public override void OnJoinedRoom()
        {
            // Turns Photon message dispatch back on, so RPCs and property updates held while it
            // was paused (such as a buffered Rpc_StartRace) are processed from here.
            PhotonNetwork.IsMessageQueueRunning = true;

            Debug.Log($"[RoomCheck] Joined Room: '{PhotonNetwork.CurrentRoom?.Name}' | GameVersion: {PhotonNetwork.GameVersion} | Region: {PhotonNetwork.CloudRegion} | PlayerCount: {PhotonNetwork.CurrentRoom?.PlayerCount} | MyActor: {PhotonNetwork.LocalPlayer.ActorNumber} | MyUserId: {PhotonNetwork.LocalPlayer.UserId} | IsSpectator: {GameSessionManager.Instance.isSpectator}");

            // Both branches write isSpectator, so every joined player carries the key with a bool
            // value, which the cast in the host check below relies on.
            if (GameSessionManager.Instance.isSpectator)
            {
                Hashtable props = new Hashtable();
                props.Add("isSpectator", true);
                PhotonNetwork.LocalPlayer.SetCustomProperties(props);
                Debug.Log("[Network] I have joined as a Spectator. Properties updated.");
            }
            else
            {
                Hashtable spectatorFalseProps = new Hashtable();
                spectatorFalseProps.Add("isSpectator", false);
                PhotonNetwork.LocalPlayer.SetCustomProperties(spectatorFalseProps);
            }

            // Host work such as Rpc_ReportPlayerReady runs only on the master client, so a racer
            // asks for the role when the current master advertises isSpectator true. A master
            // without the key is left in place.
            if (!GameSessionManager.Instance.isSpectator && PhotonNetwork.IsConnectedAndReady)
            {
                var host = PhotonNetwork.MasterClient;
                if (host != null && host.CustomProperties.ContainsKey("isSpectator") && (bool)host.CustomProperties["isSpectator"])
                {
                    Debug.LogWarning("Found Spectator as Host. Taking over MasterClient authority...");
                    PhotonNetwork.SetMasterClient(PhotonNetwork.LocalPlayer);
                }
            }

            if (isReconnectingToRoom)
            {
                Debug.Log("<color=green>SUCCESS: Reconnected to Room!</color>");

                if (PhotonNetwork.CurrentRoom != null)
                {
                    // Cars that finished while this client was away are placed from the
                    // FinishPos_/FinishRot_ room properties.
                    SyncFinishedPlayersPositions(PhotonNetwork.CurrentRoom.CustomProperties);
                }

                // The reconnect timeout is stopped so it cannot fire after the rejoin has already
                // succeeded.
                if (timeoutCoroutine != null)
                {
                    StopCoroutine(timeoutCoroutine);
                    timeoutCoroutine = null;
                }

                // Reconnect state is cleared before the finish checks below, because the
                // confirmed-finish branch returns early and would otherwise leave it set.
                isReconnectingToRoom = false;

                if (reconnectCoroutine != null) StopCoroutine(reconnectCoroutine);
                reconnectCoroutine = null;

                if (reconnectingPanel) reconnectingPanel.SetActive(false);

                // A local finish the server never confirmed is undone so the player can cross the
                // line again. For example, if lap_details ends with a "Completed" entry for lap 3,
                // that entry is dropped and lap 3 has to be completed again. SyncProgressToHost
                // then sends the rolled-back progress to the host.
                if (myLiveProgress != null && myLiveProgress.match_end)
                {
                    if (!finishConfirmedByServer)
                    {
                        Debug.LogWarning("🔄 [Reconnect] Resetting ALL Race Data to allow Re-Finish.");
                        localFinishTriggered = false;
                        myLiveProgress.match_end = false;
                        finishConfirmedByServer = false;
                        trainingRaceEnded = false;

                        myLiveProgress.finish_time = null;
                        myLiveProgress.total_time = null;
                        myLiveProgress.fastest_lap = 0;
                        myLiveProgress.result_position = 0;
                        commonPanel.SetActive(false);

                        // Only the last entry is checked, and at most one entry is removed.
                        if (myLiveProgress.lap_details.Count > 0)
                        {
                            var lastLeak = myLiveProgress.lap_details[myLiveProgress.lap_details.Count - 1];
                            if (lastLeak.Status == "Completed")
                            {
                                Debug.Log($"[Reconnect] Removing premature 'Completed' entry for Lap {lastLeak.lap_number}");
                                myLiveProgress.lap_details.RemoveAt(myLiveProgress.lap_details.Count - 1);
                            }
                        }

                        SyncProgressToHost();
                    }
                    else
                    {
                        // Confirmed finish: the race is never restarted. The leave is scheduled
                        // only if the result API reported success; otherwise the method simply
                        // returns and the client stays in the room.
                        if (PlayerResultUpdateAPI.Instance != null && PlayerResultUpdateAPI.Instance.isResultApiSuccess)
                        {
                            commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_MatchCompleted");
                            commonPanel.SetActive(true);
                            StartCoroutine(DelayLeaveRoomAfterMatchCompleted());
                        }
                        return;
                    }
                }
                // Marks the spectator as reconnecting before StartGameMultiplayer runs again for
                // this rejoin.
                if (GameSessionManager.Instance.isSpectator)
                {
                    isSpectatorReconnecting = true;
                }
                StartCoroutine(StartGameMultiplayer());
            }
        }

        /// <summary>
        /// Each key of the form "FinishPos_&lt;viewID&gt;" starts its own snap coroutine. For
        /// example, "FinishPos_1001" yields view 1001. Keys whose suffix is not an integer are
        /// skipped.
        /// </summary>
        void SyncFinishedPlayersPositions(Hashtable props)
        {
            foreach (var key in props.Keys)
            {
                string keyStr = key.ToString();
                if (keyStr.StartsWith("FinishPos_"))
                {
                    int viewID;
                    if (int.TryParse(keyStr.Replace("FinishPos_", ""), out viewID))
                    {
                        StartCoroutine(WaitAndSnapFinishedCar(viewID, props));
                    }
                }
            }
        }

        /// <summary>
        /// Polls PhotonView.Find once per frame until the view appears or 10 seconds of scaled time
        /// pass. While timeScale is 0 the timer does not advance. If the view never appears, the
        /// coroutine ends without any change.
        /// </summary>
        IEnumerator WaitAndSnapFinishedCar(int viewID, Hashtable props)
        {
            PhotonView targetView = null;
            float timeout = 10f;
            float timer = 0f;

            while (targetView == null && timer < timeout)
            {
                targetView = PhotonView.Find(viewID);
                timer += Time.deltaTime;
                yield return null;
            }


            if (targetView != null)
            {
                Debug.Log($"[Sync] Found finished car {viewID}. Snapping to parked position.");

                // Both keys are expected to hold three pipe-separated invariant-culture floats.
                // For example, "12.5|0|-3.25" becomes (12.5, 0, -3.25). The rotation string holds
                // Euler angles in degrees.
                string posKey = $"FinishPos_{viewID}";
                string[] pArr = props[posKey].ToString().Split('|');
                Vector3 finalPos = new Vector3(float.Parse(pArr[0], CultureInfo.InvariantCulture), float.Parse(pArr[1], CultureInfo.InvariantCulture), float.Parse(pArr[2], CultureInfo.InvariantCulture));

                string rotKey = $"FinishRot_{viewID}";
                string[] rArr = props[rotKey].ToString().Split('|');
                Quaternion finalRot = Quaternion.Euler(float.Parse(rArr[0], CultureInfo.InvariantCulture), float.Parse(rArr[1], CultureInfo.InvariantCulture), float.Parse(rArr[2], CultureInfo.InvariantCulture));

                targetView.transform.position = finalPos;
                targetView.transform.rotation = finalRot;
                // Zero velocity plus kinematic stops physics from moving the parked car, and
                // disabling EasyCarController stops the car's own driving code.
                Rigidbody rb = targetView.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.isKinematic = true;
                }

                EasyCarController ctrl = targetView.GetComponent<EasyCarController>();
                if (ctrl != null) ctrl.enabled = false; 
            }
        }

        /// <summary>
        /// Used after a confirmed finish on reconnect. Cleanup, then 3 seconds of real time, then
        /// the grace and intentional-leave flags, so OnLeftRoom sends the player back to the menu.
        /// </summary>
        public IEnumerator DelayLeaveRoomAfterMatchCompleted()
        {
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(3f);
            GameSessionManager.Instance.isGraceDisconnect = true;
            isIntentionalLeave = true;
            PhotonNetwork.LeaveRoom();
        }

        /// <summary>
        /// Only failures during a reconnect are handled. Photon's message is shown, and the
        /// graceful quit starts after 2 seconds.
        /// </summary>
        public override void OnJoinRoomFailed(short returnCode, string message) 
        {
            if (isReconnectingToRoom)
            {
                Debug.LogError($"Rejoin Failed: {message}.");
                isReconnectingToRoom = false;

                if (reconnectCoroutine != null) StopCoroutine(reconnectCoroutine);

                commonPanelMessage.text = message; 
                commonPanel.SetActive(true);       
                Invoke(nameof(GracefulCleanupAndQuitDelay), 2f);
            }
        }

        /// <summary>
        /// Invoke calls a method by name, so this wrapper is what lets the delayed call start a
        /// coroutine.
        /// </summary>
        public void GracefulCleanupAndQuitDelay()
        {
            StartCoroutine(GracefulCleanupAndQuit());
        }

        public void HandleMatchCancelledExit()
        {
            StartCoroutine(MatchCancelledCleanupAndQuit());
        }

        /// <summary>
        /// Cleanup, then 3 seconds of real time, then exit. LeaveRoom does not wait for OnLeftRoom,
        /// so execution continues straight into the quit or scene load below.
        /// </summary>
        private IEnumerator MatchCancelledCleanupAndQuit()
        {
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(3f);

            if (GameSessionManager.Instance.currentGameMode == GameMode.Tournament)
            {
                Debug.Log("[QUIT] Match cancelled. Leaving Room.");
                GameSessionManager.Instance.isGraceDisconnect = true;
                PhotonNetwork.LeaveRoom();
            }

            // isCommunicate chooses between quitting through CommunicationManager and loading
            // MainMenuScene with returnToSourceScreen set.
            if (CommunicationManager.Instance.isCommunicate)
            {
                CommunicationManager.Instance.QuitApplication("QuitApplication");
            }
            else
            {
                GameSessionManager.Instance.returnToSourceScreen = true;
                SceneManager.LoadScene("MainMenuScene");
            }
        }

        /// <summary>
        /// Only leaves flagged by isIntentionalLeave return to the menu; any other leave is ignored
        /// here. The coroutine runs on GameSessionManager, so it keeps running if this object is
        /// destroyed.
        /// </summary>
        public override void OnLeftRoom()
        {
            if (isIntentionalLeave)
            {
                Debug.Log("[Client] Left Room Successfully. Starting Cleanup.");

                bool isUnity = CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate;

                if (GameSessionManager.Instance != null)
                {
                    GameSessionManager.Instance.StartCoroutine(
                        GameSessionManager.Instance.ReturnToMenuAfterRace(isUnity)
                    );
                }
            }
        }

        /// <summary>
        /// Same exit as the match-cancelled path, but with a 5-second wait and no LeaveRoom.
        /// </summary>
        private IEnumerator GracefulCleanupAndQuit()
        {
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(5f);

            if (CommunicationManager.Instance.isCommunicate)
            {
                CommunicationManager.Instance.QuitApplication("QuitApplication");
            }
            else
            {
                GameSessionManager.Instance.returnToSourceScreen = true;
                SceneManager.LoadScene("MainMenuScene");
            }
        }

        /// <summary>
        /// isIntentionalLeave is set first, so any OnLeftRoom that follows is treated as
        /// intentional. The unloading panel is shown only to racers, and the 0.2-second real-time
        /// wait lets it appear before the purge runs.
        /// </summary>
        public IEnumerator FullMemoryCleanup()
        {
            isIntentionalLeave = true;

            if (!GameSessionManager.Instance.isSpectator && unloadingPanel != null)
            {
                unloadingPanel.SetActive(true);
            }
            yield return new WaitForSecondsRealtime(0.2f);

            if (GameSessionManager.Instance != null)
            {
                GameSessionManager.Instance.RequestRaceMemoryPurgeAfterLeave();
            }
            else
            {
                // Without a GameSessionManager, every object tagged Player is destroyed. One frame
                // is waited because Destroy takes effect at the end of the frame, and only then is
                // the pool cleared.
                GameObject[] cars = GameObject.FindGameObjectsWithTag("Player");
                foreach (GameObject car in cars)
                {
                    Destroy(car);
                }

                yield return null; 

                if (BundlePrefabPool.Instance != null)
                {
                    BundlePrefabPool.Instance.ClearPool();
                }
            }

            Debug.Log("✨ Full memory cleanup complete.");
        }

        public void QuitRace()
        {
            StartCoroutine(QuitRaceSequence());
        }

        private IEnumerator QuitRaceSequence()
        {
            // Marking the leave as intentional and clearing the reconnect flag stops later join
            // callbacks from running their rejoin handling.
            isIntentionalLeave = true;

            if (reconnectCoroutine != null) StopCoroutine(reconnectCoroutine);
            isReconnectingToRoom = false;

            // The WaitForSeconds further down uses scaled time, so a paused timeScale of 0 would
            // stall the quit.
            Time.timeScale = 1.0f;

            Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsSortMode.None);
            foreach (var car in allCars)
            {
                car.StopAllCoroutines();
            }

            if (GameSessionManager.Instance.currentGameMode == GameMode.Tournament)
            {
                PlayerPrefs.DeleteKey("LastRoomName");

                // currentPosition is zero-based, so 0 is reported as 1st. Without a playerPosition
                // the value sent is 0.
                int currentPos = (playerPosition != null) ? playerPosition.currentPosition + 1 : 0;

                PlayerStatusPayload payload = new PlayerStatusPayload
                {
                    match_id = GameSessionManager.Instance.matchID,
                    player_id = GameSessionManager.Instance.userID,
                    status = "manual_exit",
                    status_json = new DisconnectPayload
                    {
                        reason = "Graceful Disconnect",
                        position = currentPos,
                        damagePercentage = 0
                    }
                };

                bool apiCompleted = false;
                bool apiFailed = false;

                // The callbacks only set flags. The loop waits up to 5 seconds of unscaled time,
                // and a timeout counts as a failure: the error panel is shown and the player stays
                // in the race.
                PlayerDisconnectAndReconnectAPI.Instance.APIforPlayerStatus(payload, () => apiCompleted = true, () => apiFailed = true);

                float timer = 0;
                while (!apiCompleted && !apiFailed && timer < 5) { timer += Time.unscaledDeltaTime; yield return null; }

                if (apiFailed || !apiCompleted)
                {
                    if (loader != null) loader.SetActive(false);

                    ShowQuitErrorPanel();
                    yield break;
                }

                // --- SECURE FLAG USING HASHTABLE ---
                bool syncSuccess = false;
                // SetCustomProperties returns false when the update could not be sent. That result
                // and having no connection both abort the quit with the error panel.
                if (UiManager.Instance.IsInternetAvailable() && PhotonNetwork.IsConnectedAndReady)
                {
                    Hashtable props = new Hashtable() { { "CleanQuit", true } };
                    syncSuccess = PhotonNetwork.LocalPlayer.SetCustomProperties(props);
                }

                if (!syncSuccess)
                {
                    if (loader != null) loader.SetActive(false);

                    ShowQuitErrorPanel();
                    yield break;
                }

                // A short pause after setting CleanQuit, before the rest of the leave sequence.
                yield return new WaitForSeconds(0.1f);

                // A host that has sent the summary waits up to 15 seconds of unscaled time for the
                // ApiDataSent room property to appear. It leaves whether or not the property
                // arrives.
                if (PhotonNetwork.IsMasterClient && hostSummarySent)
                {
                    if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent"))
                    {
                        Debug.Log("[QUIT] Host Summary is still in flight. Waiting for it to finish before leaving...");
                        
                        float summaryWaitTimer = 0f;
                        const float SUMMARY_QUIT_TIMEOUT = 15f;
                        while (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent") && summaryWaitTimer < SUMMARY_QUIT_TIMEOUT)
                        {
                            summaryWaitTimer += Time.unscaledDeltaTime;
                            yield return null;
                        }
                        
                        Debug.Log(PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("ApiDataSent") 
                            ? "[QUIT] Host Summary finished. Proceeding to leave."
                            : "[QUIT] Timed out waiting for Host Summary. Leaving anyway - Host Migration will recover it.");
                    }
                }

                yield return StartCoroutine(FullMemoryCleanup());

                Debug.Log("[QUIT] Success! Leaving Room.");
                GameSessionManager.Instance.isGraceDisconnect = true;
                PhotonNetwork.LeaveRoom();
            }
            else
            {
                // Non-tournament modes send no status API call and do not leave a room. They clean
                // up and run ReturnToMenuAfterRace inline in this coroutine.
                yield return StartCoroutine(FullMemoryCleanup());

                bool isUnity = CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate;
                yield return GameSessionManager.Instance.ReturnToMenuAfterRace(isUnity);
            }
        }

        public void ShowQuitErrorPanel()
        {
            // Shows the panel of the first Race_Manager found in the scene. A missing panel
            // reference is skipped.
            Race_Manager r = FindFirstObjectByType<Race_Manager>();
            if (r.quitGameNoInternetPanel) r.quitGameNoInternetPanel.SetActive(true);
        }

        /// <summary>
        /// Returns false when any level of the participant data is null, and true only when some
        /// participant's player_id equals the given id.
        /// </summary>
        private bool IsPlayerInLocalData(string photonUserId)
        {
            if (GameData.Instance.getParticipantDetails?.data?.participants == null) return false;
            return GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == photonUserId) != null;
        }
        /// <summary>
        /// The pool key "&lt;car_name&gt;_&lt;userId&gt;" matches the key both loaders register
        /// under, so a car already in the pool is never loaded twice. isOpponent is true for every
        /// user other than the local one.
        /// </summary>
        IEnumerator HotLoadNewPlayerCar(string newUserId)
        {
            var p = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == newUserId);
            if (p != null && p.selected_car != null)
            {
                string carPrefabName = p.selected_car.car_name;
                string carBundleName = p.selected_car.bundle_name;
                string poolKey = $"{carPrefabName}_{newUserId}";
                bool isOpponent = (newUserId != GameSessionManager.Instance.userID);
                bool isSpectator = GameSessionManager.Instance.isSpectator;

                Debug.Log($"[HotLoad] Processing {newUserId}. Bundle: {carBundleName}, Prefab: {carPrefabName}");

                if (!BundlePrefabPool.Instance.HasPrefab(poolKey))
                {
               
				if (GameSessionManager.Instance.isAssetBundleMode)
                    {
                        // --- LIVE PLAY: ASYNC BUNDLE (IF LIVE IS ON) ---
                        Debug.LogWarning($"🚨 [RaceManager] Hot-Loading Car for {newUserId}: Bundle={carBundleName} Prefab={carPrefabName}");
                        yield return StartCoroutine(LoadCarBundleIntoPool(carBundleName, carPrefabName, isOpponent, newUserId));
                    }
                    else
                    {
                        // --- NO-LIVE / TESTING: DIRECT RESOURCES ---
                        Debug.Log($"[HotLoad] AssetBundle mode OFF. Checking Resources for {carPrefabName}...");
                        yield return StartCoroutine(LoadCarFromResourcesToPool(carBundleName, carPrefabName, isOpponent, newUserId));
                    }
                }
                else
                {
                    Debug.Log($"✅ [RaceManager] Car {poolKey} already exists in pool. No download needed.");
                }
            }
            else
            {
                Debug.LogError($"❌ [HotLoad] Participant or Car Data null for UserID: {newUserId}");
            }
        }

        /// <summary>
        /// Training modes resolve assets by the free-play asset id, while other modes use the
        /// tournament id. That tournament id is passed only for the texture path; the car path gets
        /// null.
        /// </summary>
        IEnumerator LoadCarBundleIntoPool(string identifier, string prefabName, bool isOpponent, string pID)
        {
            Debug.Log($"🔄 [HotLoad] Requesting Bundle Load. ID: {identifier} | Prefab: {prefabName} (Core Mesh Mode)");

            string t_id = null;
            string ftp_id = null;

            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial && GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                t_id = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                ftp_id = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }
            string qSuffix = GetQualitySuffix(); 

            // --- CORE LOD LOGIC: USE CORE BUNDLE ---
            string carAssetId = $"Core_{identifier}";
            if (!GameSessionManager.Instance.isSpectator)
            {
                if (isOpponent) carAssetId += "_Opponent";
            }
            else
            {
                carAssetId += "_Spectator";
            }

            string carPath = DatabaseManager.Instance.GetGameAssetPath(carAssetId, DatabaseManager.CAT_ID_CARS, null, ftp_id);
            string texturePath = DatabaseManager.Instance.GetGameAssetPath(prefabName, DatabaseManager.CAT_ID_TEXTURES, t_id, ftp_id);

            if (string.IsNullOrEmpty(carPath))
            {
                Debug.LogError($"❌ [HotLoad] Failed to resolve CORE path for: {carAssetId}");
                yield break;
            }

            string carBundleName = System.IO.Path.GetFileName(carPath).ToLower();
            string textureBundleName = !string.IsNullOrEmpty(texturePath) ? System.IO.Path.GetFileName(texturePath).ToLower() : "";

            // 1. Load Texture Bundle from DatabaseManager cache
            AssetBundle textureBundle = null;
            // An empty texture path skips the texture bundle. A path that resolves but fails to
            // load ends the coroutine before the car bundle is tried.
            if (!string.IsNullOrEmpty(textureBundleName))
            {
                yield return DatabaseManager.Instance.GetOrLoadCachedBundle(
                    texturePath,
                    bundle => textureBundle = bundle
                );

                if (textureBundle == null)
                {
                    Debug.LogError($"❌ [HotLoad] Texture bundle failed or missing: {textureBundleName}");
                    yield break;
                }
            }

            // 2. Load Car Mesh Bundle from DatabaseManager cache
            AssetBundle carBundle = null;
            yield return DatabaseManager.Instance.GetOrLoadCachedBundle(
                carPath,
                bundle => carBundle = bundle
            );
            if (carBundle == null)
            {
                Debug.LogError($"❌ [HotLoad] Car bundle failed or missing: {carBundleName}");
                yield break;
            }
            // Instantiate car from bundle (cached bundle stays open, don't unload)
            if (carBundle != null)
            {
                // Three prefab names are tried in order and the first found wins. For prefab
                // "Rally" they are "Game_Car", "Game_Rally", then "Rally".
                AssetBundleRequest prefabRequest = carBundle.LoadAssetAsync<GameObject>("Game_Car");
                yield return prefabRequest;

                GameObject loadedPrefab = prefabRequest.asset as GameObject;

                if (loadedPrefab == null)
                {
                    AssetBundleRequest fallbackReq = carBundle.LoadAssetAsync<GameObject>($"Game_{prefabName}");
                    yield return fallbackReq;
                    loadedPrefab = fallbackReq.asset as GameObject;
                }

                if (loadedPrefab == null)
                {
                    AssetBundleRequest fallbackReq = carBundle.LoadAssetAsync<GameObject>(prefabName);
                    yield return fallbackReq;
                    loadedPrefab = fallbackReq.asset as GameObject;
                }

                if (loadedPrefab != null)
                {
                    string poolKey = $"{prefabName}_{pID}";
                    BundlePrefabPool.Instance.RegisterPrefab(poolKey, loadedPrefab);
                    Debug.Log($"✨ [HotLoad] SUCCESS: Added {poolKey} to Pool for Player ID: {pID}");
                }
                else
                {
                    Debug.LogError($"[HotLoad] Named prefab missing in bundle for {prefabName}. Tried Game_Car, Game_{prefabName}, {prefabName}. Not calling LoadAllAssets.");
                }
            }
        }

        /// <summary>
        /// This loader checks the pool itself as well, so it does no work when the key is already
        /// registered.
        /// </summary>
        IEnumerator LoadCarFromResourcesToPool(string bundleName, string carName, bool isOpponent, string pID)
        {
            Debug.Log($"isOpponent : {isOpponent} | PlayerID: {pID}");

            // --- NAME DE-DUPLICATION LOGIC ---
            string poolKey = $"{carName}_{pID}";

            if (BundlePrefabPool.Instance.HasPrefab(poolKey))
            {
                Debug.Log($"✅ [Resources Pool] {poolKey} already in Pool. Skipping.");
                yield break;
            }

            // --- DYNAMIC POLY & PATH BUILD ---
            string qualitySuffix = GetResourceQualitySuffix(isOpponent); 

            // Resources naming differs from the bundle ids. For bundle "Rally" it is
            // "Core_Rally_Car", "Core_Rally_Opponent_Car" for an opponent, or
            // "Core_Rally_Car_Spectator" for a spectator. The path is Cars/<id>/<poly
            // folder>/<id>/Game_Car.
            string identifier;
            if (GameSessionManager.Instance.isSpectator)
            {
                identifier = $"Core_{bundleName}_Car_Spectator";
            }
            else
            {
                string opponentSuffix = isOpponent ? "Opponent_" : "";
                identifier = $"Core_{bundleName}_{opponentSuffix}Car";
            }

            string prefabName = "Game_Car";
            
            // 1. Resources Path
            string resourcePath = $"Cars/{identifier}/{qualitySuffix}/{identifier}/{prefabName}";

            Debug.Log($"🚀 [Resources Pool] Loading Core Mesh from Resources: {resourcePath}");

            // 2. Direct Load
            ResourceRequest request = Resources.LoadAsync<GameObject>(resourcePath);
            yield return request;

            // The prefab is registered under the car name and player id, not the bundle name,
            // matching the key HotLoadNewPlayerCar checks.
            if (request.asset != null)
            {
                // 3. Register into Pool using the UNIQUE poolKey
                BundlePrefabPool.Instance.RegisterPrefab(poolKey, request.asset as GameObject);
                Debug.Log($"✅ [Resources Pool] Successfully Registered Unique ID: {poolKey}");
            }
            else
            {
                Debug.LogError($"❌ [Resources Pool] Failed to load asset at: {resourcePath}");
            }
        }

        /// <summary>
        /// Thin wrapper over DeviceQualityAdvisor for the bundle quality suffix.
        /// </summary>
        private string GetQualitySuffix()
        {
            return DeviceQualityAdvisor.GetBundleSuffix();
        }

        /// <summary>
        /// Returns the Resources poly folder, which can differ for opponent cars.
        /// </summary>
        private string GetResourceQualitySuffix(bool opponent = false)
        {
            return DeviceQualityAdvisor.GetRacePolyFolder(opponent);
        }

        /// <summary>
        /// RpcTarget.All is not buffered, so players who join later do not receive this state.
        /// Nothing is sent when the view reference is missing.
        /// </summary>
        public void SetExitButtonInteractableForAll(bool interactable)
        {
            // RPC is sent to everyone in the room
            if (raceManagerPhotonView != null)
            {
                raceManagerPhotonView.RPC("Rpc_SetExitButtonInteractable", RpcTarget.All, interactable);
            }
        }

        [PunRPC]
        public void Rpc_SetExitButtonInteractable(bool interactable)
        {
            // This code runs on ALL clients
            ApplyExitButtonInteractableLocally(interactable);
        }

        /// <summary>
        /// Looks up the first Start_Finish_UI in the scene on every call, and returns quietly if it
        /// or its exit button is missing.
        /// </summary>
        private void ApplyExitButtonInteractableLocally(bool interactable)
        {
            // Find the UI and update the button interactable state
            Start_Finish_UI start_Finish_UI = FindFirstObjectByType<Start_Finish_UI>();
            if (start_Finish_UI == null || start_Finish_UI.exitButton == null) return;

            Button exitButton = start_Finish_UI.exitButton.GetComponent<Button>();
            if (exitButton != null)
            {
                exitButton.interactable = interactable;
            }
        }

        /// <summary>
        /// Only the master client records readiness, so calls on other clients do nothing. The flag
        /// is kept in room properties, for example "Ready_3" for actor 3.
        /// </summary>
        [PunRPC]
        public void Rpc_ReportPlayerReady(int actorNumber)
        {
            if (!PhotonNetwork.IsMasterClient) return;

            string key = "Ready_" + actorNumber;

            // Agar pehle nahi laga hua, toh lagao (Prevents overwriting)
            if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(key))
            {
                Hashtable props = new Hashtable();
                props.Add(key, true);
                PhotonNetwork.CurrentRoom.SetCustomProperties(props);

                Debug.Log($"<color=cyan>[HOST] Player {actorNumber} Marked Ready in Cloud.</color>");
            }
        }

        /// <summary>
        /// Only the first delivery acts, whether it arrives as a buffered or a live call, and
        /// nothing happens once the race has started.
        /// </summary>
        [PunRPC]
        public void Rpc_StartRace(double serverStartTime)
        {
            if (raceStartRpcReceived || raceStarted) return;
            raceStartRpcReceived = true;

            Debug.Log("<color=yellow>[Rpc_StartRace] Buffered Call Detected.</color>");

            dontGetKey = true;

            if (startUI) startUI.SetActive(false);
            if (startCharacters) startCharacters.SetActive(false);
            if (banner) banner.SetActive(false);
            if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
            if (startingGridController) startingGridController.gameObject.SetActive(false);
            if (raceUI) raceUI.SetActive(true);

            // Spectators do not drive, so the driving HUD panels are hidden for them.
            if (GameSessionManager.Instance.isSpectator)
            {
                if (lapPanel) lapPanel.SetActive(false);
                if (mirrorPanel) mirrorPanel.SetActive(false);
                if (penaltyAndDamagePanel) penaltyAndDamagePanel.SetActive(false);
                if (speedometerPanel) speedometerPanel.SetActive(false);
                if (menuPanel) menuPanel.SetActive(false);     
            }

            // Input is enabled before the rejoin check, so a player rejoining a tournament race
            // can drive even though the method returns early.
            if (FindFirstObjectByType<InputSystem>())
                FindFirstObjectByType<InputSystem>().canControl = true;

            if (GameSessionManager.Instance.currentGameMode == GameMode.Tournament)
            {
                // A MatchStartTime room property means the race is already running. Returning here
                // skips the cutscene and the start delay.
                bool isRejoin = false;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
                {
                    isRejoin = true;
                    Debug.Log("[Sync] Rejoining an active race. Skipping reset logic.");
                }

                if (isRejoin) return; 
            }

            Debug.Log("Rpc_StartRace (Fresh Start)");

            if (FindFirstObjectByType<Start_Cutscene>())
                FindFirstObjectByType<Start_Cutscene>().Start_Race();

            if (startUI) startUI.SetActive(false);

            // StartRaceDelay receives the server timestamp carried by the RPC.
            StartCoroutine(StartRaceDelay(serverStartTime));

            dontGetKey = true;
        }

    }
}
