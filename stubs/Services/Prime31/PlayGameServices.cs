// Stand-in for Prime31's Google Play Game Services plugin (PlayGameServices, GPGManager and the GPG* types).
using System;
using System.Collections.Generic;

namespace Prime31
{
    /// <summary>
    /// No player account on this machine: sign-in fails, calls that need a player report their
    /// failure event, and the UI calls show nothing.
    /// </summary>
    public static class PlayGameServices
    {
        const string NotSignedIn = "Not signed in";

        static void Log(string what) { Console.WriteLine("[PlayGameServices] " + what); }

        public static void enableDebugLog(bool shouldEnable) { }
        public static void setToastSettings(GPGToastPlacement placement) { }
        public static void setAchievementToastSettings(GPGToastPlacement placement, int offset) { }
        public static void setWelcomeBackToastSettings(GPGToastPlacement placement, int offset) { }
        public static string getAuthToken(string scope) { return null; }
        public static string getLaunchInvitation() { return null; }

        /// <summary>
        /// The failure event fires before authenticate returns, inside the caller's own call. With
        /// the plugin it arrives later from the native side, so handlers may see a different order
        /// here than on a device.
        /// </summary>
        public static void authenticate()
        {
            Log("sign-in: no account on this machine");
            GPGManager.authenticationFailedEvent?.Invoke(NotSignedIn);
        }

        public static void attemptSilentAuthentication() { GPGManager.authenticationFailedEvent?.Invoke(NotSignedIn); }
        public static void signOut() { GPGManager.userSignedOutEvent?.Invoke(); }
        public static bool isSignedIn() { return false; }
        public static GPGPlayerInfo getLocalPlayerInfo() { return null; }
        public static void loadPlayer(string playerId) { GPGManager.loadPlayerCompletedEvent?.Invoke(null, NotSignedIn); }
        public static void reloadAchievementAndLeaderboardData() { GPGManager.reloadDataForKeyFailedEvent?.Invoke(NotSignedIn); }
        public static void loadProfileImageForUri(string uri) { }
        public static void showShareDialog(string prefillText, string urlToShare) { GPGManager.finishedSharingEvent?.Invoke(NotSignedIn); }

        public static void showAchievements() { Log("show achievements"); }
        public static void revealAchievement(string achievementId) { GPGManager.revealAchievementFailedEvent?.Invoke(achievementId, NotSignedIn); }
        public static void unlockAchievement(string achievementId, bool showsCompletionNotification) { GPGManager.unlockAchievementFailedEvent?.Invoke(achievementId, NotSignedIn); }
        public static void incrementAchievement(string achievementId, int numSteps) { GPGManager.incrementAchievementFailedEvent?.Invoke(achievementId, NotSignedIn); }
        public static List<GPGAchievementMetadata> getAllAchievementMetadata() { return new List<GPGAchievementMetadata>(); }

        public static void showLeaderboard(string leaderboardId) { Log("show leaderboard " + leaderboardId); }
        public static void showLeaderboards() { Log("show leaderboards"); }
        public static void submitScore(string leaderboardId, long score, string scoreTag) { GPGManager.submitScoreFailedEvent?.Invoke(leaderboardId, NotSignedIn); }
        public static void loadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow) { GPGManager.loadScoresFailedEvent?.Invoke(leaderboardId, NotSignedIn); }
        public static void loadCurrentPlayerLeaderboardScore(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial) { GPGManager.loadCurrentPlayerLeaderboardScoreFailedEvent?.Invoke(leaderboardId, NotSignedIn); }
        public static List<GPGLeaderboardMetadata> getAllLeaderboardMetadata() { return new List<GPGLeaderboardMetadata>(); }

