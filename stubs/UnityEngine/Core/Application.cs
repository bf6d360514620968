// Stands in for Unity's UnityEngine.Application, RuntimePlatform, NetworkReachability and SystemLanguage (see HOST-API.md for the paths).
using System;
using System.IO;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13,
        LinuxEditor = 16, WebGLPlayer = 17, WSAPlayerX86 = 18, WSAPlayerX64 = 19, WSAPlayerARM = 20, PS4 = 25, XboxOne = 27,
        tvOS = 31, Switch = 32, Stadia = 34, GameCoreXboxSeries = 36, GameCoreXboxOne = 37, PS5 = 38, EmbeddedLinuxArm64 = 39,
        VisionOS = 47,
    }

    public enum NetworkReachability { NotReachable, ReachableViaCarrierDataNetwork, ReachableViaLocalAreaNetwork }
    public enum ApplicationInstallMode { Unknown, Store, DeveloperBuild, Adhoc, Enterprise, Editor }
    public enum ApplicationSandboxType { Unknown, NotSandboxed, Sandboxed, SandboxBroken }
    public enum StackTraceLogType { None, ScriptOnly, Full }
    public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
    public enum UserAuthorization { WebCam = 1, Microphone = 2 }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
        Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
        Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
        Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Hindi, Unknown, Hungarian = Hugarian,
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        public delegate void LowMemoryCallback();
        public delegate void AdvertisingIdentifierCallback(string advertisingId, bool trackingEnabled, string errorMsg);

        public static event LogCallback logMessageReceived;
        public static event LogCallback logMessageReceivedThreaded;
        public static event LowMemoryCallback lowMemory;
        public static event Action<bool> focusChanged;
        public static event Action quitting;
        public static event Action unloading;
        public static event Func<bool> wantsToQuit;
        public static event Action<string> deepLinkActivated;
        public static event Action onBeforeRender;

        [ThreadStatic] static bool s_InLogCallback;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (s_InLogCallback) return;
            s_InLogCallback = true;
            try
            {
                try { logMessageReceivedThreaded?.Invoke(condition, stackTrace, type); } catch (Exception) { }
                if (System.Threading.Thread.CurrentThread.ManagedThreadId == Host.MainThreadId)
                    try { logMessageReceived?.Invoke(condition, stackTrace, type); } catch (Exception) { }
            }
            finally { s_InLogCallback = false; }
        }
        internal static void RaiseQuitting() { try { quitting?.Invoke(); } catch (Exception e) { Debug.LogException(e); } }
        internal static void RaiseLowMemory() => lowMemory?.Invoke();
        internal static void RaiseFocus(bool focus) => focusChanged?.Invoke(focus);
        internal static void RaiseDeepLink(string url) { absoluteURL = url; deepLinkActivated?.Invoke(url); }

        /// <summary>
        /// The platform is fixed to WindowsPlayer whatever the host OS is. The language,
        /// reachability and other flags below are fixed in the same way.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.WindowsPlayer;
        public static bool isMobilePlatform => false;
        public static bool isConsolePlatform => false;
        public static bool isEditor => false;
        public static bool isPlaying => true;
        public static bool isBatchMode => false;
        public static bool isFocused => true;
        public static bool isWebPlayer => false;
        public static bool genuine => true;
        public static bool genuineCheckAvailable => false;
        public static string version => Environment.GetEnvironmentVariable("UNITY_APP_VERSION") is string v && v.Length > 0 ? v : "1.0";
        public static string unityVersion => "6000.0.0f1";
        public static string productName => "IxveTo";
        public static string companyName => "IxveTo";
        public static string identifier => "com.ixveto.game";
        public static string installerName => "";
        public static string buildGUID => "00000000000000000000000000000000";
        public static string cloudProjectId => "";
        public static string absoluteURL { get; private set; } = "";
        public static ApplicationInstallMode installMode => ApplicationInstallMode.Store;
        public static ApplicationSandboxType sandboxType => ApplicationSandboxType.NotSandboxed;
        public static SystemLanguage systemLanguage => SystemLanguage.English;
        public static NetworkReachability internetReachability => NetworkReachability.ReachableViaLocalAreaNetwork;
        public static int targetFrameRate { get; set; } = -1;
        public static bool runInBackground { get; set; } = true;
        public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
        public static string consoleLogPath => "";
        public static bool isShowingSplashScreen => false;

        public static string persistentDataPath
        {
            get
            {
                // When the variable is unset, the path is ~/.local/share/IxveTo on every OS,
                // unlike Unity's per-platform locations. The folder is created on each read.
                string p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
                if (string.IsNullOrEmpty(p))
                    p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".local", "share", "IxveTo");
                try { Directory.CreateDirectory(p); } catch (Exception) { }
                return p;
            }
        }
        public static string streamingAssetsPath => Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        public static string dataPath => Path.Combine(AppContext.BaseDirectory, "Data");
        public static string temporaryCachePath
        {
            get
            {
                string p = Path.Combine(Path.GetTempPath(), "IxveTo");
                try { Directory.CreateDirectory(p); } catch (Exception) { }
                return p;
            }
        }

        /// <summary>
        /// The URL is only written to standard output; nothing is opened.
        /// </summary>
        public static void OpenURL(string url)
        {
            Console.Out.WriteLine("[OpenURL] " + url);
            Console.Out.Flush();
        }

        public static void Quit() => Quit(0);
        /// <summary>
        /// The exitCode is ignored. The first wantsToQuit handler that returns false cancels the
        /// quit, and later handlers are not asked.
        /// </summary>
        public static void Quit(int exitCode)
        {
            if (wantsToQuit != null)
                foreach (Func<bool> f in wantsToQuit.GetInvocationList())
                    if (!f()) return;
            Host.QuitRequested = true;
        }
        public static void Unload() => Quit();

        public static bool CanStreamedLevelBeLoaded(string levelName) => Host.SceneBuilders.ContainsKey(SceneManagement.SceneManager.NormalizeName(levelName) ?? "");
        public static bool CanStreamedLevelBeLoaded(int levelIndex) => levelIndex >= 0 && levelIndex < Host.SceneNames.Count;

        public static StackTraceLogType GetStackTraceLogType(LogType logType) => StackTraceLogType.ScriptOnly;
        public static void SetStackTraceLogType(LogType logType, StackTraceLogType stackTraceType) { }
        /// <summary>
        /// Authorization is never granted, even though RequestUserAuthorization completes at once.
        /// </summary>
        public static bool HasUserAuthorization(UserAuthorization mode) => false;
        public static AsyncOperation RequestUserAuthorization(UserAuthorization mode) { var op = new AsyncOperation(); op.Complete(); return op; }
        public static bool RequestAdvertisingIdentifierAsync(AdvertisingIdentifierCallback delegateMethod) => false;
        public static bool HasProLicense() => true;
    }
}
