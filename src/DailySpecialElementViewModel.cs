/*
 * Builds one tile of a daily-special list and computes its thumbnail, brand image, price,
 * discounted price, discount percent, sold state and free flag once in the constructor. The price
 * comes from a product's design cost, where a positive gem cost wins, or from the user data
 * service's unlock cost. IsTodayOnly decides whether daily-special pricing replaces the full cost.
 * BuyCommand sends undesigned products that the user's level allows to the design flow and
 * everything else to unlock-or-buy. On success it refreshes IsSold, hands the object to OnBuyItem
 * and may re-select the item if it was being previewed.
 */
using System;
using System.Linq;
using System.Windows.Input;
using UnityEngine;
using SellaZo.Services;
using SellaZo.Models.DB;

using Cirrious.MvvmCross.ViewModels;

using EvdaFen.Threading;

public class DailySpecialElementViewModel : DressupElementViewModel
{
	private CurrencyType _CurrencyType;
	
	private string _ItemCollectionThumbnail = String.Empty;
	
	private bool _IsTodayOnly;
	
	private int _Discount;
	
	private int _Cost;
	
	private int _DiscountCost;
	
	private bool _IsSold;
	
	private string _ItemThumbnail;
	
	private bool _IsFree;
	
	/// <summary>
	/// Called with the bought object after a successful design or unlock; the panel passes its own
	/// OnBuyItem here.
	/// </summary>
	public Action<IDressupObject> OnBuyItem;
	
	public DailySpecialElementViewModel(int index, UserDataService userDataService, IDressupViewModel parent, IDressupObject dressupObject, bool isTodayOnly, Action<IDressupObject> onBuyItem) : base(index, userDataService, parent, dressupObject, null)
	{
		OnBuyItem = onBuyItem;
		
		DressupObject = dressupObject;
		
		ItemThumbnail = DressupObject.GetThumbnail();
		
		Name = dressupObject.GetName();
		
		Item item = this.UserDataService.GetItem(DressupObject.GetItemId());
		
		Brand brand = null;
		
		if(item != null)
		{
			brand = this.UserDataService.GetBrand(item.BrandId);
		}
		
		// The brand image is used only when the brand exists and its BrandImagePath does not
		// contain "main" in any letter case. Otherwise ItemCollectionThumbnail keeps its empty
		// default.
		if(brand != null && !brand.BrandImagePath.ToLower().Contains("main"))
		{
			ItemCollectionThumbnail = string.Format("{0}",brand.BrandSmallImagePath);
		}
		
		var levelIndex = this.UserDataService.CurrentVIPLevelConfig.VipLevel;
		
		if(DressupObject is Product)
		{
			Product product = (Product)DressupObject;
			// A positive GemDesignCost prices the item in gems, and zero or negative falls back to
			// the coin DesignCost; both pass through getDesignCost with the VIP level. Example:
			// GemDesignCost 0 and DesignCost 500 give a coin price of getDesignCost(level, 500).
			Cost = product.GemDesignCost <= 0 ? this.UserDataService.getDesignCost(levelIndex, product.DesignCost) : this.UserDataService.getDesignCost(levelIndex, product.GemDesignCost);
			CurrencyType = product.GemDesignCost <= 0 ? CurrencyType.CURRENCY_COIN : CurrencyType.CURRENCY_GEM;
		}
		else if(DressupObject is DressupViewModel.CurrentlyWornItem)
		{
			DressupViewModel.CurrentlyWornItem unlockableItem = (DressupViewModel.CurrentlyWornItem)DressupObject;
			// A worn item without a Product leaves Cost at 0 and CurrencyType at its default, so
			// IsFree becomes true.
			if(unlockableItem.Product != null)
			{
				Cost = unlockableItem.Product.GemDesignCost <= 0 ? this.UserDataService.getDesignCost(levelIndex, unlockableItem.Product.DesignCost) : this.UserDataService.getDesignCost(levelIndex, unlockableItem.Product.GemDesignCost);
				CurrencyType = unlockableItem.Product.GemDesignCost <= 0 ? CurrencyType.CURRENCY_COIN : CurrencyType.CURRENCY_GEM;
			}
		}
		else
		{
			bool isGem;
			Cost = this.UserDataService.GetUnlockItemCost (DressupObject, out isGem);
			CurrencyType = isGem ? CurrencyType.CURRENCY_GEM : CurrencyType.CURRENCY_COIN;
		}
		
		// When isTodayOnly is true the full Cost is shown; otherwise GetDailySpecialCost derives
		// the price from Cost. The panel passes true only for the daily-special tab, so this
		// pricing applies on the on-sale tab.
		if(!isTodayOnly)
		{
			DiscountCost = this.UserDataService.GetDailySpecialCost(DressupObject, Cost);
		}
		else
		{
			DiscountCost = Cost;
		}
		
		// Turns a fraction into a whole percent, so 0.25 becomes 25.
		Discount = Mathf.RoundToInt(this.UserDataService.GetDiscountPercent(DressupObject) * 100);
		
		// DressupObject must also implement IUnlockableElement, or this cast throws.
		IsSold = GameController.Instance.UserDataService.HasUserUnlockItem((IUnlockableElement)DressupObject);
		
		IsTodayOnly = isTodayOnly;
		
		// IsWearing is filled in later on the main thread and only when a parent exists. The panel
		// passes a null parent, so its tiles leave it unchanged.
		UIThreadDispatcher.Instance.EnqueueOnMainThread(() => 
		{
			if(this != null)
			{
				if(parent != null)
				{
					IsWearing = parent.IsWearing(DressupItem, DressupObject.UnlockType, DressupObject.UnlockId);
				}
			}
		});
		
		// True while the bundle for the item's unlock level is not yet downloaded.
		isDownloading = !GameController.Instance.OmgBundleUpdateService.IsItemDownloaded(DressupObject.GetUnlockLevel());
		
		// Uses the undiscounted Cost, not DiscountCost.
		IsFree = Cost == 0;
	}
	
