// Stands in for Unity's UnityEngine.Transform: a real hierarchy with local/world maths.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum Space { World, Self }

    public class Transform : Component, IEnumerable
    {
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = Quaternion.identity;
        internal Vector3 m_LocalScale = Vector3.one;
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();

        // cached world matrices: a change marks the transform and its subtree dirty (a dirty node's subtree is dirty too)
        Matrix4x4 m_WorldCache, m_InverseCache;
        bool m_WorldDirty = true, m_InverseDirty = true;

        internal Transform(GameObject owner) { m_GameObject = owner; }
        protected Transform() { }

        internal void MarkDirty() => MarkDirty(false);
        internal void MarkDirty(bool force)
        {
            if (m_WorldDirty && !force) return;
            m_WorldDirty = true;
            m_InverseDirty = true;
            for (int i = 0; i < m_Children.Count; i++) m_Children[i].MarkDirty(force);
        }

        // ---- local ----
        public Vector3 localPosition
        {
            get => m_LocalPosition;
            set { m_LocalPosition = value; MarkDirty(); LocalPositionChanged(); hasChanged = true; }
        }
        public Quaternion localRotation
        {
            get => m_LocalRotation;
            set { m_LocalRotation = Quaternion.Normalize(value); MarkDirty(); hasChanged = true; }
        }
        public Vector3 localScale
        {
            get => m_LocalScale;
            set { m_LocalScale = value; MarkDirty(); hasChanged = true; }
        }
        public Vector3 localEulerAngles
        {
            get => m_LocalRotation.eulerAngles;
            set => localRotation = Quaternion.Euler(value);
        }
        internal virtual void LocalPositionChanged() { }
        internal virtual void ParentChangedKeepLocal() { }

        // ---- world ----
        public Vector3 position
        {
            get => m_Parent == null ? m_LocalPosition : m_Parent.localToWorldMatrix.MultiplyPoint3x4(m_LocalPosition);
            set => localPosition = m_Parent == null ? value : m_Parent.worldToLocalMatrix.MultiplyPoint3x4(value);
        }
        public Quaternion rotation
        {
            get => m_Parent == null ? m_LocalRotation : m_Parent.rotation * m_LocalRotation;
            set => localRotation = m_Parent == null ? value : Quaternion.Inverse(m_Parent.rotation) * value;
        }
        public Vector3 eulerAngles
        {
            get => rotation.eulerAngles;
            set => rotation = Quaternion.Euler(value);
        }
        /// <summary>
        /// The parent's lossy scale is multiplied axis by axis, ignoring any parent rotation. Unity
        /// derives lossyScale from the full world matrix, so the two differ under a rotated parent
        /// with non-uniform scale.
        /// </summary>
        public Vector3 lossyScale
        {
            get
            {
                if (m_Parent == null) return m_LocalScale;
                return Vector3.Scale(m_Parent.lossyScale, m_LocalScale);
            }
        }
        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                if (!m_WorldDirty) return m_WorldCache;
                var local = Matrix4x4.TRS(m_LocalPosition, m_LocalRotation, m_LocalScale);
                m_WorldCache = m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
                m_WorldDirty = false;
                return m_WorldCache;
            }
        }
        public Matrix4x4 worldToLocalMatrix
        {
            get
            {
                if (m_InverseDirty || m_WorldDirty)
                {
                    m_InverseCache = localToWorldMatrix.inverse;
                    m_InverseDirty = false;
                }
                return m_InverseCache;
            }
        }

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }

        public bool hasChanged { get; set; }
        /// <summary>
        /// Counts this transform plus its direct children only, whereas Unity counts every
        /// transform in the hierarchy, including deeper descendants.
        /// </summary>
        public int hierarchyCount => 1 + m_Children.Count;
        public int hierarchyCapacity { get; set; }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation) { this.position = position; this.rotation = rotation; }
        public void SetLocalPositionAndRotation(Vector3 localPosition, Quaternion localRotation) { this.localPosition = localPosition; this.localRotation = localRotation; }
        public void GetPositionAndRotation(out Vector3 position, out Quaternion rotation) { position = this.position; rotation = this.rotation; }
        public void GetLocalPositionAndRotation(out Vector3 localPosition, out Quaternion localRotation) { localPosition = m_LocalPosition; localRotation = m_LocalRotation; }

        public Vector3 TransformPoint(Vector3 position) => localToWorldMatrix.MultiplyPoint3x4(position);
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 position) => worldToLocalMatrix.MultiplyPoint3x4(position);
        public Vector3 InverseTransformPoint(float x, float y, float z) => InverseTransformPoint(new Vector3(x, y, z));
        public Vector3 TransformDirection(Vector3 direction) => rotation * direction;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 direction) => Quaternion.Inverse(rotation) * direction;
        public Vector3 InverseTransformDirection(float x, float y, float z) => InverseTransformDirection(new Vector3(x, y, z));
        public Vector3 TransformVector(Vector3 vector) => localToWorldMatrix.MultiplyVector(vector);
        public Vector3 InverseTransformVector(Vector3 vector) => worldToLocalMatrix.MultiplyVector(vector);

        public void Translate(Vector3 translation) => Translate(translation, Space.Self);
        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World) position += translation;
            else position += TransformDirection(translation);
        }
        public void Translate(Vector3 translation, Transform relativeTo)
        {
            if (relativeTo != null) position += relativeTo.TransformDirection(translation);
            else position += translation;
        }
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z), Space.Self);
        public void Translate(float x, float y, float z, Space relativeTo) => Translate(new Vector3(x, y, z), relativeTo);

        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * q;
            else rotation = q * rotation;
        }
        public void Rotate(float xAngle, float yAngle, float zAngle) => Rotate(new Vector3(xAngle, yAngle, zAngle), Space.Self);
        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo) => Rotate(new Vector3(xAngle, yAngle, zAngle), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = m_LocalRotation * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }

        public void LookAt(Transform target) { if (target != null) LookAt(target.position, Vector3.up); }
        public void LookAt(Transform target, Vector3 worldUp) { if (target != null) LookAt(target.position, worldUp); }
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir.sqrMagnitude > 1e-12f) rotation = Quaternion.LookRotation(dir, worldUp);
        }

        // ---- hierarchy ----
        public Transform parent
        {
            get => m_Parent;
            set => SetParent(value, true);
        }
        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null) t = t.m_Parent;
                return t;
            }
        }
        public int childCount => m_Children.Count;

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            if (newParent == m_Parent) return;
            for (Transform t = newParent; t != null; t = t.m_Parent)
                if (t == this) { Debug.LogError("Cannot set the parent of '" + name + "': it would become its own ancestor."); return; }

            Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
            bool wasActive = m_GameObject.activeInHierarchy;
            m_Parent?.m_Children.Remove(this);
            m_Parent = newParent;
            if (newParent != null) newParent.m_Children.Add(this);
            MarkDirty(true);
            Engine.ParentChanged(this);
            if (worldPositionStays)
            {
                position = wp;
                rotation = wr;
                if (newParent != null)
                {
                    Vector3 ps = newParent.lossyScale;
                    m_LocalScale = new Vector3(ps.x != 0 ? ws.x / ps.x : ws.x, ps.y != 0 ? ws.y / ps.y : ws.y, ps.z != 0 ? ws.z / ps.z : ws.z);
                }
                else m_LocalScale = ws;
                MarkDirty();
            }
            else ParentChangedKeepLocal();
            hasChanged = true;
            bool isActive = m_GameObject.activeInHierarchy;
            if (wasActive != isActive) Engine.HierarchyActivationChanged(m_GameObject, isActive);
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count) throw new UnityException("Transform child out of bounds");
            return m_Children[index];
        }
        public Transform Find(string n)
        {
            if (n == null) return null;
            Transform cur = this;
            foreach (var part in n.Split('/'))
            {
                if (part.Length == 0) continue;
                Transform next = null;
                foreach (var c in cur.m_Children) if (!c.m_Destroyed && c.m_GameObject.name == part) { next = c; break; }
                if (next == null) return null;
                cur = next;
            }
            return cur;
        }
        public Transform FindChild(string n) => Find(n);

        public int GetSiblingIndex()
        {
            if (m_Parent != null) return m_Parent.m_Children.IndexOf(this);
            return Engine.RootSiblingIndex(this);
        }
        public void SetSiblingIndex(int index)
        {
            if (m_Parent == null) { Engine.SetRootSiblingIndex(this, index); return; }
            var list = m_Parent.m_Children;
            list.Remove(this);
            index = Math.Max(0, Math.Min(index, list.Count));
            list.Insert(index, this);
        }
        public void SetAsFirstSibling() => SetSiblingIndex(0);
        public void SetAsLastSibling() => SetSiblingIndex(int.MaxValue);
        public void DetachChildren()
        {
            foreach (var c in m_Children.ToArray()) c.SetParent(null, true);
        }
        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent) if (t == parent) return true;
            return false;
        }

        public IEnumerator GetEnumerator() => new List<Transform>(m_Children).GetEnumerator();
    }

    /// <summary>
    /// These exception types derive directly from Exception in this stub, while Unity's derive from
    /// SystemException, so a catch on SystemException does not catch them here.
    /// </summary>
    public class UnityException : Exception
    {
        public UnityException() { }
        public UnityException(string message) : base(message) { }
        public UnityException(string message, Exception inner) : base(message, inner) { }
    }

    public class MissingReferenceException : Exception
    {
        public MissingReferenceException() { }
        public MissingReferenceException(string message) : base(message) { }
    }

    public class MissingComponentException : Exception
    {
        public MissingComponentException() { }
        public MissingComponentException(string message) : base(message) { }
    }

    public class UnassignedReferenceException : Exception
    {
        public UnassignedReferenceException() { }
        public UnassignedReferenceException(string message) : base(message) { }
    }
}
