/*
 * Wraps an optionally registered Google Play Games service to handle sign-in, achievement unlocks,
 * leaderboard score submission and the platform's leaderboard and achievement screens. The service
 * is resolved once in the constructor; when none is registered, every method except SignOut does
 * nothing. The achievement table is loaded once from UserDataService and filtered by trigger type
 * ("level_up" or "quest_complete") and VariableN to pick which Google achievement IDs to unlock. A
 * persisted "explicitly signed out" flag in UserConfigService gates automatic sign-in: a
 * successful SignIn clears it, while SignOut or a failed automatic attempt sets it.
 */
using Cirrious.CrossCore;
using EvdaFen.Services.GooglePlayGameServices;
using SellaZo.Models.DB;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SellaZo.Services
{
    public class OmgGooglePlayGameServices
    {
        private UserDataService _userDataService;
        private QuestService _questSerivce;
        /// <summary>
        /// Materialised with ToList in the constructor, so rows added to the table afterwards are
        /// not seen by this instance.
        /// </summary>
        IList<Achievement> _achievementList;
        IGooglePlayGameServices _IGooglePlayGameServices;
        public OmgGooglePlayGameServices(UserDataService userDataService, QuestService questSerivce)
        {
            // TryResolve leaves the field null when no implementation is registered, which is why
            // every member checks for null before using it.
            Mvx.TryResolve<IGooglePlayGameServices>(out _IGooglePlayGameServices);
            _userDataService = userDataService;
            _questSerivce = questSerivce;
            _achievementList = _userDataService.GetAchievementTable().ToList();
        }

        /// <summary>
        /// Re-checks the whole achievement table against the current user state, so achievements
        /// earned while signed out get unlocked once a session exists.
        /// </summary>
        public void CheckUnlockableAchievements()
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                // Sorted ascending so the loop can stop at the first unmet threshold: with
                // thresholds 5, 10 and 20 and user level 12, it unlocks 5 and 10 and then breaks
                // at 20.
                List<Achievement> levelUpAchievementList = _achievementList.Where(x => x.TriggerType == "level_up").OrderBy(x => x.VariableN).ToList();
                foreach (Achievement achievement in levelUpAchievementList)
                {
                    if (_userDataService.UserData.UserLevel >= achievement.VariableN)
                    {
                        // Passes the level rather than the row, so UnlockLevelUpAchievement
                        // unlocks every level_up row with that VariableN and repeats the sign-in
                        // check.
                        UnlockLevelUpAchievement(achievement.VariableN);
                    }
                    else
                    {
                        break;
                    }

                }

                // There is no early break here because reaching one quest says nothing about the
                // others, so every quest_complete row is checked.
                List<Achievement> questCompleteAchievementList = _achievementList.Where(x => x.TriggerType == "quest_complete").OrderBy(x => x.VariableN).ToList();
                foreach (Achievement achievement in questCompleteAchievementList)
                {
                    // VariableN is used as a quest ID; a quest that is not found or not yet
                    // rewarded skips its row.
                    OmgQuest quest = _questSerivce.GetQuest(achievement.VariableN);
                    if (quest != null && quest.IsRewarded())
                    {
                        UnlockQuestCompleteAchievement(achievement.VariableN);
                    }
                }

                //Check own Archade Boutique 30
                if (_userDataService.UserData.UserLevel >= 30)
                {
                    // The level check above runs first, so owning boutique 4 below level 30 does
                    // not unlock this achievement.
                    UserBoutique userBoutique_ArcadeGame = _userDataService.GetUserBoutiqueByBoutiqueId(4);
                    if (userBoutique_ArcadeGame != null)
                    {
                        // The ID is a fixed key string rather than a value from the achievement
                        // table.
                        _IGooglePlayGameServices.UnlockAchievement("ACHIEVEMENT_ID_ARCADE_BOUTIQUE", true);
                    }

                }


                //Check own Big Tv Boutique 45
                if (_userDataService.UserData.UserLevel >= 45)
                {
                    UserBoutique userBoutique_BigTvGame = _userDataService.GetUserBoutiqueByBoutiqueId(5);
                    if (userBoutique_BigTvGame != null)
                    {
                        _IGooglePlayGameServices.UnlockAchievement("ACHIEVEMENT_ID_BIG_TV_BOUTIQUE", true);
                    }

                }


            }
        }

        /// <summary>
        /// Matches VariableN exactly, so a level with no row does nothing and callers can pass
        /// every new level.
        /// </summary>
        public void UnlockLevelUpAchievement(int level)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                IEnumerable<Achievement> levelUpAchievementList = _achievementList.Where(x => x.TriggerType == "level_up" && x.VariableN == level);
                foreach (Achievement achievement in levelUpAchievementList)
                {
                    _IGooglePlayGameServices.UnlockAchievement(achievement.GoogleAchievementIdStr, true);
                }


            }

        }

        /// <summary>
        /// Same lookup as the level case, but keyed by quest ID among the quest_complete rows.
        /// </summary>
        public void UnlockQuestCompleteAchievement(int questId)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                IEnumerable<Achievement> achievementList = _achievementList.Where(x => x.TriggerType == "quest_complete" && x.VariableN == questId);
                foreach (Achievement achievement in achievementList)
                {
                    _IGooglePlayGameServices.UnlockAchievement(achievement.GoogleAchievementIdStr, true);
                }


            }

        }





        public void AutoSignInGooglePlay()
        {
            if (_IGooglePlayGameServices != null)
            {
                // A true flag means the user opted out, so no automatic attempt is made.
                bool explicitlySignOut = UserConfigService.Instance.GetBool(UserConfigKey.GooglePlayGameExplicitlySignOut);
                if (!explicitlySignOut)
                {
                    SignIn((st) => 
                    {
                        CheckUnlockableAchievements();
                    },
                    (err) =>
                    {
                        // A failed automatic attempt sets the flag, so later automatic sign-ins
                        // are skipped until a manual SignIn succeeds.
                        UserConfigService.Instance.SetBool(UserConfigKey.GooglePlayGameExplicitlySignOut, true);
                    });
                }
                
            }
        }
        /// <summary>
        /// Both callbacks may be null; if no service is registered, neither callback ever runs.
        /// </summary>
        public void SignIn(Action<string> succeededCallback, Action<string> failedCallback)
        {
            if (_IGooglePlayGameServices != null)
            {

                _IGooglePlayGameServices.SignIn(
                    (st) => 
                    {
                        // The flag is cleared before the caller's callback runs, so that callback
                        // already sees the user as opted in.
                        UserConfigService.Instance.SetBool(UserConfigKey.GooglePlayGameExplicitlySignOut, false);
                        if (succeededCallback != null)
                        {
                            succeededCallback(st);
                        }
                        
                    },
                    (err) => 
                    {
                        if(failedCallback != null)
                        {
                            failedCallback(err);
                        }
                        
                    });
            }
        }

        public void SubmitDailySalesHighScores(int value)
        {
             if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
             {
                // Score submissions made while signed out are dropped rather than queued, and the
                // same holds for the other Submit methods, which differ only in the leaderboard
                // key.
                string leaderboardId = "LEADERBOARD_ID_DAILY_SALES";
                _IGooglePlayGameServices.SubmitScore(leaderboardId, value, string.Empty);
             }

        }

        public void SubmitFashionChallengesWins(int value)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                string leaderboardId = "LEADERBOARD_ID_FASHION_CHALLENGES";
                _IGooglePlayGameServices.SubmitScore(leaderboardId, value, string.Empty);
            }
        }

        public void SubmitBoutiqueChallengesWins(int value)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                string leaderboardId = "LEADERBOARD_ID_BOUTIQUE_CHALLENGES";
                _IGooglePlayGameServices.SubmitScore(leaderboardId, value, string.Empty);
            }
        }

        public void SubmitDailyChallengesWins(int value)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                string leaderboardId = "LEADERBOARD_ID_DAILY_CHALLENGES";
                _IGooglePlayGameServices.SubmitScore(leaderboardId, value, string.Empty);
            }
        }

        public void SubmitMakeupChallengesWins(int value)
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                string leaderboardId = "LEADERBOARD_ID_MAKEUP_CHALLENGES";
                _IGooglePlayGameServices.SubmitScore(leaderboardId, value, string.Empty);
            }
        }







        /// <summary>
        /// Returns silently when signed out, so callers that need a prompt must check IsSignedIn
        /// themselves.
        /// </summary>
        public void ShowLeaderboards()
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                _IGooglePlayGameServices.ShowLeaderboards();
            }
        }
        public void ShowAchievements()
        {
            if (_IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn())
            {
                _IGooglePlayGameServices.ShowAchievements();
            }
        }

        /// <summary>
        /// Returns false when no service is registered.
        /// </summary>
        public bool IsSignedIn()
        {
            return _IGooglePlayGameServices != null && _IGooglePlayGameServices.IsSignedIn();
        }

        public void SignOut()
        {
            if (_IGooglePlayGameServices != null)
            {
                _IGooglePlayGameServices.SignOut();
            }
            // Set outside the null check, so the opt-out is recorded even without a service and
            // automatic sign-in stays off afterwards.
            UserConfigService.Instance.SetBool(UserConfigKey.GooglePlayGameExplicitlySignOut, true);
        }
    }
}
