using UnityEngine;

/// <summary>
/// AdMob interstitials. This platform has no AdMob network, so a requested interstitial never
/// loads.
/// </summary>
public class AdMobManager
{
    private static AdMobManager _instance;

    public static AdMobManager Instance
    {
        get { return _instance ?? (_instance = new AdMobManager()); }
    }

    public string InterstitialId { get; private set; }
    public bool IsInterstitialReady { get; private set; }

    public void RequestInterstital(string interstitialId, bool isTesting)
    {
        InterstitialId = interstitialId;
        IsInterstitialReady = false;
        Debug.Log("AdMob: no AdMob network on this platform, interstitial " + interstitialId + " not loaded");
    }
}
