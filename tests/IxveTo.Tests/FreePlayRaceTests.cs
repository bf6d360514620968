using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// Free play from the dashboard, as Ava runs it: the hot-lap list, the card's download, the track detail,
    /// the race driven by the car's own AI, the result posted, the result screen and its retry.
    /// </summary>
    public class FreePlayRaceTests
    {
        static readonly Regex Quoted = new Regex("\"(.*)\"");

        /// <summary>A time as the screens show it ("01:14.919").</summary>
        static double Seconds(string shown) => RaceTimeFormatter.TryParse(shown, out TimeSpan t) ? t.TotalSeconds : double.NaN;

        /// <summary>The hot lap's laps are posted and recorded, the result screen lists them with their totals,
        /// and retry starts the race again.</summary>
        [Fact]
        public async Task Hot_lap_result_posted_shown_and_retried()
        {
            await using var game = await GameRun.StartAsync(seed => seed.free_play.First(g => g.id == "fp-spa-hotlap").no_of_laps = 2,
                GameRun.SignedIn("usr-ava", ("team_id", "team-apex")), "--ai-driver", "--track-length", "1200");
            game.WaitFor("MENU PLAYER NAME => Ava Rossi");
            game.Send("call DashBoardUIScript.FreePlayClicked");
            game.Send("call FreePlayHomeScreenController.HotLapButtonClick");
            game.ShowUntil("/downloadAssetButton [Button]");
            game.Send("tap downloadAssetButton");
            game.ShowUntil("/downloadButton [Button]");
            game.Send("tap downloadButton");
            game.ShowUntil("/overAllButton [Button]");
            game.Send("call FreePlayCardUI.OnButtonClick");
            game.ShowUntil("/startRaceButton [Button]");
            game.Send("call TrackDetailController.OnClickStartRace False");

            game.WaitFor("Starting Mode: Training_HotLap");
            game.WaitFor("Free Play result updated successfully", 240);
            GameServer.FreePlayResult posted;
            lock (game.Server.State.Gate)
                posted = game.Server.State.FreePlay("fp-spa-hotlap").results.Single(r => r.user_id == "usr-ava");
            var laps = posted.lap_json.Select(l => l.time).ToList();
            Assert.Equal(new[] { 1, 2 }, posted.lap_json.Select(l => l.lap));
            Assert.All(laps, t => Assert.InRange(t, 10, 200));
            Assert.Equal(laps.Sum(), posted.best_time, 0.01);
            Assert.Equal(laps.Min(), posted.best_lap, 0.01);
            Assert.Equal(laps.Average(), posted.average_lap, 0.01);
            Assert.True(posted.top_speed > 50, "top speed " + posted.top_speed);

            var finish = game.ShowUntil("/WinnerUI/winnerUIHeader [");
            Assert.Contains(finish, l => l.Contains("/WinnerUI/contentParent/") && l.EndsWith("/nameText [TextMeshProUGUI] \"Ava Rossi\""));
            game.Send("tap exitButton");
            var shown = game.ShowUntil("freePlayResultScreen/lapTimesContent/");
            string Text(string ending) => Quoted.Match(shown.Single(l => l.Contains("freePlayResultScreen/" + ending + " ["))).Groups[1].Value;
            var rows = shown.Where(l => l.Contains("/lapTimesContent/") && l.Contains("/timeText [")).Select(l => Quoted.Match(l).Groups[1].Value).ToList();
            Assert.Equal(laps.Count, rows.Count);
            for (int i = 0; i < laps.Count; i++) Assert.Equal(laps[i], Seconds(rows[i]), 0.01);
            Assert.Equal(laps.Sum(), Seconds(Text("totalTimeText")), 0.01);
            Assert.Equal(laps.Min(), Seconds(Text("bestLapText")), 0.01);
            Assert.Equal(laps.Average(), Seconds(Text("averageLapText")), 0.01);
            Assert.Equal("NEW RECORD", Text("recordStatusText"));

            game.Send("call FreePlayResultScreenController.OnClickRetry");
            game.WaitFor("[Player] Scene loaded: spacircuit");
            game.WaitFor("Starting Mode: Training_HotLap");

            // The game withdrawn during the retried race: its result is rejected, posted once and not sent again.
            lock (game.Server.State.Gate) game.Server.State.Data.free_play.RemoveAll(g => g.id == "fp-spa-hotlap");
            game.WaitFor("[FreePlayUpdateResultAPI] API Error → Game not found", 240);
            game.Send("wait 5");
            game.Show();
            Assert.Equal(2, Regex.Matches(game.Log, @"\[FreePlayUpdateResultAPI\] URL → ").Count);
        }
    }
}
