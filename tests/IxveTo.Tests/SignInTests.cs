using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using GameServer;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.PixelFormats;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;
using static NavigationDirector;

namespace IxveTo.Tests
{
    /// <summary>
    /// The start and sign-in flows run from the Player's start against the game server stand-in, as a user runs them from the
    /// console: the buttons a scene wires in Unity's Inspector are pressed with `call`.
    /// </summary>
    public class SignInTests
    {
        /// <summary>From the first launch to the login screen (splash, splash ad, welcome carousel).</summary>
        static void ToLogin(GameRun game)
        {
            game.ShowUntil("ScreenCanvas/welcomeScreen/");
            game.Send("call WelcomeScreenFadeScript.OnPlayBtnClicked");
            game.ShowUntil("ScreenCanvas/loginScreen/phoneInput");
        }

        static void SignIn(GameRun game, string phoneOrEmail)
        {
            game.Send("type phoneInput " + phoneOrEmail);
            game.Send("call LoginScreenScript.OnSignInClicked");
            game.WaitFor("StartCountdown called");
            game.ShowUntil("ScreenCanvas/OTPScreen/OTPBoxes/OTPBox6");
        }

        /// <summary>The right arrow key, which moves the garage and driver carousels to the next one.</summary>
        static void NextOnKeyboard(GameRun game)
        {
            game.Send("key RightArrow down");
            game.Send("wait 0.1");
            game.Send("key RightArrow up");
        }

        /// <summary>Types the code digit by digit and presses Verify: the tap takes the selection off the last box as a
        /// finger does, and after the frames a finger takes `call` runs the handler the Inspector wires to the button
        /// (TMPInputFieldKeyboardCancelFix watches the last box until a frame sees it let go).</summary>
        static void Verify(GameRun game, string otp)
        {
            for (int i = 0; i < otp.Length; i++) game.Send($"type OTPBox{i + 1} {otp[i]}");
            game.Send("tap OTPScreen/verifyBtn");
            game.Send("wait 0.1");
            game.Send("call OTPScreenScript.OnVerifyClicked");
        }

        /// <summary>A new user signs up by phone. A malformed number is refused on screen and sends nothing;
        /// a good one registers and opens the OTP screen; a wrong code shows the error; a resent code replaces the
        /// first one and opens profile creation.</summary>
        [Fact]
        public async Task New_user_signs_up_by_phone_and_verifies_the_otp()
        {
            await using var game = await GameRun.StartAsync();
            game.WaitFor("Opening Ads Screen");
            ToLogin(game);

            game.Send("type phoneInput 12345");
            var refused = game.ShowUntil("ScreenCanvas/loginScreen/errorTextObject/errorText");
            Assert.Contains(refused, l => l.Contains("errorText") && l.Contains("\"Enter a valid phone number.\""));
            Assert.Contains(refused, l => l.StartsWith("ScreenCanvas/loginScreen/signInBtn") && l.Contains("interactable=false"));
            game.Send("call LoginScreenScript.OnSignInClicked");
            game.WaitFor("[Login] Click blocked");
            Assert.Null(game.Server.LastOtp("12345"));

            SignIn(game, "9123456789");
            var otpScreen = game.Show();
            Assert.Contains(otpScreen, l => l.StartsWith("ScreenCanvas/OTPScreen/topPhoneNoText") && l.Contains("+91 ******6789"));
            Assert.DoesNotContain(otpScreen, l => l.StartsWith("ScreenCanvas/loginScreen/"));
            string first = game.Server.LastOtp("9123456789");
            Assert.NotNull(first);

            Verify(game, first == "000000" ? "111111" : "000000");
            var wrong = game.ShowUntil("Incorrect OTP. Please try again.");
            Assert.Contains(wrong, l => l.StartsWith("ScreenCanvas/OTPScreen/OTPBoxes/OTPBox1") && l.Contains("\"\""));

            game.Send("call OTPScreenScript.OnResendOtpClicked");
            game.WaitFor("Resend Success");
            string second = game.Server.LastOtp("9123456789");
            Assert.NotEqual(first, second);
            Verify(game, second);
            game.WaitFor("Navigating to: Create Profile");
            var profile = game.ShowUntil("ScreenCanvas/createProfileScreen/nickNameInput");
            Assert.DoesNotContain(profile, l => l.StartsWith("ScreenCanvas/OTPScreen/"));
            lock (game.Server.State.Gate)
                Assert.True(game.Server.State.Data.players.Single(p => p.phone == "9123456789").logged_in);
        }

