/// <summary>How far a participant got with playing a match.</summary>
public enum GamePlayStatus
{
    Unknown,
    Pending,
    NotStarted,
    Started,
    Completed,
    Incompleted,
    Disqualified,
}
