using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;

/// <summary>
/// A view controller whose view model loads from the network: follows the view model's load status.
/// </summary>
public abstract class BaseNetworkViewController<TViewModel> : BaseViewController<TViewModel> where TViewModel : BaseNetworkViewModel
{
	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();
		// One held outside the presenter gets its view model from its owner later.
		this.DelayBind(() =>
		{
			AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.LoadStatus, (s, e) => OnLoadStatusChanged(ViewModel.LoadStatus)));
			if (CanRegisterClubPanel)
				GameController.Instance.RegisterClubPanel(ViewModel);
		});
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

	/// <summary>The catcher behind the panel that takes the touches outside it.</summary>
	public UIWidget BlockArea;

	/// <summary>
	/// Stretches the block area over the screen less the given margins, counted as widget anchors
	/// are: left and bottom inwards from their edges, right and top outwards (negative is inwards).
	/// </summary>
	protected void SetBlockArea(UIWidget area, int left, int bottom, int right, int top)
	{
		if (area == null)
			return;
		area.width = Screen.width - left + right;
		area.height = Screen.height - bottom + top;
		area.transform.localPosition = new Vector3((left + right) / 2f, (bottom + top) / 2f, 0f);
	}
}
