/*
 * Tracks each car's progress around a circuit as it leaves checkpoint trigger volumes. It checks
 * the crossing order against the car's Car_Position, moves the car's current and next checkpoint
 * forward, decides when a lap may be counted, and adds a lap when checkpoint 0 is exited while
 * canPassLap is set. For the local human it also sends HUD progress to Race_Manager, saves
 * lap|checkpoint|spawnpoint to Photon room properties in multiplayer, and calls the progress API.
 * Once the lap count passes Race_Manager.totalLaps, the car's Car_Position is disabled and the
 * finish is handled according to the game mode.
 */
using UnityEngine;
using Photon.Pun;

namespace IxveTo
{
	/// <summary>
	/// Expects a Checkpoint_Manager on this object or a parent, and expects currentCheckpoint to
	/// match this object's position in that manager's checkpoints list, because next-checkpoint
	/// lookup and lap wrapping index that list by the same number.
	/// </summary>
	public class Checkpoint_Trigger : MonoBehaviour
	{

		/// <summary>
		/// Assigned in Start, which replaces any value set in the inspector. If no Race_Manager
		/// exists it stays null, and lap limits then fall back to one lap.
		/// </summary>
		public Race_Manager race_Manager;

		/// <summary>
		/// Index of this checkpoint in the circuit. Index 0 is where laps are counted, because a
		/// lap crossing is an exit of checkpoint 0 while canPassLap is set.
		/// </summary>
		public int currentCheckpoint;
		/// <summary>
		/// Copied into the car when it passes this checkpoint. The local human's HUD total and
		/// progress API also use it to measure progress within a lap.
		/// </summary>
		public int currentSpawnpoint;
		/// <summary>
		/// Cars are recognised only by these two tag strings. In single player the Player tag also
		/// marks the human.
		/// </summary>
		public string PlayerTag = "Player";
		public string RacerTag = "Racer";

		/// <summary>
		/// When true, the local human exiting here sends the progress API, provided lap or
		/// spawnpoint is ahead of the last values sent.
		/// </summary>
		[Header("API Settings")]
		public bool isSpecialCheckpoint = false;

		void Start()
		{
			// Takes the first Race_Manager found in the scene.
			race_Manager = FindFirstObjectByType<Race_Manager>();
		}


