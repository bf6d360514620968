/*
 * Sets up race-time optimization in the active, loaded scene. It reuses the object holding an
 * existing light streamer or creates one with a new streamer. It then adds the draw policy there
 * if missing and applies it. Finally it updates dynamic GI and configures every detail streamer,
 * including inactive ones, for the current quality band.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixRaceTrackBootstrap
    {
        public static void ApplyToActiveScene()
        {
            var scene = SceneManager.GetActiveScene();
            if (!scene.IsValid() || !scene.isLoaded) return;

            var streamer = UnityEngine.Object.FindAnyObjectByType<DorrilixRaceLightStreamer>();
            GameObject go;
            if (streamer != null)
            {
                go = streamer.gameObject;
            }
            else
            {
                go = new GameObject("DorrilixRaceOptimization");
                // The new object is moved into the active scene explicitly, so it belongs to the
                // scene being configured.
                SceneManager.MoveGameObjectToScene(go, scene);
                var s = go.AddComponent<DorrilixRaceLightStreamer>();
                // Only a newly created streamer is refreshed here; an existing one keeps running
                // on its own LateUpdate schedule.
                s.RefreshAndApply();
            }

            var policy = go.GetComponent<DorrilixRaceDrawPolicy>();
            if (policy == null) policy = go.AddComponent<DorrilixRaceDrawPolicy>();
            policy.ApplyNow();

            DorrilixGraphicsQuality.UpdateDynamicGIIfUltra();
            ConfigureDetailStreamers();
        }

        private static void ConfigureDetailStreamers()
        {
            var streamers = UnityEngine.Object.FindObjectsByType<DorrilixDetailStreamer>(
                FindObjectsInactive.Include, FindObjectsSortMode.None);
            var band = DorrilixGraphicsQuality.GetBand();
            foreach (var s in streamers)
            {
                if (s == null) continue;
                s.ConfigureForBand(band);
            }
        }
    }
}
