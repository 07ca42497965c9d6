/*
 * Drives an in-app purchase panel that lists the packages for one currency at a time (coins, gems,
 * keys or tickets), highlights a package that covers the user's shortfall and shows VIP progress
 * rows. Init resolves the purchase service, builds the product list and sets the message and rows;
 * the Select commands rebuild the list when the user switches tabs. Each product element calls
 * back into BuyIapPackage, which sends coin and gem packages to the store and buys keys and
 * tickets by spending gems. Closing restores any characters Init hid, and Dispose then opens a VIP
 * or VIP level-up panel when flags set earlier ask for it. IapPackage holds one package's data.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using EvdaFen.CustomerService;
using EvdaFen.Services.Iap;
using Cirrious.CrossCore;
using SellaZo.Models.DB;
using SellaZo.Services;
using Cirrious.MvvmCross.ViewModels;
using UnityEngine;

public class IapPanelViewModel : BaseViewModel
{
    /// <summary>
    /// Navigation input for Init: the currency tab to open, how much of that currency the caller
    /// needs (zero or less means no shortfall message), and an action that Init stores in
    /// _callback.
    /// </summary>
    public class Parameters
    {
        public CurrencyType CurrencyType { get; set; }
        public int RequiredAmount { get; set; }
        public Action Callback { get; set; }
    }

    private CurrencyType _currencyType;
    private ObservableCollection<IapElementViewModel> _productList;
    /// <summary>
    /// Resolved in Init; CreateAllItemViewModelList and BuyIapPackage read it, so neither may run
    /// before Init.
    /// </summary>
    private OmgIapService _iapService;
    private Action _callback;
    private bool _showNotEnoughCurrency;
    private bool _showVipRow;
    private bool _showMaxVipRow;
    private bool _showKeyRow;
    private bool _showTicketRow;
    private string _nextVipLevelMessage;
    private string _nextVipLevelPointsMessage;
    /// <summary>
    /// Set by ShowVIPPanel just before closing; Dispose reads it through TryShowVIPPanel to open
    /// the VIP panel once this one is gone.
    /// </summary>
    public bool NeedToShowVIPPanel;
    /// <summary>
    /// Set by CheckAndClosePanel when the VIP level rose; TryPopVIPLevelUpPanel reads it during
    /// Dispose.
    /// </summary>
    public bool NeedToShowVIPLevelUpPanel;
    private string _CurrentVIPLevel = string.Empty;
    private string _message;
    /// <summary>
    /// Whether characters were selectable when the panel opened; Init hides them in that case and
    /// DoClose shows them again.
    /// </summary>
    private bool _wasShowingCustomers;

    public IapPanelViewModel(UserDataService userDataService)
    {
        UserDataService = userDataService;
    }

    public CurrencyType CurrentCurrencyType
    {
        get { return _currencyType; }
        set
        {
            _currencyType = value;
            RaisePropertyChanged(() => CurrentCurrencyType);
        }
    }

    public ObservableCollection<IapElementViewModel> ProductList
    {
        get { return _productList; }
        set
        {
            _productList = value;
            RaisePropertyChanged(() => ProductList);
        }
    }

    public bool ShowNotEnoughCurrency
    {
        get { return _showNotEnoughCurrency; }
        set
        {
            _showNotEnoughCurrency = value;
            RaisePropertyChanged(() => ShowNotEnoughCurrency);
        }
    }

    public bool ShowVipRow
    {
        get { return _showVipRow; }
        set
        {
            _showVipRow = value;
            RaisePropertyChanged(() => ShowVipRow);
        }
    }

    public bool ShowMaxVipRow
    {
        get { return _showMaxVipRow; }
        set
        {
            _showMaxVipRow = value;
            RaisePropertyChanged(() => ShowMaxVipRow);
        }
    }

    public bool ShowKeyRow
    {
        get { return _showKeyRow; }
        set
        {
            _showKeyRow = value;
            RaisePropertyChanged(() => ShowKeyRow);
        }
    }

    public bool ShowTicketRow
    {
        get { return _showTicketRow; }
        set
        {
            _showTicketRow = value;
            RaisePropertyChanged(() => ShowTicketRow);
        }
    }

    public string NextVipLevelMessage
    {
        get { return _nextVipLevelMessage; }
        set
        {
            _nextVipLevelMessage = value;
            RaisePropertyChanged(() => NextVipLevelMessage);
        }
    }

    public string NextVipLevelPointsMessage
    {
        get { return _nextVipLevelPointsMessage; }
        set
        {
            _nextVipLevelPointsMessage = value;
            RaisePropertyChanged(() => NextVipLevelPointsMessage);
        }
    }

    public string CurrentVIPLevel
    {
        get { return _CurrentVIPLevel; }
        set
        {
            _CurrentVIPLevel = value;
            RaisePropertyChanged(() => CurrentVIPLevel);
        }
    }

    public string Message
    {
        get { return _message; }
        set
        {
            _message = value;
            RaisePropertyChanged(() => Message);
        }
    }

    public void Init(Parameters parameters)
    {
        // Must come before CreateAllItemViewModelList, which reads the package lists from this
        // service.
        _iapService = Mvx.Resolve<OmgIapService>();

        ProductList = CreateAllItemViewModelList(parameters.CurrencyType);
        _callback = parameters.Callback;
        
        
        String freeGemId = EvdaFenApplicationDetails.CurrentDetails.AdColonyInfo.V4VCGemsZoneId;
        ShowFreeGemButton = false;

        // Set after the list is built so CheckAndEnableVIP below sees the tab that was opened.
        CurrentCurrencyType = parameters.CurrencyType;

        if (parameters.RequiredAmount > 0)
        {
            if (parameters.CurrencyType == CurrencyType.CURRENCY_GEM)
            {
                // Gem and coin shortfalls subtract the user's balance, while keys and tickets
                // below use RequiredAmount as given. Example: RequiredAmount 50 with 30 gems held
                // gives 20 and the message "You need 20 more gems."
                int requiredGems = parameters.RequiredAmount - UserDataService.UserData.UserGem;
                Message = string.Format("You need {0} more {1}{2}.", requiredGems, "gem", requiredGems <= 1 ? string.Empty : "s");

                //loop gem packages
                foreach (var package in _iapService.IapGemsPackages)
                {
                    //get best value package
                    if (UserDataService.getVipIapBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, package.Gain) - requiredGems > 0)
                    {
                        // Packages are checked in list order, and the first whose getVipIapBonus
                        // value for the current VIP level exceeds the shortfall is highlighted
                        // before the loop stops; if that value equals the gain, gains 10, 25, 60
                        // with a shortfall of 20 highlight the 25 package. If none exceeds it,
                        // nothing is highlighted.
                        IapElementViewModel elementToHighlight = ProductList.Where(x => x.IapPackage == package).FirstOrDefault();
                        if (elementToHighlight != null)
                        {
                            elementToHighlight.IsHighlight = true;
                        }
                       
                        break;
                    }
                }
            }
            else if (parameters.CurrencyType == CurrencyType.CURRENCY_KEY)
            {
                // Keys compare the raw package gain with the requirement, with no VIP bonus
                // applied.
                int requireKeys = parameters.RequiredAmount;
                Message = string.Format("You need {0} more {1}{2}.", requireKeys, "key", requireKeys <= 1 ? string.Empty : "s");

                //loop key packages
                foreach (var package in _iapService.IapKeysPackages)
                {
                    //get best value package
                    if (package.Gain - requireKeys > 0)
                    {
                        IapElementViewModel elementToHighlight = ProductList.Where(x => x.IapPackage == package).FirstOrDefault();
                        if (elementToHighlight != null)
                        {
                            elementToHighlight.IsHighlight = true;
                        }

                        break;
                    }
                }
            }
            else if (parameters.CurrencyType == CurrencyType.CURRENCY_TICKET)
            {
                // Same rule as keys: raw gain against RequiredAmount.
                int requireTickets = parameters.RequiredAmount;
                Message = string.Format("You need {0} more {1}{2}.", requireTickets, "ticket", requireTickets <= 1 ? string.Empty : "s");

                //loop ticket packages
                foreach (var package in _iapService.IapTicketsPackages)
                {
                    //get best value package
                    if (package.Gain - requireTickets > 0)
                    {
                        IapElementViewModel elementToHighlight = ProductList.Where(x => x.IapPackage == package).FirstOrDefault();
                        if (elementToHighlight != null)
                        {
                            elementToHighlight.IsHighlight = true;
                        }

                        break;
                    }
                }
            }
            else
            {
                // Coins use the VIP-adjusted gain like gems; both branches of the suffix choice
                // are empty, so the word always reads "cash".
                int requiredCoins = parameters.RequiredAmount - UserDataService.UserData.UserCoin;
                Message = string.Format("You need {0} more {1}{2}.", requiredCoins, "cash", requiredCoins <= 1 ? string.Empty : string.Empty);

                //loop coin packages
                foreach (var package in _iapService.IapCoinsPackages)
                {
                    //get best value package
                    if (UserDataService.getVipIapBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, package.Gain) - requiredCoins > 0)
                    {
                        IapElementViewModel elementToHighlight = ProductList.Where(x => x.IapPackage == package).FirstOrDefault();
                        if (elementToHighlight != null)
                        {
                            elementToHighlight.IsHighlight = true;
                        }
                       

                        break;
                    }
                }
            }
        }
        else
        {
            Message = string.Empty;
        }

        // A positive RequiredAmount is the only thing that shows the shortfall banner;
        // HideBestPackage clears it after a store purchase.
        ShowNotEnoughCurrency = parameters.RequiredAmount > 0;

        CheckAndEnableVIP();

        // Remembered so DoClose only restores characters that this panel hid.
        _wasShowingCustomers = GameController.Instance.CharacterService.CanSelectCharacter;
        if (_wasShowingCustomers)
        {
            GameController.Instance.CharacterService.HideCharacters();
        }

        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogScreen("Iap");
    }

    /// <summary>
    /// Sets which of the four info rows is visible for CurrentCurrencyType and, when the VIP
    /// feature is on, the current level name and points text, then lets every product element
    /// refresh its own VIP state. Called from Init, the gem and coin tabs and after a successful
    /// store purchase.
    /// </summary>
    void CheckAndEnableVIP()
    {
        VIPLevelConfig currentConfig = UserDataService.CurrentVIPLevelConfig;

        if (GameController.Instance.IsVIPFeatureEnabled)
        {
            //VIPLevel data
            CurrentVIPLevel = UserDataService.CurrentVIPLevelConfig.DisplayName.ToString();

            if (CurrentCurrencyType == CurrencyType.CURRENCY_COIN || CurrentCurrencyType == CurrencyType.CURRENCY_GEM)
            {
                VIPLevelConfig currentVIPConfig = UserDataService.GetVIPLevelConfig(UserDataService.CurrentVIPLevelConfig.VipLevel);

                if (currentVIPConfig != null)
                {
                    // Asks for the config one level up; the VIP row is shown only when the current
                    // level is unlocked and that config reports a level other than the current
                    // one, otherwise the max-level row is shown.
                    VIPLevelConfig nextVIPConfig = UserDataService.GetVIPLevelConfig(UserDataService.CurrentVIPLevelConfig.VipLevel + 1);

                    //can unlock next VIP
                    if (currentVIPConfig.Unlocked && nextVIPConfig.VipLevel != UserDataService.CurrentVIPLevelConfig.VipLevel)
                    {
                        ShowKeyRow = false;
                        ShowTicketRow = false;
                        ShowVipRow = true;
                        ShowMaxVipRow = false;

                        // Points text is the current level config's RequirePoints minus the user's
                        // VIP points, e.g. 500 - 320 gives "180"; the level text names the current
                        // level plus one.
                        NextVipLevelPointsMessage = currentVIPConfig == null ? string.Empty : string.Format("{0}",
                            currentVIPConfig.RequirePoints - UserDataService.UserData.UserVIP_Pt);
                        NextVipLevelMessage = currentVIPConfig == null ? string.Empty : string.Format("points to reach VIP {0}!",
                            currentVIPConfig.VipLevel + 1);
                    }
                    else
                    {
                        ShowVipRow = false;
                        ShowMaxVipRow = true;
                        ShowKeyRow = false;
                        ShowTicketRow = false;
                    }
                }
                else
                {
                    // No config for the current level hides every row.
                    ShowVipRow = false;
                    ShowMaxVipRow = false;
                    ShowKeyRow = false;
                    ShowTicketRow = false;
                }
            }
            else if (CurrentCurrencyType == CurrencyType.CURRENCY_KEY)
            {
                ShowVipRow = false;
                ShowMaxVipRow = false;
                ShowKeyRow = true;
                ShowTicketRow = false;

            }
            else if (CurrentCurrencyType == CurrencyType.CURRENCY_TICKET)
            {
                ShowVipRow = false;
                ShowMaxVipRow = false;
                ShowKeyRow = false;
                ShowTicketRow = true;
            }

            // Runs over the list built for the current tab, so it has to follow any rebuild of
            // ProductList.
            foreach (var iapElementViewModel in ProductList)
            {
                iapElementViewModel.CheckAndEnableVIP();
            }
        }
        else
        {
            // With VIP disabled only the key or ticket row is switched on; the other row flags
            // keep whatever values they already had.
            CurrentVIPLevel = string.Empty;

            if (CurrentCurrencyType == CurrencyType.CURRENCY_KEY)
            {
                ShowKeyRow = true;
            }
            else if (CurrentCurrencyType == CurrencyType.CURRENCY_TICKET)
            {
                ShowTicketRow = true;
            }
        }
    }

    /// <summary>
    /// Clears the shortfall banner and every highlight; called after a successful store purchase.
    /// </summary>
    public void HideBestPackage()
    {
        ShowNotEnoughCurrency= false;
        foreach (var iapElementViewModel in ProductList)
        {
            iapElementViewModel.IsHighlight = false;
        }
    }

    #region Show VIP Panel

    /// <summary>
    /// Builds a new command on each read, unlike the cached commands further down.
    /// </summary>
    public ICommand ShowVIPCommand
    {
        get
        {
            return new MvxCommand(ShowVIPPanel);
        }
    }

    /// <summary>
    /// Only flags the request and closes; the VIP panel opens later from Dispose through
    /// TryShowVIPPanel.
    /// </summary>
    private void ShowVIPPanel()
    {
        NeedToShowVIPPanel = true;

        DoClose();
    }

    /// <summary>
    /// Opens the VIP panel when ShowVIPPanel asked for it and returns that flag; IsVipPanelShowing
    /// stays true until the shown panel's close callback clears it.
    /// </summary>
    public bool TryShowVIPPanel()
    {
        if (NeedToShowVIPPanel)
        {
            VIPPanelViewModel viewModel = new VIPPanelViewModel(UserDataService);
            VIPLevelConfig nextVIPConfig = UserDataService.GetVIPLevelConfig(UserDataService.CurrentVIPLevelConfig.VipLevel + 1);

            if (nextVIPConfig.Unlocked)
            {
                viewModel.SelectedVIPLevelConfig = nextVIPConfig;
            }

            GameController.Instance.IsVipPanelShowing = true;
            ShowViewModel<VIPPanelViewModel>(closeCallback: (object temp) =>
            {
                GameController.Instance.IsVipPanelShowing = false;
            });
        }

        return NeedToShowVIPPanel;
    }
    #endregion
    #region Shoe gem button

    private bool _ShowFreeGemButton ;

    public bool ShowFreeGemButton {
        get {
            return _ShowFreeGemButton;
        }
        set {
            _ShowFreeGemButton = value;
            RaisePropertyChanged(()=> ShowFreeGemButton);
        }
    }
    #endregion
    #region Change currency

    private ICommand _ShowGemPackageCommand;
    /// <summary>
    /// Commands are created on first read and reused afterwards.
    /// </summary>
    public ICommand ShowGemPackageCommand
    {
        get
        {
            return _ShowGemPackageCommand ?? (_ShowGemPackageCommand = new MvxCommand(SelectGemPackage));
        }
    }

    private ICommand _ShowCoinPackageCommand;
    public ICommand ShowCoinPackageCommand
    {
        get
        {
            return _ShowCoinPackageCommand ?? (_ShowCoinPackageCommand = new MvxCommand(SelectCoinPackage));
        }
    }

    private ICommand _ShowKeyPackageCommand;
    public ICommand ShowKeyPackageCommand
    {
        get
        {
            return _ShowKeyPackageCommand ?? (_ShowKeyPackageCommand = new MvxCommand(SelectKeyPackage));
        }
    }

    private ICommand _ShowKicketPackageCommand;
    public ICommand ShowTicketPackageCommand
    {
        get
        {
            return _ShowKicketPackageCommand ?? (_ShowKicketPackageCommand = new MvxCommand(SelectTicketPackage));
        }
    }

    private ICommand _GetFreeGemCommand;
    public ICommand GetFreeGemCommand
    {
        get
        {
            return _GetFreeGemCommand ?? (_GetFreeGemCommand = new MvxCommand(GetFreeGem));
        }
    }

    /// <summary>
    /// Rebuilds the list first and then sets the type, so CheckAndEnableVIP sees both for the new
    /// tab.
    /// </summary>
    public void SelectGemPackage()
    {
        ProductList = CreateAllItemViewModelList(CurrencyType.CURRENCY_GEM);
        CurrentCurrencyType = CurrencyType.CURRENCY_GEM;

        CheckAndEnableVIP();
    }

    public void SelectCoinPackage()
    {
        ProductList = CreateAllItemViewModelList(CurrencyType.CURRENCY_COIN);
        CurrentCurrencyType = CurrencyType.CURRENCY_COIN;

        CheckAndEnableVIP();
    }

    

    /// <summary>
    /// Key and ticket tabs set the rows directly instead of calling CheckAndEnableVIP, so product
    /// elements are not asked to refresh their VIP state here.
    /// </summary>
    public void SelectKeyPackage()
    {
        ProductList = CreateAllItemViewModelList(CurrencyType.CURRENCY_KEY);
        CurrentCurrencyType = CurrencyType.CURRENCY_KEY;

        ShowKeyRow = true;
        ShowTicketRow = false;
        ShowVipRow = false;
        ShowMaxVipRow = false;
    }

    public void SelectTicketPackage()
    {
        ProductList = CreateAllItemViewModelList(CurrencyType.CURRENCY_TICKET);
        CurrentCurrencyType = CurrencyType.CURRENCY_TICKET;

        ShowKeyRow = false;
        ShowTicketRow = true;
        ShowVipRow = false;
        ShowMaxVipRow = false;
    }

    /// <summary>
    /// Rebuilds the key list after keys are bought so the extra max-fill package is recomputed from
    /// the new key count; row flags and CurrentCurrencyType are left unchanged.
    /// </summary>
    public void KeyTabRefresh()
    {
        ProductList = CreateAllItemViewModelList(CurrencyType.CURRENCY_KEY);
    }

    public void GetFreeGem()
    {
    }
    #endregion Change currency

    #region Iap Products Display related functions

    /// <summary>
    /// Picks the service's package list for the currency, may rewrite prices to local ones, and
    /// wraps each package in an element view model. A new collection is returned on each call, so
    /// earlier highlights do not carry over.
    /// </summary>
    private ObservableCollection<IapElementViewModel> CreateAllItemViewModelList(CurrencyType type)
    {
        ObservableCollection<IapElementViewModel> viewModelList = new ObservableCollection<IapElementViewModel>();

        List<IapPackage> iapPackages;

        if (type == CurrencyType.CURRENCY_COIN)
        {
            iapPackages = _iapService.IapCoinsPackages;
        }
        else if (type == CurrencyType.CURRENCY_KEY)
        {
            // A list longer than five is taken to hold a max-fill package with id 6 from an
            // earlier build; it is removed so the one added below is not doubled. List.Remove with
            // a null argument returns false and changes nothing.
            if (_iapService.IapKeysPackages.Count > 5)
            {
                _iapService.IapKeysPackages.Remove(getIapPackageById(_iapService.IapKeysPackages,6));
            }
            // Example: a maximum of 20 with 5 held gives 15; if package 5 gains less than 15, a
            // package with id 6, type 3 and gain 15 is added, with floor(15 * 5 * 0.75) = 56 as
            // both the Cost string and USDCost, which BuyIapPackage spends as gems.
            int maxKeyDifference = UserDataService.UserData.UserMaxKey - UserDataService.UserData.UserKey;

            if (maxKeyDifference > getIapPackageById(_iapService.IapKeysPackages, 5).Gain)
            {
                _iapService.IapKeysPackages.Add(new IapPackage(6, 3, maxKeyDifference, Math.Floor(maxKeyDifference * 5 * 0.75) + "", (float)Math.Floor(maxKeyDifference * 5 * 0.75), "25% bonus" , "omg_keys_max", 0));
            }
             iapPackages = _iapService.IapKeysPackages;
        }
        else if (type == CurrencyType.CURRENCY_TICKET)
        {
            iapPackages = _iapService.IapTicketsPackages;
        }
        else
        {
            iapPackages = _iapService.IapGemsPackages;
        }

        //if show local currency, change the value of cost to local value
        if (IapService.ShowLocalCurrency && IapService.Instance.IapInfoList.Count > 0)
        {
            foreach (IapProductInfo iapInfo in IapService.Instance.IapInfoList)
            {
                IapPackage stockPackage = iapPackages.FirstOrDefault(x => x.Sku == iapInfo.ProductId);

                if (stockPackage != null)
                {
                    stockPackage.Cost = iapInfo.Price;
                }
            }
        }

        foreach (var iapPackage in iapPackages)
        {
            // Each element receives this view model and BuyIapPackage as its purchase callback.
            viewModelList.Add(new IapElementViewModel(this, iapPackage, BuyIapPackage));
        }

        return viewModelList;
    }

    #endregion Iap Products Display related functions

    /// <summary>
    /// Blocks a second purchase while one is pending; every path through BuyIapPackage clears it
    /// either at once or in the purchase or spend callback, and DoClose clears it too.
    /// </summary>
    private bool _isPurchasing;

    public bool isPurchasing
    {
        get
        {
            return _isPurchasing;
        }

        set
        {
            _isPurchasing = value;
            RaisePropertyChanged(() => isPurchasing);
        }
    }

    /// <summary>
    /// Routes a purchase by Sku: a Sku found in neither the key nor the ticket list goes to the
    /// store, while key and ticket packages are bought with gems at the integer part of USDCost.
    /// </summary>
    private void BuyIapPackage(string sku)
    {
        if (isPurchasing)
        {
            return;
        }
        isPurchasing = true;

        IapPackage keyPackage = _iapService.IapKeysPackages.FirstOrDefault(x => x.Sku == sku);
        IapPackage ticketPackage = _iapService.IapTicketsPackages.FirstOrDefault(x => x.Sku == sku);

        if (keyPackage == null && ticketPackage == null)
        {

            // The store callback clears the guard, marks the user as paying, refreshes the VIP
            // rows and shows a success alert whose amount comes from getVipIapBonus; both alert
            // buttons run CheckAndClosePanel, so the panel closes only when the VIP level rose.
            _iapService.Purchase(sku,
            (bool success, IapPackage package) =>
            {
                isPurchasing = false;
                if (success)
                {
                    CustomerService.Instance.SetHasUserPay();
                    CheckAndEnableVIP();
                    // Type 1 gets the coins alert; any other type gets the gems alert.
                    if (package.Type == 1)
                    {// purchased coins
                        ShowAlert(AlertFactory.CreatePurchaseCoinsSuccessAlert(
                            UserDataService.getVipIapBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, package.Gain),
                                package.VipPoint),
                                () => {
                                    CheckAndClosePanel();
                                },
                                () => {
                                    CheckAndClosePanel();
                                }
                                );

                    } else {
                        // purchased gems
                        ShowAlert(AlertFactory.CreatePurchaseGemsSuccessAlert(
                            UserDataService.getVipIapBonus(UserDataService.CurrentVIPLevelConfig.VipLevel, package.Gain),
                                package.VipPoint),
                                () => {
                                    CheckAndClosePanel();
                                },
                                () => {
                                    CheckAndClosePanel();
                                }

                                );
                    }

                    // Runs right after the alert is requested, clearing the banner and highlights.
                    HideBestPackage();
                }
                else
                {
                    // A failed store purchase also routes both buttons through CheckAndClosePanel.
                    ShowAlert(AlertFactory.CreatePurchaseFailedAlert(),
                        () => {
                            CheckAndClosePanel();
                        }, () => {
                            CheckAndClosePanel();
                        });
                }
            });
         }
         else if (keyPackage != null)
         {
            // Truncates USDCost to whole gems, e.g. 56.0 becomes 56.
            int cost = (int)keyPackage.USDCost;

            if (UserDataService.CanSpendGem(cost))
            {
                int packageGain = 0;
                // Buying is refused when the keys would pass UserMaxKey. packageGain becomes the
                // room left, and the loop walks key packages in list order, keeping the gain of
                // each one that fits and stopping at the first that does not; with gains 1, 5, 10
                // and room for 7, max ends as 5.
                if (UserDataService.UserData.UserKey + keyPackage.Gain > UserDataService.UserData.UserMaxKey)
                {
                    packageGain = UserDataService.UserData.UserMaxKey - UserDataService.UserData.UserKey;
                    int max = 0; 
                    int i = 0;

                    do
                    {
                        if (_iapService.IapKeysPackages.ElementAt(i).Gain <= packageGain)
                        {
                            max = _iapService.IapKeysPackages.ElementAt(i).Gain;
                        }
                        else
                        {
                            break;
                        }
                        i++;
                    } while (i < _iapService.IapKeysPackages.Count);

                    // A full key count gets the max-reached alert; otherwise the alert names the
                    // largest fitting gain found above.
                    if (UserDataService.UserData.UserKey == UserDataService.UserData.UserMaxKey)
                    {
                        ShowAlert(AlertFactory.CreateReachMaxKeysAlert(), null, null);
                    }
                    else
                    {
                        ShowAlert(AlertFactory.CreateBuyMoreThanMaxKeysAlert(max),
                            null, null);
                    }
                    // No gems were spent, so the guard is cleared here.
                    isPurchasing = false;
                }
                else
                {
                    packageGain = keyPackage.Gain;
                    BuyKeyWithGems(cost, packageGain);
                }
            }
            else
            {
                // Not enough gems: the guard is cleared and the gem panel opens with the cost as
                // RequiredAmount, which Init turns into cost minus the current gem balance.
                isPurchasing = false;
                GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_GEM, cost);
            }
         }
         else if (ticketPackage != null)
         {
           
                // Tickets have no cap check; only the gem balance decides.
                int cost = (int)ticketPackage.USDCost;

                if (UserDataService.CanSpendGem(cost))
                {
                    BuyTicketWithGems(cost, ticketPackage.Gain);
                }
                else
                {
                    isPurchasing = false;
                    GameController.Instance.ShowIapPanel(CurrencyType.CURRENCY_GEM, cost);
                }

       
         }
    }

    /// <summary>
    /// Spends gems through GameController and, on success, adds the keys, updates the contest key
    /// display and rebuilds the key tab; the guard is cleared whether or not the spend worked.
    /// </summary>
    public void BuyKeyWithGems(int cost, int keys)
    {
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, (bool success) =>
        {
            isPurchasing = false;
            if (success)
            {
                // buy keys
                UserDataService.EarnKey(keys);
                GameController.Instance.MainMenuViewModel.ContestViewModel.UpdateKeyCommand.Execute(null);
                KeyTabRefresh();
            }
        },TransactionPlace.IAP_BUY_KEYS, false);

    }

    /// <summary>
    /// Same flow as keys, crediting tickets with TransactionPlace.IAP and without rebuilding the
    /// list.
    /// </summary>
    public void BuyTicketWithGems(int cost, int tickets)
    {
        GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, cost, (bool success) =>
        {
            isPurchasing = false;
            if (success)
            {
                // buy Tickets
                UserDataService.EarnTicket(tickets, TransactionPlace.IAP);
            }
        }, TransactionPlace.BUY_TICKETS, false);

    }

    #region VIPRelated

    /// <summary>
    /// Closes the panel only when the VIP level rose, flagging the level-up panel for Dispose;
    /// otherwise the panel stays open.
    /// </summary>
    public void CheckAndClosePanel()
    {
        if (IsVIPLevelUp)
        {
            NeedToShowVIPLevelUpPanel = true;
            DoClose();
        }
    }

    /// <summary>
    /// Called from Dispose after the panel is gone.
    /// </summary>
    public void TryPopVIPLevelUpPanel()
    {
        if (NeedToShowVIPLevelUpPanel)
        {
            ShowViewModel<VIPLevelUpPanelViewModel>();
        }
    }

    /// <summary>
    /// True when the user's VIP level is above the level cached by the status bar view model, e.g.
    /// cached 2 and current 3.
    /// </summary>
    public bool IsVIPLevelUp
    {
        get 
        {
            return GameController.Instance.StatusBarViewModel.CachedUserLevel < UserDataService.UserData.UserVIP_Level;
        }
    }

    #endregion
    /// <summary>
    /// Clears the purchase guard, shows characters again if Init hid them, logs a return to the
    /// previous screen and closes.
    /// </summary>
    protected override bool DoClose()
    {
        isPurchasing = false;
        if (_wasShowingCustomers)
        {
            GameController.Instance.CharacterService.ShowCharacters(true);
        }

        SellaZo.Services.OmgGoogleAnalyticsService.Instance.LogPrevScreen();

        return Close(this);
    }

    /// <summary>
    /// Runs the requester's callback first, then base disposal, and only then tries the VIP and
    /// level-up panels, so they open after this panel is torn down; exceptions from those two calls
    /// are logged with Unity's Debug.LogException and not rethrown.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (RequestedBy != null && RequestedBy.CallBack != null)
        {
            RequestedBy.CallBack(null);
        }


        base.Dispose(disposing);


        try
        {
            TryShowVIPPanel();
            TryPopVIPLevelUpPanel();
        }
        catch (Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Linear search returning the first package with the given id, or null when none matches.
    /// </summary>
    public IapPackage getIapPackageById(List<IapPackage> list, int id)
    {
        foreach (var iapPackage in list)
        {
            if (iapPackage.IapPackageId == id)
            {
                return iapPackage;
            }
        }
        return null;
    }
}

/// <summary>
/// Data for one package: Type marks its kind (1 gets the coins alert after a store purchase, 3 is
/// given to the added max-key package), Gain is the amount granted, Cost the display price string,
/// USDCost the numeric price that key and ticket purchases spend as gems, and Sku its store id and
/// lookup key.
/// </summary>
public class IapPackage
{
    public int IapPackageId;
    public int Type;
    public int Gain;
    public string Cost;
    public string Description;
    public string Sku;
    public float USDCost;
    public int VipPoint;

    /// <summary>
    /// Parameter order differs from field order: Cost is followed by USDCost, then Description, Sku
    /// and VipPoint.
    /// </summary>
    public IapPackage(int IapPackageId, int Type, int Gain, string Cost, float USDCost, string Description, string Sku, int VipPoint)
    {
        this.IapPackageId = IapPackageId;
        this.Type = Type;
        this.Gain = Gain;
        this.Cost = Cost;
        this.USDCost = USDCost;
        this.Description = Description;
        this.Sku = Sku;
        this.VipPoint = VipPoint;
    }
}
