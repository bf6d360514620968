/*
 * Feeds tire-mark points to a shared manager while showTireMark is set, the wheel touches ground
 * tagged offRoadTag, and the car moves faster than minSpeedToMark. Each physics step it reads the
 * wheel's ground hit and predicts a point slightly ahead along the velocity. It submits that point
 * only when it lies at least the manager's minMarkSpacing from the previous one, chaining marks
 * through the index AddTireMark returns. When those conditions stop holding, a grace timer keeps
 * the chain alive briefly before resetting it.
 */
using UnityEngine;

namespace IxveTo
{
    public class OffRoadTireMarkPoint : MonoBehaviour
    {
        [Header("Detection")]
        public string offRoadTag = "Ground";
        public float minSpeedToMark = 0.6f;

        public float loseContactGraceTime = 0.6f;

        private bool showTireMark;
        private float graceTimer;
        /// <summary>
        /// A value of -1 means there is no previous mark to connect from, and it is passed to
        /// AddTireMark as the predecessor.
        /// </summary>
        private int lastMarkIndex = -1;
        private bool hasSubmittedPoint;
        private Vector3 lastSubmittedPoint;

        private Transform carRoot;
        private Rigidbody carRigidbody;
        private OffRoadTireMarks_Manager marksManager;

        [Header("Wiring (set by OffRoadTireTrailInstaller editor tool)")]
        public WheelCollider wheelCollider;

        private void Awake()
        {
            carRoot = transform.root;
            carRigidbody = carRoot.GetComponent<Rigidbody>();

            if (wheelCollider == null)
            {
                wheelCollider = GetComponentInParent<WheelCollider>();
            }
        }

        private void FixedUpdate()
        {
            // Resetting the index here stops a later mark from joining an old chain. Cars whose
            // root is tagged Racer never leave marks.
            if (wheelCollider == null) { lastMarkIndex = -1; return; }
            if (carRoot.CompareTag("Racer")) { lastMarkIndex = -1; return; }
            // The manager is looked up lazily, first by object name and then by type. If neither
            // lookup succeeds, the step is skipped and the lookup is retried next step.
            if (marksManager == null)
            {
                GameObject managerObject = GameObject.Find("OffRoadTireMarks_Manager");
                marksManager = managerObject != null ? managerObject.GetComponent<OffRoadTireMarks_Manager>() : null;
                if (marksManager == null)
                {
                    marksManager = Object.FindFirstObjectByType<OffRoadTireMarks_Manager>();
                }
                if (marksManager == null) { return; }
            }

            bool offRoadNow = wheelCollider.GetGroundHit(out WheelHit hit)
                              && hit.collider != null
                              && hit.collider.CompareTag(offRoadTag);

            Vector3 vel = carRigidbody != null ? carRigidbody.linearVelocity : Vector3.zero;
            float speed = vel.magnitude;

            if (showTireMark && offRoadNow && speed > minSpeedToMark)
            {
                graceTimer = loseContactGraceTime;
                // The point is pushed ahead by two physics steps of travel, so at 20 m/s with a
                // 0.02 s step it lands 0.8 m ahead of the contact point.
                Vector3 predictedPoint = hit.point + 2f * vel * Time.fixedDeltaTime;

                if (!hasSubmittedPoint || Vector3.Distance(predictedPoint, lastSubmittedPoint) >= marksManager.minMarkSpacing)
                {
                    // Falls back to DirtyRaceBeach when no surface component exists in the scene.
                    OffRoadSurfaceKind surface = OffRoadSurfaceType.Instance != null
                        ? OffRoadSurfaceType.Instance.surface
                        : OffRoadSurfaceKind.DirtyRaceBeach;

                    lastMarkIndex = marksManager.AddTireMark(predictedPoint, hit.normal, surface, 1f, lastMarkIndex);
                    lastSubmittedPoint = predictedPoint;
                    hasSubmittedPoint = true;
                }
            }
            else
            {
                // With a 0.6 s grace time and 0.02 s steps, about 30 steps must pass without
                // marking before the chain breaks and spacing starts over.
                if (graceTimer > 0f)
                {
                    graceTimer -= Time.fixedDeltaTime;
                }
                else
                {
                    lastMarkIndex = -1;
                    hasSubmittedPoint = false;
                }
            }
        }
    }
}
