using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Newtonsoft.Json.Linq;

namespace IxveTo.Tests
{
    /// <summary>
    /// One run of the game as a new user starts it: the game server stand-in (in this process, on a free port,
    /// from the default seed), then the Player as its own process with IXVETO_API_ROOT pointing at it and a fresh
    /// data folder (UNITY_PERSISTENT_DATA_PATH), driven through its console: commands on standard input, the log
    /// and what `show` prints on standard output. Each run has its own process, so the game's statics start
    /// clean, and its frames are paced to the wall clock, so the game's own timeouts race real HTTP replies as
    /// they do on a device.
    /// </summary>
    public sealed class GameRun : IAsyncDisposable
    {
        public const int DefaultTimeoutSeconds = 60;

        /// <summary>A line `show` prints: "path [Kind] ..." (or "(nothing shown)", "IMGUI [Kind] ...").</summary>
        static readonly Regex ShowLine = new Regex(@"^(\(nothing shown\)|[^\[\s{}""][^\n]*? \[[A-Za-z_0-9]+\]( .*)?)$");

        readonly Process _player;
        readonly bool _keepData;
        bool _handedOver;
        readonly List<string> _lines = new List<string>();
        readonly object _gate = new object();
        bool _exited;
        int _mark;

        public GameServerHost Server { get; }
        public string DataPath { get; }

        GameRun(GameServerHost server, string dataPath, Process player, bool keepData)
        {
            Server = server;
            DataPath = dataPath;
            _player = player;
            _keepData = keepData;
        }

        /// <summary>Starts a server (the seed may be changed first) and the Player with these options.</summary>
        public static Task<GameRun> StartAsync(Action<Seed> seed = null, params string[] playerArgs) => StartAsync(seed, null, playerArgs);

        /// <summary>As above; <paramref name="prepare"/> fills the new data folder before the Player starts
        /// (e.g. <see cref="SignedIn"/>: a returning user's PlayerPrefs).</summary>
        public static Task<GameRun> StartAsync(Action<Seed> seed, Action<string> prepare, params string[] playerArgs)
        {
            string data = NewDataFolder();
            prepare?.Invoke(data);
            return Launch(seed, data, false, playerArgs);
        }

        /// <summary>As <see cref="StartAsync"/>, on a data folder the test prepared (<see cref="SignedInData"/>) or an earlier
        /// run left: a device the game ran on before. The folder is kept when the run ends.</summary>
        public static Task<GameRun> StartOnAsync(string dataPath, Action<Seed> seed = null, params string[] playerArgs) =>
            Launch(seed, dataPath, true, playerArgs);

        static string NewDataFolder()
        {
            string data = Path.Combine(Path.GetTempPath(), "ixveto-run-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(data);
            return data;
        }

        /// <summary>
        /// A new data folder holding the PlayerPrefs of a returning user signed in on this device: Ava Rossi (usr-ava,
        /// team-apex) of the default seed, so the Player opens on her dashboard.
        /// </summary>
        public static string SignedInData()
        {
            string data = NewDataFolder();
            SignedIn("usr-ava", ("team_id", "team-apex"), ("user_email", "ava@example.com"), ("user_phone", "9000000001"))(data);
            return data;
        }

        /// <summary>A returning user's PlayerPrefs, as the device keeps them after sign-up and onboarding: signed
        /// in as <paramref name="userId"/> with welcome, profile, car, driver and onboarding done.</summary>
        public static Action<string> SignedIn(string userId, params (string Key, string Value)[] more) => data =>
        {
            var prefs = new JObject();
            void Put(string key, object value) =>
                prefs[key] = new JObject { ["type"] = value is int ? "int" : "string", ["value"] = JToken.FromObject(value) };
            Put("user_id", userId);
            foreach (string flag in new[] { "WELCOME_DONE", "PROFILE_DONE", "CAR_SELECTED", "DRIVER_SELECTED", "ONBOARDING_COMPLETED" })
                Put(flag, 1);
            foreach (var (key, value) in more) Put(key, value);
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), prefs.ToString());
        };

        /// <summary>Quits this Player, as a user closes the game, and starts it again on the same server and data
        /// folder; the new run owns them.</summary>
        public GameRun Relaunch(params string[] playerArgs)
        {
            Send("quit");
            if (!_player.WaitForExit(20000)) _player.Kill(true);
            _player.Dispose();
            _handedOver = true;
            return Launch(Server, DataPath, _keepData, playerArgs);
        }

        static async Task<GameRun> Launch(Action<Seed> seed, string data, bool keepData, string[] playerArgs) =>
            Launch(await GameServerHost.StartAsync(0, null, seed), data, keepData, playerArgs);

