using System.Collections.Generic;
using UnityEngine;

namespace IxveTo
{
    /// <summary>
    /// Shared ring buffer of maxMarks skid segments, rebuilt into one mesh. Callers pass the index
    /// that AddSkidMark returned as lastIndex of their next call, or -1 to start a new skid.
    /// </summary>
    public class Skidmarks_Manager : MonoBehaviour
    {
        public int maxMarks = 1024;
        public float markWidth = 0.275f;
        public float groundOffset = 0.02f;
        public float minDistance = 0.1f;

        [Header("Look")]
        public Color markColor = new Color(0.08f, 0.08f, 0.08f, 1.0f);
        [Range(0.0f, 1.0f)]
        public float maxOpacity = 0.55f;
        public float markLifetime = 2.0f;

        private class markSection
        {
            public float intensity;
            public int lastIndex;
            public float creationTime;
            public Vector3 pos = Vector3.zero;
            public Vector3 normal = Vector3.zero;
            public Vector4 tangent = Vector4.zero;
            public Vector3 posl = Vector3.zero;
            public Vector3 posr = Vector3.zero;
            public int strokeId = -1;
        }

        // A "stroke" is one contiguous skid gesture: a run of consecutive segments that
        // each point back at the previous one via lastIndex. Lifetime is tracked per
        // stroke rather than per segment so a long continuous skid (e.g. emergency-brake
        // hold) fades on one shared clock and disappears all at once, instead of its
        // oldest end crawling away underneath a still-freshly-created tail.
        private int currentStrokeId = -1;
        private Dictionary<int, float> strokeLastTouch = new Dictionary<int, float>();
        private List<int> expiredStrokesBuffer = new List<int>();

        private bool hasActiveMarks;

        private int numMarks;
        private markSection[] skidmarks;
        private bool updated;

        // Reusable per-frame mesh upload buffers. They only ever grow and are reused
        // across frames, so no new arrays are allocated per frame once they are large
        // enough.
        private Vector3[] vertBuf;
        private Vector3[] normalBuf;
        private Vector4[] tangentBuf;
        private Color[] colorBuf;
        private Vector2[] uvBuf;
        private int[] triBuf;

        void Start()
        {
            // Segment positions are world coordinates written straight into the mesh, so the
            // object is kept at the origin.
            if (transform.position != Vector3.zero)
            {
                transform.position = Vector3.zero;
            }
            // The string must match the CleanOldMarks method name. The first run is 1s after
            // Start.
            InvokeRepeating("CleanOldMarks", 1.0f, 0.5f);
        }

        void Update()
        {
            // Opacity depends on the current time, so the mesh is rebuilt every frame while any
            // mark is drawn.
            if (hasActiveMarks)
            {
                updated = true;
            }
        }

        void Awake()
        {
            skidmarks = new markSection[maxMarks];
            for (int i = 0; i < maxMarks; i++)
            {
                skidmarks[i] = new markSection();
            }

            if (GetComponent<MeshFilter>().mesh == null)
            {
                GetComponent<MeshFilter>().mesh = new Mesh();
            }
        }

