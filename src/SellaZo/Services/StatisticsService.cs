/*
 * Turns gameplay, loading, social, quest, ad and currency events into string-keyed parameter
 * dictionaries and hands each one to LogEvent, with the user-data service resolved lazily from the
 * MvvmCross container. Many methods pass their dictionary through GetCommonParam, which stamps the
 * player's current level, XP, coins, gems and app version onto it. Entering the game and leveling
 * up first gather lifetime counters from the stat logger via GetEnterGameLevelUpCommonParams.
 * Currency transactions are gated by SendTransactionStat. When enabled, they advance sequence
 * counters and outstanding purchased-currency balances held on the stat logger, so the order of
 * calls shapes what later transaction events report. The nested enums supply the type, subtype and
 * subsubtype strings that transactions log.
 */
using System;
using System.Collections.Generic;
using EvdaFen;
using EvdaFen.IO;
using EvdaFen.Diagnostics;
using SellaZo.Models.DB;
using UnityEngine;
using Cirrious.CrossCore;
using System.Linq;
using UnityEngine.Profiling;

namespace SellaZo.Services
{
    /// <summary>
    /// Extends the collecting base with game-specific logging methods; both constructors forward
    /// their arguments unchanged to the base, so any setup of collectors and loggers happens there.
    /// </summary>
    public class StatisticsService : StatisticsCollectingService
    {
        /// <summary>
        /// Each member's name, via ToString, is the exact subsubtype string a transaction reports,
        /// and LogTransaction turns none into an empty string.
        /// GetTransactionSubSubTypeByFurnitureType also matches furniture type strings against
        /// these names, so renaming a member changes both the logged value and which furniture
        /// strings resolve.
        /// </summary>
        public enum TransactionSubSubType
        {
            rack,
            fitting_room,
            register,
            table,
            chair,
            mannequin,
            mirror,
            deco,
            picture_frame,
            wall_picture,
            wallpaper,
            floor_tile,
            podium,
            display_lip_mascara,
            display_liners,
            display_face,
            display_eyeshadows,
            display_care,
            display_nail,
            display_combo,
            display_neck,
            display_watch_bracelet,
            display_rings,
            display_glasses,
            display_earrings,
            display_ankle,
            display_gloves,
            display_scarves,
            display_shoes,
            display_hosiery,
            display_belt,
            display_bras_panties,
            divider,
            wallstickers,
            vanity,
            display_magazine,
            model_show,
            champagne_stand,
            dresses,
            tops,
            skirts,
            shorts,
            pants,
            coats,
            jumpsuits,
            jewelry,
            swimwear,
            lingerie,
            shoes,
            bags,
            purses,
            boutique,
            fashion,
            eye,
            face_shape,
            skin_colour,
            hair,
            makeup,
            daily,
            pose,
            accessories,
            seasonal,
            quest,
            rug,
            customer,
            none,
            special_deal,
            seasonal_deal
        }

        public enum PlayerActionTargetType
        {
            product,
            furniture,
            wallpaper,
            floor_tile,
            pose,
            you_customization,
            task,
            buy_slot,
            contest_reward_item,
        }

        public enum PlayerAction
        {
            order,
            task,
            rush_order,
            deco,
            skip_task,
            quick_sell,
            unlock_early,
            dressup,
            slot,
            design,
        }

        public enum CurrencyType
        {
            gem,
            coin,
        }

        /// <summary>
        /// Logged as the transaction subtype string, with none becoming an empty string; iap is the
        /// one subtype LogTransaction inspects, for coins_in and gems_in, to count a purchase and
        /// grow the outstanding bought balance.
        /// </summary>
        public enum TransactionSubType
        {
            ai_buy,
            quest,
            level_up,
            clean_furni,
            collect_soldout,
            offline_sales,
            show_entry,
            vote,
            good_prize,
            great_prize,
            poll,
            cheat,
            online_sales,
            iap,
            design,
            furni,
            wallpaper,
            floortile,
            order,
            look_item,
            slot,
            quest_task,
            boutique_unlocked,
            adcolony,
            unlock_product,
            unlock_furni,
            unlock_look,
            rush_slot,
            quick_sell,
            award_item,
            quest_task_skip,
            show,
            table_rack_capacity,
            see_winner_bonus,
            deal,
            assist_shopper,
            none,
        }

        /// <summary>
        /// Picks which in/out column of a transaction receives the amount; only the four coin and
        /// gem members also shift the derived before-balances, while the XP and key members fill
        /// just their own column.
        /// </summary>
        public enum TransactionType
        {
            coins_in,
            coins_out,
            gems_in,
            gems_out,
            xp_in,
            keys_in,
            keys_out
        }

        /// <summary>
        /// Starts false, so LogTransaction returns at once, sending nothing and leaving every
        /// sequence and balance counter untouched, until a caller sets this to true.
        /// </summary>
        private bool _sendTransactionStat = false;
        public bool SendTransactionStat { set { _sendTransactionStat = value; } get { return _sendTransactionStat; } }

