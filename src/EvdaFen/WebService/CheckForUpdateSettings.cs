/*
 * Groups the options of an update check: platform, texture and image quality, version hash and
 * request method. The platform is detected from the running platform the first time it is read
 * while still UNKNOWN. VersionHashMode is a view over the VersionHash string rather than a field
 * of its own.
 */
using System;

namespace EvdaFen.WebService
{
    [Serializable]
    public class CheckForUpdateSettings
    {
        private BuildPlatform.Platform _platform;
        public BundleUpdateService.TextureQuality TextureQuality;
        public BundleUpdateService.ImageQuality ImageQuality;
        public String VersionHash;
        public Boolean IgnoreMinorVersion;
        public GeneralBundleUpdateServiceWebService.RequestMethods RequestMethod;

        // Default is auto detect by Unity Platform
        public BuildPlatform.Platform Platform
        {
            get
            {
                // An explicit value other than UNKNOWN is kept, while setting UNKNOWN brings back
                // detection on the next read.
                if (BuildPlatform.Platform.UNKNOWN == _platform)
                {
                    _platform = BuildPlatform.GetCurrentPlatform(true);
                }
                return _platform;
            }
            set
            {
                _platform = value;
            }
        }

        public BundleUpdateService.VersionHashMode VersionHashMode
        {
            get
            {
                // "latest" and "stable" map to their own modes; any other string, including null
                // or an actual hash, reads as custom.
                switch (VersionHash)
                {
                    case ("latest"):
                        return BundleUpdateService.VersionHashMode.latest;
                    case ("stable"):
                        return BundleUpdateService.VersionHashMode.stable;
                    default:
                        return BundleUpdateService.VersionHashMode.custom;
                }
            }
            set
            {
                // Setting custom leaves VersionHash untouched, so a hash assigned earlier stays in
                // use.
                switch (value)
                {
                    case (BundleUpdateService.VersionHashMode.latest):
                        VersionHash = "latest";
                        break;
                    case (BundleUpdateService.VersionHashMode.stable):
                        VersionHash = "stable";
                        break;
                }
            }
        }

        public override String ToString()
        {
            // Reading Platform here can trigger platform detection.
            return String.Format("UpdateSettings: {0} {1} {2} {3}", Platform, TextureQuality, ImageQuality, VersionHash);
        }
    }
}
