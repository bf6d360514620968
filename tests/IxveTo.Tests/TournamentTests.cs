/*
 * Drives the tournament screens end to end and checks the rules behind them. TournamentTests
 * starts a signed-in game on a fresh data directory, optionally changing the seed first. It then
 * sends text commands ("tap", "call", "type") and polls the list of shown objects, each line a
 * path, a type in brackets and a quoted text, until a predicate holds. It also reads the server's
 * State, always under its Gate lock, to confirm what the screens reported. TournamentRuleTests
 * needs no game: it calls the static parsers, the feature and fixture logic and the formatters
 * directly. Their times are relative to a fixed instant, so results never depend on the clock.
 */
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
    /// The tournament screens, run from the Player signed in as Ava (a returning user of the seed) against the
    /// server stand-in, through the list, detail, registration, check-in, fixtures and result screens.
    /// </summary>
    public class TournamentTests : IDisposable
    {
        /// <summary>
        /// Server-side user id of the signed-in player. Registrations, favourites, reminders and
        /// match entries in the server State are looked up by it.
        /// </summary>
        const string Ava = "usr-ava";
        /// <summary>
        /// Data directory created by SignedIn for this test instance and deleted by Dispose. It
        /// stays null if SignedIn never ran.
        /// </summary>
        string _data;

        /// <summary>
        /// Every UI test must start here before sending commands, because this sets _data and
        /// starts the game. The optional seed callback goes to StartOnAsync together with the
        /// directory, so a test can alter tournaments, stages or matches for that run only.
        /// </summary>
        async Task<GameRun> SignedIn(Action<Seed> seed = null)
        {
            _data = GameRun.SignedInData();
            var game = await GameRun.StartOnAsync(_data, seed);
            // Waiting for the dashboard to open ensures sign-in has finished before the first tap
            // is sent. Without this wait, a command could reach a screen that is not there yet.
            game.WaitFor("FLOW : Opening Dashboard Screen");
            return game;
        }

        /// <summary>
        /// Removes the test's data directory recursively. Any failure to delete is swallowed, so
        /// cleanup never turns a test result into an error. Nothing is attempted when _data is
        /// null.
        /// </summary>
        public void Dispose()
        {
            try { if (_data != null) System.IO.Directory.Delete(_data, true); } catch (Exception) { }
        }

        /// <summary>
        /// Captures the shown text between the first and the last double quote of a line. It is
        /// greedy, so text that itself contains quotes stays whole. For example, a line ending
        /// [Text] "Live Cup" gives Live Cup in group 1.
        /// </summary>
        static readonly Regex Quoted = new Regex("\"(.*)\"");

        /// <summary>The texts shown by the objects whose path ends so (e.g. "/tournamentNameText"), under a path part.</summary>
        static List<string> Texts(List<string> shown, string under, string ending) =>
            shown.Where(l => l.Contains(under) && Regex.IsMatch(l, Regex.Escape(ending) + @" \[")).Select(l => Quoted.Match(l).Groups[1].Value).ToList();

        /// <summary>
        /// Names of the tournament cards in shown order. By default they come from the main list's
        /// item container; passing "/searchListingContent/" reads the search panel instead, so the
        /// two lists can be checked apart.
        /// </summary>
        static List<string> Cards(List<string> shown, string container = "/itemContainer/") => Texts(shown, container, "/tournamentNameText");

        /// <summary>Shows until <paramref name="ok"/> holds for what is shown.</summary>
        static List<string> ShowWhen(GameRun game, Func<List<string>, bool> ok, string what, int seconds = 40) =>
            game.ShowWhen(ok, what, seconds);

        /// <summary>
        /// Server-side counterpart of ShowWhen: it polls every 200 ms until the predicate holds for
        /// State, with a default limit of 30 seconds. On timeout it throws with the tail of the
        /// game log attached.
        /// </summary>
        static void Until(GameRun game, Func<State, bool> ok, string what, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                // The predicate runs while holding State.Gate, the same lock the tests take before
                // reading State directly. A check therefore never sees the state while it is being
                // changed under that lock.
                lock (game.Server.State.Gate) if (ok(game.Server.State)) return;
                // The deadline is tested only after the predicate, so a condition that becomes
                // true right at the deadline still passes.
                if (DateTime.UtcNow > deadline) throw new TimeoutException("the server never had " + what + "; log:\n" + LogTail(game));
                Thread.Sleep(200);
            }
        }

        /// <summary>
        /// Keeps only log lines that start with "[", takes the last 60 of them and cuts each to 400
        /// characters. A 1000-character line therefore contributes its first 400. This keeps
        /// timeout messages readable.
        /// </summary>
        static string LogTail(GameRun game) => string.Join("\n", game.Log.Split('\n').Where(l => l.StartsWith("[")).TakeLast(60).Select(l => l.Length > 400 ? l.Substring(0, 400) : l));

        /// <summary>
        /// Taps a tab and waits for its list. The previous tab's cards may still be shown for a
        /// moment, so callers give predicates that also require a name of the old list to be
        /// absent. Otherwise the stale list could satisfy the wait.
        /// </summary>
        static List<string> Tab(GameRun game, string tab, Func<List<string>, bool> ok, string what)
        {
            game.Send("tap " + tab);
            return ShowWhen(game, ok, what);
        }

        /// <summary>Each tab asks for its list, the scroll to the end of the first page asks for the next, and the
        /// search panel lists what the search finds in the tab.</summary>
        [Fact]
        public async Task List_tabs_paging_and_search()
        {
            // Adds eight copies of the seeded Spring Open with new ids and names and no
            // registrations. With the six seeded tournaments this makes 14, more than one page of
            // 10.
            await using var game = await SignedIn(seed =>
            {
                var spring = seed.tournaments.First(t => t.id == "trn-spring-open");
                for (int i = 1; i <= 8; i++)
                {
                    // The JSON round trip builds new objects, so clearing the copy's registrations
                    // leaves the seeded tournament's list untouched.
                    var copy = JsonConvert.DeserializeObject<Tournament>(JsonConvert.SerializeObject(spring));
                    copy.id = "trn-summer-" + i;
                    copy.name = "Summer Series " + i;
                    copy.registrations.Clear();
                    seed.tournaments.Add(copy);
                }
            });

            game.Send("tap TournamentTab");
            // Only the first page of 10 of the 14 tournaments arrives at first. The first three
            // are the ongoing ones in seed order.
            var all = ShowWhen(game, s => Cards(s).Count == 10, "the first page of 10 cards");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters" }, Cards(all).Take(3));
            game.Send("call TournamentListingController.RequestTournamentDataFromServer");   // what the scroll to the end of the list calls
            // The second request appends the remaining 4, giving 10 + 4 = 14 cards. The last two
            // are the past tournaments.
            all = ShowWhen(game, s => Cards(s).Count == 14, "the second page appended");
            Assert.Equal(new[] { "Autumn Grand Prix", "Team Clash" }, Cards(all).TakeLast(2));
            // Fourteen distinct names prove the appended page repeats no card from the first.
            Assert.Equal(14, Cards(all).Distinct().Count());

            // The predicate requires an ongoing name to be gone, so the All tab's stale list
            // cannot pass as the Past tab.
            var past = Tab(game, "PastTab", s => Cards(s).Contains("Team Clash") && !Cards(s).Contains("Live Cup"), "the past tournaments");
            Assert.Equal(new[] { "Autumn Grand Prix", "Team Clash" }, Cards(past));
            var ongoing = Tab(game, "OngoingTab", s => Cards(s).Contains("Live Cup") && !Cards(s).Contains("Team Clash"), "the ongoing tournaments");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters" }, Cards(ongoing));
            var upcoming = Tab(game, "UpcomingTab", s => Cards(s).Contains("Spring Open") && !Cards(s).Contains("Live Cup"), "the upcoming tournaments");
            // Nine upcoming cards: the seeded Spring Open plus the eight copies added above.
            Assert.Equal(9, Cards(upcoming).Count);
            // My tournaments holds the ongoing and past ones but not Spring Open. The seed has no
            // registration of this user there, which the registration test also confirms before
            // registering.
            var mine = Tab(game, "MyTournamentsTab", s => Cards(s).Contains("Live Cup") && !Cards(s).Contains("Spring Open"), "Ava's tournaments");
            Assert.Equal(new[] { "Live Cup", "Window Challenge", "Time Trial Masters", "Autumn Grand Prix", "Team Clash" }, Cards(mine));
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Ava's favourite");
            // An empty tab is recognised by having no cards and by showing the noDataAvailableText
            // object. Zero cards alone could also mean the list has not loaded yet.
            var offline = Tab(game, "OfflineTab", s => Cards(s).Count == 0 && s.Any(l => l.Contains("noDataAvailableText")), "the empty offline tab");
            Assert.Contains(offline, l => l.Contains("noDataAvailableText") && l.Contains("No Offline Tournament Available"));

            // Returns to the All tab so the search starts from the full first page.
            Tab(game, "AllTab", s => Cards(s).Count == 10, "the first page again");
            game.Send("call TournamentListingController.SearchIconClick");
            game.Send("type searchInputField spring");
            // Search results live under a separate container, so Cards reads them with the search
            // panel's path.
            var found = ShowWhen(game, s => Cards(s, "/searchListingContent/").Count > 0, "the search results");
            Assert.Equal(new[] { "Spring Open" }, Cards(found, "/searchListingContent/"));
            Assert.Empty(Cards(found));   // the list behind the search panel is hidden
        }

        /// <summary>The card's star favourites the tournament on the server and lists it under my favourites; the
        /// highlighted star takes it off again.</summary>
        [Fact]
        public async Task Favourite_and_unfavourite()
        {
            await using var game = await SignedIn();
            game.Send("tap TournamentTab");
            // The unchanged seed shows six cards on the first page, fewer than the page size.
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            var upcoming = Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            // An unfavourited card shows the plain favouriteIcon. Its highlighted variant appears
            // only after favouriting, as checked below.
            Assert.Contains(upcoming, l => l.EndsWith("parentOneFields/favouriteIcon [Button]"));

            game.Send("tap favouriteIcon");
            // Waits until the server has recorded the favourite before opening the favourites tab.
            // That tab's list must already include it.
            Until(game, s => s.User(Ava).favourites.Contains("trn-spring-open"), "Spring Open among Ava's favourites");
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup", "Spring Open" }), "both favourites");

            // After favouriting, the same card swaps its plain star for favouriteHighlightIcon,
            // which is the one tapped to undo.
            upcoming = Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            Assert.Contains(upcoming, l => l.EndsWith("parentOneFields/favouriteHighlightIcon [Button]"));
            game.Send("tap favouriteHighlightIcon");
            Until(game, s => !s.User(Ava).favourites.Contains("trn-spring-open"), "Spring Open off Ava's favourites");
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Live Cup alone");
        }

        /// <summary>
        /// Shared path to Spring Open's detail: list, Upcoming tab, then the card's left view
        /// button. The detail header shows the name as "Spring open", so the wait matches that
        /// casing rather than the card's.
        /// </summary>
        static List<string> OpenSpringOpenDetail(GameRun game)
        {
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            game.Send("tap viewResultButtonLeft");
            return ShowWhen(game, s => s.Any(l => l.Contains("viewInfoPanel/tournamentName [") && l.Contains("Spring open")), "Spring Open's detail");
        }

        /// <summary>A card's view button opens the result screen on the tournament's detail.</summary>
        [Fact]
        public async Task Tournament_detail()
        {
            await using var game = await SignedIn();
            var detail = OpenSpringOpenDetail(game);
            // Single throws if the named field is missing or appears more than once under
            // viewInfoPanel, so each assertion also checks there is exactly one such field.
            string Text(string name) => Texts(detail, "viewInfoPanel/", "/" + name).Single();
            Assert.Equal("Registration is open: one knockout round at Spa.", Text("tournamentDescription"));
            Assert.Equal("$500", Text("prizePoolAmt"));
            // The seed has one registration here. The success pop-up later shows 2 after this user
            // registers.
            Assert.Equal("1", Text("playerRegisteredCount"));
            Assert.Equal("online", Text("tournamentModeTop"));
            Assert.Contains(detail, l => l.Contains("viewInfoPanel/registerBtn [Button] \"Register Now\""));
            Assert.Contains(detail, l => l.Contains("viewResultScreen/tourStatusText") && l.Contains("TOURNAMENT PUBLISHED"));
        }

        /// <summary>Register shows Ava's car and driver first; without the rules accepted it is refused on screen;
        /// accepted, the server registers her and the success pop-up shows; a second registration shows the failed one.</summary>
        [Fact]
        public async Task Register_solo_then_again()
        {
            await using var game = await SignedIn();
            OpenSpringOpenDetail(game);

            // Register is reached through a direct call to the detail script's handler rather than
            // a tap.
            game.Send("call SingleTournamentDetailScreenUIScript.OnRegisterClicked");
            // The register pop-up lists the user's cars and drivers. The first driver row is the
            // one checked.
            var popup = ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/carListContent/")), "the cars and drivers");
            Assert.Equal(new[] { "F1-75-V 0.1", "F1-75-V 0.2", "F10-V 0.1" },
                popup.Where(l => l.Contains("carListContent/TournamentRegisterPopup.carListPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Groups[1].Value));
            Assert.Equal("Mia Stone", popup.Where(l => l.Contains("driverListContent/TournamentRegisterPopup.driverListPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Groups[1].Value).First());

            // The first toggle tap leaves the rules unaccepted, which the error then shows. The
            // second tap further down accepts them.
            game.Send("tap privacyPolicyToggle");
            game.Send("tap confirmRegisterButton");
            ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/errorText") && l.Contains("Please accept Tournament rules")), "the rules error");
            // A refusal on screen must leave no registration on the server, so RegistrationOf must
            // return null for this user and tournament.
            lock (game.Server.State.Gate) Assert.Null(game.Server.State.RegistrationOf(game.Server.State.Tournament("trn-spring-open"), game.Server.State.User(Ava)));

            game.Send("tap privacyPolicyToggle");
            game.Send("tap confirmRegisterButton");
            // The success pop-up's register count is the seeded one plus this registration, 2.
            var success = ShowWhen(game, s => s.Any(l => l.StartsWith("Popups/tournamentRegisterSuccess/tournamentName")), "the success pop-up");
            Assert.Contains(success, l => l.StartsWith("Popups/tournamentRegisterSuccess/tournamentRegisterCount") && l.EndsWith("\"2\""));
            // The server stores the new registration as approved, not pending.
            lock (game.Server.State.Gate) Assert.Equal("approved", game.Server.State.RegistrationOf(game.Server.State.Tournament("trn-spring-open"), game.Server.State.User(Ava)).status);

            // A download-assets pop-up is dismissed first; only then is the success pop-up's back
            // button tapped to return to the list.
            game.Send("tap downloadAssetsPopup/cancelButton");
            game.Send("tap tournamentRegisterSuccess/backToAllTournamentsButton");
            // Waits both for the six cards and for every success pop-up object to be gone, so the
            // next detail opens from a clean list.
            ShowWhen(game, s => Cards(s).Count == 6 && !s.Any(l => l.StartsWith("Popups/tournamentRegisterSuccess/")), "the tournament list");
            OpenSpringOpenDetail(game);
            game.Send("tap tournamentRegisterSuccess/closeButton");
            game.Send("call SingleTournamentDetailScreenUIScript.OnRegisterClicked");
            ShowWhen(game, s => s.Any(l => l.Contains("tournamentRegisterPopup/confirmRegisterButton")), "the register pop-up again");
            // The rules toggle is not touched this time. Confirming a second registration for an
            // already registered user brings up the failed pop-up instead of success.
            game.Send("tap confirmRegisterButton");
            var failed = ShowWhen(game, s => s.Any(l => l.StartsWith("Popups/tournamentRegisterFailed/headingText")), "the failed pop-up");
            Assert.Contains(failed, l => l.StartsWith("Popups/tournamentRegisterFailed/headingText") && l.Contains("Registration Failed"));
        }

        /// <summary>The live card's check-in opens the check-in screen; checking in is recorded on the
        /// server and the lobby connects through Photon, joins the match's room and loads the track scene.</summary>
        [Fact]
        public async Task Check_in_then_lobby_joins_the_room_and_loads_the_track()
        {
            // Moves Live Cup's first match to five minutes ahead, so the card is built with a
            // match about to start and offers check-in.
            await using var game = await SignedIn(seed =>
                seed.tournaments.First(t => t.id == "trn-live-cup").stages[0].matches[0].start_at = State.Iso(DateTime.UtcNow.AddMinutes(5)));
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            // Live Cup is the user's only favourite, which makes it the lone card on that tab and
            // its check-in button unambiguous.
            Tab(game, "MyFavouriteTab", s => Cards(s).SequenceEqual(new[] { "Live Cup" }), "Live Cup alone");
            game.Send("tap checkInBtnRef");
            var screen = ShowWhen(game, s => s.Any(l => l.Contains("checkInScreen/checkInStatusTitleText") && l.Contains("READY TO CHECK-IN")), "the check-in screen");
            Assert.Contains(screen, l => l.Contains("checkInScreen/tournamentNameText") && l.Contains("Live Cup"));
            // The check-in screen shows the user's car as well as the tournament name.
            Assert.Contains(screen, l => l.Contains("checkInScreen/carNameText") && l.Contains("F1-75-V 0.1"));

            // The check-in is sent through the controller's handler. The log line that follows
            // confirms it before the server state is read.
            game.Send("call CheckInScreenController.OnClickCheckIn");
            game.WaitFor("CHECK-IN SUCCESS");
            lock (game.Server.State.Gate)
                Assert.Equal("checked_in", game.Server.State.FindMatch("m-live-1").m.entries.First(e => e.player_id == Ava).ready_status);
            // These waits are in order: the lobby is joined, then the match room named LIVE-01,
            // then the track scene loads, and the room reports a joined player.
            game.WaitFor("[PHOTON] Joined Lobby.");
            game.WaitFor("Joined: LIVE-01");
            game.WaitFor("[Player] Scene loaded: spacircuit");
            game.WaitFor("Player joined in room : LIVE-01");
        }

        /// <summary>The fixtures screen opens on the dropdown's first tournament; the dropdown's search finds another
        /// and picking it lists its fixtures; the fixtures search narrows them.</summary>
        [Fact]
        public async Task Fixtures_dropdown_and_search()
        {
            await using var game = await SignedIn();
            game.Send("tap MyFixtureTab");
            // The fixtures screen opens on the dropdown's first tournament, Time Trial Masters,
            // which has one time-trial fixture.
            var first = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count > 0, "the first tournament's fixtures");
            Assert.Contains(first, l => l.Contains("chooseTournamentButton [Button] \"Time Trial Masters\""));
            Assert.Equal(new[] { "TIME TRIAL" }, Texts(first, "/fixtureContentParent/", "/stageText"));

            game.Send("tap chooseTournamentButton");
            // The dropdown lists five tournaments before any search.
            ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").Count == 5, "the dropdown's list");
            game.Send("type TournamentPopupSearchInput autumn");
            var rows = ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").SequenceEqual(new[] { "Autumn Grand Prix" }), "the dropdown's search result");
            // After the search one row remains, so the single itemButton tap picks Autumn Grand
            // Prix.
            game.Send("tap itemButton");
            // Autumn Grand Prix has two group fixtures and one final. Only the group fixtures
            // carry a group name, so three stage texts but two group names.
            var autumn = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 3, "Autumn Grand Prix's fixtures");
            Assert.Equal(new[] { "GROUP STAGE", "GROUP STAGE", "FINAL" }, Texts(autumn, "/fixtureContentParent/", "/stageText"));
            Assert.Equal(new[] { "Group A", "Group B" }, Texts(autumn, "/fixtureContentParent/", "/groupNameText"));
            // Picking a tournament closes the dropdown panel.
            Assert.DoesNotContain(autumn, l => l.Contains("dropdownPopupPanel/"));

            // The fixtures search box is named by its screen path, because the tournament list's
            // search box shares the name searchInputField.
            game.Send("type fixtureListingScreen/searchInputField Group B");
            var groupB = ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 1, "the searched fixture");
            Assert.Equal(new[] { "Group B" }, Texts(groupB, "/fixtureContentParent/", "/groupNameText"));
            // The search is sent to the server: the logged request body carries the typed text as
            // search_key.
            Assert.Contains("\"search_key\": \"Group B\"", game.Log);
        }

        /// <summary>A finished fixture's post-match opens the summary of its kind: time trial attempts, a window
        /// round, and a knockout race with its players in finishing order.</summary>
        [Fact]
        public async Task Post_match_summaries()
        {
            // Ends the time-trial match a minute ago and leaves the window stage with a single
            // match ending at the same time. Both fixtures are finished and show a post-match
            // button.
            await using var game = await SignedIn(seed =>
            {
                var tt = seed.tournaments.First(t => t.id == "trn-tt-masters").stages[0].matches[0];
                tt.end_at = State.Iso(DateTime.UtcNow.AddMinutes(-1));
                var window = seed.tournaments.First(t => t.id == "trn-window-challenge").stages[0];
                window.matches.RemoveAt(1);
                window.matches[0].end_at = tt.end_at;
            });
            // Player names of the post-match summary rows, in shown order.
            static List<string> Rows(List<string> s) => Texts(s, "postMatchSummary/contentParent/", "/playerNameText");

            game.Send("tap MyFixtureTab");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "TIME TRIAL" }), "the time trial fixture");
            game.Send("tap postMatchButton");
            // The time trial summary has two rows. Its total-lap texts are attempts used out of
            // attempts allowed, 1/3 and 0/3.
            var timeTrial = ShowWhen(game, s => Rows(s).Count == 2, "the time trial summary");
            Assert.Equal(new[] { "Eli Novak", "Ava Rossi" }, Rows(timeTrial));
            Assert.Equal(new[] { "1/3", "0/3" }, Texts(timeTrial, "postMatchSummary/contentParent/", "/totalLapText"));

            // Reopens the fixtures screen, filters the dropdown with the given text and picks the
            // result. The search must leave exactly one tournament, or the wait times out.
            void Pick(string search)
            {
                game.Send("tap MyFixtureTab");
                ShowWhen(game, s => s.Any(l => l.Contains("/chooseTournamentButton [Button]")), "the fixtures screen");
                game.Send("tap chooseTournamentButton");
                ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").Count == 5, "the dropdown's list");
                game.Send("type TournamentPopupSearchInput " + search);
                ShowWhen(game, s => Texts(s, "dropdownPopupPanel/", "/tournamentNameText").Count == 1, "one tournament in the dropdown");
                game.Send("tap itemButton");
            }

            Pick("window");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "WINDOW ROUNDS" }), "the window fixture");
            game.Send("tap postMatchButton");
            // The window round's summary is awaited by a player's presence; the row order is then
            // checked by its first name.
            var window = ShowWhen(game, s => Rows(s).Contains("Dev Patel"), "the window summary");
            Assert.Equal("Dev Patel", Rows(window).First());

            Pick("autumn");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").Count == 3, "Autumn Grand Prix's fixtures");
            // Narrows Autumn Grand Prix's three fixtures to the final, so the only postMatchButton
            // shown belongs to it.
            game.Send("type fixtureListingScreen/searchInputField Final");
            ShowWhen(game, s => Texts(s, "/fixtureContentParent/", "/stageText").SequenceEqual(new[] { "FINAL" }), "the final");
            game.Send("tap postMatchButton");
            var final = ShowWhen(game, s => Rows(s).Count == 4, "the final's summary");
            // Knockout rows come in finishing order, and their total points fall in the same
            // order: 28, 20, 15, 14.
            Assert.Equal(new[] { "Ava Rossi", "Dev Patel", "Ben Okafor", "Eli Novak" }, Rows(final));
            Assert.Equal(new[] { "28", "20", "15", "14" }, Texts(final, "postMatchSummary/contentParent/", "/playerTotalPointsText"));
        }

        /// <summary>
        /// Shared path to a finished tournament's result screen. The Past tab holds two
        /// tournaments, the search must leave one, and its left view button opens the result
        /// screen. The name is matched in the screen's own casing.
        /// </summary>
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

        /// <summary>The detail's view-stages lists each stage with its type, track and laps.</summary>
        [Fact]
        public async Task Stages_and_rounds()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "autumn", "Autumn grand prix");
            // The result screen's info panel must be shown before the view-stages handler is
            // called.
            ShowWhen(game, s => s.Any(l => l.Contains("viewInfoPanel/tournamentName [")), "the detail");
            game.Send("call SingleTournamentDetailScreenUIScript.OnClickViewStages");
            var stages = ShowWhen(game, s => Texts(s, "viewStagePopup/", "/StageName").Count == 2, "the stages");
            // Autumn Grand Prix has two stages, listed in stage order.
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(stages, "viewStagePopup/", "/StageName"));
            // Each stage contributes three values, type then track then laps, so two stages give
            // six values in a flat list.
            Assert.Equal(new[] { "Group", "Lakeside Ring", "3", "Knockout", "Spa Circuit", "3" }, Texts(stages, "viewStagePopup/", "/ValueSections/Value"));
            // One round number is shown for the two stages.
            Assert.Equal(new[] { "1" }, Texts(stages, "viewStagePopup/", "/RoundNo"));
        }

        /// <summary>Notify me on a tournament whose registration opens tomorrow offers the reminder times that fit
        /// before it; confirming sets the reminder on the server, a second one is refused.</summary>
        [Fact]
        public async Task Notify_me()
        {
            // Moves Spring Open's registration start to 2 h 30 min ahead. Notify me is offered
            // before registration opens, and reminder times must fit in that span.
            await using var game = await SignedIn(seed =>
                seed.tournaments.First(t => t.id == "trn-spring-open").registration_start_date = State.Iso(DateTime.UtcNow.AddHours(2).AddMinutes(30)));
            game.Send("tap TournamentTab");
            ShowWhen(game, s => Cards(s).Count == 6, "the list");
            Tab(game, "UpcomingTab", s => Cards(s).SequenceEqual(new[] { "Spring Open" }), "Spring Open alone");
            game.Send("tap notifyMeBtnRef");
            // The dropdown is first seen with no options, so the wait skips that state before
            // reading it.
            var popup = ShowWhen(game, s => s.Any(l => l.Contains("notifyMePopup/reminderTimeDropdown") && !l.Contains("options=0")), "the reminder times");
            // Five reminder times fit before the opening, and the first, 5 MINUTES, is preselected
            // as value 0.
            Assert.Contains(popup, l => l.Contains("notifyMePopup/reminderTimeDropdown [TMP_Dropdown] \"5 MINUTES\" value=0 options=5"));

            // Typing an option's text selects it. The server stores 1 HOUR as a timer duration of
            // 60.
            game.Send("type reminderTimeDropdown 1 HOUR");
            game.Send("tap emailSelectionButton");
            game.Send("tap notifyMePopup/confirmButton");
            ShowWhen(game, s => s.Any(l => l.Contains("notifyCallBackPopupText") && l.Contains("Your reminder has been set successfully.")), "the reminder set");
            lock (game.Server.State.Gate)
            {
                var reminder = game.Server.State.User(Ava).reminders.Single();
                // Exactly one reminder exists for Spring Open. It is not a start reminder, and the
                // chosen email channel is in its notification list.
                Assert.Equal(("trn-spring-open", 60, false), (reminder.tournament_id, reminder.timer_duration, reminder.is_start_reminder));
                Assert.Contains("email", reminder.notification);
            }
            // Confirming again for the same tournament is refused with the already-exists message.
            game.Send("tap notifyMePopup/confirmButton");
            ShowWhen(game, s => s.Any(l => l.Contains("notifyCallBackPopupText") && l.Contains("Tournament reminder already exists")), "the second reminder refused");
        }

        /// <summary>The result tabs of the finished solo tournament: final results, round summary, points
        /// breakdown, participants, winners with search, current standings round- and stage-wise.</summary>
        [Fact]
        public async Task Results_tabs()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "autumn", "Autumn grand prix");

            game.Send("tap finalResultsBtn");
            // Six final-result rows, with points in descending order. The first row is the
            // signed-in user's.
            var final = ShowWhen(game, s => Texts(s, "leaderboardParent/", "/pointsText").Count == 6, "the final results");
            Assert.Equal(new[] { "56", "48", "34", "33", "17", "15" }, Texts(final, "leaderboardParent/", "/pointsText"));
            Assert.StartsWith("ScreenCanvas/viewResultScreen/leaderboardParent/ViewResultScript.leaderboardEntryPrefab(Clone) [Button] \"Ava Rossi\"",
                final.First(l => l.Contains("leaderboardParent/")));

            game.Send("tap roundSummaryBtn");
            // The round summary shows six players across two groups, under the two stage headings.
            var rounds = ShowWhen(game, s => Texts(s, "groupParent/", "/playerNameText").Count == 6, "the round summary");
            Assert.Equal(new[] { "Group A", "Group B" }, Texts(rounds, "groupParent/", "/groupNameText"));
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(rounds, "roundSummaryStageParent/", "/stageNameText"));

            game.Send("tap pointsBreakdownBtn");
            var points = ShowWhen(game, s => Texts(s, "roundsParent/", "/stageNameText").Count == 2, "the points breakdown");
            Assert.Equal(new[] { "GROUP STAGE", "FINAL" }, Texts(points, "roundsParent/", "/stageNameText"));
            // Each stage row in the points breakdown shows a +1 fastest-lap bonus.
            Assert.Equal(new[] { "+1", "+1" }, Texts(points, "roundsParent/", "/fastLapText"));
            // The footer totals the user's points, 56, the same as the user's final-results row.
            Assert.Contains(points, l => l.Contains("viewResultScreen/footerTotalPointsText") && l.Contains("56 PTS"));

            game.Send("tap participantsBtn");
            // Three players are listed under the stage headings.
            var participants = ShowWhen(game, s => Texts(s, "playersParent/", "/playerNameText").Count == 3, "the participants");
            Assert.Equal(new[] { "Group Stage", "Final" }, Texts(participants, "participantsContentParent/", "/stageNameText"));
            Assert.Equal(new[] { "Ava Rossi", "Ben Okafor", "Chen Li" }, Texts(participants, "playersParent/", "/playerNameText"));

            game.Send("tap winnerBtn");
            ShowWhen(game, s => Texts(s, "winnersPanel/mainParent/", "/headingText").Count == 3, "the winners");
            game.Send("type winnersPanel/searchInputField dev");
            // Typing "dev" leaves a single winner card, the runner-up.
            var winners = ShowWhen(game, s => Texts(s, "winnersPanel/mainParent/", "/headingText").Count == 1, "the searched winner");
            Assert.Equal(new[] { "Runner-up" }, Texts(winners, "winnersPanel/mainParent/", "/headingText"));
            Assert.Equal(new[] { "Player Name : Dev Patel" }, Texts(winners, "winnersPanel/mainParent/", "/playerNameText"));

            game.Send("tap currentStandingsBtn");
            // Round-wise standings rank three players by points: 28, 18 and 17.
            var roundWise = ShowWhen(game, s => Texts(s, "groupAndRacerListContent/", "/playerPositionText").Count == 3, "the round-wise standings");
            Assert.Equal(new[] { "#1", "#2", "#3" }, Texts(roundWise, "groupAndRacerListContent/", "/playerPositionText"));
            Assert.Equal(new[] { "28 pts", "18 pts", "17 pts" }, Texts(roundWise, "groupAndRacerListContent/", "/playerPointsText"));
            // Stage-wise standings are switched to through the script's handler. They show each
            // racer's best lap in m:ss.fff form.
            game.Send("call ViewCurrentStandingsUIScript.OnStagesClicked");
            var stageWise = ShowWhen(game, s => Texts(s, "groupAndRacerListContentForStageWise/", "/bestLapText").Count == 3, "the stage-wise standings");
            Assert.Equal(new[] { "Best Lap: 01:01.400", "Best Lap: 01:02.000", "Best Lap: 01:03.200" }, Texts(stageWise, "groupAndRacerListContentForStageWise/", "/bestLapText"));
            // The panel object is named stageNameeTextForRounds; the test matches it as it stands.
            Assert.Contains(stageWise, l => l.Contains("currentStandingsPanel/stageNameeTextForRounds") && l.Contains("Qualifier standings - Group Stage"));
        }

        /// <summary>Mixed tournament: the participants tab lists the solo players when no team entered.</summary>
        [Fact]
        public async Task Mixed_participants_without_teams()
        {
            // Only the format type changes to mixed. With no team entries, the participants tab
            // must fall back to the same three solo players as the solo test.
            await using var game = await SignedIn(seed => seed.tournaments.Single(t => t.id == "trn-autumn-gp").format_type = "mixed");
            OpenFinished(game, "autumn", "Autumn grand prix");

            game.Send("tap participantsBtn");
            var participants = ShowWhen(game, s => Texts(s, "playersParent/", "/playerNameText").Count == 3, "the participants");
            Assert.Equal(new[] { "Ava Rossi", "Ben Okafor", "Chen Li" }, Texts(participants, "playersParent/", "/playerNameText"));
        }

        /// <summary>Team tournament: the final results' team tab and the participants' team pop-up with its squad.</summary>
        [Fact]
        public async Task Team_results_and_squad_popup()
        {
            await using var game = await SignedIn();
            OpenFinished(game, "clash", "Team clash");

            game.Send("tap finalResultsBtn");
            ShowWhen(game, s => s.Any(l => l.Contains("leaderboardParent/ViewResultScript.leaderboardEntryPrefab(Clone) [Button]")), "the player results");
            // The team tab is opened through the result script's handler after the player results
            // have shown.
            game.Send("call ViewResultScript.OnTeamClick");
            var teams = ShowWhen(game, s => s.Count(l => l.Contains("leaderboardParent/ViewResultScript.teamLeaderboardPrefab(Clone) [Button]")) == 2, "the team results");
            // Match.Value keeps the quote marks, unlike group 1 used elsewhere, so the expected
            // names include them.
            Assert.Equal(new[] { "\"Bolt Motorsport\"", "\"Apex Racing\"" }, teams.Where(l => l.Contains("teamLeaderboardPrefab(Clone) [Button]")).Select(l => Quoted.Match(l).Value));
            // Team points come in descending order, 57 then 42.
            Assert.Equal(new[] { "57", "42" }, Texts(teams, "leaderboardParent/", "/pointsText"));

            game.Send("tap participantsBtn");
            var squads = ShowWhen(game, s => Texts(s, "playersParent/", "/playerNameText").Count == 2, "the teams");
            Assert.Equal(new[] { "Bolt Motorsport", "Apex Racing" }, Texts(squads, "playersParent/", "/playerNameText"));
            game.Send("tap playersParent/ViewResultScript.playerPrefab(Clone)/button");   // the last team: Apex Racing
            // The squad pop-up lists the tapped team's three active players.
            var popup = ShowWhen(game, s => Texts(s, "teamPlayerListPopup/activePlayersParent/", "/playerNameText").Count == 3, "Apex Racing's squad");
            Assert.Equal(new[] { "Ava Rossi", "Ben Okafor", "Chen Li" }, Texts(popup, "teamPlayerListPopup/activePlayersParent/", "/playerNameText"));
        }
    }
}

