/// <summary>
/// Where a fixture stands in its life, as TournamentFeatureLogic.EvaluateFixtureLifecycle works
/// it out: before the start, live (window, attempts left, unlimited), in the finalize grace of a
/// knockout or group match, or over.
/// </summary>
public enum FixtureLifecycleStatus
{
    Countdown,
    Live,
    WindowLive,
    AttemptsRemaining,
    Unlimited,
    FinalizeGrace,
    Completed,
}
