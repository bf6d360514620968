// Stands in for the Splines package (UnityEngine.Splines) and the Unity.Mathematics types it takes: knots and splines kept as data.
using System.Collections.Generic;
using UnityEngine;

#pragma warning disable CS8981 // the package's own lower-case type names
namespace Unity.Mathematics
{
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

        public BezierKnot this[int index] => m_Knots[index];
    }

    public class SplineContainer : MonoBehaviour
    {
        /// <summary>The container's first spline; its knots are in the container's local space.</summary>
        public Spline Spline { get; set; }
    }
}
