/*
 * Manages the furniture of the shop scene. It keeps the OmgFurniture wrappers of the loaded
 * boutique, turns placeholders into owned furniture when they are bought or placed, and saves
 * edits through UserFurniture.Save only for owned pieces. It also simulates selling:
 * RemoveAllBoutiqueAsset turns elapsed seconds into sold quantities and coins per boutique, which
 * are spread over the furniture in _registerList and recorded as daily and per-boutique income in
 * Preferences. Views register themselves in _furnitureViewList, which drives transparency, the
 * timed random cleanup marking and mannequin equipment. The remaining methods count furniture by
 * type, manufacturer, deal and tag filters, and manage rack and table capacity and its purchase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Data;
using EvdaFen.IO;
using SellaZo.Models.DB;
using UnityEngine;
using UnityExtensions;
using System.Collections.ObjectModel;
using Object = UnityEngine.Object;
using Cirrious.CrossCore;


namespace SellaZo.Services
{
    /// <summary>
    /// Bindable through MvxNotifyPropertyChanged, so the properties that call RaisePropertyChanged
    /// (CanDoNormalAction, the view mode, the rack and table counts) update bound views. One
    /// instance is built around a UserDataService, which holds the persisted furniture, boutique
    /// and user records that nearly every method reads or writes.
    /// </summary>
    public class FurnitureService : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// Minimum GameTime gap between two cleanup rolls in UpdateFurnitureViewModelState. The
        /// timer restarts after each roll, whether or not the roll marks a piece.
        /// </summary>
        public const float GenerateCleanupInterval = 60.0f;
        /// <summary>
        /// Multiplier applied to the second capacity cost factor in GetUpgradeCapacityCost.
        /// </summary>
        public const int FurnitureCapacityMasterFactor = 40;
        public const string UNLOCK_OWNED_FURNITURE_1_19_TAG = "unlock_owned_furniture_1_19";

        /// <summary>
        /// Backing field for FurnitureCollectionViewMode. Write it only through the property, so
        /// bound views are notified.
        /// </summary>
        FurnitureCollectionViewMode _furnitureCollectionViewMode;

        /// <summary>
        /// GameTime of the last cleanup roll. Zero means UpdateFurnitureViewModelState has not run
        /// yet. Its first call uses that to seed the timer and to refresh every view's button.
        /// </summary>
        float _lastCleanupUpdateTime;

        /// <summary>
        /// Coins sold while the game was away, keyed by boutique id. OfflineRemoveAsset adds to it.
        /// CollectAllOfflineSellBoutiqueCoins pays it out to the registers and then sets each entry
        /// to zero instead of removing the key.
        /// </summary>
        public Dictionary<int, int> OfflineSellBoutiqueCoins = new Dictionary<int, int>();

        /// <summary>
        /// Starts true. While it is false, UpdateFurnitureViewModelState rolls no new cleanups.
        /// </summary>
        private bool _canDoNormalAction = true;
        public bool CanDoNormalAction
        {
            get
            {
                return _canDoNormalAction;
            }
            set
            {
                _canDoNormalAction = value;
                // The notification is raised on every assignment, even when the value is
                // unchanged.
                RaisePropertyChanged(() => CanDoNormalAction);
            }
        }

        /// <summary>
        /// Plain auto-property that the constructor sets to true. Unlike the properties around it,
        /// changing it raises no notification.
        /// </summary>
        public bool CanSelectFurniture { get; set; }

        public FurnitureCollectionViewMode FurnitureCollectionViewMode
        {
            get { return _furnitureCollectionViewMode; }
            set {
                _furnitureCollectionViewMode = value;
                RaisePropertyChanged(() => FurnitureCollectionViewMode); 
            }
        }
        /// <summary>
        /// Supplied once by the constructor. The public property below only exposes it for reading.
        /// </summary>
        UserDataService _userDataService;
        public UserDataService UserDataService
        {
            get { return _userDataService; }
        }

        /// <summary>
        /// Coins that could not yet be given to any register. They are kept in UserConfigService,
        /// so the amount survives restarts, and the getter reads 0 when the key has never been
        /// written. AddToRegisterList flushes the amount when the first register joins
        /// _registerList.
        /// </summary>
        public int CoinsTobeAddedToRegister {
            get {
                if (UserConfigService.Instance.HasKey (UserConfigKey.CoinsTobeAddedToRegister)) {
                    return UserConfigService.Instance.GetInt (UserConfigKey.CoinsTobeAddedToRegister);
                }
                return 0;
            }
            set {
                UserConfigService.Instance.SetInt (UserConfigKey.CoinsTobeAddedToRegister, value);
            }
        }


        /// <summary>
        /// Owned furniture of type id 6 that receives sale coins. AddToRegisterList and
        /// RemoveFromRegisterList keep it free of duplicates. AddSellCoinToRegister splits every
        /// payment across its entries, and RefreshRegisterState refreshes their views.
        /// </summary>
        List<OmgFurniture> _registerList = new List<OmgFurniture> ();
        /// <summary>
        /// Created on first access, so callers always get the same non-null instance.
        /// </summary>
        FurnitureChangeEvent _furnitureChangeEvent;
        public FurnitureChangeEvent FurnitureChangeEvent
        {
            get
            {
                if (_furnitureChangeEvent == null)
                {
                    _furnitureChangeEvent = new FurnitureChangeEvent();
                }
                return _furnitureChangeEvent;
            }
        }

        /// <summary>
        /// Wrappers for the furniture loaded into the scene, placeholders included. The collection
        /// is created empty on first access. AddFurnituresByBoutiqueId fills it, and the add,
        /// remove and placeholder methods keep it in step with UserDataService.
        /// </summary>
        ObservableCollection<OmgFurniture> _furnitureList;
        public ObservableCollection<OmgFurniture> FurnitureList
        {
            get
            {
                if (_furnitureList == null)
                {
                    _furnitureList = new ObservableCollection<OmgFurniture>();
                }
                return _furnitureList;
            }
        }

        /// <summary>
        /// Resolved from the MvvmCross container on first use and then cached. Other methods in
        /// this class resolve the service again directly through Mvx.Resolve.
        /// </summary>
        StatisticsService _statisticsService;
        public StatisticsService StatisticsService
        {
            get
            {
                if (_statisticsService == null)
                {
                    _statisticsService = Mvx.Resolve<StatisticsService>();
                }
                return _statisticsService;
            }

        }

        /// <summary>
        /// Stores the data service and enables selection. The furniture list, the type count
        /// dictionary and the statistics service are all built lazily, on first use.
        /// </summary>
        public FurnitureService(UserDataService userDataService)
        {
            CanSelectFurniture = true;
            _userDataService = userDataService;
        }

        /// <summary>
        /// Creates an unowned wrapper for a furniture definition at a position and adds it to
        /// FurnitureList. No UserFurniture record is saved. Returns null, adding nothing, when
        /// GetFurniture finds no definition for furnitureId.
        /// </summary>
        public OmgFurniture AddPlaceHolderFurniture(int furnitureId, float positionX, float positionZ, int rotationY)
        {
            OmgFurniture furniture = null;
            Furniture furnitureInfo = UserDataService.GetFurniture(furnitureId);
            FurnitureColor furnitureColor = UserDataService.GetDefaultFurnitureColor(furnitureId);
            UserFurnitureInventory userFurnitureInventory = UserDataService.GetUserFurnitureInventory(furnitureId);
            if (furnitureInfo != null)
            {
                bool unlockFlag = false;
                // unlockFlag is true only when the user's inventory holds more of this piece than
                // the map already shows. With Quantity 3 and 2 on the map, the balance is 1 and
                // the flag is true. With no inventory record the flag stays false.
                if(userFurnitureInventory!=null)
                {
                    var balanceQuantity = userFurnitureInventory.Quantity - UserDataService.GetFurnitureCountOnMap(furnitureInfo.FurnitureId);
                    unlockFlag = balanceQuantity > 0;
                }                
                // The record belongs to the current boutique and uses the default color id, or 0
                // when the piece has no default color.
                UserFurniture uf = new UserFurniture
                {
                    FurnitureId = furnitureId,
                    PositionX = positionX,
                    PositionZ = positionZ,
                    RotationY = rotationY,
                    Furniture = furnitureInfo,
                    UserBoutiqueId = GameController.Instance.CurrentBoutiqueId,
                    FurnitureColorId = furnitureColor == null? 0 : furnitureColor.FurnitureColorId
                };
                furniture = new OmgFurniture(this, furnitureInfo, uf, unlockFlag, true);
                FurnitureList.Add(furniture);
            }
            return furniture;
        }

        /// <summary>
        /// Loads the saved furniture of one boutique into FurnitureList. Each stage is logged to
        /// StatisticsService under the startup event names, so load progress can be followed step
        /// by step.
        /// </summary>
        public void AddFurnituresByBoutiqueId(int BoutiqueId)
        {
            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"Start:" + BoutiqueId + "\"}");
            var l = new LinkedList<OmgFurniture>();

            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"QueryCreate\"}");
            // ToList takes a snapshot of the matching records before any wrapper is created.
            var uFList = UserDataService.UserFurnitureList.Where(x => x.UserBoutiqueId == BoutiqueId).ToList();

            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"Create:" + uFList.Count + "\"}");
            Mvx.Resolve<StatisticsService>().LogEvent("Startup_CreateFurniture", "{\"Event\":\"Start:" + uFList.Count + "\"}");
            foreach (var uF in uFList)
            {
                Mvx.Resolve<StatisticsService>().LogEvent("Startup_CreateFurniture", "{\"Event\":\"Creating:" + uF.FurnitureId + "\"}");
                var f = new OmgFurniture(this, uF.Furniture, uF, true);
                Mvx.Resolve<StatisticsService>().LogEvent("Startup_CreateFurniture", "{\"Event\":\"Created:" + uF.FurnitureId + "\"}");
                // Pieces with AttachedToId 0 go to the front and attached pieces go to the back,
                // so every free-standing piece comes before every attached one in FurnitureList.
                // Because AddFirst is used, the free-standing pieces end up in the reverse of
                // their order in uFList.
                if (uF.AttachedToId == 0)
                {
                    l.AddFirst(f);
                }
                else
                {
                    l.AddLast(f);
                }
            }
            Mvx.Resolve<StatisticsService>().LogEvent("Startup_CreateFurniture", "{\"Event\":\"End\"}");
            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"AddRange\"}");
            // The whole batch is added at once after construction. Then each wrapper is offered to
            // the register list; AddToRegisterList ignores anything that is not an owned type id 6
            // piece.
            FurnitureList.AddRange(l);

            foreach (var f in l)
            {
                AddToRegisterList(f);
            }

            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"RefreshOccupiedFurniture\"}");
            // With no argument, both the rack count and the table count are re-announced.
            RefreshOccupiedFurniture();

            Mvx.Resolve<StatisticsService>().LogEvent("Startup_LoadShop_Fur", "{\"Event\":\"End\"}");
        }

        /// <summary>
        /// Adds an owned type id 6 piece to _registerList once. When it is actually added and coins
        /// are pending in CoinsTobeAddedToRegister, those coins are paid out at once. The list now
        /// has at least one entry, so AddSellCoinToRegister distributes the coins instead of
        /// queuing them again, and the pending amount is then cleared.
        /// </summary>
        private void AddToRegisterList(OmgFurniture f)
        {
            if (f.IsOwnedFurniture)
            {
                if (f.FurnitureTypeId == 6)
                {
                    if (!_registerList.Contains(f))
                    {
                        _registerList.Add(f);
                        int rcoin = CoinsTobeAddedToRegister;
                        if (rcoin > 0)
                        {
                            AddSellCoinToRegister(rcoin);
                            CoinsTobeAddedToRegister = 0;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Drops an owned type id 6 piece from _registerList. Other pieces, and pieces not in the
        /// list, are ignored. Coins already credited to the piece's record stay where they are.
        /// </summary>
        public void RemoveFromRegisterList(OmgFurniture f)
        {
            if (f.IsOwnedFurniture)
            {
                if (f.FurnitureTypeId == 6)
                {
                    if (_registerList.Contains(f))
                    {
                        _registerList.Remove(f);
                    }
                }
            }
        }

        /// <summary>
        /// Buys a placeholder with coins or gems. A null or already owned piece fails at once with
        /// an empty Reward. A positive coin cost takes precedence: gems are charged only when the
        /// coin cost is 0 and the gem cost is positive. The callback receives the SpendCurrency
        /// outcome and the reward whether or not the spend succeeded.
        /// </summary>
        public void BuyFurniture(OmgFurniture furniture, Action<bool, UserDataService.Reward> callback)
        {
            if (furniture == null || furniture.IsOwnedFurniture)
            {
                callback(false, new UserDataService.Reward());
                return;
            }
            var reward = UserDataService.GetFurnitureReward(furniture.FurnitureInfo);
            // The furniture type id is cast to FurnitureType.TypeIds, and its name selects the
            // transaction sub-sub-type used for logging.
            var subSubType =  StatisticsService.GetTransactionSubSubTypeByFurnitureType(((FurnitureType.TypeIds)furniture.FurnitureTypeId).ToString());
            if (reward.TotalCoinCost > 0)
            {
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, reward.TotalCoinCost, (success) =>
                {
                    // The purchase is recorded only after the spend succeeds. The record is saved
                    // through UserDataService.BuyFurniture, the coin outflow is logged to
                    // statistics and analytics, and OnBuyFurnitureSuccess finishes the conversion.
                    if (success)
                    {
                        UserDataService.BuyFurniture(furniture.UserFurniture);
                        this.StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out,
                            StatisticsService.TransactionSubType.furni,
                            subSubType,
                            reward.TotalCoinCost, furniture.FurnitureId, furniture.FurnitureInfo.DisplayName,0,furniture.FurnitureInfo.UnlockLevel.ToString());
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("BuyFurniture", UserDataService.UserData.UserLevel, reward.TotalCoinCost);
                        OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyFurniture", furniture.FurnitureInfo.DisplayName, 1);
                        TenjinService.SendEvent("Buy_Furniture_cash_"+furniture.FurnitureInfo.FurnitureType, furniture.FurnitureId);
                        OnBuyFurnitureSuccess(furniture, reward);
                    }
                    callback(success, reward);
                }, TransactionPlace.FURNITURE_BUY);
            }
            else if (reward.TotalGemCost > 0)
            {
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, reward.TotalGemCost, (success) =>
                {
                    // Same steps as the coin path, logged as gems out. It also tries to show the
                    // spend-gem reward ticket in the main menu.
                    if (success)
                    {
                        UserDataService.BuyFurniture(furniture.UserFurniture);
                        this.StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out,
                            StatisticsService.TransactionSubType.furni,
                            subSubType,
                            reward.TotalGemCost, furniture.FurnitureId, furniture.FurnitureInfo.DisplayName, 0, furniture.FurnitureInfo.UnlockLevel.ToString());
                        OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyFurniture", UserDataService.UserData.UserLevel, reward.TotalGemCost);
                        OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "BuyFurniture", furniture.FurnitureInfo.DisplayName, 1);
                        TenjinService.SendEvent("Buy_Furniture_gem_" + furniture.FurnitureInfo.FurnitureType, furniture.FurnitureId);
                        OnBuyFurnitureSuccess(furniture, reward);
                        GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
                    }
                    callback(success, reward);
                }, TransactionPlace.FURNITURE_BUY);   
            }
        }

        /// <summary>
        /// Shared work after a purchase. ChangePlaceHolderToOwned runs first, because
        /// AddToRegisterList below accepts only owned furniture. Racks and tables increase
        /// RackTablesBought and refresh the occupied counts; every other type increases
        /// OtherFurniBought.
        /// </summary>
        void OnBuyFurnitureSuccess(OmgFurniture furniture, UserDataService.Reward reward)
        {
            ChangePlaceHolderToOwned(furniture);
            if (furniture.FurnitureTypeId == (int)FurnitureType.TypeIds.rack
                || furniture.FurnitureTypeId == (int)FurnitureType.TypeIds.table)
            {
                UserDataService.UserStatLogger.RackTablesBought = UserDataService.UserStatLogger.RackTablesBought + 1;
                RefreshOccupiedFurniture(furniture.FurnitureTypeId);
            }
            else
            {
                UserDataService.UserStatLogger.OtherFurniBought = UserDataService.UserStatLogger.OtherFurniBought + 1;
            }
            // Keeps CurrentFurnitureTypeCountDict in step with the new piece without a full
            // recount.
            RefreshFurnitureTypeCount(furniture.FurnitureInfo.FurnitureTypeId, 1);

            var furSubSubType = StatisticsService.GetTransactionSubSubTypeByFurnitureType(((FurnitureType.TypeIds)furniture.FurnitureTypeId).ToString());

            // XP is granted only when the reward carries a positive gain.
            if (reward.TotalXpGain > 0)
            {
                UserDataService.EarnXp(reward.TotalXpGain, StatisticsService.TransactionSubType.furni, furSubSubType, furniture.FurnitureId, furniture.FurnitureInfo.DisplayName, 0, furniture.FurnitureInfo.UnlockLevel.ToString());
            }
            AddToRegisterList(furniture);

            // Records the definition as unlocked the first time it is bought.
            if (!UserDataService.HasUserUnlockItem(furniture.FurnitureInfo))
            {
                //Add unlocked furniture
                UserDataService.AddUserUnlockItem(furniture.FurnitureInfo);
            }
        }

        /// <summary>
        /// Places a placeholder without spending currency. It becomes owned, its record is added
        /// through UserDataService.AddFurniture, and the register list, occupied counts and type
        /// counts are updated as in a purchase. Null or already owned input does nothing.
        /// </summary>
        public void PlaceFurniture(OmgFurniture furniture)
        {
            if (furniture == null || furniture.IsOwnedFurniture)
            {
                return;
            }
            ChangePlaceHolderToOwned(furniture);
            UserDataService.AddFurniture(furniture.UserFurniture);
            AddToRegisterList(furniture);

            RefreshOccupiedFurniture(furniture.FurnitureTypeId);
            RefreshFurnitureTypeCount(furniture.FurnitureInfo.FurnitureTypeId, 1);
        }
        
        /// <summary>
        /// Removes an owned piece from the saved data, from FurnitureList and from the register
        /// list, then lowers its type count by one. Null input and placeholders are ignored;
        /// placeholders are removed through RemovePlaceHolder instead.
        /// </summary>
        public void RemoveFurniture(OmgFurniture furniture)
        {
            if (furniture == null || furniture.IsPlaceHolder)
            {
                return;
            }
            UserDataService.RemoveFurniture(furniture.UserFurniture);
            FurnitureList.Remove(furniture);

            RemoveFromRegisterList(furniture);

            RefreshOccupiedFurniture(furniture.FurnitureTypeId);
            RefreshFurnitureTypeCount(furniture.FurnitureInfo.FurnitureTypeId, -1);

        }

        /// <summary>
        /// Drops an unowned wrapper from FurnitureList only, since there is no saved record to
        /// delete.
        /// </summary>
        public void RemovePlaceHolder(OmgFurniture furniture)
        {
            if (furniture == null || furniture.IsOwnedFurniture)
            {
                return;
            }
            FurnitureList.Remove(furniture);
        }

        public void RemoveAllPlaceHolder()
        {
            // ToArray collects the placeholders before removal starts, so FurnitureList is not
            // changed while the query over it is still being enumerated.
            OmgFurniture[] phList = FurnitureList.Where(x => x.IsPlaceHolder).ToArray();
            FurnitureList.RemoveRange(phList);
        }
        #region Boutique Income

        /// <summary>
        /// Adds gain to today's total in Preferences. The key is user_sell_earn_ followed by the
        /// local date in month_day_year form without leading zeros, the same keys that
        /// GetLast7DaysEarn reads back.
        /// </summary>
        void SaveTodayGainInPreferences(int gain)
        {
            string dateKey = DateTime.Now.ToString("M_d_yyyy");
            string key = "user_sell_earn_" + dateKey;
            int todayGain = Preferences.Instance.GetInt(key);
            todayGain += gain;
            Preferences.Instance.SetInt(key, todayGain);

            // When no monthly record date exists yet, today's date is written. A later record in
            // GetLast7DaysEarn then sees a non-empty previous date and can flag a new monthly
            // best.
            var configDate = UserConfigService.Instance.GetString(UserConfigKey.user_sell_earn_monthly_date);  
            if (configDate == string.Empty)
            {
                string tmpConfigDate = System.DateTime.Now.ToString("M_d_yyyy");
                UserConfigService.Instance.SetString(UserConfigKey.user_sell_earn_monthly_date, tmpConfigDate);
            }

            // The running daily total is sent as the daily sales high score, not just this gain.
            GameController.Instance.OmgGooglePlayGameServices.SubmitDailySalesHighScores(todayGain);
        }
        /// <summary>
        /// Merges per-boutique sales into the stored table for the given date and returns the
        /// merged totals. With existing data, each boutique's value is added to its stored value,
        /// or inserted when missing: stored {2:50} plus {2:10, 3:5} gives {2:60, 3:5}. Without
        /// existing data, the incoming dictionary is stored as a new table.
        /// </summary>
        public Dictionary<int,int> SaveBoutiqueIncome (DateTime date, Dictionary<int, int> boutiqueSales)
        {
            string dateKey = date.ToString("M_d_yyyy");
            string key = "user_sell_earn_boutique_" + dateKey;
            Hashtable hashtable;
            if (Preferences.Instance.HasKey (key)) {
                hashtable = Preferences.Instance.GetHashtable (key);
                foreach (KeyValuePair<int, int> valuePair in boutiqueSales) {
                    if (hashtable.ContainsKey (valuePair.Key.ToString ())) {
                        // Stored values are read back through ToString and Int32.Parse, so a value
                        // that is not a whole number makes the merge throw.
                        hashtable [valuePair.Key.ToString ()] = System.Int32.Parse (hashtable [valuePair.Key.ToString ()].ToString ()) + valuePair.Value;
                    } else {
                        hashtable.Add (valuePair.Key.ToString (), valuePair.Value);
                    }
                }
                Preferences.Instance.SetHashtable (key, hashtable);
            } else {
                hashtable = new Hashtable (boutiqueSales);
                Preferences.Instance.SetHashtable (key, hashtable);
            }
            // Keys and values are converted through ToString and int.Parse, so the result is the
            // same whether the table holds them as numbers or as strings.
            Dictionary<int, int> typedDict = hashtable.Cast<DictionaryEntry> ().ToDictionary (kvp => int.Parse (kvp.Key.ToString ()), kvp => int.Parse (kvp.Value.ToString ()));
            return typedDict;
        }

        /// <summary>
        /// Returns the stored per-boutique income for a date, or an empty dictionary when nothing
        /// was saved that day.
        /// </summary>
        public Dictionary<int, int> GetBoutiqueIncome (DateTime date)
        {
            string dateKey = date.ToString("M_d_yyyy");
            string key = "user_sell_earn_boutique_" + dateKey;

            if (Preferences.Instance.HasKey(key))
            {
                var hashtable = Preferences.Instance.GetHashtable(key);
                Dictionary<int, int> typedDict = hashtable.Cast<DictionaryEntry>().ToDictionary(kvp => int.Parse(kvp.Key.ToString()), kvp => int.Parse(kvp.Value.ToString()));
                return typedDict;
            }
            else
            {
                return new Dictionary<int, int>();
            }
        }

        /// <summary>
        /// Sum of all boutiques' income for the date, using the same conversion as
        /// GetBoutiqueIncome. Returns 0 when no table is stored.
        /// </summary>
        public int GetTotalBoutiqueIncome(DateTime date)
        {
            string dateKey = date.ToString("M_d_yyyy");
            string key = "user_sell_earn_boutique_" + dateKey;

            if (Preferences.Instance.HasKey(key))
            {
                var hashtable = Preferences.Instance.GetHashtable(key);
                Dictionary<int, int> typedDict = hashtable.Cast<DictionaryEntry>().ToDictionary(kvp => int.Parse(kvp.Key.ToString()), kvp => int.Parse(kvp.Value.ToString()));
                return typedDict.Sum(x => x.Value);
            }
            return 0;
        }

        /// <summary>
        /// Reads today's accumulated sales from the key that SaveTodayGainInPreferences writes.
        /// </summary>
        public int GetTodayGainInPreferences()
        {
            string dateKey = DateTime.Now.ToString("M_d_yyyy");
            string key = "user_sell_earn_" + dateKey;
            int todayGain = Preferences.Instance.GetInt(key);
            return todayGain;
        }

        /// <summary>
        /// Returns the daily sales of the last seven days keyed by day offset, -6 through 0, where
        /// 0 is today. Its out values report the best day of the week, the best of the last 30
        /// days, and how those compare with the stored monthly and history records. todayEarn is
        /// not read; every day comes from Preferences. Each call may also rewrite the stored
        /// records in UserConfigService when they are matched or beaten.
        /// </summary>
        public Dictionary<int, int> GetLast7DaysEarn(int todayEarn, out int maxWeeklyDay, out int maxMonthlyDay, out bool beatMonthlyNewDay, out int maxHistoryDay, out bool beatHistoryNewDay)
        {
            Dictionary<int, int> weeklyEarn = new Dictionary<int, int>();
            Dictionary<int, int> monthlyEarn = new Dictionary<int, int>();
            beatHistoryNewDay = false;
            beatMonthlyNewDay = false;
            bool newRecord = false;

            for (int i = -6; i <= 0; i++)
            {
                // Each key is built from today's date shifted by i days, so the dictionary keys
                // are offsets, not dates.
                string dateKey = System.DateTime.Now.AddDays(i).ToString("M_d_yyyy");
                string key = "user_sell_earn_" + dateKey;
                int todayGain = Preferences.Instance.GetInt(key);
                weeklyEarn.Add(i, todayGain);
            }

            // max starts as the default pair (0, 0). Because the comparison is >=, a later day
            // that ties replaces an earlier one, so when every value is 0 the last day enumerated
            // wins.
            var max = new KeyValuePair<int, int>();
            foreach (var item in weeklyEarn)
            {
                if (item.Value >= max.Value)
                {
                    max = item;
                }
            }
            maxWeeklyDay = max.Key;

            // This starting value of -30 is always replaced below by the key of the best of the 30
            // days from -29 to 0.
            maxMonthlyDay = -30;
            for (int i = -29; i <= 0; i++)
            {
                string dateKey = System.DateTime.Now.AddDays(i).ToString("M_d_yyyy");
                string key = "user_sell_earn_" + dateKey;
                int todayGain = Preferences.Instance.GetInt(key);
                monthlyEarn.Add(i, todayGain);
            }

            var monthlyMax = new KeyValuePair<int, int>();
            foreach (var item in monthlyEarn)
            {
                if (item.Value >= monthlyMax.Value)
                {
                    monthlyMax = item;
                }
            }
            maxMonthlyDay = monthlyMax.Key;

            // The stored monthly record: its value, and the day offset it had when it was saved.
            // Its date string is read further down.
            var configValue = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_monthly_max);
            var configDay = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_monthly_day);
            // A window best equal to or above the stored record replaces it: the value and offset
            // are saved, and the date string is updated when it changed. If a previous date was
            // stored and the best is non-zero, the change counts as beating the monthly record.
            // That sets beatMonthlyNewDay and notifies the quest service.
            if (monthlyMax.Value >= configValue)
            {
                maxMonthlyDay = monthlyMax.Key;
                UserConfigService.Instance.SetInt(UserConfigKey.user_sell_earn_monthly_max, monthlyMax.Value);
                UserConfigService.Instance.SetInt(UserConfigKey.user_sell_earn_monthly_day, monthlyMax.Key);

                var dKey = System.DateTime.Now.AddDays(maxMonthlyDay).ToString("M_d_yyyy");
                var configDate = UserConfigService.Instance.GetString(UserConfigKey.user_sell_earn_monthly_date);
                if (!(dKey == System.DateTime.Now.AddDays(0).ToString("M_d_yyyy") && beatMonthlyNewDay))
                {
                    newRecord = true;
                }
                if (configDate != dKey)
                {
                    UserConfigService.Instance.SetString(UserConfigKey.user_sell_earn_monthly_date, dKey);
                    // An empty previous date means no record existed yet, so the first save is not
                    // treated as beating one.
                    if (configDate != string.Empty)
                    {
                        if (monthlyMax.Value != 0)
                        {
                            beatMonthlyNewDay = true;
                            if (newRecord)
                            {
                                GameController.Instance.QuestService.BestSalesRecord();
                            }
                            if (dKey == System.DateTime.Now.AddDays(0).ToString("M_d_yyyy"))
                            {
                                newRecord = false;
                            }
                        }
                    }
                }
            }
            else if (monthlyMax.Value == configValue)
            {
                maxMonthlyDay = monthlyMax.Key;
            }
            else if (monthlyMax.Value < configValue)
            {
                // isZero ends true only when no day in monthlyEarn equals the stored value,
                // because the loop breaks with false on the first match.
                bool isZero = false;
                foreach (var item in monthlyEarn)
                {
                    if (item.Value == configValue)
                    {
                        isZero = false;
                        break;
                    }
                    else
                    {
                        isZero = true;
                    }
                }

                if (isZero)
                {
                    // -99 lies outside -29..0, which forces the replacement branch below.
                    configDay = -99;
                }

                // Example: a stored record of 500 at offset -10 is kept while 500 is still in the
                // window. Once that day slides out of the 30-day window, no day equals 500, and
                // the window's best, say 300, becomes the new record.
                if (configDay >= 0 || configDay < -29)
                {
                    maxMonthlyDay = monthlyMax.Key;
                    UserConfigService.Instance.SetInt(UserConfigKey.user_sell_earn_monthly_max, monthlyMax.Value);
                    UserConfigService.Instance.SetInt(UserConfigKey.user_sell_earn_monthly_day, monthlyMax.Key);

                    var dKey = System.DateTime.Now.AddDays(maxMonthlyDay).ToString("M_d_yyyy");
                    var configDate = UserConfigService.Instance.GetString(UserConfigKey.user_sell_earn_monthly_date);
                    if (!(dKey == System.DateTime.Now.AddDays(0).ToString("M_d_yyyy") && beatMonthlyNewDay))
                    {
                        newRecord = true;
                    }

                    if (configDate != dKey)
                    {
                        UserConfigService.Instance.SetString(UserConfigKey.user_sell_earn_monthly_date, dKey);
                        if (configDate != string.Empty)
                        {
                            if (monthlyMax.Value != 0)
                            {
                                beatMonthlyNewDay = true;
                                if (newRecord)
                                {
                                    GameController.Instance.QuestService.BestSalesRecord();
                                }
                                if (dKey == System.DateTime.Now.AddDays(0).ToString("M_d_yyyy"))
                                {
                                    newRecord = false;
                                }
                            }
                        }
                    }
                }
            }

            // The all-time record compares only the best of the last seven days against
            // user_sell_earn_history_max. maxHistoryDay stays -99 unless that best reaches the
            // record.
            var historyConfigValue = UserConfigService.Instance.GetInt(UserConfigKey.user_sell_earn_history_max);
            maxHistoryDay = -99;
            // Reaching the record stores the value. When that day's date string differs from the
            // stored one, the new date is stored too. beatHistoryNewDay is set only when a
            // previous date existed, so the first record ever saved is not flagged.
            if (max.Value >= historyConfigValue)
            {
                maxHistoryDay = max.Key;
                UserConfigService.Instance.SetInt(UserConfigKey.user_sell_earn_history_max, max.Value);

                var dKey = System.DateTime.Now.AddDays(maxHistoryDay).ToString("M_d_yyyy");
                var configDate = UserConfigService.Instance.GetString(UserConfigKey.user_sell_earn_history_date);
                if (configDate != dKey)
                {
                    UserConfigService.Instance.SetString(UserConfigKey.user_sell_earn_history_date, dKey);
                    if (configDate != string.Empty)
                    {
                        beatHistoryNewDay = true;

                    }
                }

            }
            else if (max.Value == historyConfigValue)
            {
                maxHistoryDay = max.Key;
            }

            // Only the weekly dictionary is returned; the monthly figures leave the method through
            // the out values and UserConfigService.
            return weeklyEarn;
        }

        /// <summary>
        /// Pays out everything OfflineRemoveAsset collected. The total goes to the registers,
        /// per-boutique income and today's gain are recorded, and then each boutique's entry is set
        /// to zero. A zero total records nothing but still zeroes the entries.
        /// </summary>
        public void CollectAllOfflineSellBoutiqueCoins ()
        {
            int totalCoins = 0;
            foreach (KeyValuePair<int, int> valuePair in OfflineSellBoutiqueCoins) {
                totalCoins += valuePair.Value;
            }
            GameController.Instance.LogWarning ("CollectAllOfflineSellBoutiqueCoins: " + totalCoins);
            if (totalCoins > 0) {
                AddSellCoinToRegister (totalCoins);
                SaveBoutiqueIncome (System.DateTime.Now, OfflineSellBoutiqueCoins);
                SaveTodayGainInPreferences (totalCoins);
            }

            // The keys are copied to an array first, so the dictionary is not modified while its
            // key collection is being enumerated.
            int[] boutiqueIds = Enumerable.ToArray<int> (OfflineSellBoutiqueCoins.Keys);
            foreach (int boutiqueId in boutiqueIds) {
                OfflineSellBoutiqueCoins[boutiqueId] = 0;
            }
        }

        /// <summary>
        /// Converts the offline time stored under user_boutique_offline into sales. The stored
        /// value is reset to 0 before selling, so the same time is not applied twice. Coins
        /// accumulate per boutique in OfflineSellBoutiqueCoins and are reported through
        /// totalCoinsGained, but they are not paid to registers until
        /// CollectAllOfflineSellBoutiqueCoins runs.
        /// </summary>
        public void OfflineRemoveAsset(out int totalCoinsGained, out int totalOfflineSeconds)
        {
            float offlineTime = UserConfigService.Instance.GetFloat(UserConfigKey.user_boutique_offline);
            // The float seconds are truncated for the out value; the full float is used for
            // selling.
            totalOfflineSeconds = (int)offlineTime;
            UserConfigService.Instance.SetFloat(UserConfigKey.user_boutique_offline, 0);
            // false selects the offline path, which is the only one that applies the sold-out
            // booster speedup.
            var boutiqueCoins = RemoveAllBoutiqueAsset (offlineTime, false);
            int coinsGained = 0;
            
            foreach (var boutiqueCoin in boutiqueCoins) {
                if (!OfflineSellBoutiqueCoins.ContainsKey (boutiqueCoin.Key)) {
                    Debug.Log ("!OfflineSellBoutiqueCoins.ContainsKey(boutiqueCoin.Key) Key: " + boutiqueCoin.Key + " Value: " + boutiqueCoin.Value);
                    OfflineSellBoutiqueCoins.Add (boutiqueCoin.Key, boutiqueCoin.Value);
                } else {
                    Debug.Log ("OfflineSellBoutiqueCoins.ContainsKey(boutiqueCoin.Key) Key: " + boutiqueCoin.Key + " Value: " + boutiqueCoin.Value);
                    OfflineSellBoutiqueCoins [boutiqueCoin.Key] += boutiqueCoin.Value;
                }
                coinsGained += boutiqueCoin.Value;
            }
            totalCoinsGained = coinsGained;

            Debug.Log ("number of boutiqueCoins: " + boutiqueCoins.Count);
            GameController.Instance.LogWarning ("OfflineRemoveAsset: totalOfflineSeconds:" + totalOfflineSeconds);
            GameController.Instance.LogWarning ("OfflineRemoveAsset: totalCoinsGained:" + totalCoinsGained);
        }

        /// <summary>
        /// Sells for an interval while the game is running and pays the coins to the registers at
        /// once. Per-boutique income is saved even when the total is 0. The register payment and
        /// today's gain are recorded only when the total is positive.
        /// </summary>
        public void OnlineRemoveAsset (float intervalSeconds)
        {
            var boutiqueCoins = RemoveAllBoutiqueAsset (intervalSeconds, true);
            int totalCoins = 0;
            foreach (var boutiqueCoin in boutiqueCoins) {
                totalCoins += boutiqueCoin.Value;
            }
            SaveBoutiqueIncome (System.DateTime.Now, boutiqueCoins);
            if (totalCoins > 0){
                AddSellCoinToRegister (totalCoins);
                SaveTodayGainInPreferences (totalCoins);
            }

            GameController.Instance.LogWarning ("OnlineRemoveAsset: intervalSeconds:" + intervalSeconds);
            GameController.Instance.LogWarning ("OnlineRemoveAsset: totalCoin:" + totalCoins);
        }

        /// <summary>
        /// Sells a piece's whole on-sale stock at once. onSaleQuantity is read before ReduceProduct
        /// clears the stock, so the coin total uses the sold amount. For example, 4 pieces at 25
        /// each give 100 coins, credited to the registers and to the piece's own boutique.
        /// </summary>
        public void QuickSellRemoveAsset(OmgFurniture furniture)
        {
            int onSaleQuantity = furniture.OnSaleQuantity;
            if (onSaleQuantity > 0)
            {
                ReduceProduct(furniture, onSaleQuantity);

                int totalCoins = onSaleQuantity * furniture.UserFurniture.Product.SellPricePerPiece;

                if(totalCoins > 0)
                {
                    AddSellCoinToRegister(totalCoins);

                    DateTime date = DateTime.Now;
                    Dictionary<int, int> boutiqueCoins = new Dictionary<int, int> ();
                    boutiqueCoins.Add (furniture.UserFurniture.UserBoutiqueId, totalCoins);
                    SaveBoutiqueIncome (date, boutiqueCoins);
                    SaveTodayGainInPreferences(totalCoins);
                }
            }
        }

        /// <summary>
        /// Splits amount evenly over _registerList and gives the remainder, one coin each, to the
        /// first entries. With 10 coins and 3 registers, each gets 3 and the first gets 4. With 2
        /// coins and 3 registers, the first two get 1 and the third is skipped. Each share is added
        /// to the record's OfflineCoinGain and saved. With no registers, the amount is queued in
        /// CoinsTobeAddedToRegister. Zero or negative amounts do nothing.
        /// </summary>
        public void AddSellCoinToRegister(int amount)
        {
            if (amount > 0)
            {
                if (_registerList.Count > 0)
                {
                    int d_amount = amount / _registerList.Count;
                    int m_amount = amount % _registerList.Count;
                    foreach (var v in _registerList)
                    {
                        int b = d_amount;

                        if (m_amount > 0)
                        {
                            b++;
                            m_amount--;
                        }                     

                        if (b > 0)
                        {
                            v.UserFurniture.OfflineCoinGain += b;
                            v.UserFurniture.Save();
                        }
                    }
                    RefreshRegisterState();

                }else{
                    // This adds to any amount already pending.
                    CoinsTobeAddedToRegister += amount;
                }
            }
        }

        /// <summary>
        /// Core sales simulation. For every saved piece holding a product, in any boutique, it
        /// turns seconds into a sold quantity, reduces the stock and returns the coins earned per
        /// boutique id. A negative span is logged as a time cheat. That span, like any span of 30
        /// seconds or less, then returns an empty result without selling.
        /// </summary>
        Dictionary<int, int> RemoveAllBoutiqueAsset(float seconds, bool onlineSell)
        {
            Dictionary<int, int> resultCoins = new Dictionary<int, int>();
            if (seconds < 0)
            {
                Debug.LogError("User Time cheat");

                OmgGoogleAnalyticsService.Instance.LogGameActionEvent("TimeCheat", UserDataService.UserData.UserLevel);
            }
            if (seconds <= 30)
            {
                return resultCoins;
            }
            int totalCoins = 0;

            // Maps each boutique id to the furniture type ids of its pieces that hold no product.
            // A selling piece sells only when its boutique has such a piece of the register type,
            // and one of the type GetTryingFurnitureTypeId gives for the product. Boutiques are
            // added to the map even when a piece has no Furniture definition.
            var furnitureTypeInBoutiqueDict = new Dictionary<int, List<int>>();
            var emptyList = UserDataService.UserFurnitureList.Where(x => x.ProductId == 0).ToList();
            foreach (var uf in emptyList)
            {
                var boutiqueId = uf.UserBoutiqueId;
                if (!furnitureTypeInBoutiqueDict.ContainsKey(boutiqueId))
                {
                    furnitureTypeInBoutiqueDict.Add(boutiqueId, new List<int>());
                }
                if (uf.Furniture != null)
                {
                    var furnitureTypeId = uf.Furniture.FurnitureTypeId;
                    if (!furnitureTypeInBoutiqueDict[boutiqueId].Contains(furnitureTypeId))
                    {
                        furnitureTypeInBoutiqueDict[boutiqueId].Add(furnitureTypeId);
                    }
                }
            }

            var hasProductList = UserDataService.UserFurnitureList.Where(x => x.ProductId > 0).ToList();
           
            // The unused sold-out booster time is read once and then reduced by seconds, floored
            // at 0, before any piece is processed. restSoldBoostTime keeps the earlier value for
            // the speedup below.
            float restSoldBoostTime = 0;
            if (GameController.Instance != null && GameController.Instance.UserDataService.UnuseSoldOutBoosterTime > 0) {
                restSoldBoostTime = GameController.Instance.UserDataService.UnuseSoldOutBoosterTime;
                if (restSoldBoostTime >= seconds) {
                    GameController.Instance.UserDataService.UnuseSoldOutBoosterTime -= seconds;
                } else {
                    GameController.Instance.UserDataService.UnuseSoldOutBoosterTime = 0;
                }
            }

            foreach (var uf in hasProductList)
            {
                //register
                if (!furnitureTypeInBoutiqueDict.ContainsKey(uf.UserBoutiqueId) ||
                    !furnitureTypeInBoutiqueDict[uf.UserBoutiqueId].Contains(GetFurnitureTypeInId("register")))
                {
                    // Pieces in a boutique without a free register are skipped, and the boutique
                    // name is logged.
                    var b = UserDataService.GetBoutique(uf.UserBoutiqueId); 
                    Debug.LogError("NO REGISTER IN BOUTIQUE " +  b.BoutiqueName);
                    continue;
                }

                if (uf.Product != null)
                {
                    var mFurnitureTypeInId = _userDataService.GetTryingFurnitureTypeId(uf.Product);
                    if (!furnitureTypeInBoutiqueDict.ContainsKey(uf.UserBoutiqueId) ||
                    !furnitureTypeInBoutiqueDict[uf.UserBoutiqueId].Contains(mFurnitureTypeInId))
                    {
                        Debug.LogError("NO FURNITURE TYPE CONTAIN " + (FurnitureType.TypeIds)mFurnitureTypeInId);
                        continue;
                    }
                }
                else if (uf.ProductId > 0 && uf.Product == null)
                {
                    Debug.Log("why product is null , product id : " + uf.ProductId );
                    uf.ProductId = 0;
                    uf.Save();
                    continue;
                }

                // Customers per hour scaled to the span: 120 per hour over 90 seconds gives 3
                // sold.
                var totalConsumed = uf.Product.CustomersPerHour / 3600.0f * seconds;

                // speedup price calculate
                if (!onlineSell && restSoldBoostTime > 0)
                {
                    float speedupPlusValue = 0;

                    if (restSoldBoostTime >= seconds)
                    {
                        speedupPlusValue = totalConsumed * (GameController.Instance.SellFasterSpeedupPercent - 1.0f);
                    }
                    else
                    {
                        float speedupRate = restSoldBoostTime / seconds;
                        speedupPlusValue = totalConsumed * (GameController.Instance.SellFasterSpeedupPercent - 1.0f) * speedupRate;
                    }

                    if (speedupPlusValue > 0)
                    {
                        totalConsumed += speedupPlusValue;
                    }
                }

                // Any positive fraction below one rounds up to a single sale, so a slow product
                // still sells once per qualifying span. Larger values are truncated, so 4.5 sells
                // 4. The result is then capped at the stock in uf.Quantity.
                if (totalConsumed > 0 && totalConsumed < 1)
                {
                    totalConsumed = 1;
                }
                int quantitySold = (int)totalConsumed;
                quantitySold = Mathf.Min(uf.Quantity, quantitySold);

                if (quantitySold > 0)
                {
                    // ReduceProduct updates the loaded wrapper when there is one, and otherwise
                    // the record directly. Coins are the sold count times the product's price per
                    // piece, summed per boutique.
                    ReduceProduct(uf, quantitySold);
                    if (resultCoins.ContainsKey(uf.UserBoutiqueId))
                    {
                        resultCoins[uf.UserBoutiqueId] += quantitySold * uf.Product.SellPricePerPiece;
                    }
                    else
                    {
                        resultCoins.Add(uf.UserBoutiqueId, quantitySold * uf.Product.SellPricePerPiece);
                    }

                    totalCoins += quantitySold * uf.Product.SellPricePerPiece;
                }
            }
            return resultCoins;
        }
        #endregion



        #region FurnitureTypeCount

        /// <summary>
        /// True when the current boutique's count for the type is positive. Types that are not in
        /// the dictionary count as none.
        /// </summary>
        public bool HasPlacedFurnitureType(int typeId)
        {
            if (!CurrentFurnitureTypeCountDict.ContainsKey(typeId))
            {
                return false;
            }
            return CurrentFurnitureTypeCountDict[typeId] > 0;
        }
        
        Dictionary<int, int> _currentFurnitureTypeCountDict;
        /// <summary>
        /// Built on first access from the furniture type list and the current boutique's saved
        /// furniture. The counts belong to whichever boutique was current when the dictionary was
        /// last reset; ResetCurrentFurnitureTypeCountDict recounts for another boutique.
        /// </summary>
        public Dictionary<int, int> CurrentFurnitureTypeCountDict
        {
            get
            {
                if (_currentFurnitureTypeCountDict == null)
                {
                    ResetCurrentFurnitureTypeCountDict();
                }
                return _currentFurnitureTypeCountDict;
            }
        }

        /// <summary>
        /// Rebuilds the counts from scratch. Every known type starts at 0, then each saved piece of
        /// the current boutique adds one to its type, including types missing from the type list.
        /// </summary>
        public void ResetCurrentFurnitureTypeCountDict()
        {
            _currentFurnitureTypeCountDict = new Dictionary<int, int>();
            var ftList = UserDataService.FurnitureTypeList;
            foreach (var furnitureTypeData in ftList)
            {
                if (!_currentFurnitureTypeCountDict.ContainsKey(furnitureTypeData.FurnitureTypeId))
                {
                    _currentFurnitureTypeCountDict.Add(furnitureTypeData.FurnitureTypeId, 0);
                }
            }

            var ufList = UserDataService.UserFurnitureList.Where(x => x.UserBoutiqueId == GameController.Instance.CurrentBoutiqueId).ToList();

            foreach (var uf in ufList)
            {
                var furnitureTypeId = uf.Furniture.FurnitureTypeId;

                if (!_currentFurnitureTypeCountDict.ContainsKey(furnitureTypeId))
                {
                    _currentFurnitureTypeCountDict.Add(furnitureTypeId, 0);
                }

                _currentFurnitureTypeCountDict[furnitureTypeId]++;
            }
        }

        /// <summary>
        /// Adjusts one type's count by amt: +1 on buy or place, -1 on removal. Type ids of 0 or
        /// below are ignored. It reads the backing field directly, so the dictionary must already
        /// exist, created through CurrentFurnitureTypeCountDict or
        /// ResetCurrentFurnitureTypeCountDict.
        /// </summary>
        public void RefreshFurnitureTypeCount(int furnitureTypeId, int amt)
        {
            if (furnitureTypeId > 0)
            {
                if (!_currentFurnitureTypeCountDict.ContainsKey(furnitureTypeId))
                {
                    _currentFurnitureTypeCountDict.Add(furnitureTypeId, 0);
                }
                _currentFurnitureTypeCountDict[furnitureTypeId] += amt;

            }
        }

        #endregion
        /// <summary>
        /// Builds the same boutique-to-free-type map as RemoveAllBoutiqueAsset, but leaves out
        /// pieces waiting for cleanup (NextCleanUpTime not 0). A dirty piece therefore does not
        /// count as present, though its boutique still gets an entry.
        /// </summary>
        Dictionary<int, List<int>> _getFurnitureTypeInBoutiqueDict()
        {
            Dictionary<int, List<int>> resultCoins = new Dictionary<int, List<int>>();

            var ufList = UserDataService.UserFurnitureList.Where(x => x.ProductId == 0).ToList();

            foreach (var uf in ufList)
            {
                var boutiqueId = uf.UserBoutiqueId;

                if (!resultCoins.ContainsKey(boutiqueId))
                {
                    resultCoins.Add(boutiqueId, new List<int>());
                }

                //Dirty case doesnt calculate
                if (uf.NextCleanUpTime == 0 && uf.Furniture != null)
                {
                    var furnitureTypeId = uf.Furniture.FurnitureTypeId;

                    if (!resultCoins[boutiqueId].Contains(furnitureTypeId))
                    {
                        resultCoins[boutiqueId].Add(furnitureTypeId);
                    }
                }
            }

            return resultCoins;
        }



        /// <summary>
        /// Destroys the GameObject of every registered view; null entries are skipped.
        /// </summary>
        public void Destroy()
        {
            foreach (FurnitureView fv in FurnitureViewList)
            {
                if (fv != null)
                {
                    UnityEngine.Object.Destroy(fv.gameObject);
                }
            }
        }

        List<FurnitureView> _furnitureViewList = new List<FurnitureView>();
        public List<FurnitureView> FurnitureViewList
        {
            get
            {
                return _furnitureViewList;
            }
        }

        /// <summary>
        /// Counts registered views that are idle and have no product on sale, across every boutique
        /// whose views are in the list.
        /// </summary>
        public int getIdleFurnitureNumber()
        {
            int idleCount = 0;
            foreach(var v in _furnitureViewList){
                if (v.ViewModel.State== FurnitureViewModel.PopoverState.Idle && v.ViewModel.FurnitureNew.OnSaleProductId == 0)
                {
                   idleCount ++;
                }            
            }
            return idleCount;
        }

        /// <summary>
        /// Removes every idle, empty piece through its view model, except a piece serving as the
        /// Podium of an idle view that still has a product on sale. The candidates are gathered
        /// into removeList first, so the loop over _furnitureViewList ends before any removal
        /// starts.
        /// </summary>
        public void RemoveAllFurniture()
        {
            List<FurnitureView> removeList = new List<FurnitureView>();
            List<FurnitureView> norRemoveList = new List<FurnitureView>();
            foreach (var v in _furnitureViewList)
            {
                if (v.ViewModel.State == FurnitureViewModel.PopoverState.Idle)
                {
                    if (v.ViewModel.FurnitureNew.OnSaleProductId == 0)
                    {
                        removeList.Add(v);
                    }
                    else
                    {
                        if (v.Podium != null)
                        {
                            norRemoveList.Add(v.Podium);
                        }
                    }
                }
            }

            foreach (var v in norRemoveList)
            {
                removeList.Remove(v);
            }

            foreach (var v in removeList)
            {
                v.ViewModel.RemoveFurniture();

            }
        }

        #region 

        /// <summary>
        /// Views add themselves here. This list is the source for lookups, transparency, cleanup
        /// rolls and register refreshes.
        /// </summary>
        public void RegisterFurnitureView(FurnitureView furnitureView)
        {
            _furnitureViewList.Add(furnitureView);
        }

        public void UnregisterFurnitureView(FurnitureView furnitureView)
        {
            _furnitureViewList.Remove(furnitureView);
        }

        /// <summary>
        /// Looks up the record by id, then finds the view holding that exact record. Returns null
        /// when no registered view matches.
        /// </summary>
        public FurnitureView GetFurnitureView(int userFurnitureId)
        {
            var uf = UserDataService.GetUserFurniture(userFurnitureId);
            return GetFurnitureView(uf);
        }

        /// <summary>
        /// Matches by reference to the UserFurniture object, not by id.
        /// </summary>
        public FurnitureView GetFurnitureView(UserFurniture uf)
        {
            return _furnitureViewList.FirstOrDefault(x => x.FurnitureNew.UserFurniture == uf);
        }

        public FurnitureView GetFurnitureView(OmgFurniture of)
        {
            return _furnitureViewList.FirstOrDefault(x => x.FurnitureNew == of);
        }

        #endregion

        #region

        /// <summary>
        /// Called repeatedly to generate dirty furniture. The first call seeds the timer and
        /// refreshes every view's button. After that, once more than GenerateCleanupInterval of
        /// GameTime has passed and CanDoNormalAction is true, the timer restarts and a random roll
        /// against LevelCleanupChance may mark one piece for cleanup.
        /// </summary>
        public void UpdateFurnitureViewModelState()
        {
            if (_lastCleanupUpdateTime == 0)
            {
                _lastCleanupUpdateTime = UserDataService.GameTime;
                foreach (var fv in _furnitureViewList)
                {
                    fv.ViewModel.UpdateButton();
                }
            }

            if (UserDataService.GameTime - _lastCleanupUpdateTime > GenerateCleanupInterval && CanDoNormalAction)
            {
                _lastCleanupUpdateTime = UserDataService.GameTime;

                // Random.Range over 0..1 is compared with <=, so a chance of 0.25 succeeds on
                // about one roll in four.
                if (UnityEngine.Random.Range(0.0f, 1.0f) <= (UserDataService.LevelCleanupChance()))
                {
                    var boutiqueFurnitureViewList = _furnitureViewList.Where(x => x.UserFurniture != null && x.UserFurniture.UserBoutiqueId == GameController.Instance.CurrentBoutiqueId).ToList();

                    // Pieces in the current boutique that are already waiting for cleanup count
                    // against LevelDirtyMax. At the limit, no more pieces are marked.
                    int cleanAlready = boutiqueFurnitureViewList.Count(x => x.ViewModel.State == FurnitureViewModel.PopoverState.CleanUp);

                    if (cleanAlready < UserDataService.LevelDirtyMax())
                    {
                        // Only idle, clean, empty pieces that are not stocking, have nothing
                        // attached and allow cleanup can be chosen. GetRandomElement then picks
                        // one of them.
                        var availableFurnitureViewList = boutiqueFurnitureViewList.Where(x => x.ViewModel.State == FurnitureViewModel.PopoverState.Idle
                            && x.FurnitureNew.NextCleanUpTime == 0 && x.FurnitureNew.OnSaleProductId == 0 && !x.FurnitureNew.IsStocking && x.FurnitureNew.AttachmentId == 0 && x.Furniture.CanCleanUp).ToList();

                        if (availableFurnitureViewList.Count > 0)
                        {
                            var cleanUpFurnitureView = availableFurnitureViewList.GetRandomElement();

                            SetFurnitureCleanUpNow(cleanUpFurnitureView.ViewModel.FurnitureNew);

                            cleanUpFurnitureView.ViewModel.UpdateButton();
                        }
                    }
                }
            }
        }
        #endregion

        #region 

        /// <summary>
        /// Finds a furniture type id by its Name. Returns 0 when no type has that name;
        /// RemoveAllBoutiqueAsset uses this lookup for the register type.
        /// </summary>
        public int GetFurnitureTypeInId(string typeName)
        {
            var ft = UserDataService.FurnitureTypeList.FirstOrDefault(x => x.Name == typeName);
            if (ft != null)
            {
                return ft.FurnitureTypeId;
            }
            return 0;
        }

        /// <summary>
        /// Finds a free grid spot for a piece near position. The position is aligned to the grid
        /// for the footprint and searched in a spiral. If that fails and the piece is not square,
        /// the footprint is swapped to SizeZ by SizeX and searched again, and rotated is set true
        /// on success. On failure the method returns false and gridPosition holds the aligned,
        /// unrotated position.
        /// </summary>
        public bool SearchForEmptyLocations(Vector3 position, Furniture fInfo, out Vector3 gridPosition, out bool rotated)
        {
            Vector3 scale = new Vector3(fInfo.SizeX, 0, fInfo.SizeZ);
            gridPosition = BaseGridSystem.Instance.Align(position, scale);

            Vector3 targetPosition;
            // Ranges of 5 and 5 give offsets from -2 to 2 on each axis, a 5 by 5 area around the
            // aligned position.
            if (_spiralSearch(gridPosition, scale, 5, 5, fInfo.OccupiedLayer, out targetPosition))
            {
                gridPosition = targetPosition;
                rotated = false;
                return true;
            }

            if (fInfo.SizeX != fInfo.SizeZ)
            {
                Vector3 scaleRotated = new Vector3(fInfo.SizeZ, 0, fInfo.SizeX);
                Vector3 gridPositionRotated = BaseGridSystem.Instance.Align(position, scaleRotated);

                if (_spiralSearch(gridPositionRotated, scaleRotated, 5, 5, fInfo.OccupiedLayer, out targetPosition))
                {
                    gridPosition = targetPosition;
                    rotated = true;
                    return true;
                }
            }

            rotated = false;
            return false;
        }

        /// <summary>
        /// Walks outward in a square spiral from center, tests each in-range offset with IsOccupied
        /// on the given layer, and returns the first free one. x and z start at 0; temp and dx hold
        /// the step as an x and z pair, starting at (0, -1). The loop runs max(xRange, zRange)
        /// squared times, and offsets beyond xRange/2 or zRange/2 are stepped over without a test.
        /// On failure targetPosition is center.
        /// </summary>
        bool _spiralSearch(Vector3 center, Vector3 furnitureScale, int xRange, int zRange, int layer, out Vector3 targetPosition)
        {
            int temp;
            int x = 0, z = 0;
            temp = x;
            z = x;
            x = 0;
            int dx = -1;

            int steps = Mathf.Max(xRange, zRange);
            int maxSquare = steps * steps;

            int maxX = xRange / 2;
            int maxZ = zRange / 2;

            for (int i = 0; i < maxSquare; i++)
            {
                if (-maxX <= x && x <= maxX && -maxZ <= z && z <= maxZ)
                {
                    targetPosition = center + new Vector3(x, 0, z);
                    // Debug ray coloured by progress through the search, visible in the editor
                    // scene view for 5 seconds.
                    Debug.DrawRay(targetPosition, Vector3.up, new UnityExtensions.HSV(i * 1.0f / maxSquare, 1, 1).ToRGB(), 5);

                    bool isOccupy = BaseGridSystem.Instance.IsOccupied(targetPosition, furnitureScale, layer);

                    if (!isOccupy)
                    {
                        return true;
                    }
                }

                // At a corner the step turns: the new pair is (-dx, temp), and steps is reused as
                // the swap variable. The visiting order is (0,0), (1,0), (1,1), (0,1), (-1,1),
                // (-1,0), (-1,-1), (0,-1), (1,-1), (2,-1) and so on, so 25 steps cover the 5 by 5
                // square.
                if (x == z || (x < 0 && x == -z) || (x > 0 && x == 1 - z))
                {
                    steps = temp;
                    temp = -dx;
                    dx = steps;
                }
                x += temp;
                z += dx;

            }
            targetPosition = center;
            return false;
        }
        #endregion

        #region Boutique state

        /// <summary>
        /// Name of a furniture type by id, or an empty string when the id is unknown.
        /// </summary>
        public string GetFurnitureTypeNameById(int ftid)
        {
            var ft = UserDataService.FurnitureTypeList.FirstOrDefault(x => x.FurnitureTypeId == ftid);
            if (ft != null)
            {
                return ft.Name;
            }
            return string.Empty;
        }

        /// <summary>
        /// Counts saved furniture of a type in one boutique, or in all boutiques when boutiqueId is
        /// 0. With unique above 0, each furniture definition counts once, so three copies of one
        /// piece count as 1.
        /// </summary>
        public int GetFurnitureCountByType(int furnitureTypeId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.Furniture.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Same counting rules for a manufacturer and deal pair: boutiqueId 0 means all boutiques,
        /// and unique above 0 counts distinct furniture ids.
        /// </summary>
        public int GetFurnitureCountByManuAndDeal(int manuId, int dealId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.ManufacturerId == manuId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.ManufacturerId == manuId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Same rules, filtered by type and manufacturer together.
        /// </summary>
        public int GetFurnitureCountByTypeAndManu(int furnitureTypeId, int manuId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.ManufacturerId == manuId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.ManufacturerId == manuId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Same rules, filtered by type and deal together.
        /// </summary>
        public int GetFurnitureCountByTypeAndDeal(int furnitureTypeId, int dealId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Same rules, filtered by type, manufacturer and deal together.
        /// </summary>
        public int GetFurnitureCountByTypeAndManuAndDeal(int furnitureTypeId, int manuId, int dealId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.ManufacturerId == manuId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureTypeId == furnitureTypeId && x.Furniture.ManufacturerId == manuId && x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Same rules, filtered by manufacturer only.
        /// </summary>
        public int GetFurnitureCountByManuId(int manuId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.ManufacturerId == manuId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.Furniture.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.ManufacturerId == manuId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }

        }

        /// <summary>
        /// Same rules, filtered by deal only.
        /// </summary>
        public int GetFurnitureCountByDealId(int dealId, int unique, int boutiqueId)
        {
            if (unique > 0)
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Select(x => x.Furniture.FurnitureId).Distinct().Count();
            }
            else
            {
                return UserDataService.UserFurnitureList.Where(x => x.Furniture.DealId == dealId && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
            }
        }

        /// <summary>
        /// Counts every saved copy of one furniture definition. boutiqueId 0 counts all boutiques.
        /// </summary>
        public int GetFurnitureCountByFurnitureId(int fid, int boutiqueId)
        {
            return UserDataService.UserFurnitureList.Where(x => x.Furniture.FurnitureId == fid && (x.UserBoutiqueId == boutiqueId || boutiqueId == 0)).Count();
        }

        /// <summary>
        /// Counts the furniture of one boutique whose current color matches a tag expression.
        /// boutiqueId 0 means the current boutique, and 0 is returned when the user has no record
        /// for that boutique. With unique above 0, one record per FurnitureId is kept first.
        /// </summary>
        public int GetFurnitureCountByTag(string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                    
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }

              
                // The tag "0" counts every record in the list. It returns 0 when the boutique
                // definition is missing.
                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    // Tag grammar: 'a' separates groups that must all match, 'o' separates
                    // alternatives of which one must match, and each alternative is a number
                    // followed by 'c' for a color tag or 'f' for a feature tag. "12ca7f" needs
                    // color tag 12 and feature tag 7; "3co5c" needs color tag 3 or color tag 5.
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        // returnValue starts true, so a tag with no groups, or a group with no
                        // alternatives, matches every record. Once a group fails, later groups are
                        // skipped and the record is not counted.
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    // Each alternative resets the result. An alternative with
                                    // neither 'c' nor 'f' can never match.
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        // The text before 'c' is parsed as the tag id, so a
                                        // non-numeric prefix makes Int32.Parse throw. The id is
                                        // compared with the three color tag ids of the record's
                                        // current color from GetNowColor.
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        // Feature tags are compared with the six feature tag ids
                                        // of the current color.
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        if (returnValue)
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;

        }

        /// <summary>
        /// Uses the same boutique, unique and tag matching as GetFurnitureCountByTag. A matching
        /// record then counts only when its type equals furnitureTypeId; a furnitureTypeId of 0
        /// accepts every type.
        /// </summary>
        public int GetFurnitureCountByTypeAndTag(int furnitureTypeId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // A type id of 0 works as a wildcard, so type 0 counts every tag match.
                        if ((returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId)
                            || (returnValue && furnitureTypeId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Tag matching as in GetFurnitureCountByTag, filtered by manufacturer. A manuId of 0
        /// accepts any manufacturer.
        /// </summary>
        public int GetFurnitureCountByManuAndTag(int manuId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // && binds tighter than ||, so this reads as: a match with the given
                        // manufacturer, or a match with manuId 0.
                        if (returnValue && uF.Furniture.ManufacturerId == manuId
                             || (returnValue && manuId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Tag matching as in GetFurnitureCountByTag, filtered by deal. A dealId of 0 accepts any
        /// deal.
        /// </summary>
        public int GetFurnitureCountByDealAndTag(int dealId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // Same precedence as in the manufacturer variant: a match with the given
                        // deal, or a match with dealId 0.
                        if (returnValue && uF.Furniture.DealId == dealId
                        || (returnValue && dealId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Tag matching filtered by type and manufacturer, where an id of 0 acts as a wildcard for
        /// its field.
        /// </summary>
        public int GetFurnitureCountByTypeAndManuAndTag(int furnitureTypeId, int manuId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // The four branches amount to one rule: each of type and manufacturer
                        // either equals its filter or has a filter of 0. With type 5 and manuId 0,
                        // every tag match of type 5 counts.
                        if ((returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && uF.Furniture.ManufacturerId == manuId)
                            || (returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && manuId == 0)
                            || (returnValue && furnitureTypeId == 0 && uF.Furniture.ManufacturerId == manuId)
                            || (returnValue && furnitureTypeId == 0 && manuId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Tag matching filtered by type and deal, where an id of 0 acts as a wildcard for its
        /// field.
        /// </summary>
        public int GetFurnitureCountByTypeAndDealAndTag(int furnitureTypeId, int dealId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // Each of type and deal either equals its filter or has a filter of 0, in
                        // all four combinations.
                        if ((returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && uF.Furniture.DealId == dealId)
                            || (returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && dealId == 0)
                            || (returnValue && furnitureTypeId == 0 && uF.Furniture.DealId == dealId)
                            || (returnValue && furnitureTypeId == 0 && dealId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }


        /// <summary>
        /// Tag matching filtered by manufacturer and deal, where an id of 0 acts as a wildcard for
        /// its field.
        /// </summary>
        public int GetFurnitureCountByManuAndDealAndTag(int manuId, int dealId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // Each of manufacturer and deal either equals its filter or has a filter
                        // of 0, in all four combinations.
                        if ((returnValue && uF.Furniture.ManufacturerId == manuId && uF.Furniture.DealId == dealId)
                            || (returnValue && uF.Furniture.ManufacturerId == manuId && dealId == 0)
                            || (returnValue && manuId == 0 && uF.Furniture.DealId == dealId)
                            || (returnValue && manuId == 0 && dealId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        /// <summary>
        /// Tag matching filtered by type, manufacturer and deal, where any id of 0 acts as a
        /// wildcard for its field.
        /// </summary>
        public int GetFurnitureCountByTypeAndManuAndDealAndTag(int furnitureTypeId, int manuId, int dealId, string tag, int unique, int boutiqueId)
        {
            var targetBoutique = boutiqueId;
            if (targetBoutique == 0)
            {
                targetBoutique = GameController.Instance.CurrentBoutiqueId;
            }
            var currentBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(targetBoutique);
            if (currentBoutique != null)
            {
                List<UserFurniture> ufList;

                if (unique > 0)
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique).Distinct(x => x.FurnitureId).ToList();
                }
                else
                {
                    ufList = UserDataService.GetUserFurnitureListByBoutiqueId(targetBoutique);
                }


                if (tag == "0")
                {
                    var b = UserDataService.GetBoutique(targetBoutique);
                    if (b == null)
                    {
                        return 0;
                    }
                    return ufList.Count(x => x.UserBoutiqueId == targetBoutique || targetBoutique == 0);
                }
                else
                {
                    var fCount = 0;
                    var fs = tag.Split(new Char[] { 'a' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var uF in ufList)
                    {
                        var returnValue = true;
                        for (var r = 0; r < fs.Length; r++)
                        {
                            var orTags = fs[r].Split(new Char[] { 'o' }, StringSplitOptions.RemoveEmptyEntries);
                            if (returnValue)
                            {
                                foreach (var orTag in orTags)
                                {
                                    returnValue = false;
                                    if (orTag.Contains("c"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'c' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).ColorTagId3)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                    else if (orTag.Contains("f"))
                                    {
                                        var typeTagId = System.Int32.Parse(orTag.Split(new Char[] { 'f' }, StringSplitOptions.RemoveEmptyEntries)[0]);
                                        if (typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId1
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId2
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId3
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId4
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId5
                                            || typeTagId == uF.Furniture.GetNowColor(uF.FurnitureColorId).FeatureTagId6)
                                        {
                                            returnValue = true;
                                            break;
                                        }
                                    }
                                }

                            }
                        }
                        // The eight branches cover every mix of matching and zero filters for the
                        // three fields. With type 5, manuId 0 and dealId 2, a tag match counts
                        // when it has type 5 and deal 2, whatever its manufacturer.
                        if ((returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && uF.Furniture.ManufacturerId == manuId && uF.Furniture.DealId == dealId)
                            || (returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && uF.Furniture.ManufacturerId == manuId && dealId == 0)
                            || (returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && manuId == 0 && uF.Furniture.DealId == dealId)
                            || (returnValue && furnitureTypeId == 0 && uF.Furniture.ManufacturerId == manuId && uF.Furniture.DealId == dealId)
                            || (returnValue && uF.Furniture.FurnitureTypeId == furnitureTypeId && manuId == 0 && dealId == 0)
                            || (returnValue && furnitureTypeId == 0 && manuId == 0 && uF.Furniture.DealId == dealId)
                            || (returnValue && furnitureTypeId == 0 && uF.Furniture.ManufacturerId == manuId && dealId == 0)
                            || (returnValue && furnitureTypeId == 0 && manuId == 0 && dealId == 0))
                        {
                            fCount++;
                        }
                    }
                    return fCount;
                }
            }
            return 0;
        }

        #endregion

        /// <summary>
        /// Sets Transparent on every registered view.
        /// </summary>
        public void SetAllFurnituresTransparent(bool value)
        {
            foreach (var fv in _furnitureViewList)
            {
                fv.Transparent = value;
            }
        }

        /// <summary>
        /// Makes every other view transparent or opaque while furnitureView is being handled,
        /// leaving out views it could attach to. If furnitureView can attach to podiums, a view
        /// with a podium that is free or already holds furnitureView is left as it is, unless
        /// furnitureView.OccupiedLayer is 3 and that view is of the podium type. If furnitureView
        /// can attach to walls, views with walls are left as they are.
        /// </summary>
        public void SetOtherFurnituresTransparent(FurnitureView furnitureView, bool value)
        {
            foreach (var fv in _furnitureViewList)
            {
                if (fv == furnitureView)
                {
                    continue;
                }
                if (furnitureView.CanAttachToPodium && fv.HasPodium && (!fv.Attachment || fv.Attachment == furnitureView))
                {
                    if (!(furnitureView.OccupiedLayer == 3 && fv.FurnitureTypeId == FurnitureType.TypeIds.podium))
                    {
                        continue;
                    }
                }
                if (furnitureView.CanAttachToWall && fv.HasWall)
                {
                    continue;
                }
                fv.Transparent = value;
            }
        }

        /// <summary>
        /// Returns loaded wrappers of one type, or of either of two types when furnitureTypeId2 is
        /// above 0, as an array snapshot.
        /// </summary>
        public IEnumerable<OmgFurniture> GetFurnituresByType(int furnitureTypeId, int furnitureTypeId2 = 0)
        {
            var r = FurnitureList.Where(x => x.FurnitureInfo.FurnitureTypeId == furnitureTypeId || (furnitureTypeId2 > 0 && x.FurnitureInfo.FurnitureTypeId == furnitureTypeId2));
            return r.ToArray();
        }

        /// <summary>
        /// Like GetFurnituresByType, but keeps only pieces that are not stocking, have nothing
        /// attached, hold no product and are not waiting for cleanup.
        /// </summary>
        public IEnumerable<OmgFurniture> GetEmptyFurnituresByType(int furnitureTypeId, int furnitureTypeId2 = 0)
        {
            var r = FurnitureList.Where(x => !x.IsStocking).Where(x => x.AttachmentId == 0).Where(x => x.OnSaleProductId == 0).Where(x => x.FurnitureInfo.FurnitureTypeId == furnitureTypeId || (furnitureTypeId2 > 0 && x.FurnitureInfo.FurnitureTypeId == furnitureTypeId2)).Where(x => x.NextCleanUpTime == 0);
            return r.ToArray();
        }


        #region

        /// <summary>
        /// Puts a full stock of product p on the piece. It sets the wrapper's on-sale fields and,
        /// when a record exists, the record's product, id and quantities, which are then saved.
        /// p.Quantity becomes both the current and the maximum quantity. Null input does nothing.
        /// </summary>
        public void AddProduct(OmgFurniture f, Product p)
        {
            if (f == null || p == null)
            {
                return;
            }
            f.OnSaleProductId = p.ProductId;
            f.OnSaleQuantity = p.Quantity;
            f.OnSaleMaxQuantity = p.Quantity;
            if (f.UserFurniture != null)
            {
                f.UserFurniture.Product = p;
                f.UserFurniture.ProductId = p.ProductId;
                f.UserFurniture.MaxQuantity = p.Quantity;
                f.UserFurniture.Quantity = p.Quantity;
                f.UserFurniture.Save();
            }
        }

        /// <summary>
        /// Lowers the on-sale stock by quantity, floored at 0, so 5 reduced by 8 gives 0. The
        /// record is updated and saved only for owned pieces; a placeholder's stock changes in
        /// memory only.
        /// </summary>
        public void ReduceProduct(OmgFurniture f, int quantity = 1)
        {
            if (f == null)
            {
                return;
            }
            int q = f.OnSaleQuantity - quantity;
            if (q < 0)
            {
                q = 0;
            }
            f.OnSaleQuantity = q;
            if (f.UserFurniture != null && f.IsOwnedFurniture)
            {
                f.UserFurniture.Quantity = q;
                f.UserFurniture.Save();
            }
        }

        /// <summary>
        /// Overload for a saved record. When a loaded wrapper holds the record, the wrapper is
        /// reduced. Otherwise the record itself is reduced, floored at 0 and saved, which lets
        /// sales run for furniture not loaded in the scene.
        /// </summary>
        public void ReduceProduct(UserFurniture uf, int quantity = 1)
        {
            OmgFurniture f = FurnitureList.Where(x => x.UserFurniture == uf).FirstOrDefault();
            if (f != null)
            {
                ReduceProduct(f, quantity);
            }
            else if (uf != null)
            {
                int q = uf.Quantity - quantity;
                if (q < 0)
                {
                    q = 0;
                }
                uf.Quantity = q;
                uf.Save();
            }
        }
        #endregion

        #region

        /// <summary>
        /// Copies the position and Y rotation into the record. The Save methods below share this
        /// rule: null input is ignored, the fields are always updated, and only owned pieces are
        /// persisted.
        /// </summary>
        public void SavePositionAndRotation(OmgFurniture f, Vector3 pos, int rot)
        {
            if (f == null || f.UserFurniture == null)
            {
                return;
            }

            f.UserFurniture.PositionX = pos.x;
            f.UserFurniture.PositionY = pos.y;
            f.UserFurniture.PositionZ = pos.z;
            f.UserFurniture.RotationY = rot;

            if (f.IsOwnedFurniture)
            {
                f.UserFurniture.Save();
            }
        }

        /// <summary>
        /// Stores what the piece is attached to. AddFurnituresByBoutiqueId relies on AttachedToId 0
        /// to load free-standing pieces first.
        /// </summary>
        public void SaveAttachedTo(OmgFurniture f, int attachedTo)
        {
            if (f == null || f.UserFurniture == null)
            {
                return;
            }

            f.UserFurniture.AttachedToId = attachedTo;

            if (f.IsOwnedFurniture)
            {
                f.UserFurniture.Save();
            }
        }

        /// <summary>
        /// Stores the wall-attachment flag under the same save rule.
        /// </summary>
        public void SaveIsWallAttachedTo(OmgFurniture f, bool isWallAttachedTo)
        {
            if (f == null || f.UserFurniture == null)
            {
                return;
            }

            f.UserFurniture.IsWallAttachedTo = isWallAttachedTo;

            if (f.IsOwnedFurniture)
            {
                f.UserFurniture.Save();
            }
        }
        /// <summary>
        /// Stores the four texture tiling and offset components from x, y, z and w under the same
        /// save rule.
        /// </summary>
        public void SaveTextureTilingAndOffset(OmgFurniture f, Vector4 textureTilingAndOffset)
        {
            if (f == null || f.UserFurniture == null)
            {
                return;
            }

            f.UserFurniture.TextureTilingAndOffsetX = textureTilingAndOffset.x;
            f.UserFurniture.TextureTilingAndOffsetY = textureTilingAndOffset.y;
            f.UserFurniture.TextureTilingAndOffsetZ = textureTilingAndOffset.z;
            f.UserFurniture.TextureTilingAndOffsetW = textureTilingAndOffset.w;

            if (f.IsOwnedFurniture)
            {
                f.UserFurniture.Save();
            }
        }

        /// <summary>
        /// Switches the piece to the color at colorIndex. It returns null and changes nothing when
        /// the wrapper is null or GetColor finds no color for the index. The record takes its color
        /// id from FurnitureColorList at the same index and is saved only when the piece is owned.
        /// </summary>
        public FurnitureColor ChangeColor(OmgFurniture f, int colorIndex)
        {
            if (f == null)
            {
                return null;
            }

            FurnitureColor newColor = f.GetColor(colorIndex);
            if (newColor == null)
            {
                return null;
            }

            if (f.UserFurniture != null)
            {
                f.UserFurniture.FurnitureColorId = f.FurnitureInfo.FurnitureColorList[colorIndex].FurnitureColorId;
                if (f.IsOwnedFurniture)
                {
                    f.UserFurniture.Save();
                }
            }
            return newColor;
        }

        /// <summary>
        /// Turns a placeholder into owned furniture, first clearing its cleanup time so it starts
        /// clean. Null and already owned pieces are ignored.
        /// </summary>
        void ChangePlaceHolderToOwned(OmgFurniture f)
        {
            if (f == null || f.IsOwnedFurniture)
            {
                return;
            }
            f.UserFurniture.NextCleanUpTime = 0;
            f.ChangeToOwned();
        }

        /// <summary>
        /// Marks an owned piece as waiting for cleanup by setting NextCleanUpTime to the current
        /// GameTime on both the record and the wrapper, then saving. Elsewhere, a NextCleanUpTime
        /// of 0 is treated as clean. Null and placeholder pieces are ignored.
        /// </summary>
        public void SetFurnitureCleanUpNow(OmgFurniture f)
        {
            if (f == null || f.IsPlaceHolder)
            {
                return;
            }

            f.UserFurniture.NextCleanUpTime = UserDataService.GameTime;
            f.NextCleanUpTime = f.UserFurniture.NextCleanUpTime;

            f.UserFurniture.Save();
        }

        /// <summary>
        /// Collects the cleanup the piece has pending and returns the reward. Three parts are
        /// checked independently: register coins in OfflineCoinGain, the sold-out product, and dirt
        /// on the furniture. Coin amounts pass through the VIP bonus functions; XP is taken as is.
        /// A null piece gives an empty reward.
        /// </summary>
        public UserDataService.Reward ClearFurniture(OmgFurniture f)
        {
            UserDataService.Reward reward = new UserDataService.Reward();
            if (f == null)
            {
                return reward;
            }

            // The coins credited by AddSellCoinToRegister are paid out with the VIP cleanup bonus
            // and reset to 0.
            if (f.HasOfflineCleanUp())
            {
				reward.OfflineCoinGain = UserDataService.cleaupCoinsBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, f.UserFurniture.OfflineCoinGain);
                f.UserFurniture.OfflineCoinGain = 0;
            }

            // The product's cleanup reward is granted, and every product and stock field is
            // cleared on both the wrapper and the record, leaving the piece empty and clean.
            if (f.HasProductCleanUp())
            {
				reward.AssetCleanUpCoinGain = UserDataService.soldBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, f.UserFurniture.Product.CleanUpCoinGain);
                reward.AssetCleanUpXpGain = f.UserFurniture.Product.CleanUpXpGain;

                f.OnSaleProductId = 0;
                f.OnSaleQuantity = 0;
                f.OnSaleMaxQuantity = 0;

                f.UserFurniture.Product = null;
                f.UserFurniture.ProductId = 0;
                f.UserFurniture.Quantity = 0;
                f.UserFurniture.MaxQuantity = 0;

                f.UserFurniture.NextCleanUpTime = 0;
                f.NextCleanUpTime = f.UserFurniture.NextCleanUpTime;
            }

            // Dirty furniture pays the definition's cleanup coins and XP and becomes clean.
            if (f.HasFurnitureCleanUp())
            {
				reward.FurnitureCleanUpCoinGain = UserDataService.cleaupCoinsBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, f.FurnitureInfo.CleanUpCoinGain);
                reward.FurnitureCleanUpXpGain = f.FurnitureInfo.CleanUpXpGain;

                f.UserFurniture.NextCleanUpTime = 0;
                f.NextCleanUpTime = f.UserFurniture.NextCleanUpTime;
            }

            // All changes above are persisted in one save, and only for owned pieces.
            if (f.IsOwnedFurniture)
            {
                f.UserFurniture.Save();
            }

            return reward;
        }

        /// <summary>
        /// Cache of OmgDisplayFurniture keyed by furniture id. Entries are created on first request
        /// and kept for the service's lifetime.
        /// </summary>
        private System.Collections.Generic.Dictionary<int, OmgDisplayFurniture> _displayFurnitureInfoDictionary = new System.Collections.Generic.Dictionary<int, OmgDisplayFurniture>();

        /// <summary>
        /// Returns the cached display info for f, creating it once with GetFurnitureOnMapCount as
        /// the counting callback. Entries are keyed by FurnitureId only, so a later call with a
        /// different Furniture object of the same id gets the first entry.
        /// </summary>
        public OmgDisplayFurniture GetOrCreateDisplayFurnitureInfoDictionary(Furniture f)
        {
            if (!_displayFurnitureInfoDictionary.ContainsKey(f.FurnitureId))
            {
                OmgDisplayFurniture value = new OmgDisplayFurniture(f, GetFurnitureOnMapCount );
                _displayFurnitureInfoDictionary[f.FurnitureId] = value;
            }
            return _displayFurnitureInfoDictionary[f.FurnitureId];
        }

        /// <summary>
        /// Counts saved copies of a definition across all boutiques.
        /// </summary>
        public int GetFurnitureOnMapCount(int furnitureId)
        {
            return UserDataService.UserFurnitureList.Where(x => x.FurnitureId == furnitureId).Count();
        }

        #endregion


        #region mannequin

        /// <summary>
        /// Equips item on the piece's mannequin view and returns the items now worn. The view is
        /// used without a null check, so the piece must have a registered view with an
        /// EquipmentController.
        /// </summary>
        public Item[] EquipMannequinItem(OmgFurniture furniture, Item item)
        {
            FurnitureView fv = GetFurnitureView(furniture);
            fv.EquipmentController.EquipItemChecked(item);
            return fv.EquipmentController.GetEquippedItems();
        }

        /// <summary>
        /// Replaces the worn items on the view. Does nothing when the view or its controller is
        /// missing.
        /// </summary>
        public void SyncMannequin(OmgFurniture furniture, IEnumerable<Item> items)
        {
            FurnitureView fv = GetFurnitureView(furniture);
            if (fv != null && fv.EquipmentController != null)
            {
                fv.EquipmentController.SyncItems(items);
            }
        }

        /// <summary>
        /// Unequips item and returns the items still worn. Like EquipMannequinItem, it expects a
        /// registered view.
        /// </summary>
        public Item[] UnequipMannequinItem(OmgFurniture furniture, Item item)
        {
            FurnitureView fv = GetFurnitureView(furniture);
            fv.EquipmentController.UnequipItem(item);
            return fv.EquipmentController.GetEquippedItems();
        }

        /// <summary>
        /// Turns a record's saved worn list into Item objects, skipping ids that GetItem does not
        /// resolve.
        /// </summary>
        public IEnumerable<Item> GetAllMannequinEquippedItems(int userFurnitureId)
        {
            System.Collections.Generic.List<Item> r = new System.Collections.Generic.List<Item>();
            var uMannequinWornList = UserDataService.GetUserMannequinWornItemList(userFurnitureId);
            foreach (var uw in uMannequinWornList)
            {
                var item = UserDataService.GetItem(uw.ItemId);
                if (item != null)
                {
                    r.Add(item);
                }
            }
            return r;
        }
        #endregion


        #region

        /// <summary>
        /// Refreshes the buttons of registers that have a view, after coins were added to them.
        /// </summary>
        public void RefreshRegisterState()
        {
            foreach (var f in _registerList)
            {
                var fv = GetFurnitureView(f);
                if (fv != null)
                {
                    fv.ViewModel.UpdateButton();
                }
            }
        }

        /// <summary>
        /// Owned racks in FurnitureList, counted fresh on each read. Bound views learn of changes
        /// through RefreshOccupiedFurniture.
        /// </summary>
        public int CurrentRacksOnBoutique
        {
            get
            {
                return GetOccupiedCapacity(GameController.Instance.CurrentBoutiqueId, (int)FurnitureType.TypeIds.rack);
            }
        }

        /// <summary>
        /// Owned tables in FurnitureList, counted and announced the same way as the racks.
        /// </summary>
        public int CurrentTablesOnBoutique
        {
            get
            {
                return GetOccupiedCapacity(GameController.Instance.CurrentBoutiqueId, (int)FurnitureType.TypeIds.table);
            }
        }

        /// <summary>
        /// Raises change notifications for the derived counts. 0 refreshes both, the rack or table
        /// id refreshes its own count, and any other id refreshes nothing.
        /// </summary>
        public void RefreshOccupiedFurniture(int furnitureTypeId = 0)
        {
            if (furnitureTypeId == 0)
            {
                RaisePropertyChanged(() => CurrentRacksOnBoutique);
                RaisePropertyChanged(() => CurrentTablesOnBoutique);
            }
            else if (furnitureTypeId == (int)FurnitureType.TypeIds.rack)
            {
                RaisePropertyChanged(() => CurrentRacksOnBoutique);
            }
            else if (furnitureTypeId == (int)FurnitureType.TypeIds.table)
            {
                RaisePropertyChanged(() => CurrentTablesOnBoutique);
            }
        }

        /// <summary>
        /// Price of the next capacity step. x is the current capacity plus one, and the price is
        /// CapacityCostFactor1 + x × CapacityCostFactor2 × 40, floored at 0. A capacity of 4 with
        /// factors 100 and 5 gives x = 5 and 100 + 5 × 5 × 40 = 1100.
        /// </summary>
        public int GetUpgradeCapacityCost(int boutiqueId, int furnitureTypeId)
        {

            Boutique boutique = UserDataService.GetBoutique(boutiqueId);

            var x = GetCurrentMaxCapacity(boutiqueId, furnitureTypeId) + 1;
            int f0 = boutique.CapacityCostFactor1;
            int f1 = boutique.CapacityCostFactor2;

            return Mathf.Max(0, f0 + x * f1 * FurnitureCapacityMasterFactor);
        }

        /// <summary>
        /// True while owned pieces of the type are fewer than the current boutique's capacity. With
        /// no user boutique record the capacity is 0, so nothing is available.
        /// </summary>
        public bool HaveAvailableCapacity(int furnitureTypeId)
        {
            int occupyCapacity = GetOccupiedCapacity(GameController.Instance.CurrentBoutiqueId, furnitureTypeId);
            int maxCapacity = GetCurrentMaxCapacity(GameController.Instance.CurrentBoutiqueId, furnitureTypeId);
            return occupyCapacity < maxCapacity;
        }

        /// <summary>
        /// Counts owned wrappers of the type in FurnitureList, which holds the furniture loaded by
        /// AddFurnituresByBoutiqueId.
        /// </summary>
        public int GetOccupiedCapacity(int boutiqueId, int furnitureTypeId)
        {
            return FurnitureList.Count(x => x.IsOwnedFurniture && x.FurnitureTypeId == furnitureTypeId);
        }

        /// <summary>
        /// Rack and table capacities come from the user boutique record. Any other type has no
        /// limit, reported as int.MaxValue. A missing record gives 0.
        /// </summary>
        public int GetCurrentMaxCapacity(int boutiqueId, int furnitureTypeId)
        {
            UserBoutique ub = UserDataService.GetUserBoutiqueByBoutiqueId(boutiqueId);
            if (ub == null)
            {
                return 0;
            }

            switch (furnitureTypeId)
            {
                case (int)FurnitureType.TypeIds.rack:
                    {
                        return ub.RackCapacity;
                    }
                case (int)FurnitureType.TypeIds.table:
                    {
                        return ub.TableCapacity;
                    }
            }

            return int.MaxValue;
        }

        /// <summary>
        /// One above the current capacity. A capacity of 0 or int.MaxValue is returned unchanged.
        /// </summary>
        public int GetNextMaxCapacity(int boutiqueId, int furnitureTypeId)
        {
            int maxCapacity = GetCurrentMaxCapacity(boutiqueId, furnitureTypeId);
            if (maxCapacity == 0)
            {
                return 0;
            }

            if (maxCapacity < int.MaxValue)
            {
                return maxCapacity + 1;
            }

            return int.MaxValue;
        }

        /// <summary>
        /// Buys one capacity step with coins. The base price is adjusted for the VIP level. On a
        /// successful spend, the capacity rises and the occupied counts are re-announced so bound
        /// views update.
        /// </summary>
        public void BuyFurnitureCapacity(int boutiqueId, int furnitureTypeId)
        {
            int purchaseCost = UserDataService.getVipUpgradeCapacityCost(UserDataService.CurrentVIPLevelConfig.VipLevel, GetUpgradeCapacityCost(boutiqueId, furnitureTypeId));
            Debug.Log("BuyFurnitureCapacity:   original Price: " + GetUpgradeCapacityCost(boutiqueId, furnitureTypeId) + " New Price: " + purchaseCost);
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, purchaseCost, (success) =>
            {
                if (success)
                {
                    IncreaseFurnitureCapacity(boutiqueId, furnitureTypeId, purchaseCost);
                    RefreshOccupiedFurniture();
                }
            }, TransactionPlace.FURNITURE_CAP_BUY);
        }

        /// <summary>
        /// Raises a rack or table capacity by one through GetNextMaxCapacity and saves the user
        /// boutique. It reports the new value to analytics and logs a coins-out transaction that
        /// carries the new capacity and the boutique name. Does nothing when the user boutique
        /// record is missing.
        /// </summary>
        protected void IncreaseFurnitureCapacity(int boutiqueId, int furnitureTypeId, int purchaseCost)
        {

            Boutique boutique = UserDataService.GetBoutique(boutiqueId);
            UserBoutique userBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(boutiqueId);
            if (userBoutique == null)
            {
                return;
            }
            
            StatisticsService.TransactionSubSubType subSubType = StatisticsService.TransactionSubSubType.none;
            int to = 0;
            switch (furnitureTypeId)
            {
                case (int)FurnitureType.TypeIds.rack:
                    {
                        userBoutique.RackCapacity = GetNextMaxCapacity(boutiqueId, furnitureTypeId);
                        userBoutique.Save();
                        subSubType = StatisticsService.TransactionSubSubType.rack;
                        to = userBoutique.RackCapacity;
                        TenjinService.SendEvent("Add_Rack_Capacity_"+boutique.BoutiqueNameShort, userBoutique.RackCapacity);
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("RackCapacity", UserDataService.UserData.UserLevel, purchaseCost);
                        break;
                    }
                case (int)FurnitureType.TypeIds.table:
                    {
                        userBoutique.TableCapacity = GetNextMaxCapacity(boutiqueId, furnitureTypeId);
                        userBoutique.Save();
                        subSubType = StatisticsService.TransactionSubSubType.table;
                        to = userBoutique.TableCapacity;
                        TenjinService.SendEvent("Add_Table_Capacity_" + boutique.BoutiqueNameShort, userBoutique.TableCapacity);
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("TableCapacity", UserDataService.UserData.UserLevel, purchaseCost);
                        break;
                    }
            }
            // The capacity statistic increases once for each call that passes the record check.
            UserDataService.UserStatLogger.TotalRackTablesCapacity = UserDataService.UserStatLogger.TotalRackTablesCapacity + 1;

            StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out,
                StatisticsService.TransactionSubType.table_rack_capacity, subSubType,
                purchaseCost, 0, string.Empty, to, boutique.BoutiqueName);
        }

        public void OnUpgrade()
        {

        }

        #endregion
    }
}
