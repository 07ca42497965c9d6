// Stand-in for the engine's Screen (UnityEngine): a fixed 1024x768 screen.
namespace UnityEngine
{
    public enum ScreenOrientation { Unknown = 0, Portrait = 1, LandscapeLeft = 3 }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        public static int width { get { return 1024; } }
        public static int height { get { return 768; } }
        /// <summary>
        /// Unity reports the real display's dpi; here it is always 160.
        /// </summary>
        public static float dpi { get { return 160f; } }
        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
    }
}
