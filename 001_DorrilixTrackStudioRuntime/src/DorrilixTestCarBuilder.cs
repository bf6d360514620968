/*
 * Assembles a drivable test car from primitive boxes and cylinders under one root object, then
 * adds a Z-aligned capsule collider, a Rigidbody, the keyboard controller, two spot headlights, a
 * headlight component and a car adapter. Build creates the materials, body shell, physics and
 * controller in that order, hands the four wheel transforms and both lights to their components,
 * and finally clears the static flag on the whole hierarchy. ApplyStepTolerance retrofits an
 * existing car with the same capsule, friction-free material and controller tuning that Build
 * uses, so the two sets of numbers have to be kept in step.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds a dynamic rigidbody test car with collider, wheel meshes, headlights and
    /// a keyboard controller, for testing a generated track in Play Mode.
    /// </summary>
    public static class DorrilixTestCarBuilder
    {
        /// <summary>
        /// demoDrive makes the car drive itself along the racing-line path.
        /// racingLine (when non-null) is handed to the controller so the demo can follow
        /// the AI line.
        /// </summary>
        public static DorrilixKeyboardCarController Build(Transform parent, Vector3 position, Quaternion rotation,
                                                     Transform respawnFallback = null,
                                                     bool demoDrive = false,
                                                     DorrilixAIRacingLine racingLine = null)
        {
            var root = new GameObject("DorrilixTestCar");
            root.transform.SetParent(parent, false);
            // The 0.36 lift puts the root origin, which is the level of the wheel bottoms (wheel
            // centres at local y 0.35, radius 0.35), about 0.01 above the requested position, so
            // the car drops onto the track instead of starting inside it.
            root.transform.SetPositionAndRotation(position + Vector3.up * 0.36f, rotation);
            root.AddComponent<DorrilixKeepDynamic>();

            // ---------------- Materials ----------------
            var body = DorrilixMaterialFactory.CreateLit("Dorrilix_CarBody", new Color(0.72f, 0.1f, 0.12f), 0.8f, 0.35f);
            // A new material instance is created on every Build call; glass uses alpha 0.55 so the
            // cabin reads as tinted, and the light materials are emissive so they glow even while
            // the spot lights are off.
            var trim = DorrilixMaterialFactory.CreateLit("Dorrilix_CarTrim", new Color(0.06f, 0.06f, 0.07f), 0.35f, 0f);
            var glass = DorrilixMaterialFactory.CreateTransparent("Dorrilix_CarGlass", new Color(0.05f, 0.07f, 0.10f, 0.55f), 0.9f);
            var tyre = DorrilixMaterialFactory.CreateLit("Dorrilix_CarTyre", new Color(0.04f, 0.04f, 0.045f), 0.2f, 0f);
            var rim = DorrilixMaterialFactory.CreateLit("Dorrilix_CarRim", new Color(0.78f, 0.79f, 0.83f), 0.85f, 0.9f);
            var headlight = DorrilixMaterialFactory.CreateEmissive("Dorrilix_CarHeadlight", new Color(1f, 0.97f, 0.85f), 2.4f);
            var taillight = DorrilixMaterialFactory.CreateEmissive("Dorrilix_CarTaillight", new Color(0.9f, 0.05f, 0.05f), 2.2f);

            // ---------------- Body shell ----------------
            var visual = new GameObject("Visual");
            visual.transform.SetParent(root.transform, false);
            // All body parts are placed relative to the root origin at wheel-bottom level; the
            // lower body is 1.85 wide and 4.30 long, centred 0.45 high, so it spans y 0.20 to
            // 0.70.
            DorrilixMeshUtility.CreateBox(visual.transform, "LowerBody", new Vector3(0f, 0.45f, 0f), new Vector3(1.85f, 0.5f, 4.30f), body);
            DorrilixMeshUtility.CreateBox(visual.transform, "SideSkirtL", new Vector3(-0.90f, 0.28f, 0f), new Vector3(0.12f, 0.24f, 3.20f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "SideSkirtR", new Vector3(0.90f, 0.28f, 0f), new Vector3(0.12f, 0.24f, 3.20f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "Hood", new Vector3(0f, 0.64f, 1.55f), new Vector3(1.70f, 0.14f, 1.20f), body);
            DorrilixMeshUtility.CreateBox(visual.transform, "Trunk", new Vector3(0f, 0.66f, -1.80f), new Vector3(1.70f, 0.14f, 0.90f), body);
            DorrilixMeshUtility.CreateBox(visual.transform, "Roof", new Vector3(0f, 1.0f, -0.25f), new Vector3(1.50f, 0.16f, 1.80f), body);

            DorrilixMeshUtility.CreateBox(visual.transform, "Windshield", new Vector3(0f, 0.85f, 0.72f), new Vector3(1.40f, 0.5f, 0.12f), glass);
            DorrilixMeshUtility.CreateBox(visual.transform, "RearGlass", new Vector3(0f, 0.88f, -1.20f), new Vector3(1.40f, 0.46f, 0.12f), glass);
            DorrilixMeshUtility.CreateBox(visual.transform, "SideGlassL", new Vector3(-0.75f, 0.9f, -0.25f), new Vector3(0.06f, 0.4f, 1.70f), glass);
            DorrilixMeshUtility.CreateBox(visual.transform, "SideGlassR", new Vector3(0.75f, 0.9f, -0.25f), new Vector3(0.06f, 0.4f, 1.70f), glass);

            DorrilixMeshUtility.CreateBox(visual.transform, "FrontBumper", new Vector3(0f, 0.40f, 2.16f), new Vector3(1.85f, 0.40f, 0.32f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "RearBumper", new Vector3(0f, 0.40f, -2.16f), new Vector3(1.85f, 0.40f, 0.32f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "Grille", new Vector3(0f, 0.42f, 2.30f), new Vector3(1.0f, 0.22f, 0.06f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "FrontSplitter", new Vector3(0f, 0.22f, 2.28f), new Vector3(1.82f, 0.06f, 0.34f), trim);

            // These emissive boxes are the visible lamps; the real spot lights created further
            // down sit at z 2.20, just ahead of these boxes' front faces at 2.18.
            DorrilixMeshUtility.CreateBox(visual.transform, "HeadlightL", new Vector3(-0.62f, 0.55f, 2.14f), new Vector3(0.4f, 0.18f, 0.08f), headlight);
            DorrilixMeshUtility.CreateBox(visual.transform, "HeadlightR", new Vector3(0.62f, 0.55f, 2.14f), new Vector3(0.4f, 0.18f, 0.08f), headlight);
            DorrilixMeshUtility.CreateBox(visual.transform, "TaillightL", new Vector3(-0.66f, 0.60f, -2.14f), new Vector3(0.34f, 0.16f, 0.06f), taillight);
            DorrilixMeshUtility.CreateBox(visual.transform, "TaillightR", new Vector3(0.66f, 0.60f, -2.14f), new Vector3(0.34f, 0.16f, 0.06f), taillight);

            DorrilixMeshUtility.CreateBox(visual.transform, "MirrorL", new Vector3(-0.92f, 0.90f, 0.55f), new Vector3(0.2f, 0.1f, 0.12f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "MirrorR", new Vector3(0.92f, 0.90f, 0.55f), new Vector3(0.2f, 0.1f, 0.12f), trim);

            // Each stay is 0.28 tall and centred at 0.85, spanning 0.71 to 0.99, so it reaches up
            // into the blade, which covers 0.95 to 1.01.
            DorrilixMeshUtility.CreateBox(visual.transform, "SpoilerBlade", new Vector3(0f, 0.98f, -1.98f), new Vector3(1.50f, 0.06f, 0.34f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "SpoilerStayL", new Vector3(-0.55f, 0.85f, -1.98f), new Vector3(0.08f, 0.28f, 0.30f), trim);
            DorrilixMeshUtility.CreateBox(visual.transform, "SpoilerStayR", new Vector3(0.55f, 0.85f, -1.98f), new Vector3(0.08f, 0.28f, 0.30f), trim);

            // ---------------- Collider + rigidbody ----------------
            var wheelLocal = new[]
            {
                new Vector3(-0.92f, 0.35f, 1.45f),
                new Vector3(0.92f, 0.35f, 1.45f),
                new Vector3(-0.95f, 0.35f, -1.45f),
                new Vector3(0.95f, 0.35f, -1.45f),
            };

            // Capsule along Z, so kerbs and ramps meet a rounded underside instead of
            // a flat bottom edge.
            var col = root.AddComponent<CapsuleCollider>();
            // With centre y 0.52 and radius 0.82, the capsule's lowest point is local y -0.30,
            // which after the 0.36 lift is 0.06 above the spawn position; its 4.1 length spans z
            // -2.05 to 2.05.
            col.center = new Vector3(0f, 0.52f, 0f);
            col.radius = 0.82f;
            col.height = 4.1f;
            // Direction 2 is the Z axis, so the capsule runs along the car's length.
            col.direction = 2;
            col.sharedMaterial = CreateSlipperyMaterial();

            // The Rigidbody is added after the collider, so the collider is already in place when
            // the body is created.
            var rb = root.AddComponent<Rigidbody>();
            rb.mass = 1100f;
            // Setting centerOfMass explicitly pins it 0.2 below the root origin instead of leaving
            // Unity to derive it from the capsule, which would place it near y 0.52; the lower
            // point resists rolling over.
            rb.centerOfMass = new Vector3(0f, -0.2f, 0f);
            rb.linearDamping = 0.1f;
            rb.angularDamping = 3f;

            // ---------------- Controller ----------------
            var ctrl = root.AddComponent<DorrilixKeyboardCarController>();
            // respawnFallback, demoDrive and racingLine may all be null or false; they are passed
            // through unchanged from the caller.
            ctrl.respawnFallback = respawnFallback;
            ctrl.demoDrive = demoDrive;
            ctrl.racingLine = racingLine;
            // Matches the wheel centre height of 0.35 in wheelLocal and the 0.7 tyre diameter used
            // in MakeWheel.
            ctrl.wheelRadius = 0.35f;
            // Grip and anti-stuck tuning.
            ctrl.downforce = 28f;
            // These values are repeated in ApplyStepTolerance, so change both places together;
            // unlike that method, Build leaves antiStuckAssist at the controller's own default.
            ctrl.groundRayLength = 1.8f;
            ctrl.stuckSpeedThreshold = 1.8f;
            ctrl.stuckHopDelay = 0.35f;
            ctrl.stuckRecoverDelay = 1.4f;

            // Indices 0 to 3 of wheelLocal are front-left, front-right, rear-left and rear-right,
            // so the array order must match these assignments.
            ctrl.frontLeftMesh = MakeWheel(root.transform, "Wheel_FL", wheelLocal[0], tyre, rim);
            ctrl.frontRightMesh = MakeWheel(root.transform, "Wheel_FR", wheelLocal[1], tyre, rim);
            ctrl.rearLeftMesh = MakeWheel(root.transform, "Wheel_RL", wheelLocal[2], tyre, rim);
            ctrl.rearRightMesh = MakeWheel(root.transform, "Wheel_RR", wheelLocal[3], tyre, rim);

            // ---------------- Headlights ----------------
            var lightRoot = new GameObject("Headlights");
            lightRoot.transform.SetParent(root.transform, false);
            var leftBeam = CreateHeadlight(lightRoot.transform, "HeadlightBeamL", new Vector3(-0.62f, 0.55f, 2.20f));
            var rightBeam = CreateHeadlight(lightRoot.transform, "HeadlightBeamR", new Vector3(0.62f, 0.55f, 2.20f));

            // The headlight component receives both beams; the beams are created disabled and
            // without shadows.
            var carHeadlights = root.AddComponent<DorrilixCarHeadlights>();
            carHeadlights.lights = new[] { leftBeam, rightBeam };

            var adapter = root.AddComponent<DorrilixGenericCarAdapter>();
            adapter.carBehaviour = ctrl;

            // Runs last so that every object created above, including wheel parts and light
            // objects, has its static flag cleared.
            ClearStaticFlags(root.transform);
            // The controller is returned rather than the root; callers reach the car object
            // through its transform.
            return ctrl;
        }

        /// <summary>
        /// Builds a wheel as a tyre, rim and hub sharing one centre; the diameters shrink 0.7,
        /// 0.48, 0.16 while the widths grow 0.14, 0.16, 0.17, so each inner part stands slightly
        /// proud of the one around it.
        /// </summary>
        private static Transform MakeWheel(Transform parent, string name, Vector3 localPos, Material tyreMat, Material rimMat)
        {
            var wheel = new GameObject(name);
            wheel.transform.SetParent(parent, false);
            wheel.transform.localPosition = localPos;

            // A 90° roll about Z turns each cylinder's Y axis onto the car's X axis, so the wheel
            // faces sideways.
            var mod = Quaternion.Euler(0f, 0f, 90f);
            DorrilixMeshUtility.CreateCylinder(wheel.transform, "Tyre", Vector3.zero, new Vector3(0.7f, 0.14f, 0.7f), tyreMat, mod);
            DorrilixMeshUtility.CreateCylinder(wheel.transform, "Rim", Vector3.zero, new Vector3(0.48f, 0.16f, 0.48f), rimMat, mod);
            DorrilixMeshUtility.CreateCylinder(wheel.transform, "Hub", Vector3.zero, new Vector3(0.16f, 0.17f, 0.16f), rimMat, mod);
            return wheel.transform;
        }

        /// <summary>
        /// Creates one spot light at the given local position, aimed forward with a slight downward
        /// tilt, and returns it disabled.
        /// </summary>
        private static Light CreateHeadlight(Transform parent, string name, Vector3 localPos)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            // A positive 6° pitch about X tilts the beam's forward axis toward the road.
            go.transform.localRotation = Quaternion.Euler(6f, 0f, 0f);

            var light = go.AddComponent<Light>();
            light.type = LightType.Spot;
            light.color = new Color(1f, 0.97f, 0.85f);
            light.range = 45f;
            light.spotAngle = 55f;
            light.intensity = 3.2f;
            // Beams start off without shadows; DorrilixCarHeadlights toggles them.
            light.shadows = LightShadows.None;
            light.enabled = false;
            return light;
        }

        /// <summary>
        /// Re-shapes an already-built DorrilixTestCar so it copes with a generated track's
        /// steps and kerbs: a BoxCollider is swapped for a capsule along Z, the collider
        /// gets the slippery material and the anti-stuck assist is enabled.
        /// </summary>
        public static void ApplyStepTolerance(GameObject carRoot)
        {
            // A null root is ignored silently.
            if (carRoot == null) return;

            var slippery = CreateSlipperyMaterial();

            var old = carRoot.GetComponent<BoxCollider>();
            if (old != null)
            {
                // DestroyImmediate removes the box at once, so the GetComponent<Collider> call
                // below finds the new capsule rather than the box, which a deferred Destroy would
                // leave in place until the end of the frame.
                Object.DestroyImmediate(old);
                // A capsule rounds off kerb edges instead of catching on them.
                var cap = carRoot.AddComponent<CapsuleCollider>();
                cap.center = new Vector3(0f, 0.52f, 0f);
                cap.radius = 0.82f;
                cap.height = 4.1f;
                cap.direction = 2; // Z
                cap.sharedMaterial = slippery;
            }
            // Assign the slippery material whichever collider type is now on the car.
            var anyCollider = carRoot.GetComponent<Collider>();
            // GetComponent returns only the first collider on the root; any further colliders keep
            // their material, and a car without a BoxCollider keeps its existing collider shape.
            if (anyCollider != null) anyCollider.sharedMaterial = slippery;

            var ctrl = carRoot.GetComponent<DorrilixKeyboardCarController>();
            if (ctrl != null)
            {
                // Enables the anti-stuck assist and applies the same grip tuning as Build; a car
                // without the controller only gets the collider changes.
                ctrl.antiStuckAssist = true;
                ctrl.downforce = 28f;
                ctrl.groundRayLength = 1.8f;
                ctrl.stuckSpeedThreshold = 1.8f;
                ctrl.stuckHopDelay = 0.35f;
                ctrl.stuckRecoverDelay = 1.4f;
            }
        }

        /// <summary>
        /// Returns a new material on each call with zero friction and bounce; the Minimum combine
        /// mode makes every contact use the smaller value, which is always zero, whatever material
        /// the other surface has.
        /// </summary>
        private static PhysicsMaterial CreateSlipperyMaterial()
        {
            return new PhysicsMaterial("Dorrilix_CarSlide")
            {
                dynamicFriction = 0f,
                staticFriction = 0f,
                bounciness = 0f,
                frictionCombine = PhysicsMaterialCombine.Minimum,
                bounceCombine = PhysicsMaterialCombine.Minimum,
            };
        }

        /// <summary>
        /// Walks the hierarchy depth-first and clears the static flag on this transform and every
        /// descendant.
        /// </summary>
        private static void ClearStaticFlags(Transform t)
        {
            t.gameObject.isStatic = false;
            for (int i = 0; i < t.childCount; i++) ClearStaticFlags(t.GetChild(i));
        }
    }
}
