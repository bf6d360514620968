// Stand-in for the game's REST server: tournament lists, favourite, detail, registration (cars and
// drivers, join), notify-me reminders and the stage view.
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class TournamentRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "POST", "v2/organizer/tournaments/list", TournamentList);
            Wire.Map(app, s, "POST", "v1/organizer/tournaments/list", TournamentDropdown);
            Wire.Map(app, s, "POST", "v2/organizer/create-favorite-tournament", Favourite);
            Wire.Map(app, s, "POST", "v2/organizer/tournament-view", TournamentDetail);
            Wire.Map(app, s, "POST", "v2/general/usercaranddriver", CarsAndDrivers);
            Wire.Map(app, s, "POST", "v1/organizer/join-tournament", Join);
            Wire.Map(app, s, "POST", "v2/general/create-tournament-reminder", Reminder);
            Wire.Map(app, s, "POST", "v1/player/tournament-view", StageView);
            Wire.Map(app, s, "GET", "v1/player/tournament", LauncherTournaments);
        }

        private static bool IsRegistered(State s, Tournament t, Player p, string teamId) =>
            (p != null && s.RegistrationOf(t, p) != null)
            || (!string.IsNullOrEmpty(teamId) && t.registrations.Any(r => r.team_id == teamId));

        /// <summary>Ongoing first, then upcoming by start, then finished ones, latest first.</summary>
        private static IEnumerable<Tournament> Ordered(State s, IEnumerable<Tournament> list) =>
            list.OrderBy(t => s.IsOngoing(t) ? 0 : s.IsUpcoming(t) ? 1 : 2)
                .ThenBy(t => s.IsCompleted(t) ? -State.ParseTime(t.end_datetime).Ticks : State.ParseTime(t.start_datetime).Ticks);

        private static Reply TournamentList(Call c)
        {
            State s = c.S;
            JObject f = c.Body["filters"] as JObject ?? new JObject();
            Player viewer = s.User(f["player_id"]?.ToString());
            string teamId = f["team_id"]?.ToString();
            string status = f["status"]?.ToString();
            string mode = (f["mode"]?.ToString() ?? "all").ToLowerInvariant();
            string tournamentMode = f["tournament_mode"]?.ToString();
            string format = f["format_type"]?.ToString();
            bool myMatches = f["my_matches"]?.Type == JTokenType.Boolean && (bool)f["my_matches"];
            string search = c.Str("search");

            var list = s.Data.tournaments.Where(t =>
                (string.IsNullOrEmpty(status) || t.status == status)
                && (string.IsNullOrEmpty(tournamentMode) || t.mode == tournamentMode)
                && (string.IsNullOrEmpty(format) || t.format_type == format)
                && (string.IsNullOrEmpty(search) || t.name.Contains(search.Trim(), System.StringComparison.OrdinalIgnoreCase))
                && (!myMatches || IsRegistered(s, t, viewer, teamId))
                && (mode switch
                {
                    "ongoing" => s.IsOngoing(t),
                    "upcoming" => s.IsUpcoming(t),
                    "past" => s.IsCompleted(t),
                    "favorite" or "favourite" => viewer != null && viewer.favourites.Contains(t.id),
                    _ => true
                })).ToList();
            list = Ordered(s, list).ToList();

            var (start, length, next) = View.Page(list.Count, c.Int("start_index"), c.Int("length"));
            var live = c.Bool("with_live_match") && viewer != null
                ? s.LiveMatchesOf(viewer).Select(x => View.LiveMatch(s, x.t, x.s, x.m, x.e))
                : Enumerable.Empty<JObject>();
            return Reply.Top(new JObject
            {
                ["total_count"] = list.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JObject
                {
                    ["tournament_data"] = new JArray(list.Skip(start).Take(length).Select(t => View.TournamentCard(s, t, viewer))),
                    ["live_tournament_matches"] = new JArray(live)
                }
            });
        }

        /// <summary>The fixtures screen's tournament picker: the tournaments the player is in.</summary>
        private static Reply TournamentDropdown(Call c)
        {
            State s = c.S;
            JObject f = c.Body["filters"] as JObject ?? new JObject();
            Player viewer = s.User(f["player_id"]?.ToString());
            string teamId = f["team_id"]?.ToString();
            bool mine = f["user_registered_tournament"]?.ToObject<bool?>() == true || f["my_matches"]?.ToObject<bool?>() == true;
            bool withCompleted = c.Bool("is_completed");
            string status = f["status"]?.ToString();
            string search = c.Str("search");

            var list = s.Data.tournaments.Where(t =>
                    (string.IsNullOrEmpty(status) || t.status == status)
                    && (!mine || IsRegistered(s, t, viewer, teamId))
                    && (withCompleted || !s.IsCompleted(t))
                    && (string.IsNullOrEmpty(search) || t.name.Contains(search.Trim(), System.StringComparison.OrdinalIgnoreCase)))
                .OrderByDescending(t => State.ParseTime(t.created_at)).ToList();
            if (c.Str("sort_order") == "asc") list.Reverse();

            var (start, length, next) = View.Page(list.Count, c.Int("start_index"), c.Int("length"), 15);
            return Reply.Top(new JObject
            {
                ["total_count"] = list.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(list.Skip(start).Take(length).Select(t => new JObject
                {
                    ["id"] = t.id,
                    ["name"] = t.name,
                    ["status"] = t.status,
                    ["visibility"] = t.visibility,
                    ["mode"] = t.mode,
                    ["format_type"] = t.format_type,
                    ["region"] = t.region,
                    ["timezone"] = t.timezone,
                    ["banner_image"] = t.banner_image,
                    ["start_datetime"] = t.start_datetime,
                    ["end_datetime"] = t.end_datetime,
                    ["created_at"] = t.created_at,
                    ["joining_status"] = s.JoiningStatus(t, viewer)
                }))
            });
        }

        private static Reply Favourite(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            bool fav = c.Bool("is_favorite");
            p.favourites.Remove(t.id);
            if (fav) p.favourites.Add(t.id);
            return Reply.Ok(new JObject { ["tournament_id"] = t.id, ["is_favorite"] = fav },
                fav ? "Added to favourites" : "Removed from favourites");
        }

        private static JObject Dict(Dictionary<string, int> d)
        {
            var o = new JObject();
            foreach (var kv in d) o[kv.Key] = kv.Value;
            return o;
        }

        private static Reply TournamentDetail(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            Player viewer = s.User(c.Str("user_id"));
            JObject o = View.TournamentBase(s, t, viewer);
            var live = viewer == null ? default : s.LiveMatchesOf(viewer).FirstOrDefault(x => x.t.id == t.id);
            o["max_drivers_per_team"] = t.max_drivers_per_team;
            o["min_drivers_per_team"] = t.min_drivers_per_team;
            o["fastest_lap_bonus"] = t.fastest_lap_bonus;
            o["clean_race_bonus"] = t.clean_race_bonus;
            o["more_than_hundred_disqualify"] = t.more_than_hundred_disqualify;
            o["tie_break_order"] = new JArray(t.tie_break_order);
            o["check_in_rules"] = new JArray(t.check_in_rules);
            o["registeredCount"] = s.RegisteredCount(t);
            o["tournament_rules_url"] = t.tournament_rules_url;
            o["prize_info_url"] = t.prize_info_url;
            o["rules"] = new JObject { ["event_type"] = t.event_type, ["min_age"] = t.min_age, ["max_age"] = t.max_age };
            o["match"] = live.m != null ? View.LiveMatch(s, live.t, live.s, live.m, live.e) : new JObject();
            o["base_points"] = Dict(t.base_points);
            o["penalty_points"] = Dict(t.penalty_points);
            o["damage_per_hit"] = JObject.FromObject(t.damage_per_hit);
            o["is_favorite"] = viewer != null && viewer.favourites.Contains(t.id);
            return Reply.Ok(o);
        }

        private static Reply CarsAndDrivers(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            return Reply.Ok(new JObject
            {
                ["user_car_id"] = s.SelectedCar(p)?.id,
                ["user_driver_id"] = s.SelectedDriver(p)?.id,
                ["tournament_rules"] = t.tournament_rules_url,
                ["car_list"] = new JArray(s.Data.cars.Select(car => new JObject
                {
                    ["id"] = car.id,
                    ["name"] = car.name,
                    ["model_code"] = car.model_code,
                    ["thumbnail"] = car.thumbnail,
                    ["PrefabUrl"] = View.PlatformUrl(State.CarCoreUrl(car)),
                    ["year"] = car.year.ToString()
                })),
                ["driver_list"] = new JArray(s.Data.drivers.Select(d => new JObject
                {
                    ["id"] = d.id,
                    ["driver_name"] = d.name,
                    ["description"] = d.description,
                    ["preview_image"] = d.preview_image,
                    ["gender"] = d.gender,
                    ["is_premium"] = d.is_premium,
                    ["age"] = d.stats.age,
                    ["country"] = d.stats.country
                }))
            });
        }

        /// <summary>Registers the player (approved at once) and puts them in the first stage's open
        /// fixtures: every round of a window or time-trial stage, else the first heat with room.</summary>
        private static Reply Join(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("player_id"));
            if (p == null) return Reply.UserNotFound();
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            if (s.RegistrationOf(t, p) != null) return Reply.Fail("ALREADY_EXISTS", "Already registered", 409);
            if (s.Now < State.ParseTime(t.registration_start_date) || s.Now > State.ParseTime(t.registration_end_date))
                return Reply.Fail("NOT_ALLOWED", "Registration is closed", 403);
            if (t.format_type == "team" && string.IsNullOrEmpty(p.team_id))
                return Reply.Fail("NOT_ALLOWED", "Join a team to register for a team tournament", 403);

            t.registrations.Add(new Registration
            {
                player_id = p.id,
                team_id = p.team_id,
                status = "approved",
                college_id = c.Str("college_id"),
                college_name = c.Str("college_name"),
                created_at = s.NowIso
            });

            Stage first = t.stages.OrderBy(x => x.order).FirstOrDefault();
            if (first != null)
            {
                var open = first.matches.Where(m => s.MatchStatus(m) == "scheduled" || (s.MatchStatus(m) == "live" && first.type != "knockout" && first.type != "group"));
                var targets = first.type == "window" || first.type == "time_trial"
                    ? open.ToList()
                    : open.Where(m => m.entries.Count < first.max_participants).Take(1).ToList();
                foreach (Match m in targets.Where(m => s.EntryOf(m, p.id) == null))
                    m.entries.Add(new Entry { player_id = p.id, team_id = p.team_id, otp_code = s.NewOtp() });
            }

            s.Data.notifications.Add(new Notification
            {
                id = s.NewId("ntf"),
                user_id = p.id,
                type = "schedule",
                title = "Registration confirmed",
                message = $"You are registered for {t.name}.",
                tournament_id = t.id,
                link_url = "tournament_details",
                created_at = s.NowIso
            });
            return Reply.Ok(new JObject { ["tournament_id"] = t.id, ["player_id"] = p.id, ["status"] = "approved" }, "Registered");
        }

        private static Reply Reminder(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            bool atStart = c.Bool("is_start_reminder");
            if (p.reminders.Any(r => r.tournament_id == t.id && r.is_start_reminder == atStart))
                return Reply.Fail("ALREADY_EXISTS", "Reminder already set");
            var reminder = new Reminder
            {
                tournament_id = t.id,
                timer_duration = c.Int("timer_duration"),
                is_start_reminder = atStart,
                notification = c.Body["notification"] is JArray arr ? arr.Select(x => x.ToString()).ToList() : new List<string>()
            };
            p.reminders.Add(reminder);
            s.Data.notifications.Add(new Notification
            {
                id = s.NewId("ntf"),
                user_id = p.id,
                type = "alert",
                title = "Reminder set",
                message = $"We will remind you {reminder.timer_duration} minutes before {(atStart ? "the start" : "registration opens")} of {t.name}.",
                tournament_id = t.id,
                link_url = "tournament_details",
                created_at = s.NowIso
            });
            return Reply.Ok(new JObject { ["tournament_id"] = t.id, ["timer_duration"] = reminder.timer_duration }, "Reminder set");
        }

        public static JArray StageList(State s, Tournament t) =>
            new JArray(t.stages.OrderBy(x => x.order).Select(st =>
            {
                Track tr = s.Track(st.track_id);
                return new JObject
                {
                    ["stage_id"] = st.id,
                    ["stage_name"] = st.name,
                    ["stage_type"] = st.type,
                    ["stage_order"] = st.order,
                    ["track"] = new JObject { ["id"] = tr?.id, ["name"] = tr?.name },
                    ["no_of_laps"] = st.no_of_laps,
                    ["rounds"] = new JArray(st.matches.GroupBy(m => m.round).OrderBy(g => g.Key).Select(g =>
                    {
                        Track rt = s.MatchTrack(st, g.First());
                        return new JObject
                        {
                            ["round_no"] = g.Key,
                            ["track"] = new JObject { ["id"] = rt?.id, ["name"] = rt?.name },
                            ["no_of_laps"] = s.MatchLaps(st, g.First())
                        };
                    }))
                };
            }));

        private static Reply StageView(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            Player viewer = s.User(c.Str("user_id"));
            return Reply.Ok(new JObject
            {
                ["id"] = t.id,
                ["name"] = t.name,
                ["short_description"] = t.short_description,
                ["region"] = t.region,
                ["tournament_logo"] = t.tournament_logo,
                ["banner_image"] = t.banner_image,
                ["visibility"] = t.visibility,
                ["start_datetime"] = t.start_datetime,
                ["end_datetime"] = t.end_datetime,
                ["format_type"] = t.format_type,
                ["mode"] = t.mode,
                ["joining_status"] = s.JoiningStatus(t, viewer),
                ["stages"] = StageList(s, t)
            });
        }

        private static Reply LauncherTournaments(Call c) =>
            Reply.Ok(new JArray(c.S.Data.tournaments.Where(t => !c.S.IsCompleted(t))
                .Select(t => new JObject { ["id"] = t.id, ["name"] = t.name })));
    }
}
