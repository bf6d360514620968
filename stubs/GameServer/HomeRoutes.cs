// Stand-in for the game's REST server: dashboard, news, recent winners, the global leaderboard, the
// profile's result lists, notifications and the organizer list.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class HomeRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "GET", "v21/player/{id}/dashboard", Dashboard);
            Wire.Map(app, s, "POST", "v2/general/update-news-read-status", NewsRead);
            Wire.Map(app, s, "POST", "v2/general/list-news", NewsList);
            Wire.Map(app, s, "POST", "v21/player/news-event/list", NewsEventList);
            Wire.Map(app, s, "GET", "v21/organizer/tournament/latest-winners", LatestWinners);
            Wire.Map(app, s, "POST", "v2/game-play/leaderboard", Leaderboard);
            Wire.Map(app, s, "POST", "v2/player/recent-player-tournaments", RecentTournaments);
            Wire.Map(app, s, "POST", "v21/player/recent-player-matches", RecentMatches);
            Wire.Map(app, s, "POST", "v1/general/notification-listing", Notifications);
            Wire.Map(app, s, "PUT", "v1/general/recipt-notification", ReadNotification);
            Wire.Map(app, s, "POST", "v1/general/delete-notification", DeleteNotifications);
            Wire.Map(app, s, "POST", "v2/general/delete-all-notification", DeleteAllNotifications);
            Wire.Map(app, s, "GET", "v21/organizer/user-organizer/{id}", UserOrganizers);
        }

        // ------------------------------------------------------------------ dashboard

        private static Reply Dashboard(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Route("id"));
            if (p == null) return Reply.UserNotFound();
            Team tm = s.Team(p.team_id);
            Row mine = Standings.PlayerRow(s, p.id, Standings.All(s, DateTime.MinValue));
            var open = s.Data.tournaments.Where(t => !s.IsCompleted(t)).ToList();

            var data = new JObject
            {
                ["tournament_register_count"] = s.Data.tournaments.Count(t => s.RegistrationOf(t, p) != null),
                ["match_count"] = mine.matches,
                ["races_won_count"] = mine.wins,
                ["win_rate"] = mine.matches == 0 ? 0.0 : Math.Round(100.0 * mine.wins / mine.matches, 1),
                ["notification_count"] = VisibleNotifications(s, p, "").Count(n => !n.read_by.Contains(p.id)),
                ["player"] = new JObject
                {
                    ["id"] = p.id,
                    ["email"] = p.email,
                    ["phone"] = p.phone,
                    ["player_name"] = p.player_name,
                    ["status"] = p.status,
                    ["player_display_id"] = p.display_id,
                    ["avatar_url"] = p.avatar_url,
                    ["nick_name"] = p.nick_name,
                    ["country"] = s.CountryName(p.country_id),
                    ["country_code"] = s.CountryAbbreviation(p.country_id),
                    ["state"] = s.StateName(p.state_id),
                    ["player_level"] = p.level
                },
                ["team"] = tm == null ? new JObject() : new JObject
                {
                    ["id"] = tm.id,
                    ["name"] = tm.name,
                    ["tag"] = tm.tag,
                    ["description"] = tm.description,
                    ["rating"] = tm.rating.ToString(),
                    ["banner_image"] = tm.banner_image,
                    ["logo_image"] = tm.logo_image
                },
                ["latest_tournaments"] = new JArray(open.OrderByDescending(t => State.ParseTime(t.created_at)).Take(5)
                    .Select(t => View.TournamentBase(s, t, p))),
                ["upcoming_tournaments"] = new JArray(open.Where(s.IsUpcoming).OrderBy(t => State.ParseTime(t.start_datetime))
                    .Select(t => View.TournamentBase(s, t, p))),
                ["premium_tournaments"] = new JArray(open.Where(t => t.is_premium).Select(t => View.TournamentBase(s, t, p))),
                ["is_college_tournaments"] = new JArray(open.Where(t => t.is_college).Select(t => View.TournamentBase(s, t, p))),
                ["dashboard_banners"] = Banners(s, "dashboard"),
                ["college_partners"] = Banners(s, "college_partner"),
                ["dashboard_landscape_banners"] = Banners(s, "landscape"),
                ["news"] = new JArray(CurrentNews(s).Take(3).Select(n => new JObject
                {
                    ["id"] = n.id,
                    ["title"] = n.title,
                    ["message"] = n.message,
                    ["image"] = n.image,
                    ["news_media"] = new JObject { ["type"] = n.media_type, ["url"] = n.media_url ?? n.image },
                    ["created_at"] = n.created_at,
                    ["type"] = n.type,
                    ["news_html_url"] = n.news_html_url
                })),
                ["recent_tournament_winners"] = new JArray(CompletedWithWinners(s).Take(5).SelectMany(t =>
                    Standings.Winners(s, t).Select(w => DashboardWinner(s, t, w.row, w.prize)))),
                ["live_tournament_matches"] = new JArray(s.LiveMatchesOf(p).Select(x => View.LiveMatch(s, x.t, x.s, x.m, x.e))),
                ["version"] = new JArray(new JObject
                {
                    ["version_number"] = s.Data.settings.app_version,
                    ["app_release_mode"] = s.Data.settings.app_release_mode,
                    ["app_mode"] = s.Data.settings.app_mode,
                    ["platform"] = s.Data.settings.platform
                }),
                ["top_player_of_month"] = TopPlayerOfMonth(s),
                ["track_data"] = new JArray(s.Data.tracks.Select(t => new JObject { ["id"] = t.id, ["name"] = t.name, ["version"] = t.version }))
            };
            return Reply.Ok(data);
        }

        private static JArray Banners(State s, string kind) =>
            new JArray(s.Data.banners.Where(b => b.kind == kind).Select(b => new JObject
            {
                ["id"] = b.id, ["logo_url"] = b.logo_url, ["name"] = b.name, ["tagline"] = b.tagline, ["sponsor_url"] = b.sponsor_url
            }));

        public static IEnumerable<Tournament> CompletedWithWinners(State s) =>
            s.Data.tournaments.Where(s.IsCompleted).OrderByDescending(t => State.ParseTime(t.end_datetime));

        private static JObject DashboardWinner(State s, Tournament t, Row row, Prize prize)
        {
            bool team = t.format_type == "team";
            Player p = team ? null : s.AnyPlayer(row.id);
            Team tm = team ? s.Team(row.id) : s.Team(p?.team_id);
            return new JObject
            {
                ["id"] = t.id + "-" + row.rank,
                ["tournament_name"] = t.name,
                ["player_id"] = p?.id,
                ["player_name"] = p?.player_name,
                ["player_country"] = s.CountryName(p?.country_id),
                ["player_avatar_url"] = p?.avatar_url,
                ["player_state"] = s.StateName(p?.state_id),
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["team_country"] = s.CountryName(tm?.country_id),
                ["team_state"] = s.StateName(tm?.state_id),
                ["team_banner_url"] = tm?.banner_image,
                ["team_logo_url"] = tm?.logo_image,
                ["is_team"] = team,
                ["title"] = prize.title,
                ["prize"] = prize.prize
            };
        }

        private static JObject TopPlayerOfMonth(State s)
        {
            List<Row> rows = Standings.PlayerTable(s, Standings.All(s, s.Now.AddDays(-30))).Where(r => r.matches > 0).ToList();
            if (rows.Count == 0) rows = Standings.PlayerTable(s, Standings.All(s, DateTime.MinValue)).Where(r => r.matches > 0).ToList();
            if (rows.Count == 0) return new JObject();
            JObject o = LeaderboardRow(s, rows[0], false);
            o["rank"] = rows[0].rank.ToString();
            o["win_rate"] = WinRate(rows[0]);
            return o;
        }

        // ------------------------------------------------------------------ news

        private static IEnumerable<News> CurrentNews(State s) =>
            s.Data.news.Where(n => string.IsNullOrEmpty(n.expiry_date) || State.ParseTime(n.expiry_date) > s.Now)
                .OrderByDescending(n => State.ParseTime(n.created_at));

        private static Reply NewsRead(Call c)
        {
            Player p = c.S.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            News n = c.S.Data.news.FirstOrDefault(x => x.id == c.Str("news_id"));
            if (n == null) return Reply.NotFound("News not found");
            if (!n.read_by.Contains(p.id)) n.read_by.Add(p.id);
            return Reply.Ok(new JObject { ["news_id"] = n.id, ["is_read"] = 1 });
        }

        private static List<JObject> NewsItems(Call c)
        {
            string type = c.Str("type");
            string user = c.Str("user_id");
            return CurrentNews(c.S)
                .Where(n => string.IsNullOrEmpty(type) || type == "all" || n.type == type)
                .Select(n => new JObject
                {
                    ["id"] = n.id,
                    ["title"] = n.title,
                    ["message"] = n.message,
                    ["image"] = n.image,
                    ["type"] = n.type,
                    ["expiry_date"] = n.expiry_date,
                    ["target_audience"] = n.target_audience,
                    ["is_read"] = n.read_by.Contains(user) ? 1 : 0,
                    ["news_html_url"] = n.news_html_url,
                    ["created_at"] = n.created_at
                }).ToList();
        }

        private static Reply NewsList(Call c)
        {
            List<JObject> items = NewsItems(c);
            var (start, length, next) = View.Page(items.Count, c.Int("start_index"), c.Int("length"));
            return Reply.Top(new JObject
            {
                ["total_count"] = items.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(items.Skip(start).Take(length))
            });
        }

        private static Reply NewsEventList(Call c)
        {
            List<JObject> items = NewsItems(c);
            var (start, length, next) = View.Page(items.Count, c.Int("start_index"), c.Int("length"));
            return Reply.Ok(new JObject
            {
                ["total_records"] = items.Count,
                ["next_index"] = next,
                ["records"] = new JArray(items.Skip(start).Take(length))
            });
        }

        // ------------------------------------------------------------------ winners and leaderboard

        private static Reply LatestWinners(Call c)
        {
            State s = c.S;
            var list = new JArray();
            foreach (Tournament t in CompletedWithWinners(s))
                foreach (var (row, prize) in Standings.Winners(s, t))
                {
                    bool team = t.format_type == "team";
                    Team tm = team ? s.Team(row.id) : s.Team(s.AnyPlayer(row.id)?.team_id);
                    IEnumerable<Player> users = team && tm != null ? s.Members(tm) : new[] { s.AnyPlayer(row.id) };
                    list.Add(new JObject
                    {
                        ["id"] = t.id + "-" + row.rank,
                        ["tournament_id"] = t.id,
                        ["tournament_name"] = t.name,
                        ["user_data"] = new JArray(users.Where(u => u != null).Select(u => new JObject
                        {
                            ["user_id"] = u.id,
                            ["player_name"] = u.player_name,
                            ["player_country"] = s.CountryName(u.country_id),
                            ["player_state"] = s.StateName(u.state_id),
                            ["avatar_url"] = u.avatar_url
                        })),
                        ["team_id"] = tm?.id,
                        ["is_team"] = team,
                        ["team_name"] = tm?.name,
                        ["team_banner_image"] = tm?.banner_image,
                        ["title"] = prize.title,
                        ["prize"] = prize.prize,
                        ["description"] = $"{prize.title} of {t.name}"
                    });
                }
            return list.Count == 0 ? Reply.NoData("No winners yet") : Reply.Ok(list);
        }

        private static string WinRate(Row r) => r.matches == 0 ? "0" : (100 * r.wins / r.matches).ToString();

        public static JObject LeaderboardRow(State s, Row r, bool team)
        {
            if (team)
            {
                Team tm = s.Team(r.id);
                return new JObject
                {
                    ["rank"] = r.rank,
                    ["user_id"] = null,
                    ["driver"] = null,
                    ["team_id"] = tm?.id,
                    ["team"] = tm?.name,
                    ["team_logo"] = tm?.logo_image,
                    ["banner_image"] = tm?.banner_image,
                    ["avatar_url"] = tm?.logo_image,
                    ["state"] = s.StateName(tm?.state_id),
                    ["country"] = s.CountryName(tm?.country_id),
                    ["abbreviation"] = s.CountryAbbreviation(tm?.country_id),
                    ["races"] = r.matches,
                    ["wins"] = r.wins,
                    ["podiums"] = r.gold + r.silver + r.bronze,
                    ["best_lap"] = Standings.Seconds(r.best_lap),
                    ["penalty"] = r.penalties,
                    ["total_points"] = r.points
                };
            }
            Player p = s.AnyPlayer(r.id);
            Team pt = s.Team(p?.team_id);
            return new JObject
            {
                ["rank"] = r.rank,
                ["user_id"] = p?.id,
                ["driver"] = p?.player_name,
                ["avatar_url"] = p?.avatar_url,
                ["driving_style"] = p?.driving_style,
                ["team_id"] = pt?.id,
                ["team"] = pt?.name,
                ["team_logo"] = pt?.logo_image,
                ["banner_image"] = pt?.banner_image,
                ["state"] = s.StateName(p?.state_id),
                ["country"] = s.CountryName(p?.country_id),
                ["abbreviation"] = s.CountryAbbreviation(p?.country_id),
                ["races"] = r.matches,
                ["wins"] = r.wins,
                ["podiums"] = r.gold + r.silver + r.bronze,
                ["best_lap"] = Standings.Seconds(r.best_lap),
                ["penalty"] = r.penalties,
                ["total_points"] = r.points
            };
        }

        private static Reply Leaderboard(Call c)
        {
            State s = c.S;
            Player me = s.User(c.Str("user_id"));
            bool team = c.Str("type") == "team";
            DateTime since = c.Str("date_filter") switch
            {
                "weekly" => s.Now.AddDays(-7),
                "monthly" => s.Now.AddDays(-30),
                _ => DateTime.MinValue
            };
            string filter = c.Str("filter") ?? "global";
            var matches = Standings.All(s, since).ToList();
            List<Row> rows = (team ? Standings.TeamTable(s, matches) : Standings.PlayerTable(s, matches))
                .Where(r => r.matches > 0)
                .Where(r =>
                {
                    if (me == null || filter == "global") return true;
                    string country = team ? s.Team(r.id)?.country_id : s.AnyPlayer(r.id)?.country_id;
                    string state = team ? s.Team(r.id)?.state_id : s.AnyPlayer(r.id)?.state_id;
                    return filter == "country" ? country == me.country_id : filter != "state" || state == me.state_id;
                }).ToList();
            for (int i = 0; i < rows.Count; i++) rows[i].rank = i + 1;

            var (start, length, next) = View.Page(rows.Count, c.Int("start_index"), c.Int("length"));
            string myId = team ? (c.Str("team_id") ?? me?.team_id) : me?.id;
            Row mine = rows.FirstOrDefault(r => r.id == myId);
            JObject myRank = mine != null ? LeaderboardRow(s, mine, team) : new JObject();
            if (mine != null) myRank["win_rate"] = WinRate(mine);

            return Reply.Top(new JObject
            {
                ["header"] = new JObject(),
                ["total_count"] = rows.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(rows.Skip(start).Take(length).Select(r => LeaderboardRow(s, r, team))),
                ["my_rank"] = myRank
            });
        }

        // ------------------------------------------------------------------ profile lists

        /// <summary>A player's result in one tournament (GameData.TopWinningData / RecentPlayerTournamentData).</summary>
        public static JObject TournamentResult(State s, Tournament t, Player p)
        {
            List<Row> table = Standings.PlayerTable(s, Standings.Of(t));
            Row r = table.FirstOrDefault(x => x.id == p.id) ?? new Row { id = p.id };
            return new JObject
            {
                ["tournament_id"] = t.id,
                ["tournament_name"] = t.name,
                ["tournament_logo"] = t.tournament_logo,
                ["format_type"] = t.format_type,
                ["user_rank"] = r.rank,
                ["wins"] = r.wins,
                ["no_of_gold"] = r.gold,
                ["no_of_silver"] = r.silver,
                ["no_of_bronze"] = r.bronze,
                ["start_date"] = t.start_datetime,
                ["end_date"] = t.end_datetime,
                ["points"] = r.points
            };
        }

        public static JObject RecentMatch(State s, Tournament t, Stage st, Match m, Entry e)
        {
            Track tr = s.MatchTrack(st, m);
            return new JObject
            {
                ["match_id"] = m.id,
                ["user_id"] = e.player_id,
                ["rank"] = e.position > 0 ? e.position : (int?)null,
                ["points"] = e.points,
                ["fastest_lap"] = Standings.Seconds(e.fastest_lap),
                ["created_at"] = m.start_at,
                ["track_name"] = tr?.name,
                ["track_image"] = tr?.thumbnail_url,
                ["tournament_name"] = t.name,
                ["tournament_id"] = t.id,
                ["game_play_status"] = e.game_play_status,
                ["format_type"] = t.format_type
            };
        }

        private static Reply RecentTournaments(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var list = s.EntriesOf(p.id).Where(x => Standings.HasResult(x.e)).Select(x => x.t).Distinct()
                .OrderByDescending(t => State.ParseTime(t.start_datetime))
                .Select(t => TournamentResult(s, t, p)).ToList();
            return Reply.Ok(new JArray(list));
        }

        private static Reply RecentMatches(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var list = s.EntriesOf(p.id).Where(x => Standings.HasResult(x.e))
                .OrderByDescending(x => State.ParseTime(x.m.start_at))
                .Select(x => RecentMatch(s, x.t, x.s, x.m, x.e)).ToList();
            return Reply.Ok(new JArray(list));
        }

        // ------------------------------------------------------------------ notifications

        private static IEnumerable<Notification> VisibleNotifications(State s, Player p, string type) =>
            s.Data.notifications
                .Where(n => (string.IsNullOrEmpty(n.user_id) || n.user_id == p.id) && !n.deleted_by.Contains(p.id))
                .Where(n => string.IsNullOrEmpty(type) || type == "all" || n.type == type)
                .OrderByDescending(n => State.ParseTime(n.created_at));

        private static Reply Notifications(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var items = VisibleNotifications(s, p, c.Str("filter")).ToList();
            var (start, length, next) = View.Page(items.Count, c.Int("start_index"), c.Int("length"));
            return Reply.Top(new JObject
            {
                ["total_length"] = items.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(items.Skip(start).Take(length).Select(n => new JObject
                {
                    ["id"] = n.id,
                    ["user_id"] = string.IsNullOrEmpty(n.user_id) ? p.id : n.user_id,
                    ["user_type"] = n.user_type,
                    ["status"] = n.status,
                    ["title"] = n.title,
                    ["message"] = n.message,
                    ["type"] = n.type,
                    ["link_url"] = n.link_url,
                    ["is_read"] = new JArray(n.read_by.Where(id => id == p.id)),
                    ["created_at"] = n.created_at,
                    ["tournament_id"] = n.tournament_id
                }))
            });
        }

        private static Reply ReadNotification(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            Notification n = s.Data.notifications.FirstOrDefault(x => x.id == c.Str("message_id"));
            if (n == null) return Reply.NotFound("Notification not found");
            if (!n.read_by.Contains(p.id)) n.read_by.Add(p.id);
            return Reply.Ok(new JObject { ["message_id"] = n.id });
        }

        private static Reply DeleteNotifications(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var ids = c.Body["message_id"] is JArray arr ? arr.Select(x => x.ToString()).ToList()
                : new List<string> { c.Str("message_id") };
            int count = 0;
            foreach (Notification n in s.Data.notifications.Where(n => ids.Contains(n.id) && !n.deleted_by.Contains(p.id)))
            {
                n.deleted_by.Add(p.id);
                count++;
            }
            return count == 0 ? Reply.NotFound("Notification not found") : Reply.Ok(new JObject { ["deleted"] = count });
        }

        private static Reply DeleteAllNotifications(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            var all = VisibleNotifications(s, p, "").ToList();
            foreach (Notification n in all) n.deleted_by.Add(p.id);
            return Reply.Ok(new JObject { ["deleted"] = all.Count });
        }

        private static Reply UserOrganizers(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Route("id"));
            if (p == null) return Reply.UserNotFound();
            var list = s.Data.organizers
                .Select(o => (o, member: o.members.FirstOrDefault(m => m.user_id == p.id)))
                .Where(x => x.member != null || p.organizer_ids.Contains(x.o.id))
                .Select(x => new JObject
                {
                    ["id"] = x.o.id,
                    ["name"] = x.o.name,
                    ["role"] = x.member?.role ?? "player",
                    ["logo"] = x.o.logo,
                    ["status"] = x.o.status
                });
            return Reply.Ok(new JArray(list));
        }
    }
}
