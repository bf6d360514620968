// Stands in for Unity's UnityEngine.SystemInfo: this machine's values where .NET knows them, plain ones otherwise.
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Handheld, Console, Desktop }
    public enum BatteryStatus { Unknown, Charging, Discharging, NotCharging, Full }
    public enum OperatingSystemFamily { Other, MacOSX, Windows, Linux }

    public static class SystemInfo
    {
        public const string unsupportedIdentifier = "n/a";

        public static string deviceModel => RuntimeInformation.OSArchitecture + " PC";
        public static string deviceName => Environment.MachineName;
        public static DeviceType deviceType => DeviceType.Desktop;
        /// <summary>
        /// A SHA-1 hex of the machine name, "/" and the user name in this stub, so it differs per
        /// user account, while Unity builds the value from hardware identifiers.
        /// </summary>
        public static string deviceUniqueIdentifier
        {
            get
            {
                using var sha = SHA1.Create();
                var h = sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
                var sb = new StringBuilder();
                foreach (var b in h) sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
        public static string operatingSystem => RuntimeInformation.OSDescription;
        public static OperatingSystemFamily operatingSystemFamily =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? OperatingSystemFamily.Windows :
            RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? OperatingSystemFamily.MacOSX :
            RuntimeInformation.IsOSPlatform(OSPlatform.Linux) ? OperatingSystemFamily.Linux : OperatingSystemFamily.Other;
        public static string processorType => RuntimeInformation.ProcessArchitecture.ToString();
        public static int processorCount => Environment.ProcessorCount;
        /// <summary>
        /// Always 0 in this stub, while Unity reports the processor's MHz where the platform gives
        /// it.
        /// </summary>
        public static int processorFrequency => 0;
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device (stand-in)";
        public static string graphicsDeviceVendor => "Unity stand-in";
        public static int graphicsDeviceID => 0;
        public static int graphicsDeviceVendorID => 0;
        public static string graphicsDeviceVersion => "Null";
        public static GraphicsDeviceType graphicsDeviceType => GraphicsDeviceType.Null;
        /// <summary>
        /// A fixed 2048 MB here, not the device's video memory as Unity reports.
        /// </summary>
        public static int graphicsMemorySize => 2048;
        public static int graphicsShaderLevel => 45;
        public static bool graphicsMultiThreaded => true;
        public static bool graphicsUVStartsAtTop => false;
        public static int maxTextureSize => 16384;
        public static int maxCubemapSize => 16384;
        public static int maxRenderTextureSize => 16384;
        public static int supportedRenderTargetCount => 8;
        public static bool supportsInstancing => true;
        public static bool supportsComputeShaders => true;
        public static bool supportsShadows => true;
        public static bool supportsRawShadowDepthSampling => true;
        public static bool supportsMotionVectors => true;
        public static bool supports3DTextures => true;
        public static bool supports2DArrayTextures => true;
        public static bool supportsAsyncGPUReadback => true;
        public static bool supportsGyroscope => false;
        public static bool supportsAccelerometer => false;
        public static bool supportsVibration => false;
        public static bool supportsLocationService => false;
        public static bool supportsAudio => true;
        public static int supportsMultisampledTextures => 1;
        public static NPOTSupport npotSupport => NPOTSupport.Full;
        public static float batteryLevel => -1f;
        public static BatteryStatus batteryStatus => BatteryStatus.Unknown;
        /// <summary>
        /// Every format check here answers true whatever is passed, while Unity asks the graphics
        /// device.
        /// </summary>
        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool SupportsTextureFormat(TextureFormat format) => true;
        public static bool SupportsBlendingOnRenderTextureFormat(RenderTextureFormat format) => true;
        public static bool IsFormatSupported(UnityEngine.Experimental.Rendering.GraphicsFormat format, UnityEngine.Experimental.Rendering.FormatUsage usage) => true;
    }

    public enum NPOTSupport { None, Restricted, Full }
}

namespace UnityEngine.Experimental.Rendering
{
    [Flags] public enum FormatUsage { Sample = 0, Linear = 1, Sparse = 2, Render = 3, Blend = 4, GetPixels = 5, SetPixels = 6, SetPixels32 = 7, ReadPixels = 8, LoadStore = 9, MSAA2x = 10, MSAA4x = 11, MSAA8x = 12, StencilSampling = 16 }
}