        /// <summary>A deleted account is refused by the server (NOT_ALLOWED) with the delete-account alert;
        /// an inactive one signs in but the splash answer after the OTP opens that alert, whose close logs out; a
        /// returning user signing in by e-mail goes on past profile creation to the car download.</summary>
        [Fact]
        public async Task Returning_users_go_on_and_closed_accounts_get_the_alert()
        {
            await using var game = await GameRun.StartAsync(seed =>
            {
                seed.players.Single(p => p.id == "usr-ben").deleted = true;
                seed.players.Single(p => p.id == "usr-chen").status = "inactive";
            });
            ToLogin(game);

            game.Send("type phoneInput 9000000002");
            game.Send("call LoginScreenScript.OnSignInClicked");
            game.ShowUntil("Popups/deleteAccountAlertPopup/CloseButton");
            Assert.Null(game.Server.LastOtp("9000000002"));
            game.Send("tap deleteAccountAlertPopup/CloseButton");
            var loggedOut = game.ShowUntil("ScreenCanvas/loginScreen/phoneInput [TMP_InputField] \"\"");
            Assert.DoesNotContain(loggedOut, l => l.StartsWith("Popups/deleteAccountAlertPopup/"));

            SignIn(game, "9000000003");
            Verify(game, game.Server.LastOtp("9000000003"));
            game.WaitFor("Opening Delete Account Popup");
            game.ShowUntil("Popups/deleteAccountAlertPopup/CloseButton");
            game.Send("tap deleteAccountAlertPopup/CloseButton");
            game.ShowUntil("ScreenCanvas/loginScreen/phoneInput [TMP_InputField] \"\"");

            SignIn(game, "ava@example.com");
            Assert.Contains(game.Show(), l => l.StartsWith("ScreenCanvas/OTPScreen/topMailText") && l.Contains("a**@example.com"));
            Verify(game, game.Server.LastOtp("ava@example.com"));
            game.WaitFor("User Status: EXISTING");
            game.WaitFor("Redirecting player to Car Downloading screen");
            Assert.DoesNotContain(game.Show(), l => l.StartsWith("ScreenCanvas/createProfileScreen/") || l.StartsWith("ScreenCanvas/OTPScreen/"));
            string prefs = File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json"));
            Assert.Contains("usr-ava", prefs);
        }

