/*
 * Holds the quest-event cache, the mystery-box pick count and timer, bonus ticket awards, and the
 * daily special selection for the user data service. DailySpecialItems builds the daily special
 * set lazily. It either restores the ids saved in user config for the current server date, or
 * picks up to four eligible products and customizations with a generator seeded by that date. It
 * then saves the date and ids, so later reads that day get the same set. The on-sale checks,
 * discount and cost methods read that set and the saved date, and the mystery and special-deal
 * checks feed its eligibility filter. Current time is the server start time plus the seconds since
 * return, while ticket timers use UnbiasedTime in UTC.
 */
using System;
using System.Collections.Generic;
using SQLite;
using EvdaFen;
using EvdaFen.Data;
using System.Linq;
using Cirrious.CrossCore;
using SellaZo.Services;
using UnityEngine;
using UnityExtensions;

using System.Globalization;
using SellaZo.Models.DB;

public partial class UserDataService: IDataAccessObject
{
    #region QuestEvent Logic
    
    /// <summary>
    /// Loads every QuestEvent row once on first read and keeps them keyed by QuestEventId. Later
    /// reads reuse that dictionary, so rows added afterwards are not seen while _QuestEvent is set.
    /// ToDictionary throws if two rows share an id.
    /// </summary>
    public Dictionary<int,QuestEvent> QuestEvent
    {
        get
        {
            if (_QuestEvent == null)
            {
                _QuestEvent = (from x in GetQuestEventTable() select x).ToDictionary(x=>x.QuestEventId, x=>x);
            }
            return _QuestEvent;
        }
    }
    
    public ITableQuery<QuestEvent> GetQuestEventTable()
    {
        return Connection.Table<QuestEvent>();
    }

    /// <summary>
    /// Returns null rather than throwing when the id is not in the cached dictionary; the first
    /// call loads the cache.
    /// </summary>
    public QuestEvent GetQuestEvent(int id)
    {
        if (QuestEvent.ContainsKey(id))
        {
            return QuestEvent[id];
        }
        
        return null;
    }
    
    /// <summary>
    /// Queries the quest table on each call rather than a cache, so the result reflects the current
    /// rows.
    /// </summary>
    public List<Quest> GetQuestsByQuestEvent(int quest_event_id)
    {
        return   GetQuestTable().Where(x=>x.QuestEventId==quest_event_id).ToList();
    }
    
    #endregion
    #region Random Log
    
