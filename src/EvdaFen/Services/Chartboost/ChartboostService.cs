/*
 * Implements the Chartboost interface with no network behind it. Every cache request raises its
 * matching failure event at once, passing the location and the NoNetwork reason. Every Has query
 * returns false and every Show call does nothing, so a caller that caches and waits for success
 * never reaches a show. Init stores only the app id and ignores the signature and the
 * first-session flag.
 */
using System;
using UnityEngine;

namespace EvdaFen.Services.Chartboost
{
    /// <summary>
    /// Chartboost ads. This platform has no Chartboost network: nothing is ever cached, so every
    /// cache request fails and nothing is shown.
    /// </summary>
    public class ChartboostService : IChartboostService
    {
        /// <summary>
        /// The reason string that every cache failure event receives and that Init logs.
        /// </summary>
        const string NoNetwork = "No Chartboost network on this platform";

        /// <summary>
        /// The succeeded, finished and completed events are never raised here; only the three
        /// cache-failed events are.
        /// </summary>
        public event Action<string> CacheInterstitialSucceeded;
        public event Action<string, string> CacheInterstitialFailed;
        public event Action<string, string> InterstitialFinished;
        public event Action<string> CacheMoreAppsSucceeded;
        public event Action<string, string> CacheMoreAppsFailed;
        public event Action<string, string> MoreAppsFinished;
        public event Action<string> CacheRewardedVideoSucceeded;
        public event Action<string, string> CacheRewardedVideoFailed;
        public event Action<string, string> RewardedVideoFinished;
        public event Action<int> RewardedVideoCompleted;

        public string AppId { get; private set; }
        public bool ImpressionsUseActivities { get; private set; }

        public void Init(string appId, string appSignature, bool shouldRequestInterstitialsInFirstSession = true)
        {
            AppId = appId;
            Debug.Log("Chartboost: " + NoNetwork);
        }

        public void SetImpressionsUseActivities(bool impressionsUseActivities)
        {
            // Stored so it can be read back; nothing here acts on it.
            ImpressionsUseActivities = impressionsUseActivities;
        }

        public void CacheInterstitial(string location = "None")
        {
            // The failure is raised synchronously, so handlers run before CacheInterstitial
            // returns. For example, CacheInterstitial() raises ("None", NoNetwork). With no
            // subscriber the call does nothing.
            if (CacheInterstitialFailed != null) CacheInterstitialFailed(location, NoNetwork);
        }

        public bool HasCachedInterstitial(string location = "None") { return false; }

        public void ShowInterstitial(string location = "None") { }

        public void CacheMoreApps(string location = "None")
        {
            if (CacheMoreAppsFailed != null) CacheMoreAppsFailed(location, NoNetwork);
        }

        public bool HasCachedMoreApps(string location = "None") { return false; }

        public void ShowMoreApps(string location = "None") { }

        public void CacheRewardedVideo(string location = "None")
        {
            if (CacheRewardedVideoFailed != null) CacheRewardedVideoFailed(location, NoNetwork);
        }

        public bool HasCachedRewardedVideo(string location = "None") { return false; }

        public void ShowRewardedVideo(string location = "None") { }
    }
}
