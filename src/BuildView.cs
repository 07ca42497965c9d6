/*
 * Drives a scrollable, sortable list of elements bound to a BuildViewModel. Awake defers the
 * bindings until a view model is available, then binds the collection source and the object's
 * active flag, wires the sort buttons and subscribes weakly to three view-model properties. The
 * wrap grid's item initializer is hooked straight away. Sort buttons call Sort, which maps a sort
 * type and order to an AssetSortOrder and hands it to the view model. A change to ContentLength
 * resizes the wrap grid, and a change to SetContentIndex starts a timed coroutine that scrolls,
 * selects a pending element and resets the scroll view.
 */
using UnityEngine;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.Binding.Unity.Views;
using Cirrious.MvvmCross.Binding.Unity;
using Cirrious.MvvmCross.Binding.Bindings;
using Cirrious.CrossCore.WeakSubscription;
using System.ComponentModel;
using Cirrious.MvvmCross.ViewModels;
using System.Linq.Expressions;
using System.Collections;
using System.Collections.Generic;
using UIKit;

public class BuildView : BaseView<BuildViewModel>
{
	public UIPanel ParentPanel;
	public UICollectionView ElementCollectionView;
    public UIGrid Grid;
	
	private Vector3 _clipPanelStartPosition;
	private Vector2 _clippPanelStartOffset;
	
	public UIPanel ClippedPanel;
	public UIScrollView ScrollView;
	
	public SortButton[] SortButtons;
    
    public UIWrapGridContent WrapContent;
    
	protected override void Awake ()
	{
		base.Awake();
		
		// The body runs only once a view model is bound, so ViewModel can be dereferenced inside
		// it.
		this.DelayBind(() => 
		{
			var set = this.CreateBindingSet<BuildView, BuildViewModel>();

			var collectionSource = new MvxCollectionViewSource(ElementCollectionView);
			ElementCollectionView.Source = collectionSource;
			set.Bind(collectionSource).To(vm => vm.Elements);

            // A change to TriggerRefresh re-runs OnShow to restack the clipped panel over its
            // parent; the subscription is disposed together with the view.
            AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.TriggerRefresh, OnShow));

			set.Bind(gameObject).For("active").To(vm => vm.Active);

			set.Apply();
			
			//add event listener
			foreach(var button in SortButtons)
			{
				button.OnSelectCallback = Sort;
                // Level buttons start in descending order; every other button keeps the order it
                // already had.
                if(button.SortType == SortType.Level)
                {
                    button.SortOrder = SortOrder.Descending;
                }
			}
						
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.ContentLength, (s, e) => SetContentListLength()));
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.SetContentIndex, (s, e) => SetContentListIndex()));
		});
        
        // Set outside DelayBind, so the grid may ask for items before a view model exists;
        // onInitializeItem ignores those calls.
        WrapContent.onInitializeItem = onInitializeItem;
	}
	
	protected override void Start()
	{
		base.Start();
		
		if(ClippedPanel != null)
		{
			_clipPanelStartPosition = ClippedPanel.transform.localPosition;
			_clippPanelStartOffset = ClippedPanel.clipOffset;
		}
	}
	
	public void OnShow(object sender = null, PropertyChangedEventArgs e = null)
	{
		// Keeps the clipped panel drawn above its parent: with a parent depth of 5 and a clipped
		// depth of 3 or 5, the clipped panel becomes 6.
		if(ParentPanel.depth >= ClippedPanel.depth)
		{
			ClippedPanel.depth = ParentPanel.depth + 1;
		}
	}
	
	public void Sort(SortType sortType, SortOrder sortOrder)
	{
		// Fallback for any sort type not matched below, which then sorts by time descending.
		var sortOrderType = AssetSortOrder.TimeDescending;
		
		switch(sortType)
		{
        case SortType.Level:
			if(sortOrder == SortOrder.Ascending)
			{
				sortOrderType = AssetSortOrder.LevelAscending;
			}
			else
			{
				sortOrderType = AssetSortOrder.LevelDescending;
			}
			break;
		case SortType.Cost:
			if(sortOrder == SortOrder.Ascending)
			{
				sortOrderType = AssetSortOrder.CostAscending;
			}
			else
			{
				sortOrderType = AssetSortOrder.CostDescending;
			}
			break;
		case SortType.Area:
			if(sortOrder == SortOrder.Ascending)
			{
				sortOrderType = AssetSortOrder.AreaAscending;
			}
			else
			{
				sortOrderType = AssetSortOrder.AreaDescending;
			}
			break;
		// Recent ignores the requested order and always maps to RecentDescending.
		case SortType.Recent:
			sortOrderType = AssetSortOrder.RecentDescending;
			break;
		}
		
		ViewModel.SortFurniture(sortOrderType);
	}
    
    private void onInitializeItem(GameObject go, int wrapIndex, int realIndex)
    {
        if (ViewModel != null)
        {
            ViewModel.OnInitItem(wrapIndex, realIndex);
        }
    }
    
    void SetContentListLength()
    {
        WrapContent.SortBasedOnScrollMovement();
        WrapContent.maxIndex = ViewModel.ContentLength;
    }
    
    void SetContentListIndex()
    {
        // Unity cannot start a coroutine on an inactive object, so a hidden view skips the scroll.
        if (gameObject.activeSelf)
        {
            StartCoroutine(_delayScrollToIndex());
        }
        
    }
    
    private IEnumerator _delayScrollToIndex()
    {
        float delay = 0.4f;
        
        yield return new WaitForSeconds(delay);
        
        // An empty list has no index to scroll to.
        if(ViewModel.ContentLength != 0)
        {
            WrapContent.ScrollToAbsoluteIndex(ViewModel.SetContentIndex);
        }
        
        yield return new WaitForSeconds(0.2f);
        
        if (ViewModel.TargetDecorateElementId > 0)
        {
            ViewModel.SelectDecorateElement(ViewModel.TargetDecorateElementId, false);
            
            // Clearing the target makes the selection happen once per request.
            ViewModel.TargetDecorateElementId = 0;
        }

		if(ScrollView != null)
		{
			ScrollView.ResetPosition();
		}
    }
}
