/*
 * Wraps a games service covering sign-in, player info, achievements, leaderboards, events, quests,
 * sharing and saved snapshots. Many action methods return void and have events named after their
 * results, for example UnlockAchievement with UnlockAchievementSucceeded and
 * UnlockAchievementFailed. The two sign-in methods take their own success and failure callbacks
 * instead. Queries such as IsSignedIn, GetLocalPlayerInfo, GetAuthToken and the metadata getters
 * return their values directly.
 */
using System;
using System.Collections.Generic;
using Prime31;

namespace EvdaFen.Services.GooglePlayGameServices
{
    public interface IGooglePlayGameServices
    {
        #region Events

        /// <summary>
        /// Sign-in results and sign-out notifications.
        /// </summary>
        event Action<string> AuthenticationSucceeded;
        event Action<string> AuthenticationFailed;
        event Action UserSignedOut;
        
        event Action<string> ReloadDataForKeyFailed;
        event Action<string> ReloadDataForKeySucceeded;
        event Action LicenseCheckFailed;

        event Action<string> ProfileImageLoadedAtPath;

        event Action<string> FinishedSharing;

        /// <summary>
        /// Reports a loaded player info object together with a string.
        /// </summary>
        event Action<GPGPlayerInfo, string> LoadPlayerCompleted;
        event Action<string, string> UnlockAchievementFailed;
        event Action<string, bool> UnlockAchievementSucceeded;
        
        event Action<string, string> IncrementAchievementFailed;
        event Action<string, bool> IncrementAchievementSucceeded;
        
        event Action<string, string> RevealAchievementFailed;
        event Action<string> RevealAchievementSucceeded;
        
        event Action<string, string> SubmitScoreFailed;
        event Action<string, Dictionary<string, object>> SubmitScoreSucceeded;

        event Action<string, string> LoadScoresFailed;
        event Action<List<GPGScore>> LoadScoresSucceeded;

        event Action<GPGScore> LoadCurrentPlayerLeaderboardScoreSucceeded;
        event Action<string, string> LoadCurrentPlayerLeaderboardScoreFailed;

        /// <summary>
        /// Bulk loads report whole lists of events or quests.
        /// </summary>
        event Action<List<GPGEvent>> AllEventsLoaded;

        event Action<GPGQuest> QuestListLauncherAcceptedQuest;
        event Action<GPGQuestMilestone> QuestClaimedRewardsForQuestMilestone;
        event Action<GPGQuest> QuestCompleted;
        event Action<List<GPGQuest>> AllQuestsLoaded;

        /// <summary>
        /// Snapshot list results: a chosen snapshot's metadata, a request for a new one, or cancel.
        /// </summary>
        event Action<GPGSnapshotMetadata> SnapshotListUserSelectedSnapshot;
        event Action SnapshotListUserRequestedNewSnapshot;
        event Action SnapshotListCanceled;

        event Action SaveSnapshotSucceeded;
        event Action<string> SaveSnapshotFailed;

        event Action<GPGSnapshot> LoadSnapshotSucceeded;
        event Action<string> LoadSnapshotFailed;

        #endregion

        #region Methods

        /// <summary>
        /// Takes success and failure callbacks directly, unlike Authenticate and
        /// AttemptSilentAuthentication, which take no arguments.
        /// </summary>
        void SignIn(Action<string> succeededCallback, Action<string> failedCallback);
        void SilentSignIn(Action<string> succeededCallback, Action<string> failedCallback);
        string GetAuthToken(string scope);
        void SetAchievementToastSettings(GPGToastPlacement placement, int offset);
        void SetWelcomeBackToastSettings(GPGToastPlacement placement, int offset);
        void EnableDebugLog(bool shouldEnable);
        void SetToastSettings(GPGToastPlacement placement);
        string GetLaunchInvitation();
        
        void AttemptSilentAuthentication();
        
        void Authenticate();

        void SignOut();
        
        bool IsSignedIn();
        
        GPGPlayerInfo GetLocalPlayerInfo();
        
        void LoadPlayer(string playerId);

        void ReloadAchievementAndLeaderboardData();

        void LoadProfileImageForUri(string uri);
        
        /// <summary>
        /// Both the prefill text and the URL default to null.
        /// </summary>
        void ShowShareDialog(string prefillText = null, string urlToShare = null);

        void ShowAchievements();
        
        void RevealAchievement(string achievementId);
        
        /// <summary>
        /// The completion notification flag defaults to true.
        /// </summary>
        void UnlockAchievement(string achievementId, bool showsCompletionNotification = true);
        
        void IncrementAchievement(string achievementId, int numSteps);
        
        List<GPGAchievementMetadata> GetAllAchievementMetadata();
        
        void ShowLeaderboard(string leaderboardId);
        
        void ShowLeaderboards();
        
        /// <summary>
        /// score is a long; scoreTag defaults to an empty string.
        /// </summary>
        void SubmitScore(string leaderboardId, long score, string scoreTag = "");
        
        /// <summary>
        /// timeScope, isSocial and personalWindow select which scores to load for the leaderboard.
        /// </summary>
        void LoadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow);
        
        void LoadCurrentPlayerLeaderboardScore(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial);
        
        List<GPGLeaderboardMetadata> GetAllLeaderboardMetadata();
        
        void LoadAllEvents();
        
        void IncrementEvent(string eventId, int steps);

        void LoadAllQuests();
        
        void ShowStateChangedPopup(string questId);
        
        void ShowQuestList();
        
        void ClaimQuestMilestone(string questId, string questMilestoneId);

        /// <summary>
        /// Takes a cap on how many saved games are listed, a title, and flags allowing the add
        /// button and deletion.
        /// </summary>
        void ShowSnapshotList(int maxSavedGamesToShow, string title, bool allowAddButton, bool allowDelete);
        /// <summary>
        /// The conflict policy defaults to UseTheLongestPlaytime when omitted; data is the raw byte
        /// payload to save.
        /// </summary>
        void SaveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy = GPGSnapshotConflictPolicy.UseTheLongestPlaytime);
        void LoadSnapshot(string snapshotName);
        void DeleteSnapshot(string snapshotName);

        #endregion
    }
}
