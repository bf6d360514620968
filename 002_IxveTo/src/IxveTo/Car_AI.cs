using System.Collections.Generic;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// Drives a bot (and the player's car on its victory lap) through the car's
    /// EasyCarController. The route is the children of the scene object named pathName, in
    /// order, or the track's checkpoints when there is no such path. The car steers at the next
    /// route point, lifts off and brakes for sharp turns, and moves on to the following point once
    /// it is close or has passed it. Nothing is driven until raceStarted is set. With
    /// canReverseCheck set, a car that stays stuck with the throttle down backs up for a moment.
    /// </summary>
    [RequireComponent(typeof(EasyCarController))]
    public class Car_AI : MonoBehaviour
    {
        public bool raceStarted;
        public string pathName = "Path_1";
        public bool canReverseCheck;

        [Header("Driving")]
        public float reachDistance = 12f;
        public float maxSteerAngle = 35f;
        /// <summary>Turn angle (degrees) to the next point above which the car lifts off and brakes.</summary>
        public float brakeAngle = 45f;
        /// <summary>Speed (km/h) below which the car never brakes for a turn.</summary>
        public float cornerSpeed = 60f;

        [Header("Stuck Check")]
        public float stuckTime = 2f;
        public float reverseTime = 1f;

        EasyCarController controller;
        readonly List<Transform> route = new List<Transform>();
        string routeName;
        int targetIndex = -1;
        float stuckTimer;
        float reverseTimer;

        void Awake()
        {
            controller = GetComponent<EasyCarController>();
        }

        void OnDisable()
        {
            if (controller == null) return;
            controller.throttleInput = 0f;
            controller.brakeInput = 0f;
            controller.steerInput = 0f;
        }

        void Update()
        {
            if (controller == null || !raceStarted) return;

            if (route.Count == 0 || routeName != pathName)
                BuildRoute();
            if (route.Count == 0) return;

            if (targetIndex < 0 || targetIndex >= route.Count || route[targetIndex] == null)
                targetIndex = NearestPointAhead();

            Transform target = route[targetIndex];
            Vector3 local = transform.InverseTransformPoint(target.position);
            local.y = 0f;

            // Close enough, or already beside or behind the car: head for the next point.
            if (local.magnitude < reachDistance || local.z < 0f && local.magnitude < reachDistance * 3f)
            {
                targetIndex = (targetIndex + 1) % route.Count;
                target = route[targetIndex];
                local = transform.InverseTransformPoint(target.position);
                local.y = 0f;
            }

            float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            float steer = Mathf.Clamp(angle / maxSteerAngle, -1f, 1f);

            if (reverseTimer > 0f)
            {
                reverseTimer -= Time.deltaTime;
                controller.throttleInput = 0f;
                controller.brakeInput = 1f;
                controller.steerInput = -steer;
                return;
            }

            bool sharpTurn = Mathf.Abs(angle) > brakeAngle && controller.currentSpeed > cornerSpeed;
            controller.throttleInput = sharpTurn ? 0f : 1f;
            controller.brakeInput = sharpTurn ? 0.5f : 0f;
            controller.steerInput = steer;

            if (canReverseCheck)
            {
                stuckTimer = controller.currentSpeed < 2f ? stuckTimer + Time.deltaTime : 0f;
                if (stuckTimer > stuckTime)
                {
                    stuckTimer = 0f;
                    reverseTimer = reverseTime;
                }
            }
        }

        void BuildRoute()
        {
            route.Clear();
            routeName = pathName;

            GameObject path = string.IsNullOrEmpty(pathName) ? null : GameObject.Find(pathName);
            if (path != null)
            {
                foreach (Transform point in path.transform)
                    route.Add(point);
            }

            if (route.Count == 0)
            {
                Checkpoint_Manager checkpoints = FindFirstObjectByType<Checkpoint_Manager>();
                if (checkpoints != null && checkpoints.checkpoints != null)
                {
                    foreach (Transform point in checkpoints.checkpoints)
                    {
                        if (point != null) route.Add(point);
                    }
                }
            }
            targetIndex = -1;
        }

        /// <summary>The nearest route point that lies in front of the car (any nearest one if none does).</summary>
        int NearestPointAhead()
        {
            int best = 0;
            float bestDistance = float.MaxValue;
            bool bestAhead = false;
            for (int i = 0; i < route.Count; i++)
            {
                if (route[i] == null) continue;
                Vector3 local = transform.InverseTransformPoint(route[i].position);
                bool ahead = local.z > 0f;
                float distance = local.magnitude;
                if ((ahead && !bestAhead) || (ahead == bestAhead && distance < bestDistance))
                {
                    best = i;
                    bestDistance = distance;
                    bestAhead = ahead;
                }
            }
            return best;
        }
    }
}
