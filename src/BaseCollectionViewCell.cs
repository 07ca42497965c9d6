/// <summary>
/// The game's collection view cell with a typed view model; the disposables and messenger
/// helpers come from the studio's cell.
/// </summary>
public abstract class BaseCollectionViewCell<TViewModel> : EvdaFen.MvvmCross.Binding.Unity.Views.BaseCollectionViewCell<TViewModel>
	where TViewModel : class, Cirrious.MvvmCross.ViewModels.IMvxViewModel
{
}

/// <summary>
/// The game's untyped collection view cell.
/// </summary>
public abstract class BaseCollectionViewCell : EvdaFen.MvvmCross.Binding.Unity.Views.BaseCollectionViewCell
{
}
