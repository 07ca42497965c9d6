/*
 * Presents one user slot to the UI: the constructor loads the slot by id from the parent's data
 * service, works out its unlock cost and currency, and keeps Product and RemainingTime current
 * through weak subscriptions on the slot's ProductId and ReceiveTime. Taps are routed by slot
 * state. Locked slots spend currency and unlock only on success, empty slots open ordering, filled
 * slots become the parent's selection, and ready slots enter stock mode. When RemainingTime
 * reaches zero or below, the data service updates the slot state and the parent's selection is
 * cleared if it points here.
 */
using System;
using System.Linq;
using SellaZo.Models.DB;
using Cirrious.CrossCore.WeakSubscription;
using System.ComponentModel;
using Cirrious.MvvmCross.ViewModels;
using System.Windows.Input;
using DG.Tweening;
using Cirrious.CrossCore;
using SellaZo.Services;
using EvdaFen;

public sealed class SlotElementViewModel : BaseViewModel
{
	/// <summary>
	/// Show(true) restores this same prompt, and Show(false) clears it.
	/// </summary>
	private string _text = "Tap to order";
	public SlotPanelViewModel Parent
	{
		get { return (SlotPanelViewModel)base.Parent; }
		set { base.Parent = value; }
	}
	public string Text
	{
		get { return _text; }
		set
		{
			_text = value;            
			RaisePropertyChanged(() => Text);
		}
	}

	private ICommand _tapCommand;
	
	private UserSlot _userSlot;
	private Product _product;
	private int _unlockCost;
	/// <summary>
	/// Starting at float.MaxValue means the first service value always differs, so it raises a
	/// notification and can reach the zero-or-below branch of the setter.
	/// </summary>
	private float _remainingTime = float.MaxValue;
	private float _fakeRemainingTime = float.MaxValue;
	private bool _IsGemItem = false;
	public SlotElementViewModel(SlotPanelViewModel parent, int slotId)
	{
		Parent = parent;
		UserDataService = parent.UserDataService;
		UserSlot = UserDataService.GetUserSlot(slotId);
		// Gem cost wins when both costs are positive. If neither cost is positive, IsGemItem stays
		// false and UnlockCost stays 0.
		if(UserSlot.Slot.UnlockGemCost > 0)
		{
			IsGemItem = true;
			UnlockCost = UserSlot.Slot.UnlockGemCost;
		}
		else if(UserSlot.Slot.UnlockCoinCost > 0)
		{
			IsGemItem = false;
			UnlockCost = UserSlot.Slot.UnlockCoinCost;
		}
		UpdateProduct();
		
		AddDisposable(
			UserSlot.WeakSubscribe(()=>UserSlot.ProductId, UpdateProduct)
		);       

		// This direct call sets the initial value before the ReceiveTime subscription exists. If
		// the value is already zero or below, the setter updates the slot state now, so Parent and
		// UserDataService must be assigned first.
		UpdateRemainingTime();
		// Writes one comma-separated line that pairs the slot id with device, unbiased and game
		// clock readings.
		AppDelegate.TimeLog.LogToTransactionFile(string.Join(
			",",
			"slot " + UserSlot.SlotId,
			DateTime.Now.ToString(),
			UnbiasedTime.Instance.Now().ToString(),
			UnbiasedTime.Instance.timeOffset.ToString(),
			GameTime.Time.ToString(),
			GameTime.ElapsedOfflineGameTime.ToString(),
			GameTime.CurrentGameTime.ToString(),
			GameTime.StartGameServerTime.AddSeconds(GameTime.TimeSinceReturn).ToString(),
			GameTime.Calculated.ToString()), true);

		AddDisposable(
			UserSlot.WeakSubscribe(()=>UserSlot.ReceiveTime, UpdateRemainingTime)
		);
	}

	public void UpdateProduct(object sender = null, PropertyChangedEventArgs e = null)
	{
		Product = UserDataService.GetProduct(UserSlot.ProductId);
	}

	public void UpdateRemainingTime(object sender = null, PropertyChangedEventArgs e = null)
	{
		RemainingTime = UserDataService.GetSlotRemainingTime(UserSlot);
	}

	public ICommand TapCommand
	{
		get
		{
			// The command is created on first access and reused after that.
			return _tapCommand ?? (_tapCommand = new MvxCommand(Tap));
		}
	}

