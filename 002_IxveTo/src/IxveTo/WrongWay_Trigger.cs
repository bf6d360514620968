/*
 * A single wrong-way wall that blocks only the local player's car. SetupBlocker caches the mesh
 * and collider, makes every car other than the local one ignore this collider, and starts a loop
 * that runs every 0.1 seconds. That loop finds the local car, reapplies the collision ignores
 * while the wall is solid, and shows the mesh only while the wall is active and the car is within
 * 80 units. When the local car hits the solid wall, a warning image shows for one second and the
 * car respawns two seconds after that. When the car leaves the wall while it is a trigger, the
 * parent WrongWay_Manager is told this blocker's ID.
 */
using System.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using UnityEngine.UI;
using UnityEngine.Rendering;
using Photon.Pun;

namespace IxveTo
{
    public class WrongWay_Trigger : MonoBehaviour
    {
        public int blockerID;
        public bool showRenderer;
        public GameObject myLocalCar;
        public Collider myWallCollider;
        public MeshRenderer mesh;
        public bool isInitialized;
        public Car_Position carController;
        public bool isRespawning;
        /// <summary>
        /// Static, so one cached wait object is shared by all instances and is not allocated again
        /// on each loop pass.
        /// </summary>
        private static readonly WaitForSeconds CheckInterval = new WaitForSeconds(0.1f);

        [SerializeField] private Image wrongWayImg;

        
        public void SetupBlocker()
        {
            mesh = GetComponent<MeshRenderer>();
            myWallCollider = GetComponent<Collider>();
            UnityEngine.Debug.Log($"<color=cyan>[WrongWay_Trigger {blockerID}] SetupBlocker Called. Mesh: {mesh != null}, Collider: {myWallCollider != null}</color>");

            // Log collider transform to detect position offset
            if (myWallCollider is BoxCollider bc)
            {
                UnityEngine.Debug.Log(
                    $"[WrongWay_Trigger {blockerID}] [Collider Debug] '{name}' " +
                    $"pos={transform.position} localPos={transform.localPosition} rot={transform.eulerAngles} " +
                    $"lossyScale={transform.lossyScale} localScale={transform.localScale} " +
                    $"colliderCenter={bc.center} colliderSize={bc.size} " +
                    $"worldBoundsCenter={bc.bounds.center} worldBoundsSize={bc.bounds.size}"
                );
            }
            // Ignore collisions when race scene loads and is loaded
            IgnoreAllNonLocalCars();
            isInitialized = true;
            // Stopping first keeps a repeated SetupBlocker from running two loops at once; it also
            // stops any DelayedRespawn in progress on this component.
            StopAllCoroutines();
            StartCoroutine(DistanceCheckLoop());
        }

       
        
        public void UpdateBlockerState(bool shouldBeActive)
        {
            UnityEngine.Debug.Log($"[WrongWay_Trigger {blockerID}] UpdateBlockerState({shouldBeActive}) on '{name}'");
            // Activating does not show the mesh directly; DistanceCheckLoop reads this flag and
            // enables the mesh once the car is near.
            showRenderer = shouldBeActive;

            if (mesh == null) mesh = GetComponent<MeshRenderer>();
            if (myWallCollider == null) myWallCollider = GetComponent<Collider>();

            if (mesh == null) UnityEngine.Debug.LogWarning($"[WrongWay_Trigger {blockerID}] '{name}' has NO MeshRenderer! Blocker cannot show.");
            if (myWallCollider == null) UnityEngine.Debug.LogWarning($"[WrongWay_Trigger {blockerID}] '{name}' has NO Collider!");

            // Force disable mesh when inactive (in case DistanceCheckLoop coroutine is off)
            if (!shouldBeActive)
            {
                // Only a BoxCollider is switched back to a trigger; other collider types keep
                // their current setting.
                BoxCollider boxCol = myWallCollider as BoxCollider;
                if (boxCol != null) boxCol.isTrigger = true;

                if (mesh != null) mesh.enabled = false;
            }
        }

