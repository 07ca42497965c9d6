/*
 * Drives the boutique map: MultiBoutiquesPanelViewModel builds one MultiBoutiquesElementViewModel
 * per boutique in UserDataService.BoutiqueList. Each tile works out its own level and purchase
 * lock from the user's level and owned boutiques. Tapping a tile runs its command, which hands the
 * boutique back to the panel's SelectedBoutique. That method spends gems or coins when the
 * boutique is not yet owned, then goes through _loadBoutique to switch boutiques or warn that
 * content is still downloading. A 30-second timer and every list rebuild recount ready orders into
 * per-tile badges and into a total that leaves out the current boutique; Init must run before the
 * timer or list are used.
 */
using Cirrious.CrossCore;
using Cirrious.CrossCore.WeakSubscription;
using Cirrious.MvvmCross.ViewModels;
using SellaZo.Models.DB;
using SellaZo.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;

/// <summary>
/// One map tile. Lock state is recomputed in UpdateElement at construction, on every user-level
/// change and on RefreshAfterBuy. BoutiqueName, BoutiqueLockLevel and BoutiqueLockCost are plain
/// fields set there, with no change notification of their own.
/// </summary>
public class MultiBoutiquesElementViewModel : BaseViewModel
{
    private string _boutiqueName;
    private int _boutiqueLockLevel;
    private int _boutiqueLockCost;
    private bool _isLocked;
    private bool _isLevelLocked;
    private bool _isBuyLocked;
    private int _notificationCount;
    private bool _isCurrentBoutique;
    private bool _isGemItem;
    private bool _isAnimated;
    public Boutique Boutique;
    /// <summary>
    /// Supplied by the panel; SelectBoutiqueCommand calls it with Boutique.
    /// </summary>
    private Action<Boutique> _selectedCB;

    public MultiBoutiquesElementViewModel(UserDataService userDataService, Boutique boutique, bool isCurrentBoutique, Action<Boutique> selectedCB)
    {
        this.UserDataService = userDataService;
        this.Boutique = boutique;
        this._selectedCB = selectedCB;
        this.IsCurrentBoutique = isCurrentBoutique;
        // Set before UpdateElement because the lock cost picks gems or coins from this flag. A
        // boutique with any gem price counts as a gem boutique even if it also has a coin price.
        this.IsGemBoutique = (boutique.UnlockGem > 0);

        // Weak subscription to the user's level, kept in the view model's disposables so it goes
        // away with the tile; each level change reruns UpdateElement.
        this.AddDisposable(this.UserDataService.UserData.WeakSubscribe(() => this.UserDataService.UserData.UserLevel, this.OnUserLevelChanged));
        this.UpdateElement();
        this.IsAnimated = false;
    }

    public string BoutiqueName
    {
        get
        {
            return _boutiqueName;
        }
    }

    public int BoutiqueLockLevel
    {
        get
        {
            return _boutiqueLockLevel;
        }
    }

    public int BoutiqueLockCost
    {
        get
        {
            return _boutiqueLockCost;
        }
    }

    public bool IsLocked
    {
        get
        {
            return _isLocked;
        }
        set
        {
            _isLocked = value;
            RaisePropertyChanged(() => IsLocked);
        }
    }

    public bool IsLevelLocked
    {
        get
        {
            return _isLevelLocked;
        }
        set
        {
            _isLevelLocked = value;
            RaisePropertyChanged(() => IsLevelLocked);
        }
    }

    public bool IsBuyLocked
    {
        get
        {
            return _isBuyLocked;
            
        }
        set
        {
            _isBuyLocked = value;
            RaisePropertyChanged(() => IsBuyLocked);
        }
    }

    public int NotificationCount
    {
        get
        {
            return _notificationCount;
        }
        set
        {
            _notificationCount = value;
            RaisePropertyChanged(() => NotificationCount);
        }
    }

    public bool IsCurrentBoutique
    {
        get
        {
            return _isCurrentBoutique;
        }
        set
        {
            _isCurrentBoutique = value;
            RaisePropertyChanged(() => IsCurrentBoutique);
        }
    }

    public bool IsGemBoutique
    {
        get
        {
            return _isGemItem;
        }
        set
        {
            _isGemItem = value;
            RaisePropertyChanged(() => IsGemBoutique);
        }
    }

