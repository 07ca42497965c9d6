/*
 * Drives the product ordering screen as an MvvmCross Unity view over OrderViewModel. On load it
 * binds buttons, labels, collection sources and active flags to view-model properties and
 * commands, then subscribes weakly to view-model changes that drive tab selection, sort toggles,
 * filtering, the info panel and the wrapped scrolling list. User input goes back through bound
 * commands or direct calls such as InitCategoryType and SortAssetsCommand, while view-model
 * changes come in through bindings and subscriptions registered with AddDisposable. Nothing is
 * wired unless ViewModel is non-null when ViewDidLoad runs, and _SelectedTab keeps the last chosen
 * category tab so that later category refreshes reselect it.
 */
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using System;
using System.Collections;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Collections.Generic;
using UnityEngine;

using SellaZo.Models.DB;

[MvxUnityView("Views/UI/NewOrderView")]
public class OrderView : BaseViewController<OrderViewModel> {
    public AssetGroups AssetGroups;
    public AssetList AssetList;

    public UIButton SortButton;
    public UIButton SortFilterCloseButton;
    public UIButton FilterButton;
    public UISprite FilteredDot;
    public GameObject SortFilterGroup;

    public UIToggle SortByRecentButton;
    public UIToggle SortByTimeButton;
    public UIToggle SortByCostButton;
    public UIToggle SortByLevelButton;

    public UIWrapGridContent WrapContent;
    public UIButton[] CloseButtons;
    public AssetDetails AssetDetails;
    public UIButton OrderButton;
    public UIButton StockDirectlyButton;
    public SortButton[] SortButtons;
    public DesignPopupView DesignPopupView;
    public UITexture PreviewOrderAssetTexture;

    public UIButton InfoButton;
    public GameObject InfoContainer;
    public UILabel InfoText;

    public UIGrid ToggleGrid;
    public UIWidget TopBarWidget;
    public UIScrollView CategoryScrollView;
    public UIScrollView BrandScrollView;

    /// <summary>
    /// Last tab GameObject reported by AssetGroups.OnPanelSelected; while it is null,
    /// OnCategoryChanged falls back to the Fashion toggle.
    /// </summary>
    private GameObject _SelectedTab;

    /// <summary>
    /// Shows the info container when value is true and hides it when false.
    /// </summary>
    public void OnInfoButtonClicked(bool value)
    {
        InfoContainer.SetActive(value);
    }

    /// <summary>
    /// Fills the info text from the product's feature and color tags, or hides the info button when
    /// tag info is locked or the product returns no tag record.
    /// </summary>
    private void OnUpdateInfoChanged(Product product)
    {

        // The unlock flag is read from the GameController singleton's service, not through
        // ViewModel.
        if (!GameController.Instance.UserDataService.IsAssetTagInfoUnlocked)
        {
            InfoButton.gameObject.SetActive(false);
            return;
        }

        IAssetTag asset = product.GetIAssetTag();

        if (asset != null)
        {
            // Feature names and color names are joined by a space and then trimmed, so an empty
            // group leaves no stray space; for example "" + " " + "Red" gives "Red".
            string info = (ViewModel.UserDataService.GetFeatureTagNames(new [] {asset.FeatureTagId1, asset.FeatureTagId2, asset.FeatureTagId3, asset.FeatureTagId4, asset.FeatureTagId5, asset.FeatureTagId6 }) + " " + ViewModel.UserDataService.GetColorTagNames(new[] {asset.ColorTagId1, asset.ColorTagId2, asset.ColorTagId3})).Trim();
            InfoText.text = info;
            UIToggle toggle = InfoButton.GetComponent<UIToggle>();
            // Resets the info toggle to unchecked so each newly shown product starts with its info
            // collapsed.
            toggle.Set(false, true);

        } else
        {
            // A product without tag data hides both the button and the container instead of
            // showing stale text.
            Debug.LogError("productId " + product.ProductId + " : IAssetTag is null");
            InfoButton.gameObject.SetActive(false);
            InfoContainer.SetActive(false);
        }
    }

