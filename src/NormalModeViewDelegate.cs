/*
 * Owns the single FurnitureInfoView used in normal mode. Highlighting a cell replaces any current
 * info view with one in its highlighted state that follows the furniture's bounds center, and
 * focuses the furniture. Selecting a cell spawns one in its selected state that follows the bounds
 * top, except for mannequins, which switch to the dress-up state instead. Unhighlighting and
 * deselecting each despawn the view if one exists and remove the listener of their own kind.
 * ShowProgress drives the view's progress bar during a hold, and actions are gated on the view
 * model's CanPerformAction and run through its ActionCommand.
 */
using System;
using SellaZo.Services;
using UIKit;
using UnityEngine;
using UnityEngine.Events;
using FollowTarget = UnityEngine.Transform;

public class NormalModeViewDelegate : FurnitureListViewDelegate
{
    /// <summary>
    /// Shared by the highlight and selection paths, so only one info view exists at a time; null
    /// when none.
    /// </summary>
    FurnitureInfoView CurrentInfoView;

    public NormalModeViewDelegate(IUICollectionViewDelegate decoratee)
        : base(decoratee)
    {
    }
    
    private void OnBoundsTopChanged(object sender, EventArgs e = null)
    {
        FurnitureView furnitureView = (FurnitureView)sender;
        OnBoundsTopChanged(furnitureView);
    }
    
    /// <summary>
    /// Selected-state anchoring: BoundsTop with zero offset, otherwise ContentView 0.25 units up.
    /// </summary>
    private void OnBoundsTopChanged(FurnitureView furnitureView)
    {
        if (this.CurrentInfoView)
        {
            this.CurrentInfoView.Follow.Offset = !furnitureView.BoundsTop ? new Vector3(0.0f, 0.25f, 0.0f) : Vector3.zero;
            this.CurrentInfoView.Follow.Target = !furnitureView.BoundsTop ? furnitureView.ContentView : (FollowTarget)furnitureView.BoundsTop;
        }
    }
    
    private void OnBoundsCenterChanged(object sender, EventArgs e = null)
    {
        FurnitureView furnitureView = (FurnitureView)sender;
        OnBoundsCenterChanged(furnitureView);
    }
    
    /// <summary>
    /// Highlighted-state anchoring: BoundsCenter with zero offset, otherwise ContentView 0.25 units
    /// up.
    /// </summary>
    private void OnBoundsCenterChanged(FurnitureView furnitureView)
    {
        if (this.CurrentInfoView)
        {
            this.CurrentInfoView.Follow.Offset = !furnitureView.BoundsCenter ? new Vector3(0.0f, 0.25f, 0.0f) : Vector3.zero;
            this.CurrentInfoView.Follow.Target = !furnitureView.BoundsCenter ? furnitureView.ContentView : (FollowTarget)furnitureView.BoundsCenter;
        }
    }
    
    /// <summary>
    /// The value goes straight into the slider; NormalModeGestureBehaviour passes values already
    /// clamped to 0..1. It is ignored when there is no info view.
    /// </summary>
    public void ShowProgress(float progress)
    {
        if (this.CurrentInfoView)
        {
            this.CurrentInfoView.ProgressBar.value = progress;
        }
    }
    
    /// <summary>
    /// base forwards to the decoratee; the teardown then removes the BoundsTop listener that
    /// ItemSelected added.
    /// </summary>
    public override void ItemDeselected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemDeselected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        if (this.CurrentInfoView)
        {
            furnitureView.BoundsTopChanged.RemoveListener(OnBoundsTopChanged);
            this.CurrentInfoView.Follow.Target = null;
            this.CurrentInfoView.DataContext = null;
            this.DespawnView(this.CurrentInfoView.gameObject);
            this.CurrentInfoView = null;
        }
    }
    
    public override void ItemHighlighted(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemHighlighted(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        // Despawns any view left from a selection before spawning the highlight view.
        if (this.CurrentInfoView)
        {
            this.CurrentInfoView.Follow.Target = null;
            this.CurrentInfoView.DataContext = null;
            this.DespawnView(this.CurrentInfoView.gameObject);
        }
        this.CurrentInfoView = this.SpawnView<FurnitureInfoView>();
        
        // Subscribes, then positions the view immediately instead of waiting for a bounds change.
        furnitureView.BoundsCenterChanged.AddListener(OnBoundsCenterChanged);
        OnBoundsCenterChanged(furnitureView);
        
        this.CurrentInfoView.DataContext = furnitureView.ViewModel;
        
        // Raised once the new view is bound to the view model.
        furnitureView.ViewModel.QuantityChanged();
        
        this.CurrentInfoView.HighlightedView.SetActive(true);
        this.CurrentInfoView.SelectedView.SetActive(false);

        // Focus is switched back off in ItemUnhighlighted.
        furnitureView.SetFocused(true);
    }
    
    public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemSelected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);

        // Mannequins get no info view. With a UserFurniture they go to the dress-up state for its
        // UserFurnitureId; without one, selection does nothing further.
        if (furnitureView.FurnitureTypeId == SellaZo.Models.DB.FurnitureType.TypeIds.mannequin)
        {
            if (furnitureView.UserFurniture == null) return;
            StateService.Instance.GoToDressUpMannequinState(furnitureView.UserFurniture.UserFurnitureId);
            return;
        }
        
        this.CurrentInfoView = this.SpawnView<FurnitureInfoView>();
        
        furnitureView.BoundsTopChanged.AddListener(OnBoundsTopChanged);
        OnBoundsTopChanged(furnitureView);
        
        this.CurrentInfoView.DataContext = furnitureView.ViewModel;
        
        this.CurrentInfoView.HighlightedView.SetActive(false);
        this.CurrentInfoView.SelectedView.SetActive(true);
        // Quantity and estimate are refreshed after the selected view is bound.
        furnitureView.ViewModel.QuantityChanged();
        furnitureView.ViewModel.RefreshEstimateMessage();
    }
    
    public override void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemUnhighlighted(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);

        // Focus is cleared even when no info view exists.
        furnitureView.SetFocused(false);

        if (this.CurrentInfoView)
        {
            // Removes the BoundsCenter listener that ItemHighlighted added before despawning.
            furnitureView.BoundsCenterChanged.RemoveListener(OnBoundsCenterChanged);
            this.CurrentInfoView.Follow.Target = null;
            this.CurrentInfoView.DataContext = null;
            this.DespawnView(this.CurrentInfoView.gameObject);
            this.CurrentInfoView = null;
        }
    }
    
    public override bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && !furnitureView.Selected;
    }
    
    public override bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && furnitureView.Selected;
    }
    
    /// <summary>
    /// The answer comes from the view model alone; NormalModeGestureBehaviour uses it to choose
    /// between performing the action and selecting the cell.
    /// </summary>
    public override bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView.ViewModel.CanPerformAction;
    }
    
    /// <summary>
    /// Forwards to the decoratee first, then executes ActionCommand with a null parameter.
    /// </summary>
    public override void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender)
    {
        base.PerformAction(collectionView, action, indexPath, sender);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        furnitureView.ViewModel.ActionCommand.Execute(null);
    }
}
