/*
 * Attaches a FurnitureStockPopover to a cell while it is selected in stock mode and runs the view
 * model's StockCommand as the cell's action. Unlike the other mode delegates, it keeps no field of
 * its own: the popover reference is stored on the FurnitureView, so each selected cell holds its
 * own.
 */
using System;
using UIKit;
using UnityEngine;
using UnityEngine.Events;
using FollowTarget = UnityEngine.Transform;

public class StockModeViewDelegate : FurnitureListViewDelegate
{
    public StockModeViewDelegate(IUICollectionViewDelegate decoratee)
        : base(decoratee)
    {
    }
    
    public override void ItemDeselected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemDeselected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);

        // Despawns the popover only if the cell has one, and clears the cell's reference in every
        // case.
        FurnitureStockPopover furnitureStockPopover = furnitureView.FurnitureStockPopover;
        if (furnitureStockPopover)
        {
            furnitureStockPopover.Follow.Target = null;
            furnitureStockPopover.DataContext = null;
            this.DespawnView(furnitureStockPopover.gameObject);
            furnitureStockPopover = null;
        }
        
        furnitureView.FurnitureStockPopover = null;
    }
    
    public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
    {
        base.ItemSelected(collectionView, indexPath);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        FurnitureStockPopover furnitureStockPopover = this.SpawnView<FurnitureStockPopover>();

        furnitureView.FurnitureStockPopover = furnitureStockPopover;
        furnitureStockPopover.DataContext = furnitureView.ViewModel;
        // Positioned once here, on BoundsTop with zero offset or on ContentView 0.25 units up; no
        // bounds listener is added, so later BoundsTop changes do not move it.
        furnitureStockPopover.Follow.Offset = !furnitureView.BoundsTop ? new Vector3(0.0f, 0.25f, 0.0f) : Vector3.zero;
        furnitureStockPopover.Follow.Target = !furnitureView.BoundsTop ? furnitureView.ContentView : (FollowTarget)furnitureView.BoundsTop;
    }
    
    /// <summary>
    /// Allows the stock action only for an existing, selected cell.
    /// </summary>
    public override bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender)
    {
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        return furnitureView && furnitureView.Selected;
    }
    
    /// <summary>
    /// Forwards to the decoratee first, then executes StockCommand with a null parameter.
    /// </summary>
    public override void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender)
    {
        base.PerformAction(collectionView, action, indexPath, sender);
        
        FurnitureView furnitureView = this.GetFurnitureViewByIndexPath(collectionView, indexPath);
        
        furnitureView.ViewModel.StockCommand.Execute(null);
    }
}
