/*
 * Reports the running platform; GetCurrentPlatform returns Platform.android on every device and
 * never inspects the runtime.
 */
using UnityEngine;

namespace EvdaFen
{
    public static class EvdaFenPlatform
    {
        public enum Platform
        {
            auto,
            unity,
            ios,
            android,
            kindle
        }

        public static EvdaFenPlatform.Platform GetCurrentPlatform()
        {
            var res = Platform.android;
            return res;
        }
    }
}