		/// <summary>
		/// All progress work runs on exit. The early returns drop colliders without Car_Position,
		/// checkpoints without a manager, and cars not owned locally in multiplayer.
		/// </summary>
		void OnTriggerExit(Collider col)
		{
			 if (col.transform.tag == PlayerTag || col.transform.tag == RacerTag)
            {
				// Car_Position must be on the collider's own object. A component on a parent is
				// not found here.
				Car_Position carPos = col.GetComponent<Car_Position>();

				if (carPos == null)
					return;

				Checkpoint_Manager cpmanager = GetComponentInParent<Checkpoint_Manager>();
				if (cpmanager == null)
					return;

				// Determine if this car is the local Human Player
				bool isHuman = false;
				// In multiplayer the human is whichever car has a PhotonView owned by this client.
				// Otherwise the Player tag decides, so bots tagged Racer still go through the
				// progress logic in single player.
				if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
				{
					if (carPos.photonView != null && carPos.photonView.IsMine)
						isHuman = true;
				}
				else
				{
					if (col.transform.tag == PlayerTag) isHuman = true;
				}

				// Only handle progress logic for the local player in multiplayer
				if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer && !isHuman)
				{
					// In multiplayer, other players' cars are not advanced by this client's
					// checkpoints at all.
					return;
				}

				// 1. Validate Passage Order and Identify Crossing Type
				int currentCP = carPos.currentCheckpoint;
				int enteredCP = currentCheckpoint;
				// The size of the checkpoint list sets where indices wrap back to 0.
				int totalCPs = cpmanager.checkpoints.Count;

				// Example with 10 checkpoints: a car on 3 may exit 4 (sequential) or 5
				// (alternate); a car on 9 may exit 0; a car on 8 may exit 0 as alternate. Exits
				// such as 2 or 7 are ignored.
				bool validPassage = false;
				bool isAlternateRoute = false;

				// Standard Sequential
				if (enteredCP == currentCP + 1)
				{
					validPassage = true;
				}
				// Alternate (Skip +2)
				else if (enteredCP == currentCP + 2)
				{
					validPassage = true;
					isAlternateRoute = true;
				}
				// Lap Wrap (Standard)
				else if (enteredCP == 0 && currentCP == totalCPs - 1)
				{
					validPassage = true;
				}
				// Lap Wrap (Alternate)
				else if (enteredCP == 0 && currentCP == totalCPs - 2)
				{
					validPassage = true;
					isAlternateRoute = true;
				}
				// Start of first lap
				else if (carPos.currentLap == 0 && currentCP == 0 && enteredCP == 0)
				{
					// Allows the car to exit checkpoint 0 again at the very start, while it is
					// still on lap 0.
					validPassage = true;
				}

				// Prevent re-triggering completion if already on the last checkpoint
				if (currentCP == 0 && enteredCP == totalCPs - 1)
				{
					// Overrides any acceptance above for an exit from 0 back to the last
					// checkpoint. This only matters with two or three checkpoints, where the last
					// index equals 0+1 or 0+2.
					validPassage = false;
				}

				if (!validPassage)
					return;

				// AUTHORIZE LAP: If we are taking the alternate route at the start/end points, it's a valid lap completion zone
				if (isAlternateRoute)
				{
					// An alternate jump that lands on 0 or on the last checkpoint also allows a
					// lap, so skipping the usual last checkpoint does not block lap counting.
					if (enteredCP == 0 || enteredCP == totalCPs - 1)
					{
						carPos.canPassLap = true;
					}
				}

				// Validating the last CP ensures subsequent crossing to 0 is a lap
				if (enteredCP == totalCPs - 1)
				{
					// Reaching the last checkpoint allows the next exit of checkpoint 0 to count
					// as a lap.
					carPos.canPassLap = true;
				}


				// Stop Human Logic if match is already officially over
				if (isHuman && race_Manager != null && race_Manager.myLiveProgress.match_end) return;

				// 1. Check if this crossing completes a lap or finishes the race
				int maxLaps = race_Manager != null ? race_Manager.totalLaps : 1;
				// Reads canPassLap after the lines above may have set it, so an alternate wrap
				// into 0 counts as a lap in the same exit. The halfway rule further down runs too
				// late to affect this value.
				bool isLapCrossing = (currentCheckpoint == 0 && carPos.canPassLap);
				// With 3 laps, a lap crossing while currentLap is 3 completes the race. The
				// increment further down then takes the lap to 4, which passes the finish check.
				bool willCompleteRace = (isLapCrossing && carPos.currentLap >= maxLaps);

				// Suppress Checkpoint Reset if the race is completing!
				if (willCompleteRace)
				{
					// When completing, the car keeps its previous checkpoint, spawnpoint and next
					// checkpoint instead of resetting to 0.
					Debug.Log("[CP] 🏁 Race Completing for " + col.name + ". Skipping CP Reset to 0.");
				}
				else
				{
					// Update Car Logic
					carPos.currentCheckpoint = currentCheckpoint;
					// The car's checkpoint index is set just above, so the next-checkpoint lookup
					// below reads the new value.
					carPos.currentSpawnpoint = currentSpawnpoint;

					if (cpmanager != null && cpmanager.checkpoints.Count > 0)
					{
						// Calculate Next Checkpoint
						if (currentCheckpoint < cpmanager.checkpoints.Count - 1)
						{
							// Example with 10 checkpoints: passing 4 targets 5 next, and passing 9
							// wraps to checkpoint 0 in the branch below.
							carPos.nextCheckpoint = cpmanager.checkpoints[carPos.currentCheckpoint + 1];
						}
						else if (currentCheckpoint == cpmanager.checkpoints.Count - 1)
						{
							// Next is CP 0
							carPos.nextCheckpoint = cpmanager.checkpoints[0];
						}

						// If we crossed a checkpoint past the halfway point, authorize lap completion
						if (currentCheckpoint >= (cpmanager.checkpoints.Count / 2) && carPos.canPassLap == false)
						{
							// Integer halving, so with 10 checkpoints index 5 or above qualifies,
							// and with 7 checkpoints index 3 does. A lap can then still count even
							// if the last checkpoint was never accepted.
							Debug.Log($"[DEBUG] Car {col.name} is past halfway point (CP {currentCheckpoint}). Force-enabling canPassLap.");
							carPos.canPassLap = true;
						}

					}
				}



				// Human Save + Smart Spawn
				if (isHuman)
				{
					// The HUD and room-property saves below are skipped on a race-completing
					// crossing. The lap HUD update after them still runs.
					Debug.Log("[CP] Executing Human Logic for " + col.name);

					// Save Progress (Only if not completing)
					if (!willCompleteRace)
					{
						if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
						{
							// Save progress to Photon Room Properties
							Race_Manager.PlayerCheckpointData data = new Race_Manager.PlayerCheckpointData();
							data.userId = GameSessionManager.Instance.userID;
							data.lap = carPos.currentLap;
							data.checkpoint = carPos.currentCheckpoint;
							data.spawnpoint = carPos.currentSpawnpoint;


							// Save to Photon Room Properties (Only for intermediate CPs, Lap will be saved on completion)
							if (!isLapCrossing && GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
							{
								// Only mid-lap progress is saved here. On a lap crossing the save
								// happens after the lap increment, so the stored lap is the new
								// one.
								SaveCheckpointToRoomProperties(carPos.currentLap, carPos.currentCheckpoint, carPos.currentSpawnpoint);
							}
						}

						// --- HUD UPDATE: Calculate & Send TotalCpPassed ---
						if (isHuman && race_Manager != null)
						{
							// Base = (Completed Laps * Total CPs in Circuit) + Current Progress
							int totalCircuitCPs = cpmanager.checkpoints.Count;
							// Example with 10 checkpoints on lap 2: at spawnpoint 4 the total is
							// 1*10+4 = 14. On the lap-2 crossing the total is 1*10+10 = 20,
							// because the lap is not yet incremented.
							int completedLaps = carPos.currentLap - 1;
							// If completing a lap, we count the full circuit as progress for HUD
							int progress = (isLapCrossing) ? totalCircuitCPs : currentSpawnpoint;
							int totalPassed = (completedLaps * totalCircuitCPs) + progress;

							Debug.Log($"[CP] HUD Update -> TotalPassed: {totalPassed}");
							race_Manager.UpdateLiveCheckpoint(totalPassed);
							// Update Live Lap (Only if not completing a lap)
							if (!isLapCrossing)
							{
								// Lap 0 (before the first start crossing) is shown as lap 1.
								int hudLap = (carPos.currentLap == 0) ? 1 : carPos.currentLap;
								race_Manager.UpdateLiveLap(hudLap, currentSpawnpoint, false);
							}
						}
					}
					
					// Special case: Lap completion updates HUD Lap separately
					if (isLapCrossing && race_Manager != null)
					{
						int hudLap = (carPos.currentLap == 0) ? 1 : carPos.currentLap;
						// Runs before the increment below, so the HUD receives the lap just
						// finished, with a full checkpoint count and the completion flag.
						race_Manager.UpdateLiveLap(hudLap, cpmanager.checkpoints.Count, true);
					}
				}
					

                // --- API PROGRESS TRIGGER (Special or Lap Completion) ---
                if (isHuman && race_Manager != null)
                {
                    // Progress is sent from lap crossings, and from special checkpoints only
                    // when lap or spawnpoint is ahead of the last sent values.
                    bool triggerAPI = isSpecialCheckpoint || isLapCrossing;
                    // Example: if the last values sent were lap 2 and spawnpoint 5, a special
                    // checkpoint at spawnpoint 7 on lap 2 sends, while spawnpoint 5 or lower does
                    // not. A higher lap always counts as new.
                    bool hasNewUpdate = false;
                    
                    // Check if current progress is actually NEW
                    if (isLapCrossing || carPos.currentLap > carPos.lastAPISentLap)
                    {
                        hasNewUpdate = true;
                    }
                    else if (carPos.currentLap == carPos.lastAPISentLap)
                    {
                        if (currentSpawnpoint > carPos.lastAPISentCheckpoint)
                            hasNewUpdate = true;
                    }

                    if (triggerAPI && hasNewUpdate && !willCompleteRace)
                    {
                        if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
                        {
                            // The API call is made only in multiplayer, but the markers below are
                            // updated in every mode.
                            race_Manager.SendProgressAPI(false);
                        }
                        
                        // Update sync markers
                        carPos.lastAPISentLap = carPos.currentLap;
                        // After a lap crossing the lap marker holds the finished lap number, and
                        // the checkpoint marker is reset to -1.
                        carPos.lastAPISentCheckpoint = isLapCrossing ? -1 : currentSpawnpoint;
                    }
                }


				// Lap Logic
				if (isLapCrossing)
				{
					Debug.Log("[Checkpoint] Lap Finished for " + col.transform.name + "! Incrementing Lap.");
					// The HUD and API work above ran before this increment and used the finished
					// lap's number. The Photon save that follows stores the incremented lap.
					carPos.currentLap = carPos.currentLap + 1;

					// Save Lap increment to Photon
					if (isHuman)
						if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
						{
							// Save Room Property to Photon Room Properties (Forced Save on Lap complete too)
							SaveCheckpointToRoomProperties(carPos.currentLap, carPos.currentCheckpoint, carPos.currentSpawnpoint);
						}
					

					// Save best time on lap
					if (col.GetComponent<BestCurrent_Time>())
					{
						// Best time is saved on every lap crossing, including the final one.
						col.GetComponent<BestCurrent_Time>().Save_BestTime();
					}

					
					// FINISH RACE
					int totalLaps = race_Manager != null ? race_Manager.totalLaps : 1;
					// With totalLaps 3, the crossing that ends lap 3 raises currentLap to 4 and
					// reaches this branch.
					if (carPos.currentLap > totalLaps)
					{
						Debug.Log("[DEBUG] Race Finished for " + col.name + "! Disabling Control.");
						// Disabling Car_Position stops this car's position tracking. Its fields
						// can still be read by the code below.
						carPos.enabled = false;

						// DEACTIVATE ALL CHECKPOINTS FOR LOCAL HUMAN PLAYER
						if (isHuman && cpmanager != null)
						{
							Debug.Log("<color=red>[CP] Local Player Finished! Disabling All Checkpoint GameObjects.</color>");
							foreach (Transform cpTransform in cpmanager.checkpoints)
							{
								if (cpTransform != null)
								{
									// For the local human, every checkpoint collider is turned off
									// so no further exits are processed.
									cpTransform.gameObject.GetComponent<BoxCollider>().enabled = false;
								}
							}
						}

						if (GameSessionManager.Instance.currentGameMode == GameMode.Multiplayer)
						{
							PhotonView pv = col.GetComponent<PhotonView>();
							// Only the owning client reports the multiplayer result. Rank is
							// passed as 0 here.
							if (pv != null && pv.IsMine)
							{
								// DEACTIVATE ALL CHECKPOINTS AFTER FINISHING
								for (int i = 0; i < cpmanager.checkpoints.Count; i++)
								{
									if (cpmanager.checkpoints[i].GetComponent<BoxCollider>())
									{
										cpmanager.checkpoints[i].GetComponent<BoxCollider>().enabled = false;
									}
								}

								Debug.Log("[DEBUG] Sending Local Match Result: Completed");
								race_Manager.SendLocalMatchResult("completed", 0);
							}
						}
						else
						{
							// Single player: a Player-tag finish ends the session according to
							// mode. A Racer-tag finish is handled further down for hot-lap bots
							// only.
							if (col.transform.tag == PlayerTag)
							{
								Debug.Log("[DEBUG] Human Player Finished Single Player");
								if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial || GameSessionManager.Instance.currentGameMode == GameMode.Practice)
								{
									
									// Of these three modes, only QuickRace_TimeTrial reports a
									// match result before the victory lap starts.
									if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                                    {
                                        race_Manager.SendLocalMatchResult("completed", 0);
                                    }

									race_Manager.EnableVictoryLap(col.gameObject, false);

									if (GameSessionManager.Instance.currentGameMode == GameMode.Training_TimeTrial)
									{
										Debug.Log("[DEBUG] Human Player Finished Single Player : Training_TimeTrial");
										
										var result = race_Manager.myLiveProgress;
										System.Collections.Generic.List<FreePlayLapData> apiLaps = new System.Collections.Generic.List<FreePlayLapData>();
                                        // Only laps whose Status is Completed are sent to the
                                        // free-play API.
                                        foreach (var l in result.lap_details)
                                        {
                                            if (l.Status == "Completed")
                                            {
                                                apiLaps.Add(new FreePlayLapData { lap = l.lap_number, time = l.time_ms });
                                            }
                                        }

                                        float finalTimeSeconds = 0f;
                                        float avgLapSeconds = 0f;
                                        if (apiLaps.Count > 0)
                                        {
                                            float totalMs = 0;
                                            foreach (var l in apiLaps) totalMs += l.time;
                                            // The summed lap time values go straight into the best
                                            // time, and the average is the sum divided by the lap
                                            // count. For example, laps of 60000 and 62000 give
                                            // 122000 and 61000. Without completed laps, total_time
                                            // is parsed and divided by 1000.
                                            finalTimeSeconds = totalMs;
                                            avgLapSeconds = totalMs / apiLaps.Count;
                                        }
                                        else if (!string.IsNullOrEmpty(result.total_time))
                                        {
                                            if (long.TryParse(result.total_time, out long totalMs))
                                            {
                                                finalTimeSeconds = totalMs / 1000f;
                                            }
                                        }

                                        Debug.Log("[FreePlayResult] Training_TimeTrial -> OnTriggerExit");
                                        
                                        // ===================== UPDATE FREEPLAY RESULT API (Training/TimeTrial) =====================
                                        FreePlayUpdateResultAPI.Instance.APIUpdateFreePlayResult(
                                            gameId: GameSessionManager.Instance.freePlayGameID,
                                            userId: GameSessionManager.Instance.userID,
                                            bestTime: finalTimeSeconds,
                                            lapJson: apiLaps,
                                            topSpeed: race_Manager.topSpeed,
                                            acceleration: race_Manager.acceleration,
                                            bestLap: result.fastest_lap,
                                            averageLap: avgLapSeconds,
                                            onSuccess: response => {
                                                Debug.Log($"[FreePlay] Result updated. FreeplayUserDataId: {GameSessionManager.Instance.FreeplayUserDataId}");
                                            },
                                            onFailure: error => Debug.LogError($"[FreePlay] Result update failed: {error}")
                                        );

										// The training race is ended right after the upload call,
										// without waiting for its callbacks.
										race_Manager.EndTrainingRace(true, "Training");
									}
									else if (GameSessionManager.Instance.currentGameMode == GameMode.Practice)
									{
										Debug.Log("[DEBUG] Human Player Finished Single Player : Practice");
										race_Manager.EndTrainingRace(true, "Practice");
									}
									else
									{
										race_Manager.EndTrainingRace(true, "QuickRace");
									}
								}
								else if (GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
								{
                                    // --- HOTLAP: Resolve Rank BEFORE Celebration ---
                                    int rank = 1;
                                    // Rank is the position of the entry with ID 0 in
                                    // sortedPositions, counted from 1. An empty list leaves rank
                                    // at 1.
                                    if (race_Manager.sortedPositions.Count > 0)
                                    {
                                        rank = race_Manager.sortedPositions.FindIndex(x => x.ID == 0) + 1;
                                    }
                                    Debug.Log($"[HotLap] Finished! Final Rank: {rank}");

									Debug.Log("[DEBUG] Human Player Finished Single Player : Training_HotLap");
                                    
                                    // 1️⃣ Update match active status (Critical for QuickRace)
                                    if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
                                    {
                                        // QuickRace_HotLap reports a completed match with the
                                        // rank. Training_HotLap uploads a free-play result below
                                        // instead.
                                        race_Manager.SendLocalMatchResult("completed", rank);
                                    }

									race_Manager.EnableVictoryLap(col.gameObject, false);
									
									// Sync to API before going to Champion screen
									var finalResult = race_Manager.myLiveProgress;
									// Same lap filtering and time totals as the time-trial branch
									// above.
									System.Collections.Generic.List<FreePlayLapData> apiLaps = new System.Collections.Generic.List<FreePlayLapData>();
							        foreach (var l in finalResult.lap_details)
							        {
							            if (l.Status == "Completed")
							            {
							                apiLaps.Add(new FreePlayLapData { lap = l.lap_number, time = l.time_ms });
							            }
							        }
							        float finalTimeSeconds = 0f;
							        float avgLapSeconds = 0f;
							        if (apiLaps.Count > 0)
							        {
							            float totalMs = 0;
							            foreach (var l in apiLaps) totalMs += l.time;
							            finalTimeSeconds = totalMs;
							            avgLapSeconds = totalMs / apiLaps.Count;
							        }
							        else if (!string.IsNullOrEmpty(finalResult.total_time))
							        {
							            if (long.TryParse(finalResult.total_time, out long totalMs))
							            {
							                finalTimeSeconds = totalMs / 1000f;
							            }
							        }
										
										Debug.Log("[FreePlayResult] Training_HotLap -> OnTriggerExit");
										
									// ===================== UPDATE FREEPLAY RESULT API (Training/Hotlap) =====================
									if (GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap)
									{
										FreePlayUpdateResultAPI.Instance.APIUpdateFreePlayResult(
										    gameId: GameSessionManager.Instance.freePlayGameID,
										    userId: GameSessionManager.Instance.userID,
										    bestTime: finalTimeSeconds,
										    lapJson: apiLaps,
										    topSpeed: race_Manager.topSpeed,
										    acceleration: race_Manager.acceleration,
										    bestLap: finalResult.fastest_lap,
										    averageLap: avgLapSeconds,
										    onSuccess: response =>
										    {
										        Debug.Log("FreeplayUserDataId: " + GameSessionManager.Instance.FreeplayUserDataId);
										    },
										    onFailure: error =>
										    {
										        Debug.LogError("FreePlay result update failed: " + error);
										    }
										);
									}

                                    race_Manager.EndTrainingHotLap(rank);
								}
							}

							if (col.transform.tag == RacerTag)
							{
								// A bot finishing a hot lap is matched to its Race_Manager entry
								// by RacerID and marked completed. Its finish time is set to the
								// race clock.
								if (GameSessionManager.Instance.currentGameMode == GameMode.Training_HotLap || GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_HotLap)
								{
									var finishingBot = race_Manager.positions.Find(x => x.ID == carPos.RacerID);
									if (finishingBot != null)
									{
										Debug.Log("Bot Finished : " + finishingBot.Name);
										
										// 1️⃣ Mark bot as completed and set race end time
										finishingBot.matchCompleted = true;
										carPos.networkFinishTime = race_Manager.currentTime;
										
										race_Manager.EnableVictoryLap(col.gameObject, true);
									}
									else
									{
										Debug.LogError($"[CP_DEBUG] Bot Finished but ID {carPos.RacerID} not found in RaceManager!");
									}
								}
							}
						}
					}

					// Cleared after every lap crossing, so the next lap needs the checkpoints
					// above to allow it again.
					carPos.canPassLap = false;
				}
			}
		}

