/*
 * Supplies a collection view with its item count per section and each cell.
 */
namespace UIKit {
	public interface IUICollectionViewDataSource {
		int GetItemsCount(UICollectionView collectionView, int section);
		UICollectionViewCell GetCell(UICollectionView collectionView, IndexPath indexPath);
	}
}
