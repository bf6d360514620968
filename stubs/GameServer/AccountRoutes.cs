// Stand-in for the game's REST server: start-up, sign-in and account endpoints (splash, register, OTP,
// e-mail and guest login, nickname check, avatar upload, profile, country/state lists, notification
// preferences, contact us, logout, delete account).
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Builder;
using Newtonsoft.Json.Linq;

namespace GameServer
{
    public static class AccountRoutes
    {
        public static void Map(WebApplication app, State s)
        {
            Wire.Map(app, s, "POST", "v21/general/splash", Splash);
            Wire.Map(app, s, "POST", "v21/general/v2-register", Register);
            // VerifyOTPAPI, UploadUserProfileAPI and UpdateProfileAPI take their version from
            // ApiManager.baseUrlv21 / baseUrlv1, so these answer under every version.
            foreach (string v in new[] { "v1", "v2", "v21" })
            {
                Wire.Map(app, s, "POST", v + "/general/otp/verify", VerifyOtp);
                Wire.Map(app, s, "POST", v + "/general/upload_assets", UploadAsset);
                Wire.Map(app, s, "POST", v + "/general/v2/profile", SaveProfile);
            }
            Wire.Map(app, s, "POST", "v1/general/login-user", LoginUser);
            Wire.Map(app, s, "POST", "v1/general/otp/send", SendOtp);
            Wire.Map(app, s, "POST", "v1/general/login-guest", GuestLogin);
            Wire.Map(app, s, "POST", "v1/player/check-slug", CheckSlug);
            Wire.Map(app, s, "POST", "v1/player/update-profile", UpdatePlayerProfile);
            Wire.Map(app, s, "GET", "v2/general/profile", GetProfile);
            Wire.Map(app, s, "GET", "v2/organizer/country/list", Countries);
            Wire.Map(app, s, "GET", "v2/organizer/states/list", StatesOfCountry);
            Wire.Map(app, s, "GET", "v1/organizer/states/list", AllStates);
            Wire.Map(app, s, "POST", "v1/general/update/notification", UpdateNotificationPrefs);
            Wire.Map(app, s, "POST", "v21/general/contact-us", ContactUs);
            Wire.Map(app, s, "POST", "v2/general/logout", Logout);
            Wire.Map(app, s, "POST", "v1/player/deleting-player", DeletePlayer);
        }

        private static readonly Regex PhonePattern = new Regex(@"^\d{6,15}$");

        /// <summary>A player who has not finished the profile (no nickname) counts as new.</summary>
        private static int IsNewUser(Player p) => string.IsNullOrEmpty(p.nick_name) ? 1 : 0;

        /// <summary>Profile changes are refused while the player is checked in to a match that has not ended.</summary>
        public static bool IsLocked(State s, Player p) =>
            s.EntriesOf(p.id).Any(x => (x.e.ready_status == "checked_in" || x.e.ready_status == "late")
                                     && s.MatchStatus(x.m) != "completed" && s.MatchStatus(x.m) != "cancelled"
                                     && !Standings.HasResult(x.e));

        public static Reply Locked() => Reply.Fail("MATCH_LOCKED", "Profile update is locked while a match is on", 423);

        private static Reply Splash(Call c)
        {
            State s = c.S;
            Player p = s.AnyPlayer(c.Str("user_id"));
            var lists = s.Data.splash;
            var splash = new JObject
            {
                ["app_mode"] = s.Data.settings.app_mode,
                ["version_number"] = s.Data.settings.app_version,
                ["app_release_mode"] = s.Data.settings.app_release_mode,
                ["company_splash"] = new JArray(lists.company_splash),
                ["app_game_splash"] = new JArray(lists.app_game_splash),
                ["sponsor_screens"] = new JArray(lists.sponsor_screens),
                ["tournament_ads"] = new JArray(lists.tournament_ads),
                ["game_splash"] = new JArray(lists.game_splash),
                ["tournament_splash"] = new JArray(lists.tournament_splash),
                ["government_logo"] = new JArray(lists.government_logo),
                ["desktop"] = new JArray(lists.desktop),
                ["user_data"] = p == null ? null : new JObject
                {
                    ["user_id"] = p.id,
                    ["user_status"] = p.deleted ? "inactive" : p.status
                }
            };
            JObject textures = c.Body["car_texture"] as JObject;
            bool defaultsOnly = c.Int("is_default") == 1;
            return Reply.Ok(new JObject
            {
                ["splash_data"] = splash,
                ["version_data"] = Assets.VersionData(s, textures?["tournament_id"]?.ToString(), null, defaultsOnly)
            });
        }

