using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// One sampled point along the generated centerline. This is the runtime data every later
    /// generator stage (mesh, walls, checkpoints, props) reads from, so it lives in Runtime and
    /// stays independent of the editor.
    /// </summary>
    [Serializable]
    public struct DorrilixTrackPathPoint
    {
        /// <summary>Position of the centerline in world space.</summary>
        public Vector3 position;

        /// <summary>Unit vector pointing in the direction of travel.</summary>
        public Vector3 forward;

        /// <summary>Road width at this point, in meters.</summary>
        public float width;

        /// <summary>Which section of the layout this point belongs to.</summary>
        public DorrilixSegmentType segmentType;

        /// <summary>Y position of the centerline. Usually equal to position.y.</summary>
        public float elevation;

        /// <summary>Cant/banking angle in degrees. Positive banks right, negative banks left.</summary>
        public float banking;

        /// <summary>Cumulative distance along the centerline from the start, in meters.</summary>
        public float distance;

        /// <summary>Macro-sector index this point belongs to (0-based), used for sector markers.</summary>
        public int sector;

        /// <summary>True if this point lies inside a Drag Reduction System detection/activation zone.</summary>
        public bool isDrsZone;

        /// <summary>True if this point is inside a heavy-braking zone leading into a heavy turn.</summary>
        public bool isBrakingZone;

        /// <summary>Unit vector pointing to the driver's right. Derived from forward.</summary>
        public Vector3 Right => Vector3.Cross(Vector3.up, forward).normalized;

        /// <summary>
        /// banking, distance, sector and the zone flags start at zero or false; later stages fill
        /// them in.
        /// </summary>
        public DorrilixTrackPathPoint(Vector3 position, Vector3 forward, float width, DorrilixSegmentType segmentType)
        {
            this.position = position;
            // A forward vector that is near zero becomes world forward, so Right never normalizes
            // a zero vector.
            this.forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : Vector3.forward;
            this.width = width;
            this.segmentType = segmentType;
            // Elevation is taken from position.y and does not update if position is moved later.
            this.elevation = position.y;
            this.banking = 0f;
            this.distance = 0f;
            this.sector = 0;
            this.isDrsZone = false;
            this.isBrakingZone = false;
        }
    }
}
