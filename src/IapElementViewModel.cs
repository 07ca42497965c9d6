/*
 * Presents one in-app purchase package as bindable text: name, gain, price, description and VIP
 * bonus details. The constructor derives a name prefix and currency label from IapPackage.Type and
 * computes the displayed gain. It then copies price and description and calls CheckAndEnableVIP to
 * fill the VIP fields. Selecting the package hands its Sku to the callback supplied at
 * construction.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using JetBrains.Annotations;
using System.Windows.Input;
using Cirrious.CrossCore.Core;
using Cirrious.CrossCore;

public class IapElementViewModel : BaseViewModel 
{
	private string _Gain = string.Empty;
	private string _KeyGain = string.Empty;
	private string _Price = "0";
	private string _Description = string.Empty;
	private string _VipDescription = string.Empty;
	private string _packageVipPts = string.Empty;
	/// <summary>
	/// Kept only when the package Type is outside 1 to 4.
	/// </summary>
	private string _PackageName = "coins_1";
    private bool _isHighlight = false;
    private bool _showKeysContainer = false;
    private bool _showVipPointsLabel = false;
	private Action<string> _buyCallback = null;

    public IapElementViewModel(BaseViewModel parent, IapPackage IapPackage,Action<string> cb) 
    {
		this._buyCallback = cb;
        Parent = parent;
        // The gain and VIP calculations below read this shared service.
        UserDataService = parent.UserDataService;

        this.IapPackage = IapPackage;

        string currency = string.Empty;

        // Types 1 to 4 select cash, gems, keys or tickets; for example, Type 2 with id 5 gives
        // PackageName "gem_5". Any other type keeps the default name and an empty currency.
        if (IapPackage.Type == 1)
        {
            PackageName = "coin_" + IapPackage.IapPackageId;
            currency = "Cash";
        }
        else if (IapPackage.Type == 2)
        {
            PackageName = "gem_" + IapPackage.IapPackageId;
            currency = "Gems";
        }
        else if(IapPackage.Type == 3)
        {
            ShowKeysContainer = true;
            PackageName = "keys_" + IapPackage.IapPackageId;
            currency = "Keys";
        }
        else if (IapPackage.Type == 4)
        {
            ShowKeysContainer = true;
            PackageName = "tickets_" + IapPackage.IapPackageId;
            currency = "Tickets";
        }

        // Keys and tickets show the package gain unchanged in KeyGain. Every other type passes
        // through getVipIapBonus for the current VIP level and is shown in Gain.
        if (IapPackage.Type == 3 || IapPackage.Type == 4)
        {
            KeyGain = IapPackage.Gain + " " + currency;
        }
        else
        {
            Gain = UserDataService.getVipIapBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, IapPackage.Gain) +  " " + currency;	
        }

        Price = IapPackage.Cost;
        Description = IapPackage.Description;     
		// Must run after Description is assigned, because it may trim that text.
		CheckAndEnableVIP();
    }

	#region CONTROLS

    public string Gain
    {
        get { return _Gain; }
        set { _Gain = value; RaisePropertyChanged(() => Gain); }
    }

    public string KeyGain
    {
        get { return _KeyGain; }
        set { _KeyGain = value; RaisePropertyChanged(() => KeyGain); }
    }

    public string Price
    {
        get { return _Price; }
        set { _Price = value; RaisePropertyChanged(() => Price); }
    }

    public string Description
    {
		get { return _Description; }
		set { _Description = value; RaisePropertyChanged(() => Description); }
    }

    public string VipDescription
    {
        get { return _VipDescription; }
        set { _VipDescription = value; RaisePropertyChanged(() => VipDescription); }
    }

    public string PackageVipPts
    {
		get { return _packageVipPts; }
		set { _packageVipPts = value; RaisePropertyChanged(() => PackageVipPts); }
    }

	public string PackageName
    {
		get { return _PackageName; }
		set { _PackageName = value; RaisePropertyChanged(() => PackageName); }
    }

    public bool IsHighlight
    {
        get { return _isHighlight; }
        set { _isHighlight = value; RaisePropertyChanged(() => IsHighlight); }
    }

    public bool ShowKeysContainer
    {
        get { return _showKeysContainer; }
        set { _showKeysContainer = value; RaisePropertyChanged(() => ShowKeysContainer); }
    }

    public bool ShowVipPointsLabel
    {
        get { return _showVipPointsLabel; }
        set { _showVipPointsLabel = value; RaisePropertyChanged(() => ShowVipPointsLabel); }
    }

    public IapPackage IapPackage
    {
        get;
        protected set;
    }

    /// <summary>
    /// Does nothing unless the VIP feature is enabled. When the current level's IAPCurrencyBought
    /// is positive, e.g. 10, VipDescription becomes "+10% bonus" and Description is cut at its
    /// first " bonus", so "200 Gems bonus pack" becomes "200 Gems". With zero, VipDescription is
    /// empty and Description is left as is.
    /// </summary>
    public void CheckAndEnableVIP()
    {
        int idx = 0;
        if (GameController.Instance.IsVIPFeatureEnabled)
        {
            ShowVipPointsLabel = true;
            VipDescription = UserDataService.CurrentVIPLevelConfig.IAPCurrencyBought > 0 ? string.Format("+{0}% bonus", UserDataService.CurrentVIPLevelConfig.IAPCurrencyBought) : string.Empty;
            PackageVipPts = IapPackage.VipPoint.ToString();

            if (string.IsNullOrEmpty(VipDescription) == false)
            {
                idx = Description.IndexOf(" bonus");
                if (idx != -1)
                {
                    Description = Description.Substring(0, idx);
                }
            }
        }
    }
		
    #endregion

    private ICommand _SelectIapPackageCommand;
    public ICommand SelectIapPackageCommand
    {
        get
        {
            return _SelectIapPackageCommand
                ?? (_SelectIapPackageCommand = new MvxCommand(() =>
                {
                    // The Sku is read when the command executes, not when it is created, and the
                    // command instance itself is cached after the first read.
                    string sku = IapPackage.Sku;
					_buyCallback(sku);
                }));
        }
    }
		
}
