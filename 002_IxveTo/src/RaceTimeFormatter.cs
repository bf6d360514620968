/*
 * Turns race times, given as plain seconds or as colon-separated text, into display strings, and
 * returns a fallback when the input cannot be read. TryParse is the single parser behind both
 * string overloads. FormatMmSsFff holds the minutes display rule that the numeric overload shares.
 */
using System;
using System.Globalization;

/// <summary>
/// Presentation-only formatter for race clocks and split times.
/// Keeps the existing payload shapes intact while centralising the HH:mm:ss / mm:ss.fff display rules.
/// </summary>
public static class RaceTimeFormatter
{
    public static string ToHHmmss(string rawTime, string fallback = "--")
    {
        if (!TryParse(rawTime, out TimeSpan time)) return fallback;

        // Hours are not capped at 24, so 90061 seconds (25 h 1 min 1 s) shows as 25:01:01, and
        // fractions of a second are dropped.
        return
            $"{(int)time.TotalHours:00}:{time.Minutes:00}:{time.Seconds:00}";
    }

    public static string ToMmSsFff(string rawTime, string fallback = "--")
    {
        if (!TryParse(rawTime, out TimeSpan time)) return fallback;

        return FormatMmSsFff(time);
    }

    public static string ToMmSsFff(double totalSeconds, string fallback = "--")
    {
        if (double.IsNaN(totalSeconds) || double.IsInfinity(totalSeconds)) return fallback;

        // Negative input is clamped to zero, so -3.5 shows as 00:00.000.
        return FormatMmSsFff(TimeSpan.FromSeconds(Math.Max(0d, totalSeconds)));
    }

    private static string FormatMmSsFff(TimeSpan time)
    {
        // Minutes come from TotalMinutes and can go past 59: 3725.5 seconds shows as 62:05.500.
        return $"{(int)time.TotalMinutes:00}:{time.Seconds:00}.{time.Milliseconds:000}";
    }

    public static bool TryParse(string rawTime, out TimeSpan time)
    {
        time = TimeSpan.Zero;
        if (string.IsNullOrWhiteSpace(rawTime)) return false;

        rawTime = rawTime.Trim();

        // Any colon selects the clock parser, which never falls back to plain seconds, so
        // "1:2:3:4" fails.
        if (rawTime.Contains(":"))
        {
            return TryParseColonSeparated(rawTime, out time);
        }

        // Because of the invariant culture, "83.25" reads as 83.25 seconds on every device locale,
        // while "83,25" is rejected.
        if (double.TryParse(
                rawTime,
                NumberStyles.Float,
                CultureInfo.InvariantCulture,
                out double seconds))
        {
            time = TimeSpan.FromSeconds(seconds);
            return true;
        }

        return false;
    }

    private static bool TryParseColonSeparated(string rawTime, out TimeSpan time)
    {
        time = TimeSpan.Zero;
        string[] parts = rawTime.Split(':');

        // Handles the m:ss form: "1:23.456" gives 1 minute plus 23.456 seconds. Seconds are not
        // range-checked, so "1:75" reads as 2:15.
        if (parts.Length == 2
            && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int minutes)
            && double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out double seconds))
        {
            time = TimeSpan.FromMinutes(minutes) + TimeSpan.FromSeconds(seconds);
            return true;
        }

        if (parts.Length == 3
            && int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int hours)
            && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int mins)
            && double.TryParse(parts[2], NumberStyles.Float, CultureInfo.InvariantCulture, out double secs))
        {
            // Handles the h:m:s form: "1:02:03.5" gives 1 h 2 min 3.5 s.
            time = new TimeSpan(hours, mins, 0) + TimeSpan.FromSeconds(secs);
            return true;
        }

        return false;
    }
}