    public bool IsAnimated
    {
        get
        {
            return _isAnimated;
        }
        set
        {
            _isAnimated = value;
            RaisePropertyChanged(() => IsAnimated);
        }
    }

    private void OnUserLevelChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        this.UpdateElement();
    }

    /// <summary>
    /// Derives the three lock flags. Example: user level 5 and UnlockLevel 8 give IsLevelLocked
    /// true, IsBuyLocked false and IsLocked true; at level 10 with no UserBoutique row they give
    /// false, true, true; once the boutique is owned all three are false. A null Boutique leaves
    /// every field as it was.
    /// </summary>
    private void UpdateElement()
    {
        if (this.Boutique == null)
        {
            return;
        }

        this._boutiqueName = this.Boutique.BoutiqueName;
        this._boutiqueLockLevel = this.Boutique.UnlockLevel;
        this._boutiqueLockCost = this.IsGemBoutique ? this.Boutique.UnlockGem : this.Boutique.UnlockCoin;

        this.IsLevelLocked = (this.UserDataService.UserData.UserLevel < this._boutiqueLockLevel);

        if (!this.IsLevelLocked)
        {
            // Ownership is checked only once the level allows it, so a level-locked tile never
            // reports a buy lock as well.
            this.IsBuyLocked = (this.UserDataService.GetUserBoutiqueByBoutiqueId(this.Boutique.BoutiqueId) == null);
        }
        else
        {
            this.IsBuyLocked = false;
        }

        this.IsLocked = (this.IsBuyLocked || this.IsLevelLocked);

        // The name, level and cost fields above are written without notification; only the icon
        // name is announced here.
        this.RaisePropertyChanged(()=> this.BoutiqueIconName);
    }

    /// <summary>
    /// Lets the panel recompute locks right after a purchase, without waiting for a level change.
    /// </summary>
    public void RefreshAfterBuy()
    {
        this.UpdateElement();
    }

    private ICommand _selectBoutiqueCommand;
    public ICommand SelectBoutiqueCommand
    {
        get { return _selectBoutiqueCommand ?? (_selectBoutiqueCommand = new MvxCommand(() => {
            // Selecting the current boutique, or a tile with no callback or no boutique, does
            // nothing.
            if (this._selectedCB != null && this.Boutique != null && !this.IsCurrentBoutique)
            {
                // Level-locked tiles are passed on only for cheating users; the panel's
                // SelectedBoutique still compares the level with UnlockLevel before acting.
                if (this.UserDataService.UserData.IsCheating || !this.IsLevelLocked)
                {
                    this._selectedCB(this.Boutique);
                }
            }
        })); }
    }

    public string BoutiqueIconName
    {
        get
        {
            // For BoutiqueId 3 this gives boutique_icon_3; with no boutique it is empty.
            return Boutique != null ? "boutique_icon_" + Boutique.BoutiqueId : string.Empty;
        }
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }
}

/// <summary>
/// Owns the map's tile list, the ready-order timer and the flow from a tile tap to a purchase and a
/// boutique load. The loading, splash and progress properties only store and announce values;
/// nothing in this class sets them.
/// </summary>
public class MultiBoutiquesPanelViewModel : BaseViewModel
{
    // === MEMBERS ===

    private System.Timers.Timer checkOrderTimer;
    /// <summary>
    /// Set true by OnEnter; cleared by OnLeave and when a boutique load starts.
    /// </summary>
    private bool hasEnteredMap = false;

    // === PROPERTIES ===

    private ObservableCollection<MultiBoutiquesElementViewModel> _boutiqueList;
    public ObservableCollection<MultiBoutiquesElementViewModel> BoutiqueList
    {
        get
        {
            return _boutiqueList;
        }
        set
        {
            _boutiqueList = value;
            RaisePropertyChanged(() => BoutiqueList);
        }
    }

    private bool _isLoading;
    public bool IsLoading
    {
        get
        {
            return _isLoading;
        }
        set
        {
            _isLoading = value;
            RaisePropertyChanged(() => IsLoading);
        }
    }