        private UserDataService _userDataService;
        /// <summary>
        /// Resolved from the MvvmCross container on first read and cached in the field, so the
        /// service has to be registered before any method that reads user data runs; every later
        /// read returns that same instance.
        /// </summary>
        public UserDataService UserDataService
        {
            get
            {
                if (_userDataService == null)
                {
                    _userDataService = Mvx.Resolve<UserDataService>();
                }

                return _userDataService;
            }
        }

        public StatisticsService(IEnumerable<IStatisticsCollectable> statisticsCollectables, EventLoggingService eventLoggingService = null)
            : base(statisticsCollectables, eventLoggingService)
        {

        }

        /// <summary>
        /// This form takes event loggables and optional default parameters instead of a single
        /// event logging service, and likewise passes them straight to the base.
        /// </summary>
        public StatisticsService(IEnumerable<IStatisticsCollectable> statisticsCollectables, IEnumerable<IEventLoggable> eventLoggables, Dictionary<string, object> defaultParams = null) 
            : base(statisticsCollectables, eventLoggables, defaultParams)
        {

        }

        /// <summary>
        /// Sends the store SKU with the player's level, here converted to a string rather than the
        /// number GetCommonParam writes elsewhere.
        /// </summary>
        public void LogIapEvent(string sku)
        {
            var param = new Dictionary<string, object>();
            param.Add("sku", sku);
            param.Add("user_level", UserDataService.UserData.UserLevel.ToString());            

            LogEvent(Statistics_Event_Type.iap_event, param);
        }

        /// <summary>
        /// Every message is checked case-insensitively for "timeout" and the loop does not stop
        /// early, so one match anywhere marks the whole call as a timeout. A timeout first sends a
        /// separate SocialTimeout action through OmgGoogleAnalyticsService, then the social_error
        /// event carries the function name and the raw message array.
        /// </summary>
        public void LogSocialErrorMsg(string functionName, string[] errorMsg)
        {
            bool isTimeoutError = false;
            // A null array throws here, and a null element throws on ToLower, before any event is
            // sent.
            foreach(var it in errorMsg)
            {
                if (it.ToLower().Contains("timeout"))
                {
                    isTimeoutError = true;
                }
            }

            if (isTimeoutError)
            {
                // The profile stores the level as a string; int.Parse throws FormatException if it
                // is not a plain integer, which also stops the social_error event below.
                OmgGoogleAnalyticsService.Instance.LogGameActionEvent("SocialTimeout", int.Parse(DynamoDBService.MyUserProfile.user_level));
            }

            var param = new Dictionary<string, object>();
            param["functionName"] = functionName;
            param["errorMsg"] = errorMsg;

            LogEvent(Statistics_Event_Type.social_error, param);
        }

        public void LogTransferPlayerPreferences(string transferPoint)
        {
            var param = new Dictionary<string, object>();
            param.Add(Statistics_Param_Key.transfer_point.ToString(), transferPoint);

            LogEvent(Statistics_Event_Type.transfer_player_preferences, param);
        }

        /// <summary>
        /// The loading and bundle-download start events carry an empty dictionary; their finished
        /// counterparts add only the loading_time value the caller passes, in whatever unit the
        /// caller measured it.
        /// </summary>
        public void LogLoadingStart()
        {
            var param = new Dictionary<string, object>();
            LogEvent(Statistics_Event_Type.loading_start, param);
        }

        public void LogLoadingFinished(int loadingTime)
        {
            var param = new Dictionary<string, object>();
            param[Statistics_Param_Key.loading_time.ToString()] = loadingTime;
            LogEvent(Statistics_Event_Type.loading_finished, param);
        }

        public void LogBundleDownloadStart()
        {
            var param = new Dictionary<string, object>();
            LogEvent(Statistics_Event_Type.bundle_dl_start, param);
        }

        public void LogBundleDownloadFinished(int loadingTime)
        {
            var param = new Dictionary<string, object>();
            param[Statistics_Param_Key.loading_time.ToString()] = loadingTime;
            LogEvent(Statistics_Event_Type.bundle_dl_finished, param);
        }

        /// <summary>
        /// Goes through the interface member explicitly, via a cast, with an empty dictionary and
        /// null as its second argument, instead of calling LogEvent.
        /// </summary>
        public void LogApplicationLaunched()
        {
            var param = new Dictionary<string, object>();

            ((IStatisticsCollectable)this).LogApplicationLaunched(param, null);
        }

        public void LogUpgradedUserEnterGame()
        {
            var param = new Dictionary<string, object>();

            LogEvent(Statistics_Event_Type.upgraded_user_enter_game, param);
        }

