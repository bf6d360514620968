/*
 * Runs the race scene's per-frame loop and the helpers it relies on. Each frame, Update works out
 * whether a blocking popup is open and reacts to lost internet in a way that depends on the game
 * mode. It then computes the race clock: Compete uses the room's shared "MatchStartTime" against
 * PhotonNetwork.Time, and other modes add real frame time to currentTime. It also tracks speed
 * statistics, ends timed-out training and match sessions, and refreshes the timer, position, lap
 * and respawn UI. A slow local ping shows a warning, and after three sustained seconds it is
 * broadcast to other players. Remote players' warnings are queued and shown five seconds each. The
 * master client publishes the pre-race stage as a room property, and SyncPreRaceState rebuilds the
 * matching UI from it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using static GameData;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Random = UnityEngine.Random;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        /// <summary>
        /// Connectivity is handled before the clock is computed. If the no-internet branch sets
        /// Time.timeScale to 0, the non-Compete clock already stops advancing in that same frame.
        /// </summary>
        void Update()
        {
            // Only Compete mode uses the reconnecting panel, so in every other mode it is kept
            // hidden.
            if (GameSessionManager.Instance.currentGameMode != GameMode.Compete)
            {
                if (reconnectingPanel && reconnectingPanel.activeInHierarchy)
                    reconnectingPanel.SetActive(false);
            }
            
            // Spectators never drive a car, so their touch controls are turned off whenever they
            // appear.
            if (GameSessionManager.Instance.isSpectator && mobileControls && mobileControls.activeInHierarchy)
            {
                mobileControls.SetActive(false);
            }
            
            // Debugging for what is setting timeScale
            if (Time.timeScale != lastTimeScale)
            {
                // Storing the new scale means the log fires once per change rather than every
                // frame.
                lastTimeScale = Time.timeScale;
                Debug.Log($"[TimeScale] Change detected! New Scale: {Time.timeScale}");
            }
            
            // Recomputed from scratch every frame, so the flag is true only while one of these
            // panels is active or the match timer has expired. Any value set elsewhere is
            // overwritten on the next frame unless one of these conditions still holds.
            UIBlocker.IsPopupOpen = (reconnectingPanel && reconnectingPanel.activeInHierarchy) || (noInternetPanel && noInternetPanel.activeInHierarchy) || (quitGameNoInternetPanel && quitGameNoInternetPanel.activeInHierarchy)|| (commonPanel && commonPanel.activeInHierarchy)||(winnerUI && winnerUI.activeInHierarchy) || (spectatorFinalResultsPopup && spectatorFinalResultsPopup.activeInHierarchy) || (spectatorMatchSummaryPopup && spectatorMatchSummaryPopup.activeInHierarchy) || (spectatorQualifierPopup && spectatorQualifierPopup.activeInHierarchy) || isMatchTimerExpired;
            
            // Read once so the warning text, the broadcast logic and the mode handlers below all
            // see the same connectivity state within this frame.
            bool hasInternet = UiManager.Instance.IsInternetAvailable();
            UpdateLowInternetText(hasInternet);
            HandleLowInternetBroadcast(hasInternet);

            if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                // Compete mode: show the reconnecting panel while offline
                if (!hasInternet)
                {
                    // The panel stays up while offline. For non-spectators this branch does not
                    // close it again when the connection returns.
                    if (reconnectingPanel)
                        reconnectingPanel.SetActive(true);
                }
                else
                {
                    // Player IS spectator AND panel is still open -> Force it to close immediately!
                    if (GameSessionManager.Instance.isSpectator && reconnectingPanel)
                    {
                        // Spectators get the panel closed on the first frame the connection is
                        // back.
                        reconnectingPanel.SetActive(false);
                    }
                }
            }
            // 2. Handle IN-RACE (TIMED) Internet Loss
            else if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial ||
                     GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap ||
                     GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial ||
                     GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap)
            {
                // Only process if the race has started and it's not already in a "result" state.
                if (raceStarted && commonPanel != null && !commonPanel.activeInHierarchy)
                {
                    // If there is NO internet...
                    if (!hasInternet)
                    {
                        // Show the pausing UI (if it's not there yet)
                        if (noInternetPanel)
                            noInternetPanel.SetActive(true);
                        
                        // Freeze the game
                        Time.timeScale = 0f;
                        
                        // --- OUR 60-SECOND TIMER LOGIC ---

                        // If we weren't already timing the loss, start now.
                        if (!isTimingInternetLoss) 
                        {
                            // The loss timer starts only on the first offline frame, so later
                            // offline frames accumulate. It uses unscaledDeltaTime because
                            // timeScale was just set to 0 and the scaled delta would stay 0.
                            isTimingInternetLoss = true;
                            internetLossTimer = 0f;
                        }

                        // Add the time that has passed
                        internetLossTimer += Time.unscaledDeltaTime;

                        // Check if our internal timer has passed the 60s limit
                        if (internetLossTimer >= INTERNET_TIMEOUT_DURATION)
                        {
                            // --- TIMEOUT REACHED ---
                            isTimingInternetLoss = false; // Stop the timer
                            // On timeout the flag is cleared and the panel hidden before the exit
                            // coroutine starts. The coroutine activates commonPanel when it and
                            // its message exist, and that makes the outer guard fail on later
                            // frames so the timeout is not triggered again.
                            if (noInternetPanel)
                                noInternetPanel.SetActive(false);
                            // Returning skips the clock, HUD and time-limit logic for this frame.
                            StartCoroutine(ForceExitDueToNoInternet());
                            return; // Stop Update() dead in its tracks
                        }
                        // else: 60 seconds have NOT passed. Do nothing and wait for internet.
                    }
                    // If internet restores...
                    else
                    {
                        // If the pausing UI is currently showing...
                        if (noInternetPanel && noInternetPanel.activeSelf)
                        {
                            // Restores the race's own timeScale field rather than 1, and only if
                            // the pause panel was actually showing.
                            Time.timeScale = timeScale;
                            noInternetPanel.SetActive(false);
                        }

                        // Reset all timers, as the loss was temporary.
                        isTimingInternetLoss = false;
                        // Clearing the timer gives the next outage a full timeout window instead
                        // of continuing from this one.
                        internetLossTimer = 0f;
                    }
                }
            }
            
            // --- Timer Logic ---
            float calculatedGlobalTime = 0f;

            // Compete time is elapsed server time since the host's start stamp, so every client
            // sees the same clock. For example, MatchStartTime 1000.0 and PhotonNetwork.Time
            // 1065.5 give 65.5 seconds.
            if (raceStarted && GameSessionManager.Instance.currentGameMode == GameMode.Compete)
            {
                // Host authoritative: Calculate Global Time using Photon directly
                if (PhotonNetwork.CurrentRoom != null)
                {
                    if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("MatchStartTime"))
                    {
                        // The cast requires the property to be stored as a double; any other boxed
                        // type throws InvalidCastException.
                        double startTime = (double)PhotonNetwork.CurrentRoom.CustomProperties["MatchStartTime"];
                        calculatedGlobalTime = (float)(PhotonNetwork.Time - startTime);
                    }
                    else
                    {

                        // Without the start stamp, calculatedGlobalTime stays 0 for this frame.
                        Debug.LogError(
                            "[Timer] CRITICAL: Room is missing MatchStartTime property!");
                    }
                }
                else
                {
                    Debug.LogError("[Timer] CRITICAL: PhotonNetwork.CurrentRoom is NULL in Compete mode!");
                }
            }
            else
            {
                // Outside timed Compete races the clock advances by real time, and it holds
                // while Time.timeScale is 0.
                calculatedGlobalTime = currentTime + (Time.timeScale > 0f ? Time.unscaledDeltaTime : 0f);
            }
            if (raceStarted && !trainingRaceEnded)
            {
                // currentTime advances only while the race runs and the training race has not
                // ended, so the shown time freezes at whatever value it had when the race ended.
                currentTime = calculatedGlobalTime;

                // --- LOCAL USER SPEED TRACKING ---
                // Lazy-find car controller once it's available
                if (playerCarController == null && playerPosition != null)
                    playerCarController = playerPosition.GetComponent<EasyCarController>();

                if (playerCarController != null)
                {
                    // The speed reading is the controller's speed scaled by its multiplier, and
                    // the peak statistics below are built from this value.
                    float kmh = playerCarController.currentSpeed * playerCarController.speedMultiplier;

                    // topSpeed only ever rises, keeping the highest reading of the race.
                    if (kmh > topSpeed) topSpeed = kmh;

                    float deltaKmh = kmh - _prevSpeedKmh;
                    if (deltaKmh > 0f)
                    {
                        // Acceleration is the peak per-second rise between frames, and falling
                        // speed is ignored. For example, a rise of 10 over a 0.02 s frame records
                        // 500.
                        float accelKmhSec = deltaKmh / Time.deltaTime;
                        if (accelKmhSec > acceleration) acceleration = accelKmhSec;
                    }
                    // Stored every frame, including while slowing, so the next delta compares
                    // consecutive frames only.
                    _prevSpeedKmh = kmh;
                }

                // --- TIME LIMIT CHECK (LOCAL PLAYER) ---
                if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
                {
                    // The training time limit is read from the session in seconds and compared to
                    // the elapsed clock.
                    var maxTimeSeconds = GameSessionManager.Instance.time;

                    if (currentTime >= maxTimeSeconds)
                    {
                        Debug.Log($"<color=red>[Training] Time Limit Reached!</color>");
                        // Time stops first, then every car's physics is frozen, then the training
                        // end routine runs.
                        Time.timeScale = 0f;

                        // 1. Freeze Player and Bots locally to stop movement
                        var allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                        // FindObjectsInactive.Include also catches cars whose objects are
                        // currently inactive.
                        foreach (var car in allCars)
                        {
                            if (car) FreezeCarPhysics(car.gameObject);
                        }

                        // 2. Call the exclusive end-game logic
                        EndTrainingRace(false, "Training");
                    }
                }
            }
            
            // --- NEW LOGIC: Independent Match Timer ---
            bool isOnlineMatch = GameSessionManager.Instance.currentGameMode == GameMode.Compete;
            // Only the QuickRace modes count as practice here; the Training modes have no match
            // timer.
            bool isPracticeMatch = GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial ||
                                   GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap;

            // 2. Skip all physics/time calculations locally if expired
            if (raceStarted && (isOnlineMatch || isPracticeMatch) && !matchTimerExpired)
            {
                // 1. Read LapTimeLimit from API (Time in seconds) e.g., 1200s = 20 mins
                float maxMatchSeconds = 3600f; // Default 60 mins

                // The limit is 3600 s when no participant details exist, 1200 s when details exist
                // but lap_time_limit is null, and 3600 s again when the given limit is zero or
                // negative.
                if (GameData.Instance.getParticipantDetails?.data != null)
                {
                    int limit = GameData.Instance.getParticipantDetails.data.lap_time_limit ?? 1200;
                    if (limit > 0) maxMatchSeconds = limit;
                }

                // 2. Use the Authoritative Timer
                // Compete uses the Photon-calculated time. Practice modes use their local count.
                float usedMatchTime = (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                    ? calculatedGlobalTime
                    : currentTime;

                // Clamped so the display reads zero instead of a negative time once the limit has
                // passed.
                float remainingMatchTime = Mathf.Max(0, maxMatchSeconds - usedMatchTime);

                // 3. Update UI (Common for everyone)
                if (matchTimerText != null)
                {
                    // Hours, minutes and seconds come from the TimeSpan. For example, 1200 s
                    // remaining gives 0, 20, 0. The text turns red once remaining time is at or
                    // below HOST_FINAL_SUMMARY_DELAY_SECONDS.
                    TimeSpan t = TimeSpan.FromSeconds(remainingMatchTime);
                    matchTimerText.text = LocalizationManager.Instance.GetFormattedText(
                        "GameScreenMatchTimerFormattedText",
                        t.Hours, t.Minutes, t.Seconds);

                    // Visual warning for last 10 seconds
                    if (remainingMatchTime <= HOST_FINAL_SUMMARY_DELAY_SECONDS)
                        matchTimerText.color = Color.red;
                    else
                        matchTimerText.color = Color.white;
                }


                // 4. Check for Expiration
                // COMPETITIVE ONLY: Host controls the match end
                if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                {
                    // Only the master client ends a Compete match. Other clients react to the RPC,
                    // and the matchTimerExpired guard above stops this block from running on later
                    // frames.
                    if (PhotonNetwork.IsMasterClient && usedMatchTime >= maxMatchSeconds)
                    {
                        // isMatchTimerExpired keeps the popup blocker on, while matchTimerExpired
                        // keeps the timer block from running again.
                        isMatchTimerExpired = true; 
                        Debug.LogWarning($"<color=red>[Host] Match Timer Expired! Used: {usedMatchTime}, Max: {maxMatchSeconds}</color>");
                        // The stop RPC is sent AllViaServer, so the host receives it through the
                        // server like everyone else, and then the host starts the final summary.
                        matchTimerExpired = true;

                        // --- NEW FIX: HIDE UI IMMEDIATELY ---
                        if (mobileControls) mobileControls.SetActive(false);
                        if (raceUI) raceUI.SetActive(false);
                        // ------------------------------------

                        // Stop the match RPC for everyone
                        raceManagerPhotonView.RPC("Rpc_ForceStopMatch", RpcTarget.AllViaServer);

                        // --- NEW LOGIC: Wait 10s then send Final Summary ---
                        Host_SendFinalSummary(false); // Check winner automatically
                    }
                }
                // PRACTICE MODES: Local entity controls its own end
                else
                {
                    // In practice modes each client ends its own session when its local clock
                    // reaches the limit.
                    if (usedMatchTime >= maxMatchSeconds)
                    {
                        isMatchTimerExpired = true; 
                        Debug.LogWarning($"<color=red>[QuickRace] Time Expired! Used: {usedMatchTime}</color>");
                        matchTimerExpired = true;

                        // Freeze all physics
                        var allCars =
                            FindObjectsByType<Car_Position>(FindObjectsInactive.Include, FindObjectsSortMode.None);
                        foreach (var c in allCars)
                        {
                            if (c) FreezeCarPhysics(c.gameObject);
                        }

                        // All cars are frozen before time stops. Both practice routes then hide
                        // the controls and race UI and report an "inCompleted" result with 0
                        // before their end handler runs.
                        Time.timeScale = 0f;

                        // Route to the correct practice handler
                        if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                        {
                            if (mobileControls) mobileControls.SetActive(false);
                            if (raceUI) raceUI.SetActive(false);
                            SendLocalMatchResult("inCompleted", 0);
                            EndTrainingRace(false, "QuickRace");
                        }
                        else if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
                        {
                            if (mobileControls) mobileControls.SetActive(false);
                            if (raceUI) raceUI.SetActive(false);
                            SendLocalMatchResult("inCompleted", 0);
                            // Hot-lap practice ends through the hot-lap handler with 0 instead of
                            // the time-trial end routine.
                            EndTrainingHotLap(0);
                        }
                    }
                }
            }
            
            // The HUD time counts down only in Training_TimeTrial; every other mode shows elapsed
            // time as a stopwatch.
            float actualModeTime = 0f;

            // 1. Get raw times by mode
            if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
            {
                var maxTime = GameSessionManager.Instance.time;
                float remainingTime = maxTime - currentTime;
                // Remaining time is clamped at zero. For example, a 180 s limit with currentTime
                // 175.3 leaves 4.7 s, which shows red if it is below
                // HOST_FINAL_SUMMARY_DELAY_SECONDS.
                actualModeTime = Mathf.Max(0, remainingTime);

                if (actualModeTime < HOST_FINAL_SUMMARY_DELAY_SECONDS)
                {
                    currentTimeInfo.color = Color.red;
                }
                else
                {
                    currentTimeInfo.color = Color.white;
                }
            }
            else
            {
                // Hot Lap / HotLap Practice / Online Race -> Stopwatch
                actualModeTime = currentTime;
                currentTimeInfo.color = Color.white;
            }

            // 2. Format correctly (MM:SS:MS)
            TimeSpan ts = TimeSpan.FromSeconds(actualModeTime);
            // Minutes come from TotalMinutes, so times past an hour keep counting minutes, for
            // example 75, instead of wrapping into hours.
            string minutes = ((int)ts.TotalMinutes).ToString("00");
            string seconds = ts.Seconds.ToString("00");
            // Dividing milliseconds by 10 gives hundredths, so 75.456 s is shown as "01:15:45".
            string milliseconds = (ts.Milliseconds / 10).ToString("00"); // Showing 2 decimal places

            currentTimeInfo.text = string.Format("{0}:{1}:{2}", minutes, seconds, milliseconds);

            // Ensure mobile controls are hidden if we are a spectator
            if (GameSessionManager.Instance.isSpectator && mobileControls && mobileControls.activeInHierarchy)
            {
                mobileControls.SetActive(false);
            }

            // --- Update UI ---
            if (playerInfo && playerPosition && carPositions != null && carPositions.Length > 0)
            {
                if (GameSessionManager.Instance.currentGameMode == GameMode.Compete)
                {
                    // Count active racers (humans or bots), excluding disconnected ones.
                    int activeCount = 0;
                    // In Compete the total counts bots, plus humans whose PhotonViewID is
                    // registered in viewIdToCarPos, and skips anyone marked disconnected.
                    foreach (var p in positions)
                    {
                        if (!p.isDisconnected && (p.isBot || viewIdToCarPos.ContainsKey(p.PhotonViewID)))
                        {
                            activeCount++;
                        }
                    }

                    // currentPosition is zero-based, so position 0 out of 4 active racers reads
                    // "Pos : 1 / 4".
                    playerInfo.text = "Pos : " + (playerPosition.currentPosition + 1) + " / " + activeCount;
                }
                else
                {
                    // Outside Compete the total is simply the number of car position entries.
                    int totalRacers = carPositions.Length;
                    playerInfo.text = "Pos : " + (playerPosition.currentPosition + 1) + " / " + totalRacers;
                }
            }

            // --- LAP COUNTER: derived from currentLap ---
            if (playerPosition != null)
            {
                // Clamping keeps the shown lap between 1 and totalLaps, so lap 0 shows 1 and a
                // finished car past the last lap shows totalLaps. A result of 0 can only happen
                // when totalLaps is below 1.
                int validLap = Mathf.Clamp(playerPosition.currentLap, 1, totalLaps);
                if (validLap > 0)
                {
                    if (lapInfo)
                        lapInfo.text =
                            LocalizationManager.Instance.GetFormattedText("GameScreenLapFormattedText", validLap,
                                totalLaps);
                }
                else
                {
                    // Reached only when totalLaps is below 1, in which case the text falls back to
                    // lap 1.
                    lapInfo.text = LocalizationManager.Instance.GetFormattedText("GameScreenLapFormattedText", 1,
                        totalLaps);
                }
            }

            // Enable respawn once at least one checkpoint has been passed.
            if (myLiveProgress != null && myLiveProgress.checkpoints_passed >= 1 && !respawnButton.interactable)
            {
                // The interactable check means this runs once; nothing in this method disables the
                // button again.
                Debug.Log("[UI] Enabling Respawn Button.");
                respawnButton.interactable = true;
            }
        }

        /// <summary>
        /// Shows the local slow-connection warning from the current ping. It steps aside while a
        /// remote player's warning is showing, hides the warning before the race starts, and leaves
        /// the text unchanged while offline.
        /// </summary>
        void UpdateLowInternetText(bool hasInternet)
        {
            if (lowInternettext == null)
                return;

            // A queued remote warning uses the same text object, so the local check must not
            // overwrite it.
            if (isShowingRemoteLowInternet)
                return;

            if (!raceStarted)
            {
                lowInternettext.gameObject.SetActive(false);
                isLowInternetWarningActive = false;
                UpdatePerformanceWarningVisibility();
                return;
            }

            // While offline the other panels handle the situation, and the warning keeps its last
            // state.
            if (!hasInternet)
                return;

            // The connection counts as slow when Photon is connected and the ping is at or above
            // slowInternetPingThresholdMs.
            bool isSlowOnlineMatch = PhotonNetwork.IsConnected &&
                                     PhotonNetwork.GetPing() >= slowInternetPingThresholdMs;

            lowInternettext.text = "Slow internet connection";
            lowInternettext.gameObject.SetActive(isSlowOnlineMatch);
            isLowInternetWarningActive = isSlowOnlineMatch;
            UpdatePerformanceWarningVisibility();
        }

        /// <summary>
        /// A name already shown or already waiting is ignored, so repeated notices do not stack. A
        /// new coroutine starts only when none is displaying; otherwise the running loop picks the
        /// name up.
        /// </summary>
        public void QueueLowInternetNotification(string playerName)
        {
            if (currentRemoteLowInternetPlayer == playerName ||
                lowInternetRemoteQueue.Contains(playerName))
                return;

            lowInternetRemoteQueue.Enqueue(playerName);

            if (!isShowingRemoteLowInternet)
                remoteLowInternetCoroutine = StartCoroutine(ProcessLowInternetRemoteQueue());
        }

        /// <summary>
        /// Removes a player from the queue and, if that player is on screen, cancels the display
        /// early and moves on to the next name or hides the text.
        /// </summary>
        public void ClearRemoteLowInternetNotification(string playerName)
        {
            if (lowInternetRemoteQueue.Contains(playerName))
            {
                // Queue<T> cannot remove from the middle, so the queue is rebuilt without that
                // player's entries.
                var updatedQueue = new Queue<string>(
                    lowInternetRemoteQueue.Where(player => player != playerName));
                lowInternetRemoteQueue = updatedQueue;
            }

            if (currentRemoteLowInternetPlayer != playerName)
                return;

            if (remoteLowInternetCoroutine != null)
            {
                StopCoroutine(remoteLowInternetCoroutine);
                remoteLowInternetCoroutine = null;
            }

            currentRemoteLowInternetPlayer = null;

            if (lowInternetRemoteQueue.Count > 0)
            {
                // Restarting shows the next queued name at once with a fresh five-second window.
                remoteLowInternetCoroutine = StartCoroutine(ProcessLowInternetRemoteQueue());
                return;
            }

            isShowingRemoteLowInternet = false;
            if (lowInternettext != null)
                lowInternettext.gameObject.SetActive(false);
            UpdatePerformanceWarningVisibility();
        }

        /// <summary>
        /// Shows each queued name in turn. Names added while it runs are still shown because the
        /// loop checks the count again after every wait.
        /// </summary>
        IEnumerator ProcessLowInternetRemoteQueue()
        {
            isShowingRemoteLowInternet = true;

            while (lowInternetRemoteQueue.Count > 0)
            {
                currentRemoteLowInternetPlayer = lowInternetRemoteQueue.Dequeue();

                if (lowInternettext != null)
                {
                    lowInternettext.text = $"{currentRemoteLowInternetPlayer} has low internet";
                    lowInternettext.gameObject.SetActive(true);
                    UpdatePerformanceWarningVisibility();
                }

                // WaitForSeconds uses scaled time, so the five seconds stretch out or stall while
                // Time.timeScale is reduced or 0.
                yield return new WaitForSeconds(5f);
            }

            // The text itself is not hidden here; the next UpdateLowInternetText call resets it
            // from the local ping state.
            currentRemoteLowInternetPlayer = null;
            remoteLowInternetCoroutine = null;
            isShowingRemoteLowInternet = false;
            UpdatePerformanceWarningVisibility();
        }

        /// <summary>
        /// Monitors the device's network ping during a live Compete race and broadcasts a
        /// low-internet warning to all other clients after a sustained period of high latency.
        /// Inactive outside Compete races and when the ping is normal.
        /// </summary>
        void HandleLowInternetBroadcast(bool hasInternet)
        {
            // 1. ONLY process low internet warnings during a live Compete race
            if ((raceStarted && GameSessionManager.Instance.currentGameMode == GameMode.Compete) && hasInternet && 
                PhotonNetwork.IsConnected && PhotonNetwork.GetPing() >= slowInternetPingThresholdMs)
            {
                // Unscaled time is used so the count continues even while the game is paused.
                slowInternetConfirmTimer += Time.unscaledDeltaTime;

                
                // A warning goes out only after 3 s of continuous high ping, and only once per
                // slow spell. For example, 2.9 s of high ping followed by one normal frame resets
                // the count to 0.
                if (!isSlowInternetConfirmed && slowInternetConfirmTimer >= 3f)
                {
                    isSlowInternetConfirmed = true;
                    NotifyOthersLowInternet();
                }
            }
            else
            {
                slowInternetConfirmTimer = 0f;

                // A recovery notice is sent only if a warning was actually broadcast for this slow
                // spell.
                if (isSlowInternetConfirmed)
                {
                    isSlowInternetConfirmed = false;
                    NotifyOthersInternetRecovered();
                }
            }
        }

        /// <summary>
        /// Shows a message and then returns the player to the menu. Every wait uses realtime
        /// because Time.timeScale is 0 during the outage, and a scaled WaitForSeconds would not
        /// finish then.
        /// </summary>
        IEnumerator ForceExitDueToNoInternet()
        {
            Debug.Log("<color=red>[Network] Timeout reached. Forcing Exit.</color>");

            if (commonPanel != null && commonPanelMessage != null)
            {
                commonPanelMessage.text = "Connection lost for too long. You are being moved back.";
                commonPanel.SetActive(true);
                UIBlocker.IsPopupOpen = true;
            }
            
            yield return new WaitForSecondsRealtime(3f);
            // Memory cleanup runs between the two pauses and must finish before the scene change
            // begins.
            yield return StartCoroutine(FullMemoryCleanup());
            yield return new WaitForSecondsRealtime(5f);

            // The communication state is captured before leaving so the menu return can take it
            // into account.
            bool wasCommunicating = CommunicationManager.Instance != null && CommunicationManager.Instance.isCommunicate;

            if (GameSessionManager.Instance != null)
            {
                yield return GameSessionManager.Instance.ReturnToMenuAfterRace(wasCommunicating);
            }
            else
            {
                // Without a session manager, the fallback loads the main menu scene directly by
                // name.
                SceneManager.LoadScene("MainMenuScene");
            }
        }

        #region System_Cleanup

        // Clear all event subscriptions when leaving the scene to prevent memory leaks.
        void OnDestroy()
        {
            // Event cleanup runs first, then every coroutine on this object is stopped so none can
            // touch the lists cleared below.
            CleanupEvents();
            StopAllCoroutines();
            
            positions?.Clear();
            sortedPositions?.Clear();
            viewIdToCarPos?.Clear();
            registeredViewIDs?.Clear();
            spawnedBots?.Clear();
            
            // The blocker is reset so that a blocking state does not linger after this manager is
            // gone.
            UIBlocker.IsPopupOpen = false;
            
            Debug.Log("Race_Manager destroyed and memory references cleared.");
        }

        /// <summary>
        /// Removes this object from Photon callbacks and unhooks the handler from
        /// MatchTimerManager's OnMatchStarted event, if that manager still exists. It also resets
        /// the weather popup flag and the popup blocker.
        /// </summary>
        private void CleanupEvents()
        {
            PhotonNetwork.RemoveCallbackTarget(this);

            if (MatchTimerManager.Instance != null)
            {
                MatchTimerManager.Instance.OnMatchStarted -= HandleMatchTimerEnded_Host;
            }

            IsWeatherPopupClosed = false;
            UIBlocker.IsPopupOpen = false;
        }

        #endregion

        #region Misc

        /// <summary>
        /// Left empty, so nothing is written to or read from the Photon stream by this object.
        /// </summary>
        public void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info) { }

        

        public void SetPreRaceState(PreRaceState newState)
        {
            // Only the master client writes the stage. The enum is stored as an int in the room
            // properties and cast back in SyncPreRaceState.
            if (!PhotonNetwork.IsMasterClient) return;

            Debug.Log($"[State] Updating Pre-Race Card to: {newState}");
            var props = new Hashtable { { "PreRaceState", (int)newState } };
            // Assumes a current room exists; it is dereferenced without a null check.
            PhotonNetwork.CurrentRoom.SetCustomProperties(props);
        }

        /// <summary>
        /// Reads the room's stage, defaulting to TournamentCard when none is set, and hides all
        /// pre-race UI before showing only the piece that matches that stage.
        /// </summary>
        public void SyncPreRaceState()
        {
            var currentState = PreRaceState.TournamentCard;
            if (PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("PreRaceState"))
            {
                currentState = (PreRaceState)PhotonNetwork.CurrentRoom.CustomProperties["PreRaceState"];
            }

            Debug.Log($"[Sync] Syncing Pre-Race State to: {currentState}");

            if (tournamentWeatherBG) tournamentWeatherBG.SetActive(false);
            if (tournamentWeatherCastUI)
            {
                tournamentWeatherCastUI.tournamentPopup.gameObject.SetActive(false);
                tournamentWeatherCastUI.weatherPopup.gameObject.SetActive(false);
            }

            if (startUI) startUI.SetActive(false);
            if (startingGridController) startingGridController.gameObject.SetActive(false);

            switch (currentState)
            {
                case PreRaceState.TournamentCard:
                    Show_StartUI();
                    break;

                case PreRaceState.WeatherCard:
                    Debug.Log("[Sync] Jumping to Weather Card");
                    if (tournamentWeatherBG) tournamentWeatherBG.SetActive(true);
                    if (tournamentWeatherCastUI)
                    {
                        // The weather popup coroutine runs on the cast UI's own object, while this
                        // manager waits separately before opening the start UI.
                        tournamentWeatherCastUI.StartCoroutine(tournamentWeatherCastUI.ShowWeatherPopup());
                        StartCoroutine(StartUI_DelayAfterWeather());
                    }
                    break;

                case PreRaceState.RacerList:
                    Debug.Log("[Sync] Jumping to Racer List");
                    // Later stages mark the weather popup as closed, since that step has already
                    // passed.
                    IsWeatherPopupClosed = true;
                    if (startUI)
                    {
                        startUI.SetActive(true);
                        var ui = startUI.GetComponent<Start_Finish_UI>();
                        if (ui) ui.InitializeParticipantList();
                    }
                    break;

                case PreRaceState.StartingGrid:
                    Debug.Log("[Sync] Jumping to Starting Grid");
                    IsWeatherPopupClosed = true;
                    if (startingGridController)
                    {
                        startingGridController.gameObject.SetActive(true);
                        
                        // --- NEW FIX ---
                        // Manually trigger the cutscene AI check just in case the 
                        // controller's Awake() method missed the component initialization.
                        var cutscene = FindFirstObjectByType<Start_Cutscene>();
                        if (cutscene != null)
                        {
                            cutscene.OnStartingGridOpened();
                        }
                        // ---------------

                        startingGridController.InitializeDataForStartingGrid();
                    }
                    break;

                case PreRaceState.RaceLive:
                     // Once the race is live, no pre-race UI is reopened.
                     Debug.Log("[Sync] Race is Live. No Pre-Transition UI.");
                    break;
            }
        }

        private IEnumerator StartUI_DelayAfterWeather()
        {
            // Uses a scaled 3 s wait before running the normal start-UI delay.
            yield return new WaitForSeconds(3f);
            StartCoroutine(StartUI_Delay());
        }
        
        #endregion

        static void RaiseMinimapIconAboveRoad(Transform iconTransform)
        {
            // Moves the icon one world unit straight up from its current position.
            iconTransform.position += Vector3.up * 1f;
        }
    }
}
