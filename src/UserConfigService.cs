using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SQLite;
using Cirrious.CrossCore;
using UnityEngine;
using SellaZo.Models.DB;
using EvdaFen.IO;

/// <summary>
/// Preferences wraper to save to USER Data, currently we are using PlayerPref
/// but it will remind us to change it if we need to change the operation of saving
/// user data in a later date
/// </summary>
public class UserConfigService {

    /// <summary>
    /// This is a lazily created singleton with no locking. Both the check and the creation assume a
    /// single thread.
    /// </summary>
    private static UserConfigService _instance;
    
    private UserDataService _userDataService;

    public UserConfigService()
    {
    }

    public static UserConfigService Instance {

        get {
            if(_instance == null)
            {
                _instance = new UserConfigService();
            }
            
            return _instance;
        }
        
    }

	public ISQLiteConnection Connection { get; set; }

	public ITableQuery<UserConfig> GetUserConfigTable()
	{
		return UserDataService.GetUserConfigTable();
	}

	protected UserDataService UserDataService
	{
		// The data service is resolved from the MvvmCross container on first use and then kept for
		// the life of this instance.
		get { return this._userDataService ?? (this._userDataService = Mvx.Resolve<UserDataService>());}
	}

    /// <summary>
    /// Has the key.
    /// </summary>
    /// <returns><c>true</c>, if key was hased, <c>false</c> otherwise.</returns>
    /// <param name="key">Key.</param>
    public bool HasKey(string key)
    {
        // This returns false when there is no Preferences instance, instead of throwing.
        return Preferences.Instance != null && Preferences.Instance.HasKey (key);
    }

    /// <summary>
    /// Gets the user config.
    /// </summary>
    /// <returns>The user config.</returns>
    /// <param name="key">Key.</param>
    [Obsolete("Trust me, dont use it")]
    public UserConfig GetUserConfig(string key)
    {
        // This enumerates the config table and filters in memory, taking the first entry whose key
        // matches, or null if none matches.
        var config = ((IEnumerable<UserConfig>)GetUserConfigTable()).FirstOrDefault(x => x.Key == key);
        return config;
    }

    /// <summary>
    /// Gets the int.
    /// </summary>
    /// <returns>The int.</returns>
    /// <param name="key">Key.</param>
    public int GetInt(string key)
    {
        return GetInt (key, 0);
    }

    /// <summary>
    /// Gets the int.
    /// </summary>
    /// <returns>The int.</returns>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public int GetInt(string key,int defaultValue)
    {
        // Without a Preferences instance, the default is returned. All getters below follow the
        // same rule.
        if (Preferences.Instance == null)
            return defaultValue;
        return Preferences.Instance.GetInt (key,defaultValue);
    }

    /// <summary>
    /// Gets the boolean.
    /// </summary>
    /// <returns><c>true</c>, if boolean was gotten, <c>false</c> otherwise.</returns>
    /// <param name="key">Key.</param>
    public bool GetBool(string key)
    {
        // Booleans are stored as ints. Only 1 reads as true, so a missing key or any other value
        // reads as false.
        return GetInt (key) == 1;
    }

    public bool GetBool(string key, bool defaultValue)
    {
        return HasKey(key) ? GetBool(key) : defaultValue;
    }

    /// <summary>
    /// Gets the float.
    /// </summary>
    /// <returns>The float.</returns>
    /// <param name="key">Key.</param>
    public float GetFloat(string key)
    {
        return GetFloat (key, 0);
    }

    /// <summary>
    /// Gets the float.
    /// </summary>
    /// <returns>The float.</returns>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public float GetFloat(string key, float defaultValue)
    {
        if (Preferences.Instance == null)
            return defaultValue;
        return Preferences.Instance.GetFloat (key,defaultValue);
    }

    /// <summary>
    /// Gets the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="key">Key.</param>
    public string GetString(string key)
    {
        return GetString(key, string.Empty);
    }

    /// <summary>
    /// Gets the string.
    /// </summary>
    /// <returns>The string.</returns>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public string GetString(string key,string defaultValue)
    {
        if (Preferences.Instance == null)
            return defaultValue;
        return Preferences.Instance.GetString (key,defaultValue);
    }

    /// <summary>
    /// Gets the date time.
    /// </summary>
    /// <returns>The date time.</returns>
    /// <param name="key">Key.</param>
    public DateTime? GetDateTime(string key)
    {
        return this.GetDateTime(key, default(DateTime?));
    }

    /// <summary>
    /// Gets the date time.
    /// </summary>
    /// <returns>The date time.</returns>
    /// <param name="key">Key.</param>
    /// <param name="defaultValue">Default value.</param>
    public DateTime? GetDateTime(string key, DateTime? defaultValue)
    {
        // Passing null as the default means a missing key and an empty string both fall back to
        // defaultValue.
        string result = this.GetString(key, null);
        if(string.IsNullOrEmpty(result))
        {
            return defaultValue;
        }

        DateTime dateTime;
        // Text that does not parse also yields defaultValue rather than an exception.
        if(DateTime.TryParse(result, out dateTime))
        {
            return dateTime;
        }

        return defaultValue;
    }

    public ArrayList GetArrayList(string key, ArrayList defaultValue)
    {
    	// A missing key gives defaultValue. If the stored text does not decode to a JSON array,
    	// the "as" cast gives null instead.
    	if (!HasKey (key))
    		return defaultValue;
		return MiniJSON.jsonDecode (GetString (key)) as ArrayList;
    }

	#region Setters

    /// <summary>
    /// Sets the int.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public void SetInt(string key, int value)
    {
        // Without a Preferences instance, the write is silently dropped. The other setters behave
        // the same way.
        if (Preferences.Instance == null)
            return;
        Preferences.Instance.SetInt(key, value);
    }

    /// <summary>
    /// Sets the bool.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">If set to <c>true</c> value.</param>
    public void SetBool(string key, bool value)
    {
        Debug.LogError(key + "::" + value);
        // Booleans are written as 1 or 0 to match GetBool.
        SetInt (key, value ? 1 : 0);
    }

    /// <summary>
    /// Sets the float.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public void SetFloat(string key, float value)
    {
        if (Preferences.Instance == null)
            return ;
        Preferences.Instance.SetFloat (key,value);
    }

    /// <summary>
    /// Sets the string.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public void SetString(string key,string value)
    {
        if (Preferences.Instance == null)
        {
            return;
        }
        Preferences.Instance.SetString (key, value);
    }
    
    /// <summary>
    /// Sets the date time.
    /// </summary>
    /// <param name="key">Key.</param>
    /// <param name="value">Value.</param>
    public void SetDateTime(string key, DateTime? value)
    {
        // The fixed "yyyy-MM-dd HH:mm:ss" format, for example "2000-01-31 13:05:00", is readable
        // by GetDateTime. A null value is stored as an empty string, which reads back as the
        // default.
        this.SetString(key, value.HasValue ? string.Format("{0:yyyy-MM-dd HH:mm:ss}", value) : string.Empty);
    }

    public void SetArrayList(string key,ArrayList value)
    {
		// The list is stored as JSON text, which GetArrayList decodes back into an ArrayList.
		SetString(key, MiniJSON.jsonEncode (value));
    }

	#endregion

    
}
