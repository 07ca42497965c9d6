/*
 * Handles taps in stock mode. A tap that hits no furniture clears the selection and returns both
 * the furniture and character collections to normal mode, while an ended tap on already-selected
 * furniture asks the delegate to run its stock action.
 */
using System;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using UIKit;
using UnityEngine;

public class StockModeGestureBehaviour : FurnitureListViewGestureBehaviour<StockModeViewDelegate>
{
    public StockModeGestureBehaviour(UICollectionView collectionView)
        : base(collectionView)
    {
    }

    /// <summary>
    /// Returns early when the hit resolves to furniture, so only taps on empty space leave stock
    /// mode.
    /// </summary>
    public override void OnCameraTap(Gesture gesture)
    {
        if (gesture.State == GestureRecognitionState.Ended)
        {
            var selection = gesture.Selection;
            if (selection != null)
            {
                FurnitureView furnitureView = GetFinalFurnitureView(selection);
                
                if (furnitureView != null)
                {
                    return;
                }
            }
            
            foreach (IndexPath indexPath in CollectionView.IndexPathsForSelectedItems)
            {
                CollectionView.DeselectItem(indexPath, true, true);
            }

            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        }
    }

    public override void OnFingerTap(TapGesture gesture)
    {
        GameObject selection = gesture.Selection;
        if (selection == null)
        {
            return;
        }
        
        FurnitureView furnitureView = GetFinalFurnitureView(selection);
        
        if(furnitureView == null)
        {
            return;
        }

        // Taps on unselected furniture are ignored in every gesture state, so this handler never
        // selects anything.
        if (!furnitureView.Selected)
        {
            return;
        }
                
        if (gesture.State == GestureRecognitionState.Ended)
        {
            IndexPath indexPath = CollectionView.IndexPathForCell(furnitureView);
            // The delegate allows the action only for a selected cell, which matches the check
            // above; nothing else happens when it refuses.
            if (Delegate.CanPerformAction(CollectionView, null, indexPath, this))
            {
                Delegate.PerformAction(CollectionView, null, indexPath, this);

            }
        }
    }
}