namespace IxveTo.Tests
{
    /// <summary>
    /// The rules the tournament screens rest on: the server's status strings read into states, a card's state from its
    /// registration, dates and live match, the fixtures' check-in window and lifecycle, and the clocks they print.
    /// </summary>
    public class TournamentRuleTests
    {
        /// <summary>
        /// Fixed instant used as NowUtc in every context. All other times are offsets from it, so
        /// every expected timer value is exact.
        /// </summary>
        static readonly DateTime Now = new DateTime(2025, 3, 21, 12, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Parsing trims spaces and ignores case, and "declined" maps to Rejected. Empty, null and
        /// unknown words give None.
        /// </summary>
        [Theory]
        [InlineData("approved", RegistrationStatus.Approved)]
        [InlineData("  Pending ", RegistrationStatus.Pending)]
        [InlineData("DECLINED", RegistrationStatus.Rejected)]
        [InlineData("rejected", RegistrationStatus.Rejected)]
        [InlineData("", RegistrationStatus.None)]
        [InlineData(null, RegistrationStatus.None)]
        [InlineData("waitlisted", RegistrationStatus.None)]
        public void Registration_status_is_read_whatever_its_case_and_spelling(string raw, RegistrationStatus expected) =>
            Assert.Equal(expected, TournamentStatusParser.ParseRegistrationStatus(raw));

        /// <summary>
        /// Both spellings "canceled" and "cancelled" give Cancelled. Unknown words give Unknown for
        /// match and play states but None for the ready state, as does an empty ready string.
        /// </summary>
        [Theory]
        [InlineData("scheduled", "pending", "not_started", MatchStatus.Scheduled, ReadyStatus.Pending, GamePlayStatus.NotStarted)]
        [InlineData("Live", "checked_in", "started", MatchStatus.Live, ReadyStatus.CheckedIn, GamePlayStatus.Started)]
        [InlineData("canceled", "late", "disqualified", MatchStatus.Cancelled, ReadyStatus.Late, GamePlayStatus.Disqualified)]
        [InlineData("cancelled", "", "incompleted", MatchStatus.Cancelled, ReadyStatus.None, GamePlayStatus.Incompleted)]
        [InlineData("postponed", "ready", "paused", MatchStatus.Unknown, ReadyStatus.None, GamePlayStatus.Unknown)]
        public void Match_ready_and_play_states_are_read(string match, string ready, string play, MatchStatus m, ReadyStatus r, GamePlayStatus g)
        {
            Assert.Equal(m, TournamentStatusParser.ParseMatchStatus(match));
            Assert.Equal(r, TournamentStatusParser.ParseReadyStatus(ready));
            Assert.Equal(g, TournamentStatusParser.ParseGamePlayStatus(play));
        }

        /// <summary>
        /// A recognised stage name decides alone. With no usable name, the window flag is tested
        /// before the time-trial flag, and an unknown name gives Unknown even with both flags
        /// false.
        /// </summary>
        [Theory]
        [InlineData("knockout", true, true, StageType.Knockout)]     // a named stage wins over the flags
        [InlineData(" Group ", false, true, StageType.Group)]
        [InlineData("time_trial", false, false, StageType.TimeTrial)]
        [InlineData("", true, true, StageType.Window)]               // the window flag before the time-trial flag
        [InlineData(null, true, false, StageType.TimeTrial)]
        [InlineData("relay", false, false, StageType.Unknown)]
        public void Stage_type_comes_from_the_name_then_the_flags(string raw, bool timeTrial, bool window, StageType expected) =>
            Assert.Equal(expected, TournamentStatusParser.ParseStageType(raw, timeTrial, window));

        /// <summary>
        /// Offline detection trims spaces and ignores case. A null mode counts as online.
        /// </summary>
        [Theory]
        [InlineData("offline", true)]
        [InlineData(" Offline ", true)]
        [InlineData("online", false)]
        [InlineData(null, false)]
        public void Offline_mode_is_recognised(string mode, bool offline) => Assert.Equal(offline, TournamentStatusParser.IsOffline(mode));

        /// <summary>
        /// By default registration opened 48 h and closed 24 h before Now, and the tournament
        /// started 24 h ago and ends 48 h later. The card is therefore mid-tournament with
        /// registration closed, unless a test moves these.
        /// </summary>
        static TournamentFeatureContext Card(RegistrationStatus registration, double registrationStartHours = -48, double registrationEndHours = -24, double tournamentEndHours = 48) =>
            new TournamentFeatureContext
            {
                RegistrationStatus = registration,
                RegistrationStartUtc = Now.AddHours(registrationStartHours),
                RegistrationEndUtc = Now.AddHours(registrationEndHours),
                TournamentStartUtc = Now.AddHours(-24),
                TournamentEndUtc = Now.AddHours(tournamentEndHours),
                NowUtc = Now,
            };

        /// <summary>
        /// An approved card with a live match of the given stage, with a 10-minute check-in
        /// countdown and a 5-minute buffer after the start. The match ends 60 minutes after Now
        /// unless endMinutes says otherwise.
        /// </summary>
        static TournamentFeatureContext Live(StageType stage, double startMinutes, MatchStatus match = MatchStatus.Scheduled,
            ReadyStatus ready = ReadyStatus.Pending, GamePlayStatus play = GamePlayStatus.Pending, double endMinutes = 60)
        {
            var ctx = Card(RegistrationStatus.Approved);
            ctx.HasLiveMatch = true;
            ctx.StageType = stage;
            ctx.MatchStatus = match;
            ctx.ReadyStatus = ready;
            ctx.GamePlayStatus = play;
            ctx.MatchStartUtc = Now.AddMinutes(startMinutes);
            ctx.MatchEndUtc = Now.AddMinutes(endMinutes);
            ctx.CountdownMinutes = 10;
            ctx.BufferMinutes = 5;
            return ctx;
        }

        /// <summary>A knockout card's check-in: shown for a scheduled match, usable from the countdown (10 min before)
        /// to the end of the buffer (5 min after the start), then "match started".</summary>
        [Theory]
        [InlineData(20, MatchStatus.Scheduled, true, false, false, TimerTextKind.MatchCountdown, 1200)]
        [InlineData(20, MatchStatus.Live, false, false, false, TimerTextKind.MatchCountdown, 1200)]
        [InlineData(5, MatchStatus.Live, true, true, false, TimerTextKind.MatchCountdown, 300)]
        [InlineData(-2, MatchStatus.Live, true, true, false, TimerTextKind.GracePeriodCountdown, 180)]
        [InlineData(-5, MatchStatus.Live, false, false, true, TimerTextKind.MatchCountdown, 0)]
        public void Knockout_check_in_opens_with_the_countdown_and_closes_after_the_buffer(double startMinutes, MatchStatus match,
            bool shown, bool usable, bool started, TimerTextKind timer, int secondsLeft)
        {
            // Traces: 20 min ahead and scheduled gives check-in shown but not usable, timer 1200
            // s; the same with Live hides check-in. 5 min ahead is inside the 10-minute countdown,
            // so it is usable with 300 s left. 2 min after the start is inside the 5-minute
            // buffer, so a grace timer shows 180 s. At 5 min after the start the buffer is over,
            // and the card shows match started with timer 0.
            var state = TournamentFeatureLogic.Evaluate(Live(StageType.Knockout, startMinutes, match));
            // In every row the timer text is shown exactly when the match-started text is not.
            Assert.Equal((shown, usable, started, !started, timer), (state.ShowCheckIn, state.CheckInInteractable, state.ShowMatchStartedText, state.ShowTimerText, state.TimerKind));
            // Seconds are compared to three decimal places, since TimerRemaining is a TimeSpan.
            Assert.Equal(secondsLeft, state.TimerRemaining.TotalSeconds, 3);
            Assert.False(state.ShowRejoin);
        }

        [Theory]
        [InlineData(ReadyStatus.CheckedIn, GamePlayStatus.Started, true, false)]
        [InlineData(ReadyStatus.Late, GamePlayStatus.Started, true, false)]
        [InlineData(ReadyStatus.CheckedIn, GamePlayStatus.Pending, false, false)]
        [InlineData(ReadyStatus.Pending, GamePlayStatus.Started, false, false)]
        [InlineData(ReadyStatus.CheckedIn, GamePlayStatus.Completed, false, true)]
        [InlineData(ReadyStatus.Late, GamePlayStatus.Disqualified, false, true)]
        [InlineData(ReadyStatus.CheckedIn, GamePlayStatus.Incompleted, false, true)]
        public void Group_card_offers_rejoin_while_playing_and_details_once_done(ReadyStatus ready, GamePlayStatus play, bool rejoin, bool done)
        {
            // The group match started two minutes ago and is live. Rejoin needs both a check-in
            // (on time or late) and a started game. A completed, disqualified or incompleted game
            // leaves only the details action.
            var state = TournamentFeatureLogic.Evaluate(Live(StageType.Group, -2, MatchStatus.Live, ready, play));
            Assert.Equal(rejoin, state.ShowRejoin && state.RejoinInteractable);
            Assert.Equal(done, state.PrimaryAction == TournamentPrimaryAction.ViewDetails);
            // When rejoin or details is offered, check-in must be hidden.
            if (rejoin || done) Assert.False(state.ShowCheckIn);
        }

        /// <summary>A time-trial or window card: check-in shows before the start and is usable from it; once checked in
        /// or past the match's end only the details are left.</summary>
        [Theory]
        [InlineData(StageType.TimeTrial, 30, ReadyStatus.Pending, 60, true, false, 1800)]
        [InlineData(StageType.Window, -30, ReadyStatus.Pending, 60, true, true, 0)]
        [InlineData(StageType.TimeTrial, -30, ReadyStatus.CheckedIn, 60, false, false, 0)]
        [InlineData(StageType.Window, -90, ReadyStatus.Pending, -1, false, false, 0)]
        public void Threshold_card_check_in_follows_the_start_and_end(StageType stage, double startMinutes, ReadyStatus ready, double endMinutes,
            bool shown, bool usable, int secondsLeft)
        {
            // Traces: a time trial 30 min ahead shows check-in, not yet usable, with 1800 s left.
            // A window that started 30 min ago is usable with timer 0. Being checked in, or being
            // past the match's end, hides check-in and leaves the Approved chip with View details.
            var state = TournamentFeatureLogic.Evaluate(Live(stage, startMinutes, MatchStatus.Live, ready, GamePlayStatus.Pending, endMinutes));
            Assert.Equal((shown, usable), (state.ShowCheckIn, state.CheckInInteractable));
            Assert.Equal(secondsLeft, state.TimerRemaining.TotalSeconds, 3);
            // Whenever check-in shows on these stages, the timer is the threshold countdown, not
            // the knockout kinds.
            if (shown) Assert.Equal(TimerTextKind.ThresholdCountdown, state.TimerKind);
            else Assert.Equal((TournamentChip.Approved, TournamentPrimaryAction.ViewDetails), (state.Chip, state.PrimaryAction));
        }

        /// <summary>Without a live match (or without an approved signup) a card walks the registration: notify me before it
        /// opens, register with a countdown while open, closed after; a submitted registration shows its chip; an
        /// ended tournament is completed whatever else holds.</summary>
        [Theory]
        [InlineData(RegistrationStatus.None, 2, 24, 48, false, TournamentChip.None, TournamentPrimaryAction.NotifyMe, 0)]
        [InlineData(RegistrationStatus.None, -2, 3, 48, false, TournamentChip.RegOpen, TournamentPrimaryAction.Register, 10800)]
        [InlineData(RegistrationStatus.None, -48, -1, 48, false, TournamentChip.RegClosed, TournamentPrimaryAction.ViewDetails, 0)]
        [InlineData(RegistrationStatus.Pending, -2, 3, 48, false, TournamentChip.Pending, TournamentPrimaryAction.ViewDetails, 0)]
        [InlineData(RegistrationStatus.Rejected, -2, 3, 48, false, TournamentChip.Rejected, TournamentPrimaryAction.ViewDetails, 0)]
        [InlineData(RegistrationStatus.Approved, -48, -24, 48, false, TournamentChip.Approved, TournamentPrimaryAction.ViewDetails, 0)]
        [InlineData(RegistrationStatus.None, -2, 3, -1, true, TournamentChip.Completed, TournamentPrimaryAction.ViewDetails, 0)]
        public void Registration_ladder(RegistrationStatus registration, double startHours, double endHours, double tournamentEndHours,
            bool completed, TournamentChip chip, TournamentPrimaryAction action, int secondsLeft)
        {
            // Traces: registration opening 2 h ahead gives Notify me with no chip. Open from 2 h
            // ago to 3 h ahead gives RegOpen and Register with 10800 s, the 3 h until it closes.
            // Closed an hour ago gives RegClosed. A submitted status shows its own chip. A
            // tournament that ended an hour ago is Completed even while registration is open.
            var state = TournamentFeatureLogic.Evaluate(Card(registration, startHours, endHours, tournamentEndHours));
            Assert.Equal((completed, chip, action), (state.IsTournamentCompleted, state.Chip, state.PrimaryAction));
            // The separate RegClosed flag must agree with the chip in every row.
            Assert.Equal(chip == TournamentChip.RegClosed, state.ShowRegClosedChip);
            Assert.Equal(secondsLeft, state.TimerRemaining.TotalSeconds, 3);
            Assert.False(state.ShowCheckIn);
        }

        [Fact]
        public void A_live_match_of_an_unapproved_signup_keeps_the_registration_chip()
        {
            // A live knockout match 5 minutes ahead would offer check-in if approved. With the
            // signup pending, the card keeps the Pending chip and hides check-in.
            var ctx = Live(StageType.Knockout, 5, MatchStatus.Live);
            ctx.RegistrationStatus = RegistrationStatus.Pending;
            var state = TournamentFeatureLogic.Evaluate(ctx);
            Assert.Equal(TournamentChip.Pending, state.Chip);
            Assert.False(state.ShowCheckIn);
        }

        /// <summary>A fixture's check-in window: open after (countdown before the start) and before the end, both bounds
        /// exclusive; closed for cancelled fixtures, used-up attempts (unless unlimited), a reported window round and
        /// knockout or group fixtures.</summary>
        [Theory]
        [InlineData(9, 60, true, false, 3, 1, false, false, true)]
        [InlineData(10, 60, true, false, 3, 1, false, false, false)]
        [InlineData(-30, 0, true, false, 3, 1, false, false, false)]
        [InlineData(-30, 60, true, false, 3, 3, false, false, false)]
        [InlineData(-30, 60, true, false, 3, 3, true, false, true)]
        [InlineData(-30, 60, true, false, 3, 1, false, true, false)]
        [InlineData(-30, 60, false, true, 1, 0, false, false, true)]
        [InlineData(-30, 60, false, true, 1, 1, false, false, false)]
        [InlineData(-30, 60, false, false, 1, 0, false, false, false)]
        public void Fixture_check_in_window(double startMinutes, double endMinutes, bool timeTrial, bool window,
            int attempts, int done, bool unlimited, bool cancelled, bool open) =>
            Assert.Equal(open, TournamentFeatureLogic.CanCheckInFixture(Now, Now.AddMinutes(startMinutes), 10, Now.AddMinutes(endMinutes), timeTrial, window, attempts, done, unlimited, cancelled));

        [Fact]
        public void Fixture_check_in_needs_an_end_for_time_trials_and_windows()
        {
            // Without an end time, a fixture that started five minutes ago still cannot be checked
            // into, for either a time trial or a window.
            Assert.False(TournamentFeatureLogic.CanCheckInFixture(Now, Now.AddMinutes(-5), 10, null, true, false, 3, 0, false, false));
            Assert.False(TournamentFeatureLogic.CanCheckInFixture(Now, Now.AddMinutes(-5), 10, null, false, true, 1, 0, false, false));
        }

        [Theory]
        [InlineData(10, 60, true, false, 3, 0, false, FixtureLifecycleStatus.Countdown, 600)]
        [InlineData(-10, -1, true, false, 3, 0, false, FixtureLifecycleStatus.Completed, 0)]
        [InlineData(-10, 60, true, false, 3, 3, true, FixtureLifecycleStatus.Unlimited, 0)]
        [InlineData(-10, 60, true, false, 3, 3, false, FixtureLifecycleStatus.Completed, 0)]
        [InlineData(-10, 60, true, false, 3, 1, false, FixtureLifecycleStatus.AttemptsRemaining, 0)]
        [InlineData(-10, 60, false, true, 1, 1, false, FixtureLifecycleStatus.Completed, 0)]
        [InlineData(-10, 60, false, true, 1, 0, false, FixtureLifecycleStatus.WindowLive, 3600)]
        [InlineData(-2, 60, false, false, 1, 0, false, FixtureLifecycleStatus.FinalizeGrace, 180)]
        [InlineData(-6, 60, false, false, 1, 0, false, FixtureLifecycleStatus.Completed, 0)]
        public void Fixture_lifecycle(double startMinutes, double endMinutes, bool timeTrial, bool window, int attempts, int done, bool unlimited,
            FixtureLifecycleStatus expected, int secondsLeft)
        {
            // Traces with a 10-minute countdown and a 5-minute buffer: 10 min ahead gives
            // Countdown with 600 s. Past the end gives Completed. Attempts used up give Unlimited
            // if allowed, else Completed; one of three used gives AttemptsRemaining. An unreported
            // window is WindowLive with 3600 s until its end. Knockout or group fixtures 2 min
            // after the start are in FinalizeGrace with 180 s left of the buffer, and Completed
            // after 6 min.
            var (status, left) = TournamentFeatureLogic.EvaluateFixtureLifecycle(Now, Now.AddMinutes(startMinutes), Now.AddMinutes(endMinutes), 10, 5,
                timeTrial, window, attempts, done, unlimited);
            Assert.Equal(expected, status);
            Assert.Equal(secondsLeft, left.TotalSeconds, 3);
        }

        /// <summary>
        /// Returns the index of the first unplayed round. An empty array and all-played rounds both
        /// give -1.
        /// </summary>
        [Theory]
        [InlineData(new bool[0], -1)]
        [InlineData(new[] { false, false }, 0)]
        [InlineData(new[] { true, true, false }, 2)]
        [InlineData(new[] { true, true }, -1)]
        public void Next_window_round_is_the_first_unplayed(bool[] played, int next) =>
            Assert.Equal(next, TournamentFeatureLogic.FindEarliestPendingWindowRoundIndex(played));

        /// <summary>
        /// An explicit offset is converted to UTC, text without an offset or "T" separator is read
        /// as UTC, and fractional seconds are accepted. Each result's Kind is Utc.
        /// </summary>
        [Theory]
        [InlineData("2025-03-21T11:00:00Z", 11, 0)]
        [InlineData("2025-03-21T16:30:00+05:30", 11, 0)]
        [InlineData("2025-03-21 11:00:00", 11, 0)]
        [InlineData("2025-03-21T11:00:00.250Z", 11, 0)]
        public void Server_times_are_read_as_utc(string iso, int hour, int minute)
        {
            DateTime t = TournamentTimeFormatter.ParseIsoToUtc(iso);
            Assert.Equal(DateTimeKind.Utc, t.Kind);
            Assert.Equal((2025, 3, 21, hour, minute), (t.Year, t.Month, t.Day, t.Hour, t.Minute));
        }

        /// <summary>
        /// Empty, null or unreadable text gives DateTime.MinValue rather than throwing, so callers
        /// must treat MinValue as no time.
        /// </summary>
        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("next tuesday")]
        public void An_unreadable_time_is_min_value(string iso) => Assert.Equal(DateTime.MinValue, TournamentTimeFormatter.ParseIsoToUtc(iso));

