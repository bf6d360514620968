/// <summary>The player's registration for a tournament, as TournamentStatusParser reads it.</summary>
public enum RegistrationStatus
{
    None,
    Pending,
    Approved,
    Rejected,
}
