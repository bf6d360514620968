/// <summary>A match's status on the server, as TournamentStatusParser reads it.</summary>
public enum MatchStatus
{
    Unknown,
    Scheduled,
    Live,
    Completed,
    Cancelled,
}
