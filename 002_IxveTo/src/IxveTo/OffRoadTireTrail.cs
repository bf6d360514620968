/*
 * Draws a tire mark under one wheel while it touches a collider tagged with offRoadTag and the
 * car's rigidbody moves faster than minSpeedToMark. Awake chooses a sand or grass material from
 * the scene's OffRoadSurfaceType setting, and FixedUpdate then decides each physics step whether
 * the trail emits. While marking, the object is placed on the contact point and turned to face the
 * surface. After contact ends, emission continues for loseContactGraceTime seconds. Cars whose
 * root is tagged "Racer" never emit.
 */
using UnityEngine;

namespace IxveTo
{
    [RequireComponent(typeof(TrailRenderer))]
    public class OffRoadTireTrail : MonoBehaviour
    {
        private const string SandMaterialResourcePath = "OffRoadTireMarks/Mat_OffRoadTireMark_Sand";
        private const string GrassMaterialResourcePath = "OffRoadTireMarks/Mat_OffRoadTireMark_Grass";
        /// <summary>
        /// Static caches shared by all instances, so each material is loaded from Resources at most
        /// once per type rather than once per wheel.
        /// </summary>
        private static Material sandMaterial;
        private static Material grassMaterial;

        [Header("Wiring (set by OffRoadTireTrailInstaller editor tool)")]
        public WheelCollider wheelCollider;

        [Header("Trail Settings")]
        [Range(0.05f, 2f)] public float tireWidth = 0.3f;
        public float trailLifetime = 30f;

        [Header("Detection")]
        public string offRoadTag = "Ground";
        public float minSpeedToMark = 0.6f;
        public float groundOffset = 0.02f;
        public float loseContactGraceTime = 0.6f;

        private TrailRenderer trail;
        private Transform carRoot;
        private Rigidbody carRigidbody;
        private float graceTimer;

        private void Awake()
        {
            trail = GetComponent<TrailRenderer>();
            trail.emitting = false;

            // The material is chosen only here, so a surface change after Awake does not swap it.
            trail.sharedMaterial = ResolveMaterialForScene();
            trail.time = trailLifetime;

            carRoot = transform.root;
            carRigidbody = carRoot.GetComponent<Rigidbody>();

            if (wheelCollider == null)
            {
                wheelCollider = GetComponentInParent<WheelCollider>();
            }
        }

        private void OnValidate()
        {
            // OnValidate can run in the editor before Awake, when trail is still unset.
            if (trail == null) trail = GetComponent<TrailRenderer>();
            trail.widthMultiplier = tireWidth;
            trail.time = trailLifetime;
        }

        private static Material ResolveMaterialForScene()
        {
            // With no OffRoadSurfaceType instance in the scene, sand is used.
            if (OffRoadSurfaceType.Instance != null &&
                OffRoadSurfaceType.Instance.surface == OffRoadSurfaceKind.Grass)
            {
                if (grassMaterial == null)
                {
                    grassMaterial = Resources.Load<Material>(GrassMaterialResourcePath);
                }
                return grassMaterial;
            }

            if (sandMaterial == null)
            {
                sandMaterial = Resources.Load<Material>(SandMaterialResourcePath);
            }
            return sandMaterial;
        }

        private void FixedUpdate()
        {
            if (wheelCollider == null)
            {
                trail.emitting = false;
                return;
            }

            if (carRoot.CompareTag("Racer"))
            {
                trail.emitting = false;
                return;
            }

            trail.widthMultiplier = tireWidth;

            bool onGround = wheelCollider.GetGroundHit(out WheelHit hit);
            bool offGround = onGround && hit.collider != null && hit.collider.CompareTag(offRoadTag);
            // A root without a Rigidbody counts as speed 0, so that wheel never starts a mark.
            float carSpeed = carRigidbody != null ? carRigidbody.linearVelocity.magnitude : 0f;

            if (offGround && carSpeed > minSpeedToMark)
            {
                // Reset on every marking step; with a 0.6 s grace and a 0.02 s fixed step, about
                // 30 more steps still emit after contact or speed is lost.
                graceTimer = loseContactGraceTime;

                Quaternion surfaceRot = Quaternion.FromToRotation(Vector3.forward, hit.normal);
                // Lifting the point by groundOffset along the normal keeps the trail just above
                // the ground surface.
                transform.SetPositionAndRotation(hit.point + hit.normal * groundOffset, surfaceRot);

                trail.emitting = true;
            }
            else if (graceTimer > 0f)
            {
                graceTimer -= Time.fixedDeltaTime;
                trail.emitting = true;
            }
            else
            {
                trail.emitting = false;
            }
        }
    }
}
