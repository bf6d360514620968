using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace IxveToPlayer
{
    /// <summary>
    /// What the code reads inside the objects its serialized fields point at: a component on the object (a
    /// button's Button, a panel's CanvasGroup), children by index or name, or a parent of its own that it switches
    /// on and off. Applied after the serialized-field fill, to every scene and prefab the Player builds; a rule adds
    /// only what is missing.
    /// </summary>
    internal static class Shapes
    {
        /// <summary>(script, field or field.subfield, rule): "+Type+Type" adds components; "tree:spec" adds children (<see cref="Kit.Tree"/>);
        /// "group:spec" gives the object a parent of its own, with the siblings named in spec before it; "in:field" moves it into the object of
        /// the owner's other field (a pop-up's control into the panel it shows and hides).</summary>
        static readonly (string type, string field, string rule)[] Rules =
        {
            ("AdsScreenManager", "backgroundImage", "+CanvasGroup"),
            ("CarShowroomUIScript", "updatedCarModelPopup", "tree:Panel(Message:T)"),
            ("CarShowroomUIScript", "continueBtn", "+Button"),
            ("CollegeTournamentBannerCardUI", "bannerImage", "tree:Loader"),
            ("CreateProfileController", "errorText", "in:errorTextObject"),
            ("CreateProfileController", "nicknameErrorText", "in:nicknameErrorImage"),
            ("CreateProfileController", "closePopupBtn", "in:imageSelectionPopup"),
            ("CreateProfileController", "cameraBtn", "in:imageSelectionPopup"),
            ("CreateProfileController", "galleryBtn", "in:imageSelectionPopup"),
            ("CollegeTournamentBannerCardUI", "dateImage", "tree:Label:T"),
            ("ContactUsScreenController", "subjectInput", "+ScrollInputForwarder"),
            ("ContactUsScreenController", "messageInput", "+ScrollInputForwarder"),
            ("ContactUsScreenController", "confirmMessagePopup", "tree:OkButton:B"),
            ("DashBoardUIScript", "teamIcon", "tree:Loader"),
            ("DashBoardUIScript", "topPlayerBtn", "+Button"),
            ("DashBoardUIScript", "topPlayerProfileIcon", "tree:Loader"),
            ("DashboardTournamentCardUI", "viewDetailsTagObject", "+Button"),
            ("DashboardTournamentCardUI", "checkInObject", "+Button"),
            ("DashboardTournamentCardUI", "rejoinButtonObject", "+Button"),
            ("DriverListUIScript", "updatedDriverPopup", "tree:Panel(Message:T)"),
            ("DriverListUIScript", "backBtn", "+Button"),
            ("CarShowroomUIScript", "backBtn", "+Button"),
            ("EditProfileScreenController", "bioInput", "+ScrollInputForwarder"),
            ("FixturesListingController", "fixturePopupCloseArea", "+Button"),
            ("FixturesListingController", "noFixturesFoundPanel", "tree:Icon:I, Message:T"),
            ("ImagePicker", "profileDisplayImage", "group:Placeholder, Loader"),
            ("CameraImagePicker", "selectedImage", "group:Placeholder, Loader"),
            ("LeaderboardEntryUI", "rankText", "in:rankTextObject"),
            ("LeaderboardEntryUI", "rankImage", "in:rankImageObject"),
            ("LeaderboardEntryUI", "playerNameText", "in:playerNameObject"),
            ("LeaderboardEntryUI", "teamNameText", "in:teamNameObject"),
            ("LoginEmailController", "errorText", "in:errorTextObject"),
            ("LoginPhoneController", "errorText", "in:errorTextObject"),
            ("LoginScreenScript", "errorText", "in:errorTextObject"),
            ("MenuPopupController", "teamNameText", "group:"),
            ("MenuPopupController", "unreadNotificationCountText", "group:"),
            ("MyCarListUIScript", "inUseButton", "+Button;tree:Label:T"),
            ("NotificationItemUI", "unreadDot", "+Image"),
            ("NotifyMePopup", "tournamentBannerImage", "tree:Loader"),
            ("OTPScreenScript", "phoneErrorText", "+TMPro.TextMeshProUGUI"),
            ("ParticipantListScreen", "trackIcon", "tree:Loader"),
            ("PhoneOTPVerification", "phoneErrorText", "+TMPro.TextMeshProUGUI"),
            ("PostMatchPlayerItemUI", "totalLapParent", "+Image"),
            ("RecentTourWinnerCardUI", "avatarImage", "tree:Loader"),
            ("RoundsRacerListItemUI", "playerProfileImage", "+Image"),
            ("StageWiseRacerListItemUI", "playerProfileImage", "+Image"),
            ("SingleTournamentDetailScreenUIScript", "tournamentBannerImage", "tree:Loader"),
            ("SingleTournamentDetailScreenUIScript", "tournamentLogo", "tree:Loader"),
            ("SingleTournamentDetailScreenUIScript", "registerBtn", "+Button;tree:Label:T"),
            ("SingleTournamentDetailScreenUIScript", "StatusTextGameObject", "tree:Label:T"),
            ("SingleTournamentDetailScreenUIScript", "notifyMeBtn", "+Button"),
            ("StickyHeaderController", "scrollHeader", "+CanvasGroup"),
            ("TeamPlayerslistingScript", "closeBtn", "+Button"),
            ("TeamTopWinningsUIScript", "searchCancelButton", "+Image"),
            ("TeamProfileUIScript", "playersSection", "group:"),
            ("TeamProfileUIScript", "topPlayersSection", "group:"),
            ("TeamProfileUIScript", "topWinsSection", "group:"),
            ("TeamProfileUIScript", "lastWinsSection", "group:;+ContentSizeFitter"),
            ("TeamProfileUIScript", "topPlayersContentParent", "+VerticalLayoutGroup"),
            ("TournamentListingController", "itemContainer", "+VerticalLayoutGroup"),
            ("TournamentListingController", "searchHistoryContent", "+CanvasGroup"),
            ("TournamentListingUIScript", "viewResultButtonLeft", "+Button"),
            ("TournamentListingUIScript", "parentOneFields.favouriteIcon", "+Button"),
            ("TournamentListingUIScript", "parentOneFields.favouriteHighlightIcon", "+Button"),
            ("TournamentListingUIScript", "checkInBtnRef", "tree:Label:T;in:checkInObject"),
            ("TournamentListingUIScript", "registerBtnRef", "in:registerButton"),
            ("TournamentListingUIScript", "notifyMeBtnRef", "in:notifyMeButton"),
            ("TournamentListingUIScript", "rejoinBtnRef", "in:rejoinButtonObject"),
            ("TournamentListingController", "itemContainer", "in:scrollRect"),
            ("TournamentListingController", "searchListingContent", "in:searchListingscrollRect"),
            ("TournamentListingController", "searchListingscrollRect", "in:searchListingParent"),
            ("TournamentListingController", "searchInputField", "in:searchInputFieldParent"),
            ("TournamentListingController", "searchButton", "in:searchInputFieldParent"),
            ("TournamentListingController", "searchHistoryContent", "in:searchTextContentParent"),
            ("TournamentListingController", "clearHistoryButtonObject", "in:searchTextContentParent"),
            ("TournamentListingController", "recentHistoryTitleObject", "in:searchTextContentParent"),
            ("TournamentListingController", "searchInputFieldParent", "in:searchPanelParentRect"),
            ("TournamentListingController", "searchListingParent", "in:searchPanelParentRect"),
            ("TournamentListingController", "searchTextContentParent", "in:searchPanelParentRect"),
            ("TournamentListingController", "searchPanelCloseButton", "in:searchPanelParentRect"),
            ("TournamentListingController", "noDataAvailableText", "in:noDataAvailableObject"),
            ("TournamentSearchDropdownHandler", "dropdownPopupPanel", "+ScrollRect"),
            ("TournamentSearchDropdownHandler", "contentContainerParent", "tree:TournamentPopupSearchInput:In(Text Area(Placeholder:T), CloseTouchArea:B), NoDataAvailable(Message:T);in:dropdownPopupPanel"),
            ("TournamentSearchDropdownHandler", "chooseTournamentButtonText", "in:chooseTournamentButton"),
            ("TournamentSuccessPopup", "tournamentBannerImage", "tree:Loader"),
            ("UpcomingTournamentCardUI", "bannerImage", "tree:Loader"),
            ("UpcomingTournamentCardUI", "dateImage", "tree:Label:T"),
            ("ViewCurrentStandingsUIScript", "roundsTab", "+Image+Button"),
            ("ViewCurrentStandingsUIScript", "stagesTab", "+Image+Button"),
            ("ViewResultScript", "finalResultsPanel", "+CanvasGroup"),
            ("ViewResultScript", "roundSummaryPanel", "+CanvasGroup"),
            ("ViewResultScript", "pointsBreakdownPanel", "+CanvasGroup"),
            ("ViewResultScript", "winnersPanel", "+CanvasGroup"),
            ("ViewResultScript", "viewInfoPanel", "+CanvasGroup"),
            ("ViewResultScript", "participantsPanel", "+CanvasGroup"),
            ("ViewResultScript", "fixturesPanel", "+CanvasGroup"),
            ("ViewResultScript", "groupsParentObj", "+ScrollRect"),
            ("ViewResultScript", "groupParent", "group:"),
            ("ViewResultScript", "participantsContentParent", "+HorizontalLayoutGroup"),
            ("ViewResultScript", "roundSummaryStageParent", "+HorizontalLayoutGroup"),
            ("Pause_Menu", "pauseMenu", "tree:Panel"),
            ("Race_Manager", "winnerUIHeader", "+TMPro.TextMeshProUGUI"),
            ("Start_Finish_UI", "viewCurrentStandingsBtn", "+Button"),
            ("AttemptItemUI", "lapContainer", "+ScrollRect"),
            ("DynamicScrollParentResizer", "content", "+VerticalLayoutGroup"),
            ("NotificationPopup", "titleText", "in:panel"),
            ("NotificationPopup", "messageText", "in:panel"),
            ("NotificationPopup", "openButton", "in:panel"),
            ("NotificationPopup", "closeButton", "in:panel"),
            ("DeleteNotificationPopup", "title", "in:panel"),
            ("DeleteNotificationPopup", "description", "in:panel"),
            ("DeleteNotificationPopup", "deleteButton", "in:panel"),
            ("DeleteNotificationPopup", "closeButton", "in:panel"),
            ("ViewNotificationDetailsPopup", "title", "in:panel"),
            ("ViewNotificationDetailsPopup", "description", "in:panel"),
            ("ViewNotificationDetailsPopup", "openButton", "in:panel"),
            ("ViewNotificationDetailsPopup", "closeButton", "in:panel"),
            ("DeleteAccountPopup", "deleteButton", "in:panel"),
            ("CreateTeamScreenUIScript", "closePopupBtn", "in:imageSelectionPopup"),
            ("CreateTeamScreenUIScript", "cameraBtn", "in:imageSelectionPopup"),
            ("CreateTeamScreenUIScript", "galleryBtn", "in:imageSelectionPopup"),
            ("EditProfileScreenController", "closePopupBtn", "in:imageSelectionPopup"),
            ("EditProfileScreenController", "cameraBtn", "in:imageSelectionPopup"),
            ("EditProfileScreenController", "galleryBtn", "in:imageSelectionPopup"),
            ("DeleteAccountPopup", "closeButton", "in:panel"),
        };

        static Dictionary<string, List<(string field, string rule)>> s_ByType;

        /// <summary>Applies the rules to every script under <paramref name="roots"/>.</summary>
        public static void Apply(IEnumerable<GameObject> roots)
        {
            s_ByType ??= Rules.GroupBy(r => r.type).ToDictionary(g => g.Key, g => g.Select(r => (r.field, r.rule)).ToList());
            foreach (var root in roots)
                foreach (var mb in root.GetComponentsInChildren<MonoBehaviour>(true))
                {
                    if (mb == null || !s_ByType.TryGetValue(mb.GetType().Name, out var rules)) continue;
                    foreach (var (field, rule) in rules) Shape(mb, field, rule);
                }
        }

        static void Shape(MonoBehaviour owner, string field, string rule)
        {
            object value = owner;
            foreach (string part in field.Split('.')) value = value == null ? null : Kit.Get(value, part);
            GameObject target = value is GameObject g ? g : value is Component c ? c.gameObject : null;
            if (target == null) return;
            foreach (string step in rule.Split(';'))
            {
                if (step.StartsWith("+"))
                {
                    foreach (string name in step.Substring(1).Split('+'))
                    {
                        Type t = Find(name);
                        if (target.GetComponent(t) == null) target.AddComponent(t);
                    }
                }
                else if (step.StartsWith("tree:"))
                {
                    if (target.transform.childCount == 0) Kit.Tree(target.transform, step.Substring(5));
                }
                else if (step.StartsWith("in:") && target.transform.parent == owner.transform)
                {
                    object parent = Kit.Get(owner, step.Substring(3));
                    var into = parent is GameObject pg ? pg.transform : parent is Component pc ? pc.transform : null;
                    if (into != null && into != target.transform) target.transform.SetParent(into, false);
                }
                else if (step.StartsWith("group:") && target.transform.parent == owner.transform)
                {
                    var group = Kit.Go(field + "Group", owner.transform, true);
                    Kit.Tree(group.transform, step.Substring(6));
                    target.transform.SetParent(group.transform, false);
                }
            }
        }

        static Type Find(string name)
        {
            foreach (var asm in AppDomain.CurrentDomain.GetAssemblies())
            {
                var t = asm.GetType(name, false) ?? asm.GetType("UnityEngine." + name, false) ?? asm.GetType("UnityEngine.UI." + name, false);
                if (t != null) return t;
            }
            throw new ArgumentException("no type " + name);
        }
    }
}
