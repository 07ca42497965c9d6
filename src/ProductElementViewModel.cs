/*
 * Builds the display state for one product tile. UpdateAsset loads the Product by id, and
 * _checkLock works out the lock flag, lock label and ProductState from ownership, mystery
 * membership, unlock level, quest and VIP level. UpdateAsset then hides items whose bundle is not
 * downloaded and fills in costs, order time, collection icon and boutique code. Each assignment to
 * State recomputes the quest-event flag, which RefreshThumbnail later reads to pick a badge. Taps
 * go out through the select and gems-unlock callbacks given to the constructor.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using System.Windows.Input;

public class ProductElementViewModel: BaseViewModel
{

    #region fields

    public enum ProductState
    { Locked, NotDesigned, Designed, Hidden }

    #endregion

    #region Properties

    private ProductState _state;
    public ProductState State
    {
        get { return _state; }
        // UpdateQuestEventUI runs before the notification, so IsQuestEventLimited is already
        // current when bindings react to the new State. It runs on every assignment, even when the
        // value does not change.
        set { _state = value; UpdateQuestEventUI(value); RaisePropertyChanged(() => State); }
    }

    public Product Product { get; private set; }

    private bool _isSelected;
    public bool IsSelected
    {
        get { return _isSelected; }
        set { _isSelected = value; RaisePropertyChanged(() => IsSelected); }
    }

    private bool _isDownloading;
    public bool IsDownloading
    {
        get { return _isDownloading; }
        set { _isDownloading = value; RaisePropertyChanged(() => IsDownloading); }
    }
    
    private bool _locked;
    public bool Locked
    {
        get { return _locked; }
        set
        {
            _locked = value;
            RaisePropertyChanged(() => Locked);
            // DisplayNeverOrdered depends on _locked, so its change is raised here as well as from
            // HasStockedBefore.
            RaisePropertyChanged(() => DisplayNeverOrdered);
        }
    }

    private string _lockMessage;
    public string LockMessage
    {
        get { return _lockMessage; }
        set
        {
            if (value != _lockMessage)
            {
                _lockMessage = value;
            }
            RaisePropertyChanged(() => LockMessage);
        }
    }

    private string _uniqueboutiqueName;
    public string UniqueboutiqueName
    {
        get { return _uniqueboutiqueName; }
        set
        {
            this._uniqueboutiqueName = value;
            this.RaisePropertyChanged(() => UniqueboutiqueName);
        }
    }

    private bool _hasStockedBefore;
    public bool HasStockedBefore
    {
        get { return _hasStockedBefore; }
        set
        {
            _hasStockedBefore = value; 
            RaisePropertyChanged(() => HasStockedBefore);
            RaisePropertyChanged(() => DisplayNeverOrdered);
        }
    }

    /// <summary>
    /// True only when the product has never been stocked and is not locked, so locked items never
    /// show the never-ordered marker.
    /// </summary>
    public bool DisplayNeverOrdered
    {
        get
        {
            return !_hasStockedBefore && !_locked;
        }
    }


    private bool _isWearing;
    public bool IsWearing
    {
        get { return _isWearing; }
        set { _isWearing = value; RaisePropertyChanged(() => IsWearing); }
    }

    private bool _onSelected;
    public bool OnSelected
    {
        get { return _onSelected; }
        set
        {
            _onSelected = value;
            RaisePropertyChanged(() => OnSelected);
        }
    }

    private int _orderCost;
    public int OrderCost
    {
        get { return _orderCost; }
        set { _orderCost = value; RaisePropertyChanged(() => OrderCost); }
    }

    private int _orderTime;
    public int OrderTime
    {
        get { return _orderTime; }
        set { _orderTime = value; RaisePropertyChanged(() => OrderTime); }
    }

    private int _existingCount;
    public int ExistingCount
    {
        get { return _existingCount; }
        set { _existingCount = value; RaisePropertyChanged(() => ExistingCount); }
    }

    #endregion


    private ICommand _SelectAssetCommand;
    public ICommand SelectAssetCommand
    {
        get { return _SelectAssetCommand ?? (_SelectAssetCommand = new MvxCommand(SelectAsset)); }
    }

    private bool _IsNewItem;
    public bool IsNewItem
    {
        get { return _IsNewItem; }
        set { _IsNewItem = value; RaisePropertyChanged(() => IsNewItem); }
    }
    private bool _IsDesignNewItem;
    public bool IsDesignNewItem
    {
        get { return _IsDesignNewItem; }
        set { _IsDesignNewItem = value; RaisePropertyChanged(() => IsDesignNewItem); }
    }

    private bool _IsTimeLimited;
    public bool IsTimeLimited
    {
        get { return _IsTimeLimited; }
        set { _IsTimeLimited = value; RaisePropertyChanged(() => IsTimeLimited); }
    }

    private bool _IsDesignTimeLimited;
    public bool IsDesignTimeLimited
    {
        get { return _IsDesignTimeLimited; }
        set { _IsDesignTimeLimited = value; RaisePropertyChanged(() => IsDesignTimeLimited); }
    }

    private bool  _IsQuestEventLimited;
    public bool IsQuestEventLimited
    {
        get { return _IsQuestEventLimited; }
        set {   _IsQuestEventLimited = value;   RaisePropertyChanged(()=>IsQuestEventLimited); }
    }

    public DateTime QuestEventEndTime;

    /// <summary>
    /// Called when the selected asset is changed
    /// </summary>
    Action<Product> OnSelectedCallback;

    #region ProductElementViewModel

    string _cheatInfo = string.Empty;
    /// <summary>
    /// The parent must already have a UserDataService, because it is copied from there. An assetId
    /// of 0 skips loading, which leaves Product null until UpdateAsset or Refresh is called.
    /// </summary>
    public ProductElementViewModel(BaseViewModel parent, int assetId, Action<Product> onSelectedCallback, Action<Product> onUnlockWithGemsClickedCallback)
    {
        this.OnSelectedCallback = onSelectedCallback;

        this._onUnlockWithGemsClickedCallback = onUnlockWithGemsClickedCallback;

        this.Parent = parent;
        this.UserDataService = parent.UserDataService;
        if (assetId != 0)
        {
            UpdateAsset(assetId);
        }
    }

    private void SelectAsset()
    {
        // Passes the current Product to the callback, which is null if no asset was ever loaded.
        OnSelectedCallback(Product);
    }

    private string _thumbnail;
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

    /// <summary>
    /// A product with no quest event id, or one that is already designed, is never quest-event
    /// limited. Any other product is marked limited. Its end time is copied only when an active or
    /// outdated quest with a user quest exists; otherwise the previous QuestEventEndTime is kept.
    /// </summary>
    private void UpdateQuestEventUI(ProductElementViewModel.ProductState value)
    {
        if (Product == null || Product.GetQuestEventId() == 0)
        {
            IsQuestEventLimited = false;
            return;
        }

        bool isQuestAvaliable = GameController.Instance.QuestService.IsQuestEventAvaliable(Product.GetQuestEventId());  

        if(value == ProductState.Designed)
        {
            IsQuestEventLimited = false;
            return;
        }

        var quest = GameController.Instance.QuestService.GetOutdatedOrActiveQuestEventQuest(Product.GetQuestEventId());

        if(quest != null)
        {
            var userQuest = quest.UserQuest;
            if (userQuest != null)
            {
                QuestEventEndTime = userQuest.EndTime;
            }
        }

        IsQuestEventLimited = true;
    }

    /// <summary>
    /// Update the current asset with new state
    /// </summary>
    public void Refresh()
    {
        // With no product, only the stock and lock flags are reset, and State keeps its last
        // value. Otherwise the product is reloaded and the current selection is kept.
        if (Product == null)
        {
            HasStockedBefore = false;
            Locked = true;
        }
        else
        {
            UpdateAsset(Product.ProductId, IsSelected);
        }
            
    }

    public void UpdateAsset(int productId, bool isSelected = false)
    {
        // Cleared before _checkLock, so the lock pass starts from a not-downloading state. The
        // bundle check below may set it again.
        IsDownloading = false;
            
        Product = UserDataService.GetProduct(productId);
        // The order matters: _checkLock sets State first, and the bundle check then overrides it
        // with Hidden where needed.
        _checkLock();
        // When the bundle for the product's unlock level is missing, the item is always hidden. It
        // is flagged as downloading only if the user could use it once it arrives, because they
        // own it or their level is at least UnlockLevel.
        if (!GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(Product.UnlockLevel))
        {
            if (UserDataService.HasUserUnlockItem(Product) ||
                    (Product.UnlockLevel <= UserDataService.UserData.UserLevel))
            {
                IsDownloading = true;     
            }  
            State = ProductState.Hidden;
        }

        // For cheating users, a debug label is built. For example, an UnlockLevel of 12 and a name
        // of Dress give "Lv: 12 Dress".
        if (UserDataService.UserData.IsCheating)
        {
            string name = string.Empty;
            int unlockLevel = 0;
            if (Product != null)
                name = Product.Name;

            if (Product != null)
                unlockLevel = Product.UnlockLevel;

            CheatInfo = "Lv: " + unlockLevel + " " + name;
        }

        // Called after State is final, so a Hidden result clears the thumbnail and badges.
        RefreshThumbnail();

        // An undesigned item shows its design cost, adjusted for the VIP level, in the OrderCost
        // field. The gem price wins when it is positive. For example, a GemDesignCost of 0 and a
        // DesignCost of 500 give coin and getDesignCost(vip, 500).
        if (State == ProductState.NotDesigned)
        {
            bool isGemDesignAvailable = Product.GemDesignCost > 0;
            if (isGemDesignAvailable)
                OrderCost = UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, Product.GemDesignCost);
            else
                OrderCost = UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, Product.DesignCost);
            CostCurrency = isGemDesignAvailable ? "gem" : "coin";
        }
        else
        {
            // A designed, locked or hidden item shows the raw order cost: the gem price if
            // positive, otherwise the coin price. For example, a GemOrderCost of 0 and an
            // OrderCost of 120 give 120. No VIP adjustment is applied here.
            OrderCost = Product.GemOrderCost > 0 ? Product.GemOrderCost : Product.OrderCost;
        }

        OrderTime = UserDataService.getVipOrderTime(UserDataService.CurrentVIPLevelConfig.VipLevel, Product.OrderTime);

        IsSelected = isSelected;

        bool isItemUnlockable;
        // The cost is stored for the gems unlock button.
        UnlockWithGemsCost = UserDataService.GetUnlockItemCost(Product, out isItemUnlockable);

        // Both unlock buttons are reset to hidden on each update.
        ShowVipUnlockButton = false;
        ShowUnlockWithGemsButton = false;

        RaisePropertyChanged(() => IsGemItem);

        // load the sprite name for the collection icon
        CollectionSpriteName = string.Empty;
        // Only brand ids above 1 get a collection icon. A missing brand leaves the sprite name
        // empty, and a null image path also formats to an empty string.
        if (Product.BrandId > 1)
        {
            var brand = UserDataService.GetBrand(Product.BrandId);
            if (brand != null)
            {
                CollectionSpriteName = string.Format("{0}", brand.BrandSmallImagePath);
            }
        }
            
        if (Product != null)
        {
            // Boutique ids 1 to 5 map to short codes and 0 clears the name. Any other id leaves
            // the previous name in place.
            switch (Product.BoutiqueId)
            {
                case 0: UniqueboutiqueName = string.Empty; break;
                case 1: UniqueboutiqueName = "SF"; break;
                case 2: UniqueboutiqueName = "LV"; break;
                case 3: UniqueboutiqueName = "MI"; break;
                case 4: UniqueboutiqueName = "LA"; break;
                case 5: UniqueboutiqueName = "NY"; break;
                default: break;
            }    
        }

    }

    /// <summary>
    /// Sets Locked, LockMessage, State and CostCurrency for the loaded Product. It is called from
    /// UpdateAsset right after the product is fetched.
    /// </summary>
    private void _checkLock()
    {
        // A missing product is locked. State and the label are left unchanged.
        if (Product == null)
        {
            Locked = true;
            return;
        }

        // Mystery content and mystery reward items that the user has not unlocked are labelled
        // Collection once the level is reached, and Lv.N before that. They show as Locked only to
        // cheating users. The early return leaves Locked and CostCurrency as they were.
        if (GameController.Instance.MysteryService.IsMysteryContentItem(Product.ItemId)
            || GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, Product.ItemId))
        {
            if (!UserDataService.HasUserUnlockItem(Product))
            {
                if (UserDataService.UserData.UserLevel >= Product.UnlockLevel)
                    LockMessage = string.Format("Collection");
                else
                    LockMessage = string.Format("Lv.{0}",Product.UnlockLevel);

                if (UserDataService.UserData.IsCheating)
                {
                    State = ProductState.Locked;
                }
                else
                {
                    State = ProductState.Hidden;
                }
                return;
            }
        }

        // Cheating users bypass quest locks. Otherwise a product with an unlock quest stays
        // quest-locked unless the quest exists and is finished or rewarded, so an unknown quest
        // counts as locked.
        bool hasQuestLock = false;
        if (UserDataService.UserData.IsCheating)
        {
            hasQuestLock = false;
        }
        else if (Product.UnlockQuestId > 0)
        {
            var quest = GameController.Instance.QuestService.GetQuest(Product.UnlockQuestId);
            hasQuestLock = (quest == null || !(quest.IsFinished() || quest.IsRewarded()));
        }


        // The label starts as Quest or Lv.N. The VIP check below overrides both, so a product
        // needing VIP 3 for a VIP 1 user reads VIP3.
        if(hasQuestLock)
        {
            LockMessage = string.Format("Quest");
        }
        else
        {   
            LockMessage = string.Format("Lv.{0}", Product.UnlockLevel);
        }
        if (Product.GetMinVipLevel() > 0 && Product.GetMinVipLevel() > UserDataService.UserData.UserVIP_Level)
        {
            LockMessage = string.Format("VIP{0}", Product.GetMinVipLevel());
        }

        bool hasItem = UserDataService.HasUserUnlockItem(Product);
        bool lvReached = UserDataService.UserData.UserLevel >= Product.UnlockLevel;
        bool questUnlocked = !hasQuestLock;
        bool hasVipLevel = Product.GetMinVipLevel() > 0;
        // Despite its name, this is true when the product requires a VIP level above the user's
        // current one.
        bool vipUnlocked = hasVipLevel && Product.GetMinVipLevel() > UserDataService.UserData.UserVIP_Level;
    
        // Owning the item overrides every requirement. Otherwise any unmet requirement locks it.
        // For example, a level 10 user with an UnlockLevel of 12 and no item gives Locked true.
        Locked = !hasItem && (!lvReached || !questUnlocked || vipUnlocked);

        // The order gives the precedence: downloading, then designed, then locked, then not
        // designed.
        if (IsDownloading)
        {
            State = ProductState.Hidden;
        }
        else if (UserDataService.HasUserDesignedProduct(Product.ProductId))
        {
            State = ProductState.Designed;
        }
        else if (Locked)
        {
            // Locked items stay hidden when they are quest-locked or their UnlockLevel is above
            // the fashion hide level. Otherwise they appear as Locked with the label.
            if (hasQuestLock || Product.UnlockLevel > UserDataService.GetFashionHideLevel())
            {
                State = ProductState.Hidden;
            }
            else
            {
                State = ProductState.Locked;
            }
        }
        else 
        {
            State = ProductState.NotDesigned;
        }



        // The currency follows the price that will be shown: the design price for undesigned items
        // and the order price for everything else.
        if (State == ProductState.NotDesigned)
        {
            CostCurrency = (Product.GemDesignCost > 0) ? "gem" : "coin";
        }
        else
        {
            CostCurrency = (Product.GemOrderCost > 0) ? "gem" : "coin";
        }
    }

    #endregion

    #region gems unlock
    
    private int _unlockWithGemsCost;
    public int UnlockWithGemsCost
    {
        get { return _unlockWithGemsCost; }
        set { _unlockWithGemsCost = value; RaisePropertyChanged(() => UnlockWithGemsCost); }
    }

    private Action<Product> _onUnlockWithGemsClickedCallback;

    private bool _showUnlockWithGemsButton;
    public bool ShowUnlockWithGemsButton
    {
        get { return _showUnlockWithGemsButton; }
        set
        {
            if (value != _showUnlockWithGemsButton)
            {
                _showUnlockWithGemsButton = value;
            }
            RaisePropertyChanged(() => ShowUnlockWithGemsButton);
        }
    }

    private bool _showVipUnlockButton;
    public bool ShowVipUnlockButton
    {
        get { return _showVipUnlockButton; }
        set
        {
            if (value != _showVipUnlockButton)
            {
                _showVipUnlockButton = value;
            }
            RaisePropertyChanged(() => ShowVipUnlockButton);
        }
    }

    ICommand _showVipPanelCommand;
    public ICommand ShowVipPanelCommand
    {
        get { return _showVipPanelCommand ?? (_showVipPanelCommand = new MvxCommand(_onShowVipPanelClicked)); }
    }

    ICommand _unlockWithGemsCommand;
    public ICommand UnlockWithGemsCommand
    {
        get { return _unlockWithGemsCommand ?? (_unlockWithGemsCommand = new MvxCommand(_onUnlockWithGemsClicked)); }
    }

    void _onUnlockWithGemsClicked()
    {
        // Forwards the current Product to the callback given to the constructor. The caller
        // decides what unlocking does.
        _onUnlockWithGemsClickedCallback.Invoke(Product);
    }

    void _onShowVipPanelClicked()
    {
        if (Product != null)
        {
            // Shows an alert with the product's minimum VIP level and passes _showVipPanel as its
            // callback.
            ShowAlert(AlertFactory.CreateUnlockInVipAlert(Product.GetMinVipLevel()), _showVipPanel);
        }
    }

    void _showVipPanel()
    {
        if (Product != null)
        {
            var vipPanelModel = new VIPPanelViewModel(UserDataService);
            vipPanelModel.SelectedVIPLevelConfig = UserDataService.GetVIPLevelConfig(Product.GetMinVipLevel());
            vipPanelModel.CanJump = true;

            // Set before the panel is shown and cleared in the close callback, so the flag is true
            // only while the panel is open.
            GameController.Instance.IsVipPanelShowing = true;
            ShowViewModel<VIPPanelViewModel>(null, null, temp => GameController.Instance.IsVipPanelShowing = false);
        }
    }

    private bool _isGemItem;
    public bool IsGemItem
    {
        get { return _isGemItem; }
        set { _isGemItem = value; RaisePropertyChanged(() => IsGemItem); }
    }

    private string _costCurrency;
    public string CostCurrency
    {
        get { return _costCurrency; }
        set { _costCurrency = value; RaisePropertyChanged(() => CostCurrency); }
    }

    private string _collectionSpriteName;
    public string CollectionSpriteName
    {
        get { return _collectionSpriteName; }
        set { _collectionSpriteName = value; RaisePropertyChanged(() => CollectionSpriteName); }
    }

    public string CheatInfo
    {
        get { return _cheatInfo; }
        set { _cheatInfo = value; RaisePropertyChanged(() => CheatInfo); }
    }


    /// <summary>
    /// Public, so the thumbnail and badges can be redrawn without a full reload. Its results depend
    /// on State and IsQuestEventLimited being current.
    /// </summary>
    public void RefreshThumbnail()
    {
        // With no product, or a Hidden state, the thumbnail is cleared and all four badges are
        // switched off.
        if (Product != null && State != ProductState.Hidden)
        {
            Thumbnail = UserDataService.GetDressupObjectThumbnail(Product, true);

            int _Tag = this.UserDataService.GetItemUiDisplayTag(Product, true);
            // The display tag chooses at most one badge. For tag 116, an undesigned item gets
            // IsDesignNewItem and any other gets IsNewItem. Tag 118 works the same way for the
            // time-limited pair. Any other tag clears all four.
            switch (_Tag)
            {
                case 116:
                    if (State == ProductState.NotDesigned)
                    {
                        IsDesignTimeLimited = false;
                        IsTimeLimited = false;
                        IsNewItem = false;
                        IsDesignNewItem = true;
                    }
                    else
                    {
                        IsDesignTimeLimited = false;
                        IsTimeLimited = false;
                        IsNewItem = true;
                        IsDesignNewItem = false;
                    }
                    break;
                case 118:
                    if (State == ProductState.NotDesigned)
                    {
                        IsDesignTimeLimited = true;
                        IsTimeLimited = false;
                        IsNewItem = false;
                        IsDesignNewItem = false;
                    }
                    else
                    {
                        IsDesignTimeLimited = false;
                        // This relies on IsQuestEventLimited having been set by the State setter,
                        // so quest-event items do not also show the time-limited badge.
                        IsTimeLimited = (IsQuestEventLimited != true);
                        IsNewItem = false;
                        IsDesignNewItem = false;
                    }
                    break;
                default:
                    IsDesignTimeLimited = false;
                    IsTimeLimited = false;
                    IsNewItem = false;
                    IsDesignNewItem = false;
                    break;
            }
        }
        else
        {
            Thumbnail = null;
            IsDesignTimeLimited = false;
            IsTimeLimited = false;
            IsNewItem = false;
            IsDesignNewItem = false;
        }
    }

    #endregion

}
