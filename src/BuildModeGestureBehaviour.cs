/*
 * Build-mode gesture behaviour that adds no gesture handling of its own beyond the shared
 * furniture-list base.
 */
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.CrossCore;
using UIKit;
using UnityEngine;

public class BuildModeGestureBehaviour : FurnitureListViewGestureBehaviour<BuildModeViewDelegate>
{
    public BuildModeGestureBehaviour(UICollectionView collectionView)
        : base(collectionView)
    {
    }
}