    /// <summary>
    /// Walks the user's unlock entries and keeps those of type "item" whose Item resolves and sits
    /// in catId. Without ignoreNuxItem the first such item returns true. With it, the item also
    /// needs a Product that is not a NUX early item and whose daily limited date prints the same as
    /// DateTime.MinValue, meaning it has no daily date; otherwise the search goes on.
    /// </summary>
    public bool HasUnlockedItemInCategory(int catId, bool ignoreNuxItem = false)
    {
        for (int i = 0; i < UserUnlockItemDict.Count; i++)
        {
            UserUnlockItem unlockItem = UserUnlockItemDict.ElementAt(i).Value;
            if (unlockItem.UnlockType == "item")
            {
                Item item = GetItem(unlockItem.UnlockId);
                if (item!=null)
                {
                    if (item.CategoryId == catId)
                    {
                        if (ignoreNuxItem)
                        {
                            Product product = GetProductByItemId(item.ItemId);
                            if (product!=null&&!product.IsNUXEarlyItem&&product.GetDailyLimitedDate().ToString()==System.DateTime.MinValue.ToString())
                            {
                                return true;
                            }
                        }
                        else
                        {
                            return true;
                        }
                    }
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Same walk as HasUnlockedItemInCategory but over "furniture" entries, matching on
    /// FurnitureTypeId; entries whose furniture does not resolve are skipped.
    /// </summary>
    public bool HasUnlockedFurnitureInCategory(int furnitureTypeId)
    {
        for (int i = 0; i < UserUnlockItemDict.Count; i++)
        {
            UserUnlockItem unlockItem = UserUnlockItemDict.ElementAt(i).Value;
            if (unlockItem.UnlockType == "furniture")
            {
                Furniture furniture = GetFurniture(unlockItem.UnlockId);
                if (furniture != null)
                {
                    if (furniture.FurnitureTypeId == furnitureTypeId)
                        return true;
                }
            }
        }
        return false;
    }

    /// <summary>
    /// Reads the base pick count from general config on first use; a negative backing value marks
    /// it as not loaded yet. int.Parse throws if the config text is not an integer.
    /// </summary>
    private int _MysteryBoxPickBase{
        get
        {
            if (_mysteryBoxPickBase < 0)
            {
                _mysteryBoxPickBase = int.Parse(GetGeneralConfigValue(GeneralConfigType.MysteryBoxPickPerPeriodBase));
            }
            return _mysteryBoxPickBase;
        }
    }

    /// <summary>
    /// Loaded the same way; MaxMysteryPick adds this only on Saturday and Sunday.
    /// </summary>
    private int _MysteryBoxExtraForWeek{
        get
        {
            if (_mysteryBoxExtraForWeek < 0)
            {
                _mysteryBoxExtraForWeek = int.Parse(GetGeneralConfigValue(GeneralConfigType.MysteryBoxExtraForWeekend));
            }
            
            return _mysteryBoxExtraForWeek;
        }
    }

    public int  MaxMysteryPick
    {
        get{
            // The weekday comes from the server start time advanced by the seconds since return,
            // not from the device clock.
            DayOfWeek nowDay = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).DayOfWeek;
            int extraForWeek = (nowDay == DayOfWeek.Saturday || nowDay == DayOfWeek.Sunday) ? _MysteryBoxExtraForWeek : 0; 
            // For example, a base of 3, a VIP extra of 1 and a weekend extra of 2 give 6 picks on
            // a Saturday and 4 on a Tuesday.
            return _MysteryBoxPickBase + CurrentVIPLevelConfig.ExtraGachaPick + extraForWeek;
        }
    }

    /// <summary>
    /// Sets the user's picks to MaxMysteryPick and saves. With refreshDate the timer also restarts
    /// from now, instead of waiting for CheckAndUpdateNextGachaDate to move it.
    /// </summary>
    public void RefillMysteryPicks(bool refreshDate = false)
    {
        GameController.Instance.Log("RefillMysteryPicks");
        if (refreshDate) 
        {
            // Seconds from the old next-box date to now; negative when the refill happens before
            // the timer ran out. It is logged with the new date as the speed_up event.
            double previousGacha = (EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn) - UserData.NextMysteryBoxDate).TotalSeconds;

            UserData.NextMysteryBoxDate = EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn).AddHours(MysteryService.TimePeriod);

            StatisticsService st = Mvx.Resolve<StatisticsService>();
            st.LogMysteryUpdateTime("speed_up", EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn), 
                                    UserData.NextMysteryBoxDate, (int)previousGacha);
        }
        UserData.MysteryBoxPick = MaxMysteryPick;
        UserData.Save();
    }