        /// <summary>
        /// Events and quests load as empty lists instead of failing. The real service needs a
        /// signed-in player for them.
        /// </summary>
        public static void loadAllEvents() { GPGManager.allEventsLoadedEvent?.Invoke(new List<GPGEvent>()); }
        public static void incrementEvent(string eventId, int steps) { }
        public static void loadAllQuests() { GPGManager.allQuestsLoadedEvent?.Invoke(new List<GPGQuest>()); }
        public static void showStateChangedPopup(string questId) { }
        public static void showQuestList() { Log("show quests"); }
        public static void claimQuestMilestone(string questId, string questMilestoneId) { }

        /// <summary>
        /// The snapshot list reports a cancel at once, as if the player had closed it.
        /// </summary>
        public static void showSnapshotList(int maxSavedGamesToShow, string title, bool allowAddButton, bool allowDelete) { GPGManager.snapshotListCanceledEvent?.Invoke(); }
        public static void saveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy) { GPGManager.saveSnapshotFailedEvent?.Invoke(NotSignedIn); }
        public static void loadSnapshot(string snapshotName) { GPGManager.loadSnapshotFailedEvent?.Invoke(NotSignedIn); }
        public static void deleteSnapshot(string snapshotName) { }
    }

    public static class GPGManager
    {
        public static Action<string> authenticationSucceededEvent;
        public static Action<string> authenticationFailedEvent;
        public static Action userSignedOutEvent;
        public static Action<string> reloadDataForKeyFailedEvent;
        public static Action<string> reloadDataForKeySucceededEvent;
        public static Action licenseCheckFailedEvent;
        public static Action<string> profileImageLoadedAtPathEvent;
        public static Action<string> finishedSharingEvent;
        public static Action<GPGPlayerInfo, string> loadPlayerCompletedEvent;
        public static Action<string, string> unlockAchievementFailedEvent;
        public static Action<string, bool> unlockAchievementSucceededEvent;
        public static Action<string, string> incrementAchievementFailedEvent;
        public static Action<string, bool> incrementAchievementSucceededEvent;
        public static Action<string, string> revealAchievementFailedEvent;
        public static Action<string> revealAchievementSucceededEvent;
        public static Action<string, string> submitScoreFailedEvent;
        public static Action<string, Dictionary<string, object>> submitScoreSucceededEvent;
        public static Action<string, string> loadScoresFailedEvent;
        public static Action<List<GPGScore>> loadScoresSucceededEvent;
        public static Action<GPGScore> loadCurrentPlayerLeaderboardScoreSucceededEvent;
        public static Action<string, string> loadCurrentPlayerLeaderboardScoreFailedEvent;
        public static Action<List<GPGEvent>> allEventsLoadedEvent;
        public static Action<GPGQuest> questListLauncherAcceptedQuestEvent;
        public static Action<GPGQuestMilestone> questClaimedRewardsForQuestMilestoneEvent;
        public static Action<GPGQuest> questCompletedEvent;
        public static Action<List<GPGQuest>> allQuestsLoadedEvent;
        public static Action<GPGSnapshotMetadata> snapshotListUserSelectedSnapshotEvent;
        public static Action snapshotListUserRequestedNewSnapshotEvent;
        public static Action snapshotListCanceledEvent;
        public static Action saveSnapshotSucceededEvent;
        public static Action<string> saveSnapshotFailedEvent;
        public static Action<GPGSnapshot> loadSnapshotSucceededEvent;
        public static Action<string> loadSnapshotFailedEvent;
    }

    // The game only passes these through its own events; it reads none of their members.
    public class GPGPlayerInfo { }
    public class GPGScore { }
    public class GPGEvent { }
    public class GPGQuest { }
    public class GPGQuestMilestone { }
    public class GPGSnapshotMetadata { }
    public class GPGSnapshot { }
    public class GPGAchievementMetadata { }
    public class GPGLeaderboardMetadata { }

    public enum GPGToastPlacement { }
    public enum GPGLeaderboardTimeScope { }
    public enum GPGSnapshotConflictPolicy { UseTheLongestPlaytime, MOST_RECENTLY_MODIFIED }
}