        IEnumerator DistanceCheckLoop()
        {
            UnityEngine.Debug.Log($"<color=green>[WrongWay_Trigger {blockerID}] DistanceCheckLoop Started.</color>");
            // A random starting count makes blockers that start together reach the periodic
            // refresh on different ticks.
            int frameCounter = Random.Range(0, 10);
            while (true)
            {
                // Find car once, outside the 80th frame check so we don't spam every 0.1s
                if (myLocalCar == null)
                {
                    myLocalCar = CarFinder.GetMyCar();
                    if (myLocalCar != null)
                    {
                        // Found car, update collisions
                        IgnoreAllNonLocalCars();
                    }
                }

                // 80 ticks of 0.1 s is about 8 seconds; the refresh runs only while the wall is
                // solid and picks up cars that spawned later.
                if (++frameCounter >= 80)
                {
                    if (myWallCollider != null && !myWallCollider.isTrigger)
                    {
                        IgnoreAllNonLocalCars();
                    }
                    frameCounter = 0;
                }

                // Update visibility regardless of car existence, so we hide it if the car despawns/resets
                if (showRenderer && myLocalCar != null && mesh != null)
                {
                    Vector3 closestPoint = myWallCollider.ClosestPoint(myLocalCar.transform.position);
                    float distance = Vector3.Distance(closestPoint, myLocalCar.transform.position);
                    // Measured from the nearest point on the collider, not from its center, so
                    // long walls still appear when the car is beside them.
                    bool nearby = distance < 80f;

                    // The mesh is only assigned when its state changes, so the log line fires once
                    // per change.
                    if (mesh.enabled != nearby)
                    {
                        UnityEngine.Debug.Log($"[WrongWay_Trigger {blockerID}] '{this.name}' dist={distance:F1} -> mesh.enabled={nearby}");
                        mesh.enabled = nearby;
                    }
                }
                else if (mesh != null && mesh.enabled)
                {
                    UnityEngine.Debug.Log($"[WrongWay_Trigger {blockerID}] '{this.name}' showRenderer=false or car null -> hiding mesh");
                    mesh.enabled = false;
                }

                yield return CheckInterval;
            }
        }
        public void IgnoreAllNonLocalCars()
        {
            if (myWallCollider == null) myWallCollider = GetComponent<Collider>();

            string localPlayerId = GameSessionManager.Instance.userID;

            Car_Position[] allCars = FindObjectsByType<Car_Position>(FindObjectsInactive.Exclude, FindObjectsSortMode.None);

            foreach (Car_Position car in allCars)
            {
                if (car.gameObject.scene.name == null) continue;

                GameObject carObj = car.gameObject;

                bool shouldIgnore = false;
                // Only a car whose non-empty userID matches the session's userID keeps colliding;
                // cars with an empty userID are ignored as well.
                if (!string.IsNullOrEmpty(car.userID) && car.userID == localPlayerId)
                {
                    shouldIgnore = false;
                }
                else
                {
                    shouldIgnore = true;
                }

                Collider[] carCols = carObj.GetComponentsInChildren<Collider>();
                foreach (Collider c in carCols)
                {
                    // Passing false turns collision back on, so each pass resets the pairs in both
                    // directions.
                    Physics.IgnoreCollision(c, myWallCollider, shouldIgnore);
                }
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            if (!isInitialized) 
            {
                UnityEngine.Debug.Log($"[WrongWay_Trigger {blockerID}] OnCollisionEnter ignored, not initialized.");
                return;
            }

            if (myLocalCar == null) myLocalCar = CarFinder.GetMyCar();

            // If we still can't find our car, bail to prevent NullRef
            if (myLocalCar == null) return;

            // IsChildOf also returns true for the car's root transform itself, so a hit on the
            // root or on any child collider counts.
            if (collision.transform.IsChildOf(myLocalCar.transform))
            {
                UnityEngine.Debug.Log($"[WrongWay_Trigger {blockerID}] '{name}' OnCollisionEnter with local car. isRespawning={isRespawning}");
                // Blocks repeated contacts from starting more respawns while one is pending.
                if (isRespawning) return;
                carController = myLocalCar.GetComponent<Car_Position>();
                if (carController != null)
                {
                    UnityEngine.Debug.Log("Text Activated");
                    isRespawning = true;
                    wrongWayImg.gameObject.SetActive(true);
                    StartCoroutine(DelayedRespawn(2f));
                }
            }
        }

        /// <summary>
        /// The image shows for 1 s and the respawn happens delay seconds later, which is 3 s after
        /// the hit for the call in OnCollisionEnter.
        /// </summary>
        IEnumerator DelayedRespawn(float delay)
        {
            yield return new WaitForSeconds(1f);

            wrongWayImg.gameObject.SetActive(false);

            yield return new WaitForSeconds(delay);
            if (carController != null)
            {
                carController.RespawnCar(true);
            }
            isRespawning = false;
        }

        /// <summary>
        /// Trigger callbacks fire only while the collider is a trigger, so this runs when the car
        /// passes through an inactive blocker.
        /// </summary>
        private void OnTriggerExit(Collider col)
        {
            if (!isInitialized)
            {
                UnityEngine.Debug.LogWarning($"[WrongWay_Trigger {blockerID}] OnTriggerExit but not initialized!");
                return;
            }

            if (myLocalCar == null) myLocalCar = CarFinder.GetMyCar();
            if (myLocalCar != null && col.transform.IsChildOf(myLocalCar.transform))
            {
                UnityEngine.Debug.Log($"<color=yellow>[WrongWay_Trigger {blockerID}] Local Player EXITED '{name}'. Notifying Manager.</color>");
                WrongWay_Manager manager = GetComponentInParent<WrongWay_Manager>();
                if (manager == null)
                {
                    UnityEngine.Debug.LogError($"[WrongWay_Trigger {blockerID}] No WrongWay_Manager found in parent hierarchy of '{name}'!");
                    return;
                }
                // The manager receives this blocker's ID and makes the blocker before it solid
                // behind the car.
                manager.Select_Trigger(blockerID);
            }
        }
    }
}
