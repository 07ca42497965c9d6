/*
 * Base delegate for the furniture collection view. It wraps another IUICollectionViewDelegate and
 * forwards each callback it overrides to it, and it gives every displayed cell a
 * FurnitureActionPopover that stays above the furniture through a BoundsTopChanged listener. The
 * popover is removed when the cell stops displaying. Mode subclasses call base first in their
 * overrides so the wrapped delegate still sees each event, then use SpawnView, DespawnView and
 * GetFurnitureViewByIndexPath to manage their own overlays.
 */
using System;
using UIKit;
using UnityEngine;
using UnityEngine.Events;
using FollowTarget = UnityEngine.Transform;

public class FurnitureListViewDelegate : UICollectionViewDelegate
{
    /// <summary>
    /// Wrapped delegate that receives every forwarded callback; set once in the constructor.
    /// </summary>
    protected IUICollectionViewDelegate Decoratee;
    
    protected Camera WorldOverlayCamera;
    
    public FurnitureListViewDelegate(IUICollectionViewDelegate decoratee)
    {
        this.Decoratee = decoratee;
        // The overlay camera is looked up once here, and the result is used without a check, so an
        // object tagged WorldOverlayCamera must exist when the delegate is created.
        WorldOverlayCamera = GameObject.FindGameObjectWithTag("WorldOverlayCamera").GetComponent<Camera>();
    }
    
    /// <summary>
    /// Loads the prefab at Views/WorldOverlay/ plus the type's simple name (FurnitureEditView gives
    /// Views/WorldOverlay/FurnitureEditView), instantiates it as a child of the overlay camera and
    /// returns its T component.
    /// </summary>
    protected T SpawnView<T>() where T : BaseView
    {
        GameObject spawned = GameObject.Instantiate(Resources.Load<GameObject>("Views/WorldOverlay/" + typeof(T).Name)) as GameObject;
        spawned.transform.parent = WorldOverlayCamera.transform;
        spawned.transform.localPosition = Vector3.one;
        spawned.transform.localRotation = Quaternion.identity;
        spawned.transform.localScale = Vector3.one;
        return spawned.GetComponent<T>();
    }
    
    /// <summary>
    /// Callers clear the view's Follow target and DataContext before handing it here to be
    /// destroyed.
    /// </summary>
    protected void DespawnView(GameObject go)
    {
        GameObject.Destroy(go);
    }
    
    private void OnBoundsTopChanged(object sender, EventArgs e = null)
    {
        FurnitureView furnitureView = (FurnitureView)sender;
        OnBoundsTopChanged(furnitureView);
    }
    
    /// <summary>
    /// Same anchoring rule the mode delegates use: follow BoundsTop with zero offset, or
    /// ContentView 0.25 units up when BoundsTop is missing. Skips cells without a popover.
    /// </summary>
    private void OnBoundsTopChanged(FurnitureView furnitureView)
    {
        if (furnitureView.FurnitureActionPopover)
        {
            furnitureView.FurnitureActionPopover.Follow.Offset     = !furnitureView.BoundsTop ? new Vector3(0.0f, 0.25f, 0.0f) : Vector3.zero;
            furnitureView.FurnitureActionPopover.Follow.Target = !furnitureView.BoundsTop ? furnitureView.ContentView : (FollowTarget)furnitureView.BoundsTop;
        }
    }
    
    /// <summary>
    /// Forwards to the decoratee, then attaches a new popover; every cell is assumed to be a
    /// FurnitureView.
    /// </summary>
    public override void WillDisplayCell(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath)
    {
        this.Decoratee.WillDisplayCell(collectionView, cell, indexPath);
        
        FurnitureView furnitureView = (FurnitureView)cell;
        
        FurnitureActionPopover furnitureActionPopover = this.SpawnView<FurnitureActionPopover>();
        
        furnitureView.FurnitureActionPopover = furnitureActionPopover;
        furnitureView.BoundsTopChanged.AddListener(OnBoundsTopChanged);
        // The direct call places the popover before any bounds change fires.
        OnBoundsTopChanged(furnitureView);
        
        furnitureActionPopover.DataContext = furnitureView.ViewModel;
    }
    
    public override void CellDisplayingEnded(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath)
    {
        this.Decoratee.CellDisplayingEnded(collectionView, cell, indexPath);
        
        FurnitureView furnitureView = (FurnitureView)cell;
        
        FurnitureActionPopover furnitureActionPopover = furnitureView.FurnitureActionPopover;
        
        // Teardown runs only when the cell still holds a popover.
        if (furnitureActionPopover)
        {
            furnitureView.BoundsTopChanged.RemoveListener(OnBoundsTopChanged);
            furnitureActionPopover.Follow.Target = null;
            furnitureActionPopover.DataContext = null;
            this.DespawnView(furnitureActionPopover.gameObject);
            furnitureActionPopover = null;
        }
        
        // The cell's own end-of-display handling runs after its popover has been removed.
        furnitureView.CellDisplayingEnded();
    }
    
    public override void ItemHighlighted(UICollectionView collectionView, IndexPath indexPath)
    {
        this.Decoratee.ItemHighlighted(collectionView, indexPath);
    }
    
    public override void ItemDeselected(UICollectionView collectionView, IndexPath indexPath)
    {
        this.Decoratee.ItemDeselected(collectionView, indexPath);
    }
    
    public override void ItemSelected(UICollectionView collectionView, IndexPath indexPath)
    {
        this.Decoratee.ItemSelected(collectionView, indexPath);
    }
    
    public override void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath)
    {
        this.Decoratee.ItemUnhighlighted(collectionView, indexPath);
    }
    
    public override void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender)
    {
        this.Decoratee.PerformAction(collectionView, action, indexPath, sender);
    }
    
    /// <summary>
    /// Returns the cell at indexPath, or null when Index is not below ChildList.Count; for example,
    /// with 3 children an Index of 3 gives null. The cast throws if the cell is not a
    /// FurnitureView.
    /// </summary>
    protected FurnitureView GetFurnitureViewByIndexPath(UICollectionView collectionView, IndexPath indexPath)
    {
        if (collectionView.ChildList.Count > indexPath.Index)
        {
            return (FurnitureView)collectionView.CellForItem(indexPath);
        }
        else
        {
            return null;
        }
    }    
}
