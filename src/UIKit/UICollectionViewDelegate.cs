/*
 * Supplies a permissive default delegate for a collection view: every Should query and
 * CanPerformAction answers true, and every event callback does nothing. Subclasses override only
 * the callbacks they care about.
 */
using System;
using UnityEngine;

namespace UIKit {
	public class UICollectionViewDelegate : IUICollectionViewDelegate {
		#region IUICollectionViewDelegateImplementation

		#region Methods

		/// <summary>
		/// Returning true here and in the Should methods means highlighting, selection,
		/// deselection, menus and actions are all allowed unless an override says otherwise.
		/// </summary>
		public virtual bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath,
		                                     object sender) {
			return true;
		}

		/// <summary>
		/// Empty bodies make the notifications optional, so an override need not call the base
		/// method.
		/// </summary>
		public virtual void ItemDeselected(UICollectionView collectionView, IndexPath indexPath) {
		}

		public virtual void ItemHighlighted(UICollectionView collectionView, IndexPath indexPath) {
		}

		public virtual void ItemSelected(UICollectionView collectionView, IndexPath indexPath) {
		}

		public virtual void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath) {
		}

		public virtual void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender) {
		}

		public virtual bool ShouldShowMenu(UICollectionView collectionView, IndexPath indexPath) {
			return true;
		}

		public virtual bool ShouldHighlightItem(UICollectionView collectionView, IndexPath indexPath) {
			return true;
		}

		public virtual bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath) {
			return true;
		}

		public virtual bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath) {
			return true;
		}

		public virtual void WillDisplayCell(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath) {
		}

		public virtual void CellDisplayingEnded(UICollectionView collectionView, UICollectionViewCell cell,
		                                        IndexPath indexPath) {
		}

		#endregion

		#endregion
	}
}
