using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;

/// <summary>
/// A view controller whose view model loads from the network: follows the view model's load status.
/// </summary>
public abstract class BaseNetworkViewController<TViewModel> : BaseViewController<TViewModel> where TViewModel : BaseNetworkViewModel
{
	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.LoadStatus, (s, e) => OnLoadStatusChanged(ViewModel.LoadStatus)));
		if (CanRegisterClubPanel)
			GameController.Instance.RegisterClubPanel(ViewModel);
	}

	protected override void Dispose(bool disposing)
	{
		if (disposing && CanRegisterClubPanel && GameController.Instance != null)
			GameController.Instance.UnregisterClubPanel(ViewModel);
		base.Dispose(disposing);
	}

	public virtual bool CanRegisterClubPanel
	{
		get { return true; }
	}

	protected virtual void OnLoadStatusChanged(LoadingStatus status)
	{
	}
}
