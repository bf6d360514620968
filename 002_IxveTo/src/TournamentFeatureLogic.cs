using System;
using System.Collections.Generic;

public static class TournamentFeatureLogic
{
    // ========================================================================
    // TOP-LEVEL LADDER EVALUATION
    // ========================================================================
    public static TournamentUIState Evaluate(in TournamentFeatureContext ctx)
    {
        // Highest priority: once the tournament's overall end date passes the
        // tournament is completed no matter what state the user sits in.
        if (IsTournamentCompleted(ctx)) return TournamentUIState.Completed;

        // Live Match overrides the registration chips entirely,
        // but only when the user actually has an approved signup.
        if (ctx.HasLiveMatch && ctx.RegistrationStatus == RegistrationStatus.Approved)
            return EvaluateLiveMatchState(ctx);

        // Registration progression.
        return EvaluateRegistrationLadder(ctx);
    }

    /// <summary>Rejoin applies only after a participant has checked in and is still
    /// actively playing.</summary>
    public static bool ShouldShowRejoin(ReadyStatus readyStatus, GamePlayStatus gamePlayStatus)
    {
        // Late counts as checked in.
        bool checkedIn = readyStatus == ReadyStatus.CheckedIn || readyStatus == ReadyStatus.Late;
        return checkedIn && gamePlayStatus == GamePlayStatus.Started;
    }

    public static bool IsTournamentCompleted(in TournamentFeatureContext ctx)
    {
        return ctx.TournamentEndUtc != DateTime.MinValue && ctx.NowUtc > ctx.TournamentEndUtc;
    }

    public static bool IsMatchTimeOver(in TournamentFeatureContext ctx)
    {
        return ctx.HasLiveMatch && ctx.MatchEndUtc != DateTime.MinValue && ctx.NowUtc > ctx.MatchEndUtc;
    }

    // ========================================================================
    // GAMEPLAY-FINISHED PREDICATE
    // ----------------------------------------------------------------------------
    // Gameplay-finished == the player's match is done and they should not be
    // offered Check-In / Rejoin.
    // ========================================================================
    public static bool IsGameplayFinished(GamePlayStatus g)
        => g == GamePlayStatus.Disqualified
        || g == GamePlayStatus.Completed
        || g == GamePlayStatus.Incompleted;

    // ========================================================================
    // LIVE MATCH STATE
    // ========================================================================
    private static TournamentUIState EvaluateLiveMatchState(in TournamentFeatureContext ctx)
    {
        bool gameplayFinished = IsGameplayFinished(ctx.GamePlayStatus);

        if (ctx.StageType == StageType.Knockout || ctx.StageType == StageType.Group)
        {
            // Once gameplay is terminal, collapse to a single action.
            if (gameplayFinished)
            {
                return new TournamentUIState(
                    false, TournamentChip.None, false,
                    TournamentPrimaryAction.ViewDetails, true,
                    false, false, false, false,
                    false, false,
                    TimerTextKind.None, TimeSpan.Zero);
            }

            // Timer is evaluated before the Rejoin check, but Rejoin returns first and discards
            // it.
            var (inCountdown, inGracePeriod, gracePeriodOver, grace) = EvaluateKnockoutGroupTimer(
                ctx.NowUtc, ctx.MatchStartUtc, ctx.CountdownMinutes, ctx.BufferMinutes);

            // Rejoin takes precedence over a still-actionable Check-In.
            if (ShouldShowRejoin(ctx.ReadyStatus, ctx.GamePlayStatus))
            {
                return new TournamentUIState(
                    false, TournamentChip.None, false,
                    TournamentPrimaryAction.None, false,
                    false, false, true, true,
                    false, false,
                    TimerTextKind.None, TimeSpan.Zero);
            }

            // Scheduled matches show Check-In even outside the countdown, but it only becomes
            // actionable inside countdown or grace.
            bool showCheckIn = ctx.MatchStatus == MatchStatus.Scheduled || inCountdown || inGracePeriod;
            bool canCheckIn = (inCountdown || inGracePeriod) && !gracePeriodOver;
            // Outside grace this is the time until start, which is zero once grace is over.
            TimerTextKind timerKind = inGracePeriod ? TimerTextKind.GracePeriodCountdown : TimerTextKind.MatchCountdown;

            return new TournamentUIState(
                false, TournamentChip.None, false,
                TournamentPrimaryAction.None, false,
                showCheckIn, canCheckIn, false, false,
                gracePeriodOver, !gracePeriodOver,
                timerKind, grace);
        }

        // TimeTrial / Window: once checked in or the match has ended, only
        // VIEW DETAILS remains.
        bool matchEnded = ctx.MatchEndUtc != DateTime.MinValue && ctx.NowUtc > ctx.MatchEndUtc;
        bool checkedIn = ctx.ReadyStatus == ReadyStatus.CheckedIn || ctx.ReadyStatus == ReadyStatus.Late;
        if (checkedIn || matchEnded)
        {
            return new TournamentUIState(
                false, TournamentChip.Approved, false,
                TournamentPrimaryAction.ViewDetails, true,
                false, false, false, false,
                false, false,
                TimerTextKind.None, TimeSpan.Zero);
        }

        var (hasStarted, tt) = EvaluateThresholdTimer(ctx.NowUtc, ctx.MatchStartUtc);
        // Check-In is shown before start but only actionable at or after start.
        return new TournamentUIState(
            false, TournamentChip.None, false,
            TournamentPrimaryAction.None, false,
            true, hasStarted, false, false,
            hasStarted, !hasStarted,
            TimerTextKind.ThresholdCountdown, tt);
    }

