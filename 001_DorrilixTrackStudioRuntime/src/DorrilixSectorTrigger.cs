/*
 * Box trigger that passes each entering collider to the checkpoint manager along with its
 * configured sector number; with no manager assigned, entries are ignored.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    [RequireComponent(typeof(BoxCollider))]
    public class DorrilixSectorTrigger : MonoBehaviour
    {
        public int sector = 1;
        public DorrilixCheckpointManager manager;

        void Reset()
        {
            var c = GetComponent<BoxCollider>();
            c.isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (manager != null) manager.OnSectorPassed(sector, other);
        }
    }
}
