/*
 * Interprets gestures in normal mode. A tap on empty space clears the selection. A tap on
 * furniture either runs its view-model action or selects it. A long press past the long-press
 * duration on an unhighlighted piece clears the selection and highlights it, which arms a hold.
 * Continuing to hold the highlighted, unselected piece then fills the delegate's progress bar, and
 * when the hold completes it asks for the furniture collection to switch to move mode. Both
 * durations are read once from recognizers on the camera controller and cached.
 */
using System;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using UIKit;
using UnityEngine;

public class NormalModeGestureBehaviour : FurnitureListViewGestureBehaviour<NormalModeViewDelegate>
{
    public NormalModeGestureBehaviour(UICollectionView collectionView)
        : base(collectionView)
    {
    }
    
    /// <summary>
    /// Only an ended tap that resolves to no furniture clears the selection; unlike move and stock
    /// modes, no mode-change message is published.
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

        if (gesture.State == GestureRecognitionState.Ended)
        {
            // When the delegate allows an action it is performed instead of a selection; a null
            // action is passed both times.
            IndexPath indexPath = CollectionView.IndexPathForCell(furnitureView);
            if (Delegate.CanPerformAction(CollectionView, null, indexPath, this))
            {
                Delegate.PerformAction(CollectionView, null, indexPath, this);
            }
            else
            {
                CollectionView.SelectItem(indexPath, true, Vector2.zero, true);
            }
        }
    }

    /// <summary>
    /// Null until LongPressDuration is first read.
    /// </summary>
    float? longPressDuration;

    /// <summary>
    /// On first access, reads Duration from the LongPressRecognizer on the camera controller and
    /// caches it; later reads return the cached value.
    /// </summary>
    float LongPressDuration
    {
        get
        {
            if ( longPressDuration == null )
            {
                var longPressRecognizer = EvdaFen.Simulation.CameraController.Instance.GetComponent<LongPressRecognizer>();
                longPressDuration = longPressRecognizer.Duration;
            }
            
            return longPressDuration.Value;
        }
    }
    
    float? holdPressDuration;

    /// <summary>
    /// Lazily cached the same way, from the HoldPressRecognizer's Duration.
    /// </summary>
    float HoldPressDuration
    {
        get
        {
            if (holdPressDuration == null)
            {
                var hoidPressRecognizer = EvdaFen.Simulation.CameraController.Instance.GetComponent<HoldPressRecognizer>();
                holdPressDuration = hoidPressRecognizer.Duration;
            }
            
            return holdPressDuration.Value;
        }
    }

    /// <summary>
    /// Set while a hold reports InProgress and cleared when it ends or fails.
    /// </summary>
    bool holdPressInProgress;

    public override void OnFingerHoldPress(HoldPressGesture gesture)
    {
        GameObject selection = gesture.Selection;
        if (selection == null)
        {
            return;
        }

        // Uses the nearest FurnitureView without following Attachment links, unlike the tap
        // handlers.
        FurnitureView furnitureView = selection.GetComponentInParent<FurnitureView>();
        if (furnitureView == null)
        {
            return;
        }
        
        // This branch covers a piece that a previous long press has already highlighted but that
        // is not selected.
        if (!furnitureView.Selected && furnitureView.Highlighted)
        {
            if (gesture.State == GestureRecognitionState.InProgress)
            {
                if (!holdPressInProgress)
                {
                    holdPressInProgress = true;
                }
                
                // Maps the time between the long-press mark and the hold-press mark onto 0..1,
                // clamped. For example, with long 0.5 s, hold 1.5 s and elapsed 1.0 s the result
                // is 0.5/1.0 = 0.5; an elapsed 0.3 s gives a negative ratio clamped to 0.
                Delegate.ShowProgress(Mathf.InverseLerp(0.0f, 1.0f, (gesture.ElapsedTime - LongPressDuration) / (HoldPressDuration - LongPressDuration)));
            }
            else if (gesture.State == GestureRecognitionState.Ended)
            {
                holdPressInProgress = false;
                
                IndexPath indexPath = CollectionView.IndexPathForCell(furnitureView);
                // The cell is unhighlighted before the move-mode message carrying FurnitureNew is
                // published.
                CollectionView.UnhighlightItem(indexPath, false, true, false);
                
                Publish(FurnitureCollectionViewChangeModeMessage.ChangeToMoveMode(this, furnitureView.FurnitureNew));
            }
            else if (gesture.State == GestureRecognitionState.Failed)
            {
                // A failed hold only removes the highlight, with no mode change.
                holdPressInProgress = false;
                
                IndexPath indexPath = CollectionView.IndexPathForCell(furnitureView);
                CollectionView.UnhighlightItem(indexPath, false, true, false);
            }
        }
        else if (!furnitureView.Highlighted && LongPressDuration < gesture.ElapsedTime && gesture.State == GestureRecognitionState.InProgress)
        {
            foreach (IndexPath indexPath in CollectionView.IndexPathsForSelectedItems)
            {
                CollectionView.DeselectItem(indexPath, true, true);
            }

            CollectionView.HighlightItem(CollectionView.IndexPathForCell(furnitureView), false, Vector2.zero, true);
            Delegate.ShowProgress(0.0f);
        }
    }
}
