// Stand-in for the engine's PlayerPrefs (UnityEngine): key/value settings kept in a JSON file in the data folder.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_values;
        static readonly object s_lock = new object();
        static string FilePath { get { return Path.Combine(Application.DataRoot, "playerprefs.json"); } }

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_values == null)
                    s_values = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? new Dictionary<string, object>() : new Dictionary<string, object>();
                return s_values;
            }
        }

        /// <summary>
        /// Each set rewrites the whole file at once in this stub, unlike Unity, which keeps changes
        /// in memory and writes them on Save or when the application quits.
        /// </summary>
        static void Set(string key, object value) { lock (s_lock) { Values[key] = value; Save(); } }
        static object Get(string key) { lock (s_lock) return Values.TryGetValue(key, out object v) ? v : null; }

        public static void SetInt(string key, int value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
        public static void SetString(string key, string value) { Set(key, value); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { object v = Get(key); return v is long || v is int || v is double ? System.Convert.ToInt32(v) : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { object v = Get(key); return v is long || v is int || v is double || v is float ? System.Convert.ToSingle(v) : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key) as string ?? defaultValue; }
        public static bool HasKey(string key) { return Get(key) != null; }
        public static void DeleteKey(string key) { lock (s_lock) { Values.Remove(key); Save(); } }
        public static void DeleteAll() { lock (s_lock) { Values.Clear(); Save(); } }
        public static void Save() { lock (s_lock) File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented)); }
    }
}
