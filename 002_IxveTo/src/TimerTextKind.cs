/// <summary>Which countdown a tournament card's timer text shows, so the view can label it.</summary>
public enum TimerTextKind
{
    None,
    RegistrationCountdown,
    MatchCountdown,
    GracePeriodCountdown,
    BufferCountdown,
    ThresholdCountdown,
}
