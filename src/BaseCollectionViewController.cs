using Cirrious.MvvmCross.ViewModels;
using UIKit;

/// <summary>
/// A view controller showing a collection view; the collection view's controller is this one.
/// </summary>
public abstract class BaseCollectionViewController<TViewModel> : BaseViewController<TViewModel> where TViewModel : class, IMvxViewModel
{
	public UICollectionView CollectionView;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		if (CollectionView != null)
			CollectionView.ViewController = this;
	}
}
