/*
 * Keeps the race manager's standings and its pre-race and result screens up to date.
 * Update_Position stores a reported progress value for one racer. Outside window mode it also
 * re-derives each unfinished racer's progress from its car's lap and checkpoint segment. At most
 * every 0.2 seconds it re-sorts the shared positions list into sortedPositions, then refreshes
 * ranks, car visuals, the local "Pos" text and the leaderboard. Show_StartUI and the StartUI_Delay
 * coroutine switch from the sponsor or weather screen to the racer list and start panel.
 * Update_Final_Leaderboard_UI rebuilds the winner board rows from the sorted racers, the optional
 * host payload and hostMatchResponse, and for spectators chains into timed exit coroutines.
 */
using PhotonHashtable = ExitGames.Client.Photon.Hashtable;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using ExitGames.Client.Photon;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Unity.Cinemachine;
using Photon.Pun;
using Photon.Realtime;
using Random = UnityEngine.Random;

namespace IxveTo
{
    public partial class Race_Manager : MonoBehaviourPunCallbacks, IPunObservable
    {
        

        #region Photon RPC's

        ///------------------------ RPC's Triggered from Host Player to all ------------------------///
        
        public void Update_Position(int id, float totalPoints, bool isdebug)
        {
            // 1. Find My Racer Data (for UI highlight in Window Standings)
            Racer_Position myRacerData = null;
            // In window mode the racer record is matched by Photon view ID, otherwise by racer ID,
            // so id must be of the kind the current mode expects; with no match the reported value
            // and the time sync below are skipped, though sorting still runs.
            if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame)
                myRacerData = positions.FirstOrDefault(x => x.PhotonViewID == id);
            else
                myRacerData = positions.FirstOrDefault(x => x.ID == id);
            
            if (myRacerData != null)
            {
                // The reported value is stored as received; in window mode it stays the ranking
                // key, while outside window mode the loop below may replace it for unfinished
                // racers.
                myRacerData.Position = totalPoints; 
                
            }
           
            // =================================================================================================
            // RECALCULATE PROGRESS FOR ALL RACERS ON EVERY SYNC UPDATE
            // =================================================================================================
            
            Checkpoint_Manager checkpointManager = FindFirstObjectByType<Checkpoint_Manager>();
            // The scene-wide lookup of Car_Position components, inactive ones included, is done at
            // most once per call and reused by the progress loop, the time sync and the ranking
            // loop.
            Car_Position[] allCars = null; // Cache for non-window mode
            
            // Outside window mode every racer's progress is recomputed locally from its car, so
            // racers whose own update has not arrived are still ranked from their current car
            // transform.
            if (GameSessionManager.Instance.currentGameMode != GameMode.MultiPlayerWindowGame)
            {
                 foreach (var r in positions)
                {
                    // Find car component
                    Car_Position cp = null;
                    if(allCars == null) allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include,FindObjectsSortMode.None);
                    foreach(var c in allCars) if(c.RacerID == r.ID) { cp = c; break; }

                    // Racers without a matching car, or scenes with no checkpoint manager or no
                    // checkpoints, keep their previous Position.
                    if (cp != null && checkpointManager != null && checkpointManager.checkpoints.Count > 0)
                    {
                        // Use local car data
                        int lap = cp.currentLap; 
                        int totalCheckpoints = checkpointManager.checkpoints.Count;

                        // Finished racers are skipped so their final value stays fixed; with fewer
                        // than two checkpoints no segment can be formed and Position is left
                        // untouched.
                        if (totalCheckpoints >= 2 && !r.matchCompleted)
                        {
                            // The car's checkpoint counter is clamped into the list range, so an
                            // out-of-range counter is treated as the first or last checkpoint.
                            int prevIndex = Mathf.Clamp(cp.currentCheckpoint, 0, totalCheckpoints - 1);
                            if (prevIndex < 0) prevIndex = 0;
                            if (prevIndex >= totalCheckpoints) prevIndex = totalCheckpoints - 1;
                            // The next index wraps around; with 10 checkpoints, prevIndex 9 gives
                            // nextIndex 0, the closing segment of the lap.
                            int nextIndex = (prevIndex + 1) % totalCheckpoints;

                            Transform prev = checkpointManager.checkpoints[prevIndex];
                            Transform next = checkpointManager.checkpoints[nextIndex];

                            // Progress is the car's projected fraction along the segment: 0 at
                            // prev, 1 at next, negative behind prev and above 1 past next.
                            float progress = GetProgressInSegment(cp.transform.position, prev.position, next.position);
                            
                            int attempts = 0;
                            // A negative fraction means the car is behind the checkpoint it is
                            // recorded at, so the segment is moved back one checkpoint at a time,
                            // at most three times and never below index 0, until the car projects
                            // at or beyond a segment start.
                            while (progress < 0f && prevIndex > 0 && attempts < 3)
                            {
                                prevIndex--;
                                nextIndex = (prevIndex + 1) % totalCheckpoints;
                                prev = checkpointManager.checkpoints[prevIndex];
                                next = checkpointManager.checkpoints[nextIndex];
                                progress = GetProgressInSegment(cp.transform.position, prev.position, next.position);
                                attempts++;
                            }

                            float newPos;
                            // On the first lap at the start segment the value may go negative:
                            // progress is clamped to -1..1 and scaled by 100, so a car a full
                            // segment behind the start reads -100 and ranks behind cars that have
                            // crossed it.
                            if (lap <= 1 && prevIndex == 0)
                            {
                                float clampedProgress = Mathf.Clamp(progress, -1f, 1f);
                                newPos = clampedProgress * 100f;
                            }
                            else
                            {
                                float clampedProgress = Mathf.Clamp01(progress);
                                // Laps dominate, then checkpoint index, then the in-segment
                                // fraction: lap 3, checkpoint 4, fraction 0.5 gives 2,000,000 +
                                // 4,000 + 50 = 2,004,050. The fraction adds at most 100 and each
                                // checkpoint 1000, so a later checkpoint always outranks more
                                // progress within an earlier one while a lap has fewer than 1000
                                // checkpoints.
                                newPos = (Mathf.Max(0, lap - 1) * 1000000f) + (prevIndex * 1000f) + (clampedProgress * 100f);
                            }
                            
                            // IMPORTANT: If this is our own racer (UI highlight target), DO NOT overwrite 
                            // the value received via RPC (totalPoints) with a smaller one.
                            if (myRacerData != null && r == myRacerData)
                            {
                                // For the racer just reported, the larger of the received value
                                // and the local estimate is kept, so a lagging local car transform
                                // cannot move that racer backwards.
                                r.Position = Mathf.Max(r.Position, newPos);
                            }
                            else
                            {
                                r.Position = newPos;
                            }
                        }
                    }
                }
            }

