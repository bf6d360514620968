// Stand-in for the game's REST server: fixtures, post-match summaries and the results tabs of a
// tournament (final results, round summary, points breakdown, stages, squads, winners, live standings).
// Everything here is read from the match entries that the race endpoints fill.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class ResultRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "POST", "v21/organizer/fixtures", Fixtures);
            Wire.Map(app, s, "POST", "v2/game-play/postmatch-summary", KnockoutSummary);
            Wire.Map(app, s, "POST", "v21/game-play/timetrial-summary", TimeTrialSummary);
            Wire.Map(app, s, "POST", "v21/game-play/windows-match-summary", WindowSummary);
            Wire.Map(app, s, "POST", "v1/organizer/get-stages", Stages);
            Wire.Map(app, s, "POST", "v1/organizer/squads", Squads);
            Wire.Map(app, s, "POST", "v1/organizer/squad-listing", SquadListing);
            Wire.Map(app, s, "POST", "v1/organizer/teamplayer-squad", TeamPlayerSquad);
            Wire.Map(app, s, "POST", "v2/organizer/tournament/team-stats", FinalResults);
            Wire.Map(app, s, "POST", "v2/game-play/match/summary", PointsBreakdown);
            Wire.Map(app, s, "POST", "v2/game-play/tournament-qualifiers", RoundSummary);
            Wire.Map(app, s, "POST", "v21/organizer/tournament-list-winner", Winners);
            Wire.Map(app, s, "POST", "v21/game-play/rounds-qualifiers", RoundWiseStandings);
            Wire.Map(app, s, "POST", "v21/game-play/stage-wise-points-summary", StageWiseStandings);
        }

        // ------------------------------------------------------------------ fixtures

        private static JObject FixtureParticipant(State s, Entry e)
        {
            Player p = s.AnyPlayer(e.player_id);
            Team tm = s.Team(e.team_id ?? p?.team_id);
            return new JObject
            {
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["player_id"] = e.player_id,
                ["player_display_id"] = p?.display_id,
                ["player_name"] = p?.player_name,
                ["player_avatar_url"] = p?.avatar_url,
                ["role"] = p?.team_role ?? "player",
                ["ready_status"] = e.ready_status,
                ["game_play_status"] = e.game_play_status,
                ["otp_code"] = e.otp_code,
                ["team_state"] = s.StateName(tm?.state_id),
                ["team_country"] = s.CountryName(tm?.country_id),
                ["team_country_abbreviation"] = s.CountryAbbreviation(tm?.country_id),
                ["state"] = s.StateName(p?.state_id),
                ["country"] = s.CountryName(p?.country_id),
                ["country_abbreviation"] = s.CountryAbbreviation(p?.country_id)
            };
        }

        /// <summary>Attempts a player has finished in a match (window rounds and time trials).</summary>
        public static int CompletedAttempts(Entry e) => e?.attempts.Count(a => a.status == "completed") ?? 0;

        public static JObject Structure(State s, Stage st, Match m, Entry e, string userId) => new JObject
        {
            ["match_id"] = m.id,
            ["user_id"] = userId,
            ["type"] = st.type,
            ["start_time"] = m.start_at,
            ["end_time"] = m.end_at,
            ["no_of_attempts"] = m.unlimited_attempts ? (int?)null : m.no_of_attempts,
            ["completed_attempts"] = CompletedAttempts(e),
            ["unlimited_attempts"] = m.unlimited_attempts
        };

        private static Reply Fixtures(Call c)
        {
            State s = c.S;
            string userId = c.Str("user_id");
            Player me = s.User(userId);
            string tid = c.Str("tournament_id");
            Tournament only = string.IsNullOrEmpty(tid) ? null : s.Tournament(tid);
            if (!string.IsNullOrEmpty(tid) && only == null) return Reply.NotFound("Tournament not found");
            bool byUser = c.Bool("filter_by_user");
            string search = c.Str("search_key");

            var rows = s.AllMatches()
                .Where(x => only != null ? x.t == only : me != null && (s.RegistrationOf(x.t, me) != null || s.EntryOf(x.m, me.id) != null))
                .Where(x => !byUser || (me != null && s.EntryOf(x.m, me.id) != null))
                .Where(x => string.IsNullOrEmpty(search)
                            || (x.s.name ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)
                            || (x.m.group_name ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)
                            || x.m.entries.Any(e => (s.AnyPlayer(e.player_id)?.player_name ?? "").Contains(search, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(x => State.ParseTime(x.m.start_at))
                .ToList();

            var (start, length, next) = View.Page(rows.Count, c.Int("start_index"), c.Int("length"));
            Tournament head = only ?? rows.FirstOrDefault().t;
            return Reply.Top(new JObject
            {
                ["start_index"] = start,
                ["limit"] = length,
                ["total_length"] = rows.Count,
                ["next_index"] = next,
                ["tournament_id"] = tid,
                ["countdown_start_at"] = head?.countdown_start_at ?? 10,
                ["check_in_buffer"] = head?.check_in_buffer ?? 2,
                ["current_time"] = s.NowIso,
                ["tournament_version"] = head?.tournament_version,
                ["data"] = new JArray(rows.Skip(start).Take(length).Select(x =>
                {
                    string status = s.MatchStatus(x.m);
                    return new JObject
                    {
                        ["id"] = x.m.id,
                        ["match_code"] = x.m.match_code,
                        ["server_id"] = x.m.server_id,
                        ["tournament_id"] = x.t.id,
                        ["stage_id"] = x.s.id,
                        ["is_ready"] = status == "live",
                        ["is_final"] = x.m.is_final,
                        ["stage_name"] = x.s.name,
                        ["track"] = View.TrackRef(s.MatchTrack(x.s, x.m)),
                        ["format"] = x.t.format_type,
                        ["rounds"] = x.m.round.ToString(),
                        ["timezone"] = x.t.timezone,
                        ["stage_mode"] = x.t.mode,
                        ["start_at"] = x.m.start_at,
                        ["end_at"] = x.m.end_at,
                        ["status"] = status,
                        ["type"] = x.s.type,
                        ["group_id"] = x.m.group_id,
                        ["group_name"] = x.m.group_name,
                        ["structure"] = Structure(s, x.s, x.m, me == null ? null : s.EntryOf(x.m, me.id), userId),
                        ["match_participants"] = new JArray(x.m.entries.Select(e => FixtureParticipant(s, e)))
                    };
                }))
            });
        }

        // ------------------------------------------------------------------ post-match summaries

        public static int Ms(double seconds) => (int)Math.Round(seconds * 1000);

        private static JObject CarDetails(State s, Entry e)
        {
            Car car = s.Car(e.car_id) ?? s.SelectedCar(s.AnyPlayer(e.player_id));
            return car == null ? null : new JObject
            {
                ["id"] = car.id, ["name"] = car.name, ["thumbnail"] = car.thumbnail, ["model_code"] = car.model_code, ["year"] = car.year,
                ["prefab_url"] = View.PlatformUrl(State.CarCoreUrl(car))
            };
        }

        /// <summary>One player's result in a match (GameData.PlayerResultData / SoloResult / WindowsSoloResult).</summary>
        public static JObject PlayerResult(State s, Tournament t, Stage st, Match m, Entry e)
        {
            Player p = s.AnyPlayer(e.player_id);
            Track tr = s.MatchTrack(st, m);
            bool has = Standings.HasResult(e);
            return new JObject
            {
                ["user_id"] = e.player_id,
                ["player_name"] = p?.player_name,
                ["player_display_id"] = p?.display_id,
                ["country"] = s.CountryName(p?.country_id),
                ["state"] = s.StateName(p?.state_id),
                ["avatar_url"] = p?.avatar_url,
                ["status"] = has ? e.status : e.game_play_status,
                ["ready_status"] = e.ready_status,
                ["total_time"] = Standings.SecondsFromMs(e.total_time_ms),
                ["distance"] = tr == null ? 0 : (double)e.laps * tr.length_meters,
                ["position"] = new JObject
                {
                    ["position"] = has ? e.position : -1,
                    ["finish_time"] = e.finish_time,
                    ["best_lap"] = Standings.Seconds(e.fastest_lap)
                },
                ["points"] = new JObject
                {
                    ["position_points"] = e.position_points,
                    ["best_lap_bonus"] = e.best_lap_bonus,
                    ["clean_race_bonus"] = e.clean_race_bonus,
                    ["total_points"] = e.points
                },
                ["points_meta_data"] = new JObject
                {
                    ["clean_race"] = e.clean_race,
                    ["points"] = e.position_points,
                    ["penalty_percentage"] = e.damage_percentage,
                    ["penalty_points"] = e.penalty_points,
                    ["total_points"] = e.points,
                    ["fastest_lap"] = Ms(e.fastest_lap),
                    ["damage_percentage"] = e.damage_percentage
                },
                ["is_disqualified"] = e.status == "disqualified",
                ["lap_times"] = new JArray(e.lap_details.Select(l => new JObject
                {
                    ["lap"] = l.lap_number, ["time"] = Standings.Seconds(l.time_ms)
                })),
                ["car_details"] = CarDetails(s, e)
            };
        }

        private static (Tournament t, Stage st, Match m, Reply error) MatchOf(Call c)
        {
            var (t, st, m) = c.S.FindMatch(c.Str("match_id"));
            return m == null ? (null, null, null, Reply.NotFound("Match not found")) : (t, st, m, null);
        }

        private static (string time, string userId) Fastest(IEnumerable<Entry> entries)
        {
            Entry best = entries.Where(e => e.fastest_lap > 0).OrderBy(e => e.fastest_lap).FirstOrDefault();
            return best == null ? ("", null) : (Standings.Seconds(best.fastest_lap), best.player_id);
        }

        private static Reply KnockoutSummary(Call c)
        {
            State s = c.S;
            var (t, st, m, error) = MatchOf(c);
            if (error != null) return error;
            string userId = c.Str("user_id");
            var done = m.entries.Where(Standings.HasResult).OrderBy(e => e.position).ToList();
            if (done.Count == 0) return Reply.NoData("No results yet");
            Track tr = s.MatchTrack(st, m);
            Entry mine = s.EntryOf(m, userId);
            var (fastest, fastestUser) = Fastest(done);
            var solo = done.Select(e => PlayerResult(s, t, st, m, e)).ToList();

            var teams = new JArray();
            if (t.format_type == "team")
                foreach (var g in done.GroupBy(e => e.team_id ?? s.AnyPlayer(e.player_id)?.team_id).Where(g => g.Key != null))
                {
                    Team tm = s.Team(g.Key);
                    teams.Add(new JObject
                    {
                        ["team_id"] = g.Key,
                        ["team_name"] = tm?.name,
                        ["team_score"] = g.Sum(e => e.points),
                        ["logo_image"] = tm?.logo_image,
                        ["participants"] = new JArray(g.Select(e => PlayerResult(s, t, st, m, e)))
                    });
                }

            return Reply.Ok(new JObject
            {
                ["match_id"] = m.id,
                ["mode"] = t.format_type,
                ["tournament_name"] = t.name,
                ["registerPlayerCount"] = m.entries.Count,
                ["skill"] = tr?.difficulty,
                ["laps"] = s.MatchLaps(st, m),
                ["track_id"] = tr?.id,
                ["track_name"] = tr?.name,
                ["fastest_lap"] = fastest,
                ["fastest_lap_user_id"] = fastestUser,
                ["disqualification_damage"] = t.damage_per_hit.disqualification,
                ["my_performance"] = new JObject
                {
                    ["my_position"] = mine?.position ?? 0,
                    ["total_players"] = m.entries.Count,
                    ["best_lap_time"] = Standings.Seconds(mine?.fastest_lap ?? 0),
                    ["points"] = mine?.points ?? 0,
                    ["completed_laps"] = mine?.laps ?? 0,
                    ["no_of_laps"] = s.MatchLaps(st, m)
                },
                ["teams"] = teams,
                ["solo"] = new JArray(solo)
            });
        }

        private static JObject AttemptResult(State s, Tournament t, Stage st, Match m, Entry e)
        {
            JObject o = PlayerResult(s, t, st, m, e);
            o["attempt"] = new JArray(e.attempts.Select(a => new JObject
            {
                ["status"] = a.status, ["attempted_at"] = a.attempted_at, ["count"] = a.count, ["completed_at"] = a.completed_at
            }));
            o["lap_details"] = new JArray(e.lap_details.Select(l => new JObject
            {
                ["lap_number"] = l.lap_number,
                ["time_ms"] = Standings.Seconds(l.time_ms),
                ["Status"] = l.Status,
                ["checkpoints_passed"] = l.checkpoints_passed,
                ["attempt"] = l.attempt
            }));
            // time trials read fastest_lap here as text
            o["points_meta_data"]["fastest_lap"] = Standings.Seconds(e.fastest_lap);
            return o;
        }

        private static JObject SingleStageSummary(State s, Tournament t, Stage st, Match m, bool timeTrial)
        {
            Track tr = s.MatchTrack(st, m);
            var ordered = m.entries.OrderBy(e => Standings.HasResult(e) ? e.position : int.MaxValue).ToList();
            var (fastest, fastestUser) = Fastest(m.entries);
            var o = new JObject
            {
                ["match_id"] = m.id,
                ["mode"] = t.format_type,
                ["skill"] = tr?.difficulty,
                ["laps"] = s.MatchLaps(st, m),
                ["fastest_lap"] = fastest,
                ["fastest_lap_user_id"] = fastestUser,
                ["disqualification_damage"] = t.damage_per_hit.disqualification,
                ["teams"] = new JArray(),
                ["solo"] = new JArray(ordered.Select(e => AttemptResult(s, t, st, m, e)))
            };
            if (timeTrial)
            {
                o["track"] = new JObject { ["track_id"] = tr?.id, ["name"] = tr?.name };
                o["no_of_attempts"] = m.no_of_attempts;
                o["unlimited_attempts"] = m.unlimited_attempts;
            }
            else
            {
                o["track_id"] = tr?.id;
                o["track_name"] = tr?.name;
            }
            return o;
        }

        private static Reply TimeTrialSummary(Call c)
        {
            var (t, st, m, error) = MatchOf(c);
            if (error != null) return error;
            if (m.entries.Count == 0) return Reply.NoData("No participants");
            return Reply.Ok(SingleStageSummary(c.S, t, st, m, true));
        }

        private static Reply WindowSummary(Call c)
        {
            var (t, st, m, error) = MatchOf(c);
            if (error != null) return error;
            if (!m.entries.Any(Standings.HasResult)) return Reply.NoData("No results yet");
            return Reply.Ok(SingleStageSummary(c.S, t, st, m, false));
        }

        // ------------------------------------------------------------------ stages and squads

        private static Reply Stages(Call c)
        {
            Tournament t = c.S.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            return Reply.Ok(TournamentRoutes.StageList(c.S, t));
        }

        private static JObject SquadTeam(State s, Team tm) => new JObject
        {
            ["id"] = tm.id,
            ["name"] = tm.name,
            ["state"] = s.StateName(tm.state_id),
            ["country"] = s.CountryName(tm.country_id),
            ["abbreviation"] = s.CountryAbbreviation(tm.country_id),
            ["logo_image"] = tm.logo_image
        };

        private static JObject SquadPlayer(State s, Player p) => new JObject
        {
            ["id"] = p.id,
            ["name"] = p.player_name,
            ["avatar_url"] = p.avatar_url,
            ["state"] = s.StateName(p.state_id),
            ["country"] = s.CountryName(p.country_id),
            ["abbreviation"] = s.CountryAbbreviation(p.country_id)
        };

        private static (JArray teams, JArray players) SquadOf(State s, Tournament t, IEnumerable<Entry> entries)
        {
            var players = entries.Select(e => s.AnyPlayer(e.player_id)).Where(p => p != null).Distinct().ToList();
            var teams = t.format_type == "team"
                ? players.Select(p => s.Team(p.team_id)).Where(x => x != null).Distinct().ToList()
                : new List<Team>();
            return (new JArray(teams.Select(x => SquadTeam(s, x))), new JArray(players.Select(p => SquadPlayer(s, p))));
        }

        private static Reply Squads(Call c)
        {
            State s = c.S;
            var (t, st) = s.FindStage(c.Str("stage_id"));
            if (st == null) return Reply.NotFound("Stage not found");
            var groups = st.matches.GroupBy(m => m.group_id ?? st.id).Select(g =>
            {
                var (teams, players) = SquadOf(s, t, g.SelectMany(m => m.entries));
                return new JObject
                {
                    ["group_id"] = g.Key,
                    ["group_name"] = g.First().group_name ?? st.name,
                    ["team"] = teams,
                    ["player"] = players
                };
            });
            return Reply.Ok(new JArray(groups));
        }

        private static Reply SquadListing(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            var (_, st) = s.FindStage(c.Str("stage_id"));
            IEnumerable<Entry> entries = st != null
                ? st.matches.SelectMany(m => m.entries)
                : t.registrations.Where(r => r.player_id != null).Select(r => new Entry { player_id = r.player_id, team_id = r.team_id });
            var (teams, players) = SquadOf(s, t, entries);
            return Reply.Ok(new JObject { ["team"] = teams, ["player"] = players });
        }

        private static Reply TeamPlayerSquad(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            Team tm = s.Team(c.Str("team_id"));
            if (t == null || tm == null) return Reply.NotFound("Team or tournament not found");
            var inTournament = Standings.Of(t).SelectMany(x => x.m.entries).Select(e => e.player_id).ToHashSet();
            var members = s.Members(tm).ToList();
            var active = members.Where(p => inTournament.Contains(p.id)).ToList();
            if (active.Count == 0) active = members;
            return Reply.Ok(new JArray(new JObject
            {
                ["team_id"] = tm.id,
                ["max_drivers_per_team"] = t.max_drivers_per_team,
                ["min_drivers_per_team"] = t.min_drivers_per_team,
                ["active_players"] = new JArray(active.Select(p =>
                {
                    JObject o = SquadPlayer(s, p);
                    o["role"] = p.team_role ?? "member";
                    return o;
                })),
                ["substitute_players"] = new JArray(members.Except(active).Select(p => new JObject()))
            }));
        }

        // ------------------------------------------------------------------ final results and breakdowns

        private static Reply FinalResults(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            bool team = c.Str("type") == "team";
            List<Row> rows = (team ? Standings.TeamTable(s, Standings.Of(t)) : Standings.PlayerTable(s, Standings.Of(t)))
                .Where(r => r.matches > 0).ToList();
            var (start, length, next) = View.Page(rows.Count, c.Int("start_index"), c.Int("length"));

            var entries = Standings.Of(t).SelectMany(x => x.m.entries.Select(e => (x.m, e))).Where(x => x.e.fastest_lap > 0).ToList();
            var bestLaps = entries.OrderBy(x => x.e.fastest_lap).ToList();
            var lastMatch = Standings.Of(t).Where(x => x.m.entries.Any(Standings.HasResult))
                .OrderByDescending(x => State.ParseTime(x.m.start_at)).Select(x => x.m).FirstOrDefault();
            Entry lastBest = lastMatch?.entries.Where(e => e.fastest_lap > 0).OrderBy(e => e.fastest_lap).FirstOrDefault();
            string Name(string id) => s.AnyPlayer(id)?.player_name;

            return Reply.Top(new JObject
            {
                ["total_count"] = rows.Count,
                ["start_index"] = start,
                ["limit"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(rows.Skip(start).Take(length).Select(r =>
                {
                    Player p = team ? null : s.AnyPlayer(r.id);
                    Team tm = team ? s.Team(r.id) : s.Team(p?.team_id);
                    return new JObject
                    {
                        ["rank"] = r.rank,
                        ["team_id"] = tm?.id,
                        ["team_name"] = tm?.name,
                        ["team_logo"] = tm?.logo_image,
                        ["user_id"] = p?.id,
                        ["player_name"] = team ? tm?.name : p?.player_name,
                        ["player_display_id"] = p?.display_id,
                        ["avatar_url"] = team ? tm?.logo_image : p?.avatar_url,
                        ["state"] = s.StateName(team ? tm?.state_id : p?.state_id),
                        ["country"] = s.CountryName(team ? tm?.country_id : p?.country_id),
                        ["total_matches"] = r.matches,
                        ["clean_races"] = r.clean_races,
                        ["podium_gold"] = r.gold,
                        ["podium_silver"] = r.silver,
                        ["podium_bronze"] = r.bronze,
                        ["wins"] = r.wins,
                        ["points"] = r.points,
                        ["best_lap"] = Standings.Seconds(r.best_lap)
                    };
                })),
                ["tournament_data"] = new JObject
                {
                    ["id"] = t.id,
                    ["name"] = t.name,
                    ["organizer_id"] = t.organizer_id,
                    ["season"] = t.season,
                    ["short_description"] = t.short_description,
                    ["region"] = t.region,
                    ["timezone"] = t.timezone,
                    ["visibility"] = t.visibility,
                    ["banner_image"] = t.banner_image,
                    ["start_datetime"] = t.start_datetime,
                    ["end_datetime"] = t.end_datetime,
                    ["format_type"] = t.format_type,
                    ["max_drivers_per_team"] = t.max_drivers_per_team,
                    ["status"] = t.status,
                    ["total_price"] = t.total_prize,
                    ["mode"] = t.mode
                },
                ["total_tournaments"] = s.Data.tournaments.Count,
                ["total_unique_winners"] = HomeRoutes.CompletedWithWinners(s).SelectMany(x => Standings.Winners(s, x)).Select(w => w.row.id).Distinct().Count(),
                ["tournament_participants"] = s.RegisteredCount(t),
                ["fastest_lap"] = bestLaps.Count == 0 ? null : new JObject
                {
                    ["player_name"] = Name(bestLaps[0].e.player_id), ["fastest_lap"] = Standings.Seconds(bestLaps[0].e.fastest_lap)
                },
                ["overall_best_lap"] = new JArray(bestLaps.Take(3).Select(x => new JObject
                {
                    ["player_name"] = Name(x.e.player_id), ["lap_time"] = Standings.Seconds(x.e.fastest_lap)
                })),
                ["races_completed"] = Standings.Of(t).Count(x => x.m.entries.Any(Standings.HasResult)),
                ["total_matches"] = Standings.Of(t).Count(),
                ["current_lap"] = lastBest == null ? null : new JObject
                {
                    ["match_id"] = lastMatch.id,
                    ["fastest_lap"] = Standings.Seconds(lastBest.fastest_lap),
                    ["player_name"] = Name(lastBest.player_id),
                    ["user_id"] = lastBest.player_id
                },
                ["top_qualifier"] = rows.Count == 0 ? null : new JObject
                {
                    ["player_name"] = team ? s.Team(rows[0].id)?.name : Name(rows[0].id),
                    ["lap_time"] = Standings.Seconds(rows[0].best_lap)
                }
            });
        }

        private static JObject BreakdownPlayer(State s, Entry e)
        {
            Player p = s.AnyPlayer(e.player_id);
            Team tm = s.Team(e.team_id ?? p?.team_id);
            bool has = Standings.HasResult(e);
            return new JObject
            {
                ["user_id"] = e.player_id,
                ["player_name"] = p?.player_name,
                ["avatar_url"] = p?.avatar_url,
                ["player_display_id"] = p?.display_id,
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["rank"] = has ? e.position : (int?)null,
                ["position"] = has ? e.position : (int?)null,
                ["points"] = has ? e.position_points : (int?)null,
                // the breakdown shows it as bonus points ("+1")
                ["fastest_lap"] = e.best_lap_bonus > 0 ? e.best_lap_bonus : (int?)null,
                ["finish_time"] = e.finish_time,
                ["total_time"] = Standings.SecondsFromMs(e.total_time_ms),
                ["status"] = has ? e.status : e.game_play_status,
                ["penalty_percentage"] = e.damage_percentage,
                ["penalty_points"] = e.penalty_points,
                ["total_points"] = has ? e.points : (int?)null,
                ["clean_race"] = e.clean_race
            };
        }

        private static JObject IntDict(Dictionary<string, int> d)
        {
            var o = new JObject();
            foreach (var kv in d) o[kv.Key] = kv.Value;
            return o;
        }

        private static Reply PointsBreakdown(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            string teamId = c.Str("team_id") ?? p.team_id;
            bool team = t.format_type == "team" && !string.IsNullOrEmpty(teamId);
            Team tm = team ? s.Team(teamId) : null;
            bool Mine(Entry e) => team ? (e.team_id ?? s.AnyPlayer(e.player_id)?.team_id) == teamId : e.player_id == p.id;

            var stages = new JArray(t.stages.OrderBy(x => x.order).Select(st => new JObject
            {
                ["stage_id"] = st.id,
                ["stage_name"] = st.name,
                ["stage_type"] = st.type,
                ["stage_order"] = st.order,
                ["groups"] = new JArray(new JObject
                {
                    ["subject_id"] = team ? tm?.id : p.id,
                    ["subject_type"] = team ? "team" : "player",
                    ["subject_name"] = team ? tm?.name : p.player_name,
                    ["rounds"] = new JArray(st.matches.SelectMany(m => m.entries.Where(Mine).Select(e => new JObject
                    {
                        ["match_id"] = m.id,
                        ["round"] = m.round,
                        ["player"] = BreakdownPlayer(s, e)
                    })))
                })
            }));
            int total = Standings.Of(t).SelectMany(x => x.m.entries).Where(Mine).Sum(e => e.points);
            var next = s.LiveMatchesOf(p).FirstOrDefault(x => x.t.id == t.id);

            return Reply.Ok(new JObject
            {
                ["tournament_id"] = t.id,
                ["tournament_name"] = t.name,
                ["is_participant"] = s.RegistrationOf(t, p) != null || Standings.Of(t).Any(x => x.m.entries.Any(Mine)),
                ["format"] = t.format_type,
                ["total_points"] = total,
                ["base_points_json"] = IntDict(t.base_points),
                ["penalty"] = IntDict(t.penalty_points),
                ["fastest_lap_bonus"] = t.fastest_lap_bonus,
                ["clean_race_bonus"] = t.clean_race_bonus,
                ["damage_per_hit"] = JObject.FromObject(t.damage_per_hit),
                ["more_than_hundred_disqualify"] = t.more_than_hundred_disqualify ? 1 : 0,
                ["tie_break_order_json"] = new JArray(t.tie_break_order),
                ["check_in_rules"] = new JArray(t.check_in_rules),
                ["stages"] = stages,
                ["match"] = next.m == null ? null : View.LiveMatch(s, next.t, next.s, next.m, next.e)
            });
        }

        /// <summary>Groups of a stage: its matches by group_id, or the whole stage as one group.</summary>
        private static IEnumerable<(string id, string name, List<Match> matches)> Groups(Stage st) =>
            st.matches.GroupBy(m => m.group_id ?? st.id)
                .Select(g => (g.Key, g.First().group_name ?? st.name, g.ToList()));

        private static Reply RoundSummary(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            var (ts, st) = s.FindStage(c.Str("stage_id"));
            t ??= ts;
            if (t == null || st == null || ts != t) return Reply.NotFound("Stage not found");
            if (!st.matches.Any(m => m.entries.Any(Standings.HasResult))) return Reply.NoData("No results for this stage yet");
            string userId = c.Str("user_id");
            Track tr = s.Track(st.track_id);
            bool team = t.format_type == "team";

            var subjects = new JArray();
            foreach (var (gid, gname, matches) in Groups(st))
            {
                var pairs = matches.Select(m => (t, m)).ToList();
                List<Row> rows = (team ? Standings.TeamTable(s, pairs) : Standings.PlayerTable(s, pairs)).ToList();
                int cut = st.qualifiers > 0 ? st.qualifiers : Math.Max(1, rows.Count / 2);
                subjects.Add(new JObject
                {
                    ["subject_id"] = gid,
                    ["subject_name"] = gname,
                    ["qualifiers"] = new JArray(rows.Select(r => Qualifier(s, t, matches, r, team, r.rank <= cut && r.matches > 0)))
                });
            }

            var stageEntries = st.matches.SelectMany(m => m.entries).ToList();
            List<Row> stageRows = Standings.PlayerTable(s, Standings.Of(t, st));
            Row mine = stageRows.FirstOrDefault(r => r.id == userId);
            var myEntries = stageEntries.Where(e => e.player_id == userId).ToList();
            double fastest = stageEntries.Where(e => e.fastest_lap > 0).Select(e => e.fastest_lap).DefaultIfEmpty(0).Min();

            return Reply.Ok(new JObject
            {
                ["tournament_id"] = t.id,
                ["tournament_name"] = t.name,
                ["format"] = t.format_type,
                ["first_prize"] = t.first_prize,
                ["total_prize"] = t.total_prize,
                ["banner_image"] = t.banner_image,
                ["short_description"] = t.short_description,
                ["my_performance"] = new JObject
                {
                    ["my_position"] = mine != null && mine.matches > 0 ? mine.rank : (int?)null,
                    ["total_players"] = stageRows.Count,
                    ["best_lap_time"] = Standings.Seconds(mine?.best_lap ?? 0),
                    ["completed_laps"] = mine?.laps ?? 0
                },
                ["points_breakdown"] = new JObject
                {
                    ["finish_points"] = myEntries.Sum(e => e.position_points),
                    ["fastest_lap_points"] = myEntries.Sum(e => e.best_lap_bonus),
                    ["clean_race_points"] = myEntries.Sum(e => e.clean_race_bonus),
                    ["penalty_points"] = myEntries.Sum(e => e.penalty_points),
                    ["overall_points"] = myEntries.Sum(e => e.points)
                },
                ["stages"] = new JArray(new JObject
                {
                    ["stage_id"] = st.id,
                    ["stage_name"] = st.name,
                    ["stage_type"] = st.type,
                    ["stage_order"] = st.order,
                    ["track_name"] = tr?.name,
                    ["track_description"] = tr?.description,
                    ["no_of_laps"] = st.no_of_laps,
                    ["fastest_lap"] = Standings.Seconds(fastest),
                    ["subjects"] = subjects
                })
            });
        }

        private static JObject QualifierParticipant(State s, Player p, int points, double fastest)
        {
            Car car = s.SelectedCar(p);
            return new JObject
            {
                ["user_id"] = p.id,
                ["player_name"] = p.player_name,
                ["avatar_url"] = p.avatar_url,
                ["nick_name"] = p.nick_name,
                ["player_display_id"] = p.display_id,
                ["car_details"] = car == null ? null : new JObject
                {
                    ["id"] = car.id, ["name"] = car.name, ["thumbnail"] = car.thumbnail, ["model_code"] = car.model_code, ["year"] = car.year,
                    ["prefab_url"] = View.PlatformUrl(State.CarCoreUrl(car))
                },
                ["points"] = points,
                ["fastest_lap"] = Standings.Seconds(fastest)
            };
        }

        private static JObject Qualifier(State s, Tournament t, List<Match> matches, Row r, bool team, bool qualifies)
        {
            JObject o;
            if (team)
            {
                Team tm = s.Team(r.id);
                var members = matches.SelectMany(m => m.entries)
                    .Where(e => (e.team_id ?? s.AnyPlayer(e.player_id)?.team_id) == r.id)
                    .GroupBy(e => e.player_id)
                    .Select(g => (p: s.AnyPlayer(g.Key), pts: g.Sum(e => e.points),
                        best: g.Where(e => e.fastest_lap > 0).Select(e => e.fastest_lap).DefaultIfEmpty(0).Min()))
                    .Where(x => x.p != null);
                o = new JObject
                {
                    ["user_id"] = null,
                    ["player_name"] = tm?.name,
                    ["avatar_url"] = tm?.logo_image,
                    ["team_id"] = tm?.id,
                    ["team_name"] = tm?.name,
                    ["team_logo"] = tm?.logo_image,
                    ["team_code"] = tm?.tag,
                    ["team_tag"] = tm?.tag,
                    ["participants"] = new JArray(members.Select(x => QualifierParticipant(s, x.p, x.pts, x.best)))
                };
            }
            else
            {
                Player p = s.AnyPlayer(r.id);
                Team tm = s.Team(p?.team_id);
                o = QualifierParticipant(s, p, r.points, r.best_lap);
                o.Remove("points");
                o.Remove("fastest_lap");
                o["team_id"] = tm?.id;
                o["team_name"] = tm?.name;
                o["team_logo"] = tm?.logo_image;
                o["team_code"] = tm?.tag;
                o["team_tag"] = tm?.tag;
                o["participants"] = new JArray();
            }
            o["score"] = r.points;
            o["stage_stats"] = new JObject { ["wins"] = r.wins, ["total_matches"] = r.matches, ["fastest_lap"] = Standings.Seconds(r.best_lap) };
            o["is_qualifier"] = qualifies;
            o["rank"] = r.rank;
            return o;
        }

        private static Reply Winners(Call c)
        {
            State s = c.S;
            Tournament t = s.Tournament(c.Str("tournament_id"));
            if (t == null) return Reply.NotFound("Tournament not found");
            var winners = Standings.Winners(s, t);
            if (winners.Count == 0) return Reply.NoData("Winners are not out yet");
            Match final = t.stages.OrderBy(x => x.order).LastOrDefault()?.matches.LastOrDefault();
            bool team = t.format_type == "team";
            return Reply.Ok(new JArray(winners.Select(w =>
            {
                Team tm = team ? s.Team(w.row.id) : s.Team(s.AnyPlayer(w.row.id)?.team_id);
                IEnumerable<Player> users = team && tm != null ? s.Members(tm) : new[] { s.AnyPlayer(w.row.id) };
                return new JObject
                {
                    ["id"] = t.id + "-" + w.row.rank,
                    ["tid"] = t.id,
                    ["tname"] = t.name,
                    ["mid"] = final?.id,
                    ["mname"] = final?.group_name ?? t.stages.OrderBy(x => x.order).LastOrDefault()?.name,
                    ["is_published"] = true,
                    ["is_team"] = team,
                    ["udata"] = new JArray(users.Where(u => u != null).Select(u =>
                    {
                        Row ur = Standings.PlayerRow(s, u.id, Standings.Of(t));
                        return new JObject
                        {
                            ["uid"] = u.id, ["uname"] = u.player_name, ["uavatar"] = u.avatar_url,
                            ["ugold"] = ur.gold, ["usilver"] = ur.silver, ["ubronze"] = ur.bronze
                        };
                    })),
                    ["tmid"] = tm?.id,
                    ["tmname"] = tm?.name,
                    ["tmlogo"] = tm?.logo_image,
                    ["title"] = w.prize.title,
                    ["prize"] = w.prize.prize,
                    ["description"] = $"{w.prize.title} with {w.row.points} points"
                };
            })));
        }

        // ------------------------------------------------------------------ live standings

        private static JObject LivePlayer(State s, Stage st, Match m, Entry e, Row stageRow)
        {
            Player p = s.AnyPlayer(e.player_id);
            Team tm = s.Team(e.team_id ?? p?.team_id);
            int rounds = st.matches.Count(x => x.entries.Any(y => y.player_id == e.player_id));
            int played = st.matches.Count(x => x.entries.Any(y => y.player_id == e.player_id && Standings.HasResult(y)));
            return new JObject
            {
                ["user_id"] = e.player_id,
                ["player_name"] = p?.player_name,
                ["player_display_id"] = p?.display_id,
                ["avatar_url"] = p?.avatar_url,
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["points"] = e.points,
                ["rank"] = Standings.HasResult(e) ? e.position : (int?)null,
                ["total_time"] = e.total_time_ms > 0 ? (int?)e.total_time_ms : null,
                ["fastest_lap"] = Standings.Seconds(e.fastest_lap),
                ["damage_percentage"] = e.damage_percentage,
                ["checkpoints_passed"] = e.checkpoints_passed,
                ["total_rounds"] = rounds,
                ["completed_rounds"] = played,
                ["total_attempts"] = m.unlimited_attempts ? (int?)null : m.no_of_attempts,
                ["completed_attempts"] = CompletedAttempts(e),
                ["completed_matches"] = stageRow?.matches ?? 0,
                ["total_matches"] = rounds,
                ["penalties"] = e.penalties,
                ["meta"] = new JObject
                {
                    ["clean_race"] = e.clean_race,
                    ["points"] = e.position_points,
                    ["penalty_percentage"] = e.damage_percentage,
                    ["penalty_points"] = e.penalty_points,
                    ["total_points"] = e.points,
                    ["fastest_lap"] = Standings.Seconds(e.fastest_lap),
                    ["damage_percentage"] = e.damage_percentage
                },
                ["lap_details"] = new JArray(e.lap_details.Select(l => new JObject
                {
                    ["lap_number"] = l.lap_number, ["time_ms"] = l.time_ms, ["Status"] = l.Status, ["checkpoints_passed"] = l.checkpoints_passed
                }))
            };
        }

        private static Reply RoundWiseStandings(Call c)
        {
            State s = c.S;
            var (t, st) = s.FindStage(c.Str("stage_id"));
            if (st == null) return Reply.NotFound("Stage not found");
            List<Row> table = Standings.PlayerTable(s, Standings.Of(t, st));
            return Reply.Ok(new JObject
            {
                ["stage_id"] = st.id,
                ["stage_type"] = st.type,
                ["rounds"] = new JArray(st.matches.GroupBy(m => m.round).OrderBy(g => g.Key).Select(g => new JObject
                {
                    ["round"] = g.Key,
                    ["matches"] = new JArray(g.Select(m => new JObject
                    {
                        ["match_id"] = m.id,
                        ["subject_id"] = m.group_id ?? st.id,
                        ["subject_name"] = m.group_name ?? st.name,
                        ["status"] = s.MatchStatus(m),
                        ["players"] = new JArray(m.entries.OrderBy(e => Standings.HasResult(e) ? e.position : int.MaxValue)
                            .Select(e => LivePlayer(s, st, m, e, table.FirstOrDefault(r => r.id == e.player_id))))
                    }))
                }))
            });
        }

        private static Reply StageWiseStandings(Call c)
        {
            State s = c.S;
            var (t, st) = s.FindStage(c.Str("stage_id"));
            if (st == null) return Reply.NotFound("Stage not found");
            var groups = Groups(st).Select(g =>
            {
                List<Row> rows = Standings.PlayerTable(s, g.matches.Select(m => (t, m)));
                return new JObject
                {
                    ["subject_id"] = g.id,
                    ["subject_type"] = "group",
                    ["subject_name"] = g.name,
                    ["players"] = new JArray(rows.Select(r =>
                    {
                        Player p = s.AnyPlayer(r.id);
                        Team tm = s.Team(p?.team_id);
                        int total = g.matches.Count(m => m.entries.Any(e => e.player_id == r.id));
                        int attempts = g.matches.SelectMany(m => m.entries).Where(e => e.player_id == r.id).Sum(CompletedAttempts);
                        Match first = g.matches.FirstOrDefault();
                        return new JObject
                        {
                            ["user_id"] = r.id,
                            ["player_name"] = p?.player_name,
                            ["player_display_id"] = p?.display_id,
                            ["avatar_url"] = p?.avatar_url,
                            ["team_id"] = tm?.id,
                            ["team_name"] = tm?.name,
                            ["team_logo"] = tm?.logo_image,
                            ["matches"] = r.matches,
                            ["total_points"] = r.points,
                            ["best_lap_time"] = r.best_lap > 0 ? r.best_lap : (double?)null,
                            ["total_time"] = r.total_time_ms > 0 ? r.total_time_ms : (long?)null,
                            ["rank"] = r.matches > 0 ? r.rank : (int?)null,
                            ["total_rounds"] = total,
                            ["completed_rounds"] = r.matches,
                            ["total_attempts"] = first == null || first.unlimited_attempts ? (int?)null : first.no_of_attempts * total,
                            ["completed_attempts"] = attempts,
                            ["completed_matches"] = r.matches,
                            ["total_matches"] = total
                        };
                    }))
                };
            });
            return Reply.Ok(new JObject
            {
                ["stage_id"] = st.id,
                ["stage_name"] = st.name,
                ["stage_type"] = st.type,
                ["groups"] = new JArray(groups)
            });
        }
    }
}