        /// <summary>
        /// The lifetime counters go in first and GetCommonParam adds current stats to the same
        /// dictionary; any exception while gathering them is written to the Unity console and the
        /// event is dropped instead of reaching the caller.
        /// </summary>
        public void LogEnterGame()
        {
            try
            {
                var param = GetEnterGameLevelUpCommonParams();
                param = GetCommonParam(param);

                LogEvent(Statistics_Event_Type.enter_game, param);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Combines current stats with the bundle download level held by GameController and the
        /// country code stored in preferences.
        /// </summary>
        public void LogBundleDownloadLevel()
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.bundle_download_level.ToString()] = GameController.Instance.BundleDownloadLevel;
            param[Statistics_Param_Key.country_code.ToString()] = Preferences.Instance.GetString(UserConfigKey.CountryCode);
            LogEvent(Statistics_Event_Type.user_bundle_download_level, param);
        }

        /// <summary>
        /// Built exactly like LogEnterGame but reported through the interface's LogLevelUp, with
        /// the current level passed as its own argument; failures are logged to the console and
        /// swallowed.
        /// </summary>
        public void LogLevelUp()
        {
            try
            {
                var param = GetEnterGameLevelUpCommonParams();
                param = GetCommonParam(param);

                ((IStatisticsCollectable)this).LogLevelUp(UserDataService.UserData.UserLevel, param);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        public void LogEnterShow(int timeSinceView, int showTimeLeft, int originalSubmissionPeriod)
        {
            var param = new Dictionary<string, object>();
            // Event-specific keys are written after the common ones here, so if a name ever
            // collides the event's own value wins.
            param = GetCommonParam(param);
            param[Statistics_Param_Key.time_since_view.ToString()] = timeSinceView;
            param[Statistics_Param_Key.show_time_left.ToString()] = showTimeLeft;
            param[Statistics_Param_Key.original_submission_period.ToString()] = originalSubmissionPeriod;

            LogEvent(Statistics_Event_Type.enter_show, param);
        }

        /// <summary>
        /// The quest events share one shape: current stats plus the quest id, differing only in the
        /// event type they send.
        /// </summary>
        public void LogNewQuestOpened(int questId)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.quest_id.ToString()] = questId;

            LogEvent(Statistics_Event_Type.new_quest_opened, param);
        }

        public void LogNewQuestAvailable(int questId)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.quest_id.ToString()] = questId;

