/*
 * Drives the decorating screen's Unity UI from a DecorateViewModel. On load it builds one
 * MvvmCross binding set that wires buttons to commands, child views to sub-view-models and widget
 * visibility to flags, then applies it. Property subscriptions, kept alive through AddDisposable,
 * pass later view-model changes to handlers. These swap the normal and snapshot panels, move the
 * remove-all button, refilter the build list, restore the saved sort toggle, reset the category
 * scroll and show or hide the furniture groups. Drags on the sort panel close the sort/filter
 * group, and ViewDidAppear sizes the snapshot frame.
 */
using System.Linq.Expressions;
using System.ComponentModel;

using UnityEngine;

using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;

using EvdaFen.Threading;

[MvxUnityView("Views/UI/NewDecorateView")]
public class DecorateView : BaseNetworkViewController<DecorateViewModel>
{
	public UIButton[] CloseButtons;
	public AssetGroups FurnitureGroups;
	public GameObject DecorateViewTooltip;
	public BuildView BuildView;
	public FurnitureCapacityView FurnitureCapacityView;
	public GameObject NormalPanel;
	public GameObject SnapshotBoutiquePanel;
	public UIButton BtnSnapshotBack;
	public UIButton BtnSnap;
	public UIWidget SnapshotArea;
	public UIButton BtnRemoveAll;

	public UIButton SortButton;
	public UIButton SortFilterCloseButton;
	public UIDragDetector SortPanelDragDetector;
	public UIButton FilterButton;
	public UISprite FilteredDot;
	public UISprite SortButtonRedDot;
	public GameObject SortGroup;
	public UIToggle SortByRecentButton;
	public UIToggle SortByAreaButton;
	public UIToggle SortByCostButton;
	public UIToggle SortByLevelButton;

	public UIGrid CategoryPanelGrid;
	public UIScrollView CategoryPanelUIScrollView;

	public override bool CanRegisterClubPanel
	{
		get { return false; }
	}

