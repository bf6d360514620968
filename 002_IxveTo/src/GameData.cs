/*
 * Holds the parsed results of the game's server calls in one long-lived MonoBehaviour, together
 * with the plain data classes those results are read into: tournaments, matches, cars, drivers,
 * teams, leaderboards and post-race results. Awake makes the first GameData the global Instance
 * and keeps it across scene loads; any later copy destroys its own GameObject. Other code reads
 * and writes the public response fields directly through Instance. Each of those fields starts as
 * a fresh empty object, so top-level reads never hit null before a response arrives.
 * ResetUserSession and ClearPreGameplayData replace overlapping but different sets of these fields
 * with new empty objects and then force a garbage collection.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Has no Start or Update and does no work per frame. Its state is the public fields below, which
/// callers overwrite with whole new response objects. A component that keeps its own reference to a
/// response object goes on seeing the old contents after one of the clear methods has swapped in a
/// new one.
/// </summary>
public class GameData : MonoBehaviour
{
    /// <summary>
    /// Only Awake sets this, on the first GameData to wake, and the private setter stops any other
    /// class from reassigning it. Nothing here sets it back. Once the owning GameObject is
    /// destroyed, Unity's overloaded == makes the stale reference compare equal to null, so the
    /// check in Awake would let a new GameData take over.
    /// </summary>
    public static GameData Instance { get; private set; }
    /// <summary>
    /// Unity calls Awake once per instance when the object is loaded. The order of Awake calls
    /// between different scripts depends on Unity's execution order. Another script that reads
    /// Instance in its own Awake can therefore see null if it runs before this one.
    /// </summary>
    private void Awake()
    {
        // A second GameData reaches this branch when one already exists. For example, if the scene
        // holding the first GameData is loaded again, that scene brings a fresh copy while the
        // first one lives on through DontDestroyOnLoad. The check goes through Unity's overloaded
        // operator, so an Instance that has been destroyed counts as absent.
        if (Instance != null)
        {
            // Destroys the duplicate's whole GameObject, not just this component, so any other
            // components on that object are removed too. Unity carries out Destroy at the end of
            // the current frame, so the duplicate's other scripts may still get their own Awake or
            // OnEnable calls first.
            Destroy(this.gameObject);
            // Without this return the duplicate would overwrite Instance, which is about to be
            // destroyed, and would also mark its own object as persistent.
            return;
        }
        // Only the instance that wins the duplicate check writes this log line, so it shows up
        // once per app run unless the original is destroyed.
        Debug.Log("Game Data Start");
        Instance = this;
        // Keeps this GameObject alive across scene loads, which is what makes the response fields
        // last the whole run. Unity applies DontDestroyOnLoad only to root GameObjects, so the
        // object must not be parented under another one in the scene.
        DontDestroyOnLoad(this.gameObject);

    }

    #region Session variables
    /// <summary>
    /// A string that starts empty. ClearPreGameplayData sets it back to an empty string, while
    /// ResetUserSession leaves it as it is.
    /// </summary>
    public string toMyCarScreen = "";
    #endregion
    /// <summary>
    /// Swaps most response fields for new, default-constructed objects. It keeps
    /// masterVersionDetails, splashDetails, stateListingResponse, countryListingResponse,
    /// stateListDetails, toMyCarScreen, the ad fields, CanShowDeletePopup and both live-match
    /// fields. Unlike ClearPreGameplayData, it does renew getParticipantDetails, hostMatchResponse,
    /// spectatorMatchSummaryResponse, getDashboardListingDetails, getParticipantDetailsV2 and
    /// gameDetailsResponse.
    /// </summary>
    public void ResetUserSession()
    {
        // Among the two clear methods, only this one renews getParticipantDetails. The new
        // object's data is an empty MatchData whose participants list is empty, and whose
        // track_settings and tournament_rules are null.
        getParticipantDetails = new GetParticipantDetails();
        getDefaultCarListDetails = new GetDefaultCarListDetails();
        getTournamentListDetails = new GetTournamentListDetailsForOffline();
        getUserCarListDetails = new GetUserCarListDetails();
        getDefaultDriverListDetails = new GetDefaultDriverListDetails();
        matchResultResponse = new MatchResultResponse();
        // HostMatchResponse has no initializer on its data list, so after this line
        // hostMatchResponse.data is null, not empty. Any loop over it needs a null check until a
        // real response is stored.
        hostMatchResponse = new HostMatchResponse();
        tournamentListDetails = new TournamentListDetails();
        loginSingleWindowPlayer = new LoginSingleWindowPlayer();
        // Renewed here but not in ClearPreGameplayData. The new object's qualifiers list starts
        // empty.
        spectatorMatchSummaryResponse = new SpectatorMatchSummaryResponse();
        getCarAndDriverListingTipsDetails = new GetCarAndDriverListingTipsDetails();
        // Only this method renews the dashboard. The new DashboardDataList starts with empty lists
        // and null counts, since its counts are nullable ints.
        getDashboardListingDetails = new GetDashboardListingDetails();
        playerRegistrationDetails = new PlayerRegistrationResponse();
        playerRegistrationDetailscheck = new PlayerRegistrationResponsecheck();
        getSingleTournamentListingDetails = new GetSingleTournamentListingDetails();
        registerTournamentCarsAndDriversListingDetails = new RegisterTournamentCarsAndDriversListingDetails();
        // The new TournamentListResponse holds a TournamentItem whose two lists are empty, and its
        // next_index is null.
        currentTournamentsData = new TournamentListResponse();
        singleTournamentWinnerListResponse = new SingleTournamentWinnerListResponse();
        newsListResponse = new NewsListResponse();
        // NotificationListResponse leaves data uninitialized, so after a reset
        // notificationListResponse.data is null. The news field on the line before gets an empty
        // list instead, so the two need different guards.
        notificationListResponse = new NotificationListResponse();
        tournamentLeaderboardResponse = new TournamentLeaderboardResponse();
        tournamentPointsBreakdownResponse = new TournamentPointsBreakdownResponse();
        tournamentParticipantsResponse = new TournamentParticipantsResponse();
        tournamentStagesResponse = new TournamentStagesResponse();
        squadListingTeamAndPlayerResponse = new SquadListingTeamAndPlayerResponse();
        teamPlayersSquadResponse = new TeamPlayersSquadResponse();
        squadGroupResponse = new SquadGroupResponse();
        getPlayerProfileDetails = new GetPlayerProfileResponse();
        editPlayerProfileDetails = new EditPlayerProfileResponse();
        // Only this method renews the V2 participant details. The new GetParticipantData has null
        // participants and null tournament_rules, and its is_favorite is 0 from its initializer.
        getParticipantDetailsV2 = new GetParticipantDetailsV2();
        // The new fixtures response starts with an empty data list and all paging fields null,
        // because those fields are nullable ints.
        getFixturesResponse = new GetFixturesListingResponse();
        fixturesTournamentDropdownResponse = new FixturesTournamentDropdownResponse();
        getLeaderboardResponse = new GetLeaderboardResponse();
        tournamentViewResponse = new TournamentViewResponse();
        freePlayResponse = new FreePlayResponse();
        freePlayResultResponse = new FreePlayResultResponse();
        freePlayUpdateResultResponse = new FreePlayUpdateResultResponse();
        teamProfileResponse = new TeamProfileResponse();
        tournamentRoundSummaryResponse = new TournamentRoundSummaryResponse();
        postMatchknockoutAndGroupResultResponse = new PostMatchknockoutAndGroupResultResponse();
        attemptsInfoResponse = new AttemptsInfoResponse();
        windowsMatchDetailsResponseForTournamentList = new WindowsMatchDetailsResponseForTournamentList();
        windowsMatchDetailsResponseForFixtureList = new WindowsMatchDetailsResponseForFixtureList();
        postMatchResultTimeTrialResponse = new PostMatchResultTimeTrialResponse();
        windowsMatchResultResponse = new WindowsMatchResultResponse();
        teamMembersResponse = new TeamMembersResponse();
        teamTopPlayersResponse = new TeamTopPlayersResponse();
        teamTopWinningsResponse = new TeamTopWinningsResponse();
        teamLastWinsResponse = new TeamLastWinsResponse();
        // Among the two clear methods, only this one renews gameDetailsResponse. The new data
        // object's game, drivers and cars are all null.
        gameDetailsResponse = new GameDetailsResponse();
        verifyOTPResponse = new VerifyOTPResponse();
        recentPlayerTournamentResponse = new RecentPlayerTournamentResponse();
        recentRacersListingResponse = new RecentRacersListingResponse();
        recentWinnerListingResponse = new RecentWinnerListingResponse();
        // organizerListingResponse.data is an array with no initializer, so it is null after the
        // reset, not a zero-length array.
        organizerListingResponse = new GetUserOrganizerListingDetails();


        // Forces a full, blocking collection so the objects just replaced can be reclaimed right
        // away. It can stall the frame it runs in. It only frees objects that nothing else still
        // references, so old response objects cached by other components stay in memory.
        System.GC.Collect();
    }
    /// <summary>
    /// Swaps the pre-game and menu data for fresh objects and also resets the splash data, version
    /// data, location lists and ad state. Unlike ResetUserSession, it keeps getParticipantDetails,
    /// hostMatchResponse, spectatorMatchSummaryResponse, getDashboardListingDetails,
    /// getParticipantDetailsV2 and gameDetailsResponse. Neither method touches
    /// getLiveMatchStageWiseDetails or getLiveMatchRoundWiseDetails.
    /// </summary>
    public void ClearPreGameplayData()
    {

        //Clear All Data We had Stored Accumilatally

        toMyCarScreen = "";
        // From here the order of assignments does not matter, because each line writes a separate
        // field and none reads another.
        getDefaultCarListDetails = new GetDefaultCarListDetails();
        getTournamentListDetails = new GetTournamentListDetailsForOffline();
        getUserCarListDetails = new GetUserCarListDetails();
        getDefaultDriverListDetails = new GetDefaultDriverListDetails();
        // ResetUserSession does not renew masterVersionDetails, but this method does. The new
        // MasterVersionData has all six category wrappers null and a null tournament_version.
        masterVersionDetails = new MasterVersionResponse();
        matchResultResponse = new MatchResultResponse();
        tournamentListDetails = new TournamentListDetails();
        loginSingleWindowPlayer = new LoginSingleWindowPlayer();
        // Both location lists are reset here and only here: stateListingResponse (state id, name
        // and country id) and, on the next line, countryListingResponse.
        stateListingResponse = new StateListingResponse();
        countryListingResponse = new CountryListingResponse();
        getCarAndDriverListingTipsDetails = new GetCarAndDriverListingTipsDetails();
        playerRegistrationDetails = new PlayerRegistrationResponse();
        playerRegistrationDetailscheck = new PlayerRegistrationResponsecheck();
        // The new SplashResponse has a SplashMainData whose splash_data and version_data are both
        // null, so callers must check both before reading the splash lists or versions.
        splashDetails = new SplashResponse();
        getSingleTournamentListingDetails = new GetSingleTournamentListingDetails();
        registerTournamentCarsAndDriversListingDetails = new RegisterTournamentCarsAndDriversListingDetails();
        currentTournamentsData = new TournamentListResponse();
        singleTournamentWinnerListResponse = new SingleTournamentWinnerListResponse();
        newsListResponse = new NewsListResponse();
        notificationListResponse = new NotificationListResponse();
        tournamentLeaderboardResponse = new TournamentLeaderboardResponse();
        tournamentPointsBreakdownResponse = new TournamentPointsBreakdownResponse();
        tournamentParticipantsResponse = new TournamentParticipantsResponse();
        tournamentStagesResponse = new TournamentStagesResponse();
        squadListingTeamAndPlayerResponse = new SquadListingTeamAndPlayerResponse();
        teamPlayersSquadResponse = new TeamPlayersSquadResponse();
        squadGroupResponse = new SquadGroupResponse();
        // The new player profile has its nested driver_kit, overall_stats and lists pre-built as
        // empty objects, while all its scalar fields take their defaults.
        getPlayerProfileDetails = new GetPlayerProfileResponse();
        editPlayerProfileDetails = new EditPlayerProfileResponse();

        getFixturesResponse = new GetFixturesListingResponse();
        fixturesTournamentDropdownResponse = new FixturesTournamentDropdownResponse();
        getLeaderboardResponse = new GetLeaderboardResponse();
        tournamentViewResponse = new TournamentViewResponse();
        freePlayResponse = new FreePlayResponse();
        freePlayResultResponse = new FreePlayResultResponse();
        freePlayUpdateResultResponse = new FreePlayUpdateResultResponse();
        teamProfileResponse = new TeamProfileResponse();

        tournamentRoundSummaryResponse = new TournamentRoundSummaryResponse();

        postMatchknockoutAndGroupResultResponse = new PostMatchknockoutAndGroupResultResponse();

        attemptsInfoResponse = new AttemptsInfoResponse();

        windowsMatchDetailsResponseForTournamentList = new WindowsMatchDetailsResponseForTournamentList();
        windowsMatchDetailsResponseForFixtureList = new WindowsMatchDetailsResponseForFixtureList();
        postMatchResultTimeTrialResponse = new PostMatchResultTimeTrialResponse();
        windowsMatchResultResponse = new WindowsMatchResultResponse();

        teamMembersResponse = new TeamMembersResponse();
        teamTopPlayersResponse = new TeamTopPlayersResponse();
        teamTopWinningsResponse = new TeamTopWinningsResponse();
        teamLastWinsResponse = new TeamLastWinsResponse();

        verifyOTPResponse = new VerifyOTPResponse();
        recentPlayerTournamentResponse = new RecentPlayerTournamentResponse();
        recentRacersListingResponse = new RecentRacersListingResponse();
        recentWinnerListingResponse = new RecentWinnerListingResponse();
        organizerListingResponse = new GetUserOrganizerListingDetails();
        // Sets the flag back to true, the same value as its field initializer, so after a clear it
        // matches a freshly started app.
        isLocalAdsEnabled = true;
        // A new list only drops this object's references to the sprites. It does not call Destroy
        // on them, so sprites created at runtime keep their native memory until Unity unloads them
        // by other means.
        PreloadedAds = new List<Sprite>();
        AdUrls = new List<string>();
        // Set back to false, matching its initializer.
        CanShowDeletePopup = false;
        // stateListDetails, which has the StateData shape with codes and timestamps, is separate
        // from stateListingResponse reset above. Both are cleared here, and neither is cleared by
        // ResetUserSession.
        stateListDetails = new StateListResponse();
        // A second forced collection, for the same reason as in ResetUserSession, and with the
        // same per-frame cost.
        System.GC.Collect();
    }
    #region Response Variables
    /// <summary>
    /// Every field in this region starts as a new instance, so Instance.someResponse is never null
    /// before the first server reply. Nested members without their own initializer can still be
    /// null, though. A response field can also become null later if a caller assigns null to it.
    /// </summary>
    public GetParticipantDetails getParticipantDetails = new GetParticipantDetails();
    public GetDefaultCarListDetails getDefaultCarListDetails = new GetDefaultCarListDetails();
    /// <summary>
    /// Despite the field name, its type is GetTournamentListDetailsForOffline, which holds one
    /// TournamentListData and not a list.
    /// </summary>
    public GetTournamentListDetailsForOffline getTournamentListDetails = new GetTournamentListDetailsForOffline();
    public GetUserCarListDetails getUserCarListDetails = new GetUserCarListDetails();
    public GetDefaultDriverListDetails getDefaultDriverListDetails = new GetDefaultDriverListDetails();

    /// <summary>
    /// ResetUserSession keeps this field, so version information survives a session reset. Only
    /// ClearPreGameplayData or a caller replaces it.
    /// </summary>
    public MasterVersionResponse masterVersionDetails = new MasterVersionResponse();

    public MatchResultResponse matchResultResponse = new MatchResultResponse();
    public HostMatchResponse hostMatchResponse = new HostMatchResponse();
    public TournamentListDetails tournamentListDetails = new TournamentListDetails();
    public LoginSingleWindowPlayer loginSingleWindowPlayer = new LoginSingleWindowPlayer();
    public SpectatorMatchSummaryResponse spectatorMatchSummaryResponse = new SpectatorMatchSummaryResponse();
    public StateListingResponse stateListingResponse = new StateListingResponse();
    public CountryListingResponse countryListingResponse = new CountryListingResponse();
    public GetCarAndDriverListingTipsDetails getCarAndDriverListingTipsDetails = new GetCarAndDriverListingTipsDetails();
    public GetDashboardListingDetails getDashboardListingDetails = new GetDashboardListingDetails();
    public PlayerRegistrationResponse playerRegistrationDetails = new PlayerRegistrationResponse();
    public PlayerRegistrationResponsecheck playerRegistrationDetailscheck = new PlayerRegistrationResponsecheck();
    /// <summary>
    /// Kept by ResetUserSession and renewed by ClearPreGameplayData.
    /// </summary>
    public SplashResponse splashDetails = new SplashResponse();

    public GetSingleTournamentListingDetails getSingleTournamentListingDetails = new GetSingleTournamentListingDetails();
    public RegisterTournamentCarsAndDriversListingDetails registerTournamentCarsAndDriversListingDetails = new RegisterTournamentCarsAndDriversListingDetails();
    /// <summary>
    /// The name differs from the type: this holds a TournamentListResponse, which has paging fields
    /// and a TournamentItem with tournament and live-match lists.
    /// </summary>
    public TournamentListResponse currentTournamentsData = new TournamentListResponse();
    public SingleTournamentWinnerListResponse singleTournamentWinnerListResponse = new SingleTournamentWinnerListResponse();
    public NewsListResponse newsListResponse = new NewsListResponse();
    public NotificationListResponse notificationListResponse = new NotificationListResponse();
    public TournamentLeaderboardResponse tournamentLeaderboardResponse = new TournamentLeaderboardResponse();
    public TournamentPointsBreakdownResponse tournamentPointsBreakdownResponse = new TournamentPointsBreakdownResponse();
    public TournamentParticipantsResponse tournamentParticipantsResponse = new TournamentParticipantsResponse();
    public TournamentStagesResponse tournamentStagesResponse = new TournamentStagesResponse();
    public SquadListingTeamAndPlayerResponse squadListingTeamAndPlayerResponse = new SquadListingTeamAndPlayerResponse();
    public TeamPlayersSquadResponse teamPlayersSquadResponse = new TeamPlayersSquadResponse();
    public SquadGroupResponse squadGroupResponse = new SquadGroupResponse();
    public GetPlayerProfileResponse getPlayerProfileDetails = new GetPlayerProfileResponse();
    public EditPlayerProfileResponse editPlayerProfileDetails = new EditPlayerProfileResponse();
    public GetParticipantDetailsV2 getParticipantDetailsV2 = new GetParticipantDetailsV2();
    public GetFixturesListingResponse getFixturesResponse = new GetFixturesListingResponse();
    public FixturesTournamentDropdownResponse fixturesTournamentDropdownResponse = new FixturesTournamentDropdownResponse();

    public GetLeaderboardResponse getLeaderboardResponse = new GetLeaderboardResponse();
    public TournamentViewResponse tournamentViewResponse = new TournamentViewResponse();
    public FreePlayResponse freePlayResponse = new FreePlayResponse();
    public FreePlayResultResponse freePlayResultResponse = new FreePlayResultResponse();
    public FreePlayUpdateResultResponse freePlayUpdateResultResponse = new FreePlayUpdateResultResponse();
    public TeamProfileResponse teamProfileResponse = new TeamProfileResponse();

    public TournamentRoundSummaryResponse tournamentRoundSummaryResponse = new TournamentRoundSummaryResponse();

    public PostMatchknockoutAndGroupResultResponse postMatchknockoutAndGroupResultResponse = new PostMatchknockoutAndGroupResultResponse();

    public AttemptsInfoResponse attemptsInfoResponse = new AttemptsInfoResponse();

    public WindowsMatchDetailsResponseForTournamentList windowsMatchDetailsResponseForTournamentList = new WindowsMatchDetailsResponseForTournamentList();
    public WindowsMatchDetailsResponseForFixtureList windowsMatchDetailsResponseForFixtureList = new WindowsMatchDetailsResponseForFixtureList();
    public PostMatchResultTimeTrialResponse postMatchResultTimeTrialResponse = new PostMatchResultTimeTrialResponse();
    public WindowsMatchResultResponse windowsMatchResultResponse = new WindowsMatchResultResponse();

    public TeamMembersResponse teamMembersResponse = new TeamMembersResponse();
    public TeamTopPlayersResponse teamTopPlayersResponse = new TeamTopPlayersResponse();
    public TeamTopWinningsResponse teamTopWinningsResponse = new TeamTopWinningsResponse();
    public TeamLastWinsResponse teamLastWinsResponse = new TeamLastWinsResponse();
    public GameDetailsResponse gameDetailsResponse = new GameDetailsResponse();
    public VerifyOTPResponse verifyOTPResponse = new VerifyOTPResponse();
    public RecentPlayerTournamentResponse recentPlayerTournamentResponse = new RecentPlayerTournamentResponse();
    public RecentRacersListingResponse recentRacersListingResponse = new RecentRacersListingResponse();
    public RecentWinnerListingResponse recentWinnerListingResponse = new RecentWinnerListingResponse();
	/// <summary>
	/// Its data member is an array with no initializer, so this field starts out holding a null
	/// data.
	/// </summary>
	public GetUserOrganizerListingDetails organizerListingResponse = new GetUserOrganizerListingDetails();

    /// <summary>
    /// This field and the round-wise one below start with data null, because neither wrapper class
    /// initializes data. Neither clear method replaces them, so their last contents last until a
    /// caller assigns new ones.
    /// </summary>
    public GetLiveMatchStageWiseDetails getLiveMatchStageWiseDetails = new GetLiveMatchStageWiseDetails();
    public GetLiveMatchRoundWiseDetails getLiveMatchRoundWiseDetails = new GetLiveMatchRoundWiseDetails();
    /// <summary>
    /// A separate state list from stateListingResponse on the state-listing line above. The two
    /// classes have different fields, so each is filled from a different payload shape.
    /// </summary>
    public StateListResponse stateListDetails = new StateListResponse();
    #endregion
    /// <summary>
    /// Holds a single tournament entry in data instead of a list, and its data starts as an empty
    /// TournamentListData.
    /// </summary>
    [Serializable]
    public class GetTournamentListDetailsForOffline
    {
        public string response_code;
        public TournamentListData data = new TournamentListData();
    }
    /// <summary>
    /// Unlike its neighbours, this class has no [Serializable] attribute. Unity's own serializers,
    /// the Inspector and JsonUtility, only fill classes that carry it, so its fields have to be
    /// filled by a deserializer that does not require the attribute.
    /// </summary>
    public class TournamentListData
    {
        public string t_id;
        public string match_id;
        public string name;
        public string season;
        public string description;
        /// <summary>
        /// All dates in this class are strings, so any date comparison has to parse them first.
        /// </summary>
        public string banner_image;     //Tournament Banner
        public string tournament_logo;
        public string tournament_start_date;
        public string tournament_end_date;
        public string mode;
        public string format_type;
        public string tournament_registration_start_date;
        public string tournament_registration_end_date;
        public string stage_id;
        public string stage_format;
        public string stage_name;
        public string stage_type;
    }
    #region Get Gameplay Session Data
    [Serializable]
    public class GetParticipantDetails
    {
        public string response_code;
        /// <summary>
        /// Starts as an empty MatchData, so data is never null before the first response. Its
        /// nested track_settings and tournament_rules are still null.
        /// </summary>
        public MatchData data = new MatchData();
    }
    [Serializable]
    public class MatchData
    {
        public string match_id;
        public string tournament_id;
        public string tournament_name;
        public string start_at;
        public string end_at;
        public string status;
        public string room_code;

        // Track related fields
        public string track_name;
        public string description;
        public string location;
        public string difficulty;
        /// <summary>
        /// The int? fields here let a missing value or a JSON null stay null instead of becoming 0.
        /// Unity's JsonUtility does not support Nullable&lt;T&gt;, so these fields are filled only
        /// by a deserializer that handles nullable types.
        /// </summary>
        public int? length_meters;
        public string thumbnail_url;
        /// <summary>
        /// No_of_laps is a plain int, so a missing value reads as 0. The V2 participant data
        /// declares the same key as int?.
        /// </summary>
        public int no_of_laps;
        public int? lap_time_limit;
        public string stage_id;
        public string stage_type;
        public string stage_name;

        public TrackType track_settings;
        /// <summary>
        /// Here unlimited_attempts is a string. It is a bool? in GetParticipantData and a plain
        /// bool in HostMatchResponse and AttemptsInfoData, so the same key needs a different test
        /// depending on which class was filled.
        /// </summary>
        public string unlimited_attempts;
        public int? attempt_limit;
        public int? number_of_participants;
        /// <summary>
        /// Here countdown_start_at and check_in_buffer are ints. LoginSingleWindowPlayerMatches
        /// declares them as strings, so values moved between the two classes need converting.
        /// </summary>
        public int countdown_start_at;
        public int check_in_buffer;
        /// <summary>
        /// A string timestamp from the payload. Nothing in this file parses it.
        /// </summary>
        public string current_time;

        public TournamentRules tournament_rules;
        /// <summary>
        /// The participants list starts empty, so counting or looping over it is safe before a
        /// response. A response that sends null can still replace it with null.
        /// </summary>
        public List<ParticipantData> participants = new List<ParticipantData>();
    }
    /// <summary>
    /// Has no [Serializable] attribute. The Inspector therefore skips track_settings, and Unity's
    /// JsonUtility would not fill it.
    /// </summary>
    public class TrackType
    {
        public int temperature;
        public string weather;
        public string track_type;
    }
    [Serializable]
    public class TournamentRules
    {
        /// <summary>
        /// Maps a string key to a point value. Unity's JsonUtility cannot fill Dictionary fields,
        /// so this needs a deserializer that supports dictionaries. A missing key on lookup throws,
        /// so callers reading it should use TryGetValue.
        /// </summary>
        public Dictionary<string, int> base_points_json;
        public int? fastest_lap_bonus;
        public int? clean_race_bonus;
        /// <summary>
        /// In this class pole_position_bonus is a string. GetParticipantTournamentRules declares it
        /// as int?.
        /// </summary>
        public string pole_position_bonus;
        public string dnf_handling;
        public string dsq_handling;
        public PenaltyData damage_per_hit;
        /// <summary>
        /// Nullable bool: null means the payload gave no value, which is different from false.
        /// </summary>
        public bool? more_than_hundred_disqualify;
    }
    /// <summary>
    /// Has no [Serializable] attribute. Its first four levels are plain ints that default to 0,
    /// while disqualification is nullable.
    /// </summary>
    public class PenaltyData
    {
        public int soft;
        public int medium;
        public int large;
        public int largest;
        public int? disqualification;
    }
    [Serializable]
    public class ParticipantData
    {
        public string team_id;
        public string team_name;
        public string player_id;
        public string player_display_id;
        public string player_name;
        public string avatar_url;
        public string ready_status;
        /// <summary>
        /// The otp_code is carried per participant as a plain string. Nothing in this file checks
        /// it.
        /// </summary>
        public string otp_code;
        public string game_play_status;

        /// <summary>
        /// Selected_car and driver have no initializers, so a participant without them in the
        /// payload has null here. The prefab_url inside SelectedCar, by contrast, is created up
        /// front.
        /// </summary>
        public SelectedCar selected_car;
        public DriverData driver;
    }
    [Serializable]
    public class SelectedCar
    {
        public string make_id;
        public string make_name;
        public string make_logo_url;
        public string car_id;
        public string car_name;
        public string model_code;
        public KitJson kit_json;
        public string bundle_name;
        public string thumbnail;
        /// <summary>
        /// Three int indices for the car's parts. The user-car version, UserCarKit, adds a fourth,
        /// selectedRimsIndex.
        /// </summary>
        public CarKit car_kit;
        /// <summary>
        /// Created up front, so prefab_url.android and its siblings can be read without a null
        /// check on prefab_url itself. They can still be null strings.
        /// </summary>
        public PrefabUrlData prefab_url = new PrefabUrlData();
    }
    [Serializable]
    public class PrefabUrlData
    {
        public string android;
        public string windows;
        public string ios;
        public string mac;
    }
    [Serializable]
    public class KitJson
    {
        public string kitType;
    }
    [Serializable]
    public class CarKit
    {
        public int selectedTyreIndex;
        public int selectedSpoilerIndex;
        public int selectedTextureIndex;
    }
    [Serializable]
    public class DriverData
    {
        public string driver_id;
        public string driver_type;
        public string driver_name;
        public DriverKit driver_kit;
        public string preview_image;
        public string bundle_name;
        /// <summary>
        /// The initializer supplies "male" when the payload has no gender key. DriversListing uses
        /// the same default, while SelectedDriverData has none and stays null.
        /// </summary>
        public string gender = "male";
    }
    [Serializable]
    public class DriverKit
    {
        public bool neon;
        public bool spoiler;
        public string rim_type;
        public string body_color;
    }
    #endregion
    #region Get Cars List Data
    [Serializable]
    public class GetDefaultCarListDetails
    {
        public string response_code;
        /// <summary>
        /// A list of categories. Each category holds makes, and each make holds cars, so a car is
        /// reached through data[i].makes[j].cars[k].
        /// </summary>
        public List<GarageData> data = new List<GarageData>();
    }
    [Serializable]
    public class GarageData
    {
        public string category_id;
        public string name;
        /// <summary>
        /// The selected car id is stored per category, so a different car can be marked in each
        /// category.
        /// </summary>
        public string user_selected_car_id;
        public List<CarBrandData> makes = new List<CarBrandData>();
    }
    [Serializable]
    public class CarBrandData
    {
        public string make_id;
        public string name;
        public List<CarModelData> cars = new List<CarModelData>();

    }
    [Serializable]
    public class CarModelData
    {
        public string id;
        public string make_id;
        public string name;
        public int year;
        public string title;
        public string description;
        public string model_code;
        /// <summary>
        /// Unlike SelectedCar.prefab_url, this one has no initializer and is null when the payload
        /// leaves it out.
        /// </summary>
        public PrefabUrlData prefab_url;
        public string thumbnail;
        public bool is_active;
        public string bundle_name;
        /// <summary>
        /// Starts as an empty CarKitJson, so kit_json.kitType reads null instead of throwing.
        /// CarInfo declares the same type without an initializer.
        /// </summary>
        public CarKitJson kit_json = new CarKitJson();
    }
    [Serializable]
    public class CarKitJson
    {
        public string kitType;
    }
    // Player Car List API Response
    [Serializable]
    public class GetUserCarListDetails
    {
        public string response_code;
        public List<UserCarListData> data = new List<UserCarListData>();
    }
    [Serializable]
    public class UserCarListData
    {
        public string id;
        public string player_id;
        public bool is_selected;
        /// <summary>
        /// Here prefab_url is a single string, while the nested car's prefab_url is a per-platform
        /// PrefabUrlData.
        /// </summary>
        public string prefab_url;
        public string player_name;
        /// <summary>
        /// All three nested objects are created up front, so reading car_kit, car or make fields
        /// works before the payload fills them.
        /// </summary>
        public UserCarKit car_kit = new UserCarKit();
        public UserCarDetail car = new UserCarDetail();
        public UserCarBrandDetail make = new UserCarBrandDetail();
    }
    [Serializable]
    public class UserCarKit
    {
        public int selectedTyreIndex;
        public int selectedSpoilerIndex;
        public int selectedTextureIndex;
        public int selectedRimsIndex;
    }
    [Serializable]
    public class UserCarBrandDetail
    {
        public string id;
        public string name;
        public string logo_url;
    }
    [Serializable]
    public class UserCarDetail
    {
        public string id;
        public string name;
        public string model_code;
        public PrefabUrlData prefab_url;
        public string thumbnail;
        public bool is_active;
        /// <summary>
        /// A string, not a bool, so callers compare it by its text value.
        /// </summary>
        public string is_default;
        public UserCarKitJson kit_json = new UserCarKitJson();
    }
    [Serializable]
    public class UserCarKitJson
    {
        public string kitType;
    }
    #endregion
    #region Splash
    [Serializable]
    public class SplashResponse
    {
        public string response_code;
        public SplashMainData data = new SplashMainData();
    }
    [Serializable]
    public class SplashMainData
    {
        /// <summary>
        /// Neither member is initialized, so a fresh SplashResponse, or one from a payload without
        /// these keys, has both null.
        /// </summary>
        public SplashContentData splash_data;
        /// <summary>
        /// Uses the same MasterVersionData type as masterVersionDetails, so version data from the
        /// splash payload and from the version response can be handled by the same code.
        /// </summary>
        public MasterVersionData version_data;
    }
    [Serializable]
    public class SplashContentData
    {
        public string app_mode;
        public string version_number;
        public string app_release_mode;

        /// <summary>
        /// Each splash list is a list of strings with no initializer, so any list the payload omits
        /// stays null.
        /// </summary>
        public List<string> company_splash;
        public List<string> app_game_splash;
        public List<string> sponsor_screens;
        public List<string> tournament_ads;
        public List<string> game_splash;
        public List<string> tournament_splash;
        public List<string> government_logo;
        public List<string> desktop;
        public UserActiveData user_data;
    }
    /// <summary>
    /// Its versions are floats, while MasterVersionData carries versions as strings, so comparing
    /// the two needs a parse. The platform field starts as "app" and keeps that value unless a
    /// caller changes it.
    /// </summary>
    [Serializable]
    public class SplashVersionPayload
    {
        public string device_type;
        public string user_id;
        public string platform = "app";

        public float car_version;
        public SplashCarTextureRequest car_texture;

        public float driver_version;
        public SplashDriverTextureRequest driver_texture;

        public float track_version;
        public SplashTrackTextureRequest track_texture;
        /// <summary>
        /// An int flag, not a bool.
        /// </summary>
        public int is_default;
    }
    [Serializable]
    public class UserActiveData
    {
        public string user_id;
        public string user_status;
    }
    [Serializable]
    public class MasterVersionResponse
    {
        public string response_code;
        public MasterVersionData data = new MasterVersionData();
    }
    [Serializable]
    public class MasterVersionData
    {
        public string tournament_version;

        public CategoryWrapper<CarItemData> car;
        public CategoryWrapper<TextureItemData> car_texture;

        public CategoryWrapper<DriverItemData> driver;
        public CategoryWrapper<TextureItemData> driver_texture;

        public CategoryWrapper<TrackItemData> track;
        public CategoryWrapper<TextureItemData> track_texture;
    }
    /// <summary>
    /// One version string for the whole category plus its items. The data list has no initializer,
    /// so an empty category from the payload may arrive as null instead of as an empty list.
    /// </summary>
    [Serializable]
    public class CategoryWrapper<T>
    {
        public string version;
        public List<T> data;
    }
    [Serializable]
    public class CarItemData
    {
        public string id;
        public string name;
        public string version;
        public PlatformUrlData prefab_url;
        /// <summary>
        /// File sizes are strings per platform, so summing download sizes means parsing each one
        /// first.
        /// </summary>
        public FileSizeData file_size;
    }
    [Serializable]
    public class DriverItemData
    {
        public string id;
        public string name;
        public string version;
        public PlatformUrlData prefab_url;
        public FileSizeData file_size;
    }

    [Serializable]
    public class TrackItemData
    {
        public string id;
        public string name;
        public string version;
        public PlatformUrlData prefab_url;
        /// <summary>
        /// A list of match ids for each track, null when absent.
        /// </summary>
        public List<string> match_id;
        public FileSizeData file_size;
    }

    [Serializable]
    public class TextureItemData
    {
        public string id;
        public string version;
        public string tournament_id;
        public string subject_id;
        public string subject_type;
        /// <summary>
        /// Nullable, unlike the int is_default on the version payloads.
        /// </summary>
        public int? is_default;
        public PlatformUrlData texture_url;
        public FileSizeData file_size;
    }
    [Serializable]
    public class PlatformUrlData
    {
        public string android;
        public string windows;
        public string ios;
        public string mac;
    }
    [Serializable]
    public class FileSizeData
    {
        public string android;
        public string windows;
        public string ios;
        public string mac;
    }
    /// <summary>
    /// Same three version numbers and flag as SplashVersionPayload, but with no device_type,
    /// user_id or platform. Its texture requests also carry a free_play_id.
    /// </summary>
    [Serializable]
    public class CheckVersionPayload
    {
        public float car_version;
        public CarTextureRequest car_texture;

        public float driver_version;
        public DriverTextureRequest driver_texture;

        public float track_version;
        public TrackTextureRequest track_texture;
        public int is_default;
    }

    /// <summary>
    /// This class and the driver and track request classes below have the same three fields but are
    /// separate types.
    /// </summary>
    [Serializable]
    public class CarTextureRequest
    {
        public string tournament_id;
        public string free_play_id;
        public float version;
    }
    [Serializable]
    public class DriverTextureRequest
    {
        public string tournament_id;
        public string free_play_id;
        public float version;
    }

    [Serializable]
    public class TrackTextureRequest
    {
        public string tournament_id;
        public string free_play_id;
        public float version;
    }

    /// <summary>
    /// The splash texture requests carry only tournament_id and version, with no free_play_id,
    /// which is how they differ from the CheckVersionPayload requests.
    /// </summary>
    [Serializable]
    public class SplashCarTextureRequest
    {
        public string tournament_id;
        public float version;
    }

    [Serializable]
    public class SplashDriverTextureRequest
    {
        public string tournament_id;
        public float version;
    }

    [Serializable]
    public class SplashTrackTextureRequest
    {
        public string tournament_id;
        public float version;
    }
    #endregion
    #region Driver Data

    [Serializable]
    public class GetDefaultDriverListDetails
    {
        public string response_code;
        public string message;
        public GetDriversListData data = new GetDriversListData();
    }
    [Serializable]
    public class GetDriversListData
    {
        /// <summary>
        /// One selected driver id for the whole list, while cars keep a selected id per category.
        /// </summary>
        public string user_selected_driver_id;
        public List<DriversListing> drivers = new List<DriversListing>();
    }
    [Serializable]
    public class DriversListing
    {
        public string id;
        public string name;
        public string description;
        public string preview_image;
        public string garage_image;
        public string bundle_name;
        /// <summary>
        /// The kit, stats and traits members are all created up front, so a DriversListing built
        /// from a sparse payload still has empty objects here.
        /// </summary>
        public GetDriverListKit kit = new GetDriverListKit();
        public GetDriverListStats driver_stats = new GetDriverListStats();
        public List<GetDriverListTraits> driver_traits = new List<GetDriverListTraits>();

        public string gender = "male";
    }
    [Serializable]
    public class GetDriverListTraits
    {
        public string traits;
        public string icon;
    }
    [Serializable]
    public class GetDriverListStats
    {
        /// <summary>
        /// Driver stats are plain ints that default to 0. The age and country fields sit in the
        /// same object as the ratings.
        /// </summary>
        public int speed;
        public int focus;
        public int handling;
        public int overtaking;
        public int consistency;
        public int age;
        public string country;
        public string country_abbreviation;
    }
    [Serializable]
    public class GetDriverListKit
    {
        public string hair;
        public string suit;
        public string skin_tone;
    }
    #endregion
    #region Free Play Gameplay Results
    [Serializable]
    public class MatchResultResponse
    {
        public string response_code;
        public string message;
        /// <summary>
        /// Starts as an empty MatchResultData, with user_id null and points 0.
        /// </summary>
        public MatchResultData data = new MatchResultData();
    }
    [Serializable]
    public class MatchResultData
    {
        public string user_id;
        public int points;
    }
    [Serializable]
    public class HostMatchResponse
    {
        public string response_code;
        public string message;
        /// <summary>
        /// No initializer, so a default or reset HostMatchResponse has data null. The counts below
        /// are plain ints and default to 0.
        /// </summary>
        public List<PlayerScore> data;
        public string stage_type;
        public int current_position;
        public int total_matches;
        public int total_rounds;
        public int completed_rounds;
        public int total_attempts;
        public int completed_attempts;
        /// <summary>
        /// A plain bool, so a missing value reads as false.
        /// </summary>
        public bool unlimited_attempts;
    }
    [Serializable]
    public class PlayerScore
    {
        public string user_id;
        public int points;
        public PlayerMetaData meta;
        /// <summary>
        /// Counts matches per player score entry, next to the totals kept on HostMatchResponse.
        /// </summary>
        public int completed_matches ;
    }
    [Serializable]
    public class PlayerMetaData
    {
        public int clean_race;
        public int points;
        public int penalty_percentage;
        public int penalty_points;
        public int total_points;
        /// <summary>
        /// Fastest_lap is an int? here but a string in several other result classes, so its unit
        /// and format depend on which class carries it.
        /// </summary>
        public int? fastest_lap;
        public int damage_percentage;
    }
    /// <summary>
    /// Pairs a summary object with a HostMatchResponse in one wrapper. Neither member is
    /// initialized.
    /// </summary>
    [Serializable]
    public class FinalResultsBroadcastData
    {
        public HostFinalSummaryPayload summary;
        public HostMatchResponse hostResponse;
    }
    #endregion
    #region Get Active Tournament List Data
    [Serializable]
    public class TournamentListDetails
    {
        public string response_code;
        /// <summary>
        /// Only an id and name per tournament.
        /// </summary>
        public List<GetTournamentDetailsData> data = new List<GetTournamentDetailsData>();
    }
    [Serializable]

    public class GetTournamentDetailsData
    {
        public string id;
        public string name;
    }
    #endregion
    #region Login Single Window Player
    [Serializable]
    public class LoginSingleWindowPlayer
    {
        public string response_code;
        public LoginSingleWindowPlayerData data = new LoginSingleWindowPlayerData();
    }
    [Serializable]
    public class LoginSingleWindowPlayerData
    {
        public string user_id;
        public string display_id;
        public string name;
        public string tournament_id;
        /// <summary>
        /// Matches start as an empty list. Each entry repeats user_id and tournament_id from the
        /// parent.
        /// </summary>
        public List<LoginSingleWindowPlayerMatches> matches = new List<LoginSingleWindowPlayerMatches>();
    }
    [Serializable]
    public class LoginSingleWindowPlayerMatches
    {
        public string user_id;
        public string tournament_id;
        public string tournament_name;
        /// <summary>
        /// Check_in_buffer and countdown_start_at are strings in this class, unlike the int fields
        /// of the same names in MatchData and the live-match classes.
        /// </summary>
        public string check_in_buffer;
        public string countdown_start_at;
        public string tournament_logo;
        public string mode;
        public string stage_type;
        public string stage_id;
        public string match_id;
        public string start_at;
        public string end_at;
        public string match_status;
        public string user_ready_status;
        public string user_game_playing_status;
    }
    #endregion
    #region Spectator Match Summary
    [Serializable]
    public class SpectatorMatchSummaryResponse
    {
        public string response_code;
        public SpectatorMatchSummaryData data = new SpectatorMatchSummaryData();
    }
    [Serializable]
    public class SpectatorMatchSummaryData
    {
        public string format_type;
        /// <summary>
        /// Marks whether this summary is for a final. The qualifiers list starts empty.
        /// </summary>
        public bool is_final;
        public List<SpectatorMatchSummaryLeaderboard> qualifiers = new List<SpectatorMatchSummaryLeaderboard>();
    }
    [Serializable]
    public class SpectatorMatchSummaryLeaderboard
    {
        public int rank;
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string player_avatar;
        public string player_nick_name;
        public string team_id;
        public string team_name;
        public string team_logo;
        public string team_nick_name;
        public int total_matches;
        public int clean_races;
        public int podium_gold;
        public int podium_silver;
        public int podium_bronze;
        public int wins;
        public int points;
        /// <summary>
        /// Per-entry qualification flag. Nothing here computes it; it comes from the payload as
        /// given.
        /// </summary>
        public bool is_qualified;
    }
    #endregion
    #region Player Registration
    [Serializable]
    public class PlayerRegistrationResponse
    {
        public string response_code;
        /// <summary>
        /// Starts as an empty PlayerRegistrationData, so data.user_id reads null before
        /// registration.
        /// </summary>
        public PlayerRegistrationData data = new PlayerRegistrationData();
    }
    [Serializable]
    public class PlayerRegistrationData
    {
        public string user_id;
        public string role;
        public string email;
        public string phone;
        public string access_token;
        public string access_key;
        public string refresh_token;
        public string car_url;
        public string driver_url;

        public string player_display_id;
        public string player_name;
        public string avatar_url;
        /// <summary>
        /// A plain int, so a missing value reads as 0. The unit is not stated in this file.
        /// </summary>
        public int expires_in;
        /// <summary>
        /// Org_data and team_data are not initialized and stay null when absent. LoginData reuses
        /// these two types.
        /// </summary>
        public OrgData org_data;
        public TeamData team_data;
    }
    [Serializable]
    public class OrgData
    {
        public string org_id;
        public string status;
    }
    [Serializable]
    public class TeamData
    {
        public string id;
        public string role;
    }
    [Serializable]
    public class PlayerRegistrationResponsecheck
    {
        public string response_code;
        /// <summary>
        /// Holds the check result. Its is_new_user is an int, not a bool.
        /// </summary>
        public Datas data = new Datas();
    }
    [Serializable]
    public class Datas
    {
        public int is_new_user;
        public string user_id;
        public string email;
        public string phone;
        public string otp;
        public string access_token;
        public string refresh_token;
    }
    #endregion
    #region State and Country list
    [Serializable]
    public class StateListResponse
    {
        public string response_code;
        /// <summary>
        /// StateData carries code, type and timestamp fields that StateListingData lacks.
        /// </summary>
        public List<StateData> data = new List<StateData>();
    }
    [Serializable]
    public class StateData
    {
        public string id;
        public string state_name;
        public string state_code;
        public string type;
        public string country;
        public string created_at;
        public string updated_at;
    }
    [Serializable]
    public class TrackData
    {
        public string id;
        public string name;
    }
    [Serializable]
    public class TournamentItem
    {
        /// <summary>
        /// Both lists start empty, so a TournamentListResponse can be looped over before any reply.
        /// </summary>
        public List<TournamentDataItem> tournament_data = new List<TournamentDataItem>();
        public List<liveTournamentMatchestItem> live_tournament_matches = new List<liveTournamentMatchestItem>();
    }
    [Serializable]
    public class TournamentDataItem
    {
        public string id;
        public string name;
        public string season;
        public string status;
        public string visibility;
        public string mode;
        public string format_type;
        public string region;
        public string timezone;
        public string tournament_logo;
        public string banner_image;
        public string first_prize;
        public string short_code;
        public string start_datetime;
        public string end_datetime;
        public string registration_start_date;
        public string registration_end_date;
        public string organizer_id;
        public string short_description;
        /// <summary>
        /// A plain int count. Its one-word counterpart in GetSingleTournamentData is the camelCase
        /// registeredCount.
        /// </summary>
        public int register_count;
        public string created_at;
        public string tournament_version;
        public MatchTrackData track;
        public string current_time;
        /// <summary>
        /// Nullable, so a tournament with no lap count in the payload reads null instead of 0.
        /// </summary>
        public int? no_of_laps;
        public string winning_criteria;
        public string match_status;
        public string joining_status;
        public string requested_date;
        public string approved_date;
        public bool is_favorite;
        public bool is_time_trial;
        public bool is_window_mode;
        /// <summary>
        /// A list of stage ids for window-mode tournaments. It has no initializer and is null when
        /// absent.
        /// </summary>
        public List<WindowStage> window_stages;
        public string match;
        /// <summary>
        /// This nullable is_college, with the college id and name below, repeats on several
        /// tournament summary classes. Null means the key was absent or null, not false.
        /// </summary>
        public bool? is_college;
        public string college_id;
        public string college_name;
        /// <summary>
        /// Each winner entry has a list of user ids, so one title can belong to several players.
        /// </summary>
        public List<TournamentTopWinnersList> top_winners = new List<TournamentTopWinnersList>();
    }
    [Serializable]
    public class WindowStage
    {
        public string id;
    }
    [Serializable]
    public class TournamentTopWinnersList
    {
        public string title;
        public string prize;
        public List<string> user_id;
        public string team_id;
        public string player_name;
        /// <summary>
        /// A nullable int lap time, while most lap fields elsewhere are strings.
        /// </summary>
        public int? best_lap;
    }
    [Serializable]
    public class TournamentListResponse
    {
        public string response_code;
        public int total_count;
        public int start_index;
        public int length;
        /// <summary>
        /// Nullable, so an absent or null next_index stays null, which a paging caller can tell
        /// apart from index 0. The same paging fields appear on the news, notification, fixtures
        /// and free-play responses.
        /// </summary>
        public int? next_index;
        public TournamentItem data = new TournamentItem();
    }
    [Serializable]
    public class liveTournamentMatchestItem
    {
        public string user_id;
        public string tournament_id;
        public string tournament_name;
        public int check_in_buffer;
        public int countdown_start_at;
        public string tournament_logo;
        public string mode;
        public string stage_type;
        public string stage_id;
        public string match_id;
        public string start_at;
        public string end_at;
        public string track_id;
        public string status;
        public string ready_status;
        public string game_play_status;
        /// <summary>
        /// Track_version is a string; the splash payloads carry versions as floats.
        /// </summary>
        public string track_version;
    }
    #endregion
    #region Get Car & Driver Listing Tips
    [Serializable]
    public class GetCarAndDriverListingTipsDetails
    {
        /// <summary>
        /// This response has only a data list and no response_code field.
        /// </summary>
        public List<TipsDataList> data = new List<TipsDataList>();
    }
    [Serializable]
    public class TipsDataList
    {
        public string id;
        public string type;
        public string title;
        public string description;
        public string logo;
        public string status;
    }
    #endregion
    #region Get Dashboard Listing
    [Serializable]
    public class GetDashboardListingDetails
    {
        public string response_code;
        public DashboardDataList data = new DashboardDataList();
    }
    [Serializable]
    public class DashboardDataList
    {
        /// <summary>
        /// All dashboard counts are nullable, so a missing count is null, not 0, and callers must
        /// supply a value before showing it.
        /// </summary>
        public int? tournament_register_count;
        public int? match_count;
        public int? races_won_count;
        /// <summary>
        /// A double? here, while DashboardTopPlayerofTheMonthData and MyRankData hold win_rate as a
        /// string.
        /// </summary>
        public double? win_rate;
        public int? notification_count;
        /// <summary>
        /// The player and team objects, the lists and top_player_of_month are all created up front,
        /// so nested reads on a fresh dashboard do not throw.
        /// </summary>
        public DashboardPlayerData player = new DashboardPlayerData();
        public DashboardTeamData team = new DashboardTeamData();
        public List<DashboardLatesttournamentsListData> latest_tournaments = new List<DashboardLatesttournamentsListData>();
        public List<DashboardUpcomingtournamentsListData> upcoming_tournaments = new List<DashboardUpcomingtournamentsListData>();
        public List<PremiumTournamentsListData> premium_tournaments = new List<PremiumTournamentsListData>();
        public List<CollegeTournamentsListData> is_college_tournaments = new List<CollegeTournamentsListData>();
        public List<DashboardBannersListData> dashboard_banners = new List<DashboardBannersListData>();
        public List<CollegePartnersListData> college_partners = new List<CollegePartnersListData>();
        public List<DashboardLandscapeBannersListData> dashboard_landscape_banners = new List<DashboardLandscapeBannersListData>();
        public List<DashboardNewsListData> news = new List<DashboardNewsListData>();
        public List<DashboardRecentTourWinnersListData> recent_tournament_winners = new List<DashboardRecentTourWinnersListData>();
        public List<DashboardLiveTournamentMatchData> live_tournament_matches = new List<DashboardLiveTournamentMatchData>();
        public List<VersionModeDataList> version = new List<VersionModeDataList>();
        public DashboardTopPlayerofTheMonthData top_player_of_month = new DashboardTopPlayerofTheMonthData();
        public List<TrackDataItem> track_data = new List<TrackDataItem>();
    }
    /// <summary>
    /// This class and the college, latest and upcoming tournament classes share most fields but are
    /// separate types. The upcoming one adds register_count and the college one adds current_date
    /// and no_of_laps.
    /// </summary>
    [Serializable]
    public class PremiumTournamentsListData
    {
        public string id;
        public string name;
        public string season;
        public string short_description;
        public string region;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string mode;
        public string format_type;
        public string registration_start_date;
        public string registration_end_date;
        public string first_prize;
        public string tournament_version;
        public string player_register_status;
        public MatchTrackData track;
        public bool? is_college;
        public string college_id;
        public string college_name;
        /// <summary>
        /// Prize text comes as a list of pieces, each an insert string with optional attributes.
        /// Showing it means joining the inserts in list order.
        /// </summary>
        public List<PrizeDescriptionListData> prize_description = new List<PrizeDescriptionListData>();
    }
    [Serializable]
    public class CollegeTournamentsListData
    {
        public string id;
        public string name;
        public string season;
        public string short_description;
        public string region;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string mode;
        public string format_type;
        public string registration_start_date;
        public string registration_end_date;
        public string first_prize;
        public string tournament_version;
        public string player_register_status;
        public MatchTrackData track;
        public bool? is_college;
        public string college_id;
        public string college_name;
        public string current_date;
        public int? no_of_laps;
        public List<PrizeDescriptionListData> prize_description = new List<PrizeDescriptionListData>();
    }
    /// <summary>
    /// Has no [Serializable] attribute, unlike the other prize element types of the same shape.
    /// </summary>
    public class PrizeDescriptionListData
    {
        public string insert;
        public PrizeDescriptionAttributes attributes;
    }
    [Serializable]
    public class PrizeDescriptionAttributes
    {
        public string font;
        public string size;
        /// <summary>
        /// Nullable bool: null means no bold setting, not false.
        /// </summary>
        public bool? bold;
    }
    [Serializable]
    public class DashboardPlayerData
    {
        public string id;
        public string email;
        public string phone;
        public string player_name;
        public string status;
        public string player_display_id;
        public string avatar_url;
        public string nick_name;
        public string country;
        public string country_code;
        public string state;
        /// <summary>
        /// A plain int level. PlayerProfileData has user_level as int?.
        /// </summary>
        public int player_level;
    }
    [Serializable]
    public class DashboardTeamData
    {
        public string id;
        public string name;
        public string tag;
        public string description;
        public string rating;
        public string banner_image;
        public string logo_image;
    }
    [Serializable]
    public class DashboardLatesttournamentsListData
    {
        public string id;
        public string name;
        public string season;
        public string short_description;
        public string region;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string mode;
        public string format_type;
        public string registration_start_date;
        public string registration_end_date;
        public string first_prize;
        public string tournament_version;
        public string player_register_status;
        public MatchTrackData track;
        public bool? is_college;
        public string college_id;
        public string college_name;
        public List<LatestTourPrizeListDatas> prize_description = new List<LatestTourPrizeListDatas>();
    }
    [Serializable]
    public class LatestTourPrizeListDatas
    {
        public string insert;
        public PrizeDescriptionAttributes attributes;
    }
    [Serializable]
    public class DashboardUpcomingtournamentsListData
    {
        public string id;
        public string name;
        public string season;
        public string short_description;
        public string region;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string mode;
        public string format_type;
        public string registration_start_date;
        public string registration_end_date;
        public string first_prize;
        public string tournament_version;
        public string player_register_status;
        public int register_count;
        public MatchTrackData track;
        public bool? is_college;
        public string college_id;
        public string college_name;
        public List<UpcomingTourPrizeListDatas> prize_description = new List<UpcomingTourPrizeListDatas>();
    }
    [Serializable]
    public class UpcomingTourPrizeListDatas
    {
        public string insert;
        public PrizeDescriptionAttributes attributes;
    }
    /// <summary>
    /// This class and the college partner and landscape banner classes have the same five fields
    /// but are separate types.
    /// </summary>
    [Serializable]
    public class DashboardBannersListData
    {
        public string id;
        public string logo_url;
        public string name;
        public string tagline;
        public string sponsor_url;
    }
    [Serializable]
    public class CollegePartnersListData
    {
        public string id;
        public string logo_url;
        public string name;
        public string tagline;
        public string sponsor_url;
    }
    [Serializable]
    public class DashboardLandscapeBannersListData
    {
        public string id;
        public string logo_url;
        public string name;
        public string tagline;
        public string sponsor_url;
    }
    [Serializable]
    public class DashboardNewsListData
    {
        public string id;
        public string title;
        public string message;
        public string image;
        /// <summary>
        /// No initializer, so news items without media have news_media null.
        /// </summary>
        public DashboardNewsMediaData news_media;
        public string created_at;
        public string type;
        public string news_html_url;
    }
    [Serializable]
    public class DashboardNewsMediaData
    {
        public string type;
        public string url;
    }
    [Serializable]
    public class DashboardRecentTourWinnersListData
    {
        public string id;
        public string tournament_name;
        public string player_id;
        public string player_name;
        public string player_country;
        public string player_avatar_url;
        public string player_state;
        public string team_id;
        public string team_name;
        public string team_country;
        public string team_state;
        public string team_banner_url;
        public string team_logo_url;
        /// <summary>
        /// Tells whether the winner is a team. When it is true the team fields apply; otherwise the
        /// player fields do.
        /// </summary>
        public bool is_team;
        public string title;
        public string prize;
    }
    [Serializable]
    public class DashboardTopPlayerofTheMonthData
    {
        /// <summary>
        /// Rank is a string here, while LeaderboardPlayerData and MyRankData use int?.
        /// </summary>
        public string rank;
        public string country;
        public string user_id;
        public string driver;
        public string driving_style;
        public string avatar_url;
        public string team_id;
        public string team;
        public string team_logo;
        public string banner_image;
        public string state;
        public int races;
        public int wins;
        public int podiums;
        /// <summary>
        /// Best_lap and win_rate are strings, while races, wins, podiums, penalty and total_points
        /// are plain ints.
        /// </summary>
        public string best_lap;
        public int penalty;
        public int total_points;
        public string win_rate;
    }
    [Serializable]
    public class DashboardLiveTournamentMatchData
    {
        public string user_id;
        public string tournament_id;
        public string tournament_name;
        public int check_in_buffer;
        public int countdown_start_at;
        public string tournament_logo;
        public string mode;
        public string stage_type;
        public string stage_id;
        public string match_id;
        public string start_at;
        public string end_at;
        public string track_id;
        public string match_status;
        public string user_ready_status;
        public string user_game_playing_status;
        public string track_version;
        public bool? is_college;
        public string college_id;
        public string college_name;
        public string track_name;
    }
    [Serializable]
    public class VersionModeDataList
    {
        public string version_number;
        public string app_release_mode;
        public string app_mode;
        public string platform;
    }
    #endregion
    #region Get Single Tournament Listing
    [Serializable]
    public class GetSingleTournamentListingDetails
    {
        public string response_code;
        public GetSingleTournamentData data = new GetSingleTournamentData();
    }
    [Serializable]
    public class GetSingleTournamentData
    {
        public string id;
        public string organizer_id;
        public string name;
        public string short_description;
        public string season;
        public string region;
        public string tournament_logo;
        public string visibility;
        public string first_prize;
        public int max_drivers_per_team;
        public int min_drivers_per_team;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string format_type;
        public string registration_start_date;
        public string registration_end_date;
        public string mode;
        public string tournament_version;
        public string current_time;
        public string joining_status;
        public int? fastest_lap_bonus;
        public int? clean_race_bonus;
        /// <summary>
        /// A plain bool here. TournamentRules and GetParticipantTournamentRules use bool?, and
        /// TournamentPointsData uses an int for the same key.
        /// </summary>
        public bool more_than_hundred_disqualify;
        /// <summary>
        /// Tie-break keys in order, as strings. TournamentPointsData carries the same idea under
        /// the key tie_break_order_json.
        /// </summary>
        public List<string> tie_break_order;
        public List<string> check_in_rules;
        /// <summary>
        /// CamelCase, unlike the snake_case names around it.
        /// </summary>
        public int registeredCount;
        public MatchTrackData track;
        public bool? is_college;
        public string college_id;
        public string college_name;
        public string tournament_rules_url;
        public string prize_info_url;
        public List<GetSingleTournamentPrizeDescriptionList> prize_description = new List<GetSingleTournamentPrizeDescriptionList>();
        /// <summary>
        /// The rules, match, dictionaries and damage object are all pre-built, so reading
        /// base_points.Count or match.match_id on a fresh object does not throw.
        /// </summary>
        public GetSingleTournamentRules rules = new GetSingleTournamentRules();
        public SingleTournamentMatchDetails match = new SingleTournamentMatchDetails();
        /// <summary>
        /// Points per key as a dictionary. As with other Dictionary fields, Unity's JsonUtility
        /// cannot fill it.
        /// </summary>
        public Dictionary <string, int> base_points = new Dictionary<string, int>();
        public Dictionary <string, int> penalty_points = new Dictionary<string, int>();
        public GetSingleTournamentDamagePerHit damage_per_hit = new GetSingleTournamentDamagePerHit();
    }
    [Serializable]
    public class GetSingleTournamentPrizeDescriptionList
    {
        public string insert;
    }
    [Serializable]
    public class GetSingleTournamentRules
    {
        public string event_type;
        public int? min_age;
        public int? max_age;
    }
    /// <summary>
    /// Same levels as PenaltyData but every field is a plain int, so a missing disqualification
    /// value reads as 0 here and null there.
    /// </summary>
    [Serializable]
    public class GetSingleTournamentDamagePerHit
    {
        public int soft;
        public int medium;
        public int large;
        public int largest;
        public int disqualification;
    }
    [Serializable] 
    public class SingleTournamentMatchDetails
    {
        public string user_id;
        public string tournament_id;
        public string tournament_name;
        public int check_in_buffer;
        public int countdown_start_at;
        public string tournament_logo;
        public string mode;
        public string stage_type;
        public string stage_id;
        public string match_id;
        public string start_at;
        public string end_at;
        public string track_id;
        public string match_status;
        public string user_ready_status;
        public string user_game_playing_status;
        /// <summary>
        /// Like track_version elsewhere, a string.
        /// </summary>
        public string track_version;
    }
    [Serializable]
    public class TrackDataItem
    {
        public string id;
        public string name;
        public string version;
    }
    #endregion
    #region Register Tournament Cars And Drivers
    [Serializable]
    public class RegisterTournamentCarsAndDriversListingDetails
    {
        public string response_code;
        public RegisterTournamentCarsAndDriverListData data = new RegisterTournamentCarsAndDriverListData();
    }
    [Serializable]
    public class RegisterTournamentCarsAndDriverListData
    {
        public string user_car_id;
        public string user_driver_id;
        public string tournament_rules;
        public List<RegisterTournamentCarsList> car_list = new List<RegisterTournamentCarsList>();
        public List<RegisterTournamentDriverssList> driver_list = new List<RegisterTournamentDriverssList>();
    }
    [Serializable]
    public class RegisterTournamentCarsList
    {
        public string id;
        public string name;
        public string model_code;
        public string thumbnail;
        /// <summary>
        /// PascalCase, while other classes name this member prefab_url. Whether a payload key binds
        /// to it depends on the deserializer's case rules.
        /// </summary>
        public PrefabUrlData PrefabUrl;
        /// <summary>
        /// Year is a string here but an int in CarModelData, CarDetails and MatchCarDetails.
        /// </summary>
        public string year;
    }
    /// <summary>
    /// A lower-case-named class separate from PrefabUrlData, with the same four fields in a
    /// different order. The types cannot be assigned to one another.
    /// </summary>
    [Serializable]
    public class prefabUrlData
    {
        public string ios;
        public string mac;
        public string android;
        public string windows;
    }
    [Serializable]
    public class RegisterTournamentDriverssList
    {
        public string id;
        public string driver_name;
        public string description;
        public string preview_image;
        public string gender;
        /// <summary>
        /// An int flag, and age is a plain int that defaults to 0.
        /// </summary>
        public int is_premium;
        public int age;
        public string country;

    }
    #endregion
    #region Single Tournament Winner List
    [Serializable]
    public class SingleTournamentWinnerListResponse
    {
        public string response_code;
        public List<SingleTournamentWinnerListData> data = new List<SingleTournamentWinnerListData>();
    }
    [Serializable]
    public class SingleTournamentWinnerListData
    {
        public string id;
        public string tid;
        public string tname;
        public string mid;
        public string mname;
        public bool is_published;
        public bool is_team;
        /// <summary>
        /// One entry per winning user, so team wins can list several users. No initializer, so it
        /// is null when absent.
        /// </summary>
        public List<WinnerUserData> udata;
        public string tmid;
        public string tmname;
        public string tmlogo;
        public string title;
        public string prize;
        public string description;
    }
    [Serializable]
    public class WinnerUserData
    {
        public string uid;
        public string uname;
        public string uavatar;
        public int ugold;
        public int usilver;
        public int ubronze;
    }
    #endregion
    #region NewsListing
    [Serializable]
    public class NewsListResponse
    {
        public string response_code;
        public int total_count;
        public int start_index;
        public int length;
        public int? next_index;
        public List<NewsListData> data = new List<NewsListData>();
    }
    [Serializable]
    public class NewsListData
    {
        public string id;
        public string title;
        public string message;
        public string image;
        public string type;
        public string expiry_date;
        public string target_audience;
        /// <summary>
        /// An int flag. NotificationListData.is_read is a list of strings instead.
        /// </summary>
        public int is_read;
        public string news_html_url;
    }

    #endregion
    #region Notification Listing
    [Serializable]
    public class NotificationListResponse
    {
        public string response_code;
        /// <summary>
        /// Named total_length, while the news list uses total_count.
        /// </summary>
        public int total_length;
        public int start_index;
        public int length;
        public int? next_index;
        /// <summary>
        /// No initializer, unlike NewsListResponse.data, so a fresh or reset notification response
        /// has null data.
        /// </summary>
        public List<NotificationListData> data;
    }
    [Serializable]
    public class NotificationListData
    {
        public string id;
        public string user_id;
        public string user_type;
        public string status;
        public string title;
        public string message;
        public string type;
        public string link_url;
        /// <summary>
        /// A list of strings, not a bool or int.
        /// </summary>
        public List<string> is_read;
        public string created_at;
        public string tournament_id;
    }
    #endregion
    #region Tournament Leaderboard Result
    [Serializable]
    public class TournamentLeaderboardResponse
    {
        public string response_code;
        public int total_count;
        public int start_index;
        /// <summary>
        /// This response uses limit where the other paged responses use length.
        /// </summary>
        public int limit;
        public int? next_index;
        /// <summary>
        /// Data, overall_best_lap and the nested lap and qualifier objects have no initializers and
        /// are null until a payload fills them.
        /// </summary>
        public List<PlayerData> data;
        public TournamentData tournament_data;
        public int total_tournaments;
        public int total_unique_winners;
        public int tournament_participants;
        public FastestLapData fastest_lap;
        public List<OverallBestLapData> overall_best_lap;
        public int races_completed;
        public int total_matches;
        public CurrentLapData current_lap;
        public TopQualifierData top_qualifier;
    }
    [Serializable]
    public class PlayerData
    {
        public int rank;
        public string team_id;
        public string team_name;
        public string team_logo;
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string avatar_url;
        public string state;
        public string country;
        public int total_matches;
        public int clean_races;
        public int podium_gold;
        public int podium_silver;
        public int podium_bronze;
        public int wins;
        public int points;
        public string best_lap;
    }
    [Serializable]
    public class TournamentData
    {
        public string id;
        public string name;
        public string organizer_id;
        public string season;
        public string short_description;
        public string region;
        public string timezone;
        public string visibility;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string format_type;
        public int? max_drivers_per_team;
        public string status;
        public string total_price;
        public string mode;
    }
    [Serializable]
    public class FastestLapData
    {
        public string player_name;
        public string fastest_lap;
    }
    [Serializable]
    public class OverallBestLapData
    {
        public string player_name;
        public string lap_time;
    }
    [Serializable]
    public class CurrentLapData
    {
        public string match_id;
        public string fastest_lap;
        public string player_name;
        public string user_id;
    }
    [Serializable]
    public class TopQualifierData
    {
        public string player_name;
        public string lap_time;
    }
    #endregion
    #region Tournament Points Breakdown
    [Serializable]
    public class TournamentPointsBreakdownResponse
    {
        public string response_code;
        /// <summary>
        /// Starts as an empty TournamentPointsData, whose stages and match are null.
        /// </summary>
        public TournamentPointsData data = new TournamentPointsData();
    }
    [Serializable]
    public class TournamentPointsData
    {
        public string tournament_id;
        public string tournament_name;
        public bool is_participant;
        public string format;
        public int total_points;
        public Dictionary<string, int> base_points_json;
        public Dictionary<string, int> penalty;
        public int? fastest_lap_bonus;
        public int? clean_race_bonus;
        public Dictionary<string, int> damage_per_hit;
        /// <summary>
        /// An int here for the key that is a bool or bool? in other classes.
        /// </summary>
        public int more_than_hundred_disqualify;
        public List<string> tie_break_order_json;
        public List<string> check_in_rules;
        /// <summary>
        /// Nesting runs stages, then groups, then rounds, then one player per round. Each level's
        /// list is uninitialized, so a walk must check each for null.
        /// </summary>
        public List<PointsBreakdownStageData> stages;
        public NextMatch match;
    }
    [Serializable]
    public class NextMatch
    {
        public string user_id;
        public string tournament_id;
        public string tournament_name;
        public int check_in_buffer;
        public int countdown_start_at;
        public string tournament_logo;
        public string mode;
        public string stage_type;
        public string stage_name;
        public string stage_id;
        public string match_id;
        public string start_at;
        public string end_at;
        public string track_id;
        public string track_name;
        public string track_version;
        public string match_status;
        public string user_ready_status;
        public string user_game_playing_status;
    }
    [Serializable]
    public class PointsBreakdownStageData
    {
        public string stage_id;
        public string stage_name;
        public string stage_type;
        public int stage_order;
        public List<PointsBreakdownGroupData> groups;
    }
    [Serializable]
    public class PointsBreakdownGroupData
    {
        public string subject_id;
        public string subject_type;
        public string subject_name;
        public List<PointsBreakdownRoundData> rounds;
    }
    [Serializable]
    public class PointsBreakdownRoundData
    {
        public string match_id;
        public int round;
        public PointsBreakdownPlayerData player;
    }
    [Serializable]
    public class PointsBreakdownPlayerData
    {
        public string user_id;
        public string player_name;
        public string avatar_url;
        public string player_display_id;
        public string team_id;
        public string team_name;
        public int? rank;
        public int? position;
        public int? points;
        public int? fastest_lap;
        public string finish_time;
        public string total_time;
        public string status;
        /// <summary>
        /// The only non-nullable numeric field in this class, so it reads 0 when absent while the
        /// others read null.
        /// </summary>
        public int penalty_percentage;
        public int? penalty_points;
        public int? total_points;
        public int? clean_race;
    }
    #endregion
    #region Tournament Participants
    [Serializable]
    public class TournamentParticipantsResponse
    {
        public string response_code;
        public TournamentParticipantsData data = new TournamentParticipantsData();
    }
    [Serializable]
    public class TournamentParticipantsData
    {
        public string tournament_mode;
        /// <summary>
        /// No initializer, so participants is null until filled.
        /// </summary>
        public List<TournamentParticipantDetails> participants;
    }
    [Serializable]
    public class TournamentParticipantDetails
    {
        public string subject_type;
        public string id;
        public string name;
        public string avatar_url;
    }
    #endregion
    #region Player

    [Serializable]
    public class GetPlayerProfileResponse
    {
        public string response_code;
        public PlayerProfileData data = new PlayerProfileData();
    }
    [Serializable]
    public class PlayerProfileData
    {
        public string user_id;
        public string email;
        public string phone;
        public string player_name;
        public string status;
        public string country;
        public string abbreviation;
        public string nick_name;
        public int? user_level;
        public string user_type;
        public string player_display_id;
        public string team_id;
        public string team_name;
        public string team_logo;
        public string best_time;
        public string state;
        public string avatar_url;
        public string bio;
        public string driving_style;
        public string driver_type;
        public string preview_image;
        public string driver_name;
        public string driver_description;
        public int driver_age;
        public string driver_country;
        public int? user_rank;
        public string car_name;
        public int car_power;
        public string car_thumbnail;
        public int car_year;
        public string car_description;
        public int? driver_level;
        public int? user_xp;
        public int total_xp_progress;
        public string win_percentage;
        public int? total_podiums;
        /// <summary>
        /// The kit, stats and all four lists start as empty objects, so a profile screen can read
        /// them before the response arrives.
        /// </summary>
        public DriverKitDetails driver_kit = new DriverKitDetails();
        public OverallStats overall_stats = new OverallStats();
        public List<TopWinningData> top_winnings = new List<TopWinningData>();
        /// <summary>
        /// A plain list of strings for notification.
        /// </summary>
        public List<string> notification = new List<string>();
        /// <summary>
        /// Each element holds all four social handles at once, so a single entry usually carries
        /// the whole set.
        /// </summary>
        public List<SocialLinkData> social_links = new List<SocialLinkData>();
        public List<RecentMatchData> recent_matches = new List<RecentMatchData>();
        public string login_method;
    }
    [Serializable]
    public class SocialLinkData
    {
        public string instagram;
        public string youtube;
        public string discord;
        public string twitch;
    }
    [Serializable]
    public class DriverKitDetails
    {
        public string suit;
        public string helmet;
    }
    [Serializable]
    public class OverallStats
    {
        public int total_tournaments;
        public int total_matches;
        public int wins;
        public int podium_gold;
        public int podium_silver;
        public int podium_bronze;
        public int clean_races;
        public int clean_race_percentage;
    }
    [Serializable]
    public class TopWinningData
    {
        public string tournament_id;
        public string tournament_name;
        public string tournament_logo;
        public string format_type;
        public int user_rank;
        public int wins;
        public int no_of_gold;
        public int no_of_silver;
        public int no_of_bronze;
        public string start_date;
        public string end_date;
        public int points;
    }
    [Serializable]
    public class RecentMatchData
    {
        public string match_id;
        public string user_id;
        public int? rank;
        public int? points;
        public string fastest_lap;
        public string created_at;
        public string track_name;
        public string track_image;
        public string tournament_name;
        public string game_play_status;
        public string tournament_id;
        public string format_type;
    }

    /// <summary>
    /// Has no [Serializable] attribute and carries only a code and a message.
    /// </summary>
    public class EditPlayerProfileResponse
    {
        public string response_code;
        public string message;
    }
    #endregion
    #region Get Participant Details v2
    [Serializable]
    public class GetParticipantDetailsV2
    {
        public string response_code;
        public GetParticipantData data = new GetParticipantData();
    }
    [Serializable]
    public class GetParticipantData
    { 
        public string match_id;
        public string tournament_name;
        public string tournament_description;
        /// <summary>
        /// Not initialized, so it is null when the payload has no server details.
        /// </summary>
        public ServerDetailsResponse server_details;
        public int? total_price;
        public List<PrizeDescriptionData> prize_description;
        public int? no_of_participants;
        public string start_at;
        public string end_at;
        public string status;
        public string room_code;
        /// <summary>
        /// Nearly every field here is nullable, so null values survive into this class where
        /// MatchData would turn them into 0 or false.
        /// </summary>
        public bool? is_final;
        
        //Track Data
        public string track_name;
        public string description;
        public string location;
        public string difficulty;
        public int? length_meters;
        public string thumbnail_url;
        public int? no_of_laps;
        public string stage_id;
        public int? lap_time_limit;
        public string stage_type;
        public string stage_name;
        public string first_prize;
        
        public TrackSettingsData track_settings;
        public bool? unlimited_attempts;
        public int? attempt_limit;
        public int? number_of_participants;
        public int? countdown_start_at;
        public int? check_in_buffer;
        public string current_time;
        public GetParticipantTournamentRules tournament_rules;
        public List<GetParticipantList> participants;
        /// <summary>
        /// The initializer makes is_favorite 0 when the payload leaves it out. A payload with an
        /// explicit null may still set it to null.
        /// </summary>
        public int? is_favorite = 0;
    }
    [Serializable]
    public class ServerDetailsResponse
    {
        public string server_value;
        public string server_name;
        public string server_mode;
    }
    [Serializable]
    public class PrizeDescriptionData
    {
        public string insert;
        public PrizeDescriptionAttributes attributes;
    }
    [Serializable]
    public class ParticipantPrizesescriptionAttributes
    {
        public string font;
        public string size;
        public bool? bold;
        public bool? underline;
        public bool? strike;
    }
    [Serializable]
    public class TrackSettingsData
    {
        public int? temperature;
        public string weather;
        public string track_type;
    }
    [Serializable]
    public class GetParticipantTournamentRules
    {
        /// <summary>
        /// Values are int?, so a key can be present with a null value, which TryGetValue reports as
        /// found with a null result.
        /// </summary>
        public Dictionary<string, int?> base_points_json;
        public int? fastest_lap_bonus;
        public int? clean_race_bonus;
        public int? pole_position_bonus;
        public string dnf_handling;
        public string dsq_handling;
        public DamagePerHitData damage_per_hit;
        public bool? more_than_hundred_disqualify;
        public List<string> check_in_rules;
    }
    [Serializable]
    public class DamagePerHitData
    {
        public int? soft;
        public int? medium;
        public int? large;
        public int? largest;
        public int? disqualification;
    }
    [Serializable]
    public class GetParticipantList
    {
        public string team_id;
        public string team_name;
        public string team_logo;
        public string player_id;
        public string player_name;
        public string nick_name;
        public string player_display_id;
        public string country_name;
        public string abbreviation;
        public string avatar_url;
        public bool? is_favorite;
        public string ready_status;
        public string otp_code;
        public string game_play_status;
        public SelectedCarData selected_car;
        public SelectedDriverData driver;
    }
    [Serializable]
    public class SelectedCarData
    {
        public string make_id;
        public string make_name;
        public string make_logo_url;
        public string car_id;
        public string car_name;
        public string model_code;
        public KitJsonData kit_json;
        public string bundle_name;
        public string thumbnail;
        public CarKitData car_kit;
        public int? year;
    }
    [Serializable]
    public class KitJsonData
    {
        public string kitType;
    }
    /// <summary>
    /// In this class car_kit holds only a kitType string, not the tyre, spoiler and texture indices
    /// that CarKit holds.
    /// </summary>
    [Serializable]
    public class CarKitData
    {
        public string kitType;
    }
    [Serializable]
    public class SelectedDriverData
    {
        public string driver_id;
        public string driver_type;
        public string driver_name;
        public DriverKitData driver_kit;
        public string preview_image;
        public string bundle_name;
        public string gender;
        public int? age;
        public string country;
    }
    [Serializable]
    public class DriverKitData
    {
        public string hair;
        public string suit;
        public string helmet;
        public string skin_tone;
    }
    #endregion
    #region recentracerstesting
    [Serializable]
    public class RecentRacersListingResponse
    {
        public string response_code;
        public string message;
        /// <summary>
        /// Starts as an empty list, which matches the shape of RecentMatchData in the player
        /// profile.
        /// </summary>
        public List<RecentRacersListingData> data = new List<RecentRacersListingData>();
    }
    [Serializable]
    public class RecentRacersListingData
    {
        public string match_id;
        public string user_id;
        public int? rank;
        public int? points;
        public string fastest_lap;
        public string created_at;
        public string track_name;
        public string track_image;
        public string tournament_name;
        public string tournament_id;
        public string format_type;
    }
    #endregion
    #region Get Tournament Stages
    [Serializable]
    public class TournamentStagesResponse
    {
        public string response_code;
        /// <summary>
        /// No initializer, so data is null until filled.
        /// </summary>
        public List<StageData> data;
    }
    [Serializable]
    public class StageData
    {
        public string stage_id;
        public string stage_name;
        public string stage_type;
        public int stage_order;
        public ParticipantsListTrackData track;
        public int? no_of_laps;
        /// <summary>
        /// A stage has its own track and lap count, and each round carries another track and lap
        /// count, so per-round values can differ from the stage's.
        /// </summary>
        public List<RoundData> rounds;
    }
    [Serializable]
    public class RoundData
    {
        public int round_no;
        public ParticipantsListTrackData track;
        public int no_of_laps;
    }
    [Serializable]
    public class ParticipantsListTrackData
    {
        public string id;
        public string name;
    }
    #endregion
    #region Squad Listing
    [Serializable]
    public class SquadListingTeamAndPlayerResponse
    {
        public string response_code;
        /// <summary>
        /// The team and player lists inside start null, because SquadListingTeamAndPlayerData does
        /// not initialize them.
        /// </summary>
        public SquadListingTeamAndPlayerData data = new SquadListingTeamAndPlayerData();
    }
    [Serializable]
    public class SquadListingTeamAndPlayerData
    {
        public List<SquadListingTeamData> team;
        public List<SquadListingPlayerData> player;
    }
    [Serializable]
    public class SquadListingTeamData
    {
        public string id;
        public string name;
        public string state;
        public string country;
        public string abbreviation;
        public string logo_image;
    }
    [Serializable]
    public class SquadListingPlayerData
    {
        public string id;
        public string name;
        public string avatar_url;
        public string state;
        public string country;
        public string abbreviation;
    }
    #endregion
    #region Get Team Players Squad
    [Serializable]
    public class TeamPlayersSquadResponse
    {
        public string response_code;
        public List<TeamPlayerSquadTeamData> data;
    }
    [Serializable]
    public class TeamPlayerSquadTeamData
    {
        public string team_id;
        public int max_drivers_per_team;
        public int min_drivers_per_team;
        public List<TeamPlayerSquadActivePlayersData> active_players;
        /// <summary>
        /// Its element type has no fields, so nothing from each substitute entry is kept.
        /// </summary>
        public List<TeamPlayerSquadSubsPlayersData> substitute_players;
    }
    [Serializable]
    public class TeamPlayerSquadActivePlayersData
    {
        public string id;
        public string name;
        public string avatar_url;
        public string state;
        public string country;
        public string abbreviation;
        public string role;
    }
    /// <summary>
    /// Empty and without [Serializable].
    /// </summary>
    public class TeamPlayerSquadSubsPlayersData
    {
    }
    #endregion
    #region Fixture Tournament Dropdown List Data
    [Serializable]
    public class FixturesTournamentDropdownResponse
    {
        public string response_code;
        public int total_count;
        public int start_index;
        public int length;
        public int? next_index;
        public List<FixturesTournamentDropdownItem> data;
    }
    [Serializable]
    public class FixturesTournamentDropdownItem
    {
        public string id;
        public string name;
        public string status;
        public string visibility;
        public string mode;
        public string format_type;
        public string region;
        public string timezone;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
        public string created_at;
        public string joining_status;
    }
    #endregion
    #region Match Listing v2
    [Serializable]
    public class GetFixturesListingResponse
    {
        public string response_code;
        /// <summary>
        /// All paging fields here are nullable, unlike the plain ints on
        /// FixturesTournamentDropdownResponse.
        /// </summary>
        public int? start_index;
        public int? limit;
        public int? total_length;
        public int? next_index;
        public string tournament_id;
        public int? countdown_start_at;
        public int? check_in_buffer;
        public string current_time;
        public string tournament_version;
        public List<MatchListingData> data = new List<MatchListingData>();
    }
    [Serializable]
    public class MatchListingData
    {
        public string id;
        public string match_code;
        public string server_id;
        public string tournament_id;
        public string stage_id;
        public bool? is_ready;
        public bool? is_final;
        public string stage_name;
        public MatchTrackData track;
        public string format;
        /// <summary>
        /// Rounds is a string in this class.
        /// </summary>
        public string rounds;
        public string timezone;
        public string stage_mode;
        public string start_at;
        public string end_at;
        public string status;
        public string type;
        public string group_id;
        public string group_name;
        /// <summary>
        /// The structure object and participant list are pre-built, so structure.completed_attempts
        /// reads 0 before data arrives.
        /// </summary>
        public MatchStructureData structure = new MatchStructureData();
        public List<MatchParticipantListingData> match_participants = new List<MatchParticipantListingData>();
    }
    [Serializable]
    public class MatchStructureData
    {
        public string match_id;
        public string user_id;
        public string type;
        public string start_time;
        public string end_time;
        /// <summary>
        /// No_of_attempts is nullable while completed_attempts is a plain int. A display such as
        /// completed of total needs a fallback when the total is null.
        /// </summary>
        public int? no_of_attempts;
        public int completed_attempts;
        public bool unlimited_attempts;
    }
    [Serializable]
    public class MatchTrackData
    {
        public string id;
        public string name;
        public string location;
        public string version;
    }
    [Serializable]
    public class MatchParticipantListingData
    {
        public string team_id;
        public string team_name;
        public string player_id;
        public string player_display_id;
        public string player_name;
        public string player_avatar_url;
        public string role;
        public string ready_status;
        public string game_play_status;
        public string otp_code;
        public string team_state;
        public string team_country;
        public string team_country_abbreviation;
        public string state;
        public string country;
        public string country_abbreviation;
    }
    #endregion
    #region Squad Grouping
    [Serializable]
    public class SquadGroupResponse
    {
        public string response_code;
        public List<SquadGroupData> data;
    }
    [Serializable]
    public class SquadGroupData
    {
        public string group_id;
        public string group_name;
        public List<SquadListingTeamData> team;
        public List<SquadListingPlayerData> player;
    }
    [Serializable]
    public class SquadTeamData
    {
        public string id;
        public string name;
        public string state;
    }
    [Serializable]
    public class SquadPlayerData
    {
        public string id;
        public string name;
        public string state;
    }
    #endregion
    #region Get Leaderboard(Overall Standigns)
    [Serializable]
    public class GetLeaderboardResponse
    {
        public string response_code;
        /// <summary>
        /// Set to null on purpose, unlike the other initialized members. HeaderData has no fields,
        /// so a filled header still carries no values.
        /// </summary>
        public HeaderData header = null;
        public int? total_count;
        public int? start_index;
        public int? length;
        public int? next_index;
        public List<LeaderboardPlayerData> data = new List<LeaderboardPlayerData>();
        /// <summary>
        /// My_rank is pre-built, so its fields can be read even when the payload leaves it out.
        /// </summary>
        public MyRankData my_rank = new MyRankData();
    }
    [Serializable]
    public class HeaderData
    {
    }
    [Serializable]
    public class LeaderboardPlayerData
    {
        public int? rank;
        public string user_id;
        public string driver;
        public string avatar_url;
        public string driving_style;
        public string team_id;
        public string team;
        public string team_logo;
        public string banner_image;
        public string state;
        public int? races;
        public int? wins;
        public int? podiums;
        public string best_lap;
        public int? penalty;
        public int? total_points;
        public string abbreviation;
        /// <summary>
        /// The initializer gives country the value "IND" when the payload has no country key.
        /// MyRankData uses the same default.
        /// </summary>
        public string country = "IND";
    }
    [Serializable]
    public class MyRankData
    {
        public int? rank;
        public string user_id;
        public string driver;
        public string avatar_url;
        public string team_id;
        public string team;
        public string team_logo;
        public string banner_image;
        public string state;
        public int? races;
        public int? wins;
        public string win_rate;
        public int? podiums;
        public string best_lap;
        public int? penalty;
        public int? total_points;
        public string abbreviation;
        public string country = "IND";
    }
    #endregion
    #region Free Play Tournament Content
    [Serializable]
    public class FreePlayResponse
    {
        public string response_code;
        public int total_count;
        public int start_index;
        public int length;
        public int? next_index;
        /// <summary>
        /// No initializer, so free-play data is null until filled. GameListData has the same paging
        /// shape without response_code.
        /// </summary>
        public List<GameItemData> data;
    }
    [Serializable]
    public class GameListData
    {
        public int total_count;
        public int start_index;
        public int length;
        public int? next_index;
        public List<GameItemData> data;
    }
    [Serializable]
    public class GameItemData
    {
        public string id;
        public string game_name;
        public string banner_url;
        public string mode;
        public string logo;
        public string description;
        public string track_id;
        public string track_name;
        public string track_mode;
        public string track_length;
        public int no_of_laps;
        public string game_difficulty_level;
        public bool is_recommended;
        public string best_lap;
        public string best_driver;
        public string driver_name;
        public string free_play_id;
        public string free_play_version;
        /// <summary>
        /// A nullable float duration. The weather field is a plain string.
        /// </summary>
        public float? time_duration;
        public string track_version;
        public string weather;
    }
    [Serializable]
    public class FreePlayResultResponse
    {
        public string response_code;
        public FreePlayResultData data = new FreePlayResultData();
    }
    [Serializable]
    public class FreePlayResultData
    {
        public string id;
        public string game_name;
        public string banner_url;
        public string mode;
        public string logo;
        public string description;
        public string track_name;
        public string track_mode;
        public string track_length;
        public int no_of_laps;
        public string game_difficulty_level;
        public string player_name;
        /// <summary>
        /// Three best times as strings, while previous_best is a nullable float, so comparing them
        /// needs parsing.
        /// </summary>
        public string best_time_1;
        public string best_time_2;
        public string best_time_3;
        public float? previous_best;
        public List<FreePlayLapData> lap_json;
        public string total_time;
        public string acceleration;
        public string top_speed;
        public string best_lap;
        public string average_lap;

        public string free_play_id;
        public float? time_duration;
        public string weather;
        public int? temperature;
    }
    [Serializable]
    public class FreePlayUpdateResultResponse
    {
        public string response_code;
        public FreePlayUpdateResultData data = new FreePlayUpdateResultData();
    }
    [Serializable]
    public class FreePlayUpdateResultData
    {
        public string freeplay_user_data_id;
    }
    #endregion
    #region Tournament View
    [Serializable]
    public class TournamentViewResponse
    {
        public string response_code;
        public TournamentViewData data = new TournamentViewData();
    }
    [Serializable]
    public class TournamentViewData
    {
        public string id;
        public string name;
        public string short_description;
        public string region;
        public string tournament_logo;
        public string banner_image;
        public string visibility;
        public string start_datetime;
        public string end_datetime;
        public string format_type;
        public string mode;
        public string joining_status;
        public List<TournamentViewStageData> stages = new List<TournamentViewStageData>();
    }
    [Serializable]
    public class TournamentViewStageData
    {
        public string stage_id;
        public string stage_name;
        public string stage_type;
        public int? stage_order;
        public TournamentViewTrackData track;
        public int? no_of_laps;
        public List<TournamentViewRoundData> rounds = new List<TournamentViewRoundData>();
    }
    [Serializable]
    public class TournamentViewRoundData
    {
        public int? round_no;
        public TournamentViewTrackData track;
        public int? no_of_laps;
    }
    [Serializable]
    public class TournamentViewTrackData
    {
        public string id;
        public string name;
    }
    [Serializable]
    public class TeamProfileResponse
    {
        public string response_code;
        public TeamProfileData data = new TeamProfileData();
    }
    [Serializable]
    public class TeamProfileData
    {
        /// <summary>
        /// The team, stats, player list and all three lists are pre-built. Their element types
        /// mirror the separate team top players, top winnings and last wins response types but are
        /// distinct classes.
        /// </summary>
        public TeamProfileTeamData team = new TeamProfileTeamData();
        public TeamProfileOverallStats overall_stats = new TeamProfileOverallStats();
        public TeamProfilePlayersData players = new TeamProfilePlayersData();
        public List<TeamProfileTopPlayerData> top_players = new List<TeamProfileTopPlayerData>();
        public List<TeamProfileLastWinData> last_wins = new List<TeamProfileLastWinData>();
        public List<TeamProfileTopWinningData> top_winnings = new List<TeamProfileTopWinningData>();
    }
    [Serializable]
    public class TeamProfileTeamData
    {
        public string id;
        public string owner_id;
        public string name;
        public string tag;
        public string banner_image;
        public string logo_image;
        public string country;
        public string state;
        public string division;
        public int? rating;
        public string country_name;
        public string abbreviation;
        public string state_name;
        public int? rank_position;
    }
    [Serializable]
    public class TeamProfileOverallStats
    {
        public int? total_tournaments;
        public int? total_matches;
        public int? wins;
        public int? podium_gold;
        public int? podium_silver;
        public int? podium_bronze;
        public int? clean_races;
        /// <summary>
        /// Percentage as float?, while OverallStats.clean_race_percentage is an int.
        /// </summary>
        public float? clean_race_percentage;
    }
    [Serializable]
    public class TeamProfilePlayersData
    {
        public int? total_players;
        public List<TeamProfilePlayerListData> list = new List<TeamProfilePlayerListData>();
    }
    [Serializable]
    public class TeamProfilePlayerListData
    {
        public string user_id;
        public string avatar_url;
        public string player_name;
        public string player_display_id;
        public string country;
        public string state;
    }
    [Serializable]
    public class TeamProfileTopPlayerData
    {
        public string player_id;
        public string player_name;
        public string avatar_url;
        public string fastest_lap;
        public string match_id;
        public string stage_id;
        public string stage_name;
        public string tournament_id;
        public string tournament_name;
        public string tournament_logo;
        public string format_type;
    }
    [Serializable]
    public class TeamProfileLastWinData
    {
        public string tournament_id;
        public string tournament_name;
        public string stage_id;
        public string stage_name;
        public string best_lap;
        public int? result_position;
        public bool? is_win;
        public string tournament_logo;
        public string format_type;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
    }
    [Serializable]
    public class TeamProfileTopWinningData
    {
        public string tournament_id;
        public string tournament_name;
        public int? wins;
        public int? no_of_gold;
        public int? no_of_silver;
        public int? no_of_bronze;
        public string tournament_logo;
        public string format_type;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
    }
    #endregion

    #region Get Team members
    [Serializable]
    public class TeamMembersResponse
    {
        public string response_code;
        public int? total_length;
        public int? start_index;
        public int? length;
        public int? next_index;
        /// <summary>
        /// Pre-built list. The paging fields are nullable, like those on
        /// GetFixturesListingResponse.
        /// </summary>
        public List<TeamMemberData> data = new List<TeamMemberData>();
    }
    [Serializable]
    public class TeamMemberData
    {
        public string user_id;
        public string avatar_url;
        public string player_name;
        public string player_display_id;
        public string country;
        public string state;
        public string role;
        public string abbreviation;
    }
    #endregion

    #region Get Team Top Players
    [Serializable]
    public class TeamTopPlayersResponse
    {
        public string response_code;
        public List<TeamTopPlayerData> data = new List<TeamTopPlayerData>();
    }
    [Serializable]
    public class TeamTopPlayerData
    {
        public string player_id;
        public string player_name;
        public string avatar_url;
        public string fastest_lap;
        public string match_id;
        public string stage_id;
        public string stage_name;
        public string tournament_id;
        public string tournament_name;
        public string tournament_logo;
        public string format_type;
    }
    #endregion

    #region Get Team Top Winnings
    [Serializable]
    public class TeamTopWinningsResponse
    {
        public string response_code;
        public List<TeamTopWinningData> data = new List<TeamTopWinningData>();
    }
    [Serializable]
    public class TeamTopWinningData
    {
        public string tournament_id;
        public string tournament_name;
        public int? wins;
        public int? no_of_gold;
        public int? no_of_silver;
        public int? no_of_bronze;
        public string tournament_logo;
        public string format_type;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
    }
    #endregion
    #region Get Team Last Wins
    [Serializable]
    public class TeamLastWinsResponse
    {
        public string response_code;
        /// <summary>
        /// The list is named last_wins, not data, unlike most responses here.
        /// </summary>
        public List<TeamLastWinData> last_wins = new List<TeamLastWinData>();
    }
    [Serializable]
    public class TeamLastWinData
    {
        public string tournament_id;
        public string tournament_name;
        public string stage_id;
        public string stage_name;
        public string best_lap;
        public int? result_position;
        public bool? is_win;
        public string tournament_logo;
        public string format_type;
        public string banner_image;
        public string start_datetime;
        public string end_datetime;
    }
    #endregion
    #region TournamentRoundSummary
    [Serializable]
    public class TournamentRoundSummaryResponse
    {
        public string response_code;
        public TournamentDetailsData data = new TournamentDetailsData();
    }
    [Serializable]
    public class TournamentDetailsData
    {
        public string tournament_id;
        public string tournament_name;
        public string format;
        public string first_prize;
        public string total_prize;
        public string banner_image;
        public string short_description;
        /// <summary>
        /// My_performance and points_breakdown have no initializers and are null when absent. Only
        /// stages starts as an empty list.
        /// </summary>
        public MyPerformance my_performance;
        public PointsBreakdown points_breakdown;
        public List<StageItem> stages = new List<StageItem>();
    }
    [Serializable]
    public class StageItem
    {
        public string stage_id;
        public string stage_name;
        public string stage_type;
        public int stage_order;
        public string track_name;
        public string track_description;
        public int no_of_laps;
        public string fastest_lap;
        /// <summary>
        /// Nesting runs stages, then subjects, then qualifiers, then participants, and every
        /// level's list is pre-built.
        /// </summary>
        public List<SubjectItem> subjects = new List<SubjectItem>();
    }
    [Serializable]
    public class SubjectItem
    {
        public string subject_id;
        public string subject_name;
        public List<QualifierItem> qualifiers = new List<QualifierItem>();
    }
    [Serializable]
    public class QualifierItem
    {
        public string user_id;
        public string player_name;
        public string avatar_url;
        public string nick_name;
        public string player_display_id;
        public CarDetails car_details;
        public string team_id;
        public string team_name;
        public string team_logo;
        public string team_code;
        public string team_tag;
        public int score;
        public StageStats stage_stats;
        public bool is_qualifier;
        public int rank;
        public List<ParticipantItem> participants = new List<ParticipantItem>();
    }
    [Serializable]
    public class ParticipantItem
    {
        public string user_id;
        public string player_name;
        public string avatar_url;
        public string nick_name;
        public string player_display_id;
        public CarDetails car_details;
        public int points;
        public string fastest_lap;
    }
    [Serializable]
    public class CarDetails
    {
        public string id;
        public string name;
        public string thumbnail;
        public string model_code;
        public int year;
        public PrefabUrl prefab_url;
    }
    [Serializable]
    public class StageStats
    {
        public int wins;
        public int total_matches;
        public string fastest_lap;
    }
    [Serializable]
    public class PrefabUrl
    {
        public string ios;
        public string mac;
        public string android;
        public string windows;
    }
    [Serializable]
    public class MyPerformance
    {
        /// <summary>
        /// Nullable here, while MyPerformanceData.my_position is a plain int.
        /// </summary>
        public int? my_position;
        public int total_players;
        public string best_lap_time;
        public int completed_laps;
    }
    [Serializable]
    public class PointsBreakdown
    {
        public int finish_points;
        public int fastest_lap_points;
        public int clean_race_points;
        public int penalty_points;
        public int overall_points;
    }
    #endregion
    #region Post Match Group Result
    [Serializable]
    public class PostMatchknockoutAndGroupResultResponse
    {
        public string response_code;
        public PostMatchknockoutAndGroupResultData data = new PostMatchknockoutAndGroupResultData();
    }
    [Serializable]
    public class PostMatchknockoutAndGroupResultData
    {
        public string match_id;
        public string mode;
        public string tournament_name;
        public int registerPlayerCount;
        public string skill;
        public int laps;
        public string track_id;
        public string track_name;
        public string fastest_lap;
        public string fastest_lap_user_id;
        public int disqualification_damage;
        public MyPerformanceData my_performance;
        /// <summary>
        /// Holds both team and solo results. Each list starts empty, so code can check counts to
        /// see which one the payload filled.
        /// </summary>
        public List<TeamResultData> teams = new List<TeamResultData>();
        public List<PlayerResultData> solo = new List<PlayerResultData>();
    }
    [Serializable]
    public class TeamResultData
    {
        public string team_id;
        public string team_name;
        /// <summary>
        /// Nullable, so a team with no score yet stays null.
        /// </summary>
        public int? team_score;
        public string logo_image;
        public List<PlayerResultData> participants = new List<PlayerResultData>();
    }
    [Serializable]
    public class PlayerResultData
    {
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string country;
        public string state;
        public string avatar_url;
        public string status;
        public string ready_status;
        public string total_time;
        /// <summary>
        /// A string here, but a float? in SoloResult and WindowsSoloResult.
        /// </summary>
        public string distance;
        public PositionData position;
        public PointsData points;
        public PointsMetaData points_meta_data;
        public List<LapTimeData> lap_times = new List<LapTimeData>();
        /// <summary>
        /// The per-player nested objects are null when absent, except lap_times, which starts as an
        /// empty list.
        /// </summary>
        public MatchCarDetails car_details;
    }
    [Serializable]
    public class PositionData
    {
        public int? position;
        public string finish_time;
        public string best_lap;
    }
    [Serializable]
    public class LapTimeData
    {
        public int lap;
        public string time;
    }
    [Serializable]
    public class PointsData
    {
        public int position_points;
        public int best_lap_bonus;
        public int clean_race_bonus;
        public int total_points;
    }
    [Serializable]
    public class PointsMetaData
    {
        public int? clean_race;
        public int? points;
        public int? penalty_percentage;
        public int? penalty_points;
        public int? total_points;
        public int? fastest_lap;
        public int? damage_percentage;
    }
    [Serializable]
    public class MatchCarDetails
    {
        public string name;
        public string thumbnail;
        public string model_code;
        public int year;
    }
    [Serializable]
    public class MyPerformanceData
    {
        public int my_position;
        public int total_players;
        public string best_lap_time;
        public int points;
        public int completed_laps;
        public int no_of_laps;
    }
    #endregion
    #region AttempsInfo
    [Serializable]
    public class AttemptsInfoResponse
    {
        public string response_code;
        public AttemptsInfoData data = new AttemptsInfoData();
    }
    [Serializable]
    public class AttemptsInfoData
    {
        public string type;
        public string start_time;
        public string end_time;
        public int no_of_attempts;
        public int completed_attempts;
        /// <summary>
        /// Same attempt fields as MatchStructureData, except that no_of_attempts is a plain int
        /// here.
        /// </summary>
        public bool unlimited_attempts;
    }
    #endregion
    #region Get Time Trial
    #region TournamentList
    [Serializable]
    public class WindowsMatchDetailsResponseForTournamentList
    {
        public string response_code;
        public WindowsMatchDetailsData data = new WindowsMatchDetailsData();
    }
    [Serializable]
    public class WindowsMatchDetailsData
    {
        public List<WindowsUserDetails> user_details = new List<WindowsUserDetails>();
        public List<WindowsRoundDetails> round_details = new List<WindowsRoundDetails>();
    }
    [Serializable]
    public class WindowsUserDetails
    {
        public string user_id;
        public string avatar_url;
        public string player_name;
        public int? position;
        public int? points;
        public string lap;
        public string total_lap;
    }
    [Serializable]
    public class WindowsRoundDetails
    {
        public string id;
        /// <summary>
        /// Rounds is a string and is_played is an int flag.
        /// </summary>
        public string rounds;
        public int is_played;
        public WindowsTrackDetails track;
    }
    [Serializable]
    public class WindowsTrackDetails
    {
        public string id;
        public string name;
        public string thumbnail_url;
    }
    #endregion Tournamentlist
    #region Fixturelist
    [Serializable]
    public class WindowsMatchDetailsResponseForFixtureList
    {
        public string response_code;
        public WindowsMatchDetailsDataForFixture data = new WindowsMatchDetailsDataForFixture();
    }
    /// <summary>
    /// Has no [Serializable] attribute. Its fields match the attempt fields of MatchStructureData.
    /// </summary>
    public class WindowsMatchDetailsDataForFixture
    {
        public string type;
        public string start_time;
        public string end_time;
        public int? no_of_attempts;
        public int completed_attempts;
        public bool unlimited_attempts;
    }
    #endregion
    #endregion
    #region Update Team Or Player
    [Serializable]
    public class StateListingResponse
    {
        public string response_code;
        public List<StateListingData> data = new List<StateListingData>();
    }
    [Serializable]
    public class StateListingData
    {
        public string id;
        public string state_name;
        public string country_id;
    }
    [Serializable]
    public class CountryListingResponse
    {
        public string response_code;
        public List<CountryListingData> data = new List<CountryListingData>();
    }
    [Serializable]
    public class CountryListingData
    {
        public string id;
        public string name;
        /// <summary>
        /// An int flag, not a bool.
        /// </summary>
        public int is_active;
    }
    #endregion
    #region Post Match Result Time Trial
    [Serializable]
    public class PostMatchResultTimeTrialResponse
    {
        public string response_code;
        public PostMatchResultTimeTrialData data = new PostMatchResultTimeTrialData();
    }
    [Serializable]
    public class PostMatchResultTimeTrialData
    {
        public string match_id;
        public string mode;
        public string skill;
        public int laps;
        /// <summary>
        /// No initializer, so track is null when absent.
        /// </summary>
        public TrackInfo track;

        public int no_of_attempts;
        public bool unlimited_attempts;

        public string fastest_lap;
        public string fastest_lap_user_id;
        public int disqualification_damage;

        public List<TeamResult> teams = new List<TeamResult>();
        public List<SoloResult> solo = new List<SoloResult>();
    }
    [Serializable]
    public class TrackInfo
    {
        public string track_id;
        public string name;
    }
    /// <summary>
    /// Empty and without [Serializable], so team entries in a time-trial result keep no data.
    /// </summary>
    public class TeamResult
    {
    }
    [Serializable]
    public class SoloResult
    {
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string country;
        public string state;
        public string avatar_url;
        public string status;
        public string ready_status;
        public string total_time;
        /// <summary>
        /// A nullable float, while PlayerResultData.distance is a string.
        /// </summary>
        public float? distance;

        public TimeTrialPostMatchPositionData position;
        public TimeTrialPostMatchPointsData points;
        public TimeTrialPostMatchPointsMetaData points_meta_data;
        public List<TimeTrialPostMatchLapTimeData> lap_times = new List<TimeTrialPostMatchLapTimeData>();

        // List for attempts
        public List<AttemptData> attempt = new List<AttemptData>();
        public List<TimeTrialPostMatchPointsLapDetailData> lap_details = new List<TimeTrialPostMatchPointsLapDetailData>();
    }
    [Serializable]
    public class TimeTrialPostMatchPositionData
    {
        public int? position;
        public string finish_time;
        public string best_lap;
    }
    [Serializable]
    public class TimeTrialPostMatchLapTimeData
    {
        public int lap;
        public string time;
    }
    [Serializable]
    public class TimeTrialPostMatchPointsData
    {
        public int position_points;
        public int best_lap_bonus;
        public int clean_race_bonus;
        public int total_points;
    }
    [Serializable]
    public class TimeTrialPostMatchPointsMetaData
    {
        public int clean_race;
        public int points;
        public int penalty_percentage;
        public int penalty_points;
        public int total_points;
        /// <summary>
        /// A string here, while PointsMetaData uses int? for fastest_lap.
        /// </summary>
        public string fastest_lap;
        public float? damage_percentage;
    }
    [Serializable]
    public class AttemptData
    {
        public string status;
        public string attempted_at;
        public int count;
        public string completed_at;
    }
    [Serializable]
    public class TimeTrialPostMatchPointsLapDetailData
    {
        public int lap_number;
        /// <summary>
        /// Time_ms is a string here, while LiveMatchRoundPlayersLapDetailsDataList holds a float
        /// with the same name.
        /// </summary>
        public string time_ms;
        /// <summary>
        /// PascalCase Status, unlike the snake_case fields around it.
        /// </summary>
        public string Status;
        public int checkpoints_passed;
        public int attempt;
    }
    #endregion
    #region Windows Match Result
    [Serializable]
    public class WindowsMatchResultResponse
    {
        public string response_code;
        public WindowsMatchResultData data = new WindowsMatchResultData();
    }
    [Serializable]
    public class WindowsMatchResultData
    {
        public string match_id;
        public string mode;
        public string skill;
        public int laps;
        public string track_id;
        public string track_name;
        public string fastest_lap;
        public string fastest_lap_user_id;
        public int disqualification_damage;
        public List<WindowsTeamResult> teams = new List<WindowsTeamResult>();
        public List<WindowsSoloResult> solo = new List<WindowsSoloResult>();
    }
    [Serializable]
    public class WindowsSoloResult
    {
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string country;
        public string state;
        public string avatar_url;
        public string status;
        public string ready_status;
        public string total_time;
        public float? distance;
        public WindowsPositionData position;
        public WindowsPointsData points;
        public WindowsPointsMetaData points_meta_data;
        /// <summary>
        /// A plain bool that reads false when absent.
        /// </summary>
        public bool is_disqualified;
        public List<WindowsLapTimeData> lap_times = new List<WindowsLapTimeData>();
    }
    [Serializable]
    public class WindowsPositionData
    {
        public int? position;
        public string finish_time;
        public string best_lap;
    }
    [Serializable]
    public class WindowsLapTimeData
    {
        public int lap;
        public string time;
    }
    [Serializable]
    public class WindowsPointsData
    {
        public int position_points;
        public int best_lap_bonus;
        public int clean_race_bonus;
        public int total_points;
    }
    [Serializable]
    public class WindowsPointsMetaData
    {
        public int clean_race;
        public int points;
        public int penalty_percentage;
        public int penalty_points;
        public int total_points;
        public string fastest_lap;
        public float? damage_percentage;
    }
    /// <summary>
    /// Empty, so team results in this response carry no fields.
    /// </summary>
    [Serializable]
    public class WindowsTeamResult
    {
    }
    #endregion
    #region Deeplink Data
    [Serializable]
    public class GameDetailsResponse
    {
        public string response_code;
        public GameDetailsData data = new GameDetailsData();
    }
    [Serializable]
    public class GameDetailsData
    {
        public GameInfo game;
        public List<DriverWrapper> drivers;
        public List<CarWrapper> cars;
    }
    [Serializable]
    public class GameInfo
    {
        public string id;
        public string game_name;
        public string banner_url;
        public string mode;
        public string logo;
        public string description;
        public string track_id;
        public string track_name;
        public string track_mode;
        public string track_length;
        public int no_of_laps;
        public string game_difficulty_level;
        public bool is_recommended;
        public string best_lap;
        public string best_driver;
        public string driver_name;
        public string thumbnail_url;
        public string free_play_id;
        public float? time_duration;
        public string track_version;
        public string weather;
        public int? temperature;
    }
    [Serializable]
    public class DriverWrapper
    {
        public string driver_id;
        public string driver_type;
        /// <summary>
        /// Driver_kit is a plain string here, while other driver classes hold kit objects.
        /// </summary>
        public string driver_kit;
        public string preview_image;
        public DriverInfo driver;
    }
    [Serializable]
    public class DriverInfo
    {
        public string name;
        public string gender;
        public string description;
        public DriverStats driver_stats;
        public List<DriverTrait> driver_traits;
        public DriverKits kit;
        public string bundle_name;
        public string preview_image;
    }
    [Serializable]
    public class DriverStats
    {
        public int speed;
        public int focus;
        public int handling;
        public int overtaking;
        public int consistency;
        public int age;
        public string country;
    }
    [Serializable]
    public class DriverTrait
    {
        public string traits;
        public string icon;
    }
    [Serializable]
    public class DriverKits
    {
        public string suit;
        public string helmet;
    }
    [Serializable]
    public class CarWrapper
    {
        public string make_id;
        public string car_id;
        public CarInfo car;
    }
    [Serializable]
    public class CarInfo
    {
        public string name;
        public string description;
        public string title;
        public string model_code;
        /// <summary>
        /// Uses the PrefabUrl type from the round summary region, not PrefabUrlData.
        /// </summary>
        public PrefabUrl prefab_url;
        public CarStats car_stats;
        public CarKitJson kit_json;
        public string thumbnail;
        public string bundle_name;
    }
    [Serializable]
    public class CarStats
    {
        public int top_speed;
        public int acceleration;
        public int handling;
        public int braking;
        public int downforce;
    }
    #endregion
    #region RecentPlayerTournaments
    [Serializable]
    public class VerifyOTPResponse
    {
        public string response_code;
        /// <summary>
        /// Starts as an empty LoginData. It shares OrgData and TeamData with PlayerRegistrationData
        /// but has no access_token field.
        /// </summary>
        public LoginData data = new LoginData();
    }
    [Serializable]
    public class LoginData
    {
        public string user_id;
        public string role;
        public string email;
        public string phone;
        public string car_url;
        public string driver_url;
        public OrgData org_data;
        public TeamData team_data;
        public string player_name;
        public string avatar_url;
        public string driving_style;
        public string player_display_id;
        public string state;
        public string country;
        public string access_key;
        public string refresh_token;
        public int expires_in;
    }
    [Serializable]
    public class RecentPlayerTournamentResponse
    {
        public string response_code;
        public string message;
        /// <summary>
        /// No initializer, so data is null until filled.
        /// </summary>
        public List<RecentPlayerTournamentData> data;
    }
    [Serializable]
    public class RecentPlayerTournamentData
    {
        public string tournament_id;
        public string tournament_name;
        public string tournament_logo;
        public string format_type;
        public string start_date;
        public string end_date;
        public int user_rank;
        public int wins;
        public int no_of_gold;
        public int no_of_silver;
        public int no_of_bronze;
        public int points;
    }
    #endregion
    #region Recent Winner Listing
    [Serializable]
    public class RecentWinnerListingResponse
    {
        public string response_code;
        public List<WinnerData> data;
    }
    [Serializable]
    public class WinnerData
    {
        public string id;
        public string tournament_id;
        public string tournament_name;
        /// <summary>
        /// No initializer; each entry is one user of a possibly shared win.
        /// </summary>
        public List<RecenetWinnerUserData> user_data;
        public string team_id;
        public bool is_team;
        public string team_name;
        public string team_banner_image;
        public string title;
        public string prize;
        public string description;
    }
    [Serializable]
    public class RecenetWinnerUserData
    {
        public string user_id;
        public string player_name;
        public string player_country;
        public string player_state;
        public string avatar_url;
    }
    #endregion
    #region Live Match Round Wise
    [Serializable]
    public class GetLiveMatchRoundWiseDetails
    {
        public string response_code;
        /// <summary>
        /// Not initialized, unlike most wrappers here, so GameData's round-wise field starts with
        /// data null.
        /// </summary>
        public GetLiveMatchRoundWiseData data;
    }

    [Serializable]
    public class GetLiveMatchRoundWiseData
    {
        public string stage_id;
        public string stage_type;
        /// <summary>
        /// Nesting runs rounds, then matches, then players, then lap_details, and each level's list
        /// is pre-built.
        /// </summary>
        public List<LiveMatchRoundCountList> rounds = new List<LiveMatchRoundCountList>();
    }
    [Serializable]
    public class LiveMatchRoundCountList
    {
        public int? round;
        public List<LiveMatchRoundMatchesDataList> matches = new List<LiveMatchRoundMatchesDataList>();
    }
    [Serializable]
    public class LiveMatchRoundMatchesDataList
    {
        public string match_id;
        public string subject_id;
        public string subject_name;
        public string status;
        public List<LiveMatchRoundPlayersDataList> players = new List<LiveMatchRoundPlayersDataList>();
    }
    [Serializable]
    public class LiveMatchRoundPlayersDataList
    {

        public string user_id;
        public string player_name;
        public string player_display_id;
        public string avatar_url;
        public string team_id;
        public string team_name;
        /// <summary>
        /// Points is a plain int while the other numbers are nullable, so a missing points value
        /// reads 0.
        /// </summary>
        public int points;
        public int? rank;
        /// <summary>
        /// Nullable int, while the stage-wise class below stores total_time as long?.
        /// </summary>
        public int? total_time;
        public string fastest_lap;
        public int? damage_percentage;
        public int? checkpoints_passed;
        public int? total_rounds;
        public int? completed_rounds;
        public int? total_attempts;
        public int? completed_attempts;
        public int? completed_matches;
        public int? total_matches;
        public int? penalties;
        public LiveMatchSummaryRoundWiseMetaData meta;
        public List<LiveMatchRoundPlayersLapDetailsDataList> lap_details = new List<LiveMatchRoundPlayersLapDetailsDataList>();

    }
    [Serializable]
    public class LiveMatchSummaryRoundWiseMetaData
    {
        public int? clean_race;
        public int? points;
        public int? penalty_percentage;
        public int? penalty_points;
        public int? total_points;
        public string fastest_lap;
        public int? damage_percentage;
    }
    [Serializable]
    public class LiveMatchRoundPlayersLapDetailsDataList
    {
        public int? lap_number;
        /// <summary>
        /// A plain float here.
        /// </summary>
        public float time_ms;
        public string Status;
        public int? checkpoints_passed;
    }
    #endregion
    #region Live Match Stage Wise
    [Serializable]
    public class GetLiveMatchStageWiseDetails
    {
        public string response_code;
        /// <summary>
        /// Not initialized, so GameData's stage-wise field starts with data null.
        /// </summary>
        public GetLiveMatchStageWiseData data;
    }
    [Serializable]
    public class GetLiveMatchStageWiseData
    {
        public string stage_id;
        public string stage_name;
        public string stage_type;
        public List<LiveMatchStageWiseGroupDataList> groups = new List<LiveMatchStageWiseGroupDataList>();
    }
    [Serializable]

    public class LiveMatchStageWiseGroupDataList
    {
        public string subject_id;
        public string subject_type;
        public string subject_name;
        public List<LiveMatchStageWiseGroupPlayersDataList> players = new List<LiveMatchStageWiseGroupPlayersDataList>();
    }
    [Serializable]
    public class LiveMatchStageWiseGroupPlayersDataList
    {
        public string user_id;
        public string player_name;
        public string player_display_id;
        public string avatar_url;
        public string team_id;
        public string team_name;
        public string team_logo;
        public int? matches;
        public int? total_points;
        /// <summary>
        /// A nullable float here, while lap times in many other classes are strings.
        /// </summary>
        public float? best_lap_time;
        public long? total_time;
        public int? rank;
        public int? total_rounds;
        public int? completed_rounds;
        public int? total_attempts;
        public int? completed_attempts;
        public int? completed_matches;
        public int? total_matches;
    }
    #endregion
    #region Get Organizer Listing
    [Serializable]
    public class GetUserOrganizerListingDetails
    {
        public string response_code;
        /// <summary>
        /// An array, not a List, so it has Length rather than Count and cannot grow. It starts
        /// null.
        /// </summary>
        public OrganizerListingData[] data;
    }
    [Serializable]
    public class OrganizerListingData
    {
        public string id;
        public string name;
        public string role;
        public string logo;
        public string status;
    }
    #endregion
    /// <summary>
    /// Starts true and is set back to true by ClearPreGameplayData. ResetUserSession does not touch
    /// it.
    /// </summary>
    public bool isLocalAdsEnabled = true;
    /// <summary>
    /// Holds sprite references. ClearPreGameplayData replaces the list without destroying the
    /// sprites in it.
    /// </summary>
    public List<Sprite> PreloadedAds = new List<Sprite>();
    /// <summary>
    /// A plain string list. ClearPreGameplayData replaces it with a new empty one.
    /// </summary>
    public List<string> AdUrls = new List<string>();
    /// <summary>
    /// Starts false. ClearPreGameplayData sets it back to false, while ResetUserSession leaves it
    /// as it is.
    /// </summary>
    public bool CanShowDeletePopup = false;
}
