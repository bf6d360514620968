/*
 * Advances a normalised time _t by deltaTime/duration, maps it onto the waypoint segments and
 * eases position within each segment; facing follows the interpolated look targets when their
 * count matches, otherwise the segment direction.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Moves a camera along authored waypoints for a cinematic track flythrough,
    /// with smoothly interpolated position and facing between keyframes.
    /// </summary>
    [RequireComponent(typeof(Camera))]
    public class DorrilixFlythroughCamera : MonoBehaviour
    {
        public List<Vector3> waypoints = new List<Vector3>();
        public List<Vector3> lookTargets = new List<Vector3>();
        public float duration = 20f;     // seconds for the full loop
        public bool loop = true;
        public bool playOnStart = true;

        float _t;
        bool _playing;

        void Start() => _playing = playOnStart;

        public void Play() { _t = 0f; _playing = true; }

        void Update()
        {
            if (!_playing || waypoints == null || waypoints.Count < 2 || duration <= 0f) return;

            _t += Time.deltaTime / duration;
            if (_t >= 1f)
            {
                // Looping wraps _t back into [0,1); without loop it stops at the last waypoint and
                // Play() must be called to restart.
                if (loop) _t %= 1f;
                else { _t = 1f; _playing = false; }
            }

            float scaled = _t * (waypoints.Count - 1);
            // Example: 5 waypoints at _t 0.6 gives scaled 2.4, segment 2, f 0.4; the clamp keeps
            // _t 1 on the last segment with f 1.
            int seg = Mathf.Clamp(Mathf.FloorToInt(scaled), 0, waypoints.Count - 2);
            float f = scaled - seg;

            Vector3 pos = Vector3.Lerp(waypoints[seg], waypoints[seg + 1], SmoothStep(f));
            transform.position = pos;

            if (lookTargets != null && lookTargets.Count == waypoints.Count)
            {
                Vector3 target = Vector3.Lerp(lookTargets[seg], lookTargets[seg + 1], SmoothStep(f));
                // The fixed 0.2 slerp per frame smooths turning but makes it frame-rate dependent.
                transform.rotation = Quaternion.Slerp(transform.rotation,
                    Quaternion.LookRotation((target - pos).normalized, Vector3.up), 0.2f);
                return;
            }

            Vector3 look = (waypoints[seg + 1] - waypoints[seg]).normalized;

            // Skips rotation when two consecutive waypoints coincide, since LookRotation needs a
            // non-zero direction.
            if (look.sqrMagnitude > 0.001f)
                transform.rotation = Quaternion.Slerp(transform.rotation,
                    Quaternion.LookRotation(look, Vector3.up), 0.2f);
        }

        static float SmoothStep(float x) => x * x * (3f - 2f * x);
    }
}