        /// <summary>A new user creates the profile (a taken nickname refused, a free one ticked, an avatar
        /// picked from an image file and uploaded, the country and state found from the device's region), then
        /// downloads the cars, picks one, downloads the drivers, picks one, sees the onboarding summary and reaches
        /// the dashboard; the next launch on that device goes straight to the dashboard.</summary>
        [Fact]
        public async Task New_user_creates_the_profile_and_is_onboarded()
        {
            await using var game = await GameRun.StartAsync();
            ToLogin(game);
            SignIn(game, "9123400001");
            Verify(game, game.Server.LastOtp("9123400001"));
            game.ShowUntil("ScreenCanvas/createProfileScreen/nickNameInput");

            game.Send("type nickNameInput AvaR");
            var taken = game.ShowUntil("nicknameErrorImage/nicknameErrorText");
            Assert.Contains(taken, l => l.Contains("\"Nick name already exists\""));
            game.Send("type nickNameInput ZedRacer");
            game.WaitFor("[CreateProfile] Nickname is available!");
            game.Send("type playerNameInput Zed Tester");
            var ready = game.ShowUntil("ScreenCanvas/createProfileScreen/playerNameInput [TMP_InputField] \"Zed Tester\"");
            Assert.DoesNotContain(ready, l => l.Contains("nicknameErrorText"));
            Assert.Contains(ready, l => l == "ScreenCanvas/createProfileScreen/saveProfileBtn [Button]");

            using (var picture = new Image<Rgba32>(256, 256, new Rgba32(200, 40, 40)))
                picture.SaveAsPng(Path.Combine(game.DataPath, "avatar.png"));
            game.Send("call CreateProfileController.OpenImagePopup");
            game.ShowUntil("imageSelectionPopup/galleryBtn");
            game.Send("tap galleryBtn");
            game.ShowUntil("InProcessFileBrowser/Panel/SearchRow");
            game.Send("type SearchRow avatar");
            game.ShowUntil("[Button] \"avatar.png\"");
            game.Send("tap Row");
            string avatar = game.WaitFor("[UploadUserProfileAPI] New Avatar URL:").Split("URL:")[1].Trim();
            Assert.Single(game.Server.State.Uploads);

            game.Send("call CreateProfileController.OnExpertClicked");
            game.Send("tap saveProfileBtn");
            game.WaitFor("[UpdateProfileAPI] Car update needed");
            lock (game.Server.State.Gate)
            {
                var zed = game.Server.State.Data.players.Single(p => p.phone == "9123400001");
                Assert.Equal(("Zed Tester", "ZedRacer", "expert", avatar), (zed.player_name, zed.nick_name, zed.driving_style, zed.avatar_url));
                Assert.Equal(("c-in", "s-ka"), (zed.country_id, zed.state_id));
            }

            game.Send("call CarDriverDownloadingUIScript.DownloadNowBtnClickForCarScreen_1");
            game.ShowUntil("ScreenCanvas/carAssetDownloadCompleteScreen/goToGarageButton", 120);
            Assert.True(File.Exists(Path.Combine(game.DataPath, "GameAssets", "Cars", "core_f1-75_car_low")));
            game.Send("call CarDriverDownloadingUIScript.GoToGarageBtnClickForScreen");
            game.WaitFor("OnLoadingFinished");
            Assert.Contains(game.ShowUntil("[Button] \"F1-75-V 0.2\""), l => l.Contains("carModelNameTxt") && l.Contains("\"F1-75-V 0.1\""));
            NextOnKeyboard(game);
            game.WaitFor("SelectModel: F1-75-V 0.2");
            game.WaitFor("OnLoadingFinished");
            Assert.Contains(game.Show(), l => l == "ScreenCanvas/carGaragescreen/carModelNameTxt [TextMeshProUGUI] \"F1-75-V 0.2\"");
            game.Send("call CarShowroomUIScript.ContinueBtnClick");
            game.WaitFor("SetCarSelected : True");

            game.Send("call CarDriverDownloadingUIScript.DownloadNowBtnClickForDriverScreen_1");
            game.ShowUntil("ScreenCanvas/driverAssetDownloadCompleteScreen/driverSelectionButton", 120);
            game.Send("call CarDriverDownloadingUIScript.ChooseYourDriverBtnClick");
            game.WaitFor("Back button interactable set to TRUE (Driver)");
            Assert.Contains(game.ShowUntil("[Button] \"Mia Stone\""), l => l.Contains("driverNameText") && l.Contains("\"Lando White\""));
            NextOnKeyboard(game);
            game.WaitFor("Starting Core-Optimized Load");
            game.WaitFor("Back button interactable set to TRUE (Driver)");
            Assert.Contains(game.Show(), l => l == "ScreenCanvas/driverSelectionScreen/driverNameText [TextMeshProUGUI] \"Mia Stone\"");
            game.Send("tap driverSelectionScreen/continueBtn");

            var summary = game.ShowUntil("ScreenCanvas/OnboardingCarouselScreen/");
            Assert.Contains(summary, l => l.Contains("OnboardingCarouselScreen/nickNameTxt") && l.Contains("\"ZedRacer\""));
            Assert.Contains(summary, l => l.Contains("OnboardingCarouselScreen/carName") && l.Contains("\"F1-75-V 0.2\""));
            Assert.Contains(summary, l => l.Contains("OnboardingCarouselScreen/driverName") && l.Contains("\"Mia Stone\""));
            lock (game.Server.State.Gate)
            {
                var zed = game.Server.State.Data.players.Single(p => p.phone == "9123400001");
                Assert.Equal(("car-f175-v2", "drv-mia-stone"), (zed.car_id, zed.driver_id));
            }
            game.Send("call OnboardingCompletedController.OnFinishClicked");
            game.ShowUntil("ScreenCanvas/dashBoardScreen/playerName [TextMeshProUGUI] \"Zed Tester\"");

            await using var again = game.Relaunch();
            again.WaitFor("Going directly to Dashboard");
            var second = again.ShowUntil("ScreenCanvas/dashBoardScreen/playerName [TextMeshProUGUI] \"Zed Tester\"");
            Assert.DoesNotContain(second, l => l.StartsWith("ScreenCanvas/welcomeScreen/") || l.StartsWith("ScreenCanvas/loginScreen/"));
        }

