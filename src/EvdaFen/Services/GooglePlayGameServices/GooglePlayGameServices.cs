/*
 * Puts the static Google Play Game Services plugin behind the IGooglePlayGameServices interface.
 * The constructor attaches one forwarding handler to each static GPGManager event, and each
 * forwarder raises the matching instance event, so callers listen on this object instead of on the
 * plugin. Requests such as authentication, score submission or snapshot saving go straight to
 * PlayGameServices and return nothing, so their results can only arrive later through the
 * forwarded events. SignIn and SilentSignIn combine the two: they attach one-shot handlers to the
 * authentication events and then start the request. Some calls catch and log plugin exceptions,
 * and the rest let them reach the caller.
 */
namespace EvdaFen.Services.GooglePlayGameServices
{
    using System;
    using System.Collections.Generic;
    using Prime31;
    using UnityEngine;

    /// <summary>
    /// Google play game services.
    /// </summary>
    public class GooglePlayGameServices : IGooglePlayGameServices
    {
        // Платформа Google Play Game Services

        public GooglePlayGameServices()
        {
            // Each new instance adds its own set of handlers to these static events, and this
            // class never removes them. Each extra instance therefore forwards every plugin event
            // again, and it stays referenced by the GPGManager events for as long as those events
            // hold the handlers.
            GPGManager.authenticationSucceededEvent += info =>
            {
                // The null check skips raising when nobody has subscribed to the instance event.
                // Invoking a null delegate would throw a NullReferenceException back into the code
                // that raised the GPGManager event. Every forwarder below follows the same
                // pattern.
                if (AuthenticationSucceeded != null)
                {
                    AuthenticationSucceeded(info);
                }
            };

            GPGManager.authenticationFailedEvent += error =>
            {
                if (AuthenticationFailed != null)
                {
                    AuthenticationFailed(error);
                }
            };

            GPGManager.userSignedOutEvent += () =>
            {
                if (UserSignedOut != null)
                {
                    UserSignedOut();
                }
            };

            GPGManager.reloadDataForKeyFailedEvent += error =>
            {
                if (ReloadDataForKeyFailed != null)
                {
                    ReloadDataForKeyFailed(error);
                }
            };

            GPGManager.reloadDataForKeySucceededEvent += info =>
            {
                if (ReloadDataForKeySucceeded != null)
                {
                    ReloadDataForKeySucceeded(info);
                }
            };

            GPGManager.licenseCheckFailedEvent += () =>
            {
                if (LicenseCheckFailed != null)
                {
                    LicenseCheckFailed();
                }
            };

            GPGManager.profileImageLoadedAtPathEvent += path =>
            {
                if (ProfileImageLoadedAtPath != null)
                {
                    ProfileImageLoadedAtPath(path);
                }
            };

            GPGManager.finishedSharingEvent += errorOrNull =>
            {
                if (FinishedSharing != null)
                {
                    FinishedSharing(errorOrNull);
                }
            };

            GPGManager.loadPlayerCompletedEvent += (playerInfo, playerOrError) =>
            {
                if (LoadPlayerCompleted != null)
                {
                    LoadPlayerCompleted(playerInfo, playerOrError);
                }
            };

            GPGManager.unlockAchievementFailedEvent += (achievementId, error) =>
            {
                if (UnlockAchievementFailed != null)
                {
                    UnlockAchievementFailed(achievementId, error);
                }
            };

            GPGManager.unlockAchievementSucceededEvent += (achievementId, newlyUnlocked) =>
            {
                if (UnlockAchievementSucceeded != null)
                {
                    UnlockAchievementSucceeded(achievementId, newlyUnlocked);
                }
            };

            GPGManager.incrementAchievementFailedEvent += (achievementId, error) =>
            {
                if (IncrementAchievementFailed != null)
                {
                    IncrementAchievementFailed(achievementId, error);
                }
            };

            GPGManager.incrementAchievementSucceededEvent += (achievementId, newlyUnlocked) =>
            {
                if (IncrementAchievementSucceeded != null)
                {
                    IncrementAchievementSucceeded(achievementId, newlyUnlocked);
                }
            };

            GPGManager.revealAchievementFailedEvent += (achievementId, error) =>
            {
                if (RevealAchievementFailed != null)
                {
                    RevealAchievementFailed(achievementId, error);
                }
            };

            GPGManager.revealAchievementSucceededEvent += (achievementId) =>
            {
                if (RevealAchievementSucceeded != null)
                {
                    RevealAchievementSucceeded(achievementId);
                }
            };

            GPGManager.submitScoreFailedEvent += (leaderboardId, error) =>
            {
                if (SubmitScoreFailed != null)
                {
                    SubmitScoreFailed(leaderboardId, error);
                }
            };

            // The dictionary is handed on as the same reference, not a copy, so every subscriber
            // sees the one object the plugin supplied, along with any changes another subscriber
            // makes to it.
            GPGManager.submitScoreSucceededEvent += (leaderboardId, dict) =>
            {
                if (SubmitScoreSucceeded != null)
                {
                    SubmitScoreSucceeded(leaderboardId, dict);
                }
            };

            GPGManager.loadScoresFailedEvent += (leaderboardId, error) =>
            {
                if (LoadScoresFailed != null)
                {
                    LoadScoresFailed(leaderboardId, error);
                }
            };

            // Only the score list is forwarded. Unlike the failure event, no leaderboard id comes
            // with it, so a caller with several loads in flight cannot match results to
            // leaderboards from this event's arguments alone.
            GPGManager.loadScoresSucceededEvent += (scores) =>
            {
                if (LoadScoresSucceeded != null)
                {
                    LoadScoresSucceeded(scores);
                }
            };

            GPGManager.loadCurrentPlayerLeaderboardScoreSucceededEvent += (score) =>
            {
                if (LoadCurrentPlayerLeaderboardScoreSucceeded != null)
                {
                    LoadCurrentPlayerLeaderboardScoreSucceeded(score);
                }
            };

            GPGManager.loadCurrentPlayerLeaderboardScoreFailedEvent += (leaderboardId, error) =>
            {
                if (LoadCurrentPlayerLeaderboardScoreFailed != null)
                {
                    LoadCurrentPlayerLeaderboardScoreFailed(leaderboardId, error);
                }
            };

            GPGManager.allEventsLoadedEvent += (events) =>
            {
                if (AllEventsLoaded != null)
                {
                    AllEventsLoaded(events);
                }
            };

            GPGManager.questListLauncherAcceptedQuestEvent += (quest) =>
            {
                if (QuestListLauncherAcceptedQuest != null)
                {
                    QuestListLauncherAcceptedQuest(quest);
                }
            };

            GPGManager.questClaimedRewardsForQuestMilestoneEvent += (questMilestone) =>
            {
                if (QuestClaimedRewardsForQuestMilestone != null)
                {
                    QuestClaimedRewardsForQuestMilestone(questMilestone);
                }
            };

            GPGManager.questCompletedEvent += (quest) =>
            {
                if (QuestCompleted != null)
                {
                    QuestCompleted(quest);
                }
            };

            GPGManager.allQuestsLoadedEvent += (quests) =>
            {
                if (AllQuestsLoaded != null)
                {
                    AllQuestsLoaded(quests);
                }
            };

            GPGManager.snapshotListUserSelectedSnapshotEvent += (snapshotMetadata) =>
            {
                if (SnapshotListUserSelectedSnapshot != null)
                {
                    SnapshotListUserSelectedSnapshot(snapshotMetadata);
                }
            };

            GPGManager.snapshotListUserRequestedNewSnapshotEvent += () =>
            {
                if (SnapshotListUserRequestedNewSnapshot != null)
                {
                    SnapshotListUserRequestedNewSnapshot();
                }
            };

            GPGManager.snapshotListCanceledEvent += () =>
            {
                if (SnapshotListCanceled != null)
                {
                    SnapshotListCanceled();
                }
            };

            // SaveSnapshotSucceeded carries no arguments, so when several saves are pending, its
            // subscribers cannot tell from the event which save finished.
            GPGManager.saveSnapshotSucceededEvent += () =>
            {
                if (SaveSnapshotSucceeded != null)
                {
                    SaveSnapshotSucceeded();
                }
            };

            GPGManager.saveSnapshotFailedEvent += (error) =>
            {
                if (SaveSnapshotFailed != null)
                {
                    SaveSnapshotFailed(error);
                }
            };

            GPGManager.loadSnapshotSucceededEvent += (snapshot) =>
            {
                if (LoadSnapshotSucceeded != null)
                {
                    LoadSnapshotSucceeded(snapshot);
                }
            };

            GPGManager.loadSnapshotFailedEvent += (error) =>
            {
                if (LoadSnapshotFailed != null)
                {
                    LoadSnapshotFailed(error);
                }
            };
        }
        
