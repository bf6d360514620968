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
            Kit.Go("WaitingScreen", canvas, true, typeof(WaitingScreenScript));
            Kit.Go("Fade", canvas, true, typeof(FadeMode));
            main.waitingScreenPopup = Kit.Go("waitingScreenPopup", canvas, true, false);
            main.dotImages = Kit.Children(main.waitingScreenPopup.transform, "Dot", 3);

            foreach (var api in apis.GetComponentsInChildren<BaseApiManager>(true))
            {
                var field = api.GetType().GetField("mainUtility", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                if (field != null && field.FieldType == typeof(MainUtility)) field.SetValue(api, main);
            }
            AfterFill.Then(() => Overlay.AfterFill(overlay));
        }
    }
}
