// Stand-in for the game's REST server: team profile and its tabs (last wins, members, top players,
// top winnings), worked out from the team members' match results.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class TeamRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "POST", "v1/team/get-team-info", TeamInfo);
            Wire.Map(app, s, "POST", "v2/team/list-last-wins", LastWins);
            Wire.Map(app, s, "POST", "v2/team/get-team-player-info", Members);
            Wire.Map(app, s, "POST", "v2/team/get-team-top-players", TopPlayers);
            Wire.Map(app, s, "POST", "v2/team/list-top-winnings", TopWinnings);
        }

        private static bool OfTeam(State s, Entry e, Team tm) =>
            (e.team_id ?? s.AnyPlayer(e.player_id)?.team_id) == tm.id;

        private static IEnumerable<(Tournament t, Stage st, Match m, Entry e)> TeamEntries(State s, Team tm) =>
            s.AllMatches().SelectMany(x => x.m.entries.Where(e => OfTeam(s, e, tm) && Standings.HasResult(e)).Select(e => (x.t, x.s, x.m, e)));

        private static JArray LastWinList(State s, Team tm) =>
            new JArray(TeamEntries(s, tm)
                .GroupBy(x => (x.t, x.st))
                .Select(g => (g.Key.t, g.Key.st, best: g.OrderBy(x => x.e.position).First().e,
                    lap: g.Where(x => x.e.fastest_lap > 0).Select(x => x.e.fastest_lap).DefaultIfEmpty(0).Min()))
                .OrderByDescending(x => State.ParseTime(x.t.end_datetime))
                .Select(x => new JObject
                {
                    ["tournament_id"] = x.t.id,
                    ["tournament_name"] = x.t.name,
                    ["stage_id"] = x.st.id,
                    ["stage_name"] = x.st.name,
                    ["best_lap"] = Standings.Seconds(x.lap),
                    ["result_position"] = x.best.position,
                    ["is_win"] = x.best.position == 1 && x.best.status == "completed",
                    ["tournament_logo"] = x.t.tournament_logo,
                    ["format_type"] = x.t.format_type,
                    ["banner_image"] = x.t.banner_image,
                    ["start_datetime"] = x.t.start_datetime,
                    ["end_datetime"] = x.t.end_datetime
                }));

        private static JArray TopPlayerList(State s, Team tm) =>
            new JArray(TeamEntries(s, tm).Where(x => x.e.fastest_lap > 0)
                .GroupBy(x => x.e.player_id)
                .Select(g => g.OrderBy(x => x.e.fastest_lap).First())
                .OrderBy(x => x.e.fastest_lap)
                .Select(x =>
                {
                    Player p = s.AnyPlayer(x.e.player_id);
                    return new JObject
                    {
                        ["player_id"] = p?.id,
                        ["player_name"] = p?.player_name,
                        ["avatar_url"] = p?.avatar_url,
                        ["fastest_lap"] = Standings.Seconds(x.e.fastest_lap),
                        ["match_id"] = x.m.id,
                        ["stage_id"] = x.st.id,
                        ["stage_name"] = x.st.name,
                        ["tournament_id"] = x.t.id,
                        ["tournament_name"] = x.t.name,
                        ["tournament_logo"] = x.t.tournament_logo,
                        ["format_type"] = x.t.format_type
                    };
                }));

        private static JArray TopWinningList(State s, Team tm) =>
            new JArray(TeamEntries(s, tm).Select(x => x.t).Distinct()
                .Select(t => (t, row: Standings.TeamTable(s, Standings.Of(t)).FirstOrDefault(r => r.id == tm.id)))
                .Where(x => x.row != null)
                .OrderByDescending(x => x.row.wins).ThenByDescending(x => x.row.points)
                .Select(x => new JObject
                {
                    ["tournament_id"] = x.t.id,
                    ["tournament_name"] = x.t.name,
                    ["wins"] = x.row.wins,
                    ["no_of_gold"] = x.row.gold,
                    ["no_of_silver"] = x.row.silver,
                    ["no_of_bronze"] = x.row.bronze,
                    ["tournament_logo"] = x.t.tournament_logo,
                    ["format_type"] = x.t.format_type,
                    ["banner_image"] = x.t.banner_image,
                    ["start_datetime"] = x.t.start_datetime,
                    ["end_datetime"] = x.t.end_datetime
                }));

        private static JObject Member(State s, Player p) => new JObject
        {
            ["user_id"] = p.id,
            ["avatar_url"] = p.avatar_url,
            ["player_name"] = p.player_name,
            ["player_display_id"] = p.display_id,
            ["country"] = s.CountryName(p.country_id),
            ["state"] = s.StateName(p.state_id),
            ["role"] = p.team_role ?? "member",
            ["abbreviation"] = s.CountryAbbreviation(p.country_id)
        };

        private static Reply TeamInfo(Call c)
        {
            State s = c.S;
            Team tm = s.Team(c.Str("team_id"));
            if (tm == null) return Reply.NotFound("Team not found");
            List<Row> board = Standings.TeamTable(s, Standings.All(s, DateTime.MinValue)).Where(r => r.matches > 0).ToList();
            for (int i = 0; i < board.Count; i++) board[i].rank = i + 1;
            Row mine = board.FirstOrDefault(r => r.id == tm.id) ?? new Row { id = tm.id };
            var members = s.Members(tm).ToList();
            return Reply.Ok(new JObject
            {
                ["team"] = new JObject
                {
                    ["id"] = tm.id,
                    ["owner_id"] = tm.owner_id,
                    ["name"] = tm.name,
                    ["tag"] = tm.tag,
                    ["banner_image"] = tm.banner_image,
                    ["logo_image"] = tm.logo_image,
                    ["country"] = s.CountryName(tm.country_id),
                    ["state"] = s.StateName(tm.state_id),
                    ["division"] = tm.division,
                    ["rating"] = tm.rating,
                    ["country_name"] = s.CountryName(tm.country_id),
                    ["abbreviation"] = s.CountryAbbreviation(tm.country_id),
                    ["state_name"] = s.StateName(tm.state_id),
                    ["rank_position"] = mine.matches > 0 ? mine.rank : (int?)null
                },
                ["overall_stats"] = new JObject
                {
                    ["total_tournaments"] = mine.tournaments.Count,
                    ["total_matches"] = mine.matches,
                    ["wins"] = mine.wins,
                    ["podium_gold"] = mine.gold,
                    ["podium_silver"] = mine.silver,
                    ["podium_bronze"] = mine.bronze,
                    ["clean_races"] = mine.clean_races,
                    ["clean_race_percentage"] = mine.matches == 0 ? 0f : (float)Math.Round(100.0 * mine.clean_races / mine.matches, 1)
                },
                ["players"] = new JObject
                {
                    ["total_players"] = members.Count,
                    ["list"] = new JArray(members.Select(p => Member(s, p)))
                },
                ["top_players"] = TopPlayerList(s, tm),
                ["last_wins"] = LastWinList(s, tm),
                ["top_winnings"] = TopWinningList(s, tm)
            });
        }

        private static Reply LastWins(Call c)
        {
            Team tm = c.S.Team(c.Str("team_id"));
            if (tm == null) return Reply.NotFound("Team not found");
            return Reply.Top(new JObject { ["last_wins"] = LastWinList(c.S, tm) });
        }

        private static Reply Members(Call c)
        {
            State s = c.S;
            Team tm = s.Team(c.Str("team_id"));
            if (tm == null) return Reply.NotFound("Team not found");
            var members = s.Members(tm).ToList();
            var (start, length, next) = View.Page(members.Count, c.Int("start_index"), c.Int("length"));
            return Reply.Top(new JObject
            {
                ["total_length"] = members.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(members.Skip(start).Take(length).Select(p => Member(s, p)))
            });
        }

        private static Reply TopPlayers(Call c)
        {
            Team tm = c.S.Team(c.Str("team_id"));
            if (tm == null) return Reply.NotFound("Team not found");
            return Reply.Ok(TopPlayerList(c.S, tm));
        }

        private static Reply TopWinnings(Call c)
        {
            Team tm = c.S.Team(c.Str("team_id"));
            if (tm == null) return Reply.NotFound("Team not found");
            return Reply.Ok(TopWinningList(c.S, tm));
        }
    }
}
