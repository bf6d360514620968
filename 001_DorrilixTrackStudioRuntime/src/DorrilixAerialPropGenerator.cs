/*
 * Populates the sky above a generated track with animated props: helicopters and blimps orbiting
 * the track centroid, camera drones hovering over heavy turns, and parachutists descending toward
 * the centroid's height. Build reads the counts from the settings, derives an orbit centre and
 * radius from the path, creates one shared set of materials, and hands each prop to a builder that
 * assembles it from boxes and low-poly spheres and attaches the component that animates it.
 * Placement and several motion parameters are drawn from UnityEngine.Random, so layouts depend on
 * its state at call time.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixAerialPropGenerator
    {
        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // Nothing is created when aerial props are disabled, not even the AerialProps root.
            if (!ctx.Settings.generateAerialProps)
            {
                return;
            }

            // radius is the largest horizontal distance from the centroid to any path point; it
            // scales every orbit and the parachutist spread.
            Vector3 centre = Centroid(ctx.Path, out float radius);
            Transform parent = ctx.GetGroup("12_FormulaProps");
            GameObject root = new GameObject("AerialProps");
            root.transform.SetParent(parent, false);

            // A fresh set of materials is created on every call and shared by all props built in
            // it.
            AeroMats m = new AeroMats
            {
                heli = DorrilixMaterialFactory.CreateLit("Dorrilix_Heli", new Color(0.15f, 0.28f, 0.55f), 0.6f, 0.2f, true),
                drone = DorrilixMaterialFactory.CreateLit("Dorrilix_Drone", new Color(0.12f, 0.12f, 0.14f), 0.5f, 0.3f, true),
                blimp = DorrilixMaterialFactory.CreateLit("Dorrilix_Blimp", new Color(0.9f, 0.35f, 0.15f), 0.3f, 0f, true),
                metal = DorrilixMaterialFactory.CreateLit("Dorrilix_AeroMetal", new Color(0.5f, 0.52f, 0.55f), 0.7f, 0.6f, true),
                dark = DorrilixMaterialFactory.CreateLit("Dorrilix_AeroDark", new Color(0.06f, 0.06f, 0.07f), 0.4f, 0f, true),
                glass = DorrilixMaterialFactory.CreateTransparent("Dorrilix_AeroGlass", new Color(0.35f, 0.5f, 0.62f, 0.5f), 0.9f),
                canopy = DorrilixMaterialFactory.CreateLit("Dorrilix_Canopy", new Color(0.9f, 0.2f, 0.2f), 0.3f, 0f, true),
                canopyB = DorrilixMaterialFactory.CreateLit("Dorrilix_CanopyB", new Color(0.95f, 0.9f, 0.2f), 0.3f, 0f, true),
                navRed = DorrilixMaterialFactory.CreateEmissive("Dorrilix_NavRed", new Color(1f, 0.1f, 0.1f), 3f),
                navGreen = DorrilixMaterialFactory.CreateEmissive("Dorrilix_NavGreen", new Color(0.1f, 1f, 0.2f), 3f)
            };

            // Negative counts are treated as zero.
            int heli = Mathf.Max(0, ctx.Settings.helicopterCount);
            for (int i = 0; i < heli; i++)
            {
                // Each further helicopter flies a wider, higher, faster orbit, spread evenly by
                // start angle. Example: a 400 m radius and three helicopters give the third one r
                // = 464 m, height 134 m, start 240 degrees and 11 degrees per second; small tracks
                // fall back to a 150 m orbit.
                float r = Mathf.Max(150f, radius * (0.8f + 0.18f * i));
                float height = 90f + i * 22f;
                float start = 360f * i / Mathf.Max(1, heli);
                BuildHelicopter(root.transform, centre, r, height, start, 8f + i * 1.5f, m, i + 1);
            }

            int blimps = Mathf.Max(0, ctx.Settings.blimpCount);
            for (int i = 0; i < blimps; i++)
            {
                // Blimps use a 240 m minimum orbit and start 180 degrees round from the
                // helicopters, so the first blimp begins on the opposite side of the centre from
                // the first helicopter.
                float r = Mathf.Max(240f, radius * (1.1f + 0.15f * i));
                float height = 150f + i * 30f;
                float start = 180f + 360f * i / Mathf.Max(1, blimps);
                BuildBlimp(root.transform, centre, r, height, start, m, i + 1);
            }

            int drones = Mathf.Max(0, ctx.Settings.droneCount);
            if (drones > 0)
            {
                // Drones go to the heavy-turn indices chosen by PickSpread; if it returns fewer
                // than the drone count, the list is padded with evenly spaced path indices.
                // Example: four drones, one heavy turn and a 200-point path add indices 50, 100
                // and 150.
                List<int> heavy = new List<int>(DorrilixPlacementUtility.PickSpread(
                    DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.HeavyTurn), drones));
                for (int i = heavy.Count; i < drones; i++)
                {
                    heavy.Add(ctx.Path.Count * i / Mathf.Max(1, drones));
                }

                for (int i = 0; i < drones; i++)
                {
                    // Each drone hovers 35 to 55 m above its path point.
                    int idx = heavy[i % heavy.Count] % ctx.Path.Count;
                    Vector3 pos = ctx.Path[idx].position + Vector3.up * Random.Range(35f, 55f);
                    BuildDrone(root.transform, pos, m, i + 1);
                }
            }

            int chutists = Mathf.Max(0, ctx.Settings.parachutistCount);
            for (int i = 0; i < chutists; i++)
            {
                // Parachutists start within a square of side 0.6 × radius around the centroid, 90
                // to 150 m above it, and descend toward the centroid's height; canopies alternate
                // red and yellow by even and odd index.
                Vector3 start = new Vector3(
                    Random.Range(-radius * 0.3f, radius * 0.3f),
                    Random.Range(90f, 150f),
                    Random.Range(-radius * 0.3f, radius * 0.3f));
                BuildParachutist(root.transform, centre + start, centre.y, i % 2 == 0 ? m.canopy : m.canopyB, m, i + 1);
            }
        }

        /// <summary>
        /// Places one helicopter at its start angle on the orbit circle, x from the cosine and z
        /// from the sine, and gives the same centre, radius, height and speed to
        /// DorrilixOrbitMover. Child boxes are laid out with +z as the nose and -z as the tail.
        /// </summary>
        private static void BuildHelicopter(Transform parent, Vector3 centre, float radius, float height,
            float startAngle, float degPerSec, AeroMats m, int number)
        {
            GameObject heli = new GameObject("Helicopter_" + number.ToString("00"));
            heli.transform.SetParent(parent, false);
            float a0 = startAngle * Mathf.Deg2Rad;
            heli.transform.position = centre + new Vector3(Mathf.Cos(a0) * radius, height, Mathf.Sin(a0) * radius);

            heli.AddComponent<DorrilixKeepDynamic>();
            DorrilixOrbitMover orbit = heli.AddComponent<DorrilixOrbitMover>();
            orbit.center = centre;
            orbit.radius = radius;
            orbit.height = height;
            orbit.degreesPerSecond = degPerSec;
            orbit.bankDegrees = 14f;

            DorrilixMeshUtility.CreateBox(heli.transform, "Fuselage", new Vector3(0f, 0, 0.3f), new Vector3(1.6f, 1.5f, 3.6f), m.heli);
            DorrilixMeshUtility.CreateBox(heli.transform, "Nose", new Vector3(0, -0.1f, 2.2f), new Vector3(1.2f, 1f, 1.2f), m.glass);
            DorrilixMeshUtility.CreateBox(heli.transform, "TailBoom", new Vector3(0, 0.2f, -3.2f), new Vector3(0.4f, 0.4f, 4f), m.heli);
            DorrilixMeshUtility.CreateBox(heli.transform, "TailFin", new Vector3(0, 0.9f, -5f), new Vector3(0.15f, 1.2f, 0.9f), m.heli);
            DorrilixMeshUtility.CreateBox(heli.transform, "SkidL", new Vector3(-0.8f, -1f, 0.2f), new Vector3(0.12f, 0.12f, 3.2f), m.metal);
            DorrilixMeshUtility.CreateBox(heli.transform, "SkidR", new Vector3(0.8f, -1f, 0.2f), new Vector3(0.12f, 0.12f, 3.2f), m.metal);
            DorrilixMeshUtility.CreateBox(heli.transform, "SkidStrutL", new Vector3(-0.7f, -0.6f, 0.2f), new Vector3(0.1f, 0.8f, 0.1f), m.metal, Quaternion.Euler(0, 0, 12));
            DorrilixMeshUtility.CreateBox(heli.transform, "SkidStrutR", new Vector3(0.7f, -0.6f, 0.2f), new Vector3(0.1f, 0.8f, 0.1f), m.metal, Quaternion.Euler(0, 0, -12));
            DorrilixMeshUtility.CreateBox(heli.transform, "Mast", new Vector3(0, 0.9f, 0.2f), new Vector3(0.2f, 0.5f, 0.2f), m.metal);

            // The rotors are separate children so each DorrilixSpinner turns only its own blades;
            // the main rotor is two crossed 11 m boxes, and the tail rotor turns about its local x
            // axis.
            GameObject mainRotor = new GameObject("MainRotor");
            mainRotor.transform.SetParent(heli.transform, false);
            mainRotor.transform.localPosition = new Vector3(0, 1.2f, 0.2f);
            DorrilixSpinner spin = mainRotor.AddComponent<DorrilixSpinner>();
            spin.degreesPerSecond = 1400f;
            DorrilixMeshUtility.CreateBox(mainRotor.transform, "BladeA", Vector3.zero, new Vector3(11f, 0.06f, 0.35f), m.dark);
            DorrilixMeshUtility.CreateBox(mainRotor.transform, "BladeB", Vector3.zero, new Vector3(0.35f, 0.06f, 11f), m.dark);

            GameObject tailRotor = new GameObject("TailRotor");
            tailRotor.transform.SetParent(heli.transform, false);
            tailRotor.transform.localPosition = new Vector3(0.3f, 0.9f, -5f);
            DorrilixSpinner tailSpin = tailRotor.AddComponent<DorrilixSpinner>();
            tailSpin.axis = Vector3.right;
            tailSpin.degreesPerSecond = 1800f;
            DorrilixMeshUtility.CreateBox(tailRotor.transform, "TBlade", Vector3.zero, new Vector3(0.1f, 2.2f, 0.15f), m.dark);

            // Red on the left (-x) and green on the right (+x), as in aircraft navigation lights.
            DorrilixMeshUtility.CreateBox(heli.transform, "NavRed", new Vector3(-0.85f, 0, 0.3f), new Vector3(0.18f, 0.18f, 0.18f), m.navRed);
            DorrilixMeshUtility.CreateBox(heli.transform, "NavGreen", new Vector3(0.85f, 0, 0.3f), new Vector3(0.18f, 0.18f, 0.18f), m.navGreen);
        }

        /// <summary>
        /// Builds a slow blimp orbiting at 4 degrees per second with 3 degrees of bank and a 5 m
        /// bob. The envelope is a sphere stretched to 34 m along z, with its fins at the rear, z =
        /// -14, and the gondola hanging below it.
        /// </summary>
        private static void BuildBlimp(Transform parent, Vector3 centre, float radius, float height,
            float startAngle, AeroMats m, int number)
        {
            GameObject blimp = new GameObject("Blimp_" + number.ToString("00"));
            blimp.transform.SetParent(parent, false);
            float a0 = startAngle * Mathf.Deg2Rad;
            blimp.transform.position = centre + new Vector3(Mathf.Cos(a0) * radius, height, Mathf.Sin(a0) * radius);

            blimp.AddComponent<DorrilixKeepDynamic>();
            DorrilixOrbitMover orbit = blimp.AddComponent<DorrilixOrbitMover>();
            orbit.center = centre;
            orbit.radius = radius;
            orbit.height = height;
            orbit.degreesPerSecond = 4f;
            orbit.bankDegrees = 3f;
            orbit.bobAmplitude = 5f;

            DorrilixMeshUtility.CreateLowPolySphere(blimp.transform, "Envelope", Vector3.zero, new Vector3(14f, 14f, 34f), m.blimp);
            DorrilixMeshUtility.CreateBox(blimp.transform, "FinTop", new Vector3(0, 8f, -14f), new Vector3(0.4f, 5f, 5f), m.blimp);
            DorrilixMeshUtility.CreateBox(blimp.transform, "FinL", new Vector3(-6f, 0, -14f), new Vector3(5f, 0.4f, 5f), m.blimp, Quaternion.Euler(0, 0, -30));
            DorrilixMeshUtility.CreateBox(blimp.transform, "FinR", new Vector3(6f, 0, -14f), new Vector3(5f, 0.4f, 5f), m.blimp, Quaternion.Euler(0, 0, 30));
            DorrilixMeshUtility.CreateBox(blimp.transform, "Gondola", new Vector3(0, -7.5f, 3f), new Vector3(2.4f, 1.6f, 4.5f), m.dark);
        }

        /// <summary>
        /// Builds a quadcopter whose hover amplitude, speed and drift radius are drawn per drone,
        /// so each hovers with its own rhythm.
        /// </summary>
        private static void BuildDrone(Transform parent, Vector3 pos, AeroMats m, int number)
        {
            GameObject drone = new GameObject("CameraDrone_" + number.ToString("00"));
            drone.transform.SetParent(parent, false);
            drone.transform.position = pos;

            drone.AddComponent<DorrilixKeepDynamic>();
            DorrilixHoverBob hover = drone.AddComponent<DorrilixHoverBob>();
            hover.amplitude = Random.Range(1f, 2.2f);
            hover.speed = Random.Range(0.8f, 1.6f);
            hover.driftRadius = Random.Range(3f, 7f);

            DorrilixMeshUtility.CreateBox(drone.transform, "Body", Vector3.zero, new Vector3(0.9f, 0.28f, 0.9f), m.drone);
            DorrilixMeshUtility.CreateLowPolySphere(drone.transform, "Gimbal", new Vector3(0, -0.28f, 0.25f), new Vector3(0.35f, 0.35f, 0.35f), m.dark);
            DorrilixMeshUtility.CreateBox(drone.transform, "Lens", new Vector3(0, -0.32f, 0.45f), new Vector3(0.14f, 0.14f, 0.2f), m.glass);

            Vector2[] arms = { new Vector2(1, 1), new Vector2(-1, 1), new Vector2(1, -1), new Vector2(-1, -1) };
            for (int a = 0; a < 4; a++)
            {
                // The diagonals are normalized, so each propeller sits 0.7 m out at 45 degrees;
                // the arm box sits 60% of the way out and, with |x| and |z| both about 0.707,
                // measures about 0.74 by 0.74 m in plan.
                Vector3 dir = new Vector3(arms[a].x, 0f, arms[a].y).normalized;
                Vector3 armPos = dir * 0.7f;
                DorrilixMeshUtility.CreateBox(drone.transform, "Arm_" + a, armPos * 0.6f,
                    new Vector3(0.1f, 0.08f, 0.1f) + new Vector3(Mathf.Abs(dir.x), 0, Mathf.Abs(dir.z)) * 0.9f, m.drone);

                GameObject prop = new GameObject("Prop_" + a);
                prop.transform.SetParent(drone.transform, false);
                prop.transform.localPosition = armPos + Vector3.up * 0.12f;
                DorrilixSpinner spin = prop.AddComponent<DorrilixSpinner>();
                spin.degreesPerSecond = 2400f;
                DorrilixMeshUtility.CreateBox(prop.transform, "BladeA", Vector3.zero, new Vector3(0.7f, 0.03f, 0.08f), m.dark);
                DorrilixMeshUtility.CreateBox(prop.transform, "BladeB", Vector3.zero, new Vector3(0.08f, 0.03f, 0.7f), m.dark);
            }

            DorrilixMeshUtility.CreateBox(drone.transform, "LED", new Vector3(0, 0.16f, 0), new Vector3(0.12f, 0.06f, 0.12f), m.navGreen);
        }

        /// <summary>
        /// Builds a canopy, four suspension lines and a jumper; DorrilixDescendSway gets a ground
        /// height 3 m above groundY plus a random descent speed and sway radius.
        /// </summary>
        private static void BuildParachutist(Transform parent, Vector3 pos, float groundY, Material canopyMat, AeroMats m, int number)
        {
            GameObject chute = new GameObject("Parachutist_" + number.ToString("00"));
            chute.transform.SetParent(parent, false);
            chute.transform.position = pos;

            chute.AddComponent<DorrilixKeepDynamic>();
            DorrilixDescendSway sway = chute.AddComponent<DorrilixDescendSway>();
            sway.groundY = groundY + 3f;
            sway.descendSpeed = Random.Range(1.8f, 2.8f);
            sway.swayRadius = Random.Range(6f, 12f);

            GameObject canopy = DorrilixMeshUtility.CreateLowPolySphere(chute.transform, "Canopy", new Vector3(0, 6f, 0), new Vector3(7f, 3.4f, 7f), canopyMat);
            DorrilixMeshUtility.CreateBox(canopy.transform, "Seam", Vector3.zero, new Vector3(0.05f, 0.05f, 2f), m.dark);

            for (int s = 0; s < 4; s++)
            {
                // Lines attach every 90 degrees on a 2.6 m circle at height 5.4; each box is
                // centred halfway out at y = 3 and rotated so its long axis points from 0.6 m up
                // toward its attachment. Example: s = 0 gives attach (2.6, 5.4, 0) and direction
                // (2.6, 4.8, 0) normalized.
                float a = s / 4f * Mathf.PI * 2f;
                Vector3 attach = new Vector3(Mathf.Cos(a) * 2.6f, 5.4f, Mathf.Sin(a) * 2.6f);
                DorrilixMeshUtility.CreateBox(chute.transform, "Line_" + s, new Vector3(attach.x * 0.5f, 3f, attach.z * 0.5f),
                    new Vector3(0.04f, 5.6f, 0.04f), m.dark, Quaternion.FromToRotation(Vector3.up, (attach - new Vector3(0, 0.6f, 0)).normalized));
            }

            DorrilixMeshUtility.CreateBox(chute.transform, "Torso", new Vector3(0, 0.6f, 0f), new Vector3(0.5f, 0.8f, 0.35f), m.dark);
            DorrilixMeshUtility.CreateLowPolySphere(chute.transform, "Helmet", new Vector3(0, 1.15f, 0), new Vector3(0.35f, 0.35f, 0.35f), m.metal);
            DorrilixMeshUtility.CreateBox(chute.transform, "LegL", new Vector3(-0.15f, 0f, 0.1f), new Vector3(0.15f, 0.7f, 0.15f), m.dark, Quaternion.Euler(20, 0, 0));
            DorrilixMeshUtility.CreateBox(chute.transform, "LegR", new Vector3(0.15f, 0f, 0.1f), new Vector3(0.15f, 0.7f, 0.15f), m.dark, Quaternion.Euler(20, 0, 0));
        }

        /// <summary>
        /// Returns the mean point position and, through radius, the largest distance from it
        /// measured in the horizontal plane only; an empty path gives the origin and a radius of 0.
        /// </summary>
        private static Vector3 Centroid(List<DorrilixTrackPathPoint> path, out float radius)
        {
            Vector3 sum = Vector3.zero;
            foreach (DorrilixTrackPathPoint p in path) sum += p.position;
            Vector3 c = path.Count > 0 ? sum / path.Count : Vector3.zero;
            radius = 0f;
            foreach (DorrilixTrackPathPoint p in path)
            {
                float d = Vector3.Distance(new Vector3(p.position.x, 0, p.position.z), new Vector3(c.x, 0, c.z));
                if (d > radius) radius = d;
            }
            return c;
        }

        /// <summary>
        /// Bundles the materials created in Build so each builder takes a single argument.
        /// </summary>
        private struct AeroMats
        {
            public Material heli, drone, blimp, metal, dark, glass, canopy, canopyB, navRed, navGreen;
        }
    }
}
