using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Flies an object on a slowly-rotating circular orbit (plus a gentle bob around
    /// a fixed height) with a banking turn. The object is always oriented to look
    /// along its direction of travel.
    /// </summary>
    public class DorrilixOrbitMover : MonoBehaviour
    {
        public Vector3 center;
        public float radius = 200f;
        public float height = 90f;
        public float degreesPerSecond = 10f;
        [Tooltip("Degrees of roll into the turn.")]
        public float bankDegrees = 12f;
        public float bobAmplitude = 3f;

        float _angle;

        void Start()
        {
            // Start at the object's current bearing so the orbit begins where it is.
            Vector3 d = transform.position - center;
            // Atan2(z, x) pairs with the cos-for-x and sin-for-z placement below, so the first
            // frame keeps the current bearing. Height and radius, though, snap to the configured
            // values.
            _angle = Mathf.Atan2(d.z, d.x) * Mathf.Rad2Deg;
        }

        void Update()
        {
            _angle += degreesPerSecond * Time.deltaTime;
            float rad = _angle * Mathf.Deg2Rad;
            // height is relative to center.y. Time.time * 0.5 gives one bob every 4π seconds,
            // about 12.6 s.
            float y = height + Mathf.Sin(Time.time * 0.5f) * bobAmplitude;
            Vector3 pos = center + new Vector3(Mathf.Cos(rad) * radius, y, Mathf.Sin(rad) * radius);

            // Tangent = direction of travel around the circle (depends on rotation sign).
            Vector3 tangent = new Vector3(-Mathf.Sin(rad), 0f, Mathf.Cos(rad)) * Mathf.Sign(degreesPerSecond);
            transform.position = pos;
            // The roll is applied after LookRotation, so it turns about the object's own forward
            // axis.
            transform.rotation = Quaternion.LookRotation(tangent, Vector3.up) * Quaternion.Euler(0f, 0f, -bankDegrees);
        }
    }
}
