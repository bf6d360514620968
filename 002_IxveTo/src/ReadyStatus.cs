/// <summary>A participant's check-in for a match; Late still counts as checked in.</summary>
public enum ReadyStatus
{
    None,
    Pending,
    CheckedIn,
    Late,
}
