using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace IxveToPlayer
{
    /// <summary>
    /// What the Unity player does before the first frame: applies the settings, registers the build's scenes
    /// (one builder each) and the prefabs the code loads by name, then loads the first scene. Main and the
    /// tests share it.
    /// </summary>
    public static class GamePlayer
    {
        public const string FirstScene = "MainMenuScene";

        /// <summary>The options the scenes were registered with; builders read them for Inspector values.</summary>
        public static PlayerOptions Options { get; private set; } = new PlayerOptions();

        public static void Register(PlayerOptions options)
        {
            Options = options ?? new PlayerOptions();
            if (Options.ApiRoot != null)
            {
                string root = Options.ApiRoot.EndsWith("/") ? Options.ApiRoot : Options.ApiRoot + "/";
                BaseApiManager.LocalApiRoot = root;
                BaseApiManager.ActiveEnvironment = BaseApiManager.ApiEnvironment.Local;
            }
            SceneManager.sceneLoaded += (scene, mode) => Debug.Log("[Player] Scene loaded: " + scene.name);
            Scenes.RegisterAll();
            Prefabs.RegisterAll();
        }

        /// <summary>Loads MainMenuScene; it is built at the start of the next frame.</summary>
        public static void Start()
        {
            Debug.Log("[Player] Loading " + FirstScene);
            SceneManager.LoadScene(FirstScene);
        }
    }
}
