using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// The off-road sibling of Skidmarks_Manager: a ring buffer of maxMarks tyre-mark points left
    /// in dirt, sand or grass, drawn as one mesh of quads coloured for the surface. A caller
    /// passes the index AddTireMark returned as lastIndex of its next call, or -1 to start a new
    /// trail; OffRoadTireMarkPoint spaces its points at least minMarkSpacing apart. Marks fade out
    /// over markLifetime.
    /// </summary>
    [RequireComponent(typeof(MeshFilter), typeof(MeshRenderer))]
    public class OffRoadTireMarks_Manager : MonoBehaviour
    {
        public int maxMarks = 512;
        public float markWidth = 0.3f;
        public float groundOffset = 0.03f;
        public float minMarkSpacing = 0.25f;
        public float markLifetime = 6f;
        [Range(0f, 1f)]
        public float maxOpacity = 0.6f;

        [Header("Surface Colours")]
        public Color dirtColor = new Color(0.32f, 0.24f, 0.15f, 1f);
        public Color grassColor = new Color(0.18f, 0.25f, 0.1f, 1f);

        class Mark
        {
            public Vector3 pos;
            public Vector3 normal;
            public Vector3 left;
            public Vector3 right;
            public Color color;
            public float intensity;
            public float time;
            public int lastIndex = -1;
        }

        Mark[] marks;
        int numMarks;
        bool updated;

        Vector3[] vertices;
        Vector3[] normals;
        Color[] colors;
        Vector2[] uvs;
        int[] triangles;

        protected void Awake()
        {
            marks = new Mark[Mathf.Max(1, maxMarks)];
            for (int i = 0; i < marks.Length; i++) marks[i] = new Mark();

            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter.mesh == null) filter.mesh = new Mesh();
        }

        /// <summary>Adds one mark point and returns its index, or -1 (start over) for a negative intensity.</summary>
        public int AddTireMark(Vector3 pos, Vector3 normal, OffRoadSurfaceKind surface, float intensity, int lastIndex)
        {
            if (intensity < 0f) return -1;
            // An index that has since been overwritten by newer marks no longer chains.
            if (lastIndex < numMarks - marks.Length) lastIndex = -1;

            Mark mark = marks[numMarks % marks.Length];
            mark.pos = pos + normal * groundOffset;
            mark.normal = normal;
            mark.color = surface == OffRoadSurfaceKind.Grass ? grassColor : dirtColor;
            mark.intensity = Mathf.Min(intensity, 1f);
            mark.time = Time.time;
            mark.lastIndex = lastIndex;

            if (lastIndex != -1)
            {
                Mark last = marks[lastIndex % marks.Length];
                Vector3 across = Vector3.Cross(mark.pos - last.pos, normal).normalized * (markWidth * 0.5f);
                mark.left = mark.pos + across;
                mark.right = mark.pos - across;
                // A trail's first point had no direction yet, so it takes this one's.
                if (last.lastIndex == -1)
                {
                    last.left = last.pos + across;
                    last.right = last.pos - across;
                }
            }
            else
            {
                mark.left = mark.pos;
                mark.right = mark.pos;
            }

            numMarks++;
            updated = true;
            return numMarks - 1;
        }

        protected void Update()
        {
            // Opacity follows the marks' age, so the mesh is rebuilt while any mark is still visible.
            if (numMarks > 0) updated = true;
        }

        protected void LateUpdate()
        {
            if (!updated) return;
            updated = false;

            int count = Mathf.Min(numMarks, marks.Length);
            int quads = 0;
            float now = Time.time;
            for (int i = 0; i < count; i++)
            {
                if (Visible(marks[i], now)) quads++;
            }

            Mesh mesh = GetComponent<MeshFilter>().mesh;
            mesh.Clear();
            if (quads == 0) return;

            if (vertices == null || vertices.Length < quads * 4)
            {
                vertices = new Vector3[quads * 4];
                normals = new Vector3[quads * 4];
                colors = new Color[quads * 4];
                uvs = new Vector2[quads * 4];
                triangles = new int[quads * 6];
            }

            int q = 0;
            for (int i = 0; i < count; i++)
            {
                Mark mark = marks[i];
                if (!Visible(mark, now)) continue;
                Mark last = marks[mark.lastIndex % marks.Length];

                Color color = mark.color;
                color.a = mark.intensity * maxOpacity * Mathf.Clamp01(1f - (now - mark.time) / markLifetime);

                int v = q * 4;
                vertices[v] = last.left;
                vertices[v + 1] = last.right;
                vertices[v + 2] = mark.left;
                vertices[v + 3] = mark.right;
                normals[v] = normals[v + 1] = last.normal;
                normals[v + 2] = normals[v + 3] = mark.normal;
                colors[v] = colors[v + 1] = colors[v + 2] = colors[v + 3] = color;
                uvs[v] = new Vector2(0f, 0f);
                uvs[v + 1] = new Vector2(1f, 0f);
                uvs[v + 2] = new Vector2(0f, 1f);
                uvs[v + 3] = new Vector2(1f, 1f);

                int t = q * 6;
                triangles[t] = v;
                triangles[t + 1] = v + 2;
                triangles[t + 2] = v + 1;
                triangles[t + 3] = v + 2;
                triangles[t + 4] = v + 3;
                triangles[t + 5] = v + 1;
                q++;
            }

            mesh.SetVertices(vertices, 0, quads * 4);
            mesh.SetNormals(normals, 0, quads * 4);
            mesh.SetColors(colors, 0, quads * 4);
            mesh.SetUVs(0, uvs, 0, quads * 4);
            mesh.SetTriangles(triangles, 0, quads * 6, 0, true, 0);
        }

        /// <summary>A mark is drawn while it chains to a point still in the buffer and has not faded.</summary>
        bool Visible(Mark mark, float now)
        {
            return mark.lastIndex != -1
                && mark.lastIndex >= numMarks - marks.Length
                && now - mark.time < markLifetime;
        }
    }
}
