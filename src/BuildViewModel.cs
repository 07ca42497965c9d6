/*
 * Drives the decorate-mode catalogue. It loads furniture, wallpapers, floor tiles or a shop
 * expansion into _decorationElements, filters and sorts that list, and shows it through a small
 * pool of DecorateElementViewModel items that are rebound to different entries. OnShow picks a
 * loader; each loader records the loaded set with SetDefaultDecorationElements and then runs
 * Filter, which rebuilds the list from that record, resizes the pool with SetAssetList and
 * reapplies the current sort. Taps on pooled items go through _onDecorationObjectSelected, which
 * either offers a paid unlock or runs the element's SelectAction to start wallpaper, floor tile or
 * furniture placement. Selection lives in SelectedElement and
 * GameController.Instance.CanClickToClose, OnHide undoes the active mode, and Init must run first
 * because it creates the pool and the subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using EvdaFen.Simulation;
using SellaZo.Services;
using UnityEngine;

/// <summary>
/// Two collections must stay in step: _decorationElements, the whole filtered and sorted catalogue,
/// and Elements, the pool that shows part of it. The sort methods copy _decorationElements[i] into
/// Elements[i] for every pool index, so they rely on the pool being no longer than the catalogue.
/// Filter calls SetAssetList before SortFurniture, which keeps that true.
/// </summary>
public class BuildViewModel : BaseViewModel
{
    /// <summary>
    /// Size of the view model pool. SetAssetList creates min(UIItemsCount, catalogue size) items,
    /// so with the default 12 a catalogue of 40 elements uses 12 pooled items and one of 5 uses 5.
    /// </summary>
    public int UIItemsCount = 12;

    /// <summary>
    /// DecorateViewModel is stored only so _selectElement can close its sort and filter panel; it
    /// may be null, which _selectElement checks.
    /// </summary>
    public BuildViewModel(UserDataService userDataService, DecorateViewModel decorateViewModel)
    {
        UserDataService = userDataService;
        DecorateViewModel = decorateViewModel;
    }

    private bool _active;
    /// <summary>
    /// True while a build list is showing. OnShow sets it for every build type except BuildExpand,
    /// and OnHide clears it.
    /// </summary>
    public bool Active
    {
        get
        {
            return _active;
        }
        set
        {
            _active = value;
            RaisePropertyChanged(() => Active);
        }
    }

    /// <summary>
    /// Raised at the end of Filter with true when any colour, feature, category or brand selection,
    /// or any of the three show flags being off, narrows the list; the name filter does not count
    /// toward it.
    /// </summary>
    public event Action<bool> OnAssetsFiltered;


    private DecorateViewModel DecorateViewModel { get; set; }

    public enum UIState
    {
        FurnitureGroups,
        Furniture,
    };

    /// <summary>
    /// The setter raises PropertyChanged even when the value is unchanged, so assigning the same
    /// state still notifies bindings.
    /// </summary>
    public BuildViewModel.UIState State
    {
        get
        {
            return _state;
        }

        set
        {
            if (_state != value)
            {
                _state = value;
            }
            RaisePropertyChanged(() => State);
        }
    }


    private UIState _state;

    /// <summary>
    /// Set by _loadFurnitureByType to the requested type id and reset to -1 by Init.
    /// </summary>
    public int SelectedFurnitureTypeIndex
    {
        get
        {
            return _selectedFurnitureType;
        }

        set
        {
            _selectedFurnitureType = value;
            RaisePropertyChanged(() => SelectedFurnitureTypeIndex);
        }
    }


    private int _selectedFurnitureType;

    /// <summary>
    /// Set to true after OnShow and Filter rebuild the list; the setter raises PropertyChanged on
    /// every assignment, including repeated true values, so bindings see each one.
    /// </summary>
    public bool TriggerRefresh
    {
        get
        {
            return _triggerRefresh;
        }

        set
        {
            _triggerRefresh = value;
            RaisePropertyChanged(() => TriggerRefresh);
        }
    }


    private bool _triggerRefresh;

    public AssetSortOrder FurnitureSortOrder
    {
        get
        {
            return _furnitureSortOrder;
        }

        set
        {
            _furnitureSortOrder = value;
            RaisePropertyChanged(() => FurnitureSortOrder);
        }
    }


    /// <summary>
    /// Current sort used by SortFurniture; starts as LevelDescending and is reapplied by OnShow and
    /// Filter after every reload.
    /// </summary>
    public AssetSortOrder _furnitureSortOrder = AssetSortOrder.LevelDescending;

    /// <summary>
    /// Returns the live list, not a copy, so holders see it change as loaders, filters and sorts
    /// clear and refill it.
    /// </summary>
    public List<IDecorationElement> DecorationElements
    {
        get
        {
            return _decorationElements;
        }
    }


    private List<IDecorationElement> _decorationElements = new List<IDecorationElement>();

    /// <summary>
    /// Refreshes every pooled view model against the element it is already bound to, without
    /// rebinding.
    /// </summary>
    private void UpdateTheDisplayList()
    {
        for (int i = 0; i < Elements.Count; i++)
        {
            Elements[i].UpdateElement();
        }
    }

    /// <summary>
    /// Clears the selection only when the selected element is still bound to one of the pooled view
    /// models; if it is not, SelectedElement keeps its value. CanClickToClose is restored in either
    /// case.
    /// </summary>
    private void _deselectElement()
    {
        if (null != SelectedElement)
        {
            var element = Elements.Where(x => x.displayObject == SelectedElement).FirstOrDefault();
            if (null != element)
            {
                SelectedElement = null;
                element.UpdateElement();
            }
        }

        GameController.Instance.CanClickToClose = true;
    }

    /// <summary>
    /// Only while the decorate tab is open and only for Remove actions is the selection dropped and
    /// every pooled item refreshed; adds, replaces and resets are ignored.
    /// </summary>
    private void _onUserFurnitureListChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
    {
        if (!GameController.Instance.IsDecorateTabOpen)
        {
            return;
        }

        if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Remove)
        {
            _deselectElement();
            UpdateTheDisplayList();
        }
    }

    /// <summary>
    /// Furniture destroyed or with its build cancelled elsewhere clears the selection; other update
    /// types do nothing.
    /// </summary>
    private void _onFurnitureUpdated(FurnitureUpdatedMessage message)
    {
        switch (message.UpdateType)
        {
            case FurnitureUpdateType.Destroy:
            case FurnitureUpdateType.CancelBuild:
                _deselectElement();
                break;
        }
    }

    /// <summary>
    /// The parameters default to null so the same method serves both as the PropertyChanged handler
    /// for the weak DisplayCost subscriptions in the wallpaper and floor tile loaders and as a
    /// plain call.
    /// </summary>
    private void UpdateDisplayCosts(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null)
    {
        UpdateTheDisplayList();
    }

    /// <summary>
    /// Total number of catalogue entries exposed for the scroll list; ReInitAllItems sets it to
    /// _decorationElements.Count.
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

    /// <summary>
    /// Scroll position as a catalogue index; ReInitAllItems sets it to its startIndex and OnShow to
    /// the index of TargetDecorateElementId.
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

    /// <summary>
    /// Rebinds one pooled item to a catalogue entry: wrapIndex picks the view model in Elements and
    /// realIndex the element in _decorationElements. For example, OnInitItem(1, 25) makes the
    /// second pooled item show the 26th element. realIndex must be below the catalogue count and
    /// wrapIndex below the pool size.
    /// </summary>
    public void OnInitItem(int wrapIndex, int realIndex)
    {
        if (Elements != null)
        {
            var viewModel = Elements[wrapIndex];
            viewModel.displayObject = _decorationElements[realIndex];
            viewModel.UpdateElement();
        }
    }

    /// <summary>
    /// After sorting furnitures or filtering furnitures, need to re-init all the items shown
    /// by re-calculating the content length and the start index
    /// </summary>
    public void ReInitAllItems(int startIndex = 0)
    {
        // Binds pooled item i to catalogue entry i, so the pool shows the head of the list
        // whatever startIndex is; ContentLength and SetContentIndex are published only after this
        // rebinding.
        for (int i = 0; i < Elements.Count; i++)
        {
            OnInitItem(i, i);
        }
        ContentLength = _decorationElements.Count;
        SetContentIndex = startIndex;
    }

    /// <summary>
    /// Must be called once before anything else: it creates the pool that
    /// CreateDecorationElementViewModels, the sort methods and OnInitItem read, subscribes to
    /// furniture list changes and furniture update messages, and leaves the view hidden.
    /// </summary>
    public void Init()
    {
        Elements = new ObservableCollection<DecorateElementViewModel>();
        CreateDecorationElementViewModels(UIItemsCount);
        SelectedFurnitureTypeIndex = -1;
        // The weak subscription is held through AddDisposable, while the messenger token is kept
        // in a field and released in Dispose.
        AddDisposable(GameController.Instance.FurnitureService.FurnitureList.WeakSubscribe(_onUserFurnitureListChanged));

        _furnitureUpdatedToken = Subscribe<FurnitureUpdatedMessage>(_onFurnitureUpdated);

        IsInitAssetSortOrderSet = true;
        // OnHide runs with _buildType at its default value, so it performs that mode's cancel step
        // and clears Active and the selection before any list has been shown.
        OnHide();
    }

    public ObservableCollection<DecorateElementViewModel> Elements
    {
        get
        {
            return _Elements;
        }
        set
        {
            _Elements = value;
            RaisePropertyChanged(() => Elements);
        }
    }

    /// <summary>
    /// Created on first access and reused; it only calls OnBack.
    /// </summary>
    public ICommand BackCommand
    {
        get
        {
            return _backCommand ?? (_backCommand = new MvxCommand(() =>
            {
                OnBack();
            }));
        }
    }

    /// <summary>
    /// Empty here; it is virtual, and SortFurniture calls it before every sort.
    /// </summary>
    public virtual void OnBack()
    {

    }

    /// <summary>
    /// Stores the order, reorders _decorationElements in place with the matching method, then
    /// ReInitAllItems rebinds the pool to the head of the list and resets the scroll index to 0. An
    /// order value with no case leaves the list as it is but still resets the pool and the scroll
    /// position.
    /// </summary>
    public void SortFurniture(AssetSortOrder assetSortingOrder)
    {
        OnBack();

        FurnitureSortOrder = assetSortingOrder;

        switch (FurnitureSortOrder)
        {
            case AssetSortOrder.LevelAscending:
                SortByLevelAscending();
                break;
            case AssetSortOrder.LevelDescending:
                SortByLevelDescending();
                break;
            case AssetSortOrder.NewAscending:
                SortByNewAccending();
                break;
            case AssetSortOrder.NewDescending:
                SortByNewDecending();
                break;
            case AssetSortOrder.CostAscending:
                SortByPriceAccending();
                break;
            case AssetSortOrder.CostDescending:
                SortByPriceDecending();
                break;
            case AssetSortOrder.AreaAscending:
                SortByAreaAscending();
                break;
            case AssetSortOrder.AreaDescending:
                SortByAreaDescending();
                break;
            case AssetSortOrder.RecentDescending:
                SortByRecentDescending();
                break;
        }

        ReInitAllItems();
    }

    private ICommand _backCommand;

    /// <summary>
    /// Init sets this to true; within this class nothing else reads or changes it.
    /// </summary>
    public bool IsInitAssetSortOrderSet
    {
        get
        {
            return _isInitAssetSortOrderSet;
        }
        set
        {
            _isInitAssetSortOrderSet = value;
            RaisePropertyChanged(() => IsInitAssetSortOrderSet);
        }
    }

    private bool _isInitAssetSortOrderSet = false;

    /// <summary>
    /// Splits into owned elements first, newest OrderDecorateLastUpdateGameTime first with higher
    /// Id breaking ties, then locked elements. Because &amp;&amp; binds tighter than ||, an element
    /// counts as owned when it is at or below the user's level with Cost &gt;= 0, or when it has
    /// any update time after DateTime.MinValue, whatever its level.
    /// </summary>
    private void SortByRecentDescending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel && x.Cost >= 0 || x.OrderDecorateLastUpdateGameTime > DateTime.MinValue).ToArray();
        // Locked means above the user's level and never updated.
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel && x.OrderDecorateLastUpdateGameTime == DateTime.MinValue).ToArray();

        elementsOwnedArr = elementsOwnedArr
            .OrderByDescending(x => x.OrderDecorateLastUpdateGameTime)
            .ThenByDescending(y => y.Id)
            .ToArray();
        
        // The key is 1 for non-quest elements and 0 for quest elements, sorted descending, so
        // non-quest locked elements come before quest ones, each group by ascending UnlockLevel.
        // For example levels 8 (quest), 5 and 9 order as 5, 9, 8.
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenBy(x => x.UnlockLevel)
            .ToArray();

        // The list is refilled in place rather than replaced, so DecorationElements and any other
        // holder of the reference see the new order.
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        // Rebinds pool item i to catalogue entry i, which assumes the pool is no longer than the
        // catalogue; SortFurniture then calls ReInitAllItems, which repeats the same binding.
        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Same owned and locked split as SortByRecentDescending; owned elements go smallest
    /// OccupiedSize first, lower Id first on ties.
    /// </summary>
    private void SortByAreaAscending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel && x.Cost >= 0 || x.OrderDecorateLastUpdateGameTime > DateTime.MinValue).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel && x.OrderDecorateLastUpdateGameTime== DateTime.MinValue).ToArray();

        elementsOwnedArr = elementsOwnedArr
            .OrderBy(x => x.OccupiedSize)
            .ThenBy(y => y.Id)
            .ToArray();
        
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenBy(x => x.UnlockLevel)
            .ToArray();
        
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }
        
    /// <summary>
    /// Owned elements by largest OccupiedSize first, higher Id first on ties; the locked block is
    /// ordered as in the other sorts, non-quest before quest, then by UnlockLevel.
    /// </summary>
    private void SortByAreaDescending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel && x.Cost >= 0 || x.OrderDecorateLastUpdateGameTime > DateTime.MinValue).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel && x.OrderDecorateLastUpdateGameTime == DateTime.MinValue).ToArray();

        elementsOwnedArr = elementsOwnedArr
            .OrderByDescending(x => x.OccupiedSize)
            .ThenByDescending(y => y.Id)
            .ToArray();
		
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenBy(x => x.UnlockLevel)
            .ToArray();

        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// The level sorts use a simpler split than the other sorts: owned is only UnlockLevel at or
    /// below the user's level, with cost and update time not consulted, so every element lands in
    /// exactly one block.
    /// </summary>
    private void SortByLevelAscending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel).ToArray();

        // Within a level, non-quest elements come first (key 1 sorted descending), then elements
        // with an update time, then ascending Id. For example two level-3 items, a quest item with
        // Id 4 and a plain item with Id 9, order as 9 then 4.
        elementsOwnedArr = elementsOwnedArr
            .OrderBy(x => x.UnlockLevel)
            .ThenByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenByDescending(x => (x.OrderDecorateLastUpdateGameTime > DateTime.MinValue) ? 1 : 0)
            .ThenBy(y => y.Id)
            .ToArray();
        
        // Locked elements go by ascending level here and also in SortByLevelDescending, so the
        // nearest unlocks follow the owned block.
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockLevel)
            .ThenByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenBy(x => x.Id)
            .ToArray();

        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    private void SortByLevelDescending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel).ToArray();
        
        // Only the owned block is reversed by level; its tie-breaking keys are the same as in
        // SortByLevelAscending.
        elementsOwnedArr = elementsOwnedArr
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenByDescending(x => (x.OrderDecorateLastUpdateGameTime > DateTime.MinValue) ? 1 : 0)
            .ThenBy(y => y.Id)
            .ToArray();
        
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockLevel)
            .ThenByDescending(x => (x.UnlockQuestId > 0) ? 0 : 1)
            .ThenBy(x => x.Id)
            .ToArray();

        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Owned elements by ascending DisplayOrder, then Id. The locked block is sorted by UnlockLevel
    /// only, and OrderBy is stable, so equal levels keep their previous relative order.
    /// </summary>
    private void SortByNewAccending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel && x.Cost >= 0 || x.OrderDecorateLastUpdateGameTime > DateTime.MinValue).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel && x.OrderDecorateLastUpdateGameTime == DateTime.MinValue).ToArray();

        elementsOwnedArr = elementsOwnedArr
            .OrderBy(x => x.DisplayOrder)
            .ThenBy(y => y.Id)
            .ToArray();
        
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockLevel)
            .ToArray();
        
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Owned block reversed relative to SortByNewAccending: highest DisplayOrder first, higher Id
    /// on ties; the locked block is unchanged.
    /// </summary>
    private void SortByNewDecending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr = arr.Where(x => x.UnlockLevel <= UserDataService.UserData.UserLevel && x.Cost >= 0 || x.OrderDecorateLastUpdateGameTime > DateTime.MinValue).ToArray();
        var elementsNotOwnedArr = arr.Where(x => x.UnlockLevel > UserDataService.UserData.UserLevel && x.OrderDecorateLastUpdateGameTime == DateTime.MinValue).ToArray();

        elementsOwnedArr = elementsOwnedArr
            .OrderByDescending(x => x.DisplayOrder)
            .ThenByDescending(y => y.Id)
            .ToArray();
        
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockLevel)
            .ToArray();
        
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// The price sorts decide ownership differently. The conditional operator has lower precedence
    /// than ||, so the test reads: quest elements are owned only if HasUserUnlockItem returns true;
    /// other elements are owned when UnlockLevel is at or below GetFashionHideLevel(). The second
    /// Where is the exact negation, so every element lands in one block.
    /// </summary>
    private void SortByPriceAccending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr =
            arr.Where(x =>
                (
                    (
                        x.UnlockQuestId > 0 ?
                        UserDataService.HasUserUnlockItem(x) == true
                        :
                        false
                        ||
                        x.UnlockLevel <= GameController.Instance.UserDataService.GetFashionHideLevel()
                    )
                )
            ).ToArray();
        
        var elementsNotOwnedArr =
            arr.Where(x =>
                !(
                    (
                        x.UnlockQuestId > 0 ?
                        UserDataService.HasUserUnlockItem(x) == true
                        :
                        false
                        ||
                        x.UnlockLevel <= GameController.Instance.UserDataService.GetFashionHideLevel()
                    )
                )
            ).ToArray();

        // Owned order: in-stock elements first, then non-quest, then those at or below the hide
        // level, then lowest Cost, then Id. For example, with non-quest items below the hide level
        // costing 50 (out of stock), 200 and 100 (both in stock), the order is 100, 200, 50.
        elementsOwnedArr = elementsOwnedArr
            .OrderBy(x => (x.StockAvailable > 0) ? 0 : 1) 
            .ThenBy(x => x.UnlockQuestId > 0 ? 1 : 0) 
            .ThenBy(x => (x.UnlockLevel > GameController.Instance.UserDataService.GetFashionHideLevel()) ? 1 : 0)
            .ThenBy(x => x.Cost)
            .ThenBy(y => y.Id)
            .ToArray();

        // Locked elements: non-quest before quest, then by UnlockLevel.
        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockQuestId > 0 ? 1 : 0) 
            .ThenBy(y => y.UnlockLevel)
            .ToArray();
        
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Uses the same ownership test as SortByPriceAccending.
    /// </summary>
    private void SortByPriceDecending()
    {
        var arr = _decorationElements.ToArray();
        var elementsOwnedArr =
            arr.Where(x =>
                (
                    (
                        x.UnlockQuestId > 0 ?
                        UserDataService.HasUserUnlockItem(x) == true
                        :
                        false
                        ||
                        x.UnlockLevel <= GameController.Instance.UserDataService.GetFashionHideLevel()
                    )
                )
            ).ToArray();
        
        var elementsNotOwnedArr =
            arr.Where(x =>
                !(
                    (
                        x.UnlockQuestId > 0 ?
                        UserDataService.HasUserUnlockItem(x) == true
                        :
                        false
                        ||
                        x.UnlockLevel <= GameController.Instance.UserDataService.GetFashionHideLevel()
                    )
                )
            ).ToArray();

        // Owned order: quest elements not unlocked sort last on the first key, then elements above
        // CurrentLevelConfig.UserLevel before those at or below it, then out-of-stock before
        // in-stock (key 1 sorted descending), then highest Cost, then lower Id.
        elementsOwnedArr = elementsOwnedArr
            .OrderBy(x => x.UnlockQuestId > 0 ? (UserDataService.HasUserUnlockItem(x) == true) ? 0 : 1 : 0) 
            .ThenByDescending(x => (x.UnlockLevel > GameController.Instance.UserDataService.CurrentLevelConfig.UserLevel) ? 1 : 0)
            .ThenByDescending(x => (x.StockAvailable > 0) ? 0 : 1) 
            .ThenByDescending(x => x.Cost)
            .ThenBy(x => x.Id)
            .ToArray();

        elementsNotOwnedArr = elementsNotOwnedArr
            .OrderBy(x => x.UnlockQuestId > 0 ? 1 : 0) 
            .ThenBy(y => y.UnlockLevel)
            .ToArray();
        
        _decorationElements.Clear();
        _decorationElements.AddRange(elementsOwnedArr);
        _decorationElements.AddRange(elementsNotOwnedArr);

        for (int i = 0; i < Elements.Count; i++)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Records the freshly loaded list as the unfiltered baseline and builds the tag, category and
    /// manufacturer choices Filter accepts. Wallpapers and floor tiles contribute their own colour
    /// and feature tag ids; every other element is cast to OmgDisplayFurniture and contributes the
    /// tags of each entry in FurnitureInfo.FurnitureColorList, so every element that is neither
    /// must be an OmgDisplayFurniture. Only ids above 0 are collected, and the first name looked up
    /// for an id is kept.
    /// </summary>
    private void SetDefaultDecorationElements(bool haveFurnitureType, bool haveManufacture)
    {
        //初始化设置过滤标签
        defaultDecorationElements = new List<IDecorationElement>();
        // A separate list, so Filter can later clear and refill _decorationElements while this
        // baseline stays intact.
        defaultDecorationElements.AddRange(_decorationElements);
        Dictionary<int, string> colorTagDict = new Dictionary<int, string>();
        Dictionary<int, string> featureTagDict = new Dictionary<int, string>();
        List<int> furnitureTypeIdList = new List<int>();
        List<int> manufactureIdList = new List<int>();

        foreach (IDecorationElement item in defaultDecorationElements)
        {
            if (item is OmgWallpaper || item is OmgFloorTile)
            {
                if (!colorTagDict.ContainsKey(item.ColorTagId1) && item.ColorTagId1 > 0)
                {
                    colorTagDict.Add(item.ColorTagId1, UserDataService.GetColorTagNamesWithoutSymbol(item.ColorTagId1));
                }
                if (!colorTagDict.ContainsKey(item.ColorTagId2) && item.ColorTagId2 > 0)
                {
                    colorTagDict.Add(item.ColorTagId2, UserDataService.GetColorTagNamesWithoutSymbol(item.ColorTagId2));
                }
                if (!colorTagDict.ContainsKey(item.ColorTagId3) && item.ColorTagId3 > 0)
                {
                    colorTagDict.Add(item.ColorTagId3, UserDataService.GetColorTagNamesWithoutSymbol(item.ColorTagId3));
                }
            }
            else
            {
                var dif = item as OmgDisplayFurniture;
                var tempFurn = dif.FurnitureInfo;
                var fcs = tempFurn.FurnitureColorList;
                foreach (var fc in fcs)
                {
                    if (!colorTagDict.ContainsKey(fc.ColorTagId1) && fc.ColorTagId1 > 0)
                    {
                        colorTagDict.Add(fc.ColorTagId1, UserDataService.GetColorTagNamesWithoutSymbol(fc.ColorTagId1));
                    }
                    if (!colorTagDict.ContainsKey(fc.ColorTagId2) && fc.ColorTagId2 > 0)
                    {
                        colorTagDict.Add(fc.ColorTagId2, UserDataService.GetColorTagNamesWithoutSymbol(fc.ColorTagId2));
                    }
                    if (!colorTagDict.ContainsKey(fc.ColorTagId3) && fc.ColorTagId3 > 0)
                    {
                        colorTagDict.Add(fc.ColorTagId3, UserDataService.GetColorTagNamesWithoutSymbol(fc.ColorTagId3));
                    }
                }

            }
            if (item is OmgWallpaper || item is OmgFloorTile)
            {
                if (!featureTagDict.ContainsKey(item.FeatureTagId1) && item.FeatureTagId1 > 0)

                {
                    featureTagDict.Add(item.FeatureTagId1, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId1));
                }
                if (!featureTagDict.ContainsKey(item.FeatureTagId2) && item.FeatureTagId2 > 0)
                {
                    featureTagDict.Add(item.FeatureTagId2, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId2));
                }
                if (!featureTagDict.ContainsKey(item.FeatureTagId3) && item.FeatureTagId3 > 0)
                {
                    featureTagDict.Add(item.FeatureTagId3, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId3));
                }
                if (!featureTagDict.ContainsKey(item.FeatureTagId4) && item.FeatureTagId4 > 0)
                {
                    featureTagDict.Add(item.FeatureTagId4, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId4));
                }
                if (!featureTagDict.ContainsKey(item.FeatureTagId5) && item.FeatureTagId5 > 0)
                {
                    featureTagDict.Add(item.FeatureTagId5, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId5));
                }
                if (!featureTagDict.ContainsKey(item.FeatureTagId6) && item.FeatureTagId6 > 0)
                {
                    featureTagDict.Add(item.FeatureTagId6, UserDataService.GetFeatureTagNamesWithoutSymbol(item.FeatureTagId6));
                }
            }
            else
            {
                var dif = item as OmgDisplayFurniture;
                var tempFurn = dif.FurnitureInfo;
                var fcs = tempFurn.FurnitureColorList;
                foreach (var fc in fcs)
                {
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId1) && fc.FeatureTagId1 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId1, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId1));
                    }
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId2) && fc.FeatureTagId2 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId2, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId2));
                    }
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId3) && fc.FeatureTagId3 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId3, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId3));
                    }
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId4) && fc.FeatureTagId4 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId4, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId4));
                    }
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId5) && fc.FeatureTagId5 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId5, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId5));
                    }
                    if (!featureTagDict.ContainsKey(fc.FeatureTagId6) && fc.FeatureTagId6 > 0)
                    {
                        featureTagDict.Add(fc.FeatureTagId6, UserDataService.GetFeatureTagNamesWithoutSymbol(fc.FeatureTagId6));
                    }
                }
            }
            // Category ids come only from furniture elements and only when haveFurnitureType is
            // true; each id is added once.
            if (haveFurnitureType)
            {
                if (item is OmgDisplayFurniture)
                {
                    var dif = item as OmgDisplayFurniture;
                    if (!furnitureTypeIdList.Contains(dif.FurnitureInfo.FurnitureTypeId))
                    {
                        furnitureTypeIdList.Add(dif.FurnitureInfo.FurnitureTypeId);
                    }
                }
            }
            // Manufacturer ids are collected from every element type, with no check on their
            // value, each once.
            if (haveManufacture)
            {
                if (!manufactureIdList.Contains(item.ManufacturerId))
                {
                    manufactureIdList.Add(item.ManufacturerId);
                }
            }
        }

        // Colour choices are ordered by tag name. Feature tags 116 and 118 are placed ahead of all
        // others, which follow in name order, and each result is stored as a new dictionary built
        // in that order.
        FilterColorDict = colorTagDict.OrderBy(x => x.Value).ToDictionary(x => x.Key, x => x.Value);
        var temp1 = featureTagDict.Where(x => x.Key == 116 || x.Key == 118);
        var temp2 = featureTagDict.Where(x => !(x.Key == 116 || x.Key == 118)).OrderBy(x => x.Value);
        FilterFeatureDict = temp1.Concat(temp2).ToDictionary(x => x.Key, x => x.Value);
        FilterFurnitureTypeIdList = furnitureTypeIdList;
        FilterManufactureIdList = manufactureIdList;
    }

    /// <summary>
    /// Unfiltered baseline set by SetDefaultDecorationElements. Filter copies from it each time, so
    /// successive filters replace one another rather than narrowing an already filtered list.
    /// </summary>
    public List<IDecorationElement> defaultDecorationElements;

    /// <summary>
    /// Available choices built by SetDefaultDecorationElements; Filter does nothing while any of
    /// these four is still null.
    /// </summary>
    public Dictionary<int, string> FilterColorDict;
    public Dictionary<int, string> FilterFeatureDict;

    public List<int> FilterFurnitureTypeIdList;
    public List<int> FilterManufactureIdList;

    /// <summary>
    /// Rebuilds _decorationElements from defaultDecorationElements using DecoViewFiliterParm, then
    /// resizes the pool, re-sorts with FurnitureSortOrder and signals a refresh. Within each tag
    /// group and each id list, a match on any one selected value keeps the element; across groups
    /// every active group must match. Elements to drop are collected in tempList and removed after
    /// the loops, because removing from filterArr while a foreach runs over it would throw.
    /// </summary>
    public void Filter(FilterParm DecoViewFiliterParm)
    {
        if (FilterColorDict == null || FilterFeatureDict == null || FilterManufactureIdList == null || FilterFurnitureTypeIdList == null)
        {
            return;
        }

        // Dictionary Intersect compares whole key/value pairs, so a selected colour or feature
        // counts only when both its id and its name equal the entry built for the current list.
        // Brand and category selections intersect on the id alone.
        var filterTagDic = DecoViewFiliterParm.colorIdDict.Intersect(FilterColorDict).ToDictionary(x => x.Key, x => x.Value);
        var boutiqueTagDic = DecoViewFiliterParm.featureIdDict.Intersect(FilterFeatureDict).ToDictionary(x => x.Key, x => x.Value);
        var manufactureList = DecoViewFiliterParm.brandIdList.Intersect(FilterManufactureIdList).ToList();
        var furnitureTypeList = DecoViewFiliterParm.categoryIdList.Intersect(FilterFurnitureTypeIdList).ToList();
        bool showOwned = DecoViewFiliterParm.showOwned;
        bool showNotOwn = DecoViewFiliterParm.showNotOwn;
        bool showQuestItem = DecoViewFiliterParm.showQuestItem;

        // Works on a copy so the baseline is never altered.
        var filterArr = new List<IDecorationElement>(defaultDecorationElements);
        var tempList = new List<IDecorationElement>();

        // The owned test depends on the type of the first element, so the list is taken to hold
        // one kind of item. Wallpapers and floor tiles count as owned when unlocked; furniture
        // counts as owned when at least one is on the map or StockAvailable is above 0. With
        // showOwned off, only non-owned elements remain.
        if (!showOwned && filterArr.Count > 0)
        {
            if (filterArr.ElementAt(0) is OmgWallpaper || filterArr.ElementAt(0) is OmgFloorTile)
            {
                filterArr = filterArr.Where(x => UserDataService.HasUserUnlockItem(x) == false).ToList();
            }
            else
            {
                filterArr = filterArr.Where(x => GameController.Instance.FurnitureService.GetFurnitureOnMapCount((x as OmgDisplayFurniture).Id) <= 0
                    && (x as OmgDisplayFurniture).StockAvailable <= 0
                    ).ToList();
            }
        }

        // With showNotOwn off, the same tests are inverted to keep only owned elements; with both
        // flags off, the list ends empty.
        if (!showNotOwn && filterArr.Count > 0)
        {
            if (filterArr.ElementAt(0) is OmgWallpaper || filterArr.ElementAt(0) is OmgFloorTile)
            {
                filterArr = filterArr.Where(x => UserDataService.HasUserUnlockItem(x) == true).ToList();
            }
            else
            {
                filterArr = filterArr.Where(x => GameController.Instance.FurnitureService.GetFurnitureOnMapCount((x as OmgDisplayFurniture).Id) > 0
                    || (x as OmgDisplayFurniture).StockAvailable > 0
                    ).ToList();
            }
        }

        // With showQuestItem off, hidden elements are removed and quest elements stay only when
        // HasUserUnlockItem returns true; since && binds tighter than ||, an element with
        // UnlockQuestId 0 stays whenever it is not hidden.
        if (!showQuestItem)
        {
            filterArr = filterArr.Where(x =>
                (
                    x.UnlockQuestId > 0
                    &&
                    UserDataService.HasUserUnlockItem(x) == true
                    &&
                    x.IsHidden == false
                )
                || x.UnlockQuestId == 0
                &&
                x.IsHidden == false
            ).ToList();
        }

        // Colour filter: an element stays if any of its colour tag ids, or for furniture any tag
        // id of any colour variant, equals any selected colour. For example, with colours 3 and 7
        // selected, a wallpaper whose ColorTagId2 is 7 stays and one with tags 1, 2 and 4 is
        // removed.
        if (filterTagDic.Count > 0)
        {
            foreach (var furniture in filterArr)
            {
                var conitune = false;
                foreach (var filterTag in filterTagDic)
                {
                    if (furniture is OmgWallpaper || furniture is OmgFloorTile)
                    {
                        if (furniture.ColorTagId1 == filterTag.Key || furniture.ColorTagId2 == filterTag.Key || furniture.ColorTagId3 == filterTag.Key)
                        {
                            conitune = true;
                        }
                    }
                    else
                    {
                        var tempOdf = furniture as OmgDisplayFurniture;
                        var tempFurn = tempOdf.FurnitureInfo;
                        var tempFc = tempFurn.FurnitureColorList;
                        foreach (var fc in tempFc)
                        {
                            if (fc.ColorTagId1 == filterTag.Key || fc.ColorTagId2 == filterTag.Key || fc.ColorTagId3 == filterTag.Key)
                            {
                                conitune = true;
                            }
                        }
                    }
                }
                if (conitune == false)
                {
                    tempList.Add(furniture);
                }
            }
            // Removed now so the feature pass only scans survivors; tempList keeps these entries,
            // and removing them again later has no effect because List.Remove returns false for a
            // missing item.
            foreach (var furniture in tempList)
            {
                filterArr.Remove(furniture);
            }

        }

        // Feature filter, with the same any-match rule across the six feature tag ids.
        if (boutiqueTagDic.Count > 0)
        {
            foreach (var furniture in filterArr)
            {
                var conitune = false;
                foreach (var boutiqueTag in boutiqueTagDic)
                {
                    if (furniture is OmgWallpaper || furniture is OmgFloorTile)
                    {
                        if (furniture.FeatureTagId1 == boutiqueTag.Key || furniture.FeatureTagId2 == boutiqueTag.Key || furniture.FeatureTagId3 == boutiqueTag.Key || furniture.FeatureTagId4 == boutiqueTag.Key || furniture.FeatureTagId5 == boutiqueTag.Key || furniture.FeatureTagId6 == boutiqueTag.Key)
                        {
                            conitune = true;
                        }
                    }
                    else
                    {
                        var tempOdf = furniture as OmgDisplayFurniture;
                        var tempFurn = tempOdf.FurnitureInfo;
                        var tempFc = tempFurn.FurnitureColorList;
                        foreach (var fc in tempFc)
                        {
                            if (fc.FeatureTagId1 == boutiqueTag.Key || fc.FeatureTagId2 == boutiqueTag.Key || fc.FeatureTagId3 == boutiqueTag.Key || fc.FeatureTagId4 == boutiqueTag.Key || fc.FeatureTagId5 == boutiqueTag.Key || fc.FeatureTagId6 == boutiqueTag.Key)
                            {
                                conitune = true;
                            }
                        }
                    }
                }
                if (conitune == false)
                {
                    tempList.Add(furniture);
                }
            }
            foreach (var furniture in tempList)
            {
                filterArr.Remove(furniture);
            }
        }

        // The category and brand filters only test OmgDisplayFurniture elements, so wallpapers and
        // floor tiles are never dropped by them; their removals wait for the final pass over
        // tempList.
        if (furnitureTypeList.Count > 0)
        {
            foreach (var element in filterArr)
            {
                if (element is OmgDisplayFurniture)
                {
                    var furniture = element as OmgDisplayFurniture;
                    bool conitune = false;
                    foreach (var category in furnitureTypeList)
                    {
                        if (furniture.FurnitureInfo.FurnitureTypeId == category)
                        {
                            conitune = true;
                        }
                    }
                    if (conitune == false)
                    {
                        tempList.Add(element);
                    }
                }
            }
        }

        if (manufactureList.Count > 0)
        {
            foreach (var element in filterArr)
            {
                if (element is OmgDisplayFurniture)
                {
                    var furniture = element as OmgDisplayFurniture;
                    bool conitune = false;
                    foreach (var manufactureId in manufactureList)
                    {
                        if (furniture.ManufacturerId == manufactureId)
                        {
                            conitune = true;
                        }
                    }
                    if (conitune == false)
                    {
                        tempList.Add(element);
                    }
                }
            }
        }

        // The name filter runs only when IsFilteringName is set and the text is non-empty; it
        // matches on UnlockId or on the element name.
        if (DecoViewFiliterParm.IsFilteringName && !String.IsNullOrEmpty(DecoViewFiliterParm.FilteringName))
        {
            foreach (var element in filterArr)
            {

                int objId = 0;

                // A comma list keeps elements whose UnlockId equals any entry that parses as an
                // int; entries that do not parse are ignored. For example "12,x,15" keeps UnlockId
                // 12 and 15.
                if (DecoViewFiliterParm.FilteringName.Contains(","))
                {
                    var idArr = DecoViewFiliterParm.FilteringName.Split(',');
                    bool conitune = true;
                    for (int i = 0; i < idArr.Length; i++)
                    {
                        int unlockIDTemp = 0;
                        if (int.TryParse(idArr[i], out unlockIDTemp))
                        {
                            if (element.UnlockId == unlockIDTemp)
                            {
                                conitune = false;
                            }
                        }
                    }

                    if (conitune)
                    {
                        tempList.Add(element);
                    }
                }
                else if (DecoViewFiliterParm.FilteringName.Contains("-"))
                {
                    // A dash gives an inclusive range, so "10-12" keeps UnlockId 10, 11 and 12; a
                    // range with min above max keeps nothing.
                    var rangeArr = DecoViewFiliterParm.FilteringName.Split('-');
                    int min = 0;
                    int max = 0;
                    // If either end does not parse, break leaves the element loop. The text is the
                    // same for every element, so this happens on the first one and the name filter
                    // removes nothing. Text such as "-5" splits into an empty first part and is
                    // handled this way.
                    if (rangeArr.Length < 2 || !int.TryParse(rangeArr[0], out min) || !int.TryParse(rangeArr[1], out max))
                    {
                        break;
                    }
                    bool conitune = true;
                    for (int i = min; i <= max; i++)
                    {
                        if (element.UnlockId == i)
                        {
                            conitune = false;
                        }
                    }

                    if (conitune)
                    {
                        tempList.Add(element);
                    }
                }
                else
                {
                    // A single number is matched exactly against UnlockId; any other text is a
                    // substring test on the lower-cased Name, using the filter text as given.
                    if (!int.TryParse(DecoViewFiliterParm.FilteringName, out objId))
                    {
                        //不包含ID才判断name，否则如2能匹配20
                        if (!element.Name.ToLower().Contains(DecoViewFiliterParm.FilteringName))
                        {
                            tempList.Add(element);
                        }
                    }
                    else
                    {
                        if (element.UnlockId != objId)
                        {
                            tempList.Add(element);
                        }
                    }
                }
            }
        }

        // Final removal of the elements collected by the category, brand and name passes.
        foreach (var element in tempList)
        {
            filterArr.Remove(element);
        }

        _decorationElements.Clear();
        _decorationElements.AddRange(filterArr);

        // SetAssetList must run before SortFurniture so the pool is no longer than the filtered
        // list that the sort indexes into.
        SetAssetList();

        SortFurniture(FurnitureSortOrder);

        TriggerRefresh = true;
        if (OnAssetsFiltered != null)
        {
            OnAssetsFiltered(filterTagDic.Count > 0 || boutiqueTagDic.Count > 0 || furnitureTypeList.Count > 0 || manufactureList.Count > 0 || !showOwned || !showNotOwn || !showQuestItem);
        }
    }

    /// <summary>
    /// Refreshes every pooled view model in place, with the same effect as UpdateTheDisplayList.
    /// </summary>
    public void UpdateFurnitureStates()
    {
        foreach (DecorateElementViewModel viewModel in Elements)
        {
            viewModel.UpdateElement();
        }
    }

    /// <summary>
    /// Loads the list for buildType and shows it. param is the furniture type id or the
    /// manufacturer id for the two furniture modes. onSearch and searchStr reach every loader
    /// except shop expansion and all-furniture, and furnitureId is not read here.
    /// </summary>
    public void OnShow(
        DecorateViewModel.DecorateSubviewEnum buildType,
        int param = 0,
        int furnitureId = 0,
        bool onSearch = false,
        string searchStr = ""
    )
    {
        _buildType = buildType;
        // Two param values send the manufacturer mode to the wallpaper or floor tile loader
        // instead; _buildType keeps the replacement, so OnHide later runs that mode's cleanup.
        if (_buildType == DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByManufacturer)
        {
            if (param == 6)
            {
                _buildType = DecorateViewModel.DecorateSubviewEnum.BuildWallpaper;
            }
            else if (param == 5)
            {
                _buildType = DecorateViewModel.DecorateSubviewEnum.BuildFloorTile;
            }
        }

        // Cleared before loading; a build type with no case, or a loader that finds nothing,
        // leaves it empty.
        _decorationElements.Clear();
        switch (_buildType)
        {
            case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByType:
                Debug.Log("_loadFurnitureByType");
                _loadFurnitureByType(param, onSearch, searchStr);
                break;
            case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByManufacturer:
                Debug.Log("_loadFurnitureByManufacturer");
                _loadFurnitureByManufacturer(param, onSearch, searchStr);
                break;
            case DecorateViewModel.DecorateSubviewEnum.BuildWallpaper:
                // Wallpaper and floor tile modes make all furniture transparent; OnHide restores
                // it for the same two modes.
                GameController.Instance.FurnitureService.SetAllFurnituresTransparent(true);
                Debug.Log("_loadWallpapers");
                _loadWallpapers(onSearch, searchStr);
                break;
            case DecorateViewModel.DecorateSubviewEnum.BuildFloorTile:
                GameController.Instance.FurnitureService.SetAllFurnituresTransparent(true);
                Debug.Log("_loadFloorTiles");
                _loadFloorTiles(onSearch, searchStr);
                break;
            case DecorateViewModel.DecorateSubviewEnum.BuildExpand:
                Debug.Log("_loadBoutiqueExpand");
                _loadBoutiqueExpand();
                break;
            case DecorateViewModel.DecorateSubviewEnum.BuildAllFurniture:
                Debug.Log("_loadAllFurnitures");
                _loadAllFurnitures();
                break;
        }

        // Shop expansion shows no list, so Active keeps its previous value.
        if (_buildType != DecorateViewModel.DecorateSubviewEnum.BuildExpand)
        {
            Active = true;
        }

        // With nothing loaded, the method returns before sorting, scrolling or setting
        // TriggerRefresh.
        if (_decorationElements.Count == 0)
        {
            return;
        }

        // The loaders already sorted through Filter; this sorts again and rebinds the pool from
        // the top.
        SortFurniture(FurnitureSortOrder);
        TriggerRefresh = true;

        // Scrolls to TargetDecorateElementId when it is in the catalogue. Index 0 and a missing
        // element both leave index at 0, and only index > 0 is applied, so in those cases
        // SetContentIndex keeps the 0 set by ReInitAllItems.
        if (TargetDecorateElementId > 0)
        {
            int index = 0;
            var decorateElement = _decorationElements.FirstOrDefault(x => x.Id == TargetDecorateElementId);
            if (decorateElement != null)
            {
                index = _decorationElements.IndexOf(decorateElement);
            }
            if (index > 0)
            {
                SetContentIndex = index;
            }
        }
    }

    /// <summary>
    /// Undoes the current mode: furniture modes publish normal-mode messages, while wallpaper and
    /// floor tile modes cancel their pending change and restore furniture opacity. The selection
    /// and Active are then cleared.
    /// </summary>
    public void OnHide()
    {
        switch (_buildType)
        {
            case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByType:
            case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByManufacturer:
                CancelBuild();
                break;

            case DecorateViewModel.DecorateSubviewEnum.BuildWallpaper:
                GameController.Instance.WallpaperService.Cancel();
                GameController.Instance.FurnitureService.SetAllFurnituresTransparent(false);
                break;

            case DecorateViewModel.DecorateSubviewEnum.BuildFloorTile:
                GameController.Instance.FloorTileService.CancelBrush();
                GameController.Instance.FurnitureService.SetAllFurnituresTransparent(false);
                break;
        }

        _deselectElement();
        GameController.Instance.CanClickToClose = true;


        Active = false;

        // Only _loadBoutiqueExpand sets _Shop; when it is set, the camera returns to its last
        // position and the shop object is unloaded.
        if (_Shop != null)
        {
            CameraController.Instance.FlyTo(GameController.Instance.LastCameraPosition, true);
            GameController.Instance.Unload(_Shop);
            GameController.Instance.EnableShopWalls();
        }
    }

    /// <summary>
    /// Selecting the element that is already selected acts as a toggle: the pending wallpaper or
    /// floor tile brush is cancelled and the selection cleared. Selecting a different element
    /// clears IsSelected and IsExistingCountShow on the old one, marks the new one, and blocks
    /// click-to-close until deselection. Elements not bound to a pooled view model are ignored.
    /// </summary>
    private void _selectElement(IDecorationElement element)
    {
        var selectedElement = Elements.Where(x => x.displayObject == element).FirstOrDefault();
        if (null == selectedElement)
        {
            return;
        }

        if (null != element && element == SelectedElement)
        {
            switch (_buildType)
            {
                case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByType:
                case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByManufacturer:
                    // Furniture needs no cancel step here because _onFurnitureSelected calls
                    // CancelBuild before selecting.
                    break;

                case DecorateViewModel.DecorateSubviewEnum.BuildWallpaper:
                    GameController.Instance.WallpaperService.Cancel();
                    break;

                case DecorateViewModel.DecorateSubviewEnum.BuildFloorTile:
                    GameController.Instance.FloorTileService.CancelBrush();
                    break;
            }

            _deselectElement();
            return;
        }
        else if (SelectedElement != element)
        {
            //清除旧的状态
            if (SelectedElement != null)
            {
                var preSelectedElement = Elements.Where(x => x.displayObject == SelectedElement).FirstOrDefault();
                if (null != preSelectedElement)
                {
                    preSelectedElement.IsSelected = false;
                    preSelectedElement.IsExistingCountShow = false;
                }
            }

            //选择新的状态
            selectedElement.IsSelected = true;
            SelectedElement = element;
            GameController.Instance.CanClickToClose = false;
        }

        // Reached only on a new selection, since the toggle path returns earlier.
        if (this.DecorateViewModel != null)
        {
            this.DecorateViewModel.CloseSortFilter();
        }
    }

    /// <summary>
    /// Selects the wallpaper, starts the wallpaper change with completion and cancel callbacks,
    /// then shows how many of this wallpaper exist on the pooled item holding SelectedElement.
    /// </summary>
    private void _onWallpaperSelected(OmgWallpaper omgWallpaper)
    {
        _selectElement(omgWallpaper);

        GameController.Instance.WallpaperService.StartChangeWallpaper(omgWallpaper.Wallpaper.WallpaperId,
                                                                      ChangeWallpaperComplete,
                                                                      _onTileOrWallpaperCanceled);
        int count = GameController.Instance.WallpaperService.GetWallPaperCount(omgWallpaper.Wallpaper.WallpaperId);
        var selectedElement = Elements.Where(x => x.displayObject == SelectedElement).FirstOrDefault();
        if (null != selectedElement)
        {
            selectedElement.ExistingCount = count;
            selectedElement.IsExistingCountShow = true;
        }
    }

    /// <summary>
    /// Same flow for floor tiles: select, pick the brush with a cancel callback that clears the
    /// selection, then show the existing tile count.
    /// </summary>
    private void _onFloorTileSelected(OmgFloorTile omgFloorTile)
    {
        _selectElement(omgFloorTile);

        GameController.Instance.FloorTileService.SelectBrush(omgFloorTile, _onTileOrWallpaperCanceled);
        int count = GameController.Instance.FloorTileService.GetFloorTileCount(omgFloorTile.FloorTile.FloorTileId);
        var selectedElement = Elements.Where(x => x.displayObject == SelectedElement).FirstOrDefault();
        if (null != selectedElement)
        {
            selectedElement.ExistingCount = count;
            selectedElement.IsExistingCountShow = true;
        }
    }

    /// <summary>
    /// CancelBuild first returns the furniture views to normal mode. The element is then selected,
    /// and a placeholder of that furniture is added at a free spot found near the camera target,
    /// rotated 90 degrees when the search reports rotation and 0 otherwise. The build-mode message
    /// carries the new placeholder.
    /// </summary>
    private void _onFurnitureSelected(OmgDisplayFurniture omgFurniture)
    {
        CancelBuild();

        _selectElement(omgFurniture);

        Vector3 pos = CameraController.Instance.TargetPosition;
        Vector3 freeSpace;
        bool rotate;
        GameController.Instance.FurnitureService.SearchForEmptyLocations(pos, omgFurniture.FurnitureInfo, out freeSpace, out rotate);
        var newFurniture = GameController.Instance.FurnitureService.AddPlaceHolderFurniture(omgFurniture.FurnitureInfo.FurnitureId,
                                                                                            freeSpace.x,
                                                                                            freeSpace.z,
                                                                                            rotate ? 90 : 0);

        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToBuildMode(this, newFurniture));
    }

    /// <summary>
    /// Loads the current shop one level above CurrentBoutiqueLevel; on success, the shop walls are
    /// disabled and the camera yaw is reset. Nothing is added to _decorationElements, so OnShow
    /// returns before sorting.
    /// </summary>
    private void _loadBoutiqueExpand()
    {
        _Shop = GameController.Instance.LoadShop(GameController.Instance.CurrentBoutiqueId,
                                                                GameController.Instance.CurrentBoutiqueLevel + 1,
                                                                true);
        if (_Shop != null)
        {
            ShopController shopController = _Shop.GetComponent<ShopController>();
            GameController.Instance.DisableShopWalls();

            GameController.Instance.SetCameraToIniaialYaw();
        }
    }

    /// <summary>
    /// Takes furniture of the given type that belongs to the current boutique or has BoutiqueId 0.
    /// Hidden furniture is kept when unlocked or when cheating is on, and outside search also when
    /// its quest event is available. With onSearch, an item matches when searchStr occurs in its
    /// lower-cased display name or in any lower-cased colour or feature tag name. Results go
    /// highest UnlockLevel first, then highest FurnitureId.
    /// </summary>
    private void _loadFurnitureByType(int furnitureTypeId, bool onSearch, string searchStr)
    {
        SelectedFurnitureTypeIndex = furnitureTypeId;
        int currentBoutiqueId = GameController.Instance.CurrentBoutiqueId;
        List<SellaZo.Models.DB.Furniture> furnitureList;
        if (onSearch)
        {
            furnitureList = UserDataService.FurnitureList.Where(x => x.FurnitureTypeId == furnitureTypeId
                && (x.BoutiqueId == currentBoutiqueId || x.BoutiqueId == 0)
                && (!x.IsHidden || UserDataService.HasUserUnlockItem(x) == true || UserDataService.UserData.IsCheating)
                && (UserDataService.GetColorTagNames(x.ColorTagId1).ToLower().Contains(searchStr)
                    || UserDataService.GetColorTagNames(x.ColorTagId2).ToLower().Contains(searchStr)
                    || UserDataService.GetColorTagNames(x.ColorTagId3).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId1).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId2).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId3).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId4).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId5).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId6).ToLower().Contains(searchStr)
                    || x.DisplayName.ToLower().Contains(searchStr))
            )
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => x.FurnitureId)
            .ToList();
        }
        else
        {
            furnitureList = UserDataService.FurnitureList.Where(x => x.FurnitureTypeId == furnitureTypeId
                && (x.BoutiqueId == currentBoutiqueId || x.BoutiqueId == 0)
                && (!x.IsHidden || GameController.Instance.QuestService.IsQuestEventAvaliable(x.QuestEventId) || UserDataService.HasUserUnlockItem(x) == true || UserDataService.UserData.IsCheating)
            )
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => x.FurnitureId)
            .ToList();
        }
        Debug.Log("_loadFurnitureByType:      furnitureList.Count: " + furnitureList.Count);
        _loadFurnitureDecorations(furnitureList);
    }

    /// <summary>
    /// Same selection and search rules as _loadFurnitureByType, keyed on ManufacturerId instead of
    /// type; SelectedFurnitureTypeIndex is left unchanged.
    /// </summary>
    private void _loadFurnitureByManufacturer(int manId, bool onSearch, string searchStr)
    {
        int currentBoutiqueId = GameController.Instance.CurrentBoutiqueId;
        List<SellaZo.Models.DB.Furniture> furnitureList;
        if (onSearch)
        {
            furnitureList = UserDataService.FurnitureList.Where(x => x.ManufacturerId == manId
                && (x.BoutiqueId == currentBoutiqueId || x.BoutiqueId == 0)
                && (!x.IsHidden || UserDataService.HasUserUnlockItem(x) == true || UserDataService.UserData.IsCheating)
                && (UserDataService.GetColorTagNames(x.ColorTagId1).ToLower().Contains(searchStr)
                    || UserDataService.GetColorTagNames(x.ColorTagId2).ToLower().Contains(searchStr)
                    || UserDataService.GetColorTagNames(x.ColorTagId3).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId1).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId2).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId3).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId4).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId5).ToLower().Contains(searchStr)
                    || UserDataService.GetFeatureTagNames(x.FeatureTagId6).ToLower().Contains(searchStr)
                    || x.DisplayName.ToLower().Contains(searchStr))
            )
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => x.FurnitureId)
            .ToList();
        }
        else
        {
            furnitureList = UserDataService.FurnitureList.Where(x => x.ManufacturerId == manId
                && (x.BoutiqueId == currentBoutiqueId || x.BoutiqueId == 0)
                && (!x.IsHidden || GameController.Instance.QuestService.IsQuestEventAvaliable(x.QuestEventId) || UserDataService.HasUserUnlockItem(x) == true || UserDataService.UserData.IsCheating)
            )
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => x.FurnitureId)
            .ToList();
        }

        _loadFurnitureDecorations(furnitureList);
    }

    /// <summary>
    /// All furniture of the current boutique or BoutiqueId 0, using the non-search visibility rule
    /// and no search text.
    /// </summary>
    private void _loadAllFurnitures()
    {
        int currentBoutiqueId = GameController.Instance.CurrentBoutiqueId;
        List<SellaZo.Models.DB.Furniture> furnitureList = UserDataService.FurnitureList
            .Where(x => (x.BoutiqueId == currentBoutiqueId || x.BoutiqueId == 0)
                && (!x.IsHidden || GameController.Instance.QuestService.IsQuestEventAvaliable(x.QuestEventId) || UserDataService.HasUserUnlockItem(x) == true || UserDataService.UserData.IsCheating)
            )
            .OrderByDescending(x => x.UnlockLevel)
            .ThenByDescending(x => x.FurnitureId)
            .ToList();

        _loadFurnitureDecorations(furnitureList);
    }

    /// <summary>
    /// Wraps each furniture row in an OmgDisplayFurniture from FurnitureService and gives it a
    /// SelectAction; odf is declared inside the loop, so each closure starts placement of its own
    /// item. It then records the baseline, sizes the pool and applies the stored filter, which also
    /// sorts.
    /// </summary>
    private void _loadFurnitureDecorations(List<SellaZo.Models.DB.Furniture> furnitureList)
    {
        _decorationElements.Clear();
        for (int i = 0; i < furnitureList.Count; ++i)
        {
            OmgDisplayFurniture odf = GameController.Instance.FurnitureService.GetOrCreateDisplayFurnitureInfoDictionary(furnitureList[i]);
            odf.SelectAction = () => _onFurnitureSelected(odf);
            _decorationElements.Add(odf);
        }

        SetDefaultDecorationElements(true, true);
        SetAssetList();
        Filter(UserDataService.DecoFilterParm);

    }

    /// <summary>
    /// Sizes the pool to the catalogue, capped at UIItemsCount, and binds item i to entry i.
    /// CreateDecorationElementViewModels keeps the existing view models when the count already
    /// matches and otherwise replaces them all.
    /// </summary>
    private void SetAssetList()
    {
        int count = Mathf.Min(UIItemsCount, _decorationElements.Count);

        CreateDecorationElementViewModels(count);

        for (int i = 0; i < count; ++i)
        {
            var vm = Elements[i];
            vm.displayObject = _decorationElements[i];
            vm.UpdateElement();
        }
    }

    /// <summary>
    /// Builds the floor tile list from the FloorTileService ids. Every tile gets a SelectAction and
    /// a weak DisplayCost subscription that refreshes the pool, including tiles that are then left
    /// out. A tile is listed if it is not hidden, is unlocked, or has an available quest event;
    /// with onSearch, it must also match searchStr in its lower-cased display name or tag names.
    /// </summary>
    private void _loadFloorTiles(bool onSearch, string searchStr)
    {
        List<int> ids = GameController.Instance.FloorTileService.OmgFloorTileListIds;

        _decorationElements.Clear();
        for (int i = 0; i < ids.Count; ++i)
        {
            OmgFloorTile omgFloorTile = GameController.Instance.FloorTileService.GetOmgFloorTile(ids[i]);
            omgFloorTile.SelectAction = () => _onFloorTileSelected(omgFloorTile);
            AddDisposable(omgFloorTile.WeakSubscribe(() => omgFloorTile.DisplayCost, UpdateDisplayCosts));

            if (!omgFloorTile.FloorTile.IsHidden || UserDataService.HasUserUnlockItem(omgFloorTile) == true
                || GameController.Instance.QuestService.IsQuestEventAvaliable(omgFloorTile.FloorTile.QuestEventId)
            )
            {
                if (onSearch)
                {
                    if (omgFloorTile.FloorTile.DisplayName.ToLower().Contains(searchStr)
                        || UserDataService.GetColorTagNames(omgFloorTile.FloorTile.ColorTagId1).ToLower().Contains(searchStr)
                        || UserDataService.GetColorTagNames(omgFloorTile.FloorTile.ColorTagId2).ToLower().Contains(searchStr)
                        || UserDataService.GetColorTagNames(omgFloorTile.FloorTile.ColorTagId3).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId1).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId2).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId3).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId4).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId5).ToLower().Contains(searchStr)
                        || UserDataService.GetFeatureTagNames(omgFloorTile.FloorTile.FeatureTagId6).ToLower().Contains(searchStr)
                    )
                    {
                        _decorationElements.Add(omgFloorTile);
                    }
                }
                else
                {
                    _decorationElements.Add(omgFloorTile);
                }
            }
        }

        SetDefaultDecorationElements(true, true);
        SetAssetList();
        Filter(UserDataService.DecoFilterParm);

    }

    /// <summary>
    /// Callback from WallpaperService: refreshes every pooled item whether or not the change
    /// succeeded, and plays the unlock sound only on success.
    /// </summary>
    private void ChangeWallpaperComplete(bool success)
    {
        for (int i = 0; i < Elements.Count; i++)
        {
            DecorateElementViewModel element = Elements[i];
            element.UpdateElement();
        }

        if (success)
        {
            GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething");
        }
    }

    /// <summary>
    /// Same flow as _loadFloorTiles, for the wallpapers of the current boutique looked up by
    /// WallpaperId.
    /// </summary>
    private void _loadWallpapers(bool onSearch, string searchStr)
    {
        int currentBoutiqueId = GameController.Instance.CurrentBoutiqueId;
        List<SellaZo.Models.DB.Wallpaper> wallpaperList = UserDataService.GetWallpaperTableByBoutiqueId(currentBoutiqueId);

        _decorationElements.Clear();
        for (int i = 0; i < wallpaperList.Count; ++i)
        {
            OmgWallpaper omgWallpaper = GameController.Instance.WallpaperService.GetOmgWallpaper(wallpaperList[i].WallpaperId);
            omgWallpaper.SelectAction = () => _onWallpaperSelected(omgWallpaper);
            AddDisposable(omgWallpaper.WeakSubscribe(() => omgWallpaper.DisplayCost, UpdateDisplayCosts));

            if (!omgWallpaper.Wallpaper.IsHidden || UserDataService.HasUserUnlockItem(omgWallpaper) == true
                || GameController.Instance.QuestService.IsQuestEventAvaliable(omgWallpaper.Wallpaper.QuestEventId)
            )
            {
                if (onSearch)
                {
                    if (omgWallpaper.Wallpaper.DisplayName.ToLower().Contains(searchStr)
                            || UserDataService.GetColorTagNames(omgWallpaper.Wallpaper.ColorTagId1).ToLower().Contains(searchStr)
                            || UserDataService.GetColorTagNames(omgWallpaper.Wallpaper.ColorTagId2).ToLower().Contains(searchStr)
                            || UserDataService.GetColorTagNames(omgWallpaper.Wallpaper.ColorTagId3).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId1).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId2).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId3).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId4).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId5).ToLower().Contains(searchStr)
                            || UserDataService.GetFeatureTagNames(omgWallpaper.Wallpaper.FeatureTagId6).ToLower().Contains(searchStr))
                    {
                        _decorationElements.Add(omgWallpaper);
                    }
                }
                else
                {
                    _decorationElements.Add(omgWallpaper);
                }
            }
        }

        SetDefaultDecorationElements(true, true);
        SetAssetList();
        Filter(UserDataService.DecoFilterParm);

    }

    /// <summary>
    /// The selected catalogue element, not its view model; set by _selectElement and cleared by
    /// _deselectElement.
    /// </summary>
    public IDecorationElement SelectedElement
    {
        get
        {
            return _selectedElement;
        }
        set
        {
            _selectedElement = value;
            RaisePropertyChanged(() => SelectedElement);
        }
    }

    private IDecorationElement _selectedElement;

    /// <summary>
    /// Returns false when the argument is already the selection. Otherwise, if something is
    /// selected in a furniture mode, it publishes normal-mode messages for furniture and
    /// characters, then returns true.
    /// </summary>
    public bool SelectElement(DecorateElementViewModel element)
    {
        if (SelectedElement == element)
        {
            return false;
        }

        if (null != SelectedElement)
        {
            switch (_buildType)
            {
                case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByType:
                case DecorateViewModel.DecorateSubviewEnum.BuildFurnitureByManufacturer:
                    Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
                    Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
                    break;
            }
        }

        return true;
    }

    public void UpdateAllElementStockValues()
    {
        foreach (var element in Elements)
        {
            element.UpdateStockAvailable();
        }
    }

    /// <summary>
    /// Rebuilds the pool only when count differs from its current size, wiring each new view model
    /// to _onDecorationObjectSelected and _onUnlockDecoration. _Elements must already exist, which
    /// Init ensures.
    /// </summary>
    public void CreateDecorationElementViewModels(int count)
    {
        if (count == _Elements.Count)
        {
            return;
        }

        _Elements.Clear();
        for (int i = 0; i < count; ++i)
        {
            DecorateElementViewModel buildingElement = new DecorateElementViewModel(this, _onDecorationObjectSelected, _onUnlockDecoration);
            _Elements.Add(buildingElement);
        }

        // Assigning the same collection through the setter raises PropertyChanged for Elements, so
        // bindings pick up the rebuilt pool.
        Elements = _Elements;
    }

    private ObservableCollection<DecorateElementViewModel> _Elements;

    /// <summary>
    /// Returns furniture and character views to normal mode; OnHide, SelectElement and
    /// _onFurnitureSelected rely on this same pair of messages.
    /// </summary>
    public void CancelBuild()
    {
        Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
    }

    /// <summary>
    /// Releases the furniture update subscription before base disposal.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (_furnitureUpdatedToken != null)
        {
            Unsubscribe(_furnitureUpdatedToken);
        }

        base.Dispose(disposing);
    }

    private MvxSubscriptionToken _furnitureUpdatedToken;
    private int _ContentLength;
    private int _SetContentIndex;

    /// <summary>
    /// Cancel callback for both wallpaper and floor tile changes; only the selection is cleared.
    /// </summary>
    private void _onTileOrWallpaperCanceled()
    {
        _deselectElement();
    }

    /// <summary>
    /// Tap handler for pooled items. Unless cheating is on, the item's state decides: None is
    /// ignored; Locked without a quest and NotDesigned show this item's unlock button and hide any
    /// other one; Locked with a quest does nothing; Hidden shows either a bundle-download alert or
    /// a quest popup. Any other state, or any state while cheating, runs the element's
    /// SelectAction.
    /// </summary>
    private void _onDecorationObjectSelected(DecorateElementViewModel element)
    {
        if (_selectedElement != element)
        {
            _hideSelectedUnlockButton();
        }

        if (!UserDataService.UserData.IsCheating)
        {
            if (element.State == DecorateElementState.None) { return; }

            if (element.State == DecorateElementState.Locked)
            {
                if (element.displayObject.UnlockQuestId == 0)
                {
                    _hideSelectedUnlockButton();
                    element.ShowUnlockButton = true;
                    _selectedGemUnlock = element;
                }
                return;
            }
            else if (element.State == DecorateElementState.NotDesigned)
            {
                _hideSelectedUnlockButton();
                element.ShowUnlockButton = true;
                _selectedGemUnlock = element;
                return;
            }
            else if (element.State == DecorateElementState.Hidden)
            {
                // The bundle alert takes priority when the level is reached but its bundle is not
                // ready; otherwise a popup appears only for quest-locked elements.
                if (GameController.Instance.IsLevelReachedButBundleNotReady(element.displayObject.UnlockLevel))
                {
                    GameController.Instance.ShowBundleDownloadingAlert();
                }
                else
                {
                    _checkDisplayQuestLockedPopup(element.displayObject.UnlockQuestId);
                }
                return;
            }
        }
        
        if (element.displayObject.SelectAction != null)
        {
            element.displayObject.SelectAction();
        }
        else
        {
            Debug.LogError("Select action is null");
        }
    }

    /// <summary>
    /// Shows the quest-locked popup with the quest title; ids of 0 or below show nothing.
    /// </summary>
    private void _checkDisplayQuestLockedPopup(int questId)
    {
        if (questId > 0)
        {
            ShowAlert(
                AlertFactory.CreateLockedByQuestPopup(GameController.Instance.QuestService.GetQuestTitle(questId))
            );
        }
    }

    /// <summary>
    /// Element Id that OnShow scrolls to after loading; 0 or below disables this.
    /// </summary>
    public int TargetDecorateElementId { get; set; }

    /// <summary>
    /// Runs the select command of the pooled item showing element id, optionally refreshing its
    /// thumbnail. Only items currently bound in the pool are searched, so an element not bound to
    /// one is not selected.
    /// </summary>
    public void SelectDecorateElement(int id, bool triggerRefresh = false)
    {
        var viewModel = _Elements.Where(x => x.displayObject.Id == id).FirstOrDefault();
        if (viewModel != null)
        {
            viewModel.OnSelectedCommand.Execute();
            if (triggerRefresh)
            {
                viewModel.RefreshThumbnail();
            }
        }
    }

    /// <summary>
    /// Spends gems or coins on the element's unlock. On success it records the unlock, logs
    /// analytics, shows the unlock popup, and refreshes the item when the popup closes. Cost and
    /// whether this is an early unlock are read before spending, while the item is still in its
    /// pre-unlock state. On failure, nothing changes.
    /// </summary>
    private void _onUnlockDecoration(IDecorationElement decorateElement)
    {
        var newVm = Elements.Where(x => x.displayObject == decorateElement).FirstOrDefault();
        if (null == newVm)
        {
            return;
        }

        int cost = newVm.UnlockCost;
        bool isUnlockEarly = newVm.State == DecorateElementState.Locked;
        // The gem path logs an early unlock for tiles, wallpapers and furniture, or a purchase for
        // tiles and wallpapers; a non-early gem purchase of furniture has no case and logs
        // nothing. After the popup closes, it also offers the spend-gem reward ticket.
        if (newVm.IsGemUnlockItem)
        {
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, success =>
            {
                if (success)
                {
                    // The unlock is recorded before the popup is shown, while the item view
                    // refreshes only in the popup's close callback.
                    UserDataService.AddUserUnlockItem(decorateElement);

                    if (isUnlockEarly)
                    {
                        StatisticsService.LogTransaction(StatisticsService.TransactionType.gems_out,
                                                         StatisticsService.TransactionSubType.unlock_furni,
                                                         StatisticsService.GetTransactionSubSubTypeByFurnitureType(decorateElement.FurnitureSubSubType),
                                                         cost,
                                                         decorateElement.UnlockId);
                        switch (decorateElement.DecorationType)
                        {
                            case DecorationTypeEnum.FloorTile:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_FloorTile", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "FloorTile", decorateElement.Name);
                                    TenjinService.SendEvent("EarlyUnlock_Tile_gem_", decorateElement.Id);
                                }
                                break;

                            case DecorationTypeEnum.Wallpaper:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_Wallpaper", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "Wallpaper", decorateElement.Name);
                                    TenjinService.SendEvent("EarlyUnlock_Wallpaper_gem_", decorateElement.Id);
                                }
                                break;

                            case DecorationTypeEnum.Furniture:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("EarlyUnlock_Furniture", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("UnlockEarly", "Furniture", decorateElement.Name);
                                    TenjinService.SendEvent("EarlyUnlock_Furniture_gem_" + decorateElement.FurnitureSubSubType.RemoveUnderscore(), decorateElement.Id);
                                }
                                break;
                        }
                    }
                    else
                    {
                        switch (decorateElement.DecorationType)
                        {
                            case DecorationTypeEnum.FloorTile:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyFloorTile", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "FloorTile", decorateElement.Name);
                                    TenjinService.SendEvent("Buy_Tile_gem_", decorateElement.Id);
                                }
                                break;

                            case DecorationTypeEnum.Wallpaper:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BuyWallpaper", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "Wallpaper", decorateElement.Name);
                                    TenjinService.SendEvent("Buy_Wallpaper_gem_", decorateElement.Id);
                                }
                                break;
                        }
                    }

                    GameController.Instance.ShowUnlockDecorPopup(decorateElement, () => {
                        _hideSelectedUnlockButton();
                        newVm.UpdateElement();

                        //尝试转盘券奖励领取
                        GameController.Instance.MainMenuViewModel.TryShowSpendGemRewardTicketViewModel();

                    });
                }
            }, TransactionPlace.EARLY_UNLOCK_DECO);
        }
        else
        {
            // The coin path logs only non-early purchases of tiles and wallpapers and otherwise
            // follows the gem path, without the reward ticket.
            GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, cost, successs =>
            {
                if (successs)
                {
                    UserDataService.AddUserUnlockItem(decorateElement);
                    if (!isUnlockEarly)
                    {
                        switch (decorateElement.DecorationType)
                        {
                            case DecorationTypeEnum.FloorTile:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("BuyFloorTile", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "FloorTile", decorateElement.Name);
                                    TenjinService.SendEvent("Buy_Tile_cash_", decorateElement.Id);
                                }
                                break;

                            case DecorationTypeEnum.Wallpaper:
                                {
                                    OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("BuyWallpaper", UserDataService.UserData.UserLevel, cost);
                                    OmgGoogleAnalyticsService.Instance.LogEvent("Unlock", "Wallpaper", decorateElement.Name);
                                    TenjinService.SendEvent("Buy_Wallpaper_cash_", decorateElement.Id);
                                }
                                break;
                        }
                    }
                    GameController.Instance.ShowUnlockDecorPopup(decorateElement, () =>
                    {
                        _hideSelectedUnlockButton();
                        newVm.UpdateElement();
                    });
                }
            }, TransactionPlace.EARLY_UNLOCK_DECO);
        }
    }

    /// <summary>
    /// At most one unlock button is open at a time; _selectedGemUnlock tracks it so this method can
    /// hide it.
    /// </summary>
    private void _hideSelectedUnlockButton()
    {
        if (_selectedGemUnlock != null)
        {
            _selectedGemUnlock.ShowUnlockButton = false;
            _selectedGemUnlock = null;
        }
    }

    /// <summary>
    /// Mode from the last OnShow, after the param remap; OnHide and the selection methods branch on
    /// it.
    /// </summary>
    private DecorateViewModel.DecorateSubviewEnum _buildType;
    /// <summary>
    /// Shop object loaded by _loadBoutiqueExpand; OnHide unloads it when set.
    /// </summary>
    private GameObject _Shop;
    /// <summary>
    /// The item whose unlock button is currently shown, or null.
    /// </summary>
    private DecorateElementViewModel _selectedGemUnlock;
}
