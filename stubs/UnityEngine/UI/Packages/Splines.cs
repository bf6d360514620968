// Stands in for the Splines package (UnityEngine.Splines) and the Unity.Mathematics types it takes: knots and splines kept as data.
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS8981 // the package's own lower-case type names
namespace Unity.Mathematics
{
    /// <summary>
    /// This type has only fields, a constructor and Vector3 conversions. Unity.Mathematics' float3
    /// also has arithmetic operators.
    /// </summary>
    public struct float3
    {
        public float x, y, z;

        public float3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static implicit operator float3(Vector3 v) => new float3(v.x, v.y, v.z);

        public static implicit operator Vector3(float3 v) => new Vector3(v.x, v.y, v.z);
    }

    public struct quaternion
    {
        /// <summary>
        /// This stub keeps x, y, z and w as fields, whereas Unity.Mathematics stores a quaternion
        /// in a float4 value field, so code that uses these fields builds only against the stub.
        /// </summary>
        public float x, y, z, w;

        public quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static implicit operator Quaternion(quaternion q) => new Quaternion(q.x, q.y, q.z, q.w);
    }
}

#pragma warning restore CS8981

namespace UnityEngine.Splines
{
    using Unity.Mathematics;

    public struct BezierKnot
    {
        public float3 Position;
        public float3 TangentIn;
        public float3 TangentOut;
        public quaternion Rotation;

        public BezierKnot(float3 position, float3 tangentIn, float3 tangentOut, quaternion rotation)
        {
            Position = position;
            TangentIn = tangentIn;
            TangentOut = tangentOut;
            Rotation = rotation;
        }
    }

    public class Spline
    {
        readonly List<BezierKnot> m_Knots;

        public Spline(IEnumerable<BezierKnot> knots, bool closed = false)
        {
            m_Knots = new List<BezierKnot>(knots);
            Closed = closed;
        }

        public bool Closed { get; set; }

        public int Count => m_Knots.Count;

        /// <summary>
        /// This indexer is read-only, unlike Unity's Spline indexer, which can also replace a knot.
        /// </summary>
        public BezierKnot this[int index] => m_Knots[index];

        /// <summary>Converts a place on the spline between knot index, distance and normalized distance; each
        /// curve's length is summed from points sampled along it.</summary>
        public float ConvertIndexUnit(float t, PathIndexUnit fromPathUnit, PathIndexUnit targetPathUnit)
        {
            int curves = Closed ? Count : System.Math.Max(Count - 1, 0);
            var lengths = new float[curves];
            float total = 0f;
            for (int i = 0; i < curves; i++)
            {
                BezierKnot a = m_Knots[i], b = m_Knots[(i + 1) % Count];
                Vector3 p0 = a.Position, p1 = (Vector3)a.Position + (Quaternion)a.Rotation * a.TangentOut;
                Vector3 p2 = (Vector3)b.Position + (Quaternion)b.Rotation * b.TangentIn, p3 = b.Position, last = p0;
                for (int s = 1; s <= 32; s++)
                {
                    float u = s / 32f, v = 1f - u;
                    Vector3 point = v * v * v * p0 + 3f * v * v * u * p1 + 3f * v * u * u * p2 + u * u * u * p3;
                    lengths[i] += Vector3.Distance(last, point);
                    last = point;
                }
                total += lengths[i];
            }
            float distance = fromPathUnit == PathIndexUnit.Distance ? t : fromPathUnit == PathIndexUnit.Normalized ? t * total : 0f;
            if (fromPathUnit == PathIndexUnit.Knot)
                for (int i = 0; i < curves && i < t; i++)
                    distance += lengths[i] * System.Math.Min(1f, t - i);
            if (targetPathUnit == PathIndexUnit.Distance) return distance;
            if (targetPathUnit == PathIndexUnit.Normalized) return total > 0f ? distance / total : 0f;
            float knot = 0f;
            for (int i = 0; i < curves; i++, knot++)
            {
                if (distance <= lengths[i]) return knot + (lengths[i] > 0f ? distance / lengths[i] : 0f);
                distance -= lengths[i];
            }
            return knot;
        }
    }

    public enum PathIndexUnit
    {
        Distance,
        Normalized,
        Knot
    }

    public class SplineContainer : MonoBehaviour
    {
        /// <summary>The container's first spline; its knots are in the container's local space.</summary>
        public Spline Spline { get; set; }
    }
}
