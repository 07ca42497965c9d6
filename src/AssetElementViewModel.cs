/*
 * Wraps one product as a selectable list entry. Instances come only from Create, because the
 * constructor is private. The constructor borrows the parent's UserDataService to look up the
 * product, its thumbnail, its lock state and a VIP-adjusted order time. DisplayNeverOrdered is
 * derived from the stocked and locked flags, and both setters raise its change notification.
 * Refresh recomputes those flags from the service, and selecting the entry hands the product to
 * the callback given at creation.
 */
using System;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;

public class AssetElementViewModel : BaseViewModel
{
    private Action<Product> OnAssetSelected;

    private AssetElementViewModel(BaseViewModel parent, int assetId, Action<Product> onAssetSelected)
    {
        this.UserDataService = parent.UserDataService;
        Parent = parent;
        Asset = this.UserDataService.GetProduct(assetId);
        // Locked when the user's level is strictly below the unlock level: at level 4 with unlock
        // level 5 the entry is locked, and at level 5 it is open.
        Locked = (this.UserDataService.UserData.UserLevel < Asset.UnlockLevel);
        OnAssetSelected = onAssetSelected;
        SpriteName = this.UserDataService.GetItem(assetId).Thumbnail;
        // The base order time is adjusted by getVipOrderTime for the current VIP level.
        OrderTime = this.UserDataService.getVipOrderTime(this.UserDataService.CurrentVIPLevelConfig.VipLevel, Asset.OrderTime);
    }

    public static AssetElementViewModel Create(BaseViewModel parent, int assetId, Action<Product> onAssetSelected)
    {
        return new AssetElementViewModel(parent, assetId, onAssetSelected);

    }
    public Product Asset { get; private set; }

    private bool _locked;
    public bool Locked
    {
        get { return _locked; }
        set
        {
            _locked = value;
            RaisePropertyChanged(()=>Locked);
            RaisePropertyChanged(()=>DisplayNeverOrdered);
        }
    }

    public string LockMessage
    {
        get
        {
            // Only the unlock level is shown, for example "Lvl 5".
            return string.Format("Lvl {0}", Asset.UnlockLevel);
        }
    }

    private bool _hasStockedBefore;
    public bool HasStockedBefore
    {
        get { return _hasStockedBefore; }
        set
        {
            _hasStockedBefore = value;
            RaisePropertyChanged(()=>HasStockedBefore);
            RaisePropertyChanged(()=>DisplayNeverOrdered);
        }
    }

	public bool DisplayNeverOrdered
	{
		// True only for an entry that is unlocked and never stocked. A locked entry or one already
		// stocked hides the marker.
		get { return !_hasStockedBefore && !_locked; }
	}

    private bool _isWearing;
    public bool IsWearing
    {
        get { return _isWearing; }
        set
        {
            _isWearing = value;
            RaisePropertyChanged(()=>IsWearing);
        }
    }

    private MvxCommand _SelectAssetCommand;
    public System.Windows.Input.ICommand SelectAssetCommand
    {
        // Created on first read and cached, so bindings always get the same command instance.
        get { return _SelectAssetCommand ?? (_SelectAssetCommand = new MvxCommand(SelectAsset)); }
    }

    private void SelectAsset()
    {
        OnAssetSelected(Asset);
    }

    private string _spriteName;
    public string SpriteName
    {
        get { return _spriteName; }
        set
        {
            _spriteName = value;
            RaisePropertyChanged(() => SpriteName);
        }
    }

    private int _orderTime;
    public int OrderTime
    {
        get { return _orderTime; }
        set
        {
            _orderTime = value;
            RaisePropertyChanged(()=>OrderTime);
        }
    }

    public void Refresh()
    {
        // With no product, the entry is treated as locked and never stocked, which makes
        // DisplayNeverOrdered false.
        if(Asset == null)
        {
            HasStockedBefore = false;
            Locked = true;
            return;
        }

        HasStockedBefore = this.UserDataService.HasStockedBefore(Asset.ProductId);
        Locked = (this.UserDataService.UserData.UserLevel < Asset.UnlockLevel);

    }
}
