/*
 * Parks up to four service vehicles beside the track: an ambulance, a medical car, a recovery
 * truck and a safety car, each assembled from boxes and cylinders under a ServiceVehicles holder.
 * Ten materials are created once per call in a Mats bundle and shared by every vehicle. Spots come
 * from heavy-turn points first and straight points second, and vehicles are handed out in a fixed
 * order along that list, so the number of spots decides which kinds appear. BuildVehicle names the
 * root and dispatches on the kind to a car, van or truck builder, each of which adds its own light
 * bar and wheels.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixServiceVehicleGenerator
    {
        /// <summary>
        /// Bundles the materials so the shape builders take one argument instead of ten; being a
        /// struct, each call receives a copy of the references.
        /// </summary>
        private struct Mats
        {
            public Material white, safety, medical, truck, dark, tyre, glass, redLamp, blueLamp, stripe;
        }

        private enum Vehicle { Ambulance, SafetyCar, MedicalCar, RecoveryTruck }

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            // Does nothing when service vehicles are turned off in the settings.
            if (!ctx.Settings.generateServiceVehicles) return;
            Transform parent = ctx.GetGroup("12_FormulaProps");
            GameObject holder = new GameObject("ServiceVehicles");
            holder.transform.SetParent(parent, false);

            var mats = new Mats
            {
                white = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_White", new Color(0.92f, 0.92f, 0.93f), 0.4f),
                safety = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Safety", new Color(0.9f, 0.85f, 0.15f), 0.55f, 0.1f),
                medical = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Medical", new Color(0.85f, 0.15f, 0.15f), 0.5f),
                truck = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Truck", new Color(0.9f, 0.5f, 0.1f), 0.4f),
                dark = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Dark", new Color(0.09f, 0.09f, 0.1f), 0.4f),
                tyre = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Tyre", new Color(0.05f, 0.05f, 0.05f), 0.2f),
                glass = DorrilixMaterialFactory.CreateTransparent("Dorrilix_SV_Glass", new Color(0.35f, 0.5f, 0.62f, 0.5f), 0.85f),
                redLamp = DorrilixMaterialFactory.CreateEmissive("Dorrilix_SV_RedLamp", new Color(1f, 0.1f, 0.1f), 3f),
                blueLamp = DorrilixMaterialFactory.CreateEmissive("Dorrilix_SV_BlueLamp", new Color(0.2f, 0.35f, 1f), 3f),
                stripe = DorrilixMaterialFactory.CreateLit("Dorrilix_SV_Stripe", new Color(0.15f, 0.5f, 0.9f), 0.4f)
            };

            var spots = new List<DorrilixTrackPathPoint>();
            // Asks for three spread-out heavy-turn points, then three straight points, appended in
            // that order.
            foreach (int i in DorrilixPlacementUtility.PickSpread(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.HeavyTurn), 3)) spots.Add(ctx.Path[i]);
            foreach (int i in DorrilixPlacementUtility.PickSpread(DorrilixPlacementUtility.CollectIndices(ctx.Path, DorrilixSegmentType.Straight), 3)) spots.Add(ctx.Path[i]);
            // With no spots, the empty holder is destroyed so no bare group is left behind.
            if (spots.Count == 0) { Object.DestroyImmediate(holder); return; }

            // Kinds are assigned by spot position. With two heavy-turn spots and three straight
            // spots, the ambulance and medical car go to the turns, the recovery truck and safety
            // car go to the first two straights, and the last straight stays empty.
            var kinds = new[] { Vehicle.Ambulance, Vehicle.MedicalCar, Vehicle.RecoveryTruck, Vehicle.SafetyCar };
            // The loop stops at whichever is shorter, the spot list or the four kinds.
            for (int s = 0; s < spots.Count && s < kinds.Length; s++)
            {
                DorrilixTrackPathPoint p = spots[s];
                // Each vehicle stands on the left of the track, 7 m beyond the road edge.
                Vector3 pos = p.position - p.Right * (p.width * 0.5f + 7f);
                // Yawed 18 degrees off the track direction, so vehicles sit at an angle instead of
                // parallel to the road.
                Quaternion rot = Quaternion.LookRotation(p.forward, Vector3.up) * Quaternion.Euler(0f, 18f, 0f);
                BuildVehicle(holder.transform, kinds[s], pos, rot, mats, s + 1);
            }
        }

        private static void BuildVehicle(Transform parent, Vehicle kind, Vector3 pos, Quaternion rot, Mats m, int number)
        {
            // Names look like Ambulance_01, using the vehicle's slot number from Build.
            GameObject go = new GameObject($"{kind.ToString()}_{number.ToString("00")}");
            go.transform.SetParent(parent, false);
            go.transform.SetPositionAndRotation(pos, rot);
            switch (kind)
            {
                // The ambulance gets the white van body with the blue stripe; the medical and
                // safety cars share the car shape and differ only in body colour.
                case Vehicle.Ambulance: BuildBoxyVan(go.transform, m.white, m.dark, m.tyre, m.glass, m.stripe, m); break;
                case Vehicle.MedicalCar: BuildCar(go.transform, m.medical, m.dark, m.tyre, m.glass, m); break;
                case Vehicle.SafetyCar: BuildCar(go.transform, m.safety, m.dark, m.tyre, m.glass, m); break;
                case Vehicle.RecoveryTruck: BuildTruck(go.transform, m.truck, m.dark, m.tyre, m.glass, m); break;
            }
        }

        private static void BuildCar(Transform root, Material body, Material dark, Material tyre, Material glass, Mats m)
        {
            // The body spans 0.25 to 0.85 m high, and the cabin sits on top, shifted 0.2 m back.
            // Both glass panes are tilted 28 degrees, the windshield one way and the rear glass
            // the other.
            DorrilixMeshUtility.CreateBox(root, "Body", new Vector3(0f, 0.55f, 0f), new Vector3(1.8f, 0.6f, 4.3f), body);
            DorrilixMeshUtility.CreateBox(root, "Cabin", new Vector3(0f, 1.05f, -0.2f), new Vector3(1.65f, 0.55f, 2.1f), body);
            DorrilixMeshUtility.CreateBox(root, "Windshield", new Vector3(0f, 1.05f, 0.95f), new Vector3(1.5f, 0.5f, 0.1f), glass, Quaternion.Euler(28f, 0f, 0f));
            DorrilixMeshUtility.CreateBox(root, "RearGlass", new Vector3(0f, 1.05f, -1.3f), new Vector3(1.5f, 0.5f, 0.1f), glass, Quaternion.Euler(-28f, 0f, 0f));
            // The light bar sits on the cabin roof; wheels go 0.85 m either side and 1.45 m ahead
            // of and behind the centre.
            LightBar(root, new Vector3(0f, 1.4f, -0.2f), 1.2f, m);
            Wheels(root, 0.85f, 1.45f, tyre);
        }

        private static void BuildBoxyVan(Transform root, Material body, Material dark, Material tyre, Material glass, Material stripe, Mats m)
        {
            DorrilixMeshUtility.CreateBox(root, "Cab", new Vector3(0f, 0.85f, 1.6f), new Vector3(1.9f, 1.3f, 1.4f), body);
            DorrilixMeshUtility.CreateBox(root, "Box", new Vector3(0f, 1.15f, -0.7f), new Vector3(2.0f, 1.9f, 3.0f), body);
            DorrilixMeshUtility.CreateBox(root, "Windshield", new Vector3(0f, 1.2f, 2.35f), new Vector3(1.7f, 0.7f, 0.1f), glass, Quaternion.Euler(18f, 0f, 0f));
            // The stripe is 2 cm larger than the box in width and length, so it shows just outside
            // the box faces instead of sharing them.
            DorrilixMeshUtility.CreateBox(root, "Stripe", new Vector3(0f, 0.9f, -0.7f), new Vector3(2.02f, 0.35f, 3.02f), stripe);
            LightBar(root, new Vector3(0f, 1.9f, 1.6f), 1.4f, m);
            Wheels(root, 0.95f, 1.7f, tyre);
        }

        private static void BuildTruck(Transform root, Material body, Material dark, Material tyre, Material glass, Mats m)
        {
            DorrilixMeshUtility.CreateBox(root, "Cab", new Vector3(0f, 1.05f, 2.0f), new Vector3(2.1f, 1.7f, 1.8f), body);
            DorrilixMeshUtility.CreateBox(root, "Windshield", new Vector3(0f, 1.3f, 2.9f), new Vector3(1.9f, 0.8f, 0.1f), glass, Quaternion.Euler(16f, 0f, 0f));
            DorrilixMeshUtility.CreateBox(root, "Flatbed", new Vector3(0f, 0.85f, -1.2f), new Vector3(2.3f, 0.4f, 4.0f), dark);
            DorrilixMeshUtility.CreateBox(root, "CraneBase", new Vector3(0f, 1.3f, -2.6f), new Vector3(0.5f, 1.2f, 0.5f), dark);
            DorrilixMeshUtility.CreateBox(root, "CraneArm", new Vector3(0f, 2.2f, -1.2f), new Vector3(0.35f, 0.35f, 3.4f), dark, Quaternion.Euler(28f, 0f, 0f));
            // The hook reuses the tyre material rather than one of the bundle's darker body
            // materials.
            DorrilixMeshUtility.CreateBox(root, "Hook", new Vector3(0f, 2.4f, 0.4f), new Vector3(0.15f, 0.6f, 0.15f), m.tyre);
            LightBar(root, new Vector3(0f, 1.95f, 2.0f), 1.6f, m);
            Wheels(root, 1.05f, 2.0f, tyre, sixWheel: true);
        }

        private static void LightBar(Transform root, Vector3 local, float width, Mats m)
        {
            GameObject bar = new GameObject("LightBar");
            bar.transform.SetParent(root, false);
            bar.transform.localPosition = local;
            // Blue and red halves are each 45 percent of the bar width and centred a quarter width
            // either side, leaving a small gap. At 1.2 m, each half is 0.54 m wide and they sit
            // 0.06 m apart.
            DorrilixMeshUtility.CreateBox(bar.transform, "Blue", new Vector3(-width * 0.25f, 0f, 0f), new Vector3(width * 0.45f, 0.18f, 0.4f), m.blueLamp);
            DorrilixMeshUtility.CreateBox(bar.transform, "Red", new Vector3(width * 0.25f, 0f, 0f), new Vector3(width * 0.45f, 0.18f, 0.4f), m.redLamp);
        }

        /// <summary>
        /// Four wheels sit at plus or minus halfWidth across and wheelBase along the vehicle, all
        /// at 0.35 m height. sixWheel adds a middle pair 0.9 m ahead of the rear axle, at z = -1.1
        /// m for the truck's 2.0 m value.
        /// </summary>
        private static void Wheels(Transform root, float halfWidth, float wheelBase, Material tyre, bool sixWheel = false)
        {
            AddWheel(root, "W_FL", new Vector3(-halfWidth, 0.35f, wheelBase), tyre);
            AddWheel(root, "W_FR", new Vector3(halfWidth, 0.35f, wheelBase), tyre);
            AddWheel(root, "W_RL", new Vector3(-halfWidth, 0.35f, -wheelBase), tyre);
            AddWheel(root, "W_RR", new Vector3(halfWidth, 0.35f, -wheelBase), tyre);
            if (sixWheel)
            {
                AddWheel(root, "W_ML", new Vector3(-halfWidth, 0.35f, -wheelBase + 0.9f), tyre);
                AddWheel(root, "W_MR", new Vector3(halfWidth, 0.35f, -wheelBase + 0.9f), tyre);
            }
        }

        private static void AddWheel(Transform root, string name, Vector3 local, Material tyre)
        {
            // Rotating 90 degrees about z lays the cylinder on its side so its axis runs across
            // the vehicle.
            DorrilixMeshUtility.CreateCylinder(root, name, local, new Vector3(0.7f, 0.16f, 0.7f), tyre, Quaternion.Euler(0f, 0f, 90f));
        }
    }
}
