/*
 * Rebuilds a night-lighting group under the track root. Any earlier group of the same name is
 * destroyed first. Global ambient settings are then darkened, and floodlight rigs are spread along
 * the centre line read from the path visualizer. Glow boxes are placed on generated pit, billboard
 * and bridge props, and the road's wet controller is switched on. Apply is the entry point; the
 * helpers only add children to the fresh group, and the value BuildFloodlight returns is what
 * Apply counts against the light budget.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Dorrilix.TrackStudio.Runtime
{
    // Lightweight night lighting: a flat dark ambient, a warm/cool tone and a limited
    // number of real (spotlight) floodlights placed along the track. The realtime-light
    // count is capped by the performance profile, so the effect stays cheap.
    public static class DorrilixNightLightingPreset
    {
        /// <summary>
        /// The same name is used to find and delete the previous group, so calling Apply again
        /// replaces the lighting rather than stacking a second copy.
        /// </summary>
        public const string GroupName = "DorrilixNightLighting";

        /// <summary>
        /// Reports problems and results as a status string instead of throwing; a null profile
        /// falls back to the Balanced default, whose maxRealtimeLights sets how many real Light
        /// components may be created.
        /// </summary>
        public static string Apply(Transform root, DorrilixOptimizationProfile profile, bool warm = true)
        {
            if (root == null) return "No track root.";
            profile = profile ?? DorrilixOptimizationProfile.CreateDefault(DorrilixOptimizationTarget.Balanced);

            var existing = root.Find(GroupName);
            // DestroyImmediate removes the old group at once, so it is gone before the new group
            // with the same name is added.
            if (existing != null) Object.DestroyImmediate(existing.gameObject);
            var group = new GameObject(GroupName).transform;
            group.SetParent(root, false);

            // One tint colours the lamp heads, the cone graphic (at 6% alpha) and every real
            // spotlight.
            Color tint = warm ? new Color(1f, 0.92f, 0.78f) : new Color(0.78f, 0.88f, 1f);
            var dark = DorrilixMaterialFactory.CreateLit("Dorrilix_NL_Pole", new Color(0.15f, 0.15f, 0.17f), 0.5f, 0.6f, true);
            var glow = DorrilixMaterialFactory.CreateEmissive("Dorrilix_NL_Head", tint, 4f);
            var cone = DorrilixMaterialFactory.CreateTransparent("Dorrilix_NL_Cone", new Color(tint.r, tint.g, tint.b, 0.06f), 0.2f);

            // These are global RenderSettings rather than children of the group, so deleting the
            // group does not restore the previous ambient.
            RenderSettings.ambientMode = AmbientMode.Flat;
            RenderSettings.ambientLight = new Color(0.05f, 0.06f, 0.09f);
            RenderSettings.ambientIntensity = 0.35f;

            var path = GetPath(root);
            int drawableLights = profile.maxRealtimeLights;
            int realPlaced = 0;
            if (path.Count > 1)
            {
                // Roughly one floodlight position per six path points, kept between 6 and 40: 120
                // points give 20, 24 points give 4 raised to 6, and 600 points give 100 capped at
                // 40.
                int count = Mathf.Clamp(path.Count / 6, 6, 40);  // floodlight POSITIONS for the whole track
                var idxs = DorrilixPlacementUtility.PickSpreadAll(path.Count, count, 0);
                for (int i = 0; i < idxs.Count; i++)
                {
                    int n = idxs[i];
                    var p = path[n];
                    // The next index wraps to 0, so the path is treated as a closed loop; right is
                    // the horizontal perpendicular used to push the pole off the road.
                    var fwd = (path[(n + 1) % path.Count] - p).normalized;
                    var right = Vector3.Cross(Vector3.up, fwd).normalized;
                    // Consecutive picks alternate sides, 12 m left or right of the centre line,
                    // and each lamp aims 0.5 m above its path point.
                    bool side = (i % 2 == 0);
                    var basePos = p + right * (side ? 12f : -12f);
                    // Real lights go to floodlights in pick order until the budget runs out; with
                    // a budget of 8 and 20 positions, the first 8 get a Light and the other 12 are
                    // geometry only.
                    bool makeReal = realPlaced < drawableLights;
                    if (BuildFloodlight(group, basePos, p + Vector3.up * 0.5f, dark, glow, cone, tint, makeReal)) realPlaced++;
                }
            }

            // Glow strips on pits / billboards / bridges — pure emissive geometry, no light cost.
            int glowStrips = 0;
            // Only pit strips are counted for the status message; billboard and bridge strips are
            // added without counting.
            foreach (var pb in FindByCategory(root, DorrilixReplacementCategory.PitBuildingPrefab))
            {
                AddGlowStrip(group, pb.transform.position + Vector3.up * 3f, glow);
                glowStrips++;
            }
            foreach (var bill in FindByCategory(root, DorrilixReplacementCategory.BillboardFramePrefab))
            {
                // Each billboard gets its own newly created emissive material, dimmer than the
                // shared head glow.
                AddGlowStrip(group, bill.transform.position, DorrilixMaterialFactory.CreateEmissive("Dorrilix_NL_BillboardGlow", tint, 2.5f));
            }
            foreach (var br in FindByCategory(root, DorrilixReplacementCategory.BridgePrefab))
                AddGlowStrip(group, br.transform.position + Vector3.up * 1f, glow);

            // Start / finish gantry light at the start line.
            if (path.Count > 0)
            {
                // The start/finish lamp stands 6 m above path[0] and aims back down at it; it is
                // only real if budget remains.
                BuildFloodlight(group, path[0] + Vector3.up * 6f, path[0], dark, glow, cone, tint, realPlaced < drawableLights);
                // Min keeps the reported count at the budget: with budget 8 and 5 placed the count
                // becomes 6, and with 8 placed it stays at 8.
                realPlaced = Mathf.Min(realPlaced + 1, drawableLights);
            }

            // Wet the road so the reflections read at night.
            var wet = root.GetComponentInChildren<DorrilixWetRoadController>(true);
            // An existing controller anywhere under the root, even an inactive one, is reused; a
            // new one is created inside the group, so it is removed with the group on the next
            // Apply.
            if (wet == null)
            {
                var wc = new GameObject("DorrilixWetRoadController");
                wc.transform.SetParent(group, false);
                wet = wc.AddComponent<DorrilixWetRoadController>();
                wet.trackRoot = root;
            }
            wet.wet = true;
            // Wetness is raised to at least 0.5 but never lowered.
            wet.wetness = Mathf.Max(wet.wetness, 0.5f);
            wet.ApplyNow();

            return $"Night lighting applied • {realPlaced} realtime lights (budget {drawableLights}) • {glowStrips} pit glow • {(warm ? "warm" : "cool")} tone.";
        }

        /// <summary>
        /// Builds a pole, a head box 10 m up and a translucent cone under a new Floodlight at
        /// basePos, all aimed from the head toward aimAt; returns true only when a spot Light is
        /// added.
        /// </summary>
        static bool BuildFloodlight(Transform parent, Vector3 basePos, Vector3 aimAt,
            Material poleMat, Material headMat, Material coneMat, Color color, bool realLight)
        {
            var go = new GameObject("Floodlight");
            go.transform.SetParent(parent, false);
            go.transform.position = basePos;
            DorrilixMeshUtility.CreateCylinder(go.transform, "Pole", new Vector3(0, 5f, 0), new Vector3(0.25f, 5f, 0.25f), poleMat);
            var head = DorrilixMeshUtility.CreateBox(go.transform, "Head", new Vector3(0, 10f, 0), new Vector3(2.5f, 0.6f, 1.2f), headMat);
            // The head's world position is used, so the aim includes any transform on the parents.
            var origin = head.transform.position;
            var dir = (aimAt - origin).normalized;
            // Visible cone graphic
            var cg = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
            cg.name = "LightCone"; cg.transform.SetParent(go.transform, false);
            DorrilixMeshUtility.RemoveCollider(cg); DorrilixMeshUtility.ApplyMaterial(cg, coneMat);
            cg.transform.position = origin + dir * 6f;
            // The cylinder's long axis is local Y; LookRotation points Z along dir and the 90° X
            // turn lays that axis along dir. Scaled to 12 m long and centred 6 m out, it spans
            // from the head outward.
            cg.transform.rotation = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.Euler(90f, 0, 0);
            cg.transform.localScale = new Vector3(4f, 6f, 4f);
            if (realLight)
            {
                var lightGo = new GameObject("SpotLight");
                lightGo.transform.SetParent(go.transform, false);
                lightGo.transform.position = origin;
                lightGo.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
                var l = lightGo.AddComponent<Light>();
                l.type = LightType.Spot;
                l.range = 35f;
                l.spotAngle = 70f;
                l.intensity = 6f;
                l.color = color;
                l.shadows = LightShadows.None;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Setting the world position again puts the strip at pos, however CreateBox treats the
        /// value under the group's transform.
        /// </summary>
        static void AddGlowStrip(Transform parent, Vector3 pos, Material glowMat)
        {
            var g = DorrilixMeshUtility.CreateBox(parent, "Glow", pos, new Vector3(2.5f, 0.4f, 0.2f), glowMat);
            g.transform.position = pos;
        }

        /// <summary>
        /// Returns the world-space centre line of the first path visualizer under the root,
        /// inactive ones included; the list is empty when there is none, and Apply then places no
        /// floodlights along the track.
        /// </summary>
        static List<Vector3> GetPath(Transform root)
        {
            var list = new List<Vector3>();
            var viz = root.GetComponentInChildren<DorrilixTrackPathVisualizer>(true);
            if (viz != null)
                foreach (var w in viz.CentrePoints)
                    list.Add(viz.transform.TransformPoint(w));
            return list;
        }

        /// <summary>
        /// Scans every generated prop under the root on each call and lazily yields those of the
        /// given category.
        /// </summary>
        static IEnumerable<DorrilixGeneratedProp> FindByCategory(Transform root, DorrilixReplacementCategory cat)
        {
            var all = root.GetComponentsInChildren<DorrilixGeneratedProp>(true);
            foreach (var p in all) if (p.category == cat) yield return p;
        }
    }
}
