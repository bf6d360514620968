/*
 * Drives a spectator chase camera behind a target transform. In the normal mode, LateUpdate eases
 * pitch and yaw toward the target's and keeps the camera at a distance that a sphere cast shortens
 * when geometry is in the way. In track camera mode, it sits behind the race manager's current
 * track camera and changes field of view with distance while the car moves. SetTarget snaps the
 * camera to its new pose and then repoints the minimap, the track camera and the
 * SpectatorCameraSwitch views.
 */
using UnityEngine;

namespace IxveTo
{
    public class SpectatorCameraFollow : MonoBehaviour
    {
        public Transform target;
        public float smooth = .33f;
        public float distance = 4.56f;
        public float height = .5f;
        public float Angle = 6.39f;
        public float YOffset = 0f;
        private float yVelocity = 0.0F;
        /// <summary>
        /// Velocity state for SmoothDampAngle; it is zeroed on a target change so the camera does
        /// not carry spin over from the previous car.
        /// </summary>
        private float xVelocity = 0.0F;

        public void ResetVelocity()
        {
            yVelocity = 0f;
            xVelocity = 0f;
        }

        /// <summary>
        /// When set, LateUpdate skips the chase logic and places the camera relative to the race
        /// manager's track camera.
        /// </summary>
        public bool trackCameraMode = false;

        private Camera cam;
        private float defaultFOV = 69.99f;

        [Header("Collision Settings")]
        public LayerMask lineOfSightMask = 0;

        /// <summary>
        /// The smoothed chase distance that LateUpdate actually uses; it moves toward the
        /// sphere-cast result instead of jumping to it.
        /// </summary>
        private float currentCollisionDistance = 0f;

        private float collisionVelocity = 0f;
        private float collisionSmoothTime = 0.08f;

        private float castRadius = 0.25f;

        private Transform lastMiniMapTarget;

        void Awake()
        {
            cam = GetComponent<Camera>();
            defaultFOV = 69.99f;

            currentCollisionDistance = distance;
        }

        /// <summary>
        /// The minimap is updated only when the target differs from the last one passed here. The
        /// camera is then placed directly, with no smoothing, and the switch reloads its views from
        /// the new target, which applies view 0 and can turn track mode on or off.
        /// </summary>
        public void SetTarget(Transform newTarget)
        {
            Minimap_Camera minimap = FindFirstObjectByType<Minimap_Camera>();
            if (minimap != null)
            {
                if (lastMiniMapTarget != newTarget)
                {
                    minimap.SetTarget(newTarget);
                    lastMiniMapTarget = newTarget;
                    Debug.Log("Minimap target updated");
                }
                else
                {
                    Debug.Log("Same target ? minimap not updated");
                }
            }

            YOffset = 0f;

            ResetVelocity();
            target = newTarget;
            Debug.Log("RaycastAssignedelse" + (newTarget != null ? newTarget.gameObject.name : "null"));
            if (target != null)
            {
                Debug.Log("TargetNotEqualToNull");
                yVelocity = 0.0f;
                xVelocity = 0.0f;

                // For example, target pitch 0 with Angle 6.39 gives a camera pitch of 6.39, tilted
                // down toward the car.
                float x = target.eulerAngles.x + Angle;
                float y = target.eulerAngles.y + YOffset;

                transform.eulerAngles = new Vector3(x, y, 0);

                Vector3 back = transform.rotation * -Vector3.forward;

                currentCollisionDistance = distance;

                float clippedDistance = distance;

                // The camera starts at the full distance behind a point height above the target;
                // collision shortening takes over from the next LateUpdate.
                transform.position = target.position + new Vector3(0.0f, height, 0.0f) + back * clippedDistance;

                transform.LookAt(target.position);
            }

            Race_Manager rm = FindFirstObjectByType<Race_Manager>();
            if (rm != null && rm.trackCamera != null)
            {
                rm.trackCamera.enabled = true;
                rm.trackCamera.SetTarget(newTarget);
            }

            SpectatorCameraSwitch switcher = GetComponent<SpectatorCameraSwitch>();
            if (switcher != null)
            {
                switcher.LoadCameraViewsFromTarget(newTarget);
            }

            if (cam != null)
                cam.fieldOfView = defaultFOV;
        }

        void LateUpdate()
        {
            if (target == null) return;


            Rigidbody rb = target.GetComponent<Rigidbody>();


            // ------------------ TRACK CAMERA MODE -------------------
            if (trackCameraMode)
            {
                // This mode expects a Race_Manager with a trackCamera in the scene, and it is
                // looked up every frame.
                Transform camPos = FindFirstObjectByType<Race_Manager>().trackCamera.currentCamera;

                // The offset goes back along the track camera's forward by distance and up along
                // its up by height.
                Vector3 newPos = camPos.forward * (-distance) + camPos.up * height;
                transform.position = camPos.position + newPos;
                transform.LookAt(target.position);

                Rigidbody carRb = target.GetComponent<Rigidbody>();

                // ----------- DISTANCE DRIVEN FOV WHILE MOVING (MIN LIMIT) ----------
                if (rb != null && (Mathf.Abs(carRb.linearVelocity.x) > 0.05f || Mathf.Abs(carRb.linearVelocity.z) > 0.05f))
                {
                    float dist = Vector3.Distance(transform.position, target.position);

                    float finalFOV = 100f - dist;

                    if (finalFOV < 7f) finalFOV = 7f;

                    cam.fieldOfView = finalFOV;
                }
                else
                {
                    cam.fieldOfView = defaultFOV;
                }

                return;
            }

            // SmoothDampAngle wraps correctly, so easing from 359 to 1 degrees turns 2 degrees
            // instead of 358.
            float rotationX = Mathf.SmoothDampAngle(transform.eulerAngles.x, target.eulerAngles.x + Angle, ref xVelocity, smooth);
            float rotationY = Mathf.SmoothDampAngle(transform.eulerAngles.y, target.eulerAngles.y + YOffset, ref yVelocity, smooth);

            transform.eulerAngles = new Vector3(rotationX, rotationY, 0);

            Vector3 dir = transform.rotation * -Vector3.forward;
            Vector3 targetPos = target.position + new Vector3(0f, height, 0f);

            float rawColDist = AdjustLineOfSight(targetPos, dir);

            // Easing over 0.08 s makes the camera slide in when something blocks the view and
            // slide back out when the view clears.
            currentCollisionDistance = Mathf.SmoothDamp(currentCollisionDistance, rawColDist, ref collisionVelocity, collisionSmoothTime
            );

            transform.position = targetPos + dir * currentCollisionDistance;
        }

        float AdjustLineOfSight(Vector3 targetPos, Vector3 direction)
        {
            // A 0.25 radius sphere is cast backward from above the target as far as distance. A
            // hit pulls the camera 0.1 short of it within [0.1, distance], so a hit at 2.0 gives
            // 1.9 and a hit at 0.05 gives 0.1.
            if (Physics.SphereCast(targetPos, castRadius, direction, out RaycastHit hit, distance, lineOfSightMask.value))
            {
                float clamped = Mathf.Clamp(hit.distance - 0.1f, 0.1f, distance);
                return clamped;
            }

            return distance;
        }
    }
}
