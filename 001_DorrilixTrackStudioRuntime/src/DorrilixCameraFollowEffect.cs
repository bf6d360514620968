/*
 * Holds this object heightOffset units above the camera every LateUpdate, in edit mode as well as
 * play mode, caching the main camera or, failing that, the current one.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    [ExecuteAlways]
    public class DorrilixCameraFollowEffect : MonoBehaviour
    {
        public float heightOffset = 22f;
        public bool followXZOnly = true;
        Transform _target;

        void LateUpdate()
        {
            if (_target == null)
            {
                var cam = Camera.main != null ? Camera.main : Camera.current;
                if (cam != null) _target = cam.transform;
            }
            // With no camera found yet, nothing moves and the search repeats next frame.
            if (_target == null) return;
            var p = _target.position;
            transform.position = followXZOnly
                ? new Vector3(p.x, p.y + heightOffset, p.z)
                : p + Vector3.up * heightOffset;
        }
    }
}
