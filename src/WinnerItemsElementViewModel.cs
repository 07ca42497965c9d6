/*
 * A view model for one contest-winner item tile. It works out the item's lock state, lock label,
 * price, currency and discount once, in the constructor, from the dressup object and the user's
 * data. Its commands then drive the UI: buy, show or hide the info panel, and select. Buying
 * either explains why the item is locked through an alert or passes the purchase to the dressup
 * view model. Every property setter raises a change notification, so the bound view updates
 * whenever the constructor, a command or a purchase callback assigns a value.
 */
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using UnityEngine;

public class WinnerItemsElementViewModel : DressupElementViewModel
{
    /// <summary>
    /// All derived state is computed here in a fixed order, because later steps read earlier
    /// results. The cost needs the VIP level, the lock message needs the item flags, and Locked,
    /// IsFree and IsCost come last. onSelectElement is called at the start of every tile command.
    /// rank is only stored for display and for building the purchase event name.
    /// </summary>
    public WinnerItemsElementViewModel(int index, UserDataService userDataService, IDressupViewModel parent, IDressupObject dressupObject, bool isTodayOnly, Action<WinnerItemsElementViewModel> onSelectElement, string rank)
        : base(index, userDataService, parent, dressupObject, null)
    {
        Rank = rank;
        IsShowInfo = false;
        OnSelectElement = onSelectElement;
        DressupObject = dressupObject;
        IsTodayOnly = isTodayOnly;
        // Until the item's bundle is downloaded for its unlock level, the thumbnail stays an empty
        // string instead of the object's thumbnail.
        if (GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(DressupObject.GetUnlockLevel()))
        {
            ItemThumbnail = DressupObject.GetThumbnail();
        }
        else
        {
            ItemThumbnail = string.Empty;
        }
        Name = dressupObject.GetName();
        Item currentItem = UserDataService.GetItem(DressupObject.GetItemId());
        bool hasItem = UserDataService.HasUserUnlockItem(dressupObject);
        isHiddenItem = dressupObject.IsHidden;
        // An item counts as high level when it unlocks more than 15 levels above the user. For
        // example, at user level 10 an unlock level of 26 is high level, but 25 is not.
        IsHighLevelItem = dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel + 15;
        // High-level items are never flagged as downloading, even when their bundle is missing, so
        // they do not trigger the download alert.
        isDownloading = !GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(DressupObject.GetUnlockLevel()) && !IsHighLevelItem;
        UnlockLevel = dressupObject.GetUnlockLevel();
        IsSold = GameController.Instance.UserDataService.HasUserUnlockItem(DressupObject);
        
        isMysteryItem = GameController.Instance.MysteryService.IsMysteryContentItem(dressupObject.GetItemId());
        isMysteryRewardItem = GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, dressupObject.GetItemId());
        isQuestRewardItem = dressupObject.GetUnlockQuestId() > 0;
        isDailySpecialItem = dressupObject.GetDailyLimitedDate() != DateTime.MinValue;
        // Compares against the values of today's daily-special entries, so an item that is a daily
        // special on another date gets true only in isDailySpecialItem.
        isDailySpecialItemToday = UserDataService.DailySpecialItems.Select(x => x.Value).Contains(dressupObject);
        isDailySpecialItemBefore = isDailySpecialItem && !isDailySpecialItemToday;
        isVipShopItem = dressupObject.GetMinVipLevel() > 0;
        isSpecialDealItem = false;
        isVipItem = false;
        // Any reward deal set found for this item id marks it as a reward-deal item.
        isRewardDealItem = UserDataService.GetRewardDealSet(UnlockTypeEnum.Item, dressupObject.GetItemId()) != null;
        vipLevel = 0;

        // Without an item record, isPreviousLimitedBrandItem keeps its default of false.
        if (currentItem != null)
        {
            isPreviousLimitedBrandItem = currentItem.IsLimitedBrandItem && dressupObject.IsHidden;
        }

        // The quest event check runs only for these four object types; any other type keeps
        // isQuestEventItem false.
        if (DressupObject is Product || DressupObject is Pose ||
            DressupObject is YouCustomization || DressupObject is Expression)
        {
            isQuestEventItem = DressupObject.GetQuestEventId() > 0;
        }