        /// <summary>The older sign-in panels (shown with the Player's --older-sign-in option): e-mail and password
        /// with a wrong password, an unknown e-mail and the right password; a phone OTP refused for an unknown number, sent
        /// to a known one and typed into the panel's boxes (a wrong code refused, the resent one verified); a phone sign-up
        /// opening the OTP screen; an e-mail sign-up whose password then logs in; a guest login.</summary>
        [Fact]
        public async Task Older_sign_in_panels_log_in_by_password_phone_otp_and_as_guest()
        {
            await using var game = await GameRun.StartAsync(seed => seed.players.Single(p => p.id == "usr-ava").password = "Racing@2024", "--older-sign-in");
            game.ShowUntil("ScreenCanvas/welcomeScreen/");
            const string Error = "ScreenCanvas/OtherSignIn/LoginEmailController/errorTextObject/errorText [TextMeshProUGUI] ";

            game.Send("type LoginEmailController/emailInput ava@example.com");
            game.Send("type LoginEmailController/passwordInput Wrong@2024");
            game.Send("tap LoginEmailController/signInBtn");
            game.ShowUntil(Error + "\"Incorrect password. Please try again.\"");
            game.Send("type LoginEmailController/emailInput nobody@example.com");
            game.Send("tap LoginEmailController/signInBtn");
            game.ShowUntil(Error + "\"User not found. Please register.\"");
            game.Send("type LoginEmailController/emailInput ava@example.com");
            game.Send("type LoginEmailController/passwordInput Racing@2024");
            game.Send("tap LoginEmailController/signInBtn");
            game.WaitFor("[LoginEmail] Login successful");
            Assert.Contains("usr-ava", File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json")));

            game.Send("type LoginPhoneController/phoneInput 9555555555");
            game.Send("tap LoginPhoneController/signInBtn");
            game.ShowUntil("LoginPhoneController/errorTextObject/errorText [TextMeshProUGUI] \"This phone number is not registered. Please sign up.\"");
            game.Send("type LoginPhoneController/phoneInput 9000000002");
            game.Send("tap LoginPhoneController/signInBtn");
            game.ShowUntil("ScreenCanvas/OtherSignIn/PhoneOTPVerification/topPhoneNoText [TextMeshProUGUI] \"+91 ******0002\"");
            void TypeCode(string code)
            {
                for (int i = 0; i < code.Length; i++) game.Send($"type PhoneOTPVerification/OTPBoxes/OTPBox{i + 1} {code[i]}");
            }
            string first = game.Server.LastOtp("9000000002");
            TypeCode(first == "000000" ? "111111" : "000000");
            const string Verify = "ScreenCanvas/OtherSignIn/PhoneOTPVerification/verifyBtn [Button]";
            game.ShowWhen(shown => shown.Contains(Verify), Verify + " interactable");
            game.Send("call PhoneOTPVerification.OnVerifyClicked");
            game.ShowUntil("ScreenCanvas/OtherSignIn/PhoneOTPVerification/phoneErrorText [TextMeshProUGUI] \"Incorrect OTP. Please try again.\"");
            game.Send("call PhoneOTPVerification.OnResendOtpClicked");
            game.WaitFor("[OTP] Resending code to");
            game.WaitFor("OTP Sent Successfully");
            TypeCode(game.Server.LastOtp("9000000002"));
            game.Send("call PhoneOTPVerification.OnVerifyClicked");
            game.WaitFor("User Status: EXISTING");
            Assert.Contains("usr-ben", File.ReadAllText(Path.Combine(game.DataPath, "playerprefs.json")));

            game.Send("type PhoneSignUpController/phoneInputField 9123456789");
            game.Send("tap PhoneSignUpController/agreementToggle");
            game.Send("call PhoneSignUpController.OnSendOtpClicked");
            game.ShowUntil("ScreenCanvas/OTPScreen/topPhoneNoText [TextMeshProUGUI] \"+91 ******6789\"");
            Assert.NotNull(game.Server.LastOtp("9123456789"));

            game.Send("type EmailSignUpController/emailInput new@example.com");
            game.Send("type EmailSignUpController/passwordInput Signup@2024");
            game.Send("type EmailSignUpController/confirmPasswordInput Signup@2024");
            game.Send("tap EmailSignUpController/agreementToggle");
            game.Send("call EmailSignUpController.OnSendOtpClicked");
            game.WaitFor("Registration Success");
            game.Send("type LoginEmailController/emailInput new@example.com");
            game.Send("type LoginEmailController/passwordInput Signup@2024");
            game.Send("tap LoginEmailController/signInBtn");
            game.WaitFor("[LoginEmail] Login successful");

            game.Send("call AuthEntryController.OnGuestClicked");
            game.WaitFor("Entering Dashboard as Guest");
            lock (game.Server.State.Gate)
                Assert.Single(game.Server.State.Data.players, p => p.role == "guest" && p.logged_in);
        }

        /// <summary>A server version above the app's opens the update popup and holds the start there; the soft
        /// one can be skipped (the start goes on to the welcome screen), the force one only leads to the store page.</summary>
        [Theory]
        [InlineData("soft")]
        [InlineData("force")]
        public async Task Newer_server_version_opens_the_update_popup(string mode)
        {
            await using var game = await GameRun.StartAsync(seed =>
            {
                seed.settings.app_version = "1.0.1";
                seed.settings.app_release_mode = mode;
            });
            game.WaitFor("Update popup active - deferring navigation");
            string popup = mode == "soft" ? "Popups/forceUpdatePopupForSoft/" : "Popups/forceUpdatePopupForForce/";
            var shown = game.ShowUntil(popup + "UpdateButton");
            Assert.Contains(shown, l => l.StartsWith("ScreenCanvas/splashScreen/"));

            if (mode == "soft")
            {
                game.Send("tap forceUpdatePopupForSoft/SkipButton");
                var welcome = game.ShowUntil("ScreenCanvas/welcomeScreen/");
                Assert.DoesNotContain(welcome, l => l.StartsWith(popup));
            }
            else
            {
                game.Send("tap forceUpdatePopupForForce/UpdateButton");
                game.WaitFor("https://zenlemex.example/");
                var held = game.Show();
                Assert.Contains(held, l => l.StartsWith(popup + "UpdateButton"));
                Assert.DoesNotContain(held, l => l.StartsWith("ScreenCanvas/welcomeScreen/"));
            }
        }
    }