    /// <summary>
    /// Asks for server time and does its work in the callback. If the mystery service is still
    /// waiting to initialize or no next date was stored, it calls InitializeMysteryBox. Otherwise,
    /// once the stored next date has passed, it moves that date to the next period boundary,
    /// refills picks and refreshes boxes. callBack then runs with the server time in every case.
    /// </summary>
    public void CheckAndUpdateNextGachaDate(Action<System.DateTime> callBack = null)
    {
        GameController.Instance.Log("CheckAndUpdateNextGachaDate next: "+UserData.NextMysteryBoxDate);
        EvdaFen.GameTime.GetServerTime("CheckAndUpdateMystery", (System.DateTime serverTime)=>
                               {
            if (GameController.Instance.MysteryService.WaitingToInitialize || System.DateTime.MinValue.ToString().Equals(UserData.NextMysteryBoxDate.ToString()))  // waiting for mystery to be initialized
            {
                GameController.Instance.MysteryService.InitializeMysteryBox();
            }
            else
            {
                // total is how far the server time is past the stored next date; a negative value
                // means the timer is still running and nothing changes.
                double total = (serverTime - UserData.NextMysteryBoxDate).TotalSeconds;
                GameController.Instance.Log("CheckAndUpdateNextGachaDate finish: "+total);
                if ((int)total >= 0)
                {
                    int totalSec = (int)(MysteryService.TimePeriod * 3600);
                    TimeSpan span = serverTime - UserData.NextMysteryBoxDate;
                    
                    // Time left until the next boundary, counting whole periods from the old date.
                    // For example, with a period of 8 hours and a span of 10 hours, 10 % 8 = 2, so
                    // calcHours = 6 and totalSec2 = 21600.
                    double calcHours = MysteryService.TimePeriod - span.TotalHours % MysteryService.TimePeriod;
                    
                    int totalSec2 = (int)(calcHours*3600);
                    GameController.Instance.LogWarning("total hours: "+span.TotalHours+"\ncalculatedHours: "+calcHours+"\ntotalSec: "+totalSec2+ "\npercent: "+(span.TotalHours%MysteryService.TimePeriod));
                    TimeSpan calcTime = new TimeSpan(0, 0, totalSec2);
                    GameController.Instance.LogWarning(string.Format("server time: {0}\nNextBoxDate: {1}\n span: {2}\ncalculated: {3}", serverTime, UserData.NextMysteryBoxDate, span, calcTime));
                    
                    if (System.DateTime.MinValue.ToString().Equals(UserData.NextMysteryBoxDate.ToString()))
                    {
                        GameController.Instance.LogWarning("Initial Gacha Timer");
                        totalSec2 = totalSec;
                    }
                    
                    // A remainder just under one period can truncate to 0 seconds, and the full
                    // period is used then. The next check caps the wait at one period, so the new
                    // date is at most one period plus a second ahead.
                    if (totalSec2 == 0)
                    {
                        totalSec2 = totalSec;
                    }
                    
                    if (totalSec2 > totalSec)
                    {
                        totalSec2 = totalSec;
                    }
                    
                    // The stored date is one second later than the value written to the log below.
                    UserData.NextMysteryBoxDate = serverTime.AddSeconds(totalSec2 + 1);
                    GameController.Instance.LogWarning("set to: "+serverTime.AddSeconds(totalSec2)+ " sec: "+totalSec2);
                    // Called without refreshDate so the date set above is kept.
                    RefillMysteryPicks(); 
                    GameController.Instance.MysteryService.RefreshBoxes(9);

                    //Logging
                    StatisticsService st = Mvx.Resolve<StatisticsService>();
                    st.LogMysteryUpdateTime("normal", serverTime, UserData.NextMysteryBoxDate, (int)total);
                }
            }
            
            if (callBack != null)
            {
                callBack(serverTime);
            }
        }, false);
    }

    /// <summary>
    /// Created once, seeded with the whole seconds elapsed since 1 January of the current UTC year.
    /// The ticket methods below share it, so their draws come from one sequence.
    /// </summary>
    public System.Random Random{
        get{
            if (_Random == null)
            {
                double randomSlot =(System.DateTime.UtcNow.Subtract(new System.DateTime(System.DateTime.UtcNow.Year,1,1))).TotalSeconds;
                int time = (int)randomSlot;
                _Random = new System.Random(time);
            }
            return _Random;
        }
    }

