/*
 * Drives the dress-up screen: it binds UI widgets to a DressupViewModel, forwards touch, drag,
 * sort and zoom input to it, and redraws layout, sprites and popups when its properties change.
 * ViewDidLoad creates a background view under the world-overlay camera, sets up all bindings and
 * weak subscriptions, then applies an initial tab layout. Most property handlers end by calling
 * OnDressupObjectListChanged, which re-lays out the grids and resizes the tab bar. That background
 * stays hidden until ViewDidAppear, is hidden and rescaled again in ViewDidDisappear, and is
 * destroyed in Dispose.
 */
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.CrossCore.Converters;
using Cirrious.CrossCore.WeakSubscription;
using DG.Tweening;
using SellaZo.Services;
using EvdaFen.Threading;
using UnityExtensions;
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using SellaZo.Models.DB;

#pragma warning disable 618 // disable UICollectionView warning

// ReSharper disable once CheckNamespace
[MvxUnityView("Views/UI/DressupView")]
public class DressupView : BaseViewController<DressupViewModel>
{
	public UILabel CharacterNameLabel;
    public UILabel ContestNameLabel;

	public UIWidget GridWidget;
	public UIGrid TabGrid;

	// Tabs
	public TabButton FashionTab;
	public TabButton DailySpecialTab;
	public TabButton BeautyTab;
	public TabButton BrandTab;
	public TabButton WornTab;
    public TabButton ContestTab;
	public TabButton VipShopTab;
	public UISprite Imageline;
	
	public UIKit.UICollectionView CategoryCollectionView;
	public UIKit.UICollectionView BrandCollectionView;
	public UIKit.UICollectionView ProductCollectionView;

	public UIWrapGridContent WrapContent;

	public SortButton[] SortButtons;
	public UIButton FilterButton;
	public UISprite FilteredDot;
	public UIButton RemoveAllButton;
	public UIPanel SubcategoryPanel;
	public UIScrollView SubCategoryScrollView;

	public UIScrollView ScrollView;
	public UIGrid Grid;

	public UILabel LabelNoExtraAssetsWorn;
	
	public UIButton BackButton;
    public UISprite backSprite;
	public UIButton BtnSavingPanel;
    public UISprite saveSprite;
    public UIToggle ToggleTransparentBackground;
    public UIWidgetContainer TransparentBackgroundContainer;
	public UIButton BtnShare;
    public UIButton BtnContestSnapShot;
    public UILabel LabelContestSubmitCost;

    public UIPanel PreviewPanel;
    public UITexture TexturePreview;
	public UIButton BtnSave;
    public UIButton BtnContestSubmit;
    public UIButton BtnContestCancel;

    public UIPanel SubmitYesNoPanel;
    public UIButton BtnSubmitYes;
    public UIButton BtnSubmitNo;
    public UILabel LabelSubmitMessage;

    public DressupBgView DressupBgView;
    /// <summary>
    /// Runtime copy of the DressupBgView prefab, created in ViewDidLoad and destroyed in Dispose;
    /// many bindings and the zoom and pan handlers write to it, so it must exist before set.Apply
    /// runs.
    /// </summary>
    private DressupBgView _dressupBgViewInstance;

    public UIPanel SnapshotPanel;
    public UITexture TextureSnapshotBg;

    public UIPanel SnapshotLoadingPanel;

    public UIButton BtnCheatFakeUserSubmit;       // Only for testing

    public UIButton LightModeButton;
    public UILabel LightModeLabel;

    public UILabel LabelGem;
    public UILabel LabelCoin;
    public UISprite ImageLoadingIcon;
    public UISprite ImageCoinGemBg;

	public GameObject TopBar;

    public UIDragDetector DragDetector;
    public UIButton BtnZoom;

    public UIButton BtnShareOutfit;
    public UIGrid ShareOutfitGrid;

    public UIButton BtnWorn;
    public UIButton BtnPreviousWorn;
	public UIGrid LeftTopGrid;

    public UIWidget Collider;

    // Ask for advice sceen
    public AskForAdviceView AskForAdviceView;

	// Contest indicator view controller for countdown and reward
    public ContestIndicatorView ContestIndicatorView;

    public UITexture ContestIconTexture;

    // Locked item popup
    public UIPanel ItemLockedPopupPanel;
    public UILabel LockedItemName;
    public UILabel LockedItemPrice;
    public UISprite LockedItemPriceIcon;
    public UIButton LockedItemConfirmButton;
    public UIButton LockedItemCancelButton;
    public UITexture LockedItemThumbnail;

    public UIPanel SubCategoryScrollPanel;

    // Dailyspecial countdown panel.
    public GameObject CountdownTimePanelGroup;
    public UISprite CountdownTimePanel;
    public UISprite LeftArrow;
    public UISprite RightArrow;
    public UILabel RemainingTimeLabel;
    public UIButton CloseCountdownPanelButton;
    public UIButton RefreshDressupButton;

	// Daily special
    [Header("Daily Special")]
    public UIKit.UICollectionView TodaySpecialCollectionView;
    public UIKit.UICollectionView OnSaleCollectionView;
    public GameObject NormalDisplayContainer;
    public GameObject SpecialDisplayContainer;
    public GameObject TodaySpecialContainer;
    public GameObject OnSaleContainer;
    public UITable DailySpecialCollectionGrid;
    public UITexture DailySpecialBGTexture;
    public UITexture OnSaleBGTexture;
    public UIScrollView DailyScrollView;

    /// <summary>
    /// Layer names passed to LayerMask.NameToLayer when the mannequin model is moved onto the
    /// dialog camera and back.
    /// </summary>
    const string DialogLayer = "Dialog";
    const string Default = "Default";
    /// <summary>
    /// Furniture view moved for the mannequin preview, with the parent, local position and local
    /// Euler angles it had before the move, so OnDisplayMannequin can put it back.
    /// </summary>
    private FurnitureView _displayedFurnitureView;
    private Transform _originalParent;
    private Vector3 _originalPosition;
    private Vector3 _originalRotation;

    /// <summary>
    /// Overwritten in ViewDidAppear with the dialog camera's current depth; 2 is only the value
    /// before the first appearance.
    /// </summary>
    private float _dialogCameraCorrectDepth = 2f;
    /// <summary>
    /// Press state and summed horizontal drag used by OnPress and OnDrag to decide on a swipe.
    /// </summary>
    protected bool _isDown;
    protected float _drag;

