/*
 * Handles the networked end of a race and some car setup. A dropped player reconnects, and the
 * host confirms each player's API result report so that a client's report-retry coroutine can
 * stop. RPCs sync points, checkpoint progress and user ids, and they freeze or mute finished cars.
 * Time-trial cars are loaded from asset bundles or Resources, and texture bundle paths are
 * resolved per game mode. The retry, acknowledgement and racer-list code share several fields:
 * apiReportCoroutine, apiReportConfirmed, waitingForHostConfirmation, processedApiReports, and the
 * positions/sortedPositions/registeredViewIDs/viewIdToCarPos collections, which
 * RebuildRacerListFromScene and the destroyed-car monitor keep aligned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using Photon.Pun;
using Photon.Realtime;
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using UnityEngine.Video;
using Newtonsoft.Json.Serialization;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Called from the retry button, with three outcomes. Offline, it returns and leaves the
        /// panels visible so the user can press again. If Photon is disconnected or not in a room,
        /// it shows the loader and starts the reconnect loop. If still in the room, it resumes at
        /// whichever stage was reached: rank calculation if the API result was not sent, or the
        /// host notification if it was.
        /// </summary>
        public void OnConnectionLostRetry()
        {
            Debug.Log("🔄 [UI] Host/Critical Retry Triggered.");

            // The internet check comes first, so the loader is never shown while there is no
            // network to reconnect over.
            if (!UiManager.Instance.IsInternetAvailable())
            {
                Debug.LogWarning("⚠️ No Connection, cannot retry yet.");
                return;
            }

            // Being connected but outside the room is treated the same as a full disconnect,
            // because every later step needs InRoom.
            if (!PhotonNetwork.IsConnected || !PhotonNetwork.InRoom)
            {
                Debug.LogWarning("⚠️ Internet OK, but Photon disconnected. Reconnecting...");

                // --- Hide UI Immediately to show the loading process ---
                if (loader) loader.SetActive(true);
                UiManager.Instance.SetLoadingScreen(true);

                if (reconnectingPanel != null) reconnectingPanel.SetActive(false);
                if (commonPanel != null) commonPanel.SetActive(false);
                // ------------------------------------------------------------

                // Start the Reconnect Loop (Specific for UI Calls)
                StartCoroutine(ReconnectAndRetryRoutine("NotifyHost"));
                return;
            }
            if (commonPanel != null) commonPanel.SetActive(false);
            if (reconnectingPanel != null) reconnectingPanel.SetActive(false);

            // Runs on every in-room retry, before the branch, so both the rank path and the report
            // path start after the finished state is marked.
            MarkMeAsFinishedOnCloud();
            if (loader) loader.SetActive(true);
            // apiPlayerResultAlreadySent picks the resume point, so pressing retry after the API
            // call never repeats the rank calculation.
            if (!apiPlayerResultAlreadySent)
            {
                Debug.Log("🔄 [Retry] Connected, but API not sent. Calculating Rank...");
                CalculateDecentralizedRank();
            }
            else
            {
                Debug.Log("🔄 [Retry] API already sent. Resuming Host Notification...");
                // The old coroutine is stopped first so only one report loop runs;
                // apiReportCoroutine is also the handle Rpc_AckAPIStatus uses to end the loop once
                // the host answers.
                if (apiReportCoroutine != null) StopCoroutine(apiReportCoroutine);
                apiReportCoroutine = StartCoroutine(SafeAPIReportRoutine());
            }
        }


        /// <summary>
        /// Runs one reconnect attempt: it drops a half-connected session, tries ReconnectAndRejoin,
        /// and falls back to ConnectUsingSettings. It then polls for InRoom for up to 15 seconds.
        /// On success it resumes the same stage as OnConnectionLostRetry; on failure it schedules a
        /// fresh copy of itself.
        /// </summary>
        private IEnumerator ReconnectAndRetryRoutine(string taskType)
        {
            Debug.Log($"🔌 [Reconnect] Starting Reconnect Sequence for Task: {taskType}...");

            // 1. Force Connect if not connected
            if (PhotonNetwork.IsConnected && !PhotonNetwork.InRoom)
            {
                // Connected but outside the room: drop the connection so a rejoin can be attempted
                PhotonNetwork.Disconnect();
                while (PhotonNetwork.IsConnected) yield return null;
            }

            // ReconnectAndRejoin returns false when it cannot begin a rejoin, for example when
            // there is no previous room to return to.
            if (!PhotonNetwork.ReconnectAndRejoin())
            {
                Debug.Log("ReconnectAndRejoin failed. Trying standard Connect...");
                // This fallback only connects to the server; the loop below ends early only if
                // InRoom becomes true within the timeout.
                PhotonNetwork.ConnectUsingSettings();
            }

            // 2. Wait for "InRoom" status (Max 15 seconds wait within this routine)
            float timeout = 15f;
            // The timer adds the nominal 0.5 s per poll rather than measured time, so the loop
            // ends after at most 30 polls: 30 × 0.5 = 15.
            float timer = 0f;

            // Wait until we are actually in a room again
            while (!PhotonNetwork.InRoom && timer < timeout)
            {
                yield return new WaitForSeconds(0.5f);
                timer += 0.5f;
            }
            // The loading screen is hidden after every attempt, whatever the result; on failure
            // the separate loader object is switched back on below.
            UiManager.Instance.SetLoadingScreen(false);

            // 3. Process Result
            if (PhotonNetwork.InRoom)
            {
                Debug.Log("✅ [Reconnect] Success! Resuming Task...");

                // Broadcast "I am back/finished"
                MarkMeAsFinishedOnCloud();
                // The one-second wait happens only on the rank path, giving remote car objects
                // time to appear before ranks are computed from them.
                if (!apiPlayerResultAlreadySent)
                {
                    Debug.Log("🔄 [Recovery] Disconnected BEFORE Rank Calculation. Restarting Rank Logic...");

                    // Optional: Wait a moment for PhotonView arrays (Racers) to sync in
                    yield return new WaitForSeconds(1.0f);

                    // Restart The Rank Calculation Logic
                    CalculateDecentralizedRank();
                }
                else
                {
                    Debug.Log("🔄 [Recovery] API was already sent. Resuming Host Notification...");

                    // The host report restarts only for the "NotifyHost" task; with other task
                    // values, recovery stops after marking the player finished.
                    if (taskType == "NotifyHost")
                    {
                        if (apiReportCoroutine != null) StopCoroutine(apiReportCoroutine);
                        apiReportCoroutine = StartCoroutine(SafeAPIReportRoutine());
                    }
                }
            }
            else
            {
                // If still failed (e.g. Max Players reached), retry automatically after 2s
                // The loader stays visible while looping
                Debug.LogWarning("❌ [Reconnect] Failed to join room. Retrying automatically in 2s...");

                // Keep loader on
                if (loader) loader.SetActive(true);

                // After the 2 s pause a new coroutine instance is started and this one ends. There
                // is no attempt counter, so the chain continues until a pass finds InRoom.
                yield return new WaitForSeconds(2.0f);
                StartCoroutine(ReconnectAndRetryRoutine(taskType)); // Recursion: Try again
            }
        }



        /// <summary>
        /// Host-side handler for a player's "API result sent" signal. Non-hosts return at once. The
        /// host first acknowledges the sender, then records the sender's user id and runs the
        /// summary check only the first time that id reports.
        /// </summary>
        [PunRPC]
        public void Rpc_ReportAPIStatus(PhotonMessageInfo info)
        {
            // --- 1. STRICT HOST CHECK ---
            if (!PhotonNetwork.IsMasterClient)
            {
                return;
            }

            // When Sender is null the host's own user id is used, so a report with no sender is
            // counted as the host's.
            string senderID = info.Sender != null ? info.Sender.UserId : PhotonNetwork.LocalPlayer.UserId;
            Debug.Log($"[Host] Received API Signal from {senderID}.");

            // --- 2. CONFIRMATION (GUARANTEED DELIVERY) ---
            if (info.Sender != null && !info.Sender.IsLocal)
            {
                // Send back 'Rpc_AckAPIStatus' to the Sender only
                raceManagerPhotonView.RPC("Rpc_AckAPIStatus", info.Sender);
            }
            else
            {
                // Local Host updates itself directly
                apiReportConfirmed = true;
                // For the host itself no RPC is sent; its own confirmation flags are set directly.
                waitingForHostConfirmation = false;
                if (loader) loader.SetActive(false);
            }

            // --- 3. SUMMARY RESPONSE ---
            // A. Check for Duplicates
            if (processedApiReports.Contains(senderID))
            {
                Debug.LogWarning($"[Host] Already processed API report for {senderID}. Ignoring.");
                return;
            }

            // B. Mark as Processed
            processedApiReports.Add(senderID);

            // C. Trigger Summary Logic
            Debug.Log($"[Host] Processing Summary for {senderID}...");

            // Call the response function
            CheckAndSendHostSummary(null);
        }

        /// <summary>
        /// Client side of the handshake. It clears the waiting flags, hides the loader and stops
        /// the report coroutine started by OnConnectionLostRetry or ReconnectAndRetryRoutine.
        /// </summary>
        [PunRPC]
        public void Rpc_AckAPIStatus()
        {
            Debug.Log("✅ [Client] Host Acknowledged API Status!");
            loader.SetActive(false);
            apiReportConfirmed = true;
            waitingForHostConfirmation = false; // Host is alive, stop timer

            // NUCLEAR STOP: Kill Retry Loop
            if (apiReportCoroutine != null) StopCoroutine(apiReportCoroutine);
        }


        /// <summary>
        /// Hides the notification parent five seconds after it is started; it does nothing if the
        /// parent is missing.
        /// </summary>
        IEnumerator HideNotificationRoutine()
        {
            yield return new WaitForSeconds(5.0f);
            if (notificationTextParent != null) notificationTextParent.SetActive(false);
        }

        // --- RPC Function to Sync Points ---
        [PunRPC]
        public void Rpc_SharePoints(string userId, int points)
        {
            Debug.Log($"[RPC] Received shared points: Player {userId} = {points}");

            // Dictionary mein add ya update karein
            if (!sharedPlayerPoints.ContainsKey(userId))
            {
                sharedPlayerPoints.Add(userId, points);
            }
            else
            {
                sharedPlayerPoints[userId] = points;
            }
        }


        /// <summary>
        /// Parses a checkpoint record with JsonUtility and ignores it when parsing gives null or
        /// the user id is empty. It stores the parsed object in globalCheckpointStorage and mirrors
        /// lap, checkpoint and spawnpoint into debugCheckpointList.
        /// </summary>
        [PunRPC]
        public void Rpc_UpdateCheckpointData(string json)
        {
            PlayerCheckpointData data = JsonUtility.FromJson<PlayerCheckpointData>(json);
            if (data != null && !string.IsNullOrEmpty(data.userId))
            {
                // 1. Update Dictionary (Use ContainsKey to silence warnings)
                if (globalCheckpointStorage.ContainsKey(data.userId))
                {
                    globalCheckpointStorage[data.userId] = data;
                }
                else
                {
                    globalCheckpointStorage.Add(data.userId, data);
                }

                // 2. Update List for Inspector debugging
                var existing = debugCheckpointList.Find(x => x.userId == data.userId);
                if (existing != null)
                {
                    existing.lap = data.lap;
                    existing.checkpoint = data.checkpoint;
                    existing.spawnpoint = data.spawnpoint;
                }
                else
                {
                    // The debug list gets its own copy rather than the stored object, so the two
                    // collections hold separate instances with equal values.
                    debugCheckpointList.Add(new PlayerCheckpointData
                    {
                        userId = data.userId,
                        lap = data.lap,
                        checkpoint = data.checkpoint,
                        spawnpoint = data.spawnpoint
                    });
                }
            }
        }

        /// <summary>
        /// Sent to a reconnecting client. It locates the local car through CarFinder and returns if
        /// that car has no Car_Position. Otherwise it restores progress from the JSON when it
        /// parses and then finalises the spawn.
        /// </summary>
        [PunRPC]
        public void Rpc_ReceiveCheckpointData(string json)
        {

            Debug.Log("Rpc_ReceiveCheckpointData");
            GameObject myCar = CarFinder.GetMyCar();
            Car_Position carPos = myCar?.GetComponent<Car_Position>();
            if (carPos != null)
            {
                Debug.Log(carPos.name);
            }
            else
            {
                Debug.Log("Its Null");
            }
            // Nothing is restored or finalised when the local car is not found, so the car stays
            // in whatever state it was spawned in.
            if (carPos == null) return;
            GameObject spawnedCar = carPos.gameObject;
            PlayerCheckpointData data = JsonUtility.FromJson<PlayerCheckpointData>(json);

            if (data != null)
            {
                Debug.Log($"<color=green>[Client] Data Received! Teleporting to Lap {data.lap} | CP {data.checkpoint}</color>");

                // Data restore karein
                ApplyRestoredCheckpointData(data);

                // Finalize Karein (Car ko clear and unhide karein)
                FinalizeReconnectSpawn(spawnedCar);
            }
            else
            {
                // Agar data nahi mila toh bhi clear karke dikhayein
                FinalizeReconnectSpawn(spawnedCar);
            }
        }

        /// <summary>
        /// Runs on other clients for a car that has finished. It stops that car's engine audio and
        /// camera script, then freezes its physics by view id. Missing views are ignored.
        /// </summary>
        [PunRPC]
        public void Rpc_DisableCarNetworked(int viewID)
        {
            PhotonView pv = PhotonView.Find(viewID);
            if (pv != null)
            {
                Debug.Log($"[Network] Disabling Engine and Physics for Finished Car: {viewID}");

                // --- 1. PROPERLY KILL THE SOUND ---

                // A. Direct Engine Sound Kill
                EasyCarAudio eca = pv.GetComponent<EasyCarAudio>();
                if (eca != null)
                {
                    eca.engineVolume = 0f; // Volume 0
                    if (eca.engineSource != null) eca.engineSource.Stop(); // Sound stop

                    // B. Sab AudioSources dhundo aur stop karo (Loop breaking)
                    AudioSource[] allSounds = pv.GetComponentsInChildren<AudioSource>();
                    foreach (var source in allSounds)
                    {
                        source.Stop();
                    }
                }

                // C. Camera ko bhi rok do taake shake/engine sound change na ho
                CameraSwitch cam = pv.GetComponent<CameraSwitch>();
                if (cam != null) cam.enabled = false;

                // --- 2. FREEZE PHYSICS ---
                FreezeCarPhysics(pv.gameObject);
            }
        }


        /// <summary>
        /// Ends the match on this client. It hides the controls and race UI, sets
        /// matchTimerExpired, shows the expiry notice and freezes every "Player"-tagged car
        /// locally. Only this client's own car's view id is then sent to the others.
        /// </summary>
        [PunRPC]
        public void Rpc_ForceStopMatch()
        {
            // 1. Hide Mobile Controls
            if (mobileControls) mobileControls.SetActive(false);

            // 2. Hide Main Race UI
            if (raceUI) raceUI.SetActive(false);


            matchTimerExpired = true;

            GameObject myCar = CarFinder.GetMyCar();
            Debug.Log("[Client] Match Time Expired! Freezing Car...");
            if (notificationTextParent != null)
            {
                // Rpc_ShowRaceNotification is called as a local method here, not sent over the
                // network, so only this client shows the notice.
                Rpc_ShowRaceNotification("", "timerExpired");
            }
            if (myCar != null)
            {
                // --- Freeze MY Car & ALL other visible CARS ---
                int myViewID = -1;
                PhotonView pv = myCar.GetComponent<PhotonView>();
                // -1 marks "no PhotonView found"; in that case no network message is sent, but
                // local freezing still happens.
                if (pv != null) myViewID = pv.ViewID;

                // 1. Get List of ALL Cars (by Tag 'Player')
                // Note: Assuming 'Player' tag covers all Cars. 
                GameObject[] allCars = GameObject.FindGameObjectsWithTag("Player");

                // Each client freezes all cars locally but broadcasts only its own view id, so
                // every car's freeze reaches the others from its owning client.
                foreach (GameObject carObj in allCars)
                {
                    // Sirf MERI nahi, SAB KI Gaadiyan Freeze karo (Local)
                    FreezeCarPhysics(carObj);
                }

                // 2. Tell OTHERS to Freeze MY Car (Network)
                if (myViewID != -1)
                {
                    // RpcTarget.Others excludes this client, which has already frozen the car in
                    // the loop above.
                    raceManagerPhotonView.RPC("Rpc_DisableCarNetworked", RpcTarget.Others, myViewID);
                }
            }
        }

        /// <summary>
        /// Stops a car in a fixed order: AI off, audio muted, controller off, wheels braked and
        /// centred, and the rigidbody halted and made kinematic. Null input is ignored.
        /// </summary>
        private void FreezeCarPhysics(GameObject carObj)
        {
            if (carObj != null)
            {
                Car_AI aiState = carObj.GetComponent<Car_AI>();
                if (aiState != null) aiState.enabled = false;

                // 1. AUDIO KILL LOGIC
                HandleAllCarAudio();

                // 2. ENGINE SOUND KILL
                // Script ko sirf root object se dhundein (GetComponent), 
                // agar nahi mila toh children mein (GetComponentInChildren)
                EasyCarAudio easyAudio = carObj.GetComponent<EasyCarAudio>();
                // The component is looked up on the root first and then in children, so cars with
                // the audio script on a child object are muted too.
                if (easyAudio == null) easyAudio = carObj.GetComponentInChildren<EasyCarAudio>();

                if (easyAudio != null)
                {
                    // Volume zero karein
                    easyAudio.engineVolume = 0f;

                    if (easyAudio.engineSource != null)
                    {
                        easyAudio.engineSource.volume = 0f;
                        easyAudio.engineSource.Stop(); // Play rukwaien
                    }

                    // Saare child audio sources scan karein (Engine_Sound_Source etc.)
                    AudioSource[] childSources = carObj.GetComponentsInChildren<AudioSource>();
                    foreach (var source in childSources)
                    {
                        source.volume = 0f;
                        source.Stop();
                    }

                    // Script ko band kar dein taake dubara awaz na shuru ho
                    easyAudio.enabled = false;
                }

                // 3. CONTROLLER DISABLE
                var controller = carObj.GetComponent<EasyCarController>();
                if (controller != null) controller.enabled = false;

                // 4. WHEEL PHYSICS KILL
                var wheels = carObj.GetComponentsInChildren<WheelCollider>();
                foreach (var wc in wheels)
                {
                    wc.motorTorque = 0;
                    // A very large brake torque holds the wheels even if the rigidbody still moves
                    // before it is made kinematic.
                    wc.brakeTorque = 100000f;
                    wc.steerAngle = 0;
                }

                // 5. RIGIDBODY FREEZE
                var rb = carObj.GetComponent<Rigidbody>();
                if (rb != null)
                {
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                    // Velocities are zeroed before isKinematic is set, so the body stops where it
                    // is; once kinematic it no longer responds to forces or collisions.
                    rb.isKinematic = true;
                }
            }
        }

        /// <summary>
        /// Mutes all cars tagged "Player" or "Racer" in every game mode except Training_Practice,
        /// where it does nothing.
        /// </summary>
        private void HandleAllCarAudio()
        {
            // Check karein ke kya abhi Practice chal rahi hai
            // Practice ke ilawa har game mode mein ye kaam karega
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_Practice)
            {
                // Tag 1: "Player" (Player ki gaadi usually yahan hoti hai)
                GameObject[] visiblePlayers = GameObject.FindGameObjectsWithTag("Player");

                // Tag 2: "Racer" (Opponent ki gaadi yahan hoti hai)
                GameObject[] visibleOpponents = GameObject.FindGameObjectsWithTag("Racer");

                // --- Mute Player Cars ---
                foreach (var carObj in visiblePlayers)
                {
                    MuteCarAudio(carObj);
                }

                // --- Mute Opponent Cars ---
                foreach (var carObj in visibleOpponents)
                {
                    MuteCarAudio(carObj);
                }
            }
        }
        /// <summary>
        /// Silences one car. Child audio sources are stopped only when an EasyCarAudio is found on
        /// the car or its children; a car without it is left untouched.
        /// </summary>
        private void MuteCarAudio(GameObject carObj)
        {
            if (carObj == null) return;

            // 1. Engine Sound Controller find karein
            EasyCarAudio easyAudio = carObj.GetComponent<EasyCarAudio>();
            if (easyAudio == null) easyAudio = carObj.GetComponentInChildren<EasyCarAudio>();

            if (easyAudio != null)
            {
                easyAudio.engineVolume = 0f;

                if (easyAudio.engineSource != null)
                {
                    easyAudio.engineSource.volume = 0f;
                    easyAudio.engineSource.Stop();
                }

                // 2. Saare Children AudioSources ko mute karein (Tires, Exhaust, etc.)
                AudioSource[] childSources = carObj.GetComponentsInChildren<AudioSource>();
                foreach (var source in childSources)
                {
                    source.volume = 0f;
                    source.Stop();
                }

                // 3. Controller Script ko band karein taake baad mein wapis sound na aaye
                easyAudio.enabled = false;
            }
        }

        /// <summary>
        /// Adds a user id once and re-sorts the list. Every client that receives the same ids ends
        /// up with the same order regardless of arrival order; for example, "b" then "a" gives [a,
        /// b].
        /// </summary>
        [PunRPC]
        private void Rpc_RegisterUser(string userId)
        {
            Debug.Log("RegisterUser" + userId);
            if (!playerUserIDs.Contains(userId))
            {
                playerUserIDs.Add(userId);
                playerUserIDs.Sort();
                Debug.Log("[UserList] Updated List: " + string.Join(",", playerUserIDs));
            }

        }


        /// <summary>
        /// Reads DefaultAssetManager.Instance with no null check, unlike GetDefaultHotLapTextureID
        /// below.
        /// </summary>
        private bool ShouldUseDefaultFreeModeAssets()
        {
            return DefaultAssetManager.Instance.LoadDefalutAsset;
        }

        /// <summary>
        /// Picks a default texture id by index, wrapping with absolute value and modulo. With 3
        /// ids, index 4 gives 4 % 3 = 1, and index -5 gives 5 % 3 = 2. The fixed string is returned
        /// when the manager or its array is missing or empty.
        /// </summary>
        private string GetDefaultHotLapTextureID(int carIndex)
        {
            if (DefaultAssetManager.Instance == null ||
                DefaultAssetManager.Instance.DEFAULT_HOT_LAP_CAR_TEXTURE_IDS == null ||
                DefaultAssetManager.Instance.DEFAULT_HOT_LAP_CAR_TEXTURE_IDS.Length == 0)
                return "F1-75-V 0.1"; // Fallback

            string[] ids = DefaultAssetManager.Instance.DEFAULT_HOT_LAP_CAR_TEXTURE_IDS;
            return ids[Mathf.Abs(carIndex) % ids.Length];
        }

        /// <summary>
        /// Strips the networking components from a car and its children so it can exist as a
        /// local-only object. Destroy takes effect at the end of the frame, so the components are
        /// still present while this method runs.
        /// </summary>
        private void RemovePhotonComponents(GameObject car)
        {
            if (car == null) return;

            Debug.Log($"[TimeTrial] Stripping Photon components from {car.name}...");

            // 1. Remove Network Transform Views
            foreach (var v in car.GetComponentsInChildren<PhotonTransformView>()) Destroy(v);
            foreach (var v in car.GetComponentsInChildren<PhotonTransformViewClassic>()) Destroy(v);

            // 2. Remove Rigidbody & Animator Views
            foreach (var v in car.GetComponentsInChildren<PhotonRigidbodyView>()) Destroy(v);
            foreach (var v in car.GetComponentsInChildren<PhotonAnimatorView>()) Destroy(v);

            // 3. Remove Main Photon View (Must be removed last to avoid issues)
            foreach (var v in car.GetComponentsInChildren<PhotonView>()) Destroy(v);

            Debug.Log("[TimeTrial] Photon Components Removed.");
        }

        /// <summary>
        /// Loads and instantiates a car prefab for time trial. It uses asset bundles when bundle
        /// mode is on and defaults are not requested; otherwise it loads from Resources. The
        /// callback is invoked on every path, with the spawned car on success and null on any
        /// failure.
        /// </summary>
        private IEnumerator SpawnCarForTimeTrial(string carPrefabName, string bundleName,
                                                  Vector3 spawnPos, Quaternion spawnRot,
                                                  Action<GameObject> callback,
                                                  bool isOpponent)
        {
            string cleanName = carPrefabName;
            // The texture asset id comes from the full name before "Game_" is stripped: "Game_Red
            // Car.v2" gives "game_red_car_v2". cleanName is used only in the log line.
            string downloadedAssetID = cleanName.ToLower().Replace(" ", "_").Replace(".", "_");

            if (cleanName.StartsWith("Game_")) cleanName = cleanName.Substring(5);

            Debug.Log($"[TimeTrial] Requesting Spawn: {cleanName} using Core Mesh Logic");

            GameObject prefabToSpawn = null;
            AssetBundle carBundle = null;
            AssetBundle textureBundle = null;

            bool useDefaultFreeModeAssets = ShouldUseDefaultFreeModeAssets();
            Debug.Log($"useDefaultFreeModeAssets : {useDefaultFreeModeAssets}");
            if (!useDefaultFreeModeAssets && GameSessionManager.Instance.isAssetBundleMode)
            {
                string resQualitySuffix = GetQualitySuffix();

                // --- 1. Resolve Paths via DatabaseManager ---
                string coreBundleName = $"Core_{bundleName}";

                if (!GameSessionManager.Instance.isSpectator)
                {
                    if (isOpponent) coreBundleName += "_Opponent";
                }
                else
                    coreBundleName += "_Spectator";


                // Resolve Paths
                string activeFreeAsset = GameSessionManager.Instance.GetActiveFreePlayAssetID();


                string bundlePath = DatabaseManager.Instance.GetGameAssetPath(coreBundleName, DatabaseManager.CAT_ID_CARS, null, activeFreeAsset);


                string texturePath = DatabaseManager.Instance.GetGameAssetPath(downloadedAssetID, DatabaseManager.CAT_ID_TEXTURES, null, activeFreeAsset);

                // Only the core bundle path is required; an empty texture path skips the texture
                // load instead of failing.
                if (string.IsNullOrEmpty(bundlePath))
                {
                    Debug.LogError($"❌ [TimeTrial] Core Bundle path not found for: {coreBundleName}");
                    callback?.Invoke(null);
                    yield break;
                }

                string bundleName_File = Path.GetFileName(bundlePath).ToLower();
                string textureBundleName = !string.IsNullOrEmpty(texturePath) ? Path.GetFileName(texturePath).ToLower() : "";
                // --- 2. Load Texture Bundle ---
                if (!string.IsNullOrEmpty(texturePath))
                {
                    // The lambdas assign the captured locals when each load completes, and the
                    // yield waits for that before the next step reads them.
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(texturePath, (bundle) => textureBundle = bundle);
                }

                // --- 3. Load Car Mesh Bundle ---
                yield return DatabaseManager.Instance.GetOrLoadCachedBundle(bundlePath, (bundle) => carBundle = bundle);

                // --- 4. Extract Game_Car Prefab ---
                if (carBundle != null)
                {
                    // Every core bundle is expected to contain an asset named "Game_Car"; if it
                    // does not, asset is null and the failure branch below runs.
                    AssetBundleRequest assetReq = carBundle.LoadAssetAsync<GameObject>("Game_Car");
                    yield return assetReq;
                    prefabToSpawn = assetReq.asset as GameObject;
                }
            }
            else
            {
                // The quality suffix is taken before the spectator override, so it still sees the
                // original isOpponent, while the folder name uses the overridden value.
                string resQualitySuffix = GetResourceQualitySuffix(isOpponent);
                if (GameSessionManager.Instance.isSpectator) isOpponent = false;
                string opponentSuffix = isOpponent ? "Opponent_" : "";
                string subFolderName = $"Core_{bundleName}_{opponentSuffix}Car";
                Debug.Log($"subFolderName : {subFolderName}");

                carPrefabName = "Game_Car";
                string carPath;
                if (useDefaultFreeModeAssets)
                {
                    // Defaults folder use karein
                    carPath = DefaultAssetManager.Instance.GetDefaultCarResourcePath(resQualitySuffix);
                    Debug.Log($"🔄 [FreeMode Defaults] Loading car from Defaults: {carPath}");
                }
                else
                {
                    // Standard Resources folder check
                    carPath = $"Cars/{subFolderName}/{resQualitySuffix}/{subFolderName}/{carPrefabName}";
                    Debug.Log($"🚀 [TimeTrial Resources] Loading Core Mesh from: {carPath}");
                }
                ResourceRequest resReq = Resources.LoadAsync<GameObject>(carPath);
                yield return resReq;
                prefabToSpawn = resReq.asset as GameObject;
            }

            // --- 3. Instantiate & Finalizing ---
            if (prefabToSpawn != null)
            {
                // Plain Instantiate creates an object that exists only on this client, unlike
                // PhotonNetwork.Instantiate.
                GameObject spawnedCar = Instantiate(prefabToSpawn, spawnPos, spawnRot);
                Debug.Log($"✅ [TimeTrial] Successfully Spawned: {spawnedCar.name}");
                callback?.Invoke(spawnedCar);
            }
            else
            {
                Debug.LogError("❌ [TimeTrial] Critical Failure: Could not load Game_Car prefab.");
                callback?.Invoke(null);
            }
        }

        /// <summary>
        /// On reconnect, finds this user's entry in the participant list and calls the start-match
        /// API only when its status is "not_started" or "pending". A missing link anywhere in the
        /// data chain returns silently, and the loop stops at the first matching player id.
        /// </summary>
        void CheckAndForceStartAPI()
        {
            string myUserId = GameSessionManager.Instance.userID;
            string matchId = GameSessionManager.Instance.matchID;

            if (GameData.Instance == null ||
                GameData.Instance.getParticipantDetails == null ||
                GameData.Instance.getParticipantDetails.data == null ||
                GameData.Instance.getParticipantDetails.data.participants == null)
            {
                return;
            }

            foreach (var p in GameData.Instance.getParticipantDetails.data.participants)
            {
                if (p.player_id == myUserId)
                {

                    if (p.game_play_status == "not_started" || p.game_play_status == "pending")
                    {
                        Debug.Log($"[Reconnect] My GamePlayStatus is '{p.game_play_status}'. Forcing StartMatchAPI call...");

                        // Use the singleton to trigger the API
                        if (StartMatchAPI.Instance != null)
                        {
                            StartMatchAPI.Instance.APIforStartMatch(matchId, myUserId);
                        }
                    }
                    else
                    {
                        Debug.Log($"[Reconnect] GamePlayStatus is already '{p.game_play_status}'. No API call needed.");
                    }
                    break;
                }
            }
        }

        /// <summary>
        /// Rebuilds the racer list from every Car_Position in the scene, including inactive ones,
        /// after clearing all four tracking collections. Cars without a PhotonView are skipped.
        /// Each remaining view id is registered once, and UpdateInternalLists then rebuilds the
        /// derived lists.
        /// </summary>
        public void RebuildRacerListFromScene()
        {
            Debug.Log("Rebuilding Racer List from Scene Objects...");

            positions.Clear();
            sortedPositions.Clear();
            registeredViewIDs.Clear();
            viewIdToCarPos.Clear();
            // 1. Find all Car_Position scene objects (including inactive)
            Car_Position[] scenePositions = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            Debug.Log("Scene Cars : " + scenePositions.Length.ToString());
            foreach (Car_Position carPos in scenePositions)
            {

                PhotonView pv = carPos.GetComponent<PhotonView>();
                if (pv == null) continue;



                // A car whose owner is flagged hidden is deactivated but still registered below,
                // so it keeps its slot in the racer list.
                if (pv.Owner != null && pv.Owner.CustomProperties.ContainsKey("IsCarHidden") && (bool)pv.Owner.CustomProperties["IsCarHidden"])
                {
                    carPos.gameObject.SetActive(false);
                }
                int viewID = pv.ViewID;
                string nameInScene = carPos.RacerName ?? "Unknown";

                if (!registeredViewIDs.Contains(viewID))
                {
                    registeredViewIDs.Add(viewID);
                    viewIdToCarPos[viewID] = carPos;

                    // 1. IDENTITY MAPPING
                    string finalUserID = "";
                    // Bots get a synthetic id from their view id, for example "BOT_1001". Humans
                    // use the car's userID, falling back to the Photon owner's id when that is
                    // empty.
                    if (carPos.isBot) finalUserID = "BOT_" + viewID;
                    else
                    {
                        finalUserID = carPos.userID;
                        // Fallback: Get from Photon Owner if missing
                        if (string.IsNullOrEmpty(finalUserID) && pv.Owner != null) finalUserID = pv.Owner.UserId;
                    }

                    Debug.Log($"[Rebuild] Car: {nameInScene} | Final Verified UserID: {finalUserID}");

                    // 🛡️ 2. CHECK GLOBAL FINISH LIST (CLOUD)
                    bool isFinished = CheckIfUserFinishedViaCloud(finalUserID);

                    Racer_Position newPos = new Racer_Position
                    {
                        ID = registeredViewIDs.Count - 1,
                        Name = nameInScene,
                        Position = carPos.totalPoints,
                        CurrentTime = (carPos.networkFinishTime > 0) ? carPos.networkFinishTime : currentTime,
                        BestTime = carPos.networkBestTime,
                        PhotonViewID = viewID,
                        isBot = carPos.isBot,
                        isDisconnected = false,         // Not disconnected (we are here)
                        matchCompleted = isFinished,    // ✅ SOURCE OF TRUTH from Cloud
                        UserID = finalUserID
                    };

                    positions.Add(newPos);
                    carPos.RacerID = newPos.ID;
                }
            }
            UpdateInternalLists();
        }


        /// <summary>
        /// Points input, follow camera, minimap camera and RPM display at a newly spawned local
        /// car. Each lookup takes the first instance found, and a missing component is skipped.
        /// </summary>
        public void RewireLocalPlayer(GameObject newCar)
        {
            if (newCar == null) return;
            Debug.Log($"<color=yellow>--- RE-WIRING DEPENDENCIES FOR: {newCar.name} ---</color>");

            // 1. Inputs (InputSystem.cs se link)
            InputSystem inputScript = FindFirstObjectByType<InputSystem>();
            if (inputScript != null) inputScript.SetTargetCar(newCar);

            // 2. Cameras (SmoothFollow2 aur Minimap)
            SpectatorCameraFollow followCam = FindFirstObjectByType<SpectatorCameraFollow>();
            if (followCam != null) followCam.SetTarget(newCar.transform);

            Minimap_Camera minimapCam = FindFirstObjectByType<Minimap_Camera>();
            if (minimapCam != null) minimapCam.SetTarget(newCar.transform);

            // 3. RPM / Speedometer (RPM.cs se link)
            RPM rpmScript = FindFirstObjectByType<RPM>();
            if (rpmScript != null) rpmScript.SetTargetCar(newCar);

            Debug.Log("<color=green>--- RE-WIRING COMPLETE ---</color>");
        }

        /// <summary>
        /// Runs until stopped, checking once per second for cars whose Car_Position was destroyed;
        /// Unity's overloaded == makes a destroyed object compare equal to null.
        /// </summary>
        IEnumerator MonitorDestroyedCars()
        {
            while (true)
            {
                yield return new WaitForSeconds(1f);
                if (viewIdToCarPos.Count > 0)
                {
                    bool changed = false;
                    // Ids are collected first and removed afterwards, because removing from
                    // viewIdToCarPos while enumerating it would throw.
                    List<int> idsToRemove = new List<int>();
                    foreach (var kvp in viewIdToCarPos)
                    {
                        if (kvp.Value == null)
                        {
                            idsToRemove.Add(kvp.Key);
                            changed = true;
                        }
                    }
                    if (changed)
                    {
                        foreach (int id in idsToRemove) HandleCarDestruction(id);
                        UpdateInternalLists();
                    }
                }
            }
        }

        /// <summary>
        /// Unregisters a destroyed car's view id. Bots are dropped from both position lists. Humans
        /// are kept so points can still be distributed, with isDisconnected true only if they had
        /// not completed the match.
        /// </summary>
        private void HandleCarDestruction(int viewID)
        {
            Debug.Log($"Car with ViewID {viewID} was destroyed. Processing removal...");

            if (viewIdToCarPos.ContainsKey(viewID)) viewIdToCarPos.Remove(viewID);
            if (registeredViewIDs.Contains(viewID)) registeredViewIDs.Remove(viewID);

            Racer_Position racerToRemove = positions.FirstOrDefault(x => x.PhotonViewID == viewID);

            if (racerToRemove != null)
            {
                if (racerToRemove.isBot)
                {
                    positions.Remove(racerToRemove);
                    sortedPositions.Remove(racerToRemove);
                }
                else
                {
                    // Agar race complete thi, hata mat, bus offline mark karo taake Point Distribution kaam kare
                    if (racerToRemove.matchCompleted)
                    {
                        racerToRemove.isDisconnected = false; // Left naturally
                    }
                    else
                    {
                        racerToRemove.isDisconnected = true;
                    }
                }
            }
            // The audio list is refreshed even when no racer matched the view id.
            RefreshAudioList();
        }
        /// <summary>
        /// Normalises the car name, so "Red Car.v2" becomes "red_car_v2", then resolves its texture
        /// bundle path. Time Trial and Hot Lap pass the free-play asset id as the fourth argument;
        /// every other mode passes the tournament id as the third, and the unused one stays null.
        /// </summary>
        public string ResolveCarTextureBundlePath(string carPrefix)
        {
            string currentTourneyID = null;
            string MyApisUpTourneyID = null;
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial &&
                GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                currentTourneyID = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                MyApisUpTourneyID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }

            string strippedAssetID = carPrefix.ToLower().Replace(" ", "_").Replace(".", "_");
            return DatabaseManager.Instance.GetGameAssetPath(strippedAssetID, DatabaseManager.CAT_ID_TEXTURES, currentTourneyID, MyApisUpTourneyID);
        }

        /// <summary>
        /// Uses the same mode split as the car texture lookup, but passes driverName through
        /// without lower-casing or replacing characters.
        /// </summary>
        public string ResolveDriverTextureBundlePath(string driverName)
        {
            string currentTourneyID = null;
            string MyApisUpTourneyID = null;
            if (GameSessionManager.Instance.currentGameMode != GameMode.Training_TimeTrial &&
                GameSessionManager.Instance.currentGameMode != GameMode.Training_HotLap)
            {
                currentTourneyID = GameSessionManager.Instance.tournamentID;
            }
            else
            {
                MyApisUpTourneyID = GameSessionManager.Instance.GetActiveFreePlayAssetID();
            }
            return DatabaseManager.Instance.GetGameAssetPath(driverName, DatabaseManager.CAT_ID_DRIVER_TEXTURES, currentTourneyID, MyApisUpTourneyID);
        }

        /// <summary>
        /// Resolves the texture bundle for a car, gets the bundle, then applies it to carObj. With
        /// preferCacheOnly it first looks in the race cache by lower-cased file name and loads only
        /// on a miss. An unresolved path ends the coroutine without applying anything.
        /// </summary>
        public IEnumerator LoadAndApplyCarTexture(GameObject carObj, string carPrefix, bool isOpponent, bool preferCacheOnly = false)
        {
            string flatTextureBundlePath = ResolveCarTextureBundlePath(carPrefix);
            if (string.IsNullOrEmpty(flatTextureBundlePath))
            {
                Debug.LogError($"❌ [CarTexture] Path not found for car: {carPrefix}");
                yield break;
            }

            AssetBundle textureBundle = null;

            if (preferCacheOnly)
            {
                string fileName = Path.GetFileName(flatTextureBundlePath).ToLower();
                if (GameSessionManager.Instance.raceAssetBundleCache.TryGetValue(fileName, out var cached) && cached != null)
                {
                    textureBundle = cached;
                }
                else
                {
                    Debug.LogWarning($"⚠️ [CarTexture] '{fileName}' wasn't pre-loaded for {carPrefix}. Falling back to load.");
                    yield return DatabaseManager.Instance.GetOrLoadCachedBundle(flatTextureBundlePath, (b) => textureBundle = b);
                }
            }
            else
            {
                yield return DatabaseManager.Instance.GetOrLoadCachedBundle(flatTextureBundlePath, (b) => textureBundle = b);
            }

            // textureBundle can still be null here if the load callback returned null; it is
            // passed on as is.
            yield return ApplyCarTextureFromLoadedBundle(carObj, textureBundle, carPrefix, isOpponent);
        }
    }
}
