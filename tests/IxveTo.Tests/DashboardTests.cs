using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GameServer;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;
using static NavigationDirector;

namespace IxveTo.Tests
{
    /// <summary>
    /// Run as Ava Rossi (usr-ava), who signed in on this device before: the profile screens, the
    /// dashboard, news, recent winners, the leaderboard and the menu, against the game server stand-in.
    /// </summary>
    public class DashboardTests
    {
        const string Home = "ScreenCanvas/dashBoardScreen/";

        /// <summary>Starts the game as Ava and waits for the dashboard to show her name.</summary>
        static async Task<GameRun> OnDashboard(Action<Seed> seed = null)
        {
            var game = await GameRun.StartOnAsync(GameRun.SignedInData(), seed);
            game.ShowUntil(Home + "playerName [TextMeshProUGUI] \"Ava Rossi\"", 90);
            return game;
        }

        /// <summary>The screen on top of NavigationDirector's history.</summary>
        static string CurrentScreen(GameRun game)
        {
            game.Send("call NavigationDirector.GetCurrentScreen");
            return game.WaitFor("called NavigationDirector.GetCurrentScreen: ").Split(": ").Last();
        }

        static string Text(List<string> shown, string path) =>
            shown.FirstOrDefault(l => l.StartsWith(path + " [", StringComparison.Ordinal)) is string line && line.IndexOf('"') is int q && q > 0
                ? line.Substring(q + 1, line.LastIndexOf('"') - q - 1) : null;

        /// <summary>
        /// The dashboard shows what `player/{id}/dashboard` says — stats, player card, banners, tournaments,
        /// the three latest news with their age, winners and the top player; its check-in pop-up comes once per
        /// launch; its buttons open the screens they name.
        /// </summary>
        [Fact]
        public async Task Dashboard_shows_the_server_data_once_per_launch_popup_and_buttons()
        {
            await using var game = await OnDashboard(seed =>
            {
                // News ages in each unit the dashboard's age text knows.
                DateTime now = DateTime.UtcNow;
                seed.news[0].created_at = State.Iso(now.AddHours(-26));
                seed.news[1].created_at = State.Iso(now.AddMinutes(-90));
                seed.news[2].created_at = State.Iso(now.AddMinutes(-5));
            });
            var home = game.ShowUntil(Home + "topPlayerName");

            Assert.Equal("5", Text(home, Home + "driverLevel"));      // tournaments registered
            Assert.Equal("3", Text(home, Home + "garageValue"));      // matches
            Assert.Equal("2", Text(home, Home + "raceWon"));
            Assert.Equal("66.7%", Text(home, Home + "winRate"));
            Assert.Equal("Apex Racing", Text(home, Home + "teamName"));
            Assert.Equal("LEVEL 5", Text(home, Home + "playerCount"));
            Assert.Contains(home, l => l.StartsWith(Home + "adsLandscapeBannerListContent/") && l.Contains("[Button]"));
            Assert.Contains(home, l => l.StartsWith(Home + "premiumSeasonListContent/") && l.Contains("[Button]"));
            Assert.Contains(home, l => l.StartsWith(Home + "newTournamentListContent/") && l.EndsWith("\"Live Cup\""));
            Assert.Contains(home, l => l.StartsWith(Home + "updateTournamentListContent/") && l.EndsWith("\"Spring Open\""));
            Assert.Contains(home, l => l.StartsWith(Home + "recentTournamentWinnerListContent/") && l.EndsWith("\"Dev Patel\""));
            Assert.Equal("Dev Patel", Text(home, Home + "topPlayerName"));

            // Newest first, each with its age in the largest whole unit.
            var news = home.Where(l => l.StartsWith(Home + "newsAndUpdateListContent/")).ToList();
            Assert.Equal(new[] { "\"5m ago\"", "\"1h ago\"", "\"1d ago\"" },
                news.Where(l => l.Contains("/Time/Lag ")).Select(l => l.Substring(l.IndexOf('"'))).ToArray());
            Assert.Equal(3, news.Count(l => l.Contains("[Button]")));

            // The check-in pop-up lists Ava's live matches on the first visit only.
            Assert.Contains(home, l => l.StartsWith(Home + "CheckInPopup/") && l.EndsWith("\"Live Cup\""));
            game.Send("tap " + Home + "CheckInPopup/closeButton");
            game.Send("call DashBoardUIScript.LeaderboardButton");
            Assert.Equal("leaderBoardScreen", CurrentScreen(game));
            game.Send("call NavigationDirector.GoBack");
            game.WaitFor("[GetDashboardListingAPI] ?? API SUCCESS");
            Assert.DoesNotContain(game.ShowUntil(Home + "topPlayerName"), l => l.StartsWith(Home + "CheckInPopup/"));

            foreach (var (button, screen) in new[]
            {
                ("NewsAndUpdateButton", "newsAndUpdateScreen"), ("TournamentListButton", "tournamentListingScreen"),
                ("RecentTournamentwinnersListButton", "recentWinnersScreen"), ("TopPlayerViewProfileClicked", "otherPlayerProfileScreen"),
                ("FreePlayClicked", "freePlayHomeScreen"), ("UpcomingTournamentButton", "tournamentListingScreen"),
                ("TournamentListLiveButton", "tournamentListingScreen"), ("LeaderboardButton", "leaderBoardScreen"),
            })
            {
                game.Send("call DashBoardUIScript." + button);
                Assert.Equal(screen, CurrentScreen(game));
                game.Send("call NavigationDirector.GoBack");
                Assert.Equal("dashBoardScreen", CurrentScreen(game));
            }
            game.Send("call DashBoardUIScript.MenuButton");
            game.Send("call NavigationDirector.IsPopupActive menuPopup");
            game.WaitFor("called NavigationDirector.IsPopupActive: true");
        }