	private void Tap()
	{
		
		switch (UserSlot.SlotState)
		{
			case SlotState.RequiresPurchasing:
				// Uses the same gem-first rule as the constructor. A gem cost of 0 or less takes
				// the coin path.
				if(UserSlot.Slot.UnlockGemCost > 0)
				{
					// The unlock and its logging run only inside the callback when success is
					// true, so a failed spend leaves the slot locked.
					GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, UserSlot.Slot.UnlockGemCost, (bool success) => {
						if(success){
							_commitBuyGemSlot();
							TenjinService.SendEvent("Buy_Slot_gem",1);
						}
					}, TransactionPlace.SLOT);
                }
				else
				{
					GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, UserSlot.Slot.UnlockCoinCost, (bool success) => {
						if(success){
                            UserDataService.UnlockSlot(UserSlot);
                            StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.coins_out, SellaZo.Services.StatisticsService.TransactionSubType.slot, SellaZo.Services.StatisticsService.TransactionSubSubType.none, UserSlot.Slot.UnlockCoinCost);
							OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("UnlockSlot", UserDataService.UserData.UserLevel, UserSlot.Slot.UnlockCoinCost);
							TenjinService.SendEvent("Buy_Slot_cash",1);
						}
					}, TransactionPlace.SLOT);
                }
				break;
			case SlotState.Empty:
				_showOrderView();
				break;
			case SlotState.IsFilled:
				_showViewOptions();
				break;
			case SlotState.IsReady:
				_displayStockableFurniture();
				break;
			case SlotState.IsStocking:
				//do nothing
				break;
		}
    }
    private void _commitBuyGemSlot(){
        UserDataService.UnlockSlot(UserSlot);
        StatisticsService.LogTransaction(SellaZo.Services.StatisticsService.TransactionType.gems_out, SellaZo.Services.StatisticsService.TransactionSubType.slot, SellaZo.Services.StatisticsService.TransactionSubSubType.none, UserSlot.Slot.UnlockGemCost);
        OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("UnlockSlot", UserDataService.UserData.UserLevel, UserSlot.Slot.UnlockGemCost);
    }
    public UserSlot UserSlot
	{
		get
		{
			return _userSlot;
		}
		set
		{
			_userSlot = value;
			RaisePropertyChanged(() => UserSlot);
		}
	}

	public Product Product
	{
		get
		{
			return _product;
		}
		set
		{
			// The reference check skips redundant notifications. ProductThumbnail is raised too
			// because it is derived from _product.
			if (_product == value) return;

			_product = value;
			RaisePropertyChanged(() => Product);
			RaisePropertyChanged(() => ProductThumbnail);
		}
	}

	public string ProductThumbnail
	{
		get
        {
            // A null product yields an empty thumbnail path instead of calling GetThumbnail.
            if(_product == null)
                return string.Empty;
            else
                return _product.GetThumbnail();
		}
	}

	public int UnlockCost
	{
		get
		{
			return _unlockCost;
		}
		set
		{
			_unlockCost = value;
			RaisePropertyChanged(() => UnlockCost);
		}
	}

    public float RemainingTime
	{
		get
		{
			return _remainingTime;
		}
		set
		{
			// This guard means a repeated value, such as 0 reported twice, does not call
			// UpdateSlotState again.
			if (_remainingTime == value)
				return;

			_remainingTime = value;
			RaisePropertyChanged(() => RemainingTime);

			// For example, if the service returns -1.5 once the receive time has passed, the slot
			// state is refreshed and a selection made by _showViewOptions is dropped.
			if (_remainingTime <= 0f)
			{
				UserDataService.UpdateSlotState(UserSlot);
				if (Parent.SelectedSlot == this)
					Parent.SelectedSlot = null;
			}
		}
	}

	public float FakeRemainingTime
	{
		get
		{
			return _fakeRemainingTime;
		}
		set
		{
			if (_fakeRemainingTime == value)
				return;

			_fakeRemainingTime = value;
			RaisePropertyChanged(() => FakeRemainingTime);
		}
	}

	public bool IsGemItem
	{
		get
		{
			return _IsGemItem;
		}
		// Unlike the other setters, this one raises no change notification.
		set
		{
			_IsGemItem = value;
		}
	}
	private void _showOrderView()
	{
		var stateService = Mvx.Resolve<StateService> ();
		stateService.GoToOrderState (0, 0, 0);
	}

	private void _displayStockableFurniture()
	{
		try
		{
			// Re-reads the product by id instead of using the cached Product field.
			var product = UserDataService.GetProduct(UserSlot.ProductId);
			var productBehaviour = UserDataService.GetProductBehaviour(product);
			var emptyFurnitures = GameController.Instance.FurnitureService.GetEmptyFurnituresByType(productBehaviour.SoldFurnitureTypeId1, productBehaviour.SoldFurnitureTypeId2);

			// An empty result shows an alert. Its action opens the decorate state for the primary
			// furniture type.
			if (!emptyFurnitures.Any())
			{
				int productFurnitureType = productBehaviour.SoldFurnitureTypeId1;
				int extraFurnitureType = productBehaviour.SoldFurnitureTypeId2;

				var data = AlertFactory.CreateNoFreeFurnitureAlert(productFurnitureType, extraFurnitureType);
				ShowAlert(data, ()=>{
					StateService stateService = Mvx.Resolve<StateService> ();
	                    stateService.GoToDecorateState(0, productFurnitureType);
				});
			}
			else
			{
				// Otherwise the view returns to normal state, the slot and its free furniture are
				// published for stock mode, and the camera pans to the nearest one.
				StateService.Instance.GoToNormalState(null);
				Publish(FurnitureCollectionViewChangeModeMessage.ChangeToStockMode(this, UserSlot, emptyFurnitures));

				PanToTargetCameraController.Instance.PanToNearestFurniture(emptyFurnitures);
			}
		}
		catch (Exception exception)
		{
			// Any exception in this lookup is logged and not rethrown, so the tap ends quietly.
			UnityEngine.Debug.LogException(exception);
		}
	}

	private void _showViewOptions()
	{
		// The RemainingTime setter clears this selection when the time runs out.
		Parent.SelectedSlot = this;
	}

	public void Show(bool show)
	{
		Text = show ? "Tap to order" : string.Empty;
	}
}