        /// <summary>
        /// Each event is raised only by its forwarder in the constructor and carries the argument
        /// types of the matching GPGManager event. Callers may subscribe to them directly or
        /// through the one-shot handlers that SignIn and SilentSignIn attach.
        /// </summary>
        public event Action<string> AuthenticationSucceeded;
        public event Action<string> AuthenticationFailed;
        public event Action UserSignedOut;
        public event Action<string> ReloadDataForKeyFailed;
        public event Action<string> ReloadDataForKeySucceeded;
        public event Action LicenseCheckFailed;
        public event Action<string> ProfileImageLoadedAtPath;
        public event Action<string> FinishedSharing;
        public event Action<GPGPlayerInfo, string> LoadPlayerCompleted;
        public event Action<string, string> UnlockAchievementFailed;
        public event Action<string, bool> UnlockAchievementSucceeded;
        public event Action<string, string> IncrementAchievementFailed;
        public event Action<string, bool> IncrementAchievementSucceeded;
        public event Action<string, string> RevealAchievementFailed;
        public event Action<string> RevealAchievementSucceeded;
        public event Action<string, string> SubmitScoreFailed;
        public event Action<string, Dictionary<string, object>> SubmitScoreSucceeded;
        public event Action<string, string> LoadScoresFailed;
        public event Action<List<GPGScore>> LoadScoresSucceeded;
        public event Action<GPGScore> LoadCurrentPlayerLeaderboardScoreSucceeded;
        public event Action<string, string> LoadCurrentPlayerLeaderboardScoreFailed;
        public event Action<List<GPGEvent>> AllEventsLoaded;
        public event Action<GPGQuest> QuestListLauncherAcceptedQuest;
        public event Action<GPGQuestMilestone> QuestClaimedRewardsForQuestMilestone;
        public event Action<GPGQuest> QuestCompleted;
        public event Action<List<GPGQuest>> AllQuestsLoaded;
        public event Action<GPGSnapshotMetadata> SnapshotListUserSelectedSnapshot;
        public event Action SnapshotListUserRequestedNewSnapshot;
        public event Action SnapshotListCanceled;
        public event Action SaveSnapshotSucceeded;
        public event Action<string> SaveSnapshotFailed;
        public event Action<GPGSnapshot> LoadSnapshotSucceeded;
        public event Action<string> LoadSnapshotFailed;

