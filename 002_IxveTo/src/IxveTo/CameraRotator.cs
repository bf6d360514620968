/*
 * Spins a target about its local Y axis at speed degrees per second while canRotate is set, and
 * can snap that yaw back to zero while leaving the other two angles as they are.
 */
using UnityEngine;

namespace IxveTo
{
    public class CameraRotator : MonoBehaviour
    {
        public GameObject target;
        public bool canRotate;
        public float speed = 20f;

        void LateUpdate()
        {
            if (target == null || !canRotate) return;

            Vector3 localEuler = target.transform.localEulerAngles;
            // Scaling by frame time keeps the spin rate independent of frame rate; at 20 and 60
            // fps each frame adds about 0.33 degrees.
            localEuler.y += speed * Time.deltaTime;
            target.transform.localEulerAngles = localEuler;
        }

        public void ResetTargetRotation()
        {
            if (target != null)
            {
                Vector3 localEuler = target.transform.localEulerAngles;
                localEuler.y = 0f;

                target.transform.localEulerAngles = localEuler;
            }
        }
    }
}