        public int AddSkidMark(Vector3 pos, Vector3 normal, float intensity, int lastIndex)
        {
            if (intensity > 1.0f)
            {
                intensity = 1.0f;
            }
            // A negative intensity adds nothing. The returned -1, if passed back, starts a fresh
            // skid.
            if (intensity < 0)
            {
                return -1;
            }

            // numMarks counts every write, so slots are reused oldest first. With maxMarks 1024,
            // the write with global index 1030 lands in slot 6.
            markSection curr = skidmarks[numMarks % maxMarks];

            float p = groundOffset;
            pos = pos + normal * p;

            curr.pos = pos;
            curr.normal = normal;
            curr.intensity = intensity;
            curr.lastIndex = lastIndex;
            curr.creationTime = Time.time;

            // lastIndex == -1 means this segment starts a brand-new skid gesture.
            // Any other lastIndex means it just continues whatever stroke that previous
            // segment already belongs to, so we inherit its strokeId rather than
            // starting a new one.
            if (lastIndex == -1)
            {
                currentStrokeId++;
                curr.strokeId = currentStrokeId;
            }
            else
            {
                curr.strokeId = skidmarks[lastIndex % maxMarks].strokeId;
            }

            // Refreshed on every single segment (new or continued), so a skid that's still
            // actively being laid keeps its whole stroke alive indefinitely — the clock only
            // starts running at the moment the car stops touching that stroke again.
            strokeLastTouch[curr.strokeId] = curr.creationTime;

            if (lastIndex != -1)
            {
                bool isOnlyMark = false;
                markSection last = skidmarks[lastIndex % maxMarks];
                // Edges run across the direction of travel, half of markWidth to each side: 0.1375
                // for 0.275. When the two positions coincide, the normalized cross is zero and
                // both edges collapse onto pos.
                Vector3 cross = Vector3.Cross(curr.pos - last.pos, normal).normalized;
                curr.posl = curr.pos + cross * markWidth * 0.5f;
                curr.posr = curr.pos - cross * markWidth * 0.5f;
                curr.tangent = new Vector4(cross.x, cross.y, cross.z, 1.0f);
                // A stroke's first segment had no direction of its own, so it takes its tangent
                // and edge points from this second one.
                if (last.lastIndex == -1)
                {
                    isOnlyMark = true;
                }
                if (isOnlyMark)
                {
                    last.tangent = curr.tangent;
                    last.posl = curr.pos + cross * markWidth * 0.5f;
                    last.posr = curr.pos - cross * markWidth * 0.5f;
                }
            }
            numMarks++;

            updated = true;
            hasActiveMarks = true;

            return numMarks - 1;
        }

        // Invoked every 0.5s.
        private void CleanOldMarks()
        {
            if (!hasActiveMarks)
            {
                return;
            }

            bool needsRebuild = false;
            float now = Time.time;

            // Find every stroke whose whole gesture has gone fully quiet. A stroke still
            // being actively extended keeps refreshing its own timestamp above, so this
            // only ever catches strokes that have genuinely been idle for the full
            // markLifetime — never a segment that just happens to be old within a skid
            // that's still very much alive and growing at its tail end.
            expiredStrokesBuffer.Clear();
            foreach (KeyValuePair<int, float> kv in strokeLastTouch)
            {
                // With markLifetime 2 and a last touch at 10s, the stroke expires on the first
                // check after 12s, up to 0.5s later.
                if (now - kv.Value > markLifetime)
                {
                    expiredStrokesBuffer.Add(kv.Key);
                }
            }

            if (expiredStrokesBuffer.Count > 0)
            {
                // A stroke's segments are often not back-to-back slots in this buffer
                // (new segments keep landing at the next global index, regardless of
                // whose stroke they belong to), so fading a whole stroke means checking
                // every slot once.
                for (int i = 0; i < maxMarks; i++)
                {
                    if (skidmarks[i].intensity > 0f && expiredStrokesBuffer.Contains(skidmarks[i].strokeId))
                    {
                        skidmarks[i].intensity = 0.0f;
                        // A lastIndex of -1 drops the segment from the mesh, since LateUpdate only
                        // draws segments with a predecessor.
                        skidmarks[i].lastIndex = -1;
                        needsRebuild = true;
                    }
                }
                for (int i = 0; i < expiredStrokesBuffer.Count; i++)
                {
                    // Stroke ids are never reused here, so removed entries are not needed again
                    // and the dictionary only holds live strokes.
                    strokeLastTouch.Remove(expiredStrokesBuffer[i]);
                }
            }

            if (needsRebuild)
            {
                updated = true;
            }
        }