    // ========================================================================
    // REGISTRATION LADDER
    // ========================================================================
    private static TournamentUIState EvaluateRegistrationLadder(in TournamentFeatureContext ctx)
    {
        // A registration already submitted shows its status chip.
        switch (ctx.RegistrationStatus)
        {
            // Any submitted status ends the ladder here. Date checks only run when there is no
            // status.
            case RegistrationStatus.Pending:
                // Registration done, awaiting approval.
                return new TournamentUIState(
                    false, TournamentChip.Pending, false,
                    TournamentPrimaryAction.ViewDetails, true,
                    false, false, false, false,
                    false, false,
                    TimerTextKind.None, TimeSpan.Zero);

            case RegistrationStatus.Approved:
                return new TournamentUIState(
                    false, TournamentChip.Approved, false,
                    TournamentPrimaryAction.ViewDetails, true,
                    false, false, false, false,
                    false, false,
                    TimerTextKind.None, TimeSpan.Zero);

            case RegistrationStatus.Rejected:
                return new TournamentUIState(
                    false, TournamentChip.Rejected, false,
                    TournamentPrimaryAction.ViewDetails, true,
                    false, false, false, false,
                    false, false,
                    TimerTextKind.None, TimeSpan.Zero);
        }

        // No registration signup yet: walk the registration dates.
        //   now < start  -> NOTIFY ME
        //   start..end   -> Registration in progress + REGISTER + countdown
        //   now > end    -> Registration closed
        if (ctx.NowUtc < ctx.RegistrationStartUtc)
        {
            return new TournamentUIState(
                false, TournamentChip.None, false,
                TournamentPrimaryAction.NotifyMe, true,
                false, false, false, false,
                false, false,
                TimerTextKind.None, TimeSpan.Zero);
        }

        // Relies on registration start being before end. Reversed dates skip straight to closed.
        if (ctx.NowUtc < ctx.RegistrationEndUtc)
        {
            return new TournamentUIState(
                false, TournamentChip.RegOpen, false,
                TournamentPrimaryAction.Register, true,
                false, false, false, false,
                false, true,
                TimerTextKind.RegistrationCountdown,
                ctx.RegistrationEndUtc - ctx.NowUtc);
        }

        return new TournamentUIState(
            false, TournamentChip.RegClosed, true,
            TournamentPrimaryAction.ViewDetails, true,
            false, false, false, false,
            false, false,
            TimerTextKind.None, TimeSpan.Zero);
    }

    // ========================================================================
    // TIMER PRIMITIVES
    // ========================================================================
    public static (bool inCountdown, bool inGracePeriod, bool gracePeriodOver, TimeSpan grace)
        EvaluateKnockoutGroupTimer(DateTime now, DateTime matchStart, int countdownMinutes, int bufferMinutes)
    {
        double secondsRemaining = (matchStart - now).TotalSeconds;
        double bufferSeconds = bufferMinutes * 60.0;
        double countdownSeconds = countdownMinutes * 60.0;

        // Example with countdown 10 and buffer 5: 300 s before start is countdown; 120 s after
        // start is grace with 180 s left; 300 s or more after start is over.
        bool inCountdown = secondsRemaining <= countdownSeconds && secondsRemaining > 0;
        // A buffer of 0 gives no grace period at all, and the state flips straight to over at
        // start.
        bool inGracePeriod = secondsRemaining <= 0 && secondsRemaining > -bufferSeconds;
        bool gracePeriodOver = secondsRemaining <= -bufferSeconds;

        // grace == remaining time inside the buffer window while in the grace
        // period, otherwise the time left until the match starts.
        TimeSpan grace = inGracePeriod
            ? TimeSpan.FromSeconds(Math.Max(0, bufferSeconds + secondsRemaining))
            : TimeSpan.FromSeconds(Math.Max(0, secondsRemaining));

        return (inCountdown, inGracePeriod, gracePeriodOver, grace);
    }

    public static (bool hasStarted, TimeSpan timer) EvaluateThresholdTimer(DateTime now, DateTime matchStart)
    {
        bool hasStarted = now >= matchStart;
        TimeSpan timer = hasStarted ? TimeSpan.Zero : matchStart - now;
        return (hasStarted, timer);
    }

