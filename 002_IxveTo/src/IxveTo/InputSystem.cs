using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The player's driving input. The on-screen buttons (MobileTouchButton, MobileRacingTouchInput)
    /// call the Down/Up methods, and the keyboard is read every frame (arrows or WASD, Space for the
    /// handbrake); either source presses a control. While canControl is set the result goes to the
    /// target car's EasyCarController, which is the local car unless SetTargetCar names another.
    /// When control is taken away the pedals and steering are let go once, so whatever drives the
    /// car next (Car_AI on the victory lap) is not overwritten.
    /// </summary>
    public class InputSystem : MonoBehaviour
    {
        public InputType controlType = InputType.Mobile;
        public bool canControl;

        [Header("Mobile Layouts")]
        public GameObject arrowKeys;
        public GameObject steerControl;

        /// <summary>How fast the steering follows the buttons, in full locks per second.</summary>
        [Header("Steering")]
        public float steerSpeed = 4f;

        EasyCarController targetCar;
        bool accelHeld, brakeHeld, leftHeld, rightHeld, handBrakeHeld;
        float steer;
        bool wasControlling;

        void Start()
        {
            SetupControlType(PlayerPrefs.GetInt("ControlType", 1));
        }

        /// <summary>
        /// Shows the mobile layout of the chosen control type: 2 is the steering control, any
        /// other value the arrow buttons.
        /// </summary>
        public void SetupControlType(int type)
        {
            if (arrowKeys != null) arrowKeys.SetActive(type != 2);
            if (steerControl != null) steerControl.SetActive(type == 2);
        }

        public void SetTargetCar(GameObject newCar)
        {
            if (newCar == null) return;
            targetCar = newCar.GetComponent<EasyCarController>();
        }

        public void AccelDown() { accelHeld = true; }
        public void AccelUp() { accelHeld = false; }
        public void BrakeDown() { brakeHeld = true; }
        public void BrakeUp() { brakeHeld = false; }
        public void LeftDown() { leftHeld = true; }
        public void LeftUp() { leftHeld = false; }
        public void RightDown() { rightHeld = true; }
        public void RightUp() { rightHeld = false; }
        public void HandBrakeDown() { handBrakeHeld = true; }
        public void HandBrakeUp() { handBrakeHeld = false; }

        void Update()
        {
            if (targetCar == null)
            {
                GameObject myCar = CarFinder.GetMyCar();
                if (myCar != null) targetCar = myCar.GetComponent<EasyCarController>();
            }

            bool accel = accelHeld || Input.GetKey(KeyCode.UpArrow) || Input.GetKey(KeyCode.W);
            bool brake = brakeHeld || Input.GetKey(KeyCode.DownArrow) || Input.GetKey(KeyCode.S);
            bool left = leftHeld || Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A);
            bool right = rightHeld || Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D);
            bool handBrake = handBrakeHeld || Input.GetKey(KeyCode.Space);

            float steerTarget = (right ? 1f : 0f) - (left ? 1f : 0f);
            steer = Mathf.MoveTowards(steer, steerTarget, steerSpeed * Time.deltaTime);

            if (targetCar == null) return;

            if (canControl)
            {
                targetCar.throttleInput = accel ? 1f : 0f;
                targetCar.brakeInput = brake ? 1f : 0f;
                targetCar.steerInput = steer;
                targetCar.handBrake = handBrake;
                wasControlling = true;
            }
            else if (wasControlling)
            {
                targetCar.throttleInput = 0f;
                targetCar.brakeInput = 0f;
                targetCar.steerInput = 0f;
                targetCar.handBrake = false;
                steer = 0f;
                wasControlling = false;
            }
        }
    }
}
