/*
 * Manages the single edit overlay in move mode. Selecting a cell makes it the camera selection,
 * makes the other furniture transparent, turns on edit mode in its view model and spawns a
 * FurnitureEditView that tracks the furniture's bounds center. Deselecting undoes each of these
 * steps and despawns the view. Unlike the build-mode delegate, it does not fly the camera and has
 * no unhighlight teardown.
 */
using System;
using UIKit;
using UnityEngine;
using UnityEngine.Events;
using FollowTarget = UnityEngine.Transform;

public class MoveModeViewDelegate : FurnitureListViewDelegate
{
    /// <summary>
    /// Edit view of the selected furniture, or null when none; it is tested through Unity's bool
    /// conversion.
    /// </summary>
    FurnitureEditView CurrentEditView;
    
    public MoveModeViewDelegate(IUICollectionViewDelegate decoratee)
        : base(decoratee)
    {
    }
    
    private void OnBoundsCenterChanged(object sender, EventArgs e = null)
    {
        FurnitureView furnitureView = (FurnitureView)sender;
        OnBoundsCenterChanged(furnitureView);
    }
    
    /// <summary>
    /// Follows BoundsCenter with zero offset when present, otherwise ContentView lifted 0.25 units
    /// on Y; does nothing without an edit view.
    /// </summary>
    private void OnBoundsCenterChanged(FurnitureView furnitureView)
    {
        if (this.CurrentEditView)
        {
            this.CurrentEditView.Follow.Offset = !furnitureView.BoundsCenter ? new Vector3(0.0f, 0.25f, 0.0f) : Vector3.zero;
            this.CurrentEditView.Follow.Target = !furnitureView.BoundsCenter ? furnitureView.ContentView : (FollowTarget)furnitureView.BoundsCenter;
        }
    }
    
    /// <summary>
    /// base forwards to the decoratee before the local teardown.
    /// </summary>
    public override void ItemDeselected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemDeselected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        GameController.Instance.FurnitureService.SetOtherFurnituresTransparent(furnitureView, false);
        EvdaFen.Simulation.CameraController.Instance.Selection = null;
        furnitureView.ViewModel.IsEdit = false;

        if (this.CurrentEditView)
        {
            // Removes the listener from the deselected cell, then detaches the view's target and
            // data before destroying it.
            furnitureView.BoundsCenterChanged.RemoveListener(OnBoundsCenterChanged);
            this.CurrentEditView.Follow.Target = null;
            this.CurrentEditView.DataContext = null;
            this.DespawnView(this.CurrentEditView.gameObject);
            this.CurrentEditView = null;
        }
    }
    
    public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemSelected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);

        EvdaFen.Simulation.CameraController.Instance.Selection = furnitureView.gameObject;
        GameController.Instance.FurnitureService.SetOtherFurnituresTransparent(furnitureView, true);
        furnitureView.ViewModel.IsEdit = true;
        
        this.CurrentEditView = this.SpawnView<FurnitureEditView>();
        this.CurrentEditView.FurnitureView = furnitureView;
        
        furnitureView.BoundsCenterChanged.AddListener(OnBoundsCenterChanged);
        // Positions the view once at once so it does not wait for the first bounds change.
        OnBoundsCenterChanged(furnitureView);
        
        this.CurrentEditView.DataContext = furnitureView.ViewModel;
        
        this.CurrentEditView.HighlightedView.SetActive(false);
        this.CurrentEditView.SelectedView.SetActive(true);
    }
    
    /// <summary>
    /// Only an existing, unselected cell may be selected.
    /// </summary>
    public override bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && !furnitureView.Selected;
    }
    
    /// <summary>
    /// Only an existing, selected cell may be deselected.
    /// </summary>
    public override bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && furnitureView.Selected;
    }
}
