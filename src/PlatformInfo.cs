/*
 * Holds serializable settings for advertising, analytics, push and social services, grouped per
 * store platform. Each PluginInfo bundles the per-service settings. EvdaFenApplicationDetails
 * extends the shared application details with store keys, Twitter keys and one PluginInfo each for
 * iOS, Android and Amazon.
 */
using System;

using EvdaFen;
using Prime31;

/// <summary>
/// Serializable lets these plain classes be stored as nested fields of serialized objects, such as
/// the details array on AppDelegate.
/// </summary>
[Serializable]
public class AdColonyInfo
{
    public string AppId;
    public string[] ZoneIds;
    public string V4VCGemsZoneId;
    public string V4VCCoinsZoneId;
}
	
[Serializable]
public class AdmobInfo
{
    public string InterstitialId;
    public string BannerId;
    public string RewardedAdsId;
}
	
[Serializable]
public class ChartboostInfo
{
    public string AppId;
    public string AppSignature;
}
	
[Serializable]
public class FlurryInfo
{
    public string AppKey;
}

[Serializable]
public class TwitterInfo {
    public string ApiKey;
    public string SecretKey;
}
	
[Serializable]
public class MobileAppTrackingInfo
{
    public string AdvertiserId;
    public string Key;
}
	
[Serializable]
public class TapjoyInfo
{
    public string AppId;
    public string SecretKey;
}

[Serializable]
public class PolljoyInfo
{
    public string AppId;
}

[Serializable]
public class PushwooshInfo
{
    public string AppId;
    public string ProjectId;
    /// <summary>
    /// Starts as true unless serialized data sets it otherwise.
    /// </summary>
    public bool BroadcastPush = true;
}

[Serializable]
public class VungleInfo
{
    public string AppId;
    public string[] PlacementIds;
}

[Serializable]
public class PluginInfo {
    public AdColonyInfo AdColonyInfo;
    public AdmobInfo AdmobInfo;
    public ChartboostInfo ChartboostInfo;
    public FlurryInfo FlurryInfo;
    public MobileAppTrackingInfo MobileAppTrackingInfo;
    public TapjoyInfo TapjoyInfo;
    public PolljoyInfo PolljoyInfo;
    public PushwooshInfo PushwooshInfo;
    public VungleInfo VungleInfo;
}

[Serializable]
public class EvdaFenApplicationDetails : ApplicationDetails {
    public string AndroidIapKey;
    public string ItunesId;
    public TwitterInfo TwitterInfo;

    public PluginInfo IosPluginInfo;
    public PluginInfo AndroidPluginInfo;
    public PluginInfo AmazonPluginInfo;

    /// <summary>
    /// Casts the base current details, so it throws InvalidCastException if they are not this
    /// subclass.
    /// </summary>
    public static new EvdaFenApplicationDetails CurrentDetails {
        get {
            return (EvdaFenApplicationDetails)ApplicationDetails.CurrentDetails;
        }
    }

    /// <summary>
    /// Every shortcut below reads from AndroidPluginInfo whatever the platform, so the iOS and
    /// Amazon sets are not reached through them; a null AndroidPluginInfo makes each getter throw.
    /// </summary>
    public AdColonyInfo AdColonyInfo{  get{ return this.AndroidPluginInfo.AdColonyInfo;}}
    public AdmobInfo AdmobInfo{  get{ return this.AndroidPluginInfo.AdmobInfo;}}
    public ChartboostInfo ChartboostInfo{  get{ return this.AndroidPluginInfo.ChartboostInfo;}}
    public FlurryInfo FlurryInfo{  get{ return this.AndroidPluginInfo.FlurryInfo;}}
    public MobileAppTrackingInfo MobileAppTrackingInfo{  get{ return this.AndroidPluginInfo.MobileAppTrackingInfo;}}
    public TapjoyInfo TapjoyInfo{  get{ return this.AndroidPluginInfo.TapjoyInfo;}}
    public PolljoyInfo PolljoyInfo{  get{ return this.AndroidPluginInfo.PolljoyInfo;}}
    public PushwooshInfo PushwooshInfo { get { return this.AndroidPluginInfo.PushwooshInfo;} }
    public VungleInfo VungleInfo { get { return this.AndroidPluginInfo.VungleInfo;} }
}