    /// <summary>
    /// Returns 0 while the mystery feature is locked, and 0 before the stored cleanup date. Once
    /// that date has passed in UnbiasedTime UTC, it schedules the next one 48 to 120 hours ahead,
    /// saves, and awards tickets; Next excludes its upper bound.
    /// </summary>
    public int GetTicketFromCleanup(){
        if (GameController.Instance.IsMysteryLocked)
            return 0;

        int value = 0;
        if (UserData.NextCleanupTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
        {
            UserData.NextCleanupTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(48, 121));
            UserData.Save();
            // Next(1, 2) can only return 1.
            value = Random.Next(1, 2);
        }
        return value;
    }

    /// <summary>
    /// The amount comes from assistTicketBonus, behind the same lock check as the other ticket
    /// sources.
    /// </summary>
    public int GetTicketFromAssist(OmgCharacter c)
    {
        if (GameController.Instance.IsMysteryLocked)
            return 0;

        int value = 0;
        value = assistTicketBonus(c);
        return value;
    }
    
    /// <summary>
    /// Same pattern as GetTicketFromCleanup with its own stored date: a 48 to 120 hour cooldown and
    /// an award of 1.
    /// </summary>
    public int GetTicketFromVote()
    {
        if (GameController.Instance.IsMysteryLocked)
            return 0;

        int value = 0;
        if (UserData.NextVoteTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
        {
            UserData.NextVoteTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(48, 121));
            UserData.Save();
            value = Random.Next(1, 2);
        }
        return value;
    }

    /// <summary>
    /// Shorter cooldown of 12 to 52 hours; the award is 1 or 2, since Next(1, 3) excludes 3.
    /// </summary>
    public int GetTicketFromSpendGem()
    {
        if (GameController.Instance.IsMysteryLocked)
            return 0;

        int value = 0;
        if (UserData.NextSpendGemTicketDate < UnbiasedTime.Instance.Now(true).ToUniversalTime())
        {
            UserData.NextSpendGemTicketDate = UnbiasedTime.Instance.Now(true).ToUniversalTime().AddHours(Random.Next(12, 53));
            UserData.Save();
            value = Random.Next(1, 3);
        }
        return value;
    }

    #endregion

    /// <summary>
    /// True when the item belongs to a mystery set or is a mystery reward. DailySpecialItems uses
    /// this to keep such items out of its random picks.
    /// </summary>
    public bool IsMysteryItem(UnlockTypeEnum type, int itemId)
    {
        MysterySet set = GameController.Instance.MysteryService.GetMysterySet(type, itemId);
        if (set != null)
        {
            return true;
        }

        return GameController.Instance.MysteryService.IsRewardItem(type, itemId);
    }

    /// <summary>
    /// An item counts here whenever GetSpecialDealContent finds content for its type and id.
    /// </summary>
    public bool IsSpecialDealOrVIPItem(UnlockTypeEnum type, int itemId)
    {
        SpecialDealContent contentList = GetSpecialDealContent(type, itemId);
        if (contentList != null)
        {
            return true;
        }
        
        return false;
    }
    
    

    /// <summary>
    /// Matches only itemId against each contest whose great reward type is "item"; the type
    /// argument takes no part in the check.
    /// </summary>
    public bool IsContestRewarditem(UnlockTypeEnum type, int itemId)
    {
        return ( (from x in GameController.Instance.ContestService.ContestDictionary.Select(x => x.Value) where(x.RewardGreatValue == itemId && x.RewardGreatType=="item") select x).FirstOrDefault() != null); 
    }
    
    public string DailySpecialDateFormat
    {
        get
        {
            return dailySpecialDateFormat;
        }
    }

    public bool IsDailySpecialItemAvailable
    {
        get
        {
            // Reading DailySpecialItems may build and save the day's set as a side effect.
            return DailySpecialItems!=null&&DailySpecialItems.Count>0;
        }
    }

