/*
 * Reports each collider entering this box trigger to the assigned checkpoint manager as a lap-line
 * crossing.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    [RequireComponent(typeof(BoxCollider))]
    public class DorrilixLapTrigger : MonoBehaviour
    {
        public DorrilixCheckpointManager manager;

        /// <summary>
        /// Unity calls Reset when the component is added or reset in the editor.
        /// </summary>
        void Reset()
        {
            var c = GetComponent<BoxCollider>();
            c.isTrigger = true;
        }

        void OnTriggerEnter(Collider other)
        {
            if (manager != null) manager.OnLapLineCrossed(other);
        }
    }
}