        static GameRun Launch(GameServerHost server, string data, bool keepData, string[] playerArgs)
        {
            // The dotnet that runs the tests (the SDK names it in DOTNET_HOST_PATH), else the one on the path.
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = data,
            };
            info.ArgumentList.Add(PlayerDll());
            foreach (string a in playerArgs) info.ArgumentList.Add(a);
            info.Environment["IXVETO_API_ROOT"] = server.ApiRoot;
            info.Environment["UNITY_PERSISTENT_DATA_PATH"] = data;
            // The outside geo-IP lookups answered by the server; the device's user folder (where a picker opens) is the data folder.
            info.Environment["BESTHTTP_HOST_MAP"] = $"ipinfo.io=http://127.0.0.1:{server.Port}/geo,ipapi.co=http://127.0.0.1:{server.Port}/geo";
            info.Environment["HOME"] = data;
            // The run's temporary files stay in its own folder: the desktop-host mode's pipe (a Unix socket) is made there.
            info.Environment["TMPDIR"] = Directory.CreateDirectory(Path.Combine(data, "tmp")).FullName;
            var run = new GameRun(server, data, new Process { StartInfo = info, EnableRaisingEvents = true }, keepData);
            run._player.OutputDataReceived += (_, e) => run.Add(e.Data);
            run._player.ErrorDataReceived += (_, e) => run.Add(e.Data);
            run._player.Exited += (_, _) => { lock (run._gate) { run._exited = true; Monitor.PulseAll(run._gate); } };
            run._player.Start();
            run._player.BeginOutputReadLine();
            run._player.BeginErrorReadLine();
            return run;
        }

        /// <summary>The Player built beside the tests (the test project references it).</summary>
        static string PlayerDll()
        {
            string beside = Path.Combine(AppContext.BaseDirectory, "Player.dll");
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, "Player.runtimeconfig.json"))) return beside;
            throw new FileNotFoundException("Player.dll and Player.runtimeconfig.json are not beside the tests", beside);
        }

        void Add(string line)
        {
            if (line == null) return;
            lock (_gate)
            {
                _lines.Add(line);
                Monitor.PulseAll(_gate);
            }
        }

        /// <summary>The Player's temporary folder (TMPDIR), where .NET makes its named pipes' sockets.</summary>
        public string TempPath => Path.Combine(DataPath, "tmp");

        /// <summary>Waits for the Player to end by itself; true if it did.</summary>
        public bool WaitForExit(int timeoutSeconds = DefaultTimeoutSeconds) => _player.WaitForExit(timeoutSeconds * 1000);

        /// <summary>Everything the Player printed so far.</summary>
        public string Log { get { lock (_gate) return string.Join("\n", _lines); } }

        /// <summary>Sends one console command (tap, type, call, show, wait, key, quit...).</summary>
        public void Send(string command)
        {
            _player.StandardInput.WriteLine(command);
            _player.StandardInput.Flush();
        }

        /// <summary>
        /// Waits until a line printed after the last match holds <paramref name="text"/> and returns it; later
        /// waits start after it. Fails with the end of the log when the time runs out or the Player exits.
        /// </summary>
        public string WaitFor(string text, int timeoutSeconds = DefaultTimeoutSeconds) =>
            WaitFor(l => l.Contains(text, StringComparison.Ordinal), "\"" + text + "\"", timeoutSeconds);

        public string WaitFor(Func<string, bool> match, string what, int timeoutSeconds = DefaultTimeoutSeconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            lock (_gate)
            {
                while (true)
                {
                    for (int i = _mark; i < _lines.Count; i++)
                    {
                        if (!match(_lines[i])) continue;
                        _mark = i + 1;
                        return _lines[i];
                    }
                    _mark = _lines.Count;
                    var left = deadline - DateTime.UtcNow;
                    if (_exited || left <= TimeSpan.Zero)
                        throw new TimeoutException($"{(_exited ? "the Player exited" : "timed out")} waiting for {what}; the log ends:\n" + Tail(80));
                    Monitor.Wait(_gate, left);
                }
            }
        }

        /// <summary>Sends `show` and returns the lines it printed: one per shown control or text.</summary>
        public List<string> Show(int timeoutSeconds = DefaultTimeoutSeconds)
        {
            int start, mark;
            lock (_gate) { start = _lines.Count; mark = _mark; _mark = start; }
            Send("show");
            WaitFor(l => ShowLine.IsMatch(l), "the output of show", timeoutSeconds);
            Thread.Sleep(200);   // show prints its lines in one write; let the reader take them all
            lock (_gate)
            {
                int first = Enumerable.Range(start, _lines.Count - start).First(i => ShowLine.IsMatch(_lines[i]));
                var shown = _lines.Skip(first).TakeWhile(l => ShowLine.IsMatch(l)).ToList();
                _mark = mark;   // the log lines printed while show ran are still to be waited for
                return shown;
            }
        }

        /// <summary>Shows until a shown line holds <paramref name="text"/> (screens change over frames); returns that show.</summary>
        public List<string> ShowUntil(string text, int timeoutSeconds = DefaultTimeoutSeconds) =>
            ShowWhen(shown => shown.Any(l => l.Contains(text, StringComparison.Ordinal)), $"\"{text}\"", timeoutSeconds);

        /// <summary>Shows until <paramref name="ok"/> holds for what is shown; returns that show.</summary>
        public List<string> ShowWhen(Func<List<string>, bool> ok, string what, int timeoutSeconds = DefaultTimeoutSeconds)
        {
            var deadline = DateTime.UtcNow.AddSeconds(timeoutSeconds);
            while (true)
            {
                var shown = Show(timeoutSeconds);
                if (ok(shown)) return shown;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException($"show never held {what}; last show:\n" + string.Join("\n", shown) + "\nthe log ends:\n" + Tail(40));
                Thread.Sleep(500);
            }
        }

        string Tail(int count)
        {
            lock (_gate) return string.Join("\n", _lines.Skip(Math.Max(0, _lines.Count - count)));
        }

        public async ValueTask DisposeAsync()
        {
            if (_handedOver) return;
            try
            {
                if (!_player.HasExited)
                {
                    Send("quit");
                    if (!_player.WaitForExit(10000)) _player.Kill(true);
                }
            }
            catch (Exception) { try { _player.Kill(true); } catch (Exception) { } }
            _player.Dispose();
            await Server.DisposeAsync();
            if (!_keepData)
                try { Directory.Delete(DataPath, true); } catch (Exception) { }
        }
    }
}
