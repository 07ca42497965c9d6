/*
 * Grants the contents of purchased special deals, reward deal sets and VIP levels, and looks up
 * colour and feature tags for display text. Deals and tags are read from the SQLite connection;
 * reward deal sets and tags are cached in fields on first use and reused afterwards. Unlocking
 * goes through the shared unlock and furniture-inventory helpers. Each granted furniture item, and
 * each newly added other item, is written to the purchase transaction file as a comma-separated
 * line. The list of claimed reward deal ids is kept in Preferences under "user_reward_deal_list".
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using SQLite;


using EvdaFen.Data;
using EvdaFen.IO;

using Cirrious.CrossCore;

using SellaZo.Models.DB;
using SellaZo.Services;

public partial class UserDataService : IDataAccessObject, System.ComponentModel.INotifyPropertyChanged
{
    /// <summary>
    /// Looks up the deal by SKU and hands it to the SpecialDeal overload; an unknown SKU only logs
    /// an error and grants nothing.
    /// </summary>
    public void UnlockSpecialDealContents(string sku)
    {
        SpecialDeal deal = Connection.Table<SpecialDeal>().Where(x => x.Sku == sku).FirstOrDefault();

        if (deal == null)
        {
            Debug.LogError("Special Deal not found for SKU: " + sku);
            return;
        }
        UnlockSpecialDealContents(deal);
    }

    /// <summary>
    /// Returns the first deal with this id, or null after logging an error when no row matches.
    /// </summary>
    public SpecialDeal GetSpecialDeal(int dealId)
    {
        SpecialDeal content = Connection.Table<SpecialDeal>().Where(x => x.SpecialDealId == dealId).FirstOrDefault();

        if (content == null)
        {
            Debug.LogError("Special Deal not found for SKU: " + dealId);
            return null;
        }
        else
        {
            return content;
        }
    }

    /// <summary>
    /// Same lookup as the id overload but keyed by SKU; returns null when no row matches.
    /// </summary>
    public SpecialDeal GetSpecialDeal(string sku)
    {
        SpecialDeal content = Connection.Table<SpecialDeal>().Where(x => x.Sku == sku).FirstOrDefault();

        if (content == null)
        {
            Debug.LogError("Special Deal not found for SKU: " + sku);
            return null;
        }
        else
        {
            return content;
        }
    }

    /// <summary>
    /// Grants one purchase of a deal: the user's bought count goes up first, then coins and gems,
    /// then each content row.
    /// </summary>
    public void UnlockSpecialDealContents(SpecialDeal deal)
    {
        if (deal == null)
        {
            Debug.LogError("Special Deal not found");
            return;
        }
        // The per-user record is saved with BoughtQty raised by one before any reward is given.
        UserSpecialDeal userDeal = GetUserSpecialDeal(deal.SpecialDealId);
        userDeal.BoughtQty += 1;
        userDeal.Save();

        // Coins and gems are each granted only when positive, and each grant is also sent to the
        // statistics and analytics services.
        if (deal.CoinGain > 0)
        {
            EarnCoin(deal.CoinGain, TransactionPlace.SPECIAL_DEAL);
            // The transaction sub-sub-type is seasonal_deal only when DealType equals
            // "seasonal_deal" exactly; any other value counts as special_deal.
            Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_in, StatisticsService.TransactionSubType.deal,
                deal.DealType == "seasonal_deal" ? StatisticsService.TransactionSubSubType.seasonal_deal : StatisticsService.TransactionSubSubType.special_deal,
                deal.CoinGain, 0, string.Empty, 0, string.Empty);
            OmgGoogleAnalyticsService.Instance.LogEconomyCoinInEvent("SpecialDeal", UserData.UserLevel, deal.CoinGain);
        }

        if (deal.GemGain > 0)
        {
            EarnGem(deal.GemGain, TransactionPlace.SPECIAL_DEAL);
            Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_in, StatisticsService.TransactionSubType.deal,
                deal.DealType == "seasonal_deal" ? StatisticsService.TransactionSubSubType.seasonal_deal : StatisticsService.TransactionSubSubType.special_deal,
                deal.GemGain, 0, string.Empty, 0, string.Empty);
            OmgGoogleAnalyticsService.Instance.LogEconomyGemInEvent("SpecialDeal", UserData.UserLevel, deal.GemGain);
        }

        IList<SpecialDealContent> contents = GetSpecialDealContent(deal.SpecialDealId);

        if (contents == null)
        {
            Debug.LogError("Special Deal Contents not found, deal id: " + deal.SpecialDealId);
            return;
        }

        // Non-furniture items are added at most once, because HasUserUnlockItem guards the add.
        // Furniture adds Quantity copies to the inventory on every purchase, even when the item
        // was already unlocked.
        foreach (var content in contents)
        {
            if (!HasUserUnlockItem(content))
            {
                AddUserUnlockItem(content);
                if (content.UnlockType != "furniture")
                {
                    // Log line fields are: type, "Succeeded", quantity, total owned, unlock id,
                    // SKU. Items other than furniture are single unlocks, so both counts are
                    // written as "1".
                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[]
                    {
                            content.UnlockType,
                            "Succeeded",
                            "1",
                            "1",
                            content.UnlockId.ToString(),
                            deal.Sku
                    }), true);
                }
            }

            if (content.UnlockType == "furniture")
            {
                var f = GetFurniture(content.UnlockId);
                if (f != null)
                {
                    // With Quantity 3 the inventory count is incremented three times. A Quantity
                    // of zero or less adds nothing, but the log line is still written.
                    for (int i = 0; i < content.Quantity; i++)
                    {
                        IncrementUserFurnitureInventory(f.FurnitureId);
                    }
                    // The fourth field is read back after the increments, so it holds the new
                    // total owned, not the amount just added.
                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[]
                    {
                            content.UnlockType,
                            "Succeeded",
                            content.Quantity.ToString(),
                            GetUserFurnitureInventory(content.UnlockId).Quantity.ToString(),
                            content.UnlockId.ToString(),
                            deal.Sku
                    }), true);
                }
            }
            else
            {
                Debug.Log("Unlockable has already unlocked.: " + content.UnlockType + " " + content.UnlockId);
            }
        }
        OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel("PurchaseSuccess", deal.SpecialDealId, UserData.UserLevel);
    }

    /// <summary>
    /// Query of every reward deal set, sorted by RewardDealSetOrder.
    /// </summary>
    public ITableQuery<RewardDealSet> GetRewardDealSetTable()
    {
        return Connection.Table<RewardDealSet>().OrderBy(x => x.RewardDealSetOrder);
    }

    public ITableQuery<RewardDealSetContent> GetRewardDealSetContentTable()
    {
        return Connection.Table<RewardDealSetContent>();
    }

    /// <summary>
    /// Built on first access and kept in _FullRewardDealSetDict. Later database changes are not
    /// picked up. Each set maps to its content rows, matched on RewardDealSetId; a set with no
    /// contents maps to an empty list.
    /// </summary>
    public Dictionary<RewardDealSet, List<RewardDealSetContent>> FullRewardDealSetDict
    {
        get
        {
            if (_FullRewardDealSetDict == null)
            {
                // All content rows are loaded once and then filtered in memory for each set, which
                // avoids one query per set.
                List<RewardDealSetContent> contentList = GetRewardDealSetContentTable().ToList();
                _FullRewardDealSetDict = new Dictionary<RewardDealSet, List<RewardDealSetContent>>();
                foreach (RewardDealSet set in GetRewardDealSetTable())
                {
                    _FullRewardDealSetDict.Add(set, contentList.Where(x =>
                    {
                        return x.RewardDealSetId == set.RewardDealSetId;
                    }).ToList());
                }
            }

            return _FullRewardDealSetDict;
        }
    }

    /// <summary>
    /// Returns the first set, in dictionary order, that contains content with this type and id, or
    /// null if none does. The enum is turned into a type name through UserUnlockItem.GetUnlockType
    /// so it can be compared with ContentTypeName.
    /// </summary>
    public RewardDealSet GetRewardDealSet(UnlockTypeEnum type, int id)
    {
        foreach (var pair in FullRewardDealSetDict)
        {
            foreach (var item in pair.Value)
            {
                if (item.ContentTypeName == UserUnlockItem.GetUnlockType(type) && item.ContentId == id)
                {
                    return pair.Key;
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Cached list of the dictionary keys, sorted by RewardDealSetOrder. GetNextRewardDeal depends
    /// on this order.
    /// </summary>
    public List<RewardDealSet> RewardDealSetList
    {
        get
        {
            if (_RewardDealSetList == null)
            {
                _RewardDealSetList = FullRewardDealSetDict.Keys.OrderBy(x => x.RewardDealSetOrder).ToList();
            }

            return _RewardDealSetList;
        }
    }

    /// <summary>
    /// Loaded once from Preferences. Each stored element is turned into an int with
    /// Convert.ToInt32. A missing key gives an empty list.
    /// </summary>
    public List<int> UserRewardDealList
    {
        get
        {
            if (_userRewardDealList == null)
            {
                _userRewardDealList = new List<int>();
                ArrayList arrayList = Preferences.Instance.GetArrayList("user_reward_deal_list", null);
                if (arrayList != null)
                {
                    foreach (var item in arrayList)
                    {
                        _userRewardDealList.Add(Convert.ToInt32(item));
                    }

                    _userRewardDealList.OrderBy(x => x);
                }
            }
            return _userRewardDealList;
        }
    }

    /// <summary>
    /// Adds the id only if it is not already present, so the list holds no duplicates. The change
    /// stays in memory until SaveUserRewardDealIdList is called.
    /// </summary>
    public void AddUserRewardDealId(int rewardDealId)
    {
        if (!UserRewardDealList.Contains(rewardDealId))
        {
            _userRewardDealList.Add(rewardDealId);
            _userRewardDealList.OrderBy(x => x);
        }
    }

    /// <summary>
    /// Writes the whole in-memory list back to Preferences and saves it at once.
    /// </summary>
    public void SaveUserRewardDealIdList()
    {
        ArrayList arrayList = new ArrayList(UserRewardDealList);
        Preferences.Instance.SetArrayList("user_reward_deal_list", arrayList);
        Preferences.Instance.Save();
    }

    /// <summary>
    /// Picks the set that follows the last id in UserRewardDealList within RewardDealSetList.
    /// Example: with sets ordered as ids 5, 3, 8, an empty list returns set 5, a last id of 3
    /// returns set 8, and a last id of 8 returns null because it is the final set.
    /// </summary>
    public RewardDealSet GetNextRewardDeal()
    {
        int lastId = 0;
        if (UserRewardDealList.Count > 0)
        {
            lastId = UserRewardDealList.Last();
        }

        // An id of 0 is treated the same as an empty list and returns the first set.
        if (lastId == 0)
        {
            return RewardDealSetList.ElementAt(0);
        }
        else
        {
            // A last id that no set has also ends in null.
            for (int i = 0; i < RewardDealSetList.Count; i++)
            {
                if (RewardDealSetList.ElementAt(i).RewardDealSetId == lastId && i < (RewardDealSetList.Count - 1))
                {
                    return RewardDealSetList.ElementAt(i + 1);
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Linear search of the cached ordered list; returns null when no set has this id.
    /// </summary>
    public RewardDealSet GetRewardDealSet(int dealId)
    {
        for (int i = 0; i < RewardDealSetList.Count; i++)
        {
            if (RewardDealSetList.ElementAt(i).RewardDealSetId == dealId)
            {
                return RewardDealSetList.ElementAt(i);
            }
        }
        return null;
    }

    /// <summary>
    /// Scans the cached dictionary for the set with this id and returns its content list, or null
    /// when there is none.
    /// </summary>
    public IList<RewardDealSetContent> GetRewardDealContent(int rewardDeadId)
    {
        for (int i = 0; i < FullRewardDealSetDict.Count; i++)
        {
            KeyValuePair<RewardDealSet, List<RewardDealSetContent>> pair = FullRewardDealSetDict.ElementAt(i);
            if (pair.Key.RewardDealSetId == rewardDeadId)
            {
                return FullRewardDealSetDict.ElementAt(i).Value;
            }
        }
        return null;
    }

    /// <summary>
    /// Grants a reward deal set. The set's id is recorded and saved to Preferences before any
    /// content is given.
    /// </summary>
    public void UnlockRewardDealContents(RewardDealSet deal)
    {
        if (deal == null)
        {
            Debug.LogError("Reward Deal not found");
            return;
        }
        AddUserRewardDealId(deal.RewardDealSetId);
        SaveUserRewardDealIdList();
        // The indexer needs deal to be one of the dictionary keys, for example a value taken from
        // RewardDealSetList, GetNextRewardDeal or GetRewardDealSet.
        var sets = FullRewardDealSetDict[deal];

        if (sets == null)
        {
            Debug.LogError("Reward Deal Contents not found, deal id: " + deal.RewardDealSetId);
            return;
        }

        // Same granting rules as for special deals. Non-furniture items are added once; furniture
        // adds Quantity copies every time. The last log field is the set's DisplayName rather than
        // a SKU.
        foreach (var content in sets)
        {
            if (!HasUserUnlockItem(content))
            {
                AddUserUnlockItem(content);
                if (content.ContentTypeName != "furniture")
                {
                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[]
                 {
                            content.ContentTypeName,
                            "Succeeded",
                            "1",
                            "1",
                            content.ContentId.ToString(),
                            deal.DisplayName
                 }), true);
                }
            }

            if (content.ContentTypeName == "furniture")
            {
                var f = GetFurniture(content.ContentId);
                if (f != null)
                {
                    for (int i = 0; i < content.Quantity; i++)
                    {
                        IncrementUserFurnitureInventory(f.FurnitureId);
                    }
                    // The fourth field is read after the increments, so it records the new total
                    // owned.
                    AppDelegate.PurchaseLog.LogToTransactionFile(string.Join(",", new string[]
                    {
                            content.ContentTypeName,
                            "Succeeded",
                            content.Quantity.ToString(),
                            GetUserFurnitureInventory(content.ContentId).Quantity.ToString(),
                            content.ContentId.ToString(),
                            deal.DisplayName
                    }), true);
                }

            }
            else
            {
                Debug.Log("Unlockable has already unlocked.: " + content.ContentTypeName + " " + content.ContentId);
            }
        }
        // The event name carries the set id, for example "unlock_reward_deal_4".
        TenjinService.SendEvent("unlock_reward_deal_" + deal.RewardDealSetId, 1);
    }

    /// <summary>
    /// Runs the per-level unlock for each config marked Unlocked, in list order. The level stored
    /// by the last call is the one that stays in the config.
    /// </summary>
    public void CheckAndUnlockVIPContents()
    {
        foreach (var item in VIPLevelConfigList.Where(x => { return x.Unlocked == true; }))
        {
            CheckAndUnlockVIPContent(item.VipLevel);
        }
    }

    /// <summary>
    /// Levels above the current VIP level are skipped. For other levels, each item returned by
    /// DiffUserVIPRewardItem is granted and then recorded with AddUserVIPRewardItem.
    /// </summary>
    public void CheckAndUnlockVIPContent(int vipLevel)
    {
        if (vipLevel > CurrentVIPLevelConfig.VipLevel)
            return;

        var contents = DiffUserVIPRewardItem(vipLevel);

        if (contents == null)
        {
            Debug.LogError("Deal Contents not found, vip level: " + vipLevel);
            return;
        }


        foreach (var item in contents)
        {
            var content = item.Key;

            // Unlike deal unlocking, there is no HasUserUnlockItem check here.
            AddUserUnlockItem(content);
            if (content.UnlockType == "furniture")
            {
                var f = GetFurniture(content.UnlockId);
                if (f != null)
                {
                    // The pair's Value is the quantity. It sets how many furniture copies are
                    // added and is also stored with the VIP reward record.
                    for (int i = 0; i < item.Value; i++)
                    {
                        IncrementUserFurnitureInventory(f.FurnitureId);
                    }
                }
            }
            AddUserVIPRewardItem(content.ContentDealId, content.UnlockType, content.UnlockId, item.Value);
        }
        // After the items are granted, the bundle download for the level starts and the level is
        // stored as VIPContentLevel.
        GameController.Instance.OmgBundleUpdateService.DownloadVipItem(vipLevel);
        UserConfigService.Instance.SetInt(UserConfigKey.VIPContentLevel, vipLevel);
    }

    /// <summary>
    /// Counts the content rows whose type is VIP and whose ContentDealId equals the config's
    /// VipLevel.
    /// </summary>
    public int GetVIPRewardCount(VIPLevelConfig config)
    {
        List<SpecialDealContent> specialDealList = SpecialDealContentList.Where(x =>
        {
            return x.DealContentType == SpecialDealContent.ContentType.VIP && x.ContentDealId == config.VipLevel;
        }).ToList();

        if (specialDealList != null)
        {
            return specialDealList.Count;
        }

        return 0;
    }

    /// <summary>
    /// Joins the names of matching tags, each prefixed with "#" and followed by a space. Ids 2 and
    /// 7 with names "Red" and "Blue" give "#Red #Blue ". Unknown ids are skipped.
    /// </summary>
    public string GetColorTagNames(params int[] ids)
    {
        string returnValue = string.Empty;
        var tags = GetColorTag(ids);
        foreach (var c in tags)
        {
            returnValue += "#" + c.DisplayName + " ";
        }
        return returnValue;
    }

    /// <summary>
    /// Each pass overwrites the result, so the method returns the name of the last matching tag, or
    /// an empty string when none match.
    /// </summary>
    public string GetColorTagNamesWithoutSymbol(params int[] ids)
    {
        string returnValue = string.Empty;
        var tags = GetColorTag(ids);
        foreach (var c in tags)
        {
            returnValue = c.DisplayName;
        }
        return returnValue;
    }

    /// <summary>
    /// The colour tag cache is filled on first use from the whole table. Ids are returned in input
    /// order, and unknown ids are skipped.
    /// </summary>
    public List<ColorTag> GetColorTag(int[] ids)
    {
        if (_colorTagDict == null)
        {
            _colorTagDict = Connection.Table<ColorTag>().ToDictionary(x => x.ColorTagId);
        }
        List<ColorTag> colorTags = new List<ColorTag>();
        foreach (int id in ids)
        {
            if (_colorTagDict.ContainsKey(id))
            {
                colorTags.Add(_colorTagDict[id]);
            }
        }
        return colorTags;
    }

    /// <summary>
    /// Uses the same lazily filled cache; returns null for an unknown id.
    /// </summary>
    public ColorTag GetColorTag(int id)
    {
        if (_colorTagDict == null)
        {
            _colorTagDict = Connection.Table<ColorTag>().ToDictionary(x => x.ColorTagId);
        }
        if (_colorTagDict.ContainsKey(id))
        {
            return _colorTagDict[id];
        }
        return null;
    }

    /// <summary>
    /// Builds a fresh name-keyed dictionary on every call, without the cache. ToDictionary throws
    /// if two tags share a DisplayName.
    /// </summary>
    public ColorTag GetColorTagByName(string name)
    {
        Dictionary<string, ColorTag> dict = Connection.Table<ColorTag>().ToDictionary(x => x.DisplayName);
        if (dict.ContainsKey(name))
        {
            return dict[name];
        }
        return null;
    }

    /// <summary>
    /// Same format as GetColorTagNames, using feature tags.
    /// </summary>
    public string GetFeatureTagNames(params int[] ids)
    {
        string returnValue = string.Empty;
        var tags = GetFeatureTag(ids);
        foreach (var c in tags)
        {
            returnValue += "#" + c.DisplayName + " ";
        }
        return returnValue;
    }
    /// <summary>
    /// Returns the last matching feature tag's name, or an empty string when none match.
    /// </summary>
    public string GetFeatureTagNamesWithoutSymbol(params int[] ids)
    {
        string returnValue = string.Empty;
        var tags = GetFeatureTag(ids);
        foreach (var c in tags)
        {
            returnValue = c.DisplayName;
        }
        return returnValue;
    }

    /// <summary>
    /// The feature tag cache is filled on first use. Ids are returned in input order, and unknown
    /// ids are skipped.
    /// </summary>
    public List<FeatureTag> GetFeatureTag(int[] ids)
    {
        if (_featureTagDict == null)
        {
            _featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
        }

        List<FeatureTag> featureTags = new List<FeatureTag>();
        foreach (int id in ids)
        {
            if (_featureTagDict.ContainsKey(id))
            {
                featureTags.Add(_featureTagDict[id]);
            }
        }
        return featureTags;
    }

    /// <summary>
    /// Returns the cached feature tag for the id, or null when it is not known.
    /// </summary>
    public FeatureTag GetFeatureTag(int id)
    {
        if (_featureTagDict == null)
        {
            _featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
        }
        if (_featureTagDict.ContainsKey(id))
        {
            return _featureTagDict[id];
        }
        return null;
    }

    /// <summary>
    /// Linear search of the cached tags by DisplayName; returns the first match or null.
    /// </summary>
    public FeatureTag GetFeatureByName(string tagName)
    {
        if (_featureTagDict == null)
        {
            _featureTagDict = Connection.Table<FeatureTag>().ToDictionary(x => x.FeatureTagId);
        }
        return _featureTagDict.Values.Where(x => { return x.DisplayName == tagName; }).FirstOrDefault();
    }

    /// <summary>
    /// Builds hashtags from the asset's three colour tags and then its six feature tags, skipping
    /// ids that do not resolve. Spaces in names become underscores, so "Light Blue" becomes
    /// "#Light_Blue ". The result ends with a trailing space whenever any tag was found.
    /// </summary>
    public string GenerateFullTagMessage(IAssetTag asset)
    {
        string returnValue = string.Empty;
        ColorTag ct = GetColorTag(asset.ColorTagId1);
        if (ct != null)
        {
            returnValue += string.Format("#{0} ", ct.DisplayName.Replace(' ', '_'));
        }

        ct = GetColorTag(asset.ColorTagId2);
        if (ct != null)
        {
            returnValue += string.Format("#{0} ", ct.DisplayName.Replace(' ', '_'));
        }

        ct = GetColorTag(asset.ColorTagId3);
        if (ct != null)
        {
            returnValue += string.Format("#{0} ", ct.DisplayName.Replace(' ', '_'));
        }

        FeatureTag ft = GetFeatureTag(asset.FeatureTagId1);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }
        ft = GetFeatureTag(asset.FeatureTagId2);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }
        ft = GetFeatureTag(asset.FeatureTagId3);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }

        ft = GetFeatureTag(asset.FeatureTagId4);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }

        ft = GetFeatureTag(asset.FeatureTagId5);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }

        ft = GetFeatureTag(asset.FeatureTagId6);
        if (ft != null)
        {
            returnValue += string.Format("#{0} ", ft.DisplayName.Replace(' ', '_'));
        }
        return returnValue;
    }

    /// <summary>
    /// Turns the text's markers into bold tags. "/" becomes "[b]", and "\" becomes "[/b]" only when
    /// a "/" is present. "&lt;&lt;" and "&gt;&gt;" work the same way. "a&lt;&lt;b&gt;&gt;c" with
    /// colour "ff0000" gives "[ff0000]a[b]b[/b]c[-]".
    /// </summary>
    public static string ConvertToBoldText(string text, string colorCode = "")
    {
        if (text.Contains("/"))
        {
            text = text.Replace("/", "[b]").Replace("\\", "[/b]");
        }
        if (text.Contains("<<"))
        {
            text = text.Replace("<<", "[b]").Replace(">>", "[/b]");
        }
        if (!string.IsNullOrEmpty(colorCode))
        {
            text = string.Format("[{0}]{1}[-]", colorCode, text);
        }

        return text;
    }

    /// <summary>
    /// Loads every EventNotification row each time it is called; the result is not cached.
    /// </summary>
    public List<EventNotification> GetEventNotificationList()
    {
        List<EventNotification> evtList = Connection.Table<EventNotification>().ToList();

        return evtList;
    }
}
