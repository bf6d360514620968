/*
 * Surrounds a generated track with water: ponds and an optional lake ringed by shore meshes, a
 * sine-wound river with a bridge, waterfalls dropping from the track's upper sections into pools,
 * and reflection probes. Build takes the path and settings from the context, derives a centre and
 * horizontal radius, and runs each stage under one "Water" object. The lake, river and waterfall
 * pools add their centres to a shared list, which the probe stage reads last. Every animated
 * surface gets DorrilixKeepDynamic plus a DorrilixWaterSurface wired to its own renderer.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Organic water systems that surround the map: ellipsoid ponds/lakes of varying scale, a winding river with a bridge, waterfalls
    /// that descend from the track's height, animated water surfaces (<see cref="DorrilixWaterSurface"/>, via
    /// <see cref="DorrilixKeepDynamic"/> so they're never batched away) and reflection probes.
    /// </summary>
    public static class DorrilixWaterFeatureGenerator
    {
        /// <summary>
        /// Reference height. Bridge piers and waterfall bottoms stand on it, and the water and
        /// shore planes are offset below it.
        /// </summary>
        const float WaterSurfaceY = -0.05f;

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var s = ctx.Settings;
            if (s == null || !s.generateWater) return;
            var path = ctx.Path;
            // Nothing is built unless water is enabled and the path has at least 8 points.
            if (path == null || path.Count < 8) return;

            // The centre is the mean path position, its y included. The radius is the farthest
            // horizontal distance of any path point from that centre. Every placement ring below
            // is measured from these two values.
            Vector3 centre = Centroid(path, out float radius);
            // Water sits 0.06 below the surface constant and the shore 0.01 below the water, so the shore
            // ring (drawn wider) shows as a muddy band around the water edge.
            float waterY = WaterSurfaceY - 0.06f;                         // calmer, slightly lowered water plane
            // With WaterSurfaceY at -0.05, the water lies at -0.11 and the shore at -0.12.
            float shoreY = waterY - 0.01f;
            var tint = WaterTint(s.environment);
            var waterTex = DorrilixProceduralTextureFactory.Water(tint);
            var water = DorrilixMaterialFactory.CreateWater("Dorrilix_Water", tint, waterTex, 3f, 0.92f);
            var shoreMat = ShoreMaterial(lib, s.environment);
            var foamMat = DorrilixMaterialFactory.CreateLit("Dorrilix_WaterFoam", new Color(0.92f, 0.96f, 0.98f), 0.35f, 0f, gpuInstancing: true);

            Transform env = ctx.GetGroup("20_Environment");
            var root = new GameObject("Water");
            root.transform.SetParent(env, false);

            // Holds the lake, river and waterfall pool centres only; ponds are never added, so no
            // detail probe targets them.
            var bodyCentres = new List<Vector3>();

            // ---------- ponds & lakes ----------
            int pondCount = Mathf.Clamp(s.pondCount, 0, 16);
            // i advances only when a pond is placed, while tries advances on every attempt. The
            // cap is pondCount*12+12, e.g. 60 attempts for 4 ponds, so a crowded map can end with
            // fewer ponds than requested.
            for (int i = 0, tries = 0; i < pondCount && tries < pondCount * 12 + 12; tries++)
            {
                float a = ctx.RandomRange(0f, Mathf.PI * 2f);
                // The ring runs from 35% of the track radius out to 190 beyond it; radius 100
                // gives 35 to 290.
                float rr = ctx.RandomRange(radius * 0.35f, radius + 190f);
                Vector3 pos = centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr;
                float size = ctx.RandomRange(10f, 34f);
                // Rejects a spot whose horizontal distance to the nearest path point is below 60%
                // of size plus 14, e.g. 26 for size 20.
                if (DistanceToPath(path, pos) < size * 0.6f + 14f) continue;
                CreatePond(ctx, root.transform, "Pond_" + (i + 1).ToString("00"), pos, size, waterY, shoreY, water, shoreMat);
                i++;
            }
            // The 70% roll happens only when ponds are requested, because && stops at pondCount 0.
            if (pondCount > 0 && ctx.RandomChance(0.7f))   // a lake further out
            {
                // At most 12 attempts. The first spot that fits becomes the lake and ends the
                // loop; if none fits, there is no lake.
                for (int i = 0; i < 12; i++)
                {
                    float a = ctx.RandomRange(0f, Mathf.PI * 2f);
                    float rr = ctx.RandomRange(radius * 0.6f, radius + 150f);
                    Vector3 pos = centre + new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a)) * rr;
                    float size = ctx.RandomRange(46f, 82f);
                    // Wider clearance than for ponds: a lake of size 60 needs 58 of room from the
                    // path.
                    if (DistanceToPath(path, pos) < size * 0.6f + 22f) continue;
                    CreatePond(ctx, root.transform, "Lake", pos, size, waterY, shoreY, water, shoreMat);
                    bodyCentres.Add(new Vector3(pos.x, waterY, pos.z));
                    break;
                }
            }

            // ---------- river ----------
            if (s.generateRiver)
            {
                List<Vector3> riverCentre = CreateRiver(ctx, root.transform, centre, radius, waterY, water, out float halfWidth);
                // The middle sample of the centre line stands for the river in the probe list and
                // anchors the bridge.
                if (riverCentre != null && riverCentre.Count > 4)
                {
                    bodyCentres.Add(riverCentre[riverCentre.Count / 2]);
                    if (s.generateRiverBridge) CreateRiverBridge(ctx, root.transform, riverCentre, halfWidth, lib);
                }
            }

            // ---------- waterfalls (descend off the track's own height) ----------
            if (s.generateWaterfalls)
                BuildWaterfalls(ctx, root.transform, lib, waterY, shoreY, water, foamMat, shoreMat, bodyCentres);

            // ---------- reflection probes near the big bodies ----------
            if (s.waterReflectionProbes && s.optimizationTarget != DorrilixOptimizationTarget.Mobile && bodyCentres.Count > 0)
                AddReflectionProbes(root.transform, bodyCentres, centre, radius);

            // Removes the Water root when no stage produced a child, e.g. no ponds, no lake and
            // every other feature switched off.
            if (root.transform.childCount == 0) Object.DestroyImmediate(root);
        }

        // ===================================================================== ponds

        static void CreatePond(DorrilixGenerationContext ctx, Transform parent, string name, Vector3 pos, float size, float waterY, float shoreY, Material waterMat, Material shoreMat)
        {
            // The pond root stands at height 0 with a random yaw. Its meshes carry the water and
            // shore heights in their vertices.
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = new Vector3(pos.x, 0f, pos.z);
            go.transform.rotation = Quaternion.Euler(0f, ctx.RandomRange(0f, 360f), 0f);

            // Organic blob: a shared multi-lobed outline (irregular radius per vertex), keeping the pond clearly ~size wide.
            int lobes = ctx.RandomRange(9, 14);
            var radii = new float[lobes];
            // The shore and the water use the same radii array, so they share one outline and the
            // shore shows as an even band 16% wider. size serves as BuildBlobMesh's base radius.
            for (int k = 0; k < lobes; k++) radii[k] = ctx.RandomRange(0.82f, 1.14f);

            // Muddy shore ring.
            var shoreMesh = BuildBlobMesh(radii, size * 1.16f, shoreY);
            var shore = new GameObject("Shore");
            shore.transform.SetParent(go.transform, false);
            shore.AddComponent<MeshFilter>().sharedMesh = shoreMesh;
            // The shore gets no DorrilixKeepDynamic, so MarkStatic treats it as plain rendered
            // geometry and can mark it static.
            shore.AddComponent<MeshRenderer>().sharedMaterial = shoreMat;

            // The water surface (animated).
            var waterMesh = BuildBlobMesh(radii, size, waterY);
            var surface = new GameObject("Surface");
            surface.transform.SetParent(go.transform, false);
            surface.AddComponent<MeshFilter>().sharedMesh = waterMesh;
            var mr = surface.AddComponent<MeshRenderer>();
            mr.sharedMaterial = waterMat;
            // Animated surfaces must keep their own renderer; the batching pass stops at
            // DorrilixKeepDynamic and leaves the whole subtree dynamic.
            surface.AddComponent<DorrilixKeepDynamic>();                       // never baked away by the combiner
            var ws = surface.AddComponent<DorrilixWaterSurface>();
            ws.targetRenderer = mr;
            ws.flow = new Vector2(ctx.RandomRange(-0.008f, 0.008f), ctx.RandomRange(-0.01f, 0.01f));
        }

        // ===================================================================== river

        static List<Vector3> CreateRiver(DorrilixGenerationContext ctx, Transform parent, Vector3 centre, float radius, float waterY, Material waterMat, out float halfWidth)
        {
            // dir is a random horizontal heading and perp its horizontal perpendicular. d chooses
            // which side of the centre the river passes.
            float a = ctx.RandomRange(0f, Mathf.PI * 2f);
            Vector3 dir = new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
            Vector3 perp = new Vector3(-dir.z, 0f, dir.x);
            bool flip = ctx.RandomChance(0.5f);
            float d = flip ? 1f : -1f;

            float offset = radius + ctx.RandomRange(60f, 120f);             // pass well outside the track
            float amplitude = 26f;                                          // sinusoid amplitude, so the centre stays >= ~| offset - amp | from the track
            float startReach = radius + 230f;                               // beyond the outer extent (the track bulge sits well inward of this)
            // This is the half-length of the course, chosen so its ends lie about startReach from
            // the centre. For radius 100 and offset 180: sqrt(330² − 180²) ≈ 277.
            float along = Mathf.Sqrt(Mathf.Max(1f, startReach * startReach - offset * offset));
            halfWidth = 9f;

            // 26 steps produce 27 samples for each bank and for the centre line.
            int steps = 26;
            var centre2 = new List<Vector3>(steps + 1);
            var left = new List<Vector3>(steps + 1);
            var right = new List<Vector3>(steps + 1);
            float phase = ctx.RandomRange(0f, 6f);
            for (int k = 0; k <= steps; k++)
            {
                float t = (float)k / steps;
                float s = Mathf.Lerp(-along, along, t);
                // The lateral offset swings ±26 around offset over 1.5 sine periods. Because
                // offset is at least radius+60, the centre line stays at least radius+34 from the
                // centre.
                float lateral = (offset + Mathf.Sin(t * Mathf.PI * 3f + phase) * amplitude) * d;
                Vector3 c = centre + dir * s + perp * lateral;
                c.y = waterY;
                // The tangent leans toward perp by half the cosine of the same phase, so the banks
                // turn with the wiggle. rightV is the horizontal normal, and with halfWidth 9 each
                // bank sits 9 out, making the river 18 wide.
                Vector3 tangent = (dir + perp * (Mathf.Cos(t * Mathf.PI * 3f + phase) * 0.5f * d)).normalized;
                Vector3 rightV = Vector3.Cross(Vector3.up, tangent).normalized;
                left.Add(c - rightV * halfWidth);
                right.Add(c + rightV * halfWidth);
                centre2.Add(c);
            }
            var mesh = DorrilixMeshUtility.BuildRibbon(left, right, false, 10f, "Dorrilix_River");
            var river = new GameObject("River");
            river.transform.SetParent(parent, false);
            river.AddComponent<MeshFilter>().sharedMesh = mesh;
            var mr = river.AddComponent<MeshRenderer>();
            mr.sharedMaterial = waterMat;
            river.AddComponent<DorrilixKeepDynamic>();
            var ws = river.AddComponent<DorrilixWaterSurface>();
            ws.targetRenderer = mr;
            ws.flow = new Vector2(0f, 0.05f);
            // Returns the centre line at water height; the caller uses it for the bridge and for
            // probe placement.
            return centre2;
        }

        static void CreateRiverBridge(DorrilixGenerationContext ctx, Transform parent, List<Vector3> riverCentre, float riverHalfWidth, DorrilixMaterialLibrary lib)
        {
            // With 27 samples, the bridge goes at index 13.
            int midIdx = riverCentre.Count / 2;
            Vector3 mid = riverCentre[midIdx];
            Vector3 fwdRaw = riverCentre[Mathf.Min(midIdx + 1, riverCentre.Count - 1)] - mid;
            fwdRaw.y = 0f;
            // If the flattened step is near zero, world forward is used so the normalize below
            // always has a direction.
            if (fwdRaw.sqrMagnitude < 0.001f) fwdRaw = Vector3.forward;
            Vector3 fwd = fwdRaw.normalized;
            _ = Vector3.Cross(Vector3.up, fwd).normalized;

            float groundY = WaterSurfaceY;                                 // the piers stand on the water level
            // With halfWidth 9, the deck is 30 long, 6 beyond each bank.
            float length = riverHalfWidth * 2f + 12f;                       // spans well past both banks
            const float width = 5f;
            // Deck centre is at 2.55. Piers at local x −10, 0 and 10 are 3.8 tall, centred at
            // 0.65, spanning 2.55 down to −1.25 for a box centred on its position.
            float deckY = groundY + 2.6f;                                   // deck raised above the water

            var br = new GameObject("RiverBridge");
            br.transform.SetParent(parent, false);
            br.transform.position = new Vector3(mid.x, 0f, mid.z);
            // The bridge's local z follows the river, so the deck, laid along local x, crosses it.
            br.transform.rotation = Quaternion.LookRotation(fwd, Vector3.up);
            // deck slab (road width), plus side rails and piers into the banks
            DorrilixMeshUtility.CreateBox(br.transform, "Deck", new Vector3(0f, deckY, 0f), new Vector3(length, 0.5f, width), lib.Concrete);
            // The two rails sit at local z −2.4 and +2.4, 0.6 above the deck centre.
            for (int side = -1; side <= 1; side += 2)
                DorrilixMeshUtility.CreateBox(br.transform, "Rail_" + (side > 0 ? "R" : "L"), new Vector3(0f, deckY + 0.6f, side * (width * 0.5f - 0.1f)), new Vector3(length, 0.7f, 0.15f), lib.Metal);
            // 3 piers
            foreach (float along in new float[] { -riverHalfWidth - 1f, 0f, riverHalfWidth + 1f })
                DorrilixMeshUtility.CreateBox(br.transform, "Pier", new Vector3(along, (deckY + groundY) * 0.5f - 0.6f, 0f), new Vector3(1.1f, deckY - groundY + 1.2f, width * 0.8f), lib.Concrete);
        }

        // ===================================================================== waterfalls

        static void BuildWaterfalls(DorrilixGenerationContext ctx, Transform parent, DorrilixMaterialLibrary lib, float waterY, float shoreY, Material waterMat, Material foamMat, Material shoreMat, List<Vector3> bodyCentres)
        {
            var path = ctx.Path;

            // find the track's height range and pick points well up the road
            float minY = float.MaxValue, maxY = float.MinValue;
            for (int i = 0; i < path.Count; i++) { float y = path[i].position.y; if (y < minY) minY = y; if (y > maxY) maxY = y; }
            // The track needs at least 2.5 of height range; flatter tracks get no waterfalls.
            if (maxY - minY < 2.5f) return;
            // Points in the top 45% of the range qualify; for a range of 0 to 10 the threshold is
            // 5.5.
            float highThreshold = minY + (maxY - minY) * 0.55f;

            // candidate points = path points whose height is at/above the threshold
            var high = new List<int>();
            for (int i = 0; i < path.Count; i++) if (path[i].position.y >= highThreshold) high.Add(i);
            if (high.Count == 0) return;

            // One fall per 8 qualifying points, clamped between 1 and 3, spaced by stride through
            // high in path order. With 40 high points, count is 3 and stride 13, so entries 0, 13
            // and 26 are used.
            int count = Mathf.Clamp(high.Count / 8, 1, 3);
            int stride = Mathf.Max(1, high.Count / count);

            int built = 0;
            for (int i = 0; i < high.Count && built < count; i += stride)
            {
                var pt = path[high[i]];
                // Successive falls alternate between the right and left side of the road.
                float side = (built % 2 == 0) ? 1f : -1f;
                Vector3 outward = pt.Right * side;
                float half = pt.width * 0.5f;
                // This is the height of the road above the reference level, which the fall must
                // descend.
                float dropHeight = pt.position.y - WaterSurfaceY;

                CreateWaterfall(ctx, parent, lib, "Waterfall_" + (built + 1).ToString("00"), pt, outward, half, dropHeight, waterY, shoreY, waterMat, foamMat, shoreMat, bodyCentres);
                built++;
            }
        }

        static void CreateWaterfall(DorrilixGenerationContext ctx, Transform parent, DorrilixMaterialLibrary lib, string name, DorrilixTrackPathPoint pt, Vector3 outward, float half, float dropHeight, float waterY, float shoreY, Material waterMat, Material foamMat, Material shoreMat, List<Vector3> bodyCentres)
        {
            float bottomY = WaterSurfaceY;
            // Every fall is at least 4.5 high. The pool lies 70% of the fall length further out,
            // clamped to 4–16; a drop of 10 gives 7.
            float fallLength = Mathf.Max(dropHeight, 4.5f);
            float poolOutward = Mathf.Clamp(fallLength * 0.7f, 4f, 16f);
            float width = ctx.RandomRange(4f, 7f);

            Vector3 fwd = pt.forward;
            Vector3 fallStart = pt.position + outward * (half + 3f);     // a little outside the deck's edge
            // For drops under 4.5 the top is raised so it still sits at 4.25, which is −0.05 + 4.5
            // − 0.2.
            fallStart.y = pt.position.y + Mathf.Max(0f, fallLength - dropHeight) - 0.2f; // start slightly below the deck/shoulder
            Vector3 fallEnd = pt.position + outward * (half + 3f + poolOutward);
            fallEnd.y = bottomY;

            var go = new GameObject(name);
            go.transform.SetParent(parent, false);

            // rock cliff backdrop behind the sheet (a slab tilted along the fall)
            Vector3 fallDir = (fallEnd - fallStart);
            // The 0.5 floor keeps the division below away from zero.
            float fallLen = Mathf.Max(0.5f, fallDir.magnitude);
            fallDir /= fallLen;
            Vector3 cliffCentre = (fallStart + fallEnd) * 0.5f - Vector3.up * 0.4f;
            // A slab 1.6 thick, 2.5 wider than the sheet and 1.5 longer than the fall, turned to
            // lie along the slope and dropped 0.4 below its midline.
            DorrilixMeshUtility.CreateBox(go.transform, "Cliff", cliffCentre, new Vector3(width + 2.5f, 1.6f, fallLen + 1.5f), lib.Rock, Quaternion.LookRotation(fallDir, Vector3.up));

            // the falling sheet ribbon: pinched at the top, wider at the bottom
            var left = new List<Vector3>(5);
            var right = new List<Vector3>(5);
            for (int k = 0; k <= 4; k++)
            {
                float u = k / 4f;
                Vector3 c = Vector3.Lerp(fallStart, fallEnd, u) + Vector3.up * 0.55f;
                // The sheet's width runs along the track's forward direction and grows from 85% to
                // 125% of width over 5 samples, lifted 0.55 above the fall line.
                float w = width * Mathf.Lerp(0.85f, 1.25f, u);
                left.Add(c - fwd * w * 0.5f);
                right.Add(c + fwd * w * 0.5f);
            }
            var sheetMesh = DorrilixMeshUtility.BuildRibbon(left, right, false, 6f, "Dorrilix_WaterfallSheet");
            var sheet = new GameObject("Sheet");
            sheet.transform.SetParent(go.transform, false);
            sheet.AddComponent<MeshFilter>().sharedMesh = sheetMesh;
            var mr = sheet.AddComponent<MeshRenderer>();
            mr.sharedMaterial = waterMat;
            sheet.AddComponent<DorrilixKeepDynamic>();
            var ws = sheet.AddComponent<DorrilixWaterSurface>();
            ws.targetRenderer = mr;
            ws.flow = new Vector2(0f, 0.35f);                            // strong downward flow

            // foam crest at the top edge
            DorrilixMeshUtility.CreateBox(go.transform, "FoamCrest", fallStart + Vector3.up * 0.05f, new Vector3(width + 1f, 0.12f, 1.2f), foamMat, Quaternion.LookRotation(fwd, Vector3.up)).transform.position = fallStart + Vector3.up * 0.05f;

            // pool at the base: a muddy shore blob + a water blob
            float poolSize = width * 1.6f;
            // The pool radius is 1.6 times the sheet width (width 5 gives 8). The shore shares the
            // outline and is 18% wider.
            int lobes = ctx.RandomRange(9, 13);
            var radii = new float[lobes];
            for (int k = 0; k < lobes; k++) radii[k] = ctx.RandomRange(0.85f, 1.12f);

            var shorePool = BuildBlobMesh(radii, poolSize * 1.18f, shoreY);
            var shoreGo = new GameObject("PoolShore");
            shoreGo.transform.SetParent(go.transform, false);
            // Both pool meshes stand on roots at height 0 below fallEnd; the water and shore
            // heights come from their vertices.
            shoreGo.transform.position = new Vector3(fallEnd.x, 0f, fallEnd.z);
            shoreGo.AddComponent<MeshFilter>().sharedMesh = shorePool;
            shoreGo.AddComponent<MeshRenderer>().sharedMaterial = shoreMat;

            var waterPool = BuildBlobMesh(radii, poolSize, waterY);
            var waterGo = new GameObject("Pool");
            waterGo.transform.SetParent(go.transform, false);
            waterGo.transform.position = new Vector3(fallEnd.x, 0f, fallEnd.z);
            waterGo.AddComponent<MeshFilter>().sharedMesh = waterPool;
            var mr2 = waterGo.AddComponent<MeshRenderer>();
            mr2.sharedMaterial = waterMat;
            waterGo.AddComponent<DorrilixKeepDynamic>();
            var ws2 = waterGo.AddComponent<DorrilixWaterSurface>();
            ws2.targetRenderer = mr2;
            ws2.flow = new Vector2(ctx.RandomRange(-0.01f, 0.01f), ctx.RandomRange(-0.012f, 0.012f));

            // Pool centres enter the probe list after any lake and river centres.
            bodyCentres.Add(new Vector3(fallEnd.x, waterY, fallEnd.z));
        }

        // ===================================================================== reflection probes

        static void AddReflectionProbes(Transform parent, List<Vector3> bodyCentres, Vector3 centre, float radius)
        {
            // one big area probe covering the whole track area so the surrounding water looks right
            CreateProbe(parent, "WaterReflection_Area", new Vector3(centre.x, 39.95f, centre.z), new Vector3((radius + 200f) * 2f, 120f, (radius + 200f) * 2f), 128);

            // plus a smaller, higher-resolution probe near each of the first few water bodies
            int picked = Mathf.Min(bodyCentres.Count, 3);
            // After the single area probe (box from y −20.05 to 99.95), detail probes go only to
            // the first three centres, taken in order: lake, river, then pools.
            for (int i = 0; i < picked; i++)
            {
                Vector3 c = bodyCentres[i];
                // Each detail probe sits 12 above its body, with a 160×40×160 box at resolution
                // 256, against 128 for the area probe.
                CreateProbe(parent, "WaterReflection_" + (i + 1), new Vector3(c.x, c.y + 12f, c.z), new Vector3(160f, 40f, 160f), 256);
            }
        }

        /// <summary>
        /// The box is centred on the object (center zero) and box-projected. Importance 2 ranks
        /// this probe above overlapping probes of lower importance.
        /// </summary>
        static void CreateProbe(Transform parent, string name, Vector3 pos, Vector3 size, int resolution)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.position = pos;
            var probe = go.AddComponent<ReflectionProbe>();
            probe.mode = UnityEngine.Rendering.ReflectionProbeMode.Realtime;
            probe.refreshMode = UnityEngine.Rendering.ReflectionProbeRefreshMode.OnAwake;  // rendered once when the probe wakes, nothing stays live
            probe.timeSlicingMode = UnityEngine.Rendering.ReflectionProbeTimeSlicingMode.IndividualFaces;
            probe.boxProjection = true;
            probe.resolution = resolution;
            probe.clearFlags = UnityEngine.Rendering.ReflectionProbeClearFlags.Skybox;
            probe.importance = 2;
            probe.size = size;
            probe.center = Vector3.zero;
        }

        // ===================================================================== shared helpers

        /// <summary>A flat fan/blob mesh (no walls): an ellipse-ish outline of <paramref name="radii"/> scaled by <paramref name="baseRadius"/>, at <paramref name="y"/>.</summary>
        static Mesh BuildBlobMesh(float[] radii, float baseRadius, float y)
        {
            // Vertex 0 is the centre and vertices 1..n form the outline at even angles, each
            // scaled by its own radius; n triangles fan out from the centre.
            int n = radii.Length;
            var verts = new Vector3[n + 1];
            var uvs = new Vector2[n + 1];
            var tris = new int[n * 3];
            verts[0] = new Vector3(0f, y, 0f); uvs[0] = new Vector2(0.5f, 0.5f);
            for (int i = 0; i < n; i++)
            {
                float a = (i / (float)n) * Mathf.PI * 2f;
                float r = baseRadius * radii[i];
                verts[i + 1] = new Vector3(Mathf.Cos(a) * r, y, Mathf.Sin(a) * r);
                // UVs place each outline vertex on the rim of the unit disc whatever its radius,
                // so the texture stretches with each lobe.
                uvs[i + 1] = new Vector2(0.5f + Mathf.Cos(a) * 0.5f, 0.5f + Mathf.Sin(a) * 0.5f);
            }
            for (int i = 0; i < n; i++)
            {
                int next = (i + 1) % n;
                // The order centre, next, current runs clockwise seen from above, so under Unity's
                // winding the faces point up. The % n wraps the last triangle back to vertex 1.
                tris[i * 3] = 0; tris[i * 3 + 1] = next + 1; tris[i * 3 + 2] = i + 1;
            }
            var m = new Mesh { name = "DorrilixWaterBlob", vertices = verts, uv = uvs, triangles = tris };
            m.RecalculateNormals();
            m.RecalculateBounds();
            return m;
        }

        /// <summary>
        /// Environments without a case, Coastal among them, take the default blue.
        /// </summary>
        static Color WaterTint(DorrilixEnvironmentType env)
        {
            switch (env)
            {
                case DorrilixEnvironmentType.Desert: return new Color(0.12f, 0.42f, 0.55f);   // cleaner blue/gold reflection
                case DorrilixEnvironmentType.Forest: return new Color(0.10f, 0.34f, 0.32f);   // dark green-blue
                case DorrilixEnvironmentType.Snow: return new Color(0.42f, 0.62f, 0.72f);     // icy pale
                case DorrilixEnvironmentType.Mountain: return new Color(0.14f, 0.40f, 0.50f);
                case DorrilixEnvironmentType.City: return new Color(0.16f, 0.34f, 0.44f);
                default: return new Color(0.10f, 0.44f, 0.58f);                           // clean blue water
            }
        }

        /// <summary>
        /// Snow reuses the sand ground material. Environments without a case, such as Forest and
        /// City, get gravel.
        /// </summary>
        static Material ShoreMaterial(DorrilixMaterialLibrary lib, DorrilixEnvironmentType env)
        {
            switch (env)
            {
                case DorrilixEnvironmentType.Desert:
                case DorrilixEnvironmentType.Coastal: return lib.OffRoadGround;             // sand banks
                case DorrilixEnvironmentType.Snow: return lib.OffRoadGround;
                case DorrilixEnvironmentType.Mountain: return lib.Rock;
                default: return lib.Gravel;
            }
        }

        /// <summary>
        /// Measures only in x-z, to the nearest path point rather than to the segments between
        /// points. It compares squared values and takes one square root at the end.
        /// </summary>
        static float DistanceToPath(IList<DorrilixTrackPathPoint> path, Vector3 pos)
        {
            float best = float.MaxValue;
            for (int i = 0; i < path.Count; i++)
            {
                Vector3 p = path[i].position;
                float dx = p.x - pos.x, dz = p.z - pos.z;
                float d = dx * dx + dz * dz;
                if (d < best) best = d;
            }
            return Mathf.Sqrt(best);
        }

        static Vector3 Centroid(IList<DorrilixTrackPathPoint> path, out float radius)
        {
            var sum = Vector3.zero;
            foreach (var pt in path) sum += pt.position;
            // An empty path gives a zero centre and zero radius.
            Vector3 c = path.Count > 0 ? sum / path.Count : Vector3.zero;
            radius = 0f;
            foreach (var pt in path)
            {
                var half = pt;
                float d = Vector3.Distance(new Vector3(half.position.x, 0f, half.position.z), new Vector3(c.x, 0f, c.z));
                if (d > radius) radius = d;
            }
            return c;
        }
    }
}
