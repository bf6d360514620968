using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Xunit;

namespace IxveTo.Tests
{
    public class LaunchTests
    {
        /// <summary>A first launch loads MainMenuScene, opens GameAssets.db, gets the splash answer, shows
        /// the splash ads, whose Skip opens the welcome screen at once, and the welcome's play button brings up the
        /// login screen; the ads do not come back.</summary>
        [Fact]
        public async Task First_launch_reaches_welcome_then_login()
        {
            await using var game = await GameRun.StartAsync(seed => seed.splash.game_splash.AddRange(new[] { "/files/images/ads/a.png", "/files/images/ads/b.png" }));

            game.WaitFor("[Player] Scene loaded: MainMenuScene");
            Assert.Contains(game.Show(), l => l.StartsWith("ScreenCanvas/splashScreen/loadingText") && l.Contains("L O A D I N G"));

            game.WaitFor("[DB-Init] Database Ready");
            Assert.True(File.Exists(Path.Combine(game.DataPath, "GameAssets.db")));
            game.WaitFor("[SplashAPI] API logical SUCCESS");

            game.ShowUntil("ScreenCanvas/adsScreen/");
            game.Send("tap skipButton");
            var welcome = game.ShowUntil("ScreenCanvas/welcomeScreen/", 2);
            Assert.DoesNotContain(welcome, l => l.StartsWith("ScreenCanvas/splashScreen/") || l.StartsWith("ScreenCanvas/adsScreen/"));

            game.Send("call WelcomeScreenFadeScript.OnPlayBtnClicked");
            var login = game.ShowUntil("ScreenCanvas/loginScreen/phoneInput");
            Assert.DoesNotContain(login, l => l.StartsWith("ScreenCanvas/welcomeScreen/") || l.StartsWith("ScreenCanvas/adsScreen/"));
            Assert.Contains(login, l => l.StartsWith("ScreenCanvas/loginScreen/signInBtn") && l.Contains("interactable=false"));
        }
    }
}
