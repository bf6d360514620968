/// <summary>The format of a tournament stage.</summary>
public enum StageType
{
    Unknown,
    Knockout,
    Group,
    Window,
    TimeTrial,
}
