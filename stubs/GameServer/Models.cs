// Stand-in for the game's REST server: the records it keeps. The seed file (seed.json) is read into
// these classes; fields are named as in the seed and, where they reach the game, as the game reads them.
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GameServer
{
    /// <summary>
    /// Plain data records with public fields and no methods, linked to each other by string ids
    /// such as team_id, car_id and track_id rather than by object references. Seed gathers every
    /// top-level list, and each list starts empty, so a section absent from the seed leaves an
    /// empty list when Newtonsoft fills it. Tournament results nest from Tournament to Stage to
    /// Match to Entry, and each Entry holds its laps and attempts. Player's JsonIgnore fields are
    /// never read from or written to JSON by Newtonsoft, so they keep only state held while the
    /// server runs.
    /// </summary>
    public class Seed
    {
        public Settings settings = new Settings();
        public AssetVersions versions = new AssetVersions();
        public SplashLists splash = new SplashLists();
        public List<CarCategory> car_categories = new List<CarCategory>();
        public List<Country> countries = new List<Country>();
        public List<Region> states = new List<Region>();
        public List<Player> players = new List<Player>();
        public List<Team> teams = new List<Team>();
        public List<Make> makes = new List<Make>();
        public List<Car> cars = new List<Car>();
        public List<Driver> drivers = new List<Driver>();
        public List<Track> tracks = new List<Track>();
        public List<Tournament> tournaments = new List<Tournament>();
        public List<FreePlayGame> free_play = new List<FreePlayGame>();
        public List<News> news = new List<News>();
        public List<Notification> notifications = new List<Notification>();
        public List<Tip> tips = new List<Tip>();
        public List<Organizer> organizers = new List<Organizer>();
        public List<Banner> banners = new List<Banner>();
    }

    public class Settings
    {
        public string app_version = "0.0.1";
        public string app_release_mode = "soft";
        public string app_mode = "live";
        public string platform = "windows";
        public int otp_ttl_minutes = 10;
        public string tournament_version = "1.0";
        public string photon_server_mode = "pun";
        public string photon_server_name = "local";
        public string photon_server_value = "local";
        /// <summary>Where the geo-IP lookup places the player's device (/geo/json).</summary>
        public string geo_country_code = "IN";
        public string geo_country_name = "India";
        public string geo_region = "Karnataka";
    }

    public class AssetVersions
    {
        public string car = "1.0";
        public string car_texture = "1.0";
        public string driver = "1.0";
        public string driver_texture = "1.0";
        public string track = "1.0";
        public string track_texture = "1.0";
    }

    public class SplashLists
    {
        public List<string> company_splash = new List<string>();
        public List<string> app_game_splash = new List<string>();
        public List<string> sponsor_screens = new List<string>();
        public List<string> tournament_ads = new List<string>();
        public List<string> game_splash = new List<string>();
        public List<string> tournament_splash = new List<string>();
        public List<string> government_logo = new List<string>();
        public List<string> desktop = new List<string>();
    }

    public class CarCategory
    {
        public string id;
        public string name;
    }

    public class Country
    {
        public string id;
        public string name;
        public string abbreviation;
        public int is_active = 1;
    }

    public class Region
    {
        public string id;
        public string state_name;
        public string state_code;
        public string type = "state";
        public string country_id;
    }

    public class SocialLinks
    {
        public string instagram = "";
        public string youtube = "";
        public string discord = "";
        public string twitch = "";
    }

    public class Player
    {
        public string id;
        public string display_id;
        public string role = "player";
        public string email;
        public string phone;
        public string password;
        public string player_name;
        public string nick_name;
        public string avatar_url;
        public string country_id;
        public string state_id;
        public string driving_style;
        public string bio;
        public string status = "active";
        public string team_id;
        public string team_role;
        public string car_id;
        public string driver_id;
        public int level = 1;
        public int xp;
        public string login_method = "phone";
        public string created_at;
        public List<string> notification = new List<string> { "inapp", "push" };
        public SocialLinks social_links = new SocialLinks();
        public List<UserCar> cars = new List<UserCar>();
        public List<string> favourites = new List<string>();
        public List<string> organizer_ids = new List<string>();

        // Kept while the server runs, not read from the seed.
        [JsonIgnore] public bool deleted;
        [JsonIgnore] public bool logged_in;
        [JsonIgnore] public string access_token;
        [JsonIgnore] public string pending_otp;
        [JsonIgnore] public System.DateTime otp_issued;
        [JsonIgnore] public string last_otp;
        [JsonIgnore] public string device_token;
        [JsonIgnore] public string device_type;
        [JsonIgnore] public List<Reminder> reminders = new List<Reminder>();
    }

    public class CarKit
    {
        public int selectedTyreIndex;
        public int selectedSpoilerIndex;
        public int selectedTextureIndex;
        public int selectedRimsIndex;
    }

    public class UserCar
    {
        public string id;
        public string car_id;
        public bool is_selected;
        public CarKit car_kit = new CarKit();
    }

    public class Reminder
    {
        public string tournament_id;
        public int timer_duration;
        public bool is_start_reminder;
        public List<string> notification = new List<string>();
    }

    public class Team
    {
        public string id;
        public string owner_id;
        public string name;
        public string tag;
        public string description;
        public string logo_image;
        public string banner_image;
        public string country_id;
        public string state_id;
        public string division;
        public int rating;
    }

    public class Make
    {
        public string id;
        public string name;
        public string logo_url;
    }

    public class CarStats
    {
        public int top_speed;
        public int acceleration;
        public int handling;
        public int braking;
        public int downforce;
    }

    public class Car
    {
        public string id;
        public string make_id;
        public string category_id;
        public string name;
        public string bundle_name;
        public string model_code;
        public int year;
        public string title;
        public string description;
        public string thumbnail;
        public string kit_type = "default";
        public bool is_default;
        public int power;
        public string version;
        public CarStats stats = new CarStats();
    }

    public class DriverKit
    {
        public string hair;
        public string suit;
        public string helmet;
        public string skin_tone;
    }

    public class DriverStats
    {
        public int speed;
        public int focus;
        public int handling;
        public int overtaking;
        public int consistency;
        public int age;
        public string country;
        public string country_abbreviation;
    }

    public class DriverTrait
    {
        public string traits;
        public string icon;
    }

    public class Driver
    {
        public string id;
        public string name;
        public string gender = "male";
        public string description;
        public string preview_image;
        public string garage_image;
        public string bundle_name;
        public string driver_type = "default";
        public int is_premium;
        public bool is_default;
        public string version;
        public DriverKit kit = new DriverKit();
        public DriverStats stats = new DriverStats();
        public List<DriverTrait> traits = new List<DriverTrait>();
    }

    public class Track
    {
        public string id;
        public string name;
        public string scene;
        public string location;
        public string description;
        public string difficulty;
        public int length_meters;
        public string thumbnail_url;
        public string version;
    }

    public class TrackSettings
    {
        public int temperature = 22;
        public string weather = "Clear / Sunny";
        public string track_type = "Sunset";
    }

    public class DamagePerHit
    {
        public int soft = 2;
        public int medium = 5;
        public int large = 10;
        public int largest = 20;
        public int disqualification = 100;
    }

    public class Prize
    {
        public string title;
        public string prize;
    }

    public class Registration
    {
        public string player_id;
        public string team_id;
        public string status = "approved";
        public string college_id;
        public string college_name;
        public string created_at;
    }

    public class Tournament
    {
        public string id;
        public string name;
        public string season;
        public string short_code;
        public string short_description;
        public string region;
        public string timezone = "UTC";
        public string visibility = "public";
        public string status = "published";
        public string mode = "online";
        public string format_type = "solo";
        public string organizer_id;
        public string tournament_logo;
        public string banner_image;
        public string first_prize;
        public string total_prize;
        public List<string> prize_description = new List<string>();
        public List<Prize> prizes = new List<Prize>();
        public string start_datetime;
        public string end_datetime;
        public string registration_start_date;
        public string registration_end_date;
        public string created_at;
        public string tournament_version = "1.0";
        public bool is_premium;
        public bool is_college;
        public string college_id;
        public string college_name;
        public int max_drivers_per_team = 1;
        public int min_drivers_per_team = 1;
        public string event_type = "online";
        public int? min_age;
        public int? max_age;
        public Dictionary<string, int> base_points = new Dictionary<string, int>();
        public Dictionary<string, int> penalty_points = new Dictionary<string, int>();
        public DamagePerHit damage_per_hit = new DamagePerHit();
        public int fastest_lap_bonus;
        public int clean_race_bonus;
        public int pole_position_bonus;
        public string dnf_handling = "no_points";
        public string dsq_handling = "no_points";
        public bool more_than_hundred_disqualify = true;
        public List<string> tie_break_order = new List<string>();
        public List<string> check_in_rules = new List<string>();
        public int countdown_start_at = 10;
        public int check_in_buffer = 2;
        public int lap_time_limit = 1200;
        public string tournament_rules_url;
        public string prize_info_url;
        public string winning_criteria = "points";
        public TrackSettings track_settings = new TrackSettings();
        public List<Registration> registrations = new List<Registration>();
        public List<Stage> stages = new List<Stage>();
    }

    public class Stage
    {
        public string id;
        public string name;
        public string type = "knockout";
        public int order = 1;
        public string track_id;
        public int no_of_laps = 3;
        public int max_participants = 20;
        public int qualifiers = 0;
        public List<Match> matches = new List<Match>();
    }

    public class Match
    {
        public string id;
        public string match_code;
        public string server_id;
        public int round = 1;
        public string group_id;
        public string group_name;
        public string track_id;
        public int no_of_laps;
        public string start_at;
        public string end_at;
        public string status;
        public int no_of_attempts = 1;
        public bool unlimited_attempts;
        public bool is_final;
        public List<Entry> entries = new List<Entry>();
    }

    public class LapRecord
    {
        public int lap_number;
        public double time_ms;
        public string Status = "Valid";
        public int checkpoints_passed;
        public int attempt = 1;
    }

    public class Attempt
    {
        public int count;
        public string status;
        public string attempted_at;
        public string completed_at;
        public long total_time_ms;
        public double fastest_lap;
        public int laps;
    }

    /// <summary>One player's place in one match: check-in, play state and what the player posted.</summary>
    public class Entry
    {
        public string player_id;
        public string team_id;
        public string ready_status = "pending";
        public string game_play_status = "pending";
        public string otp_code;
        public string car_id;
        public string connect_status;
        public bool match_end;
        public string status;
        public int laps;
        public int checkpoints_passed;
        public long total_time_ms;
        public double fastest_lap;
        public int damage_percentage;
        public int clean_race;
        public int penalties;
        public string over_takes;
        public string finish_time;
        public List<LapRecord> lap_details = new List<LapRecord>();
        public List<Attempt> attempts = new List<Attempt>();

        // Worked out by Standings from the posted values.
        public int position;
        public int position_points;
        public int best_lap_bonus;
        public int clean_race_bonus;
        public int penalty_points;
        public int points;
    }

    public class LapTime
    {
        public int lap;
        public double time;
    }

    public class FreePlayResult
    {
        public string id;
        public string user_id;
        public double best_time;
        public List<LapTime> lap_json = new List<LapTime>();
        public double top_speed;
        public double acceleration;
        public double best_lap;
        public double average_lap;
        public string created_at;
    }

    public class FreePlayGame
    {
        public string id;
        public string game_name;
        public string mode;
        public string track_id;
        public string description;
        public string banner_url;
        public string logo;
        public int no_of_laps = 3;
        public string game_difficulty_level = "medium";
        public bool is_recommended;
        public float? time_duration;
        public string weather = "Clear / Sunny";
        public int temperature = 22;
        public string track_mode = "Noon";
        public string free_play_version = "1.0";
        public List<FreePlayResult> results = new List<FreePlayResult>();
    }

    public class News
    {
        public string id;
        public string title;
        public string message;
        public string image;
        public string type = "news";
        public string media_type = "image";
        public string media_url;
        public string news_html_url;
        public string target_audience = "all";
        public string created_at;
        public string expiry_date;
        public List<string> read_by = new List<string>();
    }

    public class Notification
    {
        public string id;
        public string user_id;
        public string user_type = "player";
        public string status = "sent";
        public string title;
        public string message;
        public string type = "system";
        public string link_url;
        public string tournament_id;
        public string created_at;
        public List<string> read_by = new List<string>();
        public List<string> deleted_by = new List<string>();
    }

    public class Tip
    {
        public string id;
        public string type;
        public string user_type = "player";
        public string title;
        public string description;
        public string logo;
        public string status = "active";
    }

    public class OrganizerMember
    {
        public string user_id;
        public string role;
    }

    public class Organizer
    {
        public string id;
        public string name;
        public string logo;
        public string status = "active";
        public List<OrganizerMember> members = new List<OrganizerMember>();
    }

    public class Banner
    {
        public string id;
        public string kind = "dashboard";
        public string logo_url;
        public string name;
        public string tagline;
        public string sponsor_url;
    }

    public class ContactMessage
    {
        public string title;
        public string user_id;
        public string player_name;
        public string email;
        public string phone_number;
        public string message;
        public string release_version;
        public string created_at;
    }
}
