using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DesktopHost;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// The desktop-host mode and the PC launcher it opens (spectate, offline quick mode and single-window
    /// login): the Player started with --desktop-host serves the FlutterUnityPipe pipe, the desktop host stand-in
    /// connects to it from the test and answers the game's requests with the user and the scene.
    /// </summary>
    public class DesktopHostTests
    {
        static readonly TimeSpan Wait = TimeSpan.FromSeconds(GameRun.DefaultTimeoutSeconds);

        /// <summary>Starts the Player in desktop-host mode and connects the host, which sends these user details and scene.</summary>
        static async Task<(GameRun game, DesktopHostClient host)> StartHosted(string userId, string matchId, string scene, string mode, params string[] options)
        {
            var game = await GameRun.StartAsync(null, new[] { "--desktop-host" }.Concat(options).ToArray());
            // .NET makes the game's named pipe a socket named CoreFxPipe_<name> in the Player's temporary folder.
            var host = new DesktopHostClient(Path.Combine(game.TempPath, "CoreFxPipe_" + DesktopHostClient.PipeName));
            host.User["user_id"] = userId;
            host.User["match_id"] = matchId;
            host.User["tournament_id"] = "trn-live-cup";
            host.Scene["scene_name"] = scene;
            host.Scene["game_mode"] = mode;
            game.WaitFor("[NamedPipeServer] Waiting for Flutter connection");
            await host.ConnectAsync(Wait);
            return (game, host);
        }

        /// <summary>The host's user and scene (the Launcher in Compete mode) open the Launcher, which reports the asset
        /// versions back and goes straight to the match's lobby for that user; EXIT quits the game.</summary>
        [Fact]
        public async Task Host_opens_the_launcher_in_compete_mode_and_exit_quits()
        {
            var (game, host) = await StartHosted("usr-ava", "m-live-1", "Launcher", "Compete");
            await using var _ = game;
            using var __ = host;

            Assert.True(host.WaitFor("Send User Details", Wait));
            Assert.True(host.WaitFor("Send Scene details", Wait));
            Assert.True(host.WaitFor("\"car_version\"", Wait));
            game.WaitFor("[Player] Scene loaded: Launcher");
            game.WaitFor("Flutter Mode : Compete");
            var lobby = game.ShowUntil("Canvas/participantListingScreen/tournamentName");
            Assert.Contains(lobby, l => l.StartsWith("Canvas/participantListingScreen/tournamentName") && l.Contains("\"LIVE CUP\""));
            Assert.Contains(lobby, l => l.Contains("playerListParent/") && l.Contains("\"Chen Li\""));

            host.Exit();
            Assert.True(host.WaitFor("Application Quitted", Wait));
            Assert.True(game.WaitForExit());
        }

        /// <summary>The Downloader: nothing to download outside asset-bundle mode, so the game reports the
        /// tournament it was given and closes itself (no EXIT needed).</summary>
        [Fact]
        public async Task Host_downloader_reports_the_tournament_then_quits()
        {
            var (game, host) = await StartHosted("usr-ava", "", "Downloader", "");
            await using var _ = game;
            using var __ = host;

            Assert.True(host.WaitFor("\"tournament_id\":\"trn-live-cup\"", Wait));
            Assert.True(host.WaitFor("QuitApplication", Wait));
            Assert.True(game.WaitForExit());
            Assert.DoesNotContain("[Player] Scene loaded: Downloader", game.Log);
        }

        /// <summary>Offline quick mode: a wrong match code and a player who is not in the match are refused on the
        /// pop-ups; the right code shows the match's tournament and stage, the player's display id (in any case) finds the player and
        /// the waiting screen asks the server whether the organizer has started the match.</summary>
        [Fact]
        public async Task Offline_quick_mode_finds_the_match_and_the_player_then_waits_for_the_organizer()
        {
            var (game, host) = await StartHosted("", "", "Launcher", "", "--offline-mode");
            await using var _ = game;
            using var __ = host;

            game.ShowUntil("Canvas/offlineMatchIdPopup/offlineMatchId");
            game.Send("type offlineMatchId NOPE-99");
            game.Send("call MainUtility.OfflineModeMatchIDContinueBtn");
            game.ShowUntil("Incorrect Match Id");

            game.Send("type offlineMatchId LIVE-01");
            game.Send("call MainUtility.OfflineModeMatchIDContinueBtn");
            var player = game.ShowUntil("Canvas/offlinePlayerIdPopup/offlineTournamentTitle");
            Assert.Contains(player, l => l.Contains("offlineTournamentTitle") && l.Contains("\"LIVE CUP\""));
            Assert.Contains(player, l => l.Contains("offlineStageNameTitle") && l.Contains("\"ROUND 1\""));
            Assert.DoesNotContain(player, l => l.StartsWith("Canvas/offlineMatchIdPopup/"));

            game.Send("type offlinePlayerDisplayId IX100004");   // Dev Patel: not in the Live Cup's match
            game.Send("call MainUtility.OfflinePlayerDisplayIDContinueBtn");
            game.ShowUntil("Incorrect Player Id");

            game.Send("type offlinePlayerDisplayId ix100001");   // the launcher matches display ids whatever their case
            game.Send("call MainUtility.OfflinePlayerDisplayIDContinueBtn");
            game.WaitFor("ParticipantUSeIdusr-ava");
            game.ShowUntil("Waiting for Organizer to start the game");
        }

        /// <summary>Single-window login: the tournament list comes from the server into the dropdown, picking one opens
        /// the display-id pop-up, and the player's display id logs in and routes by the stage of the player's first live
        /// match (Ava's is the Window Challenge: a hot lap on its track).</summary>
        [Fact]
        public async Task Single_window_login_routes_the_player_to_the_first_live_match()
        {
            var (game, host) = await StartHosted("", "", "Launcher", "");
            await using var _ = game;
            using var __ = host;

            game.WaitFor("[Player] Scene loaded: Launcher");
            game.Send("call MainUtility.OnTournamentButtonClick");
            var list = game.ShowUntil("options=5");
            Assert.Contains(list, l => l.StartsWith("Canvas/tournamentPopup/tournamentDropdown") && l.Contains("\"Select Your Tournament\""));
            game.Send("type tournamentDropdown Live Cup");
            game.ShowUntil("Canvas/singleWindowPopup/displayIdInput");
            game.Send("type displayIdInput IX100001");
            game.Send("call MainUtility.OncontinueBtnClicked");

            game.WaitFor("QuickPlaymatchID: m-win-r1");
            game.WaitFor("Starting Game Session. Mode: QuickRace_HotLap");
            game.WaitFor("[Player] Scene loaded: spacircuit");
        }

        /// <summary>The spectator's match code finds the match, the spectator gets an id of its own, checks in
        /// without the server (no entry is added), joins the match's Photon room as a spectator, and the camera keys
        /// switch the trackside cameras.</summary>
        [Fact]
        public async Task Spectator_joins_the_match_by_its_code_and_switches_trackside_cameras()
        {
            var (game, host) = await StartHosted("", "", "Launcher", "", "--spectator-local");
            await using var _ = game;
            using var __ = host;

            game.ShowUntil("Canvas/spectatorModeMatchIdPopup/spectatorModeMatchId");
            game.Send("call MainUtility.OnToggleIsSpectator true");
            game.Send("type spectatorModeMatchId LIVE-01");
            game.Send("call MainUtility.SpectatorModeMatchIDContinueBtn");

            game.WaitFor("Generated Spectator UserID: ");
            game.WaitFor("Joined: LIVE-01");
            game.WaitFor("[Player] Scene loaded: spacircuit", 90);
            game.WaitFor("Joined as Spectator. Skipping Car Spawn.");
            game.WaitFor("SpectatorDropdown");
            game.Send("key D down");
            game.Send("wait 0.1");
            game.Send("key D up");
            game.WaitFor("Loaded Track Camera: track_cam_3");

            lock (game.Server.State.Gate)
            {
                var match = game.Server.State.Data.tournaments.First(t => t.id == "trn-live-cup").stages[0].matches[0];
                Assert.Equal(3, match.entries.Count);
                Assert.All(match.entries, e => Assert.Equal("pending", e.ready_status));
            }
        }
    }
}