        public void SignIn(Action<string> succeededCallback, Action<string> failedCallback)
        {
            // Both locals are declared before either lambda is assigned because each lambda
            // removes the other. The lambdas capture the variables, not their values, so by the
            // time either one runs, both variables hold the assigned handlers.
            Action<string> sCallback = null;
            Action<string> fCallback = null;
            sCallback = (info) =>
            {
                // Removing the handlers before calling back means the callback runs only for the
                // first success. It also means the callback can call SignIn again without being
                // removed by this handler.
                AuthenticationSucceeded -= sCallback;
                AuthenticationFailed -= fCallback;
                // Example: if SignIn is called twice before a result arrives, two handler pairs
                // are subscribed. One success raises AuthenticationSucceeded once, and because the
                // invocation list is fixed when an event is raised, both success callbacks run
                // even though each removes itself during that call.
                succeededCallback(info);
            };

            AuthenticationSucceeded += sCallback;
            
            fCallback = (error) =>
            {                
                // This removes both handlers, so neither fires for a later result.
                AuthenticationFailed -= fCallback;
                AuthenticationSucceeded -= sCallback;
                // Both callbacks are required. They are invoked without a null check, so a null
                // callback throws from inside the handler, after both handlers have already been
                // removed.
                failedCallback(error);
            };

            AuthenticationFailed += fCallback;

            // The handlers are attached before the request so that a result raised during
            // Authenticate itself still reaches them. If Authenticate catches an exception, this
            // attempt produces no result, and the pair stays subscribed until the next
            // authentication result from any source fires it.
            Authenticate();
        }

        /// <summary>
        /// Uses the same one-shot handler pattern as SignIn, with the same capture order and
        /// removal rules, but starts the silent attempt instead of the interactive one.
        /// </summary>
        public void SilentSignIn(Action<string> succeededCallback, Action<string> failedCallback)
        {
            Action<string> sCallback = null;
            Action<string> fCallback = null;
            sCallback = (info) =>
            {
                AuthenticationSucceeded -= sCallback;
                AuthenticationFailed -= fCallback;
                succeededCallback(info);
            };

            AuthenticationSucceeded += sCallback;

            fCallback = (error) =>
            {
                // Both handlers are removed, so neither fires for a later result.
                AuthenticationFailed -= fCallback;
                AuthenticationSucceeded -= sCallback;
                failedCallback(error);
            };

            AuthenticationFailed += fCallback;

            // Both sign-in methods listen on the same instance events. A SignIn and a SilentSignIn
            // that are pending at the same time are therefore both resolved by whichever
            // authentication result arrives first.
            AttemptSilentAuthentication();
        }

