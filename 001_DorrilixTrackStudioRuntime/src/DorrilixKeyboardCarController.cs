using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Kinematic arcade driving — the original (pre-physics) handling model, which felt great.
    /// Speed and steering are set directly each physics step so there is no tyre-friction fighting
    /// or ground-contact instability. A downward force keeps the car planted; a small amount of
    /// lateral slip on turns (and a handbrake boost) gives the cars a little drift-ability.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class DorrilixKeyboardCarController : MonoBehaviour, IDorrilixTrackCar
    {
        /// <summary>
        /// Speed is stored in m/s, and 3.6 converts it to km/h. At the default top speed, 55 m/s
        /// reads as 198 km/h. Reversing reports a positive value too.
        /// </summary>
        public float SpeedKmh { get { return Mathf.Abs(_speed) * 3.6f; } }
        public int LastCheckpoint { get; private set; } = -1;
        public DorrilixSurfaceType CurrentSurface { get { return _currentSurface; } }

        [Header("Driving")]
        [Tooltip("How quickly the car reaches top speed (m/s^2).")]
        public float acceleration = 24f;
        [Tooltip("Top forward speed in metres per second (~200 km/h at 55).")]
        public float maxForwardSpeed = 55f;
        public float maxReverseSpeed = 14f;
        [Tooltip("Steering rate in degrees per second at speed.")]
        public float steerDegreesPerSecond = 115f;
        public float brakeDeceleration = 45f;
        public float coastDeceleration = 8f;

        [Header("Feel")]
        [Tooltip("Extra downward force so the car hugs the road.")]
        public float downforce = 28f;
        public bool useSurfaceGrip = true;
        public float groundRayLength = 1.8f;
        [Tooltip("How much sideways velocity is kept each physics step (0 = full grip). Lower feels planted.")]
        [Range(0f, 0.5f)] public float gripLateralRetain = 0.04f;
        [Tooltip("Sideways velocity kept while the handbrake is held (higher = more drift/slide).")]
        [Range(0.3f, 0.98f)] public float driftLateralRetain = 0.9f;
        [Tooltip("Extra steering authority while drifting.")]
        public float driftSteerBoost = 1.3f;

        public float wheelRadius = 0.35f;
        public float suspensionTravel = 0.25f;

        [Header("Wheels (visual)")]
        public Transform frontLeftMesh;
        public Transform frontRightMesh;
        public Transform rearLeftMesh;
        public Transform rearRightMesh;

        [Header("Demo Drive (self-driving)")]
        [Tooltip("When on, the car drives itself around the racing line.")]
        public bool demoDrive;
        [Tooltip("Target cruising speed for the self-driving demo (m/s).")]
        public float demoTopSpeed = 42f;
        [Tooltip("Look-ahead distance along the line for steering (m).")]
        public float demoLookAhead = 13f;
        [Tooltip("The racing line to follow in Demo Drive. Found automatically if left empty.")]
        public DorrilixAIRacingLine racingLine;

        [Header("Start Control")]
        [Tooltip("When false the car is held firmly in place. The start-light sequence sets this false at the red lights and true again when the lights go green, so the car waits on the grid.")]
        public bool controlEnabled = true;

        [Header("Respawn")]
        public Transform respawnFallback;

        [Header("Anti-Stuck Assist")]
        [Tooltip("If the car is trying to move but can't (snagged on a kerb/seam at the grid or off-track), it gets a gentle hop to climb the lip and, if still stuck, snaps back onto the racing line. Guarantees the car never gets permanently trapped.")]
        public bool antiStuckAssist = true;
        [Tooltip("Below this ground speed (m/s), while throttle is applied, the car counts as 'stuck'.")]
        public float stuckSpeedThreshold = 1.8f;
        [Tooltip("Seconds stuck before a small hop is applied to climb a lip/kerb.")]
        public float stuckHopDelay = 0.35f;
        [Tooltip("Seconds stuck before the car is snapped back onto the racing line / nearest respawn.")]
        public float stuckRecoverDelay = 1.4f;
        [Tooltip("If the car ever drops this far below the ground plane (fell off an edge / through a gap), it is snapped straight back onto the track. Prevents falling into the void.")]
        public float fallRecoverDepth = 6f;

        private Rigidbody _rb;
        private float _speed;
        private float _throttleInput;
        private float _steerInput;
        private bool _handbrake;
        private DorrilixSurfaceType _currentSurface;
        private int _demoIndex;
        private float _stuckTimer;
        private float _lastHopTime;
        private float _lastUnstickTime;
        // Ground / surface normal the car is currently driving on. Tracks bank inside turns, so
        // we steer and throttle along the surface's own direction in world space —
        // that keeps the car correctly grabbing the banked tarmac.
        private Vector3 _groundNormal = Vector3.up;
        // True while the ground ray finds a surface close enough below the car.
        private bool _isGrounded;
        // Clearance between the car's origin and the road surface below it — used for respawn height.
        private const float BodyGroundClearance = 0.34f;
        private const float GroundedRayOriginUp = 0.5f;
        /// <summary>Extra height above the centreline to spawn the car so its chassis clears the road on start.</summary>
        private const float SpawnHeightAboveRoad = BodyGroundClearance + 0.02f;
        private Vector3 _flRest;
        private Vector3 _frRest;
        private Vector3 _rlRest;
        private Vector3 _rrRest;
        private float _wheelSpin;
        public int CurrentLap { get; private set; }
        public bool IsWrongWay { get; private set; }
        public bool DemoDrive => demoDrive;

        private void Awake()
        {
            _rb = GetComponent<Rigidbody>();
            // Freezing pitch and roll leaves yaw as the only rotation. Yaw is then set directly
            // through MoveRotation in FixedUpdate, so the body cannot tip over from collisions.
            _rb.constraints = RigidbodyConstraints.FreezeRotationX | RigidbodyConstraints.FreezeRotationZ;
            _rb.interpolation = RigidbodyInterpolation.Interpolate;
            _rb.collisionDetectionMode = CollisionDetectionMode.ContinuousDynamic;
            _rb.angularDamping = 2f;
        }

        private void Start()
        {
            if (racingLine == null)
            {
                racingLine = FindAnyObjectByType<DorrilixAIRacingLine>();
            }

            _flRest = frontLeftMesh != null ? frontLeftMesh.localPosition : new Vector3(-0.9f, wheelRadius, 1.4f);
            _frRest = frontRightMesh != null ? frontRightMesh.localPosition : new Vector3(0.9f, wheelRadius, 1.4f);
            _rlRest = rearLeftMesh != null ? rearLeftMesh.localPosition : new Vector3(-0.95f, wheelRadius, -1.5f);
            _rrRest = rearRightMesh != null ? rearRightMesh.localPosition : new Vector3(0.95f, wheelRadius, -1.5f);
        }

        private void Update()
        {
            HandleHotkeys();
            if (!controlEnabled)
            {
                _throttleInput = 0f;
                _steerInput = 0f;
                // FixedUpdate returns early while control is disabled, so these values only matter
                // once control is turned back on. At that point the car starts with no throttle.
                _handbrake = true;   // Hard brake/hold so the car doesn't creep at the lights.
                UpdateWheelMeshes();
                return;
            }

            if (demoDrive)
            {
                ReadDemoInput();
            }
            else
            {
                ReadInput();
                // The manual respawn key is only read in keyboard mode. Demo Drive relies on the
                // automatic fall and stuck recovery instead.
                if (WasRespawnPressed())
                {
                    Respawn();
                }
            }

            UpdateWheelMeshes();
        }

        private void FixedUpdate()
        {
            // Respawn far below — e.g. if the moving car ever falls through a gap in the road.
            if (transform.position.y < -0.05f - fallRecoverDepth)
            {
                _stuckTimer = 0f;
                Respawn();
                return;
            }

            if (!controlEnabled)
            {
                _speed = 0f;
                _stuckTimer = 0f;
                Vector3 lockedVel = _rb.linearVelocity;
                // Horizontal motion is zeroed and only downward Y velocity is kept. The held car
                // can settle onto the road but cannot creep forward or lift.
                _rb.linearVelocity = new Vector3(0f, Mathf.Min(lockedVel.y, 0f), 0f);
                _rb.AddForce(Vector3.down * downforce, ForceMode.Acceleration);
                return;
            }

            // These run in FixedUpdate, so use fixedDeltaTime (Time.deltaTime here returns the
            // *render* frame time, which is much larger than the physics step and would make the
            // car accelerate / turn / drag far too aggressively).
            float dt = Time.fixedDeltaTime;
            float grip = 1f;
            float drag = 0f;

            _isGrounded = TrySampleGround(out RaycastHit groundHit, out DorrilixSurfaceZone zone);
            _groundNormal = _isGrounded ? groundHit.normal : Vector3.up;
            // The surface is only updated when a zone is hit. Driving onto plain geometry keeps
            // the previous surface.
            if (useSurfaceGrip && zone != null)
            {
                _currentSurface = zone.surfaceType;
                // The lower bound keeps target speed and acceleration at 25% or more of normal
                // even on very low-grip zones. Without it the car could stall completely.
                grip = Mathf.Clamp(zone.Grip, 0.25f, 1f);
                drag = zone.Drag;
            }

            // Only a trace of throttle authority is kept while the car is off the ground.
            float tractionFactor = _isGrounded ? 1f : 0.05f;

            // Kinematic longitudinal speed.
            if (Mathf.Abs(_throttleInput) > 0.01f)
            {
                float targetSpeed = _throttleInput > 0f ? maxForwardSpeed : -maxReverseSpeed;
                // Grip scales the top speed as well as the acceleration. With grip 0.5 the forward
                // limit becomes 27.5 m/s at the default settings.
                targetSpeed *= grip;
                _speed = Mathf.MoveTowards(_speed, targetSpeed, acceleration * grip * tractionFactor * dt);
            }
            else
            {
                // Coasting. In the air we coast longer so the car does not instantly stop
                // the moment its chassis lifts off the banking.
                float coast = _isGrounded ? coastDeceleration : coastDeceleration * 0.35f;
                _speed = Mathf.MoveTowards(_speed, 0f, coast * dt);
            }

            if (_handbrake && _isGrounded)
            {
                // Handbrake braking is 60% of brakeDeceleration: 45 × 0.6 = 27 m/s² at the
                // default. It stacks on top of coasting or throttle, and it does nothing in the
                // air.
                _speed = Mathf.MoveTowards(_speed, 0f, brakeDeceleration * 0.6f * dt);
            }
            if (drag > 0f)
            {
                // Zone drag is scaled by 25, so a drag of 0.2 removes 5 m/s² of speed every step
                // regardless of throttle.
                _speed = Mathf.MoveTowards(_speed, 0f, drag * 25f * dt);
            }

            // Steering — set the yaw angle directly (eliminates yaw overshoot / rear-end wobble).
            if (Mathf.Abs(_speed) > 0.4f)
            {
                // The sign flips the steering while reversing, so holding right still swings the
                // nose as a real car does when backing up.
                float direction = Mathf.Sign(_speed);
                // Steering authority ramps up linearly to full at 12 m/s. At 6 m/s the car turns
                // at half rate, and below 0.4 m/s it does not turn at all.
                float speedFactor = Mathf.Clamp01(Mathf.Abs(_speed) / 12f);
                float boost = _handbrake ? driftSteerBoost : 1f;
                // At a 50 Hz physics step with full input and no boost this is 115 × 0.02 = 2.3°
                // of yaw per step.
                float yawDelta = _steerInput * steerDegreesPerSecond * direction * speedFactor * boost * dt;
                _rb.MoveRotation(_rb.rotation * Quaternion.Euler(0f, yawDelta, 0f));
            }

            // Lateral damping (traction). Higher retention while drifting.
            //
            // Along-road direction is transform.forward projected onto the ground plane, so on
            // a banked corner the car still accelerates and steers along the banking.
            Vector3 velocity = _rb.linearVelocity;
            Vector3 along;
            if (_isGrounded)
            {
                along = Vector3.ProjectOnPlane(transform.forward, _groundNormal).normalized;
                // When forward is nearly parallel to the ground normal, the projection collapses
                // to zero and normalising it fails. Falling back to raw forward avoids a zero
                // driving direction.
                if (along.sqrMagnitude < 1e-4f)
                {
                    along = transform.forward;
                }
            }
            else
            {
                along = transform.forward;
            }

            // Sideways speed is measured along the car's own right axis rather than in the ground
            // plane. Any vertical part of that axis on a bank is included here.
            float lateral = Vector3.Dot(velocity, transform.right);
            float retain = _handbrake ? driftLateralRetain : gripLateralRetain;
            if (!_isGrounded)
            {
                // Give more airborne lateral freedom so momentum carries the car between
                // banking surfaces cleanly.
                retain = Mathf.Lerp(retain, 0.98f, 0.65f);
            }
            // The retain value is the fraction of sideways speed kept each step. At 0.04, 96% is
            // removed every step, which is what makes the car feel planted.
            Vector3 horizontal = along * _speed + transform.right * (lateral * retain);

            // Vertical: when grounded kill any residual jump/bounce velocity.
            float yVel = velocity.y;
            if (_isGrounded)
            {
                // At a 50 Hz physics step this removes up to 1 m/s of vertical speed per step.
                // Anything still above 0.5 m/s is cut hard below.
                yVel = Mathf.MoveTowards(yVel, 0f, 50f * dt);
                if (yVel > 0.5f)
                {
                    // Trailing-edge of a banked transition trying to pop the chassis up —
                    // bleed it out so the rear of the car never over-lifts.
                    yVel *= 0.35f;
                }
            }
            else if (yVel > 0f)
            {
                // Airborne up-velocity gets a soft cap so the car gracefully arcs over
                // and falls back onto the surface.
                yVel *= 0.92f;
            }

            // Y comes from yVel, not from the horizontal vector, so any vertical part of the
            // along-road direction on a slope is discarded. The upward part of that slope speed is
            // removed.
            _rb.linearVelocity = new Vector3(horizontal.x, yVel, horizontal.z);

            // Downforce that scales with speed, so the car hugs the road on corners and at speed.
            float speedFactorDown = Mathf.Clamp01(Mathf.Abs(_speed) / 20f);
            // Downforce grows from 0.85× at rest to 1.4× at 20 m/s and above. With downforce at 28
            // that is 23.8 to 39.2 m/s². In the air it is only 5.6 m/s².
            float bankBonus = 0.85f + speedFactorDown * 0.55f;
            float currentDownforce = _isGrounded ? downforce * bankBonus : downforce * 0.2f;
            _rb.AddForce(Vector3.down * currentDownforce, ForceMode.Acceleration);

            // This runs after the new velocity is written, so the stuck check sees this step's
            // commanded motion.
            UpdateAntiStuck(dt);
        }

        /// <summary>
        /// Anti-stuck nudge while the car is touching something and can't move although it is
        /// asked to. Applied in OnCollisionStay so it acts on the actual contact normals.
        /// </summary>
        private void OnCollisionStay(Collision collision)
        {
            // This uses the grounded flag left by the last FixedUpdate, because collision
            // callbacks run inside the physics step.
            if (!antiStuckAssist || !controlEnabled || !_isGrounded)
            {
                return;
            }

            bool wantsMove = demoDrive || Mathf.Abs(_throttleInput) > 0.1f;
            if (!wantsMove)
            {
                return;
            }

            Vector3 flat = _rb.linearVelocity;
            flat.y = 0f;
            if (flat.magnitude >= stuckSpeedThreshold)
            {
                return;
            }

            // This rate-limits the nudge to once every 0.12 s, since OnCollisionStay can fire
            // every physics step while contact lasts.
            if (Time.time - _lastUnstickTime < 0.12f)
            {
                return;
            }
            _lastUnstickTime = Time.time;

            Vector3 nudge = Vector3.zero;
            for (int i = 0; i < collision.contactCount; i++)
            {
                nudge += collision.GetContact(i).normal;
            }

            nudge.y = 0f;
            // Opposing contact normals can cancel out, and floor contacts are purely vertical.
            // Either way no usable sideways direction remains, so nothing is applied.
            if (nudge.sqrMagnitude < 1e-3f)
            {
                return;
            }

            nudge = nudge.normalized;
            // The push only goes backwards when the player is holding reverse. Demo Drive always
            // pushes forward.
            float drive = demoDrive || _throttleInput >= 0f ? 1f : -1f;
            Vector3 pushAlong = FlattenForward(transform.forward) * drive;
            Vector3 v = _rb.linearVelocity;
            // This adds 1.2 m/s away from the contacts plus 0.8 m/s along the flat heading. It is
            // added to the existing velocity, not replacing it.
            _rb.linearVelocity = v + nudge * 1.2f + pushAlong * 0.8f;
        }

        /// <summary>
        /// If the car is being asked to move but isn't — its chassis snagged on a lip/seam — give
        /// it a small push to climb out. Never concedes: after a short while it snaps back
        /// onto the racing line, so a car can never be left stuck.
        /// </summary>
        private void UpdateAntiStuck(float dt)
        {
            if (!antiStuckAssist || !_isGrounded)
            {
                _stuckTimer = 0f;
                return;
            }

            bool wantsMove = demoDrive || Mathf.Abs(_throttleInput) > 0.1f;
            Vector3 flatVel = _rb.linearVelocity;
            flatVel.y = 0f;
            bool barelyMoving = flatVel.magnitude < stuckSpeedThreshold;

            if (!wantsMove || !barelyMoving)
            {
                _stuckTimer = 0f;
                return;
            }

            _stuckTimer += dt;

            // Recovery is checked before the hop. With the defaults a hop can come at 0.35 s and a
            // respawn at 1.4 s. If stuckHopDelay is not below stuckRecoverDelay, no hop ever
            // happens.
            if (_stuckTimer >= stuckRecoverDelay)
            {
                _stuckTimer = 0f;
                Respawn();
                return;
            }

            // Gentle hop to crest a lip — only on non-road surfaces so it never fights the banking.
            if (_stuckTimer >= stuckHopDelay && Time.time - _lastHopTime > 0.6f && !IsRoadLikeSurface(_currentSurface))
            {
                _lastHopTime = Time.time;
                float drive = demoDrive || _throttleInput >= 0f ? 1f : -1f;
                Vector3 push = FlattenForward(transform.forward) * drive;
                Vector3 v = _rb.linearVelocity;
                // The upward kick adds 0.6 m/s but caps vertical speed at 0.8 m/s, so repeated
                // hops cannot launch the car.
                v.y = Mathf.Min(v.y + 0.6f, 0.8f);
                _rb.linearVelocity = v + push * 1f;
            }
        }

        /// <summary>
        /// Road surfaces are preferred over other surfaces while ground sampling.
        /// </summary>
        private static bool IsRoadLikeSurface(DorrilixSurfaceType type)
        {
            return type == DorrilixSurfaceType.Asphalt
                   || type == DorrilixSurfaceType.WetAsphalt
                   || type == DorrilixSurfaceType.Kerb
                   || type == DorrilixSurfaceType.Concrete;
        }

        /// <summary>
        /// Sample the road once: returns the ground hit and any surface zone beneath the car.
        /// </summary>
        /// <remarks>
        /// Casts a single downward ray against all non-trigger geometry and picks the closest
        /// hit, with road-like surface zones slightly preferred.
        /// </remarks>
        private bool TrySampleGround(out RaycastHit hit, out DorrilixSurfaceZone zone)
        {
            zone = null;
            hit = default;
            Vector3 origin = transform.position + Vector3.up * GroundedRayOriginUp;
            // The ray starts 0.5 m above the origin and, with defaults, is 1.8 + 0.5 + 0.35 = 2.65
            // m long, so it reaches 2.15 m below the car.
            float maxDistance = groundRayLength + GroundedRayOriginUp + 0.35f;

            RaycastHit[] hits = Physics.RaycastAll(
                origin,
                Vector3.down,
                maxDistance,
                ~0,
                QueryTriggerInteraction.Ignore);

            if (hits == null || hits.Length == 0)
            {
                return false;
            }

            // Biased nearest-surface selection — several colliders can produce hits at
            // near-identical raycast distances. Putting a small bias on road-like
            // DorrilixSurfaceZone components makes the zone selection robust.
            float bestMetric = float.MaxValue;
            foreach (RaycastHit h in hits)
            {
                DorrilixSurfaceZone z = h.collider.GetComponent<DorrilixSurfaceZone>();
                float metric = h.distance;
                if (z != null && IsRoadLikeSurface(z.surfaceType))
                {
                    // A road-like zone wins over another hit that is up to 0.45 m closer. This
                    // keeps road zones from flickering against overlapping colliders at almost the
                    // same distance.
                    metric -= 0.45f;
                }

                if (metric < bestMetric)
                {
                    bestMetric = metric;
                    hit = h;
                    zone = z;
                }
            }

            float carHeightAboveSurface = hit.distance - GroundedRayOriginUp;
            // The hit and zone are returned even when this is false. Grounded means the chosen
            // surface is within 0.56 m below the car's origin, and because of the bias that
            // surface may not be the nearest one.
            return carHeightAboveSurface <= 0.56f;
        }

        /// <summary>
        /// Convenience: sample ground, exposing just the surface zone.
        /// </summary>
        private bool SampleSurface(out DorrilixSurfaceZone zone)
        {
            return TrySampleGround(out _, out zone) && zone != null;
        }

        /// <summary>
        /// Spin and steer the cosmetic front wheels to match driving. These are purely visual —
        /// the car's collider is its chassis box (ground clearance set on the car root).
        /// </summary>
        private void UpdateWheelMeshes()
        {
            // This runs from Update, so render-frame deltaTime is correct here. Spin in degrees is
            // speed ÷ radius converted from radians. The 0.05 floor prevents a division by zero
            // radius.
            _wheelSpin += (_speed / Mathf.Max(0.05f, wheelRadius)) * Mathf.Rad2Deg * Time.deltaTime;
            float steer = _steerInput * 26f;

            PoseWheel(frontLeftMesh, _flRest, steer);
            PoseWheel(frontRightMesh, _frRest, steer);
            PoseWheel(rearLeftMesh, _rlRest, 0f);
            PoseWheel(rearRightMesh, _rrRest, 0f);
        }

        /// <summary>
        /// Place a wheel mesh on the road surface beneath it (down-ray against the scene) rather
        /// than on the chassis' rest Y. Falls back to the full suspension offset when nothing is
        /// underneath.
        /// </summary>
        private void PoseWheel(Transform mesh, Vector3 restLocal, float steer)
        {
            if (mesh == null)
            {
                return;
            }

            Vector3 worldOrigin = transform.TransformPoint(restLocal) + Vector3.up * suspensionTravel;
            float drop = suspensionTravel;

            if (Physics.Raycast(
                    worldOrigin,
                    Vector3.down,
                    out RaycastHit groundHit,
                    suspensionTravel + wheelRadius + 0.35f,
                    ~0,
                    QueryTriggerInteraction.Ignore))
            {
                // The wheel drops to meet the road but stays between its rest height and the full
                // suspension travel.
                drop = Mathf.Clamp(groundHit.distance - wheelRadius, 0f, suspensionTravel);
            }

            mesh.localPosition = restLocal + Vector3.down * drop;
            mesh.localRotation = Quaternion.AngleAxis(steer, Vector3.up)
                                 * Quaternion.AngleAxis(_wheelSpin, Vector3.right);
        }

        /// <summary>
        /// Feed the kinematic controller throttle and steering from the racing line so the car
        /// can circulate a lap on its own.
        /// </summary>
        private void ReadDemoInput()
        {
            _handbrake = false;
            _throttleInput = 0f;
            _steerInput = 0f;

            if (racingLine == null || racingLine.points == null || racingLine.points.Count < 3)
            {
                return;
            }

            List<Vector3> pts = racingLine.points;
            _demoIndex = NearestForwardIndex(pts, _demoIndex);

            Vector3 target = PointAhead(pts, _demoIndex, demoLookAhead);
            Vector3 local = transform.InverseTransformPoint(target);
            // Steering is the target's sideways offset divided by its forward distance. A target 3
            // m to the left at 10 m ahead gives −0.3. The 2 m floor stops near or behind targets
            // from saturating the steering.
            _steerInput = Mathf.Clamp(local.x / Mathf.Max(2f, Mathf.Abs(local.z)), -1f, 1f);

            // Curvature ahead — slow in tighter corners so the demo doesn't slam walls.
            Vector3 ahead0 = PointAhead(pts, _demoIndex, demoLookAhead * 0.4f);
            Vector3 ahead1 = PointAhead(pts, _demoIndex, demoLookAhead * 1.6f);
            Vector3 d0 = ahead0 - transform.position;
            d0.y = 0f;
            Vector3 d1 = ahead1 - ahead0;
            d1.y = 0f;
            float turn = Vector3.Angle(d0.normalized, d1.normalized);
            // A straight line ahead gives demoTopSpeed (42). A bend of 70° or more gives 40% of it
            // (16.8). A full-lock steer then takes off another 30%.
            float speedSetpoint = Mathf.Lerp(demoTopSpeed * 0.4f, demoTopSpeed, Mathf.Clamp01(1f - turn / 70f));
            speedSetpoint *= 1f - Mathf.Abs(_steerInput) * 0.3f;

            // Between the setpoint and 1.15× the setpoint the throttle is released, which gives a
            // band so the car does not flip between throttle and brake. The −0.4 input drives
            // speed toward reverse, which acts as braking.
            _throttleInput = _speed < speedSetpoint ? 1f : (_speed > speedSetpoint * 1.15f ? -0.4f : 0f);
        }

        /// <summary>
        /// Forward-biased, wrap-aware nearest-line-index search. Scanning a bounded window
        /// ahead of the current target never revisits a vertex behind the car, and walking
        /// forward always lands on the upcoming corner.
        /// </summary>
        private int NearestForwardIndex(List<Vector3> pts, int fromIndex)
        {
            int n = pts.Count;
            // Only the next 40 vertices from the current index are scanned. On lines shorter than
            // that the window wraps and revisits points, which does not change the result.
            int best = fromIndex % n;
            float bestSq = float.MaxValue;
            const int window = 40;
            for (int i = 0; i < window; i++)
            {
                int idx = (fromIndex + i) % n;
                float sq = (pts[idx] - transform.position).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = idx;
                }
            }

            return best;
        }

        /// <summary>
        /// Walk forward along the racing line until we've travelled the requested distance and
        /// return that world point. Wraps around the lap.
        /// </summary>
        private Vector3 PointAhead(List<Vector3> pts, int startIndex, float distance)
        {
            int n = pts.Count;
            float acc = 0f;
            int idx = startIndex % n;
            for (int step = 0; step < n; step++)
            {
                int next = (idx + 1) % n;
                acc += Vector3.Distance(pts[idx], pts[next]);
                if (acc >= distance)
                {
                    // This returns the first vertex at which the distance walked along the line
                    // reaches the request. If the whole lap is shorter than the request, it falls
                    // back to the next vertex.
                    return pts[next];
                }

                idx = next;
            }

            return pts[(startIndex + 1) % n];
        }

        private void Respawn()
        {
            // The nearest authored point in straight-line distance is used. respawnFallback is
            // only used when the scene has no respawn point at all.
            Transform spawn = FindNearestRespawn() ?? respawnFallback;
            if (spawn != null)
            {
                SetSpawnPosition(spawn.position, Quaternion.LookRotation(FlattenForward(spawn.forward), Vector3.up));
                return;
            }

            // No respawn point authored — put the car back on its nearest spot on the line, facing forward.
            if (racingLine != null && racingLine.points != null && racingLine.points.Count > 2)
            {
                List<Vector3> pts = racingLine.points;
                // In Demo Drive the search goes forward from the last demo index, so the car is placed
                // ahead of where it was last tracked. In keyboard mode the nearest point on the whole line is used.
                int index = demoDrive ? NearestForwardIndex(pts, _demoIndex) : NearestLineIndex(pts);
                _demoIndex = index;
                Vector3 here = pts[index];
                Vector3 next = pts[(index + 1) % pts.Count];
                SetSpawnPosition(here, Quaternion.LookRotation(FlattenForward(next - here), Vector3.up));
            }
        }

        private int NearestLineIndex(List<Vector3> pts)
        {
            int best = 0;
            float bestSq = float.MaxValue;
            for (int i = 0; i < pts.Count; i++)
            {
                float sq = (pts[i] - transform.position).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = i;
                }
            }

            return best;
        }

        private Transform FindNearestRespawn()
        {
            // The scene is searched on every respawn. Respawns are occasional, so this only costs
            // time at those moments.
            DorrilixRespawnPoint[] points = FindObjectsByType<DorrilixRespawnPoint>(FindObjectsSortMode.None);
            Transform best = null;
            float bestSq = float.MaxValue;
            foreach (DorrilixRespawnPoint point in points)
            {
                float sq = (point.transform.position - transform.position).sqrMagnitude;
                if (sq < bestSq)
                {
                    bestSq = sq;
                    best = point.transform;
                }
            }

            return best;
        }

        /// <summary>
        /// A respawn/spawn point's forward may be tilted; driving on always means facing flat.
        /// </summary>
        private static Vector3 FlattenForward(Vector3 forward)
        {
            forward.y = 0f;
            return forward.sqrMagnitude > 1e-3f ? forward.normalized : Vector3.forward;
        }

        private void ReadInput()
        {
            _throttleInput = 0f;
            _steerInput = 0f;
            _handbrake = false;

            Keyboard keyboard = Keyboard.current;
            if (keyboard == null)
            {
                return;
            }

            if (keyboard.wKey.isPressed || keyboard.upArrowKey.isPressed)
            {
                _throttleInput += 1f;
            }

            if (keyboard.sKey.isPressed || keyboard.downArrowKey.isPressed)
            {
                _throttleInput -= 1f;
            }

            if (keyboard.dKey.isPressed || keyboard.rightArrowKey.isPressed)
            {
                _steerInput += 1f;
            }

            if (keyboard.aKey.isPressed || keyboard.leftArrowKey.isPressed)
            {
                _steerInput -= 1f;
            }

            // Opposite keys held together cancel to zero, and the same applies to throttle above.
            _handbrake = keyboard.spaceKey.isPressed;
        }

        private void HandleHotkeys()
        {
            // T — toggle the self-driving demo on the track.
            if (WasDemoTogglePressed())
            {
                demoDrive = !demoDrive;
                if (demoDrive)
                {
                    // Resetting to 0 makes the forward window search from the start of the line.
                    _demoIndex = 0;
                }
            }
        }

        private bool WasRespawnPressed()
        {
            return Keyboard.current != null
                   && Keyboard.current.rKey.wasPressedThisFrame;
        }

        private bool WasDemoTogglePressed()
        {
            return Keyboard.current != null
                   && Keyboard.current.tKey.wasPressedThisFrame;
        }

        /// <summary>Move the car to the given world position and stop it dead. Used for respawn and at the grid.</summary>
        public void SetSpawnPosition(Vector3 position, Quaternion rotation)
        {
            _speed = 0f;
            if (_rb != null)
            {
                _rb.linearVelocity = Vector3.zero;
                _rb.angularVelocity = Vector3.zero;
                // The rigidbody and the transform are both set, so physics and rendering agree
                // this frame with no interpolation from the old position.
                _rb.position = position + Vector3.up * SpawnHeightAboveRoad;
                _rb.rotation = rotation;
            }

            transform.SetPositionAndRotation(position + Vector3.up * SpawnHeightAboveRoad, rotation);
        }

        public void OnCheckpointPassed(int index)
        {
            LastCheckpoint = index;
        }

        public void OnLapCompleted(int lap)
        {
            CurrentLap = lap;
        }

        public void OnSurfaceChanged(DorrilixSurfaceType surface)
        {
            _currentSurface = surface;
        }

        public void OnWrongWayDetected(bool wrongWay)
        {
            IsWrongWay = wrongWay;
        }
    }
}
