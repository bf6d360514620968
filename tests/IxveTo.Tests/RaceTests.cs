using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// A practice race from the dashboard, run from the Player signed in as Ava on a 1.2 km circuit, the
    /// car at the wheel of its own Car_AI (--ai-driver).
    /// </summary>
    public class RaceTests : IDisposable
    {
        string _data;

        /// <summary>Dashboard → FreePlay → Practice: spacircuit loads, and after the grid and the countdown the race is on.</summary>
        async Task<GameRun> PracticeStarted()
        {
            _data = GameRun.SignedInData();
            var game = await GameRun.StartOnAsync(_data, null, "--ai-driver", "--track-length", "1200");
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.ShowUntil("\"Ava Rossi\"");   // the dashboard has her details (the race shows her by the name it got)
            game.Send("call DashBoardUIScript.FreePlayClicked");
            game.Send("call FreePlayHomeScreenController.PracticeButtonClick");
            game.WaitFor("[Player] Scene loaded: spacircuit");
            game.WaitFor("RaceMnagerRaceStartedTrue", 120);
            return game;
        }

        public void Dispose()
        {
            try { if (_data != null) System.IO.Directory.Delete(_data, true); } catch (Exception) { }
        }

        const string Checkpoint = "[CP] Executing Human Logic for PlayerCar";
        static int Passes(GameRun game) => Regex.Matches(game.Log, Regex.Escape(Checkpoint)).Count;

        static string Shown(List<string> shown, string ending) =>
            shown.Where(l => l.Contains("RaceCanvas/") && l.Contains(ending + " [")).Select(l => Regex.Match(l, "\"(.*)\"").Groups[1].Value).FirstOrDefault();

        /// <summary>The three laps are counted at the lap line, the last one ends the race, and the result
        /// panel shows Ava's race time (the race clock's) as completed; its exit button goes back to the menu.</summary>
        [Fact]
        public async Task Practice_three_laps_then_the_result_panel_and_back_to_the_menu()
        {
            await using var game = await PracticeStarted();
            for (int lap = 1; lap <= 3; lap++)
                game.WaitFor("[Checkpoint] Lap Finished for PlayerCar!", 60);
            game.WaitFor("[DEBUG] Race Finished for PlayerCar!");
            game.WaitFor("[Training] Ending Race. Result: WIN");

            var panel = game.ShowUntil("/timeText [");
            Assert.Equal("Race Completed", Shown(panel, "winnerUIHeader"));
            Assert.Equal("Ava Rossi", Shown(panel, "WinnerUI/contentParent/Start_Finish_UI.trainingrowPrefab(Clone)/nameText"));
            Assert.Equal("COMPLETED", Shown(panel, "trainingrowPrefab(Clone)/statusText"));
            string time = Shown(panel, "trainingrowPrefab(Clone)/timeText");
            Assert.Matches(@"^\d\d:\d\d:\d\d$", time);
            Assert.Equal(Shown(panel, "currentTimeInfo"), time);
            var span = TimeSpan.ParseExact(time.Substring(0, 5), @"mm\:ss", null);
            Assert.InRange(span.TotalSeconds, 30, 150);

            game.Send("tap exitButton");
            game.WaitFor("Returning from race. Source: FreePlayHomeScreen");
            game.WaitFor("[Player] Scene loaded: MainMenuScene");
        }

        /// <summary>Pause holds the car (no checkpoint is passed) and the race clock, and resume lets it drive on; the
        /// settings take the steering controls, sound off, and a graphics quality and a frame rate picked in their
        /// dropdowns, and keep them over the restart, which reloads the track and starts the race again; quit goes back
        /// to the menu.</summary>
        [Fact]
        public async Task Pause_settings_restart_and_quit()
        {
            await using var game = await PracticeStarted();
            game.Send("call Pause_Menu.Pause");
            game.WaitFor("called Pause_Menu.Pause");
            int passed = Passes(game);
            string clock = Shown(game.Show(), "currentTimeInfo");
            Thread.Sleep(3000);   // some 160 m of the lap at full speed, two checkpoints or more
            Assert.Equal(passed, Passes(game));
            Assert.Equal(clock, Shown(game.Show(), "currentTimeInfo"));   // the race clock holds too

            game.Send("call Pause_Menu.SettingsBtnClicked");
            game.ShowUntil("options=5");
            game.Send("type graphicsQualityDropdown Medium");
            game.WaitFor("Applied QualitySettings level = 1 (Mobile_Medium)");
            game.Send("type frameRateDropdown 60 FPS");
            game.WaitFor("Applied Application.targetFrameRate = 60");
            game.Send("call Pause_Menu.SteeringClicked");
            game.WaitFor("Inputcontrol12");
            game.Send("call Pause_Menu.SettingSoundOnOffButtonClick 1");
            game.WaitFor("Global Sound set to: 0");
            game.Send("call Pause_Menu.SettingsBackBtnClicked");
            game.Send("call Pause_Menu.Resume");
            game.WaitFor("called Pause_Menu.Resume");
            game.WaitFor(Checkpoint, 15);

            game.Send("call Pause_Menu.Restart");
            game.WaitFor("[Player] Scene loaded: spacircuit");
            game.WaitFor("Loaded Settings -> Sound: 0");
            game.WaitFor("using manual override -> QualityLevel=1, TargetFPS=60");
            game.WaitFor("RaceMnagerRaceStartedTrue", 120);

            game.Send("call Pause_Menu.Exit");
            game.WaitFor("Returning from race. Source: FreePlayHomeScreen");
            game.WaitFor("[Player] Scene loaded: MainMenuScene");
        }
    }
}