        // Only the first special-deal entry that matches both unlock type and unlock id counts,
        // because the break ends the loop.
        foreach (SpecialDealContent specialDealContent in UserDataService.SpecialDealContentList)
        {
            if (UserUnlockItem.GetUnlockTypeEnum(specialDealContent.UnlockType) == dressupObject.UnlockType &&
                    specialDealContent.UnlockId == dressupObject.UnlockId)
            {
                SpecialDealContent.ContentType specialDealContentType = specialDealContent.DealContentType;
                // A SPECIAL_DEAL entry marks a deal item. Any other content type marks a VIP item,
                // and the entry's ContentDealId is used as the VIP level that unlocks it.
                if (specialDealContentType.Equals(SpecialDealContent.ContentType.SPECIAL_DEAL))
                {
                    isSpecialDealItem = true;
                }
                else
                {
                    isVipItem = true;
                    vipLevel = specialDealContent.ContentDealId;

                    VIPLevelConfig vipLevelConfig = UserDataService.GetVIPLevelConfig(vipLevel);
                    if (vipLevelConfig != null)
                    {
                        vipBundleName = vipLevelConfig.BundleName;
                    }
                }
                break;
            }
        }

        // The current VIP level feeds getDesignCost, so design prices depend on the user's VIP
        // tier.
        int vipLevelLimit = UserDataService.CurrentVIPLevelConfig.VipLevel;

        // A product the user has reached by level is priced by its design cost. GemDesignCost is
        // used in gems when it is above 0; otherwise DesignCost is used in coins. For example,
        // GemDesignCost 0 and DesignCost 500 give getDesignCost(vipLevel, 500) in coins.
        if (DressupObject is Product && DressupObject.GetUnlockLevel() <= UserDataService.UserData.UserLevel)
        {
            Product product = (Product)DressupObject;
            Cost = product.GemDesignCost <= 0 ? UserDataService.getDesignCost(vipLevelLimit, product.DesignCost) 
                                              : UserDataService.getDesignCost(vipLevelLimit, product.GemDesignCost);
            CurrencyType = product.GemDesignCost <= 0 ? CurrencyType.CURRENCY_COIN : CurrencyType.CURRENCY_GEM; 
        }
        else if (DressupObject is DressupViewModel.CurrentlyWornItem)
        {
            // A currently worn item is priced through its underlying product in the same way. With
            // no product, Cost and CurrencyType keep their defaults.
            DressupViewModel.CurrentlyWornItem currentlyWornItem = (DressupViewModel.CurrentlyWornItem)DressupObject;
            if (currentlyWornItem.Product != null)
            {
                Cost = currentlyWornItem.Product.GemDesignCost <= 0 ? UserDataService.getDesignCost(vipLevelLimit, currentlyWornItem.Product.DesignCost) 
                                                                : UserDataService.getDesignCost(vipLevelLimit, currentlyWornItem.Product.GemDesignCost);
                CurrencyType = currentlyWornItem.Product.GemDesignCost <= 0 ? CurrencyType.CURRENCY_COIN : CurrencyType.CURRENCY_GEM;
            }
        }
        else
        {
            bool isGem;
            // Retrieve the cost of unlocking the given item and whether its purchased with gems or not
            Cost = UserDataService.GetUnlockItemCost(DressupObject, out isGem);
            CurrencyType = isGem ? CurrencyType.CURRENCY_GEM : CurrencyType.CURRENCY_COIN;
        }

        // DiscountCost starts equal to Cost and is replaced only for an item that is on today's
        // daily sale.
        DiscountCost = Cost;
        if (isDailySpecialItemToday && UserDataService.IsDailyOnSaleItem(DressupObject))
        {
            DiscountCost = UserDataService.GetDailySpecialCost(DressupObject, Cost);
        }
        // The discount fraction is turned into a whole percent, so 0.25 becomes 25.
        Discount = (Mathf.RoundToInt(UserDataService.GetDiscountPercent(DressupObject) * 100));
        
        // Builds a debug label such as "Lv: 12 <name> <id>". The id defaults to the item id. For
        // poses and expressions it becomes the animation asset id, and for items with id 0 it
        // becomes the library asset id.
        if (UserDataService.UserData.IsCheating)
        {
            int appLibId = 0;
            if (DressupObject != null) appLibId = DressupObject.GetItemId();
            if (DressupObject.UnlockType == UnlockTypeEnum.Pose) appLibId = (DressupObject as Pose).BodyAnimationAssetId;
            if (DressupObject.UnlockType == UnlockTypeEnum.Expression) appLibId = (DressupObject as Expression).FaceAnimationAssetId;
            if (DressupObject.UnlockType == UnlockTypeEnum.Item && DressupObject.GetItemId() == 0) appLibId = (DressupObject as Item).AppLibraryJsonAssetId;
            CheatItemInfo = "Lv: " + UnlockLevel + " " + Name + " " + appLibId;
        }