        /// <summary>My profile from the bottom bar — details, my cars and drivers, top race results (and their
        /// full list), recent races and the recent racers' history.</summary>
        [Fact]
        public async Task My_profile_shows_cars_drivers_top_results_and_recent_racers()
        {
            await using var game = await OnDashboard();
            const string P = "ScreenCanvas/profileScreen/";
            game.Send("tap ProfileTab");
            var profile = game.ShowUntil(P + "recentRaceHistoryContent/");

            Assert.Equal("Ava Rossi", Text(profile, P + "playerNameText"));
            Assert.Equal("IX100001", Text(profile, P + "playerDisplayIdText"));
            Assert.Equal("Apex Racing", Text(profile, P + "teamNameText"));
            Assert.Equal(new[] { "F1-75-V 0.1", "F1-75-V 0.2", "F10-V 0.1" }, Rows(profile, P + "carListContent/"));
            Assert.Equal(new[] { "Lando White", "Mia Stone" }, Rows(profile, P + "driverListContent/"));
            Assert.Equal(new[] { "Autumn Grand Prix", "Team Clash" },
                profile.Where(l => l.StartsWith(P + "topRaceResultsContent/") && l.Contains("/tournamentNameText ")).Select(Quoted).ToArray());
            Assert.Contains(profile, l => l.StartsWith(P + "recentRaceHistoryContent/") && l.Contains("/positionText ") && l.EndsWith("\"2ND\""));

            // Top race results: POST v2 player/recent-player-tournaments, one card per tournament with rank and points.
            game.Send("tap " + P + "topRaceResultsViewAllButton");
            const string Top = "Popups/topRaceResultPopup/contentParent/TopRaceResultsUIScript.topRaceResultPrefab(Clone)/BG/";
            var top = game.ShowUntil(Top + "Rank/Value");
            Assert.Equal(new[] { "\"#1\"", "\"#2\"" }, top.Where(l => l.StartsWith(Top + "Rank/Value ")).Select(l => l.Substring(l.IndexOf('"'))).ToArray());
            Assert.Equal(new[] { "\"56\"", "\"20\"" }, top.Where(l => l.StartsWith(Top + "Points/Value ")).Select(l => l.Substring(l.IndexOf('"'))).ToArray());
            game.Send("tap Popups/topRaceResultPopup/closeButton");

            // Recent racers: POST v21 player/recent-player-matches, one row per match.
            game.Send("call ProfileScreenController.OnRecentRacersHistoryViewAllBtnClick");
            const string Racers = "Popups/recentRacersHistoryScreen/recentRacerRectTransform/";
            var racers = game.ShowUntil(Racers);
            Assert.DoesNotContain(racers, l => l.StartsWith("Popups/topRaceResultPopup/"));
            Assert.Equal(new[] { "Autumn Grand Prix", "Autumn Grand Prix", "Team Clash" }, Rows(racers, Racers));
        }