            LogEvent(Statistics_Event_Type.new_quest_available, param);
        }

        public void LogQuestCompleted(int questId)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.quest_id.ToString()] = questId;

            LogEvent(Statistics_Event_Type.quest_completed, param);
        }

        public void LogTaskCompleted(int questId, string taskDescription)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.quest_id.ToString()] = questId;
            param[Statistics_Param_Key.task_description.ToString()] = taskDescription;

            LogEvent(Statistics_Event_Type.task_completed, param);
        }

        /// <summary>
        /// Progress goes out as two raw counts, for example 3 done of 5 needed, with no ratio
        /// computed here.
        /// </summary>
        public void LogTaskProgress(int questId, string taskDescription, int currentN, int needN)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.quest_id.ToString()] = questId;
            param[Statistics_Param_Key.task_description.ToString()] = taskDescription;
            param[Statistics_Param_Key.current_n_value.ToString()] = currentN;
            param[Statistics_Param_Key.need_n_value.ToString()] = needN;

            LogEvent(Statistics_Event_Type.task_progress, param);
        }

        /// <summary>
        /// The ad popup, tap and completion methods write the same type, coin and gem keys and
        /// differ only in the event type they send.
        /// </summary>
        public void LogAdRequestPopup(string type, int coinsAmount, int gemsAmount)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.type.ToString()] = type;
            param[Statistics_Param_Key.coin.ToString()] = coinsAmount;
            param[Statistics_Param_Key.gem.ToString()] = gemsAmount;

            LogEvent(Statistics_Event_Type.ad_request_popup, param);
        }

        public void LogAdButtonTap(string type, int coinsAmount, int gemsAmount)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.type.ToString()] = type;
            param[Statistics_Param_Key.coin.ToString()] = coinsAmount;
            param[Statistics_Param_Key.gem.ToString()] = gemsAmount;

            LogEvent(Statistics_Event_Type.ad_button_tap, param);
        }

        /// <summary>
        /// Reads the user and Facebook ids straight from DynamoDBService.MyUserProfile and adds no
        /// common stats.
        /// </summary>
        public void LogFacebookIssue()
        {
            var param = new Dictionary<string, object>();
            param.Add(Statistics_Param_Key.user_id.ToString(), DynamoDBService.MyUserProfile.user_id);
            param.Add(Statistics_Param_Key.facebook_id.ToString(), DynamoDBService.MyUserProfile.facebook_id);

            LogEvent(Statistics_Event_Type.facebook_issue, param);
        }

        /// <summary>
        /// Deal popup and deal tap events carry the deal name on top of the current stats.
        /// </summary>
        public void LogSpecialDealPopup(string name)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.name.ToString()] = name;

            LogEvent(Statistics_Event_Type.deal_popup, param);
        }

        public void LogSpecialDealClickBuy(string name)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.name.ToString()] = name;

            LogEvent(Statistics_Event_Type.deal_button_tap, param);
        }

        public void LogAdCompleted(string type, int coinsAmount, int gemsAmount)
        {
            var param = new Dictionary<string, object>();
            param = GetCommonParam(param);
            param[Statistics_Param_Key.type.ToString()] = type;
            param[Statistics_Param_Key.coin.ToString()] = coinsAmount;
            param[Statistics_Param_Key.gem.ToString()] = gemsAmount;

            LogEvent(Statistics_Event_Type.ad_completed, param);
        }

        public void LogClubMemberStatus(string clubId, string currentMember, string memberLimit, bool isLeaveClub = false)
        {
            // A non-numeric count throws FormatException here, before anything is sent; the club
            // id and limit are parsed later, so a bad value there throws after the club_status
            // event has already gone out.
            var member = int.Parse(currentMember);

            // On leave the reported member count is one lower than the value passed, so "10"
            // becomes 9; in either case a club_status event naming the join or leave is sent
            // before the member status event.
            if (isLeaveClub)
            {
                member--;
                LogClubStatus(Statistics_Event.leave_club);
            }
            else
            {
                LogClubStatus(Statistics_Event.join_club);
            }

            var param = new Dictionary<string, object>();
            param["club_id"] = long.Parse(clubId);
            param["current_member"] = member;
            param["member_limit"] = long.Parse(memberLimit);
            LogEvent(Statistics_Event_Type.club_member_status, param);
        }

        public void LogClubStatus(string status)
        {
            var param = new Dictionary<string, object>();
            param["status"] = status;
            LogEvent(Statistics_Event_Type.club_status, param);
        }

        /// <summary>
        /// Enum.IsDefined with a string is an exact, case-sensitive name match, so "rack" gives
        /// rack while "Rack" or any unknown name gives none, and a null argument throws
        /// ArgumentNullException. Parsing only after that check keeps Enum.Parse from throwing on
        /// unknown names.
        /// </summary>
        public TransactionSubSubType GetTransactionSubSubTypeByFurnitureType(string furnitureType)
        {
            if (Enum.IsDefined(typeof(TransactionSubSubType), furnitureType))
            {
                TransactionSubSubType result = (TransactionSubSubType)Enum.Parse(typeof(TransactionSubSubType), furnitureType);
                return result;
            }
            else
            {
                return TransactionSubSubType.none;
            }
        }

        /// <summary>
        /// Maps the category's display name through exact, case-sensitive cases, and any unlisted
        /// name leaves the default none. Several names share a result: "Old Makeup" and "Makeup"
        /// both give makeup, and "Earrings", "Glasses", "Hat", "Necklace", "Ring" and "Hand
        /// Accessory" all give accessories, while "Jewelry" keeps its own member. If the lookup
        /// returns null, reading DisplayName throws.
        /// </summary>
        public TransactionSubSubType GetTransactionSubSubTypeByCategory(int categoryId)
        {
            var category = UserDataService.GetCategory(categoryId);
            var result = TransactionSubSubType.none;

            switch (category.DisplayName)
            {
                case "Dresses":
                    result = TransactionSubSubType.dresses;
                    break;
                case "Tops":
                    result = TransactionSubSubType.tops;
                    break;
                case "Skirts":
                    result = TransactionSubSubType.skirts;
                    break;
                case "Shorts":
                    result = TransactionSubSubType.shorts;
                    break;
                case "Shoes":
                    result = TransactionSubSubType.shoes;
                    break;
                case "Bags":
                    result = TransactionSubSubType.bags;
                    break;
                case "Coats":
                    result = TransactionSubSubType.coats;
                    break;
                case "Pants":
                    result = TransactionSubSubType.pants;
                    break;
                case "Purses":
                    result = TransactionSubSubType.purses;
                    break;
                case "Jewelry":
                    result = TransactionSubSubType.jewelry;
                    break;
                case "Swimwear":
                    result = TransactionSubSubType.swimwear;
                    break;
                case "Lingerie":
                    result = TransactionSubSubType.lingerie;
                    break;
                case "Jumpsuits":
                    result = TransactionSubSubType.jumpsuits;
                    break;
                case "Old Makeup":
                    result = TransactionSubSubType.makeup;
                    break;
                case "Lens Color":
                    result = TransactionSubSubType.eye;
                    break;
                case "Face Shape":
                    result = TransactionSubSubType.face_shape;
                    break;
                case "Skin Tone":
                    result = TransactionSubSubType.skin_colour;
                    break;
                case "Hairstyle":
                    result = TransactionSubSubType.hair;
                    break;
                case "Makeup":
                    result = TransactionSubSubType.makeup;
                    break;
                case "Pose":
                    result = TransactionSubSubType.pose;
                    break;
                case "Accessories":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Earrings":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Glasses":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Hand Accessory":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Hat":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Necklace":
                    result = TransactionSubSubType.accessories;
                    break;
                case "Ring":
                    result = TransactionSubSubType.accessories;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Uses the string overload with the Statistics_Event name; the join-club level comes from
        /// general config as text, and int.Parse throws if it is not numeric.
        /// </summary>
        public void LogSocialFeatureEnable()
        {
            var param = new Dictionary<string, object>();
            var eventType = Statistics_Event.social_feature_enable.ToString();
            param["user_level"] = UserDataService.UserData.UserLevel;
            param["join_club_level"] = int.Parse(UserDataService.GetGeneralConfigValue(GeneralConfigType.SocialJoinClubLevel));            
            param["feature_enable"] = GameController.Instance.IsSocialFeatureEnabled;
            LogEvent(eventType, param);
        }

        public void LogNewDayFirstSession()
        {
            var param = new Dictionary<string, object>();
            // Yesterday is taken from the unbiased clock, converted to UTC and formatted as
            // month_day_year without leading zeros; the preference lookup only finds a value
            // stored under exactly this key text.
            string yesterday = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddDays(-1).ToString("M_d_yyyy");
            string key = "user_sell_earn_" + yesterday;
            int lastDaySales = Preferences.Instance.GetInt(key);
            param["last_day_played_sales_total"] = lastDaySales;
            // The record flag is just whether yesterday's total is above zero, so 0 reports false
            // and any positive total reports true.
            param["last_day_played_was_record"] = lastDaySales > 0;
            LogEvent(Statistics_Event_Type.new_day_first_session, param);
        }

        /// <summary>
        /// Forwards the caller's dictionary unchanged, without common stats.
        /// </summary>
        public void LogUpdateGameTime(Dictionary<string, object> dict)
        {
            LogEvent(Statistics_Event_Type.update_game_time, dict);
        }

        /// <summary>
        /// Every value is turned into a string with ToString, so dates follow the device's current
        /// culture format; device_time is local DateTime.Now while unbiased_time comes from
        /// UnbiasedTime.
        /// </summary>
        public void LogOfflineTime()
        {
            var param = new Dictionary<string, object>();            
            param["previous_game_time"] = GameTime.PreviousGameTime.ToString();
            param["elapsed_offline_game_time"] = GameTime.ElapsedOfflineGameTime.ToString();
            param["start_time"] = GameTime.StartTime.ToString();
            param["gametime_time"] = GameTime.Time.ToString();
            param["unbiased_time"] = UnbiasedTime.Instance.Now(false).ToString();
            param["device_time"] = DateTime.Now.ToString();
            param["current_time"] = GameTime.CurrentGameTime.ToString();
            LogEvent(Statistics_Event_Type.offline_time, param);
        }

        public void LogAddQuestAlreadyExist(int questId)
        {
            var param = new Dictionary<string, object>();            
            param[Statistics_Param_Key.quest_id.ToString()] = questId;

            LogEvent(Statistics_Event_Type.add_quest_already_exist, param);
        }

        /// <summary>
        /// The current balances are logged as the after values and the before values are derived
        /// from them, so this has to be called after the balance change is applied; asset id and
        /// quantity default to 0 and the name and location to empty strings.
        /// </summary>
        public void LogTransaction( TransactionType type, TransactionSubType subType, 
                                    TransactionSubSubType subSubType, int amount, int assetId = 0, 
                                    string assetName = "", int qty = 0, string location = "")
        {            
            if (!SendTransactionStat)
            {
                return;
            }
            var param = new Dictionary<string, object>();

            // The enum member names themselves become the logged strings, and a none subtype or
            // subsubtype is sent as an empty string so the key is always present.
            param[Statistics_Param_Key.type.ToString()] = type.ToString();

            if (subType != TransactionSubType.none)
            {
                param[Statistics_Param_Key.subtype.ToString()] = subType.ToString();
            }
            else
            {
                param[Statistics_Param_Key.subtype.ToString()] = string.Empty;
            }

            if (subSubType != TransactionSubSubType.none)
            {
                param[Statistics_Param_Key.subsubtype.ToString()] = subSubType.ToString();
            }
            else
            {
                param[Statistics_Param_Key.subsubtype.ToString()] = string.Empty;
            }

            param[Statistics_Param_Key.asset_id.ToString()] = assetId;
            param[Statistics_Param_Key.asset_name.ToString()] = assetName;
            param[Statistics_Param_Key.qty.ToString()] = qty;
            param[Statistics_Param_Key.location.ToString()] = location;
            // Post-increment: the event carries the current sequence value and the stored counter
            // moves one past it, so 7 is logged and 8 is kept for the next transaction.
            param[Statistics_Param_Key.sequence.ToString()] = UserDataService.UserStatLogger.TransactionSequence++;

            var coinsOut = 0;
            var coinsIn = 0;
            var gemsIn = 0;
            var gemsOut = 0;
            var xpIn = 0;
            var keysIn = 0;
            var keysOut = 0;

            // Before-values start from the current balance and are undone by the amount below: a
            // coins_in of 100 with 500 now held reports 400 before, and a coins_out of 100 with
            // 500 left reports 600 before.
            var coinsBefore = UserDataService.UserData.UserCoin;
            var gemsBefore = UserDataService.UserData.UserGem;
            var coinsAfter = UserDataService.UserData.UserCoin;
            var gemsAfter = UserDataService.UserData.UserGem;

            switch (type)
            {
                case TransactionType.coins_in:
                    coinsIn = amount;
                    coinsBefore -= amount;

                    // A coin purchase starts a new run: the purchase sequence goes up, the action
                    // count resets to zero and the bought amount is added to the outstanding
                    // bought balance.
                    if (subType == TransactionSubType.iap)
                    {
                        UserDataService.UserStatLogger.CoinPurchaseSequence++;
                        UserDataService.UserStatLogger.CoinActionSequence = 0;
                        UserDataService.UserStatLogger.CoinIapBalance += amount;
                    }
                    break;
                case TransactionType.coins_out:
                    coinsOut = amount;
                    coinsBefore += amount;

                    // Spending only counts against bought coins while that balance is positive;
                    // each such spend subtracts its full amount and bumps the action count, and
                    // once the balance is zero or less later spends leave both alone.
                    if (UserDataService.UserStatLogger.CoinIapBalance > 0)
                    {
                        UserDataService.UserStatLogger.CoinIapBalance -= amount;
                        UserDataService.UserStatLogger.CoinActionSequence++;
                    }
                    break;
                case TransactionType.gems_in:
                    gemsIn = amount;
                    gemsBefore -= amount;

                    // Gem purchases and spends follow the same rules as coins, using the separate
                    // gem counters.
                    if (subType == TransactionSubType.iap)
                    {                        
                        UserDataService.UserStatLogger.GemPurchaseSequence++;
                        UserDataService.UserStatLogger.GemActionSequence = 0;
                        UserDataService.UserStatLogger.GemIapBalance += amount;
                    }
                    break;
                case TransactionType.gems_out:
                    gemsOut = amount;
                    gemsBefore += amount;

                    if (UserDataService.UserStatLogger.GemIapBalance > 0)
                    {
                        UserDataService.UserStatLogger.GemIapBalance -= amount;
                        UserDataService.UserStatLogger.GemActionSequence++;
                    }
                    break;
                // XP and keys fill only their own column; before and after stay equal to the
                // current coin and gem balances.
                case TransactionType.xp_in:
                    xpIn = amount;
                    break;
                case TransactionType.keys_in:
                    keysIn = amount;
                    break;
                case TransactionType.keys_out:
                    keysOut = amount;
                    break;
            }

            // Every column is written on each call, zero where the type did not apply, so every
            // transaction event has the same set of keys.
            param[Statistics_Param_Key.coins_out.ToString()] = coinsOut;
            param[Statistics_Param_Key.coins_in.ToString()] = coinsIn;
            param[Statistics_Param_Key.gems_in.ToString()] = gemsIn;
            param[Statistics_Param_Key.gems_out.ToString()] = gemsOut;
            param[Statistics_Param_Key.xp_in.ToString()] = xpIn;
            param[Statistics_Param_Key.keys_in.ToString()] = keysIn;
            param[Statistics_Param_Key.keys_out.ToString()] = keysOut;
            param[Statistics_Param_Key.coins_before.ToString()] = coinsBefore;
            param[Statistics_Param_Key.gems_before.ToString()] = gemsBefore;
            param[Statistics_Param_Key.coins_after.ToString()] = coinsAfter;
            param[Statistics_Param_Key.gems_after.ToString()] = gemsAfter;            
            // These report the stat logger's counters after the switch above has updated them.
            param[Statistics_Param_Key.outstanding_bought_coins_balance.ToString()] = UserDataService.UserStatLogger.CoinIapBalance;
            param[Statistics_Param_Key.outstanding_bought_gems_balance.ToString()] = UserDataService.UserStatLogger.GemIapBalance;
            param[Statistics_Param_Key.coin_action_sequence.ToString()] = UserDataService.UserStatLogger.CoinActionSequence;
            param[Statistics_Param_Key.coin_purchase_sequence.ToString()] = UserDataService.UserStatLogger.CoinPurchaseSequence;
            param[Statistics_Param_Key.gem_action_sequence.ToString()] = UserDataService.UserStatLogger.GemActionSequence;
            param[Statistics_Param_Key.gem_purchase_sequence.ToString()] = UserDataService.UserStatLogger.GemPurchaseSequence;
            // Common stats are added last here, after all the transaction keys.
            param = GetCommonParam(param);

            LogEvent(Statistics_Event_Type.transaction, param);
        }

        /// <summary>
        /// Sent through the string overload with only the part and animation name, without common
        /// stats.
        /// </summary>
        public void LogDialogAnimationError(string part, string animationName)
        {
            var param = new Dictionary<string, object>();
            var eventType = Statistics_Event.dialog_animation_error.ToString();
            param[Statistics_Param_Key.part.ToString()] = part;
            param[Statistics_Param_Key.animation_name.ToString()] = animationName;
            LogEvent(eventType, param);
        }

        /// <summary>
        /// The server time, next refresh time and elapsed seconds are all sent as strings, and
        /// common stats are added after them.
        /// </summary>
        public void LogMysteryUpdateTime( string updateType, DateTime serverTime, DateTime nextRefreshTime, int elapsedSec)
        {
            var param = new Dictionary<string, object>();
            var eventType = Statistics_Event.mystery_update_time.ToString();
            param[Statistics_Param_Key.update_type.ToString()] = updateType;
            param[Statistics_Param_Key.server_time.ToString()] = serverTime.ToString();
            param[Statistics_Param_Key.next_refresh_time.ToString()] = nextRefreshTime.ToString();
            param[Statistics_Param_Key.elapsed_sec.ToString()] = elapsedSec.ToString();
            param = GetCommonParam(param);
            LogEvent(eventType, param);
        }

        /// <summary>
        /// Mutates and returns the same dictionary passed in, overwriting any existing values under
        /// these five keys. An exception partway through is logged to the console and swallowed, so
        /// keys written before the failing read stay, the rest are missing, and the caller still
        /// sends its event.
        /// </summary>
        private Dictionary<string, object> GetCommonParam(Dictionary<string, object> param)
        {
            try
            {
                param[Statistics_Param_Key.current_level.ToString()] = UserDataService.UserData.UserLevel;
                param[Statistics_Param_Key.current_xp.ToString()] = UserDataService.UserData.UserXp;
                param[Statistics_Param_Key.current_coins.ToString()] = UserDataService.UserData.UserCoin;
                param[Statistics_Param_Key.current_gem.ToString()] = UserDataService.UserData.UserGem;
                param[Statistics_Param_Key.current_version.ToString()] = EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            return param;
        }

        /// <summary>
        /// Gathers lifetime counters from the stat logger plus the list of available quests. Quest
        /// codes are joined with commas and no trailing separator, and ids that resolve to no quest
        /// are skipped with a console error and not counted, so ids whose codes are A, B and C,
        /// with B's id unresolved, give "A,C" and a quantity of 2.
        /// </summary>
        private Dictionary<string, object> GetEnterGameLevelUpCommonParams()
        {
            string avaliableQuestIdList = string.Empty;
            int availableQuestQuantity = 0;
            var isFirstAvaliableQuest = true;

            foreach (var id in GameController.Instance.QuestService.AvailQuestIdList)
            {
                var availableQuest = GameController.Instance.QuestService.GetQuest(id);
                if (availableQuest != null)
                {
                    avaliableQuestIdList += (isFirstAvaliableQuest ? string.Empty : ",") + availableQuest.Code;
                    isFirstAvaliableQuest = false;
                    availableQuestQuantity++;
                }
                else
                {
                    Debug.LogError("Error: Cannot get quest code due to invalid id");
                }
            }

            var param = new Dictionary<string, object>();
            param[Statistics_Param_Key.total_order_count.ToString()] = UserDataService.UserStatLogger.TotalOrderCount;
            param[Statistics_Param_Key.total_staff_dressup.ToString()] = UserDataService.UserStatLogger.TotalStaffDressup;
            param[Statistics_Param_Key.total_you_dressup.ToString()] = UserDataService.UserStatLogger.TotalYoufDressup;
            param[Statistics_Param_Key.total_otherstaff_dressup.ToString()] = UserDataService.UserStatLogger.TotalOtherStaffDressup;
            param[Statistics_Param_Key.total_mannequin_dressup.ToString()] = UserDataService.UserStatLogger.TotalMannequinfDressup;
            param[Statistics_Param_Key.total_dressup_previewed.ToString()] = UserDataService.UserStatLogger.TotalDressupPreview;
            param[Statistics_Param_Key.finished_quests_qty.ToString()] = UserDataService.UserStatLogger.TotalUserFinishedQuests;

            param[Statistics_Param_Key.avaliable_quest_ids.ToString()] = avaliableQuestIdList;
            param[Statistics_Param_Key.available_quest_qty.ToString()] = availableQuestQuantity;

            param[Statistics_Param_Key.total_shows_viewed.ToString()] = UserDataService.UserStatLogger.TotalShowsViewed;
            param[Statistics_Param_Key.total_shows_entered.ToString()] = UserDataService.UserStatLogger.TotalShowsEntered;
            param[Statistics_Param_Key.total_voting_sessions.ToString()] = UserDataService.UserStatLogger.TotalVotingSessions;
            param[Statistics_Param_Key.total_shows_voted.ToString()] = UserDataService.UserStatLogger.TotalShowsVoted;
            param[Statistics_Param_Key.total_show_great.ToString()] = UserDataService.UserStatLogger.TotalShowGreat;
            param[Statistics_Param_Key.total_show_good.ToString()] = UserDataService.UserStatLogger.TotalShowGood;
            param[Statistics_Param_Key.total_shows_collected.ToString()] = UserDataService.UserStatLogger.TotalShowsCollected;
            param[Statistics_Param_Key.total_items_designed.ToString()] = UserDataService.UserStatLogger.TotalItemsDesigned;
            param[Statistics_Param_Key.tiles_occuped_percent.ToString()] = UserDataService.UserFurnitureList.Count();
            param[Statistics_Param_Key.rack_tables_bought.ToString()] = UserDataService.UserStatLogger.RackTablesBought;
            param[Statistics_Param_Key.other_furni_bought.ToString()] = UserDataService.UserStatLogger.OtherFurniBought;
            param[Statistics_Param_Key.rotate_furni_total.ToString()] = UserDataService.UserStatLogger.RotateFurniTotal;
            param[Statistics_Param_Key.recolored_total.ToString()] = UserDataService.UserStatLogger.RecoloredTotal;
            param[Statistics_Param_Key.putback_total.ToString()] = UserDataService.UserStatLogger.PutbackTotal;
            param[Statistics_Param_Key.furni_moved.ToString()] = UserDataService.UserStatLogger.FurniMoved;
            param[Statistics_Param_Key.wallpaper_painted.ToString()] = UserDataService.UserStatLogger.WallpaperPainted;
            param[Statistics_Param_Key.tile_painted.ToString()] = UserDataService.UserStatLogger.TilePainted;
            param[Statistics_Param_Key.did_zoom_in.ToString()] = UserDataService.UserStatLogger.DidCamZoomIn;
            param[Statistics_Param_Key.did_zoom_out.ToString()] = UserDataService.UserStatLogger.DidCamZoomOut;
            param[Statistics_Param_Key.did_cam_rotate.ToString()] = UserDataService.UserStatLogger.DidCamRotate;
            param[Statistics_Param_Key.level_bundle_downloaded.ToString()] = UserDataService.UserStatLogger.CurrentBundleLevel;

            // Whole days since first install, truncated toward zero and measured against local
            // time, so 2.9 days reports 2.
            var firstInstalledDate = Preferences.Instance.ApplicationPreferences.FirstInstalledDateTime.Value;
            var date = DateTime.Now;
            var days = (int)(date - firstInstalledDate).TotalDays;
            param[Statistics_Param_Key.days_since_install.ToString()] = days;
            param[Statistics_Param_Key.total_iap_amount.ToString()] = UserDataService.UserStatLogger.TotalIAPUsd;

            return param;
        }

        /// <summary>
        /// Stores, for boutique ids 1 through 6, how many slots are in any state other than
        /// RequiresPurchasing. On each line the left side's UserDataService getter runs before the
        /// right side, which fills the backing field that the right side then reads directly.
        /// </summary>
        public void InitSlotCountForStatitics()
        {
            UserDataService.UserStatLogger.SlotsBoutique1 = _userDataService.GetSlotListByBoutiqueId(1).Count(x => x.SlotState != SlotState.RequiresPurchasing);
            UserDataService.UserStatLogger.SlotsBoutique2 = _userDataService.GetSlotListByBoutiqueId(2).Count(x => x.SlotState != SlotState.RequiresPurchasing);
            UserDataService.UserStatLogger.SlotsBoutique3 = _userDataService.GetSlotListByBoutiqueId(3).Count(x => x.SlotState != SlotState.RequiresPurchasing);
            UserDataService.UserStatLogger.SlotsBoutique4 = _userDataService.GetSlotListByBoutiqueId(4).Count(x => x.SlotState != SlotState.RequiresPurchasing);
            UserDataService.UserStatLogger.SlotsBoutique5 = _userDataService.GetSlotListByBoutiqueId(5).Count(x => x.SlotState != SlotState.RequiresPurchasing);
            UserDataService.UserStatLogger.SlotsBoutique6 = _userDataService.GetSlotListByBoutiqueId(6).Count(x => x.SlotState != SlotState.RequiresPurchasing);
        }

        /// <summary>
        /// Adds the managed heap estimate from GC.GetTotalMemory, without forcing a collection, to
        /// the Unity profiler's total allocated memory and divides by one million, so 150,000,000
        /// bytes in total gives 150.0 in decimal megabytes.
        /// </summary>
        public float GetMemeoryUsuage()
        {
            var usuage = (GC.GetTotalMemory(false) + Profiler.GetTotalAllocatedMemory()) / 1000000.0f;
            return usuage;
        }
    }
}
