// Stand-in for the game's REST server: a plain ASP.NET Core minimal API on 127.0.0.1 that answers the
// endpoints the game calls (BaseApiManager.GetApiUrl gives <base>/api/<v1|v2|v21>/<path>) from the data
// of a seed file, and serves the asset bundles and images whose URLs it hands out.
//
// Start: dotnet run --project stubs/GameServer [-- --port N] [--seed PATH]
// (or the environment variables GAME_SERVER_PORT and GAME_SERVER_SEED). The default port is 3006 and
// the default seed is seed.json beside the program.
using System;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace GameServer
{
    /// <summary>
    /// The server as a test or the program starts it: StartAsync(port, seedPath) runs it on 127.0.0.1
    /// (port 0 picks a free one) and the returned host gives the port, the state and the last OTP printed.
    /// </summary>
    public sealed class GameServerHost : IAsyncDisposable
    {
        private readonly WebApplication _app;

        public State State { get; }
        public int Port { get; private set; }

        /// <summary>http://127.0.0.1:PORT/api/ — what BaseApiManager's base URL must be for this server.</summary>
        public string ApiRoot => $"http://127.0.0.1:{Port}/api/";

        private GameServerHost(WebApplication app, State state)
        {
            _app = app;
            State = state;
        }

        /// <summary>The last OTP printed for a phone number, an e-mail or a user id; null if none.</summary>
        public string LastOtp(string phoneEmailOrUserId)
        {
            if (string.IsNullOrEmpty(phoneEmailOrUserId)) return null;
            return State.LastOtp.TryGetValue(phoneEmailOrUserId, out string otp) ? otp
                : State.LastOtp.TryGetValue(phoneEmailOrUserId.ToLowerInvariant(), out otp) ? otp : null;
        }

        /// <summary>Starts the server. <paramref name="configure"/> may change the seed before the server
        /// uses it (e.g. move a match's start_at, State.Iso(DateTime.UtcNow.AddSeconds(30))).</summary>
        public static async Task<GameServerHost> StartAsync(int port = 0, string seedPath = null, Action<Seed> configure = null)
        {
            GameServerHost host = Build(port, seedPath, configure);
            await host._app.StartAsync();
            string address = host._app.Services.GetService(typeof(IServer)) is IServer server
                ? server.Features.Get<IServerAddressesFeature>()?.Addresses.FirstOrDefault() : null;
            host.Port = address != null ? new Uri(address).Port : port;
            host.State.Log($"[GameServer] listening on http://127.0.0.1:{host.Port}/api/");
            return host;
        }

        public Task StopAsync() => _app.StopAsync();

        /// <summary>Completes when the host is asked to stop (Ctrl+C, SIGTERM or StopAsync).</summary>
        public Task WaitForShutdownAsync() => _app.WaitForShutdownAsync();

        public async ValueTask DisposeAsync()
        {
            await _app.StopAsync();
            await _app.DisposeAsync();
        }

        private static GameServerHost Build(int port, string seedPath, Action<Seed> configure)
        {
            State state = State.Load(string.IsNullOrEmpty(seedPath) ? State.DefaultSeedPath : seedPath, configure);

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
            builder.WebHost.ConfigureKestrel(k => k.Limits.MaxRequestBodySize = 20 * 1024 * 1024);

            WebApplication app = builder.Build();
            // One client path ends in a space ("organizer/tournament-details "); routes see it trimmed.
            app.Use((http, next) =>
            {
                string path = http.Request.Path.Value;
                if (path != null && path != path.TrimEnd()) http.Request.Path = path.TrimEnd();
                return next(http);
            });
            app.UseRouting();
            AccountRoutes.Map(app, state);
            HomeRoutes.Map(app, state);
            TournamentRoutes.Map(app, state);
            ResultRoutes.Map(app, state);
            RaceRoutes.Map(app, state);
            GarageRoutes.Map(app, state);
            TeamRoutes.Map(app, state);
            MapFiles(app, state);
            app.MapFallback((HttpContext http) =>
            {
                state.Log($"[GameServer] no route for {http.Request.Method} {http.Request.Path}");
                return Results.Json(new { response_code = "NOT_FOUND", message = "No such endpoint" }, statusCode: 404);
            });
            return new GameServerHost(app, state);
        }

        /// <summary>The files whose URLs the server hands out: generated images, uploaded avatars,
        /// asset bundles (plain text naming their assets and scenes) and small pages for links.</summary>
        private static void MapFiles(WebApplication app, State state)
        {
            app.MapGet("/files/images/{*name}", (string name) => Results.Bytes(Wire.Png(name), "image/png"));

            app.MapGet("/files/uploads/{id}", (string id) =>
                state.Uploads.TryGetValue(id, out byte[] bytes) ? Results.Bytes(bytes, "image/png") : Results.NotFound());

            app.MapGet("/files/bundles/{folder}/{file}", (string folder, string file) =>
            {
                string text;
                lock (state.Gate) text = state.BundleText(folder, file);
                return text == null ? Results.NotFound() : Results.Text(text, "application/octet-stream");
            });

            // The geo-IP lookup the create-profile screen makes (ipinfo.io/json, ipapi.co/json/), sent here by the
            // client's BESTHTTP_HOST_MAP: the device's country and region from the seed's settings.
            app.MapGet("/geo/json", () =>
            {
                Settings set = state.Data.settings;
                return Results.Json(new { ip = "127.0.0.1", region = set.geo_region, country = set.geo_country_code,
                                          country_code = set.geo_country_code, country_name = set.geo_country_name });
            });

            app.MapGet("/files/pages/{*name}", (string name) =>
                Results.Content($"<html><body><h1>{System.Net.WebUtility.HtmlEncode(name)}</h1></body></html>", "text/html"));
        }
    }

    internal static class Program
    {
        private static async Task<int> Main(string[] args)
        {
            int port = 3006;
            string seed = Environment.GetEnvironmentVariable("GAME_SERVER_SEED");
            if (int.TryParse(Environment.GetEnvironmentVariable("GAME_SERVER_PORT"), out int envPort)) port = envPort;
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--port" && int.TryParse(args[i + 1], out int p)) port = p;
                if (args[i] == "--seed") seed = args[i + 1];
            }

            await using GameServerHost host = await GameServerHost.StartAsync(port, seed);
            await host.WaitForShutdownAsync();
            return 0;
        }
    }
}
