using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Builds a broad, graded world around the circuit: a displaced, textured ground mesh
    /// whose height holds the road elevation inside the road corridor, sits slightly
    /// below it next to the asphalt, then blends into natural terrain with an adaptive
    /// run-off distance driven by the local elevation drop. Because the height is a pure
    /// function of world position and the nearest path point, it meets the surrounding
    /// terrain seamlessly at the outer edge and tracks the circuit elevation.
    /// </summary>
    public static class DorrilixTrackTerrainGenerator
    {
        /// <summary>
        /// Grid cell edge in metres; resolution is derived from it with a floor of 16 cells.
        /// </summary>
        private const float CellSize = 6f;
        private const float MinBlendReach = 55f;
        // Blend slope cap: reach R = drop / tan(10°) ≈ 5.67 × drop, never shorter than MinBlendReach.
        private const float MaxBlendSlopeDegrees = 10f;
        // Ground triangles whose corners all lie within half the road width plus this
        // margin of the centre line are dropped, leaving the road surface to the track mesh.
        private const float RoadVisualCutMargin = 1.2f;
        // Extra depression inside the corridor so the surrounding terrain sits a few
        // centimetres lower than asphalt edges and never pokes through.
        private const float RoadBedSink = 0.15f;

        /// <summary>One sample of the nearest path segment at a world XZ position.</summary>
        public struct CorridorSample
        {
            public Vector3 closest;
            public Vector3 right;
            public float roadBedY;
            public float halfWidth;
            public float blendReach;
            public float lateral;
        }

        public static void Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            var path = ctx.Path;
            // Needs at least four points to form a meaningful closed loop for the corridor
            // sampling.
            if (path == null || path.Count < 4) return;

            Transform env = ctx.GetGroup("20_Environment");

            // Terrain grid spanning the circuit bounding box plus a generous apron.
            Vector3 centroid = Centroid(path, out float radius);
            // Apron of 260 m, wider than the 210 m dressing extent, so props never sit past the
            // ground edge.
            float area = radius + 260f;
            float groundY = -0.05f;
            // E.g. radius 300 gives area 560 and ceil(1120 / 6) = 187 cells per side, 188² ≈ 35k
            // vertices.
            int resolution = Mathf.Max(16, Mathf.CeilToInt((area * 2f) / CellSize));

            var verts = new List<Vector3>((resolution + 1) * (resolution + 1));
            var uvs = new List<Vector2>(verts.Capacity);
            var carveAsphalt = new List<bool>(verts.Capacity);
            var physicsIdx = new List<int>(resolution * resolution * 6);
            var renderIdx = new List<int>(resolution * resolution * 6);

            float x0 = centroid.x - area;
            float z0 = centroid.z - area;
            for (int gz = 0; gz <= resolution; gz++)
            {
                for (int gx = 0; gx <= resolution; gx++)
                {
                    float wx = x0 + (gx / (float)resolution) * area * 2f;
                    float wz = z0 + (gz / (float)resolution) * area * 2f;
                    var sample = ClosestPointOnPath(new Vector3(wx, 0f, wz), path, groundY);
                    float h = SampleHeightFromSample(sample, groundY);
                    // Applied only inside the cut zone, so the sink does not change the blend
                    // curve outside it.
                    if (sample.lateral <= sample.halfWidth + RoadVisualCutMargin) h -= RoadBedSink;

                    // Vertices are stored relative to the ground object placed at the centroid.
                    verts.Add(new Vector3(wx - centroid.x, h, wz - centroid.z));
                    // UVs tile the texture 24 times across the whole grid regardless of its size.
                    uvs.Add(new Vector2(gx / (float)resolution * 24f, gz / (float)resolution * 24f));
                    carveAsphalt.Add(sample.lateral <= sample.halfWidth + RoadVisualCutMargin);
                }
            }

            int row = resolution + 1;
            for (int gz = 0; gz < resolution; gz++)
            {
                for (int gx = 0; gx < resolution; gx++)
                {
                    int v00 = gz * row + gx;
                    int v10 = v00 + 1;
                    int v01 = v00 + row;
                    int v11 = v01 + 1;
                    // A triangle is dropped only when all three corners lie in the cut zone, so
                    // cells straddling the road edge stay filled under the asphalt edge.
                    bool skipA = carveAsphalt[v00] && carveAsphalt[v10] && carveAsphalt[v01];
                    bool skipB = carveAsphalt[v10] && carveAsphalt[v01] && carveAsphalt[v11];

                    if (!skipA)
                    {
                        // Render front-faces point up (matches track mesh winding).
                        renderIdx.Add(v00); renderIdx.Add(v01); renderIdx.Add(v10);
                    }
                    if (!skipB)
                    {
                        renderIdx.Add(v10); renderIdx.Add(v01); renderIdx.Add(v11);
                    }

                    if (!skipA)
                    {
                        // Physics uses the same up-facing winding.
                        physicsIdx.Add(v00); physicsIdx.Add(v01); physicsIdx.Add(v10);
                    }
                    if (!skipB)
                    {
                        physicsIdx.Add(v10); physicsIdx.Add(v01); physicsIdx.Add(v11);
                    }
                }
            }

            // Render and physics meshes share vertices and currently identical triangles.
            var renderMesh = BuildMesh("Dorrilix_TerrainGround", verts, uvs, renderIdx);
            var physicsMesh = BuildMesh("Dorrilix_TerrainGround_Physics", verts, uvs, physicsIdx);

            var terrain = new GameObject("Ground");
            terrain.transform.SetParent(env, false);
            // Placed at the centroid in XZ only, matching the centroid-relative vertex positions,
            // with Y 0 since vertex heights are absolute.
            terrain.transform.position = new Vector3(centroid.x, 0f, centroid.z);
            terrain.AddComponent<MeshFilter>().sharedMesh = renderMesh;

            bool grassVerges = ctx.Settings.grassVerges;
            Material groundMat;
            if (grassVerges)
            {
                groundMat = lib.Grass;
            }
            else
            {
                // Aerial-look ground from a procedural texture.
                var tex = DorrilixProceduralTextureFactory.Aerial(BaseGroundColor(ctx.Settings.environment), ctx.Settings.environment);
                groundMat = DorrilixMaterialFactory.CreateTextured("Dorrilix_GroundAerial", Color.white, tex, 1f, 0.06f, 0f, true);
            }
            terrain.AddComponent<MeshRenderer>().sharedMaterial = groundMat;
            terrain.AddComponent<MeshCollider>().sharedMesh = physicsMesh;
            terrain.AddComponent<DorrilixSurfaceZone>().surfaceType = grassVerges
                ? DorrilixSurfaceType.Grass
                : DorrilixRunoffGenerator.EnvironmentSurface(ctx.Settings.environment);
        }

        private static Mesh BuildMesh(string name, List<Vector3> verts, List<Vector2> uvs, List<int> tris)
        {
            var mesh = new Mesh { name = name };
            // Above 65000 vertices 16-bit indices overflow, so 32-bit indices are required.
            if (verts.Count > 65000) mesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
            mesh.SetVertices(verts);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>
        /// Height at a world XZ point: the interpolated road elevation within the road's
        /// half width, the ground height beyond the blend reach, and a smooth blend
        /// between the two.
        /// </summary>
        private static float SampleHeightFromSample(CorridorSample sample, float groundY)
        {
            float halfWidth = sample.halfWidth;
            float reach = sample.blendReach;
            // Order matters: inside the half width the road height wins even if the blend reach is
            // shorter.
            if (sample.lateral <= halfWidth)
            {
                return sample.roadBedY;
            }
            if (sample.lateral >= reach)
            {
                return groundY;
            }
            // Denominator is floored to avoid division by zero when reach equals halfWidth.
            float t = (sample.lateral - halfWidth) / Mathf.Max(0.001f, reach - halfWidth);
            // Smoothstep gives zero slope at both ends, so the blend meets the road bed and flat
            // ground without a crease.
            t = t * t * (3f - 2f * t);
            return Mathf.Lerp(sample.roadBedY, groundY, t);
        }

        /// <summary>Height at a world XZ point (terrain's vertex sampling function).</summary>
        public static float SampleHeight(float wx, float wz, IList<DorrilixTrackPathPoint> path, float groundY)
        {
            return SampleHeightFromSample(ClosestPointOnPath(new Vector3(wx, 0f, wz), path, groundY), groundY);
        }

        /// <summary>
        /// Finds the nearest point on the path polyline to a world position and packs the
        /// local corridor numbers the terrain heightfield needs.
        /// </summary>
        public static CorridorSample ClosestPointOnPath(Vector3 world, IList<DorrilixTrackPathPoint> path, float groundY)
        {
            int count = path.Count;
            float best = float.MaxValue;
            CorridorSample result = default;

            for (int i = 0; i < count; i++)
            {
                var a = path[i];
                // Wraps to the first point, treating the path as a closed loop.
                var b = path[(i + 1) % count];
                Vector2 A = new Vector2(a.position.x, a.position.z);
                Vector2 B = new Vector2(b.position.x, b.position.z);
                Vector2 P = new Vector2(world.x, world.z);

                var ab = B - A;
                float lenSq = ab.sqrMagnitude;
                // Degenerate segments with coincident points use the start point.
                float s = lenSq > 0.0001f ? Mathf.Clamp01(Vector2.Dot(P - A, ab) / lenSq) : 0f;
                var foot = A + ab * s;
                float d2 = (P - foot).sqrMagnitude;
                // Strict comparison keeps the earliest segment when distances tie.
                if (d2 >= best) continue;

                best = d2;
                var closest3 = Vector3.Lerp(a.position, b.position, s);

                var right = Vector3.Lerp(a.Right, b.Right, s);
                right.Normalize();
                // Falls back to the start point's Right when the interpolated vectors cancel out.
                if (right.sqrMagnitude < 0.001f) right = a.Right;

                float halfWidth = Mathf.Lerp(a.width, b.width, s) * 0.5f;
                float roadBedY = Mathf.Lerp(a.position.y, b.position.y, s);
                float runoff = Mathf.Lerp(RunoffWidth(a.segmentType), RunoffWidth(b.segmentType), s);
                float blendReach = halfWidth + runoff + BlendReachBeyondRunoff(roadBedY, groundY);

                var toWorld = world - closest3;
                toWorld.y = 0f;
                // Lateral is the distance across the road along Right, not the straight-line
                // distance to the closest point, so past segment ends it can be shorter.
                float lateral = Mathf.Abs(Vector3.Dot(toWorld, right));

                result = new CorridorSample { closest = closest3, right = right, roadBedY = roadBedY, halfWidth = halfWidth, blendReach = blendReach, lateral = lateral };
            }
            return result;
        }

        private static float BlendReachBeyondRunoff(float roadBedY, float groundY)
        {
            // Maximum slope angle: tan θ = rise / run. Enforce
            // reach = drop / tan(10°), floored at MinBlendReach for flat-ish tracks.
            float drop = Mathf.Max(0f, roadBedY - groundY);
            const float maxSlopeRadians = MaxBlendSlopeDegrees * Mathf.Deg2Rad;
            // E.g. a 10 m drop gives 10 / tan 10° ≈ 56.7 m, just above the 55 m floor.
            float slopeReach = drop > 0.001f ? drop / Mathf.Tan(maxSlopeRadians) : 0f;
            return Mathf.Max(MinBlendReach, slopeReach);
        }

        /// <summary>
        /// Tighter or faster corners get more flat runoff before the blend starts.
        /// </summary>
        private static float RunoffWidth(DorrilixSegmentType type)
        {
            switch (type)
            {
                case DorrilixSegmentType.HeavyTurn:
                    return 14f;
                case DorrilixSegmentType.Chicane:
                    return 10f;
                case DorrilixSegmentType.NormalTurn:
                    return 8f;
                default:
                    return 6f;
            }
        }

        private static Color BaseGroundColor(DorrilixEnvironmentType env)
        {
            // Soil colour the aerial ground texture is generated from.
            switch (env)
            {
                case DorrilixEnvironmentType.Desert: return new Color(0.76f, 0.66f, 0.42f);
                case DorrilixEnvironmentType.Forest: return new Color(0.22f, 0.44f, 0.18f);
                case DorrilixEnvironmentType.City: return new Color(0.45f, 0.47f, 0.48f);
                case DorrilixEnvironmentType.Snow: return new Color(0.9f, 0.92f, 0.95f);
                case DorrilixEnvironmentType.Mountain: return new Color(0.45f, 0.42f, 0.38f);
                default: return new Color(0.50f, 0.55f, 0.34f);
            }
        }

        private static Vector3 Centroid(IList<DorrilixTrackPathPoint> path, out float radius)
        {
            var sum = Vector3.zero;
            foreach (var p in path) sum += p.position;
            var c = path.Count > 0 ? sum / path.Count : Vector3.zero;
            radius = 0f;
            foreach (var p in path)
            {
                float d = Vector3.Distance(new Vector3(p.position.x, 0f, p.position.z), new Vector3(c.x, 0f, c.z));
                if (d > radius) radius = d;
            }
            return c;
        }
    }
}
