using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Primitive geometry for the generators. Every primitive is a shared unit mesh scaled by its
    /// transform, like Unity's own primitives, so a size of (w, h, d) is read back from
    /// localScale (the physics setup tells thin strips by their scale):
    /// box 1 m cube centred on the pivot; cylinder 1 m across and 2 m tall centred on the pivot
    /// (a size.y of 3 stands 6 m); cone 1 m across with its base on the pivot and apex 1 m up;
    /// sphere 1 m across; quad 1 x 1 m lying flat facing up; billboard quad 1 x 1 m upright,
    /// facing -Z. No collider is added unless asked for; the physics setup adds boxes to the
    /// solid groups after generation.
    /// </summary>
    public static class DorrilixMeshUtility
    {
        const int RoundSegments = 12;
        const int SphereRings = 6;

        static Mesh _cube, _cylinder, _cone, _sphere, _quad, _billboard;

        public static GameObject CreateBox(Transform parent, string name, Vector3 localPos, Vector3 size, Material mat,
                                           Quaternion? rot = null, bool collider = false)
        {
            GameObject go = CreatePart(parent, name, localPos, size, mat, rot, Shared(ref _cube, BuildCube, "Dorrilix_Cube"));
            if (collider) go.AddComponent<BoxCollider>();
            return go;
        }

        public static GameObject CreateCylinder(Transform parent, string name, Vector3 localPos, Vector3 size, Material mat, Quaternion? rot = null)
            => CreatePart(parent, name, localPos, size, mat, rot, Shared(ref _cylinder, BuildCylinder, "Dorrilix_Cylinder"));

        public static GameObject CreateCone(Transform parent, string name, Vector3 localPos, Vector3 size, Material mat, Quaternion? rot = null)
            => CreatePart(parent, name, localPos, size, mat, rot, Shared(ref _cone, BuildCone, "Dorrilix_Cone"));

        public static GameObject CreateLowPolySphere(Transform parent, string name, Vector3 localPos, Vector3 size, Material mat, Quaternion? rot = null)
            => CreatePart(parent, name, localPos, size, mat, rot, LowPolySphereMesh());

        /// <summary>A flat quad of size.x by size.y on the local XZ plane, facing up.</summary>
        public static GameObject CreateQuad(Transform parent, string name, Vector3 localPos, Vector2 size, Material mat, Quaternion? rot = null)
            => CreatePart(parent, name, localPos, new Vector3(size.x, 1f, size.y), mat, rot, Shared(ref _quad, () => BuildQuadMesh(Vector2.one), "Dorrilix_Quad"));

        /// <summary>An upright quad of size.x wide and size.y tall on the local XY plane, facing -Z.</summary>
        public static GameObject CreateBillboardQuad(Transform parent, string name, Vector3 localPos, Vector2 size, Material mat, Quaternion? rot = null)
            => CreatePart(parent, name, localPos, new Vector3(size.x, size.y, 1f), mat, rot, Shared(ref _billboard, BuildBillboard, "Dorrilix_Billboard"));

        /// <summary>The shared 1 m low-poly sphere mesh (diameter 1, so scale = diameter).</summary>
        public static Mesh LowPolySphereMesh() => Shared(ref _sphere, BuildSphere, "Dorrilix_LowPolySphere");

        /// <summary>A new flat mesh of size.x (X) by size.y (Z) centred on the origin, facing up.</summary>
        public static Mesh BuildQuadMesh(Vector2 size)
        {
            float x = size.x * 0.5f, z = size.y * 0.5f;
            var b = new Builder();
            b.Quad(new Vector3(-x, 0, -z), new Vector3(-x, 0, z), new Vector3(x, 0, z), new Vector3(x, 0, -z), Vector3.down);
            return b.ToMesh("Dorrilix_Quad_" + size.x + "x" + size.y);
        }

        /// <summary>
        /// A strip between two edge lines, facing up: u runs 0 on the left edge to 1 on the right,
        /// v grows by one every uvTilingPerMeter metres along the strip's centre. closed joins the
        /// last pair back to the first.
        /// </summary>
        public static Mesh BuildRibbon(IList<Vector3> left, IList<Vector3> right, bool closed, float uvTilingPerMeter, string meshName)
        {
            int n = Mathf.Min(left.Count, right.Count);
            int count = n == 0 ? 0 : closed ? n + 1 : n;
            var verts = new Vector3[count * 2];
            var uvs = new Vector2[count * 2];
            float v = 0f;
            float repeat = uvTilingPerMeter > 0.0001f ? uvTilingPerMeter : 1f;
            for (int i = 0; i < count; i++)
            {
                int k = i % n;
                if (i > 0)
                {
                    int p = (i - 1) % n;
                    v += Vector3.Distance((left[p] + right[p]) * 0.5f, (left[k] + right[k]) * 0.5f) / repeat;
                }
                verts[i * 2] = left[k];
                verts[i * 2 + 1] = right[k];
                uvs[i * 2] = new Vector2(0f, v);
                uvs[i * 2 + 1] = new Vector2(1f, v);
            }
            var tris = new List<int>();
            for (int i = 0; i + 1 < count; i++)
            {
                int l0 = i * 2, r0 = l0 + 1, l1 = l0 + 2, r1 = l0 + 3;
                tris.Add(l0); tris.Add(l1); tris.Add(r1);
                tris.Add(l0); tris.Add(r1); tris.Add(r0);
            }
            var mesh = new Mesh { name = meshName };
            mesh.vertices = verts;
            mesh.uv = uvs;
            mesh.triangles = tris.ToArray();
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;
        }

        /// <summary>Removes every collider on the object now (generation runs outside the frame loop).</summary>
        public static void RemoveCollider(GameObject go)
        {
            if (go == null) return;
            foreach (var c in go.GetComponents<Collider>()) Object.DestroyImmediate(c);
        }

        public static void ApplyMaterial(GameObject go, Material mat)
        {
            if (go == null) return;
            var r = go.GetComponent<Renderer>();
            if (r != null) r.sharedMaterial = mat;
        }

        static GameObject CreatePart(Transform parent, string name, Vector3 localPos, Vector3 scale, Material mat, Quaternion? rot, Mesh mesh)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.transform.localPosition = localPos;
            go.transform.localRotation = rot ?? Quaternion.identity;
            go.transform.localScale = scale;
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            go.AddComponent<MeshRenderer>().sharedMaterial = mat;
            return go;
        }

        /// <summary>A destroyed cached mesh compares equal to null and is built again.</summary>
        static Mesh Shared(ref Mesh cache, System.Func<Mesh> build, string name)
        {
            if (cache == null) { cache = build(); cache.name = name; }
            return cache;
        }

        static Mesh BuildCube()
        {
            var b = new Builder();
            Vector3[] axes = { Vector3.right, Vector3.up, Vector3.forward };
            for (int axis = 0; axis < 3; axis++)
                for (int s = -1; s <= 1; s += 2)
                {
                    Vector3 c = axes[axis] * (0.5f * s);
                    Vector3 u = axes[(axis + 1) % 3] * 0.5f, w = axes[(axis + 2) % 3] * 0.5f;
                    b.Quad(c - u - w, c - u + w, c + u + w, c + u - w, Vector3.zero);
                }
            return b.ToMesh("Dorrilix_Cube");
        }

        static Mesh BuildCylinder() => BuildRound(-1f, 1f, 0.5f, 0.5f);
        static Mesh BuildCone() => BuildRound(0f, 1f, 0.5f, 0f);

        /// <summary>A closed 12-sided solid between two heights; a top radius of 0 makes a cone.</summary>
        static Mesh BuildRound(float y0, float y1, float r0, float r1)
        {
            var b = new Builder();
            Vector3 centre = new Vector3(0f, (y0 + y1) * 0.5f, 0f);
            for (int i = 0; i < RoundSegments; i++)
            {
                Vector3 d0 = Ring(i), d1 = Ring(i + 1);
                Vector3 a = d0 * r0 + Vector3.up * y0, c = d1 * r0 + Vector3.up * y0;
                Vector3 top0 = d0 * r1 + Vector3.up * y1, top1 = d1 * r1 + Vector3.up * y1;
                if (r1 > 0f) b.Quad(a, top0, top1, c, centre);
                else b.Tri(a, top0, c, centre);
                b.Tri(Vector3.up * y0, a, c, centre);
                if (r1 > 0f) b.Tri(Vector3.up * y1, top0, top1, centre);
            }
            return b.ToMesh("Dorrilix_Round");
        }

        static Mesh BuildSphere()
        {
            var b = new Builder();
            for (int ring = 0; ring < SphereRings; ring++)
            {
                float lat0 = Mathf.PI * ring / SphereRings, lat1 = Mathf.PI * (ring + 1) / SphereRings;
                for (int i = 0; i < RoundSegments; i++)
                {
                    Vector3 a = OnSphere(lat0, i), c = OnSphere(lat0, i + 1);
                    Vector3 e = OnSphere(lat1, i), f = OnSphere(lat1, i + 1);
                    if (ring == 0) b.Tri(a, e, f, Vector3.zero);
                    else if (ring == SphereRings - 1) b.Tri(a, e, c, Vector3.zero);
                    else b.Quad(a, e, f, c, Vector3.zero);
                }
            }
            return b.ToMesh("Dorrilix_LowPolySphere");
        }

        static Mesh BuildBillboard()
        {
            var b = new Builder();
            b.Quad(new Vector3(-0.5f, -0.5f, 0f), new Vector3(-0.5f, 0.5f, 0f), new Vector3(0.5f, 0.5f, 0f), new Vector3(0.5f, -0.5f, 0f), Vector3.forward);
            return b.ToMesh("Dorrilix_Billboard");
        }

        static Vector3 Ring(int i)
        {
            float a = Mathf.PI * 2f * i / RoundSegments;
            return new Vector3(Mathf.Cos(a), 0f, Mathf.Sin(a));
        }

        static Vector3 OnSphere(float lat, int i) => Ring(i) * (Mathf.Sin(lat) * 0.5f) + Vector3.up * (Mathf.Cos(lat) * 0.5f);

        /// <summary>
        /// Collects flat-shaded triangles. Each triangle is turned to face away from the given
        /// inside point (Unity's clockwise front faces); UVs are projected on the plane the face
        /// mostly lies in.
        /// </summary>
        sealed class Builder
        {
            readonly List<Vector3> _v = new List<Vector3>();
            readonly List<Vector3> _n = new List<Vector3>();
            readonly List<Vector2> _uv = new List<Vector2>();

            public void Quad(Vector3 a, Vector3 b, Vector3 c, Vector3 d, Vector3 inside)
            {
                Tri(a, b, c, inside);
                Tri(a, c, d, inside);
            }

            public void Tri(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
            {
                Vector3 n = Vector3.Cross(b - a, c - a);
                if (n.sqrMagnitude < 1e-12f) return;
                if (Vector3.Dot(n, (a + b + c) / 3f - inside) < 0f) { var t = b; b = c; c = t; n = -n; }
                n.Normalize();
                foreach (var p in new[] { a, b, c })
                {
                    _v.Add(p);
                    _n.Add(n);
                    float ax = Mathf.Abs(n.x), ay = Mathf.Abs(n.y), az = Mathf.Abs(n.z);
                    _uv.Add(ay >= ax && ay >= az ? new Vector2(p.x + 0.5f, p.z + 0.5f)
                          : ax >= az ? new Vector2(p.z + 0.5f, p.y + 0.5f)
                          : new Vector2(p.x + 0.5f, p.y + 0.5f));
                }
            }

            public Mesh ToMesh(string name)
            {
                var tris = new int[_v.Count];
                for (int i = 0; i < tris.Length; i++) tris[i] = i;
                var mesh = new Mesh { name = name };
                mesh.vertices = _v.ToArray();
                mesh.normals = _n.ToArray();
                mesh.uv = _uv.ToArray();
                mesh.triangles = tris;
                mesh.RecalculateBounds();
                return mesh;
            }
        }
    }
}