        public string GetAuthToken(string scope)
        {
            // The plugin's value is returned as is, with no try/catch, so an exception from the
            // plugin reaches the caller.
            return PlayGameServices.getAuthToken(scope);
        }

        public void SetAchievementToastSettings(GPGToastPlacement placement, int offset)
        {
            PlayGameServices.setAchievementToastSettings(placement, offset);
        }

        public void SetWelcomeBackToastSettings(GPGToastPlacement placement, int offset)
        {
            PlayGameServices.setWelcomeBackToastSettings(placement, offset);
        }

        public void EnableDebugLog(bool shouldEnable)
        {
            PlayGameServices.enableDebugLog(shouldEnable);
        }        

        public void SetToastSettings(GPGToastPlacement placement)
        {
			PlayGameServices.setToastSettings (placement);
        }

        public string GetLaunchInvitation()
        {
            return PlayGameServices.getLaunchInvitation();
        }

        /// <summary>
        /// Exceptions from the plugin are logged with Debug.LogException and swallowed. The caller
        /// gets no signal of the failure beyond the log, and no forwarded event is raised for it
        /// here.
        /// </summary>
        public void AttemptSilentAuthentication()
        {
            try
            {
                PlayGameServices.attemptSilentAuthentication();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void Authenticate()
        {
            try
            {
                PlayGameServices.authenticate();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void SignOut()
        {
            try
            {
                PlayGameServices.signOut();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Unlike the other wrapped calls, this one must still return a value, so it supplies false
        /// in the catch block.
        /// </summary>
        public bool IsSignedIn()
        {
            try
            {
                return PlayGameServices.isSignedIn();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                // A caller therefore cannot tell a failed check from a signed-out user. Both cases
                // come back as false.
                return false;
            }
        }

        /// <summary>
        /// This call has no try/catch, unlike IsSignedIn, so a plugin exception here propagates to
        /// the caller.
        /// </summary>
        public GPGPlayerInfo GetLocalPlayerInfo()
        {
            return PlayGameServices.getLocalPlayerInfo();
        }

        public void LoadPlayer(string playerId)
        {
            PlayGameServices.loadPlayer(playerId);
        }

        public void ReloadAchievementAndLeaderboardData()
        {
            PlayGameServices.reloadAchievementAndLeaderboardData();
        }

        public void LoadProfileImageForUri(string uri)
        {
            PlayGameServices.loadProfileImageForUri(uri);
        }

        /// <summary>
        /// Both optional arguments default to null and are passed to the plugin as null. This
        /// wrapper substitutes nothing for them.
        /// </summary>
        public void ShowShareDialog(string prefillText = null, string urlToShare = null)
        {
            PlayGameServices.showShareDialog(prefillText, urlToShare);
        }

        /// <summary>
        /// Opening the achievements UI is wrapped, so an exception from the plugin is only logged
        /// and the call simply returns.
        /// </summary>
        public void ShowAchievements()
        {
            try
            {
                PlayGameServices.showAchievements();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Revealing is not wrapped, so exceptions propagate. The method returns nothing, so any
        /// outcome can only arrive through the RevealAchievement events.
        /// </summary>
        public void RevealAchievement(string achievementId)
        {
            PlayGameServices.revealAchievement(achievementId);
        }

        /// <summary>
        /// showsCompletionNotification defaults to true when omitted. Exceptions are logged and
        /// swallowed, so a caller cannot tell from this call whether the unlock request was even
        /// sent.
        /// </summary>
        public void UnlockAchievement(string achievementId, bool showsCompletionNotification = true)
        {
            try
            {
                PlayGameServices.unlockAchievement(achievementId, showsCompletionNotification);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// numSteps is passed on without checks, so zero or negative values reach the plugin as
        /// given. Exceptions are not caught here.
        /// </summary>
        public void IncrementAchievement(string achievementId, int numSteps)
        {
            PlayGameServices.incrementAchievement(achievementId, numSteps);
        }

        /// <summary>
        /// The plugin's list is returned directly, and no copy is made in this method.
        /// </summary>
        public List<GPGAchievementMetadata> GetAllAchievementMetadata()
        {
            return PlayGameServices.getAllAchievementMetadata();
        }

        /// <summary>
        /// Both leaderboard UI calls catch and log exceptions, the same way ShowAchievements does.
        /// </summary>
        public void ShowLeaderboard(string leaderboardId)
        {
            try
            {
                PlayGameServices.showLeaderboard(leaderboardId);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void ShowLeaderboards()
        {
            try
            {
                PlayGameServices.showLeaderboards();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// scoreTag defaults to an empty string rather than null. The score is a long and goes to
        /// the plugin without any range check.
        /// </summary>
        public void SubmitScore(string leaderboardId, long score, string scoreTag = "")
        {
            try
            {
                PlayGameServices.submitScore(leaderboardId, score, scoreTag);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// The four options go straight to the plugin. Because this method returns nothing, scores
        /// come back only through LoadScoresSucceeded or LoadScoresFailed.
        /// </summary>
        public void LoadScoresForLeaderboard(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial, bool personalWindow)
        {
            PlayGameServices.loadScoresForLeaderboard(leaderboardId, timeScope, isSocial, personalWindow);
        }

        /// <summary>
        /// This call is not wrapped, and its result arrives through the
        /// LoadCurrentPlayerLeaderboardScore events.
        /// </summary>
        public void LoadCurrentPlayerLeaderboardScore(string leaderboardId, GPGLeaderboardTimeScope timeScope, bool isSocial)
        {
            PlayGameServices.loadCurrentPlayerLeaderboardScore(leaderboardId, timeScope, isSocial);
        }

        public List<GPGLeaderboardMetadata> GetAllLeaderboardMetadata()
        {
            return PlayGameServices.getAllLeaderboardMetadata();
        }

        /// <summary>
        /// The loaded events are delivered through AllEventsLoaded as a list, not returned from
        /// this call.
        /// </summary>
        public void LoadAllEvents()
        {
            PlayGameServices.loadAllEvents();
        }

        /// <summary>
        /// steps is passed on unchecked, just like numSteps in IncrementAchievement.
        /// </summary>
        public void IncrementEvent(string eventId, int steps)
        {
            PlayGameServices.incrementEvent(eventId, steps);
        }

        /// <summary>
        /// The loaded quests come back through AllQuestsLoaded, and this call returns nothing.
        /// </summary>
        public void LoadAllQuests()
        {
            PlayGameServices.loadAllQuests();
        }

        public void ShowStateChangedPopup(string questId)
        {
            PlayGameServices.showStateChangedPopup(questId);
        }

        public void ShowQuestList()
        {
            PlayGameServices.showQuestList();
        }

        /// <summary>
        /// Both ids are passed as given. Nothing here checks that the milestone belongs to the
        /// quest.
        /// </summary>
        public void ClaimQuestMilestone(string questId, string questMilestoneId)
        {
            PlayGameServices.claimQuestMilestone(questId, questMilestoneId);
        }

        /// <summary>
        /// The count, title and two flags are passed to the plugin as given. No bounds are applied
        /// to maxSavedGamesToShow in this wrapper.
        /// </summary>
        public void ShowSnapshotList(int maxSavedGamesToShow, string title, bool allowAddButton, bool allowDelete)
        {
            PlayGameServices.showSnapshotList(maxSavedGamesToShow, title, allowAddButton, allowDelete);
        }

        /// <summary>
        /// When no policy is given, MOST_RECENTLY_MODIFIED is used. The data array is handed on as
        /// the same reference and is not copied here.
        /// </summary>
        public void SaveSnapshot(string snapshotName, bool createIfMissing, byte[] data, string description, GPGSnapshotConflictPolicy conflictPolicy = GPGSnapshotConflictPolicy.MOST_RECENTLY_MODIFIED)
        {
            PlayGameServices.saveSnapshot(snapshotName, createIfMissing, data, description, conflictPolicy);
        }

        /// <summary>
        /// The loaded snapshot arrives through LoadSnapshotSucceeded, and a failure arrives as a
        /// string through LoadSnapshotFailed.
        /// </summary>
        public void LoadSnapshot(string snapshotName)
        {
            PlayGameServices.loadSnapshot(snapshotName);
        }

        /// <summary>
        /// None of the events forwarded in this class is a success or failure event for deletion,
        /// so the outcome of this call is not reported through this class.
        /// </summary>
        public void DeleteSnapshot(string snapshotName)
        {
            PlayGameServices.deleteSnapshot(snapshotName);
        }
    }
}
