using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace IxveToPlayer
{
    /// <summary>
    /// MainMenuScene's Inspector values: the prefab each list and card field instantiates (holding the
    /// components, and the children by index or name, that the code reads from its instances) and the lists the
    /// screens read. Children specs follow <see cref="Kit.Tree"/>.
    /// </summary>
    internal static class MainMenuRows
    {
        static readonly Type B = typeof(Button), I = typeof(Image), G = typeof(CanvasGroup);

        /// <summary>
        /// Cards builds a row that carries script components. Row builds children from a tree spec
        /// plus the row's own components. Plain builds a bare row.
        /// </summary>
        static GameObject Cards(string name, params Type[] components) => Prefabs.Row(name, components);
        static GameObject Row(string name, string tree, params Type[] own) => Kit.Row(name, tree, own);
        static GameObject Plain(string name) => Prefabs.Row(name);

        /// <summary>A car or driver tile: selected mark, thumbnail, name and a year/age value.</summary>
        const string Tile = "Selected, Thumb:I(Loader), Name:T, Year(Value:T)";
        /// <summary>A loading tip: number, icon and title/description.</summary>
        const string Tip = "Count(Bg:I, Number:T), Icon(Logo:I(Frame(Image:I))), Body(Header(Title:T), Description:T)";

        /// <summary>
        /// The all delegate returns every component of the given type in the scene. Each prefab
        /// here is built once and handed to its field, so a screen's rows are clones of that single
        /// object.
        /// </summary>
        public static void Configure(Func<Type, Component[]> all)
        {
            // Only the first component of a type is configured. An empty result throws
            // IndexOutOfRangeException and stops the rest of the method, so every type read
            // through F must exist in the scene.
            T F<T>() where T : Component => (T)all(typeof(T))[0];
            // Each is used where the scene may hold several instances of a screen; each of them
            // gets every field.
            void Each<T>(Action<T> configure) where T : Component { foreach (var c in all(typeof(T))) configure((T)c); }

            var carTips = F<CarAssetDownloadAndLoadingUIScript>();
            // The car and download loading screens share the Tip layout, while the driver screen
            // uses its own (Mask around Frame around Logo). Each screen still gets its own prefab
            // object.
            carTips.tipPrefab = Row("CarAssetDownloadAndLoadingUIScript.tipPrefab", Tip, G);
            // A pager dot is an Image with one child, Active, as are the other dot prefabs below.
            carTips.dotPrefab = Row("CarAssetDownloadAndLoadingUIScript.dotPrefab", "Active", I);
            var driverTips = F<DriverAssetDownloadAndLoadingUIScript>();
            driverTips.tipPrefab = Row("DriverAssetDownloadAndLoadingUIScript.tipPrefab", "Count(Bg:I, Number:T), Icon(Mask(Frame(Logo:I))), Body(Header(Title:T), Description:T)", G);
            driverTips.dotPrefab = Row("DriverAssetDownloadAndLoadingUIScript.dotPrefab", "Active", I);
            var downloadTips = F<DownloadAssetsLoadingScreenController>();
            downloadTips.tipPrefab = Row("DownloadAssetsLoadingScreenController.tipPrefab", Tip, G);
            downloadTips.dotPrefab = Row("DownloadAssetsLoadingScreenController.dotPrefab", "Active", I);

            // The showroom and driver list go through public methods so the other scenes named in
            // their summaries can build the same rows.
            ConfigureCarShowroom(F<CarShowroomUIScript>());
            ConfigureDriverList(F<DriverListUIScript>());

            var dashboard = F<DashBoardUIScript>();
            dashboard.premiumSeasonListPrefab = Row("DashBoardUIScript.premiumSeasonListPrefab", "Frame(Banner:I)", B, G);
            dashboard.dotPrefabForPremiumSeasonList = Row("DashBoardUIScript.dotPrefabForPremiumSeasonList", "Active", I);
            // The field is typed RectTransform, so the row's transform is cast. The cast throws if
            // the row was built with a plain Transform. The empty spec leaves the dot without
            // children.
            dashboard.dotPrefabForPremiumSeasonContent = (RectTransform)Row("DashBoardUIScript.dotPrefabForPremiumSeasonContent", "", I).transform;
            dashboard.adsLandscapeBannerListPrefab = Row("DashBoardUIScript.adsLandscapeBannerListPrefab", "Frame(Logo:I(Border))", B);
            dashboard.dotPrefabForLandscapeAds = Row("DashBoardUIScript.dotPrefabForLandscapeAds", "Active", I);
            dashboard.collegeTournament1BannerPrefab = Cards("DashBoardUIScript.collegeTournament1BannerPrefab", typeof(CollegeTournamentBannerCardUI));
            dashboard.adsBannerListPrefab = Row("DashBoardUIScript.adsBannerListPrefab", "Frame(Logo:I(Border))", B);
            dashboard.dotPrefabForAds = Row("DashBoardUIScript.dotPrefabForAds", "Active", I);
            dashboard.collegePartnersListPrefab = Row("DashBoardUIScript.collegePartnersListPrefab", "Frame(Logo:I(Border))", B);
            dashboard.newTournamentListPrefab = Cards("DashBoardUIScript.newTournamentListPrefab", typeof(DashboardTournamentCardUI));
            dashboard.updateTournamentListPrefab = Cards("DashBoardUIScript.updateTournamentListPrefab", typeof(UpcomingTournamentCardUI));
            dashboard.recentTournamentWinnerListPrefab = Cards("DashBoardUIScript.recentTournamentWinnerListPrefab", typeof(RecentTourWinnerCardUI));
            dashboard.newsAndUpdateListPrefab = Row("DashBoardUIScript.newsAndUpdateListPrefab",
                "Thumb(Icon:I(Border)), Texts(Title:T, SubTitle:T), Time(Icon:I, Lag:T), RowType:I(Label:T), Arrow, Unread", B);

            F<DashboardCheckInPopupUIScript>().checkInFlowMatchListPrefab = Cards("DashboardCheckInPopupUIScript.checkInFlowMatchListPrefab", typeof(CheckInFlowMatchListItemUI));
            F<DashboardTournamentRegistrationPopupUIScript>().registerFlowTournamentListPrefab = Cards("DashboardTournamentRegistrationPopupUIScript.registerFlowTournamentListPrefab", typeof(RegisterFlowTournamentListItemUI));
            F<DefaultCarSelectionScript>().carPrefab = Row("DefaultCarSelectionScript.carPrefab", Tile, B);
            F<DefaultDriverSelectionScript>().driverPrefab = Row("DefaultDriverSelectionScript.driverPrefab", Tile, B);

            // These four are built before Each, outside the lambda, so every
            // FixturesListingController shares one set. Building them inside the lambda would make
            // a new set per controller.
            var participantCell = Row("FixturesListingController.participantCellPrefab", "Layout(Profile(Mask(PlayerAvatarImage:I)), Name:T, Position:T)", B);
            var fixtureCell = Cards("FixturesListingController.fixtureCellPrefab", typeof(FixtureCellUI));
            var fixtureLoading = Plain("FixturesListingController.loadingPrefab");
            var confirmCell = Cards("FixturesListingController.confirmPlayerCellPrefab", typeof(SquadPlayersListingUI));
            Each<FixturesListingController>(fixtures =>
            {
                fixtures.participantCellPrefab = participantCell;
                fixtures.fixtureCellPrefab = fixtureCell;
                fixtures.loadingPrefab = fixtureLoading;
                fixtures.confirmPlayerCellPrefab = confirmCell;
            });

            var freePlay = F<FreePlayController>();
            // Kit.Set takes the field by its name as a string. Renaming the field on
            // FreePlayController has to be matched in this string, as with every other Kit.Set
            // call.
            Kit.Set(freePlay, "cardPrefab", Cards("FreePlayController.cardPrefab", typeof(FreePlayCardUI)));
            Kit.Set(freePlay, "loadingPrefab", Plain("FreePlayController.loadingPrefab"));
            var freePlayResult = F<FreePlayResultScreenController>();
            Kit.Set(freePlayResult, "lapRowPrefab", Cards("FreePlayResultScreenController.lapRowPrefab", typeof(LapRowItemUI)));
            // This builds children on the scene object itself, not on a prefab. The result screen
            // needs a ResultScrollView with a Viewport and a Content under it.
            Kit.Tree(freePlayResult.transform, "ResultScrollView(Viewport(Content))");

            var leaderboard = F<LeaderboardUIScript>();
            leaderboard.leaderboardPrefab = Prefabs.Row("LeaderboardUIScript.leaderboardPrefab", new[] { typeof(LeaderboardCardUI) }, new[] { B });
            // GetComponent returns null if the row lacks LeaderboardCardUI, and then
            // card.playerButton throws. The click is wired once, on the prefab, before any row is
            // cloned from it.
            var card = leaderboard.leaderboardPrefab.GetComponent<LeaderboardCardUI>();
            InspectorClick.Wire(card.playerButton, card, nameof(LeaderboardCardUI.OnClickPlayerCard));
            leaderboard.loadingPrefab = Plain("LeaderboardUIScript.loadingPrefab");

            Kit.Set(F<NewsAndUpdateScreenController>(), "newsItemPrefab", Row("NewsAndUpdateScreenController.newsItemPrefab", "Thumb:I, Title:T, Body:T, Time:T", B));
            var notificationCard = Cards("NotificationListingScreenController.notificationItemPrefab", typeof(NotificationItemUI), typeof(LayoutElement));
            // Notification rows ask any layout group for a height of 200.
            notificationCard.GetComponent<LayoutElement>().preferredHeight = 200f;
            Kit.Set(F<NotificationListingScreenController>(), "notificationItemPrefab", notificationCard);

            var attempt = Cards("PostMatchInfoPopupUI.attemptsItemPrefab", typeof(AttemptItemUI));
            // The attempt row's own lap prefab is set before the row is handed to the popup, so
            // every attempt clone already points at it.
            attempt.GetComponent<AttemptItemUI>().lapItemPrefab = Cards("AttemptItemUI.lapItemPrefab", typeof(LapItemUI));
            F<PostMatchInfoPopupUI>().attemptsItemPrefab = attempt;
            Kit.Set(F<PostMatchLapDetailsPopupUI>(), "lapPrefab", Cards("PostMatchLapDetailsPopupUI.lapPrefab", typeof(PostMatchLapDetailsPrefab)));
            F<PostMatchSheetUI>().rowPrefab = Cards("PostMatchSheetUI.rowPrefab", typeof(PostMatchPlayerItemUI));

            var profile = F<ProfileScreenController>();
            profile.carListPrefab = Row("ProfileScreenController.carListPrefab", "Selected, Bg, Thumb:I, Name:T, Year(Value:T)", B);
            profile.driverListPrefab = Row("ProfileScreenController.driverListPrefab", "Selected, Bg, Thumb:I, Name:T, Age(Value:T)", B);
            profile.topRaceResultPrefab = Cards("ProfileScreenController.topRaceResultPrefab", typeof(TopRaceResultItem));
            profile.recentRaceHistoryPrefab = Cards("ProfileScreenController.recentRaceHistoryPrefab", typeof(RecentRaceHistoryItem));

            F<RecentRacersListingUIScript>().recentRacerListPrefab = Row("RecentRacersListingUIScript.recentRacerListPrefab",
                "Bg, Rank:T, Avatar:I, Logo(Mask(Image:I)), Info(Title:T, Date(Icon:I, Text:T), Stats(Rank(Label:T, Value:T), Sep1, Points(Label:T, Value:T), Sep2, FastestLap(Label:T, Value:T)))", B);
            var winners = F<RecentWinnersUIScripts>();
            winners.recentWinnerCardForPlayerPrefab = Cards("RecentWinnersUIScripts.recentWinnerCardForPlayerPrefab", typeof(RecentWinnerItemUI));
            winners.recentWinnerCardForTeamPrefab = Cards("RecentWinnersUIScripts.recentWinnerCardForTeamPrefab", typeof(RecentWinnerItemUI));
            winners.recentWinnerGroupPrefab = Cards("RecentWinnersUIScripts.recentWinnerGroupPrefab", typeof(RecentTeamGroupUI));

            // The bonus-point and tie-break rows take no own components, so they get no Button.
            // Both are built once and shared by every detail screen.
            var bonusPoint = Row("SingleTournamentDetailScreenUIScript.bonusPointPrefab", "Key(Number:T), Value:T, Flag:T, KeyValue:T");
            var tieBreak = Row("SingleTournamentDetailScreenUIScript.tieBreakPrefab", "Key(Number:T), Value:T");
            Each<SingleTournamentDetailScreenUIScript>(detail =>
            {
                detail.bonusPointPrefab = bonusPoint;
                detail.tieBreakPrefab = tieBreak;
                // Each detail screen gets three selected and three unselected region images, taken
                // in order, so position in the array is the region's index.
                detail.selectedRegionImages = Kit.Children(detail.transform, "SelectedRegion", 3).ToArray();
                detail.unSelectedRegionImages = Kit.Children(detail.transform, "UnselectedRegion", 3).ToArray();
            });

            F<SwitchOrganizerPopupUI>().organizerPrefab = Row("SwitchOrganizerPopupUI.organizerPrefab",
                "Layout(Profile(Mask(PlayerAvatarImage:I)), PlayerName:T, Location:T, Checkmark)", B);
            // The Team Last Wins screen and the Team Profile screen both use this layout, so an
            // edit here changes both rows.
            const string lastWins = "BG(Banner:I, TournamentName:T, WinImg, DateTimeText:T, Stage(Value:T), BestLap(Value:T), Position(Value:T))";
            F<TeamLastWinsUIScript>().lastWinsPrefab = Row("TeamLastWinsUIScript.lastWinsPrefab", lastWins, B);
            var teamPlayers = F<TeamPlayerInfoUIScript>();
            teamPlayers.teamPlayersPrefab = Row("TeamPlayerInfoUIScript.teamPlayersPrefab",
                "Profile(Mask(PlayerAvatarImage:I)), Details(PlayerName:T, Role:T, LocationParent(Location:T))", B);
            teamPlayers.loadingPrefab = Plain("TeamPlayerInfoUIScript.loadingPrefab");
            var team = F<TeamProfileUIScript>();
            team.playerProfilePrefab = Row("TeamProfileUIScript.playerProfilePrefab", "PlayerProfileOuterline(FillImage(ProfileImage:I)), Name:T", B);
            team.topPlayersPrefab = Row("TeamProfileUIScript.topPlayersPrefab",
                "Cell1(PlayerTopSection(ProfileParentBG(Position1, Position2, ProfileBG(Mask(PlayerProfileIcon:I))), PlayerName:T, TournamentParentBG(PlayerName:T), Stage(Value:T), Lap(Value:T)), TournamentParentBG(TournamentLogo(Mask(LogoImage:I))))", B);
            team.topWinsPrefab = Row("TeamProfileUIScript.topWinsPrefab", "Cell1(TopParent(TournamentName:T, ProfileBG(Mask(PlayerProfileIcon:I))))", B);
            team.lastWinsPrefab = Row("TeamProfileUIScript.lastWinsPrefab", lastWins, B);
            F<TeamTopPlayersUIScript>().topPlayersPrefab = Row("TeamTopPlayersUIScript.topPlayersPrefab",
                "Profile(Mask(PlayerAvatarImage:I)), Details(LocationParent(TournamentLogo(Mask(LogoImage:I))), playerDetails(PlayerName:T, LocationParent(Location:T)), RightDetails(Stage(Value:T), FastestLap(Value:T)))", B);
            F<TeamTopWinningsUIScript>().topWinsPrefab = Row("TeamTopWinningsUIScript.topWinsPrefab", "BG(Banner:I, TournamentName:T, StartDateTimeText:T, EndDateTimeText:T)", B);
            F<TopRaceResultsUIScript>().topRaceResultPrefab = Row("TopRaceResultsUIScript.topRaceResultPrefab",
                "BG(Banner:I, LogoImage:I, NoLogo, TournamentName:T, Type:T, StartDateTimeText:T, EndDateTimeText:T, Rank(Value:T), Gold(Value:T), Silver(Value:T), Bronze(Value:T), Points(Value:T))", B);
            F<TournamentCheckInController>().participantCellPrefab = Cards("TournamentCheckInController.participantCellPrefab", typeof(ParticipantCellUI));

            var listing = F<TournamentListingController>();
            Kit.Set(listing, "tournamentItemPrefab", Cards("TournamentListingController.tournamentItemPrefab", typeof(TournamentListingUIScript)));
            Kit.Set(listing, "loadingIndicatorPrefab", Plain("TournamentListingController.loadingIndicatorPrefab"));
            Kit.Set(listing, "searchHistoryRowPrefab", Plain("TournamentListingController.searchHistoryRowPrefab"));
            Kit.Set(listing, "searchHistoryCardPrefab", Row("TournamentListingController.searchHistoryCardPrefab", "Icon:I, Label:T", B));

            var register = F<TournamentRegisterPopup>();
            register.carListPrefab = Row("TournamentRegisterPopup.carListPrefab", Tile, B);
            register.goToGaragePrefabBtn = Row("TournamentRegisterPopup.goToGaragePrefabBtn", "Label:T", B);
            register.driverListPrefab = Row("TournamentRegisterPopup.driverListPrefab", Tile, B);
            register.driverSelectionPrefabBtn = Row("TournamentRegisterPopup.driverSelectionPrefabBtn", "Label:T", B);

            // Built once, so every dropdown handler shares one row prefab.
            var dropdownRow = Cards("TournamentSearchDropdownHandler.tournamentItemPrefab", typeof(CustomTournamentItemUI));
            Each<TournamentSearchDropdownHandler>(dropdown => dropdown.tournamentItemPrefab = dropdownRow);

            // Each of the four field names gets its own prefab, keyed by that name and set by it
            // below. A repeated name would make ToDictionary throw.
            var winnerRows = new[] { "titleTeamPrefab", "titlePlayerPrefab", "winnerTeamPrefab", "winnerPlayerPrefab" }
                .ToDictionary(f => f, f => Cards("TournamentWinnersScreenUIScript." + f, typeof(TournamentWinnerItemUI)));
            var teamGroup = Cards("TournamentWinnersScreenUIScript.teamGroupPrefab", typeof(TeamGroupUI));
            var titleHeader = Row("TournamentWinnersScreenUIScript.titleHeaderPrefab", "Label:T");
            var winnerHeader = Row("TournamentWinnersScreenUIScript.winnerHeaderPrefab", "Label:T");
            Each<TournamentWinnersScreenUIScript>(tournamentWinners =>
            {
                // Each winners screen gets all four prefabs, set by the dictionary key.
                foreach (var kv in winnerRows) Kit.Set(tournamentWinners, kv.Key, kv.Value);
                tournamentWinners.teamGroupPrefab = teamGroup;
                tournamentWinners.titleHeaderPrefab = titleHeader;
                tournamentWinners.winnerHeaderPrefab = winnerHeader;
            });

            Kit.Set(F<TrackDetailController>(), "traitItemPrefab", Row("TrackDetailController.traitItemPrefab", "Icon:I, Label:T"));

            // A stage tab: background, highlight and name (children 0, 1, 2); a round tab: its label inside a frame.
            var stageName = Prefabs.Row("ViewCurrentStandingsUIScript.stageNamePrefab", new[] { typeof(StageItem) }, new[] { I, B }, go => Kit.Tree(go.transform, "Bg:I, Highlight:I, Name:T"));
            // The round tab, both group headers and the two racer lists are built once and shared
            // by every standings screen, like the stage tab above.
            var roundsCount = Row("ViewCurrentStandingsUIScript.roundsCountPrefab", "Frame(Label:T)", I, B);
            var standingsGroup = Row("ViewCurrentStandingsUIScript.groupPrefab", "Label:T", I, B);
            var racerList = Prefabs.Row("ViewCurrentStandingsUIScript.racerListPrefab", new[] { typeof(RoundsRacerListItemUI) }, new[] { B });
            var stageGroup = Row("ViewCurrentStandingsUIScript.groupPrefabForStageWise", "Label:T", I, B);
            var stageRacerList = Prefabs.Row("ViewCurrentStandingsUIScript.racerListPrefabStageWise", new[] { typeof(StageWiseRacerListItemUI) }, new[] { B });
            Each<ViewCurrentStandingsUIScript>(standings =>
            {
                standings.stageNamePrefab = stageName;
                standings.roundsCountPrefab = roundsCount;
                standings.groupPrefab = standingsGroup;
                standings.racerListPrefab = racerList;
                standings.groupPrefabForStageWise = stageGroup;
                standings.racerListPrefabStageWise = stageRacerList;
            });

            var results = F<ViewResultScript>();
            results.leaderboardEntryPrefab = Prefabs.Row("ViewResultScript.leaderboardEntryPrefab", new[] { typeof(LeaderboardEntryUI) }, new[] { B });
            // A team row carries both the entry script and the team entry script, so code that
            // reads LeaderboardEntryUI finds it on both kinds of row.
            results.teamLeaderboardPrefab = Prefabs.Row("ViewResultScript.teamLeaderboardPrefab", new[] { typeof(LeaderboardEntryUI), typeof(LeaderboardTeamEntryUI) }, new[] { B });
            Kit.Set(results, "loadingPrefab", Plain("ViewResultScript.loadingPrefab"));
            results.leftPointsPrefab = Cards("ViewResultScript.leftPointsPrefab", typeof(PointsBreakdownLeftUI));
            results.roundsPrefab = Cards("ViewResultScript.roundsPrefab", typeof(RoundItemUI));
            results.groupsPrefab = Cards("ViewResultScript.groupsPrefab", typeof(GroupPrefabUI));
            var group = Cards("ViewResultScript.groupPrefab", typeof(TournamentGroupItem));
            // The group's player-row and team-header prefabs are set on the group prefab before it
            // is assigned, so every group clone carries them.
            group.GetComponent<TournamentGroupItem>().playerRowPrefab = Cards("TournamentGroupItem.playerRowPrefab", typeof(RoundSummaryPlayerItemUI));
            group.GetComponent<TournamentGroupItem>().teamHeaderPrefab = Cards("TournamentGroupItem.teamHeaderPrefab", typeof(RoundSummaryTeamHeaderUI));
            results.groupPrefab = group;
            results.stagePrefab = Cards("ViewResultScript.stagePrefab", typeof(StagePrefabUI));
            results.playerPrefab = Cards("ViewResultScript.playerPrefab", typeof(SquadPlayersListingUI));
            results.activePlayerPrefab = Cards("ViewResultScript.activePlayerPrefab", typeof(TeamPopupPlayerUI));
            results.roundSummaryStagePrefab = Cards("ViewResultScript.roundSummaryStagePrefab", typeof(RoundSummaryStagePrefabUI));

            var stages = F<ViewStagesUIScript>();
            // Both stage item prefabs use this one layout, and each gets its own object.
            const string stage = "TypeSec(ValueSections(Value:T)), TrackSec(ValueSections(Value:T)), LapSec(ValueSections(Value:T)), RoundInfo(RoundNo:T)";
            stages.stageHeaderPrefab = Row("ViewStagesUIScript.stageHeaderPrefab", "CountBG(Count:T), StageName:T");
            stages.stageItemPrefab = Row("ViewStagesUIScript.stageItemPrefab", stage);
            stages.stageItemPrefab1 = Row("ViewStagesUIScript.stageItemPrefab1", stage);
            stages.spacePrefab = Plain("ViewStagesUIScript.spacePrefab");

            var window = F<WindowPopUpController>();
            // A round tab is itself an Image and a Button, with an icon, a label and a Lock child.
            window.roundObjectPrefab = Row("WindowPopUpController.roundObjectPrefab", "Icon:I, Label:T, Lock", I, B);
            window.playerPrefab = Row("WindowPopUpController.playerPrefab", "Avatar(Mask(Image:I)), Name:T, Lap(Label:T, Value:T), Total(Label:T, Value:T), Points(Label:T, Value:T)");

            // A picker row: its highlight (child 0) and its name (child 1).
            F<LanguagePopupController>().languagePrefab = Row("LanguagePopupController.languagePrefab", "Highlight, Name:T", typeof(LanguageItem), B);
            // Same shape as the language row above: highlight at child 0, name at child 1, plus
            // the item script and a Button.
            F<TimeZonePopupController>().timeZonePrefab = Row("TimeZonePopupController.timeZonePrefab", "Highlight, Name:T", typeof(TimeZoneItem), B);

            // Lists the Inspector fills.
            var leaderboardRegions = F<LeaderboardUIScript>();
            // The leaderboard's region lists hold three images each, in order.
            leaderboardRegions.selectedRegionImages = Kit.Children(leaderboardRegions.transform, "SelectedRegion", 3).ToArray();
            leaderboardRegions.unSelectedRegionImages = Kit.Children(leaderboardRegions.transform, "UnselectedRegion", 3).ToArray();
            var myTeam = F<MyTeamInfoListScreenUIScript>();
            // My Team uses five regions, not three. The arrays must match the number of region
            // buttons the screen indexes.
            myTeam.selectedRegionImages = Kit.Children(myTeam.transform, "SelectedRegion", 5).ToArray();
            myTeam.unSelectedRegionImages = Kit.Children(myTeam.transform, "UnselectedRegion", 5).ToArray();
        }

        /// <summary>The car garage (MainMenuScene's carGaragescreen and CarShowRoomScene): its brand and model rows.</summary>
        public static void ConfigureCarShowroom(CarShowroomUIScript showroom)
        {
            // Brand rows: background, logo, name, and a Selected mark last.
            showroom.brandNameListPrefab = Row("CarShowroomUIScript.brandNameListPrefab", "Bg, Logo:I, Name:T, Selected", B);
            // The model tile's child order: 2 name, 3 tick, 4 thumbnail (its child: loader), 5 year, 6 no-image placeholder.
            showroom.carModelListPrefab = Row("CarShowroomUIScript.carModelListPrefab", "Bg, Shine, Name:T, Tick, Thumb:I(Loader), Year:T, NoImage", B);
        }

        /// <summary>The driver garage (MainMenuScene's driverSelectionScreen and DriverCustomize): its driver rows.</summary>
        public static void ConfigureDriverList(DriverListUIScript drivers)
        {
            // Driver rows keep this child order: 0 thumbnail, 1 name, 2 background, 3 spec text, 4
            // spec icon, 5 selected mark. The order must be kept wherever children are read by
            // index.
            drivers.driverModelPrefab = Row("DriverListUIScript.driverModelPrefab", "Thumb:I, Name:T, Bg, Spec:T, SpecIcon:I, Selected", B);
            // The specs the driver tiles cycle through.
            drivers.allSpecs = new[] { ("Sector 1", Color.red), ("Sector 2", Color.yellow), ("Sector 3", Color.green) }
                .Select(s => new DriverSpec { specName = s.Item1, icon = Kit.Sprite(s.Item1), textColor = s.Item2 }).ToList();
        }
    }
}
