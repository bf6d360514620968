/// <summary>
/// The free-play tab. Its name in lower case is the mode the free-play list request sends
/// ("hotlap", "timetrial"); All sends no mode.
/// </summary>
public enum FreePlayCategory
{
    All,
    TimeTrial,
    HotLap,
}
