// Stands in for Unity's UnityEngine.Mesh (data only: vertices, indices, normals, bounds, combine).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public struct CombineInstance
    {
        public Mesh mesh { get; set; }
        public int subMeshIndex { get; set; }
        public Matrix4x4 transform { get; set; }
        public Vector4 lightmapScaleOffset { get; set; }
        public Vector4 realtimeLightmapScaleOffset { get; set; }
    }

    public struct BoneWeight
    {
        public float weight0, weight1, weight2, weight3;
        public int boneIndex0, boneIndex1, boneIndex2, boneIndex3;
    }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = Array.Empty<Vector3>();
        Vector3[] m_Normals = Array.Empty<Vector3>();
        Vector4[] m_Tangents = Array.Empty<Vector4>();
        Color[] m_Colors = Array.Empty<Color>();
        Vector2[][] m_UV = { Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>(), Array.Empty<Vector2>() };
        List<int[]> m_SubMeshes = new List<int[]> { Array.Empty<int>() };
        List<MeshTopology> m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
        Bounds m_Bounds;
        internal int m_Version;

        public Mesh() { }

        public IndexFormat indexFormat { get; set; } = IndexFormat.UInt16;
        /// <summary>
        /// Always true in this stub, even after UploadMeshData(true); in Unity a mesh stops being
        /// readable once its data is uploaded with markNoLongerReadable, or when it is imported
        /// without Read/Write enabled.
        /// </summary>
        public bool isReadable => true;
        public int vertexCount => m_Vertices.Length;
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public BoneWeight[] boneWeights { get; set; } = Array.Empty<BoneWeight>();
        public Matrix4x4[] bindposes { get; set; } = Array.Empty<Matrix4x4>();
        /// <summary>
        /// Fixed at zero because this stub stores no blend shapes, unlike Unity, which counts the
        /// shapes added to the mesh.
        /// </summary>
        public int blendShapeCount => 0;

        public Vector3[] vertices
        {
            get => (Vector3[])m_Vertices.Clone();
            set
            {
                m_Vertices = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone();
                m_Version++;
                if (m_Vertices.Length > 65535 && indexFormat == IndexFormat.UInt16 && m_SubMeshes.Any(s => s.Length > 0))
                    Debug.LogError("Mesh '" + name + "': vertices are too many for a 16-bit index buffer.");
            }
        }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value == null ? Array.Empty<Vector3>() : (Vector3[])value.Clone(); }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = value == null ? Array.Empty<Vector4>() : (Vector4[])value.Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value == null ? Array.Empty<Color>() : (Color[])value.Clone(); }
        public Color32[] colors32
        {
            get => m_Colors.Select(c => (Color32)c).ToArray();
            set => m_Colors = value == null ? Array.Empty<Color>() : value.Select(c => (Color)c).ToArray();
        }
        public Vector2[] uv { get => GetUV(0); set => SetUVArray(0, value); }
        public Vector2[] uv2 { get => GetUV(1); set => SetUVArray(1, value); }
        public Vector2[] uv3 { get => GetUV(2); set => SetUVArray(2, value); }
        public Vector2[] uv4 { get => GetUV(3); set => SetUVArray(3, value); }
        Vector2[] GetUV(int ch) => (Vector2[])m_UV[ch].Clone();
        void SetUVArray(int ch, Vector2[] v) => m_UV[ch] = v == null ? Array.Empty<Vector2>() : (Vector2[])v.Clone();

        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(s => s).ToArray();
            set
            {
                m_SubMeshes = new List<int[]> { value == null ? Array.Empty<int>() : (int[])value.Clone() };
                m_Version++;
                m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
                CheckIndices(m_SubMeshes[0]);
                RecalculateBounds();
            }
        }

        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set
            {
                if (value < 0) return;
                while (m_SubMeshes.Count < value) { m_SubMeshes.Add(Array.Empty<int>()); m_Topology.Add(MeshTopology.Triangles); }
                while (m_SubMeshes.Count > value) { m_SubMeshes.RemoveAt(m_SubMeshes.Count - 1); m_Topology.RemoveAt(m_Topology.Count - 1); }
                m_Version++;
            }
        }

        bool CheckIndices(int[] idx)
        {
            int n = m_Vertices.Length;
            foreach (int i in idx)
                if (i < 0 || i >= n)
                {
                    Debug.LogError("Mesh.triangles: some indices are referencing out of bounds vertices. IndexCount: " + idx.Length + ", VertexCount: " + n);
                    return false;
                }
            return true;
        }

        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds) => SetTriangles(triangles, submesh, calculateBounds, 0);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds, int baseVertex)
        {
            if (submesh < 0 || submesh >= m_SubMeshes.Count) { Debug.LogError("Failed setting triangles. Submesh index is out of bounds."); return; }
            var t = triangles == null ? Array.Empty<int>() : triangles.Select(i => i + baseVertex).ToArray();
            m_SubMeshes[submesh] = t;
            m_Version++;
            m_Topology[submesh] = MeshTopology.Triangles;
            CheckIndices(t);
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles?.ToArray(), submesh, true, 0);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds) => SetTriangles(triangles?.ToArray(), submesh, calculateBounds, 0);
        public void SetTriangles(List<int> triangles, int submesh, bool calculateBounds, int baseVertex) => SetTriangles(triangles?.ToArray(), submesh, calculateBounds, baseVertex);
        public int[] GetTriangles(int submesh) => submesh >= 0 && submesh < m_SubMeshes.Count ? (int[])m_SubMeshes[submesh].Clone() : Array.Empty<int>();
        public void GetTriangles(List<int> triangles, int submesh) { triangles.Clear(); triangles.AddRange(GetTriangles(submesh)); }

        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds) => SetIndices(indices, topology, submesh, calculateBounds, 0);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds, int baseVertex)
        {
            SetTriangles(indices, submesh, calculateBounds, baseVertex);
            if (submesh >= 0 && submesh < m_Topology.Count) m_Topology[submesh] = topology;
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true, int baseVertex = 0) => SetIndices(indices?.ToArray(), topology, submesh, calculateBounds, baseVertex);
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public MeshTopology GetTopology(int submesh) => m_Topology[submesh];
        public uint GetIndexCount(int submesh) => (uint)m_SubMeshes[submesh].Length;
        public uint GetIndexStart(int submesh) => (uint)m_SubMeshes.Take(submesh).Sum(s => s.Length);

        static T[] Slice<T>(IList<T> src, int start, int length)
        {
            if (src == null) return null;
            if (start < 0 || length < 0 || start + length > src.Count) throw new ArgumentOutOfRangeException(nameof(start), "Start and length must lie inside the array.");
            var r = new T[length];
            for (int i = 0; i < length; i++) r[i] = src[start + i];
            return r;
        }
        public void SetVertices(Vector3[] inVertices, int start, int length) => vertices = Slice(inVertices, start, length);
        public void SetVertices(List<Vector3> inVertices, int start, int length) => vertices = Slice(inVertices, start, length);
        public void SetNormals(Vector3[] inNormals, int start, int length) => normals = Slice(inNormals, start, length);
        public void SetNormals(List<Vector3> inNormals, int start, int length) => normals = Slice(inNormals, start, length);
        public void SetTangents(Vector4[] inTangents, int start, int length) => tangents = Slice(inTangents, start, length);
        public void SetTangents(List<Vector4> inTangents, int start, int length) => tangents = Slice(inTangents, start, length);
        public void SetColors(Color[] inColors, int start, int length) => colors = Slice(inColors, start, length);
        public void SetColors(List<Color> inColors, int start, int length) => colors = Slice(inColors, start, length);
        public void SetColors(Color32[] inColors, int start, int length) => colors32 = Slice(inColors, start, length);
        public void SetColors(List<Color32> inColors, int start, int length) => colors32 = Slice(inColors, start, length);
        public void SetUVs(int channel, Vector2[] uvs, int start, int length) => SetUVArray(channel, Slice(uvs, start, length));
        public void SetUVs(int channel, List<Vector2> uvs, int start, int length) => SetUVArray(channel, Slice(uvs, start, length));
        public void SetTriangles(int[] triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(Slice(triangles, trianglesStart, trianglesLength), submesh, calculateBounds, baseVertex);
        public void SetTriangles(List<int> triangles, int trianglesStart, int trianglesLength, int submesh, bool calculateBounds = true, int baseVertex = 0)
            => SetTriangles(Slice(triangles, trianglesStart, trianglesLength), submesh, calculateBounds, baseVertex);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices?.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> result) { result.Clear(); result.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals?.ToArray();
        public void SetNormals(Vector3[] inNormals) => normals = inNormals;
        public void GetNormals(List<Vector3> result) { result.Clear(); result.AddRange(m_Normals); }
        public void SetTangents(List<Vector4> inTangents) => tangents = inTangents?.ToArray();
        public void SetTangents(Vector4[] inTangents) => tangents = inTangents;
        public void SetColors(List<Color> inColors) => colors = inColors?.ToArray();
        public void SetColors(Color[] inColors) => colors = inColors;
        public void SetColors(List<Color32> inColors) => colors32 = inColors?.ToArray();
        public void SetColors(Color32[] inColors) => colors32 = inColors;
        public void GetColors(List<Color> result) { result.Clear(); result.AddRange(m_Colors); }
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVArray(channel, uvs?.ToArray());
        public void SetUVs(int channel, Vector2[] uvs) => SetUVArray(channel, uvs);
        /// <summary>
        /// The cast to Vector2 drops z and w, so these overloads store only two-component UVs,
        /// whereas Unity keeps three- and four-component UV data.
        /// </summary>
        public void SetUVs(int channel, List<Vector3> uvs) => SetUVArray(channel, uvs?.Select(v => (Vector2)v).ToArray());
        public void SetUVs(int channel, List<Vector4> uvs) => SetUVArray(channel, uvs?.Select(v => (Vector2)v).ToArray());
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); uvs.AddRange(m_UV[channel]); }

        public void Clear() => Clear(true);
        /// <summary>
        /// keepVertexLayout is ignored because this stub has no vertex layout; every attribute
        /// array and all submeshes are reset either way.
        /// </summary>
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = Array.Empty<Vector3>(); m_Normals = Array.Empty<Vector3>(); m_Tangents = Array.Empty<Vector4>(); m_Colors = Array.Empty<Color>();
            for (int i = 0; i < m_UV.Length; i++) m_UV[i] = Array.Empty<Vector2>();
            m_SubMeshes = new List<int[]> { Array.Empty<int>() };
            m_Topology = new List<MeshTopology> { MeshTopology.Triangles };
            m_Bounds = default;
            m_Version++;
        }

        public void RecalculateBounds() => RecalculateBounds(MeshUpdateFlags.Default);
        public void RecalculateBounds(MeshUpdateFlags flags)
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            Vector3 mn = m_Vertices[0], mx = m_Vertices[0];
            foreach (var v in m_Vertices) { mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
            m_Bounds = new Bounds((mn + mx) * 0.5f, mx - mn);
        }

        public void RecalculateNormals() => RecalculateNormals(MeshUpdateFlags.Default);
        public void RecalculateNormals(MeshUpdateFlags flags)
        {
            var n = new Vector3[m_Vertices.Length];
            for (int s = 0; s < m_SubMeshes.Count; s++)
            {
                if (m_Topology[s] != MeshTopology.Triangles) continue;
                var t = m_SubMeshes[s];
                for (int i = 0; i + 2 < t.Length; i += 3)
                {
                    int a = t[i], b = t[i + 1], c = t[i + 2];
                    if (a >= n.Length || b >= n.Length || c >= n.Length) continue;
                    Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += face; n[b] += face; n[c] += face;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }

        public void RecalculateTangents() => RecalculateTangents(MeshUpdateFlags.Default);
        /// <summary>
        /// Each tangent here is only a unit vector perpendicular to the normal, built against the
        /// up axis (forward when the normal is near vertical), with w fixed at 1; UVs are never
        /// read, unlike Unity, which derives tangents from the UV layout.
        /// </summary>
        public void RecalculateTangents(MeshUpdateFlags flags)
        {
            var tan = new Vector4[m_Vertices.Length];
            if (m_Normals.Length != m_Vertices.Length) RecalculateNormals();
            for (int i = 0; i < tan.Length; i++)
            {
                Vector3 nrm = m_Normals[i];
                Vector3 t = Vector3.Cross(nrm, Mathf.Abs(nrm.y) < 0.99f ? Vector3.up : Vector3.forward).normalized;
                tan[i] = new Vector4(t.x, t.y, t.z, 1f);
            }
            m_Tangents = tan;
        }
        /// <summary>
        /// Empty body, and GetUVDistributionMetric below returns a fixed 1, whereas Unity computes
        /// a metric for each UV set.
        /// </summary>
        public void RecalculateUVDistributionMetrics(float uvAreaThreshold = 1e-9f) { }
        public float GetUVDistributionMetric(int uvSetIndex) => 1f;

        public void MarkDynamic() { }
        public void MarkModified() { }
        /// <summary>
        /// markNoLongerReadable is ignored and nothing is uploaded; in Unity, passing true frees
        /// the CPU copy, after which the mesh data can no longer be read.
        /// </summary>
        public void UploadMeshData(bool markNoLongerReadable) { }
        /// <summary>
        /// These three do nothing in this stub, while Unity reorders the index and vertex buffers
        /// for the GPU.
        /// </summary>
        public void Optimize() { }
        public void OptimizeIndexBuffers() { }
        public void OptimizeReorderVertexBuffer() { }

        public void CombineMeshes(CombineInstance[] combine) => CombineMeshes(combine, true, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes) => CombineMeshes(combine, mergeSubMeshes, true, false);
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices) => CombineMeshes(combine, mergeSubMeshes, useMatrices, false);
        /// <summary>
        /// Carries over only positions, normals, the first UV channel and colors, so tangents and
        /// the other UV channels are lost; hasLightmapData and the lightmap offsets are ignored.
        /// Unity's CombineMeshes keeps those attributes and applies lightmap scale and offset when
        /// asked.
        /// </summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices, bool hasLightmapData)
        {
            var verts = new List<Vector3>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>(); var cols = new List<Color>();
            var subs = new List<int[]>();
            var merged = new List<int>();
            foreach (var ci in combine)
            {
                var m = ci.mesh;
                if (m == null) continue;
                int baseV = verts.Count;
                var mat = ci.transform;
                // A transform left at its all-zero default is treated here as no transform,
                // whereas Unity applies the matrix as given.
                bool useM = useMatrices && !(mat == default(Matrix4x4));
                foreach (var v in m.m_Vertices) verts.Add(useM ? mat.MultiplyPoint3x4(v) : v);
                for (int i = 0; i < m.m_Vertices.Length; i++)
                {
                    norms.Add(i < m.m_Normals.Length ? (useM ? mat.MultiplyVector(m.m_Normals[i]).normalized : m.m_Normals[i]) : Vector3.up);
                    uvs.Add(i < m.m_UV[0].Length ? m.m_UV[0][i] : Vector2.zero);
                    cols.Add(i < m.m_Colors.Length ? m.m_Colors[i] : Color.white);
                }
                var tri = m.GetTriangles(Math.Min(ci.subMeshIndex, m.subMeshCount - 1)).Select(i => i + baseV).ToArray();
                if (mergeSubMeshes) merged.AddRange(tri); else subs.Add(tri);
            }
            if (verts.Count > 65535) indexFormat = IndexFormat.UInt32;
            m_Version++;
            Clear();
            m_Vertices = verts.ToArray();
            m_Normals = norms.ToArray();
            m_UV[0] = uvs.ToArray();
            m_Colors = cols.ToArray();
            if (mergeSubMeshes) { m_SubMeshes = new List<int[]> { merged.ToArray() }; m_Topology = new List<MeshTopology> { MeshTopology.Triangles }; }
            else
            {
                m_SubMeshes = subs.Count > 0 ? subs : new List<int[]> { Array.Empty<int>() };
                m_Topology = m_SubMeshes.Select(_ => MeshTopology.Triangles).ToList();
            }
            RecalculateBounds();
        }

        /// <summary>
        /// Blend shapes are not stored in this stub, so every frame weight reads as 0 and clearing
        /// does nothing, unlike Unity.
        /// </summary>
        public float GetBlendShapeFrameWeight(int shapeIndex, int frameIndex) => 0f;
        public void ClearBlendShapes() { }

        internal override Object CloneAsset()
        {
            var c = (Mesh)base.CloneAsset();
            c.m_SubMeshes = m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
            c.m_Topology = m_Topology.ToList();
            c.m_UV = (Vector2[][])m_UV.Clone();
            return c;
        }

        // raw access for the physics stand-in's mesh raycast
        internal Vector3[] RawVertices => m_Vertices;
        internal IEnumerable<int[]> RawSubMeshes => m_SubMeshes;

        internal static Mesh Primitive(PrimitiveType type)
        {
            var m = new Mesh { name = type.ToString() };
            Vector3 size;
            switch (type)
            {
                case PrimitiveType.Plane:
                    m.m_Vertices = new[] { new Vector3(-5, 0, -5), new Vector3(5, 0, -5), new Vector3(-5, 0, 5), new Vector3(5, 0, 5) };
                    m.m_Normals = Enumerable.Repeat(Vector3.up, 4).ToArray();
                    m.m_UV[0] = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                    m.m_SubMeshes[0] = new[] { 0, 2, 1, 1, 2, 3 };
                    m.RecalculateBounds();
                    return m;
                case PrimitiveType.Quad:
                    m.m_Vertices = new[] { new Vector3(-0.5f, -0.5f, 0), new Vector3(0.5f, -0.5f, 0), new Vector3(-0.5f, 0.5f, 0), new Vector3(0.5f, 0.5f, 0) };
                    m.m_Normals = Enumerable.Repeat(Vector3.back, 4).ToArray();
                    m.m_UV[0] = new[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
                    m.m_SubMeshes[0] = new[] { 0, 2, 1, 1, 2, 3 };
                    m.RecalculateBounds();
                    return m;
                case PrimitiveType.Capsule: case PrimitiveType.Cylinder: size = new Vector3(1f, 2f, 1f); break;
                default: size = Vector3.one; break;
            }
            // a box of the primitive's size: enough for bounds, colliders and the mesh raycast
            Vector3 h = size * 0.5f;
            var verts = new List<Vector3>(); var tris = new List<int>(); var norms = new List<Vector3>(); var uvs = new List<Vector2>();
            void Face(Vector3 n, Vector3 u, Vector3 v)
            {
                int b = verts.Count;
                Vector3 c = Vector3.Scale(n, h);
                Vector3 hu = Vector3.Scale(u, h), hv = Vector3.Scale(v, h);
                verts.Add(c - hu - hv); verts.Add(c + hu - hv); verts.Add(c - hu + hv); verts.Add(c + hu + hv);
                for (int i = 0; i < 4; i++) norms.Add(n);
                uvs.Add(new Vector2(0, 0)); uvs.Add(new Vector2(1, 0)); uvs.Add(new Vector2(0, 1)); uvs.Add(new Vector2(1, 1));
                tris.AddRange(new[] { b, b + 2, b + 1, b + 1, b + 2, b + 3 });
            }
            Face(Vector3.forward, Vector3.left, Vector3.up); Face(Vector3.back, Vector3.right, Vector3.up);
            Face(Vector3.up, Vector3.right, Vector3.forward); Face(Vector3.down, Vector3.right, Vector3.back);
            Face(Vector3.right, Vector3.forward, Vector3.up); Face(Vector3.left, Vector3.back, Vector3.up);
            m.m_Vertices = verts.ToArray(); m.m_Normals = norms.ToArray(); m.m_UV[0] = uvs.ToArray();
            m.m_SubMeshes[0] = tris.ToArray();
            m.RecalculateBounds();
            return m;
        }
    }
}
