using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>Marker component for a source object of the static mesh combiner.</summary>
    public class DorrilixCombinedSource : MonoBehaviour { }

    /// <summary>Tag placed on a combined visual root, recording how many renderers were combined into how many meshes.</summary>
    public class DorrilixCombinedMeshRoot : MonoBehaviour
    {
        /// <summary>
        /// Count of source renderers folded into resultingMeshes combined meshes.
        /// </summary>
        public int combinedRenderers;
        public int resultingMeshes;
    }
}
