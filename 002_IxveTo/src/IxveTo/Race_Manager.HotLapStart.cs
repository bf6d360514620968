/*
 * Sets up an offline quick-race hot-lap session on this device: it registers the match start with
 * the backend, resets race state, spawns a device-dependent number of AI bots from shuffled car
 * and name lists, and then spawns the local player's car on the next grid slot. Every car is kept
 * inactive while it is configured and textured, has its Photon components stripped, and is added
 * to the shared positions and sortedPositions lists that the leaderboard reads. isSetupComplete is
 * false while the coroutine runs and becomes true only after both spawn phases finish. The two
 * helpers support the bot phase: one shuffles the bot lists and the other maps a driver name to a
 * texture bundle.
 */
using IxveTo;
using Photon.Pun;
using System;
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Coroutine that yields on every spawn, texture load and stagger delay, so it must be run
        /// through StartCoroutine. If the local player's participant data is missing it stops early
        /// with yield break, and isSetupComplete then stays false.
        /// </summary>
        IEnumerator StartGameQuickRaceHotLap()
        {
            
           // ✅ START Timer in DB - Register the match start in backend
           
             if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial || 
             GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
            {
                // The start-match call is not yielded on, so spawning goes ahead without waiting
                // for the backend request to finish.
                var matchId = GameSessionManager.Instance.matchID;
                string player_id = GameSessionManager.Instance.userID;
                if (StartMatchAPI.Instance != null)
                {
                    StartMatchAPI.Instance.APIforStartMatch(matchId, player_id);
                }
            }
            // isSetupComplete is cleared here and set back to true only at the end of a successful
            // run.
            Show_StartUI();
            isSetupComplete = false;
            Debug.Log("🚀 [QuickRace] Starting Hot Lap Mode (Online + Bots)...");

            // --- 1. PREPARE BOT DATA LISTS ---
            // Define Car Assets
            List<string> botCarList = ShouldUseDefaultFreeModeAssets()
                ? new List<string> { "F1-75-V 0.1" }
                : new List<string> { "F10-V 0.1", "F10-V 0.2", "F10-V 0.3", "F10-V 0.4", "F10-V 0.5", "F1-75-V 0.1", "F1-75-V 0.2", "F1-75-V 0.3", "F1-75-V 0.4", "F1-75-V 0.5", "F14 T-V 0.1", "F14 T-V 0.2", "F14 T-V 0.3", "F14 T-V 0.4", "F14 T-V 0.5", "F248-V 0.1", "F248-V 0.2", "F248-V 0.3", "F248-V 0.4", "F248-V 0.5" };

            // Define Texture (Driver) Assets
            List<string> botTextureList = ShouldUseDefaultFreeModeAssets()
                ? new List<string> { "F1-75-V 0.1", "F1-75-V 0.2", "F1-75-V 0.3", "F1-75-V 0.4", "F1-75-V 0.5" }
                : new List<string> { "Carlos Lopez", "Carlos Lopez" };
            // Define Display Names (Return to Original Stock Names)
            List<string> botDisplayNames = new List<string> {
                "Max Verstappen", "Sergio Perez", "Lewis Hamilton", "George Russell",
                "Charles Leclerc", "Carlos Sainz", "Lando Norris", "Oscar Piastri",
                "Fernando Alonso", "Lance Stroll", "Pierre Gasly", "Esteban Ocon",
                "Alex Albon", "Logan Sargeant", "Yuki Tsunoda", "Daniel Ricciardo",
                "Valtteri Bottas", "Zhou Guanyu", "Kevin Magnussen", "Nico Hulkenberg"
            };

            // Shuffle the lists to ensure every race has a different mix of cars and names
            ShuffleList(botCarList);
            // The car and name lists are shuffled once, and the loop then walks them with i %
            // Count, so names stay distinct while there are no more bots than names. Driver
            // textures are not shuffled here; each bot gets a random pick, so two bots can share a
            // skin.
            ShuffleList(botDisplayNames);
            // Note: Driver skins are picked at random inside the loop

            // 2. CLEANUP
            startCutscene = false;
            AudioListener.volume = 1f;
            // The same timeScale field is also pushed to the start counter below, so the race
            // clock and the countdown run at one speed.
            Time.timeScale = timeScale;

            if (startUI) startUI.SetActive(false);
            if (raceUI) raceUI.SetActive(false);
            if (mobileControls) mobileControls.SetActive(false);

            if (FindFirstObjectByType<Start_Counter>())
                FindFirstObjectByType<Start_Counter>().timeScale = timeScale;

            // Clear Collections
            positions.Clear();
            sortedPositions.Clear();
            // These collections are cleared so that running setup a second time does not keep
            // racers or view mappings from an earlier race.
            registeredViewIDs.Clear();
            viewIdToCarPos.Clear();
            spawnedBots.Clear();

            // Cached race asset bundles are dropped before any car is spawned, so this race's
            // textures load fresh.
            GameSessionManager.Instance.ClearRaceAssetBundleCache();

            // 3. GET PLAYER DATA (Local Only)
            string myID = GameSessionManager.Instance.userID;
            // If any link in the chain is null, or no participant matches the user ID, the result
            // is null and setup aborts below.
            var myData = GameData.Instance.getParticipantDetails?.data?.participants?.Find(x => x.player_id == myID);

            if (myData == null)
            {
                Debug.LogError("❌ [QuickRace] No API Data found for Player! Aborting.");
                yield break;
            }

            string rawCarName = myData.selected_car.car_name;
            string driverName = myData.driver.driver_name;
            string driverBundle = myData.driver.bundle_name;

            // ✅ Remove Player's Car AND Player's Driver from the Bot Lists
            if (botCarList.Contains(rawCarName) && botCarList.Count > 1) botCarList.Remove(rawCarName);
            // The player's car is removed from the bot list only while more than one car remains,
            // so i % botCarList.Count never divides by zero. List Remove drops only the first
            // matching entry.
            if (botTextureList.Contains(driverName)) botTextureList.Remove(driverName);
            
            // The bundle name is normalised to lower case with underscores, so "Some Driver"
            // becomes "some_driver".
            string myDriverBundle = driverBundle.ToLower().Replace(" ", "_");
            string myPlayerName = !string.IsNullOrEmpty(myData.player_name) ? myData.player_name : "George";
            // The bot count comes from the device-quality advisor, so weaker devices can race
            // against fewer bots.
            int botsToSpawn = DeviceQualityAdvisor.GetRaceBotCount();

            Debug.Log($"[QuickRace] Spawning {botsToSpawn} Bots at the front...");

            // --- 4. SPAWN LOOP (BOTS FIRST) ---
            for (int i = 0; i < botsToSpawn; i++)
            {
                // Calculate Spawn Point
                int spawnIndex = i % spawnPositions.Length;
                // Spawn slots wrap around the grid. With 6 spawn points, bot 7 uses slot 7 % 6 =
                // 1.
                Transform spot = spawnPositions[spawnIndex];
                Vector3 botPos = spot.position;
                Quaternion botRot = spot.rotation;

                // Simple Row-Offset: if index beyond available points, move backwards
                if (i >= spawnPositions.Length)
                {
                    // Any bot past the first pass of the grid is pushed 8 units back along its
                    // slot's forward axis. In the example above, bot 7 sits 8 units behind slot 1.
                    botPos -= spot.forward * 8f;
                }

                // Random Selection (Cycles through the shuffled lists)
                string selectedBotCar = botCarList[i % botCarList.Count];
                // Cars and names cycle through the shuffled lists. With 20 cars and 5 bots, the
                // bots take the first 5 shuffled cars.
                string selectedDisplayName = botDisplayNames[i % botDisplayNames.Count];
                string selectedTextureName = botTextureList[UnityEngine.Random.Range(0, botTextureList.Count)]; // Random driver skin per bot

                GameObject botObj = null;

                // Determine Model Name
                string modelName = "";
                // The model name is found by substring, checked in order, and the first match
                // wins. A car matching none of the four patterns keeps an empty model name.
                if (selectedBotCar.Contains("F10")) modelName = "F10";
                else if (selectedBotCar.Contains("F1-75")) modelName = "F1-75";
                else if (selectedBotCar.Contains("F14 T")) modelName = "F14 T";
                else if (selectedBotCar.Contains("F248")) modelName = "F248";

                // Spawn with isBot = true
                yield return SpawnCarForTimeTrial(selectedBotCar, modelName, botPos, botRot, (obj) => botObj = obj, true);

                // If a spawn returns null, that bot is skipped entirely: it is not registered,
                // gets no textures and has no stagger delay. RacerIDs still come from i, so the
                // IDs can have gaps.
                if (botObj != null)
                {
                    // The bot stays inactive until its textures are applied and is activated just
                    // before it is added to spawnedBots.
                    botObj.SetActive(false);
                    botObj.tag = "Racer";

                    // Disable User Cameras and Damage for Bots
                    botObj.GetComponent<CarDamage>().enabled = false;
                    botObj.GetComponent<CameraSwitch>().enabled = false;
                    
                    Transform icon = null;
                    Transform[] allTransforms = botObj.GetComponentsInChildren<Transform>(true);
                    // The true argument lets the search also find inactive children, so the icon
                    // is found even though the bot is currently inactive.
                    foreach (var t in allTransforms) if (t.name == "MinimapIcon") { icon = t; break; }
                    
                    if (icon != null)
                    {
                        var sprite = icon.GetComponent<SpriteRenderer>();
                        if (sprite != null) sprite.color = botColor;
                        RaiseMinimapIconAboveRoad(icon);
                    }

                    // With the Photon components removed, the bot is a purely local object and is
                    // not synchronised over the network.
                    RemovePhotonComponents(botObj);
                    botObj.name = $"Bot_{i}";

                    // --- REGISTER BOT ---
                    Car_Position botCarPos = botObj.GetComponent<Car_Position>();
                    Car_AI botAI = botObj.GetComponent<Car_AI>();

                    // Bots get IDs from i + 1 so that ID 0 is left for the player. The matching
                    // Racer_Position gets UserID "BOT_i" and the same ID.
                    if (botCarPos != null)
                    {
                        // Logic Data
                        botCarPos.RacerID = i + 1; // Bot IDs start from 1
                        botCarPos.RacerName = selectedDisplayName;
                        botCarPos.isBot = true;
                        if(botCarPos.playerName) botCarPos.playerName.text = selectedDisplayName;

                        // UI List Data
                        var botRacerPos = new Racer_Position { ID = i + 1, Name = selectedDisplayName, Position = 0, isBot = true, UserID = $"BOT_{i}" };

                        // Checkpoints
                        Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();
                        // The bot's first target is the checkpoint at index 1. When there are
                        // fewer than two checkpoints, nextCheckpoint is left unchanged.
                        if (cm != null && cm.checkpoints.Count > 1) botCarPos.nextCheckpoint = cm.checkpoints[1];

                        // The same Racer_Position instance goes into both lists, so sorting
                        // sortedPositions reorders shared references rather than copies.
                        positions.Add(botRacerPos);
                        sortedPositions.Add(botRacerPos);
                    }

                    // Pathing
                    if (botAI != null)
                    {
                        // Bots are spread over three paths in turn: bots 0, 1, 2 and 3 get Path_1,
                        // Path_2, Path_3 and Path_1.
                        int pIdx = (i % 3) + 1;
                        botAI.pathName = "Path_" + pIdx;
                        botAI.enabled = true;
                    }

                    // Load Bot Texture
                    string selectedBotDriverBundle = GetBundleFromDriverName(selectedTextureName);
                    // The bot's gender is looked up from the bundle name, and the texture loader
                    // then uses it along with the bundle.
                    string botGender = GetGenderByBundleName(selectedBotDriverBundle);
                    // In asset-bundle mode textures come from the loaded bundles; otherwise they
                    // come from Resources. Both paths are yielded on, so the bot is fully textured
                    // before it is activated.
                    if (GameSessionManager.Instance.isAssetBundleMode)
                    {
                        yield return StartCoroutine(LoadAndApplyCarTexture(botObj, selectedBotCar, true));
                        yield return StartCoroutine(LoadAndApplyDriverTexture(botObj, selectedTextureName, botGender, true));
                    }
                    else
                    {
                        yield return StartCoroutine(ApplyCarTextureFromResources(botObj, selectedBotCar, true));
                        yield return StartCoroutine(ApplyDriverTextureFromResources(botObj, selectedTextureName, selectedBotDriverBundle, botGender, true));
                    }
                    botObj.SetActive(true);
                    spawnedBots.Add(botObj);
                    // A realtime wait is used, so the stagger between bot spawns is not affected
                    // by Time.timeScale.
                    yield return new WaitForSecondsRealtime(DeviceQualityAdvisor.GetBotSpawnStaggerSeconds());
                }
            }

            // --- 5. SPAWN LOOP (PLAYER LAST) ---
            int playerSpawnIndex = botsToSpawn % spawnPositions.Length;
            // The player takes the slot after the last bot. With 6 points and 4 bots that is slot
            // 4; with 6 bots it is slot 0, moved 8 units back.
            Transform playerSpawnSpot = spawnPositions[playerSpawnIndex];
            Vector3 playerSpawnPos = playerSpawnSpot.position;
            if (botsToSpawn >= spawnPositions.Length)
            {
                playerSpawnPos -= playerSpawnSpot.forward * 8f;
            }

            GameObject playerCar = null;
            
            // The player's model name comes straight from the API's bundle name rather than from
            // the substring matching used for bots.
            string modelToUse = myData.selected_car.bundle_name;

            yield return SpawnCarForTimeTrial(rawCarName, modelToUse, playerSpawnPos, playerSpawnSpot.rotation, (obj) => playerCar = obj, false);

            if (playerCar != null)
            {
                playerCar.SetActive(false);
                WrongWay_Manager wwManager = FindFirstObjectByType<WrongWay_Manager>();
                // The wrong-way system is initialised while the player car is still inactive.
                if (wwManager != null) wwManager.InitializeSystem();

                RemovePhotonComponents(playerCar);
                // Old listeners are removed first so that repeated setups do not stack respawn
                // handlers. The lambda captures this run's playerCar.
                respawnButton.onClick.RemoveAllListeners();
                respawnButton.onClick.AddListener(() =>
                {
                    playerCar.GetComponent<Car_Position>().RespawnCar(true);
                });
                playerCar.name = "PlayerCar";
                // AI steering is turned off so that only the player's controller drives this car,
                // and the controller starts with Clutch set.
                if (playerCar.GetComponent<Car_AI>()) playerCar.GetComponent<Car_AI>().enabled = false;

                EasyCarController carControl = playerCar.GetComponent<EasyCarController>();
                if (carControl != null) { carControl.enabled = true; carControl.Clutch = true; }

                Transform icon = null;
                Transform[] allTransforms = playerCar.GetComponentsInChildren<Transform>(true);
                foreach (var t in allTransforms) if (t.name == "MinimapIcon") { icon = t; break; }
                if (icon != null)
                {
                    var sprite = icon.GetComponent<SpriteRenderer>();
                    // Unlike bots, which all share botColor, the player's minimap colour depends
                    // on the spawn slot index.
                    if (sprite != null) sprite.color = GetPlayerColor(playerSpawnIndex);
                    RaiseMinimapIconAboveRoad(icon);
                }

                if (GameSessionManager.Instance.isAssetBundleMode)
                {
                    yield return StartCoroutine(LoadAndApplyCarTexture(playerCar, rawCarName, false));
                    yield return StartCoroutine(LoadAndApplyDriverTexture(playerCar, driverName, myData.driver.gender, false));
                }
                else
                {
                    yield return StartCoroutine(ApplyCarTextureFromResources(playerCar, rawCarName, false));
                    yield return StartCoroutine(ApplyDriverTextureFromResources(playerCar, driverName, myDriverBundle, myData.driver.gender, false));
                }

                playerCar.SetActive(true);

                Car_Position cp = playerCar.GetComponent<Car_Position>();
                if (cp != null)
                {
                    cp.displayPosition = true;
                    // ID 0 is the player's, because bot IDs start at 1.
                    cp.RacerID = 0;
                    cp.RacerName = myPlayerName;
                    cp.userID = GameSessionManager.Instance.userID;

                    if (cp.playerName) cp.playerName.text = myPlayerName;
                    // Lap, checkpoint and spawnpoint counters are reset so that progress starts
                    // from zero.
                    cp.currentLap = 0; cp.currentCheckpoint = 0; cp.currentSpawnpoint = 0;

                    playerPosition = cp;
                    playerCurrentBestTime = playerCar.GetComponent<BestCurrent_Time>();
                    playerName = cp.RacerName;

                    // carPositions holds only the player's Car_Position; bots are tracked through
                    // positions, sortedPositions and spawnedBots.
                    carPositions = new Car_Position[1]; carPositions[0] = cp;

                    var playerPos = new Racer_Position { ID = 0, Name = cp.RacerName, Position = 0, UserID = myID, isBot = false };
                    Checkpoint_Manager cm = FindFirstObjectByType<Checkpoint_Manager>();
                    if (cm != null && cm.checkpoints.Count > 1) cp.nextCheckpoint = cm.checkpoints[1];

                    // The player's entry is added after all bots, so it is the last item in both
                    // lists until they are sorted.
                    positions.Add(playerPos); sortedPositions.Add(playerPos);
                }

                RewireLocalPlayer(playerCar);
                // Input stays disabled after rewiring; this method never re-enables it.
                if (FindFirstObjectByType<InputSystem>()) FindFirstObjectByType<InputSystem>().canControl = false;
            }

            // Setup is marked complete only here, once the bot phase and the player phase have
            // both finished.
            isSetupComplete = true;
            EnableSkipButtonIfEligible();

            // Engine audio is silenced on every EasyCarAudio in the scene, bots included, by
            // zeroing both the stored volume and the audio source.
            racerAudios = FindObjectsByType<EasyCarAudio>(FindObjectsSortMode.None);
            if (racerAudios != null)
            {
                for (int j = 0; j < racerAudios.Length; j++)
                {
                    racerAudios[j].engineVolume = 0f;
                    racerAudios[j].engineSource.volume = 0f;
                }
            }

            // --- 7. SETUP LIVE MATCH DATA ---
            myLiveProgress = new IndividualMatchResult();
            // Live progress is created fresh for each race, keyed to the current match ID.
            myLiveProgress.match_id = GameSessionManager.Instance.matchID;
            InitializeLiveData();

            // --- 8. FORCE INITIAL LEADERBOARD UPDATE ---
            if (leaderboardManager != null && leaderboardManager.gameObject.activeInHierarchy)
            {
                // The leaderboard is refreshed only if its object is active in the hierarchy, so a
                // hidden leaderboard is not updated here.
                leaderboardManager.RefreshLeaderboard();
            }

            Debug.Log("✅ [QuickRace] Setup Complete. Bots spawned from 0, Player spawned last.");
        }

        // =========================================================
        //  HELPER: Map Driver Name -> Bundle Name (For Bot Texture)
        // =========================================================
        string GetBundleFromDriverName(string driverName)
        {
            // A null or empty name returns a fixed default bundle, so the lookup and ToLower below
            // never run on a missing value.
            if (string.IsNullOrEmpty(driverName)) return "carlos_lopez";

            // Dictionary matching the DriverData from your API/JSON
            Dictionary<string, string> nameToBundle = new Dictionary<string, string>()
            {
                { "Carlos Lopez", "carlos_lopez" }, { "Esteban Garcia", "carlos_lopez" }, { "Fernando Martinez", "carlos_lopez" }, { "George Brown", "carlos_lopez" }, { "Oscar Reed", "carlos_lopez" },
                { "Charles Martin", "charles_martin" }, { "Lance Clark", "charles_martin" }, { "Pierre Dubois", "charles_martin" }, { "Valtteri Niemi", "charles_martin" }, { "Yuki Sato", "charles_martin" },
                { "Chloe Martin", "danica_reynolds" }, { "Danica Reynolds", "danica_reynolds" }, { "Katherine Walker", "danica_reynolds" }, { "Pippa Collins", "danica_reynolds" }, { "Sophia Keller", "danica_reynolds" },
                { "Bruna Fernandes", "jessica_turner" }, { "Jamie Wilson", "jessica_turner" }, { "Jessica Turner", "jessica_turner" }, { "Lena Schneider", "jessica_turner" }, { "Nerea Navarro", "jessica_turner" },
                { "Jenson Taylor", "lando_white" }, { "Lando White", "lando_white" }, { "Mark Hall", "lando_white" }, { "Nico Meyer", "lando_white" }, { "Sebastian Weber", "lando_white" },
                { "Daniel Lee", "lewis_king" }, { "James Scott", "lewis_king" }, { "Juan Manuel Cruz", "lewis_king" }, { "Lewis King", "lewis_king" }, { "Niki Wolf", "lewis_king" },
                { "Abbi Harrison", "lella_ricci" }, { "Divina Moretti", "lella_ricci" }, { "Lella Ricci", "lella_ricci" }, { "Marta Santos", "lella_ricci" }, { "Susie Bennett", "lella_ricci" },
                { "Alain Roy", "max_baker" }, { "Jackie Young", "max_baker" }, { "Max Baker", "max_baker" }, { "Romain Petit", "max_baker" }, { "Rubens Costa", "max_baker" },
                { "Alice Thompson", "michele_durand" }, { "Ana Rodriguez", "michele_durand" }, { "Megan Anderson", "michele_durand" }, { "Michele Durand", "michele_durand" }, { "Sarah Mitchell", "michele_durand" }
            };

            // Several display names share one bundle, so different drivers can reuse the same
            // texture set.
            if (nameToBundle.TryGetValue(driverName, out string bundle)) return bundle;
            // Names not in the table fall back to being lower-cased with underscores, so "Some
            // Driver" becomes "some_driver".
            return driverName.ToLower().Replace(" ", "_"); // Fallback
        }

        // =========================================================
        //  HELPER: List Shuffler (For Randomization)
        // =========================================================
        void ShuffleList<T>(List<T> list)
        {
            // Fisher–Yates shuffle, done in place. Lists of zero or one item are left unchanged.
            int n = list.Count;
            while (n > 1)
            {
                n--;
                // Random.Range with int arguments excludes the maximum, so k falls in 0..n, and
                // the swap may leave an item where it is. For example, at n = 2, k is 0, 1 or 2.
                int k = UnityEngine.Random.Range(0, n + 1);
                T value = list[k];
                list[k] = list[n];
                list[n] = value;
            }
        }

        /// <summary>
        /// Starts the multiplayer coroutine on this component, so it stops if this component is
        /// disabled or destroyed.
        /// </summary>
        public void StartMultiplayerGameCutscene() => StartCoroutine(StartGameMultiplayer());
    } // End of Race_Manager class
} // End of Namespace