        // The first matching condition in this chain sets the lock label, so a quest-event item
        // shows "Locked" even if it is also a mystery item. If no condition matches, lockMessage
        // keeps its previous value.
        if (isQuestEventItem)
        {
            lockMessage = "Locked";
        }
        else if (isMysteryItem || isMysteryRewardItem)
        {
            lockMessage = "Collection";
        }
        else if (dressupObject.GetUnlockQuestId() > 0)
        {
            lockMessage = "Quest";
        }
        else if (isDailySpecialItemBefore)
        {
            lockMessage = "Daily Specials";
        }
        else if (isSpecialDealItem)
        {
            lockMessage = "Deals";
        }
        else if (isPreviousLimitedBrandItem)
        {
            lockMessage = "Limited Brand";
        }
        else if (isRewardDealItem)
        {
            lockMessage = "Reward Deal";
        }
        else if (isHiddenItem)
        {
            lockMessage = "Locked";
        }
        else if (dressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel)
        {
            lockMessage = "Lv." + UnlockLevel;
        }

        // These two VIP checks run after the chain, so "VIP" overrides any label picked above.
        if (isVipShopItem && dressupObject.GetMinVipLevel() > UserDataService.UserData.UserVIP_Level)
        {
            lockMessage = "VIP";
        }

        // A VIP deal item always shows "VIP" here, even when the user's VIP level already unlocks
        // it.
        if (isVipItem)
        {
            lockMessage = "VIP";
        }

        // Locked also follows a precedence order. Worn or owned items are never locked, and the
        // special-source flags lock the item outright. VIP deal items compare the required level
        // with the user's VIP level, and only ordinary items ask UserDataService.IsLocked.
        if (dressupObject is DressupViewModel.CurrentlyWornItem)
        {
            Locked = false;
        }
        else if (hasItem)
        {
            Locked = false;
        }
        else if (isMysteryItem || isMysteryRewardItem || isDailySpecialItemBefore ||
            isSpecialDealItem || IsHighLevelItem || isPreviousLimitedBrandItem || isRewardDealItem)
        {
            Locked = true;
        }
        else if (isVipItem)
        {
            if (vipLevel > UserDataService.UserData.UserVIP_Level)
            {
                Locked = true;
            }
            else
            {
                Locked = false;
            }
        }
        else if (isHiddenItem)
        {
            Locked = true;
        }
        else
        {
            Locked = UserDataService.IsLocked(dressupObject);
        }

