/*
 * Runs end-to-end tests of the account area of a running game (GameRun). Each test sends text
 * commands ("call", "tap", "type", "wait"), then waits on log lines or on lines describing the
 * shown objects, and checks the in-process server's State and the run's playerprefs.json.
 * SignedInGame starts one seeded, signed-in run that every AccountTests test shares as a class
 * fixture, so screens and data one test changes are still there for the next. Tests that end the
 * session or restart the game start their own run on a fresh data folder and delete it afterwards.
 * EditProfileRulesTests instead builds the edit-profile screen in-process and calls its save
 * directly.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using GameServer;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace IxveTo.Tests
{
    /// <summary>
    /// One signed-in game (Ava Rossi, a returning user, on her dashboard) shared by the account-area tests that keep
    /// the session. Its seed adds what they need: more of Ava's notifications than one page holds, and an organizer
    /// where she is an admin.
    /// </summary>
    public sealed class SignedInGame : IAsyncLifetime
    {
        /// <summary>
        /// Set once in InitializeAsync and handed to AccountTests through its constructor, so every
        /// test in that class drives this same process.
        /// </summary>
        public GameRun Game { get; private set; }

        public async Task InitializeAsync()
        {
            // The seed callback adds twelve practice notifications for usr-ava. They are two days
            // old and a minute apart, in index order, which pushes her list past one page of ten.
            // It also adds an organizer where she has the admin role, which the switch-organizer
            // test expects to see left out.
            Game = await GameRun.StartOnAsync(GameRun.SignedInData(), seed =>
            {
                for (int i = 1; i <= 12; i++)
                    seed.notifications.Add(new Notification
                    {
                        id = "ntf-practice-" + i, user_id = "usr-ava", type = "schedule", title = "Practice session " + i,
                        message = "Practice at Spa.", created_at = State.Iso(DateTime.UtcNow.AddDays(-2).AddMinutes(i)),
                    });
                seed.organizers.Add(new Organizer { id = "org-admin", name = "Admin League", members = { new OrganizerMember { user_id = "usr-ava", role = "admin" } } });
            });
            // Waits up to 120 seconds for the dashboard log line, so the first test starts on a
            // signed-in dashboard.
            AccountTests.WaitForDashboard(Game);
        }

        public async Task DisposeAsync()
        {
            // The path is read before the run is disposed, because the folder is deleted only
            // after the game has stopped. A failed delete is ignored so that cleanup cannot fail
            // the fixture.
            string data = Game.DataPath;
            await Game.DisposeAsync();
            try { Directory.Delete(data, true); } catch (Exception) { }
        }
    }

    /// <summary>Teams, notifications, settings and account, from the Player's own screens.</summary>
    public class AccountTests : IClassFixture<SignedInGame>
    {
        /// <summary>
        /// This is the fixture's run and is shared, so changes made here (the display name, deleted
        /// notifications, settings) carry over to later tests in the class.
        /// </summary>
        readonly GameRun _game;

        public AccountTests(SignedInGame signedIn) { _game = signedIn.Game; }

        /// <summary>
        /// Uses a 120-second limit instead of the usual 30, because a fresh start reaches the
        /// dashboard only after startup and sign-in.
        /// </summary>
        internal static void WaitForDashboard(GameRun game) => game.WaitFor("FLOW : Opening Dashboard Screen", 120);

        /// <summary>Whether a shown line of an object whose path holds <paramref name="path"/> shows <paramref name="text"/>.</summary>
        static bool Shows(List<string> shown, string path, string text) =>
            shown.Any(l => l.Contains(path, StringComparison.Ordinal) && l.EndsWith("\"" + text + "\"", StringComparison.Ordinal));

        /// <summary>
        /// Counts every shown line that contains part. Each item must therefore have exactly one
        /// line matching part for the count to equal the number of items.
        /// </summary>
        static int Count(List<string> shown, string part) => shown.Count(l => l.Contains(part, StringComparison.Ordinal));

        /// <summary>Shows until <paramref name="done"/> holds for what is shown; returns that show.</summary>
        static List<string> ShowWhen(GameRun game, Func<List<string>, bool> ok, string what, int seconds = 30) =>
            game.ShowWhen(ok, what, seconds);

        /// <summary>Calls a method of the scene until it answers <paramref name="answer"/> (screens and pop-ups change over frames).</summary>
        static void Until(GameRun game, string call, string answer)
        {
            // Sends the call repeatedly until its reply ends with the answer, sleeping 300 ms
            // between tries. The deadline is checked only after a try, so at least one try is
            // always made.
            var deadline = DateTime.UtcNow.AddSeconds(30);
            while (true)
            {
                game.Send("call " + call);
                // Only the method name, the text before the first space, goes into the awaited
                // reply. For example, "NavigationDirector.IsPopupActive teamInvitePopup" waits for
                // "called NavigationDirector.IsPopupActive: " and passes on a line ending ":
                // true".
                if (game.WaitFor("called " + call.Split(' ')[0] + ": ").EndsWith(": " + answer)) return;
                if (DateTime.UtcNow > deadline) throw new TimeoutException(call + " never answered " + answer);
                Thread.Sleep(300);
            }
        }

        static void ScreenIs(GameRun game, string screen) => Until(game, "NavigationDirector.GetCurrentScreen", screen);

        static void PopupIs(GameRun game, string popup, bool open) => Until(game, "NavigationDirector.IsPopupActive " + popup, open ? "true" : "false");

        static T OnServer<T>(GameRun game, Func<State, T> read)
        {
            // Holds State.Gate while read runs. Reads must finish their query inside it (ToList,
            // ToArray, Single, Count), because a lazy result would be enumerated after the lock is
            // released.
            lock (game.Server.State.Gate) return read(game.Server.State);
        }

        /// <summary>
        /// Each key maps to an object holding "type" and "value", the shape written at the start of
        /// the logout test.
        /// </summary>
        static JObject Prefs(string dataPath) => JObject.Parse(File.ReadAllText(Path.Combine(dataPath, "playerprefs.json")));

        /// <summary>A team card opens the team's profile (team/get-team-info); each of its four tabs loads its own list.</summary>
        [Fact]
        public void Team_profile_and_its_four_tabs()
        {
            var game = _game;
            // Opens the profile directly by team id instead of through a card tap, then waits
            // until the team name line appears.
            game.Send("call DashBoardUIScript.OnOpenTeamProfileScreen team-apex");
            var profile = game.ShowUntil("teamProfileScreen/teamNameText");
            Assert.True(Shows(profile, "teamProfileScreen/teamNameText", "Apex Racing"));
            // Each player card shows one "[Button]" line for its clone, so three lines means three
            // players.
            Assert.Equal(3, Count(profile, "teamProfileScreen/playerContentParent/TeamProfileUIScript.playerProfilePrefab(Clone) [Button]"));
            foreach (string name in new[] { "Ben Okafor", "Chen Li" })   // Ava's own name is another test's to change
                Assert.True(Shows(profile, "teamProfileScreen/playerContentParent/", name));

            // Each "view all" tap opens one tab. The wait targets that tab's content parent, whose
            // lines appear only after its list has loaded.
            game.Send("tap teamProfileScreen/teamPlayersViewAllButton");
            var players = game.ShowUntil("PlayerInfoTab/teamPlayersContentParent/");
            Assert.Equal(3, Count(players, "PlayerInfoTab/teamPlayersContentParent/TeamPlayerInfoUIScript.teamPlayersPrefab(Clone)/Details/Role "));
            Assert.True(Shows(players, "teamProfileScreen/PlayerInfoTab/teamPlayersContentParent/TeamPlayerInfoUIScript.teamPlayersPrefab(Clone)/Details/Role", "Captain"));

            game.Send("tap teamProfileScreen/topPlayersViewAllButton");
            var top = game.ShowUntil("TopPlayersTab/topPlayersContentParent/");
            // The fastest lap is expected with exactly three decimals, since Shows compares the
            // whole quoted text.
            Assert.True(Shows(top, "teamProfileScreen/TopPlayersTab/topPlayersContentParent/TeamTopPlayersUIScript.topPlayersPrefab(Clone)/Details/RightDetails/FastestLap/Value", "61.400"));

            game.Send("tap teamProfileScreen/topWinsViewAllButton");
            var wins = game.ShowUntil("TopWinningsTab/topWinsContentParent/");
            Assert.True(Shows(wins, "teamProfileScreen/TopWinningsTab/topWinsContentParent/", "Team Clash"));

            game.Send("tap teamProfileScreen/lastWinsViewAllButton");
            var last = game.ShowUntil("LastWinsTab/lastWinsContentParent/");
            Assert.True(Shows(last, "teamProfileScreen/LastWinsTab/lastWinsContentParent/", "Autumn Grand Prix"));
        }

        /// <summary>The team tab's create, join and invite screens follow their buttons; they have no server calls.</summary>
        [Fact]
        public void Team_create_join_and_invite_screens()
        {
            var game = _game;
            // The team tab opens the create-or-join screen. ScreenIs polls because the screen
            // changes over frames.
            game.Send("tap BottomNavigation/MyTeamTab");
            ScreenIs(game, "createOrJoinTeam");

            game.Send("call CreateOrJoinTeamController.OnCreateTeamClick");
            ScreenIs(game, "createTeamScreenParent");
            game.Send("call CreateTeamScreenUIScript.OpenPopupForBanner");
            game.ShowUntil("createTeamScreenParent/imageSelectionPopup/galleryBtn");
            game.Send("tap createTeamScreenParent/imageSelectionPopup/galleryBtn");
            // The gallery button only logs and opens the in-process file browser. Cancelling it
            // picks no banner, and the back call then returns to create-or-join.
            game.WaitFor("Opening Gallery for: CompanyBanner");
            game.ShowUntil("InProcessFileBrowser/Panel/CancelButton");
            game.Send("tap InProcessFileBrowser/Panel/CancelButton");
            game.Send("call CreateTeamScreenUIScript.OnClickBack");
            ScreenIs(game, "createOrJoinTeam");

            game.Send("call CreateOrJoinTeamController.OnJoinTeamClick");
            ScreenIs(game, "teamInivitePlayerScreen");
            game.Send("call TeamInvitePlayerScreenUIScript.OnInivitePlayerClick");
            PopupIs(game, "teamInvitePopup", true);
            // The success click swaps pop-ups: the success pop-up must open and the invite pop-up
            // must close, both checked by polling.
            game.Send("call TeamInvitePopupScript.OnInivitePlayerSuccessClick");
            PopupIs(game, "teamInviteSuccessPopup", true);
            PopupIs(game, "teamInvitePopup", false);
            game.Send("call TeamInviteSuccessPopupScript.OnBackButtonClickInInviteSuccessPopup");
            PopupIs(game, "teamInviteSuccessPopup", false);
            ScreenIs(game, "teamInivitePlayerScreen");

            game.Send("call CreateOrJoinTeamController.OnDummyMyTeamListClick");
            ScreenIs(game, "myTeamInfoListingScreen");
        }

        /// <summary>
        /// The notification list pages by ten as it scrolls to its end, filters by type, opens an item (read on the
        /// server), deletes one and then all.
        /// </summary>
        [Fact]
        public void Notifications_page_filter_read_and_delete()
        {
            var game = _game;
            // The trailing space stops the count from also matching objects whose names continue
            // past "titleText", so each card adds exactly one line.
            const string Card = "notificationItemPrefab(Clone)/titleText ";
            game.Send("call DashBoardUIScript.MenuButton");
            game.Send("call MenuPopupController.GotoNotificationClick");
            // Waits for exactly ten cards, the first page, before any scrolling.
            var first = ShowWhen(game, s => Count(s, Card) == 10, "the first page of ten");
            Assert.True(Shows(first, "notificationListingScreen/scrollRect/contentParent/", "Live Cup starts soon"));

            // Scrolled to the end, the next page comes: the 15 notifications Ava can see.
            game.Send("call ScrollRect.set_verticalNormalizedPosition 0");
            // The call goes to the ScrollRect's property setter. In that stub, 0 puts the
            // content's bottom at the view's bottom, which counts as reaching the end.
            ShowWhen(game, s => Count(s, Card) == 15, "all fifteen after the second page");

            game.Send("tap notificationListingScreen/tabAlert");
            // The alert tab leaves one card, so the taps that follow on
            // "notificationItemPrefab(Clone)" can only hit that card.
            var alerts = ShowWhen(game, s => Count(s, Card) == 1, "the one alert");
            Assert.True(Shows(alerts, "notificationListingScreen/scrollRect/contentParent/", "Autumn Grand Prix results"));

            game.Send("tap notificationListingScreen/scrollRect/contentParent/NotificationListingScreenController.notificationItemPrefab(Clone)/viewDetailsButton");
            var details = game.ShowUntil("ViewNotificationDetailsPopup/panel/title");
            Assert.True(Shows(details, "ViewNotificationDetailsPopup/panel/description", "The results of the Autumn Grand Prix are out."));
            // The read is checked on the server only after the API's success log, since the pop-up
            // shows before the request ends.
            game.WaitFor("[ReadNotificationAPI] Read success");
            Assert.Contains("usr-ava", OnServer(game, s => s.Data.notifications.First(n => n.id == "ntf-autumn").read_by.ToList()));
            game.Send("tap ViewNotificationDetailsPopup/panel/closeButton");

            game.Send("tap notificationListingScreen/scrollRect/contentParent/NotificationListingScreenController.notificationItemPrefab(Clone)/deleteButton");
            game.ShowUntil("DeleteNotificationPopup/panel/deleteButton");
            game.Send("tap DeleteNotificationPopup/panel/deleteButton");
            game.WaitFor("[DeleteNotificationAPI] Delete success");
            // After the delete the alert tab shows no card, and the server records usr-ava in that
            // notification's deleted_by list.
            ShowWhen(game, s => Count(s, Card) == 0, "no alert left");
            Assert.Contains("usr-ava", OnServer(game, s => s.Data.notifications.First(n => n.id == "ntf-autumn").deleted_by.ToList()));

            game.Send("tap notificationListingScreen/tabAll");
            // Back on the All tab, the list reloads its first page of ten out of the fourteen
            // still left.
            ShowWhen(game, s => Count(s, Card) == 10, "the first page again");
            game.Send("tap notificationListingScreen/deleteAllButton");
            game.ShowUntil("DELETE ALL");
            game.Send("tap DeleteNotificationPopup/panel/deleteButton");
            game.WaitFor("[DeleteAllNotificationAPI] Delete all success");
            ShowWhen(game, s => Count(s, Card) == 0, "an empty list");
            // Counts the notifications usr-ava can still see: her own plus those with no user_id,
            // minus any she deleted. For example, fifteen visible with fourteen deleted by "delete
            // all" and one earlier leaves 15 − 15 = 0.
            Assert.Equal(0, OnServer(game, s => s.Data.notifications.Count(n => (n.user_id == "usr-ava" || string.IsNullOrEmpty(n.user_id)) && !n.deleted_by.Contains("usr-ava"))));
        }

        /// <summary>
        /// A push message that arrives in the foreground shows the notification pop-up; a tapped one opens its
        /// tournament (NotificationDataHandler), once per message id.
        /// </summary>
        [Fact]
        public void Push_message_pops_up_and_its_tap_opens_the_tournament()
        {
            var game = _game;
            // A message arriving in the foreground is imitated by calling the receive handler with
            // a JSON payload written in single quotes.
            game.Send("call DesktopPushNotificationManager.OnWindowsNotificationReceived \"{'message_id':'push-1','title':'Live Cup starts soon','body':'Check in for Round 1.','tournament_id':'trn-live-cup'}\"");
            var popup = game.ShowUntil("NotificationPopup/panel/titleText");
            Assert.True(Shows(popup, "NotificationPopup/panel/titleText", "Live Cup starts soon"));
            Assert.True(Shows(popup, "NotificationPopup/panel/messageText", "Check in for Round 1."));
            game.Send("tap NotificationPopup/panel/closeButton");
            // Passes once no line of the pop-up's panel is shown.
            ShowWhen(game, s => Count(s, "NotificationPopup/panel/") == 0, "the pop-up closed");

            // Kept as a constant so the identical message, with the same push-2 id, can be sent
            // twice.
            const string Tap = "call DesktopPushNotificationManager.OnWindowsNotificationInvoked \"{'message_id':'push-2','click_action':'tournament_info','tournament_id':'trn-autumn-gp'}\"";
            game.Send(Tap);
            ScreenIs(game, "viewResultScreen");
            var result = game.ShowUntil("viewResultScreen/viewInfoPanel/tournamentName");
            Assert.True(Shows(result, "viewResultScreen/viewInfoPanel/tournamentName", "Autumn grand prix"));

            // The same message delivered again is not routed a second time.
            game.Send("call NavigationDirector.PushScreen dashBoardScreen");
            game.Send(Tap);
            // Gives the repeated message a second to be routed. ScreenIs then keeps polling, so a
            // switch away from the dashboard would fail by timeout.
            game.Send("wait 1");
            ScreenIs(game, "dashBoardScreen");
        }

        /// <summary>A channel toggle on the settings screen saves the channels on the server (general/update/notification).</summary>
        [Fact]
        public void Channel_toggle_saves_the_preferences()
        {
            var game = _game;
            game.Send("call DashBoardUIScript.MenuButton");
            game.Send("call MenuPopupController.OnClickSettings");
            // Waits until the e-mail toggle shows on, so the tap that follows turns it off.
            game.ShowUntil("settingScreen/emailNotificationToggle [Toggle] isOn=true");
            game.Send("tap settingScreen/emailNotificationToggle");
            game.WaitFor("[UpdateNotificationAPI] Raw Response");
            // The saved channels are the remaining three, without "email", in this order.
            Assert.Equal(new[] { "inapp", "push", "sms" }, OnServer(game, s => s.User("usr-ava").notification.ToArray()));
        }

        /// <summary>Edit profile refuses an empty display name on screen, then saves the new one (general/v2/profile).</summary>
        [Fact]
        public void Edit_profile_refuses_an_empty_name_then_saves()
        {
            var game = _game;
            game.Send("call NavigationDirector.PushScreen profileScreen");
            game.Send("call ProfileScreenController.OnClickEditProfile");
            // Waits until the loaded profile fills the form (its state is shown) before typing, so
            // the load does not overwrite the typed name.
            ShowWhen(game, s => s.Any(l => l.StartsWith("ScreenCanvas/editProfileScreen/stateDropdown") && l.Contains("\"Karnataka\"")), "the profile with its state");

            // Nothing follows the field name and space, so the name field is typed empty.
            game.Send("type editProfileScreen/playerNameInput ");
            game.Send("call EditProfileScreenController.OnClickSave");
            var refused = game.ShowUntil("editProfileScreen/errorMessageText");
            Assert.True(Shows(refused, "editProfileScreen/errorMessageText", "Display Name is required"));
            // After the refusal the server still holds the old name, proving that no request was
            // sent.
            Assert.Equal("Ava Rossi", OnServer(game, s => s.User("usr-ava").player_name));

            game.Send("type editProfileScreen/playerNameInput Ava Rossa");
            game.Send("call EditProfileScreenController.OnClickSave");
            game.WaitFor("Profile Updated Successfully");
            // The shared run now keeps the new name, which is why other tests avoid asserting the
            // user's own name.
            Assert.Equal("Ava Rossa", OnServer(game, s => s.User("usr-ava").player_name));
        }

        /// <summary>The language and time-zone pickers list their choices and show the one picked.</summary>
        [Fact]
        public void Language_and_time_zone_pickers_show_the_pick()
        {
            var game = _game;
            game.Send("call NavigationDirector.PushScreen editProfileScreen");
            game.Send("call EditProfileScreenController.OnClickLanguageButton");
            var languages = game.ShowUntil("LanguagePopup/languageText");
            // Seven language rows are expected, with English shown before any pick.
            Assert.Equal(7, Count(languages, "LanguagePopup/contentParent/LanguagePopupController.languagePrefab(Clone) [Button]"));
            Assert.True(Shows(languages, "editProfileScreen/LanguagePopup/languageText", "English"));
            game.Send("tap LanguagePopup/contentParent/LanguagePopupController.languagePrefab(Clone)");
            // ShowWhen polls until the picked language replaces English in the label.
            ShowWhen(game, s => Shows(s, "editProfileScreen/LanguagePopup/languageText", "Gujarati"), "the language picked");

            game.Send("call EditProfileScreenController.OnClickTimeZoneButton");
            var zones = game.ShowUntil("TimeZonePopup/timeZoneText");
            Assert.True(Shows(zones, "editProfileScreen/TimeZonePopup/timeZoneText", "(GMT +05:30) India Standard Time"));
            game.Send("tap TimeZonePopup/contentParent/TimeZonePopupController.timeZonePrefab(Clone)");
            // The label is expected to change from India Standard Time to Indochina Time after the
            // tap.
            ShowWhen(game, s => Shows(s, "editProfileScreen/TimeZonePopup/timeZoneText", "(GMT +07:00) Indochina Time"), "the time zone picked");
        }

        /// <summary>Contact us refuses a missing subject, then a missing message, and sends a full one (general/contact-us).</summary>
        [Fact]
        public void Contact_us_refuses_missing_fields_then_sends()
        {
            var game = _game;
            game.Send("call DashBoardUIScript.MenuButton");
            game.Send("call MenuPopupController.OnClickContacSupport");
            game.ShowUntil("contactusPopup/submitButton");
            // Submitting the empty form shows the subject error first. Once a subject is typed, it
            // shows the message error.
            game.Send("tap contactusPopup/submitButton");
            Assert.True(Shows(game.ShowUntil("contactusPopup/subjectErrorText"), "contactusPopup/subjectErrorText", "Subject is required"));
            game.Send("type contactusPopup/subjectInput Lap timing");
            game.Send("tap contactusPopup/submitButton");
            Assert.True(Shows(game.ShowUntil("contactusPopup/messageErrorText"), "contactusPopup/messageErrorText", "Message is required"));
            // Both refusals happen on screen only, so the server has stored no contact message
            // yet.
            Assert.Empty(OnServer(game, s => s.ContactMessages.ToList()));

            game.Send("type contactusPopup/messageInput My best lap was not saved.");
            game.Send("tap contactusPopup/submitButton");
            game.ShowUntil("contactusPopup/confirmMessagePopup/OkButton");
            // Single also asserts that exactly one message was stored.
            var sent = OnServer(game, s => s.ContactMessages.Single());
            // A tuple compares title, message, user id and e-mail in one assert.
            Assert.Equal(("Lap timing", "My best lap was not saved.", "usr-ava", "ava@example.com"), (sent.title, sent.message, sent.user_id, sent.email));
            game.Send("call ContactUsScreenController.OnOkButtonClick");
            PopupIs(game, "contactusPopup", false);
        }

        /// <summary>The switch-organizer pop-up lists the user's organizers and their roles, leaving out those she administers.</summary>
        [Fact]
        public void Switch_organizer_lists_the_users_organizers_but_admin_ones()
        {
            var game = _game;
            game.Send("call DashBoardUIScript.MenuButton");
            game.Send("call MenuPopupController.OnClickSwitchOrganizer");
            var list = game.ShowUntil("switchOrganizerPopup/contentParent/");
            Assert.True(Shows(list, "switchOrganizerPopup/contentParent/", "Grid League"));
            Assert.True(Shows(list, "switchOrganizerPopup/contentParent/", "Campus Racing"));
            // The member's role is shown in the row's Location text.
            Assert.True(Shows(list, "switchOrganizerPopup/contentParent/SwitchOrganizerPopupUI.organizerPrefab(Clone)/Layout/Location", "moderator"));
            // The fixture's admin organizer must not appear on any shown line.
            Assert.DoesNotContain(list, l => l.Contains("Admin League"));
            game.Send("tap switchOrganizerPopup/contentParent/SwitchOrganizerPopupUI.organizerPrefab(Clone)/Layout");
            // Tapping a row's layout closes the pop-up, and the test passes once no line under it
            // is shown.
            ShowWhen(game, s => Count(s, "switchOrganizerPopup/") == 0, "the pop-up closed");
        }

        /// <summary>Deleting the account (player/deleting-player) logs out to the login screen.</summary>
        [Fact]
        public async Task Delete_account_then_logout()
        {
            // Uses its own run on a fresh signed-in data folder, because deleting the account ends
            // the session the shared run must keep.
            string data = GameRun.SignedInData();
            try
            {
                // await using stops the game before finally deletes its folder.
                await using var game = await GameRun.StartOnAsync(data);
                WaitForDashboard(game);
                game.Send("tap BottomNavigation/ProfileTab");
                ScreenIs(game, "profileScreen");
                game.Send("call ProfileScreenController.OnDeleteAccountClick");
                game.ShowUntil("DeleteAccountPopup/panel/deleteButton");
                game.Send("tap DeleteAccountPopup/panel/deleteButton");
                game.WaitFor("[LogoutAPI] Logout successful");
                ScreenIs(game, "loginScreen");
                // The server keeps the player record and marks it deleted.
                Assert.True(OnServer(game, s => s.AnyPlayer("usr-ava").deleted));
                // The saved user_id is gone from the device's prefs after the logout.
                Assert.Null(Prefs(data)["user_id"]);
            }
            finally { try { Directory.Delete(data, true); } catch (Exception) { } }
        }

        /// <summary>
        /// Log out (general/logout) returns to the login screen; the session's keys are gone from the device while
        /// the welcome step and the device's settings stay.
        /// </summary>
        [Fact]
        public async Task Logout_clears_the_session_and_returns_to_login()
        {
            string data = GameRun.SignedInData();
            // Before start-up, two keys are added to the prefs file in its type and value shape: a
            // device setting (GameSound 0) that must stay, and a session key (Player_Name) that
            // must go.
            var prefs = Prefs(data);
            prefs["GameSound"] = new JObject { ["type"] = "int", ["value"] = 0 };
            prefs["Player_Name"] = new JObject { ["type"] = "string", ["value"] = "Ava Rossi" };
            File.WriteAllText(Path.Combine(data, "playerprefs.json"), prefs.ToString());
            try
            {
                await using var game = await GameRun.StartOnAsync(data);
                WaitForDashboard(game);
                game.Send("call DashBoardUIScript.MenuButton");
                game.Send("call MenuPopupController.OnClickLogout");
                PopupIs(game, "logoutPopup", true);
                game.Send("call MenuPopupController.ConfirmLogout");
                game.WaitFor("[LogoutAPI] Logout successful");
                var login = game.ShowUntil("loginScreen/phoneInput");
                Assert.DoesNotContain(login, l => l.StartsWith("ScreenCanvas/dashBoardScreen/"));
                // The server has marked usr-ava logged out.
                Assert.False(OnServer(game, s => s.User("usr-ava").logged_in));

                var left = Prefs(data);
                // These session keys must all be gone, including the Player_Name written before
                // start-up.
                foreach (string key in new[] { "user_id", "user_email", "user_phone", "PROFILE_DONE", "Player_Name" })
                    Assert.Null(left[key]);
                // The welcome step stays done, and the sound setting written before start-up is
                // kept at 0.
                Assert.Equal(1, (int)left["WELCOME_DONE"]["value"]);
                Assert.Equal(0, (int)left["GameSound"]["value"]);
            }
            finally { try { Directory.Delete(data, true); } catch (Exception) { } }
        }

        /// <summary>The app settings (graphics quality, FPS, sound, music, display toggles) are kept across a restart, and the
        /// graphics quality picked is the one applied at the next launch.</summary>
        [Fact]
        public async Task App_settings_are_kept_across_a_restart()
        {
            string data = GameRun.SignedInData();
            // Every one of these six toggles is tapped once in the first run, then expected
            // flipped in the second.
            string[] toggles = { "soundOnAndOff", "musicOnAndOff", "rearMirrorToggle", "mapToggle", "speedometerToggle", "leaderboardToggle" };
            try
            {
                List<string> before;
                await using (var game = await GameRun.StartOnAsync(data))
                {
                    WaitForDashboard(game);
                    game.Send("call DashBoardUIScript.MenuButton");
                    game.Send("call MenuPopupController.OnClickSettings");
                    // The screen is captured before any change, to know each toggle's first state.
                    before = game.ShowUntil("settingScreen/graphicsQualityDropdown");
                    game.Send("type settingScreen/graphicsQualityDropdown High");
                    game.Send("type settingScreen/frameRateDropdown 30 FPS");
                    foreach (string toggle in toggles) game.Send("tap settingScreen/" + toggle);
                    // Waits until 30 FPS is shown before the run is disposed, so the changes have
                    // been handled before the game stops.
                    game.ShowUntil("settingScreen/frameRateDropdown [TMP_Dropdown] \"30 FPS\"");
                }

                await using (var game = await GameRun.StartOnAsync(data))
                {
                    // The second run must log the manual override with quality level 2 and 30 FPS,
                    // the values expected for High and 30 FPS.
                    game.WaitFor("[GraphicsSettings] Using manual override -> QualityLevel=2, TargetFPS=30");
                    game.WaitFor("[GraphicsSettings] Applied QualitySettings level = 2");
                    WaitForDashboard(game);
                    game.Send("call DashBoardUIScript.MenuButton");
                    game.Send("call MenuPopupController.OnClickSettings");
                    var after = game.ShowUntil("settingScreen/graphicsQualityDropdown");
                    Assert.Contains(after, l => l.StartsWith("ScreenCanvas/settingScreen/graphicsQualityDropdown") && l.Contains("\"High\""));
                    Assert.Contains(after, l => l.StartsWith("ScreenCanvas/settingScreen/frameRateDropdown") && l.Contains("\"30 FPS\""));
                    foreach (string toggle in toggles)
                    {
                        string was = before.Single(l => l.StartsWith("ScreenCanvas/settingScreen/" + toggle + " "));
                        string now = after.Single(l => l.StartsWith("ScreenCanvas/settingScreen/" + toggle + " "));
                        // Takes the line from "isOn=" to its end and expects the opposite of the
                        // first state. For example, "isOn=true" before must read exactly
                        // "isOn=false", so nothing may follow it on the line.
                        Assert.Equal(was.Contains("isOn=true") ? "isOn=false" : "isOn=true", now.Substring(now.IndexOf("isOn=", StringComparison.Ordinal)));
                    }
                }
            }
            finally { try { Directory.Delete(data, true); } catch (Exception) { } }
        }
    }

    /// <summary>The edit-profile screen's own checks before it saves (EditProfileScreenController.OnClickSave), on a screen built in
    /// this process (so with the other tests of the engine stand-in, one at a time).</summary>
    [Collection("Engine")]
    public class EditProfileRulesTests
    {

        /// <summary>
        /// Each row breaks one field of an otherwise valid form and expects that field's own
        /// message. For example, "SeventeenLetters1" has 17 characters, one over the 16 allowed.
        /// </summary>
        [Theory]
        [InlineData("playerNameInput", "   ", "Display Name is required")]
        [InlineData("nickNameInput", "", "Nickname is required")]
        [InlineData("nickNameInput", "SeventeenLetters1", "Nickname should not exceed 16 characters")]
        [InlineData("emailInput", "ava@example", "Enter valid Email ID")]
        [InlineData("phoneInput", "12345", "Enter valid phone number")]
        [InlineData("discordInput", "ava#0001", "Enter a valid Discord URL")]
        [InlineData("discordInput", "https://discord..gg/apex", "Enter a valid Discord URL")]
        [InlineData("twitchInput", "twitch.tv/abc", "Enter a valid Twitch URL")]
        [InlineData("youtubeInput", "https://youtube.com/watch?v=1", "Enter a valid YouTube URL")]
        [InlineData("instagramInput", "ava.races", "Enter a valid Instagram URL")]
        public void Save_refuses_a_bad_field_on_screen(string field, string value, string error)
        {
            Host.Reset();
            new GameObject("GameData").AddComponent<GameData>();
            var root = new GameObject("editProfileScreen");
            root.SetActive(false);
            var screen = root.AddComponent<EditProfileScreenController>();
            TMP_InputField Input(string name, string text)
            {
                var input = new GameObject(name).AddComponent<TMP_InputField>();
                input.text = text;
                return input;
            }
            // Every field starts valid. The next steps replace only the field the row names.
            screen.playerNameInput = Input("playerNameInput", "Ava Rossi");
            screen.nickNameInput = Input("nickNameInput", "AvaR");
            screen.emailInput = Input("emailInput", "ava@example.com");
            screen.phoneInput = Input("phoneInput", "9000000001");
            screen.bioInput = Input("bioInput", "");
            screen.discordInput = Input("discordInput", "https://discord.gg/apexracing");
            screen.twitchInput = Input("twitchInput", "twitch.tv/ava_races");
            screen.youtubeInput = Input("youtubeInput", "https://youtube.com/@avarossi");
            screen.instagramInput = Input("instagramInput", "https://instagram.com/ava.races");
            screen.errorMessageObject = new GameObject("errorMessageObject");
            screen.errorMessageObject.SetActive(false);
            screen.errorMessageText = new GameObject("errorMessageText").AddComponent<TextMeshProUGUI>();
            ((TMP_InputField)typeof(EditProfileScreenController).GetField(field).GetValue(screen)).text = value;

            // Before this call, the field named by the row was read by reflection and given the
            // row's value, so field must match a public field name of the controller exactly.
            screen.OnClickSave();

            Assert.Equal(error, screen.errorMessageText.text);
            // A refusal must both set the message and show its object, which starts inactive.
            Assert.True(screen.errorMessageObject.activeSelf);
        }
    }
}
