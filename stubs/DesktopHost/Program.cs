// Stand-in for the desktop app that hosts the game (the Flutter app around the Windows build): it connects to the
// FlutterUnityPipe named pipe that the game's WindowsBridge serves (on Linux .NET makes a named pipe a Unix domain
// socket), answers the game's requests with what CommunicationManager parses — the user details (UserDetails), then
// the scene to open (SceneDetails: scene_name, from_flutter_screen, game_mode) — prints each message the game sends
// back ("game: ..."), and sends "exit" (WindowsBridge quits the game on it) or any other line typed.
//
// Start (the game started first with --desktop-host):
//   dotnet run --project stubs/DesktopHost -- --user-id usr-ava --scene Launcher --mode Compete --match-id m-live-1
// Options: --user-id --team-id --match-id --tournament-id --category-id --name --language, --sound --music ... 0/1 (the user details),
// --scene --from --mode (the scene choice), --pipe NAME (default FlutterUnityPipe). Console: `exit` sends exit,
// `send TEXT` sends TEXT as it is, `quit` closes the pipe. It ends when the game closes the pipe.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace DesktopHost
{
    /// <summary>The app's side of the pipe: connects, answers the game's two requests, keeps what the game sent.</summary>
    public sealed class DesktopHostClient : IDisposable
    {
        public const string PipeName = "FlutterUnityPipe";

        readonly NamedPipeClientStream _pipe;
        readonly List<string> _received = new List<string>();
        readonly object _gate = new object();
        bool _closed;

        /// <summary>The user details sent when the game asks for them (CommunicationManager's UserDetails).</summary>
        public JObject User { get; } = new JObject
        {
            ["user_id"] = "", ["team_id"] = "", ["match_id"] = "", ["tournament_id"] = "", ["category_id"] = "", ["name"] = "",
            ["sound"] = 1, ["music"] = 1, ["rear_camera"] = 1, ["player_name"] = 1, ["minimap"] = 1, ["fullmap"] = 1,
            ["speedometer"] = 1, ["leaderboard"] = 1, ["language"] = "en",
        };

        /// <summary>The scene sent when the game asks for it (CommunicationManager's SceneDetails).</summary>
        public JObject Scene { get; } = new JObject { ["scene_name"] = "Launcher", ["from_flutter_screen"] = "Dashboard Screen", ["game_mode"] = "" };

        /// <summary>Each chunk the game wrote, as read (WindowsBridge writes its messages without a separator).</summary>
        public event Action<string> Received;

        public DesktopHostClient(string pipeName = PipeName)
        {
            _pipe = new NamedPipeClientStream(".", pipeName, PipeDirection.InOut, PipeOptions.Asynchronous);
        }

        /// <summary>Connects (waiting for the game to serve the pipe) and starts reading and answering.</summary>
        public async Task ConnectAsync(TimeSpan timeout)
        {
            using var cts = new CancellationTokenSource(timeout);
            await _pipe.ConnectAsync(cts.Token);
            _ = Task.Run(ReadLoop);
        }

        async Task ReadLoop()
        {
            var buffer = new byte[4096];
            try
            {
                while (true)
                {
                    int n = await _pipe.ReadAsync(buffer, 0, buffer.Length);
                    if (n == 0) break;
                    string message = Encoding.UTF8.GetString(buffer, 0, n);
                    lock (_gate) { _received.Add(message); Monitor.PulseAll(_gate); }
                    Received?.Invoke(message);
                    if (message.Contains("Send User Details")) Send(User.ToString(Newtonsoft.Json.Formatting.None));
                    else if (message.Contains("Send Scene details")) Send(Scene.ToString(Newtonsoft.Json.Formatting.None));
                }
            }
            catch (IOException) { }
            catch (ObjectDisposedException) { }
            lock (_gate) { _closed = true; Monitor.PulseAll(_gate); }
        }

        /// <summary>Sends one message (the game reads each read as one message).</summary>
        public void Send(string message)
        {
            byte[] data = Encoding.UTF8.GetBytes(message);
            lock (_pipe) { _pipe.Write(data, 0, data.Length); _pipe.Flush(); }
        }

        /// <summary>Sends "exit", which WindowsBridge answers by quitting the game.</summary>
        public void Exit() => Send("exit");

        /// <summary>True once the game has closed its end of the pipe.</summary>
        public bool Closed { get { lock (_gate) return _closed; } }

        public string[] ReceivedSoFar { get { lock (_gate) return _received.ToArray(); } }

        /// <summary>Waits until a message holding <paramref name="text"/> has come (or the pipe closes, or the time runs out).</summary>
        public bool WaitFor(string text, TimeSpan timeout) => WaitUntil(() => _received.Exists(m => m.Contains(text, StringComparison.Ordinal)), timeout);

        /// <summary>Waits until the game closes the pipe.</summary>
        public bool WaitClosed(TimeSpan timeout) => WaitUntil(() => _closed, timeout);

        bool WaitUntil(Func<bool> done, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            lock (_gate)
            {
                while (!done() && !_closed)
                {
                    var left = deadline - DateTime.UtcNow;
                    if (left <= TimeSpan.Zero) break;
                    Monitor.Wait(_gate, left);
                }
                return done();
            }
        }

        public void Dispose() => _pipe.Dispose();
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            const string usage = "usage: DesktopHost [--user-id ID] [--team-id ID] [--match-id ID] [--tournament-id ID] [--category-id ID] [--name NAME] [--language L] " +
                "[--sound|--music|--rear-camera|--player-name|--minimap|--fullmap|--speedometer|--leaderboard 0|1] [--scene NAME] [--from SCREEN] [--mode MODE] [--pipe NAME]";
            var fields = new Dictionary<string, string>();
            for (int i = 0; i < args.Length; i++)
            {
                if (!args[i].StartsWith("--") || i + 1 >= args.Length) { Console.Error.WriteLine(usage); return 2; }
                fields[args[i].Substring(2)] = args[++i];
            }
            string pipe = fields.TryGetValue("pipe", out var p) ? p : DesktopHostClient.PipeName;
            using var host = new DesktopHostClient(pipe);
            foreach (var (option, value) in fields)
            {
                string key = option.Replace('-', '_');
                if (host.User.ContainsKey(key) && host.User[key].Type == JTokenType.Integer && int.TryParse(value, out int number)) host.User[key] = number;
                else if (host.User.ContainsKey(key) && host.User[key].Type == JTokenType.String) host.User[key] = value;
                else if (option == "scene") host.Scene["scene_name"] = value;
                else if (option == "from") host.Scene["from_flutter_screen"] = value;
                else if (option == "mode") host.Scene["game_mode"] = value;
                else if (option != "pipe") { Console.Error.WriteLine(usage); return 2; }
            }
            host.Received += m => Console.WriteLine("game: " + m);

            Console.WriteLine("connecting to the game's pipe " + pipe + " ...");
            try { host.ConnectAsync(TimeSpan.FromMinutes(5)).GetAwaiter().GetResult(); }
            catch (OperationCanceledException) { Console.Error.WriteLine("the game did not serve the pipe"); return 1; }
            Console.WriteLine("connected");

            _ = Task.Run(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null && !host.Closed)
                {
                    line = line.Trim();
                    try
                    {
                        if (line == "exit") host.Exit();
                        else if (line.StartsWith("send ")) host.Send(line.Substring(5));
                        else if (line == "quit") { host.Dispose(); break; }
                        else if (line.Length > 0) Console.WriteLine("commands: exit | send TEXT | quit");
                    }
                    catch (IOException e) { Console.WriteLine("pipe: " + e.Message); }
                }
            });
            host.WaitClosed(TimeSpan.FromDays(1));
            Console.WriteLine("the game closed the pipe");
            return 0;
        }
    }
}