	public CurrencyType CurrencyType
	{
		get
		{
			return _CurrencyType;
		}
		set
		{
			_CurrencyType = value;
			RaisePropertyChanged(() => CurrencyType);
		}
	}
	
	public bool IsTodayOnly
	{
		get
		{
			return _IsTodayOnly;
		}
		set
		{
			_IsTodayOnly = value;
			RaisePropertyChanged(() => IsTodayOnly);
		}
	}
	
	public int Discount
	{
		get
		{
			return _Discount;
		}
		set
		{
			_Discount = value;
			RaisePropertyChanged (() => Discount);
		}
	}
	
	public int Cost
	{
		get
		{
			return _Cost;
		}
		set
		{
			_Cost = value;
			RaisePropertyChanged (() => Cost);
		}
	}
	
	public int DiscountCost
	{
		get
		{
			return _DiscountCost;
		}
		set
		{
			_DiscountCost = value;
			RaisePropertyChanged(() => DiscountCost);
		}
	}
	
	public bool IsSold
	{
		get
		{
			return _IsSold;
		}
		set
		{
			_IsSold = value;
			RaisePropertyChanged (() => IsSold);
		}
	}
	
	public string ItemThumbnail
	{
		get
		{
			return _ItemThumbnail;
		}
		set
		{
			_ItemThumbnail = value;
			RaisePropertyChanged (() => ItemThumbnail);
		}
	}
	
	public string ItemCollectionThumbnail
	{
		get
		{
			return _ItemCollectionThumbnail;
		}
		set
		{
			_ItemCollectionThumbnail = value;
			RaisePropertyChanged(() => ItemCollectionThumbnail);
		}
	}
	
	public bool IsFree
	{
		get
		{
			return _IsFree;
		}
		set
		{
			_IsFree = value;
			RaisePropertyChanged(() => IsFree);
		}
	}
	
	public bool IsInDressupView
	{
		get
		{
			if(getDressupViewModel() == null)
			{
				return false;
			}
			
			return true;
		}
	}
	
	public void Update()
	{
		IsSold = GameController.Instance.UserDataService.HasUserUnlockItem((IUnlockableElement)DressupObject);
	}
	
	public void UpdateStatus()
	{
		// Raises the IsWearing notification five frames later through DelayFrame rather than at
		// once.
		GameController.Instance.DelayFrame(5, OnDelayUpdateStatus);
	}
	
	private ICommand _BuyCommand;
	
	public ICommand BuyCommand
	{
		get
		{
			return _BuyCommand ?? (_BuyCommand = new MvxCommand(_OnBuyItem));
		}
	}
	
	private void _OnBuyItem()
	{
		TransactionPlace place = TransactionPlace.NONE;
		
		if(getDressupViewModel() == null)
		{
			place = TransactionPlace.DAILY_POPUP;
		}
		else
		{
			place = TransactionPlace.DAILY_DRESSUP;
		}
		
		// The value is captured before the asynchronous flow starts, so the callback acts on the
		// preview state at the moment of the tap.
		bool lastPreviewing = IsPreviewing;
		
		// The design path is taken only for a product that is not yet designed and whose unlock
		// level the user has reached. Example: a level 10 product at user level 8 goes to
		// UnlockOrBuy instead.
		if(DressupObject.IsProduct() && !this.UserDataService.HasUserDesignedProduct(DressupObject.GetProductId()) && this.UserDataService.UserData.UserLevel >= DressupObject.GetUnlockLevel())
		{
			GameController.Instance.MainMenuViewModel.DressupViewModel.Design((Product)DressupObject, success => 
			                                                                  {
				if(success)
				{
					Update();
					OnBuyItem(DressupObject);
					
					if(lastPreviewing)
					{
						CheckWearingAfterBuy();
					}
				}
			},place);
		}
		else
		{
			GameController.Instance.MainMenuViewModel.DressupViewModel.UnlockOrBuy(DressupObject, success => 
			                                                                       {
				if(success)
				{
					Update();
					OnBuyItem(DressupObject);
					
					if(lastPreviewing)
					{
						CheckWearingAfterBuy();
					}
				}
			},place);
		}
	}
	
	public void CheckWearingAfterBuy()
	{
		// Selects the item only if it is not already worn and the tile sits inside a dressup view.
		if(!IsWearing && IsInDressupView)
		{
			SelectProductCommand.Execute(null);
		}
	}
	
	private void OnDelayUpdateStatus()
	{
		RaisePropertyChanged(() => IsWearing);
	}
}
