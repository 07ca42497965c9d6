/*
 * Gives an abstract base for collection view data sources: subclasses must supply GetCell and
 * GetItemsCount, while the section count defaults to one and supplementary views to none. It
 * follows the standard dispose pattern, so a subclass releases its resources in an override of
 * Dispose(bool).
 */
using System;
using UnityEngine;

namespace UIKit {
	public abstract class UICollectionViewDataSource : IUICollectionViewDataSource, IDisposable {
		public abstract UICollectionViewCell GetCell(UICollectionView collectionView, IndexPath indexPath);

		public abstract int GetItemsCount(UICollectionView collectionView, int section);

		#region Construction and Destruction

		/// <summary>
		/// Runs only if Dispose was never called, passing false so managed objects are left alone.
		/// </summary>
		~UICollectionViewDataSource() {
			Dispose(false);
		}

		public void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool isDisposing) {
		}

		#endregion

		#region IUICollectionViewDataSourceImplementation

		#region Properties

		#endregion

		#region Methods

		/// <summary>
		/// Defaults to one section, like UICollectionViewSource.
		/// </summary>
		public virtual int NumberOfSections(UICollectionView collectionView) {
			return 1;
		}

		public virtual UICollectionReusableView GetViewForSupplementaryElement(UICollectionView collectionView,
		                                                                       String elementKind, IndexPath indexPath) {
			return null;
		}

		#endregion

		#endregion
	}
}