        [Fact]
        public void Clocks_and_countdowns_are_formatted()
        {
            // One day, 2 h, 5 min, 9 s: FormatClock counts whole hours past a day, giving
            // 26:05:09. FormatDaysHoursMinutes drops the seconds.
            var span = new TimeSpan(1, 2, 5, 9);
            Assert.Equal("26:05:09", TournamentTimeFormatter.FormatClock(span));
            Assert.Equal("00:04:59", TournamentTimeFormatter.FormatClock(TimeSpan.FromSeconds(299)));
            Assert.Equal("01d 02h 05m", TournamentTimeFormatter.FormatDaysHoursMinutes(span));
        }

        /// <summary>
        /// Times move by +05:30 and print with day ordinals. Note 11th and 12th use "th" while 21st
        /// and 31st use "st", and hours run on a 12-hour clock with AM/PM.
        /// </summary>
        [Theory]
        [InlineData(2025, 3, 20, 23, 0, "21st MAR 2025 04:30 AM")]   // the +05:30 offset moves it to the next day
        [InlineData(2025, 3, 2, 6, 30, "2nd MAR 2025 12:00 PM")]
        [InlineData(2025, 3, 23, 10, 0, "23rd MAR 2025 03:30 PM")]
        [InlineData(2025, 3, 11, 0, 0, "11th MAR 2025 05:30 AM")]
        [InlineData(2025, 3, 12, 0, 0, "12th MAR 2025 05:30 AM")]
        [InlineData(2025, 12, 31, 12, 0, "31st DEC 2025 05:30 PM")]
        public void Absolute_times_are_shown_in_ist_with_ordinals(int y, int mo, int d, int h, int mi, string expected) =>
            Assert.Equal(expected, TournamentTimeFormatter.FormatAbsoluteIst(new DateTime(y, mo, d, h, mi, 0, DateTimeKind.Utc)));

