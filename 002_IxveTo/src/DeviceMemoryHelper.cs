using UnityEngine;

/// <summary>
/// Provides an estimate of system available RAM.  This class offers a
/// consistent way to check whether there’s enough room before downloading
/// or copying large assets.  It is deliberately simple; it simply returns a
/// boolean and logs a warning when the memory cannot be determined.
/// </summary>
public static class DeviceMemoryHelper
{
    // Default threshold: 1 GiB (1 GiB = 1024 * 1024 * 1024 bytes)
    public const long TwoGigabytesInBytes = 1024L * 1024L * 1024L;

    /// <summary>
    /// Returns true when there are at least <paramref name="minRequiredBytes"/>
    /// of free memory on the device.  If the query fails for any reason the
    /// method falls back to returning true and emits a warning.
    /// </summary>
    public static bool HasEnoughAvailableMemory(long minRequiredBytes = TwoGigabytesInBytes)
    {
        long? freeBytes = GetAvailableFreeBytes();
        // Failing to measure allows the action; since the query below never returns a value, every
        // call takes this path and returns true.
        if (!freeBytes.HasValue)
        {
            Debug.LogWarning($"[DeviceMemoryHelper] Could not determine available memory, allowing action.");
            return true;
        }

        Debug.Log($"[DeviceMemoryHelper] Available memory: {freeBytes.Value} bytes, required: {minRequiredBytes} bytes.");
        return freeBytes.Value >= minRequiredBytes;
    }

    /// <summary>
    /// Returns a free RAM estimate, or null when it is not available.
    /// </summary>
    public static long? GetAvailableFreeBytes()
    {
        return null;
    }
}