        // An item is free only when it is a daily special today and its base Cost is 0. A plain
        // zero-cost item is not shown as free.
        IsFree = Cost == 0 && isDailySpecialItemToday;
        // Only unlocked, non-free items show a price and can go through the purchase path in
        // _OnBuyItem.
        IsCost = !IsFree && !Locked;
    }

    /// <summary>
    /// Called at the start of the buy, show-info and select commands, so the owning view can track
    /// the element that was last touched.
    /// </summary>
    public Action<WinnerItemsElementViewModel> OnSelectElement;

    public CurrencyType CurrencyType
    {
        get { return _CurrencyType; }
        set {
            _CurrencyType = value;
            RaisePropertyChanged(() => CurrencyType);
        }
    }

    public bool IsTodayOnly
    {
        get { return _IsTodayOnly; }
        set {
            _IsTodayOnly = value;
            RaisePropertyChanged(() => IsTodayOnly);
        }
    }

    public int Discount
    {
        get { return _Discount; }
        set {
            _Discount = value;
            RaisePropertyChanged(() => Discount);
        }
    }

    public int Cost
    {
        get { return _Cost; }
        set {
            _Cost = value;
            RaisePropertyChanged(() => Cost);
        }
    }

    public int DiscountCost
    {
        get { return _DiscountCost; }
        set {
            _DiscountCost = value;
            RaisePropertyChanged(() => DiscountCost);
        }
    }

    private CurrencyType _CurrencyType;

    private bool _IsTodayOnly;

    private int _Discount;
    private int _Cost;
    private int _DiscountCost;
    /// <summary>
    /// These serialized backing fields hold the state exposed by the bindable properties below.
    /// </summary>
    [SerializeField] private bool _IsSold;
    [SerializeField] private bool _IsShowInfo;
    [SerializeField] private string _ItemThumbnail;
    [SerializeField] private bool _IsCost;
    [SerializeField] private bool _IsFree;
    [SerializeField] private string _lockMessage;
    [SerializeField] private bool _isHighLevelItem;
    [SerializeField] private string _rank;
    private bool isMysteryItem;
    private bool isMysteryRewardItem;
    private bool isQuestRewardItem;
    private bool isQuestEventItem;
    private bool isDailySpecialItem;
    private bool isDailySpecialItemToday;
    private bool isDailySpecialItemBefore;
    private bool isSpecialDealItem;
    private bool hasUserUnlockItem;
    public string CheatItemInfo { get { return _CheatItemInfo; } set { _CheatItemInfo = value; RaisePropertyChanged(() => CheatItemInfo); } }
    private string _CheatItemInfo = string.Empty;
    private bool isVipShopItem;
    private bool isVipItem;
    private bool isRewardDealItem;
    private bool isPreviousLimitedBrandItem;
    private bool isHiddenItem;

    private int vipLevel;
    private string vipBundleName = string.Empty;

    /// <summary>
    /// Checks whether the part is sold or not
    /// </summary>
    public bool IsSold
    {
        get
        {
            return _IsSold;
        }

        set
        {
            _IsSold = value;
            RaisePropertyChanged(() => IsSold);
        }
    }

    public bool IsShowInfo
    {
        get
        {
            return _IsShowInfo;
        }

        set
        {
            _IsShowInfo = value;
            RaisePropertyChanged(() => IsShowInfo);
        }
    }

    public string ItemThumbnail
    {
        get
        {
            return _ItemThumbnail;
        }

        set
        {
            _ItemThumbnail = value;
            RaisePropertyChanged(() => ItemThumbnail);
        }
    }

    /// <summary>
    /// Checks whether the part is paid or not
    /// </summary>
    public bool IsCost
    {
        get
        {
            return _IsCost;
        }

        set
        {
            _IsCost = value;
            RaisePropertyChanged(() => IsCost);
        }
    }

    /// <summary>
    /// Checks whether the part is free
    /// </summary>
    public bool IsFree
    {
        get
        {
            return _IsFree;
        }

        set
        {
            _IsFree = value;
            RaisePropertyChanged(() => IsFree);
        }
    }

    /// <summary>
    /// True only while getDressupViewModel returns a non-null view model.
    /// </summary>
    public bool IsInDressupView
    {
        get
        {
            return getDressupViewModel() != null;
        }
    }

    public string lockMessage
    {
        get
        {
            return _lockMessage;
        }

        set
        {
            _lockMessage = value;
            RaisePropertyChanged(() => lockMessage);
        }
    }

    /// <summary>
    /// Determines whether the Item is high level item or not,
    /// </summary>
    public bool IsHighLevelItem
    {
        get
        {
            return _isHighLevelItem;
        }

        set
        {
            _isHighLevelItem = value;
            RaisePropertyChanged(() => IsHighLevelItem);
        }
    }

    public string Rank
    {
        get
        {
            return _rank;
        }

        set
        {
            _rank = value;
            RaisePropertyChanged(() => Rank);
        }
    }

    /// <summary>
    /// Updates this instance.
    /// </summary>
    public void Update()
    {
        // Refreshes IsSold from the user's unlocked items. It is called after a successful
        // purchase so the tile shows as sold.
        IsSold = GameController.Instance.UserDataService.HasUserUnlockItem(DressupObject);
    }

    #region Command BuyCommand

    private ICommand _BuyCommand;

    /// <summary>
    /// Gets the BuyCommand command.
    /// </summary>
    public ICommand BuyCommand
    {
        // The command is created on first access and then reused.
        get { return _BuyCommand ?? (_BuyCommand = new MvxCommand(_OnBuyItem)); }
    }

    private void _OnBuyItem()
    {
        // The element is reported as selected before any lock check, so selection happens even
        // when the tap only shows an alert.
        OnSelectElement(this);

        // When IsCheating is set, all lock explanations are skipped and the code goes straight to
        // the IsCost purchase check.
        if (!UserDataService.UserData.IsCheating)
        {
            Item currentItem = UserDataService.GetItem(DressupObject.GetItemId());

            // These checks mirror the order used for lockMessage, so the alert matches the label.
            // Branches that return end the tap. The others still reach the IsCost check below,
            // which locked items normally fail because IsCost was set to false when Locked was
            // true.
            if (isQuestEventItem)
            {
                ShowAlert(AlertFactory.CreateQuestEventItemLockedPopup(), null, null);
                return;
            }
            if (isMysteryItem || isMysteryRewardItem)
            {
                if (currentItem != null)
                {
                    if (isMysteryItem)
                    {
                        MysterySet mysterySet = GameController.Instance.MysteryService.GetMysterySetById(currentItem.CollectionId);
                        if (mysterySet != null)
                        {
                            ShowAlert(AlertFactory.CreateCollectionItemLockedPopup(
                                DressupObject.GetName(), mysterySet.DisplayName), null, null);
                        }
                    }
                    else
                    {
                        // For a mystery reward item, the first mystery set whose reward is this
                        // item id with type "item" names the collection in the alert.
                        foreach (KeyValuePair<MysterySet, List<MysterySetContent>> entry in GameController.Instance.MysteryService.FullMysterySetDict)
                        {
                            if (entry.Key.RewardContentId == currentItem.ItemId
                                && entry.Key.RewardContentTypeName.Equals("item"))
                            {
                                ShowAlert(AlertFactory.CreateCollectionItemLockedPopup(
                                    DressupObject.GetName(), entry.Key.DisplayName), null, null);
                                break;
                            }
                        }
                    }
                }
            }
            else if (isQuestRewardItem)
            {
                // A quest reward item with no quest id shows no alert and falls through to the
                // IsCost check.
                if (DressupObject.GetUnlockQuestId() > 0)
                {
                    ShowAlert(AlertFactory.CreateQuestItemLockedPopup(
                            DressupObject.GetName(),
                            GameController.Instance.QuestService.GetQuestTitle(DressupObject.GetUnlockQuestId()),
                            GameController.Instance.QuestService.GetQuestRequiredLevel(DressupObject.GetUnlockQuestId())), null, null);
                    return;
                }
            }
            else if (isDailySpecialItemBefore)
            {
                ShowAlert(AlertFactory.CreateDailyLimitedItemLockedAlert(DressupObject.GetName()), null, null);
                return;
            }
            else if (isSpecialDealItem)
            {
                if (currentItem != null)
                {
                    SpecialDeal specialDeal = UserDataService.GetSpecialDeal(currentItem.DealId);
                    if (specialDeal != null)
                    {
                        ShowAlert(AlertFactory.CreateBundleDealItemLockedPopup(
                            DressupObject.GetName(), specialDeal.DealName), null, null);
                    }
                }
            }
            else if (isPreviousLimitedBrandItem)
            {
                // Products name their brand in the alert; other objects get the look variant
                // without a brand.
                if (DressupObject.IsProduct())
                {
                    Brand brand = UserDataService.GetBrand(currentItem.BrandId);
                    ShowAlert(AlertFactory.CreateLimitedEditionItemLockedPopup(
                            DressupObject.GetName(),
                            brand.DisplayName), null, null);
                }
                else
                {
                    ShowAlert(AlertFactory.CreateLimitedEditionLookItemLockedPopup(
                            DressupObject.GetName()), null, null);
                }
                return;
            }
            else if (isRewardDealItem)
            {
                RewardDealSet rewardDealSet =
                    UserDataService.GetRewardDealSet(UnlockTypeEnum.Item, DressupObject.GetItemId());
                ShowAlert(AlertFactory.CreateRewardDealItemLockedAlert(
                    DressupObject.GetName(), rewardDealSet.DisplayName), null, null);
            }
            else if (isVipShopItem)
            {
                ShowAlert(AlertFactory.CreateLockedVipItem(DressupObject.GetName(), DressupObject.GetMinVipLevel()), null, null);
            }
            else if (isVipItem)
            {
                ShowAlert(
                    AlertFactory.CreateVIPItemLockedAlert(string.Empty, string.Empty, 0), null, null);
            }
            else if (isHiddenItem)
            {
                ShowAlert(AlertFactory.CreateSpecialItemLockedAlert(DressupObject.GetName()), null, null);
            }
            else if (IsHighLevelItem)
            {
                ShowAlert(AlertFactory.CreateHighLevelItemLocked(DressupObject.GetName()), null, null);
                return;
            }
            else if (DressupObject.GetUnlockLevel() > UserDataService.UserData.UserLevel && Locked)
            {
                // For a level-locked item, the first tap only switches the tile to its priced,
                // unlocked state. A second tap then no longer matches this branch, because Locked
                // is now false, and reaches the purchase below.
                IsCost = true;
                Locked = false;
                return;
            }
        }

        // Purchases are tagged with the contest-winner transaction place, so callers can tell them
        // apart from other shop buys.
        if (IsCost)
        {
            TransactionPlace transactionPlace = TransactionPlace.CONTEST_WINNER_ITEM;
            // A product the user has not designed yet but has reached by level goes through
            // Design; everything else goes through UnlockOrBuy.
            if (DressupObject.IsProduct() && !UserDataService.HasUserDesignedProduct(DressupObject.GetProductId()) && UserDataService.UserData.UserLevel >= DressupObject.GetUnlockLevel())
            {
                GameController.Instance.MainMenuViewModel.DressupViewModel.Design((Product)DressupObject, delegate (bool success)
                {
                    if (success)
                    {
                        // The event name removes spaces from the lowercased rank. For example,
                        // rank "Top 10" at user level 12 gives
                        // buy_contest_winner_items_top10_lv12, sent with value 1 before IsSold is
                        // refreshed.
                        TenjinService.SendEvent("buy_contest_winner_items_" + Rank.ToLower().Replace(" ", string.Empty) + "_lv" + UserDataService.UserData.UserLevel, 1);
                        Update();
                    }
                }, transactionPlace);
            }
            else
            {
                GameController.Instance.MainMenuViewModel.DressupViewModel.UnlockOrBuy(DressupObject, delegate (bool success)
                {
                    if (success)
                    {
                        TenjinService.SendEvent("buy_contest_winner_items_" + Rank.ToLower().Replace(" ", string.Empty) + "_lv" + UserDataService.UserData.UserLevel, 1);
                        Update();
                    }
                }, transactionPlace);
            }
        }
    }

    #endregion

    #region Command ShowInfoCommand

    private ICommand _ShowInfoCommand;

    /// <summary>
    /// Gets the ShowInfoCommand command.
    /// </summary>
    public ICommand ShowInfoCommand
    {
        get { return _ShowInfoCommand ?? (_ShowInfoCommand = new MvxCommand(_ShowInfo)); }
    }

    private ICommand _HideInfoCommand;

    /// <summary>
    /// Gets the HideInfoCommand command.
    /// </summary>
    public ICommand HideInfoCommand
    {
        get { return _HideInfoCommand ?? (_HideInfoCommand = new MvxCommand(_HideInfo)); }
    }

    /// <summary>
    /// High-level items ignore the tap entirely. For other items, a missing bundle shows the
    /// download alert instead of opening the info panel.
    /// </summary>
    private void _ShowInfo()
    {
        if (!IsHighLevelItem)
        {
            OnSelectElement(this);
            if (isDownloading)
            {
                GameController.Instance.ShowBundleDownloadingAlert();
            }
            else
            {
                IsShowInfo = true;
            }
        }
    }

    private void _HideInfo()
    {
        IsShowInfo = false;
    }

    #endregion

    #region Command SelectAssetCommand

    private ICommand _SelectAssetCommand;

    /// <summary>
    /// Gets the SelectAssetCommand command.
    /// </summary>
    public ICommand SelectAssetCommand
    {
        get { return _SelectAssetCommand ?? (_SelectAssetCommand = new MvxCommand(_SelectAsset)); }
    }

    /// <summary>
    /// Unlike _ShowInfo, the download alert here does not stop the rest of the method. An open info
    /// panel is closed on every select of an item that is not high level.
    /// </summary>
    private void _SelectAsset()
    {
        if (!IsHighLevelItem)
        {
            OnSelectElement(this);
            if (isDownloading)
            {
                GameController.Instance.ShowBundleDownloadingAlert();
            }
            if (IsShowInfo)
            {
                IsShowInfo = !IsShowInfo;
            }
        }
    }

    #endregion
}
