/*
 * An immutable snapshot of how a tournament card should look. It covers the status chip, the
 * registration-closed chip, the primary action, the check-in and rejoin buttons, the match-started
 * text and the countdown timer. Values are set only through the constructor, and Completed is a
 * ready-made preset.
 */
using System;

public readonly struct TournamentUIState
{
    /// <summary>
    /// Because the struct is readonly, a changed display needs a new instance built through the
    /// constructor; fields cannot be edited in place.
    /// </summary>
    public readonly bool IsTournamentCompleted;
    public readonly TournamentChip Chip;
    public readonly bool ShowRegClosedChip;

    public readonly TournamentPrimaryAction PrimaryAction;
    public readonly bool PrimaryActionInteractable;

    /// <summary>
    /// Each button has a pair of flags, one for whether it is shown and one for whether it can be
    /// pressed, so a shown button can still be disabled.
    /// </summary>
    public readonly bool ShowCheckIn;
    public readonly bool CheckInInteractable;

    public readonly bool ShowRejoin;
    public readonly bool RejoinInteractable;

    public readonly bool ShowMatchStartedText;

    /// <summary>
    /// TimerKind picks what the timer text means, and TimerRemaining holds the span to display.
    /// Both matter only when ShowTimerText is true.
    /// </summary>
    public readonly bool ShowTimerText;
    public readonly TimerTextKind TimerKind;
    public readonly TimeSpan TimerRemaining;

    public TournamentUIState(
        bool isTournamentCompleted,
        TournamentChip chip,
        bool showRegClosedChip,
        TournamentPrimaryAction primaryAction,
        bool primaryActionInteractable,
        bool showCheckIn,
        bool checkInInteractable,
        bool showRejoin,
        bool rejoinInteractable,
        bool showMatchStartedText,
        bool showTimerText,
        TimerTextKind timerKind,
        TimeSpan timerRemaining)
    {
        IsTournamentCompleted = isTournamentCompleted;
        Chip = chip;
        ShowRegClosedChip = showRegClosedChip;
        PrimaryAction = primaryAction;
        PrimaryActionInteractable = primaryActionInteractable;
        ShowCheckIn = showCheckIn;
        CheckInInteractable = checkInInteractable;
        ShowRejoin = showRejoin;
        RejoinInteractable = rejoinInteractable;
        ShowMatchStartedText = showMatchStartedText;
        ShowTimerText = showTimerText;
        TimerKind = timerKind;
        TimerRemaining = timerRemaining;
    }

    /// <summary>
    /// A shared preset where only the ViewDetails primary action is shown and pressable. Check-in,
    /// rejoin, the registration-closed chip and all texts are hidden, with a None timer of zero
    /// length.
    /// </summary>
    public static readonly TournamentUIState Completed = new TournamentUIState(
        isTournamentCompleted: true,
        chip: TournamentChip.Completed,
        showRegClosedChip: false,
        primaryAction: TournamentPrimaryAction.ViewDetails,
        primaryActionInteractable: true,
        showCheckIn: false,
        checkInInteractable: false,
        showRejoin: false,
        rejoinInteractable: false,
        showMatchStartedText: false,
        showTimerText: false,
        timerKind: TimerTextKind.None,
        timerRemaining: TimeSpan.Zero
    );
}
