/*
 * Picks the road material and the wetness test from the weather setting, so the mesh builder's
 * visual material and its collider surface type agree.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixRoadMaterialBuilder
    {
        /// <summary>
        /// Fog counts as wet alongside the rain and thunderstorm values; every other weather value
        /// is dry.
        /// </summary>
        public static bool IsWetWeather(DorrilixWeatherType weather)
        {
            return weather == DorrilixWeatherType.LightRain
                || weather == DorrilixWeatherType.HeavyRain
                || weather == DorrilixWeatherType.Thunderstorm
                || weather == DorrilixWeatherType.NightRain
                || weather == DorrilixWeatherType.Fog;
        }

        public static Material GetBaseRoadMaterial(DorrilixMaterialLibrary lib, DorrilixWeatherType weather)
        {
            return IsWetWeather(weather) ? lib.WetRoad : lib.MainAsphalt;
        }
    }
}
