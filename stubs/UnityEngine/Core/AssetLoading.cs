// Stands in for Unity's Resources and AssetBundle: prefabs registered with Host.RegisterPrefab, bundles in the plain text
// format of HOST-API.md ("bundle <name>", "asset <AssetName>", "scene <SceneName>"); unknown assets get blank placeholders.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle m_Bundle;
        public AssetBundle assetBundle => m_Bundle;
    }

    public sealed class AssetBundleRequest : ResourceRequest
    {
        internal Object[] m_All = Array.Empty<Object>();
        public Object[] allAssets => m_All;
    }

    public enum AssetBundleLoadResult { Success, Cancelled, NotMatchingCrc, FailedCache, NotValidAssetBundle, NoSerializedData, NotCompatible, AlreadyLoaded, FailedRead, FailedDecompression, FailedWrite, FailedDeleteRecompressionTarget, RecompressionTargetIsLoaded, RecompressionTargetExistsButNotArchive }

    public sealed class AssetBundleUnloadOperation : AsyncOperation { }

    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Placeholders = new Dictionary<string, Object>();

        /// <summary>
        /// Resolution goes from a registered prefab, to a file under Resources on disk, to a blank
        /// placeholder. Unity returns null for a missing asset type, but here Load gives a blank
        /// asset instead.
        /// </summary>
        internal static Object Find(string path, Type type)
        {
            if (type == null) type = typeof(Object);
            var prefab = Host.FindPrefab(path);
            if (prefab != null)
            {
                if (type.IsInstanceOfType(prefab)) return prefab;
                if (typeof(Component).IsAssignableFrom(type) || type.IsInterface) return prefab.GetComponent(type);
            }
            return FromDisk(path, type) ?? Placeholder(path, type);
        }

        // <app>/Resources/<path>.<ext> on disk, if the player ships one
        static Object FromDisk(string path, Type type)
        {
            // Only .png, .jpg and .jpeg files become textures or sprites. Any other file becomes a
            // TextAsset for TextAsset or Object requests, and other types fall through to a
            // placeholder.
            if (string.IsNullOrEmpty(path)) return null;
            string baseDir = Path.Combine(AppContext.BaseDirectory, "Resources");
            if (!Directory.Exists(baseDir)) return null;
            string dir = Path.GetDirectoryName(Path.Combine(baseDir, path));
            string stem = Path.GetFileName(path);
            if (dir == null || !Directory.Exists(dir)) return null;
            var file = Directory.GetFiles(dir, stem + ".*").FirstOrDefault();
            if (file == null) return null;
            try
            {
                string ext = Path.GetExtension(file).ToLowerInvariant();
                if ((ext == ".png" || ext == ".jpg" || ext == ".jpeg") && (type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite) || type == typeof(Object)))
                {
                    var tex = new Texture2D(2, 2) { name = stem };
                    tex.LoadImage(File.ReadAllBytes(file));
                    if (type == typeof(Sprite)) return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    return tex;
                }
                if (type == typeof(TextAsset) || type == typeof(Object)) return new TextAsset(File.ReadAllBytes(file)) { name = stem };
            }
            catch (Exception e) { Debug.LogWarning("Resources: could not read " + file + ": " + e.Message); }
            return null;
        }

        // a blank asset of an asset type (GameObjects and components are not made up: Load gives null, as Unity does)
        static Object Placeholder(string path, Type type)
        {
            if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type) || type.IsInterface) return null;
            string key = type.FullName + ":" + path;
            lock (s_Placeholders)
            {
                // One placeholder is cached per type name and path, so repeated loads return the
                // same object until it is destroyed.
                if (s_Placeholders.TryGetValue(key, out var o) && o) return o;
                string name = Path.GetFileNameWithoutExtension(path ?? "");
                o = Cloner.BlankAsset(type, name);
                if (o != null) s_Placeholders[key] = o;
                return o;
            }
        }

        public static Object Load(string path) => Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Find(path, typeof(T)) as T;

        public static ResourceRequest LoadAsync(string path) => LoadAsync(path, typeof(Object));
        public static ResourceRequest LoadAsync<T>(string path) where T : Object => LoadAsync(path, typeof(T));
        public static ResourceRequest LoadAsync(string path, Type type)
        {
            var req = new ResourceRequest();
            Engine.PostInternal(() => { req.m_Asset = Find(path, type); req.Complete(); });
            return req;
        }

        public static Object[] LoadAll(string path) => LoadAll(path, typeof(Object));
        /// <summary>
        /// Only registered prefabs are searched, with a case-insensitive folder prefix. Disk files
        /// and placeholders are never returned.
        /// </summary>
        public static Object[] LoadAll(string path, Type systemTypeInstance)
        {
            string prefix = (path ?? "").Trim('/');
            var list = new List<Object>();
            foreach (var kv in Host.Prefabs)
            {
                if (kv.Value == null) continue;
                string n = kv.Key.Replace('\\', '/');
                if (prefix.Length > 0 && !n.StartsWith(prefix + "/", StringComparison.OrdinalIgnoreCase)) continue;
                if (systemTypeInstance.IsInstanceOfType(kv.Value)) list.Add(kv.Value);
                else if (typeof(Component).IsAssignableFrom(systemTypeInstance)) { var c = kv.Value.GetComponent(systemTypeInstance); if (c != null) list.Add(c); }
            }
            return list.ToArray();
        }
        public static T[] LoadAll<T>(string path) where T : Object => LoadAll(path, typeof(T)).Cast<T>().ToArray();

        public static T GetBuiltinResource<T>(string path) where T : Object => (T)GetBuiltinResource(typeof(T), path);
        public static Object GetBuiltinResource(Type type, string path)
        {
            if (type == typeof(Font)) return new Font(Path.GetFileNameWithoutExtension(path));
            if (type == typeof(Mesh))
            {
                string n = Path.GetFileNameWithoutExtension(path);
                // A mesh name that is not a PrimitiveType gives a cube.
                return Enum.TryParse(n, true, out PrimitiveType pt) ? Mesh.Primitive(pt) : Mesh.Primitive(PrimitiveType.Cube);
            }
            return Placeholder("builtin:" + path, type);
        }

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
        public static Object[] FindObjectsOfTypeAll(Type type)
        {
            var list = new List<Object>();
            foreach (var go in Engine.AllGameObjectsSnapshot())
            {
                if (type.IsInstanceOfType(go)) list.Add(go);
                foreach (var c in go.m_Components) if (!c.m_Destroyed && type.IsInstanceOfType(c)) list.Add(c);
            }
            foreach (var o in Engine.LooseObjectsSnapshot()) if (type.IsInstanceOfType(o)) list.Add(o);
            return list.ToArray();
        }

        public static AsyncOperation UnloadUnusedAssets()
        {
            var op = new AsyncOperation();
            Engine.PostInternal(op.Complete);
            return op;
        }
        public static void UnloadAsset(Object assetToUnload) { }
        /// <summary>
        /// This stub always returns null, unlike Unity, which returns the object with that ID.
        /// </summary>
        public static Object InstanceIDToObject(int instanceID) => null;
    }

    public class AssetBundle : Object
    {
        static readonly List<AssetBundle> s_Loaded = new List<AssetBundle>();

        readonly List<string> m_Assets = new List<string>();
        readonly List<string> m_Scenes = new List<string>();
        readonly Dictionary<string, Object> m_Placeholders = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        bool m_Unloaded;

        AssetBundle() { }

        public bool isStreamedSceneAssetBundle => m_Scenes.Count > 0 && m_Assets.Count == 0;

        /// <summary>
        /// The bundle is read as UTF-8 text in the format described above, not as a Unity archive.
        /// Invalid UTF-8 and a missing leading "bundle " line are rejected. Later bundle lines and
        /// unknown lines are ignored, and the first-line name must not match a bundle that is still
        /// loaded.
        /// </summary>
        internal static AssetBundle Parse(byte[] data, string source)
        {
            if (data == null || data.Length == 0) { Debug.LogError("Unable to open archive file: " + source); return null; }
            string text;
            try { text = new UTF8Encoding(false, true).GetString(data); }
            catch (Exception) { Debug.LogError("Unable to read header from archive file: " + source); return null; }
            if (text.Length > 0 && text[0] == '\uFEFF') text = text.Substring(1);
            if (!text.StartsWith("bundle ")) { Debug.LogError("Unable to read header from archive file: " + source); return null; }
            var b = new AssetBundle();
            foreach (var raw in text.Split('\n'))
            {
                string line = raw.TrimEnd('\r');
                if (line.StartsWith("bundle ")) { if (string.IsNullOrEmpty(b.name)) b.name = line.Substring(7).Trim(); }
                else if (line.StartsWith("asset ")) b.m_Assets.Add(line.Substring(6).Trim());
                else if (line.StartsWith("scene ")) b.m_Scenes.Add(line.Substring(6).Trim());
            }
            lock (s_Loaded)
            {
                if (s_Loaded.Any(x => !x.m_Unloaded && x.name == b.name))
                {
                    Debug.LogError("The AssetBundle '" + source + "' can't be loaded because another AssetBundle with the same files is already loaded.");
                    return null;
                }
                s_Loaded.Add(b);
            }
            return b;
        }

        static byte[] ReadFile(string path)
        {
            try { return File.Exists(path) ? File.ReadAllBytes(path) : null; }
            catch (Exception) { return null; }
        }

        public static AssetBundle LoadFromFile(string path) => LoadFromFile(path, 0u, 0ul);
        public static AssetBundle LoadFromFile(string path, uint crc) => LoadFromFile(path, crc, 0ul);
        /// <summary>
        /// The crc and offset are ignored, unlike Unity, which fails a load whose CRC does not
        /// match.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset) => Parse(ReadFile(path), path);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path) => LoadFromFileAsync(path, 0u, 0ul);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc) => LoadFromFileAsync(path, crc, 0ul);
        public static AssetBundleCreateRequest LoadFromFileAsync(string path, uint crc, ulong offset)
        {
            var req = new AssetBundleCreateRequest();
            Engine.PostInternal(() => { req.m_Bundle = LoadFromFile(path); req.Complete(); });
            return req;
        }
        public static AssetBundle LoadFromMemory(byte[] binary) => LoadFromMemory(binary, 0u);
        public static AssetBundle LoadFromMemory(byte[] binary, uint crc) => Parse(binary, "memory");
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary) => LoadFromMemoryAsync(binary, 0u);
        public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary, uint crc)
        {
            var req = new AssetBundleCreateRequest();
            Engine.PostInternal(() => { req.m_Bundle = LoadFromMemory(binary); req.Complete(); });
            return req;
        }
        public static AssetBundle LoadFromStream(Stream stream) => LoadFromStream(stream, 0u, 0u);
        public static AssetBundle LoadFromStream(Stream stream, uint crc) => LoadFromStream(stream, crc, 0u);
        public static AssetBundle LoadFromStream(Stream stream, uint crc, uint managedReadBufferSize)
        {
            using var ms = new MemoryStream();
            stream.CopyTo(ms);
            return Parse(ms.ToArray(), "stream");
        }

        public static IEnumerable<AssetBundle> GetAllLoadedAssetBundles()
        {
            lock (s_Loaded) return s_Loaded.Where(b => !b.m_Unloaded).ToList();
        }
        public static void UnloadAllAssetBundles(bool unloadAllObjects)
        {
            // unloadAllObjects is ignored here; bundles are only marked unloaded and nothing is
            // destroyed.
            lock (s_Loaded) { foreach (var b in s_Loaded) b.MarkUnloaded(); s_Loaded.Clear(); }
        }

        void MarkUnloaded() { m_Unloaded = true; m_Destroyed = true; }

        static string AssetKey(string n)
        {
            if (n == null) return "";
            string s = n.Replace('\\', '/');
            int slash = s.LastIndexOf('/');
            if (slash >= 0) s = s.Substring(slash + 1);
            int dot = s.LastIndexOf('.');
            if (dot > 0) s = s.Substring(0, dot);
            return s;
        }

        public bool Contains(string name) => m_Assets.Any(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase) || string.Equals(AssetKey(a), AssetKey(name), StringComparison.OrdinalIgnoreCase));
        public string[] GetAllAssetNames() => m_Assets.ToArray();
        /// <summary>
        /// The scene paths are built from the listed names under Assets/Scenes and are not stored
        /// in the bundle.
        /// </summary>
        public string[] GetAllScenePaths() => m_Scenes.Select(s => "Assets/Scenes/" + s + ".unity").ToArray();

        Object LoadOne(string name, Type type)
        {
            if (m_Unloaded) { Debug.LogError("AssetBundle was unloaded: cannot load '" + name + "'"); return null; }
            type ??= typeof(Object);
            if (!Contains(name)) return null;
            string listed = m_Assets.First(a => string.Equals(a, name, StringComparison.OrdinalIgnoreCase) || string.Equals(AssetKey(a), AssetKey(name), StringComparison.OrdinalIgnoreCase));
            var prefab = Host.FindPrefab(listed) ?? Host.FindPrefab(AssetKey(listed));
            // Unlike Unity, a listed asset with no registered prefab still loads. Object,
            // GameObject and component requests share one empty GameObject, and other types get a
            // blank asset.
            if (prefab == null)
            {
                string key = type.FullName + ":" + listed;
                if (!m_Placeholders.TryGetValue(key, out var ph) || !ph)
                {
                    if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
                    {
                        var go = Host.NewPrefab(AssetKey(listed));
                        m_Placeholders[typeof(GameObject).FullName + ":" + listed] = go;
                        ph = go;
                    }
                    else ph = Cloner.BlankAsset(type, AssetKey(listed));
                    if (ph != null) m_Placeholders[key] = ph;
                }
                if (ph is GameObject pgo && typeof(Component).IsAssignableFrom(type)) return pgo.GetComponent(type);
                return ph;
            }
            if (type.IsInstanceOfType(prefab)) return prefab;
            if (typeof(Component).IsAssignableFrom(type)) return prefab.GetComponent(type);
            // A prefab that does not match the requested type gives a blank asset, unlike Unity,
            // which returns null.
            return Cloner.BlankAsset(type, AssetKey(listed));
        }

        public Object LoadAsset(string name) => LoadOne(name, typeof(Object));
        public Object LoadAsset(string name, Type type) => LoadOne(name, type);
        public T LoadAsset<T>(string name) where T : Object => LoadOne(name, typeof(T)) as T;
        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(Object));
        public AssetBundleRequest LoadAssetAsync<T>(string name) => LoadAssetAsync(name, typeof(T));
        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            var req = new AssetBundleRequest();
            Engine.PostInternal(() =>
            {
                req.m_Asset = LoadOne(name, type);
                req.m_All = req.m_Asset != null ? new[] { req.m_Asset } : Array.Empty<Object>();
                req.Complete();
            });
            return req;
        }
        public Object[] LoadAllAssets() => LoadAllAssets(typeof(Object));
        public T[] LoadAllAssets<T>() where T : Object => LoadAllAssets(typeof(T)).OfType<T>().ToArray();
        public Object[] LoadAllAssets(Type type) => m_Assets.Select(a => LoadOne(a, type)).Where(o => o != null).ToArray();
        public AssetBundleRequest LoadAllAssetsAsync() => LoadAllAssetsAsync(typeof(Object));
        public AssetBundleRequest LoadAllAssetsAsync<T>() => LoadAllAssetsAsync(typeof(T));
        public AssetBundleRequest LoadAllAssetsAsync(Type type)
        {
            var req = new AssetBundleRequest();
            Engine.PostInternal(() =>
            {
                req.m_All = LoadAllAssets(type);
                req.m_Asset = req.m_All.FirstOrDefault();
                req.Complete();
            });
            return req;
        }
        /// <summary>
        /// Only the main asset is returned; there are no sub-assets.
        /// </summary>
        public Object[] LoadAssetWithSubAssets(string name) => new[] { LoadAsset(name) }.Where(o => o != null).ToArray();
        public T[] LoadAssetWithSubAssets<T>(string name) where T : Object => new[] { LoadAsset<T>(name) }.Where(o => o != null).ToArray();

        public void Unload(bool unloadAllLoadedObjects)
        {
            lock (s_Loaded) s_Loaded.Remove(this);
            // Only placeholders made by this bundle are destroyed. Registered prefabs it returned
            // stay alive.
            if (unloadAllLoadedObjects)
                foreach (var p in m_Placeholders.Values) if (p) Object.DestroyImmediate(p, true);
            MarkUnloaded();
        }
        public AssetBundleUnloadOperation UnloadAsync(bool unloadAllLoadedObjects)
        {
            Unload(unloadAllLoadedObjects);
            var op = new AssetBundleUnloadOperation();
            op.Complete();
            return op;
        }
    }

    public struct Hash128 : IEquatable<Hash128>
    {
        readonly ulong m_U0, m_U1;
        public Hash128(ulong u64_0, ulong u64_1) { m_U0 = u64_0; m_U1 = u64_1; }
        public Hash128(uint u32_0, uint u32_1, uint u32_2, uint u32_3) { m_U0 = ((ulong)u32_1 << 32) | u32_0; m_U1 = ((ulong)u32_3 << 32) | u32_2; }
        public bool isValid => m_U0 != 0 || m_U1 != 0;
        public static Hash128 Parse(string hashString)
        {
            string s = (hashString ?? "").PadRight(32, '0');
            ulong a = 0, b = 0;
            try { a = Convert.ToUInt64(s.Substring(0, 16), 16); b = Convert.ToUInt64(s.Substring(16, 16), 16); } catch (Exception) { }
            return new Hash128(a, b);
        }
        public static Hash128 Compute(string data)
        {
            using var md5 = System.Security.Cryptography.MD5.Create();
            var h = md5.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
            return new Hash128(BitConverter.ToUInt64(h, 0), BitConverter.ToUInt64(h, 8));
        }
        public override string ToString() => m_U0.ToString("x16") + m_U1.ToString("x16");
        public bool Equals(Hash128 o) => m_U0 == o.m_U0 && m_U1 == o.m_U1;
        public override bool Equals(object o) => o is Hash128 h && Equals(h);
        public override int GetHashCode() => HashCode.Combine(m_U0, m_U1);
        public static bool operator ==(Hash128 a, Hash128 b) => a.Equals(b);
        public static bool operator !=(Hash128 a, Hash128 b) => !a.Equals(b);
    }

    public struct CachedAssetBundle
    {
        public string name { get; set; }
        public Hash128 hash { get; set; }
        public CachedAssetBundle(string name, Hash128 hash) { this.name = name; this.hash = hash; }
    }

    public static class Caching
    {
        public static bool ClearCache() => true;
        public static bool ClearCache(int expiration) => true;
        public static bool ClearCachedVersion(string assetBundleName, Hash128 hash) => true;
        public static bool ClearOtherCachedVersions(string assetBundleName, Hash128 hash) => true;
        public static bool ClearAllCachedVersions(string assetBundleName) => true;
        /// <summary>
        /// Nothing is ever cached, so version checks always return false and every clear returns
        /// true.
        /// </summary>
        public static bool IsVersionCached(string url, Hash128 hash) => false;
        public static bool IsVersionCached(CachedAssetBundle cachedBundle) => false;
        public static bool ready => true;
        public static bool compressionEnabled { get; set; } = true;
        public static long spaceFree => long.MaxValue;
        public static long spaceOccupied => 0;
    }
}
