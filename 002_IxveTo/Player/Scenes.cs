using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>The build settings: every scene name the code loads, each with its builder.</summary>
    internal static class Scenes
    {
        public static void RegisterAll()
        {
            Host.RegisterScene("MainMenuScene", MainMenuScene.Build);
            foreach (var (scene, preset) in TrackScene.Tracks)
                Host.RegisterScene(scene, () => TrackScene.Build(scene, preset()));
        }
    }
}
