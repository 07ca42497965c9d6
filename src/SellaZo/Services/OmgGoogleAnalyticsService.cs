/*
 * Sends game analytics to a GoogleAnalyticsV4 component found in the scene, through one component
 * instance kept across scene loads. Awake finds the tracker and sets the init flag, and screen,
 * transaction, event and timing calls check that flag and the cheat flag first. Most of them then
 * hand the tracker call to UIThreadDispatcher.EnqueueOnMainThread. The many category helpers build
 * a category, action and label and funnel into LogEvent. Some counters and timing marks are kept
 * in UserConfigService or Preferences between calls, and in-memory timers are kept in a Stopwatch
 * dictionary, so start, finish and log calls must come in that order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text.RegularExpressions;
using EvdaFen.Diagnostics;
using UnityEngine;
using EvdaFen.Threading;
using EvdaFen.IO;

namespace SellaZo.Services
{
    // This class is a Service that helps you to Log events to your Google Analytics account
    public class OmgGoogleAnalyticsService : MonoBehaviour
    {
        //--------------------------------------
        // Global Variables
        //--------------------------------------

        // This allows the rest of your scripts to call the static functions
        public static OmgGoogleAnalyticsService Instance;

        // This lets you know if your Google Analytics game object has been found
        private bool _isInit = false;

        /// <summary>
        /// Tracker component taken from the object tagged "GA" in Awake; stays null when that
        /// object or component is missing, and then _isInit stays false.
        /// </summary>
        private GoogleAnalyticsV4 _GoogleAnalytics;

        /// <summary>
        /// When true, the gated logging methods return silently without logging or warning. It is
        /// public, so it can be set from outside or in the Inspector.
        /// </summary>
        public bool _isCheat = false;

        /// <summary>
        /// Last two screens sent through LogScreen or LogPrevScreen. They change only inside the
        /// queued actions, so they follow the order in which those actions run, not the order of
        /// the calls.
        /// </summary>
        private string _prevScreen;
        private string _currentScreen;

        /// <summary>
        /// In-memory timers keyed by the exact timing name. Entries are created by
        /// StartTimingInterval and are never removed, so a name reuses its Stopwatch on the next
        /// start.
        /// </summary>
        private Dictionary<string, Stopwatch> _timingDict = new Dictionary<string, Stopwatch>();

        /// <summary>
        /// Used as the event category by the after-purchase spending logs below.
        /// </summary>
        public const string GemSpentAfterIAP = "GemSpentAfterIAP";
        public const string CashSpentAfterIAP = "CashSpentAfterIAP";

        private void Awake()
        {
            // A UnityEngine.Object converts to false when it is null or destroyed, so a second
            // copy of this service finds the first one alive and removes itself.
            if (Instance)
            {
                // Destroys only this component, not its game object, so other components on a
                // duplicate object keep working.
                Destroy(this);
            }
            else
            {
                // Instance is set before the tracker lookup, so callers still reach this component
                // when the lookup fails. Their logging calls then only warn, because _isInit stays
                // false.
                Instance = this;
                // Keeps the service and its timers and screen history alive across scene changes.
                DontDestroyOnLoad(gameObject);
                _isInit = false;
                GameObject gaObject = GameObject.FindGameObjectWithTag("GA");
                if (gaObject == null)
                {
                    UnityEngine.Debug.LogError("Cannot find GA object");
                    return;
                }
                else
                {
                    _GoogleAnalytics = gaObject.GetComponent<GoogleAnalyticsV4>();
                }

                if (_GoogleAnalytics == null)
                {
                    UnityEngine.Debug.LogError("_GoogleAnalytics is null");
                    return;
                }
                _isInit = true;
            }
        }

        /// <summary>
        /// An empty or null id falls back to the advertiser id held by StatisticsCollector, so
        /// calling with no argument uses that id. This method does not check _isInit.
        /// </summary>
        public void SetUserID(string gaID = "")
        {
            if (String.IsNullOrEmpty(gaID))
            {
                gaID = StatisticsCollector.Instance.GoogleAdvertiserID;
            }
            _GoogleAnalytics.SetUserIDOverride(gaID);
        }

        public void LogPrevScreen()
        {
            if (!_isInit)
            {
                UnityEngine.Debug.LogWarning("WARNING: Analytics not inited");
                return;
            }

            if (_isCheat)
            {
                return;
            }
            // The null check and the swap run inside the queued action, so they see the screen
            // state at the time it runs.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                // _prevScreen is null until at least two screens have been recorded. The first
                // LogScreen moves the initial null current screen into _prevScreen.
                if (_prevScreen != null)
                {
                    // Swaps the two screens after sending the old one. With previous "Map" and
                    // current "Settings", "Map" is sent, then previous becomes "Settings" and
                    // current "Map", so a second call goes back to "Settings".
                    string _logScreen = _prevScreen;
                    _GoogleAnalytics.LogScreen(_logScreen);
                    _prevScreen = _currentScreen;
                    _currentScreen = _logScreen;
                }
            });
        }

        public void LogScreen(string tag)
        {
            if (!_isInit)
            {
                UnityEngine.Debug.LogWarning("WARNING: Analytics not inited");
                return;
            }
            if (_isCheat)
            {
                return;
            }
            // The tracker call and the history update run together in the queued action, so screen
            // history stays in step with what was sent.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                _GoogleAnalytics.LogScreen(tag);
                _prevScreen = _currentScreen;
                _currentScreen = tag;
            });
        }

        public void LogTransaction(string _transId, string _sku, string _name, double _revenue,
            string _category)
        {
            if (!_isInit)
            {
                UnityEngine.Debug.LogWarning("WARNING: Analytics not inited");
                return;
            }

            if (_isCheat)
            {
                return;
            }

            // The transaction id argument is treated as a JSON receipt. Only its "orderId" value
            // is reported; for example {"orderId":"A1"} reports "A1".
            Hashtable hashtable = MiniJsonExtensions.hashtableFromJson(_transId);
            if (hashtable != null && hashtable.ContainsKey("orderId"))
            {
                _transId = hashtable["orderId"].ToString();
            }
            else
            {
                // Any input the parser returns null for, or that has no "orderId" key, is reported
                // under the id "error".
                _transId = "error";
            }

            // Copies the arguments into locals for the queued action to capture.
            var trsId = _transId;
            var sku = _sku; ;
            var name = _name;
            var revenue = _revenue;
            var category = _category;
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                // Sends the item line with a quantity of 1 first, then the transaction under the
                // same id.
                _GoogleAnalytics.LogItem(trsId,
                                         name,
                                         sku,
                                         category,
                                         revenue,
                                         1);
                // The transaction carries the revenue, two zero amounts and the currency code USD,
                // whatever currency the store used.
                _GoogleAnalytics.LogTransaction(trsId, sku, revenue, 0.00, 0.00, "USD");
            });
        }

        /// <summary>
        /// The shared gate for the helper methods: uninitialised calls warn, cheat mode drops the
        /// event, and everything else is queued for the tracker. The value defaults to 0 when
        /// omitted.
        /// </summary>
        public void LogEvent(string eventCategory, string eventAction, string eventLabel, long value = 0)
        {
            if (!_isInit)
            {
                UnityEngine.Debug.LogWarning("WARNING: Analytics not inited");
                return;
            }

            if (_isCheat)
            {
                return;
            }
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                _GoogleAnalytics.LogEvent(eventCategory, eventAction, eventLabel, value);
            });
        }

        #region Economy
        /// <summary>
        /// Label is "Level " plus the level, and the amount becomes the event value; for example
        /// level 5 and amount 200 give label "Level 5" and value 200.
        /// </summary>
        public void LogEconomyEvent(string eventAction, int level, int amt)
        {
            LogEvent("Economy", eventAction, string.Format("Level {0}", level), amt);
        }

        public void LogEconomyCoinInEvent(string eventAction, int level, int amt)
        {
            LogEvent("Economy_Coin_In", eventAction, string.Format("Level {0}", level), amt);
        }

        public void LogEconomyGemInEvent(string eventAction, int level, int amt)
        {
            LogEvent("Economy_Gem_In", eventAction, string.Format("Level {0}", level), amt);
        }

        /// <summary>
        /// Reports the after-purchase spend counter first, then the coin-out event, so a spend can
        /// produce two events.
        /// </summary>
        public void LogEconomyCoinOutEvent(string eventAction, int level, int amt)
        {
            LogCoinSpentAfterIAP(eventAction);
            LogEvent("Economy_Coin_Out", eventAction, string.Format("Level {0}", level), amt);
        }

        /// <summary>
        /// Same order as the coin variant, using the gem counter.
        /// </summary>
        public void LogEconomyGemOutEvent(string eventAction, int level, int amt)
        {
            LogGemSpentAfterIAP(eventAction);
            LogEvent("Economy_Gem_Out", eventAction, string.Format("Level {0}", level), amt);
        }

        public void LogGameActionEvent(string eventAction, int level)
        {
            LogEvent("GameAction", eventAction, string.Format("Level {0}", level), 1);
        }

        public void LogGameActionEvent(string eventAction, string userId)
        {
            LogEvent("GameAction", eventAction, string.Format("UserId {0}", userId), 1);
        }

        /// <summary>
        /// The error code is joined to the action with an underscore, and the label is the current
        /// UTC hour, 0 to 23. For example "Login" with "E5" at 14:30 UTC gives action "Login_E5"
        /// and label "UTC_14".
        /// </summary>
        public void LogSocialWithErrorCode(string eventAction, string errorCode)
        {
            LogEvent("Social", eventAction + "_" + errorCode, "UTC_" + DateTime.UtcNow.Hour, 1);
        }

        public void LogSocialWithLevelEvent(string eventAction, int level)
        {
            LogEvent("Social", eventAction, string.Format("Level {0}", level), 1);
        }

        public void LogRealtimeWithEvent(string eventAction, string label)
        {
            LogEvent("Realtime", eventAction, label, 1);
        }

        public void LogChallengeErrorEvent(string eventAction, int errorCode)
        {
            LogEvent("Challenge", eventAction, string.Format("ErrorCode {0}", errorCode), 1);
        }

        public void LogChallengeEvent(string eventAction, string name)
        {
            LogEvent("Challenge", eventAction, name, 1);
        }

        /// <summary>
        /// The bundle level goes into the action text and the user level becomes the label. Bundle
        /// 3 at user level 12 gives action "ShowBundleDownloadPopup 3" and label "12".
        /// </summary>
        public void LogBundleDownloadWithUserLevel(int bundleLevel, int userLevel)
        {
            LogEvent("Bundle", string.Format("ShowBundleDownloadPopup {0}", bundleLevel), userLevel.ToString(), 1);
        }

        /// <summary>
        /// Joins the action and deal id with an underscore. ("ShowDeal", 7, 12) gives action
        /// "ShowDeal_7" and label "Level 12".
        /// </summary>
        public void LogSpecialDealWithLevel(string eventAction, int dealId, int level)
        {
            LogEvent("SpecialDeal", string.Format("{0}_{1}", eventAction, dealId), string.Format("Level {0}", level), 1);
        }

        #endregion

        #region Cache & Log Caced AI data
        /// <summary>
        /// Adds to a running total kept in UserConfigService instead of sending one event per sale.
        /// LogAIBuyEconomyEvent later sends that total and clears it.
        /// </summary>
        public void CacheAIBuyRevenue(int amt)
        {
            int rev = UserConfigService.Instance.GetInt(UserConfigKey.AISalesRevenue);
            rev += amt;
            UserConfigService.Instance.SetInt(UserConfigKey.AISalesRevenue, rev);
        }

        /// <summary>
        /// Same running total pattern as CacheAIBuyRevenue, under the tips key.
        /// </summary>
        public void CacheAIBuyTipsRevenue(int amt)
        {
            int rev = UserConfigService.Instance.GetInt(UserConfigKey.AIBuyTipsRevenue);
            rev += amt;
            UserConfigService.Instance.SetInt(UserConfigKey.AIBuyTipsRevenue, rev);
        }

        public void LogAIBuyEconomyEvent(int level)
        {
            // In cheat mode it returns before the reset, so the cached total keeps growing until a
            // non-cheat call sends it.
            if (_isCheat)
            {
                return;
            }

            // Sends the whole cached total as one event value, then sets it back to 0. Totals of
            // 150 and 250 cached before this call are sent as 400.
            int amt = UserConfigService.Instance.GetInt(UserConfigKey.AISalesRevenue);
            LogEvent("Economy_Coin_In", "AIBuy", string.Format("Level {0}", level), amt);
            UserConfigService.Instance.SetInt(UserConfigKey.AISalesRevenue, 0);
        }

        public void LogAIBuyTipsEconomyEvent(int level)
        {
            if (_isCheat)
            {
                return;
            }

            // Sends and clears the tips total, as the sales variant above does.
            int amt = UserConfigService.Instance.GetInt(UserConfigKey.AIBuyTipsRevenue);
            LogEvent("Economy_Coin_In", "AIBuyTips", string.Format("Level {0}", level), amt);
            UserConfigService.Instance.SetInt(UserConfigKey.AIBuyTipsRevenue, 0);
        }

        #endregion

        #region Timing

        /// <summary>
        /// In memory, the gameTime argument is ignored and a Stopwatch measures real time.
        /// Otherwise gameTime itself is stored as the start mark.
        /// </summary>
        public void StartTimingInterval(string timingName, double gameTime, bool inMemory)
        {
            if (inMemory)
            {
                if (!_timingDict.ContainsKey(timingName))
                {
                    _timingDict.Add(timingName, new Stopwatch());
                }
                // Reset before Start makes a repeated start begin again from zero instead of
                // adding to the old run.
                _timingDict[timingName].Reset();
                _timingDict[timingName].Start();
            }
            else
            {
                // Strips every non-word character to form the storage key, so "Main UI!" becomes
                // "MainUI". Names that differ only in such characters, like "a-b" and "ab", share
                // the same stored marks.
                var key = Regex.Replace(timingName, @"[^\w]", string.Empty);
                // Stored as text with the current culture's number format, which LogTimingInterval
                // parses back with double.TryParse. Save writes it out at once.
                Preferences.Instance.SetString(string.Format("Timing_{0}_Start", key), gameTime.ToString());
                Preferences.Instance.Save();
            }
        }

        public void FinishTimingInterval(string timingName, double gameTime, bool inMemory)
        {
            if (inMemory)
            {
                // A finish without a matching in-memory start only warns.
                if (!_timingDict.ContainsKey(timingName))
                {
                    UnityEngine.Debug.LogWarning("WARNING: Timer object not found: " + timingName);
                    return;
                }

                // Stopping freezes the elapsed time that LogTimingInterval will report.
                _timingDict[timingName].Stop();
            }
            else
            {
                var key = Regex.Replace(timingName, @"[^\w]", string.Empty);
                // The finish mark is written under the same sanitised key as its start mark, with
                // "_Finish" in place of "_Start".
                Preferences.Instance.SetString(string.Format("Timing_{0}_Finish", key), gameTime.ToString());
                Preferences.Instance.Save();
            }
        }

        public void LogTimingInterval(string _timingCategory, string _timingName, string _timingLabel, bool _inMemory)
        {
            if (!_isInit)
            {
                UnityEngine.Debug.LogWarning("WARNING: Analytics not inited");
                return;
            }

            if (_isCheat)
            {
                return;
            }

            var timingCategory = _timingCategory;
            var timingName = _timingName;
            var timingLabel = _timingLabel;
            var inMemory = _inMemory;
            // The duration is computed inside the queued action, so an in-memory timer that is
            // still running reports its elapsed time when the action runs.
            UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
            {
                double startTime = 0;
                double finishTime = 0;
                bool isStart = false;
                bool isFinish = false;

                if (inMemory)
                {
                    // A name with no timer is skipped without any warning.
                    if (_timingDict.ContainsKey(timingName))
                    {
                        // Integer division turns milliseconds into whole seconds, with a floor of
                        // 1. 2500 ms gives 2 and 400 ms gives 1, so this path reports seconds,
                        // unlike the stored-mark path.
                        _GoogleAnalytics.LogTiming(timingCategory,
                                                   Convert.ToInt64(
                                                       Mathf.Max(1, (int)(_timingDict[timingName].ElapsedMilliseconds / 1000))),
                                                   timingName,
                                                   timingLabel);
                    }
                }
                else
                {
                    // Rebuilds the same keys the start and finish methods wrote, so the name must
                    // be given in the same form to find them.
                    var key = Regex.Replace(timingName, @"[^\w]", string.Empty);
                    string startKey = string.Format("Timing_{0}_Start", key);
                    string finishKey = string.Format("Timing_{0}_Finish", key);
                    isStart = double.TryParse(Preferences.Instance.GetString(startKey), out startTime);
                    isFinish = double.TryParse(Preferences.Instance.GetString(finishKey), out finishTime);
                    // Both marks must parse. The stored marks are not cleared after logging, so a
                    // later call with no new marks logs the same duration again.
                    if (isStart && isFinish)
                    {
                        // The unit is whatever the caller passed as gameTime. Start 10.0 and
                        // finish 25.5 give 15.5, which Convert.ToInt64 rounds to the even
                        // neighbour 16.
                        double duration = finishTime - startTime;
                        // A zero or negative difference, for example a finish stored before a
                        // newer start, is not sent.
                        if (duration > 0)
                        {
                            _GoogleAnalytics.LogTiming(timingCategory, Convert.ToInt64(duration), timingName, timingLabel);
                            UnityEngine.Debug.LogWarning(String.Format("LogTiming: Category[{0}], Duration[{1}], Name[{2}], Label[{3}]", timingCategory, Convert.ToInt64(duration), timingName, timingLabel));
                        } 
                        else
                        {
                            UnityEngine.Debug.LogWarning("ERROR cannot log timing: duration is 0");
                        }
                    }
                    else
                    {
                        UnityEngine.Debug.LogWarning("ERROR cannot log timing: " + isStart + " " + isFinish);
                    }
                }
            });
        }

        /// <summary>
        /// Starts the in-memory "Main_UI" timer. StopLoadTimer and then LogLoadTiming must follow
        /// in that order for the reported time to cover the load.
        /// </summary>
        public void StartLoadTimer()
        {
            StartTimingInterval("Main_UI", 0, true);
        }

        public void StopLoadTimer()
        {
            FinishTimingInterval("Main_UI", 0, true);
        }

        public void LogLoadTiming(bool isFirstLaunch)
        {
            // Sent under category "Loading", labelled "First Load" or "Return Load", with whole
            // seconds as the value.
            LogTimingInterval("Loading", "Main_UI", isFirstLaunch == false ? "Return Load" : "First Load", true);
        }

        #endregion

        #region Quest Added & Completion

        /// <summary>
        /// Sends the retention event, the unlock event labelled with the player's current level,
        /// and a TenjinService event carrying the quest id.
        /// </summary>
        public void OnQuestAdded(OmgQuest quest)
        {
            LogRetentionModel("Unlocked_Quest");
            LogEvent("Quest_Unlock", quest.Title.ToString(), string.Format("Level {0}", GameController.Instance.UserDataService.UserData.UserLevel), 1);
            // A quest that is a duration, time-limited or event quest counts as time-limited;
            // every other quest goes to the story event.
            if (quest.QuestInfo.IsDurationQuest || quest.QuestInfo.IsTimeLimitQuest || quest.QuestInfo.IsQuestEvent)
            {
                TenjinService.SendEvent("Quest_Unlock_TimeLimited", quest.QuestId);
            }
            else
            {
                TenjinService.SendEvent("Quest_Unlock_Story", quest.QuestId);
            }
        }

        /// <summary>
        /// Completion uses the same time-limited rule as OnQuestAdded, and also picks the matching
        /// retention action.
        /// </summary>
        public void OnQuestCompleted(OmgQuest quest)
        {
            LogEvent("Quest_Complete", quest.Title.ToString(), string.Format("Level {0}", GameController.Instance.UserDataService.UserData.UserLevel), 1);
            if (quest.QuestInfo.IsDurationQuest || quest.QuestInfo.IsTimeLimitQuest || quest.QuestInfo.IsQuestEvent)
            {
                TenjinService.SendEvent("Quest_Complete_TimeLimited", quest.QuestId);
                LogRetentionModel("Completed_Timed_Quest");
            }
            else
            {
                TenjinService.SendEvent("Quest_Complete_Story", quest.QuestId);
                LogRetentionModel("Completed_Quest");
            }
        }

        #endregion

        #region Retention & Event Logging

        public void LogRetentionModel(string action)
        {
            // The label is the days-played value read as a string from UserConfigService, so
            // retention actions can be grouped by days played.
            LogEvent("RetentionModel", action, UserConfigService.Instance.GetString(UserConfigKey.DaysPlayed), 1);
        }

        public void LogEventLevel(string action, string label)
        {
            // The player's level is built into the category, so level 12 sends category "Event_12"
            // and each level gets its own category.
            LogEvent("Event_" + GameController.Instance.UserDataService.UserData.UserLevel, action, label, 1);
        }

        /// <summary>
        /// A stored count tracks how many further gem spends to report. Only a count of exactly
        /// zero stops it; any other count is logged as the label and then lowered by one. A count
        /// of 3 logs labels "3", "2" and "1" on the next three spends, then stops.
        /// </summary>
        public void LogGemSpentAfterIAP(string action)
        {
            int gemSpentAfterIAP = UserConfigService.Instance.GetInt(UserConfigKey.GemSpentAfterIAPCount);
            if (gemSpentAfterIAP == 0)
            {
                return;
            }
            LogEvent(GemSpentAfterIAP, action, gemSpentAfterIAP.ToString(), 1);

            gemSpentAfterIAP--;
            UserConfigService.Instance.SetInt(UserConfigKey.GemSpentAfterIAPCount, gemSpentAfterIAP);
        }

        /// <summary>
        /// Same countdown as the gem version, but the label is read back as a string from
        /// UserConfigService instead of being formatted from the integer.
        /// </summary>
        public void LogCoinSpentAfterIAP(string action)
        {
            int cashSpentAfterIAP = UserConfigService.Instance.GetInt(UserConfigKey.CashSpentAfterIAPCount);
            if (cashSpentAfterIAP == 0)
            {
                return;
            }

            LogEvent(CashSpentAfterIAP, action, UserConfigService.Instance.GetString(UserConfigKey.CashSpentAfterIAPCount), 1);
            cashSpentAfterIAP--;
            UserConfigService.Instance.SetInt(UserConfigKey.CashSpentAfterIAPCount, cashSpentAfterIAP);
        }

        #endregion

        /// <summary>
        /// Unlike the other logging calls, this one skips the init and cheat checks and calls the
        /// tracker directly, not through the dispatcher.
        /// </summary>
        public void LogExpection(string exceptionMsg, bool isFatal)
        {
            _GoogleAnalytics.LogException(exceptionMsg, isFatal);
        }

        #region Predefined Entries 

        /// <summary>
        /// Screen names for LogScreen and LogPrevScreen. ReturningSalesReport has the same value as
        /// SalesReport, so reports show both under one screen name.
        /// </summary>
        public class OmgScreen
        {
            public const string Loading = "Loading";
            public const string MainMenu = "MainMenu";
            public const string SalesReport = "SalesReport";
            public const string ReturningSalesReport = "SalesReport";
            public const string ContestWinnerPopup = "ContestWinnerPopup";
            public const string ContestResultPopup = "ContestResultPopup";
            public const string ContestStartedPopup = "ContestStartedPopup";

            public const string Order = "Order";
            public const string Decorate = "Decorate";
            public const string QuestPanel = "QuestPanel";
            public const string TaskPanel = "TaskPanel";
            public const string Dialog = "Dialog";
            public const string ContestMainTab = "ContestMainTab";
            public const string ContestResultTab = "ContestResultTab";
            public const string ContestVoting = "ContestVoting";
            public const string ContestBoutiqueSnapshot = "ContestBoutiqueSnapshot";
            public const string ContestDressupSnapshot = "ContestDressupSnapshot";
            public const string Map = "Map";
            public const string BoutiqueLoading = "BoutiqueLoading";
            public const string GooglePlay = "GooglePlay";
            public const string Settings = "Settings";
            public const string Iap = "Iap";
            public const string LevelUp = "LevelUp";
            public const string QuestComplete = "QuestComplete";
            public const string DressupStaff = "DressupStaff";
            public const string DressupMannequin = "DressupMannequin";
            public const string SocialClubIntro = "SocialClubIntro";
            public const string SocialClubIntroKick = "SocialClubIntroKick";
            public const string SocialClubInfo = "SocialClubInfo";
            public const string SocialSocialProfile = "SocialSocialProfile";
            public const string SocialSocialOtherPlayerProfile = "SocialSocialOtherPlayerProfile";
            public const string SocialContactInfo = "SocialContactInfo";
            public const string SocialSearchClubList = "SocialSearchClubList";
            public const string SocialCreateClub = "SocialCreateClub";
        }

        /// <summary>
        /// Action names for LogEvent and its helpers. Some values are shared: Create_Club and
        /// CreateClub are equal, and so are PurchaseSuccess and DealPurchaseSuccess. QuestUnlocked
        /// and QuestComplete match the category strings the quest hooks use, and Completed_Quest,
        /// Completed_Timed_Quest and Unlocked_Quest match the retention actions they send.
        /// </summary>
        public class OmgEventAction
        {
            public const string Enter_Boutique_Challange = "Enter_Boutique_Challange";
            public const string Enter_Fashion_Challange = "Enter_Fashion_Challange";
            public const string Vote_Challenge = "Vote_Challenge";
            public const string Discard = "Discard";
            public const string Quicksell = "Quicksell";
            public const string Stock = "Stock";
            public const string Design = "Design";
            public const string Order = "Order";
            public const string Buy_Furniture = "Buy_Furniture";
            public const string Place_Furniture = "Place_Furniture";
            public const string Remove_Furniture = "Remove_Furniture";
            public const string Rotate_Furniture = "Rotate_Furniture";
            public const string Change_Furniture_Color = "Change_Furniture_Color";
            public const string Move_Furniture = "Move_Furniture";
            public const string Dressup_Mannequin = "Dressup_Mannequin";
            public const string Dressup_Staff = "Dressup_Staff";
            public const string Enter_Boutique = "Enter_Boutique";
            public const string Enter_Fashion = "Enter_Fashion";
            public const string Vote_Boutique = "Vote_Boutique";
            public const string Vote_Fashion = "Vote_Fashion";
            public const string Decorate_FloorTile = "Decorate_FloorTile";
            public const string Decorate_Wallpaper = "Decorate_Wallpaper";
            public const string Buy_Look = "Buy_Look";
            public const string Buy_Contest_Item = "Buy_Contest_Item";
            public const string Create_Club = "Create_Club";

            public const string Rush = "Rush";
            public const string LevelSpeedupSlots = "LevelSpeedupSlots";
            public const string LevelSpeedupSlotsTry = "LevelSpeedupSlotsTry";
            public const string LevelSellFasterBoost = "LevelSellFasterBoost";
            public const string LevelSellFasterBoostTry = "LevelSellFasterBoostTry";
            public const string LevelTipsBoost = "LevelTipsBoost";
            public const string LevelTipsBoostTry = "LevelTipsBoostTry";

            public const string TimeQuest = "TimeQuest";
            public const string TimeQuestStart = "TimeQuestStart";
            public const string TimeQuestFinish = "TimeQuestFinish";
            public const string TimeQuestOutdated = "TimeQuestOutdated";

            public const string QuestUnlocked = "Quest_Unlock";
            public const string QuestComplete = "Quest_Complete";
            public const string Start = "Start";

            public const string SocialConnectRealtimeFramework = "Social_Connect_RealtimeFramework";
            public const string SocialDisconnectRealtimeFramework = "Social_Disconnect_RealtimeFramework";
            public const string SocialExceptionRealtimeFramework = "Social_Exception_RealtimeFramework";
            public const string SocialSessionNotConnectedRealtimeFramework = "Social_SessionNotConnected_RealtimeFramework";

            public const string SocialError = "Social_Error";
            public const string SocialTimeout = "SocialTimeout";

            public const string UpdateClubname = "Update_Club_name";
            public const string PurchaseSuccess = "PurchaseSuccess";
            public const string UpdateClubDescription = "Update_Club_Description";
            public const string JoinClub = "Join_Club";
            public const string CreateClub = "Create_Club";
            public const string DismissClub = "Dismiss_Club";
            public const string LeaveClub = "Leave_Club";
            public const string SearchClub = "Search_Club";
            public const string KickUser = "Kick_User";
            public const string DelineUser = "Deline_User";
            public const string AcceptUser = "Accept_User";
            public const string ShareDressupOutfit = "Share_Outfit_from_Dressup";
            public const string ShareChallengeOutfit = "Share_Outfit_from_Challenge";
            public const string ViewSharedOutfit = "View_shared_outfit";
            public const string ViewSharedBoutique = "View_shared_boutique";
            public const string Chat = "Chat";
            public const string UpdateName = "Update_Name";
            public const string UpdateDescription = "Update_Description";
            public const string UpdateContactInfo = "Update_Contact_Info";
            public const string ViewOthersProfile = "View_Others_Profile";
            public const string ChangeLeader = "Change_Leader";
            public const string EditTitle = "Edit_Title";
            public const string DeleteMessage = "Delete_Message";

            public const string ChallengeDownloading = "ChallengeDownloading";
            public const string VotingNetworkProblem = "VotingNetworkProblem";
            public const string GetVotingListNetworkProblem = "GetVotingListNetworkProblem";
            public const string SubmitionNetworkProblem = "SubmitionNetworkProblem";
            public const string EnterChallengeNetworkProblem = "EnterChallengeNetworkProblem";
            public const string GetTopTenNetworkProblem = "GetTopTenNetworkProblem";
            public const string CollectRewardNetworkProblem = "CollectRewardNetworkProblem";

            public const string ViewInfoButton = "View_i_button";
            public const string ViewEnterWebViewButton = "View_Enter_webview";
            public const string ViewVoteWebViewButton = "View_Vote_webview";
            public const string ViewVoteRewardWebViewButton = "View_Vote_Reward_webview";
            public const string ViewRequirementWebViewButton = "View_Requirement_webview";

            public const string Completed_Quest = "Completed_Quest";
            public const string Completed_Timed_Quest = "Completed_Timed_Quest";
            public const string Unlocked_Quest = "Unlocked_Quest";
            public const string Entered_Fashion_Challange = "Entered_Fashion_Challange";
            public const string Entered_Boutique_Challange = "Entered_Boutique_Challange";
            public const string Voted_Fashion_Challange = "Voted_Fashion_Challange";
            public const string Voted_Boutique_Challange = "Voted_Boutique_Challange";
            public const string Voted_Makeup_Challange = "Voted_Makeup_Challange";
            public const string Voted_Daily_Challange = "Voted_Daily_Challange";
            public const string Dressuped_Avatar = "Dressuped_Avatar";
            public const string Decorated_Boutique = "Decorated_Boutique";
            public const string Ordered_Fashion = "Ordered_Fashion";
            public const string Stocked_Fashion = "Stocked_Fashion";

            public const string UnlockSlot = "UnlockSlot";
            public const string UnlockMap = "UnlockMap";

            public const string IAP = "IAP";
            public const string VIP_Reach = "VIP_Reach";
            public const string Level_Reach = "Level_Reach";
            public const string VIP_Point = "VIP_Point";
            public const string IAP_Package = "IAP_Package";
            public const string VIP_Levelup = "VIP_Levelup";

            public const string ShowDeal = "ShowDeal";
            public const string ShowDealIcon = "ShowDealIcon";
            public const string ClickDeal = "ClickDeal";
            public const string DealPurchaseSuccess = "PurchaseSuccess";

        }
        #endregion
    }
}
