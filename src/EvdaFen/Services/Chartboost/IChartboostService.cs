/*
 * Wraps an ad service with three parallel sets of calls, for interstitials, more-apps pages and
 * rewarded videos. Each set caches content for a location, checks whether it is cached, then shows
 * it, and has its own success, failure and finished events.
 */
using System;

namespace EvdaFen.Services.Chartboost
{
    public interface IChartboostService
    {
        event Action<string> CacheInterstitialSucceeded;
        event Action<string, string> CacheInterstitialFailed;
        event Action<string, string> InterstitialFinished;

        event Action<string> CacheMoreAppsSucceeded;
        event Action<string, string> CacheMoreAppsFailed;
        event Action<string, string> MoreAppsFinished;

        event Action<string> CacheRewardedVideoSucceeded;
        event Action<string, string> CacheRewardedVideoFailed;
        event Action<string, string> RewardedVideoFinished;
        /// <summary>
        /// Passes an int rather than strings, unlike the other events.
        /// </summary>
        event Action<int> RewardedVideoCompleted;

        /// <summary>
        /// The first-session interstitial flag defaults to true when omitted.
        /// </summary>
        void Init(string appId, string appSignature, bool shouldRequestInterstitialsInFirstSession = true);
        void SetImpressionsUseActivities(bool impressionsUseActivities);

        /// <summary>
        /// Every location parameter defaults to the string "None" when omitted.
        /// </summary>
        void CacheInterstitial(string location = "None");
        bool HasCachedInterstitial(string location = "None");
        void ShowInterstitial(string location = "None");

        void CacheMoreApps(string location = "None");
        bool HasCachedMoreApps(string location = "None");
        void ShowMoreApps(string location = "None");

        void CacheRewardedVideo(string location = "None");
        bool HasCachedRewardedVideo(string location = "None");
        void ShowRewardedVideo(string location = "None");
    }
}
