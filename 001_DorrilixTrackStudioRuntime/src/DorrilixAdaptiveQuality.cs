/*
 * On Start, records the device tier, detected or taken from the inspector, and hands an assigned
 * streamer the current graphics band.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public class DorrilixAdaptiveQuality : MonoBehaviour
    {
        [Tooltip("Detect the device tier automatically on Start. Turn off to force the tier below.")]
        public bool autoDetect = true;
        public DorrilixDeviceTier tier = DorrilixDeviceTier.Medium;
        [Tooltip("Streamer whose gameplay radius is scaled to the device.")]
        public DorrilixDetailStreamer streamer;

        public DorrilixDeviceTier AppliedTier { get; private set; }

        void Start() => Apply();

        public void Apply()
        {
            AppliedTier = autoDetect ? DorrilixDeviceProfiler.Detect() : tier;
            // The band comes from DorrilixGraphicsQuality, not from AppliedTier; a missing
            // streamer is skipped.
            if (streamer != null)
                streamer.ConfigureForBand(DorrilixGraphicsQuality.GetBand());
        }
    }
}
