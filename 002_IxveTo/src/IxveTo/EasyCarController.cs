using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveTo
{
    /// <summary>
    /// The car's drive. Its input (throttleInput, brakeInput, steerInput, handBrake) is written by
    /// the InputSystem for the player's car and by Car_AI for a bot. Every physics step the speed
    /// along the car's forward (currentSpeed, in km/h) rises with throttle up to maxSpeed, falls
    /// with the brake and the handbrake, and coasts down with no pedal; the Rigidbody's velocity is
    /// set from it, and the steering yaws the body at a rate that grows with speed. While Clutch is
    /// held the engine is disengaged: the revs follow the throttle but the car only coasts, so a
    /// car waiting on the grid stays where it is.
    /// </summary>
    [RequireComponent(typeof(Rigidbody))]
    public class EasyCarController : MonoBehaviour
    {
        [Header("Wheels (front left, front right, rear left, rear right)")]
        public WheelCollider[] Wheel_Colliders;
        public Transform[] Wheel_Transforms;

        [Header("Engine")]
        public float maxSpeed = 200f;
        public float originalMaxSpeed;
        public float accelerationRate = 45f;
        public float motorTorque = 1500f;
        public int numberOfGears = 6;
        public float gearShiftTime = 0.25f;
        public float idleRevs = 800f;
        public float maxRevs = 8000f;
        public float speedMultiplier = 1.7f;

        [Header("Brakes")]
        public float brakePower = 1023f;
        /// <summary>km/h lost per second for each unit of brakePower: 1023 gives about 102 km/h per second.</summary>
        public float brakeDecelerationPerPower = 0.1f;
        public float handBrakeDeceleration = 60f;
        public float coastDeceleration = 10f;
        public float maxReverseSpeed = 30f;

        [Header("Steering")]
        public float maxSteerAngle = 30f;
        /// <summary>Yaw in degrees per second at full lock once the car is at steerFullSpeed.</summary>
        public float steerRate = 90f;
        public float steerFullSpeed = 40f;
        /// <summary>Share of the yaw rate left at maxSpeed, so the car is calmer when fast.</summary>
        public float highSpeedSteerFactor = 0.45f;

        [Header("Start")]
        public bool Clutch;
        public float startDuration = 2f;
        public bool shaking;
        /// <summary>Share of the acceleration kept while the launch wheelspin (shaking) lasts.</summary>
        public float launchTraction = 0.6f;

        [Header("Driver")]
        public GameObject maleDriver;
        public GameObject femaleDriver;

        [Header("Dashboard")]
        public TextMeshProUGUI speedText;
        public TextMeshProUGUI gearText;
        public Image speedSlider;

        public bool isPlayer;

        [HideInInspector] public float throttleInput;
        [HideInInspector] public float brakeInput;
        [HideInInspector] public float steerInput;
        [HideInInspector] public bool handBrake;

        [HideInInspector] public float currentSpeed;
        [HideInInspector] public float Revs;
        [HideInInspector] public int currentGear;
        [HideInInspector] public bool reversing;

        Rigidbody rb;
        Animator driverAnimator;
        bool changingGear;
        bool clutchWasHeld;
        float shakeTimer;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();
            if (Wheel_Colliders == null || Wheel_Colliders.Length == 0)
                Wheel_Colliders = GetComponentsInChildren<WheelCollider>();
            // A spawned car keeps its prefab top speed as the one to restore after a boost.
            if (originalMaxSpeed <= 0f) originalMaxSpeed = maxSpeed;
        }

        /// <summary>
        /// Takes the speed the body really has when control comes back (after a respawn or a
        /// freeze), so the car does not jump back to the speed it had before.
        /// </summary>
        void OnEnable()
        {
            if (rb == null) rb = GetComponent<Rigidbody>();
            float forwardKmh = Vector3.Dot(rb.linearVelocity, transform.forward) * 3.6f;
            reversing = forwardKmh < -0.1f;
            currentSpeed = Mathf.Abs(forwardKmh);
        }

        void FixedUpdate()
        {
            if (rb == null || rb.isKinematic) return;

            float dt = Time.fixedDeltaTime;
            float throttle = Mathf.Clamp01(throttleInput);
            float brake = Mathf.Clamp01(brakeInput);
            bool engaged = !Clutch;

            // Releasing the clutch with the throttle down launches the car with wheelspin; the
            // race start turns shaking off again after startDuration, and so does the timer here.
            if (clutchWasHeld && engaged && throttle > 0.6f)
            {
                shaking = true;
                shakeTimer = startDuration;
            }
            clutchWasHeld = Clutch;
            if (shaking)
            {
                shakeTimer -= dt;
                if (shakeTimer <= 0f) shaking = false;
            }

            float speed = reversing ? -currentSpeed : currentSpeed;

            if (engaged && throttle > 0.01f && speed >= -0.5f)
            {
                // Pulling away: the push fades towards the top speed.
                float ratio = Mathf.Clamp01(speed / Mathf.Max(1f, maxSpeed));
                float accel = accelerationRate * Mathf.Lerp(1f, 0.35f, ratio) * throttle;
                if (shaking) accel *= launchTraction;
                speed = Mathf.MoveTowards(speed, maxSpeed, accel * dt);
            }
            else if (engaged && throttle > 0.01f)
            {
                // Throttle while rolling backwards brakes the reverse first.
                speed = Mathf.MoveTowards(speed, 0f, brakePower * brakeDecelerationPerPower * dt);
            }

            if (brake > 0.01f)
            {
                if (speed > 0.5f || !engaged)
                    speed = Mathf.MoveTowards(speed, 0f, brakePower * brakeDecelerationPerPower * brake * dt);
                else if (throttle <= 0.01f)
                    speed = Mathf.MoveTowards(speed, -maxReverseSpeed, accelerationRate * 0.5f * brake * dt);
            }

            if (handBrake)
                speed = Mathf.MoveTowards(speed, 0f, handBrakeDeceleration * dt);

            if ((throttle <= 0.01f || !engaged) && brake <= 0.01f)
                speed = Mathf.MoveTowards(speed, 0f, coastDeceleration * dt);

            // A lowered top speed (Random_Car_Speed, a finished race) slows the car down to it.
            if (speed > maxSpeed)
                speed = Mathf.MoveTowards(speed, maxSpeed, coastDeceleration * 2f * dt);

            reversing = speed < -0.1f;
            currentSpeed = Mathf.Abs(speed);

            Steer(speed, dt);

            Vector3 forward = transform.forward;
            forward.y = 0f;
            if (forward.sqrMagnitude < 1e-4f) forward = transform.forward;
            forward.Normalize();
            Vector3 velocity = forward * (speed / 3.6f);
            // The vertical speed is left to whatever moves the body up or down.
            velocity.y = rb.linearVelocity.y;
            rb.linearVelocity = velocity;

            UpdateGearAndRevs(throttle);
            UpdateWheels(throttle, brake);
        }

        void Steer(float speed, float dt)
        {
            if (Mathf.Abs(speed) < 0.5f || Mathf.Abs(steerInput) < 0.01f) return;

            float rate = YawRate(speed) * (handBrake ? 1.5f : 1f);
            // Backing up swings the nose the other way, as a real car does.
            float yaw = Mathf.Clamp(steerInput, -1f, 1f) * rate * Mathf.Sign(speed) * dt;
            rb.MoveRotation(rb.rotation * Quaternion.Euler(0f, yaw, 0f));
        }

        /// <summary>The yaw rate (degrees per second) of full lock at this speed (km/h).</summary>
        public float YawRate(float speed)
        {
            float absSpeed = Mathf.Abs(speed);
            float lowSpeedFactor = Mathf.Clamp01(absSpeed / Mathf.Max(1f, steerFullSpeed));
            float highSpeedFactor = Mathf.Lerp(1f, highSpeedSteerFactor, Mathf.Clamp01(absSpeed / Mathf.Max(1f, maxSpeed)));
            return steerRate * lowSpeedFactor * highSpeedFactor;
        }

        void UpdateGearAndRevs(float throttle)
        {
            int gears = Mathf.Max(1, numberOfGears);
            float gearSpan = Mathf.Max(1f, maxSpeed) / gears;

            if (Clutch && !changingGear)
            {
                // Free revving on the grid.
                Revs = Mathf.Lerp(idleRevs, maxRevs, throttle);
                return;
            }

            int gear = reversing ? 0 : Mathf.Clamp(Mathf.FloorToInt(currentSpeed / gearSpan), 0, gears - 1);
            // A downshift waits until the speed is well inside the lower gear, so the speed lost
            // during an upshift does not shift straight back down.
            if (gear < currentGear && currentSpeed > currentGear * gearSpan - gearSpan * 0.3f)
                gear = currentGear;
            if (gear != currentGear && !changingGear)
            {
                currentGear = gear;
                StartCoroutine(GearChanging());
            }

            float inGear = Mathf.Clamp01((currentSpeed - currentGear * gearSpan) / gearSpan);
            Revs = Mathf.Lerp(idleRevs, maxRevs, Mathf.Lerp(0.35f, 1f, inGear) * Mathf.Max(throttle, 0.3f));
        }

        /// <summary>
        /// One gear change: the clutch is held for gearShiftTime, so the drive is cut while the
        /// gear goes in, and then released. Run after a reconnect, it also lets go of a clutch
        /// that was held for the grid.
        /// </summary>
        public IEnumerator GearChanging()
        {
            changingGear = true;
            Clutch = true;
            yield return new WaitForSeconds(gearShiftTime);
            Clutch = false;
            clutchWasHeld = false;
            changingGear = false;
        }

        void UpdateWheels(float throttle, float brake)
        {
            if (Wheel_Colliders == null) return;

            for (int i = 0; i < Wheel_Colliders.Length; i++)
            {
                WheelCollider wheel = Wheel_Colliders[i];
                if (wheel == null) continue;

                bool front = i < 2;
                wheel.motorTorque = Clutch ? 0f : throttle * motorTorque * (reversing ? -1f : 1f);
                wheel.brakeTorque = brake * brakePower + (handBrake && !front ? brakePower * 2f : 0f);
                if (front) wheel.steerAngle = Mathf.Clamp(steerInput, -1f, 1f) * maxSteerAngle;

                if (Wheel_Transforms != null && i < Wheel_Transforms.Length && Wheel_Transforms[i] != null)
                {
                    wheel.GetWorldPose(out Vector3 pos, out Quaternion rot);
                    Wheel_Transforms[i].position = pos;
                    Wheel_Transforms[i].rotation = rot;
                }
            }
        }

        void Update()
        {
            if (speedText != null)
                speedText.text = Mathf.RoundToInt(currentSpeed * speedMultiplier).ToString();

            if (gearText != null)
                gearText.text = currentSpeed < 1f ? "N" : reversing ? "R" : (currentGear + 1).ToString();

            if (speedSlider != null)
                speedSlider.fillAmount = Mathf.Clamp01(currentSpeed / Mathf.Max(1f, maxSpeed));

            if (driverAnimator != null)
            {
                driverAnimator.SetBool("IsLeft", steerInput < -0.1f);
                driverAnimator.SetBool("IsRight", steerInput > 0.1f);
            }
        }

        /// <summary>
        /// Binds the steering animation to the driver model of that gender ("female" picks
        /// femaleDriver, anything else maleDriver).
        /// </summary>
        public void InitDriverAnimator(string gender)
        {
            bool female = !string.IsNullOrEmpty(gender) && gender.ToLowerInvariant() == "female";
            GameObject driver = female ? femaleDriver : maleDriver;
            if (driver == null) driver = female ? maleDriver : femaleDriver;
            driverAnimator = driver != null ? driver.GetComponentInChildren<Animator>(true) : null;
        }
    }
}
