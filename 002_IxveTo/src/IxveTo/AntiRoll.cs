/*
 * Works as an anti-roll bar between one left and one right wheel. Each physics step it measures
 * how far each wheel's suspension has travelled and pushes the body down on the less compressed
 * side and up on the more compressed side, in proportion to the difference. Awake switches it off
 * for cars that also carry Car_AI when the device band is Medium or lower.
 */
using UnityEngine;

namespace IxveTo
{
    public class AntiRoll : MonoBehaviour
    {
        public WheelCollider WheelRight, WheelLeft;
        public float AntiRollValue = 5000;
        Rigidbody rb;

        void Awake()
        {
            rb = GetComponent<Rigidbody>();

            // AI cars turn anti-roll off on devices rated Medium or lower.
            if (GetComponent<Car_AI>() != null &&
                DeviceQualityAdvisor.GetBand() <= Dorrilix.TrackStudio.Runtime.GraphicsQualityBand.Medium)
                enabled = false;
        }

        void FixedUpdate()
        {
            WheelHit hit;
            // A wheel with no ground hit keeps 1.0, which the formula below treats as fully
            // extended.
            float travelL = 1.0f;
            float travelR = 1.0f;
            bool groundedL = WheelLeft.GetGroundHit(out hit);

            if (groundedL)
            {
                // 0 means fully compressed and 1 means fully extended; for example, a hit at local
                // y -0.6 with radius 0.4 and suspension distance 0.3 gives (0.6 - 0.4) / 0.3 ≈
                // 0.67.
                travelL = (-WheelLeft.transform.InverseTransformPoint(hit.point).y -
                    WheelLeft.radius) / WheelLeft.suspensionDistance;
            }

            bool groundedR = WheelRight.GetGroundHit(out hit);

            if (groundedR)
            {
                travelR = (-WheelRight.transform.InverseTransformPoint(hit.point).y -
                    WheelRight.radius) / WheelRight.suspensionDistance;
            }

            // For example, left 0.8 and right 0.4 at 5000 give 2000, so the left side is pushed
            // down by 2000 and the right side up by 2000.
            float AntiRollForce = (travelL - travelR) * AntiRollValue;

            if (groundedL)
            {
                rb.AddForceAtPosition(WheelLeft.transform.up * -AntiRollForce, WheelLeft.transform.position);
            }
            if (groundedR)
            {
                rb.AddForceAtPosition(WheelRight.transform.up * AntiRollForce, WheelRight.transform.position);
            }
        }
    }
}
