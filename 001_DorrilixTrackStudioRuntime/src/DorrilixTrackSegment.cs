using System;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// One planning segment of the track layout. A list of these is the intermediate result the
    /// layout planner hands to the later curve-generation stage.
    /// </summary>
    [Serializable]
    public class DorrilixTrackSegment
    {
        /// <summary>What kind of section this is.</summary>
        public DorrilixSegmentType type;

        /// <summary>Length of the section in meters. Meaningful for Straight segments.</summary>
        public float length;

        /// <summary>Heading change in degrees. Meaningful for Turn, HairpinTurn and ChicaneComplex.</summary>
        public float turnAngle;

        /// <summary>True if the section turns right, false if it turns left.</summary>
        public bool turnsRight;

        /// <summary>Height change in meters. Meaningful for HillClimb and HillDescent.</summary>
        public float elevationDelta;

        /// <summary>
        /// Fields that do not apply to a segment type stay at their defaults, for example turnAngle
        /// on a Straight.
        /// </summary>
        public DorrilixTrackSegment(DorrilixSegmentType type, float length, float turnAngle = 0f,
            bool turnsRight = true, float elevationDelta = 0f)
        {
            this.type = type;
            this.length = length;
            this.turnAngle = turnAngle;
            this.turnsRight = turnsRight;
            this.elevationDelta = elevationDelta;
        }
    }
}
