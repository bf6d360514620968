using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Marker on a scene-posed balloon basket so it is kept off batching/instancing
    /// and its renderers keep following the live balloon's animated transform.
    /// </summary>
    public class DorrilixKeepDynamic : MonoBehaviour { }
}
