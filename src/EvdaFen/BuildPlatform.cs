using UnityEngine;

namespace EvdaFen
{
    /// <summary>
    /// The store platform a build is for; its name is the platform identifier sent to the servers.
    /// </summary>
    public static class BuildPlatform
    {
        public enum Platform
        {
            UNKNOWN,
            ggl,
            amz,
            ios
        }

        /// <summary>
        /// iOS players answer ios, Android players ggl. Any other engine platform (editor, desktop)
        /// answers ggl when defaultToGoogle is set, else UNKNOWN.
        /// </summary>
        public static Platform GetCurrentPlatform(bool defaultToGoogle = false)
        {
            switch (Application.platform)
            {
                case RuntimePlatform.IPhonePlayer:
                    return Platform.ios;
                case RuntimePlatform.Android:
                    return Platform.ggl;
                default:
                    return defaultToGoogle ? Platform.ggl : Platform.UNKNOWN;
            }
        }
    }
}
