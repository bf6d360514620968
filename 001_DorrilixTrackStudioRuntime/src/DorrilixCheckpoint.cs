/*
 * A trigger box that passes its index and the entering collider to its manager; Reset makes the
 * collider a trigger when the component is added in the editor.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    [RequireComponent(typeof(BoxCollider))]
    public class DorrilixCheckpoint : MonoBehaviour
    {
        public int index;
        public DorrilixCheckpointManager manager;

        private void Reset()
        {
            GetComponent<BoxCollider>().isTrigger = true;
        }

        private void OnTriggerEnter(Collider other)
        {
            if (manager != null) manager.OnCheckpointPassed(index, other);
        }
    }
}
