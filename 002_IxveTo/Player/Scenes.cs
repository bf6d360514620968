using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>
    /// The build settings: every scene name the code loads, each with its builder. Names the code loads only on
    /// errors or from older flows stand for the scene they mean: "Login" (after an unknown user wipes the
    /// session), "Lobby" (the race's long disconnect) and "MainScene" (the older create-profile screen) are the
    /// menu hub; "CarCustomization" is the car showroom of the older create-profile flow.
    /// </summary>
    internal static class Scenes
    {
        public static void RegisterAll()
        {
            Host.RegisterScene("MainMenuScene", MainMenuScene.Build);
            foreach (var (scene, preset) in TrackScene.Tracks)
                Host.RegisterScene(scene, () => TrackScene.Build(scene, preset()));
            Host.RegisterScene("CarShowRoomScene", GarageScenes.CarShowRoom);
            Host.RegisterScene("MyCarListScene", GarageScenes.MyCarList);
            Host.RegisterScene("CarCustomizeScene", GarageScenes.CarCustomize);
            Host.RegisterScene("Launcher", LauncherScene.Build);
            Host.RegisterScene("DriverCustomize", GarageScenes.DriverCustomize);
            Host.RegisterScene("CarCustomization", GarageScenes.CarShowRoom);
            foreach (string hub in new[] { "Login", "Lobby", "MainScene" })
                Host.RegisterScene(hub, MainMenuScene.Build);
        }
    }
}
