/*
 * Handles taps in move mode. A camera tap that hits no furniture, or an ended finger tap on
 * furniture, clears the selection and publishes messages that return both the furniture and
 * character collections to normal mode.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using UIKit;
using UnityEngine;

public class MoveModeGestureBehaviour : FurnitureListViewGestureBehaviour<MoveModeViewDelegate>
{
    public MoveModeGestureBehaviour(UICollectionView collectionView)
        : base(collectionView)
    {
    }

    /// <summary>
    /// Acts only once the gesture has ended, and returns early when the hit resolves to furniture,
    /// so only taps on empty space leave move mode here.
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
            
            // Every current selection is cleared before the mode change is announced.
            foreach (IndexPath indexPath in CollectionView.IndexPathsForSelectedItems)
            {
                CollectionView.DeselectItem(indexPath, true, true);
            }
            
            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        }
    }

    /// <summary>
    /// Unlike OnCameraTap, the null checks come before the state check, so taps on nothing or on
    /// non-furniture are ignored in every state.
    /// </summary>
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

        if (gesture.State == GestureRecognitionState.Ended)
        {
            // Selection is cleared only when the tapped furniture is itself selected, but the mode
            // change is published either way.
            if (furnitureView.Selected)
            {
                foreach (IndexPath indexPath in CollectionView.IndexPathsForSelectedItems)
                {
                    CollectionView.DeselectItem(indexPath, true, true);
                }
            }
            
            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
        }
    }
}
