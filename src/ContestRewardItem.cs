/*
 * Wraps a contest reward item so it can be shown and unlocked like other dressup elements. Most
 * unlock rules return fixed values: no VIP level, quest or unlock level, not a product, and never
 * hidden. The thumbnail and the color and feature tags come from the item record, which is fetched
 * from the user data service on first use and then cached.
 */
using System;

using SellaZo.Services;
using SellaZo.Models.DB;

public class ContestRewardItem : IDressupObject, IUnlockableElement
{
    public ContestRewardItem(int contestId, int itemId, string name, bool isDownloaded = true)
    {
        ItemId = itemId;
        ContestId = contestId;
        Name = name;
        IsDownloaded = isDownloaded;
    }

    public int ContestId { get; protected set; }

    public int ItemId { get; protected set; }

    public string Name { get; protected set; }

    public bool IsDownloaded { get; protected set; }

    #region IDressupObject Implementation

    public SellaZo.Models.DB.UnlockTypeEnum UnlockType { get { return SellaZo.Models.DB.UnlockTypeEnum.Item; } }

    public int GetMinVipLevel()
    {
        return 0;
    }

    public int GetQuestEventId()
    {
        return 0;
    }

    public int GetUnlockLevel()
    {
        return 0;
    }

    /// <summary>
    /// Always reports an item unlock, and the unlock id is the reward's ItemId.
    /// </summary>
    public int UnlockId { get { return ItemId; } }

    private SellaZo.Models.DB.Item _Item;
    /// <summary>
    /// Loads the item record by ItemId on first access. A null result is not cached, so the lookup
    /// runs again on the next access.
    /// </summary>
    private SellaZo.Models.DB.Item Item
    {
        get
        {
            if (_Item == null)
            {
                _Item = GameController.Instance.UserDataService.GetItem(GetItemId());
            }
            return _Item;
        }
    }
    /// <summary>
    /// Returns null when no item record exists for ItemId.
    /// </summary>
    public string GetThumbnail()
    {
        if (Item != null)
        {
            return Item.Thumbnail;
        }
        return null;
    }

    public int GetUnlockQuestId()
    {
        return 0;
    }

    public bool IsProduct()
    {
        return false;
    }

    public int GetProductId()
    {
        return 0;
    }

    public string GetName()
    {
        return Name;
    }

    public int GetItemId()
    {
        return ItemId;
    }

    public bool RequiresPurchaseInDressup { get { return true; } }

    /// <summary>
    /// Uses ContestId as the sort key, so all rewards from one contest share a sort value.
    /// </summary>
    public int SortId { get { return ContestId; } }

    public bool IsHidden { get { return false; } }

    [SQLite.Ignore]
    public bool IsShowingInfo { get; set; }

    /// <summary>
    /// Each tag property reads through Item, so the first one read triggers the record lookup.
    /// </summary>
    public int ColorTagId1 { get { return Item.ColorTagId1; } }
    public int ColorTagId2 { get { return Item.ColorTagId2; } }
    public int ColorTagId3 { get { return Item.ColorTagId3; } }
    public int FeatureTagId1 { get { return Item.FeatureTagId1; } }
    public int FeatureTagId2 { get { return Item.FeatureTagId2; } }
    public int FeatureTagId3 { get { return Item.FeatureTagId3; } }
    public int FeatureTagId4 { get { return Item.FeatureTagId4; } }
    public int FeatureTagId5 { get { return Item.FeatureTagId5; } }
    public int FeatureTagId6 { get { return Item.FeatureTagId6; } }

    public DateTime GetDailyLimitedDate()
    {
        return DateTime.MinValue;
    }
    #endregion
}
