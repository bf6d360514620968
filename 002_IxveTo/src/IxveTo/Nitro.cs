using Photon.Pun;
using UnityEngine;


namespace IxveTo
{
    /// <summary>
    /// The car's nitro. Once the race has started (raceIsStarted), holding nitroKey with the
    /// throttle down raises the car's top speed by boostSpeed and its pull by boostAcceleration
    /// for as long as the charge lasts; the charge refills while the nitro is off.
    /// </summary>
    public class Nitro : MonoBehaviourPun
    {
        public bool raceIsStarted;
        public KeyCode nitroKey = KeyCode.LeftShift;
        public float boostSpeed = 40f;
        public float boostAcceleration = 25f;
        /// <summary>Seconds of boost in a full charge.</summary>
        public float capacity = 3f;
        /// <summary>Seconds of boost regained per second without nitro.</summary>
        public float refillRate = 0.25f;

        EasyCarController car;
        float charge;
        bool boosting;
        float baseAcceleration;

        void Start()
        {
            car = GetComponent<EasyCarController>();
            charge = capacity;
        }

        void Update()
        {
            if (car == null) return;

            bool wanted = raceIsStarted && car.enabled && Input.GetKey(nitroKey) && car.throttleInput > 0.5f && charge > 0f;
            if (wanted)
            {
                if (!boosting)
                {
                    boosting = true;
                    baseAcceleration = car.accelerationRate;
                    car.maxSpeed = car.originalMaxSpeed + boostSpeed;
                    car.accelerationRate = baseAcceleration + boostAcceleration;
                }
                charge = Mathf.Max(0f, charge - Time.deltaTime);
            }
            else
            {
                if (boosting)
                {
                    boosting = false;
                    car.maxSpeed = car.originalMaxSpeed;
                    car.accelerationRate = baseAcceleration;
                }
                charge = Mathf.Min(capacity, charge + refillRate * Time.deltaTime);
            }
        }
    }
}
