using System;
using System.Collections;
using System.Globalization;

namespace EvdaFen.IO
{
    /// <summary>
    /// Base of a preferences store that keeps every value as text: the typed setters and getters
    /// are built on SetInt/SetString and GetInt/GetString of the store.
    /// </summary>
    public abstract class PreferencesDef
    {
        public abstract void SetInt(string key, int value);
        public abstract void SetString(string key, string value);
        public abstract bool HasKey(string key);
        public abstract int GetInt(string key, int defaultValue = 0);
        public abstract string GetString(string key, string defaultValue = "");

        /// <summary>
        /// Every setter writes at once, so there is nothing left to write.
        /// </summary>
        public virtual void Save()
        {
        }

        public void SetBool(string key, bool value)
        {
            SetInt(key, value ? 1 : 0);
        }

        public bool GetBool(string key)
        {
            return GetInt(key, 0) != 0;
        }

        /// <summary>
        /// A null date is kept as an empty string and read back as null.
        /// </summary>
        public void SetDateTime(string key, DateTime? value)
        {
            SetString(key, value.HasValue ? value.Value.ToString("o", CultureInfo.InvariantCulture) : string.Empty);
        }

        public DateTime? GetDateTime(string key, DateTime? defaultValue = null)
        {
            if (!HasKey(key))
                return defaultValue;

            DateTime result;
            if (DateTime.TryParse(GetString(key), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out result))
                return result;

            return null;
        }

        public void SetHashtable(string key, Hashtable value)
        {
            SetString(key, MiniJSON.jsonEncode(value));
        }

        public Hashtable GetHashtable(string key, Hashtable defaultValue = null)
        {
            if (!HasKey(key))
                return defaultValue;

            return MiniJSON.jsonDecode(GetString(key)) as Hashtable ?? defaultValue;
        }

        public void SetArrayList(string key, ArrayList value)
        {
            SetString(key, MiniJSON.jsonEncode(value));
        }

        public ArrayList GetArrayList(string key, ArrayList defaultValue = null)
        {
            if (!HasKey(key))
                return defaultValue;

            return MiniJSON.jsonDecode(GetString(key)) as ArrayList ?? defaultValue;
        }
    }
}
