/*
 * Drives a boost panel: ViewDidLoad binds labels, buttons and visibility flags to the view model
 * and its user data service, then listens for FakeRemainingTime changes. Each change runs
 * PlayAnimation, which tweens a number over four seconds and passes each step to ToTimer to render
 * it as text on the animation label.
 */
using System;
using UnityEngine;
using DG.Tweening;
using Cirrious.MvvmCross.Unity.Views;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.CrossCore.WeakSubscription;

[MvxUnityView ("Views/UI/BoostUpPanelView")]
public class BoostUpPanelView : BaseCollectionViewController<BoostUpPanelViewModel>
{

	public UILabel TitleLabel;
	public UILabel BoostDescriptionLabel;
	public UILabel BoostGemActionLabel;
	public UILabel BoostGemAmountLabel;
	public UILabel SoldOutBoostTimerLabel;
	public UILabel TipsBoostTimerLabel;
	public UILabel TipsBoostAnimationLabel;
	public GameObject TimerRunningGroup;
	public GameObject TimerIdleGroup;
	public UIButton ShowVedioAdsButton;
	public UIButton BoostGemButton;

	protected override void ViewDidLoad ()
	{
		base.ViewDidLoad ();
		var bindingSet = this.CreateBindingSet<BoostUpPanelView, BoostUpPanelViewModel> ();

		bindingSet.Bind (ShowVedioAdsButton)
			.To (vm => vm.ShowVedioAdsCommand);

		bindingSet.Bind (BoostGemButton)
			.To (vm => vm.BoostByGemCommand);

		bindingSet.Bind (TitleLabel)
			.To (vm => vm.Title);

		bindingSet.Bind (BoostDescriptionLabel)
			.To (vm => vm.BoostDescription);

		bindingSet.Bind (BoostGemActionLabel)
			.To (vm => vm.BoostGemActionText);

		bindingSet.Bind (BoostGemAmountLabel)
			.To (vm => vm.BoostGemAmountText);

		bindingSet.Bind (TipsBoostTimerLabel)
			.To (vm => vm.UserDataService.TipsBoosterRemainTime)
			.WithConversion (Converters.BoosterTimerTextConverter, 4);

		bindingSet.Bind (SoldOutBoostTimerLabel)
			.To (vm => vm.UserDataService.SoldOutBoosterRemainTime)
			.WithConversion (Converters.BoosterTimerTextConverter, 4);

		// This binding and the next one use the same flag, one of them through Not, so only one of
		// the two timer labels is shown at a time.
		bindingSet.Bind (TipsBoostTimerLabel.gameObject)
			.For ("active")
			.To (vm => vm.IsBoostTipsMode);

		bindingSet.Bind (SoldOutBoostTimerLabel.gameObject)
			.For ("active")
			.To (vm => vm.IsBoostTipsMode)
			.WithConversion (Converters.Not, null);

		bindingSet.Bind (TimerRunningGroup)
			.For ("active")
			.To (vm => vm.IsExtentMode);

		bindingSet.Bind (TimerIdleGroup)
			.For ("active")
			.To (vm => vm.IsExtentMode)
			.WithConversion (Converters.Not, null);
		bindingSet.Bind (ShowVedioAdsButton.gameObject)
			.For ("active")
			.To (vm => vm.UserDataService.RewardedVideoAvailble);
		// The weak subscription is registered through AddDisposable, so its lifetime follows the
		// view's disposables.
		AddDisposable (ViewModel.WeakSubscribe (() => ViewModel.FakeRemainingTime, PlayAnimation));

		bindingSet.Apply ();

		// The animation label starts hidden and only appears once PlayAnimation runs.
		TipsBoostAnimationLabel.gameObject.SetActive (false);
	}

	/// <summary>
	/// Rounds up to whole seconds and drops leading zero units, e.g. 3725.2 becomes 3726, which is
	/// 1h2m6s, and 59.1 becomes 60, which is 1m0s.
	/// </summary>
	void ToTimer (float sec){
		
		var s = (int)Math.Ceiling(sec);
		var min = s / 60;
		s %= 60;
		var hours = min / 60;
		min %= 60;
		if(hours > 0){
			TipsBoostAnimationLabel.text = string.Format ("{0}h{1}m{2}s", hours, min, s);
		}else if(min > 0){
			TipsBoostAnimationLabel.text = string.Format ("{0}m{1}s", min, s);
		}else{
			TipsBoostAnimationLabel.text = string.Format ("{0}s", s);
		}
	}


	/// <summary>
	/// The defaulted parameters let this method serve as the property-changed handler and also be
	/// called directly.
	/// </summary>
	public void PlayAnimation(object sender = null, System.ComponentModel.PropertyChangedEventArgs e = null){
		// A value of -1 hides the label and starts no tween.
		if (ViewModel.FakeRemainingTime == -1) {
			TipsBoostAnimationLabel.gameObject.SetActive (false);
			return;
		}
		var duration = 4.0f;
		int time = 0;
		if (ViewModel.IsBoostTipsMode) {
			time = ViewModel.UserDataService.TipsBoosterRemainTime;
		} else {
			time = ViewModel.UserDataService.SoldOutBoosterRemainTime;
		}
		// If less than four seconds remain, the method returns without a tween and leaves the
		// label as it was.
		if ((time - duration) < 0)
			return;
		TipsBoostAnimationLabel.gameObject.SetActive (true);
		// Counts from FakeRemainingTime down to four seconds short of the real remaining time,
		// e.g. from 100 to 56 when 60 remain, then hides the label.
		DOTween.To (ToTimer, ViewModel.FakeRemainingTime, time - duration, duration)
			.OnComplete(()=>{
				TipsBoostAnimationLabel.gameObject.SetActive(false);
			});
	}
}
