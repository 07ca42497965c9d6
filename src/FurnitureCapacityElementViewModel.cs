/*
 * View model for one furniture type's row in the capacity list of the current boutique. Counts
 * come from GameController's furniture service on construction and on every Refresh. Select
 * computes a coin price and shows confirm and cancel. Confirm with enough coins buys, refreshes
 * and shows a congratulation; cancel and the gem button only hide the prompt. The boutique is read
 * from GameController on every use, so a row follows whichever boutique is current.
 */
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using SellaZo;
using SellaZo.Models.DB;

/// <summary>
/// One furniture type's capacity in the current boutique (placed of maximum), and the coin purchase
/// of one more place: select shows the price, confirm buys, cancel hides it again.
/// </summary>
public class FurnitureCapacityElementViewModel : BaseViewModel
{
    private readonly UserDataService _userDataService;
    private readonly int _furnitureTypeId;

    public FurnitureCapacityElementViewModel(UserDataService userDataService, int furnitureTypeId)
    {
        _userDataService = userDataService;
        _furnitureTypeId = furnitureTypeId;
        // A type missing from the user data leaves the icon null, but the counts are still read.
        FurnitureType furnitureType = _userDataService.GetFurnitureType(furnitureTypeId);
        if (furnitureType != null)
        {
            FurnitureTypeIcon = furnitureType.FurnitureImagePath;
        }
        Refresh();
    }

    public int FurnitureTypeId { get { return _furnitureTypeId; } }

    /// <summary>
    /// Read on each use rather than fixed at construction.
    /// </summary>
    private int BoutiqueId { get { return GameController.Instance.CurrentBoutiqueId; } }

    /// <summary>
    /// Reads the counts again from the furniture service.
    /// </summary>
    public void Refresh()
    {
        var furnitureService = GameController.Instance.FurnitureService;
        CurrentOccupiedCapacity = furnitureService.GetOccupiedCapacity(BoutiqueId, _furnitureTypeId);
        CurrentMaxCapacity = furnitureService.GetCurrentMaxCapacity(BoutiqueId, _furnitureTypeId);
        // The value of UpdateGrid carries no meaning; flipping it only produces a change
        // notification that makes bound views redraw.
        UpdateGrid = !UpdateGrid;
    }

    // A type without a limit (maximum int.MaxValue) has no capacity to show.
    public bool HasLimit
    {
        // Example: a maximum of 5 gives true, and a maximum of int.MaxValue gives false.
        get { return CurrentMaxCapacity < int.MaxValue; }
    }

    private void HideConfirm()
    {
        // Both prices drop to 0 while hidden; OnSelectCommand sets CoinPrice again before showing
        // the prompt.
        CoinPrice = 0;
        GemPrice = 0;
        ShowConfirmCancel = false;
        UpdateGrid = !UpdateGrid;
    }

    private int _currentOccupiedCapacity;
    public int CurrentOccupiedCapacity
    {
        get { return _currentOccupiedCapacity; }
        set { _currentOccupiedCapacity = value; RaisePropertyChanged(() => CurrentOccupiedCapacity); }
    }

    private int _currentMaxCapacity;
    public int CurrentMaxCapacity
    {
        get { return _currentMaxCapacity; }
        set { _currentMaxCapacity = value; RaisePropertyChanged(() => CurrentMaxCapacity); }
    }

    private string _furnitureTypeIcon;
    public string FurnitureTypeIcon
    {
        get { return _furnitureTypeIcon; }
        set { _furnitureTypeIcon = value; RaisePropertyChanged(() => FurnitureTypeIcon); }
    }

    private bool _active;
    public bool Active
    {
        get { return _active; }
        set { _active = value; RaisePropertyChanged(() => Active); }
    }

    private int _coinPrice;
    public int CoinPrice
    {
        get { return _coinPrice; }
        set { _coinPrice = value; RaisePropertyChanged(() => CoinPrice); }
    }

    private int _gemPrice;
    public int GemPrice
    {
        get { return _gemPrice; }
        set { _gemPrice = value; RaisePropertyChanged(() => GemPrice); }
    }

    private bool _showConfirmCancel;
    public bool ShowConfirmCancel
    {
        get { return _showConfirmCancel; }
        set { _showConfirmCancel = value; RaisePropertyChanged(() => ShowConfirmCancel); }
    }

    private bool _updateGrid;
    public bool UpdateGrid
    {
        get { return _updateGrid; }
        set { _updateGrid = value; RaisePropertyChanged(() => UpdateGrid); }
    }

    private bool _showExpandBoutiqueCongrats;
    public bool ShowExpandBoutiqueCongrats
    {
        get { return _showExpandBoutiqueCongrats; }
        set { _showExpandBoutiqueCongrats = value; RaisePropertyChanged(() => ShowExpandBoutiqueCongrats); }
    }

    private string _expandBoutiqueCongratsMessage;
    public string ExpandBoutiqueCongratsMessage
    {
        get { return _expandBoutiqueCongratsMessage; }
        set { _expandBoutiqueCongratsMessage = value; RaisePropertyChanged(() => ExpandBoutiqueCongratsMessage); }
    }

    // The price of one more place: the service's upgrade cost with the player's VIP reduction.
    public ICommand OnSelectCommand
    {
        get
        {
            // Every read of this property, and of the commands below, builds a new command object
            // that runs the same code.
            return new MvxCommand(() =>
            {
                // The base cost from the furniture service and the player's VIP level go into
                // getVipUpgradeCapacityCost, whose result is the shown price. GemPrice is not set,
                // so it stays 0.
                CoinPrice = _userDataService.getVipUpgradeCapacityCost(_userDataService.CurrentVIPLevelConfig.VipLevel,
                    GameController.Instance.FurnitureService.GetUpgradeCapacityCost(BoutiqueId, _furnitureTypeId));
                ShowConfirmCancel = true;
                UpdateGrid = !UpdateGrid;
            });
        }
    }

    // Short on coins opens the store for the price, as the buy capacity popup does.
    public ICommand OnConfirmCoinCommand
    {
        get
        {
            return new MvxCommand(() =>
            {
                // Checks against the price set at select time. When coins are short, the store
                // opens for that amount and the prompt stays open.
                if (!_userDataService.CanSpendCoin(CoinPrice))
                {
                    GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_COIN, CoinPrice);
                    return;
                }
                // Refresh runs after the purchase, so the message uses the new maximum; if it
                // becomes 5, the message reads "Capacity increased to 5".
                GameController.Instance.FurnitureService.BuyFurnitureCapacity(BoutiqueId, _furnitureTypeId);
                HideConfirm();
                Refresh();
                ExpandBoutiqueCongratsMessage = string.Format("Capacity increased to {0}", CurrentMaxCapacity);
                ShowExpandBoutiqueCongrats = true;
            });
        }
    }

    public ICommand OnConfirmGemCommand
    {
        // The gem button only hides the prompt; no gem purchase is made.
        get { return new MvxCommand(HideConfirm); }
    }

    public ICommand OnCancelCommand
    {
        get { return new MvxCommand(HideConfirm); }
    }

    public ICommand OnCongratsFinishCommand
    {
        // Only hides the congratulation; the counts were already refreshed on confirm.
        get { return new MvxCommand(() => ShowExpandBoutiqueCongrats = false); }
    }
}
