// Stands in for Unity's UnityEngine.Object: identity, destroyed-is-null semantics, Instantiate, Destroy and the Find calls.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum HideFlags { None = 0, HideInHierarchy = 1, HideInInspector = 2, DontSaveInEditor = 4, NotEditable = 8, DontSaveInBuild = 16, DontUnloadUnusedAsset = 32, DontSave = 52, HideAndDontSave = 61 }
    public enum FindObjectsInactive { Exclude, Include }
    public enum FindObjectsSortMode { None, InstanceID }

    public class Object
    {
        static int s_NextInstanceId;

        internal int m_InstanceId;
        internal bool m_Destroyed;        // the "native" object is gone: the managed one compares equal to null
        internal bool m_DestroyQueued;
        string m_Name = "";

        public Object()
        {
            m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
        }

        public string name
        {
            get => GetName();
            set => SetName(value);
        }
        internal virtual string GetName() => m_Name;
        internal virtual void SetName(string value) => m_Name = value ?? "";

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;
        public int GetEntityId() => m_InstanceId;

        public override int GetHashCode() => m_InstanceId;
        public override bool Equals(object other)
        {
            if (other is Object o) return CompareBaseObjects(this, o);
            if (other == null) return !IsAlive(this);
            return false;
        }
        public override string ToString() => IsAlive(this) ? name + " (" + GetType().FullName + ")" : "null";

        internal static bool IsAlive(Object o) => (object)o != null && !o.m_Destroyed;

        static bool CompareBaseObjects(Object a, Object b)
        {
            bool aNull = !IsAlive(a), bNull = !IsAlive(b);
            if (aNull && bNull) return true;
            if (aNull || bNull) return false;
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object x, Object y) => CompareBaseObjects(x, y);
        public static bool operator !=(Object x, Object y) => !CompareBaseObjects(x, y);
        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- Instantiate ----
        public static Object Instantiate(Object original) => Cloner.Instantiate(original, null, false, null, null);
        public static Object Instantiate(Object original, Transform parent) => Cloner.Instantiate(original, parent, false, null, null);
        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace) => Cloner.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) => Cloner.Instantiate(original, null, true, position, rotation);
        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent) => Cloner.Instantiate(original, parent, true, position, rotation);
        public static Object Instantiate(Object original, Scene scene)
        {
            var o = Cloner.Instantiate(original, null, false, null, null);
            GameObject go = o as GameObject ?? (o as Component)?.gameObject;
            if (go != null) SceneManager.MoveGameObjectToScene(go, scene);
            return o;
        }
        public static T Instantiate<T>(T original) where T : Object => (T)Cloner.Instantiate(original, null, false, null, null);
        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, false, null, null);
        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Cloner.Instantiate(original, parent, worldPositionStays, null, null);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Cloner.Instantiate(original, null, true, position, rotation);
        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Cloner.Instantiate(original, parent, true, position, rotation);
        /// <summary>
        /// The operation finishes at once, with the clone already made and stored in Result, unlike
        /// Unity, where InstantiateAsync can finish on a later frame.
        /// </summary>
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original) where T : Object => new AsyncInstantiateOperation<T>(Instantiate(original));
        public static AsyncInstantiateOperation<T> InstantiateAsync<T>(T original, Transform parent) where T : Object => new AsyncInstantiateOperation<T>(Instantiate(original, parent));

        // ---- Destroy ----
        public static void Destroy(Object obj) => Destroy(obj, 0f);
        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj)) return;
            if (IsAssetObject(obj)) { Debug.LogError("Destroying assets is not permitted to avoid data loss."); return; }
            Engine.QueueDestroy(obj, t);
        }

        static bool IsAssetObject(Object obj) => (obj is GameObject g && g.IsAsset) || (obj is Component c && c.m_GameObject != null && c.m_GameObject.IsAsset);
        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsAlive(obj)) return;
            if (!allowDestroyingAssets && IsAssetObject(obj))
            {
                Debug.LogError("Destroying assets is not permitted to avoid data loss.\nIf you really want to remove an asset use DestroyImmediate (theObject, true);");
                return;
            }
            Engine.DestroyNow(obj);
        }
        public static void DestroyObject(Object obj) => Destroy(obj);

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go == null) return;
            if (go.transform.parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            Engine.MoveToScene(go, SceneManager.DontDestroyOnLoadHandle);
        }

        // ---- Find ----
        internal static IEnumerable<Object> FindAll(Type type, bool includeInactive)
        {
            var list = Engine.AllGameObjectsSnapshot();
            bool wantGo = type == typeof(GameObject) || type == typeof(Object);
            foreach (var go in list)
            {
                if (go.m_Destroyed || go.IsAsset) continue;
                if (!includeInactive && !go.activeInHierarchy) continue;
                if (wantGo) yield return go;
                if (type == typeof(GameObject)) continue;
                var comps = go.m_Components;
                for (int i = 0; i < comps.Count; i++)
                {
                    var c = comps[i];
                    if (!c.m_Destroyed && type.IsInstanceOfType(c)) yield return c;
                }
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
                foreach (var o in Engine.LooseObjectsSnapshot())
                    if (!o.m_Destroyed && type.IsInstanceOfType(o)) yield return o;
        }

        static Object[] Sorted(IEnumerable<Object> items, FindObjectsSortMode mode)
        {
            var arr = items.ToArray();
            if (mode == FindObjectsSortMode.InstanceID) Array.Sort(arr, (a, b) => a.m_InstanceId.CompareTo(b.m_InstanceId));
            return arr;
        }

        public static T FindFirstObjectByType<T>() where T : Object => (T)FindAll(typeof(T), false).FirstOrDefault();
        public static T FindFirstObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => (T)FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static Object FindFirstObjectByType(Type type) => FindAll(type, false).FirstOrDefault();
        public static Object FindFirstObjectByType(Type type, FindObjectsInactive findObjectsInactive) => FindAll(type, findObjectsInactive == FindObjectsInactive.Include).FirstOrDefault();
        public static T FindAnyObjectByType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindAnyObjectByType<T>(FindObjectsInactive findObjectsInactive) where T : Object => FindFirstObjectByType<T>(findObjectsInactive);
        public static Object FindAnyObjectByType(Type type) => FindFirstObjectByType(type);
        public static Object FindAnyObjectByType(Type type, FindObjectsInactive findObjectsInactive) => FindFirstObjectByType(type, findObjectsInactive);
        public static T[] FindObjectsByType<T>(FindObjectsSortMode sortMode) where T : Object => Sorted(FindAll(typeof(T), false), sortMode).Cast<T>().ToArray();
        public static T[] FindObjectsByType<T>(FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) where T : Object => Sorted(FindAll(typeof(T), findObjectsInactive == FindObjectsInactive.Include), sortMode).Cast<T>().ToArray();
        public static Object[] FindObjectsByType(Type type, FindObjectsSortMode sortMode) => Sorted(FindAll(type, false), sortMode);
        public static Object[] FindObjectsByType(Type type, FindObjectsInactive findObjectsInactive, FindObjectsSortMode sortMode) => Sorted(FindAll(type, findObjectsInactive == FindObjectsInactive.Include), sortMode);
        public static T FindObjectOfType<T>() where T : Object => FindFirstObjectByType<T>();
        public static T FindObjectOfType<T>(bool includeInactive) where T : Object => (T)FindAll(typeof(T), includeInactive).FirstOrDefault();
        public static Object FindObjectOfType(Type type) => FindFirstObjectByType(type);
        public static Object FindObjectOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).FirstOrDefault();
        /// <summary>
        /// These overloads return the matches in scene walk order with no sort, unlike Unity, whose
        /// FindObjectsOfType returns them sorted by instance ID.
        /// </summary>
        public static T[] FindObjectsOfType<T>() where T : Object => FindAll(typeof(T), false).Cast<T>().ToArray();
        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindAll(typeof(T), includeInactive).Cast<T>().ToArray();
        public static Object[] FindObjectsOfType(Type type) => FindAll(type, false).ToArray();
        public static Object[] FindObjectsOfType(Type type, bool includeInactive) => FindAll(type, includeInactive).ToArray();

        // asset-like objects (materials, textures, meshes...) make a copy of themselves for Instantiate
        internal virtual Object CloneAsset()
        {
            var copy = (Object)MemberwiseClone();
            copy.m_InstanceId = System.Threading.Interlocked.Increment(ref s_NextInstanceId);
            copy.m_Destroyed = false;
            copy.m_DestroyQueued = false;
            return copy;
        }
    }

    public class AsyncInstantiateOperation<T> : AsyncOperation where T : Object
    {
        public T[] Result { get; }
        internal AsyncInstantiateOperation(T result) { Result = new[] { result }; Complete(); }
    }
}
