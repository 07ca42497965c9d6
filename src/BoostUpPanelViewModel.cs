/*
 * Runs a panel that offers two timed boosts, tips and faster selling, each bought with gems or
 * earned through a rewarded video ad. The two ChnageTo... methods set CurrentPanelBoostMode, which
 * keeps IsBoostTipsMode in step, and fill the bound texts from the user's remaining boost time and
 * the game's settings. Init must run first so the rewarded-ad event reaches OnRewardedUser. That
 * handler grants time according to the reward mode that ShowVedioAds stores in GameController.
 * Both the gem path and the ad path end in the same Add...BoosterTime helpers.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;

using SellaZo.Services;

public class BoostUpPanelViewModel: BaseViewModel
{
	/// <summary>
	/// True when the current boost still has time left, so the panel offers to extend it instead of
	/// activating it.
	/// </summary>
	private bool _isExtentMode = false;
	public bool IsExtentMode{
		get{
			return _isExtentMode;
		}
		set{
			_isExtentMode = value;
			RaisePropertyChanged(()=>IsExtentMode);
		}
	}

	/// <summary>
	/// Backing field for IsBoostTipsMode; the CurrentPanelBoostMode setter writes it through the
	/// property.
	/// </summary>
	private bool _isBoostTipsMode = false;
	
	public BoostUpPanelViewModel(UserDataService userDataService){
		UserDataService = userDataService;
	}
	
	
	private string _title=string.Empty;
	public string Title {
		get{
			return _title;
		}
		set{
			_title = value;
			RaisePropertyChanged(()=>Title);
		}
	}
	
	private string _boostDescription=string.Empty;
	public string BoostDescription {
		get{
			return _boostDescription;
		}
		set{
			_boostDescription = value;
			RaisePropertyChanged(()=>BoostDescription);
		}
	}

	private string _boostGemActionText=string.Empty;
	public string BoostGemActionText {
		get{
			return _boostGemActionText;
		}
		set{
			_boostGemActionText = value;
			RaisePropertyChanged(()=>BoostGemActionText);
		}
	}

	private string _boostGemAmountText=string.Empty;
	public string BoostGemAmountText {
		get{
			return _boostGemAmountText;
		}
		set{
			_boostGemAmountText = value;
			RaisePropertyChanged(()=>BoostGemAmountText);
		}
	}

	/// <summary>
	/// Each mode switch resets this to -1; after a boost is granted it holds the remaining time
	/// read right after adding.
	/// </summary>
	private float _fakeRemainingTime = -1;
	public float FakeRemainingTime{
		get{
			return _fakeRemainingTime;
		}
		set{
			_fakeRemainingTime = value;
			RaisePropertyChanged(()=>FakeRemainingTime);
		}
	}

	/// <summary>
	/// The flag stops a second subscription on repeated calls, which would run OnRewardedUser twice
	/// per ad and grant the reward twice.
	/// </summary>
	public void Init(){

		if(!V4VCEventRegistered){
			Prime31.AdMob.rewardBasedAdRewardedUserEvent += OnRewardedUser;
			V4VCEventRegistered = true;
		}
	}

	/// <summary>
	/// The currency and amount from the ad are ignored; which boost is granted depends only on
	/// GameController's stored reward mode.
	/// </summary>
	private void OnRewardedUser(string currency, double amount){
		// fire v4vc event manually since the video might complete before user taps the award (for interstitials that play and grant an award right away)
		OnV4VCResult(true, "Booster", 1);
	}
	
	/// <summary>
	/// The gem price text is the same in both branches; only the wording changes. For example, a
	/// TipsTimePeriodN of 900 is shown as 15 minutes.
	/// </summary>
	public void ChnageToTipsBoostMode(){
		CurrentPanelBoostMode = BoostMode.TipsBoost;
		IsExtentMode = UserDataService.TipsBoosterRemainTime > 0;
		if(!IsExtentMode){
			Title = "Activate Tips Boost!";
			BoostDescription = "Buy a boost or watch an ad to activate tips for {0} minutes.  You'll earn more with each sale!".FormatStr (GameController.Instance.TipsTimePeriodN / 60);
			BoostGemActionText = "Boost";
			BoostGemAmountText = GameController.Instance.TipsGems.ToString();
		}else{
			Title = "Extend Tips Boost!";
			BoostDescription = "Buy a boost or watch an ad to extend tips by {0} more minutes.".FormatStr(GameController.Instance.TipsTimePeriodN / 60);
			BoostGemActionText = "Extend";
			BoostGemAmountText = GameController.Instance.TipsGems.ToString();
		}

		// Clears any countdown override; the add helpers set it again after calling this.
		FakeRemainingTime = -1;
	}
	
	/// <summary>
	/// Same pattern as the tips mode, but the period is divided by 3600 to show hours, so 7200 is
	/// shown as 2 hours.
	/// </summary>
	public void ChnageToSoldOutBoostMode(){
		CurrentPanelBoostMode = BoostMode.SoldOutBoost;
		IsExtentMode = UserDataService.SoldOutBoosterRemainTime > 0;
		if(!IsExtentMode){
			Title = "Activate Fast Sell Boost!";
			BoostDescription = "Buy a boost or watch an ad to speed up sales for {0} hours.  Your stock will sell faster!".FormatStr(GameController.Instance.SellFasterTimePeriodN / 3600);
			BoostGemActionText = "Boost";
			BoostGemAmountText = GameController.Instance.SellFasterGems.ToString();
		}else{
			Title = "Extend Fast Sell Boost!";
			BoostDescription = "Buy a boost or watch an ad to extend fast sell by {0} more hours.".FormatStr(GameController.Instance.SellFasterTimePeriodN / 3600);
			BoostGemActionText = "Extend";
			BoostGemAmountText = GameController.Instance.SellFasterGems.ToString();
		}

		FakeRemainingTime = -1;
	}

	public enum BoostMode{
		TipsBoost = 0,
		SoldOutBoost,
	}

	/// <summary>
	/// Assigning this field directly does not update IsBoostTipsMode; only the property setter
	/// does.
	/// </summary>
	public BoostMode _CurrentPanelBoostMode = BoostMode.SoldOutBoost;
	public bool IsBoostTipsMode{ 
		get{
			return _isBoostTipsMode;
		}
		set{
			_isBoostTipsMode = value;
			RaisePropertyChanged(()=>IsBoostTipsMode);
		}
	}

	/// <summary>
	/// Raises no change notification for itself; bindings see the change through IsBoostTipsMode.
	/// </summary>
	public BoostMode CurrentPanelBoostMode{
		get{
			return _CurrentPanelBoostMode;
		}
		set{
			_CurrentPanelBoostMode = value;
			IsBoostTipsMode = _CurrentPanelBoostMode == BoostMode.TipsBoost;
		}
	}


	#region V4VC Callback -Vedio Ads

	/// <summary>
	/// Set by Init and cleared by Dispose, so the handler is added and removed at most once.
	/// </summary>
	private bool V4VCEventRegistered = false;

	/// <summary>
	/// The boost is chosen from GameController.CurrentRewardAdsMode, not from the panel mode. Each
	/// granted reward also lowers the daily video limit and logs the player's level. Any other
	/// reward mode does nothing here.
	/// </summary>
	private void OnV4VCResult( bool success, string name, int amount )
	{
		if( success ){
			// we got a valid result, reward
			if(GameController.Instance.CurrentRewardAdsMode == GameController.RewardAdsMode.SoldOutBoost){
				AddSoldOutBoosterTime ();
				GameController.Instance.ReduceGlobalVideoLimitToday ();
				OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelSellFasterBoost", UserDataService.UserData.UserLevel);
			}else if(GameController.Instance.CurrentRewardAdsMode == GameController.RewardAdsMode.TipsBoost){
				AddTipsBoosterTime();
				GameController.Instance.ReduceGlobalVideoLimitToday ();
				OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelTipsBoost", UserDataService.UserData.UserLevel);
			}
			
		}
	}

	/// <summary>
	/// The remaining time is read before UpdateBoosterTimer. ChnageToTipsBoostMode resets
	/// FakeRemainingTime to -1, so the saved value must be assigned after it, or the panel would
	/// show -1.
	/// </summary>
	private void AddTipsBoosterTime() {
		UserDataService.AddTipsBoosterTime(GameController.Instance.TipsTimePeriodN);
		var remainingTime = UserDataService.TipsBoosterRemainTime;
		UserDataService.UpdateBoosterTimer ();
		ChnageToTipsBoostMode ();
		FakeRemainingTime = remainingTime;

		GameController.Instance.SoundService.PlaySoundEffect("BoostAction");
	}
	
	/// <summary>
	/// Same order as the tips helper: add time, read the remaining time, refresh the panel, then
	/// set the override.
	/// </summary>
	private void AddSoldOutBoosterTime() {
		UserDataService.AddSoldOutBoosterTime(GameController.Instance.SellFasterTimePeriodN);
		var remainingTime = UserDataService.SoldOutBoosterRemainTime;
		UserDataService.UpdateBoosterTimer ();
		ChnageToSoldOutBoostMode ();
		FakeRemainingTime = remainingTime;

		GameController.Instance.SoundService.PlaySoundEffect("BoostAction");

	}

	#endregion
	
	/// <summary>
	/// Returns the game to its normal state before the base close runs.
	/// </summary>
	protected override bool DoClose ()
	{
		SellaZo.Services.StateService.Instance.GoToNormalState();
		return base.DoClose ();
	}

	/// <summary>
	/// Hands null to the requester's callback, then unsubscribes so later ad rewards no longer
	/// reach this disposed model.
	/// </summary>
	protected override void Dispose (bool disposing)
	{
		if (RequestedBy != null && RequestedBy.CallBack != null) {
			RequestedBy.CallBack( null ); 
		}
		if (V4VCEventRegistered) {
			Prime31.AdMob.rewardBasedAdRewardedUserEvent -= OnRewardedUser;
			V4VCEventRegistered = false;
		}
		base.Dispose (disposing);
	}

	#region Boost Gem
	
	ICommand _boostByGemCommandCommand;
	public ICommand BoostByGemCommand{
		get{
			// Created on first access and reused, so there is one command per view model.
			return _boostByGemCommandCommand ?? (_boostByGemCommandCommand = new MvxCommand(()=>{BoostByGem();}));
		}
	}
	
	/// <summary>
	/// The cost starts at 20 and is replaced by the configured gem price of the current mode.
	/// </summary>
	private void BoostByGem(){
		int boostGemCost = 20;
		if(CurrentPanelBoostMode == BoostMode.SoldOutBoost){
			boostGemCost =GameController.Instance.SellFasterGems;
		}if(CurrentPanelBoostMode == BoostMode.TipsBoost){
			boostGemCost = GameController.Instance.TipsGems;
		}
		// Time is added only when the spend reports success; on failure nothing changes. Each
		// success logs two gem-out events and one mode-specific event.
		GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, boostGemCost, success =>{
			if(success){
				if(CurrentPanelBoostMode == BoostMode.SoldOutBoost){
					AddSoldOutBoosterTime();

					OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("SoldOutBoost", UserDataService.UserData.UserLevel, boostGemCost);
					OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BoostSellFaster", UserDataService.UserData.UserLevel, boostGemCost);
					TenjinService.SendEvent("LevelSellFasterBoost_gem");

				}else if(CurrentPanelBoostMode == BoostMode.TipsBoost){
					AddTipsBoosterTime();
					OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("TipsBoost", UserDataService.UserData.UserLevel, boostGemCost);
					OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("BoostTips", UserDataService.UserData.UserLevel, boostGemCost);
					TenjinService.SendEvent("LevelTipsBoost_gem");

				}
			}
		}, TransactionPlace.BOOST);
	}

	#endregion

	#region Boost Vedio Ads
	
	
	ICommand _showVedioAdsCommand;
	public ICommand ShowVedioAdsCommand{
		get{
			return _showVedioAdsCommand ?? (_showVedioAdsCommand = new MvxCommand(()=>{ShowVedioAds();}));
		}
	}
	
	/// <summary>
	/// A try event is logged on every tap. With no video available, the alert depends on internet
	/// reachability. With the daily limit at 0 or below, the limit alert is shown. Otherwise the
	/// reward mode is stored and the ad is shown.
	/// </summary>
	public void ShowVedioAds(){
		bool vedioAdIsAvailable = UserDataService.RewardedVideoAvailble;
		UnityEngine.Debug.LogWarning("SpeedUp->Is Vedio Available: " + vedioAdIsAvailable);
		if(CurrentPanelBoostMode == BoostMode.TipsBoost){
			OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelTipsBoostTry", UserDataService.UserData.UserLevel);
		}else if(CurrentPanelBoostMode == BoostMode.SoldOutBoost){
			OmgGoogleAnalyticsService.Instance.LogGameActionEvent("LevelSellFasterBoostTry", UserDataService.UserData.UserLevel);
		}
		
		if(vedioAdIsAvailable){
			if(UserDataService.GlobalVideoLimitToday > 0) {
				
				if(CurrentPanelBoostMode == BoostMode.TipsBoost){
					// Must be set before the ad is shown, because OnV4VCResult reads it when the
					// reward arrives.
					GameController.Instance.CurrentRewardAdsMode = GameController.RewardAdsMode.TipsBoost;
					TenjinService.SendEvent("LevelTipsBoost_video");

				}else if(CurrentPanelBoostMode == BoostMode.SoldOutBoost){
					GameController.Instance.CurrentRewardAdsMode = GameController.RewardAdsMode.SoldOutBoost;
					TenjinService.SendEvent("LevelSellFasterBoost_video");

				}
				Prime31.AdMob.showRewardBasedAd();
			}else{
				ShowAlert(AlertFactory.CreateVedioAdsLimitReachedAlert());
			}
		}else{
			// Tells apart an ad that is not ready yet from a device that has no connection.
			if(EvdaFen.Net.HttpRequest.UnityIsInternetReachable){
				ShowAlert(AlertFactory.CreateVedioAdsNotReadyAlert());
			}else{
				ShowAlert(AlertFactory.CreateVedioAdsNotInterntAlert());
			}
		}
	}
	
	#endregion
}
