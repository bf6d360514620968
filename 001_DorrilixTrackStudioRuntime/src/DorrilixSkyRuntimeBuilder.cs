/*
 * Rebuilds the track's sky at runtime so the weather and time of day picked for the session
 * override those stored with the track. Start calls Rebuild, which finds the weather manager and
 * track info if unassigned and destroys the sky under the track's lighting group. It reads the
 * selection from a GameSessionManager type found by reflection, parses both strings, and passes a
 * copy of the track settings to DorrilixSkyGenerator.Build. It then picks the night or normal
 * skybox, switches the sun and ends with the manager's ApplyWeather. The reflection lookup is
 * cached in static fields shared by every instance.
 */
using System;
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    // Executes after the track scene is loaded. Rebuilds the sky from the track's source settings,
    // replacing any baked DorrilixSky objects inside the loaded track. Reads the race setup so the
    // picker's weather/time-of-day choice is never lost.
    [DefaultExecutionOrder(100)]
    public class DorrilixSkyRuntimeBuilder : MonoBehaviour
    {
        public DorrilixTrackInfo trackInfo;
        public DorrilixWeatherManager weatherManager;

        /// <summary>
        /// Set on the first lookup, whether it succeeds or not, so the assembly scan runs at most
        /// once per app domain even when it finds nothing.
        /// </summary>
        private static bool _reflectionAttempted;
        /// <summary>
        /// Cached members of GameSessionManager; any of them can stay null, which makes
        /// TryGetSessionSelection return false.
        /// </summary>
        private static System.Reflection.PropertyInfo _instanceProperty;
        private static System.Reflection.FieldInfo _weatherField;
        private static System.Reflection.FieldInfo _timeOfDayField;

        /// <summary>
        /// With execution order 100, this Start runs after the Start of scripts at the default
        /// order 0 in the same frame.
        /// </summary>
        void Start()
        {
            Debug.Log("[DorrilixFog] DorrilixSkyRuntimeBuilder.Start on '" + gameObject.name + "' (scene '" + gameObject.scene.name + "')");
            Rebuild();
        }

        /// <summary>
        /// Can be called again; each call destroys the previous DorrilixSky under the lighting
        /// group before building a new one.
        /// </summary>
        public void Rebuild()
        {
            if (weatherManager == null) {
                // Falls back to a DorrilixWeatherManager found in the loaded scenes; which one is
                // returned is not defined when there are several.
                weatherManager = FindWeatherManager();
            }

            if (trackInfo == null) {
                // Track info on this object or one of its parents is preferred over a scene-wide
                // search.
                trackInfo = GetComponentInParent<DorrilixTrackInfo>();
                if (trackInfo == null) {
                    trackInfo = FindTrackInfo();
                }
            }

            // All three are needed: the manager receives the result, and the source settings are
            // the base for the rebuild.
            if (weatherManager == null || trackInfo == null || trackInfo.sourceSettings == null)
            {
                Debug.LogWarning("[DorrilixFog] DorrilixSkyRuntimeBuilder.Rebuild aborting: weatherManager=" + (weatherManager != null ? "found" : "NULL") +
                    " trackInfo=" + (trackInfo != null ? "found" : "NULL") +
                    " sourceSettings=" + (trackInfo != null && trackInfo.sourceSettings != null ? "found" : "NULL"));
                VelleVelLogger.Warning(
                    "DorrilixSkyRuntimeBuilder: missing weatherManager/trackInfo/sourceSettings; skipping runtime sky rebuild.");
                return;
            }

            Transform lightingGroup;
            // Only the track's own lighting group is searched, so a DorrilixSky elsewhere in the
            // scene is left alone.
            lightingGroup = trackInfo.transform.Find("15_Lighting");

            if (lightingGroup != null)
            {
                Transform baked;
                // Only a direct child named DorrilixSky is matched. Destroy takes effect at the
                // end of the frame, so the old object still exists while Build adds the new one.
                baked = lightingGroup.Find("DorrilixSky");
                if (baked != null) {
                    Destroy(baked.gameObject);
                }
            }

            string rawWeather;
            string rawTimeOfDay;
            // When no session object is found both strings stay null, so the parsers below fall
            // back to Sunny and Sunset rather than to the track's stored weather.
            bool sessionFound = TryGetSessionSelection(out rawWeather, out rawTimeOfDay);

            DorrilixWeatherType weather = ParseWeather(rawWeather);
            DorrilixTimeOfDay timeOfDay = ParseTimeOfDay(rawTimeOfDay);

            Debug.Log(string.Format(
                "[DorrilixFog] DorrilixSkyRuntimeBuilder session lookup ok={0} rawWeather='{1}' rawTimeOfDay='{2}' -> parsed weather={3} tod={4}",
                sessionFound, rawWeather, rawTimeOfDay, weather, timeOfDay));

            // Clone keeps the track's sourceSettings unchanged; only the copy carries the session
            // choice into Build.
            DorrilixFormulaTrackSettings settings = trackInfo.sourceSettings.Clone();
            settings.weather = weather;
            settings.timeOfDay = timeOfDay;

            // The manager gets the same values, so the ApplyWeather call below uses them too.
            weatherManager.weather = weather;
            weatherManager.timeOfDay = timeOfDay;

            DorrilixGenerationContext ctx = new DorrilixGenerationContext(settings, trackInfo.transform, trackInfo.usedSeed);
            DorrilixSkyGenerator.Build(ctx, weatherManager);

            // Ensures a night-lighting component exists on the manager's object, reusing one that
            // is already there.
            if (weatherManager.propNightLighting == null) {
                weatherManager.propNightLighting = weatherManager.GetComponent<DorrilixPropNightLighting>();
                if (weatherManager.propNightLighting == null) {
                    weatherManager.propNightLighting = weatherManager.gameObject.AddComponent<DorrilixPropNightLighting>();
                }
            }

            // Use the night skybox during Night only; otherwise capture the normal sky.
            bool nightTimeOfDay = timeOfDay == DorrilixTimeOfDay.Night;
            if (nightTimeOfDay && weatherManager.propNightLighting.nightSkybox != null)
            {
                // Replaces the skybox material that Build has just assigned.
                RenderSettings.skybox = weatherManager.propNightLighting.nightSkybox;
            }
            else
            {
                weatherManager.propNightLighting.CaptureOriginalSkybox();
            }

            if (weatherManager.timeOfDayController != null &&
                weatherManager.timeOfDayController.sun != null)
            {
                // The sun is switched off at night and on for every other time of day.
                weatherManager.timeOfDayController.sun.enabled = !nightTimeOfDay;
            }

            // Runs last so every controller sees the weather and time of day set above.
            weatherManager.ApplyWeather();
        }


        /// <summary>
        /// Matching trims and ignores case, so ' Light Rain ' becomes 'light rain' and gives
        /// LightRain; a form such as 'light-rain', a blank string or null logs a warning and gives
        /// Sunny.
        /// </summary>
        static DorrilixWeatherType ParseWeather(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                switch (value.Trim().ToLowerInvariant())
                {
                    case "clear":
                    case "sunny":
                    case "clear / sunny":
                    case "clear/sunny":
                        return DorrilixWeatherType.Sunny;
                    case "cloudy":
                        return DorrilixWeatherType.Cloudy;
                    case "fog":
                    case "foggy":
                        return DorrilixWeatherType.Fog;
                    case "light rain":
                    case "lightrain":
                        return DorrilixWeatherType.LightRain;
                    case "heavy rain":
                    case "heavyrain":
                        return DorrilixWeatherType.HeavyRain;
                    case "thunderstorm":
                        return DorrilixWeatherType.Thunderstorm;
                    case "night rain":
                    case "nightrain":
                        return DorrilixWeatherType.NightRain;
                }
            }

            VelleVelLogger.Warning("DorrilixSkyRuntimeBuilder: unrecognised weather '" + value + "', defaulting to Clear / Sunny.");
            return DorrilixWeatherType.Sunny;
        }

        /// <summary>
        /// Same rules as ParseWeather: 'NIGHT' gives Night, while null, blanks and unknown names
        /// such as 'dusk' give Sunset with a warning.
        /// </summary>
        static DorrilixTimeOfDay ParseTimeOfDay(string value)
        {
            if (!string.IsNullOrWhiteSpace(value))
            {
                switch (value.Trim().ToLowerInvariant())
                {
                    case "morning":
                        return DorrilixTimeOfDay.Morning;
                    case "noon":
                        return DorrilixTimeOfDay.Noon;
                    case "evening":
                        return DorrilixTimeOfDay.Evening;
                    case "sunset":
                        return DorrilixTimeOfDay.Sunset;
                    case "night":
                        return DorrilixTimeOfDay.Night;
                }
            }

            VelleVelLogger.Warning("DorrilixSkyRuntimeBuilder: unrecognised time of day '" + value + "', defaulting to Sunset.");
            return DorrilixTimeOfDay.Sunset;
        }

        /// <summary>
        /// Returns true once the session instance exists, even if either field holds null or a
        /// non-string value, since 'as string' turns those into null.
        /// </summary>
        static bool TryGetSessionSelection(out string weather, out string timeOfDay)
        {
            weather = null;
            timeOfDay = null;

            ResolveGameSessionReflection();
            if (_instanceProperty == null || _weatherField == null || _timeOfDayField == null)
            {
                return false;
            }

            // Instance is read as a static property, hence the null target.
            object session = _instanceProperty.GetValue(null);
            if (session == null)
            {
                return false;
            }

            weather = _weatherField.GetValue(session) as string;
            timeOfDay = _timeOfDayField.GetValue(session) as string;
            return true;
        }

        /// <summary>
        /// Scans every loaded assembly for the first type whose simple name is GameSessionManager,
        /// in any namespace, and caches its public static Instance property and its public instance
        /// fields selectedWeather and selectedTimeOfDay. Exceptions are logged and leave the cache
        /// partly or wholly null.
        /// </summary>
        static void ResolveGameSessionReflection()
        {
            if (_reflectionAttempted)
            {
                return;
            }

            _reflectionAttempted = true;

            try
            {
                Type sessionType = null;
                foreach (System.Reflection.Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type[] types;
                    try
                    {
                        types = assembly.GetTypes();
                    }
                    catch (System.Reflection.ReflectionTypeLoadException e)
                    {
                        // A partial load still yields the types that did load; the failed ones
                        // appear as null entries, which the loop below skips.
                        types = e.Types;
                    }

                    if (types == null)
                    {
                        continue;
                    }

                    foreach (Type candidate in types)
                    {
                        if (candidate != null && candidate.Name == "GameSessionManager")
                        {
                            sessionType = candidate;
                            break;
                        }
                    }

                    if (sessionType != null)
                    {
                        break;
                    }
                }

                if (sessionType == null)
                {
                    Debug.LogWarning("[DorrilixFog] DorrilixSkyRuntimeBuilder: GameSessionManager type not found via reflection.");
                    return;
                }

                // Resolved once per session.
                _instanceProperty = sessionType.GetProperty("Instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public);
                _weatherField = sessionType.GetField("selectedWeather", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);
                _timeOfDayField = sessionType.GetField("selectedTimeOfDay", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public);

                Debug.Log(string.Format(
                    "[DorrilixFog] DorrilixSkyRuntimeBuilder reflection resolved: Instance={0} selectedWeather={1} selectedTimeOfDay={2}",
                    _instanceProperty != null, _weatherField != null, _timeOfDayField != null));
            }
            catch (Exception e)
            {
                VelleVelLogger.Warning("DorrilixSkyRuntimeBuilder: failed to resolve GameSessionManager via reflection: " + e.Message);
            }
        }

        static DorrilixWeatherManager FindWeatherManager()
        {
            return FindAnyObjectByType<DorrilixWeatherManager>();
        }

        static DorrilixTrackInfo FindTrackInfo()
        {
            return FindAnyObjectByType<DorrilixTrackInfo>();
        }
    }
}
