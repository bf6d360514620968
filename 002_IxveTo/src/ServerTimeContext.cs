using System;
using System.Globalization;

/// <summary>
/// Lightweight fallback clock. Seeded from the server's current_time and
/// ticked with unscaled time.
/// </summary>
public sealed class ServerTimeContext
{
    /// <summary>
    /// Unparseable input falls back to the device UtcNow with HasServerTime false.
    /// </summary>
    private DateTime baseServerUtc;       // server UTC instant at last sync
    private float elapsedUnscaled;        // Time.unscaledDeltaTime accumulated since sync

    public bool HasServerTime { get; private set; }

    public void Reset(string serverNowIso)
    {
        elapsedUnscaled = 0f;

        if (!string.IsNullOrEmpty(serverNowIso) &&
       DateTime.TryParse(serverNowIso, CultureInfo.InvariantCulture,
       DateTimeStyles.AssumeUniversal | DateTimeStyles.AdjustToUniversal,
       out var now))
{
    baseServerUtc = now;
    HasServerTime = true;
}
        
        else
        {
            baseServerUtc = DateTime.UtcNow; // weak fallback
            HasServerTime = false;
        }
    }

    public void Tick(float unscaledDeltaTime) => elapsedUnscaled += unscaledDeltaTime;

    /// <summary>
    /// Drift is limited to device timing since the last Reset. Tick must be called every frame, or
    /// NowUtc stands still.
    /// </summary>
    public DateTime NowUtc => baseServerUtc.AddSeconds(elapsedUnscaled);
}
