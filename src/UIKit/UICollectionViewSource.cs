/*
 * Combines a collection view data source and delegate in one disposable class with defaults
 * throughout: no items, no cells, one section, and a delegate that allows every action and ignores
 * every event. A subclass overrides GetItemsCount and GetCell to show content, plus any delegate
 * method it needs.
 */
using System;

namespace UIKit {
	public class UICollectionViewSource : IUICollectionViewSource, IDisposable, IUICollectionViewDataSource, IUICollectionViewDelegate {
		#region Construction and Destruction

		/// <summary>
		/// Finalizer path of the standard dispose pattern; it passes false because other managed
		/// objects may already have been finalized.
		/// </summary>
		~UICollectionViewSource() {
			Dispose(false);
		}

		/// <summary>
		/// Explicit disposal runs the cleanup with true and then stops the finalizer from running
		/// it a second time.
		/// </summary>
		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing) {
		}

		#endregion

		#region IUICollectionViewDataSourceImplementation

		/// <summary>
		/// Returns zero items by default; an override that returns a positive count also needs a
		/// GetCell override, since the base one returns null.
		/// </summary>
		public virtual int GetItemsCount(UICollectionView collectionView, int section) {
			return 0;
		}

		public virtual UICollectionViewCell GetCell(UICollectionView collectionView, IndexPath indexPath) {
			return null;
		}

		/// <summary>
		/// One section by default, like UICollectionViewDataSource.
		/// </summary>
		public virtual int NumberOfSections(UICollectionView collectionView) {
			return 1;
		}

		#endregion

		#region IUICollectionViewDelegateImplementation

		public virtual bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender) {
			return true;
		}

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

		public virtual void CellDisplayingEnded(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath) {
		}

		#endregion
	}
}
