/*
 * Parses ISO date strings to UTC and turns time spans or UTC instants into display strings: a
 * clock, a days-hours-minutes form, and an absolute date shifted to Indian Standard Time.
 */
using System;
using System.Globalization;
using UnityEngine;

public static class TournamentTimeFormatter
{
    /// <summary>
    /// A fixed +5:30 shift with no daylight-saving rules, added directly to UTC values.
    /// </summary>
    private static readonly TimeSpan IST_OFFSET = new TimeSpan(5, 30, 0);

    public static DateTime ParseIsoToUtc(string isoDate)
    {
        // DateTime.MinValue is the sentinel returned for both empty and unparseable input.
        if (string.IsNullOrEmpty(isoDate)) return DateTime.MinValue;

        // AssumeUniversal treats a string with no offset as UTC, and AdjustToUniversal converts a
        // string with an offset to UTC. So a value ending in +05:30 comes back 5.5 hours earlier.
        if (DateTime.TryParse(isoDate,
            CultureInfo.InvariantCulture,
            DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal,
            out DateTime result))
        {
            return result;
        }

        Debug.LogError($"[{nameof(TournamentTimeFormatter)}] Failed to parse date '{isoDate}'");
        return DateTime.MinValue;
    }

    public static string FormatClock(TimeSpan ts)
    {
        // TotalHours lets hours go past 24. For example, 1 day 2h 3m 4s gives "26:03:04".
        return $"{(int)ts.TotalHours:00}:{ts.Minutes:00}:{ts.Seconds:00}";
    }

    public static string FormatDaysHoursMinutes(TimeSpan ts)
    {
        // Uses the Days component. For example, 1 day 2h 3m gives "01d 02h 03m".
        return $"{ts.Days:D2}d {ts.Hours:D2}h {ts.Minutes:D2}m";
    }

    public static string FormatAbsoluteIst(DateTime targetUtc)
    {
        DateTime istTime = targetUtc.Add(IST_OFFSET);
        string suffix = "th";
        int day = istTime.Day;

        // Days 11, 12 and 13 are not listed, so they keep "th". Day 22 gives "22nd", followed by
        // the uppercased month, year and 12-hour time with AM or PM.
        switch (day)
        {
            case 1: case 21: case 31: suffix = "st"; break;
            case 2: case 22:          suffix = "nd"; break;
            case 3: case 23:          suffix = "rd"; break;
        }

        return $"{day}{suffix} {istTime.ToString("MMM yyyy hh:mm tt", CultureInfo.InvariantCulture).ToUpperInvariant()}";
    }
}
