/*
 * Shared base for the mode gesture behaviours. It exposes the collection view's delegate typed for
 * the mode, publishes messages through the MvvmCross messenger, and resolves a hit object to
 * furniture.
 */
using System;
using UnityEngine;
using UIKit;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Plugins.Messenger;

public abstract class FurnitureListViewGestureBehaviour<TDelegate> : CollectionViewGestureBehaviour where TDelegate : FurnitureListViewDelegate
{
    public FurnitureListViewGestureBehaviour(UICollectionView collectionView) : base(collectionView)
    {
        
    }    
    
    public TDelegate Delegate
    {
        get
        {
            // The cast throws if the collection view's delegate is not a TDelegate.
            return (TDelegate)CollectionView.Delegate;
        }
    }
    
    protected void Publish<TMessage>(TMessage message) where TMessage : MvxMessage
    {
        Mvx.Resolve<IMvxMessenger>().Publish(message);
    }
    
    /// <summary>
    /// Starts at the nearest FurnitureView on or above selection and follows Attachment links to
    /// the end of the chain; if A is attached to B and B has no attachment, the result is B.
    /// Returns null if no FurnitureView is found.
    /// </summary>
    protected FurnitureView GetFinalFurnitureView(GameObject selection)
    {
        FurnitureView furnitureView = selection.GetComponentInParent<FurnitureView>();
        
        while(furnitureView != null && furnitureView.Attachment != null)
        {
            furnitureView = furnitureView.Attachment;
        }
        
        return furnitureView;
    }
}
