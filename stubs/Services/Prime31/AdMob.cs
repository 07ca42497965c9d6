// Stand-in for Prime31's AdMob plugin (rewarded video ads).
using System;

namespace Prime31
{
    /// <summary>
    /// No ad network: a request reports no fill and showing plays nothing and rewards nothing.
    /// Only a test may set <see cref="TestAdsFill"/>, which makes ads load and reward once shown.
    /// </summary>
    public static class AdMob
    {
        /// <summary>Test-only switch: when true, requested ads load and a shown ad rewards the user.</summary>
        public static bool TestAdsFill;

        public static Action rewardBasedAdReceivedEvent;
        public static Action<string> rewardBasedAdFailedEvent;
        public static Action<string, double> rewardBasedAdRewardedUserEvent;

        static bool loaded;

        public static void requestRewardBasedAd(string androidAdUnitId, string iosAdUnitId)
        {
            loaded = TestAdsFill;
            if (loaded)
                rewardBasedAdReceivedEvent?.Invoke();
            else
                rewardBasedAdFailedEvent?.Invoke("No fill");
        }

        public static void showRewardBasedAd()
        {
            Console.WriteLine("[AdMob] show rewarded ad: " + (loaded ? "played (test)" : "none loaded"));
            if (!loaded) return;
            loaded = false;
            rewardBasedAdRewardedUserEvent?.Invoke("reward", 1);
        }
    }
}
