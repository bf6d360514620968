/*
 * Normalizes a weather string for display and maps it to one of five icon sprites supplied by the
 * caller.
 */
using UnityEngine;

public static class WeatherDisplayUtility
{
    public static string GetDisplayText(string weather)
    {
        // Null, empty or whitespace-only input is shown as "SUNNY"; otherwise, for example, "
        // light rain " becomes "LIGHT RAIN".
        if (string.IsNullOrWhiteSpace(weather))
        {
            return "SUNNY";
        }

        return weather.Trim().ToUpperInvariant();
    }

    public static Sprite GetIcon(
        string weather,
        Sprite clearIcon,
        Sprite sunnyIcon,
        Sprite cloudyIcon,
        Sprite nightIcon,
        Sprite rainyIcon)
    {
        // Matching ignores case and surrounding spaces. Fog shares the cloudy icon and
        // thunderstorm shares the night icon, while unknown or null input falls back to sunnyIcon.
        switch ((weather ?? string.Empty).Trim().ToLowerInvariant())
        {
            case "clear":
                return clearIcon;
            case "cloudy":
                return cloudyIcon;
            case "fog":
                return cloudyIcon;
            case "night":
                return nightIcon;
            case "thunderstorm":
                return nightIcon;
            case "light rain":
                return rainyIcon;
            case "heavy rain":
                return rainyIcon;
            case "night rain":
                return rainyIcon;
            case "sunny":
            default:
                return sunnyIcon;
        }
    }
}
