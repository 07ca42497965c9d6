/*
 * A collection source that, on selection, fetches the selected cell, casts it to SlotElementView
 * and passes its AnimatedSlot to the callback given at construction.
 */
using System;
using UIKit;

using Cirrious.MvvmCross.Binding.Unity.Views;

using UnityEngine;

class SlotListViewSource : MvxCollectionViewSource {
  
  Action<AnimatedSlot> OnSlotSelected;
  
  public SlotListViewSource (UICollectionView collectionView, Action<AnimatedSlot> onSlotSelected) : base(collectionView) {
    this.OnSlotSelected = onSlotSelected;
  }
  
  public override void ItemSelected( UICollectionView collectionView, IndexPath indexPath ) {
    SlotElementView view = (SlotElementView)collectionView.CellForItem(indexPath);
    OnSlotSelected(view.AnimatedSlot);
  }
}
