namespace EvdaFen
{
    /// <summary>
    /// The store a build is made for: Google Play, Amazon or the App Store.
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
        /// The store of the platform the game runs on. A platform without a store gives Google Play
        /// when defaultToGoogle is set, else UNKNOWN.
        /// </summary>
        public static Platform GetCurrentPlatform(bool defaultToGoogle = true)
        {
            switch (EvdaFenPlatform.GetCurrentPlatform())
            {
                case EvdaFenPlatform.Platform.android:
                    return Platform.ggl;
                case EvdaFenPlatform.Platform.kindle:
                    return Platform.amz;
                case EvdaFenPlatform.Platform.ios:
                    return Platform.ios;
                default:
                    return defaultToGoogle ? Platform.ggl : Platform.UNKNOWN;
            }
        }
    }
}