    /// <summary>
    /// Runs once per view: a null ViewModel exits before anything is created, so Dispose then only
    /// destroys what exists.
    /// </summary>
    protected override void ViewDidLoad()
	{
		base.ViewDidLoad();

	    if (ViewModel == null)
	    {
	        return;
	    }

        // The prefab is parented to the world-overlay camera and reset to unit position and scale
        // with identity rotation, so it moves with that camera.
        TransitioningDelegate = null;

        var worldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
        var go = Instantiate(Resources.Load<GameObject>("Views/WorldOverlay/DressupBgView"));
        go.transform.parent = worldOverlayCamera.transform;
        go.transform.localPosition = Vector3.one;
        go.transform.localRotation = Quaternion.identity;
        go.transform.localScale = Vector3.one;

	    _dressupBgViewInstance = go.GetComponent<DressupBgView>();

        // Every set.Bind below only records a binding; none of them take effect until set.Apply
        // further down.
        var set = this.CreateBindingSet<DressupView, DressupViewModel>();
        set.Bind(BtnShareOutfit).To(vm => vm.ShareOutfitCommand);

		set.Bind (FilterButton).To (vm => vm.FilterButtonCommand);
		set.Bind (FilterButton.gameObject).For("active").To (vm => vm.ShowFilter);
		set.Bind(FilteredDot.gameObject).For("active").To(vm => vm.FilterEnabled);
		set.Bind (RemoveAllButton).To (vm => vm.RemoveAllButtonCommand);
		set.Bind (RemoveAllButton.gameObject).For("active").To (vm => vm.ShowRemoveAll);
		// The character name label is hidden in contest mode, because the Not converter inverts
		// IsContest.
		set.Bind(CharacterNameLabel.gameObject).For("active").To(vm => vm.IsContest).WithConversion(Converters.Not);
		set.Bind (CharacterNameLabel).To (vm => vm.TitleBarText);
		// BtnWorn and WornTab both send the Worn value to the same tab command, so either one
		// opens the Worn tab.
		set.Bind (BtnWorn).To (vm => vm.OnTabSelectedCommand).CommandParameter (DressupViewModel.DressupTabEnum.Worn);
		set.Bind (BtnPreviousWorn).To (vm => vm.PreviousWornCommand);

        // Each tab button sends its own DressupTabEnum value to the one OnTabSelectedCommand, and
        // the view model then decides which tab is selected.
        set.Bind(FashionTab.Button).To(vm => vm.OnTabSelectedCommand).CommandParameter(DressupViewModel.DressupTabEnum.Fashion);
        set.Bind(DailySpecialTab.Button).To(vm => vm.OnTabSelectedCommand).CommandParameter(DressupViewModel.DressupTabEnum.DailySpecial);
        set.Bind(BrandTab.Button).To(vm => vm.OnTabSelectedCommand).CommandParameter(DressupViewModel.DressupTabEnum.Brand);
		set.Bind (WornTab.Button).To (vm => vm.OnTabSelectedCommand).CommandParameter (DressupViewModel.DressupTabEnum.Worn);
        set.Bind(ContestTab.Button).To(vm => vm.OnTabSelectedCommand).CommandParameter(DressupViewModel.DressupTabEnum.Contest);
		set.Bind (VipShopTab.Button).To (vm => vm.OnTabSelectedCommand).CommandParameter (DressupViewModel.DressupTabEnum.VipShop);
		set.Bind (BeautyTab.Button).To (vm => vm.OnTabSelectedCommand).CommandParameter (DressupViewModel.DressupTabEnum.Look);
		set.Bind(Imageline.gameObject).For("active").To(vm => vm.ShowSeparateLine);
		// Only one of the category and brand strips is active at a time, chosen by comparing
		// DressupTabType with Category or Brand through the EqualTo converter.
		set.Bind (CategoryCollectionView.gameObject).For ("active").To (vm => vm.DressupTabType).WithConversion (Converters.EqualTo, DressupViewModel.DressupTabTypeEnum.Category);
		set.Bind (BrandCollectionView.gameObject).For ("active").To (vm => vm.DressupTabType).WithConversion (Converters.EqualTo, DressupViewModel.DressupTabTypeEnum.Brand);
		set.Bind(BackButton).To (vm => vm.DoneCommand);

		// The category and brand strips use dynamic-width sources, while products, today's
		// specials and on-sale items use the plain MvxCollectionViewSource; each source is
		// assigned to its view before it is bound to its list.
		var categoryCollectionViewSource = new DynamicWidthCollectionViewSource(CategoryCollectionView, 90, 0);

		CategoryCollectionView.Source = categoryCollectionViewSource;
		set.Bind(categoryCollectionViewSource).To(vm => vm.CategoryList);

		var brandCollectionViewSource = new DynamicWidthCollectionViewSource(BrandCollectionView, 70, 4);
		BrandCollectionView.Source = brandCollectionViewSource;
		set.Bind(brandCollectionViewSource).To(vm => vm.BrandList);

		var productCollectionViewSource = new MvxCollectionViewSource(ProductCollectionView);
        ProductCollectionView.Source = productCollectionViewSource;
        set.Bind(productCollectionViewSource).To(vm => vm.DressupObjectList);

        // Daily special
        var todaySpecialCollectionViewSource = new MvxCollectionViewSource(TodaySpecialCollectionView);
        TodaySpecialCollectionView.Source = todaySpecialCollectionViewSource;
        set.Bind(todaySpecialCollectionViewSource).To(vm => vm.TodaySpecialDressupObjectList);

        var onSaleCollectionViewSource = new MvxCollectionViewSource(OnSaleCollectionView);
        OnSaleCollectionView.Source = onSaleCollectionViewSource;
        set.Bind(onSaleCollectionViewSource).To(vm => vm.OnSaleDressupObjectList);

		set.Bind (LabelNoExtraAssetsWorn.gameObject).For("active").To (vm => vm.ShowNoExtraAssetWornLabel);
		set.Bind (LabelNoExtraAssetsWorn).To (vm => vm.NoItemsOnScreenText);

        // The daily-room background, the dressing-room background and the VIP-shop background are
        // switched separately on the background instance, so more than one can be active at once.
        set.Bind(_dressupBgViewInstance.DailyRoomBg.gameObject).For("active").To(vm => vm.ShowDailyDressupBg);
        set.Bind(_dressupBgViewInstance.DressingRoomBg).To(vm => vm.DressupBg);
        // The dressing-room background is shown only while DressupBg differs from the empty
        // string, so clearing the name hides it.
        set.Bind(_dressupBgViewInstance.DressingRoomBg.gameObject).For("active").To(vm => vm.DressupBg).WithConversion(Converters.NotEqualTo, string.Empty);

        // vip shop bg.. the bg is not just for vip shop.. it' for multiple tabs that are visible.
        set.Bind(_dressupBgViewInstance.VipShopDressupBg.gameObject).For("active").To(vm => vm.ShowVipShopDressupBg);

        set.Bind(_dressupBgViewInstance.TextureContestBg).To(vm => vm.ContestBgTexture);
        // The contest background is active only when the ContestBgTexture string has a length
        // above 0.
        set.Bind(_dressupBgViewInstance.TextureContestBg.gameObject).For("active").To(vm => vm.ContestBgTexture.Length).WithConversion(Converters.GreaterThan, 0);

        // The snapshot panel is active whenever SnapshotBgTexture is not null;
        // OnSnapshotBgTextureChanged also zooms the background to match each new texture.
        set.Bind(SnapshotPanel.gameObject).For("active").To(vm => vm.SnapshotBgTexture).WithConversion(Converters.NotNull);
        set.Bind(TextureSnapshotBg).To(vm => vm.SnapshotBgTexture);

        AddDisposable(ViewModel.WeakSubscribe<string>(() => ViewModel.SnapshotBgTexture, OnSnapshotBgTextureChanged));

        set.Bind(BtnCheatFakeUserSubmit).To(vm => vm.ContestCheatSubmitCommand);

        set.Bind(LightModeButton.gameObject).To(vm => vm.UserDataService.UserData.IsCheating);
        set.Bind(LightModeButton).To(vm => vm.ChangeLightModeCommand);
        // The light mode value is shown through a format string, so a value of 2 would read
        // "LightMode 2".
        set.Bind(LightModeLabel).To(vm => vm.LightMode).WithConversion(Converters.StringFormat, "LightMode {0}");
        set.Bind(LabelCoin).To(vm => vm.UserDataService.UserData.UserCoin);
        set.Bind(LabelGem).To(vm => vm.UserDataService.UserData.UserGem);
        // The contest snapshot button and the coin and gem background further down are shown only
        // in Contest mode.
        set.Bind(BtnContestSnapShot.gameObject).For("active").To(vm => vm.DressupMode).WithConversion(Converters.EqualTo, DressupViewModel.DressupModeEnum.Contest);

        set.Bind(LabelContestSubmitCost).To(vm => vm.ContestSubmissionCost);
        set.Bind(BtnContestSnapShot).To(vm => vm.ContestSnapshotCommand);
        set.Bind(ToggleTransparentBackground).To(vm => vm.DownloadAsTransparent);

        set.Bind(BtnSavingPanel).To(vm => vm.DownloadPanelCommand);
        set.Bind(BtnSavingPanel.gameObject).For("active").To(vm => vm.ShowDownloadPanel);
        // BtnSave and BtnContestSubmit are bound to IsSnapshotDownload with opposite senses, so
        // the preview shows exactly one of them: save for a download, submit otherwise.
        set.Bind(BtnSave.gameObject).For("active").To(vm => vm.IsSnapshotDownload);
        set.Bind(BtnSave).To(vm => vm.SaveImageCommand);

        set.Bind(TransparentBackgroundContainer.gameObject).For("active").To(vm => vm.TransparentBackgroundVisible);

        set.Bind(BtnContestSubmit.gameObject).For("active").To(vm => vm.IsSnapshotDownload).WithConversion(Converters.Not);
        set.Bind(BtnContestSubmit).To(vm => vm.ContestSubmitCommand);

        set.Bind(BtnContestCancel).To(vm => vm.CancelSubmitPanelCommand);

        set.Bind(SubmitYesNoPanel.gameObject).For("active").To(vm => vm.ShowSubmitYesNoPanel);
        set.Bind(LabelSubmitMessage).To(vm => vm.ContestSubmitMessage);
		
        set.Bind(ImageCoinGemBg.gameObject).For("active").To(vm => vm.DressupMode).WithConversion(Converters.EqualTo, DressupViewModel.DressupModeEnum.Contest);

        set.Bind(LockedItemThumbnail).To(vm => vm.LockedItemThumbnail);
        // The locked-item popup is driven by subscriptions, not bindings: one opens or closes it
        // and fills in name and price, the other dims the contest snapshot button while a locked
        // item is pending.
        AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.ShowItemLockedPopup, OnUnlockItemPopupChanged));
        AddDisposable(ViewModel.WeakSubscribe<IDressupObject>(() => ViewModel.LockedItemDressupObject, OnUnlockItemDressupObjectChanged));
        set.Bind(LockedItemCancelButton).To(vm => vm.CloseItemLockedPopupCommand);
        set.Bind(LockedItemConfirmButton).To(vm => vm.UnlockOrDesignCommand);

        // The zoom button bypasses binding and calls OnZoomButtonPressed through NGUI's onClick
        // list.
        EventDelegate.Add(BtnZoom.onClick, OnZoomButtonPressed);

        AddDisposable(ViewModel.WeakSubscribe<int>(() => ViewModel.PanLevel, OnPanChanged));
        AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.CanContestSnapshot, OnCanContestSnapshotChanged));
        AddDisposable(ViewModel.UserDataService.WeakSubscribe<FilterParm>(() => ViewModel.UserDataService.DressupFilterParm, OnDressupFiliterParmChanged));

        // Share-button visibility follows ShowShareButton only when the social feature is on;
        // otherwise nothing here reacts to that property after load.
        if (GameController.Instance.IsSocialFeatureEnabled)
        {
            AddDisposable(ViewModel.WeakSubscribe<bool>(() => ViewModel.ShowShareButton, (s, e) => OnShowShareButtonChanged()));
        }

        // These six drag handlers are removed again in Dispose, but only when a ViewModel is
        // present there.
        DragDetector.OnDragLeft += OnDragLeftWithDeltaX;
        DragDetector.OnDragRight += OnDragRightWithDeltaX;
        DragDetector.OnDragUp += OnDragUp;
        DragDetector.OnDragDown += OnDragDown;
        DragDetector.OnDraging += OnDraging;
        DragDetector.OnPressDown += OnPressDown;

        set.Bind(BtnZoom.gameObject).For("active").To(vm => vm.ShowZoomButton);

        // A change of dressup mode swaps the back, share, zoom, save, take-off and undo sprites
        // between the contest and normal sets.
        AddDisposable(ViewModel.WeakSubscribe<DressupViewModel.DressupModeEnum>(() => ViewModel.DressupMode, (s, e) => OnDressupModeChanged()));

        set.Bind(BtnShare).To(vm => vm.ShareSnapshotCommand);
        AddDisposable(ViewModel.WeakSubscribe<int>(() => ViewModel.ZoomLevel, OnZoomChanged));

        // ContestIndicatorView set here
        set.Bind(ContestIndicatorView).For(view => view.DataContext).To(vm => vm.ContestIndicatorViewModel);
        set.Bind(ContestIconTexture).To(vm => vm.ContestIcon);

        set.Bind(RemainingTimeLabel).To(vm => vm.RemainingTimeText);

        // These countdown, refresh and daily-special background bindings are the last ones
        // recorded before Apply.
        set.Bind(CountdownTimePanelGroup).For("active").To(vm => vm.ShowCountdownPanel);
        set.Bind(CloseCountdownPanelButton).To(vm => vm.CloseCountdownPanelCommand);
        set.Bind(RefreshDressupButton).To(vm => vm.RefreshDressupTimerCommand);
        set.Bind(DailySpecialBGTexture).To(vm => vm.DailySpecialBackgroundTextureName);
        set.Bind(OnSaleBGTexture).To(vm => vm.OnSaleBackgroundTextureName);
		// Apply activates every binding recorded above; the subscriptions that follow are
		// registered afterwards and are tied to the view through AddDisposable.
		set.Apply();

        // Each weak subscription calls its handler when the named view-model property raises a
        // change; the handlers read current values from the ViewModel and do not use the event
        // arguments.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowCountdownPanel, OnCountdownTimePanelPositionChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DisplayMannequin, OnDisplayMannequin));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SelectedTab, OnTabChanged));
        // A change of DressupMode also resets the scroll position, in addition to the sprite
        // update subscribed above.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DressupMode, _updateScrollViewAnchor));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SnapshotTex, SnapshotUpdated));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.MinSwipeValue, OnDeltaChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ChangeIconsInVipShop, OnDressupTabChangedInNormalMode));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.UpdateSortButtons, UpdateSortButtons));
        // ContentLength sets the wrap grid's size and SetContentIndex scrolls it to an item;
        // TriggerContentChanged and TriggerAutoClose act only as signals.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ContentLength, (s, e) => SetContentListLength()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SetContentIndex, (s, e) => SetContentListIndex()));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerContentChanged, _resetScroll));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerAutoClose, AutoCloseDressup));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.CanChangeLook, (s, e) => UpdateSocialUI()));

        // The transparent-background toggle depends on three flags, so any of them changing
        // recomputes its visibility.
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsContest, TransparentBgToggleOnParmChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsSnapshotDownload, TransparentBgToggleOnParmChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ForShareClub, TransparentBgToggleOnParmChanged));
        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ShowLoading, ShowLoading));

        AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.DressupObjectList, OnDressupObjectListChanged));

        // The wrap grid asks the view model to fill each recycled cell through onInitializeItem.
        WrapContent.onInitializeItem = onInitializeItem;

        // Called directly once so the tab highlights, containers and scroll anchors match the
        // starting tab before any change arrives.
        OnTabChanged(null, null);

        // Marks the element that was already selected before the screen opened, so its cell shows
        // as selected.
        if (ViewModel.SelectedElementViewModel != null)
        {
            ViewModel.SelectedElementViewModel.IsSelected = true;
        }

        // Every sort button reports clicks to Sort; the Level button starts in descending order so
        // its first press matches what it shows.
        foreach (var sortButton in SortButtons)
        {
            sortButton.OnSelectCallback = Sort;
            if (sortButton.SortType == SortType.Level)
            {
                sortButton.SortOrder = SortOrder.Descending;
            }
        }

		// The background and all preview, loading, cheat and submit panels start hidden;
		// ViewDidAppear shows the background, and the subscriptions show the panels when needed.
		_dressupBgViewInstance.gameObject.SetActive(false);
        SnapshotPanel.gameObject.SetActive(false);
        TexturePreview.gameObject.SetActive(false);
        SnapshotLoadingPanel.gameObject.SetActive(false);
        BtnCheatFakeUserSubmit.gameObject.SetActive(false);
        BtnCheatFakeUserSubmit.gameObject.SetActive(false);
        PreviewPanel.gameObject.SetActive(false);
        SubmitYesNoPanel.gameObject.SetActive(false);
        // Runs the tab-bar layout once more now that the panels above are hidden.
        OnDressupObjectListChanged(null, null);
    }

    /// <summary>
    /// With no fixed contest zoom (OptionalZoomLevel 0) the snapshot background takes the current
    /// zoom level, otherwise level 0; the last argument of 0 makes the change immediate rather than
    /// animated.
    /// </summary>
    void OnSnapshotBgTextureChanged(object sender, PropertyChangedEventArgs e)
    {
        // contest bg.
        if (ViewModel.OptionalZoomLevel == 0)
        {
            _dressupBgViewInstance.OnZoom(ViewModel.ZoomLevel, TextureSnapshotBg.gameObject, 0f);
        }
        else
        {
            _dressupBgViewInstance.OnZoom(0, TextureSnapshotBg.gameObject, 0f);
        }
    }

    /// <summary>
    /// Re-lays out the product and category grids, shows the daily-special tab only outside
    /// Mannequin mode and only when daily special items exist, then shares the bar width equally
    /// among the tabs.
    /// </summary>
    void OnDressupObjectListChanged(object sender, PropertyChangedEventArgs e)
    {
        Grid.Reposition();
        CategoryCollectionView.Grid.Reposition();
        // The subcategory scroll reset is queued on the main thread rather than run at once.
        UIThreadDispatcher.Instance.EnqueueOnMainThread(() => { SubCategoryScrollView.ResetPosition(); });
        DailySpecialTab.gameObject.SetActive(ViewModel.DressupMode != DressupViewModel.DressupModeEnum.Mannequin && GameController.Instance.UserDataService.DailySpecialItems.Count > 0);

		// hide the tabs that do not exist, resize the existing ones
        int gridWidth = GridWidget.width;
        // GetChildList counts the tab children; the division is integer, so a 700-wide bar with 6
        // tabs gives each tab 116 and leaves 4 unused at the edge.
        var tabList = TabGrid.GetChildList();
        int itemCount = tabList.Count;
        foreach (Transform child in tabList)
        {
            var widget = child.GetComponent<UIWidget>();
            widget.width = gridWidth / itemCount;
        }

        // The grid cell width is set to the same value as the widget widths, so Reposition places
        // tabs edge to edge.
        TabGrid.cellWidth = gridWidth / itemCount;
        TabGrid.Reposition();
    }

    /// <summary>
    /// The transparent-background option is visible only for a snapshot download that is neither a
    /// contest entry nor a club share.
    /// </summary>
    void TransparentBgToggleOnParmChanged(object sender, PropertyChangedEventArgs e)
    {
        ViewModel.TransparentBackgroundVisible = ViewModel.IsSnapshotDownload && !ViewModel.IsContest && !ViewModel.ForShareClub;
    }

    /// <summary>
    /// Resets the share button, then reskins the top-left buttons for the current mode: Contest
    /// mode gets the challenge sprite set and every other mode gets the normal set.
    /// </summary>
    void OnDressupModeChanged()
    {
        // ShowShareButton is forced to true here, so the share button's visibility then rests only
        // on CanShowShareBtn.
        ViewModel.ShowShareButton = true;
        OnShowShareButtonChanged();

        LeftTopGrid.repositionNow = true;

        // Each button's icon is taken as the first UISprite returned by GetComponentsInChildren on
        // it; a button without one keeps its sprite because of the null checks below.
        UISprite[] sprites = BtnShareOutfit.GetComponentsInChildren<UISprite>();
        UISprite spriteShareOutfit = null;
        UISprite spriteWorn = null;
        UISprite spritePreviousWorn = null;
        UISprite spriteZoom = null;
        if(sprites.Length > 0)
        {
            spriteShareOutfit = sprites[0];
        }

        sprites = BtnZoom.GetComponentsInChildren<UISprite>();
        if(sprites.Length > 0)
        {
            spriteZoom = sprites[0];
        }

        sprites = BtnWorn.GetComponentsInChildren<UISprite>();
        if (sprites.Length > 0)
        {
            spriteWorn = sprites[0];
        }

        sprites = BtnPreviousWorn.GetComponentsInChildren<UISprite>();
        if (sprites.Length > 0)
        {
            spritePreviousWorn = sprites[0];
        }

        // BackButton.normalSprite is set in both branches without a null check, unlike the other
        // sprites.
        switch (ViewModel.DressupMode)
        {
            case DressupViewModel.DressupModeEnum.Contest:
                {
                    if (backSprite != null)
                    {
                        backSprite.spriteName = "back_arrow_challenge";
                    }
                    BackButton.normalSprite = "back_arrow_challenge";

                    if (spriteShareOutfit != null)
                    {
                        spriteShareOutfit.spriteName = "share_challenge";
                    }
                    if (spriteZoom != null)
                    {
                        spriteZoom.spriteName = "zoomin_challenge";
                    }
                    if (saveSprite != null)
                    {
                        saveSprite.spriteName = "save_as_challenge";
                    }
                    if (spriteWorn != null)
                    {
                        spriteWorn.spriteName = "takeoff_challenge";
                    }
                    if (spritePreviousWorn != null)
                    {
                        spritePreviousWorn.spriteName = "undo_challenge";
                    }
                }
                break;

            default:
                {
                    if (backSprite != null)
                    {
                        backSprite.spriteName = "back_arrow_dressup";
                    }
                    BackButton.normalSprite = "back_arrow_dressup";

                    if (spriteShareOutfit != null)
                    {
                        spriteShareOutfit.spriteName = "share";
                    }
                    if (spriteZoom != null)
                    {
                        spriteZoom.spriteName = "icon_zoom";
                    }
                    if (saveSprite != null)
                    {
                        saveSprite.spriteName = "save_as_dressup";
                    }
                    if (spriteWorn != null)
                    {
                        spriteWorn.spriteName = "takeoff";
                    }
                    if (spritePreviousWorn != null)
                    {
                        spritePreviousWorn.spriteName = "undo";
                    }
                }
                break;
        }

        // UpdateSocialUI also ends with OnDressupObjectListChanged, so the tab layout is redone
        // twice on a mode change.
        UpdateSocialUI();

        OnDressupObjectListChanged(null, null);
    }

    /// <summary>
    /// Same reskinning as OnDressupModeChanged, but keyed on the selected tab: the VipShop tab gets
    /// the challenge sprites, every other tab the normal ones, and the tab layout is not redone.
    /// </summary>
    public void OnDressupTabChangedInNormalMode(object sender = null, PropertyChangedEventArgs args = null)
    {
        ViewModel.ShowShareButton = true;
        OnShowShareButtonChanged();

        LeftTopGrid.repositionNow = true;

        UISprite[] sprites = BtnShareOutfit.GetComponentsInChildren<UISprite>();
        UISprite spriteShareOutfit = null;
        UISprite spriteWorn = null;
        UISprite spritePreviousWorn = null;
        UISprite spriteZoom = null;
        if (sprites.Length > 0)
        {
            spriteShareOutfit = sprites[0];
        }

        sprites = BtnZoom.GetComponentsInChildren<UISprite>();
        if (sprites.Length > 0)
        {
            spriteZoom = sprites[0];
        }

        sprites = BtnWorn.GetComponentsInChildren<UISprite>();
        if (sprites.Length > 0)
        {
            spriteWorn = sprites[0];
        }

        sprites = BtnPreviousWorn.GetComponentsInChildren<UISprite>();
        if (sprites.Length > 0)
        {
            spritePreviousWorn = sprites[0];
        }

        switch (ViewModel.SelectedTab)
        {
            case DressupViewModel.DressupTabEnum.VipShop:
                {
                    if (backSprite != null)
                    {
                        backSprite.spriteName = "back_arrow_challenge";
                    }
                    BackButton.normalSprite = "back_arrow_challenge";

                    if (spriteShareOutfit != null)
                    {
                        spriteShareOutfit.spriteName = "share_challenge";
                    }
                    if (spriteZoom != null)
                    {
                        spriteZoom.spriteName = "zoomin_challenge";
                    }
                    if (saveSprite != null)
                    {
                        saveSprite.spriteName = "save_as_challenge";
                    }
                    if (spriteWorn != null)
                    {
                        spriteWorn.spriteName = "takeoff_challenge";
                    }
                    if (spritePreviousWorn != null)
                    {
                        spritePreviousWorn.spriteName = "undo_challenge";
                    }
                }
                break;
            default:
                {
                    if (backSprite != null)
                    {
                        backSprite.spriteName = "back_arrow_dressup";
                    }
                    BackButton.normalSprite = "back_arrow_dressup";

                    if (spriteShareOutfit != null)
                    {
                        spriteShareOutfit.spriteName = "share";
                    }
                    if (spriteZoom != null)
                    {
                        spriteZoom.spriteName = "icon_zoom";
                    }
                    if (saveSprite != null)
                    {
                        saveSprite.spriteName = "save_as_dressup";
                    }
                    if (spriteWorn != null)
                    {
                        spriteWorn.spriteName = "takeoff";
                    }
                    if (spritePreviousWorn != null)
                    {
                        spritePreviousWorn.spriteName = "undo";
                    }
                }
                break;
        }
    }

    /// <summary>
    /// Makes the sort buttons match the view model's AssetSortOrder: it picks the button for the
    /// order's kind, sets that button's direction and switches its toggle on.
    /// </summary>
    public void UpdateSortButtons(object sender = null, PropertyChangedEventArgs args = null)
    {
        SortButton levelSortButton = null;
        SortButton costSortButton = null;
        SortButton recentSortButton = null;

        // If several buttons share a sort type, the last one in the array is the one used.
        foreach (SortButton sortButton in SortButtons)
        {
            if(sortButton.SortType == SortType.Level)
            {
                levelSortButton = sortButton;
            }
            else if(sortButton.SortType == SortType.Cost)
            {
                costSortButton = sortButton;
            }
            else if(sortButton.SortType == SortType.Recent)
            {
                recentSortButton = sortButton;
            }
        }

        // Both the level and VIP-level orders are shown on the Level button; an order not listed
        // in this chain leaves every button as it was.
        if (ViewModel.AssetSortOrder == AssetSortOrder.LevelAscending || ViewModel.AssetSortOrder == AssetSortOrder.VipLevelAscending)
        {
            UIToggle selection = levelSortButton.GetComponent<UIToggle>();

            levelSortButton.SortOrder = SortOrder.Ascending;
            selection.value = true;
        }
        else if (ViewModel.AssetSortOrder == AssetSortOrder.LevelDescending || ViewModel.AssetSortOrder == AssetSortOrder.VipLevelDescending)
        {
            UIToggle selection = levelSortButton.GetComponent<UIToggle>();

            levelSortButton.SortOrder = SortOrder.Descending;
            selection.value = true;
        }
        else if (ViewModel.AssetSortOrder == AssetSortOrder.CostAscending)
        {
            UIToggle selection = costSortButton.GetComponent<UIToggle>();

            costSortButton.SortOrder = SortOrder.Ascending;
            selection.value = true;
        }
        else if (ViewModel.AssetSortOrder == AssetSortOrder.CostDescending)
        {
            UIToggle selection = costSortButton.GetComponent<UIToggle>();

            costSortButton.SortOrder = SortOrder.Descending;
            selection.value = true;
        }
        else if (ViewModel.AssetSortOrder == AssetSortOrder.RecentDescending)
        {
            UIToggle selection = recentSortButton.GetComponent<UIToggle>();

            recentSortButton.SortOrder = SortOrder.Descending;
            selection.value = true;
        }
    }

    /// <summary>
    /// Hides the parent of the coin label, places the top bar and back button at fixed positions,
    /// sets share-button visibility, lowers the collider's top edge, then redoes the tab layout.
    /// </summary>
    public void UpdateSocialUI()
    {
        LabelCoin.transform.parent.gameObject.SetActive(false);

        TopBar.transform.localPosition = new Vector3(0, 350, 0);
        var sprite = BackButton.gameObject.GetComponent<UISprite>();
        // Back-button and collider anchors are absolute offsets, and UpdateAnchors must run for a
        // new value to take effect.
        sprite.bottomAnchor.absolute = -75;
        sprite.topAnchor.absolute = -30;
        sprite.UpdateAnchors();

        // Uses CanShowShareBtn alone, without the ShowShareButton flag that
        // OnShowShareButtonChanged also checks.
        BtnShareOutfit.gameObject.SetActive(CanShowShareBtn());
        ShareOutfitGrid.repositionNow = true;

        Collider.topAnchor.absolute = -50;
        Collider.UpdateAnchors();

        OnDressupObjectListChanged(null, null);
    }

    void OnShowShareButtonChanged()
    {
        BtnShareOutfit.gameObject.SetActive(CanShowShareBtn() && ViewModel.ShowShareButton);
    }

    /// <summary>
    /// The share button is allowed only if the user can join a club, can change look, already has a
    /// club, and the mode is not Mannequin; all four must hold.
    /// </summary>
    public bool CanShowShareBtn()
    {
        return ViewModel.CanJoinClub && ViewModel.CanChangeLook && DynamoDBService.MyUserProfile.HasClub && ViewModel.DressupMode != DressupViewModel.DressupModeEnum.Mannequin;
    }
		

    /// <summary>
    /// Removes the drag handlers and destroys the background instance before the base class
    /// disposes the bindings.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (ViewModel != null)
        {
            DragDetector.OnDragLeft -= OnDragLeftWithDeltaX;
            DragDetector.OnDragRight -= OnDragRightWithDeltaX;
            DragDetector.OnDragUp -= OnDragUp;
            DragDetector.OnDragDown -= OnDragDown;
            DragDetector.OnDraging -= OnDraging;
            DragDetector.OnPressDown -= OnPressDown;
        }

        // Nulling the field after Destroy keeps a second Dispose call from destroying it twice.
        if (_dressupBgViewInstance != null)
        {
            Destroy(_dressupBgViewInstance.gameObject);
            _dressupBgViewInstance = null;
        }

        base.Dispose(disposing);
    }

    /// <summary>
    /// Each appearance records the dialog camera's depth, shows the background and redoes the tab
    /// layout.
    /// </summary>
    public override void ViewDidAppear(bool animated)
    {
        base.ViewDidAppear(false);

        _dialogCameraCorrectDepth = GameController.Instance.DialogCamera.depth;

        _dressupBgViewInstance.gameObject.SetActive(true);

        OnDressupObjectListChanged(null, null);
    }

    public override void ViewWillAppear(bool animated)
    {
        base.ViewDidAppear(false);
    }

    /// <summary>
    /// On disappearing, the background is rescaled and hidden; if the screen closed without the
    /// close command setting IsCalledCloseCommand, the game is forced back to its normal state.
    /// </summary>
    public override void ViewDidDisappear(bool animated)
    {
        base.ViewDidDisappear(false);
        
        _dressupBgViewInstance.ResetScale();
        _dressupBgViewInstance.gameObject.SetActive(false);

        if (!ViewModel.IsCalledCloseCommand)
        {
            GameController.Instance.Log("ForceToNormal");
            SellaZo.Services.StateService.Instance.GoToNormalState();
        }
    }

    /// <summary>
    /// Highlights the selected tab, swaps between the daily-special layout and the normal product
    /// layout, and sets the title colour.
    /// </summary>
    public void OnTabChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        FashionTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Fashion);
        DailySpecialTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.DailySpecial);
        BrandTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Brand);
        ContestTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Contest);
        VipShopTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.VipShop);
        BeautyTab.SetSelected(ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Look);

        // on Daily special tab.
        if (ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.DailySpecial)
        {
            // The daily-special layout replaces the normal one; the today-special block appears
            // only when its list has items, and each element refreshes its status before the
            // scroll view resets.
            NormalDisplayContainer.SetActive(false);
            SpecialDisplayContainer.SetActive(true);
            TodaySpecialContainer.SetActive(!(ViewModel.TodaySpecialDressupObjectList.Count == 0));
            DailySpecialCollectionGrid.Reposition();

            foreach (DailySpecialElementViewModel selement in ViewModel.OnSaleDressupObjectList)
            {
                selement.UpdateStatus();
            }

            foreach (DailySpecialElementViewModel selement in ViewModel.TodaySpecialDressupObjectList)
            {
                selement.UpdateStatus();
            }

            DailyScrollView.ResetPosition();
        }
        else
        {
            // In the normal layout, the Worn, Contest and VipShop tabs have no subcategory strip,
            // so the product list's top anchor is raised to 100; other tabs show the strip and use
            // -6.
            NormalDisplayContainer.SetActive(true);
            SpecialDisplayContainer.SetActive(false);

            if (ScrollView != null)
            {
                if (ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Worn || ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.Contest || ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
                {
                    ScrollView.panel.topAnchor.absolute = 100;
                    SubcategoryPanel.gameObject.SetActive(false);
                    ScrollView.panel.UpdateAnchors();
                }
                else
                {
                    ScrollView.panel.topAnchor.absolute = -6;
                    SubcategoryPanel.gameObject.SetActive(true);

                    // SpringPanel springs the category strip's parent back to the origin at
                    // strength 10 so the strip starts from its first entry.
                    SpringPanel.Begin(CategoryCollectionView.transform.parent.gameObject, Vector3.zero, 10.0f);
                    ScrollView.panel.UpdateAnchors();
                }

                // After the anchors move, the product scroll is reset on the main thread through
                // _updateScrollViewAnchor.
                _updateScrollViewAnchor(null, null);
            }

            // OnDressupObjectListChanged runs only on the normal-layout path, not on the
            // daily-special one.
            OnDressupObjectListChanged(null, null);
        }

        // The title turns white in a contest or on the VIP shop tab and grey elsewhere.
        if (ViewModel.IsContest || ViewModel.SelectedTab == DressupViewModel.DressupTabEnum.VipShop)
        {
            CharacterNameLabel.color = Color.white;
        }
        else
        {
            CharacterNameLabel.color = Color.gray;
        }
    }
    //wrap grid.
    void onInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        // The third argument gives each cell a small value that grows with its slot: wrapIndex 3
        // with maxIndex 20 gives 0.03.
        if (ViewModel != null)
        {
            ViewModel.OnInitItem(wrapIndex, realIndex, (wrapIndex % WrapContent.maxIndex) * 0.01f);
        }
    }

    /// <summary>
    /// Scrolling is delayed by queuing the coroutine on the main-thread dispatcher, so the wrap
    /// grid's layout is current before it moves.
    /// </summary>
    private void SetContentListIndex()
    {
        UIThreadDispatcher.Instance.EnqueueOnMainThread(_delayScrollToIndex());
    }

    /// <summary>
    /// Jumps to index 0, repositions the grid, then jumps to the target index; any exception thrown
    /// here is caught and ignored.
    /// </summary>
    private void tryScroll()
    {
        try
        {
            WrapContent.ScrollToAbsoluteIndex(0);
            Grid.Reposition();
            WrapContent.ScrollToAbsoluteIndex(ViewModel.SetContentIndex);
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// Waits for the end of two frames and checks that the wrap content and view model still exist
    /// before scrolling.
    /// </summary>
    private IEnumerator _delayScrollToIndex()
    {
        yield return new WaitForEndOfFrame();
        yield return new WaitForEndOfFrame();
        if (WrapContent != null && ViewModel != null)
        {
            tryScroll();
        }
    }

    /// <summary>
    /// Sorts the wrap grid's children by scroll movement before setting the new item count as
    /// maxIndex.
    /// </summary>
    private void SetContentListLength()
    {
        WrapContent.SortBasedOnScrollMovement();
        WrapContent.maxIndex = ViewModel.ContentLength;
    }

    /// <summary>
    /// Moves the mannequin's model onto the dialog camera when DisplayMannequin turns on, and puts
    /// it back when it turns off.
    /// </summary>
    private void OnDisplayMannequin(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (ViewModel.DisplayMannequin)
        {
            // A furniture id of 0 means there is no mannequin to show.
            if (ViewModel.UserFurnitureId == 0)
            {
                return;
            }

            _displayedFurnitureView = GameController.Instance.FurnitureService.GetFurnitureView(ViewModel.UserFurnitureId);

            if (_displayedFurnitureView != null)
            {
                // The parent and local transform are saved first; they are needed to undo the move
                // below.
                _originalParent = _displayedFurnitureView.ArtModel.parent;
                _originalPosition = _displayedFurnitureView.ArtModel.localPosition;
                _originalRotation = _displayedFurnitureView.ArtModel.localEulerAngles;

                // Putting the model on the Dialog layer and under the dialog camera makes it
                // render with that camera, at a fixed local position, scale 0.95 and no rotation.
                _displayedFurnitureView.ArtModel.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DialogLayer));
                _displayedFurnitureView.ArtModel.parent = GameController.Instance.DialogCamera.transform;

                _displayedFurnitureView.ArtModel.localPosition = new Vector3(-1, -0.9f, 3.5f);
                _displayedFurnitureView.ArtModel.localScale = new Vector3(0.95f, 0.95f, 0.95f);
                _displayedFurnitureView.ArtModel.localEulerAngles = Vector3.zero;
            }
        }
        else
        {
            // With no model moved earlier, there is nothing to restore.
            if (_displayedFurnitureView == null)
            {
                return;
            }

            // Returns the model to the Default layer and to its saved parent, local position and
            // local Euler angles.
            _displayedFurnitureView.ArtModel.gameObject.SetLayerRecursively(LayerMask.NameToLayer(Default));
            _displayedFurnitureView.ArtModel.parent = _originalParent;
            _displayedFurnitureView.ArtModel.localPosition = _originalPosition;
            _displayedFurnitureView.ArtModel.localEulerAngles = _originalRotation;
        }
    }

    /// <summary>
    /// Fetches the mannequin's furniture view again and puts its model on the Dialog layer, without
    /// moving it.
    /// </summary>
    private void OnRefreshMannequin(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (ViewModel.UserFurnitureId == 0)
        {
            return;
        }

        _displayedFurnitureView = GameController.Instance.FurnitureService.GetFurnitureView(ViewModel.UserFurnitureId);

        if (_displayedFurnitureView != null)
        {
            _displayedFurnitureView.ArtModel.gameObject.SetLayerRecursively(LayerMask.NameToLayer(DialogLayer));
        }
    }

    /// <summary>
    /// Maps a sort button's type and direction to an AssetSortOrder, runs the view model's sort
    /// command, then resets the scroll.
    /// </summary>
    public void Sort(SortType sortType, SortOrder sortOrder)
    {
		AssetSortOrder assetSortOrder = AssetSortOrder.LevelAscending; // default. LevelAscending should == 0, so it doesn't matter too much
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
            // Recent always sorts descending, whatever direction the button reports.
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
            default: break;
        }

		ViewModel.SortAssetsCommand.Execute(assetSortOrder);

        _updateScrollViewAnchor(null, null);
    }

    /// <summary>
    /// Returns early when there is no scroll view; otherwise it only queues a scroll reset.
    /// </summary>
    private void _updateScrollViewAnchor(object sender = null, PropertyChangedEventArgs args = null)
    {
        if (ScrollView == null)
        {
            return;
        }

        _resetScroll(null, null);
    }

    /// <summary>
    /// On the main thread the scroll is reset, the grid marked for repositioning, and the scroll
    /// reset again.
    /// </summary>
    private void _resetScroll(object sender = null, PropertyChangedEventArgs args = null)
    {
        UIThreadDispatcher.Instance.EnqueueOnMainThread(() =>
        {
            ScrollView.ResetPosition();
            Grid.repositionNow = true;
            ScrollView.ResetPosition();
        });
    }

    /// <summary>
    /// Shows or hides the snapshot preview; the cheat submit button follows the user's IsCheating
    /// flag whenever the snapshot changes.
    /// </summary>
    private void SnapshotUpdated(object sender = null, PropertyChangedEventArgs args = null)
    {
        BtnCheatFakeUserSubmit.gameObject.SetActive(ViewModel.UserDataService.UserData.IsCheating);

        if (ViewModel.SnapshotTex != null)
        {
            // A club share shows only the share button; otherwise share is hidden and save and
            // submit keep their bound states.
            if (ViewModel.ForShareClub)
            {
                BtnSave.gameObject.SetActive(false);
                BtnContestSubmit.gameObject.SetActive(false);
                BtnShare.gameObject.SetActive(true);
            }
            else
            {
                BtnShare.gameObject.SetActive(false);
            }

            PreviewPanel.gameObject.SetActive(true);
            TexturePreview.gameObject.SetActive(true);
            TexturePreview.mainTexture = ViewModel.SnapshotTex;
        }
        else
        {
            // Clearing the snapshot hides the preview, drops its texture and hides share.
            PreviewPanel.gameObject.SetActive(false);
            TexturePreview.gameObject.SetActive(false);
            TexturePreview.mainTexture = null;
            BtnShare.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the loading panel while ShowLoading is true and spins its icon.
    /// </summary>
    private void ShowLoading(object sender = null, PropertyChangedEventArgs args = null)
    {
        SnapshotLoadingPanel.gameObject.SetActive(ViewModel.ShowLoading);

        if (ViewModel.ShowLoading)
        {
            // Each loop turns the icon by -180 degrees in 0.5 seconds, and the incremental
            // infinite loop keeps adding that turn, giving one full turn per second.
            ImageLoadingIcon.transform.DORotate(new Vector3(0, 0, -180), 0.5f, RotateMode.FastBeyond360).SetLoops(-1, LoopType.Incremental).Play();
        }
        else
        {
            // DOKill(true) completes the running tween before killing it.
            ImageLoadingIcon.transform.DOKill(true);
        }
    }

    /// <summary>
    /// Runs the view model's DoneCommand one second after TriggerAutoClose changes.
    /// </summary>
    private void AutoCloseDressup(object sender = null, PropertyChangedEventArgs args = null)
    {
        StartCoroutine(CloseAfterOneSecond());
    }

    private IEnumerator CloseAfterOneSecond()
    {
        yield return new WaitForSeconds(1.0f);
        ViewModel.DoneCommand.Execute(null);
    }

    /// <summary>
    /// Receives NGUI press events: a press clears the drag total, and a release plays a swipe if
    /// the total passed 100 either way.
    /// </summary>
    void OnPress(bool isDown)
    {
        Debug.Log("OnPress DressupView");
        _isDown = isDown;
        if( isDown )
        {
            _drag = 0;
        }
        else
        {
            // Drags of 40, 40 and 30 sum to 110 and play the right swipe; a total of -110 plays
            // the left one.
            if( _drag > 100 )
            {
                ViewModel.PlaySwipeRightAnimation();
            }
            else if(_drag < -100)
            {
                ViewModel.PlaySwipeLeftAnimation();
            }
            _drag = 0;
        }
    }

    /// <summary>
    /// Adds horizontal movement to the drag total only while pressed.
    /// </summary>
    void OnDrag(Vector2 delta)
    {
        Debug.Log("OnDrag DressupView");
        if(_isDown)
        {
            _drag += delta.x;
        }
    }

    /// <summary>
    /// While a locked item is pending, the contest snapshot button is drawn at half opacity; with
    /// none it returns to full opacity.
    /// </summary>
    protected void OnUnlockItemDressupObjectChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        if (ViewModel.LockedItemDressupObject != null)
        {
            BtnContestSnapShot.defaultColor = new Color(1f, 1f, 1f, 0.5f);
        }
        else
        {
            BtnContestSnapShot.defaultColor = new Color(1f, 1f, 1f, 1f);
        }
    }

    /// <summary>
    /// Opens or closes the locked-item popup and, when a locked item is set, fills in its name,
    /// price and currency icon.
    /// </summary>
    protected void OnUnlockItemPopupChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        ItemLockedPopupPanel.gameObject.SetActive(ViewModel.ShowItemLockedPopup);

        // Set text & popup contents.
        if (ViewModel.LockedItemDressupObject != null)
        {
            bool isGem;
            int cost = 0;

            Item item = ViewModel.UserDataService.GetItem(ViewModel.LockedItemDressupObject.GetItemId());

            // An item whose unlock level the user has reached and that is a product gets its
            // design cost; any other item gets its unlock cost.
            if(ViewModel.LockedItemDressupObject.GetUnlockLevel() <= ViewModel.UserDataService.UserData.UserLevel && ViewModel.LockedItemDressupObject.IsProduct())
            {
                Product prod = ViewModel.UserDataService.GetProduct(ViewModel.LockedItemDressupObject.GetProductId());
                // The product counts as gem-priced when GemDesignCost is above 0, and that cost is
                // passed with the current VIP level to getDesignCost; otherwise DesignCost is
                // used.
                isGem = prod.GemDesignCost > 0;

                if (!isGem)
                {
                    cost = ViewModel.UserDataService.getDesignCost(ViewModel.UserDataService.CurrentVIPLevelConfig.VipLevel, prod.DesignCost);
                }
                else
                {
                    cost = ViewModel.UserDataService.getDesignCost(ViewModel.UserDataService.CurrentVIPLevelConfig.VipLevel, prod.GemDesignCost);
                }
            }
            else
            {
                // GetUnlockItemCost returns the cost and sets isGem through its out parameter.
                cost = ViewModel.UserDataService.GetUnlockItemCost(ViewModel.LockedItemDressupObject, out isGem);
            }

            LockedItemName.text = ViewModel.LockedItemDressupObject.GetName();

			// The icon shows coin or gem to match the currency chosen above.
			if( !isGem )
			{
				LockedItemPriceIcon.spriteName = "coin";
			}
			else
			{
				LockedItemPriceIcon.spriteName = "gem";
			}
			LockedItemPrice.text = cost.ToString();
        }
    }

    /// <summary>
    /// Applies a new zoom level to the camera and, if no contest zoom is fixed, to the background.
    /// </summary>
    protected void OnZoomChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        // Outside a contest any zoom disables the contest snapshot; in a contest only a level
        // other than the contest's OptionalZoomLevel does.
        if (ViewModel._contest != null)
        {
            if (ViewModel.ZoomLevel != ViewModel._contest.OptionalZoomLevel)
            {
                ViewModel.CanContestSnapshot = false;
            }
        }
        else
        {
            ViewModel.CanContestSnapshot = false;
        }

        // The camera animates to the new zoom and then calls OnZoomPanAnimationFinished, skipped
        // if the view model is gone by then.
        GameController.Instance.OrthographicCameraSetup.SetZoom(ViewModel.ZoomLevel, delegate
        {
            if (ViewModel != null)
            {
                ViewModel.OnZoomPanAnimationFinished();
            }
        });

        // The background follows the camera over 0.5 seconds only when OptionalZoomLevel is 0.
        if (ViewModel.OptionalZoomLevel == 0)
        {
            _dressupBgViewInstance.OnZoom(ViewModel.ZoomLevel, null, 0.5f);
        }
    }

    /// <summary>
    /// Any pan disables the contest snapshot, then pans the camera and, with no fixed contest zoom,
    /// the background.
    /// </summary>
    protected void OnPanChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        ViewModel.CanContestSnapshot = false;
        GameController.Instance.OrthographicCameraSetup.SetPan(ViewModel.ZoomLevel, ViewModel.PanLevel, delegate
        {
            if (ViewModel != null)
            {
                ViewModel.OnZoomPanAnimationFinished();
            }
        }); 

        if (ViewModel.OptionalZoomLevel == 0)
        {
            _dressupBgViewInstance.OnPan(ViewModel.ZoomLevel, ViewModel.PanLevel, null, 0.5f);
        }
    }

    /// <summary>
    /// A filter of type DRESS_UP is ignored; any other type is passed to the view model's Filter.
    /// </summary>
    protected void OnDressupFiliterParmChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        if (ViewModel.UserDataService.DressupFilterParm.FilterType == FilterParm.FilterTypeEnum.DRESS_UP)
        {
            // By default, nothing changed
            return;
        }
        ViewModel.Filter(ViewModel.UserDataService.DressupFilterParm);
    }

    /// <summary>
    /// The snapshot button is white only when a snapshot is allowed and the contest requirements
    /// allow submitting; otherwise normal and hover colours both take the disabled colour.
    /// </summary>
    protected void OnCanContestSnapshotChanged(object sender = null, PropertyChangedEventArgs args = null)
    {
        if (ViewModel.CanContestSnapshot)
        {
            if (GameController.Instance.ContestRequirementService.CanSubmit())
            {
                BtnContestSnapShot.defaultColor = BtnContestSnapShot.hover = Color.white;
            }
            else
            {
                BtnContestSnapShot.defaultColor = BtnContestSnapShot.hover = BtnContestSnapShot.disabledColor;
            }
        }
        else
        {
            BtnContestSnapShot.defaultColor = BtnContestSnapShot.hover = BtnContestSnapShot.disabledColor;
        }
    }

	// zoom function
	public void OnZoomButtonPressed()
	{
		// Passes the zoom-button press straight to the view model.
		ViewModel.OnZoom();
	}

	// rotate functions.
    public void OnPressDown()
    {
        // A new press stops any rotation tween still running so the next drag starts from the
        // current angle.
        if (ViewModel != null)
        {
            if (ViewModel.rotateTween != null)
            {
                ViewModel.rotateTween.Kill();
            }
        }
    }
    /// <summary>
    /// Vertical drags are passed to the view model with no contest check.
    /// </summary>
    public void OnDragDown(float deltaY)
    {
        if (ViewModel != null)
        {
            ViewModel.OnDragDown();
        }
    }
    public void OnDragUp(float deltaY)
    {
        if (ViewModel != null)
        {
            ViewModel.OnDragUp();
        }
    }
    /// <summary>
    /// Live drag rotation runs outside contests, or in a contest whose OptionalRotateAngle is 0;
    /// the drag detector's collider width is passed along with the drag delta.
    /// </summary>
    public void OnDraging(Vector2 delta)
    {
        if (ViewModel != null)
        {            
            if (ViewModel.IsContest == false)
            {
                ViewModel.PlaySwipeRotation(delta.x, DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
            }
            else
            {
                if (ViewModel._contest.OptionalRotateAngle == 0)
                {
                    ViewModel.PlaySwipeRotation(delta.x, DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
                }
            }
        }
    }
    /// <summary>
    /// Uses the detector's total drag rather than the deltaX argument, negated, so left and right
    /// drags share one formula.
    /// </summary>
    public void OnDragLeftWithDeltaX(float deltaX)
    {
        if (ViewModel != null)
        {
            // need to prevent dragging for contest usage
            if (ViewModel.IsContest == false)
            {
                ViewModel.PlaySwipeLerpRotation(-DragDetector.getTotalDragX(), DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
            }
            else
            {
                // if contest have optiansRotate == 0, which mean it is single user, should be do the prevent
                if (ViewModel._contest.OptionalRotateAngle == 0)
                {
                    ViewModel.PlaySwipeLerpRotation(-DragDetector.getTotalDragX(), DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
                }
            }
        }
    }
    /// <summary>
    /// Same rule and same call as the left drag: the sign of the negated total drag sets the
    /// direction.
    /// </summary>
    public void OnDragRightWithDeltaX(float deltaX)
    {
        if (ViewModel != null)
        {
            if (ViewModel.IsContest == false)
            {
                ViewModel.PlaySwipeLerpRotation(-DragDetector.getTotalDragX(), DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
            }
            else
            {
                if (ViewModel._contest.OptionalRotateAngle == 0)
                {
                    ViewModel.PlaySwipeLerpRotation(-DragDetector.getTotalDragX(), DragDetector.gameObject.GetComponent<BoxCollider>().size.x);
                }
            }
        }
    }

    /// <summary>
    /// Places the countdown panel beside the selected daily-special element, on the arrow side that
    /// fits.
    /// </summary>
    private void OnCountdownTimePanelPositionChanged(object sender = null, PropertyChangedEventArgs e = null)
    {
        if (ViewModel.ShowCountdownPanel)
        {
            // if daily special bg on right direction
            if (ViewModel.DressupElementLocalPosition.x >= Grid.cellWidth * 2)
            {
                // An element at least two grid cells from the left (x 450 with cellWidth 200) gets
                // the right arrow and a panel anchored to extend left of it; nearer elements get
                // the left arrow and a panel extending right.
                RightArrow.enabled = true;
                LeftArrow.enabled = false;
                RightArrow.gameObject.transform.position = ViewModel.ForRightArrowGlobalPosition;
                CountdownTimePanel.SetAnchor(RightArrow.gameObject.transform);
                CountdownTimePanel.leftAnchor.relative = 0;
                CountdownTimePanel.leftAnchor.absolute = -224;
                CountdownTimePanel.rightAnchor.relative = 0;
                CountdownTimePanel.rightAnchor.absolute = 10;
                CountdownTimePanel.bottomAnchor.absolute = -110;
                CountdownTimePanel.topAnchor.absolute = 100;
                CountdownTimePanel.UpdateAnchors();
            }
            else
            {
                RightArrow.enabled = false;
                LeftArrow.enabled = true;
                LeftArrow.gameObject.transform.position = ViewModel.ForLeftArrowGlobalPosition;
                CountdownTimePanel.SetAnchor(LeftArrow.gameObject.transform);
                CountdownTimePanel.leftAnchor.relative = 1;
                CountdownTimePanel.leftAnchor.absolute = -10;
                CountdownTimePanel.rightAnchor.relative = 1;
                CountdownTimePanel.rightAnchor.absolute = 224;
                CountdownTimePanel.bottomAnchor.absolute = -110;
                CountdownTimePanel.topAnchor.absolute = 100;
                CountdownTimePanel.UpdateAnchors();
            }
        }
    }

    /// <summary>
    /// Passes the view model's minimum swipe distance to the drag detector.
    /// </summary>
    private void OnDeltaChanged(object sender, PropertyChangedEventArgs e)
    {
        DragDetector.setDeltaXToSwipe(ViewModel.MinSwipeValue);
    }
}
