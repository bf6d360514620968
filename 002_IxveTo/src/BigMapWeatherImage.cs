using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BigMapWeatherSpriteData
{
    public BigMapWeatherType weatherType;  // the weather variant
    public Sprite mapSprite;               // the image to show for that weather
}

public class BigMapWeatherImage : MonoBehaviour
{
    [Header("Big Map Image")]
    public Image bigMapImage; // the UI image instantiated from the prefab

    [Header("Weather Map Sprites (per track)")]
    public BigMapWeatherSpriteData[] weatherMapSprites;

    public void AssignMapSpriteForCurrentWeather()
    {
        // Get selected weather string from GameSessionManager
        string selectedWeather = GameSessionManager.Instance != null ? GameSessionManager.Instance.selectedWeather : null;

        // Map the string to BigMapWeatherType, falling back to Rain for unknown values
        BigMapWeatherType mapWeather = GetMapWeatherType(selectedWeather);

        // Find match in the prefab's custom array
        foreach (var data in weatherMapSprites)
        {
            if (data.weatherType == mapWeather)
            {
                if (bigMapImage != null) 
                    bigMapImage.sprite = data.mapSprite;
                return;
            }
        }
    }

    // Helper: map string to BigMapWeatherType
    private BigMapWeatherType GetMapWeatherType(string weather)
    {
        // Missing weather maps to Sunny, while any text not listed maps to Rain.
        if (string.IsNullOrEmpty(weather)) return BigMapWeatherType.Sunny;

        // Normalize: lowercase, trim spaces
        weather = weather.Trim().ToLower();

        switch (weather)
        {
            case "clear / sunny":
            case "clear":
            case "sunny":
                return BigMapWeatherType.Sunny;

            case "cloudy":
                return BigMapWeatherType.Cloudy;

            case "fog":
                return BigMapWeatherType.Fog;

            default:
                return BigMapWeatherType.Rain; // fallback
        }
    }
}