    // ========================================================================
    // FIXTURE LIFECYCLE RESOLVER (shared TimeTrial + Window engine)
    // ----------------------------------------------------------------------------
    //  Before event start                      -> Countdown
    //  TimeTrial: expired                      -> Completed
    //             unlimited attempts           -> Unlimited
    //             all attempts used            -> Completed
    //             otherwise                    -> AttemptsRemaining
    //  Window:    already reported or expired  -> Completed
    //             otherwise                    -> WindowLive
    //  Knockout / Group: grace period decides the status.
    // ========================================================================
    public static (FixtureLifecycleStatus status, TimeSpan timeRemaining)
        EvaluateFixtureLifecycle(
            DateTime now,
            DateTime matchStartUtc,
            DateTime? matchEndUtc,
            int countdownMinutes,
            int bufferMinutes,
            bool isTimeTrial,
            bool isWindow,
            int? noOfAttempts,
            int? completedAttempts,
            bool unlimitedAttempts)
    {
        // Before the event starts -> countdown.
        if (now < matchStartUtc)
        {
            return (FixtureLifecycleStatus.Countdown, matchStartUtc - now);
        }

        if (isTimeTrial)
        {
            // A missing end date counts as expired.
            if (!matchEndUtc.HasValue || now > matchEndUtc.Value)
                return (FixtureLifecycleStatus.Completed, TimeSpan.Zero); // expired

            if (unlimitedAttempts)
                return (FixtureLifecycleStatus.Unlimited, TimeSpan.Zero);

            if (noOfAttempts.HasValue && completedAttempts.HasValue &&
                completedAttempts.Value >= noOfAttempts.Value)
            {
                return (FixtureLifecycleStatus.Completed, TimeSpan.Zero); // exhausted
            }

            return (FixtureLifecycleStatus.AttemptsRemaining, TimeSpan.Zero); // still live
        }
        if (isWindow)
        {
            // A window ends the moment a user reports; expiry is checked second.
            if (completedAttempts > 0)
            {
                return (FixtureLifecycleStatus.Completed, TimeSpan.Zero);
            }

            if (!matchEndUtc.HasValue || now > matchEndUtc.Value)
                return (FixtureLifecycleStatus.Completed, TimeSpan.Zero); // expired

            return (FixtureLifecycleStatus.WindowLive, matchEndUtc.Value - now);
        }

        // ---- Operational timer (KO & GRP only) --------
        (bool inCountdown, bool inGracePeriod, bool gracePeriodOver, TimeSpan grace) =
            EvaluateKnockoutGroupTimer(now, matchStartUtc, countdownMinutes, bufferMinutes);

        // Knockout/Group returns Completed both before grace (impossible here, since now >= start)
        // and after it. Only inside the buffer is it FinalizeGrace.
        return (inGracePeriod
                ? FixtureLifecycleStatus.FinalizeGrace
                : FixtureLifecycleStatus.Completed, grace);
    }

    // ========================================================================
    // CHECK-IN ACTIONABILITY
    // ----------------------------------------------------------------------------
    // Answers "may the CHECK IN action be taken now". For TimeTrial/Window the
    // check-in window opens countdownMinutes before the match start and closes
    // at the match end. Cancelled fixtures, exhausted TimeTrial attempts and
    // already reported windows cannot check in. Knockout/Group never check in here.
    // ========================================================================
    public static bool CanCheckInFixture(
        DateTime now,
        DateTime matchStartUtc,
        int countdownMinutes,
        DateTime? matchEndUtc,
        bool isTimeTrial,
        bool isWindow,
        int? noOfAttempts,
        int? completedAttempts,
        bool unlimitedAttempts,
        bool isCancelled)
    {
        if (isCancelled) return false;

        // Both bounds are exclusive. Example: start 12:00, countdown 15 opens after 11:45 and
        // closes before the match end.
        DateTime checkInStart = matchStartUtc.AddMinutes(-countdownMinutes);

        if (isTimeTrial)
        {
            if (!matchEndUtc.HasValue) return false;
            // With unlimited attempts the count is ignored. A missing attempt limit also allows
            // check-in.
            if (noOfAttempts.HasValue && completedAttempts.HasValue && !unlimitedAttempts &&
                completedAttempts.Value >= noOfAttempts.Value)
                return false;
            return now > checkInStart && now < matchEndUtc.Value;
        }
        if (isWindow)
        {
            if (!matchEndUtc.HasValue) return false;
            // Already reported => window has effectively ended for this user.
            if (completedAttempts > 0) return false;
            return now > checkInStart && now < matchEndUtc.Value;
        }

        return false;
    }

    // ========================================================================
    // WINDOW RESULT ORDER
    // ----------------------------------------------------------------------------
    // Input: roundsPlayedInOrder[n] = has the user already played slot n?
    // Returns the number of played slots as the next pending slot index, or -1
    // when every slot has been played.
    // ========================================================================
    public static int FindEarliestPendingWindowRoundIndex(IReadOnlyList<bool> roundsPlayedInOrder)
    {
        // Counts played slots rather than finding the first false, so this assumes slots are
        // played in order. Example: [true,true,false] gives 2, and [true,true] gives -1.
        int firstUnplayed = 0;
        for (int i = 0; i < roundsPlayedInOrder.Count; i++)
            if (roundsPlayedInOrder[i]) firstUnplayed++;

        return firstUnplayed < roundsPlayedInOrder.Count ? firstUnplayed : -1;
    }
}
