using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Weather-aware fog: starts from a time-of-day base color
    /// (<see cref="fogColor"/>) and adjusts brightness/greyness per weather
    /// type at runtime, so fog still reads warm at sunset rather than
    /// weather-driven fog always replacing the time-of-day tint. Every
    /// weather type except clear gets tinted fog.
    /// </summary>
    [ExecuteAlways]
    public class DorrilixFogController : MonoBehaviour
    {
        public DorrilixWeatherType weather;
        [Tooltip("Base fog tint for the current time of day — weather greys/darkens this at runtime rather than replacing it, so sunset fog still reads warm.")]
        public Color fogColor = new Color(0.8f, 0.85f, 0.9f);

        /// <summary>
        /// Together with ExecuteAlways, this reapplies fog when the component is enabled in the
        /// editor too, overwriting any fog another script set.
        /// </summary>
        void OnEnable() => ApplyNow();

        public void ApplyNow()
        {
            var density = DensityFor(weather);
            Debug.Log($"[DorrilixFog] DorrilixFogController.ApplyNow weather={weather} density={density}");
            // The density value acts only as an on/off switch here; the fog itself is linear, so
            // only the start and end distances decide its thickness.
            if (density <= 0.0001f)
            {
                RenderSettings.fog = false;
                Debug.Log($"[DorrilixFog] DorrilixFogController.ApplyNow -> RenderSettings.fog = false (density too low)");
                return;
            }
            RenderSettings.fog = true;
            RenderSettings.fogColor = WeatherTintedColor();
            RenderSettings.fogMode = FogMode.Linear;
            // The negative start puts fog already at the camera, about 3.6% at distance zero for a
            // 400 end.
            RenderSettings.fogStartDistance = StartDistanceFor(weather);
            RenderSettings.fogEndDistance = EndDistanceFor(weather);
            Debug.Log($"[DorrilixFog] DorrilixFogController.ApplyNow -> RenderSettings.fog=true color={RenderSettings.fogColor} start={RenderSettings.fogStartDistance} end={RenderSettings.fogEndDistance}");
        }

        public static float DensityFor(DorrilixWeatherType weather)
        {
            return weather switch
            {
                DorrilixWeatherType.Fog => 0.03f,
                DorrilixWeatherType.HeavyRain => 0.012f,
                DorrilixWeatherType.Thunderstorm => 0.015f,
                DorrilixWeatherType.NightRain => 0.014f,
                DorrilixWeatherType.LightRain => 0.006f,
                DorrilixWeatherType.Cloudy => 0.003f,
                _ => 0f
            };
        }

        /// <summary>Start distance for <see cref="UnityEngine.RenderSettings.fogStartDistance"/>.
        /// Brought closer to the camera on heavier weather so even the near
        /// tree/rider silhouettes pick up the haze and the scene noticeably
        /// changes between swatches; Cloudy keeps 0 for subtlety.</summary>
        public static float StartDistanceFor(DorrilixWeatherType weather)
        {
            // Every non-Cloudy weather gets −15; clear weather never reaches this, because its
            // zero density returns early.
            return weather == DorrilixWeatherType.Cloudy ? 0f : -15f;
        }

        /// <summary>End distance for <see cref="UnityEngine.RenderSettings.fogEndDistance"/>.
        /// Tighter on heavy atmospheric weather than on Cloudy so nearby
        /// scenery is fogged enough to read clearly on each swatch.</summary>
        public static float EndDistanceFor(DorrilixWeatherType weather)
        {
            return weather == DorrilixWeatherType.Cloudy ? 800f : 400f;
        }

        Color WeatherTintedColor()
        {
            var tint = new Color(0.5f, 0.52f, 0.55f); // neutral grey
            var greyAmount = GreyAmountFor(weather);
            var brightnessMul = BrightnessFor(weather);
            // For example, HeavyRain on the default base colour lerps 70% to grey, giving about
            // (0.59, 0.62, 0.65), then times 0.55 gives about (0.32, 0.34, 0.36).
            return Color.Lerp(fogColor, tint, greyAmount) * brightnessMul;
        }

        static float GreyAmountFor(DorrilixWeatherType weather) => weather switch
        {
            DorrilixWeatherType.Fog => 0.45f,
            DorrilixWeatherType.Cloudy => 0.35f,
            DorrilixWeatherType.LightRain => 0.5f,
            DorrilixWeatherType.HeavyRain => 0.7f,
            DorrilixWeatherType.Thunderstorm => 0.8f,
            DorrilixWeatherType.NightRain => 0.55f,
            _ => 0f
        };

        static float BrightnessFor(DorrilixWeatherType weather) => weather switch
        {
            DorrilixWeatherType.Fog => 0.9f,
            DorrilixWeatherType.Cloudy => 0.85f,
            DorrilixWeatherType.LightRain => 0.75f,
            DorrilixWeatherType.HeavyRain => 0.55f,
            DorrilixWeatherType.Thunderstorm => 0.45f,
            DorrilixWeatherType.NightRain => 0.6f,
            _ => 1f
        };
    }
}
