/*
 * Runs the build-mode selection lifecycle. Selecting a cell flies the camera to the furniture,
 * makes it the camera selection, makes the other furniture transparent, puts its view model into
 * edit mode and spawns one FurnitureEditView that follows the furniture's bounds center.
 * Deselecting reverses each step and despawns the view. Unhighlighting despawns the view only once
 * its furniture is no longer selected. Both teardown paths remove the bounds-center listener,
 * clear the view's follow target and data context, and null CurrentEditView.
 */
using System;
using UIKit;
using UnityEngine;
using UnityEngine.Events;
using FollowTarget = UnityEngine.Transform;

public class BuildModeViewDelegate : FurnitureListViewDelegate
{
    /// <summary>
    /// Edit view of the furniture being edited, or null when none; it is tested through Unity's
    /// object-to-bool conversion, which also treats a destroyed view as false.
    /// </summary>
    FurnitureEditView CurrentEditView;

    public BuildModeViewDelegate(IUICollectionViewDelegate decoratee)
        : base(decoratee)
    {
    }

    /// <summary>
    /// Adapter matching the BoundsCenterChanged listener signature; the sender must be a
    /// FurnitureView or the cast throws.
    /// </summary>
    private void OnBoundsCenterChanged(object sender, EventArgs e = null)
    {
        FurnitureView furnitureView = (FurnitureView)sender;
        OnBoundsCenterChanged(furnitureView);
    }

    /// <summary>
    /// With a BoundsCenter transform the edit view follows it with zero offset; without one it
    /// follows ContentView raised 0.25 units on Y. Does nothing when there is no edit view.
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
    /// base forwards to the decoratee first, then the steps of ItemSelected are undone:
    /// transparency off, camera selection cleared, edit mode off.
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
            // The listener added in ItemSelected is removed from this cell, and the view is
            // detached from its target and view model before it is destroyed.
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

        // Build mode is the only mode delegate that moves the camera on selection; the move-mode
        // delegate skips this call.
        EvdaFen.Simulation.CameraController.Instance.FlyTo(furnitureView.ViewModel.Position, true);
        EvdaFen.Simulation.CameraController.Instance.Selection = furnitureView.gameObject;
        GameController.Instance.FurnitureService.SetOtherFurnituresTransparent(furnitureView, true);
        furnitureView.ViewModel.IsEdit = true;

        // Instantiated from the prefab named after the type under Views/WorldOverlay and parented
        // to the overlay camera.
        this.CurrentEditView = this.SpawnView<FurnitureEditView>();
        this.CurrentEditView.FurnitureView = furnitureView;

        furnitureView.BoundsCenterChanged.AddListener(OnBoundsCenterChanged);
        // Called once directly after subscribing so the view is placed at once instead of waiting
        // for the first bounds change.
        OnBoundsCenterChanged(furnitureView);

        this.CurrentEditView.DataContext = furnitureView.ViewModel;

        this.CurrentEditView.HighlightedView.SetActive(false);
        this.CurrentEditView.SelectedView.SetActive(true);
    }

    /// <summary>
    /// Unhighlight also removes the edit view of an item no longer selected, tearing down the same listener as deselection.
    /// </summary>
    public override void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemUnhighlighted(collectionView, indexPath);

        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);

        // Tears down only when there is an edit view whose furniture is gone or no longer
        // selected; if the edited furniture is still selected, the view survives the unhighlight.
        if (this.CurrentEditView && !(this.CurrentEditView.FurnitureView && this.CurrentEditView.FurnitureView.Selected))
        {
            // The listener is removed from the edit view's own furniture, which need not be the
            // cell that was just unhighlighted.
            if (this.CurrentEditView.FurnitureView)
                this.CurrentEditView.FurnitureView.BoundsCenterChanged.RemoveListener(OnBoundsCenterChanged);
            this.CurrentEditView.Follow.Target = null;
            this.CurrentEditView.DataContext = null;
            this.DespawnView(this.CurrentEditView.gameObject);
            this.CurrentEditView = null;
        }
    }

    /// <summary>
    /// Only an existing cell that is not yet selected may be selected; a null view converts to
    /// false.
    /// </summary>
    public override bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && !furnitureView.Selected;
    }

    /// <summary>
    /// Mirror of ShouldSelectItem: only an existing, currently selected cell may be deselected.
    /// </summary>
    public override bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && furnitureView.Selected;
    }
}
