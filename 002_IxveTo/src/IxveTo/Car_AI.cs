using System.Collections.Generic;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// Drives a bot (and the player's car on its victory lap) through the car's
    /// EasyCarController. The route is the children of the scene object named pathName, in
    /// order, or the track's checkpoints when there is no such path. The car steers along the arc
    /// to the route point a look-ahead off, moving on as it nears or passes it, and brakes ahead of
    /// each bend for the speed at which its full-lock turn fits the bend. Nothing is driven until
    /// raceStarted is set. With canReverseCheck set, a car that stays stuck with the throttle down backs up for a moment.
    /// </summary>
    [RequireComponent(typeof(EasyCarController))]
    public class Car_AI : MonoBehaviour
    {
        public bool raceStarted;
        public string pathName = "Path_1";
        public bool canReverseCheck;

        [Header("Driving")]
        public float reachDistance = 12f;
        /// <summary>Seconds of driving at the current speed the car looks ahead to steer.</summary>
        public float lookAheadTime = 0.6f;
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
            // Enabled again (a respawn may have moved the car meanwhile), it heads for the route point nearest ahead.
            targetIndex = -1;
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

            // Head for the first route point a look-ahead off (longer when fast) that is not beside or behind the car.
            float lookAhead = Mathf.Max(reachDistance, controller.currentSpeed / 3.6f * lookAheadTime);
            Vector3 local = Flat(route[targetIndex].position);
            for (int k = 0; k < route.Count && (local.magnitude < lookAhead || local.z < 0f && local.magnitude < lookAhead * 3f); k++)
            {
                targetIndex = (targetIndex + 1) % route.Count;
                local = Flat(route[targetIndex].position);
            }

            // Steer along the arc through the target point (the yaw rate it needs against full lock's).
            float angle = Mathf.Atan2(local.x, local.z) * Mathf.Rad2Deg;
            float arcRate = controller.currentSpeed / 3.6f * 2f * local.x / Mathf.Max(1f, local.sqrMagnitude) * Mathf.Rad2Deg;
            float steer = Mathf.Abs(angle) > 90f ? Mathf.Sign(angle) : Mathf.Clamp(arcRate / Mathf.Max(1f, controller.YawRate(controller.currentSpeed)), -1f, 1f);

            if (reverseTimer > 0f)
            {
                reverseTimer -= Time.deltaTime;
                controller.throttleInput = 0f;
                controller.brakeInput = 1f;
                controller.steerInput = -steer;
                return;
            }

            float over = controller.currentSpeed - SpeedLimit();
            controller.throttleInput = over < 0f ? 1f : 0f;
            controller.brakeInput = Mathf.Clamp01(over / 20f);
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

        Vector3 Flat(Vector3 point)
        {
            Vector3 local = transform.InverseTransformPoint(point);
            local.y = 0f;
            return local;
        }

        /// <summary>
        /// The speed (km/h) the car may carry now: each bend of the route ahead allows the speed whose full-lock
        /// turn fits in it, plus what half the brake sheds over the way there; never under cornerSpeed.
        /// </summary>
        float SpeedLimit()
        {
            float decel = controller.brakePower * controller.brakeDecelerationPerPower / 3.6f * 0.5f;
            float limit = controller.maxSpeed, distance = 0f;
            for (int k = -1; k < 12 && route.Count > 2; k++)
            {
                Vector3 a = route[(targetIndex + k - 1 + route.Count) % route.Count].position;
                Vector3 b = route[(targetIndex + k + route.Count) % route.Count].position;
                Vector3 c = route[(targetIndex + k + 1) % route.Count].position;
                Vector3 ahead = Flat(b);
                if (k < 0 && ahead.z < 0f) continue;
                a.y = b.y = c.y = 0f;
                distance = k <= 0 ? ahead.magnitude : distance + (b - a).magnitude;
                float bend = Vector3.Angle(b - a, c - b) * Mathf.Deg2Rad;
                float radius = (c - b).magnitude / Mathf.Max(bend, 1e-3f) * 0.8f;
                float fits = controller.maxSpeed;
                while (fits > cornerSpeed && fits / 3.6f / (controller.YawRate(fits) * Mathf.Deg2Rad) > radius) fits -= 5f;
                limit = Mathf.Min(limit, Mathf.Sqrt(fits * fits / 12.96f + 2f * decel * distance) * 3.6f);
            }
            return Mathf.Max(limit, cornerSpeed);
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
