/*
 * Backs a popup that offers to raise how many items of one furniture type the current boutique can
 * hold. Init takes the boutique from the game controller and the type from its parameters, then
 * fills the bindable cost, capacities, label and icon. BuyCommand either buys the capacity or
 * opens the coin purchase panel. Dispose clears the static showing flag and calls back the
 * requester.
 */
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using System.Linq;
using System.Windows.Input;

public class BuyCapacityPopupViewModel : BaseViewModel
{
    ///////////////////////////////////////////////////////////////////////////////
	/// INNER CLASS
	///////////////////////////////////////////////////////////////////////////////
	public class Parameters
	{
				// Furniture Type
		public int FurnitureTypeId { get; set; }
		
	}
	
	private string _unlockDescription;
	public string UnlockDescription
	{
		get{ return _unlockDescription; }
		set
		{
			_unlockDescription = value;
			RaisePropertyChanged(() => UnlockDescription);
		}
	}
	
	private string _furnitureTypeIcon;
	public string FurnitureTypeIcon
	{
		get{ return _furnitureTypeIcon; }
		set
		{
			_furnitureTypeIcon = value;
			RaisePropertyChanged(() => FurnitureTypeIcon);
		}
	}
	
	private int _currentCapacity;
	public int CurrentCapacity
	{
		get{ return _currentCapacity; }
		set
		{
			_currentCapacity = value;
			RaisePropertyChanged(() => CurrentCapacity);
		}
	}
	
	private int _nextCapacity;
	public int NextCapacity
	{
		get{ return _nextCapacity; }
		set
		{
			_nextCapacity = value;
			RaisePropertyChanged(() => NextCapacity);
		}
	}
	
	private int _coinUpgradeCost;
	public int CoinUpgradeCost
	{
		get{ return _coinUpgradeCost; }
		set
		{
			_coinUpgradeCost = value;
			RaisePropertyChanged(() => CoinUpgradeCost);
		}
	}
	
	public BuyCapacityPopupViewModel(UserDataService userDataService)
	{
		this.UserDataService = userDataService;
	}
	
	/// <summary>
	/// Static, so one flag is shared by every instance: Init sets it and Dispose clears it, which
	/// lets other code tell whether such a popup is open.
	/// </summary>
	public static bool IsShowing = false;

	private int boutiqueId;
	private int furnitureTypeId;
	
	public void Init(Parameters parameters)
	{	
		IsShowing = true;
		boutiqueId = GameController.Instance.CurrentBoutiqueId;
		furnitureTypeId = parameters.FurnitureTypeId;
		
		var furnitureType = UserDataService.FurnitureTypeList.Where(x=>x.FurnitureTypeId == furnitureTypeId).FirstOrDefault();
		// The furniture service supplies the base cost, and getVipUpgradeCapacityCost adjusts it
		// by the player's VIP level; the adjusted value is both shown and checked against the
		// balance.
		CoinUpgradeCost = UserDataService.getVipUpgradeCapacityCost(UserDataService.CurrentVIPLevelConfig.VipLevel, GameController.Instance.FurnitureService.GetUpgradeCapacityCost(boutiqueId, furnitureTypeId)); 
		CurrentCapacity = GameController.Instance.FurnitureService.GetCurrentMaxCapacity(boutiqueId, furnitureTypeId); 
		NextCapacity = GameController.Instance.FurnitureService.GetNextMaxCapacity(boutiqueId, furnitureTypeId); 
		// An unknown furniture type id leaves the label and icon at their previous values, yet the
		// cost and capacities above are still filled.
		if (furnitureType != null)
		{
			UnlockDescription = string.Format("Increase capacity of {0}s?", furnitureType.Name);
			FurnitureTypeIcon = furnitureType.FurnitureImagePath;
		}
	}

	protected override bool DoClose()
	{
		return Close(this);
	}
	
	private ICommand _buyCommand;
	public ICommand BuyCommand
	{
		get
		{
			if (_buyCommand == null) 
				_buyCommand = new MvxCommand(() => 
				{
					// The furniture service buys the capacity only when CanSpendCoin accepts the
					// cost; the sound plays and the popup closes after the purchase.
					if ( UserDataService.CanSpendCoin(CoinUpgradeCost) )
					{
						GameController.Instance.FurnitureService.BuyFurnitureCapacity(boutiqueId, furnitureTypeId);
						GameController.Instance.SoundService.PlaySoundEffect("UnlockSomething", false);
						CloseCommand.Execute(null);						
					}
					else
					{
						// When the player is short of coins, the coin purchase panel opens with
						// the needed amount, and the popup stays open.
						GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_COIN, CoinUpgradeCost);
					}
				});
			return _buyCommand;
		}
	}

	protected override void Dispose(bool disposing)
	{
		IsShowing = false;

		// The requester gets null here whether or not anything was bought.
		if (RequestedBy != null && RequestedBy.CallBack != null)
		{
			RequestedBy.CallBack(null);
		}
		
		base.Dispose(disposing);
	}
}