        [Theory]
        [InlineData("83.5", 83.5)]
        [InlineData(" 1:23.456 ", 83.456)]
        [InlineData("1:75", 135)]
        [InlineData("1:02:03.5", 3723.5)]
        [InlineData("0", 0)]
        public void Race_times_are_read_from_seconds_or_clock_text(string raw, double seconds)
        {
            // Plain numbers are seconds; colons split minutes or hours. Minutes and seconds are
            // not capped at 59, so "1:75" is 60 + 75 = 135 s, and "1:02:03.5" is 3600 + 120 + 3.5
            // = 3723.5 s. Surrounding spaces are trimmed.
            Assert.True(RaceTimeFormatter.TryParse(raw, out TimeSpan t));
            Assert.Equal(seconds, t.TotalSeconds, 3);
        }

        [Theory]
        [InlineData("")]
        [InlineData(null)]
        [InlineData("fast")]
        [InlineData("1:2:3:4")]
        [InlineData("1.5:20")]
        public void Unreadable_race_times_give_the_fallback(string raw)
        {
            // Text that fails to parse, including four colon parts or fractional minutes, gives
            // "--" from ToHHmmss. ToMmSsFff returns the caller's fallback text.
            Assert.False(RaceTimeFormatter.TryParse(raw, out _));
            Assert.Equal("--", RaceTimeFormatter.ToHHmmss(raw));
            Assert.Equal("n/a", RaceTimeFormatter.ToMmSsFff(raw, "n/a"));
        }

