// Stand-in for the game's REST server: positions, points and tables, worked out from what the players
// posted. A match is ordered by laps done (more first), then total time (less first); points come from
// the tournament's base points by position plus its fastest-lap and clean-race bonuses.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace GameServer
{
    public sealed class Row
    {
        public string id;          // player or team id
        public int points;
        public int matches;
        public int wins;
        public int gold, silver, bronze;
        public int clean_races;
        public int penalties;
        public double best_lap;    // seconds, 0 when none
        public long total_time_ms;
        public int laps;
        public int rank;
        public HashSet<string> tournaments = new HashSet<string>();
    }

    public static class Standings
    {
        public static bool HasResult(Entry e) => e.match_end || !string.IsNullOrEmpty(e.status);

        private static int StatusOrder(Entry e) => e.status == "disqualified" ? 2 : e.status == "incompleted" ? 1 : 0;

        /// <summary>Sets position and points of every entry that has a result.</summary>
        public static void Rank(Tournament t, Match m)
        {
            List<Entry> done = m.entries.Where(HasResult)
                .OrderBy(StatusOrder)
                .ThenByDescending(e => e.laps)
                .ThenBy(e => e.total_time_ms > 0 ? e.total_time_ms : long.MaxValue)
                .ThenByDescending(e => e.checkpoints_passed)
                .ToList();

            double fastest = done.Where(e => e.status == "completed" && e.fastest_lap > 0)
                .Select(e => e.fastest_lap).DefaultIfEmpty(0).Min();

            for (int i = 0; i < done.Count; i++)
            {
                Entry e = done[i];
                e.position = i + 1;
                bool scores = e.status == "completed"
                    || (e.status == "incompleted" && t.dnf_handling != "no_points");
                e.position_points = scores && t.base_points.TryGetValue(e.position.ToString(CultureInfo.InvariantCulture), out int pts) ? pts : 0;
                e.best_lap_bonus = e.status == "completed" && fastest > 0 && e.fastest_lap == fastest ? t.fastest_lap_bonus : 0;
                e.clean_race_bonus = e.status == "completed" && e.clean_race == 1 ? t.clean_race_bonus : 0;
                e.points = Math.Max(0, e.position_points + e.best_lap_bonus + e.clean_race_bonus - e.penalty_points);
            }
            foreach (Entry e in m.entries.Where(x => !HasResult(x)))
            {
                e.position = 0;
                e.points = 0;
            }
        }

        public static string Seconds(double seconds) =>
            seconds > 0 ? seconds.ToString("0.000", CultureInfo.InvariantCulture) : "";

        public static string SecondsFromMs(long ms) => ms > 0 ? Seconds(ms / 1000.0) : "";

        private static void Add(Row r, Tournament t, Entry e)
        {
            if (!HasResult(e)) return;
            r.points += e.points;
            r.matches++;
            r.tournaments.Add(t.id);
            if (e.position == 1 && e.status == "completed") r.wins++;
            if (e.status == "completed")
            {
                if (e.position == 1) r.gold++;
                else if (e.position == 2) r.silver++;
                else if (e.position == 3) r.bronze++;
            }
            if (e.clean_race == 1 && e.status == "completed") r.clean_races++;
            r.penalties += e.penalties;
            if (e.fastest_lap > 0 && (r.best_lap == 0 || e.fastest_lap < r.best_lap)) r.best_lap = e.fastest_lap;
            r.total_time_ms += e.total_time_ms;
            r.laps += e.laps;
        }

        private static List<Row> Sort(IEnumerable<Row> rows)
        {
            List<Row> list = rows
                .OrderByDescending(r => r.points)
                .ThenByDescending(r => r.wins)
                .ThenBy(r => r.best_lap > 0 ? r.best_lap : double.MaxValue)
                .ToList();
            for (int i = 0; i < list.Count; i++) list[i].rank = i + 1;
            return list;
        }

        /// <summary>Players of a set of matches, with their summed results; players without results are listed last.</summary>
        public static List<Row> PlayerTable(State s, IEnumerable<(Tournament t, Match m)> matches)
        {
            var rows = new Dictionary<string, Row>();
            foreach (var (t, m) in matches)
                foreach (Entry e in m.entries)
                {
                    if (!rows.TryGetValue(e.player_id, out Row r)) rows[e.player_id] = r = new Row { id = e.player_id };
                    Add(r, t, e);
                }
            return Sort(rows.Values.Where(r => s.AnyPlayer(r.id) != null));
        }

        public static List<Row> TeamTable(State s, IEnumerable<(Tournament t, Match m)> matches)
        {
            var rows = new Dictionary<string, Row>();
            foreach (var (t, m) in matches)
                foreach (Entry e in m.entries)
                {
                    string teamId = !string.IsNullOrEmpty(e.team_id) ? e.team_id : s.AnyPlayer(e.player_id)?.team_id;
                    if (string.IsNullOrEmpty(teamId)) continue;
                    if (!rows.TryGetValue(teamId, out Row r)) rows[teamId] = r = new Row { id = teamId };
                    Add(r, t, e);
                }
            return Sort(rows.Values.Where(r => s.Team(r.id) != null));
        }

        public static IEnumerable<(Tournament t, Match m)> Of(Tournament t) =>
            t.stages.SelectMany(st => st.matches.Select(m => (t, m)));

        public static IEnumerable<(Tournament t, Match m)> Of(Tournament t, Stage st) =>
            st.matches.Select(m => (t, m));

        /// <summary>Every match of every tournament, optionally only those that ended after a time.</summary>
        public static IEnumerable<(Tournament t, Match m)> All(State s, DateTime since) =>
            s.AllMatches().Where(x => since == DateTime.MinValue || State.ParseTime(x.m.end_at) >= since)
                .Select(x => (x.t, x.m));

        public static Row PlayerRow(State s, string playerId, IEnumerable<(Tournament t, Match m)> matches) =>
            PlayerTable(s, matches).FirstOrDefault(r => r.id == playerId) ?? new Row { id = playerId };

        /// <summary>Winners of a finished tournament: the first rows of its table, one per prize.</summary>
        public static List<(Row row, Prize prize)> Winners(State s, Tournament t)
        {
            if (!s.IsCompleted(t)) return new List<(Row, Prize)>();
            List<Row> table = t.format_type == "team" ? TeamTable(s, Of(t)) : PlayerTable(s, Of(t));
            table = table.Where(r => r.matches > 0).ToList();
            var list = new List<(Row, Prize)>();
            for (int i = 0; i < Math.Min(table.Count, Math.Max(1, t.prizes.Count)); i++)
                list.Add((table[i], i < t.prizes.Count ? t.prizes[i] : new Prize { title = "Winner", prize = t.first_prize }));
            return list;
        }
    }
}
