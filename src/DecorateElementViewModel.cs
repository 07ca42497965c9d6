/*
 * Holds the display state of one decoration item in a build list: which lock or purchase state it
 * is in, its price and unlock cost, and its thumbnail and tag flags. UpdateElement is the main
 * entry point. It copies fields from the public displayObject, calls _updateElement to derive
 * State from user level, unlocks and quest progress, and uses that State to pick the unlock cost
 * and currency. It finishes with RefreshThumbnail, which can still force State to Hidden when the
 * item's assets are not downloaded. UserDataService comes from the parent BuildViewModel. Taps on
 * the item are passed to callbacks the parent supplies in the constructor.
 */
using System;
using UnityEngine;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using SellaZo.Models.DB;
using System.ComponentModel;
using SellaZo.Services;

public class DecorateElementViewModel : BaseViewModel
{
    #region Fields
    
    /// <summary>
    /// Public field set from outside. UpdateElement returns early when it is null, but
    /// UpdateStockAvailable, RefreshThumbnail and the unlock command use it without a null check.
    /// </summary>
    public IDecorationElement displayObject;
    /// <summary>
    /// Invoked with this view model when OnSelectedCommand executes, so the parent can tell which
    /// list entry was tapped.
    /// </summary>
    private Action<DecorateElementViewModel> _onSelectedCallback;

    private string _thumbnail;
    private int _stockAvailable;
    private bool _isGemItem;
    private bool _isGemUnlockItem;
    private string _uniqueboutiqueName;
    private int _cost;
    /// <summary>
    /// Starts as Locked and stays so until UpdateElement runs _updateElement.
    /// </summary>
    private DecorateElementState _State = DecorateElementState.Locked;
    private int _unlockLevel;
    private int _unlockQuestId;
    private bool _triggerDeselect;
    private bool _triggerSelect;
    private string _lockMessage;
    private bool _isSelected;
    private bool _isExistingCountShow;
    private int _existingCount;
    private bool _isMaxStock;

    /// <summary>
    /// Starts empty and is only written when the user data has IsCheating set.
    /// </summary>
    private string _cheatInfo = string.Empty;
    #endregion //Fields

    #region Constructor and Destructor

