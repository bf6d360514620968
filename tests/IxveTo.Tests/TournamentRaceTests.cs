using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ExitGames.Client.Photon;
using GameServer;
using IxveTo;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// A tournament race through the Photon room, and its quit from the pause menu: Ava checks in to the Live Cup's knockout match, the lobby joins the Photon
    /// room and the track loads; the match timer runs out and her car races it (driven by its own Car_AI).
    /// </summary>
    [Collection("Engine")]
    public class TournamentRaceTests : IDisposable
    {
        const string Ava = "usr-ava";
        string _data;

        /// <summary>Ava on her dashboard; the Live Cup's match starts (its check-in buffer off) shortly, over two laps.</summary>
        async Task<GameRun> SignedIn(params string[] playerArgs)
        {
            _data = GameRun.SignedInData();
            var game = await GameRun.StartOnAsync(_data, seed =>
            {
                var cup = seed.tournaments.First(t => t.id == "trn-live-cup");
                cup.check_in_buffer = 0;
                cup.stages[0].no_of_laps = 2;
                cup.stages[0].matches[0].start_at = State.Iso(DateTime.UtcNow.AddSeconds(45));
            }, playerArgs);
            game.WaitFor("FLOW : Opening Dashboard Screen");
            return game;
        }

        public void Dispose()
        {
            try { if (_data != null) System.IO.Directory.Delete(_data, true); } catch (Exception) { }
        }

        /// <summary>Check-in and lobby as a user goes: the favourites tab's Live Cup card, check in, the lobby, the track.</summary>
        static void CheckInAndRace(GameRun game)
        {
            game.Send("tap TournamentTab");
            game.ShowUntil("Live Cup");
            game.Send("tap MyFavouriteTab");
            var deadline = DateTime.UtcNow.AddSeconds(40);   // the favourites tab lists the Live Cup alone
            while (game.Show().Count(l => l.Contains("/itemContainer/") && l.Contains("/tournamentNameText [")) != 1 && DateTime.UtcNow < deadline)
                Thread.Sleep(400);
            game.Send("tap checkInBtnRef");
            game.ShowUntil("READY TO CHECK-IN");
            game.Send("call CheckInScreenController.OnClickCheckIn");
            game.WaitFor("Player joined in room : LIVE-01", 90);
            game.WaitFor("[Spawn] Instantiating Networked Car: F1-75-V 0.1_usr-ava");
            game.WaitFor("StartingGridFlow", 120);                     // Rpc_StartingGridFunctionCall
            game.WaitFor("Rpc_StartRace (Fresh Start)");
            game.WaitFor("RaceMnagerRaceStartedTrue");
        }

        static Entry Entry(GameRun game, string player)
        {
            lock (game.Server.State.Gate) return game.Server.State.FindMatch("m-live-1").m.entries.First(e => e.player_id == player);
        }

        static void Until(GameRun game, Func<State, bool> ok, string what, int seconds = 30)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                lock (game.Server.State.Gate) if (ok(game.Server.State)) return;
                if (DateTime.UtcNow > deadline) throw new TimeoutException("the server never had " + what);
                Thread.Sleep(200);
            }
        }

        /// <summary>The race through the Photon room: start-match, the car spawned, the grid and start RPCs, a
        /// progress post after lap 1, the finish ranked 1st among the room's finish times, the final result, the
        /// host's summary of all three participants, the final leaderboard, and back to the tournament list.</summary>
        [Fact]
        public async Task Knockout_race_progress_final_result_host_summary_and_back_to_the_menu()
        {
            await using var game = await SignedIn("--ai-driver", "--track-length", "1200");
            CheckInAndRace(game);
            Assert.Equal("started", Entry(game, Ava).game_play_status);   // start-match

            game.WaitFor("<color=green>[Sync] Photon Saved: Sync_usr-ava_L1 = TRUE</color>", 150);   // lap 1's progress answered
            lock (game.Server.State.Gate)
            {
                var e = Entry(game, Ava);
                Assert.False(e.match_end);
                Assert.Equal(new[] { 1 }, e.lap_details.Select(l => l.lap_number));
            }

            game.WaitFor("[Rank System] My Time:", 150);
            game.WaitFor("[API] 🚀 Sending FINAL Result. Rank: 1");
            game.WaitFor("[HostFinalResultUpdateAPI] 🎉 HOST SUCCESS", 60);
            Until(game, s => s.FindMatch("m-live-1").m.status == "completed", "the match completed by the host summary");
            lock (game.Server.State.Gate)
            {
                var ava = Entry(game, Ava);
                Assert.True(ava.match_end);
                Assert.Equal(2, ava.laps);
                Assert.Equal(1, ava.position);
                Assert.Equal("completed", ava.status);
                Assert.True(ava.points >= 25, "points " + ava.points);   // 1st place's base points, and bonuses
                Assert.True(ava.total_time_ms > 0);
                // The others never joined the room: the host reports them disqualified, behind her.
                Assert.Equal(new[] { "disqualified", "disqualified" }, new[] { "usr-ben", "usr-chen" }.Select(p => Entry(game, p).status));
                Assert.Equal(new[] { 2, 3 }, new[] { "usr-ben", "usr-chen" }.Select(p => Entry(game, p).position).OrderBy(p => p));
            }

            var board = game.ShowUntil("winnerUIHeader [TextMeshProUGUI] \"Match Summary\"", 30);
            var names = board.Where(l => l.Contains("WinnerUI/contentParent/") && l.Contains("/nameText ")).ToList();
            Assert.Equal(3, names.Count);
            Assert.Contains("Ava Rossi", names[0]);
            Assert.Contains(board, l => l.Contains("WinnerUI/contentParent/") && l.Contains("/statusText ") && l.Contains("Completed"));

            Assert.Contains(board, l => l.Contains("WinnerUI/") && l.Contains("finalResultExitButton [Button]"));
            game.Send("tap finalResultExitButton");
            game.WaitFor("Returning from race. Source: TournamentListingScreen", 30);
            game.WaitFor("[Player] Scene loaded: MainMenuScene");
            game.ShowUntil("tournamentListingScreen/Tabs/AllTab");
        }

        /// <summary>In a tournament, quitting from the pause menu reports a manual exit to the server (the race
        /// counts as not completed) and leaves the room for the screen the player came from.</summary>
        [Fact]
        public async Task Tournament_quit_from_the_pause_menu_reports_manual_exit_and_leaves()
        {
            await using var game = await SignedIn("--track-length", "1200");
            CheckInAndRace(game);

            game.Send("call Pause_Menu.Pause");
            game.Send("call Pause_Menu.Exit");
            game.WaitFor("[QUIT] Success! Leaving Room.", 30);
            game.WaitFor("Returning from race. Source: TournamentListingScreen", 30);
            game.WaitFor("[Player] Scene loaded: MainMenuScene");
            lock (game.Server.State.Gate)
            {
                var e = Entry(game, Ava);
                Assert.Equal("manual_exit", e.connect_status);
                Assert.Equal("incompleted", e.game_play_status);
            }
        }

        /// <summary>Rejoin: the connection drops mid-race (no manual exit); the race's own reconnect rejoins the
        /// room she is kept in as inactive, finds her own car (no new one), restores her progress, reports
        /// "reconnect" to the server and races on.</summary>
        [Fact]
        public async Task Rejoin_after_a_connection_drop_finds_her_own_car_and_races_on()
        {
            await using var game = await SignedIn("--ai-driver", "--track-length", "1200");
            CheckInAndRace(game);
            game.WaitFor("[Photon] Saved Progress: CP_usr-ava -> 1|2|2", 60);

            game.Send("call PhotonNetwork.Disconnect");
            game.WaitFor("Connection Lost (DisconnectByClientLogic)", 20);
            game.WaitFor("SUCCESS: Reconnected to Room!", 30);            // ReconnectAndRejoin, PlayerTtl kept her slot
            game.WaitFor("[Success] Reconnected to car: Game_Car(Clone) | UserID: usr-ava", 30);
            game.WaitFor("[Photon] Found Saved Progress: Lap 1");
            game.WaitFor("RaceMnagerRaceStartedTrue", 30);
            var log = game.Log;
            Assert.DoesNotContain("[Spawn] Instantiating Networked Car", log.Substring(log.IndexOf("Connection Lost", StringComparison.Ordinal)));
            Until(game, s => s.FindMatch("m-live-1").m.entries.First(e => e.player_id == Ava).connect_status == "reconnect", "her reconnect");
            Assert.Equal("started", Entry(game, Ava).game_play_status);
            game.WaitFor("[Photon] Saved Progress: CP_usr-ava -> ", 60);     // her car passes checkpoints again
        }

        /// <summary>
        /// The host's final summary (Race_Manager.Host_SendFinalSummary, from the race data the players put in the
        /// room): finishers first by total time (as a number), ranked 1, 2...; then players still racing in the room,
        /// then those gone (disqualified), each group by checkpoints passed, unranked.
        /// </summary>
        [Fact]
        public void Host_summary_orders_finishers_by_time_then_the_rest_by_checkpoints()
        {
            Host.Reset();
            var session = new GameObject("GameSessionManager").AddComponent<GameSessionManager>();
            session.currentGameMode = GameMode.Compete;
            session.matchID = "m-1";
            var data = new GameObject("GameData").AddComponent<GameData>();
            string[] ids = { "usr-a", "usr-b", "usr-c", "usr-d", "usr-e" };
            data.getParticipantDetails = new GameData.GetParticipantDetails
            {
                data = new GameData.MatchData { participants = ids.Select(id => new GameData.ParticipantData { player_id = id }).ToList() }
            };
            var race = new GameObject("Race_Manager").AddComponent<Race_Manager>();
            race.enabled = false;

            PhotonNetwork.AuthValues = new AuthenticationValues("usr-a");   // only usr-a is still in the room
            PhotonNetwork.ConnectUsingSettings();
            Assert.True(Host.RunUntil(() => PhotonNetwork.IsConnectedAndReady));
            PhotonNetwork.JoinOrCreateRoom("R", new RoomOptions(), TypedLobby.Default);
            Assert.True(Host.RunUntil(() => PhotonNetwork.InRoom));

            string Result(string id, bool end, string total, int cps) => JsonUtility.ToJson(new IndividualMatchResult
            {
                user_id = id, match_end = end, total_time = total, checkpoints_passed = cps, finish_time = end ? "2026-12-13T18:41:03Z" : ""
            });
            race.OnRoomPropertiesUpdate(new Hashtable
            {
                { "RaceData_usr-a", Result("usr-a", false, "", 20) },
                { "RaceData_usr-b", Result("usr-b", true, "100000", 36) },
                { "RaceData_usr-c", Result("usr-c", true, "95000", 36) },
                { "RaceData_usr-e", Result("usr-e", false, "", 30) },
            });
            race.Host_SendFinalSummary();

            var rows = race.hostPayloadDebug.participants;
            Assert.Equal(new[] { "usr-c", "usr-b", "usr-a", "usr-e", "usr-d" }, rows.Select(r => r.user_id));
            Assert.Equal(new[] { "completed", "completed", "incompleted", "disqualified", "disqualified" }, rows.Select(r => r.status));
            Assert.Equal(new[] { 1, 2, 0, 0, 0 }, rows.Select(r => r.result_position));
            Assert.Equal("m-1", race.hostPayloadDebug.match_id);
            Assert.Equal("2026-12-13T18:41:03Z", rows[0].finish_time);   // as the finisher put it in the room
        }

        /// <summary>
        /// Live positions (Race_Manager.Update_Position, from the progress points each car reports under its Photon
        /// view, lap-major): finishers first by finish time, then the others by those points; ranks 1..n.
        /// </summary>
        [Fact]
        public void Positions_put_finishers_first_by_time_then_racers_by_progress()
        {
            Host.Reset();
            new GameObject("GameSessionManager").AddComponent<GameSessionManager>().currentGameMode = GameMode.Compete;
            var race = new GameObject("Race_Manager").AddComponent<Race_Manager>();
            race.enabled = false;
            Race_Manager.Racer_Position Racer(string name, int view, bool done = false, float time = 0f) =>
                new Race_Manager.Racer_Position { Name = name, PhotonViewID = view, matchCompleted = done, CurrentTime = time };
            race.positions.AddRange(new[] { Racer("A", 1001, true, 50f), Racer("B", 2001, true, 48f), Racer("C", 3001), Racer("D", 4001) });
            Host.Frames(30);   // the sort runs at most every 0.2 s

            race.Update_Position(3001, 1_003_050f, false);   // lap 2, checkpoint 3, halfway on
            race.Update_Position(4001, 5_020f, false);       // lap 1, checkpoint 5
            Host.Frames(30);
            race.Update_Position(3001, 1_003_060f, false);

            Assert.Equal(new[] { "B", "A", "C", "D" }, race.sortedPositions.Select(r => r.Name));
            Assert.Equal(new[] { 1, 2, 3, 4 }, race.sortedPositions.Select(r => r.OfficialRank));
        }
    }
}
