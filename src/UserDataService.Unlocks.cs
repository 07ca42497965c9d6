/*
 * Keeps the player's unlock state and related purchase data, reading SQLite tables through
 * Connection and holding several in lazily built in-memory dictionaries and lists. Lookups, adds
 * and removes for unlocked items and characters all go through their cache properties, so the
 * first access loads the whole table and later writes change both the stored row and the cached
 * entry, which must stay in step. Special deal and VIP reward code uses that cache to decide what
 * a purchase still grants, while IsLocked and GetUnlockItemCost combine it with user level, VIP
 * level and quest state to gate and price items.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using System.Collections;
using Debug = UnityEngine.Debug;

using SQLite;
using EvdaFen.Data;

using SellaZo.Models.DB;
using SellaZo.Services;
using SellaZo.Models;

public partial class UserDataService : IDataAccessObject, INotifyPropertyChanged
{
    #region Tables
    #region UserQuest
    /// <summary>
    /// Each table getter returns a new query over Connection. Rows are read only when the caller
    /// enumerates or filters it, and nothing is cached here.
    /// </summary>
    public ITableQuery<UserQuest> GetUserQuestTable()
    {
        return Connection.Table<UserQuest>();
    }
    #endregion

    #region UserTask
    public ITableQuery<UserTask> GetUserTaskTable()
    {
        return Connection.Table<UserTask>();
    }
    #endregion
    #region Achievement
    public ITableQuery<Achievement> GetAchievementTable()
    {
        return Connection.Table<Achievement>();
    }
    #endregion

    #region GeneralConfig
    public ITableQuery<GeneralConfig> GetGeneralConfigTable()
    {
        return Connection.Table<GeneralConfig>();
    }
    #endregion

    #region AppLibrary3DLayerConflict
    public ITableQuery<AppLibrary3DLayerConflict> GetAppLibrary3DLayerConflictTable()
    {
        return Connection.Table<AppLibrary3DLayerConflict>();
    }
    #endregion
    #endregion

    #region UserStatLogger
    /// <summary>
    /// In memory logger for user stats.
    /// </summary>
    public UserStatLogger UserStatLogger
    {
        get
        {
            // Created on first read. An assigned value, including null, replaces it, and a null
            // one is rebuilt on the next read.
            if (_userStatLogger == null)
            {
                _userStatLogger = new UserStatLogger();
            }
            return _userStatLogger;
        }
        set { _userStatLogger = value; }
    }
    #endregion

    #region VIPSystem

    public IDictionary<string, UserVIPRewardItem> UserVIPRewardItemDict
    {
        get
        {
            // Built once from the whole UserVIPRewardItem table and then kept. The key joins VIP
            // level, item type and item id, so level 3, "furniture" and id 42 give
            // "3_furniture_42". When rows share a key, the first one read is kept and later ones
            // are ignored.
            if (_UserVIPRewardItemDict == null)
            {
                _UserVIPRewardItemDict = new Dictionary<string, UserVIPRewardItem>();
                var rewardItems = Connection.Table<UserVIPRewardItem>().ToList();
                foreach (var u in rewardItems)
                {
                    var key = string.Format("{0}_{1}_{2}", u.VIPLevel, u.ItemType, u.ItemId);
                    if (!_UserVIPRewardItemDict.ContainsKey(key))
                    {
                        _UserVIPRewardItemDict.Add(key, u);
                    }
                }
            }

            return _UserVIPRewardItemDict;
        }
    }
    private void AddUserVIPRewardItem(int vipLevel, string type, int itemId, int quantity)
    {
        // Adds to the player's running total for one VIP reward. A key not yet cached gets a new
        // record with this quantity, which has Create called on it and is then cached. An existing
        // record has the quantity added and is saved, so 2 held plus 3 gives 5. The key must be
        // built the same way as in the dictionary loader, or lookups miss.
        var key = string.Format("{0}_{1}_{2}", vipLevel, type, itemId);
        if (!UserVIPRewardItemDict.ContainsKey(key))
        {
            var userVipItem = new UserVIPRewardItem() { VIPLevel = vipLevel, ItemType = type, ItemId = itemId, ItemQuantity = quantity };
            userVipItem.Create();
            UserVIPRewardItemDict.Add(key, userVipItem);
        }
        else
        {
            UserVIPRewardItemDict[key].ItemQuantity += quantity;
            UserVIPRewardItemDict[key].Save();
        }
    }
    private int GetUserVIPRewardItemQuantity(SpecialDealContent c)
    {
        // Non-VIP content has no VIP reward record, so it counts as zero received. For VIP
        // content, ContentDealId fills the VIP level part of the key.
        if (!c.DealContentType.Equals(SpecialDealContent.ContentType.VIP))
        {
            return 0;
        }
        var key = string.Format("{0}_{1}_{2}", c.ContentDealId, c.UnlockType, c.UnlockId);
        if (!UserVIPRewardItemDict.ContainsKey(key))
        {
            return 0;
        }
        else
        {
            return UserVIPRewardItemDict[key].ItemQuantity;
        }
    }

    /// <summary>
    /// Works out what a VIP level still owes the player, as content mapped to a count.
    /// Non-furniture content not yet unlocked owes one. Furniture content whose furniture row is
    /// found owes its configured Quantity minus what the VIP reward records already show: 3
    /// configured and 1 recorded gives 2, and a result of zero or below adds nothing. An empty
    /// result means nothing is owed.
    /// </summary>
    public Dictionary<SpecialDealContent, int> DiffUserVIPRewardItem(int vipLevel)
    {
        var ret = new Dictionary<SpecialDealContent, int>();
        var vipLevelConfig = GetVIPLevelConfig(vipLevel);

        // Only VIP-type content whose ContentDealId equals the requested level is considered.
        var vipRewards = SpecialDealContentList.Where(x => x.DealContentType.Equals(SpecialDealContent.ContentType.VIP) && x.ContentDealId == vipLevel).ToList();
        if (vipRewards != null)
        {
            foreach (var r in vipRewards)
            {
                #region Not Furniture
                if (!HasUserUnlockItem(r) && r.UnlockType != "furniture")
                {
                    ret.Add(r, 1);
                }
                #endregion

                #region Furniture
                if (r.UnlockType == "furniture")
                {
                    var furniture = GetFurniture(r.UnlockId);
                    if (furniture != null)
                    {
                        var key = string.Format("{0}_{1}_{2}", r.ContentDealId, r.UnlockType, r.UnlockId);
                        var diff = r.Quantity - GetUserVIPRewardItemQuantity(r);
                        if (diff > 0)
                        {
                            ret.Add(r, diff);
                        }
                    }
                }
                #endregion
            }
        }

        return ret;
    }
    /// <summary>
    /// Matches by id and by the unlock type converted to its stored string. Returns the first match
    /// in list order, or null.
    /// </summary>
    public SpecialDealContent GetSpecialDealContent(UnlockTypeEnum unlockType, int id)
    {
        var content = SpecialDealContentList.FirstOrDefault(x => x.UnlockId == id && x.UnlockType == UserUnlockItem.GetUnlockType(unlockType));
        return content;
    }

    public void CheckAndUnlockSpecialDealItems()
    {
        // The purchased deal table is read once into a dictionary keyed by SpecialDealId and then
        // reused. ToDictionary needs each SpecialDealId to appear only once.
        if (_userSpecialDealDict == null)
        {
            _userSpecialDealDict = Connection.Table<UserSpecialDeal>().ToDictionary(x => x.SpecialDealId, x => x);
        }

        foreach (var userDeal in _userSpecialDealDict)
        {
            // Only deals bought at least once grant their contents.
            if (userDeal.Value.BoughtQty > 0)
            {
                IList<SpecialDealContent> contents = GetSpecialDealContent(userDeal.Key);
                #region UnlockDealContents
                if (contents != null)
                {
                    foreach (var content in contents)
                    {
                        #region Not Furniture
                        // Content already in the unlock cache is skipped entirely, including its
                        // furniture inventory, so repeated calls grant each content's furniture
                        // once.
                        if (!HasUserUnlockItem(content))
                        {
                            AddUserUnlockItem(content);
                            #region Furniture
                            if (content.UnlockType == "furniture")
                            {
                                var furniture = GetFurniture(content.UnlockId);

                                if (furniture != null)
                                {
                                    // Inventory is incremented once per unit, so a Quantity of 3
                                    // adds three pieces, and zero or a negative Quantity adds
                                    // none.
                                    for (var i = 0; i < content.Quantity; i++)
                                    {
                                        IncrementUserFurnitureInventory(furniture.FurnitureId);
                                    }
                                    #region Parse Log
                                    // Logs a comma-separated transaction line: unlock type,
                                    // "Succeeded", granted quantity, inventory quantity after the
                                    // grant, unlock id and the deal's Sku.
                                    AppDelegate.PurchaseLog.LogToTransactionFile(
                                        String.Join(",",
                                        new String[] { content.UnlockType, "Succeeded", content.Quantity.ToString(), GetUserFurnitureInventory(content.UnlockId).Quantity.ToString(), content.UnlockId.ToString(), GetSpecialDeal(userDeal.Value.SpecialDealId).Sku }
                                        ), true);
                                    #endregion

                                }
                            }
                            #endregion
                        }
                        #endregion
                    }
                }
                #endregion
            }
        }
    }
    #endregion

    #region UserUnlockItems

    #region IsLocked
    public bool IsLocked(IDressupObject dressupObject)
    {
        // Checks run in a fixed order, and the first that applies decides. An unlocked item is
        // open. A quest-gated item is locked unless its quest exists and is finished or rewarded,
        // and no later check runs for it. Mystery reward or mystery content items are locked. An
        // item tied to an unavailable quest event is locked.
        if (HasUserUnlockItem(dressupObject))
        {
            return false;
        }
        if (dressupObject.GetUnlockQuestId() > 0)
        {
            bool locked = false;

            OmgQuest questMaster = GameController.Instance.QuestService.GetQuest(dressupObject.GetUnlockQuestId());

            locked = questMaster == null || !(questMaster.IsFinished() || questMaster.IsRewarded());
            
            return locked;
        }

        if (GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, dressupObject.GetItemId()) ||
            GameController.Instance.MysteryService.IsMysteryContentItem(dressupObject.GetItemId()))
        {
            return true;
        }

        if (dressupObject.GetQuestEventId() > 0)
        {
            if (!GameController.Instance.QuestService.IsQuestEventAvaliable(dressupObject.GetQuestEventId()))
            {
                return true;
            }
        }

        bool isVipLocked = false;

        // A minimum VIP level of zero or less never locks. Otherwise the item is VIP-locked when
        // that level is above the current VIP level.
        if (dressupObject.GetMinVipLevel() > 0 && dressupObject.GetMinVipLevel() > CurrentVIPLevelConfig.VipLevel)
        {
            isVipLocked = true;
        }

        // The unlock level check wins over the VIP result: an item above the user's level is
        // locked whatever its VIP state.
        return dressupObject.GetUnlockLevel() > this.UserData.UserLevel ? true : isVipLocked;
    }
    #endregion

    #region UserUnlockItem
    public IDictionary<string, UserUnlockItem> UserUnlockItemDict
    {
        get
        {
            // On first access the whole UserUnlockItem table is read, and its timestamps repaired,
            // inside a transaction; one is begun only when none is open. Keys take the form
            // "type_id", such as "furniture_42", and the first row read for a key wins.
            if (_userUnlockItemDict == null)
            {
                _userUnlockItemDict = new Dictionary<string, UserUnlockItem>();
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Reset();
                stopWatch.Start();
                if (!Connection.IsInTransaction)
                {
                    Connection.BeginTransaction();
                }
                var query = Connection.Table<UserUnlockItem>();
                foreach (var u in query)
                {
                    var key = string.Format("{0}_{1}", u.UnlockType, u.UnlockId);
                    if (!_userUnlockItemDict.ContainsKey(key))
                    {
                        _userUnlockItemDict.Add(key, u);
                    }

                    // A dressup timestamp that was never set, or that lies after the current UTC
                    // time, is refreshed. The order decorate timestamp below gets the same repair.
                    if (u.DressupLastUpdateGameTime == DateTime.MinValue)
                    {
                        u.UpdateDressupLastUpdateGameTime();
                    }
                    else if (u.DressupLastUpdateGameTime > DateTime.UtcNow)
                    {
                        u.UpdateDressupLastUpdateGameTime();
                    }

                    if (u.OrderDecorateLastUpdateGameTime == DateTime.MinValue)
                    {
                        u.UpdateOrderDecorateLastUpdateGameTime();
                    }
                    else if (u.OrderDecorateLastUpdateGameTime > DateTime.UtcNow)
                    {
                        u.UpdateOrderDecorateLastUpdateGameTime();
                    }
                }
                if (Connection.IsInTransaction)
                {
                    Connection.Commit();
                }
                stopWatch.Stop();
                // Logs load time in milliseconds and the entry count.
                Debug.Log("Unlock and add:" + stopWatch.ElapsedMilliseconds);
                Debug.Log("Dict count:" + _userUnlockItemDict.Count);
            }

            return _userUnlockItemDict;
        }
    }

    public UserUnlockItem getUserUnlockItemByUnlockId(IDressupObject element)
    {
        // Returns null for items not unlocked. Both the check and the lookup use the cache.
        if (HasUserUnlockItem(element))
        return getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);

        return null;
    }

    /// <summary>
    /// Given the type and id of an unlock element, return the UserUnlockItem.
    /// </summary>
    /// <param name="type"></param>
    /// <param name="UnlockId"></param>
    /// <returns></returns>
    public UserUnlockItem getUserUnlockItemByUnlockId(string type, int UnlockId)
    {
        // The key must match the "type_id" form used by the cache loader and by AddUserUnlockItem.
        // Returns null when it is missing.
        var key = string.Format("{0}_{1}", type, UnlockId);
        UserUnlockItem itemDict;
        if (UserUnlockItemDict.TryGetValue(key, out itemDict))
        return itemDict;

        return null;
    }

    public bool HasUserUnlockItem(IUnlockableElement element)
    {
        // Elements of type NotSpecified never count as unlocked, and no key is built for them.
        if (element.UnlockType == UnlockTypeEnum.NotSpecified)
        {
            return false;
        }
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);
    }
    public bool HasUserUnlockItem(Furniture furniture)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), furniture.FurnitureId);
    }
    public bool HasUserUnlockItem(Wallpaper wallpaper)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Wallpaper), wallpaper.WallpaperId);
    }
    public bool HasUserUnlockItem(FloorTile floortile)
    {
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.FloorTile), floortile.FloorTileId);
    }
    /// <summary>
    /// All HasUserUnlockItem overloads end here. Reading UserUnlockItemDict loads the table on the
    /// first call.
    /// </summary>
    public bool HasUserUnlockItem(string type, int unlockId)
    {
        var key = string.Format("{0}_{1}", type, unlockId);
        return UserUnlockItemDict.ContainsKey(key);
    }

    public bool HasUserDesignedProduct(int productId)
    {
        // A product counts as designed when its unlock entry exists or it has been stocked before.
        // An unknown product id gives false.
        var p = GetProduct(productId);
        if (p == null)
            return false;
        return HasUserUnlockItem(UserUnlockItem.GetUnlockType(p.UnlockType), p.UnlockId) || this.HasStockedBefore(productId);
    }

    public void DesignProduct(Product product)
    {
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(product.UnlockType), product.UnlockId);
        // The counter rises on every call, also when the product was already unlocked.
        UserStatLogger.TotalItemsDesigned++;
    }
    #endregion

    public void AddUserUnlockItem(IUnlockableElement element)
    {
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(element.UnlockType), element.UnlockId);
    }

    public bool AddUserUnlockItem(string type, int unlockId)
    {
        // Returns false and writes nothing when the type string maps to NotSpecified. An existing
        // key returns true without touching the record, so a second add changes nothing.
        if (UserUnlockItem.GetUnlockTypeEnum(type) == UnlockTypeEnum.NotSpecified)
        {
            return false;
        }

        var key = string.Format("{0}_{1}", type, unlockId);
        if (UserUnlockItemDict.ContainsKey(key))
        {
            return true;
        }

        // A new record is created, then both timestamps are set, then it is cached. The key
        // becomes visible to HasUserUnlockItem only after the record exists.
        var userUnlockItem = new UserUnlockItem() { UnlockType = type, UnlockId = unlockId };
        userUnlockItem.Create();
        userUnlockItem.UpdateDressupLastUpdateGameTime();
        userUnlockItem.UpdateOrderDecorateLastUpdateGameTime();
        UserUnlockItemDict.Add(key, userUnlockItem);

        return true;
    }

    public void RemoveUserUnlockedItem(string type, int unlockId)
    {
        // Removes the stored record when the cached value is non-null, then drops the key. An
        // unknown key does nothing.
        var key = string.Format("{0}_{1}", type, unlockId);
        if (UserUnlockItemDict.ContainsKey(key))
        {
            UserUnlockItem ui = UserUnlockItemDict[key];
            if (ui != null)
            {
                ui.Remove();
            }
            UserUnlockItemDict.Remove(key);
        }
    }

    public void AddUserUnlockItem(Furniture furniture)
    {
        AddUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), furniture.FurnitureId);
    }
    #endregion

    #region UserUnlockCharacter
    public IDictionary<int, UserUnlockCharacter> UserUnlockCharacterDict
    {
        get
        {
            // Loaded like UserUnlockItemDict but keyed by UnlockId alone, with no timestamp
            // repair. The first row for an id wins.
            if (_userUnlockCharacterDict == null)
            {
                _userUnlockCharacterDict = new Dictionary<int, UserUnlockCharacter>();
                Stopwatch stopWatch = new Stopwatch();
                stopWatch.Reset();
                stopWatch.Start();
                if (!Connection.IsInTransaction)
                {
                    Connection.BeginTransaction();
                }
                var query = Connection.Table<UserUnlockCharacter>();
                foreach (var u in query)
                {
                    var key = u.UnlockId;
                    if (!_userUnlockCharacterDict.ContainsKey(key))
                    {
                        _userUnlockCharacterDict.Add(key, u);
                    }
                }
                if (Connection.IsInTransaction)
                {
                    Connection.Commit();
                }
                stopWatch.Stop();
                Debug.Log("Unlock and add:" + stopWatch.ElapsedMilliseconds);
                Debug.Log("Dict count:" + _userUnlockCharacterDict.Count);
            }

            return _userUnlockCharacterDict;
        }
    }

    public UserUnlockCharacter getUserUnlockCharacterByUnlockId(Character character)
    {
        // Returns null for characters not unlocked.
        if (HasUserUnlockCharacter(character))
            return getUserUnlockCharacterByUnlockId(character.CharacterId);

        return null;
    }

    public UserUnlockCharacter getUserUnlockCharacterByUnlockId(int UnlockId)
    {
        var key = UnlockId;
        UserUnlockCharacter itemDict;
        if (UserUnlockCharacterDict.TryGetValue(key, out itemDict))
            return itemDict;

        return null;
    }

    public bool HasUserUnlockCharacter(Character character)
    {
        return HasUserUnlockCharacter( character.CharacterId);
    }
    public bool HasUserUnlockCharacter(int unlockId)
    {
        var key = unlockId;
        return UserUnlockCharacterDict.ContainsKey(key);
    }

    public void AddUserUnlockCharacter(Character character)
    {
        AddUserUnlockCharacter(character.CharacterId);
    }

    /// <summary>
    /// An id that is already cached returns true and keeps its state. A new record is created and
    /// given state 1 and boutique id 0 before being cached.
    /// </summary>
    public bool AddUserUnlockCharacter(int unlockId)
    {
        var key = unlockId;
        if (UserUnlockCharacterDict.ContainsKey(key))
        {
            return true;
        }

        var userUnlockCharacter = new UserUnlockCharacter() { UnlockId = unlockId };
        userUnlockCharacter.Create();
        userUnlockCharacter.UpdateState(1);
        userUnlockCharacter.UpdateBoutiqueId(0);
        UserUnlockCharacterDict.Add(key, userUnlockCharacter);

        return true;
    }

    public void RemoveUserUnlockedCharacter(int unlockId)
    {
        var key = unlockId;
        if (UserUnlockCharacterDict.ContainsKey(key))
        {
            UserUnlockCharacter ui = UserUnlockCharacterDict[key];
            if (ui != null)
            {
                ui.Remove();
            }
            UserUnlockCharacterDict.Remove(key);
        }
    }

    public void UpdateUnlockedCharacterState(int characterId, int state)
    {
        // characterId must already be cached, because the dictionary indexer raises
        // KeyNotFoundException for a missing key rather than returning null. The null check covers
        // only a null stored value. The next three methods share this rule.
        var ui = UserUnlockCharacterDict[characterId];
        if (ui != null)
        {
            ui.UpdateState(state);
        }
    }

    public void UpdateUnlockedCharacterBoutiqueId(int characterId, int boutiqueId)
    {
        var ui = UserUnlockCharacterDict[characterId];
        if (ui != null)
        {
            ui.UpdateBoutiqueId(boutiqueId);
        }
    }


    public void UpdateUnlockedCharacterStateEndDate(int characterId, DateTime stateEndDate)
    {
        var ui = UserUnlockCharacterDict[characterId];
        if (ui != null)
        {
            ui.UpdateStateEndDate(stateEndDate);
        }
    }

    public void UpdateUnlockedCharacterStateEndDateByDuration(int characterId, float hours)
    {
        var ui = UserUnlockCharacterDict[characterId];
        if (ui != null)
        {
            // The end date is local time now plus the given hours, so 1.5 gives 90 minutes from
            // now, and a negative value gives a past date.
            ui.UpdateStateEndDate(DateTime.Now.AddHours(hours));
        }
    }
    #endregion

    #region QuickSell
    private ITableQuery<QuickSell> GetQuickSellTable()
    {
        return Connection.Table<QuickSell>();
    }

    public IList<QuickSell> QuickSellList
    {
        get
        {
            if (_QuickSellList == null)
            {
                // Copied from the table once. Later changes to the table are not seen by this
                // list.
                _QuickSellList = new List<QuickSell>(GetQuickSellTable());
            }
            return _QuickSellList;
        }
    }



    public int GetQuickSellCost(int remainingSeconds)
    {
        // Walks the tiers in table order and returns the gem cost of the first tier whose
        // EstimateSecondsLeft exceeds the remaining seconds, so tiers must be ordered by rising
        // EstimateSecondsLeft. With tiers 60→1 and 300→3 and 100 seconds left, the result is 3.
        // When no tier is larger, 999 is returned.
        foreach (var qs in QuickSellList)
        {
            if (remainingSeconds < qs.EstimateSecondsLeft)
            {
                return qs.RequiredGem;
            }
        }
        return 999;
    }


    #endregion

    #region UnlockItemCost
    /// <summary>
    /// Gets the cost of unlocking this item. Items still above the user's level cost
    /// more gems the more levels remain until they unlock. Whether the cost is in
    /// Gems or Coins is returned through isGemItem.
    /// </summary>
    public int GetUnlockItemCost(IDressupObject unlockable, out bool isGemItem)
    {
        
        // The level surcharge in each branch is ceil(200 × levels still to go ÷ 60) gems, and zero
        // once the level is reached. Unlock level 15 at user level 12 gives 600 ÷ 60 = 10, so that
        // product costs HideAssetLevel + 10 + its GemDesignCost. Products are always priced in
        // gems this way.
        if (unlockable is Product)
        {
            Product product = (Product)unlockable;
            isGemItem = true;
            return UserDataService.HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, product.UnlockLevel - UserData.UserLevel) / 60f) + product.GemDesignCost;
        }
        else if (unlockable is YouCustomization)
        {
            YouCustomization customization = (YouCustomization)unlockable;
            // At or above its level, a customization is priced in gems if it has any gem cost,
            // otherwise in coins. The chosen base cost and the current VIP level are passed to
            // getLookItemCost.
            if (UserData.UserLevel >= customization.UnlockLevel)
            {
                isGemItem = customization.GemCost > 0;
                return isGemItem ? getLookItemCost(this.CurrentVIPLevelConfig.VipLevel, customization.GemCost) :
                    getLookItemCost(this.CurrentVIPLevelConfig.VipLevel, customization.CoinCost);
            }
            else
            {
                isGemItem = true;
                return UserDataService.HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, customization.UnlockLevel - UserData.UserLevel) / 60f) + customization.GemCost;
            }
        }
        else if (unlockable is ContestRewardItem)
        {
            ContestRewardItem item = (ContestRewardItem)unlockable;
            Contest contest = GetContest(item.ContestId);
            // A contest reward is priced in the contest's gems when these are above zero,
            // otherwise in its coins. If the contest is not found, the code falls through to the
            // 999 gem default.
            if (contest != null)
            {
                isGemItem = contest.UnlockGems > 0;
                return isGemItem ? contest.UnlockGems : contest.UnlockCoins;
            }
        }
        else if (unlockable is Pose)
        {
            Pose pose = (Pose)unlockable;
            // Poses and expressions follow the customization rule but return their own gem or coin
            // cost as it is, with no VIP-level step.
            if (UserData.UserLevel >= pose.UnlockLevel)
            {
                isGemItem = pose.GemCost > 0;
                return isGemItem ? pose.GemCost : pose.CoinCost;
            }
            else
            {
                isGemItem = true;
                return UserDataService.HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, pose.UnlockLevel - UserData.UserLevel) / 60f) + pose.GemCost;
            }
        }
        else if (unlockable is Expression)
        {
            Expression exp = (Expression)unlockable;
            if (UserData.UserLevel >= exp.UnlockLevel)
            {
                isGemItem = exp.GemCost > 0;
                return isGemItem ? exp.GemCost : exp.CoinCost;
            }
            else
            {
                isGemItem = true;
                return UserDataService.HideAssetLevel + Mathf.CeilToInt(200 * Math.Max(0, exp.UnlockLevel - UserData.UserLevel) / 60f) + exp.GemCost;
            }
        }
        // Types not matched above, and contest rewards without a contest, cost 999 gems.
        isGemItem = true;
        return 999;
    }

    public int GetUnlockItemCost(IDecorationElement unlockable, out bool isGemItem)
    {
        // Decorations always cost gems: 20 plus the same level surcharge. Three levels to go gives
        // 20 + 10 = 30, and one level gives 20 + ceil(3.33) = 24.
        isGemItem = true;
        return 20 + Mathf.CeilToInt(200 * Math.Max(0, unlockable.UnlockLevel - UserData.UserLevel) / 60f);
    }
    #endregion

    #region MannequinSetting
    private ITableQuery<MannequinSetting> GetMannequinSettingTable()
    {
        return Connection.Table<MannequinSetting>();
    }

    public List<MannequinSetting> GetMannequinSettingList(int furnitureId)
    {
        return GetMannequinSettingTable().Where(x => x.FurnitureId == furnitureId).ToList();
    }
    #endregion

    #region UserMannequinWornItem
    /// <summary>
    /// The player's stock of an item: the furniture that holds the item's product, with its
    /// quantity; null when no furniture holds it.
    /// </summary>
    public UserFurniture GetUserItem(int itemId)
    {
        // An entry that still has stock is preferred. Otherwise any entry holding the item is
        // returned, possibly with zero quantity. Entries without a Product are skipped.
        return UserFurnitureList.FirstOrDefault(x => x.Product != null && x.Product.ItemId == itemId && x.Quantity > 0)
            ?? UserFurnitureList.FirstOrDefault(x => x.Product != null && x.Product.ItemId == itemId);
    }

    public void SaveUserMannequinWornItems(UserFurniture userFurniture, IEnumerable<Item> newOutfit)
    {
        // Saved rows for this furniture are read once, before the transaction. Rows whose item is
        // not in newOutfit are the ones deleted.
        var currentSavedOutfit = GetUserMannequinWornItemTable().Where(x => x.UserFurnitureId == userFurniture.UserFurnitureId).ToArray();
        var removeItems = currentSavedOutfit.Where(w =>
        {
            return !newOutfit.Any(a => a.ItemId == w.ItemId);
        }).ToArray();

        // Removals and inserts share one transaction, so the table never holds a half-updated
        // outfit. Items in newOutfit that are not owned, or have zero quantity, are skipped,
        // and the remaining items are still inserted.
        Connection.RunInTransaction(() =>
        {
            foreach (var item in removeItems)
            {
                Connection.Delete(item);
            }

            foreach (var item in newOutfit)
            {
                var ownedItem = GetUserItem(item.ItemId);
                if (ownedItem == null || ownedItem.Quantity < 1)
                {
                    continue;
                }

                UserMannequinWornItem wornItem = new UserMannequinWornItem()
                {
                    UserFurnitureId = userFurniture.UserFurnitureId,
                    ItemId = item.ItemId
                };

                // Items already saved are not inserted again, so an unchanged item keeps its
                // existing row.
                if (!currentSavedOutfit.Any(x => x.ItemId == wornItem.ItemId))
                {
                    Connection.Insert(wornItem);
                }
            }
        });
    }
    private ITableQuery<UserMannequinWornItem> GetUserMannequinWornItemTable()
    {
        return Connection.Table<UserMannequinWornItem>();
    }

    public IEnumerable<UserMannequinWornItem> GetUserMannequinWornItemList(int userFurnitureId = 0)
    {
        // Zero means no filter and returns every worn item row. Any other id filters by that
        // furniture.
        if (0 == userFurnitureId)
        {
            return GetUserMannequinWornItemTable();
        }
        return GetUserMannequinWornItemTable().Where(x => x.UserFurnitureId == userFurnitureId);
    }
    
    #endregion

    #region Pose

    public Dictionary<int, Pose> PoseDict
    {
        get
        {
            // Built once from the whole Pose table, keyed by PoseId. ToDictionary requires PoseIds
            // to be unique.
            if (_poseDict == null)
            {
                _poseDict = GetPoseTable().ToDictionary(o => o.PoseId, o => o);
            }
            return _poseDict;
        }
    }

    public ITableQuery<Pose> GetPoseTable()
    {
        return Connection.Table<Pose>();
    }
    public Pose GetPose(int poseId)
    {
        // Returns null for unknown ids instead of using the indexer.
        return !PoseDict.ContainsKey(poseId) ? null : PoseDict[poseId];
    }

    #endregion

    #region UserCharacterEquipped
    private ITableQuery<UserCharacterEquipped> UserCharacterEquippedTable()
    {
        // Returns a query over the equipped-item table, kept private to this class.
        return Connection.Table<UserCharacterEquipped>();
    }
    #endregion
}