    /// <summary>
    /// parent must be non-null because its UserDataService is read straight away, and both
    /// callbacks are later invoked without null checks.
    /// </summary>
    public DecorateElementViewModel(BuildViewModel parent, Action<DecorateElementViewModel> onSelectedCallback, Action<IDecorationElement> onUnlockWithGemsClickedCallback)
    {
        Parent = parent;
        UserDataService = parent.UserDataService;

        _onSelectedCallback = onSelectedCallback;
        _onUnlockClickedCallback = onUnlockWithGemsClickedCallback;

        // Goes through the property rather than the field so that any bound view receives a change
        // notification.
        ShowUnlockButton = false;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Hides the base Parent with a typed version; the getter casts, so it throws
    /// InvalidCastException if base.Parent holds something that is not a BuildViewModel.
    /// </summary>
    public new BuildViewModel Parent
    {
        get { return (BuildViewModel)base.Parent; }
        set { base.Parent = value; }
    }

    public string Thumbnail
    {
        get
        {
            return _thumbnail;
        }

        set
        {
            _thumbnail = value;
            RaisePropertyChanged(() => Thumbnail);
        }
    }

    public int StockAvailable
    {
        get
        {
            return _stockAvailable;
        }

        set
        {
            _stockAvailable = value;
            RaisePropertyChanged(() => StockAvailable);
        }
    }

    public bool IsGemItem
    {
        get { return _isGemItem; }
        set 
        { 
            _isGemItem = value;
            RaisePropertyChanged(() => IsGemItem);
        }
    }

    public bool IsGemUnlockItem
    {
        get { return _isGemUnlockItem; }
        set
        {
            _isGemUnlockItem = value;
            RaisePropertyChanged(() => IsGemUnlockItem);
        }
    }

    public string UniqueboutiqueName
    {
        get { return _uniqueboutiqueName; }
        set 
        { 
            _uniqueboutiqueName = value;
            RaisePropertyChanged(() => UniqueboutiqueName);
        }
    }

    public int Cost
    {
        get { return _cost; }
        set
        {
            _cost = value;
            RaisePropertyChanged(() => Cost);
        }
    }

    public DecorateElementState State
    {
        get { return _State; }
        set
        {
            _State = value;
            RaisePropertyChanged(() => State);
        }
    }

    public int UnlockLevel
    {
        get { return _unlockLevel; }
        set
        {
            _unlockLevel = value;
            RaisePropertyChanged(() => UnlockLevel);
        }
    }

    public int UnlockQuestId
    {
        get { return _unlockQuestId; }
        set { _unlockQuestId = value; RaisePropertyChanged(() => UnlockQuestId); }
    }

    public bool TriggerDeselect
    {
        get
        {
            return _triggerDeselect;
        }
        set
        {
            RaisePropertyChanged(() => TriggerDeselect);
        }
    }

    public bool TriggerSelect
    {
        get
        {
            return _triggerSelect;
        }
        set
        {
            RaisePropertyChanged(() => TriggerSelect);
        }
    }

    public string LockMessage
    {
        get
        {
            return _lockMessage;
        }

        set
        {
            // The assignment is guarded, but the notification is raised on every set, even when
            // the text is unchanged.
            if (value != _lockMessage)
            {
                _lockMessage = value;
            }

            RaisePropertyChanged(() => LockMessage);
        }
    }
    
    public bool IsSelected
    {
        get { return _isSelected; }
        set { _isSelected = value; RaisePropertyChanged(() => IsSelected); }
    }

    public bool IsExistingCountShow
    {
        get { return _isExistingCountShow; }
        set { _isExistingCountShow = value; RaisePropertyChanged(() => IsExistingCountShow); }
    }

    public int ExistingCount
    {
        get { return _existingCount; }
        set { _existingCount = value; RaisePropertyChanged(() => ExistingCount); }
    }

    public bool IsMaxStock
    {
        get 
        { 
            return _isMaxStock; 
        }
        set 
        {
            _isMaxStock = value;
            RaisePropertyChanged(() => IsMaxStock); 
        }
    }

    #endregion //Properties

    #region Command

    private ICommand _onSelectedCommand;

    public ICommand OnSelectedCommand
    {
        // The command is created on first access and cached, so bindings always get the same
        // instance.
        get { return _onSelectedCommand ?? (_onSelectedCommand = new MvxCommand(_onSelect)); }
    }

    #endregion //Commands

    #region Callbacks

    protected virtual void _onSelect()
    {
        _onSelectedCallback(this);
    }
    #endregion //Callback

    #region Methods
    /// <summary>
    /// The optional sender and args match the PropertyChangedEventHandler signature, so this can be
    /// subscribed to change events directly; both arguments are ignored.
    /// </summary>
    public void UpdateElement(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (displayObject == null)
        {
            return;
        }

        IsGemItem = displayObject.IsGemItem;
        StockAvailable = displayObject.StockAvailable;
        Cost = displayObject.DisplayCost;
        UnlockLevel = displayObject.UnlockLevel;
        IsMaxStock = displayObject.IsMaxStock;
        UnlockQuestId = displayObject.UnlockQuestId;
        // Reset on every refresh, and nothing in this class sets it back to true.
        ShowUnlockButton = false;
        // Ids outside 0 to 5 match no case and leave the previous UniqueboutiqueName in place.
        switch (displayObject.BoutiqueId)
        {
            case 0:
                UniqueboutiqueName = string.Empty;
                break;
            case 1:
                UniqueboutiqueName = "SF";
                break;
            case 2:
                UniqueboutiqueName = "LV";
                break;
            case 3:
                UniqueboutiqueName = "MI";
                break;
            case 4:
                UniqueboutiqueName = "LA";
                break;
            case 5:
                UniqueboutiqueName = "NY";
                break;
        }

        // Must run before the cost logic below, because that logic branches on the State this call
        // sets.
        _updateElement();

        // True only when the parent's selected element is this same element object.
        IsSelected = Parent.SelectedElement == displayObject && Parent.SelectedElement != null;
        // The existing-count badge is cleared here when not selected but never turned on, so
        // showing it is left to other code.
        if (IsSelected == false)
        {
            IsExistingCountShow = false;
        }

        // For Locked items the service supplies both the unlock cost and, via the out flag,
        // whether that cost is in gems.
        if (State == DecorateElementState.Locked)
        {
            bool isGemUnlockItem;
            UnlockCost = UserDataService.GetUnlockItemCost(displayObject, out isGemUnlockItem);
            IsGemUnlockItem = isGemUnlockItem;
        }
        else if (State == DecorateElementState.NotDesigned)
        {
            // A positive GemCost takes priority over CoinCost; for example GemCost 0 and CoinCost
            // 500 gives UnlockCost 500 with IsGemUnlockItem false.
            if (displayObject.GemCost > 0)
            {
                // Floor tiles and wallpaper are priced through getTileWallPrice with the current
                // VIP level. Cost is overwritten too, so the displayed price matches the unlock
                // cost.
                if (displayObject.DecorationType == DecorationTypeEnum.FloorTile
                    || displayObject.DecorationType == DecorationTypeEnum.Wallpaper)
                {
                    UnlockCost = UserDataService.getTileWallPrice(UserDataService.CurrentVIPLevelConfig.VipLevel, displayObject.GemCost);
                    Cost = UnlockCost;
                }
                else
                {
                    UnlockCost = displayObject.GemCost;
                }

                IsGemUnlockItem = true;
            }
            else
            {
                if (displayObject.DecorationType == DecorationTypeEnum.FloorTile
                    || displayObject.DecorationType == DecorationTypeEnum.Wallpaper)
                {
                    UnlockCost = UserDataService.getTileWallPrice(UserDataService.CurrentVIPLevelConfig.VipLevel, displayObject.CoinCost);
                    Cost = UnlockCost;
                }
                else
                {
                    UnlockCost = displayObject.CoinCost;
                }

                IsGemUnlockItem = false;
            }
            
        }

        // Cleared first so a sprite from an earlier update does not remain when the element has no
        // manufacturer.
        CollectionSpriteName = string.Empty;

        // Only ids above 1 are looked up, so ids 0 and 1 always leave the sprite name empty.
        if (displayObject.ManufacturerId > 1)
        {
            Manufacturer manufacturer = UserDataService.GetManufacturer(displayObject.ManufacturerId);
            if (manufacturer != null)
            {
                CollectionSpriteName = string.Format("{0}", manufacturer.ManufacturerSmallImagePath);
            }
        }

        // Written only in cheat mode and never cleared otherwise; e.g. UnlockLevel 12 gives "Lv:
        // 12 " followed by the element name.
        if (UserDataService.UserData.IsCheating)
        {
            string name = string.Empty;
            int level = 0;

            if (displayObject != null)
            {
                name = displayObject.Name;
            }
            if (displayObject != null)
            {
                level = displayObject.UnlockLevel;
            }

            CheatInfo = "Lv: " + level + " " + name;
        }
        // Runs last because it may override the State computed above with Hidden.
        RefreshThumbnail();
    }

    /// <summary>
    /// Works out State. Example: user level 10, UnlockLevel 12, not unlocked, no quest and hide
    /// level 15 gives isLock true and State Locked; with UnlockLevel 20 it gives Hidden.
    /// </summary>
    void _updateElement(object sender = null, PropertyChangedEventArgs e = null)
    {
        bool isQuestLocked = false;
        // Cheat mode skips the quest check only; the level requirement below still applies.
        if (UserDataService.UserData.IsCheating)
        {
            isQuestLocked = false;
        }
        else if (UnlockQuestId > 0)
        {
            OmgQuest quest = GameController.Instance.QuestService.GetQuest(UnlockQuestId);

            // A quest counts as blocking when it cannot be found or is neither finished nor
            // rewarded.
            isQuestLocked = quest == null || !(quest.IsFinished() || quest.IsRewarded());
        }

        // The message names the quest block when there is one; otherwise it shows the level, e.g.
        // UnlockLevel 12 gives "Lv.12".
        if (isQuestLocked)
        {
            LockMessage = "Quest";
        }
        else
        {
            LockMessage = string.Format("Lv.{0}", UnlockLevel);
        }

        bool hasUnlocked = UserDataService.HasUserUnlockItem(displayObject);
        bool atLevel = UserDataService.UserData.UserLevel >= UnlockLevel;
        bool atQuest = !isQuestLocked;

        // An item the user has already unlocked is never locked; otherwise it is locked if either
        // the level or the quest requirement is unmet.
        bool isLock = !hasUnlocked && (!atLevel || !atQuest);

        if (hasUnlocked)
        {
            isLock = false;
        }

        if (isLock)
        {
            // A quest block, or an unlock level above the service's hide level, hides the item
            // entirely instead of showing it as Locked.
            if (isQuestLocked || UnlockLevel > UserDataService.GetFurnitureHideLevel())
            {
                State = DecorateElementState.Hidden;
            }
            else
            {
                State = DecorateElementState.Locked;
            }
        }
        else
        {
            // Items that need design go to Designed or NotDesigned according to the unlock record.
            // All other items go to HaveStock or CanBuy according to stock.
            if (displayObject.NeedDesign == true)
            {
                if (hasUnlocked == true)
                    State = DecorateElementState.Designed;
                else
                    State = DecorateElementState.NotDesigned;
            }
            else
            {
                // StockAvailable here is the value copied from displayObject earlier in
                // UpdateElement.
                if (StockAvailable > 0)
                {
                    State = DecorateElementState.HaveStock;
                }
                else
                {
                    State = DecorateElementState.CanBuy;
                }
            }
        }
    }

    /// <summary>
    /// This is the only place that sets MaxQuantity, so a plain UpdateElement never produces it.
    /// Locked and Hidden, including Hidden forced by RefreshThumbnail, take precedence over it.
    /// </summary>
    public virtual void UpdateStockAvailable(object sender = null, PropertyChangedEventArgs e = null)
    {
        StockAvailable = displayObject.StockAvailable;
        UpdateElement();

        if (State != DecorateElementState.Locked
            && State != DecorateElementState.Hidden
            && IsMaxStock)
        {
            State = DecorateElementState.MaxQuantity;
        }
    }

    /// <summary>
    /// Empty here; it is virtual, so a derived class can override it, and its signature lets it be
    /// attached as a PropertyChanged handler.
    /// </summary>
    public virtual void UpdateDisplayCost(object sender = null, PropertyChangedEventArgs e = null)
    {}

    #endregion

    public string CollectionSpriteName
    {
        get
        {
            return _collectionSpriteName;
        }
        set
        {
            _collectionSpriteName = value;
            RaisePropertyChanged(() => CollectionSpriteName);
        }
    }
    private string _collectionSpriteName;

    public bool IsNewItem
    {
        get { return _IsNewItem; }
        set
        {
            _IsNewItem = value;
            RaisePropertyChanged(() => IsNewItem);
        }
    }
    private bool _IsNewItem;

    public bool IsTimeLimited
    {
        get { return _IsTimeLimited; }
        set
        {
            _IsTimeLimited = value;
            RaisePropertyChanged(() => IsTimeLimited);
        }
    }
    private bool _IsTimeLimited;

    /// <summary>
    /// A plain field, so changes raise no property notification to bound views.
    /// </summary>
    public bool IsDownloading = false;

    /// <summary>
    /// Checks whether the furniture bundle for the element's UnlockLevel is downloaded; if so it
    /// shows the thumbnail and the tag flags, and if not it hides the item and clears them.
    /// </summary>
    public void RefreshThumbnail()
    {
        if (GameController.Instance.OmgBundleUpdateService.IsFurnitureDownloaded(displayObject.UnlockLevel) == true)
        {
            IsDownloading = false;
            Thumbnail = displayObject.Thumbnail;
            switch (displayObject.DisplayTagId)
            {
                case 116: // New
                    // The New tag is suppressed for Hidden items, but the Time Limited tag is
                    // shown whatever the State.
                    if (State != DecorateElementState.Hidden)
                    {
                        IsTimeLimited = false;
                        IsNewItem = true;
                    }
                    else
                    {
                        IsTimeLimited = false;
                        IsNewItem = false;
                    }
                    break;
                case 118: // Time Limited
                    IsTimeLimited = true;
                    IsNewItem = false;
                    break;
                default: // none
                    IsTimeLimited = false;
                    IsNewItem = false;
                    break;
            }
        }
        else
        {
            bool unlockit = false;
            // Decoration types other than these three leave unlockit false, so only the level test
            // below can mark them as downloading.
            switch (displayObject.DecorationType)
            {
                case DecorationTypeEnum.Furniture:
                    unlockit = UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Furniture), displayObject.UnlockId);
                    break;
                case DecorationTypeEnum.Wallpaper:
                    unlockit = UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.Wallpaper), displayObject.UnlockId);
                    break;
                case DecorationTypeEnum.FloorTile:
                    unlockit = UserDataService.HasUserUnlockItem(UserUnlockItem.GetUnlockType(UnlockTypeEnum.FloorTile), displayObject.UnlockId);
                    break;
            }

            // Marks items the user could already use as downloading; for example, UnlockLevel 5
            // with user level 8 sets it. When neither test passes, the field keeps its earlier
            // value.
            if (unlockit == true || displayObject.UnlockLevel <= UserDataService.UserData.UserLevel)
            {
                IsDownloading = true;
            }

            // Forced to Hidden whatever State was derived earlier, with a null thumbnail until the
            // assets arrive.
            State = DecorateElementState.Hidden;
            Thumbnail = null;
            IsTimeLimited = false;
            IsNewItem = false;
        }
    }

    #region Command

    public bool ShowUnlockButton
    {
        get
        {
            return _showUnlockWithGemsButton;
        }
        set
        {
            // The guard only avoids a redundant write; the notification is raised on every set.
            if (value != _showUnlockWithGemsButton)
            {
                _showUnlockWithGemsButton = value;
            }

            RaisePropertyChanged(() => ShowUnlockButton);
        }
    }

    private bool _showUnlockWithGemsButton;

    public ICommand UnlockCommand
    {
        get { return _unlockCommand ?? (_unlockCommand = new MvxCommand(_onUnlockClicked)); }
    }
    
    private ICommand _unlockCommand;

    private Action<IDecorationElement> _onUnlockClickedCallback;

    /// <summary>
    /// Passes the decoration element itself rather than this view model to the parent's unlock
    /// handler.
    /// </summary>
    private void _onUnlockClicked()
    {
        _onUnlockClickedCallback(displayObject);
    }

    /// <summary>
    /// Holds the gem or coin cost depending on the branch in UpdateElement; IsGemUnlockItem tells
    /// which currency applies.
    /// </summary>
    public int UnlockCost
    {
        get { return _unlockWithGemsCost; }
        set 
        {
            _unlockWithGemsCost = value;
            RaisePropertyChanged(() => UnlockCost);
        }
    }

    private int _unlockWithGemsCost;

    #endregion

    #region Cheat Info

    /// <summary>
    /// Shown only in cheat mode, where UpdateElement fills it with the unlock level and the element
    /// name.
    /// </summary>
    public string CheatInfo
    {
        get
        {
            return _cheatInfo;
        }

        set
        {
            _cheatInfo = value;
            RaisePropertyChanged(() => CheatInfo);
        }
    }
    #endregion
}
