using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Makes a parachutist swing back and forth on the way down (a pendulum
    /// sway) instead of falling straight, while drifting slowly downward.
    /// </summary>
    public class DorrilixDescendSway : MonoBehaviour
    {
        /// <summary>
        /// Must be below the spawn height; otherwise the first frame already resets the object to
        /// its anchor every update.
        /// </summary>
        [Tooltip("World Y the parachutist floats down to before looping back to the spawn height.")]
        public float groundY;
        public float descendSpeed = 2.2f;
        public float swayRadius = 10f;   // metres of side-to-side drift
        public float swaySpeed = 0.5f;

        Vector3 _anchor;
        float _phase;

        void Start()
        {
            _anchor = transform.position;
            // A random phase keeps several parachutists from swaying in lockstep.
            _phase = Random.value * 10f;
        }

        void Update()
        {
            float y = transform.position.y - descendSpeed * Time.deltaTime;
            // The reset triggers 2 m above groundY, so the prop never visibly touches the ground.
            if (y <= groundY + 2f)
                y = _anchor.y; // loop back to the top

            float a = Time.time * swaySpeed + _phase;
            // The 0.8 factor on the Z term makes the path a non-repeating figure rather than a
            // circle.
            Vector3 drift = new Vector3(Mathf.Sin(a), 0f, Mathf.Cos(a * 0.8f)) * swayRadius;
            transform.position = new Vector3(_anchor.x + drift.x, y, _anchor.z + drift.z);
            transform.rotation = Quaternion.Euler(
                Mathf.Sin(a) * 6f,
                a * 12f,
                Mathf.Cos(a) * 6f);
        }
    }
}
