using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    /// <summary>
    /// Classifies the device into a quality tier from its hardware. Used by
    /// <see cref="DorrilixAdaptiveQuality"/> to trim gameplay detail on weaker phones
    /// while keeping high-end devices visually rich.
    /// </summary>
    public static class DorrilixDeviceProfiler
    {
        public static DorrilixDeviceTier Detect()
        {
            // Clamped to at least 1 so a platform reporting zero or negative memory or cores still
            // yields a tier.
            int ram = Mathf.Max(1, SystemInfo.systemMemorySize);
            int vram = Mathf.Max(1, SystemInfo.graphicsMemorySize);
            int cores = Mathf.Max(1, SystemInfo.processorCount);

            if (Application.isMobilePlatform)
            {
                // Mobile tops out at Medium; a single weak value in RAM, VRAM or core count drops
                // it to Low.
                if (ram < 3000 || vram < 1024 || cores <= 4) return DorrilixDeviceTier.Low;
                return DorrilixDeviceTier.Medium;
            }

            // Desktop / editor.
            if (ram < 4000 || vram < 1024 || cores <= 2) return DorrilixDeviceTier.Low;
            // Desktop needs at least 8000 MB RAM, 2048 MB VRAM and 5 cores for High.
            if (ram < 8000 || vram < 2048 || cores <= 4) return DorrilixDeviceTier.Medium;
            return DorrilixDeviceTier.High;
        }

        public static string Summary(DorrilixDeviceTier tier) =>
            $"{tier}  ({SystemInfo.systemMemorySize}MB RAM, {SystemInfo.graphicsMemorySize}MB VRAM, {SystemInfo.processorCount} cores)";
    }
}
