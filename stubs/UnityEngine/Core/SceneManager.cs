// Stands in for Unity's UnityEngine.SceneManagement: scenes are built by the builders registered with Host.RegisterScene.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }
    public enum LocalPhysicsMode { None, Physics2D, Physics3D }
    public enum UnloadSceneOptions { None, UnloadAllEmbeddedSceneObjects }

    public struct LoadSceneParameters
    {
        public LoadSceneMode loadSceneMode;
        public LocalPhysicsMode localPhysicsMode;
        public LoadSceneParameters(LoadSceneMode mode) { loadSceneMode = mode; localPhysicsMode = LocalPhysicsMode.None; }
        public LoadSceneParameters(LoadSceneMode mode, LocalPhysicsMode physicsMode) { loadSceneMode = mode; localPhysicsMode = physicsMode; }
    }

    public struct CreateSceneParameters
    {
        public LocalPhysicsMode localPhysicsMode;
        public CreateSceneParameters(LocalPhysicsMode physicsMode) { localPhysicsMode = physicsMode; }
    }

    [Serializable]
    public struct Scene : IEquatable<Scene>
    {
        internal int m_Handle;
        internal Scene(int handle) { m_Handle = handle; }

        SceneManager.SceneData Data => SceneManager.Data(m_Handle);

        public int handle => m_Handle;
        public string name { get => Data?.name; set { if (Data != null) Data.name = value; } }
        public string path => Data?.path ?? "";
        public int buildIndex => Data?.buildIndex ?? -1;
        public bool isLoaded => Data != null && Data.isLoaded;
        public bool isDirty => false;
        /// <summary>
        /// The flag is kept only in this copy of the struct, so setting it on one Scene value is
        /// not seen through another value with the same handle, unlike Unity, which stores the flag
        /// with the scene itself.
        /// </summary>
        public bool isSubScene { get; set; }
        public int rootCount => Engine.Roots(m_Handle).Count();
        public bool IsValid() => Data != null;
        public GameObject[] GetRootGameObjects() => Engine.Roots(m_Handle).ToArray();
        public void GetRootGameObjects(List<GameObject> rootGameObjects) { rootGameObjects.Clear(); rootGameObjects.AddRange(Engine.Roots(m_Handle)); }

        public static bool operator ==(Scene a, Scene b) => a.m_Handle == b.m_Handle;
        public static bool operator !=(Scene a, Scene b) => a.m_Handle != b.m_Handle;
        public bool Equals(Scene other) => m_Handle == other.m_Handle;
        public override bool Equals(object other) => other is Scene s && s.m_Handle == m_Handle;
        public override int GetHashCode() => m_Handle;
        public override string ToString() => name ?? "";
    }

    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int handle;
            public string name, path;
            public int buildIndex = -1;
            public bool isLoaded;
        }

        sealed class PendingLoad { public string name; public LoadSceneMode mode; public AsyncOperation op; }

        internal const int DontDestroyOnLoadHandle = 1;
        static readonly Dictionary<int, SceneData> s_Scenes = new Dictionary<int, SceneData>();
        static readonly List<PendingLoad> s_Pending = new List<PendingLoad>();
        static int s_NextHandle;
        static int s_Active;
        internal static bool s_FirstSceneLoaded;

        static SceneManager() { ResetScenes(); }

        internal static void ResetScenes()
        {
            s_Scenes.Clear();
            s_Pending.Clear();
            s_Scenes[DontDestroyOnLoadHandle] = new SceneData { handle = DontDestroyOnLoadHandle, name = "DontDestroyOnLoad", path = "", isLoaded = true };
            s_NextHandle = 2;
            var untitled = new SceneData { handle = s_NextHandle++, name = "", path = "", isLoaded = true };
            s_Scenes[untitled.handle] = untitled;
            s_Active = untitled.handle;
        }

        internal static SceneData Data(int handle) => s_Scenes.TryGetValue(handle, out var d) ? d : null;
        internal static int ActiveHandle => s_Active;
        internal static bool HasPendingLoads => s_Pending.Count > 0;

        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;
        public static event UnityAction<Scene> sceneUnloaded;
        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount => s_Scenes.Values.Count(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle);
        public static int loadedSceneCount => sceneCount;
        public static int sceneCountInBuildSettings => Host.SceneNames.Count;

        public static Scene GetActiveScene() => new Scene(s_Active);
        public static bool SetActiveScene(Scene scene)
        {
            var d = Data(scene.m_Handle);
            if (d == null || !d.isLoaded || d.handle == DontDestroyOnLoadHandle) return false;
            var old = GetActiveScene();
            s_Active = d.handle;
            if (old != scene) activeSceneChanged?.Invoke(old, scene);
            return true;
        }
        public static Scene GetSceneAt(int index) => new Scene(s_Scenes.Values.Where(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle).OrderBy(s => s.handle).ElementAt(index).handle);
        public static Scene GetSceneByName(string name)
        {
            string n = NormalizeName(name);
            var d = s_Scenes.Values.FirstOrDefault(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle && (s.name == n || s.path == name));
            return new Scene(d?.handle ?? 0);
        }
        public static Scene GetSceneByPath(string scenePath) => GetSceneByName(scenePath);
        public static Scene GetSceneByBuildIndex(int buildIndex)
        {
            var d = s_Scenes.Values.FirstOrDefault(s => s.isLoaded && s.buildIndex == buildIndex && buildIndex >= 0);
            return new Scene(d?.handle ?? 0);
        }

        public static Scene CreateScene(string sceneName) => CreateScene(sceneName, new CreateSceneParameters());
        public static Scene CreateScene(string sceneName, CreateSceneParameters parameters)
        {
            var d = new SceneData { handle = s_NextHandle++, name = sceneName, path = "", isLoaded = true };
            s_Scenes[d.handle] = d;
            return new Scene(d.handle);
        }

        public static void MoveGameObjectToScene(GameObject go, Scene scene)
        {
            if (go == null || !scene.IsValid()) return;
            if (go.transform.parent != null) { Debug.LogError("Gameobject is not a root in a scene"); return; }
            Engine.MoveToScene(go, scene.m_Handle);
        }

        internal static string NormalizeName(string name)
        {
            if (string.IsNullOrEmpty(name)) return name;
            string n = name.Replace('\\', '/');
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            if (n.EndsWith(".unity", StringComparison.OrdinalIgnoreCase)) n = n.Substring(0, n.Length - 6);
            return n;
        }

        static string Resolve(string sceneName)
        {
            string n = NormalizeName(sceneName);
            if (n != null && Host.SceneBuilders.ContainsKey(n)) return n;
            Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.\nTo add a scene to the build settings use the menu File->Build Settings...");
            return null;
        }

        static string ResolveIndex(int index)
        {
            if (index >= 0 && index < Host.SceneNames.Count) return Host.SceneNames[index];
            Debug.LogError("Cannot load scene: Invalid scene index " + index + ". Use 'File->Build Settings...' to add scenes to the build settings.");
            return null;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            string n = Resolve(sceneName);
            if (n != null) s_Pending.Add(new PendingLoad { name = n, mode = mode });
        }
        /// <summary>
        /// This returns an invalid default Scene, unlike Unity, which returns a handle to the scene
        /// being loaded.
        /// </summary>
        public static Scene LoadScene(string sceneName, LoadSceneParameters parameters) { LoadScene(sceneName, parameters.loadSceneMode); return default; }
        public static void LoadScene(int sceneBuildIndex) => LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            string n = ResolveIndex(sceneBuildIndex);
            if (n != null) s_Pending.Add(new PendingLoad { name = n, mode = mode });
        }

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            string n = Resolve(sceneName);
            if (n == null) return null;
            var op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = n, mode = mode, op = op });
            return op;
        }
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneParameters parameters) => LoadSceneAsync(sceneName, parameters.loadSceneMode);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) => LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            string n = ResolveIndex(sceneBuildIndex);
            if (n == null) return null;
            var op = new AsyncOperation();
            s_Pending.Add(new PendingLoad { name = n, mode = mode, op = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName) => UnloadSceneAsync(GetSceneByName(sceneName));
        public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) => UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex));
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene, UnloadSceneOptions.None);
        /// <summary>
        /// The scene's objects are destroyed and sceneUnloaded is raised before this returns, and
        /// only the operation's completion waits for the engine, while Unity unloads over later
        /// frames; Unity also refuses to unload the last loaded scene, a check this stub does not
        /// make.
        /// </summary>
        public static AsyncOperation UnloadSceneAsync(Scene scene, UnloadSceneOptions options)
        {
            var d = Data(scene.m_Handle);
            if (d == null || !d.isLoaded || d.handle == DontDestroyOnLoadHandle) return null;
            var op = new AsyncOperation();
            Unload(d);
            if (s_Active == d.handle)
            {
                var next = s_Scenes.Values.FirstOrDefault(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle);
                if (next != null) SetActiveScene(new Scene(next.handle));
            }
            Engine.PostInternal(op.Complete);
            return op;
        }
        [Obsolete] public static bool UnloadScene(string sceneName) => UnloadSceneAsync(sceneName) != null;

        static void Unload(SceneData d)
        {
            Engine.DestroySceneObjects(d.handle);
            d.isLoaded = false;
            sceneUnloaded?.Invoke(new Scene(d.handle));
        }

        // runs at the start of a frame: loads requested since the last frame
        internal static void ProcessPendingLoads()
        {
            if (s_Pending.Count == 0) return;
            var batch = s_Pending.ToList();
            foreach (var p in batch)
            {
                if (p.op != null && !p.op.allowSceneActivation) { p.op.m_Progress = 0.9f; continue; }
                s_Pending.Remove(p);
                Load(p.name, p.mode);
                p.op?.Complete();
            }
        }

        static void Load(string name, LoadSceneMode mode)
        {
            Host.EnsureStarted(beforeFirstScene: true);
            var old = GetActiveScene();
            if (mode == LoadSceneMode.Single)
                foreach (var d in s_Scenes.Values.Where(s => s.isLoaded && s.handle != DontDestroyOnLoadHandle).ToList()) Unload(d);

            var sd = new SceneData
            {
                handle = s_NextHandle++, name = name, path = "Assets/Scenes/" + name + ".unity",
                buildIndex = Host.SceneNames.IndexOf(name), isLoaded = true,
            };
            s_Scenes[sd.handle] = sd;
            if (mode == LoadSceneMode.Single) { s_Active = sd.handle; Time.s_LevelLoadTime = Time.s_Time; }

            Engine.s_LoadingSceneHandle = sd.handle;
            Engine.s_Suppress++;
            try { Host.SceneBuilders[name]?.Invoke(); }
            catch (Exception e) { Debug.LogException(e); }
            finally { Engine.s_Suppress--; Engine.s_LoadingSceneHandle = 0; }

            Cloner.FillScene(sd.handle);
            Engine.WakeAll(Engine.Roots(sd.handle));
            Host.AfterFirstScene();
            var scene = new Scene(sd.handle);
            if (mode == LoadSceneMode.Single) activeSceneChanged?.Invoke(old, scene);
            sceneLoaded?.Invoke(scene, mode);
        }
    }
}