    /// <summary>
    /// The rules the start and sign-in flows rest on, run on the game's own classes in this process: the login
    /// field's phone/e-mail rule, the order in which StartupFlowController picks the next screen, and the version
    /// comparison that opens the update popups.
    /// </summary>
    [Collection("Engine")]
    public class SignInRuleTests : IDisposable
    {
        readonly string _data = Path.Combine(Path.GetTempPath(), "ixveto-rules-" + Guid.NewGuid().ToString("N"));
        readonly string _oldData = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");

        public SignInRuleTests()
        {
            // PlayerPrefs (the onboarding flags) live in this test's own data folder.
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _data);
            Host.Reset();
            PlayerPrefs.DeleteAll();
        }

        public void Dispose()
        {
            Host.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", _oldData);
            try { Directory.Delete(_data, true); } catch (Exception) { }
        }

        static T Child<T>(Transform parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            return go.AddComponent<T>();
        }

        /// <summary>What is typed into the login field is lowercased and capped at 15 digits; Sign In opens for
        /// 6-15 digits or an e-mail address, anything else says which of the two it fails.</summary>
        [Theory]
        [InlineData("9876543210", "9876543210", true, null)]
        [InlineData("123456", "123456", true, null)]
        [InlineData("12345", "12345", false, "Enter a valid phone number.")]
        [InlineData("98765432101234567", "987654321012345", true, null)]
        [InlineData("Ava.Rossi@Example.COM", "ava.rossi@example.com", true, null)]
        [InlineData("ava@mail.example.co.uk", "ava@mail.example.co.uk", true, null)]
        [InlineData("ava@example", "ava@example", false, "Enter a valid email address.")]
        [InlineData("+919876543210", "+919876543210", false, "Enter a valid email address.")]
        [InlineData("", "", false, null)]
        public void Login_field_takes_a_phone_number_or_an_email(string typed, string kept, bool signInOpen, string error)
        {
            var screen = new GameObject("loginScreen");
            screen.SetActive(false);
            var login = screen.AddComponent<LoginScreenScript>();
            login.phoneInput = Child<TMP_InputField>(screen.transform, "phoneInput");
            login.signInBtn = Child<Button>(screen.transform, "signInBtn");
            login.errorTextObject = new GameObject("errorTextObject");
            login.errorTextObject.transform.SetParent(screen.transform, false);
            login.errorText = Child<TextMeshProUGUI>(login.errorTextObject.transform, "errorText");
            screen.SetActive(true);
            Host.Frame();

            login.phoneInput.text = typed;

            Assert.Equal(kept, login.phoneInput.text);
            Assert.Equal(signInOpen, login.signInBtn.interactable);
            Assert.Equal(error != null, login.errorTextObject.activeSelf);
            if (error != null) Assert.Equal(error, login.errorText.text);
        }

