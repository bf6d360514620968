// Stands in for Unity's serializer: Instantiate's copy of a hierarchy and the serialized-field fill of a loaded scene or prefab.
#pragma warning disable SYSLIB0050 // Type.IsSerializable / FieldInfo.IsNotSerialized read [Serializable]/[NonSerialized], as Unity's serializer does
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class Cloner
    {
        static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        const BindingFlags InstanceFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        sealed class RefEq : IEqualityComparer<object>
        {
            public static readonly RefEq Instance = new RefEq();
            public new bool Equals(object a, object b) => ReferenceEquals(a, b);
            public int GetHashCode(object o) => RuntimeHelpers.GetHashCode(o);
        }

        // ---------------- Instantiate ----------------
        internal static Object Instantiate(Object original, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation)
        {
            if (!Object.IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
            if (original is GameObject go) return CloneGameObject(go, parent, worldStays, position, rotation, out _);
            if (original is Component c)
            {
                var root = CloneGameObject(c.gameObject, parent, worldStays, position, rotation, out var map);
                return map.TryGetValue(c, out var mapped) ? (Object)mapped : root.GetComponent(c.GetType());
            }
            var copy = original.CloneAsset();
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject) Engine.RegisterLooseObject(copy);
            return copy;
        }

        static GameObject CloneGameObject(GameObject src, Transform parent, bool worldStays, Vector3? position, Quaternion? rotation, out Dictionary<object, object> map)
        {
            map = new Dictionary<object, object>(RefEq.Instance);
            GameObject root;
            Engine.s_Suppress++;
            try
            {
                root = CloneTree(src, map);
                root.name = src.name + "(Clone)";
                foreach (var kv in map.ToList())
                    if (kv.Key is Component sc && !(sc is Transform)) CopyFields(sc, (Component)kv.Value, map);

                var st = src.m_Transform;
                var rt = root.m_Transform;
                if (position.HasValue)
                {
                    if (parent != null) rt.SetParent(parent, false);
                    rt.position = position.Value;
                    rt.rotation = rotation ?? Quaternion.identity;
                }
                else if (parent == null)
                {
                    rt.m_LocalPosition = st.position;
                    rt.m_LocalRotation = st.rotation;
                    rt.MarkDirty(true);
                    rt.LocalPositionChanged();
                }
                else if (worldStays)
                {
                    rt.m_LocalPosition = st.position;
                    rt.m_LocalRotation = st.rotation;
                    rt.m_LocalScale = st.lossyScale;
                    rt.MarkDirty(true);
                    rt.SetParent(parent, true);
                }
                else rt.SetParent(parent, false);
            }
            finally { Engine.s_Suppress--; }
            Engine.WakeSubtree(root);
            return root;
        }

        static GameObject CloneTree(GameObject src, Dictionary<object, object> map)
        {
            var go = new GameObject(src.name);
            go.m_ActiveSelf = src.m_ActiveSelf;
            go.tag = src.tag;
            go.layer = src.layer;
            go.isStatic = src.isStatic;
            if (src.m_Transform is RectTransform srt) Engine.EnsureRectTransform(go).CopyFrom(srt);
            else
            {
                go.m_Transform.m_LocalPosition = src.m_Transform.m_LocalPosition;
                go.m_Transform.m_LocalRotation = src.m_Transform.m_LocalRotation;
                go.m_Transform.m_LocalScale = src.m_Transform.m_LocalScale;
                go.m_Transform.MarkDirty(true);
            }
            map[src] = go;
            map[src.m_Transform] = go.m_Transform;
            foreach (var c in src.m_Components.ToArray())
            {
                if (c is Transform || c.m_Destroyed) continue;
                var dc = Engine.AddComponentRaw(go, c.GetType(), false);
                if (dc == null) continue;
                if (c is Behaviour b) ((Behaviour)dc).m_Enabled = b.m_Enabled;
                map[c] = dc;
            }
            foreach (var child in src.m_Transform.m_Children.ToArray())
            {
                if (child.m_Destroyed) continue;
                var cg = CloneTree(child.m_GameObject, map);
                cg.m_Transform.m_Parent = go.m_Transform;
                go.m_Transform.m_Children.Add(cg.m_Transform);
                cg.m_Transform.MarkDirty(true);
                cg.m_SceneHandle = go.m_SceneHandle;
            }
            return go;
        }

        // ---------------- field copy ----------------
        internal static bool IsEngineType(Type t) => t.Assembly == s_EngineAssembly;

        static bool IsUserSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsLiteral || f.IsInitOnly || f.IsNotSerialized) return false;
            if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false) || f.IsDefined(typeof(SerializeReference), false))) return false;
            return IsSerializableType(f.FieldType, f.IsDefined(typeof(SerializeReference), false));
        }

        static bool IsSerializableType(Type t, bool byReference)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || t == typeof(decimal)) return true;
            if (typeof(Object).IsAssignableFrom(t)) return true;
            if (typeof(Delegate).IsAssignableFrom(t)) return false;
            if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializableType(t.GetElementType(), byReference);
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializableType(t.GetGenericArguments()[0], byReference);
            if (byReference) return true;
            if (t.IsValueType) return IsEngineType(t) || t.IsSerializable;
            if (t.IsAbstract || t.IsInterface) return false;
            if (IsEngineType(t)) return t.IsSerializable || typeof(Events.UnityEventBase).IsAssignableFrom(t);
            return t.IsSerializable && !(t.IsGenericType && t.Namespace != null && t.Namespace.StartsWith("System"));
        }

        static IEnumerable<FieldInfo> CopyableFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(ScriptableObject) && t != typeof(object); t = t.BaseType)
            {
                bool engine = IsEngineType(t);
                foreach (var f in t.GetFields(InstanceFields))
                {
                    if (f.IsStatic || f.IsLiteral) continue;
                    if (engine)
                    {
                        if (f.IsNotSerialized || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
                        yield return f;
                    }
                    else if (IsUserSerialized(f)) yield return f;
                }
            }
        }

        internal static void CopySerializedFields(object src, object dst, Dictionary<object, object> map)
        {
            map ??= new Dictionary<object, object>(RefEq.Instance);
            foreach (var f in CopyableFields(src.GetType()))
            {
                try { f.SetValue(dst, CopyValue(f.GetValue(src), map, IsEngineType(f.DeclaringType), 0)); }
                catch (Exception) { }
            }
        }

        static void CopyFields(Component src, Component dst, Dictionary<object, object> map) => CopySerializedFields(src, dst, map);

        static object CopyValue(object value, Dictionary<object, object> map, bool engineOwned, int depth)
        {
            if (value == null) return null;
            if (value is Object o) return map.TryGetValue(o, out var m) ? m : o;
            var t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string || value is decimal || value is Delegate || value is Type) return value;
            if (depth > 10) return value;
            if (t.IsValueType && (IsEngineType(t) || !t.IsSerializable)) return value;
            if (value is Array arr)
            {
                var copy = Array.CreateInstance(t.GetElementType(), arr.Length);
                for (int i = 0; i < arr.Length; i++) copy.SetValue(CopyValue(arr.GetValue(i), map, engineOwned, depth + 1), i);
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                var list = (IList)Activator.CreateInstance(t);
                foreach (var item in (IList)value) list.Add(CopyValue(item, map, engineOwned, depth + 1));
                return list;
            }
            if (t.IsSerializable || IsEngineType(t))
            {
                if (!t.IsValueType && map.TryGetValue(value, out var done)) return done;
                object copy;
                try { copy = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(t, true) : RuntimeHelpers.GetUninitializedObject(t); }
                catch (Exception) { return value; }
                if (!t.IsValueType) map[value] = copy;
                for (Type cur = t; cur != null && cur != typeof(object); cur = cur.BaseType)
                {
                    bool engine = IsEngineType(cur);
                    foreach (var f in cur.GetFields(InstanceFields))
                    {
                        if (f.IsStatic || f.IsLiteral) continue;
                        if (engine ? f.IsNotSerialized : !IsUserSerialized(f)) continue;
                        try { f.SetValue(copy, CopyValue(f.GetValue(value), map, engine, depth + 1)); } catch (Exception) { }
                    }
                }
                return copy;
            }
            return value;   // not serialized by Unity: shared
        }

        // ---------------- serialized-field fill ----------------
        internal static bool IsUserType(Type t) => !IsEngineType(t);

        internal static void FillScene(int sceneHandle)
        {
            var roots = Engine.Roots(sceneHandle).ToList();
            FillRoots(roots);
        }

        internal static void FillPrefab(GameObject prefab) => FillRoots(new List<GameObject> { prefab });

        static void FillRoots(List<GameObject> roots)
        {
            var pool = new List<Component>();
            foreach (var r in roots) foreach (var g in Engine.Subtree(r)) pool.AddRange(g.m_Components.Where(c => !c.m_Destroyed));
            foreach (var c in pool.ToList())
                if ((c is MonoBehaviour) && IsUserType(c.GetType())) FillComponent(c, pool, 0);
        }

        /// <summary>
        /// Unity's loading leaves an unassigned object reference null. Here each null GameObject or
        /// Transform field instead gets a new child named after the field. Each null component
        /// field gets the first matching component elsewhere in the pool, or else a new child
        /// holding an engine component. Components made this way are filled in turn, down to three
        /// levels.
        /// </summary>
        static void FillComponent(Component c, List<Component> pool, int depth)
        {
            var made = new List<Component>();
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (IsEngineType(t)) continue;
                foreach (var f in t.GetFields(InstanceFields))
                {
                    if (!IsUserSerialized(f)) continue;
                    Type ft = f.FieldType;
                    object cur;
                    try { cur = f.GetValue(c); } catch (Exception) { continue; }
                    if (!typeof(Object).IsAssignableFrom(ft))
                    {
                        object data = FillData(c, f.Name, ft, cur, pool, made, 0);
                        if (!ReferenceEquals(data, cur)) f.SetValue(c, data);
                        continue;
                    }
                    if (cur != null) continue;
                    Object v = MakeFor(c, f.Name, ft, pool, made);
                    if (v != null) f.SetValue(c, v);
                }
            }
            if (depth < 3)
                foreach (var m in made)
                    if (m is MonoBehaviour && IsUserType(m.GetType())) FillComponent(m, pool, depth + 1);
        }

        /// <summary>
        /// Unity's deserializer never leaves a serialized list, array or [Serializable] class field null: a null
        /// list or array becomes empty, a null class an instance whose own fields are filled the same way (its
        /// object fields under a child named after the field), to Unity's nesting limit.
        /// </summary>
        static object FillData(Component owner, string name, Type ft, object cur, List<Component> pool, List<Component> made, int depth)
        {
            if (depth > 7 || ft.IsValueType || ft == typeof(string) || typeof(Delegate).IsAssignableFrom(ft)) return cur;
            if (ft.IsArray) return cur ?? Array.CreateInstance(ft.GetElementType(), 0);
            if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>)) return cur ?? Activator.CreateInstance(ft);
            if (ft.IsAbstract || ft.IsInterface || !IsUserType(ft) || !IsSerializableType(ft, false)) return cur;
            object inst = cur;
            if (inst == null)
            {
                try { inst = ft.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null ? Activator.CreateInstance(ft, true) : RuntimeHelpers.GetUninitializedObject(ft); }
                catch (Exception) { return cur; }
            }
            Transform holder = null;
            for (Type t = ft; t != null && t != typeof(object); t = t.BaseType)
                foreach (var f in t.GetFields(InstanceFields))
                {
                    if (!IsUserSerialized(f)) continue;
                    object v;
                    try { v = f.GetValue(inst); } catch (Exception) { continue; }
                    if (!typeof(Object).IsAssignableFrom(f.FieldType))
                    {
                        object data = FillData(owner, f.Name, f.FieldType, v, pool, made, depth + 1);
                        if (!ReferenceEquals(data, v)) f.SetValue(inst, data);
                        continue;
                    }
                    if (v != null) continue;
                    if (holder == null)
                    {
                        holder = owner.transform.Find(name);
                        if (holder == null) holder = NewChild(owner, name, false).transform;
                    }
                    Object o = MakeFor(holder, f.Name, f.FieldType, pool, made);
                    if (o != null) f.SetValue(inst, o);
                }
            return inst;
        }

        static GameObject NewChild(Component owner, string name, bool rect)
        {
            var go = new GameObject(name);
            if (rect || owner.transform is RectTransform) Engine.EnsureRectTransform(go);
            go.m_Transform.SetParent(owner.transform, false);
            go.m_SceneHandle = owner.gameObject.m_SceneHandle;
            return go;
        }

        static Object MakeFor(Component owner, string fieldName, Type ft, List<Component> pool, List<Component> made)
        {
            // A null GameObject, Transform or RectTransform field gets a new child object here,
            // where Unity would leave the field null.
            if (ft == typeof(GameObject)) return NewChild(owner, fieldName, false);
            if (ft == typeof(Transform)) return NewChild(owner, fieldName, false).transform;
            if (ft == typeof(RectTransform)) return NewChild(owner, fieldName, true).transform;
            if (typeof(Component).IsAssignableFrom(ft))
            {
                foreach (var p in pool)
                    if (!ReferenceEquals(p, owner) && !p.m_Destroyed && ft.IsInstanceOfType(p)) return p;
                // A game script the scene does not hold stays null, as a reference the scene file cannot hold
                // does in Unity; only the engine's own components get a new child.
                if (IsUserType(ft) && typeof(MonoBehaviour).IsAssignableFrom(ft)) return null;
                var concrete = Host.ConcreteTypeFor(ft);
                if (concrete == null || concrete.IsAbstract) return null;
                var child = NewChild(owner, fieldName, false);
                var comp = Engine.AddComponentRaw(child, concrete, true);
                if (comp != null) made.Add(comp);
                return comp;
            }
            // A null ScriptableObject field gets a fresh instance named after the field, where
            // Unity leaves it null.
            if (typeof(ScriptableObject).IsAssignableFrom(ft))
            {
                var concrete = Host.ConcreteTypeFor(ft);
                if (concrete == null || concrete.IsAbstract) return null;
                var so = ScriptableObject.CreateInstance(concrete);
                so.name = fieldName;
                return so;
            }
            return BlankAsset(ft, fieldName);
        }

        /// <summary>
        /// Builds an empty asset of the field's concrete type, named after the field, where Unity
        /// leaves a missing asset reference null. Components, GameObjects, abstract types and types
        /// that cannot be constructed give null.
        /// </summary>
        internal static Object BlankAsset(Type ft, string name)
        {
            var concrete = Host.ConcreteTypeFor(ft);
            if (concrete == null || concrete.IsAbstract || concrete == typeof(Object)) return null;
            if (typeof(ScriptableObject).IsAssignableFrom(concrete)) { var so = ScriptableObject.CreateInstance(concrete); so.name = name; return so; }
            if (typeof(Component).IsAssignableFrom(concrete) || concrete == typeof(GameObject)) return null;
            try
            {
                var o = (Object)Activator.CreateInstance(concrete, true);
                o.name = name;
                return o;
            }
            catch (Exception) { return null; }
        }
    }
}