        /// <summary>A leaderboard row opens that player's profile, and its team button their team.</summary>
        [Fact]
        public async Task Leaderboard_row_opens_another_players_profile_and_their_team()
        {
            await using var game = await OnDashboard();
            game.Send("call DashBoardUIScript.LeaderboardButton");
            game.WaitFor("Leaderboard Load");
            game.Send("type leaderboardDropdown Weekly");   // this week's racers: Ava is not among them
            game.WaitFor("\"date_filter\": \"weekly\"");
            game.WaitFor("Leaderboard Load");
            const string L = "ScreenCanvas/leaderBoardScreen/contentParent/";
            var names = Rows(game.ShowUntil(L), L);
            Assert.DoesNotContain("Ava rossi", names);

            game.Send("tap LeaderboardUIScript.leaderboardPrefab(Clone)/playerButton");
            const string O = "ScreenCanvas/otherPlayerProfileScreen/";
            var other = game.ShowUntil(O + "playerNameText");
            string name = Text(other, O + "playerNameText");
            Assert.Contains(names, n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase));
            string team = Text(other, O + "teamNameText");
            Assert.NotEqual("Apex Racing", team);

            game.Send("call OtherPlayerProfileController.OnClickTeamProfile");
            var teamScreen = game.ShowUntil("ScreenCanvas/teamProfileScreen/teamNameText");
            Assert.Equal(team, Text(teamScreen, "ScreenCanvas/teamProfileScreen/teamNameText"));
            Assert.Contains(name, Rows(teamScreen, "ScreenCanvas/teamProfileScreen/playerContentParent/"));
        }

        /// <summary>A dashboard news row marks that news read on the server and opens its page.</summary>
        [Fact]
        public async Task Dashboard_news_row_is_marked_read_and_its_link_opens()
        {
            await using var game = await OnDashboard();
            var home = game.ShowUntil(Home + "newsAndUpdateListContent/");
            lock (game.Server.State.Gate) Assert.DoesNotContain(game.Server.State.Data.news, n => n.read_by.Contains("usr-ava"));

            game.Send("tap DashBoardUIScript.newsAndUpdateListPrefab(Clone)");
            string url = game.WaitFor("[OpenURL] ");
            game.WaitFor("News Read Status Updated Successfully");
            lock (game.Server.State.Gate)
            {
                News news = game.Server.State.Data.news.Single(n => url.EndsWith(n.news_html_url, StringComparison.Ordinal));
                Assert.Contains(news.title, Rows(home, Home + "newsAndUpdateListContent/"));
                Assert.Equal(new[] { news }, game.Server.State.Data.news.Where(n => n.read_by.Contains("usr-ava")));
            }
        }

        /// <summary>The news screen lists the news GetNewsListAPI brings (type "news" only), each once; a row opens
        /// its page and is marked read.</summary>
        [Fact]
        public async Task News_screen_lists_the_servers_news()
        {
            await using var game = await OnDashboard();
            game.Send("call DashBoardUIScript.NewsAndUpdateButton");
            const string N = "ScreenCanvas/newsAndUpdateScreen/contentParent/";
            game.ShowUntil(N + "NewsAndUpdateScreenController.newsItemPrefab(Clone)");
            List<News> expected;
            lock (game.Server.State.Gate) expected = game.Server.State.Data.news.Where(n => n.type == "news").OrderByDescending(n => State.ParseTime(n.created_at)).ToList();
            game.Send("wait 1");
            Assert.Equal(expected.Select(n => n.title), Rows(game.Show(), N));

            game.Send("tap NewsAndUpdateScreenController.newsItemPrefab(Clone)");
            string url = game.WaitFor("[OpenURL] ");
            game.WaitFor("News Read Status Updated Successfully");
            lock (game.Server.State.Gate)
                Assert.Equal(expected.Where(n => url.EndsWith(n.news_html_url, StringComparison.Ordinal)), game.Server.State.Data.news.Where(n => n.read_by.Contains("usr-ava")));
        }

