using System;
using System.Collections.Generic;
using EvdaFen.CustomerService;

namespace EvdaFen
{
    /// <summary>
    /// Names, version and support mail of one application skin. The details of every skin are
    /// registered once; CurrentDetails are those of CurrentSkin.
    /// </summary>
    [Serializable]
    public class ApplicationDetails
    {
        public string AppId;
        public string AppCode;
        public string ApplicationName;
        public string ApplicationFullName;
        public string DisplayName;
        public string ApplicationVersion;
        public string BuildVersion;
        public int BundleVersionCode;
        public string FolderName;
        public EmailInfo EmailInfo;

        public static ApplicationSkin CurrentSkin;

        private static readonly Dictionary<object, ApplicationDetails> _details = new Dictionary<object, ApplicationDetails>();

        public static bool Has(object skin)
        {
            return _details.ContainsKey(skin);
        }

        public static void Add(object skin, ApplicationDetails details)
        {
            _details.Add(skin, details);
        }

        public static ApplicationDetails CurrentDetails
        {
            get
            {
                ApplicationDetails details;
                _details.TryGetValue(CurrentSkin, out details);
                return details;
            }
        }

        /// <summary>
        /// The version's dot-separated numbers, e.g. "1.4.2" gives 1, 4, 2.
        /// </summary>
        public IList<int> GetApplicationVersion()
        {
            return GetApplicationVersion(ApplicationVersion);
        }

        public static IList<int> GetApplicationVersion(string version)
        {
            var numbers = new List<int>();
            foreach (var part in (version ?? string.Empty).Split('.'))
            {
                int number;
                if (int.TryParse(part, out number))
                    numbers.Add(number);
            }
            return numbers;
        }
    }
}