    private bool _showLoadingBar;
    public bool ShowLoadingBar
    {
        get
        {
            return _showLoadingBar;
        }
        set
        {
            _showLoadingBar = value;
            this.RaisePropertyChanged(() => ShowLoadingBar);
        }
    }

    private int _loadingProcess;
    public int LoadingProcess
    {
        get
        {
            return _loadingProcess;
        }
        set
        {
            _loadingProcess = value;
            this.RaisePropertyChanged(() => LoadingProcess);
        }
    }

    private string _splashImageName = string.Empty;
    public string SplashImageName
    {
        get
        {
            return _splashImageName;
        }
        set
        {
            _splashImageName = value;
            this.RaisePropertyChanged(() => SplashImageName);
        }
    }

    /// <summary>
    /// Ready orders summed across unlocked boutiques other than the current one, recomputed by
    /// CheckForReadyOrders.
    /// </summary>
    private int _totalReadyCount;
    public int TotalReadyCount
    {
        get
        {
            return this._totalReadyCount;
        }
        set
        {
            this._totalReadyCount = value;
            this.RaisePropertyChanged(() => this.TotalReadyCount);
        }
    }

    protected override bool DoClose()
    {
        return Close(this);
    }

    private ICommand _backCommand;
    public ICommand BackCommand
    {
        get
        {
            return _backCommand ?? (_backCommand = new MvxCommand(() => {
                SellaZo.Services.StateService.Instance.GoToNormalState();
            }));
        }
    }

    // === INIT ===

    public MultiBoutiquesPanelViewModel(UserDataService userDataService)
    {
        this.UserDataService = userDataService;
    }

    /// <summary>
    /// Must be called once before the panel is used: it creates the timer that CheckForReadyOrders
    /// and Dispose rely on, and it fills BoutiqueList.
    /// </summary>
    public void Init()
    {
        checkOrderTimer = new System.Timers.Timer();
        // 30000 ms with AutoReset gives a recount every 30 seconds. The first tick comes after
        // ReloadBoutiqueList below has filled _boutiqueList, which CheckForReadyOrders iterates
        // without a null check.
        checkOrderTimer.Interval = 30000d;
        checkOrderTimer.AutoReset = true;
        checkOrderTimer.Elapsed += CheckForReadyOrders;
        checkOrderTimer.Start();

        ReloadBoutiqueList();
        CheckForReadyOrders(null, null);
        // The tiles are built again whenever a boutique becomes current (bought ones included).
        GameController.Instance.CurrentBoutiqueChanged.AddListener(ReloadBoutiqueList);
    }

    // === METHODS ===

    public void CheckForReadyOrders(object sender = null, System.Timers.ElapsedEventArgs e = null)
    {
        // The optional parameters let this serve both as the timer handler and as a direct call.
        // For each unlocked tile it counts slots in that boutique whose product is set (ProductId
        // > 0) and whose ReceiveTime has passed GameTime. Example: current boutique A has 2 ready
        // and B has 3, so A shows 2, B shows 3 and TotalReadyCount is 3. Locked tiles are skipped
        // and keep their previous badge value.
        int total = 0;
        foreach (MultiBoutiquesElementViewModel element in this._boutiqueList)
        {
            if (element.IsLocked)
            {
                continue;
            }
            int boutiqueId = element.Boutique.BoutiqueId;
            int count = this.UserDataService.UserSlotList.Count(x => (x.Slot.BoutiqueId == boutiqueId && x.ReceiveTime <= this.UserDataService.GameTime && x.ProductId > 0));
            element.NotificationCount = count;

            // The current boutique's orders show on its own badge but are left out of the total.
            if (boutiqueId != GameController.Instance.CurrentBoutiqueId)
            {
                total += count;
            }
        }
        this.TotalReadyCount = total;
    }

    public void OnEnter()
    {
        hasEnteredMap = true;
        OmgGoogleAnalyticsService.Instance.LogScreen("Map");
    }

    public void OnLeave()
    {
        // Clears any highlight set by HighlightBoutique so it does not carry over to the next
        // visit.
        if (this.BoutiqueList != null)
        {
            foreach (MultiBoutiquesElementViewModel element in _boutiqueList)
            {
                if (element.IsAnimated)
                {
                    element.IsAnimated = false;
                }
            }
        }

        hasEnteredMap = false;
    }

