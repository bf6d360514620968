using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Marks a generic point where a car can be placed.
    /// </summary>
    public class DorrilixCarSpawnPoint : MonoBehaviour
    {
        /// <summary>
        /// Defaults to true, so every new spawn point counts as pole position until cleared.
        /// </summary>
        public bool isPolePosition = true;
    }
}
