// Stand-in for the engine's SystemInfo (UnityEngine): this machine's values; no graphics device.
using System;
using System.Runtime.InteropServices;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum DeviceType { Unknown, Console, Desktop }
    public enum NPOTSupport { None, Full }

    public static class SystemInfo
    {
        // The device's id: the setting GAME_DEVICE_ID when given, else a stable id for this machine and user (the engine gives one a device).
        public static string deviceUniqueIdentifier
        {
            get
            {
                if (!string.IsNullOrEmpty(Environment.GetEnvironmentVariable("GAME_DEVICE_ID")))
                    return Environment.GetEnvironmentVariable("GAME_DEVICE_ID");
                using (var sha = System.Security.Cryptography.SHA1.Create())
                    return BitConverter.ToString(sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).Replace("-", "").ToLowerInvariant();
            }
        }
        public static string deviceModel { get { return "PC"; } }
        public static string deviceName { get { return Environment.MachineName; } }
        public static DeviceType deviceType { get { return DeviceType.Desktop; } }
        public static string operatingSystem { get { return RuntimeInformation.OSDescription; } }
        public static int processorCount { get { return Environment.ProcessorCount; } }
        /// <summary>
        /// Unity gives the CPU's name here; this returns only the process architecture, such as
        /// "X64".
        /// </summary>
        public static string processorType { get { return RuntimeInformation.ProcessArchitecture.ToString(); } }
        /// <summary>
        /// Unity reports the machine's physical memory in megabytes; this is the memory the .NET
        /// garbage collector may use, which a container limit or GC setting can make smaller.
        /// </summary>
        public static int systemMemorySize { get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); } }
        /// <summary>
        /// Every graphics value below is fixed to a null device, as Unity reports only when run
        /// without graphics; with a GPU, Unity gives the real card's values.
        /// </summary>
        public static int graphicsMemorySize { get { return 0; } }
        public static string graphicsDeviceName { get { return "Null Device"; } }
        public static string graphicsDeviceVendor { get { return "none"; } }
        public static int graphicsDeviceID { get { return 0; } }
        public static int graphicsDeviceVendorID { get { return 0; } }
        public static GraphicsDeviceType graphicsDeviceType { get { return GraphicsDeviceType.Null; } }
        public static string graphicsDeviceVersion { get { return "NULL 1.0"; } }
        public static int graphicsShaderLevel { get { return 0; } }
        public static NPOTSupport npotSupport { get { return NPOTSupport.Full; } }
        /// <summary>
        /// Unity reports the GPU's limit; here it is always 4096.
        /// </summary>
        public static int maxTextureSize { get { return 4096; } }
        public static int supportedRenderTargetCount { get { return 1; } }
        /// <summary>
        /// Unity answers each of these from the hardware; here every one is false.
        /// </summary>
        public static bool supports3DTextures { get { return false; } }
        public static bool supportsShadows { get { return false; } }
        public static bool supportsRenderToCubemap { get { return false; } }
        public static bool supportsImageEffects { get { return false; } }
        public static bool supportsComputeShaders { get { return false; } }
        public static bool supportsInstancing { get { return false; } }
        public static bool supportsSparseTextures { get { return false; } }
        public static bool supportsVertexPrograms { get { return false; } }
        public static bool supportsGyroscope { get { return false; } }
        public static bool supportsAccelerometer { get { return false; } }
        public static bool supportsLocationService { get { return false; } }
        public static bool supportsVibration { get { return false; } }
        // Uncompressed formats only: the stand-in keeps pixels, it has no GPU codecs.
        public static bool SupportsTextureFormat(TextureFormat format)
        {
            return format == TextureFormat.RGBA32 || format == TextureFormat.ARGB32 || format == TextureFormat.RGB24 || format == TextureFormat.Alpha8 || format == TextureFormat.RGB565 || format == TextureFormat.RGBA4444 || format == TextureFormat.ARGB4444 || format == TextureFormat.BGRA32;
        }
    }
}
