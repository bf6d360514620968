/*
 * Maps each surface type to fixed grip and drag values and to a PhysX material, and lets a zone
 * component expose those values for its chosen type. CreatePhysicsMaterial gives every type
 * accepted by IsDrivable the same low-friction drivable material, so differences between surfaces
 * come from the grip and drag values that callers read.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixSurfaceProperties
    {
        /// <summary>
        /// Grip is relative to dry asphalt at 1.0; gravel at 0.45 has under half of it, and
        /// unlisted types get full grip.
        /// </summary>
        public static float GetGrip(DorrilixSurfaceType type)
        {
            switch (type)
            {
                case DorrilixSurfaceType.Asphalt: return 1.0f;
                case DorrilixSurfaceType.WetAsphalt: return 0.75f;
                case DorrilixSurfaceType.Kerb: return 0.85f;
                case DorrilixSurfaceType.Concrete: return 0.9f;
                case DorrilixSurfaceType.Gravel: return 0.45f;
                case DorrilixSurfaceType.Grass: return 0.4f;
                case DorrilixSurfaceType.Sand: return 0.35f;
                case DorrilixSurfaceType.Snow: return 0.3f;
                case DorrilixSurfaceType.Rock: return 0.6f;
                default: return 1f;
            }
        }

        /// <summary>
        /// Extra drag: zero on asphalt, concrete and unlisted types, highest on sand at 0.7.
        /// </summary>
        public static float GetDrag(DorrilixSurfaceType type)
        {
            switch (type)
            {
                case DorrilixSurfaceType.Asphalt: return 0f;
                case DorrilixSurfaceType.WetAsphalt: return 0.05f;
                case DorrilixSurfaceType.Kerb: return 0.1f;
                case DorrilixSurfaceType.Concrete: return 0f;
                case DorrilixSurfaceType.Gravel: return 0.6f;
                case DorrilixSurfaceType.Grass: return 0.4f;
                case DorrilixSurfaceType.Sand: return 0.7f;
                case DorrilixSurfaceType.Snow: return 0.5f;
                case DorrilixSurfaceType.Rock: return 0.3f;
                default: return 0f;
            }
        }

        /// <summary>
        /// Other types get static friction equal to grip and dynamic friction 80% of it, both
        /// clamped to 0..1; a grip of 0.6 gives 0.6 and 0.48. The material is named after the enum
        /// value.
        /// </summary>
        public static PhysicsMaterial CreatePhysicsMaterial(DorrilixSurfaceType type)
        {
            if (IsDrivable(type)) return CreateDrivablePhysicsMaterial();

            float grip = GetGrip(type);
            return new PhysicsMaterial("Dorrilix_" + type)
            {
                dynamicFriction = Mathf.Clamp01(grip * 0.8f),
                staticFriction = Mathf.Clamp01(grip),
                bounciness = 0f,
                frictionCombine = PhysicsMaterialCombine.Average,
                bounceCombine = PhysicsMaterialCombine.Minimum
            };
        }

        /// <summary>Low-friction collision for track, ground and contact surfaces.
        /// Grip is applied by the custom vehicle controller (tyre slip curve),
        /// not by PhysX friction -- which would otherwise brake the car to a stop
        /// whenever the body grazes the mesh.</summary>
        public static PhysicsMaterial CreateDrivablePhysicsMaterial()
        {
            // Minimum combine means the lower friction of the two touching colliders wins, so
            // these values apply against any surface with more friction.
            return new PhysicsMaterial("Dorrilix_Drivable")
            {
                dynamicFriction = 0.04f,
                staticFriction = 0.06f,
                bounciness = 0f,
                frictionCombine = PhysicsMaterialCombine.Minimum,
                bounceCombine = PhysicsMaterialCombine.Minimum
            };
        }

        static bool IsDrivable(DorrilixSurfaceType type)
        {
            return type == DorrilixSurfaceType.Asphalt ||
                   type == DorrilixSurfaceType.WetAsphalt ||
                   type == DorrilixSurfaceType.Kerb ||
                   type == DorrilixSurfaceType.Concrete ||
                   type == DorrilixSurfaceType.Gravel ||
                   type == DorrilixSurfaceType.Grass ||
                   type == DorrilixSurfaceType.Sand ||
                   type == DorrilixSurfaceType.Snow ||
                   type == DorrilixSurfaceType.Rock;
        }
    }

    public class DorrilixSurfaceZone : MonoBehaviour
    {
        /// <summary>
        /// Grip and Drag are computed from this field on every read, so changing it takes effect
        /// immediately.
        /// </summary>
        public DorrilixSurfaceType surfaceType = DorrilixSurfaceType.Asphalt;
        public float Grip => DorrilixSurfaceProperties.GetGrip(surfaceType);
        public float Drag => DorrilixSurfaceProperties.GetDrag(surfaceType);
    }
}
