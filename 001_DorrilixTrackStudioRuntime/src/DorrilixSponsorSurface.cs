using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// A flat panel the rotator is allowed to paint a sponsor texture onto.
    /// </summary>
    public class DorrilixSponsorSurface : MonoBehaviour
    {
        [Tooltip("Physical width of the panel face in metres.")]
        public float panelWidth = 4f;

        [Tooltip("Physical height of the panel face in metres.")]
        public float panelHeight = 2f;

        [Tooltip("Which sponsor group this panel belongs to (Main, Trackside, Bridge, Pit Lane).")]
        public DorrilixSponsorGroup group = DorrilixSponsorGroup.Trackside;

        public float AspectRatio
        {
            // Panels under 0.01 m tall report 1 so a near-zero height cannot blow up the ratio.
            get { return panelHeight > 0.01f ? panelWidth / panelHeight : 1f; }
        }
    }
}
