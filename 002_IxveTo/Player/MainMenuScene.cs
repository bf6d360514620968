/*
 * Builds the main menu scene in code. It creates the managers that outlive the scene, a camera and
 * an event system, and two canvases that hold one inactive object per screen and per popup with
 * its controllers attached. A hub object's NavigationDirector then receives both lists. Build runs
 * in a fixed order: screens and popups first, then the hub, overlay and API objects, and then
 * Parts, ApiScreens and Configure, which add helper children and point controller fields at them.
 * The rest of the wiring waits for AfterFill.Then, so the buttons, tabs, boxes and scroll views it
 * makes are never handed to other fields by the fill.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static NavigationDirector;

namespace IxveToPlayer
{
    /// <summary>
    /// MainMenuScene, the UI hub: the managers that live across scenes, NavigationDirector with every screen and
    /// popup, UiManager and the popups it finds by name, the bottom navigation, every screen and popup
    /// controller, every API singleton, PhotonLobbyManager and MainUtility_Script.
    /// </summary>
    internal static class MainMenuScene
    {
        /// <summary>Each screen and the controllers on its object (none: a screen whose buttons other scripts handle).</summary>
        internal static readonly (UIScreen id, Type[] controllers)[] Screens =
        {
            (UIScreen.splashScreen, new[] { typeof(SplashScreenScript) }),
            (UIScreen.welcomeScreen, new[] { typeof(WelcomeScreenFadeScript) }),
            (UIScreen.loginScreen, new[] { typeof(LoginScreenScript) }),
            (UIScreen.OTPScreen, new[] { typeof(OTPScreenScript) }),
            (UIScreen.createProfileScreen, new[] { typeof(CreateProfileController) }),
            (UIScreen.carDownloadingScreen, Type.EmptyTypes),
            (UIScreen.carAssetDownloadScreen, new[] { typeof(CarAssetDownloadAndLoadingUIScript) }),
            (UIScreen.carAssetDownloadCompleteScreen, Type.EmptyTypes),
            (UIScreen.carGaragescreen, new[] { typeof(CarShowroomUIScript) }),
            (UIScreen.driverDownloadingScreen, Type.EmptyTypes),
            (UIScreen.driverAssetDownloadScreen, new[] { typeof(DriverAssetDownloadAndLoadingUIScript) }),
            (UIScreen.driverAssetDownloadCompleteScreen, Type.EmptyTypes),
            (UIScreen.driverSelectionScreen, new[] { typeof(DriverListUIScript) }),
            (UIScreen.OnboardingCarouselScreen, new[] { typeof(OnboardingCompletedController) }),
            (UIScreen.dashBoardScreen, new[] { typeof(DashBoardUIScript) }),
            (UIScreen.tournamentListingScreen, new[] { typeof(TournamentListingController) }),
            (UIScreen.profileScreen, new[] { typeof(ProfileScreenController) }),
            (UIScreen.editProfileScreen, new[] { typeof(EditProfileScreenController) }),
            (UIScreen.leaderBoardScreen, new[] { typeof(LeaderboardUIScript) }),
            (UIScreen.tournamentWinnersListScreen, new[] { typeof(TournamentWinnersScreenUIScript) }),
            (UIScreen.viewResultScreen, new[] { typeof(ViewResultScript) }),
            (UIScreen.newsAndUpdateScreen, new[] { typeof(NewsAndUpdateScreenController) }),
            (UIScreen.checkInScreen, new[] { typeof(CheckInScreenController) }),
            (UIScreen.otherPlayerProfileScreen, new[] { typeof(OtherPlayerProfileController) }),
            (UIScreen.createOrJoinTeam, new[] { typeof(CreateOrJoinTeamController) }),
            (UIScreen.tournamentCheckInScreen, new[] { typeof(TournamentCheckInController) }),
            (UIScreen.adsScreen, new[] { typeof(AdsScreenManager) }),
            (UIScreen.myTeamInfoListingScreen, new[] { typeof(MyTeamInfoListScreenUIScript) }),
            (UIScreen.createTeamScreenParent, new[] { typeof(CreateTeamScreenUIScript) }),
            (UIScreen.SingleTournamentDetailsScreen, new[] { typeof(SingleTournamentDetailScreenUIScript) }),
            (UIScreen.teamInivitePlayerScreen, new[] { typeof(TeamInvitePlayerScreenUIScript) }),
            (UIScreen.settingScreen, new[] { typeof(SettingScreenController), typeof(PlayerSettingScreenControllerV2) }),
            (UIScreen.fixtureListingScreen, new[] { typeof(FixturesListingController) }),
            (UIScreen.teamProfileScreen, new[] { typeof(TeamProfileUIScript) }),
            (UIScreen.postMatchSummary, new[] { typeof(PostMatchSheetUI) }),
            (UIScreen.defaultCarSelectionScreen, new[] { typeof(DefaultCarSelectionScript) }),
            (UIScreen.defaultDriverSelectionScreen, new[] { typeof(DefaultDriverSelectionScript) }),
            (UIScreen.recentWinnersScreen, new[] { typeof(RecentWinnersUIScripts) }),
            (UIScreen.viewStagesScreen, Type.EmptyTypes),
            (UIScreen.freePlayHomeScreen, new[] { typeof(FreePlayHomeScreenController) }),
            (UIScreen.freePlayScreen, new[] { typeof(FreePlayController) }),
            (UIScreen.freeplayTrackDetails, new[] { typeof(TrackDetailController) }),
            (UIScreen.notificationListingScreen, new[] { typeof(NotificationListingScreenController) }),
            (UIScreen.freePlayResultScreen, new[] { typeof(FreePlayResultScreenController) }),
            (UIScreen.downloadAssetsScreen, new[] { typeof(DownloadAssetsScreenController) }),
            (UIScreen.downloadAssetsLoadingScreen, new[] { typeof(DownloadAssetsLoadingScreenController) }),
            (UIScreen.downloadAssetsSuccessPopup, new[] { typeof(DownloadAssetsSuccessScreenController) }),
            (UIScreen.FAQScreen, new[] { typeof(FAQScreenController) }),
            (UIScreen.viewCurrentStandingScreen, new[] { typeof(ViewCurrentStandingsUIScript) }),
        };

        /// <summary>Each popup and the controllers on its object.</summary>
        internal static readonly (UIPopup id, Type[] controllers)[] Popups =
        {
            (UIPopup.tournamentRegisterPopup, new[] { typeof(TournamentRegisterPopup) }),
            (UIPopup.tournamentRegisterLoading, new[] { typeof(TournamentLoadingPopup) }),
            (UIPopup.tournamentRegisterSuccess, new[] { typeof(TournamentSuccessPopup) }),
            (UIPopup.tournamentRegisterFailed, new[] { typeof(RegisterTournamentFailedPopupUIScript) }),
            (UIPopup.menuPopup, new[] { typeof(MenuPopupController) }),
            (UIPopup.notifyMePopup, new[] { typeof(NotifyMePopup) }),
            (UIPopup.tournamentFilterPopup, new[] { typeof(TournamentFilterPopup) }),
            (UIPopup.teamInvitePopup, new[] { typeof(TeamInvitePopupScript) }),
            (UIPopup.teamInviteSuccessPopup, new[] { typeof(TeamInviteSuccessPopupScript) }),
            (UIPopup.uploadImage, Type.EmptyTypes),
            (UIPopup.newsDetailsPopup, new[] { typeof(NewsPopupUI) }),
            (UIPopup.teamPlayerListPopup, new[] { typeof(TeamPlayerslistingScript) }),
            (UIPopup.contactusPopup, new[] { typeof(ContactUsScreenController) }),
            (UIPopup.fixtureListingPopup, Type.EmptyTypes),
            (UIPopup.proceedToPlay, new[] { typeof(PlayPopupUI) }),
            (UIPopup.matchNotStarted, Type.EmptyTypes),
            (UIPopup.logoutPopup, Type.EmptyTypes),
            (UIPopup.followUsPopup, new[] { typeof(FollowUsController) }),
            (UIPopup.topRaceResultPopup, new[] { typeof(TopRaceResultsUIScript) }),
            (UIPopup.recentRacersHistoryScreen, new[] { typeof(RecentRacersListingUIScript) }),
            (UIPopup.downloadAssetsPopup, new[] { typeof(DownloadAssetsPopupController) }),
            (UIPopup.deleteAccountAlertPopup, new[] { typeof(DeleteAccountAlertPopupUIScript) }),
            (UIPopup.forceUpdatePopupForSoft, new[] { typeof(ForceUpdatePopupUIScript) }),
            (UIPopup.forceUpdatePopupForForce, new[] { typeof(ForceUpdatePopupUIScript) }),
            (UIPopup.multiDeviceLoginPopup, new[] { typeof(MultiDeviceLoginPopup) }),
            (UIPopup.windowModePopup, new[] { typeof(WindowPopUpController) }),
            (UIPopup.viewStagePopup, new[] { typeof(ViewStagesUIScript) }),
            (UIPopup.collegeConfirmationPopup, new[] { typeof(CollegeConfirmationPopupUIScript) }),
            (UIPopup.switchOrganizerPopup, new[] { typeof(SwitchOrganizerPopupUI) }),
            (UIPopup.CommunityPopUp, new[] { typeof(CommunityController) }),
        };

        /// <summary>The managers that DontDestroyOnLoad keeps; a second MainMenuScene load makes copies that destroy themselves.</summary>
        internal static readonly Type[] Managers =
        {
            typeof(CommunicationManager), typeof(GameSessionManager), typeof(GameData), typeof(DatabaseManager),
            typeof(AssetBundleDownloader), typeof(ImageDownloader), typeof(DefaultAssetManager), typeof(BundlePrefabPool),
            typeof(MatchTimerManager), typeof(CarSelectionScreenManager), typeof(CutsceneAudioManager),
            typeof(FirebaseNotificationManager), typeof(DesktopPushNotificationManager), typeof(NotificationDataHandler),
            typeof(PlatformFinder), typeof(WindowsBridge), typeof(IxveTo.FlutterBridge), typeof(OtpAutoFillBridge),
            typeof(InGameDebugConsole), typeof(TMPInputFieldKeyboardCancelFix), typeof(SoundManager),
            typeof(LocalizationManager), typeof(AvatarImageManager),
        };

        /// <summary>
        /// Entry point that builds the whole scene. Later steps look objects up by the names and
        /// lists made earlier, so the order of the calls below matters: Parts must run before the
        /// OTP panel lookup, and every step inside AfterFill.Then runs only after the fill.
        /// </summary>
        public static void Build()
        {
            // The Player's options are read once here and drive the manager flags, which screens
            // wake early, and whether the older sign-in panel is shown.
            var options = GamePlayer.Options;
            foreach (var t in Managers)
            {
                // Each manager gets its own root object named after its type, with that type as
                // its component. GetComponent(t) fetches the instance so the checks below can set
                // its start-up flags.
                var c = Kit.Go(t.Name, null, false, t).GetComponent(t);
                // Only the communication manager takes the desktop-host option; every other
                // manager falls through all three type checks unchanged.
                if (c is CommunicationManager cm) cm.isCommunicate = options.DesktopHost;
                if (c is GameSessionManager gsm) gsm.isAssetBundleMode = options.AssetBundleMode;
                // The game session manager is matched twice, once for the asset-bundle flag and
                // again for the offline and spectator flags, so it receives all three options from
                // the same instance.
                if (c is GameSessionManager session) { session.isOfflineMode = options.OfflineMode; session.isSpectatorLocal = options.SpectatorLocal; }
            }

            // The "MainCamera" tag is what Unity's Camera.main looks for, so scripts that reach
            // the camera that way find this one.
            var camera = Kit.Go("Main Camera", null, false, typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            // Without an EventSystem and an input module, none of the UI buttons created below
            // would receive clicks or keys.
            Kit.Go("EventSystem", null, false, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));

            // Screens and popups: one object each under their canvas, inactive until NavigationDirector shows one.
            var screenCanvas = Kit.Add<Canvas>("ScreenCanvas", null, true);
            // Popups get a canvas of their own, separate from the screens, and NavigationDirector
            // receives both canvases.
            var popupCanvas = Kit.Add<Canvas>("Popups", null, true);
            // Each screen becomes one inactive child of the screen canvas, named after its enum
            // value, carrying the controllers listed in Screens. Entries keep the table's order,
            // so the Screen and On lookups return the first match in that order.
            var screens = new List<ScreenMapping>();
            foreach (var (id, controllers) in Screens)
                screens.Add(new ScreenMapping { screenID = id, screenGameObject = Panel(id.ToString(), screenCanvas.transform, controllers) });
            // The free-play track detail wakes with the scene, so its Awake sets the Instance that the download screen's
            // Skip uses before the screen is first shown; NavigationDirector's Awake then hides it with the others.
            Screen(screens, UIScreen.freeplayTrackDetails).SetActive(true);
            // The older sign-in panels send their codes through RegisterUserAPI and VerifyOTPAPI, which use the login and
            // OTP screens' instances: with those panels shown, both screens wake with the scene too.
            if (options.OlderSignIn)
                foreach (var id in new[] { UIScreen.loginScreen, UIScreen.OTPScreen }) Screen(screens, id).SetActive(true);
            // Popups are built the same way as screens, under the popup canvas and from the Popups
            // table.
            var popups = new List<PopupMapping>();
            foreach (var (id, controllers) in Popups)
                popups.Add(new PopupMapping { popupID = id, popupGameObject = Panel(id.ToString(), popupCanvas.transform, controllers) });

            // The hub sits under the screen canvas and stays active, so its NavigationDirector and
            // download script run while every panel is still hidden.
            var hub = Kit.Go("MainMenu", screenCanvas.transform, true);
            var navigation = hub.AddComponent<NavigationDirector>();
            // NavigationDirector receives the full screen and popup lists and both canvases. It
            // shows and hides the panels by their ids from these lists.
            navigation.screenDatabase = screens;
            navigation.popupDatabase = popups;
            navigation.screenCanvas = screenCanvas;
            navigation.popupCanvas = popupCanvas;
            // The download script lives on the hub, but its objects are created on the download,
            // garage and driver screens. Its two buttons are replaced again after the fill.
            DownloadButtons(hub.AddComponent<CarDriverDownloadingUIScript>(), screens);
            // The bottom bar is created here, and its tab buttons are added only after the fill by
            // BottomTabs.
            var bottom = Kit.Go("BottomNavigation", screenCanvas.transform, true, typeof(BottomNavigationController)).GetComponent<BottomNavigationController>();

            // UiManager and the pop-ups it finds by name in the active scene.
            var overlay = Overlay.Add();

            // Every API singleton the menu's screens call, one object each.
            var apis = Apis.Add(Apis.Menu);

            // The lobby, quality and utility objects are scene roots of their own, outside both
            // canvases.
            Kit.Go("PhotonLobbyManager", null, false, typeof(PhotonLobbyManager));
            Kit.Go("AutoQualityByDevice", null, false, typeof(AutoQualityByDevice));   // applies the stored graphics quality at launch
            Kit.Go("MainUtility", null, false, typeof(MainUtility_Script));

            // Parts adds the helper children that many controller fields point at. It also creates
            // the OtherSignIn panel that the PhoneOTPVerification lookup below depends on.
            Parts(screens, popups, popupCanvas.transform);
            // ApiScreens needs the result screen's tab panels, so it must run after Parts has
            // created them.
            ApiScreens(screens, apis);
            // Configure searches every screen and popup, including the children that Parts added,
            // for the types MainMenuRows asks for.
            Configure(screens, popups);
            // On returns the first OTPScreenScript found across the screens, here the one on the
            // OTP screen.
            var otp = On<OTPScreenScript>(screens);
            // The path holds because Parts created "OtherSignIn" beside the login screen, which is
            // directly under the screen canvas, and named each older controller's child after its
            // type.
            var olderOtp = screenCanvas.transform.Find("OtherSignIn/PhoneOTPVerification").GetComponent<PhoneOTPVerification>();
            // Everything in this callback runs after the fill. The objects it creates or replaces
            // are therefore not handed to other controllers' unset fields.
            AfterFill.Then(() =>
            {
                // DatabaseManager's loading read-outs belong to the desktop host's download screen, which this scene
                // does not show.
                var db = UnityEngine.Object.FindFirstObjectByType<DatabaseManager>();
                // The DatabaseManager found here is the one created in the managers loop. All six
                // of its loading and error labels are hidden together.
                foreach (var text in new[] { db.loadingTextForCar, db.errorTextForCar, db.loadingTextForDriver, db.errorTextForDriver, db.loadingTextForTrack, db.errorTextforTrack })
                    text.gameObject.SetActive(false);
                // The overlay made earlier finishes its setup now that the fill has run.
                Overlay.AfterFill(overlay);
                // The bottom tabs are made after the fill, so their buttons are not handed to
                // unset Button fields elsewhere.
                BottomTabs(bottom);
                // Any buttons the fill put in the two download-complete fields are destroyed and
                // replaced with buttons placed on the matching screens.
                DownloadButtonsAfterFill(hub.GetComponent<CarDriverDownloadingUIScript>(), screens);
                // Each of the six new input fields is wrapped in the script's own OTPBox entry and
                // set into its otpBoxes field by name.
                Kit.Set(otp, "otpBoxes", OtpBoxes(otp).Select(box => new OTPScreenScript.OTPBox { inputField = box }).ToArray());
                // The older OTP panel gets its own six boxes in the same way, built under its own
                // object.
                Kit.Set(olderOtp, "otpBoxes", OtpBoxes(olderOtp).Select(box => new PhoneOTPVerification.OTPBox { inputField = box }).ToArray());
                // VerifyOTPAPI shows a refused code through the OTP screen's script: with the older panels shown, its error
                // label is the OTP panel's own, which the panel hides again at the next digit.
                if (options.OlderSignIn) Kit.Set(otp, "phoneErrorText", Kit.Get(olderOtp, "phoneErrorText"));
                // The four driving-style labels are filled in after the fill, so any text it gave
                // them is replaced.
                DrivingStyles(On<CreateProfileController>(screens));
                // Popup buttons and their listeners are added here rather than before the fill,
                // for the reason given on PopupButtons.
                PopupButtons(popups);
                // The garage's and driver list's failure pop-ups are hidden until a change is refused.
                On<CarShowroomUIScript>(screens).updatedCarModelPopup.SetActive(false);
                // Both failure popups start hidden whatever state the fill left them in.
                On<DriverListUIScript>(screens).updatedDriverPopup.SetActive(false);
                // The tournament and free-play tabs are built from their category enums after the
                // fill.
                Tabs(On<TournamentListingController>(screens), On<FreePlayController>(screens));
                // The notification list gets a scroll view of its own, replacing whatever the fill
                // had put directly on it.
                NotificationList(On<NotificationListingScreenController>(screens));
                // The winners' search field filters the rows as it is typed in (its Inspector event).
                foreach (var winners in screens.SelectMany(s => s.screenGameObject.GetComponentsInChildren<TournamentWinnersScreenUIScript>(true)))
                    winners.searchInputField.onValueChanged.AddListener(winners.SearchPlayer);
                // The leaderboard's viewport, pinned card click and date filter options are set
                // here.
                Leaderboard(On<LeaderboardUIScript>(screens));
                // The dashboard's download popup collects its parts and is hidden.
                AssetDownloadPopup(On<DashBoardUIScript>(screens));
                // The notification channel toggles on the settings and edit-profile screens are
                // given their listeners.
                ChannelToggles(On<SettingScreenController>(screens), On<EditProfileScreenController>(screens));
            });
        }

        /// <summary>
        /// Creates a named object under the given canvas with the listed controllers (none for an
        /// empty type list). It is returned inactive, and Build reactivates the few screens that
        /// must wake with the scene.
        /// </summary>
        static GameObject Panel(string name, Transform parent, Type[] controllers)
        {
            var go = Kit.Go(name, parent, true, controllers);
            go.SetActive(false);
            return go;
        }

        /// <summary>
        /// First throws InvalidOperationException if no screen has the id. With duplicate ids, the
        /// earliest entry in the Screens table wins.
        /// </summary>
        static GameObject Screen(List<ScreenMapping> screens, UIScreen id) => screens.First(s => s.screenID == id).screenGameObject;
        /// <summary>
        /// Popup lookup works the same way: it throws on a missing id and returns the first match.
        /// </summary>
        static GameObject Popup(List<PopupMapping> popups, UIPopup id) => popups.First(p => p.popupID == id).popupGameObject;

        /// <summary>A child object of a screen holding one of its helper scripts, which the screen's fields point at.</summary>
        static T Part<T>(GameObject screen, string name, bool active = true) where T : Component
        {
            // The helper child is named by the caller, so two parts of one type on the same
            // screen, such as two pickers or two web views, stay distinct.
            var go = Kit.Go(name, screen.transform, true, typeof(T));
            // Passing active false leaves an inner popup or tab hidden until its screen shows it.
            if (!active) go.SetActive(false);
            return go.GetComponent<T>();
        }

        /// <summary>
        /// The scripts that sit on a screen's children: the tabs of the tournament result screen (its own
        /// instances of the detail, winners, fixtures and standings controllers), the team profile tabs, pickers,
        /// web views, inner pop-ups and the older sign-in controllers beside the login screen.
        /// </summary>
        static void Parts(List<ScreenMapping> screens, List<PopupMapping> popups, Transform popupCanvas)
        {
            // The result screen hosts its own instances of the detail, winners, fixtures and
            // standings controllers, separate from the standalone screens that carry the same
            // types.
            var result = Screen(screens, UIScreen.viewResultScreen);
            var view = result.GetComponent<ViewResultScript>();
            view.winnersPanel = Part<TournamentWinnersScreenUIScript>(result, "winnersPanel").gameObject;
            view.viewInfoPanel = Part<SingleTournamentDetailScreenUIScript>(result, "viewInfoPanel").gameObject;
            view.fixturesPanel = Part<FixturesListingController>(result, "fixturesPanel").gameObject;
            view.currentStandingsPanel = Part<ViewCurrentStandingsUIScript>(result, "currentStandingsPanel").gameObject;
            // The standings script is fetched from the panel just created, so the field and the
            // panel refer to the same component.
            view.viewCurrentStandingsUIScript = view.currentStandingsPanel.GetComponent<ViewCurrentStandingsUIScript>();
            // Each of the seven named fitter fields gets its own CustomContentSizeFitter child,
            // named after the field and set into that field by name.
            foreach (string fitter in new[] { "mainContentFitter", "participantsMainContentFitter", "participantPlayersContentFitter", "participantStageContentFitter",
                                              "participantGroupContentFitter", "roundSummaryMainContentFitter", "roundSummaryGroupContentFitter" })
                Kit.Set(view, fitter, Part<CustomContentSizeFitter>(result, fitter));

            // The team pop-up of the participants tab lists the team's players.
            view.teamPlayersPopup = Popup(popups, UIPopup.teamPlayerListPopup);
            // The players' rows go under a holder created inside the shared team players popup,
            // not inside the result screen.
            view.activePlayersParent = Kit.Go("activePlayersParent", view.teamPlayersPopup.transform, true).transform;

            // The dashboard gets a web view part, plus check-in and registration popups that start
            // hidden.
            var dashboard = Screen(screens, UIScreen.dashBoardScreen);
            dashboard.GetComponent<DashBoardUIScript>().webViewManager = Part<WebViewManager>(dashboard, "webViewManager");
            var home = dashboard.GetComponent<DashBoardUIScript>();
            // The dashboard's two popup fields take the GameObjects of their parts, set by field
            // name.
            Kit.Set(home, "dashboardCheckInPopup", Part<DashboardCheckInPopupUIScript>(dashboard, "CheckInPopup", false).gameObject);
            Kit.Set(home, "dashboardTournamentRegistrationPopup", Part<DashboardTournamentRegistrationPopupUIScript>(dashboard, "RegistrationPopup", false).gameObject);
            // The tournament list's window check-in shows the window pop-up (its back button hides it again).
            Screen(screens, UIScreen.tournamentListingScreen).GetComponent<TournamentListingController>().roundsPopupForWindowMode = Popup(popups, UIPopup.windowModePopup);
            // The profile screen opens the shared top race results popup.
            Screen(screens, UIScreen.profileScreen).GetComponent<ProfileScreenController>().topRaceResultsPopup = Popup(popups, UIPopup.topRaceResultPopup);
            // The top race results script's listing parent is its own popup object.
            Popup(popups, UIPopup.topRaceResultPopup).GetComponent<TopRaceResultsUIScript>().listingPopupParent = Popup(popups, UIPopup.topRaceResultPopup);
            // The loop runs twice: once for the standalone tournament detail screen and once for
            // the result screen's info tab. Each gets its own web view, its own stage popup link
            // and its own hidden rules popup with a separate web view.
            foreach (var detail in new[] { Screen(screens, UIScreen.SingleTournamentDetailsScreen), view.viewInfoPanel })
            {
                detail.GetComponent<SingleTournamentDetailScreenUIScript>().webViewManager = Part<WebViewManager>(detail, "webViewManager");
                detail.GetComponent<SingleTournamentDetailScreenUIScript>().viewStagesScreenParent = Popup(popups, UIPopup.viewStagePopup);
                Part<TournamentRulesPopupUI>(detail, "TournamentRulesPopup", false).webViewManager = Part<WebViewManager>(detail, "rulesWebViewManager");
            }
            // The FAQ screen and the registration popup each get a web view part of their own.
            var faq = Screen(screens, UIScreen.FAQScreen);
            faq.GetComponent<FAQScreenController>().webViewManager = Part<WebViewManager>(faq, "webViewManager");
            var register = Popup(popups, UIPopup.tournamentRegisterPopup);
            register.GetComponent<TournamentRegisterPopup>().webViewManager = Part<WebViewManager>(register, "webViewManager");

            // The profile screens' controllers are different types, so the loop fetches each one
            // as a plain Component and sets both picker fields by name.
            foreach (var (id, type) in new[] { (UIScreen.createProfileScreen, typeof(CreateProfileController)), (UIScreen.editProfileScreen, typeof(EditProfileScreenController)) })
            {
                var screen = Screen(screens, id);
                var controller = screen.GetComponent(type);
                Kit.Set(controller, "imagePickerScript", Part<ImagePicker>(screen, "imagePickerScript"));
                Kit.Set(controller, "cameraPickerScript", Part<CameraImagePicker>(screen, "cameraPickerScript"));
            }
            // Both profile screens get a keyboard handler child of their own.
            Part<KeyboardHandlerForCreateProfile>(Screen(screens, UIScreen.createProfileScreen), "KeyboardHandler");
            Part<KeyboardHandlerForEditProfile>(Screen(screens, UIScreen.editProfileScreen), "KeyboardHandler");
            // The driving-style and create-profile helpers start hidden on the create-profile
            // screen.
            Part<DrivingStyleController>(Screen(screens, UIScreen.createProfileScreen), "DrivingStyle", false);
            Part<CreateProfileScript>(Screen(screens, UIScreen.createProfileScreen), "CreateProfile", false);
            // The create-team screen gets four pickers, a gallery and a camera picker for the logo
            // and for the banner.
            var team = Screen(screens, UIScreen.createTeamScreenParent);
            var createTeam = team.GetComponent<CreateTeamScreenUIScript>();
            createTeam.logoGalleryPicker = Part<ImagePicker>(team, "logoGalleryPicker");
            createTeam.logoCameraPicker = Part<CameraImagePicker>(team, "logoCameraPicker");
            createTeam.bannerGalleryPicker = Part<ImagePicker>(team, "bannerGalleryPicker");
            createTeam.bannerCameraPicker = Part<CameraImagePicker>(team, "bannerCameraPicker");
            // Each chained assignment gives both pickers of a pair the same upload type: the logo
            // pair uploads as CompanyLogo and the banner pair as CompanyBanner.
            createTeam.logoGalleryPicker.uploadType = createTeam.logoCameraPicker.uploadType = ImageUploadType.CompanyLogo;
            createTeam.bannerGalleryPicker.uploadType = createTeam.bannerCameraPicker.uploadType = ImageUploadType.CompanyBanner;

            // The login screen gets a keyboard handler child.
            var login = Screen(screens, UIScreen.loginScreen);
            Part<KeyboardHandler>(login, "KeyboardHandler");
            // The older sign-in panels (e-mail and password, phone OTP, guest): no screen of the current flow shows
            // them, so they sit in a panel of their own, hidden unless the Player's --older-sign-in option shows it.
            var older = Kit.Go("OtherSignIn", login.transform.parent, true, GamePlayer.Options.OlderSignIn);
            // Each of the eight older sign-in controllers gets its own child named after its type.
            // The PhoneOTPVerification name is the one Build looks up by path.
            foreach (var t in new[] { typeof(AuthEntryController), typeof(SignInMethodsController), typeof(SignUpMethodsController), typeof(EmailSignUpController),
                                      typeof(PhoneSignUpController), typeof(LoginEmailController), typeof(LoginPhoneController), typeof(PhoneOTPVerification) })
                Kit.Go(t.Name, older.transform, true, t);

            // The post-match screen gets two hidden info popups.
            var summary = Screen(screens, UIScreen.postMatchSummary);
            var sheet = summary.GetComponent<PostMatchSheetUI>();
            sheet.postMatchInfoPopupUI = Part<PostMatchInfoPopupUI>(summary, "postMatchInfoPopupUI", false);
            // The time-trial popup field points at the same object as the post-match info popup,
            // so both fields show and hide one panel.
            sheet.timeTrialInfoPopup = sheet.postMatchInfoPopupUI.gameObject;
            Part<PostMatchLapDetailsPopupUI>(summary, "postMatchLapDetailsPopupUI", false);
            // The fixtures screen picks its tournament in the dropdown; the result screen's fixtures tab shows the
            // tournament on screen (the small fixtures screen).
            foreach (var fixtures in new[] { Screen(screens, UIScreen.fixtureListingScreen), view.fixturesPanel })
                fixtures.GetComponent<FixturesListingController>().searchDropdownHandler = Part<TournamentSearchDropdownHandler>(fixtures, "searchDropdownHandler", fixtures != view.fixturesPanel);
            // This flag marks the result screen's fixtures tab as the small fixtures screen, while
            // the standalone fixtures screen keeps the default.
            view.fixturesPanel.GetComponent<FixturesListingController>().isSmallFixturesScreen = true;
            var leaderboard = Screen(screens, UIScreen.leaderBoardScreen);
            // The leaderboard's pinned card is a part of its own. Its player button is wired later
            // in Leaderboard.
            leaderboard.GetComponent<LeaderboardUIScript>().pinnedCardUI = Part<LeaderboardCardUI>(leaderboard, "pinnedCardUI");
            // The language and time-zone pickers open from the edit-profile screen.
            var edit = Screen(screens, UIScreen.editProfileScreen).GetComponent<EditProfileScreenController>();
            // Both pickers are parts of the edit-profile screen and start hidden.
            edit.languagePopup = Part<LanguagePopupController>(edit.gameObject, "LanguagePopup", false).gameObject;
            edit.timeZonePopup = Part<TimeZonePopupController>(edit.gameObject, "TimeZonePopup", false).gameObject;
            var teamProfile = Screen(screens, UIScreen.teamProfileScreen);
            // Each of the four team profile tabs is a hidden part of its own, and the screen's
            // four popup fields hold those parts' objects.
            var teamTabs = teamProfile.GetComponent<TeamProfileUIScript>();
            teamTabs.lastWinsPopup = Part<TeamLastWinsUIScript>(teamProfile, "LastWinsTab", false).gameObject;
            teamTabs.teamPlayersPopup = Part<TeamPlayerInfoUIScript>(teamProfile, "PlayerInfoTab", false).gameObject;
            teamTabs.topPlayersPopup = Part<TeamTopPlayersUIScript>(teamProfile, "TopPlayersTab", false).gameObject;
            teamTabs.topWinsPopup = Part<TeamTopWinningsUIScript>(teamProfile, "TopWinningsTab", false).gameObject;

            // Pop-ups shown by their own scripts rather than through NavigationDirector.
            // The foreground-notification pop-up stays active: its Awake makes it the Instance the push managers show, and hides its panel.
            Kit.Go("NotificationPopup", popupCanvas, true, typeof(NotificationPopup));
            // The participant list is created inactive and shown by its own script, not through
            // NavigationDirector.
            Kit.Go("ParticipantListScreen", popupCanvas, true, typeof(ParticipantListScreen)).SetActive(false);
        }

        /// <summary>The API singletons that feed a screen and the result screen's tab keep one reference each.</summary>
        static void ApiScreens(List<ScreenMapping> screens, Transform apis)
        {
            // The result screen's panels come from Parts, which must have run first.
            var result = Screen(screens, UIScreen.viewResultScreen).GetComponent<ViewResultScript>();
            // Each API is found as the child of apis named exactly after its type. Each one gets
            // two references: the standalone screen and the result screen's matching tab.
            var detail = apis.Find(nameof(GetSingleTournamentDetailAPI)).GetComponent<GetSingleTournamentDetailAPI>();
            detail.singleTournamentListUIScript = Screen(screens, UIScreen.SingleTournamentDetailsScreen).GetComponent<SingleTournamentDetailScreenUIScript>();
            detail.viewResultSingleTournamentListUIScript = result.viewInfoPanel.GetComponent<SingleTournamentDetailScreenUIScript>();
            var winners = apis.Find(nameof(GetTournamentWinnersAPI)).GetComponent<GetTournamentWinnersAPI>();
            winners.tournamentWinnersScreenUIScript = Screen(screens, UIScreen.tournamentWinnersListScreen).GetComponent<TournamentWinnersScreenUIScript>();
            winners.viewResultTournamentWinnersScreenUIScript = result.winnersPanel.GetComponent<TournamentWinnersScreenUIScript>();
        }

        /// <summary>
        /// Returns the first screen object carrying a T, in the Screens table's order. It returns
        /// null when no screen has one, and it does not search children or popups.
        /// </summary>
        static T On<T>(List<ScreenMapping> screens) where T : Component =>
            screens.Select(s => s.screenGameObject.GetComponent<T>()).FirstOrDefault(c => c != null);

        /// <summary>Inspector values: lists, prefabs and numbers the controllers read.</summary>
        static void Configure(List<ScreenMapping> screens, List<PopupMapping> popups)
        {
            // The search set is every screen object followed by every popup object. Their
            // children, including inactive ones, are searched below.
            var objects = screens.Select(s => s.screenGameObject).Concat(popups.Select(p => p.popupGameObject)).ToList();
            // MainMenuRows receives a lookup function rather than the lists. For each type it asks
            // for, the function returns every instance in those objects, so each one gets the
            // configured values.
            MainMenuRows.Configure(t =>
            {
                var found = objects.SelectMany(o => o.GetComponentsInChildren(t, true)).ToArray();
                // A type that no screen or popup holds throws instead of returning an empty array,
                // so a missing controller stops the build at this point.
                if (found.Length == 0) throw new InvalidOperationException("MainMenuScene holds no " + t.Name);
                return found;
            });
            var welcome = On<WelcomeScreenFadeScript>(screens);
            // The pages and page number images are gathered from the welcome screen's own children
            // through Kit.Children. The pagination dots start as an empty list.
            welcome.pages = Kit.Children(welcome.transform, "Page", 3);
            welcome.pageNumberImages = Kit.Children(welcome.transform, "PageNumber", 3);
            welcome.paginationDots = new List<Image>();

            var ads = On<AdsScreenManager>(screens);
            // The ad item prefab has a CanvasGroup and an Image child.
            ads.adPrefab = Kit.Prefab("AdItem", true, go => Kit.Go("Image", go.transform, true, typeof(Image)), typeof(CanvasGroup));
            // The ads screen gets two background sprites.
            ads.backgroundSprites = new List<Sprite> { Kit.Sprite("AdBackground1"), Kit.Sprite("AdBackground2") };
        }

        /// <summary>
        /// CarDriverDownloadingUIScript drives the buttons of the car and driver download, garage and selection
        /// screens from the hub; its objects sit on those screens.
        /// </summary>
        static void DownloadButtons(CarDriverDownloadingUIScript d, List<ScreenMapping> screens)
        {
            // Local helpers. On resolves a screen's transform by id, and Child adds an active,
            // empty, named object under it. This On is separate from the generic On used elsewhere
            // in this class.
            Transform On(UIScreen id) => Screen(screens, id).transform;
            GameObject Child(UIScreen id, string name) => Kit.Go(name, On(id), true);
            // The garage's cylinder, loading bar and lighting sit on the garage screen. The
            // matching driver objects sit on the driver selection screen.
            d.carGarageCylinder = Child(UIScreen.carGaragescreen, "carGarageCylinder");
            d.garageScreenLoadingBar = Child(UIScreen.carGaragescreen, "garageScreenLoadingBar");
            d.lightingForCarScreen = Child(UIScreen.carGaragescreen, "lightingForCarScreen");
            d.driverSpawnObject = Child(UIScreen.driverSelectionScreen, "driverSpawnObject");
            d.driverSelectionScreenLoadingBar = Child(UIScreen.driverSelectionScreen, "driverSelectionScreenLoadingBar");
            d.lightingForDriverScreen = Child(UIScreen.driverSelectionScreen, "lightingForDriverScreen");
            // Back buttons, skip buttons and skip loading bars go on the downloading and
            // download-complete screens of both flows.
            d.backButtonForCarDownloadScreen_1 = Child(UIScreen.carDownloadingScreen, "backButtonForCarDownloadScreen_1");
            d.skipNowButtonforCarDownloadScreen_1 = Child(UIScreen.carDownloadingScreen, "skipNowButtonforCarDownloadScreen_1");
            d.skipNowLoadingBar_CarScreen_1 = Child(UIScreen.carDownloadingScreen, "skipNowLoadingBar_CarScreen_1");
            d.skipNowLoadingBar_CarScreen_2 = Child(UIScreen.carAssetDownloadCompleteScreen, "skipNowLoadingBar_CarScreen_2");
            d.backButtonForDriverDownloadScreen_1 = Child(UIScreen.driverDownloadingScreen, "backButtonForDriverDownloadScreen_1");
            d.skipNowButtonforDriverDownloadScreen_1 = Child(UIScreen.driverDownloadingScreen, "skipNowButtonforDriverDownloadScreen_1");
            d.skipNowLoadingBar_DriverScreen_1 = Child(UIScreen.driverDownloadingScreen, "skipNowLoadingBar_DriverScreen_1");
            d.skipNowLoadingBar_DriverScreen_2 = Child(UIScreen.driverAssetDownloadCompleteScreen, "skipNowLoadingBar_DriverScreen_2");
            // Each asset download screen gets its own cancel object.
            d.cancelDownloadButton = Child(UIScreen.carAssetDownloadScreen, "cancelDownloadButton");
            d.cancelDriverDownloadButton = Child(UIScreen.driverAssetDownloadScreen, "cancelDriverDownloadButton");
        }

        static void DownloadButtonsAfterFill(CarDriverDownloadingUIScript d, List<ScreenMapping> screens)
        {
            // Whatever the fill left in either field is destroyed first, so only the new buttons
            // remain on the complete screens.
            Destroy(d.goToGarageButton);
            Destroy(d.driverSelectionButton);
            // Each replacement button is placed on its own flow's download-complete screen, car or
            // driver.
            d.goToGarageButton = Kit.Go("goToGarageButton", Screen(screens, UIScreen.carAssetDownloadCompleteScreen).transform, true, typeof(Button)).GetComponent<Button>();
            d.driverSelectionButton = Kit.Go("driverSelectionButton", Screen(screens, UIScreen.driverAssetDownloadCompleteScreen).transform, true, typeof(Button)).GetComponent<Button>();
        }

        static void Destroy(Component fillChild)
        {
            // The whole GameObject is destroyed at once, not just the component, so it is gone
            // before the replacement is created. A null field is skipped.
            if (fillChild != null) UnityEngine.Object.DestroyImmediate(fillChild.gameObject);
        }

        /// <summary>
        /// The notification list's cards go into the content of its scroll view, which grows with them. Made after the
        /// fill (which gave the screen a plain scroll view and content), so the fill hands this scroll view to no other
        /// screen's field.
        /// </summary>
        static void NotificationList(NotificationListingScreenController notifications)
        {
            // A filled object is removed only if it sits directly under the notification
            // controller. An object parented elsewhere is left in place.
            foreach (string field in new[] { "scrollRect", "contentParent" })
                if (Kit.Get(notifications, field) is Component filled && filled.transform.parent == notifications.transform) Destroy(filled);
            var scroll = Kit.Go("scrollRect", notifications.transform, true, typeof(ScrollRect)).GetComponent<ScrollRect>();
            ((RectTransform)scroll.transform).sizeDelta = new Vector2(1000f, 1600f);
            var cards = (RectTransform)Kit.Go("contentParent", scroll.transform, true, typeof(VerticalLayoutGroup), typeof(ContentSizeFitter)).transform;
            // Anchoring and pivoting the content at its top centre keeps the first card at the top
            // as the content grows downward.
            cards.anchorMin = cards.anchorMax = cards.pivot = new Vector2(0.5f, 1f);
            // PreferredSize lets the content's height follow the vertical layout, so each added
            // card lengthens the scrollable area.
            cards.GetComponent<ContentSizeFitter>().verticalFit = ContentSizeFitter.FitMode.PreferredSize;
            scroll.content = cards;
            // The scroll view serves as its own viewport, and horizontal scrolling is turned off.
            scroll.viewport = (RectTransform)scroll.transform;
            scroll.horizontal = false;
            // Both new objects are set back into the controller's fields by name, replacing the
            // ones removed above.
            Kit.Set(notifications, "scrollRect", scroll);
            Kit.Set(notifications, "contentParent", cards);
        }

        /// <summary>The tab buttons of the tournament list and the free-play list, one per category.</summary>
        static void Tabs(TournamentListingController listing, FreePlayController freePlay)
        {
            // One button is made per TournamentCategory value. Each has Selected and Unselected
            // children for its two looks.
            var row = Kit.Go("Tabs", listing.transform, true);
            Kit.Set(listing, "tabs", Enum.GetValues(typeof(TournamentListingController.TournamentCategory)).Cast<TournamentListingController.TournamentCategory>()
                .Select(c =>
                {
                    var tab = Kit.Go(c + "Tab", row.transform, true, typeof(Button));
                    return new TournamentListingController.TabUI
                    {
                        category = c,
                        tabButton = tab.GetComponent<Button>(),
                        selectedObject = Kit.Go("Selected", tab.transform, true),
                        unselectedObject = Kit.Go("Unselected", tab.transform, true),
                    };
                }).ToList());
            var freeRow = Kit.Go("Tabs", freePlay.transform, true);
            // Distinct drops repeated values, which Enum.GetValues returns for enum names that
            // share a value. For example, two names both equal to 1 would yield a single tab.
            Kit.Set(freePlay, "tabs", Enum.GetValues(typeof(FreePlayCategory)).Cast<FreePlayCategory>().Distinct()
                .Select(c =>
                {
                    var tab = Kit.Go(c + "Tab", freeRow.transform, true, typeof(Button));
                    // A free-play tab shows selection through a single Highlight child rather than
                    // a selected and unselected pair.
                    return new FreePlayController.TabUI { category = c, tabButton = tab.GetComponent<Button>(), orangeHighlight = Kit.Go("Highlight", tab.transform, true) };
                }).ToList());
        }

        /// <summary>The leaderboard's list view (the pinned rank card measures its rows against it) and its date filter's options.</summary>
        static void Leaderboard(LeaderboardUIScript board)
        {
            // The viewport is an active child created inside the leaderboard's existing scroll
            // view.
            board.scrollRect.viewport = Kit.Go("Viewport", board.scrollRect.transform, true).GetComponent<RectTransform>();
            // The pinned card's player button is wired to OnClickPlayerCard by name.
            InspectorClick.Wire(board.pinnedCardUI.playerButton, board.pinnedCardUI, nameof(LeaderboardCardUI.OnClickPlayerCard));
            // The dropdown options appear in the order Overall, Weekly, Monthly.
            board.leaderboardDropdown.options = new[] { "Overall", "Weekly", "Monthly" }.Select(t => new TMP_Dropdown.OptionData(t)).ToList();
        }

        /// <summary>The dashboard's asset-download pop-up holds its title, message and buttons, and is hidden until the dashboard shows it.</summary>
        static void AssetDownloadPopup(DashBoardUIScript home)
        {
            // The popup and its five parts are read from the dashboard's fields by name. Each part
            // must be a Component for the cast below.
            var popup = (GameObject)Kit.Get(home, "assetDownloadPopup");
            foreach (string part in new[] { "assetDownloadPopupTitle", "assetDownloadPopupMessage", "assetDownloadPopupDownloadButton", "assetDownloadPopupDownloadButtonText", "assetDownloadPopupCancelButton" })
                ((Component)Kit.Get(home, part)).transform.SetParent(popup.transform, false);
            // Hiding the popup after the re-parenting hides all five parts with it.
            popup.SetActive(false);
        }

        /// <summary>The notification channel toggles of the settings and edit-profile screens, wired to their handlers as in the Inspector.</summary>
        static void ChannelToggles(SettingScreenController settings, EditProfileScreenController edit)
        {
            // Each toggle's value change goes to its own screen's handler. The settings and
            // edit-profile screens each wire their own three toggles.
            settings.pushNotificationToggle.onValueChanged.AddListener(settings.OnPushToggleChanged);
            settings.smsNotificationToggle.onValueChanged.AddListener(settings.OnSmsToggleChanged);
            settings.emailNotificationToggle.onValueChanged.AddListener(settings.OnEmailToggleChanged);
            edit.pushNotificationToggle.onValueChanged.AddListener(edit.OnPushToggleChanged);
            edit.smsNotificationToggle.onValueChanged.AddListener(edit.OnSmsToggleChanged);
            edit.emailNotificationToggle.onValueChanged.AddListener(edit.OnEmailToggleChanged);
        }

        /// <summary>The six one-digit boxes of the OTP screen or of the older sign-in's OTP panel.</summary>
        static TMP_InputField[] OtpBoxes(Component otp)
        {
            // The boxes go under one OTPBoxes row created on the given object.
            var row = Kit.Go("OTPBoxes", otp.transform, true);
            // Range(1, 6) yields 1 through 6, giving six boxes named OTPBox1 to OTPBox6, each with
            // an Image and a TMP_InputField.
            return Enumerable.Range(1, 6)
                .Select(i => Kit.Go("OTPBox" + i, row.transform, true, typeof(Image), typeof(TMP_InputField)).GetComponent<TMP_InputField>()).ToArray();
        }

        /// <summary>The buttons of the update and account-alert popups, wired to their scripts as the Inspector wires them
        /// (added after the fill, which would hand a scene's Button to every unset Button field).</summary>
        static void PopupButtons(List<PopupMapping> popups)
        {
            // The local Add helper creates a named button under a popup and returns its Button.
            Button Add(Component popup, string name) => Kit.Go(name, popup.transform, true, typeof(Button)).GetComponent<Button>();
            var soft = Popup(popups, UIPopup.forceUpdatePopupForSoft).GetComponent<ForceUpdatePopupUIScript>();
            // The soft update popup gets both an update and a skip button. Skip calls the script's
            // CancelButtonClick.
            Add(soft, "UpdateButton").onClick.AddListener(soft.UpdateButtonClick);
            Add(soft, "SkipButton").onClick.AddListener(soft.CancelButtonClick);
            var force = Popup(popups, UIPopup.forceUpdatePopupForForce).GetComponent<ForceUpdatePopupUIScript>();
            // The force update popup gets only an update button, with no way to skip.
            Add(force, "UpdateButton").onClick.AddListener(force.UpdateButtonClick);
            var alert = Popup(popups, UIPopup.deleteAccountAlertPopup).GetComponent<DeleteAccountAlertPopupUIScript>();
            Add(alert, "CloseButton").onClick.AddListener(alert.CloseBtnClick);
            var window = Popup(popups, UIPopup.windowModePopup).GetComponent<WindowPopUpController>();
            // The window popup's start button already exists from the fill, so here it only
            // receives its click listener.
            window.startMatchButton.onClick.AddListener(window.OnClickStartMatch);
        }

        /// <summary>The driving-style labels; the create-profile screen sends the chosen one's text.</summary>
        static void DrivingStyles(CreateProfileController profile)
        {
            // These texts are what the create-profile screen sends as the chosen driving style, so
            // changing a label changes the value sent.
            profile.rookieText.text = "Rookie";
            profile.skilledText.text = "Skilled";
            profile.expertText.text = "Expert";
            profile.legendText.text = "Legend";
        }

        /// <summary>One tab button per bottom-bar tab, with its selected and unselected look.</summary>
        static void BottomTabs(BottomNavigationController bottom)
        {
            var items = new List<BottomNavigationController.NavigationItem>();
            // One entry is made per NavigationTab value, each with its own button and Selected and
            // Unselected children.
            foreach (BottomNavigationController.NavigationTab tab in Enum.GetValues(typeof(BottomNavigationController.NavigationTab)))
            {
                // Customize gets no entry here, so it is the one value without a bottom-bar tab.
                if (tab == BottomNavigationController.NavigationTab.Customize) continue;   // the customize button opens the garage/driver panel
                var button = Kit.Go(tab + "Tab", bottom.transform, true, typeof(Button));
                items.Add(new BottomNavigationController.NavigationItem
                {
                    tabType = tab,
                    clickButton = button.GetComponent<Button>(),
                    selectedState = Kit.Go("Selected", button.transform, true),
                    unselectedState = Kit.Go("Unselected", button.transform, true),
                });
            }
            // The whole list replaces the controller's navigationItems field, set by name.
            Kit.Set(bottom, "navigationItems", items);
        }
    }
}
