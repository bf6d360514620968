/*
 * Ends a training hot-lap run, reports free-play results to a web API, and reacts to Photon room
 * events for the race. EndTrainingHotLap refreshes each entry in positions from the scene's
 * Car_Position objects, sorts finishers by time ahead of unfinished racers by distance score, and
 * rebuilds the result rows. SendFreePlayResultUpdateIfNeeded gathers IDs with PlayerPrefs
 * fallbacks, takes a best lap from GetBestFreePlayLapSeconds and sends lap totals once per flag
 * reset. The Photon callbacks take over host duties and bots on master switch, update results and
 * notifications when racers leave or rejoin, and start reconnect, retry or timeout coroutines
 * after a disconnect.
 */
using IxveTo;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Photon.Pun;
using ExitGames.Client.Photon;
using Photon.Realtime;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Treats rank 0 or below as a DNF for the racer with ID 0 and any positive rank as a
        /// finish. Runs in four steps: refresh every racer from its car, fix the player's state,
        /// sort, then build the training result rows under winnerUI.
        /// </summary>
        public void EndTrainingHotLap(int rank)
        {
            Debug.Log("EndTrainingHotLap : " + rank);
            // ป้องกันการจบซ้ำ
            if (trainingRaceEnded) return;
            // The flag is set before any work, so a second call made while the results are being
            // built returns at once.
            trainingRaceEnded = true;
            // 🆕 1️⃣ FORCE UPDATE ตำแหน่ง/เวลา ของทุกคนก่อน (ให้เวลาที่แสดงตรงกับจริง)
            Checkpoint_Manager cpManager = FindFirstObjectByType<Checkpoint_Manager>();

            // Each racer entry gets a linear search over all cars, so the cost grows with racers
            // times cars.
            foreach (var r in positions)
            {
                Car_Position carPos = null;
                // Inactive objects are included, so a disabled car is still matched by its
                // RacerID.
                foreach (var c in GameObject.FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                {
                    if (c.RacerID == r.ID)
                    {
                        carPos = c;
                        break;
                    }
                }

                // A racer with no matching car keeps the time and Position it already had.
                if (carPos != null)
                {
                    // ดึงเวลาจริง ถ้ารถคันนั้นจบไปแล้ว
                    if (carPos.networkFinishTime > 0 && !r.matchCompleted)
                    {
                        // A positive networkFinishTime marks the car as finished. It is copied
                        // only while the racer is not yet completed, so an earlier recorded time
                        // is not overwritten.
                        r.matchCompleted = true;
                        r.CurrentTime = carPos.networkFinishTime;
                    }

                    // ถ้ายังไม่จบ ให้คำนวณระยะวิ่งแบบ Real-time
                    if (!r.matchCompleted && cpManager != null && cpManager.checkpoints.Count > 0)
                    {
                        // --- ใช้สูตรเดียวกับ GetFinalCarPosition ---
                        int lap = carPos.currentLap;
                        // Distance score: lap 2, checkpoint 3 and progress 0.5 give 200000 + 3000
                        // + 50 = 203050, and a higher score means further along. The lap weight
                        // stays ahead of the checkpoint weight only while checkpoints times 1000
                        // plus progress stays under 100000.
                        int cp = carPos.currentCheckpoint;
                        float progress = 0;

                        // The bound check keeps the checkpoints index in range. With no next
                        // checkpoint, progress stays 0 and only lap and checkpoint count.
                        if (carPos.nextCheckpoint != null && cp < cpManager.checkpoints.Count)
                        {
                            Transform start = cpManager.checkpoints[cp];
                            Transform end = carPos.nextCheckpoint;
                            progress = GetProgressInSegment(carPos.transform.position, start.position, end.position);
                        }

                        float rawScore = (lap * 100000f) + (cp * 1000f) + (progress * 100f);
                        r.Position = rawScore;
                    }
                }
            }

            // 2️⃣ ตรวจสอบ Player (ID 0)
            Racer_Position player = positions.Find(x => x.ID == 0);
            // Without an entry for ID 0, only the other racers are sorted and shown.
            if (player != null)
            {
                // A finish overrides whatever the refresh loop set and uses this manager's
                // currentTime as the player's final time.
                if (rank > 0) // จบแพ้ชนะ
                {
                    player.matchCompleted = true;
                    player.CurrentTime = currentTime;
                }
                else // DNF
                {
                    // Marks the player unfinished for the sort that follows. That sort puts
                    // completed racers first by ascending time, then unfinished ones by descending
                    // Position; their time key is 0, so distance alone orders them.
                    player.matchCompleted = false;
                }
            }

            // 3️⃣ Sorting (ใช้ Logic เหมือน GetRanking)
            sortedPositions = positions
                .OrderByDescending(p => p.matchCompleted)
                .ThenBy(p => p.matchCompleted ? p.CurrentTime : 0)
                .ThenByDescending(p => p.Position)
                .ToList();

            // 4️⃣ แสดง UI
            if (winnerUI != null)
            {
                // Pause-menu popups are closed so they do not stay open over the results.
                winnerUI.SetActive(true);
                CloseActivePauseMenuPopups();

                // --- รีเซ็ต UI ให้เป็นรูปแบบ Training ---
                Start_Finish_UI startFinishUI = winnerUI.GetComponent<Start_Finish_UI>();

                // Host Restart/Exit Button (อาจไม่มีใน Training แต่ Active ไว้ก่อน)
                if (startFinishUI.exitButton) startFinishUI.exitButton.SetActive(true);

                if (startFinishUI)
                {
                    // congratsPopup is hidden here because training results use only the finish
                    // menu.
                    startFinishUI.finishRaceMenu.SetActive(true);

                    // Training ไม่มี Congrats popup แบบ Multiplayer
                    congratsPopup.SetActive(false);

                    // เคลียร์รายการเก่าทิ้งก่อน
                    foreach (Transform content in startFinishUI.contentParent)
                    {
                        // Destroy is deferred to the end of the frame, so looping over the
                        // children while destroying them skips none, but the old rows still exist
                        // until the frame ends.
                        Destroy(content.gameObject);
                    }

                    // --- Game Status / Header ---
                    if (winnerUIHeader)
                    {
                        var resultGameStatusHeaderText = winnerUIHeader.GetComponent<TextMeshProUGUI>();
                        // Only an exact rank of 0 shows the time-over header, so a negative rank,
                        // though still a DNF above, falls through to the placement header.
                        if (rank == 0) // จบเพราะหมดเวลา (DNF)
                        {
                            Debug.Log("EndTrainingHotLap1100:" + rank);
                            resultGameStatusHeaderText.text =
                            LocalizationManager.Instance.GetText("GameScreen_TimeOverFailedText");
                        }
                        else // จบตามปกติ
                        {
                            // FindIndex gives -1 when ID 0 is absent, which makes playerPos 0. A
                            // player at index 2 gets playerPos 3 and the suffix "rd".
                            int playerPos = sortedPositions.FindIndex(x => x.ID == 0) + 1;
                            if (playerPos == 1)
                            {
                                Debug.Log("EndTrainingHotLap111 :" + playerPos);
                                resultGameStatusHeaderText.text =
                                LocalizationManager.Instance.GetText("GameScreen_MatchFinalVictoryText");
                            }
                            else
                            {
                                Debug.Log("EndTrainingHotLap1112:" + playerPos);
                                resultGameStatusHeaderText.text =
                                LocalizationManager.Instance.GetFormattedText("GameScreen_MatchFinishedPlaceText", playerPos, GetOrdinal(playerPos));
                            }
                        }
                    }

                    // --- Loop สร้างแถว ---
                    for (int i = 0; i < sortedPositions.Count; i++)
                    {
                        Racer_Position racer = sortedPositions[i];
                        // Row numbers are 1-based and follow sortedPositions order, so unfinished
                        // racers are numbered after every finisher.
                        int displayPosition = i + 1;

                        // ใช้ Prefab แถวของ Training
                        GameObject rowObj = Instantiate(startFinishUI.trainingrowPrefab, startFinishUI.contentParent);
                        WinnerboardRowUI row = rowObj.GetComponent<WinnerboardRowUI>();
                        // ✅ ปิดปุ่ม Menu เฉพาะในหน้า Training UI
                        // (Multiplayer/HotLap เป็นคนละหน้า จะไม่โดนกระทบ)
                        if (row != null && row.menuBtn != null)
                        {
                            // The menu button exists on the shared row component, but it is hidden
                            // in every training row.
                            row.menuBtn.gameObject.SetActive(false);
                        }

                        if (row)
                        {
                            // 1. Position
                            if (row.posText) row.posText.text = displayPosition.ToString();

                            // 2. Name
                            if (row.nameText) row.nameText.text = racer.Name;

                            // 3. Time (Race Time)
                            if (row.timeText)
                            {
                                if (racer.matchCompleted)
                                {
                                    // Example: 83.456 s gives TotalMinutes 1.39 → "01", Seconds 23
                                    // and 456 ms / 10 = 45, so "01:23.45". Minutes come from
                                    // TotalMinutes and do not wrap at an hour; hundredths are
                                    // truncated, not rounded.
                                    TimeSpan span = TimeSpan.FromSeconds(racer.CurrentTime);
                                    row.timeText.text = string.Format("{0:00}:{1:00}.{2:00}", (int)span.TotalMinutes, span.Seconds, span.Milliseconds / 10);
                                }
                                else
                                {
                                    // Unfinished racers show a placeholder, since their
                                    // CurrentTime is not a final time.
                                    row.timeText.text = "--:--:--";
                                }
                            }

                            // --- 4. Status (Hot Lap) ---
                            if (row.statusText)
                            {
                                if (racer.matchCompleted)
                                {
                                    row.statusText.text = LocalizationManager.Instance.GetText("GameScreen_MatchFinishedHotlap");
                                }
                                else
                                {
                                    row.statusText.text = LocalizationManager.Instance.GetText("GameScreen_MatchDNFHotlap");
                                }
                            }

                            // --- 5. Highlight Me ---
                            if (row.highlightImg)
                            {
                                // Only the row for ID 0 is highlighted.
                                row.highlightImg.SetActive(racer.ID == 0);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For positive numbers it returns only the suffix, but for 0 or below it returns the
        /// number itself as text. Examples: 11 → "th", 112 → "th" (112 % 100 is 12), 21 → "st", 102
        /// → "nd".
        /// </summary>
        private string GetOrdinal(int num)
        {
            if (num <= 0) return num.ToString();
            switch (num % 100)
            {
                case 11: case 12: case 13: return "th";
            }
            switch (num % 10)
            {
                case 1: return "st";
                case 2: return "nd";
                case 3: return "rd";
                default: return "th";
            }
        }

        /// <summary>
        /// Sends the free-play result once per freePlayResultUpdateSent reset, and only in the four
        /// training and quick-race modes. The game ID, user ID and a positive best lap are all
        /// required, and any missing value returns early with a warning.
        /// </summary>
        private void SendFreePlayResultUpdateIfNeeded()
        {
            // The flag is set only just before sending, so every early return below leaves it
            // clear and a later call can try again.
            if (freePlayResultUpdateSent)
                return;

            if (GameSessionManager.Instance == null)
                return;

            GameMode mode = GameSessionManager.Instance.currentGameMode;

            bool isFreePlayMode =
                mode == GameMode.Training_TimeTrial ||
                mode == GameMode.Training_HotLap ||
                mode == GameMode.QuickRace_TimeTrial ||
                mode == GameMode.QuickRace_HotLap;

            if (!isFreePlayMode)
                return;

            string freePlayGameID = GameSessionManager.Instance.freePlayGameID;

            if (string.IsNullOrWhiteSpace(freePlayGameID))
            {
                // The session value takes precedence, and PlayerPrefs is only read when the
                // session value is null, empty or whitespace.
                freePlayGameID = PlayerPrefs.GetString("free_play_game_id", "");
            }

            if (string.IsNullOrWhiteSpace(freePlayGameID))
            {
                Debug.LogWarning("[FreePlayResult] Skipped update: freePlayGameID is missing.");
                return;
            }

            string userID = GameSessionManager.Instance.userID;

            if (string.IsNullOrWhiteSpace(userID))
            {
                // Same fallback as the game ID: the session value first, then the stored
                // "user_id".
                userID = PlayerPrefs.GetString("user_id", "");
            }

            if (string.IsNullOrWhiteSpace(userID))
            {
                Debug.LogWarning("[FreePlayResult] Skipped update: userID is missing.");
                return;
            }

            // A result of 0 or below, for example a currentTime fallback of 0, stops the update
            // below.
            float bestLapSeconds = GetBestFreePlayLapSeconds();

            if (bestLapSeconds <= 0f)
            {
                Debug.LogWarning("[FreePlayResult] Skipped update: best lap is not available.");
                return;
            }

            FreePlayUpdateResultAPI freePlayApi = FreePlayUpdateResultAPI.Instance;
            if (freePlayApi == null)
            {
                // If no API instance exists, a new GameObject with the component is created.
                GameObject apiObject = new GameObject("FreePlayUpdateResultAPI");
                freePlayApi = apiObject.AddComponent<FreePlayUpdateResultAPI>();
            }

            // The flag is set before the request, and neither callback clears it, so a failed
            // update is not sent again by this method.
            freePlayResultUpdateSent = true;

            // ==========================================
            // ✅ แกะ Lap Detail (รองรับทั้ง HotLap และ TimeTrial)
            // ==========================================
            List<FreePlayLapData> lapDataList = new List<FreePlayLapData>();

            // Only laps with status "Completed" are sent; a missing progress or lap list sends none.
            foreach (var ld in myLiveProgress?.lap_details ?? Enumerable.Empty<LapDetail>())
            {
                // The status comparison is exact and case-sensitive.
                if (ld.Status == "Completed")
                {
                    lapDataList.Add(new FreePlayLapData
                    {
                        lap = ld.lap_number, // ใช้ lap_number
                        time = ld.time_ms
                    });
                }
            }

            // ==========================================
            // ✅ คำนวณเวลารวม (Total Time) และ เวลาเฉลี่ย (Avg Lap) ในเครื่อง
            // ==========================================
            float calculatedTotalTime = 0f;
            float calculatedAvgLapTime = 0f;

            // The total and average stay in the unit of time_ms. Laps of 60000 and 62000 give a
            // total of 122000 and an average of 61000.
            if (lapDataList.Count > 0)
            {
                float sum = 0f;
                foreach (var lap in lapDataList) sum += lap.time;

                calculatedTotalTime = sum;
                calculatedAvgLapTime = sum / lapDataList.Count;
            }
            else
            {
                // กรณีไม่มีข้อมูลแยกรอบ ให้ยึดจาก total_time ที่รวมเสร็จแล้ว
                if (myLiveProgress != null && !string.IsNullOrEmpty(myLiveProgress.total_time) && long.TryParse(myLiveProgress.total_time, out long sdkTime))
                {
                    // Fallback when no completed laps exist: "125500" parses to 125.5. The average
                    // stays 0, and a string that fails to parse leaves the total at 0.
                    calculatedTotalTime = sdkTime / 1000f; // แปลงกลับเป็นวินาที
                }
            }

            // Both callbacks only log, so nothing here reacts to the outcome.
            freePlayApi.APIUpdateFreePlayResult(
                freePlayGameID,
                userID,
                calculatedTotalTime, // ✅ ยิงเวลารวม
                lapDataList,
                topSpeed,
                acceleration,
                bestLapSeconds,      // ✅ ยิง Best Lap
                calculatedAvgLapTime,// ✅ ยิง Avg Lap
                response =>
                {
                    Debug.Log("[FreePlayResult] Update success.");
                },
                error =>
                {
                    Debug.LogWarning("[FreePlayResult] Update failed: " + error);
                }
            );
        }

        /// <summary>
        /// Picks the first available value: a positive fastest_lap, then the smallest positive
        /// time_ms among completed, non-null laps, then currentTime. Laps of 61000, 0 and 59000
        /// give 59000.
        /// </summary>
        private float GetBestFreePlayLapSeconds()
        {
            if (myLiveProgress != null && myLiveProgress.fastest_lap > 0)
            {
                return myLiveProgress.fastest_lap;
            }

            if (myLiveProgress != null && myLiveProgress.lap_details != null)
            {
                float bestLap = 0f;

                foreach (LapDetail lap in myLiveProgress.lap_details)
                {
                    if (lap == null)
                        continue;

                    if (lap.Status != "Completed")
                        continue;

                    if (lap.time_ms <= 0)
                        continue;

                    // A bestLap of 0 means no candidate yet, so the first valid lap is always
                    // taken.
                    if (bestLap <= 0f || lap.time_ms < bestLap)
                    {
                        bestLap = lap.time_ms;
                    }
                }

                if (bestLap > 0f)
                {
                    return bestLap;
                }
            }

            // currentTime may be 0 here, which makes the caller skip the update.
            return currentTime;
        }

        /// <summary>
        /// Photon calls this on every client. It returns when the client is leaving, is not in a
        /// room, or the mode is not Multiplayer, and only the new master runs the rest: restore
        /// storage, repair the start time, rewire the timer, set the UI, take over bots and check
        /// the summary.
        /// </summary>
        public override void OnMasterClientSwitched(Player newMasterClient)
        {
            // [FIX] ป้องกัน Host ผีของรอบเก่าทำงาน
            // ถ้าตัวเองหลุดจาก Room หรือเพิ่งถูกโยนออกมา ให้ Abort Host Migration ทันที
            if (Photon.Pun.PhotonNetwork.NetworkClientState == Photon.Realtime.ClientState.Leaving || !Photon.Pun.PhotonNetwork.InRoom)
            {
                return;
            }
            if (GameSessionManager.Instance.currentGameMode != GameMode.Multiplayer)
            {
                return;
            }
            Debug.LogWarning($"[RaceManager] Host Changed! New Host: {newMasterClient.NickName}");

            // ✅ เช็คว่าเราเป็นหัวหน้าใหม่หรือไม่
            if (PhotonNetwork.LocalPlayer == newMasterClient)
            {
                Debug.Log("👑 I am the New Host!");

                // ==========================================================
                // 1. กู้คืนข้อมูลจาก Cloud (Restore Data)
                // ==========================================================
                UnityEngine.Debug.Log("[Host] Rebuilding Data from Cloud...");
                // Runs first, because the storage scan further down reads hostLiveStorage.
                RebuildHostStorageFromCloud();

                // ==========================================================
                // 2. [FIX TIMER MIGRATION] เชื่อม Event และ กู้คืน StartTime
                // ==========================================================

                // เช็คสถานะห้องเพื่อแยกแยะ Logic (Mid-Race vs Countdown)
                PreRaceState currentState = PreRaceState.None;
                if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("PreRaceState"))
                {
                    // StartingGrid or RaceLive is treated as an active race, which blocks a second
                    // countdown and decides the UI and bot physics below.
                    currentState = (PreRaceState)PhotonNetwork.CurrentRoom.CustomProperties["PreRaceState"];
                }

                // ถ้าสถานะเป็น StartingGrid หรือ RaceLive แสดงว่ารถถูกปล่อยตัว/กำลังแข่ง ห้ามรันนับถอยหลังซ้ำ
                bool isRaceActive = (currentState == PreRaceState.StartingGrid || currentState == PreRaceState.RaceLive);

                // เช็คว่ามีเวลาเริ่มต้นใน Property หรือไม่
                bool hasStartTime = PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime");

                // [NEW FIX] ✅ กรณี Host เปลี่ยนตอนแข่งอยู่ แต่ข้อมูลเวลาไม่ส่งตาม
                // ถ้าสถานะเริ่มแล้ว (raceStarted หรือ RaceLive) แต่ดันไม่มี MatchStartTime ติดมา
                if ((raceStarted || currentState == PreRaceState.RaceLive) && !hasStartTime)
                {
                    // A race counted as started with no MatchStartTime gets a new start at the
                    // current PhotonNetwork.Time, so elapsed time is measured from the migration.
                    Debug.LogWarning("⚠️ [Migration] Race is Live but MatchStartTime is MISSING. Fixing now...");

                    // สร้าง Time ใหม่ทันทีจากเวลาปัจจุบันของเครือข่าย
                    double fixTime = PhotonNetwork.Time;
                    ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable();
                    props.Add("MatchStartTime", fixTime);
                    // The room property is shared with every client in the room.
                    PhotonNetwork.CurrentRoom.SetCustomProperties(props);
                }
                else if (hasStartTime)
                {
                    // [Existing Logic] รับไม้ต่อตามปกติ
                    double recoveredTime = (double)PhotonNetwork.CurrentRoom.CustomProperties["MatchStartTime"];
                    // The recovered value is only logged; nothing here uses it further.
                    Debug.Log($"✅ [Migration] Recovered Start Time: {recoveredTime}");
                }

                // Removing the handler before adding it leaves one subscription even if this
                // client becomes master more than once. Removing a handler that is not attached
                // does nothing.
                if (MatchTimerManager.Instance != null)
                {
                    // ถอด Event เก่าก่อน (กันซ้ำ)
                    MatchTimerManager.Instance.OnMatchStarted -= HandleMatchTimerEnded_Host;
                    // ติด Event ใหม่
                    MatchTimerManager.Instance.OnMatchStarted += HandleMatchTimerEnded_Host;

                    // [CASE A] นาฬิกาหมดเวลาแล้ว (IsMatchStarted = true)
                    if (MatchTimerManager.Instance.IsMatchStarted)
                    {
                        // Timer has ended: do nothing if this client already began its grid flow,
                        // send the grid RPC to all if the room state shows an active race, or
                        // otherwise call the handler directly.
                        if (raceStarted || hasTriggeredStartingGrid)
                        {
                            Debug.Log($"[Host Migration] Timer ended, State is '{currentState}', but this client already triggered its own Starting Grid flow. Doing nothing.");
                        }
                        else if (isRaceActive)
                        {
                            Debug.LogWarning("[Host Migration] Missed StartingGrid RPC from old host. Re-triggering now.");
                            // RpcTarget.All includes this client, so the new master runs the grid
                            // flow too.
                            raceManagerPhotonView.RPC("Rpc_StartingGridFunctionCall", RpcTarget.All);
                        }
                        else
                        {
                            // อยู่ในช่วง Lobby หรือ ActingCount -> ยิง Grid ทีเดียวจบ
                            Debug.Log("[Host Migration] Timer ended & State is Lobby. Triggering Grid now.");
                            HandleMatchTimerEnded_Host();
                        }
                    }
                    // [CASE B] นาฬิกายังเดินอยู่ (IsMatchStarted = false) -> ใช้เวลาเก่าจาก Cloud ต่อ
                    else
                    {
                        // Timer still running: CheckForEarlyStart is called so a start that is
                        // already due is not missed.
                        Debug.Log("[Host Migration] Match not started yet. Waiting for Timer...");
                        // เรียก Debouncer เพื่อเช็คว่าถ้าครบเวลาแล้วให้เริ่มเลย
                        CheckForEarlyStart();
                    }
                }
                // 3. ✅ สถานการณ์ "เกม NORMAL START" (ยังไม่เริ่มแข่ง)
                if (!raceStarted && !isRaceActive)
                {
                    // เอาหน้า Host UI ขึ้นมา
                    if (uiStartButton) uiStartButton.SetActive(true);
                    // The room is reopened and made visible only before the race starts, so
                    // players can still join.
                    if (uiExitButton) uiExitButton.SetActive(true);

                    // เปิดห้อง
                    PhotonNetwork.CurrentRoom.IsOpen = true;
                    PhotonNetwork.CurrentRoom.IsVisible = true;
                }
                // ❌ สถานการณ์ "เกม HOST START" (กดปุ่ม Start แล้ว/กำลังแข่ง)
                else
                {
                    // เอาปุ่ม Start ออก (ป้องกันกดเบิ้ล)
                    if (uiStartButton) uiStartButton.SetActive(false);
                }

                // 4. Host ต้องควบคุมบอทต่อ (Logic เดิม)
                spawnedBots.Clear();
                // Every car is scanned, but only those whose PhotonView belongs to this client and
                // that are bots are taken over.
                Car_Position[] allCars = GameObject.FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                UnityEngine.Debug.Log("Total Car In Scene : " + allCars.Length);
                foreach (var car in allCars)
                {
                    if (car.photonView.IsMine && car.isBot)
                    {
                        Debug.Log("Taking control of Bot: " + car.name);

                        // เปิด AI Script
                        Car_AI aiScript = car.GetComponent<Car_AI>();
                        // The AI is enabled for every owned bot, but physics is switched on only
                        // once the race is started or active, so bots stay in place on the grid.
                        if (aiScript != null) aiScript.enabled = true;

                        // ✅ เปิด Physics ถ้าเกมเริ่มแล้ว (ป้องกันรถค้าง)
                        Rigidbody rb = car.GetComponent<Rigidbody>();
                        // เช็คจากสถานะจริง (RaceStarted หรือ RaceLive)
                        if (rb != null && (raceStarted || isRaceActive)) rb.isKinematic = false;

                        // spawnedBots was cleared above, so it now holds only bots this client
                        // owns.
                        spawnedBots.Add(car.gameObject);
                    }
                }

                // 🛠 REVISED: Host Migration Timer with Data Check
                bool anyPlayerFinished = false;
                // Stops at the first stored entry with match_end set.
                foreach (var kvp in hostLiveStorage)
                {
                    if (kvp.Value.match_end) { anyPlayerFinished = true; break; }
                }

                if (anyPlayerFinished && !isEndGameTimerRunning && !hostSummarySent)
                {
                    Debug.Log("[Host] Safety Timer Started (Migration recovery).");
                }
                Debug.Log("Host Switched Check For Call Host API");
                // Invoke looks the method up by its name string, so renaming
                // CheckAndSendHostSummary breaks this call without a compile error. The 0.2 s
                // delay moves it to a later frame.
                Invoke("CheckAndSendHostSummary", 0.2f);
                // [NEW] เมื่อเป็น Host ใหม่ ให้รายงานความคืบหน้าของตัวเองลง Storage ใหม่นี้ทันที
                SyncProgressToHost();
            }
        }
        // เมื่อเพื่อนหลุดออกไป
        public override void OnPlayerLeftRoom(Photon.Realtime.Player otherPlayer)
        {
            // 🟢 [FIX] เช็คก่อนว่าคนที่หลุดใช่ Spectator หรือไม่
            bool isSpectator = true;
            // A leaver who created no car is treated as a spectator and ignored completely, with
            // no results update, summary check or notice. The car array is reused below.
            Car_Position[] checkCars = GameObject.FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var c in checkCars)
            {
                PhotonView v = c.GetComponent<PhotonView>();
                if (v != null && v.CreatorActorNr == otherPlayer.ActorNumber)
                {
                    isSpectator = false;
                    break;
                }
            }

            if (isSpectator)
            {
                Debug.Log($"[Spectator] {otherPlayer.NickName} left. Suppressing notification.");
                return;
            }

            Debug.Log($"Player {otherPlayer.ActorNumber} left room. IsInactive: {otherPlayer.IsInactive}");

            // 🆕 [FIX] 0. ⚡️ Update Live Results IMMEDIATELY when someone leaves ⚡️
            // This ensures if they left mid-race, their spot is updated from Cloud Data BEFORE the API is called.
            // Note: If match is already finished (Summary mode), we avoid resetting the UI via BroadcastRaceResults.
            if (currentMode != ResultMode.MatchSummary)
            {
                Debug.Log("[Host] Race still active or in Congrats phase. Broadcasting results update.");
                // Results are rebroadcast only while the match is not in MatchSummary mode, so a
                // finished summary screen is not reset.
                BroadcastRaceResults();
            }
            else
            {
                Debug.Log("[Host] Match is already in Summary mode. Skipping BroadcastRaceResults to prevent UI reset.");
            }

            // 🆕 [FIX] ตรวจสอบว่าเป็นการออกอย่างตั้งใจ (กดปุ่ม Exit) หรือหลุด (Crash/Network Error)
            string idToExclude = null;

            // Only a CleanQuit property that is present and true excludes the player from the
            // summary check. A dropped player stays included so a reconnect can still be counted.
            if (otherPlayer.CustomProperties.ContainsKey("CleanQuit") && (bool)otherPlayer.CustomProperties["CleanQuit"])
            {
                Debug.Log($"[Host] Player {otherPlayer.UserId} pressed QUIT button. Excluding from summary check.");
                idToExclude = otherPlayer.UserId;
            }
            else
            {
                // 🔴 กรณีหลุด (Crash, Refresh, Winsock Error)
                // ⚠️ ห้าม Exclude! ต้องรอ Reconnect
                Debug.Log($"[Host] Player {otherPlayer.UserId} dropped unexpectedly (Crash/Network). WAITING for reconnect...");
            }

            // เรียกตัวตรวจสอบจบเกม แบบละเว้นคน Clean Quit
            CheckAndSendHostSummary(idToExclude);

            // ดึงรถของคนที่หลุดออกไป
            Car_Position disconnectedCar = null;
            // Finds the same car the spectator check found, this time keeping a reference to it.
            Debug.Log("Total Car In Scene : " + checkCars.Length);
            foreach (var car in checkCars)
            {
                PhotonView v = car.GetComponent<PhotonView>();
                if (v != null && v.CreatorActorNr == otherPlayer.ActorNumber)
                {
                    disconnectedCar = car;
                    break;
                }
            }
            if (disconnectedCar == null)
            {
                Debug.Log($"Spectator (Actor {otherPlayer.ActorNumber}) left the room. No notification sent.");
                return;
            }
            // ใช้ชื่อที่ Setup_Racer มอบให้ในรถ (disconnectedCar.RacerName) ถ้ามี
            // หรือดึงจาก NickName โดยตรงถ้าไม่มีข้อมูลใน Car_Position
            string playerDisplayName = $"Player {otherPlayer.ActorNumber}";

            if (disconnectedCar != null && !string.IsNullOrEmpty(disconnectedCar.RacerName))
            {
                playerDisplayName = disconnectedCar.RacerName;
            }
            else if (!string.IsNullOrEmpty(otherPlayer.NickName))
            {
                playerDisplayName = otherPlayer.NickName;
            }

            if (disconnectedCar != null)
            {
                // Only logs; the car object itself is left unchanged here.
                Debug.Log($"[RaceManager] Disabling car object for Player {otherPlayer.ActorNumber}");
            }
            // An inactive player has left but keeps a slot to rejoin, so the disconnected notice
            // is used and the name is quoted; a full leave uses the left notice.
            if (otherPlayer.IsInactive)
            {
                string notification = string.Format(LocalizationManager.Instance.GetText("GameScreen_PlayerDisconnected"), $"\"{playerDisplayName}\"");
                QueueNotification(notification);
            }
            else
            {
                string notification = string.Format(LocalizationManager.Instance.GetText("GameScreen_PlayerLeft"), playerDisplayName);
                QueueNotification(notification);
            }
        }

        // เมื่อเพื่อนเข้ามาใหม่ หรือกลับเข้ามา (Reconnect)
        public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
        {
            // Runs for both new joins and rejoins, since both raise this callback.
            Debug.Log($"Player {newPlayer.ActorNumber} returned! Checking for car...");

            // [SPECTATOR HOST FIX]
            // If I am the host but I am just a spectator, I must hand over ownership 
            // to the new player immediately so the race doesn't get ghosted.
            if (PhotonNetwork.IsMasterClient && GameSessionManager.Instance.isSpectator)
            {
                // ตรวจสอบว่าคนที่เข้ามาใหม่ไม่ใช่ผู้ชมด้วยกัน (ตรวจสอบจาก CustomProperties ที่อาจจะมี)
                bool isNewPlayerAlsoSpectator = false;
                // A player without an "isSpectator" property is treated as a racer.
                if (newPlayer.CustomProperties.TryGetValue("isSpectator", out object val))
                {
                    isNewPlayerAlsoSpectator = (bool)val;
                }

                if (!isNewPlayerAlsoSpectator)
                {
                    Debug.Log($"Handing over Host to incoming Racer: {newPlayer.NickName}");
                    // A spectator who is master hands master to the first arriving racer.
                    PhotonNetwork.SetMasterClient(newPlayer);
                }
            }

            if (PhotonNetwork.IsMasterClient)
            {
                Debug.Log($"[RaceManager] Player Joined: {newPlayer.NickName}. Total: {PhotonNetwork.CurrentRoom.PlayerCount}/{expectedTotalPlayers}");
            }
            // อัปเดต UI ผู้เล่น หรือแจ้งเตือนกลับว่านักแข่งกลับเข้าเกมมา
            Car_Position[] cars = GameObject.FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            Debug.Log("Total Car In Scene : " + cars.Length);
            // Matches cars by the actor that created them, so a rejoining player finds their old
            // car.
            foreach (var car in cars)
            {
                PhotonView pv = car.GetComponent<PhotonView>();
                if (pv != null && pv.CreatorActorNr == newPlayer.ActorNumber)
                {
                    string playerDisplayName = car.RacerName;
                    if (string.IsNullOrEmpty(playerDisplayName))
                        playerDisplayName = "Player " + newPlayer.ActorNumber;

                    string notification = string.Format(LocalizationManager.Instance.GetText("GameScreen_PlayerReconnected"), playerDisplayName);
                    QueueNotification(notification);
                    Debug.Log($"<color=green>[UNFREEZING CAR]</color> Welcome back {playerDisplayName}");
                    // Re-enables the Car_Position component and clears the racer's disconnected
                    // flag.
                    car.enabled = true;
                    Racer_Position racer = positions.FirstOrDefault(x => x.PhotonViewID == pv.ViewID);
                    if (racer != null)
                    {
                        racer.isDisconnected = false;
                        // The contains check keeps the view ID from being registered twice on
                        // repeated rejoins.
                        if (!registeredViewIDs.Contains(pv.ViewID))
                        {
                            registeredViewIDs.Add(pv.ViewID);
                        }

                        if (!viewIdToCarPos.ContainsKey(pv.ViewID))
                        {
                            viewIdToCarPos.Add(pv.ViewID, car);
                        }
                        else
                        {
                            // Points the map at the car found now, even when the entry already
                            // exists.
                            viewIdToCarPos[pv.ViewID] = car;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Keeps calling the participants API until it succeeds, with 2 s between failed attempts
        /// and no cap on attempts. On success it refreshes the start UI list and check-ins and, in
        /// asset bundle mode, hot-loads the new player's car.
        /// </summary>
        private IEnumerator RetryParticipantAPI(string newPlayerID)
        {
            // เพิ่ม Flag เช็คความสำเร็จ
            bool apiSuccess = false;
            // ลูปรอทาง: ตราบใดที่ยังไม่สำเร็จ ให้ยิง API รัวๆ
            while (!apiSuccess)
            {
                Debug.Log("[RaceManager] Attempting to fetch Participants...");

                bool isDone = false;
                GetParticipantsAPI.Instance.APIforGetParticipants(GameSessionManager.Instance.matchID, (isSuccess) =>
                {
                    if (isSuccess)
                    {
                        Debug.Log("[RaceManager] API Refresh Success! Updating UI list.");
                        apiSuccess = true; // ✅ ยิงติดแล้ว หลุดลูป
                        if (startUI != null)
                        {
                            Start_Finish_UI ui = startUI.GetComponent<Start_Finish_UI>();
                            if (ui != null)
                            {
                                ui.InitializeParticipantList(); // รีเฟรช List อันเดียวจบทุกอย่าง
                                ui.CheckInExistingPlayers();    // เช็คคนที่ปิดเครื่อง
                            }
                        }
                        if (GameSessionManager.Instance.isAssetBundleMode)
                        {
                            StartCoroutine(HotLoadNewPlayerCar(newPlayerID));
                        }
                    }
                    else
                    {
                        Debug.LogWarning("[RaceManager] API Failed. Retrying in 2 seconds...");
                    }
                    // isDone is set in both branches, so the WaitUntil below resumes after each
                    // callback whatever the outcome.
                    isDone = true;
                }, false);
                // รอให้ API เช็คตัวนี้เสร็จก่อน
                yield return new WaitUntil(() => isDone);
                // ✅ ถ้ายังไม่สำเร็จ ให้รอ 2 วิ แล้ววนลูปยิงใหม่
                if (!apiSuccess)
                {
                    yield return new WaitForSeconds(2f);
                }
            }
        }

        // --- เมื่อหลุดการเชื่อมต่อ (Socket Lost/Disconnect) ---
        public override void OnDisconnected(DisconnectCause cause)
        {
            // A leave started by this client skips all recovery.
            if (isIntentionalLeave) return;

            Debug.LogWarning($"<color=red>Connection Lost ({cause}).</color>");

            // 🚀 [MODIFIED] UNIVERSAL TIMEOUT LOGIC (30s Limit)
            if (localFinishTriggered)
            {
                // Check if any Result API is already handling its own 30s retry loop
                bool prIsRetrying = PlayerResultUpdateAPI.Instance != null && PlayerResultUpdateAPI.Instance.IsRetrying();
                // The timeout is only considered after a local finish, and it is not started while
                // either result API is running its own retry.
                bool hfIsRetrying = HostFinalResultUpdateAPI.Instance != null && HostFinalResultUpdateAPI.Instance.IsRetrying();

                if (prIsRetrying || hfIsRetrying)
                {
                    Debug.LogWarning("[Network] A Result API is handling the retry. Universal Timeout Paused.");
                }
                else
                {
                    // Any running timeout is stopped first, so only one timeout coroutine runs at
                    // a time.
                    if (timeoutCoroutine != null) StopCoroutine(timeoutCoroutine);
                    timeoutCoroutine = StartCoroutine(GlobalConnectionTimeoutRoutine());
                }
            }
            // CRITICAL FIX: If we were waiting for the server's success response, 
            // re-send the API immediately once the connection returns.
            if (finishConfirmedByServer && !apiReportConfirmed)
            {
                // After the server has confirmed the finish but before the API report is
                // confirmed, the report coroutine is stopped, loaders are hidden, a message is
                // shown and AutoRetryConnection starts. The return skips the normal rejoin path.
                Debug.LogError($"[RaceManager] Disconnected AFTER Server Confirmation ({cause}). Starting Auto-Retry.");
                if (apiReportCoroutine != null) StopCoroutine(apiReportCoroutine);
                // 🛠 Hide Loader/Loading screen during auto-retry
                UiManager.Instance.SetLoadingScreen(false);
                if (loader) loader.SetActive(false);

                if (commonPanel != null && commonPanelMessage != null)
                {
                    commonPanelMessage.text = LocalizationManager.Instance.GetText("Common_DataNotSentReconnect");
                    commonPanel.SetActive(true);
                }
                StartCoroutine(AutoRetryConnection());
                // EXIT: Skip standard reconnection to let the success response close the UI properly.
                return;
            }

            // Don't reconnect on fatal errors
            if (cause == DisconnectCause.InvalidAuthentication ||
                cause == DisconnectCause.CustomAuthenticationFailed ||
                cause == DisconnectCause.MaxCcuReached ||
                cause == DisconnectCause.InvalidRegion)
            {
                // These causes return before any reconnect attempt is made.
                Debug.LogError("Fatal Network Error. Stopping Reconnect.");
                return;
            }

            if (reconnectingPanel) reconnectingPanel.SetActive(true);

            // A new reconnect coroutine starts only when none is running, so repeated disconnects
            // do not stack attempts.
            isReconnectingToRoom = true;
            if (reconnectCoroutine == null)
            {
                reconnectCoroutine = StartCoroutine(RetryConnectionRoutine());
            }

            // raceStarted is cleared on every path that reaches here.
            raceStarted = false;
        }

        /// <summary>
        /// Reports whether the host confirmation wait flag is set; no other state is checked.
        /// </summary>
        public bool IsCriticalSyncPending()
        {
            return waitingForHostConfirmation;
        }

        /// <summary>
        /// Waits 10 s, then does nothing if already reconnected. Otherwise it tries
        /// ReconnectAndRejoin, which returns false when no attempt can be made, and then falls back
        /// to a fresh ConnectUsingSettings.
        /// </summary>
        private IEnumerator RetryConnectionRoutine()
        {
            Debug.Log("Waiting 3 seconds before reconnecting...");
            yield return new WaitForSeconds(10f);

            if (PhotonNetwork.IsConnected)
            {
                reconnectCoroutine = null;
                yield break;
            }

            Debug.Log("Attempting to Reconnect now...");
            if (!PhotonNetwork.ReconnectAndRejoin())
            {
                PhotonNetwork.ConnectUsingSettings();
            }

            // Cleared on both paths so a later disconnect can start a new attempt.
            reconnectCoroutine = null;
        }

        /// <summary>
        /// The waits use real time, so they are not affected by Time.timeScale. After
        /// GLOBAL_TIMEOUT_LIMIT it shows a message, waits 3 s, waits for FullMemoryCleanup to
        /// finish, and waits 5 s more before leaving.
        /// </summary>
        private IEnumerator GlobalConnectionTimeoutRoutine()
        {
            // Wait for full 30 seconds
            yield return new WaitForSecondsRealtime(GLOBAL_TIMEOUT_LIMIT);

            Debug.LogError("❌ [Network] 30s Timeout reached in OnDisconnected. Forcing Exit.");

            if (commonPanel != null && commonPanelMessage != null)
            {
                commonPanelMessage.text = "Connection lost for too long. You are being moved back.";
                commonPanel.SetActive(true);
            }

            yield return new WaitForSecondsRealtime(3f);
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(5f);

            // The app is quit through CommunicationManager when it is present and communicating;
            // otherwise the "Lobby" scene is loaded.
            if (CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate)
                CommunicationManager.Instance.QuitApplication("QuitApplication");
            else
                SceneManager.LoadScene("Lobby");
        }
    }
}
