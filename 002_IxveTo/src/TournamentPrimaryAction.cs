/// <summary>The main button of a tournament card.</summary>
public enum TournamentPrimaryAction
{
    None,
    Register,
    NotifyMe,
    ViewDetails,
}