        private static Reply Register(Call c)
        {
            State s = c.S;
            string phone = c.Str("phone"), email = c.Str("email");
            if (string.IsNullOrWhiteSpace(phone) && string.IsNullOrWhiteSpace(email))
                return Reply.Fail("INPUT_VALIDATION_ERROR", "Phone or email is required");
            if (!string.IsNullOrEmpty(phone) && !PhonePattern.IsMatch(phone))
                return Reply.Fail("INVALID_NUMBER", "The phone number provided is invalid");

            Player p = !string.IsNullOrEmpty(phone) ? s.ByPhone(phone) : s.ByEmail(email);
            if (p != null && p.deleted)
                return Reply.Fail("NOT_ALLOWED", "This account was deleted");
            if (p == null)
            {
                p = new Player
                {
                    id = s.NewId("usr"),
                    display_id = s.NewDisplayId(),
                    phone = phone,
                    email = email,
                    password = c.Str("password"),
                    login_method = !string.IsNullOrEmpty(phone) ? "phone" : "email",
                    created_at = s.NowIso,
                    access_token = s.NewId("tok")
                };
                s.Data.players.Add(p);
            }
            p.device_token = c.Str("device_token");
            p.device_type = c.Str("device_type");
            s.IssueOtp(p);
            return Reply.Ok(new JObject
            {
                ["is_new_user"] = IsNewUser(p),
                ["user_id"] = p.id,
                ["email"] = p.email,
                ["phone"] = p.phone,
                ["access_token"] = p.access_token,
                ["refresh_token"] = "refresh-" + p.access_token
            }, "OTP sent");
        }

        private static Reply VerifyOtp(Call c)
        {
            State s = c.S;
            string phone = c.Str("phone"), email = c.Str("email"), otp = c.Str("otp");
            if (string.IsNullOrWhiteSpace(otp) || !otp.All(char.IsDigit))
                return Reply.Fail("INPUT_VALIDATION_ERROR", "Invalid OTP format");
            Player p = !string.IsNullOrEmpty(email) ? s.ByEmail(email) : s.ByPhone(phone);
            if (p == null || p.deleted) return Reply.UserNotFound();
            string token = c.Str("access_token");
            if (!string.IsNullOrEmpty(token) && token != p.access_token)
                return Reply.Fail("INVALID_TOKEN", "Invalid session");
            if (p.pending_otp == null) return Reply.Fail("ALREADY_EXISTS", "OTP already verified");
            if (s.Now - p.otp_issued > TimeSpan.FromMinutes(s.Data.settings.otp_ttl_minutes))
                return Reply.Fail("INVITE_EXPIRED", "OTP has expired");
            if (otp != p.pending_otp) return Reply.Fail("INVALID_OTP", "Incorrect OTP");

            p.pending_otp = null;
            p.logged_in = true;
            p.device_token = c.Str("device_token") ?? p.device_token;
            return Reply.Ok(LoginData(s, p), "Verified");
        }

        /// <summary>What a sign-in answers (GameData.LoginData and PlayerRegistrationData share these names).</summary>
        private static JObject LoginData(State s, Player p)
        {
            Team tm = s.Team(p.team_id);
            Organizer org = s.Data.organizers.FirstOrDefault(o => o.members.Any(m => m.user_id == p.id));
            return new JObject
            {
                ["user_id"] = p.id,
                ["role"] = p.role,
                ["email"] = p.email,
                ["phone"] = p.phone,
                ["car_url"] = s.SelectedCar(p)?.thumbnail,
                ["driver_url"] = s.SelectedDriver(p)?.preview_image,
                ["org_data"] = org == null ? null : new JObject { ["org_id"] = org.id, ["status"] = org.status },
                ["team_data"] = tm == null ? null : new JObject { ["id"] = tm.id, ["role"] = p.team_role ?? "member" },
                ["player_name"] = p.player_name,
                ["player_display_id"] = p.display_id,
                ["avatar_url"] = p.avatar_url,
                ["driving_style"] = p.driving_style,
                ["state"] = s.StateName(p.state_id),
                ["country"] = s.CountryName(p.country_id),
                ["access_token"] = p.access_token,
                ["access_key"] = p.access_token,
                ["refresh_token"] = "refresh-" + p.access_token,
                ["expires_in"] = 86400
            };
        }

