// Stand-in for the game's REST server: everything around a tournament race — participants, check-in,
// window and time-trial attempts, match start, progress and results from each player, the host's final
// summary, disconnects, the spectator summary and the PC launcher's quick-mode calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class RaceRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "GET", "v1/gameplay/listing-participants/{id}", ParticipantsV1);
            Wire.Map(app, s, "GET", "v2/game-play/listing-participants/{id}", ParticipantsV2);
            Wire.Map(app, s, "POST", "v1/gameplay/match/check-in", CheckIn);
            Wire.Map(app, s, "POST", "v1/organizer/validate-structure", ValidateStructure);
            Wire.Map(app, s, "POST", "v21/game-play/windows-match-details", WindowDetails);
            Wire.Map(app, s, "POST", "v1/organizer/match-status", MatchStatus);
            Wire.Map(app, s, "POST", "v1/gameplay/start-match", StartMatch);
            Wire.Map(app, s, "POST", "v1/gameplay/match/result", MatchResult);
            Wire.Map(app, s, "POST", "v21/game-play/host/match/result", HostResult);
            Wire.Map(app, s, "POST", "v1/gameplay/match/connect-status", ConnectStatus);
            Wire.Map(app, s, "POST", "v1/gameplay/stage-details", StageDetails);
            // GetTournamentDetailForOfflineMode's path ends in a space; Program trims it before routing.
            Wire.Map(app, s, "POST", "v1/organizer/tournament-details", OfflineTournamentDetails);
            Wire.Map(app, s, "POST", "v1/gameplay/quick-mode/listing-participants", QuickModeParticipants);
            Wire.Map(app, s, "POST", "v1/player/login-single-window-player", LoginSingleWindow);
        }

        private static bool SinglePlayerStage(Stage st) => st.type == "window" || st.type == "time_trial";

        private static int? Money(string text)
        {
            string digits = Regex.Replace(text ?? "", @"[^\d]", "");
            return int.TryParse(digits, out int n) ? n : (int?)null;
        }

        // ------------------------------------------------------------------ participants

        private static JObject MatchCommon(State s, Tournament t, Stage st, Match m)
        {
            Track tr = s.MatchTrack(st, m);
            return new JObject
            {
                ["match_id"] = m.id,
                ["tournament_id"] = t.id,
                ["tournament_name"] = t.name,
                ["start_at"] = m.start_at,
                ["end_at"] = m.end_at,
                ["status"] = s.MatchStatus(m),
                ["room_code"] = m.match_code,
                ["track_name"] = tr?.name,
                ["description"] = tr?.description,
                ["location"] = tr?.location,
                ["difficulty"] = tr?.difficulty,
                ["length_meters"] = tr?.length_meters,
                ["thumbnail_url"] = tr?.thumbnail_url,
                ["no_of_laps"] = s.MatchLaps(st, m),
                ["lap_time_limit"] = t.lap_time_limit,
                ["stage_id"] = st.id,
                ["stage_type"] = st.type,
                ["stage_name"] = st.name,
                ["track_settings"] = View.TrackSettings(t),
                ["attempt_limit"] = m.no_of_attempts,
                ["number_of_participants"] = m.entries.Count,
                ["countdown_start_at"] = t.countdown_start_at,
                ["check_in_buffer"] = t.check_in_buffer,
                ["current_time"] = s.NowIso
            };
        }

        private static JObject MatchDataV1(State s, Tournament t, Stage st, Match m)
        {
            JObject o = MatchCommon(s, t, st, m);
            o["unlimited_attempts"] = m.unlimited_attempts ? "true" : "false";
            o["tournament_rules"] = View.Rules(t, false);
            o["participants"] = new JArray(m.entries.Select(e => View.ParticipantV1(s, e)));
            return o;
        }

        private static Reply ParticipantsV1(Call c)
        {
            var (t, st, m) = c.S.FindMatch(c.Route("id"));
            if (m == null) return Reply.NotFound("Match not found");
            return Reply.Ok(MatchDataV1(c.S, t, st, m));
        }

        private static Reply ParticipantsV2(Call c)
        {
            State s = c.S;
            var (t, st, m) = s.FindMatch(c.Route("id"));
            if (m == null) return Reply.NotFound("Match not found");
            JObject o = MatchCommon(s, t, st, m);
            o["tournament_description"] = t.short_description;
            o["server_details"] = new JObject
            {
                ["server_value"] = s.Data.settings.photon_server_value,
                ["server_name"] = s.Data.settings.photon_server_name,
                ["server_mode"] = s.Data.settings.photon_server_mode
            };
            o["total_price"] = Money(t.total_prize);
            o["prize_description"] = View.PrizeDescription(t);
            o["no_of_participants"] = m.entries.Count;
            o["is_final"] = m.is_final;
            o["first_prize"] = t.first_prize;
            o["unlimited_attempts"] = m.unlimited_attempts;
            o["tournament_rules"] = View.Rules(t, true);
            o["participants"] = new JArray(m.entries.Select(e => View.ParticipantV2(s, e, null)));
            o["is_favorite"] = 0;
            return Reply.Ok(o);
        }

        // ------------------------------------------------------------------ check-in and attempts

        private static Reply CheckIn(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null) return Reply.NotFound("Match not found");
            Entry e = s.EntryOf(m, p.id);
            if (e == null) return Reply.Fail("NOT_ALLOWED", "You are not in this match", 403);
            string status = s.MatchStatus(m);
            if (status == "completed" || status == "cancelled") return Reply.Fail("MATCH_CLOSED", "This match is over", 409);

            e.ready_status = !c.Bool("is_checkin") ? "pending" : c.Bool("is_late") ? "late" : "checked_in";
            if (s.Car(c.Str("car_id")) != null) e.car_id = c.Str("car_id");
            return Reply.Ok(new JObject { ["match_id"] = m.id, ["user_id"] = p.id, ["ready_status"] = e.ready_status }, "Checked in");
        }

        private static Reply ValidateStructure(Call c)
        {
            State s = c.S;
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null) return Reply.NotFound("Match not found");
            Entry e = s.EntryOf(m, c.Str("user_id"));
            if (e == null) return Reply.NotFound("You are not in this match");
            return Reply.Ok(new JObject
            {
                ["type"] = st.type,
                ["start_time"] = m.start_at,
                ["end_time"] = m.end_at,
                ["no_of_attempts"] = m.no_of_attempts,
                ["completed_attempts"] = ResultRoutes.CompletedAttempts(e),
                ["unlimited_attempts"] = m.unlimited_attempts
            });
        }

        private static Reply WindowDetails(Call c)
        {
            State s = c.S;
            var (t, st) = s.FindStage(c.Str("stage_id"));
            if (st == null)
            {
                var found = s.FindMatch(c.Str("match_id"));
                (t, st) = (found.t, found.s);
            }
            if (st == null) return Reply.NotFound("Stage not found");
            string userId = c.Str("user_id");
            // the match tab ranks the picked round; the stage tab the whole stage
            Match picked = st.matches.FirstOrDefault(m => m.id == c.Str("match_id"));
            List<Row> table = Standings.PlayerTable(s, c.Bool("is_stage") || picked == null ? Standings.Of(t, st) : new[] { (t, picked) });
            int rounds = st.matches.Count;
            return Reply.Ok(new JObject
            {
                ["user_details"] = new JArray(table.Select(r =>
                {
                    Player p = s.AnyPlayer(r.id);
                    return new JObject
                    {
                        ["user_id"] = r.id,
                        ["avatar_url"] = p?.avatar_url,
                        ["player_name"] = p?.player_name,
                        ["position"] = r.matches > 0 ? r.rank : (int?)null,
                        ["points"] = r.points,
                        ["lap"] = Standings.Seconds(r.best_lap),
                        ["total_lap"] = Standings.SecondsFromMs(r.total_time_ms)
                    };
                })),
                ["round_details"] = new JArray(st.matches.OrderBy(m => m.round).Select(m =>
                {
                    Track tr = s.MatchTrack(st, m);
                    Entry e = s.EntryOf(m, userId);
                    return new JObject
                    {
                        ["id"] = m.id,
                        ["rounds"] = m.round.ToString(),
                        ["is_played"] = ResultRoutes.CompletedAttempts(e) > 0 || (e != null && Standings.HasResult(e)) ? 1 : 0,
                        ["track"] = new JObject { ["id"] = tr?.id, ["name"] = tr?.name, ["thumbnail_url"] = tr?.thumbnail_url }
                    };
                })),
                ["total_rounds"] = rounds
            });
        }

        private static Reply MatchStatus(Call c)
        {
            var (t, st, m) = c.S.FindMatch(c.Str("match_id"));
            if (m == null) return Reply.NotFound("Incorrect match id");
            string status = c.S.MatchStatus(m);
            return Reply.Ok(new JObject { ["match_id"] = m.id, ["status"] = status, ["is_ready"] = status == "live" ? 1 : 0 });
        }

        private static Reply StartMatch(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("player_id"));
            if (p == null) return Reply.UserNotFound();
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null || s.MatchStatus(m) == "cancelled") return Reply.NotFound("Match not found");
            Entry e = s.EntryOf(m, p.id);
            if (e == null) return Reply.Fail("NOT_ALLOWED", "You are not in this match", 403);

            if (SinglePlayerStage(st))
            {
                if (!m.unlimited_attempts && ResultRoutes.CompletedAttempts(e) >= m.no_of_attempts)
                    return Reply.Fail("NOT_ALLOWED", "No attempts left", 403);
                if (!e.attempts.Any(a => a.status == "started"))
                    e.attempts.Add(new Attempt { count = e.attempts.Count + 1, status = "started", attempted_at = s.NowIso });
            }
            else if (s.MatchStatus(m) == "scheduled" && State.ParseTime(m.start_at) <= s.Now)
            {
                m.status = "live";
            }
            if (e.game_play_status == "pending" || e.game_play_status == "not_started" || SinglePlayerStage(st))
                e.game_play_status = "started";
            return Reply.Ok(new JObject { ["match_id"] = m.id, ["player_id"] = p.id, ["game_play_status"] = e.game_play_status }, "Match started");
        }

        // ------------------------------------------------------------------ results

        private static long ParseMs(JToken token, List<LapRecord> laps)
        {
            string text = token?.ToString();
            if (!string.IsNullOrWhiteSpace(text))
            {
                if (text.Contains(':') && TimeSpan.TryParse(text, CultureInfo.InvariantCulture, out TimeSpan ts)) return (long)ts.TotalMilliseconds;
                if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double ms) && ms > 0) return (long)ms;
            }
            return (long)(laps.Sum(l => l.time_ms) * 1000);
        }

        private static List<LapRecord> ReadLaps(JToken token, int attempt) =>
            token is JArray arr
                ? arr.OfType<JObject>().Select(l => new LapRecord
                {
                    lap_number = l["lap_number"]?.ToObject<int?>() ?? 0,
                    time_ms = l["time_ms"]?.ToObject<double?>() ?? 0,
                    Status = l["Status"]?.ToString() ?? "Valid",
                    checkpoints_passed = l["checkpoints_passed"]?.ToObject<int?>() ?? 0,
                    attempt = attempt
                }).ToList()
                : new List<LapRecord>();

        /// <summary>Writes one player's posted stats (final result or host summary row) into the entry.</summary>
        private static void ApplyFinal(State s, Tournament t, Stage st, Match m, Entry e, JObject row, string hostStatus)
        {
            int attemptNo = e.attempts.LastOrDefault(a => a.status == "started")?.count ?? e.attempts.Count + 1;
            var laps = ReadLaps(row["lap_details"], attemptNo);
            int lapCount = laps.Count;
            long totalMs = ParseMs(row["total_time"], laps);
            double fastest = row["fastest_lap"]?.ToObject<double?>() ?? 0;
            if (fastest <= 0 && laps.Count > 0) fastest = laps.Where(l => l.time_ms > 0).Select(l => l.time_ms).DefaultIfEmpty(0).Min();
            int damage = row["damage_percentage"]?.ToObject<int?>() ?? 0;
            var penalties = row["match_penalties"] as JArray ?? new JArray();
            int required = s.MatchLaps(st, m);
            if (lapCount == 0 && totalMs > 0 && !string.IsNullOrEmpty(row["finish_time"]?.ToString())) lapCount = required;

            string status = hostStatus == "disqualified" || (damage >= 100 && t.more_than_hundred_disqualify) ? "disqualified"
                : hostStatus == "incompleted" || hostStatus == "playing" || lapCount < required ? "incompleted"
                : "completed";

            var attempt = new Attempt
            {
                count = attemptNo,
                status = "completed",
                attempted_at = e.attempts.LastOrDefault(a => a.status == "started")?.attempted_at ?? s.NowIso,
                completed_at = s.NowIso,
                total_time_ms = totalMs,
                fastest_lap = fastest,
                laps = lapCount
            };
            if (SinglePlayerStage(st))
            {
                Attempt open = e.attempts.LastOrDefault(a => a.status == "started");
                if (open != null) e.attempts.Remove(open);
                else if (e.attempts.Any(a => a.status == "completed" && a.completed_at != null
                                              && s.Now - State.ParseTime(a.completed_at) < TimeSpan.FromSeconds(30)))
                    return; // the same run reported twice (player result, then host summary)
                e.attempts.Add(attempt);
                // the entry keeps the best completed attempt: most laps, then least time
                bool better = !Standings.HasResult(e) || lapCount > e.laps
                              || (lapCount == e.laps && totalMs > 0 && (e.total_time_ms == 0 || totalMs < e.total_time_ms));
                if (!better) return;
            }

            e.laps = lapCount;
            e.lap_details = laps;
            e.total_time_ms = totalMs;
            e.fastest_lap = fastest;
            e.damage_percentage = damage;
            e.checkpoints_passed = row["checkpoints_passed"]?.ToObject<int?>() ?? e.checkpoints_passed;
            e.clean_race = row["clean_race"]?.ToObject<int?>() ?? 0;
            e.penalties = Math.Max(row["penalties"]?.ToObject<int?>() ?? 0, penalties.Count);
            e.penalty_points = penalties.OfType<JObject>()
                .Sum(x => t.penalty_points.TryGetValue(x["penaltyType"]?.ToString() ?? "", out int pp) ? pp : 0);
            e.over_takes = row["over_takes"]?.ToString();
            e.finish_time = row["finish_time"]?.ToString();
            if (string.IsNullOrEmpty(e.finish_time) && status == "completed") e.finish_time = s.NowIso;
            e.status = status;
            e.match_end = true;
            e.game_play_status = status;
        }

        private static void CloseIfDone(State s, Stage st, Match m)
        {
            if (SinglePlayerStage(st)) return;
            var racing = m.entries.Where(e => e.ready_status == "checked_in" || e.ready_status == "late" || e.game_play_status == "started").ToList();
            if (racing.Count > 0 && racing.All(Standings.HasResult)) m.status = "completed";
        }

        private static Reply MatchResult(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null || s.MatchStatus(m) == "cancelled") return Reply.NotFound("Match not found");
            Entry e = s.EntryOf(m, p.id);
            if (e == null)
            {
                e = new Entry { player_id = p.id, team_id = c.Str("team_id") ?? p.team_id, ready_status = "late" };
                m.entries.Add(e);
            }

            if (!c.Bool("match_end"))
            {
                if (!e.match_end)
                {
                    var laps = ReadLaps(c.Body["lap_details"], Math.Max(1, e.attempts.Count));
                    e.lap_details = laps;
                    e.laps = laps.Count;
                    e.checkpoints_passed = c.Int("checkpoints_passed", e.checkpoints_passed);
                    e.damage_percentage = c.Int("damage_percentage", e.damage_percentage);
                    if (e.game_play_status == "pending" || e.game_play_status == "not_started") e.game_play_status = "started";
                }
                return Reply.Ok(new JObject { ["user_id"] = p.id, ["laps"] = e.laps, ["checkpoints_passed"] = e.checkpoints_passed }, "Progress saved");
            }

            if (!e.match_end || SinglePlayerStage(st)) ApplyFinal(s, t, st, m, e, c.Body, null);
            Standings.Rank(t, m);
            CloseIfDone(s, st, m);
            return Reply.Ok(new JObject
            {
                ["user_id"] = p.id,
                ["points"] = e.points,
                ["position"] = e.position,
                ["status"] = e.status
            }, "Result saved");
        }

        private static Reply HostResult(Call c)
        {
            State s = c.S;
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null || s.MatchStatus(m) == "cancelled") return Reply.NotFound("Match not found");
            var rows = (c.Body["participants"] as JArray ?? new JArray()).OfType<JObject>().ToList();

            foreach (JObject row in rows)
            {
                Player p = s.User(row["user_id"]?.ToString());
                if (p == null) continue;
                Entry e = s.EntryOf(m, p.id);
                if (e == null)
                {
                    e = new Entry { player_id = p.id, team_id = row["team_id"]?.ToString() ?? p.team_id, ready_status = "late" };
                    m.entries.Add(e);
                }
                if (!e.match_end || SinglePlayerStage(st)) ApplyFinal(s, t, st, m, e, row, row["status"]?.ToString());
            }
            Standings.Rank(t, m);
            if (!SinglePlayerStage(st) && rows.Count > 0) m.status = "completed";

            string hostId = c.Str("user_id");
            List<Row> table = Standings.PlayerTable(s, Standings.Of(t, st));
            Entry hostEntry = s.EntryOf(m, hostId);
            int totalRounds = st.matches.Count(x => x.entries.Any(e => e.player_id == hostId));
            int playedRounds = st.matches.Count(x => x.entries.Any(e => e.player_id == hostId && Standings.HasResult(e)));
            var data = new JArray(rows.Select(r => s.EntryOf(m, r["user_id"]?.ToString())).Where(e => e != null).Distinct()
                .Select(e => new JObject
                {
                    ["user_id"] = e.player_id,
                    ["points"] = e.points,
                    ["completed_matches"] = table.FirstOrDefault(x => x.id == e.player_id)?.matches ?? 0,
                    ["meta"] = new JObject
                    {
                        ["clean_race"] = e.clean_race,
                        ["points"] = e.position_points,
                        ["penalty_percentage"] = e.damage_percentage,
                        ["penalty_points"] = e.penalty_points,
                        ["total_points"] = e.points,
                        ["fastest_lap"] = ResultRoutes.Ms(e.fastest_lap),
                        ["damage_percentage"] = e.damage_percentage
                    }
                }));

            return Reply.Top(new JObject
            {
                ["data"] = data,
                ["stage_type"] = st.type,
                ["current_position"] = table.FirstOrDefault(x => x.id == hostId && x.matches > 0)?.rank ?? 0,
                ["total_matches"] = totalRounds,
                ["total_rounds"] = totalRounds,
                ["completed_rounds"] = playedRounds,
                ["total_attempts"] = m.unlimited_attempts ? 0 : m.no_of_attempts,
                ["completed_attempts"] = ResultRoutes.CompletedAttempts(hostEntry),
                ["unlimited_attempts"] = m.unlimited_attempts
            });
        }

        private static Reply ConnectStatus(Call c)
        {
            State s = c.S;
            var (t, st, m) = s.FindMatch(c.Str("match_id"));
            if (m == null) return Reply.NotFound("Match not found");
            Entry e = s.EntryOf(m, c.Str("player_id"));
            if (e == null) return Reply.NotFound("You are not in this match");
            string status = c.Str("status");
            e.connect_status = status;
            if (status == "manual_exit" && !e.match_end)
            {
                e.status = "incompleted";
                e.game_play_status = "incompleted";
                if (c.Body["status_json"] is JObject j) e.damage_percentage = j["damagePercentage"]?.ToObject<int?>() ?? e.damage_percentage;
                Standings.Rank(t, m);
            }
            else if (status == "reconnect" && !e.match_end)
            {
                e.status = null;
                e.game_play_status = "started";
            }
            return Reply.Ok(new JObject { ["match_id"] = m.id, ["player_id"] = e.player_id, ["status"] = status });
        }

        private static Reply StageDetails(Call c)
        {
            State s = c.S;
            var (t, st) = s.FindStage(c.Str("stage_id"));
            Match m = null;
            if (st == null) (t, st, m) = s.FindMatch(c.Str("match_id"));
            else m = st.matches.FirstOrDefault(x => x.id == c.Str("match_id"));
            if (st == null) return Reply.NotFound("Stage not found");
            List<Row> table = Standings.PlayerTable(s, Standings.Of(t, st));
            int cut = st.qualifiers > 0 ? st.qualifiers : Math.Max(1, table.Count / 2);
            return Reply.Ok(new JObject
            {
                ["format_type"] = t.format_type,
                ["is_final"] = m?.is_final ?? st.matches.Any(x => x.is_final),
                ["qualifiers"] = new JArray(table.Select(r =>
                {
                    Player p = s.AnyPlayer(r.id);
                    Team tm = s.Team(p?.team_id);
                    return new JObject
                    {
                        ["rank"] = r.rank,
                        ["user_id"] = r.id,
                        ["player_name"] = p?.player_name,
                        ["player_display_id"] = p?.display_id,
                        ["player_avatar"] = p?.avatar_url,
                        ["player_nick_name"] = p?.nick_name,
                        ["team_id"] = tm?.id,
                        ["team_name"] = tm?.name,
                        ["team_logo"] = tm?.logo_image,
                        ["team_nick_name"] = tm?.tag,
                        ["total_matches"] = r.matches,
                        ["clean_races"] = r.clean_races,
                        ["podium_gold"] = r.gold,
                        ["podium_silver"] = r.silver,
                        ["podium_bronze"] = r.bronze,
                        ["wins"] = r.wins,
                        ["points"] = r.points,
                        ["is_qualified"] = r.matches > 0 && r.rank <= cut
                    };
                }))
            });
        }

        // ------------------------------------------------------------------ PC launcher

        private static Reply OfflineTournamentDetails(Call c)
        {
            var (t, st, m) = c.S.FindMatchByCode(c.Str("match_code"));
            if (m == null) return Reply.NotFound("Incorrect match id");
            return Reply.Ok(new JObject
            {
                ["t_id"] = t.id,
                ["match_id"] = m.id,
                ["name"] = t.name,
                ["season"] = t.season,
                ["description"] = t.short_description,
                ["banner_image"] = t.banner_image,
                ["tournament_logo"] = t.tournament_logo,
                ["tournament_start_date"] = t.start_datetime,
                ["tournament_end_date"] = t.end_datetime,
                ["mode"] = t.mode,
                ["format_type"] = t.format_type,
                ["tournament_registration_start_date"] = t.registration_start_date,
                ["tournament_registration_end_date"] = t.registration_end_date,
                ["stage_id"] = st.id,
                ["stage_format"] = st.type,
                ["stage_name"] = st.name,
                ["stage_type"] = st.type
            });
        }

        private static Reply QuickModeParticipants(Call c)
        {
            State s = c.S;
            var (t, st, m) = s.FindMatchByCode(c.Str("room_code"));
            if (m == null) return Reply.NotFound("Incorrect match id");
            Player p = s.ByDisplayId(c.Str("player_display_id"));
            if (p == null || s.EntryOf(m, p.id) == null) return Reply.NotFound("Incorrect player id");
            JObject data = MatchDataV1(s, t, st, m);
            data["user_id"] = p.id;
            return Reply.Ok(data);
        }

        private static Reply LoginSingleWindow(Call c)
        {
            State s = c.S;
            Player p = s.ByDisplayId(c.Str("display_id"));
            if (p == null) return Reply.NotFound("Incorrect player id");
            var matches = s.LiveMatchesOf(p);
            return Reply.Ok(new JObject
            {
                ["user_id"] = p.id,
                ["display_id"] = p.display_id,
                ["name"] = p.player_name,
                ["tournament_id"] = matches.FirstOrDefault().t?.id,
                ["matches"] = new JArray(matches.Select(x => new JObject
                {
                    ["user_id"] = p.id,
                    ["tournament_id"] = x.t.id,
                    ["tournament_name"] = x.t.name,
                    ["check_in_buffer"] = x.t.check_in_buffer.ToString(),
                    ["countdown_start_at"] = x.t.countdown_start_at.ToString(),
                    ["tournament_logo"] = x.t.tournament_logo,
                    ["mode"] = x.t.mode,
                    ["stage_type"] = x.s.type,
                    ["stage_id"] = x.s.id,
                    ["match_id"] = x.m.id,
                    ["start_at"] = x.m.start_at,
                    ["end_at"] = x.m.end_at,
                    ["match_status"] = s.MatchStatus(x.m),
                    ["user_ready_status"] = x.e.ready_status,
                    ["user_game_playing_status"] = x.e.game_play_status
                }))
            });
        }
    }
}