        /// <summary>Recent winners from `organizer/tournament/latest-winners`: player cards and team groups; a
        /// player's card opens their profile.</summary>
        [Fact]
        public async Task Recent_winners_list_the_servers_winners_and_open_a_profile()
        {
            await using var game = await OnDashboard();
            game.Send("call DashBoardUIScript.RecentTournamentwinnersListButton");
            const string W = "ScreenCanvas/recentWinnersScreen/contentParent/";
            var winners = game.ShowUntil(W + "RecentWinnersUIScripts.recentWinnerGroupPrefab(Clone)");
            Assert.Equal(new[] { "Player Name : Ava Rossi", "Player Name : Dev Patel", "Player Name : Eli Novak" },
                winners.Where(l => l.StartsWith(W + "RecentWinnersUIScripts.recentWinnerCardForPlayerPrefab(Clone)/playerNameText ")).Select(Quoted).ToArray());
            Assert.Equal(new[] { "Champion", "Runner-up", "Third" },
                winners.Where(l => l.StartsWith(W + "RecentWinnersUIScripts.recentWinnerCardForPlayerPrefab(Clone)/titleText ")).Select(Quoted).ToArray());
            Assert.Contains(winners, l => l.Contains(".recentWinnerCardForTeamPrefab(Clone)/teamNameText ") && l.EndsWith("\"Team Name : Bolt Motorsport\""));

            // A card of the winning team (Bolt Motorsport: Dev, Eli, Fay) opens that member's profile.
            game.Send("tap RecentWinnersUIScripts.recentWinnerCardForTeamPrefab(Clone)/profileButton");
            var other = game.ShowUntil("ScreenCanvas/otherPlayerProfileScreen/playerNameText");
            string member = Text(other, "ScreenCanvas/otherPlayerProfileScreen/playerNameText");
            Assert.Contains(winners, l => l.Contains(".recentWinnerCardForTeamPrefab(Clone)/playerNameText ") && l.EndsWith("\"Player Name : " + member + "\""));
        }

        /// <summary>
        /// The leaderboard asks `game-play/leaderboard` page by page (15 rows) until the server has no more,
        /// switches to teams, and filters by period and by Ava's country.
        /// </summary>
        [Fact]
        public async Task Leaderboard_pages_through_players_and_switches_tabs_and_filters()
        {
            // Sixteen more racers with a result in one finished group match: 22 ranked players, two pages.
            await using var game = await OnDashboard(seed =>
            {
                var group = seed.tournaments.SelectMany(t => t.stages).SelectMany(st => st.matches).Single(m => m.id == "m-aut-gb");
                Player fay = seed.players.Single(p => p.id == "usr-fay");
                Entry result = group.entries.Single(e => e.player_id == fay.id);
                for (int i = 1; i <= 16; i++)
                {
                    Player p = Copy(fay);
                    p.id = "usr-extra-" + i;
                    p.display_id = "IX2000" + i.ToString("00");
                    p.email = $"extra{i}@example.com";
                    p.phone = "91000000" + i.ToString("00");
                    p.player_name = "Extra Racer " + i;
                    p.team_id = null;
                    seed.players.Add(p);
                    Entry e = Copy(result);
                    e.player_id = p.id;
                    e.total_time_ms += 1000 * i;
                    group.entries.Add(e);
                }
            });
            game.Send("call DashBoardUIScript.LeaderboardButton");
            const string L = "ScreenCanvas/leaderBoardScreen/contentParent/";
            game.WaitFor("\"start_index\": 15");
            var board = game.ShowUntil("\"Extra racer 16\"");
            Assert.Equal(22, board.Count(l => l.StartsWith(L) && l.IndexOf('/', L.Length) < 0 && l.Contains(" [Button]")));
            Assert.Equal("3", Text(board, "ScreenCanvas/leaderBoardScreen/myRankText"));
            Assert.DoesNotContain("\"start_index\": 30", game.Log);

            game.Send("call LeaderboardUIScript.OnTeamClick");
            var teams = game.ShowUntil("ScreenCanvas/leaderBoardScreen/myPlayerNameText [TextMeshProUGUI] \"Apex racing\"");
            Assert.Equal(new[] { "Bolt motorsport", "Apex racing" }, Rows(teams, L));

            game.Send("call LeaderboardUIScript.OnPlayerClick");
            game.Send("type leaderboardDropdown Weekly");   // only this week's races: Window Challenge's rounds
            game.WaitFor("\"date_filter\": \"weekly\"");
            game.WaitFor("Leaderboard Load");
            var weekly = game.ShowUntil(L);
            Assert.DoesNotContain(weekly, l => l.Contains("Extra racer"));

            game.Send("type leaderboardDropdown Overall");
            game.Send("call LeaderboardUIScript.OnCountryClick");   // India: Ava and Dev
            game.WaitFor("\"filter\": \"country\"");
            game.WaitFor("Leaderboard Load");
            var country = game.ShowUntil(L);
            Assert.Equal(new[] { "Dev patel", "Ava rossi" }, Rows(country, L));
        }

