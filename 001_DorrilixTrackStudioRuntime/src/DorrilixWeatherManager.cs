/*
 * Creates the weather rig for a generated track and keeps its parts in step with one weather and
 * time-of-day choice. DorrilixWeatherGenerator.Build adds the sun and time-of-day controller under
 * the lighting group, then a WeatherManager carrying fog, wet road, tint, night-lighting and
 * lightning components, with rain, thunder and mist objects beside it, and ends with ApplyWeather.
 * ApplyWeather pushes weather and timeOfDay into each assigned controller that uses them, skipping
 * null ones; it runs on enable, after building and from the runtime sky builder. Update keeps the
 * rain rig above the camera.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixWeatherGenerator
    {
        public static DorrilixWeatherManager Build(DorrilixGenerationContext ctx, DorrilixMaterialLibrary lib)
        {
            DorrilixFormulaTrackSettings s = ctx.Settings;

            // Sun light
            Transform lightingGroup;
            lightingGroup = ctx.GetGroup("15_Lighting");

            GameObject sunGo;
            sunGo = new GameObject("Sun");
            sunGo.transform.SetParent(lightingGroup, false);

            Light sun;
            sun = sunGo.AddComponent<Light>();
            sun.type = LightType.Directional;
            sun.shadows = LightShadows.Soft;

            DorrilixTimeOfDayController todCtrl;
            // When the group is active, AddComponent enables the controller at once, before sun is
            // assigned, so the ApplyNow call below is what actually orients the sun.
            todCtrl = lightingGroup.gameObject.AddComponent<DorrilixTimeOfDayController>();
            todCtrl.sun = sun;
            todCtrl.timeOfDay = s.timeOfDay;
            todCtrl.ApplyNow();

            Transform weatherGroup;
            weatherGroup = ctx.GetGroup("14_Weather");

            GameObject mgrGo;
            mgrGo = new GameObject("WeatherManager");
            mgrGo.transform.SetParent(weatherGroup, false);
            DorrilixWeatherManager mgr;
            // On an active object AddComponent also runs the manager's Awake and OnEnable, whose
            // ApplyWeather then skips each controller because none is assigned yet.
            mgr = mgrGo.AddComponent<DorrilixWeatherManager>();
            mgr.weather = s.weather;
            mgr.timeOfDay = s.timeOfDay;
            mgr.timeOfDayController = todCtrl;

            mgr.fogController = mgrGo.AddComponent<DorrilixFogController>();
            mgr.fogController.weather = s.weather;
            // The fog colour comes from the time-of-day preset at build time.
            mgr.fogController.fogColor = DorrilixTimeOfDayController.GetPreset(s.timeOfDay).fogColor;

            DorrilixWetRoadController wetCtrl;
            wetCtrl = mgrGo.AddComponent<DorrilixWetRoadController>();
            wetCtrl.trackRoot = ctx.Root;
            // Fog never counts as wet here, whatever IsWetWeather returns for it; ApplyWeather
            // uses the same rule.
            wetCtrl.wet = DorrilixRoadMaterialBuilder.IsWetWeather(s.weather) && s.weather != DorrilixWeatherType.Fog;
            mgr.wetRoadController = wetCtrl;

            DorrilixRoadTimeOfDayTint tintCtrl;
            tintCtrl = mgrGo.AddComponent<DorrilixRoadTimeOfDayTint>();
            tintCtrl.trackRoot = ctx.Root;
            mgr.roadTimeOfDayTint = tintCtrl;

            // A new night-lighting component; the runtime sky builder reuses it if it is present.
            mgr.propNightLighting = mgrGo.AddComponent<DorrilixPropNightLighting>();

            GameObject rainGo;
            rainGo = DorrilixRainEffectGenerator.CreateRig(weatherGroup, ctx.Profile);
            mgr.rainRoot = rainGo;
            mgr.rainRig = rainGo.GetComponent<DorrilixRainRig>();

            GameObject thunderGo;
            thunderGo = new GameObject("Thunder");
            thunderGo.transform.SetParent(weatherGroup, false);
            DorrilixThunderController thunder;
            thunder = thunderGo.AddComponent<DorrilixThunderController>();
            mgr.thunderController = thunder;

            GameObject flashGo;
            flashGo = new GameObject("LightningFlash");
            flashGo.transform.SetParent(weatherGroup, false);
            Light flashLight;
            flashLight = flashGo.AddComponent<Light>();
            flashLight.type = LightType.Directional;
            flashLight.color = new Color(0.9f, 0.95f, 1.0f);
            flashLight.intensity = 0f;
            flashLight.enabled = false;
            // World rotation, so the flash direction is fixed in world space regardless of the
            // weather group's orientation.
            flashGo.transform.rotation = Quaternion.Euler(50f, -30f, 0f);

            DorrilixLightningController lightning;
            lightning = mgr.gameObject.AddComponent<DorrilixLightningController>();
            lightning.flashLight = flashLight;
            lightning.thunder = thunder;
            // Flashes are enabled only for Thunderstorm; ApplyWeather repeats this whenever the
            // weather changes.
            lightning.enabledFlashes = s.weather == DorrilixWeatherType.Thunderstorm;
            mgr.lightningController = lightning;

            mgr.groundMist = CreateGroundMist(ctx, weatherGroup);

            // Applies the settings to every controller now that all of them are assigned.
            mgr.ApplyWeather();
            return mgr;
        }

        /// <summary>
        /// The ground mist is a flat 200 × 200 box emitter one unit above the weather group. At 6
        /// particles per second, each living 8 seconds, about 48 are alive at once, below the cap
        /// of 60. World simulation space leaves emitted particles in place if the emitter moves.
        /// </summary>
        static ParticleSystem CreateGroundMist(DorrilixGenerationContext ctx, Transform parent)
        {
            GameObject go;
            go = new GameObject("GroundMist");
            go.transform.SetParent(parent, false);
            go.transform.localPosition = new Vector3(0f, 1f, 0f);

            ParticleSystem ps;
            ps = go.AddComponent<ParticleSystem>();
            var main = ps.main;
            main.startLifetime = 8f;
            main.startSpeed = 0.2f;
            main.startSize = new ParticleSystem.MinMaxCurve(20f, 40f);
            main.startColor = new Color(0.8f, 0.85f, 0.9f, 0.06f);
            main.maxParticles = 60;
            main.simulationSpace = ParticleSystemSimulationSpace.World;
            var emission = ps.emission;
            emission.rateOverTime = 6f;
            var shape = ps.shape;
            shape.shapeType = ParticleSystemShapeType.Box;
            shape.scale = new Vector3(200f, 1f, 200f);

            var psr = go.GetComponent<ParticleSystemRenderer>();
            if (psr != null)
            {
                psr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                psr.receiveShadows = false;
            }

            // The system is returned stopped; SetMist starts it for fog or night rain.
            ps.Stop(true, ParticleSystemStopBehavior.StopEmitting);
            return ps;
        }
    }

    // Central manager. Orchestrates time of day, fog, wet road, lightning, rain, mist and sky from a
    // single weather choice.
    public class DorrilixWeatherManager : MonoBehaviour
    {
        /// <summary>
        /// Each reference is optional; ApplyWeather checks every one for null before using it.
        /// </summary>
        public DorrilixTimeOfDayController timeOfDayController;
        public DorrilixFogController fogController;
        public DorrilixWetRoadController wetRoadController;
        public DorrilixLightningController lightningController;
        public DorrilixThunderController thunderController;
        /// <summary>
        /// rainRoot is the object moved in Update; rainRig receives the rain intensity.
        /// </summary>
        public GameObject rainRoot;
        public DorrilixRainRig rainRig;
        public ParticleSystem groundMist;
        public DorrilixSkyController skyController;
        public DorrilixRoadTimeOfDayTint roadTimeOfDayTint;
        public DorrilixPropNightLighting propNightLighting;

        public DorrilixWeatherType weather = DorrilixWeatherType.Sunny;
        public DorrilixTimeOfDay timeOfDay = DorrilixTimeOfDay.Noon;

        [Tooltip("Camera the rain follows. Defaults to Camera.main at runtime.")]
        public Camera followCamera;

        [Header("Runtime Debug Controls")]
		[Tooltip("Auto-adds a weather switcher, time-of-day switcher and on-screen control panel (F2) at runtime.")]
        public bool enableRuntimeControlPanel = true;
        public DorrilixRuntimeWeatherSwitcher weatherSwitcher;
        public DorrilixRuntimeTimeOfDaySwitcher timeSwitcher;
        public DorrilixRuntimeControlPanel controlPanel;

        void Awake()
        {
            Debug.Log("[DorrilixFog] DorrilixWeatherManager.Awake on '" + gameObject.name + "' (scene '" + gameObject.scene.name + "')");
            enableRuntimeControlPanel = false;
            EnsureRuntimeControls();
        }

        /// <summary>
        /// Re-applies the stored choice each time the component is enabled.
        /// </summary>
        void OnEnable()
        {
            ApplyWeather();
        }

        private void EnsureRuntimeControls()
        {
            if (!enableRuntimeControlPanel)
            {
                return;
            }

            if (weatherSwitcher == null)
            {
                weatherSwitcher = GetComponent<DorrilixRuntimeWeatherSwitcher>();
            }
            if (weatherSwitcher == null)
            {
                weatherSwitcher = gameObject.AddComponent<DorrilixRuntimeWeatherSwitcher>();
            }

            if (timeSwitcher == null)
            {
                timeSwitcher = GetComponent<DorrilixRuntimeTimeOfDaySwitcher>();
            }
            if (timeSwitcher == null)
            {
                timeSwitcher = gameObject.AddComponent<DorrilixRuntimeTimeOfDaySwitcher>();
                timeSwitcher.sun = timeOfDayController != null ? timeOfDayController.sun : null;
                timeSwitcher.weatherManager = this;
            }

            if (controlPanel == null)
            {
                controlPanel = FindExistingControlPanel();
                if (controlPanel != null)
                {
                    controlPanel.enabled = true;
                }
            }

            if (controlPanel == null)
            {
                controlPanel = gameObject.AddComponent<DorrilixRuntimeControlPanel>();
                controlPanel.enabled = true;
            }

            controlPanel.weatherSwitcher = weatherSwitcher;
            controlPanel.timeSwitcher = timeSwitcher;
        }

        static DorrilixRuntimeControlPanel FindExistingControlPanel()
        {
            return FindAnyObjectByType<DorrilixRuntimeControlPanel>();
        }

        /// <summary>
        /// Time of day goes first to the sun, road tint and prop lighting, then weather to fog, wet
        /// road, lightning, rain and mist, with the sky last.
        /// </summary>
        public void ApplyWeather()
        {
            Debug.Log(string.Format("[DorrilixFog] DorrilixWeatherManager.ApplyWeather weather={0} timeOfDay={1} fogController={2}",
                weather, timeOfDay, fogController != null ? "present" : "NULL"));

            if (timeOfDayController != null)
            {
                timeOfDayController.timeOfDay = timeOfDay;
                timeOfDayController.ApplyNow();
            }

            if (roadTimeOfDayTint != null)
            {
                roadTimeOfDayTint.ApplyNow(timeOfDay);
            }

            if (propNightLighting != null)
            {
                propNightLighting.ApplyNow(timeOfDay);
            }

            if (fogController != null)
            {
                fogController.weather = weather;
                fogController.ApplyNow();
            }
            if (wetRoadController != null)
            {
                wetRoadController.wet = DorrilixRoadMaterialBuilder.IsWetWeather(weather) && weather != DorrilixWeatherType.Fog;
                wetRoadController.ApplyNow();
            }
            if (lightningController != null)
            {
                lightningController.enabledFlashes = weather == DorrilixWeatherType.Thunderstorm;
            }

            if (rainRig != null)
            {
                // The intensity value comes from the rain generator's mapping for this weather.
                rainRig.SetIntensity(DorrilixRainEffectGenerator.RainIntensity(weather));
            }

            // Mist is wanted only for Fog and NightRain; every other weather turns it off.
            SetMist(weather == DorrilixWeatherType.Fog || weather == DorrilixWeatherType.NightRain);

            if (skyController != null)
            {
                skyController.SetTimeOfDay(timeOfDay);
                skyController.SetWeather(weather);
            }
        }

        /// <summary>
        /// Emission is toggled as well as the play state. Stopping uses StopEmitting, so mist
        /// already in the air fades out over its lifetime, and the isPlaying checks keep repeated
        /// calls with the same value from restarting or stopping it again.
        /// </summary>
        public void SetMist(bool on)
        {
            if (groundMist == null) return;
            var em = groundMist.emission;
            em.enabled = on;
            if (on && !groundMist.isPlaying) groundMist.Play();
            else if (!on && groundMist.isPlaying) groundMist.Stop(true, ParticleSystemStopBehavior.StopEmitting);
        }

        /// <summary>
        /// Each frame the rain root is placed 25 units above the camera, so a camera at (10, 2, -5)
        /// puts it at (10, 27, -5). Camera.main is looked up again every frame while no camera is
        /// found.
        /// </summary>
        void Update()
        {
            if (rainRoot == null) return;
            if (followCamera == null) followCamera = Camera.main;
            if (followCamera != null)
            {
                Vector3 cp = followCamera.transform.position;
                rainRoot.transform.position = new Vector3(cp.x, cp.y + 25f, cp.z);
            }
        }
    }
}
