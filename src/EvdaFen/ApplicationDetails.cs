using System;
using System.Collections.Generic;

namespace EvdaFen
{
    /// <summary>
    /// Names, ids and version of one application skin, set on the scene's AppDelegate. The details of
    /// every skin are registered once; CurrentDetails are those of CurrentSkin. Names and ids come
    /// from the platform block of the platform the game runs on.
    /// </summary>
    [Serializable]
    public class ApplicationDetails
    {
        static readonly Dictionary<object, ApplicationDetails> registered = new Dictionary<object, ApplicationDetails>();

        public static ApplicationSkin CurrentSkin;

        public static ApplicationDetails CurrentDetails
        {
            get
            {
                ApplicationDetails details;
                return registered.TryGetValue(CurrentSkin, out details) ? details : null;
            }
        }

        public static bool Has(object skin)
        {
            return registered.ContainsKey(skin);
        }

        public static void Add(object skin, ApplicationDetails details)
        {
            registered.Add(skin, details);
        }

        /// <summary>
        /// "1.4.7" gives [1, 4, 7].
        /// </summary>
        public static IList<int> GetApplicationVersion(string applicationVersion)
        {
            List<int> version = new List<int>();
            foreach (string part in applicationVersion.Split('.'))
                version.Add(int.Parse(part));
            return version;
        }

        public string AppCode = string.Empty;
        public string ApplicationVersion = string.Empty;
        public string BuildVersion = string.Empty;
        public int BundleVersionCode;
        public AndroidPlatformInfo AndroidInfo;
        public EvdaFen.CustomerService.EmailInfo EmailInfo;

        public PlatformInfo CurrentPlatformInfo
        {
            get { return AndroidInfo; }
        }

        public string DisplayName { get { return CurrentPlatformInfo.DisplayName; } }
        public string ApplicationName { get { return CurrentPlatformInfo.ApplicationName; } }
        public string AppId { get { return CurrentPlatformInfo.AppId; } }
        public string FolderName { get { return CurrentPlatformInfo.FolderName; } }

        /// <summary>
        /// The application name with its version, e.g. "com.shop.game 1.4.7".
        /// </summary>
        public string ApplicationFullName
        {
            get { return string.Format("{0} {1}", ApplicationName, ApplicationVersion); }
        }

        public IList<int> GetApplicationVersion()
        {
            return GetApplicationVersion(ApplicationVersion);
        }
    }
}