        /// <summary>Each menu entry opens its screen, pop-up or link.</summary>
        [Fact]
        public async Task Menu_entries_open_their_screens_popups_and_links()
        {
            await using var game = await OnDashboard();
            foreach (var (entry, screen) in new[]
            {
                ("OnClickProfile", "profileScreen"), ("OnClickNewsAndUpdates", "newsAndUpdateScreen"), ("OnClickSettings", "settingScreen"),
                ("GotoTournamentClick", "tournamentListingScreen"), ("GotoLeaderboardClick", "leaderBoardScreen"),
                ("GotoNotificationClick", "notificationListingScreen"), ("GotoFixturesClick", "fixtureListingScreen"),
                ("OnCarViewAllClick", "carDownloadingScreen"), ("OnDriverViewAllClick", "driverDownloadingScreen"),
            })
            {
                game.Send("wait 0.4");   // a closed pop-up opens again after 0.3 s
                game.Send("call DashBoardUIScript.MenuButton");
                game.Send("call MenuPopupController." + entry);
                game.Send("wait 0.5");   // the menu slides out first
                Assert.Equal(screen, CurrentScreen(game));
                game.Send("tap HomeTab");
                Assert.Equal("dashBoardScreen", CurrentScreen(game));
            }
            foreach (var (entry, popup) in new[]
            {
                ("OnClickContacSupport", "contactusPopup"), ("OnClickFollowUs", "followUsPopup"), ("OnClickCommunityPopUpOpen", "CommunityPopUp"),
                ("OnClickSwitchOrganizer", "switchOrganizerPopup"), ("OnClickLogout", "logoutPopup"),
            })
            {
                game.Send("wait 0.4");
                game.Send("call DashBoardUIScript.MenuButton");
                game.Send("call MenuPopupController." + entry);
                game.Send("wait 0.5");
                game.Send("call NavigationDirector.IsPopupActive " + popup);
                game.WaitFor("called NavigationDirector.IsPopupActive: true");
                game.Send("call NavigationDirector.CloseAllPopups");
            }
            foreach (var (entry, url) in new[]
            {
                ("MenuPopupController.OnClickFAQ", "FAQ/Faq.html"), ("MenuPopupController.OnClickRateUsBtn", "game.example"),
                ("MenuPopupController.OnClickAboutUsBtn", "about-us"), ("FollowUsController.OnClickInstagram", "instagram.com"),
                ("CommunityController.OnClickDiscord", "discord"),
            })
            {
                game.Send("wait 0.4");
                game.Send("call DashBoardUIScript.MenuButton");   // the follow-us and community links sit in their pop-ups, reached from the menu
                game.Send("call " + entry);
                Assert.Contains(url, game.WaitFor("[OpenURL] "));
            }
        }

        static T Copy<T>(T value) => Newtonsoft.Json.JsonConvert.DeserializeObject<T>(Newtonsoft.Json.JsonConvert.SerializeObject(value));

        /// <summary>Rows under a list: the text each row's root shows (its button label).</summary>
        static List<string> Rows(List<string> shown, string list) =>
            shown.Where(l => l.StartsWith(list, StringComparison.Ordinal) && l.IndexOf('/', list.Length) < 0 && l.Contains(" [Button] \"")).Select(Quoted).ToList();

