/*
 * Each LateUpdate moves the camera toward an offset expressed in the target's local space and
 * turns it to look slightly above the target.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Smooth chase camera that follows and looks at a target transform.
    /// </summary>
    public class DorrilixFollowCamera : MonoBehaviour
    {
        public Transform target;
        public Vector3 offset = new Vector3(0f, 4.5f, -9f);
        public float positionSmooth = 6f;
        public float rotationSmooth = 8f;
        public float lookAheadHeight = 1.5f;

        void LateUpdate()
        {
            if (target == null) return;

            Vector3 desired = target.TransformPoint(offset);
            // 1 - exp(-k·dt) gives frame-rate independent smoothing; with positionSmooth 6 at 60
            // fps it covers about 10% of the remaining gap per frame.
            transform.position = Vector3.Lerp(transform.position, desired, 1f - Mathf.Exp(-positionSmooth * Time.deltaTime));

            Quaternion look = Quaternion.LookRotation((target.position + Vector3.up * lookAheadHeight) - transform.position, Vector3.up);
            transform.rotation = Quaternion.Slerp(transform.rotation, look, 1f - Mathf.Exp(-rotationSmooth * Time.deltaTime));
        }
    }
}
