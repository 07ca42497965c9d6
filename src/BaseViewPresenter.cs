using Cirrious.MvvmCross.Unity.Platform;
using Cirrious.MvvmCross.Unity.Views.Presenters;

/// <summary>
/// The game's presenter: tab bar aware, with modal support.
/// </summary>
public class BaseViewPresenter : MvxModalTabBarNavSupportUnityViewPresenter
{
	public BaseViewPresenter(IMvxApplicationDelegate applicationDelegate)
		: base(applicationDelegate)
	{
	}
}
