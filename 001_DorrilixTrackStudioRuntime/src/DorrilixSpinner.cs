using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>Continuously rotates an object around a local axis.</summary>
    public class DorrilixSpinner : MonoBehaviour
    {
        public Vector3 axis = Vector3.up;
        public float degreesPerSecond = 900f;

        void Update()
        {
            // The rotation is about the local axis. The default of 900 deg/s is 2.5 turns per
            // second and scales with frame time.
            transform.Rotate(axis, degreesPerSecond * Time.deltaTime, Space.Self);
        }
    }
}
