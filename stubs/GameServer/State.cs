// Stand-in for the game's REST server: the data it holds while it runs. It starts from the seed file
// and every action (register, join, check-in, results...) changes it, so the next call sees the change.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public class State
    {
        /// <summary>Every handler runs under this lock, so the data is changed by one call at a time.</summary>
        public readonly object Gate = new object();

        public Seed Data { get; }
        public DateTime StartedUtc { get; }
        public List<ContactMessage> ContactMessages { get; } = new List<ContactMessage>();

        /// <summary>Uploaded files by id (avatars), served back under /files/uploads/.</summary>
        public ConcurrentDictionary<string, byte[]> Uploads { get; } = new ConcurrentDictionary<string, byte[]>();

        /// <summary>The last OTP printed, per phone number or e-mail and per user id.</summary>
        public ConcurrentDictionary<string, string> LastOtp { get; } = new ConcurrentDictionary<string, string>();

        public Action<string> Log { get; set; } = Console.WriteLine;

        private int _nextId;
        private readonly Random _random = new Random();

        public State(Seed data, DateTime startedUtc)
        {
            Data = data;
            StartedUtc = startedUtc;
            foreach (Player p in Data.players)
            {
                p.access_token ??= NewId("tok");
                if (string.IsNullOrEmpty(p.display_id)) p.display_id = NewDisplayId();
            }
            foreach (var (t, _, m) in AllMatches())
            {
                foreach (Entry e in m.entries.Where(e => string.IsNullOrEmpty(e.otp_code))) e.otp_code = NewOtp();
                Standings.Rank(t, m);
            }
        }

        public static string DefaultSeedPath => Path.Combine(AppContext.BaseDirectory, "seed.json");

        /// <summary>Reads a seed file. Strings "now", "now+5m", "now-2d+3h" (s, m, h, d) become UTC times
        /// counted from the moment the server starts, so a seeded match is always open at start-up.</summary>
        public static State Load(string path, Action<Seed> configure = null)
        {
            DateTime now = DateTime.UtcNow;
            JToken root = Wire.Parse(File.ReadAllText(path));
            ResolveRelativeTimes(root, now);
            // The seed's lists replace the models' default lists instead of adding to them.
            var serializer = JsonSerializer.Create(new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace });
            Seed seed = root.ToObject<Seed>(serializer) ?? new Seed();
            configure?.Invoke(seed);
            return new State(seed, now);
        }

        private static readonly Regex RelativeTime = new Regex(@"^now((?:[+-]\d+[smhd])*)$");
        private static readonly Regex TimeStep = new Regex(@"([+-])(\d+)([smhd])");

        private static void ResolveRelativeTimes(JToken token, DateTime now)
        {
            if (token is JValue v && v.Type == JTokenType.String)
            {
                var m = RelativeTime.Match((string)v.Value);
                if (!m.Success) return;
                DateTime t = now;
                foreach (System.Text.RegularExpressions.Match step in TimeStep.Matches(m.Groups[1].Value))
                {
                    double n = double.Parse(step.Groups[2].Value, CultureInfo.InvariantCulture) * (step.Groups[1].Value == "-" ? -1 : 1);
                    switch (step.Groups[3].Value)
                    {
                        case "s": t = t.AddSeconds(n); break;
                        case "m": t = t.AddMinutes(n); break;
                        case "h": t = t.AddHours(n); break;
                        default: t = t.AddDays(n); break;
                    }
                }
                v.Value = Iso(t);
                return;
            }
            foreach (JToken child in token.Children()) ResolveRelativeTimes(child, now);
        }

        // ------------------------------------------------------------------ time and ids

        public DateTime Now => DateTime.UtcNow;
        public string NowIso => Iso(Now);

        public static string Iso(DateTime t) =>
            t.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'", CultureInfo.InvariantCulture);

        public static DateTime ParseTime(string s)
        {
            if (string.IsNullOrEmpty(s)) return DateTime.MinValue;
            return DateTime.TryParse(s, CultureInfo.InvariantCulture,
                DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out DateTime t) ? t : DateTime.MinValue;
        }

        public string NewId(string prefix) => prefix + "-" + Guid.NewGuid().ToString("N").Substring(0, 12) + "-" + (++_nextId);

        public string NewDisplayId()
        {
            string id;
            do { id = "IX" + _random.Next(100000, 999999).ToString(CultureInfo.InvariantCulture); }
            while (Data.players.Any(p => p.display_id == id));
            return id;
        }

        public string NewOtp() => _random.Next(100000, 999999).ToString(CultureInfo.InvariantCulture);

        /// <summary>Makes a fresh OTP for the player and prints it on the console, one line.</summary>
        public string IssueOtp(Player p)
        {
            string otp = NewOtp();
            p.pending_otp = otp;
            p.last_otp = otp;
            p.otp_issued = Now;
            string who = !string.IsNullOrEmpty(p.phone) ? p.phone : p.email;
            if (!string.IsNullOrEmpty(p.phone)) LastOtp[p.phone] = otp;
            if (!string.IsNullOrEmpty(p.email)) LastOtp[p.email.ToLowerInvariant()] = otp;
            LastOtp[p.id] = otp;
            Log($"OTP for {who}: {otp}");
            return otp;
        }

        // ------------------------------------------------------------------ lookups

        /// <summary>A player who exists and has not deleted the account; null otherwise (USER_NOT_FOUND).</summary>
        public Player User(string id) =>
            string.IsNullOrEmpty(id) ? null : Data.players.FirstOrDefault(p => p.id == id && !p.deleted);

        public Player AnyPlayer(string id) => Data.players.FirstOrDefault(p => p.id == id);

        public Player ByPhone(string phone) =>
            string.IsNullOrEmpty(phone) ? null : Data.players.FirstOrDefault(p => p.phone == phone);

        public Player ByEmail(string email) =>
            string.IsNullOrEmpty(email) ? null
                : Data.players.FirstOrDefault(p => string.Equals(p.email, email, StringComparison.OrdinalIgnoreCase));

        public Player ByDisplayId(string displayId) =>
            Data.players.FirstOrDefault(p => !p.deleted && string.Equals(p.display_id, displayId, StringComparison.OrdinalIgnoreCase));

        public Team Team(string id) => string.IsNullOrEmpty(id) ? null : Data.teams.FirstOrDefault(t => t.id == id);
        public IEnumerable<Player> Members(Team t) => Data.players.Where(p => !p.deleted && p.team_id == t.id);
        public Country Country(string id) => Data.countries.FirstOrDefault(c => c.id == id);
        public Region Region(string id) => Data.states.FirstOrDefault(s => s.id == id);
        public Make Make(string id) => Data.makes.FirstOrDefault(m => m.id == id);
        public Car Car(string id) => Data.cars.FirstOrDefault(c => c.id == id);
        public Driver Driver(string id) => Data.drivers.FirstOrDefault(d => d.id == id);
        public Track Track(string id) => Data.tracks.FirstOrDefault(t => t.id == id) ?? Data.tracks.FirstOrDefault();
        public Tournament Tournament(string id) => Data.tournaments.FirstOrDefault(t => t.id == id);
        public FreePlayGame FreePlay(string id) => Data.free_play.FirstOrDefault(g => g.id == id);

        public Car DefaultCar => Data.cars.FirstOrDefault(c => c.is_default) ?? Data.cars.FirstOrDefault();
        public Driver DefaultDriver => Data.drivers.FirstOrDefault(d => d.is_default) ?? Data.drivers.FirstOrDefault();

        public Car SelectedCar(Player p) => Car(p?.car_id) ?? DefaultCar;
        public Driver SelectedDriver(Player p) => Driver(p?.driver_id) ?? DefaultDriver;

        public string CountryName(string id) => Country(id)?.name ?? id ?? "";
        public string CountryAbbreviation(string id) => Country(id)?.abbreviation ?? "";
        public string StateName(string id) => Region(id)?.state_name ?? id ?? "";

        public (Tournament t, Stage s, Match m) FindMatch(string matchId)
        {
            foreach (Tournament t in Data.tournaments)
                foreach (Stage s in t.stages)
                    foreach (Match m in s.matches)
                        if (m.id == matchId) return (t, s, m);
            return (null, null, null);
        }

        public (Tournament t, Stage s, Match m) FindMatchByCode(string code)
        {
            foreach (Tournament t in Data.tournaments)
                foreach (Stage s in t.stages)
                    foreach (Match m in s.matches)
                        if (string.Equals(m.match_code, code, StringComparison.OrdinalIgnoreCase)) return (t, s, m);
            return (null, null, null);
        }

        public (Tournament t, Stage s) FindStage(string stageId)
        {
            foreach (Tournament t in Data.tournaments)
                foreach (Stage s in t.stages)
                    if (s.id == stageId) return (t, s);
            return (null, null);
        }

        public IEnumerable<(Tournament t, Stage s, Match m)> AllMatches()
        {
            foreach (Tournament t in Data.tournaments)
                foreach (Stage s in t.stages)
                    foreach (Match m in s.matches)
                        yield return (t, s, m);
        }

        public Track MatchTrack(Stage s, Match m) => Track(!string.IsNullOrEmpty(m?.track_id) ? m.track_id : s?.track_id);
        public int MatchLaps(Stage s, Match m) => m != null && m.no_of_laps > 0 ? m.no_of_laps : (s?.no_of_laps ?? 3);

        // ------------------------------------------------------------------ tournament state

        /// <summary>scheduled / live / completed / cancelled, from the seeded status and the clock.</summary>
        public string MatchStatus(Match m)
        {
            if (m.status == "cancelled" || m.status == "completed") return m.status;
            DateTime start = ParseTime(m.start_at), end = ParseTime(m.end_at);
            if (m.status == "live" || Now >= start)
                return end != DateTime.MinValue && Now > end ? "completed" : "live";
            return "scheduled";
        }

        public bool IsCompleted(Tournament t) => ParseTime(t.end_datetime) < Now;
        public bool IsUpcoming(Tournament t) => ParseTime(t.start_datetime) > Now;
        public bool IsOngoing(Tournament t) => !IsUpcoming(t) && !IsCompleted(t);

        public Registration RegistrationOf(Tournament t, Player p)
        {
            if (p == null) return null;
            return t.registrations.FirstOrDefault(r => r.player_id == p.id)
                ?? (t.format_type == "team" && !string.IsNullOrEmpty(p.team_id)
                    ? t.registrations.FirstOrDefault(r => string.IsNullOrEmpty(r.player_id) && r.team_id == p.team_id)
                    : null);
        }

        public string JoiningStatus(Tournament t, Player p) => RegistrationOf(t, p)?.status ?? "";

        public int RegisteredCount(Tournament t) => t.registrations.Count;

        public IEnumerable<(Tournament t, Stage s, Match m, Entry e)> EntriesOf(string playerId)
        {
            foreach (var (t, s, m) in AllMatches())
                foreach (Entry e in m.entries)
                    if (e.player_id == playerId) yield return (t, s, m, e);
        }

        /// <summary>The player's next match in each tournament that has not finished yet.</summary>
        public List<(Tournament t, Stage s, Match m, Entry e)> LiveMatchesOf(Player p)
        {
            var list = new List<(Tournament, Stage, Match, Entry)>();
            if (p == null) return list;
            foreach (var group in EntriesOf(p.id).GroupBy(x => x.t.id))
            {
                var next = group
                    .Where(x => (MatchStatus(x.m) == "scheduled" || MatchStatus(x.m) == "live") && !PlayedOut(x.s, x.m, x.e))
                    .OrderBy(x => ParseTime(x.m.start_at))
                    .FirstOrDefault();
                if (next.m != null) list.Add(next);
            }
            return list.OrderBy(x => ParseTime(x.Item3.start_at)).ToList();
        }

        /// <summary>True when the player has nothing left to play in the match: a result in a race, or
        /// no attempts left in a window or time-trial round.</summary>
        public static bool PlayedOut(Stage s, Match m, Entry e) =>
            s.type == "window" || s.type == "time_trial"
                ? !m.unlimited_attempts && e.attempts.Count(a => a.status == "completed") >= m.no_of_attempts
                : Standings.HasResult(e);

        public Entry EntryOf(Match m, string playerId) => m.entries.FirstOrDefault(e => e.player_id == playerId);

        // ------------------------------------------------------------------ assets

        public static string Clean(string name) => (name ?? "").ToLowerInvariant().Trim().Replace(" ", "_");

        /// <summary>Car texture bundles are named after the car's model name with spaces and dots as underscores.</summary>
        public static string TextureKey(string name) => (name ?? "").ToLowerInvariant().Replace(" ", "_").Replace(".", "_");

        public static string CarCoreUrl(Car c) => "/files/bundles/Cars/core_" + Clean(c.bundle_name) + "_car_low";
        public static string CarTextureUrl(Car c) => "/files/bundles/CarTextures/" + TextureKey(c.name) + "_texture.bundle";
        public static string DriverCoreUrl(Driver d) => "/files/bundles/Drivers/core_" + Clean(d.bundle_name) + "_driver";
        public static string DriverTextureUrl(Driver d) => "/files/bundles/DriverTextures/" + Clean(d.name) + "_texture.bundle";
        public static string TrackModelUrl(Track t) => "/files/bundles/Tracks/" + Clean(t.scene) + "_track";
        public static string TrackSceneUrl(Track t) => "/files/bundles/TrackScenes/" + Clean(t.scene) + "_track_scene";
        public static string TrackTextureUrl(Track t) => "/files/bundles/TrackTextures/" + Clean(t.scene) + "_texture.bundle";

        /// <summary>The text of a bundle file the server hands out, in the form the Unity stand-in reads:
        /// "bundle NAME", then "asset NAME" and "scene NAME" lines. Null for an unknown file.</summary>
        public string BundleText(string folder, string file)
        {
            string path = "/files/bundles/" + folder + "/" + file;
            var lines = new List<string>();
            void Add(string kind, string name) { if (!string.IsNullOrEmpty(name) && !lines.Contains(kind + " " + name)) lines.Add(kind + " " + name); }

            foreach (Car c in Data.cars)
            {
                if (CarCoreUrl(c) == path)
                {
                    Add("asset", "Game_Car");
                    Add("asset", "Car");   // the car the garage and showrooms display
                    Add("asset", c.bundle_name);
                    Add("asset", "Game_" + c.bundle_name);
                    Add("asset", c.name);
                    Add("asset", "Game_" + c.name);
                }
                if (CarTextureUrl(c) == path) Add("asset", c.name);
            }
            foreach (Driver d in Data.drivers)
            {
                if (DriverCoreUrl(d) == path) Add("asset", d.bundle_name);
                if (DriverTextureUrl(d) == path) { Add("asset", d.name); Add("asset", d.bundle_name); }
            }
            foreach (Track t in Data.tracks)
            {
                if (TrackModelUrl(t) == path) Add("asset", t.scene);
                if (TrackTextureUrl(t) == path) Add("asset", t.scene);
                if (TrackSceneUrl(t) == path) Add("scene", t.scene);
            }
            if (lines.Count == 0) return null;
            lines.Insert(0, "bundle " + file);
            return string.Join("\n", lines) + "\n";
        }
    }
}
