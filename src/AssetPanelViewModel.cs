/*
 * A view model for a panel that lists products by category or brand tab, filters and sorts them,
 * and handles taps on product tiles, including unlocking locked products with gems. Init builds
 * the category and brand tab lists, and its first run also creates the element pool and loads the
 * saved sort order, so it has to run before any tab is selected. Selecting a tab loads the
 * products into _displayProductList, and SetDefaultDressupObjects then derives the filter options
 * from that list. Filter applies the saved filter parameters to those options, sorts the result
 * into _displayProductList and resizes the tile pool through SetAssetList. Taps on tiles come back
 * through the callbacks handed to each ProductElementViewModel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using UnityEngine;

public class AssetPanelViewModel : BaseViewModel
{
    /// <summary>
    /// Which view the panel shows: the tab groups, or the product tiles of one tab; selecting a tab
    /// switches to Asset and HideProductsCommand switches back.
    /// </summary>
    public enum UIState
    {
        AssetGroups,
        Asset
    }

    private UIState _state;
    private bool _isCategorySelected;
    private bool _isBrandSelected;
    private bool _isInitAssetSortOrderSet;
    /// <summary>
    /// The highlighted tab element, shared by the category and brand lists, so that picking a tab
    /// in either list clears the highlight in the other.
    /// </summary>
    private ElementViewModel _selectedCategoryElement;
    /// <summary>
    /// Set only when a tap gets past all the lock and boutique checks in _onProductSelected;
    /// cleared by OnBack.
    /// </summary>
    private Product _selectedProduct;

    public event Action<int> OnCategorySelected;
    public event Action<int> OnBrandSelected;
    public event Action<Product> OnProductSelected;
    public event Action OnAssetsSorted;
    public event Action<bool> OnAssetsFiltered;

    public string CategorySpriteNamePrefix = string.Empty;
    /// <summary>
    /// Upper bound on the number of product tiles SetAssetList creates; left at 0, no tiles are
    /// built whatever the product count.
    /// </summary>
    public int ContainerMaxSize;

    /// <summary>
    /// Called with the gem cost when a gem unlock is asked for but UserDataService.CanSpendGem
    /// refuses it.
    /// </summary>
    private Action<int> _onNotEnoughGemsCallback;
    private Action<int> _onNotEnoughCoinsCallback;
    /// <summary>
    /// Used only to hide its display panel and sort control when a product tile is tapped.
    /// </summary>
    private OrderViewModel _orderViewModel;

    public AssetPanelViewModel(
        UserDataService userDataService,
        OrderViewModel orderViewModel,
        Action<int> onNotEnoughGemsCallback,
        Action<int> onNotEnoughCoinsCallback)
    {
        this.UserDataService = userDataService;
        _onNotEnoughGemsCallback = onNotEnoughGemsCallback;
        _onNotEnoughCoinsCallback = onNotEnoughCoinsCallback;
        _orderViewModel = orderViewModel;
    }

    /// <summary>
    /// The setters of this and the other bound properties raise PropertyChanged on every
    /// assignment, even when the value is unchanged, so bound views refresh each time.
    /// </summary>
    public UIState State
    {
        get { return _state; }
        set
        {
            _state = value;
            RaisePropertyChanged(() => State);
        }
    }

    public bool IsCategorySelected
    {
        get { return _isCategorySelected; }
        set
        {
            _isCategorySelected = value;
            RaisePropertyChanged(() => IsCategorySelected);
        }
    }

    public bool IsBrandSelected
    {
        get { return _isBrandSelected; }
        set
        {
            _isBrandSelected = value;
            RaisePropertyChanged(() => IsBrandSelected);
        }
    }

    public bool IsInitAssetSortOrderSet
    {
        get { return _isInitAssetSortOrderSet; }
        set
        {
            _isInitAssetSortOrderSet = value;
            RaisePropertyChanged(() => IsInitAssetSortOrderSet);
        }
    }

    public Product SelectedProduct
    {
        get { return _selectedProduct; }
    }

    /// <summary>
    /// Rebuilds the category tabs on every call, but builds the brand tabs, the empty tile list and
    /// the saved sort order only on the first call, while BrandList is still null. Call it before
    /// SelectCategory or SelectBrand, because CreateProductElementViewModels clears
    /// _productElementViewModelList and fails while that list is null.
    /// </summary>
    public void Init(CategoryUITabGroupEnum uiTabGroup = CategoryUITabGroupEnum.NONE)
    {
        // Keeps only categories of the requested tab group, ordered by their Order value.
        var categories = UserDataService.CategoryList
            .Where(x => x.Value.UITabGroupEnum == uiTabGroup)
            .OrderBy(x => x.Value.Order);
        var categoryList = new ObservableCollection<ElementViewModel>();
        // Only the FASHION group gets the extra id 0 "all" tab, which _OnCategorySelected treats
        // as every product except bags and purses.
        if (uiTabGroup == CategoryUITabGroupEnum.FASHION)
        {
            categoryList.Add(new ElementViewModel(0, _OnCategorySelected, "category_all", null, false));
        }

        foreach (var entry in categories)
        {
            // Each tab's Index is the category id, which is how _OnCategorySelected later finds
            // the tab element from the id it is called with.
            categoryList.Add(new ElementViewModel(entry.Value.CategoryId, _OnCategorySelected,
                entry.Value.CategoryImagePath, entry.Value.DisplayName, false));
        }

        CategoryList = categoryList;

        if (BrandList == null)
        {
            var brandList = new ObservableCollection<ElementViewModel>();
            // Brand id 0 is the "all brands" tab; _OnBrandSelected loads the whole product list
            // for it.
            brandList.Add(new ElementViewModel(0, _OnBrandSelected, "category_all", null, false));
            brandList.ElementAt(0).ChangeColor(Color.black);
            foreach (Brand brand in UserDataService.BrandList.ToArray())
            {
                brandList.Add(new ElementViewModel(brand.BrandId, _OnBrandSelected, brand.BrandImagePath, null, false));
            }

            BrandList = brandList;
            _productElementViewModelList = new ObservableCollection<ProductElementViewModel>();
            // Takes the sort order the user last chose, as stored by _ChangeAssetSortOrder, in
            // place of the LevelDescending field default.
            AssetSortOrder = UserDataService.SortingParm.OrderViewSortOrder;
            IsInitAssetSortOrderSet = true;
        }
    }

    private ObservableCollection<ElementViewModel> _categoryList = new ObservableCollection<ElementViewModel>();

    public ObservableCollection<ElementViewModel> CategoryList
    {
        get { return _categoryList; }
        set
        {
            _categoryList = value;
            RaisePropertyChanged(() => CategoryList);
        }
    }

    private ObservableCollection<ElementViewModel> _brandList;

    public ObservableCollection<ElementViewModel> BrandList
    {
        get { return _brandList; }
        set
        {
            _brandList = value;
            RaisePropertyChanged(() => BrandList);
        }
    }

    private ObservableCollection<ProductElementViewModel> _productElementViewModelList;

    public ObservableCollection<ProductElementViewModel> ProductElementViewModelList
    {
        get { return _productElementViewModelList; }
        set
        {
            _productElementViewModelList = value;
            RaisePropertyChanged(() => ProductElementViewModelList);
        }
    }

    /// <summary>
    /// Holds the list the tiles show, sorted and after filtering; SortProductList replaces it with
    /// the array that _sortProductList returns.
    /// </summary>
    private IList<Product> _displayProductList;

    public IList<Product> DisplayProductList
    {
        get { return _displayProductList; }
    }

    /// <summary>
    /// Assigns the list without raising PropertyChanged; the tab handlers call it before
    /// SetDefaultDressupObjects, which reads this list.
    /// </summary>
    public void setDisplayProductList(IList<Product> products)
    {
        _displayProductList = products;
        return;
    }

    /// <summary>
    /// LevelDescending is used until Init loads the saved order.
    /// </summary>
    private AssetSortOrder _assetSortOrder = AssetSortOrder.LevelDescending;

    public AssetSortOrder AssetSortOrder
    {
        get { return _assetSortOrder; }
        set
        {
            _assetSortOrder = value;
            RaisePropertyChanged(() => AssetSortOrder);
        }
    }

    /// <summary>
    /// Holds the unfiltered products of the current tab; the tab handlers write the field directly,
    /// so no PropertyChanged is raised for those writes.
    /// </summary>
    private IList<Product> _beforeSearchProductList;

    public IList<Product> BeforeSearchProductList
    {
        get { return _beforeSearchProductList; }
        set
        {
            _beforeSearchProductList = value;
            RaisePropertyChanged(() => BeforeSearchProductList);
        }
    }


    private ICommand _sortAssetsCommand;

    /// <summary>
    /// The command is created on first access and then reused; its parameter is the AssetSortOrder
    /// to apply.
    /// </summary>
    public ICommand SortAssetsCommand
    {
        get { return _sortAssetsCommand ?? (_sortAssetsCommand = new MvxCommand<AssetSortOrder>(_sortAssets)); }
    }

    public ICommand HideProductsCommand
    {
        get { return _hideProductsCommand ?? (_hideProductsCommand = new MvxCommand(_hideProducts)); }
    }


    private ICommand _hideProductsCommand;


    /// <summary>
    /// The unfiltered product set of the current tab that Filter starts from;
    /// SetDefaultDressupObjects assigns it together with the Filter* option sets below.
    /// </summary>
    public IList<Product> defaultDressupObjects;

    /// <summary>
    /// These option sets are built by SetDefaultDressupObjects from the current tab's products and
    /// stay null until a tab has been selected, which is why Filter returns early while any of them
    /// is null.
    /// </summary>
    public Dictionary<int, string> FilterColorDict;
    public Dictionary<int, string> FilterFeatureDict;
    public Dictionary<string, int[]> FilterTimeDict;
    public List<int> FilterCategoryList;
    public List<int> FilterBrandList;

    /// <summary>
    /// The tile that currently shows a VIP or gem unlock button, so that tapping a different tile
    /// can hide that button.
    /// </summary>
    private ProductElementViewModel _selectedGemUnlock = null;

    public ProductElementViewModel SelectedGemUnlock
    {
        get { return _selectedGemUnlock; }
    }

    /// <summary>
    /// Stores the new order, re-sorts _displayProductList (which already holds the filtered list
    /// after Filter has run, so the filter stays in effect), then resizes the tile pool and raises
    /// OnAssetsSorted.
    /// </summary>
    private void _sortAssets(AssetSortOrder assetSortingOrder)
    {
        _ChangeAssetSortOrder(assetSortingOrder);
        SortProductList(_displayProductList, AssetSortOrder);
        SetAssetList();
        if (OnAssetsSorted != null)
            OnAssetsSorted();
    }

    /// <summary>
    /// The modified SortingParm is assigned back so the service's setter stores the new order; if
    /// SortParm is a struct, changing the local copy alone would store nothing.
    /// </summary>
    private void _ChangeAssetSortOrder(AssetSortOrder assetSortingOrder)
    {
        AssetSortOrder = assetSortingOrder;
        SortParm sortParm = UserDataService.SortingParm;
        sortParm.OrderViewSortOrder = assetSortingOrder;
        UserDataService.SortingParm = sortParm;
    }

    /// <summary>
    /// Loads one category's products, derives filter options from them, applies the saved filter
    /// and raises OnCategorySelected; an id with no tab element is logged and ignored.
    /// </summary>
    private void _OnCategorySelected(int categoryId)
    {
        _beforeSearchProductList = null;
        var element = CategoryList.Where(x => x.Index == categoryId).FirstOrDefault();
        if (element == null)
        {
            Debug.Log("_OnCategorySelected returned null: " + categoryId);
            return;
        }

        // Unhighlights the previous tab, which may belong to the brand list, since both lists
        // share _selectedCategoryElement.
        if (_selectedCategoryElement != null && _selectedCategoryElement != element)
        {
            _selectedCategoryElement.IsSelected = false;
        }

        _selectedCategoryElement = element;
        _selectedCategoryElement.IsSelected = true;

        IsCategorySelected = true;
        IsBrandSelected = false;
        State = UIState.Asset;
        // Any exception thrown while loading, filtering or raising the event is caught and
        // discarded; the selection, flags and State set above stay as they are.
        try
        {
            if (categoryId == 0)
            {
                // For the "all" tab, bag or purse categories are left out, and so are NUX early
                // items while the user level is below their category's UnlockLevel.
                setDisplayProductList(UserDataService.ProductList.Values.Where(x =>
                        !UserDataService.IsBagOrPurse(x.CategoryId) &&
                        !(x.IsNUXEarlyItem && UserDataService.UserData.UserLevel < UserDataService.GetCategory(x.CategoryId).UnlockLevel))
                    .ToArray());
                // Both category and brand options are gathered for the "all" tab; for a single
                // category, no category options are gathered because the tab already fixes it.
                SetDefaultDressupObjects(true, true);
                // The pre-search list for "all" is the whole product list, including the bags and
                // NUX items left out of the display list above.
                _beforeSearchProductList = UserDataService.ProductList.Values.ToArray();
            }
            else
            {
                var productArray = UserDataService.GetProductListByCategory(categoryId).ToArray();
                setDisplayProductList(productArray);
                SetDefaultDressupObjects(false, true);
                _beforeSearchProductList = productArray;
            }

            Filter(UserDataService.OrderFilterParm);
            if (OnCategorySelected != null)
            {
                OnCategorySelected(categoryId);
            }
        }
        catch (System.Exception)
        {
        }
    }

    /// <summary>
    /// Same flow as _OnCategorySelected but driven by the brand tabs; id 0 loads every product with
    /// no exclusions.
    /// </summary>
    private void _OnBrandSelected(int brandId)
    {
        _beforeSearchProductList = null;
        var element = BrandList.Where(x => x.Index == brandId).FirstOrDefault();
        if (element == null)
        {
            Debug.Log("_OnBrandSelected returned null: " + brandId);
            return;
        }

        if (_selectedCategoryElement != null && _selectedCategoryElement != element)
        {
            _selectedCategoryElement.IsSelected = false;
        }

        _selectedCategoryElement = element;
        _selectedCategoryElement.IsSelected = true;

        IsBrandSelected = true;
        IsCategorySelected = false;
        State = UIState.Asset;
        try
        {
            if (brandId == 0)
            {
                setDisplayProductList(UserDataService.ProductList.Values.ToArray());
                SetDefaultDressupObjects(true, true);
                _beforeSearchProductList = UserDataService.ProductList.Values.ToArray();
            }
            else
            {
                setDisplayProductList(UserDataService.GetProductListByBrand(brandId).ToArray());
                // A single brand gathers category options but no brand options, since the brand is
                // already fixed.
                SetDefaultDressupObjects(true, false);
                _beforeSearchProductList = UserDataService.GetProductListByBrand(brandId).ToArray();
            }

            Filter(UserDataService.OrderFilterParm);
            if (OnBrandSelected != null)
            {
                OnBrandSelected(brandId);
            }
        }
        catch (System.Exception)
        {
        }
    }


    /// <summary>
    /// Handles a tile tap by working through these checks in order: hidden tiles, boutique
    /// restriction, locked tiles, then normal selection. The order and display panel are hidden
    /// even when the tapped product has no tile.
    /// </summary>
    private void _onProductSelected(Product product)
    {
        _orderViewModel.HideDisplayPanel();
        _orderViewModel.IsShowSort = false;
        var vm = ProductElementViewModelList.Where(x => x.Product == product).FirstOrDefault();
        if (vm == null)
            return;

        // A hidden tile shows the bundle-downloading alert when its unlock level is reached but
        // its bundle is not ready; otherwise it shows the quest popup, which appears only when the
        // product has a quest id above 0.
        if (vm.State == ProductElementViewModel.ProductState.Hidden)
        {
            if (GameController.Instance.IsLevelReachedButBundleNotReady(product.UnlockLevel))
            {
                GameController.Instance.ShowBundleDownloadingAlert();
            }
            else
            {
                _checkDisplayQuestLockedPopup(product.GetUnlockQuestId());
            }

            return;
        }

        // A product tied to another boutique is not selectable here; the alert needs the boutique
        // to be found, and the tap ends either way.
        if (product.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId != product.BoutiqueId)
        {
            var boutique = UserDataService.GetBoutique(product.BoutiqueId);
            if (boutique != null)
                ShowAlert(AlertFactory.CreateBoutiqueLockedItem(product.Name, boutique.BoutiqueName));
            return;
        }

        // Tapping a different tile removes the unlock buttons from the tile that had them.
        if (vm != _selectedGemUnlock)
        {
            _hideVipUnlockButton();
            _hideUnlockWithGemsButton();
        }

        // A locked tile is never selected. It shows an unlock button only when it has no unlock
        // quest, or when the user has IsCheating set; the button is VIP when the user's VIP level
        // is below the product's minimum VIP level, and gems otherwise.
        if (vm.Locked)
        {
            if (product.GetUnlockQuestId() == 0 || UserDataService.UserData.IsCheating)
            {
                _hideVipUnlockButton();
                _hideUnlockWithGemsButton();

                if (product.GetMinVipLevel() > UserDataService.UserData.UserVIP_Level)
                    vm.ShowVipUnlockButton = true;
                else
                    vm.ShowUnlockWithGemsButton = true;
                _selectedGemUnlock = vm;
            }

            return;
        }
        else if (vm.Product.BoutiqueId > 0 && GameController.Instance.CurrentBoutiqueId != vm.Product.BoutiqueId)
        {
            var boutique = UserDataService.GetBoutique(product.BoutiqueId);
            ShowAlert(AlertFactory.CreateBoutiqueLockedItem(product.Name, boutique.BoutiqueName));
            return;
        }

        // Unhighlights the previously selected product's tile, matched by Product reference,
        // before marking the new one.
        if (_selectedProduct != null)
        {
            var lastVm = ProductElementViewModelList.Where(x => x.Product == _selectedProduct).FirstOrDefault();
            if (lastVm != null)
                lastVm.IsSelected = false;
        }

        _selectedProduct = product;
        vm.IsSelected = true;

        if (OnProductSelected != null)
        {
            OnProductSelected(product);
        }
    }

    /// <summary>
    /// Shows the quest-locked popup only for quest ids above 0, so 0 or less does nothing.
    /// </summary>
    private void _checkDisplayQuestLockedPopup(int questId)
    {
        if (questId > 0)
        {
            ShowAlert(AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId)));
        }
    }

    /// <summary>
    /// Spends the gems through GameController, and only on success unlocks the product, records the
    /// quest design progress, hides the unlock buttons, refreshes the tile and shows the unlock
    /// popup. A failed spend leaves everything unchanged.
    /// </summary>
    private void _onSpendGem(Product product, int cost, ProductElementViewModel newVm)
    {
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, (Action<bool>)(success =>
        {
            if (success)
            {
                UserDataService.AddUserUnlockItem(product);
                GameController.Instance.QuestService.DesignProduct(product, false);

                // The statistics, analytics and event logging all need the product's Item; when
                // GetItem returns null they are skipped, but the unlock itself still happens.
                Item item = UserDataService.GetItem(product.GetItemId());
                if (item != null)
                {
                    StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out,
                        StatisticsService.TransactionSubType.unlock_product,
                        StatisticsService.GetTransactionSubSubTypeByCategory(item.CategoryId),
                        cost, product.ProductId, product.Name, 0, string.Empty);

                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_Product",
                        UserDataService.UserData.UserLevel, cost);
                    OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "Product", product.Name, 1L);

                    // The category display name, after Trim and RemoveWhitespace, becomes the
                    // suffix of the event name sent to TenjinService.
                    string category = UserDataService.GetCategory(item.CategoryId).DisplayName;
                    category = category.Trim();
                    category = StringExtensions.RemoveWhitespace(category);
                    TenjinService.SendEvent("EarlyUnlock_Product_gem_" + category, product.ProductId);
                    GameController.Instance.SendUIEarlyUnlockStatistics(TransactionPlace.ORDER, category, true);
                }

                _hideVipUnlockButton();
                _hideUnlockWithGemsButton();
                newVm.Refresh();
                GameController.Instance.ShowUnlockDressupItemPopup(product,
                    () => GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel());
            }
        }), TransactionPlace.EARLY_UNLOCK_DRESS, false);
    }

    /// <summary>
    /// Called by a tile's gem unlock button. The cost and whether gems are allowed at all come from
    /// GetUnlockItemCost; when gems are not allowed, nothing happens, and when the user cannot
    /// afford the cost, the not-enough-gems callback receives it.
    /// </summary>
    private void _onUnlockWithGemsCallback(Product product)
    {
        ProductElementViewModel vm = ProductElementViewModelList.Where(x => x.Product == product).FirstOrDefault();
        if (vm == null)
        {
            return;
        }

        bool canUnlockWithGems;
        int gemCost = this.UserDataService.GetUnlockItemCost(product, out canUnlockWithGems);

        if (canUnlockWithGems)
        {
            if (UserDataService.CanSpendGem(gemCost))
                _onSpendGem(product, gemCost, vm);
            else
                _onNotEnoughGemsCallback(gemCost);
        }
    }

    /// <summary>
    /// Returns the product's position in the sorted, filtered display list, or -1 when no product
    /// there has that id, so the view can scroll to it.
    /// </summary>
    public int GetIndexInContent(int productId)
    {
        Product product = _displayProductList.Where(x => x.ProductId == productId).FirstOrDefault();
        if (product != null)
        {
            return _displayProductList.IndexOf(product);
        }

        return -1;
    }

    /// <summary>
    /// Matches by ProductId, runs the tile's own select command and flags it as selected; returns
    /// false when no tile holds the product.
    /// </summary>
    public bool SelectProduct(Product p)
    {
        var vm = ProductElementViewModelList.Where(x => x.Product.ProductId == p.ProductId).FirstOrDefault();
        if (vm != null)
        {
            vm.SelectAssetCommand.Execute(null);
            vm.OnSelected = true;
            return true;
        }

        return false;
    }

    public void DeselectProduct(Product p)
    {
        var vm = ProductElementViewModelList.Where(x => x.Product.ProductId == p.ProductId).FirstOrDefault();
        if (vm != null)
        {
            vm.IsSelected = false;
        }
    }

    /// <summary>
    /// Refresh, RefreshThumbnail and RefreshSelectedProduct all look up the tile by ProductId and
    /// do nothing when the product is null or has no tile.
    /// </summary>
    public void Refresh(Product p)
    {
        if (p == null)
        {
            return;
        }

        var vm = ProductElementViewModelList.Where(x => x.Product.ProductId == p.ProductId).FirstOrDefault();
        if (vm != null)
        {
            vm.Refresh();
        }
    }

    public void RefreshThumbnail(Product p)
    {
        if (p == null)
        {
            return;
        }

        var vm = ProductElementViewModelList.Where(x => x.Product.ProductId == p.ProductId).FirstOrDefault();
        if (vm != null)
        {
            vm.RefreshThumbnail();
        }
    }

    public void RefreshSelectedProduct()
    {
        if (_selectedProduct == null)
        {
            return;
        }

        var vm = ProductElementViewModelList.Where(x => x.Product.ProductId == _selectedProduct.ProductId)
            .FirstOrDefault();
        if (vm != null)
        {
            vm.Refresh();
        }
    }

    /// <summary>
    /// Returns 1 for mystery content or reward items and 0 otherwise, so that the ascending ThenBy
    /// sort keys in _sortProductList put mystery items after the others.
    /// </summary>
    private int IsMysteryItem(int itemId)
    {
        if (GameController.Instance.MysteryService.IsMysteryContentItem(itemId) ||
            GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, itemId))
        {
            return 1;
        }

        return 0;
    }

    /// <summary>
    /// Narrows defaultDressupObjects with the saved filter, then sorts the result into
    /// _displayProductList, resizes the tiles and raises OnAssetsFiltered. Checks against different
    /// filters are combined with AND; within one filter, any single match keeps the product.
    /// </summary>
    public void Filter(FilterParm OrderViewFiliterParm)
    {
        if (FilterColorDict == null || FilterFeatureDict == null || FilterBrandList == null || FilterCategoryList == null ||
            FilterTimeDict == null)
            return;
        // Intersect keeps only the saved entries whose key and value both equal an option built
        // for the current tab, so selections that do not exist in this tab are ignored rather than
        // emptying the list.
        Dictionary<string, int[]> timeDict = OrderViewFiliterParm.timeDict.Intersect(FilterTimeDict)
            .ToDictionary(x => x.Key, x => x.Value);
        Dictionary<int, string> colorIdDict = OrderViewFiliterParm.colorIdDict.Intersect(FilterColorDict)
            .ToDictionary(x => x.Key, x => x.Value);
        Dictionary<int, string> featureIdDict = OrderViewFiliterParm.featureIdDict.Intersect(FilterFeatureDict)
            .ToDictionary(x => x.Key, x => x.Value);
        List<int> brandIdList = OrderViewFiliterParm.brandIdList.Intersect(FilterBrandList).ToList();
        List<int> categoryIdList = OrderViewFiliterParm.categoryIdList.Intersect(FilterCategoryList).ToList();

        bool showOwned = OrderViewFiliterParm.showOwned;
        bool showNotOwn = OrderViewFiliterParm.showNotOwn;
        bool showQuestItem = OrderViewFiliterParm.showQuestItem;

        // Starts from a copy, so removals never change defaultDressupObjects.
        List<Product> selectedList = new List<Product>(defaultDressupObjects);
        List<Product> removeList = new List<Product>();
        if (!showOwned)
        {
            selectedList = selectedList.Where(x => !UserDataService.HasUserUnlockItem(x)).ToList();
        }

        if (!showNotOwn)
        {
            selectedList = selectedList.Where(x => UserDataService.HasUserUnlockItem(x)).ToList();
        }

        // Products tied to an unlock quest are hidden only while not yet owned; an owned quest
        // product stays.
        if (!showQuestItem)
        {
            var removedItemList = selectedList.Where(x => x.GetUnlockQuestId() > 0 && !UserDataService.HasUserUnlockItem(x)).ToList();
            foreach (var removedItem in removedItemList)
            {
                selectedList.Remove(removedItem);
            }
        }

        // Example: with categories [3, 5] selected, a product whose item is in category 5 is kept,
        // and one in category 7 goes to removeList. Props-based products are tested against the
        // product's own CategoryId instead of the item's.
        if (categoryIdList.Count > 0)
        {
            foreach (Product product in selectedList)
            {
                var itemData = UserDataService.GetItem(product.GetItemId());
                var propData = UserDataService.GetProps(product.PropsId);
                bool keep = false;
                foreach (int categoryId in categoryIdList)
                {
                    if (itemData != null && itemData.CategoryId == categoryId)
                        keep = true;

                    if (propData != null && product.CategoryId == categoryId)
                        keep = true;
                }

                if (!keep)
                    removeList.Add(product);
            }
        }

        // Built like the category check; a product is queued for removal when neither its item's
        // BrandId nor, for props, the product's BrandId is in the list.
        if (brandIdList.Count > 0)
        {
            foreach (Product product in selectedList)
            {
                var itemData = UserDataService.GetItem(product.GetItemId());
                var propData = UserDataService.GetProps(product.PropsId);
                bool keep = false;
                foreach (int brandId in brandIdList)
                {
                    if (itemData != null && itemData.BrandId == brandId)
                        keep = true;

                    if (propData != null && product.BrandId == brandId)
                        keep = true;
                }

                if (!keep)
                    removeList.Add(product);
            }
        }

        // The product's order time is first adjusted for the user's current VIP level, then kept
        // when it falls inside any selected range, bounds included; for example, a range [60, 300]
        // keeps an adjusted time of 60.
        if (timeDict.Count > 0)
        {
            foreach (Product product in selectedList)
            {
                bool keep = false;
                var orderTime = UserDataService.getVipOrderTime(UserDataService.CurrentVIPLevelConfig.VipLevel, product.OrderTime);
                foreach (var timeRange in timeDict)
                {
                    if (timeRange.Value[0] <= orderTime && orderTime <= timeRange.Value[1])
                    {
                        keep = true;
                        break;
                    }
                }

                if (!keep)
                    removeList.Add(product);
            }
        }

        // The category, brand and time checks all ran on the same selectedList and only queued
        // their removals, so a product failing more than one is queued more than once; removing it
        // a second time finds nothing and has no effect.
        foreach (Product product in removeList)
        {
            selectedList.Remove(product);
        }

        // removeList is not cleared after the step above, so the removal loop below also retries
        // earlier entries, which no longer exist in selectedList and are skipped.
        if (colorIdDict.Count > 0)
        {
            foreach (Product product in selectedList)
            {
                var itemData = UserDataService.GetItem(product.GetItemId());
                var propData = UserDataService.GetProps(product.PropsId);
                bool keep = false;
                foreach (var entry in colorIdDict)
                {
                    // Outside categories 51 to 70, the item's three color tags are tested, and the
                    // continue skips the props test. Inside that range, except 59, the props tags
                    // are tested. A product in category 59, or one outside the range with no item,
                    // matches no branch and is removed whenever a color filter is active.
                    if (product.CategoryId < 51 || product.CategoryId > 70)
                    {
                        if (itemData != null)
                        {
                            if (itemData.ColorTagId1 == entry.Key || itemData.ColorTagId2 == entry.Key ||
                                itemData.ColorTagId3 == entry.Key)
                            {
                                keep = true;
                            }

                            continue;
                        }
                    }

                    if (product.CategoryId >= 51 && product.CategoryId <= 70 && product.CategoryId != 59 && propData != null)
                    {
                        if (propData.ColorTagId1 == entry.Key || propData.ColorTagId2 == entry.Key ||
                            propData.ColorTagId3 == entry.Key)
                        {
                            keep = true;
                        }
                    }
                }

                if (!keep)
                    removeList.Add(product);
            }

            foreach (Product product in removeList)
            {
                selectedList.Remove(product);
            }
        }

        // Same split as the color check, over six feature tags; these removals are applied
        // together with the name removals after the name check.
        if (featureIdDict.Count > 0)
        {
            foreach (Product product in selectedList)
            {
                var itemData = UserDataService.GetItem(product.GetItemId());
                var propData = UserDataService.GetProps(product.PropsId);
                bool keep = false;
                foreach (var entry in featureIdDict)
                {
                    if (product.CategoryId < 51 || product.CategoryId > 70)
                    {
                        if (itemData != null)
                        {
                            if (itemData.FeatureTagId1 == entry.Key || itemData.FeatureTagId2 == entry.Key ||
                           itemData.FeatureTagId3 == entry.Key || itemData.FeatureTagId4 == entry.Key ||
                           itemData.FeatureTagId5 == entry.Key || itemData.FeatureTagId6 == entry.Key)
                            {
                                keep = true;
                            }

                            continue;
                        }
                    }

                    if (product.CategoryId >= 51 && product.CategoryId <= 70 && product.CategoryId != 59 && propData != null)
                    {
                        if (propData.FeatureTagId1 == entry.Key || propData.FeatureTagId2 == entry.Key ||
                           propData.FeatureTagId3 == entry.Key || propData.FeatureTagId4 == entry.Key ||
                           propData.FeatureTagId5 == entry.Key || propData.FeatureTagId6 == entry.Key)
                        {
                            keep = true;
                        }
                    }
                }

                if (!keep)
                    removeList.Add(product);
            }
        }

        // The search text is read in four ways: a comma list of ids, an inclusive dash range such
        // as "10-12", which keeps ids 10, 11 and 12, plain text matched as a substring of the
        // lowercased product name, and a single integer matched exactly against GetId.
        if (OrderViewFiliterParm.IsFilteringName && !string.IsNullOrEmpty(OrderViewFiliterParm.FilteringName))
        {
            foreach (Product product in selectedList)
            {
                int idxResult = 0;
                if (OrderViewFiliterParm.FilteringName.Contains(","))
                {
                    string[] idArray = OrderViewFiliterParm.FilteringName.Split(new[] { ',' });
                    bool isOutOfRange = true;
                    for (int i = 0; i < idArray.Length; i++)
                    {
                        int idInt = 0;
                        // Parts that fail to parse are skipped, so "5,abc" keeps only id 5.
                        if (Int32.TryParse(idArray[i], out idInt))
                        {
                            if (product.GetId() == idInt)
                                isOutOfRange = false;
                        }
                    }
                    if (isOutOfRange)
                        removeList.Add(product);
                }
                else if (OrderViewFiliterParm.FilteringName.Contains("-"))
                {
                    string[] idArray = OrderViewFiliterParm.FilteringName.Split(new[] { '-' });
                    int start = 0;
                    int end = 0;
                    if (idArray.Length >= 2)
                    {
                        if (Int32.TryParse(idArray[0], out start) && Int32.TryParse(idArray[1], out end))
                        {
                            bool isOutOfRange = true;
                            // Each id from start to end is compared one by one; when start is
                            // greater than end, no id matches and every product is removed.
                            for (int i = start; i <= end; i++)
                            {
                                if (product.GetId() == i)
                                    isOutOfRange = false;
                            }
                            if (isOutOfRange)
                                removeList.Add(product);
                        }
                        else break;
                    }
                    else break;
                }
                else if (!int.TryParse(OrderViewFiliterParm.FilteringName, out idxResult))
                {
                    // Only the product name is lowercased, and the search text is compared as
                    // given.
                    if (!product.Name.ToLower().Contains(OrderViewFiliterParm.FilteringName))
                        removeList.Add(product);
                }
                else
                {
                    if (product.GetId() != idxResult)
                    {
                        removeList.Add(product);
                    }
                }
            }
        }

        foreach (Product product in removeList)
        {
            selectedList.Remove(product);
        }

        SortProductList(selectedList, AssetSortOrder);
        SetAssetList();

        // The name search is not counted in hasFilter; only the option filters and the three
        // ownership toggles are.
        bool hasFilter = false;
        if (timeDict.Count > 0 || colorIdDict.Count > 0 || featureIdDict.Count > 0 || brandIdList.Count > 0 ||
            categoryIdList.Count > 0 || !showOwned || !showNotOwn || !showQuestItem)
            hasFilter = true;

        if (OnAssetsFiltered != null)
            OnAssetsFiltered(hasFilter);

        return;
    }

    /// <summary>
    /// Builds the display order. Products are split into unlocked, locked and mystery groups, and
    /// products matching none of them are dropped. Each sort order sorts the unlocked group and
    /// appends the locked one; only the two Level orders also append the mystery group. Returns a
    /// new array, except for a null input, which gives an empty list, and for an empty list or a
    /// missing UserDataService, which return the input unchanged.
    /// </summary>
    private IList<Product> _sortProductList(IList<Product> products, AssetSortOrder sortOrder)
    {
        if (products == null)
        {
            Debug.Log("null and new products");
            return new List<Product>();
        }

        if (products.Count == 0)
        {
            return products;
        }

        if (this.UserDataService == null)
        {
            return products;
        }

        var unlocked = new List<Product>();
        var locked = new List<Product>();
        var mystery = new List<Product>();

        foreach (var product in products)
        {
            // A product with a daily limited date, meaning any value other than the default
            // DateTime, is left out entirely until the user owns it.
            if (product.GetDailyLimitedDate().ToString() != new DateTime().ToString() &&
                !this.UserDataService.HasUserUnlockItem(product))
            {
                continue;
            }

            // A product counts as unlocked when it is owned, or when its level is reached, it is
            // not hidden (or belongs to an available quest event), and it has no unlock quest.
            if (product.GetUnlockLevel() <= UserDataService.UserData.UserLevel &&
                (!product.IsHidden || product.QuestEventId > 0 && GameController.Instance.QuestService.IsQuestEventAvaliable(product.QuestEventId)) &&
                (product.GetUnlockQuestId() <= 0 || UserDataService.HasUserUnlockItem(product)) ||
                UserDataService.HasUserUnlockItem(product) ||
                //IF Mystery √
                UserDataService.HasUserUnlockItem(product) && (GameController.Instance.MysteryService.IsMysteryContentItem(product.GetItemId()) ||
                GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, product.GetItemId()))
                )
            {
                unlocked.Add(product);
            }
            //Lock if not in place above
            else if (product.GetUnlockLevel() > UserDataService.UserData.UserLevel && !product.IsHidden && !UserDataService.HasUserUnlockItem(product) ||
                     !UserDataService.HasUserUnlockItem(product) && product.GetUnlockQuestId() > 0 ||
                     !UserDataService.HasUserUnlockItem(product) && (GameController.Instance.MysteryService.IsMysteryContentItem(product.GetItemId()) ||
                     GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, product.GetItemId())))
            {
                if (GameController.Instance.MysteryService.IsMysteryContentItem(product.GetItemId()) ||
                    GameController.Instance.MysteryService.IsRewardItem(UnlockTypeEnum.Item, product.GetItemId()))
                {
                    mystery.Add(product);
                }
                else
                {
                    locked.Add(product);
                }
            }
        }

        //Order By Level
        locked = locked.OrderBy((Product x) => x.GetUnlockLevel()).ThenBy((Product y) => y.SortId).ToList<Product>();
        // Both locked and mystery are ordered by unlock level, then SortId. temp2 is a lazy
        // concatenation that reads the unlocked and locked lists as they are at this point.
        mystery = mystery.OrderBy((Product x) => x.GetUnlockLevel()).ThenBy((Product y) => y.SortId).ToList<Product>();
        IEnumerable<Product> temp2 = unlocked.Concat<Product>(locked);
        IEnumerable<Product> unlockedOutput = temp2;

        // Every order except the two Level ones puts products the user has designed first; an
        // order not listed here keeps the unlocked items in input order, followed by the sorted
        // locked ones.
        switch (sortOrder)
        {
            case AssetSortOrder.TimeAscending:
            {
                unlocked = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenBy((Product x) => x.OrderTime).ThenBy((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlocked.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.TimeDescending:
            {
                unlocked = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenByDescending((Product x) => x.OrderTime).ThenByDescending((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlocked.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.CostAscending:
            {
                // The cost orders rank by _sortByPriceValue, which uses design costs for products
                // not yet designed and order costs for those already designed.
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenBy((Product x) => _sortByPriceValue(x)).ThenBy((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.CostDescending:
            {
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenByDescending((Product x) => _sortByPriceValue(x)).ThenByDescending((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.NewAscending:
            case AssetSortOrder.AllAccending:
            {
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenBy((Product x) => x.UnlockLevel).ThenBy((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.NewDescending:
            {
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenByDescending((Product x) => x.UnlockLevel).ThenByDescending((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.NewStockedDescending:
            {
                // Products with no user asset rank as 0, so they come after every stocked product
                // in this descending order.
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenByDescending((Product x) => UserDataService.GetUserAsset(x.ProductId) != null ? UserDataService.GetUserAsset(x.ProductId).FirstRackTime : 0f).ThenByDescending((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.RecentDescending:
            {
                // Ranks by the last update time of the matching unlock item; a missing product or
                // unlock item ranks as DateTime.MinValue, which puts it last among products with
                // the same designed flag.
                unlockedOutput = unlocked.OrderByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.ProductId)).ThenByDescending((Product x) => UserDataService.GetProduct(x.ProductId) != null ? (UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UserDataService.GetProduct(x.ProductId).UnlockType), UserDataService.GetProduct(x.ProductId).UnlockId) != null ? UserDataService.getUserUnlockItemByUnlockId(UserUnlockItem.GetUnlockType(UserDataService.GetProduct(x.ProductId).UnlockType), UserDataService.GetProduct(x.ProductId).UnlockId).OrderDecorateLastUpdateGameTime : DateTime.MinValue) : DateTime.MinValue).ThenBy((Product x) => x.UnlockLevel).ThenByDescending((Product y) => y.ProductId).ToList<Product>();
                unlockedOutput = unlockedOutput.Concat<Product>(locked);

                break;
            }
            case AssetSortOrder.LevelAscending:
            {
                // Sorts unlocked and locked together: reached levels first, then level ascending,
                // designed first, quest items last, mystery items last, then by id. The mystery
                // group follows at the end.
                unlockedOutput = temp2
                        .OrderBy((Product x) => x.GetUnlockLevel() <= UserDataService.UserData.UserLevel ? 0 : 1)
                        .ThenBy((Product x) => x.GetUnlockLevel())
                        .ThenByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.GetProductId()))
                        .ThenBy((Product x) => x.GetUnlockQuestId() > 0 ? 1 : 0)
                        .ThenBy((Product x) => IsMysteryItem(x.GetItemId()))
                        .ThenBy((Product x) => x.GetProductId())
                        .ToList();

                unlockedOutput = unlockedOutput.Concat(mystery);
                
                break;
            }
            case AssetSortOrder.LevelDescending:
            {
                // Splits at the user level. Example: with user level 10 and levels 3, 10, 12 and
                // 15, the reached part gives 10, 3 and the unreached part gives 12, 15, for a
                // result of 10, 3, 12, 15, followed by the mystery group.
                IEnumerable<Product> lockedWithoutMystery = temp2.Where(x => x.GetUnlockLevel() <= UserDataService.UserData.UserLevel);
                IEnumerable<Product> mysteryWithoutLocked = temp2.Where(x => x.GetUnlockLevel() > UserDataService.UserData.UserLevel);
                lockedWithoutMystery = lockedWithoutMystery
                    .OrderByDescending((Product x) => x.GetUnlockLevel())
                    .ThenByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.GetProductId()))
                    .ThenBy((Product x) => x.GetUnlockQuestId() > 0 ? 1 : 0)
                    .ThenBy((Product x) => IsMysteryItem(x.GetItemId()))
                    .ThenBy((Product x) => x.GetProductId())
                    .ToList();
                mysteryWithoutLocked = mysteryWithoutLocked
                    .OrderBy((Product x) => x.GetUnlockLevel())
                    .ThenByDescending((Product x) => UserDataService.HasUserDesignedProduct(x.GetProductId()))
                    .ThenBy((Product x) => x.GetUnlockQuestId() > 0 ? 1 : 0)
                    .ThenBy((Product x) => IsMysteryItem(x.GetItemId()))
                    .ThenBy((Product x) => x.GetProductId())
                    .ToList();
                unlockedOutput = lockedWithoutMystery.Concat(mysteryWithoutLocked);
                unlockedOutput = unlockedOutput.Concat(mystery);
                break;

            }
        }

        var productList = unlockedOutput.ToArray();
        return productList;
    }

    /// <summary>
    /// Uses the gem cost times 75 when that gem cost is positive, and the plain cost otherwise; for
    /// example, GemDesignCost 4 ranks as 300, and GemDesignCost 0 with DesignCost 120 ranks as 120.
    /// </summary>
    private int _sortByPriceValue(Product product)
    {
        if (!UserDataService.HasUserDesignedProduct(product.ProductId))
            return product.GemDesignCost <= 0 ? product.DesignCost : product.GemDesignCost * 75;
        else
            return product.GemOrderCost <= 0 ? product.OrderCost : product.GemOrderCost * 75;
    }

    /// <summary>
    /// Writes only the field, with no PropertyChanged; SetAssetList and the tiles are left to the
    /// caller.
    /// </summary>
    private void SortProductList(IList<Product> assets, AssetSortOrder assetSortOrder)
    {
        _displayProductList = _sortProductList(assets, assetSortOrder);
    }


    /// <summary>
    /// Takes _displayProductList as the tab's unfiltered set and collects the time ranges, color
    /// tags, feature tags, categories and brands that occur in it, so Filter can offer and check
    /// only those. Hidden products are counted only when owned or tied to a quest. haveCategory and
    /// haveBrand decide whether category and brand options are collected at all.
    /// </summary>
    private void SetDefaultDressupObjects(bool haveCategory, bool haveBrand)
    {
        defaultDressupObjects = _displayProductList;
        IList<Product> temp = defaultDressupObjects;
        var unlocked = temp.Where(x => (x.UnlockLevel <= UserDataService.UserData.UserLevel && !x.IsHidden && (x.UnlockQuestId <= 0 || UserDataService.HasUserUnlockItem(x))) ||
             UserDataService.HasUserUnlockItem(x));
        var locked = temp.Where(x => (x.UnlockLevel > UserDataService.UserData.UserLevel && !x.IsHidden && !UserDataService.HasUserUnlockItem(x)) || 
            !UserDataService.HasUserUnlockItem(x) && x.UnlockQuestId > 0);
        var mergedList = unlocked.Concat(locked);

        Dictionary<int, string> colorIDs = new Dictionary<int, string>();
        Dictionary<int, string> featureIDs = new Dictionary<int, string>();
        Dictionary<string, int[]> timeList = new Dictionary<string, int[]>();
        List<int> categoryIdList = new List<int>();
        List<int> brandIdList = new List<int>();

        foreach (var d in mergedList)
        {
            // Stops testing time ranges once every range in FilterParm.TimeRange has been found. A
            // product adds the first range containing its VIP-adjusted order time, plus the next
            // range when that one contains it too; for example, ranges [0, 60] and [60, 300] both
            // get added for a time of 60.
            if (timeList.Count != FilterParm.TimeRange.Count)
            {
                int orderTime = UserDataService.getVipOrderTime(UserDataService.CurrentVIPLevelConfig.VipLevel, d.OrderTime);
                for (int i = 0; i < FilterParm.TimeRange.Count; i++)
                {
                    if (FilterParm.TimeRange.ElementAt(i).Value[0] <= orderTime && orderTime <= FilterParm.TimeRange.ElementAt(i).Value[1])
                    {
                        if (!timeList.ContainsKey(FilterParm.TimeRange.ElementAt(i).Key))
                            timeList.Add(FilterParm.TimeRange.ElementAt(i).Key, FilterParm.TimeRange.ElementAt(i).Value);
                        if (i != FilterParm.TimeRange.Count - 1 && FilterParm.TimeRange.ElementAt(i + 1).Value[0] <= orderTime && orderTime <= FilterParm.TimeRange.ElementAt(i + 1).Value[1])
                        {
                            if (!timeList.ContainsKey(FilterParm.TimeRange.ElementAt(i + 1).Key))
                                timeList.Add(FilterParm.TimeRange.ElementAt(i + 1).Key, FilterParm.TimeRange.ElementAt(i + 1).Value);
                        }
                        break;
                    }
                }
            }

            // Tag ids of 0 or less mean no tag and are skipped; the other ids are stored once
            // each, with their name looked up through the service.
            if (!colorIDs.ContainsKey(d.ColorTagId1) && d.ColorTagId1 > 0)
                colorIDs.Add(d.ColorTagId1, UserDataService.GetColorTagNamesWithoutSymbol(new[] { d.ColorTagId1 }));

            if (!colorIDs.ContainsKey(d.ColorTagId2) && d.ColorTagId2 > 0)
                colorIDs.Add(d.ColorTagId2, UserDataService.GetColorTagNamesWithoutSymbol(new[] { d.ColorTagId2 }));

            if (!colorIDs.ContainsKey(d.ColorTagId3) && d.ColorTagId3 > 0)
                colorIDs.Add(d.ColorTagId3, UserDataService.GetColorTagNamesWithoutSymbol(new[] { d.ColorTagId3 }));


            if (!featureIDs.ContainsKey(d.FeatureTagId1) && d.FeatureTagId1 > 0)
                featureIDs.Add(d.FeatureTagId1, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId1 }));

            if (!featureIDs.ContainsKey(d.FeatureTagId2) && d.FeatureTagId2 > 0)
                featureIDs.Add(d.FeatureTagId2, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId2 }));

            if (!featureIDs.ContainsKey(d.FeatureTagId3) && d.FeatureTagId3 > 0)
                featureIDs.Add(d.FeatureTagId3, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId3 }));

            if (!featureIDs.ContainsKey(d.FeatureTagId4) && d.FeatureTagId4 > 0)
                featureIDs.Add(d.FeatureTagId4, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId4 }));

            if (!featureIDs.ContainsKey(d.FeatureTagId5) && d.FeatureTagId5 > 0)
                featureIDs.Add(d.FeatureTagId5, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId5 }));

            if (!featureIDs.ContainsKey(d.FeatureTagId6) && d.FeatureTagId6 > 0)
                featureIDs.Add(d.FeatureTagId6, UserDataService.GetFeatureTagNamesWithoutSymbol(new[] { d.FeatureTagId6 }));

            Item item = UserDataService.GetItem(d.GetItemId());
            Product product = UserDataService.GetProduct(d.GetProductId());
            Props props = UserDataService.GetProps(product.PropsId);

            if (product != null && props != null)
            {
                // Categories are added only when the category id differs from its
                // ParentCategoryId, so a category that is its own parent is never offered.
                if (haveCategory && !categoryIdList.Contains(props.CategoryId) && props.CategoryId != props.ParentCategoryId)
                    categoryIdList.Add(props.CategoryId);

                if (haveBrand && d != null && !brandIdList.Contains(product.BrandId))
                    brandIdList.Add(product.BrandId);
            }

            if (item != null)
            {
                if (haveCategory && !categoryIdList.Contains(item.CategoryId) && item.CategoryId != item.ParentCategoryId)
                    categoryIdList.Add(item.CategoryId);

                if (haveBrand && d != null && !brandIdList.Contains(item.BrandId))
                    brandIdList.Add(item.BrandId);
            }
        }
        FilterBrandList = brandIdList.OrderBy(x => x).ToList();
        FilterCategoryList = categoryIdList.OrderBy(x => x).ToList();
        // Color options are ordered by their names.
        FilterColorDict = colorIDs.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);

        // Feature ids 116 and 118 are added to the dictionary first, and the rest follow in name
        // order.
        Dictionary<int, string> temp1 = featureIDs.Where(x => (x.Key == 116 || x.Key == 118)).ToDictionary(x => x.Key, x => x.Value);
        Dictionary<int, string> temp2 = featureIDs.Where(x => !(x.Key == 116 || x.Key == 118)).OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);


        FilterFeatureDict = temp1.Concat(temp2).ToDictionary(x => x.Key, x => x.Value);
        // Time ranges are ordered by their start value.
        FilterTimeDict = timeList.OrderBy(x => x.Value[0]).ToDictionary(x => x.Key, x => (x.Value));
    }

    /// <summary>
    /// Recreates the tiles only when the needed count, the product count capped by
    /// ContainerMaxSize, differs from the current count; for example, 40 products with a cap of 24
    /// give 24 tiles. When the count is unchanged, the existing tiles are kept.
    /// </summary>
    private void SetAssetList()
    {
        var count = Mathf.Min(_displayProductList.Count, ContainerMaxSize);
        if (_productElementViewModelList == null || count != _productElementViewModelList.Count)
        {
            CreateProductElementViewModels(count);
        }
    }

    /// <summary>
    /// A null brand selects the "all brands" tab, id 0.
    /// </summary>
    public void SelectBrand(Brand brand)
    {
        if (brand == null)
            _OnBrandSelected(0);
        else
            _OnBrandSelected(brand.BrandId);
    }

    /// <summary>
    /// A null category selects the first tab in CategoryList, which is the "all" tab for the
    /// FASHION group; the list must not be empty.
    /// </summary>
    public void SelectCategory(Category c)
    {
        if (c == null)
            _OnCategorySelected(CategoryList[0].Index);
        else
            _OnCategorySelected(c.CategoryId);
    }

    /// <summary>
    /// selectProduct by brand
    /// </summary>
    public void SelectAssetByBrand(Product product)
    {
        // Switches to the product's brand tab first, so the tile list reflects that brand before
        // the tile is looked up by Product reference. When no tile is found, _onProductSelected
        // still hides the order panel and the sort control, then finds no tile.
        _OnBrandSelected(product.BrandId);
        var vm = ProductElementViewModelList.FirstOrDefault(x => x.Product == product);
        if (vm != null)
        {
            vm.SelectAssetCommand.Execute(null);
            vm.OnSelected = true;
        }
        else
            _onProductSelected(product);
    }

    /// <summary>
    /// selectProduct by category
    /// </summary>
    public void SelectAssetByCategory(Product product)
    {
        if (product == null)
        {
            return;
        }

        // The category tab is taken from the product's Item; without an Item, nothing is selected.
        var item = UserDataService.GetItem(product.ItemId);
        if (item == null) 
        {
            return;
        }

        _OnCategorySelected(item.CategoryId);
        var vm = ProductElementViewModelList.FirstOrDefault(x => x.Product == product);
        if (vm != null)
        {
            vm.SelectAssetCommand.Execute(null);
            vm.OnSelected = true;
        }
        else
            _onProductSelected(product);
    }

    /// <summary>
    /// Clears and refills the same collection instance, so the list must already exist, which Init
    /// ensures. Each tile gets this view model and the two callbacks; no product is assigned here.
    /// Reassigning the same instance raises PropertyChanged so bound views rebuild.
    /// </summary>
    public void CreateProductElementViewModels(int count)
    {
        _productElementViewModelList.Clear();
        ProductElementViewModel vm;
        for (int i = 0; i < count; i++)
        {
            vm = new ProductElementViewModel(
                this,
                0,
                _onProductSelected,
                _onUnlockWithGemsCallback);

            _productElementViewModelList.Add(vm);
        }

        ProductElementViewModelList = _productElementViewModelList;
    }


    /// <summary>
    /// Unhighlights and refreshes the selected product's tile, then forgets the selection.
    /// </summary>
    public void OnBack()
    {
        if (_selectedProduct != null)
        {
            var vm = ProductElementViewModelList.FirstOrDefault(x => x.Product.ProductId == _selectedProduct.ProductId);
            if (vm != null)
            {
                vm.IsSelected = false;
                vm.Refresh();
            }
        }

        _selectedProduct = null;
    }

    /// <summary>
    /// Call this before _hideUnlockWithGemsButton, because that method clears _selectedGemUnlock,
    /// after which this one would no longer find the tile.
    /// </summary>
    private void _hideVipUnlockButton()
    {
        if (_selectedGemUnlock != null)
        {
            _selectedGemUnlock.ShowVipUnlockButton = false;
        }
    }

    private void _hideUnlockWithGemsButton()
    {
        if (_selectedGemUnlock != null)
        {
            _selectedGemUnlock.ShowUnlockWithGemsButton = false;
            _selectedGemUnlock = null;
        }
    }

    /// <summary>
    /// Returns the panel to the tab group view; the product lists are kept.
    /// </summary>
    private void _hideProducts()
    {
        State = UIState.AssetGroups;
    }
}
