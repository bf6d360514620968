using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Floats a prop (e.g. a parachutist) up and down while slowly drifting, to
    /// sell the hot-air-balloon scene.
    /// </summary>
    public class DorrilixHoverBob : MonoBehaviour
    {
        public float amplitude = 1.5f;
        public float speed = 1.2f;
        public float yawDegreesPerSecond = 20f;
        public float driftRadius = 4f;

        Vector3 _base;
        float _phase;

        void Start()
        {
            _base = transform.position;
            _phase = Random.value * 10f;
        }

        void Update()
        {
            // Random phase desynchronises props; the drift frequencies 0.6 and 0.43 do not line
            // up, so the path rarely repeats.
            float t = Time.time * speed + _phase;
            Vector3 drift = new Vector3(Mathf.Sin(t * 0.6f), 0f, Mathf.Cos(t * 0.43f)) * driftRadius;
            transform.position = _base + drift + Vector3.up * (Mathf.Sin(t) * amplitude);
            // Yaw accumulates on the transform, while position is rebuilt from _base each frame.
            transform.Rotate(0f, yawDegreesPerSecond * Time.deltaTime, 0f, Space.Self);
        }
    }
}
