using System;

namespace EvdaFen
{
    /// <summary>
    /// The application's names and ids on Android.
    /// </summary>
    [Serializable]
    public class AndroidPlatformInfo : PlatformInfo
    {
    }
}
