using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>The build settings: every scene name the code loads, each with its builder.</summary>
    internal static class Scenes
    {
        public static void RegisterAll()
        {
            Host.RegisterScene("MainMenuScene", MainMenuScene.Build);
        }
    }
}