            // Sync Time/Status from Car_Position to Racer_Position (for the updated racer)
            if (myRacerData != null)
            {
                // The car is found through viewIdToCarPos in window mode and by scanning the
                // cached car list otherwise, using the same key that found the racer record.
                Car_Position cp = null;
                if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame)
                    viewIdToCarPos.TryGetValue(myRacerData.PhotonViewID, out cp);
                else
                {
                    if(allCars == null) allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include,FindObjectsSortMode.None);
                    foreach(var c in allCars) if(c.RacerID == myRacerData.ID) { cp = c; break; }
                }

                // Without a matching car the racer's times are left as they were.
                if (cp != null)
                {
                    // Best time always follows the car's networked value; the current time shows
                    // the networked finish time once it is positive, otherwise the manager's
                    // running race clock.
                    myRacerData.BestTime = cp.networkBestTime;
                    // If the car has finished, show the network finish time.
                    if (cp.networkFinishTime > 0f)
                    {
                        myRacerData.CurrentTime = cp.networkFinishTime;
                    }
                    else
                    {
                        myRacerData.CurrentTime = currentTime;
                    }
                }
            }

             if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame) // If own car, force immediate re-sort
             {
                // When the reported view is the local player's own car, the throttle timestamp is
                // reset so the sort below runs in this call instead of waiting out the 0.2 second
                // window.
                if (playerPosition != null && playerPosition.photonView != null && playerPosition.photonView.ViewID == id) 
                {
                    lastSortTime = 0f; 
                }
             }

            // THROTTLED RE-SORTING (Every 0.2s)
            if (Time.time < lastSortTime + 0.2f)
                return;
            
            // Calls within 0.2 seconds of the last sort return here after storing their data. The
            // sort puts finished racers first by ascending finish time, then unfinished racers by
            // descending Position; finished at 95.2 and 97.0 plus unfinished at 2,004,050 and
            // 1,010,020 rank 1 to 4 in that order.
            lastSortTime = Time.time;

            // SORTING AND UI UPDATES
            sortedPositions = positions
                .OrderByDescending(p => p.matchCompleted) // Completed racers at top
                .ThenBy(p => p.matchCompleted ? p.CurrentTime : float.MaxValue) // Faster finish time first
                .ThenByDescending(p => p.matchCompleted ? 0f : p.Position) // Sort by Race Progress
                .ToList();
                
            // Update UI Rankings  
            for (int i = 0; i < sortedPositions.Count; i++)
            {
                var racer = sortedPositions[i];
                // OfficialRank is 1-based, while Update_Visuals below receives the 0-based index.
                racer.OfficialRank = i + 1;

                // Update UI + Visuals on every client
                Car_Position carPos = null;
                // Use Photon ViewID in window mode
                
                if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame)
                {
                    // Racers with no registered car still get a rank but no visual update.
                    if(viewIdToCarPos.TryGetValue(racer.PhotonViewID, out var c)) carPos = c;
                }
                else
                {
                    // Fallback: Iterate to find carPos with matching RacerID for non-window mode
                    if(allCars == null) allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Include,FindObjectsSortMode.None);
                    foreach(var c in allCars) if(c.RacerID == racer.ID) { carPos = c; break; }
                }
                
                if (carPos != null)
                {
                    carPos.Update_Visuals(i, true);
                    
                    // If this is the local player's car, also update the "Pos : X / Y" text
                    if (!carPos.isBot && playerInfo != null && carPos == playerPosition)
                    {
                        // Only the local, non-bot car writes the "Pos" text as rank over the total
                        // racer count, e.g. "Pos : 2 / 6".
                        playerInfo.text = $"Pos : {i + 1} / {sortedPositions.Count}";
                    }
                }
            }
            
            // Update Leaderboard if active
            if (leaderboardManager != null && leaderboardManager.gameObject.activeInHierarchy)
            {
                // The leaderboard is refreshed only while its object is active in the hierarchy; a
                // hidden board is not updated by this call.
                leaderboardManager.RefreshLeaderboard();
            }
        }

        /// <summary>
        /// Projects the car's offset from prevPos onto the segment direction and divides by the
        /// segment length. Example: prev (0,0,0), next (10,0,0), car (4,3,0) gives 4 / 10 = 0.4,
        /// with the sideways offset ignored. Segments shorter than 0.01 units return 0 instead of
        /// dividing by a near-zero length.
        /// </summary>
        private float GetProgressInSegment(Vector3 carPos, Vector3 prevPos, Vector3 nextPos)
        {
            Vector3 segment = nextPos - prevPos;
            float mag = segment.magnitude;
            if (mag < 0.01f) return 0f;
            return Vector3.Dot(carPos - prevPos, segment.normalized) / mag;
        }


        /// <summary>
        /// Hides the start panel and opens one pre-race screen: the sponsor logo screen when
        /// dynamic ads are enabled, otherwise the weather screen, each started through its own
        /// InitialFunctionality call. The racer detail and the starting grid are hidden in both
        /// branches.
        /// </summary>
        public void Show_StartUI()
        {
            Debug.Log("ShowStartUI");
            startUI.SetActive(false);
            if (isDynamicAdsEnable)
            {
                startingSinglePlayerDetail.gameObject.SetActive(false);
                startingGridController.gameObject.SetActive(false);
                sponsorsLogoPreTransitionScreenBG.SetActive(true);
                tournamentWeatherBG.SetActive(false);
                sponsorsLogoPreTransitionScreenBG.GetComponent<SponsorsLogoScreenUIScript>().InitialFunctionality();
            }
            else
            {
                
                startingSinglePlayerDetail.gameObject.SetActive(false);
                startingGridController.gameObject.SetActive(false);
                sponsorsLogoPreTransitionScreenBG.SetActive(false);
                tournamentWeatherBG.SetActive(true);
                tournamentWeatherCastUI.InitialFunctionality();  
            }
        }

        /// <summary>
        /// Coroutine that closes the weather, racer detail and starting grid screens, marks the
        /// weather popup closed and moves the pre-race state to the racer list before showing the
        /// start panel.
        /// </summary>
        public IEnumerator StartUI_Delay() 
        {
            // The 0.005 second wait pushes the switch to a later frame instead of the frame in
            // which the coroutine starts.
            yield return new WaitForSeconds(0.005f);
            tournamentWeatherBG.SetActive(false);
            startingSinglePlayerDetail.gameObject.SetActive(false);
            startingGridController.gameObject.SetActive(false);
            IsWeatherPopupClosed = true;
            SetPreRaceState(PreRaceState.RacerList);
            if (startUI)
            {
                
                startUI.SetActive(true);
                Debug.Log("Instantiate start UI");
                Start_Finish_UI startFinishUI = startUI.GetComponent<Start_Finish_UI>();
                if (startFinishUI != null)
                {
                    // The participant list is rebuilt first, then every racer with a non-empty
                    // UserID is marked checked in; racers with an empty or null UserID stay
                    // unmarked.
                    startFinishUI.InitializeParticipantList();
                    foreach (var p in positions)
                    {
                        if (!string.IsNullOrEmpty(p.UserID))
                        {
                            startFinishUI.SetPlayerCheckedIn(p.UserID);
                        }
                    }
                }
            }

            // canStart is set even when startUI is not assigned, so starting does not depend on
            // the panel existing.
            canStart = true;

            if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame)
            {
                // In window mode only the master client sees the start and exit buttons, and other
                // clients have both hidden; outside window mode their visibility is left as it
                // was.
                bool isHost = PhotonNetwork.IsMasterClient;

                if (uiStartButton != null)
                {
                    uiStartButton.SetActive(isHost);
                }

                if (uiExitButton != null)
                {
                    uiExitButton.SetActive(isHost);
                }
            }
        }


       /// <summary>
       /// Rebuilds the winner board rows from sortedList, adding values from the optional host
       /// payload and GameData's hostMatchResponse. The header text chooses between two views: a
       /// congratulations view in race order, or a final result view sorted by points that shows
       /// penalties and damage.
       /// </summary>
       private void Update_Final_Leaderboard_UI(List<Racer_Position> sortedList, HostFinalSummaryPayload sourceData = null)
{
    // The reconnecting panel and the spectator flag are reset before the null checks below, so
    // both happen even when the board cannot be built.
    if (reconnectingPanel != null)
    {
        reconnectingPanel.SetActive(false);
    }
    if (GameSessionManager.Instance.isSpectator)
    {
        PlayerPrefs.SetString("IsSpectatorConnected","false");
    }
    // ---------------------------------------------------------
    // 1. LOG DATA FOR EASY VERIFICATION
    // ---------------------------------------------------------
            
    // Log from Racer_Position List (Calculated Sort)
    RacerPositionWrapper listWrapper = new RacerPositionWrapper { list = sortedList };
    // JsonUtility does not serialize a bare list at top level, so the list is wrapped in an object
    // before logging.
    Debug.Log("Racer List JSON:\n" + JsonUtility.ToJson(listWrapper, true));

    List<CombinedUserResult> combinedResultsList = new List<CombinedUserResult>();

    // Log from Host (Server Source Data)
    if (sourceData != null)
            {
               Debug.Log("Host Summary JSON:\n" + JsonUtility.ToJson(sourceData, true));
            }

    // ---------------------------------------------------------
    // 2. SETUP & COMPONENT VALIDATION
    // ---------------------------------------------------------
    Debug.Log("<color=orange>=== [UI UPDATE] Final Leaderboard ===</color>");
    Debug.Log($"[UI] Sorted List Count: {sortedList.Count}");
    Debug.Log($"[UI] Has Source Data (Host Payload)? {sourceData != null}");

    // Without winnerUI or its Start_Finish_UI the method returns before any rows are cleared or
    // built.
    if (winnerUI == null)
    {
        Debug.LogError("[UI] WinnerUI is NULL!");
        return;
    }
    
    if (GameSessionManager.Instance.currentGameMode != GameMode.MultiPlayerWindowGame)
    {
        // Force wide layout immediately
        var windowCont = winnerUI.transform.GetChild(0).GetComponent<RectTransform>();
        // Outside window mode the first child of the winner panel is widened to 1240 units and
        // keeps its height.
        if (windowCont != null) windowCont.sizeDelta = new Vector2(1240f, windowCont.sizeDelta.y);
    }
    
    Start_Finish_UI sfu = winnerUI.GetComponent<Start_Finish_UI>();
    if (sfu == null)
    {
        Debug.LogError("[UI] Start_Finish_UI Component NOT found!");
        return;
    }

    // ---------------------------------------------------------
    // 3. MODE DETERMINATION
    // ---------------------------------------------------------
    congratsPopup.SetActive(false);
    
    // Check if we are Showing Final Result (Points/Rank) OR just "Game Finished" (Congratulations/Positions)
    bool isFinalResult = winnerUIHeader.GetComponent<TextMeshProUGUI>().text ==
                         LocalizationManager.Instance.GetText("GameScreenMatchSummaryResultText");

    // isFinalResult is true only when the header already shows the localized match summary text,
    // so the header must be set before this call to get the final view. The congratulations branch
    // does not change currentMode, which keeps its earlier value.
    if (!isFinalResult)
    {
        sfu.exitButton.SetActive(true);
        sfu.finalResultExitButton.SetActive(false);
        sfu.knockoutModeItems.SetActive(false);
    }

    else
    {
        currentMode = ResultMode.MatchSummary;
        sfu.exitButton.SetActive(false);
        sfu.finalResultExitButton.SetActive(true);
        sfu.windowModeItems.SetActive(false);
        sfu.knockoutModeItems.SetActive(true);
        sfu.viewCurrentStandingsBtn.SetActive(true);
        // Spectators have every exit, mode and standings control hidden; their exit comes from the
        // delayed coroutine started at the end.
        if (GameSessionManager.Instance.isSpectator)
        {
            sfu.exitButton.SetActive(false);
            sfu.finalResultExitButton.SetActive(false);
            sfu.windowModeItems.SetActive(false);
            sfu.knockoutModeItems.SetActive(false);
            sfu.viewCurrentStandingsBtn.SetActive(false);
        }
    }

    // ---------------------------------------------------------
    // 4. MODE-BASED SORTING (Display Logic)
    // ---------------------------------------------------------
    // We clone the list to avoid affecting other logic.
    List<Racer_Position> displayList = new List<Racer_Position>(sortedList);

    // Sorting a copy leaves the caller's sortedList in race order.
    if (isFinalResult)
    {
        // Final Result: Sort by Points (Descending) -> Rank
        Debug.Log("[UI] Final Result Mode: Sorting by Points, then Finish Time, then Best Lap.");
        // Final view order is higher points first, then lower finish time, then lower best lap.
        // Example: two racers on 40 points with times 95.2 and 97.0 put 95.2 first; times equal
        // within float tolerance fall through to best lap.
        displayList.Sort((a, b) => 
        {
            int pointsA = GetPointsForUser(a.UserID, sourceData);
            int pointsB = GetPointsForUser(b.UserID, sourceData);
            
            // 1. Points (Descending)
            if (pointsB != pointsA) return pointsB.CompareTo(pointsA);
            
            // 2. Time (Ascending)
            if (!Mathf.Approximately(a.CurrentTime, b.CurrentTime))
                return a.CurrentTime.CompareTo(b.CurrentTime);

            // 3. Best Lap (Ascending)
            return a.BestTime.CompareTo(b.BestTime);
        });
    }
    else
    {
        // Congratulations/Short Result: Keep Race Position (Progression)
        Debug.Log("[UI] Congratulations Mode: Keeping Race Position Sort.");
        // displayList is already sorted by Position from the core sorting logic.
    }

    // ---------------------------------------------------------
    // 5. INSTANTIATE ROWS
    // ---------------------------------------------------------
    Debug.Log("[UI] Clearing old rows...");
    // Unity's Destroy takes effect at the end of the frame, so old rows are still children of
    // contentParent while the new ones are instantiated in this frame.
    foreach (Transform child in sfu.contentParent) Destroy(child.gameObject);

    // Holds the formatted finish time of the previous completed row so that identical displayed
    // times can be flagged.
    string lastDisplayedTime = ""; // For Tie Logic Display

    for (int i = 0; i < displayList.Count; i++)
    {
        var racer = displayList[i];
        
        Debug.Log($"--------------------------------------------------");
        Debug.Log($"[UI] Processing Row {i+1}: {racer.Name} {racer.CurrentTime} (ID: {racer.UserID})");

        WinnerboardRowUI row = Instantiate(sfu.rowPrefab, sfu.contentParent).GetComponent<WinnerboardRowUI>();
        // hostMatchResponse is read again for every row; its stage_type picks the window layout
        // with rounds or the time-trial layout with attempts, and any other value leaves the
        // layout as set above.
        var firstPlayer = GameData.Instance.hostMatchResponse;
        CombinedUserResult userResults = new CombinedUserResult();
        userResults.userId = racer.UserID;
        if (currentMode == ResultMode.MatchSummary && firstPlayer != null)
        {
            if (firstPlayer.stage_type == "window")
            {
                Debug.Log("WindowMode True");
                sfu.windowModeItems.SetActive(true);
                sfu.knockoutModeItems.SetActive(false);
                sfu.viewCurrentStandingsBtn.SetActive(true);
                sfu.roundsItems.SetActive(true);
                sfu.attemptsItems.SetActive(false);
                // The position, rounds and attempts counters are written only when their values
                // are non-zero; a zero leaves the existing text in place.
                if (firstPlayer.current_position != 0 && sfu.currentPosItems != null && sfu.currentPosText != null)
                {
                    sfu.currentPosText.text = firstPlayer.current_position.ToString();
                }
                if (firstPlayer.completed_rounds != 0 && firstPlayer.total_rounds != 0 && sfu.roundsItems != null && sfu.roundsText !=null)
                {
                    sfu.roundsText.text = firstPlayer.completed_rounds + "/" + firstPlayer.total_rounds;
                } 
                
            }
            else if (firstPlayer.stage_type == "timetrail")
            {
                Debug.Log("TimeTrail True");
                sfu.windowModeItems.SetActive(true);
                sfu.knockoutModeItems.SetActive(false);
                sfu.viewCurrentStandingsBtn.SetActive(true);
                sfu.roundsItems.SetActive(false);
                sfu.attemptsItems.SetActive(true);
                if (firstPlayer.current_position != 0 && sfu.currentPosItems != null && sfu.currentPosText != null)
                {
                    sfu.currentPosText.text = firstPlayer.current_position.ToString();
                }
                if (firstPlayer.completed_attempts != 0 && firstPlayer.total_attempts != 0 && sfu.attemptsItems != null && sfu.attemptsText != null)
                {
                    sfu.attemptsText.text = firstPlayer.completed_attempts + "/" + firstPlayer.total_attempts;
                }
                
            }
        }
       
        if (currentMode == ResultMode.MatchSummary)
        {
            row.viewResultSummary.gameObject.SetActive(true);
            // playerScore stays null when hostMatchResponse or its data has not been received.
            var playerScore =  firstPlayer?.data?.Find(x => x.user_id == racer.UserID);
            // The completed-matches counter and the message below describe the local user, not the
            // racer in this row, so every row writes the same values.
            if (sfu.completedMatchesItems != null && sfu.completedMatchesText !=null && firstPlayer != null && firstPlayer.data != null)
            {
                string currentUserId = GameSessionManager.Instance.userID;

                var playerInfo =  firstPlayer.data.Find(x => x.user_id == currentUserId);
                if (playerInfo != null && playerInfo.completed_matches != 0 && firstPlayer.total_matches != 0)
                {
                    sfu.completedMatchesText.text = playerInfo.completed_matches + "/" + firstPlayer.total_matches;
                }
                if(playerInfo != null && firstPlayer != null)
                {
                    int completed = playerInfo.completed_matches;
                    int total = firstPlayer.total_matches;
                    // Example: 5 total and 3 completed shows "You have 2 more matches to complete
                    // in this stage"; 1 remaining uses "match"; more completed than total leaves
                    // the text unchanged.
                    if (completed < total)
                    {
                        int remaining = total - completed;
                        sfu.showingTextforUser.text = "You have " + remaining + " more " + (remaining == 1 ? "match" : "matches") + " to complete in this stage";
                    }
                    else if (completed == total)
                    {
                        sfu.showingTextforUser.text = "You completed all the matches in this stage";
                    }
                }
                // Listeners are cleared before adding because this block runs once per row;
                // without clearing, one click would run the handler once per row.
                sfu.viewCurrentStandingsBtn.GetComponent<Button>().onClick.RemoveAllListeners();
                sfu.viewCurrentStandingsBtn.GetComponent<Button>().onClick.AddListener(() =>
                {
                    GameSessionManager.Instance.gameSourceScreen = "LiveMatchSummary";

                    GameSessionManager.Instance.returnToSourceScreen = true;
                    
                    // The click marks the live match summary as the screen to return to, then goes
                    // back to the garage in window mode or runs the panel's exit handler in
                    // hot-lap and time-trial quick races; other modes only get the flags set.
                    if (GameSessionManager.Instance.currentGameMode == GameMode.MultiPlayerWindowGame)
                    {
                        ReturnToGarageAfterFinalResult();
                    }
                    else
                    {
                        if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap ||
                            GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)

                        {
                            sfu.ExitButtonClicked();
                        }
                        
                    }
                });
            }
            // Per-row values come from the matching user's meta in hostMatchResponse and are
            // copied as strings into userResults for the combined summary.
            if (playerScore != null && playerScore.meta != null)
            {
                // 2. Populate userResults from Meta
                if (playerScore.meta != null)
                {
                    var meta = playerScore.meta;
                    userResults.cleanRace = meta.clean_race.ToString();
                    userResults.points = meta.points.ToString();
                    userResults.penaltyPercentage = meta.penalty_percentage.ToString();
                    userResults.penaltyPoints = meta.penalty_points.ToString();
                    userResults.totalPoints = meta.total_points.ToString();
                    userResults.fastestLap = meta.fastest_lap.ToString();
                    userResults.damagePercentage = meta.damage_percentage.ToString();

                    // View summary button interactability
                    if (GameSessionManager.Instance.isSpectator) 
                    {
                         // Spectators cannot view summaries
                        row.viewResultSummary.GetComponent<Button>().interactable = false;
                        // Also hide the menu button (vertical dots)
                        if (row != null && row.menuBtn != null)
                        {
                            row.menuBtn.gameObject.SetActive(false);
                        }
                    }
                    else
                    {
                        // The spectator and player branches do the same thing: the summary button
                        // is made non-interactable and the menu button is hidden.
                        row.viewResultSummary.GetComponent<Button>().interactable = false;
                        // Also hide the menu button (vertical dots)
                        if (row != null && row.menuBtn != null)
                        {
                            row.menuBtn.gameObject.SetActive(false);
                        }
                    }
                }
            }
            else
            {
                // Without meta the summary fields are filled with dashes and the summary button is
                // hidden for this row.
                Debug.LogWarning($"[UI] No meta data found for UserID: {racer.UserID}");
                // Fill with Dashes
                userResults.cleanRace = "---";
                userResults.points = "---";
                userResults.penaltyPercentage = "---";
                userResults.penaltyPoints = "---";
                userResults.totalPoints = "---";
                userResults.fastestLap = "---";
                userResults.damagePercentage = "---";
                
                if (row.viewResultSummary != null) row.viewResultSummary.gameObject.SetActive(false);
            }
        }
        else if(currentMode == ResultMode.Congratulation)
        {
            Debug.Log("CurrentModeCongrats");
            if (row.viewResultSummary != null) 
            {
                Debug.Log("CurrentModeCongratsDisable");
                row.viewResultSummary.gameObject.SetActive(false);
            }
        }
        else
        {
            if (row.viewResultSummary != null) row.viewResultSummary.gameObject.SetActive(false);
        }
        
        // The row whose UserID matches the local user is highlighted, and every other row's
        // highlight is explicitly turned off.
        if(GameSessionManager.Instance.userID == racer.UserID)
        {
            row.highlightImg.SetActive(true);
        }
        else
        {
            row.highlightImg.SetActive(false);
        }

        // ---------------------------------------------------------
        // 6. DATA POPULATION
        // ---------------------------------------------------------
        if (row != null)
        {
            // A. Basic Info
            if (row.posText) row.posText.text = (i + 1).ToString();
            // The displayed position is the row index in displayList, so in the final view it
            // follows the points order rather than OfficialRank.
            if (row.nameText) row.nameText.text = racer.Name;
            userResults.position = i + 1;
            userResults.playerName = racer.Name;
            // --- B. Points ---
            if (row.pointsText)
            {
                if (isFinalResult)
                {
                    // Points come from GetPointsForUser with the host payload, the same source the
                    // final sort uses.
                    int points = GetPointsForUser(racer.UserID, sourceData);
                    string saveData = FormatPoints(points);
                    row.pointsText.text = $"{saveData} Pts";
                    
                    Debug.Log($"[UI] Row {i}: User {racer.UserID} Points: {saveData}");
                }
                else
                {
                    row.pointsText.text = "---";
                }
            }
            // Data Lookup
            string statusStr = "";
            string timeStr = "";

            // Server Data
            HostParticipantData serverData = null;
            // serverData is this user's entry in the host payload; when present, completion is
            // true only for the exact status "completed", otherwise the local matchCompleted flag
            // decides.
            if (sourceData != null && sourceData.participants != null)
                serverData = sourceData.participants.Find(x => x.user_id == racer.UserID);

            // Logic: Completed?
            bool isCompleted = serverData != null ? (serverData.status == "completed") : racer.matchCompleted;

            // --- C. Status & Disconnect Check ---
            bool isDisqualified = false;
            // A racer whose Photon player has a true CleanQuit custom property is shown as
            // disqualified, ahead of any server status; racers not in the room's player list skip
            // this check.
            Player photonPlayer = PhotonNetwork.PlayerList.FirstOrDefault(x => x.UserId == racer.UserID);
            if (photonPlayer != null)
            {
                if (photonPlayer.CustomProperties.TryGetValue("CleanQuit", out object cleanQuit))
                {
                    if ((bool)cleanQuit)
                    {
                        // If UI said they quit cleanly, mark Disqual, ignoring everything else
                        isDisqualified = true;
                    }
                }
            } 

            // Determine Status Text by Strict Server Logic
            if (isDisqualified)
            {
                // Clean quit logic -> Server penalty usually follows, rendering this redundancy, 
                // but keeping it for immediate feedback if server is slow.
                statusStr = "<color=red>Disqualified</color>";
                  timeStr = "QUIT";
            }
            else if (serverData != null)
            {
                // STRICTLY TRUST SERVER STATUS ("Finish all" = "completed")
                string s = serverData.status.ToLower();
                // Known statuses are matched after lowercasing and shown in color; any other
                // status is shown lowercased without color.
                if (s == "completed") statusStr = "<color=green>Completed</color>";
                else if (s == "incompleted") statusStr = "<color=yellow>Incompleted</color>";
                else if (s == "disqualified") statusStr = "<color=red>Disqualified</color>";
                else statusStr = s; 
            }
            else
            {
                // FALLBACK (If Host data is completely missing, rely on local flow)
                statusStr = isCompleted ? "<color=green>Completed</color>" : "<color=yellow>Ongoing</color>";
            }


            // --- D. Best Time ---
            if (row.bestTimeText != null)
            {
                // Unfinished racers show a placeholder instead of their recorded best time.
                if (isCompleted)
                    row.bestTimeText.text = FormatTime(racer.BestTime);
                else
                    row.bestTimeText.text = "--:--:--";
            }

            // --- E. Finish Time & Tie Logic ---
            if (isCompleted)
            {
                string uiTime = FormatTime(racer.CurrentTime);

                // Tie Display Logic (Visual Only)
                if (!isFinalResult && i > 0 && uiTime == lastDisplayedTime)
                {
                    // In the congratulations view, a row whose formatted time equals the previous
                    // row's gets a red suffix with the raw difference, never shown below 0.001.
                    // Example: 83.4561 after 83.4558, both formatting the same, differs by 0.0003,
                    // which is raised to "+0.001".
                    float prevTime = displayList[i - 1].CurrentTime;
                    float diff = racer.CurrentTime - prevTime;
                    if (diff < 0.001f) diff = 0.001f; 
                    
                    string diffStr = string.Format("+{0:0.000}", diff);
                    timeStr = uiTime + $" <color=red><size=12>{diffStr}</size></color>";
                }
                else
                {
                    timeStr = uiTime;
                }
                
                lastDisplayedTime = uiTime;
            }
            else
            {
                timeStr = "--:--:--";
                // Clearing the previous time on unfinished rows means a tie is detected only
                // between adjacent completed rows.
                lastDisplayedTime = ""; 
            }
            

            // The same status and time strings, color markup included, are stored into userResults
            // for the combined summary.
            if (row.timeText) row.timeText.text = timeStr;
            if (row.statusText) 
            {
                row.statusText.text = statusStr;
            }
            userResults.status = statusStr;
            userResults.finishTime = timeStr;
            
            // --- F. Penalties ---
            if (row.penaltyText)
            {
                if (isFinalResult)
                {
                    // The penalty comes from the host payload clamped to 0..100; without an entry
                    // it stays 0, shown as a green "0%".
                    float rawPenalty = 0f;
                    if(serverData != null) 
                    {
                        rawPenalty = serverData.penalties;
                        rawPenalty = Mathf.Clamp(rawPenalty, 0f, 100f); // Clamp 0-100

                    }

                    // The label is rounded but the color uses the unrounded value: 25.4 shows
                    // "25%" in yellow, 37.6 shows "38%" in yellow, 80 shows "80%" in red.
                    string penaltyStr = Mathf.RoundToInt(rawPenalty).ToString() + "%";

                    // 0-25: Green
                    // 26-50: Yellow
                    // 51-75: Orange
                    // 76-100: Red

                    if (rawPenalty <= 25f)
                        row.penaltyText.color = Color.green;
                    else if (rawPenalty <= 50f)
                        row.penaltyText.color = Color.yellow;
                    else if (rawPenalty <= 75f)
                        row.penaltyText.color = new Color(1f, 0.64f, 0f); // Orange
                    else
                        row.penaltyText.color = Color.red;
                    row.penaltyText.text = penaltyStr;
                }
                else
                {
                    row.penaltyText.text = "---";
                    row.penaltyText.color = Color.white;
                }
            }

            // --- G. Damage ---
            if (row.damageText)
            {
                if (isFinalResult)
                {
                    // Damage uses the same clamp, rounding and color bands as penalties, read from
                    // damage_percentage.
                    float rawDamage = 0f;
                    if (serverData != null)
                    {
                        rawDamage = serverData.damage_percentage;
                        rawDamage = Mathf.Clamp(rawDamage, 0f, 100f); // Clamp 0-100
                    }
                    string dmgStr = Mathf.RoundToInt(rawDamage).ToString() + "%";

                    // Same color coding as penalties
                    if (rawDamage <= 25f)
                        row.damageText.color = Color.green;
                    else if (rawDamage <= 50f)
                        row.damageText.color = Color.yellow;
                    else if (rawDamage <= 75f)
                        row.damageText.color = new Color(1f, 0.64f, 0f); // Orange
                    else
                        row.damageText.color = Color.red;

                    row.damageText.text = dmgStr;
                }
                else
                {
                    row.damageText.text = "---";
                    row.damageText.color = Color.white;
                }
            }
        }
        else
        {
            Debug.LogError($"[UI] WinnerboardRowUI component missing on prefab for {racer.Name}");
        }
        if (currentMode == ResultMode.Congratulation)
        {
            Debug.Log("CurrentModeCongrats");
            if (row.viewResultSummary != null) 
            {
                Debug.Log("CurrentModeCongratsDisable");
                row.viewResultSummary.gameObject.SetActive(false);
            }
        }
        // Only the final view collects rows into the combined summary.
        if (isFinalResult)
        {
            combinedResultsList.Add(userResults);
        }
    }

    // ---------------------------------------------------------
    // 7. FINALIZE
    // ---------------------------------------------------------
    int totalScores =  PlayerPrefs.GetInt("TotalScores");
    // The coin total is the "TotalScores" PlayerPrefs integer, 0 if it was never saved.
    Debug.Log($"[UI] Final Total Coins Display: {totalScores}");
    sfu.totalScores.text = "Total Coins : " + totalScores;

    // In the final view the combined rows are logged as JSON, and for spectators the delayed exit
    // starts.
    if (isFinalResult)
    {
        CombinedResultWrapper rootObjectWithPos = new CombinedResultWrapper
        {
            results = combinedResultsList
        };
        string finalJsonWithPos = JsonUtility.ToJson(rootObjectWithPos, true);

        Debug.Log("<color=cyan>==== COMBINED FINAL SUMMARY DATA ====</color>\n" + finalJsonWithPos);
        
        if(GameSessionManager.Instance.isSpectator)
         StartCoroutine(DelayExitGameForSpectator());
    }
}

        #endregion
        

        /// <summary>
        /// Waits GLOBAL_TIMEOUT_LIMIT seconds, then starts the spectator exit sequence as its own
        /// coroutine.
        /// </summary>
        public IEnumerator DelayExitGameForSpectator()
        {
            yield return new WaitForSeconds(GLOBAL_TIMEOUT_LIMIT);
            StartCoroutine(SpectatorExitSequence());
        }

        /// <summary>
        /// Shows the loading screen, waits 20 seconds, hides the winner board and opens the
        /// spectator summary popup with the given rows, then waits another 20 seconds and starts
        /// the qualifiers summary. The second wait and the qualifiers step run even when the popup
        /// reference is missing.
        /// </summary>
        private IEnumerator ShowSpectatorSummary(List<CombinedUserResult> data)
        {
            // Keep loading screen visible for the entire duration
            UiManager.Instance.SetLoadingScreen(true);
        
            // Initial 20-second delay before showing popup
            yield return new WaitForSeconds(20f);
            
            
            winnerUI.SetActive(false);
            // Enable spectator summary UI
            if (spectatorMatchSummaryPopup != null)
            {
                spectatorMatchSummaryPopup.SetActive(true);
                Debug.Log("✅ Spectator Summary Popup Opened");
                Spectator_Finish_UI.Instance.CreateSummaryUI(data);
                // Waiting for the end of the frame lets the summary rows built by CreateSummaryUI
                // be created before the next log line.
                yield return new WaitForEndOfFrame();

                Debug.Log("✅ Match Summary Prefabs Instantiated");
            }
            else
            {
                Debug.LogError("❌ spectatorMatchSummaryPopup is NULL!");
            }

            yield return new WaitForSeconds(20f); // Wait for 20 seconds before continuing
            
            StartCoroutine(ShowSpectatorQualifiersSummary());
        }
    }
}
