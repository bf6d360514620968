using System.Collections.Generic;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Enables a registered set of lights and (optionally) swaps the scene skybox to a
    /// designated night skybox only when the time of day is night; restores the
    /// original skybox otherwise.
    /// </summary>
    [ExecuteAlways]
    public class DorrilixPropNightLighting : MonoBehaviour
    {
        [Tooltip("Lights to enable at night and disable otherwise — drag floodlights or any other light here.")]
        public List<GameObject> nightLights = new List<GameObject>();
        [Tooltip("Skybox material to use only at night — drag it here. Every other time of day, the normal skybox (whatever it currently is) is restored.")]
        public Material nightSkybox;

        Material _originalSkybox;
        bool _originalSkyboxCaptured;

        public void ApplyNow(DorrilixTimeOfDay tod)
        {
            bool isNight = tod == DorrilixTimeOfDay.Night;
            foreach (var light in nightLights)
                if (light != null) light.SetActive(isNight);

            // Without a night skybox the scene skybox is never touched or captured.
            if (nightSkybox == null) return;
            // The skybox is captured on the first call only, so a skybox changed later by
            // something else is overwritten with the first one when daytime is restored.
            if (!_originalSkyboxCaptured) CaptureOriginalSkybox();
            RenderSettings.skybox = isNight ? nightSkybox : _originalSkybox;
        }

        public void CaptureOriginalSkybox()
        {
            _originalSkybox = RenderSettings.skybox;
            _originalSkyboxCaptured = true;
        }
    }
}
