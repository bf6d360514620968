using IxveTo;
using UnityEngine;

namespace IxveToPlayer
{
    /// <summary>
    /// Launcher, the PC launcher the desktop host opens (spectator and offline quick modes, single-window login):
    /// IxveTo.MainUtility with LauncherManager, its waiting screen, the API singletons it calls, the Photon lobby it
    /// hands on to, UiManager's pop-ups and a camera.
    /// </summary>
    internal static class LauncherScene
    {
        public static void Build()
        {
            var camera = Kit.Go("Main Camera", null, false, typeof(Camera), typeof(AudioListener));
            camera.tag = "MainCamera";
            Kit.Go("EventSystem", null, false, typeof(UnityEngine.EventSystems.EventSystem), typeof(UnityEngine.EventSystems.StandaloneInputModule));
            var overlay = Overlay.Add();
            var apis = Apis.Add(Apis.Launcher);

            var canvas = Kit.Add<Canvas>("Canvas", null, true).transform;
            var main = Kit.Go("MainUtility", canvas, true, typeof(MainUtility), typeof(LauncherManager)).GetComponent<MainUtility>();
            main.carSelect = Kit.Go("CarSelect", canvas, true, typeof(CarSelect)).GetComponent<CarSelect>();
            main.photonLobbyManager = Kit.Go("PhotonLobbyManager", null, false, typeof(PhotonLobbyManager)).GetComponent<PhotonLobbyManager>();
            Kit.Go("MainUtility_Script", null, false, typeof(MainUtility_Script));
            Kit.Go("Fade", canvas, true, typeof(FadeMode));
            // The waiting screen polls the match status while it is shown; its dots sit in a row of their own,
            // which the ready state hides.
            main.waitingScreenPopup = Kit.Go("waitingScreenPopup", canvas, true, typeof(WaitingScreenScript));
            main.waitingScreenPopup.SetActive(false);
            main.waitingScreenStartGameDisableBtn = Kit.Go("waitingScreenStartGameDisableBtn", main.waitingScreenPopup.transform, true);
            main.waitingScreenStartGameEnableBtn = Kit.Go("waitingScreenStartGameEnableBtn", main.waitingScreenPopup.transform, true, false);
            main.dotImages = Kit.Children(Kit.Go("Dots", main.waitingScreenPopup.transform, true).transform, "Dot", 3);

            // The pop-ups that Start and the buttons open; the controls the fill gives MainUtility's fields move into
            // them after the fill (made before it, one control would be handed to every field of its type).
            main.offlineMatchIdPopup = Popup(canvas, "offlineMatchIdPopup");
            main.offlinePlayerIdPopup = Popup(canvas, "offlinePlayerIdPopup");
            main.spectatorModeMatchIdPopup = Popup(canvas, "spectatorModeMatchIdPopup");
            main.tournamentPopup = Popup(canvas, "tournamentPopup");
            main.singleWindowPopup = Popup(canvas, "singleWindowPopup");
            main.trainingPopup = Popup(canvas, "trainingPopup");

            // The lobby's participant list, which GetParticipantsAPI shows for a player not yet checked in.
            var participants = Kit.Go("participantListingScreen", canvas, true, typeof(ParticipantListScreen));
            participants.SetActive(false);
            var list = participants.GetComponent<ParticipantListScreen>();
            list.photonLobbyManager = main.photonLobbyManager;
            list.playerItemPrefab = ParticipantRow ??= Kit.Row("ParticipantListScreen.playerItemPrefab", "Me, Count:T, Name:T");

            foreach (var api in apis.GetComponentsInChildren<BaseApiManager>(true))
            {
                var field = api.GetType().GetField("mainUtility", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (field != null && field.FieldType == typeof(MainUtility)) field.SetValue(api, main);
            }
            apis.GetComponentInChildren<GetParticipantsAPI>().participantListingScreen = participants;
            AfterFill.Then(() =>
            {
                Overlay.AfterFill(overlay);
                Into(main.waitingScreenPopup, main.waitingScreenPopupContentText);
                Into(main.offlineMatchIdPopup, main.offlineMatchId, main.offlineMatchIdErrorTxt);
                Into(main.offlinePlayerIdPopup, main.offlineTournamentTitle, main.offlineStageNameTitle, main.offlinePlayerDisplayId, main.offlinePlayerDisplayIdErrorTxt);
                Into(main.spectatorModeMatchIdPopup, main.spectatorModeMatchId, main.spectatorModeMatchIdErrorTxt);
                Into(main.tournamentPopup, main.tournamentDropdown);
                Into(main.singleWindowPopup, main.displayIdInput);
            });
        }

        static GameObject ParticipantRow;

        static GameObject Popup(Transform canvas, string name)
        {
            var go = Kit.Go(name, canvas, true);
            go.SetActive(false);
            return go;
        }

        static void Into(GameObject popup, params Component[] controls)
        {
            foreach (var c in controls) c.transform.SetParent(popup.transform, false);
        }
    }
}