        private static Reply LoginUser(Call c)
        {
            State s = c.S;
            Player p = s.ByEmail(c.Str("email"));
            if (p == null || p.deleted) return Reply.Fail("NO_DATA", "User not found");
            if (string.IsNullOrEmpty(p.password) || p.password != c.Str("password"))
                return Reply.Fail("INVALID_PASSWORD", "Incorrect password");
            p.logged_in = true;
            return Reply.Ok(LoginData(s, p), "Logged in");
        }

        private static Reply SendOtp(Call c)
        {
            State s = c.S;
            Player p = s.ByPhone(c.Str("phone"));
            if (p == null) return Reply.UserNotFound();
            if (p.deleted || p.status == "inactive") return Reply.Fail("INACTIVE_USER", "Account is inactive");
            s.IssueOtp(p);
            return Reply.Ok(LoginData(s, p), "OTP sent");
        }

        private static Reply GuestLogin(Call c)
        {
            State s = c.S;
            string guestId = c.Str("guest_id");
            Player p = string.IsNullOrEmpty(guestId) ? null
                : s.Data.players.FirstOrDefault(x => x.role == "guest" && x.id == guestId && !x.deleted);
            if (p == null)
            {
                p = new Player
                {
                    id = s.NewId("guest"),
                    role = "guest",
                    display_id = s.NewDisplayId(),
                    login_method = "guest",
                    created_at = s.NowIso,
                    access_token = s.NewId("tok")
                };
                p.player_name = "Guest " + p.display_id.Substring(2);
                s.Data.players.Add(p);
            }
            p.device_type = c.Str("device_type");
            p.logged_in = true;
            return Reply.Ok(LoginData(s, p), "Guest logged in");
        }

        private static bool NickTaken(State s, string nick, string exceptId) =>
            s.Data.players.Any(p => !p.deleted && p.id != exceptId
                                    && string.Equals(p.nick_name, nick?.Trim(), StringComparison.OrdinalIgnoreCase));

        private static Reply CheckSlug(Call c)
        {
            string slug = c.Str("slug");
            if (string.IsNullOrWhiteSpace(slug)) return Reply.Fail("INPUT_VALIDATION_ERROR", "Nick name is required");
            if (NickTaken(c.S, slug, c.Str("user_id"))) return Reply.Fail("ALREADY_EXISTS", "Nick name already exists");
            return Reply.Ok(new JObject { ["slug"] = slug.Trim(), ["available"] = true }, "Nick name is available");
        }

        private static Reply UploadAsset(Call c)
        {
            if (c.File == null || c.File.Length == 0) return Reply.Fail("INPUT_VALIDATION_ERROR", "file_data is required");
            using var ms = new MemoryStream();
            c.File.CopyTo(ms);
            string id = c.S.NewId("upl");
            c.S.Uploads[id] = ms.ToArray();
            return Reply.Ok(new JObject { ["url"] = "/files/uploads/" + id, ["type"] = c.Str("type") ?? "profile" }, "Uploaded");
        }

        /// <summary>Create-profile and edit-profile both post here; only the fields sent are changed.</summary>
        private static Reply SaveProfile(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            if (IsLocked(s, p)) return Locked();

            string nick = c.Str("nick_name");
            if (!string.IsNullOrWhiteSpace(nick) && NickTaken(s, nick, p.id))
                return Reply.Fail("ALREADY_EXISTS", "Nick name already exists");
            string email = c.Str("email"), phone = c.Str("phone");
            if (!string.IsNullOrWhiteSpace(email) && s.Data.players.Any(x => x != p && !x.deleted && string.Equals(x.email, email, StringComparison.OrdinalIgnoreCase)))
                return Reply.Fail("ALREADY_EXISTS", "Email already in use");
            if (!string.IsNullOrWhiteSpace(phone) && s.Data.players.Any(x => x != p && !x.deleted && x.phone == phone))
                return Reply.Fail("ALREADY_EXISTS", "Phone already in use");

            void Set(string key, Action<string> apply) { string v = c.Str(key); if (!string.IsNullOrWhiteSpace(v)) apply(v.Trim()); }
            Set("player_name", v => p.player_name = v);
            Set("nick_name", v => p.nick_name = v);
            Set("driving_style", v => p.driving_style = v);
            Set("avatar_url", v => p.avatar_url = v);
            Set("email", v => p.email = v);
            Set("phone", v => p.phone = v);
            Set("country", v => p.country_id = v);
            Set("state", v => p.state_id = v);
            if (c.Body["short_bio"] != null) p.bio = c.Str("short_bio");
            if (c.Body["social_links"] is JArray links)
            {
                foreach (JObject link in links.OfType<JObject>())
                {
                    if (!string.IsNullOrEmpty(link["instagram"]?.ToString())) p.social_links.instagram = link["instagram"].ToString();
                    if (!string.IsNullOrEmpty(link["youtube"]?.ToString())) p.social_links.youtube = link["youtube"].ToString();
                    if (!string.IsNullOrEmpty(link["discord"]?.ToString())) p.social_links.discord = link["discord"].ToString();
                    if (!string.IsNullOrEmpty(link["twitch"]?.ToString())) p.social_links.twitch = link["twitch"].ToString();
                }
            }
            return Reply.Ok(View.PlayerBrief(s, p), "Profile updated");
        }