    protected override void ViewDidLoad() {
        base.ViewDidLoad();

        // Without a view model no binding or subscription is made and the view stays inert.
        if (ViewModel == null)
            return;

        // All declarative bindings are collected in this set and take effect only when Apply is
        // called further down.
        MvxFluentBindingDescriptionSet<OrderView, OrderViewModel> bindingSet = this.CreateBindingSet<OrderView, OrderViewModel>();
        bindingSet.Bind(DesignPopupView).For(dpv => dpv.DataContext).To(vm => vm.DesignPopupViewModel);

        _bindAssetList(bindingSet);
        _bindCategoryList(bindingSet);
        _bindBrandList(bindingSet);
        _bindAssetDetails(bindingSet);
        
        bindingSet.Bind(AssetGroups.ExpandButton).To(vm => vm.ExpandAssetGroupsCommand);

        bindingSet.Bind(SortButton).To(vm => vm.ExpandSortCommand);
        bindingSet.Bind(FilterButton).To(vm => vm.OpenFilterCommand);
        // The small dot is active exactly while FilterEnabled is true, marking that a filter is in
        // use.
        bindingSet.Bind(FilteredDot.gameObject).For("active").To(vm => vm.FilterEnabled);
        bindingSet.Bind(SortFilterCloseButton).To(vm => vm.CloseSortFilterCommand);
        // The sort/filter group is shown or hidden by IsShowSort; the expand and close commands
        // change that flag.
        bindingSet.Bind(SortFilterGroup.gameObject).For("active").To(vm => vm.IsShowSort);

        foreach (UIButton closeButton in CloseButtons)
        {
        }

        // Each sort button reports its type and direction to Sort, which turns them into an
        // AssetSortOrder.
        foreach (SortButton sb in SortButtons)
        {
            sb.OnSelectCallback = Sort;
        }

        bindingSet.Bind(OrderButton).To(vm => vm.OrderAssetCommand);

        bindingSet.Bind(StockDirectlyButton.gameObject).To(vm => vm.UserDataService.UserData.IsCheating);
        bindingSet.Bind(StockDirectlyButton).To(vm => vm.StockDirectlyCommand);

        // The NotNull converter keeps the design popup panel active whenever ProductToDesign holds
        // a product.
        bindingSet.Bind(DesignPopupView.Panel.gameObject).For("active").To(vm => vm.ProductToDesign).WithConversion(Converters.NotNull);
        bindingSet.Bind(DesignPopupView.DesignButton).To(vm => vm.DesignCommand);
        bindingSet.Bind(PreviewOrderAssetTexture.gameObject).For("active").To(vm => vm.IsDisplayAssetDesigned);
        bindingSet.Bind(PreviewOrderAssetTexture).To(vm => vm.DisplayedAssetThumbnail);
        bindingSet.Apply();

        // Subscriptions are added after Apply so their handlers see a fully bound view.
        _addWeakSubscriptions();
        _addEventListeners();

        // Events
        WrapContent.onInitializeItem = this.onInitializeItem;

        // Each change of DisplayedAsset first collapses the info container, then refills the info
        // only if an asset is present.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DisplayedAsset, (s, e) => {
            InfoContainer.SetActive(false);
            if (ViewModel.DisplayedAsset != null)
            {
                OnUpdateInfoChanged(ViewModel.DisplayedAsset);
            }
        }));

        AddDisposable(ViewModel.UserDataService.WeakSubscribe(() => ViewModel.UserDataService.OrderFilterParm, OnOrderFiliterParmChanged));
        AddDisposable(ViewModel.AssetPanel.WeakSubscribe(() => ViewModel.AssetPanel.IsInitAssetSortOrderSet, OnInitAssetSortOrderSet));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateCategory, OnCategoryChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.PanelType, OnPanelTypeChanged));

        // Initial state: info hidden and sort toggles matched to the saved sort order, since the
        // subscription above only reacts to later changes.
        InfoContainer.SetActive(false);
        OnInitAssetSortOrderSet();

        // The widget is updated first so its width is current. The width is then split evenly
        // across the toggle children using integer division, so 640 wide with 3 toggles gives a
        // cellWidth of 213.
        TopBarWidget.Update();
        ToggleGrid.cellWidth = TopBarWidget.width / ToggleGrid.GetChildList().Count;
        foreach (Transform go in ToggleGrid.GetChildList())
        {
            UIWidget tmpWidget = go.GetComponent<UIWidget>();
            if (tmpWidget != null)
            {
                // Each child widget is given the truncated cell width so the toggles fill the bar.
                tmpWidget.width = (int)ToggleGrid.cellWidth;
            }
        }
        // Asks the grid to lay its children out again with the new cell width.
        ToggleGrid.repositionNow = true;


        // Records the tapped tab and maps its GameObject name to a category group. A name outside
        // the four listed leaves the category unchanged, but the tab is still recorded and the
        // scroll views are still reset.
        AssetGroups.OnPanelSelected += go =>
        {
            if (go == null)
            {
                return;
            }
            _SelectedTab = go;
            if (go.name == "ToggleFashion")
            {
                ViewModel.InitCategoryType(CategoryUITabGroupEnum.FASHION);
            }
            else if (go.name == "ToggleAccessory")
            {
                ViewModel.InitCategoryType(CategoryUITabGroupEnum.ACCESSORY);
            }
            else if (go.name == "ToggleBeauty")
            {
                ViewModel.InitCategoryType(CategoryUITabGroupEnum.BEAUTY);
            }
            else if (go.name == "ToggleSpecial")
            {
                ViewModel.InitCategoryType(CategoryUITabGroupEnum.SPECIAL);
            }
            // After a switch, the category grid is laid out again and both scroll views return to
            // their start position.
            AssetGroups.CategoryCollectionView.Grid.repositionNow = true;
            this.CategoryScrollView.ResetPosition();
            this.BrandScrollView.ResetPosition();
        };


        // On the first load, Fashion is the default group. Setting UpdateCategory lets the
        // OnCategoryChanged subscription select the matching tab when the property raises a
        // change.
        if (!ViewModel.Inited)
        {
            ViewModel.InitCategoryType(CategoryUITabGroupEnum.FASHION);
            ViewModel.UpdateCategory = true;
        }
    }

    /// <summary>
    /// Scans every registered toggle for the one under the AssetGroups container whose name matches
    /// PanelType. It checks that toggle, forwards it to AssetGroups.OnTapSelected and stops at the
    /// first match. A PanelType without a branch selects nothing.
    /// </summary>
    void OnPanelTypeChanged(object sender, PropertyChangedEventArgs e)
    {
        foreach (UIToggle toggle in UIToggle.list)
        {
            if (ViewModel.PanelType == OrderViewModel.PanelTypeEnum.FASHION)
            {
                if (toggle.transform.IsChildOf(this.AssetGroups.UIContainer.transform) &&
                    toggle.gameObject.name == "ToggleFashion")
                {
                    toggle.Set(true, true);
                    AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
                    break;
                }
            }
            else if (ViewModel.PanelType == OrderViewModel.PanelTypeEnum.ACCESSORIES)
            {
                if (toggle.transform.IsChildOf(this.AssetGroups.UIContainer.transform) &&
                    toggle.gameObject.name == "ToggleAccessory")
                {
                    toggle.Set(true, true);
                    AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
                    break;
                }
            }
            else if (ViewModel.PanelType == OrderViewModel.PanelTypeEnum.SPECIAL)
            {
                if (toggle.transform.IsChildOf(this.AssetGroups.UIContainer.transform) &&
                    toggle.gameObject.name == "ToggleSpecial")
                {
                    toggle.Set(true, true);
                    AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
                    break;
                }
            }
            else if (ViewModel.PanelType == OrderViewModel.PanelTypeEnum.BEAUTY)
            {
                if (toggle.transform.IsChildOf(this.AssetGroups.UIContainer.transform) &&
                    toggle.gameObject.name == "ToggleBeauty")
                {
                    toggle.Set(true, true);
                    AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
                    break;
                }
            }  

        }
    }

	/// <summary>
	/// Re-applies the current tab after a category refresh. With no tab recorded yet, it checks the
	/// Fashion toggle, the same way OnPanelTypeChanged does.
	/// </summary>
	void OnCategoryChanged(object sender, PropertyChangedEventArgs e)
	{
        if (_SelectedTab == null)
        {
            foreach (UIToggle toggle in UIToggle.list)
            {
                if (toggle.transform.IsChildOf(this.AssetGroups.UIContainer.transform) &&
                    toggle.gameObject.name == "ToggleFashion")
                {
                    toggle.Set(true, true);
                    AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
                    break;
                }
            }
        }
        else
        {
            // A recorded tab only re-fires OnTapSelected with its current value and does not
            // change its checked state.
            UIToggle toggle = _SelectedTab.GetComponent<UIToggle>();
            if (toggle != null)
            {
                AssetGroups.OnTapSelected(null, toggle.gameObject, toggle.value);
            }
        }
    }

    /// <summary>
    /// Checks the toggle that matches the saved OrderViewSortOrder and sets the direction on that
    /// toggle's SortButton, so for example CostAscending checks the cost toggle with Ascending.
    /// Recent has no direction. An unmatched order changes nothing. The optional parameters let it
    /// be called directly as well as from a subscription.
    /// </summary>
    protected void OnInitAssetSortOrderSet(object sender = null, PropertyChangedEventArgs args = null) {
        if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.RecentDescending)
        {
            SortByRecentButton.Set(true, true);
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.TimeAscending)
        {
            SortByTimeButton.Set(true, true);
            SortByTimeButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.TimeDescending)
        {
            SortByTimeButton.Set(true, true);
            SortByTimeButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.CostAscending)
        {
            SortByCostButton.Set(true, true);
            SortByCostButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.CostDescending)
        {
            SortByCostButton.Set(true, true);
            SortByCostButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.LevelAscending)
        {
            SortByLevelButton.Set(true, true);
            SortByLevelButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
        }
        else if (ViewModel.UserDataService.SortingParm.OrderViewSortOrder == AssetSortOrder.LevelDescending)
        {
            SortByLevelButton.Set(true, true);
            SortByLevelButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
        }
    }

    /// <summary>
    /// Re-applies the stored filter parameters to the asset panel each time they change.
    /// </summary>
    protected void OnOrderFiliterParmChanged(object sender = null, PropertyChangedEventArgs args = null) {
        ViewModel.AssetPanel.Filter(ViewModel.UserDataService.OrderFilterParm);
    }

    public override void ViewWillAppear(bool animated) {
        base.ViewWillAppear(animated);
    }

    public override void ViewDidAppear(bool animated) {
        base.ViewDidAppear(animated);
    }

    /// <summary>
    /// A new source is assigned to the collection view before it is bound, so the product list the
    /// binding pushes reaches that view.
    /// </summary>
    private void _bindAssetList(MvxFluentBindingDescriptionSet<OrderView, OrderViewModel> bindingSet) {
        MvxCollectionViewSource source = new MvxCollectionViewSource(AssetList.AssetCollectionView);
        AssetList.AssetCollectionView.Source = source;
        bindingSet.Bind(source).To(vm => vm.AssetPanel.ProductElementViewModelList);
    }

    private void _bindCategoryList(MvxFluentBindingDescriptionSet<OrderView, OrderViewModel> bindingSet) {
        MvxCollectionViewSource source = new MvxCollectionViewSource(AssetGroups.CategoryCollectionView);
        AssetGroups.CategoryCollectionView.Source = source;
        bindingSet.Bind(source).To(vm => vm.AssetPanel.CategoryList);
    }

    private void _bindBrandList(MvxFluentBindingDescriptionSet<OrderView, OrderViewModel> bindingSet) {
        // The brand list uses a dynamic-width source, unlike the asset and category lists.
        DynamicWidthCollectionViewSource source = new DynamicWidthCollectionViewSource(AssetGroups.BrandCollectionView, 90, 10);
        AssetGroups.BrandCollectionView.Source = source;
        bindingSet.Bind(source).To(vm => vm.AssetPanel.BrandList);
    }

    /// <summary>
    /// State switches between the group and list panels, ContentLength updates the wrap grid's
    /// maximum index, and SetContentIndex schedules a delayed scroll.
    /// </summary>
    private void _addWeakSubscriptions() {
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.State, _changeUIState));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ContentLength, (s , e) => SetContentListLength()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SetContentIndex, (s, e) => SetContentListIndex()));
    }

    private void _addEventListeners() {
        // Sort changes made inside AssetList go straight to the view model's sort command. The
        // listener is removed again in Dispose.
        AssetList.OnAssetSortOrderChanged += this._executeSortAssetsCommand;
    }

    private void _cleanUpEventListeners() {
        AssetList.OnAssetSortOrderChanged -= this._executeSortAssetsCommand;
    }

    private void _executeSortAssetsCommand(AssetSortOrder sortOrder) {
        ViewModel.AssetPanel.SortAssetsCommand.Execute(sortOrder);
    }

    /// <summary>
    /// The AssetList listener is detached before base disposal so AssetList no longer calls into
    /// this view.
    /// </summary>
    protected override void Dispose(bool disposing) {
        _cleanUpEventListeners();
        base.Dispose(disposing);
    }

    /// <summary>
    /// Shows one panel and hides the other. A State value outside the two cases leaves both panels
    /// as they are.
    /// </summary>
    private void _changeUIState(object sender = null, PropertyChangedEventArgs e = null) {
        switch (ViewModel.State) {
        case OrderViewModel.UIState.AssetGroups:
            AssetGroups.Show(true);
            AssetList.Hide();
            break;
        case OrderViewModel.UIState.Asset:
            AssetGroups.Hide(true);
            AssetList.Show();
            break;
        }
    }

    private void _bindAssetDetails(MvxFluentBindingDescriptionSet<OrderView, OrderViewModel> bindingSet) {
        bindingSet.Bind(AssetDetails.BrandTitleLabel).To(vm => vm.BrandName);
        bindingSet.Bind(AssetDetails.ProductTitleLabel).To(vm => vm.DisplayedAsset.Name);
        bindingSet.Bind(AssetDetails.QuantityLabel).To(vm => vm.DisplayedAsset.Quantity).WithConversion(Converters.StringFormat, "Qty {0}");
        bindingSet.Bind(AssetDetails.CoinGainLabel).To(vm => vm.DisplayedAsset.TotalCoinsGain).WithConversion(Converters.StringFormat, "+ {0}");
        bindingSet.Bind(AssetDetails.XpGainLabel).To(vm => vm.DisplayedAsset.OrderXpGain).WithConversion(Converters.StringFormat, "+ {0}");
        bindingSet.Bind(AssetDetails).For(x => x.IsShow).To(vm => vm.IsShowAssetDetails);
        
        // Until the binding set is applied, IsShow holds the component's own value; when that is
        // false but the container is active, the container is switched off so the screen matches
        // the flag.
        if (!AssetDetails.IsShow && AssetDetails.UIContainer.gameObject.activeInHierarchy) {
            AssetDetails.UIContainer.gameObject.SetActive(AssetDetails.IsShow);
        }
    }

    /// <summary>
    /// Passes both the recycled slot index and the absolute data index so the view model can fill
    /// that row.
    /// </summary>
    private void onInitializeItem(GameObject go, int wrapIndex, int realIndex) {
        if (ViewModel != null) {
            ViewModel.OnInitItem(wrapIndex, realIndex);
        }
    }

    private void SetContentListLength() {
        // Items are re-sorted against the scroll position before the new maximum index is set.
        WrapContent.SortBasedOnScrollMovement();  
        WrapContent.maxIndex = ViewModel.ContentLength;
    }

    private void SetContentListIndex() {
        // A negative SetContentIndex means no scroll is pending.
        if(ViewModel.SetContentIndex >= 0) {
            StartCoroutine(_delayScrollToIndex());
        }
    }

    /// <summary>
    /// Waits 0.4 s, scrolls only if the list has content, then waits 0.2 s and always reports
    /// completion, even when no scroll was made.
    /// </summary>
    private IEnumerator _delayScrollToIndex() {
        yield return new WaitForSeconds(0.4f);

        if(ViewModel.ContentLength != 0) {
            WrapContent.ScrollToAbsoluteIndex(ViewModel.SetContentIndex);
        }
        yield return new WaitForSeconds(0.2f);
        ViewModel.OnFinishScrollToIndex();
    }

    /// <summary>
    /// Turns a sort button's type and direction into one AssetSortOrder and runs the sort command,
    /// so (Cost, Ascending) gives CostAscending. Recent ignores the direction, and an unmatched
    /// type keeps the TimeDescending default.
    /// </summary>
    public void Sort(SortType sortType, SortOrder sortOrder) {
        AssetSortOrder assetSortOrder = AssetSortOrder.TimeDescending;

        switch (sortType)
        {
            case SortType.Level:

                if (sortOrder == SortOrder.Ascending)
                {
                    assetSortOrder = AssetSortOrder.LevelAscending;
                }
                else
                {
                    assetSortOrder = AssetSortOrder.LevelDescending;
                }
                

                break;

            case SortType.Time:

                if (sortOrder == SortOrder.Ascending)
                {
                    assetSortOrder = AssetSortOrder.TimeAscending;
                }
                else
                {
                    assetSortOrder = AssetSortOrder.TimeDescending;
                }

                break;

            case SortType.Recent:

                assetSortOrder = AssetSortOrder.RecentDescending;

                break;

            case SortType.Cost:

                if (sortOrder == SortOrder.Ascending)
                {
                    assetSortOrder = AssetSortOrder.CostAscending;
                }
                else
                {
                    assetSortOrder = AssetSortOrder.CostDescending;
                }

                break;
        }

        ViewModel.AssetPanel.SortAssetsCommand.Execute(assetSortOrder);
    }
}
