/*
 * Turns raw status strings into enum values. Input is trimmed and lowercased first, so case and
 * surrounding spaces do not matter. Null, empty or whitespace-only input quietly maps to each
 * enum's empty value. Unknown text logs a warning and falls back to that same value.
 */
using UnityEngine;

public static class TournamentStatusParser
{
    public static RegistrationStatus ParseRegistrationStatus(string raw)
    {
        switch (Normalize(raw))
        {
            // Whitespace-only input also lands here, because Normalize trims it to "". For
            // example, "  Approved " becomes "approved" and maps to Approved.
            case "":                return RegistrationStatus.None;
            case "pending":         return RegistrationStatus.Pending;
            case "approved":        return RegistrationStatus.Approved;
            // Two server words, "declined" and "rejected", both map to the single Rejected value.
            case "declined":
            case "rejected":        return RegistrationStatus.Rejected;
            default:
                Debug.LogWarning($"[{nameof(TournamentStatusParser)}] Unknown registration status '{raw}'");
                return RegistrationStatus.None;
        }
    }

    public static MatchStatus ParseMatchStatus(string raw)
    {
        switch (Normalize(raw))
        {
            case "":                return MatchStatus.Unknown;
            case "scheduled":       return MatchStatus.Scheduled;
            case "live":            return MatchStatus.Live;
            case "completed":       return MatchStatus.Completed;
            // Both spellings are accepted and map to Cancelled.
            case "cancelled":
            case "canceled":        return MatchStatus.Cancelled;
            default:
                Debug.LogWarning($"[{nameof(TournamentStatusParser)}] Unknown match status '{raw}'");
                return MatchStatus.Unknown;
        }
    }

    public static ReadyStatus ParseReadyStatus(string raw)
    {
        switch (Normalize(raw))
        {
            case "":                return ReadyStatus.None;
            case "pending":         return ReadyStatus.Pending;
            case "checked_in":      return ReadyStatus.CheckedIn;
            case "late":            return ReadyStatus.Late;
            default:
                Debug.LogWarning($"[{nameof(TournamentStatusParser)}] Unknown ready status '{raw}'");
                return ReadyStatus.None;
        }
    }

    public static GamePlayStatus ParseGamePlayStatus(string raw)
    {
        switch (Normalize(raw))
        {
            case "":                    return GamePlayStatus.Unknown;
            case "pending":             return GamePlayStatus.Pending;
            case "not_started":         return GamePlayStatus.NotStarted;
            case "started":             return GamePlayStatus.Started;
            case "completed":           return GamePlayStatus.Completed;
            case "incompleted":         return GamePlayStatus.Incompleted;
            case "disqualified":        return GamePlayStatus.Disqualified;
            default:
                Debug.LogWarning($"[{nameof(TournamentStatusParser)}] Unknown game play status '{raw}'");
                return GamePlayStatus.Unknown;
        }
    }

    /// <summary>
    /// The flags can force Window or TimeTrial when the raw text does not name a stage.
    /// </summary>
    public static StageType ParseStageType(
        string raw,
        bool isTimeTrialFlag = false,
        bool isWindowModeFlag = false)
    {
        string normalized = Normalize(raw);

        // Order matters here. An explicit "knockout" or "group" beats both flags, and the window
        // check comes before the time-trial check. For example, raw "time_trial" with
        // isWindowModeFlag true returns Window.
        if (normalized == "knockout") return StageType.Knockout;
        if (normalized == "group")    return StageType.Group;
        if (normalized == "window" || isWindowModeFlag)  return StageType.Window;
        if (normalized == "time_trial" || isTimeTrialFlag) return StageType.TimeTrial;

        // Empty input with no flags set returns Unknown without a warning. Only unrecognised
        // non-empty text is logged.
        if (!string.IsNullOrEmpty(normalized))
            Debug.LogWarning($"[{nameof(TournamentStatusParser)}] Unknown stage type '{raw}'");

        return StageType.Unknown;
    }

    public static bool IsOffline(string mode)
    {
        return Normalize(mode) == "offline";
    }

    private static string Normalize(string raw)
    {
        // Every parser in this class goes through this, so "OFFLINE " also counts as offline.
        return string.IsNullOrEmpty(raw) ? "" : raw.Trim().ToLowerInvariant();
    }
}
