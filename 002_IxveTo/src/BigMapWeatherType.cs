/// <summary>The weather variants a track's big-map image comes in.</summary>
public enum BigMapWeatherType
{
    Sunny,
    Cloudy,
    Fog,
    Rain,
}