        static string Quoted(string line)
        {
            int q = line.IndexOf('"');
            return line.Substring(q + 1, line.LastIndexOf('"') - q - 1);
        }
    }

    /// <summary>The rules the dashboard and the leaderboard rest on, run on the game's own classes in this process.</summary>
    [Collection("Engine")]
    public class DashboardRuleTests
    {
        /// <summary>
        /// The dashboard's check of the "windows" version entry and the player's status: a newer server version opens
        /// the soft or force update pop-up (parts compared as numbers, "2" read as "2.0", unreadable ones ignored);
        /// an inactive account gets the delete-account alert unless a force update is due; no entry for the
        /// platform, no check. Application.version is "1.0".
        /// </summary>
        [Theory]
        [InlineData("windows", "0.0.1", "soft", "active", null)]
        [InlineData("windows", "0.0.1", "soft", "inactive", UIPopup.deleteAccountAlertPopup)]
        [InlineData("windows", "1.0.0", "force", "active", null)]
        [InlineData("windows", "1", "force", "active", null)]
        [InlineData("windows", "2", "force", "active", UIPopup.forceUpdatePopupForForce)]
        [InlineData("windows", "1.0.1", "soft", "active", UIPopup.forceUpdatePopupForSoft)]
        [InlineData("Windows", "1.10", "soft", "active", UIPopup.forceUpdatePopupForSoft)]
        [InlineData("windows", "1.1", "soft", "Inactive", UIPopup.deleteAccountAlertPopup)]
        [InlineData("windows", "1.1", "FORCE", "inactive", UIPopup.forceUpdatePopupForForce)]
        [InlineData("windows", "beta", "force", "inactive", UIPopup.deleteAccountAlertPopup)]
        [InlineData("android", "9.0", "force", "inactive", null)]
        public void Dashboard_version_and_account_checks_open_the_right_popup(string platform, string serverVersion, string releaseMode, string status, UIPopup? expected)
        {
            Host.Reset();
            typeof(NavigationDirector).GetProperty(nameof(SoftUpdatePopupShownThisSession)).GetSetMethod(true).Invoke(null, new object[] { false });
            var popups = new[] { UIPopup.forceUpdatePopupForSoft, UIPopup.forceUpdatePopupForForce, UIPopup.deleteAccountAlertPopup }
                .ToDictionary(id => id, id => new GameObject(id.ToString()));
            var hub = new GameObject("NavigationDirector");
            hub.SetActive(false);
            var navigation = hub.AddComponent<NavigationDirector>();
            navigation.screenDatabase = new List<ScreenMapping>();
            navigation.popupDatabase = popups.Select(kv => new PopupMapping { popupID = kv.Key, popupGameObject = kv.Value }).ToList();
            hub.SetActive(true);
            new GameObject("GameData").AddComponent<GameData>();
            GameData.Instance.getDashboardListingDetails = new GameData.GetDashboardListingDetails();
            GameData.Instance.getDashboardListingDetails.data.player.status = status;
            GameData.Instance.getDashboardListingDetails.data.version = new List<GameData.VersionModeDataList>
            {
                new GameData.VersionModeDataList { platform = platform, version_number = serverVersion, app_release_mode = releaseMode },
            };
            var api = new GameObject("GetDashboardListingAPI").AddComponent<GetDashboardListingAPI>();

            typeof(GetDashboardListingAPI).GetMethod("CheckPlayerStatus", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(api, null);

            Assert.Equal(expected == null ? new UIPopup[0] : new[] { expected.Value }, popups.Where(kv => kv.Value.activeSelf).Select(kv => kv.Key).ToArray());
        }

        /// <summary>
        /// The leaderboard's paging guard: after a page it asks for the next one from the server's next_index only
        /// while the page was full, the index moves on and stays below total_count; an empty first page shows the
        /// no-data panel, an empty later page ends paging.
        /// </summary>
        [Theory]
        [InlineData(0, 15, 15, 40, 15, true)]
        [InlineData(15, 15, 30, 40, 30, true)]
        [InlineData(30, 10, null, 40, 30, false)]
        [InlineData(0, 10, 10, 40, 0, false)]
        [InlineData(15, 15, 15, 40, 15, false)]
        [InlineData(15, 15, 30, 30, 15, false)]
        [InlineData(15, 0, null, 15, 15, false)]
        [InlineData(0, 0, null, 0, 0, true)]
        public void Leaderboard_asks_for_the_next_page_only_while_there_is_one(int startIndex, int rows, int? nextIndex, int total, int nextStart, bool more)
        {
            Host.Reset();
            new GameObject("GameSessionManager").AddComponent<GameSessionManager>();
            new GameObject("GameData").AddComponent<GameData>();
            GameData.Instance.getLeaderboardResponse = new GameData.GetLeaderboardResponse
            {
                total_count = total, start_index = startIndex, length = 15, next_index = nextIndex,
                data = Enumerable.Range(startIndex + 1, rows).Select(rank => new GameData.LeaderboardPlayerData { rank = rank, user_id = "usr-" + rank }).ToList(),
            };
            var screen = new GameObject("leaderBoardScreen");
            screen.SetActive(false);
            var board = screen.AddComponent<LeaderboardUIScript>();
            board.contentParent = new GameObject("contentParent").transform;
            board.leaderboardPrefab = new GameObject("row");
            board.noDataObj = new GameObject("noData");
            board.currentStartIndex = startIndex;

            board.LoadLeaderboardData();

            Assert.Equal(nextStart, board.currentStartIndex);
            Assert.Equal(more, (bool)typeof(LeaderboardUIScript).GetField("hasMoreItemsToLoad", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(board));
            Assert.Equal(rows, board.contentParent.childCount);
            Assert.Equal(rows == 0 && startIndex == 0, board.noDataObj.activeSelf);
        }
    }
}
