/*
 * Builds tunnels over straight stretches of the path. Candidate starts are windows of 14 path
 * points that contain no turn segments. A spread subset of up to tunnelCount is chosen, and each
 * tunnel gets walls, a roof, light strips and a portal header at both ends. Realtime point lights
 * are shared out from one budget: each BuildTunnel receives what remains and returns how many
 * lights it used.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Tunnels built over straight runs of the track: box walls and roof with
    /// colliders, emissive ceiling strips and, within the light budget, point lights.
    /// </summary>
    public static class DorrilixTunnelGenerator
    {
        /// <summary>
        /// At the path's spacing of roughly 4 m, 14 points make a tunnel of about 56 m.
        /// </summary>
        private const int WindowPoints = 14; // how many path steps one tunnel spans
        private const float WallHeight = 6.5f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            if (!ctx.Settings.enableTunnels || ctx.Settings.tunnelCount <= 0) return;

            Transform root = ctx.GetGroup("07_Bridges"); // tunnels live with landmark structures
            GameObject host = new GameObject("Tunnels");
            host.transform.SetParent(root, false);

            List<int> candidates = FindStraightRuns(ctx.Path, WindowPoints);
            // No stretch qualifies, so the empty host is destroyed at once; DestroyImmediate also
            // works outside play mode.
            if (candidates.Count == 0)
            {
                Object.DestroyImmediate(host);
                return;
            }

            // Never asks for more tunnels than there are candidates.
            int count = Mathf.Min(ctx.Settings.tunnelCount, candidates.Count);
            List<int> chosen = DorrilixPlacementUtility.PickSpread(candidates, count);

            // Without a profile the budget is 8 lights.
            int lightBudget = ctx.Profile != null ? ctx.Profile.maxRealtimeLights : 8;
            int lightsUsed = 0;

            int tunnelNumber = 1;
            foreach (int start in chosen)
            {
                // Example with a budget of 8: the first tunnel places 5 lights (at points 1, 4, 7,
                // 10 and 13), the next receives 3, and any later tunnels get none.
                lightsUsed += BuildTunnel(ctx, lib, host.transform, start, tunnelNumber++, lightBudget - lightsUsed);
            }
        }

        private static List<int> FindStraightRuns(List<DorrilixTrackPathPoint> path, int window)
        {
            var runs = new List<int>();
            int n = path.Count;
            // Each start index is tested with a wrapping window; Straight, Hill and
            // StartFinishStraight points all count as straight here.
            for (int start = 0; start < n; start++)
            {
                bool allStraight = true;
                for (int k = 0; k < window; k++)
                {
                    var t = path[(start + k) % n].segmentType;
                    if (t == DorrilixSegmentType.HeavyTurn || t == DorrilixSegmentType.Chicane || t == DorrilixSegmentType.NormalTurn)
                    {
                        allStraight = false;
                        break;
                    }
                }
                // After a hit the scan jumps past the accepted window, so the next candidate
                // starts beyond it.
                if (allStraight) { runs.Add(start); start += window; }
            }
            return runs;
        }

        private static int BuildTunnel(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib, Transform parent, int start, int number, int lightBudget)
        {
            var path = ctx.Path;
            int n = path.Count;
            GameObject go = new GameObject($"Tunnel_{number:00}");
            go.transform.SetParent(parent, false);

            Material wallMat = lib.Concrete;
            // The roof and strip materials are requested from the factory for each tunnel built.
            Material roofMat = DorrilixMaterialFactory.CreateLit("Dorrilix_TunnelRoof", new Color(0.30f, 0.30f, 0.33f), 0.1f, 0f, true);
            Material stripMat = DorrilixMaterialFactory.CreateEmissive("Dorrilix_TunnelLight", new Color(1f, 0.95f, 0.80f), 2.0f);

            int lightsPlaced = 0;
            for (int i = 0; i < WindowPoints; i++)
            {
                DorrilixTrackPathPoint pt = path[(start + i) % n];
                // Walls stand 0.6 m outside the track edge; e.g. a 12 m track puts the wall
                // centres 6.6 m from the centreline.
                float half = pt.width * 0.5f + 0.6f;

                // Boxes follow the point's heading, so their 4.6 m depth runs along the track and
                // overlaps the next 4 m step by about 0.6 m.
                Quaternion rot = Quaternion.LookRotation(pt.forward, Vector3.up);

                DorrilixMeshUtility.CreateBox(go.transform, $"WallL_{i}", pt.position + pt.Right * -half + Vector3.up * (WallHeight * 0.5f), new Vector3(0.5f, WallHeight, 4.6f), wallMat, rot, collider: true);
                DorrilixMeshUtility.CreateBox(go.transform, $"WallR_{i}", pt.position + pt.Right * half + Vector3.up * (WallHeight * 0.5f), new Vector3(0.5f, WallHeight, 4.6f), wallMat, rot, collider: true);
                // The roof is the track width plus 2 m, so its half-width of width/2 + 1 covers
                // the walls' outer faces at width/2 + 0.85.
                DorrilixMeshUtility.CreateBox(go.transform, $"Roof_{i}", pt.position + Vector3.up * WallHeight, new Vector3(pt.width + 2f, 0.5f, 4.6f), roofMat, rot, collider: true);

                // Every third point, starting at 1, gets a strip, which gives 5 per tunnel.
                if (i % 3 == 1)
                {
                    // Ceiling light strip and, within budget, a point light.
                    DorrilixMeshUtility.CreateBox(go.transform, $"LightStrip_{i}", pt.position + Vector3.up * (WallHeight - 0.4f), new Vector3(1.5f, 0.1f, 0.6f), stripMat, rot, collider: false);
                    if (lightsPlaced < lightBudget)
                    {
                        GameObject lightGo = new GameObject($"Light_{i}");
                        lightGo.transform.SetParent(go.transform, false);
                        // The world position is set after parenting, so it is not offset by the
                        // tunnel object's transform.
                        lightGo.transform.position = pt.position + Vector3.up * (WallHeight - 0.6f);
                        Light light = lightGo.AddComponent<Light>();
                        light.type = LightType.Point;
                        light.range = 14f;
                        light.intensity = 1.6f;
                        light.color = new Color(1f, 0.95f, 0.85f);
                        light.shadows = LightShadows.None;
                        lightsPlaced++;
                    }
                }
            }

            // Tunnel frame (headers) for a proper portal look at both ends.
            BuildFrame(go.transform, path[start % n], "Entrance", roofMat);
            // The exit header sits at the point one past the last walled segment.
            BuildFrame(go.transform, path[(start + WindowPoints) % n], "Exit", roofMat);

            return lightsPlaced;
        }

        private static void BuildFrame(Transform parent, DorrilixTrackPathPoint pt, string name, Material mat)
        {
            Quaternion rot = Quaternion.LookRotation(pt.forward, Vector3.up);
            // The header is centred 0.6 m above wall height and is 1.2 m tall, so it rises from
            // roof height to 1.2 m above it. It is 2 m wider than the roof and has no collider.
            DorrilixMeshUtility.CreateBox(parent, $"{name}_Frame", pt.position + Vector3.up * (WallHeight + 0.6f), new Vector3(pt.width + 4f, 1.2f, 0.8f), mat, rot, collider: false);
        }
    }
}
