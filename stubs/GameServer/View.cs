// Stand-in for the game's REST server: JSON shapes that several answers share, with the field names the
// game's GameData classes read (player cards, tournament cards, live matches, cars, drivers, tracks).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class View
    {
        public static JObject PlatformUrl(string url) =>
            new JObject { ["android"] = url, ["windows"] = url, ["ios"] = url, ["mac"] = url };

        public static JObject TrackRef(Track t) => t == null ? null : new JObject
        {
            ["id"] = t.id, ["name"] = t.name, ["location"] = t.location, ["version"] = t.version
        };

        public static JObject TrackSettings(Tournament t) => new JObject
        {
            ["temperature"] = t.track_settings.temperature,
            ["weather"] = t.track_settings.weather,
            ["track_type"] = t.track_settings.track_type
        };

        public static JArray PrizeDescription(Tournament t) =>
            new JArray(t.prize_description.Select(p => new JObject { ["insert"] = p }));

        /// <summary>The first track a tournament races on.</summary>
        public static Track MainTrack(State s, Tournament t)
        {
            Stage first = t.stages.OrderBy(x => x.order).FirstOrDefault();
            return s.MatchTrack(first, first?.matches.FirstOrDefault());
        }

        public static int MainLaps(State s, Tournament t)
        {
            Stage first = t.stages.OrderBy(x => x.order).FirstOrDefault();
            return s.MatchLaps(first, first?.matches.FirstOrDefault());
        }

        /// <summary>Fields every tournament summary carries (dashboard lists, tournament list, details).</summary>
        public static JObject TournamentBase(State s, Tournament t, Player viewer)
        {
            Registration reg = s.RegistrationOf(t, viewer);
            return new JObject
            {
                ["id"] = t.id,
                ["name"] = t.name,
                ["season"] = t.season,
                ["status"] = t.status,
                ["visibility"] = t.visibility,
                ["mode"] = t.mode,
                ["format_type"] = t.format_type,
                ["region"] = t.region,
                ["timezone"] = t.timezone,
                ["organizer_id"] = t.organizer_id,
                ["tournament_logo"] = t.tournament_logo,
                ["banner_image"] = t.banner_image,
                ["first_prize"] = t.first_prize,
                ["short_code"] = t.short_code,
                ["short_description"] = t.short_description,
                ["start_datetime"] = t.start_datetime,
                ["end_datetime"] = t.end_datetime,
                ["registration_start_date"] = t.registration_start_date,
                ["registration_end_date"] = t.registration_end_date,
                ["created_at"] = t.created_at,
                ["tournament_version"] = t.tournament_version,
                ["register_count"] = s.RegisteredCount(t),
                ["track"] = TrackRef(MainTrack(s, t)),
                ["no_of_laps"] = MainLaps(s, t),
                ["current_time"] = s.NowIso,
                ["current_date"] = s.NowIso,
                ["is_college"] = t.is_college,
                ["college_id"] = t.college_id,
                ["college_name"] = t.college_name,
                ["joining_status"] = reg?.status ?? "",
                ["player_register_status"] = reg?.status ?? "",
                ["requested_date"] = reg?.created_at,
                ["approved_date"] = reg?.status == "approved" ? reg.created_at : null,
                ["prize_description"] = PrizeDescription(t)
            };
        }

        /// <summary>One tournament card of organizer/tournaments/list (GameData.TournamentDataItem).</summary>
        public static JObject TournamentCard(State s, Tournament t, Player viewer)
        {
            JObject o = TournamentBase(s, t, viewer);
            var live = viewer == null ? default : s.LiveMatchesOf(viewer).FirstOrDefault(x => x.t.id == t.id);
            o["winning_criteria"] = t.winning_criteria;
            o["match_status"] = live.m != null ? s.MatchStatus(live.m) : null;
            o["is_favorite"] = viewer != null && viewer.favourites.Contains(t.id);
            o["is_time_trial"] = t.stages.Any(x => x.type == "time_trial");
            o["is_window_mode"] = t.stages.Any(x => x.type == "window");
            o["window_stages"] = new JArray(t.stages.Where(x => x.type == "window").Select(x => new JObject { ["id"] = x.id }));
            o["top_winners"] = new JArray(Standings.Winners(s, t).Select(w => TopWinner(s, t, w.row, w.prize)));
            return o;
        }

        private static JObject TopWinner(State s, Tournament t, Row row, Prize prize)
        {
            bool team = t.format_type == "team";
            Player p = team ? null : s.AnyPlayer(row.id);
            Team tm = team ? s.Team(row.id) : s.Team(p?.team_id);
            var users = team && tm != null ? s.Members(tm).Select(m => m.id).ToList() : new List<string> { row.id };
            return new JObject
            {
                ["title"] = prize.title,
                ["prize"] = prize.prize,
                ["user_id"] = new JArray(users),
                ["team_id"] = tm?.id,
                ["player_name"] = team ? tm?.name : p?.player_name,
                ["best_lap"] = row.best_lap > 0 ? (int?)(row.best_lap * 1000) : null
            };
        }

        /// <summary>A player's match as the live-match lists carry it (dashboard, tournament list,
        /// tournament detail, points breakdown); the same object fits each of those classes.</summary>
        public static JObject LiveMatch(State s, Tournament t, Stage st, Match m, Entry e)
        {
            Track tr = s.MatchTrack(st, m);
            string status = s.MatchStatus(m);
            return new JObject
            {
                ["user_id"] = e?.player_id,
                ["tournament_id"] = t.id,
                ["tournament_name"] = t.name,
                ["tournament_logo"] = t.tournament_logo,
                ["check_in_buffer"] = t.check_in_buffer,
                ["countdown_start_at"] = t.countdown_start_at,
                ["mode"] = t.mode,
                ["stage_type"] = st.type,
                ["stage_id"] = st.id,
                ["stage_name"] = st.name,
                ["match_id"] = m.id,
                ["start_at"] = m.start_at,
                ["end_at"] = m.end_at,
                ["track_id"] = tr?.id,
                ["track_name"] = tr?.name,
                ["track_version"] = tr?.version,
                ["status"] = status,
                ["match_status"] = status,
                ["ready_status"] = e?.ready_status,
                ["user_ready_status"] = e?.ready_status,
                ["game_play_status"] = e?.game_play_status,
                ["user_game_playing_status"] = e?.game_play_status,
                ["is_college"] = t.is_college,
                ["college_id"] = t.college_id,
                ["college_name"] = t.college_name
            };
        }

        public static JObject Rules(Tournament t, bool forV2)
        {
            var basePoints = new JObject();
            foreach (var kv in t.base_points) basePoints[kv.Key] = kv.Value;
            return new JObject
            {
                ["base_points_json"] = basePoints,
                ["fastest_lap_bonus"] = t.fastest_lap_bonus,
                ["clean_race_bonus"] = t.clean_race_bonus,
                ["pole_position_bonus"] = forV2 ? (JToken)t.pole_position_bonus : t.pole_position_bonus.ToString(),
                ["dnf_handling"] = t.dnf_handling,
                ["dsq_handling"] = t.dsq_handling,
                ["damage_per_hit"] = JObject.FromObject(t.damage_per_hit),
                ["more_than_hundred_disqualify"] = t.more_than_hundred_disqualify,
                ["check_in_rules"] = new JArray(t.check_in_rules)
            };
        }

        // ------------------------------------------------------------------ players

        public static JObject SelectedCar(State s, Player p, Entry e = null)
        {
            Car c = s.Car(e?.car_id) ?? s.SelectedCar(p);
            if (c == null) return null;
            Make mk = s.Make(c.make_id);
            UserCar owned = p?.cars.FirstOrDefault(x => x.is_selected && x.car_id == c.id);
            return new JObject
            {
                ["make_id"] = c.make_id,
                ["make_name"] = mk?.name,
                ["make_logo_url"] = mk?.logo_url,
                ["car_id"] = c.id,
                ["car_name"] = c.name,
                ["model_code"] = c.model_code,
                ["kit_json"] = new JObject { ["kitType"] = c.kit_type },
                ["bundle_name"] = c.bundle_name,
                ["thumbnail"] = c.thumbnail,
                ["year"] = c.year,
                ["prefab_url"] = PlatformUrl(State.CarCoreUrl(c)),
                ["car_kit"] = JObject.FromObject(owned?.car_kit ?? new CarKit())
            };
        }

        public static JObject SelectedDriver(State s, Player p)
        {
            Driver d = s.SelectedDriver(p);
            if (d == null) return null;
            return new JObject
            {
                ["driver_id"] = d.id,
                ["driver_type"] = d.driver_type,
                ["driver_name"] = d.name,
                ["driver_kit"] = JObject.FromObject(d.kit),
                ["preview_image"] = d.preview_image,
                ["bundle_name"] = d.bundle_name,
                ["gender"] = d.gender,
                ["age"] = d.stats.age,
                ["country"] = d.stats.country
            };
        }

        public static JObject PlayerBrief(State s, Player p) => new JObject
        {
            ["user_id"] = p.id,
            ["player_name"] = p.player_name,
            ["nick_name"] = p.nick_name,
            ["player_display_id"] = p.display_id,
            ["avatar_url"] = p.avatar_url,
            ["country"] = s.CountryName(p.country_id),
            ["state"] = s.StateName(p.state_id),
            ["abbreviation"] = s.CountryAbbreviation(p.country_id)
        };

        /// <summary>A match's participant as the v1 listing (GameData.ParticipantData) reads it.</summary>
        public static JObject ParticipantV1(State s, Entry e)
        {
            Player p = s.AnyPlayer(e.player_id);
            Team tm = s.Team(e.team_id ?? p?.team_id);
            JObject car = SelectedCar(s, p, e);
            JObject driver = SelectedDriver(s, p);
            return new JObject
            {
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["player_id"] = e.player_id,
                ["player_display_id"] = p?.display_id,
                ["player_name"] = p?.player_name,
                ["avatar_url"] = p?.avatar_url,
                ["ready_status"] = e.ready_status,
                ["otp_code"] = e.otp_code,
                ["game_play_status"] = e.game_play_status,
                ["selected_car"] = car,
                ["driver"] = driver
            };
        }

        /// <summary>A match's participant as the v2 listing (GameData.GetParticipantList) reads it.</summary>
        public static JObject ParticipantV2(State s, Entry e, Player viewer)
        {
            JObject o = ParticipantV1(s, e);
            Player p = s.AnyPlayer(e.player_id);
            Team tm = s.Team(e.team_id ?? p?.team_id);
            o["team_logo"] = tm?.logo_image;
            o["nick_name"] = p?.nick_name;
            o["country_name"] = s.CountryName(p?.country_id);
            o["abbreviation"] = s.CountryAbbreviation(p?.country_id);
            o["is_favorite"] = false;
            // v2 reads car_kit as an object with kitType
            if (o["selected_car"] is JObject car) car["car_kit"] = new JObject { ["kitType"] = car["kit_json"]?["kitType"] };
            return o;
        }

        public static JObject CarModel(State s, Car c) => new JObject
        {
            ["id"] = c.id,
            ["make_id"] = c.make_id,
            ["name"] = c.name,
            ["year"] = c.year,
            ["title"] = c.title,
            ["description"] = c.description,
            ["model_code"] = c.model_code,
            ["prefab_url"] = PlatformUrl(State.CarCoreUrl(c)),
            ["thumbnail"] = c.thumbnail,
            ["is_active"] = true,
            ["bundle_name"] = c.bundle_name,
            ["kit_json"] = new JObject { ["kitType"] = c.kit_type }
        };

        public static JObject DriverListing(Driver d) => new JObject
        {
            ["id"] = d.id,
            ["name"] = d.name,
            ["description"] = d.description,
            ["preview_image"] = d.preview_image,
            ["garage_image"] = d.garage_image,
            ["bundle_name"] = d.bundle_name,
            ["gender"] = d.gender,
            ["kit"] = new JObject { ["hair"] = d.kit.hair, ["suit"] = d.kit.suit, ["skin_tone"] = d.kit.skin_tone },
            ["driver_stats"] = JObject.FromObject(d.stats),
            ["driver_traits"] = JArray.FromObject(d.traits)
        };

        /// <summary>A player's owned car as GameData.UserCarListData reads it.</summary>
        public static JObject UserCar(State s, Player p, UserCar uc)
        {
            Car c = s.Car(uc.car_id);
            Make mk = s.Make(c?.make_id);
            return new JObject
            {
                ["id"] = uc.id,
                ["player_id"] = p.id,
                ["player_name"] = p.player_name,
                ["is_selected"] = uc.is_selected,
                ["prefab_url"] = c == null ? null : State.CarCoreUrl(c),
                ["car_kit"] = JObject.FromObject(uc.car_kit),
                ["car"] = c == null ? null : new JObject
                {
                    ["id"] = c.id,
                    ["name"] = c.name,
                    ["model_code"] = c.model_code,
                    ["prefab_url"] = PlatformUrl(State.CarCoreUrl(c)),
                    ["thumbnail"] = c.thumbnail,
                    ["is_active"] = true,
                    ["is_default"] = c.is_default ? "1" : "0",
                    ["kit_json"] = new JObject { ["kitType"] = c.kit_type }
                },
                ["make"] = mk == null ? null : new JObject { ["id"] = mk.id, ["name"] = mk.name, ["logo_url"] = mk.logo_url }
            };
        }

        /// <summary>Paging fields: next_index is null on the last page.</summary>
        public static (int start, int length, int? next) Page(int total, int start, int length, int fallbackLength = 10)
        {
            if (start < 0) start = 0;
            if (length <= 0) length = fallbackLength;
            int? next = start + length < total ? start + length : (int?)null;
            return (start, length, next);
        }
    }
}