        /// <summary>EditPlayerProfileAPI's older endpoint: same change, answer read as username etc.</summary>
        private static Reply UpdatePlayerProfile(Call c)
        {
            Reply r = SaveProfile(c);
            if (r.Json["response_code"]?.ToString() != "SUCCESS") return r;
            Player p = c.S.User(c.Str("user_id"));
            return Reply.Ok(new JObject
            {
                ["username"] = p.player_name,
                ["user_gender"] = null,
                ["player_phone"] = p.phone,
                ["avatar_image"] = p.avatar_url,
                ["full_size_image"] = p.avatar_url
            }, "Profile updated");
        }

        private static Reply GetProfile(Call c)
        {
            State s = c.S;
            Player p = s.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            return Reply.Ok(Profile(s, p));
        }

        /// <summary>GameData.PlayerProfileData: details, selected car and driver, and stats worked out from results.</summary>
        public static JObject Profile(State s, Player p)
        {
            Team tm = s.Team(p.team_id);
            Car car = s.SelectedCar(p);
            Driver drv = s.SelectedDriver(p);
            Row all = Standings.PlayerRow(s, p.id, Standings.All(s, DateTime.MinValue));
            var board = Standings.PlayerTable(s, Standings.All(s, DateTime.MinValue));
            int? rank = board.FirstOrDefault(r => r.id == p.id && r.matches > 0)?.rank;
            int podiums = all.gold + all.silver + all.bronze;

            var topWinnings = new JArray(all.tournaments.Select(s.Tournament).Where(t => t != null)
                .Select(t => HomeRoutes.TournamentResult(s, t, p)).OrderByDescending(o => (int)o["points"]).Take(5));
            var recent = new JArray(s.EntriesOf(p.id).Where(x => Standings.HasResult(x.e))
                .OrderByDescending(x => State.ParseTime(x.m.start_at)).Take(5)
                .Select(x => HomeRoutes.RecentMatch(s, x.t, x.s, x.m, x.e)));

            return new JObject
            {
                ["user_id"] = p.id,
                ["email"] = p.email,
                ["phone"] = p.phone,
                ["player_name"] = p.player_name,
                ["status"] = p.status,
                ["country"] = s.CountryName(p.country_id),
                ["abbreviation"] = s.CountryAbbreviation(p.country_id),
                ["state"] = s.StateName(p.state_id),
                ["nick_name"] = p.nick_name,
                ["user_level"] = p.level,
                ["user_type"] = p.role,
                ["player_display_id"] = p.display_id,
                ["team_id"] = tm?.id,
                ["team_name"] = tm?.name,
                ["team_logo"] = tm?.logo_image,
                ["best_time"] = Standings.Seconds(all.best_lap),
                ["avatar_url"] = p.avatar_url,
                ["bio"] = p.bio,
                ["driving_style"] = p.driving_style,
                ["driver_type"] = drv?.driver_type,
                ["preview_image"] = drv?.preview_image,
                ["driver_name"] = drv?.name,
                ["driver_description"] = drv?.description,
                ["driver_age"] = drv?.stats.age ?? 0,
                ["driver_country"] = drv?.stats.country,
                ["user_rank"] = rank,
                ["car_name"] = car?.name,
                ["car_power"] = car?.power ?? 0,
                ["car_thumbnail"] = car?.thumbnail,
                ["car_year"] = car?.year ?? 0,
                ["car_description"] = car?.description,
                ["driver_level"] = p.level,
                ["user_xp"] = p.xp,
                ["total_xp_progress"] = (p.xp / 1000 + 1) * 1000,
                ["win_percentage"] = all.matches == 0 ? "0" : (100 * all.wins / all.matches).ToString(),
                ["total_podiums"] = podiums,
                ["driver_kit"] = new JObject { ["suit"] = drv?.kit.suit, ["helmet"] = drv?.kit.helmet },
                ["overall_stats"] = new JObject
                {
                    ["total_tournaments"] = all.tournaments.Count,
                    ["total_matches"] = all.matches,
                    ["wins"] = all.wins,
                    ["podium_gold"] = all.gold,
                    ["podium_silver"] = all.silver,
                    ["podium_bronze"] = all.bronze,
                    ["clean_races"] = all.clean_races,
                    ["clean_race_percentage"] = all.matches == 0 ? 0 : 100 * all.clean_races / all.matches
                },
                ["top_winnings"] = topWinnings,
                ["notification"] = new JArray(p.notification),
                ["social_links"] = new JArray(JObject.FromObject(p.social_links)),
                ["recent_matches"] = recent,
                ["login_method"] = p.login_method
            };
        }

