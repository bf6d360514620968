using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Newtonsoft.Json;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// D1–D11: the tournament jobs, run from the Player signed in as Ava (a returning user of the seed) against the
    /// server stand-in, through the list, detail, registration, check-in, fixtures and result screens.
    /// </summary>
    public class TournamentTests
    {
        const string Ava = "usr-ava";

        static async Task<GameRun> SignedIn(Action<Seed> seed = null)
        {
            var game = await GameRun.StartSignedInAsync(Ava, seed);
            game.WaitFor("FLOW : Opening Dashboard Screen");
            return game;
        }

        static readonly Regex Quoted = new Regex("\"(.*)\"");

        /// <summary>The texts shown by the objects whose path ends so (e.g. "/tournamentNameText"), under a path part.</summary>
        static List<string> Texts(List<string> shown, string under, string ending) =>
            shown.Where(l => l.Contains(under) && Regex.IsMatch(l, Regex.Escape(ending) + @" \[")).Select(l => Quoted.Match(l).Groups[1].Value).ToList();

        static List<string> Cards(List<string> shown, string container = "/itemContainer/") => Texts(shown, container, "/tournamentNameText");

        /// <summary>Shows until <paramref name="ok"/> holds for what is shown.</summary>
        static List<string> ShowWhen(GameRun game, Func<List<string>, bool> ok, string what, int seconds = 40)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var shown = game.Show();
                if (ok(shown)) return shown;
                if (DateTime.UtcNow > deadline)
                    throw new TimeoutException("show never had " + what + "; last show:\n" + string.Join("\n", shown) + "\nlog:\n" + string.Join("\n", game.Log.Split('\n').TakeLast(40)));
                Thread.Sleep(400);
            }
        }

        static void Until(GameRun game, Func<State, bool> ok, string what, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                lock (game.Server.State.Gate) if (ok(game.Server.State)) return;
                if (DateTime.UtcNow > deadline) throw new TimeoutException("the server never had " + what + "; log:\n" + string.Join("\n", game.Log.Split('\n').TakeLast(40)));
                Thread.Sleep(200);
            }
        }

        static List<string> Tab(GameRun game, string tab, Func<List<string>, bool> ok, string what)
        {
            game.Send("tap " + tab);
            return ShowWhen(game, ok, what);
        }

        /// <summary>D1: each tab asks for its list, the scroll to the end of the first page asks for the next, and the
        /// search panel lists what the search finds in the tab.</summary>
        [Fact]
        public async Task D1_list_tabs_paging_and_search()
        {
            await using var game = await SignedIn(seed =>
            {
                var spring = seed.tournaments.First(t => t.id == "trn-spring-open");
                for (int i = 1; i <= 8; i++)
                {
                    var copy = JsonConvert.DeserializeObject<Tournament>(JsonConvert.SerializeObject(spring));
                    copy.id = "trn-summer-" + i;
                    copy.name = "Summer Series " + i;
                    copy.registrations.Clear();
                    seed.tournaments.Add(copy);
                }
            });

            game.Send("tap TournamentTab");
            var all = ShowWhen(game, s => Cards(s).Count == 10, "the first page of 10 cards");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters" }, Cards(all).Take(3));
            game.Send("call TournamentListingController.RequestTournamentDataFromServer");   // what the scroll to the end of the list calls
            all = ShowWhen(game, s => Cards(s).Count == 14, "the second page appended");
            Assert.Equal(new[] { "Autumn Grand Prix", "Team Clash" }, Cards(all).TakeLast(2));
            Assert.Equal(14, Cards(all).Distinct().Count());

            var past = Tab(game, "PastTab", s => Cards(s).Contains("Team Clash") && !Cards(s).Contains("Live Cup"), "the past tournaments");
            Assert.Equal(new[] { "Autumn Grand Prix", "Team Clash" }, Cards(past));
            var ongoing = Tab(game, "OngoingTab", s => Cards(s).Contains("Live Cup") && !Cards(s).Contains("Team Clash"), "the ongoing tournaments");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters" }, Cards(ongoing));
            var upcoming = Tab(game, "UpcomingTab", s => Cards(s).Contains("Spring Open") && !Cards(s).Contains("Live Cup"), "the upcoming tournaments");
            Assert.Equal(9, Cards(upcoming).Count);
            var mine = Tab(game, "MyTournamentsTab", s => Cards(s).Contains("Live Cup") && !Cards(s).Contains("Spring Open"), "Ava's tournaments");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters", "Autumn Grand Prix", "Team Clash" }, Cards(mine));
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Ava's favourite");
            var offline = Tab(game, "OfflineTab", s => Cards(s).Count == 0 && s.Any(l => l.Contains("noDataAvailableText")), "the empty offline tab");
            Assert.Contains(offline, l => l.Contains("noDataAvailableText") && l.Contains("No Offline Tournament Available"));

            Tab(game, "AllTab", s => Cards(s).Count == 10, "the first page again");
            game.Send("call TournamentListingController.SearchIconClick");
            game.Send("type searchInputField spring");
            var found = ShowWhen(game, s => Cards(s, "/searchListingContent/").Count > 0, "the search results");
            Assert.Equal(new[] { "Spring Open" }, Cards(found, "/searchListingContent/"));
            Assert.Empty(Cards(found));   // the list behind the search panel is hidden
        }

        /// <summary>D2: the card's star favourites the tournament on the server and lists it under my favourites; the
        /// highlighted star takes it off again.</summary>
        [Fact]
        public async Task D2_favourite_and_unfavourite()
        {
            await using var game = await SignedIn();
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            var upcoming = Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            Assert.Contains(upcoming, l => l.EndsWith("parentOneFields/favouriteIcon [Button]"));

            game.Send("tap favouriteIcon");
            Until(game, s => s.User(Ava).favourites.Contains("trn-spring-open"), "Spring Open among Ava's favourites");
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup", "Spring Open" }), "both favourites");

            upcoming = Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            Assert.Contains(upcoming, l => l.EndsWith("parentOneFields/favouriteHighlightIcon [Button]"));
            game.Send("tap favouriteHighlightIcon");
            Until(game, s => !s.User(Ava).favourites.Contains("trn-spring-open"), "Spring Open off Ava's favourites");
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Live Cup alone");
        }

        static List<string> OpenSpringOpenDetail(GameRun game)
        {
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            game.Send("tap viewResultButtonLeft");
            return ShowWhen(game, s => s.Any(l => l.Contains("viewInfoPanel/tournamentName [") && l.Contains("Spring open")), "Spring Open's detail");
        }

        /// <summary>D3: a card's view button opens the result screen on the tournament's detail.</summary>
        [Fact]
        public async Task D3_tournament_detail()
        {
            await using var game = await SignedIn();
            var detail = OpenSpringOpenDetail(game);
            string Text(string name) => Texts(detail, "viewInfoPanel/", "/" + name).Single();
            Assert.Equal("Registration is open: one knockout round at Spa.", Text("tournamentDescription"));
            Assert.Equal("$500", Text("prizePoolAmt"));
            Assert.Equal("1", Text("playerRegisteredCount"));
            Assert.Equal("online", Text("tournamentModeTop"));
            Assert.Contains(detail, l => l.Contains("viewInfoPanel/registerBtn [Button] \"Register Now\""));
            Assert.Contains(detail, l => l.Contains("viewResultScreen/tourStatusText") && l.Contains("TOURNAMENT PUBLISHED"));
        }

        /// <summary>D4: register shows Ava's car and driver first; without the rules accepted it is refused on screen;
        /// accepted, the server registers her and the success pop-up shows; a second registration shows the failed one.</summary>
        [Fact]
        public async Task D4_register_solo_then_again()
        {
            await using var game = await SignedIn();
            OpenSpringOpenDetail(game);

            game.Send("call SingleTournamentDetailScreenUIScript.OnRegisterClicked");
            var popup = ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/carListContent/")), "the cars and drivers");
            Assert.Equal(new[] { "F1-75-V 0.1", "F1-75-V 0.2", "F10-V 0.1" },
                popup.Where(l => l.Contains("carListContent/TournamentRegisterPopup.carListPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Groups[1].Value));
            Assert.Equal("Mia Stone", popup.Where(l => l.Contains("driverListContent/TournamentRegisterPopup.driverListPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Groups[1].Value).First());

            game.Send("tap privacyPolicyToggle");
            game.Send("tap confirmRegisterButton");
            ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/errorText") && l.Contains("Please accept Tournament rules")), "the rules error");
            lock (game.Server.State.Gate) Assert.Null(game.Server.State.RegistrationOf(game.Server.State.Tournament("trn-spring-open"), game.Server.State.User(Ava)));

            game.Send("tap privacyPolicyToggle");
            game.Send("tap confirmRegisterButton");
            var success = ShowWhen(game, s => s.Any(l => l.StartsWith("Popups/tournamentRegisterSuccess/tournamentName")), "the success pop-up");
            Assert.Contains(success, l => l.StartsWith("Popups/tournamentRegisterSuccess/tournamentRegisterCount") && l.EndsWith("\"2\""));
            lock (game.Server.State.Gate) Assert.Equal("approved", game.Server.State.RegistrationOf(game.Server.State.Tournament("trn-spring-open"), game.Server.State.User(Ava)).status);

            game.Send("tap downloadAssetsPopup/cancelButton");
            game.Send("tap tournamentRegisterSuccess/closeButton");
            game.Send("call SingleTournamentDetailScreenUIScript.OnRegisterClicked");
            ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/confirmRegisterButton")), "the register pop-up again");
            game.Send("tap confirmRegisterButton");
            var failed = ShowWhen(game, s => s.Any(l => l.StartsWith("Popups/tournamentRegisterFailed/headingText")), "the failed pop-up");
            Assert.Contains(failed, l => l.StartsWith("Popups/tournamentRegisterFailed/headingText") && l.Contains("Registration Failed"));
        }

        /// <summary>D5 and D6: the live card's check-in opens the check-in screen; checking in is recorded on the
        /// server and the lobby connects through Photon, joins the match's room and loads the track scene.</summary>
        [Fact]
        public async Task D5_D6_check_in_then_lobby_joins_the_room_and_loads_the_track()
        {
            await using var game = await SignedIn(seed =>
                seed.tournaments.First(t => t.id == "trn-live-cup").stages[0].matches[0].start_at = State.Iso(DateTime.UtcNow.AddMinutes(5)));
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Live Cup alone");
            game.Send("tap checkInBtnRef");
            var screen = ShowWhen(game, s => s.Any(l => l.Contains("checkInScreen/checkInStatusTitleText") && l.Contains("READY TO CHECK-IN")), "the check-in screen");
            Assert.Contains(screen, l => l.Contains("checkInScreen/tournamentNameText") && l.Contains("Live Cup"));
            Assert.Contains(screen, l => l.Contains("checkInScreen/carNameText") && l.Contains("F1-75-V 0.1"));

            game.Send("call CheckInScreenController.OnClickCheckIn");
            game.WaitFor("CHECK-IN SUCCESS");
            lock (game.Server.State.Gate)
                Assert.Equal("checked_in", game.Server.State.FindMatch("m-live-1").m.entries.First(e => e.player_id == Ava).ready_status);
            game.WaitFor("[PHOTON] Joined Lobby.");
            game.WaitFor("Joined: LIVE-01");
            game.WaitFor("[Player] Scene loaded: spacircuit");
            game.WaitFor("Player joined in room : LIVE-01");
        }

        /// <summary>D7: the fixtures screen opens on the dropdown's first tournament; the dropdown's search finds another
        /// and picking it lists its fixtures; the fixtures search narrows them.</summary>
        [Fact]
        public async Task D7_fixtures_dropdown_and_search()
        {
            await using var game = await SignedIn();
            game.Send("tap MyFixtureTab");
            var first = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count > 0, "the first tournament's fixtures");
            Assert.Contains(first, l => l.Contains("chooseTournamentButton [Button] \"Time Trial Masters\""));
            Assert.Equal(new[] { "TIME TRIAL" }, Texts(first, "/fixtureContentParent/", "/stageText"));

            game.Send("tap chooseTournamentButton");
            game.Send("type TournamentPopupSearchInput autumn");
            var rows = ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").SequenceEqual(new[] { "Autumn Grand Prix" }), "the dropdown's search result");
            game.Send("tap itemButton");
            var autumn = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 3, "Autumn Grand Prix's fixtures");
            Assert.Equal(new[] { "GROUP STAGE", "GROUP STAGE", "FINAL" }, Texts(autumn, "/fixtureContentParent/", "/stageText"));
            Assert.Equal(new[] { "Group A", "Group B" }, Texts(autumn, "/fixtureContentParent/", "/groupNameText"));
            Assert.DoesNotContain(autumn, l => l.Contains("dropdownPopupPanel/"));

            game.Send("type fixtureListingScreen/searchInputField Group B");
            var groupB = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 1, "the searched fixture");
            Assert.Equal(new[] { "Group B" }, Texts(groupB, "/fixtureContentParent/", "/groupNameText"));
            Assert.Contains("\"search_key\": \"Group B\"", game.Log);
        }

        /// <summary>D8: a finished fixture's post-match opens the summary of its kind: time trial attempts, a window
        /// round, and a knockout race with its players in finishing order.</summary>
        [Fact]
        public async Task D8_post_match_summaries()
        {
            await using var game = await SignedIn(seed =>
            {
                var tt = seed.tournaments.First(t => t.id == "trn-tt-masters").stages[0].matches[0];
                tt.end_at = State.Iso(DateTime.UtcNow.AddMinutes(-1));
                var window = seed.tournaments.First(t => t.id == "trn-window-challenge").stages[0];
                window.matches.RemoveAt(1);
                window.matches[0].end_at = tt.end_at;
            });
            static List<string> Rows(List<string> s) => Texts(s, "postMatchSummary/contentParent/", "/playerNameText");

            game.Send("tap MyFixtureTab");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "TIME TRIAL" }), "the time trial fixture");
            game.Send("tap postMatchButton");
            var timeTrial = ShowWhen(game, s => Rows(s).Count == 2, "the time trial summary");
            Assert.Equal(new[] { "Eli Novak", "Ava Rossi" }, Rows(timeTrial));
            Assert.Equal(new[] { "1/3", "0/3" }, Texts(timeTrial, "postMatchSummary/contentParent/", "/totalLapText"));

            void Pick(string search)
            {
                game.Send("tap MyFixtureTab");
                ShowWhen(game, s => s.Any(l => l.Contains("/chooseTournamentButton [Button]")), "the fixtures screen");
                game.Send("tap chooseTournamentButton");
                game.Send("type TournamentPopupSearchInput " + search);
                ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").Count == 1, "one tournament in the dropdown");
                game.Send("tap itemButton");
            }

            Pick("window");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "WINDOW ROUNDS" }), "the window fixture");
            game.Send("tap postMatchButton");
            var window = ShowWhen(game, s => Rows(s).Contains("Dev Patel"), "the window summary");
            Assert.Equal("Dev Patel", Rows(window).First());

            Pick("autumn");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 3, "Autumn Grand Prix's fixtures");
            game.Send("type fixtureListingScreen/searchInputField Final");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "FINAL" }), "the final");
            game.Send("tap postMatchButton");
            var final = ShowWhen(game, s => Rows(s).Count == 4, "the final's summary");
            Assert.Equal(new[] { "Ava Rossi", "Dev Patel", "Ben Okafor", "Eli Novak" }, Rows(final));
            Assert.Equal(new[] { "28", "20", "15", "14" }, Texts(final, "postMatchSummary/contentParent/", "/playerTotalPointsText"));
        }

        static void OpenFinished(GameRun game, string search, string shownName)
        {
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "PastTab", s => Cards(s).Count == 2, "the past tournaments");
            game.Send("call TournamentListingController.SearchIconClick");
            game.Send("type searchInputField " + search);
            ShowWhen(game, s => Cards(s, "/searchListingContent/").Count == 1, "one search result");
            game.Send("tap viewResultButtonLeft");
            ShowWhen(game, s => s.Any(l => l.Contains("viewResultScreen/tournamentNameText") && l.Contains(shownName)), "the result screen");
        }

        /// <summary>D9: the detail's view-stages lists each stage with its type, track and laps.</summary>
        [Fact]
        public async Task D9_stages_and_rounds()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "autumn", "Autumn grand prix");
            ShowWhen(game, s => s.Any(l => l.Contains("viewInfoPanel/tournamentName [")), "the detail");
            game.Send("call SingleTournamentDetailScreenUIScript.OnClickViewStages");
            var stages = ShowWhen(game, s => Texts(s, "viewStagePopup/", "/StageName").Count == 2, "the stages");
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(stages, "viewStagePopup/", "/StageName"));
            Assert.Equal(new[] { "Group", "Lakeside Ring", "3", "Knockout", "Spa Circuit", "3" }, Texts(stages, "viewStagePopup/", "/ValueSections/Value"));
            Assert.Equal(new[] { "1" }, Texts(stages, "viewStagePopup/", "/RoundNo"));
        }

        /// <summary>D10: notify me on a tournament whose registration opens tomorrow offers the reminder times that fit
        /// before it; confirming sets the reminder on the server, a second one is refused.</summary>
        [Fact]
        public async Task D10_notify_me()
        {
            await using var game = await SignedIn(seed =>
                seed.tournaments.First(t => t.id == "trn-spring-open").registration_start_date = State.Iso(DateTime.UtcNow.AddHours(2).AddMinutes(30)));
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            game.Send("tap notifyMeBtnRef");
            var popup = ShowWhen(game, s => s.Any(l => l.Contains("notifyMePopup/reminderTimeDropdown") && !l.Contains("options=0")), "the reminder times");
            Assert.Contains(popup, l => l.Contains("notifyMePopup/reminderTimeDropdown [TMP_Dropdown] \"5 MINUTES\" value=0 options=5"));

            game.Send("type reminderTimeDropdown 1 HOUR");
            game.Send("tap emailSelectionButton");
            game.Send("tap notifyMePopup/confirmButton");
            ShowWhen(game, s => s.Any(l => l.Contains("notifyCallBackPopupText") && l.Contains("Your reminder has been set successfully.")), "the reminder set");
            lock (game.Server.State.Gate)
            {
                var reminder = game.Server.State.User(Ava).reminders.Single();
                Assert.Equal(("trn-spring-open", 60, false), (reminder.tournament_id, reminder.timer_duration, reminder.is_start_reminder));
                Assert.Contains("email", reminder.notification);
            }
            game.Send("tap notifyMePopup/confirmButton");
            ShowWhen(game, s => s.Any(l => l.Contains("notifyCallBackPopupText") && l.Contains("Tournament reminder already exists")), "the second reminder refused");
        }

        /// <summary>D11: the result tabs of the finished solo tournament: final results, round summary, points
        /// breakdown, participants, winners with search, current standings round- and stage-wise.</summary>
        [Fact]
        public async Task D11_results_tabs()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "autumn", "Autumn grand prix");

            game.Send("tap finalResultsBtn");
            var final = ShowWhen(game, s => Texts(s, "leaderboardParent/", "/pointsText").Count == 6, "the final results");
            Assert.Equal(new[] { "56", "48", "34", "33", "17", "15" }, Texts(final, "leaderboardParent/", "/pointsText"));
            Assert.StartsWith("ScreenCanvas/viewResultScreen/leaderboardParent/ViewResultScript.leaderboardEntryPrefab(Clone) [Button] \"Ava Rossi\"",
                final.First(l => l.Contains("leaderboardParent/")));

            game.Send("tap roundSummaryBtn");
            var rounds = ShowWhen(game, s => Texts(s, "groupParent/", "/playerNameText").Count == 6, "the round summary");
            Assert.Equal(new[] { "Group A", "Group B" }, Texts(rounds, "groupParent/", "/groupNameText"));
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(rounds, "roundSummaryStageParent/", "/stageNameText"));

            game.Send("tap pointsBreakdownBtn");
            var points = ShowWhen(game, s => Texts(s, "roundsParent/", "/stageNameText").Count == 2, "the points breakdown");
            Assert.Equal(new[] { "GROUP STAGE", "FINAL" }, Texts(points, "roundsParent/", "/stageNameText"));
            Assert.Equal(new[] { "+1", "+1" }, Texts(points, "roundsParent/", "/fastLapText"));
            Assert.Contains(points, l => l.Contains("viewResultScreen/footerTotalPointsText") && l.Contains("56 PTS"));

            game.Send("tap participantsBtn");
            var participants = ShowWhen(game, s => Texts(s, "playersParent/", "/playerNameText").Count == 3, "the participants");
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(participants, "participantsContentParent/", "/stageNameText"));
            Assert.Equal(new[] { "Ava Rossi", "Ben Okafor", "Chen Li" }, Texts(participants, "playersParent/", "/playerNameText"));

            game.Send("tap winnerBtn");
            ShowWhen(game, s => Texts(s, "winnersPanel/mainParent/", "/headingText").Count == 3, "the winners");
            game.Send("type winnersPanel/searchInputField dev");
            var winners = ShowWhen(game, s => Texts(s, "winnersPanel/mainParent/", "/headingText").Count == 1, "the searched winner");
            Assert.Equal(new[] { "Runner-up" }, Texts(winners, "winnersPanel/mainParent/", "/headingText"));
            Assert.Equal(new[] { "Player Name : Dev Patel" }, Texts(winners, "winnersPanel/mainParent/", "/playerNameText"));

            game.Send("tap currentStandingsBtn");
            var roundWise = ShowWhen(game, s => Texts(s, "groupAndRacerListContent/", "/playerPositionText").Count == 3, "the round-wise standings");
            Assert.Equal(new[] { "#1", "#2", "#3" }, Texts(roundWise, "groupAndRacerListContent/", "/playerPositionText"));
            Assert.Equal(new[] { "28 pts", "18 pts", "17 pts" }, Texts(roundWise, "groupAndRacerListContent/", "/playerPointsText"));
            game.Send("call ViewCurrentStandingsUIScript.OnStagesClicked");
            var stageWise = ShowWhen(game, s => Texts(s, "groupAndRacerListContentForStageWise/", "/bestLapText").Count == 3, "the stage-wise standings");
            Assert.Equal(new[] { "Best Lap: 01:01.400", "Best Lap: 01:02.000", "Best Lap: 01:03.200" }, Texts(stageWise, "groupAndRacerListContentForStageWise/", "/bestLapText"));
            Assert.Contains(stageWise, l => l.Contains("currentStandingsPanel/stageNameeTextForRounds") && l.Contains("Qualifier standings - Group Stage"));
        }

        /// <summary>D11, team tournament: the final results' team tab and the participants' team pop-up with its squad.</summary>
        [Fact]
        public async Task D11_team_results_and_squad_popup()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "clash", "Team clash");

            game.Send("tap finalResultsBtn");
            ShowWhen(game, s => s.Any(l => l.Contains("leaderboardParent/ViewResultScript.leaderboardEntryPrefab(Clone) [Button]")), "the player results");
            game.Send("call ViewResultScript.OnTeamClick");
            var teams = ShowWhen(game, s => s.Count(l => l.Contains("leaderboardParent/ViewResultScript.teamLeaderboardPrefab(Clone) [Button]")) == 2, "the team results");
            Assert.Equal(new[] { "\"Bolt Motorsport\"", "\"Apex Racing\"" }, teams.Where(l => l.Contains("teamLeaderboardPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Value));
            Assert.Equal(new[] { "57", "42" }, Texts(teams, "leaderboardParent/", "/pointsText"));

            game.Send("tap participantsBtn");
            var squads = ShowWhen(game, s => Texts(s, "playersParent/", "/playerNameText").Count == 2, "the teams");
            Assert.Equal(new[] { "Bolt Motorsport", "Apex Racing" }, Texts(squads, "playersParent/", "/playerNameText"));
            game.Send("tap playersParent/ViewResultScript.playerPrefab(Clone)/button");   // the last team: Apex Racing
            var popup = ShowWhen(game, s => Texts(s, "teamPlayerListPopup/activePlayersParent/", "/playerNameText").Count == 3, "Apex Racing's squad");
            Assert.Equal(new[] { "Ava Rossi", "Ben Okafor", "Chen Li" }, Texts(popup, "teamPlayerListPopup/activePlayersParent/", "/playerNameText"));
        }
    }
}
