/*
 * View model for an order screen that lists products through an AssetPanelViewModel and lets the
 * user either design a product or order a designed one into an empty slot of SlotPanel, paying in
 * gems or coins. Init must run first: it creates DesignPopupViewModel and AssetPanel and wires the
 * panel's selection, sort and filter events back into this class. InitCategoryType then loads a
 * category tab group and sets Inited, which UpdateLockedState needs before it will touch the
 * panel's lists. A product tap flows through ChooseProduct into either ProductToDesign or
 * DisplayedAsset, and DesignCommand and OrderAssetCommand then act on those two properties.
 * Programmatic selection sets SetContentIndex and a pending flag, and the view calls
 * OnFinishScrollToIndex when its scroll ends to complete the selection.
 */
using System;
using System.Linq;
using System.Windows.Input;
using UnityEngine;
using System.Collections.Generic;
using System.Diagnostics;

using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;

using EvdaFen;
using EvdaFen.Threading;
using EvdaFen.Services.Polljoy;
using EvdaFen.Services.Chartboost;

using SellaZo.Services;
using SellaZo.Models.DB;

using System.ComponentModel;
using EvdaFen.CustomerService;

public class OrderViewModel
:
    BaseViewModel
{

    #region enums
    /// <summary>
    /// AssetGroups is the list of categories or brands; Asset is set once a category or brand has
    /// been picked and its products are shown.
    /// </summary>
    public enum UIState
    {
        AssetGroups,
        Asset,
    }

    /// <summary>
    /// Tells ChooseProduct(int, OrderTab) how to reach a product: Brand selects the product's
    /// brand, and any other value goes through its category and tab group.
    /// </summary>
    public enum OrderTab
    {
        None,
        Brand,
        Catogory,
    }

    /// <summary>
    /// Bound through PanelType; the mapping in _contestRequirementGoHandling produces FASHION,
    /// ACCESSORIES, SPECIAL or BEAUTY, never BRANDS.
    /// </summary>
    public enum PanelTypeEnum
    {
        FASHION = 0,
        ACCESSORIES,
        SPECIAL,
        BEAUTY,
        BRANDS

    }
    #endregion

    /// <summary>
    /// Only stores the service; Init must be called before anything touches AssetPanel,
    /// DesignPopupViewModel or ProductToDesign, since those stay null until then.
    /// </summary>
    public OrderViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    #region Properties

    /// <summary>
    ///  UnInitialized Popup OrderViewModel
    /// </summary>
    public DesignPopupViewModel DesignPopupViewModel
    {
        // Created in Init; ProductToDesign's setter writes through to it.
        get { return _designPopupViewModel; }
        set
        {
            _designPopupViewModel = value;
            RaisePropertyChanged(() => DesignPopupViewModel);
        }
    }
    private DesignPopupViewModel _designPopupViewModel;

    public Product ProductToDesign
    {
        get { return _ProductToDesign; }
        set
        {
            // Forwards the product to the design popup, so assigning this before Init has created
            // DesignPopupViewModel throws NullReferenceException; Init therefore creates the popup
            // before it clears this property.
            _ProductToDesign = value;
            DesignPopupViewModel.Product = value;
            RaisePropertyChanged(() => ProductToDesign);
        }
    }
    private Product _ProductToDesign;

    public bool IsShowSort
    {
        get { return _isShowSortFilter; }
        set
        {
            // Sort panel visibility; selecting a product, opening the filter and closing the
            // screen all set it back to false.
            _isShowSortFilter = value;
            RaisePropertyChanged(() => IsShowSort);
        }
    }
    private bool _isShowSortFilter = false;

    public bool FilterEnabled
    {
        get { return _filterEnabled; }
        set
        {
            // Mirrors the flag passed by the last AssetPanel OnAssetsFiltered event.
            _filterEnabled = value;
            RaisePropertyChanged(() => FilterEnabled);
        }
    }
    private bool _filterEnabled = false;

    /// <summary>
    /// Set only by InitCategoryType; UpdateLockedState returns early while it is false.
    /// </summary>
    public bool Inited;

    #endregion
    
    public void Init()
    {
        // The level table is loaded only on the first Init; later calls keep the dictionary that
        // UpdateLockedState has been updating.
        if (minLevelRequirementDict == null)
        {
            minLevelRequirementDict = UserDataService.GetProductCategoryMinLevelRequirementDict();
        }
        
        
        DesignPopupViewModel = new DesignPopupViewModel(UserDataService);

        State = UIState.AssetGroups;

        // The two callbacks let the panel open the gem or coin purchase panel when the user cannot
        // afford something.
        AssetPanel = new AssetPanelViewModel(UserDataService, this, OnNotEnoughGem, OnNotEnoughCoin);
        // These five handlers are removed again in Dispose; keep both lists in step when adding
        // one.
        AssetPanel.OnCategorySelected += OnCategorySelected;
        AssetPanel.OnBrandSelected += OnBrandSelected;
        AssetPanel.OnProductSelected += OnAssetSelected;
        AssetPanel.OnAssetsSorted += OnAssetsSorted;
        AssetPanel.OnAssetsFiltered += OnAssetsFiltered;

        AssetPanel.ContainerMaxSize = 12;

        // Clearing the selection after the popup exists matters: ProductToDesign's setter
        // dereferences DesignPopupViewModel.
        DisplayedAsset = null;
        ProductToDesign = null;
        IsShowSort = false;

        // Re-runs UpdateLockedState whenever the user's level changes; the subscription is weak
        // and handed to AddDisposable so it does not keep this view model alive on its own.
        AddDisposable(UserDataService.UserData.WeakSubscribe(() => UserDataService.UserData.UserLevel, UpdateLockedState));
    }

    public void InitCategoryType(CategoryUITabGroupEnum uiTabGroup = CategoryUITabGroupEnum.FASHION)
    {
        // Set before UpdateLockedState is called below, otherwise that method would return without
        // locking anything.
        Inited = true;

        AssetPanel.Init(uiTabGroup);
        UpdateLockedState(null, null);

        // Recorded for _openFilter and for the contest shortcut, which compares it to decide
        // whether a tab group change needs a new InitCategoryType.
        _CategoryUITabGroup = uiTabGroup;
    }

    protected override void Dispose(bool disposing)
    {

        AssetPanel.OnCategorySelected -= OnCategorySelected;
        AssetPanel.OnBrandSelected -= OnBrandSelected;
        AssetPanel.OnProductSelected -= OnAssetSelected;
        AssetPanel.OnAssetsSorted -= OnAssetsSorted;
        AssetPanel.OnAssetsFiltered -= OnAssetsFiltered;

        if (IsShowSort)
        {
            IsShowSort = false;
        }

        base.Dispose(disposing);
    }

    #region BelneniaUI
    public UIState State
    {
        get { return _state; }
        set
        {
            // PropertyChanged is raised even when the value did not change, so bound views are
            // re-notified on every assignment.
            if (_state != value)
            {
                _state = value;               
            }

            RaisePropertyChanged(() => State);
        }
    }
    private UIState _state;

    public AssetPanelViewModel AssetPanel
    {
        get;
        private set;
    }

    public SlotPanelViewModel SlotPanel
    {
        get;
        set;
    }

    /// <summary>
    /// Number of products in AssetPanel.DisplayProductList, set by ReInitAllItems for the scrolling
    /// list.
    /// </summary>
    public int ContentLength
    {
        get
        {
            return _ContentLength;
        }

        set
        {
            _ContentLength = value;
            RaisePropertyChanged(() => ContentLength);
        }
    }
    private int _ContentLength;

    /// <summary>
    /// Index the view should scroll to; ReInitAllItems sets it to its startIndex and ChooseProduct
    /// to a product's position, and OnFinishScrollToIndex reads it back when the scroll ends.
    /// </summary>
    public int SetContentIndex
    {
        get
        {
            return _SetContentIndex;
        }

        set
        {
            _SetContentIndex = value;
            RaisePropertyChanged(() => SetContentIndex);
        }
    }
    private int _SetContentIndex;

    /// <summary>
    /// Set to true when returning to the group list; nothing in this class sets it back to false.
    /// </summary>
    public bool UpdateCategory
    {
        get
        {
            return _UpdateCategory;
        }

        set
        {
            _UpdateCategory = value;
            RaisePropertyChanged(() => UpdateCategory);
        }
    }
    private bool _UpdateCategory;

    public ICommand ExpandAssetGroupsCommand
    {
        get { return _expandAssetGroupsCommand ?? (_expandAssetGroupsCommand = new MvxCommand(_expandAssetGroups)); }
    }
    private ICommand _expandAssetGroupsCommand;

    /// <summary>
    /// Returns to the category or brand list: hides every close-up model and clears both the
    /// displayed product and the one waiting to be designed.
    /// </summary>
    private void _expandAssetGroups()
    {
        GameController.Instance.CloseUpCameraService.HideAll();
        State = UIState.AssetGroups;
        DisplayedAsset = null;
        ProductToDesign = null;
        AssetPanel.OnBack();
        
        UpdateCategory = true;
    }

    public ICommand ExpandSortCommand
    {
        get { return _expandSortCommand ?? (_expandSortCommand = new MvxCommand(_expandSort)); }
    }
    private ICommand _expandSortCommand;

    private void _expandSort()
    {
        // When the sort panel is about to open, any current product selection is cleared first;
        // closing it leaves the selection alone.
        if( !IsShowSort )
        {
            HideDisplayPanel();
        }
        IsShowSort = !IsShowSort;
    }

    public ICommand OpenFilterCommand
    {
        get { return _openFilterCommand ?? (_openFilterCommand = new MvxCommand(_openFilter)); }
    }
    private ICommand _openFilterCommand;

    /// <summary>
    /// Picks the filter list type: Brand when a brand is selected; AllFashion only on the FASHION
    /// tab group when the first CategoryList entry is selected; Other in every remaining case,
    /// including an empty category list.
    /// </summary>
    private void _openFilter()
    {
        HideDisplayPanel();

        IsShowSort = false;

        if( AssetPanel.IsBrandSelected )
        {
            var parm = new FilterViewModel.Parameters();
            parm.PositionType = FilterPosition.OrderView;
            parm.ListType = FilterListType.Brand;
            ShowViewModel<FilterViewModel>(parm);
        }
        else
        {
            if (AssetPanel.CategoryList.Count > 0)
            {
                if (_CategoryUITabGroup == CategoryUITabGroupEnum.FASHION)
                {
                    // The first entry of the category list is read as the all-categories entry;
                    // UpdateLockedState also treats index 0 as always unlocked.
                    bool all = AssetPanel.CategoryList.First().IsSelected;
                    if( all )
                    {
                        var parm = new FilterViewModel.Parameters();
                        parm.PositionType = FilterPosition.OrderView;
                        parm.ListType = FilterListType.AllFashion;
                        ShowViewModel<FilterViewModel>(parm);
                    }
                    else
                    {
                        var parm = new FilterViewModel.Parameters();
                        parm.PositionType = FilterPosition.OrderView;
                        parm.ListType = FilterListType.Other;
                        ShowViewModel<FilterViewModel>(parm);
                    }
                }
                else
                {
                    var parm = new FilterViewModel.Parameters();
                    parm.PositionType = FilterPosition.OrderView;
                    parm.ListType = FilterListType.Other;
                    ShowViewModel<FilterViewModel>(parm);
                }
            }
            else
            {
                var parm = new FilterViewModel.Parameters();
                parm.PositionType = FilterPosition.OrderView;
                parm.ListType = FilterListType.Other;
                ShowViewModel<FilterViewModel>(parm);
            }
        }
    }

    public ICommand CloseSortFilterCommand
    {
        get { return _closeSortFilterCommand ?? (_closeSortFilterCommand = new MvxCommand(_closeSortFilter)); }
    }
    private ICommand _closeSortFilterCommand;

    private void _closeSortFilter()
    {
        if (IsShowSort)
        {
            IsShowSort = false;
        }
    }

    /// <summary>
    /// The id is not used here; the panel has already applied the selection, so this only switches
    /// to the product list and rebinds it from the top.
    /// </summary>
    private void OnCategorySelected(int categoryId)
    {
        State = UIState.Asset;
        ReInitAllItems(0);
    }

    private void OnBrandSelected( int brandId )
    {
        State = UIState.Asset;
        ReInitAllItems(0);
    }

    private void OnAssetSelected(Product asset)
    {
        ChooseProduct(asset);
    }
    #endregion

    #region DoneCommand

    public ICommand DoneCommand
    {
        // StateService is resolved on each execution rather than held in a field.
        get { return _doneCommand ?? (_doneCommand = new MvxCommand(() => Mvx.Resolve<StateService>().GoToNormalState())); }
    }
    private ICommand _doneCommand;

    #endregion DoneCommand

    #region OnLeave
    public void OnLeave()
    {
        CloseCommand.Execute(null);
    }

    /// <summary>
    /// Runs on close: hides close-ups, leaves the product list if it is open, hides the sort panel
    /// and resets SlotPanel, which must have been assigned by then.
    /// </summary>
    protected override bool DoClose()
    {
        GameController.Instance.CloseUpCameraService.HideAll();

        if (State == UIState.Asset)
        {
            _expandAssetGroups();
        }
        AssetPanel.OnBack();
        IsShowSort = false;

        SlotPanel.ShortenList = false;
        return base.DoClose();
    }
    #endregion OnLeave

    #region Choose a product with order taps

    /// <summary>
    /// Null is ignored; otherwise the previous selection is cleared and the sort panel hidden
    /// before the new product is applied.
    /// </summary>
    private void ChooseProduct(Product asset)
    {
        if (asset == null)
            return;

        HideDisplayPanel();
        IsShowSort = false;

        // Products the user has not designed yet become ProductToDesign, which feeds the design
        // popup; designed ones become DisplayedAsset and can be ordered.
        if (!UserDataService.HasUserDesignedProduct(asset.ProductId))
        {
            ProductToDesign = (ProductToDesign != asset) ? asset : null;

            if (ProductToDesign == null)
            {
                AssetPanel.DeselectProduct(asset);
            }
        }
        else
        {
            DisplayedAsset = asset;
            // A product with an item or props id is a 3D model shown by the close-up camera; any
            // other product is shown as designed art, flagged by IsDisplayAssetDesigned.
            if( asset.ItemId > 0 || asset.PropsId > 0 )
            {
                IsDisplayAssetDesigned = false;
                //we need to display an item, the closeup camera shows it
                GameController.Instance.CloseUpCameraService.ShowAsset(asset);
            }
            else
            {
                IsDisplayAssetDesigned = true;
            }

            RaisePropertyChanged(() => DisplayedAsset);
            RaisePropertyChanged(() => DisplayedAssetThumbnail);
        }
    }
    
    /// <summary>
    /// Undoes ChooseProduct: hides the close-up only for item or props products, mirroring the test
    /// used when showing, and deselects both possible selections in the panel.
    /// </summary>
    public void HideDisplayPanel()
    {
        if (DisplayedAsset != null)
        {
            if( DisplayedAsset.ItemId > 0 || DisplayedAsset.PropsId > 0)
            {
                GameController.Instance.CloseUpCameraService.HideAsset(DisplayedAsset.ProductId);
            }
            else
            {
                IsDisplayAssetDesigned = false;
            }
            AssetPanel.DeselectProduct(DisplayedAsset);
            DisplayedAsset = null;
        }

        if (ProductToDesign != null)
        {
            AssetPanel.DeselectProduct(ProductToDesign);
            ProductToDesign = null;
        }
    }

    private void _checkDisplayQuestLockedPopup(int questId)
    {
        // A quest id of zero or below means the product is not locked by a quest, so no popup is
        // shown.
        if (questId > 0)
        {
            this.ShowAlert(AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId)), null, null);
        }
    }

    /// <summary>
    /// Jumps to a product by id: selects its brand or its category tab group and category, finds
    /// its position in the displayed list, and scrolls there; the actual selection happens later in
    /// OnFinishScrollToIndex.
    /// </summary>
    public void ChooseProduct(int productId, OrderTab tab = OrderTab.None)
    {
        
        var product = UserDataService.GetProduct(productId);

        if ( product != null )
        {
            bool shouldChangeCategory = false;

            // Starts from a new ORDER filter before the panel is reloaded and the product's
            // position is looked up.
            UserDataService.OrderFilterParm = new FilterParm(FilterParm.FilterTypeEnum.ORDER);

            if (tab == OrderTab.Brand)
            {
                AssetPanel.SelectBrand(UserDataService.GetBrand(product.BrandId));
            }
            else
            {
                shouldChangeCategory = true;
                // A product with no positive category id falls back to the FASHION group without a
                // category lookup; otherwise the category's own tab group is loaded, which
                // re-inits the panel.
                CategoryUITabGroupEnum uiTabGroup = (product.CategoryId <= 0) ? CategoryUITabGroupEnum.FASHION : UserDataService.GetCategory(product.CategoryId).UITabGroupEnum;
                InitCategoryType(uiTabGroup);
            }
            if (shouldChangeCategory) AssetPanel.SelectCategory(UserDataService.GetCategory(product.CategoryId));

            var index = AssetPanel.GetIndexInContent(product.ProductId);
            // A negative index means the product is not in the current display list; it is only
            // logged and nothing is selected.
            if (index >= 0) 
            {
                SetContentIndex = index;
                // Tells OnFinishScrollToIndex to select the product once the view has finished
                // scrolling to SetContentIndex.
                _selectProductOnFinishScroll = true;

                // A product the user has not unlocked is still scrolled to, but the quest that
                // unlocks it is announced in a popup.
                if( !GameController.Instance.UserDataService.HasUserUnlockItem(product) )
                {
                    _checkDisplayQuestLockedPopup(product.GetUnlockQuestId());
                }
            }
            else
            {
                UnityEngine.Debug.Log("Selected item is hidden or not exist");
            }
        }
    }

    /// <summary>
    /// An unknown brand id is ignored.
    /// </summary>
    public void ChooseBrand( int brandId )
    {
        var brand = UserDataService.GetBrand( brandId );
        if( brand != null)
        {
            AssetPanel.SelectBrand(brand);
        }
    }

    /// <summary>
    /// Loads the category's tab group first, which re-inits the panel, then selects the category;
    /// an unknown id is ignored.
    /// </summary>
    public void ChooseCategory( int catId )
    {
        var cat = UserDataService.GetCategory( catId );
        if ( cat != null)
        {
            InitCategoryType(cat.UITabGroupEnum);
            AssetPanel.SelectCategory(cat);
        }
    }

    /// <summary>
    /// Everytime new order dialog is opened
    /// </summary>
    public void OnOpen()
    {
        
    }

    #endregion

    #region DisplayPanel

    public Product DisplayedAsset
    {
        get
        {
            return _dislayedAsset;
        }
        set
        {
            // Every property derived from the displayed product is re-raised here, so its
            // dependents never need their own backing fields.
            _dislayedAsset = value;
            RaisePropertyChanged(() => DisplayedAsset);
            RaisePropertyChanged(() => DisplayedAssetThumbnail);
            RaisePropertyChanged(() => BrandName);
            RaisePropertyChanged(() => StyleTag1);
            RaisePropertyChanged(() => StyleTag2);

            // The details panel is shown exactly while a product is displayed.
            IsShowAssetDetails = (_dislayedAsset != null);
        }
    }
    private Product _dislayedAsset;

    /// <summary>
    /// True when the displayed product has no item or props id and is shown as designed art instead
    /// of by the close-up camera.
    /// </summary>
    public bool IsDisplayAssetDesigned
    {
        get
        {
            return _IsDisplayAssetDesigned;
        }
        set
        {
            _IsDisplayAssetDesigned = value;
            RaisePropertyChanged(() => IsDisplayAssetDesigned);
        }
    }
    private bool _IsDisplayAssetDesigned;
    

    public string DisplayedAssetThumbnail
    {
        get
        {
            if (_dislayedAsset == null)
                return String.Empty;

            // Empty string when nothing is displayed; otherwise the service's thumbnail for the
            // product.
            return UserDataService.GetDressupObjectThumbnail(_dislayedAsset);
        }
    }

    public string BrandName
    {
        get
        {
            if (_dislayedAsset == null)
                return String.Empty;

            var brand = UserDataService.GetBrand(_dislayedAsset.BrandId);

            // Empty when nothing is displayed or the brand is unknown; otherwise the brand's
            // display name in upper case.
            return ( brand == null ) ? string.Empty : brand.DisplayName.ToUpper();
        }
    }

    public StyleTag StyleTag1
    {
        get
        {
            if (_dislayedAsset == null)
                return null;

            // Tag with the highest Score, or null when there are no tags; the list is fetched and
            // sorted anew on every read.
            var tagList = GetSortedAssetTagList(_dislayedAsset.ProductId);

            return ( tagList.Count < 1 ) ? null : tagList[0];
        }
    }

    public StyleTag StyleTag2
    {
        get
        {
            if (_dislayedAsset == null)
                return null;

            var tagList = GetSortedAssetTagList(_dislayedAsset.ProductId);

            // Tag with the second-highest Score; for scores 5, 9 and 2 the sorted list is 9, 5, 2,
            // so StyleTag1 has 9 and this one 5. With a single tag this is null.
            return (tagList.Count < 2) ? null : tagList[1];
        }
    }

    private List<StyleTag> GetSortedAssetTagList( int productId )
    {
        // ToList builds a new list, so the in-place sort below does not reorder the sequence the
        // service returned.
        var tagList = UserDataService.GetAssetTagList(StyleTag.ObjectTypeEnum.Product, productId).ToList();
        // Comparing y to x sorts by Score from highest to lowest.
        tagList.Sort( (x, y) => y.Score.CompareTo(x.Score));

        return tagList;
    }

    public bool IsShowAssetDetails
    {
        get
        {
            return _IsShowAssetDetails;
        }
        set
        {
            _IsShowAssetDetails = value;
            RaisePropertyChanged(() => IsShowAssetDetails);
        }
    }
    private bool _IsShowAssetDetails;
    #endregion

    #region OrderCommand

    public ICommand OrderAssetCommand
    {
        get { return _orderAssetCommand ?? (_orderAssetCommand = new MvxCommand(_orderAsset)); }
    }
    private ICommand _orderAssetCommand;

    /// <summary>
    /// Orders DisplayedAsset, which must be set, into the first empty slot, after checking slots,
    /// furniture and funds in that order; each failed check shows an alert or purchase panel and
    /// stops.
    /// </summary>
    private void _orderAsset()
    {
        SlotElementViewModel slotElement = SlotPanel.SlotList.FirstOrDefault(slot => slot.UserSlot.SlotState == SlotState.Empty);

        // With no empty slot the alert gets an empty callback and nothing is spent.
        if( slotElement == null )
        {
            ShowAlert(AlertFactory.CreateNoFreeSlotsAlert(), ()=>{});
            return;
        }

        ProductBehaviour behave = UserDataService.GetProductBehaviour(DisplayedAsset);
        var soldFurniture = GameController.Instance.FurnitureService.GetFurnituresByType(behave.SoldFurnitureTypeId1,behave.SoldFurnitureTypeId2);
        var tryOnFurnitures = GameController.Instance.FurnitureService.GetFurnituresByType(behave.TryFurnitureTypeId);

        // The furniture check runs only when NoFurnitureToSellNotify is on, and it stops the order
        // if either furniture set for the product is missing.
        if(GameController.Instance.NoFurnitureToSellNotify && (!soldFurniture.Any() || !tryOnFurnitures.Any()))
        {
            int soldType1 = behave.SoldFurnitureTypeId1;
            int soldType2 = behave.SoldFurnitureTypeId2;
            int tryType = behave.TryFurnitureTypeId;

            // Both sets missing: the alert names all three types and its action opens decorating
            // for the first sold type. Only try-on missing: just the try-on type. Only sold
            // missing: the two sold types.
            if (!soldFurniture.Any() && !tryOnFurnitures.Any())
            {
                ShowAlert(AlertFactory.CreateNoFurnitureAlert(soldType1,soldType2,tryType), ()=>
                {
                    Mvx.Resolve<StateService>().GoToDecorateState(typeId: soldType1);
                });
            }
            else if (!tryOnFurnitures.Any())
            {
                ShowAlert(AlertFactory.CreateNoFurnitureAlert(0, 0, tryType), () =>
                {
                    Mvx.Resolve<StateService>().GoToDecorateState(typeId: tryType);
                });
            }
            else
            {
                ShowAlert(AlertFactory.CreateNoFurnitureAlert(soldType1, soldType2), () =>
                {
                    Mvx.Resolve<StateService>().GoToDecorateState(typeId: soldType1);
                });
            }
            return;
        }

        // A positive GemOrderCost makes it a gem order and OrderCost is ignored; with GemOrderCost
        // 0 and OrderCost 500, CanSpendCoin(500) decides and 500 coins are spent.
        if( (DisplayedAsset.GemOrderCost > 0 && UserDataService.CanSpendGem(DisplayedAsset.GemOrderCost)) || ( DisplayedAsset.GemOrderCost == 0 && UserDataService.CanSpendCoin(DisplayedAsset.OrderCost)))
        {
            if(DisplayedAsset.GemOrderCost > 0)
            {
                // The spend is asynchronous; only on success are statistics logged and the order
                // finished, and a failed spend leaves the screen unchanged.
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, DisplayedAsset.GemOrderCost, (bool success) =>
                {
                    if(success)
                    {
                        Item item = UserDataService.GetItem(DisplayedAsset.GetItemId());
                        // Statistics are logged only when the product maps to an item; QrderFinish
                        // runs either way.
                        if (item != null)
                        {
                            string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;

                            categoryName = categoryName.Trim();
                            categoryName = StringExtensions.RemoveWhitespace(categoryName);

                            StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.order, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), DisplayedAsset.GemOrderCost, DisplayedAsset.ProductId, DisplayedAsset.Name, 0, DisplayedAsset.UnlockLevel.ToString());

                            OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Order", UserDataService.UserData.UserLevel, DisplayedAsset.GemOrderCost);
                        }
                        GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
                        QrderFinish(slotElement);
                    }
                    },TransactionPlace.ORDER,false);
            }
            else
            {
                GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, DisplayedAsset.OrderCost, (bool success) =>
                {
                    if(success)
                    {
                        Item item = UserDataService.GetItem(DisplayedAsset.GetItemId());
                        if (item != null)
                        {
                            string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;

                            categoryName = categoryName.Trim();
                            categoryName = StringExtensions.RemoveWhitespace(categoryName);

                            StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.order, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), DisplayedAsset.OrderCost, DisplayedAsset.ProductId, DisplayedAsset.Name, 0, DisplayedAsset.UnlockLevel.ToString());

                            OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("Order", UserDataService.UserData.UserLevel, DisplayedAsset.OrderCost);
                        }
                        OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Order", UserDataService.UserData.UserLevel);
                        QrderFinish(slotElement);
                    }
                },TransactionPlace.ORDER,false);
            }
        }
        else
        {
            // Not enough funds opens the purchase panel for the currency the product is priced in.
            if(DisplayedAsset.GemOrderCost > 0)
            {
                OnNotEnoughGem(DisplayedAsset.GemOrderCost);
            }
            else
            {
                OnNotEnoughCoin(DisplayedAsset.OrderCost);
            }
        }
    }

    /// <summary>
    /// Completes a paid order: stores the product in the slot, may ask once for notifications, may
    /// show one ad or poll, then clears the display and scrolls the slot panel to the used slot.
    /// </summary>
    private void QrderFinish(SlotElementViewModel slotElement)
    {
        // Must run before DisplayedAsset is cleared below, since it reads the product from that
        // property.
        UserDataService.AddAsset(slotElement.UserSlot, DisplayedAsset);
        GameController.Instance.SoundService.PlaySoundEffect("Order");
        
        // The notification prompt appears at most once: IsAskedNotification is set before the
        // alert, and it is skipped once notifications are allowed.
        if( UserDataService.GetSlotRemainingTime(slotElement.UserSlot) >= 3600 && !NotificationController.IsAskedNotification && !NotificationController.IsAllowNotification)
        {
            NotificationController.IsAskedNotification = true;

            this.ShowAlert(AlertFactory.CreateAskNotificationAlert(),
                ()=>
                {
                    NotificationController.IsAllowNotification = true;
                },
                ()=>
                {
                    NotificationController.IsAllowNotification = false;
                });
        }

        IPolljoyService polljoyService;
        IChartboostService chartboostService;

        // At most one of the two runs per order: a cached interstitial is shown once per
        // ChartboostAdsShown flag; otherwise a poll is requested, once per instance through
        // _RequestedPolljoy.
        if ( UserDataService.UserData.UserLevel >= UserDataService.NUXLevel && !UserDataService.ChartboostAdsShown && Mvx.TryResolve(out chartboostService) && chartboostService.HasCachedInterstitial())
        {
            chartboostService.ShowInterstitial();
            UserDataService.ChartboostAdsShown = true;
        }
        else if (UserDataService.UserData.UserLevel >= UserDataService.PolljoyLevel && !_RequestedPolljoy)
        {
            polljoyService = Mvx.Resolve<IPolljoyService>();

            polljoyService.GetPoll(
                appVersion: EvdaFenApplicationDetails.CurrentDetails.ApplicationVersion,
                level: UserDataService.UserData.UserLevel,
                session: Polljoy.Session,
                timeSinceInstall: PolljoyCore.getTimeSinceInstall(),
                userType: (EvdaFen.CustomerService.CustomerService.Instance.HasUserPay()) ? PJUserType.PJPayUser : PJUserType.PJNonPayUser,
                tags: string.Empty,
                pDelegate: (PolljoyDelegate)polljoyService);

            _RequestedPolljoy = true;
        }
        
        DisplayedAsset = null;
        GameController.Instance.CloseUpCameraService.HideAll();
        AssetPanel.OnBack();

        // Scrolls the slot list to the slot that was just filled.
        SlotPanel.ScrollToSlotNumber = SlotPanel.SlotList.IndexOf(slotElement);

        OmgGoogleAnalyticsService.Instance.LogRetentionModel("Ordered_Fashion");

        // The unlock record is looked up from the slot element's product; when one exists its
        // order and decorate time is updated.
        UserUnlockItem userUnlockItem = UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(slotElement.Product.UnlockType),slotElement.Product.UnlockId);
        if( userUnlockItem != null )
        {
            userUnlockItem.UpdateOrderDecorateLastUpdateGameTime();
        }
    }
    /// <summary>
    /// Instance field, so a new OrderViewModel may request a poll again.
    /// </summary>
    private  bool _RequestedPolljoy = false;
    #endregion

    #region DesignCommand
    public ICommand DesignCommand
    {
        get { return _designCommand ?? (_designCommand = new MvxCommand(_designAsset)); }
    }
    private ICommand _designCommand;

    /// <summary>
    /// Designs ProductToDesign, which must be set: a positive GemDesignCost selects gem mode, and
    /// the cost is adjusted by getDesignCost using the current VIP level before being spent.
    /// </summary>
    private void _designAsset()
    {
        bool isGemMode = ProductToDesign.GemDesignCost > 0;
        int finalCost = !isGemMode ? UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, ProductToDesign.DesignCost) : UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, ProductToDesign.GemDesignCost);
        // Looked up before spending; the callback uses it only to decide whether to log
        // statistics.
        Item item = UserDataService.GetItem(ProductToDesign.GetItemId());


        if (isGemMode)
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, finalCost, (bool success) =>
            {
                // ProductToDesign is read again inside the callback, so it must still hold the
                // same product when the spend completes.
                if (success)
                {
                    // log purchase
                    if (item != null)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), finalCost, ProductToDesign.ProductId, ProductToDesign.Name, 0, "order");
                        OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("Design", UserDataService.UserData.UserLevel, finalCost);
                        OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", ProductToDesign.Name, 1);
                        TenjinService.SendEvent("Buy_Product_gem_" + item.CategoryId + "_" + item.ItemId, 1);

	                    string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;
	                    categoryName = categoryName.Trim();
	                    categoryName = StringExtensions.RemoveWhitespace(categoryName);

	                    GameController.Instance.SendUIUnlockStatistics(TransactionPlace.ORDER, categoryName, true);

                        GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();
                    }
                    // Runs on every successful spend, whether or not the item was found for
                    // logging.
                    _DesignFinish();
                }
            },TransactionPlace.DESIGN);
        }
        else
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, finalCost, (bool success) =>
            {
                if(success)
                {
                    // log purchase
                    if(item != null)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.coins_out, StatisticsService.TransactionSubType.design, StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId), finalCost, ProductToDesign.ProductId, ProductToDesign.Name, 0, "order");
                        OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("Design", UserDataService.UserData.UserLevel, finalCost);
                        OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "DesignProduct", ProductToDesign.Name, 1);
                        TenjinService.SendEvent("Buy_Product_cash_" + item.CategoryId + "_" + item.ItemId, 1);

						string categoryName = UserDataService.GetCategory(item.CategoryId).DisplayName;
						categoryName = categoryName.Trim();
						categoryName = StringExtensions.RemoveWhitespace(categoryName);
						
						GameController.Instance.SendUIUnlockStatistics(TransactionPlace.ORDER, categoryName, false);

                    }
					
                    _DesignFinish();
                }
            },TransactionPlace.DESIGN);
        }
    }

    /// <summary>
    /// Marks the product designed, tells the quest service, refreshes its tile and shows the unlock
    /// popup; the popup's callback returns the panel to its list and opens the popup state if a
    /// quest has finished.
    /// </summary>
    private void _DesignFinish()
    {
        UserDataService.DesignProduct(ProductToDesign);
        GameController.Instance.QuestService.DesignProduct(ProductToDesign);
        AssetPanel.Refresh(ProductToDesign);

        GameController.Instance.ShowUnlockDressupItemPopup(ProductToDesign, ()=>
        {
            AssetPanel.OnBack();

            if (GameController.Instance.QuestService.HaveFinishedQuest)
            {
                StateService.Instance.GoToPopupState();
            }
        });
        // Cleared last because the calls above read it; clearing it also clears the design popup's
        // product.
        ProductToDesign = null;
        OmgGoogleAnalyticsService.Instance.LogGameActionEvent("Design", UserDataService.UserData.UserLevel);
    }
    #endregion

    #region EvdafenActions

    public ICommand StockDirectlyCommand
    {
        get { return _StockDirectlyCommand ?? (_StockDirectlyCommand = new MvxCommand(StockDirectly)); }
    }
    private ICommand _StockDirectlyCommand;

    /// <summary>
    /// Puts DisplayedAsset, which must be set, onto the first empty furniture of either sold type;
    /// with no empty furniture nothing happens.
    /// </summary>
    private void StockDirectly()
    {
        var behave = UserDataService.GetProductBehaviour(DisplayedAsset);
        var emptyFurnitures = GameController.Instance.FurnitureService.GetEmptyFurnituresByType(behave.SoldFurnitureTypeId1, behave.SoldFurnitureTypeId2);
        var emptyFurniture = emptyFurnitures.FirstOrDefault();
        if (emptyFurniture != null)
        {
            GameController.Instance.FurnitureService.AddProduct(emptyFurniture, DisplayedAsset);
        }
    }

    #endregion EvdafenActions
    
    /// <summary>
    /// The signature matches a property-changed handler, so this can run on user level changes
    /// through the weak subscription in Init, as well as by a direct call. Until InitCategoryType
    /// builds the panel's lists (the order screen's first load) there is nothing to lock yet, and
    /// InitCategoryType runs this then.
    /// </summary>
    public void UpdateLockedState(object sender = null, PropertyChangedEventArgs args = null)
    {
        if (!Inited)
            return;
        // Every brand is unlocked; only categories can be locked.
        foreach( var brand in AssetPanel.BrandList )
        {
            brand.IsLocked = false;
        }

        
        foreach( var category in AssetPanel.CategoryList )
        {
            int id = category.Index;
            // Index 0 is never locked, whatever the user's level.
            if( id == 0 )
            {
                category.IsLocked = false;
            }
            else
            {
                Category dbCat = UserDataService.GetCategory(id);
                if (dbCat != null)
                {
                    // The category table's UnlockLevel overrides the loaded requirement and is
                    // written back into the shared dictionary.
                    minLevelRequirementDict[id] = dbCat.UnlockLevel;
                }

                // Fallback requirement used only when neither the dictionary nor the category
                // table has an entry for this id.
                int requirementLevel = 70;
                if (minLevelRequirementDict.ContainsKey(id))
                {
                    requirementLevel = minLevelRequirementDict[id];
                }
                // A category opens at the required level or once any item in it is unlocked; for
                // requirement 12, level 10 and no unlocked items it stays locked and shows "Lv.
                // 12".
                if (UserDataService.UserData.UserLevel >= requirementLevel)
                {
                    category.IsLocked = false;
                }
                else if (UserDataService.HasUnlockedItemInCategory(category.Index))
                {
                    category.IsLocked = false;
                }
                else
                {

                    category.IsLocked = true;                    
                    category.LockText = string.Format("Lv. {0}", requirementLevel);
                }
            }            
        }
    }

    /// <summary>
    /// Category id to minimum user level, first loaded in Init and then updated by
    /// UpdateLockedState from the category table.
    /// </summary>
    Dictionary<int, int> minLevelRequirementDict;
    
    #region OnAssetsSortFilter

    public void OnAssetsSorted()
    {
        ReInitAllItems(0);
    }

    public void OnAssetsFiltered(bool filterEnabled)
    {
        FilterEnabled = filterEnabled;
        ReInitAllItems(0);
    }

    /// <summary>
    /// Binds the pooled element at wrapIndex to the product at realIndex of the display list,
    /// marking it selected when it is the panel's selected product.
    /// </summary>
    public void OnInitItem(int wrapIndex, int realIndex)
    {
        if( AssetPanel.DisplayProductList != null )
        {
            var p = AssetPanel.ProductElementViewModelList[wrapIndex];
            var element = AssetPanel.DisplayProductList[realIndex];
            p.UpdateAsset(element.ProductId, AssetPanel.SelectedProduct == element);
        }
    }

    /// <summary>
    /// Rebinds each pooled element i to product i, publishes the list length and scrolls to
    /// startIndex; every caller here passes 0.
    /// </summary>
    public void ReInitAllItems(int startIndex = 0)
    {
        for( int i = 0; i < AssetPanel.ProductElementViewModelList.Count; ++i )
        {
            OnInitItem(i,i);
        }

        ContentLength = AssetPanel.DisplayProductList.Count;

        SetContentIndex = startIndex;
    }

    /// <summary>
    /// Paired with ShowCloseUpAsset around the purchase panel, so the close-up model does not cover
    /// it.
    /// </summary>
    public void HideCloseUpAsset()
    {
        if (DisplayedAsset != null)
        {
            GameController.Instance.CloseUpCameraService.HideAsset(DisplayedAsset.ProductId);
        }
    }

    public void ShowCloseUpAsset()
    {
        if (DisplayedAsset != null)
        {
            GameController.Instance.CloseUpCameraService.ShowAsset(DisplayedAsset);
        }
    }
    
    protected void OnNotEnoughGem(int requiredAmount)
    {
        HideCloseUpAsset();
        // ShowCloseUpAsset is the panel's callback, bringing the displayed model back afterwards.
        GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_GEM, requiredAmount, ShowCloseUpAsset);
    }
    
    protected void OnNotEnoughCoin(int requiredAmount)
    {
        HideCloseUpAsset();
        GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_COIN, requiredAmount, ShowCloseUpAsset);
    }
    #endregion

    /// <summary>
    /// Called by the view when a scroll ends; it selects the product at SetContentIndex only when
    /// ChooseProduct left the pending flag set.
    /// </summary>
    public void OnFinishScrollToIndex()
    {
        // An index that is -1 or past the end of the list returns early and leaves the pending
        // flag set for the next finished scroll.
        if (AssetPanel.DisplayProductList.Count <= SetContentIndex || SetContentIndex == -1)
        {
            return;
        }

        var product = AssetPanel.DisplayProductList[SetContentIndex];

        if (_selectProductOnFinishScroll)
        {
            if (AssetPanel.SelectProduct(product))
            {
                AssetPanel.RefreshThumbnail(product);
            }

            // Cleared whether or not the selection succeeded; the thumbnail is refreshed only when
            // it did.
            _selectProductOnFinishScroll = false;
        }
    }
    public void OnContestRequirementGoCallback(object goParameter)
    {
        // A direct cast: null passes and is rejected below, while an object of another type throws
        // InvalidCastException.
        ContestRequirementGoParameter param = (ContestRequirementGoParameter)goParameter;
        if(param != null && param.ShortcutCondition != null)
        {
            // Only the BoutiqueStockItem requirement is handled; other types do nothing.
            if(param.Requirement.RequirementType == "BoutiqueStockItem")
            {
                // Opens the order screen if it is closed, or returns from a product list to the
                // groups if it is open.
                if(!GameController.Instance.IsOrderTabOpen)
                {
                    StateService.Instance.GoToOrderState();
                }
                else if(_state != UIState.AssetGroups)
                {
                    if(this.State == UIState.Asset)
                    {
                        GameController.Instance.CloseUpCameraService.HideAll();
                        _expandAssetGroups();
                        AssetPanel.OnBack();
                    }
                }

                // The selection itself is queued on the main-thread dispatcher instead of running
                // inside this callback.
                UIThreadDispatcher.Instance.EnqueueOnMainThread(()=>
                {
                    _contestRequirementGoHandling(param);
                });
            }
        }
    }
    
    #region Contest requirement shortcut

    

    public PanelTypeEnum PanelType
    {
        get { return _panelType; }
        set
        {
            _panelType = value;
            RaisePropertyChanged(() => PanelType);
        }
    }

    


    private void _contestRequirementGoHandling(object goParameter)
    {
        ContestRequirementGoParameter param = (ContestRequirementGoParameter)goParameter;
        if (param != null && param.ShortcutCondition != null)
        {
            var shortcut = param.ShortcutCondition;
            // A positive IntValue wins, otherwise IntValueOr is used; IntValue 0 with IntValueOr
            // 37 gives 37.
            int condValue = shortcut.IntValue > 0 ? shortcut.IntValue : shortcut.IntValueOr;
            switch (shortcut.Label)
            {
                case "SpecificItem":
                    {
                        Product p = UserDataService.GetProductByItemId(condValue);
                        if(p != null)
                        {
                            // The shortcut's value is an item id; the product is then reached
                            // through its brand.
                            ChooseProduct(p.ProductId, OrderTab.Brand);
                        }
                    }
                    break;
                case "Brand":
                    {
                        // The shortcut's value is used directly as a brand id.
                        var brand = UserDataService.GetBrand(condValue);
                        AssetPanel.SelectBrand(brand);
                    }
                    break;
                case "Type":
                    {
                        int cateId = condValue;
                        var category = UserDataService.GetCategory(cateId);
                        if( category != null )
                        {
                            var tabGroup = category.UITabGroupEnum;

                            // The panel is re-initialised only when the category's tab group
                            // differs from the loaded one; PanelType is set first so the view
                            // switches tabs to match.
                            if ( _CategoryUITabGroup != tabGroup)
                            {
                                switch( tabGroup )
                                {
                                    case CategoryUITabGroupEnum.FASHION:
                                        { PanelType = PanelTypeEnum.FASHION; break;}
                                    case CategoryUITabGroupEnum.ACCESSORY:
                                        { PanelType = PanelTypeEnum.ACCESSORIES; break;}
                                    case CategoryUITabGroupEnum.SPECIAL:
                                        { PanelType = PanelTypeEnum.SPECIAL; break;}
                                    case CategoryUITabGroupEnum.BEAUTY:
                                        { PanelType = PanelTypeEnum.BEAUTY; break;}
                                    default:
                                        { PanelType = PanelTypeEnum.FASHION; break;} 
                                }
                                InitCategoryType(tabGroup);
                                UpdateLockedState();
                            }

                            AssetPanel.SelectCategory(category);
                        }
                    }
                    break;
                // These labels, like unknown ones, select nothing.
                case "feature":
                case "Color":
                default:
                    break;
            }

        }
    }
    #endregion
    
    /// <summary>
    /// Refreshes locks each time the screen is entered; before InitCategoryType has run this
    /// returns without effect.
    /// </summary>
    public void OnEnter()
    {
        UpdateLockedState();
    }

    #region privates

    
    /// <summary>
    /// Backing field for PanelType, starting on FASHION.
    /// </summary>
    PanelTypeEnum _panelType = PanelTypeEnum.FASHION;
    
    /// <summary>
    /// Tab group last loaded by InitCategoryType; FASHION until then.
    /// </summary>
    private CategoryUITabGroupEnum _CategoryUITabGroup = CategoryUITabGroupEnum.FASHION;

    /// <summary>
    /// Set by ChooseProduct(int, OrderTab) when a scroll target is found and cleared by
    /// OnFinishScrollToIndex after it tries the selection.
    /// </summary>
    private bool _selectProductOnFinishScroll;
    #endregion
}
