using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Microsoft.Data.Sqlite;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// The garage and the asset downloads, as Ava (a returning user on the seed's server) runs them from the
    /// Player; then the rules they rest on: DatabaseManager's version comparison, URL-by-quality choice and bundle name
    /// helpers, and the AES the garage calls are sent in.
    /// </summary>
    public class GarageTests
    {
        const string Ava = "usr-ava";

        static Task<GameRun> Start(Action<Seed> seed = null, params string[] args) => GameRun.StartAsync(seed, GameRun.SignedIn(Ava), args);

        static T Server<T>(GameRun game, Func<State, T> read)
        {
            lock (game.Server.State.Gate) return read(game.Server.State);
        }

        static Player AvaOn(State s) => s.User(Ava);

        /// <summary>Waits for a log line of this API (its tag) that holds the text.</summary>
        static string WaitFor(GameRun game, string tag, string text, int timeoutSeconds = GameRun.DefaultTimeoutSeconds) =>
            game.WaitFor(l => l.Contains(tag, StringComparison.Ordinal) && l.Contains(text, StringComparison.Ordinal), tag + " … " + text, timeoutSeconds);

        static string Shown(List<string> show, string path) => show.FirstOrDefault(l => l.StartsWith(path + " ", StringComparison.Ordinal));

        /// <summary>The Garage tab on a device with no cars yet: the car download screen, Download now, and the garage
        /// listing the first make's models.</summary>
        static List<string> OpenGarageDownloadingCars(GameRun game)
        {
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.Send("tap GarageTab");
            game.WaitFor("Car Asset Missing");
            game.Send("call CarDriverDownloadingUIScript.DownloadNowBtnClickForCarScreen_1");
            game.WaitFor("[UI] Car Download Logic Finished");
            return game.ShowUntil("ScreenCanvas/carGaragescreen/carModelNameTxt");
        }

        static List<string> OpenMyCars(GameRun game)
        {
            OpenGarageDownloadingCars(game);
            game.Send("call CarShowroomUIScript.GoToMyCarClick");
            game.WaitFor("[Player] Scene loaded: MyCarListScene");
            return game.ShowUntil("Canvas/MyCarList/carNameText [TextMeshProUGUI] \"");
        }

        // ------------------------------------------------------------------ the screens

        /// <summary>The garage lists the first make's models with the server's pick first; the other model,
        /// picked and continued, becomes Ava's car on the server and the garage returns to the dashboard.</summary>
        [Fact]
        public async Task Default_car_list_pick_and_apply()
        {
            await using var game = await Start();
            var garage = OpenGarageDownloadingCars(game);

            var models = garage.Where(l => l.Contains("/carModelListContent/") && l.Contains("[Button]")).ToList();
            Assert.Equal(2, models.Count);
            Assert.Contains("\"F1-75-V 0.1\"", models[0]);
            Assert.Contains("\"F1-75-V 0.2\"", models[1]);
            Assert.Contains("\"F1-75-V 0.1\"", Shown(garage, "ScreenCanvas/carGaragescreen/carModelNameTxt"));

            // The right arrow moves to the next model (the two rows share a name, so a tap could land on either).
            game.Send("key RightArrow down");
            game.Send("wait 0.1");
            game.Send("key RightArrow up");
            game.ShowUntil("carModelNameTxt [TextMeshProUGUI] \"F1-75-V 0.2\"");
            game.Send("call CarShowroomUIScript.ContinueBtnClick");
            WaitFor(game, "[UpdateCarModelAPI]", "API SUCCESS");

            Assert.Equal("car-f175-v2", Server(game, s => AvaOn(s).car_id));
            game.ShowUntil("ScreenCanvas/dashBoardScreen/");
        }

        /// <summary>The car shown in the garage, added to my cars (AES body), is a new car of Ava's on the server.</summary>
        [Fact]
        public async Task Adding_the_shown_car_to_my_cars()
        {
            await using var game = await Start();
            OpenGarageDownloadingCars(game);
            Assert.Single(Server(game, s => AvaOn(s).cars));

            game.Send("call CarShowroomUIScript.AddToMyCarsButtonClick");
            WaitFor(game, "[AddCarListAPI]", "API SUCCESS");

            var cars = Server(game, s => AvaOn(s).cars.Select(c => c.car_id).ToList());
            Assert.Equal(new[] { "car-f175-v2", "car-f175-v1" }, cars);
        }

        /// <summary>MyCarListScene lists Ava's car (not in use); "use" makes it her car on the server and the
        /// list, fetched again, shows it in use.</summary>
        [Fact]
        public async Task My_cars_use_in()
        {
            await using var game = await Start();
            var list = OpenMyCars(game);
            Assert.Contains("\"F1-75-V 0.2\"", Shown(list, "Canvas/MyCarList/carNameText"));
            Assert.Contains("\"Use\"", Shown(list, "Canvas/MyCarList/inUseButton"));

            game.Send("call MyCarListUIScript.CarUseInBtnClick");
            WaitFor(game, "[UseInCarAPI]", "API SUCCESS");
            var used = game.ShowUntil("inUseButton [Button] \"Using\"");
            Assert.Contains("interactable=false", Shown(used, "Canvas/MyCarList/inUseButton"));

            Assert.True(Server(game, s => AvaOn(s).cars.Single().is_selected));
            Assert.Equal("car-f175-v2", Server(game, s => AvaOn(s).car_id));
        }

        /// <summary>CarCustomizeScene for Ava's car: a livery, rim, spoiler and tyre picked from their tools, saved
        /// (PUT, AES), are the car's kit on the server, and the game returns to my cars.</summary>
        [Fact]
        public async Task Customise_a_car_and_save()
        {
            await using var game = await Start();
            OpenMyCars(game);
            game.Send("call MyCarListUIScript.CustomizeButtonClick");
            game.WaitFor("[Player] Scene loaded: CarCustomizeScene");
            var textures = game.ShowUntil("carTextureContent/CarCustomizeScreenScript.carTextureItemPrefab(Clone)");
            Assert.Equal(4, textures.Count(l => l.Contains("carTextureItemPrefab(Clone) [Button]")));

            // The last tile of each tool: livery 3, rim 2, spoiler 2, tyre 2.
            foreach (var (tool, tile) in new[] { ("TextureTool", "carTextureItemPrefab"), ("RimTool", "carWheelRingPrefab"),
                                                 ("SpoilerTool", "carSpoilerPrefab"), ("TyreTool", "carTyrePrefab") })
            {
                game.Send("tap " + tool);
                game.Send("tap CarCustomizeScreenScript." + tile + "(Clone)");
            }
            game.Send("call CarCustomizeScreenScript.SaveAndChangeBtnClick");
            WaitFor(game, "[UpdateCustomizedCarAPI]", "API SUCCESS");
            game.WaitFor("[Player] Scene loaded: MyCarListScene");

            var kit = Server(game, s => AvaOn(s).cars.Single().car_kit);
            Assert.Equal((3, 2, 2, 2), (kit.selectedTextureIndex, kit.selectedSpoilerIndex, kit.selectedTyreIndex, kit.selectedRimsIndex));
        }

        /// <summary>The driver tab (after the driver download) lists the drivers with Ava's first; the other one,
        /// picked and continued, is her driver on the server.</summary>
        [Fact]
        public async Task Driver_list_pick_and_save()
        {
            await using var game = await Start();
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.Send("tap DriverTab");
            game.WaitFor("Driver Asset Missing");
            game.Send("call CarDriverDownloadingUIScript.DownloadNowBtnClickForDriverScreen_1");
            var drivers = game.ShowUntil("driverModelContent/DriverListUIScript.driverModelPrefab(Clone)")
                .Where(l => l.Contains("driverModelPrefab(Clone) [Button]")).ToList();
            Assert.Equal(2, drivers.Count);
            Assert.Contains("\"Mia Stone\"", drivers[0]);
            Assert.Contains("\"Lando White\"", drivers[1]);

            game.Send("tap DriverListUIScript.driverModelPrefab(Clone)");
            game.ShowUntil("driverNameText [TextMeshProUGUI] \"Lando White\"");
            game.Send("tap driverSelectionScreen/continueBtn");
            WaitFor(game, "[UpdateDriverAPI]", "API SUCCESS");

            Assert.Equal("drv-lando-white", Server(game, s => AvaOn(s).driver_id));
        }

        /// <summary>Back from my cars the game opens the showroom scene, whose sequence runs: the platforms filled
        /// (with the fallback cars and drivers: no race participants), the camera tour, the garage intro's reveal and
        /// drive-out ending on the garage's UI; the Spa intro lines its cars up and tours them.</summary>
        [Fact]
        public async Task Showroom_and_intro_sequences_run()
        {
            await using var game = await Start();
            OpenMyCars(game);
            game.Send("call MyCarListUIScript.BackBtnClick");
            game.WaitFor("[Player] Scene loaded: CarShowRoomScene");
            game.WaitFor("[SpacircuitIntroManager] 3 cars spawned. Starting camera sequence.");
            game.WaitFor("[ShowroomManager] 3 slots populated (0 real, 3 fallback). Starting tour.");
            game.WaitFor("Show Room Tour complete");
            game.WaitFor("[GarageIntroManager] 3 cars spawned. Starting reveal.");
            game.WaitFor("[GarageIntroManager] Moving camera to anchor 1: RunwayCamera1");
            game.WaitFor("Starting Game");
            Assert.DoesNotContain(game.Log.Split('\n').SkipWhile(l => !l.Contains("Scene loaded: CarShowRoomScene")),
                l => l.StartsWith("[Error]") || l.StartsWith("[Exception]"));
        }

        /// <summary>The garage's car download checks the versions, saves each car and car livery bundle under
        /// GameAssets and records it in GameAssets.db; on the next launch the garage opens on them with no download.</summary>
        [Fact]
        public async Task Downloaded_cars_are_found_again_on_the_next_launch()
        {
            var game = await Start();
            try
            {
                OpenGarageDownloadingCars(game);
                Assert.Contains(game.Log.Split('\n'), l => l.Contains("[CheckVersionAPI]") && l.Contains("HTTP Success"));
                foreach (string file in new[] { "Cars/core_f1-75_car_low", "Cars/core_f10_car_low", "CarTextures/f1-75-v_0_1_texture_low",
                                                "CarTextures/f1-75-v_0_2_texture_low", "CarTextures/f10-v_0_1_texture_low" })
                    Assert.StartsWith("bundle ", File.ReadAllText(Path.Combine(game.DataPath, "GameAssets", file)));
                Assert.Equal(new[] { "core-f1-75:core_f1-75_car_low", "core-f10:core_f10_car_low" }, Rows(game, "Cars"));
                Assert.Equal(3, Rows(game, "CarTextures").Count);
                Assert.Equal("1.0", Query(game, "SELECT * FROM MasterCategory").Single(r => r.Contains("1_Cars")).Split('|')[1]);

                game = game.Relaunch();
                game.WaitFor("FLOW : Opening Dashboard Screen");
                game.Send("tap GarageTab");
                WaitFor(game, "[GetDefaultCarListAPI]", "API SUCCESS");
                game.ShowUntil("ScreenCanvas/carGaragescreen/carModelNameTxt");
                Assert.DoesNotContain(game.Log.Split('\n'), l => l.Contains("Car Asset Missing") || l.Contains("DOWNLOAD TRIGGERED"));
            }
            finally { await game.DisposeAsync(); }
        }

        /// <summary>A free-play track's download (from its card) and then a tournament's (from the tournament list)
        /// save the track, scene and texture bundles and record the free-play and tournament versions; the free-play card
        /// then offers the race instead of the download.</summary>
        [Fact]
        public async Task Free_play_and_tournament_downloads_are_recorded()
        {
            await using var game = await Start();
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.Send("call DashBoardUIScript.FreePlayClicked");
            game.Send("call FreePlayHomeScreenController.HotLapButtonClick");
            game.ShowUntil("FreePlayController.cardPrefab(Clone)/downloadAssetButton");
            game.Send("tap downloadAssetButton");
            game.ShowUntil("ScreenCanvas/downloadAssetsScreen/downloadButton");
            game.Send("tap downloadAssetsScreen/downloadButton");
            game.WaitFor("[DownloadAll] All assets downloaded successfully for fp-spa-hotlap");
            var card = game.ShowUntil("FreePlayController.cardPrefab(Clone)/overAllButton");
            Assert.DoesNotContain(card, l => l.Contains("downloadAssetButton"));
            foreach (string file in new[] { "Tracks/spacircuit_track", "TrackScenes/spacircuit_track_scene", "TrackTextures/spacircuit_texture_low" })
                Assert.True(File.Exists(Path.Combine(game.DataPath, "GameAssets", file)), file);
            Assert.Equal(new[] { "fp-spa-hotlap|1.0" }, Query(game, "SELECT * FROM FreePlayVersion"));

            game.Send("tap TournamentTab");
            game.ShowUntil("TournamentListingController.tournamentItemPrefab(Clone)/downloadAssetButton");
            game.Send("tap TournamentListingController.tournamentItemPrefab(Clone)/downloadAssetButton");
            string id = game.WaitFor("[DownloadAssetsScreen] Source: TournamentListing").Split("TournamentID: ")[1].Split(',')[0];
            game.Send("tap downloadAssetsScreen/downloadButton");
            game.WaitFor("[DownloadAssetsSuccessScreen] Source: TournamentListing");
            Assert.Equal(new[] { id + "|1.0" }, Query(game, "SELECT * FROM TournamentVersion"));
        }

        /// <summary>The free-play loading screen shows the server's track tips while the download runs; one bundle the
        /// server cannot serve keeps it retrying until Cancel stops it and goes back, with nothing recorded; Skip then
        /// fetches the track details and starts the race on the default assets (the track detail never opened).</summary>
        [Fact]
        public async Task Loading_screen_tips_cancel_and_skip()
        {
            // A livery whose name breaks its URL: the server answers 404 for it.
            await using var game = await Start(seed => seed.cars.Add(new Car
            {
                id = "car-f10-v9", make_id = "mk-verde", category_id = seed.cars[0].category_id, name = "F10-V 0.9?", bundle_name = "F10", version = "1.0",
            }));
            game.WaitFor("FLOW : Opening Dashboard Screen");
            game.Send("call DashBoardUIScript.FreePlayClicked");
            game.Send("call FreePlayHomeScreenController.HotLapButtonClick");
            game.ShowUntil("FreePlayController.cardPrefab(Clone)/downloadAssetButton");
            game.Send("tap downloadAssetButton");
            game.ShowUntil("ScreenCanvas/downloadAssetsScreen/downloadButton");
            game.Send("tap downloadAssetsScreen/downloadButton");
            game.WaitFor("Download Failed");

            var loading = game.ShowUntil("\"Learn the track\"");
            Assert.Contains(loading, l => l.StartsWith("ScreenCanvas/downloadAssetsLoadingScreen/") && l.Contains("\"Practice on Spa before a tournament.\""));
            game.Send("tap downloadAssetsLoadingScreen/cancelButton");
            game.WaitFor("[DatabaseManager] All downloads cancelled");
            game.ShowUntil("ScreenCanvas/downloadAssetsScreen/downloadButton");

            Thread.Sleep(3000);   // longer than the download's retry wait
            Assert.Empty(Query(game, "SELECT * FROM FreePlayVersion"));
            int failures = game.Log.Split('\n').Count(l => l.Contains("Download Failed"));
            game.Show();
            Assert.Equal(failures, game.Log.Split('\n').Count(l => l.Contains("Download Failed")));

            game.Send("tap downloadAssetsScreen/skipButton");
            game.WaitFor("Starting Mode: Training_HotLap");
        }

        // ------------------------------------------------------------------ GameAssets.db

        static List<string> Query(GameRun game, string sql)
        {
            using var db = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = Path.Combine(game.DataPath, "GameAssets.db"), Mode = SqliteOpenMode.ReadOnly, Pooling = false }.ToString());
            db.Open();
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            using var r = cmd.ExecuteReader();
            var rows = new List<string>();
            while (r.Read()) rows.Add(string.Join("|", Enumerable.Range(0, r.FieldCount).Select(i => r.IsDBNull(i) ? "" : Convert.ToString(r.GetValue(i)))));
            return rows;
        }

        /// <summary>An asset table's rows as "id:bundle file".</summary>
        static List<string> Rows(GameRun game, string table) =>
            Query(game, "SELECT * FROM " + table).Select(r => r.Split('|')).Select(c => c[0] + ":" + c[c.Length - 1]).ToList();

        // ------------------------------------------------------------------ the rules

        static readonly DatabaseManager Db = (DatabaseManager)RuntimeHelpers.GetUninitializedObject(typeof(DatabaseManager));

        static object Call(string method, params object[] args)
        {
            var m = typeof(DatabaseManager).GetMethod(method, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
            return m.Invoke(m.IsStatic ? null : Db, args);
        }

        /// <summary>A stored bundle is replaced only when the server's version is strictly newer, part by part.</summary>
        [Theory]
        [InlineData("1.0", "1.1", true)]
        [InlineData("1.9", "1.10", true)]
        [InlineData("1.10", "1.9", false)]
        [InlineData("1.0", "1.0", false)]
        [InlineData("2.0", "1.5", false)]
        [InlineData(null, "1.0", true)]
        [InlineData("", "", false)]
        [InlineData("1.0a", "1.0b", true)]
        public void Server_version_newer_than_local(string local, string server, bool newer) =>
            Assert.Equal(newer, (bool)Call("IsNewerVersion", local, server));

        /// <summary>Of a car or car-livery comma list the URL with the device's quality suffix ("_low") is taken;
        /// other categories and lists without it take the first.</summary>
        [Theory]
        [InlineData("https://cdn/x_high.bundle,https://cdn/x_low.bundle", 1, "https://cdn/x_low.bundle")]
        [InlineData("https://cdn/x_high.bundle, https://cdn/x_LOW.bundle?t=_high", 2, "https://cdn/x_LOW.bundle?t=_high")]
        [InlineData("https://cdn/x_high.bundle,https://cdn/x_low.bundle", 5, "https://cdn/x_high.bundle")]
        [InlineData("https://cdn/x_high.bundle?q=_low,https://cdn/x_med.bundle", 1, "https://cdn/x_high.bundle?q=_low")]
        [InlineData(" https://cdn/only.bundle ", 1, "https://cdn/only.bundle")]
        [InlineData("", 1, null)]
        public void Url_picked_by_quality(string urls, int category, string picked) =>
            Assert.Equal(picked, (string)Call("PickURLByQuality", urls, category));

        /// <summary>How a bundle's file name is built (clean name, category tag) and matched against one already loaded
        /// (quality suffix, trailing server id).</summary>
        [Theory]
        [InlineData("GetCleanName", "Track Hardcode ", "track_hardcode")]
        [InlineData("GetCleanName", "", "unknown")]
        [InlineData("StripQualitySuffix", "core_f10_car_LOW", "core_f10_car")]
        [InlineData("StripQualitySuffix", "spacircuit_track", "spacircuit_track")]
        [InlineData("StripTrailingGuidSuffix", "spa_texture_low_0f8fad5b-d9cb-469f-a165-70867728950e.bundle", "spa_texture_low")]
        [InlineData("StripTrailingGuidSuffix", "spa_texture_low_trn-live-cup", "spa_texture_low_trn-live-cup")]
        public void Bundle_name_helpers(string helper, string input, string expected) =>
            Assert.Equal(expected, (string)Call(helper, input));

        [Theory]
        [InlineData(1, "car")]
        [InlineData(2, "texture")]
        [InlineData(3, "driver")]
        [InlineData(4, "texture")]
        [InlineData(5, "track")]
        [InlineData(6, "texture")]
        [InlineData(7, "track_scene")]
        [InlineData(9, "asset")]
        public void Category_tag(int category, string tag) => Assert.Equal(tag, Db.GetCategoryTag(category));

        [Theory]
        [InlineData("car_a", "car_a_low", true)]
        [InlineData("car_a", "CAR_A", true)]
        [InlineData("car_a", "car_ab", false)]
        [InlineData("car_a", "car_a_low_x", false)]
        [InlineData("", "car_a", false)]
        public void Same_bundle_but_for_quality(string loaded, string target, bool same) =>
            Assert.Equal(same, (bool)Call("IsSameBundleIgnoringQualitySuffix", loaded, target));

        [Theory]
        [InlineData("x_0f8fad5b-d9cb-469f-a165-70867728950e.bundle", true)]
        [InlineData("x_0f8fad5bd9cb469fa16570867728950e", false)]
        [InlineData("0f8fad5b-d9cb-469f-a165-70867728950e", false)]
        public void Trailing_server_id(string name, bool has) => Assert.Equal(has, (bool)Call("HasGuidSuffix", name));

        /// <summary>The garage bodies: what one side encrypts the other reads back (a fresh IV each time); anything
        /// else reads as null.</summary>
        [Fact]
        public void Aes_round_trip()
        {
            string json = "{\"player_id\":\"usr-ava\",\"car_kit\":{\"selectedTextureIndex\":3},\"name\":\"F1-75-V 0.2 ✓\"}";
            string a = AESCrypto.EncryptJson(json), b = AESCrypto.EncryptJson(json);
            Assert.NotEqual(a, b);
            Assert.Equal(json, AESCrypto.DecryptToJson(a));
            Assert.Equal(json, AESCrypto.DecryptToJson(b));
            // The IV, then the text padded to whole 16-byte blocks.
            Assert.Equal(16 + (System.Text.Encoding.UTF8.GetByteCount(json) / 16 + 1) * 16, Convert.FromBase64String(a).Length);
            Assert.Null(AESCrypto.DecryptToJson(Convert.ToBase64String(new byte[16])));
            Assert.Null(AESCrypto.DecryptToJson("not base64"));
            byte[] tampered = Convert.FromBase64String(a);
            tampered[tampered.Length - 17] ^= 1;   // flips the last plain byte, the padding
            Assert.Null(AESCrypto.DecryptToJson(Convert.ToBase64String(tampered)));
        }
    }
}
