using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// One-call cinematic rain mood for level design: near-camera rain rig,
    /// distance rain curtain, wet road, road puddles, spray mist, and thunder
    /// flashes — all built from our own mesh / material / particle generators
    /// (no external assets). Mobile target drops the distant curtain, uses
    /// linear fog and builds fewer puddles and less mist.
    /// </summary>
    public static class DorrilixRainMoodPreset
    {
        public const string GroupName = "DorrilixRainMood";

        /// <summary>
        /// Rebuilds the whole group on every call and returns a one-line summary of what was built;
        /// a null profile falls back to the default profile, so "Mobile" only ever comes from an
        /// explicit profile.
        /// </summary>
        public static string Apply(Transform root, DorrilixOptimizationProfile profile, bool thunder = true)
        {
            if (root == null) return "No track root.";
            profile ??= DorrilixOptimizationProfile.CreateDefault();
            var mobile = profile.target == DorrilixOptimizationTarget.Mobile;

            // Any previous group of the same name is destroyed first, so calling Apply repeatedly
            // replaces the mood instead of stacking duplicate rigs, puddles and lightning
            // controllers.
            var existing = root.Find(GroupName);
            if (existing != null) UnityEngine.Object.DestroyImmediate(existing.gameObject);
            Transform group = new GameObject(GroupName).transform;
            group.SetParent(root, false);

            var built = new List<string>();

            // Fog: moody distance haze (linear with a short range on mobile).
            RenderSettings.fog = true;
            RenderSettings.fogColor = new Color(0.12f, 0.13f, 0.16f);
            // Mobile uses linear fog with start and end distances, while desktop uses
            // exponential-squared fog, which reads density and ignores the distances.
            RenderSettings.fogMode = mobile ? FogMode.Linear : FogMode.ExponentialSquared;
            if (mobile) { RenderSettings.fogStartDistance = 10f; RenderSettings.fogEndDistance = 160f; }
            else RenderSettings.fogDensity = 0.012f;

            // Rain rig near camera (own particle layers; moves with camera).
            var rain = DorrilixRainEffectGenerator.Create(group, DorrilixWeatherType.HeavyRain, profile);
            if (rain != null)
            {
                rain.name = "NearCameraRain";
                // The rig is lifted 22 units above whatever the follow component tracks, so the
                // rain box spawns overhead and falls through the view.
                rain.AddComponent<DorrilixCameraFollowEffect>().heightOffset = 22f;
                built.Add("near rain");
            }

            // Distant rain curtain — cheap emit-only particle plane (desktop/web only).
            if (!mobile) { BuildRainCurtain(group, root); built.Add("distant curtain"); }

            // Wet surfaces via the wet-road controller.
            var wet = root.GetComponentInChildren<DorrilixWetRoadController>(true);
            // An existing wet-road controller anywhere under the root is reused; one is only
            // created inside the group when none exists, so that one is removed with the group on
            // the next Apply.
            if (wet == null)
            {
                var c = new GameObject("DorrilixWetRoadController");
                c.transform.SetParent(group, false);
                wet = c.AddComponent<DorrilixWetRoadController>();
                wet.trackRoot = root;
            }
            wet.wet = true;
            wet.wetness = 0.95f;
            // Settings are pushed immediately instead of waiting for the controller's own update.
            wet.ApplyNow();
            built.Add("wet road");

            var pts = GetPath(root);
            // The summary reports this requested count even when BuildPuddles returns early on a
            // path of fewer than two points.
            var count = mobile ? 10 : 26;
            BuildPuddles(group, pts, count);
            built.Add(count + " puddles");
            // Mist needs at least two points, because a single point yields a zero radius and an
            // empty path would divide by zero when averaging.
            if (pts.Count > 1) { BuildSprayMist(group, pts, profile, mobile); built.Add("spray mist"); }

            if (thunder)
            {
                var lg = new GameObject("DorrilixLightningController");
                lg.transform.SetParent(group, false);
                // The object was just created, so this check never finds an existing controller;
                // no flash light or thunder source is assigned here.
                if (lg.GetComponent<DorrilixLightningController>() == null) lg.AddComponent<DorrilixLightningController>();
                built.Add("thunder flashes");
            }

            return "Rain mood applied • " + string.Join(", ", built) + (mobile ? " (mobile-reduced)." : ".");
        }

        /// <summary>Emit-only particle curtain high over the track: sparse long-lived
        /// billboards, far less expensive than ground-hugging rain while giving
        /// the horizon depth. Particles are simulated in world space.</summary>
        static void BuildRainCurtain(Transform parent, Transform root)
        {
            var go = new GameObject("DistantRainCurtain");
            go.transform.SetParent(parent, false);
            // Sits 30 units above the group, and the sphere shape is centred there, so billboards
            // fill a dome about 220 units around the track origin rather than around the camera.
            go.transform.localPosition = new Vector3(0f, 30f, 0f);
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = 3f;
            main.startSpeed = 6f;
            main.startSize = new ParticleSystem.MinMaxCurve(30f, 70f);
            main.startColor = new Color(0.55f, 0.6f, 0.7f, 0.12f);
            // 12 per second living 3 seconds keeps about 36 alive, well under the cap of 120.
            main.maxParticles = 120;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            emission.rateOverTime = 12f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Sphere;
            shape.radius = 220f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.renderMode = ParticleSystemRenderMode.Billboard;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        /// <summary>One shared material; puddle quads spread along the path with a random sideways offset.</summary>
        static void BuildPuddles(Transform parent, List<Vector3> path, int count)
        {
            // Tangents need a next point, so a path of fewer than two points builds nothing.
            if (path.Count < 2 || count <= 0) return;
            var mat = DorrilixMaterialFactory.CreateTransparent(
                "Dorrilix_Puddle", new Color(0.05f, 0.06f, 0.08f, 0.85f), 0.95f);
            var picks = DorrilixPlacementUtility.PickSpreadAll(path.Count, count);
            int n = 1;
            foreach (var idx in picks)
            {
                // The modulo wraps the last index to the first, treating the path as a closed
                // loop.
                var tangent = (path[(idx + 1) % path.Count] - path[idx]).normalized;
                var side = Vector3.Cross(Vector3.up, tangent).normalized; // road width direction
                // The offset is at most 4 units to either side, and the 0.06 lift keeps the quad
                // above the road surface and its rubber line.
                var pos = path[idx] + side * UnityEngine.Random.Range(-4f, 4f) + Vector3.up * 0.06f;
                var size = new Vector2(UnityEngine.Random.Range(1.5f, 4f), UnityEngine.Random.Range(1.5f, 4f));
                var rot = Quaternion.LookRotation(tangent, Vector3.up);
                var go = DorrilixMeshUtility.CreateQuad(parent, "Puddle_" + n++, pos, size, mat, rot);
                // The world position is set explicitly after creation, so the puddle sits at the
                // world-space path point whatever the parent's transform is.
                go.transform.position = pos;
            }
        }

        /// <summary>Cheap emit-only mist ring around the path; keeps overdraw modest.</summary>
        static void BuildSprayMist(Transform parent, List<Vector3> path, DorrilixOptimizationProfile profile, bool mobile)
        {
            // Single low-lying emitter centred on the path is cheaper than per-corner.
            var centre = Vector3.zero;
            foreach (var p in path) centre += p;
            // The centre is the plain mean of the path points, so dense stretches of the path pull
            // it toward themselves.
            centre /= path.Count;
            var go = new GameObject("RoadSprayMist");
            go.transform.SetParent(parent, false);
            // Only the XZ of the centre is used; the height is fixed at 0.6 world units, not taken
            // from the path.
            go.transform.position = new Vector3(centre.x, 0.6f, centre.z);
            var ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = 1.5f;
            main.startSpeed = 0.5f;
            main.startSize = new ParticleSystem.MinMaxCurve(1.5f, 4f);
            main.startColor = new Color(0.7f, 0.75f, 0.8f, 0.08f);
            main.maxParticles = mobile ? 40 : 140;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            // For example, desktop with a multiplier of 0.5 gives 24 × 0.5 = 12 particles per
            // second.
            emission.rateOverTime = (mobile ? 8f : 24f) * (profile != null ? profile.particleMultiplier : 1f);
            float cx = centre.x, cz = centre.z;
            float radius = 0f;
            // The radius is the farthest horizontal distance of any path point from the centre, so
            // the donut ring reaches the outermost part of the track.
            foreach (var p in path) radius = Mathf.Max(radius, Vector3.Distance(new Vector3(p.x, 0f, p.z), new Vector3(cx, 0f, cz)));
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Donut;
            // Never below 20, so a very small track still gets a usable ring.
            shape.radius = Mathf.Max(20f, radius);
            shape.donutRadius = 6f;
            var r = go.GetComponent<ParticleSystemRenderer>();
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        /// <summary>
        /// Returns world-space centre points, or an empty list when no visualizer exists under the
        /// root, which makes puddles and mist be skipped.
        /// </summary>
        static List<Vector3> GetPath(Transform root)
        {
            var pts = new List<Vector3>();
            var visualizer = root.GetComponentInChildren<DorrilixTrackPathVisualizer>(true);
            if (visualizer != null)
                foreach (var p in visualizer.CentrePoints)
                    pts.Add(visualizer.transform.TransformPoint(p));
            return pts;
        }
    }
}
