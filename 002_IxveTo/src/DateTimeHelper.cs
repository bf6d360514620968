/*
 * Parses an ISO date string as UTC and shifts it forward by a fixed 5:30 offset. Empty or
 * unparseable input returns DateTime.MinValue, and a parse failure is also logged as an error.
 */
using System;
using UnityEngine;

public static class DateTimeHelper
{
    private static readonly TimeSpan IST_OFFSET = new TimeSpan(5, 30, 0);

    public static DateTime ParseISOStringToIST(string isoDate)
    {
        if (string.IsNullOrEmpty(isoDate)) return DateTime.MinValue;

        try
        {
            DateTime serverDate = DateTime.Parse(
                isoDate,
                System.Globalization.CultureInfo.InvariantCulture,
                System.Globalization.DateTimeStyles.AdjustToUniversal | System.Globalization.DateTimeStyles.AssumeUniversal
            );

            // Add moves the clock value, so 10:00 UTC becomes 15:30, and the Utc Kind set by
            // AdjustToUniversal is kept.
            return serverDate.Add(IST_OFFSET);
        }
        catch (Exception ex)
        {
            Debug.LogError("Date Parse Error: " + ex.Message);
            return DateTime.MinValue;
        }
    }
}
