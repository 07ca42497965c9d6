/*
 * Holds bundle update settings as a Hashtable stored in Preferences under "bus_configs", through
 * one lazily created shared instance. Reading Data loads the table on first use, GetValue and
 * TryGetValue look up keys in it, and Save writes the whole table back. Both loading and saving go
 * through the main-thread dispatcher.
 */
using System.Collections;
using UnityEngine;
using EvdaFen.IO;
using EvdaFen.Threading;

namespace EvdaFen.WebService
{
    public class BundleUpdateServiceConfiguration
    {
        public static BundleUpdateServiceConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new BundleUpdateServiceConfiguration();
                }

                return _instance;
            }
        }

        Hashtable data;
        public Hashtable Data
        {
            get
            {
                // While data stays null, each access calls Load again.
                if (data == null)
                {
                    Load();
                }


                return data;
            }
            set { data = value; }
        }

        /// <summary>
        /// A missing key or a null table returns defaultValue. A stored null value and an absent
        /// key can therefore be told apart only through TryGetValue.
        /// </summary>
        public object GetValue(object key, object defaultValue = null)
        {
            if (Data != null && Data.ContainsKey(key))
            {
                return Data[key];
            }
            return defaultValue;
        }

        public bool TryGetValue(object key, out object output)
        {
            if (Data != null && Data.ContainsKey(key))
            {
                output = Data[key];
                return true;
            }

            output = null;
            return false;
        }

        public void Save()
        {
            UIThreadDispatcher.Instance.ExecuteOnMainThread(() =>
            {
                Preferences.Instance.SetHashtable(PrefKey, Data);
                Preferences.Instance.Save();
            });
        }

        public void Load()
        {
            UIThreadDispatcher.Instance.ExecuteOnMainThread(() =>
            {
                Data = Preferences.Instance.GetHashtable(PrefKey);
            });
        }

        const string PrefKey = "bus_configs";
        static BundleUpdateServiceConfiguration _instance;
    }
}
