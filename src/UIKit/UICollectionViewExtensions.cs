/*
 * Looks up a cell's component by item index, using indexPath.Index into ChildList and ignoring
 * sections.
 */
using UnityEngine;

namespace UIKit {
	public static class UICollectionViewExtensions {
		public static T CellForItem<T>(this UICollectionView collectionView, IndexPath indexPath) where T : Component {
			var go = collectionView.ChildList[indexPath.Index];
			return go.GetComponent<T>();
		}
	}
}
