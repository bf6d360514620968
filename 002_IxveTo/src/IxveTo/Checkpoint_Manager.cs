using System.Collections.Generic;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The track's checkpoints in driving order; index 0 is the start/finish line. The
    /// Checkpoint_Trigger children find this manager through their parent and read their next
    /// checkpoint from this list by their own index, so when the list is left empty it is filled
    /// from those children, ordered by their currentCheckpoint index.
    /// </summary>
    public class Checkpoint_Manager : MonoBehaviour
    {
        public List<Transform> checkpoints = new List<Transform>();

        void Awake()
        {
            if (checkpoints == null) checkpoints = new List<Transform>();
            if (checkpoints.Count > 0) return;

            List<Checkpoint_Trigger> triggers = new List<Checkpoint_Trigger>(GetComponentsInChildren<Checkpoint_Trigger>(true));
            triggers.Sort((a, b) => a.currentCheckpoint.CompareTo(b.currentCheckpoint));
            foreach (Checkpoint_Trigger trigger in triggers)
                checkpoints.Add(trigger.transform);
        }
    }
}
