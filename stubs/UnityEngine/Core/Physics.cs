// Stands in for Unity's 3D physics, plainly: Rigidbody moves by its velocity each FixedUpdate (gravity with useGravity, no solver),
// a moving body is pushed out of static solid colliders (no friction, no bounce), colliders are oriented boxes (spheres
// exact, capsules and meshes by their box), overlaps send trigger/collision messages, raycasts test those boxes (and
// mesh triangles) and skip a collider that holds the ray's start.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Acceleration = 5, Impulse = 1, VelocityChange = 2 }
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8, FreezeRotationX = 16, FreezeRotationY = 32,
        FreezeRotationZ = 64, FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126,
    }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }
    public enum PhysicsMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }
    public enum SimulationMode { FixedUpdate, Update, Script }
    public enum CapsuleDirection { XAxis = 0, YAxis = 1, ZAxis = 2 }

    public class PhysicsMaterial : Object
    {
        public PhysicsMaterial() { }
        public PhysicsMaterial(string name) { this.name = name; }
        public float dynamicFriction { get; set; } = 0.6f;
        public float staticFriction { get; set; } = 0.6f;
        public float bounciness { get; set; }
        public PhysicsMaterialCombine frictionCombine { get; set; }
        public PhysicsMaterialCombine bounceCombine { get; set; }
    }

    [Serializable]
    public struct LayerMask
    {
        int m_Mask;
        public int value { get => m_Mask; set => m_Mask = value; }
        public static implicit operator int(LayerMask mask) => mask.m_Mask;
        public static implicit operator LayerMask(int intVal) => new LayerMask { m_Mask = intVal };

        static readonly string[] s_Layers = new string[32];
        static LayerMask()
        {
            s_Layers[0] = "Default"; s_Layers[1] = "TransparentFX"; s_Layers[2] = "Ignore Raycast"; s_Layers[4] = "Water"; s_Layers[5] = "UI";
        }

        public static string LayerToName(int layer) => layer >= 0 && layer < 32 ? s_Layers[layer] ?? "" : "";
        /// <summary>The built-in layers, then each user layer name the code asks for gets the next free user layer (8..31), as the project's layer settings would define it.</summary>
        public static int NameToLayer(string layerName)
        {
            if (string.IsNullOrEmpty(layerName)) return -1;
            lock (s_Layers)
            {
                for (int i = 0; i < 32; i++) if (s_Layers[i] == layerName) return i;
                // Unity's NameToLayer returns -1 for a name that the project's layer settings do
                // not define; this stub instead claims the first free slot from 8 to 31 for any
                // new name, so GetMask also sets bits for names that Unity would skip.
                for (int i = 8; i < 32; i++) if (s_Layers[i] == null) { s_Layers[i] = layerName; return i; }
            }
            return -1;
        }
        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            if (layerNames == null) return 0;
            foreach (var n in layerNames)
            {
                int l = NameToLayer(n);
                if (l >= 0) mask |= 1 << l;
            }
            return mask;
        }
        public override string ToString() => m_Mask.ToString();
    }

    public struct RaycastHit
    {
        internal Collider m_Collider;
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector3 barycentricCoordinate { get; set; }
        public int triangleIndex { get; internal set; }
        /// <summary>
        /// The three texture and lightmap coordinates are always Vector2.zero here, where Unity
        /// gives the interpolated UVs at the hit point on a MeshCollider.
        /// </summary>
        public Vector2 textureCoord => Vector2.zero;
        public Vector2 textureCoord2 => Vector2.zero;
        public Vector2 lightmapCoord => Vector2.zero;
        public Collider collider => m_Collider;
        public int colliderInstanceID => m_Collider != null ? m_Collider.GetInstanceID() : 0;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        /// <summary>
        /// Always null in this stub, unlike Unity, which returns the ArticulationBody the hit
        /// collider belongs to.
        /// </summary>
        public ArticulationBody articulationBody => null;
        public Transform transform
        {
            get
            {
                if (m_Collider == null) return null;
                var rb = m_Collider.attachedRigidbody;
                return rb != null ? rb.transform : m_Collider.transform;
            }
        }
    }

    public sealed class ArticulationBody : Component { }

    public struct ContactPoint
    {
        internal Vector3 m_Point, m_Normal;
        internal Collider m_This, m_Other;
        internal float m_Separation;
        public Vector3 point => m_Point;
        public Vector3 normal => m_Normal;
        /// <summary>
        /// Always zero here, where Unity reports the impulse applied at this contact point.
        /// </summary>
        public Vector3 impulse => Vector3.zero;
        public Collider thisCollider => m_This;
        public Collider otherCollider => m_Other;
        public float separation => m_Separation;
    }

    public class Collision
    {
        internal Collider m_Collider;
        internal Vector3 m_RelativeVelocity;
        internal ContactPoint[] m_Contacts = Array.Empty<ContactPoint>();
        public Collider collider => m_Collider;
        public Rigidbody rigidbody => m_Collider != null ? m_Collider.attachedRigidbody : null;
        public ArticulationBody articulationBody => null;
        public Component body => rigidbody != null ? (Component)rigidbody : m_Collider;
        public Transform transform => rigidbody != null ? rigidbody.transform : m_Collider?.transform;
        public GameObject gameObject => m_Collider?.gameObject;
        public Vector3 relativeVelocity => m_RelativeVelocity;
        /// <summary>
        /// Always zero here, where Unity reports the total impulse applied to resolve the contact.
        /// </summary>
        public Vector3 impulse => Vector3.zero;
        public int contactCount => m_Contacts.Length;
        public ContactPoint[] contacts => (ContactPoint[])m_Contacts.Clone();
        public ContactPoint GetContact(int index) => m_Contacts[index];
        public int GetContacts(ContactPoint[] contacts)
        {
            int n = Math.Min(contacts.Length, m_Contacts.Length);
            Array.Copy(m_Contacts, contacts, n);
            return n;
        }
        public int GetContacts(List<ContactPoint> contacts) { contacts.Clear(); contacts.AddRange(m_Contacts); return m_Contacts.Length; }
    }

    public class Rigidbody : Component
    {
        internal Vector3 m_Velocity, m_AngularVelocity;
        internal Vector3 m_ForceAccum, m_TorqueAccum;
        internal Vector3? m_MovePosition;
        internal Quaternion? m_MoveRotation;
        bool m_Sleeping;
        Vector3? m_CenterOfMass;

        public Rigidbody() { Physics.Register(this); }

        public Vector3 linearVelocity { get => m_Velocity; set { m_Velocity = value; m_Sleeping = false; } }
        public Vector3 velocity { get => linearVelocity; set => linearVelocity = value; }
        public Vector3 angularVelocity { get => m_AngularVelocity; set { m_AngularVelocity = value; m_Sleeping = false; } }
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; }
        public float angularDamping { get; set; } = 0.05f;
        [Obsolete] public float drag { get => linearDamping; set => linearDamping = value; }
        [Obsolete] public float angularDrag { get => angularDamping; set => angularDamping = value; }
        public bool isKinematic { get; set; }
        public bool useGravity { get; set; } = true;
        public bool detectCollisions { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public bool freezeRotation
        {
            get => (constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => constraints = value ? constraints | RigidbodyConstraints.FreezeRotation : constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public RigidbodyInterpolation interpolation { get; set; }
        /// <summary>
        /// The mode is stored but never read: each body moves by velocity times dt in one jump, so
        /// a fast body can pass through a thin collider, which Unity's continuous modes prevent.
        /// </summary>
        public CollisionDetectionMode collisionDetectionMode { get; set; }
        public float maxAngularVelocity { get; set; } = 7f;
        public float maxLinearVelocity { get; set; } = 1e16f;
        public float maxDepenetrationVelocity { get; set; } = 1e32f;
        /// <summary>
        /// Nothing in this stub reads sleepThreshold, and a body sleeps only after an explicit
        /// Sleep() call, unlike Unity, which puts slow bodies to sleep on its own.
        /// </summary>
        public float sleepThreshold { get; set; } = 0.005f;
        public int solverIterations { get; set; } = 6;
        public int solverVelocityIterations { get; set; } = 1;
        public bool automaticCenterOfMass { get; set; } = true;
        public bool automaticInertiaTensor { get; set; } = true;
        /// <summary>
        /// This stays at Vector3.one and is never used by the integration, where Unity computes the
        /// tensor from the attached colliders and uses it to turn torque into angular acceleration.
        /// </summary>
        public Vector3 inertiaTensor { get; set; } = Vector3.one;
        public Quaternion inertiaTensorRotation { get; set; } = Quaternion.identity;
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }
        /// <summary>
        /// Without an explicit value this gives the local origin, where Unity computes the centre
        /// of mass from the attached colliders while automaticCenterOfMass is on.
        /// </summary>
        public Vector3 centerOfMass { get => m_CenterOfMass ?? Vector3.zero; set { m_CenterOfMass = value; automaticCenterOfMass = false; } }
        public void ResetCenterOfMass() { m_CenterOfMass = null; automaticCenterOfMass = true; }
        public void ResetInertiaTensor() { inertiaTensor = Vector3.one; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMass);
        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }

        public void MovePosition(Vector3 position) { m_MovePosition = position; }
        public void MoveRotation(Quaternion rot) { m_MoveRotation = rot; }
        public void Move(Vector3 position, Quaternion rotation) { m_MovePosition = position; m_MoveRotation = rotation; }
        public void Sleep() { m_Sleeping = true; m_Velocity = Vector3.zero; m_AngularVelocity = Vector3.zero; }
        public void WakeUp() => m_Sleeping = false;
        public bool IsSleeping() => m_Sleeping;

        public void AddForce(Vector3 force) => AddForce(force, ForceMode.Force);
        public void AddForce(float x, float y, float z) => AddForce(new Vector3(x, y, z), ForceMode.Force);
        public void AddForce(float x, float y, float z, ForceMode mode) => AddForce(new Vector3(x, y, z), mode);
        public void AddForce(Vector3 force, ForceMode mode)
        {
            if (isKinematic) return;
            m_Sleeping = false;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                case ForceMode.Force: m_ForceAccum += force / m; break;                // applied over the next step
                case ForceMode.Acceleration: m_ForceAccum += force; break;
                case ForceMode.Impulse: m_Velocity += force / m; break;
                case ForceMode.VelocityChange: m_Velocity += force; break;
            }
        }
        public void AddRelativeForce(Vector3 force) => AddForce(transform.TransformDirection(force), ForceMode.Force);
        public void AddRelativeForce(Vector3 force, ForceMode mode) => AddForce(transform.TransformDirection(force), mode);
        public void AddRelativeForce(float x, float y, float z) => AddRelativeForce(new Vector3(x, y, z));
        public void AddRelativeForce(float x, float y, float z, ForceMode mode) => AddRelativeForce(new Vector3(x, y, z), mode);

        public void AddTorque(Vector3 torque) => AddTorque(torque, ForceMode.Force);
        public void AddTorque(float x, float y, float z) => AddTorque(new Vector3(x, y, z), ForceMode.Force);
        public void AddTorque(float x, float y, float z, ForceMode mode) => AddTorque(new Vector3(x, y, z), mode);
        public void AddTorque(Vector3 torque, ForceMode mode)
        {
            if (isKinematic) return;
            m_Sleeping = false;
            float m = mass > 0f ? mass : 1f;
            switch (mode)
            {
                // Torque is divided by mass rather than by the inertia tensor, so the resulting
                // angular acceleration differs from Unity's for any body whose tensor is not one
                // per unit mass.
                case ForceMode.Force: m_TorqueAccum += torque / m; break;
                case ForceMode.Acceleration: m_TorqueAccum += torque; break;
                case ForceMode.Impulse: m_AngularVelocity += torque / m; break;
                case ForceMode.VelocityChange: m_AngularVelocity += torque; break;
            }
        }
        public void AddRelativeTorque(Vector3 torque) => AddTorque(transform.TransformDirection(torque), ForceMode.Force);
        public void AddRelativeTorque(Vector3 torque, ForceMode mode) => AddTorque(transform.TransformDirection(torque), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position) => AddForceAtPosition(force, position, ForceMode.Force);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
        {
            AddForce(force, mode);
            AddTorque(Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, 0f, ForceMode.Force);
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier) => AddExplosionForce(explosionForce, explosionPosition, explosionRadius, upwardsModifier, ForceMode.Force);
        /// <summary>
        /// upwardsModifier is ignored here, whereas Unity moves the apparent explosion point down
        /// by that amount. The falloff also measures distance to the centre of mass and not to the
        /// body's surface.
        /// </summary>
        public void AddExplosionForce(float explosionForce, Vector3 explosionPosition, float explosionRadius, float upwardsModifier, ForceMode mode)
        {
            Vector3 d = worldCenterOfMass - explosionPosition;
            float dist = d.magnitude;
            if (explosionRadius > 0f && dist > explosionRadius) return;
            float f = explosionRadius > 0f ? explosionForce * (1f - dist / explosionRadius) : explosionForce;
            AddForce((dist > 1e-5f ? d / dist : Vector3.up) * f, mode);
        }

        public Vector3 GetPointVelocity(Vector3 worldPoint) => m_Velocity + Vector3.Cross(m_AngularVelocity, worldPoint - worldCenterOfMass);
        public Vector3 GetRelativePointVelocity(Vector3 relativePoint) => GetPointVelocity(transform.TransformPoint(relativePoint));
        public Vector3 ClosestPointOnBounds(Vector3 position)
        {
            var cols = GetComponentsInChildren<Collider>();
            if (cols.Length == 0) return transform.position;
            var b = cols[0].bounds;
            foreach (var c in cols) b.Encapsulate(c.bounds);
            return b.ClosestPoint(position);
        }
        /// <summary>
        /// This casts one ray from the centre of mass, where Unity sweeps all of the body's
        /// colliders along the direction. A thin obstacle that the body's width would strike but
        /// the centre line misses gives no hit here.
        /// </summary>
        public bool SweepTest(Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Physics.Raycast(worldCenterOfMass, direction, out hitInfo, maxDistance, Physics.DefaultRaycastLayers, queryTriggerInteraction);

        // one plain integration step: forces and gravity change the velocity, damping applies, the body moves by its velocity
        internal void Integrate(float dt)
        {
            if (m_MovePosition.HasValue) { transform.position = m_MovePosition.Value; m_MovePosition = null; }
            if (m_MoveRotation.HasValue) { transform.rotation = m_MoveRotation.Value; m_MoveRotation = null; }
            if (isKinematic || m_Sleeping) { m_ForceAccum = m_TorqueAccum = Vector3.zero; return; }
            m_Velocity += (useGravity ? m_ForceAccum + Physics.gravity : m_ForceAccum) * dt;
            m_AngularVelocity += m_TorqueAccum * dt;
            m_ForceAccum = m_TorqueAccum = Vector3.zero;
            m_Velocity *= Mathf.Max(0f, 1f - dt * linearDamping);
            m_AngularVelocity *= Mathf.Max(0f, 1f - dt * angularDamping);
            var c = constraints;
            if ((c & RigidbodyConstraints.FreezePositionX) != 0) m_Velocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezePositionY) != 0) m_Velocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezePositionZ) != 0) m_Velocity.z = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationX) != 0) m_AngularVelocity.x = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationY) != 0) m_AngularVelocity.y = 0f;
            if ((c & RigidbodyConstraints.FreezeRotationZ) != 0) m_AngularVelocity.z = 0f;
            if (m_AngularVelocity.magnitude > maxAngularVelocity) m_AngularVelocity = m_AngularVelocity.normalized * maxAngularVelocity;
            if (m_Velocity.magnitude > maxLinearVelocity) m_Velocity = m_Velocity.normalized * maxLinearVelocity;
            if (m_Velocity.sqrMagnitude > 0f) transform.position += m_Velocity * dt;
            float w = m_AngularVelocity.magnitude;
            if (w > 1e-7f) transform.rotation = Quaternion.AngleAxis(w * dt * Mathf.Rad2Deg, m_AngularVelocity / w) * transform.rotation;
        }
    }

    public class Collider : Component
    {
        internal bool m_Enabled = true;
        public Collider() { Physics.Register(this); }

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get; set; }
        public float contactOffset { get; set; } = 0.01f;
        public bool providesContacts { get; set; }
        public int layerOverridePriority { get; set; }
        public LayerMask includeLayers { get; set; }
        public LayerMask excludeLayers { get; set; }
        public bool hasModifiableContacts { get; set; }
        public PhysicsMaterial sharedMaterial { get; set; }
        public PhysicsMaterial material
        {
            // This returns the shared material itself, creating and storing one when none is set.
            // A change made through it therefore affects every collider that shares it, whereas
            // Unity gives this collider its own copy.
            get => sharedMaterial ??= new PhysicsMaterial("Default (Instance)");
            set => sharedMaterial = value;
        }
        public Rigidbody attachedRigidbody => gameObject == null ? null : gameObject.GetComponentInParent<Rigidbody>(true);
        public ArticulationBody attachedArticulationBody => null;

        internal virtual Bounds LocalShapeBounds() => new Bounds(Vector3.zero, Vector3.zero);
        public Bounds bounds => Physics.TransformBounds(transform.localToWorldMatrix, LocalShapeBounds());

        internal bool Live => m_Enabled && !m_Destroyed && gameObject != null && !gameObject.IsAsset && gameObject.activeInHierarchy;

        public Vector3 ClosestPoint(Vector3 position) => Shape().ClosestPoint(position);
        public Vector3 ClosestPointOnBounds(Vector3 position) => bounds.ClosestPoint(position);
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
            => Physics.RaycastCollider(this, ray, maxDistance, out hitInfo);

        // the shape in world space: the local shape bounds in the transform's rotation and scale
        internal virtual WorldShape Shape()
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Bounds local = LocalShapeBounds();
            var s = new WorldShape { c = m.MultiplyPoint3x4(local.center) };
            Vector3 e = local.extents;
            for (int i = 0; i < 3; i++)
            {
                Vector3 col = new Vector3(m[0, i], m[1, i], m[2, i]);
                float len = col.magnitude;
                Vector3 axis = Vector3.zero; axis[i] = 1f;
                s.SetAxis(i, len > 1e-9f ? col / len : axis, Mathf.Abs(e[i]) * len);
            }
            return s;
        }

        // the shape's world-space test against a ray; a ray that starts inside the shape does not detect it, as in Unity
        internal virtual bool RayTest(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (!bounds.IntersectRay(ray, out float enter) || enter > maxDistance) return false;
            var s = Shape();
            Vector3 o = ray.origin - s.c;
            float tmin = 0f, tmax = maxDistance;
            int face = -1;
            bool inside = true;
            for (int i = 0; i < 3; i++)
            {
                Vector3 axis = s.Axis(i);
                float oi = Vector3.Dot(o, axis), di = Vector3.Dot(ray.direction, axis), ei = s.e[i];
                if (oi < -ei || oi > ei) inside = false;
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < -ei || oi > ei) return false;
                    continue;
                }
                float t1 = (-ei - oi) / di, t2 = (ei - oi) / di;
                if (t1 > t2) { float t = t1; t1 = t2; t2 = t; }
                if (t1 > tmin) { tmin = t1; face = i; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (inside || face < 0) return false;
            Vector3 n = s.Axis(face) * -Mathf.Sign(Vector3.Dot(ray.direction, s.Axis(face)));
            hit = new RaycastHit { m_Collider = this, point = ray.GetPoint(tmin), distance = tmin, normal = n };
            return true;
        }
    }

    // a collider's shape in world space: an oriented box (centre, unit axes, half extents), or a sphere when radius > 0
    internal struct WorldShape
    {
        public Vector3 c, ax, ay, az, e;
        public float radius;

        public Vector3 Axis(int i) => i == 0 ? ax : i == 1 ? ay : az;
        public void SetAxis(int i, Vector3 axis, float extent)
        {
            if (i == 0) ax = axis; else if (i == 1) ay = axis; else az = axis;
            e[i] = extent;
        }
        // half the box's size along a unit direction
        public float Reach(Vector3 n) => e.x * Mathf.Abs(Vector3.Dot(ax, n)) + e.y * Mathf.Abs(Vector3.Dot(ay, n)) + e.z * Mathf.Abs(Vector3.Dot(az, n));
        public Vector3 ClosestPoint(Vector3 p)
        {
            Vector3 d = p - c;
            if (radius > 0f) return d.magnitude <= radius ? p : c + d.normalized * radius;
            Vector3 q = c;
            for (int i = 0; i < 3; i++) q += Axis(i) * Mathf.Clamp(Vector3.Dot(d, Axis(i)), -e[i], e[i]);
            return q;
        }

        // whether two shapes overlap (closer than margin); a sphere against a box by the box's closest point
        public static bool Overlap(in WorldShape a, in WorldShape b, float margin)
        {
            if (a.radius > 0f && b.radius > 0f) return (a.c - b.c).magnitude <= a.radius + b.radius + margin;
            if (a.radius > 0f) return (b.ClosestPoint(a.c) - a.c).magnitude <= a.radius + margin;
            if (b.radius > 0f) return (a.ClosestPoint(b.c) - b.c).magnitude <= b.radius + margin;
            return Separation(a, b, margin, out _, out _);
        }

        // separating-axis test of two boxes (faces and edge pairs); on overlap gives the face axis of least
        // penetration as the direction that moves a out of b, and the depth along it (negative within the margin)
        public static bool Separation(in WorldShape a, in WorldShape b, float margin, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = float.MaxValue;
            Vector3 d = b.c - a.c;
            for (int k = 0; k < 15; k++)
            {
                Vector3 l;
                if (k < 3) l = a.Axis(k);
                else if (k < 6) l = b.Axis(k - 3);
                else
                {
                    l = Vector3.Cross(a.Axis((k - 6) / 3), b.Axis((k - 6) % 3));
                    float len = l.magnitude;
                    if (len < 1e-5f) continue;
                    l /= len;
                }
                float dist = Vector3.Dot(d, l);
                float overlap = a.Reach(l) + b.Reach(l) - Mathf.Abs(dist);
                if (overlap < -margin) return false;
                if (k < 6 && overlap < depth) { depth = overlap; normal = dist > 0f ? -l : l; }
            }
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Bounds LocalShapeBounds() => new Bounds(center, size);
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Bounds LocalShapeBounds() => new Bounds(center, Vector3.one * radius * 2f);
        internal Vector3 WorldCenter => transform.TransformPoint(center);
        internal float WorldRadius { get { var s = transform.lossyScale; return radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)); } }
        internal override WorldShape Shape()
        {
            var s = base.Shape();
            s.c = WorldCenter;
            s.radius = WorldRadius;
            s.e = new Vector3(s.radius, s.radius, s.radius);
            return s;
        }
        internal override bool RayTest(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            Vector3 c = WorldCenter; float r = WorldRadius;
            Vector3 oc = ray.origin - c;
            float b = Vector3.Dot(oc, ray.direction), cc = oc.sqrMagnitude - r * r;
            if (cc <= 0f) return false;
            float disc = b * b - cc;
            if (disc < 0f) return false;
            float t = -b - Mathf.Sqrt(disc);
            if (t < 0f || t > maxDistance) return false;
            Vector3 p = ray.GetPoint(t);
            hit = new RaycastHit { m_Collider = this, point = p, distance = t, normal = (p - c).sqrMagnitude > 0f ? (p - c).normalized : -ray.direction };
            return true;
        }
    }

    public class CapsuleCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public int direction { get; set; } = 1;
        internal override Bounds LocalShapeBounds()
        {
            Vector3 size = Vector3.one * radius * 2f;
            size[Mathf.Clamp(direction, 0, 2)] = Mathf.Max(height, radius * 2f);
            return new Bounds(center, size);
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public bool convex { get; set; }
        public MeshColliderCookingOptions cookingOptions { get; set; } = MeshColliderCookingOptions.UseFastMidphase;
        internal override Bounds LocalShapeBounds() => sharedMesh != null ? sharedMesh.bounds : new Bounds(Vector3.zero, Vector3.zero);
        internal bool IsSurface => sharedMesh != null && !convex;

        // a shape against the triangles: the surface under the shape's centre (a ray down through it) taken as a plane;
        // gives the surface normal and how deep the shape reaches below the surface
        internal bool SurfaceContact(in WorldShape shape, float margin, out Vector3 normal, out float depth)
        {
            normal = Vector3.up; depth = 0f;
            float h = shape.Reach(Vector3.up);
            if (!RayTest(new Ray(shape.c + Vector3.up * h, Vector3.down), 2f * h + margin, out var hit)) return false;
            normal = hit.normal;
            depth = Vector3.Dot(hit.point - shape.c, normal) + shape.Reach(normal);
            return depth > -margin;
        }

        internal override bool RayTest(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null || convex) return base.RayTest(ray, maxDistance, out hit);
            if (!bounds.IntersectRay(ray, out float enter) || enter > maxDistance) return false;
            // ray into the mesh's space, triangles tested there through a bounding-volume tree, the hit taken back to world space
            Matrix4x4 l2w = transform.localToWorldMatrix, w2l = transform.worldToLocalMatrix;
            Vector3 o = w2l.MultiplyPoint3x4(ray.origin);
            Vector3 far = w2l.MultiplyPoint3x4(ray.GetPoint(float.IsInfinity(maxDistance) ? 1e6f : maxDistance));
            var bvh = MeshBvh.For(sharedMesh);
            if (!bvh.Raycast(o, far - o, out float t, out int tri, out Vector3 n)) return false;
            Vector3 wp = l2w.MultiplyPoint3x4(o + (far - o) * t);
            Vector3 wn = l2w.MultiplyVector(n).normalized;
            if (Vector3.Dot(wn, ray.direction) > 0f) wn = -wn;
            float dist = Vector3.Distance(ray.origin, wp);
            if (dist > maxDistance) return false;
            hit = new RaycastHit { m_Collider = this, point = wp, normal = wn, distance = dist, triangleIndex = tri };
            return true;
        }
    }

    // a bounding-volume tree over a mesh's triangles, rebuilt when the mesh's geometry changes
    internal sealed class MeshBvh
    {
        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Mesh, MeshBvh> s_Cache = new System.Runtime.CompilerServices.ConditionalWeakTable<Mesh, MeshBvh>();

        int m_Version;
        Vector3[] m_V;
        int[] m_Tri;            // 3 indices per triangle, in tree order
        int[] m_TriId;          // original triangle index
        float[] m_Min, m_Max;   // node bounds, 3 floats per node
        int[] m_Left, m_Start, m_Count;
        int m_Nodes;

        internal static MeshBvh For(Mesh mesh)
        {
            lock (s_Cache)
            {
                if (s_Cache.TryGetValue(mesh, out var b) && b.m_Version == mesh.m_Version) return b;
                b = new MeshBvh(mesh);
                s_Cache.AddOrUpdate(mesh, b);
                return b;
            }
        }

        MeshBvh(Mesh mesh)
        {
            m_Version = mesh.m_Version;
            m_V = mesh.RawVertices;
            var tris = new List<int>();
            var ids = new List<int>();
            int baseIdx = 0;
            foreach (var sub in mesh.RawSubMeshes)
            {
                for (int i = 0; i + 2 < sub.Length; i += 3)
                {
                    if (sub[i] < m_V.Length && sub[i + 1] < m_V.Length && sub[i + 2] < m_V.Length && sub[i] >= 0 && sub[i + 1] >= 0 && sub[i + 2] >= 0)
                    { tris.Add(sub[i]); tris.Add(sub[i + 1]); tris.Add(sub[i + 2]); ids.Add((baseIdx + i) / 3); }
                }
                baseIdx += sub.Length;
            }
            int n = ids.Count;
            var order = new int[n];
            var cent = new Vector3[n];
            for (int i = 0; i < n; i++)
            {
                order[i] = i;
                cent[i] = (m_V[tris[i * 3]] + m_V[tris[i * 3 + 1]] + m_V[tris[i * 3 + 2]]) / 3f;
            }
            int cap = Math.Max(1, 2 * n / 4 + 2);
            m_Min = new float[cap * 3]; m_Max = new float[cap * 3];
            m_Left = new int[cap]; m_Start = new int[cap]; m_Count = new int[cap];
            if (n > 0) Build(order, cent, tris, 0, n);
            m_Tri = new int[n * 3]; m_TriId = new int[n];
            for (int i = 0; i < n; i++)
            {
                int t = order[i];
                m_Tri[i * 3] = tris[t * 3]; m_Tri[i * 3 + 1] = tris[t * 3 + 1]; m_Tri[i * 3 + 2] = tris[t * 3 + 2];
                m_TriId[i] = ids[t];
            }
        }

        int NewNode()
        {
            if (m_Nodes == m_Left.Length)
            {
                int c = m_Left.Length * 2;
                Array.Resize(ref m_Left, c); Array.Resize(ref m_Start, c); Array.Resize(ref m_Count, c);
                Array.Resize(ref m_Min, c * 3); Array.Resize(ref m_Max, c * 3);
            }
            return m_Nodes++;
        }

        int Build(int[] order, Vector3[] cent, List<int> tris, int start, int count)
        {
            int node = NewNode();
            Vector3 mn = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue), mx = -mn;
            Vector3 cmn = mn, cmx = mx;
            for (int i = start; i < start + count; i++)
            {
                int t = order[i];
                for (int k = 0; k < 3; k++) { var v = m_V[tris[t * 3 + k]]; mn = Vector3.Min(mn, v); mx = Vector3.Max(mx, v); }
                cmn = Vector3.Min(cmn, cent[t]); cmx = Vector3.Max(cmx, cent[t]);
            }
            m_Min[node * 3] = mn.x; m_Min[node * 3 + 1] = mn.y; m_Min[node * 3 + 2] = mn.z;
            m_Max[node * 3] = mx.x; m_Max[node * 3 + 1] = mx.y; m_Max[node * 3 + 2] = mx.z;
            Vector3 ext = cmx - cmn;
            int axis = ext.x >= ext.y && ext.x >= ext.z ? 0 : ext.y >= ext.z ? 1 : 2;
            if (count <= 8 || ext[axis] <= 0f)
            {
                m_Left[node] = -1; m_Start[node] = start; m_Count[node] = count;
                return node;
            }
            Array.Sort(order, start, count, Comparer<int>.Create((a, b) => cent[a][axis].CompareTo(cent[b][axis])));
            int half = count / 2;
            int left = Build(order, cent, tris, start, half);
            int right = Build(order, cent, tris, start + half, count - half);
            m_Left[node] = left; m_Start[node] = right; m_Count[node] = 0;
            return node;
        }

        bool HitBox(int node, Vector3 o, Vector3 inv, float best, out float tn)
        {
            float t0 = 0f, t1 = best;
            for (int a = 0; a < 3; a++)
            {
                float lo = (m_Min[node * 3 + a] - o[a]) * inv[a], hi = (m_Max[node * 3 + a] - o[a]) * inv[a];
                if (float.IsNaN(lo) || float.IsNaN(hi)) { if (o[a] < m_Min[node * 3 + a] || o[a] > m_Max[node * 3 + a]) { tn = 0f; return false; } continue; }
                if (lo > hi) { float tmp = lo; lo = hi; hi = tmp; }
                if (lo > t0) t0 = lo;
                if (hi < t1) t1 = hi;
                if (t0 > t1) { tn = 0f; return false; }
            }
            tn = t0;
            return true;
        }

        // the ray is o + d*t with t in [0, 1]
        internal bool Raycast(Vector3 o, Vector3 d, out float bestT, out int bestTri, out Vector3 bestN)
        {
            bestT = float.MaxValue; bestTri = -1; bestN = Vector3.up;
            if (m_Nodes == 0) return false;
            Vector3 inv = new Vector3(1f / d.x, 1f / d.y, 1f / d.z);
            float limit = 1f;
            var stack = new Stack<int>();
            stack.Push(0);
            while (stack.Count > 0)
            {
                int node = stack.Pop();
                if (!HitBox(node, o, inv, Math.Min(limit, bestT), out _)) continue;
                if (m_Left[node] >= 0) { stack.Push(m_Start[node]); stack.Push(m_Left[node]); continue; }
                for (int i = m_Start[node]; i < m_Start[node] + m_Count[node]; i++)
                {
                    Vector3 v0 = m_V[m_Tri[i * 3]], v1 = m_V[m_Tri[i * 3 + 1]], v2 = m_V[m_Tri[i * 3 + 2]];
                    Vector3 e1 = v1 - v0, e2 = v2 - v0;
                    Vector3 p = Vector3.Cross(d, e2);
                    float det = Vector3.Dot(e1, p);
                    // Either winding counts as a hit here, because only the absolute determinant
                    // is checked. Unity skips backfaces unless Physics.queriesHitBackfaces is set,
                    // and this stub never reads that flag.
                    if (Math.Abs(det) < 1e-12f) continue;
                    float invDet = 1f / det;
                    Vector3 s = o - v0;
                    float u = Vector3.Dot(s, p) * invDet;
                    if (u < 0f || u > 1f) continue;
                    Vector3 q = Vector3.Cross(s, e1);
                    float v = Vector3.Dot(d, q) * invDet;
                    if (v < 0f || u + v > 1f) continue;
                    float t = Vector3.Dot(e2, q) * invDet;
                    if (t < 0f || t > limit || t >= bestT) continue;
                    bestT = t; bestTri = m_TriId[i]; bestN = Vector3.Cross(e1, e2);
                }
            }
            return bestTri >= 0;
        }
    }

    [Flags] public enum MeshColliderCookingOptions { None = 0, CookForFasterSimulation = 2, EnableMeshCleaning = 4, WeldColocatedVertices = 8, UseFastMidphase = 16 }

    /// <summary>
    /// No heightmap shape exists here: the collider keeps the base zero-size bounds, so Depenetrate
    /// skips it and bodies fall through, whereas Unity collides them with the terrain surface.
    /// </summary>
    public class TerrainCollider : Collider { }

    [Serializable]
    public struct JointSpring
    {
        public float spring, damper, targetPosition;
    }

    [Serializable]
    public struct WheelFrictionCurve
    {
        public float extremumSlip { get; set; }
        public float extremumValue { get; set; }
        public float asymptoteSlip { get; set; }
        public float asymptoteValue { get; set; }
        public float stiffness { get; set; }
    }

    public struct WheelHit
    {
        public Collider collider { get; set; }
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public Vector3 forwardDir { get; set; }
        public Vector3 sidewaysDir { get; set; }
        public float force { get; set; }
        public float forwardSlip { get; set; }
        public float sidewaysSlip { get; set; }
    }

    /// <summary>Keeps its values; reports rpm from its body's speed and isGrounded from a ray down; applies no force.</summary>
    public class WheelCollider : Collider
    {
        float m_SpinAngle;
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        public float suspensionDistance { get; set; } = 0.3f;
        public JointSpring suspensionSpring { get; set; } = new JointSpring { spring = 35000f, damper = 4500f, targetPosition = 0.5f };
        public bool suspensionExpansionLimited { get; set; }
        public float forceAppPointDistance { get; set; }
        public float mass { get; set; } = 20f;
        public float wheelDampingRate { get; set; } = 0.25f;
        public WheelFrictionCurve forwardFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.4f, extremumValue = 1f, asymptoteSlip = 0.8f, asymptoteValue = 0.5f, stiffness = 1f };
        public WheelFrictionCurve sidewaysFriction { get; set; } = new WheelFrictionCurve { extremumSlip = 0.2f, extremumValue = 1f, asymptoteSlip = 0.5f, asymptoteValue = 0.75f, stiffness = 1f };
        public float motorTorque { get; set; }
        public float brakeTorque { get; set; }
        public float steerAngle { get; set; }
        /// <summary>
        /// This is always a quarter of the body's mass, and ResetSprungMasses does nothing. Unity
        /// distributes the sprung mass by the wheels' positions relative to the centre of mass.
        /// </summary>
        public float sprungMass => attachedRigidbody != null ? attachedRigidbody.mass / 4f : 0f;

        internal override Bounds LocalShapeBounds() => new Bounds(center, Vector3.one * radius * 2f);
        internal override bool RayTest(Ray ray, float maxDistance, out RaycastHit hit) { hit = default; return false; }

        Vector3 WheelCenter => transform.TransformPoint(center);
        Vector3 WheelForward => transform.rotation * (Quaternion.AngleAxis(steerAngle, Vector3.up) * Vector3.forward);

        public float rpm
        {
            get
            {
                var rb = attachedRigidbody;
                if (rb == null || radius <= 0f) return 0f;
                float v = Vector3.Dot(rb.GetPointVelocity(WheelCenter), WheelForward);
                return v / (2f * Mathf.PI * radius) * 60f;
            }
        }

        public bool isGrounded => GetGroundHit(out _);

        public bool GetGroundHit(out WheelHit hit)
        {
            hit = default;
            if (!Live) return false;
            Vector3 down = -transform.up;
            var ray = new Ray(WheelCenter, down);
            var rb = attachedRigidbody;
            float best = float.MaxValue; RaycastHit found = default; bool any = false;
            foreach (var c in Physics.Colliders())
            {
                if (c == this || c.isTrigger || (rb != null && c.attachedRigidbody == rb)) continue;
                if (c.RayTest(ray, suspensionDistance + radius, out var h) && h.distance < best) { best = h.distance; found = h; any = true; }
            }
            if (!any) return false;
            Vector3 fwd = WheelForward;
            // The slips stay zero and force is just sprungMass times 9.81, where Unity reports the
            // suspension force and the tyre slips from its simulation.
            hit = new WheelHit
            {
                collider = found.collider, point = found.point, normal = found.normal, forwardDir = fwd,
                sidewaysDir = Vector3.Cross(found.normal, fwd).normalized, force = sprungMass * 9.81f,
            };
            return true;
        }

        public void GetWorldPose(out Vector3 pos, out Quaternion quat)
        {
            Vector3 c = WheelCenter;
            if (GetGroundHit(out var h)) pos = h.point + transform.up * radius;
            else pos = c - transform.up * suspensionDistance * suspensionSpring.targetPosition;
            quat = transform.rotation * Quaternion.Euler(m_SpinAngle, steerAngle, 0f);
        }

        /// <summary>
        /// Both methods have empty bodies here, as the stub runs no vehicle simulation to substep
        /// or rebalance.
        /// </summary>
        public void ConfigureVehicleSubsteps(float speedThreshold, int stepsBelowThreshold, int stepsAboveThreshold) { }
        public void ResetSprungMasses() { }

        internal void Spin(float dt) => m_SpinAngle = Mathf.Repeat(m_SpinAngle + rpm / 60f * 360f * dt, 360f);
    }

    public class CharacterController : Collider
    {
        public float radius { get; set; } = 0.5f;
        public float height { get; set; } = 2f;
        public Vector3 center { get; set; }
        public float slopeLimit { get; set; } = 45f;
        public float stepOffset { get; set; } = 0.3f;
        public float skinWidth { get; set; } = 0.08f;
        public float minMoveDistance { get; set; } = 0.001f;
        public bool isGrounded { get; private set; }
        public Vector3 velocity { get; private set; }
        internal override Bounds LocalShapeBounds() => new Bounds(center, new Vector3(radius * 2f, Mathf.Max(height, radius * 2f), radius * 2f));
        /// <summary>
        /// The controller is moved by the full motion with no collision test. The method always
        /// returns None and isGrounded is never set, so it stays false. Unity sweeps the capsule,
        /// slides along obstacles and steps over low ones, then reports the contact flags.
        /// </summary>
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0 ? motion / Time.deltaTime : Vector3.zero;
            return CollisionFlags.None;
        }
        /// <summary>
        /// The y part of speed is kept and no gravity is added, and the method always returns true.
        /// Unity ignores vertical speed, applies gravity itself and returns whether the controller
        /// is grounded.
        /// </summary>
        public bool SimpleMove(Vector3 speed) { Move(speed * Time.deltaTime); return true; }
    }

    [Flags] public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 4;
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool queriesHitTriggers { get; set; } = true;
        public static bool queriesHitBackfaces { get; set; }
        public static bool autoSyncTransforms { get; set; }
        public static bool autoSimulation { get; set; } = true;
        public static SimulationMode simulationMode { get; set; }
        public static float defaultContactOffset { get; set; } = 0.01f;
        public static float bounceThreshold { get; set; } = 2f;
        public static float sleepThreshold { get; set; } = 0.005f;
        public static int defaultSolverIterations { get; set; } = 6;
        public static int defaultSolverVelocityIterations { get; set; } = 1;
        public static float defaultMaxAngularSpeed { get; set; } = 7f;
        public static bool reuseCollisionCallbacks { get; set; } = true;
        public static bool invokeCollisionCallbacks { get; set; } = true;

        static readonly List<Collider> s_Colliders = new List<Collider>();
        static readonly List<Rigidbody> s_Bodies = new List<Rigidbody>();
        static readonly HashSet<(int, int)> s_IgnoredPairs = new HashSet<(int, int)>();
        static readonly int[] s_LayerCollisionMasks = Enumerable.Repeat(-1, 32).ToArray();
        static Dictionary<(int, int), Contact> s_Contacts = new Dictionary<(int, int), Contact>();

        sealed class Contact { public Collider a, b; public bool trigger; }

        internal static void Register(Collider c) { lock (s_Colliders) s_Colliders.Add(c); }
        internal static void Register(Rigidbody r) { lock (s_Bodies) s_Bodies.Add(r); }

        internal static IEnumerable<Collider> Colliders()
        {
            for (int i = 0; i < s_Colliders.Count; i++)
            {
                var c = s_Colliders[i];
                if (c.Live) yield return c;
            }
        }

        internal static void ResetState()
        {
            lock (s_Colliders) s_Colliders.RemoveAll(c => c.m_Destroyed);
            lock (s_Bodies) s_Bodies.RemoveAll(b => b.m_Destroyed);
            s_Contacts.Clear();
            s_IgnoredPairs.Clear();
        }

        internal static Bounds TransformBounds(Matrix4x4 m, Bounds local)
        {
            Vector3 c = m.MultiplyPoint3x4(local.center);
            Vector3 e = local.extents;
            Vector3 ax = new Vector3(m.m00, m.m10, m.m20) * e.x, ay = new Vector3(m.m01, m.m11, m.m21) * e.y, az = new Vector3(m.m02, m.m12, m.m22) * e.z;
            Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x), Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y), Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(c, ext * 2f);
        }

        // ---- the fixed step ----
        internal static void Step(float dt)
        {
            if (s_Colliders.Count > 0 && s_Colliders.Count % 512 == 0) lock (s_Colliders) s_Colliders.RemoveAll(c => c.m_Destroyed);
            lock (s_Bodies) s_Bodies.RemoveAll(b => b.m_Destroyed);
            foreach (var rb in s_Bodies.ToArray())
            {
                if (rb.m_Destroyed || rb.gameObject == null || rb.gameObject.IsAsset || !rb.gameObject.activeInHierarchy) continue;
                rb.Integrate(dt);
            }
            // each live collider's bounds and body, once per step
            var all = new List<LiveCollider>();
            foreach (var c in Colliders())
                if (!(c is WheelCollider)) all.Add(new LiveCollider { c = c, b = c.bounds, rb = c.attachedRigidbody });
            Depenetrate(all);
            var wheels = Colliders().OfType<WheelCollider>().ToArray();
            foreach (var c in wheels) c.Spin(dt);
            DetectContacts(all, new HashSet<Rigidbody>(wheels.Select(w => w.attachedRigidbody).Where(rb => rb != null)));
        }

        struct LiveCollider { public Collider c; public Bounds b; public Rigidbody rb; }

        static (int, int) Key(Collider a, Collider b) => a.m_InstanceId < b.m_InstanceId ? (a.m_InstanceId, b.m_InstanceId) : (b.m_InstanceId, a.m_InstanceId);

        /// <summary>
        /// Only explicit IgnoreCollision pairs and the layer matrix are consulted. The
        /// includeLayers and excludeLayers of colliders and bodies are never read, unlike Unity,
        /// where they override the layer matrix for a pair.
        /// </summary>
        static bool Ignored(Collider a, Collider b) => s_IgnoredPairs.Contains(Key(a, b)) || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer);

        // whether a and b touch (within margin); a triangle mesh by its surface under the other shape
        static bool Touching(Collider a, Collider b, float margin)
        {
            if (a is MeshCollider ma && ma.IsSurface && !(b is MeshCollider mb0 && mb0.IsSurface)) return ma.SurfaceContact(b.Shape(), margin, out _, out _);
            if (b is MeshCollider mb && mb.IsSurface && !(a is MeshCollider ma0 && ma0.IsSurface)) return mb.SurfaceContact(a.Shape(), margin, out _, out _);
            return WorldShape.Overlap(a.Shape(), b.Shape(), margin);
        }

        // the plain contact response: after moving, each dynamic body is pushed out of the static solid colliders (no
        // body, or a kinematic one) that its solid colliders reach into, along the contact normal, and loses the part
        // of its velocity that goes into them; no friction, no bounce, nothing between two dynamic bodies
        static void Depenetrate(List<LiveCollider> all)
        {
            var statics = new List<int>();
            var own = new Dictionary<Rigidbody, List<int>>();
            for (int i = 0; i < all.Count; i++)
            {
                var e = all[i];
                if (e.c.isTrigger || e.b.size == Vector3.zero) continue;
                if (e.rb == null || e.rb.isKinematic) statics.Add(i);
                else if (e.rb.detectCollisions && !e.rb.IsSleeping())
                {
                    if (!own.TryGetValue(e.rb, out var list)) own[e.rb] = list = new List<int>();
                    list.Add(i);
                }
            }
            foreach (var kv in own)
            {
                Rigidbody rb = kv.Key;
                Vector3 shift = Vector3.zero;
                foreach (int i in kv.Value)
                {
                    Collider body = all[i].c;
                    foreach (int j in statics)
                    {
                        Bounds b = all[i].b;
                        b.center += shift;
                        Collider other = all[j].c;
                        if (!b.Intersects(all[j].b) || Ignored(body, other)) continue;
                        WorldShape shape = body.Shape();
                        shape.c += shift;
                        Vector3 n; float depth;
                        if (other is MeshCollider mesh && mesh.IsSurface) { if (!mesh.SurfaceContact(shape, 0f, out n, out depth)) continue; }
                        else if (!WorldShape.Separation(shape, other.Shape(), 0f, out n, out depth)) continue;
                        if (depth <= 0f) continue;
                        shift += n * depth;
                        float into = Vector3.Dot(rb.m_Velocity, n);
                        if (into < 0f) rb.m_Velocity -= n * into;
                    }
                }
                if (shift == Vector3.zero) continue;
                rb.transform.position += shift;
                for (int i = 0; i < all.Count; i++)
                    if (all[i].rb == rb) { var e = all[i]; e.b.center += shift; all[i] = e; }
            }
        }

        // a body on wheels rides on them: the ground under it (a static solid touched in the body's lowest quarter)
        // is the wheels' contact, which sends no collision messages
        static void DetectContacts(List<LiveCollider> all, HashSet<Rigidbody> wheeled)
        {
            var now = new Dictionary<(int, int), Contact>();
            for (int i = 0; i < all.Count; i++)
            {
                var a = all[i].c;
                var rbA = all[i].rb;
                if (rbA == null || !rbA.detectCollisions) continue;
                Bounds ba = all[i].b;
                ba.Expand(4f * a.contactOffset);
                for (int j = 0; j < all.Count; j++)
                {
                    if (i == j) continue;
                    var b = all[j].c;
                    var rbB = all[j].rb;
                    if (rbB == rbA) continue;
                    if (!ba.Intersects(all[j].b)) continue;
                    var key = Key(a, b);
                    if (now.ContainsKey(key) || Ignored(a, b)) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    if (!trigger)
                    {
                        bool dynamicA = !rbA.isKinematic, dynamicB = rbB != null && !rbB.isKinematic;
                        if (!dynamicA && !dynamicB) continue;
                    }
                    // solid colliders touch within their contact offsets, triggers only when they overlap
                    if (!Touching(a, b, trigger ? 0f : a.contactOffset + b.contactOffset)) continue;
                    if (!trigger && (rbB == null || rbB.isKinematic) && wheeled.Contains(rbA) && MakeCollision(a, b).contacts[0].point.y < all[i].b.min.y + 0.25f * all[i].b.size.y) continue;
                    now[key] = new Contact { a = a, b = b, trigger = trigger };
                }
            }
            var before = s_Contacts;
            s_Contacts = now;
            foreach (var kv in now)
            {
                bool stay = before.TryGetValue(kv.Key, out var old) && old.trigger == kv.Value.trigger;
                Send(kv.Value, stay ? Phase.Stay : Phase.Enter);
            }
            foreach (var kv in before)
                if (!now.ContainsKey(kv.Key) && !kv.Value.a.m_Destroyed && !kv.Value.b.m_Destroyed) Send(kv.Value, Phase.Exit);
        }

        enum Phase { Enter, Stay, Exit }

        static void Send(Contact c, Phase phase)
        {
            if (c.trigger)
            {
                Deliver(c.a, c.b, phase, true, null);
                Deliver(c.b, c.a, phase, true, null);
            }
            else
            {
                Deliver(c.a, c.b, phase, false, MakeCollision(c.a, c.b));
                Deliver(c.b, c.a, phase, false, MakeCollision(c.b, c.a));
            }
        }

        static Collision MakeCollision(Collider self, Collider other)
        {
            Vector3 centre = self.Shape().c;
            Vector3 p = other.Shape().ClosestPoint(centre);
            Vector3 n = (centre - p);
            n = n.sqrMagnitude > 1e-8f ? n.normalized : Vector3.up;
            Vector3 vs = self.attachedRigidbody != null ? self.attachedRigidbody.linearVelocity : Vector3.zero;
            Vector3 vo = other.attachedRigidbody != null ? other.attachedRigidbody.linearVelocity : Vector3.zero;
            return new Collision
            {
                m_Collider = other, m_RelativeVelocity = vo - vs,
                m_Contacts = new[] { new ContactPoint { m_Point = p, m_Normal = n, m_This = self, m_Other = other } },
            };
        }

        // to the collider's object and, when different, its rigidbody's object; disabled scripts get them too
        static void Deliver(Collider self, Collider other, Phase phase, bool trigger, Collision collision)
        {
            if (self.m_Destroyed || self.gameObject == null) return;
            var targets = new List<GameObject> { self.gameObject };
            var rb = self.attachedRigidbody;
            if (rb != null && rb.gameObject != self.gameObject) targets.Add(rb.gameObject);
            foreach (var go in targets)
            {
                if (go.m_Destroyed || !go.activeInHierarchy) continue;
                foreach (var comp in go.m_Components.ToArray())
                {
                    if (!(comp is MonoBehaviour mb) || mb.m_Destroyed) continue;
                    var tc = Engine.CallbacksOf(mb.GetType());
                    var mi = trigger
                        ? (phase == Phase.Enter ? tc.OnTriggerEnter : phase == Phase.Stay ? tc.OnTriggerStay : tc.OnTriggerExit)
                        : (phase == Phase.Enter ? tc.OnCollisionEnter : phase == Phase.Stay ? tc.OnCollisionStay : tc.OnCollisionExit);
                    if (mi != null) Engine.Call(mb, mi, trigger ? (object)other : collision);
                }
            }
        }

        // ---- queries ----
        static bool Accept(Collider c, int layerMask, QueryTriggerInteraction q)
        {
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger)
            {
                if (q == QueryTriggerInteraction.Ignore) return false;
                if (q == QueryTriggerInteraction.UseGlobal && !queriesHitTriggers) return false;
            }
            return true;
        }

        internal static bool RaycastCollider(Collider c, Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            return c != null && c.Live && c.RayTest(ray, maxDistance, out hit);
        }

        static List<RaycastHit> CastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            if (ray.direction.sqrMagnitude < 1e-12f) return hits;
            foreach (var c in Colliders())
                if (Accept(c, layerMask, q) && c.RayTest(ray, maxDistance, out var h)) hits.Add(h);
            // Hits come back sorted nearest first, while Unity's RaycastAll gives no guaranteed
            // order, so code that depends on this order may fail under Unity.
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction) => Raycast(origin, direction, out _, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance) => Raycast(origin, direction, out _, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => Raycast(origin, direction, out _, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo) => Raycast(origin, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => Raycast(origin, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(origin, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            var hits = CastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool Raycast(Ray ray) => Raycast(ray.origin, ray.direction);
        public static bool Raycast(Ray ray, float maxDistance) => Raycast(ray.origin, ray.direction, maxDistance);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, maxDistance, layerMask);
        public static bool Raycast(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray.origin, ray.direction, out hitInfo);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => Raycast(ray.origin, ray.direction, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);

        public static RaycastHit[] RaycastAll(Ray ray) => RaycastAll(ray.origin, ray.direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance) => RaycastAll(ray.origin, ray.direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) => RaycastAll(ray.origin, ray.direction, maxDistance, layerMask, queryTriggerInteraction);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction) => RaycastAll(origin, direction, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance) => RaycastAll(origin, direction, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask) => RaycastAll(origin, direction, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static RaycastHit[] RaycastAll(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
            => CastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction).ToArray();
        public static int RaycastNonAlloc(Ray ray, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => RaycastNonAlloc(ray.origin, ray.direction, results, maxDistance, layerMask, queryTriggerInteraction);
        public static int RaycastNonAlloc(Vector3 origin, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var hits = CastAll(new Ray(origin, direction), maxDistance, layerMask, queryTriggerInteraction);
            int n = Math.Min(hits.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = hits[i];
            return n;
        }

        public static bool Linecast(Vector3 start, Vector3 end) => Linecast(start, end, out _, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask) => Linecast(start, end, out _, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo) => Linecast(start, end, out hitInfo, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask) => Linecast(start, end, out hitInfo, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask, QueryTriggerInteraction q)
            => Raycast(start, end - start, out hitInfo, (end - start).magnitude, layerMask, q);

        // sphere casts: the ray against each shape's bounds grown by the radius
        static List<RaycastHit> SphereCastAll(Ray ray, float radius, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = new List<RaycastHit>();
            foreach (var c in Colliders())
            {
                if (!Accept(c, layerMask, q)) continue;
                var b = c.bounds;
                b.Expand(radius * 2f);
                if (!b.IntersectRay(ray, out float d) || d > maxDistance) continue;
                Vector3 center = ray.GetPoint(d);
                Vector3 p = c.bounds.ClosestPoint(center);
                hits.Add(new RaycastHit { m_Collider = c, point = p, distance = d, normal = (center - p).sqrMagnitude > 1e-8f ? (center - p).normalized : -ray.direction });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits;
        }
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo) => SphereCast(origin, radius, direction, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, DefaultRaycastLayers, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(origin, radius, direction, out hitInfo, maxDistance, layerMask, QueryTriggerInteraction.UseGlobal);
        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q)
        {
            var hits = SphereCastAll(new Ray(origin, direction), radius, maxDistance, layerMask, q);
            hitInfo = hits.Count > 0 ? hits[0] : default;
            return hits.Count > 0;
        }
        public static bool SphereCast(Ray ray, float radius) => SphereCast(ray.origin, radius, ray.direction, out _);
        public static bool SphereCast(Ray ray, float radius, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance);
        public static bool SphereCast(Ray ray, float radius, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out _, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo) => SphereCast(ray.origin, radius, ray.direction, out hitInfo);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask);
        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask, QueryTriggerInteraction q) => SphereCast(ray.origin, radius, ray.direction, out hitInfo, maxDistance, layerMask, q);
        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCastAll(new Ray(origin, direction), radius, maxDistance, layerMask, q).ToArray();
        /// <summary>
        /// orientation is ignored and the box is swept as a sphere whose radius is the length of
        /// halfExtents. For halfExtents (1, 1, 1) that radius is about 1.73, so hits arrive earlier
        /// and wider than Unity's oriented box sweep.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation = default, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => SphereCast(center, halfExtents.magnitude, direction, out hitInfo, maxDistance, layerMask, q);

        static bool SphereOverlaps(Collider c, Vector3 position, float radius)
        {
            return WorldShape.Overlap(c.Shape(), new WorldShape { c = position, radius = radius }, 0f);
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius) => OverlapSphere(position, radius, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask) => OverlapSphere(position, radius, layerMask, QueryTriggerInteraction.UseGlobal);
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask, QueryTriggerInteraction q)
            => Colliders().Where(c => Accept(c, layerMask, q) && SphereOverlaps(c, position, radius)).ToArray();
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results) => OverlapSphereNonAlloc(position, radius, results, AllLayers, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask) => OverlapSphereNonAlloc(position, radius, results, layerMask, QueryTriggerInteraction.UseGlobal);
        public static int OverlapSphereNonAlloc(Vector3 position, float radius, Collider[] results, int layerMask, QueryTriggerInteraction q)
        {
            int n = 0;
            foreach (var c in Colliders())
            {
                if (n >= results.Length) break;
                if (Accept(c, layerMask, q) && SphereOverlaps(c, position, radius)) results[n++] = c;
            }
            return n;
        }
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => Colliders().Any(c => Accept(c, layerMask, q) && SphereOverlaps(c, position, radius));
        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            Quaternion r = orientation == default ? Quaternion.identity : orientation;
            var box = new WorldShape { c = center, ax = r * Vector3.right, ay = r * Vector3.up, az = r * Vector3.forward, e = halfExtents };
            return Colliders().Where(c => Accept(c, layerMask, q) && WorldShape.Overlap(c.Shape(), box, 0f)).ToArray();
        }
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var all = OverlapBox(center, halfExtents, orientation, mask, q);
            int n = Math.Min(all.Length, results.Length);
            Array.Copy(all, results, n);
            return n;
        }
        public static bool CheckBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layermask = DefaultRaycastLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
            => OverlapBox(center, halfExtents, orientation, layermask, q).Length > 0;
        /// <summary>
        /// Only an axis-aligned box around both end points, grown by the radius, is checked against
        /// collider bounds. This can report colliders that Unity's exact capsule test would leave
        /// out.
        /// </summary>
        public static Collider[] OverlapCapsule(Vector3 point0, Vector3 point1, float radius, int layerMask = AllLayers, QueryTriggerInteraction q = QueryTriggerInteraction.UseGlobal)
        {
            var b = new Bounds(point0, Vector3.zero);
            b.Encapsulate(point1);
            b.Expand(radius * 2f);
            return Colliders().Where(c => Accept(c, layerMask, q) && c.bounds.Intersects(b)).ToArray();
        }

        /// <summary>
        /// There is nothing to sync here, since every query reads the transforms directly.
        /// </summary>
        public static void SyncTransforms() { }
        public static void Simulate(float step) => Step(step);
        public static void IgnoreCollision(Collider collider1, Collider collider2) => IgnoreCollision(collider1, collider2, true);
        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            if (collider1 == null || collider2 == null) return;
            var k = Key(collider1, collider2);
            if (ignore) s_IgnoredPairs.Add(k); else s_IgnoredPairs.Remove(k);
        }
        public static bool GetIgnoreCollision(Collider collider1, Collider collider2) => collider1 != null && collider2 != null && s_IgnoredPairs.Contains(Key(collider1, collider2));
        public static void IgnoreLayerCollision(int layer1, int layer2) => IgnoreLayerCollision(layer1, layer2, true);
        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            if (layer1 < 0 || layer1 > 31 || layer2 < 0 || layer2 > 31) return;
            if (ignore) { s_LayerCollisionMasks[layer1] &= ~(1 << layer2); s_LayerCollisionMasks[layer2] &= ~(1 << layer1); }
            else { s_LayerCollisionMasks[layer1] |= 1 << layer2; s_LayerCollisionMasks[layer2] |= 1 << layer1; }
        }
        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
            => layer1 >= 0 && layer1 < 32 && layer2 >= 0 && layer2 < 32 && (s_LayerCollisionMasks[layer1] & (1 << layer2)) == 0;
        public static int GetLayerCollisionMask(int layer) => layer >= 0 && layer < 32 ? s_LayerCollisionMasks[layer] : 0;
        /// <summary>
        /// positionA, rotationA, positionB and rotationB are ignored in favour of the colliders'
        /// current world bounds, and the result is only a centre-to-centre estimate. Unity uses the
        /// given poses and the exact shapes to find the minimal translation.
        /// </summary>
        public static bool ComputePenetration(Collider colliderA, Vector3 positionA, Quaternion rotationA, Collider colliderB, Vector3 positionB, Quaternion rotationB, out Vector3 direction, out float distance)
        {
            direction = Vector3.zero; distance = 0f;
            var a = colliderA.bounds; var b = colliderB.bounds;
            if (!a.Intersects(b)) return false;
            Vector3 d = a.center - b.center;
            direction = d.sqrMagnitude > 1e-8f ? d.normalized : Vector3.up;
            // Take two unit cubes with centres one apart on x: the extents sum to (1, 1, 1), whose
            // length is about 1.73, so the distance comes out about 0.73. The true overlap along x
            // would be 0.
            distance = (a.extents + b.extents).magnitude - d.magnitude;
            return true;
        }
    }
}
