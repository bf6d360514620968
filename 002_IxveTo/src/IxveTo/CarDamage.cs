/*
 * Tracks a race car's health damage and collision penalties. Each collision on the local car adds
 * damage scaled from impact speed. In competitive modes, a hit where this car was the faster one
 * adds a penalty to this car. In Compete mode the client reports the hit to the Photon master
 * client and retries until an acknowledgement arrives; the master grades the speed and sends the
 * penalty back to the reporting car's owner, while other modes grade it locally with the same
 * thresholds. Both paths end in AddPenaltyEntry, which updates the shared progress record on
 * Race_Manager and syncs it, and Start pulls earlier stored values back from that record.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Photon.Pun;
using UnityEngine;
using TMPro;

namespace IxveTo
{
    /// <summary>
    /// Expects to sit on the car object, optionally beside a PhotonView and Car_Position, which
    /// IsLocalPlayer and the lap lookup read before falling back to the object's tag.
    /// </summary>
    public class CarDamage : MonoBehaviour
    {
        // ------------------------------
        [Header("Health System")]
        [Range(0, 100)]
        public float currentDamage;

        [Header("Penalty System")]
        [Range(0, 100)]
        public float penaltyPercentage;

        /// <summary>
        /// Effective impact speed is divided by maxCollisionStrength and clamped to 0..1, then
        /// multiplied by damageMultiplier, so with these defaults one hit adds at most 10 damage
        /// points.
        /// </summary>
        [Header("Settings")]
        public float maxCollisionStrength = 50f;
        /// <summary>
        /// Scales only the vertical part of the relative velocity; with 0.1, a vertical component
        /// of 10 counts as 1.
        /// </summary>
        public float YforceDamp = 0.1f;
        public float damageMultiplier = 10f;
        public float fixedPenaltyAmount = 1f;
        public float penaltyCooldown = 0.25f;
        public float maxMoveDelta = 1f;
        private float lastPenaltyTime = 0f;
        // ------------------------------


        public MeshFilter[] MeshList;
        /// <summary>
        /// Resolved once in Start, from MeshList when it has entries, otherwise from every
        /// MeshFilter under this object.
        /// </summary>
        private MeshFilter[] meshfilters;
        /// <summary>
        /// Squared once in Start into sqrDemRange.
        /// </summary>
        public float demolutionRange = 0.5f;

        private Race_Manager raceManager;
        private PhotonView pv;
        struct permaVertsColl
        {
            public Vector3[] permaVerts;
        }
        private permaVertsColl[] originalMeshData;
        private Car_Position myCarPosition;
        public float impactDirManipulator = 0;
        private float sqrDemRange;
        /// <summary>
        /// Together with lastVictimID, forms a one-second cooldown per victim in
        /// HandleCollisionEvent.
        /// </summary>
        private float lastHitTime;

        // --- Collision Reliability ---
        private Coroutine collisionRetryCoroutine;
        /// <summary>
        /// Set false when a report routine starts and true by RPC_AckCollision; the retry loop
        /// polls it between attempts.
        /// </summary>
        private bool collisionReportConfirmed;
        // -----------------------------
        private int lastVictimID = -1;

        public void Start()
        {
            pv = GetComponent<PhotonView>();
            // Takes the first Race_Manager in the scene; it may be null, so every use below checks
            // it first.
            raceManager = UnityEngine.Object.FindFirstObjectByType<Race_Manager>();
            myCarPosition = GetComponent<Car_Position>();

            // A non-empty MeshList wins; an empty array falls back to the child mesh filters.
            if (MeshList.Length > 0)
                meshfilters = MeshList;
            else
                meshfilters = GetComponentsInChildren<MeshFilter>();

            sqrDemRange = demolutionRange * demolutionRange;

            // Only these three modes restore stored damage and penalties, and only on the local
            // car; other modes keep the inspector values.
            switch (GameSessionManager.Instance.currentGameMode)
            {

                case GameMode.Compete:
                case GameMode.QuickRace_HotLap:
                case GameMode.QuickRace_TimeTrial:
                    if (IsLocalPlayer)
                    {
                        RestoreDamageState();
                    }
                    break;
            }
        }

        public void OnCollisionEnter(Collision collision)
        {
            // The contacts[0] reads below need at least one contact point.
            if (collision.contactCount == 0)
                return;

            Vector3 relativeVelocity = collision.relativeVelocity;
            // Damping happens before the magnitude is taken, so jumps and landings count far less
            // than side or head-on hits.
            relativeVelocity.y *= YforceDamp;

            // Points from the contact point toward the car's centre, and is compared against the
            // contact normal to weight head-on hits more heavily.
            Vector3 impactDir = transform.position - collision.contacts[0].point;

            // Example: relative velocity (10, 4, 0) damps to (10, 0.4, 0), magnitude about 10.01;
            // with a dot of 1 that is 10.01 / 50 ≈ 0.2, giving 2 damage. A negative dot clamps to
            // 0, which AddHealthDamage ignores.
            float impactForce = Mathf.Clamp01(
                relativeVelocity.magnitude *
                Vector3.Dot(collision.contacts[0].normal, impactDir.normalized) /
                maxCollisionStrength
            );
            // Remote copies of other players' cars compute the force but apply nothing; only the
            // car this client controls takes damage or penalties.
            if (IsLocalPlayer)
            {
                // Once the live progress marks match_end, collisions add neither damage nor
                // penalties.
                if (raceManager != null && raceManager.myLiveProgress != null && raceManager.myLiveProgress.match_end)
                {
                    Debug.Log("[CarDamage] Race Over. Blocking Damage & Penalties.");
                    return;
                }

                switch (GameSessionManager.Instance.currentGameMode)
                {
                    case GameMode.Compete:
                    case GameMode.QuickRace_HotLap:
                    case GameMode.QuickRace_TimeTrial:
                        // Time trial still takes damage but skips penalty handling entirely.
                        AddHealthDamage(impactForce * damageMultiplier);
                        if (GameSessionManager.Instance.currentGameMode != GameMode.QuickRace_TimeTrial)
                        {
                            HandleCollisionEvent(collision);
                            lastPenaltyTime = Time.time;
                        }
                        break;
                }
            }
        }
        private void HandleCollisionEvent(Collision collision)
        {
            Debug.Log($"[CarDamage] 💥 HandleCollisionEvent Triggered by object: {collision.gameObject.name}");

            if (!IsLocalPlayer) return;

            // 1. Basic Checks
            if (raceManager != null && raceManager.myLiveProgress != null && raceManager.myLiveProgress.match_end)
            {
                Debug.Log("[CarDamage] 🛑 Ignored: Race is already finished.");
                return;
            }

            // Only cars tagged Player or Racer can produce a penalty; walls and props cause damage
            // only.
            if (!collision.gameObject.CompareTag("Player") &&
                !collision.gameObject.CompareTag("Racer"))
            {
                Debug.Log($"[CarDamage] 🛑 Ignored: Target '{collision.gameObject.name}' has wrong tag (Not Player/Racer).");
                return;
            }

            int victimID = 0;
            PhotonView victimPhotonView = null;

            // 2. Identify Victim (Mode Safe)
            GameMode currentMode = GameSessionManager.Instance.currentGameMode;
            Debug.Log($"[CarDamage] 🔍 Processing Collision in Mode: {currentMode}");

            // Compete uses the network ViewID so the master client can find the victim's view.
            // Other modes use the instance id, which here only feeds the cooldown comparison.
            if (currentMode == GameMode.Compete)
            {
                victimPhotonView = collision.gameObject.GetComponent<PhotonView>();
                if (victimPhotonView == null)
                {
                    Debug.Log("[CarDamage] 🛑 Ignored: Compete Mode but target has no PhotonView.");
                    return;
                }
                victimID = victimPhotonView.ViewID;
                Debug.Log($"[CarDamage] Victim ID (PhotonView): {victimID}");
            }
            else
            {
                victimID = collision.gameObject.GetInstanceID();
                Debug.Log($"[CarDamage] Victim ID (InstanceID): {victimID}");
            }

            // 3. Speed Check
            Rigidbody myRb = GetComponent<Rigidbody>();
            Rigidbody otherRb = collision.rigidbody;

            // Both bodies need a Rigidbody because the speed comparison reads both velocities.
            if (myRb == null || otherRb == null)
            {
                Debug.Log("[CarDamage] 🛑 Ignored: Missing Rigidbody on one of the cars.");
                return;
            }

            float mySpeed = myRb.linearVelocity.magnitude;
            float otherSpeed = otherRb.linearVelocity.magnitude;

            Debug.Log($"[CarDamage] 🏎️ Speed Check -> MySpeed: {mySpeed:F2}, OtherSpeed: {otherSpeed:F2}");

            // Only the clearly faster car handles the hit, so in a two-car crash at most one side
            // is penalised. Example: 20 against 19.95 is ignored, because 20 is not above 20.05.
            if (mySpeed <= otherSpeed + 0.1f)
            {
                Debug.Log($"[CarDamage] 🛑 Ignored: I am slower or speed is equal. MySpeed: {mySpeed:F2} vs Other: {otherSpeed:F2}");
                return;
            }

            // 4. Cooldown Check
            if (Time.time < lastHitTime + 1f && lastVictimID == victimID)
            {
                Debug.Log($"[CarDamage] 🛑 Ignored: Cooldown active for VictimID {victimID}. CurrentTime: {Time.time}, LastHit: {lastHitTime}");
                return;
            }

            // Both the same victim and the one-second window must hold to block a hit, so hitting
            // a different car within that second still counts.
            lastVictimID = victimID;
            lastHitTime = Time.time;

            // 5. Force Calculation
            float impactForce = collision.relativeVelocity.magnitude;
            // Unlike the damped, clamped value used for damage, this is the raw relative speed,
            // and the 5/15/30/50 penalty thresholds are in these units.
            Debug.Log($"[CarDamage] ✅ Valid Hit Detected! Force: {impactForce:F2}");

            // 6. Execution
            if (currentMode == GameMode.Compete)
            {
                // Multiplayer Logic
                Debug.Log("[CarDamage] 🔀 Branch: Multiplayer Logic");

                // Example: ViewID 1001 at time 12.345 gives something like "1001_12.35_417". Every
                // retry sends the same string, and the master client uses it to discard repeats.
                string uniqueID = $"{pv.ViewID}_{Time.time:F2}_{UnityEngine.Random.Range(0, 999)}";
                Debug.Log($"[CarDamage] Starting SafeCollisionReportRoutine with ID: {uniqueID}");

                // Only one report is in flight at a time, so a new hit stops the retries for any
                // earlier unacknowledged one.
                if (collisionRetryCoroutine != null) StopCoroutine(collisionRetryCoroutine);
                collisionRetryCoroutine = StartCoroutine(SafeCollisionReportRoutine(pv.ViewID, victimPhotonView.ViewID, impactForce, uniqueID));
            }
            else
            {
                // Single Player Logic
                Debug.Log("[CarDamage] 🔀 Branch: Single Player Logic");

                // Offline modes skip the network round trip and grade the hit with the same
                // thresholds the master client uses.
                PenaltyResult result = CalculatePenaltyLogic(impactForce);
                Debug.Log($"[CarDamage] 🧮 Penalty Calculated: Amount={result.amount}, Type={result.type}");

                if (result.amount > 0)
                {
                    // Used when the other car has no Car_Position or an empty RacerName.
                    string opponentName = "AI Racer";
                    Car_Position otherCarPos = collision.gameObject.GetComponent<Car_Position>();
                    if (otherCarPos != null && !string.IsNullOrEmpty(otherCarPos.RacerName))
                    {
                        opponentName = otherCarPos.RacerName;
                    }

                    Debug.Log($"[CarDamage] 📝 Applying Penalty Locally against: {opponentName}");
                    // UTC time stamp in ISO 8601 form, matching the format RPC_ApplyPenalty
                    // writes.
                    string ts = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
                    AddPenaltyEntry(result.amount, "penalty", result.type, opponentName, ts);
                }
                else
                {
                    Debug.Log("[CarDamage] ⚠️ Hit was too weak for a penalty (Amount 0).");
                }
            }
        }


        /// <summary>
        /// Sends the report every 1.5 seconds for up to 30 attempts. Attempts made while
        /// disconnected send nothing but still count toward the limit.
        /// </summary>
        private IEnumerator SafeCollisionReportRoutine(int myViewID, int otherViewID, float force, string uniqueID)
        {
            // Reset per report, so a late acknowledgement of an earlier report can only stop
            // whichever routine is current.
            collisionReportConfirmed = false;
            int retryCount = 0;
            int maxRetries = 30; // 30 * 1.5s ≈ 45 seconds timeout

            while (!collisionReportConfirmed && retryCount < maxRetries)
            {
                if (PhotonNetwork.IsConnected) // Keep retrying as long as we are connected to internet
                {
                    Debug.Log($"[Client] Sending RPC_ReportCollision... Attempt {retryCount + 1}/{maxRetries}");
                    // Goes only to the master client, which grades the hit and answers with
                    // RPC_AckCollision and possibly RPC_ApplyPenalty.
                    pv.RPC("RPC_ReportCollision", RpcTarget.MasterClient, myViewID, otherViewID, force, uniqueID);
                }

                yield return new WaitForSeconds(1.5f);

                // Failover: If Master Client disconnects (e.g., just crashed), we become the new Master!
                if (!collisionReportConfirmed && PhotonNetwork.IsMasterClient)
                {
                    // If this client has become master client without an acknowledgement, it calls
                    // the handler directly with an empty message info and ends the loop, since no
                    // master exists to retry against.
                    Debug.Log("[Collision] Host disconnected during report. I became Host. Processing locally.");
                    
                    // Directly process it since WE are the new Master!
                    RPC_ReportCollision(myViewID, otherViewID, force, uniqueID, new PhotonMessageInfo());
                    yield break; 
                }

                retryCount++;
            }

            // After the last attempt the hit is dropped and no penalty is applied.
            if (!collisionReportConfirmed)
            {
                Debug.LogWarning("[Collision] Failed to report collision after max retries.");
            }
        }

        /// <summary>
        /// Runs only on the master client. It checks the sender, acknowledges, drops repeats by hit
        /// id, and then grades the speed into a penalty for the reporting car.
        /// </summary>
        [PunRPC]
        private void RPC_ReportCollision(int attackerViewId, int victimViewId, float impactForce, string uniqueHitID, PhotonMessageInfo info)
        {
            if (!PhotonNetwork.IsMasterClient) return;

            Debug.Log($"[Host] Received Report. Force (Speed): {impactForce}");

            // ### SEND ACK ###
            PhotonView attackerView = PhotonView.Find(attackerViewId);
            // The report must come from the owner of the view it names as the faster car;
            // otherwise it is neither acknowledged nor processed.
            if (attackerView != null && info.Sender != null && attackerView.OwnerActorNr != info.Sender.ActorNumber)
            {
                Debug.LogWarning($"[Host] Ignored collision report: sender does not own attacker view {attackerViewId}.");
                return;
            }
            // The acknowledgement goes out before the repeat check, so retried copies of an
            // already processed hit still stop the client's retry loop.
            if (attackerView != null)
            {
                // Send specifically to the owner (Player)
                attackerView.RPC("RPC_AckCollision", attackerView.Owner);
            }

            // processedHitIDs only grows, so a given hit id is graded at most once for this
            // component's lifetime.
            if (processedHitIDs.Contains(uniqueHitID))
                return;

            processedHitIDs.Add(uniqueHitID);

            PhotonView victimView = PhotonView.Find(victimViewId);

            // The id is recorded before this check, so a report naming a missing view is consumed
            // without a penalty.
            if (attackerView == null || victimView == null) return;

            if (attackerView.GetComponent<Rigidbody>() == null)
            {
                return;
            }




            // --- DYNAMIC TOURNAMENT RULES ---
            int softPen = 2;
            int mediumPen = 5;
            int largePen = 8;
            int largestPen = 10;

            // Tournament rules, when the whole chain is present, replace the default 2/5/8/10
            // values; the thresholds themselves stay fixed.
            if (GameData.Instance?.getParticipantDetails?.data?.tournament_rules?.damage_per_hit != null)
            {
                var p = GameData.Instance.getParticipantDetails.data.tournament_rules.damage_per_hit;
                softPen = p.soft;
                mediumPen = p.medium;
                largePen = p.large;
                largestPen = p.largest;
            }

            // Example: speed 4.9 gives no penalty, 20 gives medium (5 by default), and exactly 50
            // gives largest (10).
            int penaltyValue = 0;
            string type = "";

            // --- HOST SIDE SPEED BASED PENALTY ---
            // impactForce is the relative collision speed (sent by client)
            
            if (impactForce < 5f)
            {
                Debug.Log($"[Host] Too slow to penalize: {impactForce}");
                return;
            }
            else if (impactForce < 15f)
            {
                penaltyValue = softPen;
                type = "soft";
            }
            else if (impactForce < 30f)
            {
                penaltyValue = mediumPen;
                type = "medium";
            }
            else if (impactForce < 50f)
            {
                penaltyValue = largePen;
                type = "large";
            }
            else
            {
                penaltyValue = largestPen;
                type = "largest";
            }

            Debug.Log($"[Host] ✅ Penalty Applied! Type: {type}, Value: {penaltyValue}, ImpactSpeed: {impactForce}");

            // Runs on the reporting car's owner, with the victim owner's nickname as the opponent
            // name.
            attackerView.RPC("RPC_ApplyPenalty", attackerView.Owner, penaltyValue, type, victimView.Owner.NickName);
        }

        /// <summary>
        /// Stops the retry loop right away instead of waiting for the next 1.5-second check.
        /// </summary>
        [PunRPC]
        public void RPC_AckCollision()
        {
            Debug.Log("[Client] Received ACK from Host. Stopping retry routine.");
            collisionReportConfirmed = true;
            if (collisionRetryCoroutine != null)
            {
                StopCoroutine(collisionRetryCoroutine);
            }
        }

        [PunRPC]
        private void RPC_ApplyPenalty(int amount, string penaltyType, string opponentName, PhotonMessageInfo info)
        {
            // Only the car this client controls records penalties.
            if (!IsLocalPlayer) return;

            // Penalties are accepted only when the sender is the master client, the one place
            // where reports are graded.
            if (!info.Sender.IsMasterClient)
            {
                Debug.LogWarning($"⚠️ Ignored fake penalty from {info.Sender.NickName} (Not Master Client).");
                return;
            }

            string ts = System.DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ");
            AddPenaltyEntry(amount, "penalty", penaltyType, opponentName, ts);
        }

        /// <summary>
        /// Records a zero-amount "attack" entry, so penalty totals stay unchanged, but the entry is
        /// still appended and synced.
        /// </summary>
        [PunRPC]
        public void Rpc_ReceiveAttack(string attackerName, string timestamp)
        {
            if (!IsLocalPlayer) return;

            AddPenaltyEntry(0f, "attack", "", attackerName + "'s Car", timestamp);
        }


        /// <summary>
        /// Carries the graded penalty; amount 0 with an empty type means no penalty.
        /// </summary>
        private struct PenaltyResult
        {
            public int amount;
            public string type;
        }

        /// <summary>
        /// Mirrors the master client's grading so offline modes give the same values for the same
        /// speed.
        /// </summary>
        private PenaltyResult CalculatePenaltyLogic(float impactForce)
        {
            PenaltyResult res = new PenaltyResult { amount = 0, type = "" };

            int softPen = 2;
            int mediumPen = 5;
            int largePen = 8;
            int largestPen = 10;

            if (GameData.Instance?.getParticipantDetails?.data?.tournament_rules?.damage_per_hit != null)
            {
                var p = GameData.Instance.getParticipantDetails.data.tournament_rules.damage_per_hit;
                softPen = p.soft;
                mediumPen = p.medium;
                largePen = p.large;
                largestPen = p.largest;
            }

            // Below 5 the default result (0, "") is returned, and the caller logs it as too weak.
            if (impactForce < 5f) return res;

            if (impactForce < 15f) { res.amount = softPen; res.type = "soft"; }
            else if (impactForce < 30f) { res.amount = mediumPen; res.type = "medium"; }
            else if (impactForce < 50f) { res.amount = largePen; res.type = "large"; }
            else { res.amount = largestPen; res.type = "largest"; }

            return res;
        }
        /// <summary>
        /// Adds the amount to the on-screen penalty percentage and the synced penalty count,
        /// recomputes clean_race, then appends and syncs a history entry.
        /// </summary>
        private void AddPenaltyEntry(float penaltyAmount, string type, string penaltyType, string opponent, string timestampISO)
        {
            if (penaltyAmount > 0)
            {
                float newPenalty = penaltyPercentage + penaltyAmount;
                if (newPenalty > penaltyPercentage)
                {
                    // Example: 98 plus 5 is clamped to 100.
                    penaltyPercentage = Mathf.Clamp(newPenalty, 0, 100);
                    UpdatePenaltyUI();
                }
            }

            if (raceManager != null && IsLocalPlayer)
            {
                if (penaltyAmount > 0)
                {
                    // The cast drops any fraction, so 2.7 would add 2; the callers shown here pass
                    // whole numbers.
                    int newPenaltyInt = raceManager.myLiveProgress.penalties + (int)penaltyAmount;
                    raceManager.myLiveProgress.penalties = Mathf.Clamp(newPenaltyInt, 0, 100);
                }

                // --- CLEAN RACE (DAMAGE ONLY) ---
                bool isClean = raceManager.myLiveProgress.damage_percentage == 0;

                // --- CLEAN RACE (PERFECT / DAMAGE + PENALTY) ---
                bool perfect = raceManager.myLiveProgress.penalties == 0;

                // In time trial only damage decides a clean race. Other modes also need zero
                // penalties, and damage_percentage comes from what UpdateLiveDamage last stored.
                if (GameSessionManager.Instance.currentGameMode == GameMode.QuickRace_TimeTrial)
                    raceManager.myLiveProgress.clean_race = isClean ? 1 : 0;
                else
                    raceManager.myLiveProgress.clean_race = (isClean && perfect) ? 1 : 0;

                // A lap of 0 or below, as before the first lap starts, is recorded as lap 1.
                var newEntry = new MatchPenalty
                {
                    type = type,
                    penaltyType = penaltyType,
                    opponent = opponent,
                    lap = myCarPosition.currentLap <= 0 ? 1 : myCarPosition.currentLap,
                    timestamp = timestampISO
                };
                // Every entry, including zero-amount attack entries, triggers a full sync to the
                // host.
                raceManager.myLiveProgress.match_penalties.Add(newEntry);
                raceManager.SyncProgressToHost();
            }
        }
        /// <summary>
        /// Non-positive amounts, such as from a glancing hit whose dot product clamped to 0, return
        /// without touching the UI or progress.
        /// </summary>
        private void AddHealthDamage(float amount)
        {
            if (amount <= 0f) return;

            float newDamage = currentDamage + amount;

            if (newDamage > currentDamage)
            {
                // At 100, further hits keep it at 100 but still refresh the UI and resend the
                // value.
                currentDamage = Mathf.Clamp(newDamage, 0, 100);
                UpdateHealthUI();

                if (raceManager != null && IsLocalPlayer)
                {
                    // The progress record stores whole percentages, so for example 37.6 becomes
                    // 38.
                    raceManager.UpdateLiveDamage(Mathf.RoundToInt(currentDamage));
                }
            }
        }

        /// <summary>
        /// Converts the 0..100 damage to the 0..1 fill range and shows it as a rounded percentage.
        /// </summary>
        private void UpdateHealthUI()
        {
            if (raceManager != null && IsLocalPlayer)
            {
                if (raceManager.damageSlider)
                    raceManager.damageSlider.fillAmount = currentDamage / 100f;

                if (raceManager.damageText)
                    raceManager.damageText.text = Mathf.RoundToInt(currentDamage) + "%";
            }
        }

        private void UpdatePenaltyUI()
        {

            if (raceManager != null && IsLocalPlayer)
            {
                if (raceManager.penaltySlider)
                    raceManager.penaltySlider.fillAmount = penaltyPercentage / 100f;

                if (raceManager.penaltyText)
                    raceManager.penaltyText.text = Mathf.RoundToInt(penaltyPercentage) + "%";
            }
        }


        /// <summary>
        /// Takes the larger of the local and stored values, so restoring never lowers damage or
        /// penalties.
        /// </summary>
        public void RestoreDamageState()
        {
            // Looks the manager up again when it is called before Start has run or before a
            // manager existed.
            if (raceManager == null)
                raceManager = UnityEngine.Object.FindFirstObjectByType<Race_Manager>();

            if (raceManager != null && raceManager.myLiveProgress != null)
            {
                float serverDamage = raceManager.myLiveProgress.damage_percentage;
                float serverPenalty = raceManager.myLiveProgress.penalties;

                Debug.Log("Server Damage : " + serverDamage);
                Debug.Log("Server Penalty : " + serverPenalty);

                if (serverDamage > currentDamage)
                    currentDamage = serverDamage;

                if (serverPenalty > penaltyPercentage)
                    penaltyPercentage = serverPenalty;

                currentDamage = Mathf.Clamp(currentDamage, 0f, 100f);
                penaltyPercentage = Mathf.Clamp(penaltyPercentage, 0f, 100f);

                UpdateHealthUI();
                UpdatePenaltyUI();
            }
        }
        // Track processed hits to prevent double-penaltization from retries
        private System.Collections.Generic.HashSet<string> processedHitIDs = new System.Collections.Generic.HashSet<string>();

        /// <summary>
        /// Network ownership decides first. Without a PhotonView a non-bot Car_Position counts as
        /// local, and with neither, the Player tag decides.
        /// </summary>
        private bool IsLocalPlayer
        {
            get
            {
                if (pv != null) return pv.IsMine;
                if (myCarPosition != null) return !myCarPosition.isBot;
                return gameObject.CompareTag("Player");
            }
        }

    }
}
