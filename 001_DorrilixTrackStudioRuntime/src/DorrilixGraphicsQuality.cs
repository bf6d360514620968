/*
 * Turns a Unity quality level into a GraphicsQualityBand by matching keywords in its name, and
 * refreshes dynamic GI environment lighting at most once per frame, only in the Ultra band.
 */
using UnityEngine;

namespace Dorrilix.TrackStudio.Runtime
{
    public static class DorrilixGraphicsQuality
    {
        static int _dynamicGiFrame = -1;

        public static GraphicsQualityBand GetBand(int qualityIndex = -1)
        {
            if (qualityIndex < 0) qualityIndex = QualitySettings.GetQualityLevel();
            // An out-of-range index yields an empty name, which matches no keyword and falls to
            // Low.
            string n = qualityIndex >= 0 && qualityIndex < QualitySettings.names.Length ? QualitySettings.names[qualityIndex] : string.Empty;
            // The checks run in this order so that a name holding several keywords takes the first
            // match; "VeryLow" must come before "Low", which it contains.
            if (n.IndexOf("VeryLow", System.StringComparison.OrdinalIgnoreCase) >= 0) return GraphicsQualityBand.VeryLow;
            if (n.IndexOf("Ultra", System.StringComparison.OrdinalIgnoreCase) >= 0) return GraphicsQualityBand.Ultra;
            if (n.IndexOf("High", System.StringComparison.OrdinalIgnoreCase) >= 0) return GraphicsQualityBand.High;
            if (n.IndexOf("Medium", System.StringComparison.OrdinalIgnoreCase) >= 0) return GraphicsQualityBand.Medium;
            if (n.IndexOf("Low", System.StringComparison.OrdinalIgnoreCase) >= 0) return GraphicsQualityBand.Low;
            return GraphicsQualityBand.Low;
        }

        public static void UpdateDynamicGIIfUltra()
        {
            if (GetBand() != GraphicsQualityBand.Ultra) return;
            // Keyed on Time.frameCount, so repeat calls within one frame run one update.
            if (_dynamicGiFrame == Time.frameCount) return;
            _dynamicGiFrame = Time.frameCount;
            DynamicGI.UpdateEnvironment();
        }
    }
}
