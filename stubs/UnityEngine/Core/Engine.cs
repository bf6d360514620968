// Stands in for Unity's native engine core: object registry, component lifecycle, messages, Invoke and Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Engine
    {
        internal static GameObject ConstructingOwner;

        static readonly List<GameObject> s_Objects = new List<GameObject>();
        static int s_DestroyedCount;
        static readonly List<WeakReference<Object>> s_Loose = new List<WeakReference<Object>>();
        internal static int s_LoadingSceneHandle;
        internal static int s_Suppress;           // > 0 while a scene is built or a clone made: no Awake/OnEnable yet

        internal static int NewObjectSceneHandle => s_LoadingSceneHandle != 0 ? s_LoadingSceneHandle : SceneManager.ActiveHandle;

        // ---------------- registry ----------------
        internal static void RegisterGameObject(GameObject go) => s_Objects.Add(go);

        internal static IEnumerable<GameObject> AllGameObjectsSnapshot()
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                var go = s_Objects[i];
                if (!go.m_Destroyed) yield return go;
            }
        }

        internal static void RegisterLooseObject(Object o)
        {
            lock (s_Loose)
            {
                if (s_Loose.Count > 256 && s_Loose.Count % 256 == 0) s_Loose.RemoveAll(w => !w.TryGetTarget(out var t) || t.m_Destroyed);
                s_Loose.Add(new WeakReference<Object>(o));
            }
        }
        internal static List<Object> LooseObjectsSnapshot()
        {
            var list = new List<Object>();
            lock (s_Loose) foreach (var w in s_Loose) if (w.TryGetTarget(out var o) && !o.m_Destroyed) list.Add(o);
            return list;
        }

        static void Compact()
        {
            if (s_DestroyedCount == 0) return;
            s_Objects.RemoveAll(g => g.m_Destroyed);
            s_DestroyedCount = 0;
            s_Behaviours.RemoveAll(b => b.m_Destroyed);
            s_SortedDirty = true;
        }

        internal static IEnumerable<GameObject> Subtree(GameObject root)
        {
            var stack = new Stack<Transform>();
            stack.Push(root.m_Transform);
            while (stack.Count > 0)
            {
                var t = stack.Pop();
                if (t.m_Destroyed && t != root.m_Transform) continue;
                yield return t.m_GameObject;
                for (int i = t.m_Children.Count - 1; i >= 0; i--) stack.Push(t.m_Children[i]);
            }
        }

        internal static IEnumerable<GameObject> Roots(int sceneHandle)
        {
            for (int i = 0; i < s_Objects.Count; i++)
            {
                var go = s_Objects[i];
                if (!go.m_Destroyed && go.m_SceneHandle == sceneHandle && go.m_Transform.m_Parent == null) yield return go;
            }
        }

        internal static int RootSiblingIndex(Transform t)
        {
            int idx = 0;
            foreach (var go in Roots(t.m_GameObject.m_SceneHandle)) { if (go == t.m_GameObject) return idx; idx++; }
            return 0;
        }

        internal static void SetRootSiblingIndex(Transform t, int index)
        {
            var go = t.m_GameObject;
            var roots = Roots(go.m_SceneHandle).Where(r => r != go).ToList();
            s_Objects.Remove(go);
            if (index >= roots.Count) { s_Objects.Add(go); return; }
            int at = s_Objects.IndexOf(roots[Math.Max(0, index)]);
            s_Objects.Insert(at, go);
        }

        internal static Type FindTypeByName(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try { types = asm.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
                foreach (var t in types) if (t.Name == name || t.FullName == name) return t;
            }
            return null;
        }

        // ---------------- callbacks ----------------
        internal sealed class TypeCallbacks
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy;
            public MethodInfo OnApplicationQuit, OnApplicationPause, OnApplicationFocus;
            public MethodInfo OnTriggerEnter, OnTriggerStay, OnTriggerExit, OnCollisionEnter, OnCollisionStay, OnCollisionExit;
            public int Order;
        }

        internal sealed class Callbacks
        {
            public TypeCallbacks Type;
            public Action Update, LateUpdate, FixedUpdate, OnGUI;
            public long Seq;
        }

        static readonly Dictionary<Type, TypeCallbacks> s_TypeCallbacks = new Dictionary<Type, TypeCallbacks>();

        static readonly Dictionary<(Type, string, int), MethodInfo> s_MethodCache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int argCount)
        {
            var key = (type, name, argCount);
            lock (s_MethodCache)
            {
                if (s_MethodCache.TryGetValue(key, out var cached)) return cached;
                var found = FindMethodUncached(type, name, argCount);
                s_MethodCache[key] = found;
                return found;
            }
        }

        static MethodInfo FindMethodUncached(Type type, string name, int argCount)
        {
            MethodInfo fallback = null;
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(Behaviour) && t != typeof(Component) && t != typeof(Object) && t != typeof(object); t = t.BaseType)
            {
                foreach (var m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (m.Name != name || m.IsGenericMethodDefinition) continue;
                    int n = m.GetParameters().Length;
                    if (n == argCount) return m;
                    if (n <= 1 && fallback == null) fallback = m;
                }
            }
            return fallback;
        }

        internal static TypeCallbacks CallbacksOf(Type type)
        {
            if (s_TypeCallbacks.TryGetValue(type, out var tc)) return tc;
            MethodInfo M(string n, int args) { var m = FindMethod(type, n, args); return m != null && m.GetParameters().Length == args ? m : null; }
            MethodInfo M01(string n) => FindMethod(type, n, 1);
            tc = new TypeCallbacks
            {
                Awake = M("Awake", 0), OnEnable = M("OnEnable", 0), Start = M("Start", 0), Update = M("Update", 0),
                LateUpdate = M("LateUpdate", 0), FixedUpdate = M("FixedUpdate", 0), OnGUI = M("OnGUI", 0),
                OnDisable = M("OnDisable", 0), OnDestroy = M("OnDestroy", 0), OnApplicationQuit = M("OnApplicationQuit", 0),
                OnApplicationPause = M01("OnApplicationPause"), OnApplicationFocus = M01("OnApplicationFocus"),
                OnTriggerEnter = M01("OnTriggerEnter"), OnTriggerStay = M01("OnTriggerStay"), OnTriggerExit = M01("OnTriggerExit"),
                OnCollisionEnter = M01("OnCollisionEnter"), OnCollisionStay = M01("OnCollisionStay"), OnCollisionExit = M01("OnCollisionExit"),
            };
            var order = (DefaultExecutionOrder)type.GetCustomAttributes(typeof(DefaultExecutionOrder), true).FirstOrDefault();
            tc.Order = order?.order ?? 0;
            s_TypeCallbacks[type] = tc;
            return tc;
        }

        static Action MakeAction(MonoBehaviour mb, MethodInfo mi)
        {
            if (mi == null) return null;
            if (mi.ReturnType == typeof(void)) return (Action)Delegate.CreateDelegate(typeof(Action), mb, mi);
            // In this stub, an Update, LateUpdate, FixedUpdate or OnGUI that returns a value is
            // still run every frame, and any enumerator it returns is started as a new coroutine
            // on each call. Unity instead reports that these methods cannot be coroutines.
            return () => { var r = mi.Invoke(mb, null); if (r is IEnumerator e) mb.StartCoroutine(e); };
        }

        static long s_Seq;
        static Callbacks CallbacksFor(MonoBehaviour mb)
        {
            if (mb.m_Callbacks != null) return mb.m_Callbacks;
            var tc = CallbacksOf(mb.GetType());
            mb.m_Callbacks = new Callbacks
            {
                Type = tc, Seq = ++s_Seq,
                Update = MakeAction(mb, tc.Update), LateUpdate = MakeAction(mb, tc.LateUpdate),
                FixedUpdate = MakeAction(mb, tc.FixedUpdate), OnGUI = MakeAction(mb, tc.OnGUI),
            };
            return mb.m_Callbacks;
        }

        internal static void Call(Object target, MethodInfo mi, params object[] args)
        {
            if (mi == null) return;
            try
            {
                var pars = mi.GetParameters();
                object[] a = pars.Length == 0 ? null : (args != null && args.Length >= pars.Length ? args : new object[pars.Length]);
                var r = mi.Invoke(target, a);
                if (r is IEnumerator e && target is MonoBehaviour mb && mb.gameObject != null && mb.gameObject.activeInHierarchy) mb.StartCoroutine(e);
            }
            catch (TargetInvocationException tie) { Debug.LogException(tie.InnerException ?? tie, target); }
        }

        internal static void Safe(Action a, Object context)
        {
            try { a(); }
            catch (Exception e) { Debug.LogException(e, context); }
        }

        internal static void CallScriptableAwake(ScriptableObject so)
        {
            var t = so.GetType();
            Call(so, FindMethodOn(t, "Awake"));
            Call(so, FindMethodOn(t, "OnEnable"));
        }
        static MethodInfo FindMethodOn(Type type, string name)
        {
            for (Type t = type; t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var m = t.GetMethod(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (m != null) return m;
            }
            return null;
        }

        // ---------------- behaviours and ordering ----------------
        static readonly List<MonoBehaviour> s_Behaviours = new List<MonoBehaviour>();
        static MonoBehaviour[] s_Sorted = Array.Empty<MonoBehaviour>();
        static bool s_SortedDirty;
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();

        internal static MonoBehaviour[] SortedBehaviours()
        {
            if (s_SortedDirty)
            {
                s_Sorted = s_Behaviours.Where(b => !b.m_Destroyed)
                    .OrderBy(b => b.m_Callbacks.Type.Order).ThenBy(b => b.m_Callbacks.Seq).ToArray();
                s_SortedDirty = false;
            }
            return s_Sorted;
        }

        static int OrderOf(MonoBehaviour mb) => CallbacksOf(mb.GetType()).Order;

        internal static bool LifecycleLive(GameObject go) => go != null && !go.IsAsset && s_Suppress == 0;

        internal static void AwakeAndEnable(MonoBehaviour mb)
        {
            if (mb.m_Destroyed || mb.m_GameObject == null || mb.m_GameObject.IsAsset) return;
            if (!mb.m_GameObject.activeInHierarchy) return;
            var cb = CallbacksFor(mb);
            if (!mb.m_Awoken)
            {
                mb.m_Awoken = true;
                s_Behaviours.Add(mb);
                s_SortedDirty = true;
                Call(mb, cb.Type.Awake);
            }
            if (mb.m_Enabled && !mb.m_EnabledCalled && !mb.m_Destroyed && mb.m_GameObject.activeInHierarchy)
            {
                mb.m_EnabledCalled = true;
                Call(mb, cb.Type.OnEnable);
                QueueStart(mb);
            }
        }

        static void QueueStart(MonoBehaviour mb)
        {
            if (mb.m_Started || mb.m_StartQueued) return;
            mb.m_StartQueued = true;
            s_StartQueue.Add(mb);
        }

        internal static void Disable(MonoBehaviour mb)
        {
            if (!mb.m_EnabledCalled) return;
            mb.m_EnabledCalled = false;
            Call(mb, CallbacksFor(mb).Type.OnDisable);
        }

        internal static void RunPendingStarts()
        {
            int guard = 0;
            while (s_StartQueue.Count > 0 && guard++ < 100)
            {
                var batch = s_StartQueue.OrderBy(OrderOf).ToList();
                s_StartQueue.Clear();
                foreach (var mb in batch)
                {
                    mb.m_StartQueued = false;
                    if (mb.m_Destroyed || mb.m_Started) continue;
                    if (!mb.isActiveAndEnabled) continue;   // OnEnable queues it again
                    mb.m_Started = true;
                    Call(mb, CallbacksFor(mb).Type.Start);
                }
            }
        }

        internal static void BehaviourEnabledChanged(Behaviour b)
        {
            if (!(b is MonoBehaviour mb) || mb.m_Destroyed) return;
            var go = mb.m_GameObject;
            if (!LifecycleLive(go) || !go.activeInHierarchy) return;
            if (mb.m_Enabled) AwakeAndEnable(mb);
            else Disable(mb);
        }

        // collects the MonoBehaviours of a subtree that are active in the hierarchy, in execution order
        static List<MonoBehaviour> CollectActive(GameObject root)
        {
            var list = new List<MonoBehaviour>();
            void Rec(GameObject g)
            {
                if (g.m_Destroyed || !g.m_ActiveSelf) return;
                foreach (var c in g.m_Components) if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
                foreach (var ch in g.m_Transform.m_Children.ToArray()) Rec(ch.m_GameObject);
            }
            if (root.activeInHierarchy)
            {
                foreach (var c in root.m_Components) if (c is MonoBehaviour mb && !mb.m_Destroyed) list.Add(mb);
                foreach (var ch in root.m_Transform.m_Children.ToArray()) Rec(ch.m_GameObject);
            }
            return list.Select((mb, i) => (mb, i)).OrderBy(p => OrderOf(p.mb)).ThenBy(p => p.i).Select(p => p.mb).ToList();
        }

        internal static void WakeSubtree(GameObject root)
        {
            if (!LifecycleLive(root)) return;
            foreach (var mb in CollectActive(root)) AwakeAndEnable(mb);
        }

        internal static void WakeAll(IEnumerable<GameObject> roots)
        {
            if (s_Suppress != 0) return;
            var all = new List<MonoBehaviour>();
            foreach (var r in roots.ToList()) if (!r.IsAsset) all.AddRange(CollectActive(r));
            foreach (var mb in all.Select((mb, i) => (mb, i)).OrderBy(p => OrderOf(p.mb)).ThenBy(p => p.i).Select(p => p.mb)) AwakeAndEnable(mb);
        }

        internal static void HierarchyActivationChanged(GameObject go, bool active)
        {
            if (!LifecycleLive(go)) return;
            if (active) WakeSubtree(go);
            else DeactivateRec(go, true);
        }

        static void DeactivateRec(GameObject g, bool force)
        {
            if (!force && !g.m_ActiveSelf) return;
            foreach (var c in g.m_Components.ToArray())
                if (c is MonoBehaviour mb && !mb.m_Destroyed)
                {
                    Coroutines.StopAll(mb);
                    Disable(mb);
                }
            foreach (var ch in g.m_Transform.m_Children.ToArray()) DeactivateRec(ch.m_GameObject, false);
        }

        // ---------------- components ----------------
        internal static Type ConcreteFor(Type t) => Host.ConcreteTypeFor(t);

        internal static RectTransform EnsureRectTransform(GameObject go)
        {
            if (go.m_Transform is RectTransform rt) return rt;
            var old = go.m_Transform;
            rt = new RectTransform(go);
            rt.CopyFrom(old);
            rt.m_Parent = old.m_Parent;
            if (old.m_Parent != null)
            {
                int i = old.m_Parent.m_Children.IndexOf(old);
                old.m_Parent.m_Children[i] = rt;
            }
            foreach (var c in old.m_Children) { c.m_Parent = rt; rt.m_Children.Add(c); }
            old.m_Children.Clear();
            int idx = go.m_Components.IndexOf(old);
            go.m_Components[idx] = rt;
            go.m_Transform = rt;
            old.m_Destroyed = true;
            rt.MarkDirty(true);
            rt.LocalPositionChanged();
            return rt;
        }

        static readonly Dictionary<Type, RequireComponent[]> s_Required = new Dictionary<Type, RequireComponent[]>();
        static readonly Dictionary<Type, bool> s_DisallowMultiple = new Dictionary<Type, bool>();
        static RequireComponent[] Required(Type type)
        {
            lock (s_Required)
            {
                if (!s_Required.TryGetValue(type, out var r)) s_Required[type] = r = type.GetCustomAttributes(typeof(RequireComponent), true).Cast<RequireComponent>().ToArray();
                return r;
            }
        }
        static bool DisallowMultiple(Type type)
        {
            lock (s_DisallowMultiple)
            {
                if (!s_DisallowMultiple.TryGetValue(type, out var d)) s_DisallowMultiple[type] = d = type.GetCustomAttributes(typeof(DisallowMultipleComponent), true).Length > 0;
                return d;
            }
        }

        internal static Component AddComponentRaw(GameObject go, Type type, bool requirements = true)
        {
            if (type == typeof(Transform)) return go.m_Transform;
            if (type == typeof(RectTransform)) return EnsureRectTransform(go);
            if (requirements)
            foreach (RequireComponent req in Required(type))
                foreach (var rt in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                    if (rt != null && go.GetComponent(rt) == null)
                    {
                        var concrete = ConcreteFor(rt);
                        if (concrete != null && !concrete.IsAbstract) AddComponent(go, concrete);
                    }
            var prev = ConstructingOwner;
            ConstructingOwner = go;
            Component c;
            try { c = (Component)Activator.CreateInstance(type, true); }
            catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); return null; }
            finally { ConstructingOwner = prev; }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (!Object.IsAlive(go)) throw new MissingReferenceException("The object of type 'GameObject' has been destroyed but you are still trying to access it.");
            if (type == null || !typeof(Component).IsAssignableFrom(type))
            {
                Debug.LogError("AddComponent asking for invalid type " + type);
                return null;
            }
            if (type.IsAbstract || type.IsInterface)
            {
                Debug.LogError("Cannot add component of type '" + type.Name + "' because it is abstract. Add component of type that is derived from '" + type.Name + "' instead.");
                return null;
            }
            if (DisallowMultiple(type) && go.GetComponent(type) != null)
            {
                Debug.LogWarning("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
                return null;
            }
            var c = AddComponentRaw(go, type);
            if (c is MonoBehaviour mb && LifecycleLive(go) && go.activeInHierarchy) AwakeAndEnable(mb);
            return c;
        }

        // ---------------- destroy ----------------
        static readonly List<Object> s_DestroyQueue = new List<Object>();
        static readonly List<(double time, Object obj)> s_TimedDestroys = new List<(double, Object)>();

        internal static void QueueDestroy(Object obj, float t)
        {
            if (t > 0f) { s_TimedDestroys.Add((Time.s_Time + t, obj)); return; }
            if (obj.m_DestroyQueued) return;
            obj.m_DestroyQueued = true;
            s_DestroyQueue.Add(obj);
        }

        internal static void ProcessDestroys()
        {
            for (int i = s_TimedDestroys.Count - 1; i >= 0; i--)
                if (s_TimedDestroys[i].time <= Time.s_Time + 1e-5)
                {
                    var o = s_TimedDestroys[i].obj;
                    s_TimedDestroys.RemoveAt(i);
                    QueueDestroy(o, 0f);
                }
            int guard = 0;
            while (s_DestroyQueue.Count > 0 && guard++ < 100)
            {
                var batch = s_DestroyQueue.ToArray();
                s_DestroyQueue.Clear();
                foreach (var o in batch) DestroyNow(o);
            }
            Compact();
        }

        internal static void DestroyNow(Object o)
        {
            if (!Object.IsAlive(o)) return;
            switch (o)
            {
                case GameObject go: DestroyGameObject(go); break;
                case Transform _:
                    Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                    o.m_DestroyQueued = false;
                    break;
                case Component c: DestroyComponent(c); break;
                case ScriptableObject so:
                    Call(so, FindMethodOn(so.GetType(), "OnDisable"));
                    Call(so, FindMethodOn(so.GetType(), "OnDestroy"));
                    so.m_Destroyed = true;
                    break;
                default: o.m_Destroyed = true; break;
            }
        }

        static void DestroyComponent(Component c)
        {
            if (c is MonoBehaviour mb)
            {
                Coroutines.StopAll(mb);
                mb.m_Invokes?.Clear();
                if (!mb.m_GameObject.IsAsset) Disable(mb);
                if (mb.m_Awoken) Call(mb, CallbacksFor(mb).Type.OnDestroy);
                mb.CancelDestroyToken();
            }
            c.m_Destroyed = true;
            c.m_GameObject.m_Components.Remove(c);
            s_SortedDirty = true;
            s_DestroyedCount++;
        }

        static void DestroyGameObject(GameObject go)
        {
            var all = Subtree(go).ToList();
            if (!go.IsAsset && go.activeInHierarchy) DeactivateRec(go, true);
            foreach (var g in all)
                foreach (var c in g.m_Components.ToArray())
                    if (c is MonoBehaviour mb && !mb.m_Destroyed)
                    {
                        Coroutines.StopAll(mb);
                        mb.m_Invokes?.Clear();
                        if (mb.m_Awoken) Call(mb, CallbacksFor(mb).Type.OnDestroy);
                        mb.CancelDestroyToken();
                    }
            foreach (var g in all)
            {
                g.m_Destroyed = true;
                foreach (var c in g.m_Components) c.m_Destroyed = true;
                s_DestroyedCount++;
            }
            var p = go.m_Transform.m_Parent;
            if (p != null) { p.m_Children.Remove(go.m_Transform); go.m_Transform.m_Parent = null; go.m_Transform.MarkDirty(true); }
            s_SortedDirty = true;
        }

        // ---------------- hierarchy and scenes ----------------
        internal static void ParentChanged(Transform t)
        {
            var go = t.m_GameObject;
            int oldHandle = go.m_SceneHandle;
            int newHandle = t.m_Parent != null ? t.m_Parent.m_GameObject.m_SceneHandle : oldHandle;
            if (newHandle == oldHandle) return;
            foreach (var g in Subtree(go)) g.m_SceneHandle = newHandle;
            if (oldHandle == 0 && newHandle != 0) WakeSubtree(go);
        }

        internal static void MoveToScene(GameObject go, int handle)
        {
            foreach (var g in Subtree(go)) g.m_SceneHandle = handle;
            // keep it last among the roots, as a newly moved root is
            s_Objects.Remove(go);
            s_Objects.Add(go);
        }

        internal static void DestroySceneObjects(int handle)
        {
            foreach (var root in Roots(handle).ToList()) DestroyNow(root);
            Compact();
        }

        internal static void DestroyEverything(bool keepRegisteredPrefabs, ISet<GameObject> keep)
        {
            foreach (var go in s_Objects.ToList())
            {
                if (go.m_Destroyed || go.m_Transform.m_Parent != null) continue;
                if (keep != null && keep.Contains(go)) continue;
                DestroyNow(go);
            }
            s_DestroyQueue.Clear();
            s_TimedDestroys.Clear();
            s_StartQueue.Clear();
            s_Invokers.Clear();
            Compact();
        }

        // ---------------- frame phases ----------------
        internal static void RunUpdate()
        {
            foreach (var mb in SortedBehaviours())
            {
                var cb = mb.m_Callbacks;
                if (cb.Update == null || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                Safe(cb.Update, mb);
            }
        }
        internal static void RunLateUpdate()
        {
            foreach (var mb in SortedBehaviours())
            {
                var cb = mb.m_Callbacks;
                if (cb.LateUpdate == null || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                Safe(cb.LateUpdate, mb);
            }
        }
        internal static void RunFixedUpdate()
        {
            foreach (var mb in SortedBehaviours())
            {
                var cb = mb.m_Callbacks;
                if (cb.FixedUpdate == null || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                Safe(cb.FixedUpdate, mb);
            }
        }
        internal static void RunOnGUI()
        {
            foreach (var mb in SortedBehaviours())
            {
                var cb = mb.m_Callbacks;
                if (cb.OnGUI == null || !mb.m_Started || !mb.isActiveAndEnabled) continue;
                Safe(cb.OnGUI, mb);
            }
        }
        internal static bool AnyOnGUI()
        {
            foreach (var mb in SortedBehaviours()) if (mb.m_Callbacks.OnGUI != null && mb.isActiveAndEnabled) return true;
            return false;
        }

        internal static void BroadcastApplication(string which, object arg)
        {
            foreach (var mb in SortedBehaviours().ToArray())
            {
                if (mb.m_Destroyed || !mb.m_GameObject.activeInHierarchy) continue;
                var tc = mb.m_Callbacks.Type;
                var mi = which == "quit" ? tc.OnApplicationQuit : which == "pause" ? tc.OnApplicationPause : tc.OnApplicationFocus;
                Call(mb, mi, arg);
            }
        }

        // ---------------- Invoke ----------------
        internal sealed class InvokeEntry { public string method; public double time; public float repeat; }
        static readonly List<MonoBehaviour> s_Invokers = new List<MonoBehaviour>();

        internal static void AddInvoke(MonoBehaviour mb, string method, float time, float repeat)
        {
            if (repeat == 0f || (repeat > 0f && repeat < 0.00001f)) { Debug.LogError("Invoke repeat rate has to be larger than 0.00001F)"); return; }
            mb.m_Invokes ??= new List<InvokeEntry>();
            mb.m_Invokes.Add(new InvokeEntry { method = method, time = Time.s_Time + Math.Max(0f, time), repeat = repeat });
            if (!s_Invokers.Contains(mb)) s_Invokers.Add(mb);
        }

        internal static void RunInvokes()
        {
            foreach (var mb in s_Invokers.ToArray())
            {
                if (mb.m_Destroyed || mb.m_Invokes == null || mb.m_Invokes.Count == 0) { s_Invokers.Remove(mb); continue; }
                foreach (var e in mb.m_Invokes.ToArray())
                {
                    if (e.time > Time.s_Time + 1e-5 || !mb.m_Invokes.Contains(e)) continue;
                    if (e.repeat > 0f) e.time += e.repeat; else mb.m_Invokes.Remove(e);
                    var mi = FindMethod(mb.GetType(), e.method, 0);
                    if (mi == null) { Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + e.method + " couldn't be called."); mb.m_Invokes.Remove(e); continue; }
                    if (!mb.m_GameObject.activeInHierarchy) continue;
                    Call(mb, mi);
                    if (mb.m_Destroyed) break;
                }
            }
        }

        // ---------------- SendMessage ----------------
        internal static bool SendMessageTo(GameObject go, string method, object value)
        {
            if (go.m_Destroyed || !go.activeInHierarchy) return false;
            bool found = false;
            foreach (var c in go.m_Components.ToArray())
            {
                if (!(c is MonoBehaviour mb) || mb.m_Destroyed) continue;
                var mi = FindMethod(mb.GetType(), method, value == null ? 0 : 1);
                if (mi == null) continue;
                found = true;
                Call(mb, mi, value);
            }
            return found;
        }

        // ---------------- main-thread work for the next frame ----------------
        static readonly List<Action> s_InternalPosts = new List<Action>();
        internal static void PostInternal(Action a) { lock (s_InternalPosts) s_InternalPosts.Add(a); }
        internal static void RunInternalPosts()
        {
            Action[] batch;
            lock (s_InternalPosts) { batch = s_InternalPosts.ToArray(); s_InternalPosts.Clear(); }
            foreach (var a in batch) Safe(a, null);
        }
        internal static void ClearInternalPosts() { lock (s_InternalPosts) s_InternalPosts.Clear(); }
        internal static bool HasInternalPosts { get { lock (s_InternalPosts) return s_InternalPosts.Count > 0; } }

        // ---------------- reset ----------------
        internal static void ResetAll(ISet<GameObject> keep)
        {
            DestroyEverything(true, keep);
            Coroutines.Clear();
        }
    }
}
