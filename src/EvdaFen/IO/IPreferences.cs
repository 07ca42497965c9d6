/*
 * Declares a key-value preference store. It is opened or created, optionally at a path; typed
 * values are set, read, tested and deleted by key; and the store is then saved, cleared or closed.
 */
using System;
using System.Collections;

namespace EvdaFen.IO
{
    public interface IPreferences
    {
        void OpenOrCreate();
        void OpenOrCreate(string path);
        void Close();
        void DeleteAll();
        void Save();

        // Set
        void SetInt(string key, int value);
        void SetBool(string key, bool value);
        void SetFloat(string key, float value);
        void SetString(string key, string value);
        /// <summary>
        /// Takes a nullable DateTime, so null can be stored as the value.
        /// </summary>
        void SetDateTime(string key, DateTime? value);
        void SetHashtable(string key, Hashtable value);
        void SetArrayList(string key, ArrayList value);

        // Delete
        void DeleteKey(string key);
        
        // Has
        bool HasKey(string key);
        
        // Get
        int GetInt(string key, int defaultValue = 0);
        /// <summary>
        /// GetBool alone takes no default argument; the other getters default to 0, 0f, an empty
        /// string, or null for dates and collections.
        /// </summary>
        bool GetBool(string key);
        float GetFloat(string key, float defaultValue = 0f);
        string GetString(string key, string defaultValue = "");
        DateTime? GetDateTime(string key, DateTime? defaultValue = null);
        Hashtable GetHashtable(string key, Hashtable defaultValue = null);
        ArrayList GetArrayList(string key, ArrayList defaultValue = null);
    }
}
