/// <summary>The status chip a tournament card shows.</summary>
public enum TournamentChip
{
    None,
    Pending,
    Approved,
    ApprovedNotCheckedIn,
    Rejected,
    RegOpen,
    RegClosed,
    Completed,
}