		public void SaveCheckpointToRoomProperties(int lap, int checkpoint, int spawnpoint)
		{
			// Does nothing outside a Photon room.
			if (!PhotonNetwork.InRoom)
				return;

			// HARD SAFETY: Prevent saving laps beyond the race end limit
			int maxLaps = race_Manager != null ? race_Manager.totalLaps : 1;
			// With totalLaps 3, a save of lap 4 (the lap after the finish) is refused.
			if (lap > maxLaps)
            {
				Debug.LogWarning($"[Photon Save] Prevented saving Lap {lap} because max is {maxLaps}");
				return;
            }

			// One key per player, built from the Photon user id, so each save replaces that
			// player's previous entry.
			string key = "CP_" + PhotonNetwork.LocalPlayer.UserId;
            // Example: lap 2, checkpoint 5 and spawnpoint 7 are stored as "2|5|7".
            string value = $"{lap}|{checkpoint}|{spawnpoint}";

			ExitGames.Client.Photon.Hashtable props = new ExitGames.Client.Photon.Hashtable()
			{
				{ key, value }
			};

			// Only this key is sent. Other custom room properties are left as they are.
			PhotonNetwork.CurrentRoom.SetCustomProperties(props);

			Debug.Log("[Photon] Saved Progress: " + key + " -> " + value);
		}



	}
}
