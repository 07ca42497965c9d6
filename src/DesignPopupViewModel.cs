/*
 * Holds the values a design popup shows for one product and a small state for the design step.
 * Assigning Product copies that product's costs, gains, quantity, thumbnail and name into bindable
 * properties, and each setter raises a change notification. Each cost uses the gem price when it
 * is positive and otherwise the coin price, and the matching currency label is set from the same
 * test. Order time and design cost are passed through UserDataService with the current VIP level,
 * so the constructor's service and its VIP config must be ready before Product is set.
 */
using SellaZo.Models.DB;
using System.Windows.Input;
using Cirrious.CrossCore.Plugins;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Plugins.Messenger;

public class DesignPopupViewModel : BaseViewModel
{

	/// <summary>
	/// Popup stage. DesignCommand moves it from None to FinishDesign.
	/// </summary>
	public enum DesignPopupState
	{
		None,
		StartDesign,
		FinishDesign
	};

	#region Fields

	private DesignPopupState _state;
	private Product _product;
	private int _orderCost;
	private int _coinGain;
	private int _xpGain;
	private float _orderTime;
	private int _quantity;
	private int _designCost;
	private string _productThumbnail;
	private string _productName;

	private bool _isDesignGem;
	private string _designCostCurrency;
	private string _orderCostCurrency;

	#endregion

	#region Constructor


	
	#endregion

	#region Member Functions
	
	public DesignPopupViewModel( UserDataService userDataService)
	{
		UserDataService = userDataService;
	}


	#endregion

	#region Input Fields

	public DesignPopupState State
	{
		get
		{
	    return this._state;
		}
		set
		{
	    this._state = value;
	    this.RaisePropertyChanged( () => this.State );
		}
	}
		

	public Product Product
	{
		get
		{
	    return this._product;
		}
		set
		{
	    	this._product = value;
			// A null product is stored, but the derived properties keep the values from the
			// previous product.
			if(_product != null)
			{
				// A gem price of zero or less means no gem price. For example, GemOrderCost 0 with
				// OrderCost 50 gives 50, while GemOrderCost 3 gives 3.
				OrderCost = _product.GemOrderCost <= 0 ? _product.OrderCost : _product.GemOrderCost;
			    CoinGain = _product.TotalCoinsGain;
			    XpGain = _product.OrderXpGain;
			    OrderTime = UserDataService.getVipOrderTime(UserDataService.CurrentVIPLevelConfig.VipLevel, _product.OrderTime );
				// Both branches go through getDesignCost with the current VIP level. Only the base
				// price passed in differs: the coin DesignCost, or the GemDesignCost when that is
				// positive.
				DesignCost = _product.GemDesignCost <= 0 ? UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, _product.DesignCost) : UserDataService.getDesignCost(UserDataService.CurrentVIPLevelConfig.VipLevel, _product.GemDesignCost);
				// These labels use the same `<= 0` tests as the two cost lines above, so a cost
				// and its currency stay paired.
				OrderCostCurrency = _product.GemOrderCost <= 0 ? "coin" : "gem";
				DesignCostCurrency = _product.GemDesignCost <= 0 ? "coin" : "gem";
			    Quantity = _product.Quantity;
			    ProductThumbnail = _product.GetThumbnail();
			    ProductName = _product.Name;
			}
		}
	}
	
	public int OrderCost
	{
		get
		{
	    return this._orderCost;
		}
		set
		{
	    this._orderCost = value;
	    this.RaisePropertyChanged( () => this.OrderCost );
		}
	}
	
	public int CoinGain
	{
		get
		{
	    return this._coinGain;
		}
		set
		{
	    this._coinGain = value;
	    this.RaisePropertyChanged( () => this.CoinGain );
		}
	}
	
	public int XpGain
	{
		get
		{
	    return this._xpGain;
		}
		set
		{
	    this._xpGain = value;
	    this.RaisePropertyChanged( () => this.XpGain );
		}
	}
	
	public float OrderTime
	{
		get
		{
	    return this._orderTime;
		}
		set
		{
	    this._orderTime = value;
	    this.RaisePropertyChanged( () => this.OrderTime );
		}
	}
	
	public int Quantity
	{
		get
		{
	    return this._quantity;
		}
		set
		{
	    this._quantity = value;
	    this.RaisePropertyChanged( () => this.Quantity );
		}
	}
	
	public int DesignCost
	{
		get
		{
	    return this._designCost;
		}
		set
		{
	    this._designCost = value;
	    this.RaisePropertyChanged( () => this.DesignCost );
		}
	}

	public string ProductThumbnail
	{
		get
		{
	    return this._productThumbnail;
		}
		set
		{
	    this._productThumbnail = value;
	    this.RaisePropertyChanged( () => this.ProductThumbnail );
		}
	}
	
	public string ProductName
	{
		get
		{
	    return this._productName;
		}
		set
		{
	    this._productName = value;
	    this.RaisePropertyChanged( () => this.ProductName );
		}
	}

	public bool IsDesignGem
	{
		get
		{
	    return this._isDesignGem;
		}
		set
		{
	    this._isDesignGem = value;
	    this.RaisePropertyChanged( () => this.IsDesignGem );
		}
	}
	
	public string DesignCostCurrency
	{
		get
		{
	    return this._designCostCurrency;
		}
		set
		{
	    this._designCostCurrency = value;
	    this.RaisePropertyChanged( () => this.DesignCostCurrency );
		}
	}
	
	public string OrderCostCurrency
	{
		get
		{
	    return this._orderCostCurrency;
		}
		set
		{
	    this._orderCostCurrency = value;
	    this.RaisePropertyChanged( () => this.OrderCostCurrency );
		}
	}

	#endregion

	#region Commands


	public ICommand DesignCommand
	{		
		get
		{
			// The command is created on the first read and the same instance is returned after
			// that.
			return _designCommand ?? (_designCommand = new MvxCommand(_design));
		}		
	}
	ICommand _designCommand = null;	


	private void _design()
	{
		// The command acts only from None. In any other state it does nothing.
		if (this.State == DesignPopupState.None) {
			this.State = DesignPopupState.FinishDesign;
		}
	}

	#endregion

	public void Init()
	{
		
	}

	protected override void Dispose (bool disposing)
	{
		
	}	   
}