    /// <summary>
    /// Builds every tile from scratch, so IsCurrentBoutique and the lock flags come from the
    /// current controller and user state. Replacing the collection raises a single BoutiqueList
    /// change, and then the badges are recounted for the new tiles.
    /// </summary>
    public void ReloadBoutiqueList()
    {
        List<MultiBoutiquesElementViewModel> boutiqueElements = new List<MultiBoutiquesElementViewModel>(UserDataService.BoutiqueList.Count);
        int currentBoutiqueId = GameController.Instance.CurrentBoutiqueId;

        foreach (Boutique boutique in UserDataService.BoutiqueList)
        {
            MultiBoutiquesElementViewModel element = new MultiBoutiquesElementViewModel(this.UserDataService, boutique, boutique.BoutiqueId == currentBoutiqueId, this.SelectedBoutique);
            boutiqueElements.Add(element);
        }

        BoutiqueList = new ObservableCollection<MultiBoutiquesElementViewModel>(boutiqueElements);

        this.CheckForReadyOrders(null, null);
    }

    // === CALLBACKS ===

    private void SelectedBoutique(Boutique boutique)
    {
        // Taps are ignored while a shop is still loading.
        if (GameController.Instance.ShopLoading)
        {
            return;
        }

        // Below the unlock level nothing happens: no purchase, no load and no message.
        if (this.UserDataService.UserData.UserLevel >= boutique.UnlockLevel)
        {
            UserBoutique userBoutique = UserDataService.GetUserBoutiqueByBoutiqueId(boutique.BoutiqueId);
            // No UserBoutique row means the boutique is not yet bought. The price is paid in gems
            // when UnlockGem > 0, otherwise in coins, matching the tile's IsGemBoutique.
            if (userBoutique == null)
            {
                bool isGemBoutique = boutique.UnlockGem > 0;
                if (isGemBoutique)
                {
                    GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_GEM, boutique.UnlockGem,
                        (bool success) => {
                            // Only a successful spend creates the ownership row, unlocks the
                            // boutique in the quest service, logs the spend to statistics and
                            // analytics, and then loads the boutique. A failed spend leaves
                            // everything unchanged.
                            if (success)
                            {
                                UserDataService.CreateUserBoutique(boutique.BoutiqueId);
                                GameController.Instance.QuestService.UnlockBoutique(boutique.BoutiqueId);
                                boutiqueUnlocked = true;
                                Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.gems_out, 
                                    StatisticsService.TransactionSubType.boutique_unlocked,
                                    StatisticsService.TransactionSubSubType.none,
                                    boutique.UnlockGem, boutique.BoutiqueId, boutique.BoutiqueName);

                                TenjinService.SendEvent("Unlock_Boutique_" + boutique.BoutiqueNameShort, 1);
                                OmgGoogleAnalyticsService.Instance.LogEvent("Progression", "Unlock_Boutique_" + boutique.BoutiqueNameShort, "Level " + this.UserDataService.UserData.UserLevel, 1);
                                OmgGoogleAnalyticsService.Instance.LogEconomyGemOutEvent("UnlockBoutique", UserDataService.UserData.UserLevel, boutique.UnlockGem);
                                OmgGoogleAnalyticsService.Instance.LogRetentionModel("UnlockMap");

                                this._loadBoutique(boutique);
                            }
                            return;
                        },
                        TransactionPlace.BOUTIQUE, false);
                }
                else if (!isGemBoutique)
                {
                    GameController.Instance.SpendCurrency(CurrencyType.CURRENCY_COIN, boutique.UnlockCoin,
                        (bool success) => {
                            if (success)
                            {
                                UserDataService.CreateUserBoutique(boutique.BoutiqueId);
                                GameController.Instance.QuestService.UnlockBoutique(boutique.BoutiqueId);
                                boutiqueUnlocked = true;
                                Mvx.Resolve<StatisticsService>().LogTransaction(StatisticsService.TransactionType.coins_out, 
                                    StatisticsService.TransactionSubType.boutique_unlocked,
                                    StatisticsService.TransactionSubSubType.none,
                                    boutique.UnlockCoin, boutique.BoutiqueId, boutique.BoutiqueName);

                                TenjinService.SendEvent("Unlock_Boutique", boutique.BoutiqueId);
                                OmgGoogleAnalyticsService.Instance.LogEvent("Progression", "Unlock_Boutique_" + boutique.BoutiqueNameShort, "Level " + this.UserDataService.UserData.UserLevel, 1);
                                OmgGoogleAnalyticsService.Instance.LogEconomyCoinOutEvent("UnlockBoutique", UserDataService.UserData.UserLevel, boutique.UnlockCoin);
                                OmgGoogleAnalyticsService.Instance.LogRetentionModel("UnlockMap");

                                this._loadBoutique(boutique);
                            }
                            return;
                        },
                        TransactionPlace.BOUTIQUE, false);
                }
            }
            else
            {
                this._loadBoutique(boutique);
            }
        }
    }

    /// <summary>
    /// Returns true only when a load was started. It needs an ownership row, so a boutique not yet
    /// bought gets the locked alert instead. Content is keyed by the boutique's UnlockLevel: when
    /// that level's bundle is present, the panel resets and the full-screen loader opens; otherwise
    /// a downloading alert is shown.
    /// </summary>
    private bool _loadBoutique(Boutique boutique)
    {
        UserBoutique boutiqueAvailable = UserDataService.UserBoutiqueList.FirstOrDefault(x => x.BoutiqueId == boutique.BoutiqueId);
        if (boutiqueAvailable == null)
        {
            ShowAlert(AlertFactory.CreateBoutiqueLockedAlert(boutique.BoutiqueName));
            return false;
        }

        if (GameController.Instance.OmgBundleUpdateService.IsLevelBundleDownloaded(boutique.UnlockLevel))
        {
            hasEnteredMap = false;
            // The collection views are told to leave any special mode before the boutique changes.
            Publish(FurnitureCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            Publish(CharacterCollectionViewChangeModeMessage.ChangeToNormalMode(this));
            // The loading panel is opened inside the callback, so it starts only once the normal
            // state has been reached.
            SellaZo.Services.StateService.Instance.GoToNormalState(() => {
                GameController.Instance.MainMenuViewModel.ShowFullScreenLoadingPanel(FullScreenLoadingPanelViewModel.LoadType.BOUTIQUE, boutique.BoutiqueId);
            });
            return true;
        }
        else
        {
            ShowAlert(AlertFactory.CreateBoutiqueDownloadingAlert(boutique.BoutiqueName));

            // No load happens on this path, so the tile is refreshed directly to drop its buy lock
            // after a purchase.
            MultiBoutiquesElementViewModel element = BoutiqueList.Where(x => x.Boutique.BoutiqueId == boutique.BoutiqueId).FirstOrDefault();
            if (element != null)
            {
                element.RefreshAfterBuy();
            }

            return false;
        }
    }

    private bool boutiqueUnlocked = false;    

    public void ReloadBoutique()
    {
        // Switches to the map tab, then loads the current boutique through the same checks a tap
        // uses.
        GameController.Instance.MainMenuViewModel.TabCommand.Execute((int)MainMenuViewModel.TabIndex.TAB_INDEX_MAP);
        this._loadBoutique(GameController.Instance.CurrentBoutique);
    }

    public void HighlightBoutique(Boutique boutique)
    {
        // Shows the map tab and highlights the matching tile; a boutique with no tile is ignored.
        GameController.Instance.MainMenuViewModel.TabCommand.Execute((int)MainMenuViewModel.TabIndex.TAB_INDEX_MAP);

        MultiBoutiquesElementViewModel element = _boutiqueList.Where(x => x.Boutique.BoutiqueId == boutique.BoutiqueId).FirstOrDefault();
        if (element != null)
        {
            element.IsAnimated = true;
        }
    }

    protected override void Dispose(bool disposing)
    {
        checkOrderTimer.Stop();
        checkOrderTimer.Close();
        // The listener is removed only when GameController.Instance converts to true.
        if (GameController.Instance)
            GameController.Instance.CurrentBoutiqueChanged.RemoveListener(ReloadBoutiqueList);
        base.Dispose(disposing);
    }
}