        [Theory]
        [InlineData("90000", "25:00:00", "1500:00.000")]
        [InlineData("3725.5", "01:02:05", "62:05.500")]
        [InlineData("1:23.456", "00:01:23", "01:23.456")]
        public void Race_times_are_printed_as_clocks_and_lap_times(string raw, string clock, string lap)
        {
            // Hours are not wrapped at a day (90000 s prints 25:00:00), and fractions are dropped
            // from the clock. The lap form counts all minutes, so 90000 s is 1500:00.000, and
            // 3725.5 s is 62:05.500.
            Assert.Equal(clock, RaceTimeFormatter.ToHHmmss(raw));
            Assert.Equal(lap, RaceTimeFormatter.ToMmSsFff(raw));
        }

        /// <summary>
        /// Negative seconds clamp to zero, and NaN or infinity print "--". 61.4 s prints 01:01.400.
        /// </summary>
        [Theory]
        [InlineData(61.4, "01:01.400")]
        [InlineData(-3, "00:00.000")]
        [InlineData(double.NaN, "--")]
        [InlineData(double.PositiveInfinity, "--")]
        public void Lap_seconds_are_printed_clamped(double seconds, string expected) => Assert.Equal(expected, RaceTimeFormatter.ToMmSsFff(seconds));
    }
}
