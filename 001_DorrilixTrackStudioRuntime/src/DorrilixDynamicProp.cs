using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Prefab/scene tag for moving geometry that should keep its renderers through baking instead of being consumed into merged static meshes.
    /// </summary>
    public class DorrilixDynamicProp : MonoBehaviour
    {
    }
}