        /// <summary>The MainMenuScene pieces CheckFlow reads: the session, the data bag and the navigation with one
        /// empty object per screen and popup.</summary>
        static NavigationDirector Hub()
        {
            new GameObject("GameSessionManager").AddComponent<GameSessionManager>();
            new GameObject("GameData").AddComponent<GameData>();
            var hub = new GameObject("MainMenu");
            hub.SetActive(false);
            var navigation = hub.AddComponent<NavigationDirector>();
            navigation.screenCanvas = Child<Canvas>(hub.transform, "ScreenCanvas");
            navigation.popupCanvas = Child<Canvas>(hub.transform, "Popups");
            navigation.screenDatabase = Enum.GetValues(typeof(UIScreen)).Cast<UIScreen>().Distinct()
                .Select(id => new ScreenMapping { screenID = id, screenGameObject = Panel(id.ToString(), navigation.screenCanvas.transform) }).ToList();
            navigation.popupDatabase = Enum.GetValues(typeof(UIPopup)).Cast<UIPopup>().Distinct()
                .Select(id => new PopupMapping { popupID = id, popupGameObject = Panel(id.ToString(), navigation.popupCanvas.transform) }).ToList();
            hub.SetActive(true);
            // Each session starts with the ads not yet shown and no flow waiting on a popup.
            foreach (string flag in new[] { "adsShownInThisSession", "startupFlowPendingResume" })
                typeof(StartupFlowController).GetField(flag, BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            return navigation;
        }

        static GameObject Panel(string name, Transform parent)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent, false);
            go.SetActive(false);
            return go;
        }

        static UIScreen Shown(NavigationDirector navigation) =>
            Enum.GetValues(typeof(UIScreen)).Cast<UIScreen>().Single(navigation.IsScreenActive);

