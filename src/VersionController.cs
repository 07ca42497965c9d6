/*
 * Decides which features the running build, or a given version string, may use by comparing the
 * second dot-separated version number with per-platform minimums. The platform is detected lazily
 * and selects one of the serialized VersionControlObject fields, with the general object used for
 * any other platform. Feature checks and config updates both go through
 * CurrentVersionControlObject, so a config update changes thresholds for the current platform
 * only.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Platform = EvdaFen.BuildPlatform.Platform;


// This script control the version of our build to lock up some functions if the version is older
//
// By default, General version control object will apply when the platform is not
// Android, Amazon or IOS
[System.Serializable]
public class VersionController : MonoBehaviour
{
	[HideInInspector]
	public bool PlatformControl = false;
	private Platform _CurrentPlatform; 

	


	[HideInInspector]
	[SerializeField]
	private VersionControlObject GeneralVersionControlObject;
	[SerializeField]
	public VersionControlObject AndroidVersionControlObject;
	public VersionControlObject AmazonVersionControlObject;
	public VersionControlObject IOSVersionControlObject;


	
	[HideInInspector]
	[SerializeField]
	public Dictionary<Platform, VersionControlObject> VersionControlObjectList = new Dictionary<Platform, VersionControlObject>{
		{Platform.ggl, new VersionControlObject()},
		{Platform.amz, new VersionControlObject()},
		{Platform.ios, new VersionControlObject()}
	};



	private const string OUTFIT_MESSAGE = "OUTFIT_MESSAGE";
    private const string VIEW_PROFILE = "VIEW_PROFILE";


	private int _CurrentVersion = -1;
	public int CurrentVersion {
		get {
			// The application version is parsed once, so "1.42.0" gives 42. The value -1 marks
			// "not read yet".
			return _CurrentVersion == -1
				? _CurrentVersion = int.Parse(EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion.Split(new []{'.'})[1])
				: _CurrentVersion;
		}
	}

	public Platform CurrentPlatform {
		get { 
			// A detected value equal to the enum's default can't be told apart from "unset", so in
			// that case detection runs again on every access.
			return _CurrentPlatform == default(Platform)
				? _CurrentPlatform = EvdaFen.BuildPlatform.GetCurrentPlatform(true)
				: _CurrentPlatform;
		}
	}



	//most important part now
	public VersionControlObject CurrentVersionControlObject {
		get {
			return GetCurrentPlatformVCO(this.CurrentPlatform);
		}
	}


	public VersionControlObject GetCurrentPlatformVCO(EvdaFen.BuildPlatform.Platform platform)
	{
		// The general object is the starting value, so platforms outside the three cases below get
		// it.
		VersionControlObject result = GeneralVersionControlObject;
		switch(platform)
		{
		case Platform.ggl: result = AndroidVersionControlObject;
			break;
		case Platform.amz: result = AmazonVersionControlObject;
			break;
		case Platform.ios: result = IOSVersionControlObject;
			break;
		}

		return result;
	}

	public bool ShareBoutiqueEnabled {
		get {
			return CurrentVersion >= CurrentVersionControlObject.ShareBoutiqueMinVersion;
		}
	}

	public bool ShareOutfitEnabled {
		get {
			return CurrentVersion >= CurrentVersionControlObject.ShareOutfitMinVersion;
		}
	}

	/// <summary>
	/// Checks a supplied version string, not the running build, against the current platform's
	/// minimum.
	/// </summary>
	public bool ViewProfileEnabled(string targetVersion) {
		return GetVersionCode(targetVersion) >= CurrentVersionControlObject.ViewProfileMinVersion;
	}

	public bool ProfileExtraVersionEnabled(string targetVersion) {
		return GetVersionCode(targetVersion) >= CurrentVersionControlObject.ProfileExtraVersion;
	}

    public void UpdateFromConfigJson(Hashtable config)
    {
        // config maps each key to a Hashtable of platform name to version. Only the entry whose
        // key text equals CurrentPlatform.ToString() under an ordinal comparison is applied. For
        // example, {"OUTFIT_MESSAGE": {"ggl": "40"}} on ggl sets ShareOutfitMinVersion to 40.
        UpdateVersion(config, OUTFIT_MESSAGE, (obj) => CurrentVersionControlObject.ShareOutfitMinVersion = int.Parse(obj.ToString()));
        UpdateVersion(config, VIEW_PROFILE, (obj) => CurrentVersionControlObject.ViewProfileMinVersion = int.Parse(obj.ToString()));
    }

    private void UpdateVersion(Hashtable config, string name, Action<object> action)
    {
        if (!config.ContainsKey(name))
        {
            return;
        }
        var platformVersions = config[name] as Hashtable;
        foreach (DictionaryEntry entry in platformVersions)
        {
            if (!string.Equals(this.CurrentPlatform.ToString(), entry.Key.ToString()))
            {
                continue;
            }
            action(entry.Value);
        }
    }


    /// <summary>
    /// Null, empty or dot-less strings give 0, so they pass only thresholds of 0 or less. Otherwise
    /// "2.15.1" yields 15, and a non-numeric second part makes int.Parse throw.
    /// </summary>
    public static int GetVersionCode(string version)
    {
        if (string.IsNullOrEmpty(version))
        {
            return 0;
        }
        if (version.Split('.').Length < 2)
        {
            return 0;
        }
        return int.Parse(version.Split('.')[1]);
    }
}
