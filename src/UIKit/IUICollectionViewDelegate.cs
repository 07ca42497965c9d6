/*
 * Callbacks a collection view makes for highlighting, selecting, deselecting, the edit menu and
 * cell display. The Should methods return whether the matching step may go ahead. The Item and
 * Cell methods report a step that has happened or is about to. The action parameters are typed
 * Action, which this file's using System directive resolves.
 */
using System;

namespace UIKit {
	public interface IUICollectionViewDelegate {
		bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender);
		void ItemDeselected(UICollectionView collectionView, IndexPath indexPath);
		void ItemHighlighted(UICollectionView collectionView, IndexPath indexPath);
		void ItemSelected(UICollectionView collectionView, IndexPath indexPath);
		void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath);
		void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender);
		bool ShouldShowMenu(UICollectionView collectionView, IndexPath indexPath);
		bool ShouldHighlightItem(UICollectionView collectionView, IndexPath indexPath);
		bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath);
		bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath);
		void WillDisplayCell(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath);
		void CellDisplayingEnded(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath);
	}
}
