/*
 * Builds a single-player race scene for the quick-race time-trial modes and for the training,
 * hot-lap and practice modes, without network play. Both coroutines follow the same sequence:
 * reset the time scale and UI, clear the shared racer lists, spawn cars through
 * SpawnCarForTimeTrial, strip Photon components, colour the minimap icons, apply car and driver
 * textures from asset bundles or from Resources, then register each car in positions and
 * sortedPositions before InitializeLiveData runs. Each spawned car stays inactive until its
 * textures are applied. The training routine can also spawn AI bots ahead of the player, and
 * GetGenderByBundleName picks the driver gender from a bundle name.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    public partial class Race_Manager : Photon.Pun.MonoBehaviourPunCallbacks, Photon.Pun.IPunObservable
    {
        #region Private Method ...

        /// <summary>
        /// Sets up a solo time trial for the local user from the participant list in GameData. It
        /// yields while the car spawns and its textures load, and it stops early with an error log
        /// if no participant entry or car can be found.
        /// </summary>
        private IEnumerator StartGameQuickRaceTimeTrial()
        {
            // Only the two quick-race modes send the start-match request; any other mode goes
            // straight to the scene setup.
            if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial ||
                GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
            {
                string currentMatchID = GameSessionManager.Instance.matchID;
                string currentUserID = GameSessionManager.Instance.userID;

                if (StartMatchAPI.Instance != null)
                {
                    StartMatchAPI.Instance.APIforStartMatch(currentMatchID, currentUserID);
                }
            }

            Show_StartUI();

            // isSetupComplete stays false from here until the player car is spawned, textured and
            // activated, so the loading yields all happen while it reads false.
            isSetupComplete = false;
            Debug.Log("🚀 [TimeTrial] Starting Direct Game Routine...");

            // 1. VISUAL CLEANUP
            penaltySlider.transform.parent.gameObject.SetActive(false);
            penaltyText.transform.parent.gameObject.SetActive(false);

            // 2. TIME SETUP (NO SCALE WAIT)
            startCutscene = false;
            AudioListener.volume = 1f;
            // timeScale is the manager's configured value; it is also copied to the Start_Counter
            // below so both use the same scale.
            Time.timeScale = timeScale;

            // 3. DISABLE EXTRA UI
            if (startUI) startUI.SetActive(false);
            if (raceUI) raceUI.SetActive(false);
            if (mobileControls) mobileControls.SetActive(false);

            // FindFirstObjectByType searches the scene, so the lookup runs twice here; with no
            // Start_Counter present the assignment is skipped.
            if (FindFirstObjectByType<Start_Counter>())
                FindFirstObjectByType<Start_Counter>().timeScale = timeScale;

            // 4. CLEAR LISTS
            positions.Clear();
            // These collections are shared with the rest of Race_Manager; clearing them first
            // keeps entries from an earlier setup out of the racers registered below.
            sortedPositions.Clear();
            registeredViewIDs.Clear();
            viewIdToCarPos.Clear();
            spawnedBots.Clear();

            // 5. IDENTIFY PLAYER DATA
            GameSessionManager.Instance.ClearRaceAssetBundleCache();

            // The local player's entry is matched on player_id equal to the session's userID; if
            // several entries match, List.Find returns the first one.
            string myID = GameSessionManager.Instance.userID;
            GameData.ParticipantData myData = null;

            // The null-conditional chain covers a missing response, data block or participant
            // list; any of these leaves myData null, which ends the routine below.
            if (GameData.Instance.getParticipantDetails?.data?.participants != null)
            {
                myData = GameData.Instance.getParticipantDetails.data.participants.Find(x => x.player_id == myID);
            }

            if (myData == null)
            {
                Debug.LogError("❌ [TimeTrial] No Participant Data found! Cannot spawn specific car.");
                yield break;
            }

            string myCarName = myData.selected_car.car_name;
            string myDriverName = myData.driver.driver_name;
            string myDriverBundle = myData.driver.bundle_name;
            // A null or empty player_name falls back to a fixed display name, so the name label
            // and the position entry always get a non-empty name.
            string myPlayerName = !string.IsNullOrEmpty(myData.player_name) ? myData.player_name : "George";

            Debug.Log($"[TimeTrial] Spawning Car: {myCarName} | Driver: {myDriverName}");

            // 6. SPAWN PLAYER CAR (Always Spawn Point 0)
            Transform spawnPoint = spawnPositions[0];

            GameObject playerCar = null;
            string myCarBundle = myData.selected_car.bundle_name;

            // The player always takes spawn point 0 in this mode. The callback stores the spawned
            // object in playerCar, and the false flag marks it as the player's car, while bot
            // spawns pass true.
            yield return SpawnCarForTimeTrial(myCarName, myCarBundle, spawnPoint.position, spawnPoint.rotation, (obj) => playerCar = obj, false);

            // A null result means SpawnCarForTimeTrial produced no car, and the routine ends
            // before any UI, list or input wiring.
            if (playerCar == null)
            {
                Debug.LogError("❌ [TimeTrial] Failed to spawn car prefab!");
                yield break;
            }

            // Initially disable so it doesn't start moving/beeping
            playerCar.SetActive(false);

            // The wrong-way system is initialized after the car exists but while it is still
            // inactive.
            var wrongWay = FindFirstObjectByType<WrongWay_Manager>();
            if (wrongWay != null)
                wrongWay.InitializeSystem();

            // Photon components are removed from this offline car before it is renamed and wired
            // to the local UI.
            RemovePhotonComponents(playerCar);
            playerCar.name = "PlayerCar";

            // Clearing old listeners first keeps a handler from an earlier setup from firing
            // alongside this one. The lambda captures playerCar, so the button respawns this car
            // through Car_Position.RespawnCar(true).
            respawnButton.onClick.RemoveAllListeners();
            respawnButton.onClick.AddListener(() =>
            {
                playerCar.GetComponent<Car_Position>().RespawnCar(true);
            });
            // If the prefab carries a Car_AI, it is switched off, and the EasyCarController is
            // enabled instead with Clutch set to true.
            if (playerCar.GetComponent<Car_AI>()) playerCar.GetComponent<Car_AI>().enabled = false;

            var controller = playerCar.GetComponent<EasyCarController>();
            if (controller != null) { controller.enabled = true; controller.Clutch = true; }

            Transform playerIconTransform = null;
            // The minimap icon is found by the child name "MinimapIcon", searching inactive
            // children too; if no such child exists, the colour and height adjustment are skipped.
            foreach (Transform t in playerCar.GetComponentsInChildren<Transform>(true))
            {
                if (t.name == "MinimapIcon") { playerIconTransform = t; break; }
            }

            if (playerIconTransform != null)
            {
                SpriteRenderer sr = playerIconTransform.GetComponent<SpriteRenderer>();
                // The player uses colour slot 0 to match spawn point 0; the training routine
                // passes its computed spawn index instead.
                if (sr != null) sr.color = GetPlayerColor(0);
                RaiseMinimapIconAboveRoad(playerIconTransform);
            }

            // Asset Load
            if (GameSessionManager.Instance.isAssetBundleMode)
            {
                // Car and driver textures are applied one after the other, and each coroutine
                // finishes before the next starts; false again marks the player's car.
                yield return StartCoroutine(LoadAndApplyCarTexture(playerCar, myData.selected_car.car_name, false));
                yield return StartCoroutine(LoadAndApplyDriverTexture(playerCar, myDriverName, myData.driver.gender, false));
            }
            else
            {
                // Apply textures without asset bundles
                yield return StartCoroutine(ApplyCarTextureFromResources(playerCar, myData.selected_car.car_name, false));
                yield return StartCoroutine(ApplyDriverTextureFromResources(playerCar, myDriverName, myDriverBundle, myData.driver.gender, false));
            }


            // Activation, isSetupComplete and the skip-button check happen only once both textures
            // are applied.
            playerCar.SetActive(true);
            isSetupComplete = true;
            EnableSkipButtonIfEligible();

            // 7. CONNECT TO MANAGER
            var carPos = playerCar.GetComponent<Car_Position>();
            if (carPos != null)
            {
                // The player is always racer 0, with lap, checkpoint and spawnpoint counters
                // reset. The same Car_Position is kept as playerPosition for the manager.
                carPos.displayPosition = true;
                carPos.RacerID = 0;
                carPos.RacerName = myPlayerName;
                carPos.userID = GameSessionManager.Instance.userID;
                if (carPos.playerName) carPos.playerName.text = myPlayerName;

                carPos.currentLap = 0;
                carPos.currentCheckpoint = 0;
                carPos.currentSpawnpoint = 0;

                this.playerPosition = carPos;
                this.playerCurrentBestTime = playerCar.GetComponent<BestCurrent_Time>();
                this.playerName = carPos.RacerName;

                // With no bots in this mode, carPositions and racerNames each hold just the
                // player. The single Racer_Position is added to both positions and
                // sortedPositions, so the unsorted and sorted lists start out identical.
                carPositions = new Car_Position[1] { carPos };
                racerNames = new string[1] { carPos.RacerName };

                Racer_Position raceData = new Racer_Position
                {
                    Name = carPos.RacerName,
                    Position = 0,
                    UserID = myID,
                    ID = 0,
                    matchCompleted = false,
                    isBot = false,
                    isDisconnected = false
                };
                positions.Add(raceData);
                sortedPositions.Add(raceData);
            }

            // Input & Audio Setup
            if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = false;
            // Every EasyCarAudio in the scene gets its engine volume set to 0, and player input is
            // switched off via InputSystem.canControl; nothing in this routine turns either back
            // on.
            racerAudios = FindObjectsByType<EasyCarAudio>(FindObjectsSortMode.None);
            if (racerAudios != null)
            {
                for (int i = 0; i < racerAudios.Length; i++)
                {
                    racerAudios[i].engineVolume = 0f;
                    racerAudios[i].engineSource.volume = 0f;
                }
            }

            // InitializeLiveData runs after positions holds the player entry. The leaderboard
            // refresh happens only when its object is active in the hierarchy.
            InitializeLiveData();

            // Refresh the leaderboard
            if (leaderboardManager != null && leaderboardManager.gameObject.activeInHierarchy)
            {
                leaderboardManager.RefreshLeaderboard();
            }

            Debug.Log("✅ [TimeTrial] Setup Complete. Triggering 3-2-1 Countdown Immediately.");
        }


        /// <summary>
        /// Sets up training, hot-lap and practice sessions from the car and driver stored on
        /// GameSessionManager. In Training_HotLap it first spawns AI bots and then spawns the
        /// player behind them; the rest of the setup mirrors the quick-race routine.
        /// </summary>
        private IEnumerator StartGameTraining()
        {
            // Unlike the quick-race routine, this shows the start UI only for the three training
            // modes and sends no start-match request.
            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
                GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
                GameSessionManager.Instance.currentGameMode == GameMode.Practice)
            {
                Show_StartUI();
            }

            isSetupComplete = false;
            Debug.Log($"🚀 [Practice] Starting Mode: {GameSessionManager.Instance.currentGameMode}");

            // The bot car pool holds 20 variant names; each is later matched by substring to one
            // of four bundle names.
            List<string> botCarList = new List<string>
            {
            "F10-V 0.1", "F10-V 0.2","F10-V 0.3","F10-V 0.4","F10-V 0.5",
            "F1-75-V 0.1", "F1-75-V 0.2","F1-75-V 0.3","F1-75-V 0.4","F1-75-V 0.5",
            "F14 T-V 0.1", "F14 T-V 0.2","F14 T-V 0.3","F14 T-V 0.4","F14 T-V 0.5",
            "F248-V 0.1", "F248-V 0.2","F248-V 0.3","F248-V 0.4","F248-V 0.5"

            };

            // Bot driver textures are picked at random from this pool, separately from each bot's
            // display name.
            List<string> botTextureList = new()
            {
            "Carlos Lopez",
            "Carlos Lopez"
            };


            List<string> botDisplayNames = new List<string>
            {
            "Max Verstappen", "Sergio Perez", "Lewis Hamilton",
            "George Russell", "Charles Leclerc", "Carlos Sainz",
            "Lando Norris", "Oscar Piastri", "Fernando Alonso",
            "Lance Stroll", "Pierre Gasly", "Esteban Ocon",
            "Alex Albon", "Logan Sargeant", "Yuki Tsunoda",
            "Daniel Ricciardo", "Valtteri Bottas", "Zhou Guanyu",
            "Kevin Magnussen", "Nico Hulkenberg"
            };

            // Shuffling once per setup varies which car and name each bot gets, because the loop
            // below takes them in order, with i modulo the list size.
            ShuffleList(botCarList);
            ShuffleList(botDisplayNames);

            // Each UI element is checked together with its parent, so a missing slider or text in
            // the scene only skips that element.
            if (penaltySlider && penaltySlider.transform.parent) penaltySlider.transform.parent.gameObject.SetActive(false);
            if (penaltyText && penaltyText.transform.parent) penaltyText.transform.parent.gameObject.SetActive(false);
            if (damageSlider && damageSlider.transform.parent) damageSlider.transform.parent.gameObject.SetActive(false);
            if (damageText && damageText.transform.parent) damageText.transform.parent.gameObject.SetActive(false);

            startCutscene = false;
            AudioListener.volume = 1f;
            Time.timeScale = timeScale;

            if (startUI) startUI.SetActive(false);
            if (raceUI) raceUI.SetActive(false);
            if (mobileControls) mobileControls.SetActive(false);

            if (FindFirstObjectByType<Start_Counter>())
                FindFirstObjectByType<Start_Counter>().timeScale = timeScale;

            positions.Clear();
            sortedPositions.Clear();
            registeredViewIDs.Clear();
            viewIdToCarPos.Clear();
            spawnedBots.Clear();

            GameSessionManager.Instance.ClearRaceAssetBundleCache();

            string myCarName = GameSessionManager.Instance.trainingCar;
            string myDriverName = GameSessionManager.Instance.trainingDriver;

            // The player's car is taken out of the bot pool so no bot uses the same variant; at
            // least 19 entries remain for the modulo below.
            if (botCarList.Contains(myCarName))
            {
                botCarList.Remove(myCarName);
                Debug.Log($"[Practice] Removed {myCarName} from Bot Pool to avoid duplicates.");
            }

            // Driver Filter
            if (botTextureList.Contains(myDriverName))
            {
                botTextureList.Remove(myDriverName);
                Debug.Log($"[Practice] Removed {myDriverName} from Bot Driver Pool.");
            }



            // A null number_of_participants gives 8, and a zero or negative value is also replaced
            // with 8; for example, 12 stays 12. maxSlots appears in the hot-lap log but does not
            // cap botsToSpawn.
            int maxSlots = GameData.Instance.getParticipantDetails.data.number_of_participants ?? 8;
            if (maxSlots <= 0) maxSlots = 8;

            // The bot count comes from DeviceQualityAdvisor. It is also used after the loop to
            // place the player, whatever the mode.
            int botsToSpawn = DeviceQualityAdvisor.GetRaceBotCount();

            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap)
            {
                Debug.Log($"[HotLap] Slot Limit: {maxSlots}. Spawning {botsToSpawn} Bots at the front...");
                for (int i = 0; i < botsToSpawn; i++)
                {
                    // Bots wrap around the spawn points, and any bot past the first pass is pushed
                    // 8 units back along that point's forward axis. For example, with 6 points and
                    // 8 bots, bots 0 to 5 take points 0 to 5, and bots 6 and 7 take points 0 and
                    // 1, 8 units further back.
                    int spawnIndex = i % spawnPositions.Length;
                    Transform botTarget = spawnPositions[spawnIndex];

                    Vector3 posToSpawn = botTarget.position;
                    Quaternion rotToSpawn = botTarget.rotation;
                    if (i >= spawnPositions.Length) posToSpawn -= (botTarget.forward * 8f);


                    string selectedBotCar = botCarList[i % botCarList.Count];
                    string selectedDisplayName = botDisplayNames[i % botDisplayNames.Count];

                   
                    // Random.Range with int arguments excludes the upper bound, so every index of
                    // the pool can be picked.
                    string selectedTextureName = botTextureList[UnityEngine.Random.Range(0, botTextureList.Count)];


                    // When default free-mode assets are requested, the shuffled car is replaced by
                    // GetDefaultHotLapTextureID(i) and the driver texture by a fixed name. These
                    // values also decide the bundle name below.
                    if (ShouldUseDefaultFreeModeAssets())
                    {
                        selectedBotCar = GetDefaultHotLapTextureID(i);
                        selectedTextureName = "Lando White";
                    }


                    GameObject botObj = null;
                    string carBundleName = "";
                    // The bundle name comes from the first family name the car id contains; an id
                    // that matches none leaves carBundleName empty for SpawnCarForTimeTrial.
                    if (selectedBotCar.Contains("F10")) carBundleName = "F10";
                    else if (selectedBotCar.Contains("F1-75")) carBundleName = "F1-75";
                    else if (selectedBotCar.Contains("F14 T")) carBundleName = "F14 T";
                    else if (selectedBotCar.Contains("F248")) carBundleName = "F248";

                    yield return SpawnCarForTimeTrial(selectedBotCar, carBundleName, posToSpawn, rotToSpawn, (obj) => botObj = obj, true);

                    // A failed bot spawn is logged and skipped, but i still advances, so later
                    // bots keep their own spawn slots, names and IDs, and the player's slot still
                    // counts the skipped bot.
                    if (botObj == null) { Debug.LogError($"Could not spawn bot {i} ({selectedBotCar}). Skipping."); continue; }

                    // Bots stay inactive while they are tagged, stripped of damage and camera
                    // switching, coloured with botColor and textured.
                    botObj.SetActive(false);

                    botObj.tag = "Racer";
                    botObj.GetComponent<CarDamage>().enabled = false;
                    botObj.GetComponent<CameraSwitch>().enabled = false;

                    Transform botIconTransform = null;
                    foreach (Transform t in botObj.GetComponentsInChildren<Transform>(true))
                    {
                        if (t.name == "MinimapIcon") { botIconTransform = t; break; }
                    }

                    if (botIconTransform != null)
                    {
                        SpriteRenderer sr = botIconTransform.GetComponent<SpriteRenderer>();
                        if (sr != null)
                        {
                            sr.color = botColor;
                        }
                        RaiseMinimapIconAboveRoad(botIconTransform);
                    }

                    RemovePhotonComponents(botObj);
                    botObj.name = $"Bot_{i}";

                    var pos = botObj.GetComponent<Car_Position>();
                    var ai = botObj.GetComponent<Car_AI>();

                    if (pos != null)
                    {
                        // Bot racer IDs start at 1 because 0 is the player. Bot i becomes ID i + 1
                        // with UserID "BOT_" plus i; for example, i = 2 gives ID 3 and BOT_2.
                        pos.RacerID = i + 1;
                        pos.RacerName = selectedDisplayName;
                        pos.isBot = true;
                        if (pos.playerName) pos.playerName.text = selectedDisplayName;
                        Racer_Position raceData = new Racer_Position { ID = i + 1, Name = selectedDisplayName, Position = 0, isBot = true, UserID = $"BOT_{i}" };

                        Checkpoint_Manager manager = FindFirstObjectByType<Checkpoint_Manager>();
                        // With at least two checkpoints, each bot targets checkpoints[1] first;
                        // the player gets the same setting below.
                        if (manager != null && manager.checkpoints.Count > 1) pos.nextCheckpoint = manager.checkpoints[1];
                        positions.Add(raceData);
                        sortedPositions.Add(raceData);
                    }

                    // AI paths rotate through three names: i = 0, 1, 2, 3 gives Path_1, Path_2,
                    // Path_3, Path_1.
                    if (ai != null) { int pathIndex = (i % 3) + 1; ai.pathName = "Path_" + pathIndex; ai.enabled = true; }

                    string selectedBotDriverBundle = GetBundleFromDriverName(selectedTextureName);



                    // Gender is derived from the bundle returned for the driver texture name and
                    // is then passed to both texture paths.
                    string botGender = GetGenderByBundleName(selectedBotDriverBundle);

                    // Bots load from asset bundles only when bundle mode is on and default
                    // free-mode assets are not requested; otherwise they use Resources.
                    if (GameSessionManager.Instance.isAssetBundleMode && !ShouldUseDefaultFreeModeAssets())
                    {
                        yield return StartCoroutine(LoadAndApplyCarTexture(botObj, selectedBotCar, true));
                        yield return StartCoroutine(LoadAndApplyDriverTexture(botObj, selectedTextureName, botGender, true));
                    }
                    else
                    {

                        yield return StartCoroutine(ApplyCarTextureFromResources(botObj, selectedBotCar, true));
                        yield return StartCoroutine(ApplyDriverTextureFromResources(botObj, selectedTextureName, selectedBotDriverBundle, botGender, true));
                    }

                    // Each bot is activated and added to spawnedBots only after its textures are
                    // applied. The realtime wait spreads spawns out and uses unscaled time, so the
                    // Time.timeScale set earlier does not stretch it.
                    botObj.SetActive(true);
                    spawnedBots.Add(botObj);
                    yield return new WaitForSecondsRealtime(DeviceQualityAdvisor.GetBotSpawnStaggerSeconds());
                }
            }

            string myDriverBundle = GetBundleFromDriverName(myDriverName);
            // The display name is menuPlayerName, then driverName, then playerName, taking the
            // first that is neither null nor empty.
            string myPlayerName = !string.IsNullOrEmpty(GameSessionManager.Instance.menuPlayerName) ? GameSessionManager.Instance.menuPlayerName :
                                  (!string.IsNullOrEmpty(GameSessionManager.Instance.driverName) ? GameSessionManager.Instance.driverName : GameSessionManager.Instance.playerName);
            string myID = GameSessionManager.Instance.userID;

            // The player takes the slot right after the last bot. With 6 points and 4 bots the
            // player gets point 4; with 8 bots, point 2, pushed 8 units back like the second row
            // of bots.
            int playerSpawnIndex = botsToSpawn % spawnPositions.Length;
            Transform playerTarget = spawnPositions[playerSpawnIndex];
            Vector3 pStart = playerTarget.position;

            if (botsToSpawn >= spawnPositions.Length) pStart -= (playerTarget.forward * 8f);

            GameObject playerCar = null;
            string pBundle = GetBundleFromCarName(myCarName);
            // GetBundleFromCarName supplies the bundle here, while bots used the substring match
            // above; false marks this as the player's car.
            yield return SpawnCarForTimeTrial(myCarName, pBundle, pStart, playerTarget.rotation, (obj) => playerCar = obj, false);

            // If the player car fails to spawn, only the wiring inside this block is skipped;
            // audio muting, live data and the leaderboard refresh still run below.
            if (playerCar != null)
            {
                playerCar.SetActive(false);

                var wrongWay = FindFirstObjectByType<WrongWay_Manager>();
                if (wrongWay != null)
                {
                    wrongWay.InitializeSystem(); 
                }

                RemovePhotonComponents(playerCar);
                respawnButton.onClick.RemoveAllListeners();
                respawnButton.onClick.AddListener(() =>
                {
                    playerCar.GetComponent<Car_Position>().RespawnCar(true);
                });

                playerCar.name = "PlayerCar";
                if (playerCar.GetComponent<Car_AI>()) playerCar.GetComponent<Car_AI>().enabled = false;

                var controller = playerCar.GetComponent<EasyCarController>();
                if (controller != null) { controller.enabled = true; controller.Clutch = true; }

                Transform playerIconTransform = null;
                foreach (Transform t in playerCar.GetComponentsInChildren<Transform>(true))
                {
                    if (t.name == "MinimapIcon") { playerIconTransform = t; break; }
                }

                if (playerIconTransform != null)
                {
                    SpriteRenderer sr = playerIconTransform.GetComponent<SpriteRenderer>();
                    if (sr != null)
                    {
                        // The icon colour uses the player's spawn index, so it shifts with the
                        // number of bots placed ahead.
                        sr.color = GetPlayerColor(playerSpawnIndex);
                    }
                    RaiseMinimapIconAboveRoad(playerIconTransform);
                }


                string pGender = GetGenderByBundleName(myDriverBundle);


                // Resources are used whenever default free-mode assets are requested or asset
                // bundle mode is off. This is the negation of the bot condition, so the player and
                // bots always take the same texture source.
                bool useDefaultAssets = ShouldUseDefaultFreeModeAssets() || !GameSessionManager.Instance.isAssetBundleMode;

                Debug.Log($"useDefaultAssets : {useDefaultAssets.ToString()}");

                if (!useDefaultAssets)
                {
                    yield return StartCoroutine(LoadAndApplyCarTexture(playerCar, myCarName, false));
                    yield return StartCoroutine(LoadAndApplyDriverTexture(playerCar, myDriverName, pGender, false));
                }
                else
                {
                    yield return StartCoroutine(ApplyCarTextureFromResources(playerCar, myCarName, false));
                    yield return StartCoroutine(ApplyDriverTextureFromResources(playerCar, myDriverName, myDriverBundle, pGender, false));
                }


                // isSetupComplete becomes true only in the three training modes; for any other
                // mode it stays false even though the car is activated.
                if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
                GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap ||
                GameSessionManager.Instance.currentGameMode == GameMode.Practice)
                {
                    isSetupComplete = true;
                }
                playerCar.SetActive(true);
                EnableSkipButtonIfEligible();  

                var carPos = playerCar.GetComponent<Car_Position>();
                if (carPos != null)
                {
                    carPos.displayPosition = true;
                    carPos.RacerID = 0;
                    carPos.RacerName = myPlayerName;
                    carPos.userID = GameSessionManager.Instance.userID;
                    if (carPos.playerName) carPos.playerName.text = myPlayerName;

                    carPos.currentLap = 0;
                    carPos.currentCheckpoint = 0;
                    carPos.currentSpawnpoint = 0;

                    this.playerPosition = carPos;
                    this.playerCurrentBestTime = playerCar.GetComponent<BestCurrent_Time>();
                    this.playerName = carPos.RacerName;

                    // Only the player goes into carPositions, since bots were registered only in
                    // positions and sortedPositions; racerNames is not reassigned here.
                    carPositions = new Car_Position[1] { carPos };
                    Racer_Position raceData = new Racer_Position { ID = 0, Name = carPos.RacerName, Position = 0, UserID = myID, isBot = false };
                    Checkpoint_Manager manager = FindFirstObjectByType<Checkpoint_Manager>();
                    if (manager != null && manager.checkpoints.Count > 1) carPos.nextCheckpoint = manager.checkpoints[1];
                    positions.Add(raceData);
                    sortedPositions.Add(raceData);
                }

                // RewireLocalPlayer is called last, after the Car_Position setup and registration.
                RewireLocalPlayer(playerCar);

                if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = false;
            }

            // This runs after all bots and the player are spawned, so every car's engine audio
            // starts at 0.
            racerAudios = FindObjectsByType<EasyCarAudio>(FindObjectsSortMode.None);
            if (racerAudios != null)
            {
                for (int i = 0; i < racerAudios.Length; i++)
                {
                    racerAudios[i].engineVolume = 0f;
                    racerAudios[i].engineSource.volume = 0f;
                }
            }

            // A fresh IndividualMatchResult with a fixed match_id replaces any earlier live
            // progress before InitializeLiveData; the quick-race routine does not do this.
            myLiveProgress = new IndividualMatchResult();
            myLiveProgress.match_id = "TRAINING_HOTLAP";

            InitializeLiveData();

            // Refresh the leaderboard
            if (leaderboardManager != null && leaderboardManager.gameObject.activeInHierarchy)
            {
                leaderboardManager.RefreshLeaderboard();
            }


            Debug.Log("✅ [Practice] Setup Complete. Bots spawned from 0, Player spawned last.");
        }
        /// <summary>
        /// Returns "male" when the bundle name contains any of the five listed substrings and
        /// "female" otherwise. The match is case-sensitive, and a null bundleName throws on
        /// Contains.
        /// </summary>
        private string GetGenderByBundleName(string bundleName)
        {
            string[] maleBundles = { "carlos_lopez", "charles_martin", "lando_white", "lewis_king", "max_baker" };
            foreach (var m in maleBundles) if (bundleName.Contains(m)) return "male";
            return "female";
        }
        #endregion
    }
}
