/*
 * Manages the chain of wrong-way blocker walls on a track. InitializeSystem gathers the blockers,
 * either as assigned or from child WrongWay_Trigger components, and gives each one its array index
 * as blockerID. It then sets each blocker up, hides its renderer and turns its box collider into a
 * trigger. When the local car exits a blocker, that blocker calls Select_Trigger with its ID,
 * which turns every blocker back into a trigger and makes the preceding one solid. Because the IDs
 * come from InitializeSystem, that method must run before Select_Trigger.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    public class WrongWay_Manager : MonoBehaviour
    {
        [Header("Block the road when in the wrong way")]
        public GameObject[] blockers; // Allow multiple triggers
        /// <summary>
        /// Holds the last id passed to Select_Trigger, not the index of the blocker that was made
        /// solid.
        /// </summary>
        [HideInInspector] public int currentBlocker;

        public void InitializeSystem()
        {
            UnityEngine.Debug.Log($"[WrongWay_Manager] InitializeSystem called. blockers assigned = {blockers?.Length ?? 0}");

            // Auto-find blockers if missing
            if (blockers == null || blockers.Length == 0)
            {
                // Auto-fill happens only when nothing is assigned, and the order found here
                // becomes the blocker ID order.
                WrongWay_Trigger[] triggers = GetComponentsInChildren<WrongWay_Trigger>();
                blockers = new GameObject[triggers.Length];
                for (int i = 0; i < triggers.Length; i++)
                {
                    blockers[i] = triggers[i].gameObject;
                }
                UnityEngine.Debug.Log($"[WrongWay_Manager] Auto-filled blockers from children. Found {triggers.Length} WrongWay_Trigger(s).");
            }

            // Initialize all blockers
            for (int i = 0; i < blockers.Length; i++)
            {
                if (blockers[i] == null)
                {
                    UnityEngine.Debug.LogWarning($"[WrongWay_Manager] blockers[{i}] is NULL. Skipping.");
                    continue;
                }

                WrongWay_Trigger wt = blockers[i].GetComponent<WrongWay_Trigger>();
                if (wt)
                {
                    // SetupBlocker sets isInitialized back to true when it finishes, so trigger
                    // callbacks are ignored while setup is in progress.
                    wt.isInitialized = false;
                    // The ID is the array index, so the value later passed back to Select_Trigger
                    // points into this same array.
                    wt.blockerID = i;
                    wt.SetupBlocker();
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[WrongWay_Manager] blockers[{i}] ({blockers[i].name}) has no WrongWay_Trigger component!");
                }

                if (blockers[i].GetComponent<Renderer>())
                {
                    blockers[i].GetComponent<Renderer>().enabled = false;
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[WrongWay_Manager] blockers[{i}] ({blockers[i].name}) has no Renderer component!");
                }
                if (blockers[i].GetComponent<BoxCollider>())
                {
                    // As a trigger the wall blocks nothing; only the blocker that Select_Trigger
                    // chooses becomes solid.
                    blockers[i].GetComponent<BoxCollider>().isTrigger = true;
                }
                else
                {
                    UnityEngine.Debug.LogWarning($"[WrongWay_Manager] blockers[{i}] ({blockers[i].name}) has no BoxCollider component!");
                }

                LogColliderTransform(i, blockers[i]);
            }

            UnityEngine.Debug.Log("[WrongWay_Manager] InitializeSystem complete.");
        }

        public void Select_Trigger(int id)
        {
            UnityEngine.Debug.Log($"[WrongWay_Manager] Select_Trigger called with id={id} (blockers count={blockers.Length})");

            // Always deactivate all blockers first
            for (int i = 0; i < blockers.Length; i++)
            {
                // Every entry must have both a WrongWay_Trigger and a BoxCollider at this point,
                // because these lines do no null checks.
                WrongWay_Trigger trig = blockers[i].GetComponent<WrongWay_Trigger>();
                blockers[i].GetComponent<BoxCollider>().isTrigger = true;

                trig.UpdateBlockerState(false);
            }

            // Determine which blocker should be active
            int blockerToActivate = (id == 0) ? blockers.Length - 1 : id - 1;

            UnityEngine.Debug.Log($"[WrongWay_Manager] blockerToActivate = {blockerToActivate}");

            // Guards ids beyond Length and an empty array, where id 0 gives -1.
            if (blockerToActivate >= 0 && blockerToActivate < blockers.Length)
            {
                UnityEngine.Debug.Log($"[WrongWay_Manager] Activating blocker '{blockers[blockerToActivate].name}' (index {blockerToActivate})");

                // Turning off isTrigger makes this wall physically block the car;
                // UpdateBlockerState(true) only sets the flag that lets its mesh appear.
                blockers[blockerToActivate].GetComponent<BoxCollider>().isTrigger = false;
                blockers[blockerToActivate].GetComponent<WrongWay_Trigger>().UpdateBlockerState(true);

                LogColliderTransform(blockerToActivate, blockers[blockerToActivate]);
            }
            else
            {
                UnityEngine.Debug.LogWarning($"[WrongWay_Manager] blockerToActivate {blockerToActivate} out of range!");
            }

            currentBlocker = id;
        }

        /// <summary>
        /// Diagnostic only: logs the blocker's transform and collider bounds, and returns early if
        /// there is no BoxCollider.
        /// </summary>
        private void LogColliderTransform(int index, GameObject blockerObj)
        {
            BoxCollider col = blockerObj.GetComponent<BoxCollider>();
            Transform t = blockerObj.transform;
            if (col == null)
            {
                UnityEngine.Debug.LogWarning($"[WrongWay_Manager] [Collider Debug] blocker[{index}] '{blockerObj.name}' has no BoxCollider to log.");
                return;
            }
            UnityEngine.Debug.Log($"[WrongWay_Manager] gameObject.transform = {gameObject.transform}");

            UnityEngine.Debug.Log(
                $"[WrongWay_Manager] [Collider Debug] blocker[{index}] '{blockerObj.name}' " +
                $"pos={t.position} localPos={t.localPosition} rot={t.eulerAngles} " +
                $"lossyScale={t.lossyScale} localScale={t.localScale} " +
                $"colliderCenter={col.center} colliderSize={col.size} " +
                $"worldBoundsCenter={col.bounds.center} worldBoundsSize={col.bounds.size} " +
                $"isTrigger={col.isTrigger} enabled={col.enabled}"
            );
        }

        // Call this if a player gets stuck due to race ending unexpectedly
        public void ResetAllBlockers()
        {
            UnityEngine.Debug.Log("[WrongWay_Manager] Emergency Reset of all blockers.");
            // Entries without a WrongWay_Trigger are skipped, but those that have one still need a
            // BoxCollider.
            for (int i = 0; i < blockers.Length; i++)
            {
                WrongWay_Trigger wt = blockers[i].GetComponent<WrongWay_Trigger>();
                if (wt != null)
                {
                    blockers[i].GetComponent<BoxCollider>().isTrigger = true;
                    wt.UpdateBlockerState(false);
                    LogColliderTransform(i, blockers[i]);
                }
            }
        }
    }
}
