// Stand-in for the game's REST server: garage (cars, drivers, my cars — four of these calls are AES
// text both ways), asset versions for downloads, loading tips, and free play (list, track detail,
// posting a result and reading it back).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    /// <summary>What the server tells about downloadable assets (splash version_data, garage/version-check).</summary>
    public static class Assets
    {
        private static JObject Size() => new JObject { ["android"] = "0.01", ["windows"] = "0.01", ["ios"] = "0.01", ["mac"] = "0.01" };

        private static JObject Category(string version, IEnumerable<JObject> items) =>
            new JObject { ["version"] = version, ["data"] = new JArray(items) };

        private static JObject Texture(string id, string version, string subjectId, string subjectType, string url) => new JObject
        {
            ["id"] = id,
            ["version"] = version,
            ["tournament_id"] = "",
            ["subject_id"] = subjectId,
            ["subject_type"] = subjectType,
            ["is_default"] = 1,
            ["texture_url"] = View.PlatformUrl(url),
            ["file_size"] = Size()
        };

        /// <summary>GameData.MasterVersionData: every car, driver and track bundle with its version and URL.
        /// A track's prefab_url is "model bundle,scene bundle" as DatabaseManager splits it.</summary>
        public static JObject VersionData(State s, string tournamentId, string freePlayId, bool defaultsOnly)
        {
            AssetVersions v = s.Data.versions;
            Tournament t = s.Tournament(tournamentId);
            return new JObject
            {
                ["tournament_version"] = t?.tournament_version ?? s.Data.settings.tournament_version,
                ["car"] = Category(v.car, s.Data.cars.GroupBy(c => c.bundle_name).Select(g => new JObject
                {
                    ["id"] = "core-" + State.Clean(g.Key),
                    ["name"] = "Core_" + g.Key,
                    ["version"] = g.First().version ?? v.car,
                    ["prefab_url"] = View.PlatformUrl(State.CarCoreUrl(g.First())),
                    ["file_size"] = Size()
                })),
                ["car_texture"] = Category(v.car_texture, s.Data.cars.Select(c =>
                    Texture(c.id + "-tex", c.version ?? v.car_texture, c.id, "car", State.CarTextureUrl(c)))),
                ["driver"] = Category(v.driver, s.Data.drivers.Select(d => new JObject
                {
                    ["id"] = d.id,
                    ["name"] = "Core_" + d.bundle_name + "_Driver",
                    ["version"] = d.version ?? v.driver,
                    ["prefab_url"] = View.PlatformUrl(State.DriverCoreUrl(d)),
                    ["file_size"] = Size()
                })),
                ["driver_texture"] = Category(v.driver_texture, s.Data.drivers.Select(d =>
                    Texture(d.id + "-tex", d.version ?? v.driver_texture, d.id, "driver", State.DriverTextureUrl(d)))),
                ["track"] = Category(v.track, s.Data.tracks.Select(tr => new JObject
                {
                    ["id"] = tr.id,
                    ["name"] = tr.scene,
                    ["version"] = tr.version ?? v.track,
                    ["prefab_url"] = View.PlatformUrl(State.TrackModelUrl(tr) + "," + State.TrackSceneUrl(tr)),
                    ["match_id"] = new JArray(s.AllMatches().Where(x => s.MatchTrack(x.s, x.m)?.id == tr.id).Select(x => x.m.id)),
                    ["file_size"] = Size()
                })),
                ["track_texture"] = Category(v.track_texture, s.Data.tracks.Select(tr =>
                    Texture(tr.id + "-tex", tr.version ?? v.track_texture, tr.id, "track", State.TrackTextureUrl(tr))))
            };
        }

        private static double Num(JToken t) =>
            t != null && double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        private static double Ver(string v) =>
            double.TryParse(v, NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        /// <summary>NO_UPDATES when every version the game sent is at least the server's, SUCCESS otherwise.</summary>
        public static string UpdateCode(State s, JObject body)
        {
            AssetVersions v = s.Data.versions;
            bool behind = Num(body["car_version"]) < Ver(v.car)
                || Num(body["car_texture"]?["version"]) < Ver(v.car_texture)
                || Num(body["driver_version"]) < Ver(v.driver)
                || Num(body["driver_texture"]?["version"]) < Ver(v.driver_texture)
                || Num(body["track_version"]) < Ver(v.track)
                || Num(body["track_texture"]?["version"]) < Ver(v.track_texture);
            return behind ? "SUCCESS" : "NO_UPDATES";
        }
    }

    public static class GarageRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "POST", "v21/garage/version-check", VersionCheck);
            Wire.Map(app, s, "POST", "v2/garage/default-car-listing", DefaultCars);
            Wire.Map(app, s, "POST", "v21/garage/drivers/default", DefaultDrivers);
            Wire.Map(app, s, "POST", "v2/garage/drivers/default", DefaultDrivers);
            Wire.Map(app, s, "POST", "v21/garage/player-apply-car", ApplyDefaultCar);
            Wire.Map(app, s, "POST", "v1/garage/player-apply-car", UseOwnedCar, aes: true);
            Wire.Map(app, s, "POST", "v1/garage/player-car-create", CreateOwnedCar, aes: true);
            Wire.Map(app, s, "POST", "v1/garage/user-car-listing", OwnedCars, aes: true);
            Wire.Map(app, s, "PUT", "v1/garage/player-car-update", UpdateOwnedCar, aes: true);
            Wire.Map(app, s, "POST", "v1/general/profile", SelectDriver);
            Wire.Map(app, s, "POST", "v2/game-play/list/tip", Tips);
            Wire.Map(app, s, "POST", "v2/organizer/list-free-play", FreePlayList);
            Wire.Map(app, s, "POST", "v2/organizer/list-car-driver", FreePlayDetail);
            Wire.Map(app, s, "POST", "v2/organizer/update-free-play-result", FreePlayPostResult);
            Wire.Map(app, s, "POST", "v2/organizer/list-free-play-result", FreePlayReadResult);
        }

        private static Reply VersionCheck(Call c)
        {
            string tournament = c.Body["track_texture"]?["tournament_id"]?.ToString();
            string freePlay = c.Body["track_texture"]?["free_play_id"]?.ToString();
            var data = Assets.VersionData(c.S, tournament, freePlay, c.Int("is_default") == 1);
            string code = Assets.UpdateCode(c.S, c.Body);
            return Reply.Top(new JObject { ["data"] = data }, code);
        }

        // ------------------------------------------------------------------ cars

        private static Reply DefaultCars(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            string category = c.Str("category_id");
            var categories = s.Data.car_categories.Where(x => x.id == category).ToList();
            if (categories.Count == 0) categories = s.Data.car_categories;
            return Reply.Ok(new JArray(categories.Select(cat => new JObject
            {
                ["category_id"] = cat.id,
                ["name"] = cat.name,
                ["user_selected_car_id"] = s.SelectedCar(p)?.id,
                ["makes"] = new JArray(s.Data.makes.Select(mk => new JObject
                {
                    ["make_id"] = mk.id,
                    ["name"] = mk.name,
                    ["cars"] = new JArray(s.Data.cars.Where(car => car.make_id == mk.id && (car.category_id == null || car.category_id == cat.id))
                        .Select(car => View.CarModel(s, car)))
                }).Where(o => ((JArray)o["cars"]).Count > 0))
            })));
        }

        private static void SelectOwned(Player p, UserCar chosen)
        {
            foreach (UserCar uc in p.cars) uc.is_selected = uc == chosen;
        }

        /// <summary>Picks a showroom car (JSON, v21): it becomes the player's selected car.</summary>
        private static Reply ApplyDefaultCar(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("player_id"));
            if (p == null) return Reply.UserNotFound();
            if (AccountRoutes.IsLocked(s, p)) return AccountRoutes.Locked();
            Car car = s.Car(c.Str("car_id"));
            if (car == null) return Reply.NotFound("Car not found");
            if (c.Body["apply"] == null || c.Bool("apply"))
            {
                p.car_id = car.id;
                SelectOwned(p, p.cars.FirstOrDefault(uc => uc.car_id == car.id));
            }
            return Reply.Ok(new JObject { ["player_id"] = p.id, ["car_id"] = car.id, ["type"] = c.Str("type") ?? "default" }, "Car applied");
        }

        private static Reply OwnedCars(Call c)
        {
            Player p = c.S.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            return Reply.Ok(new JArray(p.cars.Select(uc => View.UserCar(c.S, p, uc))));
        }

        private static CarKit ReadKit(JToken t, CarKit into)
        {
            if (t is JObject o)
            {
                into.selectedTextureIndex = o["selectedTextureIndex"]?.ToObject<int?>() ?? into.selectedTextureIndex;
                into.selectedSpoilerIndex = o["selectedSpoilerIndex"]?.ToObject<int?>() ?? into.selectedSpoilerIndex;
                into.selectedTyreIndex = o["selectedTyreIndex"]?.ToObject<int?>() ?? into.selectedTyreIndex;
                into.selectedRimsIndex = o["selectedRimsIndex"]?.ToObject<int?>() ?? into.selectedRimsIndex;
            }
            return into;
        }

        private static Reply CreateOwnedCar(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("player_id"));
            if (p == null) return Reply.UserNotFound();
            Car car = s.Car(c.Str("car_id"));
            if (car == null) return Reply.NotFound("Car not found");
            var uc = new UserCar { id = s.NewId("pcar"), car_id = car.id, car_kit = ReadKit(c.Body["car_kit"], new CarKit()) };
            p.cars.Add(uc);
            return Reply.Ok(View.UserCar(s, p, uc), "Car added to your garage");
        }

        private static Reply UseOwnedCar(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("player_id"));
            if (p == null) return Reply.UserNotFound();
            if (AccountRoutes.IsLocked(s, p)) return AccountRoutes.Locked();
            UserCar uc = p.cars.FirstOrDefault(x => x.id == c.Str("player_car_id"));
            if (uc == null) return Reply.NotFound("Car not found in your garage");
            if (c.Body["apply"] == null || c.Bool("apply"))
            {
                SelectOwned(p, uc);
                p.car_id = uc.car_id;
            }
            else uc.is_selected = false;
            return Reply.Ok(View.UserCar(s, p, uc), "Car applied");
        }

        private static Reply UpdateOwnedCar(Call c)
        {
            State s = c.S;
            string id = c.Str("id");
            Player owner = s.Data.players.FirstOrDefault(p => !p.deleted && p.cars.Any(x => x.id == id));
            if (owner == null) return Reply.NotFound("Car not found in your garage");
            UserCar uc = owner.cars.First(x => x.id == id);
            ReadKit(c.Body["car_kit"], uc.car_kit);
            return Reply.Ok(new JArray(owner.cars.Select(x => View.UserCar(s, owner, x))), "Car updated");
        }

        // ------------------------------------------------------------------ drivers

        private static Reply DefaultDrivers(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            return Reply.Ok(new JObject
            {
                ["user_selected_driver_id"] = s.SelectedDriver(p)?.id,
                ["drivers"] = new JArray(s.Data.drivers.Select(View.DriverListing))
            });
        }

        private static Reply SelectDriver(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            if (AccountRoutes.IsLocked(s, p)) return AccountRoutes.Locked();
            Driver d = s.Driver(c.Str("driver_id"));
            if (d == null) return Reply.NotFound("Driver not found");
            p.driver_id = d.id;
            return Reply.Ok(new JObject { ["user_id"] = p.id, ["driver_id"] = d.id, ["driver_image"] = d.preview_image }, "Driver selected");
        }

        private static Reply Tips(Call c)
        {
            string type = c.Str("type"), userType = c.Str("user_type");
            var tips = c.S.Data.tips.Where(t => t.status == "active").ToList();
            if (!string.IsNullOrEmpty(type) && tips.Any(t => t.type == type)) tips = tips.Where(t => t.type == type).ToList();
            if (!string.IsNullOrEmpty(userType)) tips = tips.Where(t => string.IsNullOrEmpty(t.user_type) || t.user_type == userType).ToList();
            return Reply.Ok(new JArray(tips.Select(t => new JObject
            {
                ["id"] = t.id, ["type"] = t.type, ["title"] = t.title, ["description"] = t.description, ["logo"] = t.logo, ["status"] = t.status
            })));
        }

        // ------------------------------------------------------------------ free play

        private static string NormalMode(string mode) =>
            (mode ?? "").ToLowerInvariant().Replace("_", "").Replace(" ", "").TrimEnd('s');

        private static FreePlayResult Best(FreePlayGame g) =>
            g.results.Where(r => r.best_lap > 0).OrderBy(r => r.best_lap).FirstOrDefault();

        private static JObject GameItem(State s, FreePlayGame g, bool detail)
        {
            Track tr = s.Track(g.track_id);
            FreePlayResult best = Best(g);
            Player bestPlayer = s.AnyPlayer(best?.user_id);
            var o = new JObject
            {
                ["id"] = g.id,
                ["game_name"] = g.game_name,
                ["banner_url"] = g.banner_url,
                ["mode"] = g.mode,
                ["logo"] = g.logo,
                ["description"] = g.description,
                ["track_id"] = tr?.id,
                ["track_name"] = tr?.name,
                ["track_mode"] = g.track_mode,
                ["track_length"] = tr?.length_meters.ToString(),
                ["no_of_laps"] = g.no_of_laps,
                ["game_difficulty_level"] = g.game_difficulty_level,
                ["is_recommended"] = g.is_recommended,
                ["best_lap"] = Standings.Seconds(best?.best_lap ?? 0),
                ["best_driver"] = bestPlayer?.player_name,
                ["driver_name"] = bestPlayer?.player_name,
                ["free_play_id"] = g.id,
                ["free_play_version"] = g.free_play_version,
                ["time_duration"] = g.time_duration,
                ["track_version"] = tr?.version,
                ["weather"] = g.weather
            };
            if (detail)
            {
                o["thumbnail_url"] = tr?.thumbnail_url;
                o["temperature"] = g.temperature;
            }
            return o;
        }

        private static Reply FreePlayList(Call c)
        {
            State s = c.S;
            string mode = NormalMode(c.Str("mode"));
            var games = s.Data.free_play.Where(g => mode == "" || mode == "all" || NormalMode(g.mode) == mode).ToList();
            var (start, length, next) = View.Page(games.Count, c.Int("start_index"), c.Int("length"));
            return Reply.Top(new JObject
            {
                ["total_count"] = games.Count,
                ["start_index"] = start,
                ["length"] = length,
                ["next_index"] = next,
                ["data"] = new JArray(games.Skip(start).Take(length).Select(g => GameItem(s, g, false)))
            });
        }

        private static Reply FreePlayDetail(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            FreePlayGame g = s.FreePlay(c.Str("game_id"));
            if (g == null) return Reply.NotFound("Game not found");
            Car selectedCar = s.SelectedCar(p);
            Driver selectedDriver = s.SelectedDriver(p);
            var cars = s.Data.cars.OrderBy(x => x == selectedCar ? 0 : 1);
            var drivers = s.Data.drivers.OrderBy(x => x == selectedDriver ? 0 : 1);
            return Reply.Ok(new JObject
            {
                ["game"] = GameItem(s, g, true),
                ["drivers"] = new JArray(drivers.Select(d => new JObject
                {
                    ["driver_id"] = d.id,
                    ["driver_type"] = d.driver_type,
                    ["driver_kit"] = d.kit.suit,
                    ["preview_image"] = d.preview_image,
                    ["driver"] = new JObject
                    {
                        ["name"] = d.name,
                        ["gender"] = d.gender,
                        ["description"] = d.description,
                        ["driver_stats"] = new JObject
                        {
                            ["speed"] = d.stats.speed, ["focus"] = d.stats.focus, ["handling"] = d.stats.handling,
                            ["overtaking"] = d.stats.overtaking, ["consistency"] = d.stats.consistency,
                            ["age"] = d.stats.age, ["country"] = d.stats.country
                        },
                        ["driver_traits"] = JArray.FromObject(d.traits),
                        ["kit"] = new JObject { ["suit"] = d.kit.suit, ["helmet"] = d.kit.helmet },
                        ["bundle_name"] = d.bundle_name,
                        ["preview_image"] = d.preview_image
                    }
                })),
                ["cars"] = new JArray(cars.Select(car => new JObject
                {
                    ["make_id"] = car.make_id,
                    ["car_id"] = car.id,
                    ["car"] = new JObject
                    {
                        ["name"] = car.name,
                        ["description"] = car.description,
                        ["title"] = car.title,
                        ["model_code"] = car.model_code,
                        ["prefab_url"] = View.PlatformUrl(State.CarCoreUrl(car)),
                        ["car_stats"] = JObject.FromObject(car.stats),
                        ["kit_json"] = new JObject { ["kitType"] = car.kit_type },
                        ["thumbnail"] = car.thumbnail,
                        ["bundle_name"] = car.bundle_name
                    }
                }))
            });
        }

        private static double Number(JToken t) =>
            t != null && double.TryParse(t.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double d) ? d : 0;

        private static Reply FreePlayPostResult(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            FreePlayGame g = s.FreePlay(c.Str("game_id"));
            if (g == null) return Reply.NotFound("Game not found");
            var laps = (c.Body["lap_json"] as JArray ?? new JArray()).OfType<JObject>()
                .Select(l => new LapTime { lap = l["lap"]?.ToObject<int?>() ?? 0, time = Number(l["time"]) }).ToList();
            var r = new FreePlayResult
            {
                id = s.NewId("fpr"),
                user_id = p.id,
                best_time = Number(c.Body["best_time"]),
                lap_json = laps,
                top_speed = Number(c.Body["top_speed"]),
                acceleration = Number(c.Body["acceleration"]),
                best_lap = Number(c.Body["best_lap"]),
                average_lap = Number(c.Body["average_lap"]),
                created_at = s.NowIso
            };
            if (r.best_lap <= 0 && laps.Count > 0) r.best_lap = laps.Where(l => l.time > 0).Select(l => l.time).DefaultIfEmpty(0).Min();
            if (r.average_lap <= 0 && laps.Count > 0) r.average_lap = laps.Average(l => l.time);
            g.results.Add(r);
            return Reply.Ok(new JObject { ["freeplay_user_data_id"] = r.id }, "Result saved");
        }

        private static Reply FreePlayReadResult(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            FreePlayGame g = s.FreePlay(c.Str("game_id"));
            if (g == null) return Reply.NotFound("Game not found");
            string id = c.Str("freeplay_user_data_id");
            var mine = g.results.Where(x => x.user_id == p.id).ToList();
            FreePlayResult r = !string.IsNullOrEmpty(id) ? mine.FirstOrDefault(x => x.id == id) : mine.LastOrDefault();
            if (r == null) return Reply.NoData("No result for this game yet");

            FreePlayResult previous = mine.Where(x => x != r && State.ParseTime(x.created_at) <= State.ParseTime(r.created_at) && x.best_time > 0)
                .OrderBy(x => x.best_time).FirstOrDefault();
            var top = g.results.Where(x => x.best_time > 0).OrderBy(x => x.best_time).Take(3).ToList();
            string TopTime(int i) => i < top.Count ? Standings.Seconds(top[i].best_time) : "";
            Track tr = s.Track(g.track_id);
            double total = r.lap_json.Count > 0 ? r.lap_json.Sum(l => l.time) : r.best_time;

            return Reply.Ok(new JObject
            {
                ["id"] = r.id,
                ["game_name"] = g.game_name,
                ["banner_url"] = g.banner_url,
                ["mode"] = g.mode,
                ["logo"] = g.logo,
                ["description"] = g.description,
                ["track_name"] = tr?.name,
                ["track_mode"] = g.track_mode,
                ["track_length"] = tr?.length_meters.ToString(),
                ["no_of_laps"] = g.no_of_laps,
                ["game_difficulty_level"] = g.game_difficulty_level,
                ["player_name"] = p.player_name,
                ["best_time_1"] = TopTime(0),
                ["best_time_2"] = TopTime(1),
                ["best_time_3"] = TopTime(2),
                ["previous_best"] = previous == null ? (double?)null : previous.best_time,
                ["lap_json"] = new JArray(r.lap_json.Select(l => new JObject { ["lap"] = l.lap, ["time"] = l.time })),
                ["total_time"] = Standings.Seconds(total),
                ["acceleration"] = r.acceleration.ToString("0.##", CultureInfo.InvariantCulture),
                ["top_speed"] = r.top_speed.ToString("0.##", CultureInfo.InvariantCulture),
                ["best_lap"] = Standings.Seconds(r.best_lap),
                ["average_lap"] = Standings.Seconds(r.average_lap),
                ["free_play_id"] = g.id,
                ["time_duration"] = g.time_duration,
                ["weather"] = g.weather,
                ["temperature"] = g.temperature
            });
        }
    }
}
