namespace UIKit {
	/// <summary>
	/// One object serving as both data source and delegate.
	/// </summary>
	public interface IUICollectionViewSource : IUICollectionViewDataSource, IUICollectionViewDelegate {
	}
}
