/*
 * Drives a popup that shows one active special deal at a time and lets the user buy it or step to
 * a neighbouring deal. Init loads the first active deal, and the two navigation commands ask the
 * deal service for the deal before or after the current one. Every assignment to CurrentDeal fires
 * a self-subscription that rebuilds the label, the local price and the content list. Buying either
 * unlocks the contents at once (empty SKU or cheating flag) or goes through an IAP purchase, and
 * both paths end in OnPurchaseDone. A repeating main-thread task refreshes the remaining seconds
 * once a second until Dispose removes it. The service's IsShowingPopup flag is set in the
 * constructor and cleared in DoClose, and purchase results only touch the UI while it is set.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Windows.Input;

using System.Linq.Expressions;
using System.Linq;

using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.Binding.BindingContext;
using Cirrious.MvvmCross.ViewModels;

using System.Collections.Generic;
using System.Collections.ObjectModel;

using SellaZo;
using SellaZo.Models;
using SellaZo.Models.DB;
using SellaZo.Services;

using EvdaFen.Services.Iap;
using EvdaFen.CustomerService;
using EvdaFen.Threading;


public class SpecialDealViewModel : BaseViewModel {

	/// <summary>
	/// Handle to the repeating countdown task, kept so Dispose can take it off the main-thread
	/// dispatcher; it is null once disposed.
	/// </summary>
	private UIThreadDispatcher.TaskNode tickTimer;

	public SpecialDealViewModel (UserDataService userDataService)
	{
		this.UserDataService = userDataService;

		// Ticking starts before Init picks a deal, so the first ticks do nothing until CurrentDeal
		// is set; 1000f milliseconds becomes a 1.0 second wait between ticks.
		tickTimer = UIThreadDispatcher.Instance.EnqueueOnMainThread (_updateDealRemainingTime (1000f));

		// Each weak subscription is passed to AddDisposable so it is released with this view
		// model, and the long-lived services do not keep it alive.
		AddDisposable (GameController.Instance.SpecialDealService.WeakSubscribe (() => GameController.Instance.SpecialDealService.ActiveDealCount, _onActiveDealsChanged));
		AddDisposable (IapService.Instance.WeakSubscribe (() => IapService.Instance.IapInfoList, OnListChanged));
		// Subscribing to its own property means any assignment to CurrentDeal, from navigation or
		// from Init, runs OnCurrentDealChanged.
		AddDisposable (this.WeakSubscribe (() => CurrentDeal, OnCurrentDealChanged));

		// Cleared again in DoClose; OnPurchaseDone checks this flag before showing alerts or
		// closing.
		GameController.Instance.SpecialDealService.IsShowingPopup = true;
	}

	ObservableCollection<DealElementViewModel> _SpecialDealItemList;
	public ObservableCollection<DealElementViewModel> SpecialDealItemList {
		get { return _SpecialDealItemList; }
		set {
			_SpecialDealItemList = value;
			RaisePropertyChanged (() => SpecialDealItemList );
		}
	}

	/// <summary>
	/// An empty name means no deal image is shown; _loadDeal and _loadTopDeal set it back to empty
	/// when no deal is found.
	/// </summary>
	string _specialDealTexture = string.Empty;
	public string SpecialDealTextureName {
		get { return  _specialDealTexture; }
		set { _specialDealTexture = value;
			RaisePropertyChanged (() => SpecialDealTextureName );  
		}
	}

	//time is second
	double _remainingTime = 0;
	/// <summary>
	/// Computed as stop time minus current time, so it goes negative once the deal has expired.
	/// </summary>
	public double RemainingTime {
		get { return _remainingTime; }
		set {
			_remainingTime = value;
			RaisePropertyChanged (() => RemainingTime );
		}
	}

	bool _canBuyDeal;
	public bool CanBuyDeal { 
		get { return _canBuyDeal; }
		set { 
			_canBuyDeal = value;
			RaisePropertyChanged (()=> CanBuyDeal);
		}
	}

	bool _canPressNext = false;
	public bool CanPressNext { 
		get { return _canPressNext; }
		set { 
			_canPressNext = value;
			RaisePropertyChanged (()=> CanPressNext);
		}
	}

	bool _canPressPrevious = false;
	public bool CanPressPrevious { 
		get { return _canPressPrevious; }
		set { 
			_canPressPrevious = value;
			RaisePropertyChanged (()=> CanPressPrevious);
		}
	}

	private string _localPrice;
	public string LocalPrice 
	{ 
		get { return _localPrice; }
		set {
			_localPrice = value;
			RaisePropertyChanged (() => LocalPrice);
		} 
	}

	private string _BuyLabel = "Buy Now!";
	public string BuyLabel 
	{ 
		get { return _BuyLabel; }
		set {
			_BuyLabel = value;
			RaisePropertyChanged (() => BuyLabel);
		} 
	}

	private string _InfoLabel = "Buy Now!";
	public string InfoLabel 
	{ 
		get { return _InfoLabel; }
		set {
			_InfoLabel = value;
			RaisePropertyChanged (() => InfoLabel);
		} 
	}

	private RewardDealSet _unlockDealReward = null;
	public RewardDealSet UnlockDealReward
	{ 
		get { return _unlockDealReward; }
		set {
			_unlockDealReward = value;
			RaisePropertyChanged (() => UnlockDealReward);
		} 
	}

	private string _dealRewardThumbnail = null;
	public string DealRewardThumbnail
	{ 
		get { return _dealRewardThumbnail; }
		set {
			_dealRewardThumbnail = value;
			RaisePropertyChanged (() => DealRewardThumbnail);
		} 
	}

	private string _dealRewardTexture = null;
	public string DealRewardTexture
	{ 
		get { return _dealRewardTexture; }
		set {
			_dealRewardTexture= value;
			RaisePropertyChanged (() => DealRewardTexture);
		} 
	}

	private OmgSpecialDeal _CurrentDeal = null;
	public OmgSpecialDeal CurrentDeal { 
		get { return _CurrentDeal; }
		set { 
			_CurrentDeal = value;
			RaisePropertyChanged (()=> CurrentDeal);
		}
	}

	/// <summary>
	/// Refreshes the info label first, then the price, but only once the IAP product list exists.
	/// It then builds a new item collection and assigns it once, so bindings see a single change
	/// rather than one per added item. If the content lookup returns null, an error is logged and
	/// the previous SpecialDealItemList stays on screen.
	/// </summary>
	private void OnCurrentDealChanged(object sender, PropertyChangedEventArgs e)
	{
		if (CurrentDeal == null)
			return;

		InfoLabel = CurrentDeal.SpecialDealInfo.DealName;
		if (IapService.Instance.IapInfoList != null)
			OnListChanged ();

		ObservableCollection<DealElementViewModel> SpecialDealTempList = new ObservableCollection<DealElementViewModel>();
		IList<SpecialDealContent> SpecialDealElementList = this.UserDataService.GetSpecialDealContent (CurrentDeal.SpecialDealId);

		if (SpecialDealElementList == null) {
			UnityEngine.Debug.LogError ("Special Deal Contents not found, deal id: " + CurrentDeal.SpecialDealId);
			return;
		}

		foreach (SpecialDealContent specialDealElement in SpecialDealElementList) {
			// The 0 and null arguments are passed as they stand for every element of a deal.
			DealElementViewModel oneSpecialDealElement = new DealElementViewModel (0, this.UserDataService, specialDealElement, null);
			SpecialDealTempList.Add (oneSpecialDealElement);
		}

		SpecialDealItemList = SpecialDealTempList;
	}

	private ICommand _buyCommand;
	/// <summary>
	/// Created on first access; the same command instance is returned afterwards.
	/// </summary>
	public ICommand BuyCommand { get { return _buyCommand ?? (_buyCommand = new MvxCommand(BuyIapPackage)); } }

	private bool _isPurchasing;
	public bool IsPurchasing {
		get { return _isPurchasing; }
		set {
			_isPurchasing = value;
			RaisePropertyChanged(() => IsPurchasing);
		}
	}

	/// <summary>
	/// The checks run in order: a purchase already in progress, no deal, deal expired (stop time
	/// earlier than the service's current time), and deal already bought. Each failed check returns
	/// before anything is logged. The analytics events are sent only for a click that passes every
	/// check.
	/// </summary>
	void BuyIapPackage() {
		if (IsPurchasing)
			return;

		if (CurrentDeal == null) {
			UnityEngine.Debug.LogError ("_currentDeal = null");
			return;
		}

		if (CurrentDeal.UserSpecialDeal.StopDateTime < GameController.Instance.SpecialDealService.GetCurrentTime ()) {
			ShowAlert (AlertFactory.Create ("Countdown Finished", "This offer is not available now. Check back for more deals later.", false, "Okay"));
			return;
		}

		if (CurrentDeal.UserSpecialDeal.BoughtQty > 0) {
			ShowAlert (AlertFactory.Create ("Already Purchased", "You have this package already.", false, "Okay"));
			return;
		}

		StatisticsService.LogSpecialDealClickBuy (CurrentDeal.SpecialDealInfo.DealName);
		string sku = CurrentDeal.SpecialDealInfo.Sku;
		string name = CurrentDeal.SpecialDealInfo.DealName;

		OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel ("ClickDeal", CurrentDeal.SpecialDealId, this.UserDataService.UserData.UserLevel);
		TenjinService.SendEvent ("ClickDeal_" + sku);

		//not found sku or cheating
		if (this.UserDataService.UserData.IsCheating || string.IsNullOrEmpty (sku)) {

			// No store call is made here: contents and VIP points are granted at once, and
			// OnPurchaseDone runs synchronously with a null package.
			this.UserDataService.UnlockSpecialDealContents (CurrentDeal.SpecialDealInfo);
			this.UserDataService.EarnVIP_Pt (CurrentDeal.SpecialDealInfo.VipPoint, TransactionPlace.CHEAT);
			OnPurchaseDone (true, null);
		}
		else {
			// Set before the store call so further buy clicks and navigation are ignored until
			// OnPurchaseDone clears it.
			IsPurchasing = true;
			Mvx.Resolve<OmgIapService>().Purchase(sku, OnPurchaseDone);
		}
	}

	/// <summary>
	/// Clears IsPurchasing first, whatever the outcome. On success the deal is recorded as bought
	/// before counting, so total includes this purchase. Flipping UpdateIndicatorPosition just
	/// toggles the bool to raise a change.
	/// </summary>
	private void OnPurchaseDone(bool success, IapPackage package) {
		IsPurchasing = false;

		if (success) {
			//when success, total iap number
			this.UserDataService.AddUserBoughtSpecialDeal(CurrentDeal.SpecialDealId);
			int total = this.UserDataService.GetUserBoughtSpecialDeals ().Count ();

			CustomerService.Instance.SetHasUserPay ();
			GameController.Instance.MainMenuViewModel.ShowDealCollectorBtn = true;
			GameController.Instance.StatusBarViewModel.UpdateIndicatorPosition = !GameController.Instance.StatusBarViewModel.UpdateIndicatorPosition;
		
			if (GameController.Instance.SpecialDealService.IsShowingPopup) {
				
				if (GameController.Instance.EnableDealCollector) {
					//must get reward deal before close()
					this.UnlockDealReward = this.UserDataService.GetNextRewardDeal ();

					// Every fourth purchase unlocks the reward. With total 4 or 8, the reward
					// images are set and the popup stays open to show them. With total 5, an alert
					// names the count and the next reward, and the popup closes.
					if (total % 4 == 0) {
						if (this.UnlockDealReward != null) {
							//play sound
							GameController.Instance.SoundService.PlaySoundEffect("BlingBling", false);

							//show notify
							this.DealRewardThumbnail = this.UnlockDealReward.IconPath;
							this.DealRewardTexture = this.UnlockDealReward.ImagePath;

							this.UserDataService.UnlockRewardDealContents (this.UnlockDealReward);
						}
					} else {
						if (this.UnlockDealReward != null) {
							var alertMsg = AlertFactory.CreateAfterBoughtSpecialDealAlert (total, this.UnlockDealReward.DisplayName);

							// Accepting the alert opens the deal collector panel with the stamping
							// animation; the page number -1 is passed as it stands.
							GameController.Instance.MainMenuViewModel.ShowAlert (alertMsg, () => {
								DealCollectorPanelViewModel.Params param = new DealCollectorPanelViewModel.Params();

								param.pageNumber = -1;
								param.showStampingAnimation = true;

								this.ShowViewModel<DealCollectorPanelViewModel>(param);
							}, null);
						}

						CloseCommand.Execute (null);
					}
				} else {
					CloseCommand.Execute(null);
				}
			}
		}
		else if (GameController.Instance.SpecialDealService.IsShowingPopup) {
			// A failed purchase only alerts while the popup is still open, so a result that
			// arrives after close is silent.
			ShowAlert (AlertFactory.CreatePurchaseFailedAlert());
		}

		CanPressNext = !IsPurchasing && CanPressNext;
		CanPressNext = !IsPurchasing && CanPressPrevious;
	}

	#region UI calls next/previous deal

	private ICommand _nextDealCommand;
	public ICommand NextDealCommand { get { return _nextDealCommand ?? (_nextDealCommand = new MvxCommand(_nextDeal)); } }

	private ICommand _previousDealCommand;
	public ICommand PreviousDealCommand { get { return _previousDealCommand ?? (_previousDealCommand = new MvxCommand(_previousDeal)); } }

	/// <summary>
	/// Navigation is ignored while a store purchase is pending, so CurrentDeal cannot change under
	/// OnPurchaseDone.
	/// </summary>
	void _previousDeal() {
		if (IsPurchasing)
			return;
		_loadDeal(false);
	}

	void _nextDeal() {
		if (IsPurchasing)
			return;
		_loadDeal(true);
	}
	#endregion

	//for trigger deal reward panel
	private ICommand _showDealRewardCommand;
	public ICommand ShowDealRewardCommand { get { return _showDealRewardCommand ?? (_showDealRewardCommand = new MvxCommand(showDealRewardPanel)); } }
	/// <summary>
	/// Closes first, so active deals are refreshed and the popup flag is cleared before the
	/// collector panel is shown.
	/// </summary>
	private void showDealRewardPanel() {
		DoClose ();

		DealCollectorPanelViewModel.Params param = new DealCollectorPanelViewModel.Params();

		param.pageNumber = -1;
		param.showStampingAnimation = true;

		this.ShowViewModel<DealCollectorPanelViewModel>(param);
	}

	//close deal panel
	protected override bool DoClose ()
	{
		//clear all deal has bought 
		if (GameController.Instance.SpecialDealService != null)
			GameController.Instance.SpecialDealService.UpdateActiveDeals();
		
		// After this, late purchase callbacks skip their alerts and the close step.
		GameController.Instance.SpecialDealService.IsShowingPopup = false;

		return base.DoClose ();
	}

	#region public and protected methods

	/// <summary>
	/// Called through MvvmCross navigation after construction; the deal subscriptions are already
	/// in place, so setting CurrentDeal fills the labels and list.
	/// </summary>
	public void Init ()
	{
		_loadTopDeal ();
	}

	/// <summary>
	/// Asks the service for the neighbour of the current deal in the chosen direction. A remote
	/// image is used only when all three URL dictionaries hold the id and its enable flag is true;
	/// otherwise the deal's own image name is used. On the remote path the old texture name stays
	/// until the download and save finish.
	/// </summary>
	protected void _loadDeal(bool isNextDeal=true) {
		
		// current deal
		CurrentDeal = GameController.Instance.SpecialDealService.GetNextDeal(CurrentDeal, isNextDeal);

		if (CurrentDeal != null) {

			if (GameController.Instance.SpecialDealService.DealUrlDict.ContainsKey (CurrentDeal.SpecialDealId)
				&& GameController.Instance.SpecialDealService.DealEnableUrlDict.ContainsKey (CurrentDeal.SpecialDealId)
				&& GameController.Instance.SpecialDealService.DealUrlVersionDict.ContainsKey(CurrentDeal.SpecialDealId)
			) {

				if (GameController.Instance.SpecialDealService.DealEnableUrlDict[CurrentDeal.SpecialDealId]) {

					// The id is captured before the asynchronous load, so the callback can compare
					// it with whatever deal is current when the file is saved.
					var dealId = CurrentDeal.SpecialDealId;
					var dealVersion = GameController.Instance.SpecialDealService.DealUrlVersionDict[dealId];
					UIThreadDispatcher.Instance.EnqueueOnMainThread(
						SpecialDealService.LoadImageAsyncEnumerator(
							GameController.Instance.SpecialDealService.DealUrlDict[CurrentDeal.SpecialDealId], 
							(bool success, byte[] data) => {
								if(success) {
									// save
									GameController.Instance.SpecialDealService.SaveToGallery(
										dealId,
										dealVersion,
										data,
										(string filepath) => {
											// Applies the saved file only if the user has not
											// moved to another deal in the meantime; otherwise the
											// path is just logged.
											if (CurrentDeal != null && CurrentDeal.SpecialDealId == dealId)
												SpecialDealTextureName = filepath;

											UnityEngine.Debug.Log("filepath: " + filepath);
										}
									);
								}
							}
						)
					);
				}
				else {
					SpecialDealTextureName = CurrentDeal.SpecialDealInfo.GetDealImage();
				}
			}
			else {
				SpecialDealTextureName = CurrentDeal.SpecialDealInfo.GetDealImage();
			}

			// next/previous flag
			CanPressNext = GameController.Instance.SpecialDealService.ActiveDealCount > 1;
			CanPressPrevious = GameController.Instance.SpecialDealService.ActiveDealCount > 1;

			// Enabled only for a deal that has not been bought yet, with no purchase pending.
			CanBuyDeal = !IsPurchasing && CurrentDeal.UserSpecialDeal.BoughtQty == 0;

			StatisticsService.LogSpecialDealPopup(CurrentDeal.SpecialDealInfo.DealName);
			UpdateBuyLabel (CurrentDeal.SpecialDealInfo.Sku);
		} else {
			SpecialDealTextureName = string.Empty;

			// next/previous flag
			CanPressNext = false;
			CanPressPrevious = false;

			CanBuyDeal = false;
		}

		if (CurrentDeal != null)
			OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel ("ShowDeal", CurrentDeal.SpecialDealId, this.UserDataService.UserData.UserLevel);
		// The show event is sent once per deal id: the id is added and the list saved, so later
		// shows of the same deal skip it.
		if (CurrentDeal != null && !GameController.Instance.SpecialDealService.ShowDealIdList.Contains (CurrentDeal.SpecialDealId)) {
			TenjinService.SendEvent("ShowDeal_" + CurrentDeal.SpecialDealInfo.Sku);
			GameController.Instance.SpecialDealService.AddShowDealId (CurrentDeal.SpecialDealId);
			GameController.Instance.SpecialDealService.SaveShowDealIdList ();
		}

		// Updates the countdown at once instead of waiting up to a second for the next tick.
		this._updateTime ();
	}

	/// <summary>
	/// Same steps as _loadDeal, but it takes the first active deal. With zero active deals,
	/// CurrentDeal is not reassigned, so OnCurrentDealChanged does not run and the flags are set
	/// from whatever CurrentDeal already holds.
	/// </summary>
	protected void _loadTopDeal()
	{
		//load Deal at top of ActiveDeals
		if(GameController.Instance.SpecialDealService.ActiveDealCount > 0)
			CurrentDeal = GameController.Instance.SpecialDealService.ActiveDeals[0];

		if (CurrentDeal != null) {
			
			if (GameController.Instance.SpecialDealService.DealUrlDict.ContainsKey (CurrentDeal.SpecialDealId)
				&& GameController.Instance.SpecialDealService.DealEnableUrlDict.ContainsKey (CurrentDeal.SpecialDealId)
				&& GameController.Instance.SpecialDealService.DealUrlVersionDict.ContainsKey(CurrentDeal.SpecialDealId)
			) {

				if (GameController.Instance.SpecialDealService.DealEnableUrlDict[CurrentDeal.SpecialDealId]) {

					var dealId = CurrentDeal.SpecialDealId;
					var dealVersion = GameController.Instance.SpecialDealService.DealUrlVersionDict[dealId];
					UIThreadDispatcher.Instance.EnqueueOnMainThread(
						SpecialDealService.LoadImageAsyncEnumerator(
							GameController.Instance.SpecialDealService.DealUrlDict[CurrentDeal.SpecialDealId], 
							(bool success, byte[] data) => {
								if(success) {
									// save
									GameController.Instance.SpecialDealService.SaveToGallery(
										dealId,
										dealVersion,
										data,
										(string filepath) => {
											if (CurrentDeal != null && CurrentDeal.SpecialDealId == dealId)
												SpecialDealTextureName = filepath;

											UnityEngine.Debug.Log("filepath: " + filepath);
										}
									);
								}
							}
						)
					);
				}
				else {
					SpecialDealTextureName = CurrentDeal.SpecialDealInfo.GetDealImage();
				}
			}
			else {
				SpecialDealTextureName = CurrentDeal.SpecialDealInfo.GetDealImage();
			}

			// next/previous flag
			CanPressNext = GameController.Instance.SpecialDealService.ActiveDealCount > 1;
			CanPressPrevious = GameController.Instance.SpecialDealService.ActiveDealCount > 1;

			CanBuyDeal = !IsPurchasing && CurrentDeal.UserSpecialDeal.BoughtQty == 0;

			StatisticsService.LogSpecialDealPopup(CurrentDeal.SpecialDealInfo.DealName);
			UpdateBuyLabel (CurrentDeal.SpecialDealInfo.Sku);
		} else {
			SpecialDealTextureName = string.Empty;

			// next/previous flag
			CanPressNext = false;
			CanPressPrevious = false;

			CanBuyDeal = false;
		}

		if (CurrentDeal != null) {
			OmgGoogleAnalyticsService.Instance.LogSpecialDealWithLevel ("ShowDeal", CurrentDeal.SpecialDealId, this.UserDataService.UserData.UserLevel);

			if (!GameController.Instance.SpecialDealService.ShowDealIdList.Contains (CurrentDeal.SpecialDealId)) {
				TenjinService.SendEvent ("ShowDeal_" + CurrentDeal.SpecialDealInfo.Sku);
				GameController.Instance.SpecialDealService.AddShowDealId (CurrentDeal.SpecialDealId);
				GameController.Instance.SpecialDealService.SaveShowDealIdList ();
			}
		}

		this._updateTime ();
	}

	/// <summary>
	/// An empty or null SKU gives "Claim!", matching the path in BuyIapPackage that grants the
	/// contents without a store call.
	/// </summary>
	public void UpdateBuyLabel (string sku)
	{
		//update buy label with sku
		if (string.IsNullOrEmpty (sku)) {
			BuyLabel = "Claim!";
		} else {
			BuyLabel = "Buy Now!";
		}
	}
	#endregion

	#region private methods / event handlers

	/// <summary>
	/// Removes the tick task only while the dispatcher still exists. It then calls the requester's
	/// callback with null, and after base disposal may open the VIP level-up panel.
	/// </summary>
	protected override void Dispose(bool disposing) {

		if (tickTimer != null && UIThreadDispatcher.Instantiated)
			UIThreadDispatcher.Instance.RemoveTaskFromMainThread(tickTimer);

		tickTimer = null;
		
		if (RequestedBy != null && RequestedBy.CallBack != null) {
			RequestedBy.CallBack (null);
		}

		base.Dispose (disposing);
		TryPopVIPLevelUpPanel ();
	}

	public void TryPopVIPLevelUpPanel(){
		if (GameController.Instance.IsVIPLevelUp) {
			ShowViewModel<VIPLevelUpPanelViewModel>();
		}
	}

	/// <summary>
	/// Never ends on its own; it stops only when Dispose removes it from the dispatcher. The
	/// milliseconds are turned into seconds, so 1000 gives 1.0.
	/// </summary>
	private IEnumerator _updateDealRemainingTime(float milliseconds) {
		while (true) {
			_updateTime ();
			yield return new ContinueAfterSeconds (milliseconds * 0.001f);
		}
	}

	private void _updateTime()
	{
		if (CurrentDeal != null) {
			// A deal ending at 12:00:30, checked at 12:00:00, gives 30 seconds.
			RemainingTime = (CurrentDeal.UserSpecialDeal.StopDateTime - GameController.Instance.SpecialDealService.GetCurrentTime ()).TotalSeconds;
		}
	}

	/// <summary>
	/// Acts only when the shown deal has left the active list. Buying is then disabled, and both
	/// navigation buttons are enabled if any active deal remains and no purchase is pending. Unlike
	/// loading, one remaining deal is enough, so the user can move off the removed deal.
	/// </summary>
	private void _onActiveDealsChanged(object sender = null, PropertyChangedEventArgs e = null)
	{
		if (!GameController.Instance.SpecialDealService.ActiveDeals.Contains (CurrentDeal)) {
			CanBuyDeal = false;

			bool _canLoadDeal = !IsPurchasing && GameController.Instance.SpecialDealService.ActiveDealCount > 0;
			CanPressPrevious = _canLoadDeal;
			CanPressNext = _canLoadDeal;
		}
	}

	private void OnListChanged(object sender = null, PropertyChangedEventArgs e = null)
	{
		// Looks for the store product whose id equals the deal's SKU; when none matches,
		// LocalPrice keeps its previous value.
		IapProductInfo package = IapService.Instance.IapInfoList.FirstOrDefault(x => x.ProductId == CurrentDeal.SpecialDealInfo.Sku);
		if (package != null)
			LocalPrice = package.Price;
	}

	#endregion
}