    public bool IsWaitingToShowDailyPanelForToday
    {
        set{
            // Backed by user config so the flag outlives the session; DailySpecialItems sets it to
            // true each time it generates a new set.
            UserConfigService.Instance.SetBool(UserConfigKey.IsWaitingToShowDailyPanelForToday, value);
        }
        get
        {
            return UserConfigService.Instance.GetBool(UserConfigKey.IsWaitingToShowDailyPanelForToday, false);
        }
    }

    public bool IsWaitingToShowDailyDressupPanelForToday
    {
        set{
            UserConfigService.Instance.SetBool(UserConfigKey.IsWaitingToShowDailyDressupPanelForToday, value);
        }
        get
        {
            return UserConfigService.Instance.GetBool(UserConfigKey.IsWaitingToShowDailyDressupPanelForToday, false);
        }
    }

    public TimeSpan DailySpecialTimeRemaining
    {
        get
        {
            // Result is the time from the current server time to AddADay applied to the saved sale
            // date, and is negative once that moment has passed. If nothing is saved or the text
            // does not match dailySpecialDateFormat, ParseExact throws, the stack is logged and
            // zero is returned.
            string lastTodayDate = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemDate, string.Empty);
            try
            {
                DateTime date = System.DateTime.ParseExact(lastTodayDate, dailySpecialDateFormat, CultureInfo.InvariantCulture);
                DateTime outDateDate = date.AddADay();
                
                return outDateDate.Subtract(EvdaFen.GameTime.StartGameServerTime.AddSeconds(EvdaFen.GameTime.TimeSinceReturn));
            }
            catch (Exception ex)
            {
                Debug.LogError(ex.StackTrace);
                return new TimeSpan(0);
            }
        }
    }

    public Dictionary<int, IDressupObject> DailySpecialItems
    {
        get
        {
		    // While daily specials are locked, or server time is not ready, an empty dictionary is
		    // returned without caching, so a later read tries again.
		    if (GameController.Instance.IsDailySpecialLocked)
			    return new Dictionary<int, IDressupObject>();

            if (_DailySpecialItems != null)
            {
                return _DailySpecialItems;
            }

            if (!EvdaFen.GameTime.IsStartGameServerTimeReady)
            {
                return new Dictionary<int, IDressupObject>();
            }

            _DailySpecialItems = new Dictionary<int, IDressupObject>();
            string serverDate = EvdaFen.GameTime.StartGameServerTime.ToString(dailySpecialDateFormat);
            string lastSaleDate = UserConfigService.Instance.GetString(UserConfigKey.LastSaleItemDate, string.Empty);
            // If the server date matches the saved one, the set is rebuilt from the saved ids
            // instead of picked again, so the selection stays fixed for that day.
            if (serverDate == lastSaleDate) //check same day
            {
                System.Collections.ArrayList lastItems = UserConfigService.Instance.GetArrayList(UserConfigKey.LastSaleItemList, new System.Collections.ArrayList());
                if (lastItems.Count > 0) //check item size
                {
                    foreach (object itemId in lastItems) //make sure id is valid
                    {
                        // Each saved id is resolved as a product, then as a customization, then as
                        // a contest reward wrapped in a CurrentlyWornItem. Ids that resolve to
                        // nothing are dropped, and id 0 is skipped.
                        int itemid = int.Parse(itemId.ToString());
                        
                        if(itemid == 0)
                            continue;
                        
                        IDressupObject dressobj = (IDressupObject)GetProductByItemId(itemid);
                        if (dressobj == null)
                        {
                            dressobj = (IDressupObject)GetYouCustomizationByItemId(itemid);
                        }
                        
                        // contest reward item
                        if (dressobj == null && IsContestRewarditem(UnlockTypeEnum.Item, itemid))
                        {
                            DressupViewModel.CurrentlyWornItem wornItem = new DressupViewModel.CurrentlyWornItem();
                            wornItem.Item = GetItem(itemid);
                            dressobj = wornItem as IDressupObject;
                        }
                        
                        
                        if (dressobj != null)
                        {
                            if (!_DailySpecialItems.ContainsKey(dressobj.GetItemId()))
                            {
                                _DailySpecialItems.Add(dressobj.GetItemId(), dressobj);
                            }
                        }
                    }

                    // Returned even if no saved id resolved; only an empty saved list falls
                    // through to a fresh pick.
                    return _DailySpecialItems;
                }
            }

            // The seed is the formatted date parsed as an integer, so every build on the same
            // server date with the same candidate list picks the same items. int.Parse throws if
            // the format yields anything but digits.
            int dateSeed = int.Parse(serverDate);
            System.Random rnd = new System.Random(dateSeed);

            // Lazy queries over items already stamped with today's date; they are enumerated only
            // in the else branch below.
            IEnumerable<IDressupObject> discountProducts = from x in ProductList where(x.Value.DailyLimitedDate.ToString(dailySpecialDateFormat)==serverDate) select x.Value as IDressupObject;
            IEnumerable<IDressupObject> discountYouCustoms = from x in YouCustomizationDict where(x.Value.DailyLimitedDate.ToString(dailySpecialDateFormat)==serverDate) select x.Value as IDressupObject;

            // ingore meta items
            List<IDressupObject> dressupObjList = new List<IDressupObject>();

            // A candidate needs a positive item id and no daily date yet. It must be unlocked by
            // level and visible, and not owned, a mystery item, a special deal or VIP item. Quest,
            // quest-event or VIP minimums also exclude it. Customizations pass the same filter.
            var products = (from x in (from x in ProductList select x.Value) where(x.ItemId > 0 && !IsMysteryItem(x.UnlockType, x.ItemId)&&x.UnlockLevel<=UserData.UserLevel && !x.IsHidden && !HasUserUnlockItem(x) && x.UnlockQuestId==0 && !IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, x.ItemId) && x.QuestEventId== 0 && x.MinVipLevel == 0 && (x.DailyLimitedDate.ToString().Equals(System.DateTime.MinValue.ToString()))) select x as IDressupObject).ToList();
            var customs = (from x in (from x in YouCustomizationDict select x.Value) where(x.ItemId > 0 && (x.DailyLimitedDate.ToString().Equals(System.DateTime.MinValue.ToString())) && !IsMysteryItem(x.UnlockType, x.ItemId)&&x.UnlockLevel<=UserData.UserLevel && !x.IsHidden && !HasUserUnlockItem(x) && x.UnlockQuestId==0 && !IsSpecialDealOrVIPItem(UnlockTypeEnum.Item, x.ItemId) && x.QuestEventId == 0 && x.MinVipLevel == 0) select x as IDressupObject);
            dressupObjList.AddRange(products);
            dressupObjList.AddRange(customs);

            //Must get 4 items to display regardless
            int loopUntil;
            // Takes the smaller of the count and 4; for example, 6 candidates give 4 picks and 2
            // candidates give 2.
            if (dressupObjList.Count < 4)
            {
                loopUntil = dressupObjList.Count;
            }
            else
            {
                loopUntil = 4;
            }

            for (int i = 0; i < loopUntil; i++)
            {
                int index = rnd.Next(0, dressupObjList.Count);

                if (!_DailySpecialItems.ContainsKey(dressupObjList[index].GetItemId()))
                {
                    _DailySpecialItems.Add(dressupObjList[index].GetItemId(), dressupObjList[index]);
                }
                // Each pick is removed, so no candidate is chosen twice, and the leftovers feed
                // the branch below.
                dressupObjList.RemoveAt(index);
            }

            //generate random new items from available item lists instead of getting current discounted items
            if(RandomDailyNewItemIfNoItemToday)
            {
                //Must get 4 items to display regardless
                if (dressupObjList.Count < 4)
                {
                    loopUntil = dressupObjList.Count;
                }
                else
                {
                    loopUntil = 4;
                }
                
                // Picks up to four more from the leftovers. Each is stamped with the current UTC
                // date and saved, so it stops being a candidate on later builds. An object that is
                // neither Product nor YouCustomization is neither added nor removed.
                for (int i = 0; i < loopUntil; i++)
                {
                    int index = rnd.Next(0, dressupObjList.Count);
                    IDressupObject dressupObj = dressupObjList[index];

                    //check what dressupObj this is and update its DailyLimitedDate
                    bool found = false;
                    if (dressupObj is Product)
                    {
                        // The matching ProductList entry, found by product id, is the instance
                        // that gets stamped and saved.
                        Product product = (from x in (from x in ProductList select x.Value) where(x.ProductId==dressupObj.GetProductId ()) select x).FirstOrDefault();

                        product.DailyLimitedDate = System.DateTime.UtcNow;
                        product.Save();
                        found = true;
                    }
                    else if (dressupObj is YouCustomization)
                    {
                        // Customizations are matched by comparing SortId with YouCustomizationId.
                        YouCustomization youCustom = (from x in (from x in YouCustomizationDict select x.Value) where(x.YouCustomizationId==dressupObj.SortId) select x).FirstOrDefault();

                        youCustom.DailyLimitedDate = System.DateTime.UtcNow;
                        youCustom.Save();
                        found = true;
                    }

                    if (found)
                    {
                        if (!_DailySpecialItems.ContainsKey(dressupObj.GetItemId()))
                        {
                            _DailySpecialItems.Add(dressupObj.GetItemId(), dressupObj);
                        }
                        dressupObjList.RemoveAt(index);
                    }
                }                
            }else
            {
                //check for previous random items with o discount, in case there is no item is on sale today
                //these are the item that already have daily Set dates
                foreach (IDressupObject discountProductObject in discountProducts)
                {
                    if (!_DailySpecialItems.ContainsKey(discountProductObject.GetItemId()))
                    {
                        _DailySpecialItems.Add(discountProductObject.GetItemId(), discountProductObject);
                    }
                }
                foreach (IDressupObject discountCustomObject in discountYouCustoms)
                {
                    if (!_DailySpecialItems.ContainsKey(discountCustomObject.GetItemId()))
                    {
                        _DailySpecialItems.Add(discountCustomObject.GetItemId(), discountCustomObject);
                    }
                }
            }
            
            // The panel flags, saved date and id list are written only on this generating path.
            // The next read on the same date, including after a restart, therefore takes the
            // restore path.
            IsWaitingToShowDailyPanelForToday = true;
            IsWaitingToShowDailyDressupPanelForToday = true;
            UserConfigService.Instance.SetString(UserConfigKey.LastSaleItemDate, serverDate);
            UserConfigService.Instance.SetArrayList(UserConfigKey.LastSaleItemList, new System.Collections.ArrayList(_DailySpecialItems.Select(x=>x.Key).ToList()));

            return _DailySpecialItems;
        }
        set
        {
            // Assigning null makes the next read restore or rebuild the set.
            _DailySpecialItems = value;
        }
    }

    public bool IsDailyOnSaleItem(IDressupObject dressupObject)
    {
        // True only for an item in today's set that has no daily limited date. Dated items, such
        // as those stamped by the random branch of DailySpecialItems, return false.
        if (DailySpecialItems==null || DailySpecialItems.Count == 0) 
        {
            return false;
        }

        string serverDate = EvdaFen.GameTime.StartGameServerTime.ToString(dailySpecialDateFormat);
        if (IsDailyItem(dressupObject))
        {
            if (dressupObject.GetDailyLimitedDate().Equals (System.DateTime.MinValue)) 
            {
                return true;
            }
        }

        return false;
    }

    // checks item's local date and server date, true if item's local date doesn't match server date
    public bool IsOutDatedDailyTItem(IDressupObject dressupObject)
    {
        string timeStr = dressupObject.GetDailyLimitedDate().ToString();
        string minTimeStr = System.DateTime.MinValue.ToString();

        // Order matters: cheating users and undated items are never outdated, and a dated item
        // counts as outdated while server time is not ready.
        if (UserData.IsCheating)
            return false;

        if (timeStr.Equals (minTimeStr)) 
        {
            return false;
        }
        
        if (!EvdaFen.GameTime.IsStartGameServerTimeReady) 
        {
            return true;
        }

        string serverDate = EvdaFen.GameTime.StartGameServerTime.ToString(dailySpecialDateFormat);
        if (!dressupObject.GetDailyLimitedDate().ToString(dailySpecialDateFormat).Equals(serverDate))
        {
            return true;
        }
        return false;
    }

    //checks if the item is among the daily item for today
    public bool IsDailyItem(IDressupObject dressupObject)
    {
        if (DailySpecialItems == null) 
        {
            return false;
        }
        // Membership is by item id only, and reading DailySpecialItems may generate the day's set.
        if (DailySpecialItems.ContainsKey(dressupObject.GetItemId()))
        {
            return true;
        }
        
        return false;
    }
    
    //checks if the item is among the daily item for today
    public bool IsDailyItemForToday(IDressupObject dressupObject)
    {
        // Unlike IsDailyItem, this looks only at the item's own daily date, and returns false
        // until server time is ready.
        if (!EvdaFen.GameTime.IsStartGameServerTimeReady) {
            return false;
        }

        string serverDate = EvdaFen.GameTime.StartGameServerTime.ToString(dailySpecialDateFormat);
        if (dressupObject.GetDailyLimitedDate().ToString(dailySpecialDateFormat) == serverDate) { 
            return true;
        }
        
        return false;
    }

    public float GetDiscountPercent(IDressupObject dressupObject )
    {
        // The seed combines the saved sale date read as an int, or 0 when absent, with the item
        // id. The same item therefore gets the same discount on every call while that value stays
        // the same.
        int dateSeed = UserConfigService.Instance.GetInt(UserConfigKey.LastSaleItemDate, 0);
        System.Random random = new System.Random(dateSeed + dressupObject.GetItemId());
        // Draws 10 to 70 inclusive and rounds it to the nearest multiple of 5. For example, 37 / 5
        // = 7.4 rounds to 7, giving 35 and a return of 0.35.
        float percent = random.Next(10, 71);
        
        percent = (int)(System.Math.Round((percent / 5), MidpointRounding.AwayFromZero ) * 5 );;
        return percent/100;
    }

    public int GetDailySpecialCost(IDressupObject dressupObject, int normalCost)
    {
        // Forces the cost to 0 when one of the four known kinds has both of its costs at zero,
        // then applies the discount. Other types keep normalCost as passed.
        if (dressupObject is Product)
        {
            Product product = (Product)dressupObject;
            if (product.GemDesignCost == 0 && product.DesignCost == 0)
            {
                normalCost = 0;
            }
        }
        else if (dressupObject is YouCustomization)
        {
            YouCustomization youCustomization = (YouCustomization)dressupObject;
            if (youCustomization.GemCost == 0 && youCustomization.CoinCost == 0)
            {
                normalCost = 0;
            }
        }
        else if (dressupObject is Pose)
        {
            Pose pose = (Pose)dressupObject;
            if (pose.GemCost == 0 && pose.CoinCost == 0)
            {
                normalCost = 0;
            }
        }
        else if (dressupObject is Expression)
        {
            Expression expression = (Expression)dressupObject;
            if (expression.GemCost == 0 && expression.CoinCost == 0)
            {
                normalCost = 0;
            }
        }
        // For example, normalCost 200 with a 0.35 discount gives RoundToInt(200 * 0.65) = 130.
        return Mathf.RoundToInt(normalCost * (1-GetDiscountPercent(dressupObject)));
    }
    
}
