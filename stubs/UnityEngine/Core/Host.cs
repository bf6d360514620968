// Stands in for the Unity player itself: the host API that drives the engine stand-in (see HOST-API.md).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Host
    {
        static readonly ConcurrentQueue<Action> s_Posts = new ConcurrentQueue<Action>();
        static readonly ConcurrentQueue<Action> s_AsyncContinuations = new ConcurrentQueue<Action>();
        static readonly MainLoopSynchronizationContext s_SyncContext = new MainLoopSynchronizationContext();
        static readonly Dictionary<string, Action> s_SceneBuilders = new Dictionary<string, Action>();
        static readonly List<string> s_SceneNames = new List<string>();
        static readonly Dictionary<string, GameObject> s_Prefabs = new Dictionary<string, GameObject>(StringComparer.OrdinalIgnoreCase);
        static readonly Dictionary<Type, Type> s_Concrete = new Dictionary<Type, Type>();
        static bool s_InFrame, s_Paced, s_Started, s_AfterSceneDone, s_QuitHandled;
        static readonly Stopwatch s_Clock = new Stopwatch();
        static long s_NextFrameAtMs;
        static int s_Work;
        static double s_FixedAccum;

        internal static IReadOnlyDictionary<string, Action> SceneBuilders => s_SceneBuilders;
        internal static List<string> SceneNames => s_SceneNames;
        internal static bool InFrame => s_InFrame;
        internal static int MainThreadId = Thread.CurrentThread.ManagedThreadId;

        static Host()
        {
            RegisterConcreteType(typeof(Collider), typeof(BoxCollider));
            RegisterConcreteType(typeof(Renderer), typeof(MeshRenderer));
            RegisterConcreteType(typeof(Texture), typeof(Texture2D));
        }

        // ---------------- main loop ----------------

        /// <summary>Any thread: runs the action on the main loop at the start of the next frame.</summary>
        public static void Post(Action action) { if (action != null) s_Posts.Enqueue(action); }

        /// <summary>Run exactly one frame.</summary>
        public static void Frame()
        {
            if (s_InFrame) { Debug.LogError("Host.Frame was called from inside a frame."); return; }
            s_InFrame = true;
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_SyncContext);
            try { RunFrame(); }
            catch (Exception e) { Debug.LogException(e); }
            finally
            {
                s_InFrame = false;
                SynchronizationContext.SetSynchronizationContext(previous);
            }
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) Frame();
        }

        /// <summary>Unpaced frames until done() (checked between frames); returns done().</summary>
        public static bool RunUntil(Func<bool> done, int maxFrames = 20000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (done()) return true;
                Frame();
            }
            return done();
        }

        /// <summary>
        /// The Player's loop: frames paced to the wall clock (50 per second), console commands read from
        /// <paramref name="commands"/> on a background thread and run between frames, until Application.Quit or,
        /// at the end of input, the frames in flight (at least 2 s more, then while web work or a scene load is
        /// pending, up to 20 s).
        /// </summary>
        public static void Run(TextReader commands, bool paced = true)
        {
            var lines = new ConcurrentQueue<string>();
            bool eof = commands == null;
            if (commands != null)
            {
                var reader = new Thread(() =>
                {
                    try
                    {
                        string line;
                        while ((line = commands.ReadLine()) != null) lines.Enqueue(line);
                    }
                    catch (Exception) { }
                    finally { Volatile.Write(ref eof, true); }
                }) { IsBackground = true, Name = "Host console input" };
                reader.Start();
            }
            bool oldPaced = s_Paced;
            s_Paced = paced;
            var previousContext = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_SyncContext);
            s_Clock.Restart();
            s_NextFrameAtMs = 0;
            try
            {
                while (!QuitRequested)
                {
                    while (!QuitRequested && lines.TryDequeue(out var line)) Execute(line);
                    if (QuitRequested) break;
                    if (Volatile.Read(ref eof) && lines.IsEmpty)
                    {
                        RunFramesInFlight();
                        break;
                    }
                    PacedFrame();
                }
            }
            finally { s_Paced = oldPaced; }
            Shutdown();
            SynchronizationContext.SetSynchronizationContext(previousContext);
        }

        static void RunFramesInFlight()
        {
            int minFrames = (int)(2f / Time.Step), maxFrames = (int)(20f / Time.Step);
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                if (i >= minFrames && !Busy) break;
                PacedFrame();
            }
        }

        static bool Busy => Volatile.Read(ref s_Work) > 0 || !s_Posts.IsEmpty || !s_AsyncContinuations.IsEmpty || SceneManager.HasPendingLoads || Engine.HasInternalPosts;

        static void PacedFrame()
        {
            if (s_Paced)
            {
                long now = s_Clock.ElapsedMilliseconds;
                if (s_NextFrameAtMs > now) Thread.Sleep((int)(s_NextFrameAtMs - now));
                s_NextFrameAtMs = Math.Max(s_NextFrameAtMs, now - 100) + (long)(Time.Step * 1000);
            }
            Frame();
        }

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Other stand-ins count work in flight (a request on another thread) so that Run waits for it at the end of input.</summary>
        public static void WorkStarted() => Interlocked.Increment(ref s_Work);
        public static void WorkFinished() => Interlocked.Decrement(ref s_Work);

        /// <summary>
        /// Tests: destroys every object (DontDestroyOnLoad ones too), clears the active scene, time, input and
        /// pending posts; keeps registrations (scene builders, registered prefabs, concrete types).
        /// </summary>
        public static void Reset()
        {
            var keep = new HashSet<GameObject>(s_Prefabs.Values.Where(p => p != null));
            Engine.ResetAll(keep);
            SceneManager.ResetScenes();
            Time.ResetClock();
            Input.ResetState();
            while (s_Posts.TryDequeue(out _)) { }
            while (s_AsyncContinuations.TryDequeue(out _)) { }
            Engine.ClearInternalPosts();
            Physics.ResetState();
            QuitRequested = false;
            s_QuitHandled = false;
            s_FixedAccum = 0;
            Interlocked.Exchange(ref s_Work, 0);
        }

        // ---------------- scenes and prefabs ----------------

        /// <summary>SceneManager.LoadScene(name) runs build, then the serialized-field fill, then Awake/OnEnable. Registration order is the build index.</summary>
        public static void RegisterScene(string name, Action build)
        {
            if (!s_SceneBuilders.ContainsKey(name)) s_SceneNames.Add(name);
            s_SceneBuilders[name] = build;
        }

        /// <summary>Resources.Load / AssetBundle.LoadAsset(name) give it. The prefab gets the serialized-field fill now.</summary>
        public static void RegisterPrefab(string name, GameObject prefab)
        {
            s_Prefabs[name] = prefab;
            if (prefab != null) Cloner.FillPrefab(prefab);
        }

        internal static GameObject FindPrefab(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (s_Prefabs.TryGetValue(name, out var p) && p) return p;
            string n = name.Replace('\\', '/');
            int slash = n.LastIndexOf('/');
            if (slash >= 0) n = n.Substring(slash + 1);
            // the last part as it is (Resources paths have no extension, names may hold dots: "F1-75-V 0.2"), then without an extension
            if (s_Prefabs.TryGetValue(n, out p) && p) return p;
            int dot = n.LastIndexOf('.');
            if (dot > 0) n = n.Substring(0, dot);
            return s_Prefabs.TryGetValue(n, out p) && p ? p : null;
        }
        internal static IEnumerable<KeyValuePair<string, GameObject>> Prefabs => s_Prefabs;

        /// <summary>An asset object: in no scene, gets no Awake/Update; children and components added to it are asset too.</summary>
        public static GameObject NewPrefab(string name)
        {
            var go = new GameObject(name);
            go.m_SceneHandle = 0;
            return go;
        }

        /// <summary>The serialized-field fill and AddComponent(RequireComponent) use a plain concrete type for an abstract one (TMP_Text → TextMeshProUGUI...).</summary>
        public static void RegisterConcreteType(Type abstractType, Type concreteType)
        {
            lock (s_Concrete) s_Concrete[abstractType] = concreteType;
        }
        public static Type ConcreteTypeFor(Type type)
        {
            if (type == null) return null;
            lock (s_Concrete)
            {
                if (s_Concrete.TryGetValue(type, out var c)) return c;
                if (!type.IsAbstract && !type.IsInterface) return type;
                foreach (var kv in s_Concrete) if (type.IsAssignableFrom(kv.Value) && !kv.Value.IsAbstract) return kv.Value;
            }
            return null;
        }

        // ---------------- console ----------------

        /// <summary>
        /// The unity-ui part handles tap/type/down/up/call/show: (verb, rest) → the text to print. Host.Execute
        /// prints that text (one trailing newline added when missing) and returns it; the delegate itself should not print it.
        /// </summary>
        public static Func<string, string, string> ControlCommand;

        /// <summary>The IMGUI part wraps the OnGUI pass: it is handed the action that calls every active OnGUI.</summary>
        public static Action<Action> OnGUIPass;

        /// <summary>The pointer position that Input.mousePosition and Pointer.current report (screen pixels).</summary>
        public static Vector2 PointerPosition { get => Input.s_MousePosition; set => Input.s_MousePosition = value; }

        /// <summary>One console command: tap/type/down/up/key/call/show/wait/quit; returns what it printed.</summary>
        public static string Execute(string commandLine)
        {
            if (commandLine == null) return "";
            var previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(s_SyncContext);
            try { return ExecuteCommand(commandLine); }
            finally { SynchronizationContext.SetSynchronizationContext(previous); }
        }

        static string ExecuteCommand(string commandLine)
        {
            string line = commandLine.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return "";
            int sp = line.IndexOf(' ');
            string verb = (sp < 0 ? line : line.Substring(0, sp)).ToLowerInvariant();
            string rest = sp < 0 ? "" : line.Substring(sp + 1).Trim();
            string printed;
            switch (verb)
            {
                case "wait":
                    {
                        if (!float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds) || seconds < 0f)
                        { printed = "wait: expected seconds, got '" + rest + "'"; break; }
                        int frames = (int)Math.Ceiling(seconds / Time.Step - 1e-6);
                        for (int i = 0; i < frames && !QuitRequested; i++) PacedFrame();
                        printed = "";
                        break;
                    }
                case "quit":
                    Application.Quit();
                    printed = "";
                    break;
                case "key":
                    {
                        var parts = rest.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (parts.Length != 2 || (parts[1] != "down" && parts[1] != "up")) { printed = "key: expected 'key KEY down|up'"; break; }
                        printed = SetKeyChecked(parts[0], parts[1] == "down") ? "" : "key: unknown key '" + parts[0] + "'";
                        break;
                    }
                default:
                    try { printed = ControlCommand != null ? ControlCommand(verb, rest) ?? "" : "unknown command: " + verb; }
                    catch (Exception e) { Debug.LogException(e); printed = verb + ": failed (" + e.Message + ")"; }
                    break;
            }
            if (printed.Length > 0)
            {
                if (!printed.EndsWith("\n")) printed += "\n";
                Console.Out.Write(printed);
                Console.Out.Flush();
            }
            return printed;
        }

        /// <summary>KeyCode-like names (W, UpArrow, Space, R, Escape, Mouse0...).</summary>
        public static void SetKey(string key, bool down)
        {
            if (!SetKeyChecked(key, down)) Debug.LogWarning("Host.SetKey: unknown key '" + key + "'");
        }

        static bool SetKeyChecked(string key, bool down)
        {
            if (!Input.TryParseKey(key, out var code)) return false;
            Input.SetKeyState(code, down);
            return true;
        }

        // ---------------- frame ----------------
        internal static void EnsureStarted(bool beforeFirstScene)
        {
            if (s_Started) return;
            s_Started = true;
            MainThreadId = Thread.CurrentThread.ManagedThreadId;
            RuntimeInit.Run(RuntimeInitializeLoadType.SubsystemRegistration);
            RuntimeInit.Run(RuntimeInitializeLoadType.AfterAssembliesLoaded);
            RuntimeInit.Run(RuntimeInitializeLoadType.BeforeSplashScreen);
            RuntimeInit.Run(RuntimeInitializeLoadType.BeforeSceneLoad);
        }

        internal static void AfterFirstScene()
        {
            if (s_AfterSceneDone) return;
            s_AfterSceneDone = true;
            RuntimeInit.Run(RuntimeInitializeLoadType.AfterSceneLoad);
        }

        static void RunFrame()
        {
            EnsureStarted(false);
            Time.s_FrameCount++;
            Time.s_Time += Time.Step * Time.timeScale;
            Time.s_UnscaledTime += Time.Step;
            Time.s_RealTime += Time.Step;
            Input.BeginFrame();

            // Scripts enabled before this frame (by a console command or last frame) start before the work other
            // threads hand back runs: in Unity such replies come in from an Update, after the frame's Start calls.
            Engine.RunPendingStarts();
            int n = s_Posts.Count;
            for (int i = 0; i < n && s_Posts.TryDequeue(out var a); i++) Engine.Safe(a, null);
            RunAsyncContinuations();
            Engine.RunInternalPosts();
            SceneManager.ProcessPendingLoads();
            AfterFirstScene();
            Engine.RunPendingStarts();

            // fixed step: one per frame at timeScale 1
            s_FixedAccum += Time.Step * Time.timeScale;
            int steps = 0;
            while (s_FixedAccum >= Time.fixedDeltaTime - 1e-6 && steps < 8)
            {
                s_FixedAccum -= Time.fixedDeltaTime;
                steps++;
                Time.s_InFixedStep = true;
                Time.s_FixedTime += Time.fixedDeltaTime;
                try
                {
                    Engine.RunFixedUpdate();
                    Physics.Step(Time.fixedDeltaTime);
                    Coroutines.Tick(Coroutines.Wait.FixedUpdate);
                }
                finally { Time.s_InFixedStep = false; }
            }
            if (steps == 8) s_FixedAccum = 0;

            Engine.RunPendingStarts();
            Engine.RunUpdate();
            Coroutines.Tick(Coroutines.Wait.NextFrame);
            RunAsyncContinuations();
            Engine.RunInvokes();
            Engine.RunLateUpdate();
            if (OnGUIPass != null) Engine.Safe(() => OnGUIPass(Engine.RunOnGUI), null);
            else Engine.RunOnGUI();
            Coroutines.Tick(Coroutines.Wait.EndOfFrame);
            Engine.ProcessDestroys();

            if (QuitRequested && !s_QuitHandled) QuitNow();
        }

        static void RunAsyncContinuations()
        {
            int n = s_AsyncContinuations.Count;
            for (int i = 0; i < n && s_AsyncContinuations.TryDequeue(out var a); i++) Engine.Safe(a, null);
        }

        // as Unity's player does, await continuations started on the main loop come back to it (between frames' scripts)
        sealed class MainLoopSynchronizationContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => s_AsyncContinuations.Enqueue(() => d(state));
            public override void Send(SendOrPostCallback d, object state)
            {
                if (s_InFrame && Thread.CurrentThread.ManagedThreadId == MainThreadId) { d(state); return; }
                using var done = new ManualResetEventSlim();
                Exception error = null;
                s_AsyncContinuations.Enqueue(() => { try { d(state); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) throw error;
            }
            public override SynchronizationContext CreateCopy() => this;
        }

        static void QuitNow()
        {
            s_QuitHandled = true;
            Engine.BroadcastApplication("quit", null);
            Application.RaiseQuitting();
            PlayerPrefs.Save();
        }

        static void Shutdown()
        {
            if (!s_QuitHandled) QuitNow();
            Engine.DestroyEverything(false, null);
        }
    }

    // [RuntimeInitializeOnLoadMethod] methods, found once by scanning the loaded assemblies
    internal static class RuntimeInit
    {
        static List<(MethodInfo method, RuntimeInitializeLoadType type)> s_Methods;

        static void Scan()
        {
            s_Methods = new List<(MethodInfo, RuntimeInitializeLoadType)>();
            var seen = new HashSet<string>();
            var queue = new Queue<Assembly>(AppDomain.CurrentDomain.GetAssemblies());
            var entry = Assembly.GetEntryAssembly();
            if (entry != null) queue.Enqueue(entry);
            var asms = new List<Assembly>();
            while (queue.Count > 0)
            {
                var a = queue.Dequeue();
                if (a.IsDynamic || !seen.Add(a.FullName)) continue;
                string n = a.GetName().Name ?? "";
                if (n.StartsWith("System") || n.StartsWith("Microsoft") || n == "netstandard" || n == "mscorlib" || n.StartsWith("xunit") || n.StartsWith("Newtonsoft") || n.StartsWith("SixLabors")) continue;
                asms.Add(a);
                foreach (var r in a.GetReferencedAssemblies())
                {
                    if (seen.Contains(r.FullName)) continue;
                    try { queue.Enqueue(Assembly.Load(r)); } catch (Exception) { }
                }
            }
            foreach (var a in asms)
            {
                Type[] types;
                try { types = a.GetTypes(); } catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
                foreach (var t in types)
                {
                    MethodInfo[] methods;
                    try { methods = t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly); }
                    catch (Exception) { continue; }
                    foreach (var m in methods)
                    {
                        var attr = m.GetCustomAttribute<RuntimeInitializeOnLoadMethodAttribute>();
                        if (attr != null && m.GetParameters().Length == 0 && !m.ContainsGenericParameters) s_Methods.Add((m, attr.loadType));
                    }
                }
            }
        }

        internal static void Run(RuntimeInitializeLoadType type)
        {
            if (s_Methods == null) Scan();
            foreach (var (m, t) in s_Methods)
            {
                if (t != type) continue;
                try { m.Invoke(null, null); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
        }
    }
}