	protected override void ViewDidLoad()
	{	
		base.ViewDidLoad();
		// Every binding, including the two list sources bound in the helpers, goes into this one
		// set and takes effect only when Apply runs below, so any new Bind must be added before
		// that call.
		var presentation = this.CreateBindingSet<DecorateView, DecorateViewModel>();
		_bindCategoryList(presentation);
		_bindBrandList(presentation);

		foreach (var closeButton in CloseButtons) {
		}
		presentation.Bind(FurnitureGroups.ExpandButton).To(vm => vm.HideFurnitureCommand);
		// Binding DataContext hands each child view its own sub-view-model, so those views bind
		// against it rather than against this screen's model.
		presentation.Bind(BuildView).For(s => s.DataContext).To(vm => vm.BuildViewModel);
		presentation.Bind(FurnitureCapacityView).For(s => s.DataContext).To(vm => vm.FurnitureCapacityViewModel);

		//snapshot mode
		presentation.Bind(BtnSnapshotBack).To(vm => vm.SnapshotBackCommand);
		presentation.Bind(BtnSnap).To(vm => vm.SnapshotSnapCommand);
		presentation.Bind(BtnRemoveAll).To(vm => vm.RemoveAllCommand);
		presentation.Bind(BtnRemoveAll.gameObject).For("active").To(vm => vm.RemoveAllBtnEnabled);

		presentation.Bind(SortButton).To(vm=>vm.ExpandSortFilterCommand);
		presentation.Bind(FilterButton).To(vm => vm.OpenFilterCommand);
		presentation.Bind(FilteredDot.gameObject).For("active").To(vm => vm.FilterEnabled);
		// Both the filter dot and the sort button's red dot follow FilterEnabled, so either one
		// shows whenever a filter is active.
		presentation.Bind(SortButtonRedDot.gameObject).For("active").To(vm => vm.FilterEnabled);
		presentation.Bind(SortFilterCloseButton).To(vm=>vm.CloseSortFilterCommand);
		presentation.Bind(SortGroup.gameObject).For("active").To(vm => vm.IsShowSortFilter);

		presentation.Apply();


		// These subscriptions are made after Apply, and AddDisposable ties their lifetime to this
		// view so they are released with it.
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.IsSnapShot, (s, e) => IsSnapShotChanged()));
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.CanRemoveButtonMoveDown, (s, e) => CanRemoveButtonMoveDownChanged()));
		AddDisposable(ViewModel.UserDataService.WeakSubscribe(() => ViewModel.UserDataService.DecoFilterParm, OnDecoFiliterParmChanged));
		AddDisposable(ViewModel.BuildViewModel.WeakSubscribe(() => ViewModel.BuildViewModel.IsInitAssetSortOrderSet, OnInitAssetSortOrderSet));
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.FurnitureTypes, _resetScroll));

		// Called once directly so the sort toggles show the stored order even if the flag changed
		// before this subscription existed; the two calls after it do the same for their handlers.
		OnInitAssetSortOrderSet();

		_addWeakSubscriptions();
		IsSnapShotChanged();
		CanRemoveButtonMoveDownChanged();

		SortPanelDragDetector.OnDragDown += OnDrag;
		SortPanelDragDetector.OnDragUp += OnDrag;
		SortPanelDragDetector.OnDragLeft += OnDrag;
		SortPanelDragDetector.OnDragRight += OnDrag;
		SortPanelDragDetector.OnPressDown += OnPressDown;
		SortPanelDragDetector.OnDraging += OnDraging;

		// The selected toggle's GameObject name picks the furniture type index: ToggleFurniture is
		// 0, ToggleWallFloor is 1, ToggleDisplays is 2, and any other name is ignored. Each branch
		// then refreshes the locked groups and resets the UI state, in that order.
		FurnitureGroups.OnPanelSelected += (go) =>
		{
			if (go.name == "ToggleFurniture") {
				ViewModel.InitFurnitureType(0);
				ViewModel.UpdateLockedGroupStates();
				ViewModel.ResetUIState();
			} else if (go.name == "ToggleWallFloor") {
				ViewModel.InitFurnitureType(1);
				ViewModel.UpdateLockedGroupStates();
				ViewModel.ResetUIState();
			} else if (go.name == "ToggleDisplays") {
				ViewModel.InitFurnitureType(2);
				ViewModel.UpdateLockedGroupStates();
				ViewModel.ResetUIState();
			}
		};
	}

	/// <summary>
	/// The default arguments let this serve both as a PropertyChanged handler and as a direct call.
	/// The work is queued to the main thread because Unity objects must be touched there. The
	/// scroll is reset before and after Reposition so its bounds match the new grid layout.
	/// </summary>
	void _resetScroll(object sender = null, PropertyChangedEventArgs args = null)
	{
		UIThreadDispatcher.Instance.EnqueueOnMainThread(() => {
			CategoryPanelUIScrollView.ResetPosition();
			CategoryPanelGrid.Reposition();
			CategoryPanelUIScrollView.ResetPosition();
		});
	}

	void CanRemoveButtonMoveDownChanged()
	{
		if (ViewModel.CanRemoveButtonMoveDown) {
			// Vector3.down.y is -1, so this sets the button 70 units below its local origin; the
			// other branch puts it back at the origin.
			BtnRemoveAll.transform.localPosition = new UnityEngine.Vector3(0,UnityEngine.Vector3.down.y * 70,0);
		} else {
			BtnRemoveAll.transform.localPosition = UnityEngine.Vector3.zero;
		}
	}

	/// <summary>
	/// Any of the four drag directions closes the sort/filter group, and the delta is not used.
	/// </summary>
	public void OnDrag(float delta)
	{
		if (ViewModel != null) {
			ViewModel.CloseSortFilter();
		}
	}

	public void OnPressDown()
	{
		
	}

	public void OnDraging(Vector2 vector2)
	{

	}

	public override void ViewDidAppear(bool animated)
	{
		base.ViewDidAppear(animated);
		SetSnapArea();
	}

	protected void OnDecoFiliterParmChanged(object sender = null, PropertyChangedEventArgs args = null) {
		// Reapplies the current filter settings from the user data service to the build list each
		// time they change.
		ViewModel.BuildViewModel.Filter(ViewModel.UserDataService.DecoFilterParm);
	}

	/// <summary>
	/// Maps the stored DecoViewSortOrder onto one of the four toggles and sets that button's
	/// SortButton direction. NameAscending and TimeDescending both select the area toggle, with
	/// opposite directions. RecentDescending only sets the toggle, and an order with no match
	/// leaves every toggle untouched.
	/// </summary>
	protected void OnInitAssetSortOrderSet(object sender = null, PropertyChangedEventArgs args = null) {
		
		Debug.Log("OnInitAssetSortOrderSet");
		if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.RecentDescending) {
			SortByRecentButton.Set(true ,true);
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.NameAscending) {
			SortByAreaButton.Set(true, true);
			SortByAreaButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.TimeDescending) {
			SortByAreaButton.Set(true, true);
			SortByAreaButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.CostAscending) {
			SortByCostButton.Set(true, true);
			SortByCostButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.CostDescending) {
			SortByCostButton.Set(true, true);
			SortByCostButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.LevelAscending) {
			SortByLevelButton.Set(true, true);
			SortByLevelButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Ascending;
		} else if (ViewModel.UserDataService.SortingParm.DecoViewSortOrder == AssetSortOrder.LevelDescending) {
			SortByLevelButton.Set(true, true);
			SortByLevelButton.gameObject.GetComponent<SortButton>().SortOrder = SortOrder.Descending;
		}
	}

	/// <summary>
	/// Converts the snapshot rect into UIRoot units with scale = activeHeight / Screen.height.
	/// Example: activeHeight 720, Screen.height 1440, rect 200x100 at xMin 40 and yMin 60 give
	/// scale 0.5, w 100, h 50, x 20, y = 1440 - 30 - 50 = 1360, and local y = 1440 - (50 + 1360) =
	/// 30.
	/// </summary>
	void SetSnapArea()
	{
		var shotArea = ViewModel.BoutiqueSnapshotRect;

		UIRoot root = NGUITools.FindInParents<UIRoot>(gameObject);
		float scale = (float)root.activeHeight / UnityEngine.Screen.height;
		float w = shotArea.width;
		float h = shotArea.height;
		w *= scale;
		h *= scale;

		float x = shotArea.xMin * scale;
		float y = UnityEngine.Screen.height - shotArea.yMin*scale - h;
		SnapshotArea.SetRect((float)x, (float)y, (float)w, (float)h);
		SnapshotArea.transform.localPosition = new Vector3(0, UnityEngine.Screen.height - (h + y), 0);
	}

	void IsSnapShotChanged()
	{
		// Exactly one of the two panels is active at a time. The status bar is hidden in snapshot
		// mode, and AskForAdvice is turned off in both modes.
		NormalPanel.SetActive(!ViewModel.IsSnapShot);
		SnapshotBoutiquePanel.SetActive(ViewModel.IsSnapShot);

		GameController.Instance.StatusBarViewModel.SetStatus(ViewModel.IsSnapShot ? StatusBarViewModel.StatusBarType.None : StatusBarViewModel.StatusBarType.Normal);

		GameController.Instance.MainMenuViewModel.AskForAdvice.Enabled = false;
	}
		
	void _bindCategoryList(MvxFluentBindingDescriptionSet<DecorateView, DecorateViewModel> bindingSet)
	{
		// The source is assigned to the collection view before its items are bound, so the binding
		// fills a view that already has a source.
		var gridSource = new Cirrious.MvvmCross.Binding.Unity.Views.MvxCollectionViewSource(FurnitureGroups.CategoryCollectionView);
		FurnitureGroups.CategoryCollectionView.Source = gridSource;
		bindingSet.Bind(gridSource).To(vm => vm.FurnitureTypes);
	}

	void _bindBrandList(MvxFluentBindingDescriptionSet<DecorateView, DecorateViewModel> bindingSet)
	{
		int brandGrid = 90, brandMargin = 10;
		// The brand grid's source is built with the values named brandGrid (90) and brandMargin
		// (10).
		var gridSource = new DynamicWidthCollectionViewSource(FurnitureGroups.BrandCollectionView, brandGrid, brandMargin);
		FurnitureGroups.BrandCollectionView.Source = gridSource;
		bindingSet.Bind(gridSource).To(vm => vm.Manufacturers);
	}

	void _addWeakSubscriptions()
	{
		// Unlike the other handlers, _changeUIState is not called right after subscribing, so it
		// first runs on a State change.
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.State, _changeUIState));
	}

	protected override void Dispose(bool disposing)
	{
		// Removes the same six handlers that ViewDidLoad added, and does so only while a ViewModel
		// is set.
		if (ViewModel != null) {
			SortPanelDragDetector.OnDragDown -= OnDrag;
			SortPanelDragDetector.OnDragUp -= OnDrag;
			SortPanelDragDetector.OnDragLeft -= OnDrag;
			SortPanelDragDetector.OnDragRight -= OnDrag;
			SortPanelDragDetector.OnPressDown -= OnPressDown;
			SortPanelDragDetector.OnDraging -= OnDraging;
		}
		base.Dispose(disposing);
	}

	void _changeUIState(object sender = null, PropertyChangedEventArgs e = null)
	{
		// In the FurnitureGroups state the groups are shown and both grids are laid out again. The
		// Furniture state hides them, and any other state leaves them as they are.
		switch (ViewModel.State) {
		case DecorateViewModel.UIState.FurnitureGroups:
			FurnitureGroups.Show(true);
			FurnitureGroups.CategoryCollectionView.Grid.Reposition();
			FurnitureGroups.BrandCollectionView.Grid.Reposition();
			break;
		case DecorateViewModel.UIState.Furniture:
			FurnitureGroups.Hide(true);
			break;
		default:
			break;
		} 

	}
}