        /// <summary>The screen CheckFlow opens from the onboarding flags (welcome, profile, car, driver) and the
        /// session (a new user's flow, is_new_user, a driver update waiting), checked in that order.</summary>
        [Theory]
        [InlineData("", false, 1, false, UIScreen.welcomeScreen)]
        [InlineData("WELCOME_DONE", false, 1, false, UIScreen.loginScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE", false, 1, true, UIScreen.dashBoardScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE", true, 1, true, UIScreen.carAssetDownloadCompleteScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE", true, 0, true, UIScreen.driverDownloadingScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE", true, 0, false, UIScreen.dashBoardScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE CAR_SELECTED", true, 1, true, UIScreen.driverAssetDownloadCompleteScreen)]
        [InlineData("WELCOME_DONE PROFILE_DONE CAR_SELECTED DRIVER_SELECTED", true, 1, false, UIScreen.dashBoardScreen)]
        public void Startup_flow_opens_the_first_step_not_yet_done(string flags, bool newUserFlow, int isNewUser, bool driverUpdate, UIScreen expected)
        {
            var navigation = Hub();
            foreach (string flag in flags.Split(' ', StringSplitOptions.RemoveEmptyEntries)) PlayerPrefs.SetInt(flag, 1);
            GameSessionManager.Instance.isNewUserFlowActive = newUserFlow;
            GameSessionManager.Instance.isDriverUpdateNeeded = driverUpdate;
            GameData.Instance.playerRegistrationDetailscheck.data.is_new_user = isNewUser;

            StartupFlowController.CheckFlow();

            Assert.Equal(expected, Shown(navigation));
            bool finished = flags.Contains("DRIVER_SELECTED");
            Assert.Equal(finished, AppSessionManager.IsOnboardingCompleted());
        }

        /// <summary>An open update popup holds the flow until it closes; the splash ads come once per
        /// session before the welcome screen; a return from a race goes back to its source screen first.</summary>
        [Fact]
        public void Update_popup_holds_the_flow_and_ads_come_once()
        {
            var navigation = Hub();
            GameData.Instance.AdUrls.Add("http://127.0.0.1/files/images/ads/one.png");
            navigation.OpenPopup(UIPopup.forceUpdatePopupForSoft);
            var before = Shown(navigation);

            StartupFlowController.CheckFlow();
            Assert.Equal(before, Shown(navigation));

            navigation.ClosePopup(UIPopup.forceUpdatePopupForSoft);
            StartupFlowController.ResumeAfterUpdatePopupClosed();
            Assert.Equal(UIScreen.adsScreen, Shown(navigation));

            StartupFlowController.CheckFlow();
            Assert.Equal(UIScreen.welcomeScreen, Shown(navigation));

            GameSessionManager.Instance.returnToSourceScreen = true;
            GameSessionManager.Instance.gameSourceScreen = "FixtureListingScreen";
            StartupFlowController.CheckFlow();
            Assert.Equal(UIScreen.fixtureListingScreen, Shown(navigation));
            Assert.False(GameSessionManager.Instance.returnToSourceScreen);
        }

        /// <summary>The soft/force update popups open only for a server version strictly above the app's,
        /// compared part by part as numbers; a blank or malformed version never asks for an update.</summary>
        [Theory]
        [InlineData("1.0", "0.0.1", false)]
        [InlineData("1.0", "1.0", false)]
        [InlineData("1.0", "1.0.0.0", false)]
        [InlineData("1.0", "1.0.1", true)]
        [InlineData("1.0", "2", true)]
        [InlineData("1.2", "1.10", true)]
        [InlineData("1.10", "1.9", false)]
        [InlineData("1.0", "", false)]
        [InlineData("1.0", "v2.0", false)]
        public void Server_version_above_the_app_asks_for_an_update(string app, string server, bool update)
        {
            var holder = new GameObject("SplashAPI");
            holder.SetActive(false);
            var splash = holder.AddComponent<SplashAPI>();
            var greater = typeof(SplashAPI).GetMethod("IsServerVersionGreater", BindingFlags.NonPublic | BindingFlags.Instance);

            Assert.Equal(update, (bool)greater.Invoke(splash, new object[] { app, server }));
        }
    }
}