        private static Reply Countries(Call c) =>
            Reply.Ok(new JArray(c.S.Data.countries.Select(x => new JObject
            {
                ["id"] = x.id, ["name"] = x.name, ["abbreviation"] = x.abbreviation, ["is_active"] = x.is_active
            })));

        private static JObject StateJson(State s, Region r) => new JObject
        {
            ["id"] = r.id,
            ["state_name"] = r.state_name,
            ["state_code"] = r.state_code,
            ["type"] = r.type,
            ["country_id"] = r.country_id,
            ["country"] = s.CountryName(r.country_id)
        };

        private static Reply StatesOfCountry(Call c)
        {
            string country = c.Query("country_id");
            return Reply.Ok(new JArray(c.S.Data.states.Where(r => string.IsNullOrEmpty(country) || r.country_id == country)
                .Select(r => StateJson(c.S, r))));
        }

        private static Reply AllStates(Call c) => Reply.Ok(new JArray(c.S.Data.states.Select(r => StateJson(c.S, r))));

        private static Reply UpdateNotificationPrefs(Call c)
        {
            Player p = c.S.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            if (c.Body["notification"] is JArray list)
                p.notification = list.Select(x => x.ToString()).Distinct().ToList();
            if (!string.IsNullOrEmpty(c.Str("device_token"))) p.device_token = c.Str("device_token");
            if (!string.IsNullOrEmpty(c.Str("device_type"))) p.device_type = c.Str("device_type");
            return Reply.Ok(new JObject { ["notification"] = new JArray(p.notification) }, "Notification settings saved");
        }

        private static Reply ContactUs(Call c)
        {
            if (string.IsNullOrWhiteSpace(c.Str("message")))
                return Reply.Fail("INPUT_VALIDATION_ERROR", "Message is required");
            var m = new ContactMessage
            {
                title = c.Str("title"),
                user_id = c.Str("user_id"),
                player_name = c.Str("player_name"),
                email = c.Str("email"),
                phone_number = c.Str("phone_number"),
                message = c.Str("message"),
                release_version = c.Str("release_version"),
                created_at = c.S.NowIso
            };
            c.S.ContactMessages.Add(m);
            c.S.Log($"[GameServer] contact-us from {m.player_name ?? m.user_id}: {m.title}");
            return Reply.Ok(new JObject { ["ticket_id"] = "ticket-" + c.S.ContactMessages.Count }, "Thanks, we will get back to you");
        }

        private static Reply Logout(Call c)
        {
            // A deleted account still ends its session: the game logs out right after deleting.
            Player p = c.S.AnyPlayer(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            p.logged_in = false;
            p.device_token = null;
            return Reply.Ok(null, "Logged out");
        }

        private static Reply DeletePlayer(Call c)
        {
            Player p = c.S.User(c.Str("user_id"));
            if (p == null) return Reply.UserNotFound();
            p.deleted = true;
            p.status = "inactive";
            p.logged_in = false;
            return Reply.Ok(null, "Account deleted");
        }
    }
}
