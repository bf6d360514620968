using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// A window round and a time-trial attempt raced from the Player as Ava, her car driven by its AI on a
    /// short track, up to the host result the server records and the result panel, and back to the menu.
    /// </summary>
    public class StageRaceTests
    {
        const string Ava = "usr-ava";
        const string Found = "searchListingContent/TournamentListingController.tournamentItemPrefab(Clone)/";

        /// <summary>The Player on a short track with the AI at the wheel.</summary>
        static Task<GameRun> Start(Action<Tournament> tournament, string id) =>
            GameRun.StartAsync(seed =>
            {
                Tournament t = seed.tournaments.First(x => x.id == id);
                tournament?.Invoke(t);
            }, GameRun.SignedIn(Ava), "--ai-driver", "--track-length", "1200");

        /// <summary>The tournament list searched for one tournament, as a user finds its card.</summary>
        static void Find(GameRun game, string search, string name)
        {
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.Send("tap TournamentTab");
            game.Send("call TournamentListingController.SearchIconClick");
            game.Send("type searchInputField " + search);
            ShowWhen(game, s => s.Where(l => l.Contains(Found + "parentOneFields/tournamentNameText ")).SequenceEqual(new[]
                { "ScreenCanvas/tournamentListingScreen/searchPanelParentRect/searchListingParent/searchListingscrollRect/" + Found + "parentOneFields/tournamentNameText [TextMeshProUGUI] \"" + name + "\"" }), name + " found");
        }

        static List<string> ShowWhen(GameRun game, Func<List<string>, bool> ok, string what, int seconds = 60) =>
            game.ShowWhen(ok, what, seconds);

        static string Text(List<string> shown, string path) =>
            shown.Where(l => l.StartsWith(path + " [", StringComparison.Ordinal)).Select(l => l.Substring(l.IndexOf('"')).Trim('"')).FirstOrDefault();

        static Entry AvaIn(GameRun game, string matchId)
        {
            var s = game.Server.State;
            return s.EntryOf(s.FindMatch(matchId).m, Ava);
        }

        /// <summary>The race ends with the host result shown on the winner panel; its standings button goes back to the
        /// menu. Returns the race's total time (ms) the game sent.</summary>
        static long Finish(GameRun game, string stageType, string countText)
        {
            game.WaitFor("[StartMatchAPI] 🎉 API SUCCESS", 120);
            long total = long.Parse(game.WaitFor("] total_time : ", 240).Split(": ")[1]);
            game.WaitFor("hostMatchFinalResponse.stage_type : " + stageType);
            var panel = game.ShowUntil(countText);
            Assert.Equal("You have  " + (stageType == "window" ? "1  more match" : "2  more matches") + " to complete in this stage",
                Text(panel, "RaceCanvas/WinnerUI/showingTextforUser"));
            game.Send("tap WinnerUI/viewCurrentStandingsBtn");
            game.WaitFor("[Player] Scene loaded: MainMenuScene");
            return total;
        }

        /// <summary>The list's check-in opens the window pop-up on the first unplayed round; starting it races that
        /// round as a hot lap, and its one-participant host result is recorded with Ava's time.</summary>
        [Fact]
        public async Task Window_round_race_and_host_result()
        {
            await using var game = await Start(t => t.stages[0].no_of_laps = 1, "trn-window-challenge");
            Find(game, "window", "Window Challenge");
            game.Send("tap " + Found + "checkInObject/checkInBtnRef");
            var popup = game.ShowUntil("windowModePopup/playerListContent/");
            Assert.Equal(new[] { "\"Match 1\"", "\"Match 2\" interactable=false" },
                popup.Where(l => l.Contains("roundObjectPrefab(Clone) [Button]")).Select(l => l.Split("[Button] ")[1]));
            game.Send("tap windowModePopup/startMatchButton");

            long total = Finish(game, "window", "WinnerUI/roundsItems/roundsText [TextMeshProUGUI] \"1/2\"");
            lock (game.Server.State.Gate)
            {
                Entry e = AvaIn(game, "m-win-r1");
                Assert.Equal(("completed", 1, true), (e.status, e.laps, e.match_end));
                Assert.Equal(total, e.total_time_ms);
                Assert.True(e.lap_details.Single().time_ms > 0);
                Assert.Equal("completed", e.attempts.Single().status);
                Assert.Equal("pending", AvaIn(game, "m-win-r2").game_play_status);
            }
        }

        /// <summary>Once the tournament's track is downloaded, the fixture's ready-up asks for the attempts and offers
        /// the play pop-up; the attempt is raced as a time trial, the server counts it, and the next ready-up shows it.</summary>
        [Fact]
        public async Task Time_trial_attempt_counted()
        {
            await using var game = await Start(null, "trn-tt-masters");
            Find(game, "trial", "Time Trial Masters");
            game.Send("tap " + Found + "downloadAssetButton");
            game.ShowUntil("ScreenCanvas/downloadAssetsScreen/downloadButton");
            game.Send("tap downloadAssetsScreen/downloadButton");
            game.WaitFor("[DownloadAssetsSuccessScreen] Source: TournamentListing");

            const string Cell = "ScreenCanvas/fixtureListingScreen/fixtureContentParent/FixturesListingController.fixtureCellPrefab(Clone)/";
            void ReadyUp(string attemptsLeft)
            {
                game.Send("tap MyFixtureTab");
                ShowWhen(game, s => s.Contains(Cell + "readyUpButton [Button]"), "the fixture's ready-up");
                game.Send("tap readyUpButton");
                var shown = ShowWhen(game, s => s.Contains("Popups/proceedToPlay/playButton [Button]"), "the play pop-up");
                Assert.Equal(attemptsLeft, Text(shown, Cell + "attemptsLeftText"));
            }
            ReadyUp("ATTEMPTS LEFT : 3");
            game.Send("tap proceedToPlay/playButton");

            long total = Finish(game, "time_trial", "WinnerUI/attemptsItems/attemptsText [TextMeshProUGUI] \"1/3\"");
            lock (game.Server.State.Gate)
            {
                Entry e = AvaIn(game, "m-tt-1");
                Assert.Equal(("completed", 1), (e.status, e.laps));
                Assert.Equal(total, e.total_time_ms);
                Assert.Equal(total, e.attempts.Single(a => a.status == "completed").total_time_ms);
            }
            ReadyUp("ATTEMPTS LEFT : 2");
        }
    }
}
