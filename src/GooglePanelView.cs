/*
 * Presents a panel of leaderboard, achievement, sign-in/out and close buttons whose clicks run
 * view-model commands, and shows exactly one of the sign-in and sign-out labels depending on
 * whether the player is signed in. A weak subscription to the view model's Active property shows
 * or hides the window background and, two frames later, asks the view model to display its Google
 * function.
 */
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.CrossCore.Converters;


[MvxUnityView("Views/UI/GooglePanelView")]
public class GooglePanelView : BaseViewController<GooglePanelViewModel>, IMvxModalUnityView
{
	public UIButton LeaderboardButton;
	public UIButton AchievementButton;
	public UIButton SignInOutButton;
	public UIButton CloseButton;
	public UILabel SignInLabel;
	public UILabel SignOutLabel;
	public UISprite WindowBgLabel;

	protected override void ViewDidLoad()
	{
		base.ViewDidLoad();

		var bindingSet = this.CreateBindingSet<GooglePanelView, GooglePanelViewModel>();
			
		bindingSet.Bind(LeaderboardButton).To(vm => vm.ShowLeaderboardCommand);
		bindingSet.Bind(AchievementButton).To(vm => vm.ShowAchievementCommand);
		bindingSet.Bind(SignInOutButton).To(vm => vm.SignInOutCommand);
		bindingSet.Bind(CloseButton).To(vm => vm.CloseCommand);
		// Not inverts IsSignedIn, so this label shows only while signed out and the next one only
		// while signed in.
		bindingSet.Bind(SignInLabel.gameObject).For("active").To(vm => vm.IsSignedIn).WithConversion(Converters.Not, null);;
		bindingSet.Bind(SignOutLabel.gameObject).For("active").To(vm => vm.IsSignedIn);;
		bindingSet.Apply();

		// The subscription is registered with AddDisposable so it is released along with the view.
		AddDisposable(ViewModel.WeakSubscribe(() => ViewModel.Active, fom)); 
	}

	/// <summary>
	/// Waiting for two end-of-frames lets the panel's visibility change settle before the view
	/// model call runs.
	/// </summary>
	private System.Collections.IEnumerator _delayTriggerGoogleFunctions(){
		yield return new UnityEngine.WaitForEndOfFrame();
		yield return new UnityEngine.WaitForEndOfFrame();
		ViewModel.DisplayGoogleFunction();
	}

	/// <summary>
	/// Runs on every Active change, whether it turns true or false, so the delayed call also fires
	/// when the panel deactivates.
	/// </summary>
	void fom (object s, System.ComponentModel.PropertyChangedEventArgs e) {
		WindowBgLabel.gameObject.SetActive(ViewModel.Active);
		StartCoroutine(_delayTriggerGoogleFunctions());
	}	

	
}