        void LateUpdate()
        {
            if (!updated)
            {
                return;
            }
            updated = false;

            Mesh mesh = GetComponent<MeshFilter>().mesh;
            mesh.Clear();

            int activeCount = 0;
            // This count and the fill loop below must use the same test; otherwise j runs past
            // vertexCount or leaves entries unfilled. A segment is drawn only if lastIndex exceeds
            // numMarks - maxMarks: with 1024 and 1100, above 76.
            for (int i = 0; i < numMarks && i < maxMarks; i++)
            {
                if (skidmarks[i].lastIndex != -1 && skidmarks[i].lastIndex > numMarks - maxMarks)
                {
                    activeCount++;
                }
            }

            if (activeCount == 0)
            {
                hasActiveMarks = false;
                return;
            }

            // Each drawn segment is one quad: 4 vertices and 6 triangle indices.
            int vertexCount = activeCount * 4;
            int triCount = activeCount * 6;

            // Grow-only resize of the shared reusable buffers -- Array.Resize allocates a
            // new array only when the current length doesn't already cover the requested
            // size. The region actually used by this frame's upload (0 .. vertexCount/triCount)
            // is then filled and uploaded explicitly with that exact count.
            if (vertBuf == null || vertBuf.Length < vertexCount)
            {
                // The five vertex buffers are grown together and must stay the same length, since
                // only vertBuf is checked.
                System.Array.Resize(ref vertBuf, vertexCount);
                System.Array.Resize(ref normalBuf, vertexCount);
                System.Array.Resize(ref tangentBuf, vertexCount);
                System.Array.Resize(ref colorBuf, vertexCount);
                System.Array.Resize(ref uvBuf, vertexCount);
            }
            if (triBuf == null || triBuf.Length < triCount)
            {
                System.Array.Resize(ref triBuf, triCount);
            }

            Vector3[] vertices = vertBuf;
            Vector3[] normals = normalBuf;
            Vector4[] tangents = tangentBuf;
            Color[] colors = colorBuf;
            Vector2[] uvs = uvBuf;
            int[] tris = triBuf;

            int j = 0;
            for (int i = 0; i < numMarks && i < maxMarks; i++)
            {
                if (skidmarks[i].lastIndex == -1 || skidmarks[i].lastIndex <= numMarks - maxMarks)
                {
                    continue;
                }

                markSection mk = skidmarks[i];
                markSection mkl = skidmarks[mk.lastIndex % maxMarks];

                // strokeStart holds the stroke's last touch time, so fading begins only once the
                // skid stops being extended.
                if (!strokeLastTouch.TryGetValue(mk.strokeId, out float strokeStart))
                {
                    // Never explode on a missing entry -- fall back to the segment's
                    // own creation time.
                    strokeStart = mk.creationTime;
                }
                float elapsed = Time.time - strokeStart;
                // The fade is linear over markLifetime. With 2s and 0.5s elapsed the fade is 0.75,
                // so intensity 0.8 and maxOpacity 0.55 give alpha 0.33.
                float strokeFade = Mathf.Clamp01(1f - elapsed / markLifetime);
                float opacity = mk.intensity * strokeFade * maxOpacity;

                vertices[j * 4 + 0] = mkl.posl;
                vertices[j * 4 + 1] = mkl.posr;
                vertices[j * 4 + 2] = mk.posl;
                vertices[j * 4 + 3] = mk.posr;

                normals[j * 4 + 0] = mkl.normal;
                normals[j * 4 + 1] = mkl.normal;
                normals[j * 4 + 2] = mk.normal;
                normals[j * 4 + 3] = mk.normal;

                tangents[j * 4 + 0] = mkl.tangent;
                tangents[j * 4 + 1] = mkl.tangent;
                tangents[j * 4 + 2] = mk.tangent;
                tangents[j * 4 + 3] = mk.tangent;

                Color c = new Color(markColor.r, markColor.g, markColor.b, opacity);
                colors[j * 4 + 0] = c;
                colors[j * 4 + 1] = c;
                colors[j * 4 + 2] = c;
                colors[j * 4 + 3] = c;

                uvs[j * 4 + 0] = new Vector2(0.0f, 0.0f);
                uvs[j * 4 + 1] = new Vector2(1.0f, 0.0f);
                uvs[j * 4 + 2] = new Vector2(0.0f, 1.0f);
                uvs[j * 4 + 3] = new Vector2(1.0f, 1.0f);

                // The slot order yields triangles 0-2-1 and 2-3-1. That winding decides which side
                // faces front.
                tris[j * 6 + 0] = j * 4 + 0;
                tris[j * 6 + 2] = j * 4 + 1;
                tris[j * 6 + 1] = j * 4 + 2;
                tris[j * 6 + 3] = j * 4 + 2;
                tris[j * 6 + 5] = j * 4 + 1;
                tris[j * 6 + 4] = j * 4 + 3;

                j++;
            }

            // Explicit-count uploads: only the first vertexCount/triCount entries of each
            // (possibly larger, reused-across-frames) array are uploaded, so stale data
            // past the used region is never read.
            mesh.SetVertices(vertices, 0, vertexCount);
            mesh.SetNormals(normals, 0, vertexCount);
            mesh.SetTangents(tangents, 0, vertexCount);
            mesh.SetColors(colors, 0, vertexCount);
            mesh.SetUVs(0, uvs, 0, vertexCount);
            mesh.SetTriangles(tris, 0, triCount, 0, true, 0);
        }
    }
}
