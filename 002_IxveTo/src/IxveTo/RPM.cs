/*
 * Shows the local car's speed, an RPM readout, a gear label and a radial fill on the HUD. Start
 * waits for CarFinder to return the player's car unless the session is a spectator one, and Update
 * keeps retrying that lookup while no controller is set. Each frame Update derives the fill, RPM
 * text, speed text and gear from the controller's current speed, writing a text only when its
 * rounded value changes. ForceResetUI zeroes the display and blocks Update until
 * ReleaseRespawnLock runs after freezeTime seconds.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace IxveTo
{
    public class RPM : MonoBehaviour
    {
        #region Public Variables
        [Header("UI Elements")]
        public Image radialImage;
        public TextMeshProUGUI speed, gear, rpmText;
        public float minFill;

        [Header("Tuning")]
        public float speedMultiplier = 1.7f;
        public float maxEngineRPM = 8000f;
        public float maxFill = 1f;
        #endregion

        #region Private Variables
        private bool isRespawning = false;
        public EasyCarController carController;
        private float rpmVisual = 0f;
        /// <summary>
        /// int.MinValue sentinels differ from any rounded value, so the first frame always writes
        /// the RPM and speed texts.
        /// </summary>
        private int lastDisplayRPM = int.MinValue;
        private int lastDisplaySpeed = int.MinValue;
        /// <summary>
        /// Starts null, so the first gear comparison always writes the label.
        /// </summary>
        private string lastGearText;
        #endregion

        #region Public Methods
        public void SetTargetCar(GameObject newCar)
        {
            if (newCar == null)
                return;

            carController = newCar.GetComponent<EasyCarController>();
        }

        IEnumerator Start()
        {
            // Spectators never need RPM
            if (GameSessionManager.Instance != null &&
                GameSessionManager.Instance.isSpectator)
                yield break;

            // Wait until the player's car is available
            yield return new WaitUntil(() => CarFinder.GetMyCar() != null);

            GameObject car = CarFinder.GetMyCar();
            if (car != null)
            {
                carController = car.GetComponent<EasyCarController>();
            }
        }

        void Update()
        {
            bool isSpectator = GameSessionManager.Instance != null && GameSessionManager.Instance.isSpectator;
            // Block updates during respawn or if no car is assigned
            if (isRespawning || isSpectator || carController == null)
            {
                // Spectators skip the lookup; otherwise the car is fetched again each frame until
                // found, and the display resumes on the next frame.
                if (carController == null && !isSpectator)
                {
                    GameObject car = CarFinder.GetMyCar();
                    if (car != null)
                    {
                        SetTargetCar(car);
                    }
                }
                return;
            }

            // Smooth the RPM value
            float rawRevs = carController.Revs;
            float lerpSpeed = rawRevs < rpmVisual ? 20f : 10f;  // Fast drop, smooth rise
            rpmVisual = Mathf.Lerp(rpmVisual, rawRevs, Time.deltaTime * lerpSpeed);

            // === Radial Fill Based on Speed ===
            if (radialImage != null)
            {
                // E.g. currentSpeed 30 of maxSpeed 60 gives 0.5; with minFill 0.2 and maxFill 1
                // the fill is 0.6. Mathf.Lerp clamps its t to 0..1, so speeds above maxSpeed stay
                // at maxFill.
                float speedRatio = carController.currentSpeed / carController.maxSpeed;
                float targetFill = Mathf.Lerp(minFill, maxFill, speedRatio);
                radialImage.fillAmount = Mathf.Clamp(targetFill, 0f, 1f);
            }

            // === RPM Text (Display Only) ===
            if (rpmText != null)
            {
                // Engine revs are not read here; the value is scaled from speed, e.g. 30 of 60 at
                // maxEngineRPM 8000 gives 4000. Unlike the fill, this is not clamped.
                float displayRPM = (carController.currentSpeed / carController.maxSpeed) * maxEngineRPM;

                // Handle idle state
                if (carController.currentSpeed < 1f)
                {
                    // Below speed 1 the value is 800 as an idle reading when throttle magnitude
                    // exceeds 0.1, else 0.
                    displayRPM = Mathf.Abs(carController.throttleInput) > 0.1f ? 800f : 0f;
                }

                int roundedRPM = Mathf.RoundToInt(displayRPM);
                // Comparing the rounded value avoids rebuilding the text string every frame.
                if (roundedRPM != lastDisplayRPM)
                {
                    lastDisplayRPM = roundedRPM;
                    rpmText.text = roundedRPM.ToString();
                }
            }

            // === Speed Text ===
            int intSpeed = Mathf.RoundToInt(carController.currentSpeed * speedMultiplier);
            if (intSpeed != lastDisplaySpeed)
            {
                lastDisplaySpeed = intSpeed;
                speed.text = intSpeed.ToString();
            }

            // === Gear Display ===
            UpdateGearDisplay();
        }
        #endregion

        #region Private Methods
        void UpdateGearDisplay()
        {
            float idleThreshold = 1f;
            string newGearText;

            // Checked before reversing, so any speed within 1 of zero, of either sign, shows N
            // even in reverse.
            if (Mathf.Abs(carController.currentSpeed) < idleThreshold)
            {
                newGearText = "N";
            }
            else if (carController.reversing)
            {
                newGearText = "R";
            }
            else
            {
                // currentGear 0 shows as 1.
                newGearText = (carController.currentGear + 1).ToString();
            }

            if (newGearText != lastGearText)
            {
                lastGearText = newGearText;
                gear.text = newGearText;
            }
        }

        public void ForceResetUI(float freezeTime = 1.5f)
        {
            isRespawning = true;

            rpmVisual = 0f;
            if (radialImage != null)
                radialImage.fillAmount = minFill;
            if (rpmText != null)
                rpmText.text = "0";
            if (speed != null)
                speed.text = "0";
            if (gear != null)
                gear.text = "N";

            lastDisplayRPM = 0;
            lastDisplaySpeed = 0;
            lastGearText = "N";

            // Cancel any pending Invokes (safety net)
            CancelInvoke("ReleaseRespawnLock");
            // Cancelling first makes a repeated call restart the freeze from now instead of
            // letting an earlier timer end it.
            Invoke("ReleaseRespawnLock", freezeTime);
        }

        void ReleaseRespawnLock()
        {
            isRespawning = false;
        }
        #endregion
    }
}
