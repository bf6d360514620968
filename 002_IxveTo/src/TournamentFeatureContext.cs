using System;

/// <summary>
/// Everything TournamentFeatureLogic.Evaluate needs to decide what one tournament card shows:
/// the player's registration, the tournament and registration dates, the server's current time
/// and, when the player has a live match, that match's stage, statuses and timing. A date that
/// was never set stays DateTime.MinValue, which the logic reads as "not known".
/// </summary>
public struct TournamentFeatureContext
{
    public string TournamentId { get; set; }
    public RegistrationStatus RegistrationStatus { get; set; }

    public DateTime RegistrationStartUtc { get; set; }
    public DateTime RegistrationEndUtc { get; set; }
    public DateTime TournamentStartUtc { get; set; }
    public DateTime TournamentEndUtc { get; set; }

    /// <summary>The server's time, so every card counts down against the same clock.</summary>
    public DateTime NowUtc { get; set; }

    public bool HasLiveMatch { get; set; }
    public StageType StageType { get; set; }
    public MatchStatus MatchStatus { get; set; }
    public ReadyStatus ReadyStatus { get; set; }
    public GamePlayStatus GamePlayStatus { get; set; }
    public DateTime MatchStartUtc { get; set; }
    public DateTime MatchEndUtc { get; set; }

    /// <summary>Minutes before the match start at which check-in opens.</summary>
    public int CountdownMinutes { get; set; }

    /// <summary>Minutes after the match start during which a late check-in is still taken.</summary>
    public int BufferMinutes { get; set; }
}
