/*
 * Acts as a view controller that owns a UICollectionView and implements the collection view's data
 * source and delegate interfaces by passing every call straight on to the collection view's own
 * DataSource and Delegate objects. On load it registers itself as the collection view's
 * ViewController. Subclasses override single virtual methods to answer a call themselves instead
 * of forwarding it.
 */
using System;
using UnityEngine;

namespace UIKit {
	public class UICollectionViewController : UIViewController, IUICollectionViewDataSource, IUICollectionViewDelegate, IUICollectionViewSource {
		public UICollectionView CollectionView;
		public bool ClearSelectionOnViewWillAppear = true;

		#region Construction

		/// <summary>
		/// Runs the base load first, then links the collection view back to this controller; with
		/// no CollectionView assigned, the link is skipped.
		/// </summary>
		protected override void ViewDidLoad() {
			base.ViewDidLoad();
			if (CollectionView != null)
				CollectionView.ViewController = this;
		}

		/// <summary>
		/// Only calls the base implementation, leaving an override point for subclasses.
		/// </summary>
		protected override void LoadView() {
			base.LoadView();
		}

		#endregion

		#region IUICollectionViewDataSourceImplementation

		/// <summary>
		/// Passes the call on unchanged, so collectionView.DataSource must be set and must be an
		/// object other than this controller, or the call would come back here and repeat without
		/// end.
		/// </summary>
		public virtual UICollectionViewCell GetCell(UICollectionView collectionView, IndexPath indexPath) {
			return collectionView.DataSource.GetCell(collectionView, indexPath);
		}

		public virtual int GetItemsCount(UICollectionView collectionView, int section) {
			return collectionView.DataSource.GetItemsCount(collectionView, section);
		}


		#endregion

		#region IUICollectionViewDelegateImplementation

		/// <summary>
		/// Every delegate method below follows the same rule: it returns or performs whatever
		/// collectionView.Delegate does, and a null Delegate throws a NullReferenceException.
		/// </summary>
		public virtual bool CanPerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender) {
			return collectionView.Delegate.CanPerformAction(collectionView, action, indexPath, sender);
		}

		public virtual void ItemDeselected(UICollectionView collectionView, IndexPath indexPath) {
			collectionView.Delegate.ItemDeselected(collectionView, indexPath);
		}

		public virtual void ItemHighlighted(UICollectionView collectionView, IndexPath indexPath) {
			collectionView.Delegate.ItemHighlighted(collectionView, indexPath);
		}

		public virtual void ItemSelected(UICollectionView collectionView, IndexPath indexPath) {
			collectionView.Delegate.ItemSelected(collectionView, indexPath);
		}

		public virtual void ItemUnhighlighted(UICollectionView collectionView, IndexPath indexPath) {
			collectionView.Delegate.ItemUnhighlighted(collectionView, indexPath);
		}

		public virtual void PerformAction(UICollectionView collectionView, Action action, IndexPath indexPath, object sender) {
			collectionView.Delegate.PerformAction(collectionView, action, indexPath, sender);
		}

		public virtual bool ShouldShowMenu(UICollectionView collectionView, IndexPath indexPath) {
			return collectionView.Delegate.ShouldShowMenu(collectionView, indexPath);
		}

		public virtual bool ShouldHighlightItem(UICollectionView collectionView, IndexPath indexPath) {
			return collectionView.Delegate.ShouldHighlightItem(collectionView, indexPath);
		}

		public virtual bool ShouldSelectItem(UICollectionView collectionView, IndexPath indexPath) {
			return collectionView.Delegate.ShouldSelectItem(collectionView, indexPath);
		}

		public virtual bool ShouldDeselectItem(UICollectionView collectionView, IndexPath indexPath) {
			return collectionView.Delegate.ShouldDeselectItem(collectionView, indexPath);
		}

		public virtual void WillDisplayCell(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath) {
			collectionView.Delegate.WillDisplayCell(collectionView, cell, indexPath);
		}

		public virtual void CellDisplayingEnded(UICollectionView collectionView, UICollectionViewCell cell, IndexPath indexPath) {
			collectionView.Delegate.CellDisplayingEnded(collectionView, cell, indexPath);
		}

		#endregion
	}
}
